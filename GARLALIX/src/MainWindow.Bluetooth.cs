/*
 * Runs the Bluetooth side of the main window on static state shared with the rest of the program.
 * StartBluetooth wires shutdown and progress, starts the advertisement watcher, then runs a loop
 * that pings units every 100 ms and, at most once a minute, turns queued events into CSV files and
 * sends waiting files by SFTP. Advertisements from paired units start a connection unless the unit
 * is connected or connecting. Closing the window sets IsShuttingDown, ending the loop and
 * advertisement handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Bluetooth.Advertisement;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    public partial class MainWindow
    {
        private const int COMM_PING_INTERVAL_MS = 100;
        private const int SFTP_RETRY_INTERVAL_MS = 60000;

        public static BLEManager bleMgr;
        public static BluetoothLEAdvertisementWatcher adWatcher;
        /// <summary>
        /// Also serves as the lock for connectingUnits, so both are checked and changed together.
        /// </summary>
        public static List<BLEConnectedDevice> ConnectedDevices = new List<BLEConnectedDevice>();
        public static List<TTEvent> DataForSftp = new List<TTEvent>();
        public static bool IsShuttingDown { get; set; }
        public static bool UnsavedChanges { get; set; }
        public static bool DbBackupInProgress { get; set; }
        public static bool AutoUpdateWndOpen { get; set; }
        public static bool IsSftpBatchInUse { get; set; }
        public static readonly bool IsDev = System.Diagnostics.Debugger.IsAttached;
        /// <summary>
        /// Serial numbers of units whose connection is under way, so repeated advertisements do not
        /// start a second one.
        /// </summary>
        private static readonly HashSet<int> connectingUnits = new HashSet<int>();

        public LoggerProgress LoggerProgress { get; } = new LoggerProgress();

        /// <summary>
        /// Starts the Bluetooth layer: the manager, the advertisement watcher that reconnects paired
        /// units coming into range, and the CommPing loop, all stopped when the window closes. A
        /// station with paired units whose Bluetooth is unusable shows why.
        /// </summary>
        public async void StartBluetooth()
        {
            Closing += (s, e) => StopBluetooth();
            // Progress may change off the UI thread, so the status bar is updated through the
            // Dispatcher.
            LoggerProgress.PropertyChanged += (s, e) => Dispatcher.InvokeAsync(() =>
            {
                processingText.Text = LoggerProgress.ProgressString;
                processingProgressBar.Value = LoggerProgress.ProgressPercent;
            });
            adWatcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
            adWatcher.Received += AdWatcher_Received;
            bleMgr = await BLEManager.CreateAsync(this);
            // The conflict window appears only when Bluetooth is off, an error state is recorded
            // and units are paired; otherwise startup carries on.
            if (!BLEManager.BluetoothEnabled && Repository.Instance.BluetoothErrorState != null && Repository.Instance.PairedUnits.Count > 0)
            {
                RadioConflictWnd.Show();
            }
            else if (BLEManager.BluetoothEnabled)
            {
                try
                {
                    adWatcher.Start();
                }
                catch (Exception ex)
                {
                    // A watcher that fails to start is only logged; the ping loop still runs.
                    App.Logger.Log(LogLevel.Trace, "Unable to start the Bluetooth advertisement watcher. " + ex.Message);
                }
            }
            // The loop runs on the thread pool, and this await completes only once IsShuttingDown
            // stops it.
            await Task.Run(CommPingLoop);
        }

        private async Task CommPingLoop()
        {
            // Starts due, so the first pass tries the CSV and SFTP work at once.
            DateTime nextSftpTry = DateTime.Now;
            while (!IsShuttingDown)
            {
                try
                {
                    await bleMgr.CommPing();
                    if (!IsSftpBatchInUse && DateTime.Now >= nextSftpTry)
                    {
                        List<TTEvent> batch = DataForSftp.ToList();
                        if (bleMgr.AutoGenerateCsv(batch))
                        {
                            // Removes only the count that was copied, from the front, so events
                            // queued while the CSV was being made stay for a later pass.
                            DataForSftp.RemoveRange(0, batch.Count);
                        }
                        if (Repository.Instance.GlobalSettings.SftpEnabled && SftpFilesWaiting())
                        {
                            bleMgr.ExecuteSftpBatch();
                        }
                        // Set whether or not anything was sent; while a batch is in use the check
                        // repeats on each ping instead.
                        nextSftpTry = DateTime.Now.AddMilliseconds(SFTP_RETRY_INTERVAL_MS);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the loop keeps going after the usual delay.
                    App.Logger.Log(LogLevel.Trace, "Exception in CommPing loop. " + ex);
                }
                await Task.Delay(COMM_PING_INTERVAL_MS);
            }
        }

        /// <summary>True when CSV files written for the SFTP upload wait in the AutoGenCsv folder.</summary>
        private static bool SftpFilesWaiting()
        {
            string folder = App.CommonDataPath + "AutoGenCsv\\";
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*.csv").Any();
        }

        private void StopBluetooth()
        {
            IsShuttingDown = true;
            if (adWatcher != null)
            {
                adWatcher.Received -= AdWatcher_Received;
                adWatcher.Stop();
            }
            BLEManager.DisposeAllDevices();
        }

        private async void AdWatcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            // Formats the address as 12 uppercase hex digits with leading zeros, so it can match
            // the stored paired-unit address exactly.
            string address = args.BluetoothAddress.ToString("X12");
            HandheldUnit unit = Repository.Instance.PairedUnits.FirstOrDefault(u => u.BluetoothAddress == address);
            if (unit == null || IsShuttingDown)
            {
                return;
            }
            lock (ConnectedDevices)
            {
                // The check and the add happen under one lock, so two advertisements for the same
                // unit arriving together start one connection.
                if (ConnectedDevices.Any(d => d.TTSerialNum == unit.SerialNum) || connectingUnits.Contains(unit.SerialNum))
                {
                    return;
                }
                connectingUnits.Add(unit.SerialNum);
            }
            await BLEManager.ConnectUnitAsync(unit);
            lock (ConnectedDevices)
            {
                connectingUnits.Remove(unit.SerialNum);
            }
        }

        /// <summary>Marks every unit's settings for download; CommPing sends them when each unit next connects.</summary>
        public static void TriggerDownload(List<HandheldUnit> units)
        {
            Repository.Instance.SetDownloadDirty(units);
        }

        private void btnSendSetUp_Click(object sender, RoutedEventArgs e)
        {
            Repository.Instance.SendSetUpToPairedUnits();
        }
    }
}
