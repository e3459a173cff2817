/*
 * Shows the already loaded record of one dependency on its detail page and records the visit with
 * the web service. No data is fetched. The object passed to the constructor is wrapped in a
 * one-item collection that the view can bind as a list.
 */
using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using Applicacion.Models;
using Applicacion.Views;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Applicacion.utils;
using Xamarin.Forms.Xaml;


namespace Applicacion.ViewModels
{
    public class DetailCourtDirectoryViewModel : INotifyPropertyChanged
    {
        private readonly HttpClient client;
        public ObservableCollection<dataRestDependencias> detalleDeLaAdscripcion { get; set; }
        bool _isBusy;


        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }


        public DetailCourtDirectoryViewModel(dataRestDependencias objDataDependencia)
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);
            cargandoDetalleAdscripcion(objDataDependencia);
        }

        void cargandoDetalleAdscripcion(dataRestDependencias objDataDependencia)
        {
            // IsBusy is set and cleared within this synchronous method, so both notifications are
            // raised before the constructor returns.
            IsBusy = true;

            try
            {
                Globales oGlobales = new Globales();
                // The third argument is a JSON fragment with a leading comma that carries the
                // dependency id. The call is not awaited, so the method continues at once.
                oGlobales.GBLRegistraVisitaAsync("5", "10", ",\"id\":\"" + objDataDependencia.id + "\"");
                detalleDeLaAdscripcion = new ObservableCollection<dataRestDependencias>();
                detalleDeLaAdscripcion.Add(objDataDependencia);


            }
            catch (Exception e)
            {
                mostrarAlerta("Error: ", e.Message.ToString(), "Ok");
            }
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
