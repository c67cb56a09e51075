/*
 * Opens a single static SQL Server Compact connection when constructed, and runs a
 * verify-and-repair pass when opening fails with a corruption error. Any open failure is rethrown
 * to the caller. After a successful open it flags the database as found, hooks process shutdown
 * events and reads table row counts. Compaction closes that shared connection, compacts the file
 * and then reopens it.
 */
using System;
using System.Data.SqlServerCe;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Shared by every instance: each constructor call replaces it, and CompactDatabase closes
        /// and reopens it.
        /// </summary>
        static SqlCeConnection globalConn = null;

        public const byte CURRENT_VERSION_MAJOR = 7;
        public const byte CURRENT_VERSION_MINOR = 0;
        public const byte CURRENT_VERSION_BUILD = 62;

        public readonly System.DateTime CURRENT_RELEASE_DATE = new System.DateTime(2023, 10, 24);

        public const byte MAX_STRING_LEN = 29;

        public const byte MAX_LONGSTRING_LEN = 135;

        public const byte GLOBAL_VIEW_SETTINGS = 1;
        public const byte REPORT_VIEW_SETTINGS = 2;

        public const int SUBWAY_REPORT_ITEM_COUNT = 20;
        int numRowsInserted;

        string connString;

		public TTDatabase(string connString)
        {
            this.connString = connString;
            globalConn = new SqlCeConnection(connString);
            try
            {
                globalConn.Open();
            }
            catch (SqlCeException ex)
            {
                // Corruption is recognised by message prefix or native error 25017; Repair runs
                // only if Verify fails, and either way the exception is still rethrown, so a
                // caller must construct again to use the repaired file.
                if(ex.Message.StartsWith("The database file may be corrupted.") || ex.NativeError == 25017)
				{
					using (SqlCeEngine engine = new SqlCeEngine(connString))
					{
						bool isValid = engine.Verify();

						// attempt a repair
						if (!isValid)
						{
							logger.Log(NLog.LogLevel.Trace, "Attempting Repair with RecoverAllPossibleRows Option");
							
							engine.Repair(null, RepairOption.RecoverAllPossibleRows);
						}
					}
				}
				else if (ex.Message.StartsWith("The path is not valid. Check the directory for the database."))
                {
                    // The database doesn't exist yet.
                    logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  Database not found.");
                }

                throw;
            }

            // This software requires a database, so if we got here, then we have found it.
            Repository.Instance.DatabaseFound = true;
            
            // Subscribed only after a successful open, since a failed open has already rethrown.
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

            GetTableRowCounts();
        }

        /// <summary>
        /// This function compacts the database to its smallest size, reclaiming the maximum amount of disk space for the user.
        /// </summary>
        public bool CompactDatabase()
        {
            bool success = true;
			using (SqlCeEngine engine = new SqlCeEngine(connString))
			{
				try
				{
					// The shared connection is closed before Compact runs, and the finally block
					// reopens it even when compaction fails.
					globalConn.Close();
					engine.Compact(null);
				}
				catch (Exception ex)
				{
					logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
					success = false;
				}
				finally
				{
					engine.Dispose();
					globalConn.Open();
				}
			}
            // False only when Close or Compact threw; an exception from reopening in finally
            // propagates instead.
            return success;
        }
    }
}
