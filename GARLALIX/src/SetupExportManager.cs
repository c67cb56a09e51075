/*
 * Saves, restores and distributes the station's configuration. Export copies each repository
 * collection into a serializable wrapper or copy, writes them one after another with
 * BinaryFormatter into a settings.pt7 entry of a zip archive, and adds the item and category
 * images under img\. Import reads the same sequence back in DeserializeFromStream, where a stream
 * that ends early marks a file from an older format. ImportSettings then runs version-gated
 * migrations, puts back the station-local parts the caller chose not to import, saves each part to
 * the database and clears the repository caches. The write order in SerializeToFile and the read
 * order in DeserializeFromStream must stay identical; ExportQuestions and ImportQuestions use a
 * separate two-value format of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Compression;
using Microsoft.Win32;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Holds one export or import while it runs: SerializeToFile and DeserializeFromStream fill the
    /// same private fields, and ImportSettings reads and rewrites them before saving. The fields
    /// outlive each call, so the isFilePreVersion flags, which are only ever set to true here, stay
    /// true if the same object is used for a second import.
    /// </summary>
    public class SetupExportManager
    {
        /// <summary>
        /// Name of the zip entry that carries the serialized settings stream. On import, any entry
        /// whose name ends in .pt7, in any letter case, is deserialized, and every other entry is
        /// extracted as an image.
        /// </summary>
        public const string settingsOnlyFileName = "settings.pt7";
        /// <summary>
        /// Import choices fixed by the constructor. ImportSettings reads them to decide whether the
        /// file's value or the station's current value is saved for each optional part; importUsers
        /// and importSubtitle are also forced to true when the imported file turns on demo mode.
        /// </summary>
        private bool importUsers;
        private bool importSubtitle;
        private bool importAutoImportSettings;
        private bool importAutoReportSettings;
        private bool importEmailAcct;
        private bool importIan;
        /// <summary>
        /// Version number read from the file by DeserializeFromStream. On a new instance it stays 0
        /// when the file carries none, so every migration block of the form verMinorAndBuild &lt; N
        /// runs for such a file, and the 40012 block does not.
        /// </summary>
        private int verMinorAndBuild;
        /// <summary>
        /// Set by DeserializeFromStream when the stream ends before the section that marks each
        /// format; each flag drives one migration block in ImportSettings.
        /// </summary>
        private bool isFilePreVersion050;
        private bool isFilePreVersion5;
        private bool isFilePreVersion5_25;

        /// <summary>
        /// Working copies of each settings section. SerializeToFile fills them from the repository
        /// and writes them out; DeserializeFromStream fills them from a file; ImportSettings
        /// migrates and filters them and then hands them to the database save methods.
        /// </summary>
        private List<DBReadyCalendarProgram> calProgs;
        private List<DBReadyCategory> cats;
        private List<DBReadyChecklistItem> chklstItems;
        private List<DBReadyChecklist> chklsts;
        private List<DBReadyCorrectiveOption> corrOpts;
        private List<DBReadyCorrectiveOption> defaultCorrOpts;
        private List<DBReadyEquipment> equip;
        private GlobalSettings globSettings;
        private List<DBReadyFoodItem> foodItems;
        private List<DBReadyProgram> progs;
        private SecuritySettings secSettings;
        private List<DBReadyTiltSet> tiltSets;
        private List<User> users;
        private ViewSettings userSettings;
        private ViewSettings adminSettings;
        private List<DBReadyZone> zones;
        private List<OneItemGroup> tempGroups;
        private List<ProgramGroup> progGroups;
        private List<DBReadyDynamicTiltGroup> dynamicTiltGroups;
        private List<DBReadyDynamicChecklist> dynamicChecklists;
        private List<DBReadyCookingItem> cookingItems;
        private List<DBReadyCookingGroup> cookingGroups;
        private List<DBReadyDynamicCookingGroup> dynamicCookGroups;
        private List<CoolingOption> coolingOptions;
        private List<DBReadyCoolingGroup> coolingGroups;
        private List<DBReadyDynamicCoolingGroup> dynamicCoolGroups;
        private List<DBReadyReportTemplate> reportTemplates;
        private bool isSubway;
        private List<DBReadyPeriodicReport> periodicReports;
        private List<IANotification> iaNotifications;
        private List<VeltadorMonitorShift> veltadorMonitorShifts;
        private List<LabelDefaults> labelDefaults;
        private List<StoreGroup> storeGroups;
        /// <summary>
        /// Outcome flags for the caller. ImportSettings sets them when an existing periodic report
        /// or notification lost all of its target templates, or when one had to be disabled because
        /// the resulting settings have no email account. This class sets them but never clears
        /// them.
        /// </summary>
        public bool AutoReportDisabled { get; set; }
        public bool IANDisabled { get; set; }
        public bool MissingEmailAcct { get; set; }

        /// <summary>
        /// Records which optional parts ImportSettings will take from a file; users are the only
        /// part with no default.
        /// </summary>
        public SetupExportManager(bool includeUsers, bool includeAutoImport = false, bool includeAutoReport = false, bool includeSubtitle = false, bool includeEmailAcct = false, bool includeIan = false)
        {
            this.importUsers = includeUsers;
            this.importAutoImportSettings = includeAutoImport;
            this.importAutoReportSettings = includeAutoReport;
            // Example: with the station's TempTakerEnabled false and includeSubtitle false,
            // importSubtitle is still true, so the report subtitle fields come from the file; with
            // TempTakerEnabled true, includeSubtitle decides.
            this.importSubtitle = Repository.Instance.GlobalSettings.TempTakerEnabled ? includeSubtitle : true;
            this.importEmailAcct = includeEmailAcct;
            this.importIan = includeIan;
        }

        /// <summary>
        /// Asks the user for a .dt7 path and writes a full backup there through SerializeToFile
        /// with messages enabled. Returns false if the dialog is cancelled or an existing file at
        /// that path cannot be removed; otherwise it returns SerializeToFile's result.
        /// </summary>
        public bool ExportSettings()
        {
            bool retval = false;
            string dotExt = "dt7";
            string descript = "Data";
            SaveFileDialog dialog = new SaveFileDialog() { Filter = $"{descript} files (*.{dotExt})|*.{dotExt}", FilterIndex = 1, Title = "Save Backup File As..." };
            if (dialog.ShowDialog() == true)
            {
                // The check is case-sensitive, so a name the user typed as backup.DT7 becomes
                // backup.DT7.dt7; ImportSettings also opens a file as a zip archive only for the
                // exact lower-case .dt7 extension.
                if (!dialog.FileName.EndsWith(".dt7"))
                {
                    try
                    {
                        dialog.FileName += ".dt7";
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + "  –  Problem attempting to add .dt7 file extension: " + ex);
                        MyMessageBox.Show("The file does not have a valid file extension (.dt7). Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return retval;
                    }
                }
                // An existing file must be removed first: SerializeToFile opens the path with
                // ZipArchiveMode.Update, which opens an existing archive instead of replacing it,
                // so the old entries would remain and a second settings.pt7 entry would be added
                // beside the first.
                try
                {
                    if (File.Exists(dialog.FileName))
                    {
                        File.Delete(dialog.FileName);
                    }
                }
                catch (Exception)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + "  –  Problem deleting existing file. " + dotExt);
                    // The user may have opened the existing file and then opened this dialog, in which case we won't be able to delete it
                    MyMessageBox.Show("A problem occured attempting to overwrite a file with the same name.  Please delete the existing file and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return retval;
                }
            }
            else
            {
                return retval;
            }
            return SerializeToFile(dialog.FileName, false);
        }

        /// <summary>
        /// Builds a settings archive in the temp directory and uploads it for the given store group
        /// through HQManagerHelper, with SerializeToFile's messages suppressed. On success it shows
        /// a confirmation on the UI thread, logs who deployed, stamps the group's LastUpdated and
        /// saves the repository's store groups. A serialization or upload failure returns false,
        /// and this method shows no message for it.
        /// </summary>
        public async Task<bool> DeploySettings(StoreGroup grp)
        {
            bool retval = false;
            var filePath = Path.Combine(App.EnsureValidTempDir().FullName, "settings.zip");
            // The same temp name is used for each deployment and SerializeToFile opens it in
            // update mode, so a leftover archive from an earlier run is deleted first to keep it
            // from being extended.
            File.Delete(filePath);
            if (SerializeToFile(filePath, true))
            {
                // The local archive path is sent together with the group's SettingsFile reduced by
                // Path.GetFileName to its file-name part.
                retval = await HQManagerHelper.SendNewSettings(grp.StoreGroupID, grp.AccountID, filePath, Path.GetFileName(grp.SettingsFile));
            }

            if (retval)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MyMessageBox.Show("Transmission successful. Your current settings will propagate to the " + grp.Title + " group within 24 hrs.", "Deploy Settings", MessageBoxButton.OK);
                }));
                App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + " – " + grp.Title + " settings deployed by " + Repository.Instance.LoggedInUser?.Name);

                // LastUpdated is local time. The change reaches the database only by saving the
                // repository's StoreGroups collection, so grp must be an object held in that
                // collection for the new date to be stored.
                grp.LastUpdated = DateTime.Now;
                Repository.Instance.TTDatabase.SaveStoreGroups(Repository.Instance.StoreGroups);
            }
            return retval;
        }

        /// <summary>
        /// Writes a complete settings archive to filepath and returns true only if the zip was
        /// fully written. It first snapshots each section from the repository into the instance
        /// fields, then serializes them one after another into one settings.pt7 entry, then copies
        /// referenced images into the archive. With isAutomated set, failures are only logged;
        /// otherwise the user also sees one of two messages chosen by the exception text.
        /// </summary>
        public bool SerializeToFile(string filepath, bool isAutomated)
        {
            bool retval = false;
            // The snapshot order here is free, but the Serialize calls below must follow the exact
            // order DeserializeFromStream reads in. A new section has to be appended at the end of
            // both, because older files are recognised only by ending earlier than newer ones.
            calProgs = GetCalendarPrograms();
            cats = GetCategories();
            chklstItems = GetChecklistItems();
            chklsts = GetChecklists();
            corrOpts = GetCorrectiveOptions();
            defaultCorrOpts = GetDefaultCorrectiveOptions();
            equip = GetEquipment();
            // The settings objects are referenced, not wrapped, so the live GlobalSettings,
            // SecuritySettings and both view settings are what gets serialized.
            globSettings = Repository.Instance.GlobalSettings;
            foodItems = GetItems();
            progs = GetPrograms();
            secSettings = Repository.Instance.SecuritySettings;
            tiltSets = GetTiltSets();
            users = GetUsers();
            userSettings = Repository.Instance.UserSettings;
            adminSettings = Repository.Instance.AdminSettings;
            var zones = GetZones();
            tempGroups = GetOneItemGroups();
            progGroups = GetProgramGroups();
            dynamicTiltGroups = GetDynamicTiltGroups();
            dynamicChecklists = GetDynamicChecklists();
            cookingItems = GetCookingItems();
            cookingGroups = GetCookingGroups();
            dynamicCookGroups = GetDynamicCookGroups();
            coolingOptions = GetCoolingOptions();
            coolingGroups = GetCoolingGroups();
            dynamicCoolGroups = GetDynamicCoolGroups();
            reportTemplates = GetReportTemplates();
            isSubway = Repository.Instance.Configuration.IsSubway;
            periodicReports = GetPeriodicReports();
            iaNotifications = Repository.Instance.IANotifications.ToList();
            veltadorMonitorShifts = Repository.Instance.VeltadorMonitorShifts.ToList();
            labelDefaults = Repository.Instance.TTDatabase.GetAllLabelDefaults();
            // Store groups are written as an empty list, so an archive produced by this method
            // carries no groups in that final section.
            storeGroups = new List<StoreGroup>();

            // FormatterAssemblyStyle.Simple records assembly names without version details, so a
            // file written by one build can be resolved by another; the import side uses the same
            // style and resolves those names through SettingsBinder.
            BinaryFormatter bformat = new BinaryFormatter();
            bformat.AssemblyFormat = FormatterAssemblyStyle.Simple;

            try
            {
                // ZipFile.Open in Update mode creates the archive when the path does not exist;
                // both callers delete any existing file at that path beforehand.
                using (ZipArchive archive = ZipFile.Open(filepath, ZipArchiveMode.Update))
                {
                    using (Stream fStream = archive.CreateEntry(settingsOnlyFileName).Open())
                    {
                        // Sixteen mandatory sections come first, ending with zones.
                        // DeserializeFromStream reads them unconditionally and casts each to its
                        // expected type, so writing them in a different order makes the import
                        // fail with a cast error.
                        bformat.Serialize(fStream, calProgs);
                        bformat.Serialize(fStream, cats);
                        bformat.Serialize(fStream, chklstItems);
                        bformat.Serialize(fStream, chklsts);
                        bformat.Serialize(fStream, corrOpts);
                        bformat.Serialize(fStream, defaultCorrOpts);
                        bformat.Serialize(fStream, equip);
                        bformat.Serialize(fStream, globSettings);
                        bformat.Serialize(fStream, foodItems);
                        bformat.Serialize(fStream, progs);
                        bformat.Serialize(fStream, secSettings);
                        bformat.Serialize(fStream, tiltSets);
                        bformat.Serialize(fStream, users);
                        bformat.Serialize(fStream, userSettings);
                        bformat.Serialize(fStream, adminSettings);
                        bformat.Serialize(fStream, zones);
                        // From here on each value is optional on the reading side:
                        // DeserializeFromStream reads the next one only while bytes remain and
                        // treats an early end as a file from an older format.
                        bformat.Serialize(fStream, tempGroups);
                        bformat.Serialize(fStream, progGroups);
                        bformat.Serialize(fStream, dynamicTiltGroups);
                        bformat.Serialize(fStream, dynamicChecklists);
                        bformat.Serialize(fStream, cookingItems);
                        bformat.Serialize(fStream, cookingGroups);
                        bformat.Serialize(fStream, dynamicCookGroups);
                        bformat.Serialize(fStream, coolingOptions);
                        bformat.Serialize(fStream, coolingGroups);
                        bformat.Serialize(fStream, dynamicCoolGroups);
                        // chklstItems appears a second time. The reader replaces its first copy
                        // with this one, and when this copy is missing it sets
                        // isFilePreVersion5_25, which leads to UpgradeChecklistItems during
                        // import.
                        bformat.Serialize(fStream, chklstItems);
                        bformat.Serialize(fStream, reportTemplates);
                        // Three version integers follow. The reader assigns each to the same
                        // field, so the last one present wins: for a file written here that is
                        // App.VerMinorAndBuild, while a stream that ends after the first or second
                        // yields 5080 or 7000.
                        bformat.Serialize(fStream, 5080);
                        bformat.Serialize(fStream, 7000);
                        bformat.Serialize(fStream, App.VerMinorAndBuild);
                        // isSubway follows the version numbers, and ImportSettings applies it only
                        // when the file's version is at least 40012.
                        bformat.Serialize(fStream, isSubway);
                        bformat.Serialize(fStream, periodicReports);
                        bformat.Serialize(fStream, iaNotifications);
                        bformat.Serialize(fStream, veltadorMonitorShifts);
                        bformat.Serialize(fStream, labelDefaults);
                        bformat.Serialize(fStream, storeGroups);
                    }

                    // Images are gathered from items and then categories. An image whose entry
                    // name is already present is skipped, and a file missing on disk is skipped
                    // without error. Entries are stored under img\ with the file name only; import
                    // extracts each non-.pt7 entry by name into the image directory.
                    foreach (var fItem in Repository.Instance.Items)
                    {
                        if (!String.IsNullOrWhiteSpace(fItem.ImageUrl))
                        {
                            var file = new FileInfo(Path.Combine(App.ImageDirPath, fItem.ImageUrl));
                            if (file.Exists && archive.GetEntry(@"img\" + fItem.ImageUrl) == null)
                            {
                                archive.CreateEntryFromFile(file.FullName, @"img\" + file.Name);
                            }
                        }
                    }

                    foreach (var cat in Repository.Instance.Categories)
                    {
                        if (!String.IsNullOrWhiteSpace(cat.ImageUrl))
                        {
                            var file = new FileInfo(Path.Combine(App.ImageDirPath, cat.ImageUrl));
                            if (file.Exists && archive.GetEntry(@"img\" + cat.ImageUrl) == null)
                            {
                                archive.CreateEntryFromFile(file.FullName, @"img\" + file.Name);
                            }
                        }
                    }
                }

                retval = true;
            }
            catch (Exception ex)
            {
                App.Logger.Log(NLog.LogLevel.Trace, ex.ToString());
                // With isAutomated set no message is shown and the caller sees only the false
                // result; the exception text is logged in either case.
                if (!isAutomated)
                {
                    // The message is chosen by the English exception text for a file locked by
                    // another process; any other failure, serialization errors included, gets the
                    // generic message.
                    if (ex.Message.StartsWith("The process cannot access the file"))
                    {
                        MyMessageBox.Show("The system could not write to the file you chose.  Make sure it is not already open and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        MyMessageBox.Show("A problem occurred during export.  Please close any other applications/documents and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Exports only the checklist questions to a .qd7 file: the app's version number followed
        /// by the question list, the two values ImportQuestions reads back in that order. Returns
        /// false on cancel or on a write failure, the latter after a message and a log entry.
        /// </summary>
        public bool ExportQuestions()
        {
            bool retval = false;

            // Gathered before the dialog opens; GetChecklistItems also updates AssignedChecklists
            // and Answer on the live repository questions as it goes.
            var chklstItems = GetChecklistItems();

            string dotExt = "qd7";
            string descript = "Question data";
            SaveFileDialog dialog = new SaveFileDialog() { Filter = $"{descript} file (*.{dotExt})|*.{dotExt}", FilterIndex = 1, Title = "Save File As..." };
            if (dialog.ShowDialog() == true)
            {
                if (!dialog.FileName.EndsWith(".qd7"))
                {
                    try
                    {
                        dialog.FileName += ".qd7";
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show("The file does not have a valid file extension (.qd7). Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        App.Logger.Log(NLog.LogLevel.Trace, "Problem attempting to add .qd7 file extension: " + ex);
                        return retval;
                    }
                }

                UiServices.SetBusyState();
                BinaryFormatter bformat = new BinaryFormatter();
                bformat.AssemblyFormat = FormatterAssemblyStyle.Simple;

                try
                {
                    // SaveFileDialog.OpenFile opens the chosen path with FileMode.Create, creating
                    // or truncating it, so no separate delete is needed as in ExportSettings,
                    // where the zip is opened in update mode.
                    using (Stream fStream = dialog.OpenFile())
                    {
                        bformat.Serialize(fStream, App.VerMinorAndBuild);
                        bformat.Serialize(fStream, chklstItems);
                    }
                    retval = true;
                }
                catch (Exception ex)
                {
                    if (ex.Message.StartsWith("The process cannot access the file"))
                    {
                        MyMessageBox.Show("The system could not write to the file you chose.  Make sure it is not already open and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        MyMessageBox.Show("A problem occurred during export.  Please close any other applications/documents and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    App.Logger.Log(NLog.LogLevel.Trace, ex.ToString());
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads a settings file, migrates it to the current format and replaces the station's
        /// settings with it. A null filepath means a manual import: the file is chosen in a dialog
        /// and the user must confirm before anything is saved. Otherwise the file at filepath is
        /// applied without prompts, and failures are logged only when logIfFails is set. isHqMode
        /// imports update LastHqUpdate and leave LastImportFile and LatestSettings.dt7 alone.
        /// Returns true only when every step through the final configuration save and file copy
        /// succeeded.
        /// </summary>
        public bool ImportSettings(string filepath, bool logIfFails = false, bool isHqMode = false)
        {
            /* This is a hacky way to block the MainWindow.Center() function – basically when settings are imported and then the page
             * is refreshed, it put the app back on 'Contents'. There's probably a better way of doing this, but I haven't found it yet */
            Repository.Instance.ImportInProgress = true;

            var retval = false;
            bool manualImport = filepath == null;
            FileInfo file = null;
            OpenFileDialog dialog = null;

            if (manualImport)
            {
                var result = false;
                // The dialog is created and shown on the UI thread through the dispatcher, and its
                // outcome comes back through the captured result and dialog variables.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    dialog = new OpenFileDialog() { Filter = "Data files (*.dt7, *.dt6, *.dt5, *.dat)|*.dt7;*.dt6;*.dt5;*.dat", FilterIndex = 1, Title = "Select File To Import..." };
                    result = (bool)dialog.ShowDialog();
                }));
                
                if (result)
                {
                    file = new FileInfo(dialog.FileName);
                }
                else
                {
                    Repository.Instance.ImportInProgress = false;
                    return retval;
                }
            }
            else
            {
                file = new FileInfo(filepath);
            }

            // This clears the read-only attribute on the chosen file itself, a lasting change on
            // disk.
            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;
            }

            try
            {
                // Only the exact lower-case .dt7 extension is opened as a zip archive; .dt6, .dt5,
                // .dat and any other extension, .DT7 included, are read as a bare serialized
                // stream.
                if (file.Extension == ".dt7")
                {
                    App.EnsureValidTempDir();
                    App.EnsureValidImageDir();

                    // Entries are handled by name only: those ending in .pt7 are extracted to the
                    // temp directory and deserialized, and all others are written into the image
                    // directory, overwriting images of the same name. An archive with several .pt7
                    // entries would have each one overwrite the fields filled by the one before.
                    using (ZipArchive archive = ZipFile.OpenRead(file.FullName))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            if (entry.FullName.EndsWith(".pt7", StringComparison.OrdinalIgnoreCase))
                            {
                                // The settings entry is extracted to disk first because
                                // DeserializeFromStream compares Position with Length to find
                                // where each optional section begins, and a file stream supports
                                // both while a zip entry's decompression stream does not.
                                var tempFilePath = Path.Combine(App.TempDirPath, entry.Name);
                                entry.ExtractToFile(tempFilePath, true);
                                var tempFile = new FileInfo(tempFilePath);

                                using (Stream fStream = tempFile.OpenRead())
                                {
                                    DeserializeFromStream(fStream);
                                }
                            }
                            else
                            {
                                try
                                {
                                    entry.ExtractToFile(Path.Combine(App.ImageDirPath, entry.Name), true);
                                }
                                catch (IOException ex)
                                {
                                    if (ex.Message.Contains("The process cannot access the file"))
                                    {
                                        App.Logger.Log(NLog.LogLevel.Trace, $"{App.CurrentVersionNum}  –  Error extracting image file: {ex}");
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    using (Stream fStream = file.OpenRead())
                    {
                        DeserializeFromStream(fStream);
                    }
                }

                // Files from a newer build are refused after reading but before any database save.
                // Example: a file carrying 80012 on a build reporting 80010 stops here and returns
                // false.
                if (verMinorAndBuild > App.VerMinorAndBuild)
                {
                    if (manualImport)
                    {
                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                        { return MyMessageBox.Show("Unable to import settings from this file, as it was created with a higher software version.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand); }));
                    }
                    else
                    {
                        App.Logger.Log(NLog.LogLevel.Trace, "Unable to auto-import settings from " + filepath + ", as it was created with a higher software version.");
                    }
                    Repository.Instance.ImportInProgress = false;
                    return retval;
                }

                // The confirmation text is chosen from the imported GlobalSettings, checking demo
                // mode before factory-calibration mode, so a file with both flags shows only the
                // demo warning.
                if (manualImport)
                {
                    MessageBoxResult result = MessageBoxResult.None;
                    var msg = string.Empty;

                    if (globSettings.IsDemoMode)
                    {
                        msg = "******* ATTENTION *******\n\nBy importing this file, you will put your system in DEMO MODE. This is only intended for VELTADOR Technicians and could lead to possible data loss.\n\nAre you sure you want to put your system in DEMO MODE?";
                        // Demo mode forces users and the report subtitle to come from the file
                        // regardless of the constructor's choices, and an AutoClearCount of 0
                        // becomes 20.
                        importUsers = true;
                        importSubtitle = true;
                        if (globSettings.AutoClearCount == 0)
                        globSettings.AutoClearCount = 20;
                    }
                    else if (globSettings.IsFactCalMode)
                    {
                        msg = "******* ATTENTION *******\n\nBy importing this file, you will put your system in FACTORY CALIBRATION MODE. This is only intended for VELTADOR Technicians and could result in the incorrect calibration of your devices.\n\nAre you sure you want to put your system in FACTORY CALIBRATION MODE?";
                    }
                    else
                    {
                        msg = "Importing this file will change your current settings.\n\nHINT: Creating a backup file first will allow you to restore these settings later if desired.\n\nAre you sure you wish to proceed with import?";
                    }

                    Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                    { return result = MyMessageBox.Show(msg, "Notice", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation); }));

                    // Only Cancel stops the import here. No database save has run yet, though
                    // images from a .dt7 archive are already in the image directory.
                    if (result == MessageBoxResult.Cancel)
                    {
                        Repository.Instance.ImportInProgress = false;
                        return retval;
                    }
                    else
                    {
                        if (Repository.Instance.GlobalSettings.IsDemoMode)
                        {
                            App.Logger.Log(NLog.LogLevel.Trace, "DEMO MODE enabled with Auto-Clear turned " + (Repository.Instance.GlobalSettings.AutoClearDemoData ? "on." : "off."));
                        }
                        else if (Repository.Instance.GlobalSettings.IsFactCalMode)
                        {
                            App.Logger.Log(NLog.LogLevel.Trace, "Factory Calibration Mode enabled via file import by " + Repository.Instance.LoggedInUser?.Name);
                        }
                    }
                }

                // Migrations follow in this fixed order, and several can apply to one file. The
                // three isFilePreVersion flags come from sections missing in
                // DeserializeFromStream; the numeric blocks compare verMinorAndBuild with
                // thresholds. Example: a file at 50010 fails every lower check through 50006, so
                // of those only the else branch of the 8001 check runs; it then runs the 40012
                // block and the blocks for 50014, 50019, 50047, 50055, 60015 and 70000, and skips
                // the two ranges that start at 70000.
                if (isFilePreVersion050)
                {
                    // These files held one session duration for all corrective options;
                    // SetIndividualCorrOptionSessionDurations copies it into each option's Hours
                    // and Mins.
                    corrOpts = SetIndividualCorrOptionSessionDurations(corrOpts, globSettings.CorrSessionDuration);
                }

                // Files without the cooking and cooling sections get defaults for those features,
                // and feature switches are derived from what the file contains. Example: a file
                // with at least one equipment entry and no checklists gets EnableHoldingGroups
                // true and EnableChecklists false.
                if (isFilePreVersion5)
                {
                    adminSettings.CookingEventsColor = "Firebrick";
                    adminSettings.CoolingEventsColor = "SteelBlue";
                    userSettings.CookingEventsColor = "Firebrick";
                    userSettings.CoolingEventsColor = "SteelBlue";
                    globSettings.AllItemsAssignedZonesOnly = true;
                    globSettings.CookingPeriodHours = 4;
                    globSettings.CoolReminderEnabled = true;
                    globSettings.CoolReminderInterval = 28;
                    globSettings.CoolReminderDuration = 30;
                    globSettings.CoolReminderBrightness = 5;
                    globSettings.CoolingPurgeHours = 4;
                    // The reheat temperature is stored in the unit the admin view uses: 165 for
                    // 'F', otherwise 73.89, which is (165 - 32) × 5 / 9 rounded to two places.
                    globSettings.CoolReheatOptTemp = adminSettings.TempUnits == 'F' ? 165f : 73.89f;
                    globSettings.UseSsl = true;

                    if (foodItems.Where(itm => itm.InputType == 1).Count() > 0)
                    {
                        globSettings.EnableTempMethodOpts = true;
                    }
                    else
                    {
                        globSettings.EnableTempMethodOpts = false;
                    }

                    if (equip.Count > 0)
                    {
                        globSettings.EnableHoldingGroups = true;
                    }
                    else
                    {
                        globSettings.EnableHoldingGroups = false;
                    }

                    if (tiltSets.Count > 0)
                    {
                        globSettings.EnableTiltGroups = true;
                    }
                    else
                    {
                        globSettings.EnableTiltGroups = false;
                    }

                    if (chklsts.Count > 0)
                    {
                        globSettings.EnableChecklists = true;
                    }
                    else
                    {
                        globSettings.EnableChecklists = false;
                    }

                    // EnableMultiProcProgs is only raised here and never lowered, so a file that
                    // already had it true keeps it.
                    if (globSettings.EnableHoldingGroups || globSettings.EnableTiltGroups || globSettings.EnableChecklists)
                    {
                        globSettings.EnableMultiProcProgs = true;
                    }

                    // With multi-process programs off, programs and calendar programs of member
                    // type 0 are moved to type 1.
                    if (!globSettings.EnableMultiProcProgs)
                    {
                        foreach (var prog in progs.Where(prog => prog.ProgramMemberType == 0))
                        {
                            prog.ProgramMemberType = 1;
                        }
                        foreach (var prog in calProgs.Where(prog => prog.ProgramMemberType == 0))
                        {
                            prog.ProgramMemberType = 1;
                        }
                    }

                    // Checklists are rebuilt from each question's AssignedChecklists; the rebuild
                    // runs only when both lists are non-empty.
                    if (chklsts.Count > 0 && chklstItems.Count > 0)
                    {
                        chklsts = UpgradeChecklists(chklsts, chklstItems);
                    }
                }

                // Files without the second question copy get auto-report and auto-import defaults,
                // and UpgradeChecklistItems turns their yes/no answers into the AnswerIndex and
                // answer-pool form.
                if (isFilePreVersion5_25)
                {
                    globSettings.DisableAutoReport = true;
                    globSettings.AutoReportWeekly = true;
                    globSettings.AutoReportCurrent = true;
                    globSettings.AutoReportHour = 5;
                    globSettings.AutoReportMonthWeekIndex = 4;
                    globSettings.AutoReportWeekday = 5;
                    globSettings.AutoReportDayType = 5;
                    globSettings.AutoReportLocal = true;
                    globSettings.EmailSupervisorView = true;
                    globSettings.SaveSupervisorView = true;
                    globSettings.AutoImportLocal = true;
                    globSettings.AutoImportInterval = 1;
                    globSettings.AutoImportHour = 5;
                    globSettings.AutoImportMonthWeekIndex = 4;
                    globSettings.AutoImportWeekday = 5;
                    globSettings.AutoImportDayType = 5;
                    globSettings.AutoReportReminderEnabled = true;
                    globSettings.AutoReportReminderInterval = 60;
                    globSettings.AutoImportReminderEnabled = true;

                    if (chklstItems.Count > 0)
                    {
                        chklstItems = UpgradeChecklistItems(chklstItems);
                    }
                }

                // For files below 5080 the auto-import inclusion flags in GlobalSettings are set:
                // auto-import and auto-report settings on, subtitle off.
                if (verMinorAndBuild < 5080)
                {
                    globSettings.AutoImportAutoImport = true;
                    globSettings.AutoImportAutoReport = true;
                    globSettings.AutoImportSubtitle = false;
                }

                // UpgradeChecklistItems2 turns custom-answer questions into photo questions.
                if (verMinorAndBuild < 7000)
                {
                    if (chklstItems.Count > 0)
                    {
                        chklstItems = UpgradeChecklistItems2(chklstItems);
                    }
                }

                // ProbeType is seeded from the CalibrateProbe value.
                if (verMinorAndBuild < 7001)
                {
                    globSettings.ProbeType = globSettings.CalibrateProbe;
                }

                // Files below 8001 get fixed widths of 200 and 165 for both views and each report
                // template. Newer files carry the widths in QuestionWidthValue and
                // AnswerWidthValue, which are copied back through the QuestionWidth and
                // AnswerWidth properties while isDeserializing is raised, and the flag is lowered
                // again afterwards.
                if (verMinorAndBuild < 8001)
                {
                    adminSettings.QuestionWidth = 200.0;
                    adminSettings.AnswerWidth = 165.0;
                    userSettings.QuestionWidth = 200.0;
                    userSettings.AnswerWidth = 165.0;
                    foreach (var template in reportTemplates)
                    {
                        template.QuestionWidth = 200.0;
                        template.AnswerWidth = 165.0;
                    }
                }
                else
                {
                    userSettings.isDeserializing = true;
                    userSettings.QuestionWidth = userSettings.QuestionWidthValue;
                    userSettings.AnswerWidth = userSettings.AnswerWidthValue;
                    userSettings.isDeserializing = false;

                    adminSettings.isDeserializing = true;
                    adminSettings.QuestionWidth = adminSettings.QuestionWidthValue;
                    adminSettings.AnswerWidth = adminSettings.AnswerWidthValue;
                    adminSettings.isDeserializing = false;
                }

                // LogAnswer is switched on for each question and the program-group title gets its
                // default text.
                if (verMinorAndBuild < 8005)
                {
                    foreach (var item in chklstItems)
                    {
                        item.LogAnswer = true;
                    }
                    globSettings.ProgGroupsTitle = "Program Groups";
                }

                // Only files at 40012 or above change the station's configuration flag; for older
                // files it stays as it was, whatever isSubway holds.
                if (verMinorAndBuild >= 40012)
                {
                    Repository.Instance.Configuration.IsSubway = isSubway;
                }

                // Bluetooth takes the value of RequirePinToLogin, and CalProgramLoadScope values 7
                // and 8 are renumbered to 3 and 5; other values pass unchanged.
                if (verMinorAndBuild < 50000)
                {
                    globSettings.Bluetooth = globSettings.RequirePinToLogin;

                    if (globSettings.CalProgramLoadScope == 7)
                    {
                        globSettings.CalProgramLoadScope = 3;
                    }
                    else if (globSettings.CalProgramLoadScope == 8)
                    {
                        globSettings.CalProgramLoadScope = 5;
                    }
                }

                // LowEncryption is switched on for files below 50006.
                if (verMinorAndBuild < 50006)
                {
                    globSettings.LowEncryption = true;
                }

                // Files below 50014 kept auto-report choices in GlobalSettings instead of in
                // templates. The four flags record whether each of the two built-in views was
                // auto-saved or auto-emailed, each requiring AutoReportAtInterval, and they decide
                // AutoSave and AutoEmail on the templates built below.
                if (verMinorAndBuild < 50014)
                {
                    var reportView = globSettings.AutoReportAtInterval && globSettings.AutoReportSave && globSettings.SaveReportView;
                    var supervisorView = globSettings.AutoReportAtInterval && globSettings.AutoReportSave && globSettings.SaveSupervisorView;
                    var reportEmail = globSettings.AutoReportAtInterval && globSettings.EnableAutoEmail && globSettings.EmailReportView;
                    var supervisorEmail = globSettings.AutoReportAtInterval && globSettings.EnableAutoEmail && globSettings.EmailSupervisorView;

                    DBReadyReportTemplate template;

                    // Existing templates are renumbered from 3 upward by position, leaving
                    // SmallIDs 1 and 2 for the two built-in templates inserted next. Their
                    // auto-save or auto-email is cleared when either built-in view takes over that
                    // role. Example: three templates become 3, 4 and 5.
                    for (int i = 0; i < reportTemplates.Count; i++)
                    {
                        template = reportTemplates[i];
                        if (template.BaseTypeID == 2)
                        {
                            template.HideSupervisorData = true;
                        }
                        template.ForPublicView = false;
                        template.SmallID = (short)(i + 3);

                        if (reportView || supervisorView)
                        {
                            template.AutoSave = false;
                        }
                        if (reportEmail || supervisorEmail)
                        {
                            template.AutoEmail = false;
                        }
                    }

                    // Inserting the supervisor template and then the report template at index 0
                    // leaves the order Report View (1), Supervisor View (2), then the rest; with
                    // three existing templates the SmallIDs end as 1, 2, 3, 4, 5.
                    reportTemplates.Insert(0, new DBReadyReportTemplate(new ReportTemplate(adminSettings, isAdminSettings: true)));
                    template = reportTemplates[0];
                    template.Name = "Supervisor View";
                    template.BaseTypeID = 1;
                    if (Repository.Instance.Configuration.IsSubway)
                    {
                        template.ViewScope = Scope.Restaurant;
                    }
                    else
                    {
                        template.ViewScope = Scope.Area;
                    }
                    template.ForPublicView = false;
                    template.SmallID = 2;
                    if (supervisorView)
                    {
                        template.AutoSave = true;
                    }
                    if (supervisorEmail)
                    {
                        template.AutoEmail = true;
                    }

                    reportTemplates.Insert(0, new DBReadyReportTemplate(new ReportTemplate(userSettings, isAdminSettings: false)));
                    template = reportTemplates[0];
                    template.Name = "Report View";
                    if (Repository.Instance.Configuration.IsSubway)
                    {
                        template.ViewScope = Scope.Restaurant;
                    }
                    else
                    {
                        template.ViewScope = Scope.Area;
                    }
                    template.ForPublicView = true;
                    template.SmallID = 1;
                    if (reportView)
                    {
                        template.AutoSave = true;
                    }
                    if (reportEmail)
                    {
                        template.AutoEmail = true;
                    }

                    // The rebuilt templates are saved at once and the cache dropped, so
                    // Repository.Instance.ReportTemplates, read just below, returns these
                    // templates with their new SmallIDs instead of the station's previous ones.
                    // This save runs before the main save sequence, so it stays in place even if a
                    // later step throws.
                    Repository.Instance.TTDatabase.SaveReportTemplates(reportTemplates);
                    Repository.Instance.ReportTemplates = null; // force reload

                    if (globSettings.AutoReportAtInterval)
                    {
                        // The alternative report template list is used only when the
                        // configuration's IsSubway flag is set and the file holds at least
                        // TempTaking.SUBWAY_REPORT_ITEM_COUNT food items; every other case uses
                        // ReportTemplates.
                        var templates = (
                            Repository.Instance.Configuration.IsSubway && (foodItems.Count < TempTaking.SUBWAY_REPORT_ITEM_COUNT) // don't create FSR for Subway when no food items are imported
                            ? Repository.Instance.ReportTemplates
                            : Repository.Instance.Configuration.IsSubway ? Repository.Instance.SubwayReportTemplates
                            : Repository.Instance.ReportTemplates);
                        // Targets are the SmallIDs of templates flagged for auto-save or
                        // auto-email, sorted ascending so that SequenceEqual below compares the
                        // two sets by value.
                        var targets = templates.Where(t => t.AutoSave).Select(t => t.SmallID).OrderBy(t => t).ToArray();
                        var emailTargets = templates.Where(t => t.AutoEmail).Select(t => t.SmallID).OrderBy(t => t).ToArray();
                        var result = false;

                        // One periodic report reproduces the old auto-save schedule: weekly if
                        // AutoReportWeekly, else monthly if AutoReportMonthly, else daily over a
                        // fixed window from 12:00 AM to 11:59 PM. Its save location, cloud path
                        // and two icon byte fields come from GlobalSettings.
                        if (globSettings.AutoReportSave)
                        {
                            var rep = new PeriodicReport();
                            if (globSettings.AutoReportWeekly)
                            {
                                rep.ReportInterval = ReportInterval.Weekly;
                                rep.Weekday = globSettings.AutoReportWeekday;
                            }
                            else if (globSettings.AutoReportMonthly)
                            {
                                rep.ReportInterval = ReportInterval.Monthly;
                                rep.WeekIndex = globSettings.AutoReportMonthWeekIndex;
                                rep.DayType = globSettings.AutoReportDayType;
                            }
                            else
                            {
                                rep.ReportInterval = ReportInterval.Daily;
                                rep.DailyStartHour = 12;
                                rep.DailyStartMin = 0;
                                rep.DailyStartAM = true;
                                rep.DailyEndHour = 11;
                                rep.DailyEndMin = 59;
                                rep.DailyEndAM = false;
                            }
                            rep.CurrentData = globSettings.AutoReportCurrent;
                            rep.ReportHour = globSettings.AutoReportHour;
                            rep.ReportMin = globSettings.AutoReportMin;
                            rep.AMReport = globSettings.AutoReportAM;
                            rep.IncludeEmptyReport = true;
                            rep.ReminderEnabled = globSettings.AutoReportReminderEnabled;
                            rep.ReminderInterval = globSettings.AutoReportReminderInterval;
                            rep.TargetTemplates = targets;
                            rep.SaveReport = globSettings.AutoReportSave;
                            rep.LocalSavePath = globSettings.AutoReportLocalPath;
                            rep.SaveToCloud = globSettings.AutoReportCloud;
                            rep.CloudSavePath = globSettings.AutoReportCloudPath;
                            rep.IconBytes3 = globSettings.IconBytes3;
                            rep.IconBytes4 = globSettings.IconBytes4;

                            rep.ReportIntervalStr = rep.BuildReportIntervalString();
                            rep.ReminderAlarmStr = rep.BuildReminderAlarmString();
                            rep.SaveToStr = rep.BuildSaveToString();

                            // Emailing is folded into the save report only when both target lists
                            // match. Example: targets [1, 2] and emailTargets [1] differ, so this
                            // report only saves and result becomes true; targets [1] and
                            // emailTargets [1] match, and the same report also emails.
                            if (globSettings.EnableAutoEmail)
                            {
                                if (targets.SequenceEqual(emailTargets))
                                {
                                    rep.EmailReport = globSettings.EnableAutoEmail;
                                    rep.EmailToAddress = globSettings.EmailToAddress;
                                }
                                else
                                {
                                    result = true;
                                }
                            }

                            rep.ResetReportDates();

                            periodicReports.Add(new DBReadyPeriodicReport(rep));
                        }

                        // A second, email-only report is built when email was on and saving off,
                        // or when the target lists differed. It copies the schedule and reminder
                        // settings, targets emailTargets, and leaves the save fields at their
                        // defaults.
                        if ((globSettings.EnableAutoEmail && !globSettings.AutoReportSave) || result)
                        {
                            var rep2 = new PeriodicReport();
                            if (globSettings.AutoReportWeekly)
                            {
                                rep2.ReportInterval = ReportInterval.Weekly;
                                rep2.Weekday = globSettings.AutoReportWeekday;
                            }
                            else if (globSettings.AutoReportMonthly)
                            {
                                rep2.ReportInterval = ReportInterval.Monthly;
                                rep2.WeekIndex = globSettings.AutoReportMonthWeekIndex;
                                rep2.DayType = globSettings.AutoReportDayType;
                            }
                            else
                            {
                                rep2.ReportInterval = ReportInterval.Daily;
                                rep2.DailyStartHour = 12;
                                rep2.DailyStartMin = 0;
                                rep2.DailyStartAM = true;
                                rep2.DailyEndHour = 11;
                                rep2.DailyEndMin = 59;
                                rep2.DailyEndAM = false;
                            }
                            rep2.CurrentData = globSettings.AutoReportCurrent;
                            rep2.ReportHour = globSettings.AutoReportHour;
                            rep2.ReportMin = globSettings.AutoReportMin;
                            rep2.AMReport = globSettings.AutoReportAM;
                            rep2.IncludeEmptyReport = true;
                            rep2.ReminderEnabled = globSettings.AutoReportReminderEnabled;
                            rep2.ReminderInterval = globSettings.AutoReportReminderInterval;
                            rep2.ReportIntervalStr = rep2.BuildReportIntervalString();
                            rep2.ReminderAlarmStr = rep2.BuildReminderAlarmString();
                            rep2.SaveToStr = rep2.BuildSaveToString();
                            rep2.TargetTemplates = emailTargets;
                            rep2.EmailReport = globSettings.EnableAutoEmail;
                            rep2.EmailToAddress = globSettings.EmailToAddress;
                            rep2.ResetReportDates();

                            periodicReports.Add(new DBReadyPeriodicReport(rep2));
                        }
                    }
                }

                // AppScale keeps the station's current value when it is positive and otherwise
                // falls back to 1.
                if (verMinorAndBuild < 50019)
                {
                    globSettings.AppScale = Repository.Instance.GlobalSettings.AppScale > 0f ? Repository.Instance.GlobalSettings.AppScale : 1f;

                    // The highest template SmallID seeds new IDs for duplicates. First throws on
                    // an empty list, which the outer catch reports as a failed import; files below
                    // 50014 reach this point with at least the two built-in templates.
                    var maxTempTemplateId = reportTemplates
                        .Select(r => r.SmallID)
                        .OrderByDescending(id => id)
                        .Select(id => id)
                        .First();

                    // Check for any duplicated template ID #s (due to an earlier issue with the EFC not re-sequencing when converting from 
                    // PrepPal mode) and re-sequence any that we find
                    foreach (var elem in reportTemplates
                        .Select(r => r.SmallID) // select all template IDs
                        .GroupBy(x => x) // group them by the #
                        .Where(g => g.Count() > 1) // filter out any # of which we have only one
                        .Select(y => new { SmallId = y.Key, Count = y.Count() })) // create a new object that (a) relates the # to the # of dupes
                    {
                        // The GroupBy runs once when the loop starts, so renumbering inside it
                        // does not change which IDs count as duplicated. For an ID that appears n
                        // times, n - 1 templates get fresh IDs, each time the last one still
                        // carrying it. Example: IDs [1, 2, 3, 3, 3] with maximum 3 become [1, 2,
                        // 3, 5, 4]. Each periodic report that targeted the duplicated ID also
                        // gains the new ID, deduplicated with Distinct, so it still reaches both
                        // templates.
                        for (int i = 0; i < elem.Count - 1; i++)
                        {
                            reportTemplates.Last(r => r.SmallID == elem.SmallId).SmallID = ++maxTempTemplateId;

                            for (int j = 0; j < periodicReports.Count; j++)
                            {
                                var rep = periodicReports[j];
                                var targets = Repository.Instance.TTDatabase.DeserializeIDArray(rep.TargetTemplates);

                                if (rep.TargetTemplates != null)
                                {
                                    if (Array.Exists(targets, Id => Id == elem.SmallId))
                                    {
                                        var targetsList = new List<short>(targets);
                                        targetsList.Add(maxTempTemplateId);
                                        rep.TargetTemplates = Repository.Instance.TTDatabase.SerializeIDArray(targetsList.Distinct().ToArray());
                                    }
                                }
                            }
                        }
                    }
                }

                // The program reminder weekdays are replaced with a new WeekdaySelection built
                // from a fixed mask.
                if (verMinorAndBuild < 50047)
                {
                    globSettings.ProgRemAlarmWeekdays = new WeekdaySelection(0x7F);
                }

                // BTAutoOff keeps the station's value instead of the file's.
                if (verMinorAndBuild < 50055)
                {
                    globSettings.BTAutoOff = Repository.Instance.GlobalSettings.BTAutoOff;
                }

                // TempStabilityElapsedTime gets 35 for these files.
                if (verMinorAndBuild < 60015)
                {
                    globSettings.TempStabilityElapsedTime = 35;
                }

                // For files below 70000, the label flags on each imported item are switched on and
                // imported categories are discarded. Labels already defined on this station are
                // either merged into the imported items or dropped, as the user chooses; an
                // automated import takes the drop path without asking, leaving no categories.
                if (verMinorAndBuild < 70000)
                {
                    for (int i = 0; i < foodItems.Count; i++)
                    {
                        foodItems[i].AutoCalculateDV = true;
                        foodItems[i].InclPreppedBy = true;
                        foodItems[i].InclLocAddress = true;
                    }

                    cats = new List<DBReadyCategory>(); // we're assuming they don't have any existing labels they're trying to export
                    // Station items with a non-zero LabelType are the labels that can be carried
                    // over.
                    var labelItems = Repository.Instance.Items.Where(x => (byte)x.LabelType > 0).ToList();

                    if (manualImport && labelItems.Count > 0)
                    {
                        MessageBoxResult result = MessageBoxResult.None;
                        var msg = "You currently have one or more labels defined and are importing an older file (" + file.Extension +
                                  ") that contains no labels. Do you wish to merge your current labels with the items in the file being imported? NOTE: Categories will still need to be recreated.\n\n(Choosing 'No' will eliminate all your current label definitions.)";

                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                        { return result = MyMessageBox.Show(msg, "Notice", MessageBoxButton.YesNo, MessageBoxImage.Exclamation); }));

                        // Merge: station categories are copied back in, each imported item takes
                        // the label fields of a station item with exactly the same Name, and
                        // category item lists are re-pointed from the station item's SmallID to
                        // the imported item's. A station item matches at most once, because it is
                        // removed from labelItems when used.
                        if (result == MessageBoxResult.Yes)
                        {
                            // keep track of the old cats, since we will lose that connection when we merge the existing items with the import
                            for (int i = 0; i < Repository.Instance.Categories.Count; i++)
                            {
                                cats.Add(new DBReadyCategory(Repository.Instance.Categories[i]));
                            }

                            foreach (var itm in foodItems)
                            {
                                // try to find a match for the imported item
                                var match = labelItems.FirstOrDefault(x => x.Name == itm.Name);
                                if (match != null)
                                {
                                    CopyLabelProperties(copyToItem: itm, copyFromItem: match);
                                    labelItems.Remove(match);

                                    // if we've made a match with an existing item, see if we can re-point the Category to the new item
                                    for (int i = 0; i < cats.Count; i++)
                                    {
                                        var catItemIds = Repository.Instance.TTDatabase.DeserializeIDArray(cats[i].Items);

                                        for (var j = 0; j < catItemIds.Length; j++)
                                        {
                                            if (catItemIds[j] == match.SmallID)
                                            {
                                                catItemIds[j] = itm.SmallID;
                                            }
                                        }
                                        cats[i].Items = Repository.Instance.TTDatabase.SerializeIDArray(catItemIds);
                                    }
                                }
                            }

                            // Label items left without a name match are appended with new SmallIDs
                            // after the largest imported one, and categories are re-pointed to
                            // them. Example: imported IDs 3, 4, 5 and two leftovers give the
                            // leftovers 6 and 7. First throws if the file has no food items, which
                            // fails the import. The new SmallID is written onto the station's own
                            // FoodItem object before it is wrapped.
                            var start = foodItems 
                                        .Select(r => r.SmallID)
                                        .OrderByDescending(id => id)
                                        .Select(id => id)
                                        .First();
                            start++;

                            // add any leftover labels
                            foreach (var item in labelItems)
                            {
                                for (int i = 0; i < cats.Count; i++)
                                {
                                    var catItemIds = Repository.Instance.TTDatabase.DeserializeIDArray(cats[i].Items);

                                    for (var j = 0; j < catItemIds.Length; j++)
                                    {
                                        if (catItemIds[j] == item.SmallID)
                                        {
                                            catItemIds[j] = start;
                                        }
                                    }
                                    cats[i].Items = Repository.Instance.TTDatabase.SerializeIDArray(catItemIds);
                                }

                                item.SmallID = start;
                                foodItems.Add(new DBReadyFoodItem(item));
                                start++;
                            }
                        }
                    }

                    // Temp taking is switched on, PrepPalEnabled and the auto-log-off settings
                    // keep the station's values, and HelpSuperAccess takes the station's
                    // ImportExportSuperAccess value.
                    globSettings.TempTakerEnabled = true;
                    globSettings.PrepPalEnabled = Repository.Instance.GlobalSettings.PrepPalEnabled;
                    globSettings.HideSupervisorData = true;

                    secSettings.AutoLogOff = Repository.Instance.SecuritySettings.AutoLogOff;
                    secSettings.AutoLogOffSecs = Repository.Instance.SecuritySettings.AutoLogOffSecs;
                    secSettings.HelpSuperAccess = Repository.Instance.SecuritySettings.ImportExportSuperAccess;
                }

                // Files from 70000 up to 70009 get InclLocAddress switched on for each item; older
                // files already got it in the block above.
                if (verMinorAndBuild < 70010 && verMinorAndBuild >= 70000)
                {
                    for (int i = 0; i < foodItems.Count; i++)
                    {
                        foodItems[i].InclLocAddress = true;
                    }
                }

                // Labelled items from files between 70000 and 70011 are given TargetPaper 2 and
                // are not passed through the renumbering below, which covers only 70012 to 70015.
                if (verMinorAndBuild < 70012 && verMinorAndBuild >= 70000)
                {
                    for (int i = 0; i < foodItems.Count; i++)
                    {
                        if (foodItems[i].LabelType != 0)
                        {
                            foodItems[i].TargetPaper = 2;
                        }
                    }
                }

                // TargetPaper values from files between 70012 and 70015 are renumbered: 2 to 1, 3
                // to 2, 4 to 5, 5 to 8; 0, 1 and values above 5 are left alone. Each value is
                // remapped once, so a 3 becomes 2 and is not then turned into 1.
                if (verMinorAndBuild < 70016 & verMinorAndBuild >= 70012)
                {
                    for (int i = 0; i < foodItems.Count; i++)
                    {
                        if (foodItems[i].TargetPaper > 1)
                        {
                            switch (foodItems[i].TargetPaper)
                            {
                                case 2: foodItems[i].TargetPaper = 1; break;
                                case 3: foodItems[i].TargetPaper = 2; break;
                                case 4: foodItems[i].TargetPaper = 5; break;
                                case 5: foodItems[i].TargetPaper = 8; break;
                                default: break;
                            }
                        }
                    }
                }

                // The blocks below undo the parts of the file the caller chose not to import by
                // copying the station's current values over the imported ones, and log the
                // resulting settings when a part is imported. Repository.Instance.GlobalSettings
                // still holds the station's own settings here, because the imported ones are saved
                // and reloaded only further down.
                if (!importAutoImportSettings)
                {
                    globSettings.IconBytes5 = Repository.Instance.GlobalSettings.IconBytes5;
                    globSettings.IconBytes6 = Repository.Instance.GlobalSettings.IconBytes6;
                    globSettings.AutoImportLocal = Repository.Instance.GlobalSettings.AutoImportLocal;
                    globSettings.AutoImportCloud = Repository.Instance.GlobalSettings.AutoImportCloud;
                    globSettings.AutoImportLocalPath = Repository.Instance.GlobalSettings.AutoImportLocalPath;
                    globSettings.AutoImportCloudPath = Repository.Instance.GlobalSettings.AutoImportCloudPath;
                }
                else
                {
                    App.Logger.Log(NLog.LogLevel.Trace, AdminPage.GetAutoImportSettings());
                }

                if (!importEmailAcct)
                {
                    globSettings.EmailProvider = Repository.Instance.GlobalSettings.EmailProvider;
                    globSettings.EmailServer = Repository.Instance.GlobalSettings.EmailServer;
                    globSettings.EmailPort = Repository.Instance.GlobalSettings.EmailPort;
                    globSettings.UseSsl = Repository.Instance.GlobalSettings.UseSsl;
                    globSettings.UseWindowsCredentials = Repository.Instance.GlobalSettings.UseWindowsCredentials;
                    globSettings.EmailAccount = Repository.Instance.GlobalSettings.EmailAccount;
                    globSettings.EmailToAddress = Repository.Instance.GlobalSettings.EmailToAddress;
                    globSettings.IconBytes1 = Repository.Instance.GlobalSettings.IconBytes1;
                    globSettings.IconBytes2 = Repository.Instance.GlobalSettings.IconBytes2;
                    globSettings.IconBytes3 = Repository.Instance.GlobalSettings.IconBytes3;
                    globSettings.IconBytes4 = Repository.Instance.GlobalSettings.IconBytes4;
                }
                else
                {
                    App.Logger.Log(NLog.LogLevel.Trace, TempsPage.GetEmailAccountSettings());
                }

                if (!importSubtitle)
                {
                    globSettings.ReportSubtitle = Repository.Instance.GlobalSettings.ReportSubtitle;
                    globSettings.SubwayFranchise = Repository.Instance.GlobalSettings.SubwayFranchise;
                }

                // Without the auto-report part the station keeps its own periodic reports, but
                // their target templates are resolved again by name against the imported
                // templates. Example: a report targeting 4, where the station's template 4 is
                // named Walk-in and the imported Walk-in has SmallID 6, ends up targeting 6. A
                // report whose targets all vanish gets an empty list and, if enabled, is disabled
                // with AutoReportDisabled raised. These are the station's live report objects,
                // changed in place before being wrapped.
                if (!importAutoReportSettings)
                {
                    var newPeriodicReports = new List<DBReadyPeriodicReport>(Repository.Instance.PeriodicReports.Count);
                    for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
                    {
                        var rep = Repository.Instance.PeriodicReports[i];
                        var newTargets = new List<short>(rep.TargetTemplates.Length);
                        for (int j = 0; j < rep.TargetTemplates.Length; j++)
                        {
                            var match = reportTemplates.FirstOrDefault(rpt => rpt.Name == Repository.Instance.ReportTemplates.FirstOrDefault(t => t.SmallID == rep.TargetTemplates[j])?.Name);
                            if (match != null)
                            {
                                newTargets.Add(match.SmallID);
                            }
                        }

                        if (newTargets.Count > 0)
                        {
                            rep.TargetTemplates = newTargets.ToArray();
                        }
                        else
                        {
                            rep.TargetTemplates = new short[] { };
                            if (rep.Enabled) // if we have no targets, we can't send anything, must disable here
                            {
                                AutoReportDisabled = true;
                                rep.Enabled = false;
                            }
                        }

                        // globSettings already holds the station's email settings when the email
                        // account was not imported, so this tests the account that will be saved;
                        // an enabled report is disabled when that account is blank, raising
                        // MissingEmailAcct.
                        if (String.IsNullOrWhiteSpace(globSettings.EmailAccount) && rep.Enabled)
                        {
                            MissingEmailAcct = true;
                            rep.Enabled = false;
                        }

                        rep.ResetReportDates();
                        newPeriodicReports.Add(new DBReadyPeriodicReport(rep));
                    }
                    periodicReports = newPeriodicReports;
                }
                else
                {
                    // Imported reports are kept as they are, apart from the same email-account
                    // check and fresh report dates.
                    foreach (var rep in periodicReports)
                    {
                        if (String.IsNullOrWhiteSpace(globSettings.EmailAccount) && rep.Enabled)
                        {
                            MissingEmailAcct = true;
                            rep.Enabled = false;
                        }

                        rep.ResetReportDates();
                    }
                    App.Logger.Log(NLog.LogLevel.Trace, TempsPage.GetPeriodicReportSettings());
                }

                // Without the notification part the station keeps its own notifications. Each
                // one's TargetTemplateId is checked by name in the same way and set to 0 when the
                // imported templates have no template of that name, disabling the notification if
                // it was enabled. The saved list is the station's own, changed in place.
                if (!importIan)
                {
                    IANotification ian;
                    for (int i = 0; i < Repository.Instance.IANotifications.Count; i++)
                    {
                        ian = Repository.Instance.IANotifications[i];
                        if (reportTemplates.FirstOrDefault(rpt => rpt.Name == Repository.Instance.ReportTemplates.FirstOrDefault(t => t.SmallID == ian.TargetTemplateId)?.Name) == null)
                        {
                            ian.TargetTemplateId = 0;
                            if (ian.Enabled) // if we have no targets, we can't send anything, must disable here
                            {
                                IANDisabled = true;
                                ian.Enabled = false;
                            }
                        }

                        if (String.IsNullOrWhiteSpace(globSettings.EmailAccount) && ian.Enabled)
                        {
                            MissingEmailAcct = true;
                            ian.Enabled = false;
                        }
                    }
                    iaNotifications = Repository.Instance.IANotifications.ToList();
                }
                else
                {
                    // Imported notifications already arrive disabled, with email and text targets
                    // cleared, from DeserializeFromStream; this loop applies the missing-account
                    // check to the station's current notification objects.
                    if (String.IsNullOrWhiteSpace(globSettings.EmailAccount))
                    {
                        for (int i = 0; i < Repository.Instance.IANotifications.Count; i++)
                        {
                            IANotification item = Repository.Instance.IANotifications[i];
                            if (item.Enabled)
                            {
                                MissingEmailAcct = true;
                                item.Enabled = false;
                            }
                        }
                    }
                    App.Logger.Log(NLog.LogLevel.Trace, TempsPage.GetIANotificationSettings());
                }

                // Each settings object is saved and then reloaded, so
                // Repository.Instance.GlobalSettings and the others reflect the import from here
                // on. Each collection is saved and its repository cache set to null, the same
                // reload trigger used for report templates above.
                Repository.Instance.TTDatabase.SaveGlobalSettings(globSettings, true);
                Repository.Instance.ReloadGlobalSettings();

                Repository.Instance.TTDatabase.SaveSecuritySettings(secSettings);
                Repository.Instance.ReloadSecuritySettings();

                Repository.Instance.TTDatabase.SaveAdminSettings(adminSettings);
                Repository.Instance.ReloadAdminSettings();

                Repository.Instance.TTDatabase.SaveUserSettings(userSettings);
                Repository.Instance.ReloadUserSettings();

                Repository.Instance.TTDatabase.SaveChecklistItems(chklstItems);
                Repository.Instance.ChecklistItems = null;
                Repository.Instance.TTDatabase.SaveChecklists(chklsts);
                Repository.Instance.Checklists = null;

                Repository.Instance.TTDatabase.SaveDefaultCorrectiveOptions(defaultCorrOpts);
                Repository.Instance.DefaultCorrectiveOptions = null;
                Repository.Instance.TTDatabase.SaveCorrectiveOptions(corrOpts);
                Repository.Instance.CorrectiveOptions = null;

                Repository.Instance.TTDatabase.SaveZones(zones);
                Repository.Instance.Zones = null;
                Repository.Instance.TTDatabase.SaveItems(foodItems);
                Repository.Instance.Items = null;
                Repository.Instance.TTDatabase.SaveCategories(cats);
                Repository.Instance.Categories = null;
                Repository.Instance.TTDatabase.SaveTiltSets(tiltSets);
                Repository.Instance.TiltSets = null;
                Repository.Instance.TTDatabase.SaveEquipment(equip);
                Repository.Instance.Equipment = null;

                Repository.Instance.TTDatabase.SaveOneItemGroups(tempGroups, true);
                Repository.Instance.OneItemGroups = null;
                Repository.Instance.TTDatabase.SaveDynamicTiltGroups(dynamicTiltGroups, true);
                Repository.Instance.DynamicTiltGroups = null;
                Repository.Instance.TTDatabase.SaveDynamicChecklists(dynamicChecklists, true);
                Repository.Instance.DynamicChecklists = null;
                Repository.Instance.TTDatabase.SaveCookingItems(cookingItems);
                Repository.Instance.CookingItems = null;
                Repository.Instance.TTDatabase.SaveCookingGroups(cookingGroups);
                Repository.Instance.CookingGroups = null;
                Repository.Instance.TTDatabase.SaveDynamicCookingGroups(dynamicCookGroups, true);
                Repository.Instance.DynamicCookingGroups = null;
                Repository.Instance.TTDatabase.SaveCoolingOptions(coolingOptions);
                Repository.Instance.CoolingOptions = null;
                Repository.Instance.TTDatabase.SaveCoolingGroups(coolingGroups);
                Repository.Instance.CoolingGroups = null;
                Repository.Instance.TTDatabase.SaveDynamicCoolingGroups(dynamicCoolGroups, true);
                Repository.Instance.DynamicCoolingGroups = null;
                Repository.Instance.TTDatabase.SaveProgramGroups(progGroups);
                Repository.Instance.ProgramGroups = null;
                Repository.Instance.TTDatabase.SavePrograms(progs, true);
                Repository.Instance.Programs = null;
                Repository.Instance.TTDatabase.SaveCalendarPrograms(calProgs, true);
                Repository.Instance.CalendarPrograms = null;

                Repository.Instance.TTDatabase.SaveReportTemplates(reportTemplates);
                Repository.Instance.ReportTemplates = null;
                Repository.Instance.BindableReportTemplates = null;
                Repository.Instance.TTDatabase.SavePeriodicReports(periodicReports);
                Repository.Instance.PeriodicReports = null;
                Repository.Instance.TTDatabase.SaveIANotifications(iaNotifications);
                Repository.Instance.IANotifications = null;
                Repository.Instance.TTDatabase.SaveVeltadorMonitorShifts(veltadorMonitorShifts);
                Repository.Instance.VeltadorMonitorShifts = null;
                Repository.Instance.TTDatabase.SaveAllLabelDefaults(labelDefaults);


                // The next auto-import date and the alarms are recomputed from the newly loaded
                // settings.
                Repository.Instance.AutoImportTargetDate = Repository.Instance.GetImportTargetDate();
                Repository.Instance.SetAlarmsDirty();

                // A read-only station does not keep the auto-import reminder on even when the
                // imported settings enable it; the check reads the settings just reloaded.
                if (Repository.Instance.GlobalSettings.AutoImportSettings &&
                    Repository.Instance.GlobalSettings.AutoImportReminderEnabled &&
                    Repository.Instance.SecuritySettings.ReadOnlyStation)
                {
                    Repository.Instance.GlobalSettings.AutoImportReminderEnabled = false;
                }

                // The user name is captured before users are replaced, for the manual-import log
                // entry below.
                var origUsername = Repository.Instance.LoggedInUser?.Name;

                // Imported users get LastPinReset set to now and SmallID set to 0 before saving.
                // When the file came from SerializeToFile, GetUsers rebuilt each user with -1 and
                // the configuration's FirstRunDate in place of two of its constructor values.
                if (importUsers)
                {
                    foreach (var user in users)
                    {
                        user.LastPinReset = DateTime.Now;
                        user.SmallID = 0;
                    }
                    Repository.Instance.TTDatabase.SaveUsers(users);
                }

                /* If the import is occuring at app startup, the Repository.SettingsLoaded flag would no longer be set, 
                 * so in that case, we just **ASS**ume that the settings are the same as the backup/we just did a 
                 * backup/restore anyway so it doesn't matter. This appears to be ok because we cannot actually
                 * export settings and not start the app (if we crash on settings load, then the app doesn't run at all). */
                if (Repository.Instance.SettingsLoaded == false)
                {
                    Repository.Instance.Configuration.ImportDirty = false;
                }
                Repository.Instance.Configuration.LastImportDate = DateTime.Now;

                if (isHqMode)
                {
                    Repository.Instance.Configuration.LastHqUpdate = Repository.Instance.Configuration.LastImportDate;
                }

                // After an automated import on a station that is not read-only, paired units are
                // sent a download trigger and a download is marked pending.
                if (!manualImport && !Repository.Instance.SecuritySettings.ReadOnlyStation && Repository.Instance.PairedUnits.Count > 0)
                {
                    MainWindow.TriggerDownload(Repository.Instance.PairedUnits);
                    Repository.Instance.RefreshUnitsNeedingImportMsg();
                    Repository.Instance.Configuration.DownloadPending = true;
                }

                if (manualImport)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Manual import of " + dialog.SafeFileName + " performed by " + origUsername + " at " + Repository.Instance.Configuration.LastImportDate + ".");
                }

                if (!isHqMode)
                {
                    // For automated imports the stored name is the part after the last backslash.
                    // Example: C:\Imports\store.dt7 is stored as store.dt7.
                    Repository.Instance.Configuration.LastImportFile = manualImport ? dialog.SafeFileName : filepath.Substring(filepath.LastIndexOf('\\') + 1);
                }

                Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);

                // The imported file is kept as LatestSettings.dt7 in the common data folder. A
                // read-only copy left from an earlier import is made writable first, since CopyTo
                // with overwrite fails on a read-only destination.
                if (!isHqMode)
                {
                    var latestSettings = new FileInfo(Path.Combine(App.CommonDataPath, "LatestSettings.dt7"));
                    if (latestSettings.Exists)
                    {
                        latestSettings.IsReadOnly = false;
                    }
                    file.CopyTo(Path.Combine(App.CommonDataPath, "LatestSettings.dt7"), true);
                }

                // The retry counter is reset only on success; a failed automated import leaves it
                // unchanged.
                MainWindow.AutoImportRetryCounter = 0;
                retval = true;
            }
            catch (Exception ex)
            {
                // Messages are chosen by the exception text: a missing assembly is reported as a
                // possibly newer file, a sharing violation as a file open elsewhere, and anything
                // else, including cast errors from a format mismatch or a type rejected by
                // SettingsBinder, as a corrupt file. Automated failures are logged only when
                // logIfFails is set.
                if (manualImport)
                {
                    if (ex.Message.StartsWith("Unable to find assembly"))
                    {
                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                        { return MyMessageBox.Show("Unable to import settings from this file. It may have been created with a higher software version.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand); }));
                    }
                    else if (ex.Message.StartsWith("The process cannot access the file"))
                    {
                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                        { return MyMessageBox.Show("The system could not access the file you chose.  Make sure it is not already open and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand); }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                        { return MyMessageBox.Show("Unable to import settings from this file. It may be corrupt or is not a valid settings file.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand); }));
                    }
                    App.Logger.Log(NLog.LogLevel.Trace, ex.ToString());
                }
                else if (logIfFails)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, $"{App.CurrentVersionNum}  –  Error {(isHqMode ? "importing HQ " : "auto-importing ")} settings from {filepath}. {ex}");
                }
            }

            // The steps from here run whether or not the import succeeded, against whatever
            // settings the repository now holds. A PrepPal-enabled station with no printer gets a
            // default one.
            if (Repository.Instance.GlobalSettings.PrepPalEnabled && Repository.Instance.Printers.Count == 0)
            {
                AdminPage.CreateDefaultPrinter();
            }

            // When the current page belongs to the mode the settings no longer select, the current
            // page is switched to the other mode's start page, and promptPageChange then holds
            // back the automatic frame refresh below.
            var promptPageChange = false;
            if (!Repository.Instance.GlobalSettings.IsPrepPal && CurrentPageIsPrepPal())
            {
                Repository.Instance.CurrentPage = "Temps.xaml";
                promptPageChange = true;
            }
            else if (Repository.Instance.GlobalSettings.IsPrepPal && CurrentPageIsTempTaker())
            {
                Repository.Instance.CurrentPage = @"PrepPal\PrintMode.xaml";
                promptPageChange = true;
            }

            // Automated imports outside settings loading clear UnsavedChanges and refresh the page
            // frame on the UI thread so the new settings show at once.
            if (!manualImport && !Repository.Instance.IsLoadingSettings && !promptPageChange)
            {
                MainWindow.UnsavedChanges = false;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    var frame = mainWindow?.FindName("PageFrame") as System.Windows.Controls.Frame;
                    frame?.Refresh();
                }));
            }

            // ImportInProgress is cleared on this path and before each early return above.
            Repository.Instance.ImportInProgress = false;
            return retval;
        }

        /// <summary>
        /// Reads the sections in the order SerializeToFile writes them. The first sixteen are read
        /// unconditionally, so a shorter file throws; after them each section is read only while
        /// Position is below Length, and a missing section gets an empty list or defaults and, for
        /// some, a flag that triggers a migration in ImportSettings. The stream must support
        /// Position and Length, which is why zip entries are extracted to a file first.
        /// </summary>
        private void DeserializeFromStream(Stream fStream)
        {
            BinaryFormatter bformat = new BinaryFormatter();
            bformat.AssemblyFormat = FormatterAssemblyStyle.Simple;
            // SettingsBinder limits the types the stream may name; any other type ends the read
            // with a SerializationException.
            bformat.Binder = new SettingsBinder();
            calProgs = (List<DBReadyCalendarProgram>)bformat.Deserialize(fStream);
            cats = (List<DBReadyCategory>)bformat.Deserialize(fStream);
            chklstItems = (List<DBReadyChecklistItem>)bformat.Deserialize(fStream);
            chklsts = (List<DBReadyChecklist>)bformat.Deserialize(fStream);
            corrOpts = (List<DBReadyCorrectiveOption>)bformat.Deserialize(fStream);
            defaultCorrOpts = (List<DBReadyCorrectiveOption>)bformat.Deserialize(fStream);
            equip = (List<DBReadyEquipment>)bformat.Deserialize(fStream);
            globSettings = (GlobalSettings)bformat.Deserialize(fStream);
            foodItems = (List<DBReadyFoodItem>)bformat.Deserialize(fStream);
            progs = (List<DBReadyProgram>)bformat.Deserialize(fStream);
            secSettings = (SecuritySettings)bformat.Deserialize(fStream);
            tiltSets = (List<DBReadyTiltSet>)bformat.Deserialize(fStream);
            users = (List<User>)bformat.Deserialize(fStream);
            userSettings = (ViewSettings)bformat.Deserialize(fStream);
            adminSettings = (ViewSettings)bformat.Deserialize(fStream);
            zones = (List<DBReadyZone>)bformat.Deserialize(fStream);

            // A stream ending here marks a file without one-item groups; its corrective options
            // later get per-option durations.
            if (fStream.Position < fStream.Length)
            {
                tempGroups = (List<OneItemGroup>)bformat.Deserialize(fStream);
            }
            else
            {
                tempGroups = new List<OneItemGroup>();
                isFilePreVersion050 = true;
            }

            if (fStream.Position < fStream.Length)
            {
                progGroups = (List<ProgramGroup>)bformat.Deserialize(fStream);
                // Program groups from the file take over this station's unit serial numbers
                // wherever a group of the same name exists here.
                PreserveCurrentSerialNums(progGroups);
            }
            else
            {
                progGroups = new List<ProgramGroup>();
            }

            // The eight cooking, cooling and dynamic-group lists are read as one block. When
            // absent they are all empty, and isFilePreVersion5 triggers the version-5 defaults.
            if (fStream.Position < fStream.Length)
            {
                dynamicTiltGroups = (List<DBReadyDynamicTiltGroup>)bformat.Deserialize(fStream);
                dynamicChecklists = (List<DBReadyDynamicChecklist>)bformat.Deserialize(fStream);
                cookingItems = (List<DBReadyCookingItem>)bformat.Deserialize(fStream);
                cookingGroups = (List<DBReadyCookingGroup>)bformat.Deserialize(fStream);
                dynamicCookGroups = (List<DBReadyDynamicCookingGroup>)bformat.Deserialize(fStream);
                coolingOptions = (List<CoolingOption>)bformat.Deserialize(fStream);
                coolingGroups = (List<DBReadyCoolingGroup>)bformat.Deserialize(fStream);
                dynamicCoolGroups = (List<DBReadyDynamicCoolingGroup>)bformat.Deserialize(fStream);
            }
            else
            {
                dynamicTiltGroups = new List<DBReadyDynamicTiltGroup>();
                dynamicChecklists = new List<DBReadyDynamicChecklist>();
                cookingItems = new List<DBReadyCookingItem>();
                cookingGroups = new List<DBReadyCookingGroup>();
                dynamicCookGroups = new List<DBReadyDynamicCookingGroup>();
                coolingOptions = new List<CoolingOption>();
                coolingGroups = new List<DBReadyCoolingGroup>();
                dynamicCoolGroups = new List<DBReadyDynamicCoolingGroup>();
                isFilePreVersion5 = true;
            }

            if (fStream.Position < fStream.Length)
            {
                // The second question copy replaces the first.
                chklstItems = (List<DBReadyChecklistItem>)bformat.Deserialize(fStream);
            }
            else
            {
                isFilePreVersion5_25 = true;
            }

            if (fStream.Position < fStream.Length)
            {
                reportTemplates = (List<DBReadyReportTemplate>)bformat.Deserialize(fStream);
            }
            else
            {
                reportTemplates = new List<DBReadyReportTemplate>();
            }

            // Get the ver number from this import file
            if (fStream.Position < fStream.Length)
            {
                // Up to three integers are read into the same field, so the last one present wins.
                // A stream ending after one of them keeps that value, and one with none leaves
                // verMinorAndBuild unchanged, 0 on a new instance.
                verMinorAndBuild = (int)bformat.Deserialize(fStream);
            }
            if (fStream.Position < fStream.Length)
            {
                verMinorAndBuild = (int)bformat.Deserialize(fStream);
            }
            if (fStream.Position < fStream.Length)
            {
                verMinorAndBuild = (int)bformat.Deserialize(fStream);
            }

            if (fStream.Position < fStream.Length)
            {
                // When absent, isSubway keeps its previous value, false on a new instance.
                isSubway = (bool)bformat.Deserialize(fStream);
            }

            if (fStream.Position < fStream.Length)
            {
                periodicReports = (List<DBReadyPeriodicReport>)bformat.Deserialize(fStream);
            }
            else
            {
                periodicReports = new List<DBReadyPeriodicReport>();
            }

            if (fStream.Position < fStream.Length)
            {
                // Notifications from a file arrive disabled and without email addresses or SMS
                // numbers, so they send nothing until configured on this station.
                iaNotifications = (List<IANotification>)bformat.Deserialize(fStream);

                for (int i = 0; i < iaNotifications.Count; i++)
                {
                    var ian = iaNotifications[i];
                    ian.EmailToAddress = null;
                    ian.SendEmail = false;
                    ian.SmsNumbers = null;
                    ian.SendTxtMsg = false;
                    ian.Enabled = false;
                }
            }
            else
            {
                iaNotifications = new List<IANotification>();
            }

            if (fStream.Position < fStream.Length)
            {
                veltadorMonitorShifts = (List<VeltadorMonitorShift>)bformat.Deserialize(fStream);
            }
            else
            {
                // Files without monitor shifts get monitor defaults: all seven days on, the
                // machine name as station ID, a refresh interval of 15, and two shifts. The PM
                // shift sets no AM flags, leaving StartAM, EndAM and CutoffAM at the shift type's
                // defaults.
                globSettings.VeltadorMonitorSunday = true;
                globSettings.VeltadorMonitorMonday = true;
                globSettings.VeltadorMonitorTuesday = true;
                globSettings.VeltadorMonitorWednesday = true;
                globSettings.VeltadorMonitorThursday = true;
                globSettings.VeltadorMonitorFriday = true;
                globSettings.VeltadorMonitorSaturday = true;
                globSettings.VeltadorMonitorUseMachName = true;
                globSettings.VeltadorMonitorStationId = Environment.MachineName;
                globSettings.VeltadorMonitorRefreshInterval = 15;

                veltadorMonitorShifts = new List<VeltadorMonitorShift>(2);
                veltadorMonitorShifts.Add(new VeltadorMonitorShift()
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
                veltadorMonitorShifts.Add(new VeltadorMonitorShift()
                {
                    Name = "PM Shift",
                    StartHour = 12,
                    EndHour = 5,
                    MinTemps = 1,
                    CutoffHour = 3,
                    DesiredTemps = 25
                });
            }

            if (fStream.Position < fStream.Length)
            {
                labelDefaults = (List<LabelDefaults>)bformat.Deserialize(fStream);
            }
            else
            {
                labelDefaults = new List<LabelDefaults>();
            }

            if (fStream.Position < fStream.Length)
            {
                storeGroups = (List<StoreGroup>)bformat.Deserialize(fStream);
                // We're not actually going to import any of these, we're just preserving them through export,
                // in case the backup file was created in HQ Contol mode
            }
            else
            {
                storeGroups = new List<StoreGroup>();
            }
        }

        /// <summary>
        /// Adds the questions from a .qd7 or .qd6 file to the station's existing ones without
        /// replacing any. The file's version is read first and a newer one is refused. Each
        /// imported question then gets a new SmallID after the current maximum, and
        /// ConditionalQuestions references are rewritten through the same mapping before the
        /// combined list is saved.
        /// </summary>
        public bool ImportQuestions()
        {
            Repository.Instance.ImportInProgress = true;
            bool retval = false;

            List<DBReadyChecklistItem> imported;
            // Current questions come through GetChecklistItems, which also refreshes
            // AssignedChecklists and Answer on the live items.
            var current = GetChecklistItems();
            FileInfo file = null;
            OpenFileDialog dialog = null;

            dialog = new OpenFileDialog()
            {
                Filter = "Question data files (*.qd7, *.qd6)|*.qd7;*.qd6",
                FilterIndex = 1,
                Title = "Select File To Import..."
            };

            if ((bool)dialog.ShowDialog())
            {
                UiServices.SetBusyState();
                file = new FileInfo(dialog.FileName);
            }
            else
            {
                Repository.Instance.ImportInProgress = false;
                return retval;
            }

            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;
            }

            BinaryFormatter bformat = new BinaryFormatter();
            bformat.AssemblyFormat = FormatterAssemblyStyle.Simple;
            bformat.Binder = new SettingsBinder();

            try
            {
                using (Stream fStream = file.OpenRead())
                {
                    verMinorAndBuild = (int)bformat.Deserialize(fStream);
                    imported = (List<DBReadyChecklistItem>)bformat.Deserialize(fStream);
                }

                if (verMinorAndBuild > App.VerMinorAndBuild)
                {
                    MyMessageBox.Show("Unable to import questions from this file, as it was created with a higher software version.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Repository.Instance.ImportInProgress = false;
                    return retval;
                }

                // New IDs start at 3 when the station has no questions, otherwise at the current
                // maximum plus one. Example: a current maximum of 10 and imported IDs 1, 2, 5 give
                // 11, 12, 13, and the map holds 0→0, 1→11, 2→12, 5→13.
                short newId = (current.Count == 0 ? (short)3 : (short)(current.Max(item => item.SmallID) + 1));
                var idTranslater = new Dictionary<short, short>(imported.Count + 1);

                /* Since there are too many references to oZoneItemID == 0 now, make sure that's entry stays intact */
                idTranslater[0] = 0;

                for (int i = 0; i < imported.Count; i++)
                {
                    var item = imported[i];
                    idTranslater[imported[i].SmallID] = newId;
                    item.SmallID = newId++;
                }

                // A conditional reference to an ID that is neither 0 nor among the imported
                // questions has no map entry; the lookup then throws KeyNotFoundException and the
                // import fails with the corrupt-file message before anything is saved.
                for (int i = 0; i < imported.Count; i++)
                {
                    var condQ = Repository.Instance.TTDatabase.DeserializeIDArray(imported[i].ConditionalQuestions);
                    for (int j = 0; j < condQ.Length; j++)
                    {
                        condQ[j] = idTranslater[condQ[j]];
                    }
                    imported[i].ConditionalQuestions = Repository.Instance.TTDatabase.SerializeIDArray(condQ);
                }

                current.AddRange(imported);
                Repository.Instance.TTDatabase.SaveChecklistItems(current);
                Repository.Instance.ChecklistItems = null;
                var origUsername = Repository.Instance.LoggedInUser?.Name;

                App.Logger.Log(NLog.LogLevel.Trace, "Question import of " + dialog.SafeFileName + " performed by " + origUsername + " at " + DateTime.Now + ".");
                                
                retval = true;
            }
            catch (Exception ex)
            {
                // The same three messages as in ImportSettings, chosen by exception text; every
                // failure here happens before SaveChecklistItems, so the station's questions are
                // unchanged.
                if (ex.Message.StartsWith("Unable to find assembly"))
                {
                    MyMessageBox.Show("Unable to import questions from this file. It may have been created with a higher software version.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (ex.Message.StartsWith("The process cannot access the file"))
                {
                    MyMessageBox.Show("The system could not access the file you chose.  Make sure it is not already open and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MyMessageBox.Show("Unable to import questions from this file. It may be corrupt or is not a valid question data file.", "Error Reading File", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                App.Logger.Log(NLog.LogLevel.Trace, ex.ToString());
            }
            Repository.Instance.ImportInProgress = false;
            return retval;
        }

        /// <summary>
        /// Matches groups by name regardless of case, comparing ToLower on both sides, and gives
        /// each matched imported group the station's UnitSerialNums; imported groups with no name
        /// match keep the serial numbers from the file.
        /// </summary>
        private void PreserveCurrentSerialNums(List<ProgramGroup> progGroups)
        {
            foreach (var grp in Repository.Instance.ProgramGroups)
            {
                var importedGrp = progGroups.FirstOrDefault(p => p.Name.ToLower() == grp.Name.ToLower());

                if (importedGrp != null)
                {
                    importedGrp.UnitSerialNums = grp.UnitSerialNums;
                }
            }
        }

        #region GetSomething methods

        /// <summary>
        /// Each Get method turns a live repository collection into a new list with one serializable
        /// wrapper or copy per element, in repository order; the wrapper constructors decide which
        /// fields are taken.
        /// </summary>
        private List<DBReadyCalendarProgram> GetCalendarPrograms()
        {
            var calProgs = new List<DBReadyCalendarProgram>();
            for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
            {
                calProgs.Add(new DBReadyCalendarProgram(Repository.Instance.CalendarPrograms[i]));
            }
            return calProgs;
        }

        private List<DBReadyCategory> GetCategories()
        {
            var cats = new List<DBReadyCategory>();
            for (int i = 0; i < Repository.Instance.Categories.Count; i++)
            {
                cats.Add(new DBReadyCategory(Repository.Instance.Categories[i]));
            }
            return cats;
        }

        private List<DBReadyChecklistItem> GetChecklistItems()
        {
            var chklstItems = new List<DBReadyChecklistItem>();
            // Before wrapping, each live question is updated. AssignedChecklists becomes the
            // SmallIDs of the checklists whose Items contain it, but only when there is at least
            // one, so an unassigned question keeps its earlier value. For non-custom questions
            // Answer is true only for AnswerIndex 0; an AnswerIndex of 1 gives false.
            foreach (var cItem in Repository.Instance.ChecklistItems)
            {
                var aChklsts = Repository.Instance.Checklists.Where(chklst => chklst.Items.Contains(cItem.SmallID)).Select(chklst => chklst.SmallID).ToArray();
                if (aChklsts.Length > 0)
                {
                    cItem.AssignedChecklists = aChklsts;
                }
                // these next lines take care of the edge cases where the question isn't custom & the answers have been swapped in the question (from yes/no to no/yes)
                if (!cItem.CustomAnswer)
                {
                    cItem.Answer = cItem.AnswerIndex == 0;
                }
                chklstItems.Add(new DBReadyChecklistItem(cItem));
            }
            return chklstItems;
        }

        private List<DBReadyChecklist> GetChecklists()
        {
            var chklsts = new List<DBReadyChecklist>();
            for (int i = 0; i < Repository.Instance.Checklists.Count; i++)
            {
                chklsts.Add(new DBReadyChecklist(Repository.Instance.Checklists[i]));
            }
            return chklsts;
        }

        private List<DBReadyCorrectiveOption> GetCorrectiveOptions()
        {
            var corrOpts = new List<DBReadyCorrectiveOption>();
            for (int i = 0; i < Repository.Instance.CorrectiveOptions.Count; i++)
            {
                corrOpts.Add(new DBReadyCorrectiveOption(Repository.Instance.CorrectiveOptions[i]));
            }
            return corrOpts;
        }

        private List<DBReadyCorrectiveOption> GetDefaultCorrectiveOptions()
        {
            var defCorrOpts = new List<DBReadyCorrectiveOption>();
            for (int i = 0; i < Repository.Instance.DefaultCorrectiveOptions.Count; i++)
            {
                defCorrOpts.Add(new DBReadyCorrectiveOption(Repository.Instance.DefaultCorrectiveOptions[i]));
            }
            return defCorrOpts;
        }

        private List<DBReadyEquipment> GetEquipment()
        {
            var equip = new List<DBReadyEquipment>();
            for (int i = 0; i < Repository.Instance.Equipment.Count; i++)
            {
                equip.Add(new DBReadyEquipment(Repository.Instance.Equipment[i]));
            }
            return equip;
        }

        private List<DBReadyFoodItem> GetItems()
        {
            var items = new List<DBReadyFoodItem>();
            for (int i = 0; i < Repository.Instance.Items.Count; i++)
            {
                items.Add(new DBReadyFoodItem(Repository.Instance.Items[i]));
            }
            return items;
        }

        private List<DBReadyProgram> GetPrograms()
        {
            var progs = new List<DBReadyProgram>();
            for (int i = 0; i < Repository.Instance.Programs.Count; i++)
            {
                progs.Add(new DBReadyProgram(Repository.Instance.Programs[i]));
            }
            return progs;
        }

        private List<DBReadyTiltSet> GetTiltSets()
        {
            var sets = new List<DBReadyTiltSet>();
            for (int i = 0; i < Repository.Instance.TiltSets.Count; i++)
            {
                sets.Add(new DBReadyTiltSet(Repository.Instance.TiltSets[i]));
            }
            return sets;
        }

        private List<User> GetUsers()
        {
            var users = new List<User>();
            foreach (var user in Repository.Instance.Users)
            {
                // Each user is rebuilt from ID, SmallID, Name, AccessLevelID and ColorInt; the two
                // remaining constructor arguments are filled with -1 and the configuration's
                // FirstRunDate, not with the user's own values.
                users.Add(new User(user.ID, user.SmallID, user.Name, user.AccessLevelID, -1, Repository.Instance.Configuration.FirstRunDate, user.ColorInt));
            }
            return users;
        }

        private List<DBReadyZone> GetZones()
        {
            var zones = new List<DBReadyZone>();
            for (int i = 0; i < Repository.Instance.Zones.Count; i++)
            {
                zones.Add(new DBReadyZone(Repository.Instance.Zones[i]));
            }
            return zones;
        }

        private List<OneItemGroup> GetOneItemGroups()
        {
            var tempGroups = new List<OneItemGroup>();
            foreach (var grp in Repository.Instance.OneItemGroups)
            {
                // Copies hold only SmallID, ProgramID, ItemID and TempZoneID.
                tempGroups.Add(new OneItemGroup(grp.SmallID, grp.ProgramID, grp.ItemID, grp.TempZoneID));
            }
            return tempGroups;
        }

        private List<ProgramGroup> GetProgramGroups()
        {
            var grpCpy = new List<ProgramGroup>();
            foreach (var grp in Repository.Instance.ProgramGroups)
            {
                // Copies keep SmallID, Name, LoadOnAllUnits and UnitSerialNums and pass 0 as the
                // last constructor argument.
                grpCpy.Add(new ProgramGroup(grp.SmallID, grp.Name, grp.LoadOnAllUnits, grp.UnitSerialNums, 0));
            }
            return grpCpy;
        }

        private List<DBReadyDynamicTiltGroup> GetDynamicTiltGroups()
        {
            var dynamicTiltGroups = new List<DBReadyDynamicTiltGroup>();

            for (int i = 0; i < Repository.Instance.DynamicTiltGroups.Count; i++)
            {
                dynamicTiltGroups.Add(new DBReadyDynamicTiltGroup(Repository.Instance.DynamicTiltGroups[i]));
            }

            return dynamicTiltGroups;
        }

        private List<DBReadyDynamicChecklist> GetDynamicChecklists()
        {
            var dynamicChecklists = new List<DBReadyDynamicChecklist>();

            for (int i = 0; i < Repository.Instance.DynamicChecklists.Count; i++)
            {
                dynamicChecklists.Add(new DBReadyDynamicChecklist(Repository.Instance.DynamicChecklists[i]));
            }

            return dynamicChecklists;
        }

        private List<DBReadyCookingItem> GetCookingItems()
        {
            var cookingItems = new List<DBReadyCookingItem>();

            for (int i = 0; i < Repository.Instance.CookingItems.Count; i++)
            {
                cookingItems.Add(new DBReadyCookingItem(Repository.Instance.CookingItems[i]));
            }

            return cookingItems;
        }

        private List<DBReadyCookingGroup> GetCookingGroups()
        {
            var cookingGroups = new List<DBReadyCookingGroup>();

            for (int i = 0; i < Repository.Instance.CookingGroups.Count; i++)
            {
                cookingGroups.Add(new DBReadyCookingGroup(Repository.Instance.CookingGroups[i]));
            }

            return cookingGroups;
        }

        private List<DBReadyDynamicCookingGroup> GetDynamicCookGroups()
        {
            var dynamicCookGroups = new List<DBReadyDynamicCookingGroup>();

            for (int i = 0; i < Repository.Instance.DynamicCookingGroups.Count; i++)
            {
                dynamicCookGroups.Add(new DBReadyDynamicCookingGroup(Repository.Instance.DynamicCookingGroups[i]));
            }

            return dynamicCookGroups;
        }

        private List<CoolingOption> GetCoolingOptions()
        {
            var coolingOptions = new List<CoolingOption>();

            foreach (var opt in Repository.Instance.CoolingOptions)
            {
                // Cooling options are copied field by field: SmallID, Name, RequireSuperPin,
                // Directive and Description.
                coolingOptions.Add(new CoolingOption(opt.SmallID, opt.Name, opt.RequireSuperPin, opt.Directive, opt.Description));
            }

            return coolingOptions;
        }

        private List<DBReadyCoolingGroup> GetCoolingGroups()
        {
            var coolingGroups = new List<DBReadyCoolingGroup>();

            for (int i = 0; i < Repository.Instance.CoolingGroups.Count; i++)
            {
                coolingGroups.Add(new DBReadyCoolingGroup(Repository.Instance.CoolingGroups[i]));
            }

            return coolingGroups;
        }

        private List<DBReadyDynamicCoolingGroup> GetDynamicCoolGroups()
        {
            var dynamicCoolGroups = new List<DBReadyDynamicCoolingGroup>();

            for (int i = 0; i < Repository.Instance.DynamicCoolingGroups.Count; i++)
            {
                dynamicCoolGroups.Add(new DBReadyDynamicCoolingGroup(Repository.Instance.DynamicCoolingGroups[i]));
            }

            return dynamicCoolGroups;
        }

        private List<DBReadyReportTemplate> GetReportTemplates()
        {
            var reportTemplates = new List<DBReadyReportTemplate>();

            for (int i = 0; i < Repository.Instance.ReportTemplates.Count; i++)
            {
                reportTemplates.Add(new DBReadyReportTemplate(Repository.Instance.ReportTemplates[i]));
            }

            return reportTemplates;
        }

        private List<DBReadyPeriodicReport> GetPeriodicReports()
        {
            var periodicReports = new List<DBReadyPeriodicReport>();
            for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
            {
                periodicReports.Add(new DBReadyPeriodicReport(Repository.Instance.PeriodicReports[i]));
            }
            return periodicReports;
        }
        #endregion

        /// <summary>
        /// Override (should only be performed when explicitly importing a settings file created by pre-4.0 versions)
        /// </summary>
        private List<DBReadyCorrectiveOption> SetIndividualCorrOptionSessionDurations(List<DBReadyCorrectiveOption> corrOpts, short globalDurationInMins)
        {
            // Example: 150 minutes gives Hours 2 and Mins 30. The byte cast holds hours up to 255,
            // that is, durations below 15360 minutes.
            var hrs = (byte)(globalDurationInMins / 60);
            var mins = (byte)(globalDurationInMins % 60);
            foreach (var opt in corrOpts)
            {
                opt.Hours = hrs;
                opt.Mins = mins;
            }
            return corrOpts;
        }

        /// <summary>
        /// Rebuilds each checklist's Items from the questions that name it. The questions are
        /// turned into ChecklistItem objects so that their serialized AssignedChecklists become
        /// arrays, and each checklist then gets the SmallIDs of the questions whose array holds its
        /// SmallID, in question order. Example: questions 5 and 7 both list checklist 2, so its
        /// Items become [5, 7]; a checklist named by no question ends with an empty list. The
        /// ChecklistItem objects serve only this lookup.
        /// </summary>
        private List<DBReadyChecklist> UpgradeChecklists(List<DBReadyChecklist> chklsts, List<DBReadyChecklistItem> chklstItems)
        {
            var converted = new List<ChecklistItem>(chklstItems.Count);
            foreach (var item in chklstItems)
            {
                converted.Add(new ChecklistItem(
                    item.SmallID,
                    item.Name,
                    item.Question,
                    item.Answer,
                    Repository.Instance.TTDatabase.DeserializeIDArray(item.AssignedChecklists),
                    item.AnswerPoolStr,
                    item.AnswerIndex,
                    item.CustomAnswer,
                    item.AnswerType,
                    item.NumericUnits,
                    item.NumericMin,
                    item.NumericMax,
                    item.TempMin,
                    item.TempMax,
                    item.Comment,
                    item.AlertUser,
                    item.LogAnswer,
                    Repository.Instance.TTDatabase.DeserializeIDArray(item.ConditionalQuestions),
                    item.AllowUndoOpt,
                    isRequiredIfEnabled: true));
            }

            foreach (var chklst in chklsts)
            {
                var itemsOnList = converted.Where(itm => itm.AssignedChecklists != null && itm.AssignedChecklists.Contains(chklst.SmallID)).Select(itm => itm.SmallID).ToArray();
                chklst.Items = Repository.Instance.TTDatabase.SerializeIDArray(itemsOnList);
            }

            return chklsts;
        }

        /// <summary>
        /// Turns the stored yes/no Answer into AnswerIndex, 0 for true and 1 for false, and gives
        /// each question the same fixed answer-pool string.
        /// </summary>
        private List<DBReadyChecklistItem> UpgradeChecklistItems(List<DBReadyChecklistItem> questions)
        {
            foreach (var q in questions)
            {
                q.AnswerIndex = q.Answer == true ? (byte)0 : (byte)1;
                q.AnswerPoolStr = "Yes\u0008, No";
            }
            return questions;
        }

        /// <summary>
        /// Questions marked CustomAnswer switch to the Photo answer type; all others are left as
        /// they are.
        /// </summary>
        private List<DBReadyChecklistItem> UpgradeChecklistItems2(List<DBReadyChecklistItem> questions)
        {
            foreach (var q in questions)
            {
                if (q.CustomAnswer)
                {
                    q.AnswerType = QuestionType.Photo;
                }
            }
            return questions;
        }

        /// <summary>
        /// Copies the label, shelf-life, alert, pricing, text-block and nutrition fields from a
        /// station item onto an imported item, casting the enum-typed ones to byte. SmallID, Name
        /// and the non-label fields of the imported item are not touched, so the item keeps its
        /// identity from the file.
        /// </summary>
        private void CopyLabelProperties(DBReadyFoodItem copyToItem, FoodItem copyFromItem)
        {
            copyToItem.LabelType = (byte)copyFromItem.LabelType;
            copyToItem.LabelHeader = copyFromItem.LabelHeader;
            copyToItem.Footnote = copyFromItem.Footnote;
            copyToItem.FootnoteAlign = (byte)copyFromItem.FootnoteAlign;
            copyToItem.ImageUrl = copyFromItem.ImageUrl;
            copyToItem.IsLandscape = copyFromItem.IsLandscape;
            copyToItem.IsSplit = copyFromItem.IsSplit;
            copyToItem.NutriFormat = (byte)copyFromItem.NutriFormat;           
            copyToItem.InclPreppedBy = copyFromItem.InclPreppedBy;
            copyToItem.InclLocAddress = copyFromItem.InclLocAddress;  
            copyToItem.HighlightUseBy = copyFromItem.HighlightUseBy;
            copyToItem.LifeMos = (byte)copyFromItem.LifeMos;
            copyToItem.LifeDays = (byte)copyFromItem.LifeDays;
            copyToItem.LifeHours = (byte)copyFromItem.LifeHours;
            copyToItem.EndOfDay = copyFromItem.EndOfDay;
            copyToItem.EndOfShift = copyFromItem.EndOfShift;
            copyToItem.UseByFocus = (byte)copyFromItem.UseByFocus;
            copyToItem.AlertOnExp = copyFromItem.AlertOnExp;
            copyToItem.AlertBeforeExp = copyFromItem.AlertBeforeExp;
            copyToItem.AlertDays = copyFromItem.AlertDays;
            copyToItem.AlertHours = copyFromItem.AlertHours;
            copyToItem.AlertMins = copyFromItem.AlertMins;
            copyToItem.PrepByTag = copyFromItem.PrepByTag;
            copyToItem.PrepByLgFont = copyFromItem.PrepByLgFont;
            copyToItem.UseByTag = copyFromItem.UseByTag;
            copyToItem.EnjoyThru = copyFromItem.EnjoyThru;
            copyToItem.Price = copyFromItem.Price;
            copyToItem.SKU = copyFromItem.SKU;
            copyToItem.Ingredients = copyFromItem.Ingredients;
            copyToItem.IngLgFont = copyFromItem.IngLgFont;
            copyToItem.IngAlign = (byte)copyFromItem.IngAlign;
            copyToItem.Warning = copyFromItem.Warning;
            copyToItem.WarningBold = copyFromItem.WarningBold;
            copyToItem.WarningAlign = (byte)copyFromItem.WarningAlign;
            copyToItem.Weight = copyFromItem.Weight;
            copyToItem.WeightBold = copyFromItem.WeightBold;
            copyToItem.WeightAlign = (byte)copyFromItem.WeightAlign;
            copyToItem.Instructions = copyFromItem.Instructions;
            copyToItem.InstLgFont = copyFromItem.InstLgFont;
            copyToItem.InstAlign = (byte)copyFromItem.InstAlign;
            copyToItem.AutoCalculateDV = copyFromItem.AutoCalculateDV;
            copyToItem.Servings = copyFromItem.Servings;
            copyToItem.ServSize = copyFromItem.ServSize;
            copyToItem.Calories = copyFromItem.Calories;
            copyToItem.TotalFat = copyFromItem.TotalFat;
            copyToItem.TotalFatDV = copyFromItem.TotalFatDV;
            copyToItem.SatFat = copyFromItem.SatFat;
            copyToItem.SatFatDV = copyFromItem.SatFatDV;
            copyToItem.TransFat = copyFromItem.TransFat;
            copyToItem.Cholesterol = copyFromItem.Cholesterol;
            copyToItem.CholesDV = copyFromItem.CholesDV;
            copyToItem.Sodium = copyFromItem.Sodium;
            copyToItem.SodiumDV = copyFromItem.SodiumDV;
            copyToItem.TotalCarb = copyFromItem.TotalCarb;
            copyToItem.TotalCarbDV = copyFromItem.TotalCarbDV;
            copyToItem.Fiber = copyFromItem.Fiber;
            copyToItem.FiberDV = copyFromItem.FiberDV;
            copyToItem.Sugars = copyFromItem.Sugars;
            copyToItem.AddSugars = copyFromItem.AddSugars;
            copyToItem.AddSugarsDV = copyFromItem.AddSugarsDV;
            copyToItem.Protein = copyFromItem.Protein;
            copyToItem.VitD = copyFromItem.VitD;
            copyToItem.VitDDV = copyFromItem.VitDDV;
            copyToItem.Calcium = copyFromItem.Calcium;
            copyToItem.CalciumDV = copyFromItem.CalciumDV;
            copyToItem.Iron = copyFromItem.Iron;
            copyToItem.IronDV = copyFromItem.IronDV;
            copyToItem.Potassium = copyFromItem.Potassium;
            copyToItem.PotassiumDV = copyFromItem.PotassiumDV;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the two PrepPal page paths; ImportSettings uses it
        /// to leave those pages when the imported settings turn IsPrepPal off.
        /// </summary>
        private bool CurrentPageIsPrepPal()
        {
            return (Repository.Instance.CurrentPage == @"PrepPal\PrintMode.xaml") ||
                   (Repository.Instance.CurrentPage == @"PrepPal\EditMode.xaml");
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the three temp-taking page paths; ImportSettings
        /// uses it to leave those pages when the imported settings turn IsPrepPal on.
        /// </summary>
        private bool CurrentPageIsTempTaker()
        {
            return (Repository.Instance.CurrentPage == "Temps.xaml") ||
                   (Repository.Instance.CurrentPage == "TempTaking.xaml") ||
                   (Repository.Instance.CurrentPage == "ProcOpts.xaml");
        }

        /// <summary>
        /// Lets an imported file name only the settings classes (BRADEVAN), the lists they are
        /// written in and plain values; any other type stops the import.
        /// </summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            /// <summary>
            /// Generic definitions a file may use. SimpleMonitor is the private nested type that
            /// ObservableCollection serializes along with its items, so it must be allowed for an
            /// ObservableCollection to be read back.
            /// </summary>
            private static readonly Type[] listTypes =
            {
                typeof(List<>), typeof(ObservableCollection<>), typeof(ObservableCollection<>).GetNestedType("SimpleMonitor", BindingFlags.NonPublic)
            };

            /// <summary>
            /// Resolves the type name the stream gives, loading assemblies by simple name so
            /// version differences do not matter, and rejects anything IsSettingsType does not
            /// allow. A name that cannot be resolved makes Type.GetType return null, which is
            /// rejected the same way.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Assemblies are found by simple name, as FormatterAssemblyStyle.Simple does.
                Type type = Type.GetType(typeName + ", " + assemblyName, name => Assembly.Load(new AssemblyName(name.Name)), null);
                if (!IsSettingsType(type))
                    throw new SerializationException("The file holds a type that is not part of the settings: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type and generics by their definition and each
            /// type argument, recursively; other types pass only when they live in GlobalSettings'
            /// assembly or are primitives, string or DateTime. Example: List&lt;DBReadyZone&gt;
            /// passes when DBReadyZone is in that assembly, while Dictionary&lt;short, string&gt;
            /// fails because Dictionary&lt;,&gt; is not in listTypes.
            /// </summary>
            private static bool IsSettingsType(Type type)
            {
                if (type == null)
                    return false;
                if (type.IsArray)
                    return IsSettingsType(type.GetElementType());
                if (type.IsGenericType)
                    return listTypes.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsSettingsType);
                return type.Assembly == typeof(GlobalSettings).Assembly || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime);
            }
        }
    }
}
