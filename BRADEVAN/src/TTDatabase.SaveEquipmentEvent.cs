/*
 * Writes equipment records and edits to single events into a SQL Server Compact database through
 * table-direct, updatable result sets that share globalConn. SaveEquipment first bumps and saves
 * the configuration. It then either bulk-inserts into an empty Equipment table, or overwrites
 * existing rows in primary-key order and deletes the surplus rows or inserts the surplus records.
 * SaveEvent finds the EventData row for one event number and rewrites only its comments and
 * verifier. Both methods log a failure with the current version number before rethrowing, and
 * close their result set in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using NLog;
using BRADEVAN;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        public int SaveEquipment(List<DBReadyEquipment> equipment)
        {
            //Bump the config number whenever saving equipment, to keep data in sync
            Repository.Instance.Configuration.ConfigNum++;
            // The configuration is saved before any equipment row is touched, so a later failure
            // here still leaves SaveConfiguration already called with the bumped ConfigNum.
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet rs = null;
            // The branch choice relies on this cached count rather than a fresh query. If it
            // differs from the table's real rows, records can be skipped or rows left unmatched.
            var numRowsInDatabase = TableRowCounts["Equipment"];
            var smallIdMonitor = new SmallIDMonitor("Equipment", globalConn);

            //If the database is currently empty, simply insert all the records quickly
            if (numRowsInDatabase == 0)
            {
                InsertRows("Equipment", smallIdMonitor.AssignSmallIDs(equipment));
            }
            else
            {
                try
                {
                    using (var cmd = new SqlCeCommand("Equipment", globalConn))
                    {
                        cmd.CommandType = System.Data.CommandType.TableDirect;
                        // Setting the index makes rows come back in primary-key order, which
                        // decides which incoming record overwrites which stored row.
                        cmd.IndexName = "PK_Equipment";

                        rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                        // Example: with 5 stored rows and 3 records, rows 1 to 3 are overwritten
                        // in order and rows 4 and 5 are deleted. With equal counts, every row is
                        // overwritten and nothing is deleted.
                        if (numRowsInDatabase >= equipment.Count())
                        {
                            foreach (var e in equipment)
                            {
                                if (rs.Read())
                                {
                                    // A SmallID of 0 means the record has none yet, so the monitor
                                    // supplies the next one. Any other value is kept.
                                    rs.SetInt16(rs.GetOrdinal("SmallID"), e.SmallID == 0 ? smallIdMonitor.GetNextID() : e.SmallID);
                                    rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(e.Name, -1));
                                    rs.SetInt16(rs.GetOrdinal("TempZoneID"), e.TempZoneID);
                                    // Null and empty arrays take the same branch, which passes a
                                    // null buffer with zero length instead of reading the array.
                                    if (e.Items != null && e.Items.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("Items"), 0, e.Items, 0, e.Items.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
                                    if (e.ReminderAlarms != null && e.ReminderAlarms.Length > 0)
                                        rs.SetBytes(rs.GetOrdinal("ReminderAlarms"), 0, e.ReminderAlarms, 0, e.ReminderAlarms.Length);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);

                                    rs.Update();
                                }
                            }

                            //Delete any rows remaining, since the incoming data had fewer records than the database
                            while (rs.Read())
                                rs.Delete();
                        }
                        else if (numRowsInDatabase < equipment.Count())
                        {
                            // ToList makes a separate list, so the RemoveAt calls below leave the
                            // caller's list unchanged.
                            var remainingRecords = equipment.ToList();

                            // Example: with 2 stored rows and 5 records, records 1 and 2 overwrite
                            // the rows and are removed from the list. Records 3 to 5 are then
                            // inserted below.
                            while (rs.Read())
                            {
                                rs.SetInt16(rs.GetOrdinal("SmallID"), remainingRecords[0].SmallID == 0 ? smallIdMonitor.GetNextID() : remainingRecords[0].SmallID);
                                rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(remainingRecords[0].Name, -1));
                                rs.SetInt16(rs.GetOrdinal("TempZoneID"), remainingRecords[0].TempZoneID);
                                if (remainingRecords[0].Items != null && remainingRecords[0].Items.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("Items"), 0, remainingRecords[0].Items, 0, remainingRecords[0].Items.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
                                if (remainingRecords[0].ReminderAlarms != null && remainingRecords[0].ReminderAlarms.Length > 0)
                                    rs.SetBytes(rs.GetOrdinal("ReminderAlarms"), 0, remainingRecords[0].ReminderAlarms, 0, remainingRecords[0].ReminderAlarms.Length);
                                else
                                    rs.SetBytes(rs.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);

                                rs.Update();

                                remainingRecords.RemoveAt(0);
                            }

                            //There were more records in the payload than in the database, so insert them now
                            InsertRows("Equipment", smallIdMonitor.AssignSmallIDs(remainingRecords));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Trace($"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                    // The bare throw rethrows the original exception with its stack trace once it
                    // has been logged.
                    throw;
                }
                finally
                {
                    // rs is still null if the failure happened before ExecuteResultSet, so it is
                    // only closed when it was opened.
                    if (rs != null)
                        rs.Close();
                }
            }

            // The counts are re-read after the writes, so the next save chooses its branch from
            // the new row total.
            GetTableRowCounts();
            return numRowsInserted + 1;
        }

        public int SaveEvent(TTEvent item)
        {
            SqlCeResultSet rs = null;

            try
            {
                using (var cmd = new SqlCeCommand("EventData", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_EventData";
                    // The Match range limits the result set to rows whose primary key equals this
                    // event number.
                    cmd.SetRange(DbRangeOptions.Match, new object[]{ item.EventNum }, null);
                    rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                    // If no row matches, nothing is written and no error is raised.
                    if (rs.Read())
                    {
                        rs.SetValue(rs.GetOrdinal("Comments"), item.Comments);
                        rs.SetValue(rs.GetOrdinal("VerifiedBy"), item.VerifiedBy);
                        rs.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Trace($"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                throw;
            }
            finally
            {
                if (rs != null)
                    rs.Close();
            }

            return numRowsInserted + 1;
        }
    }
}
