/*
 * Backs a page for choosing a subject and a court. On construction it loads the subject list and
 * the caller's authorized dependencies from the web service. Later, cargandoJuzgados fetches the
 * courts of one subject and keeps only those whose claveDependencia appears among the authorized
 * ones. Each request is a GET whose URL is the service base followed by a JSON object built by
 * string concatenation, read with Json.NET and accepted only on its expected status string. The
 * constructor starts both loads without awaiting them, so dependenciasAutorizadas stays empty
 * until its response arrives, and a cargandoJuzgados call before then adds no courts.
 */
using Applicacion.Models;
using Applicacion.utils;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Applicacion.ViewModels
{
    public class ExpedienteViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// One client is built in the constructor and shared by all three requests.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// Used only to log each request URL and its response through debugRest; the connectivity
        /// checks create their own Globales instances.
        /// </summary>
        public Globales global;

        /// <summary>
        /// Filled by cargandoMaterias with the subject id and name of each entry in a successful
        /// reply.
        /// </summary>
        public ObservableCollection<dataRestTribunalMaterias> materias { get; set; }
        public ObservableCollection<dataRestTribunalGestionesAutorizadas> gestionesAutorizadas { get; set; }
        /// <summary>
        /// Replaced with a new instance on each cargandoJuzgados call and holds only the courts
        /// that pass the authorization filter.
        /// </summary>
        public ObservableCollection<dataRestTribunalJuzgados> juzgados { get; set; }
        /// <summary>
        /// Holds only claveDependencia of each authorized entry, and serves as the filter that
        /// cargandoJuzgados applies to courts.
        /// </summary>
        public ObservableCollection<dataRestTribunalJuzgados> dependenciasAutorizadas { get; set; }

        string _dependenciaSeleccionada;
        /// <summary>
        /// Assigned once in the constructor; executing it calls buscarExpediente with no parameter.
        /// </summary>
        public ICommand buscarExpedientesCmd { get; private set; }

        

        public string dependenciaSeleccionada
        {
            get => _dependenciaSeleccionada;
            // The early return on an equal value means PropertyChanged fires only on a real
            // change, the same pattern every flag below follows.
            set
            {
                if (_dependenciaSeleccionada == value)
                    return;

                _dependenciaSeleccionada = value;
                OnPropertyChanged(nameof(dependenciaSeleccionada));
            }
        }

        bool _isBusy;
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
        /// <summary>
        /// True means the last connectivity check failed; each load sets it back to false once the
        /// check passes.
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


        bool _mostrarCtrls;
        /// <summary>
        /// Becomes true only when the authorized-dependency request returns at least one entry.
        /// </summary>
        public bool mostrarCtrls
        {
            get { return _mostrarCtrls; }
            set
            {
                if (_mostrarCtrls == value)
                    return;

                _mostrarCtrls = value;
                OnPropertyChanged(nameof(mostrarCtrls));
            }
        }

        bool _sinRegistros;
        /// <summary>
        /// Cleared at the start of traeDependenciasAutorizadas and set when that load ends with no
        /// authorized entries, including a reply whose status is not "true".
        /// </summary>
        public bool sinRegistros
        {
            get { return _sinRegistros; }
            set
            {
                if (_sinRegistros == value)
                    return;

                _sinRegistros = value;
                OnPropertyChanged(nameof(sinRegistros));
            }
        }

        /// <summary>
        /// The client must exist before the two loads start, because each runs synchronously up to
        /// its first await and uses it there.
        /// </summary>
        public ExpedienteViewModel()
        {
            var clientHandler = new HttpClientHandler();
            global = new Globales();
            client = new HttpClient(clientHandler);

            // The field already defaults to false, so the setter's equality check raises no event
            // here.
            mostrarCtrls = false;
            this.cargandoMaterias();
            this.traeDependenciasAutorizadas();
            // Gives the view an empty court collection before any subject has been chosen.
            this.juzgados = new ObservableCollection<dataRestTribunalJuzgados>();

            this.OnPropertyChanged("juzgados");


            buscarExpedientesCmd = new Command(() =>
            {
                this.buscarExpediente();
            });
        }

        /// <summary>
        /// Runs as async void, so any exception is caught inside and reported through
        /// mostrarAlerta. Every path ends with IsBusy set back to false.
        /// </summary>
        async void cargandoMaterias()
        {
            this.IsBusy = true;
            try
            {
                Applicacion.utils.Globales globales = new Globales();
                // Without a connection it returns before materias is created, so the property
                // keeps its earlier value, which is null on the first run.
                if (!globales.ValidarInternet())
                {
                    this.IsBusy = false;
                    this.Internet = true;
                    return;
                }

                this.Internet = false;
                // The closing brace is appended separately, giving base + {"clase":
                // "tribunal","accion":"consultaMaterias"}.
                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"tribunal\",\"accion\":\"consultaMaterias\"";
                strUrl += "}";

                materias = new ObservableCollection<dataRestTribunalMaterias>();
                var content = await client.GetStringAsync(strUrl);
                var posts = JsonConvert.DeserializeObject<resultRestTribunalMaterias>(content);
                if (posts.status == "success")
                {
                    foreach (var post in posts.data)
                    {
                        materias.Add(new dataRestTribunalMaterias()
                        {
                            idMateria = post.idMateria,
                            Materia = post.Materia
                        });
                    }
                }
                else
                {
                    // DisplayAlert's task completes on dismissal, so IsBusy stays true until the
                    // user closes this alert.
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + posts.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                // mostrarAlerta is not awaited, so IsBusy is cleared without waiting for the alert
                // to be dismissed.
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }


            this.IsBusy = false;
        }

         /// <summary>
         /// Sends the stored email and user name to get the dependencies this user is authorized
         /// for. The result decides whether mostrarCtrls or sinRegistros is raised.
         /// </summary>
         async void traeDependenciasAutorizadas()
        {
            this.IsBusy = true;
            this.sinRegistros = false;
            try
            {
                Applicacion.utils.Globales globales = new Globales();
                if (!globales.ValidarInternet())
                {
                    this.IsBusy = false;
                    this.Internet = true;
                    return;
                }

                this.Internet = false;

                string correo = "";
                // A missing key leaves the value as an empty string, which is still sent in the
                // request.
                if (Application.Current.Properties.ContainsKey("correo"))
                {
                    correo = Application.Current.Properties["correo"].ToString();
                }

                string nombreUsuario = "";
                if (Application.Current.Properties.ContainsKey("nombreUsuario"))
                {
                    nombreUsuario = Application.Current.Properties["nombreUsuario"].ToString();
                }

                // Values are escaped for the JSON and for the URL, so a quote, plus sign or
                // ampersand in the email or user name travels as it is.
                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"tribunal\",\"accion\":\"traeDependenciasAutorizadas_isirce\",\"CorreoElectronico\":" + utils.Globales.GBLValorJson(correo) + ",\"UsuarioSistema\":" + utils.Globales.GBLValorJson(nombreUsuario);
                strUrl += "}";

                dependenciasAutorizadas = new ObservableCollection<dataRestTribunalJuzgados>();
                string content = await client.GetStringAsync(strUrl);
                global.debugRest(strUrl, content);
                var posts = JsonConvert.DeserializeObject<resultRestTribunalJuzgados>(content);
                // Unlike the other loads, this reply counts as successful when its status is
                // "true", not "success".
                if (posts.status == "true")
                {
                    foreach (var post in posts.data)
                    {
                        // Only the key is copied; the names stay unset because cargandoJuzgados
                        // takes them from the court reply.
                        dependenciasAutorizadas.Add(new dataRestTribunalJuzgados()
                        {
                            claveDependencia = post.claveDependencia,
                        });
                    }
                }

                // An empty list here covers both an empty successful reply and a failed status,
                // and either way only sinRegistros is set.
                if (dependenciasAutorizadas.Count > 0)
                {
                    this.mostrarCtrls = true;
                }
                else
                {
                    this.sinRegistros = true;
                }
            }
            catch (Exception ex)
            {
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }
            this.IsBusy = false;
        }

        /// <summary>
        /// Public entry point the view calls with a subject id. It is a nested-loop filter: with
        /// courts A, B and C in the reply and authorized keys A and C, juzgados ends as A, C. A key
        /// listed twice among the authorized entries adds its court twice.
        /// </summary>
        public async void cargandoJuzgados(String idMateria)
        {
            this.IsBusy = true;
            try
            {
                Applicacion.utils.Globales globales = new Globales();
                if (!globales.ValidarInternet())
                {
                    this.IsBusy = false;
                    this.Internet = true;
                    return;
                }

                this.Internet = false;
                String strUrl = utils.Globales.GBLstrUrlWebservice + "{\"clase\": \"tribunal\",\"accion\":\"consultaJuzgados\",\"idMateria\":\"" + idMateria + "\"";
                strUrl += "}";

                juzgados = new ObservableCollection<dataRestTribunalJuzgados>();
                // The collection instance was replaced, so bindings need this notification to
                // pick up the new object, whatever the answer.
                this.OnPropertyChanged("juzgados");
                string content = await client.GetStringAsync(strUrl);
                global.debugRest(strUrl, content);
                var posts = JsonConvert.DeserializeObject<resultRestTribunalJuzgados>(content);
                // Status must be "success"; any other value shows the reply's msg and leaves
                // juzgados empty.
                if (posts.status == "success")
                {
                    foreach (var post in posts.data)
                    {
                            foreach (var postA in dependenciasAutorizadas)
                            {
                                if (postA.claveDependencia == post.claveDependencia)
                                {
                                    juzgados.Add(new dataRestTribunalJuzgados()
                                    {
                                        claveDependencia = post.claveDependencia,
                                        Dependencia = post.Dependencia,
                                        DependenciaAbreviado = post.DependenciaAbreviado,
                                        DependenciaCorto = post.DependenciaCorto
                                    });
                                }
                            }
                    }

                    // Reached only on a successful reply whose courts all failed the authorization
                    // filter.
                    if (juzgados.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Aviso", "No tiene gestiones autorizadas para la materia seleccionada.", "OK");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alerta", "Error en la consulta: " + posts.msg, "OK");
                }
            }
            catch (Exception ex)
            {
                mostrarAlerta("Error: ", ex.Message.ToString(), "Ok");
            }

            this.IsBusy = false;
        }

       

        async void buscarExpediente()
        {
        }
        async void loguearse()
        {
            this.IsBusy = true;
            this.IsBusy = false;

        }

        /// <summary>
        /// Raised by every flag setter and by the explicit juzgados notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass names explicitly; with no argument, the compiler supplies the calling
        /// member's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Being async void, callers cannot await it, so their code continues while the alert is
        /// open.
        /// </summary>
        async private void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
