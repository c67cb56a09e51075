/*
 * Builds and caches the configuration-derived lists served to handhelds (questions, cooking and
 * cooling groups, cooking items, food items), exposes a bitmask of main-menu icons, and handles
 * Bluetooth startup and device connection lifecycle. Each Loaded* getter computes its list from
 * Repository.Instance on first read and keeps it until set to null. The private constructor clears
 * all caches when the configuration is marked dirty, and the next read rebuilds them. The lists
 * chain together: LoadedItems reads LoadedCookingItems and LoadedCoolingGroups, LoadedCookingItems
 * reads LoadedCookingGroups, and the group lists read LoadedPrograms. CreateAsync sets the static
 * parentWindow, checks the adapter and radio, and only then runs InitializeAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

using System.Windows;
using BRADEVAN;
using BRADEVAN.BluetoothLE;
using Device = Windows.Devices;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region Structures

        private readonly byte[] ATC_SEQUENCE = { 0xAA, 0x03, 0xD5, 0x07 };

        private readonly string[] eeMlsArr =
        {
            "The PIN you entered is not correct."
        };

        private readonly string[] eeSlsArr =
        {
            "is logged in.",
        };

        public BRADEVAN.TTDatabase.EventIDChecker idChecker = new BRADEVAN.TTDatabase.EventIDChecker();
        public BRADEVAN.TTDatabase.SecEventIDChecker secIdChecker = new BRADEVAN.TTDatabase.SecEventIDChecker();
        private StringBuilder psftpOutput = new StringBuilder(2000);
        private StringBuilder psftpError = new StringBuilder(2000);
        private Stopwatch uploadStopwatch = new Stopwatch();
        private Stopwatch reloadStopwatch = new Stopwatch();
        private Stopwatch archiveStopwatch = new Stopwatch();
        private Stopwatch keepAliveStopwatch = new Stopwatch();

        #endregion

        #region Global Variables

        /// <summary>
        /// Questions for the loaded checklists plus conditional follow-up questions, with
        /// duplicates removed by SmallID. An empty result is still a non-null list, so it stays
        /// cached until the setter assigns null.
        /// </summary>
        public List<ChecklistItem> LoadedQuestions 
        { 
            get
            {
                if (loadedQuestions == null)
                {
                    // A repository question is kept when its SmallID appears in the Items array of
                    // at least one loaded checklist.
                    var mainQuestions = BRADEVAN.Repository.Instance.ChecklistItems.Where(itm => LoadedChecklists.Any(cklst => Array.Exists(cklst.Items, id => itm.SmallID == id))).ToList();
                    if (mainQuestions.Count > 0)
                    {
                        // Conditional questions are collected from every repository checklist
                        // item, not only from the main questions just found. So a follow-up of a
                        // question in an unloaded checklist is also included.
                        var conditionalQuestions = BRADEVAN.Repository.Instance.ChecklistItems.Where(itm => BRADEVAN.Repository.Instance.ChecklistItems.Any(ques => Array.Exists(ques.ConditionalQuestions, id => itm.SmallID == id))).ToList();
                        // Main questions come first in Concat and GroupBy keeps the first member
                        // of each group, so a main question wins over a conditional duplicate.
                        // Example: main IDs {3,5} and conditional IDs {5,9} give {3,5,9}, with 5
                        // taken from the main list.
                        loadedQuestions = mainQuestions.Concat(conditionalQuestions).GroupBy(itm => itm.SmallID).Select(group => group.First()).ToList();
                    }
                    else
                    {
                        // With no main questions, conditional ones are not gathered at all, and
                        // the empty list is cached.
                        loadedQuestions = mainQuestions;
                    }
                }

                return loadedQuestions;
            }

            set
            {
                loadedQuestions = value;
            }
        }

        /// <summary>
        /// Repository cooking groups referenced by Multi programs, plus one synthetic group per
        /// Cooking program that owns a dynamic cooking group. Building the list can also remove
        /// repository entries and save several tables, so the first read has side effects.
        /// </summary>
        public List<CookingGroup> LoadedCookingGroups 
        { 
            get
            {
                if (loadedCookingGroups == null)
                {
                    // all non-obsolete cooking groups
                    loadedCookingGroups = BRADEVAN.Repository.Instance.CookingGroups.Where(grp => LoadedPrograms.Any(prog => prog.ProgramMemberType == MemberType.Multi && Array.Exists(prog.ProgramElements, id => id == grp.SmallID))).ToList();

                    bool needsSaved = false;
                    // Synthetic group IDs start at 7000 and increase by one for each program that
                    // gets a group, in LoadedPrograms order. The first such program gets 7000 and
                    // the second gets 7001, so reordering the programs changes the IDs.
                    short smallIDCounterC = 7000;

                    // all dynamic cooking groups
                    for (short i = 0; i < LoadedPrograms.Count; i++)
                    {
                        // required because referencing xml cannot directly inherit programs with built-in support for varying item portions/parents (like groups can)
                        if (LoadedPrograms[i].ProgramMemberType == MemberType.Cooking && EnsureValidLength(LoadedPrograms[i].ProgramElements) > 0)
                        {
                            // ToList takes a snapshot. The removals below from the repository list
                            // therefore do not disturb this copy, and index 0 still refers to the
                            // surviving group.
                            var dynamicCookingGroups = BRADEVAN.Repository.Instance.DynamicCookingGroups.Where(grp => grp.ProgramID == LoadedPrograms[i].SmallID).ToList();
                            if (dynamicCookingGroups.Count > 1)
                            {
                                // Only the first match, in repository order, is kept. The rest are
                                // removed, and one save runs after the loop. Example: three groups
                                // for the same program leave one, with two removed and needsSaved
                                // set.
                                for (int k = 1; k < dynamicCookingGroups.Count; k++)
                                {
                                    BRADEVAN.Repository.Instance.DynamicCookingGroups.Remove(dynamicCookingGroups[k]);
                                }

                                App.Logger.Log(NLog.LogLevel.Trace, "Excess DynamicCookingGroups found for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging groups...");
                                needsSaved = true;
                            }
                            else if (dynamicCookingGroups.Count == 0) // should only be the case the very first time a station saves a program using a dynamic group to ttconfig, before any prog statuses on handhelds go out of date
                            {
                                // When no dynamic group exists, the cooking items the program
                                // references are deleted and its element array is emptied. Both
                                // changes are saved at once, and the program contributes no
                                // synthetic group.
                                App.Logger.Log(NLog.LogLevel.Trace, "Missing DynamicCookingGroup for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging item references...");
                                BRADEVAN.Repository.Instance.CookingItems.RemoveAll(cItem => Array.Exists(LoadedPrograms[i].ProgramElements, id => id == cItem.SmallID));
                                SaveCookingItemsToDB(); // save changes immediately

                                LoadedPrograms[i].ProgramElements = new short[0];
                                SaveProgramChangeToDB(LoadedPrograms[i]); // save changes immediately
                            }

                            // True both for a single match and for a trimmed duplicate set. In
                            // either case the group at index 0 supplies the items.
                            if (dynamicCookingGroups.Count > 0)
                            {
                                // The synthetic group takes the program's name and the dynamic
                                // group's item list.
                                loadedCookingGroups.Add(new CookingGroup(smallIDCounterC++, LoadedPrograms[i].Name, dynamicCookingGroups[0].Items));
                            }
                        }
                    }

                    // Duplicate purges are saved once for the whole loop. The missing-group case
                    // has already saved its own changes inside the loop.
                    if (needsSaved)
                    {
                        SaveDynamicCookingGroupsToDB(false); // save changes immediately
                    }
                }

                return loadedCookingGroups;
            }

            set
            {
                loadedCookingGroups = value;
            }
        }

        /// <summary>
        /// Mirrors LoadedCookingGroups for Cooling programs. Synthetic IDs start at 6000, and the
        /// temperature and timing settings come from the dynamic group. When the dynamic group is
        /// missing, only the program's elements are cleared; no repository items are deleted.
        /// </summary>
        public List<CoolingGroup> LoadedCoolingGroups 
        { 
            get
            {
                if (loadedCoolingGroups == null)
                {
                    // all non-obsolete cooling groups
                    loadedCoolingGroups = BRADEVAN.Repository.Instance.CoolingGroups.Where(grp => LoadedPrograms.Any(prog => prog.ProgramMemberType == MemberType.Multi && Array.Exists(prog.ProgramElements, id => id == grp.SmallID))).ToList();

                    bool needsSaved = false;
                    // The first cooling program with a dynamic group gets 6000, the next 6001, and
                    // so on in LoadedPrograms order.
                    short smallIDCounterC = 6000;

                    // all dynamic cooling groups
                    for (short i = 0; i < LoadedPrograms.Count; i++)
                    {
                        // required because referencing xml cannot directly inherit programs with built-in support for varying item portions/parents and food temps (like groups can)
                        if (LoadedPrograms[i].ProgramMemberType == MemberType.Cooling && EnsureValidLength(LoadedPrograms[i].ProgramElements) > 0)
                        {
                            var dynamicCoolingGroups = BRADEVAN.Repository.Instance.DynamicCoolingGroups.Where(grp => grp.ProgramID == LoadedPrograms[i].SmallID).ToList();
                            if (dynamicCoolingGroups.Count > 1)
                            {
                                // Keeps index 0 and removes every later match, so exactly one
                                // dynamic cooling group per program is left after the save below.
                                for (int k = 1; k < dynamicCoolingGroups.Count; k++)
                                {
                                    BRADEVAN.Repository.Instance.DynamicCoolingGroups.Remove(dynamicCoolingGroups[k]);
                                }

                                App.Logger.Log(NLog.LogLevel.Trace, "Excess DynamicCoolingGroups found for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging group...");
                                needsSaved = true;
                            }
                            else if (dynamicCoolingGroups.Count == 0) // should only be the case the very first time a station saves a program using a dynamic group to ttconfig, before any prog statuses on handhelds go out of date
                            {
                                App.Logger.Log(NLog.LogLevel.Trace, "Missing DynamicCoolingGroup for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging item references...");

                                // With the element array emptied and saved, the program adds no
                                // synthetic cooling group in this pass.
                                LoadedPrograms[i].ProgramElements = new short[0];
                                SaveProgramChangeToDB(LoadedPrograms[i]); // save changes immediately
                            }

                            if (dynamicCoolingGroups.Count > 0)
                            {
                                // Each field is copied from the surviving dynamic group, so the
                                // synthetic group carries that group's food, start, stage-1 and
                                // final temperatures, its stage and total times, and its items.
                                loadedCoolingGroups.Add(new CoolingGroup() { SmallID = smallIDCounterC++, Name = LoadedPrograms[i].Name, FoodTemp = dynamicCoolingGroups[0].FoodTemp, MinStartTemp = dynamicCoolingGroups[0].MinStartTemp, Stage1Temp = dynamicCoolingGroups[0].Stage1Temp, FinalTemp = dynamicCoolingGroups[0].FinalTemp, Stage1Hours = dynamicCoolingGroups[0].Stage1Hours, Stage1Mins = dynamicCoolingGroups[0].Stage1Mins, TotalHours = dynamicCoolingGroups[0].TotalHours, TotalMins = dynamicCoolingGroups[0].TotalMins, Items = dynamicCoolingGroups[0].Items });
                            }
                        }
                    }

                    if (needsSaved)
                    {
                        // Saves the duplicate removals once after all programs are processed.
                        SaveDynamicCoolingGroupsToDB(false); // save changes immediately
                    }
                }

                return loadedCoolingGroups;
            }

            set
            {
                loadedCoolingGroups = value;
            }
        }

        /// <summary>
        /// Cooking items whose SmallID appears in any loaded cooking group, including the synthetic
        /// ones. The first read may therefore trigger LoadedCookingGroups and its repository
        /// purges.
        /// </summary>
        public List<CookingItem> LoadedCookingItems 
        { 
            get
            {
                if (loadedCookingItems == null)
                {
                    loadedCookingItems = BRADEVAN.Repository.Instance.CookingItems.Where(itm => LoadedCookingGroups.Any(grp => Array.Exists(grp.Items, id => id == itm.SmallID))).ToList();
                }

                return loadedCookingItems;
            }

            set
            {
                loadedCookingItems = value;
            }
        }

        /// <summary>
        /// Food items referenced by equipment, tilt sets or cooling groups, or by cooking items
        /// through ItemID. Food items linked to cooking groups are reached only through that
        /// indirect path: cooking group, then cooking item, then food item.
        /// </summary>
        public List<FoodItem> LoadedItems 
        { 
            get
            {
                if (loadedItems == null)
                {
                    // The || chain stops at the first source that references the item, so the
                    // later lists are built only when the earlier ones do not match. Each one is
                    // still built on the first item that reaches it.
                    loadedItems = BRADEVAN.Repository.Instance.Items.Where(item =>
                        LoadedEquipment.Any(equip => Array.Exists(equip.Items, id => item.SmallID == id)) ||
                        LoadedTiltSets.Any(tilt => Array.Exists(tilt.Items, id => item.SmallID == id)) ||
                        LoadedCoolingGroups.Any(grp => Array.Exists(grp.Items, id => item.SmallID == id)) ||
                        LoadedCookingItems.Any(cItm => cItm.ItemID == item.SmallID)
                    ).ToList();
                }

                return loadedItems;
            }

            set
            {
                loadedItems = value;
            }
        }
        
        // bitwise flags for every event-driven icon
        public short MainMenuIconVisibility
        {
            // Convert.ToInt32 turns each setting into 0 or 1, and multiplying by the bit value
            // places it. Bits 0x0004 to 0x0020, 0x0400 and 0x1000 are always 0, and 0x0800 is
            // always 1. Example: only ShowPowerOff and ShowClock true gives 0x0001 | 0x0100 |
            // 0x0800 = 0x0901. The highest bit, 0x1000, fits within a short.
            get
            {
                return (short)(
                    Convert.ToInt32(Repository.Instance.GlobalSettings.ShowPowerOff)                                    // (0x0001)
                    | (Convert.ToInt32(Repository.Instance.GlobalSettings.ShowLogInOut) * 0x0002)                       // (0x0002)
                    | (Convert.ToInt32(false) * 0x0004)                                                                 // (0x0004)
                    | (Convert.ToInt32(false) * 0x0008)                                                                 // (0x0008)
                    | (Convert.ToInt32(false) * 0x0010)                                                                 // (0x0010)
                    | (Convert.ToInt32(false) * 0x0020)                                                                 // (0x0020)
                    | (Convert.ToInt32(Repository.Instance.GlobalSettings.ShowSpotCheckTemps) * 0x0040)                 // (0x0040)
                    | (Convert.ToInt32(Repository.Instance.GlobalSettings.ShowTimer) * 0x0080)                          // (0x0080)
                    | (Convert.ToInt32(Repository.Instance.GlobalSettings.ShowClock) * 0x0100)                          // (0x0100)
                    | (Convert.ToInt32(Repository.Instance.GlobalSettings.ShowSettings) * 0x0200)                       // (0x0200)
                    | 0 // no AC power icon ATM (0x0400)
                    | (Convert.ToInt32(true) * 0x0800)                                                                  // (0x0800)
                    | 0 // no GPS icon ATM (0x1000)
                );
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come from CreateAsync. The handler reacts only to the ConfigDirty
        /// property and only when it becomes true; a change back to false leaves the caches alone.
        /// </summary>
        private BLEManager()
        {
            Repository.Instance.Configuration.PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName == "ConfigDirty")
                {
                    if (Repository.Instance.Configuration.ConfigDirty)
                    {
                        // Every cache is cleared together, so a list rebuilt later never reads a
                        // stale list it depends on. For example, LoadedItems would otherwise be
                        // built from old cooling groups.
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
                }
            };
        }

        /// <summary>
        /// Returns false with errorDetail set in three cases: no adapter, a radio that is not On,
        /// or an exception. Repository flags are written through the dispatcher because
        /// ConfigureAwait(false) can resume off the UI thread. These InvokeAsync calls are not
        /// awaited, so the flags may change after this method returns.
        /// </summary>
        public static async Task<bool> IsBluetoothEnabled()
        {
            //  CHECK IF BLUETOOTH RADIO IS PRESENT, ON AT A HARDWARE LEVEL, AND NOT DISABLED IN DEVICE MANAGER
            bool exception = false;
            try
            {
                Device.Bluetooth.BluetoothAdapter adapter = await Device.Bluetooth.BluetoothAdapter.GetDefaultAsync().AsTask().ConfigureAwait(false);
                if (adapter == null)
                {
                    errorDetail = "Unable to access Bluetooth adapter. Ensure Bluetooth is enabled on this station in Windows Device Manager.";
                    parentWindow.Dispatcher.InvokeAsync(() =>
                    {
                        Repository.Instance.BluetoothEnabled = false;
                        Repository.Instance.BluetoothRadioDisabled = true;
                    });
                    // A null adapter is reported as a disabled radio. NoBluetoothRadio and
                    // BluetoothRadioOff are left as they were.
                    return false;
                }

                // The adapter is stored before the radio check, so it stays available even when
                // the radio turns out to be off.
                parentWindow.Dispatcher.InvokeAsync(() =>
                   Repository.Instance.BluetoothAdapter = adapter
                );
                // Any state other than On counts as off, including Off and Disabled.
                if ((await adapter.GetRadioAsync().AsTask().ConfigureAwait(false)).State != Device.Radios.RadioState.On)
                {
                    errorDetail = "Unable to communicate via Bluetooth. Ensure the Bluetooth radio on this station is On in Windows settings";
                    parentWindow.Dispatcher.InvokeAsync(() =>
                    {
                        Repository.Instance.BluetoothEnabled = false;
                        Repository.Instance.NoBluetoothRadio = false;
                        Repository.Instance.BluetoothRadioDisabled = false;
                        Repository.Instance.BluetoothRadioOff = true;
                    }
                    );

                    return false;
                }
            }
            catch (Exception ex)
            {
                // After an exception, only BluetoothEnabled is cleared; the specific radio flags
                // are not touched.
                errorDetail = "Unable to communicate via Bluetooth. Ensure the Bluetooth radio on this station is On in Windows settings.";
                exception = true;
                App.Logger.Log(NLog.LogLevel.Trace, "Exception checking if bluetooth enabled: " + ex.ToString());
                parentWindow.Dispatcher.InvokeAsync(() =>
                    Repository.Instance.BluetoothEnabled = false
                );
            }
            // Stops the exception path here, so the success flags below are set only when the try
            // block finished without returning.
            if (exception)
            {
                return false;
            }
            parentWindow.Dispatcher.InvokeAsync(() =>
            {
                Repository.Instance.BluetoothEnabled = true;
                Repository.Instance.NoBluetoothRadio = false;
                Repository.Instance.BluetoothRadioDisabled = false;
                Repository.Instance.BluetoothRadioOff = false;
            }
                );

            return true;
        }
        /// <summary>
        /// parentWindow must be set first because IsBluetoothEnabled dispatches through it. A
        /// window that is not a MainWindow leaves it null. The manager is returned even when the
        /// check fails or initialization throws, so callers may receive an uninitialized instance.
        /// </summary>
        public static async Task<BLEManager> CreateAsync(Window window)
        {
            parentWindow = window as MainWindow;

            BLEManager manager = new BLEManager();
            try
            {
                // The result goes into the static BluetoothEnabled, shared by every instance.
                BluetoothEnabled = await IsBluetoothEnabled().ConfigureAwait(false);
                if (BluetoothEnabled)
                {
                    await manager.InitializeAsync().ConfigureAwait(false);
                }
                else
                {
                    // Marks the paired-device collection as not loaded when Bluetooth is
                    // unavailable, because InitializeAsync is skipped.
                    pairedDevCollMissing = true;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Exception occurred initializing BLEManager. " + ex.ToString());
            }
            return manager;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Handles connection status changes for a BLE device. It updates the paired-device
        /// display, then the tracked connection, and then resets the paired unit's RSSI limits on
        /// every change, whether connect or disconnect.
        /// </summary>
        public static async void Device_ConnectionStatusChanged(Device.Bluetooth.BluetoothLEDevice sender, object args)
        {
            if (MainWindow.IsShuttingDown)
            {
                return;
            }

            BleDeviceInfoDisplay pairedDev = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == sender.DeviceId);
            if (pairedDev != null)
            {
                // Invoke waits for the UI thread, so the display reflects the new status before
                // the connected-device checks below.
                parentWindow.Dispatcher.Invoke(() =>
                {
                    pairedDev.Refresh(sender.ConnectionStatus == Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected);
                });
            }

            BLEConnectedDevice connDev = MainWindow.ConnectedDevices.FirstOrDefault(d => d.Device == sender);
            if (connDev != null)
            {
                // A Connected status for a device already in ConnectedDevices means it came back,
                // so the unit is flagged as having lost its previous connection and read
                // subscription.
                if (sender.ConnectionStatus == Device.Bluetooth.BluetoothConnectionStatus.Connected)
                {
                    // on disconnection, this event gets called too
                    HandheldUnit tt = Repository.Instance.HandheldUnits.Where(u => u.BluetoothDeviceId == sender.DeviceId).FirstOrDefault();
                    if (tt != null)
                    {
                        tt.WasPrevConnLost = true;
                        tt.LostReadSubscription = true;
                    }
                }
                else if (Repository.Instance.GlobalSettings.LowEncryption)
                {
                    // pairedDev may be null here; the ?. then adds nothing to the message.
                    string logMsg = connDev.TTSerialNum + "(" + pairedDev?.Name + ") disconnected. Removing from connectedDevices...";
                    App.Logger.Log(NLog.LogLevel.Trace, logMsg);
                    connDev.Dispose();
                    MainWindow.ConnectedDevices.Remove(connDev);
                }
            }

            HandheldUnit pairedUnit = Repository.Instance.PairedUnits.Where(u => u.BluetoothDeviceId == sender.DeviceId).FirstOrDefault();
            if (pairedUnit != null)
            {
                // Both RSSI values go back to -70 on any status change for a paired unit.
                pairedUnit.Rssi_Min = -70;
                pairedUnit.Rssi_Meas_Max = -70;
            }
        }

        /// <summary>
        /// Disposes every tracked connection and resets each matching paired unit's RSSI limits to
        /// -70.
        /// </summary>
        public static async void DisposeAllDevices()
        {
            foreach (BLEConnectedDevice dev in MainWindow.ConnectedDevices)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Disposing of device " + dev.TTSerialNum);
                HandheldUnit pairedUnit = Repository.Instance.PairedUnits.Where(u => u.BluetoothDeviceId == dev.Device.DeviceId).FirstOrDefault();
                if (pairedUnit != null)
                {
                    pairedUnit.Rssi_Min = -70;
                    pairedUnit.Rssi_Meas_Max = -70;
                }

                dev.Dispose();
            }

            // Cleared once after the loop rather than per device inside it, so the collection is
            // not changed while foreach enumerates it.
            MainWindow.ConnectedDevices.Clear();
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// Uses the currentUnit field's firmware version, not the parameter. The ACK batch is sent
        /// only for 6.0.11 or later: 6.0.10 and 5.9.99 skip it, while 6.0.11 and 6.1.0 send it. If
        /// the send fails, errorDetail is wrapped and false is returned without unpairing.
        /// </summary>
        public async Task<bool> AckThenUnpair(BLEConnectedDevice currentDevice)
        {
            if (currentUnit.VersionMajor > 6
                || (currentUnit.VersionMajor == 6 && (currentUnit.VersionMinor > 0 || currentUnit.VersionBuild >= 11)))
            {
                // batched send
                var ackArray = new byte[] { ACK, ACK, ACK, ACK };
                bool success = await SendBareBytes(ackArray);
                if (!success)
                {
                    errorDetail = "Error sending ACK bare sequence. [" + errorDetail + "]";
                    return success; // terminate if send is unsuccessful
                }
                else
                {
                    // Pauses one second after a successful ACK send before unpairing.
                    Thread.Sleep(1000);
                }
            }

            // Reached after a successful ACK or when the firmware is too old for it; the unpair
            // result becomes the method's result.
            return await UnpairDevice(currentDevice, null);
        }

        /// <summary>
        /// Accepts every custom pairing request with a fixed PIN, without inspecting the request
        /// kind.
        /// </summary>
        private static void PairingRequestedHandler(Windows.Devices.Enumeration.DeviceInformationCustomPairing sender, Windows.Devices.Enumeration.DevicePairingRequestedEventArgs args)
        {
            args.Accept("PAIRING_PIN_PLACEHOLDER");
        }
        #endregion
    }
}
