// The host stand-in's start: runs the app on this machine as a phone would, against the
// replacement of the court's web service (stubs/Servidor) on 127.0.0.1, prints the home screen,
// then goes to each Shell route given (//siaf, //acerca, ...) and prints what it shows.
using System;
using Applicacion.utils;
using Servidor;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var servidor = new ServidorRest())
            {
                Globales.GBLstrUrlWebservice = servidor.Start() + "mobile/rest/?u=API_USER_PLACEHOLDER&p=";
                var telefono = Telefono.Encender();
                telefono.Arrancar<Applicacion.App>();
                Console.WriteLine(telefono.Pantalla());
                foreach (var ruta in args)
                {
                    telefono.Ir(ruta);
                    Console.WriteLine(telefono.Pantalla());
                }
            }
            return 0;
        }
    }
}
