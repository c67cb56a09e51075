/*
 * Serves as the single shared store of application state; Instance is the only object. Its
 * database, settings and collections are loaded from TTDatabase on first read and kept until
 * replaced. Assigning any of them, null included, raises PropertyChanged, and a null field is read
 * again from the database on the next get. Some setters also drop caches that depend on them, such
 * as the ID monitors and the derived report template lists. The class also tracks Bluetooth state,
 * marks paired units for data transfer and works out the next automatic import time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BRADEVAN.BluetoothLE;
using FluentDateTime;
using Windows.Devices.Bluetooth;

namespace BRADEVAN
{
    public class Repository : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once, when the type is first used; the private constructor prevents any other
        /// instance.
        /// </summary>
        public static Repository Instance { get; } = new Repository();

        /// <summary>
        /// Must be set before the first TTDatabase read, because OpenDatabase builds the file path
        /// from it at that point.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prep n Temp 7");

        /// <summary>
        /// Fixed status texts. BluetoothErrorState returns the first six, in the order it checks
        /// them.
        /// </summary>
        public readonly string OLD_WINDOWS_VERSION = "Windows Version Not Supported";
        public readonly string NO_BT_RADIO = "No Bluetooth Radio Found";
        public readonly string OLD_BT_VERSION = "Bluetooth Version Not Supported";
        public readonly string BT_RADIO_DISABLED = "Bluetooth Radio Disabled";
        public readonly string BT_RADIO_OFF = "Bluetooth Radio Off";
        public readonly string NO_BT_SERVICE = "Bluetooth Service Not Running";
        public readonly string POSSIBLE_BT_CONFLICT = "Possible Bluetooth Conflict";
        public readonly string POSSIBLE_BT_ISSUE = "Possible Bluetooth Issue";
        public readonly string PAIRED_IN_WINDOWS_SETTINGS = "Device Paired in Windows Settings";

        private Repository()
        {
        }

        #region Database
        private TTDatabase ttDatabase;
        /// <summary>
        /// Set only while OpenDatabase runs, so a TTDatabase read reached from inside the opening
        /// does not start a second open.
        /// </summary>
        private bool openingDatabase;

        public TTDatabase TTDatabase
        {
            get
            {
                // A read that re-enters before ttDatabase is assigned returns null instead of
                // opening again.
                if (ttDatabase == null && !openingDatabase)
                {
                    OpenDatabase();
                }
                return ttDatabase;
            }
        }

        private void OpenDatabase()
        {
            openingDatabase = true;
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(DataFolder);
                string path = Path.Combine(DataFolder, "TT.sdf");
                string connString = "Data Source=" + path;
                // Only a missing file leads to a new database built from the schema and to
                // IsFreshInstall being set; an existing file is opened as it is.
                if (!File.Exists(path))
                {
                    CreateDatabase(connString);
                    IsFreshInstall = true;
                }
                TTDatabase database = new TTDatabase(connString);
                // ttDatabase is assigned before VerifyVersion, so any code reached from the
                // version check that reads TTDatabase gets this instance. If VerifyVersion throws,
                // the instance stays assigned and later reads do not reopen.
                ttDatabase = database;
                database.VerifyVersion();
            }
            finally
            {
                // Cleared even on failure, so the next read can retry an open that failed before
                // assignment.
                openingDatabase = false;
            }
        }

        private static void CreateDatabase(string connString)
        {
            // Creates the empty database file; the schema is then applied over a separate
            // connection.
            using (SqlCeEngine engine = new SqlCeEngine(connString))
            {
                engine.CreateDatabase();
            }
            // The schema is an embedded resource of this assembly, read line by line.
            using (Stream stream = typeof(Repository).Assembly.GetManifestResourceStream("BRADEVAN.Schema.sql"))
            using (StreamReader reader = new StreamReader(stream))
            using (SqlCeConnection conn = new SqlCeConnection(connString))
            {
                conn.Open();
                List<string> lines = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string trimmed = line.Trim();
                    // Blank lines and lines starting with -- are skipped before collecting, so
                    // they never reach a command.
                    if (trimmed.Length == 0 || trimmed.StartsWith("--"))
                    {
                        continue;
                    }
                    lines.Add(line);
                    // A statement ends at a line whose trimmed text ends with ';'. For example,
                    // the lines 'CREATE TABLE T (', 'Id int' and ');' become one command, joined
                    // with line breaks and with the final ';' removed, since each SqlCeCommand
                    // runs one statement.
                    if (trimmed.EndsWith(";"))
                    {
                        string statement = string.Join(Environment.NewLine, lines).TrimEnd().TrimEnd(';');
                        // Cleared so the next statement starts with no leftover lines.
                        lines.Clear();
                        using (SqlCeCommand cmd = new SqlCeCommand(statement, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        #endregion

        #region Settings
        private Configuration configuration;
        private bool loadingConfiguration;

        public Configuration Configuration
        {
            get
            {
                // loadingConfiguration stops a read made during GetConfiguration from loading
                // again. That read, like any read while nothing is loaded, gets a new blank
                // Configuration that is not stored.
                if (configuration == null && !loadingConfiguration)
                {
                    TTDatabase database = TTDatabase;
                    // Checked again after the TTDatabase read, which may open the database first.
                    // database is null only when that read re-entered during opening.
                    if (configuration == null && database != null)
                    {
                        loadingConfiguration = true;
                        try
                        {
                            configuration = database.GetConfiguration();
                        }
                        finally
                        {
                            loadingConfiguration = false;
                        }
                    }
                }
                // A blank configuration answers the error logging while the database cannot be read.
                return configuration ?? new Configuration();
            }
            // The setter stores even null, so the next get reloads from the database.
            set => Set(ref configuration, value);
        }

        private GlobalSettings globalSettings;
        /// <summary>
        /// Each settings object loads once, on first read; the Reload methods below replace it with
        /// a fresh read.
        /// </summary>
        public GlobalSettings GlobalSettings { get => globalSettings ??= TTDatabase.GetGlobalSettings(); set => Set(ref globalSettings, value); }

        private SecuritySettings securitySettings;
        public SecuritySettings SecuritySettings { get => securitySettings ??= TTDatabase.GetSecuritySettings(); set => Set(ref securitySettings, value); }

        private ViewSettings adminSettings;
        public ViewSettings AdminSettings { get => adminSettings ??= TTDatabase.GetAdminSettings(); set => Set(ref adminSettings, value); }

        private ViewSettings userSettings;
        public ViewSettings UserSettings { get => userSettings ??= TTDatabase.GetUserSettings(); set => Set(ref userSettings, value); }

        /// <summary>
        /// Assigning through the property raises PropertyChanged, so bound views see the new
        /// object.
        /// </summary>
        public void ReloadGlobalSettings() => GlobalSettings = TTDatabase.GetGlobalSettings();

        public void ReloadSecuritySettings() => SecuritySettings = TTDatabase.GetSecuritySettings();

        public void ReloadAdminSettings() => AdminSettings = TTDatabase.GetAdminSettings();

        public void ReloadUserSettings() => UserSettings = TTDatabase.GetUserSettings();

        /// <summary>
        /// Units, formats, colours and the week and order choices are set by the administrator for
        /// every user; the column layout stays the user's own.
        /// </summary>
        public void ApplyAdminValuesOnUserSettings()
        {
            // Both reads load their settings from the database if they are not yet cached.
            ViewSettings admin = AdminSettings;
            ViewSettings user = UserSettings;
            user.TempRes = admin.TempRes;
            user.TempUnits = admin.TempUnits;
            user.DateFormat = admin.DateFormat;
            user.TimeFormat = admin.TimeFormat;
            user.InRangeColor = admin.InRangeColor;
            user.CustomCorrOptionsColor = admin.CustomCorrOptionsColor;
            user.CorrSessionEventsColor = admin.CorrSessionEventsColor;
            user.AdminAlertsColor = admin.AdminAlertsColor;
            user.ProgramCompleteColor = admin.ProgramCompleteColor;
            user.RemeasureUndoColor = admin.RemeasureUndoColor;
            user.TiltEventsColor = admin.TiltEventsColor;
            user.ChecklistEventsColor = admin.ChecklistEventsColor;
            user.CookingEventsColor = admin.CookingEventsColor;
            user.CoolingEventsColor = admin.CoolingEventsColor;
            user.FiscalWeekStart = admin.FiscalWeekStart;
            user.ReverseChronoOrder = admin.ReverseChronoOrder;
            // Writes the merged settings; the cached UserSettings object was already changed in
            // memory by the lines above.
            TTDatabase.SaveUserSettings(user);
        }

        /// <summary>
        /// These collections hold temperatures converted to the administrator's units when they
        /// were read, so they are read again after the units change.
        /// </summary>
        public void ResetCollectionsWithTempUnits()
        {
            // Each assignment raises PropertyChanged for that collection, and the next read loads
            // it again from the database.
            Zones = null;
            TiltSets = null;
            DynamicTiltGroups = null;
            ChecklistItems = null;
            CookingItems = null;
            CoolingGroups = null;
            DynamicCoolingGroups = null;
        }
        #endregion

        #region Collections
        private ObservableCollection<Category> categories;
        /// <summary>
        /// Every collection below follows the same pattern: ??= loads it from TTDatabase on the
        /// first get and keeps it. Assigning a value, or null to force a reload, raises
        /// PropertyChanged with the property name.
        /// </summary>
        public ObservableCollection<Category> Categories { get => categories ??= TTDatabase.GetCategories(); set => Set(ref categories, value); }

        private ObservableCollection<FoodItem> items;
        public ObservableCollection<FoodItem> Items { get => items ??= TTDatabase.GetItems(); set => Set(ref items, value); }

        private ObservableCollection<Zone> zones;
        public ObservableCollection<Zone> Zones { get => zones ??= TTDatabase.GetZones(); set => Set(ref zones, value); }

        private ObservableCollection<Equipment> equipment;
        public ObservableCollection<Equipment> Equipment { get => equipment ??= TTDatabase.GetEquipment(); set => Set(ref equipment, value); }

        private ObservableCollection<TiltSet> tiltSets;
        public ObservableCollection<TiltSet> TiltSets { get => tiltSets ??= TTDatabase.GetTiltSets(); set => Set(ref tiltSets, value); }

        private ObservableCollection<Checklist> checklists;
        public ObservableCollection<Checklist> Checklists { get => checklists ??= TTDatabase.GetChecklists(); set => Set(ref checklists, value); }

        private ObservableCollection<ChecklistItem> checklistItems;
        public ObservableCollection<ChecklistItem> ChecklistItems { get => checklistItems ??= TTDatabase.GetChecklistItems(); set => Set(ref checklistItems, value); }

        private ObservableCollection<CookingGroup> cookingGroups;
        public ObservableCollection<CookingGroup> CookingGroups { get => cookingGroups ??= TTDatabase.GetCookingGroups(); set => Set(ref cookingGroups, value); }

        private List<CookingItem> cookingItems;
        public List<CookingItem> CookingItems
        {
            get => cookingItems ??= TTDatabase.GetCookingItems();
            set
            {
                // The ID monitor is dropped with the list, so the next CookingItemIDMonitor read
                // builds a new one.
                cookingItemIDMonitor = null;
                Set(ref cookingItems, value);
            }
        }

        private ObservableCollection<CoolingGroup> coolingGroups;
        public ObservableCollection<CoolingGroup> CoolingGroups { get => coolingGroups ??= TTDatabase.GetCoolingGroups(); set => Set(ref coolingGroups, value); }

        private List<CoolingOption> coolingOptions;
        public List<CoolingOption> CoolingOptions { get => coolingOptions ??= TTDatabase.GetCoolingOptions(); set => Set(ref coolingOptions, value); }

        private ObservableCollection<CorrectiveOption> correctiveOptions;
        public ObservableCollection<CorrectiveOption> CorrectiveOptions { get => correctiveOptions ??= TTDatabase.GetCorrectiveOptions(); set => Set(ref correctiveOptions, value); }

        private List<CorrectiveOption> defaultCorrectiveOptions;
        public List<CorrectiveOption> DefaultCorrectiveOptions { get => defaultCorrectiveOptions ??= TTDatabase.GetDefaultCorrectiveOptions(); set => Set(ref defaultCorrectiveOptions, value); }

        /// <summary>
        /// Built anew on each read, with the default options first and the stored ones after;
        /// adding to the result changes neither source.
        /// </summary>
        public List<CorrectiveOption> CombinedCorrectiveOptions => DefaultCorrectiveOptions.Concat(CorrectiveOptions).ToList();

        private List<DynamicChecklist> dynamicChecklists;
        public List<DynamicChecklist> DynamicChecklists { get => dynamicChecklists ??= TTDatabase.GetDynamicChecklists(); set => Set(ref dynamicChecklists, value); }

        private List<DynamicCookingGroup> dynamicCookingGroups;
        public List<DynamicCookingGroup> DynamicCookingGroups { get => dynamicCookingGroups ??= TTDatabase.GetDynamicCookingGroups(); set => Set(ref dynamicCookingGroups, value); }

        private List<DynamicCoolingGroup> dynamicCoolingGroups;
        public List<DynamicCoolingGroup> DynamicCoolingGroups { get => dynamicCoolingGroups ??= TTDatabase.GetDynamicCoolingGroups(); set => Set(ref dynamicCoolingGroups, value); }

        private List<DynamicTiltGroup> dynamicTiltGroups;
        public List<DynamicTiltGroup> DynamicTiltGroups { get => dynamicTiltGroups ??= TTDatabase.GetDynamicTiltGroups(); set => Set(ref dynamicTiltGroups, value); }

        private List<OneItemGroup> oneItemGroups;
        public List<OneItemGroup> OneItemGroups { get => oneItemGroups ??= TTDatabase.GetOneItemGroups(); set => Set(ref oneItemGroups, value); }

        private ObservableCollection<Program> programs;
        public ObservableCollection<Program> Programs
        {
            get => programs ??= TTDatabase.GetPrograms();
            set
            {
                // As with CookingItems, the next ProgIDMonitor read builds a new monitor.
                progIDMonitor = null;
                Set(ref programs, value);
            }
        }

        private ObservableCollection<CalendarProgram> calendarPrograms;
        public ObservableCollection<CalendarProgram> CalendarPrograms
        {
            get => calendarPrograms ??= TTDatabase.GetCalendarPrograms();
            set
            {
                // Likewise for CalProgIDMonitor.
                calProgIDMonitor = null;
                Set(ref calendarPrograms, value);
            }
        }

        private ObservableCollection<ProgramGroup> programGroups;
        public ObservableCollection<ProgramGroup> ProgramGroups { get => programGroups ??= TTDatabase.GetProgramGroups(); set => Set(ref programGroups, value); }

        /// <summary>
        /// Everything a multi-element program can hold, each kind in its own ID band.
        /// </summary>
        public List<IProgramElement> ProgramElements =>
            Equipment.Concat<IProgramElement>(TiltSets).Concat(Checklists).Concat(CookingGroups).Concat(CoolingGroups).ToList();

        public Program ProgramBeingEdited { get; set; }

        private ObservableCollection<PeriodicReport> periodicReports;
        public ObservableCollection<PeriodicReport> PeriodicReports { get => periodicReports ??= TTDatabase.GetPeriodicReports(); set => Set(ref periodicReports, value); }

        private ObservableCollection<IANotification> iaNotifications;
        public ObservableCollection<IANotification> IANotifications { get => iaNotifications ??= TTDatabase.GetIANotifications(); set => Set(ref iaNotifications, value); }

        private ObservableCollection<VeltadorMonitorShift> veltadorMonitorShifts;
        public ObservableCollection<VeltadorMonitorShift> VeltadorMonitorShifts { get => veltadorMonitorShifts ??= TTDatabase.GetVeltadorMonitorShifts(); set => Set(ref veltadorMonitorShifts, value); }

        private ObservableCollection<Printer> printers;
        public ObservableCollection<Printer> Printers { get => printers ??= TTDatabase.GetPrinters(); set => Set(ref printers, value); }

        private ObservableCollection<StoreGroup> storeGroups;
        public ObservableCollection<StoreGroup> StoreGroups { get => storeGroups ??= TTDatabase.GetStoreGroups(); set => Set(ref storeGroups, value); }

        private ObservableCollection<SecurityEvent> securityEvents;
        public ObservableCollection<SecurityEvent> SecurityEvents { get => securityEvents ??= TTDatabase.GetSecurityEvents(); set => Set(ref securityEvents, value); }

        private List<Adapter> bluetoothAdapters;
        public List<Adapter> BluetoothAdapters { get => bluetoothAdapters ??= TTDatabase.GetAdapters(); set => Set(ref bluetoothAdapters, value); }

        private ObservableCollection<HandheldUnit> handheldUnits;
        public ObservableCollection<HandheldUnit> HandheldUnits { get => handheldUnits ??= TTDatabase.GetUnits(); set => Set(ref handheldUnits, value); }

        /// <summary>
        /// Returns a new list on each read, filtered by IsPaired, and loads HandheldUnits if
        /// needed.
        /// </summary>
        public List<HandheldUnit> PairedUnits => HandheldUnits.Where(unit => unit.IsPaired).ToList();
        #endregion

        #region Report templates
        private ObservableCollection<ReportTemplate> reportTemplates;
        public ObservableCollection<ReportTemplate> ReportTemplates
        {
            get => reportTemplates ??= TTDatabase.GetReportTemplates();
            set
            {
                // Clears the derived template lists so they rebuild from the new list on their
                // next read.
                subwayReportTemplates = null;
                bindableReportTemplates = null;
                Set(ref reportTemplates, value);
            }
        }

        private ObservableCollection<ReportTemplate> subwayReportTemplates;
        /// <summary>
        /// The stored templates plus the Subway Log. The log is built in, not stored: it takes
        /// SmallID 0, which no stored template has, and its auto save and email choices live in
        /// the global settings.
        /// </summary>
        public ObservableCollection<ReportTemplate> SubwayReportTemplates
        {
            get
            {
                if (subwayReportTemplates == null)
                {
                    // A copy of the stored list, so adding the log here leaves ReportTemplates,
                    // and therefore what SaveReportTemplates writes, without it.
                    subwayReportTemplates = new ObservableCollection<ReportTemplate>(ReportTemplates);
                    ReportTemplate subwayLog = new ReportTemplate(AdminSettings, true);
                    subwayLog.SmallID = 0;
                    subwayLog.Name = "Subway Log";
                    // The view scope and the auto save and email flags are set when the list is
                    // built. Later changes to GlobalSettings show only after the list is rebuilt.
                    subwayLog.ViewScope = Scope.Week;
                    subwayLog.AutoSave = GlobalSettings.SubwayAutoSave;
                    subwayLog.AutoEmail = GlobalSettings.SubwayAutoEmail;
                    subwayReportTemplates.Add(subwayLog);
                }
                return subwayReportTemplates;
            }
            set => Set(ref subwayReportTemplates, value);
        }

        private ObservableCollection<ReportTemplate> bindableReportTemplates;
        /// <summary>
        /// The template list the screens show: the Subway set on Subway sites, else the stored one.
        /// </summary>
        public ObservableCollection<ReportTemplate> BindableReportTemplates
        {
            // Keeps the chosen collection by reference until ReportTemplates or this property is
            // assigned.
            get => bindableReportTemplates ??= Configuration.IsSubway ? SubwayReportTemplates : ReportTemplates;
            set
            {
                // Drops the copy that includes the log, so it rebuilds from ReportTemplates on its
                // next read.
                subwayReportTemplates = null;
                Set(ref bindableReportTemplates, value);
            }
        }

        public void SaveReportTemplates()
        {
            // Converts every stored template to its database form and saves them all in one call.
            TTDatabase.SaveReportTemplates(ReportTemplates.Select(t => new DBReadyReportTemplate(t)).ToList());
        }
        #endregion

        #region Users
        private ObservableCollection<User> users;
        public ObservableCollection<User> Users { get => users ??= TTDatabase.GetUsers(); set => Set(ref users, value); }

        /// <summary>
        /// Deferred: the filter runs again each time the result is enumerated, against whatever
        /// Users holds then.
        /// </summary>
        public IEnumerable<User> PrivilegedUsers => Users.Where(user => user.AccessLevelID != AccessLevel.User);

        private User loggedInUser;
        public User LoggedInUser { get => loggedInUser; set => Set(ref loggedInUser, value); }

        /// <summary>
        /// False when nobody is logged in.
        /// </summary>
        public bool IsPrivilegedUser => LoggedInUser != null && LoggedInUser.AccessLevelID != AccessLevel.User;

        public bool IsLoggingInOut { get; set; }

        public IEnumerable<string> Licenses { get; } = Enumerable.Empty<string>();
        #endregion

        #region ID monitors
        private ProgIDMonitor progIDMonitor;
        /// <summary>
        /// Each monitor is built on first read; the matching collection setters above set it back
        /// to null.
        /// </summary>
        public ProgIDMonitor ProgIDMonitor => progIDMonitor ??= new ProgIDMonitor();

        private CalProgIDMonitor calProgIDMonitor;
        public CalProgIDMonitor CalProgIDMonitor => calProgIDMonitor ??= new CalProgIDMonitor();

        private CookingItemIDMonitor cookingItemIDMonitor;
        public CookingItemIDMonitor CookingItemIDMonitor => cookingItemIDMonitor ??= new CookingItemIDMonitor();
        #endregion

        #region Flags
        public bool DatabaseFound { get; set; }
        public bool IsFreshInstall { get; set; }
        public bool IsFreshUpdate { get; set; }
        public bool VersionVerified { get; set; }
        public bool IsFirstRun6_0_51 { get; set; }
        public bool IsPnT_AlphaUpgrade { get; set; }
        public bool IsTT3_TT4Upgrade { get; set; }
        public bool SavingToDB { get; set; }
        public bool ImportInProgress { get; set; }
        public bool IsLoadingSettings { get; set; }
        public bool SettingsLoaded { get; set; }
        public bool ExpanderWasFullScreen { get; set; }
        public bool ReportMgrReloading { get; set; }

        private string currentPage;
        /// <summary>
        /// Raises PropertyChanged on each change, unlike the plain flags above it.
        /// </summary>
        public string CurrentPage { get => currentPage; set => Set(ref currentPage, value); }

        /// <summary>
        /// The question and answer columns wrap their text, so rows grow to fit while either shows.
        /// </summary>
        public bool UseDoubleRowHeight => UserSettings.QuestionVisible || UserSettings.AnswerVisible;
        #endregion

        #region Bluetooth
        public BluetoothAdapter BluetoothAdapter { get; set; }

        /// <summary>
        /// Twelve uppercase hex digits, zero-padded: address 0x1A2B3C gives "0000001A2B3C". Null
        /// when no adapter is set.
        /// </summary>
        public string BluetoothAdapterAddress => BluetoothAdapter?.BluetoothAddress.ToString("X12");

        /// <summary>
        /// Created once with the repository and has no setter, so it is never replaced; changes
        /// come through its own add and remove.
        /// </summary>
        public ObservableCollection<BleDeviceInfoDisplay> BluetoothLEDevices { get; } = new ObservableCollection<BleDeviceInfoDisplay>();

        public bool BluetoothEnabled { get; set; }
        public bool NoBluetoothRadio { get; set; }
        public bool BluetoothRadioDisabled { get; set; }
        public bool BluetoothRadioOff { get; set; }
        public bool NoBluetoothService { get; set; }

        public string BluetoothErrorState
        {
            get
            {
                // The checks run in this order and the first that applies wins; null means no
                // error. The adapter check is skipped while no adapter is set.
                if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 15063))
                    return OLD_WINDOWS_VERSION;
                if (NoBluetoothRadio)
                    return NO_BT_RADIO;
                if (BluetoothAdapter != null && !BluetoothAdapter.IsLowEnergySupported)
                    return OLD_BT_VERSION;
                if (BluetoothRadioDisabled)
                    return BT_RADIO_DISABLED;
                if (BluetoothRadioOff)
                    return BT_RADIO_OFF;
                if (NoBluetoothService)
                    return NO_BT_SERVICE;
                return null;
            }
        }
        #endregion

        #region Handheld unit jobs
        /// <summary>
        /// Marks every paired unit for a PIN exchange on its next connection.
        /// </summary>
        public void SetPinsDirty()
        {
            // Each unit is saved as soon as it is marked, one database write per unit.
            foreach (HandheldUnit unit in PairedUnits)
            {
                unit.PinsDirty = true;
                TTDatabase.SaveUnit(unit);
            }
        }

        /// <summary>
        /// Marks every paired unit to receive the alarm times on its next connection.
        /// </summary>
        public void SetAlarmsDirty()
        {
            foreach (HandheldUnit unit in PairedUnits)
            {
                unit.AlarmsDirty = true;
                TTDatabase.SaveUnit(unit);
            }
        }

        /// <summary>
        /// Marks the units to take the configuration, settings, users and strings on their next
        /// connection.
        /// </summary>
        public void SetDownloadDirty(List<HandheldUnit> units)
        {
            foreach (HandheldUnit unit in units)
            {
                unit.ConfigDirty = unit.GenSetsDirty = unit.UsersDirty = unit.StringsDirty = true;
                TTDatabase.SaveUnit(unit);
            }
        }

        /// <summary>
        /// Sends the set-up to every paired unit and clears the configuration's dirty flags, so the
        /// next change sets ConfigDirty (and DownloadReady) again.
        /// </summary>
        public void SendSetUpToPairedUnits()
        {
            // Units are marked before the configuration flags are cleared and saved.
            SetDownloadDirty(PairedUnits);
            Configuration.ConfigDirty = Configuration.GenSetsDirty = Configuration.UsersDirty = false;
            TTDatabase.SaveConfiguration(Configuration);
        }

        /// <summary>
        /// An imported configuration stays pending until every paired unit has taken its
        /// configuration and settings.
        /// </summary>
        public void RefreshUnitsNeedingImportMsg()
        {
            // False when no unit is paired, since Any on an empty list is false.
            bool pending = PairedUnits.Any(unit => unit.ConfigDirty || unit.GenSetsDirty);
            // The configuration is written only when the flag actually changes.
            if (Configuration.DownloadPending != pending)
            {
                Configuration.DownloadPending = pending;
                TTDatabase.SaveConfiguration(Configuration);
            }
        }

        public void UpdateProgramItemElements()
        {
            foreach (Program program in Programs)
            {
                program.UpdateItemTypeProgElems();
            }
        }
        #endregion

        #region Auto import
        public DateTime AutoImportTargetDate { get; set; }

        /// <summary>
        /// The next time, from now on, the settings import is due: daily, on a weekday each week,
        /// or on a day of the month chosen the way periodic reports choose theirs.
        /// </summary>
        public DateTime GetImportTargetDate()
        {
            // Read through the property, so the settings load from the database if they are not
            // yet loaded.
            GlobalSettings g = GlobalSettings;
            // Turns the 12-hour setting into 0 to 23: 12 AM gives 0, 12 PM gives 12 and 5 PM gives
            // 17.
            int hour = g.AutoImportHour % 12 + (g.AutoImportAM ? 0 : 12);
            DateTime now = DateTime.Now;
            // Places that hour and minute on today's date; each branch then moves the target
            // forward past now.
            DateTime target = now.Date.SetTime(hour, g.AutoImportMin);
            switch ((ReportInterval)g.AutoImportInterval)
            {
                case ReportInterval.Weekly:
                    // Counts days ahead to the chosen weekday. On a Wednesday (3) with Monday (1)
                    // chosen, (1 - 3 + 7) % 7 = 5. A result of 0 that is not after now moves a
                    // full week.
                    target = target.AddDays(((int)g.AutoImportWeekday - (int)target.DayOfWeek + 7) % 7);
                    return target > now ? target : target.AddDays(7);
                case ReportInterval.Monthly:
                    target = GetMonthDay(target.FirstDayOfMonth(), g.AutoImportMonthWeekIndex, g.AutoImportDayType);
                    // If this month's day has already passed, the same rule is applied to next
                    // month.
                    return target > now ? target : GetMonthDay(target.FirstDayOfMonth().NextMonth(), g.AutoImportMonthWeekIndex, g.AutoImportDayType);
                default:
                    // A time already passed today moves to tomorrow.
                    return target > now ? target : target.NextDay();
            }
        }

        /// <summary>
        /// DayType 0-6 is a day of the week, 8 any weekday, anything else a day of the month;
        /// weekIndex counts from the first such day, or picks the last one.
        /// </summary>
        private static DateTime GetMonthDay(DateTime firstOfMonth, byte weekIndex, byte dayType)
        {
            // A day-of-week type matches that weekday, 8 matches Monday to Friday, and any other
            // value matches every day.
            Func<DateTime, bool> isMatch = d => dayType <= (byte)DayOfWeek.Saturday ? d.DayOfWeek == (DayOfWeek)dayType
                : dayType != 8 || (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday);
            DateTime day;
            if (weekIndex == (byte)MonthWeekIndex.Last)
            {
                // Walks back from the month's last day to the nearest match.
                day = firstOfMonth.LastDayOfMonth();
                while (!isMatch(day))
                    day = day.AddDays(-1);
                return day;
            }
            day = firstOfMonth;
            while (!isMatch(day))
                day = day.AddDays(1);
            // For a day of the week, weekIndex counts whole weeks from the first match, so
            // weekIndex 2 gives the third such day.
            if (dayType <= (byte)DayOfWeek.Saturday)
                return day.AddDays(7 * weekIndex);
            // Otherwise weekIndex is added as plain days and the result moves forward to a match.
            // For type 8 in a month starting on a Wednesday, weekIndex 3 lands on Saturday the 4th
            // and moves on to Monday the 6th.
            day = day.AddDays(weekIndex);
            while (!isMatch(day))
                day = day.AddDays(1);
            return day;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Raises PropertyChanged on every assignment, even for an unchanged value or null.
            field = value;
            OnPropertyChanged(propertyName);
        }
        #endregion
    }
}
