using System;
using System.Reflection;

namespace Zeiterfassung.WCF
{
    /// <summary>
    /// Versionsangaben des Servers, aus der Assembly gelesen
    /// </summary>
    public static class ServerInfo
    {
        public static readonly Version ServerVersion = typeof(ServerInfo).Assembly.GetName().Version;

        /// <summary>Die neueste Terminal-Version, die diese Schnittstelle bedient</summary>
        public static readonly Version WCFApiVersion = ServerVersion;

        /// <summary>Terminals derselben Hauptversion werden unterstützt</summary>
        public static readonly Version MinimumTargetVersion = new Version(ServerVersion.Major, 0);

        public static readonly string ApplicationInfoDescription = typeof(ServerInfo).Assembly.GetName().Name + " " + ServerVersion;
    }

    public enum VersionCheckResult
    {
        Ok,
        InvalidVersionString,
        TargetVersionTooOld,
        TargetVersionTooNew
    }

    public enum BuchungTyp
    {
        Kommen,
        Gehen,
        PauseStart,
        PauseEnd
    }

    /// <summary>
    /// Mitarbeiter mit letzter Buchung, damit das Terminal offline weiterbuchen kann
    /// </summary>
    public class DataIsOff
    {
        public long UserId { get; set; }
        public string SurName { get; set; }
        public string FirstName { get; set; }
        public string LoginName { get; set; }
        public string Pass { get; set; }
        public long? isoCardId { get; set; }
        public BuchungTyp BuchungTyp { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }

    /// <summary>
    /// Eine am Terminal offline erfasste Buchung
    /// </summary>
    public class DataOffBuchung
    {
        public long UserId { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public string Comment { get; set; }
        public BuchungTyp buchungTyp { get; set; }
    }
}
