/*
 * Loads the user's notifications once, for the filter passed to the constructor, and exposes them
 * with flags for the busy state, connectivity, an empty result and the active tab. The filter
 * value picks both the tab flag and the tipo field that is sent. The email comes from the
 * application's stored properties, and the device data is sent with each query. The list is filled
 * only when the response status is "success"; otherwise no message is shown and the page falls to
 * the empty state.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class NotificacionesViewModel : INotifyPropertyChanged

    {
        /// <summary>
        /// Raises no PropertyChanged when replaced, so the bound view sees only the collection's
        /// own Add events.
        /// </summary>
        public ObservableCollection<dataRestNotificaciones> listNotificaciones { get; set; }
        private readonly HttpClient client;
        private bool _isBusy = false;
        /// <summary>
        /// True when the connectivity check failed, as in MeetingsViewModel.
        /// </summary>
        private bool _internet = false;
        /// <summary>
        /// Set only after a completed query that leaves the list empty; it stays false when offline
        /// or after an exception.
        /// </summary>
        private bool _sinRegistros;
        private bool _isTodas;
        private bool _isPendientes;
        private bool _isNotificadas;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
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
                    OnPropertyChanged(nameof(Internet));
                }
            }
        }

        public bool sinRegistros
        {
            get { return _sinRegistros; }
            set
            {
                if (_sinRegistros != value)
                {
                    _sinRegistros = value;
                    OnPropertyChanged(nameof(sinRegistros));
                }
            }
        }

        public bool IsTodas
        {
            get { return _isTodas; }
            set
            {
                if (_isTodas != value)
                {
                    _isTodas = value;
                    OnPropertyChanged(nameof(IsTodas));
                }
            }
        }

        public bool IsPendientes
        {
            get { return _isPendientes; }
            set
            {
                if (_isPendientes != value)
                {
                    _isPendientes = value;
                    OnPropertyChanged(nameof(IsPendientes));
                }
            }
        }

        public bool IsNotificadas
        {
            get { return _isNotificadas; }
            set
            {
                if (_isNotificadas != value)
                {
                    _isNotificadas = value;
                    OnPropertyChanged(nameof(IsNotificadas));
                }
            }
        }

        public NotificacionesViewModel(string tipo)
        {

            HttpClientHandler clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);
            // Starts an async void load that is not awaited, so the constructor returns before any
            // data arrives.
            this.cargandoNotificaciones(tipo);

        }

        private async void cargandoNotificaciones(string tipo)
        {
            // All flags are reset first so that only the ones set by this run remain true.
            this.IsBusy = true;
            this.sinRegistros = false;
            this.IsTodas = false;
            this.IsPendientes = false;
            this.IsNotificadas = false;

            // The same device fragment that MeetingsViewModel sends when loading courts, appended
            // after the tipo field.
            string dataVisitante = ",\"dataVisita\":{";
            dataVisitante = dataVisitante + "\"identificador\":\"" + App.id + "\",";
            dataVisitante = dataVisitante + "\"fabricante\":\"" + Xamarin.Essentials.DeviceInfo.Manufacturer + "\",";
            dataVisitante = dataVisitante + "\"modelo\":" + utils.Globales.GBLValorJson(Xamarin.Essentials.DeviceInfo.Model) + ",";
            dataVisitante = dataVisitante + "\"plataforma\":\"" + Xamarin.Essentials.DeviceInfo.Platform.ToString() + "\",";
            dataVisitante = dataVisitante + "\"version\":\"" + Xamarin.Essentials.DeviceInfo.VersionString + "\"";
            dataVisitante += "}";

            try
            {
                Globales globales = new Globales();
                bool TengoInternet = globales.ValidarInternet();
                // Offline: the list is not created, and no request is sent.
                if (!TengoInternet)
                {
                    IsBusy = false;
                    Internet = true;
                }
                else
                {

                    this.Internet = false;
                    string correo = "";
                    // Without a stored "correo" key an empty email is sent.
                    if (Application.Current.Properties.ContainsKey("correo"))
                    {
                        correo = Application.Current.Properties["correo"].ToString();
                    }

                    // "0", "1" and "4" each turn on one tab flag; any other value leaves all three
                    // off but is still sent as tipo.
                    switch (tipo)
                    {
                        case "0":
                            this.IsTodas = true;
                            break;
                        case "1":
                            this.IsPendientes = true;
                            break;
                        case "4":
                            this.IsNotificadas = true;
                            break;
                    }
                    listNotificaciones = new ObservableCollection<dataRestNotificaciones>();
                    //realizar la consulta
                    string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\":\"notificaciones\"," +
                    "\"accion\":\"consultaNotificaciones\"," +
                    "\"correo\":" + utils.Globales.GBLValorJson(correo) + "," +
                    "\"tipo\":\"" + tipo + "\"";
                    strUrl += dataVisitante;
                    strUrl += "}";

                    // No status alert follows; a failure status just leaves the list empty.
                    var response = await client.GetStringAsync(strUrl);

                    resultRestNotificaciones result = JsonConvert.DeserializeObject<resultRestNotificaciones>(response);
                    if (result.status == "success")
                    {
                        // Copies each of the ten shown fields into a new object.
                        foreach (dataRestNotificaciones notificacion in result.data)
                        {
                            listNotificaciones.Add(new dataRestNotificaciones()
                            {
                                id = notificacion.id,
                                imagen = notificacion.imagen,
                                banderaRoja = notificacion.banderaRoja,
                                juzgado = notificacion.juzgado,
                                diligencia = notificacion.diligencia,
                                expediente = notificacion.expediente,
                                fechaNotificacion = notificacion.fechaNotificacion,
                                descripcion = notificacion.descripcion,
                                colorTitulo = notificacion.colorTitulo,
                                estiloTitulo = notificacion.estiloTitulo
                            });
                        }
                    }
                    // Also true when the status was not "success", because the list was created
                    // empty before the request.
                    if (listNotificaciones.Count == 0)
                    {
                        this.sinRegistros = true;
                    }
                }

            }
            catch (Exception ex)
            {
                // Unlike the other view models, this alert is awaited, so IsBusy stays on until
                // the user closes the dialog.
                await App.Current.MainPage.DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }

            this.IsBusy = false;
        }


        private async void loguearse()
        {
            // Turns IsBusy on and straight back off; when it was false before, that raises two
            // notifications and leaves the state unchanged.
            this.IsBusy = true;
            this.IsBusy = false;
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            // async void, so the caller does not wait for the dialog.
            await App.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
