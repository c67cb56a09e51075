/*
 * Shows the wait cursor until the dispatcher next goes idle. The first SetBusyState call sets
 * Mouse.OverrideCursor and starts a zero-interval timer at ApplicationIdle priority, whose tick
 * stops the timer and restores the cursor. isBusy makes repeated calls before that tick do
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GARLALIX
{
    public static class UiServices
    {
        private static bool isBusy;

        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool busy)
        {
            if (busy == isBusy)
            {
                return;
            }
            isBusy = busy;
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;
            if (busy)
            {
                new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, BusyTimer_Tick, Application.Current.Dispatcher);
            }
        }

        private static void BusyTimer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            SetBusyState(false);
        }
    }
}
