/*
 * Shows one actuación of an expediente: the constructor copies fields from both records into the
 * named XAML labels once, while OnAppearing and the retry button each swap in a fresh
 * DetailActuacionViewModel as BindingContext. The back button pops this page, and the image button
 * logs out.
 */
using Applicacion.Models;
using Applicacion.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailActuacionPage : ContentPage
    {
        public DetailActuacionPage(dataRestActuaciones Actuacion, dataRestExpedientes expediente)
        {
            // Must run first, because it creates the named labels assigned below.
            InitializeComponent();
            Dependencia.Text = expediente.Dependencia;
            Expediente.Text = expediente.TipoGestion + " " + expediente.Descripcion;
            Promovente.Text = expediente.promovente;
            Demandado.Text = expediente.demandado;
            TipoJuicio.Text = Actuacion.descripcion;
            FAcuerdo.Text = convertirFecha(Actuacion.FAcuerdo);
            EtapaProcesal.Text = Actuacion.EtapaProcesal;
            Sintesis.Text = Actuacion.Sintesis;
            titulo.Text = Actuacion.descripcion;

        }

        private string convertirFecha(string fechaBase) {
            // Parsing uses the current culture and throws on null or unparseable input, which
            // would fail the constructor; for example "2021-03-05" becomes "05/03/2021".
            return System.DateTime.Parse(fechaBase).ToString("dd/MM/yyyy");
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so returning to this page discards the previous view
            // model.
            BindingContext = new DetailActuacionViewModel();
        }

        private void Reintentar_Clicked(object sender, System.EventArgs e)
        {
            BindingContext = new DetailActuacionViewModel();
        }

        async void Back_Clicked(object sender, System.EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }

        async void ImageButton_Clicked(object sender, System.EventArgs e)
        {
            // The cleared flag is saved before navigating, so it persists; the absolute "///login"
            // route replaces the navigation stack.
            Application.Current.Properties["IsLoggedIn"] = false;
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("///login");
        }
    }
}
