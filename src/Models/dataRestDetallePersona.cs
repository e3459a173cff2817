namespace Applicacion.Models
{
    /// <summary>
    /// One person's directory entry with contact details and curriculum.
    /// </summary>
    public class dataRestDetallePersona
    {
        public string id { get; set; }
        public string nombre_completo { get; set; }
        public string puesto { get; set; }
        public string adscripcion { get; set; }
        public string telefono { get; set; }
        public string correo { get; set; }
        public string foto { get; set; }
        public string curriculum { get; set; }
    }
}
