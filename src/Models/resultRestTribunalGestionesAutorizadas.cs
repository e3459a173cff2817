/*
 * Defines a gestión item with only string properties and a response wrapper with status, count,
 * message and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalGestionesAutorizadas
    {
        /// <summary>
        /// The member names match the second group in dataRestExpedientes exactly.
        /// </summary>
        public string idRecepcion { get; set; }
        public string idGestion { get; set; }
        public string numero { get; set; }
        public string anio { get; set; }
        public string iddependencia { get; set; }
        public string claveTipoGestion { get; set; }
        public string TipoGestion { get; set; }
        public string Descripcion { get; set; }
        public string FPresentacion { get; set; }
        public string FHPresentacion { get; set; }
        public string FolioRecepcion { get; set; }
        public string AnioRecepcion { get; set; }
        public string Materia { get; set; }
        public string Proceso { get; set; }
        public string Tramite { get; set; }
        public string Dependencia { get; set; }
        public string Partes { get; set; }
    }
    public class resultRestTribunalGestionesAutorizadas
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestTribunalGestionesAutorizadas> data { get; set; }
    }
}
