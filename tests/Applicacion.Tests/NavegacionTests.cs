/*
 * Checks navigation on a fresh app. Each home-screen button and each tappable image must lead to
 * its Shell route, and the in-page back button must return from a detail page to the page it was
 * opened from. Every tap starts again from "//home", so each route is checked on its own and does
 * not depend on where the previous tap led.
 */
using System;
using System.Linq;
using Applicacion.Views;
using Xamarin.Forms;
using Xunit;

namespace Applicacion.Tests
{
    [Collection("app")]
    public class NavegacionTests
    {
        readonly Movil movil;

        public NavegacionTests(Movil movil)
        {
            this.movil = movil;
        }

        [Fact]
        public void CadaTarjetaDelInicioLlevaASuSeccion()
        {
            var telefono = movil.Nuevo();
            // Pairs of button name and the Shell route its tap must reach, for all seven home
            // cards.
            var botones = new[] { ("btnServicios", "login"), ("btnAgora", "agora"), ("btnSiafapp", "siaf"), ("btnCitas", "citas"),
                ("btnComunicados", "noticias"), ("btnDependencias", "adscripciones"), ("btnPersonal", "personal") };
            foreach (var (boton, ruta) in botones)
            {
                telefono.Ir("//home");
                telefono.Pulsar(telefono.Control<Button>(boton));
                Assert.Equal(ruta, telefono.Hilo.Invocar(() => telefono.Shell.CurrentItem.Route));
            }

            telefono.Ir("//home");
            // The images are gathered once, on the home page. Select is lazy, so the taps happen
            // only when ToArray runs at 685, each one after going back home.
            var rutas = telefono.Controles<Image>(i => i.GestureRecognizers.Count > 0).Select(imagen =>
            {
                telefono.Ir("//home");
                telefono.Tocar(imagen);
                return telefono.Hilo.Invocar(() => telefono.Shell.CurrentItem.Route);
            });
            // Only five images have a gesture recognizer, so the Dependencias and Personal cards
            // are reached only through their buttons.
            Assert.Equal(new[] { "login", "agora", "siaf", "citas", "noticias" }, rutas.ToArray());
        }

        [Fact]
        public void AtrasVuelveALaPaginaDeAbajo()
        {
            var telefono = movil.Nuevo();
            telefono.Ir("//agora");
            telefono.Elegir(telefono.Control<Picker>("tipoDependencia"), "Juzgados de Primera Instancia");
            telefono.Elegir(telefono.Control<Picker>("claveJuzgado"), "Juzgado Primero Civil");
            // Search and login use the server's sample data. Each one opens a detail page on top,
            // which the back button then closes.
            telefono.Fecha(telefono.Control<DatePicker>("fechaConsulta"), new DateTime(2026, 12, 1));
            telefono.Pulsar("Buscar");
            Assert.IsType<DetailAgoraPage>(telefono.Pagina);
            telefono.Pulsar(Regresar(telefono));
            Assert.IsType<AgoraPage>(telefono.Pagina);

            telefono.Ir("//login");
            telefono.Escribir(telefono.Control<Entry>("user"), "litigante@correo.example");
            telefono.Escribir(telefono.Control<Entry>("password"), "Tribunal2026");
            telefono.Pulsar(telefono.Control<Button>("login"));
            telefono.Elegir(telefono.Control<Picker>("claveMateria"), "Civil");
            telefono.Elegir(telefono.Control<Picker>("claveJuzgado"), "Juzgado Primero Civil");
            telefono.Pulsar("Consultar");
            Assert.IsType<ListExpedienteElectronicoPage>(telefono.Pagina);
            telefono.Pulsar(Regresar(telefono));
            Assert.IsType<ExpedienteElectronicoPage>(telefono.Pagina);
        }

        /// <summary>
        /// Finds the back button by its image source. Single throws if the page has none or more
        /// than one.
        /// </summary>
        static ImageButton Regresar(Host.Telefono telefono) =>
            telefono.Controles<ImageButton>(b => b.Source.ToString().Contains("iconBack")).Single();
    }
}
