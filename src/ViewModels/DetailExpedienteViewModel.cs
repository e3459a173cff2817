/*
 * Shows the actions recorded in one case file and lets the user open an action's detail, play its
 * video or view its document as a PDF. The constructor receives a history result that was already
 * fetched, maps each entry into a display model and wires three commands that take the tapped item
 * as their parameter. Only the PDF path talks to the web service: it requests the document by file
 * id, decodes the Base64 payload and opens it in an in-app viewer. IsBusy and Internet report
 * progress and connectivity along that path.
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
using System.IO;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Applicacion.utils;
using Xamarin.Forms.Xaml;

namespace Applicacion.ViewModels
{
    public class DetailExpedienteViewModel : INotifyPropertyChanged
    {
        Command verDetalleActuacionCmd;
        public Command VerDetalleActuacionCmd
        {
            get { return verDetalleActuacionCmd; }
            set { verDetalleActuacionCmd = value; }
        }
        Command verPDFActuacionCmd;
        public Command VerPDFActuacionCmd
        {
            get { return verPDFActuacionCmd; }
            set { verPDFActuacionCmd = value; }
        }
        Command verVideoActuacionCmd;
        public Command VerVideoActuacionCmd
        {
            get { return verVideoActuacionCmd; }
            set { verVideoActuacionCmd = value; }
        }
        public ObservableCollection<dataRestActuaciones> listActuaciones { get; set; }
        /// <summary>
        /// The case file and dependency key come from the constructor. The case file is handed to
        /// the detail page, and the key is sent with every document request.
        /// </summary>
        public dataRestExpedientes expediente;
        public string claveDependencia;

        private readonly HttpClient client;
        bool _isBusy;
        bool _internet;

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

        public DetailExpedienteViewModel(resultRestTribunalHistorial result, dataRestExpedientes expedienteSeleccionado, string clave)
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);
            listActuaciones = new ObservableCollection<dataRestActuaciones>();
            expediente = expedienteSeleccionado;
            claveDependencia = clave;

            // Any status other than "success" leaves listActuaciones empty. The commands are still
            // created below.
            if (result.status == "success")
            {
                
                foreach (var actuacion in result.data)
                {
                    bool tipoVideo = false;
                    // The comparison with the string "8" decides whether the item is flagged as a
                    // video. Any other value, including null, leaves it false.
                    if (actuacion.idTipoArchivo == "8") {
                        tipoVideo = true;
                    }

                    // The description joins task and text: Tarea "A" and Provehidos "B" give "(A)
                    // B". The date goes through convertirFecha, whose parse exceptions leave the
                    // constructor. tieneDocumento becomes true only for the exact string "1";
                    // anything else, including null, gives false.
                    listActuaciones.Add(new dataRestActuaciones
                    {
                        id = actuacion.idArchivo,
                        descripcion = "(" + actuacion.Tarea + ") " + actuacion.Provehidos,
                        fechaPresentacion = convertirFecha(actuacion.FAcuerdo),
                        video = tipoVideo,
                        idArchivo = actuacion.idArchivo,
                        UsuarioAsignado       = actuacion.UsuarioAsignado,
                        idGestion             = actuacion.idGestion,
                        idTarea               = actuacion.idTarea,
                        Tarea                 = actuacion.Tarea,
                        idTipoArchivo         = actuacion.idTipoArchivo,
                        TipoArchivo           = actuacion.TipoArchivo,
                        FolioArchivo          = actuacion.FolioArchivo,
                        AnioFolioArchivo      = actuacion.AnioFolioArchivo,
                        RutaArchivo           = actuacion.RutaArchivo,
                        NombreArchivo         = actuacion.NombreArchivo,
                        Sintesis              = actuacion.Sintesis, 
                        FAcuerdo              = actuacion.FAcuerdo,
                        FDevolucion           = actuacion.FDevolucion,
                        FLiberacion           = actuacion.FLiberacion,
                        idSentido             = actuacion.idSentido,
                        Sentido               = actuacion.Sentido,
                        Provehidos            = actuacion.Provehidos,
                        idAFavorde            = actuacion.idAFavorde,
                        idEtapaProcesal       = actuacion.idEtapaProcesal,
                        EtapaProcesal         = actuacion.EtapaProcesal,
                        esSecreto             = actuacion.esSecreto,
                        GeneraCuadernillo     = actuacion.GeneraCuadernillo,
                        idTipoCuadernillo     = actuacion.idTipoCuadernillo,
                        CuadernoPrueba        = actuacion.CuadernoPrueba,
                        idUsuario             = actuacion.idUsuario,
                        idCuadernillo         = actuacion.idCuadernillo,
                        idCarpeta             = actuacion.idCarpeta,
                        foliador              = actuacion.foliador,
                        tieneDocumento = actuacion.tieneDocumento == "1"
                    });
                }
            }

            // Each command casts its parameter to dataRestActuaciones, falls back to an empty
            // instance on null and starts the action without awaiting it. A parameter of another
            // type throws InvalidCastException.
            VerDetalleActuacionCmd = new Command((parameter) =>
            {
                var valor = new dataRestActuaciones();
                if (parameter != null)
                {
                    valor = (dataRestActuaciones)parameter;
                }
                mostrarDetalleActuacion(valor);
            });
            
            VerPDFActuacionCmd = new Command((parameter) =>
            {
                var valor = new dataRestActuaciones();
                if (parameter != null)
                {
                    valor = (dataRestActuaciones)parameter;
                }
                mostrarPDFActuacion(valor);
            });

            VerVideoActuacionCmd = new Command((parameter) =>
            {
                var valor = new dataRestActuaciones();
                if (parameter != null)
                {
                    valor = (dataRestActuaciones)parameter;
                }
                mostrarVideoActuacion(valor);
            });

        }

        /// <summary>
        /// DateTime.Parse uses the current culture. It throws FormatException on unreadable text
        /// and ArgumentNullException on null. The result is the fixed label followed by a two-digit
        /// day, a two-digit month and a four-digit year.
        /// </summary>
        string convertirFecha(string fechaBase)
        {
            DateTime dValue = DateTime.Parse(fechaBase);
            return "FECHA DE ACUERDO: " + dValue.ToString("dd/MM/yyyy");
        }

        async Task mostrarDetalleActuacion(dataRestActuaciones Actuacion)
        {

            // The parent case file is passed along with the action, so the detail page receives
            // both.
            await Shell.Current.Navigation.PushAsync(new DetailActuacionPage(Actuacion, expediente));
        }

        async Task mostrarVideoActuacion(dataRestActuaciones Actuacion)
        {
            await Shell.Current.Navigation.PushAsync(new PlayVideoPage(Actuacion));
        }

        async Task mostrarPDFActuacion(dataRestActuaciones Actuacion)
        {
            IsBusy = true;
            // Starts empty so that every failure path leaves Length at zero, which is what skips
            // the viewer at the end.
            MemoryStream sourceStream = new MemoryStream();
            try
            { 
                Globales oGlobales = new Globales();
                if (!oGlobales.ValidarInternet())
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;
                string nombreUsuario = "";
                // The user name comes from the application property store when present and is an
                // empty string otherwise.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("nombreUsuario"))
                {
                    nombreUsuario = Xamarin.Forms.Application.Current.Properties["nombreUsuario"].ToString();
                }

                // Unlike the other requests, this query carries no device block. The user name
                // goes through GBLValorJson, while the file id and dependency key sit between
                // literal quotes.
                var apiUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"tribunal\",\"accion\":\"traeDocumentoGestionAutorizada_isirce\",\"idArchivo\":\"" + Actuacion.idArchivo + "\",\"ClaveDependencia\":\"" + claveDependencia + "\",\"UsuarioSistema\":" + utils.Globales.GBLValorJson(nombreUsuario);
                apiUrl += "}";

                var content = await client.GetStringAsync(apiUrl);
                var result = JsonConvert.DeserializeObject<resultRestTribunalDocuemntoPDF>(content);
                // This endpoint signals success with the string "true", not "success".
                if (result.status == "true")
                {
                    // Convert.FromBase64String throws FormatException on invalid input, and the
                    // catch below reports it with its message.
                    var bytes = System.Convert.FromBase64String(result.Archivo);
                    sourceStream = new MemoryStream(bytes);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "No se pudo descargar el archivo seleccionado.", "OK");
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error:", e.Message.ToString(), "OK");
            }
            // Cleared before the viewer opens, so the busy indicator does not stay up while the
            // PDF is shown.
            IsBusy = false;
            // Only a non-empty decoded document is saved and opened, so a payload that decodes to
            // zero bytes is skipped like a failure. A random GUID name gives each saved file a
            // different name.
            if (sourceStream.Length > 0)
                await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(Guid.NewGuid().ToString() + ".pdf", "application/pdf", sourceStream, PDFOpenContext.InApp); //This will display the PDF
        }

        async void loguearse()
        {
            // Set and cleared with no await between them, so listeners receive two notifications
            // back to back.
            IsBusy = true;
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
