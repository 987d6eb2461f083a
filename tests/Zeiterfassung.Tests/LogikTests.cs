using System;
using System.Collections.Generic;
using System.Linq;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Data.Exceptions;
using Evrolor.Zeiterfassung.Logic;
using EvroLor.Utils.Logic;
using Xunit;

namespace Zeiterfassung.Tests
{
    /// <summary>Die Geschäftslogik gegen die Datenbank, mit Erika Berger (2) und Max Muster (1, mit Nettozeit 7-19 Uhr)</summary>
    public class LogikTests
    {
        private readonly SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
        private readonly LoginInfo erika;

        public LogikTests()
        {
            facade.ConnectionString = TestDb.Verbindung;
            TestDb.Leeren(1);
            TestDb.Leeren(2);
            erika = facade.LoginManual(new ManualLoginCredentials { Name = "eberger", Password = "passwort" }, false);
        }

        private long Nachtragen(LoginInfo loginInfo, DateTimeOffset zeit, int typID, bool istStart)
        {
            loginInfo.TimeStamp = zeit;
            var request = new TimeTableEntryRequest { UserID = loginInfo.LoggedUser.ID, TimeStamp = zeit, IsStart = istStart, TypeID = typID };
            return facade.SetManualTimeStamp(loginInfo, request, "", false);
        }

        private static DateTimeOffset VorMinuten(int minuten)
        {
            DateTimeOffset zeit = DateTimeOffset.Now.AddMinutes(-minuten);
            return zeit.AddTicks(-(zeit.Ticks % TimeSpan.TicksPerSecond));
        }

        [Fact]
        public void Anmeldungen_PruefenBenutzerKennwortKarteUndKonto()
        {
            Assert.Equal("Erika Berger", erika.LoggedUser.FullName);
            Assert.Equal(1, facade.LoginDirect(new DirectLoginCredentials { ID = 1, Password = "geheim" }, true).LoggedUser.ID);
            Assert.Equal(1, facade.LoginWithISOCard(4711, true).LoggedUser.ID);
            Assert.Equal(1, facade.LoginWithNTSID("S-1-5-21-1000-1001", false).LoggedUser.ID);
            Assert.Equal(0, facade.LoginAdmin(facade.GetUM4Password(0)).LoggedUser.ID);

            Assert.Throws<UnknownUserException>(() => facade.LoginManual(new ManualLoginCredentials { Name = "niemand", Password = "x" }, false));
            Assert.Throws<WrongPasswordException>(() => facade.LoginManual(new ManualLoginCredentials { Name = "eberger", Password = "geheim" }, false));
            Assert.Throws<WrongPasswordException>(() => facade.LoginAdmin("falsch"));
            Assert.Throws<WrongISOCardException>(() => facade.LoginWithISOCard(1234, true));
            Assert.Throws<UnknownUserException>(() => facade.LoginWithNTSID("S-1-0", false));
        }

        [Fact]
        public void Arbeitstag_FolgtDenStempelregeln()
        {
            UserStatus status = facade.GetCurrentStatus(erika);
            Assert.False(status.AtWork);
            Assert.NotNull(status.LastCheck);
            Assert.True(status.RunningProject.IsEmptyProject);
            Assert.Throws<TimeTrackingStateException>(() => facade.StartPause(erika));
            Assert.Throws<TimeTrackingStateException>(() => facade.EndWorkDay(erika));

            facade.StartWorkDay(erika);
            Assert.Throws<TimeTrackingStateException>(() => facade.StartWorkDay(erika));
            Assert.Throws<TimeTrackingStateException>(() => facade.EndPause(erika));
            Assert.Throws<TimeTrackingStateException>(() => facade.EndProjectTimeStamp(erika));

            facade.StartProjectTimeStamp(erika, facade.GetTimeTypeByID(4), facade.GetTimeProjectByID(201), 20);
            status = facade.GetCurrentStatus(erika);
            Assert.True(status.AtWork && status.IsProjectActive);
            Assert.Equal("Kassensystem", status.RunningProject.Name);
            Assert.Equal("Schulung", status.InType.Name);
            Assert.Equal(20, status.CurrentKundeID);

            // die Pause beendet das Projekt; in der Pause beginnt nichts anderes
            facade.StartPause(erika);
            status = facade.GetCurrentStatus(erika);
            Assert.True(status.InType.IsPause);
            Assert.False(status.IsProjectActive);
            Assert.Throws<TimeTrackingStateException>(() => facade.StartPause(erika));
            Assert.Throws<TimeTrackingStateException>(() => facade.StartProjectTimeStamp(erika, facade.GetTimeTypeByID(2), null, 0));
            facade.AddCommentToTimeStamp(erika, status.LastStamp.ID, "Mittag");
            facade.EndPause(erika);

            facade.StartProjectTimeStamp(erika, facade.GetTimeTypeByID(2), null, 0);
            status = facade.GetCurrentStatus(erika);
            Assert.Equal("Entwicklung", status.InType.Name);
            Assert.False(status.IsProjectActive);

            facade.EndWorkDay(erika);
            Assert.False(facade.GetCurrentStatus(erika).AtWork);
            Assert.Equal("0+ 4+ 4- 1+ 1- 2+ 2- 0-", TestDb.Folge(2));
            Assert.Equal("Mittag", TestDb.Stempel(2)[3]["kommentar"]);
        }

