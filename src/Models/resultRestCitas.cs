/*
 * Defines pairs of result and item types: each result class carries status, totalCount and msg
 * with a data list, and each data class describes one item of such a list. Every item field is a
 * string, ids included, so numeric or yes-no meanings have to be parsed by whoever reads them.
 * totalCount is the only int member here. Member names are snake_case and stay exactly as
 * declared.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    /// <summary>
    /// Unlike the result types in resultRestModel, these result types have no code member.
    /// </summary>
    public class resultRestCitasJuzgados
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasJuzgados> data { get; set; }
    }

    public class dataRestCitasJuzgados
    {
        public string id_cita_adscripcion { get; set; }
        public string descripcion { get; set; }
        public string cve_instancia { get; set; }
    }

    public class resultRestCitasCondiciones
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasCondiciones> data { get; set; }
    }

    public class dataRestCitasCondiciones
    {
        public string id_cita_tipo_condicion { get; set; }
        public string descripcion { get; set; }
    }

    public class resultRestCitasRegistros
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasRegistros> data { get; set; }
    }

    /// <summary>
    /// Besides the tramite string, a registration carries a tramites list whose items repeat its
    /// id_cita_registro.
    /// </summary>
    public class dataRestCitasRegistros
    {
        public string id_cita_registro { get; set; }
        public string tramite { get; set; }
        public List<dataRestCitasRegistrosTramites> tramites { get; set; }
        public string adscripcion { get; set; }
        public string fecha { get; set; }
        public string hora { get; set; }
        public string ruta_acuse { get; set; }
    }

    /// <summary>
    /// One entry of dataRestCitasRegistros.tramites, holding each id_cita value next to its desc
    /// text.
    /// </summary>
    public class dataRestCitasRegistrosTramites
    {
        public string id_cita_carpeta_registro { get; set; }
        public string id_cita_registro { get; set; }
        public string id_cita_tipo_tramite { get; set; }
        public string desc_tipo_tramite { get; set; }
        public string necesita_expediente { get; set; }
        public string numero { get; set; }
        public string anio { get; set; }
        public string id_cita_materia { get; set; }
        public string desc_materia { get; set; }
    }

    public class resultRestCitasTramites
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasTramites> data { get; set; }
    }

    /// <summary>
    /// necesita_expediente is a string here as well as in dataRestCitasRegistrosTramites, so both
    /// carry the value in the same form.
    /// </summary>
    public class dataRestCitasTramites
    {
        public string id_cita_tipo_tramite { get; set; }
        public string descripcion { get; set; }
        public string duracion_tramite { get; set; }
        public string necesita_expediente { get; set; }
    }

    public class resultRestCitasContacto
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasContacto> data { get; set; }
    }

    public class dataRestCitasContacto
    {
        public string telefono { get; set; }
        public string email { get; set; }
    }

    public class resultRestCitasMaterias
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestCitasMaterias> data { get; set; }
    }

    public class dataRestCitasMaterias
    {
        public string id_cita_materia { get; set; }
        public string descripcion { get; set; }
    }

    /// <summary>
    /// data here is a plain list of strings, not a list of dataRestCitasHorarios.
    /// </summary>
    public class resultRestCitasHorarios
    {
        public string status { get; set; }

        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<string> data { get; set; }
    }

    public class dataRestCitasHorarios
    {
        public string id_cita_horario { get; set; }
        public string hora { get; set; }
    }

    /// <summary>
    /// A flat item with id, juzgado, expediente, tramite, fecha and hora as strings; no result type
    /// in this file wraps it.
    /// </summary>
    public class dataRestCitasLista
    {
        public string id { get; set; }
        public string juzgado { get; set; }
        public string expediente { get; set; }
        public string tramite { get; set; }
        public string fecha { get; set; }
        public string hora { get; set; }
    }    
}
