/*
 * The constructor loads the report's settings into the combo boxes. The interval handler rebuilds
 * the day list and shows only the controls that interval uses. OK checks the daily window before
 * copying every value back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Edits when a periodic report is made: daily (over a time window of the day), weekly on a
    /// weekday or monthly on the n-th (or last) day of a kind. OK writes into the report and
    /// marks its interval settings dirty, so its dates are reset on save.
    /// </summary>
    public partial class AutoReportIntervalWnd : DialogWindowBase
    {
        private readonly PeriodicReport report;

        public AutoReportIntervalWnd(PeriodicReport report)
        {
            InitializeComponent();
            this.report = report;
            cboInterval.ItemsSource = new[] { ReportInterval.Daily, ReportInterval.Weekly, ReportInterval.Monthly };
            cboWeekIndex.ItemsSource = Enum.GetValues(typeof(MonthWeekIndex));
            TimeWindow.FillTime(cboHour, cboMin, cboAM, report.ReportHour, report.ReportMin, report.AMReport);
            TimeWindow.FillTime(cboStartHour, cboStartMin, cboStartAM, report.DailyStartHour, report.DailyStartMin, report.DailyStartAM);
            TimeWindow.FillTime(cboEndHour, cboEndMin, cboEndAM, report.DailyEndHour, report.DailyEndMin, report.DailyEndAM);
            // A stored week index beyond Last is shown as Last.
            cboWeekIndex.SelectedIndex = Math.Min(report.WeekIndex, (byte)MonthWeekIndex.Last);
            chkCurrent.IsChecked = report.CurrentData;
            // Any interval other than weekly or monthly is shown as Daily.
            cboInterval.SelectedItem = report.ReportInterval == ReportInterval.Weekly || report.ReportInterval == ReportInterval.Monthly ? report.ReportInterval : ReportInterval.Daily;
            // Weekly shows the stored Weekday modulo 7, so 7 shows as index 0. Otherwise DayType
            // is capped at the last item of the day list.
            cboDayType.SelectedIndex = report.ReportInterval == ReportInterval.Weekly ? report.Weekday % 7 : Math.Min((int)report.DayType, cboDayType.Items.Count - 1);
        }

        /// <summary>
        /// Weekly reports pick a weekday; monthly ones also a weekday (0–6), a calendar day (7) or
        /// a weekday of the week (8).
        /// </summary>
        private void cboInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var interval = (ReportInterval)cboInterval.SelectedItem;
            // DayOfWeek names run from Sunday to Saturday, so indexes 0–6 are weekdays and the two
            // monthly entries take 7 and 8.
            var days = Enum.GetNames(typeof(DayOfWeek)).ToList();
            if (interval == ReportInterval.Monthly)
                days.AddRange(new[] { "Calendar day", "Weekday" });
            int selected = cboDayType.SelectedIndex;
            cboDayType.ItemsSource = days;
            // Keeps the earlier choice where it still fits. Going from monthly index 8 to weekly
            // gives 6, and a box with nothing selected (-1) gives 0.
            cboDayType.SelectedIndex = Math.Max(0, Math.Min(selected, days.Count - 1));
            bool daily = interval == ReportInterval.Daily;
            Visibility range = daily ? Visibility.Visible : Visibility.Collapsed, day = daily ? Visibility.Collapsed : Visibility.Visible;
            foreach (UIElement el in new UIElement[] { lblFrom, cboStartHour, cboStartMin, cboStartAM, lblTo, cboEndHour, cboEndMin, cboEndAM })
                el.Visibility = range;
            lblDay.Visibility = cboDayType.Visibility = day;
            cboWeekIndex.Visibility = interval == ReportInterval.Monthly ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var interval = (ReportInterval)cboInterval.SelectedItem;
            // The hour and minute boxes need a selection; an empty one makes the byte cast throw.
            byte sh = (byte)cboStartHour.SelectedItem, sm = (byte)cboStartMin.SelectedItem, eh = (byte)cboEndHour.SelectedItem, em = (byte)cboEndMin.SelectedItem;
            bool sa = cboStartAM.SelectedIndex == 0, ea = cboEndAM.SelectedIndex == 0;
            // Only daily reports check the window. A start equal to or later than the end is
            // rejected, and nothing is written to the report.
            if (interval == ReportInterval.Daily && TimeWindow.Minutes(sh, sm, sa) >= TimeWindow.Minutes(eh, em, ea))
            {
                txtError.Text = "The data window must end after it starts.";
                return;
            }
            report.ReportInterval = interval;
            report.ReportHour = (byte)cboHour.SelectedItem;
            report.ReportMin = (byte)cboMin.SelectedItem;
            report.AMReport = cboAM.SelectedIndex == 0;
            // The daily window is written for every interval, not only daily ones.
            report.DailyStartHour = sh; report.DailyStartMin = sm; report.DailyStartAM = sa;
            report.DailyEndHour = eh; report.DailyEndMin = em; report.DailyEndAM = ea;
            // Only the chosen interval's day fields are written; the other kind keeps its earlier
            // values.
            if (interval == ReportInterval.Weekly)
                report.Weekday = (byte)cboDayType.SelectedIndex;
            else if (interval == ReportInterval.Monthly)
            {
                report.DayType = (byte)cboDayType.SelectedIndex;
                report.WeekIndex = (byte)cboWeekIndex.SelectedIndex;
            }
            report.CurrentData = chkCurrent.IsChecked == true;
            // Rebuilt last, after every field it can describe has been set.
            report.ReportIntervalStr = report.BuildReportIntervalString();
            report.IntervalSettingsDirty = true;
            DialogResult = true;
        }
    }
}
