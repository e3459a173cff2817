/*
 * Shows a searchable list of press releases. It does this by replacing the page's BindingContext
 * with a new PressReleasesViewModel built from the search box text, where an empty string means no
 * filter. Searching, retrying and clearing the box each rebuild the view model. Taps on an image,
 * button or gesture pass the item id to DetailPressReleasesPage as a Shell query parameter, and
 * the back button is redirected to the home route.
 */
using Applicacion.ViewModels;
using System;
using Xamarin.Forms;

namespace Applicacion.Views
{
    public partial class PressReleasesPage : ContentPage
    {
        public int Ancho { get; set; }
        public int AltoImagen { get; set; }
        public PressReleasesPage()
        {
            InitializeComponent();
            // Sizes are fractions of the screen truncated to int; a 400-unit-wide screen gives
            // Ancho 320.
            Ancho = (int)(App.ScreenWidth * 0.8);
            AltoImagen = (int)(App.ScreenHeight * 0.26);
            BindingContext = new PressReleasesViewModel("");
        }

        protected override void OnAppearing()
        {
            
        }

        // Hacer la busqueda de la palabra dentro de las noticias
        private void palabraNoticia_SearchButtonPressed(object sender, EventArgs e)
        {
            // Each search builds a fresh view model rather than updating the existing one.
            BindingContext = new PressReleasesViewModel(palabraNoticia.Text);
        }

        // Mostrar mensaje en pagina
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

        // Comunicado
        private async void detalleNoticiaImgButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // CommandParameter is expected to carry the item id; a null parameter throws on
                // ToString and is reported by the alert below.
                var id = ((ImageButton)sender).CommandParameter.ToString();
                await Shell.Current.GoToAsync($"DetailPressReleasesPage?IdNoticia={id}");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        // Comunicado
        private async void detalleNoticiaButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var id = ((Button)sender).CommandParameter.ToString();
                await Shell.Current.GoToAsync($"DetailPressReleasesPage?IdNoticia={id}");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        // Reintentar la consulta
        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new PressReleasesViewModel(palabraNoticia.Text);
        }

        /*Al oprimir el boton de regresar desde la pagina te regresa a Pagina Home*/
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Navegar a la pagina Home
                await Shell.Current.GoToAsync("//home");
            });
            // Returning true stops the default back navigation, so only the queued GoToAsync to
            // the absolute //home route runs.
            return true;
        }

        async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Parameter carries the tapped item's id, as CommandParameter does for the buttons.
            var id = ((TappedEventArgs)args).Parameter.ToString();
            await Shell.Current.GoToAsync($"DetailPressReleasesPage?IdNoticia={id}");
        }

        private void palabraNoticia_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box reloads the unfiltered list, so clearing the search restores every item
            // without pressing search; typed text filters only when search is pressed.
            if (!string.IsNullOrEmpty(palabraNoticia.Text))
            {
                if (e.NewTextValue.Length < 1)
                {
                    BindingContext = new PressReleasesViewModel("");
                }
            }
            else
            {
                BindingContext = new PressReleasesViewModel("");
            }
        }
    }
}
