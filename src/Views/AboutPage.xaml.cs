/*
 * Each time the page appears it checks connectivity, builds a JSON query holding the device's id,
 * maker, model, platform and OS version, sends it in a GET URL to the web service, and shows the
 * returned description in a label or the error message in an alert. The Internet flag drives the
 * page's offline view, the retry button reruns the same load, and the back button is redirected to
 * the home route.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;

using Newtonsoft.Json;//agregar referencia al paquete, Install-Package Newtonsoft.Json -Version 12.0.2

using Applicacion.utils;
using Applicacion.Models;
using Applicacion.ViewModels;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using System.Net.Security;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        private readonly HttpClient client;

        /// <summary>
        /// True when no connection was found, false otherwise.
        /// </summary>
        private bool _internet;
        public bool Internet
        {
            get { return _internet; }
            set
            {
                _internet = value;
                // Raises the change notification so the XAML bound to this page updates.
                OnPropertyChanged(nameof(Internet));
            }
        }

        public AboutPage()
        {
            var clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);
            
            InitializeComponent();
            // The page is its own binding context, so the XAML can bind to Internet and IsBusy.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            IsBusy = true;
            // Starts with a comma because it is appended after the accion member inside the JSON
            // object placed in the URL.
            string campos = ",\"dataVisita\":{";
            campos += "\"identificador\":\"" + App.id + "\",";
            campos += "\"fabricante\":\"" + Xamarin.Essentials.DeviceInfo.Manufacturer + "\",";
            campos += "\"modelo\":" + utils.Globales.GBLValorJson(Xamarin.Essentials.DeviceInfo.Model) + ",";
            campos += "\"plataforma\":\"" + Xamarin.Essentials.DeviceInfo.Platform.ToString() + "\",";
            campos += "\"version\":\"" + Xamarin.Essentials.DeviceInfo.VersionString + "\"";
            campos += "}";
            try
            {
                //Acceso al objeto global
                Globales gl = new Globales();

                if (!gl.ValidarInternet())
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                else
                {
                    Internet = false;
                }
                //URL de consulta al servicio
                string url = utils.Globales.GBLstrUrlWebservice +
                    "{\"clase\":\"acerca\",\"accion\":\"consultaAcerca\"" + campos + "}";
                // GetStringAsync throws on a non-success status; the catch below shows that
                // message.
                var response = await client.GetStringAsync(url);
                resultRestAcerca resultAcerca = JsonConvert.DeserializeObject<resultRestAcerca>(response);
            
                // Only the first element of data is read; an empty array throws and also ends in
                // the catch.
                if (resultAcerca.status == "success")
                {
                    //Agrega el contenido al label y le aplica el estilo
                    lblAcercaDe.Text = $"<strong>{resultAcerca.data[0].descripcion}</strong>";
                }
                else
                {
                    await DisplayAlert("Alert", "Error en la consulta: " + resultAcerca.msg, "OK");
                }
            }
            catch (Exception exc)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error: ", exc.Message.ToString(), "Ok");
            }
            // Reached after both success and error; the offline branch clears IsBusy before its
            // early return.
            IsBusy = false;
        }

        private void Reintentar_Clicked(object sender, System.EventArgs e)
        {
            // Reruns the whole load without awaiting it.
            OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Redirige al home
                await Shell.Current.GoToAsync("//home");
            });
            // Returning true marks the back press as handled, so only the queued navigation to
            // home happens.
            return true;
        }
    }
}
