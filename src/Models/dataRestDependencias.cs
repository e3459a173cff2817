namespace Applicacion.Models
{
    /// <summary>
    /// One department of the directory; latitud and longitud arrive as invariant decimal text.
    /// </summary>
    public class dataRestDependencias
    {
        public string id { get; set; }
        public string tipo { get; set; }
        public string descripcion { get; set; }
        public string telefono { get; set; }
        public string email { get; set; }
        public string direccion { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
        public string fotografia { get; set; }
    }
}
