// Part of the host stand-in (the phone's Xamarin.Forms platform): starts the app as a phone does
// and lets a person (or a test) use it: it shows the pages (IsPlatformEnabled, as a renderer
// does), answers alerts and action sheets, and raises the controls' own events.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>An alert or action sheet the app showed, and what was answered.</summary>
    public class Dialogo
    {
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
        public string[] Botones { get; set; }
        public string Respuesta { get; set; }
        public override string ToString() => Titulo + ": " + Mensaje + " [" + string.Join("/", Botones.Where(b => b != null)) + "] -> " + Respuesta;
    }

    public sealed class Telefono
    {
        static Telefono encendido;

        /// <summary>The app's data folder, where Preferences and Application.Properties are kept.</summary>
        public static string CarpetaDatos => Path.GetDirectoryName(Xamarin.Essentials.Preferences.FilePath);

        public HiloUI Hilo { get; }
        public Plataforma Plataforma { get; }
        public Application App { get; private set; }
        public List<Dialogo> Dialogos { get; } = new List<Dialogo>();
        /// <summary>Answers for the next alerts (true/false or the button's text) and action sheets (the option's text).</summary>
        public Queue<object> Respuestas { get; } = new Queue<object>();
        int httpEnCurso;
        readonly Peticiones peticiones;
        DateTime ultimaHttp = DateTime.UtcNow;

        Telefono()
        {
            Hilo = new HiloUI();
            Plataforma = new Plataforma(Hilo);
            Hilo.Invocar(() =>
            {
                Device.PlatformServices = Plataforma;
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, RecursosDelSistema>();
                DependencyService.Register<IDeserializer, Propiedades>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, Alerta);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, HojaDeAcciones);
            });
            peticiones = new Peticiones { AlCambiar = ContarHttp };
        }

        /// <summary>Xamarin.Forms keeps its platform in statics, so a process has one phone.</summary>
        public static Telefono Encender() => encendido ?? (encendido = new Telefono());

        /// <summary>Starts the app (again, as after a restart) and waits for its first screen.</summary>
        public Application Arrancar<TApp>() where TApp : Application, new()
        {
            App = Hilo.Invocar(() =>
            {
                var app = new TApp();
                app.DescendantAdded += (s, e) => Mostrar(e.Element);
                Mostrar(app.MainPage);
                if (app.MainPage is Shell shell)
                {
                    shell.Navigated += (s, e) => Mostrar(shell.CurrentPage);
                    Mostrar(shell.CurrentPage); // the first screen, shown before anyone looks at it
                }
                ((IPageController)app.MainPage).SendAppearing();
                return (Application)app;
            });
            Esperar();
            return App;
        }

        void Mostrar(Element elemento)
        {
            if (elemento is Page pagina)
                pagina.IsPlatformEnabled = true;
            if (elemento != null)
                foreach (var hijo in ((IElementController)elemento).LogicalChildren)
                    Mostrar(hijo);
        }

        void ContarHttp(bool empieza)
        {
            if (empieza)
                Interlocked.Increment(ref httpEnCurso);
            else
                Interlocked.Decrement(ref httpEnCurso);
            ultimaHttp = DateTime.UtcNow;
        }

        /// <summary>Waits until the screen settles: nothing queued on the UI thread and no request in flight for a while.</summary>
        public void Esperar(int maximoMs = 20000)
        {
            var limite = DateTime.UtcNow.AddMilliseconds(maximoMs);
            while (DateTime.UtcNow < limite)
            {
                var ultima = Hilo.UltimaActividad > ultimaHttp ? Hilo.UltimaActividad : ultimaHttp;
                if (!Hilo.Ocupado && Volatile.Read(ref httpEnCurso) == 0 && DateTime.UtcNow - ultima > TimeSpan.FromMilliseconds(250))
                    return;
                Thread.Sleep(20);
            }
        }

        void Alerta(Page pagina, AlertArguments a)
        {
            object respuesta = Respuestas.Count > 0 ? Respuestas.Dequeue() : true;
            bool acepta = respuesta is string texto ? texto == a.Accept : (bool)respuesta;
            Anotar(new Dialogo { Titulo = a.Title, Mensaje = a.Message, Botones = new[] { a.Accept, a.Cancel }, Respuesta = acepta ? a.Accept ?? a.Cancel : a.Cancel });
            Hilo.Post(_ => a.SetResult(acepta), null);
        }

        void HojaDeAcciones(Page pagina, ActionSheetArguments a)
        {
            var botones = a.Buttons.ToArray();
            string respuesta = Respuestas.Count > 0 ? (string)Respuestas.Dequeue() : botones.FirstOrDefault();
            Anotar(new Dialogo { Titulo = a.Title, Mensaje = "", Botones = botones.Concat(new[] { a.Cancel, a.Destruction }).ToArray(), Respuesta = respuesta });
            Hilo.Post(_ => a.SetResult(respuesta), null);
        }

        void Anotar(Dialogo dialogo)
        {
            lock (Dialogos)
                Dialogos.Add(dialogo);
            Console.WriteLine("[alerta] " + dialogo);
        }

        public Dialogo UltimoDialogo
        {
            get { lock (Dialogos) return Dialogos.LastOrDefault(); }
        }

        public Shell Shell => (Shell)App.MainPage;

        /// <summary>The page on screen: the top of the current section's stack, modal pages included.</summary>
        public Page Pagina => Hilo.Invocar(() =>
        {
            var pagina = Shell.CurrentPage;
            var modales = Shell.Navigation.ModalStack;
            if (modales.Count > 0)
                pagina = modales[modales.Count - 1];
            Mostrar(pagina);
            return pagina;
        });

        public string Pantalla() => Hilo.Invocar(() => Host.Pantalla.Texto(Pagina));

        /// <summary>Goes to a Shell route, as the flyout or a link does, and waits for the screen.</summary>
        public void Ir(string ruta)
        {
            var tarea = Hilo.Invocar(() => Shell.GoToAsync(ruta));
            Terminar(tarea);
        }

        /// <summary>A tap on an item or menu item of the Shell's flyout, by its title.</summary>
        public void Menu(string titulo) => EnUI(() =>
        {
            var controlador = (IShellController)Shell;
            var elemento = controlador.GenerateFlyoutGrouping().SelectMany(grupo => grupo)
                .First(e => (e as BaseShellItem)?.Title == titulo || (e as MenuItem)?.Text == titulo);
            controlador.OnFlyoutItemSelected(elemento);
        });

        /// <summary>The phone's back button.</summary>
        public void Atras()
        {
            Hilo.Invocar(() => Shell.SendBackButtonPressed());
            Esperar();
        }

        void Terminar(Task tarea)
        {
            if (!tarea.Wait(20000))
                throw new TimeoutException("La navegación no terminó");
            Esperar();
        }

        /// <summary>A control of the page on screen, by its x:Name.</summary>
        public T Control<T>(string nombre) where T : Element => Hilo.Invocar(() =>
        {
            var pagina = Pagina;
            return pagina.FindByName<T>(nombre) ?? Host.Pantalla.Visibles(pagina).OfType<T>().FirstOrDefault(e => e.StyleId == nombre)
                ?? throw new InvalidOperationException("No hay " + nombre + " en " + pagina.GetType().Name);
        });

        /// <summary>The visible controls of a kind on the page on screen, list rows included.</summary>
        public List<T> Controles<T>(Func<T, bool> condicion = null) where T : Element =>
            Hilo.Invocar(() => Host.Pantalla.Visibles(Pagina).OfType<T>().Where(c => condicion == null || condicion(c)).ToList());

        public Button Boton(string texto) => Controles<Button>(b => b.Text == texto).FirstOrDefault()
            ?? throw new InvalidOperationException("No hay botón " + texto);

        public void Pulsar(string texto) => Pulsar(Boton(texto));

        /// <summary>A Button's or ImageButton's tap: pressed, released, clicked.</summary>
        public void Pulsar(Element boton) => EnUI(() =>
        {
            var control = (IButtonController)boton;
            control.SendPressed();
            control.SendReleased();
            control.SendClicked();
        });

        /// <summary>A tap on a toolbar item of the page on screen (of a NavigationPage's current page).</summary>
        public void Herramienta(string texto) => EnUI(() =>
        {
            var pagina = Pagina is NavigationPage navegacion ? navegacion.CurrentPage : Pagina;
            ((IMenuItemController)pagina.ToolbarItems.First(t => t.Text == texto)).Activate();
        });

        /// <summary>A tap on a view's TapGestureRecognizer.</summary>
        public void Tocar(View vista) => EnUI(() =>
        {
            foreach (var toque in vista.GestureRecognizers.OfType<TapGestureRecognizer>())
                toque.SendTapped(vista);
        });

        public void Escribir(InputView campo, string texto) => EnUI(() => campo.Text = texto);

        /// <summary>The search key of a SearchBar's keyboard.</summary>
        public void Buscar(SearchBar barra, string texto)
        {
            Escribir(barra, texto);
            EnUI(() => ((ISearchBarController)barra).OnSearchButtonPressed());
        }

        public void Elegir(Picker lista, string opcion) => EnUI(() =>
        {
            var indice = lista.Items.IndexOf(opcion);
            if (indice < 0)
                throw new InvalidOperationException(opcion + " no está entre " + string.Join(", ", lista.Items));
            lista.SelectedIndex = indice;
        });

        public void Fecha(DatePicker calendario, DateTime fecha) => EnUI(() => calendario.Date = fecha);

        /// <summary>A tap on a ListView row.</summary>
        public void TocarFila(ListView lista, int fila) => EnUI(() =>
        {
            var celdas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            lista.NotifyRowTapped(fila, celdas[fila]);
        });

        /// <summary>Runs an action on the UI thread as the user's gesture, then waits for the screen to settle.</summary>
        public void EnUI(Action accion)
        {
            Hilo.Invocar(accion);
            Esperar();
        }

        /// <summary>
        /// Every HttpClient request, from the moment it is asked for to the end of its body:
        /// System.Net.Http writes these events on the caller's thread, before a new handler goes
        /// off to the thread pool to set itself up (its first request may start there much later).
        /// </summary>
        sealed class Peticiones : EventListener
        {
            public Action<bool> AlCambiar;

            protected override void OnEventSourceCreated(EventSource fuente)
            {
                if (fuente.Name == "System.Net.Http")
                    EnableEvents(fuente, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs evento)
            {
                if (evento.EventName == "RequestStart" || evento.EventName == "RequestStop")
                    AlCambiar?.Invoke(evento.EventName == "RequestStart");
            }
        }
    }
}
