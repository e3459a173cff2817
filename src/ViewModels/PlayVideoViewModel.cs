/*
 * Holds the busy and connectivity flags that a video page can bind to, with the same change
 * notifications as the other view models. The constructor only creates the HttpClient; no code
 * here sets Internet or sends a request.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;

namespace Applicacion.ViewModels
{
    public class PlayVideoViewModel : INotifyPropertyChanged
    {
        private readonly HttpClient client;

        private bool _isBusy = false;
        private bool _internet = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Setters raise PropertyChanged only when the value changes.
        /// </summary>
        public bool Internet
        {
            get { return _internet; }
            set
            {
                if (_internet != value)
                {
                    _internet = value;
                    OnPropertyChanged(nameof(Internet));
                }
            }
        }

        public PlayVideoViewModel()
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);
        }



        /// <summary>
        /// Sets IsBusy on and immediately off, so it ends with the same state it started with.
        /// </summary>
        private async void loguearse()
        {
            this.IsBusy = true;
            this.IsBusy = false;
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Shows a dialog on the main page without the caller waiting for it.
        /// </summary>
        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await App.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
