/*
 * Lets the user choose a court (juzgado) and enter a number and year, queries the web service for
 * authorized filings, and opens a list page with the results. The binding context is a fresh
 * ExpedienteViewModel on every appearance and on retry, and the handlers cast BindingContext to
 * that type to drive its busy, internet and court-loading state. The user's email and name are
 * read from Application.Current.Properties and go into the query. The same properties hold the
 * login flag that logging out clears. The hardware back button sends the user to the home route
 * instead of popping the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using System.Collections.ObjectModel;


using Applicacion.ViewModels;
using Applicacion.Models;

using Applicacion.Helpers;


namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpedienteElectronicoPage : ContentPage
    {

        /// <summary>
        /// One client serves every search this page runs.
        /// </summary>
        HttpClient client;

        public utils.Globales global;

        /// <summary>
        /// Rebuilt on each successful request before the results are copied into it.
        /// </summary>
        public ObservableCollection<dataRestTribunalGestionesAutorizadas> gestionesAutorizadas { get; set; }
        
        public ExpedienteElectronicoPage()
        {
            InitializeComponent();
            // The client is created once per page instance, not once per search.
            client = new HttpClient();
            global = new utils.Globales();
           

        }

        protected override void OnAppearing()
        {
            // Replacing the view model on each appearance discards earlier picker selections and
            // results, and reloads whatever the view model loads on construction.
            this.BindingContext = new ExpedienteViewModel();
        }

        public async void salir_Clicked(object sender, EventArgs e)

        {

            await Shell.Current.GoToAsync("//login");

        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // Retry works like reappearing: a new view model starts its loading again.
            this.BindingContext = new ExpedienteViewModel();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Clearing the flag and saving it before navigating keeps the user logged out after an
            // app restart.
            Application.Current.Properties["IsLoggedIn"] = false;
            await Application.Current.SavePropertiesAsync();
            await Shell.Current.GoToAsync("//login");
        }

        

        private void refrescar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If no subject is selected, the cast yields null and the dereference below
                // throws. The empty catch absorbs it, so the tap does nothing.
                dataRestTribunalMaterias selectedMateria = (dataRestTribunalMaterias)claveMateria.SelectedItem;

                ((ExpedienteViewModel)this.BindingContext).cargandoJuzgados(selectedMateria.idMateria);
            }catch(Exception ex)
            {

            }
        }

        //buscar
        private async void buscar_Clicked(object sender, EventArgs e)
        {


            // SelectedIndex is -1 when nothing is chosen, which triggers the alert in the else
            // branch.
            if (claveJuzgado.SelectedIndex >= 0)
            {


                dataRestTribunalJuzgados selectedDependencia = (dataRestTribunalJuzgados)claveJuzgado.SelectedItem;

                ((ExpedienteViewModel)this.BindingContext).IsBusy = true;

                try
                {

                    var auxiliar = new utils.Globales();

                    // With no connection, the busy flag is cleared here, because this early return
                    // skips the reset after the catch.
                    if (!auxiliar.ValidarInternet())
                    {
                        ((ExpedienteViewModel)this.BindingContext).IsBusy = false;
                        ((ExpedienteViewModel)this.BindingContext).Internet = true;
                        return;
                    }

                    ((ExpedienteViewModel)this.BindingContext).Internet = false;


                    // A missing key leaves an empty string, which is still sent as a parameter.
                    String email = "";
                    if (Application.Current.Properties.ContainsKey("correo"))
                    {
                        email = Application.Current.Properties["correo"].ToString();
                    }


                    String nombreUsuario = "";
                    if (Application.Current.Properties.ContainsKey("nombreUsuario"))
                    {
                        nombreUsuario = Application.Current.Properties["nombreUsuario"].ToString();
                    }


                    // Null text fields are sent as empty strings so that every key is always
                    // present in the JSON.
                    var parametros = new Dictionary<string, string>
                    {
                        { "clase", "tribunal" },
                        { "accion", "traeGestionesAutorizadas_isirce" },
                        { "CorreoElectronico", email },
                        { "ClaveDependencia", selectedDependencia.claveDependencia ?? "" },
                        { "Numero", noGestion.Text ?? "" },
                        { "Anio", anioGestion.Text ?? "" },
                        { "UsuarioSistema", nombreUsuario }
                    };

                    // The whole parameter dictionary is serialized to JSON, URL-escaped, and
                    // appended to the base URL. For example, a brace becomes %7B and a quote
                    // becomes %22.
                    string traeGestionesAutorizadas = utils.Globales.GBLstrUrlWebservice + Uri.EscapeDataString(JsonConvert.SerializeObject(parametros));

                    gestionesAutorizadas = new ObservableCollection<dataRestTribunalGestionesAutorizadas>();

                    // Network or HTTP errors throw here and are shown by the catch below.
                    var result = await client.GetStringAsync(traeGestionesAutorizadas);
                    var resultGestionesAutorizadas = JsonConvert.DeserializeObject<resultRestTribunalGestionesAutorizadas>(result);

                    // Only a "success" status is handled as data. Any other status shows the
                    // server's message.
                    if (resultGestionesAutorizadas.status == "success")
                    {

                        foreach (var d in resultGestionesAutorizadas.data)
                        {
                            gestionesAutorizadas.Add(new dataRestTribunalGestionesAutorizadas
                            {
                                idRecepcion = d.idRecepcion,
                                idGestion = d.idGestion,
                                numero = d.numero,
                                anio = d.anio,
                                iddependencia = d.iddependencia,
                                claveTipoGestion = d.claveTipoGestion,
                                TipoGestion = d.TipoGestion,
                                Descripcion = d.Descripcion,
                                FPresentacion = d.FPresentacion,
                                FHPresentacion = d.FHPresentacion,
                                FolioRecepcion = d.FolioRecepcion,
                                AnioRecepcion = d.AnioRecepcion,
                                Materia = d.Materia,
                                Proceso = d.Proceso,
                                Tramite = d.Tramite,
                                Dependencia = d.Dependencia,
                                Partes = d.Partes
                            });
                        }

                        // Success with zero results still ends in an alert that shows the server's
                        // message. The next page receives the raw result and the selected court.
                        if (resultGestionesAutorizadas.totalCount > 0)
                            await Navigation.PushAsync(new ListExpedienteElectronicoPage(resultGestionesAutorizadas, selectedDependencia));
                        else
                            await Application.Current.MainPage.DisplayAlert("Alerta", resultGestionesAutorizadas.msg, "OK");
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Alerta", resultGestionesAutorizadas.msg, "OK");
                
                }
                catch (Exception ex)
                {
                    // After the alert, execution continues to the line that clears the busy flag.
                    await Application.Current.MainPage.DisplayAlert("Error:", ex.Message.ToString(), "OK");
                }
                ((ExpedienteViewModel)this.BindingContext).IsBusy = false;
            }

            else
            {
                await Application.Current.MainPage.DisplayAlert("Alerta", "Por favor, selecciona un juzgado", "OK");    
            }
        }

        //para HW
        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored, and navigation is queued on the main thread.
            base.OnBackButtonPressed();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//home");
            });
            // Returning true stops the default back navigation, so only the route to home takes
            // effect.
            return true;
        }
    }
}
