using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Applicacion.Methods;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Applicacion.Models;
using Plugin.FirebasePushNotification;

namespace Applicacion.Views
{
	public partial class MeetingsPage : ContentPage
	{
        /// <summary>
        /// Registration continues only when AddMeetingPermissions grants it. Otherwise an alert is
        /// shown and the page is popped.
        /// </summary>
        public MeetingsPage (JObject datos)
		{
            InitializeDatosGenerales(datos);
            bool permiso = AddMeetingPermissions();
            if (!permiso) {
                DisplayAlert("Aviso", "No cuentas con los permisos necesarios para registrar citas", "Aceptar");
                Navigation.PopAsync();
            }else{
                agregarExpediente();
            }
        }
        public MeetingsPage(string status,JObject datos, int idMeeting)
        {
            InitializeComponent();
            validaEstatusCita(status, datos, idMeeting );
        }
        public MeetingsPage()
        {
            InitializeComponent();
            DependencyService.Get<IMethods>().AppGo();
        }
        /// <summary>
        /// Stores every appointment from "pasoTres" through SaveProfile under the given user id.
        /// The appointment fields are filled into the page only while "estatus" is 3 or lower.
        /// </summary>
        async Task cargarDatosMeeting(JObject datos, int id) {
            JArray tmp = (JArray)datos["pasoTres"];
            if ((int)datos["estatus"] <= 3)
                InitializeDatosCita(datos);
            foreach (JObject meetinm in tmp)
            {
                // Null "folio" and "justicieable" are stored as "Sin folio" and "Sin justiciable".
                // The other fields are kept as they come, including null.
                await DependencyService.Get<IMethods>().SaveProfile(new Metting()
                {
                    id = (int)meetinm["id"],
                    dia = (string)meetinm["date"],
                    hora = (string)meetinm["time"],
                    estatus = (int)meetinm["status"],
                    idUsuario = id,
                    folio = (string)meetinm["folio"] == null ? "Sin folio" : (string)meetinm["folio"],
                    juzgado = (string)meetinm["juzgado"],
                    justicieable = (string)meetinm["justicieable"] == null ? "Sin justiciable" : (string)meetinm["justicieable"],
                    tipo = (string)meetinm["tipo"],
                    numExpediente = (string)meetinm["numExpediente"],
                    tipotramite = (string)(meetinm)["tipotramite"],
                    messageId = (string)(meetinm)["messageId"]
                });
            }
        }
        /// <summary>
        /// Every branch calls InitializeComponent before touching any named control. "active" loads
        /// existing appointments and hides the register button. "meeting" and "meetings" load
        /// appointments only when "cita" is true and otherwise start a new registration. Any other
        /// status starts a new registration.
        /// </summary>
        void validaEstatusCita(string status, JObject datos, int idMeeting) {
            if (status.Equals("active"))
            {
                this.InitializeComponent();
                // The call is not awaited, so the page carries on while appointments are still
                // being saved.
                cargarDatosMeeting(datos, idMeeting);
                btnRegistrar.IsVisible = false;
            }
            else if (status.Equals("meeting"))
            {
                this.InitializeComponent();
                if ((bool)datos["cita"])
                {
                    cargarDatosMeeting(datos, idMeeting);

                }
                else
                {
                    InitializeDatosGenerales(datos);
                    agregarExpediente();
                }
            }
            else if (status.Equals("meetings"))
            {
                this.InitializeComponent();
                if ((bool)datos["cita"])
                {
                    cargarDatosMeeting(datos, idMeeting);

                }
                else
                {
                    InitializeDatosGenerales(datos);
                    agregarExpediente();
                }
            }
            else
            {
                this.InitializeComponent();
                InitializeDatosGenerales(datos);
                agregarExpediente();
            }
        }

        /// <summary>
        /// Pads the case number with leading zeros to six digits, so "42" becomes "000042".
        /// Assigning Text raises TextChanged again, but at six characters nothing more changes.
        /// </summary>
        void OnNumeroChanged(object sender, TextChangedEventArgs e)
        {
            if (numero.Text.Length > 0)
            {
                int final = 6 - numero.Text.Length;
                if (final > 0)
                {
                    for (int i = 0; i < final; i++)
                    {
                        numero.Text = "0" + numero.Text;
                    }
                }
                // Keeps only the first six characters, which always exist after the padding above.
                numero.Text = numero.Text.Substring(0, 6);
            }
        }

        /// <summary>
        /// Keeps the year at four digits. A value above the current year loses its last digit, so
        /// "2999" becomes "299" and the user has to retype it.
        /// </summary>
        void OnAnioChanged(object sender, TextChangedEventArgs e)
        {
            if (anio.Text.Length > 4)
            {
                anio.Text = anio.Text.Substring(0, 4);
            }
            else
            {
                // Compared on every keystroke, so a partial entry such as "20" passes because it
                // is below the current year.
                int fecha = DateTime.Now.Year;
                if(anio.Text.Length > 0)
                    if (Convert.ToInt32(anio.Text) > fecha)
                        anio.Text = anio.Text.Substring(0, 3);
            }
        }

