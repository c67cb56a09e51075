using System.Collections.Generic;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Lists the auto-reports held back while paired probes have not yet connected. Closed by
    /// the program once they all have.
    /// </summary>
    public partial class MissedReportsWnd : DialogWindowBase
    {
        public MissedReportsWnd(IEnumerable<PeriodicReport> reports)
        {
            InitializeComponent();
            lstReports.ItemsSource = reports;
        }

        private void btnWait_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
