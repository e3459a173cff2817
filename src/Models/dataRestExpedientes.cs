/*
 * Data-only record of an expediente with only string properties and no logic.
 */
namespace Applicacion.Models
{
    public class dataRestExpedientes
    {
        public string id { get; set; }
        public string descripcion { get; set; }
        public string numeroAnio { get; set; }
        public string fechaPresentacion { get; set; }
        public string promovente { get; set; }
        public string demandado { get; set; }
        public string tipo { get; set; }
        public string dependencia { get; set; }

        /// <summary>
        /// From here down, the members match dataRestTribunalGestionesAutorizadas name for name.
        /// </summary>
        public string idRecepcion { get; set; }
        public string idGestion { get; set; }
        public string numero { get; set; }
        public string anio { get; set; }
        public string iddependencia { get; set; }
        public string claveTipoGestion { get; set; }
        public string TipoGestion { get; set; }
        /// <summary>
        /// Descripcion and descripcion are separate properties that differ only in case, and
        /// setting one leaves the other untouched. The same holds for Dependencia and dependencia.
        /// </summary>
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
}
