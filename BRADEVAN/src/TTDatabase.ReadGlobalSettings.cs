/*
 * Loads the single global-settings row from a SQL Server Compact table and turns it into one
 * GlobalSettings object. GetGlobalSettings opens the GlobalSettings table directly on the class's
 * globalConn connection, walking it through its primary-key index, and reads only the first row.
 * Each column is converted to the type the constructor expects, and the values are passed
 * positionally to a very long GlobalSettings constructor. When the table has no row, the same
 * constructor gets a fixed list of factory values instead. Any failure while opening or reading is
 * logged at Trace level with the application version and rethrown, and the reader is closed in
 * every case.
 */
using System;

using System.Data;

using System.Data.SqlServerCe;

using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Returns a built settings object or throws; it never returns null. Both branches of the
        /// row check assign settings, and every exception inside the try is rethrown after logging,
        /// so the final return is reached only with a value.
        /// </summary>
        public GlobalSettings GetGlobalSettings() {

            // Assigned in exactly one of the two branches below. Definite assignment holds at the
            // return because the catch block always rethrows.
            GlobalSettings settings;

            // Declared outside the try so the finally block can close it. It stays null if
            // creating or executing the command throws, which is why the close is guarded.
            SqlCeDataReader reader = null;
            try
            {
                // Only the reader leaves this block. It is read after the command's using scope
                // has ended and is closed in finally.
                using (var command = new SqlCeCommand("GlobalSettings", globalConn)) {

                    // With TableDirect the command text is a table name rather than a SQL
                    // statement, so no query is parsed and the GlobalSettings table is opened as a
                    // whole.
                    command.CommandType = CommandType.TableDirect;
                    // Setting IndexName makes the reader walk rows in primary-key index order. The
                    // row read below is therefore the first by key, not an arbitrary one.
                    command.IndexName = "PK_GlobalSettings";
                
                    // Assigned to the outer variable rather than a using local, so the reader
                    // stays usable past the command block.
                    reader = command.ExecuteReader();
                }




                // Only one Read call is made. An empty table sends control to the factory-defaults
                // branch, and if the table holds several rows, every row after the first in key
                // order is ignored. The defaults are built in memory only; nothing is written back
                // to the table.
                if (reader.Read())
                    {

                        // A column read through a bare cast or Convert call must be non-NULL.
                        // Unboxing DBNull to bool, or passing it to Convert.ToInt16 or ToByte,
                        // throws InvalidCastException, which the catch logs and rethrows. Convert
                        // also range-checks, so a stored 40000 here raises OverflowException
                        // instead of wrapping.
                        short _CorrSessionDuration = Convert.ToInt16((reader)["CorrSessionDuration"]);
                        // A direct bool cast also requires the stored value to be a bit column.
                        // Unboxing a numeric value to bool fails even when the value is 0 or 1.
                        bool _CorrSession2Enabled = (bool)(reader)["CorrSession2Enabled"];
                        bool _CorrSessionAlarmEnabled = (bool)(reader)["CorrSessionAlarmEnabled"];
                        bool _CorrSessionReminderEnabled = (bool)(reader)["CorrSessionReminderEnabled"];
                        short _CorrSessionReminderInterval = Convert.ToInt16((reader)["CorrSessionReminderInterval"]);
                        bool _NotifyOnPurgingExpSession = (bool)(reader)["NotifyOnPurgingExpSession"];
                        short _CorrSessionExpAlarmDuration = Convert.ToInt16((reader)["CorrSessionExpAlarmDuration"]);
                        // Brightness values are narrowed to byte, so any stored value outside 0 to
                        // 255 fails with OverflowException.
                        byte _CorrSessionExpAlarmBright = Convert.ToByte((reader)["CorrSessionExpAlarmBright"]);
                        short _CorrSessionReminderDuration = Convert.ToInt16((reader)["CorrSessionReminderDuration"]);
                        byte _CorrSessionReminderBright = Convert.ToByte((reader)["CorrSessionReminderBright"]);
                        bool _LoadAllItemsProgram = (bool)(reader)["LoadAllItemsProgram"];
                        // Using as string turns a NULL column into null instead of throwing. The
                        // program name can therefore be null here, while the defaults branch
                        // always supplies text.
                        string _AllItemsProgramName = reader["AllItemsProgramName"] as string;
                        // Two NULL policies appear from here on. Written as "is DBNull ||" cast, a
                        // NULL column yields true and short-circuiting skips the cast. Written as
                        // "!is DBNull &&" cast, as on the Tilt lines below, a NULL yields false.
                        // This column reads NULL as true.
                        bool _AllItemsAssignedZonesOnly = (reader)["AllItemsAssignedZonesOnly"] is DBNull || (bool)(reader)["AllItemsAssignedZonesOnly"];
                        bool _EnableAllItemsFilter = (bool)(reader)["EnableAllItemsFilter"];
                        string _FilteredItemsProgramName = reader["FilteredItemsProgramName"] as string;
                        bool _AutoNameCalendarPrograms = (bool)(reader)["AutoNameCalendarPrograms"];
                        bool _TiltEnableActiveTemps = !((reader)["TiltEnableActiveTemps"] is DBNull) && (bool)(reader)["TiltEnableActiveTemps"];
                        bool _TiltTempReminderEnabled = !((reader)["TiltTempReminderEnabled"] is DBNull) && (bool)(reader)["TiltTempReminderEnabled"];
                        // A guarded numeric column uses a ternary: a NULL gives the literal
                        // fallback, here 60, and only a non-NULL value goes through
                        // Convert.ToInt16.
                        short _TiltTempReminderInterval = reader["TiltTempReminderInterval"] is DBNull ? (short)60 : Convert.ToInt16((reader)["TiltTempReminderInterval"]);
                        bool _TiltExpReminderEnabled = (bool)(reader)["TiltExpReminderEnabled"];
                        // The interval, discard, purge-notify and reminder columns in this run are
                        // unguarded again and throw on NULL.
                        short _TiltExpReminderInterval = Convert.ToInt16((reader)["TiltExpReminderInterval"]);
                        bool _AutoDiscardWhenTiltExpires = (bool)(reader)["AutoDiscardWhenTiltExpires"];
                        bool _NotifyOnPurgingExpTilt = (bool)(reader)["NotifyOnPurgingExpTilt"];
                        short _TiltReminderDuration = Convert.ToInt16((reader)["TiltReminderDuration"]);
                        byte _TiltReminderBright = Convert.ToByte((reader)["TiltReminderBright"]);
                        short _TtReminderDuration = Convert.ToInt16((reader)["TtReminderDuration"]);
                        byte _TtReminderBright = Convert.ToByte((reader)["TtReminderBright"]);
                        bool _EnableOverdueTtAlarm = (bool)(reader)["EnableOverdueTtAlarm"];
                        // This interval is a byte while the neighbouring duration is a short, so
                        // the interval overflows above 255, whereas the duration accepts up to
                        // 32767.
                        byte _OverdueTtAlarmInterval = Convert.ToByte((reader)["OverdueTtAlarmInterval"]);
                        short _OverdueTtAlarmDuration = Convert.ToInt16((reader)["OverdueTtAlarmDuration"]);
                        byte _OverdueTtAlarmBright = Convert.ToByte((reader)["OverdueTtAlarmBright"]);
                        short _MinSecsBetweenInRange = Convert.ToInt16((reader)["MinSecsBetweenInRange"]);
                        short _MinSecsToCorrectOutOfRange = Convert.ToInt16((reader)["MinSecsToCorrectOutOfRange"]);
                        // These format and resolution codes are stored and passed on as raw bytes;
                        // this method gives them no meaning and checks no range beyond the byte
                        // limit.
                        byte _HTempRes = Convert.ToByte((reader)["HTempRes"]);
                        byte _HTempUnits = Convert.ToByte((reader)["HTempUnits"]);
                        byte _HTimeFormat = Convert.ToByte((reader)["HTimeFormat"]);
                        byte _HTimeRes = Convert.ToByte((reader)["HTimeRes"]);
                        bool _RequirePinToLogin = (bool)(reader)["RequirePinToLogin"];
                        bool _RequireSupPin4CorrItems = (bool)(reader)["RequireSupPin4CorrItems"];
                        // The LCD, calibration, keypad and PIN columns in this run are all read as
                        // booleans, and all of them must be non-NULL.
                        bool _LcdBrightness = (bool)(reader)["LcdBrightness"];
                        bool _LcdContrast = (bool)(reader)["LcdContrast"];
                        bool _CalibrateProbe = (bool)(reader)["CalibrateProbe"];
                        bool _RestoreFactCalibration = (bool)(reader)["RestoreFactCalibration"];
                        bool _PinKeypadSound = (bool)(reader)["PinKeypadSound"];
                        bool _ResetPin = (bool)(reader)["ResetPin"];
                        // ProbeType and Bluetooth are the only guarded columns in this block, and
                        // both read NULL as false.
                        bool _ProbeType = !((reader)["ProbeType"] is DBNull) && (bool)(reader)["ProbeType"];
                        bool _Bluetooth = !((reader)["Bluetooth"] is DBNull) && (bool)(reader)["Bluetooth"];
                        string _ReportTitle = reader["ReportTitle"] as string;
                        string _ReportSubtitle = reader["ReportSubtitle"] as string;
                        // Title and subtitle may be null through as string. The layout byte is
                        // unguarded and must be present.
                        byte _ReportPageLayout = Convert.ToByte((reader)["ReportPageLayout"]);
                        bool _ShowPowerOff = (bool)(reader)["ShowPowerOff"];
                        bool _ShowLogInOut = (bool)(reader)["ShowLogInOut"];
                        bool _ShowChecklists = (bool)(reader)["ShowChecklists"];
                        bool _ShowActiveTiltPeriods = (bool)(reader)["ShowActiveTiltPeriods"];
                        bool _ShowCorrectiveSessions = (bool)(reader)["ShowCorrectiveSessions"];
                        bool _ShowTakeTemps = (bool)(reader)["ShowTakeTemps"];
                        // Among the Show flags only these two are guarded, each reading NULL as
                        // false. The other Show columns throw on NULL.
                        bool _ShowCookingSessions = !((reader)["ShowCookingSessions"] is DBNull) && (bool)(reader)["ShowCookingSessions"];
                        bool _ShowCoolingSessions = !((reader)["ShowCoolingSessions"] is DBNull) && (bool)(reader)["ShowCoolingSessions"];
                        bool _ShowSpotCheckTemps = (bool)(reader)["ShowSpotCheckTemps"];
                        bool _ShowTimer = (bool)(reader)["ShowTimer"];
                        bool _ShowClock = (bool)(reader)["ShowClock"];
                        bool _ShowSettings = (bool)(reader)["ShowSettings"];
                        bool _ShowViewTempData = (bool)(reader)["ShowViewTempData"];
                        bool _ShowInfoStatistics = (bool)(reader)["ShowInfoStatistics"];
                        // Minutes and seconds are kept as separate bytes. They are neither
                        // combined nor normalised, so a stored 75 seconds passes through
                        // unchanged.
                        byte _AutoOffTimerMins = Convert.ToByte((reader)["AutoOffTimerMins"]);
                        byte _AutoOffTimerSecs = Convert.ToByte((reader)["AutoOffTimerSecs"]);
                        bool _PreventAutoOffSpot = (bool)(reader)["PreventAutoOffSpot"];
                        bool _PreventAutoOffTimer = (bool)(reader)["PreventAutoOffTimer"];
                        bool _PreventAutoOffClock = (bool)(reader)["PreventAutoOffClock"];
                        // Both power-save values are unguarded. A stored 300 fits the short timer
                        // field, but 300 in the byte reduction column would overflow.
                        byte _PowerSaveReduction = Convert.ToByte((reader)["PowerSaveReduction"]);
                        short _PowerSaveTimerSecs = Convert.ToInt16((reader)["PowerSaveTimerSecs"]);
                        bool _EnableAutoOffTimer = (bool)reader["EnableAutoOffTimer"];
                        bool _EnablePowerSaveTimer = (bool)reader["EnablePowerSaveTimer"];
                        // Null, empty and whitespace-only titles all fall back to Users, so a
                        // stored "   " becomes Users. Any other text is used as stored,
                        // surrounding spaces included. The column is read twice, once to test and
                        // once to use.
                        string _LogInScreenTitle = (string.IsNullOrWhiteSpace(reader["LogInScreenTitle"] as string) ? "Users" : reader["LogInScreenTitle"] as string);
                        // These feature switches and the load-scope byte are unguarded and must be
                        // non-NULL.
                        bool _EnableCalendarPrograms = (bool)reader["EnableCalendarPrograms"];
                        bool _EnableChecklists = (bool)reader["EnableChecklists"];
                        bool _EnableCategories = (bool)reader["EnableCategories"];
                        bool _EnableTempGroupReminders = (bool)reader["EnableTempGroupReminders"];
                        bool _EnableProgramGroups = (bool)reader["EnableProgramGroups"];
                        byte _CalProgramLoadScope = Convert.ToByte(reader["CalProgramLoadScope"]);
                        // The string column below comes through as string and may be null. The
                        // four hour and minute bytes after it are unguarded and must be present.
                        string _SubwayFranchise = reader["SubwayFranchise"] as string;
                        byte _SubwayAmTargetHour = Convert.ToByte(reader["SubwayAmTargetHour"]);
                        byte _SubwayAmTargetMin = Convert.ToByte(reader["SubwayAmTargetMin"]);
                        byte _SubwayPmTargetHour = Convert.ToByte(reader["SubwayPmTargetHour"]);
                        byte _SubwayPmTargetMin = Convert.ToByte(reader["SubwayPmTargetMin"]);
                        // These two flags read NULL as false.
                        bool _SubwayAutoSave = !(reader["SubwayAutoSave"] is DBNull) && (bool)reader["SubwayAutoSave"];
                        bool _SubwayAutoEmail = !(reader["SubwayAutoEmail"] is DBNull) && (bool)reader["SubwayAutoEmail"];
                        // Each icon column is a binary value. A NULL maps to null; otherwise the
                        // bytes are cast to byte[] and passed to GetString, and the string result
                        // is what the settings object stores. A non-binary value in the column
                        // would fail the byte[] cast.
                        string _IconBytes1 = (reader)["IconBytes1"] is DBNull ? null : GetString((byte[])reader["IconBytes1"]);
                        string _IconBytes2 = (reader)["IconBytes2"] is DBNull ? null : GetString((byte[])reader["IconBytes2"]);
                        string _IconBytes3 = (reader)["IconBytes3"] is DBNull ? null : GetString((byte[])reader["IconBytes3"]);
                        string _IconBytes4 = (reader)["IconBytes4"] is DBNull ? null : GetString((byte[])reader["IconBytes4"]);
                        string _IconBytes5 = (reader)["IconBytes5"] is DBNull ? null : GetString((byte[])reader["IconBytes5"]);
                        string _IconBytes6 = (reader)["IconBytes6"] is DBNull ? null : GetString((byte[])reader["IconBytes6"]);
                        // From here most feature switches are guarded and read NULL as false, so a
                        // row with these columns NULL still loads.
                        bool _EnableTempMethodOpts =  !(reader["EnableTempMethodOpts"] is DBNull) && (bool)reader["EnableTempMethodOpts"];
                        bool _EnableMultiProcProgs =  !(reader["EnableMultiProcProgs"] is DBNull) && (bool)reader["EnableMultiProcProgs"];
                        bool _EnableHoldingGroups = !(reader["EnableHoldingGroups"] is DBNull) && (bool)reader["EnableHoldingGroups"];
                        bool _EnableCookingGroups = !(reader["EnableCookingGroups"] is DBNull) && (bool)reader["EnableCookingGroups"];
                        bool _EnableCoolingGroups = !(reader["EnableCoolingGroups"] is DBNull) && (bool)reader["EnableCoolingGroups"];
                        bool _EnableTiltGroups = !(reader["EnableTiltGroups"] is DBNull) && (bool)reader["EnableTiltGroups"];
                        bool _DownloadProcSymbols = !(reader["DownloadProcSymbols"] is DBNull) && (bool)reader["DownloadProcSymbols"];
                        bool _AutoEndCooking = !(reader["AutoEndCooking"] is DBNull) && (bool)reader["AutoEndCooking"];
                        // A NULL cooking period falls back to 4, the same value the defaults
                        // branch passes at this position.
                        byte _CookingPeriodHours = reader["CookingPeriodHours"] is DBNull ? (byte)4 : Convert.ToByte(reader["CookingPeriodHours"]);
                        bool _NotifyOnPurgingCooking = !(reader["NotifyOnPurgingCooking"] is DBNull) && (bool)reader["NotifyOnPurgingCooking"];
                        // CoolReminderEnabled reads NULL as true, unlike most of the guarded
                        // switches around it. The cooling fallbacks from here to the reheat value
                        // (true, 28, 30, 5, 4 and 73.89) are the same values the defaults branch
                        // passes, so a row with these columns NULL loads them exactly like an
                        // empty table.
                        bool _CoolReminderEnabled = (reader["CoolReminderEnabled"] is DBNull || (bool)reader["CoolReminderEnabled"]);
                        short _CoolReminderInterval = reader["CoolReminderInterval"] is DBNull ? (short)28 : Convert.ToInt16(reader["CoolReminderInterval"]);
                        short _CoolReminderDuration = reader["CoolReminderDuration"] is DBNull ? (short)30 : Convert.ToInt16(reader["CoolReminderDuration"]);
                        byte _CoolReminderBrightness = reader["CoolReminderBrightness"] is DBNull ? (byte)5 : Convert.ToByte(reader["CoolReminderBrightness"]);
                        byte _CoolingPurgeHours = reader["CoolingPurgeHours"] is DBNull ? (byte)4 : Convert.ToByte(reader["CoolingPurgeHours"]);
                        bool _NotifyOnPurgingCooling = !(reader["NotifyOnPurgingCooling"] is DBNull) && (bool)reader["NotifyOnPurgingCooling"];
                        // Convert.ToSingle is used for a non-NULL value; the literal fallback is
                        // taken as given.
                        float _CoolReheatOptTemp = reader["CoolReheatOptTemp"] is DBNull ? 73.89F : Convert.ToSingle(reader["CoolReheatOptTemp"]);
                        // The email, auto-report and auto-import fallbacks from here on match the
                        // defaults branch position by position.
                        bool _EnableAutoEmail = !(reader["EnableAutoEmail"] is DBNull) && (bool)reader["EnableAutoEmail"];
                        byte _EmailProvider = reader["EmailProvider"] is DBNull ? (byte)0 : Convert.ToByte(reader["EmailProvider"]);
                        string _EmailServer = reader["EmailServer"] as string;
                        // The port is widened to int, unlike the byte and short fields around it.
                        // A NULL gives 0.
                        int _EmailPort = reader["EmailPort"] is DBNull ? 0 : Convert.ToInt32(reader["EmailPort"]);
                        string _EmailAccount = reader["EmailAccount"] as string;
                        // UseSsl reads NULL as true, while the Windows-credentials flag below
                        // reads NULL as false.
                        bool _UseSsl = reader["UseSsl"] is DBNull || (bool)reader["UseSsl"];
                        bool _UseWindowsCredentials = !(reader["UseWindowsCredentials"] is DBNull) && (bool)reader["UseWindowsCredentials"];
                        string _EmailToAddress = reader["EmailToAddress"] as string;
                        // A NULL here sets the disable flag to true, and the defaults branch
                        // passes true as well.
                        bool _DisableAutoReport = reader["DisableAutoReport"] is DBNull || (bool)reader["DisableAutoReport"];
                        bool _AutoReportAfterSync = !(reader["AutoReportAfterSync"] is DBNull) && (bool)reader["AutoReportAfterSync"];
                        bool _AutoReportAtInterval = !(reader["AutoReportAtInterval"] is DBNull) && (bool)reader["AutoReportAtInterval"];
                        // var infers bool here just as the explicit declarations do. The NULL
                        // policy still differs line by line: Weekly and Current read NULL as true,
                        // and Daily and Monthly read it as false.
                        var _AutoReportDaily = !(reader["AutoReportDaily"] is DBNull) && (bool)reader["AutoReportDaily"];
                        var _AutoReportWeekly = reader["AutoReportWeekly"] is DBNull || (bool)reader["AutoReportWeekly"];
                        var _AutoReportMonthly = !(reader["AutoReportMonthly"] is DBNull) && (bool)reader["AutoReportMonthly"];
                        var _AutoReportCurrent = reader["AutoReportCurrent"] is DBNull || (bool)reader["AutoReportCurrent"];
                        // Hour, minute and the AM flag are stored as three separate parts with
                        // fallbacks 5, 0 and false. Nothing checks that the hour falls within a
                        // 12-hour range.
                        byte _AutoReportHour = reader["AutoReportHour"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoReportHour"]);
                        byte _AutoReportMin = reader["AutoReportMin"] is DBNull ? (byte)0 : Convert.ToByte(reader["AutoReportMin"]);
                        bool _AutoReportAM = !(reader["AutoReportAM"] is DBNull) && (bool)reader["AutoReportAM"];
                        // Month-week index, weekday and day type are raw bytes with fallbacks 4, 5
                        // and 5; this method does not interpret them.
                        byte _AutoReportMonthWeekIndex = reader["AutoReportMonthWeekIndex"] is DBNull ? (byte)4 : Convert.ToByte(reader["AutoReportMonthWeekIndex"]);
                        byte _AutoReportWeekday = reader["AutoReportWeekday"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoReportWeekday"]);
                        byte _AutoReportDayType = reader["AutoReportDayType"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoReportDayType"]);
                        bool _AutoReportSave = !(reader["AutoReportSave"] is DBNull) && (bool)reader["AutoReportSave"];
                        // Both report paths are nullable strings and are not validated here.
                        string _AutoReportLocalPath = reader["AutoReportLocalPath"] as string;
                        string _AutoReportCloudPath = reader["AutoReportCloudPath"] as string;
                        bool _AutoReportCloud = !(reader["AutoReportCloud"] is DBNull) && (bool)reader["AutoReportCloud"];
                        // Local reads NULL as true and Cloud reads it as false, so a row with both
                        // NULL yields Local true and Cloud false.
                        bool _AutoReportLocal = reader["AutoReportLocal"] is DBNull || (bool)reader["AutoReportLocal"];
                        bool _EmailReportView = !(reader["EmailReportView"] is DBNull) && (bool)reader["EmailReportView"];
                        // In both the email trio and the save trio, the supervisor view reads NULL
                        // as true and the other two read it as false.
                        bool _EmailSupervisorView = reader["EmailSupervisorView"] is DBNull || (bool)reader["EmailSupervisorView"];
                        bool _EmailSummaryView = !(reader["EmailSummaryView"] is DBNull) && (bool)reader["EmailSummaryView"];
                        bool _SaveReportView = !(reader["SaveReportView"] is DBNull) && (bool)reader["SaveReportView"];
                        bool _SaveSupervisorView = reader["SaveSupervisorView"] is DBNull || (bool)reader["SaveSupervisorView"];
                        bool _SaveSummaryView = !(reader["SaveSummaryView"] is DBNull) && (bool)reader["SaveSummaryView"];

                        // The auto-import block mirrors the auto-report schedule column for column
                        // with the same fallbacks, plus an interval that falls back to 1.
                        bool _AutoImportSettings = !(reader["AutoImportSettings"] is DBNull) && (bool)reader["AutoImportSettings"];
                        var _AutoImportLocal = reader["AutoImportLocal"] is DBNull || (bool)reader["AutoImportLocal"];
                        var _AutoImportCloud = !(reader["AutoImportCloud"] is DBNull) && (bool)reader["AutoImportCloud"];
                        string _AutoImportLocalPath = reader["AutoImportLocalPath"] as string;
                        string _AutoImportCloudPath = reader["AutoImportCloudPath"] as string;
                        bool _AutoImportUsers = !(reader["AutoImportUsers"] is DBNull) && (bool)reader["AutoImportUsers"];
                        byte _AutoImportInterval = reader["AutoImportInterval"] is DBNull ? (byte)1 : Convert.ToByte(reader["AutoImportInterval"]);
                        byte _AutoImportHour = reader["AutoImportHour"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoImportHour"]);
                        byte _AutoImportMin = reader["AutoImportMin"] is DBNull ? (byte)0 : Convert.ToByte(reader["AutoImportMin"]);
                        bool _AutoImportAM = !(reader["AutoImportAM"] is DBNull) && (bool)reader["AutoImportAM"];
                        byte _AutoImportMonthWeekIndex = reader["AutoImportMonthWeekIndex"] is DBNull ? (byte)4 : Convert.ToByte(reader["AutoImportMonthWeekIndex"]);
                        byte _AutoImportWeekday = reader["AutoImportWeekday"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoImportWeekday"]);
                        byte _AutoImportDayType = reader["AutoImportDayType"] is DBNull ? (byte)5 : Convert.ToByte(reader["AutoImportDayType"]);

                        // Each timer name falls back to its numbered label when null, empty or
                        // whitespace, so Timer2Name holding an empty string yields Timer 2.
                        string _Timer1Name = string.IsNullOrWhiteSpace(reader["Timer1Name"] as string) ? "Timer 1" : reader["Timer1Name"] as string;
                        string _Timer2Name = string.IsNullOrWhiteSpace(reader["Timer2Name"] as string) ? "Timer 2" : reader["Timer2Name"] as string;
                        string _Timer3Name = string.IsNullOrWhiteSpace(reader["Timer3Name"] as string) ? "Timer 3" : reader["Timer3Name"] as string;

                        // These reminder and import flags read NULL as true, and the reminder
                        // interval falls back to 60.
                        var _AutoReportReminderEnabled = reader["AutoReportReminderEnabled"] is DBNull || (bool)reader["AutoReportReminderEnabled"];
                        short _AutoReportReminderInterval = reader["AutoReportReminderInterval"] is DBNull ? (short)60 : Convert.ToInt16(reader["AutoReportReminderInterval"]);
                        var _AutoImportReminderEnabled = reader["AutoImportReminderEnabled"] is DBNull || (bool)reader["AutoImportReminderEnabled"];
                        bool _AutoImportAutoImport = reader["AutoImportAutoImport"] is DBNull || (bool)reader["AutoImportAutoImport"];
                        bool _AutoImportAutoReport = reader["AutoImportAutoReport"] is DBNull || (bool)reader["AutoImportAutoReport"];
                        bool _AutoImportSubtitle = reader["AutoImportSubtitle"] is DBNull || (bool)reader["AutoImportSubtitle"];
                        // The two Sftp flags read NULL as false.
                        bool _SftpEnabled = !(reader["SftpEnabled"] is DBNull) && (bool)reader["SftpEnabled"];
                        bool _SftpVerifiedQuesAns = !(reader["SftpVerifiedQuesAns"] is DBNull) && (bool)reader["SftpVerifiedQuesAns"];
                        string _ProgGroupsTitle = reader["ProgGroupsTitle"] as string;
                        // The cloud registration strings may each be null. Nothing here checks
                        // that they are filled in when the registered flag is true.
                        bool _TempCloudRegistered = !(reader["TempCloudRegistered"] is DBNull) && (bool)reader["TempCloudRegistered"];
                        string _TempCloudName = reader["TempCloudName"] as string;
                        string _TempCloudOwner = reader["TempCloudOwner"] as string;
                        string _TempCloudUUID = reader["TempCloudUUID"] as string;
                        string _TempCloudToken = reader["TempCloudToken"] as string;
                        // These two values are not read from the row. Every call passes true and
                        // false for them, whatever the table holds, and the defaults branch passes
                        // the same pair.
                        var _AutoSaveOnUpload = true;
                        var _AutoDeleteOnUpload = false;
                    
                        bool _HideSupervisorData = !(reader["HideSupervisorData"] is DBNull) && (bool)reader["HideSupervisorData"];
                        // AppScale is unguarded: a NULL makes Convert.ToSingle throw
                        // InvalidCastException, whereas the defaults branch passes 1 at this
                        // position.
                        var _appScale = Convert.ToSingle(reader["AppScale"]); 
                        // This flag and every remaining mode switch through PrepPalEnabled read
                        // NULL as false.
                        bool _IsPrepNTemp = !(reader["IsPrepNTemp"] is DBNull) && (bool)reader["IsPrepNTemp"];
                        var _StartCookWhenBelowTemp = !(reader["StartCookWhenBelowTemp"] is DBNull) && (bool)reader["StartCookWhenBelowTemp"];
                        var _EnableVeltadorMonitor = !(reader["EnableVeltadorMonitor"] is DBNull) && (bool)reader["EnableVeltadorMonitor"];
                        // The seven weekday flags are read independently, each counting NULL as
                        // false, so a row with all seven NULL leaves every day off.
                        var _VeltadorMonitorMonday = !(reader["VeltadorMonitorMonday"] is DBNull) && (bool)reader["VeltadorMonitorMonday"];
                        var _VeltadorMonitorTuesday = !(reader["VeltadorMonitorTuesday"] is DBNull) && (bool)reader["VeltadorMonitorTuesday"];
                        var _VeltadorMonitorWednesday = !(reader["VeltadorMonitorWednesday"] is DBNull) && (bool)reader["VeltadorMonitorWednesday"];
                        var _VeltadorMonitorThursday = !(reader["VeltadorMonitorThursday"] is DBNull) && (bool)reader["VeltadorMonitorThursday"];
                        var _VeltadorMonitorFriday = !(reader["VeltadorMonitorFriday"] is DBNull) && (bool)reader["VeltadorMonitorFriday"];
                        var _VeltadorMonitorSaturday = !(reader["VeltadorMonitorSaturday"] is DBNull) && (bool)reader["VeltadorMonitorSaturday"];
                        var _VeltadorMonitorSunday = !(reader["VeltadorMonitorSunday"] is DBNull) && (bool)reader["VeltadorMonitorSunday"];
                        // var infers string here, and a NULL column gives null.
                        var _VeltadorMonitorStationId = reader["VeltadorMonitorStationId"] as string;
                        var _VeltadorMonitorUseMachName = !(reader["VeltadorMonitorUseMachName"] is DBNull) && (bool)reader["VeltadorMonitorUseMachName"];
                        // A NULL refresh interval falls back to 5, while the defaults branch
                        // passes 15 at this position, so an empty table and a NULL column give
                        // different values.
                        byte _VeltadorMonitorRefreshInterval =  reader["VeltadorMonitorRefreshInterval"] is DBNull ? (byte)5 : Convert.ToByte(reader["VeltadorMonitorRefreshInterval"]);
                        bool _AutoImportEmailAcct = !(reader["AutoImportEmailAcct"] is DBNull) && (bool)reader["AutoImportEmailAcct"];
                        bool _AutoImportIan = !(reader["AutoImportIan"] is DBNull) && (bool)reader["AutoImportIan"];
                        bool _IsRawTemp = !(reader["IsRawTemp"] is DBNull) && (bool)reader["IsRawTemp"];
                        // A NULL falls back to 127, the same value the defaults branch passes. The
                        // byte is stored as is.
                        var _ProgRemAlarmWeekdays = reader["ProgRemAlarmWeekdays"] is DBNull ? (byte)127 : Convert.ToByte(reader["ProgRemAlarmWeekdays"]);
                        bool _BTAutoOff = !(reader["BTAutoOff"] is DBNull) && (bool)reader["BTAutoOff"];
                        // From here the local names drop the leading underscore and do not always
                        // match their columns: DemoModeOn comes from IsDemoMode, and IsFacCalMode
                        // below comes from IsFactCalMode.
                        var DemoModeOn = !(reader["IsDemoMode"] is DBNull) && (bool)reader["IsDemoMode"];
                        var AutoClearDemoData = !(reader["AutoClearDemoData"] is DBNull) && (bool)reader["AutoClearDemoData"];
                        // A NULL here falls back to 20.
                        short AutoClearCount = reader["AutoClearCount"] is DBNull ? (short)20 : Convert.ToInt16(reader["AutoClearCount"]);
                        var IsFacCalMode = !(reader["IsFactCalMode"] is DBNull) && (bool)reader["IsFactCalMode"];
                        // A NULL here also falls back to 20. The factory-defaults branch passes 30
                        // for this position instead.
                        short TempStabilityElapsedTime = reader["TempStabilityElapsedTime"] is DBNull ? (short)20 : Convert.ToInt16(reader["TempStabilityElapsedTime"]);
                        bool TiltShowExpTime = !(reader["TiltShowExpTime"] is DBNull) && (bool)reader["TiltShowExpTime"];
                        bool IsPrepPal = !(reader["IsPrepPal"] is DBNull) && (bool)reader["IsPrepPal"];
                        bool PrepPalEnabled = !(reader["PrepPalEnabled"] is DBNull) && (bool)reader["PrepPalEnabled"];
                        // TempTakerEnabled reads NULL as true, unlike the three flags just above
                        // it. The defaults branch also passes true.
                        bool TempTakerEnabled = reader["TempTakerEnabled"] is DBNull || (bool)reader["TempTakerEnabled"];

                        // Arguments are positional and must follow the constructor's parameter
                        // order exactly. Many neighbouring parameters share a type, so swapping
                        // two bools or two shorts compiles without error and stores the wrong
                        // setting. A new column needs a new local above, an argument in the
                        // matching slot here, and a value at the same slot in the defaults call
                        // below.
                        settings = new GlobalSettings(
                        _CorrSessionDuration,
                        _CorrSession2Enabled,
                        _CorrSessionAlarmEnabled,
                        _CorrSessionReminderEnabled,
                        _CorrSessionReminderInterval,
                        _NotifyOnPurgingExpSession,
                        _CorrSessionExpAlarmDuration,
                        _CorrSessionExpAlarmBright,
                        _CorrSessionReminderDuration,
                        _CorrSessionReminderBright,
                        _LoadAllItemsProgram,
                        _AllItemsProgramName, 
                        _AllItemsAssignedZonesOnly,
                        _EnableAllItemsFilter,
                        _FilteredItemsProgramName,
                        _AutoNameCalendarPrograms,
                        _TiltEnableActiveTemps,
                        _TiltTempReminderEnabled,
                        _TiltTempReminderInterval,
                        _TiltExpReminderEnabled,
                        _TiltExpReminderInterval,
                        _AutoDiscardWhenTiltExpires,
                        _NotifyOnPurgingExpTilt,
                        _TiltReminderDuration,
                        _TiltReminderBright,
                        _TtReminderDuration,
                        _TtReminderBright,
                        _EnableOverdueTtAlarm,
                        _OverdueTtAlarmInterval,
                        _OverdueTtAlarmDuration,
                        _OverdueTtAlarmBright,
                        _MinSecsBetweenInRange,
                        _MinSecsToCorrectOutOfRange,
                        _HTempRes,
                        _HTempUnits,
                        _HTimeFormat,
                        _HTimeRes,
                        _RequirePinToLogin,
                        _RequireSupPin4CorrItems,
                        _LcdBrightness,
                        _LcdContrast,
                        _CalibrateProbe,
                        _RestoreFactCalibration,
                        _PinKeypadSound,
                        _ResetPin,
                        _ProbeType, 
                        _Bluetooth,
                        _ReportTitle, 
                        _ReportSubtitle,
                        _ReportPageLayout,
                        _ShowPowerOff,
                        _ShowLogInOut,
                        _ShowChecklists,
                        _ShowActiveTiltPeriods,
                        _ShowCorrectiveSessions,
                        _ShowTakeTemps,
                        _ShowCookingSessions, 
                        _ShowCoolingSessions,
                        _ShowSpotCheckTemps,
                        _ShowTimer,
                        _ShowClock,
                        _ShowSettings,
                        _ShowViewTempData,
                        _ShowInfoStatistics,
                        _AutoOffTimerMins,
                        _AutoOffTimerSecs,
                        _PreventAutoOffSpot,
                        _PreventAutoOffTimer,
                        _PreventAutoOffClock,
                        _PowerSaveReduction,
                        _PowerSaveTimerSecs,
                        _EnableAutoOffTimer,
                        _EnablePowerSaveTimer,
                        _LogInScreenTitle, 
                        _EnableCalendarPrograms, 
                        _EnableChecklists, 
                        _EnableCategories, 
                        _EnableTempGroupReminders, 
                        _EnableProgramGroups,
                        _CalProgramLoadScope,
                        _SubwayFranchise,
                        _SubwayAmTargetHour,
                        _SubwayAmTargetMin,
                        _SubwayPmTargetHour,
                        _SubwayPmTargetMin,
                        _SubwayAutoSave,
                        _SubwayAutoEmail,
                        _IconBytes1, 
                        _IconBytes2,
                        _IconBytes3,
                        _IconBytes4,
                        _IconBytes5, 
                        _IconBytes6, 
                        _EnableTempMethodOpts,
                        _EnableMultiProcProgs,
                        _EnableHoldingGroups,
                        _EnableCookingGroups,
                        _EnableCoolingGroups,
                        _EnableTiltGroups,
                        _DownloadProcSymbols, 
                        _AutoEndCooking, 
                        _CookingPeriodHours, 
                        _NotifyOnPurgingCooking,
                        _CoolReminderEnabled, 
                        _CoolReminderInterval, 
                        _CoolReminderDuration, 
                        _CoolReminderBrightness, 
                        _CoolingPurgeHours, 
                        _NotifyOnPurgingCooling,
                        _CoolReheatOptTemp,
                        _EnableAutoEmail,
                        _EmailProvider,
                        _EmailServer,
                        _EmailPort,
                        _EmailAccount,
                        _UseSsl,
                        _UseWindowsCredentials,
                        _EmailToAddress,
                        _DisableAutoReport,
                        _AutoReportAfterSync,
                        _AutoReportAtInterval,
                        _AutoReportDaily,
                        _AutoReportWeekly,
                        _AutoReportMonthly,
                        _AutoReportCurrent,
                        _AutoReportHour,
                        _AutoReportMin,
                        _AutoReportAM,
                        _AutoReportMonthWeekIndex,
                        _AutoReportWeekday,
                        _AutoReportDayType,
                        _AutoReportSave,
                        _AutoReportLocalPath,
                        _AutoReportCloudPath,
                        _AutoReportCloud,
                        _AutoReportLocal,
                        _EmailReportView,
                        _EmailSupervisorView,
                        _EmailSummaryView,
                        _SaveReportView,
                        _SaveSupervisorView,
                        _SaveSummaryView,
                        _AutoImportSettings,
                        _AutoImportLocal,
                        _AutoImportCloud,
                        _AutoImportLocalPath,
                        _AutoImportCloudPath,
                        _AutoImportUsers,
                        _AutoImportInterval,
                        _AutoImportHour,
                        _AutoImportMin,
                        _AutoImportAM,
                        _AutoImportMonthWeekIndex,
                        _AutoImportWeekday,
                        _AutoImportDayType,
                        _Timer1Name,
                        _Timer2Name,
                        _Timer3Name,
                        _AutoReportReminderEnabled,
                        _AutoReportReminderInterval,
                        _AutoImportReminderEnabled,
                        _AutoImportAutoImport,
                        _AutoImportAutoReport,
                        _AutoImportSubtitle,
                        _SftpEnabled,
                        _SftpVerifiedQuesAns,
                        _ProgGroupsTitle,
                        _TempCloudRegistered,
                        _TempCloudName,
                        _TempCloudOwner,
                        _TempCloudUUID,
                        _TempCloudToken,
                        _AutoSaveOnUpload,
                        _AutoDeleteOnUpload,
                        _HideSupervisorData,
                        _appScale,
                        _IsPrepNTemp,
                        _StartCookWhenBelowTemp,
                        _EnableVeltadorMonitor,
                        _VeltadorMonitorMonday,
                        _VeltadorMonitorTuesday,
                        _VeltadorMonitorWednesday,
                        _VeltadorMonitorThursday,
                        _VeltadorMonitorFriday,
                        _VeltadorMonitorSaturday,
                        _VeltadorMonitorSunday,
                        _VeltadorMonitorStationId,
                        _VeltadorMonitorUseMachName,
                        _VeltadorMonitorRefreshInterval,
                        _AutoImportEmailAcct,
                        _AutoImportIan, 
                        _IsRawTemp, 
                        _ProgRemAlarmWeekdays,
                        _BTAutoOff, DemoModeOn ,AutoClearDemoData, AutoClearCount,
                        IsFacCalMode,TempStabilityElapsedTime,TiltShowExpTime,IsPrepPal,PrepPalEnabled,TempTakerEnabled);
                    }
                    else
                        settings = new GlobalSettings((short)10, true, false, true, (short)3, true, (short)30, (byte)5, (short)30, (byte)5, true, "All Items", false, true, "Filtered Items", false, false, false, (short)60, false, (short)15, true, false, (short)30, (byte)5, (short)30, (byte)5, true, (byte)5, (short)180, (byte)5, (short)10, (short)60, (byte)1, (byte)1, (byte)0, (byte)2, false, false, false, true, true, true, true, true, true, true, "Restaurant/Cafeteria Name", null, 0, false, false, false, false, true, true, false, false, true, false, false, true, false, false, 2, 0, false, false, false, 50, (short)10, true, true, "Users", false, false, false, false, false, (byte)0, null, (byte)9, (byte)0, (byte)3, (byte)0, false, false, null, null, null, null, null, null, false, false, false, false, false, false, true, false, (byte)4, false, true, (short)28, (short)30, (byte)5, (byte)4, false, 73.89F, false, 0, null, 0, null, true, false, null, true, false, false, false, true, false, true, 5, 0, false, 4, 5, 5, false, null, null, false, true, false, true, false, false, true, false, false, true, false, null, null, false, 1, 5, 0, false, 4, 5, 5, "Timer 1", "Timer 2", "Timer 3", true, (short)60, true, true, true, false, false, false, "Program Groups", false, null, null, null, null,true,false,true,1F,false,false,false,false,false,false,false,false,false,false,null,false,15, false, false, false, 127, false, false, false,(short)20, false,(short)30, false, false,false,true);
            }
            catch (Exception ex)
            {
                // The log entry is the current version number, a spaced dash, then the full
                // exception text, written at Trace level. A throw without an operand rethrows the
                // original exception with its stack trace, so callers still receive the failure.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                // Runs after a successful read, after the defaults branch and after a rethrow
                // alike. The null check covers failures that happen before ExecuteReader returns.
                if (reader != null)
                    reader.Close();
            }
            // Reached only when one of the two branches assigned settings.
            return settings;
        }
    }
}
