/*
 * Defines an item with a file name and file string, and a response wrapper with status, code,
 * count, message and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestPDfNotif
    {
        public string nombrearchivo { get; set; }
        public string archivo { get; set; }
    }
    public class resultRestPdfNotificacion
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestPDfNotif> data { get; set; }
    }
}
