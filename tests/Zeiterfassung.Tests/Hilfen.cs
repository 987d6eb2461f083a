using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Evrolor.Zeiterfassung.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zeiterfassung.Tests
{
    /// <summary>Die Datenbank, die scripts/start.sh anlegt</summary>
    public static class TestDb
    {
        public const string Verbindung = "Host=127.0.0.1;Port=5432;Database=zeiterfassung;Username=zeiterfassung;Password=zeiterfassung";
        private static readonly Datenbank db = new Datenbank(Verbindung);

        public static void Leeren(long benutzerID)
        {
            Ausfuehren("DELETE FROM stempel WHERE benutzer_id = @p0", benutzerID);
        }

        public static void Ausfuehren(string sql, params object[] werte)
        {
            db.Ausfuehren(sql, werte);
        }

        /// <summary>Die Stempel als "Art+" / "Art-" in zeitlicher Folge, z.B. "0+ 1+ 1- 0-"</summary>
        public static string Folge(long benutzerID)
        {
            return string.Join(" ", Stempel(benutzerID).Select(z => z["typ_id"] + ((bool)z["ist_start"] ? "+" : "-")));
        }

        public static List<Dictionary<string, object>> Stempel(long benutzerID)
        {
            return db.Abfrage("SELECT * FROM stempel WHERE benutzer_id = @p0 ORDER BY zeit, id", benutzerID);
        }
    }

    /// <summary>Ein Browser bzw. Terminal mit eigener Sitzung gegen die gestartete Anwendung</summary>
    public class Browser
    {
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri("http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8080"))
        };

        /// <summary>Pfad und Abfrage der zuletzt angezeigten Seite (nach Weiterleitungen)</summary>
        public string Pfad { get; private set; }
        public HttpStatusCode Status { get; private set; }

        public string Get(string pfad)
        {
            return Lies(client.GetAsync(pfad).Result);
        }

        public string Post(string pfad, params string[] namenUndWerte)
        {
            var felder = Enumerable.Range(0, namenUndWerte.Length / 2).Select(i => new KeyValuePair<string, string>(namenUndWerte[2 * i], namenUndWerte[2 * i + 1]));
            return Lies(client.PostAsync(pfad, new FormUrlEncodedContent(felder)).Result);
        }

        public string Anmelden(string name, string kennwort)
        {
            return Post("/Account/Login", "UserName", name, "Password", kennwort);
        }

        /// <summary>Ruft eine Operation des Terminaldienstes mit den Parametern als JSON-Objekt auf</summary>
        public JToken Rufe(string operation, object parameter = null)
        {
            var inhalt = new StringContent(JsonConvert.SerializeObject(parameter ?? new { }), Encoding.UTF8, "application/json");
            string text = Lies(client.PostAsync("/TerminalService/WCFTerminalService.svc/" + operation, inhalt).Result);
            JToken ergebnis = JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset });
            return ergebnis == null || ergebnis.Type == JTokenType.Null ? null : ergebnis;
        }

        private string Lies(HttpResponseMessage antwort)
        {
            Pfad = antwort.RequestMessage.RequestUri.PathAndQuery;
            Status = antwort.StatusCode;
            return antwort.Content.ReadAsStringAsync().Result;
        }
    }
}
