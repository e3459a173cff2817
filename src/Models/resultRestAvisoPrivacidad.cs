/*
 * Defines an item holding an id and a url, and a response wrapper with status, code, count,
 * message and a list of those items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestAvisoPrivacidad
    {
        public string id { get; set; }
        public string url { get; set; }

    }
    public class resultRestAvisoPrivacidad
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestAvisoPrivacidad> data { get; set; }
    }
}
