/*
 * Nested response types. The wrapper holds four lists: data, saldos, beneficiarios and estado.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class saldosRestSiaf
    {
        public string estatus { get; set; }
        public string tipoPago { get; set; }
        public string monto { get; set; }
    }
    
    public class beneficiariosRestSiaf
    {
        public string id { get; set; }
        public string beneficiario { get; set; }
        /// <summary>
        /// Each beneficiary carries its own list of estado items, the same type the wrapper uses in
        /// its top-level estado list.
        /// </summary>
        public List<estadoRestSiaf> estado { get; set; }
    }
    public class estadoRestSiaf
    {
        public string status { get; set; }
        public string mensaje { get; set; }
        public string ruta { get; set; }
        /// <summary>
        /// The only bool in these types.
        /// </summary>
        public bool descarga { get; set; }
    }

    public class resultRestSiaf
    {
        public string status { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestSiaf> data { get; set; }
        public List<saldosRestSiaf> saldos { get; set; }
        public List<beneficiariosRestSiaf> beneficiarios { get; set; }
        public List<estadoRestSiaf> estado { get; set; }
    }
}
