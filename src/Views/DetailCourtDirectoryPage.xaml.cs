/*
 * Shows one court office's details and its location on a map. The constructor stores the record;
 * each time the page appears, OnAppearing binds a fresh view model, parses the record's coordinate
 * strings, pins and centres the map, and fills the labels. Tapping the pin's info window opens the
 * device map app with driving directions to those coordinates. If parsing or map setup throws, the
 * map is hidden and an alert is shown.
 */
using System;
using Applicacion.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Applicacion.Models;

namespace Applicacion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailCourtDirectoryPage : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing from the parsed strings and read again by OnInfoWindowClick.
        /// </summary>
        double latitud;
        double longitud;
        dataRestDependencias datosAdscripcion;

        public DetailCourtDirectoryPage(dataRestDependencias _datosAdscripcion)
        {
            datosAdscripcion = _datosAdscripcion;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            BindingContext = new DetailCourtDirectoryViewModel(datosAdscripcion);
            try
            {
                // double.Parse uses the current culture and throws on null or malformed text,
                // which sends control to the catch block.
                latitud = double.Parse(datosAdscripcion.latitud);
                longitud = double.Parse(datosAdscripcion.longitud);
                var position = new Position(latitud, longitud);
                var pin = new Pin
                {
                    Type = PinType.SavedPin,
                    Position = position,
                    Label = datosAdscripcion.descripcion,
                    Address = datosAdscripcion.direccion,
                };

                pin.InfoWindowClicked += OnInfoWindowClick;
                mapa.Pins.Add(pin);


                Xamarin.Forms.Slider slider = new Xamarin.Forms.Slider(1, 18, 1);
                slider.ValueChanged += (s, e) =>
                {
                    var zoomLevel = e.NewValue; // between 1 and 18
                    // Each zoom step halves the span: zoom 1 gives 360/2 = 180 degrees, zoom 18
                    // gives 360/262144, about 0.0014 degrees.
                    var latlongDegrees = 360 / (Math.Pow(2, zoomLevel));
                    mapa.MoveToRegion(new MapSpan(mapa.VisibleRegion.Center, latlongDegrees, latlongDegrees));
                };

                // The centre is shifted 0.01 degrees north of the pin, with a one-mile radius.
                mapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitud + 0.01, longitud), Distance.FromMiles(1)));
                etiquetaCargando.Text = datosAdscripcion.descripcion;
                etiquetaDireccion.Text = datosAdscripcion.direccion;

                etiquetaTelefonosJuzgado.Text = datosAdscripcion.telefono;

            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                mapa.IsVisible = false;
                mostrarAlerta("Error", "¡No se encontró la ubicación!", "Ok");
            }
            
            
        }

        async void OnInfoWindowClick(object sender, PinClickedEventArgs e)
        {
            var mapOptions = new MapLaunchOptions
            {
                NavigationMode = NavigationMode.Driving
            };

            await Xamarin.Essentials.Map.OpenAsync(new Location(latitud, longitud), mapOptions);
        }
        /// <summary>
        /// Because this is async void, callers continue without waiting for the alert to close.
        /// </summary>
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje , boton);
        }

       
    }
}
