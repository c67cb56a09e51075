/*
 * Copies a periodic report one value at a time into a flat, serializable record. Enums pass
 * through byte casts, and the template IDs and icon data pass through the database's
 * SerializeIDArray and GetBytes. ResetReportDates reuses PeriodicReport's static schedule helpers
 * on the stored values, so the record can be re-dated without the report it came from.
 */
using System;

namespace BRADEVAN
{
    /// <summary>
    /// Storable form of a PeriodicReport: one property per PeriodicReports column, enums as
    /// bytes, template IDs and the cloud credentials as byte arrays.
    /// </summary>
    [Serializable]
    public class DBReadyPeriodicReport
    {
        public bool Enabled { get; set; }
        public byte[] TargetTemplates { get; set; }
        public byte ReportInterval { get; set; }
        public bool CurrentData { get; set; }
        /// <summary>
        /// The report time is kept as an hour, a minute and an AM flag, and the daily start and end
        /// times below follow the same form.
        /// </summary>
        public byte ReportHour { get; set; }
        public byte ReportMin { get; set; }
        public bool AMReport { get; set; }
        public byte DailyStartHour { get; set; }
        public byte DailyStartMin { get; set; }
        public bool DailyStartAM { get; set; }
        public byte DailyEndHour { get; set; }
        public byte DailyEndMin { get; set; }
        public bool DailyEndAM { get; set; }
        public byte Weekday { get; set; }
        public byte WeekIndex { get; set; }
        public byte DayType { get; set; }
        public bool IncludeSupervisorData { get; set; }
        public bool IncludeEmptyReport { get; set; }
        public bool ReminderEnabled { get; set; }
        public short ReminderInterval { get; set; }
        public bool EmailReport { get; set; }
        public string EmailToAddress { get; set; }
        public bool SaveReport { get; set; }
        public string LocalSavePath { get; set; }
        public string CloudSavePath { get; set; }
        public bool SaveToCloud { get; set; }
        public byte[] IconBytes3 { get; set; }
        public byte[] IconBytes4 { get; set; }
        /// <summary>
        /// Copied as is; ResetReportDates can replace it from the schedule values.
        /// </summary>
        public DateTime LastReportDate { get; set; }

        public DBReadyPeriodicReport(PeriodicReport report)
        {
            Enabled = report.Enabled;
            // Template IDs are packed into bytes by the database's SerializeIDArray, the same
            // packing the dynamic tilt group uses for its item IDs.
            TargetTemplates = Repository.Instance.TTDatabase.SerializeIDArray(report.TargetTemplates);
            ReportInterval = (byte)report.ReportInterval;
            CurrentData = report.CurrentData;
            ReportHour = report.ReportHour;
            ReportMin = report.ReportMin;
            AMReport = report.AMReport;
            DailyStartHour = report.DailyStartHour;
            DailyStartMin = report.DailyStartMin;
            DailyStartAM = report.DailyStartAM;
            DailyEndHour = report.DailyEndHour;
            DailyEndMin = report.DailyEndMin;
            DailyEndAM = report.DailyEndAM;
            Weekday = report.Weekday;
            WeekIndex = report.WeekIndex;
            DayType = report.DayType;
            IncludeSupervisorData = report.IncludeSupervisorData;
            IncludeEmptyReport = report.IncludeEmptyReport;
            ReminderEnabled = report.ReminderEnabled;
            ReminderInterval = report.ReminderInterval;
            EmailReport = report.EmailReport;
            EmailToAddress = report.EmailToAddress;
            SaveReport = report.SaveReport;
            LocalSavePath = report.LocalSavePath;
            CloudSavePath = report.CloudSavePath;
            SaveToCloud = report.SaveToCloud;
            IconBytes3 = Repository.Instance.TTDatabase.GetBytes(report.IconBytes3);
            IconBytes4 = Repository.Instance.TTDatabase.GetBytes(report.IconBytes4);
            LastReportDate = report.LastReportDate;
        }

        /// <summary>
        /// Leaves the arrays and strings null, the numbers 0, the flags false and LastReportDate at
        /// DateTime.MinValue.
        /// </summary>
        public DBReadyPeriodicReport()
        {
        }

        /// <summary>Same as PeriodicReport.ResetReportDates: LastReportDate becomes the last scheduled time up to now.</summary>
        public void ResetReportDates()
        {
            // Works in two steps from a single reading of DateTime.Now: NextScheduled finds the
            // coming slot from the stored interval, day and time values, and PreviousScheduled
            // steps back from that slot. Weekday is used only in the forward step.
            DateTime next = PeriodicReport.NextScheduled(ReportInterval, Weekday, WeekIndex, DayType, ReportHour, ReportMin, AMReport, DateTime.Now);
            LastReportDate = PeriodicReport.PreviousScheduled(ReportInterval, WeekIndex, DayType, ReportHour, ReportMin, AMReport, next);
        }
    }
}
