/*
 * Search form that collects a search type, an adscripción and a free-text filter, then opens a
 * results page with them. The constructor and the retry handler both build a fresh view model and
 * preselect the first entry of each picker. The search handler checks both pickers, then pushes
 * the results page while its button is disabled. Pressing back always goes to the home route
 * instead of popping.
 */
using System;
using Applicacion.Models;
using Applicacion.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffDirectoryPage : ContentPage
    {
        public int NumeroRegistros;
        public StaffDirectoryPage()
        {
            InitializeComponent();
            BindingContext = new StaffDirectoryViewModel();
            // Preselecting index 0 means the search handler's -1 checks only trigger if the
            // selection is later cleared.
            tipoBusqueda.SelectedIndex = 0;
            adscripcionBusqueda.SelectedIndex = 0;
        }

        protected override void OnAppearing()
        {
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new StaffDirectoryViewModel();
            tipoBusqueda.SelectedIndex = 0;
            adscripcionBusqueda.SelectedIndex = 0;
        }

        public async void buscarPersonas_Clicked(object sender, EventArgs e)
        {
            // A Picker reports -1 when nothing is selected.
            if (tipoBusqueda.SelectedIndex == -1)
            {
                await DisplayAlert("Alerta", "Selecciona tipo de busqueda", "Ok");
            }
            else if (adscripcionBusqueda.SelectedIndex == -1)
            {
                await DisplayAlert("Alerta", "Selecciona una adscripción", "Ok");
            }
            else
            {
                // These casts throw InvalidCastException if the pickers hold items of any other
                // type.
                var tipobusqueda = (rsTipoBusqueda)tipoBusqueda.SelectedItem;
                var adscripcionbusqueda = (rsAdscripcionBusqueda)adscripcionBusqueda.SelectedItem;
                var filtropersonal = filtroPersonal.Text;
                Button btn = (Button)sender;
                // Disabling the button blocks double taps that would push duplicate result pages.
                // It is re-enabled once PushAsync completes, not when the results page is closed.
                btn.IsEnabled = false;
                await Navigation.PushAsync(new ListStaffDirectoryPage(tipobusqueda, adscripcionbusqueda, filtropersonal));
                btn.IsEnabled = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // The override must return synchronously, so the awaited Shell navigation is queued.
            // Returning true then cancels the default back behaviour.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });
            return true;
        }
    }
}
