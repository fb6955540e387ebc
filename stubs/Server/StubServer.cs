// The back-end stand-in: every route the app calls, under the path prefixes its settings point at
// (codeauth/, api/v1/, rrhh/api/, workflow/api/v1/, casino/api/v1/, transversal/api/, login-api/,
// feriados/, Auth/, files/), answering in the shapes the app's classes deserialize.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using static DaltaRa.Server.Store;

namespace DaltaRa.Server
{
    public static class StubServer
    {
        static readonly JsonSerializerOptions Opts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        const int NewsPageSize = 5, ContactsPageSize = 10;

        /// <summary>Loads data.json (next to this assembly, or dataPath), maps every route and binds to url. The
        /// e-mailed codes are written as lines to mail. The Store is registered as a service.</summary>
        public static WebApplication Build(string url, TextWriter mail, string dataPath = null)
        {
            var store = new Store(dataPath ?? Path.Combine(Path.GetDirectoryName(typeof(StubServer).Assembly.Location), "data.json"));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(StubServer).Assembly.GetName().Name
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            MapLogin(app, store, mail);
            MapApi(app, store);
            MapServices(app, store);
            return app;
        }

        // ---- helpers ----
        static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}/";

        static IResult J(HttpContext c, JsonNode n, int status = 200) =>
            Results.Text(n.ToJsonString(Opts).Replace("{base}", Base(c)), "application/json", Encoding.UTF8, status);

        static IResult Err(HttpContext c, int status, string msg) => J(c, new JsonObject
        {
            ["isValid"] = false, ["errorMessage"] = msg, ["error"] = new JsonObject { ["errorCode"] = status, ["errorMessage"] = msg }
        }, status);

        static JsonObject Data(JsonNode data) => new() { ["data"] = data, ["isValid"] = true };

        static async Task<JsonObject> Body(HttpContext c)
        {
            try
            {
                var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
            }
            catch (Exception) { return new JsonObject(); }
        }

        static JsonObject Me(HttpContext c) => (JsonObject)c.Items["user"];
        static int MeId(HttpContext c) => I(Me(c)["userId"]);

        static RouteGroupBuilder Authed(WebApplication app, string prefix, Store s) =>
            app.MapGroup(prefix).AddEndpointFilter(async (ctx, next) =>
            {
                var h = ctx.HttpContext.Request.Headers.Authorization.ToString();
                JsonObject u;
                lock (s) u = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? s.UserFromToken(h[7..].Trim()) : null;
                if (u == null) return Results.StatusCode(401);
                ctx.HttpContext.Items["user"] = u;
                return await next(ctx);
            });

        static (JsonArray Items, JsonObject Pagination) Page(IEnumerable<JsonNode> all, int page, int size)
        {
            var list = all.ToList();
            page = Math.Max(page, 1);
            int total = (list.Count + size - 1) / size;
            return (new JsonArray(list.Skip((page - 1) * size).Take(size).ToArray()), new JsonObject
            {
                ["pageNumber"] = page, ["pageSize"] = size, ["pageTotal"] = total, ["pageNext"] = page < total ? page + 1 : 0
            });
        }

