/*
 * Holds station security options as one serializable object: mostly per-area super-access flags,
 * plus PIN, station mode and auto log-off settings. The constructor copies its twenty-four
 * arguments straight into the matching auto-properties with no checks, and every property stays
 * writable afterwards. One computed property instead reads the global repository settings each
 * time it is asked.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class SecuritySettings
    {
        /// <summary>
        /// Arguments are positional and almost all bool, so callers must keep this exact order;
        /// swapping two flags still compiles and silently grants or denies the wrong area.
        /// </summary>
        public SecuritySettings(bool tempsSetupSuperAccess, bool checklistsSuperAccess, bool usersSuperAccess, bool userAccessLevelSuperAccess,
            bool viewsSuperAccess, bool printingSuperAccess, bool autoImportSuperAccess, bool autoReportSuperAccess, bool hUnitsSuperAccess,
            bool deviceHistorySuperAccess, bool oldDataSuperAccess, bool securityLogSuperAccess, bool importExportSuperAccess,
            bool requireSoftwarePin, bool readOnlyStation, bool writeOnlyStation, bool bluetoothSuperAccess, bool deviceSuperAccess,
            bool newSecurityEvents, bool editModeSuperAccess, bool printerSuperAccess, bool helpSuperAccess, bool autoLogOff, int autoLogOffSecs)
        {
            // Each assignment goes through an auto-property setter, which only stores the value.
            TempsSetupSuperAccess = tempsSetupSuperAccess;
            ChecklistsSuperAccess = checklistsSuperAccess;
            UsersSuperAccess = usersSuperAccess;
            UserAccessLevelSuperAccess = userAccessLevelSuperAccess;
            ViewsSuperAccess = viewsSuperAccess;
            PrintingSuperAccess = printingSuperAccess;
            AutoImportSuperAccess = autoImportSuperAccess;
            AutoReportSuperAccess = autoReportSuperAccess;
            HUnitsSuperAccess = hUnitsSuperAccess;
            DeviceHistorySuperAccess = deviceHistorySuperAccess;
            OldDataSuperAccess = oldDataSuperAccess;
            SecurityLogSuperAccess = securityLogSuperAccess;
            ImportExportSuperAccess = importExportSuperAccess;
            RequireSoftwarePin = requireSoftwarePin;
            ReadOnlyStation = readOnlyStation;
            WriteOnlyStation = writeOnlyStation;
            BluetoothSuperAccess = bluetoothSuperAccess;
            DeviceSuperAccess = deviceSuperAccess;
            NewSecurityEvents = newSecurityEvents;
            EditModeSuperAccess = editModeSuperAccess;
            PrinterSuperAccess = printerSuperAccess;
            HelpSuperAccess = helpSuperAccess;
            AutoLogOff = autoLogOff;
            // The seconds are stored as given; zero or negative values are not rejected here, and
            // the value is kept even when autoLogOff is false.
            AutoLogOffSecs = autoLogOffSecs;
        }

        public bool TempsSetupSuperAccess { get; set; }
        public bool ChecklistsSuperAccess { get; set; }
        public bool UsersSuperAccess { get; set; }
        public bool UserAccessLevelSuperAccess { get; set; }
        public bool ViewsSuperAccess { get; set; }
        public bool PrintingSuperAccess { get; set; }
        public bool AutoImportSuperAccess { get; set; }
        public bool AutoReportSuperAccess { get; set; }
        public bool HUnitsSuperAccess { get; set; }
        public bool DeviceHistorySuperAccess { get; set; }
        public bool OldDataSuperAccess { get; set; }
        public bool SecurityLogSuperAccess { get; set; }
        public bool ImportExportSuperAccess { get; set; }
        public bool RequireSoftwarePin { get; set; }
        public bool ReadOnlyStation { get; set; }
        public bool WriteOnlyStation { get; set; }
        public bool BluetoothSuperAccess { get; set; }
        public bool DeviceSuperAccess { get; set; }
        public bool NewSecurityEvents { get; set; }
        public bool EditModeSuperAccess { get; set; }
        public bool PrinterSuperAccess { get; set; }
        public bool HelpSuperAccess { get; set; }
        public bool AutoLogOff { get; set; }
        public int AutoLogOffSecs { get; set; }

        /// <summary>
        /// Has no backing field, so it is not part of the serialized object; its value comes from
        /// Repository.Instance.GlobalSettings at read time, which must be set up before this is
        /// read.
        /// </summary>
        public bool EnableControlsToRequirePinForHandheldSettings
        {
            get { return Repository.Instance.GlobalSettings.RequireSupPin4CorrItems; }
        }
    }
}
