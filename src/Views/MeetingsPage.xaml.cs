/*
 * Drives a three-step appointment booking form. Step one collects contact data and saves each
 * field to Preferences as it passes validation. Step two picks a court and queues procedures in
 * the view model. Step three picks a date and time slot and registers the booking with a GET
 * request that carries a JSON payload. The view model bound in OnAppearing owns the queued
 * procedures, the loaded catalogs and the Visible* flags that switch between steps. A one-second
 * timer reloads the slot list every 60 ticks while step three is open.
 */
using System;
using Applicacion.Models;
using Applicacion.ViewModels;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Web;
using Applicacion.utils;
using System.Text.RegularExpressions;
using System.Timers;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingsPage : ContentPage
    {
        /// <summary>
        /// Seconds left before the next automatic slot reload. OnTimedEvent counts it down, and
        /// SetTimer(false) and the reload paths reset it to 60.
        /// </summary>
        public int tiempo = 60;
        /// <summary>
        /// Number of queued procedures counted by the last llenarArray call.
        /// </summary>
        public int numeroTramites;
        /// <summary>
        /// Wording for the kind of case file. The court's instance key sets it in
        /// claveJuzgado_SelectedIndexChanged.
        /// </summary>
        public string leyenda = "expediente(s)";

        readonly HttpClient client;
        /// <summary>
        /// Snapshot of the queued procedures, one string[7] row per procedure. llenarArray fills
        /// it, and both the slot query and the registration payload read it.
        /// </summary>
        System.Array[] tramitesArray;
        /// <summary>
        /// Matched case-insensitively against the email entry in siguiente_Clicked.
        /// </summary>
        private const string emailRegex = "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$";
        /// <summary>
        /// A Timer is created here, so the first SetTimer(false), reached from OnAppearing through
        /// limpiarFormulario, has an instance to stop.
        /// </summary>
        private System.Timers.Timer Timer;

        public MeetingsPage()
        {
            InitializeComponent();
            listMeetings.ItemTemplate = LoadDataTemplate();

            // The earliest selectable date is the next weekday after today, and today is never
            // allowed. For example, Friday goes to Saturday, then the loop skips Saturday and
            // Sunday to land on Monday.
            DateTime firstDayWeek = DateTime.Today;

            firstDayWeek = firstDayWeek.AddDays(1);

            while (firstDayWeek.DayOfWeek == DayOfWeek.Saturday || firstDayWeek.DayOfWeek == DayOfWeek.Sunday)
            {
                firstDayWeek = firstDayWeek.AddDays(1);
            }

            fechaCita.MinimumDate = firstDayWeek;

            Timer = new System.Timers.Timer();

            var httpClientHandler = new HttpClientHandler();

            client = new HttpClient(httpClientHandler);
            tramitesArray = new System.Array[0];
        }

        /// <summary>
        /// A new view model is bound each time the page shows, so catalogs and queued procedures
        /// start fresh. limpiarFormulario runs after it because that method casts BindingContext to
        /// clear the procedures.
        /// </summary>
        protected override void OnAppearing()
        {
            this.BindingContext = new MeetingsViewModel();
            limpiarFormulario();
        }

        /// <summary>
        /// Resets the form. Contact fields are refilled from Preferences, where siguiente_Clicked
        /// saved them, so a returning user keeps them. Court, procedure, hour, case fields and
        /// notes are emptied, and the countdown is stopped.
        /// </summary>
        public void limpiarFormulario()
        {
            String nombreVal = Xamarin.Essentials.Preferences.Get("nombre", string.Empty);
            if (!String.IsNullOrWhiteSpace(nombreVal))
            {
                nombre.Text = nombreVal;
            } else
            {
                nombre.Text = "";
            }

            String paternoVal = Xamarin.Essentials.Preferences.Get("paterno", string.Empty);
            if (!String.IsNullOrWhiteSpace(paternoVal))
            {
                paterno.Text = paternoVal;
            }
            else
            {
                paterno.Text = "";
            }

            String maternoVal = Xamarin.Essentials.Preferences.Get("materno", string.Empty);
            if (!String.IsNullOrWhiteSpace(maternoVal))
            {
                materno.Text = maternoVal;
            }
            else
            {
                materno.Text = "";
            }

            String telefonoVal = Xamarin.Essentials.Preferences.Get("telefono", string.Empty);
            if (!String.IsNullOrWhiteSpace(telefonoVal))
            {
                telefono.Text = telefonoVal;
            }
            else
            {
                telefono.Text = "";
            }

            String correoVal = Xamarin.Essentials.Preferences.Get("correo", string.Empty);
            // One saved email fills both the email and its confirmation, so the equality check in
            // siguiente_Clicked passes without retyping.
            if (!String.IsNullOrWhiteSpace(correoVal))
            {
                correo.Text = correoVal;
                correoConfirmacion.Text = correoVal;
            }
            else
            {
                correo.Text = "";
                correoConfirmacion.Text = "";
            }

            // An index of -1 clears the picker selection. tramite_SelectedIndexChanged ignores it,
            // which is why the case-file fields are hidden explicitly below.
            claveJuzgado.SelectedIndex = -1;
            tramite.SelectedIndex = -1;
            expedientes.IsVisible = false;
            lblExpedientes.IsVisible = false;
            ((MeetingsViewModel)this.BindingContext).borrarTodosTramites();
            numero.Text = "";
            anio.Text = "";
            fechaCita.Date = DateTime.Now;
            hora.SelectedIndex = -1;
            condicion.Text = "";
            notas.Text = "";
            SetTimer(false);
        }

        /// <summary>
        /// Validates step one in a fixed order and stops at the first failure with an alert. Each
        /// field is saved to Preferences right after it passes, so earlier valid fields persist
        /// even when a later check fails.
        /// </summary>
        public async void siguiente_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(nombre.Text)) {
                await DisplayAlert("", "Por favor, escribe tu nombre para poder continuar con la reservación de tu cita", "Ok");
                return;
            }
            Xamarin.Essentials.Preferences.Set("nombre", nombre.Text);

            if (String.IsNullOrWhiteSpace(paterno.Text))
            {
                await DisplayAlert("", "Por favor, escribe tu primer apellido para poder continuar con la reservación de tu cita", "Ok");
                return;
            }
            Xamarin.Essentials.Preferences.Set("paterno", paterno.Text);

            // The phone is optional. When given, its whole text must be at least 14 characters,
            // counting every character of the entry and not only digits. It is saved even when
            // empty.
            if (!String.IsNullOrWhiteSpace(telefono.Text))
            {
                if(telefono.Text.Length < 14)
                {
                    await DisplayAlert("", "Por favor, escribe tu telefóno de contacto a 10 dígitos para poder continuar con la reservación de tu cita, o en su defecto déjalo vacío", "Ok");
                    return;
                }
            }
            Xamarin.Essentials.Preferences.Set("telefono", telefono.Text);

            if (String.IsNullOrWhiteSpace(correo.Text))
            {
                await DisplayAlert("", "Por favor, escribe tu correo electrónico para poder continuar con la reservación de tu cita", "Ok");
                return;
            }
            if(!Regex.IsMatch(correo.Text, emailRegex, RegexOptions.IgnoreCase))
            {
                await DisplayAlert("", "Por favor, escribe correctamente tu correo electrónico para poder continuar con la reservación de tu cita", "Ok");
                return;
            }

            // The confirmation must equal the email exactly, case included, even though the format
            // check ignores case.
            if (!String.IsNullOrWhiteSpace(correoConfirmacion.Text))
            {
                if (correoConfirmacion.Text != correo.Text)
                {
                    await DisplayAlert("", "La confirmación de tu correo electrónico de contacto no coincide", "Ok");
                    return;
                }
            }
            else
            {
                await DisplayAlert("", "Por favor, confirma tu correo electrónico de contacto", "Ok");
                return;
            }

            Xamarin.Essentials.Preferences.Set("correo", correo.Text);

            // The second surname has no check and is saved only once every other check passes.
            Xamarin.Essentials.Preferences.Set("materno", materno.Text);

            ((MeetingsViewModel)this.BindingContext).VisibleCitas = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = true;
        }

        /// <summary>
        /// Adds the selected procedure to the view model's queue. Procedures flagged
        /// necesita_expediente "1" also need a number, a year and a subject.
        /// </summary>
        public async void agregarTramite_Clicked(object sender, EventArgs e) {

            //Validar Trámite
            if (tramite.SelectedIndex < 0)
            {
                await DisplayAlert("", "Por favor, selecciona el tipo de trámite que deseas realizar", "Ok");
                return;
            }

            // Fields of picker items are read by reflection, so the item type must expose a string
            // property with exactly this name. If it doesn't, GetProperty returns null and the
            // call throws.
            var necesitaExp = (string)tramite.SelectedItem.GetType().GetProperty("necesita_expediente").GetValue(tramite.SelectedItem);

            if (necesitaExp == "1")
            {
                //Validación Expediente/toca.
                if (String.IsNullOrWhiteSpace(numero.Text) || String.IsNullOrWhiteSpace(anio.Text) || materia.SelectedIndex < 0)
                {
                    await DisplayAlert("", "Por favor, especifica el número, año y materia del expediente/toca sobre el que realizarás el trámite", "Ok");
                    return;
                }
            }

            var cve_tramite = (string)tramite.SelectedItem.GetType().GetProperty("id_cita_tipo_tramite").GetValue(tramite.SelectedItem);
            var desc_tramite = (string)tramite.SelectedItem.GetType().GetProperty("descripcion").GetValue(tramite.SelectedItem);

            // With no subject chosen (none is needed without a case file) both are null.
            var cve_materia = (string)materia.SelectedItem?.GetType().GetProperty("id_cita_materia").GetValue(materia.SelectedItem);
            var desc_materia = (string)materia.SelectedItem?.GetType().GetProperty("descripcion").GetValue(materia.SelectedItem);

            ((MeetingsViewModel)this.BindingContext).agregarTramite(cve_tramite, necesitaExp, desc_tramite, numero.Text, anio.Text, cve_materia, desc_materia);

            // Number and year are cleared so the next procedure can be entered. Both pickers keep
            // their selections.
            numero.Text = "";
            anio.Text = "";
        }

        /// <summary>
        /// Leaves step two only when a court is chosen and at least one procedure is queued. It
        /// then loads slots for the current date and starts the countdown.
        /// </summary>
        public async void siguientePasoDos_Clicked(object sender, EventArgs e)
        {

            if (claveJuzgado.SelectedIndex < 0)
            {
                await DisplayAlert("", "Por favor, selecciona la dependencia donde deseas realizar la reservación de tu cita", "Ok");
                return;
            }

            // Besides checking that procedures are queued, this call takes the tramitesArray
            // snapshot that the slot query and the registration both use. Procedures added later
            // aren't included until this runs again.
            if (!llenarArray())
            {
                await DisplayAlert("", "Por favor, agrega al menos un trámite para realizar en esta reservación", "Ok");
                return;
            }

            ((MeetingsViewModel)this.BindingContext).VisibleCitas = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = true;

            // Called directly to load slots. The handler reads only the pickers and the date, so
            // null sender and args are fine.
            fechaCita_DateSelected(null, null);

            iniciarTemporizador();
        }

        private void iniciarTemporizador()
        {
            SetTimer(true);
        }

        /// <summary>
        /// true creates a new auto-reset one-second timer wired to OnTimedEvent. false stops and
        /// disposes the current one and resets the countdown to 60.
        /// </summary>
        private void SetTimer(bool status)
        {

            if (status)
            {

                // Create a timer with a one second interval.
                Timer = new System.Timers.Timer(1000);
                // Hook up the Elapsed event for the timer. 
                Timer.Elapsed += OnTimedEvent;
                Timer.AutoReset = true;
                Timer.Enabled = true;

            }
            else
            {
                Timer.Stop();
                Timer.Dispose();
                tiempo = 60;
            }
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the counter and the label are updated on the
        /// main thread. For example, tiempo goes 60, 59, …, 0, and on the next tick the slots
        /// reload and tiempo returns to 60.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (tiempo <= 0)
                {

                    refreshHorarios();
                    tiempo = 60;
                }
                else
                {
                    tiempo--;
                    lblTiempo.Text = "En " + tiempo + " se actualizarán los horarios";
                }
            });
        }

        /// <summary>
        /// Copies the queued procedures into tramitesArray and reports whether any exist.
        /// ItemsSource is only enumerable, so it is walked once to count the items and again to
        /// fill the array.
        /// </summary>
        public bool llenarArray() { 
        
            bool status = true;
            numeroTramites = 0;
            foreach (var tramite in listTramites.ItemsSource)
            {
                numeroTramites++;
            }

            if (numeroTramites > 0)
            {
                tramitesArray = new System.Array[numeroTramites];
                var i = 0;
                foreach (var item in listTramites.ItemsSource)
                {
                    // Each queued item is read as pilaTramites. The row order below is the field
                    // order sent to the slot query and the server.
                    pilaTramites value = item as pilaTramites;

                    tramitesArray[i] = new string[]{
                        value.claveTramite, value.necesitaExp, value.descTramite, value.numero, value.anio, value.claveMateria, value.descMateria
                    };
                    i++;
                }
            } else
            {
                // With nothing queued, the snapshot becomes empty, so registration sends "0" and
                // "[]".
                status = false;
                tramitesArray = new System.Array[0];
            }

            return status;
        }

        public void atras_Clicked(object sender, EventArgs e)
        {
            ((MeetingsViewModel)this.BindingContext).VisibleCitas = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = true;
        }

        public void atrasPasoTres_Clicked(object sender, EventArgs e)
        {
            ((MeetingsViewModel)this.BindingContext).VisibleCitas = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = true;

            // Leaving step three stops the countdown, so slots aren't reloaded while step two
            // shows.
            SetTimer(false);
        }

        /// <summary>
        /// Registers the booking. The button stays disabled while the request runs and is
        /// re-enabled at the end on every path, including the error alert.
        /// </summary>
        public async void registrar_Clicked(object sender, EventArgs e)
        {

            btnRegistrar.IsEnabled = false;
            
            if (hora.SelectedIndex < 0)
            {
                await DisplayAlert("", "Por favor, selecciona un horario para continuar con la reservación de tu cita", "Ok");
                btnRegistrar.IsEnabled = true;
                return;
            }

            try
            {
                var date = fechaCita.Date;
                // Quotes in the format make the hyphens literal, giving for example "yyyy-MM-dd"
                // with zero-padded month and day.
                var fechaCita_aux = date.ToString("yyyy'-'MM'-'dd");

                var dispositivoId = App.id;

                String hora_cita = (String)hora.SelectedItem.GetType().GetProperty("hora").GetValue(hora.SelectedItem);

                var cve_tramite = (string)tramite.SelectedItem.GetType().GetProperty("id_cita_tipo_tramite").GetValue(tramite.SelectedItem);

                var cve_juzgado = (string)claveJuzgado.SelectedItem.GetType().GetProperty("id_cita_adscripcion").GetValue(claveJuzgado.SelectedItem);
                var id_cita_estatus = "2";

                // Each text goes inside a quoted JSON string built by concatenation. Double quotes
                // become single quotes so they can't end the string, and the value is URL-encoded
                // because the JSON travels in the URL.
                var nombre_reg = HttpUtility.UrlEncode(nombre.Text.Replace('\"', '\''));
                var paterno_reg = HttpUtility.UrlEncode(paterno.Text.Replace('\"', '\''));
                var materno_reg = HttpUtility.UrlEncode(materno.Text.Replace('\"', '\''));
                var telefono_reg = HttpUtility.UrlEncode(telefono.Text.Replace('\"', '\''));
                var correo_reg = HttpUtility.UrlEncode(correo.Text.Replace('\"', '\''));


                var numero_tramites = "0";
                var arrayTramites = "[]";

                if (tramitesArray.Length > 0)
                {
                    numero_tramites = tramitesArray.Length.ToString();
                    // The procedures are serialized as a JSON array of string arrays and inserted
                    // without quotes, so the server receives an array and not a string.
                    arrayTramites = HttpUtility.UrlEncode(JsonConvert.SerializeObject(tramitesArray));
                }

                var condicion_reg = HttpUtility.UrlEncode(condicion.Text.Replace('\"', '\''));
                var notas_reg = HttpUtility.UrlEncode(notas.Text.Replace('\"', '\''));

                // The JSON object is appended directly to the web-service base URL and sent with
                // GET. The key names are sent exactly as written.
                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"citas\",\"accion\":\"registrarCita\",\"dispositivo_id\":\"" + dispositivoId + "\",\"fecha\":\"" + fechaCita_aux + "\",\"hora_inicio\":\"" + hora_cita + "\",\"id_cita_adscripcion\":\"" + cve_juzgado + "\",\"id_cita_estatus\":\"" + id_cita_estatus + "\",\"nombre\":\"" + nombre_reg + "\",\"paterno\":\"" + paterno_reg + "\",\"materno\":\"" + materno_reg + "\",\"telefono\":\"" + telefono_reg + "\",\"correo\":\"" + correo_reg + "\",\"numero_tramites\":\"" + numero_tramites + "\",\"tramites\":" + arrayTramites + ",\"condicion_especial\":\"" + condicion_reg + "\",\"notas_adicionales\":\"" + notas_reg + "\"}";

                var stringTask = await client.GetStringAsync(strUrl);

                Globales reporte = new Globales();
                reporte.debugRest(strUrl, stringTask);

                resultRestCitasRegistros restCitasRegistros = JsonConvert.DeserializeObject<resultRestCitasRegistros>(stringTask);

                // "success" with a positive totalCount means the slot was booked. "success" with a
                // zero count means the slot was taken in the meantime, and any other status shows
                // the server's msg.
                if (restCitasRegistros.status == "success")
                {

                    // After a booking, every step flag is off, the form is reset, and the view
                    // model reloads the user's registrations.
                    if (restCitasRegistros.totalCount > 0)
                    {
                        ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = false;
                        ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = false;
                        ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = false;
                        limpiarFormulario();
                        await Application.Current.MainPage.DisplayAlert("", "Tu cita se ha reservado satisfactoriamente, por favor descarga tu comprobante y no olvides presentarlo el día de tu cita", "OK");
                        ((MeetingsViewModel)this.BindingContext).cargandoRegistros();
                    } else
                    {
                        // The slot list is reloaded and the countdown restarts, so the user
                        // chooses from current availability.
                        refreshHorarios();
                        tiempo = 60;
                        await Application.Current.MainPage.DisplayAlert("", "El horario elegido ya no se encuentra disponible, por favor intenta con otra opción", "OK");
                    }

                    
                } else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en el registro: " + restCitasRegistros.msg, "OK");
                }

            }
            catch (Exception ex)
            {
                // Network, HTTP and JSON parsing failures all end here, and the button is still
                // re-enabled below.
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }

            btnRegistrar.IsEnabled = true;
        }

        public async void mostrar_Clicked(object sender, EventArgs e)
        {
            ((MeetingsViewModel)this.BindingContext).VisibleCitas = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoDos = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoTres = false;
            ((MeetingsViewModel)this.BindingContext).VisiblePasoUno = true;
        }

        /// <summary>
        /// Binds a fresh view model, which reloads its data. The form fields are not cleared.
        /// </summary>
        void Reintentar_Clicked(System.Object sender, System.EventArgs e)
        {
            this.BindingContext = new MeetingsViewModel();
        }

        //Método para regresar al HomePage desde la flechita hacia atrás.
        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored. Returning true consumes the system back press, and the
            // confirmation dialog runs on its own. Only on "Aceptar" does it navigate to the
            // "//home" route.
            base.OnBackButtonPressed();

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("Salir", "¿Deseas regresar al inicio? Los datos no guardados se perderán.", "Aceptar", "Cancelar"))
                {
                    await Shell.Current.GoToAsync("//home");
                }

            });

            return true;
        }

        /// <summary>
        /// Shows the case-number and year fields only for procedures flagged necesita_expediente
        /// "1". Otherwise it hides them and clears them, so no stale number goes into the queue.
        /// </summary>
        private async void tramite_SelectedIndexChanged(Object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (picker.SelectedIndex >= 0)
            {
                var selectedItem = picker.SelectedItem;
                var necesitaExp = (string)selectedItem.GetType().GetProperty("necesita_expediente").GetValue(selectedItem);

                if (necesitaExp == "1")
                {
                    expedientes.IsVisible = true;
                    lblExpedientes.IsVisible = true;
                }
                else
                {
                    expedientes.IsVisible = false;
                    lblExpedientes.IsVisible = false;
                    numero.Text = "";
                    anio.Text = "";
                }

            }
        }

        private void hora_SelectedIndexChanged(Object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Reloads the slot list for the current court, date and procedure snapshot. It needs both
        /// a court and a procedure picked, and it clears the chosen hour because the old slot may
        /// be gone.
        /// </summary>
        private void refreshHorarios()
        {
            if (claveJuzgado.SelectedIndex >= 0 && tramite.SelectedIndex >= 0)
            {
                hora.SelectedIndex = -1;

                var date = fechaCita.Date;
                var fechaCita_aux = date.ToString("yyyy'-'MM'-'dd");

                var selectedItem = claveJuzgado.SelectedItem;
                var cve_juzgado = (string)selectedItem.GetType().GetProperty("id_cita_adscripcion").GetValue(selectedItem);

                ((MeetingsViewModel)this.BindingContext).cargandoHorarios(fechaCita_aux, cve_juzgado, tramitesArray);
            }
        }

        /// <summary>
        /// A court change loads that court's procedures, subjects and contact. Any queued
        /// procedures are removed, since they were picked from the previous court's catalog.
        /// </summary>
        private void claveJuzgado_SelectedIndexChanged(Object sender, EventArgs e)
        {
            var picker = sender as Picker;

            if (picker.SelectedIndex >= 0)
            {
                var selectedItem = picker.SelectedItem as dataRestCitasJuzgados;
                ((MeetingsViewModel)this.BindingContext).cargandoTramites(selectedItem.id_cita_adscripcion);
                ((MeetingsViewModel)this.BindingContext).cargandoMaterias(selectedItem.id_cita_adscripcion);

                ((MeetingsViewModel)this.BindingContext).cargandoContacto(selectedItem.id_cita_adscripcion);

                string instancia = (string)claveJuzgado.SelectedItem.GetType().GetProperty("cve_instancia").GetValue(claveJuzgado.SelectedItem);

                // cve_instancia "1" uses expediente wording, "2" uses toca wording, and any other
                // value, including null, uses both.
                switch (instancia)
                {
                    case "1":
                        leyenda = "expediente(s)";
                        lblExpedientes.Text = "No. Expediente (*):";
                        break;
                    case "2":
                        leyenda = "toca(s)";
                        lblExpedientes.Text = "No. Toca (*):";
                        break;
                    default:
                        leyenda = "expediente(s)/toca(s)";
                        lblExpedientes.Text = "No. Expediente / Toca (*):";
                        break;
                }

                expedientes.IsVisible = false;
                lblExpedientes.IsVisible = false;
                numero.Text = "";
                anio.Text = "";
                ((MeetingsViewModel)this.BindingContext).borrarTodosTramites();
            }
        }

        /// <summary>
        /// Same reload as refreshHorarios, run when the user picks another date. It is also called
        /// directly when step three opens.
        /// </summary>
        private void fechaCita_DateSelected(Object sender, DateChangedEventArgs e)
        {
            if(claveJuzgado.SelectedIndex >= 0 && tramite.SelectedIndex >= 0)
            {
                hora.SelectedIndex = -1;

                var date = fechaCita.Date;
                var fechaCita_aux = date.ToString("yyyy'-'MM'-'dd");

                var selectedItem = claveJuzgado.SelectedItem;
                var cve_juzgado = (string)selectedItem.GetType().GetProperty("id_cita_adscripcion").GetValue(selectedItem);

                ((MeetingsViewModel)this.BindingContext).cargandoHorarios(fechaCita_aux, cve_juzgado, tramitesArray);
            }
        }

        /// <summary>
        /// Pads the case number with leading zeros to six digits, so "42" becomes "000042".
        /// The text is padded aside and assigned once; the TextChanged that raises finds six characters.
        /// </summary>
        void OnNumeroChanged(object sender, TextChangedEventArgs e)
        {
            if (numero.Text.Length > 0)
            {
                string texto = numero.Text;
                // The text is cut to six characters in every case, so longer input keeps only its
                // first six. For example, typing a digit after "000042" gives "0000421", which
                // becomes "000042" again.
                int final = 6 - texto.Length;
                if (final > 0)
                {
                    for (int i = 0; i < final; i++)
                    {
                        texto = "0" + texto;
                    }
                }
                numero.Text = texto.Substring(0, 6);
            }
        }

        /// <summary>
        /// Keeps the year at most four characters. A value above the current year loses its last
        /// digit, for example "9999" becomes "999". Shorter values can't exceed a four-digit year.
        /// </summary>
        void OnAnioChanged(object sender, TextChangedEventArgs e)
        {
            if (anio.Text.Length > 4)
            {
                anio.Text = anio.Text.Substring(0, 4);
            }
            else
            {
                int fecha = DateTime.Now.Year;
                if(anio.Text.Length > 0)
                    if (Convert.ToInt32(anio.Text) > fecha)
                        anio.Text = anio.Text.Substring(0, 3);
            }
        }

        /// <summary>
        /// Opens the booking receipt page in the system-preferred browser, showing the page title
        /// and using custom toolbar and control colors.
        /// </summary>
        private async void Download_Clicked(object sender, System.EventArgs e)
        {
            await Browser.OpenAsync(new Uri("http://203.0.113.10/app/controllers/acuse_cita.php"), new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = Xamarin.Forms.Color.WhiteSmoke,
                PreferredControlColor = Xamarin.Forms.Color.FromHex("2D353C")
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The countdown stops whenever the page is hidden, so no reloads run in the
            // background.
            SetTimer(false);
        }
    }
}
