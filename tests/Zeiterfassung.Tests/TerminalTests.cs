using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zeiterfassung.Tests
{
    /// <summary>Der Terminaldienst über HTTP, wie ein Terminal ihn ruft; als Erika Berger (2) bzw. Max Muster (1)</summary>
    public class TerminalTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts with its own browser and no
        /// session cookie from another test.
        /// </summary>
        private readonly Browser terminal = new Browser();

        public TerminalTests()
        {
            // Clears the stamps of users 1 and 2 before each test, so the expected stamp sequences
            // start empty.
            TestDb.Leeren(1);
            TestDb.Leeren(2);
        }

        private JToken AnmeldenAlsErika()
        {
            return terminal.Rufe("LoginManual", new { namepassword = new { Name = "eberger", Password = "passwort" } });
        }

        [Fact]
        public void Serverinfo_UndVersionspruefung()
        {
            Assert.Equal("Hello World", (string)terminal.Rufe("HelloWorld"));
            Assert.Equal("1.0.0.0", (string)terminal.Rufe("GetServerVersion"));
            Assert.True((bool)terminal.Rufe("TestConnection"));
            // Duration makes the difference absolute, so the server clock may be up to one minute
            // ahead of or behind the local clock.
            Assert.InRange(((DateTimeOffset)terminal.Rufe("GetServerTime") - DateTimeOffset.Now).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
            // Each version string must get its own code, including one that is not a number.
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { "1.0", "eins", "0.9", "2.0" }.Select(v => (int)terminal.Rufe("CheckVersionSupport", new { targetVersionString = v })));
        }

        [Fact]
        public void Anmeldungen_MitNameKennungKarteUndAdmin()
        {
            JToken fehler = terminal.Rufe("LoginManual", new { namepassword = new { Name = "eberger", Password = "falsch" } });
            Assert.Equal(HttpStatusCode.Unauthorized, terminal.Status);
            Assert.Equal(2, (int)fehler["Code"]);
            Assert.Equal(2, (int)terminal.Rufe("LoginAdmin")["Code"]);
            // Failed logins leave no session behind, so the session info stays null.
            Assert.Null(terminal.Rufe("GetSessionInfo"));
            Assert.Equal(1, (int)terminal.Rufe("LoginManualTest", new { name = "niemand", password = "x" })["Code"]);
            // An unknown card answers with code 4 and HTTP 401, like a wrong password.
            Assert.Equal(4, (int)terminal.Rufe("LoginISOCard", new { isoCardId = 1234 })["Code"]);
            Assert.Equal(HttpStatusCode.Unauthorized, terminal.Status);

            Assert.False((bool)AnmeldenAlsErika()["AtWork"]);
            Assert.Equal("eberger", (string)terminal.Rufe("GetSessionInfo")["LoggedUser"]["LoginName"]);
            Assert.Equal(HttpStatusCode.OK, terminal.Status);
            // A new login replaces the session user without a prior logout.
            terminal.Rufe("LoginDirect", new { idpassword = new { ID = 1, Password = "geheim" } });
            Assert.Equal(1, (int)terminal.Rufe("GetSessionInfo")["LoggedUser"]["ID"]);
            terminal.Rufe("LoginISOCard", new { isoCardId = 4711 });
            Assert.Equal("Max Muster", (string)terminal.Rufe("GetSessionInfo")["LoggedUser"]["FullName"]);
            // Windows-Anmeldung gibt es hier nicht: LoginWeb mit falschem Kennwort lehnt ab, statt Max' Status zu liefern
            Assert.Equal(2, (int)terminal.Rufe("LoginWeb", new { namepassword = new { Name = "eberger", Password = "falsch" } })["Code"]);
            Assert.Equal(HttpStatusCode.Unauthorized, terminal.Status);
            // The admin account is user 0.
            Assert.Equal(0, (int)terminal.Rufe("LoginAdmin", new { password = "um4admin" })["LoggedUser"]["ID"]);

            // ohne Administrator lehnt LoginAdmin ab
            TestDb.Ausfuehren("UPDATE benutzer SET ist_admin = false WHERE id = 0");
            // The finally block restores the admin flag, so later tests against the same database
            // can still log in as admin.
            try
            {
                Assert.Equal(1, (int)terminal.Rufe("LoginAdmin", new { password = "um4admin" })["Code"]);
                Assert.Equal(HttpStatusCode.Unauthorized, terminal.Status);
            }
            finally
            {
                TestDb.Ausfuehren("UPDATE benutzer SET ist_admin = true WHERE id = 0");
            }
        }

        [Fact]
        public void Arbeitstag_MitPauseProjektTaetigkeitUndKommentar()
        {
            AnmeldenAlsErika();
            terminal.Rufe("StartWorkDay");
            Assert.True((bool)terminal.Rufe("GetCurrentStatus")["AtWork"]);
            // A second start answers HTTP 200 with a message and writes no extra stamp, as the
            // sequence further down shows.
            JToken meldung = terminal.Rufe("StartWorkDay");
            Assert.Equal(HttpStatusCode.OK, terminal.Status);
            Assert.Equal("Der Arbeitstag läuft bereits.", (string)meldung["Message"]);
            terminal.Rufe("StartPause");
            Assert.True((bool)terminal.Rufe("GetCurrentStatus")["InType"]["IsPause"]);
            terminal.Rufe("EndPause");

            Assert.Equal(new[] { "Bäckerei Kranz", "Stadtwerke Nord" }, terminal.Rufe("GetAvailableKunden").Select(k => (string)k["Bezeichnung"]));
            // The customer is sent with only its ID set.
            JToken kunde = new JObject { ["ID"] = 20 };
            JToken projekt = terminal.Rufe("GetAvailableProjects", new { kunde }).First(p => (string)p["Name"] == "Kassensystem");
            JToken typ = terminal.Rufe("GetAvailableTimeTypes", new { kunde }).First(t => (string)t["Name"] == "Schulung");
            terminal.Rufe("StartProjectTimeStamp", new { timeStampType = typ, project = projekt, kundeID = 20 });
            JToken status = terminal.Rufe("GetCurrentStatus");
            Assert.Equal("Kassensystem", (string)status["RunningProject"]["Name"]);
            // The comment goes on the start stamp of the project, which is index 3 in the sequence
            // below.
            terminal.Rufe("AddCommentToTimeStamp", new { timeStampID = (long)status["LastStamp"]["ID"], comment = "Einweisung" });
            terminal.Rufe("EndProjectTimeStamp");

            // A type started without a project still writes its own stamp pair, the second "4+
            // 4-".
            terminal.Rufe("SetStartTimeStamp", new { timeStampType = typ });
            Assert.False((bool)terminal.Rufe("GetCurrentStatus")["IsProjectActive"]);
            terminal.Rufe("EndProjectTimeStamp");
            terminal.Rufe("EndWorkDay");
            Assert.Equal("0+ 1+ 1- 4+ 4- 4+ 4- 0-", TestDb.Folge(2));
            Assert.Equal("Einweisung", TestDb.Stempel(2)[3]["kommentar"]);
            Assert.Equal(201, TestDb.Stempel(2)[3]["projekt_id"]);
        }

        [Fact]
        public void Offline_DatenUndBuchungenMitNettoZeitKorrektur()
        {
            // Offline data is returned only to an admin session; logged-out and plain user
            // sessions get null.
            Assert.Null(terminal.Rufe("GetDataForOff"));
            AnmeldenAlsErika();
            Assert.Null(terminal.Rufe("GetDataForOff"));
            terminal.Rufe("LoginAdmin", new { password = "um4admin" });
            Assert.Equal(1, (int)terminal.Rufe("GetDataForOff").Single(d => (string)d["LoginName"] == "mmuster")["BuchungTyp"]);

            DateTimeOffset gestern = new DateTimeOffset(DateTime.Today.AddDays(-1), DateTimeOffset.Now.Offset);
            // Hours 6, 10, 10.5 and 20 are sent as types 0, 2, 3 and 1; types 2 and 3 show up as
            // the pause pair "1+ 1-".
            var buchungen = new[] { 6.0, 10, 10.5, 20 }.Select((stunde, typ) => new { UserId = 1, TimeStamp = gestern.AddHours(stunde), Comment = "offline", buchungTyp = new[] { 0, 2, 3, 1 }[typ] });
            Assert.True((bool)terminal.Rufe("RunOffLineBuchung", new { offLineBuchungs = buchungen }));
            Assert.Equal("0+ 1+ 1- 0-", TestDb.Folge(1));
            var zeiten = TestDb.Stempel(1).Select(z => ((DateTime)z["zeit"]).ToLocalTime().TimeOfDay.TotalHours);
            // Bookings are clamped to the net time, so 06:00 becomes 07:00 and 20:00 becomes
            // 19:00.
            Assert.Equal(new[] { 7, 10, 10.5, 19 }, zeiten);
            Assert.True(TestDb.Stempel(1).All(z => (bool)z["offline"] && (string)z["kommentar"] == "offline"));

            JToken max = terminal.Rufe("GetDataForOff").Single(d => (string)d["LoginName"] == "mmuster");
            Assert.Equal(1, (int)max["BuchungTyp"]);
            // The latest booking is reported with its clamped time, 19:00, not the 20:00 that was
            // sent.
            Assert.Equal(gestern.AddHours(19), (DateTimeOffset)max["TimeStamp"]);
            Assert.Equal(4711, (long)max["isoCardId"]);

            var unbekannt = new[] { new { UserId = 99, TimeStamp = gestern, Comment = "offline", buchungTyp = 0 } };
            // One unknown user ID makes the whole call return false.
            Assert.False((bool)terminal.Rufe("RunOffLineBuchung", new { offLineBuchungs = unbekannt }));

            // ein Kommen nach der Nettozeit wird mit der Nettozeit protokolliert
            string protokoll = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TerminalTests).Assembly.CodeBase).LocalPath), "../../../../../src/Zeiterfassung.WebClient.MVC4/App_Data/Zeiterfassung.log");
            var spaet = new[] { new { UserId = 1, TimeStamp = gestern.AddHours(21), Comment = "offline", buchungTyp = 0 } };
            terminal.Rufe("RunOffLineBuchung", new { offLineBuchungs = spaet });
            // Only the last log line is checked, so any other entry written after this booking
            // breaks the assertion.
            Assert.EndsWith("INFO General: Buchungen zählen nur in der Nettozeit von 07:00 bis 19:00 Uhr.", File.ReadAllLines(protokoll).Last());
        }

        [Fact]
        public void Konto_SchwelleUndAbmeldung()
        {
            Assert.Null(terminal.Rufe("GetCurrentUserAccountStats"));
            AnmeldenAlsErika();
            Assert.Equal("10:00:00", (string)terminal.Rufe("GetAutoCheckOutThreshold"));
            Assert.Equal("06:00:00", (string)terminal.Rufe("GetAutoCheckOutThreshold", new { isFullDay = false }));
            // The planned work time is a third value, separate from both thresholds.
            Assert.Equal("08:00:00", (string)terminal.Rufe("GetCurrentUserAccountStats")["PlannedWorkTimeToday"]);

            terminal.Rufe("LogOut");
            // After logout, status and session info are null, as they are before any login.
            Assert.Null(terminal.Rufe("GetCurrentStatus"));
            Assert.Null(terminal.Rufe("GetSessionInfo"));
        }
    }
}
