/*
 * Brings the local SQL Server Compact database, and the settings held in Repository.Instance, up
 * to the current schema and data layout, starting from the version numbers stored in
 * Configuration. The work runs in two phases. First, a cascade of version-gated ALTER, CREATE and
 * DROP statements runs one at a time on globalConn, with each gate comparing and then advancing
 * the in-memory version fields, and a single SaveConfiguration call follows. Second, data
 * migrations run, driven by local flags set during the schema phase; they rewrite programs,
 * checklists, report templates, periodic reports, items and settings through the class's Save
 * methods. The stages for major 4 and below, 5 and 6 each end by raising VersionMajor, so the next
 * stage's test passes in the same call. Any exception stops all remaining work, is logged at Trace
 * level and makes the method return false.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Telerik.Windows.Controls;
using System.Globalization;
using System.Collections;
using System.Data.Common;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        #region Setup Database
        /// <summary>
        /// Upgrades schema and data from the stored version to 7.0.62 and returns true only if the
        /// whole sequence, including the closing flag and import refresh, finished without an
        /// exception. globalConn must be an open connection, and Repository.Instance must already
        /// hold the Configuration, settings and lists that the data phase reads, because the
        /// migrations edit those in-memory objects rather than re-reading tables. On a database
        /// already at 7.0.62 none of the version gates match, so no statement runs; the remaining
        /// steps then depend only on the Repository flags and on FirstRunDate.
        /// </summary>
        public bool VerifyVersion()
        {
            // Stays true unless the catch at the end runs; no other path sets it to false.
            bool rtnVal = true;
            // Set by any step that changes a Configuration field, so that SaveConfiguration is
            // called once after all schema steps instead of after each gate.
            bool configUpdated = false;
            // The needs… flags record which schema steps ran during this call. They start false
            // and are read only after the configuration has been saved, where each one gates a
            // data migration that fills or reshapes values for the columns and tables just added.
            bool needsVersion4_2Upgrade = false;
            bool needsP3Refresh = false;
            bool needsP5Update = false;
            bool needsP7Update = false;
            bool needsI2Update = false;
            bool needsI3Update = false;
            // Set when a database already at major 7 is below build 10; combined with
            // needsI7Update later to decide whether items need only the location-address flag.
            bool isP7Alpha = false;
            bool needsI4Update = false;
            bool needsI7Update = false;
            bool needsI8Update = false;
            bool needsI9Update = false;
            // Set for version-5 databases below build 19; it triggers the pass that gives
            // duplicate report-template SmallIDs unique values.
            bool needsTtrUpdate = false;
            // Set when StoreGroups is rebuilt for a version-7 database below build 48; the data
            // phase then clears the group id if HqMgr is enabled.
            bool _isHqMgrMigration = false;
            // Schema and data steps share this single try. The first exception skips every
            // remaining step, including SaveConfiguration if it has not yet run, so the in-memory
            // version fields can be ahead of the stored ones when false is returned.
            try
            {
                // Both flags are decided from the version as loaded, before any gate below changes
                // it. A database at major 4 or lower is marked as an older-generation upgrade,
                // which later remaps CalProgramLoadScope and carries over SFTP files. A database
                // already at exactly 7.0.62 whose FirstRunDate is older than CURRENT_RELEASE_DATE
                // is marked as a fresh install. FirstRunDate is moved to now further down, so the
                // same database fails this test on the next call.
                if (Repository.Instance.Configuration.VersionMajor < 5)
                    Repository.Instance.IsTT3_TT4Upgrade = true;
                else if (Repository.Instance.Configuration.VersionMajor == 7 && Repository.Instance.Configuration.VersionMinor2 == 0 &&
                    Repository.Instance.Configuration.VersionBuild2 == 62 && Repository.Instance.Configuration.FirstRunDate < CURRENT_RELEASE_DATE)
                    Repository.Instance.IsFreshInstall = true;
                // Stage for major 4 and below. Its gates compare VersionMinor and VersionBuild,
                // and most of them raise those fields to the gate's threshold, so one call walks
                // forward through every later gate. Example: minor 0, build 10 passes the build
                // <20, <35, <50 and <60 gates, becomes minor 1 build 0, then passes the minor-1
                // gates, and so on up to minor 40 build 5.
                if (Repository.Instance.Configuration.VersionMajor < 5)
                {
                    // Build 20 gate. Because the column is NOT NULL with DEFAULT 0, every existing
                    // Security row receives 0 (false), which keeps the constraint satisfied.
                    if (Repository.Instance.Configuration.VersionMinor < 1 && Repository.Instance.Configuration.VersionBuild < 20)
                    {
                        string cmdText = "ALTER TABLE Security ADD ReadOnlyStation bit DEFAULT 0 NOT NULL";
                        // Each statement gets its own command on the shared globalConn and
                        // executes immediately. The using block disposes the command but leaves
                        // the connection open for the next statement.
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Raising VersionBuild to this gate's threshold stops the block from
                        // running again and lets the next gate (build below 35) test against 20.
                        Repository.Instance.Configuration.VersionBuild = 20;
                        configUpdated = true;
                    }
                    // Build 35 gate: existing Configuration rows receive UserConfigNum 1 through
                    // the NOT NULL default.
                    if (Repository.Instance.Configuration.VersionMinor < 1 && Repository.Instance.Configuration.VersionBuild < 35)
                    {
                        string cmdText = "ALTER TABLE Configuration ADD UserConfigNum int DEFAULT 1 NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        Repository.Instance.Configuration.VersionBuild = 35;
                        configUpdated = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor < 1 && Repository.Instance.Configuration.VersionBuild < 50)
                    {
                        // FiscalWeekStart's default comes from the current culture's first day of
                        // week, cast to its DayOfWeek number (Sunday is 0, Monday is 1). Under a
                        // culture whose weeks start on Monday the statement becomes DEFAULT 1 NOT
                        // NULL, and existing ViewSettings rows receive 1. The value is an integer
                        // taken from an enum, so the concatenation inserts only digits into the
                        // SQL text.
                        int defalutFirstDayOffset = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                        string cmdText = "ALTER TABLE ViewSettings ADD FiscalWeekStart tinyint DEFAULT " + defalutFirstDayOffset.ToString() + " NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CommentsIndex and CommentsVisible are nullable even though they have
                        // defaults. Only the NOT NULL columns in this gate are guaranteed a value
                        // on existing rows.
                        cmdText = "ALTER TABLE ViewSettings ADD CommentsIndex tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD CommentsVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Comments is NOT NULL with a default, so existing EventData rows receive
                        // the default instead of NULL.
                        cmdText = "ALTER TABLE EventData ADD Comments NVARCHAR(30) NOT NULL DEFAULT('')";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ALTER COLUMN changes the declared size of the stored byte arrays in
                        // place. Existing ProgramElements and AssignedZones data is kept as long
                        // as it fits the new length.
                        cmdText = "ALTER TABLE Programs ALTER COLUMN ProgramElements VARBINARY(150)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Items ALTER COLUMN AssignedZones varbinary(250)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ProgramMemberType is nullable with DEFAULT 0. The 4.2 data migration
                        // later treats 0 as unset and changes it to Holding when multi-process
                        // programs stay off.
                        cmdText = "ALTER TABLE Programs ADD ProgramMemberType tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // New tables are created without a key and then given a primary key on
                        // their IDENTITY column by a second statement. The CREATE must run first
                        // because the constraint needs the table to exist.
                        cmdText = "CREATE TABLE OneItemGroups ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, ProgramID smallint DEFAULT 0, ItemID smallint DEFAULT 0, TempZoneID smallint DEFAULT 0)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE OneItemGroups ADD CONSTRAINT PK_OneItemGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ReminderAlarms is a raw byte-array column. CalendarPrograms gets the
                        // same column, together with ProgramMemberType, in the build 60 gate, so
                        // both program tables share the layout.
                        cmdText = "ALTER TABLE Programs ADD ReminderAlarms varbinary(300)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD LastImportFile nvarchar(64)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ImportDirty is NOT NULL DEFAULT 0 while LastImportFile is nullable.
                        // Existing configuration therefore starts with the flag at 0 and NULL for
                        // the file name.
                        cmdText = "ALTER TABLE Configuration ADD ImportDirty bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Existing corrective options receive Hours 2 from the NOT NULL default,
                        // while Mins is nullable. DefaultCorrectiveOptions gets the same pair just
                        // below.
                        cmdText = "ALTER TABLE CorrectiveOptions ADD Hours tinyint NOT NULL DEFAULT 2";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CorrectiveOptions ADD Mins tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DefaultCorrectiveOptions ADD Hours tinyint NOT NULL DEFAULT 2";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DefaultCorrectiveOptions ADD Mins tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableTempGroupReminders bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Marks the database as build 50 so that the program-group gate (build
                        // below 60) runs next in the same call.
                        Repository.Instance.Configuration.VersionBuild = 50;
                        configUpdated = true;
                    }
                    // Build 60 gate for program groups. When it finishes it moves the version to
                    // minor 1 build 0, which is exactly what the following VersionMinor == 1 gates
                    // test for.
                    if (Repository.Instance.Configuration.VersionMinor < 1 && Repository.Instance.Configuration.VersionBuild < 60)
                    {
                        string cmdText = "ALTER TABLE Programs ADD GroupID smallint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE ProgramGroups ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, Name nvarchar(29), LoadOnAllUnits bit NOT NULL DEFAULT 1, UnitSerialNums nvarchar(900) )";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ProgramGroups ADD CONSTRAINT PK_ProgramGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableProgramGroups bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // EventData.ProgramGroup holds the group name as text, with the same
                        // nvarchar(29) width used for ProgramGroups.Name.
                        cmdText = "ALTER TABLE EventData ADD ProgramGroup nvarchar(29)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD ProgramGroupIndex tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD ProgramGroupVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CalendarPrograms gets the two columns that Programs received in the
                        // build 50 gate, so the 4.2 migration can treat both lists alike.
                        cmdText = "ALTER TABLE CalendarPrograms ADD ProgramMemberType tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CalendarPrograms ADD ReminderAlarms varbinary(300)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD LogInScreenTitle NVARCHAR(29)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD CalProgramLoadScope tinyint DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Moving to minor 1 resets the build counter. The next gate requires
                        // VersionMinor == 1 and VersionBuild < 5, which minor 1 build 0 satisfies.
                        Repository.Instance.Configuration.VersionMinor = 1;
                        Repository.Instance.Configuration.VersionBuild = 0;
                        configUpdated = true;
                    }
                    // Minor 1 build 5 gate. The NOT NULL defaults give existing rows 0 for the new
                    // flags and InputType, and fixed hour and minute values for the two
                    // target-time column pairs.
                    if (Repository.Instance.Configuration.VersionMinor == 1 && Repository.Instance.Configuration.VersionBuild < 5)
                    {
                        string cmdText = "ALTER TABLE Configuration ADD IsSubway bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayFranchise nvarchar(29)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayAmTargetHour tinyint NOT NULL DEFAULT 9";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayAmTargetMin tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayPmTargetHour tinyint NOT NULL DEFAULT 3";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayPmTargetMin tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD IsKB bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Items.InputType becomes 0 for every existing item. The 4.2 data
                        // migration later counts items whose InputType is Keypad to decide
                        // EnableTempMethodOpts.
                        cmdText = "ALTER TABLE Items ADD InputType tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD RequireSupPin4CorrItems bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        Repository.Instance.Configuration.VersionBuild = 5;
                        configUpdated = true;
                    }
                    // Minor 1 build 15 gate. WriteOnlyStation follows the same NOT NULL DEFAULT 0
                    // pattern as ReadOnlyStation.
                    if (Repository.Instance.Configuration.VersionMinor == 1 && Repository.Instance.Configuration.VersionBuild < 15)
                    {
                        string cmdText = "ALTER TABLE Security ADD WriteOnlyStation bit DEFAULT 0 NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        Repository.Instance.Configuration.VersionBuild = 15;
                        configUpdated = true;
                    }
                    // Any database below minor 5 gets the large GlobalSettings expansion and the
                    // cooking, cooling, tilt and checklist tables, and needsVersion4_2Upgrade
                    // makes the data phase seed the new settings from existing data. Only
                    // VersionMinor changes here; VersionBuild keeps its old value. Example: minor
                    // 1 build 15 becomes minor 5 build 15, so the build 25 gate below still runs.
                    if (Repository.Instance.Configuration.VersionMinor < 5)
                    {
                        needsVersion4_2Upgrade = true;
                        // None of these GlobalSettings columns has a default, so the existing
                        // settings row holds NULL in each until something writes a value.
                        string cmdText = "ALTER TABLE GlobalSettings ADD IconBytes1 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD IconBytes2 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // EnableTempMethodOpts, EnableHoldingGroups, EnableTiltGroups and
                        // EnableMultiProcProgs are set by the 4.2 data migration, based on keypad
                        // items, equipment, tilt sets and checklists.
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableTempMethodOpts bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableMultiProcProgs bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableHoldingGroups bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableCookingGroups bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableCoolingGroups bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableTiltGroups bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD ShowCookingSessions bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD ShowCoolingSessions bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AllItemsAssignedZonesOnly bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD DownloadProcSymbols bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CookingPeriodHours here and CoolingPurgeHours below are tinyint, so any
                        // stored value must fit in 0 to 255.
                        cmdText = "ALTER TABLE GlobalSettings ADD CookingPeriodHours tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD NotifyOnPurgingCooking bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolReminderEnabled bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The cool reminder interval and duration are smallint (−32768 to 32767),
                        // while brightness is tinyint (0 to 255).
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolReminderInterval smallint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolReminderDuration smallint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolReminderBrightness tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolingPurgeHours tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD NotifyOnPurgingCooling bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CoolReheatOptTemp is filled in the data phase with 165 or 73.89,
                        // depending on the temperature unit.
                        cmdText = "ALTER TABLE GlobalSettings ADD CoolReheatOptTemp real";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableAutoEmail bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailProvider tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The email server and account fit 48 characters. EmailToAddress starts at
                        // 248 and is widened to 750 in the build 76 gate.
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailServer nvarchar(48)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailPort int";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailAccount nvarchar(48)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // UseSsl and UseWindowsCredentials are nullable bits with no default, so
                        // the existing settings row holds NULL for both.
                        cmdText = "ALTER TABLE GlobalSettings ADD UseSsl bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD UseWindowsCredentials bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailToAddress nvarchar(248)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The dynamic groups and checklists store their member lists in
                        // varbinary(600) Items columns. Each dynamic table is keyed by IDENTITY
                        // and linked by a ProgramID column that defaults to 0.
                        cmdText = "CREATE TABLE DynamicTiltGroups ( ID int NOT NULL IDENTITY (1,1), ProgramID smallint DEFAULT 0, MinInitialTemp real DEFAULT 0, MaxInitialTemp real DEFAULT 0, Hours tinyint DEFAULT 0, Mins tinyint DEFAULT 1, Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DynamicTiltGroups ADD CONSTRAINT PK_DynamicTiltGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Checklists.Items is filled by the 4.2 migration with the SmallIDs of the
                        // checklist items assigned to each checklist.
                        cmdText = "ALTER TABLE Checklists ADD Items varbinary(600)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE DynamicChecklists ( ID int NOT NULL IDENTITY (1,1), ProgramID smallint DEFAULT 0, Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DynamicChecklists ADD CONSTRAINT PK_DynamicChecklists PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CookingItems holds a target temperature range per item in two real
                        // columns, both defaulting to 0.
                        cmdText = "CREATE TABLE CookingItems ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, ItemID smallint DEFAULT 0, MinTargetTemp real DEFAULT 0, MaxTargetTemp real DEFAULT 0)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CookingItems ADD CONSTRAINT PK_CookingItems PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE CookingGroups ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, Name nvarchar(29), Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CookingGroups ADD CONSTRAINT PK_CookingGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE DynamicCookingGroups ( ID int NOT NULL IDENTITY (1,1), ProgramID smallint DEFAULT 0, Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DynamicCookingGroups ADD CONSTRAINT PK_DynamicCookingGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // RequireSuperPin defaults to 1, so rows inserted without that column
                        // receive 1.
                        cmdText = "CREATE TABLE CoolingOptions ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, Name nvarchar(29), RequireSuperPin bit NOT NULL DEFAULT 1, Directive nvarchar(135), Description nvarchar(135))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CoolingOptions ADD CONSTRAINT PK_CoolingOptions PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // CoolingGroups stores a two-stage rule per group: a start temperature, a
                        // stage-1 temperature and time, and a final temperature and total time.
                        // DynamicCoolingGroups repeats the same fields keyed by ProgramID.
                        cmdText = "CREATE TABLE CoolingGroups ( ID int NOT NULL IDENTITY (1,1), SmallID smallint DEFAULT 0, Name nvarchar(29), FoodTemp tinyint NOT NULL DEFAULT 0, MinStartTemp real, Stage1Temp real, FinalTemp real, Stage1Hours tinyint, Stage1Mins tinyint, TotalHours tinyint, TotalMins tinyint, Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE CoolingGroups ADD CONSTRAINT PK_CoolingGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE DynamicCoolingGroups ( ID int NOT NULL IDENTITY (1,1), ProgramID smallint DEFAULT 0, FoodTemp tinyint DEFAULT 0, MinStartTemp real, Stage1Temp real, FinalTemp real, Stage1Hours tinyint, Stage1Mins tinyint, TotalHours tinyint, TotalMins tinyint, Items varbinary(600))";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DynamicCoolingGroups ADD CONSTRAINT PK_DynamicCoolingGroups PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The two event-colour columns are NOT NULL with named-colour defaults, so
                        // existing ViewSettings rows receive a colour rather than NULL.
                        cmdText = "ALTER TABLE ViewSettings ADD CookingEventsColor nvarchar(25) NOT NULL DEFAULT 'Firebrick'";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD CoolingEventsColor nvarchar(25) NOT NULL DEFAULT 'SteelBlue'";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        // Only the minor number moves to 5; the build number is left as described
                        // for this gate.
                        Repository.Instance.Configuration.VersionMinor = 5;
                        configUpdated = true;
                    }
                    // Minor 5 build 25 gate: auto-report and auto-import settings, checklist
                    // answer pools, and report and import dates. needsI2Update makes the data
                    // phase fill AnswerIndex and AnswerPoolStr for existing checklist items.
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 25)
                    {
                        needsI2Update = true;
                        // IconBytes3 and IconBytes4 are later copied into a converted periodic
                        // report; IconBytes5 and IconBytes6 are added alongside them.
                        string cmdText = "ALTER TABLE GlobalSettings ADD IconBytes3 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD IconBytes4 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD IconBytes5 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD IconBytes6 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The auto-report columns added here are read by the report-template
                        // refresh, which turns an enabled interval report into PeriodicReports
                        // rows. None has a default.
                        cmdText = "ALTER TABLE GlobalSettings ADD DisableAutoReport bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportAfterSync bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportAtInterval bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportDaily bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportWeekly bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportMonthly bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportCurrent bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Times are stored as an hour, a minute and a separate AM flag (12-hour
                        // form). Converted periodic reports keep the same split in ReportHour,
                        // ReportMin and AMReport.
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportHour tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportMin tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportAM bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportMonthWeekIndex tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportWeekday tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportDayType tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The save and cloud paths are nvarchar(255). A converted periodic report
                        // copies AutoReportLocalPath and AutoReportCloudPath into LocalSavePath
                        // and CloudSavePath, which have the same width.
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportSave bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportLocalPath nvarchar(255)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportCloudPath nvarchar(255)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportCloud bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportLocal bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The Email…View and Save…View flags choose which views the old auto
                        // report covered. The refresh reads EmailReportView, EmailSupervisorView,
                        // SaveReportView and SaveSupervisorView to decide which new built-in
                        // template takes over.
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailReportView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailSupervisorView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD EmailSummaryView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SaveReportView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SaveSupervisorView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SaveSummaryView bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportSettings bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportLocal bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportCloud bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportLocalPath nvarchar(255)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportCloudPath nvarchar(255)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportUsers bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportInterval tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportHour tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportMin tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportAM bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportMonthWeekIndex tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportWeekday tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportDayType tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoEndCooking bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD Timer1Name NVARCHAR(11)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD Timer2Name NVARCHAR(11)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD Timer3Name NVARCHAR(11)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // AutoReportReminderEnabled and AutoReportReminderInterval are copied into
                        // each converted periodic report. A true flag makes the refresh mark
                        // alarms dirty.
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportReminderEnabled bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoReportReminderInterval smallint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportReminderEnabled bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD AnswerPoolStr NVARCHAR(330)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // AnswerIndex and CustomAnswer are NOT NULL with 0, so existing checklist
                        // items start at index 0 before the data phase derives AnswerIndex from
                        // Answer.
                        cmdText = "ALTER TABLE ChecklistItems ADD AnswerIndex tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD CustomAnswer bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Security ADD AutoReportSuperAccess bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        // LastReportDate and LastImportDate are NOT NULL with a fixed datetime
                        // default, so existing Configuration rows receive a definite past date.
                        cmdText = "ALTER TABLE Configuration ADD LastReportDate datetime DEFAULT '1/1/2015 12:00:00 AM' NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD LastImportDate datetime DEFAULT '1/1/2015 12:00:00 AM' NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // DownloadPending defaults to 0. At the end of this method a true value
                        // triggers RefreshUnitsNeedingImportMsg.
                        cmdText = "ALTER TABLE Configuration ADD DownloadPending bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }


                        // Advancing to 25 lets the build-70 gate run next in the same call.
                        Repository.Instance.Configuration.VersionBuild = 25;
                        configUpdated = true;
                    }

                    // Minor 5 build 70 gate. It creates ReportTemplates with one Index/Visible
                    // column pair per report column; the refresh later renumbers these templates
                    // and adds two built-in ones.
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 70)
                    {
                        // The CREATE text is split across string literals joined with +. Each
                        // literal ends with a comma and a space, so the column list stays valid
                        // once joined.
                        string cmdText = "CREATE TABLE ReportTemplates ( ID int NOT NULL IDENTITY (1,1), BaseTypeID tinyint, Name nvarchar(25), AutoSave bit, AutoEmail bit, GroupEvents bit, FilterSettings varbinary(8000), EventNumIndex tinyint, EventNumVisible bit, " +
                            "GroupNumIndex tinyint, GroupNumVisible bit, SeqNumIndex tinyint, SeqNumVisible bit, UnitSerialIndex tinyint, UnitSerialVisible bit, UnitNameIndex tinyint, UnitNameVisible bit, UserIndex tinyint, UserVisible bit, ProgramGroupIndex tinyint, ProgramGroupVisible bit, " +
                            "ProgramIndex tinyint, ProgramVisible bit, EquipmentIndex tinyint, EquipmentVisible bit, ItemIndex tinyint, ItemVisible bit, DateIndex tinyint, DateVisible bit, TimeIndex tinyint, TimeVisible bit, OutcomeIndex tinyint, OutcomeVisible bit, TempIndex tinyint, " +
                            "TempVisible bit, TempDiffIndex tinyint, TempDiffVisible bit, ZoneLimitsIndex tinyint, ZoneLimitsVisible bit, ZoneIndex tinyint, ZoneVisible bit, CommentsIndex tinyint, CommentsVisible bit)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD CONSTRAINT PK_ReportTemplates PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionBuild = 70;
                        configUpdated = true;
                    }
                    // This gate and the build 76, 80, 87 and 88 gates after it leave VersionBuild
                    // at 70, so starting from build 70 all five run in one pass. The version moves
                    // on when VersionMinor becomes 7 below.
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 71)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD SubwayAutoSave bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD SubwayAutoEmail bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 76)
                    {
                        // Widening EmailToAddress keeps the stored addresses. The same
                        // nvarchar(750) width is used later for EmailToAddress in PeriodicReports
                        // and IANotifications.
                        string cmdText = "ALTER TABLE GlobalSettings ALTER COLUMN EmailToAddress nvarchar(750)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 80)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD AutoImportAutoImport bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportAutoReport bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD AutoImportSubtitle bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Security ADD AutoImportSuperAccess bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 87)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD TiltTempReminderEnabled bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD TiltTempReminderInterval smallint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // SftpEnabled is the flag the older-generation upgrade checks before
                        // carrying SFTP files over.
                        cmdText = "ALTER TABLE GlobalSettings ADD SftpEnabled bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 5 && Repository.Instance.Configuration.VersionBuild < 88)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD TiltEnableActiveTemps bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Dynamic tilt groups get a reminder switch defaulting to 0 and a reminder
                        // interval defaulting to 60.
                        cmdText = "ALTER TABLE DynamicTiltGroups ADD EnableTempReminders bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE DynamicTiltGroups ADD TempReminderMins smallint DEFAULT 60";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // TiltSets gets the same pair of reminder columns as DynamicTiltGroups,
                        // with identical defaults.
                        cmdText = "ALTER TABLE TiltSets ADD EnableTempReminders bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE TiltSets ADD TempReminderMins smallint DEFAULT 60";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // Any database below minor 7 adds answer-type and numeric-range columns to
                    // ChecklistItems and moves to minor 7 build 0. needsP7Update lets the data
                    // phase set AnswerType to Custom for items with CustomAnswer set.
                    if (Repository.Instance.Configuration.VersionMinor < 7)
                    {
                        needsP7Update = true;
                        // AnswerType is NOT NULL DEFAULT 0, so existing checklist items start at 0
                        // until the P7 migration changes the items with CustomAnswer.
                        string cmdText = "ALTER TABLE ChecklistItems ADD AnswerType tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD NumericUnits nvarchar(10)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // NumericMin and NumericMax default to −9999 and 9999, a symmetric range
                        // that fits in smallint (−32768 to 32767).
                        cmdText = "ALTER TABLE ChecklistItems ADD NumericMin smallint DEFAULT -9999";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD NumericMax smallint DEFAULT 9999";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        // Resetting VersionBuild to 0 opens the VersionMinor == 7, build below 1
                        // gate that follows.
                        Repository.Instance.Configuration.VersionMinor = 7;
                        Repository.Instance.Configuration.VersionBuild = 0;
                        configUpdated = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 7 && Repository.Instance.Configuration.VersionBuild < 1)
                    {
                        // GlobalSettings.ProbeType is a bit here, whereas HandheldUnits.ProbeType,
                        // added at the end of this stage, is a tinyint.
                        string cmdText = "ALTER TABLE GlobalSettings ADD ProbeType bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // LastCalProgLoadRefresh is NOT NULL with a fixed past default, so
                        // existing Configuration rows receive a definite value.
                        cmdText = "ALTER TABLE Configuration ADD LastCalProgLoadRefresh datetime DEFAULT '1/1/2017 12:00:00 AM' NOT NULL";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // VerifiedBy, Question and Answer receive the index defaults 19, 20 and 21
                        // in both ViewSettings and ReportTemplates, so each new report column has
                        // its own default position.
                        cmdText = "ALTER TABLE ViewSettings ADD VerifiedByIndex tinyint DEFAULT 19";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD VerifiedByVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // EventData.VerifiedBy is NOT NULL with a default, so existing events
                        // never hold NULL in this column.
                        cmdText = "ALTER TABLE EventData ADD VerifiedBy NVARCHAR(29) NOT NULL DEFAULT('')";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD VerifiedByIndex tinyint DEFAULT 19";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD VerifiedByVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        Repository.Instance.Configuration.VersionBuild = 1;
                        configUpdated = true;
                    }
                    // Gate for minor below 8: question and answer report columns, question and
                    // answer text on events, and checklist temperature limits. It ends at minor 8
                    // build 1, so the next gate (minor 8, build below 3) still runs.
                    if (Repository.Instance.Configuration.VersionMinor < 8)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD SftpVerifiedQuesAns bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD QuestionIndex tinyint DEFAULT 20";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD QuestionVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD AnswerIndex tinyint DEFAULT 21";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD AnswerVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The width columns are NOT NULL float with 200, so existing ViewSettings
                        // rows and templates receive a fixed starting width.
                        cmdText = "ALTER TABLE ViewSettings ADD QuestionWidth float NOT NULL DEFAULT 200";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ViewSettings ADD AnswerWidth float NOT NULL DEFAULT 200";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Question and Answer text on events are nvarchar(135) and nvarchar(308);
                        // 135 is also the width of ChecklistItems.Comment, added in the next gate.
                        cmdText = "ALTER TABLE EventData ADD Question NVARCHAR(135)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE EventData ADD Answer NVARCHAR(308)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD QuestionIndex tinyint DEFAULT 20";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD QuestionVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD AnswerIndex tinyint DEFAULT 21";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD AnswerVisible bit DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD QuestionWidth float NOT NULL DEFAULT 200";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD AnswerWidth float NOT NULL DEFAULT 200";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // TempMin and TempMax give existing checklist items a range of 0 to 100
                        // through NOT NULL defaults.
                        cmdText = "ALTER TABLE ChecklistItems ADD TempMin real NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD TempMax real NOT NULL DEFAULT 100";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionMinor = 8;
                        Repository.Instance.Configuration.VersionBuild = 1;
                        configUpdated = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor == 8 && Repository.Instance.Configuration.VersionBuild < 3)
                    {
                        // RequireUpload is NOT NULL DEFAULT 0, so existing corrective options
                        // receive 0.
                        string cmdText = "ALTER TABLE CorrectiveOptions ADD RequireUpload bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD Comment NVARCHAR(135)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionBuild = 3;
                        configUpdated = true;
                    }
                    // needsP5Update later writes a default ProgGroupsTitle into the new nullable
                    // column.
                    if (Repository.Instance.Configuration.VersionMinor == 8 && Repository.Instance.Configuration.VersionBuild < 5)
                    {
                        needsP5Update = true;
                        string cmdText = "ALTER TABLE GlobalSettings ADD ProgGroupsTitle nvarchar(29)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ChecklistItems ADD AlertUser bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Existing checklist items receive LogAnswer 1 and AlertUser 0 from the
                        // NOT NULL defaults.
                        cmdText = "ALTER TABLE ChecklistItems ADD LogAnswer bit NOT NULL DEFAULT 1";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ConditionalQuestions is a byte array with no default, so existing items
                        // hold NULL.
                        cmdText = "ALTER TABLE ChecklistItems ADD ConditionalQuestions varbinary(150)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        Repository.Instance.Configuration.VersionBuild = 5;
                        configUpdated = true;
                    }
                    // Any database below minor 40 build 5 adds the cloud-registration columns and
                    // moves to minor 40 build 5. Example: minor 8 build 5 passes because 8 < 40.
                    if (Repository.Instance.Configuration.VersionMinor < 40 || (Repository.Instance.Configuration.VersionMinor == 40 && Repository.Instance.Configuration.VersionBuild < 5))
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD TempCloudRegistered bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD TempCloudName nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD TempCloudOwner nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD TempCloudUUID nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // TempCloudToken starts at nvarchar(50). The version-5 stage widens it to
                        // nvarchar(200), and the needsI8Update migration clears the stored
                        // registration.
                        cmdText = "ALTER TABLE GlobalSettings ADD TempCloudToken nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionMinor = 40;
                        Repository.Instance.Configuration.VersionBuild = 5;
                        configUpdated = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor < 0 || Repository.Instance.Configuration.VersionBuild < 62)
                    {
                        if (Repository.Instance.Configuration.VersionMinor <= 0)
                        {
                            Repository.Instance.Configuration.VersionMinor = 0;
                            Repository.Instance.Configuration.VersionBuild = 62;
                            configUpdated = true;
                        }
                    }

                    // The statements from here to the end of this stage run for every database
                    // that enters the stage, whatever its minor and build. They add the Bluetooth,
                    // dirty-flag, handheld-unit and second version-pair columns, then stamp the
                    // version as 5.0.0.
                    string cmdTextGeneral = "ALTER TABLE Security ADD BluetoothSuperAccess bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE GlobalSettings ADD Bluetooth bit";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // VersionMajor, VersionMinor2 and VersionBuild2 are the columns the later
                    // stages test. They are added here with DEFAULT 0, and the in-memory values
                    // set at the end of the stage are what SaveConfiguration writes into them.
                    cmdTextGeneral = "ALTER TABLE Configuration ADD VersionMajor tinyint DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD VersionMinor2 tinyint DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD VersionBuild2 tinyint DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // The Configuration dirty flags and the matching HandheldUnits flags are NOT
                    // NULL DEFAULT 0, so existing rows start at 0.
                    cmdTextGeneral = "ALTER TABLE Configuration ADD ConfigDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD GenSetsDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD UsersDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD LastDbBackup datetime DEFAULT '1/1/2000 12:00:00 AM' NOT NULL";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD VersionMajor tinyint NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD ProbeType tinyint NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // The Bluetooth name, address and device id are nullable text, so existing
                    // units hold NULL until values are written.
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD BluetoothName nvarchar(30)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD BluetoothAddress nvarchar(20)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD BluetoothDeviceId nvarchar(75)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // Existing units receive IsPaired 0, while LastPairedDate has no default and
                    // holds NULL.
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD IsPaired bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD LastPairedDate datetime";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD ConfigDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD GenSetsDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD UsersDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE HandheldUnits ADD StringsDirty bit NOT NULL DEFAULT 0";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // EventData.UnitSerial is nullable, so events recorded before this stage hold
                    // NULL.
                    cmdTextGeneral = "ALTER TABLE EventData ADD UnitSerial NVARCHAR(10)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Stamps the result of the stage. VersionMinor and VersionBuild keep their
                    // last values while the second pair starts at 0 and 0, which is exactly what
                    // the version-5 gates test.
                    Repository.Instance.Configuration.VersionMajor = 5;
                    Repository.Instance.Configuration.VersionMinor2 = 0;
                    Repository.Instance.Configuration.VersionBuild2 = 0;
                    configUpdated = true;
                }
                // Version-5 stage, also reached in the same call straight after the stage above.
                // Every gate requires VersionMinor2 < 1 and compares VersionBuild2 with a
                // threshold; only the first two raise VersionBuild2, so from build 7 each later
                // gate with a higher threshold runs. Example: VersionBuild2 14 skips the build 6,
                // 7, 13 and 14 gates and runs build 19 onward.
                if (Repository.Instance.Configuration.VersionMajor == 5)
                {
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 6)
                    {
                        // Both encryption flags are nullable bits with no default.
                        string cmdText = "ALTER TABLE GlobalSettings ADD LowEncryption bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD HighEncryption bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionBuild2 = 6;
                        configUpdated = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 7)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD HideSupervisorData bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // ViewScope is NOT NULL DEFAULT 0. The refresh sets the two built-in
                        // templates to Scope.Week or Scope.Day explicitly.
                        cmdText = "ALTER TABLE ReportTemplates ADD ViewScope tinyint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD ForPublicView bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD HideSupervisorData bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE ReportTemplates ADD UseVerification bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // SortSettings is a nullable byte array, so existing templates hold NULL.
                        cmdText = "ALTER TABLE ReportTemplates ADD SortSettings varbinary(1000)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }

                        Repository.Instance.Configuration.VersionBuild2 = 7;
                        configUpdated = true;
                    }
                    // This gate adds DeviceSuperAccess without raising VersionBuild2. From here on
                    // the version-5 gates only add schema, and the stage ends by setting 6.0.0.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 13)
                    {
                        string cmdText = "ALTER TABLE Security ADD DeviceSuperAccess bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // needsP3Refresh triggers the report-template rebuild in the data phase, which
                    // fills the SmallID column added here: 1 and 2 for the built-in templates, 3
                    // upward for existing ones. The PeriodicReports table created here receives
                    // the converted auto-report schedule.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 14)
                    {
                        needsP3Refresh = true;
                        string cmdText = "ALTER TABLE ReportTemplates ADD SmallID smallint NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // LastReportDate in PeriodicReports defaults to a far-future date, and the
                        // data phase calls ResetReportDates on each converted report before saving
                        // it.
                        cmdText = "CREATE TABLE PeriodicReports ( ID int NOT NULL IDENTITY (1,1), Enabled bit NOT NULL, TargetTemplates varbinary(250), ReportInterval tinyint NOT NULL, CurrentData bit NOT NULL, ReportHour tinyint, ReportMin tinyint, AMReport bit NOT NULL, DailyStartHour tinyint, " +
                            "DailyStartMin tinyint, DailyStartAM bit NOT NULL, DailyEndHour tinyint, DailyEndMin tinyint, DailyEndAM bit NOT NULL, Weekday tinyint, WeekIndex tinyint, DayType tinyint, IncludeSupervisorData bit NOT NULL, IncludeEmptyReport bit NOT NULL, ReminderEnabled bit NOT NULL, ReminderInterval smallint, " +
                            "EmailReport bit NOT NULL, EmailToAddress nvarchar(750), SaveReport bit NOT NULL, LocalSavePath nvarchar(255), CloudSavePath nvarchar(255), SaveToCloud bit NOT NULL, IconBytes3 varbinary(96), IconBytes4 varbinary(96), LastReportDate datetime DEFAULT '1/1/2099 12:00:00 AM' NOT NULL )";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE PeriodicReports ADD CONSTRAINT PK_PeriodicReports PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // A single ALTER TABLE can add several comma-separated columns; both
                        // HandheldUnits flags here are NOT NULL DEFAULT 0.
                        cmdText = "ALTER TABLE HandheldUnits ADD AlarmsDirty bit NOT NULL DEFAULT 0, PinsDirty bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // No schema change here. needsTtrUpdate schedules the data-phase pass that
                    // gives duplicate report-template SmallIDs unique values and updates the
                    // periodic reports that target them.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 19)
                    {
                        needsTtrUpdate = true;
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 20)
                    {
                        // AppScale is real NOT NULL DEFAULT 1, so existing settings receive a
                        // scale factor of 1.
                        string cmdText = "ALTER TABLE GlobalSettings ADD AppScale real NOT NULL DEFAULT 1";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 22)
                    {
                        // Several IANotifications columns, LastIanEvaluation among them, are NOT
                        // NULL without a default, so every insert must supply them.
                        string cmdText = "CREATE TABLE IANotifications ( ID int NOT NULL IDENTITY (1,1), Enabled bit NOT NULL, Weekdays varbinary(50), StartHour tinyint NOT NULL, StartMin tinyint NOT NULL, StartAM bit NOT NULL, EndHour tinyint NOT NULL, EndMin tinyint NOT NULL, " +
                            "EndAM bit NOT NULL, MinimumActivity smallint, TargetTemplateId smallint, SendEmail bit NOT NULL, EmailToAddress nvarchar(750), SendTxtMsg bit NOT NULL, SmsNumbers varbinary(2000), LastIanEvaluation datetime NOT NULL )";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE IANotifications ADD CONSTRAINT PK_IANotifications PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD IsPrepNTemp bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD StartCookWhenBelowTemp bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // needsI9Update makes the data phase turn the monitor on for all seven
                    // weekdays, use the machine name as the station id, and save two default
                    // shifts into the table created here.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 24)
                    {
                        needsI9Update = true;
                        // The shift table stores start, end and cutoff as an hour, a minute and an
                        // AM flag, all NOT NULL without defaults, so every inserted shift must
                        // supply them.
                        string cmdText = "CREATE TABLE VeltadorMonitorShifts ( ID int NOT NULL IDENTITY (1,1), Name nvarchar(29), StartHour tinyint NOT NULL, StartMin tinyint NOT NULL, StartAM bit NOT NULL, EndHour tinyint NOT NULL, EndMin tinyint NOT NULL, EndAM bit NOT NULL, " +
                            "MinTemps smallint, MinAnswers smallint, CutoffHour tinyint NOT NULL, CutoffMin tinyint NOT NULL, CutoffAM bit NOT NULL, DesiredTemps smallint, DesiredAnswers smallint )";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE VeltadorMonitorShifts ADD CONSTRAINT PK_VeltadorMonitorShifts PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The monitor weekday switches are added nullable with no default;
                        // needsI9Update then sets all of them to true.
                        cmdText = "ALTER TABLE GlobalSettings ADD EnableVeltadorMonitor bit, VeltadorMonitorMonday bit, VeltadorMonitorTuesday bit, VeltadorMonitorWednesday bit, VeltadorMonitorThursday bit, VeltadorMonitorFriday bit, " +
                            "VeltadorMonitorSaturday bit, VeltadorMonitorSunday bit, VeltadorMonitorStationId nvarchar(30), VeltadorMonitorUseMachName bit, VeltadorMonitorRefreshInterval tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 25)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD AutoImportEmailAcct bit NOT NULL DEFAULT 0, AutoImportIan bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 31)
                    {
                        // Items.IsLocal is NOT NULL DEFAULT 0, so existing items receive 0.
                        // LocalItems keeps program and zone as nvarchar(29) text.
                        string cmdText = "ALTER TABLE Items ADD IsLocal bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE LocalItems ( ID int NOT NULL IDENTITY (1,1), Name nvarchar(29), InputType tinyint NOT NULL DEFAULT 0, Program nvarchar(29), " +
                            "ProgMemberType tinyint NOT NULL DEFAULT 0, Zone nvarchar(29), MinCookTemp real, MaxCookTemp real )";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE LocalItems ADD CONSTRAINT PK_LocalItems PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 33)
                    {
                        string cmdText = "ALTER TABLE GlobalSettings ADD IsRawTemp bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 47)
                    {
                        // MachineName is nullable text, so existing configuration holds NULL until
                        // a value is written.
                        string cmdText = "ALTER TABLE Configuration ADD MachineName nvarchar(64)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE GlobalSettings ADD ProgRemAlarmWeekdays tinyint NOT NULL DEFAULT 127";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 55)
                    {
                        // BTAutoOff defaults to 1, unlike most flags in this stage, so existing
                        // settings receive 1.
                        string cmdText = "ALTER TABLE GlobalSettings ADD BTAutoOff bit NOT NULL DEFAULT 1";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 61)
                    {
                        string cmdText = "ALTER TABLE Security ADD NewSecurityEvents bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }

                    // These last steps run for every database in the version-5 stage:
                    // needsI8Update is set, the token column is widened, and the version becomes
                    // 6.0.0.
                    needsI8Update = true;
                    string cmdTextGeneral3 = "ALTER TABLE GlobalSettings ALTER COLUMN TempCloudToken nvarchar(200)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral3, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }

                    Repository.Instance.Configuration.VersionMajor = 6;
                    Repository.Instance.Configuration.VersionMinor2 = 0;
                    Repository.Instance.Configuration.VersionBuild2 = 0;

                    configUpdated = true;
                }
                // Version-6 stage, using the same gate pattern with VersionMinor2 < 1 and rising
                // VersionBuild2 thresholds. None of these gates changes VersionBuild2, so starting
                // from VersionBuild2 0 all six run.
                if (Repository.Instance.Configuration.VersionMajor == 6)
                {
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 7)
                    {
                        // Demo settings: IsDemoMode and AutoClearDemoData default to 0 and
                        // AutoClearCount to 20, all NOT NULL.
                        string cmdText = "ALTER TABLE GlobalSettings ADD IsDemoMode bit NOT NULL DEFAULT 0, AutoClearDemoData bit NOT NULL DEFAULT 0, AutoClearCount smallint NOT NULL DEFAULT 20";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 15)
                    {
                        // Existing settings receive TempStabilityElapsedTime 35 and IsFactCalMode
                        // 0.
                        string cmdText = "ALTER TABLE GlobalSettings ADD IsFactCalMode bit NOT NULL DEFAULT 0, TempStabilityElapsedTime smallint NOT NULL DEFAULT 35";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Existing handheld units receive PairedCount 1, GotUnitPropsCount 0 and
                        // IsVeltadorBleName 0.
                        cmdText = "ALTER TABLE HandheldUnits ADD PairedCount smallint NOT NULL DEFAULT 1, GotUnitPropsCount tinyint NOT NULL DEFAULT 0, IsVeltadorBleName bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 21)
                    {
                        string cmdText = "ALTER TABLE ChecklistItems ADD AllowUndoOpt bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 35)
                    {
                        // ReverseChronoOrder defaults to 0 for existing view settings; the
                        // fresh-install step near the end sets it to true in AdminSettings.
                        string cmdText = "ALTER TABLE ViewSettings ADD ReverseChronoOrder bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // Adapters is created here and the build 51 gate adds DeviceId to it, so these
                    // two gates must stay in this order.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 43)
                    {
                        string cmdText = "CREATE TABLE Adapters (ID int NOT NULL IDENTITY (1,1), Address nvarchar(12), DateDetected datetime)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Adapters ADD CONSTRAINT PK_Adapters PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 51)
                    {
                        // IsFirstRun6_0_51 records that this call crossed build 51.
                        // VersionHistory's columns (ID, Version, DateFirstRun and FreshInstall,
                        // plus DateTermsAccepted added in the version-7 stage) line up with the
                        // five arguments given to each VersionRecord later in this method.
                        Repository.Instance.IsFirstRun6_0_51 = true;
                        string cmdText = "ALTER TABLE GlobalSettings ADD TiltShowExpTime bit NOT NULL DEFAULT 0";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE VersionHistory (ID int NOT NULL IDENTITY (1,1), Version nvarchar(12), DateFirstRun datetime, FreshInstall bit NOT NULL DEFAULT 0)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE VersionHistory ADD CONSTRAINT PK_VersionHistory PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Adds DeviceId to the Adapters table created by the build 43 gate.
                        cmdText = "ALTER TABLE Adapters ADD DeviceId nvarchar(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }


                    // Every database in the version-6 stage runs the remaining statements.
                    // needsI7Update is set, the label, category, security, user-colour,
                    // label-default and group columns and tables are added, and the version
                    // becomes 7.0.0. The data phase then turns on TempTakerEnabled and sets label
                    // options on every item.
                    needsI7Update = true;
                    string cmdTextGeneral = "ALTER TABLE GlobalSettings ADD IsPrepPal bit, PrepPalEnabled bit, TempTakerEnabled bit";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // The label and nutrition columns added to Items are nullable with no default.
                    // Existing items hold NULL in them until the needsI7Update migration saves
                    // each item.
                    cmdTextGeneral = "ALTER TABLE Items ADD LabelType tinyint, LabelHeader nvarchar(100), Footnote nvarchar(200), FootnoteAlign tinyint, ImageUrl nvarchar(255), " +
                        "IsLandscape bit, IsSplit bit, NutriFormat tinyint, InclPreppedBy bit, HighlightUseBy bit, LifeMos tinyint, LifeDays tinyint, LifeHours tinyint, EndOfDay bit, EndOfShift bit, UseByFocus tinyint, AlertOnExp bit, " +
                        "AlertBeforeExp bit, AlertDays tinyint, AlertHours tinyint, AlertMins tinyint, PrepByTag nvarchar(50), PrepByLgFont bit, UseByTag nvarchar(40), EnjoyThru bit, Price nvarchar(30), SKU nvarchar(16), " +
                        "Ingredients nvarchar(4000), IngLgFont bit, IngAlign tinyint, Warning nvarchar(500), WarningBold bit, WarningAlign tinyint, Weight nvarchar(20), WeightBold bit, WeightAlign tinyint, Instructions nvarchar(500), " +
                        "InstLgFont bit, InstAlign tinyint, AutoCalculateDV bit, Servings nvarchar(20), ServSize nvarchar(25), Calories nvarchar(5), TotalFat nvarchar(5), TotalFatDV nvarchar(5), SatFat nvarchar(5), " +
                        "SatFatDV nvarchar(5), TransFat nvarchar(5), Cholesterol nvarchar(5), CholesDV nvarchar(5), Sodium nvarchar(5), SodiumDV nvarchar(5), TotalCarb nvarchar(5), TotalCarbDV nvarchar(5), Fiber nvarchar(5), " +
                        "FiberDV nvarchar(5), Sugars nvarchar(5), AddSugars nvarchar(5), AddSugarsDV nvarchar(5), Protein nvarchar(5), VitD nvarchar(5), VitDDV nvarchar(5), Calcium nvarchar(5), CalciumDV nvarchar(5), " +
                        "Iron nvarchar(5), IronDV nvarchar(5), Potassium nvarchar(5), PotassiumDV nvarchar(5)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // Widening Categories.Name keeps the existing names.
                    cmdTextGeneral = "ALTER TABLE Categories ALTER COLUMN Name nvarchar(60)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // Categories gain an image URL, a byte-array member list and a Hide flag, all
                    // nullable. The needsI7Update migration then calls SaveCategories with an
                    // empty list.
                    cmdTextGeneral = "ALTER TABLE Categories ADD ImageUrl nvarchar(255), Items varbinary(600), Hide bit";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // The new Security flags have no defaults. The needsI7Update migration copies
                    // ImportExportSuperAccess into HelpSuperAccess.
                    cmdTextGeneral = "ALTER TABLE Security ADD EditModeSuperAccess bit, PrinterSuperAccess bit, HelpSuperAccess bit, AutoLogOff bit, AutoLogOffSecs int";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // PrinterSettings is created here, but the version-7 gate for builds below 12
                    // drops it and creates Printers. A database moving from version 6 to 7 in one
                    // call therefore creates and drops it in the same pass.
                    cmdTextGeneral = "CREATE TABLE PrinterSettings (ID int NOT NULL IDENTITY (1,1), DT2xHorzAlign int NOT NULL DEFAULT 5)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE PrinterSettings ADD CONSTRAINT PK_PrinterSettings PRIMARY KEY (ID)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Users ADD ColorInt int";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // LabelDefaults is keyed by TypeID with no IDENTITY, so every insert must
                    // supply the key. Most of its flags and numbers are NOT NULL DEFAULT 0, with
                    // EnjoyThru defaulting to 1.
                    cmdTextGeneral = "CREATE TABLE LabelDefaults (TypeID int NOT NULL, LabelHeader nvarchar(100), Footnote nvarchar(200), FootnoteAlign tinyint NOT NULL DEFAULT 0, ImageUrl nvarchar(255), " +
                        "IsLandscape bit NOT NULL DEFAULT 0, IsSplit bit NOT NULL DEFAULT 0, NutriFormat tinyint NOT NULL DEFAULT 0, InclPreppedBy bit NOT NULL DEFAULT 0, HighlightUseBy bit NOT NULL DEFAULT 0, " +
                        "LifeMos tinyint NOT NULL DEFAULT 0, LifeDays tinyint NOT NULL DEFAULT 0, LifeHours tinyint NOT NULL DEFAULT 0, EndOfDay bit NOT NULL DEFAULT 0, EndOfShift bit NOT NULL DEFAULT 0, UseByFocus tinyint NOT NULL DEFAULT 0, " +
                        "AlertOnExp bit NOT NULL DEFAULT 0, AlertBeforeExp bit NOT NULL DEFAULT 0, AlertDays tinyint NOT NULL DEFAULT 0, AlertHours tinyint NOT NULL DEFAULT 0, AlertMins tinyint NOT NULL DEFAULT 0, PrepByTag nvarchar(50), " +
                        "PrepByLgFont bit NOT NULL DEFAULT 0, UseByTag nvarchar(40), EnjoyThru bit NOT NULL DEFAULT 1, Price nvarchar(30), SKU nvarchar(16), Ingredients nvarchar(4000), IngLgFont bit NOT NULL DEFAULT 0, IngAlign tinyint NOT NULL DEFAULT 0, " +
                        "Warning nvarchar(500), WarningBold bit NOT NULL DEFAULT 0, WarningAlign tinyint NOT NULL DEFAULT 0, Weight nvarchar(20), WeightBold bit NOT NULL DEFAULT 0, WeightAlign tinyint NOT NULL DEFAULT 0, Instructions nvarchar(500), " +
                        "InstLgFont bit NOT NULL DEFAULT 0, InstAlign tinyint NOT NULL DEFAULT 0, AutoCalculateDV bit NOT NULL DEFAULT 0, Servings nvarchar(20), ServSize nvarchar(25), Calories nvarchar(5), TotalFat nvarchar(5), TotalFatDV nvarchar(5), SatFat nvarchar(5), " +
                        "SatFatDV nvarchar(5), TransFat nvarchar(5), Cholesterol nvarchar(5), CholesDV nvarchar(5), Sodium nvarchar(5), SodiumDV nvarchar(5), TotalCarb nvarchar(5), TotalCarbDV nvarchar(5), Fiber nvarchar(5), FiberDV nvarchar(5), " +
                        "Sugars nvarchar(5), AddSugars nvarchar(5), AddSugarsDV nvarchar(5), Protein nvarchar(5), VitD nvarchar(5), VitDDV nvarchar(5), Calcium nvarchar(5), CalciumDV nvarchar(5), Iron nvarchar(5), IronDV nvarchar(5), Potassium nvarchar(5), PotassiumDV nvarchar(5))";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE LabelDefaults ADD CONSTRAINT PK_LabelDefaults PRIMARY KEY (TypeID)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // GroupId is the Configuration field that the HqMgr migration later clears
                    // when HqMgr is enabled.
                    cmdTextGeneral = "ALTER TABLE Configuration ADD GroupId nvarchar(10)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE Configuration ADD SettingsNum int";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    // This first StoreGroups design has an IDENTITY key. The build 48 gate of the
                    // version-7 stage drops the table, discarding its rows, and re-creates it
                    // keyed on StoreGroupID.
                    cmdTextGeneral = "CREATE TABLE StoreGroups (ID int NOT NULL IDENTITY (1,1), GroupId nvarchar(10), GroupName nvarchar(29), DateLastDeploy datetime)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }
                    cmdTextGeneral = "ALTER TABLE StoreGroups ADD CONSTRAINT PK_StoreGroups PRIMARY KEY (ID)";
                    using (SqlCeCommand command = new SqlCeCommand(cmdTextGeneral, globalConn))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Stamps 7.0.0 so the version-7 stage below runs in the same call.
                    Repository.Instance.Configuration.VersionMajor = 7;
                    Repository.Instance.Configuration.VersionMinor2 = 0;
                    Repository.Instance.Configuration.VersionBuild2 = 0;

                    configUpdated = true;
                }
                // Version-7 stage: gates with VersionMinor2 < 1 and build thresholds from 10 to
                // 52, none of which raises VersionBuild2; the stamp to 7.0.62 happens after the
                // stage. Example: VersionBuild2 12 skips the build 10 and 12 gates and runs the
                // 16, 34, 48 and 52 gates.
                if (Repository.Instance.Configuration.VersionMajor == 7)
                {
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 10)
                    {
                        // isP7Alpha marks databases below build 10. Together with needsI7Update it
                        // decides whether items get only the location-address flag in the data
                        // phase.
                        isP7Alpha = true;
                        // Location and two address lines go on Configuration. Items and
                        // LabelDefaults get InclLocAddress, which the isP7Alpha or needsI7Update
                        // migration turns on for every item.
                        string cmdText = "ALTER TABLE Configuration ADD Location nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD Address1 nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD Address2 nvarchar(50)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Items ADD InclLocAddress bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE LabelDefaults ADD InclLocAddress bit";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // needsI3Update drives the paper-type fill for labelled items.
                    // IsPnT_AlphaUpgrade is set only when the database was already at major 7 when
                    // the call began, because needsI7Update is true exactly when the version-6
                    // stage ran in this call.
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 12)
                    {
                        needsI3Update = true;
                        if (needsI7Update == false)
                            Repository.Instance.IsPnT_AlphaUpgrade = true;

                        // Dropping PrinterSettings discards its rows. Printers replaces it, with a
                        // paper type and alignment per printer and its own IDENTITY key.
                        string cmdText = "DROP TABLE PrinterSettings";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "CREATE TABLE Printers (ID int NOT NULL IDENTITY (1,1), MacAddr nvarchar(12), PaperType tinyint NOT NULL DEFAULT 0, HorizontalAlign tinyint NOT NULL DEFAULT 0, VerticalAlign tinyint NOT NULL DEFAULT 0)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Printers ADD CONSTRAINT PK_Printers PRIMARY KEY (ID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // TargetPaper on Items is set to Continuous for labelled items by
                        // needsI3Update, or remapped by needsI4Update when needsI3Update did not
                        // run.
                        cmdText = "ALTER TABLE Items ADD TargetPaper tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE LabelDefaults ADD TargetPaper tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Footnote is widened in both Items and LabelDefaults, so the two label
                        // layouts keep the same size.
                        cmdText = "ALTER TABLE Items ALTER COLUMN Footnote nvarchar(500)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE LabelDefaults ALTER COLUMN Footnote nvarchar(500)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 16)
                    {
                        // needsI4Update turns on HideSupervisorData. When needsI3Update did not
                        // also run, it remaps stored paper-type numbers on items and printers.
                        needsI4Update = true;
                        string cmdText = "ALTER TABLE Printers ADD Darkness tinyint, Speed tinyint";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 34)
                    {
                        // DateTermsAccepted is nullable with no default, so existing
                        // version-history rows hold NULL.
                        string cmdText = "ALTER TABLE VersionHistory ADD DateTermsAccepted datetime";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 48)
                    {
                        _isHqMgrMigration = true;
                        // Drop the previous StoreGroups table
                        string cmdText = "DROP TABLE StoreGroups";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // The configuration columns added by this gate are all nullable, so
                        // existing configuration holds NULL in each until values are written.
                        cmdText = "ALTER TABLE Configuration ADD IconBytes1 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD IconBytes2 varbinary(96)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD StoreNum nvarchar(12)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD MacAddr nvarchar(12)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD SettingsUrl nvarchar(105)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD LastHqUpdate datetime";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // Re-create StoreGroups table with the new design
                        cmdText = "CREATE TABLE StoreGroups (StoreGroupID int NOT NULL DEFAULT 0, AccountID int NOT NULL DEFAULT 0, Title nvarchar(29), SettingsFile nvarchar(105), StoreCount smallint NOT NULL DEFAULT 0, LastUpdated datetime)";
                        // The new StoreGroups has no IDENTITY. StoreGroupID defaults to 0 and is
                        // the primary key, so rows must be inserted with distinct ids.
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE StoreGroups ADD CONSTRAINT PK_StoreGroups PRIMARY KEY (StoreGroupID)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    if (Repository.Instance.Configuration.VersionMinor2 < 1 && Repository.Instance.Configuration.VersionBuild2 < 52)
                    {
                        // The last group-load name and date are nullable, so existing
                        // configuration holds NULL until they are written.
                        string cmdText = "ALTER TABLE Configuration ADD LastGroupLoaded nvarchar(10)";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                        cmdText = "ALTER TABLE Configuration ADD LastGrpLoadDate datetime";
                        using (SqlCeCommand command = new SqlCeCommand(cmdText, globalConn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Stamps the final version. The outer test passes for anything below 7.0.62, and
                // the inner test limits the stamp to major 7 or lower with VersionMinor2 0.
                // Example: VersionBuild2 48 at major 7 becomes 62 and gets a VersionRecord, a
                // Trace entry and IsFreshUpdate. A database at 7.0.62 skips all of this, and one
                // with VersionMinor2 1 and VersionBuild2 5 passes the outer test but not the inner
                // one.
                if (Repository.Instance.Configuration.VersionMajor < 7 || Repository.Instance.Configuration.VersionMinor2 < 0 || Repository.Instance.Configuration.VersionBuild2 < 62)
                {
                    if (Repository.Instance.Configuration.VersionMajor <= 7 && Repository.Instance.Configuration.VersionMinor2 <= 0)
                    {
                        Repository.Instance.Configuration.VersionMajor = 7;
                        Repository.Instance.Configuration.VersionMinor2 = 0;
                        Repository.Instance.Configuration.VersionBuild2 = 62;

                        configUpdated = true;

                        // The record carries IsFreshInstall, which the test at the start sets only
                        // for databases already at 7.0.62. Such databases skip this block and get
                        // their record from the fresh-install step near the end.
                        Repository.Instance.TTDatabase.SaveVersionRecord(new VersionRecord(0, "7.0.62",
                            DateTime.Now, Repository.Instance.IsFreshInstall, new DateTime(2000, 1, 1)));
                        logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  First run after update");

                        Repository.Instance.IsFreshUpdate = true;
                    }
                }
                // FirstRunDate moves forward to now once per release. This is what stops the
                // fresh-install test at the start from matching the same database again.
                if (Repository.Instance.Configuration.FirstRunDate < CURRENT_RELEASE_DATE)
                {
                    Repository.Instance.Configuration.FirstRunDate = DateTime.Now;
                    configUpdated = true;
                }

                // One save writes every Configuration field the schema phase changed, including
                // the version numbers and FirstRunDate. It comes before the data migrations, so if
                // one of them throws, the new schema version is already stored.
                if (configUpdated)
                    SaveConfiguration(Repository.Instance.Configuration);
                // 4.2 data migration, after the large GlobalSettings expansion. It seeds the new
                // switches from existing data, sets program member types when multi-process
                // programs stay off, fills the checklist member lists, and saves global settings.
                if (needsVersion4_2Upgrade)
                {
                    // Sets the reheat temperature in the configured unit: 165 for Fahrenheit and
                    // 73.89 otherwise, which is the same temperature in Celsius: (165 − 32) × 5 /
                    // 9 = 73.888…, rounded to 73.89.
                    Repository.Instance.GlobalSettings.CoolReheatOptTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? 165f : 73.89f;
                    // Any keypad-entry item turns EnableTempMethodOpts on; with none, the loaded
                    // value is left unchanged.
                    if (Repository.Instance.Items.Where(itm => itm.InputType == InputType.Keypad).Count() > 0)
                        Repository.Instance.GlobalSettings.EnableTempMethodOpts = true;
                    // Any equipment turns on holding groups and any tilt set turns on tilt groups.
                    // Checklists is the only switch here that is set both ways.
                    if (Repository.Instance.Equipment.Count() > 0)
                        Repository.Instance.GlobalSettings.EnableHoldingGroups = true;
                    // new Tilt Groups setting
                    if (Repository.Instance.TiltSets.Count > 0)
                        Repository.Instance.GlobalSettings.EnableTiltGroups = true;
                    // checklists setting          
                    if (Repository.Instance.Checklists.Count > 0)
                        Repository.Instance.GlobalSettings.EnableChecklists = true;
                    else
                        Repository.Instance.GlobalSettings.EnableChecklists = false;

                    // EnableMultiProcProgs is turned on when holding groups, tilt groups or
                    // checklists ended up enabled; it is never turned off here.
                    if (Repository.Instance.GlobalSettings.EnableHoldingGroups || Repository.Instance.GlobalSettings.EnableTiltGroups || Repository.Instance.GlobalSettings.EnableChecklists)
                        Repository.Instance.GlobalSettings.EnableMultiProcProgs = true;

                    // With multi-process programs off, every program and calendar program whose
                    // member type is 0 becomes Holding, and the full lists, changed or not, are
                    // saved.
                    if (!Repository.Instance.GlobalSettings.EnableMultiProcProgs)
                    {
                        // The list is sized to the program count and gets one DBReady wrapper per
                        // program, which is the form SavePrograms takes.
                        List<DBReadyProgram> _updatedPrograms = new List<DBReadyProgram>(Repository.Instance.Programs.Count);
                        List<DBReadyCalendarProgram> _updatedCalPrograms;

                        foreach (Program _pro in Repository.Instance.Programs)
                        {
                            if ((byte)_pro.ProgramMemberType == 0)
                                _pro.ProgramMemberType = MemberType.Holding;

                            _updatedPrograms.Add(new DBReadyProgram(_pro));
                        }
                        // ConfigNum is lowered by one right before each batch save in this
                        // migration, one decrement per save call, including the global settings
                        // save at the end of the block.
                        Repository.Instance.Configuration.ConfigNum--;
                        SavePrograms(_updatedPrograms, true);

                        _updatedCalPrograms = new List<DBReadyCalendarProgram>(Repository.Instance.CalendarPrograms.Count);

                        foreach (CalendarProgram _pro in Repository.Instance.CalendarPrograms)
                        {
                            if ((byte)_pro.ProgramMemberType == 0)
                                _pro.ProgramMemberType = MemberType.Holding;

                            _updatedCalPrograms.Add(new DBReadyCalendarProgram(_pro));
                        }
                        Repository.Instance.Configuration.ConfigNum--;
                        SaveCalendarPrograms(_updatedCalPrograms, true);
                    }

                    // Checklists get their Items array from the links stored on checklist items.
                    // Example: item 4 assigned to checklists 1 and 2, and item 7 assigned to
                    // checklist 2, give checklist 1 [4] and checklist 2 [4, 7], in ChecklistItems
                    // order. Items whose AssignedChecklists is null are skipped, and a checklist
                    // with no assigned items gets an empty array.
                    if (Repository.Instance.Checklists.Count > 0 && Repository.Instance.ChecklistItems.Count > 0)
                    {
                        List<DBReadyChecklist> _dbReadyChecklists = new List<DBReadyChecklist>(20);
                        short[] _arrOfShorts;

                        foreach (Checklist _cklst in Repository.Instance.Checklists)
                        {
                            _arrOfShorts = Repository.Instance.ChecklistItems.Where(itm => (itm.AssignedChecklists != null)
                                && itm.AssignedChecklists.Contains(_cklst.SmallID)).Select(itm => itm.SmallID).ToArray();

                            _cklst.Items = _arrOfShorts;
                            _dbReadyChecklists.Add(new DBReadyChecklist(_cklst));
                        }
                        Repository.Instance.Configuration.ConfigNum--;
                        SaveChecklists(_dbReadyChecklists);
                    }

                    Repository.Instance.Configuration.ConfigNum--;
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                }

                // Each checklist item gets a fixed answer pool string and an AnswerIndex taken
                // from the old boolean Answer: true becomes index 0 and false becomes index 1.
                // Every item is saved, not only changed ones.
                if (needsI2Update && Repository.Instance.ChecklistItems.Count > 0)
                {
                    List<DBReadyChecklistItem> _updatedChecklistItems = new List<DBReadyChecklistItem>(250);

                    foreach (ChecklistItem _itm in Repository.Instance.ChecklistItems)
                    {
                        _itm.AnswerIndex = _itm.Answer ? (byte)0 : (byte)1;
                        _itm.AnswerPoolStr = "Yes\u0008, No";

                        _updatedChecklistItems.Add(new DBReadyChecklistItem(_itm));
                    }
                    Repository.Instance.Configuration.ConfigNum--;
                    SaveChecklistItems(_updatedChecklistItems);
                }

                // Items with CustomAnswer get AnswerType Custom. The list holds every item, but it
                // is saved only when at least one item changed.
                if (needsP7Update && Repository.Instance.ChecklistItems.Count > 0)
                {
                    List<DBReadyChecklistItem> _updatedChecklistItems = new List<DBReadyChecklistItem>(250);
                    bool _hasConfigChanging = false;

                    foreach (ChecklistItem _itm in Repository.Instance.ChecklistItems)
                    {
                        if (_itm.CustomAnswer)
                        {
                            _hasConfigChanging = true;
                            _itm.AnswerType = QuestionType.Custom;
                        }
                        _updatedChecklistItems.Add(new DBReadyChecklistItem(_itm));
                    }

                    if (_hasConfigChanging)
                    {
                        Repository.Instance.Configuration.ConfigNum--;
                        SaveChecklistItems(_updatedChecklistItems);
                    }
                }

                // Gives the new ProgGroupsTitle column a starting value and saves global settings.
                if (needsP5Update)
                {
                    Repository.Instance.GlobalSettings.ProgGroupsTitle = "Program Groups";
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                }

                // Runs only for databases that started at major 4 or lower. CalProgramLoadScope
                // values 7 and 8 become 3 and 5, and any other value is kept. With SFTP on, the
                // automatic CSV files are copied from the older product's folder into the new one;
                // SFTP is turned off when those files are missing, unreadable, or still hold the
                // unconfigured template.
                if (Repository.Instance.IsTT3_TT4Upgrade)
                {
                    if (Repository.Instance.GlobalSettings.CalProgramLoadScope == 7)
                        Repository.Instance.GlobalSettings.CalProgramLoadScope = 3;
                    else if (Repository.Instance.GlobalSettings.CalProgramLoadScope == 8)
                        Repository.Instance.GlobalSettings.CalProgramLoadScope = 5;

                    if (Repository.Instance.GlobalSettings.SftpEnabled)
                    {
                        // The destination and both sources are fixed subfolders of the common
                        // application data folder. The first source is tried, and the second only
                        // when the first does not exist.
                        DirectoryInfo _prepNTemp7CsvDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prep n Temp 7\\AutoGenCsv"));
                        // _prevVerName is reported in the log messages and is the pattern replaced
                        // inside the copied script.
                        string _prevVerName = "Temp-Taker 4";
                        DirectoryInfo _prevVerCsvDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp-Taker 4\\AutoGenCsv"));
                        if (!_prevVerCsvDir.Exists)
                        {
                            _prevVerCsvDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp-Taker 3\\AutoGenCsv"));
                            _prevVerName = "Temp-Taker 3";
                        }
                        if (_prevVerCsvDir.Exists)
                        {
                            // Any failure while copying, reading or rewriting the files lands in
                            // this inner catch, which logs it and turns SFTP off without stopping
                            // the rest of the upgrade.
                            try
                            {
                                // get config.ini
                                FileInfo[] tt4ConfigFiles = _prevVerCsvDir.GetFiles("config.ini");
                                if (tt4ConfigFiles.Length > 0)
                                {
                                    // config.ini is copied with overwrite before its content is
                                    // checked, so the copy stays in place even when the check then
                                    // disables SFTP.
                                    tt4ConfigFiles[0].CopyTo(Path.Combine(_prepNTemp7CsvDir.FullName, "config.ini"), true);
                                    // check config.ini 
                                    using (StreamReader _sr3 = tt4ConfigFiles[0].OpenText())
                                    {
                                        // Only the first line is examined; if it still names the
                                        // placeholder server, SFTP is disabled. For an empty file
                                        // ReadLine returns null, Contains then throws, and the
                                        // inner catch disables SFTP.
                                        string _s = _sr3.ReadLine();
                                        if (_s.Contains("example.server.com"))
                                        {
                                            logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  Config.ini not configured in " + _prevVerName + ". Disabling SFTP...");
                                            Repository.Instance.GlobalSettings.SftpEnabled = false;
                                        }
                                        else
                                        {
                                            //get psftpScript.src
                                            FileInfo[] _tt4PsftpFile = _prevVerCsvDir.GetFiles("psftpScript.src");
                                            // The script is copied only when the old file has
                                            // content. The rewrite below then reads whatever
                                            // script is at the destination.
                                            if (_tt4PsftpFile[0].Length > 0)
                                            {
                                                _tt4PsftpFile[0].CopyTo(Path.Combine(_prepNTemp7CsvDir.FullName, "psftpScript.src"), true);
                                            }
                                            // Reads, rewrites and writes back the destination
                                            // script in place, so the copied script points at the
                                            // new folder.
                                            StreamReader _sr = new StreamReader(Path.Combine(_prepNTemp7CsvDir.FullName, "psftpScript.src"));
                                            string _psftpScript = _sr.ReadToEnd();
                                            _sr.Close();
                                            // Folder references in the script are rewritten to the
                                            // new product folder, ignoring case. _prevVerName is used
                                            // as a regex pattern; the hyphen and space in it have
                                            // no special meaning.
                                            _psftpScript = Regex.Replace(_psftpScript, _prevVerName, "Prep n Temp 7", RegexOptions.IgnoreCase);
                                            StreamWriter _sw = new StreamWriter(Path.Combine(_prepNTemp7CsvDir.FullName, "psftpScript.src"));
                                            _sw.Write(_psftpScript);
                                            _sw.Close();
                                            // get prefix file
                                            FileInfo[] _tt4PrefixFile = _prevVerCsvDir.GetFiles("filenamePrefix.txt");
                                            // The prefix file is copied only when the old one is
                                            // non-empty; an empty one leaves any destination file
                                            // as it is.
                                            if (_tt4PrefixFile[0].Length > 0)
                                            {
                                                _tt4PrefixFile[0].CopyTo(Path.Combine(_prepNTemp7CsvDir.FullName, "filenamePrefix.txt"), true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A source folder without config.ini also turns SFTP off.
                                    logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  Config.ini not found in " + _prevVerName + " folder. Disabling SFTP...");
                                    Repository.Instance.GlobalSettings.SftpEnabled = false;
                                }
                            }
                            catch (Exception _ex)
                            {
                                logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  Exception attempting to retrieve config.ini from " + _prevVerName + ": " + _ex.ToString());
                                Repository.Instance.GlobalSettings.SftpEnabled = false;
                            }
                        }
                        else
                        {
                            logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  AutoGenCsv folder not found in TT4/TT3 folder. Disabling SFTP...");
                            Repository.Instance.GlobalSettings.SftpEnabled = false;
                        }
                    }
                }

                // Report-template refresh for databases that crossed VersionBuild2 14 in version
                // 5. The old view-level auto-report targets move onto two new built-in templates
                // inserted at the front, existing templates are renumbered from 3, and an enabled
                // interval schedule becomes one or two PeriodicReports rows.
                if (needsP3Refresh)
                {
                    GlobalSettings _g = Repository.Instance.GlobalSettings;

                    // These four flags capture whether the old interval report saved or emailed
                    // the report view or the supervisor view, and they are read before any
                    // template changes. Example: interval on, save on, SaveSupervisorView on and
                    // SaveReportView off make only _prevCurrSave true, so Supervisor View gets
                    // AutoSave and the existing templates lose theirs.
                    bool _prep4CurrSave = _g.AutoReportAtInterval && _g.AutoReportSave && _g.SaveReportView;
                    bool _prevCurrSave = _g.AutoReportAtInterval && _g.AutoReportSave && _g.SaveSupervisorView;

                    bool _prep4CurrEmail = _g.AutoReportAtInterval && _g.EnableAutoEmail && _g.EmailReportView;
                    bool _prevCurrEmail = _g.AutoReportAtInterval && _g.EnableAutoEmail && _g.EmailSupervisorView;

                    ReportTemplate _r;
                    // Existing templates get SmallID 3, 4, 5 … in list order, leaving 1 and 2 for
                    // the two templates inserted below. Templates with BaseTypeID 2 hide
                    // supervisor data and none is public. Any old view-level save or email target
                    // clears AutoSave or AutoEmail on all of them.
                    for (int i = 0; i < Repository.Instance.ReportTemplates.Count; i++)
                    {
                        _r = Repository.Instance.ReportTemplates[i];
                        if (_r.BaseTypeID == 2)
                            _r.HideSupervisorData = true;
                        _r.ForPublicView = false;
                        _r.SmallID = (short)(i + 3);
                        if (_prep4CurrSave || _prevCurrSave)
                            _r.AutoSave = false;
                        if (_prep4CurrEmail || _prevCurrEmail)
                            _r.AutoEmail = false;
                    }

                    // Two inserts at index 0: the supervisor template goes in first, then the
                    // report template is placed ahead of it. Example: with three existing
                    // templates the final order is Report View (1), Supervisor View (2), then the
                    // old ones (3, 4, 5).
                    Repository.Instance.ReportTemplates.Insert(0, new ReportTemplate(Repository.Instance.AdminSettings, true));
                    _r = Repository.Instance.ReportTemplates[0];
                    _r.Name = "Supervisor View";
                    _r.BaseTypeID = 1;
                    if (Repository.Instance.Configuration.IsSubway)
                        _r.ViewScope = Scope.Week;
                    else
                        _r.ViewScope = Scope.Day;
                    _r.ForPublicView = false;
                    _r.SmallID = 2;
                    if (_prevCurrSave)
                        _r.AutoSave = true;
                    if (_prevCurrEmail)
                        _r.AutoEmail = true;

                    // Report View is built from UserSettings with false, while Supervisor View
                    // uses AdminSettings with true; only Report View is public.
                    Repository.Instance.ReportTemplates.Insert(0, new ReportTemplate(Repository.Instance.UserSettings, false));
                    _r = Repository.Instance.ReportTemplates[0];
                    _r.Name = "Report View";
                    if (Repository.Instance.Configuration.IsSubway)
                        _r.ViewScope = Scope.Week;
                    else
                        _r.ViewScope = Scope.Day;
                    _r.ForPublicView = true;
                    _r.SmallID = 1;
                    if (_prep4CurrSave)
                        _r.AutoSave = true;
                    if (_prep4CurrEmail)
                        _r.AutoEmail = true;

                    // Templates are saved before the periodic reports are built, so the SmallIDs
                    // those reports target are already stored.
                    Repository.Instance.SaveReportTemplates();
                    Repository.Instance.BindableReportTemplates = null;

                    // Only an enabled old interval report is converted into periodic reports.
                    if (_g.AutoReportAtInterval)
                    {
                        IEnumerable<ReportTemplate> _templateSource;
                        // Chooses the template list the targets are read from: the full
                        // ReportTemplates list, unless the configuration flag tested here is set
                        // and the item count is at least the item-count constant, in which case
                        // the separate template list is used.
                        if (Repository.Instance.Configuration.IsSubway && Repository.Instance.Items.Count < SUBWAY_REPORT_ITEM_COUNT)
                            _templateSource = Repository.Instance.ReportTemplates;
                        else
                            _templateSource = Repository.Instance.Configuration.IsSubway ? Repository.Instance.SubwayReportTemplates : Repository.Instance.ReportTemplates;

                        // Targets are the SmallIDs of the templates flagged for auto-save or
                        // auto-email, sorted ascending so the two arrays can be compared element
                        // by element. Example: AutoSave on templates 4 and 1 gives [1, 4].
                        short[] _autoSaveTargets = _templateSource.Where(t => t.AutoSave).Select(t => t.SmallID).OrderBy(t => t).ToArray();
                        short[] _autoEmailTargets = _templateSource.Where(t => t.AutoEmail).Select(t => t.SmallID).OrderBy(t => t).ToArray();

                        bool _duplicatedAutoEmailEntry = false, _newReminderAlarms = false;
                        List<DBReadyPeriodicReport> _dbReadyPeriodicReports;

                        // With auto-save on, one periodic report carries the save settings. Weekly
                        // takes precedence over monthly, and when neither is set the report is
                        // daily.
                        if (_g.AutoReportSave)
                        {
                            PeriodicReport _prd1 = new PeriodicReport();

                            if (_g.AutoReportWeekly)
                            {
                                _prd1.ReportInterval = ReportInterval.Weekly;
                                _prd1.Weekday = _g.AutoReportWeekday;
                            }
                            else if (_g.AutoReportMonthly)
                            {
                                _prd1.ReportInterval = ReportInterval.Monthly;
                                _prd1.WeekIndex = _g.AutoReportMonthWeekIndex;
                                _prd1.DayType = _g.AutoReportDayType;
                            }
                            else
                            {
                                _prd1.ReportInterval = ReportInterval.Daily;
                                // The daily window runs from 12:00 AM to 11:59 PM, the whole day
                                // in 12-hour form.
                                _prd1.DailyStartHour = 12;
                                _prd1.DailyStartMin = 0;
                                _prd1.DailyStartAM = true;
                                _prd1.DailyEndHour = 11;
                                _prd1.DailyEndMin = 59;
                                _prd1.DailyEndAM = false;
                            }

                            _prd1.CurrentData = _g.AutoReportCurrent;
                            _prd1.ReportHour = _g.AutoReportHour;
                            _prd1.ReportMin = _g.AutoReportMin;
                            _prd1.AMReport = _g.AutoReportAM;
                            _prd1.IncludeEmptyReport = true;
                            _prd1.ReminderEnabled = _g.AutoReportReminderEnabled;
                            _prd1.ReminderInterval = _g.AutoReportReminderInterval;
                            if (_prd1.ReminderEnabled)
                                _newReminderAlarms = true;
                            _prd1.TargetTemplates = _autoSaveTargets;
                            _prd1.SaveReport = _g.AutoReportSave;
                            _prd1.LocalSavePath = _g.AutoReportLocalPath;
                            _prd1.SaveToCloud = _g.AutoReportCloud;
                            _prd1.CloudSavePath = _g.AutoReportCloudPath;
                            _prd1.IconBytes3 = _g.IconBytes3;
                            _prd1.IconBytes4 = _g.IconBytes4;

                            // The three display strings are built from the schedule and save
                            // fields set above.
                            _prd1.ReportIntervalStr = _prd1.BuildReportIntervalString();
                            _prd1.ReminderAlarmStr = _prd1.BuildReminderAlarmString();
                            _prd1.SaveToStr = _prd1.BuildSaveToString();

                            if (_g.EnableAutoEmail)
                            {
                                // Email shares this report only when it targets exactly the same
                                // templates. Example: save [1, 4] with email [1, 4] gives one
                                // report that both saves and emails; save [1] with email [1, 2]
                                // leaves this report save-only and marks a second, email-only
                                // report.
                                if (_autoSaveTargets.SequenceEqual(_autoEmailTargets))
                                {
                                    _prd1.EmailReport = _g.EnableAutoEmail;
                                    _prd1.EmailToAddress = _g.EmailToAddress;
                                }
                                else
                                    _duplicatedAutoEmailEntry = true;
                            }

                            // Report dates are reset after all schedule fields are set and before
                            // the report joins the in-memory list.
                            _prd1.ResetReportDates();
                            Repository.Instance.PeriodicReports.Add(_prd1);
                        }

                        // A second, email-only report is added when email was on without save, or
                        // when its targets differ from the save targets. It uses the same schedule
                        // fields and the email targets.
                        if ((_g.EnableAutoEmail && !_g.AutoReportSave) || _duplicatedAutoEmailEntry)
                        {
                            PeriodicReport _prd2 = new PeriodicReport();

                            if (_g.AutoReportWeekly)
                            {
                                _prd2.ReportInterval = ReportInterval.Weekly;
                                _prd2.Weekday = _g.AutoReportWeekday;
                            }
                            else if (_g.AutoReportMonthly)
                            {
                                _prd2.ReportInterval = ReportInterval.Monthly;
                                _prd2.WeekIndex = _g.AutoReportMonthWeekIndex;
                                _prd2.DayType = _g.AutoReportDayType;
                            }
                            else
                            {
                                _prd2.ReportInterval = ReportInterval.Daily;
                                _prd2.DailyStartHour = 12;
                                _prd2.DailyStartMin = 0;
                                _prd2.DailyStartAM = true;
                                _prd2.DailyEndHour = 11;
                                _prd2.DailyEndMin = 59;
                                _prd2.DailyEndAM = false;
                            }

                            _prd2.CurrentData = _g.AutoReportCurrent;
                            _prd2.ReportHour = _g.AutoReportHour;
                            _prd2.ReportMin = _g.AutoReportMin;
                            _prd2.AMReport = _g.AutoReportAM;
                            _prd2.IncludeEmptyReport = true;
                            _prd2.ReminderEnabled = _g.AutoReportReminderEnabled;
                            _prd2.ReminderInterval = _g.AutoReportReminderInterval;
                            if (_prd2.ReminderEnabled)
                                _newReminderAlarms = true;
                            _prd2.TargetTemplates = _autoEmailTargets;
                            _prd2.EmailReport = _g.EnableAutoEmail;
                            _prd2.EmailToAddress = _g.EmailToAddress;

                            _prd2.ReportIntervalStr = _prd2.BuildReportIntervalString();
                            _prd2.ReminderAlarmStr = _prd2.BuildReminderAlarmString();
                            _prd2.SaveToStr = _prd2.BuildSaveToString();

                            _prd2.ResetReportDates();
                            Repository.Instance.PeriodicReports.Add(_prd2);
                        }

                        // Every periodic report in memory, not only the new ones, is wrapped and
                        // saved, and the in-memory list is then set to null.
                        _dbReadyPeriodicReports = new List<DBReadyPeriodicReport>();
                        for (int r = 0; r < Repository.Instance.PeriodicReports.Count; r++)
                            _dbReadyPeriodicReports.Add(new DBReadyPeriodicReport(Repository.Instance.PeriodicReports[r]));

                        Repository.Instance.TTDatabase.SavePeriodicReports(_dbReadyPeriodicReports);
                        Repository.Instance.PeriodicReports = null;

                        // Alarms are marked dirty only when a converted report has reminders
                        // enabled.
                        if (_newReminderAlarms)
                            Repository.Instance.SetAlarmsDirty();
                    }
                }

                // Gives duplicate report-template SmallIDs unique values. New ids count up from
                // the current maximum. For a key used n times, n−1 templates are renumbered, each
                // time the last one still holding the key, so the first keeps it.
                if (needsTtrUpdate)
                {
                    // The highest SmallID is the base for new ids. Example: ids [1, 2, 3, 3, 5]
                    // start from 5.
                    short _newId = Repository.Instance.ReportTemplates.Select(r => r.SmallID).OrderByDescending(id => id).First();
                    // Lists each duplicated id with its count; for [1, 2, 3, 3, 5] that is one
                    // pair, key 3 with count 2.
                    List<KeyValuePair<short, int>> _duplicateRtKeys = Repository.Instance.ReportTemplates.Select(r => r.SmallID).GroupBy(x => x).Where(g => g.Count() > 1).Select(y => new KeyValuePair<short, int>(y.Key, y.Count())).ToList();
                    bool _needSave = false;

                    foreach (KeyValuePair<short, int> _elem in _duplicateRtKeys)
                    {
                        for (int i = 0; i < _elem.Value - 1; i++)
                        {
                            // Continuing the example, the second template with id 3 becomes 6.
                            // Every periodic report whose targets contain 3 gets 6 added, so it
                            // now targets both templates, and Distinct keeps the array free of
                            // repeats.
                            Repository.Instance.ReportTemplates.Last(r => r.SmallID == _elem.Key).SmallID = ++_newId;
                            for (int pr = 0; pr < Repository.Instance.PeriodicReports.Count; pr++)
                            {
                                PeriodicReport _prptTemp = Repository.Instance.PeriodicReports[pr];
                                if (_prptTemp.TargetTemplates != null)
                                {
                                    if (Array.Exists(_prptTemp.TargetTemplates, x => x == _elem.Key))
                                    {
                                        _needSave = true;
                                        List<short> _shortL = new List<short>(_prptTemp.TargetTemplates);
                                        _shortL.Add(_newId);
                                        _prptTemp.TargetTemplates = _shortL.Distinct().ToArray();
                                    }
                                }
                            }
                        }
                    }

                    // Templates are saved only when some id changed, and periodic reports only
                    // when a target list grew.
                    if (_duplicateRtKeys.Count > 0)
                    {
                        Repository.Instance.SaveReportTemplates();
                        Repository.Instance.BindableReportTemplates = null;
                    }

                    if (_needSave)
                    {
                        List<DBReadyPeriodicReport> _dbReadyPeriodicReports = new List<DBReadyPeriodicReport>();
                        for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
                            _dbReadyPeriodicReports.Add(new DBReadyPeriodicReport(Repository.Instance.PeriodicReports[i]));

                        Repository.Instance.TTDatabase.SavePeriodicReports(_dbReadyPeriodicReports);
                        Repository.Instance.PeriodicReports = null;
                    }  
                }


                // Defaults for the monitor tables added in version 5: one chained assignment turns
                // on all seven weekdays and the machine-name option, the refresh interval is set
                // to 15, and two default shifts are saved.
                if (needsI9Update)
                {
                    Repository.Instance.GlobalSettings.VeltadorMonitorSunday = Repository.Instance.GlobalSettings.VeltadorMonitorMonday =
                        Repository.Instance.GlobalSettings.VeltadorMonitorTuesday = Repository.Instance.GlobalSettings.VeltadorMonitorWednesday =
                        Repository.Instance.GlobalSettings.VeltadorMonitorThursday = Repository.Instance.GlobalSettings.VeltadorMonitorFriday =
                        Repository.Instance.GlobalSettings.VeltadorMonitorSaturday = Repository.Instance.GlobalSettings.VeltadorMonitorUseMachName = true;
                    // The station ID defaults to the machine name, which matches
                    // VeltadorMonitorUseMachName being set to true.
                    Repository.Instance.GlobalSettings.VeltadorMonitorStationId = Environment.MachineName;
                    Repository.Instance.GlobalSettings.VeltadorMonitorRefreshInterval = 15;
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);

                    List<VeltadorMonitorShift> _shifts = new List<VeltadorMonitorShift>(2);
                    // AM Shift runs from 5 to 10 with a cutoff at 8, all flagged AM. PM Shift runs
                    // from 12 to 5 with a cutoff at 3 and leaves its AM flags at their defaults.
                    // Both set MinTemps 1 and DesiredTemps 25.
                    _shifts.Add(new VeltadorMonitorShift()
                    {
                        Name = "AM Shift",
                        StartHour = 5,
                        StartAM = true,
                        EndHour = 10,
                        EndAM = true,
                        MinTemps = 1,
                        CutoffHour = 8,
                        CutoffAM = true,
                        DesiredTemps = 25
                    });
                    _shifts.Add(new VeltadorMonitorShift()
                    {
                        Name = "PM Shift",
                        StartHour = 12,
                        EndHour = 5,
                        MinTemps = 1,
                        CutoffHour = 3,
                        DesiredTemps = 25
                    });
                    SaveVeltadorMonitorShifts(_shifts);
                }

                // After the token column was widened when leaving version 5, the stored cloud
                // registration fields are cleared and saved.
                if (needsI8Update)
                {
                    Repository.Instance.GlobalSettings.TempCloudRegistered = false;
                    Repository.Instance.GlobalSettings.TempCloudOwner = null;
                    Repository.Instance.GlobalSettings.TempCloudUUID = null;
                    Repository.Instance.GlobalSettings.TempCloudName = null;
                    Repository.Instance.GlobalSettings.TempCloudToken = null;
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                }

                // Runs on the first pass through the version-7 layout after the version-6 stage.
                // TempTakerEnabled is turned on and HelpSuperAccess copies
                // ImportExportSuperAccess. Every item gets InclPreppedBy, AutoCalculateDV and
                // InclLocAddress set and is saved; then global settings, security settings and an
                // empty category list are saved.
                if (needsI7Update)
                {
                    Repository.Instance.GlobalSettings.TempTakerEnabled = true;
                    Repository.Instance.SecuritySettings.HelpSuperAccess = Repository.Instance.SecuritySettings.ImportExportSuperAccess;
                    List<DBReadyFoodItem> _dbReadyItems = new List<DBReadyFoodItem>();
                    foreach (FoodItem _item in Repository.Instance.Items)
                    {
                        _item.InclPreppedBy = true;
                        _item.AutoCalculateDV = true;
                        _item.InclLocAddress = true;
                        _dbReadyItems.Add(new DBReadyFoodItem(_item));
                    }
                    SaveItems(_dbReadyItems);
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                    SaveSecuritySettings(Repository.Instance.SecuritySettings);
                    SaveCategories(new List<DBReadyCategory>());
                }

                // For databases already at major 7 but below build 10, only InclLocAddress needs
                // setting; when needsI7Update ran, the block above has already set it.
                if (isP7Alpha && !needsI7Update)
                {
                    List<DBReadyFoodItem> _dbReadyItems = new List<DBReadyFoodItem>();
                    foreach (FoodItem _item in Repository.Instance.Items)
                    {
                        _item.InclLocAddress = true;
                        _dbReadyItems.Add(new DBReadyFoodItem(_item));
                    }
                    SaveItems(_dbReadyItems);
                }

                // Items with a non-zero LabelType get Continuous paper. The list holds every item
                // but is saved only when one changed.
                if (needsI3Update)   // supersedes need for 7.2 printer settings structure update
                {
                    bool _needSave = false;
                    List<DBReadyFoodItem> _dbReadyItems = new List<DBReadyFoodItem>();
                    foreach (FoodItem _item in Repository.Instance.Items)
                    {
                        if ((byte)_item.LabelType != 0)
                        {
                            _item.TargetPaper = PaperType._Continuous;
                            _needSave = true;
                        }
                        _dbReadyItems.Add(new DBReadyFoodItem(_item));
                    }
                    if (_needSave)
                        SaveItems(_dbReadyItems);
                }

                // HideSupervisorData is turned on for every database crossing VersionBuild2 16 in
                // version 7. The paper remap runs only when needsI3Update did not, because that
                // migration has already set labelled items to Continuous.
                if (needsI4Update)
                {
                    Repository.Instance.GlobalSettings.HideSupervisorData = true;
                    SaveGlobalSettings(Repository.Instance.GlobalSettings, true);

                    if (!needsI3Update)
                    {
                        bool _needSave = false;
                        List<DBReadyFoodItem> _dbReadyItems = new List<DBReadyFoodItem>();
                        foreach (FoodItem _item in Repository.Instance.Items)
                        {
                            // Stored paper numbers 2 to 5 map to the named PaperType members, and
                            // 0 and 1 are left alone. A stored value above 5 matches no case and
                            // keeps its value, but still marks the list for saving.
                            if ((byte)_item.TargetPaper > 1)
                            {
                                switch ((byte)_item.TargetPaper)
                                {
                                    case 2:
                                        _item.TargetPaper = PaperType._2_x_2;
                                        break;
                                    case 3:
                                        _item.TargetPaper = PaperType._Continuous;
                                        break;
                                    case 4:
                                        _item.TargetPaper = PaperType._2nd_Continuous;
                                        break;
                                    case 5:
                                        _item.TargetPaper = PaperType._3rd_Continuous;
                                        break;
                                }
                                _needSave = true;
                            }
                            _dbReadyItems.Add(new DBReadyFoodItem(_item));
                        }
                        if (_needSave)
                            SaveItems(_dbReadyItems);

                        _needSave = false;
                        List<DBReadyPrinter> _dbReadyPrinters;
                        _dbReadyPrinters = new List<DBReadyPrinter>();

                        // Printers get the same number-to-PaperType mapping as items and are saved
                        // only when one changed.
                        foreach (Printer _p in Repository.Instance.Printers)
                        {
                            if ((byte)_p.PaperType > 1)
                            {
                                switch ((byte)_p.PaperType)
                                {
                                    case 2:
                                        _p.PaperType = PaperType._2_x_2;
                                        break;
                                    case 3:
                                        _p.PaperType = PaperType._Continuous;
                                        break;
                                    case 4:
                                        _p.PaperType = PaperType._2nd_Continuous;
                                        break;
                                    case 5:
                                        _p.PaperType = PaperType._3rd_Continuous;
                                        break;
                                }
                                _needSave = true;
                            }
                            _dbReadyPrinters.Add(new DBReadyPrinter(_p));
                        }

                        if (_needSave)
                            SavePrinters(_dbReadyPrinters);
                    }
                }

                // After StoreGroups was rebuilt, an enabled HqMgr setup has its GroupId cleared
                // and the configuration saved again, because the single configuration save already
                // ran.
                if (_isHqMgrMigration && Repository.Instance.Configuration.IsHqMgrEnabled)
                {
                    Repository.Instance.Configuration.GroupId = null;
                    SaveConfiguration(Repository.Instance.Configuration);
                }

                // For a fresh install this writes the 7.0.62 version record that the version stamp
                // above skipped, logs it, and turns on ReverseChronoOrder in the admin settings.
                if (Repository.Instance.IsFreshInstall)
                {
                    Repository.Instance.TTDatabase.SaveVersionRecord(new VersionRecord(0, "7.0.62", DateTime.Now, Repository.Instance.IsFreshInstall, new DateTime(2000, 1, 1)));
                    logger.Log(NLog.LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  First run after fresh install");

                    Repository.Instance.AdminSettings.ReverseChronoOrder = true;
                    SaveAdminSettings(Repository.Instance.AdminSettings);
                }

                // Reached, and set, only when every step above ran without an exception.
                Repository.Instance.VersionVerified = true;

                // When the stored configuration has a pending download, the message about units
                // needing an import is refreshed.
                if (Repository.Instance.Configuration.DownloadPending)
                    Repository.Instance.RefreshUnitsNeedingImportMsg();
            }
            catch (Exception _e)
            {
                // Logs the exception type, message and stack trace at Trace level and reports
                // failure. Statements already executed and saves already made before the exception
                // stay in place.
                logger.Log(NLog.LogLevel.Trace, _e.GetType().ToString() + ": " + _e.Message + " " + _e.StackTrace);
                rtnVal = false;
            }

            return rtnVal;
        }
        #endregion
    }
}
