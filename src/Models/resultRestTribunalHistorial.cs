/*
 * Defines a history item with only string properties and a response wrapper with status, count,
 * message and a list of items.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalHistorial
    {
        
        /// <summary>
        /// The members match those of dataRestActuaciones from idArchivo on, name for name.
        /// </summary>
        public string idArchivo { get; set; }
        public string UsuarioAsignado { get; set; }
        public string idGestion { get; set; }
        public string idTarea { get; set; }
        public string Tarea { get; set; }
        public string idTipoArchivo { get; set; }
        public string TipoArchivo { get; set; }
        public string FolioArchivo { get; set; }
        public string AnioFolioArchivo { get; set; }
        public string RutaArchivo { get; set; }
        public string NombreArchivo { get; set; }
        public string Sintesis { get; set; }
        public string FAcuerdo { get; set; }
        public string FDevolucion { get; set; }
        public string FLiberacion { get; set; }
        public string idSentido { get; set; }
        public string Sentido { get; set; }
        public string Provehidos { get; set; }
        public string idAFavorde { get; set; }
        public string idEtapaProcesal { get; set; }
        public string EtapaProcesal { get; set; }
        public string esSecreto { get; set; }
        public string GeneraCuadernillo { get; set; }
        public string idTipoCuadernillo { get; set; }
        public string CuadernoPrueba { get; set; }
        public string idUsuario { get; set; }
        public string idCuadernillo { get; set; }
        public string idCarpeta { get; set; }
        public string foliador { get; set; }
        /// <summary>
        /// A string here, whereas the same-named member of dataRestActuaciones is a bool, so values
        /// cannot be assigned across without conversion.
        /// </summary>
        public string tieneDocumento { get; set; }
        
    }
    public class resultRestTribunalHistorial
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestTribunalHistorial> data { get; set; }
    }
}
