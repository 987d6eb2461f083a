/*
 * Drives the running web application through a cookie-keeping Browser helper, logged in as
 * "mmuster", and checks both the rendered HTML and the stamp rows that TestDb reads back for user
 * 1. xUnit builds a new instance for every test, so each test gets a fresh Browser with no session
 * and a user whose stamps the constructor has just cleared. Most tests first log in and come to
 * work through AnmeldenUndKommen, then act through GET and POST requests. TestDb.Folge gives the
 * stamp sequence as a string; as these tests expect, "0" marks the workday, "1" a pause, "2" an
 * activity and "3" a project, with "+" for a start and "-" for an end.
 */
using System.Linq;
using Xunit;

namespace Zeiterfassung.Tests
{
    /// <summary>Die Seiten der gestarteten Anwendung, wie ein Browser sie benutzt; als Max Muster (1)</summary>
    public class WebTests
    {
        private readonly Browser browser = new Browser();

        /// <summary>
        /// Clearing user 1 here keeps one test's stamps from leaking into the sequence assertions
        /// of the next.
        /// </summary>
        public WebTests()
        {
            TestDb.Leeren(1);
        }

        /// <summary>
        /// Returns the page reached after coming to work, which is the main page and not the
        /// NotAtWork URL itself.
        /// </summary>
        private string AnmeldenUndKommen()
        {
            browser.Anmelden("mmuster", "geheim");
            return browser.Get("/Start/NotAtWork");
        }

        [Fact]
        public void Anmelden_FuehrtZurZeitseiteMitStatus()
        {
            browser.Get("/");
            // An anonymous request to the root is redirected, so Pfad holds the login path.
            Assert.Equal("/Account/Login", browser.Pfad);
            string seite = browser.Anmelden("mmuster", "geheim");
            Assert.Equal("/", browser.Pfad);
            Assert.Contains("Max Muster", seite);
            Assert.Contains("Abwesend", seite);
            Assert.Contains("href=\"/Start/NotAtWork\"", seite);
        }

        [Fact]
        public void Anmelden_LehntFalschesKennwortUndLeeresFeldAb()
        {
            Assert.Contains("Benutzername oder das Kennwort ist falsch", browser.Anmelden("mmuster", "falsch"));
            Assert.Equal("/Account/Login", browser.Pfad);
            // An empty password fails form validation and is rejected before any credential check,
            // so a validation summary appears instead of the wrong-password message.
            Assert.Contains("validation-summary-errors", browser.Anmelden("mmuster", ""));
            // Failed logins must leave no session, so a protected page still redirects to login.
            browser.Get("/Times/Index");
            Assert.Equal("/Account/Login", browser.Pfad);
        }

        [Fact]
        public void Abmelden_BeendetDieSitzung()
        {
            browser.Anmelden("mmuster", "geheim");
            browser.Get("/Account/LogOff");
            browser.Get("/Times/Index");
            Assert.Equal("/Account/Login", browser.Pfad);
        }

        [Fact]
        public void Fehlermeldungen_ErscheinenAufFehlerUndAnmeldeseite()
        {
            browser.Anmelden("mmuster", "geheim");
            // Pausing without having come to work is refused, and the next page shows that error
            // together with a link back to login.
            browser.Get("/Start/SetPause");
            Assert.Contains("Nicht anwesend", browser.Get("/Home/Index"));
            Assert.Contains("href=\"/Account/Login\"", browser.Get("/Home/Index"));

            browser.Get("/Start/NotAtWork");
            // A second come while the day runs is refused; the message is HTML-encoded (ä as
            // &#228;), and the request ends on the login page.
            Assert.Contains("Der Arbeitstag l&#228;uft bereits.", browser.Get("/Start/NotAtWork"));
            Assert.Equal("/Account/Login", browser.Pfad);
        }

        [Fact]
        public void Kommen_FuehrtZurHauptseite()
        {
            string seite = AnmeldenUndKommen();
            Assert.Equal("/Start/Main?setPause=False", browser.Pfad);
            Assert.Contains("href=\"/Start/SetGehen\"", seite);
            Assert.Equal("0+", TestDb.Folge(1));
            browser.Get("/Times/Index");
            // While at work, the times page redirects back to the main page.
            Assert.Equal("/Start/Main", browser.Pfad);
        }

        [Fact]
        public void Pause_UndEndeMitKommentar()
        {
            AnmeldenUndKommen();
            Assert.Contains("<span id=\"status\">Pause</span>", browser.Get("/Start/SetPause"));
            // Posting a comment of kind "Pause" to the main page ends the pause and stores the
            // comment on the ending stamp.
            string seite = browser.Post("/Start/Main", "CommentArt", "Pause", "Comment", "Kaffee");
            Assert.Equal("/Start/Main", browser.Pfad);
            Assert.DoesNotContain("<span id=\"status\">Pause</span>", seite);
            Assert.Equal("0+ 1+ 1-", TestDb.Folge(1));
            Assert.Equal("Kaffee", TestDb.Stempel(1)[1]["kommentar"]);
        }

