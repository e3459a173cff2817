/*
 * Holds the IsBusy and Internet flags a view can bind to, with an HttpClient created in the
 * constructor. loguearse only sets IsBusy to true and back to false. A bound view therefore sees a
 * busy change and its reset within the same call.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.ComponentModel;
using Xamarin.Forms;
using Applicacion.utils;
using Xamarin.Essentials;

namespace Applicacion.ViewModels
{
    public class TribunalViewModel : INotifyPropertyChanged
    {
        readonly HttpClient client;

        bool _isBusy;
        bool _internet;
        /// <summary>
        /// Both setters raise PropertyChanged only when the value actually changes, so assigning
        /// the current value is silent.
        /// </summary>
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

        public TribunalViewModel()
        {
            HttpClientHandler handler = new HttpClientHandler();
            client = new HttpClient(handler);

        }

        async void loguearse()
        {
            IsBusy = true;
            IsBusy = false;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// mostrarAlerta is async void, so callers cannot await the alert's dismissal.
        /// </summary>
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
