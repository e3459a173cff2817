/*
 * Lets the user book, list and cancel appointments through one web service and keeps the picker
 * lists, the queue of chosen procedures and the step flags that the page binds to. The constructor
 * checks connectivity first. When online, it starts the loads of the user's appointments, the
 * courts and the procedures, and it creates the commands and the empty queue. Every request
 * appends a JSON object to GBLstrUrlWebservice, fetches it with GET on the shared client and
 * deserializes a result that carries status, msg, totalCount and data. Each load sets IsBusy on
 * before the request and off after it, and reports failures with an alert instead of rethrowing.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class MeetingsViewModel : INotifyPropertyChanged

    {
        /// <summary>
        /// Created in the constructor and used there for the connectivity check, and in
        /// confirmarCancelarCita to pass the cancel request and its response to debugRest.
        /// </summary>
        public Globales globales;
        /// <summary>
        /// Unlike the other lists, this one raises no PropertyChanged when cargandoJuzgadosCitas
        /// replaces it, so only the collection's own Add events reach the UI.
        /// </summary>
        public ObservableCollection<dataRestCitasJuzgados> juzgados { get; set; }
        private ObservableCollection<dataRestCitasTramites> _tramites = null;
        public ObservableCollection<dataRestCitasTramites> tramites
        {
            get { return _tramites; }
            set
            {
                _tramites = value;
                OnPropertyChanged("tramites");
            }
        }

        private ObservableCollection<dataRestCitasMaterias> _materias = null;
        public ObservableCollection<dataRestCitasMaterias> materias
        {
            get { return _materias; }
            set
            {
                _materias = value;
                OnPropertyChanged("materias");
            }
        }

        private ObservableCollection<dataRestCitasHorarios> _horarios = null;
        public ObservableCollection<dataRestCitasHorarios> horarios
        {
            get { return _horarios; }
            set
            {
                _horarios = value;
                OnPropertyChanged("horarios");
            }
        }

        private ObservableCollection<dataRestCitasRegistros> _listCitas = null;
        public ObservableCollection<dataRestCitasRegistros> listCitas
        {
            get { return _listCitas; }
            set
            {
                _listCitas = value;
                OnPropertyChanged("listCitas");
            }
        }

        private ObservableCollection<pilaTramites> _pilaTramites = null;
        /// <summary>
        /// The procedures the user has queued on the device before booking, with one entry for each
        /// agregarTramite call that passes the duplicate check. It is created only on the online
        /// path of the constructor, and borrarTodosTramites replaces it.
        /// </summary>
        public ObservableCollection<pilaTramites> PilaTramites
        {
            get { return _pilaTramites; }
            set
            {
                _pilaTramites = value;
                OnPropertyChanged("PilaTramites");
            }
        }

        private int _indexMateria;
        public int IndexMateria
        {
            get { return _indexMateria; }
            set
            {
                _indexMateria = value;
                OnPropertyChanged("IndexMateria");
            }
        }

        private int _alturaPila;
        /// <summary>
        /// Kept at PilaTramites.Count * 50 + 30 by calcularAlturaPila, with 30 set directly by the
        /// constructor for the empty queue.
        /// </summary>
        public int AlturaPila
        {
            get { return _alturaPila; }
            set
            {
                _alturaPila = value;
                OnPropertyChanged("AlturaPila");
            }
        }

        private string _cantidadTramites;
        /// <summary>
        /// Label text "Trámites a realizar (n)", rebuilt after every change to PilaTramites so that
        /// n matches Count.
        /// </summary>
        public string cantidadTramites
        {
            get { return _cantidadTramites; }
            set
            {
                _cantidadTramites = value;
                OnPropertyChanged("cantidadTramites");
            }
        }

        private string _contacto;
        public string Contacto
        {
            get { return _contacto; }
            set
            {
                _contacto = value;
                OnPropertyChanged("Contacto");
            }
        }

        /// <summary>
        /// One client for each view model instance, shared by all the requests below.
        /// </summary>
        private readonly HttpClient client;

        private bool _isBusy = false;
        private bool _internet = false;
        private bool _visiblePasoUno;
        private bool _visiblePasoDos;
        private bool _visiblePasoTres;
        private bool _visibleCitas;
        public ICommand descargarAcuse { get; private set; }
        public ICommand cancelarCita { get; private set; }
        public ICommand eliminarTramite { get; private set; }

        public MeetingsViewModel()
        {

            HttpClientHandler clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);

            globales = new Globales();
            // When this check fails, only Internet is set; no data is loaded, and the commands and
            // PilaTramites stay null.
            bool TengoInternet = globales.ValidarInternet();
            if (!TengoInternet)
            {
                IsBusy = false;
                // Internet is true here, when the connectivity check failed, and false on the
                // online branch.
                Internet = true;
            }
            else
            {
                // These three async void loads are not awaited, so they run concurrently, and the
                // constructor returns before any response arrives.
                cargandoRegistros();
                cargandoJuzgadosCitas();
                cargandoTramites();
                Internet = false;

                //para el command de descargar el acuse
                descargarAcuse = new Command(parameter =>
                {
                    string ruta = "";
                    if (parameter != null)
                    {
                        ruta = parameter.ToString();
                    }
                    // Not awaited, so the command returns as soon as the browser open starts. A
                    // null parameter becomes an empty route.
                    mostrarPDF(ruta);
                });

                //para el command de cancelar cita
                cancelarCita = new Command(parameter =>
                {
                    string id_cita_registro = "";
                    if (parameter != null)
                    {
                        id_cita_registro = parameter.ToString();
                    }
                    // A null parameter is sent as an empty id. The call is not awaited, so the
                    // confirmation dialog runs after the command returns.
                    this.confirmarCancelarCita(id_cita_registro);
                });

                //para el command de eliminar trámite de la pilaTramites
                eliminarTramite = new Command(parameter =>
                {
                    // The parameter must be a pilaTramites item or null; any other type throws
                    // InvalidCastException here.
                    var tramite = (pilaTramites)parameter;
                    this.PilaTramites.Remove(tramite);
                    // Remove already raises the collection's own event; this extra raise makes
                    // bindings on the property read it again.
                    OnPropertyChanged("PilaTramites");
                    this.cantidadTramites = "Trámites a realizar (" + this.PilaTramites.Count.ToString() + ")";
                    this.calcularAlturaPila();
                });


                this.PilaTramites = new ObservableCollection<pilaTramites>();
                this.cantidadTramites = "Trámites a realizar (" + this.PilaTramites.Count.ToString() + ")";
                // Equals what calcularAlturaPila gives for an empty queue, 0 * 50 + 30.
                this.AlturaPila = 30;
            }
        }

        /// <summary>
        /// Like the other flags below, the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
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

        /// <summary>
        /// cargandoRegistros sets this flag and the three after it so that exactly one of them is
        /// true: the appointments list when the user has any, otherwise step one.
        /// </summary>
        public bool VisiblePasoUno
        {
            get { return _visiblePasoUno; }
            set
            {
                if (_visiblePasoUno != value)
                {
                    _visiblePasoUno = value;
                    OnPropertyChanged(nameof(VisiblePasoUno));
                }
            }
        }

        public bool VisiblePasoDos
        {
            get { return _visiblePasoDos; }
            set
            {
                if (_visiblePasoDos != value)
                {
                    _visiblePasoDos = value;
                    OnPropertyChanged(nameof(VisiblePasoDos));
                }
            }
        }

        public bool VisiblePasoTres
        {
            get { return _visiblePasoTres; }
            set
            {
                if (_visiblePasoTres != value)
                {
                    _visiblePasoTres = value;
                    OnPropertyChanged(nameof(VisiblePasoTres));
                }
            }
        }

        public bool VisibleCitas
        {
            get { return _visibleCitas; }
            set
            {
                if (_visibleCitas != value)
                {
                    _visibleCitas = value;
                    OnPropertyChanged(nameof(VisibleCitas));
                }
            }
        }

        //para mostrar el acuse
        private async Task mostrarPDF(string rutaP)
        {
            // Opens the receipt address in the system browser, as passed by the descargarAcuse
            // command.
            await Xamarin.Essentials.Browser.OpenAsync(rutaP);
        }

        //para calcular la altura del listView de pilaTramites
        private void calcularAlturaPila()
        {
            // Example: with 3 queued procedures, 3 * 50 + 30 = 180; with none, 30.
            this.AlturaPila = this.PilaTramites.Count * 50 + 30;
        }

        private async Task confirmarCancelarCita(string idCitaRegistro)
        {
            // DisplayAlert returns true only when the user presses "Si"; on "Cancelar" nothing is
            // sent.
            var acuerdo = await App.Current.MainPage.DisplayAlert("", "¿Estás seguro de cancelar la reservación?, esta acción no se puede deshacer", "Si", "Cancelar");
            if (acuerdo)
            {
                this.IsBusy = true;
                try
                {
                    // idCitaRegistro is inserted into the JSON text as it is, with a fixed
                    // cancellation note.
                    string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                        "\"clase\": \"citas\"," +
                        "\"accion\":\"cancelarCita\"," +
                        "\"id_cita_registro\":\"" + idCitaRegistro + "\"," +
                        "\"estatus_nota\":\"Cancelada por el usuario\"";
                    strUrl += "}";
                    var response = await client.GetStringAsync(strUrl);
                    globales.debugRest(strUrl, response);
                    resultRestCitasRegistros result = JsonConvert.DeserializeObject<resultRestCitasRegistros>(response);
                    // The cancellation counts as done only when status is "success" and totalCount
                    // is above zero; success with zero rows gives the retry message.
                    if (result.status == "success")
                    {
                        if (result.totalCount > 0)
                        {
                            await App.Current.MainPage.DisplayAlert("", "Tu reservación ha sido cancelada", "OK");
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert("Alerta", "No pudimos cancelar tu reservación, intenta más tarde", "OK");
                        }

                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                    }
                    // Reloads the appointment list after any answer from the service, whether it
                    // succeeded or not; an exception in the request skips the reload.
                    this.cargandoRegistros();

                }
                catch (Exception ex)
                {
                    // Shows the exception message with a dialog that is not awaited, then
                    // execution goes on to reset IsBusy.
                    mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
                }

                this.IsBusy = false;
            }
            
        }


        //para cargar los juzgados en el picker al inicializar la página
        private async void cargandoJuzgadosCitas()
        {
            this.IsBusy = true;

            // Builds a JSON fragment with the device's identity that is appended to the request
            // object; it starts with a comma because it follows the action field.
            string dataVisitante = ",\"dataVisita\":{";
            dataVisitante = dataVisitante + "\"identificador\":\"" + App.id + "\",";
            dataVisitante = dataVisitante + "\"fabricante\":\"" + DeviceInfo.Manufacturer + "\",";
            // Unlike the other fields, modelo is written without surrounding quotes and relies on
            // GBLValorJson for its JSON form.
            dataVisitante = dataVisitante + "\"modelo\":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + ",";
            dataVisitante = dataVisitante + "\"plataforma\":\"" + DeviceInfo.Platform.ToString() + "\",";
            dataVisitante = dataVisitante + "\"version\":\"" + DeviceInfo.VersionString + "\"";
            dataVisitante += "}";

            try
            {
                string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\": \"citas\"," +
                    "\"accion\":\"getAdscripciones\"";
                strUrl += dataVisitante;
                strUrl += "}";
                // The list is replaced before the request, so on failure the picker is left empty
                // rather than with old courts.
                juzgados = new ObservableCollection<dataRestCitasJuzgados>();
                var response = await client.GetStringAsync(strUrl);
                resultRestCitasJuzgados result = JsonConvert.DeserializeObject<resultRestCitasJuzgados>(response);
                if (result.status == "success")
                {
                    foreach (dataRestCitasJuzgados juzgado in result.data)
                    {
                        // Copies only the id, description and instance key of each court into a
                        // new object.
                        juzgados.Add(new dataRestCitasJuzgados()
                        {
                            id_cita_adscripcion = juzgado.id_cita_adscripcion,
                            descripcion = juzgado.descripcion,
                            cve_instancia = juzgado.cve_instancia
                        });
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }

            }
            catch (Exception ex)
            {
                this.mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            // Runs after both success and failure, because the catch does not rethrow.
            this.IsBusy = false;
        }

        //para agregar un tramite a la pilaTramites
        public async void agregarTramite(string cveTipoTramite, string necesitaExpedientes, string descTipoTramite, string numExp, string anioExp, string cveTipoMateria, string descTipoMateria)
        {
            //si necesita expediente revisar que no se haya ingresado uno ya existente
            if (necesitaExpedientes == "1")
            {
                //revisar que no exista en la pila de trámites
                bool existe = false;
                // Scans the whole queue without stopping early; one match on the procedure key,
                // number, year and subject is enough to mark a duplicate.
                foreach (pilaTramites registro in this.PilaTramites)
                {
                    if(
                        registro.claveTramite == cveTipoTramite &&
                        registro.numero == numExp &&
                        registro.anio == anioExp &&
                        registro.claveMateria == cveTipoMateria
                    )
                    {
                        existe = true;
                    }
                }
                //si existe mostrar una alerta de duplicados, si no agregar el trámite
                if(existe == true)
                {
                    // On a duplicate nothing is added, but the label and height below are still
                    // recomputed, with the same values as before.
                    await App.Current.MainPage.DisplayAlert("", "Ya se ha agregado un trámite con los datos especificados.", "OK");
                }
                else
                {
                    // The label is built as "description (number/year subject)", the same format
                    // that cargandoRegistros uses for saved appointments.
                    this.PilaTramites.Add(new pilaTramites { descripcionTramite = descTipoTramite + " (" + numExp + "/" + anioExp + " " + descTipoMateria + ")" , claveTramite = cveTipoTramite, necesitaExp = necesitaExpedientes, descTramite = descTipoTramite, numero = numExp, anio = anioExp, claveMateria = cveTipoMateria, descMateria = descTipoMateria});
                }
            }
            else
            {
                // Procedures without a case file are never checked for duplicates, and they store
                // empty strings for number, year and subject.
                this.PilaTramites.Add(new pilaTramites { descripcionTramite = descTipoTramite, claveTramite = cveTipoTramite, necesitaExp = necesitaExpedientes, descTramite = descTipoTramite, numero = "", anio = "", claveMateria = "", descMateria = "" });
            }

            // Rebuilt after every add so that the counter and the list height follow Count.
            this.cantidadTramites = "Trámites a realizar (" + this.PilaTramites.Count.ToString() + ")";
            this.calcularAlturaPila();
        }

        //para borrar todos los tramites agregados por el usuario
        public async void borrarTodosTramites()
        {
            // Replacing the collection instead of clearing it raises PilaTramites through the
            // setter, so the bound list switches to the new empty one.
            this.PilaTramites = new ObservableCollection<pilaTramites>();
            this.cantidadTramites = "Trámites a realizar (" + this.PilaTramites.Count.ToString() + ")";
            this.calcularAlturaPila();
        }

        //para cargar los registros de citas del usuario al inicializar la página
        public async void cargandoRegistros()
        {
            // Also called after a cancellation, so the list and the step flags are rebuilt from
            // the service each time.
            this.IsBusy = true;
            try
            {
                // Asks for the appointments tied to App.id.
                string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\": \"citas\"," +
                    "\"accion\":\"getRegistros\"," +
                    "\"dispositivo_id\":\"" + App.id + "\"}";
                // Replaced before the request; if the request fails, the list stays empty.
                listCitas = new ObservableCollection<dataRestCitasRegistros>();
                var response = await client.GetStringAsync(strUrl);
                resultRestCitasRegistros result = JsonConvert.DeserializeObject<resultRestCitasRegistros>(response);
                if (result.status == "success")
                {
                    if (result.totalCount > 0)
                    {
                        foreach (dataRestCitasRegistros cita in result.data)
                        {
                            // The service date must be exactly year-month-day; any other form
                            // throws FormatException, which the catch turns into an alert and
                            // which leaves the list holding only the entries added before it.
                            DateTime fecha = DateTime.ParseExact(cita.fecha, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                            string descripcionTramites = "";
                            // Joins the appointment's procedures into one text, one line each,
                            // with a trailing newline after the last one; only procedures with a
                            // case file add number, year and subject.
                            foreach (dataRestCitasRegistrosTramites citaTramite in cita.tramites)
                            {
                                if (citaTramite.necesita_expediente == "1")
                                {
                                    descripcionTramites += citaTramite.desc_tipo_tramite + " (" + citaTramite.numero + "/" + citaTramite.anio + " " + citaTramite.desc_materia + ")\n";
                                }
                                else
                                {
                                    descripcionTramites += citaTramite.desc_tipo_tramite + "\n";
                                }
                            }
                            // Builds a new display object with the joined procedures in tramite
                            // and the date rewritten as day/month/year.
                            listCitas.Add(new dataRestCitasRegistros()
                            {
                                id_cita_registro = cita.id_cita_registro,
                                tramite = descripcionTramites,
                                adscripcion = cita.adscripcion,
                                fecha = fecha.ToString("dd/MM/yyyy"),
                                hora = cita.hora,
                                ruta_acuse = cita.ruta_acuse
                            });
                        }
                        // At least one appointment: only the list is shown.
                        this.VisiblePasoUno = false;
                        this.VisiblePasoDos = false;
                        this.VisiblePasoTres = false;
                        this.VisibleCitas = true;
                    }
                    else
                    {
                        // No appointments: only the first booking step is shown. If status is not
                        // "success", the flags keep their previous values.
                        this.VisiblePasoDos = false;
                        this.VisiblePasoTres = false;
                        this.VisibleCitas = false;
                        this.VisiblePasoUno = true;
                    }
                }
                else
                {
                    // The alert is awaited here, so IsBusy stays on until the user closes it.
                    await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                this.mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }

            this.IsBusy = false;
        }

        //para cargar los horarios disponibles de acuerdo al día seleccionado en el calendario
        public async void cargandoHorarios(string fecha, string id_adscripcion, Array tramitesArray)
        {
            // Called for the chosen day with the court id and the procedures to be done.
            this.IsBusy = true;
            try
            {
                // With an empty array nothing is sent and horarios keeps its previous contents. A
                // null array throws, and the catch shows the generic message.
                if(tramitesArray.Length > 0)
                {
                    // The procedures are sent as a real JSON array, URL-encoded and embedded without
                    // quotes in the tramites field.
                    string arrayTramites = Uri.EscapeDataString(JsonConvert.SerializeObject(tramitesArray));

                    //realizar la consulta
                    string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                        "\"clase\": \"citas\"," +
                        "\"accion\":\"getHorarios\"," +
                        "\"fecha\":\"" + fecha + "\"," +
                        "\"id_cita_adscripcion\":\"" + id_adscripcion + "\"," +
                        "\"tramites\":" + arrayTramites + "}";
                    // Replaced only after the array check, so the earlier list of hours is cleared
                    // only when a new query is actually sent.
                    horarios = new ObservableCollection<dataRestCitasHorarios>();
                    var response = await client.GetStringAsync(strUrl);
                    resultRestCitasHorarios result = JsonConvert.DeserializeObject<resultRestCitasHorarios>(response);
                    if (result.status == "success")
                    {
                        if (result.totalCount > 0)
                        {
                            // cont is incremented before use, so ids start at "1" and data[cont -
                            // 1] is the current hour. Example: two hours returned become ids "1"
                            // and "2".
                            var cont = 0;
                            foreach (string hora in result.data)
                            {
                                cont++;
                                horarios.Add(new dataRestCitasHorarios()
                                {
                                    id_cita_horario = cont.ToString(),
                                    hora = result.data[cont-1],
                                });
                            }
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert("Alerta", "No hay horarios disponibles en esta fecha, intenta seleccionando un día diferente", "OK");
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Every exception gets this fixed message, and its own text is not shown.
                this.mostrarAlerta("Error", "No se pudo obtener los horarios disponibles para la fecha seleccionada.", "Ok");
            }
            this.IsBusy = false;
        }

        public async void cargandoContacto(string cveJuzgado = "")
        {
            this.IsBusy = true;

            try
            {
                // An empty cveJuzgado, the default, is sent as an empty id.
                string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\": \"citas\"," +
                    "\"accion\":\"getContacto\"," +
                    "\"id_cita_adscripcion\":\"" + cveJuzgado + "\"}";
                var response = await client.GetStringAsync(strUrl);
                resultRestCitasContacto result = JsonConvert.DeserializeObject<resultRestCitasContacto>(response);
                if (result.status == "success")
                {
                    string telefono_email = "";
                    // Only the first data entry is read. Phone and email give two lines, one of
                    // them gives a single line, and neither gives an empty string. An empty data
                    // array throws, and the catch then clears Contacto.
                    if (!string.IsNullOrEmpty(result.data[0].telefono))
                    {
                        telefono_email = "Teléfono: " + result.data[0].telefono;
                        if (!string.IsNullOrEmpty(result.data[0].email))
                        {
                            telefono_email += "\nEmail: " + result.data[0].email;
                        }
                    }
                    else
                    {
                        if(!string.IsNullOrEmpty(result.data[0].email))
                        {
                            telefono_email = "Email: " + result.data[0].email;
                        }
                    }

                    this.Contacto = telefono_email;
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                    // Cleared on failure so that no contact from a previously chosen court stays
                    // on screen.
                    this.Contacto = "";
                }
            }
            catch (Exception ex)
            {
                this.mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
                this.Contacto = "";
            }
            this.IsBusy = false;
        }
        //para cargar los trámites desde la base deda atos al inicionializar la página o cuando se selecciona un nuevo juzgado
        public async void cargandoTramites(string cveJuzgado = "")
        {
            this.IsBusy = true;

            try
            {
                // Called with no argument from the constructor, which sends an empty court id, and
                // with a court id when a court is chosen.
                string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\": \"citas\"," +
                    "\"accion\":\"getServicios\"," +
                    "\"id_cita_adscripcion\":\"" + cveJuzgado + "\"}";
                tramites = new ObservableCollection<dataRestCitasTramites>();
                var response = await client.GetStringAsync(strUrl);
                resultRestCitasTramites result = JsonConvert.DeserializeObject<resultRestCitasTramites>(response);
                if (result.status == "success")
                {
                    foreach (dataRestCitasTramites tramite in result.data)
                    {
                        // The duration in minutes is added to the label. Example: duration 15
                        // gives "description (15 min.)".
                        tramites.Add(new dataRestCitasTramites()
                        {
                            id_cita_tipo_tramite = tramite.id_cita_tipo_tramite,
                            descripcion = tramite.descripcion + " (" + tramite.duracion_tramite + " min.)",
                            necesita_expediente = tramite.necesita_expediente
                        });
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                this.mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            this.IsBusy = false;
        }

        //para cargar las materias para expedientes desde la base deda atos al inicionializar la página o cuando se selecciona un nuevo juzgado
        public async void cargandoMaterias(string cveJuzgado = "")
        {
            this.IsBusy = true;

            try
            {
                string strUrl = utils.Globales.GBLstrUrlWebservice + "{" +
                    "\"clase\": \"citas\"," +
                    "\"accion\":\"getMaterias\"," +
                    "\"id_cita_adscripcion\":\"" + cveJuzgado + "\"}";
                // Replaced before the request, so on failure the picker is empty.
                materias = new ObservableCollection<dataRestCitasMaterias>();
                var response = await client.GetStringAsync(strUrl);
                resultRestCitasMaterias result = JsonConvert.DeserializeObject<resultRestCitasMaterias>(response);
                if (result.status == "success")
                {
                    foreach (dataRestCitasMaterias materia in result.data)
                    {
                        materias.Add(new dataRestCitasMaterias()
                        {
                            id_cita_materia = materia.id_cita_materia,
                            descripcion = materia.descripcion
                        });
                    }
                    // Selects the first subject after each successful load; on failure the
                    // previous index is kept.
                    this.IndexMateria = 0;
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + result.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                this.mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            this.IsBusy = false;
        }




        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns quietly when nothing is subscribed; otherwise raises the event with this
        /// instance as sender.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        //para mostrar las alertas
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            // async void: callers go on without waiting for the dialog to close.
            await App.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
