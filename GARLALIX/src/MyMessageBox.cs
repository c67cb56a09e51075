/*
 * A code-built replacement for MessageBox. Every Show overload ends in ShowBox, which moves to the
 * UI dispatcher when needed, maps either a standard MessageBoxImage or a MyMessageBoxImage to an
 * icon, builds the window, shows it modally and returns the clicked result. Compose lays out the
 * text, icon and buttons and is internal so other windows can reuse it. Closing the window without
 * clicking a button returns the fallback result set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARLALIX
{
    public enum MyMessageBoxImage
    {
        Error,
        Exclamation,
        Information,
        Logo
    }

    public class MyMessageBox : Window
    {
        /// <summary>
        /// Starts as the fallback and is overwritten by a button click.
        /// </summary>
        private MessageBoxResult result;

        private MyMessageBox(string text, string caption, MessageBoxButton button, ImageSource icon, MessageBoxResult defaultResult)
        {
            Title = caption;
            // The fallback is OK for OK, No for YesNo and Cancel for the rest; for example,
            // closing a YesNo box from the title bar answers No. The same value chooses the Esc
            // button below.
            result = button == MessageBoxButton.OK ? MessageBoxResult.OK : button == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            List<MessageBoxResult> choices = new List<MessageBoxResult>();
            if (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel)
            {
                choices.Add(MessageBoxResult.OK);
            }
            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                choices.Add(MessageBoxResult.Yes);
                choices.Add(MessageBoxResult.No);
            }
            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            {
                choices.Add(MessageBoxResult.Cancel);
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (MessageBoxResult choice in choices)
            {
                Button btn = new Button
                {
                    Content = choice.ToString(),
                    MinWidth = 80,
                    Margin = new Thickness(6, 0, 0, 0),
                    IsDefault = defaultResult == MessageBoxResult.None ? choice == choices[0] : choice == defaultResult,
                    IsCancel = choice == result
                };
                btn.Click += (s, e) =>
                {
                    // Since C# 5 each foreach pass has its own copy of choice, so each button
                    // reports its own result.
                    result = choice;
                    Close();
                };
                buttons.Children.Add(btn);
            }
            Compose(this, text, icon, buttons);
        }

        internal static void Compose(Window window, string text, ImageSource icon, UIElement buttons)
        {
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            // Combined with SizeToContent and the wrapping TextBlock, long text wraps at 640
            // pixels instead of widening the box.
            window.MaxWidth = 640;
            DockPanel panel = new DockPanel { Margin = new Thickness(16) };
            // Docked items are added first, and the text, added last, fills the remaining space as
            // the DockPanel's last child.
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            if (icon != null)
            {
                System.Windows.Controls.Image image = new System.Windows.Controls.Image { Source = icon, Width = 32, Height = 32, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 12, 0) };
                DockPanel.SetDock(image, Dock.Left);
                panel.Children.Add(image);
            }
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16), FontSize = 14 });
            window.Content = panel;
            // The box centres on the main window only if that window exists, is visible and is not
            // the box itself; otherwise it centres on the screen.
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        internal static ImageSource SystemIcon(Icon icon)
        {
            // Converts the GDI icon's handle into a WPF image at its native size.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private static ImageSource IconFor(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return SystemIcon(SystemIcons.Error);
                // In WPF, Exclamation has the same value as Warning, so IconFor(Exclamation) lands
                // in this case.
                case MessageBoxImage.Warning:
                    return SystemIcon(SystemIcons.Warning);
                case MessageBoxImage.Information:
                    return SystemIcon(SystemIcons.Information);
                case MessageBoxImage.Question:
                    return SystemIcon(SystemIcons.Question);
                // None and any other value give no icon.
                default:
                    return null;
            }
        }

        private static ImageSource IconFor(MyMessageBoxImage image)
        {
            switch (image)
            {
                case MyMessageBoxImage.Error:
                    return IconFor(MessageBoxImage.Error);
                case MyMessageBoxImage.Exclamation:
                    return IconFor(MessageBoxImage.Exclamation);
                case MyMessageBoxImage.Information:
                    return IconFor(MessageBoxImage.Information);
                // Logo, and any value not listed, shows the splash image from the application's
                // resources.
                default:
                    return new BitmapImage(new Uri("pack://application:,,,/TT;component/Images/PnTSplash.png"));
            }
        }

        public static MessageBoxResult Show(string text)
        {
            return Show(text, string.Empty);
        }

        public static MessageBoxResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            return ShowBox(text, caption, button, null, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return ShowBox(text, caption, button, image, defaultResult);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MyMessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return ShowBox(text, caption, button, image, defaultResult);
        }

        private static MessageBoxResult ShowBox(string text, string caption, MessageBoxButton button, object image, MessageBoxResult defaultResult)
        {
            // Invoke blocks the calling thread until the box closes on the UI thread, then returns
            // its result.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                return Application.Current.Dispatcher.Invoke(() => ShowBox(text, caption, button, image, defaultResult));
            }
            // The image is boxed, so the enum type picks the overload; the null passed by the
            // shorter overloads gives no icon.
            ImageSource icon = image is MyMessageBoxImage own ? IconFor(own) : image is MessageBoxImage std ? IconFor(std) : null;
            MyMessageBox box = new MyMessageBox(text, caption, button, icon, defaultResult);
            box.ShowDialog();
            return box.result;
        }
    }
}
