/*
 * Fetches the agreements published by one court for a given date and exposes them to a bound view,
 * together with the court name and a heading. The constructor sets the heading text and starts the
 * load, which keeps running after the constructor returns. IsBusy, Internet and sinRegistros tell
 * the view whether it is loading, offline or has nothing to show.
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
    public class DetailAgoraViewModel : INotifyPropertyChanged
    {
        private readonly HttpClient client;
        bool _isBusy;
        public string nombreDep { get; set; }
        public string fechaConsulta { get; set; }
        public ObservableCollection<dataRestAgora> listAgora { get; set; }
        bool _internet;
        bool _sinRegistros;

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

        public bool sinRegistros
        {
            get { return _sinRegistros; }
            set
            {
                if (_sinRegistros == value)
                    return;
                _sinRegistros = value;
                OnPropertyChanged("sinRegistros");
            }
        }

        public DetailAgoraViewModel(dataRestAgoraJuzgados objDataJuzgado, string fechaAgora)
        {
            nombreDep = objDataJuzgado.nombre;
            // For a date string d, the heading reads "Acuerdos del d". The string is used as
            // given, without parsing.
            fechaConsulta = "Acuerdos del " + fechaAgora;
            var handler = new HttpClientHandler();
            client = new HttpClient(handler);
            cargandoAcuerdosAgora(objDataJuzgado, fechaAgora);
        }

        async void cargandoAcuerdosAgora(dataRestAgoraJuzgados objDataJuzgado, string fechaAgora)
        {
            IsBusy = true;
            sinRegistros = false;
            //DATOS DEL USUARIO
            string dataJsonVisita = ",\"dataVisita\":{";
            dataJsonVisita += "\"identificador\":\"" + App.id + "\",";
            dataJsonVisita += "\"fabricante\":\"" + DeviceInfo.Manufacturer + "\",";
            dataJsonVisita += "\"modelo\":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + ",";
            dataJsonVisita += "\"plataforma\":\"" + DeviceInfo.Platform.ToString() + "\",";
            dataJsonVisita += "\"version\":\"" + DeviceInfo.VersionString + "\"";
            dataJsonVisita += "}";
            try
            {
                Globales oGlobales = new Globales();
                if (!oGlobales.ValidarInternet())
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;
                // Unlike the device block, id, fecha and dsn are placed between literal quotes as
                // they are. The dataVisita fragment then adds its leading comma, and the final
                // brace closes the object.
                var apiUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"agora\",\"accion\":\"consultaAgora\",\"id\":\"" + objDataJuzgado.id + "\",\"fecha\":\"" + fechaAgora + "\",\"dsn\":\"" + objDataJuzgado.dsn + "\"";
                apiUrl += dataJsonVisita;
                apiUrl += "}";
                // Created before the request, so the empty-result check below has a collection to
                // count even when the status is not success.
                listAgora = new ObservableCollection<dataRestAgora>();
                var content = await client.GetStringAsync(apiUrl);
                var result = JsonConvert.DeserializeObject<resultRestAgora>(content);
                if (result.status == "success")
                {
                    foreach (var Agora in result.data)
                    {
                        listAgora.Add(new dataRestAgora
                        {
                            numero = Agora.numero,
                            documento = Agora.documento,
                            nombre = Agora.nombre,
                            juicio = Agora.juicio,
                            resolucion = Agora.resolucion
                        });
                    }
                }
                // Covers both a non-success status and a success with no rows, since neither adds
                // items. Exceptions skip this check and leave sinRegistros false.
                if (listAgora.Count == 0)
                {
                    sinRegistros = true;
                }
            }
            catch (Exception)
            {
                // The exception details are dropped and a fixed message is shown. The alert is not
                // awaited, so IsBusy is cleared right after.
                mostrarAlerta("Error", "No se pudo obtener los acuerdos para la fecha seleccionada.", "Ok");
            }
            // One reset serves both the success and error paths. The offline return clears IsBusy
            // itself.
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
