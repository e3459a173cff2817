/*
 * Defines a materia item with an id and a name, and a response wrapper with status, count, message
 * and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalMaterias
    {
        public string idMateria { get; set; }
        public string Materia { get; set; }
    }
    public class resultRestTribunalMaterias
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestTribunalMaterias> data { get; set; }
    }
}
