/*
 * Defines a fondo mixto item with string fields and a response wrapper with status, count, message
 * and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestFondoMixto
    {
        public string idFondoMixto { get; set; }
        public string Nombre { get; set; }
        public string cveSeguridad { get; set; }
        public string NombreBD { get; set; }
        public string Servidor { get; set; }
    }
    /// <summary>
    /// This wrapper also has no code member.
    /// </summary>
    public class resultRestFondosMixtos
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestFondoMixto> data { get; set; }
    }
}
