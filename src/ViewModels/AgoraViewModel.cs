/*
 * Loads dependency types and courts from a web service and exposes them as observable collections
 * for data binding. Each request is a JSON object appended as text to a base URL string. The
 * constructor starts loading types at once without waiting for the result, and juzgados starts
 * empty until cargandoJuzgadosPorTipo refills it for a chosen type id. Each loader sets IsBusy
 * while it runs and checks connectivity first; Internet becomes true when ValidarInternet returns
 * false and false otherwise. A non-success status shows the service's msg in an alert on MainPage,
 * and an exception shows its message.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class AgoraViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One client, created in the constructor, is shared by every loader in this class.
        /// </summary>
        readonly HttpClient client;
        private bool _isBusy;
        /// <summary>
        /// Backs Internet; true means the most recent check found no connection.
        /// </summary>
        private bool _internet;

        public ObservableCollection<dataRestAgoraTiposDep> tiposdep { get; set; }
        public ObservableCollection<dataRestAgoraJuzgados> juzgados { get; set; }

        public AgoraViewModel()
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);

            // The method is async void, so the constructor returns before any data arrives; with
            // no connection, tiposdep stays null because its assignment comes after the
            // connectivity check.
            cargandoTiposDep();

            // Gives bindings an empty collection before any dependency type has been chosen.
            juzgados = new ObservableCollection<dataRestAgoraJuzgados>();
            OnPropertyChanged("juzgados");
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Raises PropertyChanged only on a real change, so repeated sets of the same value
                // notify nothing.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public bool Internet
        {
            get { return _internet; }
            set
            {
                if (_internet != value)
                {
                    _internet = value;
                    OnPropertyChanged("Internet");
                }
            }
        }

        /// <summary>
        /// Fetches dependency types with device details attached and fills a fresh tiposdep
        /// collection.
        /// </summary>
        private async void cargandoTiposDep()
        {
            IsBusy = true;

            //Información del dispositivo
            string jsonVisita = ",\"dataVisita\":{";
            // The fragment starts with a comma because it is spliced after other members of the
            // request object, giving
            // ,"dataVisita":{"identificador":"…","fabricante":"…","modelo":…,"plataforma":"…","version":"…"};
            // modelo has no quotes here, so GBLValorJson's output goes in exactly as returned.
            jsonVisita = jsonVisita + "\"identificador\":\"" + App.id + "\",";
            jsonVisita = jsonVisita + "\"fabricante\":\"" + DeviceInfo.Manufacturer + "\",";
            jsonVisita = jsonVisita + "\"modelo\":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + ",";
            jsonVisita = jsonVisita + "\"plataforma\":\"" + DeviceInfo.Platform.ToString() + "\",";
            jsonVisita = jsonVisita + "\"version\":\"" + DeviceInfo.VersionString + "\"";
            jsonVisita += "}";

            try
            {
                var globales = new Applicacion.utils.Globales();
                var TengoInternet = globales.ValidarInternet();

                if (!TengoInternet)
                {
                    // This early return skips the final IsBusy reset, so it clears the flag
                    // itself.
                    IsBusy = false;
                    this.Internet = true;
                    return;
                }
                else
                {
                    this.Internet = false;
                }

                // The result has the form base + {"clase":
                // "agora","accion":"consultaTiposDependencia","dataVisita":{…}}, with the closing
                // brace added after the device fragment.
                string urlAddress = utils.Globales.GBLstrUrlWebservice +
                                         "{\"clase\": \"agora\"" +
                                         ",\"accion\":\"consultaTiposDependencia\"";
                urlAddress += jsonVisita;
                urlAddress += "}";

                // A new collection replaces the old one on every call, so earlier results are
                // never merged.
                tiposdep = new ObservableCollection<dataRestAgoraTiposDep>();

                var data = await client.GetStringAsync(urlAddress);
                resultRestAgoraTiposDep result = JsonConvert.DeserializeObject<resultRestAgoraTiposDep>(data);

                // Only the exact string "success" counts; any other status, including null, leads
                // to the alert with result.msg.
                if (result.status == "success")
                {
                    foreach (var x in result.data)
                    {
                        // Each item is copied field by field into a new instance rather than added
                        // directly.
                        tiposdep.Add(new dataRestAgoraTiposDep
                        {
                            idTipoDependencia = x.idTipoDependencia,
                            claveTipoDependencia = x.claveTipoDependencia,
                            TipoDependencia = x.TipoDependencia,
                            Estatus = x.Estatus,
                            Esquema = x.Esquema
                        });
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex1)
            {
                // Network errors, bad JSON and a null result all end here, and the method then
                // continues to clear IsBusy.
                mostrarAlerta("Error: ", ex1.Message.ToString(), "Ok");
            }

            // Reached after success, after a status alert or after an exception, but not after the
            // no-connection return.
            IsBusy = false;
        }

        /// <summary>
        /// Loads courts for one dependency type and sends no device details. For idTipoDependencia
        /// "3", the request ends with ,"tipo":"3"}, because the id is placed between quotes as
        /// given.
        /// </summary>
        public async void cargandoJuzgadosPorTipo(string idTipoDependencia)
        {
            IsBusy = true;

            try
            {
                var globales = new Applicacion.utils.Globales();
                var TengoInternet = globales.ValidarInternet();

                if (!TengoInternet)
                {
                    IsBusy = false;
                    this.Internet = true;
                    return;
                }
                else
                {
                    this.Internet = false;
                }

                string urlAddress = utils.Globales.GBLstrUrlWebservice +
                                        "{\"clase\": \"agora\"" +
                                         ",\"accion\":\"consultaAdscripcionesPorTipo\"" +
                                         ",\"tipo\":\"" + idTipoDependencia + "\"";
                urlAddress += "}";

                // A new instance needs this notification for bindings to pick it up.
                juzgados = new ObservableCollection<dataRestAgoraJuzgados>();
                OnPropertyChanged("juzgados");

                var data = await client.GetStringAsync(urlAddress);
                resultRestAgoraJuzgados result = JsonConvert.DeserializeObject<resultRestAgoraJuzgados>(data);

                if (result.status == "success")
                {
                    foreach (var x in result.data)
                    {
                        juzgados.Add(new dataRestAgoraJuzgados
                        {
                            id = x.id,
                            nombre = x.nombre,
                            dsn = x.dsn
                        });
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex1)
            {
                mostrarAlerta("Error: ", ex1.Message.ToString(), "Ok");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Loads every court with no type filter and attaches the same device details as the type
        /// loader.
        /// </summary>
        private async void cargandoJuzgadosAgora()
        {
            IsBusy = true;

            //Información del dispositivo
            string jsonVisita = ",\"dataVisita\":{";
            jsonVisita = jsonVisita + "\"identificador\":\"" + App.id + "\",";
            jsonVisita = jsonVisita + "\"fabricante\":\"" + DeviceInfo.Manufacturer + "\",";
            jsonVisita = jsonVisita + "\"modelo\":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + ",";
            jsonVisita = jsonVisita + "\"plataforma\":\"" + DeviceInfo.Platform.ToString() + "\",";
            jsonVisita = jsonVisita + "\"version\":\"" + DeviceInfo.VersionString + "\"";
            jsonVisita += "}";

            try
            {
                var globales = new Applicacion.utils.Globales();
                var TengoInternet = globales.ValidarInternet();

                if (!TengoInternet)
                {
                    IsBusy = false;
                    this.Internet = true;
                    return;
                }
                else
                {
                    this.Internet = false;
                }

                // Builds base + {"clase":
                // "agora","accion":"consultaAdscripciones","dataVisita":{…}}.
                string urlAddress = utils.Globales.GBLstrUrlWebservice +
                                         "{\"clase\": \"agora\"" +
                                         ",\"accion\":\"consultaAdscripciones\"";
                urlAddress += jsonVisita;
                urlAddress += "}";

                // Replaces the collection before the request; items are then added to this new
                // instance.
                juzgados = new ObservableCollection<dataRestAgoraJuzgados>();

                var data = await client.GetStringAsync(urlAddress);
                resultRestAgoraJuzgados result = JsonConvert.DeserializeObject<resultRestAgoraJuzgados>(data);

                if (result.status == "success")
                {
                    foreach (var x in result.data)
                    {
                        juzgados.Add(new dataRestAgoraJuzgados
                        {
                            id = x.id,
                            nombre = x.nombre,
                            dsn = x.dsn
                        });
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex1)
            {
                mostrarAlerta("Error: ", ex1.Message.ToString(), "Ok");
            }

            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names are passed as string literals, so they must match the property names
        /// exactly for bindings to update.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        //Mostrar alertas
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            // Because this is async void, callers do not wait for the alert, and the loader resets
            // IsBusy while the alert is still open.
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
