/*
 * Plain data holder whose four members img, fecha, titulo and cuerpo are all strings.
 */
using Xamarin.Forms;

namespace Applicacion.Models
{
    public class Comunicado
    {
        public string img { get; set; }
        public string fecha { get; set; }
        public string titulo { get; set; }
        public string cuerpo { get; set; }
    }
}
