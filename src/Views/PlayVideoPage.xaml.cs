/*
 * Shows one performance's description as the page title and swaps the Shell back button for one
 * that opens the flyout menu. A new view model is bound on each appearance and on retry, and
 * logging out stores a cleared flag before routing to login.
 */
using Applicacion.Models;
using Applicacion.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayVideoPage : ContentPage
    {
        public PlayVideoPage(dataRestActuaciones Actuacion)
        {
            InitializeComponent();
            // The Shell back button opens the flyout instead of going back, so Back_Clicked is the
            // handler that pops the page.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                Command = new Command(() =>
                {
                    Shell.Current.FlyoutIsPresented = true;
                }),
                IconOverride = "iconHamburguer.png"
            });

            titulo.Text = Actuacion.descripcion;
        }

        protected override void OnAppearing()
        {
            // Binding a new view model each time the page appears drops any state from the
            // previous visit.
            BindingContext = new PlayVideoViewModel();
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new PlayVideoViewModel();
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {

            Application.Current.Properties["IsLoggedIn"] = false;
            // The flag is saved before navigating so the logout still holds after the app
            // restarts.
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("///login");
        }
    }
}