        /// <summary>
        /// Leaves step one only when all six fields are non-null, the email passes isEmail, and it
        /// equals its confirmation. Text is only checked against null, not against empty.
        /// </summary>
        async Task cambiaPasoDos()
        {
            if (nombre.Text != null &&
                paterno.Text != null &&
                materno.Text != null &&
                correo.Text != null &&
                correoConfirmacion.Text != null &&
                telefono.Text != null)
            {
                if (DependencyService.Get<IMethods>().isEmail(correo.Text))
                {
                    if (correo.Text.Equals(correoConfirmacion.Text))
                    {
                        // Clears the procedure and subject pickers before refilling them from the
                        // server. claveJuzgado is not cleared, so its items are appended to
                        // whatever it already holds.
                        tramite.Items.Clear();
                        pasoUno.IsVisible = false;
                        pasoDos.IsVisible = true;
                        citas.IsVisible = false;
                        try
                        {
                            JObject response = new JObject();
                            response = await DependencyService.Get<IMethods>().GetResponseJO("GET", null, "", "juzgado");

                            string[] prueba = new string[((JArray)response["clveJuzgado"]).Count];
                            for (int i = 0; i < ((JArray)response["clveJuzgado"]).Count; i++)
                            {
                                prueba[i] = response["clveJuzgado"][i].ToString();
                            }
                            foreach (string tmp in prueba)
                            {
                                claveJuzgado.Items.Add(tmp);
                            }

                            JObject tramites = new JObject();
                            tramites = await DependencyService.Get<IMethods>().GetResponseJO("GET", null, "pStorage", "getTramites");
                            string[] tramitesList = new string[((JArray)tramites["tiposTramite"]).Count];
                            for (int i = 0; i < ((JArray)tramites["tiposTramite"]).Count; i++)
                            {
                                tramitesList[i] = tramites["tiposTramite"][i].ToString();
                            }
                            foreach (string tmp in tramitesList)
                            {
                                tramite.Items.Add(tmp);
                            }
                            materia.Items.Clear();
                            string[] materiaR = response["materias"].ToObject<string[]>();

                            foreach (string tmp in materiaR)
                            {
                                materia.Items.Add(tmp);
                            }
                            // Selecting index 0 expects each list to contain at least one item.
                            claveJuzgado.SelectedIndex = 0;
                            tramite.SelectedIndex = 0;
                            materia.SelectedIndex = 0;
                        }
                        catch (Exception ex) {
                            throw;
                        }
                    }
                    else
                    {
                        await DisplayAlert("¡Aviso!", "La confirmacion de correo no coincide con el registrado", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("¡Aviso!", "Ingresa un email válido", "OK");
                }
            }
            else
            {
                await DisplayAlert("¡Aviso!", "Debe llenar todos los campos", "OK");
            }
        }

        /// <summary>
        /// Returns to step one. First the "titulo" key is dropped from every listed procedure, and
        /// any failure while doing so is ignored so the step change still happens.
        /// </summary>
        void cambiarPasoDos() {
            try
            {
                foreach (JObject tmp in listTramites.ItemsSource)
                {
                    tmp.Remove("titulo");
                }
            }
            catch (Exception ex) {}
            pasoUno.IsVisible = true;
            pasoDos.IsVisible = false;
            pasoTres.IsVisible = false;
        }

        /// <summary>
        /// Moves to step three only when at least one procedure has been added. When the server
        /// returns 2, no hour check is made.
        /// </summary>
        async Task cambiaPasoTres() {
            switch(await cargaHorarios(claveJuzgado.SelectedItem.ToString(), tramite.SelectedItem.ToString(), materia.SelectedItem.ToString()))
            {
                case 1:
                    if (listTramites.ItemsSource.Cast<object>().Count() > 0)
                    {
                        // When the selected date is today, the step also requires at least one
                        // hour to be available. For other dates the hour list is not checked here.
                        if (fechaCita.Date.ToString().Contains(DateTime.Now.ToString("dd/MM/yyyy")))
                        {
                            if (hora.Items.Count() > 0)
                            {
                                pasoUno.IsVisible = false;
                                pasoDos.IsVisible = false;
                                pasoTres.IsVisible = true;
                                citas.IsVisible = true;
                            }
                            else
                            {
                                await DisplayAlert("¡Aviso!", "No hay citas disponibles para el día seleccionado", "OK");
                            }
                        }
                        else
                        {
                            pasoUno.IsVisible = false;
                            pasoDos.IsVisible = false;
                            pasoTres.IsVisible = true;
                            citas.IsVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert("¡Aviso!", "Debe agregar al menos un tramite", "OK");
                    }
                    break;
                case 2:
                    if (listTramites.ItemsSource.Cast<object>().Count() > 0)
                    {
                        pasoUno.IsVisible = false;
                        pasoDos.IsVisible = false;
                        pasoTres.IsVisible = true;
                        @citas.IsVisible = true;
                    }
                    else
                    {
                        await DisplayAlert("¡Aviso!", "Debe agregar al menos un tramite", "OK");
                    }
                    break;
                case 3:
                    await DisplayAlert("¡Aviso!", "No hay datos disponibles para esta opción", "OK");
                    break;
            }


        }

        /// <summary>
        /// Returns 1 when dates and hours were loaded, 2 when there are no dates or the server
        /// reports "No existen" hours, and 3 when "stringFechas" contains "Error". cambiaPasoTres
        /// branches on these codes.
        /// </summary>
        async Task<int> cargaHorarios(string juzgado, string tramite,string materia) {
            JObject objeto = new JObject
            {
                { "clveJuzgado", juzgado }, {"tipoJuzgado", "1"}, {"materia", materia}, { "tipoTramite", tramite },

            };
            JObject datos = new JObject();
            datos = await DependencyService.Get<IMethods>().GetResponseJO("POST", objeto.ToString(), "pStorage", "getHorario");
            // This check runs first, so an error response never reaches the date parsing below.
            if (((string)datos["stringFechas"]).Contains("Error"))
                return 3;
            string[] temporAfecha = new string[((JArray)datos["fechas"]).Count];
            if (temporAfecha.Length > 0)
            {
                for (int i = 0; i < ((JArray)datos["fechas"]).Count; i++)
                {
                    temporAfecha[i] = datos["fechas"][i].ToString();
                }
                // Dates are read as "yyyy-MM-dd" and taken in server order. The first one sets
                // MinimumDate and the selected date, and each later one overwrites MaximumDate, so
                // the last in the list is the upper bound. For "yyyy-03-07" the month "03" is
                // trimmed to "3" and maps to 3.
                int dia = 0;
                foreach (string fecha in temporAfecha)
                {
                    string[] tmpDia = fecha.Split('-');
                    if (dia == 0)
                    {
                        fechaCita.MinimumDate = new DateTime(Convert.ToInt32(tmpDia[0]), convertMes(tmpDia[1].TrimStart('0')), Convert.ToInt32(tmpDia[2]));
                        // The counter only marks that the first date has been handled; it never
                        // exceeds 1.
                        dia++;
                        fechaCita.Date = fechaCita.MinimumDate;
                    }
                    fechaCita.MaximumDate = new DateTime(Convert.ToInt32(tmpDia[0]), convertMes(tmpDia[1].TrimStart('0')), Convert.ToInt32(tmpDia[2]));

                }
                if (datos["horarios"].ToString().Contains("No existen"))
                    return 2;
                else
                {
                    string[] temporHoras = new string[((JArray)datos["horarios"]).Count];
                    if (temporHoras.Length > 0)
                    {
                        for (int i = 0; i < ((JArray)datos["horarios"]).Count; i++)
                        {
                            temporHoras[i] = datos["horarios"][i].ToString();
                        }
                    }

                    // Hours are appended to the existing picker items, not replacing them.
                    foreach (string Citas in temporHoras)
                    {
                        hora.Items.Add(Citas);
                    }

                    return 1;
                }
            }
            else {
                return 2;
            }
        }

        /// <summary>
        /// Maps a month string without leading zeros to its number. Any unrecognised text,
        /// including "0" or an empty string, maps to January.
        /// </summary>
        int convertMes(string mes) {
            switch (mes) {
                case "1":
                    return 1;
                case "2":
                    return 2;
                case "3":
                    return 3;
                case "4":
                    return 4;
                case "5":
                    return 5;
                case "6":
                    return 6;
                case "7":
                    return 7;
                case "8":
                    return 8;
                case "9":
                    return 9;
                case "10":
                    return 10;
                case "11":
                    return 11;
                case "12":
                    return 12;
                    
                default:
                    return 1;
            }
        }

        void cambiarPasoUno() {
            pasoUno.IsVisible = true;
            pasoDos.IsVisible = false;
            pasoTres.IsVisible = false;
        }

        /// <summary>
        /// When the appointment list is visible, an hour must exist and be selected before
        /// AgendarCita(true) runs. Otherwise AgendarCita(false) is called without checking the
        /// hour.
        /// </summary>
        async Task confirmarRegistro()
        {
            if (citas.IsVisible)
            {
                if (hora.Items.Count() > 0)
                {
                    if (hora.SelectedIndex != -1)
                    {
                        AgendarCita(true);
                    }
                    else
                    {
                        await DisplayAlert("¡Aviso!", "Favor de seleccionar una hora disponible", "OK");
                    }
                }
                else {
                    await DisplayAlert("¡Aviso!", "No hay horas disponibles", "OK");
                }
            }
            else
            {
                AgendarCita(false);
            }
        }
    }
}
