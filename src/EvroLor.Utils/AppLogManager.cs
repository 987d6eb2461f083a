/*
 * Appends one text line per log entry to a file. Info, Important and both Error overloads differ
 * only in the level word they pass and in how they build the message, and all of them go through
 * Schreibe. Schreibe works out the file path on every call and holds one shared lock while it
 * creates the folder and appends.
 */
using System;
using System.Configuration;
using System.IO;

namespace EvroLor.Utils.Data.BL
{
    /// <summary>
    /// Schreibt Protokolleinträge (Zeit, Stufe, Modul, Text) in die Datei aus der Einstellung "LogDatei"
    /// </summary>
    public static class AppLogManager
    {
        /// <summary>
        /// One lock for the whole process, so that two threads writing at once do not mix their
        /// lines in the file.
        /// </summary>
        private static readonly object sperre = new object();

        public static void Info(string message, LogAppModul modul = LogAppModul.General)
        {
            Schreibe("INFO", modul, message);
        }

        public static void Important(string message, LogAppModul modul)
        {
            Schreibe("WICHTIG", modul, message);
        }

        public static void Error(Exception ex, LogAppModul modul = LogAppModul.General)
        {
            Schreibe("FEHLER", modul, ex.ToString());
        }

        public static void Error(Exception ex, string message, LogAppModul modul)
        {
            Schreibe("FEHLER", modul, message + " " + ex);
        }

        private static void Schreibe(string stufe, LogAppModul modul, string message)
        {
            // The setting is read again on each call. A relative value, or the fallback name when
            // the key is missing, is placed under the application base directory. An absolute
            // value replaces the base directory, because that is how Path.Combine works.
            string datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogDatei"] ?? "Zeiterfassung.log");
            lock (sperre)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(datei));
                // Each line holds the local time, the level, the module name and the message. For
                // Error entries the message includes ex.ToString(), with the stack trace.
                File.AppendAllText(datei, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}{4}", DateTime.Now, stufe, modul, message, Environment.NewLine));
            }
        }
    }
}
