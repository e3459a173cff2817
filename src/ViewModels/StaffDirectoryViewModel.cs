/*
 * Builds the option lists a search screen binds to: tipoBusqueda, with two fixed entries, and
 * adscripcionBusqueda, which starts with a local entry and is extended with the entries returned
 * by the web service's personal class. The constructor starts cargandoPersonal without awaiting
 * it. When the device is online, both collections are created and their local entries added before
 * the first await, so they already exist when the constructor returns. If the request fails or
 * reports an error, the local entries remain and an alert is shown.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using Applicacion.utils;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class StaffDirectoryViewModel : INotifyPropertyChanged
    {
        readonly HttpClient client;
        public ObservableCollection<rsAdscripcionBusqueda> adscripcionBusqueda { get; set; }
        public ObservableCollection<rsTipoBusqueda> tipoBusqueda { get; set; }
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
        public StaffDirectoryViewModel()
        {
            HttpClientHandler handler = new HttpClientHandler();
            client = new HttpClient(handler);
            cargandoPersonal();
        }
        async void cargandoPersonal()
        {
            IsBusy = true;
            // This is the same dataVisita fragment as in PressReleasesViewModel: it begins with a
            // comma because it is appended after filtro, and modelo is quoted by GBLValorJson.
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
                // When offline, Internet becomes true and both collections keep their previous
                // value, which is null on the first call.
                if (!(globales.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true; return;
                }
                else
                {
                    Internet = false;
                }
                adscripcionBusqueda = new ObservableCollection<rsAdscripcionBusqueda>();
                tipoBusqueda = new ObservableCollection<rsTipoBusqueda>();
                // tipoBusqueda ids are fixed strings: 1 for Nombre and 2 for Puesto.
                tipoBusqueda.Add(new rsTipoBusqueda { id = "1", descripcion = "Nombre" });
                tipoBusqueda.Add(new rsTipoBusqueda { id = "2", descripcion = "Puesto" });
                // Id 0 is a local entry placed first, ahead of every entry the server returns.
                adscripcionBusqueda.Add(new rsAdscripcionBusqueda { id = "0", descripcion = "Poder Judicial" });
                // filtro is a literal empty JSON string, not passed through GBLValorJson.
                string uri = utils.Globales.GBLstrUrlWebservice + "{\"clase\":\"personal\",\"accion\":\"consultaAdscripciones\",\"filtro\":\"\"";
                uri += parameters;
                uri += "}";

                var content = await client.GetStringAsync(uri);
                resultAdscripcionBusqueda result = JsonConvert.DeserializeObject<resultAdscripcionBusqueda>(content);
                if (result.status == "success")
                {

                    foreach (rsAdscripcionBusqueda adscripcion in result.data)
                    {
                        // Each server item is copied with only its id and descripcion.
                        adscripcionBusqueda.Add(new rsAdscripcionBusqueda {  id = adscripcion.id, descripcion = adscripcion.descripcion });
                    }
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Alerta", @"Error en la consulta: " + result.msg, @"OK");
            }
            catch (Exception Error)
            {
                // The alert is not awaited, so IsBusy returns to false while the alert is still
                // shown.
                mostrarAlerta("Error: ", Error.Message.ToString(), @"Ok");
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
