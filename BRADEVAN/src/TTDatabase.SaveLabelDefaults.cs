/*
 * Saves label-type defaults, local items, one-item groups and periodic reports into SQL Server
 * Compact tables over the shared connection globalConn. Each method opens a TableDirect,
 * scrollable and updatable result set on the table's PK_ index and writes columns by name on the
 * current row. SaveLabelDefaults seeks one row by TypeID and either updates it or inserts it. The
 * three list savers walk the table in index order, overwriting rows in turn, then delete the
 * surplus rows or insert the surplus items. Those three choose their path from the cached
 * TableRowCounts and refresh it with GetTableRowCounts before returning, so the next call sees the
 * new counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Linq;
using NLog;
using Telerik.Windows.Controls.ScheduleView;
using BRADEVAN;



namespace BRADEVAN
{
    public partial class TTDatabase
    {
        #region Assign Methods
        /// <summary>
        /// Update or Insert a LabelDefaults row
        /// </summary>
        /// <param name="defaults">Label type defaults</param>
        /// <returns>Count of rows updated/inserted</returns>
        public int SaveLabelDefaults(LabelDefaults defaults)
        {
            // The configuration number is bumped and saved before the table is touched, so it
            // stays incremented even if the write below throws.
            Repository.Instance.Configuration.ConfigNum++;
            SaveConfiguration(Repository.Instance.Configuration);

            // Declared outside the try so the finally block can close it whether or not the
            // command ran.
            SqlCeResultSet results = null;
            try
            {
                // TableDirect mode takes the table name as its command text; the using block
                // disposes the command, but the result set is closed separately in finally.
                using (SqlCeCommand cmd = new SqlCeCommand("LabelDefaults", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    // The index must be set before SetRange, because the range values are matched
                    // against this index's key columns.
                    cmd.IndexName = "PK_LabelDefaults";
                    // Match restricts the cursor to index entries whose key equals
                    // defaults.TypeID; the null end range is ignored with Match, so only that one
                    // key is read.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { defaults.TypeID }, null);
                    // Updatable is required for the Set* calls and Update below; Scrollable lets
                    // the cursor be positioned on the matched row.
                    results = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    // Read returns true only when a row with this TypeID already exists, which
                    // selects update in place; otherwise the label type is new and goes to the
                    // insert path.
                    if (results.Read())
                    {
                        //"update" the read row
                        results.SetByte(results.GetOrdinal("TargetPaper"), (byte)defaults.TargetPaper);
                        // SetValue hands the property value to the column as an object, used here
                        // for text and numeric columns, while enum-typed properties are cast to
                        // byte for tinyint columns; in the default unchecked context an enum value
                        // above 255 wraps, for example 300 is stored as 44.
                        results.SetValue(results.GetOrdinal("LabelHeader"), defaults.LabelHeader);
                        results.SetValue(results.GetOrdinal("Footnote"), defaults.Footnote);
                        results.SetByte(results.GetOrdinal("FootnoteAlign"), (byte)defaults.FootnoteAlign);
                        results.SetValue(results.GetOrdinal("ImageUrl"), defaults.ImageUrl);
                        results.SetBoolean(results.GetOrdinal("IsLandscape"), defaults.IsLandscape);
                        results.SetBoolean(results.GetOrdinal("IsSplit"), defaults.IsSplit);
                        results.SetByte(results.GetOrdinal("NutriFormat"), (byte)defaults.NutriFormat);
                        results.SetBoolean(results.GetOrdinal("InclPreppedBy"), defaults.InclPreppedBy);
                        results.SetBoolean(results.GetOrdinal("InclLocAddress"), defaults.InclLocAddress);
                        results.SetBoolean(results.GetOrdinal("HighlightUseBy"), defaults.HighlightUseBy);
                        // Shelf-life parts are stored as separate byte columns, so each of months,
                        // days and hours must lie in 0 to 255.
                        results.SetByte(results.GetOrdinal("LifeMos"), defaults.LifeMos);
                        results.SetByte(results.GetOrdinal("LifeDays"), defaults.LifeDays);
                        results.SetByte(results.GetOrdinal("LifeHours"), defaults.LifeHours);
                        results.SetBoolean(results.GetOrdinal("EndOfDay"), defaults.EndOfDay);
                        results.SetBoolean(results.GetOrdinal("EndOfShift"), defaults.EndOfShift);
                        // UseByFocus is an enum stored as a byte, like the alignment fields below.
                        results.SetByte(results.GetOrdinal("UseByFocus"), (byte)defaults.UseByFocus);
                        results.SetBoolean(results.GetOrdinal("AlertOnExp"), defaults.AlertOnExp);
                        results.SetBoolean(results.GetOrdinal("AlertBeforeExp"), defaults.AlertBeforeExp);
                        // Alert offset parts are separate byte columns, each limited to 0 to 255.
                        results.SetByte(results.GetOrdinal("AlertDays"), defaults.AlertDays);
                        results.SetByte(results.GetOrdinal("AlertHours"), defaults.AlertHours);
                        results.SetByte(results.GetOrdinal("AlertMins"), defaults.AlertMins);
                        results.SetValue(results.GetOrdinal("PrepByTag"), defaults.PrepByTag);
                        results.SetBoolean(results.GetOrdinal("PrepByLgFont"), defaults.PrepByLgFont);
                        results.SetValue(results.GetOrdinal("UseByTag"), defaults.UseByTag);
                        results.SetBoolean(results.GetOrdinal("EnjoyThru"), defaults.EnjoyThru);
                        results.SetValue(results.GetOrdinal("Price"), defaults.Price);
                        results.SetValue(results.GetOrdinal("SKU"), defaults.SKU);
                        results.SetValue(results.GetOrdinal("Ingredients"), defaults.Ingredients);
                        results.SetBoolean(results.GetOrdinal("IngLgFont"), defaults.IngLgFont);
                        results.SetByte(results.GetOrdinal("IngAlign"), (byte)defaults.IngAlign);
                        results.SetValue(results.GetOrdinal("Warning"), defaults.Warning);
                        results.SetBoolean(results.GetOrdinal("WarningBold"), defaults.WarningBold);
                        results.SetByte(results.GetOrdinal("WarningAlign"), (byte)defaults.WarningAlign);
                        results.SetValue(results.GetOrdinal("Weight"), defaults.Weight);
                        results.SetBoolean(results.GetOrdinal("WeightBold"), defaults.WeightBold);
                        results.SetByte(results.GetOrdinal("WeightAlign"), (byte)defaults.WeightAlign);
                        results.SetValue(results.GetOrdinal("Instructions"), defaults.Instructions);
                        results.SetBoolean(results.GetOrdinal("InstLgFont"), defaults.InstLgFont);
                        results.SetByte(results.GetOrdinal("InstAlign"), (byte)defaults.InstAlign);
                        results.SetBoolean(results.GetOrdinal("AutoCalculateDV"), defaults.AutoCalculateDV);
                        // Each column is located by name through GetOrdinal, so the order of these
                        // calls does not need to match the table's column order.
                        results.SetValue(results.GetOrdinal("Servings"), defaults.Servings);
                        results.SetValue(results.GetOrdinal("ServSize"), defaults.ServSize);
                        results.SetValue(results.GetOrdinal("Calories"), defaults.Calories);
                        results.SetValue(results.GetOrdinal("TotalFat"), defaults.TotalFat);
                        results.SetValue(results.GetOrdinal("TotalFatDV"), defaults.TotalFatDV);
                        results.SetValue(results.GetOrdinal("SatFat"), defaults.SatFat);
                        results.SetValue(results.GetOrdinal("SatFatDV"), defaults.SatFatDV);
                        results.SetValue(results.GetOrdinal("TransFat"), defaults.TransFat);
                        results.SetValue(results.GetOrdinal("Cholesterol"), defaults.Cholesterol);
                        results.SetValue(results.GetOrdinal("CholesDV"), defaults.CholesDV);
                        results.SetValue(results.GetOrdinal("Sodium"), defaults.Sodium);
                        results.SetValue(results.GetOrdinal("SodiumDV"), defaults.SodiumDV);
                        results.SetValue(results.GetOrdinal("TotalCarb"), defaults.TotalCarb);
                        results.SetValue(results.GetOrdinal("TotalCarbDV"), defaults.TotalCarbDV);
                        results.SetValue(results.GetOrdinal("Fiber"), defaults.Fiber);
                        results.SetValue(results.GetOrdinal("FiberDV"), defaults.FiberDV);
                        results.SetValue(results.GetOrdinal("Sugars"), defaults.Sugars);
                        results.SetValue(results.GetOrdinal("AddSugars"), defaults.AddSugars);
                        results.SetValue(results.GetOrdinal("AddSugarsDV"), defaults.AddSugarsDV);
                        results.SetValue(results.GetOrdinal("Protein"), defaults.Protein);
                        results.SetValue(results.GetOrdinal("VitD"), defaults.VitD);
                        results.SetValue(results.GetOrdinal("VitDDV"), defaults.VitDDV);
                        results.SetValue(results.GetOrdinal("Calcium"), defaults.Calcium);
                        results.SetValue(results.GetOrdinal("CalciumDV"), defaults.CalciumDV);
                        results.SetValue(results.GetOrdinal("Iron"), defaults.Iron);
                        results.SetValue(results.GetOrdinal("IronDV"), defaults.IronDV);
                        results.SetValue(results.GetOrdinal("Potassium"), defaults.Potassium);
                        results.SetValue(results.GetOrdinal("PotassiumDV"), defaults.PotassiumDV);

                        // Update writes the pending column changes back to the table; without it
                        // the values set above are discarded when the result set is closed.
                        results.Update();
                    }
                    else
                    {
                        //insert a new row
                        List<LabelDefaults> insertDefaults = new List<LabelDefaults>();
                        // InsertRows takes a list of rows plus the table name, so the single item
                        // is wrapped in a one-element list.
                        insertDefaults.Add(defaults);
                        InsertRows("LabelDefaults", insertDefaults);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged at Trace level prefixed with the configuration's current
                // version number, then rethrown with its original stack so the caller still sees
                // the failure.
                logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                // Closing here releases the cursor on every path, including after an exception;
                // results stays null if the command failed before executing.
                if (results != null)
                    results.Close();
            }

            // The result is built from the class field numRowsInserted rather than from anything
            // counted here; the update path does not change that field in this method.
            return numRowsInserted + 1;
        }

        /// <summary>
        /// Update or Insert all LabelDefaults rows
        /// </summary>
        /// <param name="defaults">Label type defaults</param>
        public void SaveAllLabelDefaults(List<LabelDefaults> defaults)
        {
            // Items are saved one by one, so a null list throws here, an empty list does nothing,
            // and an exception on one item stops the loop with earlier items already written.
            foreach (LabelDefaults item in defaults)
            {
                // Every call bumps and saves the configuration number, so saving three items
                // raises ConfigNum by three.
                this.SaveLabelDefaults(item);
            }
        }

        /// <summary>
        /// Update local items
        /// </summary>
        /// <param name="localItems">updated ttlocalitems</param>
        /// <returns>Count of rows updated</returns>
        public int SaveLocalItems(List<LocalItem> localItems)
        {
            SqlCeResultSet results = null;

            // The cached row count, not a fresh query, decides the path, so it must reflect the
            // table's real size; GetTableRowCounts at the end keeps it current for the next call.
            int totalCount = TableRowCounts["LocalItems"];
            if (totalCount == 0)
            {
                // With no existing rows there is nothing to overwrite, so the whole list goes
                // straight to InsertRows; this path runs outside the try, so an error here is not
                // logged by this method.
                InsertRows("LocalItems", localItems);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("LocalItems", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_LocalItems";
                        // No range is set, so the cursor covers the whole table in primary-key
                        // index order.
                        results = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                        // These two branches cover every case; Count() on a null list throws at
                        // this point.
                        if (totalCount >= localItems.Count())
                        {
                            //modify the existing rows
                            foreach (var item in localItems)
                            {
                                // Items are matched to rows by position in index order, not by
                                // key: the first item overwrites the first row, the second the
                                // second, and so on.
                                if (results.Read())
                                {
                                    //update the read row
                                    results.SetString(results.GetOrdinal("Name"), item.Name ?? DBNull.Value.ToString());
                                    // Enum values are cast to byte for tinyint columns, so they
                                    // must fit in 0 to 255.
                                    results.SetByte(results.GetOrdinal("InputType"), (byte)item.InputType);
                                    results.SetString(results.GetOrdinal("Program"), item.Program ?? DBNull.Value.ToString());
                                    results.SetByte(results.GetOrdinal("ProgMemberType"), (byte)item.ProgMemberType);
                                    results.SetString(results.GetOrdinal("Zone"), item.Zone ?? DBNull.Value.ToString());
                                    // Cook temperatures are written as single-precision floats.
                                    results.SetFloat(results.GetOrdinal("MinCookTemp"), item.MinCookTemp);
                                    results.SetFloat(results.GetOrdinal("MaxCookTemp"), item.MaxCookTemp);
                                    // Each overwritten row is committed before the next Read moves
                                    // the cursor.
                                    results.Update();
                                }
                            }

                            //delete any left over rows
                            while (results.Read())
                            {
                                // Rows beyond the list length are removed so the table ends up
                                // holding exactly the list: with 5 rows and 3 items, rows 1 to 3
                                // are overwritten and rows 4 and 5 deleted; with an empty list
                                // every row is deleted.
                                results.Delete();
                            }
                        }
                        else if (totalCount < localItems.Count())
                        {
                            //modify the existing rows and then insert the remainder
                            var _localItems = localItems.ToList();
                            // A copy of the list is consumed from the front, one item per existing
                            // row: with 2 rows and 5 items, both rows are overwritten with items 1
                            // and 2, and items 3 to 5 remain for InsertRows.
                            while (results.Read())
                            {
                                //update the read row
                                results.SetString(results.GetOrdinal("Name"), _localItems[0].Name ?? DBNull.Value.ToString());
                                // Same byte cast and null handling as in the branch above, applied
                                // to the front item of the copy.
                                results.SetByte(results.GetOrdinal("InputType"), (byte)_localItems[0].InputType);
                                results.SetString(results.GetOrdinal("Program"), _localItems[0].Program ?? DBNull.Value.ToString());
                                results.SetByte(results.GetOrdinal("ProgMemberType"), (byte)_localItems[0].ProgMemberType);
                                results.SetString(results.GetOrdinal("Zone"), _localItems[0].Zone ?? DBNull.Value.ToString());
                                results.SetFloat(results.GetOrdinal("MinCookTemp"), _localItems[0].MinCookTemp);
                                results.SetFloat(results.GetOrdinal("MaxCookTemp"), _localItems[0].MaxCookTemp);
                                // The row is committed before the front item is removed and the
                                // cursor advances.
                                results.Update();

                                //remove the item from the list that we've already updated
                                _localItems.RemoveAt(0);
                            }
                            //insert remaining items
                            InsertRows("LocalItems", _localItems);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged with the configuration's version number, then rethrown unchanged.
                    logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    // Closes the cursor on both success and failure.
                    if (results != null)
                        results.Close();
                }
            }

            // Refreshes TableRowCounts after the rows were inserted, deleted or overwritten, so
            // the next save picks the right branch.
            GetTableRowCounts();
            // Returns the class field numRowsInserted plus one, not a count of rows processed
            // here.
            return numRowsInserted + 1;
        }

        /// <summary>
        /// Update OneItemGroups
        /// </summary>
        /// <param name="oneItemGroups">updated one item groups</param>
        /// <returns>Count of rows updated</returns>
        public int SaveOneItemGroups(List<OneItemGroup> oneItemGroups, bool setConfigDirty = true)
        {
            // Callers can pass false to write the groups without bumping the configuration number
            // or marking it dirty.
            if (setConfigDirty)
            {
                Repository.Instance.Configuration.ConfigNum++;
                // ConfigDirty is set together with the number bump and saved in the same
                // SaveConfiguration call.
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }

            SqlCeResultSet results = null;

            // As in SaveLocalItems, the cached count chooses between plain insert,
            // overwrite-and-delete and overwrite-and-insert.
            int totalCount = TableRowCounts["OneItemGroups"];
            if (totalCount == 0)
            {
                // An empty table takes the whole list through InsertRows without the try/catch
                // below.
                InsertRows("OneItemGroups", oneItemGroups);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("OneItemGroups", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_OneItemGroups";
                        // The whole table is read in PK_OneItemGroups order, with no key range.
                        results = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                        // When the list is no longer than the table, every item overwrites a row
                        // and the surplus rows are deleted; Count() on a null list throws here.
                        if (totalCount >= oneItemGroups.Count())
                        {
                            //modify the existing rows
                            foreach (var item in oneItemGroups)
                            {
                                // Pairing is positional: item n overwrites the n-th row in index
                                // order, whatever that row's previous key was.
                                if (results.Read())
                                {
                                    //update the read row
                                    results.SetInt16(results.GetOrdinal("SmallID"), item.SmallID);
                                    // All four columns are written as 16-bit integers.
                                    results.SetInt16(results.GetOrdinal("ProgramID"), item.ProgramID);
                                    results.SetInt16(results.GetOrdinal("ItemID"), item.ItemID);
                                    results.SetInt16(results.GetOrdinal("TempZoneID"), item.TempZoneID);
                                    // Commits the row before the next Read.
                                    results.Update();
                                }
                            }

                            //delete any left over rows
                            while (results.Read())
                            {
                                // With 4 rows and 1 group, row 1 is overwritten and rows 2 to 4
                                // are deleted.
                                results.Delete();
                            }
                        }
                        else if (totalCount < oneItemGroups.Count())
                        {
                            //modify the existing rows and then insert the remainder
                            var _oneItemGroups = oneItemGroups.ToList();
                            // The copy is consumed one item per existing row: with 3 rows and 4
                            // groups, three rows are overwritten and the fourth group is inserted.
                            while (results.Read())
                            {
                                //update the read row
                                results.SetInt16(results.GetOrdinal("SmallID"), _oneItemGroups[0].SmallID);
                                // Always reads the front item, which is removed after Update so
                                // the next row gets the next item.
                                results.SetInt16(results.GetOrdinal("ProgramID"), _oneItemGroups[0].ProgramID);
                                results.SetInt16(results.GetOrdinal("ItemID"), _oneItemGroups[0].ItemID);
                                results.SetInt16(results.GetOrdinal("TempZoneID"), _oneItemGroups[0].TempZoneID);
                                // Commits before the front item is removed.
                                results.Update();

                                //remove the item from the list that we've already updated
                                _oneItemGroups.RemoveAt(0);
                            }
                            //insert remaining items
                            InsertRows("OneItemGroups", _oneItemGroups);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged with the configuration version, then rethrown.
                    logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    // Closes the cursor on every path.
                    if (results != null)
                        results.Close();
                }
            }

            // Refreshes the cached counts used by the next save.
            GetTableRowCounts();
            // Returns the class field numRowsInserted plus one.
            return numRowsInserted + 1;
        }

        /// <summary>
        /// Update or Insert PeriodicReport rows
        /// </summary>
        /// <param name="reports">periodic reports</param>
        /// <returns>Count of rows updated/inserted</returns>
        public int SavePeriodicReports(List<DBReadyPeriodicReport> reports)
        {
            // Unlike SaveOneItemGroups, this bumps and saves ConfigNum without setting
            // ConfigDirty.
            Repository.Instance.Configuration.ConfigNum++;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet results = null;

            // The cached PeriodicReports count selects the path, as in the other list savers.
            int totalCount = TableRowCounts["PeriodicReports"];
            if (totalCount == 0)
            {
                // No rows exist yet, so every report is inserted; this path is outside the
                // try/catch.
                InsertRows("PeriodicReports", reports);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("PeriodicReports", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_PeriodicReports";
                        // Covers the whole table in PK_PeriodicReports order.
                        results = cmd.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                        // These two branches cover every count; Count() on a null list throws
                        // here.
                        if (totalCount >= reports.Count())
                        {
                            //modify the existing rows
                            foreach (var item in reports)
                            {
                                // Reports overwrite rows positionally in index order, not by any
                                // report key.
                                if (results.Read())
                                {
                                    results.SetBoolean(results.GetOrdinal("Enabled"), item.Enabled);
                                    // A non-empty template array is written whole from offset 0; a
                                    // null or empty array writes zero bytes with a null buffer.
                                    if (item.TargetTemplates != null && item.TargetTemplates.Length > 0)
                                        results.SetBytes(results.GetOrdinal("TargetTemplates"), 0, item.TargetTemplates, 0, item.TargetTemplates.Length);
                                    else
                                        results.SetBytes(results.GetOrdinal("TargetTemplates"), 0, null, 0, 0);
                                    // Schedule parts are byte columns, so hours, minutes, week
                                    // index, weekday and day type must each fit 0 to 255.
                                    results.SetByte(results.GetOrdinal("ReportInterval"), item.ReportInterval);
                                    results.SetBoolean(results.GetOrdinal("CurrentData"), item.CurrentData);
                                    results.SetByte(results.GetOrdinal("ReportHour"), item.ReportHour);
                                    results.SetByte(results.GetOrdinal("ReportMin"), item.ReportMin);
                                    // Times are kept as an hour, a minute and an AM flag, so the
                                    // stored hour is paired with AMReport, DailyStartAM or
                                    // DailyEndAM.
                                    results.SetBoolean(results.GetOrdinal("AMReport"), item.AMReport);
                                    results.SetByte(results.GetOrdinal("DailyStartHour"), item.DailyStartHour);
                                    results.SetByte(results.GetOrdinal("DailyStartMin"), item.DailyStartMin);
                                    results.SetBoolean(results.GetOrdinal("DailyStartAM"), item.DailyStartAM);
                                    results.SetByte(results.GetOrdinal("DailyEndHour"), item.DailyEndHour);
                                    results.SetByte(results.GetOrdinal("DailyEndMin"), item.DailyEndMin);
                                    results.SetBoolean(results.GetOrdinal("DailyEndAM"), item.DailyEndAM);
                                    results.SetByte(results.GetOrdinal("WeekIndex"), item.WeekIndex);
                                    results.SetByte(results.GetOrdinal("Weekday"), item.Weekday);
                                    results.SetByte(results.GetOrdinal("DayType"), item.DayType);
                                    results.SetBoolean(results.GetOrdinal("IncludeSupervisorData"), item.IncludeSupervisorData);
                                    results.SetBoolean(results.GetOrdinal("IncludeEmptyReport"), item.IncludeEmptyReport);
                                    results.SetBoolean(results.GetOrdinal("ReminderEnabled"), item.ReminderEnabled);
                                    // ReminderInterval is a 16-bit integer, the only Int16 column
                                    // in this row.
                                    results.SetInt16(results.GetOrdinal("ReminderInterval"), item.ReminderInterval);
                                    results.SetBoolean(results.GetOrdinal("EmailReport"), item.EmailReport);
                                    // Null text is replaced by the text form of DBNull.Value so
                                    // SetString never receives null.
                                    results.SetString(results.GetOrdinal("EmailToAddress"), item.EmailToAddress ?? DBNull.Value.ToString());
                                    results.SetBoolean(results.GetOrdinal("SaveReport"), item.SaveReport);
                                    results.SetString(results.GetOrdinal("LocalSavePath"), item.LocalSavePath ?? DBNull.Value.ToString());
                                    results.SetString(results.GetOrdinal("CloudSavePath"), item.CloudSavePath ?? DBNull.Value.ToString());
                                    results.SetBoolean(results.GetOrdinal("SaveToCloud"), item.SaveToCloud);
                                    // An icon is written only when its array is non-empty;
                                    // otherwise the column is set to SqlBinary.Null.
                                    if (item.IconBytes3 != null && item.IconBytes3.Length > 0)
                                    {
                                        // The column is first set to SqlBinary.Null, so SetBytes
                                        // writes into a null value rather than into the stored
                                        // icon.
                                        results.SetValue(results.GetOrdinal("IconBytes3"), SqlBinary.Null);
                                        // Writes the whole array starting at byte 0 of the column.
                                        results.SetBytes(results.GetOrdinal("IconBytes3"), 0, item.IconBytes3, 0, item.IconBytes3.Length);
                                    }
                                    else
                                        results.SetValue(results.GetOrdinal("IconBytes3"), SqlBinary.Null);
                                    if (item.IconBytes4 != null && item.IconBytes4.Length > 0)
                                    {
                                        results.SetValue(results.GetOrdinal("IconBytes4"), SqlBinary.Null);
                                        results.SetBytes(results.GetOrdinal("IconBytes4"), 0, item.IconBytes4, 0, item.IconBytes4.Length);
                                    }
                                    else
                                        results.SetValue(results.GetOrdinal("IconBytes4"), SqlBinary.Null);
                                    // LastReportDate is written as is, with no conversion.
                                    results.SetDateTime(results.GetOrdinal("LastReportDate"), item.LastReportDate);
                                    // Commits all the columns above for this row before the cursor
                                    // moves.
                                    results.Update();
                                }
                            }

                            //delete any left over rows
                            while (results.Read())
                            {
                                // Rows past the last report are deleted: 3 rows and 2 reports
                                // leave 2 rows; an empty list deletes all rows.
                                results.Delete();
                            }
                        }
                        else if (totalCount < reports.Count())
                        {
                            //modify the existing rows and then insert the remainder
                            var _reports = reports.ToList();
                            // The copy is consumed from the front, one report per existing row;
                            // with 1 row and 3 reports, one row is overwritten and two reports are
                            // inserted.
                            while (results.Read())
                            {
                                //update the read row
                                results.SetBoolean(results.GetOrdinal("Enabled"), _reports[0].Enabled);
                                // Same template rule as above: full array from offset 0, or zero
                                // bytes when null or empty.
                                if (_reports[0].TargetTemplates != null && _reports[0].TargetTemplates.Length > 0)
                                    results.SetBytes(results.GetOrdinal("TargetTemplates"), 0, _reports[0].TargetTemplates, 0, _reports[0].TargetTemplates.Length);
                                else
                                    results.SetBytes(results.GetOrdinal("TargetTemplates"), 0, null, 0, 0);
                                results.SetByte(results.GetOrdinal("ReportInterval"), _reports[0].ReportInterval);
                                results.SetBoolean(results.GetOrdinal("CurrentData"), _reports[0].CurrentData);
                                results.SetByte(results.GetOrdinal("ReportHour"), _reports[0].ReportHour);
                                results.SetByte(results.GetOrdinal("ReportMin"), _reports[0].ReportMin);
                                results.SetBoolean(results.GetOrdinal("AMReport"), _reports[0].AMReport);
                                results.SetByte(results.GetOrdinal("DailyStartHour"), _reports[0].DailyStartHour);
                                results.SetByte(results.GetOrdinal("DailyStartMin"), _reports[0].DailyStartMin);
                                results.SetBoolean(results.GetOrdinal("DailyStartAM"), _reports[0].DailyStartAM);
                                results.SetByte(results.GetOrdinal("DailyEndHour"), _reports[0].DailyEndHour);
                                results.SetByte(results.GetOrdinal("DailyEndMin"), _reports[0].DailyEndMin);
                                results.SetBoolean(results.GetOrdinal("DailyEndAM"), _reports[0].DailyEndAM);
                                results.SetByte(results.GetOrdinal("WeekIndex"), _reports[0].WeekIndex);
                                results.SetByte(results.GetOrdinal("Weekday"), _reports[0].Weekday);
                                results.SetByte(results.GetOrdinal("DayType"), _reports[0].DayType);
                                results.SetBoolean(results.GetOrdinal("IncludeSupervisorData"), _reports[0].IncludeSupervisorData);
                                results.SetBoolean(results.GetOrdinal("IncludeEmptyReport"), _reports[0].IncludeEmptyReport);
                                results.SetBoolean(results.GetOrdinal("ReminderEnabled"), _reports[0].ReminderEnabled);
                                results.SetInt16(results.GetOrdinal("ReminderInterval"), _reports[0].ReminderInterval);
                                results.SetBoolean(results.GetOrdinal("EmailReport"), _reports[0].EmailReport);
                                // Null strings are replaced the same way as in the other branch.
                                results.SetString(results.GetOrdinal("EmailToAddress"), _reports[0].EmailToAddress ?? DBNull.Value.ToString());
                                results.SetBoolean(results.GetOrdinal("SaveReport"), _reports[0].SaveReport);
                                results.SetString(results.GetOrdinal("LocalSavePath"), _reports[0].LocalSavePath ?? DBNull.Value.ToString());
                                results.SetString(results.GetOrdinal("CloudSavePath"), _reports[0].CloudSavePath ?? DBNull.Value.ToString());
                                results.SetBoolean(results.GetOrdinal("SaveToCloud"), _reports[0].SaveToCloud);
                                // Same icon handling: set to SqlBinary.Null, then write the bytes
                                // only when the array is non-empty.
                                if (_reports[0].IconBytes3 != null && _reports[0].IconBytes3.Length > 0)
                                {
                                    // Sets the column to null before the byte write, as in the
                                    // first branch.
                                    results.SetValue(results.GetOrdinal("IconBytes3"), SqlBinary.Null);
                                    results.SetBytes(results.GetOrdinal("IconBytes3"), 0, _reports[0].IconBytes3, 0, _reports[0].IconBytes3.Length);
                                }
                                else
                                    results.SetValue(results.GetOrdinal("IconBytes3"), SqlBinary.Null);
                                if (_reports[0].IconBytes4 != null && _reports[0].IconBytes4.Length > 0)
                                {
                                    results.SetValue(results.GetOrdinal("IconBytes4"), SqlBinary.Null);
                                    results.SetBytes(results.GetOrdinal("IconBytes4"), 0, _reports[0].IconBytes4, 0, _reports[0].IconBytes4.Length);
                                }
                                else
                                    results.SetValue(results.GetOrdinal("IconBytes4"), SqlBinary.Null);
                                // Last column for this row; the front report is removed after
                                // Update.
                                results.SetDateTime(results.GetOrdinal("LastReportDate"), _reports[0].LastReportDate);
                                // Commits the row, then the front report is removed so the next
                                // row gets the next report.
                                results.Update();

                                //remove the item from the list that we've already updated
                                _reports.RemoveAt(0);
                            }
                            //insert remaining items
                            InsertRows("PeriodicReports", _reports);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged with the configuration version number, then rethrown.
                    logger.Trace(Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    // Closes the cursor whether or not the writes succeeded.
                    if (results != null)
                        results.Close();
                }
            }

            // Refreshes TableRowCounts so the next call's branch matches the table's new size.
            GetTableRowCounts();
            // Returns the class field numRowsInserted plus one.
            return numRowsInserted + 1;
        }
        #endregion
    }
}
