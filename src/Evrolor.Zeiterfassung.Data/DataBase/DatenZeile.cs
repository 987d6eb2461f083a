/*
 * Turns one result row into a data object. The row is a dictionary from column name to value, with
 * null for SQL NULL, and none of these methods touch the database. Required columns are cast
 * directly, so a missing column or a different stored type throws. Nullable columns are read with
 * 'as' and become null. ZuStempel calls ZuTyp, so a stamp query must also select the aliased
 * activity columns listed in TYP_SPALTEN.
 */
using System;
using System.Collections.Generic;

namespace Evrolor.Zeiterfassung.Data.DataBase
{
    /// <summary>
    /// Macht aus den Zeilen der UM4-Datenbank die Datenobjekte der Zeiterfassung
    /// </summary>
    public static class DatenZeile
    {
        /// <summary>Die Spalten einer Tätigkeit, wie ZuTyp sie liest (Tabelle "taetigkeit" als t)</summary>
        public const string TYP_SPALTEN = "t.id AS typ_id, t.name AS typ_name, t.fore_color AS typ_fore_color, t.back_color AS typ_back_color, t.ist_kommen_gehen, t.ist_pause";

        /// <summary>
        /// FullName is first and last name joined and trimmed, so an empty first name leaves no
        /// leading space. soll_minuten must arrive as int: 480 becomes a SollZeit of 8:00.
        /// </summary>
        public static User ZuUser(Dictionary<string, object> zeile)
        {
            return new User
            {
                ID = (long)zeile["id"],
                LoginName = (string)zeile["login_name"],
                FullName = ((string)zeile["vorname"] + " " + (string)zeile["nachname"]).Trim(),
                SollZeit = TimeSpan.FromMinutes((int)zeile["soll_minuten"]),
                NettoZeitVon = zeile["netto_von"] as TimeSpan?,
                NettoZeitBis = zeile["netto_bis"] as TimeSpan?
            };
        }

        /// <summary>
        /// iso_card_id may be NULL and then becomes null. eintritt and austritt are cast directly,
        /// so both must be non-null.
        /// </summary>
        public static LoginUser ZuLoginUser(Dictionary<string, object> zeile)
        {
            return new LoginUser
            {
                UserId = (long)zeile["id"],
                Surname = (string)zeile["nachname"],
                Firstname = (string)zeile["vorname"],
                LoginName = (string)zeile["login_name"],
                LoginPassword = (string)zeile["passwort"],
                ISOCardId = zeile["iso_card_id"] as long?,
                EntryDate = (DateTime)zeile["eintritt"],
                retirementDate = (DateTime)zeile["austritt"]
            };
        }

        public static Kunde ZuKunde(Dictionary<string, object> zeile)
        {
            return new Kunde { ID = (long)zeile["id"], Bezeichnung = (string)zeile["bezeichnung"], Aktiv = (bool)zeile["aktiv"] };
        }

        /// <summary>
        /// A NULL kunde_id becomes 0. The project ID is read as int, while user and customer IDs
        /// are long.
        /// </summary>
        public static TimeTableProject ZuProjekt(Dictionary<string, object> zeile)
        {
            return new TimeTableProject
            {
                ID = (int)zeile["id"],
                Name = (string)zeile["name"],
                KundeID = zeile["kunde_id"] as long? ?? 0,
                ForeColor = zeile["fore_color"] as int?,
                BackColor = zeile["back_color"] as int?,
                IsEnabled = (bool)zeile["aktiv"]
            };
        }

        /// <summary>
        /// Reads only the typ_ aliases from TYP_SPALTEN, so it works on rows that also carry stamp
        /// or project columns.
        /// </summary>
        public static TimeTableType ZuTyp(Dictionary<string, object> zeile)
        {
            return new TimeTableType
            {
                ID = (int)zeile["typ_id"],
                Name = (string)zeile["typ_name"],
                ForeColor = zeile["typ_fore_color"] as int?,
                BackColor = zeile["typ_back_color"] as int?,
                IsCheckInOut = (bool)zeile["ist_kommen_gehen"],
                IsPause = (bool)zeile["ist_pause"]
            };
        }

        /// <summary>Ein Stempel mit den Spalten seiner Tätigkeit (TYP_SPALTEN)</summary>
        public static TimeTableEntry ZuStempel(Dictionary<string, object> zeile)
        {
            // zeit is treated as UTC whatever Kind it has, then moved to the server's local
            // offset. For example, 06:00 UTC becomes 07:00 +01:00 on a server at UTC+1.
            return new TimeTableEntry
            {
                ID = (long)zeile["id"],
                TimeStamp = new DateTimeOffset(DateTime.SpecifyKind((DateTime)zeile["zeit"], DateTimeKind.Utc)).ToLocalTime(),
                Type = ZuTyp(zeile),
                IsStart = (bool)zeile["ist_start"],
                ProjectID = (int)zeile["projekt_id"],
                KundeID = (long)zeile["kunde_id"]
            };
        }
    }
}
