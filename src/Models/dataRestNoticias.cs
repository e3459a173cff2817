namespace Applicacion.Models
{
    /// <summary>
    /// One news item of a page of news.
    /// </summary>
    public class dataRestNoticias
    {
        public string id { get; set; }
        public string titulo { get; set; }
        public string img { get; set; }
        public string texto { get; set; }
        public string fecha { get; set; }
    }
}
