/*
 * Data-only record of a notificación with string properties plus a single bool flag.
 */
namespace Applicacion.Models
{
    public class dataRestNotificaciones
    {
        public string id { get; set; }
        public string descripcion { get; set; }
        public string diligencia { get; set; }
        public string juzgado { get; set;}
        public string expediente { get; set; }
        public string imagen { get; set; }
        public string fechaNotificacion { get; set; }
        public string fechaNotificacionLeida { get; set; }
        public string colorTitulo { get; set; }
        public string estiloTitulo { get; set; }
        /// <summary>
        /// The only non-string member.
        /// </summary>
        public bool banderaRoja { get; set; }
    }
}
