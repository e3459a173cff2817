/*
 * Runs the electronic court services end to end, starting with sign-in, its validation and
 * persistence, and the filings search limited to the courts an account may see. It goes on to
 * proceedings with detail, PDF and video, electronic notices with their filters and read state,
 * and sign-out from every tribunal page. It also checks an iOS push dialog and the Temporizador
 * timer. Entrar signs in from the home route and asserts the landing page, Consultar runs a Civil
 * search, and Salir presses the title-bar sign-out, so tests chain them on one phone. Downloads
 * are checked by reading the files the PDF plugin reports as shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Applicacion.utils;
using Applicacion.Views;
using Host;
using Plugin.FirebasePushNotification;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Applicacion.Tests
{
    [Collection("app")]
    public class TribunalTests
    {
        /// <summary>
        /// Credentials of the account that sees two Civil courts and one Family court.
        /// </summary>
        const string Correo = "litigante@correo.example", Clave = "Tribunal2026";
        readonly Movil movil;

        public TribunalTests(Movil movil)
        {
            this.movil = movil;
        }

        [Fact]
        public void EntrarGuardaAlUsuarioYLlevaAlExpediente()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnServicios"));
            Browser.Opened.Clear();
            // Registrarse and the password reset link each open one browser address, in that
            // order.
            telefono.Pulsar("Registrarse");
            telefono.Pulsar("¿Olvidaste tu contraseña?");
            Assert.Equal(new[] { "https://servicios.example/servicios_electronicos/usuario", "https://servicios.example/servicios_electronicos/acceso/restablecer" },
                Browser.Opened.Select(abierta => abierta.Uri.ToString()));

            // Three presses check validation in order: no email, no password, then a wrong
            // password. None of them stores IsLoggedIn.
            telefono.Pulsar(telefono.Control<Button>("login"));
            telefono.Escribir(telefono.Control<Entry>("user"), Correo);
            telefono.Pulsar(telefono.Control<Button>("login"));
            telefono.Escribir(telefono.Control<Entry>("password"), "Otra2026");
            telefono.Pulsar(telefono.Control<Button>("login"));
            Assert.Equal(new[] { "Por favor, escribe tu correo electrónico.", "Por favor, escribe tu contraseña.", "Usuario y/o contraseña inválidos" },
                telefono.Dialogos.Select(d => d.Mensaje));
            Assert.IsType<LoginPage>(telefono.Pagina);
            Assert.False(telefono.Hilo.Invocar(() => telefono.App.Properties.ContainsKey("IsLoggedIn")));

            // With the right password the app lands on the filings page at the expediente route.
            telefono.Escribir(telefono.Control<Entry>("password"), Clave);
            telefono.Pulsar(telefono.Control<Button>("login"));
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);
            Assert.Equal("//tribunale/expediente", telefono.Hilo.Invocar(() => telefono.Shell.CurrentState.Location.ToString()));

            // After a restart the four session properties are still there. Going to the login
            // route sends a signed-in user back to the filings page.
            telefono.Arrancar<App>();
            Assert.Equal(new object[] { "1001", Correo, "Mariana Castro Fuentes", true }, telefono.Hilo.Invocar(() =>
                new[] { "IdUsuario", "correo", "nombreUsuario", "IsLoggedIn" }.Select(clave => telefono.App.Properties[clave]).ToArray()));
            telefono.Ir("//login");
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);
        }

        [Fact]
        public void SinRedEntrarMuestraElAvisoYTrasReintentarEntra()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnServicios"));
            telefono.Escribir(telefono.Control<Entry>("user"), Correo);
            telefono.Escribir(telefono.Control<Entry>("password"), Clave);
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            // Counted after the network is cut, so the equality proves the offline press sent
            // nothing.
            int peticiones = movil.Servidor.Peticiones;

            telefono.Pulsar(telefono.Control<Button>("login"));
            Assert.Contains("No se tiene una conexión a internet", telefono.Pantalla());
            Assert.Equal(peticiones, movil.Servidor.Peticiones);

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // Restoring the network and pressing reload clears the notice. The typed credentials
            // are not retyped, so a second press signs in with them.
            telefono.Pulsar(telefono.Controles<ImageButton>().Single(b => b.Source.ToString().Contains("iconReload")));
            Assert.DoesNotContain("No se tiene una conexión a internet", telefono.Pantalla());
            telefono.Pulsar(telefono.Control<Button>("login"));
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);
        }

        [Fact]
        public void ElExpedienteMuestraSoloLosJuzgadosAutorizadosYBuscaLaGestion()
        {
            var telefono = Entrar(movil.Nuevo(), Correo, Clave);
            var materias = telefono.Control<Picker>("claveMateria");
            // Three subjects. Each choice refills the court picker with the courts this account
            // may see; Mercantil has none, which also shows a dialog.
            Assert.Equal(new[] { "Civil", "Familiar", "Mercantil" }, materias.Items);
            var juzgados = new List<string[]>();
            foreach (var materia in materias.Items.ToArray())
            {
                telefono.Elegir(materias, materia);
                juzgados.Add(telefono.Control<Picker>("claveJuzgado").Items.ToArray());
            }
            Assert.Equal(new[] { new[] { "Juzgado Primero Civil", "Juzgado Segundo Civil" }, new[] { "Juzgado Primero Familiar" }, new string[0] }, juzgados);
            Assert.Equal("No tiene gestiones autorizadas para la materia seleccionada.", telefono.UltimoDialogo.Mensaje);

            // Mercantil is still chosen, so with no court selected the search stops at a dialog.
            telefono.Pulsar("Consultar");
            Assert.Equal("Por favor, selecciona un juzgado", telefono.UltimoDialogo.Mensaje);
            // Number 999 of 2026 finds nothing and stays on the search page, while 125 of 2026
            // opens the list.
            Consultar(telefono, "Juzgado Primero Civil", "999", "2026");
            Assert.Equal("No se encontraron gestiones con los datos proporcionados.", telefono.UltimoDialogo.Mensaje);
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);

            Consultar(telefono, "Juzgado Primero Civil", "125", "2026");
            Assert.IsType<ListExpedienteElectronicoPage>(telefono.Pagina);
            var pantalla = telefono.Pantalla();
            // The row text joins number, filing date, parties and trial type with newlines. Filing
            // 87/2025 must not appear, since the search is by number and year.
            Assert.Contains("Expediente 125/2026\nFECHA DE PRESENTACIÓN: 2026-09-14\nPEDRO GÓMEZ RUIZ (ACTOR),JUAN LARA PÉREZ (TERCERO)\n"
                + "INMOBILIARIA LAS PALMAS (DEMANDADO)\nTIPO DE JUICIO: Ordinario civil", pantalla);
            Assert.DoesNotContain("87/2025", pantalla);
        }

        [Fact]
        public void SinJuzgadosAutorizadosSoloSeVeElAviso()
        {
            var telefono = Entrar(movil.Nuevo(), "sin.juzgado@correo.example", "Consulta2026");

            Assert.Contains("SIN GESTIONES AUTORIZADAS", telefono.Pantalla());
            Assert.Empty(telefono.Controles<Picker>());
        }

        [Fact]
        public void LasActuacionesMuestranDetalleDocumentoYVideo()
        {
            var telefono = Entrar(movil.Nuevo(), Correo, Clave);
            // The first filing of Juzgado Segundo Civil has no proceedings, so tapping it shows a
            // dialog and stays on the list.
            Consultar(telefono, "Juzgado Segundo Civil");
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.Equal("La gestión no tiene actuaciones.", telefono.UltimoDialogo.Mensaje);
            Assert.IsType<ListExpedienteElectronicoPage>(telefono.Pagina);

            telefono.Atras();
            Consultar(telefono, "Juzgado Primero Civil");
            // The second filing's Actuaciones button shows a sentencing proceeding. Back on the
            // list, tapping row 0 opens the first filing's proceedings.
            telefono.Pulsar(telefono.Controles<Button>(b => b.Text == "Actuaciones")[1]);
            Assert.Contains("(Sentencia) Sentencia definitiva\nFECHA DE ACUERDO: 28/11/2025", telefono.Pantalla());
            telefono.Atras();
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.IsType<DetailExpedienteElectronicoPage>(telefono.Pagina);
            // Proceedings are listed newest first by agreement date, from 02/12/2026 down to
            // 16/09/2026.
            Assert.Equal(new[] { "FECHA DE ACUERDO: 02/12/2026", "FECHA DE ACUERDO: 18/11/2026", "FECHA DE ACUERDO: 21/10/2026", "FECHA DE ACUERDO: 16/09/2026" },
                telefono.Controles<Label>(l => l.Text?.StartsWith("FECHA DE ACUERDO") == true).Select(l => l.Text));
            // Only rows with a document show Descargar (8004 and 8001), and only rows with a video
            // show Ver video (8003), identified by idArchivo.
            Assert.Equal(new[] { "8004", "8001" }, Filas(telefono, "Descargar"));
            Assert.Equal(new[] { "8003" }, Filas(telefono, "Ver video"));

            telefono.Pulsar(telefono.Boton("Ver detalle"));
            Assert.IsType<DetailActuacionPage>(telefono.Pagina);
            // Each named label of the detail page is checked against the first proceeding's data;
            // names and expected texts pair up by position.
            Assert.Equal(new[] { "Juzgado Primero de lo Civil del Primer Distrito", "Expediente 125/2026", "PEDRO GÓMEZ RUIZ (ACTOR),JUAN LARA PÉREZ (TERCERO)",
                "INMOBILIARIA LAS PALMAS (DEMANDADO)", "02/12/2026", "Probatoria", "Se admiten las pruebas documentales y testimoniales ofrecidas por las partes." },
                new[] { "Dependencia", "Expediente", "Promovente", "Demandado", "FAcuerdo", "EtapaProcesal", "Sintesis" }.Select(n => telefono.Control<Label>(n).Text));
            telefono.Atras();

            // Cleared so ShownFiles holds only this download. Latin1 maps each byte to one
            // character, so the binary PDF can be searched as text.
            CrossXamarinFormsSaveOpenPDFPackage.Current.ClearShown();
            telefono.Pulsar(telefono.Boton("Descargar"));
            var pdf = Encoding.Latin1.GetString(File.ReadAllBytes(CrossXamarinFormsSaveOpenPDFPackage.Current.ShownFiles.Single()));
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("Acuerdo: Se admiten pruebas", pdf);

            telefono.Pulsar(telefono.Boton("Ver video"));
            Assert.IsType<PlayVideoPage>(telefono.Pagina);
            Assert.Equal("(Audiencia) Audiencia preliminar", telefono.Control<Label>("titulo").Text);

            // A failed download tells so and opens no empty document.
            telefono.Atras();
            // Stopping the server makes this download fail, and the single entry in ShownFiles is
            // still the earlier file.
            movil.Servidor.Dispose();
            telefono.Pulsar(telefono.Boton("Descargar"));
            Assert.Equal("Error:", telefono.UltimoDialogo.Titulo);
            Assert.Single(CrossXamarinFormsSaveOpenPDFPackage.Current.ShownFiles);
        }

        [Fact]
        public void LasNotificacionesSeFiltranYAlLeerseQuedanNotificadas()
        {
            var telefono = Entrar(movil.Nuevo(), Correo, Clave);
            telefono.Ir("//tribunale/notificaciones");
            // Avisos presses each filter in turn; the four filings split into two pending and two
            // notified.
            Assert.Equal(new[] { "125/2026", "301/2026", "87/2025", "14/2026" }, Avisos(telefono, "Todas"));
            Assert.Equal(new[] { "125/2026", "301/2026" }, Avisos(telefono, "Pendientes"));
            Assert.Equal(new[] { "87/2025", "14/2026" }, Avisos(telefono, "Notificadas"));

            telefono.Pulsar("Pendientes");
            // Opening a pending notice marks it notified today, which the F. Notificado line shows
            // as today's date.
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.IsType<DetailNotificacionPage>(telefono.Pagina);
            Assert.Contains("Dependencia:\nJuzgado Primero Civil\nF. Acuerdo:\n2026-12-10\nF. Notificado:\n" + DateTime.Today.ToString("yyyy-MM-dd")
                + "\nNombre:\nMariana Castro Fuentes\nArchivos relacionados\n-\ncedula_9001.pdf\n-\nacuerdo_pruebas_125_2026.pdf", telefono.Pantalla());
            CrossXamarinFormsSaveOpenPDFPackage.Current.ClearShown();
            // Tapping file row 0 opens the first file and the second download icon opens the
            // second; they are shown in that order.
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            telefono.Pulsar(telefono.Controles<ImageButton>(b => b.Source.ToString().Contains("iconDownload"))[1]);
            var pdfs = CrossXamarinFormsSaveOpenPDFPackage.Current.ShownFiles.Select(archivo => Encoding.Latin1.GetString(File.ReadAllBytes(archivo))).ToArray();
            Assert.Equal(2, pdfs.Length);
            Assert.Contains("cedula_9001.pdf", pdfs[0]);
            Assert.Contains("acuerdo_pruebas_125_2026.pdf", pdfs[1]);

            telefono.Atras();
            // Once read, 125/2026 moves from Pendientes to the front of Notificadas.
            Assert.Equal(new[] { "301/2026" }, Avisos(telefono, "Pendientes"));
            Assert.Equal(new[] { "125/2026", "87/2025", "14/2026" }, Avisos(telefono, "Notificadas"));
            // Index 2 of the Notificadas list is 14/2026, a notice from another court with no
            // related files.
            telefono.Pulsar(telefono.Controles<Button>(b => b.Text == "Ver notificación")[2]);
            Assert.Contains("Juzgado Segundo Civil", telefono.Pantalla());
            Assert.Empty(telefono.Controles<ViewCell>());
            Assert.DoesNotContain("Archivos relacionados", telefono.Pantalla());
        }

        [Fact]
        public void UnCorreoConSignoMasVeSusJuzgadosYSusNotificaciones()
        {
            // An account whose address contains a plus sign sees one Civil court and one notice,
            // whose PDF opens by tapping the file row.
            var telefono = Entrar(movil.Nuevo(), "despacho+civil@correo.example", "Despacho2026");
            telefono.Elegir(telefono.Control<Picker>("claveMateria"), "Civil");
            Assert.Equal(new[] { "Juzgado Segundo Civil" }, telefono.Control<Picker>("claveJuzgado").Items);

            telefono.Ir("//tribunale/notificaciones");
            Assert.Equal(new[] { "14/2026" }, Avisos(telefono, "Todas"));
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.Contains("Dependencia:\nJuzgado Segundo Civil", telefono.Pantalla());
            CrossXamarinFormsSaveOpenPDFPackage.Current.ClearShown();
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.Contains("auto_ejecucion_14_2026.pdf", Encoding.Latin1.GetString(File.ReadAllBytes(CrossXamarinFormsSaveOpenPDFPackage.Current.ShownFiles.Single())));
        }

        [Fact]
        public void SalirDesdeCadaPaginaDelTribunalVuelveAlLoginAunTrasReiniciar()
        {
            var telefono = movil.Nuevo();
            // Each path leads from the filings page to one tribunal page. The empty path stays on
            // the filings page itself, and the last path opens the fourth notice.
            var caminos = new Action[]
            {
                () => { },
                () => Consultar(telefono, "Juzgado Primero Civil"),
                () => { Consultar(telefono, "Juzgado Primero Civil"); telefono.TocarFila(telefono.Controles<ListView>().Single(), 0); },
                () => { Consultar(telefono, "Juzgado Primero Civil"); telefono.TocarFila(telefono.Controles<ListView>().Single(), 0); telefono.Pulsar(telefono.Boton("Ver detalle")); },
                () => { Consultar(telefono, "Juzgado Primero Civil"); telefono.TocarFila(telefono.Controles<ListView>().Single(), 0); telefono.Pulsar(telefono.Boton("Ver video")); },
                () => telefono.Ir("//tribunale/notificaciones"),
                () => { telefono.Ir("//tribunale/notificaciones"); telefono.TocarFila(telefono.Controles<ListView>().Single(), 3); },
            };
            var paginas = new List<Type>();
            foreach (var camino in caminos)
            {
                // Each round signs in again, follows its path, records the page reached, signs out
                // and restarts. IsLoggedIn must then read false, and reading it by index needs the
                // key to exist.
                Entrar(telefono, Correo, Clave);
                camino();
                paginas.Add(telefono.Pagina.GetType());
                Salir(telefono);
                Assert.IsType<LoginPage>(telefono.Pagina);
                telefono.Arrancar<App>();
                Assert.Equal(false, telefono.Hilo.Invocar(() => telefono.App.Properties["IsLoggedIn"]));
            }
            Assert.Equal(new[] { typeof(ExpedienteElectronicoPage), typeof(ListExpedienteElectronicoPage), typeof(DetailExpedienteElectronicoPage), typeof(DetailActuacionPage),
                typeof(PlayVideoPage), typeof(NotificacionesElectronicasPage), typeof(DetailNotificacionPage) }, paginas);

            // The services button then leads to the login page, not to the filings page.
            telefono.Pulsar(telefono.Control<Button>("btnServicios"));
            Assert.IsType<LoginPage>(telefono.Pagina);
        }

        [Fact]
        public void EntrarDeNuevoEmpiezaAmbasPestanasEnSuPrimeraPagina()
        {
            var telefono = Entrar(movil.Nuevo(), Correo, Clave);
            // One search on the filings tab and one opened notice on the other tab, both before
            // signing out.
            Consultar(telefono, "Juzgado Primero Civil");
            telefono.Ir("//tribunale/notificaciones");
            telefono.TocarFila(telefono.Controles<ListView>().Single(), 0);
            Assert.IsType<DetailNotificacionPage>(telefono.Pagina);
            Salir(telefono);

            // Signing in as another account must start the notices tab at its list, not at the
            // earlier detail.
            Entrar(telefono, "sin.juzgado@correo.example", "Consulta2026");
            telefono.Ir("//tribunale/notificaciones");
            Assert.IsType<NotificacionesElectronicasPage>(telefono.Pagina);
        }

        [Fact]
        public void EnIOSElInicioMuestraLaNotificacionPush()
        {
            // The runtime platform is switched to iOS for this test and put back to Android in
            // finally, since the phone fixture is shared with the other tests.
            movil.Telefono.Plataforma.RuntimePlatform = Device.iOS;
            try
            {
                var telefono = movil.Nuevo();
                // A push with a myData entry shows a dialog titled Notification with that data.
                // One without it adds no dialog, so exactly one remains.
                telefono.EnUI(() => CrossFirebasePushNotification.Current.DeliverNotification(new Dictionary<string, object> { ["myData"] = "Audiencia el lunes" }));
                Assert.Equal(("Notification", "Data: Audiencia el lunes"), (telefono.UltimoDialogo.Titulo, telefono.UltimoDialogo.Mensaje));
                telefono.EnUI(() => CrossFirebasePushNotification.Current.DeliverNotification(new Dictionary<string, object> { ["body"] = "Sin datos" }));
                Assert.Single(telefono.Dialogos);
            }
            finally
            {
                movil.Telefono.Plataforma.RuntimePlatform = Device.Android;
            }
        }

        [Fact]
        public void ElTemporizadorCorreUnaVezEnLaInterfazYSePuedeDetener()
        {
            var hilo = movil.Telefono.Hilo;
            var veces = new List<bool>();
            // The callback records whether it ran on the fixture's UI thread. 600 ms covers four
            // 150 ms intervals, so a repeating timer would add more than one entry.
            var temporizador = new Temporizador(TimeSpan.FromMilliseconds(150), () => veces.Add(hilo.EnHilo));

            hilo.Invocar(temporizador.Start);
            Thread.Sleep(600);
            Assert.Equal(new[] { true }, veces);

            // Stopping right after starting must cancel the pending run, so the count stays at
            // one; a later Start runs once more.
            hilo.Invocar(() => { temporizador.Start(); temporizador.Stop(); });
            Thread.Sleep(600);
            Assert.Single(veces);

            hilo.Invocar(temporizador.Start);
            Thread.Sleep(600);
            Assert.Equal(2, veces.Count);
        }

        static Telefono Entrar(Telefono telefono, string correo, string clave)
        {
            // Starting from the home route lets Entrar follow a sign-out or any other page, and it
            // fails the test unless the filings page opens.
            telefono.Ir("//home");
            telefono.Pulsar(telefono.Control<Button>("btnServicios"));
            telefono.Escribir(telefono.Control<Entry>("user"), correo);
            telefono.Escribir(telefono.Control<Entry>("password"), clave);
            telefono.Pulsar(telefono.Control<Button>("login"));
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);
            return telefono;
        }

        /// <summary>The sign-out button of the page's title bar.</summary>
        static void Salir(Telefono telefono) =>
            telefono.Pulsar(telefono.Hilo.Invocar(() => Pantalla.Visibles(Shell.GetTitleView(telefono.Pagina)).OfType<ImageButton>().Single()));

        static void Consultar(Telefono telefono, string juzgado, string numero = null, string anio = null)
        {
            // The Civil subject is always chosen here. Number and year default to null, and such
            // searches still list filings, as the callers that then tap row 0 show.
            telefono.Elegir(telefono.Control<Picker>("claveMateria"), "Civil");
            telefono.Elegir(telefono.Control<Picker>("claveJuzgado"), juzgado);
            telefono.Escribir(telefono.Control<Entry>("noGestion"), numero);
            telefono.Escribir(telefono.Control<Entry>("anioGestion"), anio);
            telefono.Pulsar("Consultar");
        }

        /// <summary>The proceedings (idArchivo) whose row shows that button.</summary>
        static string[] Filas(Telefono telefono, string boton) =>
            telefono.Controles<Button>(b => b.Text == boton).Select(b => telefono.Hilo.Invocar(() => ((Models.dataRestActuaciones)b.BindingContext).idArchivo)).ToArray();

        /// <summary>The filings of the notices listed after pressing that filter, which is then disabled.</summary>
        static string[] Avisos(Telefono telefono, string filtro)
        {
            // The pressed filter becomes the active one and is disabled. Filing numbers are taken
            // as the labels containing "/20", such as "125/2026".
            telefono.Pulsar(filtro);
            Assert.False(telefono.Boton(filtro).IsEnabled);
            return telefono.Controles<Label>(l => l.Text != null && l.Text.Contains("/20")).Select(l => l.Text).ToArray();
        }
    }
}
