namespace Applicacion.Models
{
    /// <summary>
    /// The account holder of a SIAF key; tipo "1" has beneficiaries, "2" does not.
    /// </summary>
    public class dataRestSiaf
    {
        public string id { get; set; }
        public string nombre { get; set; }
        public string descripcionTipo { get; set; }
        public string expediente { get; set; }
        public string nombreJuzgado { get; set; }
        public string tipo { get; set; }
    }
}
