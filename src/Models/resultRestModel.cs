/*
 * Defines the result and item types for the Agora queries, plus a standalone dataRestAcerca item.
 * Each resultRestAgora type carries status, code, totalCount and msg alongside a data list of its
 * item type. code is a string, while totalCount is an int.
 */
using System.Collections.Generic;

namespace Applicacion.Models
{
    /// <summary>
    /// Estatus and Esquema are strings too, like every item field in this file.
    /// </summary>
    public class dataRestAgoraTiposDep
    {
        public string idTipoDependencia { get; set; }
        public string claveTipoDependencia { get; set; }
        public string TipoDependencia { get; set; }
        public string Estatus { get; set; }
        public string Esquema { get; set; }
    }
    public class resultRestAgoraTiposDep
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestAgoraTiposDep> data { get; set; }
    }


    public class dataRestAgoraJuzgados
    {
        public string id { get; set; }
        public string nombre { get; set; }
        public string dsn { get; set; }
    }
    public class resultRestAgoraJuzgados
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestAgoraJuzgados> data { get; set; }
    }

    /// <summary>
    /// Has the same five string members as Acuerdo, so items can be copied field by field.
    /// </summary>
    public class dataRestAgora
    {
        public string numero { get; set; }
        public string documento { get; set; }
        public string nombre { get; set; }
        public string juicio { get; set; }
        public string resolucion { get; set; }
    }
    public class resultRestAgora
    {
        public string status { get; set; }
        public string code { get; set; }
        public int totalCount { get; set; }
        public string msg { get; set; }
        public List<dataRestAgora> data { get; set; }
    }

    /// <summary>
    /// Has no result wrapper here; it is a bare id and descripcion pair.
    /// </summary>
    public class dataRestAcerca
    {
        public string id { get; set; }
        public string descripcion { get; set; }
    }
}
