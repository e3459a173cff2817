/*
 * Covers the app's informational pages: the privacy notice opened in the browser from both the
 * home button and the flyout menu, the About page filled from the server, and its reload once the
 * network returns. Each test takes a fresh phone from the shared Movil fixture.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Applicacion.Tests
{
    [Collection("app")]
    public class ServicioTests
    {
        readonly Movil movil;

        public ServicioTests(Movil movil)
        {
            this.movil = movil;
        }

        [Fact]
        public void ElAvisoDePrivacidadAbreLaDireccionDelServidor()
        {
            var telefono = movil.Nuevo();
            // Cleared so the two recorded openings come only from this test.
            Browser.Opened.Clear();

            telefono.Pulsar("Aviso de Privacidad");
            // The flyout entry must open the same address as the home button, so two equal entries
            // are expected in order.
            telefono.Menu("Aviso de Privacidad");

            Assert.Equal(new[] { "https://tribunal.example/aviso-de-privacidad", "https://tribunal.example/aviso-de-privacidad" },
                Browser.Opened.Select(abierta => abierta.Uri.ToString()));
        }

        [Fact]
        public void AcercaDeMuestraLaDescripcionDelServidor()
        {
            var telefono = movil.Nuevo();

            telefono.Menu("Acerca de ...");

            // The About text comes from the server, so finding this phrase shows the load
            // succeeded.
            Assert.Contains("Aplicación de servicios en línea", telefono.Control<Label>("lblAcercaDe").Text);
        }

        [Fact]
        public void SinRedAcercaDeOfreceReintentar()
        {
            var telefono = movil.Nuevo();
            Connectivity.SetNetworkAccess(NetworkAccess.None);

            // Going straight to the route reaches the page while offline, and its label must not
            // hold the server text yet.
            telefono.Ir("//acerca");
            Assert.Contains("No se tiene una conexión a internet", telefono.Pantalla());
            Assert.DoesNotContain("Aplicación de servicios en línea", telefono.Control<Label>("lblAcercaDe").Text);

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // With network restored, the reload icon loads the description and removes the offline
            // notice.
            telefono.Pulsar(telefono.Controles<ImageButton>().Single(b => b.Source.ToString().Contains("iconReload")));

            Assert.DoesNotContain("No se tiene una conexión a internet", telefono.Pantalla());
            Assert.Contains("Aplicación de servicios en línea", telefono.Control<Label>("lblAcercaDe").Text);
        }
    }
}
