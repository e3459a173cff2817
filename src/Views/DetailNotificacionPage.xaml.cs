/*
 * Shows the detail page for one notification. The constructor titles the page from the passed item
 * and keeps its id. Each appearance or retry builds a new view model from that id, tapping a
 * document row asks the view model to show its PDF, and the other buttons go back or log out.
 */
using Applicacion.ViewModels;
using Applicacion.Models;
using System;
using Xamarin.Forms;

namespace Applicacion.Views
{

    public partial class DetailNotificacionPage : ContentPage
    {
        string idCedula;
        public DetailNotificacionPage(dataRestNotificaciones itemNotif)
        {
            InitializeComponent();
            titulo.Text = itemNotif.diligencia + " " + itemNotif.expediente;
            idCedula = itemNotif.id;

        }
        protected override void OnAppearing()
        {
            // A new view model is created on every appearance, replacing any earlier binding
            // context.
            BindingContext = new DetailNotificacionViewModel(idCedula);
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new DetailNotificacionViewModel(idCedula);
        }

        async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["IsLoggedIn"] = false;
            // The cleared flag is saved before navigating to login, so the logged-out state
            // persists.
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("//login");

        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The "as" cast gives null for any other item type, and that null is passed on
            // unchanged.
            var item = e.Item as dataRestDoctosNotif;
            await ((DetailNotificacionViewModel)BindingContext).mostrarPDFNotificacion(item);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
