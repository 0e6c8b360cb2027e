// Stand-in for the app's server (portal API and web pages), the weather service and the Graph API /me: every reply is computed from the request, data/ and memory.
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BriteDex.Server
{
    public class Program
    {
        const string A = "/app/api/v1";
        static readonly string[] Langs = { "it-IT", "fr-FR", "en-US" };
        static readonly JsonSerializerOptions O = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        static readonly string Dir = DataDir();

        public static void Main(string[] args) => Build(args).Run();

        // Starts the server in-process (tests), e.g. on "http://127.0.0.1:0"; app.Urls then holds the bound address.
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var users = Read("users.json").AsArray().Select(u => u.AsObject()).ToList();
            users.ForEach(u => u["token"] = Guid.NewGuid().ToString("N"));
            var contacts = new List<JsonObject>();
            JsonObject Auth(HttpRequest r) => users.FirstOrDefault(u => (string)u["token"] == r.Headers.Authorization.ToString());

            app.Use(async (c, next) =>
            {
                try { await next(c); }
                catch (Exception e) { c.Response.StatusCode = 200; await Json(new JsonObject { ["success"] = false, ["message"] = e.Message, ["response"] = new JsonObject { ["success"] = false, ["message"] = e.Message } }).ExecuteAsync(c); }
            });

            app.MapGet(A + "/settings", (HttpRequest r) => Json(new JsonObject { ["data"] = Settings(r) }));
            app.MapGet(A + "/settings-reload", (HttpRequest r) =>
            {
                var s = Settings(r);
                return Json(new JsonObject { ["data"] = new JsonObject { ["map"] = s["map"].DeepClone(), ["webcams"] = s["webcams"].DeepClone(), ["alerts"] = s["alerts"].DeepClone() } });
            });
            app.MapGet(A + "/newslist", (HttpRequest r) => Json(new JsonObject { ["data"] = Loc(Read("news.json"), r) }));
            app.MapGet(A + "/newslist/{slug}", (string slug, HttpRequest r) => Json(new JsonObject { ["data"] = Loc(Read("news.json")["items"].AsArray().FirstOrDefault(i => (string)i["slug"] == slug), r) }));
            app.MapGet(A + "/faqs", (HttpRequest r) => Json(new JsonObject { ["data"] = Loc(Read("faqs.json"), r) }));

            app.MapPost(A + "/account/register", async (HttpRequest r) =>
            {
                var b = await Body(r);
                int l = Lang(r);
                if (new[] { "firstName", "lastName", "email", "password" }.Any(k => string.IsNullOrWhiteSpace((string)b[k])) || !((string)b["email"]).Contains('@') || (bool?)b["privacy"] != true)
                    return Res(false, T(l, "Compilare tutti i campi e accettare la privacy.", "Remplissez tous les champs et acceptez la confidentialité.", "Fill in every field and accept the privacy policy."));
                if (users.Any(u => Same(u["email"], b["email"])))
                    return Res(false, T(l, "E-mail già registrata.", "E-mail déjà enregistré.", "E-mail already registered."));
                users.Add(NewUser(b, users));
                return Res(true, T(l, "Registrazione completata.", "Inscription terminée.", "Registration complete."));
            });
            app.MapPost(A + "/account/login", async (HttpRequest r) =>
            {
                var b = await Body(r);
                int l = Lang((string)b["culture"] ?? r.Headers.AcceptLanguage.ToString());
                JsonObject u;
                if ((bool?)b["loginSocial"] == true)
                {
                    var k = new[] { "idFacebook", "idGoogle", "idApple" }.FirstOrDefault(k => !string.IsNullOrEmpty((string)b[k]));
                    if (k == null)
                        return Res(false, T(l, "Account social mancante.", "Compte social manquant.", "Social account missing."));
                    u = users.FirstOrDefault(x => (string)x[k] == (string)b[k]);
                    if (u == null)
                        users.Add(u = NewUser(b, users));
                }
                else
                    u = users.FirstOrDefault(x => Same(x["email"], b["email"]) && x["password"] != null && (string)x["password"] == (string)b["password"]);
                return u == null ? Res(false, T(l, "E-mail o password errati.", "E-mail ou mot de passe incorrect.", "Wrong e-mail or password."))
                    : Res(true, T(l, "Benvenuto ", "Bienvenue ", "Welcome ") + u["firstName"], new JsonObject { ["dati"] = Dati(u) });
            });
            app.MapPost(A + "/account/editprofile", async (HttpRequest r) =>
            {
                var b = await Body(r);
                var u = Auth(r);
                int l = Lang((string)b["culture"] ?? r.Headers.AcceptLanguage.ToString());
                if (u == null)
                    return Res(false, NoAuth(l));
                foreach (var (k, f) in new[] { ("firstName", "firstName"), ("lastName", "lastName"), ("privacy", "privacy"), ("idProfile", "profile"), ("idVehicle", "vehicle"), ("culture", "culture") })
                    if (b[f] != null)
                        u[k] = b[f].DeepClone();
                return Res(true, T(l, "Profilo aggiornato.", "Profil mis à jour.", "Profile updated."), new JsonObject { ["dati"] = Dati(u) });
            });
            app.MapPost(A + "/account/userdata", (HttpRequest r) =>
            {
                var u = Auth(r);
                return Res(u != null, u != null ? "" : NoAuth(Lang(r)), new JsonObject { ["journeys"] = u?["journeys"].DeepClone() ?? new JsonArray() });
            });
            app.MapPost(A + "/account/checkticket", async (HttpRequest r) =>
            {
                var b = await Body(r);
                int l = Lang(r);
                var t = Loc(Read("tickets.json").AsArray().FirstOrDefault(t => (long)t["abbonamento"] == (long?)b["ticket"]), l, "");
                if (t == null)
                    return Res(false, T(l, "Abbonamento non trovato.", "Abonnement introuvable.", "Pass not found."), new JsonObject { ["ticket"] = null });
                var now = DateTime.Now;
                t["status"] = (int)t["transitiDisponibili"] <= 0 ? T(l, "Esaurito", "Épuisé", "Used up")
                    : now < Date(t["validoDal"]) || now > Date(t["validoAl"]) ? T(l, "Non valido", "Non valide", "Not valid") : T(l, "Valido", "Valide", "Valid");
                return Res(true, "", new JsonObject { ["ticket"] = t });
            });

            app.MapPost(A + "/journey/plan", async (HttpRequest r) =>
            {
                var b = await Body(r);
                int l = Lang(r);
                var p = Auth(r) == null ? null : Plan(b, l);
                return p != null ? Res(true, "", p) : Res(false, Auth(r) == null ? NoAuth(l) : Invalid(l), new JsonObject { ["prezzo"] = null, ["fasce"] = null });
            });
            app.MapPost(A + "/journey/insert", async (HttpRequest r) =>
            {
                var b = await Body(r);
                var u = Auth(r);
                int l = Lang(r);
                if (u == null || Plan(b, l) == null)
                    return Res(false, u == null ? NoAuth(l) : Invalid(l));
                var j = new JsonObject { ["id"] = users.SelectMany(x => x["journeys"].AsArray()).Select(x => (int)x["id"]).DefaultIfEmpty().Max() + 1, ["userId"] = u["userId"].DeepClone(), ["dateInserted"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") };
                foreach (var k in new[] { "andata", "ritorno", "direzione", "idClasse", "idVehicle", "idProfilo" })
                    j[k] = b[k]?.DeepClone();
                u["journeys"].AsArray().Add(j);
                return Res(true, T(l, "Viaggio salvato.", "Voyage enregistré.", "Journey saved."));
            });
            app.MapPost(A + "/journey/delete", async (HttpRequest r) =>
            {
                var b = await Body(r);
                var u = Auth(r);
                int l = Lang(r);
                var j = u?["journeys"].AsArray().FirstOrDefault(x => (int)x["id"] == (int?)b["id"]);
                if (j == null)
                    return Res(false, u == null ? NoAuth(l) : T(l, "Viaggio non trovato.", "Voyage introuvable.", "Journey not found."));
                u["journeys"].AsArray().Remove(j);
                return Res(true, T(l, "Viaggio eliminato.", "Voyage supprimé.", "Journey deleted."));
            });
            app.MapGet(A + "/journey/{id:int}", (int id, HttpRequest r) =>
            {
                var j = users.SelectMany(u => u["journeys"].AsArray()).FirstOrDefault(x => (int)x["id"] == id)?.DeepClone().AsObject();
                var p = j == null ? null : Plan(j, Lang(r));
                foreach (var kv in p ?? new JsonObject())
                    j[kv.Key] = kv.Value.DeepClone();
                return Json(new JsonObject { ["data"] = j });
            });

            app.MapPost(A + "/contacts/send", async (HttpRequest r) =>
            {
                var b = await Body(r);
                int l = Lang(r);
                bool ok = new[] { "email", "firstname", "lastname", "message", "subject" }.All(k => !string.IsNullOrWhiteSpace((string)b[k])) && ((string)b["email"]).Contains('@') && (bool?)b["privacy"] == true;
                if (ok)
                    contacts.Add(b);
                return Json(new JsonObject { ["success"] = ok, ["message"] = ok ? T(l, "Messaggio inviato, grazie.", "Message envoyé, merci.", "Message sent, thank you.") : T(l, "Compilare i campi obbligatori e accettare la privacy.", "Remplissez les champs obligatoires et acceptez la confidentialité.", "Fill in the required fields and accept the privacy policy.") });
            });
            app.MapGet(A + "/traffic/{year:int}/{side}/{month:int}", (int year, string side, int month, HttpRequest r) =>
            {
                var t = Read("traffic.json");
                int l = Lang(r);
                var rows = new JsonArray();
                if (t["pattern"][side] is JsonArray p && month >= 1 && month <= 12)
                    for (var d = new DateTime(year, month, 1); d.Month == month; d = d.AddMinutes(30))
                    {
                        int w = ((int)d.DayOfWeek + 6) % 7, s = d.Hour * 2 + d.Minute / 30;
                        var c = ((string)p[w])[s].ToString();
                        rows.Add(new JsonArray(year, month, d.Day, string.Join("/", t["days"][w].AsArray().Select(x => (string)x)), Hm(s), c, (string)t["types"][c][l]));
                    }
                return Json(rows);
            });

            // Any API key or units query is ignored. The reply holds only the name and main.temp
            // of the nearest station in weather.json, exactly as stored. The real weather service
            // checks the key, converts the temperature by units and returns many more fields.
            app.MapGet("/data/2.5/weather", (double lat, double lon) =>
            {
                var s = Station(lat, lon);
                return Json(new JsonObject { ["name"] = s["name"].DeepClone(), ["main"] = new JsonObject { ["temp"] = s["temp"].DeepClone() } });
            });
            app.MapGet("/v4.0/me", (string fields, string access_token) =>
            {
                var a = Read("facebook.json").AsArray().FirstOrDefault(x => (string)x["token"] == access_token);
                // An unknown token gets this error body with HTTP status 200, where the Graph API
                // answers it with status 400.
                if (a == null)
                    return Json(new JsonObject { ["error"] = new JsonObject { ["message"] = "Invalid OAuth access token.", ["type"] = "OAuthException", ["code"] = 190 } });
                var me = new JsonObject { ["id"] = a["id"].DeepClone() };
                // Requested fields that the account record lacks are left out, rather than fetched
                // or rejected as the Graph API would do.
                foreach (var f in (fields ?? "").Split(',').Where(f => f != "token" && a[f] != null))
                    me[f] = a[f].DeepClone();
                return Json(me);
            });

            for (int i = 0; i < 3; i++)
            {
                int l = i;
                app.MapGet($"/{Langs[l]}/forgot-app-password", () => Html(T(l, "Recupero password", "Mot de passe oublié", "Password recovery"),
                    $"<form method=\"post\"><input type=\"email\" name=\"email\" placeholder=\"E-mail\"><button>{T(l, "Invia", "Envoyer", "Send")}</button></form>"));
                app.MapGet(new[] { "/it-IT/classificazione-veicoli-e-tariffe-app", "/fr-FR/classification-vehicules-et-tarifs-app", "/en-US/vehicles-classification-and-tolls-app" }[l], () =>
                {
                    var s = Loc(Read("settings.json"), l, "");
                    string Eur(JsonNode c) => (decimal.Parse((string)c) / 100).ToString("0.00 €", CultureInfo.GetCultureInfo(Langs[l]));
                    return Html(T(l, "Classificazione veicoli e tariffe", "Classification des véhicules et tarifs", "Vehicle classification and tolls"), "<table><tr><th></th><th></th><th>" + T(l, "Sola andata", "Aller simple", "One way") + "</th><th>" + T(l, "Andata e ritorno", "Aller-retour", "Return") + "</th></tr>"
                        + string.Concat(s["vehiclesClasses"].AsArray().Select(c => $"<tr><td>{E(c["title"])}</td><td>{E(c["description"])}</td><td>{Eur(c["prezzo"])}</td><td>{Eur(c["prezzoAR"])}</td></tr>")) + "</table>");
                });
                app.MapGet(new[] { "/it-IT/calendario-lavori", "/fr-FR/horaire-de-travail", "/en-US/work-schedule" }[l], () =>
                {
                    var t = Read("traffic.json");
                    return Html(T(l, "Calendario lavori", "Horaire des travaux", "Work schedule"), string.Concat(new[] { "ITA_FRA", "FRA_ITA" }.Select(d => $"<h2>{d.Replace('_', '→')}</h2><ul>"
                        + string.Concat(Enumerable.Range(0, 7).SelectMany(w => Runs((string)t["pattern"][d][w]).Where(x => "CA".Contains(x.c)).Select(x => $"<li>{E(t["days"][w][l])} {Hm(x.i)}-{Hm(x.j)}: {E(t["types"][x.c.ToString()][l])}</li>"))) + "</ul>")));
                });
            }
            app.MapGet("/img/{*name}", () => Results.Bytes(Png, "image/png"));
            app.MapFallback((HttpRequest r) =>
            {
                var p = Loc(Read("settings.json")["popup"], r);
                return r.Path == (string)p["slug"] ? Html((string)p["title"], P((string)p["text"])) : Results.NotFound();
            });
            return app;
        }

        static string DataDir([CallerFilePath] string src = "")
        {
            var d = Path.Combine(Path.GetDirectoryName(src), "data");
            return Directory.Exists(d) ? d : Path.Combine(AppContext.BaseDirectory, "data");
        }

        static JsonNode Read(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, name)));

        static async Task<JsonObject> Body(HttpRequest r) => JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();

        static IResult Json(JsonNode n) => Results.Text(n.ToJsonString(O), "application/json; charset=utf-8");

        static IResult Res(bool ok, string message, JsonObject more = null)
        {
            var o = more ?? new JsonObject();
            o["success"] = ok;
            o["message"] = message;
            return Json(new JsonObject { ["response"] = o });
        }

        static IResult Html(string title, string body) => Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>", "text/html; charset=utf-8");

        static string E(JsonNode n) => WebUtility.HtmlEncode((string)n);

        static string P(string text) => $"<p>{WebUtility.HtmlEncode(text)}</p>";

        static int Lang(string c) => c.StartsWith("it") ? 0 : c.StartsWith("fr") ? 1 : 2;

        static int Lang(HttpRequest r) => Lang(r.Headers.AcceptLanguage.ToString());

        static string T(int l, string it, string fr, string en) => l == 0 ? it : l == 1 ? fr : en;

        static string NoAuth(int l) => T(l, "Sessione non valida: accedere di nuovo.", "Session non valide : reconnectez-vous.", "Invalid session: please log in again.");

        static string Invalid(int l) => T(l, "Dati del viaggio non validi.", "Données du voyage non valides.", "Invalid journey data.");

        static bool Same(JsonNode a, JsonNode b) => string.Equals((string)a, (string)b, StringComparison.OrdinalIgnoreCase);

        static DateTime Date(JsonNode n) => DateTime.ParseExact((string)n, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static string Hm(int slot) => $"{slot / 2:00}:{slot % 2 * 30:00}";

        // Texts in data are a string or [it, fr, en]; a string starting "~/" is a path on this server.
        static JsonNode Loc(JsonNode n, HttpRequest r) => Loc(n, Lang(r), $"{r.Scheme}://{r.Host}");

        static JsonNode Loc(JsonNode n, int l, string host) => n switch
        {
            JsonArray a when a.Count == 3 && a.All(x => x?.GetValueKind() == JsonValueKind.String) => Loc(a[l], l, host),
            JsonArray a => new JsonArray(a.Select(x => Loc(x, l, host)).ToArray()),
            JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(p.Key, Loc(p.Value, l, host)))),
            JsonValue v when v.GetValueKind() == JsonValueKind.String && ((string)v).StartsWith("~/") => host + ((string)v)[1..],
            _ => n?.DeepClone()
        };

        static JsonObject Settings(HttpRequest r)
        {
            var s = Loc(Read("settings.json"), r).AsObject();
            s["labels"] = new JsonArray(s["labels"].AsObject().Select(p => (JsonNode)new JsonObject { ["key"] = p.Key, ["value"] = p.Value.DeepClone() }).ToArray());
            var m = s["map"];
            m["lastUpdate"] = File.GetLastWriteTime(Path.Combine(Dir, "settings.json")).ToString("yyyy-MM-ddTHH:mm:ss");
            foreach (var t in m["info"]["temperature"].AsArray())
                t["degrees"] = Station((double)t["lat"], (double)t["lon"])["temp"].DeepClone();
            foreach (var e in m["temps"]["equipements"]["equipement"].AsArray())
                e["temps"] = $"0{(int)e["temps"] / 60}:{(int)e["temps"] % 60:00}";
            return s;
        }

        static JsonNode Station(double lat, double lon) => Read("weather.json").AsArray().MinBy(s => Math.Pow((double)s["lat"] - lat, 2) + Math.Pow((double)s["lon"] - lon, 2));

        static JsonObject NewUser(JsonObject b, List<JsonObject> users) => new()
        {
            ["userId"] = users.Select(u => (int)u["userId"]).DefaultIfEmpty().Max() + 1,
            ["firstName"] = (string)b["firstName"], ["lastName"] = (string)b["lastName"], ["token"] = Guid.NewGuid().ToString("N"), ["email"] = (string)b["email"],
            ["privacy"] = (bool?)b["privacy"] ?? false, ["idProfile"] = (int?)b["profile"] ?? 0, ["idVehicle"] = (int?)b["vehicle"] ?? 0, ["loginSocial"] = (bool?)b["loginSocial"] ?? false,
            ["idFacebook"] = (string)b["idFacebook"], ["idGoogle"] = (string)b["idGoogle"], ["idApple"] = (string)b["idApple"], ["culture"] = (string)b["culture"],
            ["password"] = (string)b["password"], ["journeys"] = new JsonArray()
        };

        static JsonObject Dati(JsonObject u)
        {
            var d = u.DeepClone().AsObject();
            d.Remove("password");
            d.Remove("journeys");
            return d;
        }

        // Price in cents from the vehicle class; time bands of each day of the trip (return: other direction) from the traffic pattern.
        static JsonObject Plan(JsonNode j, int l)
        {
            var c = Read("settings.json")["vehiclesClasses"].AsArray().FirstOrDefault(x => (int)x["id"] == (int?)j["idClasse"]);
            string dir = (string)j["direzione"], back = (string)j["ritorno"], other = dir == "ITA_FRA" ? "FRA_ITA" : dir == "FRA_ITA" ? "ITA_FRA" : null;
            DateTime? d1 = Day((string)j["andata"]), d2 = Day(back);
            if (c == null || other == null || d1 == null || !string.IsNullOrEmpty(back) && d2 == null)
                return null;
            var fasce = new JsonArray(Bands(dir, d1.Value, l));
            if (d2 != null)
                fasce.Add(Bands(other, d2.Value, l));
            return new JsonObject { ["prezzo"] = c[d2 == null ? "prezzo" : "prezzoAR"].DeepClone(), ["fasce"] = fasce };
        }

        static DateTime? Day(string s) => DateTime.TryParseExact(s, "d-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        static JsonArray Bands(string dir, DateTime day, int l)
        {
            var t = Read("traffic.json");
            int w = ((int)day.DayOfWeek + 6) % 7;
            return new JsonArray(Runs((string)t["pattern"][dir][w]).Select(x => (JsonNode)new JsonObject
            {
                ["anno"] = day.Year, ["mese"] = day.Month, ["nome"] = (string)t["days"][w][l], ["giorno"] = day.Day,
                ["fascia"] = $"{Hm(x.i)}-{Hm(x.j)}", ["codice"] = x.c.ToString(), ["note"] = (string)t["types"][x.c.ToString()][l]
            }).ToArray());
        }

        // Runs of equal letters in a day's 48 half-hour slots: (first slot, slot after the last, letter).
        static IEnumerable<(int i, int j, char c)> Runs(string p)
        {
            for (int i = 0, j; i < p.Length; i = j)
            {
                for (j = i; j < p.Length && p[j] == p[i]; j++) { }
                yield return (i, j, p[i]);
            }
        }
    }
}
