/*
 * Drives the Citas booking page on the simulated phone by tapping, typing and picking, then checks
 * screens, pickers, dialogs and stored Preferences. Each test calls Movil.Nuevo first, which
 * replaces the server and empties the data folder, so bookings never carry over from one test to
 * the next. Most tests go through the three booking steps in order: personal data, then
 * procedures, then date and time. Others open the list of bookings the phone already has.
 * RegistrarOtro books directly on the server, either to take a slot while the page is open or to
 * give this phone bookings of its own.
 */
using System;
using System.Linq;
using System.Net.Http;
using Applicacion.Models;
using Applicacion.utils;
using Host;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Applicacion.Tests
{
    /// <summary>
    /// Joins the "app" collection, so every test class in it shares one Movil fixture and one
    /// Telefono. With test parallelization turned off for the assembly, these tests run one at a
    /// time.
    /// </summary>
    [Collection("app")]
    public class CitasTests
    {
        /// <summary>
        /// Procedure names exactly as the tramite picker lists them, with their durations. A
        /// procedure added without a case number shows as a row with this same text. Consulta plus
        /// Orientacion make the 60 minutes that the hour list depends on.
        /// </summary>
        const string Consulta = "Consulta de expediente (30 min.)", Orientacion = "Orientación jurídica (30 min.)";
        readonly Movil movil;

        public CitasTests(Movil movil)
        {
            this.movil = movil;
        }

        /// <summary>A weekday a week or more ahead, past the page's earliest date.</summary>
        static DateTime Dia()
        {
            // Starts a week ahead and skips the weekend. If today is a Friday, +7 is also a Friday
            // and is returned; if +7 lands on a Saturday, the loop moves it on to Monday, which is
            // +9.
            var dia = DateTime.Today.AddDays(7);
            while (dia.DayOfWeek == DayOfWeek.Saturday || dia.DayOfWeek == DayOfWeek.Sunday)
                dia = dia.AddDays(1);
            return dia;
        }

        /// <summary>Opens Citas and fills step one, then presses Siguiente.</summary>
        Telefono PasoUno(string nombre = "Ana", string confirmacion = "ana@correo.example")
        {
            var t = movil.Nuevo();
            // Nuevo does not empty Hilo.Errores, so it is emptied here, under the list's own lock.
            // Otherwise errors from an earlier test would fail the final Assert.Empty in
            // UnaCitaSeReservaYQuedaEnLaLista.
            lock (t.Hilo.Errores) t.Hilo.Errores.Clear();
            t.Ir("//citas");
            t.Escribir(t.Control<Entry>("nombre"), nombre);
            t.Escribir(t.Control<Entry>("paterno"), "López");
            t.Escribir(t.Control<Entry>("telefono"), "5512345678");
            t.Escribir(t.Control<Entry>("correo"), "ana@correo.example");
            // The confirmation is a parameter so that a test can make it differ from the email
            // typed on the line above.
            t.Escribir(t.Control<Entry>("correoConfirmacion"), confirmacion);
            t.Pulsar("Siguiente");
            return t;
        }

        /// <summary>
        /// A null numero adds the procedure with no case file. Otherwise the number is entered with
        /// the fixed year 2023, and the test at 434 expects the row to read "(000042/2023
        /// Mercantil)" for 42.
        /// </summary>
        static void Agregar(Telefono t, string tramite, string numero = null)
        {
            t.Elegir(t.Control<Picker>("tramite"), tramite);
            if (numero != null)
            {
                t.Escribir(t.Control<Entry>("numero"), numero);
                t.Escribir(t.Control<Entry>("anio"), "2023");
            }
            t.Pulsar("Agregar tramite");
        }

        /// <summary>
        /// Visibility is read inside Hilo.Invocar, as are the picker items in Opciones below.
        /// </summary>
        static bool Visible(Telefono t, string nombre) => t.Hilo.Invocar(() => t.Control<VisualElement>(nombre).IsVisible);

        /// <summary>
        /// One label per added procedure, found by a BindingContext that is a pilaTramites item, in
        /// the order the list shows them.
        /// </summary>
        static string[] Filas(Telefono t) => t.Controles<Label>(l => l.BindingContext is pilaTramites).Select(l => l.Text).ToArray();

        static string[] Opciones(Telefono t, string picker) => t.Hilo.Invocar(() => t.Control<Picker>(picker).Items.ToArray());

        /// <summary>A booking sent straight to the server, as another device (or this one, earlier) would.</summary>
        static string RegistrarOtro(DateTime dia, string hora, string dispositivo = "otro") =>
            new HttpClient().GetStringAsync(Globales.GBLstrUrlWebservice + Uri.EscapeDataString("{\"clase\":\"citas\",\"accion\":\"registrarCita\",\"dispositivo_id\":\"" + dispositivo
                + "\",\"fecha\":\"" + dia.ToString("yyyy-MM-dd") + "\",\"hora_inicio\":\"" + hora + "\",\"id_cita_adscripcion\":\"1\",\"id_cita_estatus\":\"2\",\"nombre\":\"Luis\",\"paterno\":\"Pérez\","
                + "\"correo\":\"luis@correo.example\",\"numero_tramites\":\"1\",\"tramites\":[[\"4\",\"0\",\"Orientación jurídica\",\"\",\"\",\"\",\"\"]]}")).Result;

        [Fact]
        public void UnaCitaSeReservaYQuedaEnLaLista()
        {
            var t = PasoUno();
            Assert.True(Visible(t, "pasoDos"));
            Assert.False(Visible(t, "pasoUno"));
            // The phone number is stored already formatted: "5512345678" comes back as "(551)
            // 234-5678".
            Assert.Equal(new[] { "Ana", "López", "(551) 234-5678", "ana@correo.example" },
                new[] { "nombre", "paterno", "telefono", "correo" }.Select(clave => Preferences.Get(clave, "")));

            t.Elegir(t.Control<Picker>("claveJuzgado"), "Juzgado Primero Civil");
            // Choosing an office fills the contact label and limits both the procedures and the
            // subjects offered for that office.
            Assert.Equal("Teléfono: 555 100 2001\nEmail: citas.civil1@tribunal.example", t.Control<Label>("lblContacto").Text);
            Assert.Equal(new[] { Consulta, "Copias certificadas (20 min.)", "Entrega de documentos (15 min.)", Orientacion }, Opciones(t, "tramite"));
            Assert.Equal(new[] { "Civil", "Mercantil" }, Opciones(t, "materia"));

            t.Elegir(t.Control<Picker>("materia"), "Mercantil");
            Agregar(t, Consulta, "42");
            Agregar(t, Orientacion);
            // Only the procedure given a number carries the case number, year and subject.
            // Orientacion shows its plain name.
            Assert.Equal(new[] { "Consulta de expediente (30 min.) (000042/2023 Mercantil)", Orientacion }, Filas(t));
            Assert.Contains("Trámites a realizar (2)", t.Pantalla());

            t.Pulsar("Siguiente");
            Assert.True(Visible(t, "pasoTres"));
            var dia = Dia();
            t.Fecha(t.Control<DatePicker>("fechaCita"), dia);
            // 60 minutes in all, from 09:00 to 14:00 every 30 minutes.
            Assert.Equal(new[] { "09:00", "09:30", "10:00", "10:30", "11:00", "11:30", "12:00", "12:30", "13:00" }, Opciones(t, "hora"));
            // 13:00 is the last start because 13:00 plus the 60 minutes ends at 14:00.
            t.Elegir(t.Control<Picker>("hora"), "10:00");
            t.Pulsar("Registrar cita");

            Assert.StartsWith("Tu cita se ha reservado satisfactoriamente", t.UltimoDialogo.Mensaje);
            Assert.True(Visible(t, "citas"));
            var textos = t.Controles<Label>().Select(l => l.Text).ToList();
            // In the booking list the durations are dropped, and the procedures are joined by
            // newlines, with one after the last as well.
            Assert.Contains("Consulta de expediente (000042/2023 Mercantil)\nOrientación jurídica\n", textos);
            Assert.Contains(dia.ToString("dd/MM/yyyy"), textos);
            Assert.Contains("10:00", textos);
            Assert.Contains("Juzgado Primero Civil", textos);
            Assert.Empty(t.Hilo.Errores);
        }

        [Fact]
        public void ElPasoUnoPideNombreYElMismoCorreo()
        {
            var t = PasoUno(nombre: "");
            // An empty name keeps the page on step one, and the phone number stays in its
            // formatted form.
            Assert.StartsWith("Por favor, escribe tu nombre", t.UltimoDialogo.Mensaje);
            Assert.True(Visible(t, "pasoUno"));
            Assert.Equal("(551) 234-5678", t.Control<Entry>("telefono").Text);

            t.Escribir(t.Control<Entry>("nombre"), "Ana");
            // This differs from the email only in the case of the first letter, and the test
            // expects that to count as a mismatch.
            t.Escribir(t.Control<Entry>("correoConfirmacion"), "Ana@correo.example");
            t.Pulsar("Siguiente");
            Assert.Equal("La confirmación de tu correo electrónico de contacto no coincide", t.UltimoDialogo.Mensaje);
            Assert.True(Visible(t, "pasoUno"));
            Assert.False(Visible(t, "pasoDos"));

            t.Escribir(t.Control<Entry>("correoConfirmacion"), "ana@correo.example");
            t.Pulsar("Siguiente");
            // Once step one passes, Atrás on step two leads back to it.
            t.Pulsar("Atrás");
            Assert.True(Visible(t, "pasoUno"));
            Assert.False(Visible(t, "pasoDos"));
        }

        [Fact]
        public void UnTramiteRepetidoSeRechazaYElMenosLoQuita()
        {
            var t = PasoUno();
            // Before an office is chosen there are no subjects; a procedure without a case file is still added.
            Agregar(t, Orientacion);
            Assert.Equal(new[] { Orientacion }, Filas(t));
            // Removes the only row, so the list is empty again before the office is chosen.
            t.Pulsar("-");
            t.Elegir(t.Control<Picker>("claveJuzgado"), "Juzgado Primero Civil");
            Agregar(t, Consulta, "42");
            // The same procedure with the same number is refused the second time, and only the
            // dialog shows it.
            Agregar(t, Consulta, "42");
            Assert.Equal("Ya se ha agregado un trámite con los datos especificados.", t.UltimoDialogo.Mensaje);
            Agregar(t, Orientacion);
            Assert.Contains("Trámites a realizar (2)", t.Pantalla());
            // The list's height follows the number of rows: 130 for two rows and 80 for one, which
            // fits 30 plus 50 per row.
            Assert.Equal(130, t.Control<CollectionView>("listTramites").HeightRequest);

            // The first "-" belongs to the Consulta row, so Orientacion is the row left.
            t.Pulsar(t.Controles<Button>(b => b.Text == "-").First());
            Assert.Contains("Trámites a realizar (1)", t.Pantalla());
            Assert.Equal(80, t.Control<CollectionView>("listTramites").HeightRequest);
            Assert.Equal(new[] { Orientacion }, Filas(t));
        }

        [Fact]
        public void UnHorarioOcupadoEntretantoSeAvisaYSeRecarga()
        {
            var t = PasoUno();
            t.Elegir(t.Control<Picker>("claveJuzgado"), "Juzgado Primero Civil");
            Agregar(t, Orientacion);
            t.Pulsar("Siguiente");
            var dia = Dia();
            t.Fecha(t.Control<DatePicker>("fechaCita"), dia);
            t.Elegir(t.Control<Picker>("hora"), "09:00");
            // Another device takes 09:00 on the same day while the page still offers it; the
            // server reports one booking there.
            Assert.Contains("\"totalCount\":1", RegistrarOtro(dia, "09:00"));

            t.Pulsar("Registrar cita");
            // The server turns down the booking. The page shows the notice, reloads the hours
            // without 09:00, clears the choice to -1 and stays on step three.
            Assert.StartsWith("El horario elegido ya no se encuentra disponible", t.UltimoDialogo.Mensaje);
            Assert.Equal("09:30", Opciones(t, "hora").First());
            Assert.Equal(-1, t.Hilo.Invocar(() => t.Control<Picker>("hora").SelectedIndex));
            Assert.True(Visible(t, "pasoTres"));

            t.Pulsar("Atrás");
            Assert.True(Visible(t, "pasoDos"));
        }

        [Fact]
        public void UnaCitaSeCancelaYSuAcuseSeAbre()
        {
            var t = movil.Nuevo();
            // Booked under dispositivo_id App.id so that they count as this phone's own. The page
            // is opened only afterwards, so its list shows both.
            RegistrarOtro(Dia(), "09:00", App.id);
            RegistrarOtro(Dia(), "11:00", App.id);
            t.Ir("//citas");
            // Cleared so that Single sees only the receipt opened by the tap below.
            Browser.Opened.Clear();

            t.Pulsar(t.Controles<Button>(b => b.Text == "Ver acuse")[1]);
            // On the fresh server the second booking's receipt is 2.pdf.
            Assert.EndsWith("/archivos/acuses/2.pdf", Browser.Opened.Single().Uri.ToString());

            // A false answer declines the confirmation, so nothing is cancelled and both Cancelar
            // buttons remain.
            t.Respuestas.Enqueue(false);
            t.Pulsar(t.Controles<Button>(b => b.Text == "Cancelar")[0]);
            Assert.Equal(2, t.Controles<Button>(b => b.Text == "Cancelar").Count);

            // The answer "Si" confirms. The first booking, 09:00, goes, and only 11:00 stays
            // listed.
            t.Respuestas.Enqueue("Si");
            t.Pulsar(t.Controles<Button>(b => b.Text == "Cancelar")[0]);
            Assert.Equal("Tu reservación ha sido cancelada", t.UltimoDialogo.Mensaje);
            Assert.Equal(new[] { "11:00" }, t.Controles<Label>(l => l.Text == "09:00" || l.Text == "11:00").Select(l => l.Text));

            t.Pulsar("Nueva cita");
            Assert.True(Visible(t, "pasoUno"));
            Assert.False(Visible(t, "citas"));
        }

        [Fact]
        public void SinRedCitasOfreceReintentar()
        {
            var t = movil.Nuevo();
            // With no network the page shows the notice and a retry button instead of the form.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            t.Ir("//citas");
            Assert.Contains("No se tiene una conexión a internet", t.Pantalla());
            Assert.False(Visible(t, "pasoUno"));

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // The retry button is the only ImageButton on the page. With the network back on,
            // tapping it loads the form.
            t.Pulsar(t.Controles<ImageButton>().Single());
            Assert.DoesNotContain("No se tiene una conexión a internet", t.Pantalla());
            Assert.True(Visible(t, "pasoUno"));
        }
    }
}
