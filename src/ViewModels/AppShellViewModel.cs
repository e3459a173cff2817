/*
 * Fetches the privacy notice URL in the background when the view model is created, and exposes it
 * through UrlAvisoPrivacidad. VerAvisoPrivacidad opens whatever path is passed to it in the system
 * browser.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class AppShellViewModel : INotifyPropertyChanged
    {
        readonly HttpClient client;

        Command verAvisoPrivacidad;

        private string _urlAvisoPrivacidad;

        public AppShellViewModel()
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);

            // A null parameter becomes an empty string, which mostrarAvisoPrivacidad ignores; a
            // parameter that is not a string makes the cast throw.
            VerAvisoPrivacidad = new Command((parameter) =>
            {
                string rutaAvisoPrivacidad = "";

                if (parameter != null)
                {
                    rutaAvisoPrivacidad = (string)parameter;
                }

                mostrarAvisoPrivacidad(rutaAvisoPrivacidad);

                return;

            });

            // Starting at "" rather than null raises one change notification, and the property
            // keeps "" until the fetch succeeds.
            UrlAvisoPrivacidad = "";

            getAvisoPrivacidad();
        }

        public Command VerAvisoPrivacidad
        {
            get {
                return verAvisoPrivacidad;
            }
            set {
                verAvisoPrivacidad = value;
            }
        }

        public string UrlAvisoPrivacidad
        {
            get { return _urlAvisoPrivacidad; }
            set
            {
                if (_urlAvisoPrivacidad != value)
                {
                    _urlAvisoPrivacidad = value;
                    OnPropertyChanged("UrlAvisoPrivacidad");
                }
            }
        }

        /// <summary>
        /// Any failure is swallowed silently, so the URL simply stays "".
        /// </summary>
        private async void getAvisoPrivacidad()
        {
            try
            {

                string urlAddress = utils.Globales.GBLstrUrlWebservice +
                                         "{\"clase\": \"avisos\"" +
                                         ",\"accion\":\"consultaAvisoPrivacidad\"";
                urlAddress += "}";

                var data = await client.GetStringAsync(urlAddress);
                resultRestAvisoPrivacidad result = JsonConvert.DeserializeObject<resultRestAvisoPrivacidad>(data);

                if (result.status == "success")
                {
                    // If several items come back, the last url wins; an empty data list leaves the
                    // URL unchanged.
                    foreach (var x in result.data)
                    {
                        UrlAvisoPrivacidad = x.url;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void mostrarAvisoPrivacidad(string rutaAvisoPrivacidad)
        {
            // An empty path opens nothing.
            if (rutaAvisoPrivacidad != "")
            {
                await Browser.OpenAsync(rutaAvisoPrivacidad);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        //Mostrar alertas
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
