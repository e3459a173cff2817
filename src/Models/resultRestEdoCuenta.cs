/*
 * Defines an item with mensaje, ruta and carpeta strings, and a response wrapper around a list of
 * them.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestEdoCuenta
    {
        public string mensaje { get; set; }
        public string ruta { get; set; }
        public string carpeta { get; set; }
    }
    /// <summary>
    /// Unlike most wrappers here, it has no code member.
    /// </summary>
    public class resultRestEdoCuenta
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestEdoCuenta> data { get; set; }
    }
}
