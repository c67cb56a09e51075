/*
 * Writes a whole list of food items into the Items table of a SQL Server Compact database by
 * overwriting, extending or trimming the table so its rows follow the list. SaveItems first raises
 * and saves the shared configuration number. It then picks a path from the cached row count: an
 * empty table gets a bulk InsertRows, and a non-empty one is walked through an updatable
 * TableDirect result set on PK_Items, with each existing row overwritten by the next item in list
 * order. Rows left over are deleted, and items left over are inserted once the existing rows are
 * used up. Missing SmallIDs come from one SmallIDMonitor shared by every path, and TableRowCounts
 * is refreshed at the end so the next call starts from the new table size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        //ItemService Methods
        public int SaveItems(List<DBReadyFoodItem> items)
        {
            // The configuration number is raised and passed to SaveConfiguration before any item
            // row is touched, so the change has already been handed off even if the item write
            // below throws; for example a ConfigNum of 41 becomes 42 on every call, including one
            // that fails.
            Repository.Instance.Configuration.ConfigNum += 1;
            // Both the new number and the dirty flag are set before SaveConfiguration runs, so
            // that single save carries them together.
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);

            // Declared outside the try so the finally block can close it; it stays null on the
            // empty-table path, where no result set is opened.
            SqlCeResultSet results = null;
            // The count comes from the cached TableRowCounts, not a live query, so it is only as
            // current as the last GetTableRowCounts call, such as the one at the end of this
            // method.
            int rowCount = TableRowCounts["Items"];
            // One monitor serves every branch, so SmallIDs from GetNextID in the update loops and
            // from AssignSmallIDs for inserts come from the same source during this call.
            SmallIDMonitor smMonitor = new SmallIDMonitor("Items", globalConn);
            // An empty table needs no matching, so the whole list goes to InsertRows after
            // AssignSmallIDs fills in IDs; this path runs outside the try, so its failures are not
            // logged by the catch below.
            if (rowCount == 0)
            {
                //Database is empty - just add records
                InsertRows("Items", smMonitor.AssignSmallIDs(items));
            }
            else
            {
                // The try covers only the update paths, so the finally can close the result set
                // whether the rows are written or an exception is raised.
                try
                {
                    //Update as much of result set as we can
                    using (SqlCeCommand cmd = new SqlCeCommand("Items", globalConn))
                    {
                        // TableDirect opens the Items table by name without a SQL query, and the
                        // index name set next fixes the order in which rows are read.
                        cmd.CommandType = CommandType.TableDirect;
                        // Rows are visited in PK_Items order and items are paired with them by
                        // position, not by key: the first row read gets the first item, the second
                        // row the second item, and so on, so a row's old contents, SmallID
                        // included, are replaced outright.
                        cmd.IndexName = "PK_Items";

                        // Updatable is required for the Set calls, Update and Delete used below;
                        // the result set stays open until the finally block closes it.
                        results = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                        // With at least as many rows as items, every item overwrites a row and the
                        // rest are removed; for example 5 rows and 3 items leave rows 1 to 3
                        // rewritten and rows 4 and 5 deleted.
                        if (rowCount >= items.Count())
                        {
                            //DB is bigger or equal to item list - just update stuff
                            foreach (DBReadyFoodItem item in items)
                            {
                                // If the table holds fewer rows than the cached count, Read
                                // returns false and that item is not written. The SmallID set next
                                // keeps a nonzero item.SmallID and takes smMonitor.GetNextID()
                                // only when it is 0.
                                if (results.Read())
                                {
                                    //Column pointers - these magically point to the correct column, even if column order changes
                                    results.SetInt16(results.GetOrdinal("SmallID"), item.SmallID != 0 ? item.SmallID : smMonitor.GetNextID());
                                    // Only Name passes through EnforceLength; the other text
                                    // fields are written as the item holds them.
                                    results.SetValue(results.GetOrdinal("Name"), EnforceLength(item.Name));
                                    results.SetInt16(results.GetOrdinal("CategoryID"), item.CategoryID);
                                    // A null or empty zone array takes the second branch, which
                                    // passes no buffer and a length of zero, so
                                    // AssignedZones.Length is only read when the array exists.
                                    if (item.AssignedZones != null && item.AssignedZones.Length > 0)
                                        results.SetBytes(results.GetOrdinal("AssignedZones"), 0, item.AssignedZones, 0, item.AssignedZones.Length);
                                    else
                                        results.SetBytes(results.GetOrdinal("AssignedZones"), 0, null, 0, 0);
                                    // SetByte, SetInt16 and SetBoolean take the item's value as
                                    // that exact type, while SetValue hands the provider an object
                                    // that must be convertible to the column's type.
                                    results.SetByte(results.GetOrdinal("InputType"), item.InputType);
                                    results.SetBoolean(results.GetOrdinal("IsLocal"), item.IsLocal);
                                    results.SetValue(results.GetOrdinal("LabelHeader"), item.LabelHeader);
                                    results.SetValue(results.GetOrdinal("ImageUrl"), item.ImageUrl);
                                    results.SetByte(results.GetOrdinal("LabelType"), item.LabelType);
                                    results.SetByte(results.GetOrdinal("LifeMos"), item.LifeMos);
                                    results.SetByte(results.GetOrdinal("LifeDays"), item.LifeDays);
                                    results.SetByte(results.GetOrdinal("LifeHours"), item.LifeHours);
                                    results.SetBoolean(results.GetOrdinal("EndOfDay"), item.EndOfDay);
                                    results.SetBoolean(results.GetOrdinal("EndOfShift"), item.EndOfShift);
                                    results.SetBoolean(results.GetOrdinal("AlertOnExp"), item.AlertOnExp);
                                    results.SetBoolean(results.GetOrdinal("AlertBeforeExp"), item.AlertBeforeExp);
                                    results.SetByte(results.GetOrdinal("AlertDays"), item.AlertDays);
                                    results.SetByte(results.GetOrdinal("AlertHours"), item.AlertHours);
                                    results.SetByte(results.GetOrdinal("AlertMins"), item.AlertMins);
                                    // Each nutrition amount is copied next to its DV column where
                                    // one exists, both exactly as stored on the item; nothing is
                                    // computed here, even though the AutoCalculateDV flag is saved
                                    // further down.
                                    results.SetValue(results.GetOrdinal("Price"), item.Price);
                                    results.SetValue(results.GetOrdinal("SKU"), item.SKU);
                                    results.SetValue(results.GetOrdinal("Servings"), item.Servings);
                                    results.SetValue(results.GetOrdinal("ServSize"), item.ServSize);
                                    results.SetValue(results.GetOrdinal("Calories"), item.Calories);
                                    results.SetValue(results.GetOrdinal("TotalFat"), item.TotalFat);
                                    results.SetValue(results.GetOrdinal("TotalFatDV"), item.TotalFatDV);
                                    results.SetValue(results.GetOrdinal("SatFat"), item.SatFat);
                                    results.SetValue(results.GetOrdinal("SatFatDV"), item.SatFatDV);
                                    results.SetValue(results.GetOrdinal("TransFat"), item.TransFat);
                                    results.SetValue(results.GetOrdinal("Cholesterol"), item.Cholesterol);
                                    results.SetValue(results.GetOrdinal("CholesDV"), item.CholesDV);
                                    results.SetValue(results.GetOrdinal("Sodium"), item.Sodium);
                                    results.SetValue(results.GetOrdinal("SodiumDV"), item.SodiumDV);
                                    results.SetValue(results.GetOrdinal("TotalCarb"), item.TotalCarb);
                                    results.SetValue(results.GetOrdinal("TotalCarbDV"), item.TotalCarbDV);
                                    results.SetValue(results.GetOrdinal("Fiber"), item.Fiber);
                                    results.SetValue(results.GetOrdinal("FiberDV"), item.FiberDV);
                                    results.SetValue(results.GetOrdinal("Sugars"), item.Sugars);
                                    results.SetValue(results.GetOrdinal("AddSugars"), item.AddSugars);
                                    results.SetValue(results.GetOrdinal("AddSugarsDV"), item.AddSugarsDV);
                                    results.SetValue(results.GetOrdinal("Protein"), item.Protein);
                                    results.SetValue(results.GetOrdinal("VitD"), item.VitD);
                                    results.SetValue(results.GetOrdinal("VitDDV"), item.VitDDV);
                                    results.SetValue(results.GetOrdinal("Calcium"), item.Calcium);
                                    results.SetValue(results.GetOrdinal("CalciumDV"), item.CalciumDV);
                                    results.SetValue(results.GetOrdinal("Iron"), item.Iron);
                                    results.SetValue(results.GetOrdinal("IronDV"), item.IronDV);
                                    results.SetValue(results.GetOrdinal("Potassium"), item.Potassium);
                                    results.SetValue(results.GetOrdinal("PotassiumDV"), item.PotassiumDV);
                                    // Text blocks such as Ingredients, Warning, Weight,
                                    // Instructions and Footnote are each followed by their own
                                    // layout columns for font size, bold and alignment, which are
                                    // copied right after them.
                                    results.SetValue(results.GetOrdinal("Ingredients"), item.Ingredients);
                                    results.SetBoolean(results.GetOrdinal("IngLgFont"), item.IngLgFont);
                                    results.SetByte(results.GetOrdinal("IngAlign"), item.IngAlign);
                                    results.SetValue(results.GetOrdinal("Warning"), item.Warning);
                                    results.SetBoolean(results.GetOrdinal("WarningBold"), item.WarningBold);
                                    results.SetByte(results.GetOrdinal("WarningAlign"), item.WarningAlign);
                                    results.SetValue(results.GetOrdinal("Weight"), item.Weight);
                                    results.SetBoolean(results.GetOrdinal("WeightBold"), item.WeightBold);
                                    results.SetByte(results.GetOrdinal("WeightAlign"), item.WeightAlign);
                                    results.SetValue(results.GetOrdinal("Instructions"), item.Instructions);
                                    results.SetBoolean(results.GetOrdinal("InstLgFont"), item.InstLgFont);
                                    results.SetByte(results.GetOrdinal("InstAlign"), item.InstAlign);
                                    results.SetValue(results.GetOrdinal("Footnote"), item.Footnote);
                                    results.SetByte(results.GetOrdinal("FootnoteAlign"), item.FootnoteAlign);
                                    results.SetBoolean(results.GetOrdinal("AutoCalculateDV"), item.AutoCalculateDV);
                                    results.SetBoolean(results.GetOrdinal("InclPreppedBy"), item.InclPreppedBy);
                                    results.SetBoolean(results.GetOrdinal("HighlightUseBy"), item.HighlightUseBy);
                                    results.SetByte(results.GetOrdinal("UseByFocus"), item.UseByFocus);
                                    results.SetValue(results.GetOrdinal("PrepByTag"), item.PrepByTag);
                                    results.SetBoolean(results.GetOrdinal("PrepByLgFont"), item.PrepByLgFont);
                                    results.SetValue(results.GetOrdinal("UseByTag"), item.UseByTag);
                                    results.SetBoolean(results.GetOrdinal("EnjoyThru"), item.EnjoyThru);
                                    results.SetBoolean(results.GetOrdinal("IsLandscape"), item.IsLandscape);
                                    results.SetBoolean(results.GetOrdinal("IsSplit"), item.IsSplit);
                                    results.SetByte(results.GetOrdinal("NutriFormat"), item.NutriFormat);
                                    results.SetBoolean(results.GetOrdinal("InclLocAddress"), item.InclLocAddress);
                                    results.SetByte(results.GetOrdinal("TargetPaper"), item.TargetPaper);
                                    // Update writes the values set on the current row back to the
                                    // table; without it the Set calls for this row would not be
                                    // stored before Read moves on.
                                    results.Update();
                                }
                            }

                            //Delete rows if any left over
                            while (results.Read())
                                results.Delete();
                        }
                        else if (rowCount < items.Count())
                        {
                            //DB is smaller than item list - just add more stuff
                            List<DBReadyFoodItem> itemCopy = items.ToList();
                            // itemCopy is a separate list, so removing from it leaves the caller's
                            // list unchanged. Each row read in PK_Items order takes the item at
                            // the front of the copy, which RemoveAt(0) then drops; for example 2
                            // rows and 5 items rewrite the rows with items 1 and 2 and leave items
                            // 3 to 5 for InsertRows.
                            while (results.Read())
                            {
                                //Column pointers - these magically point to the correct column, even if column order changes

                                results.SetInt16(results.GetOrdinal("SmallID"), itemCopy.First().SmallID != 0 ? itemCopy.First().SmallID : smMonitor.GetNextID());
                                // As in the other branch, only Name is trimmed by EnforceLength,
                                // and a zero SmallID on the front item is replaced by the
                                // monitor's next ID.
                                results.SetValue(results.GetOrdinal("Name"), EnforceLength(itemCopy.First().Name));
                                results.SetInt16(results.GetOrdinal("CategoryID"), itemCopy.First().CategoryID);
                                // Same null-or-empty zone check as the other branch; each First()
                                // call here returns the same front item until RemoveAt runs at the
                                // end of the row.
                                if (itemCopy.First().AssignedZones != null && itemCopy.First().AssignedZones.Length > 0)
                                    results.SetBytes(results.GetOrdinal("AssignedZones"), 0, itemCopy.First().AssignedZones, 0, itemCopy.First().AssignedZones.Length);
                                else
                                    results.SetBytes(results.GetOrdinal("AssignedZones"), 0, null, 0, 0);
                                results.SetByte(results.GetOrdinal("InputType"), itemCopy.First().InputType);
                                results.SetBoolean(results.GetOrdinal("IsLocal"), itemCopy.First().IsLocal);
                                results.SetValue(results.GetOrdinal("LabelHeader"), itemCopy.First().LabelHeader);
                                results.SetValue(results.GetOrdinal("ImageUrl"), itemCopy.First().ImageUrl);
                                results.SetByte(results.GetOrdinal("LabelType"), itemCopy.First().LabelType);
                                results.SetByte(results.GetOrdinal("LifeMos"), itemCopy.First().LifeMos);
                                results.SetByte(results.GetOrdinal("LifeDays"), itemCopy.First().LifeDays);
                                results.SetByte(results.GetOrdinal("LifeHours"), itemCopy.First().LifeHours);
                                results.SetBoolean(results.GetOrdinal("EndOfDay"), itemCopy.First().EndOfDay);
                                results.SetBoolean(results.GetOrdinal("EndOfShift"), itemCopy.First().EndOfShift);
                                results.SetBoolean(results.GetOrdinal("AlertOnExp"), itemCopy.First().AlertOnExp);
                                results.SetBoolean(results.GetOrdinal("AlertBeforeExp"), itemCopy.First().AlertBeforeExp);
                                results.SetByte(results.GetOrdinal("AlertDays"), itemCopy.First().AlertDays);
                                results.SetByte(results.GetOrdinal("AlertHours"), itemCopy.First().AlertHours);
                                results.SetByte(results.GetOrdinal("AlertMins"), itemCopy.First().AlertMins);
                                // Price, SKU and the nutrition values go through SetValue here
                                // too, in the same column order as the other branch.
                                results.SetValue(results.GetOrdinal("Price"), itemCopy.First().Price);
                                results.SetValue(results.GetOrdinal("SKU"), itemCopy.First().SKU);
                                results.SetValue(results.GetOrdinal("Servings"), itemCopy.First().Servings);
                                results.SetValue(results.GetOrdinal("ServSize"), itemCopy.First().ServSize);
                                results.SetValue(results.GetOrdinal("Calories"), itemCopy.First().Calories);
                                results.SetValue(results.GetOrdinal("TotalFat"), itemCopy.First().TotalFat);
                                results.SetValue(results.GetOrdinal("TotalFatDV"), itemCopy.First().TotalFatDV);
                                results.SetValue(results.GetOrdinal("SatFat"), itemCopy.First().SatFat);
                                results.SetValue(results.GetOrdinal("SatFatDV"), itemCopy.First().SatFatDV);
                                results.SetValue(results.GetOrdinal("TransFat"), itemCopy.First().TransFat);
                                results.SetValue(results.GetOrdinal("Cholesterol"), itemCopy.First().Cholesterol);
                                results.SetValue(results.GetOrdinal("CholesDV"), itemCopy.First().CholesDV);
                                results.SetValue(results.GetOrdinal("Sodium"), itemCopy.First().Sodium);
                                results.SetValue(results.GetOrdinal("SodiumDV"), itemCopy.First().SodiumDV);
                                results.SetValue(results.GetOrdinal("TotalCarb"), itemCopy.First().TotalCarb);
                                results.SetValue(results.GetOrdinal("TotalCarbDV"), itemCopy.First().TotalCarbDV);
                                results.SetValue(results.GetOrdinal("Fiber"), itemCopy.First().Fiber);
                                results.SetValue(results.GetOrdinal("FiberDV"), itemCopy.First().FiberDV);
                                results.SetValue(results.GetOrdinal("Sugars"), itemCopy.First().Sugars);
                                results.SetValue(results.GetOrdinal("AddSugars"), itemCopy.First().AddSugars);
                                results.SetValue(results.GetOrdinal("AddSugarsDV"), itemCopy.First().AddSugarsDV);
                                results.SetValue(results.GetOrdinal("Protein"), itemCopy.First().Protein);
                                results.SetValue(results.GetOrdinal("VitD"), itemCopy.First().VitD);
                                results.SetValue(results.GetOrdinal("VitDDV"), itemCopy.First().VitDDV);
                                results.SetValue(results.GetOrdinal("Calcium"), itemCopy.First().Calcium);
                                results.SetValue(results.GetOrdinal("CalciumDV"), itemCopy.First().CalciumDV);
                                results.SetValue(results.GetOrdinal("Iron"), itemCopy.First().Iron);
                                results.SetValue(results.GetOrdinal("IronDV"), itemCopy.First().IronDV);
                                results.SetValue(results.GetOrdinal("Potassium"), itemCopy.First().Potassium);
                                results.SetValue(results.GetOrdinal("PotassiumDV"), itemCopy.First().PotassiumDV);
                                results.SetValue(results.GetOrdinal("Ingredients"), itemCopy.First().Ingredients);
                                results.SetBoolean(results.GetOrdinal("IngLgFont"), itemCopy.First().IngLgFont);
                                results.SetByte(results.GetOrdinal("IngAlign"), itemCopy.First().IngAlign);
                                results.SetValue(results.GetOrdinal("Warning"), itemCopy.First().Warning);
                                results.SetBoolean(results.GetOrdinal("WarningBold"), itemCopy.First().WarningBold);
                                results.SetByte(results.GetOrdinal("WarningAlign"), itemCopy.First().WarningAlign);
                                results.SetValue(results.GetOrdinal("Weight"), itemCopy.First().Weight);
                                results.SetBoolean(results.GetOrdinal("WeightBold"), itemCopy.First().WeightBold);
                                results.SetByte(results.GetOrdinal("WeightAlign"), itemCopy.First().WeightAlign);
                                results.SetValue(results.GetOrdinal("Instructions"), itemCopy.First().Instructions);
                                results.SetBoolean(results.GetOrdinal("InstLgFont"), itemCopy.First().InstLgFont);
                                results.SetByte(results.GetOrdinal("InstAlign"), itemCopy.First().InstAlign);
                                results.SetValue(results.GetOrdinal("Footnote"), itemCopy.First().Footnote);
                                results.SetByte(results.GetOrdinal("FootnoteAlign"), itemCopy.First().FootnoteAlign);
                                results.SetBoolean(results.GetOrdinal("AutoCalculateDV"), itemCopy.First().AutoCalculateDV);
                                results.SetBoolean(results.GetOrdinal("InclPreppedBy"), itemCopy.First().InclPreppedBy);
                                results.SetBoolean(results.GetOrdinal("HighlightUseBy"), itemCopy.First().HighlightUseBy);
                                results.SetByte(results.GetOrdinal("UseByFocus"), itemCopy.First().UseByFocus);
                                results.SetValue(results.GetOrdinal("PrepByTag"), itemCopy.First().PrepByTag);
                                results.SetBoolean(results.GetOrdinal("PrepByLgFont"), itemCopy.First().PrepByLgFont);
                                results.SetValue(results.GetOrdinal("UseByTag"), itemCopy.First().UseByTag);
                                results.SetBoolean(results.GetOrdinal("EnjoyThru"), itemCopy.First().EnjoyThru);
                                results.SetBoolean(results.GetOrdinal("IsLandscape"), itemCopy.First().IsLandscape);
                                results.SetBoolean(results.GetOrdinal("IsSplit"), itemCopy.First().IsSplit);
                                results.SetByte(results.GetOrdinal("NutriFormat"), itemCopy.First().NutriFormat);
                                results.SetBoolean(results.GetOrdinal("InclLocAddress"), itemCopy.First().InclLocAddress);
                                results.SetByte(results.GetOrdinal("TargetPaper"), itemCopy.First().TargetPaper);
                                // The row is stored before its item is removed from the copy, so
                                // if Update throws, that item is still at the front when the catch
                                // below logs and rethrows.
                                results.Update();
                                // Dropping index 0 moves the next item to the front; if the table
                                // holds more rows than the cached count suggested, the copy can
                                // run empty and First() on the next row throws
                                // InvalidOperationException, which the catch logs and rethrows.
                                itemCopy.RemoveAt(0);
                            }
                            // Items that no existing row could take are inserted as new rows, with
                            // SmallIDs filled by the same monitor used in the loop above.
                            InsertRows("Items", smMonitor.AssignSmallIDs(itemCopy));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged at Trace level with the current version number and the
                    // full exception text, including its stack trace.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers still see the failure after it is logged.
                    throw;
                }
                finally
                {
                    //Close result set
                    if (results != null)
                        results.Close();
                }
            }

            // Refreshing the cached counts keeps TableRowCounts in step with the table, since the
            // next SaveItems call chooses its branch from that cache.
            GetTableRowCounts();

            // The result is one more than the numRowsInserted field; nothing in this method
            // assigns that field directly.
            return numRowsInserted + 1;
        }
    }
}
