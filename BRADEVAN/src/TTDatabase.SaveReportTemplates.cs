/*
 * Saves three kinds of data into SQL Server Compact tables: report templates, the security
 * settings row and store groups. Each save opens an updatable, scrollable TableDirect result set
 * on the table's primary-key index. It reuses the existing rows in index order and overwrites them
 * field by field, instead of matching records by key. The two list saves compare the incoming
 * count with the row count held in TableRowCounts. An empty table goes straight to InsertRows,
 * extra stored rows are deleted, and extra incoming records are inserted once the stored rows are
 * used up. Failures are logged at Trace level with the current version number and rethrown, the
 * result set is closed in finally, and each method returns the numRowsInserted field plus one.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Linq;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Makes the ReportTemplates table end with one row per given template. The stored row
        /// count picks the path: zero inserts everything; at least as many rows as templates
        /// overwrites and trims; fewer rows overwrites all of them and inserts the rest. Stored
        /// rows are rewritten by position in PK_ReportTemplates order, so a template does not
        /// necessarily land on the row it was loaded from. The sequence is enumerated more than
        /// once (Count, foreach, ToList), so it must yield the same items each time.
        /// </summary>
        public int SaveReportTemplates(IEnumerable<DBReadyReportTemplate> templates)
        {
            // Set before any write and before the try, so the import state is flagged dirty even
            // when the save later throws.
            Repository.Instance.Configuration.ImportDirty = true;
            // Declared outside the try so the finally block can close it; it stays null if
            // ExecuteResultSet never returns.
            SqlCeResultSet rsResults = null;
            // Read from TableRowCounts rather than counted now, so it reflects the table as of the
            // last GetTableRowCounts refresh, which this method repeats at its end.
            int origRows = TableRowCounts["ReportTemplates"];
            // One monitor serves the whole call, so the IDs taken one at a time by GetNextID for
            // overwritten rows and those from AssignSmallIDs for inserted rows come from the same
            // instance.
            SmallIDMonitor2 smIDs = new SmallIDMonitor2("ReportTemplates", globalConn);
            // Empty table: every template passes through AssignSmallIDs and goes to InsertRows in
            // one call, and no result set is opened.
            if (origRows == 0)
                InsertRows("ReportTemplates", smIDs.AssignSmallIDs<DBReadyReportTemplate>(templates.ToList()));
            else
            {
                try
                {
                    // TableDirect with the table name as command text opens the table itself
                    // instead of running a query; the command is disposed by the using block,
                    // while the result set is closed separately in finally.
                    using (SqlCeCommand m_Command = new SqlCeCommand("ReportTemplates", globalConn))
                    {
                        m_Command.CommandType = CommandType.TableDirect;
                        // Naming the primary-key index makes rows come back in key order, which
                        // decides which stored row each incoming template overwrites.
                        m_Command.IndexName = "PK_ReportTemplates";

                        // Updatable lets the code below write into the current row and delete rows
                        // through the same result set.
                        rsResults = m_Command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                        // Example: 5 stored rows and 3 templates. Templates 1 to 3 overwrite rows
                        // 1 to 3 in index order, then the while loop after the foreach reads rows
                        // 4 and 5 and deletes each, leaving 3 rows. With equal counts nothing is
                        // deleted.
                        if (origRows >= templates.Count())
                        {
                            foreach (DBReadyReportTemplate rpt in templates)
                            {
                                // Read moves to the next stored row; when it returns false, that
                                // template is not written at all.
                                if (rsResults.Read())
                                {
                                    // A SmallID of zero marks a template with no ID yet, so the
                                    // next ID from the monitor is taken; any non-zero SmallID is
                                    // kept. The column is written as a 16-bit integer.
                                    rsResults.SetInt16(rsResults.GetOrdinal("SmallID"), (rpt.SmallID == 0 ? smIDs.GetNextID() : rpt.SmallID));
                                    rsResults.SetValue(rsResults.GetOrdinal("Name"), rpt.Name);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("AutoSave"), rpt.AutoSave);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("AutoEmail"), rpt.AutoEmail);
                                    rsResults.SetByte(rsResults.GetOrdinal("BaseTypeID"), rpt.BaseTypeID);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("GroupEvents"), rpt.GroupEvents);
                                    // Filter settings are a byte blob: a non-empty array is copied
                                    // whole from offset 0, while null and zero-length arrays both
                                    // take the SetValue(null) branch and are stored alike.
                                    if (rpt.FilterSettings != null && rpt.FilterSettings.Length > 0)
                                        rsResults.SetBytes(rsResults.GetOrdinal("FilterSettings"), 0, rpt.FilterSettings, 0, rpt.FilterSettings.Length);
                                    else
                                        rsResults.SetValue(rsResults.GetOrdinal("FilterSettings"), null);
                                    // Each report column is a byte Index paired with a boolean
                                    // Visible flag, written in the same order as the copy in the
                                    // second branch below, so a new column must be added to both
                                    // blocks.
                                    rsResults.SetByte(rsResults.GetOrdinal("EventNumIndex"), rpt.EventNumIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("EventNumVisible"), rpt.EventNumVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("GroupNumIndex"), rpt.GroupNumIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("GroupNumVisible"), rpt.GroupNumVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("SeqNumIndex"), rpt.SeqNumIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("SeqNumVisible"), rpt.SeqNumVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("UnitSerialIndex"), rpt.UnitSerialIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("UnitSerialVisible"), rpt.UnitSerialVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("UnitNameIndex"), rpt.UnitNameIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("UnitNameVisible"), rpt.UnitNameVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("UserIndex"), rpt.UserIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("UserVisible"), rpt.UserVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("ProgramGroupIndex"), rpt.ProgramGroupIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ProgramGroupVisible"), rpt.ProgramGroupVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("ProgramIndex"), rpt.ProgramIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ProgramVisible"), rpt.ProgramVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("EquipmentIndex"), rpt.EquipmentIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("EquipmentVisible"), rpt.EquipmentVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("ItemIndex"), rpt.ItemIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ItemVisible"), rpt.ItemVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("DateIndex"), rpt.DateIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("DateVisible"), rpt.DateVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("TimeIndex"), rpt.TimeIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("TimeVisible"), rpt.TimeVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("TempIndex"), rpt.TempIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("TempVisible"), rpt.TempVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("OutcomeIndex"), rpt.OutcomeIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("OutcomeVisible"), rpt.OutcomeVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("TempDiffIndex"), rpt.TempDiffIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("TempDiffVisible"), rpt.TempDiffVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("ZoneLimitsIndex"), rpt.ZoneLimitsIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ZoneLimitsVisible"), rpt.ZoneLimitsVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("ZoneIndex"), rpt.ZoneIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ZoneVisible"), rpt.ZoneVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("CommentsIndex"), rpt.CommentsIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("CommentsVisible"), rpt.CommentsVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("VerifiedByIndex"), rpt.VerifiedByIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("VerifiedByVisible"), rpt.VerifiedByVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("QuestionIndex"), rpt.QuestionIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("QuestionVisible"), rpt.QuestionVisible);
                                    rsResults.SetByte(rsResults.GetOrdinal("AnswerIndex"), rpt.AnswerIndex);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("AnswerVisible"), rpt.AnswerVisible);
                                    // The two widths are the only floating-point columns and are
                                    // written with SetDouble.
                                    rsResults.SetDouble(rsResults.GetOrdinal("QuestionWidth"), rpt.QuestionWidth);
                                    rsResults.SetDouble(rsResults.GetOrdinal("AnswerWidth"), rpt.AnswerWidth);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("ForPublicView"), rpt.ForPublicView);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("HideSupervisorData"), rpt.HideSupervisorData);
                                    rsResults.SetBoolean(rsResults.GetOrdinal("UseVerification"), rpt.UseVerification);
                                    // ViewScope is narrowed to a byte for storage, so its
                                    // underlying value has to lie within 0 to 255 to be stored
                                    // unchanged.
                                    rsResults.SetByte(rsResults.GetOrdinal("ViewScope"), (byte)rpt.ViewScope);
                                    // Same blob rule as FilterSettings: null or empty sort
                                    // settings take the SetValue(null) branch.
                                    if (rpt.SortSettings != null && rpt.SortSettings.Length > 0)
                                        rsResults.SetBytes(rsResults.GetOrdinal("SortSettings"), 0, rpt.SortSettings, 0, rpt.SortSettings.Length);
                                    else
                                        rsResults.SetValue(rsResults.GetOrdinal("SortSettings"), null);

                                    // Update commits the values set on the current row; the Set
                                    // calls alone are not saved when the reader moves on.
                                    rsResults.Update();
                                }
                            }
                            while (rsResults.Read()) rsResults.Delete();
                        }
                        else if (origRows < templates.Count())
                        {
                            // Fewer stored rows than templates. The list copy works as a queue:
                            // each stored row is overwritten with its head, which is then removed.
                            // Example: 2 stored rows and 5 templates; templates 1 and 2 overwrite
                            // the two rows, and templates 3 to 5 are left for InsertRows.
                            List<DBReadyReportTemplate> brandNewRows = templates.ToList();
                            // The loop runs once per stored row, not once per template, so it
                            // relies on the branch condition that there are fewer stored rows than
                            // templates.
                            while (rsResults.Read())
                            {
                                // Same SmallID rule as in the first branch: zero takes the
                                // monitor's next ID, any other value is kept.
                                rsResults.SetInt16(rsResults.GetOrdinal("SmallID"), (brandNewRows[0].SmallID == 0 ? smIDs.GetNextID() : brandNewRows[0].SmallID));
                                rsResults.SetValue(rsResults.GetOrdinal("Name"), brandNewRows[0].Name);
                                rsResults.SetBoolean(rsResults.GetOrdinal("AutoSave"), brandNewRows[0].AutoSave);
                                rsResults.SetBoolean(rsResults.GetOrdinal("AutoEmail"), brandNewRows[0].AutoEmail);
                                rsResults.SetByte(rsResults.GetOrdinal("BaseTypeID"), brandNewRows[0].BaseTypeID);
                                rsResults.SetBoolean(rsResults.GetOrdinal("GroupEvents"), brandNewRows[0].GroupEvents);
                                // Same null-or-empty blob rule for FilterSettings as in the first
                                // branch.
                                if (brandNewRows[0].FilterSettings != null && brandNewRows[0].FilterSettings.Length > 0)
                                    rsResults.SetBytes(rsResults.GetOrdinal("FilterSettings"), 0, brandNewRows[0].FilterSettings, 0, brandNewRows[0].FilterSettings.Length);
                                else
                                    rsResults.SetValue(rsResults.GetOrdinal("FilterSettings"), null);
                                rsResults.SetByte(rsResults.GetOrdinal("EventNumIndex"), brandNewRows[0].EventNumIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("EventNumVisible"), brandNewRows[0].EventNumVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("GroupNumIndex"), brandNewRows[0].GroupNumIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("GroupNumVisible"), brandNewRows[0].GroupNumVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("SeqNumIndex"), brandNewRows[0].SeqNumIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("SeqNumVisible"), brandNewRows[0].SeqNumVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("UnitSerialIndex"), brandNewRows[0].UnitSerialIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("UnitSerialVisible"), brandNewRows[0].UnitSerialVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("UnitNameIndex"), brandNewRows[0].UnitNameIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("UnitNameVisible"), brandNewRows[0].UnitNameVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("UserIndex"), brandNewRows[0].UserIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("UserVisible"), brandNewRows[0].UserVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("ProgramGroupIndex"), brandNewRows[0].ProgramGroupIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ProgramGroupVisible"), brandNewRows[0].ProgramGroupVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("ProgramIndex"), brandNewRows[0].ProgramIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ProgramVisible"), brandNewRows[0].ProgramVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("EquipmentIndex"), brandNewRows[0].EquipmentIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("EquipmentVisible"), brandNewRows[0].EquipmentVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("ItemIndex"), brandNewRows[0].ItemIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ItemVisible"), brandNewRows[0].ItemVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("DateIndex"), brandNewRows[0].DateIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("DateVisible"), brandNewRows[0].DateVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("TimeIndex"), brandNewRows[0].TimeIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("TimeVisible"), brandNewRows[0].TimeVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("TempIndex"), brandNewRows[0].TempIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("TempVisible"), brandNewRows[0].TempVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("OutcomeIndex"), brandNewRows[0].OutcomeIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("OutcomeVisible"), brandNewRows[0].OutcomeVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("TempDiffIndex"), brandNewRows[0].TempDiffIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("TempDiffVisible"), brandNewRows[0].TempDiffVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("ZoneLimitsIndex"), brandNewRows[0].ZoneLimitsIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ZoneLimitsVisible"), brandNewRows[0].ZoneLimitsVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("ZoneIndex"), brandNewRows[0].ZoneIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ZoneVisible"), brandNewRows[0].ZoneVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("CommentsIndex"), brandNewRows[0].CommentsIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("CommentsVisible"), brandNewRows[0].CommentsVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("VerifiedByIndex"), brandNewRows[0].VerifiedByIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("VerifiedByVisible"), brandNewRows[0].VerifiedByVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("QuestionIndex"), brandNewRows[0].QuestionIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("QuestionVisible"), brandNewRows[0].QuestionVisible);
                                rsResults.SetByte(rsResults.GetOrdinal("AnswerIndex"), brandNewRows[0].AnswerIndex);
                                rsResults.SetBoolean(rsResults.GetOrdinal("AnswerVisible"), brandNewRows[0].AnswerVisible);
                                rsResults.SetDouble(rsResults.GetOrdinal("QuestionWidth"), brandNewRows[0].QuestionWidth);
                                rsResults.SetDouble(rsResults.GetOrdinal("AnswerWidth"), brandNewRows[0].AnswerWidth);
                                rsResults.SetBoolean(rsResults.GetOrdinal("ForPublicView"), brandNewRows[0].ForPublicView);
                                rsResults.SetBoolean(rsResults.GetOrdinal("HideSupervisorData"), brandNewRows[0].HideSupervisorData);
                                rsResults.SetBoolean(rsResults.GetOrdinal("UseVerification"), brandNewRows[0].UseVerification);
                                rsResults.SetByte(rsResults.GetOrdinal("ViewScope"), (byte)brandNewRows[0].ViewScope);
                                if (brandNewRows[0].SortSettings != null && brandNewRows[0].SortSettings.Length > 0)
                                    rsResults.SetBytes(rsResults.GetOrdinal("SortSettings"), 0, brandNewRows[0].SortSettings, 0, brandNewRows[0].SortSettings.Length);
                                else
                                    rsResults.SetValue(rsResults.GetOrdinal("SortSettings"), null);

                                // Commits the queue head into the current row before the head is
                                // dropped.
                                rsResults.Update();
                                // RemoveAt(0) shifts the list, so brandNewRows[0] is the next
                                // unsaved template on the next pass; after the loop the list holds
                                // only templates with no stored row.
                                brandNewRows.RemoveAt(0);
                            }
                            // The leftovers get SmallIDs through AssignSmallIDs, the same step as
                            // the empty-table path, and are inserted as new rows.
                            InsertRows("ReportTemplates", smIDs.AssignSmallIDs<DBReadyReportTemplate>(brandNewRows));
                        }
                    }
                }
                catch (Exception e1)
            {
                    // Logs the full exception text, prefixed with the current version number, at
                    // Trace level.
                    logger.Log(LogLevel.Trace, (Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e1.ToString()));
                    // A bare throw rethrows the original exception with its stack trace, so
                    // callers see the real failure.
                    throw;
                }
                finally
                {
                    // Closes the result set whether the save succeeded or threw.
                    if (rsResults != null) rsResults.Close();
                }
            }
            // Refreshes TableRowCounts so the next save compares against the new row count; it is
            // skipped when an exception was rethrown.
            GetTableRowCounts();
            // Returns the numRowsInserted field plus one; this method does not assign
            // numRowsInserted itself.
            return numRowsInserted + 1;
        }


        /// <summary>
        /// Stores the security options as a single row in the Security table. The first row in
        /// PK_Security order is overwritten, and any later rows are left as they are. If the table
        /// has no row, the settings are inserted as one new row. Unlike the list saves, it neither
        /// reads nor refreshes TableRowCounts.
        /// </summary>
        public int SaveSecuritySettings(SecuritySettings securitySettings)
        {
            // Flagged before the write, so it stays set even when the save throws.
            Repository.Instance.Configuration.ImportDirty = true;
            SqlCeResultSet rsResults = null;
            try
            {
                using (SqlCeCommand m_Command = new SqlCeCommand("Security", globalConn))
                {
                    m_Command.CommandType = CommandType.TableDirect;
                    m_Command.IndexName = "PK_Security";

                    // Updatable lets the first row be rewritten in place through this result set.
                    rsResults = m_Command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    // True when at least one row exists; only that first row is updated.
                    if (rsResults.Read())
                    {
                        // Each option from here down is a boolean column written from the property
                        // of the same name, except AutoLogOffSecs.
                        rsResults.SetBoolean(rsResults.GetOrdinal("RequireSoftwarePin"), securitySettings.RequireSoftwarePin);
                        rsResults.SetBoolean(rsResults.GetOrdinal("TempsSetupSuperAccess"), securitySettings.TempsSetupSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("ChecklistsSuperAccess"), securitySettings.ChecklistsSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("UsersSuperAccess"), securitySettings.UsersSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("UserAccessLevelSuperAccess"), securitySettings.UserAccessLevelSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("ViewsSuperAccess"), securitySettings.ViewsSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("PrintingSuperAccess"), securitySettings.PrintingSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("AutoImportSuperAccess"), securitySettings.AutoImportSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("AutoReportSuperAccess"), securitySettings.AutoReportSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("HUnitsSuperAccess"), securitySettings.HUnitsSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("DeviceHistorySuperAccess"), securitySettings.DeviceHistorySuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("OldDataSuperAccess"), securitySettings.OldDataSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("SecurityLogSuperAccess"), securitySettings.SecurityLogSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("ImportExportSuperAccess"), securitySettings.ImportExportSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("ReadOnlyStation"), securitySettings.ReadOnlyStation);
                        rsResults.SetBoolean(rsResults.GetOrdinal("WriteOnlyStation"), securitySettings.WriteOnlyStation);
                        rsResults.SetBoolean(rsResults.GetOrdinal("BluetoothSuperAccess"), securitySettings.BluetoothSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("DeviceSuperAccess"), securitySettings.DeviceSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("NewSecurityEvents"), securitySettings.NewSecurityEvents);
                        rsResults.SetBoolean(rsResults.GetOrdinal("EditModeSuperAccess"), securitySettings.EditModeSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("PrinterSuperAccess"), securitySettings.PrinterSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("HelpSuperAccess"), securitySettings.HelpSuperAccess);
                        rsResults.SetBoolean(rsResults.GetOrdinal("AutoLogOff"), securitySettings.AutoLogOff);
                        // AutoLogOffSecs is the only numeric value and is written as a 32-bit
                        // integer.
                        rsResults.SetInt32(rsResults.GetOrdinal("AutoLogOffSecs"), securitySettings.AutoLogOffSecs);

                        // Commits the values set on the first row; without Update they would not
                        // be saved.
                        rsResults.Update();
                    }
                    else
                    {
                        // InsertRows takes a sequence, so the single settings object is wrapped in
                        // a one-element list.
                        List<SecuritySettings> settings = new List<SecuritySettings>();
                        settings.Add(securitySettings);
                        InsertRows("Security", settings);
                    }

                }
            }
            catch (Exception e1)
            {
                // Same Trace-level log as the other saves, with the version number before the
                // exception text.
                logger.Log(LogLevel.Trace, (Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e1.ToString()));
                // Rethrows the original exception after logging.
                throw;
            }
            finally
            {
                // Closes the result set on every path that opened it.
                if (rsResults != null) rsResults.Close();
            }
            // Returns the numRowsInserted field plus one, as the other saves do.
            return numRowsInserted + 1;
        }


        /// <summary>
        /// Uses the same overwrite, trim or extend pattern as SaveReportTemplates, this time for
        /// StoreGroups rows in PK_StoreGroups order. StoreGroupID comes from each group as given,
        /// with no SmallID assignment. Unlike the other two saves, it does not set ImportDirty.
        /// </summary>
        public int SaveStoreGroups(IEnumerable<StoreGroup> groups)
        {
            SqlCeResultSet rsResults = null;
            // Row count from TableRowCounts, as of its last refresh.
            int origRows = TableRowCounts["StoreGroups"];
            // Empty table: the groups go to InsertRows unchanged, without the EnforceLength calls
            // used on the overwrite paths, and no result set is opened.
            if (origRows == 0)
                InsertRows("StoreGroups", groups);
            else
            {
                try
                {
                    using (SqlCeCommand m_Command = new SqlCeCommand("StoreGroups", globalConn))
                    {
                        m_Command.CommandType = CommandType.TableDirect;
                        m_Command.IndexName = "PK_StoreGroups";

                        // An updatable result set lets stored rows be rewritten and surplus ones
                        // deleted in one pass.
                        rsResults = m_Command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                        // Example: 4 stored rows and 1 group; the group overwrites row 1 and the
                        // while loop after the foreach deletes rows 2 to 4. With 4 rows and 4
                        // groups all are overwritten and none deleted.
                        if (origRows >= groups.Count())
                        {
                            foreach (StoreGroup grp in groups)
                            {
                                if (rsResults.Read())
                                {
                                    // StoreGroupID is written like any other column, so an
                                    // overwritten row takes the incoming group's ID whatever ID it
                                    // held before.
                                    rsResults.SetInt32(rsResults.GetOrdinal("StoreGroupID"), grp.StoreGroupID);
                                    rsResults.SetInt32(rsResults.GetOrdinal("AccountID"), grp.AccountID);
                                    // Title and SettingsFile both pass through EnforceLength
                                    // before storing, each with its own limit argument.
                                    rsResults.SetValue(rsResults.GetOrdinal("Title"), EnforceLength(grp.Title, -1));
                                    rsResults.SetValue(rsResults.GetOrdinal("SettingsFile"), EnforceLength(grp.SettingsFile, Configuration.MAX_SETTINGS_URL_LENGTH));
                                    // StoreCount is written as a 16-bit integer.
                                    rsResults.SetInt16(rsResults.GetOrdinal("StoreCount"), grp.StoreCount);
                                    // LastUpdated is copied from the group as given, not set to
                                    // the current time here.
                                    rsResults.SetDateTime(rsResults.GetOrdinal("LastUpdated"), grp.LastUpdated);

                                    // Commits the current row before Read moves to the next one.
                                    rsResults.Update();
                                }
                            }
                            while (rsResults.Read()) rsResults.Delete();
                        }
                        else if (origRows < groups.Count())
                        {
                            // Queue copy of the groups. Example: 1 stored row and 3 groups; group
                            // 1 overwrites the row, and groups 2 and 3 are left for InsertRows.
                            List<StoreGroup> brandNewRows = groups.ToList();
                            // Runs once per stored row, relying on the branch condition that there
                            // are fewer stored rows than groups.
                            while (rsResults.Read())
                            {
                                rsResults.SetInt32(rsResults.GetOrdinal("StoreGroupID"), brandNewRows[0].StoreGroupID);
                                rsResults.SetInt32(rsResults.GetOrdinal("AccountID"), brandNewRows[0].AccountID);
                                rsResults.SetValue(rsResults.GetOrdinal("Title"), EnforceLength(brandNewRows[0].Title, -1));
                                rsResults.SetValue(rsResults.GetOrdinal("SettingsFile"), EnforceLength(brandNewRows[0].SettingsFile, Configuration.MAX_SETTINGS_URL_LENGTH));
                                rsResults.SetInt16(rsResults.GetOrdinal("StoreCount"), brandNewRows[0].StoreCount);
                                rsResults.SetDateTime(rsResults.GetOrdinal("LastUpdated"), brandNewRows[0].LastUpdated);

                                rsResults.Update();
                                // Drops the saved head so brandNewRows[0] is the next unsaved
                                // group.
                                brandNewRows.RemoveAt(0);
                            }
                            // The remaining groups are inserted as they are, with no EnforceLength
                            // step.
                            InsertRows("StoreGroups", brandNewRows);
                        }
                    }
                }
                catch (Exception e1)
            {
                    // Logs the exception text with the version number at Trace level.
                    logger.Log(LogLevel.Trace, (Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e1.ToString()));
                    // Rethrows the original exception after logging.
                    throw;
                }
                finally
                {
                    // Closes the result set whether the save succeeded or threw.
                    if (rsResults != null) rsResults.Close();
                }
            }
            // Refreshes TableRowCounts so the next save sees the new StoreGroups row count.
            GetTableRowCounts();
            // Returns the numRowsInserted field plus one; this method does not assign it directly.
            return numRowsInserted + 1;
        }

    }
}
