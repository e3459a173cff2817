/*
 * Sets up the app's Shell so that it opens on the home section, registers navigation routes for
 * two pages, and binds the shell to its view model.
 */
using Xamarin.Forms;

using Applicacion.Views;
using Applicacion.ViewModels;

namespace Applicacion
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            CurrentItem = seccionHome;

            //Register Router
            Routing.RegisterRoute(nameof(DetailPressReleasesPage), typeof(DetailPressReleasesPage));
            // Navigating to this page needs the exact literal "listaExpedientes", unlike the route
            // above, which uses the page class name.
            Routing.RegisterRoute("listaExpedientes", typeof(ListExpedienteElectronicoPage));

            BindingContext = new AppShellViewModel();
        }
    }
}
