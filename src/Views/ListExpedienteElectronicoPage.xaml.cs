using System;
using System.Net.Http;
using Applicacion.Models;
using Applicacion.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Plugin.XamarinFormsSaveOpenPDFPackage;


namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListExpedienteElectronicoPage : ContentPage
    {
        /// <summary>
        /// Gestiones list passed in by the caller. OnAppearing and Reintentar_Clicked both rebuild
        /// the view model from it, so the list shows this object rather than a fresh fetch.
        /// </summary>
        public resultRestTribunalGestionesAutorizadas result;
        public dataRestTribunalJuzgados dependencia;
        /// <summary>
        /// Copied from the selected dependencia at construction. It is sent as ClaveDependencia in
        /// every history request and passed to the detail page.
        /// </summary>
        public string ClaveDependencia;
        /// <summary>
        /// One client per page instance, reused for every history request made from this page.
        /// </summary>
        readonly HttpClient client;
        public utils.Globales global;

        public ObservableCollection<dataRestTribunalHistorial> historial { get; set; }

        /// <summary>
        /// dependenciaSelecionada must be non-null, since its claveDependencia and DependenciaCorto
        /// are read here and the latter becomes the page title.
        /// </summary>
        public ListExpedienteElectronicoPage(resultRestTribunalGestionesAutorizadas posts, dataRestTribunalJuzgados dependenciaSelecionada)
        {
            // Must run first so that tituloLista exists before its Text is set below.
            InitializeComponent();
            var handler = new HttpClientHandler();
            global = new utils.Globales();

            client = new HttpClient(handler);

            result = posts;
            dependencia = dependenciaSelecionada;
            ClaveDependencia = dependenciaSelecionada.claveDependencia;
            tituloLista.Text = dependenciaSelecionada.DependenciaCorto;
        }

        protected override void OnAppearing()
        {
            // A new view model is created on every appearance, including on return from the detail
            // page, so its state starts from whatever its constructor sets.
            BindingContext = new ListExpedienteElectronicoViewModel(result);
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cast with as: an item of another type becomes null, and MostrarActuaciones then
            // fails on itemSelectedData.id, which its own catch shows as an alert.
            var itemSelectedData = e.Item as dataRestExpedientes;
            // Not awaited, because MostrarActuaciones is async void, so the row is de-selected
            // below while the request is still running.
            MostrarActuaciones(itemSelectedData);
            ((ListView)sender).SelectedItem = null; // de-select the row if it has been selected

        }

        async void itemButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                // A CommandParameter of another type throws InvalidCastException, which the alert
                // below shows. Errors inside MostrarActuaciones are handled there, not here,
                // because it is not awaited.
                var itemSelectedData = (dataRestExpedientes)btn.CommandParameter;
                MostrarActuaciones(itemSelectedData);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }

        }

        /// <summary>
        /// Fetches the history of one gestión and opens the detail page only when the service
        /// reports success with a positive totalCount. Every other outcome ends in an alert, and
        /// IsBusy is cleared at the end.
        /// </summary>
        async void MostrarActuaciones(dataRestExpedientes itemSelectedData)
        {
            try
            {
                utils.Globales conection = new utils.Globales();
                // Without connectivity, the view model's Internet flag is set so the page can show
                // its retry state, and no request is made.
                if (!conection.ValidarInternet())
                {
                    (this.BindingContext as ListExpedienteElectronicoViewModel).IsBusy = false;
                    (this.BindingContext as ListExpedienteElectronicoViewModel).Internet = true;
                    // Returning here skips the IsBusy reset at the end of the method, which is why
                    // it is cleared just above.
                    return;
                }
                (this.BindingContext as ListExpedienteElectronicoViewModel).Internet = false;

                var name = "";
                if (Application.Current.Properties.ContainsKey("nombreUsuario"))
                {
                    name = Application.Current.Properties["nombreUsuario"].ToString();
                }
                // The query string carries a JSON object built by concatenation; id and
                // ClaveDependencia go in unescaped, name escaped for the JSON and the URL. An
                // empty name is sent when no "nombreUsuario" property is stored.
                var uri = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"tribunal\",\"accion\":\"traeHistorialGestionAutorizada_isirce\",\"idGestion\":\"" + itemSelectedData.id + "\",\"ClaveDependencia\":\"" +ClaveDependencia+ "\",\"UsuarioSistema\":" + utils.Globales.GBLValorJson(name);

                // Closes the JSON object opened in the query string.
                uri += "}";
                // Rebuilt empty on each call so that rows from an earlier gestión never mix in.
                historial = new ObservableCollection<dataRestTribunalHistorial> { };

                //definiendo clase results que convierte la respuesta del json
                var res = await client.GetStringAsync(uri);
                // A body that is not valid JSON throws here and reaches the catch, which shows it
                // as an error alert.
                var response = JsonConvert.DeserializeObject<resultRestTribunalHistorial>(res);

                // Only the exact status "success" counts; any other value shows the service's msg
                // instead.
                if (response.status == "success")
                {
                    foreach (dataRestTribunalHistorial d in response.data)
                    {
                        // Each row is copied field by field into a new object rather than added as
                        // received.
                        historial.Add(new dataRestTribunalHistorial
                        {
                            idArchivo = d.idArchivo,
                            UsuarioAsignado = d.UsuarioAsignado,
                            idGestion = d.idGestion,
                            idTarea = d.idTarea,
                            Tarea = d.Tarea,
                            idTipoArchivo = d.idTipoArchivo,
                            TipoArchivo = d.TipoArchivo,
                            FolioArchivo = d.FolioArchivo,
                            AnioFolioArchivo = d.AnioFolioArchivo,
                            RutaArchivo = d.RutaArchivo,
                            NombreArchivo = d.NombreArchivo,
                            Sintesis = d.Sintesis,
                            FAcuerdo = d.FAcuerdo,
                            FDevolucion = d.FDevolucion,
                            FLiberacion = d.FLiberacion,
                            idSentido = d.idSentido,
                            Sentido = d.Sentido,
                            Provehidos = d.Provehidos,
                            idAFavorde = d.idAFavorde,
                            idEtapaProcesal = d.idEtapaProcesal,
                            EtapaProcesal = d.EtapaProcesal,
                            esSecreto = d.esSecreto,
                            GeneraCuadernillo = d.GeneraCuadernillo,
                            idTipoCuadernillo = d.idTipoCuadernillo,
                            CuadernoPrueba = d.CuadernoPrueba,
                            idUsuario = d.idUsuario,
                            idCuadernillo = d.idCuadernillo,
                            idCarpeta = d.idCarpeta,
                            foliador = d.foliador
                        });
                    }
                    // Example: status "success" with totalCount 0 shows msg as an alert and stays
                    // on this list instead of navigating.
                    if (response.totalCount > 0)
                    {

                        // The detail page receives the whole response plus the tapped expediente
                        // and the dependency key, not the historial collection.
                        await Navigation.PushAsync(new DetailExpedienteElectronicoPage(response, itemSelectedData, ClaveDependencia));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alerta", response.msg, "OK");
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", response.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                // Network and parsing failures end here, and execution then continues to the
                // IsBusy reset below.
                await Application.Current.MainPage.DisplayAlert("Error:", ex.Message.ToString(), "OK");
            }

            (this.BindingContext as ListExpedienteElectronicoViewModel).IsBusy = false;

        }

        void Reintentar_Clicked(object sender, EventArgs e)
        {
            // Rebuilds the view model from the same stored result, resetting its state without
            // reloading the page.
            BindingContext = new ListExpedienteElectronicoViewModel(result);
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Pops the Shell navigation stack; any exception is swallowed, so the button then
                // does nothing.
                await Shell.Current.Navigation.PopAsync();

            }
            catch (Exception)
            { }

        }

        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // The flag is cleared and saved before navigating, so the logout is already persisted
            // when the login page appears.
            Application.Current.Properties["IsLoggedIn"] = false;
            await Application.Current.SavePropertiesAsync();
            // The absolute route "//login" replaces the Shell navigation stack with the login page
            // rather than pushing onto it.
            await Shell.Current.GoToAsync("//login");
        }
    }
}
