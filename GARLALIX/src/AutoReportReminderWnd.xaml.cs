/*
 * OK either shows a message in txtError and leaves the report alone, or writes both settings and
 * closes the dialog with a true result.
 */
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Turns the probes' reminder before a periodic report on or off and sets how many minutes
    /// ahead it sounds.
    /// </summary>
    public partial class AutoReportReminderWnd : DialogWindowBase
    {
        private readonly PeriodicReport report;

        public AutoReportReminderWnd(PeriodicReport report)
        {
            InitializeComponent();
            this.report = report;
            chkEnable.IsChecked = report.ReminderEnabled;
            txtMinutes.Text = report.ReminderInterval.ToString();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool enabled = chkEnable.IsChecked == true;
            // The text must parse as a short even when the reminder is off, but the 1–1440 range
            // applies only when it is on. So off with 0 is accepted, and "abc" never is.
            if (!short.TryParse(txtMinutes.Text, out short minutes) || (enabled && (minutes < 1 || minutes > 1440)))
            {
                txtError.Text = "Enter a number of minutes from 1 to 1440.";
                return;
            }
            report.ReminderEnabled = enabled;
            report.ReminderInterval = minutes;
            report.ReminderAlarmStr = report.BuildReminderAlarmString();
            DialogResult = true;
        }
    }
}