        static string Fold(string s) => new string((s ?? "").Normalize(NormalizationForm.FormD)
            .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();

        // Applies f to every string value inside n.
        static void MapStrings(JsonNode n, Func<string, string> f)
        {
            if (n is JsonObject o)
                foreach (var k in o.Select(p => p.Key).ToList())
                {
                    if (o[k] is JsonValue v && v.GetValueKind() == JsonValueKind.String) o[k] = f(v.GetValue<string>());
                    else MapStrings(o[k], f);
                }
            else if (n is JsonArray a)
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i] is JsonValue v && v.GetValueKind() == JsonValueKind.String) a[i] = f(v.GetValue<string>());
                    else MapStrings(a[i], f);
                }
        }

        // Replaces {key} with the user's fields and HR values ({base} and unknown keys stay).
        static string FillUser(string text, JsonObject u) => System.Text.RegularExpressions.Regex.Replace(text, @"\{(\w+)\}", m =>
        {
            var k = m.Groups[1].Value;
            if (k == "hoy") return DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            var v = u["rrhh"]?[k] ?? (k == "base" ? null : u[k]);
            return v == null ? m.Value : S(v);
        });

        static JsonObject Comment(Store s, JsonNode cm, int idContenido)
        {
            var u = s.User(I(cm["userId"]));
            var foto = S(u?["foto"]);
            return new JsonObject
            {
                ["idComentario"] = I(cm["idComentario"]), ["userId"] = S(cm["userId"]), ["userName"] = u == null ? "" : s.FullName(u),
                ["urlimagen"] = string.IsNullOrEmpty(foto) ? "{base}files/avatar.png" : foto, ["idContenido"] = idContenido,
                ["texto"] = S(cm["texto"]), ["fechaPublicacion"] = S(cm["fechaPublicacion"])
            };
        }

        static JsonObject ContenidoJson(Store s, JsonObject c, int userId)
        {
            var o = c.DeepClone().AsObject();
            var likes = c["likes"].AsArray().Select(I).ToList();
            foreach (var k in new[] { "likes", "categoria", "publico" }) o.Remove(k);
            int id = I(c["idContenido"]);
            o["idEmpresa"] = I(s.Data["empresa"]["idEmpresa"]);
            o["vigenciaDesde"] = S(c["fechaPublicacion"]);
            o["activo"] = true;
            o["usuarioLike"] = likes.Contains(userId);
            o["cantidadLikes"] = likes.Count;
            o["comentario"] = new JsonArray(c["comentario"].AsArray().Select(cm => (JsonNode)Comment(s, cm, id)).ToArray());
            return o;
        }

        static JsonObject Widget(JsonObject c, int userId)
        {
            var links = c["link"].AsArray();
            var img = links.FirstOrDefault(l => I(l["idTipoLink"]) == 1) ?? links.FirstOrDefault(l => I(l["idTipoLink"]) == 7);
            var likes = c["likes"].AsArray().Select(I).ToList();
            return new JsonObject
            {
                ["idcontenido"] = I(c["idContenido"]), ["titulo"] = S(c["titulo"]), ["fechaPublicacion"] = S(c["fechaPublicacion"]),
                ["imageUrl"] = S(img?["valor"]) ?? "", ["cuerpo"] = S(c["cuerpo"]), ["fijado"] = B(c["fijado"]), ["urlLink"] = "",
                ["tipoLink"] = 0, ["funcionalidad"] = I(c["idTipoContenido"]) == 3 ? 10 : 20, ["link"] = links.DeepClone(),
                ["usuarioLike"] = likes.Contains(userId), ["cantidadLikes"] = likes.Count
            };
        }

        static bool Empresa(Store s, int id) => id == I(s.Data["empresa"]["idEmpresa"]);

        // ---- sign-in: e-mailed code, RUT, the ClaveÚnica stand-in, holidays, files ----
        static void MapLogin(WebApplication app, Store s, TextWriter mail)
        {
            app.MapPost("/codeauth/EnviarCodigo", async (HttpContext c) =>
            {
                var b = await Body(c);
                var correo = S(b["correo"]);
                if (string.IsNullOrWhiteSpace(correo)) return Err(c, 400, "Debe ingresar un correo");
                lock (s)
                {
                    var u = s.UserByEmail(correo, I(b["idEmpresa"]));
                    if (u == null) return Results.NoContent();
                    var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                    s.Codes[S(u["email"]).ToLowerInvariant() + "|" + S(u["idEmpresa"])] = (code, DateTime.UtcNow.AddMinutes(10));
                    lock (mail) { mail.WriteLine($"Código para {S(u["email"])}: {code}"); mail.Flush(); }
                    return J(c, Data("Código enviado a " + S(u["email"])));
                }
            });

            app.MapPost("/codeauth/CodeValidatorLogin", async (HttpContext c) =>
            {
                var b = await Body(c);
                lock (s)
                {
                    var u = s.UserByEmail(S(b["correo"]), I(b["idEmpresa"]));
                    var key = u == null ? null : S(u["email"]).ToLowerInvariant() + "|" + S(u["idEmpresa"]);
                    if (key == null || !s.Codes.TryGetValue(key, out var entry) || entry.Expires < DateTime.UtcNow
                        || entry.Code != (S(b["codigo"]) ?? "").Trim())
                        return Err(c, 400, "Código inválido o expirado");
                    s.Codes.Remove(key);
                    return J(c, s.LoginJson(u));
                }
            });

            app.MapPost("/login-api/api/Login/LoginWithRut", async (HttpContext c) =>
            {
                if (c.Request.Headers["apiKey"].ToString() == "") return Err(c, 401, "apiKey inválida");
                var b = await Body(c);
                lock (s)
                {
                    var u = s.UserByRut(S(b["Rut"]), I(b["IdEmpresa"]));
                    return u == null ? Err(c, 404, "RUT no encontrado") : J(c, s.LoginJson(u));
                }
            });

            app.MapGet("/Auth/claveunica", (HttpContext c) =>
            {
                var redirect = c.Request.Query["redirect_uri"].ToString();
                if (redirect == "") return Err(c, 400, "Falta redirect_uri");
                lock (s)
                {
                    var u = s.Objs("usuarios").FirstOrDefault(x => B(x["claveUnica"]));
                    if (u == null) return Err(c, 404, "Sin persona de ClaveÚnica");
                    var state = c.Request.Query["state"].ToString();
                    return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "run=" + Uri.EscapeDataString(S(u["rut"]))
                        + "&access_token=" + s.Token(u) + (state == "" ? "" : "&state=" + Uri.EscapeDataString(state)));
                }
            });

            app.MapGet("/Auth/claveunicalogout", (HttpContext c) =>
            {
                var q = c.Request.Query;
                var to = q["redirect"].ToString() is { Length: > 0 } r ? r : q["redirect_uri"].ToString() is { Length: > 0 } r2 ? r2 : "APPMOVIL://";
                return Results.Redirect(to);
            });

            app.MapGet("/feriados/{year:int}", (HttpContext c, int year) =>
            {
                if (year < 1900 || year > 2200) return Err(c, 400, "Año inválido");
                lock (s)
                    return J(c, new JsonArray(s.Objs("feriados").Select(f => (JsonNode)new JsonObject
                    {
                        ["nombre"] = S(f["nombre"]), ["comentarios"] = "", ["fecha"] = $"{year:D4}-{S(f["fecha"])}",
                        ["irrenunciable"] = S(f["irrenunciable"]), ["tipo"] = S(f["tipo"])
                    }).ToArray()));
            });

            app.MapGet("/files/{**path}", (HttpContext c, string path) =>
            {
                var ext = Path.GetExtension(path ?? "").TrimStart('.').ToLowerInvariant();
                var type = ext switch
                {
                    "png" or "jpg" or "jpeg" or "gif" => "image/png", "pdf" => "application/pdf", "mp3" => "audio/mpeg",
                    "mp4" => "video/mp4", "html" => "text/html; charset=utf-8", _ => "application/octet-stream"
                };
                lock (s)
                    if (s.Uploads.TryGetValue(path, out var up))
                        return Results.Bytes(up, ext is "jpg" or "jpeg" ? "image/jpeg" : type);
                    else if (path.StartsWith("uploads/", StringComparison.OrdinalIgnoreCase))
                        return Results.NotFound();
                byte[] bytes = ext switch
                {
                    "png" or "jpg" or "jpeg" or "gif" => Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="),
                    "pdf" => Pdf(),
                    "mp3" => new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.Concat(new byte[413]).ToArray(),
                    "mp4" => Convert.FromHexString("000000186674797069736F6D0000020069736F6D6D703431"),
                    "html" => Encoding.UTF8.GetBytes($"<html><head><title>{Path.GetFileNameWithoutExtension(path)}</title></head><body><h1>{Path.GetFileNameWithoutExtension(path)}</h1><p>Página servida por el servidor de prueba.</p></body></html>"),
                    _ => null
                };
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, type);
            });
        }

        static byte[] Pdf()
        {
            var objs = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>" };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++) { offsets.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n"); }
            int xref = sb.Length;
            sb.Append($"xref\n0 {objs.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
            sb.Append($"trailer\n<< /Size {objs.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        // ---- API_URL: base + api/v1/ ----
        static void MapApi(WebApplication app, Store s)
        {
            var pub = app.MapGroup("/api/v1");
            pub.MapGet("Instancias/Empresa/{id:int}/MOBILE", (HttpContext c, int id) =>
            {
                lock (s)
                    return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(new JsonArray(new JsonObject
                    {
                        ["idInstancia"] = 1, ["idEmpresa"] = id, ["nombre"] = "MOBILE", ["imgLogin"] = S(s.Data["empresa"]["imgLogin"])
                    })));
            });
            pub.MapGet("LadoPublico/Mobile/Left/Empresa/{id:int}", (HttpContext c, int id) =>
            {
                lock (s) return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(Menu(s, "publicLeft", id)));
            });
            pub.MapGet("LadoPublico/Mobile/Empresa/{id:int}/Noticias", (HttpContext c, int id) =>
            {
                lock (s)
                    return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(new JsonArray(s.Objs("contenidos")
                        .Where(x => B(x["publico"]) && I(x["idTipoContenido"]) == 1).OrderByDescending(x => D(x["fechaPublicacion"]))
                        .Select(x => (JsonNode)ContenidoJson(s, x, 0)).ToArray())));
            });
            pub.MapGet("LadoPublico/Mobile/Noticias/{id:int}", (HttpContext c, int id) =>
            {
                lock (s)
                {
                    var x = s.Contenido(id);
                    return x == null || !B(x["publico"]) ? Err(c, 404, "Noticia no encontrada") : J(c, Data(ContenidoJson(s, x, 0)));
                }
            });

            var api = Authed(app, "/api/v1", s);
            api.MapGet("Portadas/Mobile/{id:int}/Hora/{hora}", (HttpContext c, int id, string hora) =>
            {
                var at = DateTime.TryParse(hora, CultureInfo.InvariantCulture, DateTimeStyles.None, out var h) ? h : DateTime.Now;
                lock (s)
                {
                    if (!Empresa(s, id)) return Err(c, 404, "Empresa no encontrada");
                    var p = s.Data["portada"];
                    var zones = new JsonArray();
                    foreach (var z in p["widgetZone"].AsArray())
                    {
                        var items = z["contenidos"] is JsonArray ids
                            ? ids.Select(i => s.Contenido(I(i))).Where(x => x != null && D(x["fechaPublicacion"]).Date <= at.Date).Select(x => (JsonNode)Widget(x, MeId(c)))
                            : z["items"].AsArray().Select(w => w.DeepClone());
                        zones.Add(new JsonObject { ["tipoWidget"] = S(z["tipoWidget"]), ["widgetZoneNombre"] = S(z["widgetZoneNombre"]), ["items"] = new JsonArray(items.ToArray()) });
                    }
                    return J(c, Data(new JsonObject { ["idportada"] = I(p["idportada"]), ["nombre"] = S(p["nombre"]), ["widgetZone"] = zones }));
                }
            });
            api.MapGet("Menus/Mobile/Left/Empresa/{id:int}", (HttpContext c, int id) =>
            {
                lock (s) return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(Menu(s, "left", id)));
            });
            api.MapGet("Menus/Mobile/Center/Empresa/{id:int}", (HttpContext c, int id) =>
            {
                lock (s) return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(Menu(s, "center", id)));
            });

            IResult News(HttpContext c, int id, int t, int n, int? cat)
            {
                lock (s)
                {
                    if (!Empresa(s, id)) return Err(c, 404, "Empresa no encontrada");
                    var (items, pagination) = Page(s.Objs("contenidos")
                        .Where(x => I(x["idTipoContenido"]) == t && (cat == null || I(x["categoria"]) == cat))
                        .OrderByDescending(x => D(x["fechaPublicacion"])).Select(x => (JsonNode)ContenidoJson(s, x, MeId(c))), n, NewsPageSize);
                    var r = Data(items);
                    r["pagination"] = pagination;
                    return J(c, r);
                }
            }
            api.MapGet("ContenidosPorPagina/Mobile/Empresa/{id:int}/TipoContenido/{t:int}/NumeroPagina/{n:int}",
                (HttpContext c, int id, int t, int n) => News(c, id, t, n, null));
            api.MapGet("ContenidosPorPagina/Mobile/Empresa/{id:int}/TipoContenido/{t:int}/NumeroPagina/{n:int}/IdCategoria/{cat:int}",
                (HttpContext c, int id, int t, int n, int cat) => News(c, id, t, n, cat));

            api.MapGet("Contenidos/Mobile/Empresa/{id:int}/TipoContenido/{t:int}", (HttpContext c, int id, int t) =>
            {
                lock (s)
                    return !Empresa(s, id) ? Err(c, 404, "Empresa no encontrada") : J(c, Data(new JsonArray(s.Objs("contenidos")
                        .Where(x => I(x["idTipoContenido"]) == t).OrderByDescending(x => B(x["fijado"])).ThenByDescending(x => D(x["fechaPublicacion"]))
                        .Select(x => (JsonNode)Widget(x, MeId(c))).ToArray())));
            });
            api.MapGet("Contenidos/Mobile/{id:int}", (HttpContext c, int id) =>
            {
                lock (s)
                {
                    var x = s.Contenido(id);
                    return x == null ? Err(c, 404, "Contenido no encontrado") : J(c, Data(ContenidoJson(s, x, MeId(c))));
                }
            });
            api.MapGet("Contenidos/Mobile/ArbolArchivo/{email}", (HttpContext c, string email) =>
            {
                lock (s)
                {
                    var u = s.UserByEmail(email, I(Me(c)["idEmpresa"]));
                    return u == null ? Err(c, 404, "Usuario no encontrado")
                        : J(c, Data(new JsonArray(s.Objs("documentos").Where(d => I(d["idEmpresa"]) == I(u["idEmpresa"])).Select(d => d.DeepClone()).ToArray())));
                }
            });
            api.MapGet("Comentarios/Contenidos/{id:int}", (HttpContext c, int id) =>
            {
                lock (s)
                {
                    var x = s.Contenido(id);
                    return x == null ? Err(c, 404, "Contenido no encontrado")
                        : J(c, Data(new JsonArray(x["comentario"].AsArray().Select(cm => (JsonNode)Comment(s, cm, id)).ToArray())));
                }
            });
            api.MapPost("Comentarios", async (HttpContext c) =>
            {
                var b = await Body(c);
                var texto = S(b["Texto"])?.Trim();
                lock (s)
                {
                    var x = s.Contenido(I(b["IdContenido"]));
                    if (x == null) return Err(c, 404, "Contenido no encontrado");
                    if (string.IsNullOrEmpty(texto)) return Err(c, 400, "El comentario no puede estar vacío");
                    if (!B(x["permiteComentarios"])) return Err(c, 400, "Este contenido no admite comentarios");
                    int next = s.Objs("contenidos").SelectMany(o => o["comentario"].AsArray()).Select(cm => I(cm["idComentario"])).DefaultIfEmpty(0).Max() + 1;
                    var cm = new JsonObject { ["idComentario"] = next, ["userId"] = MeId(c), ["texto"] = texto, ["fechaPublicacion"] = DateTime.Now.ToString("s") };
                    x["comentario"].AsArray().Add(cm);
                    return J(c, Data(Comment(s, cm, I(x["idContenido"]))), 201);
                }
            });
            IResult Like(HttpContext c, int id, bool like)
            {
                lock (s)
                {
                    var x = s.Contenido(id);
                    if (x == null) return Err(c, 404, "Contenido no encontrado");
                    var likes = x["likes"].AsArray();
                    var mine = likes.Where(l => I(l) == MeId(c)).ToList();
                    if (like && mine.Count == 0) likes.Add(MeId(c));
                    if (!like) foreach (var l in mine) likes.Remove(l);
                    return J(c, Data(new JsonObject { ["idContenido"] = id, ["cantidadLikes"] = likes.Count, ["usuarioLike"] = like }));
                }
            }
            api.MapPost("Comentarios/Like/Contenido/{id:int}", (HttpContext c, int id) => Like(c, id, true));
            api.MapDelete("Comentarios/Like/Contenido/{id:int}", (HttpContext c, int id) => Like(c, id, false));

            api.MapGet("Contactos/Mobile/Empresa/{id:int}/{page:int}/{search?}", (HttpContext c, int id, int page, string search) =>
            {
                var q = Fold(search?.Trim());
                lock (s)
                {
                    if (!Empresa(s, id)) return Err(c, 404, "Empresa no encontrada");
                    var (items, pagination) = Page(s.Objs("contactos")
                        .Where(x => q == "" || Fold($"{S(x["nombre"])} {S(x["apellido"])} {S(x["email"])}").Contains(q))
                        .OrderBy(x => Fold(S(x["nombre"]))).ThenBy(x => Fold(S(x["apellido"])))
                        .Select(x => { var o = x.DeepClone(); o["idEmpresa"] = id; return o; }), page, ContactsPageSize);
                    var r = Data(items);
                    r["pagination"] = pagination;
                    return J(c, r);
                }
            });

            api.MapGet("Eventos/Mobilev2/{cal:int}/{month:int}/{year:int}", (HttpContext c, int cal, int month, int year) =>
            {
                if (month < 1 || month > 12 || year < 1900 || year > 2200) return Err(c, 400, "Mes o año inválido");
                lock (s)
                {
                    var k = s.Objs("calendarios").FirstOrDefault(x => I(x["id"]) == cal);
                    if (k == null) return Err(c, 404, "Calendario no encontrado");
                    var eventos = new JsonArray();
                    int idx = 0;
                    foreach (var e in k["eventos"].AsArray())
                    {
                        idx++;
                        if (e["mes"] != null && I(e["mes"]) != month) continue;
                        var day = new DateTime(year, month, Math.Min(I(e["dia"]), DateTime.DaysInMonth(year, month)));
                        var allDay = e["hora"] == null;
                        var start = allDay ? day : day + TimeSpan.Parse(S(e["hora"]), CultureInfo.InvariantCulture);
                        eventos.Add(new JsonObject
                        {
                            ["idEvento"] = cal * 10000 + month * 100 + idx, ["idContenido"] = cal, ["todoDia"] = allDay, ["titulo"] = S(e["titulo"]),
                            ["bajada"] = S(e["bajada"]), ["fechaHoraInicio"] = start.ToString("s"), ["fechaHoraFin"] = (allDay ? day.AddDays(1).AddSeconds(-1) : start.AddHours(1)).ToString("s")
                        });
                    }
                    return J(c, Data(new JsonObject
                    {
                        ["fecha"] = new DateTime(year, month, 1).ToString("s"), ["color"] = S(k["color"]), ["titulo"] = S(k["titulo"]),
                        ["eventos"] = new JsonArray(eventos.OrderBy(e => S(e["fechaHoraInicio"]), StringComparer.Ordinal).Select(e => e.DeepClone()).ToArray())
                    }));
                }
            });

            api.MapPost("Usuarios/UpdateToketDevice", async (HttpContext c) =>
            {
                var b = await Body(c);
                if (string.IsNullOrWhiteSpace(S(b["DeviceToken"]))) return Err(c, 400, "Falta el token del dispositivo");
                lock (s) Me(c)["deviceToken"] = S(b["DeviceToken"]);
                return J(c, Data(S(b["DeviceToken"])));
            });
            api.MapPost("Usuarios/UpdateImgPerfil", async (HttpContext c) =>
            {
                var b = await Body(c);
                byte[] bytes;
                try { bytes = Convert.FromBase64String(S(b["ImageArray"]) ?? ""); } catch (FormatException) { return Err(c, 400, "Imagen inválida"); }
                if (bytes.Length == 0) return Err(c, 400, "Imagen vacía");
                lock (s)
                {
                    var type = S(b["Type"]);
                    var url = s.SaveUpload("perfil_" + MeId(c), string.IsNullOrEmpty(type) ? "jpg" : type, bytes);
                    Me(c)["foto"] = url;
                    return J(c, Data(new JsonObject { ["urlFile"] = url }));
                }
            });
        }

        static JsonArray Menu(Store s, string which, int empresa) =>
            new(s.Data["menus"][which].AsArray().OrderBy(m => I(m["ordenMenu"])).Select(m =>
            {
                var o = m.DeepClone().AsObject();
                o["idEmpresa"] = empresa;
                o["app"] = "MOBILE";
                return (JsonNode)o;
            }).ToArray());

        // ---- TRANSVERSAL, CASINO, WORKFLOW and RRHH services ----
        static void MapServices(WebApplication app, Store s)
        {
            var tr = Authed(app, "/transversal/api", s);
            tr.MapPost("Login/UserUpdate", async (HttpContext c) =>
            {
                var b = await Body(c);
                string nombre = S(b["Nombre"])?.Trim(), apellido = S(b["Apellido"])?.Trim(), rut = S(b["Rut"])?.Trim();
                if (string.IsNullOrEmpty(nombre) || string.IsNullOrEmpty(apellido)) return Err(c, 400, "Nombre y apellido son obligatorios");
                if (!RutValido(rut)) return Err(c, 400, "RUT inválido");
                lock (s)
                {
                    var u = Me(c);
                    u["nombres"] = nombre; u["apellidos"] = apellido; u["rut"] = rut;
                    if (!string.IsNullOrWhiteSpace(S(b["Telefono"]))) u["telefono"] = S(b["Telefono"]);
                    return J(c, Data(s.LoginInfo(u)));
                }
            });

            var casino = Authed(app, "/casino/api/v1", s);
            casino.MapPost("PerfilUsuario/GetAll", (HttpContext c) =>
            {
                lock (s) return J(c, Data(Me(c)["atributos"].DeepClone()));
            });
            casino.MapPost("PerfilUsuario/CrearAtributo", async (HttpContext c) =>
            {
                var b = await Body(c);
                var nombre = S(b["NombreAtributo"])?.Trim();
                if (string.IsNullOrEmpty(nombre)) return Err(c, 400, "Falta el nombre del atributo");
                byte[] bytes;
                try { bytes = Convert.FromBase64String(S(b["File"]?["ImageArray"]) ?? ""); } catch (FormatException) { return Err(c, 400, "Archivo inválido"); }
                if (bytes.Length == 0) return Err(c, 400, "Archivo vacío");
                lock (s)
                {
                    var url = s.SaveUpload("atributo_" + MeId(c), S(b["File"]?["Type"]) is { Length: > 0 } t ? t : Path.GetExtension(S(b["File"]?["Nombre"]) ?? "").TrimStart('.'), bytes);
                    var attrs = Me(c)["atributos"].AsArray();
                    foreach (var old in attrs.Where(a => string.Equals(S(a["nombre"]), nombre, StringComparison.OrdinalIgnoreCase)).ToList()) attrs.Remove(old);
                    var attr = new JsonObject { ["nombre"] = nombre, ["valor"] = url };
                    attrs.Add(attr);
                    return J(c, Data(attr.DeepClone()));
                }
            });
            casino.MapGet("ticket/GetAlmuerzosDisponibles", (HttpContext c) =>
            {
                lock (s) return J(c, Data(I(s.Data["casino"]["almuerzosDisponibles"])));
            });
            casino.MapPost("Ticket/GetAllForRut", async (HttpContext c) =>
            {
                var b = await Body(c);
                var rut = NormRut(S(b["rut"]));
                lock (s)
                    return J(c, Data(new JsonArray(s.Data["casino"]["tickets"].AsArray().Where(t => NormRut(S(t["Rut"])) == rut && rut != "")
                        .OrderByDescending(t => D(t["Fecha"])).ThenByDescending(t => I(t["IdTicket"])).Select(Ticket).ToArray())));
            });
            casino.MapPost("Ticket/CrearTicket", async (HttpContext c) =>
            {
                var b = await Body(c);
                lock (s)
                {
                    var cas = s.Data["casino"];
                    var tickets = cas["tickets"].AsArray();
                    var rut = NormRut(S(b["Rut"]));
                    if (rut == "") return Err(c, 400, "Falta el RUT");
                    var fecha = D(b["Fecha"]) is var f && f != DateTime.MinValue ? f.Date : DateTime.Today;
                    JsonObject Refuse(string msg) => new() { ["data"] = null, ["isValid"] = false, ["error"] = new JsonObject { ["errorCode"] = 1, ["errorMessage"] = msg } };
                    if (tickets.Any(t => NormRut(S(t["Rut"])) == rut && D(t["Fecha"]).Date == fecha && !B(t["Anulado"])))
                        return J(c, Refuse("Ya tienes un vale de almuerzo para hoy."));
                    if (I(cas["almuerzosDisponibles"]) <= 0)
                        return J(c, Refuse("No quedan almuerzos disponibles."));
                    cas["almuerzosDisponibles"] = I(cas["almuerzosDisponibles"]) - 1;
                    var t = new JsonObject
                    {
                        ["IdTicket"] = tickets.Select(x => I(x["IdTicket"])).DefaultIfEmpty(0).Max() + 1, ["Fecha"] = fecha.ToString("s"),
                        ["Hora"] = S(b["Hora"]) ?? DateTime.Now.ToString("HH:mm"), ["Nombre"] = S(b["Nombre"]), ["Rut"] = S(b["Rut"]), ["Tipo"] = S(b["Tipo"]),
                        ["FormaPago"] = I(b["IdFormaPagoTicket"]) == 1 ? "Descuento por liquidación" : "Otro", ["Valor"] = I(b["Valor"]),
                        ["Anulado"] = false, ["Estado"] = S(b["Estado"]) ?? "Emitido", ["tipoMenu"] = I(b["IdTipoMenu"]) == 1 ? "Almuerzo" : "Otro",
                        ["Modalidad"] = S(b["Modalidad"]), ["IdUsuario"] = S(b["IdUsuario"])
                    };
                    tickets.Add(t);
                    return J(c, new JsonObject { ["data"] = Ticket(t), ["isValid"] = true, ["error"] = null });
                }
            });

            var wf = Authed(app, "/workflow/api/v1", s);
            wf.MapPost("TipoSolicitud/GetByUser", (HttpContext c) =>
            {
                lock (s) return J(c, new JsonObject { ["tipoSolicitudes"] = s.Arr("tiposSolicitud").DeepClone(), ["isValid"] = true });
            });
            wf.MapPost("Formulario/GetAll", async (HttpContext c) =>
            {
                var b = await Body(c);
                lock (s)
                {
                    var tipo = s.Objs("tiposSolicitud").FirstOrDefault(t => I(t["id"]) == I(b["IdTipoSolicitud"]));
                    var form = tipo == null ? null : s.Objs("formularios").FirstOrDefault(f => I(f["idForm"]) == I(tipo["idForm"]));
                    if (form == null) return Err(c, 404, "Formulario no encontrado");
                    var u = s.UserByRut(S(b["Rut"]), I(Me(c)["idEmpresa"])) ?? Me(c);
                    var o = form.DeepClone().AsObject();
                    o.Remove("idForm");
                    MapStrings(o["fields"], v => FillUser(v, u));
                    return J(c, o);
                }
            });
            IResult Upload(HttpContext c, JsonObject b, string kind)
            {
                byte[] bytes;
                try { bytes = Convert.FromBase64String(S(b["FileArray"]) ?? ""); } catch (FormatException) { return Err(c, 400, "Archivo inválido"); }
                if (bytes.Length == 0) return J(c, new JsonObject { ["urlFile"] = null, ["isValid"] = false, ["errorMessage"] = "Archivo vacío" });
                lock (s) return J(c, new JsonObject { ["urlFile"] = s.SaveUpload(kind + "_" + MeId(c), S(b["Type"]), bytes), ["isValid"] = true, ["errorMessage"] = null });
            }
            wf.MapPost("Upload/Img", async (HttpContext c) => { var b = await Body(c); return Upload(c, b, "img"); });
            wf.MapPost("Upload/Doc", async (HttpContext c) => { var b = await Body(c); return Upload(c, b, "doc"); });
            wf.MapPost("Solicitud/CrearSolicitud", async (HttpContext c) =>
            {
                var b = await Body(c);
                lock (s)
                {
                    JsonObject Refuse(string msg) => new() { ["isValid"] = false, ["errorMessage"] = msg };
                    var w = s.Data["workflow"];
                    var tipo = s.Objs("tiposSolicitud").FirstOrDefault(t => I(t["id"]) == I(b["IdTipoSolicitud"]));
                    if (tipo == null) return J(c, Refuse("Tipo de solicitud desconocido"));
                    if (S(b["WorkflowCode"]) != S(w["code"])) return J(c, Refuse("Flujo de aprobación desconocido"));
                    if (I(Me(c)["jefeId"]) == 0) return J(c, Refuse("No tienes una jefatura asignada"));
                    JsonObject data;
                    try { data = JsonNode.Parse(S(b["Data"]) ?? "") as JsonObject; } catch (JsonException) { data = null; }
                    if (data == null) return J(c, Refuse("Datos de la solicitud inválidos"));
                    var form = s.Objs("formularios").First(f => I(f["idForm"]) == I(tipo["idForm"]));
                    var missing = form["fields"].AsArray().FirstOrDefault(f => B(f["obligatorio"]) && S(f["tipoDato"]) != "labelText"
                        && f["visibleCondition"] == null && string.IsNullOrWhiteSpace(S(data[S(f["label"])])));
                    if (missing != null) return J(c, Refuse("Falta completar: " + S(missing["titulo"])));
                    var sol = new JsonObject
                    {
                        ["idSolicitud"] = s.Objs("solicitudes").Select(x => I(x["idSolicitud"])).DefaultIfEmpty(0).Max() + 1, ["idUsuario"] = MeId(c),
                        ["idTipoSolicitud"] = I(tipo["id"]), ["fechaCreacion"] = DateTime.Now.ToString("s"), ["state"] = S(w["estadoInicial"]), ["data"] = data
                    };
                    s.Arr("solicitudes").Add(sol);
                    return J(c, new JsonObject
                    {
                        ["idSolicitud"] = I(sol["idSolicitud"]), ["idEmpresa"] = I(s.Data["empresa"]["idEmpresa"]), ["idUsuario"] = MeId(c).ToString(),
                        ["idTipoSolicitud"] = I(tipo["id"]), ["data"] = data.ToJsonString(Opts), ["fechaCreacion"] = S(sol["fechaCreacion"]),
                        ["isValid"] = true, ["errorMessage"] = null
                    });
                }
            });
            wf.MapGet("Solicitud/GetByUser/{empresa:int}/{user:int}", (HttpContext c, int empresa, int user) =>
            {
                lock (s)
                    return J(c, new JsonObject
                    {
                        ["solicitudes"] = new JsonArray(s.Objs("solicitudes").Where(x => I(x["idUsuario"]) == user && Empresa(s, empresa))
                            .OrderByDescending(x => D(x["fechaCreacion"])).Select(x => (JsonNode)Solicitud(s, x, false)).ToArray()),
                        ["isValid"] = true, ["errorMessage"] = null
                    });
            });
            wf.MapGet("Solicitud/GetByJefe/{empresa:int}/{user:int}", (HttpContext c, int empresa, int user) =>
            {
                lock (s)
                    return J(c, new JsonObject
                    {
                        ["solicitudes"] = new JsonArray(s.Objs("solicitudes").Where(x => Empresa(s, empresa) && I(s.User(I(x["idUsuario"]))?["jefeId"]) == user
                                && S(x["state"]) == S(s.Data["workflow"]["estadoInicial"]))
                            .OrderBy(x => D(x["fechaCreacion"])).Select(x => (JsonNode)Solicitud(s, x, true)).ToArray()),
                        ["isValid"] = true, ["errorMessage"] = null
                    });
            });
            wf.MapPost("Workflow/NextState", async (HttpContext c) =>
            {
                var b = await Body(c);
                lock (s)
                {
                    var w = s.Data["workflow"];
                    var sol = s.Objs("solicitudes").FirstOrDefault(x => I(x["idSolicitud"]) == I(b["IdSolicitud"]));
                    if (sol == null) return Err(c, 404, "Solicitud no encontrada");
                    if (I(s.User(I(sol["idUsuario"]))?["jefeId"]) != MeId(c)) return Err(c, 403, "No eres la jefatura de quien la pidió");
                    if (I(b["IdWorkflow"]) != I(w["idWorkflow"])) return Err(c, 400, "Flujo de aprobación desconocido");
                    var action = w["acciones"].AsArray().FirstOrDefault(a => string.Equals(S(a["actionCode"]), S(b["ActionCode"]), StringComparison.OrdinalIgnoreCase));
                    if (action == null) return Err(c, 400, "Acción desconocida");
                    if (S(sol["state"]) != S(w["estadoInicial"])) return Err(c, 409, "La solicitud ya fue resuelta");
                    var motivo = S(b["Motivo"])?.Trim();
                    if (B(action["requiereMotivo"]) && string.IsNullOrEmpty(motivo)) return Err(c, 400, "Debe indicar un motivo");
                    sol["state"] = S(action["nextTask"]);
                    sol["motivo"] = motivo;
                    sol["idJefe"] = MeId(c);
                    return J(c, new JsonObject { ["isValid"] = true, ["idSolicitud"] = I(sol["idSolicitud"]), ["state"] = S(sol["state"]), ["errorMessage"] = null });
                }
            });

            var rrhh = Authed(app, "/rrhh/api", s);
            rrhh.MapGet("{link}/{empresa:int}/{rut}", (HttpContext c, string link, int empresa, string rut) =>
            {
                lock (s)
                {
                    var u = s.UserByRut(rut, empresa);
                    if (u == null) return Err(c, 404, "Sin resultados para el RUT");
                    var box = s.Data["rrhh"].AsObject().FirstOrDefault(p => string.Equals(p.Key, link, StringComparison.OrdinalIgnoreCase)).Value;
                    if (box == null) return Err(c, 404, "Sin resultados");
                    var o = box.DeepClone();
                    MapStrings(o, v => FillUser(v, u));
                    return J(c, o);
                }
            });
        }

        static JsonNode Ticket(JsonNode t) => new JsonObject
        {
            ["IdTicket"] = I(t["IdTicket"]), ["Fecha"] = S(t["Fecha"]), ["Hora"] = S(t["Hora"]), ["Nombre"] = S(t["Nombre"]), ["Rut"] = S(t["Rut"]),
            ["Tipo"] = S(t["Tipo"]), ["FormaPago"] = S(t["FormaPago"]), ["Valor"] = I(t["Valor"]), ["Anulado"] = B(t["Anulado"]), ["Count"] = 1,
            ["Estado"] = S(t["Estado"]), ["idValid"] = !B(t["Anulado"]), ["tipoMenu"] = S(t["tipoMenu"])
        };

        static JsonObject Solicitud(Store s, JsonObject x, bool acciones)
        {
            var u = s.User(I(x["idUsuario"]));
            var w = s.Data["workflow"];
            var tipo = s.Objs("tiposSolicitud").FirstOrDefault(t => I(t["id"]) == I(x["idTipoSolicitud"]));
            var actions = new JsonArray();
            if (acciones)
                foreach (var a in w["acciones"].AsArray())
                    actions.Add(new JsonObject
                    {
                        ["idSolicitud"] = I(x["idSolicitud"]), ["idWorkflow"] = I(w["idWorkflow"]), ["idWorkflowInstance"] = I(x["idSolicitud"]),
                        ["idWorkflowStateMachine"] = 1, ["currentTask"] = S(x["state"]), ["nextTask"] = S(a["nextTask"]),
                        ["actionCode"] = S(a["actionCode"]), ["actionCategory"] = S(a["actionCategory"]), ["urlPathAction"] = "Workflow/NextState"
                    });
            return new JsonObject
            {
                ["acciones"] = actions, ["idSolicitud"] = I(x["idSolicitud"]), ["idEmpresa"] = I(s.Data["empresa"]["idEmpresa"]),
                ["idUsuario"] = S(x["idUsuario"]), ["idTipoSolicitud"] = I(x["idTipoSolicitud"]),
                ["data"] = x["data"] is JsonObject d ? d.ToJsonString(Opts) : S(x["data"]), ["fechaCreacion"] = S(x["fechaCreacion"]),
                ["tituloSolicitud"] = S(tipo?["nombre"]), ["state"] = S(x["state"]), ["motivo"] = S(x["motivo"]),
                ["nombres"] = S(u?["nombres"]), ["apellidos"] = S(u?["apellidos"])
            };
        }
    }
}
