/*
 * Loads one staff member's detail, using the id of the dataRestPersonal object that is passed in,
 * and exposes the returned fields for binding. The constructor starts cargandoDetallePersona
 * without awaiting it, and the request carries the dataVisita device block. IsShow has no field of
 * its own: it is always the inverse of IsBusy and is notified whenever IsBusy changes. Internet is
 * true when the connectivity check fails.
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
    public class DetailStaffReleasesViewModel : INotifyPropertyChanged
    {
        private readonly HttpClient client;

        string id;
        public string Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }

        string nombreCompleto;
        public string NombreCompleto
        {
            get { return nombreCompleto; }
            set { nombreCompleto = value; OnPropertyChanged("NombreCompleto"); }
        }

        string puesto;
        public string Puesto
        {
            get { return puesto; }
            set { puesto = value; OnPropertyChanged("Puesto"); }
        }

        string adscripcion;
        public string Adscripcion
        {
            get { return adscripcion; }
            set { adscripcion = value; OnPropertyChanged("Adscripcion"); }
        }

        string telefono;
        public string Telefono
        {
            get { return telefono; }
            set { telefono = value; OnPropertyChanged("Telefono"); }
        }

        string correo;
        public string Correo
        {
            get { return correo; }
            set { correo = value; OnPropertyChanged("Correo"); }
        }

        string foto;
        public string Foto
        {
            get { return foto; }
            set { foto = value; OnPropertyChanged("Foto"); }
        }

        string curriculum;
        public string Curriculum
        {
            get { return curriculum; }
            set { curriculum = value; OnPropertyChanged("Curriculum"); }
        }


        #region Indicador "Cargando..."
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            // Raises both names, so bindings to IsShow refresh whenever the busy state flips.
            set { if (_isBusy == value) return; _isBusy = value; OnPropertyChanged("IsBusy"); OnPropertyChanged("IsShow"); }
        }
        #endregion

        #region mostrarMensaje SinResultados
        /// <summary>
        /// True whenever no load is running, including after an error or an offline return.
        /// </summary>
        public bool IsShow
        {
            get { return !(_isBusy); }
        }
        #endregion

        #region internet OnOff
        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            set { if (_internet == value) return; _internet = value; OnPropertyChanged("Internet"); }
        }
        #endregion

        public DetailStaffReleasesViewModel(dataRestPersonal ObjPersona)
        {
            #region Uso SSL
            client = new HttpClient();
            #endregion

            // Not awaited, so the fields stay null until the response arrives.
            cargandoDetallePersona(ObjPersona);
        }

        private async void cargandoDetallePersona(dataRestPersonal ObjPersona)
        {
            IsBusy = true;
            string datosVisita = @",""dataVisita"":{";
            datosVisita += @"""identificador"":""" + App.id + @""",";
            datosVisita += @"""fabricante"":""" + DeviceInfo.Manufacturer + @""",";
            datosVisita += @"""modelo"":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + @",";
            datosVisita += @"""plataforma"":""" + DeviceInfo.Platform.ToString() + @""",";
            datosVisita += @"""version"":""" + DeviceInfo.VersionString + @"""";
			datosVisita += @"}";
			try
            {
                Globales global = new Globales();
                // The early return skips the final IsBusy = false, so the flag is cleared here and
                // IsShow becomes true.
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;

                // This line is inside the try, so a null ObjPersona throws here and ends in the
                // error alert; the id is placed between quotes as given.
                string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"": ""personal"",""accion"":""consultaDetallePersona"",""id"":""" + ObjPersona.id + @"""";
                url += datosVisita;
                url += @"}";
                var content = await client.GetStringAsync(url);
                resultRestDetallePersona ObjDetallePersona = JsonConvert.DeserializeObject<resultRestDetallePersona>(content);

                if (ObjDetallePersona.status == "success")
                {
                    // The break keeps only the first item; with an empty data array the fields
                    // keep their previous values.
                    foreach (var item in ObjDetallePersona.data)
                    {
                        Id = item.id;
                        NombreCompleto = item.nombre_completo;
                        Puesto = item.puesto;
                        Adscripcion = item.adscripcion;
                        Telefono = item.telefono;
                        Correo = item.correo;
                        Foto = item.foto;
                        Curriculum = item.curriculum;
                        break;
                    }
                }
                else
                {
                    // Not awaited, so IsBusy is cleared while the alert is still showing.
                    mostrarAlerta("Alerta", "Error en la consulta: " + ObjDetallePersona.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            // Runs after both the success path and the catch, which flips IsShow to true in both
            // cases.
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
        /// Fire-and-forget wrapper: callers continue at once and cannot observe a failure of the
        /// alert.
        /// </summary>
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
