/*
 * Writes tilt sets, handheld units, users, user PINs and the user's view settings to SQL Server
 * Compact tables on the shared globalConn connection. It does this through TableDirect,
 * scrollable, updatable result sets opened on each table's primary-key index. Single-record saves
 * seek one row by key and either overwrite its columns or pass the object to InsertRows. List
 * saves reconcile the whole table by overwriting rows, deleting surplus ones and inserting what is
 * left. Tilt-set and user saves first bump and persist a configuration counter and dirty flag, and
 * afterwards refresh TableRowCounts. Each method that opens a result set logs failures at Trace
 * with the current version number, rethrows, and closes the set in finally.
 */
using FluentDateTime;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlServerCe;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Replaces the contents of TiltSets with tiltSets, matching rows by position in
        /// primary-key order rather than by any key. Example: with 5 rows and 3 sets, rows 1–3 take
        /// sets 1–3 and rows 4–5 are deleted; with 2 rows and 4 sets, rows 1–2 take sets 1–2 and
        /// sets 3–4 are inserted. Returns the numRowsInserted field plus one; the update-only path
        /// assigns nothing to it here.
        /// </summary>
        public int SaveTiltSets(List<DBReadyTiltSet> tiltSets)
        {
            Configuration config = Repository.Instance.Configuration;
            // The counter and dirty flag are saved before any row is written, so they advance even
            // if the table writes below throw.
            config.ConfigNum++;
            config.ConfigDirty = true;
            SaveConfiguration(config); 

            SqlCeResultSet resultSet = null;
            // Read from the cached TableRowCounts, which this method refreshes only at its end
            // through GetTableRowCounts.
            int rowCount = TableRowCounts["TiltSets"];
            // The monitor assigns SmallIDs to inserted sets and supplies a new one for any
            // existing row whose set has SmallID 0.
            SmallIDMonitor mon = new SmallIDMonitor("TiltSets", globalConn);

            // if there's no data in the table:  just insert all the rows
            if (rowCount == 0) {
                // An empty table needs no result set; this path runs outside the try, so a failure
                // here is not logged by the catch below.
                InsertRows("TiltSets", mon.AssignSmallIDs(tiltSets));
            }
            else
            {
                try
                {
                    // else there is some data in the table
                    using (SqlCeCommand cmd = new SqlCeCommand("TiltSets", globalConn))
                    {
                        // TableDirect opens the table itself through the named index, with no SQL
                        // text, so rows come back in primary-key order.
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_TiltSets";
                        // Scrollable and updatable so each row can be read, overwritten in place
                        // or deleted as the cursor passes it.
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                        // With at least as many rows as sets nothing needs inserting: rows are
                        // overwritten and any surplus is deleted.
                        if (rowCount >= tiltSets.Count())
                        {
                            UpdateRows();
                        }
                        else if(rowCount < tiltSets.Count())
                        {
                            // A copy is consumed from the front so the caller's list is not
                            // changed; whatever is left after the last row is read goes to
                            // InsertRows.
                            List<DBReadyTiltSet> listCopy = tiltSets.ToList();
                            while (resultSet.Read()) {
                                // listCopy[0] is always the next set without a row; removing it
                                // moves the following set to the front.
                                UpdateARow(listCopy[0]);
                                listCopy.RemoveAt(0);
                            }
                            // if we're here before EOF, insert what's left in the list
                            InsertRows("TiltSets", mon.AssignSmallIDs(listCopy));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with the version number and rethrown with its stack
                    // trace intact, so callers still see the failure.
                    logger.Log(LogLevel.Trace, config.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    // The null check covers a failure before ExecuteResultSet returned, when
                    // resultSet is still null.
                    resultSet?.Close();
                }
            }
            // Recount after the inserts and deletes so the cached TableRowCounts matches the table
            // for the next save.
            GetTableRowCounts();
            return numRowsInserted + 1;

            // local CRUD methods ----------------------------------------------------
            void UpdateARow(DBReadyTiltSet tiltSet)
            {
                // Overwrites every column of the current row; a set with SmallID 0 gets the
                // monitor's next ID in the table, while the object itself keeps 0.
                resultSet.SetInt16(resultSet.GetOrdinal("SmallID"),
                                    tiltSet.SmallID == 0
                                    ? mon.GetNextID() : tiltSet.SmallID);
                resultSet.SetValue(resultSet.GetOrdinal("Name"),
                                   EnforceLength(tiltSet.Name));
                resultSet.SetFloat(resultSet.GetOrdinal("MinInitialTemp"),
                                    tiltSet.MinInitialTemp);
                resultSet.SetFloat(resultSet.GetOrdinal("MaxInitialTemp"),
                                    tiltSet.MaxInitialTemp);
                resultSet.SetByte(resultSet.GetOrdinal("Hours"),
                                      tiltSet.Hours);
                resultSet.SetByte(resultSet.GetOrdinal("Mins"),
                                      tiltSet.Mins);
                resultSet.SetBoolean(resultSet.GetOrdinal("EnableTempReminders"),
                                      tiltSet.EnableTempReminders);
                resultSet.SetInt16(resultSet.GetOrdinal("TempReminderMins"),
                                    tiltSet.TempReminderMins);

                // A null or empty Items array is written with a null buffer and zero length rather
                // than being skipped.
                if (tiltSet.Items != null && tiltSet.Items.Length > 0)
                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0,
                        tiltSet.Items, 0, tiltSet.Items.Length);
                else
                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);

                // Update commits the changed columns of the current row; the Set calls alone do
                // not persist anything.
                resultSet.Update();
            }

            // Pairs each set with the next row; it runs only when rows are at least as many as
            // sets, so Read does not run out before the sets do. Rows left after the last set are
            // deleted.
            void UpdateRows()
            {
                foreach (DBReadyTiltSet tiltSet in tiltSets)
                {
                    if (resultSet.Read())
                        UpdateARow(tiltSet);
                }

                while (resultSet.Read())
                    resultSet.Delete();
            }
        }


        /// <summary>
        /// Writes one unit keyed by SerialNum: if a row with that serial exists every column is
        /// overwritten, otherwise the unit is inserted as a new row.
        /// </summary>
        public int SaveUnit(HandheldUnit unit)
        {
            SqlCeResultSet resultSet = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("HandheldUnits", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_HandheldUnits";

                    // Match on the primary key limits the result set to the row with this serial,
                    // so Read either lands on it or returns false.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { unit.SerialNum }, null);
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    if (resultSet.Read())
                    {
                        // SerialNum is rewritten with the same value it was matched on, so the key
                        // does not change.
                        resultSet.SetInt32(resultSet.GetOrdinal("SerialNum"), unit.SerialNum);
                        // PcbRev is stored as its string form.
                        resultSet.SetValue(resultSet.GetOrdinal("PcbRev"), unit.PcbRev.ToString());
                        resultSet.SetByte(resultSet.GetOrdinal("VersionMajor"), unit.VersionMajor);
                        resultSet.SetByte(resultSet.GetOrdinal("VersionMinor"), unit.VersionMinor);
                        resultSet.SetByte(resultSet.GetOrdinal("VersionBuild"), unit.VersionBuild);
                        resultSet.SetByte(resultSet.GetOrdinal("VersionRevision"), unit.VersionRevision);
                        resultSet.SetValue(resultSet.GetOrdinal("UnitName"), unit.UnitName);
                        resultSet.SetDateTime(resultSet.GetOrdinal("MfgDate"), unit.MfgDate);
                        resultSet.SetDateTime(resultSet.GetOrdinal("LastConnDate"), unit.LastConnDate);
                        resultSet.SetInt64(resultSet.GetOrdinal("TotalEvents"), unit.TotalEvents);
                        resultSet.SetDateTime(resultSet.GetOrdinal("LastCalibrationDate"), unit.LastCalibrationDate);
                        resultSet.SetValue(resultSet.GetOrdinal("LastCalibratedBy"), unit.LastCalibratedBy);
                        resultSet.SetByte(resultSet.GetOrdinal("ProbeType"), unit.ProbeType);
                        resultSet.SetValue(resultSet.GetOrdinal("BluetoothName"), unit.BluetoothName);
                        resultSet.SetValue(resultSet.GetOrdinal("BluetoothAddress"), unit.BluetoothAddress);
                        resultSet.SetValue(resultSet.GetOrdinal("BluetoothDeviceId"), unit.BluetoothDeviceId);
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsPaired"), unit.IsPaired);
                        resultSet.SetDateTime(resultSet.GetOrdinal("LastPairedDate"), unit.LastPairedDate);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ConfigDirty"), unit.ConfigDirty);
                        resultSet.SetBoolean(resultSet.GetOrdinal("GenSetsDirty"), unit.GenSetsDirty);
                        resultSet.SetBoolean(resultSet.GetOrdinal("UsersDirty"), unit.UsersDirty);
                        resultSet.SetBoolean(resultSet.GetOrdinal("StringsDirty"), unit.StringsDirty);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AlarmsDirty"), unit.AlarmsDirty);
                        resultSet.SetBoolean(resultSet.GetOrdinal("PinsDirty"), unit.PinsDirty);
                        resultSet.SetInt16(resultSet.GetOrdinal("PairedCount"), unit.PairedCount);
                        resultSet.SetByte(resultSet.GetOrdinal("GotUnitPropsCount"), unit.GotUnitPropsCount);
                        resultSet.SetBoolean(resultSet.GetOrdinal("IsVeltadorBleName"), unit.IsVeltadorBleName);
                        resultSet.Update();
                    }
                    else  // if record doesn't exist in Units table, create new record for unit
                        InsertRows("HandheldUnits", new List<HandheldUnit> { unit });
                }
                // Returns numRowsInserted plus one whether the unit was updated or inserted.
                return numRowsInserted + 1;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                resultSet?.Close();
            }
        }


        /// <summary>
        /// Updates only UnitName for units already in HandheldUnits, found by serial; units with no
        /// row are skipped, and nothing is inserted or deleted. A null or empty list returns 0
        /// without opening the table.
        /// </summary>
        public int SaveUnits(List<HandheldUnit> units)
        {
            if (units == null || units.Count == 0)
                return 0;
            SqlCeResultSet resultSet = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("HandheldUnits", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_HandheldUnits";
                    // The range runs from the first unit's serial to the last one's, so the list
                    // is expected in ascending serial order; with serials 100, 105 and 120 the
                    // result set covers 100 to 120.
                    cmd.SetRange(DbRangeOptions.Default, new object[] { units[0].SerialNum }, new object[] { units[units.Count - 1].SerialNum });
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    foreach (HandheldUnit unit in units)
                    {
                        // Seek positions the cursor on the matching row and Read makes it current;
                        // both must succeed before the name is set and Update writes it.
                        if (resultSet.Seek(DbSeekOptions.LastEqual, unit.SerialNum) && resultSet.Read())  // if record exists in Units table, update product info to latest
                        {
                            // The name goes through EnforceLength, as tilt-set and user names do.
                            resultSet.SetValue(resultSet.GetOrdinal("UnitName"), EnforceLength(unit.UnitName));
                            resultSet.Update();
                        }
                    }
                }
                
                // No insert happens in this method, so numRowsInserted is not changed by the call.
                return numRowsInserted + 1;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                resultSet?.Close();
            }
        }

        /// <summary>
        /// Stores only Count and LastPinReset for the user with a matching ID; if no row has that
        /// ID nothing is written, and the method still returns numRowsInserted plus one.
        /// </summary>
        public int SaveUserPin(User user)
        {
            SqlCeResultSet resultSet = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Users", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_Users";

                    cmd.SetRange(DbRangeOptions.Match, new object[] { user.ID }, null);
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    if (resultSet.Read())
                    {
                        resultSet.SetInt32(resultSet.GetOrdinal("Count"), user.Count);
                        resultSet.SetDateTime(resultSet.GetOrdinal("LastPinReset"), user.LastPinReset);
                        resultSet.Update();
                    }
                }
                return numRowsInserted + 1;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                resultSet?.Close();
            }
        }

        // USER methods
        public int SaveUsers(List<User> users)
        {
            // Reconciles the Users table with users by ID: rows whose ID is in the list are
            // overwritten, other rows are deleted, and users with no row are inserted.
            // UserConfigNum and UsersDirty are bumped and saved first, so they advance even if the
            // writes throw.
            Configuration config = Repository.Instance.Configuration;
            config.UserConfigNum++;
            config.UsersDirty = true;
            SaveConfiguration(config);

            SqlCeResultSet resultSet = null;
            // Read from the cached counts; an empty table goes straight to InsertRows.
            int rowCount = TableRowCounts["Users"];
            // AssignRandomIDs prepares users for InsertRows, and GetNextID fills a SmallID of 0 on
            // matched rows.
            RandomIDMonitor mon = new RandomIDMonitor("Users", globalConn);

            // if there's no data in the table:  just insert all the rows
            if (rowCount == 0)
            {
                // With an empty table every user is inserted; this path runs outside the try, so
                // its failures skip the Trace log.
                InsertRows("Users", mon.AssignRandomIDs(users));
            }
            else
            {
                try
                {
                    // else there is some data in the table
                    using (SqlCeCommand smallIDCmd = new SqlCeCommand("Users", globalConn))
                    {
                        smallIDCmd.CommandType = CommandType.TableDirect;
                        smallIDCmd.IndexName = "PK_Users";
                        // Opened over the whole table in PK_Users order so UpdateRows can read,
                        // overwrite and delete rows in a single pass.
                        resultSet = smallIDCmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                        // Users are matched to existing rows by ID, so every row keeps holding the
                        // data of the user whose key it carries.
                        UpdateRows();
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    resultSet?.Close();
                }
            }
            // refresh cached dictionary 
            Repository.Instance.Users = null;
            // Recounted so the next save's rowCount reflects these inserts and deletes.
            GetTableRowCounts();
            return numRowsInserted + 1;

            // local CRUD methods ----------------------------------------------------
            void UpdateARow(User user)
            {
                // The ID column is not written, since it is the key the row was matched on; a
                // SmallID of 0 is replaced by the monitor's next ID.
                resultSet.SetInt16(resultSet.GetOrdinal("SmallID"),                
                    user.SmallID == 0
                    ? mon.GetNextID() : user.SmallID);
                resultSet.SetValue(resultSet.GetOrdinal("Name"),
                                   EnforceLength(user.Name));
                // AccessLevelID is cast to byte to fit the column, so only values from 0 to 255
                // are stored as given.
                resultSet.SetByte(resultSet.GetOrdinal("AccessLevelID"),
                                   (byte)user.AccessLevelID);
                resultSet.SetInt32(resultSet.GetOrdinal("Count"),
                                   user.Count);
                resultSet.SetDateTime(resultSet.GetOrdinal("LastPinReset"),
                                       user.LastPinReset);
                resultSet.SetInt32(resultSet.GetOrdinal("ColorInt"),
                                    user.ColorInt);

                resultSet.Update();
            }

            void UpdateRows()
            {
                // Each row is matched to the user with the same ID. Rows with no matching user are
                // surplus, so they are deleted, and users with no matching row are inserted.
                List<User> unmatched = users.ToList();
                // Example: with rows whose IDs are 7 and 9 and users with IDs 9 and 12, row 7 is
                // deleted, row 9 is overwritten with user 9, and user 12 is inserted.
                while (resultSet.Read())
                {
                    // Convert.ToInt32 accepts whichever integer type the ID column returns, so it
                    // can be compared with User.ID.
                    int rowID = Convert.ToInt32(resultSet.GetValue(resultSet.GetOrdinal("ID")));
                    // If two users share an ID, the first is matched and removed from unmatched;
                    // the second stays and is later inserted as a new user.
                    User user = unmatched.FirstOrDefault(u => u.ID == rowID);
                    if (user != null)
                    {
                        UpdateARow(user);
                        unmatched.Remove(user);
                    }
                    else
                        resultSet.Delete();
                }

                // Skipped when every user matched a row.
                if (unmatched.Count > 0)
                    InsertRows("Users", mon.AssignRandomIDs(unmatched));
            }
        }

        /// <summary>
        /// Writes the view-settings row: it is overwritten in full if it exists, otherwise the
        /// settings are inserted.
        /// </summary>
        public int SaveUserSettings(ViewSettings userSettings)
        {
            SqlCeResultSet resultSet = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ViewSettings", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_ViewSettings";

                    // Every save and load of the user's view settings uses key 2 (the admin's use
                    // key 1), so only one settings row is ever matched.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { 2 /* RefID is always static*/}, null);
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    // Read returns false only when no row has the key, which sends the settings to
                    // InsertRows instead.
                    if (resultSet.Read())
                    {
                        resultSet.SetByte(resultSet.GetOrdinal("TempRes"), userSettings.TempRes);
                        // TempUnits is stored as its string form.
                        resultSet.SetValue(resultSet.GetOrdinal("TempUnits"), userSettings.TempUnits.ToString());
                        resultSet.SetValue(resultSet.GetOrdinal("DateFormat"), userSettings.DateFormat);
                        resultSet.SetValue(resultSet.GetOrdinal("TimeFormat"), userSettings.TimeFormat);
                        resultSet.SetBoolean(resultSet.GetOrdinal("GroupEvents"), userSettings.GroupEvents);
                        resultSet.SetValue(resultSet.GetOrdinal("InRangeColor"), userSettings.InRangeColor);
                        resultSet.SetValue(resultSet.GetOrdinal("CustomCorrOptionsColor"), userSettings.CustomCorrOptionsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("CorrSessionEventsColor"), userSettings.CorrSessionEventsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("AdminAlertsColor"), userSettings.AdminAlertsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("ProgramCompleteColor"), userSettings.ProgramCompleteColor);
                        resultSet.SetValue(resultSet.GetOrdinal("RemeasureUndoColor"), userSettings.RemeasureUndoColor);
                        resultSet.SetValue(resultSet.GetOrdinal("TiltEventsColor"), userSettings.TiltEventsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("ChecklistEventsColor"), userSettings.ChecklistEventsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("CookingEventsColor"), userSettings.CookingEventsColor);
                        resultSet.SetValue(resultSet.GetOrdinal("CoolingEventsColor"), userSettings.CoolingEventsColor);
                        resultSet.SetByte(resultSet.GetOrdinal("FiscalWeekStart"), userSettings.FiscalWeekStart);
                        resultSet.SetByte(resultSet.GetOrdinal("GroupNumIndex"), userSettings.GroupNumIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("GroupNumVisible"), userSettings.GroupNumVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("UnitSerialIndex"), userSettings.UnitSerialIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("UnitSerialVisible"), userSettings.UnitSerialVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("UnitNameIndex"), userSettings.UnitNameIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("UnitNameVisible"), userSettings.UnitNameVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("UserIndex"), userSettings.UserIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("UserVisible"), userSettings.UserVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("DateIndex"), userSettings.DateIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("DateVisible"), userSettings.DateVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("TimeIndex"), userSettings.TimeIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TimeVisible"), userSettings.TimeVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("ItemIndex"), userSettings.ItemIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ItemVisible"), userSettings.ItemVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("ProgramGroupIndex"), userSettings.ProgramGroupIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ProgramGroupVisible"), userSettings.ProgramGroupVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("ProgramIndex"), userSettings.ProgramIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ProgramVisible"), userSettings.ProgramVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("EquipmentIndex"), userSettings.EquipmentIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("EquipmentVisible"), userSettings.EquipmentVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("ZoneIndex"), userSettings.ZoneIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ZoneVisible"), userSettings.ZoneVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("ZoneLimitsIndex"), userSettings.ZoneLimitsIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("ZoneLimitsVisible"), userSettings.ZoneLimitsVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("TempIndex"), userSettings.TempIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TempVisible"), userSettings.TempVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("OutcomeIndex"), userSettings.OutcomeIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("OutcomeVisible"), userSettings.OutcomeVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("TempDiffIndex"), userSettings.TempDiffIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("TempDiffVisible"), userSettings.TempDiffVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("CommentsIndex"), userSettings.CommentsIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("CommentsVisible"), userSettings.CommentsVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("VerifiedByIndex"), userSettings.VerifiedByIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("VerifiedByVisible"), userSettings.VerifiedByVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("QuestionIndex"), userSettings.QuestionIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("QuestionVisible"), userSettings.QuestionVisible);
                        resultSet.SetByte(resultSet.GetOrdinal("AnswerIndex"), userSettings.AnswerIndex);
                        resultSet.SetBoolean(resultSet.GetOrdinal("AnswerVisible"), userSettings.AnswerVisible);
                        // QuestionWidth and AnswerWidth are cast explicitly to double for
                        // SetDouble.
                        resultSet.SetDouble(resultSet.GetOrdinal("QuestionWidth"), ((double)userSettings.QuestionWidth));
                        resultSet.SetDouble(resultSet.GetOrdinal("AnswerWidth"), ((double)userSettings.AnswerWidth));
                        resultSet.SetBoolean(resultSet.GetOrdinal("ReverseChronoOrder"), userSettings.ReverseChronoOrder);
                        resultSet.Update();
                    }
                    else // if record doesn't exist, create new record for the settings
                        InsertRows("ViewSettings", new List<ViewSettings> { userSettings });
                }
                // Returns numRowsInserted plus one, as the other save methods do.
                return numRowsInserted + 1;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                resultSet?.Close();
            }
        }
    }
}
