/*
 * Login screen that checks the entered email and password against a web service and keeps the
 * session in the application's persisted properties. When the page appears, a stored IsLoggedIn
 * flag sends the user straight into the tribunal section. On a successful login, the click handler
 * stores the user's id, email, full name and that flag, saves them, resets every tab of the
 * tribunal flyout item and then navigates into it. The back gesture always redirects to the home
 * route, and two buttons open external account pages in the browser.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Applicacion.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Applicacion.utils;
using Applicacion.ViewModels;

namespace Applicacion.Views
{
    
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// A single client is created per page instance and reused for every login attempt.
        /// </summary>
        private readonly HttpClient client; //conexion
        public Globales global;

        public LoginPage()
        {
            InitializeComponent();

            var handler = new HttpClientHandler();
            global = new Globales();
            client = new HttpClient(handler);
        }

        protected async override void OnAppearing()
        {
            BindingContext = new LoginViewModel(); // Esto sirve para que cada vez que aparezca este formulario se inicialize el boton y se desbloquee

            // A missing key counts as logged out. The cast relies on the value being a bool, as
            // written further down this file.
            var isLoggedIn = Application.Current.Properties.ContainsKey("IsLoggedIn") ? (bool)Application.Current.Properties["IsLoggedIn"] : false;
            if (isLoggedIn)
            {
                await Shell.Current.GoToAsync("//tribunale");
            }
        }

        public async void entrar_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            ((LoginViewModel)BindingContext).IsBusy = true;
            try
            {
                // Only the first missing field is reported, and the email is checked first. In
                // both cases execution falls through to the reset lines after the catch.
                if (string.IsNullOrEmpty(user.Text))
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Por favor, escribe tu correo electrónico.", "OK"); //Advertencia
                }
                else if (string.IsNullOrEmpty(password.Text))
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Por favor, escribe tu contraseña.", "OK"); //Advertencia
                }
                else
                {
                    Globales globales = new Globales();
                    // When offline, this branch re-enables the button itself, because the return
                    // skips the reset lines that follow the try block.
                    if (globales.ValidarInternet()) 
                    {
                        ((LoginViewModel)BindingContext).Internet = false;

                        // JsonConvert.ToString wraps each value in quotes and escapes it, so an
                        // email like a"b becomes "a\"b" and stays inside its JSON string. The
                        // closing brace is appended on the next line.
                        var parametrosLogin = "{\"clase\": \"tribunal\",\"accion\":\"login\",\"correo\":" + JsonConvert.ToString(user.Text) + ",\"password\":" + JsonConvert.ToString(password.Text);
                        parametrosLogin += "}";
                        // The whole JSON text is percent-encoded and appended to the base address
                        // as part of a GET request.
                        var contentLogin = utils.Globales.GBLstrUrlWebservice + Uri.EscapeDataString(parametrosLogin);

                        // A network failure or non-success status code throws here and is handled
                        // by the catch below.
                        var responseLogin = await client.GetStringAsync(contentLogin);
                        resultRestTribunalLogin oRestResultLogin = JsonConvert.DeserializeObject<resultRestTribunalLogin>(responseLogin);

                        // Both conditions must hold, and only the first record in data is used.
                        if (oRestResultLogin.status == "success" && oRestResultLogin.total > 0)
                        {
                            dataRestTribunalLogin dRestResultLogin = oRestResultLogin.data[0];
                            Application.Current.Properties["IdUsuario"] = dRestResultLogin.usuario_id;
                            Application.Current.Properties["correo"] = dRestResultLogin.correo;
                            Application.Current.Properties["nombreUsuario"] = dRestResultLogin.nombre + " " + dRestResultLogin.primer_apellido + " " + dRestResultLogin.segundo_apellido;
                            Application.Current.Properties["IsLoggedIn"] = true;
                            // Persisting the properties lets the check in OnAppearing skip this
                            // screen after the app restarts.
                            await Application.Current.SavePropertiesAsync();
                            // Each tab is popped to its root page without animation, so pages left
                            // over from an earlier session are not shown after navigating.
                            foreach (var tab in Shell.Current.FindByName<FlyoutItem>("seccionTribunal").Items) await tab.Navigation.PopToRootAsync(false);
                            await Shell.Current.GoToAsync("///tribunale/expediente");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alerta", "Usuario y/o contraseña inválidos", "OK"); //Advertencia
                        }
                    }
                    else 
                    {                        
                        ((LoginViewModel)BindingContext).IsBusy = false;
                        ((LoginViewModel)BindingContext).Internet = true;
                        ((Button)sender).IsEnabled = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request, the parsing or the navigation shows its message.
                // Control then reaches the lines that clear the busy state.
                await Application.Current.MainPage.DisplayAlert("Error:", ex.Message.ToString(), "OK");
            }
            ((LoginViewModel)BindingContext).IsBusy = false;
            ((Button)sender).IsEnabled = true;
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new LoginViewModel(); // Esto sirve para que cada vez que aparezca este formulario se inicialize el boton y se desbloquee
        }

        protected override bool OnBackButtonPressed() //boton atraz gesticulacion para regresar a pagina principal
        {
            base.OnBackButtonPressed();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });
            // Returning true consumes the back press so the default pop does not happen. The
            // queued navigation to home runs instead.
            return true;
        }

        private async void btnNuevoUsr_Clicked(object sender, EventArgs e)
        {
            // This opens the account registration page in the system browser.
            await Browser.OpenAsync("https://servicios.example/servicios_electronicos/usuario") ;
        }

        private async void btnResetPass_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://servicios.example/servicios_electronicos/acceso/restablecer");
        }
    }
}
