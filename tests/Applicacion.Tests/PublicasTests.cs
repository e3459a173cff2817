/*
 * Drives the app's public sections through a fresh simulated phone from the shared Movil fixture:
 * press releases, the court directory with its map and visit logging, the staff search, the daily
 * agreements (Agora), and the directory's offline reload. Each test presses a home button, then
 * reads controls, dialogs and the server's recorded requests and visits. The small helpers turn
 * the visible buttons into the ids they carry, so list contents are compared in display order.
 */
using System;
using System.Linq;
using Applicacion.Models;
using Applicacion.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Mapa = Xamarin.Forms.Maps.Map;

namespace Applicacion.Tests
{
    /// <summary>
    /// The shared "app" xUnit collection keeps these tests from running in parallel with the other
    /// classes in it. This matters because they change global state such as network access and the
    /// recorded map and browser openings.
    /// </summary>
    [Collection("app")]
    public class PublicasTests
    {
        /// <summary>
        /// Fixture handed in by xUnit; it gives out phones with Nuevo() and exposes the server
        /// whose requests and visits the tests count.
        /// </summary>
        readonly Movil movil;

        public PublicasTests(Movil movil)
        {
            this.movil = movil;
        }

        /// <summary>
        /// Ids of the listed notes in display order, taken from the CommandParameter of each "Leer
        /// nota" button; an empty list gives an empty array.
        /// </summary>
        static string[] Noticias(Host.Telefono telefono) =>
            telefono.Controles<Button>(b => b.Text == "Leer nota").Select(b => b.CommandParameter.ToString()).ToArray();

        /// <summary>
        /// Ids of the listed dependencies in display order. Each "Cómo llegar" button carries its
        /// whole dataRestDependencias record, which the cast relies on.
        /// </summary>
        static string[] Dependencias(Host.Telefono telefono) =>
            telefono.Controles<Button>(b => b.Text == "Cómo llegar").Select(b => ((dataRestDependencias)b.CommandParameter).id).ToArray();

        static string Texto(Host.Telefono telefono, string nombre) => telefono.Control<Label>(nombre).Text;

        [Fact]
        public void ComunicadosListaBuscaYAbreLaNota()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnComunicados"));
            // The unfiltered list holds ten notes, newest id first: 12 down to 3.
            Assert.Equal(new[] { "12", "11", "10", "9", "8", "7", "6", "5", "4", "3" }, Noticias(telefono));

            var palabra = telefono.Control<SearchBar>("palabraNoticia");
            // The query is written without the accent of "línea" and still matches only note 6,
            // whose title is checked further down.
            telefono.Buscar(palabra, "citas linea");
            Assert.Equal(new[] { "6" }, Noticias(telefono));
            // Clearing the text without a search brings back all ten notes.
            telefono.Escribir(palabra, "");
            Assert.Equal(10, Noticias(telefono).Length);
            // A query with no match shows a dialog and empties the list instead of keeping the old
            // rows.
            telefono.Buscar(palabra, "zzz");
            Assert.StartsWith("No se encontró información", telefono.UltimoDialogo.Mensaje);
            Assert.Empty(Noticias(telefono));
            // Cleared again so note 6's button is present for the next step.
            telefono.Escribir(palabra, "");

            telefono.Pulsar(telefono.Controles<Button>(b => b.Text == "Leer nota" && b.CommandParameter.ToString() == "6").Single());
            Assert.IsType<DetailPressReleasesPage>(telefono.Pagina);
            // The Shell route is read through Hilo.Invocar, like the other app state here, and
            // must end with the detail page's route.
            Assert.EndsWith("/DetailPressReleasesPage", telefono.Hilo.Invocar(() => telefono.Shell.CurrentState.Location.ToString()));
            var pantalla = telefono.Pantalla();
            Assert.Contains("Citas en línea para trámites", pantalla);
            Assert.Contains("2026-10-08", pantalla);
            Assert.Contains("El sistema de citas permite elegir juzgado", pantalla);
            // Only the note's picture uses a UriImageSource, so Single picks it.
            var imagen = telefono.Controles<Image>().Single(i => i.Source is UriImageSource);
            Assert.EndsWith("/archivos/img/noticia-06.png", ((UriImageSource)imagen.Source).Uri.ToString());

