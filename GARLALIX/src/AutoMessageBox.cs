/*
 * Shows a non-modal warning window with one OK button, and can be called from any thread.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLALIX
{
    public enum AutoMessageBoxButton
    {
        OK
    }

    public enum AutoMessageBoxImage
    {
        Exclamation
    }

    public class AutoMessageBox : Window
    {
        private AutoMessageBox(string text, string caption, string name, int or_type)
        {
            Title = caption;
            Name = name;
            // Only or_type 0, the default, keeps the box above other windows.
            Topmost = or_type == 0;
            // Because OK is both the default and the cancel button, Enter and Escape both close
            // the box.
            Button ok = new Button { Content = "OK", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true, IsCancel = true };
            ok.Click += (s, e) => Close();
            MyMessageBox.Compose(this, text, MyMessageBox.SystemIcon(System.Drawing.SystemIcons.Warning), ok);
        }

        public static void Show(string text, string caption, AutoMessageBoxButton button, AutoMessageBoxImage image, string name, int or_type = 0)
        {
            // Off the UI thread the call is re-run on the dispatcher, since the window must be
            // created there. Show returns without waiting for the user.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => Show(text, caption, button, image, name, or_type));
                return;
            }
            new AutoMessageBox(text, caption, name, or_type).Show();
        }
    }
}
