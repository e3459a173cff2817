/*
 * Shows the detail of one press release: navigation passes the release id as a query value, and
 * each time the page appears a new view model is built from that id and becomes the binding
 * context.
 */
using Applicacion.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    [QueryProperty(nameof(IdNoticia), nameof(IdNoticia))]
    public partial class DetailPressReleasesPage : ContentPage
    {
        int altoImagen { get; set; }
        public int AltoImagen { get { return this.altoImagen; } set { this.altoImagen = value; OnPropertyChanged(nameof(this.AltoImagen)); } }

        private string idNoticia = "";
        public string IdNoticia
        {
            get { return idNoticia; }
            set
            {
                // A null value becomes an empty string and escape sequences are decoded, so
                // "a%20b" is stored as "a b".
                idNoticia = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(IdNoticia));
            }
        }
       

        public DetailPressReleasesPage()
        {
            InitializeComponent();

            // The cast truncates, so a screen height of 1001 gives 300.
            AltoImagen = (int)(App.ScreenHeight * 0.3);

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            this.BindingContext = new DetailPressReleasesViewModel(idNoticia);
        }

        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await DisplayAlert(tipo, mensaje, boton);
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // Retrying builds a new view model for the same stored id.
            this.BindingContext = new DetailPressReleasesViewModel(idNoticia);
        }
    }
}
