/*
 * Data-only record of an actuación with public get/set properties and no logic. Dates are plain
 * strings, and video and tieneDocumento are the only bool members.
 */
namespace Applicacion.Models
{
    public class dataRestActuaciones
    {
        public string id { get; set; }
        public string descripcion { get; set; }
        /// <summary>
        /// No date parsing happens in this type, so callers get the raw text.
        /// </summary>
        public string fechaPresentacion { get; set; }
        public bool video { get; set; }
        public string idArchivo { get; set; }

        /// <summary>
        /// From here to the end, the members repeat the names used by dataRestTribunalHistorial.
        /// </summary>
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
        /// Typed as bool here, whereas the same-named member of dataRestTribunalHistorial is a
        /// string.
        /// </summary>
        public bool tieneDocumento { get; set; }

    }
}
