using System.Collections.Generic;

namespace Applicacion.Models
{
    /// <summary>
    /// An id and description pair for an adscripcion search option.
    /// </summary>
    public class rsAdscripcionBusqueda
    {
        public string id { get; set; }
        public string descripcion { get; set; }
    }
    /// <summary>
    /// Reply envelope that carries the adscripcion options in data, with status being OK or ERROR.
    /// </summary>
    public class resultAdscripcionBusqueda
    {
        /// <summary>
        /// status de la respuesta, OK o ERROR        
        /// </summary>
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
        public List<rsAdscripcionBusqueda> data { get; set; }
    }
}
