/*
 * Plain data holder of five string members, matching the members of dataRestAgora.
 */
namespace Applicacion.Models
{
    public class Acuerdo
    {
        public string numero { get; set; }
        public string documento { get; set; }
        public string nombre { get; set; }
        public string juicio { get; set; }
        public string resolucion { get; set; }

    }
}
