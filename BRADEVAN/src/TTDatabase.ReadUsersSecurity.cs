/*
 * Reads rows from the SQL Server Compact database through the shared connection globalConn and
 * turns them into model objects: security settings, security events, store groups, tilt sets,
 * users, two sets of view settings and a handheld unit's name. Every method follows the same
 * pattern: open one table directly through its primary-key index, optionally narrow it to one key
 * with SetRange, read the rows, then close the reader in a finally block. Any exception is logged
 * at Trace level with the current version number and then rethrown unchanged. The single-row
 * readers build hard-coded default objects when no matching row exists, so callers get an object
 * rather than null. The security-event reader also reads Repository.Instance.AdminSettings to
 * choose its sort order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using NLog;


namespace BRADEVAN
{
    /// <summary>  /// Class to wrap Temperature Track's SQL Server Compact database.  /// </summary>
    public partial class TTDatabase
    {
        #region Getters

        /// <summary>
        /// Returns Security settings object.
        /// </summary>
        public SecuritySettings GetSecuritySettings()
        {
            // Assigned on both branches of the row check below, so it is definitely assigned by
            // the time it is returned.
            SecuritySettings secSettings;
            // Declared outside the try so the finally block can close it; it stays null if
            // anything fails before ExecuteReader returns.
            SqlCeDataReader sqlReader = null;

            // Query the security table.
            try
            {
                // With TableDirect, the command text is the table name rather than a SQL
                // statement, and the rows are read straight from the table.
                using (SqlCeCommand cmd = new SqlCeCommand("Security", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;

                    // Naming the index makes rows come back in PK_Security key order, so the
                    // single row read below is the one with the lowest key.
                    cmd.IndexName = "PK_Security";

                    // The reader needs globalConn to be open; a closed connection makes
                    // ExecuteReader throw, which lands in the catch below.
                    sqlReader = cmd.ExecuteReader();
                }                                 

                // Only the first row is used; any further rows in the table are ignored. The first
                // eighteen columns are unboxed directly, so they must hold non-null bits, while
                // the last six fall back to false, or to 600 for AutoLogOffSecs, when they are
                // NULL. For example, a row with NULL AutoLogOffSecs yields 600 seconds. The no-row
                // default passes the same 24 values in the same order, with false in the slots
                // read from UserAccessLevelSuperAccess, OldDataSuperAccess, RequireSoftwarePin,
                // ReadOnlyStation, WriteOnlyStation and the five nullable flags.
                if (sqlReader.Read() == true)
                {
                    // Cast and store each column in the object.
                    secSettings = new SecuritySettings((bool)sqlReader["TempsSetupSuperAccess"],
                                                       (bool)sqlReader["ChecklistsSuperAccess"],
                                                       (bool)sqlReader["UsersSuperAccess"],
                                                       (bool)sqlReader["UserAccessLevelSuperAccess"],
                                                       (bool)sqlReader["ViewsSuperAccess"],
                                                       (bool)sqlReader["PrintingSuperAccess"],
                                                       (bool)sqlReader["AutoImportSuperAccess"],
                                                       (bool)sqlReader["AutoReportSuperAccess"],
                                                       (bool)sqlReader["HUnitsSuperAccess"],
                                                       (bool)sqlReader["DeviceHistorySuperAccess"],
                                                       (bool)sqlReader["OldDataSuperAccess"],
                                                       (bool)sqlReader["SecurityLogSuperAccess"],
                                                       (bool)sqlReader["ImportExportSuperAccess"],
                                                       (bool)sqlReader["RequireSoftwarePin"],
                                                       (bool)sqlReader["ReadOnlyStation"],
                                                       (bool)sqlReader["WriteOnlyStation"],
                                                       (bool)sqlReader["BluetoothSuperAccess"],
                                                       (bool)sqlReader["DeviceSuperAccess"],
                                                       sqlReader["NewSecurityEvents"] is DBNull ? false : (bool)sqlReader["NewSecurityEvents"],
                                                       sqlReader["EditModeSuperAccess"] is DBNull ? false : (bool)sqlReader["EditModeSuperAccess"],
                                                       sqlReader["PrinterSuperAccess"] is DBNull ? false : (bool)sqlReader["PrinterSuperAccess"],
                                                       sqlReader["HelpSuperAccess"] is DBNull ? false : (bool)sqlReader["HelpSuperAccess"],
                                                       sqlReader["AutoLogOff"] is DBNull ? false : (bool)sqlReader["AutoLogOff"],
                                                       sqlReader["AutoLogOffSecs"] is DBNull ? 600 : Convert.ToInt32(sqlReader["AutoLogOffSecs"]));
                }
                else
                {
                    // Can't find any row, so create default object.
                    secSettings = new SecuritySettings(true, true, true, false, true, true, true, true, true, true, false, true, true, false, false, false, true, true, false, false, false, false, false, 600);
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the full exception text, including its stack trace,
                // before the exception leaves the method.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the failure; nothing is returned.
                throw;
            }
            finally
            {
                // The reader is null when the command failed before producing it, so the check
                // prevents a NullReferenceException that would hide the original error.
                if (sqlReader != null)
                {
                    // Closing the reader releases its hold on the table and lets the shared
                    // connection run later commands.
                    sqlReader.Close();
                }
            }

            // Reached only when no exception occurred, so the value is either the row's settings
            // or the defaults.
            return secSettings;
        }

        /// <summary>
        /// Reads every security event, then sorts them by event time in the direction chosen by the
        /// admin settings. Rows are collected into a plain list first, so the ordered collection is
        /// built in a single step after the reader is closed.
        /// </summary>
        public ObservableCollection<SecurityEvent> GetSecurityEvents()
        {
            // Collected unsorted here, because the final order is applied only after all rows have
            // been read.
            List<SecurityEvent> evts = new List<SecurityEvent>();
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the security events table.
            try
            {
                // Opens the SecurityEvents table directly, with rows arriving in PK_SecurityEvents
                // order.
                using (SqlCeCommand cmd = new SqlCeCommand("SecurityEvents", globalConn))
                {
                    // Table-direct mode: the command text names the table to open.
                    cmd.CommandType = CommandType.TableDirect;

                    // The index fixes the read order, but that order is replaced by the sort on
                    // event ticks below.
                    cmd.IndexName = "PK_SecurityEvents";

                    // Requires globalConn to be open; any failure is logged and rethrown by the
                    // catch.
                    sqlReader = cmd.ExecuteReader();
                }                                 

                // One SecurityEvent per row. The text columns use as string, so a NULL becomes
                // null, while EventDateTimeTicks is unboxed as long and must hold a non-null
                // 64-bit value. The last constructor argument is always false for events loaded
                // here. An empty table gives an empty collection.
                while (sqlReader.Read() == true)
                {
                    // Cast and store each column in the object.
                    evts.Add(new SecurityEvent(sqlReader["Source"] as string,
                                                sqlReader["LoggedInUser"] as string,
                                                (long)sqlReader["EventDateTimeTicks"],
                                                sqlReader["Target"] as string,
                                                sqlReader["Description"] as string,
                                                false));
                }
            }
            catch (System.Exception ex)
            {
                // Records the version number and the full exception text before rethrowing.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Preserves the original exception and stack trace for the caller.
                throw;
            }
            finally
            {
                // Null when the failure happened before the reader existed.
                if (sqlReader != null)
                {
                    // Frees the reader so the shared connection can be reused.
                    sqlReader.Close();
                }
            }
            // With ReverseChronoOrder false, events run oldest first by ascending ticks; with it
            // true, newest first. For example, ticks 300, 100 and 200 come out as 100, 200, 300 or
            // as 300, 200, 100. OrderBy is stable, so events with equal ticks keep their index
            // order.
            if (!Repository.Instance.AdminSettings.ReverseChronoOrder)
            {
                // Ascending, oldest first.
                return new ObservableCollection<SecurityEvent>(evts.OrderBy(evt => evt.EventDateTimeTicks));
            }
            else
            {
                // Descending, newest first.
                return new ObservableCollection<SecurityEvent>(evts.OrderByDescending(evt => evt.EventDateTimeTicks));
            }
        }

        

        /// <summary>
        /// Function to query the database and fill an Observable collection of Store Groups.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<StoreGroup> GetStoreGroups()
        {
            // Filled row by row in PK_StoreGroups order; it is returned empty when the table has
            // no rows.
            ObservableCollection<StoreGroup> storeGroups = new ObservableCollection<StoreGroup>();
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the store groups table.
            try
            {
                // Opens the StoreGroups table directly.
                using (SqlCeCommand cmd = new SqlCeCommand("StoreGroups", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // The primary-key index sets the order in which groups are added to the
                    // collection.
                    cmd.IndexName = "PK_StoreGroups";

                    // globalConn must be open at this point.
                    sqlReader = cmd.ExecuteReader();
                }                                

                // Convert throws InvalidCastException on a NULL id, count or date column, and
                // OverflowException when StoreCount exceeds a short, for example 40000. Either
                // error is logged and rethrown. NULL Title or SettingsFile values become null
                // strings.
                while (sqlReader.Read() == true)
                {
                    // Cast and store each column in the object.
                    storeGroups.Add(new StoreGroup(Convert.ToInt32(sqlReader["StoreGroupID"]),    // int
                                                    Convert.ToInt32(sqlReader["AccountID"]),        // int
                                                    sqlReader["Title"] as string,                    // string
                                                    sqlReader["SettingsFile"] as string,              // string
                                                    Convert.ToInt16(sqlReader["StoreCount"]),              // short
                                                    Convert.ToDateTime(sqlReader["LastUpdated"])));        // DateTime
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Rethrows with the original stack trace intact.
                throw;
            }
            finally
            {
                // Skips closing when the reader was never created.
                if (sqlReader != null)
                {
                    // Releases the reader for the shared connection.
                    sqlReader.Close();
                }
            }

            // Rows come back in index order; no further sorting is applied.
            return storeGroups;
        }

        /// <summary>
        /// Loads every tilt set row in PK_TiltSets order, converting each column to the narrow
        /// numeric type the TiltSet constructor takes.
        /// </summary>
        public ObservableCollection<TiltSet> GetTiltSets()
        {
            // Returned empty when the table has no rows.
            ObservableCollection<TiltSet> tiltSetList = new ObservableCollection<TiltSet>();
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the tilt sets table.
            try
            {
                // Opens the TiltSets table directly.
                using (SqlCeCommand cmd = new SqlCeCommand("TiltSets", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // The index determines the order of the returned tilt sets.
                    cmd.IndexName = "PK_TiltSets";

                    // Requires an open globalConn.
                    sqlReader = cmd.ExecuteReader();
                }                                

                // Hours and Mins go through Convert.ToByte, so a stored value above 255 throws
                // OverflowException. A NULL Items column gives an empty short array; otherwise the
                // raw bytes are handed to DeserializeIDArray.
                while (sqlReader.Read() == true)
                {
                    // Cast and store each column in the object.
                    tiltSetList.Add(new TiltSet(Convert.ToInt16(sqlReader["SmallID"]),        // short
                                                 sqlReader["Name"] as string,                  // string
                                                 Convert.ToSingle(sqlReader["MinInitialTemp"]),       // float
                                                 Convert.ToSingle(sqlReader["MaxInitialTemp"]),       // float
                                                 Convert.ToByte(sqlReader["Hours"]),             // byte
                                                 Convert.ToByte(sqlReader["Mins"]),              // byte
                                                 Convert.ToBoolean(sqlReader["EnableTempReminders"]),// bool
                                                 Convert.ToInt16(sqlReader["TempReminderMins"]),     // short
                                                 sqlReader["Items"] is DBNull ? new short[0] : DeserializeIDArray((byte[])sqlReader["Items"])));
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Rethrows unchanged.
                throw;
            }
            finally
            {
                // Null when the command never produced a reader.
                if (sqlReader != null)
                {
                    // Releases the reader.
                    sqlReader.Close();
                }
            }

            // Contains one entry per row read, in index order.
            return tiltSetList;
        }

        /// <summary>
        /// Loads every user row in PK_Users order as a User object.
        /// </summary>
        public ObservableCollection<User> GetUsers()
        {
            // Returned empty when the Users table has no rows.
            ObservableCollection<User> users = new ObservableCollection<User>();
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the users table.
            try
            {
                // Opens the Users table directly.
                using (SqlCeCommand cmd = new SqlCeCommand("Users", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // The primary-key index fixes the order of the users.
                    cmd.IndexName = "PK_Users";

                    // Requires an open globalConn.
                    sqlReader = cmd.ExecuteReader();
                }

                // AccessLevelID is converted to a byte and then to AccessLevel through
                // Enum.ToObject, which does not check that the value is a defined member, so a
                // stored 7 becomes (AccessLevel)7 either way. A NULL ColorInt becomes 0, while
                // NULL in the other numeric or date columns throws.
                while (sqlReader.Read() == true)
                {
                    // Cast and store each column in the object.
                    users.Add(new User(Convert.ToInt32(sqlReader["ID"]),             // int
                                       Convert.ToInt16(sqlReader["SmallID"]),        // short
                                       sqlReader["Name"] as string,                  // string
                                       (AccessLevel)Enum.ToObject(typeof(AccessLevel), Convert.ToByte(sqlReader["AccessLevelID"])),   // byte
                                       Convert.ToInt32(sqlReader["Count"]),               // int
                                       Convert.ToDateTime(sqlReader["LastPinReset"]),     // DateTime
                                       sqlReader["ColorInt"] is DBNull ? 0 : Convert.ToInt32(sqlReader["ColorInt"])));      // int
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Rethrows unchanged.
                throw;
            }
            finally
            {
                // Null when the command never produced a reader.
                if (sqlReader != null)
                {
                    // Releases the reader.
                    sqlReader.Close();
                }
            }

            // One User per row, in index order.
            return users;
        }

        /// <summary>
        /// Function to query ViewSettings from the database for the user access level.
        /// </summary>
        /// <returns>ViewSetting</returns>
        public ViewSettings GetUserSettings()
        {
            // Assigned on both branches of the row check, either from the row or from the
            // defaults.
            ViewSettings viewSettings;
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the view settings table.
            try
            {
                // Opens the ViewSettings table directly; the same table also backs
                // GetAdminSettings, which reads a different key.
                using (SqlCeCommand cmd = new SqlCeCommand("ViewSettings", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // SetRange below needs this index, because it matches against the index's key.
                    cmd.IndexName = "PK_ViewSettings";

                    // Match restricts the reader to rows whose PK_ViewSettings key equals 2, the
                    // same type id the default object below uses.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { 2 }, null);

                    // Requires an open globalConn.
                    sqlReader = cmd.ExecuteReader();
                }                               

                // Check to make sure some rows were learned.
                if (sqlReader.Read() == true)
                {
                    // This reader passes 0 and false for the event-number and sequence-number
                    // slots instead of reading them, and forces the sixth argument to true.
                    // VerifiedByIndex, QuestionIndex and AnswerIndex above 19 are replaced with
                    // 17, 18 and 19, their positions in this method's default layout, which uses
                    // indexes 0 to 19. For example, a stored AnswerIndex of 21 becomes 19, while a
                    // stored 19 is kept. No other index is clamped.
                    viewSettings = new ViewSettings(
                        Convert.ToInt32(sqlReader["TypeID"]),
                        Convert.ToByte(sqlReader["TempRes"]),
                        Convert.ToChar(sqlReader["TempUnits"]),
                        sqlReader["DateFormat"] as string,
                        sqlReader["TimeFormat"] as string,
                        true,
                        sqlReader["InRangeColor"] as string,
                        sqlReader["CustomCorrOptionsColor"] as string,
                        sqlReader["CorrSessionEventsColor"] as string,
                        sqlReader["AdminAlertsColor"] as string,
                        sqlReader["ProgramCompleteColor"] as string,
                        sqlReader["RemeasureUndoColor"] as string,
                        sqlReader["TiltEventsColor"] as string,
                        sqlReader["ChecklistEventsColor"] as string,
                        sqlReader["CookingEventsColor"] as string,
                        sqlReader["CoolingEventsColor"] as string,
                        Convert.ToByte(sqlReader["FiscalWeekStart"]),
                        0,
                        false,
                        Convert.ToByte(sqlReader["GroupNumIndex"]),
                        Convert.ToBoolean(sqlReader["GroupNumVisible"]),
                        0,
                        false,
                        Convert.ToByte(sqlReader["UnitSerialIndex"]),
                        Convert.ToBoolean(sqlReader["UnitSerialVisible"]),
                        Convert.ToByte(sqlReader["UnitNameIndex"]),
                        Convert.ToBoolean(sqlReader["UnitNameVisible"]),
                        Convert.ToByte(sqlReader["UserIndex"]),
                        Convert.ToBoolean(sqlReader["UserVisible"]),
                        Convert.ToByte(sqlReader["ProgramGroupIndex"]),
                        Convert.ToBoolean(sqlReader["ProgramGroupVisible"]),
                        Convert.ToByte(sqlReader["ProgramIndex"]),
                        Convert.ToBoolean(sqlReader["ProgramVisible"]),
                        Convert.ToByte(sqlReader["EquipmentIndex"]),
                        Convert.ToBoolean(sqlReader["EquipmentVisible"]),
                        Convert.ToByte(sqlReader["ItemIndex"]),
                        Convert.ToBoolean(sqlReader["ItemVisible"]),
                        Convert.ToByte(sqlReader["DateIndex"]),
                        Convert.ToBoolean(sqlReader["DateVisible"]),
                        Convert.ToByte(sqlReader["TimeIndex"]),
                        Convert.ToBoolean(sqlReader["TimeVisible"]),
                        Convert.ToByte(sqlReader["OutcomeIndex"]),
                        Convert.ToBoolean(sqlReader["OutcomeVisible"]),
                        Convert.ToByte(sqlReader["TempIndex"]),
                        Convert.ToBoolean(sqlReader["TempVisible"]),
                        Convert.ToByte(sqlReader["TempDiffIndex"]),
                        Convert.ToBoolean(sqlReader["TempDiffVisible"]),
                        Convert.ToByte(sqlReader["ZoneLimitsIndex"]),
                        Convert.ToBoolean(sqlReader["ZoneLimitsVisible"]),
                        Convert.ToByte(sqlReader["ZoneIndex"]),
                        Convert.ToBoolean(sqlReader["ZoneVisible"]),
                        Convert.ToByte(sqlReader["CommentsIndex"]),
                        Convert.ToBoolean(sqlReader["CommentsVisible"]),
                        Convert.ToByte(sqlReader["VerifiedByIndex"]) > 19 ? (byte)17 : Convert.ToByte(sqlReader["VerifiedByIndex"]),
                        Convert.ToBoolean(sqlReader["VerifiedByVisible"]),
                        Convert.ToByte(sqlReader["QuestionIndex"]) > 19 ? (byte)18 : Convert.ToByte(sqlReader["QuestionIndex"]),
                        Convert.ToBoolean(sqlReader["QuestionVisible"]),
                        Convert.ToByte(sqlReader["AnswerIndex"]) > 19 ? (byte)19 : Convert.ToByte(sqlReader["AnswerIndex"]),
                        Convert.ToBoolean(sqlReader["AnswerVisible"]),
                        Convert.ToDouble(sqlReader["QuestionWidth"]),
                        Convert.ToDouble(sqlReader["AnswerWidth"]),
                        Convert.ToBoolean(sqlReader["ReverseChronoOrder"]));
                }
                else
                {
                    // Can't find any row, so create default object.
                    viewSettings = new ViewSettings(
                        2, (byte)1, 'F', "Long", "12Long", true,
                        null, null, null, null, null, null, null, null, null, null,
                        (byte)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek, (byte)0, false,
                        (byte)1, true, (byte)0, false, (byte)2, false, (byte)3, false, (byte)4, true,
                        (byte)5, false, (byte)6, true, (byte)7,
                        false, (byte)8, true, (byte)9, true, (byte)10, true, (byte)11, true,
                        (byte)12, true, (byte)13, true, (byte)14, true, (byte)15, false, (byte)16,
                        false, (byte)17, false, (byte)18, false, (byte)19, false, 200, 200, false);
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Rethrows unchanged.
                throw;
            }
            finally
            {
                // Null when the command never produced a reader.
                if (sqlReader != null)
                {
                    // Releases the reader.
                    sqlReader.Close();
                }
            }

            // Returns the row's settings or the defaults. In the defaults, FiscalWeekStart is the
            // current culture's FirstDayOfWeek cast to byte, so Sunday gives 0 and Monday gives 1.
            return viewSettings;
        }

        /// <summary>
        /// Function to query ViewSettings from the database for the admin user.
        /// </summary>
        /// <returns>ViewSetting</returns>
        public ViewSettings GetAdminSettings()
        {
            // Assigned on both branches of the row check.
            ViewSettings viewSettings;
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the view settings table.
            try
            {
                // Opens the same ViewSettings table as GetUserSettings.
                using (SqlCeCommand cmd = new SqlCeCommand("ViewSettings", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // Required for the SetRange match below.
                    cmd.IndexName = "PK_ViewSettings";

                    // Matches only the row with key 1, which is also the type id of this method's
                    // default object.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { 1 }, null);

                    // Requires an open globalConn.
                    sqlReader = cmd.ExecuteReader();
                }                                

                // Check to make sure some rows were learned.
                if (sqlReader.Read() == true)
                {
                    // Unlike the user version, this reads the EventNum and SeqNum columns and
                    // passes every index through unclamped. Its default layout uses indexes 1 to
                    // 21, ending with AnswerIndex at 21.
                    viewSettings = new ViewSettings(
                        Convert.ToInt32(sqlReader["TypeID"]),
                        Convert.ToByte(sqlReader["TempRes"]),
                        Convert.ToChar(sqlReader["TempUnits"]),
                        sqlReader["DateFormat"] as string,
                        sqlReader["TimeFormat"] as string,
                        true,
                        sqlReader["InRangeColor"] as string,
                        sqlReader["CustomCorrOptionsColor"] as string,
                        sqlReader["CorrSessionEventsColor"] as string,
                        sqlReader["AdminAlertsColor"] as string,
                        sqlReader["ProgramCompleteColor"] as string,
                        sqlReader["RemeasureUndoColor"] as string,
                        sqlReader["TiltEventsColor"] as string,
                        sqlReader["ChecklistEventsColor"] as string,
                        sqlReader["CookingEventsColor"] as string,
                        sqlReader["CoolingEventsColor"] as string,
                        Convert.ToByte(sqlReader["FiscalWeekStart"]),
                        Convert.ToByte(sqlReader["EventNumIndex"]),
                        Convert.ToBoolean(sqlReader["EventNumVisible"]),
                        Convert.ToByte(sqlReader["GroupNumIndex"]),
                        Convert.ToBoolean(sqlReader["GroupNumVisible"]),
                        Convert.ToByte(sqlReader["SeqNumIndex"]),
                        Convert.ToBoolean(sqlReader["SeqNumVisible"]),
                        Convert.ToByte(sqlReader["UnitSerialIndex"]),
                        Convert.ToBoolean(sqlReader["UnitSerialVisible"]),
                        Convert.ToByte(sqlReader["UnitNameIndex"]),
                        Convert.ToBoolean(sqlReader["UnitNameVisible"]),
                        Convert.ToByte(sqlReader["UserIndex"]),
                        Convert.ToBoolean(sqlReader["UserVisible"]),
                        Convert.ToByte(sqlReader["ProgramGroupIndex"]),
                        Convert.ToBoolean(sqlReader["ProgramGroupVisible"]),
                        Convert.ToByte(sqlReader["ProgramIndex"]),
                        Convert.ToBoolean(sqlReader["ProgramVisible"]),
                        Convert.ToByte(sqlReader["EquipmentIndex"]),
                        Convert.ToBoolean(sqlReader["EquipmentVisible"]),
                        Convert.ToByte(sqlReader["ItemIndex"]),
                        Convert.ToBoolean(sqlReader["ItemVisible"]),
                        Convert.ToByte(sqlReader["DateIndex"]),
                        Convert.ToBoolean(sqlReader["DateVisible"]),
                        Convert.ToByte(sqlReader["TimeIndex"]),
                        Convert.ToBoolean(sqlReader["TimeVisible"]),
                        Convert.ToByte(sqlReader["OutcomeIndex"]),
                        Convert.ToBoolean(sqlReader["OutcomeVisible"]),
                        Convert.ToByte(sqlReader["TempIndex"]),
                        Convert.ToBoolean(sqlReader["TempVisible"]),
                        Convert.ToByte(sqlReader["TempDiffIndex"]),
                        Convert.ToBoolean(sqlReader["TempDiffVisible"]),
                        Convert.ToByte(sqlReader["ZoneLimitsIndex"]),
                        Convert.ToBoolean(sqlReader["ZoneLimitsVisible"]),
                        Convert.ToByte(sqlReader["ZoneIndex"]),
                        Convert.ToBoolean(sqlReader["ZoneVisible"]),
                        Convert.ToByte(sqlReader["CommentsIndex"]),
                        Convert.ToBoolean(sqlReader["CommentsVisible"]),
                        Convert.ToByte(sqlReader["VerifiedByIndex"]),
                        Convert.ToBoolean(sqlReader["VerifiedByVisible"]),
                        Convert.ToByte(sqlReader["QuestionIndex"]),
                        Convert.ToBoolean(sqlReader["QuestionVisible"]),
                        Convert.ToByte(sqlReader["AnswerIndex"]),
                        Convert.ToBoolean(sqlReader["AnswerVisible"]),
                        Convert.ToDouble(sqlReader["QuestionWidth"]),
                        Convert.ToDouble(sqlReader["AnswerWidth"]),
                        Convert.ToBoolean(sqlReader["ReverseChronoOrder"]));
                }
                else
                {
                    // Can't find any row, so create default object.
                    viewSettings = new ViewSettings(
                        1, (byte)1, 'F', "Long", "12Long", true,
                        null, null, null, null, null, null, null, null, null, null,
                        (byte)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek, (byte)1, false,
                        (byte)2, true, (byte)3, true, (byte)4, false, (byte)5, false, (byte)6, true, (byte)7,
                        false, (byte)8, true, (byte)9, true, (byte)10, false, (byte)11, true, (byte)12,
                        true, (byte)13, true, (byte)14, true, (byte)15, true, (byte)16, true, (byte)17, false,
                        (byte)18, false, (byte)19, false, (byte)20, false, (byte)21, false, 200, 200, false);
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                // Rethrows unchanged.
                throw;
            }
            finally
            {
                // Null when the command never produced a reader.
                if (sqlReader != null)
                {
                    // Releases the reader.
                    sqlReader.Close();
                }
            }

            // Returns the row's settings or the defaults.
            return viewSettings;
        }

        /// <summary>
        /// Looks up one HandheldUnits row by its primary-key value and returns its UnitName, or
        /// null when no row matches.
        /// </summary>
        public string GetUnitNameFromSerialNum(int serialNum)
        {
            // Stays null when no row matches or the stored name is NULL.
            string name = null;
            // Declared outside the try so the finally block can close it.
            SqlCeDataReader sqlReader = null;

            // Query the table.
            try
            {
                // Opens the HandheldUnits table directly.
                using (SqlCeCommand cmd = new SqlCeCommand("HandheldUnits", globalConn))
                {
                    // Table-direct mode: the command text is the table name.
                    cmd.CommandType = CommandType.TableDirect;

                    // Required for the SetRange match.
                    cmd.IndexName = "PK_HandheldUnits";

                    // Limits the reader to rows whose PK_HandheldUnits key equals serialNum.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { serialNum }, null);

                    // Requires an open globalConn.
                    sqlReader = cmd.ExecuteReader();
                }                                

                // Only the first matching row is used.
                if (sqlReader.Read() == true)
                {
                    // as string turns a NULL UnitName into null rather than throwing.
                    name = sqlReader["UnitName"] as string;
                }
            }
            catch (System.Exception ex)
            {
                // Logs the version number and the exception text.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + (ex.ToString()));
                throw;
            }
            finally
            {
                // Null when the command never produced a reader.
                if (sqlReader != null)
                {
                    // Releases the reader.
                    sqlReader.Close();
                }
            }
            // A null result means either that no unit has this serial number or that its name is
            // NULL; callers cannot tell these apart.
            return name;
        }

        #endregion
    }
}
