/*
 * Defines two item types, notified records and their documents, and one response wrapper that
 * carries a list of each.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestNotificadas
    {
        public string id { get; set; }
        public string juzgado { get; set; }
        public string diligencia { get; set; }
        public string expediente { get; set; }
        public string fechaNotificacion { get; set; }
        public string fechaNotificacionLeida { get; set; }
        public string notificado { get; set; }
        public string notificador { get; set; }
    }
    public class dataRestDoctosNotif
    {
        public string idArchivo { get; set; }
        /// <summary>
        /// Each document item carries an idCedula string, and the types here do not link it to any
        /// member of dataRestNotificadas.
        /// </summary>
        public string idCedula { get; set; }
        public string NombreArchivo { get; set; }
        public string RutaArchivo { get; set; }
        public string Clasificacion { get; set; }
    }
    public class resultRestNotificadas
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestNotificadas> data { get; set; }
        /// <summary>
        /// A second list returned beside data in the same response, so a caller reads both from one
        /// object.
        /// </summary>
        public List<dataRestDoctosNotif> doctos { get; set; }
    }
}
