/*
 * Makes each schedule view dialog this factory creates a child of the enclosing MainWindow,
 * centered on it, with keyboard focus in its first text box. CreateNew wraps the base dialog,
 * hooks its Initialized and Loaded events and records the owner window. Initialized sets the
 * owner, and Loaded centers the window and starts a one-shot timer whose tick focuses the text
 * box.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;

namespace GARLALIX
{
    public class CustomScheduleViewDialogHostFactory : ScheduleViewDialogHostFactory
	{
        /// <summary>
        /// Set by window_Loaded and read by timer_Tick; a later dialog's Loaded overwrites it.
        /// </summary>
        SchedulerDialog dialog;
        MainWindow parentWindow;

        /// <summary>
        /// The base host must be a RadWindow for the event hooks to attach; parentWindow is read
        /// later by window_Initialized.
        /// </summary>
        protected override IScheduleViewDialogHost CreateNew(ScheduleViewBase scheduleView, DialogType dialogType)
		{
			IScheduleViewDialogHost dlg = base.CreateNew(scheduleView, dialogType);
			FrameworkElement element = dlg as RadWindow;
            element.Loaded += window_Loaded;
            element.Initialized += window_Initialized;

            parentWindow = scheduleView.ParentOfType<MainWindow>();

			return dlg;
		}

        void window_Initialized(object sender, System.EventArgs e)
        {
            Window parent = (sender as SchedulerWindow).Parent as Window;

            parent.Owner = parentWindow;
            parent.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Center window
            Window parent = (sender as SchedulerWindow).ParentOfType<Window>();
			if (parent != null)
            {
                parent.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

			// Set focus to start text box, after it is instantiated.
			System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += timer_Tick;
			// One-shot: the tick runs from the dispatcher after Loaded has returned and stops the
			// timer on its first run.
			timer.Interval = System.TimeSpan.FromMilliseconds(0.1); // As fast as possible
            dialog = ((sender as SchedulerWindow).Content) as SchedulerDialog;
			timer.Start();
		}

        void timer_Tick(object sender, System.EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
            System.Windows.Controls.TextBox textBox = dialog.FindChildByType<System.Windows.Controls.TextBox>();
            if (textBox != null)
            {
                textBox.Focus();
            }
        }
    }
}
