/*
 * Response wrapper holding status, code, totalCount, msg and a list of dataRestNotificaciones
 * items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{    
    public class resultRestNotificaciones
    {        
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }        
        public string msg { get; set; }
        public List<dataRestNotificaciones> data { get; set; }
    }
}
