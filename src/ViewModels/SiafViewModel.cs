/*
 * Lists the dataRestFondoMixto items fetched from the web service, and lets the user scan a
 * barcode with the camera, publishing the scanned text through Result. The constructor wires
 * ButtonCommand and then starts cargandoFondos without awaiting it. When the constructor returns,
 * fondos is a new empty collection if the device is online and null otherwise. OnButtonCommand
 * checks or requests the camera permission, opens a ZXing scanner page modally, and closes it on a
 * scan or on the Cerrar button. IsBusy and Internet behave as in the other view models: Internet
 * is true when no connection was found.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Applicacion.utils;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using ZXing.Mobile;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Applicacion.ViewModels
{
    public class SiafViewModel : INotifyPropertyChanged
    {
        readonly HttpClient client;
        public ObservableCollection<dataRestFondoMixto> fondos { get; set; }
        /// <summary>
        /// boolEscaner starts false and is set true after the first non-empty scan. Nothing shown
        /// sets it back, and changing it raises no PropertyChanged.
        /// </summary>
        public bool boolEscaner { get; set; }
        string _result;
        bool _isBusy;
        bool _internet;
        /// <summary>
        /// Result raises PropertyChanged on every set, even when the value is unchanged;
        /// CallerMemberName supplies the name Result.
        /// </summary>
        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged();
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }
        public bool Internet
        {
            get => _internet;
            set
            {
                if (_internet != value)
                {
                    _internet = value;
                    OnPropertyChanged("Internet");
                }
            }
        }

        public ICommand ButtonCommand { get; private set; }
        public SiafViewModel()
        {
            boolEscaner = false;
            ButtonCommand = new Command(OnButtonCommand);
            HttpClientHandler handler = new HttpClientHandler();

            client = new HttpClient(handler);
            cargandoFondos();
        }
        async void cargandoFondos()
        {
            IsBusy = true;
            try
            {
                Globales globales = new Globales();
                if (!(globales.ValidarInternet()))
                {
                    IsBusy = false; Internet = true; return;
                }
                else
                {
                    Internet = false;
                }
                // The request object has only clase and accion; unlike the other view models, no
                // dataVisita member is sent.
                string uri = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"siaf\",\"accion\":\"consultaFondosMixtos\"";
                uri += "}";
                fondos = new ObservableCollection<dataRestFondoMixto>();

                var content = await client.GetStringAsync(uri);
                resultRestFondosMixtos result = JsonConvert.DeserializeObject<resultRestFondosMixtos>(content);
                if (result.status == "success")
                {

                    // Only the five listed properties are copied into the new items.
                    foreach (dataRestFondoMixto fondo in result.data)
                    {
                        fondos.Add(new dataRestFondoMixto
                        {
                            idFondoMixto = fondo.idFondoMixto,
                            Nombre = fondo.Nombre,
                            cveSeguridad = fondo.cveSeguridad,
                            NombreBD = fondo.NombreBD,
                            Servidor = fondo.Servidor
                        });
                    }
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Alerta", @"Error en la consulta: " + result.msg, @"OK");
            }
            catch (Exception Error)
            {
                // mostrarAlerta is async void and not awaited, so IsBusy is cleared at once while
                // the alert is still open. The non-success branch above awaits its alert instead.
                mostrarAlerta("Error: ", Error.Message.ToString(), @"Ok");
            }
            IsBusy = false;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        async void OnButtonCommand()
        {
            var status = PermissionStatus.Unknown;

            //Check permission

            status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            // If the permission is missing, the rationale alert is shown only when the platform
            // says one is due, and then the permission is requested. A final status of Unknown
            // ends the method silently; any other status that is not granted shows the denial
            // alert.
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await Application.Current.MainPage.DisplayAlert("No hay permiso", "Necesitamos el permiso para acceder a la cámara de tu dispositivo", "OK");
                }

                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            }
            if (status == PermissionStatus.Granted)
            {
                var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                // Scanning is limited to CODE_39 and the All_1D group of one-dimensional formats.
                options.PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>()
            {
                ZXing.BarcodeFormat.CODE_39, ZXing.BarcodeFormat.All_1D
            };
                options.CameraResolutionPreset = CameraResolutionPreset.Unknown;
                // Picks, among the camera's resolutions, one whose width-to-height ratio is within
                // 0.1 of the display's ratio, preferring the height closest to NeededAlt. It
                // returns null when no resolution qualifies.
                options.CameraResolutionSelector = availableResolutions =>
                {
                    CameraResolution resolution = null;

                    // Retorna la pantalla con algunos límites de sus dimensiones en una relación de aspecto para videografía
                    double aspectTolerance = 0.1;
                    // In portrait, NeededAlt is the display height and NeededAnch its width; in
                    // any other orientation the two are swapped, so in landscape NeededAlt is
                    // still the longer side.
                    double NeededAlt = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Height : DeviceDisplay.MainDisplayInfo.Width;
                    double NeededAnch = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Width : DeviceDisplay.MainDisplayInfo.Height;

                    // For a 1080 x 2340 portrait display, targetRatio is 2340 / 1080, about 2.167.
                    // A 1920 x 1080 resolution (ratio 1.778) is filtered out. 1920 x 886 (2.167)
                    // and 2400 x 1080 (2.222) both pass, and 2400 x 1080 wins because 1080 is
                    // nearer to 2340 than 886 is.
                    double targetRatio = NeededAlt / NeededAnch;
                    var minDiff = Double.MaxValue;
                    var currentHeight = NeededAlt;
                    foreach (var r in availableResolutions.Where(r => Math.Abs((double)r.Width / r.Height - targetRatio) < aspectTolerance))
                    {
                        // The strict less-than keeps the first of several resolutions that have
                        // the same height difference.
                        if (Math.Abs(r.Height - currentHeight) < minDiff)
                        {
                            minDiff = Math.Abs(r.Height - currentHeight);
                            resolution = r;
                        }
                    }

                    return resolution;
                };
                var scanPage = new ZXingScannerPage(options);
                scanPage.Title = "Escaner";
                var cancelButton = new ToolbarItem
                {
                    Text = "Cerrar",
                };
                // Closing stops scanning first, so no result arrives while the modal page is being
                // removed.
                cancelButton.Clicked += (object sender, EventArgs e) =>
                {
                    scanPage.IsScanning = false;

                    // Navigate away
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    });
                };
                scanPage.ToolbarItems.Add(cancelButton);
                scanPage.AutoFocus();

                scanPage.OnScanResult += (result) =>
                {
                    // Stop scanning - Detiene el escaneo en caso de que se desee comprobar el resultado
                    scanPage.IsScanning = false;
                    // Navigate away
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Runs inside BeginInvokeOnMainThread, so the pop and the Result update
                        // happen on the UI thread, where navigation and bound property changes
                        // belong.
                        Application.Current.MainPage.Navigation.PopModalAsync();
                        // An empty or null text puts an error message in Result and leaves
                        // boolEscaner unchanged. Otherwise the text gets a trailing @, for example
                        // ABC123 becomes ABC123@.
                        if (string.IsNullOrEmpty(result.Text))
                        {
                            Result = "Código de barras invalido";
                        }
                        else
                        {
                            Result = result.Text+"@";
                            boolEscaner = true;
                        }
                    });
                };

                // The scanner page is wrapped in a NavigationPage so its title and the Cerrar
                // toolbar item appear in a navigation bar. It is pushed modally, which matches the
                // PopModalAsync calls that close it.
                await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(scanPage) { BarTextColor = Color.White, BarBackgroundColor = Color.CadetBlue }, true);
            }
            else if (status != PermissionStatus.Unknown)
            {
                await Application.Current.MainPage.DisplayAlert("Permiso denegado", "No es posible escanear sin el permiso de cámara.", "OK");
            }
        }

        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

    }



}
