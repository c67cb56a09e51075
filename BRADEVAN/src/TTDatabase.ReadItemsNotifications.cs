/*
 * Loads four kinds of stored settings into memory: notification rules, monitor shifts, food items
 * and the label defaults for one label type. Each method opens a reader straight on a table
 * through `globalConn`, walks its primary-key index, and builds an object per row with the
 * constructor or property setters. Null columns are swapped for fixed defaults so the objects
 * always get a value. On any error the method logs the current version number with the exception
 * at Trace level and rethrows. A `finally` block closes the reader whether or not reading
 * succeeded.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        //DATA-TYPE INTERFACE------------------------------------------------
        public ObservableCollection<IANotification> GetIANotifications()
        {
            // Starts empty, so an empty table returns an empty collection, never null.
            ObservableCollection<IANotification> iaNotes = new ObservableCollection<IANotification>();

            // Declared outside the `try` so the `finally` block can close it; it stays null if the
            // command throws before a reader exists.
            SqlCeDataReader rdr = null;
            try
            {
                // TableDirect reads the table without a SQL query, and `IndexName` makes rows come
                // back in primary-key order.
                using (SqlCeCommand comm = new SqlCeCommand("IANotifications", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_IANotifications" })
                {
                    // The reader is handed out of the `using` block, so only the command is
                    // disposed here; the reader is read below and closed in `finally`.
                    rdr = comm.ExecuteReader();
                }
                // One notification is built per row, in index order.
                while (rdr.Read())
                {
                    // Null columns get defaults: no weekday bytes becomes an empty array,
                    // StartHour becomes 8, EndHour becomes 12, minutes become 0, TargetTemplateId
                    // becomes 0 and MinimumActivity becomes 1. A null SmsNumbers blob becomes an
                    // empty recipient list; otherwise `DeserializeSmsRecipients` decodes it. The
                    // flag columns and LastIanEvaluation have no null guard, so they must hold
                    // values. For example, StartHour NULL with StartAM true gives hour 8 with the
                    // AM flag set.
                    iaNotes.Add(new IANotification((bool)rdr["Enabled"], rdr["Weekdays"] is DBNull ? new byte[0] : (byte[])rdr["Weekdays"],
                                                   rdr["StartHour"] is DBNull ? (byte)8 : Convert.ToByte(rdr["StartHour"]), rdr["StartMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["StartMin"]), (bool)rdr["StartAM"],
                                                   rdr["EndHour"] is DBNull ? (byte)12 : Convert.ToByte(rdr["EndHour"]), rdr["EndMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["EndMin"]), (bool)rdr["EndAM"],
                                                   rdr["TargetTemplateId"] is DBNull ? (short)0 : Convert.ToInt16(rdr["TargetTemplateId"]), rdr["MinimumActivity"] is DBNull ? (short)1 : Convert.ToInt16(rdr["MinimumActivity"]),
                                                   (bool)rdr["SendEmail"], rdr["EmailToAddress"] as string, (bool)rdr["SendTxtMsg"], rdr["SmsNumbers"] is DBNull ? new ObservableCollection<SmsRecipient>() : new ObservableCollection<SmsRecipient>(DeserializeSmsRecipients((byte[])rdr["SmsNumbers"])),
                                                   Convert.ToDateTime(rdr["LastIanEvaluation"])));
                }
            }
            catch (Exception e)
            {
                // Records the exception together with the running version number, so logged
                // failures can be matched to a build.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e);
                // A bare `throw` rethrows the same exception with its stack trace, so callers
                // still see the failure; nothing is returned.
                throw;
            }
            finally
            {
                // Runs on success and on failure. The null check covers the case where
                // `ExecuteReader` never returned.
                if (rdr != null) { rdr.Close(); }
            }
            // Returned only after the loop has read every row.
            return iaNotes;
        }

        public ObservableCollection<VeltadorMonitorShift> GetVeltadorMonitorShifts()
        {
            ObservableCollection<VeltadorMonitorShift> retShifts = new ObservableCollection<VeltadorMonitorShift>();

            SqlCeDataReader rdr = null;
            try
            {
                // Same table-direct read as above, on the shift table and ordered by its key.
                using (SqlCeCommand comm = new SqlCeCommand("VeltadorMonitorShifts", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_VeltadorMonitorShifts" })
                {
                    rdr = comm.ExecuteReader();
                }
                while (rdr.Read())
                {
                    // Start and cutoff hours fall back to 8 and 12, the end hour to 12, and
                    // minutes to 0 when null. The ID, the minimum and desired counts and the AM/PM
                    // flags are converted without a null check and so must be present.
                    retShifts.Add(new VeltadorMonitorShift(Convert.ToInt32(rdr["ID"]), rdr["Name"] as string,
                                                   rdr["StartHour"] is DBNull ? (byte)8 : Convert.ToByte(rdr["StartHour"]), rdr["StartMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["StartMin"]), (bool)rdr["StartAM"],
                                                   rdr["EndHour"] is DBNull ? (byte)12 : Convert.ToByte(rdr["EndHour"]), rdr["EndMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["EndMin"]), (bool)rdr["EndAM"],
                                                   Convert.ToInt16(rdr["MinTemps"]), Convert.ToInt16(rdr["MinAnswers"]), rdr["CutoffHour"] is DBNull ? (byte)12 : Convert.ToByte(rdr["CutoffHour"]), rdr["CutoffMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["CutoffMin"]), (bool)rdr["CutoffAM"],
                                                   Convert.ToInt16(rdr["DesiredTemps"]), Convert.ToInt16(rdr["DesiredAnswers"])));
                }
            }
            catch (Exception e)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e);
                throw;
            }
            finally
            {
                if (rdr != null) { rdr.Close(); }
            }
            return retShifts;
        }

        public ObservableCollection<FoodItem> GetItems()
        {
            ObservableCollection<FoodItem> items = new ObservableCollection<FoodItem>();

            SqlCeDataReader rdr = null;
            try
            {
                // Items come back in primary-key order, and the collection keeps that order.
                using (SqlCeCommand comm = new SqlCeCommand("Items", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Items" })
                {
                    rdr = comm.ExecuteReader();
                }
                while (rdr.Read())
                {
                    // Nullable columns fall back in three ways. Numeric bytes become 0, except
                    // FootnoteAlign, which becomes 2. Booleans written as `!(x is DBNull) && ...`
                    // become false. AutoCalculateDV, InclPreppedBy and InclLocAddress, written as
                    // `x is DBNull || ...`, become true. The short-circuit keeps
                    // `Convert.ToBoolean` from ever seeing DBNull. Text columns read with `as
                    // string` become null. A null AssignedZones becomes an empty short array;
                    // otherwise `DeserializeIDArray` decodes the blob. SmallID, CategoryID,
                    // InputType and IsLocal have no guard.
                    items.Add(new FoodItem(Convert.ToInt16(rdr["SmallID"]), rdr["Name"] as string, Convert.ToInt16(rdr["CategoryID"]), rdr["AssignedZones"] is DBNull ? new short[0] : DeserializeIDArray((byte[])rdr["AssignedZones"]),
                                           Convert.ToByte(rdr["InputType"]), Convert.ToBoolean(rdr["IsLocal"]), rdr["LabelHeader"] as string, rdr["ImageUrl"] as string,
                                           rdr["LabelType"] is DBNull ? (byte)0 : Convert.ToByte(rdr["LabelType"]), rdr["LifeMos"] is DBNull ? (byte)0 : Convert.ToByte(rdr["LifeMos"]),
                                           rdr["LifeDays"] is DBNull ? (byte)0 : Convert.ToByte(rdr["LifeDays"]), rdr["LifeHours"] is DBNull ? (byte)0 : Convert.ToByte(rdr["LifeHours"]),
                                           !(rdr["EndOfDay"] is DBNull) && Convert.ToBoolean(rdr["EndOfDay"]), !(rdr["EndOfShift"] is DBNull) && Convert.ToBoolean(rdr["EndOfShift"]), !(rdr["AlertOnExp"] is DBNull) && Convert.ToBoolean(rdr["AlertOnExp"]), !(rdr["AlertBeforeExp"] is DBNull) && Convert.ToBoolean(rdr["AlertBeforeExp"]),
                                           rdr["AlertDays"] is DBNull ? (byte)0 : Convert.ToByte(rdr["AlertDays"]), rdr["AlertHours"] is DBNull ? (byte)0 : Convert.ToByte(rdr["AlertHours"]), rdr["AlertMins"] is DBNull ? (byte)0 : Convert.ToByte(rdr["AlertMins"]),
                                           rdr["Price"] as string, rdr["SKU"] as string, rdr["Servings"] as string, rdr["ServSize"] as string, rdr["Calories"] as string, rdr["TotalFat"] as string, rdr["TotalFatDV"] as string, rdr["SatFat"] as string,
                                           rdr["SatFatDV"] as string, rdr["TransFat"] as string, rdr["Cholesterol"] as string, rdr["CholesDV"] as string, rdr["Sodium"] as string, rdr["SodiumDV"] as string,
                                           rdr["TotalCarb"] as string, rdr["TotalCarbDV"] as string, rdr["Fiber"] as string, rdr["FiberDV"] as string, rdr["Sugars"] as string, rdr["AddSugars"] as string,
                                           rdr["AddSugarsDV"] as string, rdr["Protein"] as string, rdr["VitD"] as string, rdr["VitDDV"] as string, rdr["Calcium"] as string, rdr["CalciumDV"] as string, rdr["Iron"] as string, rdr["IronDV"] as string,
                                           rdr["Potassium"] as string, rdr["PotassiumDV"] as string,
                                           rdr["Ingredients"] as string, !(rdr["IngLgFont"] is DBNull) && Convert.ToBoolean(rdr["IngLgFont"]), rdr["IngAlign"] is DBNull ? (byte)0 : Convert.ToByte(rdr["IngAlign"]),
                                           rdr["Warning"] as string, !(rdr["WarningBold"] is DBNull) && Convert.ToBoolean(rdr["WarningBold"]), rdr["WarningAlign"] is DBNull ? (byte)0 : Convert.ToByte(rdr["WarningAlign"]),
                                           rdr["Weight"] as string, !(rdr["WeightBold"] is DBNull) && Convert.ToBoolean(rdr["WeightBold"]), rdr["WeightAlign"] is DBNull ? (byte)0 : Convert.ToByte(rdr["WeightAlign"]),
                                           rdr["Instructions"] as string, !(rdr["InstLgFont"] is DBNull) && Convert.ToBoolean(rdr["InstLgFont"]), rdr["InstAlign"] is DBNull ? (byte)0 : Convert.ToByte(rdr["InstAlign"]),
                                           rdr["Footnote"] as string, rdr["FootnoteAlign"] is DBNull ? (byte)2 : Convert.ToByte(rdr["FootnoteAlign"]),
                                           rdr["AutoCalculateDV"] is DBNull || Convert.ToBoolean(rdr["AutoCalculateDV"]), rdr["InclPreppedBy"] is DBNull || Convert.ToBoolean(rdr["InclPreppedBy"]), !(rdr["HighlightUseBy"] is DBNull) && Convert.ToBoolean(rdr["HighlightUseBy"]), 
                                           rdr["UseByFocus"] is DBNull ? (byte)0 : Convert.ToByte(rdr["UseByFocus"]),
                                           rdr["PrepByTag"] as string, !(rdr["PrepByLgFont"] is DBNull) && Convert.ToBoolean(rdr["PrepByLgFont"]), rdr["UseByTag"] as string,
                                           !(rdr["EnjoyThru"] is DBNull) && Convert.ToBoolean(rdr["EnjoyThru"]), !(rdr["IsLandscape"] is DBNull) && Convert.ToBoolean(rdr["IsLandscape"]), !(rdr["IsSplit"] is DBNull) && Convert.ToBoolean(rdr["IsSplit"]), 
                                           rdr["NutriFormat"] is DBNull ? (byte)0 : Convert.ToByte(rdr["NutriFormat"]), rdr["InclLocAddress"] is DBNull || Convert.ToBoolean(rdr["InclLocAddress"]),
                                           rdr["TargetPaper"] is DBNull ? (byte)0 : Convert.ToByte(rdr["TargetPaper"])));
                }
            }
            catch (Exception e)
            {
                // Same log-and-rethrow handling as the other readers.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e);
                throw;
            }
            finally
            {
                if (rdr != null) { rdr.Close(); }
            }
            return items;
        }

        /// <summary>
        /// Returns the stored defaults row for one label type, or null when that type has no row.
        /// </summary>
        public LabelDefaults GetLabelDefaults(LabelTemplateType labelType)
        {
            // Stays null unless a matching row is found below.
            LabelDefaults retDefaults = null;

            SqlCeDataReader rdr = null;
            try
            {
                using (SqlCeCommand comm = new SqlCeCommand("LabelDefaults", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_LabelDefaults" })
                {
                    // Limits the index scan to rows whose key equals the label type's integer
                    // value, so at most the matching key is visited.
                    comm.SetRange(DbRangeOptions.Match, new object[] { (int)labelType }, null);
                    rdr = comm.ExecuteReader();
                }
                // Only the first matching row is read. Any further rows for the same key are
                // ignored.
                if (rdr.Read())
                {
                    // Only TargetPaper (null becomes 0) and InclLocAddress (null becomes true) are
                    // null-guarded. Every other flag, byte and enum column is converted directly.
                    // A DBNull in one of them makes `Convert` throw InvalidCastException, which
                    // the catch logs and rethrows. Byte codes are cast to enums without range
                    // checks. Text columns become null when empty in the database.
                    retDefaults = new LabelDefaults { LabelType = (LabelTemplateType)Convert.ToByte(rdr["TypeID"]), TargetPaper = (PaperType)(rdr["TargetPaper"] is DBNull ? (byte)0 : Convert.ToByte(rdr["TargetPaper"])),
                        LabelHeader = rdr["LabelHeader"] as string, Footnote = rdr["Footnote"] as string, FootnoteAlign = (TextAlign)Convert.ToByte(rdr["FootnoteAlign"]), ImageUrl = rdr["ImageUrl"] as string,
                        IsLandscape = Convert.ToBoolean(rdr["IsLandscape"]), IsSplit = Convert.ToBoolean(rdr["IsSplit"]), NutriFormat = (NutriFactsFormat)Convert.ToByte(rdr["NutriFormat"]),
                        InclPreppedBy = Convert.ToBoolean(rdr["InclPreppedBy"]), InclLocAddress = rdr["InclLocAddress"] is DBNull || Convert.ToBoolean(rdr["InclLocAddress"]), HighlightUseBy = Convert.ToBoolean(rdr["HighlightUseBy"]), LifeMos = Convert.ToByte(rdr["LifeMos"]), LifeDays = Convert.ToByte(rdr["LifeDays"]),
                        LifeHours = Convert.ToByte(rdr["LifeHours"]), EndOfDay = Convert.ToBoolean(rdr["EndOfDay"]), EndOfShift = Convert.ToBoolean(rdr["EndOfShift"]), UseByFocus = (UseByFocus)Convert.ToByte(rdr["UseByFocus"]), 
                        AlertOnExp = Convert.ToBoolean(rdr["AlertOnExp"]), AlertBeforeExp = Convert.ToBoolean(rdr["AlertBeforeExp"]), AlertDays = Convert.ToByte(rdr["AlertDays"]), AlertHours = Convert.ToByte(rdr["AlertHours"]), AlertMins = Convert.ToByte(rdr["AlertMins"]),
                        PrepByTag = rdr["PrepByTag"] as string, PrepByLgFont = Convert.ToBoolean(rdr["PrepByLgFont"]), UseByTag = rdr["UseByTag"] as string, EnjoyThru = Convert.ToBoolean(rdr["EnjoyThru"]), Price = rdr["Price"] as string, SKU = rdr["SKU"] as string,
                        Ingredients = rdr["Ingredients"] as string, IngLgFont = Convert.ToBoolean(rdr["IngLgFont"]), IngAlign = (TextAlign)Convert.ToByte(rdr["IngAlign"]),
                        Warning = rdr["Warning"] as string, WarningBold = Convert.ToBoolean(rdr["WarningBold"]), WarningAlign = (TextAlign)Convert.ToByte(rdr["WarningAlign"]), Weight = rdr["Weight"] as string,
                        WeightBold = Convert.ToBoolean(rdr["WeightBold"]), WeightAlign = (TextAlign)Convert.ToByte(rdr["WeightAlign"]), Instructions = rdr["Instructions"] as string, InstLgFont = Convert.ToBoolean(rdr["InstLgFont"]), InstAlign = (TextAlign)Convert.ToByte(rdr["InstAlign"]), 
                        AutoCalculateDV = Convert.ToBoolean(rdr["AutoCalculateDV"]), Servings = rdr["Servings"] as string, ServSize = rdr["ServSize"] as string, Calories = rdr["Calories"] as string, TotalFat = rdr["TotalFat"] as string, TotalFatDV = rdr["TotalFatDV"] as string,
                        SatFat = rdr["SatFat"] as string, SatFatDV = rdr["SatFatDV"] as string, TransFat = rdr["TransFat"] as string, Cholesterol = rdr["Cholesterol"] as string, CholesDV = rdr["CholesDV"] as string, Sodium = rdr["Sodium"] as string,
                        SodiumDV = rdr["SodiumDV"] as string, TotalCarb = rdr["TotalCarb"] as string, TotalCarbDV = rdr["TotalCarbDV"] as string, Fiber = rdr["Fiber"] as string, FiberDV = rdr["FiberDV"] as string, Sugars = rdr["Sugars"] as string,
                        AddSugars = rdr["AddSugars"] as string, AddSugarsDV = rdr["AddSugarsDV"] as string, Protein = rdr["Protein"] as string, VitD = rdr["VitD"] as string, VitDDV = rdr["VitDDV"] as string, Calcium = rdr["Calcium"] as string,
                        CalciumDV = rdr["CalciumDV"] as string, Iron = rdr["Iron"] as string, IronDV = rdr["IronDV"] as string, Potassium = rdr["Potassium"] as string, PotassiumDV = rdr["PotassiumDV"] as string
                    };
                }
            }
            catch (Exception e)
            {
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e);
                throw;
            }
            finally
            {
                if (rdr != null) { rdr.Close(); }
            }
            // Null here means no defaults are stored for this label type, and callers must handle
            // that case.
            return retDefaults;
        }
    }
}
