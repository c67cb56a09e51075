/*
 * Attached properties that make a PasswordBox's password bindable. BoundPassword carries the text
 * that bindings see, BindPassword turns syncing on and off, and the private UpdatingPassword marks
 * a change that came from the box. When the user types, PasswordChanged leads to
 * HandlePasswordChanged, which sets the flag and writes BoundPassword, and the change callback
 * sees the flag and skips. When a binding sets BoundPassword, the callback writes Password with
 * the handler detached, so nothing echoes back.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLALIX
{
    /// <summary>
    /// Makes a PasswordBox's password bindable: BoundPassword follows the box both ways once
    /// BindPassword is set.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// The metadata does not set BindsTwoWayByDefault, so a binding needs Mode=TwoWay for typed
        /// text to reach its source.
        /// </summary>
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
            new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant),
            new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PasswordBox box && GetBindPassword(box) && !(bool)box.GetValue(UpdatingPassword))
            {
                // Setting Password raises PasswordChanged, so the handler is detached during the
                // write to keep the value from being written back.
                box.PasswordChanged -= HandlePasswordChanged;
                box.Password = (string)e.NewValue ?? string.Empty;
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void OnBindPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PasswordBox box)
            {
                // Detaching first means that setting true twice still attaches the handler only
                // once, and setting false leaves it detached.
                box.PasswordChanged -= HandlePasswordChanged;
                if ((bool)e.NewValue)
                {
                    // Copies the value already bound into the box as soon as syncing starts.
                    box.Password = GetBoundPassword(box) ?? string.Empty;
                    box.PasswordChanged += HandlePasswordChanged;
                }
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            // The flag must surround the write, because the change callback runs synchronously
            // inside SetBoundPassword.
            box.SetValue(UpdatingPassword, true);
            SetBoundPassword(box, box.Password);
            box.SetValue(UpdatingPassword, false);
        }

        public static string GetBoundPassword(DependencyObject d) { return (string)d.GetValue(BoundPassword); }
        public static void SetBoundPassword(DependencyObject d, string value) { d.SetValue(BoundPassword, value); }
        public static bool GetBindPassword(DependencyObject d) { return (bool)d.GetValue(BindPassword); }
        public static void SetBindPassword(DependencyObject d, bool value) { d.SetValue(BindPassword, value); }
    }
}
