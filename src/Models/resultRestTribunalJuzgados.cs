/*
 * Defines a juzgado item with a key and three name strings, and a response wrapper with status,
 * count, message and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalJuzgados
    {
        public string claveDependencia { get; set; }
        public string Dependencia { get; set; }
        /// <summary>
        /// Three separate string forms of the name, each set independently.
        /// </summary>
        public string DependenciaCorto  { get; set; }
        public string DependenciaAbreviado { get; set; }
    }
    public class resultRestTribunalJuzgados
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestTribunalJuzgados> data { get; set; }
    }
}
