using System.Collections.Generic;

namespace Applicacion.Models
{    
    /// <summary>
    /// Envelope of a web service reply; the list of items is read from data, with msg describing
    /// the outcome.
    /// </summary>
    public class resultRestAcerca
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
        public List<dataRestAcerca> data { get; set; }
    }
}
