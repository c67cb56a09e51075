using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;

using NLog;

namespace BRADEVAN
{
	public partial class TTDatabase
	{
		#region Public Methods – Saves/Inserts (Configuration, Checklists, Dispositions, etc)

		/// <summary>
		/// Saves/Inserts a list of Checklist objects into the CE Db.  Assumes caller does the HACCP checks.
		/// </summary>
		/// <param name="checklists">The List of Checklist objects to insert/save.</param>
		/// <returns>The number of rows successfully inserted/saved as an Integer.</returns>
		public int SaveChecklists(List<DBReadyChecklist> checklists)
		{
			// Lock the config for editing, and save the config first.
			Repository.Instance.Configuration.ConfigNum += 1;
			// The config is persisted with the bumped ConfigNum and dirty flag before the table is
			// touched. If the table write then throws, the incremented number stays saved.
			Repository.Instance.Configuration.ConfigDirty = true;
			SaveConfiguration(Repository.Instance.Configuration);

			SqlCeResultSet rs = null;
			// rowCount comes from the cached TableRowCounts, not from the open result set. The
			// update, delete and insert branches below are only correct if that cache matches the
			// table, which is why it is refreshed after every save.
			int rowCount = TableRowCounts["Checklists"];
			SmallIDMonitor idMonitor = new SmallIDMonitor("Checklists", globalConn);

			if (rowCount == 0)
			{
				// An empty table skips the result set entirely, and every checklist is inserted
				// with its SmallID filled in.
				InsertRows("Checklists", idMonitor.AssignSmallIDs(checklists));
			}
			else
			{
				try
				{
					using (SqlCeCommand cmd = new SqlCeCommand("Checklists", globalConn))
					{
						// TableDirect on the primary-key index returns rows in key order, which
						// the positional matching below depends on.
						cmd.CommandType = System.Data.CommandType.TableDirect;
						cmd.IndexName = "PK_Checklists";

						// The result set must be Updatable for SetX, Update and Delete, and
						// Scrollable to walk it with Read.
						rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
													ResultSetOptions.Scrollable);

						// Need to replace n rows with n rows, so update them.
						if (rowCount >= checklists.Count())
						{
							foreach (DBReadyChecklist checklist in checklists)
							{
								// Rows are matched to checklists by position in PK_Checklists
								// order, not by id. A row's SmallID can change to that of a
								// different checklist.
								if (rs.Read())
								{
									// A SmallID of 0 marks a checklist without an id yet, so the
									// next free id is taken from the monitor.
									rs.SetInt16(rs.GetOrdinal("SmallID"), checklist.SmallID == 0 ? idMonitor.GetNextID() : checklist.SmallID);
									rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(checklist.Name));
									if (checklist.Items != null && checklist.Items.Length > 0)
									{
										rs.SetBytes(rs.GetOrdinal("Items"), 0, checklist.Items, 0, checklist.Items.Length);
									}
									else
									{
										// A null or empty Items array writes zero bytes to the
										// column.
										rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
									}
									
									rs.Update();
								}
							}

							// Need to remove the remaining rows.
							while (rs.Read())
							{
								rs.Delete();
							}
						}

						// Need to add rows at the end, so update the current rows, then insert the new rows.
						else if (rowCount < checklists.Count())
						{
							// Work on a copy so that RemoveAt below does not empty the caller's
							// list.
							List<DBReadyChecklist> checklistCopy = checklists.ToList();
							while (rs.Read())
							{
								rs.SetInt16(rs.GetOrdinal("SmallID"), checklistCopy[0].SmallID == 0 ? idMonitor.GetNextID() : checklistCopy[0].SmallID);
								rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(checklistCopy[0].Name));
								if (checklistCopy[0].Items != null && checklistCopy[0].Items.Length > 0)
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, checklistCopy[0].Items, 0, checklistCopy[0].Items.Length);
								}
								else
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
								}
								rs.Update();
								// Dropping the head keeps index 0 on the next unwritten checklist.
								// When the existing rows run out, the copy holds only the surplus.
								// For example, 3 rows and 5 checklists give 3 updates and then 2
								// inserts.
								checklistCopy.RemoveAt(0);
							}

