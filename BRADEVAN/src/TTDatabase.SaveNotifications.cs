/*
 * Saves two lists of settings, IA notifications and Veltador monitor shifts, into their SQL Server
 * CE tables by reusing existing rows in place rather than clearing the table. Each save reads the
 * cached row count from TableRowCounts. An empty table gets a plain InsertRows; otherwise a
 * TableDirect updatable cursor over the primary-key index overwrites rows in key order, then
 * either deletes surplus rows or inserts the items left over. Both methods share globalConn, log
 * failures at Trace level before rethrowing, and finish by calling GetTableRowCounts so the cached
 * counts match the table for the next save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Rows are matched to notifications only by position in PK_IANotifications order, so a
        /// stored row keeps its key but takes on the fields of whichever notification lands at that
        /// position.
        /// </summary>
        public int SaveIANotifications(IEnumerable<IANotification> notifications)
        {
            // The configuration number is bumped and saved before any notification row is touched
            // and outside the try block, so it stays incremented even if the notification write
            // later throws.
            Repository.Instance.Configuration.ConfigNum++;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet rs = null;
            // The count comes from the cached TableRowCounts dictionary, not from a fresh query,
            // so it reflects the table as of the last GetTableRowCounts call, which both save
            // methods make at their end.
            int rowCount = TableRowCounts["IANotifications"];

            if (rowCount == 0)
            {
                // With no stored rows there is nothing to overwrite, so every notification goes
                // through InsertRows and no cursor is opened.
                InsertRows("IANotifications", notifications);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("IANotifications", globalConn))
                    {
                        // TableDirect with an IndexName opens the table itself through the
                        // primary-key index, so Read walks rows in key order, and that order
                        // decides which row each notification overwrites.
                        cmd.CommandType = System.Data.CommandType.TableDirect;
                        cmd.IndexName = "PK_IANotifications";

                        // Updatable is needed for the Set calls, Update and Delete below. rs is
                        // declared outside the using block so the finally clause can close it even
                        // when an exception escapes.
                        rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // Shrink-or-same case, e.g. 5 stored rows and 3 notifications: rows 1 to 3
                        // are overwritten in key order and the loop after the foreach deletes rows
                        // 4 and 5.
                        if (rowCount >= notifications.Count())
                        {
                            foreach (IANotification notification in notifications)
                                if (rs.Read())
                                {
                                    rs.SetBoolean(rs.GetOrdinal("Enabled"), notification.Enabled);
                                    // An empty Weekdays array is written as a zero-length byte run
                                    // through SetBytes instead of through SetValue.
                                    if (notification.Weekdays.Length != 0)
                                        rs.SetValue(rs.GetOrdinal("Weekdays"), notification.Weekdays);
                                    else
                                        rs.SetBytes(rs.GetOrdinal("Weekdays"), 0, null, 0, 0);
                                    rs.SetByte(rs.GetOrdinal("StartHour"), notification.StartHour);
                                    rs.SetByte(rs.GetOrdinal("StartMin"), notification.StartMin);
                                    rs.SetBoolean(rs.GetOrdinal("StartAM"), notification.StartAM);
                                    rs.SetByte(rs.GetOrdinal("EndHour"), notification.EndHour);
                                    rs.SetByte(rs.GetOrdinal("EndMin"), notification.EndMin);
                                    rs.SetBoolean(rs.GetOrdinal("EndAM"), notification.EndAM);
                                    rs.SetInt16(rs.GetOrdinal("TargetTemplateId"), notification.TargetTemplateId);
                                    rs.SetInt16(rs.GetOrdinal("MinimumActivity"), notification.MinimumActivity);
                                    rs.SetBoolean(rs.GetOrdinal("SendEmail"), notification.SendEmail);
                                    // A null address is stored as the string form of DBNull.Value,
                                    // not as a database null.
                                    rs.SetString(rs.GetOrdinal("EmailToAddress"), notification.EmailToAddress ?? System.DBNull.Value.ToString());
                                    rs.SetBoolean(rs.GetOrdinal("SendTxtMsg"), notification.SendTxtMsg);
                                    // Null and empty SmsNumbers both end up as SqlBinary.Null in
                                    // the column.
                                    if (notification.SmsNumbers != null && notification.SmsNumbers.Length != 0)
                                        rs.SetValue(rs.GetOrdinal("SmsNumbers"), notification.SmsNumbers);
                                    else
                                        rs.SetValue(rs.GetOrdinal("SmsNumbers"), System.Data.SqlTypes.SqlBinary.Null);
                                    rs.SetDateTime(rs.GetOrdinal("LastIanEvaluation"), notification.LastIanEvaluation);

                                    // Update commits the current row's new values before the next
                                    // Read moves the cursor on.
                                    rs.Update();
                                }

                            // The cursor now sits just past the last overwritten row, so this
                            // removes every stored row beyond the number of notifications.
                            while (rs.Read())
                                rs.Delete();
                        }
                        else if (rowCount < notifications.Count())
                        {
                            // Grow case, e.g. 2 stored rows and 5 notifications: rows 1 and 2 take
                            // notifications 1 and 2 from the front of this copy, and the three
                            // left in it are inserted afterwards.
                            List<IANotification> notificationsList = notifications.ToList();

                            while (rs.Read())
                            {
                                // The loop runs once per stored row and always reads index 0;
                                // because this branch has more notifications than rows, the list
                                // never empties inside the loop.
                                rs.SetBoolean(rs.GetOrdinal("Enabled"), notificationsList[0].Enabled);
                                if (notificationsList[0].Weekdays.Length != 0)
                                    rs.SetValue(rs.GetOrdinal("Weekdays"), notificationsList[0].Weekdays);
                                else
                                    rs.SetBytes(rs.GetOrdinal("Weekdays"), 0, null, 0, 0);
                                rs.SetByte(rs.GetOrdinal("StartHour"), notificationsList[0].StartHour);
                                rs.SetByte(rs.GetOrdinal("StartMin"), notificationsList[0].StartMin);
                                rs.SetBoolean(rs.GetOrdinal("StartAM"), notificationsList[0].StartAM);
                                rs.SetByte(rs.GetOrdinal("EndHour"), notificationsList[0].EndHour);
                                rs.SetByte(rs.GetOrdinal("EndMin"), notificationsList[0].EndMin);
                                rs.SetBoolean(rs.GetOrdinal("EndAM"), notificationsList[0].EndAM);
                                rs.SetInt16(rs.GetOrdinal("TargetTemplateId"), notificationsList[0].TargetTemplateId);
                                rs.SetInt16(rs.GetOrdinal("MinimumActivity"), notificationsList[0].MinimumActivity);
                                rs.SetBoolean(rs.GetOrdinal("SendEmail"), notificationsList[0].SendEmail);
                                rs.SetString(rs.GetOrdinal("EmailToAddress"), notificationsList[0].EmailToAddress ?? System.DBNull.Value.ToString());
                                rs.SetBoolean(rs.GetOrdinal("SendTxtMsg"), notificationsList[0].SendTxtMsg);
                                if (notificationsList[0].SmsNumbers != null && notificationsList[0].SmsNumbers.Length != 0)
                                    rs.SetValue(rs.GetOrdinal("SmsNumbers"), notificationsList[0].SmsNumbers);
                                else
                                    rs.SetValue(rs.GetOrdinal("SmsNumbers"), System.Data.SqlTypes.SqlBinary.Null);
                                rs.SetDateTime(rs.GetOrdinal("LastIanEvaluation"), notificationsList[0].LastIanEvaluation);

                                rs.Update();
                                // Dropping the head after each Update makes index 0 the next
                                // notification for the next row.
                                notificationsList.RemoveAt(0);
                            }

                            // Only the notifications that had no stored row to overwrite remain in
                            // the list here.
                            InsertRows("IANotifications", notificationsList);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged with the current version number and rethrown with a bare
                    // throw, which keeps the original stack trace; the finally block still closes
                    // the cursor.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                { if (rs != null) rs.Close(); }
            }

            // Refreshes the cached counts so the next save picks its branch from the rows written
            // or deleted here.
            GetTableRowCounts();

            // Returns the numRowsInserted field plus one; the overwrite-and-delete path calls no
            // InsertRows here, so there the field keeps the value it already held.
            return numRowsInserted + 1;
        }

        /// <summary>
        /// Uses the same row-reuse scheme as SaveIANotifications for VeltadorMonitorShifts, but
        /// does not bump or save the configuration number first.
        /// </summary>
        public int SaveVeltadorMonitorShifts(IEnumerable<VeltadorMonitorShift> shifts)
        {
            SqlCeResultSet rs = null;
            int rowCount = TableRowCounts["VeltadorMonitorShifts"];

            if (rowCount == 0)
            {
                InsertRows("VeltadorMonitorShifts", shifts);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("VeltadorMonitorShifts", globalConn))
                    {
                        cmd.CommandType = System.Data.CommandType.TableDirect;
                        cmd.IndexName = "PK_VeltadorMonitorShifts";

                        rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // Example: 4 stored rows and 1 shift overwrite row 1 and delete rows 2 to
                        // 4; 4 rows and 4 shifts overwrite all four and the delete loop finds
                        // nothing.
                        if (rowCount >= shifts.Count())
                        {
                            foreach (VeltadorMonitorShift shift in shifts)
                                if (rs.Read())
                                {
                                    // A null Name is stored as the string form of DBNull.Value
                                    // rather than as a database null.
                                    rs.SetString(rs.GetOrdinal("Name"), shift.Name ?? System.DBNull.Value.ToString());
                                    rs.SetByte(rs.GetOrdinal("StartHour"), shift.StartHour);
                                    rs.SetByte(rs.GetOrdinal("StartMin"), shift.StartMin);
                                    rs.SetBoolean(rs.GetOrdinal("StartAM"), shift.StartAM);
                                    rs.SetByte(rs.GetOrdinal("EndHour"), shift.EndHour);
                                    rs.SetByte(rs.GetOrdinal("EndMin"), shift.EndMin);
                                    rs.SetBoolean(rs.GetOrdinal("EndAM"), shift.EndAM);
                                    rs.SetInt16(rs.GetOrdinal("MinTemps"), shift.MinTemps);
                                    rs.SetInt16(rs.GetOrdinal("MinAnswers"), shift.MinAnswers);
                                    rs.SetByte(rs.GetOrdinal("CutoffHour"), shift.CutoffHour);
                                    rs.SetByte(rs.GetOrdinal("CutoffMin"), shift.CutoffMin);
                                    rs.SetBoolean(rs.GetOrdinal("CutoffAM"), shift.CutoffAM);
                                    rs.SetInt16(rs.GetOrdinal("DesiredTemps"), shift.DesiredTemps);
                                    rs.SetInt16(rs.GetOrdinal("DesiredAnswers"), shift.DesiredAnswers);

                                    rs.Update();
                                }

                            // Deletes every stored row past the last one overwritten.
                            while (rs.Read())
                                rs.Delete();
                        }
                        else if (rowCount < shifts.Count())
                        {
                            // Reached only when the table has fewer rows than shifts, e.g. 1 row
                            // and 3 shifts: row 1 takes shift 1, and shifts 2 and 3 are inserted
                            // afterwards.
                            List<VeltadorMonitorShift> shiftsList = shifts.ToList();

                            // This pairs shifts with existing rows in PK_VeltadorMonitorShifts key
                            // order. The head of the list is consumed on each pass.
                            while (rs.Read())
                            {
                                rs.SetString(rs.GetOrdinal("Name"), shiftsList[0].Name ?? System.DBNull.Value.ToString());
                                rs.SetByte(rs.GetOrdinal("StartHour"), shiftsList[0].StartHour);
                                rs.SetByte(rs.GetOrdinal("StartMin"), shiftsList[0].StartMin);
                                rs.SetBoolean(rs.GetOrdinal("StartAM"), shiftsList[0].StartAM);
                                rs.SetByte(rs.GetOrdinal("EndHour"), shiftsList[0].EndHour);
                                rs.SetByte(rs.GetOrdinal("EndMin"), shiftsList[0].EndMin);
                                rs.SetBoolean(rs.GetOrdinal("EndAM"), shiftsList[0].EndAM);
                                rs.SetInt16(rs.GetOrdinal("MinTemps"), shiftsList[0].MinTemps);
                                rs.SetInt16(rs.GetOrdinal("MinAnswers"), shiftsList[0].MinAnswers);
                                rs.SetByte(rs.GetOrdinal("CutoffHour"), shiftsList[0].CutoffHour);
                                rs.SetByte(rs.GetOrdinal("CutoffMin"), shiftsList[0].CutoffMin);
                                rs.SetBoolean(rs.GetOrdinal("CutoffAM"), shiftsList[0].CutoffAM);
                                rs.SetInt16(rs.GetOrdinal("DesiredTemps"), shiftsList[0].DesiredTemps);
                                rs.SetInt16(rs.GetOrdinal("DesiredAnswers"), shiftsList[0].DesiredAnswers);

                                rs.Update();
                                shiftsList.RemoveAt(0);
                            }

                            // Inserts the shifts still in the list after every stored row was
                            // overwritten.
                            InsertRows("VeltadorMonitorShifts", shiftsList);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged with the version number and rethrown unchanged, as in
                    // SaveIANotifications.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                { if (rs != null) rs.Close(); }
            }

            // Keeps the cached count for VeltadorMonitorShifts in step with the rows just written
            // or deleted.
            GetTableRowCounts();

            // As in SaveIANotifications, the overwrite-and-delete path calls no InsertRows here,
            // so the numRowsInserted field keeps the value it already held.
            return numRowsInserted + 1;
        }
    }
}
