/*
 * Writes view settings, version records and zone definitions to a SQL Server Compact database, and
 * deletes event rows that fall in a date range. Each save opens a table-direct, updatable result
 * set on a primary-key index and overwrites existing rows in place. Rows that have no slot to fill
 * go to InsertRows. The value each method returns is computed from numRowsInserted, which
 * RecordNumRowsInserted sets from a SqlCeRowsCopied event. SaveZones first bumps and saves the
 * shared configuration, and it raises Repository.Instance.SavingToDB while it writes. Helper
 * methods truncate strings to column limits, convert ID arrays and settings lists to
 * BinaryFormatter blobs and back, copy strings to raw UTF-16 bytes, and reinterpret a byte as a
 * signed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Data.Common;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using Telerik.Windows.Controls;
using System.Windows;
using ErikEJ.SqlCe;
using NLog;


namespace BRADEVAN
{
    public partial class TTDatabase
    {
        //Save methods

        #region - Admin -

        public int SaveAdminSettings(ViewSettings adminSettings)
        {
            // The import configuration is marked dirty before any database work, so the flag stays
            // set even if the save below throws.
            Repository.Instance.Configuration.ImportDirty = true;
            SqlCeResultSet rs = null;
            try
            {
                // globalConn is the shared connection and is not opened or closed here. The using
                // block disposes only the command, and the result set is closed in finally.
                using (SqlCeCommand cmd = new SqlCeCommand("ViewSettings", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_ViewSettings";
                    // Together with TableDirect and IndexName, a Match range on key 1 seeks the
                    // single ViewSettings row whose primary key is 1. Settings are kept in that
                    // one row.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { 1 }, null);
                    // Updatable is required for the Set* calls and Update below. Scrollable keeps
                    // the cursor usable after an update.
                    rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    if (rs.Read())
                    {
                        rs.SetByte(rs.GetOrdinal("TempRes"), adminSettings.TempRes);
                        // TempUnits is stored as its ToString text, not as a number, so code that
                        // reads it back must parse that text.
                        rs.SetValue(rs.GetOrdinal("TempUnits"), adminSettings.TempUnits.ToString());
                        rs.SetValue(rs.GetOrdinal("DateFormat"), adminSettings.DateFormat);
                        rs.SetValue(rs.GetOrdinal("TimeFormat"), adminSettings.TimeFormat);
                        rs.SetBoolean(rs.GetOrdinal("GroupEvents"), adminSettings.GroupEvents);
                        rs.SetValue(rs.GetOrdinal("InRangeColor"), adminSettings.InRangeColor);
                        rs.SetValue(rs.GetOrdinal("CustomCorrOptionsColor"), adminSettings.CustomCorrOptionsColor);
                        rs.SetValue(rs.GetOrdinal("CorrSessionEventsColor"), adminSettings.CorrSessionEventsColor);
                        rs.SetValue(rs.GetOrdinal("AdminAlertsColor"), adminSettings.AdminAlertsColor);
                        rs.SetValue(rs.GetOrdinal("ProgramCompleteColor"), adminSettings.ProgramCompleteColor);
                        rs.SetValue(rs.GetOrdinal("RemeasureUndoColor"), adminSettings.RemeasureUndoColor);
                        rs.SetValue(rs.GetOrdinal("TiltEventsColor"), adminSettings.TiltEventsColor);
                        rs.SetValue(rs.GetOrdinal("ChecklistEventsColor"), adminSettings.ChecklistEventsColor);
                        rs.SetValue(rs.GetOrdinal("CookingEventsColor"), adminSettings.CookingEventsColor);
                        rs.SetValue(rs.GetOrdinal("CoolingEventsColor"), adminSettings.CoolingEventsColor);
                        rs.SetByte(rs.GetOrdinal("FiscalWeekStart"), adminSettings.FiscalWeekStart);
                        rs.SetByte(rs.GetOrdinal("EventNumIndex"), adminSettings.EventNumIndex);
                        rs.SetBoolean(rs.GetOrdinal("EventNumVisible"), adminSettings.EventNumVisible);
                        rs.SetByte(rs.GetOrdinal("GroupNumIndex"), adminSettings.GroupNumIndex);
                        rs.SetBoolean(rs.GetOrdinal("GroupNumVisible"), adminSettings.GroupNumVisible);
                        rs.SetByte(rs.GetOrdinal("SeqNumIndex"), adminSettings.SeqNumIndex);
                        rs.SetBoolean(rs.GetOrdinal("SeqNumVisible"), adminSettings.SeqNumVisible);
                        rs.SetByte(rs.GetOrdinal("UnitSerialIndex"), adminSettings.UnitSerialIndex);
                        rs.SetBoolean(rs.GetOrdinal("UnitSerialVisible"), adminSettings.UnitSerialVisible);
                        rs.SetByte(rs.GetOrdinal("UnitNameIndex"), adminSettings.UnitNameIndex);
                        rs.SetBoolean(rs.GetOrdinal("UnitNameVisible"), adminSettings.UnitNameVisible);
                        rs.SetByte(rs.GetOrdinal("UserIndex"), adminSettings.UserIndex);
                        rs.SetBoolean(rs.GetOrdinal("UserVisible"), adminSettings.UserVisible);
                        rs.SetByte(rs.GetOrdinal("DateIndex"), adminSettings.DateIndex);
                        rs.SetBoolean(rs.GetOrdinal("DateVisible"), adminSettings.DateVisible);
                        rs.SetByte(rs.GetOrdinal("TimeIndex"), adminSettings.TimeIndex);
                        rs.SetBoolean(rs.GetOrdinal("TimeVisible"), adminSettings.TimeVisible);
                        rs.SetByte(rs.GetOrdinal("ItemIndex"), adminSettings.ItemIndex);
                        rs.SetBoolean(rs.GetOrdinal("ItemVisible"), adminSettings.ItemVisible);
                        rs.SetByte(rs.GetOrdinal("ProgramGroupIndex"), adminSettings.ProgramGroupIndex);
                        rs.SetBoolean(rs.GetOrdinal("ProgramGroupVisible"), adminSettings.ProgramGroupVisible);
                        rs.SetByte(rs.GetOrdinal("ProgramIndex"), adminSettings.ProgramIndex);
                        rs.SetBoolean(rs.GetOrdinal("ProgramVisible"), adminSettings.ProgramVisible);
                        rs.SetByte(rs.GetOrdinal("EquipmentIndex"), adminSettings.EquipmentIndex);
                        rs.SetBoolean(rs.GetOrdinal("EquipmentVisible"), adminSettings.EquipmentVisible);
                        rs.SetByte(rs.GetOrdinal("ZoneIndex"), adminSettings.ZoneIndex);
                        rs.SetBoolean(rs.GetOrdinal("ZoneVisible"), adminSettings.ZoneVisible);
                        rs.SetByte(rs.GetOrdinal("ZoneLimitsIndex"), adminSettings.ZoneLimitsIndex);
                        rs.SetBoolean(rs.GetOrdinal("ZoneLimitsVisible"), adminSettings.ZoneLimitsVisible);
                        rs.SetByte(rs.GetOrdinal("TempIndex"), adminSettings.TempIndex);
                        rs.SetBoolean(rs.GetOrdinal("TempVisible"), adminSettings.TempVisible);
                        rs.SetByte(rs.GetOrdinal("OutcomeIndex"), adminSettings.OutcomeIndex);
                        rs.SetBoolean(rs.GetOrdinal("OutcomeVisible"), adminSettings.OutcomeVisible);
                        rs.SetByte(rs.GetOrdinal("TempDiffIndex"), adminSettings.TempDiffIndex);
                        rs.SetBoolean(rs.GetOrdinal("TempDiffVisible"), adminSettings.TempDiffVisible);
                        rs.SetByte(rs.GetOrdinal("CommentsIndex"), adminSettings.CommentsIndex);
                        rs.SetBoolean(rs.GetOrdinal("CommentsVisible"), adminSettings.CommentsVisible);
                        rs.SetByte(rs.GetOrdinal("VerifiedByIndex"), adminSettings.VerifiedByIndex);
                        rs.SetBoolean(rs.GetOrdinal("VerifiedByVisible"), adminSettings.VerifiedByVisible);
                        rs.SetByte(rs.GetOrdinal("QuestionIndex"), adminSettings.QuestionIndex);
                        rs.SetBoolean(rs.GetOrdinal("QuestionVisible"), adminSettings.QuestionVisible);
                        rs.SetByte(rs.GetOrdinal("AnswerIndex"), adminSettings.AnswerIndex);
                        rs.SetBoolean(rs.GetOrdinal("AnswerVisible"), adminSettings.AnswerVisible);
                        // The widths are cast to double because the columns are written with
                        // SetDouble.
                        rs.SetDouble(rs.GetOrdinal("QuestionWidth"), (double)adminSettings.QuestionWidth);
                        rs.SetDouble(rs.GetOrdinal("AnswerWidth"), (double)adminSettings.AnswerWidth);
                        rs.SetBoolean(rs.GetOrdinal("ReverseChronoOrder"), adminSettings.ReverseChronoOrder);
                        // Update commits the pending Set* values to the current row. Without it
                        // they are lost when the result set closes.
                        rs.Update();
                    }
                    else
                    {
                        // No row with key 1 exists yet, so the settings are wrapped in a one-item
                        // list for InsertRows, which takes a list of rows.
                        List<ViewSettings> setting = new List<ViewSettings>();
                        setting.Add(adminSettings);
                        InsertRows("ViewSettings", setting);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at Trace level together with the running version number,
                // then rethrown unchanged so the caller still sees it.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                // rs stays null if ExecuteResultSet never ran, so the close is guarded.
                if (rs != null)
                    rs.Close();
            }

            // numRowsInserted is not reset here. On the update path it still holds the count from
            // whatever bulk copy last raised RecordNumRowsInserted, and this method returns that
            // count plus one.
            return numRowsInserted + 1;
        }

        public int SaveVersionRecord(VersionRecord verRecord)
        {
            // A DB_Id of 0 marks a record that has never been stored, so it is inserted rather
            // than looked up.
            if (verRecord.DB_Id == 0)                               // new VersionRecord
            {
                List<VersionRecord> records = new List<VersionRecord>();
                records.Add(verRecord);

                InsertRows("VersionHistory", records);
            }

            else                                                         // existing VersionRecord
            {
                SqlCeResultSet rs = null;

                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("VersionHistory", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_VersionHistory";
                        // The seek is on the primary key, so at most one row matches the record's
                        // DB_Id.
                        cmd.SetRange(DbRangeOptions.Match, new object[] { verRecord.DB_Id }, null);
                        rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // If no row has that DB_Id, nothing is written and no error is raised.
                        if (rs.Read())
                        {
                            rs.SetValue(rs.GetOrdinal("Version"), verRecord.Version);
                            rs.SetDateTime(rs.GetOrdinal("DateFirstRun"), verRecord.DateFirstRun);
                            rs.SetBoolean(rs.GetOrdinal("FreshInstall"), verRecord.FreshInstall);
                            rs.SetDateTime(rs.GetOrdinal("DateTermsAccepted"), verRecord.DateTermsAccepted);

                            rs.Update();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    if (rs != null)
                        rs.Close();
                }
            }
            return numRowsInserted + 1;
        }

        #endregion

        #region - Retained -

        public int SaveZones(List<DBReadyZone> zones)
        {
            // ConfigNum is incremented and saved through SaveConfiguration before any zone is
            // touched. The stored configuration number therefore changes on every call, even if
            // the zone write later fails.
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;

            SaveConfiguration(Repository.Instance.Configuration);

            // SavingToDB is set for the whole save and cleared at the end only when the method
            // returns normally. An exception rethrown from the zone write leaves it true.
            Repository.Instance.SavingToDB = true;
            SqlCeResultSet rs = null;
            // dbRows comes from the cached TableRowCounts, not from a fresh count. The branches
            // below assume it equals the real number of Zones rows, and GetTableRowCounts
            // refreshes the cache at the end.
            int dbRows = TableRowCounts["Zones"];
            // IDMon supplies SmallIDs for zones whose SmallID is 0. The overwrite paths draw them
            // one at a time with GetNextID, and the insert paths fill a whole list with
            // AssignSmallIDs.
            SmallIDMonitor IDMon = new SmallIDMonitor("Zones", globalConn);

            // With an empty table there is nothing to overwrite, so every zone gets its SmallID
            // assigned and the list is bulk-inserted.
            if (dbRows == 0)                                        // all new items
            {
                InsertRows("Zones", IDMon.AssignSmallIDs(zones));
            }

            else                                                    // existing database
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("Zones", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_Zones";
                        // No SetRange is applied, so the cursor walks every Zones row in PK_Zones
                        // order. Rows are reused by position, not matched to zones by identity.
                        rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // Example: with 5 stored rows and 3 zones, the first 3 rows in index order
                        // take zones 0 to 2, and the loop below deletes rows 4 and 5. With equal
                        // counts every row is overwritten and nothing is deleted.
                        if (dbRows >= zones.Count())                    // possible overwrite
                        {
                            foreach (DBReadyZone zone in zones)
                            {
                                // If the table holds fewer rows than the cache says, Read returns
                                // false and the remaining zones are not written anywhere.
                                if (rs.Read())
                                {
                                    // A SmallID of 0 means none has been assigned yet, so the
                                    // monitor's next ID is used. Any other value is kept as it is.
                                    rs.SetInt16(rs.GetOrdinal("SmallID"), (zone.SmallID == 0) ? IDMon.GetNextID() : zone.SmallID);
                                    // Names longer than MAX_STRING_LEN are truncated by
                                    // EnforceLength before they are stored.
                                    rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(zone.Name));
                                    rs.SetBoolean(rs.GetOrdinal("FMDEnabled"), zone.FMDEnabled);
                                    rs.SetFloat(rs.GetOrdinal("Level0TempMin"), zone.Level0TempMin);
                                    rs.SetFloat(rs.GetOrdinal("Level0TempMax"), zone.Level0TempMax);

                                    // A null or empty option array is written as zero bytes by
                                    // passing a null buffer with length 0, which avoids reading
                                    // Length on a null array.
                                    if (zone.Level0BelowMinOptions != null && zone.Level0BelowMinOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level0BelowMinOptions"), 0, zone.Level0BelowMinOptions, 0, zone.Level0BelowMinOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level0BelowMinOptions"), 0, null, 0, 0);

                                    if (zone.Level0AboveMaxOptions != null && zone.Level0AboveMaxOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level0AboveMaxOptions"), 0, zone.Level0AboveMaxOptions, 0, zone.Level0AboveMaxOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level0AboveMaxOptions"), 0, null, 0, 0);

                                    rs.SetFloat(rs.GetOrdinal("Level1TempMin"), zone.Level1TempMin);
                                    rs.SetFloat(rs.GetOrdinal("Level1TempMax"), zone.Level1TempMax);

                                    if (zone.Level1BelowMinOptions != null && zone.Level1BelowMinOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level1BelowMinOptions"), 0, zone.Level1BelowMinOptions, 0, zone.Level1BelowMinOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level1BelowMinOptions"), 0, null, 0, 0);

                                    if (zone.Level1AboveMaxOptions != null && zone.Level1AboveMaxOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level1AboveMaxOptions"), 0, zone.Level1AboveMaxOptions, 0, zone.Level1AboveMaxOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level1AboveMaxOptions"), 0, null, 0, 0);


                                    rs.SetFloat(rs.GetOrdinal("Level2TempMin"), zone.Level2TempMin);
                                    rs.SetFloat(rs.GetOrdinal("Level2TempMax"), zone.Level2TempMax);

                                    if (zone.Level2BelowMinOptions != null && zone.Level2BelowMinOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level2BelowMinOptions"), 0, zone.Level2BelowMinOptions, 0, zone.Level2BelowMinOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level2BelowMinOptions"), 0, null, 0, 0);

                                    if (zone.Level2AboveMaxOptions != null && zone.Level2AboveMaxOptions.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Level2AboveMaxOptions"), 0, zone.Level2AboveMaxOptions, 0, zone.Level2AboveMaxOptions.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Level2AboveMaxOptions"), 0, null, 0, 0);


                                    rs.Update();
                                }
                            }
                            // After the last zone the cursor sits on the last overwritten row.
                            // Each further Read lands on a row with no zone left for it, and that
                            // row is deleted.
                            while (rs.Read())                                   // delete leftovers 
                            {
                                rs.Delete();
                            }
                        }

                        else if (dbRows < zones.Count())                    // definite additions
                        {
                            // ToList makes a copy, so the RemoveAt calls below shrink only the
                            // copy and never the caller's list.
                            List<DBReadyZone> leftoverZones = zones.ToList();
                            // The loop runs over stored rows, not zones, and each row takes the
                            // front zone of the copy. Because dbRows is less than the zone count,
                            // a zone remains for each row, as long as the cached count is
                            // accurate.
                            while (rs.Read())
                            {
                                rs.SetInt16(rs.GetOrdinal("SmallID"), (leftoverZones[0].SmallID == 0) ? IDMon.GetNextID() : leftoverZones[0].SmallID);
                                rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(leftoverZones[0].Name));
                                rs.SetBoolean(rs.GetOrdinal("FMDEnabled"), leftoverZones[0].FMDEnabled);
                                rs.SetFloat(rs.GetOrdinal("Level0TempMin"), leftoverZones[0].Level0TempMin);
                                rs.SetFloat(rs.GetOrdinal("Level0TempMax"), leftoverZones[0].Level0TempMax);

                                if (leftoverZones[0].Level0BelowMinOptions != null && leftoverZones[0].Level0BelowMinOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level0BelowMinOptions"), 0, leftoverZones[0].Level0BelowMinOptions, 0, leftoverZones[0].Level0BelowMinOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level0BelowMinOptions"), 0, null, 0, 0);

                                if (leftoverZones[0].Level0AboveMaxOptions != null && leftoverZones[0].Level0AboveMaxOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level0AboveMaxOptions"), 0, leftoverZones[0].Level0AboveMaxOptions, 0, leftoverZones[0].Level0AboveMaxOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level0AboveMaxOptions"), 0, null, 0, 0);

                                rs.SetFloat(rs.GetOrdinal("Level1TempMin"), leftoverZones[0].Level1TempMin);
                                rs.SetFloat(rs.GetOrdinal("Level1TempMax"), leftoverZones[0].Level1TempMax);

                                if (leftoverZones[0].Level1BelowMinOptions != null && leftoverZones[0].Level1BelowMinOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level1BelowMinOptions"), 0, leftoverZones[0].Level1BelowMinOptions, 0, leftoverZones[0].Level1BelowMinOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level1BelowMinOptions"), 0, null, 0, 0);

                                if (leftoverZones[0].Level1AboveMaxOptions != null && leftoverZones[0].Level1AboveMaxOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level1AboveMaxOptions"), 0, leftoverZones[0].Level1AboveMaxOptions, 0, leftoverZones[0].Level1AboveMaxOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level1AboveMaxOptions"), 0, null, 0, 0);

                                rs.SetFloat(rs.GetOrdinal("Level2TempMin"), leftoverZones[0].Level2TempMin);
                                rs.SetFloat(rs.GetOrdinal("Level2TempMax"), leftoverZones[0].Level2TempMax);

                                if (leftoverZones[0].Level2BelowMinOptions != null && leftoverZones[0].Level2BelowMinOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level2BelowMinOptions"), 0, leftoverZones[0].Level2BelowMinOptions, 0, leftoverZones[0].Level2BelowMinOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level2BelowMinOptions"), 0, null, 0, 0);

                                if (leftoverZones[0].Level2AboveMaxOptions != null && leftoverZones[0].Level2AboveMaxOptions.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Level2AboveMaxOptions"), 0, leftoverZones[0].Level2AboveMaxOptions, 0, leftoverZones[0].Level2AboveMaxOptions.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Level2AboveMaxOptions"), 0, null, 0, 0);

                                rs.Update();
                                // The front zone is removed only after Update. The next row then
                                // takes the next zone, and what remains afterward is exactly the
                                // set of zones that got no row.
                                leftoverZones.RemoveAt(0);
                            }
                            // The zones that found no existing row receive SmallIDs and are
                            // bulk-inserted. This call can update numRowsInserted through the copy
                            // event.
                            InsertRows("Zones", IDMon.AssignSmallIDs(leftoverZones));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    if (rs != null)
                        rs.Close();
                }
            }

            // The cached row counts are refreshed so the next SaveZones starts from the new Zones
            // count.
            GetTableRowCounts();
            Repository.Instance.SavingToDB = false;
            return numRowsInserted + 1;
        }

        #endregion

        //Delete methods   

        public int DeleteOldEvents(DateTime startDate, DateTime endDate)
        {
            SqlCeResultSet rs = null;
            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("EventData", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_EventData";

                    // The range assumes EventData keys hold the day as yyMMdd in their leading
                    // digits, with 13 more digits below. Multiplying the six-digit day value N by
                    // 10^13 gives the lowest possible key for that day, and only the date part of
                    // each DateTime matters.
                    long dayStart = (long.Parse(startDate.ToString("yyMMdd")) * 10000000000000);
                    long dayEnd = (long.Parse(endDate.ToString("yyMMdd")) * 10000000000000);

                    // ExclusiveEnd deletes keys at or above dayStart and below dayEnd, so rows on
                    // endDate's own day are kept. If start and end fall on the same day, nothing
                    // is deleted.
                    cmd.SetRange(DbRangeOptions.ExclusiveEnd, new object[] { dayStart }, new object[] { dayEnd });

                    rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    // Read moves to the next row after each Delete, so the loop removes every row
                    // in the range.
                    while (rs.Read())
                    {
                        rs.Delete();
                    }
                }

                using (SqlCeCommand cmd = new SqlCeCommand("SecurityEvents", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_SecurityEvents";
                    // SecurityEvents is keyed by DateTime ticks, so these bounds are exact
                    // instants. Unlike the EventData range above, the time of day in startDate and
                    // endDate changes which rows are removed.
                    long dayStart = startDate.Ticks;
                    long dayEnd = endDate.Ticks;

                    cmd.SetRange(DbRangeOptions.ExclusiveEnd, new object[] { dayStart }, new object[] { dayEnd });

                    rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    while (rs.Read())
                    {
                        rs.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rs != null)
                    rs.Close();
            }

            // Nothing is inserted here, so the result only reflects the last value
            // RecordNumRowsInserted stored.
            return numRowsInserted + 1;
        }

        #region - Verification -

        /// <summary>
        /// The default of -1, or any negative length, selects MAX_STRING_LEN. A length of 0 gives
        /// an empty string, and null passes through as null. Example: "abcdefgh" with length 5
        /// becomes Remove(5, 3), which is "abcde". Being static, it can be called without a
        /// database instance.
        /// </summary>
        public static string EnforceLength(string text, int length = -1)
        {
            if (text == null)
            return null;

            int maxLength = (length < 0) ? MAX_STRING_LEN : length;

            string newText = text;
            if (text.Length > maxLength)
                newText = text.Remove(maxLength, text.Length - maxLength);

            return newText;
        }

        /// <summary>
        /// Works like EnforceLength but always uses MAX_LONGSTRING_LEN, with no override parameter.
        /// </summary>
        public string EnforceLongLength(string text)
        {
            if (text == null)
                return null;

            string newText = text;
            if (text.Length > MAX_LONGSTRING_LEN)
                newText = text.Remove(MAX_LONGSTRING_LEN, text.Length - MAX_LONGSTRING_LEN);

            return newText;
        }

        #endregion

        #region - Serialization -

        /// <summary>
        /// Reverses SerializeIDArray. The cast throws InvalidCastException if the blob holds
        /// anything other than a short[], and a null buffer makes the MemoryStream constructor
        /// throw.
        /// </summary>
        public short[] DeserializeIDArray(byte[] buffer)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            short[] array = (short[])bf.Deserialize(ms);
            return array;
        }

        public byte[] SerializeIDArray(short[] idArray)
        {
            // A null array gives a null blob, unlike the settings serializers below, which return
            // an empty array for null.
            if (idArray == null)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, idArray);
            return ms.ToArray();
        }

        public IEnumerable<FilterSetting> DeserializeFilterSettings(byte[] buffer)
        {
            // An empty buffer gives null, which pairs with SerializeFilterSettings writing an
            // empty array for null, so a null list survives a round trip. A null buffer throws
            // when Length is read.
            if (buffer.Length == 0)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            // The cast succeeds for whatever concrete collection was serialized, and the object
            // returned is that same concrete type.
            var array = (IEnumerable<FilterSetting>)bf.Deserialize(ms);
            return array;
        }

        /// <summary>
        /// BinaryFormatter throws SerializationException unless the collection and every
        /// FilterSetting in it are marked serializable.
        /// </summary>
        public byte[] SerializeFilterSettings(IEnumerable<FilterSetting> settings)
        {
            if (settings == null)
                return new byte[0];

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, settings);

            return ms.ToArray();
        }

        public IEnumerable<SortSetting> DeserializeSortSettings(byte[] buffer)
        {
            // An empty buffer gives null, matching SerializeSortSettings, which writes an empty
            // array for a null list.
            if (buffer.Length == 0)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            var array = ((IEnumerable<SortSetting>)bf.Deserialize(ms));
            return array;
        }

        /// <summary>
        /// A null list gives an empty array rather than null, so the blob column always receives a
        /// byte array.
        /// </summary>
        public byte[] SerializeSortSettings(IEnumerable<SortSetting> settings)
        {
            if (settings == null)
                return new byte[0];

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, settings);

            return ms.ToArray();
        }

        public IEnumerable<SmsRecipient> DeserializeSmsRecipients(byte[] buffer)
        {
            // An empty buffer gives null, matching SerializeSmsRecipients, which writes an empty
            // array for a null list.
            if (buffer.Length == 0)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            var array = (IEnumerable<SmsRecipient>)bf.Deserialize(ms);
            return array;
        }

        /// <summary>
        /// The collection and each SmsRecipient must be serializable, or Serialize throws.
        /// </summary>
        public byte[] SerializeSmsRecipients(IEnumerable<SmsRecipient> recipients)
        {
            if (recipients == null)
                return new byte[0];

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, recipients);

            return ms.ToArray();
        }

        #endregion

        #region - Handlers -

        public void RecordNumRowsInserted(object sender, SqlCeRowsCopiedEventArgs e)
        {
            // RowsCopied is a long cast to int. Each time the event fires it overwrites the field,
            // so the field holds only the count from the latest copy.
            numRowsInserted = (int)e.RowsCopied;
        }

        #endregion


        //Misc methods

        public byte[] GetBytes(string str)
        {
            if (str == null)
                return null;

            // Each char becomes two bytes: the raw UTF-16 code unit in the machine's byte order,
            // with no Encoding involved. "AB" gives 4 bytes.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public string GetString(byte[] bytes)
        {
            // Reverses GetBytes. The byte length must be even, because an odd length leaves the
            // char buffer one byte short and BlockCopy throws ArgumentException. A null array
            // throws when Length is read.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        /// <summary>
        /// Reinterprets 0 to 255 as a signed two's-complement byte: values below 128 are unchanged,
        /// and others have 256 subtracted. For example, 200 gives -56, 128 gives -128 and 255 gives
        /// -1. The result always lies in -128 to 127, so ToSByte does not overflow.
        /// </summary>
        public static sbyte ConvertTo2Complement(byte b)
        {
            if (b < 128)
                return Convert.ToSByte(b);
            else
                return Convert.ToSByte(Convert.ToInt32(b) - 256);
        }
    }
}