							// The surplus items are inserted after their SmallIDs are assigned, so
							// items that still have 0 get fresh ids from the same monitor used
							// above.
							InsertRows("Checklists", idMonitor.AssignSmallIDs(checklistCopy));
						}
					}
				}
				catch (Exception ex)
				{
					// The exception is logged at Trace level with the current version, then
					// rethrown with its original stack.
					logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
					throw;
				}
				finally
				{
					// The result set is closed on success and failure alike; the command is
					// disposed by its using block.
					if (rs != null)
						rs.Close();
				}
			}
			// Refresh the cached row counts so the next save picks the right branch for this
			// table.
			GetTableRowCounts();
			return numRowsInserted + 1;
		}

		/// <summary>
		/// Saves/Inserts the Configuration object into the CE Db.
		/// </summary>
		/// <param name="configuration">The Configuration object to insert/save.</param>
		/// <returns>The number of rows successfully inserted/saved as an Integer.</returns>
		public int SaveConfiguration(Configuration configuration)
		{
			SqlCeResultSet rs = null;
			try
			{
				using (SqlCeCommand cmd = new SqlCeCommand("Configuration", globalConn))
				{
					cmd.CommandType = System.Data.CommandType.TableDirect;
					cmd.IndexName = "PK_Configuration";

					rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
												ResultSetOptions.Scrollable);

					// There should only be one row in the Configuration table, so let's get the first (only) row.
					if (rs.Read())
					{
						rs.SetInt32(rs.GetOrdinal("ConfigNum"), configuration.ConfigNum);
						rs.SetInt32(rs.GetOrdinal("UserConfigNum"), configuration.UserConfigNum);
						rs.SetDateTime(rs.GetOrdinal("FirstRunDate"), configuration.FirstRunDate);
						rs.SetDateTime(rs.GetOrdinal("OldestRecordDate"), configuration.OldestRecordDate);
						rs.SetDateTime(rs.GetOrdinal("LastCompaction"), configuration.LastCompaction);
						rs.SetByte(rs.GetOrdinal("VersionMinor"), configuration.VersionMinor);
						rs.SetByte(rs.GetOrdinal("VersionBuild"), configuration.VersionBuild);
						rs.SetBoolean(rs.GetOrdinal("HeaderCollapsed"), configuration.HeaderCollapsed);
						rs.SetValue(rs.GetOrdinal("LastImportFile"), configuration.LastImportFile);
						rs.SetBoolean(rs.GetOrdinal("ImportDirty"), configuration.ImportDirty);
						rs.SetBoolean(rs.GetOrdinal("IsKB"), configuration.IsKB);
						rs.SetBoolean(rs.GetOrdinal("IsSubway"), configuration.IsSubway);
						rs.SetDateTime(rs.GetOrdinal("LastReportDate"), configuration.LastReportDate);
						rs.SetDateTime(rs.GetOrdinal("LastImportDate"), configuration.LastImportDate);
						rs.SetBoolean(rs.GetOrdinal("DownloadPending"), configuration.DownloadPending);
						rs.SetDateTime(rs.GetOrdinal("LastCalProgLoadRefresh"), configuration.LastCalProgLoadRefresh);
						rs.SetByte(rs.GetOrdinal("VersionMajor"), configuration.VersionMajor);
						rs.SetByte(rs.GetOrdinal("VersionMinor2"), configuration.VersionMinor2);
						rs.SetByte(rs.GetOrdinal("VersionBuild2"), configuration.VersionBuild2);
						rs.SetBoolean(rs.GetOrdinal("ConfigDirty"), configuration.ConfigDirty);
						rs.SetBoolean(rs.GetOrdinal("GenSetsDirty"), configuration.GenSetsDirty);
						rs.SetBoolean(rs.GetOrdinal("UsersDirty"), configuration.UsersDirty);
						rs.SetDateTime(rs.GetOrdinal("LastDbBackup"), configuration.LastDbBackup);
						rs.SetValue(rs.GetOrdinal("MachineName"), configuration.MachineName);
						rs.SetValue(rs.GetOrdinal("GroupId"), configuration.GroupId);
						rs.SetInt32(rs.GetOrdinal("SettingsNum"), configuration.SettingsNum);
						rs.SetValue(rs.GetOrdinal("Location"), configuration.Location);
						rs.SetValue(rs.GetOrdinal("Address1"), configuration.Address1);
						rs.SetValue(rs.GetOrdinal("Address2"), configuration.Address2);
						// IconBytes1 is only written when it is non-empty, and a null or empty
						// value stores NULL.
						if (configuration.IconBytes1 != null && configuration.IconBytes1.Length > 0)
						{
							// The column is cleared to NULL before SetBytes writes the new bytes.
							rs.SetValue(rs.GetOrdinal("IconBytes1"), SqlBinary.Null);
							// The byte count is twice the element count, so 100 elements write 200
							// bytes.
							rs.SetBytes(rs.GetOrdinal("IconBytes1"), 0, GetBytes(configuration.IconBytes1), 0, (configuration.IconBytes1.Length) * 2);
						}
						else
						{
							rs.SetValue(rs.GetOrdinal("IconBytes1"), SqlBinary.Null);
						}
						if (configuration.IconBytes2 != null && configuration.IconBytes2.Length > 0)
						{
							// The column is cleared to NULL before SetBytes writes the new bytes,
							// the same as for IconBytes1.
							rs.SetValue(rs.GetOrdinal("IconBytes2"), SqlBinary.Null);
							rs.SetBytes(rs.GetOrdinal("IconBytes2"), 0, GetBytes(configuration.IconBytes2), 0, (configuration.IconBytes2.Length) * 2);
						}
						else
						{
							rs.SetValue(rs.GetOrdinal("IconBytes2"), SqlBinary.Null);
						}
						rs.SetValue(rs.GetOrdinal("StoreNum"), configuration.StoreNum);
						rs.SetValue(rs.GetOrdinal("MacAddr"), configuration.MacAddr);
						// SettingsUrl is cut to MAX_SETTINGS_URL_LENGTH, while the other string
						// columns here are written as given.
						rs.SetValue(rs.GetOrdinal("SettingsUrl"), EnforceLength(configuration.SettingsUrl, Configuration.MAX_SETTINGS_URL_LENGTH));
						rs.SetDateTime(rs.GetOrdinal("LastHqUpdate"), configuration.LastHqUpdate);
						rs.SetValue(rs.GetOrdinal("LastGroupLoaded"), configuration.LastGroupLoaded);
						rs.SetDateTime(rs.GetOrdinal("LastGrpLoadDate"), configuration.LastGrpLoadDate);
						rs.Update();
					}
					else
					{
						List<Configuration> newConfig = new List<Configuration>();
						newConfig.Add(configuration);
						InsertRows("Configuration", newConfig);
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
			return numRowsInserted + 1;
		}

		public int SaveCoolingOptions(List<CoolingOption> coolingOptions)
		{
			// Lock the config for editing, and save the config first.
			Repository.Instance.Configuration.ConfigNum += 1;
			Repository.Instance.Configuration.ConfigDirty = true;
			SaveConfiguration(Repository.Instance.Configuration);

			SqlCeResultSet rs = null;
			try
			{
				using (SqlCeCommand cmd = new SqlCeCommand("CoolingOptions", globalConn))
				{
					cmd.CommandType = System.Data.CommandType.TableDirect;
					cmd.IndexName = "PK_CoolingOptions";

					rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
												ResultSetOptions.Scrollable);

					// Table is empty.
					if (!rs.HasRows)
					{
						InsertRows("CoolingOptions", coolingOptions);
					}
					else
					{
						// Need to replace n rows with n rows, so update them.
						List<CoolingOption> surplusOptions = new List<CoolingOption>();
						foreach (CoolingOption coolingOption in coolingOptions)
						{
							if (rs.Read())
							{
								// SmallID is written as supplied, with no substitution for 0.
								rs.SetInt16(rs.GetOrdinal("SmallID"), coolingOption.SmallID);
								rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(coolingOption.Name));
								rs.SetBoolean(rs.GetOrdinal("RequireSuperPin"), coolingOption.RequireSuperPin);
								// Directive and Description use the long length limit, while Name
								// uses the standard one.
								rs.SetValue(rs.GetOrdinal("Directive"), EnforceLongLength(coolingOption.Directive));
								rs.SetValue(rs.GetOrdinal("Description"), EnforceLongLength(coolingOption.Description));
								rs.Update();
							}
							else
							{
								surplusOptions.Add(coolingOption);
							}
						}

						// Need to remove the remaining rows.
						while (rs.Read())
						{
							rs.Delete();
						}

						// Need to add rows at the end for options beyond the existing rows.
						if (surplusOptions.Count > 0)
						{
							InsertRows("CoolingOptions", surplusOptions);
						}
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
			return numRowsInserted + 1;
		}

		public int SaveCoolingGroups(List<DBReadyCoolingGroup> coolingGroups)
		{
			// Lock the config for editing, and save the config first.
			Repository.Instance.Configuration.ConfigNum += 1;
			Repository.Instance.Configuration.ConfigDirty = true;
			SaveConfiguration(Repository.Instance.Configuration);

			SqlCeResultSet rs = null;
			// As with checklists, the branch depends on the cached count matching the table.
			int rowCount = TableRowCounts["CoolingGroups"];
			SmallIDMonitor idMonitor = new SmallIDMonitor("CoolingGroups", globalConn);

			if (rowCount == 0)
			{
				InsertRows("CoolingGroups", idMonitor.AssignSmallIDs(coolingGroups));
			}
			else
			{
				try
				{
					using (SqlCeCommand cmd = new SqlCeCommand("CoolingGroups", globalConn))
					{
						cmd.CommandType = System.Data.CommandType.TableDirect;
						cmd.IndexName = "PK_CoolingGroups";

						rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
													ResultSetOptions.Scrollable);

						// Need to replace n rows with n rows, so update them.
						if (rowCount >= coolingGroups.Count())
						{
							foreach (DBReadyCoolingGroup coolingGroup in coolingGroups)
							{
								// Cooling groups are matched to rows by position, and a SmallID of
								// 0 gets the next free id.
								if (rs.Read())
								{
									rs.SetInt16(rs.GetOrdinal("SmallID"), coolingGroup.SmallID == 0 ? idMonitor.GetNextID() : coolingGroup.SmallID);
									rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(coolingGroup.Name));
									rs.SetByte(rs.GetOrdinal("FoodTemp"), coolingGroup.FoodTemp);
									rs.SetFloat(rs.GetOrdinal("MinStartTemp"), coolingGroup.MinStartTemp);
									rs.SetFloat(rs.GetOrdinal("Stage1Temp"), coolingGroup.Stage1Temp);
									rs.SetFloat(rs.GetOrdinal("FinalTemp"), coolingGroup.FinalTemp);
									rs.SetByte(rs.GetOrdinal("Stage1Hours"), coolingGroup.Stage1Hours);
									rs.SetByte(rs.GetOrdinal("Stage1Mins"), coolingGroup.Stage1Mins);
									rs.SetByte(rs.GetOrdinal("TotalHours"), coolingGroup.TotalHours);
									rs.SetByte(rs.GetOrdinal("TotalMins"), coolingGroup.TotalMins);
									if (coolingGroup.Items != null && coolingGroup.Items.Length > 0)
									{
										rs.SetBytes(rs.GetOrdinal("Items"), 0, coolingGroup.Items, 0, coolingGroup.Items.Length);
									}
									else
									{
										// A null or empty Items array writes zero bytes to the
										// column.
										rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
									}
									rs.Update();
								}
							}

							// Need to remove the remaining rows.
							while (rs.Read())
							{
								rs.Delete();
							}
						}

						// Need to add rows at the end, so update the current rows, then insert the new rows.
						else if (rowCount < coolingGroups.Count())
						{
							// The copy protects the caller's list from the RemoveAt below.
							List<DBReadyCoolingGroup> coolingGroupsCopy = coolingGroups.ToList();
							while (rs.Read())
							{
								rs.SetInt16(rs.GetOrdinal("SmallID"), coolingGroupsCopy[0].SmallID == 0 ? idMonitor.GetNextID() : coolingGroupsCopy[0].SmallID);
								rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(coolingGroupsCopy[0].Name));
								rs.SetByte(rs.GetOrdinal("FoodTemp"), coolingGroupsCopy[0].FoodTemp);
								rs.SetFloat(rs.GetOrdinal("MinStartTemp"), coolingGroupsCopy[0].MinStartTemp);
								rs.SetFloat(rs.GetOrdinal("Stage1Temp"), coolingGroupsCopy[0].Stage1Temp);
								rs.SetFloat(rs.GetOrdinal("FinalTemp"), coolingGroupsCopy[0].FinalTemp);
								rs.SetByte(rs.GetOrdinal("Stage1Hours"), coolingGroupsCopy[0].Stage1Hours);
								rs.SetByte(rs.GetOrdinal("Stage1Mins"), coolingGroupsCopy[0].Stage1Mins);
								rs.SetByte(rs.GetOrdinal("TotalHours"), coolingGroupsCopy[0].TotalHours);
								rs.SetByte(rs.GetOrdinal("TotalMins"), coolingGroupsCopy[0].TotalMins);
								if (coolingGroupsCopy[0].Items != null && coolingGroupsCopy[0].Items.Length > 0)
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, coolingGroupsCopy[0].Items, 0, coolingGroupsCopy[0].Items.Length);
								}
								else
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
								}
								rs.Update();
								// Index 0 always holds the next unwritten group, so what remains
								// after the loop is inserted.
								coolingGroupsCopy.RemoveAt(0);
							}

							InsertRows("CoolingGroups", idMonitor.AssignSmallIDs(coolingGroupsCopy));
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
			// Keep the cached count for CoolingGroups current for the next save.
			GetTableRowCounts();
			return numRowsInserted + 1;
		}

		/// <summary>
		/// Saves/Inserts a list of CookingGroup objects into the CE Db.  Assumes caller does the HACCP checks.
		/// </summary>
		/// <param name="cookingGroups">The List of CookingGroup objects to insert/save.</param>
		/// <returns>The number of rows successfully inserted/saved as an Integer.</returns>
		public int SaveCookingGroups(List<DBReadyCookingGroup> cookingGroups)
		{
			// Lock the config for editing, and save the config first.
			Repository.Instance.Configuration.ConfigNum += 1;
			Repository.Instance.Configuration.ConfigDirty = true;
			SaveConfiguration(Repository.Instance.Configuration);

			SqlCeResultSet rs = null;
			// As with checklists, the branch depends on the cached count matching the table.
			int rowCount = TableRowCounts["CookingGroups"];
			SmallIDMonitor idMonitor = new SmallIDMonitor("CookingGroups", globalConn);

			if (rowCount == 0)
			{
				InsertRows("CookingGroups", idMonitor.AssignSmallIDs(cookingGroups));
			}
			else
			{
				try
				{
					using (SqlCeCommand cmd = new SqlCeCommand("CookingGroups", globalConn))
					{
						cmd.CommandType = System.Data.CommandType.TableDirect;
						cmd.IndexName = "PK_CookingGroups";

						rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
													ResultSetOptions.Scrollable);

						// Need to replace n rows with n rows, so update them.
						if (rowCount >= cookingGroups.Count())
						{
							foreach (DBReadyCookingGroup cookingGroup in cookingGroups)
							{
								// Cooking groups, like checklists, are matched to rows by
								// position, and a SmallID of 0 gets the next free id.
								if (rs.Read())
								{
									rs.SetInt16(rs.GetOrdinal("SmallID"), cookingGroup.SmallID == 0 ? idMonitor.GetNextID() : cookingGroup.SmallID);
									rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(cookingGroup.Name));
									if (cookingGroup.Items != null && cookingGroup.Items.Length > 0)
									{
										rs.SetBytes(rs.GetOrdinal("Items"), 0, cookingGroup.Items, 0, cookingGroup.Items.Length);
									}
									else
									{
										rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
									}
									rs.Update();
								}
							}
							// Need to remove the remaining rows.
							while (rs.Read())
							{
								rs.Delete();
							}
						}

						// Need to add rows at the end, so update the current rows, then insert the new rows.
						else if (rowCount < cookingGroups.Count())
						{
							// The copy protects the caller's list from the RemoveAt below.
							List<DBReadyCookingGroup> cookingGroupsCopy = cookingGroups.ToList();
							while (rs.Read())
							{
								rs.SetInt16(rs.GetOrdinal("SmallID"), cookingGroupsCopy[0].SmallID == 0 ? idMonitor.GetNextID() : cookingGroupsCopy[0].SmallID);
								rs.SetValue(rs.GetOrdinal("Name"), EnforceLength(cookingGroupsCopy[0].Name));
								if (cookingGroupsCopy[0].Items != null && cookingGroupsCopy[0].Items.Length > 0)
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, cookingGroupsCopy[0].Items, 0, cookingGroupsCopy[0].Items.Length);
								}
								else
								{
									rs.SetBytes(rs.GetOrdinal("Items"), 0, null, 0, 0);
								}
								rs.Update();
								// Index 0 always holds the next unwritten group, so the leftovers
								// are the ones to insert.
								cookingGroupsCopy.RemoveAt(0);
							}

							InsertRows("CookingGroups", idMonitor.AssignSmallIDs(cookingGroupsCopy));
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
			GetTableRowCounts();
			return numRowsInserted + 1;
		}

		/// <summary>
		/// Saves/Inserts a list of CookingItem objects into the CE Db.  Assumes caller does the HACCP checks.
		/// </summary>
		/// <param name="cookingItems">The List of CookingItem objects to insert/save.</param>
		/// <returns>The number of rows successfully inserted/saved as an Integer.</returns>
		public int SaveCookingItems(List<DBReadyCookingItem> cookingItems)
		{
			// Lock the config for editing, and save the config first.
			Repository.Instance.Configuration.ConfigNum += 1;
			Repository.Instance.Configuration.ConfigDirty = true;
			SaveConfiguration(Repository.Instance.Configuration);

			SqlCeResultSet rs = null;
			// As with the other tables, the branch depends on the cached count matching the table.
			int rowCount = TableRowCounts["CookingItems"];
			SmallIDMonitor idMonitor = new SmallIDMonitor("CookingItems", globalConn);

			if (rowCount == 0)
			{
				InsertRows("CookingItems", idMonitor.AssignSmallIDs(cookingItems));
			}
			else
			{
				try
				{
					using (SqlCeCommand cmd = new SqlCeCommand("CookingItems", globalConn))
					{
						cmd.CommandType = System.Data.CommandType.TableDirect;
						cmd.IndexName = "PK_CookingItems";

						rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable |
													ResultSetOptions.Scrollable);

						// Need to replace n rows with n rows, so update them.
						if (rowCount >= cookingItems.Count())
						{
							foreach (DBReadyCookingItem cookingItem in cookingItems)
							{
								if (rs.Read())
								{
									// Only SmallID is substituted when it is 0. ItemID and the
									// temperature limits are written as given.
									rs.SetInt16(rs.GetOrdinal("SmallID"), cookingItem.SmallID == 0 ? idMonitor.GetNextID() : cookingItem.SmallID);
									rs.SetInt16(rs.GetOrdinal("ItemID"), cookingItem.ItemID);
									rs.SetFloat(rs.GetOrdinal("MinTargetTemp"), cookingItem.MinTargetTemp);
									rs.SetFloat(rs.GetOrdinal("MaxTargetTemp"), cookingItem.MaxTargetTemp);
									rs.Update();
								}
							}

							// Need to remove the remaining rows.
							while (rs.Read())
							{
								rs.Delete();
							}
						}

						// Need to add rows at the end, so update the current rows, then insert the new rows.
						else if (rowCount < cookingItems.Count())
						{
							// The copy protects the caller's list from the RemoveAt below.
							List<DBReadyCookingItem> cookingItemsCopy = cookingItems.ToList();
							while (rs.Read())
							{
								rs.SetInt16(rs.GetOrdinal("SmallID"), cookingItemsCopy[0].SmallID == 0 ? idMonitor.GetNextID() : cookingItemsCopy[0].SmallID);
								rs.SetInt16(rs.GetOrdinal("ItemID"), cookingItemsCopy[0].ItemID);
								rs.SetFloat(rs.GetOrdinal("MinTargetTemp"), cookingItemsCopy[0].MinTargetTemp);
								rs.SetFloat(rs.GetOrdinal("MaxTargetTemp"), cookingItemsCopy[0].MaxTargetTemp);
								rs.Update();
								// Index 0 always holds the next unwritten item, so the leftovers
								// are inserted with assigned ids.
								cookingItemsCopy.RemoveAt(0);
							}

							InsertRows("CookingItems", idMonitor.AssignSmallIDs(cookingItemsCopy));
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
			GetTableRowCounts();
			return numRowsInserted + 1;
		}

		#endregion
	}
}
