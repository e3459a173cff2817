/*
 * Loads the court dependencies that match a filter from the web service and lets the user open the
 * detail page of one of them. The constructor wires the detail command and starts the load, which
 * keeps running after the constructor returns. IsBusy and Internet report loading and connectivity
 * to the bound view. The request is a single GET whose query is a JSON object built by string
 * concatenation, including a block that describes the device.
 */
using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using Applicacion.Models;
using Applicacion.Views;
using Applicacion.utils;

namespace Applicacion.ViewModels
{
    public class CourtDirectoryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each load replaces this with a new, empty collection before the request is sent. The
        /// property itself raises no PropertyChanged, so only item additions are announced.
        /// </summary>
        public ObservableCollection<dataRestDependencias> listaDependencias { get; set; }

        private readonly HttpClient client;
        Command verDetalleAdscripcionCmd;
        public Command VerDetalleAdscripcionCmd
        {
            get { return verDetalleAdscripcionCmd; }
            set { verDetalleAdscripcionCmd = value; }
        }

        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            set
            {
                if (_internet == value)
                    return;
                _internet = value;
                OnPropertyChanged("Internet");
            }
        }

        public CourtDirectoryViewModel(string filtro)
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);

            // A null parameter yields an empty dataRestDependencias, so the detail page still
            // opens. A non-null parameter of another type throws InvalidCastException at the cast.
            // The navigation task is not awaited.
            VerDetalleAdscripcionCmd = new Command((parameter) =>
            {
                var valor = new dataRestDependencias();
                if (parameter != null)
                {
                    valor = (dataRestDependencias)parameter;
                }
                mostrarDetalleAdscripcion(valor);
            });
            cargandoDependencias(filtro);
        }

        async Task mostrarDetalleAdscripcion(dataRestDependencias Adscripcion)
        {
            await Shell.Current.Navigation.PushAsync(new DetailCourtDirectoryPage(Adscripcion));
        }

        /// <summary>
        /// Sets IsBusy before any work and clears it on each exit: the offline return, the end of
        /// the try block and the catch block.
        /// </summary>
        async void cargandoDependencias(string filtro)
        {
            IsBusy = true;
            //DATOS DEL USUARIO
            string dataJsonVisita = ",\"dataVisita\":{";
            // The fragment starts with a comma so it can follow the last field of the request
            // object and come before its closing brace. The model goes through GBLValorJson
            // instead of being wrapped in literal quotes like the other fields.
            dataJsonVisita += "\"identificador\":\"" + App.id + "\",";
            dataJsonVisita += "\"fabricante\":\"" + DeviceInfo.Manufacturer + "\",";
            dataJsonVisita += "\"modelo\":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + ",";
            dataJsonVisita += "\"plataforma\":\"" + DeviceInfo.Platform.ToString() + "\",";
            dataJsonVisita += "\"version\":\"" + DeviceInfo.VersionString + "\"";
            dataJsonVisita += "}";

            var apiUrl ="";

            try
            {
                Globales oGlobales = new Globales();
                // Internet is set to true when no connection is found, so true marks the offline
                // state. IsBusy is cleared here because the return skips the later reset.
                if (!oGlobales.ValidarInternet())
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                } 
                Internet = false;
             
                listaDependencias = new ObservableCollection<dataRestDependencias>();
                // Example: for filter f, the query becomes the base URL followed by
                // {"clase":"dependencias","accion":"consultaDependencias","filtro":GBLValorJson(f),"dataVisita":{...}}.
                apiUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\":\"dependencias\",\"accion\":\"consultaDependencias\",\"filtro\":" + utils.Globales.GBLValorJson(filtro);
                apiUrl += dataJsonVisita;
                apiUrl += "}";



                var content = await client.GetStringAsync(apiUrl);
                var result = JsonConvert.DeserializeObject<resultRestDependencias>(content);
                // Only the status "success" fills the list, copying each item field by field into
                // a new object. Any other status shows the server's msg and leaves the list empty.
                if (result.status == "success")
                {
                    foreach (var Adscripcion in result.data)
                    {
                        listaDependencias.Add(new dataRestDependencias
                        {
                            id = Adscripcion.id,
                            tipo = Adscripcion.tipo,
                            descripcion = Adscripcion.descripcion,
                            telefono = Adscripcion.telefono,
                            email = Adscripcion.email,
                            direccion = Adscripcion.direccion,
                            latitud = Adscripcion.latitud,
                            longitud = Adscripcion.longitud,
                            fotografia = Adscripcion.fotografia
                        });
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", result.msg, "OK");
                }
                IsBusy = false;
            }
            catch (Exception e)
            {
                // Any exception from the request, the deserialization or the copy loop ends up
                // here and its message is shown. Items already added stay in the list.
                await Application.Current.MainPage.DisplayAlert("Error: ", e.Message.ToString(), "Ok");
                IsBusy = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

    }
}
