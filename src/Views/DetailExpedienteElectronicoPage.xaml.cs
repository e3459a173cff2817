/*
 * Shows one selected case record in a Xamarin.Forms page, titled from its dependency, description
 * and year. The three constructor arguments are kept so that appearing and retrying can each build
 * a fresh DetailExpedienteViewModel from the same inputs. Other buttons pop the Shell stack or
 * clear the login flag and route to login.
 */
using Applicacion.Models;
using Applicacion.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailExpedienteElectronicoPage : ContentPage
    {
        public resultRestTribunalHistorial result;
        public dataRestExpedientes expediente;
        public string claveDependencia;
        public DetailExpedienteElectronicoPage(resultRestTribunalHistorial post, dataRestExpedientes expedienteSelecto, string clave)
        {
            InitializeComponent();
            claveDependencia = clave;
            result = post;
            expediente = expedienteSelecto;
            // The dependency goes on the first line; description and year share the second,
            // separated by a space.
            Titulo.Text = expedienteSelecto.dependencia + "\n" + expedienteSelecto.descripcion + " " + expedienteSelecto.numeroAnio;
        }

        protected override void OnAppearing()
        {
            // Each appearance replaces the binding context, rebuilding state from the stored
            // arguments.
            BindingContext = new DetailExpedienteViewModel(result, expediente, claveDependencia);
        }

        /// <summary>
        /// Clearing the selection removes the highlight after each tap.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new DetailExpedienteViewModel(result, expediente, claveDependencia);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["IsLoggedIn"] = false;
            // The cleared flag is saved to the properties store before navigation starts.
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("//login");
        }
    }
}
