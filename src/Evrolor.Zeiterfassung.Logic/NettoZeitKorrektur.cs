using System;
using System.Collections.Generic;
using Evrolor.Zeiterfassung.Data;
using EvroLor.Utils.Data.BL;
using EvroLor.Utils.Logic;

namespace Evrolor.Zeiterfassung.Logic
{
    public enum NettoZeitKorrekturTyp
    {
        Kommen,
        Gehen
    }

    /// <summary>
    /// Nettozeit: das Zeitfenster eines Tages, in dem Arbeitszeit zählt. Ein Kommen davor
    /// wird auf den Beginn, ein Gehen danach auf das Ende gesetzt.
    /// </summary>
    public static class NettoZeitKorrektur
    {
        /// <returns>Beginn und Ende der Nettozeit am Tag des Zeitpunkts; null wenn für den Mitarbeiter keine definiert ist</returns>
        public static KeyValuePair<DateTimeOffset?, DateTimeOffset?> GetNettoZeit_VonBis(User user, DateTimeOffset zeitpunkt)
        {
            DateTimeOffset tag = new DateTimeOffset(zeitpunkt.Date, zeitpunkt.Offset);
            return new KeyValuePair<DateTimeOffset?, DateTimeOffset?>(tag + user.NettoZeitVon, tag + user.NettoZeitBis);
        }

        public static bool IstTimeStampVorNettoZeit(User user, DateTimeOffset zeitpunkt)
        {
            return zeitpunkt < GetNettoZeit_VonBis(user, zeitpunkt).Key;
        }

        public static bool IstTimeStampNachNettoZeit(User user, DateTimeOffset zeitpunkt)
        {
            return zeitpunkt > GetNettoZeit_VonBis(user, zeitpunkt).Value;
        }

        /// <summary>
        /// Setzt den Stempel einer Buchung (zum Zeitpunkt loginInfo.TimeStamp) auf die Nettozeit, wenn er außerhalb liegt,
        /// und hinterlegt die Meldung in SharedDataZE.NettoZeitKorrektur
        /// </summary>
        /// <returns>true, wenn der Stempel korrigiert wurde</returns>
        public static bool IsCalculateToNettoZeit(LoginInfo loginInfo, NettoZeitKorrekturTyp typ, long? timeStampId)
        {
            if (!timeStampId.HasValue || !loginInfo.TimeStamp.HasValue)
                return false;
            DateTimeOffset zeitpunkt = loginInfo.TimeStamp.Value;
            KeyValuePair<DateTimeOffset?, DateTimeOffset?> nettoZeit = GetNettoZeit_VonBis(loginInfo.LoggedUser, zeitpunkt);
            DateTimeOffset? korrigiert = null;
            if (typ == NettoZeitKorrekturTyp.Kommen && IstTimeStampVorNettoZeit(loginInfo.LoggedUser, zeitpunkt))
                korrigiert = nettoZeit.Key;
            else if (typ == NettoZeitKorrekturTyp.Gehen && IstTimeStampNachNettoZeit(loginInfo.LoggedUser, zeitpunkt))
                korrigiert = nettoZeit.Value;
            if (!korrigiert.HasValue)
                return false;

            SingletonBusinessFacade.Instance.SetzeStempelZeit(timeStampId.Value, korrigiert.Value);
            SharedDataZE.NettoZeitKorrektur = DataLocalizer.Instance.LocalizeNettoZeitMessage(nettoZeit.Key.Value, nettoZeit.Value.Value);
            AppLogManager.Info("Nettozeit-Korrektur: Stempel " + timeStampId + " auf " + korrigiert.Value.ToString("G"));
            return true;
        }
    }

    /// <summary>
    /// Texte der Zeiterfassung für den Benutzer
    /// </summary>
    public class DataLocalizer
    {
        private static readonly DataLocalizer instance = new DataLocalizer();

        public static DataLocalizer Instance
        {
            get { return instance; }
        }

        public string LocalizeNettoZeitMessage(DateTimeOffset von, DateTimeOffset bis)
        {
            return string.Format("Buchungen zählen nur in der Nettozeit von {0:HH:mm} bis {1:HH:mm} Uhr.", von, bis);
        }
    }

    /// <summary>
    /// Zustand der angemeldeten Clients
    /// </summary>
    public static class ZEWebClientInstanceManager
    {
        /// <summary>Abmeldung: die Meldung einer Nettozeit-Korrektur gilt nicht mehr</summary>
        public static void LogOff()
        {
            SharedDataZE.NettoZeitKorrektur = string.Empty;
            AppLogManager.Info("Client abgemeldet", EvroLor.Utils.LogAppModul.Terminal);
        }
    }
}
