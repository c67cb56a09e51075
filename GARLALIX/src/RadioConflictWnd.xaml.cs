/*
 * A dialog whose title is the repository's Bluetooth error state. It enlarges itself when the
 * global app scale exceeds 1, opens clicked links as processes and closes on cancel. The static
 * Show creates a new instance and passes the application's main window to the base Show.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Media;

namespace GARLALIX
{
    public partial class RadioConflictWnd : DialogWindowBase
    {
        public RadioConflictWnd()
        {
            InitializeComponent();

            // Only a scale above 1.0 changes the layout; for example, 1.5 turns a 300-wide window
            // into 450 while the grid content scales to match.
            if (BRADEVAN.Repository.Instance.GlobalSettings.AppScale > 1.0F)
            {
                ScaleTransform scale = new ScaleTransform(BRADEVAN.Repository.Instance.GlobalSettings.AppScale, BRADEVAN.Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                parentGrid.LayoutTransform = scale;
                Height = Height * BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
                Width = Width * BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
            }

            Title = BRADEVAN.Repository.Instance.BluetoothErrorState;
        }

        public static void Show()
        {
            RadioConflictWnd rcw = new RadioConflictWnd();
            rcw.Show(Application.Current.MainWindow);
        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Any exception from starting the process is only logged at trace level, so the
                // user sees nothing when a link fails.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Exception calling Process.Start for " + e.Uri.AbsoluteUri + " from RadioConflictWnd. " + ex.GetType()?.ToString() + ": " + ex.Message);
            }

            // Marked handled whether or not the launch succeeded.
            e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
