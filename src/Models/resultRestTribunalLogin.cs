/*
 * Defines a user-profile item with only string properties and a login response wrapper with a
 * status, a count and a list of profiles.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    public class dataRestTribunalLogin
    {
        public string usuario_id { get; set; }
        public string correo { get; set; }
        public string nombre { get; set; }
        public string primer_apellido { get; set; }
        public string segundo_apellido { get; set; }
        public string genero { get; set; }
        public string telefono { get; set; }
        public string cveTipoIdentificacion { get; set; }
        public string claveIdentificacion { get; set; }
        public string curp { get; set; }
        public string cedula { get; set; }
        public string cveTipoAbogado  { get; set; }
        public string cvePreguntaSecreta { get; set; }
        public string Estado { get; set; }
        public string domicilio { get; set; }
    }
    public class resultRestTribunalLogin
    {
        public string status { get; set; }
        /// <summary>
        /// Named total, not totalCount as in the other wrappers, and the wrapper has no msg member.
        /// </summary>
        public int total { get; set; }
        public List<dataRestTribunalLogin> data { get; set; }
    }
}
