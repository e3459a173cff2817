/*
 * Shows notifications through a NotificacionesViewModel set as the binding context. The filter and
 * retry buttons replace it with a new view model built from a code string, and each appearance of
 * the page resets it to "0". Tapping a row, or a row's button, pushes a DetailNotificacionPage for
 * that item. Logout clears the saved login flag, and the back key routes to home.
 */
using System;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Applicacion.ViewModels;
using Applicacion.Models;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificacionesElectronicasPage : ContentPage
    {
        public NotificacionesElectronicasPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Runs on every appearance, including the return from a detail page, so any filter
            // chosen earlier is replaced by "0".
            BindingContext = new NotificacionesViewModel("0");
        }

        public async void buscar_Clicked(System.Object sender, System.EventArgs e)
        {

        }

        void Reintentar_Clicked(object sender, System.EventArgs e)
        {
            BindingContext = new NotificacionesViewModel("0");
        }
        async void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            dataRestNotificaciones b = e.Item as dataRestNotificaciones;
            await Navigation.PushAsync(new DetailNotificacionPage(b));
            var list = (ListView)sender;
            // Clearing the selection lets the same row be tapped again and raise ItemTapped once
            // more.
            list.SelectedItem = null;
        }

        async void itemButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // If CommandParameter is not a dataRestNotificaciones the cast throws, and the
                // catch shows the message in an alert.
                var item = (dataRestNotificaciones)((Button)sender).CommandParameter;
                await Navigation.PushAsync(new DetailNotificacionPage(item));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        async void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            Application.Current.Properties["IsLoggedIn"] = false;
            // Saving before navigating keeps the flag false after an app restart.
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("//login");
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Navigation is queued on the main thread because this override must return a bool at
            // once and cannot await.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });

            // true will prevent the page from popping
            return true;
        }

        void btnTodos_Clicked(object sender, System.EventArgs e)
        {
            BindingContext = new NotificacionesViewModel("0");
        }

        void btnPorNotif_Clicked(object sender, System.EventArgs e)
        {
            BindingContext = new NotificacionesViewModel("1");
        }

        void btnNotif_Clicked(object sender, System.EventArgs e)
        {
            BindingContext = new NotificacionesViewModel("4");
        }
    }
}
