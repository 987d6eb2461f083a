using System.Diagnostics;

namespace EvroLor.Utils.Data
{
    public static class StringExtensions
    {
        /// <summary>Der Text, oder "" für null</summary>
        public static string ToStringOrDefault(this object value)
        {
            // Null becomes "", so callers can concatenate or compare the result without a null
            // check.
            return value == null ? "" : value.ToString();
        }
    }
}

namespace EvroLor.Utils.Data.DAL
{
    /// <summary>
    /// Verbindungsdaten der UM4-Datenbank für den Terminaldienst
    /// </summary>
    public static class Context
    {
        /// <summary>
        /// This is static, so one value serves the whole process.
        /// </summary>
        public static string ConnectionString { get; set; }
    }
}

namespace EvroLor.Utils.Data.Tools
{
    /// <summary>
    /// Stoppuhr für Laufzeitmessungen
    /// </summary>
    public class StopUhr
    {
        private readonly Stopwatch uhr = new Stopwatch();

        public void StartWatch()
        {
            // Restart resets the elapsed time to zero before starting, so reusing one StopUhr
            // never adds up earlier runs.
            uhr.Restart();
        }
    }
}

namespace EvroLor.Utils.Logic
{
    /// <summary>
    /// Zwischen Logik und Client geteilte Daten der Zeiterfassung
    /// </summary>
    public static class SharedDataZE
    {
        /// <summary>Meldung der letzten Nettozeit-Korrektur; leer wenn keine</summary>
        public static string NettoZeitKorrektur = string.Empty;
    }
}
