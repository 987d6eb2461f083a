/*
 * Implements the time-tracking rules on a SQL database reached through Datenbank. Logins check
 * user rows, every booking inserts one stamp row, and a user's current state is rebuilt from those
 * rows on each call. GetCurrentStatus is the hub: each booking method reads it, checks it, closes
 * any running activity through BeendeLaufendes and then inserts through Stemple. Customers,
 * projects and activity types come from small query helpers. GetCurrentUserAccountStats sums the
 * month's check-in and pause stamps per day into a balance. ConnectionString is the only state
 * kept, and it must be set before any query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrolor.Common;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Data.DataBase;
using Evrolor.Zeiterfassung.Data.Exceptions;
using Evrolor.Zeiterfassung.Database;
using EvroLor.Utils.Data.BL;

namespace Evrolor.Zeiterfassung.Logic
{
    /// <summary>
    /// Geschäftslogik der Zeiterfassung: Anmeldung, Stempelstatus, Buchungen, Stammdaten und Zeitkonto
    /// </summary>
    public abstract class AbstractBusinessFacade
    {
        /// <summary>
        /// Type 0 is check-in/out and type 1 is pause, matching the typ_id filter in
        /// GetCurrentStatus. Project 0 is the "None" project that IsEmptyProject detects.
        /// </summary>
        private const int TYP_KOMMEN_GEHEN = 0;
        private const int TYP_PAUSE = 1;
        private const int PROJEKT_NONE = 0;

        /// <summary>
        /// Callers append the WHERE condition, which may also carry ORDER BY and LIMIT. It must use
        /// the aliases s for stempel and t for taetigkeit.
        /// </summary>
        private const string STEMPEL_SQL = "SELECT s.id, s.zeit, s.ist_start, s.projekt_id, s.kunde_id, " + DatenZeile.TYP_SPALTEN
            + " FROM stempel s JOIN taetigkeit t ON t.id = s.typ_id WHERE ";

        public string ConnectionString { get; set; }

        /// <summary>
        /// Each access builds a new Datenbank from the current ConnectionString, so a changed
        /// string takes effect on the next query.
        /// </summary>
        private Datenbank Db
        {
            get { return new Datenbank(ConnectionString); }
        }

        #region Parameter

        public string GetUM4GlobalParameter(string name)
        {
            // Arguments bind positionally to @p0, @p1 and so on, in argument order, as in every
            // query of this class.
            return (string)Db.Wert("SELECT wert FROM global_parameter WHERE name = @p0", name);
        }

        /// <summary>Die maximale Arbeitszeit seit dem Kommen; danach gilt der Mitarbeiter als gegangen</summary>
        public TimeSpan GetMaxArbeitZeit(bool isFullDay)
        {
            // The parameter holds minutes as text. "600" gives ten hours, and a missing or
            // non-numeric value makes int.Parse throw.
            return TimeSpan.FromMinutes(int.Parse(GetUM4GlobalParameter(isFullDay ? "ZE_MAX_ARBEITSZEIT" : "ZE_MAX_ARBEITSZEIT_HALBTAG")));
        }

        public string GetUM4Password(long userID)
        {
            // Only rows flagged ist_admin match the condition.
            return (string)Db.Wert("SELECT passwort FROM benutzer WHERE id = @p0 AND ist_admin", userID);
        }

        #endregion

        #region Anmeldung

        public LoginInfo LoginManual(ManualLoginCredentials credentials, bool masterApplication)
        {
            // The login name is matched case-insensitively with lower() on both sides, and
            // Anmelden then compares the password.
            return Anmelden(BenutzerZeile("lower(login_name) = lower(@p0)", credentials.Name), credentials.Password, masterApplication);
        }

        public LoginInfo LoginDirect(DirectLoginCredentials credentials, bool masterApplication)
        {
            return Anmelden(BenutzerZeile("id = @p0", credentials.ID), credentials.Password, masterApplication);
        }

        public LoginInfo LoginAdmin(string password)
        {
            // The administrator login always checks the row with ID 0 flagged ist_admin, and it
            // always counts as master application.
            return Anmelden(BenutzerZeile("id = @p0 AND ist_admin", 0L), password, true);
        }

        public LoginInfo LoginWithISOCard(long isoCardId, bool masterApplication)
        {
            // Card and Windows-SID logins do no password check, because a row with the stored
            // value is enough.
            Dictionary<string, object> zeile = BenutzerZeile("iso_card_id = @p0", isoCardId);
            if (zeile == null)
                throw new WrongISOCardException("Die ISO-Karte " + isoCardId + " ist keinem Mitarbeiter zugeordnet.");
            return new LoginInfo { LoggedUser = DatenZeile.ZuUser(zeile), MasterApplication = masterApplication };
        }

        public LoginInfo LoginWithNTSID(string ntSid, bool masterApplication)
        {
            Dictionary<string, object> zeile = BenutzerZeile("nt_sid = @p0", ntSid);
            if (zeile == null)
                throw new UnknownUserException("Kein Mitarbeiter mit dem Windows-Konto " + ntSid + ".");
            return new LoginInfo { LoggedUser = DatenZeile.ZuUser(zeile), MasterApplication = masterApplication };
        }

        /// <param name="mitKunden">ohne Wirkung: Kunden, Projekte, Tätigkeiten und Rechte werden getrennt abgefragt</param>
        /// <param name="mitNettoZeit">false: ohne Nettozeit-Fenster</param>
        public User GetUserByID(long userID, bool mitKunden, bool mitProjekten, bool mitTypen, bool mitRechten, bool mitNettoZeit)
        {
            Dictionary<string, object> zeile = BenutzerZeile("id = @p0", userID);
            if (zeile == null)
                throw new UnknownUserException("Kein Mitarbeiter mit der Nummer " + userID + ".");
            User user = DatenZeile.ZuUser(zeile);
            // Clearing both bounds leaves the user without a net-time window for the net-time
            // correction.
            if (!mitNettoZeit)
                user.NettoZeitVon = user.NettoZeitBis = null;
            return user;
        }

        /// <summary>Alle Mitarbeiter der Zeiterfassung (ohne Administrator)</summary>
        public List<LoginUser> GetLoginUsersForZE()
        {
            // Administrator rows are left out, and the list is ordered by ID.
            return Db.Abfrage("SELECT * FROM benutzer WHERE NOT ist_admin ORDER BY id").Select(DatenZeile.ZuLoginUser).ToList();
        }

        private Dictionary<string, object> BenutzerZeile(string bedingung, object wert)
        {
            // Only the first row is used, so with duplicate names, cards or SIDs the database's
            // row order decides.
            return Db.Abfrage("SELECT * FROM benutzer WHERE " + bedingung, wert).FirstOrDefault();
        }

        private static LoginInfo Anmelden(Dictionary<string, object> zeile, string password, bool masterApplication)
        {
            if (zeile == null)
                throw new UnknownUserException("Unbekannter Benutzer.");
            // Equals compares the stored column with the given text, so a null column matches only
            // a null password.
            if (!Equals(zeile["passwort"], password))
                throw new WrongPasswordException("Falsches Kennwort.");
            return new LoginInfo { LoggedUser = DatenZeile.ZuUser(zeile), MasterApplication = masterApplication };
        }

        #endregion

        #region Stempelstatus

        public UserStatus GetCurrentStatus(LoginInfo loginInfo)
        {
            long userID = loginInfo.LoggedUser.ID;
            // The last check-in/out stamp decides presence: a start means at work, and an end or
            // no stamp at all means absent.
            TimeTableEntry lastCheck = GetLastStampOfUser(userID, TYP_KOMMEN_GEHEN);
            // With no check-in yet, LastCheck becomes a placeholder at DateTimeOffset.MinValue so
            // it is never null. RunningProject starts as the "None" project, so project 0 must
            // exist.
            UserStatus status = new UserStatus
            {
                AtWork = lastCheck != null && lastCheck.IsStart,
                LastCheck = lastCheck ?? new TimeTableEntry { TimeStamp = DateTimeOffset.MinValue, Type = GetTimeTypeByID(TYP_KOMMEN_GEHEN) },
                LastStamp = GetLastStampOfUser(userID, null),
                RunningProject = GetTimeProjectByID(PROJEKT_NONE)
            };
            // An absent user can have no running activity, so the scan below is skipped.
            if (!status.AtWork)
                return status;

            // Seit dem Kommen: jeder Beginn löst das Laufende ab, jedes Ende beendet es
            TimeTableEntry laufend = null;
            // The row comparison keeps only stamps after the check-in and breaks ties at the same
            // instant by ID. Example: in at 8:00, type 5 from 9:00 to 10:00, pause start at 12:00
            // leaves the pause running, while an end as the last stamp leaves nothing running.
            foreach (TimeTableEntry stempel in LadeStempel("s.benutzer_id = @p0 AND s.typ_id <> 0 AND (s.zeit, s.id) > (@p1, @p2) ORDER BY s.zeit, s.id", userID, lastCheck.TimeStamp, lastCheck.ID))
                laufend = stempel.IsStart ? stempel : null;
            if (laufend != null)
            {
                status.InType = laufend.Type;
                status.RunningProject = GetTimeProjectByID(laufend.ProjectID);
                // The running stamp's project decides the flag, so a pause or an activity without
                // a project stays inactive.
                status.IsProjectActive = !status.RunningProject.IsEmptyProject;
                status.CurrentKundeID = laufend.KundeID;
            }
            return status;
        }

        /// <param name="typID">nur Stempel dieser Buchungsart; null: alle</param>
        public TimeTableEntry GetLastStampOfUser(long userID, int? typID)
        {
            // Without typID the value 0 is still passed as @p1, but the condition does not use it.
            string bedingung = typID.HasValue ? "s.benutzer_id = @p0 AND s.typ_id = @p1" : "s.benutzer_id = @p0";
            // The newest stamp wins, with ties going to the highest ID. The result is null when
            // the user has no such stamp.
            return LadeStempel(bedingung + " ORDER BY s.zeit DESC, s.id DESC LIMIT 1", userID, typID ?? 0).FirstOrDefault();
        }

        private List<TimeTableEntry> LadeStempel(string bedingung, params object[] werte)
        {
            return Db.Abfrage(STEMPEL_SQL + bedingung, werte).Select(DatenZeile.ZuStempel).ToList();
        }

        #endregion

        #region Buchungen

        /// <summary>Kommen; ist die maximale Arbeitszeit seit dem letzten Kommen überschritten, wird dieser Tag zuvor automatisch beendet</summary>
        public void StartWorkDay(LoginInfo loginInfo)
        {
            UserStatus status = GetCurrentStatus(loginInfo);
            if (status.AtWork)
            {
                // The previous day is closed at its check-in time plus the full-day maximum, not
                // at the current time. Example: in at 7:00 with a maximum of 600 minutes writes a
                // check-out at 17:00 before the new check-in.
                DateTimeOffset autoGehen = status.LastCheck.TimeStamp + GetMaxArbeitZeit(true);
                // While the maximum has not yet passed, this throws and nothing is written.
                if (autoGehen > DateTimeUtil.GetCurrentTime())
                    throw new TimeTrackingStateException("Der Arbeitstag läuft bereits.");
                Gehen(loginInfo, status, autoGehen);
            }
            Stemple(loginInfo, DateTimeUtil.GetCurrentTime(), TYP_KOMMEN_GEHEN, true, PROJEKT_NONE, 0);
        }

        public void EndWorkDay(LoginInfo loginInfo)
        {
            // Anwesend throws when the user is absent, so a check-out without a check-in writes
            // nothing.
            Gehen(loginInfo, Anwesend(loginInfo), DateTimeUtil.GetCurrentTime());
        }

        public void StartPause(LoginInfo loginInfo)
        {
            UserStatus status = Anwesend(loginInfo);
            // A running activity is closed at the same instant the pause starts, so the two
            // intervals touch without a gap.
            if (status.InType != null && status.InType.IsPause)
                throw new TimeTrackingStateException("Die Pause läuft bereits.");
            DateTimeOffset jetzt = DateTimeUtil.GetCurrentTime();
            BeendeLaufendes(loginInfo, status, jetzt);
            Stemple(loginInfo, jetzt, TYP_PAUSE, true, PROJEKT_NONE, 0);
        }

        public void EndPause(LoginInfo loginInfo)
        {
            UserStatus status = GetCurrentStatus(loginInfo);
            // Only a running pause can end here, and GetCurrentStatus finds one only while the
            // user is at work.
            if (status.InType == null || !status.InType.IsPause)
                throw new TimeTrackingStateException("Es läuft keine Pause.");
            BeendeLaufendes(loginInfo, status, DateTimeUtil.GetCurrentTime());
        }

        /// <summary>Beginnt eine Tätigkeit, mit Projekt oder (project = null) ohne; eine laufende Tätigkeit wird beendet</summary>
        public void StartProjectTimeStamp(LoginInfo loginInfo, TimeTableType type, TimeTableProject project, long kundeID)
        {
            UserStatus status = Anwesend(loginInfo);
            // A pause blocks new activities, but one activity replaces another, the old one ending
            // at the instant the new one starts.
            if (status.InType != null && status.InType.IsPause)
                throw new TimeTrackingStateException("Während der Pause kann keine Tätigkeit beginnen.");
            DateTimeOffset jetzt = DateTimeUtil.GetCurrentTime();
            BeendeLaufendes(loginInfo, status, jetzt);
            // A null project stores project 0, which GetCurrentStatus then reports as not active.
            Stemple(loginInfo, jetzt, type.ID, true, project == null ? PROJEKT_NONE : project.ID, kundeID);
        }

        public void EndProjectTimeStamp(LoginInfo loginInfo)
        {
            UserStatus status = GetCurrentStatus(loginInfo);
            // A running pause does not count as an activity here and is left to EndPause.
            if (status.InType == null || status.InType.IsPause)
                throw new TimeTrackingStateException("Es läuft weder ein Projekt noch eine Tätigkeit.");
            BeendeLaufendes(loginInfo, status, DateTimeUtil.GetCurrentTime());
        }

        public void AddCommentToTimeStamp(LoginInfo loginInfo, long timeStampID, string comment)
        {
            // The user ID in the condition limits the update to the caller's own stamps, so a
            // stamp ID of another user changes no row.
            Db.Ausfuehren("UPDATE stempel SET kommentar = @p2 WHERE id = @p0 AND benutzer_id = @p1", timeStampID, loginInfo.LoggedUser.ID, comment);
        }

        /// <summary>Nachgetragene Buchung (z.B. offline am Terminal erfasst) zu ihrer eigenen Zeit</summary>
        /// <returns>die ID des neuen Stempels</returns>
        public long SetManualTimeStamp(LoginInfo loginInfo, TimeTableEntryRequest request, string grund, bool isLast)
        {
            // The reason and the isLast flag appear only in this log line.
            AppLogManager.Info(string.Format("Manuelle Buchung: Mitarbeiter {0}, Art {1}, {2:G}, Beginn {3}{4}{5}", request.UserID, request.TypeID,
                request.TimeStamp, request.IsStart, string.IsNullOrEmpty(grund) ? "" : ", Grund: " + grund, isLast ? " (letzte)" : ""));
            // The stamp goes in under loginInfo.LoggedUser.ID at request.TimeStamp, without
            // project or customer, and request.UserID appears only in the log above.
            return Stemple(loginInfo, request.TimeStamp, request.TypeID, request.IsStart, PROJEKT_NONE, 0, request.Comment);
        }

        /// <summary>Beendet eine noch offene Pause des Mitarbeiters</summary>
        public void ClearPausedState(User user)
        {
            // The LoginInfo built from the bare user carries a null source, IP value 0 and offline
            // false, and the end stamp gets these.
            LoginInfo loginInfo = new LoginInfo { LoggedUser = user };
            UserStatus status = GetCurrentStatus(loginInfo);
            if (status.InType != null && status.InType.IsPause)
                BeendeLaufendes(loginInfo, status, DateTimeUtil.GetCurrentTime());
        }

        internal void SetzeStempelZeit(long timeStampID, DateTimeOffset zeit)
        {
            // Moves an existing stamp to a new time without checking the user's status, as the
            // net-time correction needs.
            Db.Ausfuehren("UPDATE stempel SET zeit = @p1 WHERE id = @p0", timeStampID, zeit);
        }

        private UserStatus Anwesend(LoginInfo loginInfo)
        {
            UserStatus status = GetCurrentStatus(loginInfo);
            if (!status.AtWork)
                throw new TimeTrackingStateException("Nicht anwesend: zuerst Kommen buchen.");
            return status;
        }

        private void Gehen(LoginInfo loginInfo, UserStatus status, DateTimeOffset zeit)
        {
            // The running activity ends first, so its end stamp and the check-out share the same
            // time.
            BeendeLaufendes(loginInfo, status, zeit);
            Stemple(loginInfo, zeit, TYP_KOMMEN_GEHEN, false, PROJEKT_NONE, 0);
        }

        private void BeendeLaufendes(LoginInfo loginInfo, UserStatus status, DateTimeOffset zeit)
        {
            // The end stamp repeats the type, project and customer of the running start so that it
            // matches that start.
            if (status.InType != null)
                Stemple(loginInfo, zeit, status.InType.ID, false, status.RunningProject.ID, status.CurrentKundeID);
        }

        private long Stemple(LoginInfo loginInfo, DateTimeOffset zeit, int typID, bool istStart, int projektID, long kundeID, string kommentar = null)
        {
            // RETURNING id yields the new row's key. Source, IP value and offline flag come from
            // loginInfo, so a stamp records where the booking came from.
            return (long)Db.Wert("INSERT INTO stempel (benutzer_id, zeit, typ_id, ist_start, projekt_id, kunde_id, kommentar, quelle, quell_ip, offline)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9) RETURNING id",
                loginInfo.LoggedUser.ID, zeit, typID, istStart, projektID, kundeID, kommentar, loginInfo.SourceApplicationInfo, loginInfo.SourceIPData, loginInfo.fromOffLine);
        }

        #endregion

        #region Kunden, Projekte und Tätigkeiten

        public List<Kunde> ErmittleKunden(bool nurAktive)
        {
            // With nurAktive, only active customers are returned. Either way they are sorted by
            // bezeichnung.
            return Db.Abfrage("SELECT * FROM kunde" + (nurAktive ? " WHERE aktiv" : "") + " ORDER BY bezeichnung").Select(DatenZeile.ZuKunde).ToList();
        }

        public List<ulong> ErmittleMitarbeiterZugeordneteKundenID(ulong userID)
        {
            // IDs are stored signed, so the ulong argument is cast to long for the query and each
            // result back to ulong.
            return Db.Abfrage("SELECT kunde_id FROM benutzer_kunde WHERE benutzer_id = @p0", (long)userID).Select(zeile => (ulong)(long)zeile["kunde_id"]).ToList();
        }

        public IEnumerable<TimeTableProject> GetTimeProjects()
        {
            // TRUE fills the WHERE clause so that only an ORDER BY follows.
            return Projekte("TRUE ORDER BY id");
        }

        public TimeTableProject GetTimeProjectByID(int id)
        {
            // Returns null when no project has the ID.
            return Projekte("id = @p0", id).FirstOrDefault();
        }

        /// <summary>Die Projekte eines Kunden; ohne Kunden alle außer "None"</summary>
        /// <param name="nurAktive">true/false: nur aktive/ruhende Projekte; null: alle</param>
        public IEnumerable<TimeTableProject> GetTimeProjectsUser(Kunde kunde, bool? nurAktive = null)
        {
            // Without a customer, every project except "None" is returned, and 0 is passed but
            // unused. nurAktive then filters in memory: true keeps enabled projects, false keeps
            // disabled ones, null keeps all.
            return Projekte(kunde == null ? "id <> 0 ORDER BY name" : "kunde_id = @p0 ORDER BY name", kunde == null ? 0L : kunde.ID)
                .Where(projekt => nurAktive == null || projekt.IsEnabled == nurAktive);
        }

        public IEnumerable<TimeTableType> GetTimeTypes()
        {
            return Typen("TRUE ORDER BY t.id");
        }

        public TimeTableType GetTimeTypeByID(int id)
        {
            return Typen("t.id = @p0", id).FirstOrDefault();
        }

        /// <summary>Die Buchungsarten eines Kunden und die für alle Kunden</summary>
        public IEnumerable<TimeTableType> GetTimeTypesUser(ulong kundeID)
        {
            // Types without a customer belong to every customer.
            return Typen("t.kunde_id IS NULL OR t.kunde_id = @p0 ORDER BY t.id", (long)kundeID);
        }

        /// <summary>Die Tätigkeiten eines Kunden, ohne Kommen/Gehen und Pause</summary>
        public IEnumerable<TimeTableType> GetTimeTypesActUser(ulong kundeID)
        {
            // Check-in/out and pause types are dropped in memory, leaving only activities.
            return GetTimeTypesUser(kundeID).Where(type => !type.IsCheckInOut && !type.IsPause);
        }

        private List<TimeTableProject> Projekte(string bedingung, params object[] werte)
        {
            return Db.Abfrage("SELECT * FROM projekt WHERE " + bedingung, werte).Select(DatenZeile.ZuProjekt).ToList();
        }

        private List<TimeTableType> Typen(string bedingung, params object[] werte)
        {
            // Types use the same column list as the stamp query, so DatenZeile.ZuTyp reads both.
            return Db.Abfrage("SELECT " + DatenZeile.TYP_SPALTEN + " FROM taetigkeit t WHERE " + bedingung, werte).Select(DatenZeile.ZuTyp).ToList();
        }

        #endregion

        #region Zeitkonto

        /// <summary>
        /// Zeitkonto des laufenden Monats: füllt dailyTimes mit der Arbeitszeit je Tag (ohne Pausen),
        /// setzt hasErrors bei Stempeln ohne Gegenstück und liefert Ist- und Sollzeit von heute und den Saldo
        /// </summary>
        public UserAccountStats GetCurrentUserAccountStats(User user, ref Dictionary<DateTime, TimeSpan> dailyTimes, ref bool hasErrors)
        {
            // The month starts at 00:00 on the 1st, in the offset of the current server time.
            DateTimeOffset jetzt = DateTimeUtil.GetCurrentTime();
            DateTimeOffset monatsAnfang = new DateTimeOffset(jetzt.Year, jetzt.Month, 1, 0, 0, 0, jetzt.Offset);
            DateTimeOffset? kommen = null, pause = null;
            // Check-in/out and pause stamps since the month start are read oldest first, with one
            // open check-in and one open pause tracked separately.
            foreach (TimeTableEntry stempel in LadeStempel("s.benutzer_id = @p0 AND s.zeit >= @p1 AND (t.ist_kommen_gehen OR t.ist_pause) ORDER BY s.zeit, s.id", user.ID, monatsAnfang))
            {
                // hasErrors is only ever set here, never cleared, when a start arrives while one
                // of its kind is open or an end has none open. Earlier months are not read, so a
                // check-in before the 1st makes its check-out look unmatched.
                DateTimeOffset? offen = stempel.Type.IsPause ? pause : kommen;
                // ein Beginn, während schon einer offen ist, oder ein Ende ohne Beginn
                hasErrors |= stempel.IsStart == offen.HasValue;
                // Work adds end minus start, and a pause adds start minus end, a negative span,
                // both booked on the start's date. Example: in 8:00, pause 12:00 to 12:30, out
                // 16:30 gives 8:30 minus 0:30, so 8:00.
                if (!stempel.IsStart && offen.HasValue)
                    Addiere(dailyTimes, offen.Value, stempel.Type.IsPause ? offen.Value - stempel.TimeStamp : stempel.TimeStamp - offen.Value);
                // Every stamp resets its kind: a start opens it and an end closes it, even an
                // unmatched end.
                offen = stempel.IsStart ? stempel.TimeStamp : (DateTimeOffset?)null;
                if (stempel.Type.IsPause)
                    pause = offen;
                else
                    kommen = offen;
            }
            // An open check-in from an earlier day is an error and adds nothing. One open today
            // counts up to now, and an open pause subtracts from its start to now.
            if (kommen.HasValue && kommen.Value.Date != jetzt.Date)
                hasErrors = true;
            else if (kommen.HasValue)
            {
                Addiere(dailyTimes, kommen.Value, jetzt - kommen.Value);
                if (pause.HasValue)
                    Addiere(dailyTimes, pause.Value, pause.Value - jetzt);
            }

            TimeSpan heute;
            dailyTimes.TryGetValue(jetzt.Date, out heute);
            // A day without bookings gives zero for today. The balance counts each day in
            // dailyTimes, including days the caller passed in, against the full SollZeit. Example:
            // 8:30, 8:00 and 7:00 with SollZeit 8:00 give 23:30 minus 24:00, so -0:30.
            return new UserAccountStats
            {
                WorkTimeToday = heute,
                PlannedWorkTimeToday = user.SollZeit,
                Balance = TimeSpan.FromTicks(dailyTimes.Values.Sum(tag => tag.Ticks) - user.SollZeit.Ticks * dailyTimes.Count)
            };
        }

        private static void Addiere(Dictionary<DateTime, TimeSpan> dailyTimes, DateTimeOffset beginn, TimeSpan dauer)
        {
            TimeSpan summe;
            // A missing day starts at zero, because TryGetValue leaves summe at its default. Days
            // are keyed by the date in the start's offset.
            dailyTimes.TryGetValue(beginn.Date, out summe);
            dailyTimes[beginn.Date] = summe + dauer;
        }

        #endregion
    }
}
