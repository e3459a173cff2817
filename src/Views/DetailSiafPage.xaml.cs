/*
 * Shows details for a record whose code and fund id are read from stored preferences, with both
 * re-read on each appearance to build a fresh DetailSiafViewModel as binding context. The image
 * button sends a deactivation request with those values and a stored token, then clears the stored
 * code and returns to the siaf route. Other handlers open a link, rebuild the view model, or
 * redirect the back button to home.
 */
using System;
using System.Net.Http;
using Applicacion.utils;
using Applicacion.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Applicacion.Views
{
    public partial class DetailSiafPage : ContentPage
    {

        private string fondo;
        private string clave;
        private readonly HttpClient client;

        public DetailSiafPage()
        {
            this.fondo = Preferences.Get("storeFondoAux", "");
            this.clave = Preferences.Get("storeCodeBarSiaf", "");

            InitializeComponent();

            HttpClientHandler handler = new HttpClientHandler();
            client = new HttpClient(handler);
        }

        protected override void OnAppearing()
        {
            this.fondo = Preferences.Get("storeFondoAux", "");
            this.clave = Preferences.Get("storeCodeBarSiaf", "");
            // Read fresh each time, so a code stored by another page before navigation is picked
            // up.
            this.BindingContext = new DetailSiafViewModel(this.clave, this.fondo);
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            this.fondo = Preferences.Get("storeFondoAux", "");
            this.clave = Preferences.Get("storeCodeBarSiaf", "");
            String tokenAux = Preferences.Get("tokenFPN", "");

            ((DetailSiafViewModel)this.BindingContext).IsBusy = true;

            // The request is a GET whose URL ends in hand-built JSON, with the values inserted
            // unescaped.
            var url = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"siaf\",\"accion\":\"desactivaToken\",\"clave\":\"" + clave + "\"";
            url += ",\"idfondo\":\"" + fondo + "\"";
            url += ",\"token\":\"" + tokenAux + "\"";
            url += "}";

            try
            {
                Globales connection = new Globales();
                // When ValidarInternet returns false, only the Internet flag is set and no request
                // is sent.
                if (!connection.ValidarInternet())
                {
                    ((DetailSiafViewModel)this.BindingContext).Internet = true;
                }
                else
                {
                    ((DetailSiafViewModel)this.BindingContext).Internet = false;
                    await client.GetStringAsync(url);
                }


            }
            catch (Exception)
            {

            }

            ((DetailSiafViewModel)this.BindingContext).IsBusy = false;
            // Runs whether or not the request ran or failed, so the stored code is always cleared
            // before leaving.
            Preferences.Set("storeCodeBarSiaf", "");
            await Shell.Current.GoToAsync("//siaf");
        }

        public async void BtnDescargaEstado(object sender, EventArgs e)
        {
            try
            {
                // CommandParameter must hold an absolute URI string, or the Uri constructor throws
                // and the alert shows.
                await Launcher.OpenAsync(new Uri((string) ((Button)sender).CommandParameter));
            } catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // Reuses the fields last read rather than re-reading preferences.
            this.BindingContext = new DetailSiafViewModel(this.clave, this.fondo);
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });

            // Returning true stops the default back navigation, leaving only the redirect to home.
            return true;
        }
    }
}
