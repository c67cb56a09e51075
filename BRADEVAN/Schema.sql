CREATE TABLE Configuration (ConfigNum int NOT NULL, FirstRunDate datetime, OldestRecordDate datetime, LastCompaction datetime, VersionMinor tinyint, VersionBuild tinyint, HeaderCollapsed bit);
ALTER TABLE Configuration ADD CONSTRAINT PK_Configuration PRIMARY KEY (ConfigNum);

CREATE TABLE Security (ID int NOT NULL IDENTITY (1,1), TempsSetupSuperAccess bit, ChecklistsSuperAccess bit, UsersSuperAccess bit, UserAccessLevelSuperAccess bit, ViewsSuperAccess bit, PrintingSuperAccess bit,
    HUnitsSuperAccess bit, DeviceHistorySuperAccess bit, OldDataSuperAccess bit, SecurityLogSuperAccess bit, ImportExportSuperAccess bit, RequireSoftwarePin bit);
ALTER TABLE Security ADD CONSTRAINT PK_Security PRIMARY KEY (ID);

CREATE TABLE ViewSettings (TypeID int NOT NULL, TempRes tinyint, TempUnits nvarchar(1), DateFormat nvarchar(25), TimeFormat nvarchar(25), InRangeColor nvarchar(25), CustomCorrOptionsColor nvarchar(25),
    CorrSessionEventsColor nvarchar(25), AdminAlertsColor nvarchar(25), ProgramCompleteColor nvarchar(25), RemeasureUndoColor nvarchar(25), TiltEventsColor nvarchar(25), ChecklistEventsColor nvarchar(25), GroupEvents bit,
    EventNumIndex tinyint, EventNumVisible bit, GroupNumIndex tinyint, GroupNumVisible bit, SeqNumIndex tinyint, SeqNumVisible bit, UnitSerialIndex tinyint, UnitSerialVisible bit, UnitNameIndex tinyint, UnitNameVisible bit,
    UserIndex tinyint, UserVisible bit, ProgramIndex tinyint, ProgramVisible bit, EquipmentIndex tinyint, EquipmentVisible bit, ItemIndex tinyint, ItemVisible bit, DateIndex tinyint, DateVisible bit, TimeIndex tinyint, TimeVisible bit,
    OutcomeIndex tinyint, OutcomeVisible bit, TempIndex tinyint, TempVisible bit, TempDiffIndex tinyint, TempDiffVisible bit, ZoneLimitsIndex tinyint, ZoneLimitsVisible bit, ZoneIndex tinyint, ZoneVisible bit);
ALTER TABLE ViewSettings ADD CONSTRAINT PK_ViewSettings PRIMARY KEY (TypeID);

CREATE TABLE GlobalSettings (ID int NOT NULL IDENTITY (1,1), CorrSessionDuration smallint, CorrSession2Enabled bit, CorrSessionAlarmEnabled bit, CorrSessionReminderEnabled bit, CorrSessionReminderInterval smallint,
    NotifyOnPurgingExpSession bit, CorrSessionExpAlarmDuration smallint, CorrSessionExpAlarmBright tinyint, CorrSessionReminderDuration smallint, CorrSessionReminderBright tinyint, LoadAllItemsProgram bit,
    AllItemsProgramName nvarchar(29), EnableAllItemsFilter bit, FilteredItemsProgramName nvarchar(29), AutoNameCalendarPrograms bit, TiltExpReminderEnabled bit, TiltExpReminderInterval smallint, AutoDiscardWhenTiltExpires bit,
    NotifyOnPurgingExpTilt bit, TiltReminderDuration smallint, TiltReminderBright tinyint, TtReminderDuration smallint, TtReminderBright tinyint, EnableOverdueTtAlarm bit, OverdueTtAlarmInterval tinyint,
    OverdueTtAlarmDuration smallint, OverdueTtAlarmBright tinyint, MinSecsBetweenInRange smallint, MinSecsToCorrectOutOfRange smallint, HTempRes tinyint, HTempUnits tinyint, HTimeFormat tinyint, HTimeRes tinyint,
    RequirePinToLogin bit, LcdBrightness bit, LcdContrast bit, CalibrateProbe bit, RestoreFactCalibration bit, PinKeypadSound bit, ResetPin bit, ReportTitle nvarchar(255), ReportSubtitle nvarchar(255), ReportPageLayout tinyint,
    ShowPowerOff bit, ShowLogInOut bit, ShowChecklists bit, ShowActiveTiltPeriods bit, ShowCorrectiveSessions bit, ShowTakeTemps bit, ShowSpotCheckTemps bit, ShowTimer bit, ShowClock bit, ShowSettings bit,
    ShowViewTempData bit, ShowInfoStatistics bit, AutoOffTimerMins tinyint, AutoOffTimerSecs tinyint, PreventAutoOffSpot bit, PreventAutoOffTimer bit, PreventAutoOffClock bit, PowerSaveReduction tinyint,
    PowerSaveTimerSecs smallint, EnableAutoOffTimer bit, EnablePowerSaveTimer bit, EnableCalendarPrograms bit, EnableChecklists bit, EnableCategories bit);
ALTER TABLE GlobalSettings ADD CONSTRAINT PK_GlobalSettings PRIMARY KEY (ID);

