/*
 * Loads whole tables from a SQL Server Compact database into in-memory objects, one method per
 * table, all using the connection held in globalConn. Each method opens a TableDirect command on
 * the table and its primary-key index, reads the rows, and maps columns to a constructor or
 * initializer. Fixed defaults are used only for columns the code checks for DBNull. Any failure is
 * logged at Trace level with the current version number and rethrown, so callers get either the
 * full collection or an exception, never a partial result. The reader is closed in a finally
 * block, and the shared connection is not closed here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Collections.ObjectModel;
using System.Linq;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        #region Common/Global Methods

        // This method returns a list of all the Label Defaults records in the database.
        public List<LabelDefaults> GetAllLabelDefaults()
        {
            // Filled row by row and returned only if every row converts; an exception partway
            // through discards the rows already added.
            List<LabelDefaults> labelDefaults = new List<LabelDefaults>();
            // Declared outside the try so the finally block can close it; it stays null if
            // creating the command or ExecuteReader throws, which is why the finally checks for
            // null.
            SqlCeDataReader rdr = null;

            try
            {
                // With TableDirect the command text is the table name rather than a SQL query, so
                // the whole table is opened directly.
                using (SqlCeCommand cmd = new SqlCeCommand("LabelDefaults", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    // Naming the primary-key index opens the table through that index, so rows are
                    // read in key order.
                    cmd.IndexName = "PK_LabelDefaults";

                    // Only the command is disposed at the end of this using block; the reader it
                    // returned is consumed below and closed in the finally.
                    rdr = cmd.ExecuteReader();
                }

                // Read returns false once the rows run out, so an empty table yields an empty list
                // rather than an error.
                while (rdr.Read())
                {
                    // Columns read with "as string" become null on DBNull. TargetPaper falls back
                    // to the enum's zero value, and InclLocAddress treats DBNull as true. Every
                    // other column goes through Convert.ToByte or Convert.ToBoolean, which throw
                    // InvalidCastException on DBNull, so a null in any of them aborts the whole
                    // load. Bytes are cast to enums without a range check, so a number with no
                    // matching member becomes an unnamed enum value rather than an error.
                    labelDefaults.Add(new LabelDefaults()
                    {
                        LabelType = (LabelTemplateType)Convert.ToByte(rdr["TypeID"]),
                        TargetPaper = rdr["TargetPaper"] == DBNull.Value ? default(PaperType) : (PaperType)Convert.ToByte(rdr["TargetPaper"]),
                        LabelHeader = rdr["LabelHeader"] as string,
                        Footnote = rdr["Footnote"] as string,
                        FootnoteAlign = (TextAlign)Convert.ToByte(rdr["FootnoteAlign"]),
                        ImageUrl = rdr["ImageUrl"] as string,
                        IsLandscape = Convert.ToBoolean(rdr["IsLandscape"]),
                        IsSplit = Convert.ToBoolean(rdr["IsSplit"]),
                        NutriFormat = (NutriFactsFormat)Convert.ToByte(rdr["NutriFormat"]),
                        InclPreppedBy = Convert.ToBoolean(rdr["InclPreppedBy"]),
                        InclLocAddress = rdr["InclLocAddress"] is DBNull || Convert.ToBoolean(rdr["InclLocAddress"]),
                        HighlightUseBy = Convert.ToBoolean(rdr["HighlightUseBy"]),

                        LifeMos = Convert.ToByte(rdr["LifeMos"]),
                        LifeDays = Convert.ToByte(rdr["LifeDays"]),
                        LifeHours = Convert.ToByte(rdr["LifeHours"]),
                        EndOfDay = Convert.ToBoolean(rdr["EndOfDay"]),
                        EndOfShift = Convert.ToBoolean(rdr["EndOfShift"]),
                        UseByFocus = (UseByFocus)Convert.ToByte(rdr["UseByFocus"]),
                        AlertOnExp = Convert.ToBoolean(rdr["AlertOnExp"]),
                        AlertBeforeExp = Convert.ToBoolean(rdr["AlertBeforeExp"]),
                        AlertDays = Convert.ToByte(rdr["AlertDays"]),
                        AlertHours = Convert.ToByte(rdr["AlertHours"]),
                        AlertMins = Convert.ToByte(rdr["AlertMins"]),
                        PrepByTag = rdr["PrepByTag"] as string,
                        PrepByLgFont = Convert.ToBoolean(rdr["PrepByLgFont"]),
                        UseByTag = rdr["UseByTag"] as string,
                        EnjoyThru = Convert.ToBoolean(rdr["EnjoyThru"]),
                        Price = rdr["Price"] as string,
                        SKU = rdr["SKU"] as string,

                        Ingredients = rdr["Ingredients"] as string,
                        IngLgFont = Convert.ToBoolean(rdr["IngLgFont"]),
                        IngAlign = (TextAlign)Convert.ToByte(rdr["IngAlign"]),
                        Warning = rdr["Warning"] as string,
                        WarningBold = Convert.ToBoolean(rdr["WarningBold"]),
                        WarningAlign = (TextAlign)Convert.ToByte(rdr["WarningAlign"]),
                        Weight = rdr["Weight"] as string,
                        WeightBold = Convert.ToBoolean(rdr["WeightBold"]),
                        WeightAlign = (TextAlign)Convert.ToByte(rdr["WeightAlign"]),
                        Instructions = rdr["Instructions"] as string,
                        InstLgFont = Convert.ToBoolean(rdr["InstLgFont"]),
                        InstAlign = (TextAlign)Convert.ToByte(rdr["InstAlign"]),

                        AutoCalculateDV = Convert.ToBoolean(rdr["AutoCalculateDV"]),
                        Servings = rdr["Servings"] as string,
                        ServSize = rdr["ServSize"] as string,
                        Calories = rdr["Calories"] as string,

                        TotalFat = rdr["TotalFat"] as string,
                        TotalFatDV = rdr["TotalFatDV"] as string,
                        SatFat = rdr["SatFat"] as string,
                        SatFatDV = rdr["SatFatDV"] as string,
                        TransFat = rdr["TransFat"] as string,
                        Cholesterol = rdr["Cholesterol"] as string,
                        CholesDV = rdr["CholesDV"] as string,
                        Sodium = rdr["Sodium"] as string,
                        SodiumDV = rdr["SodiumDV"] as string,
                        TotalCarb = rdr["TotalCarb"] as string,
                        TotalCarbDV = rdr["TotalCarbDV"] as string,
                        Fiber = rdr["Fiber"] as string,
                        FiberDV = rdr["FiberDV"] as string,
                        Sugars = rdr["Sugars"] as string,
                        AddSugars = rdr["AddSugars"] as string,
                        AddSugarsDV = rdr["AddSugarsDV"] as string,
                        Protein = rdr["Protein"] as string,
                        VitD = rdr["VitD"] as string,
                        VitDDV = rdr["VitDDV"] as string,
                        Calcium = rdr["Calcium"] as string,
                        CalciumDV = rdr["CalciumDV"] as string,
                        Iron = rdr["Iron"] as string,
                        IronDV = rdr["IronDV"] as string,
                        Potassium = rdr["Potassium"] as string,
                        PotassiumDV = rdr["PotassiumDV"] as string
                    });
                }

            }
            catch (Exception ex)
            {
                // ex.ToString() carries the exception type, message and stack trace, prefixed here
                // with the configured version number.
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller sees the real failure point and no list is returned.
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the reader is closed even when a conversion
                // throws partway through the rows.
                if (rdr != null)
                    rdr.Close();
            }
            
            // Reached only when every row converted; the list is in primary-key order.
            return labelDefaults;
        }

        // This method returns a list of all the Local Item records in the database.
        public List<LocalItem> GetLocalItems()
        {
            // Same read pattern as GetAllLabelDefaults, but rows are built through a positional
            // constructor instead of an initializer.
            List<LocalItem> localItems = new List<LocalItem>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("LocalItems", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_LocalItems";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // Arguments are positional, so their order must match the LocalItem
                    // constructor. Name, Program and Zone become null on DBNull. InputType,
                    // ProgMemberType and both cook temperatures have no DBNull guard, so a null
                    // there throws and fails the load. Convert.ToSingle turns whatever numeric
                    // type the column holds into a float.
                    localItems.Add(new LocalItem(
                        rdr["Name"] as string,
                        Convert.ToByte(rdr["InputType"]),
                        rdr["Program"] as string,
                        Convert.ToByte(rdr["ProgMemberType"]),
                        rdr["Zone"] as string,
                        Convert.ToSingle(rdr["MinCookTemp"]),
                        Convert.ToSingle(rdr["MaxCookTemp"])
                    ));
                }
            }
            catch (Exception ex)
            {
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // An empty LocalItems table returns an empty list.
            return localItems;
        }

        // This method returns a list of all the One-Item Group records in the database.
        public List<OneItemGroup> GetOneItemGroups()
        {
            List<OneItemGroup> oneItems = new List<OneItemGroup>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("OneItemGroups", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_OneItemGroups";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // All four values go through Convert.ToInt16. It throws InvalidCastException
                    // on DBNull and OverflowException outside -32768 to 32767, so each column must
                    // be non-null and within short range.
                    oneItems.Add(new OneItemGroup(
                        Convert.ToInt16(rdr["SmallID"]),
                        Convert.ToInt16(rdr["ProgramID"]),
                        Convert.ToInt16(rdr["ItemID"]),
                        Convert.ToInt16(rdr["TempZoneID"])
                    ));
                }
            }
            catch (Exception ex)
            {
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // Rows come back in primary-key order, with no further sorting.
            return oneItems;
        }

        // This method returns a list of all the Periodic Report records in the database.
        public ObservableCollection<PeriodicReport> GetPeriodicReports()
        {
            // Unlike the List-returning methods above, this returns an ObservableCollection, so
            // CollectionChanged subscribers are notified when items are later added or removed.
            ObservableCollection<PeriodicReport> periodicReports = new ObservableCollection<PeriodicReport>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("PeriodicReports", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_PeriodicReports";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // Nullable columns fall back to fixed defaults. TargetTemplates becomes an
                    // empty array. ReportInterval, ReportMin, DailyStartMin and DailyEndMin become
                    // 0. ReportHour, DailyStartHour, DailyEndHour, Weekday and DayType become 5,
                    // WeekIndex becomes 4, and ReminderInterval becomes 60. The (bool) casts unbox
                    // directly, so those columns must hold a non-null bit. Icon columns stay null
                    // when DBNull and otherwise go through GetString. LastReportDate must be
                    // present because Convert.ToDateTime throws on DBNull.
                    periodicReports.Add(new PeriodicReport(
                        (bool)rdr["Enabled"],
                        rdr["TargetTemplates"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])rdr["TargetTemplates"]),
                        rdr["ReportInterval"] is DBNull ? (byte)0 : Convert.ToByte(rdr["ReportInterval"]),
                        (bool)rdr["CurrentData"],
                        rdr["ReportHour"] is DBNull ? (byte)5 : Convert.ToByte(rdr["ReportHour"]),
                        rdr["ReportMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["ReportMin"]),
                        (bool)rdr["AMReport"],
                        rdr["DailyStartHour"] is DBNull ? (byte)5 : Convert.ToByte(rdr["DailyStartHour"]),
                        rdr["DailyStartMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["DailyStartMin"]),
                        (bool)rdr["DailyStartAM"],
                        rdr["DailyEndHour"] is DBNull ? (byte)5 : Convert.ToByte(rdr["DailyEndHour"]),
                        rdr["DailyEndMin"] is DBNull ? (byte)0 : Convert.ToByte(rdr["DailyEndMin"]),
                        (bool)rdr["DailyEndAM"],
                        rdr["WeekIndex"] is DBNull ? (byte)4 : Convert.ToByte(rdr["WeekIndex"]),
                        rdr["Weekday"] is DBNull ? (byte)5 : Convert.ToByte(rdr["Weekday"]),
                        rdr["DayType"] is DBNull ? (byte)5 : Convert.ToByte(rdr["DayType"]),                                
                        (bool)rdr["IncludeSupervisorData"],
                        (bool)rdr["IncludeEmptyReport"],
                        (bool)rdr["ReminderEnabled"],
                        rdr["ReminderInterval"] is DBNull ? (short)60 : Convert.ToInt16(rdr["ReminderInterval"]),
                        (bool)rdr["EmailReport"],
                        rdr["EmailToAddress"] as string,
                        (bool)rdr["SaveReport"],
                        rdr["LocalSavePath"] as string,
                        rdr["CloudSavePath"] as string,
                        (bool)rdr["SaveToCloud"],
                        rdr["IconBytes3"] is DBNull ? null : GetString((byte[])rdr["IconBytes3"]),
                        rdr["IconBytes4"] is DBNull ? null : GetString((byte[])rdr["IconBytes4"]),
                        Convert.ToDateTime(rdr["LastReportDate"])
                    ));
                }
            }
            catch (Exception ex)
            {
                // A single row with a null in any unguarded column lands here and fails the entire
                // periodic report list.
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // The collection keeps primary-key order.
            return periodicReports;
        }

        // This method returns a list of all the Printer records in the database.
        public ObservableCollection<Printer> GetPrinters()
        {
            ObservableCollection<Printer> printers = new ObservableCollection<Printer>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Printers", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_Printers";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // VerticalAlign is unboxed with a direct (byte) cast, so the stored value must
                    // be exactly a byte. Any other stored type, or DBNull, throws
                    // InvalidCastException before ConvertTo2Complement runs. Darkness defaults to
                    // 8 and Speed to 3 when null. PaperType and HorizontalAlign must be non-null.
                    printers.Add(new Printer(
                        rdr["MacAddr"] as string,
                        Convert.ToByte(rdr["PaperType"]),
                        Convert.ToByte(rdr["HorizontalAlign"]),
                        ConvertTo2Complement((byte)rdr["VerticalAlign"]),
                        rdr["Darkness"] is DBNull ? (byte)8 : Convert.ToByte(rdr["Darkness"]),
                        rdr["Speed"] is DBNull ? (byte)3 : Convert.ToByte(rdr["Speed"])
                    ));
                }
            }
            catch (Exception ex)
            {
                // As in the other readers, one bad printer row causes the whole printer list to be
                // logged and rethrown instead of returned.
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            return printers;
        }

        // This method returns a list of all the Program records in the database.
        public ObservableCollection<Program> GetPrograms()
        {
            ObservableCollection<Program> programs = new ObservableCollection<Program>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Programs", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_Programs";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // ProgramElements and ReminderAlarms hold serialized ID arrays. DBNull yields
                    // an empty short array; otherwise DeserializeIDArray decodes the bytes.
                    // SmallID and GroupID go through Convert.ToInt16, so they must be non-null and
                    // fit in a short. Load, CheckOffItems and AutoReset are unboxed as bool and
                    // must be non-null.
                    programs.Add(new Program(
                        Convert.ToInt16(rdr["SmallID"]),
                        rdr["Name"] as string,
                        (bool)rdr["Load"],
                        (bool)rdr["CheckOffItems"],
                        (bool)rdr["AutoReset"],
                        Convert.ToByte(rdr["ProgramMemberType"]),
                        rdr["ProgramElements"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])rdr["ProgramElements"]),
                        rdr["ReminderAlarms"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])rdr["ReminderAlarms"]),
                        Convert.ToInt16(rdr["GroupID"])
                    ));
                }
            }
            catch (Exception ex)
            {
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // Checked on every call and only after the reader is closed. When enabled, the
            // collection is rebuilt ordered by SortOrder. OrderBy is a stable sort, so programs
            // with equal SortOrder keep their primary-key order. When disabled, primary-key order
            // is returned unchanged.
            if (Repository.Instance.GlobalSettings.EnableProgramGroups)
                programs = new ObservableCollection<Program>(programs.OrderBy(p => p.SortOrder));

            return programs;
        }

        // This method returns a list of all the Program Group records in the database.
        public ObservableCollection<ProgramGroup> GetProgramGroups()
        {
            ObservableCollection<ProgramGroup> programGroups = new ObservableCollection<ProgramGroup>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ProgramGroups", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_ProgramGroups";

                    rdr = cmd.ExecuteReader();
                }

                // Counter passed as the last constructor argument, starting at 1 and following row
                // order. For example, groups with keys 4, 9 and 12 receive 1, 2 and 3 regardless
                // of gaps in the keys.
                short i = 1;

                while (rdr.Read())
                {
                    // i++ passes the current value and then increments, so the first row gets 1
                    // and the next row gets 2. UnitSerialNums becomes null on DBNull, while
                    // LoadOnAllUnits must be a non-null bit.
                    programGroups.Add(new ProgramGroup(
                        Convert.ToInt16(rdr["SmallID"]),
                        rdr["Name"] as string,
                        (bool)rdr["LoadOnAllUnits"],
                        rdr["UnitSerialNums"] as string,
                        i++
                    ));
                }
            }
            catch (Exception ex)
            {
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // The counter restarts at 1 on each call, so the numbers reflect only the rows present
            // at load time.
            return programGroups;
        }

        // This method returns a list of all the Report Template records in the database.
        public ObservableCollection<ReportTemplate> GetReportTemplates()
        {
            ObservableCollection<ReportTemplate> reportTemplates = new ObservableCollection<ReportTemplate>();
            SqlCeDataReader rdr = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ReportTemplates", globalConn))
                {
                    cmd.CommandType = System.Data.CommandType.TableDirect;
                    cmd.IndexName = "PK_ReportTemplates";

                    rdr = cmd.ExecuteReader();
                }

                while (rdr.Read())
                {
                    // Most columns come in pairs: a byte index and a visibility flag for each
                    // report field, none of them guarded against DBNull. The constructor takes
                    // them positionally, so a new pair must be inserted at the matching position.
                    // FilterSettings and SortSettings are null on DBNull and otherwise
                    // deserialized from their bytes. ID is read as a 32-bit integer, while SmallID
                    // is 16-bit, and ViewScope is cast to Scope without a range check.
                    reportTemplates.Add(new ReportTemplate(
                        Convert.ToInt16(rdr["SmallID"]),
                        rdr["Name"] as string,
                        (bool)rdr["AutoSave"],
                        (bool)rdr["AutoEmail"],
                        Convert.ToByte(rdr["BaseTypeID"]),
                        (bool)rdr["GroupEvents"],
                        rdr["FilterSettings"] is DBNull ? null : DeserializeFilterSettings((byte[])rdr["FilterSettings"]),

                        Convert.ToByte(rdr["EventNumIndex"]),
                        (bool)rdr["EventNumVisible"],
                        Convert.ToByte(rdr["GroupNumIndex"]),
                        (bool)rdr["GroupNumVisible"],
                        Convert.ToByte(rdr["SeqNumIndex"]),
                        (bool)rdr["SeqNumVisible"],
                        Convert.ToByte(rdr["UnitSerialIndex"]),
                        (bool)rdr["UnitSerialVisible"],
                        Convert.ToByte(rdr["UnitNameIndex"]),
                        (bool)rdr["UnitNameVisible"],
                        Convert.ToByte(rdr["UserIndex"]),
                        (bool)rdr["UserVisible"],
                        Convert.ToByte(rdr["ProgramGroupIndex"]),
                        (bool)rdr["ProgramGroupVisible"],
                        Convert.ToByte(rdr["ProgramIndex"]),
                        (bool)rdr["ProgramVisible"],
                        Convert.ToByte(rdr["EquipmentIndex"]),
                        (bool)rdr["EquipmentVisible"],
                        Convert.ToByte(rdr["ItemIndex"]),
                        (bool)rdr["ItemVisible"],
                        Convert.ToByte(rdr["DateIndex"]),
                        (bool)rdr["DateVisible"],
                        Convert.ToByte(rdr["TimeIndex"]),
                        (bool)rdr["TimeVisible"],
                        Convert.ToByte(rdr["OutcomeIndex"]),
                        (bool)rdr["OutcomeVisible"],
                        Convert.ToByte(rdr["TempIndex"]),
                        (bool)rdr["TempVisible"],
                        Convert.ToByte(rdr["TempDiffIndex"]),
                        (bool)rdr["TempDiffVisible"],
                        Convert.ToByte(rdr["ZoneLimitsIndex"]),
                        (bool)rdr["ZoneLimitsVisible"],
                        Convert.ToByte(rdr["ZoneIndex"]),
                        (bool)rdr["ZoneVisible"],
                        Convert.ToByte(rdr["CommentsIndex"]),
                        (bool)rdr["CommentsVisible"],
                        Convert.ToByte(rdr["VerifiedByIndex"]),
                        (bool)rdr["VerifiedByVisible"],
                        Convert.ToByte(rdr["QuestionIndex"]),
                        (bool)rdr["QuestionVisible"],
                        Convert.ToByte(rdr["AnswerIndex"]),
                        (bool)rdr["AnswerVisible"],
                        Convert.ToDouble(rdr["QuestionWidth"]),
                        Convert.ToDouble(rdr["AnswerWidth"]),

                        Convert.ToInt32(rdr["ID"]),
                        (bool)rdr["ForPublicView"],
                        (bool)rdr["HideSupervisorData"],
                        (bool)rdr["UseVerification"],
                        (Scope)Convert.ToByte(rdr["ViewScope"]),
                        rdr["SortSettings"] is DBNull ? null : DeserializeSortSettings((byte[])rdr["SortSettings"])
                    ));
                }
            }
            catch (Exception ex)
            {
                // A failed conversion in any of the many mandatory template columns is logged here
                // and rethrown, so no templates are returned.
                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            // Unlike GetPrograms, no re-sorting is applied, so templates stay in primary-key
            // order.
            return reportTemplates;
        }

        #endregion
    }
}
