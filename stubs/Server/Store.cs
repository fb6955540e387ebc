// The back-end stand-in's state: data.json loaded into memory, the changes made while it runs
// (codes, likes, comments, profiles, uploads, tickets, requests, device tokens), and its tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DaltaRa.Server
{
    public class Store
    {
        public readonly JsonObject Data;
        public readonly Dictionary<string, (string Code, DateTime Expires)> Codes = new();
        public readonly Dictionary<string, byte[]> Uploads = new();
        public readonly double TokenMinutes;
        readonly byte[] key;
        int uploadCount;

        public Store(string dataPath)
        {
            var text = Regex.Replace(File.ReadAllText(dataPath), @"\{today([+-]\d+)?(?::([^}]+))?\}",
                m => DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0)
                    .ToString(m.Groups[2].Success ? m.Groups[2].Value : "yyyy-MM-dd", CultureInfo.InvariantCulture));
            text = text.Replace("{year}", DateTime.Today.Year.ToString());
            Data = JsonNode.Parse(text).AsObject();
            var minutes = Environment.GetEnvironmentVariable("DALTARA_TOKEN_MINUTES");
            TokenMinutes = double.TryParse(minutes, NumberStyles.Float, CultureInfo.InvariantCulture, out var m) ? m : 600;
            key = Encoding.UTF8.GetBytes("daltara-stand-in-signing-key-0123456789");
            int linkId = 1;
            foreach (var c in Arr("contenidos"))
                foreach (var l in c["link"].AsArray())
                {
                    l["idLink"] = linkId++;
                    l["idContenido"] = c["idContenido"].DeepClone();
                    l["mime"] ??= "";
                }
        }

        public JsonArray Arr(string name) => Data[name].AsArray();
        public IEnumerable<JsonObject> Objs(string name) => Arr(name).Select(n => n.AsObject());

        // Values as text or number, whatever JSON kind they came as.
        public static string S(JsonNode n) => n?.ToString();
        public static int I(JsonNode n) => int.TryParse(S(n), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
        public static bool B(JsonNode n) => bool.TryParse(S(n), out var b) && b;
        public static DateTime D(JsonNode n) => DateTime.TryParse(S(n), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
        public static string NormRut(string rut) => (rut ?? "").Replace(".", "").Replace("-", "").Trim().ToUpperInvariant();

        public static bool RutValido(string rut)
        {
            var r = NormRut(rut);
            if (r.Length < 2 || !long.TryParse(r[..^1], out var n)) return false;
            int sum = 0, mul = 2;
            for (; n > 0; n /= 10) { sum += (int)(n % 10) * mul; mul = mul == 7 ? 2 : mul + 1; }
            var dv = 11 - sum % 11;
            return r[^1..] == (dv == 11 ? "0" : dv == 10 ? "K" : dv.ToString());
        }

        public JsonObject User(int id) => Objs("usuarios").FirstOrDefault(u => I(u["userId"]) == id);
        public JsonObject UserByEmail(string email, int empresa) => Objs("usuarios").FirstOrDefault(u =>
            string.Equals(S(u["email"]), email?.Trim(), StringComparison.OrdinalIgnoreCase) && I(u["idEmpresa"]) == empresa);
        public JsonObject UserByRut(string rut, int empresa) => Objs("usuarios").FirstOrDefault(u =>
            NormRut(S(u["rut"])) == NormRut(rut) && NormRut(rut) != "" && I(u["idEmpresa"]) == empresa);
        public JsonObject Contenido(int id) => Objs("contenidos").FirstOrDefault(c => I(c["idContenido"]) == id);
        public string FullName(JsonObject u) => S(u["nombres"]) + " " + S(u["apellidos"]);

        public JsonObject LoginInfo(JsonObject u) => new()
        {
            ["userId"] = I(u["userId"]), ["email"] = S(u["email"]), ["idEmpresa"] = I(u["idEmpresa"]), ["foto"] = S(u["foto"]),
            ["nombres"] = S(u["nombres"]), ["apellidos"] = S(u["apellidos"]), ["rut"] = S(u["rut"]), ["telefono"] = S(u["telefono"]),
            ["atributos"] = u["atributos"].DeepClone()
        };

        public JsonObject LoginJson(JsonObject u) => new() { ["token"] = Token(u), ["loginUserInfo"] = LoginInfo(u) };

        // Stores uploaded bytes and gives the URL (with the {base} placeholder) they are served at.
        public string SaveUpload(string prefix, string ext, byte[] bytes)
        {
            ext = Regex.Replace((ext ?? "").ToLowerInvariant(), "[^a-z0-9]", "");
            var name = $"uploads/{prefix}_{++uploadCount}.{(ext == "" ? "bin" : ext == "jpeg" ? "jpg" : ext)}";
            Uploads[name] = bytes;
            return "{base}files/" + name;
        }

        // HS256 JWT: header.payload.signature, base64url.
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] UnB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        public string Token(JsonObject u)
        {
            var now = DateTimeOffset.UtcNow;
            var header = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = B64(Encoding.UTF8.GetBytes(new JsonObject
            {
                ["sub"] = S(u["userId"]), ["email"] = S(u["email"]), ["iat"] = now.ToUnixTimeSeconds(),
                ["exp"] = now.AddMinutes(TokenMinutes).ToUnixTimeSeconds()
            }.ToJsonString()));
            return header + "." + payload + "." + B64(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(header + "." + payload)));
        }

        // The user a valid, unexpired token of this server names, or null.
        public JsonObject UserFromToken(string token)
        {
            try
            {
                var p = (token ?? "").Split('.');
                if (p.Length != 3) return null;
                var sig = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(p[0] + "." + p[1]));
                if (!CryptographicOperations.FixedTimeEquals(sig, UnB64(p[2]))) return null;
                var payload = JsonNode.Parse(UnB64(p[1]));
                if (DateTimeOffset.FromUnixTimeSeconds(payload["exp"].GetValue<long>()) <= DateTimeOffset.UtcNow) return null;
                return User(I(payload["sub"]));
            }
            catch (Exception) { return null; }
        }
    }
}
