/*
 * Runs one pass of the periodic communication work with paired handheld units. First, when the
 * archive interval has passed and nothing is being edited, imported or received, it purges, backs
 * up and archives on the UI thread behind a progress window. It then reloads the temps page at a
 * limited rate and clears demo data once enough has built up. If Bluetooth is on, it walks each
 * paired unit, matches it to a connected device, processes its request, checks firmware and
 * downloads any dirty configuration, users, settings and strings. If Bluetooth is off, it
 * re-checks the radio and warns periodically. Stopwatches, the current unit and device, and the
 * status window are fields shared with the rest of BLEManager, and UI work goes through
 * parentWindow.Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using static BRADEVAN.Repository;
using Telerik.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using BRADEVAN.BluetoothLE;
using BRADEVAN;
using Windows.Devices.Enumeration;


namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Each call does every step once and returns, so any retry happens on a later call. A unit
        /// whose download failed keeps its dirty flags set and is tried again on the next pass.
        /// </summary>
        internal async Task CommPing()
        {
            await KeepRadioAlive(); // In case restarted prev. iteration
            // The backup runs only when the elapsed time is strictly greater than
            // ARCHIVE_INTERVAL_THRESHHOLD, there are no unsaved edits, no import is running and
            // AllRxBuffersEmpty reports true. If any condition fails, the backup waits for a later
            // pass.
            if (archiveStopwatch.ElapsedMilliseconds > ARCHIVE_INTERVAL_THRESHHOLD &&
                !MainWindow.UnsavedChanges && !Instance.ImportInProgress && AllRxBuffersEmpty())
            {
                // The flag is raised before the UI work, and the outer finally lowers it, so it is
                // cleared even when the purge, backup or archive throws.
                MainWindow.DbBackupInProgress = true;
                try
                {
                    // Invoke is synchronous, so purge, backup and archive all run on the UI thread
                    // while this method waits. The parent window is disabled meanwhile so the user
                    // cannot act during the backup.
                    parentWindow.Dispatcher.Invoke(() =>
                    {
                        parentWindow.IsEnabled = false;
                        try
                        {
                            statusWindow = new DownloadProgressWnd();
                            statusWindow.Status = "Backing Up Database";
                            // The percentages are fixed milestones between steps (0, 10, 40, 90,
                            // 100), not measured progress.
                            statusWindow.Percent = 0;
                            statusWindow.Show(parentWindow);
                            statusWindow.Percent = 10;
                            // The purge runs before the backup, so data removed here is not in the
                            // backup that follows.
                            PurgeOldData();
                            statusWindow.Percent = 40;
                            BackupData();
                            statusWindow.Percent = 90;
                            ArchiveLog();
                            statusWindow.Percent = 100;
                        }
                        finally
                        {
                            // statusWindow is a shared field. Closing it only when visible and
                            // re-enabling the parent inside finally keeps the main window from
                            // staying disabled if a step throws.
                            if (statusWindow != null && statusWindow.IsVisible)
                            {
                                statusWindow.Close();
                            }
                            parentWindow.IsEnabled = true;
                        }
                    });
                }
                finally
                {
                    // The stopwatch is reset after every backup, failed or not, so the interval
                    // counts from the end of the last one.
                    archiveStopwatch.Reset();
                    MainWindow.DbBackupInProgress = false;
                }
                // The keep-alive runs again because the blocking backup has just held up this
                // pass.
                await KeepRadioAlive();
            }

            // This block needs at least 1000 ms on uploadStopwatch and a stopped reloadStopwatch.
            // For example, at 1200 ms with reloadStopwatch stopped, it runs and resets
            // uploadStopwatch. Stopwatch.Reset also stops the stopwatch, so this block cannot fire
            // again until uploadStopwatch is started elsewhere.
            if (uploadStopwatch.ElapsedMilliseconds >= 1000 && !reloadStopwatch.IsRunning)
            {
                uploadStopwatch.Reset();
                // The reload happens only when the temps page is showing. The as-casts give null
                // when the frame holds another page, and that case is checked below.
                if (Instance.CurrentPage == "Temps.xaml")
                {
                    parentWindow.Dispatcher.Invoke(() =>
                    {
                        TempsPage _tp = ((parentWindow.FindName("PageFrame") as System.Windows.Controls.Frame).NavigationService.Content as TempsPage);
                        if (_tp != null)
                        {
                            _tp.ReloadData(true);
                        }
                    });
                }
                // The reload stopwatch restarts whether or not a page was reloaded. While it runs,
                // the block above is skipped, which limits reloads to one per
                // RELOAD_INTERVAL_THRESHHOLD.
                reloadStopwatch.Restart();
                await KeepRadioAlive();
                // Demo data is purged once the counter reaches the configured count. For example,
                // with AutoClearCount 500, a demoRecordCount of 500 purges data using
                // LastImportDate and starts counting again from 0.
                if (Instance.GlobalSettings.IsDemoMode && Instance.GlobalSettings.AutoClearDemoData
                    && demoRecordCount >= Instance.GlobalSettings.AutoClearCount)
                {
                    Instance.TTDatabase.PurgeDemoData(Instance.Configuration.LastImportDate);
                    demoRecordCount = 0;
                }
            }

            // Once the interval has passed, Reset stops reloadStopwatch, so IsRunning becomes
            // false and the reload block can run again.
            if (reloadStopwatch.ElapsedMilliseconds > RELOAD_INTERVAL_THRESHHOLD)
            {
                reloadStopwatch.Reset();
            }

            if (BluetoothEnabled)
            {
                // This local holds the same list instance as Instance.PairedUnits, not a copy.
                List<HandheldUnit> _tmpPairedUnits = Instance.PairedUnits;
                for (int i = 0; i < _tmpPairedUnits.Count; i++)
                {
                    // Check if needingDL ... skip unless it's the one needing DL
                    if (devNeedingDL > 0)
                    {
                        // While devNeedingDL is nonzero, units are skipped until the one with that
                        // serial number is reached. The flag is then cleared, so later units in
                        // this pass are handled normally. For example, with devNeedingDL 42 and
                        // units 17, 42, 55, unit 17 is skipped and units 42 and 55 are processed.
                        // If no unit matches, every unit is skipped and the flag stays set.
                        if (devNeedingDL != _tmpPairedUnits[i].SerialNum)
                        {
                            continue;
                        }
                        else
                        {
                            devNeedingDL = 0;
                        }
                    }

                    // Per-unit state is reset before each unit so nothing from the previous unit
                    // carries over. The "TT" prefixed serial is used in messages and window names
                    // below.
                    errorDetail = "";
                    loadingPrograms = false;
                    currentUnit = _tmpPairedUnits[i];
                    currentUnitSerialNum = "TT" + currentUnit.SerialNum;

                    // Comm-related unit properties are reset here when transitioning between downloads of
                    // different program groups (rather than within LoadPrograms()), since PauseComm waits
                    // until all radios are stopped before returning when the Program Groups setting is enabled.
                    if (Instance.GlobalSettings.EnableProgramGroups && DevicesLoadingDifferentGroups())
                    {
                        // All twelve loaded collections are cleared together, so no collection
                        // from the previous group remains.
                        LoadedProgramGroups = null;
                        CalendarPrograms = null;
                        GeneralPrograms = null;
                        LoadedPrograms = null;
                        LoadedEquipment = null;
                        LoadedTiltSets = null;
                        LoadedChecklists = null;
                        LoadedQuestions = null;
                        LoadedCookingGroups = null;
                        LoadedCoolingGroups = null;
                        LoadedCookingItems = null;
                        LoadedItems = null;
                    }

                    // While this flag is set, each processed unit is looked up by its stored
                    // device id and added to BluetoothLEDevices. The flag is cleared after the
                    // loop, so the rebuild happens during one pass.
                    if (pairedDevCollMissing)
                    {
                        string[] properties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected",
                        "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.IsPresent",
                        "System.Devices.Aep.SignalStrength" };

                        DeviceInformation _tmpCurrentUnit;
                        try
                        {
                            _tmpCurrentUnit = await DeviceInformation.CreateFromIdAsync(currentUnit.BluetoothDeviceId, properties);
                            // A unit is added when Windows reports it paired, or whenever
                            // LowEncryption is set, regardless of pairing.
                            if (_tmpCurrentUnit.Pairing.IsPaired  || Instance.GlobalSettings.LowEncryption) {
                                BleDeviceInfoDisplay dev = new BleDeviceInfoDisplay(_tmpCurrentUnit,
                                    "TT" + currentUnit.SerialNum, currentUnit.BluetoothName, true);
                                // InvokeAsync queues the add on the UI thread without waiting, so
                                // the loop continues before the device appears in the collection.
                                parentWindow.Dispatcher.InvokeAsync(() => {
                                    Instance.BluetoothLEDevices.Add(dev);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Log(NLog.LogLevel.Trace, "Caught exception in CommPing after DeviceInformation.CreateFromIdAsync." + ex.Message);
                            App.Logger.Log(NLog.LogLevel.Trace, "Restarting app since radio was likely restarted...");
                            // Thread.Sleep blocks the current thread for three seconds. The
                            // restart is then only queued, so the loop goes on with this unit in
                            // the meantime.
                            System.Threading.Thread.Sleep(3000);
                            parentWindow.Dispatcher.InvokeAsync(() => {
                                App.RestartApp();
                            });
                        }
                        

                    }

                    // Determine whether device is connected
                    try
                    {
                        // ConnectedDevices can change while it is being enumerated; on that
                        // exception currentConnectedDevice is cleared and the unit is skipped.
                        currentConnectedDevice = MainWindow.ConnectedDevices
                            .FirstOrDefault(d => d.Device.DeviceId == currentUnit.BluetoothDeviceId);
                    }
                    catch(InvalidOperationException ex)
                    {
                        // Only the log line depends on the message text. Every
                        // InvalidOperationException here clears the device, so the unit is
                        // skipped.
                        if (ex.Message.StartsWith("Collection was modified"))
                        {
                            App.Logger.Log(NLog.LogLevel.Trace, "Caught InvalidOperationException in CommPing: Collection was modified; enumeration operation may not execute.");
                        }
                        currentConnectedDevice = null;
                    }

                    if (currentConnectedDevice != null)
                    {
                        try
                        {
                            // A false result aborts the session for this unit. Only a true result
                            // goes on to the firmware check and downloads.
                            if (!await ProcessRequest())
                            {
                                AbortComm("An error occurred processing comm request.");
                            }
                            else
                            {
                                 
                                // The field is checked again because it is shared and can change
                                // across the await above. When it is null, the rest of this unit
                                // is skipped.
                                if (currentConnectedDevice == null) { continue; }

                                if (await IsFirmwareOk())
                                { //FirmwareVersion can be null at this point (when unit is checking in).

                                    // A confirmed connection is recorded only after the firmware
                                    // check passes. The check below then tests whether every
                                    // paired unit has reached this state.
                                    currentUnit.EstConfirmedConnection = true;

                                    // Auto-report resumes only when no paired unit lacks a
                                    // confirmed connection. When it resumes, any open
                                    // missed-reports window is closed on the UI thread.
                                    if (MainWindow.AutoReportSuspended && BRADEVAN.Repository.Instance.PairedUnits
                                        .Where(u => !u.EstConfirmedConnection).ToList().Count == 0)
                                    {
                                        MainWindow.AutoReportSuspended = false;
                                        App.Logger.Log(NLog.LogLevel.Trace, "All paired units established confirmed connection. Auto-Report resuming...");
                                        parentWindow.Dispatcher.InvokeAsync(() =>
                                        {
                                            if (App.IsWindowOpen<MissedReportsWnd>())
                                            {
                                                System.Windows.Application.Current.Windows.OfType<MissedReportsWnd>().FirstOrDefault().Close();
                                            }
                                        });
                                    }

                                }
                                else
                                {
                                    // When the firmware check fails, downloads are skipped for
                                    // this unit.
                                    continue;
                                }

                                // Downloads run only when PinsDirty is false and at least one of
                                // the four dirty flags is set. They go in this order:
                                // configuration, users, general settings, strings. After each
                                // success the unit is saved. A failure aborts and moves on to the
                                // next unit, so later steps and the final clock set are skipped.
                                if (!currentUnit.PinsDirty && (currentUnit.ConfigDirty ||
                                    currentUnit.GenSetsDirty || currentUnit.UsersDirty || currentUnit.StringsDirty))
                                {
                                    // When a download is not possible, the write-only station case
                                    // below gets a message instead.
                                    if (await IsDLPossible())
                                    {
                                        bool wasDLSuccessful = false;
                                        if (currentUnit.ConfigDirty)
                                        {

                                            // When the session status is not OK, ConfigDirty is
                                            // cleared without loading. The explanation box is
                                            // shown only if msgSummary holds text, and the window
                                            // name is unique per unit so the box is not
                                            // duplicated.
                                            if (!await IsSessStatusOk())
                                            {
                                                currentUnit.ConfigDirty = false;
                                                if (msgSummary.Length > 0)
                                                {
                                                    msgSummary.AppendLine("\nNew settings are ready to download to unit " + currentUnitSerialNum + ".  However, the processes referenced above must first be completed before settings can be loaded.");
                                                    string wndName = AMB_DL_ERROR + currentUnitSerialNum;
                                                    parentWindow.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                                                        {
                                                            AutoMessageBox.Show(msgSummary.ToString(),
                                                                "Unable to Download Settings",
                                                                AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
                                                        }
                                                    });
                                                }

                                                // If we aborted here, the pausecomm will have happened,
                                                // so just wait for the ok again..
                                                await NotifyWhenSessOk();
                                            }
                                            else
                                            {
                                                // UsersDirty is set before the configuration load,
                                                // so users still reload on a later pass if this load
                                                // fails.
                                                currentUnit.UsersDirty = true;
                                                CloseAutoMessageByName(AMB_DL_ERROR + currentUnitSerialNum);

                                                if (!await LoadConfigShowingProgress())
                                                {
                                                    AbortComm("Problem loading configuration. ");
                                                    continue;
                                                }
                                                else
                                                {
                                                    // This flag forces the user download below even when
                                                    // UsersDirty was cleared elsewhere.
                                                    wasDLSuccessful = true;
                                                }


                                                // ConfigDirty is cleared only after a successful
                                                // load, because the failure path above has already
                                                // moved on to the next unit.
                                                currentUnit.ConfigDirty = false;
                                                if (Instance.Configuration.DownloadPending)
                                                {
                                                    Instance.RefreshUnitsNeedingImportMsg();
                                                }
                                                // Do not save unit info if no device connected.. as it will lose "IsConnected" status if paired multiple
                                                Instance.TTDatabase.SaveUnit(currentUnit);
                                            }
                                        }

                                        // Users load when they are dirty or when the configuration
                                        // was just loaded.
                                        if (currentUnit.UsersDirty || wasDLSuccessful)
                                        {
                                            if (!await LoadUsers())
                                            {
                                                AbortComm("Problem loading Users. ");
                                                continue;
                                            }
                                            else
                                            {
                                                currentUnit.UsersDirty = false;
                                                // Do not save unit info if no device connected.. as it will lose "IsConnected" status if paired multiple
                                                Instance.TTDatabase.SaveUnit(currentUnit);
                                            }
                                        }

                                        if (currentUnit.GenSetsDirty)
                                        {
                                            if (!await LoadSettings())
                                            {
                                                AbortComm("Problem loading settings. ");
                                                continue;
                                            }
                                            else
                                            {
                                                currentUnit.GenSetsDirty = false;
                                                if (Instance.Configuration.DownloadPending)
                                                {
                                                    Instance.RefreshUnitsNeedingImportMsg();
                                                }
                                                Instance.TTDatabase.SaveUnit(currentUnit);
                                            }
                                        }

                                        if (currentUnit.StringsDirty)
                                        {
                                            if (!await LoadStrings())
                                            {
                                                AbortComm("Problem loading strings. ");
                                                continue;
                                            }
                                            else
                                            {
                                                currentUnit.StringsDirty = false;
                                                // Do not save unit info if no device connected.. as it will lose "IsConnected" status if paired multiple
                                                Instance.TTDatabase.SaveUnit(currentUnit);
                                            }
                                        }

                                        // The unit clock is set with the long timeout, then the
                                        // session is ended. This happens only after every dirty
                                        // item above has loaded without an abort.
                                        await SetDateTime(null, null, READ_TIMEOUT_LONG);

                                        await EndCommSessOk();

                                        // Invoke waits for the UI thread, so the window is
                                        // re-enabled and the boxes are closed before the next unit
                                        // starts.
                                        parentWindow.Dispatcher.Invoke(() =>
                                        {
                                            if (statusWindow != null && statusWindow.IsVisible)
                                            {
                                                statusWindow.Close();
                                            }

                                            parentWindow.IsEnabled = true;

                                            if (App.IsWindowOpen<AutoMessageBox>("NoConnectedDevices"))
                                            {
                                                CloseAutoMessageByName("NoConnectedDevices");
                                            }
                                        });

                                    }
                                    else if (isWriteOnlyStation)
                                    {
                                        // This message applies when a download is not possible and
                                        // the station is write-only. Its window name is per unit,
                                        // so one box per unit can be open at once.
                                        string msg = "New settings are ready to download to unit " + currentUnitSerialNum + ".  However, the device contains stored data and the current security settings prohibit uploading data to this station. Data must be uploaded from the device before the new settings can be downloaded.\n\nIf the device is paired to another PC running the Temp-Taker® application, allow the device to connect to that PC via Bluetooth so the data can be uploaded. Thereafter, re-connect the device to this PC so that the settings may download.\n\nSee Station Functionality section of System → Security tab.";
                                        string wndName = AMB_DL_ERROR + currentUnitSerialNum;
                                        parentWindow.Dispatcher.InvokeAsync(() =>
                                        {
                                            if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                                            {
                                                AutoMessageBox.Show(msg, "Unable to Download Settings",
                                                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
                                            }

                                            if (statusWindow != null && statusWindow.IsVisible)
                                            {
                                                statusWindow.Close();
                                            }

                                            parentWindow.IsEnabled = true;
                                        });
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // AbortComm receives the full exception text, and then the unit's
                            // Windows pairing is checked to choose which message to show.
                            AbortComm("CommPing Exception.", ex.ToString());

                            if (currentUnit != null)
                            {
                                // Check for unpairing
                                if (!(await DeviceInformation.CreateFromIdAsync(currentUnit.BluetoothDeviceId)).Pairing.IsPaired && Instance.GlobalSettings.HighEncryption)
                                {
                                    App.Logger.Log(NLog.LogLevel.Trace, "The previously paired unit TT" + currentUnit.SerialNum + " is no longer paired in Windows. Resetting paired status to false...");
                                    currentUnit.IsPaired = false;
                                    Instance.TTDatabase.SaveUnit(currentUnit);
                                    string msg = "Unable to connect with TT" + currentUnit.SerialNum + ". It may have been unpaired in Windows settings. Try re-pairing the device via the Temp-Taker® software (System → Bluetooth tab).";
                                    string wndName = AMB_UNPAIRED_DEVICE + currentUnit.SerialNum;
                                    parentWindow.Dispatcher.InvokeAsync(() =>
                                    {
                                        AutoMessageBox.Show(msg, "Temp-Taker® – Bluetooth Failure",
                                            AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
                                    });
                                }
                                else // PC-App version may exceed MCU firmware support
                                {
                                    // The generic error box uses one shared window name, so only
                                    // one is shown at a time across all units.
                                    string msg = "An error occurred while communicating with " + currentUnitSerialNum
                                        + ".\n\n." + ex.GetType() + ": " + ex.Message;
                                    parentWindow.Dispatcher.InvokeAsync(() =>
                                    {
                                        if (!App.IsWindowOpen<AutoMessageBox>(AMB_COMMPING_EXCEPTION))
                                        {
                                            AutoMessageBox.Show(msg, "Bluetooth Communication Failure",
                                                AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AMB_COMMPING_EXCEPTION);
                                        }
                                    });
                                }
                            }

                        }
                    }
                }

                // Clearing the flag after the loop ends the device-collection rebuild that was
                // started when it was set.
                pairedDevCollMissing = false;

                // wasRadioWndLaunched is set by the radio warning in the else branch. Once
                // Bluetooth works again, that warning is closed here.
                if (wasRadioWndLaunched)
                {
                    CloseAutoMessageByName(AMB_CHECK_RADIO);
                    wasRadioWndLaunched = false;
                }
                _tmpPairedUnits = null;
            }
            else
            {
                // The retry counter grows by one on each pass while Bluetooth is off. errorDetail
                // is cleared first, so the warning below shows only what is in it after this
                // check.
                radioRetryCount++;
                errorDetail = "";
                // ConfigureAwait(false) lets the rest of the method continue off the UI thread,
                // which is why the UI work below still goes through the Dispatcher.
                BluetoothEnabled = await IsBluetoothEnabled().ConfigureAwait(false);
                if (BluetoothEnabled)
                {
                    // When Bluetooth is detected again, the counter is reset so warning timing
                    // starts over, and the keep-alive stopwatch restarts.
                    Bluetooth_ReEnabled = true;
                    radioRetryCount = 0;
                    App.Logger.Log(NLog.LogLevel.Trace, "Bluetooth was re-enabled.");
                    keepAliveStopwatch.Restart();
                }
                else if (radioRetryCount % RADIO_RETRY_THRESHOLD == 0 && BRADEVAN.Repository.Instance.PairedUnits.Count() > 0)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "[RadioRetryCount: " + radioRetryCount + "]  " + errorDetail);
                    string msg = errorDetail;
                    parentWindow.Dispatcher.InvokeAsync(() =>
                    {
                        if (!App.IsWindowOpen<AutoMessageBox>(AMB_CHECK_RADIO))
                        {
                            AutoMessageBox.Show(msg, "Temp-Taker® – Bluetooth Failure",
                                AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AMB_CHECK_RADIO);
                            // This flag is set inside the UI callback, so a later pass may still
                            // see the old value if the callback has not run yet.
                            wasRadioWndLaunched = true;
                        }
                    });
                }
            }
        }
    }
}
