/*
 * Holds one set of application settings and run state as bindable properties. Setters raise
 * PropertyChanged so WPF bindings refresh, and IDataErrorInfo is implemented with no validation
 * errors. The full constructor copies a stored record through the property setters while
 * isInitialLoad is set, so the ConfigNum setter does not mark the import dirty during loading.
 * Several flags are computed rather than stored: ShouldBackUp and ShowLastFileImport come from the
 * import fields and GroupId, the HQ flags come from GroupId, and DownloadReady is recomputed from
 * three dirty flags whenever one changes. Setters that feed a computed flag also raise change
 * events for it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace BRADEVAN
{
    public class Configuration : INotifyPropertyChanged, IDataErrorInfo
    {
        #region constants
        /// <summary>
        /// Declared static readonly rather than const, so other assemblies read the value at run
        /// time instead of having it compiled into them.
        /// </summary>
        public static readonly int MAX_SETTINGS_URL_LENGTH = 105;
        /// <summary>
        /// IsHqAdmin compares GroupId against this value with ordinal, case-sensitive string
        /// equality. Any other non-null GroupId counts as HQ mode instead.
        /// </summary>
        public static readonly string HQ_ADMIN_GROUPID = "HQ711EZPZ";
        #endregion

        /// <summary>
        /// Only the full constructor sets this, and only while it copies values in, so the
        /// ConfigNum setter can tell loading from a later edit. It stays false on objects made by
        /// the parameterless constructor.
        /// </summary>
        private bool isInitialLoad = false;

        #region properties

        public int ConfigNum
        {
            get
            {
                return configNum;
            }

            set
            {
                // Negative values are stored as 1 while zero is kept, so -5 stores 1 and 0 stores
                // 0.
                if (value < 0)
                    this.configNum = 1;
                else
                    this.configNum = value;

                // Outside the initial load every assignment marks the import dirty, even one that
                // repeats the current number. That in turn re-raises ShouldBackUp.
                if (!isInitialLoad)
                    ImportDirty = true;
            }
        }

        public int UserConfigNum
        {
            get
            {
                return userConfigNum;
            }

            set
            {
                // Uses the same clamp as ConfigNum (-3 becomes 1), but never touches ImportDirty.
                if (value < 0)
                    this.userConfigNum = 1;
                else
                    this.userConfigNum = value;
            }
        }

        public DateTime FirstRunDate
        {
            get
            {
                return firstRunDate;
            }
            set
            {
                firstRunDate = value;
            }
        }

        public DateTime OldestRecordDate
        {
            get
            {
                return oldestRecordDate;
            }
            set
            {
                oldestRecordDate = value;
            }
        }

        public DateTime LastCompaction
        {
            get
            {
                return lastCompaction;
            }
            set
            {
                lastCompaction = value;
            }
        }

        public byte VersionMinor
        {
            get
            {
                return versionMinor;
            }
            set
            {
                versionMinor = value;
            }
        }

        public byte VersionBuild
        {
            get
            {
                return versionBuild;
            }
            set
            {
                versionBuild = value;
            }
        }

        public bool HeaderCollapsed
        {
            get
            {
                return headerCollapsed;
            }
            set
            {
                headerCollapsed = value;
            }
        }

        public string LastImportFile
        {
            get
            {
                return lastImportFile;
            }

            set
            {
                lastImportFile = value;
                OnPropertyChanged("LastImportFile");
            }
        }

        public bool ImportDirty
        {
            get
            {
                return importDirty;
            }

            set
            {
                importDirty = value;
                OnPropertyChanged("ImportDirty");
                // ShouldBackUp is computed from this flag, so bindings to it must be told to
                // re-read. There is no equality check, so both events fire on every assignment.
                OnPropertyChanged("ShouldBackUp");
            }
        }

        public bool ShouldBackUp
        {
            get
            {
                // Computed from lastImportFile and importDirty. A null or empty file name gives
                // false even while importDirty is true.
                if (!string.IsNullOrEmpty(lastImportFile) && importDirty)
                    return true;
                else
                    return false;
            }

            // Assigning raises change events for ShouldBackUp and for ShowLastFileImport, whose
            // getter reads ShouldBackUp.
            set
            {
                shouldBackUp = value;
                OnPropertyChanged("ShouldBackUp");
                OnPropertyChanged("ShowLastFileImport");
            }
        }

        public bool IsKB
        {
            get
            {
                return isKB;
            }

            set
            {
                // An equal assignment returns early, so no redundant change event fires. IsSubway,
                // IsKiosk and most string properties below follow the same pattern.
                if (isKB == value)
                    return;
                isKB = value;
                OnPropertyChanged("IsKB");
            }
        }

        public bool IsSubway
        {
            get
            {
                return isSubway;
            }

            set
            {
                if (isSubway == value)
                    return;
                isSubway = value;
                OnPropertyChanged("IsSubway");
            }
        }

        public DateTime LastReportDate
        {
            get
            {
                return lastReportDate;
            }

            set
            {
                lastReportDate = value;
            }
        }
        public DateTime LastImportDate
        {
            get
            {
                return lastImportDate;
            }

            set
            {
                // An equal value returns early, and this property raises no change event in either
                // case.
                if (lastImportDate == value)
                    return;
                lastImportDate = value;
            }
        }

        public bool DownloadPending
        {
            get
            {
                return downloadPending;
            }
            set
            {
                downloadPending = value;
                // Notifies on every assignment, including one that does not change the value.
                OnPropertyChanged("DownloadPending");
            }
        }

        public bool IsKiosk
        {
            get
            {
                return isKiosk;
            }
            set
            {
                if (isKiosk == value)
                    return;
                isKiosk = value;
                OnPropertyChanged("IsKiosk");
            }
        }

        public DateTime LastCalProgLoadRefresh
        {
            get
            {
                return lastCalProgLoadRefresh;
            }
            set
            {
                lastCalProgLoadRefresh = value;
            }
        }

        public byte VersionMajor
        {
            get
            {
                return versionMajor;
            }
            set
            {
                versionMajor = value;
            }
        }

        public byte VersionMinor2
        {
            get
            {
                return versionMinor2;
            }
            set
            {
                versionMinor2 = value;
            }
        }

        public byte VersionBuild2
        {
            get
            {
                return versionBuild2;
            }
            set
            {
                versionBuild2 = value;
            }
        }

        public bool ConfigDirty
        {
            get
            {
                return configDirty;
            }
            set
            {
                // Only a real change passes this check, so DetermineDownloadReady runs only on
                // transitions of this flag.
                if (configDirty == value)
                    return;
                configDirty = value;
                OnPropertyChanged("ConfigDirty");
                // Recomputes DownloadReady from all three dirty fields after this flag has been
                // stored.
                DetermineDownloadReady();
            }
        }

        public bool GenSetsDirty
        {
            get
            {
                return genSetsDirty;
            }
            set
            {
                if (genSetsDirty == value)
                    return;
                genSetsDirty = value;
                // Unlike ConfigDirty, no change event is raised for this flag itself. Only
                // DownloadReady may notify, through DetermineDownloadReady.
                DetermineDownloadReady();
            }
        }

        public bool UsersDirty
        {
            get
            {
                return usersDirty;
            }
            set
            {
                if (usersDirty == value)
                    return;
                usersDirty = value;
                // Same pattern as GenSetsDirty: the field is stored first, so
                // DetermineDownloadReady sees the new value.
                DetermineDownloadReady();
            }
        }

        public DateTime LastDbBackup
        {
            get
            {
                return lastDbBackup;
            }
            set
            {
                lastDbBackup = value;
            }
        }

        public bool DownloadReady
        {
            get
            {
                return downloadReady;
            }
            set
            {
                // DownloadReady notifies only on a real transition. For example, turning on a
                // second dirty flag while DownloadReady is already true raises nothing.
                if (value != downloadReady)
                {
                    downloadReady = value;
                    OnPropertyChanged("DownloadReady");
                }
            }

        }

        public string MachineName
        {
            get { return machineName; }
            set
            {
                // Notifies on every assignment; there is no equality check.
                machineName = value;
                OnPropertyChanged("MachineName");
            }
        }

        public string GroupId
        {
            get { return groupId; }
            set
            {
                groupId = value;
                // IsHqMode, IsHqAdmin and IsHqMgrEnabled are all computed from GroupId, so each
                // gets its own change event whenever GroupId is assigned.
                OnPropertyChanged("GroupId");
                OnPropertyChanged("IsHqMode");
                OnPropertyChanged("IsHqAdmin");
                OnPropertyChanged("IsHqMgrEnabled");
            }
        }

        public int SettingsNum
        {
            get
            {
                return settingsNum;
            }

            set
            {
                // Uses the same negative-to-1 clamp as ConfigNum, but does not mark the import
                // dirty.
                if (value < 0)
                    this.settingsNum = 1;
                else
                    this.settingsNum = value;

            }
        }

        public bool IsHqMode
        {
            get
            {
                // True for any non-null id other than the admin id, including an empty string. For
                // example, "" or "ABC" gives true, while null or HQ_ADMIN_GROUPID gives false.
                if (GroupId != null & GroupId != HQ_ADMIN_GROUPID)
                    return true;
                return false;
            }
        }

        public bool IsHqAdmin
        {
            get
            {
                // A null GroupId gives false, because string == treats null as unequal to any
                // non-null string.
                if (GroupId == HQ_ADMIN_GROUPID)
                    return true;
                return false;
            }
        }

        public bool IsHqMgrEnabled
        {
            get
            {
                // Admin and HQ mode together cover every non-null GroupId, so this is true exactly
                // when GroupId is not null.
                if (IsHqAdmin || IsHqMode)
                    return true;
                return false;
            }
        }

        public string Location
        {
            get { return location; }
            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }

        public string Address1
        {
            get { return address1; }
            set
            {
                address1 = value;
                OnPropertyChanged("Address1");
            }
        }

        public string Address2
        {
            get { return address2; }
            set
            {
                address2 = value;
                OnPropertyChanged("Address2");
            }
        }

        public string IconBytes1
        {
            get
            {
                return iconBytes1;
            }

            set
            {
                // Strings are compared by value, so assigning equal text held in a different
                // string instance raises no event.
                if (iconBytes1 == value)
                    return;
                iconBytes1 = value;
                OnPropertyChanged("IconBytes1");
            }
        }

        public string IconBytes2
        {
            get
            {
                return iconBytes2;
            }

            set
            {
                if (iconBytes2 == value)
                    return;
                iconBytes2 = value;
                OnPropertyChanged("IconBytes2");
            }
        }

        public string StoreNum
        {
            get
            {
                return storeNum;
            }

            set
            {
                if (storeNum == value)
                    return;
                storeNum = value;
                OnPropertyChanged("StoreNum");
            }
        }

        public string MacAddr
        {
            get
            {
                return macAddr;
            }

            set
            {
                if (macAddr == value)
                    return;
                macAddr = value;
                OnPropertyChanged("MacAddr");
            }
        }

        public string SettingsUrl
        {
            get
            {
                return settingsUrl;
            }

            set
            {
                if (settingsUrl == value)
                    return;
                settingsUrl = value;
                OnPropertyChanged("SettingsUrl");
            }
        }

        public DateTime LastHqUpdate
        {
            get
            {
                return lastHqUpdate;
            }

            set
            {
                lastHqUpdate = value;
            }
        }


        public string LastGroupLoaded
        {
            get
            {
                return lastGroupLoaded;
            }

            set
            {
                if (lastGroupLoaded == value)
                    return;
                lastGroupLoaded = value;
                OnPropertyChanged("LastGroupLoaded");
            }
        }

        public DateTime LastGrpLoadDate
        {
            get
            {
                return lastGrpLoadDate;
            }

            set
            {
                if (lastGrpLoadDate == value)
                    return;
                lastGrpLoadDate = value;
                OnPropertyChanged("LastGrpLoadDate");
            }
        }

        public bool ShowLastFileImport
        {
            get
            {
                // True only when GroupId is null and ShouldBackUp is false, for example no group
                // with importDirty false. Any non-null GroupId makes it false.
                if (!IsHqMgrEnabled && !ShouldBackUp)
                    return true;
                else
                    return false;
            }
        }

        public string GroupName
        {
            get
            {
                // Falls back to GroupId while no name has been stored, so the id itself is shown
                // as the name.
                if (groupName != null)
                    return groupName;
                return GroupId;
            }
            set
            {
                // The check uses the stored field, not the getter's fallback. Assigning the
                // GroupId text while groupName is null still stores it and raises GroupName.
                if (groupName == value)
                    return;
                groupName = value;
                OnPropertyChanged("GroupName");
            }
        }
        #endregion

        /// <summary>
        /// Backing fields for the properties above. DetermineDownloadReady and the ShouldBackUp
        /// getter read these directly, and code here that writes them directly skips the setters'
        /// clamping and notifications.
        /// </summary>
        private int configNum;

        private int userConfigNum;

        private DateTime firstRunDate;

        private DateTime oldestRecordDate;

        private DateTime lastCompaction;

        private byte versionMinor;

        private byte versionBuild;

        private bool headerCollapsed;

        private string lastImportFile;

        private bool importDirty;
        private bool shouldBackUp;

        private bool isKB;

        private bool isSubway;

        private DateTime lastReportDate;
        private DateTime lastImportDate;
        private bool downloadPending;

        private bool isKiosk;

        private DateTime lastCalProgLoadRefresh;

        private byte versionMajor;

        private byte versionMinor2;

        private byte versionBuild2;

        private bool configDirty;

        private bool genSetsDirty;

        private bool usersDirty;

        private DateTime lastDbBackup;

        private bool downloadReady;

        private string machineName;
        private string groupId;
        
        private int settingsNum;

        private string location;
        private string address1;
        private string address2;

        private string iconBytes1;
        private string iconBytes2;

        private string storeNum;

        private string macAddr;
        private string settingsUrl;

        private DateTime lastHqUpdate;
        private string lastGroupLoaded;
        private DateTime lastGrpLoadDate;
        private string groupName;

        #region constructors
        public Configuration(int configNum, int userConfigNum, DateTime firstRunDate, DateTime oldestRecordDate,
            DateTime lastCompaction, byte versionMinor, byte versionBuild, bool headerCollapsed, string lastImportFile,
            bool importDirty, bool isKB, bool isSubway, DateTime lastReportDate,
            DateTime lastImportDate, bool downloadPending, DateTime lastCalProgLoadRefresh,
            byte versionMajor, byte versionMinor2, byte versionBuild2, bool configDirty, bool genSetsDirty, bool usersDirty, DateTime lastDbBackup,
            string machineName, string groupId, int settingsNum, string location, string address1, string address2, string iconBytes1, string iconBytes2,
            string storeNum, string mac, string settingsUrl, DateTime lastHqUpdate, string lastGroupLoaded, DateTime lastGrpLoadDate
            )
        {
            // Set before any property is assigned so ConfigNum does not mark the import dirty. It
            // is cleared on the last line, after which edits do mark it.
            isInitialLoad = true;
            // Change events raised during construction reach no handler, because nothing can
            // subscribe before the constructor returns.
            ConfigNum = configNum;
            UserConfigNum = userConfigNum;
            FirstRunDate = firstRunDate;
            OldestRecordDate = oldestRecordDate;
            LastCompaction = lastCompaction;
            VersionMinor = versionMinor;
            VersionBuild = versionBuild;
            HeaderCollapsed = headerCollapsed;
            LastImportFile = lastImportFile;
            // ImportDirty is taken directly from the stored record rather than being set as a side
            // effect of ConfigNum.
            ImportDirty = importDirty;
            IsKB = isKB;
            IsSubway = isSubway;
            // Two specific stored dates are replaced with a far-future date. Any other value is
            // stored as given.
            LastReportDate = (lastReportDate == new DateTime(2015, 1, 1) || lastReportDate == new DateTime(2014, 1, 1))
                ? new DateTime(2099, 1, 1) : lastReportDate;        //fix flag date
            LastImportDate = lastImportDate;
            DownloadPending = downloadPending;
            LastCalProgLoadRefresh = lastCalProgLoadRefresh;
            VersionMajor = versionMajor;
            VersionMinor2 = versionMinor2;
            VersionBuild2 = versionBuild2;
            // The dirty flags go through their setters. A true value runs DetermineDownloadReady,
            // so DownloadReady comes out true if any of the three is set, while false values leave
            // everything at default.
            ConfigDirty = configDirty;
            GenSetsDirty = genSetsDirty;
            UsersDirty = usersDirty;
            LastDbBackup = lastDbBackup;
            MachineName = machineName;
            GroupId = groupId;
            SettingsNum = settingsNum;
            Location = location;
            Address1 = address1;
            Address2 = address2;
            IconBytes1 = iconBytes1;
            IconBytes2 = iconBytes2;
            StoreNum = storeNum;
            MacAddr = mac;
            SettingsUrl = settingsUrl;
            LastHqUpdate = lastHqUpdate;
            LastGroupLoaded = lastGroupLoaded;
            LastGrpLoadDate = lastGrpLoadDate;
            isInitialLoad = false;
        }

        /// <summary>
        /// Leaves every field at its default: numbers zero, dates DateTime.MinValue, strings null
        /// and isInitialLoad false. A later ConfigNum assignment therefore marks the import dirty.
        /// </summary>
        public Configuration()
        {

        }
        #endregion

        #region methods

        /// <summary>
        /// Concatenates a prefix and three fixed numbers, giving "v7.0.62".
        /// </summary>
        public string GetCurrentVersionNum()
        {
            #region sync
            String thisVersion = "v" + 7+ "." + 0 +
                                            "." + 62;
            #endregion
            return thisVersion;
        }
        /// <summary>
        /// Produces the same numbers as GetCurrentVersionNum without the "v", giving "7.0.62". The
        /// two methods hold the numbers separately, so a change in one must be repeated in the
        /// other.
        /// </summary>
        public string GetCurrentVersionNum2()
        {
            #region sync
            String thisVersion = 7+ "." + 0 +
                                            "." + 62;
            #endregion
            return thisVersion;
        }

        private void DetermineDownloadReady()
        {
            // True when at least one of configDirty, genSetsDirty or usersDirty is set. For
            // example, only usersDirty true still gives true, and all three false gives false.
            if (configDirty || genSetsDirty || usersDirty)
                DownloadReady = true;
            else
                DownloadReady = false;
        }
        #endregion

        #region event handlers
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so the check skips the call instead of
            // throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region data binding 

        public string this[string propertyName]
        {
            get
            {
                // Returning null for every property name tells IDataErrorInfo consumers such as
                // WPF bindings that no property has an error.
                return null;
            }
        }

        public string Error
        {
            // Null reports no object-level error.
            get { return null; }
        }

        #endregion


    }
}
