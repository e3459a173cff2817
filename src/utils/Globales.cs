/*
 * Holds the web service base URL, a helper that turns a value into an escaped JSON string for that
 * URL, a connectivity check, and a fire-and-forget visit registration. Requests are GETs whose
 * whole JSON object is appended after p= of GBLstrUrlWebservice. GBLRegistraVisitaAsync builds its
 * own dataVisita fragment, adds the caller's extra members, and sends the request, ignoring the
 * response.
 */
using Applicacion.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Applicacion.utils
{
public class Globales
    {

        readonly HttpClient client;
        /// <summary>
        /// This is static and writable. Every request builder appends its JSON directly to it, so
        /// the value has to keep ending in p=.
        /// </summary>
        public static string GBLstrUrlWebservice = "https://services.example/mobile/rest/?u=API_USER_PLACEHOLDER&p=";

        /// <summary>
        /// A text as a JSON string value, escaped for the p parameter of the URL; null goes as an
        /// empty string.
        /// </summary>
        public static string GBLValorJson(string valor) => Uri.EscapeDataString(JsonConvert.ToString(valor ?? ""));

        public Globales() {
            HttpClientHandler handler = new HttpClientHandler();
            client = new HttpClient(handler);
        }

        /// <summary>
        /// Returns true only for NetworkAccess.Internet; ConstrainedInternet, Local, None and
        /// Unknown all count as offline.
        /// </summary>
        public Boolean ValidarInternet()
        {
            Boolean Internet = false;
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                Internet = true;
            }
            return Internet;
        }
        public void debugRest(string strUrl, string content)
        {
        }

        /// <summary>
        /// param is inserted between accion and dataVisita, so it must be empty or start with a
        /// comma. For example, ,"id":"3" gives
        /// {"clase":"visitas","accion":"registraVisita","id":"3","dataVisita":{...}}.
        /// </summary>
        public async void GBLRegistraVisitaAsync(string seccion_id, string accion_seccion_id, string param)
        {
            string parameters = ",\"dataVisita\":{";
            parameters += "\"identificador\":\"" + App.id + "\",";
            parameters += "\"fabricante\":\"" + Xamarin.Essentials.DeviceInfo.Manufacturer + "\",";
            parameters += "\"modelo\":" + GBLValorJson(Xamarin.Essentials.DeviceInfo.Model) + ",";
            parameters += "\"plataforma\":\"" + Xamarin.Essentials.DeviceInfo.Platform.ToString() + "\",";
            parameters += "\"version\":\"" + Xamarin.Essentials.DeviceInfo.VersionString + "\",";
            parameters += "\"seccion_id\":\"" + seccion_id + "\",";
            parameters += "\"accion_seccion_id\":\"" + accion_seccion_id + "\"";
            parameters += "}";
            try
            {
                Globales globales = new Globales();
                // Without a connection, the visit is dropped silently, with no alert.
                if (!(globales.ValidarInternet()))
                {
                    return;
                }
                string uri = GBLstrUrlWebservice + "{\"clase\":\"visitas\",\"accion\":\"registraVisita\"";
                uri += param;
                uri += parameters;
                uri += "}";
                var content = await client.GetStringAsync(uri);

            }
            catch (Exception Error)
            {
                GBLMostrarAlerta("Error: ", Error.Message.ToString(), @"Ok");
            }
        }

        public async void GBLMostrarAlerta(string tipo, string mensaje, string boton)
        {
            await Application.Current.MainPage.DisplayAlert(tipo, mensaje, boton);
        }
    }
}
