/*
 * Lists court dependencies matching a search text; a search, a retry or clearing the box replaces
 * the BindingContext with a new CourtDirectoryViewModel built from the filter. On first appearance
 * the view model starts with an empty filter. On later appearances the existing one is kept, and a
 * visit is recorded with the current filter. Tapping a row opens its detail page, and the back
 * button goes to the home route.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Applicacion.ViewModels;
using Applicacion.Controls;
using Applicacion.Models;
using Applicacion.utils;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourtDirectoryPage : ContentPage
    {
        public CourtDirectoryPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            string filtro = "";
            try
            {
                // The type check tells the first appearance from a return, such as coming back
                // from the detail page, so earlier results stay in place.
                if (!(BindingContext is CourtDirectoryViewModel))
                {
                    filtroDependencia.Text = filtro;
                    BindingContext = new CourtDirectoryViewModel(filtro);
                }
                else
                {
                    Globales mtdGlobal = new Globales();
                    // The filter goes through GBLValorJson and is appended as an extra "filtro"
                    // JSON property fragment.
                    mtdGlobal.GBLRegistraVisitaAsync("5", "5", ",\"filtro\":" + utils.Globales.GBLValorJson(filtroDependencia.Text));
                    return;

                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        private void filtroDependencia_SearchButtonPressed(object sender, EventArgs e)
        {
            BindingContext = new CourtDirectoryViewModel(filtroDependencia.Text);
        }

        public async void ListAdscripcionesEncontradas_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as dataRestDependencias;
            await Navigation.PushAsync(new DetailCourtDirectoryPage(item));
            // Clearing the selection removes the row's highlight once the detail page has been
            // pushed.
            ListAdscripcionesEncontradas.SelectedItem = null;
        }
        private async void mostrarAlerta(string tipo,string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

        private void filtroDependencia_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only emptying the box reloads the unfiltered list; typing alone never searches.
            if (!string.IsNullOrEmpty(filtroDependencia.Text))
            {
                if (e.NewTextValue.Length < 1)
                {
                    BindingContext = new CourtDirectoryViewModel("");
                }
            }
            else
            {
                BindingContext = new CourtDirectoryViewModel("");
            }
            
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new CourtDirectoryViewModel(filtroDependencia.Text);
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true cancels the default back navigation, and Shell then goes to "//home"
            // on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });

            return true;
        }
    }
}
