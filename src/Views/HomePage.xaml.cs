/*
 * Code-behind for the home page: it builds the XAML layout, binds the page to a HomeViewModel and
 * turns taps and button clicks into Shell navigation. On iOS it also subscribes to the
 * push-notification plugin's received event and shows an alert carrying the payload's data.
 * Several tap gestures and buttons lead to the same routes, so one route can be reached from two
 * controls.
 */
using System;

using Xamarin.Forms;

namespace Applicacion.Views
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            // Builds the XAML tree first; the binding context is assigned afterwards so the
            // bindings attach to the created controls.
            InitializeComponent();

            // Only iOS subscribes, so on other platforms this page shows no alert for incoming
            // data notifications.
            if(Device.RuntimePlatform == "iOS")
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current
                .OnNotificationReceived += Current_OnNotificationReceived;

            BindingContext = new ViewModels.HomeViewModel();
        }
        private void Current_OnNotificationReceived(object source, Plugin.FirebasePushNotification.FirebasePushNotificationDataEventArgs e)
        {
            // A payload without a "myData" key shows nothing. The alert task is not awaited, so the
            // handler returns before the user dismisses it.
            if (e.Data.ContainsKey("myData"))
                this.DisplayAlert("Notification", "Data: " + e.Data["myData"], "OK");
        }
        /// <summary>
        /// The "//" prefix makes each route absolute, so Shell switches to that root route rather
        /// than pushing a page onto the current stack.
        /// </summary>
        private async void TapAgora_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//agora");
        }

        private async void TapSiaf_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//siaf");
        }

        private async void TapComunicados_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//noticias");
        }

        private async void TapCitas_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//citas");
        }

        /// <summary>
        /// The tribunal tap goes to the login route, the same target as the services button.
        /// </summary>
        private async void TapTribunal_Tapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//login");
        }

        private async void btnServicios_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//login");
        }

        private async void btnAgora_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//agora");
        }

        private async void btnSiafapp_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//siaf");
        }

        private async void btnCitas_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//citas");
        }

        private async void btnDependencias_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//adscripciones");
        }

        private async void btnPersonal_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//personal");
        }

        private async void btnComunicados_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//noticias");
        }
    }
}
