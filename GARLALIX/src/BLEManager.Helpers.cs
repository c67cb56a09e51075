/*
 * Helper members of the BLE manager that drive the handheld protocol and prepare the data sent to
 * it. Each download starts with SendCommand, which writes one command byte and waits for a
 * one-byte ACK. A step such as LoadSettings or LoadAutoAlarmTimes then writes its payload and
 * waits for a second ACK, setting errorDetail at each failure. The text helpers clip strings to
 * the unit's limits and map ≤, ≥ and ° to its font codes. The program helpers choose the general
 * and calendar programs a unit gets, filtered by program group, and other members back up the
 * database and logs and update the UI through the parent window's Dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BRADEVAN;
using BRADEVAN.BluetoothLE;
using NLog;
using static BRADEVAN.Repository;

namespace GARLALIX
{
    public partial class BLEManager
    {
        // Device font glyphs for the characters the PC writes as ≤ and ≥ (° is sent as 0x7F); the upload parser reads them back.
        const char LESS_EQUAL_CHAR = (char)0x0C;
        const char GREATER_EQUAL_CHAR = (char)0x0D;
        // The unit's LCD rows are 128 px wide; a question followed by "MORE" keeps five of its six rows.
        const int QUESTION_PIXEL_WIDTH = 5 * 128;
        /// <summary>
        /// Name of the database file in DataFolder; BackupData copies it under the same name.
        /// </summary>
        const string DB_FILE_NAME = "TT.sdf";

        /// <summary>
        /// Comma-joined SmallIDs of the program groups loaded on the unit seen at the last
        /// DevicesLoadingDifferentGroups call; null until the first call.
        /// </summary>
        private string loadedGroupsKey;

        /// <summary>
        /// Null when the parent window is not a MainWindow.
        /// </summary>
        private MainWindow mainPage => parentWindow as MainWindow;

        /// <summary>False after pairing a unit whose serial number this station did not hold.</summary>
        public bool IsKnownUnit => isKnownUnit;

        /// <summary>
        /// Units are connected one after another, each awaited before the next, and the archive
        /// stopwatch starts only after every paired unit has been tried, including failed attempts.
        /// </summary>
        private async Task InitializeAsync()
        {
            await CheckPairingStatus();
            foreach (HandheldUnit unit in Instance.PairedUnits)
            {
                await ConnectUnitAsync(unit);
            }
            archiveStopwatch.Start();
        }

        /// <summary>Opens the GATT link to a paired unit and keeps it in MainWindow.ConnectedDevices.</summary>
        public static async Task<bool> ConnectUnitAsync(HandheldUnit unit)
        {
            // On a null result errorDetail holds the reason the connect attempt left, which goes
            // into the trace log.
            BLEConnectedDevice device = await ConnectToTTDeviceAsync(unit);
            if (device == null)
            {
                App.Logger.Log(LogLevel.Trace, "Unable to connect to TT" + unit.SerialNum + ". " + errorDetail);
                return false;
            }
            // The status handler is hooked before the device is listed, so a drop right after
            // connecting is still reported.
            device.Device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
            // The list is locked on itself, so other code that locks the same list never sees it
            // half-updated.
            lock (MainWindow.ConnectedDevices)
            {
                MainWindow.ConnectedDevices.Add(device);
            }
            return true;
        }

        /// <summary>
        /// The arguments are passed on in a different order: the display entry comes first, then
        /// the connected device.
        /// </summary>
        private Task<bool> UnpairDevice(BLEConnectedDevice currentDevice, BleDeviceInfoDisplay device, bool inFactCalMode = false, bool encryptionModeChanged = false)
        {
            return Unpair(device, currentDevice, inFactCalMode, encryptionModeChanged);
        }

        #region Strings and values sent to the unit

        /// <summary>
        /// Gives the length TTDatabase.EnforceLength allows for this text; null text, or a null
        /// result from EnforceLength, gives 0.
        /// </summary>
        private int EnsureValidLength(string text)
        {
            return TTDatabase.EnforceLength(text)?.Length ?? 0;
        }

        private int EnsureValidLength(short[] values)
        {
            return values?.Length ?? 0;
        }

        /// <summary>
        /// Caps the length at EE_MLS_ALLOC characters; null gives 0.
        /// </summary>
        private int EnsureValidDirectiveLength(string text)
        {
            return text == null ? 0 : Math.Min(text.Length, EE_MLS_ALLOC);
        }

        /// <summary>Number of leading characters of the text that fit the question area of the unit's screen.</summary>
        private int EnsureValidPixelLength(string text)
        {
            // Starting at -1 counts a 1-px gap only between characters, not after the last one. If
            // every glyph is 5 px wide, k characters take 6k-1 px. The 107th character brings the
            // total to 641, which is over 640, so the method returns 106.
            int pixels = -1;
            for (int i = 0; i < text.Length; i++)
            {
                // Characters beyond the App.CHAR_PIXELS table count as 4 px, gap included.
                pixels += text[i] < App.CHAR_PIXELS.Length ? App.CHAR_PIXELS[text[i]] + 1 : 4;
                if (pixels > QUESTION_PIXEL_WIDTH)
                {
                    return i;
                }
            }
            return text.Length;
        }

        private string TranslateSpecialChars(string text)
        {
            // Each replacement swaps one character for one, so the text keeps its length and
            // limits computed on the original text still hold.
            return text.Replace('°', (char)0x7F).Replace('≤', LESS_EQUAL_CHAR).Replace('≥', GREATER_EQUAL_CHAR);
        }

        /// <summary>A temperature in the user's units as the unit stores it: hundredths of a degree Celsius above 100 °C.</summary>
        private short CompressTemp(float temp)
        {
            // With Fahrenheit units, 165 °F becomes (165-32)/1.8 ≈ 73.89 °C. The next line turns
            // that into (73.89-100)*100 ≈ -2611.1, which rounds to -2611, and 212 °F gives 0.
            float celsius = Instance.AdminSettings.TempUnits == 'F' ? (temp - 32f) / 1.8f : temp;
            return (short)Math.Round((celsius - 100f) * 100f);
        }

        private string GetProgNameWithProcSym(IProgram program)
        {
            byte symbol;
            switch (program.ProgramMemberType)
            {
                case MemberType.Multi: symbol = ASCII_CODE_MULTI; break;
                case MemberType.Holding: symbol = ASCII_CODE_HOLD; break;
                case MemberType.Cooking: symbol = ASCII_CODE_COOK; break;
                case MemberType.Cooling: symbol = ASCII_CODE_COOL; break;
                case MemberType.TILT: symbol = ASCII_CODE_TILT; break;
                case MemberType.Question: symbol = ASCII_CODE_QUES; break;
                default: symbol = ASCII_CODE_CHECKBOX; break;
            }
            // The program's type symbol becomes the first character of the name, ahead of the
            // program name.
            return (char)symbol + program.Name;
        }

        private string RemoveSymChar(string name)
        {
            // Strips every leading character whose code lies between ASCII_CODE_CHECKBOX and
            // ASCII_CODE_HOLD, bounds included, so several stacked symbols are all removed.
            return name.TrimStart(Enumerable.Range(ASCII_CODE_CHECKBOX, ASCII_CODE_HOLD - ASCII_CODE_CHECKBOX + 1).Select(c => (char)c).ToArray());
        }

        /// <summary>Question zones are numbered from 1 in the order first needed; questions with the same limits share one.</summary>
        private short GetQuestionZoneId(ChecklistItem item)
        {
            // A zone matches only when minimum, maximum and AllowUndoOpt are all equal. If zones 1
            // and 2 exist and a question needs new limits, it becomes zone 3 and is named after
            // that first question.
            Zone zone = questionZones.FirstOrDefault(z => z.Level0TempMin == item.TempMin && z.Level0TempMax == item.TempMax && z.AllowUndoOpt == item.AllowUndoOpt);
            if (zone == null)
            {
                zone = new Zone { SmallID = (short)(questionZones.Count + 1), Name = item.Name, Level0TempMin = item.TempMin, Level0TempMax = item.TempMax, AllowUndoOpt = item.AllowUndoOpt };
                questionZones.Add(zone);
            }
            return zone.SmallID;
        }

        #endregion

        #region Uploaded events

        private bool EventsAreEqual(TTEvent first, TTEvent second)
        {
            // The comparison uses the formatted strings, so the two events must agree on every
            // field listed in TTEventToString. Time counts only to the second.
            return second != null && TTEventToString(first) == TTEventToString(second);
        }

        private string TTEventToString(TTEvent ev)
        {
            // The fields are joined with " | ", and the date is formatted without fractions of a
            // second, so events that differ only by milliseconds compare equal.
            return string.Join(" | ", ev.EventNum, ev.UnitSerial, ev.User, ev.EventDateTime.ToString("yyyy-MM-dd HH:mm:ss"), ev.Item, ev.ProgramGroup, ev.Program,
                ev.Equipment, ev.SafeZone, ev.ZoneMin, ev.ZoneMax, ev.Temp, ev.OutcomeCode, ev.OutcomeID, ev.CorrectiveOption, ev.Question, ev.Answer);
        }

        #endregion

        #region Programs loaded on the unit

        private bool IsGroupLoadedOnUnit(ProgramGroup grp)
        {
            // UnitSerialNums must separate entries with a comma and a space. With "101, 205" a
            // unit with serial 205 matches, while "101,205" would be read as a single entry.
            return grp.LoadOnAllUnits || (grp.UnitSerialNums != null &&
                grp.UnitSerialNums.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Contains(currentUnit.SerialNum.ToString()));
        }

        /// <summary>The calendar programs of today and the next CalProgramLoadScope days; also picks the program groups in use.</summary>
        private List<IProgram> RetrieveCalendarPrograms()
        {
            // This runs before the calendar check, so the program groups are refreshed even when
            // calendar programs are off. The list is empty when program groups are disabled.
            loadedProgramGroups = Instance.GlobalSettings.EnableProgramGroups ? Instance.ProgramGroups.OrderBy(grp => grp.SortOrder).ToList() : new List<ProgramGroup>();
            if (!Instance.GlobalSettings.EnableCalendarPrograms)
            {
                return new List<IProgram>();
            }
            // lastDay is a midnight and the comparison uses whole dates, so the range includes
            // both ends. A scope of 3 covers today and the next three days.
            DateTime lastDay = DateTime.Today.AddDays(Instance.GlobalSettings.CalProgramLoadScope);
            return Instance.CalendarPrograms.Where(prog => prog.Load && prog.Date.Date >= DateTime.Today && prog.Date.Date <= lastDay)
                .OrderBy(prog => prog.Date).Cast<IProgram>().ToList();
        }

        private List<IProgram> RetrieveGeneralPrograms()
        {
            return Instance.Programs.Where(prog => prog.Load).Cast<IProgram>().ToList();
        }

        /// <summary>General then calendar programs; with program groups on, only those of groups loaded on the current unit.</summary>
        private List<IProgram> RetrievePrograms()
        {
            // General programs come first and keep their order, followed by the calendar programs.
            List<IProgram> programs = GeneralPrograms.Concat(CalendarPrograms).ToList();
            if (Instance.GlobalSettings.EnableProgramGroups)
            {
                // Programs are kept by matching their GroupID to the SmallID of each group this
                // unit loads. With groups 1 and 3 loaded, a program in group 2 is dropped.
                List<short> groupIds = LoadedProgramGroups.Where(IsGroupLoadedOnUnit).Select(grp => grp.SmallID).ToList();
                programs = programs.Where(prog => groupIds.Contains(prog.GroupID)).ToList();
            }
            return programs;
        }

        /// <summary>True when the current unit loads other program groups than the unit the loaded lists were built for.</summary>
        private bool DevicesLoadingDifferentGroups()
        {
            // The key lists the group IDs in Instance.ProgramGroups order. For example, "1,3" on
            // the previous call and "1,2" now gives true.
            string key = string.Join(",", Instance.ProgramGroups.Where(IsGroupLoadedOnUnit).Select(grp => grp.SmallID));
            // The first call has nothing to compare against and returns false. Every call stores
            // its key for the next one.
            bool different = loadedGroupsKey != null && key != loadedGroupsKey;
            loadedGroupsKey = key;
            return different;
        }

        private void SaveProgramChangeToDB(IProgram program)
        {
            // One program decides which table is rewritten, but the whole collection of that kind
            // is saved, not just this program.
            if (program is CalendarProgram)
            {
                Instance.TTDatabase.SaveCalendarPrograms(Instance.CalendarPrograms.Select(prog => new DBReadyCalendarProgram(prog)).ToList(), false);
            }
            else
            {
                Instance.TTDatabase.SavePrograms(Instance.Programs.Select(prog => new DBReadyProgram(prog)).ToList(), false);
            }
        }

        private void SaveDynamicTiltGroupsToDB(bool setConfigDirty)
        {
            Instance.TTDatabase.SaveDynamicTiltGroups(Instance.DynamicTiltGroups.Select(grp => new DBReadyDynamicTiltGroup(grp)).ToList(), setConfigDirty);
        }

        private void SaveDynamicChecklistsToDB(bool setConfigDirty)
        {
            Instance.TTDatabase.SaveDynamicChecklists(Instance.DynamicChecklists.Select(grp => new DBReadyDynamicChecklist(grp)).ToList(), setConfigDirty);
        }

        private void SaveDynamicCookingGroupsToDB(bool setConfigDirty)
        {
            Instance.TTDatabase.SaveDynamicCookingGroups(Instance.DynamicCookingGroups.Select(grp => new DBReadyDynamicCookingGroup(grp)).ToList(), setConfigDirty);
        }

        private void SaveDynamicCoolingGroupsToDB(bool setConfigDirty)
        {
            Instance.TTDatabase.SaveDynamicCoolingGroups(Instance.DynamicCoolingGroups.Select(grp => new DBReadyDynamicCoolingGroup(grp)).ToList(), setConfigDirty);
        }

        private void SaveCookingItemsToDB()
        {
            Instance.TTDatabase.SaveCookingItems(Instance.CookingItems.Select(item => new DBReadyCookingItem(item)).ToList());
        }

        private void PurgeCookingItemFromCookingGroups(short cookingItemId)
        {
            // The ID is removed from both plain and dynamic cooking groups, and groups without
            // items are skipped. Both collections are saved afterwards even if no group held the
            // ID.
            foreach (CookingGroup grp in Instance.CookingGroups.Where(grp => grp.Items != null && grp.Items.Contains(cookingItemId)))
            {
                grp.Items = grp.Items.Where(id => id != cookingItemId).ToArray();
            }
            foreach (DynamicCookingGroup grp in Instance.DynamicCookingGroups.Where(grp => grp.Items != null && grp.Items.Contains(cookingItemId)))
            {
                grp.Items = grp.Items.Where(id => id != cookingItemId).ToArray();
            }
            Instance.TTDatabase.SaveCookingGroups(Instance.CookingGroups.Select(grp => new DBReadyCookingGroup(grp)).ToList());
            SaveDynamicCookingGroupsToDB(false);
        }

        #endregion

        #region Downloads to the unit

        private async Task<bool> SendCommand(byte command, string name, GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
        {
            // The writeCharacteristic and readBuffer arguments are handed unchanged to WritePacket
            // and ReceiveBytes.
            if (!await WritePacket(new byte[] { command }, writeCharacteristic))
            {
                errorDetail = "Error sending " + name + " [" + errorDetail + "]";
                return false;
            }
            // Exactly one byte is read and it must equal ACK; a timeout and any other byte fail
            // alike.
            if (!ReceiveBytes(1, out byte[] responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
            {
                errorDetail = "Did not receive ACK after sending " + name + ".";
                return false;
            }
            return true;
        }

        /// <summary>
        /// LoadConfig with the main window's progress bar shown; the status text naming the unit is
        /// kept in processingText.Tag, which LoadProgGroups shows again after the items.
        /// </summary>
        private async Task<bool> LoadConfigShowingProgress()
        {
            ShowLoadProgress("Loading settings to " + currentUnitSerialNum + "...");
            // The finally block hides the progress bar even when LoadConfig throws.
            try
            {
                return await LoadConfig();
            }
            finally
            {
                ShowLoadProgress(null);
            }
        }

        private void ShowLoadProgress(string status)
        {
            // Dispatcher.Invoke blocks until the UI thread has applied the change, so the bar's
            // state is set before loading continues.
            parentWindow.Dispatcher.Invoke(() =>
            {
                mainPage.processingText.Text = status;
                mainPage.processingText.Tag = status;
                mainPage.processingProgressBar.Value = 0;
                // A null status clears both texts and collapses the bar; any other status shows
                // the bar reset to 0.
                mainPage.processingProgressBar.Visibility = status == null ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        private Task<bool> LoadItems(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            return WriteFoodItemsToDevice(writeCharacteristic, readBuffer);
        }

        /// <summary>Sends the handheld settings as one record: a 2-byte size, the body, the size again; the unit ACKs it.</summary>
        private async Task<bool> LoadSettings()
        {
            if (!await SendCommand(CMD_LOAD_SETTINGS, "CMD_LOAD_SETTINGS"))
            {
                return false;
            }
            GlobalSettings g = Instance.GlobalSettings;
            MemoryStream body = new MemoryStream();
            // The writes follow the order of the unit's settings record, so adding, removing or
            // reordering a field changes where the unit reads every later field.
            using (BinaryWriter w = new BinaryWriter(body))
            {
                w.Write(MainMenuIconVisibility);
                w.Write(g.CorrSessionDuration); w.Write(g.CorrSession2Enabled); w.Write(g.CorrSessionAlarmEnabled); w.Write(g.CorrSessionReminderEnabled);
                w.Write(g.CorrSessionReminderInterval); w.Write(g.NotifyOnPurgingExpSession); w.Write(g.CorrSessionExpAlarmDuration); w.Write(g.CorrSessionExpAlarmBright);
                w.Write(g.CorrSessionReminderDuration); w.Write(g.CorrSessionReminderBright); w.Write(g.LoadAllItemsProgram); w.Write(g.AllItemsAssignedZonesOnly);
                w.Write(g.EnableAllItemsFilter); w.Write(g.TiltEnableActiveTemps); w.Write(g.TiltTempReminderEnabled); w.Write(g.TiltTempReminderInterval);
                w.Write(g.TiltExpReminderEnabled); w.Write(g.TiltExpReminderInterval); w.Write(g.AutoDiscardWhenTiltExpires); w.Write(g.NotifyOnPurgingExpTilt);
                w.Write(g.TiltReminderDuration); w.Write(g.TiltReminderBright); w.Write(g.TtReminderDuration); w.Write(g.TtReminderBright);
                w.Write(g.EnableOverdueTtAlarm); w.Write(g.OverdueTtAlarmInterval); w.Write(g.OverdueTtAlarmDuration); w.Write(g.OverdueTtAlarmBright);
                w.Write(g.MinSecsBetweenInRange); w.Write(g.MinSecsToCorrectOutOfRange); w.Write(g.HTempRes); w.Write(g.HTempUnits); w.Write(g.HTimeFormat);
                w.Write(g.HTimeRes); w.Write(g.RequirePinToLogin); w.Write(g.RequireSupPin4CorrItems); w.Write(g.LcdBrightness); w.Write(g.LcdContrast);
                w.Write(g.CalibrateProbe); w.Write(g.RestoreFactCalibration); w.Write(g.PinKeypadSound); w.Write(g.ResetPin); w.Write(g.ProbeType); w.Write(g.Bluetooth);
                w.Write(g.AutoOffTimerMins); w.Write(g.AutoOffTimerSecs); w.Write(g.PreventAutoOffSpot); w.Write(g.PreventAutoOffTimer); w.Write(g.PreventAutoOffClock);
                w.Write(g.PowerSaveReduction); w.Write(g.PowerSaveTimerSecs); w.Write(g.EnableAutoOffTimer); w.Write(g.EnablePowerSaveTimer);
                w.Write(g.EnableCalendarPrograms); w.Write(g.EnableChecklists); w.Write(g.EnableCategories); w.Write(g.EnableTempGroupReminders);
                w.Write(g.EnableProgramGroups); w.Write(g.CalProgramLoadScope);
                foreach (string text in new[] { g.AllItemsProgramName, g.FilteredItemsProgramName, g.LogInScreenTitle })
                {
                    // Each string goes out as a one-byte length followed by that many ASCII bytes.
                    // Null text sends length 0 and no bytes.
                    int length = EnsureValidLength(text);
                    w.Write((byte)length);
                    w.Write(System.Text.Encoding.ASCII.GetBytes(TranslateSpecialChars(text ?? "")), 0, length);
                }
            }
            byte[] bodyBytes = body.ToArray();
            // The size counts the body plus both 2-byte size fields: a 100-byte body gives 104.
            byte[] size = BitConverter.GetBytes((short)(bodyBytes.Length + 4));
            // The size goes out as its own packet first; the body follows with the size repeated
            // at its end. The second write happens only if the first succeeds.
            if (!await WritePacket(size) || !await WritePacket(bodyBytes.Concat(size).ToArray()))
            {
                errorDetail = "Error sending settings. [" + errorDetail + "]";
                return false;
            }
            if (!ReceiveBytes(1, out byte[] responseBuf, null, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
            {
                errorDetail = "Did not receive settings ACK.";
                return false;
            }
            return true;
        }

        private async Task<bool> LoadStrings()
        {
            // The && chain stops at the first failure, so CMD_END_STRINGS is sent only after both
            // string sets were accepted.
            return await SendCommand(CMD_LOAD_STRINGS, "CMD_LOAD_STRINGS")
                && await LoadSingleLineStrs(null, null)
                && await LoadMultiLineStrs(null, null)
                && await SendCommand(CMD_END_STRINGS, "CMD_END_STRINGS");
        }

        /// <summary>Sends the reminder alarm of every periodic report that has one: a count, then year offset, month, day, hour and minute each.</summary>
        private async Task<bool> LoadAutoAlarmTimes()
        {
            // Each alarm is due ReminderInterval minutes before the report's next target date.
            // Only alarms still in the future are kept, earliest first, and at most 255 fit the
            // one-byte count.
            List<DateTime> alarms = Instance.PeriodicReports.Where(rpt => rpt.Enabled && rpt.ReminderEnabled)
                .Select(rpt => rpt.NextTargetDate.AddMinutes(-rpt.ReminderInterval)).Where(time => time > DateTime.Now).OrderBy(time => time).Take(byte.MaxValue).ToList();
            if (!await SendCommand(CMD_LOAD_AUTO_ALARM_TIMES, "CMD_LOAD_AUTO_ALARM_TIMES"))
            {
                return false;
            }
            // Each alarm takes 5 bytes after the count byte, so 3 alarms make a 16-byte packet. An
            // alarm in 2031 sends the year as 31.
            byte[] data = new[] { (byte)alarms.Count }.Concat(alarms.SelectMany(time => new[] { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute })).ToArray();
            if (!await WritePacket(data))
            {
                errorDetail = "Error sending alarm times. [" + errorDetail + "]";
                return false;
            }
            if (!ReceiveBytes(1, out byte[] responseBuf, null, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
            {
                errorDetail = "Did not receive alarm times ACK.";
                return false;
            }
            return true;
        }

        /// <summary>Reads the unit's screen image (2-byte length, then the bytes) into the Screenshots folder.</summary>
        private async Task<bool> GetScreenshot()
        {
            if (!await SendCommand(CMD_GET_SCREENSHOT, "CMD_GET_SCREENSHOT"))
            {
                return false;
            }
            // The length is a little-endian unsigned 16-bit value, so an image is at most 65535
            // bytes. The image is read only after the length arrives.
            if (!ReceiveBytes(2, out byte[] lengthBuf, null, READ_TIMEOUT_LONG) || !ReceiveBytes(BitConverter.ToUInt16(lengthBuf, 0), out byte[] image, null, READ_TIMEOUT_LONG))
            {
                errorDetail = "Timeout waiting for screenshot bytes.";
                return false;
            }
            string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Screenshots")).FullName;
            // The file is named by serial and time to the second, so a second screenshot of the
            // same unit within that second overwrites the first.
            File.WriteAllBytes(Path.Combine(folder, currentUnitSerialNum + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bin"), image);
            return true;
        }

        #endregion

        #region Backup

        /// <summary>Copies the database into the Backup folder and records the time.</summary>
        private void BackupData()
        {
            try
            {
                string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Backup")).FullName;
                // The copy overwrites the earlier backup, so the folder holds only the latest one.
                File.Copy(Path.Combine(DataFolder, DB_FILE_NAME), Path.Combine(folder, DB_FILE_NAME), true);
                // The backup time is recorded only when the copy succeeded; any failure goes to
                // ReportBackupError instead of being thrown.
                Instance.Configuration.LastDbBackup = DateTime.Now;
                Instance.TTDatabase.SaveConfiguration(Instance.Configuration);
            }
            catch (Exception ex)
            {
                ReportBackupError("Error backing up the database", ex);
            }
        }

        /// <summary>Keeps a copy of the application logs with the database backup.</summary>
        private void ArchiveLog()
        {
            try
            {
                string logFolder = Path.Combine(DataFolder, "Logs");
                string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Backup", "Logs")).FullName;
                // A missing Logs folder copies nothing. Only *.log files directly in the folder
                // are copied, each overwriting its earlier copy.
                foreach (string log in Directory.Exists(logFolder) ? Directory.GetFiles(logFolder, "*.log") : new string[0])
                {
                    File.Copy(log, Path.Combine(folder, Path.GetFileName(log)), true);
                }
            }
            catch (Exception ex)
            {
                ReportBackupError("Error archiving the log", ex);
            }
        }

        private void ReportBackupError(string what, Exception ex)
        {
            App.Logger.Log(LogLevel.Trace, what + ": " + ex);
            string msg = what + ". " + ex.Message + "\n\nPlease send the following file to VELTADOR Tech Support for analysis:\n\n" + App.ErrorLogPath + App.HiddenFolderNote;
            // InvokeAsync keeps the caller from waiting on the UI. The open-window check keeps
            // repeated backup errors from stacking more than one message box.
            parentWindow.Dispatcher.InvokeAsync(() =>
            {
                if (!App.IsWindowOpen<AutoMessageBox>(AMB_BACKUP_ERROR))
                {
                    AutoMessageBox.Show(msg, "Temp-Taker®", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AMB_BACKUP_ERROR);
                }
            });
        }

        #endregion

        #region Messages

        private void CloseAutoMessageByName(string name)
        {
            parentWindow.Dispatcher.Invoke(() =>
            {
                // ToList takes a snapshot first because closing a window changes
                // Application.Current.Windows while it is being enumerated.
                foreach (AutoMessageBox box in Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Name == name).ToList())
                {
                    box.Close();
                }
            });
        }

        /// <summary>Shows the current unit as paired and confirmed in the Bluetooth device list.</summary>
        private void ShowUnitPairedOrSynced()
        {
            // Only the first entry with this serial number is updated; with none, nothing changes.
            BleDeviceInfoDisplay display = Instance.BluetoothLEDevices.FirstOrDefault(d => d.TTSerialNum == currentUnit.SerialNum);
            if (display != null)
            {
                display.IsPaired = true;
                display.ConfirmConnection(true);
            }
        }

        #endregion
    }
}