CREATE TABLE EventData (EventNum bigint NOT NULL, UnitName nvarchar(29), [User] nvarchar(29), EventDateTime datetime, Item nvarchar(29), Program nvarchar(29), Equipment nvarchar(29), SafeZone nvarchar(29),
    ZoneMin smallint, ZoneMax smallint, Temp smallint, OutcomeID tinyint, CorrectiveOption nvarchar(29));
ALTER TABLE EventData ADD CONSTRAINT PK_EventData PRIMARY KEY (EventNum);

CREATE TABLE SecurityEvents (EventDateTimeTicks bigint NOT NULL, Source nvarchar(255), LoggedInUser nvarchar(255), Target nvarchar(255), Description nvarchar(255));
ALTER TABLE SecurityEvents ADD CONSTRAINT PK_SecurityEvents PRIMARY KEY (EventDateTimeTicks);

CREATE TABLE Users (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), AccessLevelID tinyint, Count int, LastPinReset datetime);
ALTER TABLE Users ADD CONSTRAINT PK_Users PRIMARY KEY (ID);

CREATE TABLE HandheldUnits (SerialNum int NOT NULL, PcbRev nvarchar(1), VersionMinor tinyint, VersionBuild tinyint, VersionRevision tinyint, UnitName nvarchar(29), MfgDate datetime, LastConnDate datetime,
    TotalEvents bigint, LastCalibrationDate datetime, LastCalibratedBy nvarchar(29));
ALTER TABLE HandheldUnits ADD CONSTRAINT PK_HandheldUnits PRIMARY KEY (SerialNum);

CREATE TABLE Items (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), CategoryID smallint, AssignedZones varbinary(250));
ALTER TABLE Items ADD CONSTRAINT PK_Items PRIMARY KEY (ID);

CREATE TABLE Categories (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29));
ALTER TABLE Categories ADD CONSTRAINT PK_Categories PRIMARY KEY (ID);

CREATE TABLE Zones (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), FMDEnabled bit, Level0TempMin real, Level0TempMax real, Level0BelowMinOptions image, Level0AboveMaxOptions image,
    Level1TempMin real, Level1TempMax real, Level1BelowMinOptions image, Level1AboveMaxOptions image, Level2TempMin real, Level2TempMax real, Level2BelowMinOptions image, Level2AboveMaxOptions image);
ALTER TABLE Zones ADD CONSTRAINT PK_Zones PRIMARY KEY (ID);

CREATE TABLE Equipment (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), TempZoneID smallint, Items image, ReminderAlarms image);
ALTER TABLE Equipment ADD CONSTRAINT PK_Equipment PRIMARY KEY (ID);

CREATE TABLE TiltSets (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), MinInitialTemp real, MaxInitialTemp real, Hours tinyint, Mins tinyint, Items image);
ALTER TABLE TiltSets ADD CONSTRAINT PK_TiltSets PRIMARY KEY (ID);

CREATE TABLE Programs (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), [Load] bit, CheckOffItems bit, AutoReset bit, ProgramElements varbinary(150));
ALTER TABLE Programs ADD CONSTRAINT PK_Programs PRIMARY KEY (ID);

CREATE TABLE CalendarPrograms (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), [Load] bit, CheckOffItems bit, AutoReset bit, ProgramElements varbinary(150), Date datetime);
ALTER TABLE CalendarPrograms ADD CONSTRAINT PK_CalendarPrograms PRIMARY KEY (ID);

CREATE TABLE Checklists (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29));
ALTER TABLE Checklists ADD CONSTRAINT PK_Checklists PRIMARY KEY (ID);

CREATE TABLE ChecklistItems (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), Question nvarchar(135), Answer bit, AssignedChecklists image);
ALTER TABLE ChecklistItems ADD CONSTRAINT PK_ChecklistItems PRIMARY KEY (ID);

CREATE TABLE CorrectiveOptions (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), LogEvent bit, RequireSuperPin bit, ContinueSession bit, DirectiveBelowMin nvarchar(135), DirectiveAboveMax nvarchar(135));
ALTER TABLE CorrectiveOptions ADD CONSTRAINT PK_CorrectiveOptions PRIMARY KEY (ID);

CREATE TABLE DefaultCorrectiveOptions (ID int NOT NULL IDENTITY (1,1), SmallID smallint, Name nvarchar(29), LogEvent bit, RequireSuperPin bit, ContinueSession bit, DirectiveBelowMin nvarchar(135), DirectiveAboveMax nvarchar(135));
ALTER TABLE DefaultCorrectiveOptions ADD CONSTRAINT PK_DefaultCorrectiveOptions PRIMARY KEY (ID);

INSERT INTO DefaultCorrectiveOptions (SmallID, Name, LogEvent, RequireSuperPin, ContinueSession, DirectiveBelowMin, DirectiveAboveMax) VALUES (1, 'REMEASURE', 1, 0, 0, '', '');
INSERT INTO DefaultCorrectiveOptions (SmallID, Name, LogEvent, RequireSuperPin, ContinueSession, DirectiveBelowMin, DirectiveAboveMax) VALUES (2, 'UNDO', 1, 0, 0, '', '');
