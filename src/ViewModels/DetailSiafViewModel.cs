/*
 * Queries the service's siaf class with a clave and fondo, exposes the returned record, its saldos
 * and its beneficiaries, and opens a URL from a second query in the browser. The constructor
 * stores Clave and Fondo, starts consultaSiafVM without awaiting it, and creates
 * descargarEstadoCmd. The command calls mostrarPDF, which reads Tipo, Clave, Fondo and
 * listBeneficiarios as left by the first query. It picks an identifier and passes it to
 * generarPDF, so the command gives a useful result only after the query has finished. Descarga
 * tells the view whether a download is available.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;


namespace Applicacion.ViewModels
{
    public class DetailSiafViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The parameter is turned into a string with ToString; mostrarPDF uses it only when Tipo
        /// is "2".
        /// </summary>
        public ICommand descargarEstadoCmd { get; private set; }

        public ObservableCollection<saldosRestSiaf> listSaldosSiaf { get; set; }

        /// <summary>
        /// Starts as an empty list on each query and is replaced by the response's beneficiarios
        /// list when that list has entries.
        /// </summary>
        public List<beneficiariosRestSiaf> listBeneficiarios { get; set; }

        /// <summary>
        /// Set to true for tipo "2" or when there are beneficiaries, and set to false by mostrarPDF
        /// when Tipo is any value other than "1" or "2".
        /// </summary>
        bool descarga; //false
        public bool Descarga
        {
            get { return descarga; }
            set { descarga = value; OnPropertyChanged("Descarga"); }
        }

        string ident;
        public string Ident
        {
            get { return ident; }
            set { ident = value; OnPropertyChanged("Ident"); }
        }

        string nombre;
        public string Nombre
        {
            get { return nombre; }
            set { nombre = value; OnPropertyChanged("Nombre"); }
        }
        
        string descripcionTipo;
        public string DescripcionTipo
        {
            get { return descripcionTipo; }
            set { descripcionTipo = value; OnPropertyChanged("DescripcionTipo"); }
        }

        string expediente;
        public string Expediente
        {
            get { return expediente; }
            set { expediente = value; OnPropertyChanged("Expediente"); }
        }

        string nombreJuzgado;
        public string NombreJuzgado
        {
            get { return nombreJuzgado; }
            set { nombreJuzgado = value; OnPropertyChanged("NombreJuzgado"); }
        }

        string tipo;
        public string Tipo
        {
            get { return tipo; }
            set { tipo = value; OnPropertyChanged("Tipo"); }
        }

        string pclave;
        /// <summary>
        /// mostrarPDF uses the first 12 characters of this value as the expediente key.
        /// </summary>
        public string Clave
        {
            get { return pclave; }
            set { pclave = value; OnPropertyChanged("Clave"); }
        }

        string pfondo;
        public string Fondo
        {
            get { return pfondo; }
            set { pfondo = value; OnPropertyChanged("Fondo"); }
        }

        public string urlEstado = "";
        private readonly HttpClient client;

        #region Indicador "Cargando...."
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { if (_isBusy == value) return; _isBusy = value; OnPropertyChanged("IsBusy"); }
        }
        #endregion

        #region mostrarMensaje SinResultados

        bool _isShow;
        /// <summary>
        /// Set to false when a query starts and to true only when the try block finishes without an
        /// exception; generarPDF also sets it to false when offline.
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set { if (_isShow == value) return; _isShow = value; OnPropertyChanged("IsShow"); }
        }

        #region internet OnOff
        bool _internet;
        public bool Internet
        {
            get { return _internet; }
            // True marks a failed connectivity check; false is set once the check passes.
            set { if (_internet == value) return; _internet = value; OnPropertyChanged("Internet"); }
        }
        #endregion

        #endregion

        public DetailSiafViewModel(string clave, string fondo)
        {
            #region Uso SSL
            client = new HttpClient();
            #endregion

            // Stored before the query starts, because mostrarPDF reads Clave and Fondo rather than
            // the constructor arguments.
            Clave = clave;
            Fondo = fondo;

            // Not awaited, so the command below can run before Tipo and listBeneficiarios are
            // filled.
            consultaSiafVM(clave, fondo);

            descargarEstadoCmd = new Command((parameter) =>
            {
                // A null parameter gives an empty identUsr.
                string identUsr = "";
                if (parameter != null)
                {
                    identUsr = parameter.ToString();
                }
                mostrarPDF(identUsr);
            });
        }

        private async void consultaSiafVM(string clave, string fondo)
        {
            IsBusy = true;
            IsShow = false;

            string datosVisita = @",""dataVisita"":{";
            datosVisita += @"""identificador"":""" + App.id + @""",";
            datosVisita += @"""fabricante"":""" + DeviceInfo.Manufacturer + @""",";
            datosVisita += @"""modelo"":" + utils.Globales.GBLValorJson(DeviceInfo.Model) + @",";
            datosVisita += @"""plataforma"":""" + DeviceInfo.Platform.ToString() + @""",";
            datosVisita += @"""version"":""" + DeviceInfo.VersionString + @"""";
			datosVisita += @"}";

            // clave and fondo are inserted between quotes as given; the URL is built before the
            // connectivity check.
            string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"": ""siaf"",""accion"":""validaSiaf"",""clave"":""" + clave + @""",""idfondo"":""" + fondo + @"""";
            url += datosVisita;
            url += @"}";

            // Both collections are created before the try, so they are non-null even when offline
            // or after an error.
            listSaldosSiaf = new ObservableCollection<saldosRestSiaf>();
            listBeneficiarios = new List<beneficiariosRestSiaf>();

            try
            {
                Globales global = new Globales();
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    return;
                }
                Internet = false;

                var content = await client.GetStringAsync(url);
                resultRestSiaf ObjSiaf = JsonConvert.DeserializeObject<resultRestSiaf>(content);
                if (ObjSiaf.status == "success")
                {
                    // Only the first data item is read. For tipo "2", Descarga is set and the
                    // beneficiary check is skipped. For tipo "1" with three beneficiaries,
                    // Descarga becomes true and listBeneficiarios holds those three.
                    foreach (var item in ObjSiaf.data)
                    {
                        Ident = item.id;
                        Nombre = item.nombre;
                        DescripcionTipo = item.descripcionTipo;
                        Expediente = item.expediente;
                        NombreJuzgado = item.nombreJuzgado;
                        Tipo = item.tipo;

                        if (item.tipo == "2")
                        {
                            Descarga = true;
                            break;
                        }

                        if (ObjSiaf.beneficiarios.Count > 0)
                        {
                            Descarga = true;
                            listBeneficiarios = ObjSiaf.beneficiarios;
                        }
                        break;
                    }
                    // Copies only estatus, tipoPago and monto into new saldosRestSiaf objects.
                    foreach (var item in ObjSiaf.saldos)
                    {
                        listSaldosSiaf.Add(new saldosRestSiaf
                        {
                            estatus = item.estatus,
                            tipoPago = item.tipoPago,
                            monto = item.monto,
                        });
                    }
                }
                else
                {
                    // Not awaited, so the lines below run while the alert is still open.
                    mostrarAlerta("Alerta", "Error en la consulta: " + ObjSiaf.msg, "OK");
                }
                // IsShow is set only on the success path of the try; an exception clears IsBusy
                // in the catch.
                IsBusy = false;
                IsShow = true;
            }
            catch (Exception ex)
            {
                // The busy flag is cleared here because the IsBusy = false inside the try is
                // skipped after an exception.
                IsBusy = false;
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }

        }

        #region Notificacion Cambios en las propiedades
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
        /// <summary>
        /// async void and called without await from mostrarPDF; it asks for consultaEstadoCuenta
        /// with expediente, ident and fondo, and sends no dataVisita block.
        /// </summary>
        private async void generarPDF(string expediente, string ident, string fondo)
        {
            IsBusy = true;
            string url = utils.Globales.GBLstrUrlWebservice + @"{""clase"": ""siaf"",""accion"":""consultaEstadoCuenta"",""expediente"":""" + expediente + @"""";
            url += @",""ident"":""" + ident + @"""";
            url += @",""idfondo"":""" + fondo + @"""";
            url += @"}";
            try
            {
                Globales global = new Globales();
                // Unlike the offline path in consultaSiafVM, this one also hides IsShow.
                if (!(global.ValidarInternet()))
                {
                    IsBusy = false;
                    Internet = true;
                    IsShow = false;
                    return;
                }
                Internet = false;

                var content = await client.GetStringAsync(url);
                resultRestEdoCuenta ObjEdoCuenta = JsonConvert.DeserializeObject<resultRestEdoCuenta>(content);
                
                if (ObjEdoCuenta.status == "success")
                {
                    foreach (var item in ObjEdoCuenta.data)
                    {
                        // Opens only the first item's ruta in the browser; an empty data array
                        // does nothing and shows no alert.
                        await Browser.OpenAsync(item.ruta);
                        break;
                    }
                }
                else
                {
                    mostrarAlerta("Alerta", "Error en la consulta: " + ObjEdoCuenta.msg, "OK");
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Clave must have at least 12 characters or Substring throws; for example, a 15-character
        /// clave keeps its first 12.
        /// </summary>
        private async Task mostrarPDF(string identUsr)
        {
            string cveExpediente = Clave.Substring(0,12);
            // Tipo "2" sends the identifier that came in as the command parameter.
            if (Tipo == "2")
            {
                generarPDF(cveExpediente, identUsr, Fondo);
            }
            else if (Tipo == "1")
            {
                // With more than one beneficiary, their names go into an action sheet. The chosen
                // text is matched back to a beneficiary, and the first one with that name supplies
                // the id, so duplicate names resolve to the first entry.
                if (listBeneficiarios.Count > 1)
                {
                    List<string> ncompleto = new List<string>();
                    foreach (var item in listBeneficiarios)
                    {
                        ncompleto.Add(item.beneficiario);
                    }
                    string[] benefOpcs = ncompleto.ToArray();

                    var action = await Application.Current.MainPage.DisplayActionSheet("Beneficiario", "Cancelar", null, benefOpcs);

                    foreach (var item in listBeneficiarios)
                    {
                        if (action == item.beneficiario)
                        {
                            string identificador = item.id;
                            generarPDF(cveExpediente, identificador, Fondo);
                            break;
                        }
                    }
                }
                else
                {
                    // With a single beneficiary, its id is used with no prompt; this branch reads
                    // index 0, so it needs at least one entry.
                    string identificador = listBeneficiarios[0].id;
                    generarPDF(cveExpediente, identificador, Fondo);
                }
            }
            else
            {
                // Any Tipo other than "1" or "2" hides the download by clearing Descarga.
                Descarga = false;
            }
        }
    }
}