            telefono.Atras();
            // Tapping a note's title label opens the same detail page as its button.
            telefono.Tocar(telefono.Controles<Label>(l => l.Text == "Jornada de mediación familiar").Single());
            Assert.IsType<DetailPressReleasesPage>(telefono.Pagina);
            Assert.Contains("El Centro de Mediación atenderá sin cita", telefono.Pantalla());
        }

        [Fact]
        public void DependenciasMuestraLaUbicacionYRegistraLasVisitas()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnDependencias"));
            // Seven dependencies unfiltered; the filter "centro" keeps five of them, in the same
            // order.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Dependencias(telefono));
            telefono.Buscar(telefono.Control<SearchBar>("filtroDependencia"), "centro");
            Assert.Equal(new[] { "1", "2", "4", "5", "7" }, Dependencias(telefono));

            // Cleared so the Single() after the pin click sees only that opening.
            Xamarin.Essentials.Map.Opened.Clear();
            // Row 1 of the filtered list is dependency 2, which the visit checked below names as
            // its id.
            telefono.TocarFila(telefono.Control<ListView>("ListAdscripcionesEncontradas"), 1);
            Assert.IsType<DetailCourtDirectoryPage>(telefono.Pagina);
            Assert.Equal("Juzgado Primero Civil", Texto(telefono, "etiquetaCargando"));
            Assert.Equal("Calle Reforma 25, Col. Centro", Texto(telefono, "etiquetaDireccion"));
            Assert.Equal("555 100 2001", Texto(telefono, "etiquetaTelefonosJuzgado"));
            var pin = telefono.Hilo.Invocar(() => telefono.Control<Mapa>("mapa").Pins.Single());
            Assert.Equal((19.434120, -99.140550), (pin.Position.Latitude, pin.Position.Longitude));
            // Opening the detail logs a visit with section 5, action 10 and the dependency's id.
            var visita = movil.Servidor.Visitas.Last();
            Assert.Equal(("5", "10", "2"), ((string)visita["dataVisita"]["seccion_id"], (string)visita["dataVisita"]["accion_seccion_id"], (string)visita["id"]));

            // The info-window click runs on the UI thread and must open the maps app at the pin's
            // position in driving mode.
            telefono.EnUI(() => pin.SendInfoWindowClick());
            var (lugar, opciones) = Xamarin.Essentials.Map.Opened.Single();
            Assert.Equal((19.434120, -99.140550, NavigationMode.Driving), (lugar.Latitude, lugar.Longitude, opciones.NavigationMode));

            // Going back must send exactly one request: the visit for the list view, carrying
            // section 5, action 5 and the active filter. The list keeps the filter's five rows.
            int peticiones = movil.Servidor.Peticiones;
            telefono.Atras();
            Assert.IsType<CourtDirectoryPage>(telefono.Pagina);
            Assert.Equal(peticiones + 1, movil.Servidor.Peticiones);
            visita = movil.Servidor.Visitas.Last();
            Assert.Equal(("5", "5", "centro"), ((string)visita["dataVisita"]["seccion_id"], (string)visita["dataVisita"]["accion_seccion_id"], (string)visita["filtro"]));
            Assert.Equal(new[] { "1", "2", "4", "5", "7" }, Dependencias(telefono));

