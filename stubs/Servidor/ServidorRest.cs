// Stands in for the court's web service: a replacement written for running and testing the app on
// this machine (it listens on 127.0.0.1 only). It answers every action the app calls (listed in
// shared/acciones.md) from the data file datos.json, computing each answer from the data and the
// request; what the app changes while it runs (bookings, cancellations, notices read, SIAF
// tokens, visits) is kept in memory. It also serves the PDF and picture addresses it hands out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servidor;

public sealed class ServidorRest : IDisposable
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    readonly object _lock = new object();
    readonly JObject _datos;                       // loaded once; notices read are marked in it
    readonly JArray _citas = new JArray();          // bookings made while running
    readonly Dictionary<string, HashSet<string>> _tokens = new Dictionary<string, HashSet<string>>(); // "fondo|clave"
    readonly Dictionary<string, int> _visitas = new Dictionary<string, int>();
    readonly List<JObject> _registros = new List<JObject>();
    int _peticiones;
    int _siguienteCita = 1;
    HttpListener _listener;
    string _base = "";

    /// <param name="datosPath">The data file; null means datos.json next to this assembly.</param>
    public ServidorRest(string datosPath = null)
    {
        if (datosPath == null)
        {
            string dir = Path.GetDirectoryName(typeof(ServidorRest).Assembly.Location);
            datosPath = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "datos.json");
        }
        _datos = JObject.Parse(File.ReadAllText(datosPath, Encoding.UTF8));
    }

    /// <summary>Binds http://127.0.0.1:port/ (0 = any free port) and returns that base address.</summary>
    public string Start(int port = 0)
    {
        if (_listener != null) throw new InvalidOperationException("El servidor ya está iniciado.");
        for (int intento = 0; ; intento++)
        {
            int p = port != 0 ? port : PuertoLibre();
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + p + "/");
            try { l.Start(); }
            catch (HttpListenerException) when (port == 0 && intento < 5) { l.Close(); continue; }
            _base = "http://127.0.0.1:" + p + "/";
            _listener = l;
            break;
        }
        new Thread(Escuchar) { IsBackground = true, Name = "Servidor" }.Start(_listener);
        return _base;
    }

    /// <summary>The visit requests received, as sent, oldest first (for tests to read).</summary>
    public List<JObject> Visitas { get { lock (_lock) return _registros.ToList(); } }

    /// <summary>How many requests to the web service arrived.</summary>
    public int Peticiones { get { lock (_lock) return _peticiones; } }

    public void Dispose()
    {
        var l = _listener;
        _listener = null;
        if (l == null) return;
        try { l.Stop(); l.Close(); } catch (Exception) { }
    }

    static int PuertoLibre()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        int p = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return p;
    }

    void Escuchar(object o)
    {
        var l = (HttpListener)o;
        while (l.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = l.GetContext(); }
            catch (Exception) { break; } // stopped
            ThreadPool.QueueUserWorkItem(_ => Atender(ctx));
        }
    }

    void Atender(HttpListenerContext ctx)
    {
        int codigo = 200;
        string tipo = "application/json; charset=utf-8";
        byte[] cuerpo;
        try
        {
            string ruta = ctx.Request.Url.AbsolutePath;
            if (ruta.EndsWith("/rest/") || ruta.EndsWith("/rest"))
            {
                JObject r;
                lock (_lock) { _peticiones++; r = Accion(LeerP(ctx.Request.RawUrl)); }
                cuerpo = Encoding.UTF8.GetBytes(r.ToString(Formatting.None));
            }
            else
            {
                byte[] archivo = null;
                if (ruta.StartsWith("/archivos/img/") && ruta.EndsWith(".png"))
                {
                    archivo = Archivos.Png(ruta);
                    tipo = "image/png";
                }
                else if (ruta.StartsWith("/archivos/") && ruta.EndsWith(".pdf"))
                {
                    lock (_lock) archivo = PdfDeRuta(ruta);
                    tipo = "application/pdf";
                }
                if (archivo == null)
                {
                    codigo = 404;
                    tipo = "application/json; charset=utf-8";
                    archivo = Encoding.UTF8.GetBytes(Simple("No se encontró: " + ruta).ToString(Formatting.None));
                }
                cuerpo = archivo;
            }
        }
        catch (Exception ex)
        {
            codigo = 500;
            tipo = "application/json; charset=utf-8";
            cuerpo = Encoding.UTF8.GetBytes(Simple("Error interno: " + ex.Message).ToString(Formatting.None));
        }
        try
        {
            var resp = ctx.Response;
            resp.StatusCode = codigo;
            resp.ContentType = tipo;
            resp.ContentLength64 = cuerpo.Length;
            resp.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            resp.Close();
        }
        catch (Exception) { } // client went away
    }

    /// <summary>
    /// The value of p: everything after the first "p=" of the query, to the end (callers may
    /// send raw JSON holding '&amp;', spaces and quotes), percent-decoded. '+' is read as a
    /// space, as a form would: registrarCita sends its text fields through HttpUtility.UrlEncode
    /// (space becomes '+'), while a real '+' always arrives as %2B. The u value is ignored.
    /// </summary>
    static string LeerP(string rawUrl)
    {
        int q = rawUrl.IndexOf('?');
        if (q < 0) return null;
        string consulta = rawUrl.Substring(q + 1);
        int i;
        if (consulta.StartsWith("p=")) i = 2;
        else
        {
            i = consulta.IndexOf("&p=");
            if (i < 0) return null;
            i += 3;
        }
        return Uri.UnescapeDataString(consulta.Substring(i).Replace('+', ' '));
    }

    JObject Accion(string p)
    {
        if (p == null) return Simple("Falta el parámetro p con la petición en JSON.");
        JObject q;
        try { q = JObject.Parse(p); }
        catch (JsonException ex) { return Simple("JSON no válido en p: " + ex.Message); }
        string clase = S(q, "clase"), accion = S(q, "accion");
        switch (clase + "/" + accion)
        {
            case "avisos/consultaAvisoPrivacidad":
                return Ok(new JArray(Lista("avisoPrivacidad").Select(a => new JObject { ["id"] = S(a, "id"), ["url"] = Url(S(a, "url")) })));
            case "acerca/consultaAcerca": return Ok((JArray)_datos["acerca"].DeepClone());
            case "visitas/registraVisita": return RegistraVisita(q);
            case "noticias/consultaNoticias": return ConsultaNoticias(q);
            case "noticias/consultaDetalleNoticia": return DetalleNoticia(q);
            case "dependencias/consultaDependencias": return ConsultaDependencias(q);
            case "personal/consultaAdscripciones": return ConsultaAdscripciones(q);
            case "personal/consultaPersonal": return ConsultaPersonal(q);
            case "personal/consultaDetallePersona": return DetallePersona(q);
            case "agora/consultaTiposDependencia": return Ok((JArray)_datos["agora"]["tipos"].DeepClone());
            case "agora/consultaAdscripcionesPorTipo":
                return Ok(new JArray(Lista("agora", "juzgados").Where(j => S(j, "tipo") == S(q, "tipo"))
                    .Select(j => Campos(j, "id", "nombre", "dsn"))));
            case "agora/consultaAgora": return ConsultaAgora(q);
            case "siaf/consultaFondosMixtos": return Ok((JArray)_datos["siaf"]["fondos"].DeepClone());
            case "siaf/validaSiaf": return ValidaSiaf(q);
            case "siaf/consultaEstadoCuenta": return ConsultaEstadoCuenta(q);
            case "siaf/desactivaToken": return DesactivaToken(q);
            case "citas/getAdscripciones":
                return Ok(new JArray(Lista("citas", "adscripciones").Select(a => Campos(a, "id_cita_adscripcion", "descripcion", "cve_instancia"))));
            case "citas/getServicios": return CatalogoOficina(q, "tramites", "id_cita_tipo_tramite");
            case "citas/getMaterias": return CatalogoOficina(q, "materias", "id_cita_materia");
            case "citas/getContacto":
                {
                    var of = Oficina(S(q, "id_cita_adscripcion"));
                    return of == null ? Falla("Seleccione una adscripción válida.") : Ok(new JArray(Campos(of, "telefono", "email")));
                }
            case "citas/getHorarios": return GetHorarios(q);
            case "citas/registrarCita": return RegistrarCita(q);
            case "citas/getRegistros":
                return Ok(new JArray(_citas.Where(c => S(c, "dispositivo_id") == S(q, "dispositivo_id") && S(c, "estatus") == "activa")
                    .OrderBy(c => S(c, "fecha")).ThenBy(c => S(c, "hora")).Select(c => Registro(c))));
            case "citas/cancelarCita": return CancelarCita(q);
            case "tribunal/login": return Login(q);
            case "tribunal/consultaMaterias": return Ok((JArray)_datos["tribunal"]["materias"].DeepClone());
            case "tribunal/traeDependenciasAutorizadas_isirce": return DependenciasAutorizadas(q);
            case "tribunal/consultaJuzgados":
                return Ok(new JArray(Lista("tribunal", "juzgados").Where(j => S(q, "idMateria") == "" || S(j, "idMateria") == S(q, "idMateria"))
                    .Select(j => Campos(j, "claveDependencia", "Dependencia", "DependenciaCorto", "DependenciaAbreviado"))));
            case "tribunal/traeGestionesAutorizadas_isirce": return GestionesAutorizadas(q);
            case "tribunal/traeHistorialGestionAutorizada_isirce": return Historial(q);
            case "tribunal/traeDocumentoGestionAutorizada_isirce": return DocumentoActuacion(q);
            case "notificaciones/consultaNotificaciones": return ConsultaNotificaciones(q);
            case "notificaciones/traeNotificacion": return TraeNotificacion(q);
            case "notificaciones/traeDoctoNotificacion": return TraeDoctoNotificacion(q);
            default: return Simple("Acción desconocida: " + clase + "/" + accion);
        }
    }

    // ---------------------------------------------------------------- visits, news, directory

    JObject RegistraVisita(JObject q)
    {
        string clave = S(q["dataVisita"], "seccion_id") + "/" + S(q["dataVisita"], "accion_seccion_id");
        _visitas[clave] = _visitas.TryGetValue(clave, out int n) ? n + 1 : 1;
        _registros.Add(q);
        var r = Ok(new JArray(), "Visita registrada");
        r["totalCount"] = _visitas.Values.Sum();
        return r;
    }

    /// <summary>Newest first; every word of filtro must appear in titulo or texto (case and
    /// accents ignored); the page pagina of size tamanio (default 1 and 10).</summary>
    JObject ConsultaNoticias(JObject q)
    {
        int pagina = Math.Max(1, Entero(S(q, "pagina"), 1));
        int tamanio = Entero(S(q, "tamanio"), 10);
        if (tamanio < 1) tamanio = 10;
        var palabras = Palabras(S(q, "filtro"));
        var lista = Lista("noticias").Where(n => Coincide(palabras, S(n, "titulo"), S(n, "texto")))
            .OrderByDescending(n => S(n, "fecha")).ThenByDescending(n => Entero(S(n, "id"), 0)).ToList();
        if (lista.Count == 0) return Falla("No se encontraron noticias para: " + S(q, "filtro"));
        var r = Ok(new JArray(lista.Skip((pagina - 1) * tamanio).Take(tamanio).Select(n => new JObject
        {
            ["id"] = S(n, "id"), ["titulo"] = S(n, "titulo"), ["img"] = Url(S(n, "img")), ["texto"] = S(n, "texto"), ["fecha"] = S(n, "fecha")
        })));
        r["paginacion"] = new JObject
        {
            ["pagina"] = pagina.ToString(Inv), ["tamanio"] = tamanio.ToString(Inv),
            ["registros"] = lista.Count.ToString(Inv), ["paginas"] = ((lista.Count + tamanio - 1) / tamanio).ToString(Inv)
        };
        return r;
    }

    JObject DetalleNoticia(JObject q)
    {
        var n = Lista("noticias").FirstOrDefault(x => S(x, "id") == S(q, "id"));
        if (n == null) return Falla("No existe la noticia solicitada (id " + S(q, "id") + ").");
        return Ok(new JArray(new JObject
        {
            ["img"] = Url(S(n, "img")), ["titulo"] = S(n, "titulo"), ["fecha"] = S(n, "fecha"), ["nota"] = S(n, "nota")
        }));
    }

    JObject ConsultaDependencias(JObject q)
    {
        var palabras = Palabras(S(q, "filtro"));
        var data = new JArray(Lista("dependencias").Where(d => Coincide(palabras, S(d, "descripcion"), S(d, "direccion"))).Select(d =>
        {
            var o = Campos(d, "id", "tipo", "descripcion", "telefono", "email", "direccion", "latitud", "longitud", "fotografia");
            o["fotografia"] = Url(S(d, "fotografia"));
            return o;
        }));
        return data.Count == 0 ? Falla("No se encontraron dependencias para: " + S(q, "filtro")) : Ok(data);
    }

    JObject ConsultaAdscripciones(JObject q)
    {
        var palabras = Palabras(S(q, "filtro"));
        return Ok(new JArray(Lista("dependencias").Where(d => Coincide(palabras, S(d, "descripcion"))).Select(d => Campos(d, "id", "descripcion"))));
    }

    /// <summary>tipo "2" searches the post, anything else the name; idadscripcion "0" or "" means all.</summary>
    JObject ConsultaPersonal(JObject q)
    {
        var palabras = Palabras(S(q, "filtro"));
        string ads = S(q, "idadscripcion");
        var data = new JArray(Lista("personal")
            .Where(p => (ads == "" || ads == "0" || S(p, "idadscripcion") == ads)
                     && Coincide(palabras, S(q, "tipo") == "2" ? S(p, "puesto") : S(p, "nombre_completo")))
            .Select(p => new JObject
            {
                ["id"] = S(p, "id"), ["nombre_completo"] = S(p, "nombre_completo"), ["puesto"] = S(p, "puesto"),
                ["adscripcion"] = NombreDependencia(S(p, "idadscripcion")), ["foto"] = Url(S(p, "foto"))
            }));
        return data.Count == 0 ? Falla("No se encontró personal con los datos proporcionados.") : Ok(data);
    }

    JObject DetallePersona(JObject q)
    {
        var p = Lista("personal").FirstOrDefault(x => S(x, "id") == S(q, "id"));
        if (p == null) return Falla("No existe la persona solicitada (id " + S(q, "id") + ").");
        var o = Campos(p, "id", "nombre_completo", "puesto", "telefono", "correo", "curriculum");
        o["adscripcion"] = NombreDependencia(S(p, "idadscripcion"));
        o["foto"] = Url(S(p, "foto"));
        return Ok(new JArray(o));
    }

    string NombreDependencia(string id) => S(Lista("dependencias").FirstOrDefault(d => S(d, "id") == id), "descripcion");

    /// <summary>The agreements the court (by id, or by dsn when id is empty) published on fecha (dd/MM/yyyy).</summary>
    JObject ConsultaAgora(JObject q)
    {
        var juz = Lista("agora", "juzgados").FirstOrDefault(j => S(q, "id") != "" ? S(j, "id") == S(q, "id") : S(j, "dsn") == S(q, "dsn"));
        if (juz == null) return Falla("No existe el juzgado solicitado.");
        if (!Fecha(S(q, "fecha"), out DateTime dia)) return Falla("Fecha no válida: " + S(q, "fecha"));
        string f = dia.ToString("yyyy-MM-dd", Inv);
        var data = new JArray(Lista("agora", "acuerdos").Where(a => S(a, "juzgado") == S(juz, "id") && S(a, "fecha") == f)
            .Select(a => Campos(a, "numero", "documento", "nombre", "juicio", "resolucion")));
        return Ok(data, data.Count == 0 ? "No hay acuerdos publicados en esa fecha." : "Consulta exitosa");
    }

    // ---------------------------------------------------------------- SIAF (fondo auxiliar)

    JToken Cuenta(string clave, string fondo) =>
        Lista("siaf", "cuentas").FirstOrDefault(c => S(c, "clave") == clave && S(c, "idfondo") == fondo);

    string RutaEdoCuenta(JToken cuenta, string ident) =>
        _base + "archivos/edocuenta/" + S(cuenta, "idfondo") + "-" + S(cuenta, "clave").Substring(0, 12) + "-" + ident + ".pdf";

    /// <summary>The 17-character key of that fund; unknown key or other fund: success with empty
    /// data. A token given is kept for that account.</summary>
    JObject ValidaSiaf(JObject q)
    {
        var c = Cuenta(S(q, "clave"), S(q, "idfondo"));
        JObject r;
        if (c == null)
        {
            r = Ok(new JArray(), "No se encontró información con los datos proporcionados.");
            r["saldos"] = new JArray();
            r["beneficiarios"] = new JArray();
            return r;
        }
        if (S(q, "token") != "")
        {
            string k = S(c, "idfondo") + "|" + S(c, "clave");
            if (!_tokens.TryGetValue(k, out var set)) _tokens[k] = set = new HashSet<string>();
            set.Add(S(q, "token"));
        }
        r = Ok(new JArray(Campos(c, "id", "nombre", "descripcionTipo", "expediente", "nombreJuzgado", "tipo")));
        r["saldos"] = c["saldos"].DeepClone();
        r["beneficiarios"] = new JArray(c["beneficiarios"].Select(b => new JObject
        {
            ["id"] = S(b, "id"), ["beneficiario"] = S(b, "beneficiario"),
            ["estado"] = new JArray(new JObject
            {
                ["status"] = "success", ["mensaje"] = "Estado de cuenta disponible",
                ["ruta"] = RutaEdoCuenta(c, S(b, "id")), ["descarga"] = true
            })
        }));
        return r;
    }

    /// <summary>expediente is the first 12 characters of the key; ident is the account holder's
    /// id or one of its beneficiaries' ids.</summary>
    JToken CuentaPorExpediente(string fondo, string expediente, string ident, out string persona)
    {
        persona = null;
        if (expediente.Length != 12) return null;
        foreach (var c in Lista("siaf", "cuentas").Where(c => S(c, "idfondo") == fondo && S(c, "clave").StartsWith(expediente)))
        {
            if (S(c, "id") == ident) { persona = S(c, "nombre"); return c; }
            var b = c["beneficiarios"].FirstOrDefault(x => S(x, "id") == ident);
            if (b != null) { persona = S(b, "beneficiario"); return c; }
        }
        return null;
    }

    JObject ConsultaEstadoCuenta(JObject q)
    {
        var c = CuentaPorExpediente(S(q, "idfondo"), S(q, "expediente"), S(q, "ident"), out _);
        if (c == null) return Falla("No se encontró el estado de cuenta solicitado.");
        return Ok(new JArray(new JObject
        {
            ["mensaje"] = "Estado de cuenta generado", ["ruta"] = RutaEdoCuenta(c, S(q, "ident")), ["carpeta"] = "edocuenta"
        }));
    }

    /// <summary>The push tokens kept for that account (read-only copy).</summary>
    public string[] TokensSiaf(string fondo, string clave)
    {
        lock (_lock) return _tokens.TryGetValue(fondo + "|" + clave, out var set) ? set.ToArray() : new string[0];
    }

    JObject DesactivaToken(JObject q)
    {
        bool quitado = _tokens.TryGetValue(S(q, "idfondo") + "|" + S(q, "clave"), out var set) && set.Remove(S(q, "token"));
        var r = Ok(new JArray(), quitado ? "Token desactivado" : "No había un token registrado para esa cuenta");
        r["totalCount"] = quitado ? 1 : 0;
        return r;
    }

    byte[] PdfEdoCuenta(string fondo, string expediente, string ident)
    {
        var c = CuentaPorExpediente(fondo, expediente, ident, out string persona);
        if (c == null) return null;
        var lineas = new List<string>
        {
            "Fondo: " + S(Lista("siaf", "fondos").FirstOrDefault(f => S(f, "idFondoMixto") == fondo), "Nombre"),
            "Clave: " + S(c, "clave"), "Titular de la cuenta: " + S(c, "nombre"), "Estado de cuenta de: " + persona,
            "Tipo: " + S(c, "descripcionTipo"), "Expediente: " + S(c, "expediente") + ", " + S(c, "nombreJuzgado"),
            "Fecha de emisión: " + DateTime.Today.ToString("yyyy-MM-dd", Inv), "", "Movimientos:"
        };
        lineas.AddRange(c["movimientos"].Select(m => "  " + S(m, "fecha") + "  " + S(m, "concepto") + "  $" + S(m, "importe")));
        lineas.Add("");
        lineas.Add("Saldos:");
        lineas.AddRange(c["saldos"].Select(s => "  " + S(s, "tipoPago") + " (" + S(s, "estatus") + "): $" + S(s, "monto")));
        return Archivos.Pdf("Estado de cuenta", lineas);
    }

    // ---------------------------------------------------------------- appointments (citas)

    JToken Oficina(string id) => Lista("citas", "adscripciones").FirstOrDefault(a => S(a, "id_cita_adscripcion") == id);

    /// <summary>getServicios / getMaterias: the office's own list, or the whole catalogue when
    /// id_cita_adscripcion is "" (the app asks that way at start).</summary>
    JObject CatalogoOficina(JObject q, string catalogo, string campoId)
    {
        var todos = Lista("citas", catalogo);
        if (S(q, "id_cita_adscripcion") == "") return Ok(new JArray(todos.Select(t => t.DeepClone())));
        var of = Oficina(S(q, "id_cita_adscripcion"));
        if (of == null) return Falla("Seleccione una adscripción válida.");
        var ids = of[catalogo].Select(x => (string)x).ToList();
        return Ok(new JArray(todos.Where(t => ids.Contains(S(t, campoId))).Select(t => t.DeepClone())));
    }

    /// <summary>
    /// The procedures of a request: each an array [claveTramite, necesitaExp, descTramite,
    /// numero, anio, claveMateria, descMateria] as the app sends them (an object with those
    /// names is also read). Each must be one the office offers.
    /// </summary>
    List<(JToken tramite, string numero, string anio, string materia)> TramitesPedidos(JToken of, JToken pedido, out string error)
    {
        error = null;
        var lista = new List<(JToken, string, string, string)>();
        if (!(pedido is JArray arr) || arr.Count == 0) { error = "Agregue al menos un trámite."; return lista; }
        foreach (var t in arr)
        {
            string clave, numero, anio, materia;
            if (t is JArray a)
            {
                string At(int i) => i < a.Count && a[i] is JValue v ? Convert.ToString(v.Value, Inv)?.Trim() ?? "" : "";
                clave = At(0); numero = At(3); anio = At(4); materia = At(5);
            }
            else
            {
                clave = S(t, "claveTramite"); numero = S(t, "numero"); anio = S(t, "anio"); materia = S(t, "claveMateria");
            }
            var tr = Lista("citas", "tramites").FirstOrDefault(x => S(x, "id_cita_tipo_tramite") == clave);
            if (tr == null || !of["tramites"].Any(x => (string)x == clave))
            {
                error = "El trámite " + clave + " no se ofrece en esta adscripción.";
                return lista;
            }
            lista.Add((tr, numero, anio, materia));
        }
        return lista;
    }

    /// <summary>
    /// Slot rule: Monday to Friday only, never a past day (and today only times still ahead).
    /// Candidate start times go every "intervalo" minutes from the office's "inicio"; one is
    /// free when start + the sum of the procedures' durations ends by "fin" and that span does
    /// not overlap any active (not cancelled) booking of the same office that day.
    /// </summary>
    List<string> HorasLibres(JToken of, DateTime dia, int duracion)
    {
        var libres = new List<string>();
        if (dia.DayOfWeek == DayOfWeek.Saturday || dia.DayOfWeek == DayOfWeek.Sunday || dia.Date < DateTime.Today || duracion <= 0) return libres;
        string fecha = dia.ToString("yyyy-MM-dd", Inv);
        var ocupadas = _citas.Where(c => S(c, "estatus") == "activa" && S(c, "fecha") == fecha && S(c, "id_cita_adscripcion") == S(of, "id_cita_adscripcion"))
            .Select(c => (ini: Hora(S(c, "hora")), fin: Hora(S(c, "hora")).Add(TimeSpan.FromMinutes((int)c["duracion"])))).ToList();
        var dur = TimeSpan.FromMinutes(duracion);
        var paso = TimeSpan.FromMinutes(Math.Max(5, Entero(S(of, "intervalo"), 30)));
        for (var t = Hora(S(of, "inicio")); t + dur <= Hora(S(of, "fin")); t += paso)
        {
            if (dia.Date == DateTime.Today && DateTime.Today + t <= DateTime.Now) continue;
            var fin = t + dur;
            if (ocupadas.Any(o => t < o.fin && o.ini < fin)) continue;
            libres.Add(t.ToString(@"hh\:mm", Inv));
        }
        return libres;
    }

    JObject GetHorarios(JObject q)
    {
        var of = Oficina(S(q, "id_cita_adscripcion"));
        if (of == null) return Falla("Seleccione una adscripción válida.");
        if (!DateTime.TryParseExact(S(q, "fecha"), "yyyy-MM-dd", Inv, DateTimeStyles.None, out DateTime dia))
            return Falla("Fecha no válida: " + S(q, "fecha"));
        var tramites = TramitesPedidos(of, q["tramites"], out string error);
        if (error != null) return Falla(error);
        var libres = HorasLibres(of, dia, tramites.Sum(t => Entero(S(t.tramite, "duracion_tramite"), 0)));
        return Ok(new JArray(libres), libres.Count == 0 ? "No hay horarios disponibles en esta fecha." : "Consulta exitosa");
    }

    JObject RegistrarCita(JObject q)
    {
        var of = Oficina(S(q, "id_cita_adscripcion"));
        if (of == null) return Falla("Seleccione una adscripción válida.");
        if (!DateTime.TryParseExact(S(q, "fecha"), "yyyy-MM-dd", Inv, DateTimeStyles.None, out DateTime dia))
            return Falla("Fecha no válida: " + S(q, "fecha"));
        if (!TimeSpan.TryParseExact(S(q, "hora_inicio"), new[] { @"hh\:mm", @"h\:mm", @"hh\:mm\:ss" }, Inv, out TimeSpan hora))
            return Falla("Hora no válida: " + S(q, "hora_inicio"));
        if (S(q, "nombre") == "" || S(q, "paterno") == "" || S(q, "correo") == "")
            return Falla("El nombre, el primer apellido y el correo son obligatorios.");
        var tramites = TramitesPedidos(of, q["tramites"], out string error);
        if (error != null) return Falla(error);
        foreach (var t in tramites.Where(t => S(t.tramite, "necesita_expediente") == "1"))
            if (t.numero == "" || t.anio == "" || !Lista("citas", "materias").Any(m => S(m, "id_cita_materia") == t.materia))
                return Falla("El trámite " + S(t.tramite, "descripcion") + " necesita número, año y materia del expediente.");
        int duracion = tramites.Sum(t => Entero(S(t.tramite, "duracion_tramite"), 0));
        string horaTexto = hora.ToString(@"hh\:mm", Inv);
        if (!HorasLibres(of, dia, duracion).Contains(horaTexto))
            return Ok(new JArray(), "El horario elegido ya no se encuentra disponible.");

        string id = (_siguienteCita++).ToString(Inv);
        int n = 0;
        var cita = new JObject
        {
            ["id_cita_registro"] = id, ["dispositivo_id"] = S(q, "dispositivo_id"), ["id_cita_adscripcion"] = S(of, "id_cita_adscripcion"),
            ["fecha"] = dia.ToString("yyyy-MM-dd", Inv), ["hora"] = horaTexto, ["duracion"] = duracion, ["estatus"] = "activa",
            ["id_cita_estatus"] = S(q, "id_cita_estatus"), ["estatus_nota"] = "",
            ["registrada"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm", Inv),
            ["tramites"] = new JArray(tramites.Select(t =>
            {
                bool exp = S(t.tramite, "necesita_expediente") == "1";
                return new JObject
                {
                    ["id_cita_carpeta_registro"] = id + "-" + (++n), ["id_cita_registro"] = id,
                    ["id_cita_tipo_tramite"] = S(t.tramite, "id_cita_tipo_tramite"), ["desc_tipo_tramite"] = S(t.tramite, "descripcion"),
                    ["necesita_expediente"] = S(t.tramite, "necesita_expediente"),
                    ["numero"] = exp ? t.numero : "", ["anio"] = exp ? t.anio : "", ["id_cita_materia"] = exp ? t.materia : "",
                    ["desc_materia"] = exp ? S(Lista("citas", "materias").FirstOrDefault(m => S(m, "id_cita_materia") == t.materia), "descripcion") : ""
                };
            }))
        };
        foreach (string k in new[] { "nombre", "paterno", "materno", "telefono", "correo", "condicion_especial", "notas_adicionales" })
            cita[k] = S(q, k);
        _citas.Add(cita);
        return Ok(new JArray(Registro(cita)), "Cita registrada");
    }

    JObject Registro(JToken c) => new JObject
    {
        ["id_cita_registro"] = S(c, "id_cita_registro"),
        ["tramite"] = string.Join("\n", c["tramites"].Select(t => S(t, "desc_tipo_tramite"))),
        ["tramites"] = c["tramites"].DeepClone(),
        ["adscripcion"] = S(Oficina(S(c, "id_cita_adscripcion")), "descripcion"),
        ["fecha"] = S(c, "fecha"), ["hora"] = S(c, "hora"),
        ["ruta_acuse"] = _base + "archivos/acuses/" + S(c, "id_cita_registro") + ".pdf"
    };

    JObject CancelarCita(JObject q)
    {
        var c = _citas.FirstOrDefault(x => S(x, "id_cita_registro") == S(q, "id_cita_registro") && S(x, "estatus") == "activa");
        if (c == null) return Ok(new JArray(), "No hay una cita activa con ese número.");
        c["estatus"] = "cancelada";
        c["estatus_nota"] = S(q, "estatus_nota");
        return Ok(new JArray(Registro(c)), "Cita cancelada");
    }

    byte[] PdfAcuse(string id)
    {
        var c = _citas.FirstOrDefault(x => S(x, "id_cita_registro") == id);
        if (c == null) return null;
        var lineas = new List<string>
        {
            "Folio de la cita: " + id, "Dependencia: " + S(Oficina(S(c, "id_cita_adscripcion")), "descripcion"),
            "Fecha: " + S(c, "fecha") + "   Hora: " + S(c, "hora") + "   Duración: " + S(c, "duracion") + " min.",
            "Nombre: " + (S(c, "nombre") + " " + S(c, "paterno") + " " + S(c, "materno")).Trim(),
            "Correo: " + S(c, "correo") + "   Teléfono: " + S(c, "telefono"), "Registrada: " + S(c, "registrada"),
            "Estado: " + (S(c, "estatus") == "activa" ? "Activa" : "Cancelada (" + S(c, "estatus_nota") + ")"), "", "Trámites:"
        };
        lineas.AddRange(c["tramites"].Select(t => "  - " + S(t, "desc_tipo_tramite")
            + (S(t, "necesita_expediente") == "1" ? " (" + S(t, "numero") + "/" + S(t, "anio") + " " + S(t, "desc_materia") + ")" : "")));
        if (S(c, "condicion_especial") != "") lineas.Add("Condición especial: " + S(c, "condicion_especial"));
        if (S(c, "notas_adicionales") != "") lineas.Add("Notas: " + S(c, "notas_adicionales"));
        lineas.Add("");
        lineas.Add("Presente este acuse el día de su cita.");
        return Archivos.Pdf("Acuse de reservación de cita", lineas);
    }

    // ---------------------------------------------------------------- electronic court file

    JToken Usuario(string correo) =>
        Lista("tribunal", "usuarios").FirstOrDefault(u => string.Equals(S(u, "correo"), correo, StringComparison.OrdinalIgnoreCase));

    JToken Juzgado(string clave) => Lista("tribunal", "juzgados").FirstOrDefault(j => S(j, "claveDependencia") == clave);

    JObject Login(JObject q)
    {
        var u = Usuario(S(q, "correo"));
        if (u == null || S(q, "password") == "" || S(u, "password") != S(q, "password"))
            return new JObject { ["status"] = "error", ["total"] = 0, ["msg"] = "Usuario y/o contraseña inválidos", ["data"] = new JArray() };
        var perfil = (JObject)u.DeepClone();
        perfil.Remove("password");
        perfil.Remove("autorizados");
        return new JObject { ["status"] = "success", ["total"] = 1, ["data"] = new JArray(perfil) };
    }

    /// <summary>Status "true" with the courts where that user is authorised; unknown user: "false".</summary>
    JObject DependenciasAutorizadas(JObject q)
    {
        var u = Usuario(S(q, "CorreoElectronico"));
        if (u == null) return Falla("Usuario no encontrado.", "false");
        var data = new JArray(u["autorizados"].Select(k => Juzgado((string)k)).Where(j => j != null)
            .Select(j => Campos(j, "claveDependencia", "Dependencia", "DependenciaCorto", "DependenciaAbreviado")));
        var r = Ok(data, data.Count == 0 ? "El usuario no tiene dependencias autorizadas." : "Consulta exitosa");
        r["status"] = "true";
        return r;
    }

    /// <summary>The user's filings in a court where the user is authorised, narrowed by Numero
    /// and Anio when given; none: success with totalCount 0 and a msg.</summary>
    JObject GestionesAutorizadas(JObject q)
    {
        string correo = S(q, "CorreoElectronico"), clave = S(q, "ClaveDependencia");
        var u = Usuario(correo);
        if (u == null || !u["autorizados"].Any(k => (string)k == clave))
            return Ok(new JArray(), "No tiene gestiones autorizadas en ese juzgado.");
        int numero = Entero(S(q, "Numero"), -1), anio = Entero(S(q, "Anio"), -1);
        var juz = Juzgado(clave);
        string materia = S(Lista("tribunal", "materias").FirstOrDefault(m => S(m, "idMateria") == S(juz, "idMateria")), "Materia");
        var data = new JArray(Lista("tribunal", "gestiones")
            .Where(g => S(g, "claveDependencia") == clave && g["correos"].Any(c => string.Equals((string)c, correo, StringComparison.OrdinalIgnoreCase))
                     && (S(q, "Numero") == "" || Entero(S(g, "numero"), -2) == numero)
                     && (S(q, "Anio") == "" || Entero(S(g, "anio"), -2) == anio))
            .Select(g =>
            {
                var o = Campos(g, "idRecepcion", "idGestion", "numero", "anio", "claveTipoGestion", "TipoGestion", "FPresentacion",
                    "FHPresentacion", "FolioRecepcion", "AnioRecepcion", "Proceso", "Tramite");
                o["iddependencia"] = clave;
                o["Descripcion"] = S(g, "numero") + "/" + S(g, "anio");
                o["Materia"] = materia;
                o["Dependencia"] = S(juz, "Dependencia");
                o["Partes"] = string.Join("\r", g["partes"].Select(p => (string)p));
                return o;
            }));
        return Ok(data, data.Count == 0 ? "No se encontraron gestiones con los datos proporcionados." : "Consulta exitosa");
    }

    static readonly string[] CamposHistorial =
    {
        "idArchivo", "UsuarioAsignado", "idGestion", "idTarea", "Tarea", "idTipoArchivo", "TipoArchivo", "FolioArchivo",
        "AnioFolioArchivo", "RutaArchivo", "NombreArchivo", "Sintesis", "FAcuerdo", "FDevolucion", "FLiberacion", "idSentido",
        "Sentido", "Provehidos", "idAFavorde", "idEtapaProcesal", "EtapaProcesal", "esSecreto", "GeneraCuadernillo",
        "idTipoCuadernillo", "CuadernoPrueba", "idUsuario", "idCuadernillo", "idCarpeta", "foliador", "tieneDocumento"
    };

    /// <summary>A proceeding with every history field; fields the data file leaves out are derived or "".</summary>
    JObject Actuacion(JToken a, JToken g)
    {
        var o = new JObject();
        foreach (string k in CamposHistorial) o[k] = S(a, k);
        if (S(a, "NombreArchivo") != "" && S(a, "RutaArchivo") == "")
            o["RutaArchivo"] = "expedientes/" + S(g, "claveDependencia") + "/" + S(g, "anio") + "/" + S(g, "numero") + "/" + S(a, "NombreArchivo");
        if (S(a, "FDevolucion") == "") o["FDevolucion"] = S(a, "FAcuerdo");
        if (S(a, "FLiberacion") == "") o["FLiberacion"] = S(a, "FAcuerdo");
        if (S(a, "esSecreto") == "") o["esSecreto"] = "0";
        if (S(a, "GeneraCuadernillo") == "") o["GeneraCuadernillo"] = "0";
        if (S(a, "foliador") == "") o["foliador"] = S(a, "FolioArchivo");
        if (S(a, "idCarpeta") == "") o["idCarpeta"] = S(a, "idGestion");
        if (S(a, "tieneDocumento") == "") o["tieneDocumento"] = "0";
        return o;
    }

    JToken Gestion(string idGestion, string clave) =>
        Lista("tribunal", "gestiones").FirstOrDefault(g => S(g, "idGestion") == idGestion && S(g, "claveDependencia") == clave);

    JObject Historial(JObject q)
    {
        var g = Gestion(S(q, "idGestion"), S(q, "ClaveDependencia"));
        if (g == null) return Ok(new JArray(), "No existe la gestión en ese juzgado.");
        var data = new JArray(Lista("tribunal", "actuaciones").Where(a => S(a, "idGestion") == S(g, "idGestion"))
            .OrderByDescending(a => S(a, "FAcuerdo")).Select(a => Actuacion(a, g)));
        return Ok(data, data.Count == 0 ? "La gestión no tiene actuaciones." : "Consulta exitosa");
    }

    JObject DocumentoActuacion(JObject q)
    {
        var a = Lista("tribunal", "actuaciones").FirstOrDefault(x => S(x, "idArchivo") == S(q, "idArchivo"));
        var g = a == null ? null : Gestion(S(a, "idGestion"), S(q, "ClaveDependencia"));
        if (g == null || S(a, "tieneDocumento") != "1")
            return new JObject { ["status"] = "false", ["msg"] = "La actuación no tiene documento disponible.", ["Archivo"] = "", ["detArchivo"] = new JArray() };
        var act = Actuacion(a, g);
        var det = Campos(act, "idArchivo", "idGestion", "idTipoArchivo", "FolioArchivo", "AnioFolioArchivo", "RutaArchivo", "NombreArchivo", "esSecreto", "TipoArchivo");
        det["idDependencia"] = S(g, "claveDependencia");
        det["Ruta"] = S(act, "RutaArchivo");
        var pdf = Archivos.Pdf(S(a, "Tarea") + ": " + S(a, "Provehidos"), new[]
        {
            S(Juzgado(S(g, "claveDependencia")), "Dependencia"),
            S(g, "TipoGestion") + " " + S(g, "numero") + "/" + S(g, "anio") + " - " + S(g, "Tramite"),
            "Partes: " + string.Join("; ", g["partes"].Select(p => (string)p)),
            "Fecha de acuerdo: " + S(a, "FAcuerdo") + "   Folio: " + S(a, "FolioArchivo") + "/" + S(a, "AnioFolioArchivo"),
            "Etapa procesal: " + S(a, "EtapaProcesal"), "", "Proveído: " + S(a, "Provehidos"), "", S(a, "Sintesis")
        });
        return new JObject { ["status"] = "true", ["Archivo"] = Convert.ToBase64String(pdf), ["detArchivo"] = new JArray(det) };
    }

    // ---------------------------------------------------------------- electronic notices

    JToken Notificacion(string correo, string id) => Lista("notificaciones").FirstOrDefault(n =>
        S(n, "id") == id && string.Equals(S(n, "correo"), correo, StringComparison.OrdinalIgnoreCase));

    /// <summary>That mail's notices, newest first: tipo "0" all, "1" pending (not read yet), "4" read.</summary>
    JObject ConsultaNotificaciones(JObject q)
    {
        string tipo = S(q, "tipo");
        if (tipo != "0" && tipo != "1" && tipo != "4") return Falla("Tipo de consulta no válido: " + tipo);
        var data = new JArray(Lista("notificaciones")
            .Where(n => string.Equals(S(n, "correo"), S(q, "correo"), StringComparison.OrdinalIgnoreCase))
            .Where(n => tipo == "0" || (tipo == "1") == (S(n, "fechaNotificacionLeida") == ""))
            .OrderByDescending(n => S(n, "fechaNotificacion"))
            .Select(n =>
            {
                bool pendiente = S(n, "fechaNotificacionLeida") == "";
                var o = Campos(n, "id", "descripcion", "diligencia", "juzgado", "expediente", "fechaNotificacion", "fechaNotificacionLeida");
                o["imagen"] = _base + (pendiente ? "archivos/img/notificacion-pendiente.png" : "archivos/img/notificacion-leida.png");
                o["colorTitulo"] = pendiente ? "#C62828" : "#424242";
                o["estiloTitulo"] = pendiente ? "Bold" : "None";
                o["banderaRoja"] = pendiente;
                return o;
            }));
        return Ok(data, data.Count == 0 ? "No hay notificaciones." : "Consulta exitosa");
    }

    /// <summary>One notice with its documents; reading a pending one marks it read today.
    /// Unknown (or another mail's): success with empty data.</summary>
    JObject TraeNotificacion(JObject q)
    {
        var n = Notificacion(S(q, "correo"), S(q, "idcedula"));
        JObject r;
        if (n == null)
        {
            r = Ok(new JArray(), "No se encontró la notificación.");
            r["doctos"] = new JArray();
            return r;
        }
        if (S(n, "fechaNotificacionLeida") == "") n["fechaNotificacionLeida"] = DateTime.Today.ToString("yyyy-MM-dd", Inv);
        r = Ok(new JArray(Campos(n, "id", "juzgado", "diligencia", "expediente", "fechaNotificacion", "fechaNotificacionLeida", "notificado", "notificador")));
        r["doctos"] = new JArray(n["doctos"].Select(d => new JObject
        {
            ["idArchivo"] = S(d, "idArchivo"), ["idCedula"] = S(n, "id"), ["NombreArchivo"] = S(d, "NombreArchivo"),
            ["RutaArchivo"] = _base + "archivos/notificaciones/" + S(n, "id") + "-" + S(d, "idArchivo") + ".pdf",
            ["Clasificacion"] = S(d, "Clasificacion")
        }));
        return r;
    }

    byte[] PdfNotificacion(JToken n, string idArchivo)
    {
        var d = n?["doctos"].FirstOrDefault(x => S(x, "idArchivo") == idArchivo);
        if (d == null) return null;
        return Archivos.Pdf(S(d, "Clasificacion") + ": " + S(d, "NombreArchivo"), new[]
        {
            S(n, "juzgado"), "Expediente: " + S(n, "expediente") + "   Diligencia: " + S(n, "diligencia"),
            "Fecha de notificación: " + S(n, "fechaNotificacion"), "Notificado: " + S(n, "notificado"),
            "Notificador: " + S(n, "notificador"), "", S(d, "texto")
        });
    }

    JObject TraeDoctoNotificacion(JObject q)
    {
        var n = Notificacion(S(q, "correo"), S(q, "idcedula"));
        var pdf = PdfNotificacion(n, S(q, "idarchivo"));
        if (pdf == null) return Falla("No se encontró el documento solicitado.");
        string nombre = S(n["doctos"].First(x => S(x, "idArchivo") == S(q, "idarchivo")), "NombreArchivo");
        return Ok(new JArray(new JObject { ["nombrearchivo"] = nombre, ["archivo"] = Convert.ToBase64String(pdf) }));
    }

    // ---------------------------------------------------------------- served PDF addresses

    /// <summary>/archivos/edocuenta/{fondo}-{first 12 of key}-{ident}.pdf, /archivos/acuses/{id}.pdf
    /// and /archivos/notificaciones/{idcedula}-{idarchivo}.pdf, built from the record now.</summary>
    byte[] PdfDeRuta(string ruta)
    {
        string[] partes = ruta.Split('/');
        if (partes.Length != 4) return null;
        string[] id = partes[3].Substring(0, partes[3].Length - 4).Split('-');
        switch (partes[2])
        {
            case "edocuenta": return id.Length == 3 ? PdfEdoCuenta(id[0], id[1], id[2]) : null;
            case "acuses": return id.Length == 1 ? PdfAcuse(id[0]) : null;
            case "notificaciones":
                return id.Length == 2 ? PdfNotificacion(Lista("notificaciones").FirstOrDefault(n => S(n, "id") == id[0]), id[1]) : null;
            default: return null;
        }
    }

    // ---------------------------------------------------------------- helpers

    IEnumerable<JToken> Lista(params string[] ruta)
    {
        JToken t = _datos;
        foreach (string k in ruta) t = t?[k];
        return t as JArray ?? new JArray();
    }

    /// <summary>A data-file address starting with "/" is served here, so it gets this server's base.</summary>
    string Url(string s) => s.StartsWith("/") ? _base + s.Substring(1) : s;

    /// <summary>A field as text ("" when missing or null); numbers and booleans as invariant text.</summary>
    static string S(JToken o, string k)
    {
        var t = o is JObject ? o[k] : null;
        if (t == null || t.Type == JTokenType.Null) return "";
        return (t is JValue v ? Convert.ToString(v.Value, Inv) ?? "" : t.ToString(Formatting.None)).Trim();
    }

    static JObject Campos(JToken o, params string[] campos)
    {
        var r = new JObject();
        foreach (string k in campos) r[k] = S(o, k);
        return r;
    }

    static JObject Ok(JArray data, string msg = "Consulta exitosa") => new JObject
    {
        ["status"] = "success", ["totalCount"] = data.Count, ["msg"] = msg, ["data"] = data
    };

    static JObject Falla(string msg, string status = "error") => new JObject
    {
        ["status"] = status, ["totalCount"] = 0, ["msg"] = msg, ["data"] = new JArray()
    };

    /// <summary>Unknown action, bad JSON and the like.</summary>
    static JObject Simple(string msg) => new JObject { ["status"] = "error", ["msg"] = msg };

    static int Entero(string s, int porDefecto) =>
        int.TryParse(s, NumberStyles.Integer, Inv, out int n) ? n : porDefecto;

    static TimeSpan Hora(string s) =>
        TimeSpan.TryParseExact(s, new[] { @"hh\:mm", @"h\:mm" }, Inv, out TimeSpan t) ? t : TimeSpan.Zero;

    static bool Fecha(string s, out DateTime d) =>
        DateTime.TryParseExact(s, new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd", "dd-MM-yyyy", "dd.MM.yyyy" }, Inv, DateTimeStyles.None, out d);

    /// <summary>Lower case without accents, for matching search words.</summary>
    static string Plano(string s)
    {
        var sb = new StringBuilder();
        foreach (char c in (s ?? "").ToLowerInvariant())
        {
            int i = "áàäâéèëêíìïîóòöôúùüûñç".IndexOf(c);
            sb.Append(i < 0 ? c : "aaaaeeeeiiiioooouuuunc"[i]);
        }
        return sb.ToString();
    }

    static string[] Palabras(string filtro) =>
        Plano(filtro).Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>True when every word appears in one of the fields (no words: true).</summary>
    static bool Coincide(string[] palabras, params string[] campos)
    {
        var textos = campos.Select(Plano).ToList();
        return palabras.All(p => textos.Any(t => t.Contains(p)));
    }
}
