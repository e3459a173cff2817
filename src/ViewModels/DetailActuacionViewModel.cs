/*
 * Holds busy and connectivity flags with change notification for the view of a single proceeding,
 * plus an HTTP client created in the constructor.
 */
using System;
using System.Net.Http;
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
    public class DetailActuacionViewModel : INotifyPropertyChanged
    {

        private readonly HttpClient client;
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Skipping unchanged values keeps PropertyChanged from firing for assignments that
                // change nothing.
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            set
            {
                if (_internet == value)
                    return;
                _internet = value;
                OnPropertyChanged("Internet");
            }
        }
        public DetailActuacionViewModel()
        {
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);
        }

        async void loguearse()
        {
            // Both assignments run with no await between them, so listeners get a true and then a
            // false notification back to back.
            IsBusy = true;
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Callers cannot await this async void method. The alert is shown on the current main
        /// page.
        /// </summary>
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
