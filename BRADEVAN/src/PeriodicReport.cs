using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRADEVAN
{
    /// <summary>
    /// An automatic report (row of PeriodicReports): the target templates are generated daily,
    /// weekly or monthly at ReportHour:ReportMin (12-hour clock), then emailed and/or saved.
    /// LastReportDate is the scheduled time of the last report done; NextTargetDate the next
    /// scheduled time after now.
    /// </summary>
    public class PeriodicReport : INotifyPropertyChanged
    {
        public PeriodicReport(bool enabled, short[] targetTemplates, byte reportInterval, bool currentData, byte reportHour, byte reportMin, bool amReport,
            byte dailyStartHour, byte dailyStartMin, bool dailyStartAM, byte dailyEndHour, byte dailyEndMin, bool dailyEndAM, byte weekIndex, byte weekday,
            byte dayType, bool includeSupervisorData, bool includeEmptyReport, bool reminderEnabled, short reminderInterval, bool emailReport,
            string emailToAddress, bool saveReport, string localSavePath, string cloudSavePath, bool saveToCloud, string iconBytes3, string iconBytes4,
            DateTime lastReportDate)
        {
            Enabled = enabled;
            TargetTemplates = targetTemplates;
            ReportInterval = (ReportInterval)reportInterval;
            CurrentData = currentData;
            ReportHour = reportHour;
            ReportMin = reportMin;
            AMReport = amReport;
            DailyStartHour = dailyStartHour;
            DailyStartMin = dailyStartMin;
            DailyStartAM = dailyStartAM;
            DailyEndHour = dailyEndHour;
            DailyEndMin = dailyEndMin;
            DailyEndAM = dailyEndAM;
            WeekIndex = weekIndex;
            Weekday = weekday;
            DayType = dayType;
            IncludeSupervisorData = includeSupervisorData;
            IncludeEmptyReport = includeEmptyReport;
            ReminderEnabled = reminderEnabled;
            ReminderInterval = reminderInterval;
            EmailReport = emailReport;
            EmailToAddress = emailToAddress;
            SaveReport = saveReport;
            LocalSavePath = localSavePath;
            CloudSavePath = cloudSavePath;
            SaveToCloud = saveToCloud;
            IconBytes3 = iconBytes3;
            IconBytes4 = iconBytes4;
            LastReportDate = lastReportDate;
            ReportIntervalStr = BuildReportIntervalString();
            ReminderAlarmStr = BuildReminderAlarmString();
            SaveToStr = BuildSaveToString();
            AddressBindStr = BuildAddressBindString();
            SetNextTargetDates();
        }

        /// <summary>
        /// A new report with the stored defaults (daily at 5:00 AM over the whole day). Its
        /// display strings stay empty until it is set up, and its dates until ResetReportDates.
        /// </summary>
        public PeriodicReport()
        {
            TargetTemplates = new short[0];
            ReportHour = 5;
            AMReport = true;
            DailyStartHour = 12;
            DailyStartAM = true;
            DailyEndHour = 11;
            DailyEndMin = 59;
            WeekIndex = (byte)MonthWeekIndex.Last;
            Weekday = 5;
            DayType = 5;
            ReminderInterval = 60;
            LastReportDate = new DateTime(2099, 1, 1);
        }

        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnPropertyChanged("Enabled"); }
        }

        private short[] targetTemplates;
        /// <summary>SmallIDs of the report templates generated.</summary>
        public short[] TargetTemplates
        {
            get { return targetTemplates; }
            set { targetTemplates = value; OnPropertyChanged("TargetTemplates"); OnPropertyChanged("TargetTemplatesStr"); }
        }

        public ReportInterval ReportInterval { get; set; }
        /// <summary>Report the current day/week/month instead of the previous one.</summary>
        public bool CurrentData { get; set; }
        public byte ReportHour { get; set; }
        public byte ReportMin { get; set; }
        public bool AMReport { get; set; }
        public byte DailyStartHour { get; set; }
        public byte DailyStartMin { get; set; }
        public bool DailyStartAM { get; set; }
        public byte DailyEndHour { get; set; }
        public byte DailyEndMin { get; set; }
        public bool DailyEndAM { get; set; }
        /// <summary>Monthly: MonthWeekIndex of the DayType in the month.</summary>
        public byte WeekIndex { get; set; }
        /// <summary>Weekly: DayOfWeek of the report.</summary>
        public byte Weekday { get; set; }
        /// <summary>Monthly: 0-6 a DayOfWeek, 7 a calendar day, 8 a weekday (Monday to Friday).</summary>
        public byte DayType { get; set; }
        public bool IncludeSupervisorData { get; set; }
        public bool IncludeEmptyReport { get; set; }
        public bool ReminderEnabled { get; set; }
        /// <summary>Minutes before the report time at which the reminder alarm goes off.</summary>
        public short ReminderInterval { get; set; }
        public bool EmailReport { get; set; }
        public string EmailToAddress { get; set; }
        public bool SaveReport { get; set; }
        public string LocalSavePath { get; set; }
        public string CloudSavePath { get; set; }
        public bool SaveToCloud { get; set; }
        /// <summary>Cloud save user name.</summary>
        public string IconBytes3 { get; set; }
        /// <summary>Cloud save password.</summary>
        public string IconBytes4 { get; set; }
        public DateTime LastReportDate { get; set; }
        public DateTime NextTargetDate { get; set; }
        /// <summary>Schedule edited and not saved; reports wait until it is.</summary>
        public bool IntervalSettingsDirty { get; set; }

        private string reportIntervalStr;
        public string ReportIntervalStr
        {
            get { return reportIntervalStr; }
            set { reportIntervalStr = value; OnPropertyChanged("ReportIntervalStr"); }
        }

        private string reminderAlarmStr;
        public string ReminderAlarmStr
        {
            get { return reminderAlarmStr; }
            set { reminderAlarmStr = value; OnPropertyChanged("ReminderAlarmStr"); }
        }

        private string saveToStr;
        public string SaveToStr
        {
            get { return saveToStr; }
            set { saveToStr = value; OnPropertyChanged("SaveToStr"); }
        }

        private string addressBindStr;
        public string AddressBindStr
        {
            get { return addressBindStr; }
            set { addressBindStr = value; OnPropertyChanged("AddressBindStr"); }
        }

        /// <summary>Names of the target templates, in template order.</summary>
        public string TargetTemplatesStr
        {
            get
            {
                if (TargetTemplates == null)
                    return null;
                IEnumerable<ReportTemplate> templates = Repository.Instance.Configuration.IsSubway ? Repository.Instance.SubwayReportTemplates : Repository.Instance.ReportTemplates;
                return string.Join(", ", templates.Where(t => TargetTemplates.Contains(t.SmallID)).Select(t => t.Name));
            }
        }

        public string BuildReportIntervalString()
        {
            string at = " at " + DateTimeFiscalExtensions.TimeStr(ReportHour, ReportMin, AMReport);
            switch (ReportInterval)
            {
                case ReportInterval.Weekly:
                    return "Weekly on " + DayTypeName(Weekday) + at + (CurrentData ? " (current week)" : " (previous week)");
                case ReportInterval.Monthly:
                    return "Monthly on the " + (MonthWeekIndex)WeekIndex + " " + DayTypeName(DayType) + at + (CurrentData ? " (current month)" : " (previous month)");
                default:
                    return "Daily" + at + " (" + DateTimeFiscalExtensions.TimeStr(DailyStartHour, DailyStartMin, DailyStartAM) + " – "
                        + DateTimeFiscalExtensions.TimeStr(DailyEndHour, DailyEndMin, DailyEndAM) + (CurrentData ? ", same day)" : ", previous day)");
            }
        }

        public string BuildReminderAlarmString()
        {
            return ReminderEnabled ? ReminderInterval + " min before" : "None";
        }

        public string BuildSaveToString()
        {
            return SaveReport ? (SaveToCloud ? CloudSavePath : LocalSavePath) ?? "" : "";
        }

        public string BuildAddressBindString()
        {
            return EmailReport ? EmailToAddress ?? "" : "";
        }

        /// <summary>NextTargetDate becomes the first scheduled time after now.</summary>
        public void SetNextTargetDates()
        {
            NextTargetDate = NextScheduled((byte)ReportInterval, Weekday, WeekIndex, DayType, ReportHour, ReportMin, AMReport, DateTime.Now);
        }

        /// <summary>
        /// The period scheduled before NextTargetDate is not reported: every run moves
        /// NextTargetDate after now, reported or not, and a start sets it so too.
        /// </summary>
        public bool PreviousPeriodUnreported
        {
            get
            {
                return LastReportDate < NextTargetDate
                    && LastReportDate < PreviousScheduled((byte)ReportInterval, WeekIndex, DayType, ReportHour, ReportMin, AMReport, NextTargetDate);
            }
        }

        /// <summary>
        /// Starts the schedule afresh: LastReportDate becomes the last scheduled time up to now,
        /// so no past report is made up, and NextTargetDate the one after.
        /// </summary>
        public void ResetReportDates()
        {
            SetNextTargetDates();
            LastReportDate = PreviousScheduled((byte)ReportInterval, WeekIndex, DayType, ReportHour, ReportMin, AMReport, NextTargetDate);
            IntervalSettingsDirty = false;
        }

        /// <summary>The scheduled report time in the month before the month of targetDate.</summary>
        public DateTime GetPreviousMonthReportDate(DateTime targetDate)
        {
            return MonthScheduled(new DateTime(targetDate.Year, targetDate.Month, 1).AddMonths(-1), WeekIndex, DayType, ReportHour, ReportMin, AMReport);
        }

        private static string DayTypeName(byte dayType)
        {
            return dayType <= 6 ? ((DayOfWeek)dayType).ToString() : dayType == 8 ? "weekday" : "calendar day";
        }

        internal static DateTime NextScheduled(byte interval, byte weekday, byte weekIndex, byte dayType, byte hour, byte min, bool am, DateTime after)
        {
            DateTime next;
            switch ((ReportInterval)interval)
            {
                case ReportInterval.Weekly:
                    next = after.Date.AddDays((weekday % 7 - (int)after.DayOfWeek + 7) % 7).AtTime(hour, min, am);
                    return next > after ? next : next.AddDays(7);
                case ReportInterval.Monthly:
                    DateTime month = new DateTime(after.Year, after.Month, 1);
                    next = MonthScheduled(month, weekIndex, dayType, hour, min, am);
                    return next > after ? next : MonthScheduled(month.AddMonths(1), weekIndex, dayType, hour, min, am);
                default:
                    next = after.Date.AtTime(hour, min, am);
                    return next > after ? next : next.AddDays(1);
            }
        }

        internal static DateTime PreviousScheduled(byte interval, byte weekIndex, byte dayType, byte hour, byte min, bool am, DateTime next)
        {
            switch ((ReportInterval)interval)
            {
                case ReportInterval.Weekly:
                    return next.AddDays(-7);
                case ReportInterval.Monthly:
                    return MonthScheduled(new DateTime(next.Year, next.Month, 1).AddMonths(-1), weekIndex, dayType, hour, min, am);
                default:
                    return next.AddDays(-1);
            }
        }

        /// <summary>
        /// The report day of the month starting at firstOfMonth: the WeekIndex-th DayType (for a
        /// weekday, the WeekIndex-th weekday on; for a calendar day, day WeekIndex + 1), or with
        /// MonthWeekIndex.Last the last such day.
        /// </summary>
        internal static DateTime MonthScheduled(DateTime firstOfMonth, byte weekIndex, byte dayType, byte hour, byte min, bool am)
        {
            DateTime day;
            if (weekIndex != (byte)MonthWeekIndex.Last)
            {
                day = firstOfMonth;
                if (dayType <= (byte)DayOfWeek.Saturday)
                {
                    while (day.DayOfWeek != (DayOfWeek)dayType)
                        day = day.AddDays(1);
                    day = day.AddDays(7 * weekIndex);
                }
                else if (dayType == 8)
                {
                    day = SkipWeekend(day, 1).AddDays(weekIndex);
                    day = SkipWeekend(day, 1);
                }
                else
                    day = day.AddDays(weekIndex);
            }
            else
            {
                day = firstOfMonth.AddMonths(1).AddDays(-1);
                if (dayType <= (byte)DayOfWeek.Saturday)
                {
                    while (day.DayOfWeek != (DayOfWeek)dayType)
                        day = day.AddDays(-1);
                }
                else if (dayType == 8)
                    day = SkipWeekend(day, -1);
            }
            return day.AtTime(hour, min, am);
        }

        private static DateTime SkipWeekend(DateTime day, int step)
        {
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                day = day.AddDays(step);
            return day;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
