/*
 * Holds the program-wide settings as one serializable object, with a public property per setting,
 * filled by a single call to a very long positional constructor. Almost every parameter is copied
 * unchanged into the property of the same name. There are two exceptions: the cooling reheat
 * temperature, which is converted to Fahrenheit when the admin units are 'F', and the weekday
 * byte, which is wrapped in a WeekdaySelection. Three properties at the end have no parameter and
 * keep their defaults until set. Construction reads Repository.Instance.AdminSettings, so the
 * repository must be loaded first.
 */
using System;

namespace BRADEVAN
{
    /// <summary>
    /// Formatter-based serialization stores the auto-property backing fields, so every field type,
    /// WeekdaySelection included, must be serializable. Such deserialization does not run the
    /// constructor, so a stored reheat temperature is not converted a second time on load.
    /// </summary>
    [Serializable]
    public class GlobalSettings
    {
        /// <summary>
        /// Callers pass every argument by position, and neighbouring parameters often share a type
        /// (long runs of bool, byte and short). A shifted argument therefore still compiles and
        /// lands in the wrong setting. Adding a setting means adding both a parameter here and its
        /// assignment below, in matching places.
        /// </summary>
        public GlobalSettings(
            short corrSessionDuration, bool corrSession2Enabled, bool corrSessionAlarmEnabled, bool corrSessionReminderEnabled,
            short corrSessionReminderInterval, bool notifyOnPurgingExpSession, short corrSessionExpAlarmDuration,
            byte corrSessionExpAlarmBright, short corrSessionReminderDuration, byte corrSessionReminderBright,
            bool loadAllItemsProgram, string allItemsProgramName, bool allItemsAssignedZonesOnly, bool enableAllItemsFilter,
            string filteredItemsProgramName, bool autoNameCalendarPrograms, bool tiltEnableActiveTemps,
            bool tiltTempReminderEnabled, short tiltTempReminderInterval, bool tiltExpReminderEnabled,
            short tiltExpReminderInterval, bool autoDiscardWhenTiltExpires, bool notifyOnPurgingExpTilt,
            short tiltReminderDuration, byte tiltReminderBright, short ttReminderDuration, byte ttReminderBright,
            bool enableOverdueTtAlarm, byte overdueTtAlarmInterval, short overdueTtAlarmDuration, byte overdueTtAlarmBright,
            short minSecsBetweenInRange, short minSecsToCorrectOutOfRange, byte hTempRes, byte hTempUnits, byte hTimeFormat,
            byte hTimeRes, bool requirePinToLogin, bool requireSupPin4CorrItems, bool lcdBrightness, bool lcdContrast,
            bool calibrateProbe, bool restoreFactCalibration, bool pinKeypadSound, bool resetPin, bool probeType, bool bluetooth,
            string reportTitle, string reportSubtitle, byte reportPageLayout, bool showPowerOff, bool showLogInOut,
            bool showChecklists, bool showActiveTiltPeriods, bool showCorrectiveSessions, bool showTakeTemps,
            bool showCookingSessions, bool showCoolingSessions, bool showSpotCheckTemps, bool showTimer, bool showClock,
            bool showSettings, bool showViewTempData, bool showInfoStatistics, byte autoOffTimerMins, byte autoOffTimerSecs,
            bool preventAutoOffSpot, bool preventAutoOffTimer, bool preventAutoOffClock, byte powerSaveReduction,
            short powerSaveTimerSecs, bool enableAutoOffTimer, bool enablePowerSaveTimer, string logInScreenTitle,
            bool enableCalendarPrograms, bool enableChecklists, bool enableCategories, bool enableTempGroupReminders,
            bool enableProgramGroups, byte calProgramLoadScope, string subwayFranchise, byte subwayAmTargetHour,
            byte subwayAmTargetMin, byte subwayPmTargetHour, byte subwayPmTargetMin, bool subwayAutoSave, bool subwayAutoEmail,
            string iconBytes1, string iconBytes2, string iconBytes3, string iconBytes4, string iconBytes5, string iconBytes6,
            bool enableTempMethodOpts, bool enableMultiProcProgs, bool enableHoldingGroups, bool enableCookingGroups,
            bool enableCoolingGroups, bool enableTiltGroups, bool downloadProcSymbols, bool autoEndCooking,
            byte cookingPeriodHours, bool notifyOnPurgingCooking, bool coolReminderEnabled, short coolReminderInterval,
            short coolReminderDuration, byte coolReminderBrightness, byte coolingPurgeHours, bool notifyOnPurgingCooling,
            float coolReheatOptTemp, bool enableAutoEmail, byte emailProvider, string emailServer, int emailPort,
            string emailAccount, bool useSsl, bool useWindowsCredentials, string emailToAddress, bool disableAutoReport,
            bool autoReportAfterSync, bool autoReportAtInterval, bool autoReportDaily, bool autoReportWeekly,
            bool autoReportMonthly, bool autoReportCurrent, byte autoReportHour, byte autoReportMin, bool autoReportAM,
            byte autoReportMonthWeekIndex, byte autoReportWeekday, byte autoReportDayType, bool autoReportSave,
            string autoReportLocalPath, string autoReportCloudPath, bool autoReportCloud, bool autoReportLocal,
            bool emailReportView, bool emailSupervisorView, bool emailSummaryView, bool saveReportView, bool saveSupervisorView,
            bool saveSummaryView, bool autoImportSettings, bool autoImportLocal, bool autoImportCloud,
            string autoImportLocalPath, string autoImportCloudPath, bool autoImportUsers, byte autoImportInterval,
            byte autoImportHour, byte autoImportMin, bool autoImportAM, byte autoImportMonthWeekIndex, byte autoImportWeekday,
            byte autoImportDayType, string timer1Name, string timer2Name, string timer3Name, bool autoReportReminderEnabled,
            short autoReportReminderInterval, bool autoImportReminderEnabled, bool autoImportAutoImport,
            bool autoImportAutoReport, bool autoImportSubtitle, bool sftpEnabled, bool sftpVerifiedQuesAns,
            string progGroupsTitle, bool tempCloudRegistered, string tempCloudName, string tempCloudOwner, string tempCloudUuid,
            string tempCloudToken, bool autoSaveOnUpload, bool autoDeleteOnUpload, bool hideSupervisorData, float appScale,
            bool isPrepNTemp, bool startCookWhenBelowTemp, bool enableVeltadorMonitor, bool veltadorMonitorMonday,
            bool veltadorMonitorTuesday, bool veltadorMonitorWednesday, bool veltadorMonitorThursday, bool veltadorMonitorFriday,
            bool veltadorMonitorSaturday, bool veltadorMonitorSunday, string veltadorMonitorStationId,
            bool veltadorMonitorUseMachName, byte veltadorMonitorRefreshInterval, bool autoImportEmailAcct, bool autoImportIan,
            bool isRawTemp, byte progRemAlarmWeekdays, bool bTAutoOff, bool isDemoMode, bool autoClearDemoData,
            short autoClearCount, bool isFactCalMode, short tempStabilityElapsedTime, bool tiltShowExpTime, bool isPrepPal,
            bool prepPalEnabled, bool tempTakerEnabled)
        {
            // Most assignments are plain copies with no range or consistency checks, so values are
            // kept exactly as the caller passed them.
            CorrSessionDuration = corrSessionDuration;
            CorrSession2Enabled = corrSession2Enabled;
            CorrSessionAlarmEnabled = corrSessionAlarmEnabled;
            CorrSessionReminderEnabled = corrSessionReminderEnabled;
            CorrSessionReminderInterval = corrSessionReminderInterval;
            NotifyOnPurgingExpSession = notifyOnPurgingExpSession;
            CorrSessionExpAlarmDuration = corrSessionExpAlarmDuration;
            CorrSessionExpAlarmBright = corrSessionExpAlarmBright;
            CorrSessionReminderDuration = corrSessionReminderDuration;
            CorrSessionReminderBright = corrSessionReminderBright;
            // The program name strings are copied as given; null or empty names are accepted here.
            LoadAllItemsProgram = loadAllItemsProgram;
            AllItemsProgramName = allItemsProgramName;
            AllItemsAssignedZonesOnly = allItemsAssignedZonesOnly;
            EnableAllItemsFilter = enableAllItemsFilter;
            FilteredItemsProgramName = filteredItemsProgramName;
            AutoNameCalendarPrograms = autoNameCalendarPrograms;
            TiltEnableActiveTemps = tiltEnableActiveTemps;
            TiltTempReminderEnabled = tiltTempReminderEnabled;
            TiltTempReminderInterval = tiltTempReminderInterval;
            TiltExpReminderEnabled = tiltExpReminderEnabled;
            TiltExpReminderInterval = tiltExpReminderInterval;
            AutoDiscardWhenTiltExpires = autoDiscardWhenTiltExpires;
            NotifyOnPurgingExpTilt = notifyOnPurgingExpTilt;
            TiltReminderDuration = tiltReminderDuration;
            TiltReminderBright = tiltReminderBright;
            TtReminderDuration = ttReminderDuration;
            TtReminderBright = ttReminderBright;
            EnableOverdueTtAlarm = enableOverdueTtAlarm;
            OverdueTtAlarmInterval = overdueTtAlarmInterval;
            OverdueTtAlarmDuration = overdueTtAlarmDuration;
            OverdueTtAlarmBright = overdueTtAlarmBright;
            // These two are shorts, so each holds −32768 to 32767, and a negative value passes
            // through unchanged.
            MinSecsBetweenInRange = minSecsBetweenInRange;
            MinSecsToCorrectOutOfRange = minSecsToCorrectOutOfRange;
            // These four are kept as raw bytes rather than enums, so any value 0–255 is accepted.
            HTempRes = hTempRes;
            HTempUnits = hTempUnits;
            HTimeFormat = hTimeFormat;
            HTimeRes = hTimeRes;
            RequirePinToLogin = requirePinToLogin;
            RequireSupPin4CorrItems = requireSupPin4CorrItems;
            // Each flag from here to Bluetooth is a plain bool, taken as given.
            LcdBrightness = lcdBrightness;
            LcdContrast = lcdContrast;
            CalibrateProbe = calibrateProbe;
            RestoreFactCalibration = restoreFactCalibration;
            PinKeypadSound = pinKeypadSound;
            ResetPin = resetPin;
            ProbeType = probeType;
            Bluetooth = bluetooth;
            // The report title, subtitle and layout are stored unchanged; the layout byte is not
            // mapped to any enum in this class.
            ReportTitle = reportTitle;
            ReportSubtitle = reportSubtitle;
            ReportPageLayout = reportPageLayout;
            ShowPowerOff = showPowerOff;
            ShowLogInOut = showLogInOut;
            ShowChecklists = showChecklists;
            ShowActiveTiltPeriods = showActiveTiltPeriods;
            ShowCorrectiveSessions = showCorrectiveSessions;
            ShowTakeTemps = showTakeTemps;
            ShowCookingSessions = showCookingSessions;
            ShowCoolingSessions = showCoolingSessions;
            ShowSpotCheckTemps = showSpotCheckTemps;
            ShowTimer = showTimer;
            ShowClock = showClock;
            ShowSettings = showSettings;
            ShowViewTempData = showViewTempData;
            ShowInfoStatistics = showInfoStatistics;
            // Minutes and seconds are separate bytes, each taking 0–255; nothing here combines
            // them or limits seconds to 59.
            AutoOffTimerMins = autoOffTimerMins;
            AutoOffTimerSecs = autoOffTimerSecs;
            PreventAutoOffSpot = preventAutoOffSpot;
            PreventAutoOffTimer = preventAutoOffTimer;
            PreventAutoOffClock = preventAutoOffClock;
            // The reduction is a byte and the timer is a short, so these two have different
            // ranges.
            PowerSaveReduction = powerSaveReduction;
            PowerSaveTimerSecs = powerSaveTimerSecs;
            EnableAutoOffTimer = enableAutoOffTimer;
            EnablePowerSaveTimer = enablePowerSaveTimer;
            LogInScreenTitle = logInScreenTitle;
            EnableCalendarPrograms = enableCalendarPrograms;
            EnableChecklists = enableChecklists;
            EnableCategories = enableCategories;
            EnableTempGroupReminders = enableTempGroupReminders;
            EnableProgramGroups = enableProgramGroups;
            CalProgramLoadScope = calProgramLoadScope;
            SubwayFranchise = subwayFranchise;
            // The two target times are stored as separate hour and minute bytes, with no range
            // check on either.
            SubwayAmTargetHour = subwayAmTargetHour;
            SubwayAmTargetMin = subwayAmTargetMin;
            SubwayPmTargetHour = subwayPmTargetHour;
            SubwayPmTargetMin = subwayPmTargetMin;
            SubwayAutoSave = subwayAutoSave;
            SubwayAutoEmail = subwayAutoEmail;
            // The six icon strings are copied as given; nothing here parses or checks them.
            IconBytes1 = iconBytes1;
            IconBytes2 = iconBytes2;
            IconBytes3 = iconBytes3;
            IconBytes4 = iconBytes4;
            IconBytes5 = iconBytes5;
            IconBytes6 = iconBytes6;
            EnableTempMethodOpts = enableTempMethodOpts;
            EnableMultiProcProgs = enableMultiProcProgs;
            EnableHoldingGroups = enableHoldingGroups;
            EnableCookingGroups = enableCookingGroups;
            EnableCoolingGroups = enableCoolingGroups;
            EnableTiltGroups = enableTiltGroups;
            DownloadProcSymbols = downloadProcSymbols;
            AutoEndCooking = autoEndCooking;
            // The hour counts are bytes, so at most 255 hours can be stored.
            CookingPeriodHours = cookingPeriodHours;
            NotifyOnPurgingCooking = notifyOnPurgingCooking;
            CoolReminderEnabled = coolReminderEnabled;
            CoolReminderInterval = coolReminderInterval;
            CoolReminderDuration = coolReminderDuration;
            CoolReminderBrightness = coolReminderBrightness;
            CoolingPurgeHours = coolingPurgeHours;
            NotifyOnPurgingCooling = notifyOnPurgingCooling;
            // Stored in Celsius; shown in the user's units.
            CoolReheatOptTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? coolReheatOptTemp * 1.8f + 32f : coolReheatOptTemp;
            EnableAutoEmail = enableAutoEmail;
            // The provider is a raw byte; the server, account and recipient strings are stored as
            // given.
            EmailProvider = emailProvider;
            EmailServer = emailServer;
            // EmailPort is an int copied as given; nothing checks that it lies in the 0–65535 port
            // range.
            EmailPort = emailPort;
            EmailAccount = emailAccount;
            UseSsl = useSsl;
            UseWindowsCredentials = useWindowsCredentials;
            EmailToAddress = emailToAddress;
            DisableAutoReport = disableAutoReport;
            AutoReportAfterSync = autoReportAfterSync;
            AutoReportAtInterval = autoReportAtInterval;
            AutoReportDaily = autoReportDaily;
            AutoReportWeekly = autoReportWeekly;
            AutoReportMonthly = autoReportMonthly;
            AutoReportCurrent = autoReportCurrent;
            // The hour, minute and AM flag are stored as three separate fields, so any combination
            // the caller gives is kept.
            AutoReportHour = autoReportHour;
            AutoReportMin = autoReportMin;
            AutoReportAM = autoReportAM;
            // The month-week index, weekday and day type are bytes whose encoding is not defined
            // in this class.
            AutoReportMonthWeekIndex = autoReportMonthWeekIndex;
            AutoReportWeekday = autoReportWeekday;
            AutoReportDayType = autoReportDayType;
            AutoReportSave = autoReportSave;
            // The local and cloud paths are stored as raw strings, with no path validation here.
            AutoReportLocalPath = autoReportLocalPath;
            AutoReportCloudPath = autoReportCloudPath;
            AutoReportCloud = autoReportCloud;
            AutoReportLocal = autoReportLocal;
            EmailReportView = emailReportView;
            EmailSupervisorView = emailSupervisorView;
            EmailSummaryView = emailSummaryView;
            SaveReportView = saveReportView;
            SaveSupervisorView = saveSupervisorView;
            SaveSummaryView = saveSummaryView;
            AutoImportSettings = autoImportSettings;
            AutoImportLocal = autoImportLocal;
            AutoImportCloud = autoImportCloud;
            AutoImportLocalPath = autoImportLocalPath;
            AutoImportCloudPath = autoImportCloudPath;
            AutoImportUsers = autoImportUsers;
            // The auto-import schedule uses the same set of byte and flag fields as the
            // auto-report schedule above.
            AutoImportInterval = autoImportInterval;
            AutoImportHour = autoImportHour;
            AutoImportMin = autoImportMin;
            AutoImportAM = autoImportAM;
            AutoImportMonthWeekIndex = autoImportMonthWeekIndex;
            AutoImportWeekday = autoImportWeekday;
            AutoImportDayType = autoImportDayType;
            // The three timer names are copied as given.
            Timer1Name = timer1Name;
            Timer2Name = timer2Name;
            Timer3Name = timer3Name;
            AutoReportReminderEnabled = autoReportReminderEnabled;
            AutoReportReminderInterval = autoReportReminderInterval;
            AutoImportReminderEnabled = autoImportReminderEnabled;
            AutoImportAutoImport = autoImportAutoImport;
            AutoImportAutoReport = autoImportAutoReport;
            AutoImportSubtitle = autoImportSubtitle;
            SftpEnabled = sftpEnabled;
            SftpVerifiedQuesAns = sftpVerifiedQuesAns;
            ProgGroupsTitle = progGroupsTitle;
            TempCloudRegistered = tempCloudRegistered;
            TempCloudName = tempCloudName;
            TempCloudOwner = tempCloudOwner;
            // The parameter tempCloudUuid feeds TempCloudUUID; the names differ only in case.
            TempCloudUUID = tempCloudUuid;
            // The token is an ordinary string property, so it is serialized along with every other
            // setting.
            TempCloudToken = tempCloudToken;
            AutoSaveOnUpload = autoSaveOnUpload;
            AutoDeleteOnUpload = autoDeleteOnUpload;
            HideSupervisorData = hideSupervisorData;
            // AppScale is copied as given, with no check for zero or negative values.
            AppScale = appScale;
            IsPrepNTemp = isPrepNTemp;
            StartCookWhenBelowTemp = startCookWhenBelowTemp;
            EnableVeltadorMonitor = enableVeltadorMonitor;
            VeltadorMonitorMonday = veltadorMonitorMonday;
            VeltadorMonitorTuesday = veltadorMonitorTuesday;
            VeltadorMonitorWednesday = veltadorMonitorWednesday;
            VeltadorMonitorThursday = veltadorMonitorThursday;
            VeltadorMonitorFriday = veltadorMonitorFriday;
            VeltadorMonitorSaturday = veltadorMonitorSaturday;
            VeltadorMonitorSunday = veltadorMonitorSunday;
            VeltadorMonitorStationId = veltadorMonitorStationId;
            VeltadorMonitorUseMachName = veltadorMonitorUseMachName;
            VeltadorMonitorRefreshInterval = veltadorMonitorRefreshInterval;
            AutoImportEmailAcct = autoImportEmailAcct;
            AutoImportIan = autoImportIan;
            IsRawTemp = isRawTemp;
            // The byte is wrapped in a new WeekdaySelection, so each GlobalSettings gets its own
            // instance; copying the property elsewhere shares that instance by reference.
            ProgRemAlarmWeekdays = new WeekdaySelection(progRemAlarmWeekdays);
            BTAutoOff = bTAutoOff;
            IsDemoMode = isDemoMode;
            AutoClearDemoData = autoClearDemoData;
            // The count is a short copied as given.
            AutoClearCount = autoClearCount;
            IsFactCalMode = isFactCalMode;
            TempStabilityElapsedTime = tempStabilityElapsedTime;
            TiltShowExpTime = tiltShowExpTime;
            IsPrepPal = isPrepPal;
            PrepPalEnabled = prepPalEnabled;
            TempTakerEnabled = tempTakerEnabled;
        }

