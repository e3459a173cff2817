using System;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The device identifier every request sends; made once and kept in Preferences.
        /// </summary>
        public static string id;
        public static double ScreenWidth;
        public static double ScreenHeight;

        public App()
        {
            InitializeComponent();

            id = Preferences.Get("identificador", "");
            if (id == "")
            {
                id = Guid.NewGuid().ToString();
                Preferences.Set("identificador", id);
            }

            ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            ScreenHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;

            // SiafPage and DetailSiafPage send the push token kept under "tokenFPN".
            CrossFirebasePushNotification.Current.OnTokenRefresh += (source, e) =>
            {
                Preferences.Set("tokenFPN", e.Token);
            };

            MainPage = new AppShell();
        }
    }
}
