using System;
using System.Windows.Input;
using System.Windows.Threading;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Raises IsIdle once when no mouse or keyboard input arrives within AutoLogOffSecs; Reset
    /// arms it again.
    /// </summary>
    public class IdleMonitor : IDisposable
    {
        public event EventHandler IsIdle;
        private DispatcherTimer _activityTimer;

        public IdleMonitor()
        {
            _activityTimer = new DispatcherTimer();
            _activityTimer.Tick += OnInactivity;
        }

        public void Reset()
        {
            // Removed before it is added, so one handler stays across resets for Dispose to remove.
            InputManager.Current.PreProcessInput -= OnActivity;
            InputManager.Current.PreProcessInput += OnActivity;
            // OnInactivity unhooks Tick, so it is hooked again here (once).
            _activityTimer.Tick -= OnInactivity;
            _activityTimer.Tick += OnInactivity;
            _activityTimer.Stop();
            // Read on every Reset, so a changed log-off setting takes effect at the next reset.
            _activityTimer.Interval = TimeSpan.FromSeconds(Repository.Instance.SecuritySettings.AutoLogOffSecs);
            _activityTimer.Start();
        }

        private void OnInactivity(object sender, EventArgs e)
        {
            _activityTimer.Stop();
            // Reset hooks Tick again.
            _activityTimer.Tick -= OnInactivity;
            IsIdle?.Invoke(this, new EventArgs());
        }

        private void OnActivity(object sender, PreProcessInputEventArgs e)
        {
            switch (e.StagingItem.Input)
            {
                case MouseButtonEventArgs _:
                case MouseWheelEventArgs _:
                // Only true mouse moves count; other mouse events sharing MouseEventArgs are
                // ignored.
                case MouseEventArgs me when me.RoutedEvent.Name.Equals(Mouse.MouseMoveEvent.Name):
                case KeyEventArgs _:
                    // Input after the timer has fired or stopped must not restart it.
                    if (_activityTimer.IsEnabled)
                    {
                        _activityTimer.Stop();
                        _activityTimer.Start();
                    }
                    break;
                default:
                    break;
            }
        }

        public void Dispose()
        {
            InputManager.Current.PreProcessInput -= OnActivity;
            _activityTimer.Stop();
            _activityTimer.Tick -= OnInactivity;
            _activityTimer = null;
        }
    }
}
