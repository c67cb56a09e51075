using System.Collections.Generic;
using System.Windows;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    /// <summary>
    /// Lists the auto-reports held back while paired probes have not yet connected. Closed by
    /// the program once they all have; Report Now resumes auto-reporting at once.
    /// </summary>
    public partial class MissedReportsWnd : DialogWindowBase
    {
        public MissedReportsWnd(IEnumerable<PeriodicReport> reports)
        {
            InitializeComponent();
            lstReports.ItemsSource = reports;
        }

        private void btnReportNow_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.AutoReportSuspended = false;
            App.Logger.Log(LogLevel.Trace, "Auto-Report resumed by " + Repository.Instance.LoggedInUser?.Name + " before all paired units connected.");
            Close();
        }

        private void btnWait_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
