/*
 * Plain data holder pairing a clave string with a descripcion string.
 */
namespace Applicacion.Models
{
    public class Juzgado
    {
        public string clave { get; set; }
        public string descripcion { get; set; }

    }
}
