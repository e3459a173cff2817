/*
 * Plain id and description pair with no logic.
 */
namespace Applicacion.Models
{
    public class rsTipoBusqueda
    {
        public string id { get; set; }
        public string descripcion { get; set; }
    }
}
