/*
 * Exercises the SIAF balance lookup: choosing a fund, typing or scanning a key, showing balances,
 * downloading the account statement and signing out. The helpers Sede and Consultar bring any
 * phone to the fund picker or straight through a lookup, and most tests continue from there.
 * Outcomes are read from pages, dialogs, the stored preferences storeCodeBarSiaf and
 * storeFondoAux, the browser openings, and the push tokens the server holds per key.
 */
using System.Linq;
using Applicacion.Views;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Applicacion.Tests
{
    [Collection("app")]
    public class SiafTests
    {
        /// <summary>
        /// The two fund names as the fund picker lists them, Centro first.
        /// </summary>
        const string Centro = "Fondo Auxiliar Sede Centro", Norte = "Fondo Auxiliar Sede Norte";
        /// <summary>
        /// Lookup keys of seventeen digits. Titular opens Centro balances whose statement downloads
        /// directly, DosBeneficiarios a Centro statement that asks which of two beneficiaries to
        /// use, and UnBeneficiario a Norte account with a single beneficiary.
        /// </summary>
        const string Titular = "10012026001200015", DosBeneficiarios = "10012026004500027", UnBeneficiario = "20022025009800031";
        readonly Movil movil;

        public SiafTests(Movil movil)
        {
            this.movil = movil;
        }

        /// <summary>From the home screen's SIAF card: chooses the fund.</summary>
        static Host.Telefono Sede(Host.Telefono telefono, string sede)
        {
            // Starting from the home route lets the helper work from any page, including right
            // after a restart.
            telefono.Ir("//home");
            telefono.Pulsar(telefono.Control<Button>("btnSiafapp"));
            telefono.Elegir(telefono.Control<Picker>("fondoAux"), sede);
            return telefono;
        }

        /// <summary>Chooses the fund and searches the key.</summary>
        static Host.Telefono Consultar(Host.Telefono telefono, string sede, string clave)
        {
            // Buscar submits the key from the search bar, so the lookup runs right after the fund
            // is chosen.
            Sede(telefono, sede).Buscar(telefono.Control<SearchBar>("txtCodigoSiaf"), clave);
            return telefono;
        }

        /// <summary>
        /// Only the path of each opened address is kept, so the checks do not depend on the
        /// server's host.
        /// </summary>
        static string[] Abiertas() => Browser.Opened.Select(abierta => abierta.Uri.AbsolutePath).ToArray();

        [Fact]
        public void LaClaveDeLaSedeAbreSusSaldosYSeRecuerdaConSuSede()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnSiafapp"));
            Assert.Equal(new[] { Centro, Norte }, telefono.Control<Picker>("fondoAux").Items);

            Consultar(telefono, Norte, UnBeneficiario);
            Assert.IsType<DetailSiafPage>(telefono.Pagina);
            // A successful lookup stores the key and the chosen fund's value, here "2" for Norte.
            Assert.Equal((UnBeneficiario, "2"), (Preferences.Get("storeCodeBarSiaf", ""), Preferences.Get("storeFondoAux", "")));

            // After a restart the stored key makes the SIAF button skip the picker and reopen the
            // balances.
            telefono.Arrancar<App>();
            telefono.Pulsar(telefono.Control<Button>("btnSiafapp"));
            Assert.IsType<DetailSiafPage>(telefono.Pagina);
            Assert.Contains("Javier Soto Lara", telefono.Pantalla());

            // A single beneficiary's statement opens without asking.
            Browser.Opened.Clear();
            telefono.Pulsar("Descargar Estado de Cuenta");
            Assert.Empty(telefono.Dialogos);
            Assert.Equal(new[] { "/archivos/edocuenta/2-200220250098-B3001.pdf" }, Abiertas());
        }

        [Fact]
        public void UnaClaveNoValidaAvisaYNoSeRecuerda()
        {
            var telefono = Sede(movil.Nuevo(), Centro);
            // An empty search and an empty Consultar press each give the same invalid-code dialog.
            // A key one digit short of Titular is rejected with its text. Titular under the Norte
            // fund is not found.
            telefono.Buscar(telefono.Control<SearchBar>("txtCodigoSiaf"), "");
            telefono.Pulsar("Consultar");
            telefono.Buscar(telefono.Control<SearchBar>("txtCodigoSiaf"), "1001202600120001");
            telefono.Elegir(telefono.Control<Picker>("fondoAux"), Norte);
            telefono.Buscar(telefono.Control<SearchBar>("txtCodigoSiaf"), Titular);

            // Dialogs are compared in order, so an extra or missing message fails the test.
            Assert.Equal(new[] { "Digite un código válido ", "Digite un código válido ", "Código inválido: 1001202600120001",
                "No se encontró información con los datos proporcionados, favor de verificar." },
                telefono.Dialogos.Select(d => d.Mensaje));
            Assert.IsType<SiafPage>(telefono.Pagina);
            // None of the failed lookups stores a key.
            Assert.Equal("", Preferences.Get("storeCodeBarSiaf", ""));
        }

        [Fact]
        public void ElEscanerLeeLaClaveYLaConsulta()
        {
            var telefono = Sede(movil.Nuevo(), Norte);
            // Permissions are reset and answered Denied, so the camera request fails. The app
            // shows the denial dialog and does not open the scanner.
            CrossPermissions.Current.Reset();
            CrossPermissions.Current.Answer = PermissionStatus.Denied;
            telefono.Pulsar("Escaner");
            Assert.Equal("Permiso denegado", telefono.UltimoDialogo.Titulo);
            Assert.IsType<SiafPage>(telefono.Pagina);

            // After a second reset without a denial answer, the scanner opens inside a
            // NavigationPage and asks for 1920x1080.
            CrossPermissions.Current.Reset();
            telefono.Pulsar("Escaner");
            var escaner = (ZXingScannerPage)((NavigationPage)telefono.Pagina).CurrentPage;
            Assert.Equal("1920x1080", escaner.SelectedResolution?.ToString());
            // The "Cerrar" toolbar item dismisses the scanner and returns to the fund page.
            telefono.Herramienta("Cerrar");
            Assert.IsType<SiafPage>(telefono.Pagina);

            telefono.Pulsar("Escaner");
            escaner = (ZXingScannerPage)((NavigationPage)telefono.Pagina).CurrentPage;
            // A CODE_39 image of the key, 600 by 120 pixels, is rendered with ZXing and fed to the
            // scanner as a camera frame. Reading it runs the lookup and stores key and fund just
            // as a typed search does.
            var codigo = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_39, Options = new ZXing.Common.EncodingOptions { Width = 600, Height = 120 } }
                .Write(UnBeneficiario);
            telefono.EnUI(() => escaner.FeedFrame(codigo.Pixels, codigo.Width, codigo.Height));
            Assert.IsType<DetailSiafPage>(telefono.Pagina);
            Assert.Equal((UnBeneficiario, "2"), (Preferences.Get("storeCodeBarSiaf", ""), Preferences.Get("storeFondoAux", "")));
        }

        [Fact]
        public void LosSaldosDelTitularYSuEstadoDeCuenta()
        {
            var telefono = Consultar(movil.Nuevo(), Centro, Titular);
            Browser.Opened.Clear();

            var pantalla = telefono.Pantalla();
            foreach (var dato in new[] { "Pedro Gómez Ruiz", "Consignación", "125/2026", "Juzgado Primero Civil", "Consignación de rentas", "18500.00", "Gastos de ejecución", "1200.00" })
                Assert.Contains(dato, pantalla);
            // Two cells, matching the two concepts and amounts checked above.
            Assert.Equal(2, telefono.Controles<ViewCell>().Count);

            telefono.Pulsar("Descargar Estado de Cuenta");
            Assert.Equal(new[] { "/archivos/edocuenta/1-100120260012-C1001.pdf" }, Abiertas());
        }

        [Fact]
        public void SinServidorLaConsultaYElEstadoDeCuentaAvisanYDejanDeCargar()
        {
            var telefono = Consultar(movil.Nuevo(), Centro, Titular);
            // Disposing the server makes the statement request fail. An "Error: " dialog appears
            // and no activity indicator is left running.
            movil.Servidor.Dispose();
            telefono.Pulsar("Descargar Estado de Cuenta");
            Assert.Equal("Error: ", telefono.UltimoDialogo.Titulo);
            Assert.Empty(telefono.Controles<ActivityIndicator>());

            // Offline, the press shows the reload screen instead. The network comes back before
            // the reload, and old dialogs are cleared so the next check sees only the reload's
            // result.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            telefono.Pulsar("Descargar Estado de Cuenta");
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            telefono.Dialogos.Clear();
            // The reload still hits the stopped server and must end the same way as the direct
            // failure.
            telefono.Pulsar(telefono.Controles<ImageButton>(b => b.Source.ToString().Contains("iconReload")).Single());
            Assert.Equal("Error: ", telefono.UltimoDialogo.Titulo);
            Assert.Empty(telefono.Controles<ActivityIndicator>());
        }

        [Fact]
        public void ElEstadoDeCuentaEsDelBeneficiarioElegido()
        {
            var telefono = Consultar(movil.Nuevo(), Centro, DosBeneficiarios);
            Browser.Opened.Clear();

            // Each queued answer is taken by the action sheet that the next press opens, so it is
            // queued first. The first press picks one beneficiary and the second cancels.
            telefono.Respuestas.Enqueue("Sofía Peña Medina");
            telefono.Pulsar("Descargar Estado de Cuenta");
            telefono.Respuestas.Enqueue("Cancelar");
            telefono.Pulsar("Descargar Estado de Cuenta");

            // The sheet lists both beneficiaries, the cancel option and a null entry. Cancelling
            // opens nothing, so only the first press's statement is opened.
            Assert.Equal(new[] { "Karla Medina Solís", "Sofía Peña Medina", "Cancelar", null }, telefono.UltimoDialogo.Botones);
            Assert.Equal(new[] { "/archivos/edocuenta/1-100120260045-B2002.pdf" }, Abiertas());
        }

        [Fact]
        public void ElTokenDelPushViajaConLaConsulta()
        {
            var telefono = movil.Nuevo();
            // The push token is delivered before the lookup, and the server then holds it for that
            // key.
            CrossFirebasePushNotification.Current.DeliverToken("token-del-telefono");

            Consultar(telefono, Centro, Titular);

            Assert.Equal(new[] { "token-del-telefono" }, movil.Servidor.TokensSiaf("1", Titular));
        }

        [Fact]
        public void SalirOlvidaLaClaveYElTokenAunSinRed()
        {
            var telefono = movil.Nuevo();
            CrossFirebasePushNotification.Current.DeliverToken("token-del-telefono");
            Consultar(telefono, Centro, Titular);
            // The sign-out icon of the balances page; this same control is pressed again later
            // after a new lookup.
            var salir = telefono.Controles<ImageButton>(b => b.Source.ToString().Contains("iconLogout")).Single();

            // Signing out removes the token from the server, returns to the fund page and stores
            // an empty key. The "?" default tells an empty stored value apart from a missing one.
            telefono.Pulsar(salir);
            Assert.Empty(movil.Servidor.TokensSiaf("1", Titular));
            Assert.IsType<SiafPage>(telefono.Pagina);
            Assert.Equal("", Preferences.Get("storeCodeBarSiaf", "?"));

            Consultar(telefono, Centro, Titular);
            // Offline, sign-out still returns to the fund page and clears the stored key.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            telefono.Pulsar(salir);
            Assert.IsType<SiafPage>(telefono.Pagina);
            Assert.Equal("", Preferences.Get("storeCodeBarSiaf", "?"));
        }
    }
}
