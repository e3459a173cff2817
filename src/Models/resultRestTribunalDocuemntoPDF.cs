/*
 * Defines a file-detail item and a wrapper holding a status, a top-level Archivo string and a list
 * of details.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalDocuemntoPDF
    {
        public string idArchivo { get; set; }
        public string idDependencia { get; set; }
        public string idGestion { get; set; }
        public string idTipoArchivo { get; set; }
        public string FolioArchivo { get; set; }
        public string AnioFolioArchivo { get; set; }
        public string RutaArchivo { get; set; }
        public string NombreArchivo { get; set; }
        public string esSecreto { get; set; }
        public string TipoArchivo { get; set; }
        public string Ruta { get; set; }
    }
    /// <summary>
    /// This wrapper has no totalCount or msg, unlike most wrappers here.
    /// </summary>
    public class resultRestTribunalDocuemntoPDF
    {
        public string status { get; set; }
        /// <summary>
        /// A single string kept beside the detArchivo list, not inside its items.
        /// </summary>
        public string Archivo { get; set; }
        public List<dataRestTribunalDocuemntoPDF> detArchivo { get; set; }
    }
}
