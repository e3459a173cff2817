/*
 * Fetches one news item by its id and exposes its image, title, date and text for binding. The
 * constructor starts cargandoDetalleNoticia without awaiting it; the request is a JSON object
 * appended to GBLstrUrlWebservice with no dataVisita block, and only the first element of the
 * returned data is used. IsBusy and Internet report the loading and offline states.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class DetailPressReleasesViewModel : INotifyPropertyChanged
    {
        private readonly HttpClient client;

        string img;
        public string Img
        {
            get { return img; }
            set { img = value; OnPropertyChanged("Img"); }
        }


        string titulo;
        public string Titulo
        {
            get { return titulo; }
            set { titulo = value; OnPropertyChanged("Titulo"); }
        }

        string fecha;
        public string Fecha
        {
            get { return fecha; }
            set { fecha = value; OnPropertyChanged("Fecha"); }
        }

        string nota;
        public string Nota
        {
            get { return nota; }
            set { nota = value; OnPropertyChanged("Nota"); }
        }

        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            // True marks a failed connectivity check; false is set once the check passes.
            set { if (_internet == value) return; _internet = value; OnPropertyChanged("Internet"); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { if (_isBusy == value) return; _isBusy = value; OnPropertyChanged("IsBusy"); }
        }

        public DetailPressReleasesViewModel(string idNoticia)
        {
            #region Uso SSL
            client = new HttpClient();
            #endregion

            // Not awaited, so the properties stay null until the response arrives.
            cargandoDetalleNoticia(idNoticia);
        }

        private async void cargandoDetalleNoticia(string idNoticia)
        {
            IsBusy = true;
            try
            {
                Globales global = new Globales();
                // The early return skips the final IsBusy = false, so it is cleared here.
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;

                // idNoticia is placed between quotes as given, not passed through GBLValorJson.
                string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"": ""noticias"",""accion"":""consultaDetalleNoticia"",""id"":""" + idNoticia + @"""";
                url += @"}";
                var content = await client.GetStringAsync(url);
                resultRestDetalleNoticia ObjDetalleNoticia = JsonConvert.DeserializeObject<resultRestDetalleNoticia>(content);

                if (ObjDetalleNoticia.status == "success")
                {
                    // The break keeps only the first item; with an empty data array the properties
                    // keep their previous values.
                    foreach (var item in ObjDetalleNoticia.data)
                    {
                        Img = item.img;
                        Titulo = item.titulo;
                        Fecha = item.fecha;
                        Nota = item.nota;
                        break;
                    }
                }
                else
                {
                    // A failed status shows the service's msg text alone, with no prefix added.
                    await Application.Current.MainPage.DisplayAlert("Alerta", ObjDetalleNoticia.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                // mostrarAlerta is async void and not awaited, so IsBusy is cleared while the
                // alert is still open.
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            IsBusy = false;
        }


        #region Notificacion Cambios en las propiedades
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Fire-and-forget wrapper: callers cannot await the alert or observe its failure.
        /// </summary>
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
