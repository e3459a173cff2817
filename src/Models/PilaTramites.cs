/*
 * Two plain string holders. C# names are case-sensitive, so PilaTramites and pilaTramites are
 * separate types; the lower-case one adds the clave, materia, numero and anio fields.
 */
namespace Applicacion.Models
{
    public class PilaTramites
    {
        public string descripcionTramite { get; set; }
        public string index { get; set; }
    }

    public class pilaTramites
    {
        public string descripcionTramite { get; set; }
        public string claveTramite { get; set; }
        public string necesitaExp { get; set; }
        public string descTramite { get; set; }
        public string numero { get; set; }
        public string anio { get; set; }
        public string claveMateria { get; set; }
        public string descMateria { get; set; }
    }
}
