/*
 * A page where the user chooses a fund office from the fondoAux picker and enters a 17-character
 * code, which is checked against the web service. OnAppearing restores the office and code saved
 * in Preferences, logs a visit, and queries at once if the saved code is full length. A code can
 * also arrive through the search button or as 18 characters ending in "@". ConsultaSiaf does the
 * lookup while toggling IsBusy on the view model. On a match it saves the code and office and goes
 * to the pensions route; otherwise it shows an alert.
 */
using Applicacion.Models;
using Applicacion.utils;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiafPage : ContentPage
    {
        readonly HttpClient client;
        /// <summary>
        /// Required code length for the search button and OnAppearing; TextChanged instead expects
        /// one more character, a trailing "@".
        /// </summary>
        int longCodigo = 17;
        public SiafPage()
        {
            InitializeComponent();
            // ConsultaSiaf casts BindingContext to SiafViewModel, so it must stay that type.
            BindingContext = new ViewModels.SiafViewModel();
            var messageHandler = new HttpClientHandler();
            client = new HttpClient(messageHandler);
        }

        protected override void OnAppearing()
        {
            // The stored office (or else the first one) is selected only while none is, so coming
            // back from the scanner keeps the office the user chose.
            string idFondoAux = Preferences.Get("storeFondoAux", "");
            if (idFondoAux != "" && fondoAux.SelectedIndex == -1)
            {
                // Offices are matched by idFondoMixto; if none matches, SelectedIndex stays -1 and
                // ConsultaSiaf will ask for an office.
                for (int i = 0; i < fondoAux.ItemsSource.Count; i++)
                {
                    dataRestFondoMixto nFondoAux = (dataRestFondoMixto)fondoAux.ItemsSource[i];
                    if (nFondoAux.idFondoMixto == idFondoAux)
                    {
                        fondoAux.SelectedIndex = i;
                        break;
                    }
                }
            }
            else if (fondoAux.SelectedIndex == -1)
            {
                fondoAux.SelectedIndex = 0;
            }
            string storeCodBar = Preferences.Get("storeCodeBarSiaf", "");
            if (storeCodBar != "")
            {
                txtCodigoSiaf.Text = storeCodBar;
            }
            else
            {
                txtCodigoSiaf.Text = "";
            }

            Globales conf = new Globales();
            // The code is passed through GBLValorJson and added to the visit record as a JSON
            // fragment that starts with a comma.
            conf.GBLRegistraVisitaAsync("7", "7", ",\"clave\":" + utils.Globales.GBLValorJson(txtCodigoSiaf.Text));
            if (txtCodigoSiaf.Text.Length == longCodigo)
                ConsultaSiaf(txtCodigoSiaf.Text);
        }

        private void txtCodigoSiaf_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCodigoSiaf.Text))
            {
                // The last character, or the whole text when it is only one character long.
                string ultimo = txtCodigoSiaf.Text.Length > 1 ? txtCodigoSiaf.Text.Substring(txtCodigoSiaf.Text.Length - 1) : txtCodigoSiaf.Text;
                // Example: a 17-character code plus "@" gives 18 characters. The "@" is removed
                // and the code is queried. Setting Text raises this handler again with 17
                // characters, which does not match, so nothing repeats.
                if (txtCodigoSiaf.Text.Length == 18 && ultimo == "@")
                {
                    string nText = txtCodigoSiaf.Text.Remove(txtCodigoSiaf.Text.Length - 1);
                    txtCodigoSiaf.Text = nText;
                    ConsultaSiaf(nText);
                }
            }
        }

        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

        private void txtCodigoSiaf_SearchButtonPressed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCodigoSiaf.Text))
            {
                if(txtCodigoSiaf.Text.Length == longCodigo)
                {
                    ConsultaSiaf(txtCodigoSiaf.Text);
                }
                else
                {
                    mostrarAlerta("Alerta", "Código inválido: " + txtCodigoSiaf.Text, "ok");
                }
            }
            else
            {
                mostrarAlerta("Alerta", "Digite un código válido ", "ok");
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Errors are caught inside, and every outcome ends
        /// in either navigation or an alert.
        /// </summary>
        public async void ConsultaSiaf(string clave)
        {
            if(fondoAux.SelectedIndex == -1)
            {
                mostrarAlerta("Alerta", "Seleccione la sede del Fondo Auxiliar", "Ok");
            }
            else { 
                bool verSaldos = false;
                dataRestFondoMixto selectedItem = (dataRestFondoMixto)fondoAux.SelectedItem;
                ((ViewModels.SiafViewModel)BindingContext).IsBusy = true;
                // The query is a JSON object built by concatenation and appended to the base URL.
                // Only clave goes through GBLValorJson; idfondo and the token are inserted as they
                // are.
                string url = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"siaf\",\"accion\":\"validaSiaf\",\"clave\":" + utils.Globales.GBLValorJson(clave);
                url += ",\"idfondo\":\"" + selectedItem.idFondoMixto + "\"";
                url += ",\"all\":\"0\"";
                string tokenFPN = Preferences.Get("tokenFPN", "");
                if (tokenFPN != ""){ url += ",\"token\":\"" + tokenFPN + "\""; }
                url += "}";
                // Any exception from the request or from parsing leaves verSaldos false, so the
                // user sees the no-information alert.
                try
                {
                    Globales conf = new Globales();
                    // Internet is set to true when ValidarInternet reports false, and then no
                    // request is sent.
                    if (!conf.ValidarInternet())
                    {
                        ((ViewModels.SiafViewModel)BindingContext).Internet = true;
                    }
                    else
                    {
                        ((ViewModels.SiafViewModel)BindingContext).Internet = false;
                        string Respuesta = await client.GetStringAsync(url);
                        resultRestSiaf myResult = JsonConvert.DeserializeObject<resultRestSiaf>(Respuesta);
                        if(myResult.status == "success")
                        {
                            // Only a "success" status with at least one data entry counts as
                            // found.
                            verSaldos = myResult.data.Count > 0;
                        }
                    }
                }
                catch (Exception)
                {
                }

                ((ViewModels.SiafViewModel)BindingContext).IsBusy = false;
                if (verSaldos)
                {
                    // Saved so that OnAppearing restores this code and office on a later visit.
                    Preferences.Set("storeCodeBarSiaf", clave);
                    Preferences.Set("storeFondoAux", selectedItem.idFondoMixto);
                    await Shell.Current.GoToAsync("//pensiones");
                }
                else
                    mostrarAlerta("Alerta", "No se encontró información con los datos proporcionados, favor de verificar.", "OK");
            }
        }

        /// <summary>
        /// Returning true consumes the back press; the page then navigates to the home route on the
        /// main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });
            return true;
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // A fresh view model resets IsBusy and Internet to their defaults.
            BindingContext = new ViewModels.SiafViewModel();
        }
    }
}
