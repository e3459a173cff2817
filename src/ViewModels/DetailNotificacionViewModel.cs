/*
 * Loads one notification and its attached documents from the web service, and opens a chosen
 * document as a PDF. The constructor creates VerPDFNotifCmd and then starts mostrarNotificacion
 * without awaiting it, so the bound fields fill in only when the response arrives. Both requests
 * append a JSON object to GBLstrUrlWebservice that carries the stored "correo" value and a
 * dataVisita block of device details. mostrarNotificacion fills listDoctosNotif with
 * dataRestDoctosNotif items, and that is the type VerPDFNotifCmd casts its parameter to before
 * awaiting mostrarPDFNotificacion. IsBusy, Internet, sinRegistros and tieneArchivos are bound
 * flags raised through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Applicacion.utils;
using Applicacion.Models;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class DetailNotificacionViewModel : INotifyPropertyChanged
    {
        Command verPDFNotifCmd;
        public Command VerPDFNotifCmd
        {
            get { return verPDFNotifCmd; }
            set { verPDFNotifCmd = value; }
        }

        string _notifJuzgado;
        public string notifJuzgado
        {
            get { return _notifJuzgado; }
            set { _notifJuzgado = value; OnPropertyChanged("notifJuzgado"); }
        }

        string _notifFAcuerdo;
        public string notifFAcuerdo
        {
            get { return _notifFAcuerdo; }
            set { _notifFAcuerdo = value; OnPropertyChanged("notifFAcuerdo"); }
        }

        string _notifFNotificacion;
        public string notifFNotificacion
        {
            get { return _notifFNotificacion; }
            set { _notifFNotificacion = value; OnPropertyChanged("notifFNotificacion"); }
        }

        string _notifNombre;
        public string notifNombre
        {
            get { return _notifNombre; }
            set { _notifNombre = value; OnPropertyChanged("notifNombre"); }
        }

        /// <summary>
        /// A new collection is created on each mostrarNotificacion call after the connectivity
        /// check, then filled from the doctos array of the response.
        /// </summary>
        public ObservableCollection<dataRestDoctosNotif> listDoctosNotif { get; set; }

        /// <summary>
        /// A single HttpClient serves both the notification request and every PDF request made
        /// through the command.
        /// </summary>
        private readonly HttpClient client;

        #region busy-Circle
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            // The equality check skips PropertyChanged when the value is unchanged, so repeated
            // true or false assignments do not notify bindings again.
            set { if (_isBusy == value) return; _isBusy = value; OnPropertyChanged("IsBusy"); }
        }
        #endregion

        #region internet OnOff
        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            // Set to true when ValidarInternet fails and to false once it passes, so true marks
            // the offline state.
            set { if (_internet == value) return; _internet = value; OnPropertyChanged("Internet"); }
        }
        #endregion

        bool _sinRegistros;
        public bool sinRegistros
        {
            get { return _sinRegistros; }
            // True only when the response succeeds with an empty data array, whatever doctos
            // holds.
            set { if (_sinRegistros == value) return; _sinRegistros = value; OnPropertyChanged("sinRegistros"); }
        }

        bool _tieneArchivos;
        public bool tieneArchivos
        {
            get { return _tieneArchivos; }
            // Becomes true as soon as one document is added, so it is true exactly when the doctos
            // array had at least one entry.
            set { if (_tieneArchivos == value) return; _tieneArchivos = value; OnPropertyChanged("tieneArchivos"); }
        }

        public DetailNotificacionViewModel(string idcedula)
        {
            #region Uso SSL
            client = new HttpClient();
            #endregion
            #region Ver PDF de Notificacion
            // A null parameter yields a new, unfilled dataRestDoctosNotif, so the request then
            // carries whatever idCedula and idArchivo that object holds by default.
            VerPDFNotifCmd = new Command(async (parameter) =>
            {
                dataRestDoctosNotif dataDoctos = new dataRestDoctosNotif();
                if (parameter != null)
                {
                    dataDoctos = (dataRestDoctosNotif)parameter;
                }
                await mostrarPDFNotificacion(dataDoctos);
            });
            #endregion
            // Called without await, so the constructor returns before the data arrives; failures
            // are caught and shown inside the method.
            mostrarNotificacion(idcedula);
        }

        /// <summary>
        /// async void: each status flag is reset first, so a reload does not keep the state left by
        /// a previous result.
        /// </summary>
        private async void mostrarNotificacion(string idcedula)
        {
            IsBusy = true;
            sinRegistros = false;
            tieneArchivos = false;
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
                // The return leaves from inside the try and skips the final IsBusy = false, so the
                // busy flag has to be cleared here.
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;

                string usuario = "";
                // If no "correo" is stored, usuario stays empty and is still sent through
                // GBLValorJson.
                if (Application.Current.Properties.ContainsKey("correo"))
                {
                    usuario = Application.Current.Properties["correo"].ToString();
                }

                listDoctosNotif = new ObservableCollection<dataRestDoctosNotif>();                

                // The p parameter is JSON whose values are escaped for it and for the URL;
                // datosVisita opens with a comma and the closing brace is added after it, so this
                // order must stay.
                string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"":""notificaciones"",""accion"":""traeNotificacion"",""correo"":" + utils.Globales.GBLValorJson(usuario) + @",""idcedula"":" + utils.Globales.GBLValorJson(idcedula);
                url += datosVisita;
                url += @"}";
                // GetStringAsync throws on a non-success HTTP status, and the catch below turns
                // that into an alert.
                var content = await client.GetStringAsync(url);
                resultRestNotificadas ObjRestNotificadas = JsonConvert.DeserializeObject<resultRestNotificadas>(content);
                
                if (ObjRestNotificadas.status == "success")
                {
                    // Each data item overwrites the same four fields, so with several items the
                    // last one is shown.
                    foreach (var item in ObjRestNotificadas.data)
                    {
                        notifJuzgado = item.juzgado;
                        notifFAcuerdo = item.fechaNotificacion;
                        notifFNotificacion = item.fechaNotificacionLeida;
                        notifNombre = item.notificado;
                    }

                    foreach (var item in ObjRestNotificadas.doctos)
                    {
                        listDoctosNotif.Add(new dataRestDoctosNotif
                        {
                            idArchivo = item.idArchivo,
                            idCedula = item.idCedula,
                            NombreArchivo = item.NombreArchivo,
                            RutaArchivo = item.RutaArchivo,
                            Clasificacion = item.Clasificacion,
                        });
                     tieneArchivos = true;  
                    }

                    // Checked after the documents loop, so sinRegistros depends only on data, not
                    // on doctos.
                    if(ObjRestNotificadas.data.Count == 0)
                    {
                        sinRegistros = true;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + ObjRestNotificadas.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                // Network errors, deserialization errors and null arrays in the response all end
                // up here and show the exception message.
                await Application.Current.MainPage.DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
            // Runs after both the success path and the catch, but not after the offline return
            // above.
            IsBusy = false;
        }
        
        #region PDF Notificacion
        /// <summary>
        /// Returns a Task so the command can await it; it sends the document's idCedula and
        /// idArchivo together with the user and the device data.
        /// </summary>
        public async Task mostrarPDFNotificacion(dataRestDoctosNotif DoctoNotif)
        {
            IsBusy = true;
            // Starts as an empty stream, so a stream always exists even before a file is decoded.
            MemoryStream stream = new MemoryStream();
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
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;

                string usuario = "";
                if (Application.Current.Properties.ContainsKey("correo"))
                {
                    usuario = Application.Current.Properties["correo"].ToString();
                }
                string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"":""notificaciones"",""accion"":""traeDoctoNotificacion"",""correo"":" + utils.Globales.GBLValorJson(usuario) + @",""idcedula"":" + utils.Globales.GBLValorJson(DoctoNotif.idCedula) + @",""idarchivo"":" + utils.Globales.GBLValorJson(DoctoNotif.idArchivo);
                url += datosVisita;
                url += @"}";
                var content = await client.GetStringAsync(url);
                resultRestPdfNotificacion ObjRestPDF = JsonConvert.DeserializeObject<resultRestPdfNotificacion>(content);

                // Both a success status and at least one data entry are needed; either failing
                // shows the same download alert.
                if (ObjRestPDF.status == "success" && ObjRestPDF.data.Count > 0)
                {
                    // Each entry replaces the stream, so only the last file is saved; with two
                    // entries, the second one is opened.
                    foreach (var item in ObjRestPDF.data)
                    {
                        // An archivo value that is not valid Base64 throws a FormatException,
                        // which the catch below shows as an error.
                        byte[] byteArray = Convert.FromBase64String(item.archivo);
                        stream = new System.IO.MemoryStream(byteArray);
                    }

                    // A new GUID name is used on each call, so every open writes a separate file,
                    // which is shown inside the app.
                    await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(Guid.NewGuid().ToString() + ".pdf", "application/pdf", stream, PDFOpenContext.InApp);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "No se pudo descargar el archivo seleccionado.", "OK");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error:", ex.Message.ToString(), "OK");
            }
            IsBusy = false;
        }
        #endregion

        private async void loguearse()
        {
            IsBusy = true;

            IsBusy = false;

        }

        #region Notificacion Cambios en las propiedades
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check avoids raising the event when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
