namespace Applicacion.Models
{
    /// <summary>
    /// index is held as text, not as a number.
    /// </summary>
    public class PilaTramites
    {
        public string descripcionTramite { get; set; }
        public string index { get; set; }
    }
}
