/*
 * Loads one page of news items from the web service into noticias as soon as the view model is
 * built, and exposes IsBusy and Internet for the view to bind. The constructor starts
 * cargandoNoticias without awaiting it, so it returns at the first await. At that point noticias
 * is a new empty collection when the device is online, or still null when it is not. The request
 * is a GET whose query carries a JSON object, and any failure ends in an alert rather than an
 * exception.
 */
using Applicacion.Models;
using System;
using System.Net.Http;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;


using Xamarin.Forms;
using Applicacion.utils;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class PressReleasesViewModel : INotifyPropertyChanged
    {
        readonly HttpClient client;
        public ObservableCollection<dataRestNoticias> noticias { get; set; }
        bool _isBusy;
        bool _internet;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }
        /// <summary>
        /// Internet is true when the last check found no connection, and false when one was found.
        /// </summary>
        public bool Internet
        {
            get => _internet;
            set
            {
                if (_internet != value)
                {
                    _internet = value;
                    OnPropertyChanged("Internet");
                }
            }
        }
        public PressReleasesViewModel(string filtro)
        {
            HttpClientHandler handler = new HttpClientHandler();
            client = new HttpClient(handler);
            cargandoNoticias(filtro);
        }
        async void cargandoNoticias(string filtro)
        {
            IsBusy = true;
            // The dataVisita fragment starts with a comma because it is appended as a further
            // member of the request object, after filtro and before the closing brace. modelo has
            // no literal quotes because GBLValorJson supplies them.
            string parameters = ",\"dataVisita\":{";
            parameters += "\"identificador\":\"" + App.id + "\",";
            parameters += "\"fabricante\":\"" + Xamarin.Essentials.DeviceInfo.Manufacturer + "\",";
            parameters += "\"modelo\":" + utils.Globales.GBLValorJson(Xamarin.Essentials.DeviceInfo.Model) + ",";
            parameters += "\"plataforma\":\"" + Xamarin.Essentials.DeviceInfo.Platform.ToString() + "\",";
            parameters += "\"version\":\"" + Xamarin.Essentials.DeviceInfo.VersionString + "\"";
            parameters += "}";
            try
            {
                Globales globales = new Globales();
                if (!(globales.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true; return;
                }
                else
                {
                    Internet = false;
                }

                noticias = new ObservableCollection<dataRestNoticias>();
                // Asks for page 1 with 10 items. filtro goes through GBLValorJson, so quotes or
                // spaces in it keep both the JSON and the URL valid, and null becomes an empty
                // string.
                string uri = utils.Globales.GBLstrUrlWebservice + "{\"clase\":\"noticias\",\"accion\":\"consultaNoticias\",\"pagina\":\"1\",\"tamanio\":\"10\",\"filtro\":" + utils.Globales.GBLValorJson(filtro);
                uri += parameters;
                uri += "}";
                var content = await client.GetStringAsync(uri);
                resultRestNoticias result = JsonConvert.DeserializeObject<resultRestNoticias>(content);
                if (result.status == "success")
                {

                    // Only id, titulo, img, texto and fecha are copied into the new objects.
                    foreach (dataRestNoticias noticia in result.data)
                    {
                        noticias.Add(new dataRestNoticias
                        {
                            id = noticia.id,
                            titulo = noticia.titulo,
                            img = noticia.img,
                            texto = noticia.texto,
                            fecha = noticia.fecha
                        });
                    }
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Alerta", @"No se encontró información para los datos proporcionados.", @"OK");
            }
            catch (Exception Error)
            {
                // DisplayAlert is awaited here, so IsBusy stays true until the user closes the
                // alert.
                await Application.Current.MainPage.DisplayAlert("Error: ", Error.Message.ToString(), @"Ok");
            }
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
