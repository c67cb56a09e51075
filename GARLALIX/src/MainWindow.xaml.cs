/*
 * The main window hosts a page frame, shows the logged-in user and starts the report timer, the
 * import timer and Bluetooth. In kiosk mode it runs borderless, maximised and topmost. It follows
 * Repository PropertyChanged for CurrentPage and LoggedInUser and handles both on the UI thread
 * through Dispatcher.Invoke. Each login, when security settings ask for auto log-off, gets a new
 * IdleMonitor, which is disposed at log-out, on a user change and on closing. The static IsBusy
 * and BusyText properties raise StaticPropertyChanged with a null sender so that XAML bindings to
 * them refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    public partial class MainWindow : Window
    {
        private static bool isBusy;
        private static string busyText;
        private IdleMonitor idleMonitor;

        /// <summary>
        /// WPF watches for a static event with this name so that bindings to the static properties
        /// above update.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static bool IsVELTADORAdmin { get; set; }

        public static bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public static string BusyText
        {
            get { return busyText; }
            set
            {
                busyText = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(BusyText)));
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            if (MyApp.IsKioskMode())
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Maximized;
                Topmost = true;
            }
            // Subscribed before CurrentPage is set below, because that assignment triggers
            // navigation only through this handler.
            Repository.Instance.PropertyChanged += Repository_PropertyChanged;
            if (Repository.Instance.CurrentPage == null)
            {
                // Setting the page raises PropertyChanged, and the handler navigates. A page that
                // is already set raises no change, so the else branch navigates directly.
                Repository.Instance.CurrentPage = Repository.Instance.GlobalSettings.IsPrepPal ? @"PrepPal\PrintMode.xaml" : "Temps.xaml";
            }
            else
            {
                NavigateToCurrentPage();
            }
            ShowLoggedInUser();
            StartReportTimer();
            StartImportTimer();
            StartBluetooth();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The splash is closed only after the window has rendered its content, taking 300 ms
            // to close.
            MyApp.splash.Close(TimeSpan.FromMilliseconds(300));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Repository.Instance outlives the window, so the handler is removed here.
            Repository.Instance.PropertyChanged -= Repository_PropertyChanged;
            StopIdleMonitor();
            App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Application closed.");
        }

        private void Repository_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Repository.CurrentPage))
            {
                // PropertyChanged may be raised off the UI thread; Invoke runs the navigation on
                // the window's dispatcher and waits for it.
                Dispatcher.Invoke(NavigateToCurrentPage);
            }
            else if (e.PropertyName == nameof(Repository.LoggedInUser))
            {
                Dispatcher.Invoke(ShowLoggedInUser);
            }
        }

        private void NavigateToCurrentPage()
        {
            // Backslashes become forward slashes for the pack URI; for example,
            // @"PrepPal\PrintMode.xaml" becomes "TT;component/PrepPal/PrintMode.xaml".
            PageFrame.Navigate(new Uri("TT;component/" + Repository.Instance.CurrentPage.Replace('\\', '/'), UriKind.Relative));
        }

        private void ShowLoggedInUser()
        {
            User user = Repository.Instance.LoggedInUser;
            txtUser.Text = user?.Name;
            btnLogin2.Visibility = user == null ? Visibility.Visible : Visibility.Collapsed;
            btnLogOut.Visibility = user == null ? Visibility.Collapsed : Visibility.Visible;
            // Any earlier monitor is stopped first, so a change of user never leaves two monitors
            // running.
            StopIdleMonitor();
            if (user != null && Repository.Instance.SecuritySettings.AutoLogOff)
            {
                idleMonitor = new IdleMonitor();
                idleMonitor.IsIdle += IdleMonitor_IsIdle;
                idleMonitor.Reset();
            }
        }

        private void StopIdleMonitor()
        {
            if (idleMonitor != null)
            {
                idleMonitor.IsIdle -= IdleMonitor_IsIdle;
                idleMonitor.Dispose();
                idleMonitor = null;
            }
        }

        public void btnLogin2_Click(object sender, RoutedEventArgs e)
        {
            Login2 login = new Login2 { Owner = this };
            login.ShowDialog();
            // Cleared after the dialog closes, however the login ended.
            Repository.Instance.IsLoggingInOut = false;
        }

        private void btnPage_Click(object sender, RoutedEventArgs e)
        {
            Repository.Instance.CurrentPage = (string)((FrameworkElement)sender).Tag;
        }

        private void btnHq_Click(object sender, RoutedEventArgs e)
        {
            new HqWnd { Owner = this }.ShowDialog();
        }

        private void btnLogOut_Click(object sender, RoutedEventArgs e)
        {
            LogOut();
        }

        private void IdleMonitor_IsIdle(object sender, EventArgs e)
        {
            // Does nothing if the user has already logged out.
            if (Repository.Instance.LoggedInUser != null)
            {
                App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  " + Repository.Instance.LoggedInUser.Name + " logged out after an idle period.");
                LogOut();
            }
        }

        public void LogOut()
        {
            // The flag is held while LoggedInUser changes; the null assignment reaches
            // ShowLoggedInUser through Repository_PropertyChanged.
            Repository.Instance.IsLoggingInOut = true;
            Repository.Instance.LoggedInUser = null;
            Repository.Instance.IsLoggingInOut = false;
        }
    }
}
