/*
 * Runs parameterized SQL against PostgreSQL through Npgsql. Each call opens its own connection and
 * disposes it before returning. Abfrage copies all rows into dictionaries, Wert returns one scalar
 * and Ausfuehren returns the affected-row count. All three build their command through Befehl,
 * which opens the connection and binds the values by position.
 */
using System;
using System.Collections.Generic;
using Npgsql;

namespace Evrolor.Zeiterfassung.Database
{
    /// <summary>
    /// Führt SQL mit den Parametern @p0, @p1, ... gegen die UM4-Datenbank (PostgreSQL) aus
    /// </summary>
    public class Datenbank
    {
        private readonly string connectionString;

        public Datenbank(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <returns>je Zeile die Spaltenwerte nach Spaltenname, DBNull als null</returns>
        public List<Dictionary<string, object>> Abfrage(string sql, params object[] werte)
        {
            List<Dictionary<string, object>> zeilen = new List<Dictionary<string, object>>();
            // The connection and the reader are both disposed once the rows are copied. The
            // returned dictionaries stay usable after the connection has closed.
            using (NpgsqlConnection verbindung = new NpgsqlConnection(connectionString))
            using (NpgsqlDataReader leser = Befehl(verbindung, sql, werte).ExecuteReader())
            {
                while (leser.Read())
                {
                    Dictionary<string, object> zeile = new Dictionary<string, object>();
                    for (int i = 0; i < leser.FieldCount; i++)
                        zeile[leser.GetName(i)] = leser.IsDBNull(i) ? null : leser.GetValue(i);
                    zeilen.Add(zeile);
                }
            }
            return zeilen;
        }

        /// <returns>der erste Wert der ersten Zeile, null wenn keiner</returns>
        public object Wert(string sql, params object[] werte)
        {
            using (NpgsqlConnection verbindung = new NpgsqlConnection(connectionString))
            {
                object wert = Befehl(verbindung, sql, werte).ExecuteScalar();
                // A query with no rows and a NULL in the first cell both give null here, so
                // callers cannot tell the two apart.
                return wert is DBNull ? null : wert;
            }
        }

        public int Ausfuehren(string sql, params object[] werte)
        {
            using (NpgsqlConnection verbindung = new NpgsqlConnection(connectionString))
            {
                return Befehl(verbindung, sql, werte).ExecuteNonQuery();
            }
        }

        private static NpgsqlCommand Befehl(NpgsqlConnection verbindung, string sql, object[] werte)
        {
            verbindung.Open();
            NpgsqlCommand befehl = new NpgsqlCommand(sql, verbindung);
            for (int i = 0; i < werte.Length; i++)
                befehl.Parameters.AddWithValue("p" + i, werte[i] ?? DBNull.Value);
            return befehl;
        }
    }
}
