/*
 * Starts the WPF application. If a restart flag is set, it clears the flag and pauses first, then
 * it enforces one running copy per machine through a named global mutex, shows the splash screen,
 * and runs App. The mutex is kept in a static field so it stays held while the process runs.
 * IsKioskMode is a separate check that reads the Window.cfg file under App.CommonDataPath.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GARLALIX
{
    class MyApp
    {
        static Mutex myMutex = null;
        [STAThread]
        private static void Main()
        {
            // Reset Restart
            if (GARLALIX.Properties.Settings.Default.IsRestarting)
            {
                GARLALIX.Properties.Settings.Default.IsRestarting = false;
                // Saving the cleared flag means later launches skip the pause.
                GARLALIX.Properties.Settings.Default.Save();
                // The pause comes before IsFirstInstance, so a previous process that is still
                // exiting has time to release the mutex.
                System.Threading.Thread.Sleep(3000); // sleep for 3 seconds
            }

            // Only Allow First Instance
            if (!IsFirstInstance())
            {
                return;
            }

            // Show Splash Screen
            splash.Show(false, true);

            // Start App
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        ///     Is this app in KIOSK Mode?
        /// </summary>
        public static bool IsKioskMode()
        {
            string path = System.IO.Path.Combine(App.CommonDataPath, "Window.cfg");
            if (System.IO.File.Exists(path))
            {
                try
                {
                    using (System.IO.StreamReader sr = System.IO.File.OpenText(path))
                    {
                        // The first Mode element at any depth counts. For example,
                        // <Window><Mode>KIOSK</Mode></Window> lowercases to "kiosk" and returns
                        // true.
                        System.Xml.Linq.XElement xe = System.Xml.Linq.XElement.Parse(sr.ReadToEnd()).Descendants("Mode").FirstOrDefault();
                        if (xe != null && xe.Value.ToLower() == "kiosk")
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing element, unreadable file or malformed XML all end in false.
                    App.Logger.Log(NLog.LogLevel.Trace, "Error Detecting Kiosk Mode: " + ex.ToString());
                }
            }
            return false;
        }

        /// <summary>
        ///     Determine if there is only one instance of this application
        /// </summary>
        public static bool IsFirstInstance()
        {
            bool isFirst;
            try
            {
                myMutex = new Mutex(true, "Global\\PnT7ApplicationMutex");

                // If this call created the mutex, the thread already owns it and the zero-timeout
                // wait succeeds. If another process holds it, the wait returns false at once.
                isFirst = myMutex.WaitOne(TimeSpan.Zero, false);
            }
            catch (Exception)
            {
                // The constructor or the wait can throw, for example when the mutex is
                // inaccessible or was abandoned. Either case counts as not first.
                MessageBox.Show("Only one instance of the Prep n Temp® application can be launched on the same machine. Verify another signed-in user is not running the application.  If the problem persists, restart your machine.", "Prep n Temp®");
                isFirst = false;
            }

            if (!isFirst)
            {
                MessageBox.Show("Only one instance or version of the Prep n Temp® application can be launched on the same machine. Verify another user is not running the application.  If the problem persists, restart your machine.", "Prep n Temp®");
            }

            return isFirst;
        }

        ~MyApp()
        {
            if (myMutex != null)
                myMutex.ReleaseMutex();
        }

        // Splash Screen
        public static SplashScreen splash = new SplashScreen("Images/PnTSplash.png");
    }
}