            // The last button is dependency 7, which has no location, so the map stays hidden and
            // a dialog says so.
            telefono.Pulsar(telefono.Controles<Button>(b => b.Text == "Cómo llegar").Last());
            Assert.IsType<DetailCourtDirectoryPage>(telefono.Pagina);
            Assert.False(telefono.Hilo.Invocar(() => telefono.Control<Mapa>("mapa").IsVisible));
            Assert.Equal("¡No se encontró la ubicación!", telefono.UltimoDialogo.Mensaje);
        }

        [Fact]
        public void PersonalBuscaPorNombreYPorPuesto()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnPersonal"));
            var adscripcion = telefono.Control<Picker>("adscripcionBusqueda");
            var tipo = telefono.Control<Picker>("tipoBusqueda");
            // The staff search offers eight adscriptions and two search types, Nombre and Puesto.
            Assert.Equal(new[] { "Poder Judicial", "Presidencia del Tribunal", "Juzgado Primero Civil", "Juzgado Segundo Familiar", "Primera Sala Civil",
                "Oficialía de Partes Común", "Fondo Auxiliar", "Centro de Convivencia Familiar" }, telefono.Hilo.Invocar(() => adscripcion.Items.ToArray()));
            Assert.Equal(new[] { "Nombre", "Puesto" }, telefono.Hilo.Invocar(() => tipo.Items.ToArray()));

            // A name search for "ruiz" lists three people, whose names are the only bold labels on
            // the results page.
            telefono.Escribir(telefono.Control<Entry>("filtroPersonal"), "ruiz");
            telefono.Pulsar("Buscar");
            Assert.IsType<ListStaffDirectoryPage>(telefono.Pagina);
            Assert.Equal(new[] { "Laura Patricia Méndez Ruiz", "Héctor Manuel Ruiz Campos", "Claudia Ruiz Paredes" },
                telefono.Controles<Label>(l => l.FontAttributes == FontAttributes.Bold).Select(l => l.Text));
            // Tapping row 0 opens the first person's card with phone, mail and curriculum text.
            telefono.TocarFila(telefono.Control<ListView>("ListPersonasEncontradas"), 0);
            Assert.IsType<DetailStaffDirectoryPage>(telefono.Pagina);
            var pantalla = telefono.Pantalla();
            Assert.Contains("555 100 1001", pantalla);
            Assert.Contains("lmendez@tribunal.example", pantalla);
            Assert.Contains("Magistrada desde 2015", pantalla);

            // Two steps back lead from the card to the results, then to the search page. The
            // pickers captured above are still the ones on that page.
            telefono.Atras();
            telefono.Atras();
            Assert.IsType<StaffDirectoryPage>(telefono.Pagina);
            // Searching by position "juez" within one court yields one result with a curriculum
            // button.
            telefono.Elegir(adscripcion, "Juzgado Segundo Familiar");
            telefono.Elegir(tipo, "Puesto");
            telefono.Escribir(telefono.Control<Entry>("filtroPersonal"), "juez");
            telefono.Pulsar("Buscar");
            Assert.Contains("Martha Elena Ríos Aguilar", telefono.Pantalla());
            Assert.Single(telefono.Controles<Button>(b => b.Text == "Ficha curricular"));

            // Only the court changes here; type and text are left as they were. This court has no
            // match, so a dialog appears and no person is listed.
            telefono.Atras();
            telefono.Elegir(adscripcion, "Oficialía de Partes Común");
            telefono.Pulsar("Buscar");
            Assert.Equal("No se encontró personal con los datos proporcionados.", telefono.UltimoDialogo.Mensaje);
            Assert.Empty(telefono.Controles<Button>(b => b.Text == "Ficha curricular"));
        }

        [Fact]
        public void AgoraListaLosAcuerdosDelDia()
        {
            var telefono = movil.Nuevo();
            telefono.Pulsar(telefono.Control<Button>("btnAgora"));
            var tipo = telefono.Control<Picker>("tipoDependencia");
            var juzgado = telefono.Control<Picker>("claveJuzgado");
            // Three dependency types. Until a type and court are chosen, searching only shows a
            // dialog and stays on the page.
            Assert.Equal(new[] { "Juzgados de Primera Instancia", "Salas", "Juzgados Menores" }, telefono.Hilo.Invocar(() => tipo.Items.ToArray()));
            telefono.Pulsar("Buscar");
            Assert.Equal("Selecciona un juzgado", telefono.UltimoDialogo.Mensaje);
            Assert.IsType<AgoraPage>(telefono.Pagina);

            telefono.Elegir(tipo, "Juzgados de Primera Instancia");
            // The first-instance type fills the court picker with three courts.
            Assert.Equal(new[] { "Juzgado Primero Civil", "Juzgado Segundo Familiar", "Juzgado Tercero Mercantil" }, telefono.Hilo.Invocar(() => juzgado.Items.ToArray()));
            telefono.Elegir(juzgado, "Juzgado Primero Civil");
            // The chosen date appears in the heading as dd/MM/yyyy: 1 Dec 2026 gives "Acuerdos del
            // 01/12/2026", with three agreement cells.
            telefono.Fecha(telefono.Control<DatePicker>("fechaConsulta"), new DateTime(2026, 12, 1));
            telefono.Pulsar("Buscar");
            Assert.IsType<DetailAgoraPage>(telefono.Pagina);
            var pantalla = telefono.Pantalla();
            Assert.Contains("Acuerdos del 01/12/2026", pantalla);
            Assert.Equal(3, telefono.Controles<ViewCell>().Count);
            Assert.Contains("Se señala fecha para audiencia de remate.", pantalla);
            Assert.DoesNotContain("SIN REGISTROS ENCONTRADOS", pantalla);

            // Visits are counted before going back so that Skip isolates the ones the return
            // causes. Exactly one is expected, with section 3 and action 3.
            int visitas = movil.Servidor.Visitas.Count;
            telefono.Atras();
            Assert.IsType<AgoraPage>(telefono.Pagina);
            // Both pickers keep their selections after returning.
            Assert.Equal(("Juzgados de Primera Instancia", "Juzgado Primero Civil"), 
                telefono.Hilo.Invocar(() => (tipo.Items[tipo.SelectedIndex], juzgado.Items[juzgado.SelectedIndex])));
            var visita = movil.Servidor.Visitas.Skip(visitas).Single();
            Assert.Equal(("3", "3"), ((string)visita["dataVisita"]["seccion_id"], (string)visita["dataVisita"]["accion_seccion_id"]));

            // For 3 Dec 2026 the list comes back empty, so the placeholder text shows and no cells
            // are drawn.
            telefono.Fecha(telefono.Control<DatePicker>("fechaConsulta"), new DateTime(2026, 12, 3));
            telefono.Pulsar("Buscar");
            Assert.Contains("SIN REGISTROS ENCONTRADOS", telefono.Pantalla());
            Assert.Empty(telefono.Controles<ViewCell>());
        }

        [Fact]
        public void SinRedDependenciasNoPideNadaYReintentarLasCarga()
        {
            var telefono = movil.Nuevo();
            // The network is cut after the phone is created, so only the dependency load meets it.
            // The server's request count must not move while offline.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            int peticiones = movil.Servidor.Peticiones;

            telefono.Pulsar(telefono.Control<Button>("btnDependencias"));
            Assert.Contains("No se tiene una conexión a internet", telefono.Pantalla());
            Assert.Empty(Dependencias(telefono));
            Assert.Equal(peticiones, movil.Servidor.Peticiones);

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // The reload button is found by its icon name; with network back it replaces the
            // notice with all seven dependencies.
            telefono.Pulsar(telefono.Controles<ImageButton>().Single(b => b.Source.ToString().Contains("iconReload")));
            Assert.DoesNotContain("No se tiene una conexión a internet", telefono.Pantalla());
            Assert.Equal(7, Dependencias(telefono).Length);
        }
    }
}
