/*
 * Runs a staff-directory search when constructed. The constructor starts cargandoPersonal without
 * awaiting it, and that method sends the search-type id, the filter text, the assignment id and a
 * dataVisita object describing the device. listaPersonal is filled from a reply whose status is
 * "success"; any other reply shows its msg. IsBusy marks the load in progress, and Internet turns
 * true when the connectivity check fails.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class ListStaffDirectoryViewModel : INotifyPropertyChanged
    {
        HttpClient client;
        /// <summary>
        /// Created only after the connectivity check passes, so it stays null when there is no
        /// connection.
        /// </summary>
        public ObservableCollection<dataRestPersonal> listaPersonal { get; set; }

        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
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
                OnPropertyChanged(nameof(Internet));
            }
        }
        /// <summary>
        /// The search objects must be non-null, because their id values are read while the URL is
        /// built.
        /// </summary>
        public ListStaffDirectoryViewModel(rsTipoBusqueda objTipoBusqueda, rsAdscripcionBusqueda objAdscripcionBusqueda, String strFiltro)
        {
            var clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);

            cargandoPersonal(objTipoBusqueda, objAdscripcionBusqueda, strFiltro);
        }

        async void cargandoPersonal(rsTipoBusqueda objTipoBusqueda, rsAdscripcionBusqueda objAdscripcionBusqueda, String strFiltro)
        {
            this.IsBusy = true;

            // Starts with a comma because it is appended after the other members of the request
            // object, for example ,"dataVisita":{"identificador":"…","fabricante":"…",…}. Only
            // modelo goes through GBLValorJson; the other values are placed between quotes as they
            // are.
            string dataVisita = ",\"dataVisita\":{";
            // App.id is read directly from the App class.
            dataVisita += "\"identificador\":\"" + App.id + "\",";
            dataVisita += "\"fabricante\":\"" + Xamarin.Essentials.DeviceInfo.Manufacturer + "\",";
            dataVisita += "\"modelo\":" + utils.Globales.GBLValorJson(Xamarin.Essentials.DeviceInfo.Model) + ",";
            dataVisita += "\"plataforma\":\"" + Xamarin.Essentials.DeviceInfo.Platform.ToString() + "\",";
            dataVisita += "\"version\":\"" + Xamarin.Essentials.DeviceInfo.VersionString + "\"";
            dataVisita += "}";

            try
            {
                Applicacion.utils.Globales globales = new Globales();

                if (!globales.ValidarInternet())
                {
                    this.IsBusy = false;
                    this.Internet = true;
                    return;
                }

                this.Internet = false;
                listaPersonal = new ObservableCollection<dataRestPersonal>();
                // Each value is placed between quotes, so the service receives tipo, filtro and
                // idadscripcion as JSON strings.
                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\":\"personal\",\"accion\":\"consultaPersonal\",\"tipo\":\"" + objTipoBusqueda.id + "\",\"filtro\":\"" + strFiltro + "\",\"idadscripcion\":\"" + objAdscripcionBusqueda.id + "\"";
                strUrl += dataVisita;
                strUrl += "}";
                var content = await client.GetStringAsync(strUrl);
                // Status must be "success"; otherwise the service's msg is shown with no prefix.
                var posts = JsonConvert.DeserializeObject<resultRestPersonal>(content);
                if (posts.status == "success")
                {
                    foreach (var post in posts.data)
                    {
                        
                        // Copies id, name, position, assignment and photo for each person in the
                        // reply.
                        listaPersonal.Add(new dataRestPersonal
                        {
                            id = post.id,
                            nombre_completo = post.nombre_completo,
                            puesto = post.puesto,
                            adscripcion = post.adscripcion,
                            foto = post.foto
                        });
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", posts.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                // mostrarAlerta is not awaited, so IsBusy is cleared while the alert is still
                // open.
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }


            this.IsBusy = false;
        }

        /// <summary>
        /// Raised by the IsBusy and Internet setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        /// <summary>
        /// Being async void, callers cannot wait for the alert to close.
        /// </summary>
        async private void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
