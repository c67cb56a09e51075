/*
 * Reads setup tables and logged events from a SQL Server Compact database over the shared
 * globalConn connection, and turns each row into a model object. Each reader opens a TableDirect
 * command on a table's primary-key index, or a text query for the newest event, and walks a
 * SqlCeDataReader. It closes that reader in a finally block, so it is released even when a column
 * conversion throws. Errors are traced together with the configured version number and then
 * rethrown. Event reads limit the scan to a key range built from calendar days, and the admin
 * setting can reverse the order of the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using Telerik.Windows.Data;


namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Returns one CorrectiveOption per row of DefaultCorrectiveOptions, in primary-key order;
        /// an empty table gives an empty list, never null.
        /// </summary>
        public List<CorrectiveOption> GetDefaultCorrectiveOptions()
        {
            List<CorrectiveOption> options = new List<CorrectiveOption>();
            // Declared outside the try so the finally block can close it; it stays null if the
            // command cannot be built or ExecuteReader throws.
            SqlCeDataReader reader = null;

            try
            {
                // The using disposes only the command; the reader it produces is closed separately
                // in the finally block.
                using (SqlCeCommand cmd = new SqlCeCommand("DefaultCorrectiveOptions", globalConn))
                {
                    // TableDirect opens the table by name with no SQL text, and IndexName makes
                    // rows come back sorted by the primary key.
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_DefaultCorrectiveOptions";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Convert.ToInt16, ToBoolean and ToByte throw on a DBNull column, so those
                        // columns must hold values, while the "as string" casts turn DBNull into
                        // null. The eighth argument is always false for rows read here.
                        options.Add(new CorrectiveOption(
                            Convert.ToInt16(reader["SmallID"]),
                            reader["Name"] as string,
                            Convert.ToBoolean(reader["LogEvent"]),
                            Convert.ToBoolean(reader["RequireSuperPin"]),
                            Convert.ToBoolean(reader["ContinueSession"]),
                            Convert.ToByte(reader["Hours"]),
                            Convert.ToByte(reader["Mins"]),
                            false,
                            reader["DirectiveBelowMin"] as string,
                            reader["DirectiveAboveMax"] as string
                            ));
                    }
                }
            }
            catch(Exception ex)
            {
                // Records the running version followed by the exception's full text, including its
                // stack trace, before it propagates.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                // A bare throw keeps the original stack trace, so callers see the real failure
                // point rather than this method.
                throw;
            }
            finally
            {
                // Skipped when the failure came before ExecuteReader returned, because then no
                // reader exists to close.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return options;
        }

        /// <summary>
        /// Builds one DynamicChecklist per ProgramID row, each holding the item IDs stored in that
        /// row's Items blob.
        /// </summary>
        public List<DynamicChecklist> GetDynamicChecklists()
        {
            List<DynamicChecklist> checklists = new List<DynamicChecklist>();
            SqlCeDataReader reader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("DynamicChecklists", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_DynamicChecklists";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // A DBNull Items column becomes an empty short array, so consumers get an
                        // empty list of IDs rather than null; any other value must be a byte[] for
                        // DeserializeIDArray.
                        checklists.Add(new DynamicChecklist(
                            Convert.ToInt16(reader["ProgramID"]),
                            reader["Items"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["Items"]))
                            ));
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return checklists;
        }

        /// <summary>
        /// Same read pattern as the checklists, applied to DynamicCookingGroups: a program ID plus
        /// its item ID list per row.
        /// </summary>
        public List<DynamicCookingGroup> GetDynamicCookingGroups()
        {
            List<DynamicCookingGroup> dcg = new List<DynamicCookingGroup>();
            SqlCeDataReader reader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("DynamicCookingGroups", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_DynamicCookingGroups";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        dcg.Add(new DynamicCookingGroup(
                            Convert.ToInt16(reader["ProgramID"]),
                            reader["Items"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["Items"]))
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return dcg;
        }

        /// <summary>
        /// Reads the cooling-group rules, a program ID with temperatures, stage and total
        /// durations, and item IDs, one object per row.
        /// </summary>
        public List<DynamicCoolingGroup> GetDynamicCoolingGroups()
        {
            List<DynamicCoolingGroup> dcg = new List<DynamicCoolingGroup>();
            SqlCeDataReader reader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("DynamicCoolingGroups", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_DynamicCoolingGroups";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Temperatures are widened to float while durations must fit a byte. For
                        // example, a Stage1Mins value of 300 makes Convert.ToByte throw an
                        // OverflowException, which aborts the whole read after logging.
                        dcg.Add(new DynamicCoolingGroup(
                            Convert.ToInt16(reader["ProgramID"]),
                            Convert.ToByte(reader["FoodTemp"]),
                            Convert.ToSingle(reader["MinStartTemp"]),
                            Convert.ToSingle(reader["Stage1Temp"]),
                            Convert.ToSingle(reader["FinalTemp"]),
                            Convert.ToByte(reader["Stage1Hours"]),
                            Convert.ToByte(reader["Stage1Mins"]),
                            Convert.ToByte(reader["TotalHours"]),
                            Convert.ToByte(reader["TotalMins"]),
                            reader["Items"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["Items"]))
                            ));
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return dcg;
        }

        /// <summary>
        /// Reads the tilt-group rules, an initial temperature window, a duration, reminder settings
        /// and item IDs, in primary-key order.
        /// </summary>
        public List<DynamicTiltGroup> GetDynamicTiltGroups()
        {
            List<DynamicTiltGroup> dtg = new List<DynamicTiltGroup>();
            SqlCeDataReader reader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("DynamicTiltGroups", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_DynamicTiltGroups";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // TempReminderMins is read as a short, unlike the byte-sized Hours and
                        // Mins, so it can hold values above 255.
                        dtg.Add(new DynamicTiltGroup(
                            Convert.ToInt16(reader["ProgramID"]),
                            Convert.ToSingle(reader["MinInitialTemp"]),
                            Convert.ToSingle(reader["MaxInitialTemp"]),
                            Convert.ToByte(reader["Hours"]),
                            Convert.ToByte(reader["Mins"]),
                            Convert.ToBoolean(reader["EnableTempReminders"]),
                            Convert.ToInt16(reader["TempReminderMins"]),
                            reader["Items"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["Items"]))
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return dtg;
        }

        /// <summary>
        /// Returns an ObservableCollection rather than a List, and decodes two blob columns per
        /// row: Items and ReminderAlarms.
        /// </summary>
        public ObservableCollection<Equipment> GetEquipment()
        {
            ObservableCollection<Equipment> equipments = new ObservableCollection<Equipment>();
            SqlCeDataReader reader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Equipment", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_Equipment";

                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Each blob column is checked for DBNull on its own, so a row can have
                        // items but no reminder alarms, or the reverse.
                        equipments.Add(new Equipment(
                            Convert.ToInt16(reader["SmallID"]),
                            reader["Name"] as string,
                            Convert.ToInt16(reader["TempZoneID"]),
                            reader["Items"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["Items"])),
                            reader["ReminderAlarms"] is DBNull ? new short[0] : DeserializeIDArray(((byte[])reader["ReminderAlarms"]))
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return equipments;
        }

        /// <summary>
        /// Returns every event whose key falls from the first day of startDate up to, but not
        /// including, the day of endDate. The time-of-day parts of both dates are ignored.
        /// </summary>
        public ObservableCollection<TTEvent> GetEvents(DateTime startDate, DateTime endDate)
        {
            // 8400 is only the starting capacity; the list still grows past it if the range holds
            // more events.
            List<TTEvent> events = new List<TTEvent>(8400);
            SqlCeDataReader reader = null;
            long startEventID;
            long endEventID;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("EventData", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_EventData";

                    // The yyMMdd text is parsed as a six-digit day number and shifted left by 13
                    // decimal places. That gives the lowest key that can carry that day as its
                    // leading digits, because EventNum keys put the day in front of 13 more
                    // digits.
                    startEventID = long.Parse(startDate.ToString("yyMMdd")) * (long)Math.Pow(10, 13);
                    endEventID = long.Parse(endDate.ToString("yyMMdd")) * (long)Math.Pow(10, 13);

                    // Inclusive start and exclusive end mean events stamped on endDate's own day
                    // fall outside the range. Passing the same day for both dates yields no
                    // events.
                    cmd.SetRange(DbRangeOptions.InclusiveStart | DbRangeOptions.ExclusiveEnd, new object[] { startEventID }, new object[] { endEventID });

                    reader = cmd.ExecuteReader();
                }

                // The first row is handled apart so it can be built as a TTFirstEvent; every later
                // row becomes a plain TTEvent.
                if (reader.Read())
                {
                    long eventNum = (long)reader["EventNum"];
                    // A missing UnitSerial is rebuilt as "TT3" plus six digits of the key taken
                    // from character index 7 to 12. For a 19-digit EventNum that skips the
                    // six-digit day prefix and one more digit. Direct casts on EventNum,
                    // EventDateTime and OutcomeID throw if those columns hold DBNull.
                    events.Add(new TTFirstEvent
                    {
                        EventNum = eventNum,
                        UnitSerial = reader["UnitSerial"] as string ?? "TT3" + (eventNum.ToString().Substring(7, 6)),
                        UnitName = reader["UnitName"] as string,
                        User = reader["User"] as string,
                        EventDateTime = (DateTime)reader["EventDateTime"],
                        Item = reader["Item"] as string,
                        ProgramGroup = reader["ProgramGroup"] as string,
                        Program = reader["Program"] as string,
                        Equipment = reader["Equipment"] as string,
                        SafeZone = reader["SafeZone"] as string,
                        ZoneMin = reader["ZoneMin"] as short?,
                        ZoneMax = reader["ZoneMax"] as short?,
                        Temp = reader["Temp"] as short?,
                        OutcomeID = (byte)reader["OutcomeID"],
                        CorrectiveOption = reader["CorrectiveOption"] as string,
                        Comments = reader["Comments"] as string,
                        VerifiedBy = reader["VerifiedBy"] as string,
                        Question = reader["Question"] as string,
                        Answer = reader["Answer"] as string
                    });

                    // Continues from the second row; rows arrive in ascending EventNum order
                    // because of the primary-key index.
                    while (reader.Read())
                    {
                        eventNum = (long)reader["EventNum"];
                        events.Add(new TTEvent
                        {
                            EventNum = eventNum,
                            UnitSerial = reader["UnitSerial"] as string ?? "TT3" + (eventNum.ToString().Substring(7, 6)),
                            UnitName = reader["UnitName"] as string,
                            User = reader["User"] as string,
                            EventDateTime = (DateTime)reader["EventDateTime"],
                            Item = reader["Item"] as string,
                            ProgramGroup = reader["ProgramGroup"] as string,
                            Program = reader["Program"] as string,
                            Equipment = reader["Equipment"] as string,
                            SafeZone = reader["SafeZone"] as string,
                            ZoneMin = reader["ZoneMin"] as short?,
                            ZoneMax = reader["ZoneMax"] as short?,
                            Temp = reader["Temp"] as short?,
                            OutcomeID = (byte)reader["OutcomeID"],
                            CorrectiveOption = reader["CorrectiveOption"] as string,
                            Comments = reader["Comments"] as string,
                            VerifiedBy = reader["VerifiedBy"] as string,
                            Question = reader["Question"] as string,
                            Answer = reader["Answer"] as string
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Logged and rethrown like the table readers; a partly filled list is discarded.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // With ReverseChronoOrder set, the newest event comes first and the TTFirstEvent
            // instance ends up last in the collection.
            if (Repository.Instance.AdminSettings.ReverseChronoOrder)
            {
                return new ObservableCollection<TTEvent>(events.AsEnumerable<TTEvent>().Reverse());
            }
            else
            {
                return new ObservableCollection<TTEvent>(events);
            }
        }

        /// <summary>
        /// Reads the same whole-day key range as the two-date overload, then keeps only events
        /// whose EventDateTime lies within startDateTime and endDateTime, both ends inclusive. The
        /// day range must therefore cover the time window, or matching events are never read.
        /// </summary>
        public ObservableCollection<TTEvent> GetEvents(DateTime startDate, DateTime endDate, DateTime startDateTime, DateTime endDateTime)
        {
            List<TTEvent> events = new List<TTEvent>(8400);
            SqlCeDataReader reader = null;
            long startEventID;
            long endEventID;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("EventData", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_EventData";

                    // Same key math as the other overload: a six-digit day followed by 13 zero
                    // digits.
                    startEventID = long.Parse(startDate.ToString("yyMMdd")) * (long)Math.Pow(10, 13);
                    endEventID = long.Parse(endDate.ToString("yyMMdd")) * (long)Math.Pow(10, 13);

                    // The end day is excluded here too, so endDate must be later than the day of
                    // endDateTime for that day's events to be read.
                    cmd.SetRange(DbRangeOptions.InclusiveStart | DbRangeOptions.ExclusiveEnd, new object[] { startEventID }, new object[] { endEventID });

                    reader = cmd.ExecuteReader();
                }

                // Only the first row read becomes a TTFirstEvent, even if the time filter later
                // drops it from the result.
                if (reader.Read())
                {
                    long eventNum = (long)reader["EventNum"];
                    events.Add(new TTFirstEvent
                    {
                        EventNum = eventNum,
                        UnitSerial = reader["UnitSerial"] as string ?? "TT3" + (eventNum.ToString().Substring(7, 6)),
                        UnitName = reader["UnitName"] as string,
                        User = reader["User"] as string,
                        EventDateTime = (DateTime)reader["EventDateTime"],
                        Item = reader["Item"] as string,
                        ProgramGroup = reader["ProgramGroup"] as string,
                        Program = reader["Program"] as string,
                        Equipment = reader["Equipment"] as string,
                        SafeZone = reader["SafeZone"] as string,
                        ZoneMin = reader["ZoneMin"] as short?,
                        ZoneMax = reader["ZoneMax"] as short?,
                        Temp = reader["Temp"] as short?,
                        OutcomeID = (byte)reader["OutcomeID"],
                        CorrectiveOption = reader["CorrectiveOption"] as string,
                        Comments = reader["Comments"] as string,
                        VerifiedBy = reader["VerifiedBy"] as string,
                        Question = reader["Question"] as string,
                        Answer = reader["Answer"] as string
                    });

                    while (reader.Read())
                    {
                        eventNum = (long)reader["EventNum"];
                        events.Add(new TTEvent
                        {
                            EventNum = eventNum,
                            UnitSerial = reader["UnitSerial"] as string ?? "TT3" + (eventNum.ToString().Substring(7, 6)),
                            UnitName = reader["UnitName"] as string,
                            User = reader["User"] as string,
                            EventDateTime = (DateTime)reader["EventDateTime"],
                            Item = reader["Item"] as string,
                            ProgramGroup = reader["ProgramGroup"] as string,
                            Program = reader["Program"] as string,
                            Equipment = reader["Equipment"] as string,
                            SafeZone = reader["SafeZone"] as string,
                            ZoneMin = reader["ZoneMin"] as short?,
                            ZoneMax = reader["ZoneMax"] as short?,
                            Temp = reader["Temp"] as short?,
                            OutcomeID = (byte)reader["OutcomeID"],
                            CorrectiveOption = reader["CorrectiveOption"] as string,
                            Comments = reader["Comments"] as string,
                            VerifiedBy = reader["VerifiedBy"] as string,
                            Question = reader["Question"] as string,
                            Answer = reader["Answer"] as string
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Reversal happens before filtering, but the Where keeps the same set of events either
            // way; only their order differs.
            if (Repository.Instance.AdminSettings.ReverseChronoOrder)
            {
                // The filtered sequence is enumerated once, into the new collection, after the
                // reader has already been closed.
                return new ObservableCollection<TTEvent>(
                    events
                    .AsEnumerable<TTEvent>()
                    .Reverse()
                    .Where<TTEvent>(evt => evt.EventDateTime >= startDateTime && evt.EventDateTime <= endDateTime)
                    );
            }
            else
            {
                // Without reversal the events keep ascending key order, limited to the time
                // window.
                return new ObservableCollection<TTEvent>(
                    events
                    .Where<TTEvent>(evt => evt.EventDateTime >= startDateTime && evt.EventDateTime <= endDateTime)
                    );
            }
        }

        /// <summary>
        /// Returns the event with the highest EventNum, or null when EventData has no rows.
        /// </summary>
        public TTEvent GetLatestEvent()
        {
            TTEvent latestEvent = null;
            SqlCeDataReader reader = null;

            try
            {
                // A text query is used here instead of TableDirect, so the database sorts by
                // EventNum descending and returns a single row.
                using (SqlCeCommand cmd = new SqlCeCommand("select top(1) * from EventData order by EventNum desc", globalConn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.IndexName = "PK_EventData";

                    reader = cmd.ExecuteReader();
                }

                // When the table is empty, Read returns false and latestEvent stays null for the
                // caller to handle.
                if (reader.Read())
                {
                    long eventNum = (long)reader["EventNum"];
                    // Always built as a plain TTEvent, never a TTFirstEvent, using the same column
                    // mapping and UnitSerial fallback as GetEvents.
                    latestEvent = new TTEvent
                    {
                        EventNum = eventNum,
                        UnitSerial = reader["UnitSerial"] as string ?? "TT3" + (eventNum.ToString().Substring(7, 6)),
                        UnitName = reader["UnitName"] as string,
                        User = reader["User"] as string,
                        EventDateTime = (DateTime)reader["EventDateTime"],
                        Item = reader["Item"] as string,
                        ProgramGroup = reader["ProgramGroup"] as string,
                        Program = reader["Program"] as string,
                        Equipment = reader["Equipment"] as string,
                        SafeZone = reader["SafeZone"] as string,
                        ZoneMin = reader["ZoneMin"] as short?,
                        ZoneMax = reader["ZoneMax"] as short?,
                        Temp = reader["Temp"] as short?,
                        OutcomeID = (byte)reader["OutcomeID"],
                        CorrectiveOption = reader["CorrectiveOption"] as string,
                        Comments = reader["Comments"] as string,
                        VerifiedBy = reader["VerifiedBy"] as string,
                        Question = reader["Question"] as string,
                        Answer = reader["Answer"] as string
                    };
                }
            }
            catch (Exception ex)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return latestEvent;
        }

    }
}
