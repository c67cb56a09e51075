/*
 * Attached property that, when set on a Frame, hides its navigation bar and removes the back entry
 * after each navigation, so the user cannot step back through earlier pages.
 */
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;

namespace GARLALIX
{
    public static class DisableNavigationBehavior
    {
        public static bool GetDisable(DependencyObject o)
        {
            return (bool)o.GetValue(DisableProperty);
        }

        public static void SetDisable(DependencyObject o, bool value)
        {
            o.SetValue(DisableProperty, value);
        }

        public static readonly DependencyProperty DisableProperty = DependencyProperty.RegisterAttached("Disable", typeof(bool), typeof(DisableNavigationBehavior), new PropertyMetadata(false, DisableChanged));

        /// <summary>
        /// Runs on any value change, false included; the target must be a Frame or the cast throws.
        /// </summary>
        public static void DisableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Frame AssociatedObject = (Frame)sender;
            AssociatedObject.Navigated += new NavigatedEventHandler(DontNavigate);
            AssociatedObject.NavigationUIVisibility = NavigationUIVisibility.Hidden;
        }

        /// <summary>
        /// Drops the most recent back entry, the page the frame just left.
        /// </summary>
        public static void DontNavigate(object sender, NavigationEventArgs e)
        {
            var frame = (Frame)sender;
            frame.NavigationService.RemoveBackEntry();
        }
    }
}
