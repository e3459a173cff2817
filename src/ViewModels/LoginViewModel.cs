/*
 * Holds the login page's busy and no-connection flags, each raising PropertyChanged only when its
 * value actually changes, and creates an HttpClient in the constructor.
 */
using Applicacion.utils;
using Plugin.FirebasePushNotification;
using System;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Applicacion.ViewModels
{
    public class LoginViewModel: INotifyPropertyChanged
    {
        HttpClient client;

        bool _isBusy;
        /// <summary>
        /// The early return on an equal value keeps bindings from being notified twice for one
        /// state.
        /// </summary>
        public bool IsBusy {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        bool _internet;
        /// <summary>
        /// Follows the same equality check as IsBusy.
        /// </summary>
        public bool Internet
        {
            get { return _internet; }
            set
            {
                if (_internet == value)
                    return;

                _internet = value;
                OnPropertyChanged(nameof(Internet));
            }
        }

        public LoginViewModel() {
            var clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);
        }

        async void loguearse() {
            this.IsBusy = true;
            this.IsBusy = false;

        }


        /// <summary>
        /// Raised only by the two flag setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the compiler supplies the calling member's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        

        /// <summary>
        /// Being async void, callers continue without waiting for the alert to be dismissed.
        /// </summary>
        async private void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
