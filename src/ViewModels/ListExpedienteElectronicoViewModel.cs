/*
 * Turns an already fetched reply of authorized filings into display rows. The constructor makes no
 * request and fills listExpedientes synchronously, and only when the reply's status is "success".
 * Each row keeps the raw fields and adds display strings: a prefixed presentation date, a prefixed
 * trial type, and the parties split into a promovente list and a demandado list.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Applicacion.ViewModels
{
    public class ListExpedienteElectronicoViewModel : INotifyPropertyChanged
    {
        HttpClient client;
        /// <summary>
        /// Created in the constructor; it stays empty when the reply's status is anything other
        /// than "success".
        /// </summary>
        public ObservableCollection<dataRestExpedientes> listExpedientes { get; set; }

        bool _isBusy;
        /// <summary>
        /// Notifies only on a real change, as does Internet below.
        /// </summary>
        public bool IsBusy
        {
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


        /// <summary>
        /// The argument must be non-null; its status and data are read directly.
        /// </summary>
        public ListExpedienteElectronicoViewModel(resultRestTribunalGestionesAutorizadas posts) {
            // Already false by default, so no event is raised.
            this.Internet = false;

            var clientHandler = new HttpClientHandler();
            client = new HttpClient(clientHandler);

            listExpedientes = new ObservableCollection<dataRestExpedientes>();
            if (posts.status == "success")
            {
                foreach (var post in posts.data)
                {
                    // Splits on carriage return only, so with CRLF text "A (ACTOR)\r\nB
                    // (DEMANDADO)" the second part keeps its leading "\n".
                    var partesArray = post.Partes.Split('\r');
                    List<String> partesA = new List<string>();
                    List<String> partesB = new List<string>();
                    foreach (var parte in partesArray)
                    {
                        // The check is greater than zero, so a part that begins with "(DEMANDADO)"
                        // at index 0 goes to the promovente side, as does any part without the
                        // marker.
                        if (parte.IndexOf("(DEMANDADO)") > 0)
                        {
                            partesB.Add(parte);
                        }
                        else
                        {
                            partesA.Add(parte);
                        }
                    }

                    var partesAp = partesA.ToArray();
                    var partesBp = partesB.ToArray();

                    // Parties are joined with a bare comma, for example "A,B". The id and
                    // idGestion fields both take idGestion, descripcion takes TipoGestion, and
                    // numeroAnio takes Descripcion.
                    listExpedientes.Add(new dataRestExpedientes()
                    {
                        id = post.idGestion,
                        descripcion = post.TipoGestion,
                        numeroAnio = post.Descripcion,
                        fechaPresentacion = "FECHA DE PRESENTACIÓN: " + post.FPresentacion,
                        promovente = String.Join(",", partesAp),
                        demandado = String.Join(",",partesBp),
                        tipo = "TIPO DE JUICIO: " + post.Tramite,
                        dependencia = post.Dependencia,
                        idRecepcion = post.idRecepcion,
                        idGestion = post.idGestion,
                        numero = post.numero,
                        anio = post.anio,
                        iddependencia = post.iddependencia,
                        claveTipoGestion = post.claveTipoGestion,
                        TipoGestion = post.TipoGestion,
                        Descripcion = post.Descripcion,
                        FPresentacion = post.FPresentacion,
                        FHPresentacion = post.FHPresentacion,
                        FolioRecepcion = post.FolioRecepcion,
                        AnioRecepcion = post.AnioRecepcion,
                        Materia = post.Materia,
                        Proceso = post.Proceso,
                        Tramite = post.Tramite,
                        Dependencia = post.Dependencia,
                        Partes = post.Partes,
                    });
                }

            }
        }

        async void loguearse()
        {
            this.IsBusy = true;
            this.IsBusy = false;

        }

        /// <summary>
        /// Raised by the IsBusy and Internet setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the compiler supplies the calling member's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Being async void, callers continue without waiting for the alert to close.
        /// </summary>
        async private void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }

    }
}
