// Part of the host stand-in (the phone's Xamarin.Forms platform): what a platform project hands
// Xamarin.Forms on a device: IPlatformServices, the animation ticker, the system resources and the
// store of Application.Properties. There are no renderers: nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public sealed class Plataforma : IPlatformServices
    {
        readonly HiloUI hilo;
        static readonly HttpClient http = new HttpClient();

        public Plataforma(HiloUI hilo)
        {
            this.hilo = hilo;
        }

        /// <summary>"Android" unless a test says "iOS".</summary>
        public string RuntimePlatform { get; set; } = Device.Android;
        public bool IsInvokeRequired => !hilo.EnHilo;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => hilo.Post(_ => action(), null);

        public Ticker CreateTicker() => new Reloj(hilo);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: case NamedSize.Title: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Almacen();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[abre] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => hilo.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
        }

        /// <summary>No native control measures itself here; a fixed small size keeps layouts going.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 20));
    }

    /// <summary>The animation ticker: a frame every 16 ms on the UI thread while animations run.</summary>
    sealed class Reloj : Ticker
    {
        readonly HiloUI hilo;
        Timer timer;

        public Reloj(HiloUI hilo)
        {
            this.hilo = hilo;
        }

        protected override void EnableTimer()
        {
            var inicio = DateTime.UtcNow;
            timer = new Timer(_ => hilo.Post(__ => SendSignals((long)(DateTime.UtcNow - inicio).TotalMilliseconds), null), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class RecursosDelSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a file of the app's data folder; its tasks complete at once,
    /// since Xamarin.Forms waits on them on the UI thread.</summary>
    sealed class Propiedades : IDeserializer
    {
        static readonly JsonSerializerSettings formato = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };

        public static string Archivo => Path.Combine(Telefono.CarpetaDatos, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> propiedades = new Dictionary<string, object>();
            if (File.Exists(Archivo))
                propiedades = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Archivo), formato);
            return Task.FromResult(propiedades);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Telefono.CarpetaDatos);
            File.WriteAllText(Archivo, JsonConvert.SerializeObject(properties, formato));
            return Task.CompletedTask;
        }
    }
}
