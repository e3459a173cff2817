using Applicacion.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using TabbedPage = Xamarin.Forms.TabbedPage;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TribunalElectronicoTabbedPage : TabbedPage
    {
        public TribunalElectronicoTabbedPage()
        {
            InitializeComponent();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Clearing the flag and persisting it before navigating keeps the app from reopening
            // on this section after a restart.
            App.Current.Properties["IsLoggedIn"] = false;
            await App.Current.SavePropertiesAsync();
            // Absolute: Shell does not route relatively to its own items; navigation runs only
            // after the save completes.
            await Shell.Current.GoToAsync("//login");
        }
    }
}
