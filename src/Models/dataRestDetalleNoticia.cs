namespace Applicacion.Models
{
    /// <summary>
    /// The full text of one news item.
    /// </summary>
    public class dataRestDetalleNoticia
    {
        public string img { get; set; }
        public string titulo { get; set; }
        public string fecha { get; set; }
        public string nota { get; set; }
    }
}
