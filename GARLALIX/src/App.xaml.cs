/*
 * Holds the application-wide loggers, version numbers, constants and data-folder paths, and runs
 * start-up. OnStartup creates the temp and image folders, logs the start and whether the database
 * was created or opened, and only then creates and shows the main window. Any exception in those
 * steps is logged and shown in an error box, and the application ends before a window opens.
 * RestartApp saves a restart flag, launches the same executable again and shuts this instance
 * down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    public partial class App : Application
    {
        public static readonly Logger Logger = LogManager.GetLogger("TT");
        public static readonly Logger CalLogger = LogManager.GetLogger("Calibration");

        public static readonly string CurrentVersionNum = new Configuration().GetCurrentVersionNum();
        /// <summary>
        /// Initialised with the type, so a version string that ParseVersion cannot read makes App's
        /// type initialisation fail.
        /// </summary>
        public static readonly int VerMinorAndBuild = ParseVersion(new Configuration().GetCurrentVersionNum2());

        public static readonly DateTime APP_EXP_DATE = DateTime.MinValue;
        public const short NULL_TEMP_VALUE = short.MinValue;
        public static readonly byte[] CHAR_PIXELS = BuildCharPixels();

        public static string CommonDataPath => Repository.DataFolder + Path.DirectorySeparatorChar;
        public static string TempDirPath => CommonDataPath + "Temp" + Path.DirectorySeparatorChar;
        public static string ImageDirPath => FilePaths.ImageDirPath;
        public static string PrintPreviewFilePath => TempDirPath + "PrintPreview.xps";
        public static string ErrorLogPath => Path.Combine(CommonDataPath, "Logs", "TT.log");
        public const string HiddenFolderNote = "\n\n(The ProgramData folder is hidden by default: type the path above into the File Explorer address bar to open it.)";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                EnsureValidTempDir();
                EnsureValidImageDir();
                Logger.Log(LogLevel.Trace, CurrentVersionNum + "  –  Application started.");
                if (Repository.Instance.TTDatabase != null)
                {
                    Logger.Log(LogLevel.Trace, CurrentVersionNum + (Repository.Instance.IsFreshInstall ? "  –  Database created." : "  –  Database opened."));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, CurrentVersionNum + "  –  Unable to open the database: " + ex);
                // The splash closes at once, with no fade, before the error box is shown.
                MyApp.splash.Close(TimeSpan.Zero);
                MyMessageBox.Show("The application could not open its database and will close.\n\n" + ex.Message, "Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                // Shutdown does not leave this method by itself; the return keeps the main window
                // from being created.
                return;
            }
            GARLALIX.MainWindow window = new GARLALIX.MainWindow();
            MainWindow = window;
            window.Show();
        }

        public static DirectoryInfo EnsureValidTempDir()
        {
            // CreateDirectory makes any missing parent folders and leaves a folder that already
            // exists as it is.
            return Directory.CreateDirectory(TempDirPath);
        }

        public static DirectoryInfo EnsureValidImageDir()
        {
            return Directory.CreateDirectory(ImageDirPath);
        }

        /// <summary>
        /// With no name, any open window of type T counts. With a name, only a window whose Name
        /// equals it exactly, case included, counts.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            return string.IsNullOrEmpty(name)
                ? Current.Windows.OfType<T>().Any()
                : Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        public static void RestartApp()
        {
            Logger.Log(LogLevel.Trace, CurrentVersionNum + "  –  Restarting application.");
            GARLALIX.Properties.Settings.Default.IsRestarting = true;
            // The flag is saved before the new process starts, so it is already stored when that
            // instance reads its settings.
            GARLALIX.Properties.Settings.Default.Save();
            Process.Start(Environment.ProcessPath);
            Current.Shutdown();
        }

        private static int ParseVersion(string version)
        {
            string[] parts = version.Split('.');
            // Needs at least three numeric, dot-separated parts, or it throws. For example,
            // "2.3.45" gives 20000 + 3000 + 45 = 23045. The ordering holds only while the second
            // part stays below 10 and the third below 1000.
            return int.Parse(parts[0]) * 10000 + int.Parse(parts[1]) * 1000 + int.Parse(parts[2]);
        }

        private static byte[] BuildCharPixels()
        {
            const string widths = "3135555133552415" + "5355555555" + "1244455" + "55555555355555555555555555"
                                + "353552" + "55455455134255555554555555" + "31355";
            // Sized so that '°' (code 176) is the last index. The entry for ' ' + i takes the
            // digit at position i minus '0', which covers the 96 codes from space upward. Every
            // code not set stays 0.
            byte[] table = new byte['°' + 1];
            for (int i = 0; i < widths.Length; i++)
            {
                table[' ' + i] = (byte)(widths[i] - '0');
            }
            table['°'] = 3;
            return table;
        }
    }
}
