using System;

namespace Evrolor.Zeiterfassung.Data
{
    /// <summary>
    /// Mitarbeiter, wie er nach einem Login in der Sitzung steht
    /// </summary>
    public class User
    {
        public long ID { get; set; }
        public string LoginName { get; set; }
        public string FullName { get; set; }

        /// <summary>Sollarbeitszeit eines Tages</summary>
        public TimeSpan SollZeit { get; set; }

        /// <summary>Nettozeit-Fenster des Tages (Uhrzeit von/bis), null wenn keins definiert ist</summary>
        public TimeSpan? NettoZeitVon { get; set; }
        public TimeSpan? NettoZeitBis { get; set; }
    }

    public class LoginInfo
    {
        public User LoggedUser { get; set; }
        public string SessionID { get; set; }
        public bool MasterApplication { get; set; }
        public long SourceIPData { get; set; }
        public string SourceApplicationInfo { get; set; }

        /// <summary>Zeitpunkt einer nachgetragenen (Offline-)Buchung</summary>
        public DateTimeOffset? TimeStamp { get; set; }
        public bool fromOffLine { get; set; }
    }

    public class ManualLoginCredentials
    {
        public string Name { get; set; }
        public string Password { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DirectLoginCredentials
    {
        public long ID { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Mitarbeiter mit Zugangsdaten für die Offline-Anmeldung am Terminal
    /// </summary>
    public class LoginUser
    {
        public long UserId { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        public long? ISOCardId { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime retirementDate { get; set; }
    }

    public class Kunde
    {
        public long ID { get; set; }
        public string Bezeichnung { get; set; }
        public bool Aktiv { get; set; }
    }
}
