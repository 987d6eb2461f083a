using System;

namespace Evrolor.Common
{
    public static class DateTimeUtil
    {
        /// <summary>Die aktuelle Zeit des Servers mit seiner Zeitzone</summary>
        public static DateTimeOffset GetCurrentTime()
        {
            return DateTimeOffset.Now;
        }
    }

    public static class TimeSpanUtil
    {
        /// <summary>Stunden und Minuten, z.B. "7:05" oder "-0:30"</summary>
        public static string ToHourMinuteString(TimeSpan zeit)
        {
            TimeSpan betrag = zeit.Duration();
            return (zeit < TimeSpan.Zero ? "-" : "") + (int)betrag.TotalHours + ":" + betrag.Minutes.ToString("00");
        }
    }
}