        [Fact]
        public void PauseBeenden_OhneLaufendePause_AendertNichts()
        {
            AnmeldenUndKommen();
            browser.Post("/Start/EndPause");
            Assert.Equal("/Start/Main", browser.Pfad);
            // With no running pause, EndPause only redirects and writes no stamp.
            Assert.Equal("0+", TestDb.Folge(1));
        }

        [Fact]
        public void Listen_KundenProjekteUndTaetigkeiten()
        {
            AnmeldenUndKommen();
            string kunden = browser.Get("/Start/getKunden");
            Assert.Contains("onclick='setActiveKunde(this.id)' value='10'", kunden);
            Assert.Contains("Bäckerei Kranz", kunden);
            Assert.Contains("value='101' style='color: #ffffff; background-color: #333399; '>Netzleitstelle", browser.Get("/Start/getProjects?id=10"));
            Assert.Contains("setActiveType(this.id)' value='4'", browser.Get("/Start/getTypes?id=20"));
            // Without an id no customer is selected, so type 4, which belongs to customer 20, is
            // left out.
            Assert.DoesNotContain("value='4'", browser.Get("/Start/getTypes"));
        }

        [Fact]
        public void Projekt_MitTaetigkeitStartenUndMitKommentarBeenden()
        {
            AnmeldenUndKommen();
            string seite = browser.Post("/Start/StartProject", "KundenID", "10", "ProjectID", "101", "TypeID", "3", "Comment_Temp", "Planung");
            Assert.Contains("<span id=\"runningProject\">Netzleitstelle</span>", seite);
            Assert.Contains("<span id=\"inType\">Besprechung</span>", seite);
            Assert.Contains("name=\"CommentArt\" value=\"Projekt\"", seite);

            seite = browser.Post("/Start/Main", "CommentArt", "Projekt", "Comment", "Fertig");
            Assert.Contains("<span id=\"runningProject\">leer</span>", seite);
            Assert.Equal("0+ 3+ 3-", TestDb.Folge(1));
            var stempel = TestDb.Stempel(1);
            // Stamps for the project: start comment "Planung", end comment "Fertig", and no
            // comment on the come stamp.
            Assert.Equal(new object[] { "Planung", "Fertig", null }, stempel.Select(z => z["kommentar"]));
            Assert.Equal(101, stempel[1]["projekt_id"]);
            // The customer id comes back as a long and the project id as an int; Assert.Equal on
            // object values also compares types, so the literals must match.
            Assert.Equal(10L, stempel[1]["kunde_id"]);
        }

        [Fact]
        public void Taetigkeit_OhneProjektStartenUndBeenden()
        {
            AnmeldenUndKommen();
            string seite = browser.Post("/Start/StartType", "TypeName", "Entwicklung");
            Assert.Contains("<span id=\"inType\">Entwicklung</span>", seite);
            Assert.Contains("name=\"CommentArt\" value=\"Type\"", seite);
            browser.Post("/Start/Main", "CommentArt", "Type", "Comment", "Doku");
            Assert.Equal("0+ 2+ 2-", TestDb.Folge(1));
            Assert.Equal("Doku", TestDb.Stempel(1)[1]["kommentar"]);
        }

        [Fact]
        public void Gehen_BeendetDenTagUndFuehrtZurZeitseite()
        {
            AnmeldenUndKommen();
            string seite = browser.Get("/Start/SetGehen");
            // Leaving redirects to the root time page with setPause=False and writes the workday
            // end stamp "0-".
            Assert.Equal("/?setPause=False", browser.Pfad);
            Assert.Contains("Abwesend", seite);
            Assert.Equal("0+ 0-", TestDb.Folge(1));
        }

        [Fact]
        public void Testseiten_FindenProjekteUndTaetigkeitenNachNamen()
        {
            browser.Anmelden("mmuster", "geheim");
            string liste = browser.Get("/Test/TestProjects");
            Assert.Contains("Netzleitstelle;", liste);
            Assert.Contains("<span id=\"error\">No Eerrors</span>", liste);
            // The test pages look up a project and an activity by name and echo the found
            // project's id and back color.
            string seite = browser.Post("/Test/StartProject", "Projektname", "Zählerportal", "Typename", "Schulung");
            Assert.Contains("Projekt wurde gefunden.", seite);
            Assert.Contains("ID: 102", seite);
            Assert.Contains("BackColor: 16764108", seite);
            Assert.Contains("Keine T&#228;tigkeit gefunden", browser.Post("/Test/StartProject", "Projektname", "Zählerportal", "Typename", "Unbekannt"));
            // Empty names find no project, so the project error is shown rather than the activity
            // one.
            Assert.Contains("Kein Projekt gefunden!", browser.Post("/Test/StartProject", "Projektname", "", "Typename", ""));
        }
    }
}
