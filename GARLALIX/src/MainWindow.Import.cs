/*
 * Runs a one-minute dispatcher timer that handles three background jobs: importing a settings file
 * from a local or network folder or a cloud path once its target date has passed, sending data to
 * the portal, and refreshing shift-monitor statistics. A failed import is retried after 15
 * minutes, up to four tries in all, and then waits for the date that GetImportTargetDate gives. A
 * busy flag, together with Repository.ImportInProgress, keeps one tick from starting while an
 * earlier one is still running or an import is under way. In HQ mode the store also checks once at
 * timer start for newer group settings, downloads them from the configured URL and imports them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    public partial class MainWindow
    {
        /// <summary>
        /// Number of failed tries, counted in AutoImportRetryCounter, before the import gives up
        /// and waits for its next regular date.
        /// </summary>
        private const int AUTO_IMPORT_MAX_TRIES = 4;
        /// <summary>
        /// Minutes between a failed try and the next one.
        /// </summary>
        private const int AUTO_IMPORT_RETRY_MINS = 15;
        /// <summary>
        /// Patterns handed to both copy helpers. The import takes the first file that the temp
        /// folder lists, which need not match the first pattern here.
        /// </summary>
        private static readonly string[] settingsFileExts = { "*.dt7", "*.dt6", "*.dt5", "*.dat" };

        /// <summary>
        /// Failed tries since the last success or reset. It is static because AutoImport, a static
        /// method run on a worker thread, updates it.
        /// </summary>
        public static int AutoImportRetryCounter { get; set; }

        private DispatcherTimer importTimer;
        /// <summary>
        /// Ticks run on the UI thread but await, so a new tick can arrive while an earlier one is
        /// still suspended. This flag makes that tick return at once instead of running the jobs
        /// twice.
        /// </summary>
        private bool importTimerBusy;

        /// <summary>
        /// Starts the minute timer for the settings auto-import, the portal upload and the shift
        /// monitor, and checks an HQ store's group for new settings.
        /// </summary>
        public void StartImportTimer()
        {
            // Set before the timer starts so that the first tick already compares the clock
            // against the next scheduled import date.
            Repository.Instance.AutoImportTargetDate = Repository.Instance.GetImportTargetDate();
            importTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            importTimer.Tick += ImportTimer_Tick;
            importTimer.Start();
            if (Repository.Instance.Configuration.IsHqMode)
            {
                // Not awaited; the task is discarded, so StartImportTimer returns while the check
                // runs.
                _ = CheckHqSettings(false);
            }
        }

        private async void ImportTimer_Tick(object sender, EventArgs e)
        {
            if (importTimerBusy || Repository.Instance.ImportInProgress)
                return;
            importTimerBusy = true;
            try
            {
                GlobalSettings gs = Repository.Instance.GlobalSettings;
                if (gs.AutoImportSettings && DateTime.Now >= Repository.Instance.AutoImportTargetDate)
                {
                    // Copying and importing run on a thread-pool thread so the UI stays
                    // responsive. The bool result is ignored because AutoImport has already set
                    // its own next target date.
                    await Task.Run(() => AutoImport());
                }
                if (gs.TempCloudRegistered)
                {
                    await VeltadorPortalHelper.SendDataToPortal();
                }
                // Monitoring runs only when at least two shifts are defined.
                if (gs.EnableVeltadorMonitor && Repository.Instance.VeltadorMonitorShifts.Count > 1)
                {
                    // When no shift is active, one is chosen; a newly chosen shift starts with
                    // both totals at zero.
                    if (VeltadorMonitorHelper.ActiveShift == null)
                    {
                        VeltadorMonitorHelper.SetActiveShift();
                        if (VeltadorMonitorHelper.ActiveShift != null)
                            VeltadorMonitorHelper.ActiveShift.TotalTemps = VeltadorMonitorHelper.ActiveShift.TotalAnswers = 0;
                    }
                    // Statistics refresh only on monitor days, and only once the active shift's
                    // NextRefreshTime has passed.
                    if (VeltadorMonitorHelper.ActiveShift != null && VeltadorMonitorHelper.IsMonitorDay && DateTime.Now >= VeltadorMonitorHelper.ActiveShift.NextRefreshTime)
                    {
                        VeltadorMonitorHelper.RefreshStats();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any of the three jobs is logged and swallowed, so the timer
                // keeps ticking and the next tick tries again.
                App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Import timer: " + ex);
            }
            finally
            {
                // Cleared in finally so that one thrown exception cannot block every later tick.
                importTimerBusy = false;
            }
        }

        /// <summary>
        /// Copies the first settings file found in the auto-import folder (local or network share)
        /// and imports it unless it equals the settings imported last; a failed try is retried
        /// after a while, and after the last try the import waits for its next date.
        /// </summary>
        public static bool AutoImport()
        {
            GlobalSettings gs = Repository.Instance.GlobalSettings;
            // CreateDirectory returns the folder if it already exists. Deleting earlier copies
            // ensures that FirstOrDefault below can only pick a file copied by this run.
            DirectoryInfo dest = Directory.CreateDirectory(Path.Combine(App.TempDirPath, "AutoImport"));
            foreach (FileInfo old in dest.GetFiles())
                old.Delete();

            // The result is compared with NetworkHelper.SUCCESS below. The cloud copy is built
            // from the configured cloud path and two more global-settings values.
            uint result = gs.AutoImportCloud
                ? new NetworkHelper(gs.AutoImportCloudPath, gs.IconBytes5, gs.IconBytes6).CopyFromCloud(settingsFileExts, dest.FullName, true)
                : NetworkHelper.CopyFromLocalNetwork(gs.AutoImportLocalPath, settingsFileExts, dest.FullName, true);
            // If several matching files were copied, only the first one listed is used.
            FileInfo file = dest.GetFiles().FirstOrDefault();
            string latest = Path.Combine(App.CommonDataPath, "LatestSettings.dt7");
            bool imported = false;

            if (result == NetworkHelper.SUCCESS && file != null)
            {
                // A byte-for-byte match with LatestSettings.dt7 counts as a success: nothing is
                // imported, the retry counter is cleared and the next regular date is set.
                if (File.Exists(latest) && NetworkHelper.FileCompare(file.FullName, latest))
                {
                    App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Auto-import skipped: " + file.Name + " holds the settings already imported.");
                    Repository.Instance.AutoImportTargetDate = Repository.Instance.GetImportTargetDate();
                    AutoImportRetryCounter = 0;
                    return true;
                }
                imported = new SetupExportManager(gs.AutoImportUsers, gs.AutoImportAutoImport, gs.AutoImportAutoReport, gs.AutoImportSubtitle, gs.AutoImportEmailAcct, gs.AutoImportIan)
                    .ImportSettings(file.FullName, true);
            }

            // Reached when the copy fails, no file arrives or ImportSettings returns false.
            // Example with the counter at 0: the log says "try 1", the counter becomes 1, and 1 <
            // 4, so the target is now plus 15 minutes. On the fourth failure the counter goes from
            // 3 to 4, it is reset to 0 and the regular date returns. Tries therefore fall at
            // roughly T, T+15, T+30 and T+45.
            if (!imported)
            {
                App.Logger.Log(LogLevel.Trace, $"{App.CurrentVersionNum}  –  Auto-import try {AutoImportRetryCounter + 1} failed (result {result}).");
                if (++AutoImportRetryCounter >= AUTO_IMPORT_MAX_TRIES)
                {
                    AutoImportRetryCounter = 0;
                    Repository.Instance.AutoImportTargetDate = Repository.Instance.GetImportTargetDate();
                }
                else
                {
                    Repository.Instance.AutoImportTargetDate = DateTime.Now.AddMinutes(AUTO_IMPORT_RETRY_MINS);
                }
            }
            return imported;
        }

        /// <summary>
        /// Asks HQ whether the store group has newer settings and, if so, downloads the group's
        /// settings file and imports it in HQ mode.
        /// </summary>
        public static async Task<bool> CheckHqSettings(bool onDemand)
        {
            // Returns false without downloading anything when HQ reports no newer settings.
            if (!await HQManagerHelper.NewSettingsAvailable(onDemand))
                return false;
            try
            {
                // The same temp file name is used on every download, so each download overwrites
                // the previous one.
                string path = Path.Combine(App.EnsureValidTempDir().FullName, "HqSettings.dt7");
                using (HttpClient http = new HttpClient())
                {
                    // The client is disposed once the bytes are written. An HTTP or file error
                    // lands in the catch below, and the method returns false.
                    File.WriteAllBytes(path, await http.GetByteArrayAsync(Repository.Instance.Configuration.SettingsUrl));
                }
                GlobalSettings gs = Repository.Instance.GlobalSettings;
                // The import runs on a thread-pool thread, and its own bool result becomes the
                // method's result.
                return await Task.Run(() => new SetupExportManager(gs.AutoImportUsers, gs.AutoImportAutoImport, gs.AutoImportAutoReport, gs.AutoImportSubtitle, gs.AutoImportEmailAcct, gs.AutoImportIan)
                    .ImportSettings(path, true, true));
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogLevel.Trace, $"{App.CurrentVersionNum}  –  Error downloading HQ settings from {Repository.Instance.Configuration.SettingsUrl}: {ex}");
                return false;
            }
        }
    }
}