        [Fact]
        public void Kommen_NachDerMaximalenArbeitszeit_BeendetDenAltenTag()
        {
            DateTimeOffset altesKommen = VorMinuten(12 * 60);
            Nachtragen(erika, altesKommen, 0, true);
            Assert.True(DateTimeOffset.Now - facade.GetCurrentStatus(erika).LastCheck.TimeStamp > facade.GetMaxArbeitZeit(true));

            facade.StartWorkDay(erika);
            Assert.Equal("0+ 0- 0+", TestDb.Folge(2));
            Assert.Equal((altesKommen + facade.GetMaxArbeitZeit(true)).UtcDateTime, (DateTime)TestDb.Stempel(2)[1]["zeit"]);
            Assert.True(facade.GetCurrentStatus(erika).AtWork);
        }

        [Fact]
        public void Zeitkonto_ZaehltArbeitszeitOhnePausenUndErkenntOffeneStempel()
        {
            // der ganze Arbeitstag in einem Kalendertag, zu jeder Uhrzeit des Testlaufs
            DateTimeOffset kommen = new DateTimeOffset(DateTime.Today, DateTimeOffset.Now.Offset).AddHours(1);
            Nachtragen(erika, kommen, 0, true);
            Nachtragen(erika, kommen.AddMinutes(10), 1, true);
            Nachtragen(erika, kommen.AddMinutes(15), 1, false);
            Nachtragen(erika, kommen.AddMinutes(30), 0, false);

            var tage = new Dictionary<DateTime, TimeSpan>();
            bool fehler = false;
            UserAccountStats konto = facade.GetCurrentUserAccountStats(erika.LoggedUser, ref tage, ref fehler);
            Assert.False(fehler);
            Assert.Equal(TimeSpan.FromMinutes(25), tage[kommen.Date]);
            Assert.Equal(TimeSpan.FromMinutes(25), konto.WorkTimeToday);
            Assert.Equal(TimeSpan.FromMinutes(25) - TimeSpan.FromHours(8), konto.Balance);

            // ein Gehen ohne Kommen
            Nachtragen(erika, kommen.AddMinutes(35), 0, false);
            tage.Clear();
            facade.GetCurrentUserAccountStats(erika.LoggedUser, ref tage, ref fehler);
            Assert.True(fehler);
        }

        [Fact]
        public void NettoZeit_SetztKommenDavorUndGehenDanachAufDasFenster()
        {
            LoginInfo max = new LoginInfo { LoggedUser = facade.GetUserByID(1, false, false, false, false, true), fromOffLine = true };
            DateTimeOffset gestern = new DateTimeOffset(DateTime.Today.AddDays(-1), DateTimeOffset.Now.Offset);
            SharedDataZE.NettoZeitKorrektur = "";

            long kommen = Nachtragen(max, gestern.AddHours(6), 0, true);
            Assert.True(NettoZeitKorrektur.IsCalculateToNettoZeit(max, NettoZeitKorrekturTyp.Kommen, kommen));
            Assert.Contains("07:00 bis 19:00", SharedDataZE.NettoZeitKorrektur);
            long gehenImFenster = Nachtragen(max, gestern.AddHours(12), 0, false);
            Assert.False(NettoZeitKorrektur.IsCalculateToNettoZeit(max, NettoZeitKorrekturTyp.Gehen, gehenImFenster));
            long gehen = Nachtragen(max, gestern.AddHours(20), 0, false);
            Assert.True(NettoZeitKorrektur.IsCalculateToNettoZeit(max, NettoZeitKorrekturTyp.Gehen, gehen));

            var zeiten = TestDb.Stempel(1).Select(z => ((DateTime)z["zeit"]).ToLocalTime().TimeOfDay.TotalHours);
            Assert.Equal(new double[] { 7, 12, 19 }, zeiten);
            Assert.False(NettoZeitKorrektur.IstTimeStampVorNettoZeit(erika.LoggedUser, gestern));
        }

        [Fact]
        public void Stammdaten_NachKundeUndZuordnung()
        {
            Assert.Equal(new ulong[] { 10, 20 }, facade.ErmittleMitarbeiterZugeordneteKundenID(1).OrderBy(k => k));
            Assert.DoesNotContain(facade.ErmittleKunden(true), k => k.ID == 30);
            Assert.Contains(facade.ErmittleKunden(false), k => k.ID == 30);
            Assert.Equal(new[] { "Kassensystem", "Webshop (ruht)" }, facade.GetTimeProjectsUser(new Kunde { ID = 20 }).Select(p => p.Name));
            Assert.Equal(new[] { "Kassensystem" }, facade.GetTimeProjectsUser(new Kunde { ID = 20 }, true).Select(p => p.Name));
            Assert.Equal(new[] { 0, 1, 2, 3 }, facade.GetTimeTypesUser(10).Select(t => t.ID));
            Assert.Equal(new[] { 2, 3, 4 }, facade.GetTimeTypesActUser(20).Select(t => t.ID));
        }
    }
}
