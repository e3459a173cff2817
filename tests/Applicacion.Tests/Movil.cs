using System;
using System.IO;
using Applicacion;
using Applicacion.utils;
using Host;
using Servidor;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Applicacion.Tests
{
    /// <summary>
    /// The phone (the host's own classes) and the court's web service on 127.0.0.1; each test
    /// starts the app anew on a fresh server and an empty data folder.
    /// </summary>
    public sealed class Movil : IDisposable
    {
        ServidorRest servidor;
        public Telefono Telefono { get; }
        /// <summary>The server of the current start.</summary>
        public ServidorRest Servidor => servidor;

        public Movil()
        {
            Environment.SetEnvironmentVariable("APPLICACION_DATA", Path.Combine(Path.GetTempPath(), "Applicacion.Tests." + Guid.NewGuid().ToString("N")));
            Telefono = Telefono.Encender();
        }

        /// <summary>A first start: no data kept from an earlier test, the network up.</summary>
        public Telefono Nuevo()
        {
            servidor?.Dispose();
            servidor = new ServidorRest();
            Globales.GBLstrUrlWebservice = servidor.Start() + "mobile/rest/?u=API_USER_PLACEHOLDER&p=";
            if (Directory.Exists(Telefono.CarpetaDatos))
                Directory.Delete(Telefono.CarpetaDatos, true);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Telefono.Dialogos.Clear();
            Telefono.Respuestas.Clear();
            Telefono.Arrancar<App>();
            return Telefono;
        }

        public void Dispose() => servidor?.Dispose();
    }

    [CollectionDefinition("app")]
    public class ColeccionApp : ICollectionFixture<Movil>
    {
    }
}
