// Stands in for the court's web service: a replacement written for running and testing the app on
// this machine. This is the standalone entry point:
//   dotnet run --project stubs/Servidor -- --port 5080   [--datos path/to/datos.json]
// The port comes from --port N, else the SERVIDOR_PUERTO environment variable, else 0 (any free
// port). It prints "Servidor en http://127.0.0.1:PORT/" and runs until Ctrl+C or until killed.
using System;
using System.Globalization;
using System.Threading;

namespace Servidor;

internal static class Programa
{
    static int Main(string[] args)
    {
        int puerto = 0;
        string datos = null;
        int.TryParse(Environment.GetEnvironmentVariable("SERVIDOR_PUERTO"), NumberStyles.Integer, CultureInfo.InvariantCulture, out puerto);
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--port=")) puerto = int.Parse(args[i].Substring(7), CultureInfo.InvariantCulture);
            else if (args[i] == "--port" && i + 1 < args.Length) puerto = int.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--datos" && i + 1 < args.Length) datos = args[++i];
            else { Console.Error.WriteLine("Uso: Servidor [--port N] [--datos datos.json]"); return 2; }
        }
        using (var servidor = new ServidorRest(datos))
        {
            Console.WriteLine("Servidor en " + servidor.Start(puerto));
            Console.Out.Flush();
            var fin = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; fin.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (o, e) => fin.Set();
            fin.Wait();
        }
        return 0;
    }
}
