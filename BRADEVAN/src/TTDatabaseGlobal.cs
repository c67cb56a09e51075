/*
 * Writes the application's global settings into the single GlobalSettings row of the SQL Server
 * Compact global database, after first bumping and saving the shared configuration record held by
 * Repository.Instance. SaveGlobalSettings opens the table directly through its primary-key index
 * on globalConn. If a row exists, it overwrites each column from the GlobalSettings object and
 * commits with Update; if the table is empty, it hands the object to InsertRows instead. Some
 * strings and the icon blobs get their own null handling, and one temperature is stored in
 * Celsius. Failures are logged with the version number and rethrown, and the result set is closed
 * on every path.
 */
using System;
using System.Collections.Generic;
using BRADEVAN.Properties;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Windows;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        #region Configuration Methods
        /// <summary>
        /// Persists globalSettings and returns numRowsInserted plus one. The configuration save
        /// runs first and nothing here reverses it if the settings write later throws, so ConfigNum
        /// can advance without a matching settings change. Passing setGenSetsDirty as false skips
        /// marking GenSetsDirty but still increments ConfigNum.
        /// </summary>
        public int SaveGlobalSettings(GlobalSettings globalSettings, bool setGenSetsDirty = true)
        {
            // ConfigNum rises by one on every call, whichever branch runs below; for example a
            // value of 41 becomes 42 before SaveConfiguration writes it.
            Repository.Instance.Configuration.ConfigNum++;
            // GenSetsDirty is only ever set to true here and never cleared, so a call with false
            // leaves any earlier true value in place.
            if (setGenSetsDirty)
            {
                Repository.Instance.Configuration.GenSetsDirty = true;
            }
            // Saves the whole shared Configuration object, carrying the new ConfigNum and any
            // GenSetsDirty change, before globalConn is used for the settings row.
            SaveConfiguration(Repository.Instance.Configuration);

            // Declared outside the using block so the finally clause can close it even when
            // ExecuteResultSet or a later setter throws; it stays null if the command fails before
            // the result set opens.
            SqlCeResultSet resultSet = null;
            try
            {
                // The command text is the table name rather than a SQL statement. The using block
                // disposes the command when the try body ends, while the result set is closed
                // separately in finally.
                using (SqlCeCommand cmd = new SqlCeCommand("GlobalSettings", globalConn))
                {
                    // TableDirect together with IndexName reads the table through the
                    // PK_GlobalSettings index instead of running a query, so rows come back in
                    // primary-key order.
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_GlobalSettings";
                    // Updatable is what allows the Set calls and the Update call below to write
                    // back into the table through this result set.
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                    // Read moves to the first row in key order, and only that row is changed; any
                    // further rows in the table are left alone. When Read returns false the table
                    // is empty and the else branch inserts instead.
                    if (resultSet.Read())
                    {
                        // Every column is located by name through GetOrdinal, so a column renamed
                        // or dropped from the table makes that call throw. The exception reaches
                        // the catch below before Update runs, so none of the new values are
                        // committed. Each setter's type has to match its column: SetInt16 for the
                        // short values, SetByte for the byte values, SetBoolean for flags.
                        resultSet.SetInt16(resultSet.GetOrdinal("CorrSessionDuration"), globalSettings.CorrSessionDuration);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CorrSession2Enabled"), globalSettings.CorrSession2Enabled);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CorrSessionAlarmEnabled"), globalSettings.CorrSessionAlarmEnabled);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CorrSessionReminderEnabled"), globalSettings.CorrSessionReminderEnabled);
                        resultSet.SetInt16(resultSet.GetOrdinal("CorrSessionReminderInterval"), globalSettings.CorrSessionReminderInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("NotifyOnPurgingExpSession"), globalSettings.NotifyOnPurgingExpSession);
                        resultSet.SetInt16(resultSet.GetOrdinal("CorrSessionExpAlarmDuration"), globalSettings.CorrSessionExpAlarmDuration);
                        // Alarm and reminder brightness values are bytes and durations are shorts.
                        // Each is copied straight from the object with no range check, so any
                        // limit has to be enforced before this method is called.
                        resultSet.SetByte(resultSet.GetOrdinal("CorrSessionExpAlarmBright"), globalSettings.CorrSessionExpAlarmBright);
                        resultSet.SetInt16(resultSet.GetOrdinal("CorrSessionReminderDuration"), globalSettings.CorrSessionReminderDuration);
                        resultSet.SetByte(resultSet.GetOrdinal("CorrSessionReminderBright"), globalSettings.CorrSessionReminderBright);
                        resultSet.SetBoolean(resultSet.GetOrdinal("LoadAllItemsProgram"), globalSettings.LoadAllItemsProgram);
                        // Unlike the other string columns, the two program names pass through
                        // EnforceLength with a length argument of -1 and are written with
                        // SetValue.
                        resultSet.SetValue(resultSet.GetOrdinal("AllItemsProgramName"), EnforceLength(globalSettings.AllItemsProgramName, -1));
                        resultSet.SetBoolean(resultSet.GetOrdinal("AllItemsAssignedZonesOnly"), globalSettings.AllItemsAssignedZonesOnly);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableAllItemsFilter"), globalSettings.EnableAllItemsFilter);
                        resultSet.SetValue(resultSet.GetOrdinal("FilteredItemsProgramName"), EnforceLength(globalSettings.FilteredItemsProgramName, -1));
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoNameCalendarPrograms"), globalSettings.AutoNameCalendarPrograms);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TiltEnableActiveTemps"), globalSettings.TiltEnableActiveTemps);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TiltTempReminderEnabled"), globalSettings.TiltTempReminderEnabled);
                        resultSet.SetInt16(resultSet.GetOrdinal("TiltTempReminderInterval"), globalSettings.TiltTempReminderInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TiltExpReminderEnabled"), globalSettings.TiltExpReminderEnabled);
                        resultSet.SetInt16(resultSet.GetOrdinal("TiltExpReminderInterval"), globalSettings.TiltExpReminderInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoDiscardWhenTiltExpires"), globalSettings.AutoDiscardWhenTiltExpires);
                        resultSet.SetBoolean(resultSet.GetOrdinal("NotifyOnPurgingExpTilt"), globalSettings.NotifyOnPurgingExpTilt);
                        resultSet.SetInt16(resultSet.GetOrdinal("TiltReminderDuration"), globalSettings.TiltReminderDuration);
                        resultSet.SetByte(resultSet.GetOrdinal("TiltReminderBright"), globalSettings.TiltReminderBright);
                        resultSet.SetInt16(resultSet.GetOrdinal("TtReminderDuration"), globalSettings.TtReminderDuration);
                        resultSet.SetByte(resultSet.GetOrdinal("TtReminderBright"), globalSettings.TtReminderBright);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableOverdueTtAlarm"), globalSettings.EnableOverdueTtAlarm);
                        resultSet.SetByte(resultSet.GetOrdinal("OverdueTtAlarmInterval"), globalSettings.OverdueTtAlarmInterval);
                        resultSet.SetInt16(resultSet.GetOrdinal("OverdueTtAlarmDuration"), globalSettings.OverdueTtAlarmDuration);
                        resultSet.SetByte(resultSet.GetOrdinal("OverdueTtAlarmBright"), globalSettings.OverdueTtAlarmBright);
                        // The two minimum-seconds values are shorts, so each can hold at most
                        // 32767 seconds.
                        resultSet.SetInt16(resultSet.GetOrdinal("MinSecsBetweenInRange"), globalSettings.MinSecsBetweenInRange);
                        resultSet.SetInt16(resultSet.GetOrdinal("MinSecsToCorrectOutOfRange"), globalSettings.MinSecsToCorrectOutOfRange);
                        // The H-prefixed display preferences are stored as raw byte codes; this
                        // method copies them without interpreting them.
                        resultSet.SetByte(resultSet.GetOrdinal("HTempRes"), globalSettings.HTempRes);
                        resultSet.SetByte(resultSet.GetOrdinal("HTempUnits"), globalSettings.HTempUnits);
                        resultSet.SetByte(resultSet.GetOrdinal("HTimeFormat"), globalSettings.HTimeFormat);
                        resultSet.SetByte(resultSet.GetOrdinal("HTimeRes"), globalSettings.HTimeRes);
                        // The PIN and device-feature values from here through Bluetooth, including
                        // LcdBrightness, LcdContrast and ProbeType, are all stored as booleans.
                        resultSet.SetBoolean(resultSet.GetOrdinal("RequirePinToLogin"), globalSettings.RequirePinToLogin);
                        resultSet.SetBoolean(resultSet.GetOrdinal("RequireSupPin4CorrItems"), globalSettings.RequireSupPin4CorrItems);
                        resultSet.SetBoolean(resultSet.GetOrdinal("LcdBrightness"), globalSettings.LcdBrightness);
                        resultSet.SetBoolean(resultSet.GetOrdinal("LcdContrast"), globalSettings.LcdContrast);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CalibrateProbe"), globalSettings.CalibrateProbe);
                        resultSet.SetBoolean(resultSet.GetOrdinal("RestoreFactCalibration"), globalSettings.RestoreFactCalibration);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PinKeypadSound"), globalSettings.PinKeypadSound);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ResetPin"), globalSettings.ResetPin);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ProbeType"), globalSettings.ProbeType);
                        resultSet.SetBoolean(resultSet.GetOrdinal("Bluetooth"), globalSettings.Bluetooth);
                        // A null value here skips the setter, so on this update path the column
                        // keeps whatever the row already held instead of being cleared. The same
                        // applies to ReportSubtitle, LogInScreenTitle and the franchise column
                        // further down.
                        if (globalSettings.ReportTitle != null)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("ReportTitle"), globalSettings.ReportTitle);
                        }
                        if (globalSettings.ReportSubtitle != null)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("ReportSubtitle"), globalSettings.ReportSubtitle);
                        }
                        resultSet.SetByte(resultSet.GetOrdinal("ReportPageLayout"), globalSettings.ReportPageLayout);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowPowerOff"), globalSettings.ShowPowerOff);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowLogInOut"), globalSettings.ShowLogInOut);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowChecklists"), globalSettings.ShowChecklists);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowActiveTiltPeriods"), globalSettings.ShowActiveTiltPeriods);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowCorrectiveSessions"), globalSettings.ShowCorrectiveSessions);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowTakeTemps"), globalSettings.ShowTakeTemps);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowCookingSessions"), globalSettings.ShowCookingSessions);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowCoolingSessions"), globalSettings.ShowCoolingSessions);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowSpotCheckTemps"), globalSettings.ShowSpotCheckTemps);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowTimer"), globalSettings.ShowTimer);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowClock"), globalSettings.ShowClock);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowSettings"), globalSettings.ShowSettings);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowViewTempData"), globalSettings.ShowViewTempData);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ShowInfoStatistics"), globalSettings.ShowInfoStatistics);
                        // The auto-off delay is split into separate minute and second byte
                        // columns, each limited to 0–255 by the byte type. The power-save timer
                        // below uses a single short of seconds instead.
                        resultSet.SetByte(resultSet.GetOrdinal("AutoOffTimerMins"), globalSettings.AutoOffTimerMins);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoOffTimerSecs"), globalSettings.AutoOffTimerSecs);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PreventAutoOffSpot"), globalSettings.PreventAutoOffSpot);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PreventAutoOffTimer"), globalSettings.PreventAutoOffTimer);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PreventAutoOffClock"), globalSettings.PreventAutoOffClock);
                        resultSet.SetByte(resultSet.GetOrdinal("PowerSaveReduction"), globalSettings.PowerSaveReduction);
                        resultSet.SetInt16(resultSet.GetOrdinal("PowerSaveTimerSecs"), globalSettings.PowerSaveTimerSecs);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableAutoOffTimer"), globalSettings.EnableAutoOffTimer);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnablePowerSaveTimer"), globalSettings.EnablePowerSaveTimer);
                        if (globalSettings.LogInScreenTitle != null)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("LogInScreenTitle"), globalSettings.LogInScreenTitle);
                        }
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableCalendarPrograms"), globalSettings.EnableCalendarPrograms);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableChecklists"), globalSettings.EnableChecklists);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableCategories"), globalSettings.EnableCategories);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableTempGroupReminders"), globalSettings.EnableTempGroupReminders);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableProgramGroups"), globalSettings.EnableProgramGroups);
                        // CalProgramLoadScope is stored as a byte code, and the AM and PM target
                        // times that follow are each split into separate hour and minute bytes.
                        resultSet.SetByte(resultSet.GetOrdinal("CalProgramLoadScope"), globalSettings.CalProgramLoadScope);
                        if (globalSettings.SubwayFranchise != null)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("SubwayFranchise"), globalSettings.SubwayFranchise);
                        }
                        resultSet.SetByte(resultSet.GetOrdinal("SubwayAmTargetHour"), globalSettings.SubwayAmTargetHour);
                        resultSet.SetByte(resultSet.GetOrdinal("SubwayAmTargetMin"), globalSettings.SubwayAmTargetMin);
                        resultSet.SetByte(resultSet.GetOrdinal("SubwayPmTargetHour"), globalSettings.SubwayPmTargetHour);
                        resultSet.SetByte(resultSet.GetOrdinal("SubwayPmTargetMin"), globalSettings.SubwayPmTargetMin);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SubwayAutoSave"), globalSettings.SubwayAutoSave);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SubwayAutoEmail"), globalSettings.SubwayAutoEmail);
                        // An icon is written only when it is non-null and non-empty; a null or
                        // zero-length value falls to the else branch and the column becomes
                        // database NULL. For a present icon the column is first set to NULL, and
                        // then SetBytes writes from field offset 0. The byte count passed is twice
                        // Length, so an icon of 10 elements writes 20 bytes from the buffer
                        // returned by GetBytes.
                        if (globalSettings.IconBytes1 != null && globalSettings.IconBytes1.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes1"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes1"), 0, GetBytes(globalSettings.IconBytes1), 0, globalSettings.IconBytes1.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes1"), SqlBinary.Null);
                        }
                        // Same null-or-empty test and clear-then-write sequence as the first icon,
                        // applied to the second slot; all six slots are handled independently of
                        // each other.
                        if (globalSettings.IconBytes2 != null && globalSettings.IconBytes2.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes2"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes2"), 0, GetBytes(globalSettings.IconBytes2), 0, globalSettings.IconBytes2.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes2"), SqlBinary.Null);
                        }
                        if (globalSettings.IconBytes3 != null && globalSettings.IconBytes3.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes3"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes3"), 0, GetBytes(globalSettings.IconBytes3), 0, globalSettings.IconBytes3.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes3"), SqlBinary.Null);
                        }
                        if (globalSettings.IconBytes4 != null && globalSettings.IconBytes4.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes4"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes4"), 0, GetBytes(globalSettings.IconBytes4), 0, globalSettings.IconBytes4.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes4"), SqlBinary.Null);
                        }
                        if (globalSettings.IconBytes5 != null && globalSettings.IconBytes5.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes5"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes5"), 0, GetBytes(globalSettings.IconBytes5), 0, globalSettings.IconBytes5.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes5"), SqlBinary.Null);
                        }
                        if (globalSettings.IconBytes6 != null && globalSettings.IconBytes6.Length > 0)
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes6"), SqlBinary.Null);
                            resultSet.SetBytes(resultSet.GetOrdinal("IconBytes6"), 0, GetBytes(globalSettings.IconBytes6), 0, globalSettings.IconBytes6.Length * 2);
                        }
                        else
                        {
                            resultSet.SetValue(resultSet.GetOrdinal("IconBytes6"), SqlBinary.Null);
                        }
                        // The flags in this block are written independently; nothing here checks
                        // that the separate group switches agree with EnableProgramGroups or with
                        // each other.
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableTempMethodOpts"), globalSettings.EnableTempMethodOpts);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableMultiProcProgs"), globalSettings.EnableMultiProcProgs);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableHoldingGroups"), globalSettings.EnableHoldingGroups);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableCookingGroups"), globalSettings.EnableCookingGroups);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableCoolingGroups"), globalSettings.EnableCoolingGroups);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableTiltGroups"), globalSettings.EnableTiltGroups);
                        resultSet.SetBoolean(resultSet.GetOrdinal("DownloadProcSymbols"), globalSettings.DownloadProcSymbols);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoEndCooking"), globalSettings.AutoEndCooking);
                        // CookingPeriodHours and CoolingPurgeHours are bytes, so neither can
                        // exceed 255 hours.
                        resultSet.SetByte(resultSet.GetOrdinal("CookingPeriodHours"), globalSettings.CookingPeriodHours);
                        resultSet.SetBoolean(resultSet.GetOrdinal("NotifyOnPurgingCooking"), globalSettings.NotifyOnPurgingCooking);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CoolReminderEnabled"), globalSettings.CoolReminderEnabled);
                        resultSet.SetInt16(resultSet.GetOrdinal("CoolReminderInterval"), globalSettings.CoolReminderInterval);
                        resultSet.SetInt16(resultSet.GetOrdinal("CoolReminderDuration"), globalSettings.CoolReminderDuration);
                        resultSet.SetByte(resultSet.GetOrdinal("CoolReminderBrightness"), globalSettings.CoolReminderBrightness);
                        resultSet.SetByte(resultSet.GetOrdinal("CoolingPurgeHours"), globalSettings.CoolingPurgeHours);
                        resultSet.SetBoolean(resultSet.GetOrdinal("NotifyOnPurgingCooling"), globalSettings.NotifyOnPurgingCooling);
                        // The reheat temperature is stored in Celsius. When
                        // AdminSettings.TempUnits is 'F', the value is converted with (F − 32) /
                        // 1.8, so 165 becomes 133 / 1.8 ≈ 73.9. For any other unit character it is
                        // written unchanged. Code reading this column therefore gets Celsius, and
                        // no other temperature setting in this method is converted this way.
                        resultSet.SetFloat(resultSet.GetOrdinal("CoolReheatOptTemp"), (Repository.Instance.AdminSettings.TempUnits == 'F') ? ((globalSettings.CoolReheatOptTemp - 32.0f) / 1.8f) : globalSettings.CoolReheatOptTemp);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableAutoEmail"), globalSettings.EnableAutoEmail);
                        resultSet.SetByte(resultSet.GetOrdinal("EmailProvider"), globalSettings.EmailProvider);
                        // A null server name is stored as DBNull.Value.ToString(), which is
                        // String.Empty. As a result, the SetString columns in this method never
                        // receive database NULL, and a stored empty string cannot be told apart
                        // from an unset value.
                        resultSet.SetString(resultSet.GetOrdinal("EmailServer"), globalSettings.EmailServer ?? DBNull.Value.ToString());
                        // EmailPort is the only value in this method written with SetInt32,
                        // matching an int column rather than the short columns used for intervals
                        // and durations.
                        resultSet.SetInt32(resultSet.GetOrdinal("EmailPort"), globalSettings.EmailPort);
                        resultSet.SetString(resultSet.GetOrdinal("EmailAccount"), globalSettings.EmailAccount ?? DBNull.Value.ToString());
                        resultSet.SetBoolean(resultSet.GetOrdinal("UseSsl"), globalSettings.UseSsl);
                        resultSet.SetBoolean(resultSet.GetOrdinal("UseWindowsCredentials"), globalSettings.UseWindowsCredentials);
                        resultSet.SetString(resultSet.GetOrdinal("EmailToAddress"), globalSettings.EmailToAddress ?? DBNull.Value.ToString());
                        // The auto-report flags are saved independently, so DisableAutoReport
                        // being true does not clear AutoReportDaily or the others here; whatever
                        // combination the object holds is stored as is.
                        resultSet.SetBoolean(resultSet.GetOrdinal("DisableAutoReport"), globalSettings.DisableAutoReport);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportAfterSync"), globalSettings.AutoReportAfterSync);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportAtInterval"), globalSettings.AutoReportAtInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportDaily"), globalSettings.AutoReportDaily);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportWeekly"), globalSettings.AutoReportWeekly);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportMonthly"), globalSettings.AutoReportMonthly);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportCurrent"), globalSettings.AutoReportCurrent);
                        // The scheduled report time is split into hour and minute bytes plus a
                        // separate AM flag. The month-week index, weekday and day-type bytes that
                        // follow are copied without any range check.
                        resultSet.SetByte(resultSet.GetOrdinal("AutoReportHour"), globalSettings.AutoReportHour);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoReportMin"), globalSettings.AutoReportMin);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportAM"), globalSettings.AutoReportAM);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoReportMonthWeekIndex"), globalSettings.AutoReportMonthWeekIndex);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoReportWeekday"), globalSettings.AutoReportWeekday);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoReportDayType"), globalSettings.AutoReportDayType);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportSave"), globalSettings.AutoReportSave);
                        // The local and cloud report paths follow the same rule as the other ??
                        // columns, so a missing path is stored as an empty string.
                        resultSet.SetString(resultSet.GetOrdinal("AutoReportLocalPath"), globalSettings.AutoReportLocalPath ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("AutoReportCloudPath"), globalSettings.AutoReportCloudPath ?? DBNull.Value.ToString());
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportCloud"), globalSettings.AutoReportCloud);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportLocal"), globalSettings.AutoReportLocal);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EmailReportView"), globalSettings.EmailReportView);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EmailSupervisorView"), globalSettings.EmailSupervisorView);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EmailSummaryView"), globalSettings.EmailSummaryView);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SaveReportView"), globalSettings.SaveReportView);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SaveSupervisorView"), globalSettings.SaveSupervisorView);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SaveSummaryView"), globalSettings.SaveSummaryView);
                        // The auto-import flags, like the report flags, are stored exactly as
                        // given, with no consistency check between AutoImportSettings and the
                        // local or cloud choices.
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportSettings"), globalSettings.AutoImportSettings);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportLocal"), globalSettings.AutoImportLocal);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportCloud"), globalSettings.AutoImportCloud);
                        resultSet.SetString(resultSet.GetOrdinal("AutoImportLocalPath"), globalSettings.AutoImportLocalPath ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("AutoImportCloudPath"), globalSettings.AutoImportCloudPath ?? DBNull.Value.ToString());
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportUsers"), globalSettings.AutoImportUsers);
                        // The auto-import schedule uses the same layout as the auto-report
                        // schedule above, separate hour, minute, AM, week-index, weekday and
                        // day-type values, plus its own interval byte.
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportInterval"), globalSettings.AutoImportInterval);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportHour"), globalSettings.AutoImportHour);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportMin"), globalSettings.AutoImportMin);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportAM"), globalSettings.AutoImportAM);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportMonthWeekIndex"), globalSettings.AutoImportMonthWeekIndex);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportWeekday"), globalSettings.AutoImportWeekday);
                        resultSet.SetByte(resultSet.GetOrdinal("AutoImportDayType"), globalSettings.AutoImportDayType);
                        // The three timer names turn null into an empty string, as the other ??
                        // columns do.
                        resultSet.SetString(resultSet.GetOrdinal("Timer1Name"), globalSettings.Timer1Name ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("Timer2Name"), globalSettings.Timer2Name ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("Timer3Name"), globalSettings.Timer3Name ?? DBNull.Value.ToString());
                        // The reminder interval is a short, while the reminder and auto-action
                        // switches around it are plain booleans.
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoReportReminderEnabled"), globalSettings.AutoReportReminderEnabled);
                        resultSet.SetInt16(resultSet.GetOrdinal("AutoReportReminderInterval"), globalSettings.AutoReportReminderInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportReminderEnabled"), globalSettings.AutoImportReminderEnabled);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportAutoImport"), globalSettings.AutoImportAutoImport);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportAutoReport"), globalSettings.AutoImportAutoReport);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportSubtitle"), globalSettings.AutoImportSubtitle);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SftpEnabled"), globalSettings.SftpEnabled);
                        resultSet.SetBoolean(resultSet.GetOrdinal("SftpVerifiedQuesAns"), globalSettings.SftpVerifiedQuesAns);
                        // The registration strings in this group, including the token, are written
                        // as given, with null becoming an empty string.
                        resultSet.SetString(resultSet.GetOrdinal("ProgGroupsTitle"), globalSettings.ProgGroupsTitle ?? DBNull.Value.ToString());
                        resultSet.SetBoolean(resultSet.GetOrdinal("TempCloudRegistered"), globalSettings.TempCloudRegistered);
                        resultSet.SetString(resultSet.GetOrdinal("TempCloudName"), globalSettings.TempCloudName ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("TempCloudOwner"), globalSettings.TempCloudOwner ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("TempCloudUUID"), globalSettings.TempCloudUUID ?? DBNull.Value.ToString());
                        resultSet.SetString(resultSet.GetOrdinal("TempCloudToken"), globalSettings.TempCloudToken ?? DBNull.Value.ToString());
                        // LowEncryption and HighEncryption are separate booleans, and nothing here
                        // prevents both being true or both being false.
                        resultSet.SetBoolean(resultSet.GetOrdinal("LowEncryption"), globalSettings.LowEncryption);
                        resultSet.SetBoolean(resultSet.GetOrdinal("HighEncryption"), globalSettings.HighEncryption);
                        resultSet.SetBoolean(resultSet.GetOrdinal("HideSupervisorData"), globalSettings.HideSupervisorData);
                        // AppScale is written with SetFloat, as is the reheat temperature. These
                        // are the only two float columns in this method, and unlike the reheat
                        // value AppScale is not converted.
                        resultSet.SetFloat(resultSet.GetOrdinal("AppScale"), globalSettings.AppScale);
                        resultSet.SetBoolean(resultSet.GetOrdinal("StartCookWhenBelowTemp"), globalSettings.StartCookWhenBelowTemp);
                        // Each weekday of this monitor schedule has its own boolean column, while
                        // ProgRemAlarmWeekdays further down packs its days into a single byte.
                        resultSet.SetBoolean(resultSet.GetOrdinal("EnableVeltadorMonitor"), globalSettings.EnableVeltadorMonitor);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorMonday"), globalSettings.VeltadorMonitorMonday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorTuesday"), globalSettings.VeltadorMonitorTuesday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorWednesday"), globalSettings.VeltadorMonitorWednesday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorThursday"), globalSettings.VeltadorMonitorThursday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorFriday"), globalSettings.VeltadorMonitorFriday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorSaturday"), globalSettings.VeltadorMonitorSaturday);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorSunday"), globalSettings.VeltadorMonitorSunday);
                        resultSet.SetString(resultSet.GetOrdinal("VeltadorMonitorStationId"), globalSettings.VeltadorMonitorStationId ?? DBNull.Value.ToString());
                        resultSet.SetBoolean(resultSet.GetOrdinal("VeltadorMonitorUseMachName"), globalSettings.VeltadorMonitorUseMachName);
                        // The refresh interval is a byte, so it cannot exceed 255 in whatever unit
                        // the column holds.
                        resultSet.SetByte(resultSet.GetOrdinal("VeltadorMonitorRefreshInterval"), globalSettings.VeltadorMonitorRefreshInterval);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportEmailAcct"), globalSettings.AutoImportEmailAcct);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoImportIan"), globalSettings.AutoImportIan);
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsRawTemp"), globalSettings.IsRawTemp);
                        // Only the Weekdays byte of ProgRemAlarmWeekdays is saved. Unlike the
                        // string fields, there is no null handling here, so a null object throws
                        // at this line; the exception is then logged and rethrown, and Update is
                        // never reached.
                        resultSet.SetByte(resultSet.GetOrdinal("ProgRemAlarmWeekdays"), globalSettings.ProgRemAlarmWeekdays.Weekdays);
                        resultSet.SetBoolean(resultSet.GetOrdinal("BTAutoOff"), globalSettings.BTAutoOff);
                        // IsDemoMode, AutoClearDemoData and AutoClearCount are saved side by side
                        // but not checked against each other; AutoClearCount is limited to the
                        // Int16 range.
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsDemoMode"), globalSettings.IsDemoMode);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AutoClearDemoData"), globalSettings.AutoClearDemoData);
                        resultSet.SetInt16(resultSet.GetOrdinal("AutoClearCount"), globalSettings.AutoClearCount);
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsFactCalMode"), globalSettings.IsFactCalMode);
                        resultSet.SetInt16(resultSet.GetOrdinal("TempStabilityElapsedTime"), globalSettings.TempStabilityElapsedTime);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TiltShowExpTime"), globalSettings.TiltShowExpTime);
                        // The product-mode booleans are stored independently, so any combination
                        // of IsPrepPal, PrepPalEnabled and TempTakerEnabled the object holds
                        // reaches the table unchanged.
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsPrepPal"), globalSettings.IsPrepPal);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PrepPalEnabled"), globalSettings.PrepPalEnabled);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TempTakerEnabled"), globalSettings.TempTakerEnabled);
                        // Update commits all the values set above to the current row in one step.
                        // If any earlier setter threw, control skips this call and none of the new
                        // values reach the table.
                        resultSet.Update();
                    }
                    else
                    {
                        // With no existing row, the settings are wrapped in a one-element list and
                        // passed to InsertRows with the table name. The per-column code above,
                        // such as the Celsius conversion, the icon writes and the null-string
                        // rules, does not run on this path, so the first saved row is filled
                        // however InsertRows fills it.
                        List<GlobalSettings> globalSettingsList = new List<GlobalSettings>();
                        globalSettingsList.Add(globalSettings);
                        InsertRows("GlobalSettings", globalSettingsList);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the current version number and the full exception text before rethrowing; a
                // bare throw keeps the original stack trace for the caller.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                // Closing in finally releases the result set whether the update succeeded, the
                // insert ran or an exception is propagating; the null check covers failures before
                // ExecuteResultSet returned.
                if (resultSet != null)
                {
                    resultSet.Close();
                }
            }
            // Returns the numRowsInserted field plus one. This method does not assign the field
            // itself, so on the update path the result reflects whatever value the field already
            // held.
            return (numRowsInserted + 1);
        }
        #endregion
    }
}
