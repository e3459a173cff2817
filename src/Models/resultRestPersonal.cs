using System.Collections.Generic;

namespace Applicacion.Models
{
    /// <summary>
    /// One staff member as the service sends it; all fields, including id, are plain strings.
    /// </summary>
    public class dataRestPersonal
    {
        public string id { get; set; }
        public string nombre_completo { get; set; }
        public string puesto { get; set; }
        public string adscripcion { get; set; }
        public string foto { get; set; }
    }
    /// <summary>
    /// Staff reply envelope; data holds the dataRestPersonal items.
    /// </summary>
    public class resultRestPersonal
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        /// <summary>
        /// mensaje con la descripción del resultado del Web Service
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// objeto json con la información solicitada para el Web Service
        /// </summary>
        public List<dataRestPersonal> data { get; set; }
        
    }
}