        /// <summary>
        /// The properties follow the constructor's parameter order, which keeps the two lists easy
        /// to compare when adding a setting.
        /// </summary>
        public short CorrSessionDuration { get; set; }
        public bool CorrSession2Enabled { get; set; }
        public bool CorrSessionAlarmEnabled { get; set; }
        public bool CorrSessionReminderEnabled { get; set; }
        public short CorrSessionReminderInterval { get; set; }
        public bool NotifyOnPurgingExpSession { get; set; }
        public short CorrSessionExpAlarmDuration { get; set; }
        public byte CorrSessionExpAlarmBright { get; set; }
        public short CorrSessionReminderDuration { get; set; }
        public byte CorrSessionReminderBright { get; set; }
        public bool LoadAllItemsProgram { get; set; }
        public string AllItemsProgramName { get; set; }
        public bool AllItemsAssignedZonesOnly { get; set; }
        public bool EnableAllItemsFilter { get; set; }
        public string FilteredItemsProgramName { get; set; }
        public bool AutoNameCalendarPrograms { get; set; }
        public bool TiltEnableActiveTemps { get; set; }
        public bool TiltTempReminderEnabled { get; set; }
        public short TiltTempReminderInterval { get; set; }
        public bool TiltExpReminderEnabled { get; set; }
        public short TiltExpReminderInterval { get; set; }
        public bool AutoDiscardWhenTiltExpires { get; set; }
        public bool NotifyOnPurgingExpTilt { get; set; }
        public short TiltReminderDuration { get; set; }
        public byte TiltReminderBright { get; set; }
        /// <summary>
        /// The reminder duration is a short and the brightness is a byte, matching the other
        /// reminder pairs.
        /// </summary>
        public short TtReminderDuration { get; set; }
        public byte TtReminderBright { get; set; }
        public bool EnableOverdueTtAlarm { get; set; }
        public byte OverdueTtAlarmInterval { get; set; }
        public short OverdueTtAlarmDuration { get; set; }
        public byte OverdueTtAlarmBright { get; set; }
        public short MinSecsBetweenInRange { get; set; }
        public short MinSecsToCorrectOutOfRange { get; set; }
        /// <summary>
        /// Plain byte settings; reading them elsewhere needs the same encoding the caller used.
        /// </summary>
        public byte HTempRes { get; set; }
        public byte HTempUnits { get; set; }
        public byte HTimeFormat { get; set; }
        public byte HTimeRes { get; set; }
        public bool RequirePinToLogin { get; set; }
        public bool RequireSupPin4CorrItems { get; set; }
        /// <summary>
        /// These are bools, so each holds only on or off.
        /// </summary>
        public bool LcdBrightness { get; set; }
        public bool LcdContrast { get; set; }
        public bool CalibrateProbe { get; set; }
        public bool RestoreFactCalibration { get; set; }
        public bool PinKeypadSound { get; set; }
        public bool ResetPin { get; set; }
        public bool ProbeType { get; set; }
        public bool Bluetooth { get; set; }
        public string ReportTitle { get; set; }
        public string ReportSubtitle { get; set; }
        /// <summary>
        /// A byte with no enum, so any 0–255 value is kept.
        /// </summary>
        public byte ReportPageLayout { get; set; }
        public bool ShowPowerOff { get; set; }
        public bool ShowLogInOut { get; set; }
        public bool ShowChecklists { get; set; }
        public bool ShowActiveTiltPeriods { get; set; }
        public bool ShowCorrectiveSessions { get; set; }
        public bool ShowTakeTemps { get; set; }
        public bool ShowCookingSessions { get; set; }
        public bool ShowCoolingSessions { get; set; }
        public bool ShowSpotCheckTemps { get; set; }
        public bool ShowTimer { get; set; }
        public bool ShowClock { get; set; }
        public bool ShowSettings { get; set; }
        public bool ShowViewTempData { get; set; }
        public bool ShowInfoStatistics { get; set; }
        /// <summary>
        /// Kept as two separate fields; any combined duration has to be computed by the reader.
        /// </summary>
        public byte AutoOffTimerMins { get; set; }
        public byte AutoOffTimerSecs { get; set; }
        public bool PreventAutoOffSpot { get; set; }
        public bool PreventAutoOffTimer { get; set; }
        public bool PreventAutoOffClock { get; set; }
        public byte PowerSaveReduction { get; set; }
        public short PowerSaveTimerSecs { get; set; }
        public bool EnableAutoOffTimer { get; set; }
        public bool EnablePowerSaveTimer { get; set; }
        public string LogInScreenTitle { get; set; }
        public bool EnableCalendarPrograms { get; set; }
        public bool EnableChecklists { get; set; }
        public bool EnableCategories { get; set; }
        public bool EnableTempGroupReminders { get; set; }
        public bool EnableProgramGroups { get; set; }
        /// <summary>
        /// Stored as a raw byte; this class assigns no meaning to its values.
        /// </summary>
        public byte CalProgramLoadScope { get; set; }
        public string SubwayFranchise { get; set; }
        public byte SubwayAmTargetHour { get; set; }
        public byte SubwayAmTargetMin { get; set; }
        public byte SubwayPmTargetHour { get; set; }
        public byte SubwayPmTargetMin { get; set; }
        public bool SubwayAutoSave { get; set; }
        public bool SubwayAutoEmail { get; set; }
        public string IconBytes1 { get; set; }
        public string IconBytes2 { get; set; }
        public string IconBytes3 { get; set; }
        public string IconBytes4 { get; set; }
        public string IconBytes5 { get; set; }
        public string IconBytes6 { get; set; }
        public bool EnableTempMethodOpts { get; set; }
        public bool EnableMultiProcProgs { get; set; }
        public bool EnableHoldingGroups { get; set; }
        public bool EnableCookingGroups { get; set; }
        public bool EnableCoolingGroups { get; set; }
        public bool EnableTiltGroups { get; set; }
        public bool DownloadProcSymbols { get; set; }
        public bool AutoEndCooking { get; set; }
        /// <summary>
        /// Both hour settings are bytes, limited to 0–255.
        /// </summary>
        public byte CookingPeriodHours { get; set; }
        public bool NotifyOnPurgingCooking { get; set; }
        public bool CoolReminderEnabled { get; set; }
        public short CoolReminderInterval { get; set; }
        public short CoolReminderDuration { get; set; }
        public byte CoolReminderBrightness { get; set; }
        public byte CoolingPurgeHours { get; set; }
        public bool NotifyOnPurgingCooling { get; set; }
        /// <summary>
        /// The constructor stores the converted value: a passed 74 becomes about 165.2 (74 × 1.8 +
        /// 32) when the admin units are 'F'. Any other units char, including lowercase 'f', leaves
        /// it unchanged. The setter does no conversion, and a later change of units does not
        /// reconvert an existing object.
        /// </summary>
        public float CoolReheatOptTemp { get; set; }
        public bool EnableAutoEmail { get; set; }
        public byte EmailProvider { get; set; }
        public string EmailServer { get; set; }
        /// <summary>
        /// Only the constructor's copy sets this, with no check on the port range.
        /// </summary>
        public int EmailPort { get; set; }
        public string EmailAccount { get; set; }
        public bool UseSsl { get; set; }
        public bool UseWindowsCredentials { get; set; }
        public string EmailToAddress { get; set; }
        public bool DisableAutoReport { get; set; }
        public bool AutoReportAfterSync { get; set; }
        public bool AutoReportAtInterval { get; set; }
        public bool AutoReportDaily { get; set; }
        public bool AutoReportWeekly { get; set; }
        public bool AutoReportMonthly { get; set; }
        public bool AutoReportCurrent { get; set; }
        public byte AutoReportHour { get; set; }
        public byte AutoReportMin { get; set; }
        public bool AutoReportAM { get; set; }
        public byte AutoReportMonthWeekIndex { get; set; }
        public byte AutoReportWeekday { get; set; }
        public byte AutoReportDayType { get; set; }
        public bool AutoReportSave { get; set; }
        public string AutoReportLocalPath { get; set; }
        public string AutoReportCloudPath { get; set; }
        public bool AutoReportCloud { get; set; }
        public bool AutoReportLocal { get; set; }
        public bool EmailReportView { get; set; }
        public bool EmailSupervisorView { get; set; }
        public bool EmailSummaryView { get; set; }
        public bool SaveReportView { get; set; }
        public bool SaveSupervisorView { get; set; }
        public bool SaveSummaryView { get; set; }
        public bool AutoImportSettings { get; set; }
        public bool AutoImportLocal { get; set; }
        public bool AutoImportCloud { get; set; }
        public string AutoImportLocalPath { get; set; }
        public string AutoImportCloudPath { get; set; }
        public bool AutoImportUsers { get; set; }
        /// <summary>
        /// The interval is a byte, so at most 255 in whatever unit the reader applies.
        /// </summary>
        public byte AutoImportInterval { get; set; }
        public byte AutoImportHour { get; set; }
        public byte AutoImportMin { get; set; }
        public bool AutoImportAM { get; set; }
        public byte AutoImportMonthWeekIndex { get; set; }
        public byte AutoImportWeekday { get; set; }
        public byte AutoImportDayType { get; set; }
        public string Timer1Name { get; set; }
        public string Timer2Name { get; set; }
        public string Timer3Name { get; set; }
        public bool AutoReportReminderEnabled { get; set; }
        public short AutoReportReminderInterval { get; set; }
        public bool AutoImportReminderEnabled { get; set; }
        public bool AutoImportAutoImport { get; set; }
        public bool AutoImportAutoReport { get; set; }
        public bool AutoImportSubtitle { get; set; }
        public bool SftpEnabled { get; set; }
        public bool SftpVerifiedQuesAns { get; set; }
        public string ProgGroupsTitle { get; set; }
        public bool TempCloudRegistered { get; set; }
        public string TempCloudName { get; set; }
        public string TempCloudOwner { get; set; }
        public string TempCloudUUID { get; set; }
        public string TempCloudToken { get; set; }
        public bool AutoSaveOnUpload { get; set; }
        public bool AutoDeleteOnUpload { get; set; }
        public bool HideSupervisorData { get; set; }
        /// <summary>
        /// Float scale copied as given; zero or negative values are not rejected.
        /// </summary>
        public float AppScale { get; set; }
        public bool IsPrepNTemp { get; set; }
        public bool StartCookWhenBelowTemp { get; set; }
        public bool EnableVeltadorMonitor { get; set; }
        public bool VeltadorMonitorMonday { get; set; }
        public bool VeltadorMonitorTuesday { get; set; }
        public bool VeltadorMonitorWednesday { get; set; }
        public bool VeltadorMonitorThursday { get; set; }
        public bool VeltadorMonitorFriday { get; set; }
        public bool VeltadorMonitorSaturday { get; set; }
        public bool VeltadorMonitorSunday { get; set; }
        public string VeltadorMonitorStationId { get; set; }
        public bool VeltadorMonitorUseMachName { get; set; }
        public byte VeltadorMonitorRefreshInterval { get; set; }
        public bool AutoImportEmailAcct { get; set; }
        public bool AutoImportIan { get; set; }
        public bool IsRawTemp { get; set; }
        /// <summary>
        /// A reference type that can be set to null; casting a null selection to byte then throws.
        /// </summary>
        public WeekdaySelection ProgRemAlarmWeekdays { get; set; }
        public bool BTAutoOff { get; set; }
        public bool IsDemoMode { get; set; }
        public bool AutoClearDemoData { get; set; }
        public short AutoClearCount { get; set; }
        public bool IsFactCalMode { get; set; }
        /// <summary>
        /// A short, so the largest value it can hold is 32767.
        /// </summary>
        public short TempStabilityElapsedTime { get; set; }
        public bool TiltShowExpTime { get; set; }
        public bool IsPrepPal { get; set; }
        public bool PrepPalEnabled { get; set; }
        public bool TempTakerEnabled { get; set; }
        /// <summary>
        /// LowEncryption, HighEncryption and DeviceFormat have no constructor parameter, so a new
        /// object holds false, false and 0 until they are set.
        /// </summary>
        public bool LowEncryption { get; set; }
        public bool HighEncryption { get; set; }
        /// <summary>
        /// A byte defaulting to 0 until set.
        /// </summary>
        public byte DeviceFormat { get; set; }
    }

    // One bit per weekday; 0x7F selects every day.
    [Serializable]
    public class WeekdaySelection
    {
        /// <summary>
        /// Keeps the byte as given; bits above the seven weekday bits are not masked off.
        /// </summary>
        public WeekdaySelection(byte weekdays)
        {
            Weekdays = weekdays;
        }

        /// <summary>
        /// Settable, so the selection can change after construction without making a new object.
        /// </summary>
        public byte Weekdays { get; set; }

        /// <summary>
        /// The cast returns the raw byte exactly as stored: for example, (byte)new
        /// WeekdaySelection(0x7F) gives 0x7F. Casting a null selection throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator byte(WeekdaySelection selection)
        {
            return selection.Weekdays;
        }
    }
}
