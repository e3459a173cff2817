/*
 * Fetches the privacy-notice URL from the web service at construction and exposes a command that
 * opens a URL in the system browser. The command opens whatever string it receives as its
 * parameter, not the stored property. Failures of the request are caught without any message,
 * leaving the URL empty.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class HomeViewModel: INotifyPropertyChanged
    {
        HttpClient client;
        private Xamarin.Forms.Command verAvisoPrivacidad;
        private string _urlAvisoPrivacidad;
        
        /// <summary>
        /// Built in the constructor as a Command&lt;object&gt; whose parameter is treated as the
        /// URL string.
        /// </summary>
        public Xamarin.Forms.Command VerAvisoPrivacidad
        {
            get { return verAvisoPrivacidad; }
            set { verAvisoPrivacidad = value; }
        }
        /// <summary>
        /// Holds the URL from the last successful reply, or an empty string.
        /// </summary>
        public string UrlAvisoPrivacidad
        {
            get => _urlAvisoPrivacidad;
            set
            {
                if (_urlAvisoPrivacidad == value)
                    return;

                _urlAvisoPrivacidad = value;
                OnPropertyChanged(nameof(UrlAvisoPrivacidad));
            }
        }


        public HomeViewModel() {
            var clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);

            // A null parameter becomes an empty string, which mostrarAvisoPrivacidad treats as
            // nothing to open.
            this.VerAvisoPrivacidad = new Command<object>((object parameter) => {
                String UrlAvisoPrivacidad = "";
                if (parameter != null)
                {
                    UrlAvisoPrivacidad = (string)parameter;
                }
                mostrarAvisoPrivacidad(UrlAvisoPrivacidad);
            });



            // Moving from null to an empty string raises PropertyChanged once before the request
            // starts.
            this.UrlAvisoPrivacidad = "";
            getAvisoPrivacidad();
            

        }

        async void getAvisoPrivacidad()
        {
            try
            {

                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"avisos\",\"accion\":\"consultaAvisoPrivacidad\"";
                strUrl += "}";

                var content = await client.GetStringAsync(strUrl);
                var posts = JsonConvert.DeserializeObject<resultRestAvisoPrivacidad>(content);
                if (posts.status == "success")
                {
                    // Each entry overwrites the previous one, so the last url wins; an empty data
                    // list leaves the empty string.
                    foreach (var post in posts.data)
                    {
                        UrlAvisoPrivacidad = post.url;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

        }

        async void mostrarAvisoPrivacidad(String rutaAvisoPrivacidad)
        {

            // An empty string skips the browser call entirely.
            if (rutaAvisoPrivacidad != "")
            {
                await Browser.OpenAsync(rutaAvisoPrivacidad);
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        async private void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
