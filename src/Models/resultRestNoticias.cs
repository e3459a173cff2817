using System.Collections.Generic;

namespace Applicacion.Models
{
    /// <summary>
    /// Paging details of a news reply; every field arrives as text, so parse it before doing
    /// arithmetic.
    /// </summary>
    public class paginacionRestNoticias
    {
        public string pagina { get; set; }
        public string tamanio { get; set; }
        public string registros { get; set; }
        public string paginas { get; set;}
    }
    /// <summary>
    /// News reply envelope; paginacion travels beside data and describes which page of items data
    /// holds.
    /// </summary>
    public class resultRestNoticias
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
        public paginacionRestNoticias paginacion { get; set; }
        public List<dataRestNoticias> data { get; set; }
    }
}
