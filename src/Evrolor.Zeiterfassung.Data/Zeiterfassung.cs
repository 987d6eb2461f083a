using System;

namespace Evrolor.Zeiterfassung.Data
{
    public class TimeTableProject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public long KundeID { get; set; }
        public int? ForeColor { get; set; }
        public int? BackColor { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>Das leere Projekt "None" (ID 0) steht für "kein Projekt"</summary>
        public bool IsEmptyProject
        {
            get { return ID == 0; }
        }
    }

    /// <summary>
    /// Buchungsart: 0 = Kommen/Gehen, 1 = Pause, alle weiteren sind Tätigkeiten
    /// </summary>
    public class TimeTableType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? ForeColor { get; set; }
        public int? BackColor { get; set; }
        public bool IsCheckInOut { get; set; }
        public bool IsPause { get; set; }
    }

    /// <summary>
    /// Ein Zeitstempel (Beginn oder Ende einer Buchungsart)
    /// </summary>
    public class TimeTableEntry
    {
        public long ID { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public TimeTableType Type { get; set; }
        public bool IsStart { get; set; }
        public int ProjectID { get; set; }
        public long KundeID { get; set; }
    }

    public class TimeTableEntryRequest
    {
        public long UserID { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public string Comment { get; set; }
        public bool IsPending { get; set; }
        public bool IsStart { get; set; }
        public int TypeID { get; set; }
    }

    public class TimeTableDay
    {
        public DateTimeOffset Date { get; set; }
        public TimeSpan UserDisplayPlannedWorkTime { get; set; }
        public TimeSpan ActualWorkTimeSum { get; set; }
    }

    public class UserStatus
    {
        public bool AtWork { get; set; }

        /// <summary>Das letzte Kommen (bzw. Gehen); nie null</summary>
        public TimeTableEntry LastCheck { get; set; }

        /// <summary>Das laufende Projekt, sonst das leere Projekt "None"; nie null</summary>
        public TimeTableProject RunningProject { get; set; }

        /// <summary>Die laufende Pause oder Tätigkeit, sonst null</summary>
        public TimeTableType InType { get; set; }
        public bool IsProjectActive { get; set; }
        public TimeTableEntry LastStamp { get; set; }
        public long CurrentKundeID { get; set; }
    }

    /// <summary>
    /// Zeitkonto: Ist- und Sollzeit von heute und der Saldo des Monats
    /// </summary>
    public class UserAccountStats
    {
        public TimeSpan WorkTimeToday { get; set; }
        public TimeSpan PlannedWorkTimeToday { get; set; }
        public TimeSpan Balance { get; set; }
    }
}
