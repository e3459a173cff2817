/*
 * Starts a fresh app through the shared Movil fixture. It checks that the Shell opens on the
 * "home" route, showing a HomePage whose BindingContext, read inside Hilo.Invocar, is a
 * HomeViewModel.
 */
using Applicacion.ViewModels;
using Applicacion.Views;
using Xunit;

namespace Applicacion.Tests
{
    [Collection("app")]
    public class InicioTests
    {
        readonly Movil movil;

        public InicioTests(Movil movil)
        {
            this.movil = movil;
        }

        [Fact]
        public void ArrancaEnElInicioConSuViewModel()
        {
            var telefono = movil.Nuevo();

            Assert.Equal("home", telefono.Hilo.Invocar(() => telefono.Shell.CurrentItem.Route));
            var pagina = Assert.IsType<HomePage>(telefono.Pagina);
            Assert.IsType<HomeViewModel>(telefono.Hilo.Invocar(() => pagina.BindingContext));
        }
    }
}
