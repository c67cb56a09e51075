/*
 * Builds the whole temp-taking page in code: a root grid holding one tab control, with nine tabs
 * appended in a fixed order. Each tab is a toolbar docked above a grid view, except the calendar
 * tab, which uses a schedule view. InitializeComponent creates the tab control and then calls one
 * Build method per tab. Each Build method creates its controls, wires their events to handlers on
 * this page, describes the columns through SetUpGrid and passes its toolbar items to CreateTab.
 * The fields below hold the only references kept to these controls, so they stay null until
 * InitializeComponent has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using BRADEVAN;
using Telerik.Windows.Controls;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;

namespace GARLALIX
{
    public partial class TempTaking
    {
        #region Layout Elements
        /// <summary>
        /// Refers to the page itself once InitializeComponent has run.
        /// </summary>
        internal TempTaking TempTakingPage;
        internal Grid LayoutRoot;
        /// <summary>
        /// CreateTab appends every tab to this control, so InitializeComponent creates it before
        /// calling any Build method. The tabs appear in the order those methods are called,
        /// starting with Programs and ending with Checklists.
        /// </summary>
        internal RadTabControl TempTakingTabLayout;

        /// <summary>
        /// Created in BuildProgramsTab from the EnableOverdueTtAlarm key and kept as a field. The
        /// five program-type check boxes are not kept; they live only as items of their combo box.
        /// </summary>
        internal CheckBox cbxActivateOverdue;
        /// <summary>
        /// Its click goes to btnAdvancedOpts_Click. The last three Programs columns are the ones
        /// passed through Advanced.
        /// </summary>
        internal Button btnAdvancedOpts;
        /// <summary>
        /// Each *_RowLimitLabel is a new TextBlock passed through RowLimitLabel. In every grid tab
        /// it sits in the toolbar right after the Delete button.
        /// </summary>
        internal TextBlock Programs_RowLimitLabel;
        /// <summary>
        /// Each btnUndo_* button is built by hand rather than through CreateButton, so it has no
        /// right margin. In every tab it is the last toolbar item.
        /// </summary>
        internal Button btnUndo_Programs;
        internal RadGridView ProgramsGridView;
        internal RadContextMenu ProgramsRowContextMenu;
        /// <summary>
        /// Each *ReorderBehavior field holds the instance added to the matching grid's behavior
        /// collection through Interaction.GetBehaviors.
        /// </summary>
        internal RowReorderBehavior ProgramsReorderBehavior;

        /// <summary>
        /// The only tab item kept in a field; every other call to CreateTab discards its return
        /// value.
        /// </summary>
        internal RadTabItem CalendarTab;
        /// <summary>
        /// Offers one to seven days and is two-way bound to GlobalSettings.CalProgramLoadScope on
        /// Repository.Instance.
        /// </summary>
        internal RadComboBox cboLoadScope;
        internal Button btnUndo_CalendarPrograms;
        internal RadScheduleView ProgramsScheduleView;
        internal RadContextMenu ProgramsScheduleViewContextMenu;
        /// <summary>
        /// Checkable rather than clickable: its state changes go to RadMenuItem_Checked and
        /// RadMenuItem_Unchecked, while the four other menu items use Click.
        /// </summary>
        internal RadMenuItem MnuItmLoad;
        internal RadMenuItem MnuItmCopy;
        internal RadMenuItem MnuItmCopyDay;
        internal RadMenuItem MnuItmCopyWeek;
        internal RadMenuItem MnuItmPaste;

        internal TextBlock Items_RowLimitLabel;
        /// <summary>
        /// Its SourceUpdated goes to chxTempMethod_SourceUpdated, not to the
        /// GlobalSetting_SourceUpdated handler shared by the other setting check boxes.
        /// </summary>
        internal CheckBox chkTempMethod;
        internal Button btnUndo_Items;
        internal RadGridView ItemsGridView;
        /// <summary>
        /// Unlike the other row menus, its Opening event goes to ItemsGridViewContextMenu_Opening.
        /// </summary>
        internal RadContextMenu ItemsRowContextMenu;
        internal RowReorderBehavior ItemsReorderBehavior;

        internal TextBlock Equipment_RowLimitLabel;
        internal Button btnUndo_Equipment;
        internal RadGridView EquipmentGridView;
        internal RadContextMenu EquipmentRowContextMenu;
        internal RowReorderBehavior EquipmentReorderBehavior;

        internal TextBlock Cooking_RowLimitLabel;
        internal Button btnUndo_Cooking;
        internal RadGridView CookingGridView;
        /// <summary>
        /// No Opening handler is attached to this menu, and none is attached to TiltRowContextMenu
        /// or ChecklistRowContextMenu either.
        /// </summary>
        internal RadContextMenu CookingRowContextMenu;
        internal RowReorderBehavior CookingReorderBehavior;

        internal TextBlock CoolingGroups_RowLimitLabel;
        internal Button btnUndo_CoolGroups;
        internal RadGridView CoolGridView;
        internal RadContextMenu CoolRowContextMenu;
        internal RowReorderBehavior CoolReorderBehavior;

        internal TextBlock TiltSets_RowLimitLabel;
        internal Button btnUndo_TiltSets;
        internal RadGridView TiltGridView;
        internal RadContextMenu TiltRowContextMenu;
        internal RowReorderBehavior TiltReorderBehavior;

        internal TextBlock ChecklistItems_RowLimitLabel;
        internal Button btnUndo_ChecklistItems;
        /// <summary>
        /// Its Answers column binds ten indexed paths through a single text column.
        /// </summary>
        internal RadGridView ChecklistItemsGridView;
        internal RadContextMenu ChecklistItemsRowContextMenu;
        internal RowReorderBehavior ChecklistItemsReorderBehavior;

        internal TextBlock Checklists_RowLimitLabel;
        internal Button btnUndo_Checklists;
        internal RadGridView ChecklistsGridView;
        internal RadContextMenu ChecklistRowContextMenu;
        internal RowReorderBehavior ChecklistReorderBehavior;
        #endregion

        #region Layout
        /// <summary>
        /// Builds the page layout and attaches the element events
        /// </summary>
        private void InitializeComponent()
        {
            TempTakingPage = this;

            LayoutRoot = new Grid();
            Content = LayoutRoot;

            TempTakingTabLayout = new RadTabControl();
            TempTakingTabLayout.SelectionChanged += TempTakingTabLayout_SelectionChanged;
            LayoutRoot.Children.Add(TempTakingTabLayout);

            BuildProgramsTab();
            BuildCalendarTab();
            BuildItemsTab();
            BuildEquipmentTab();
            BuildCookingTab();
            BuildCoolingGroupsTab();
            BuildTiltSetsTab();
            BuildChecklistItemsTab();
            BuildChecklistsTab();
        }

        /// <summary>
        /// Builds the first tab: program-type and alarm settings plus action buttons above
        /// ProgramsGridView. Its rows show name, type, group, load and elements, followed by three
        /// advanced columns.
        /// </summary>
        private void BuildProgramsTab()
        {
            // The program-type switches are check boxes placed directly as items of this combo
            // box, so one drop-down holds all five. Its KeyDown goes to
            // MultiSelectRadComboBox_KeyDown.
            RadComboBox multiSelectComboBox = new RadComboBox();
            multiSelectComboBox.KeyDown += MultiSelectRadComboBox_KeyDown;
            multiSelectComboBox.ToolTip = "Program types in use";
            // Each pair is a label followed by a setting key. For example, { "Cooling",
            // "EnableCoolingGroups" } calls BindSetting with Cooling as its second argument and
            // EnableCoolingGroups as its third.
            foreach (string[] setting in new[] { new[] { "Holding", "EnableHoldingGroups" }, new[] { "Cooking", "EnableCookingGroups" }, new[] { "Cooling", "EnableCoolingGroups" }, new[] { "TILT", "EnableTiltGroups" }, new[] { "Checklists", "EnableChecklists" } })
            {
                CheckBox typeCheckBox = BindSetting(new CheckBox(), setting[0], setting[1]);
                // WPF raises SourceUpdated only for bindings whose NotifyOnSourceUpdated is set,
                // so this handler runs only if BindSetting sets it that way.
                typeCheckBox.SourceUpdated += GlobalSetting_SourceUpdated;
                multiSelectComboBox.Items.Add(typeCheckBox);
            }

            cbxActivateOverdue = BindSetting(new CheckBox(), "Overdue Alarm", "EnableOverdueTtAlarm");
            cbxActivateOverdue.SourceUpdated += GlobalSetting_SourceUpdated;

            // Built by hand with the same right margin that CreateButton gives, because this
            // button is also kept in a field.
            btnAdvancedOpts = new Button { Content = "Advanced", Margin = new Thickness(0, 0, 4, 0) };
            btnAdvancedOpts.Click += btnAdvancedOpts_Click;

            Programs_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_Programs = new Button { Content = "Undo" };
            btnUndo_Programs.Click += btnProgramsUndo_Click;

            // The GridView_* handlers are shared with the other grids. Only Deleting and
            // CellEditEnded go to handlers specific to Programs.
            ProgramsGridView = new RadGridView();
            ProgramsGridView.Loaded += GridView_Loaded;
            ProgramsGridView.RowEditEnded += GridView_RowEditEnded;
            ProgramsGridView.Deleting += ProgramsGridView_Deleting;
            ProgramsGridView.Deleted += GridView_Deleted;
            ProgramsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ProgramsGridView.BeginningEdit += GridView_BeginningEdit;
            ProgramsGridView.CellEditEnded += ProgramsGridView_CellEditEnded;
            ProgramsGridView.Sorting += GridView_Sorting;

            ProgramsRowContextMenu = new RadContextMenu();
            ProgramsRowContextMenu.Opening += GridViewContextMenu_Opening;
            // Sets the menu as the grid's attached context menu; the Opening handler above runs
            // each time before the menu shows.
            RadContextMenu.SetContextMenu(ProgramsGridView, ProgramsRowContextMenu);
            // Columns are given in display order. The Group column passes GroupID, ProgramGroups
            // and GridCell_SourceUpdated to ComboColumn. Reminders is one of two data columns
            // given an extra true argument; the other is Zones on the Items tab.
            SetUpGrid(ProgramsGridView, "Programs", "Programs",
                DataColumn("ProgramName", "Program", "Name"),
                DataColumn("ProgramMemberType", "Type", "ProgramMemberType"),
                ComboColumn("GroupName", "Group", "GroupID", "ProgramGroups", GridCell_SourceUpdated),
                DataColumn("Load", "Load", "Load"),
                DialogColumn("ProgramElementsStr", "Elements", "ProgramElementsStr", ProgramElementsTextBox_PreviewMouseLeftButtonDown, ProgramElementsTextBox_PreviewKeyDown),
                Advanced(DataColumn("CheckOffItems", "Check Off Items", "CheckOffItems")),
                Advanced(DataColumn("AutoReset", "Auto Reset", "AutoReset")),
                Advanced(DataColumn("ReminderAlarmsStr", "Reminders", "ReminderAlarmsStr", true)));
            // Set after the columns; no other grid on this page gets a row style selector.
            ProgramsGridView.RowStyleSelector = new ProgramRowStyleSelector();

            ProgramsReorderBehavior = new RowReorderBehavior();
            // Adding the behavior to the grid's collection attaches it to that grid. Every grid
            // tab repeats this step.
            Interaction.GetBehaviors(ProgramsGridView).Add(ProgramsReorderBehavior);

            // Toolbar items appear left to right in argument order. The Groups button exists only
            // on this tab.
            CreateTab("Programs", ProgramsGridView,
                multiSelectComboBox,
                cbxActivateOverdue,
                btnAdvancedOpts,
                CreateButton("New", btnProgramsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                Programs_RowLimitLabel,
                CreateButton("Groups", btnProgramGroups_Click),
                CreateButton("Save", btnProgramsSave_Click),
                btnUndo_Programs);
        }

        /// <summary>
        /// Builds the Calendar tab, the only tab without a grid. It holds a RadScheduleView with
        /// its own appointment events and a right-click menu for load marking, copying and pasting.
        /// </summary>
        private void BuildCalendarTab()
        {
            // ItemStringFormat renders each byte through the format string, so item 3 shows as
            // "Load 3 day(s)".
            cboLoadScope = new RadComboBox { ItemsSource = new byte[] { 1, 2, 3, 4, 5, 6, 7 }, ItemStringFormat = "Load {0} day(s)" };
            // TwoWay writes the chosen byte back to the setting. NotifyOnSourceUpdated is what
            // makes the SourceUpdated event below fire after that write.
            cboLoadScope.SetBinding(RadComboBox.SelectedItemProperty, new Binding("GlobalSettings.CalProgramLoadScope") { Source = Repository.Instance, Mode = BindingMode.TwoWay, NotifyOnSourceUpdated = true });
            cboLoadScope.SourceUpdated += cboLoadScope_SourceUpdated;

            btnUndo_CalendarPrograms = new Button { Content = "Undo" };
            btnUndo_CalendarPrograms.Click += btnCalendarProgramsUndo_Click;

            // Appointment creating, created, editing, saving and deleting each go to a
            // schedule-specific handler. VisibleRangeChanged and ShowDialog are also handled on
            // this page.
            ProgramsScheduleView = new RadScheduleView();
            ProgramsScheduleView.Loaded += ProgramsScheduleView_Loaded;
            ProgramsScheduleView.ShowDialog += ProgramsScheduleView_ShowDialog;
            ProgramsScheduleView.AppointmentCreated += ProgramsScheduleView_AppointmentCreated;
            ProgramsScheduleView.AppointmentCreating += ProgramsScheduleView_AppointmentCreating;
            ProgramsScheduleView.AppointmentDeleting += ProgramsScheduleView_AppointmentDeleting;
            ProgramsScheduleView.AppointmentEditing += ProgramsScheduleView_AppointmentEditing;
            ProgramsScheduleView.AppointmentSaving += ProgramsScheduleView_AppointmentSaving;
            ProgramsScheduleView.VisibleRangeChanged += ProgramsScheduleView_VisibleRangeChanged;

            ProgramsScheduleViewContextMenu = new RadContextMenu();
            // The Opening handler runs before every showing of the menu.
            ProgramsScheduleViewContextMenu.Opening += ProgramsScheduleViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(ProgramsScheduleView, ProgramsScheduleViewContextMenu);

            // Menu items are added in display order: Load, Copy, Copy Day, Copy Week, Paste.
            MnuItmLoad = new RadMenuItem { Header = "Load" };
            // With IsCheckable set, a click toggles IsChecked, which raises Checked or Unchecked.
            MnuItmLoad.IsCheckable = true;
            MnuItmLoad.Checked += RadMenuItem_Checked;
            MnuItmLoad.Unchecked += RadMenuItem_Unchecked;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmLoad);

            MnuItmCopy = new RadMenuItem { Header = "Copy" };
            MnuItmCopy.Click += MnuItmCopy_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopy);

            MnuItmCopyDay = new RadMenuItem { Header = "Copy Day" };
            MnuItmCopyDay.Click += MnuItmCopyDay_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopyDay);

            MnuItmCopyWeek = new RadMenuItem { Header = "Copy Week" };
            MnuItmCopyWeek.Click += MnuItmCopyWeek_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopyWeek);

            MnuItmPaste = new RadMenuItem { Header = "Paste" };
            MnuItmPaste.Click += MnuItmPaste_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmPaste);

            // The returned tab is kept in CalendarTab. This toolbar has no New, Delete or
            // row-limit label.
            CalendarTab = CreateTab("Calendar", ProgramsScheduleView,
                cboLoadScope,
                CreateButton("Save", btnCalendarProgramsSave_Click),
                btnUndo_CalendarPrograms);
        }

        /// <summary>
        /// Builds the Items tab. It shares Pasted handling only with Checklist Items, and it alone
        /// uses a dedicated Sorting handler.
        /// </summary>
        private void BuildItemsTab()
        {
            Items_RowLimitLabel = RowLimitLabel(new TextBlock());

            // Created from the EnableTempMethodOpts key. It is the only setting check box with a
            // handler of its own.
            chkTempMethod = BindSetting(new CheckBox(), "Temp Method Options", "EnableTempMethodOpts");
            chkTempMethod.SourceUpdated += chxTempMethod_SourceUpdated;

            btnUndo_Items = new Button { Content = "Undo" };
            btnUndo_Items.Click += btnItemsUndo_Click;

            ItemsGridView = new RadGridView();
            ItemsGridView.Loaded += GridView_Loaded;
            // Paste handling is split in two: PastingCellClipboardContent runs for each cell
            // before its value is applied, and Pasted runs once the paste is complete.
            ItemsGridView.PastingCellClipboardContent += ItemsGridView_PastingCellClipboardContent;
            ItemsGridView.Deleting += ItemsGridView_Deleting;
            ItemsGridView.Deleted += GridView_Deleted;
            ItemsGridView.RowEditEnded += GridView_RowEditEnded;
            ItemsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ItemsGridView.CellEditEnded += ItemsGridView_CellEditEnded;
            ItemsGridView.BeginningEdit += GridView_BeginningEdit;
            ItemsGridView.Pasted += ItemsGridView_Pasted;
            // Every other grid sends Sorting to the shared GridView_Sorting.
            ItemsGridView.Sorting += ItemsGridView_Sorting;

            ItemsRowContextMenu = new RadContextMenu();
            ItemsRowContextMenu.Opening += ItemsGridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(ItemsGridView, ItemsRowContextMenu);
            // Zones is the second data column given the extra true argument, matching Reminders on
            // the Programs tab.
            SetUpGrid(ItemsGridView, "Items", "Items",
                DataColumn("ItemName", "Item", "Name"),
                DataColumn("AssignedZonesStr", "Zones", "AssignedZonesStr", true),
                DataColumn("InputType", "Input", "InputType"));

            ItemsReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ItemsGridView).Add(ItemsReorderBehavior);

            // chkTempMethod sits between the row-limit label and Save.
            CreateTab("Items", ItemsGridView,
                CreateButton("New", btnItemsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                Items_RowLimitLabel,
                chkTempMethod,
                CreateButton("Save", btnItemsSave_Click),
                btnUndo_Items);
        }

        /// <summary>
        /// Builds the Equipment tab: equipment names, their zone and a dialog column listing items,
        /// with a reminders setting in the toolbar.
        /// </summary>
        private void BuildEquipmentTab()
        {
            Equipment_RowLimitLabel = RowLimitLabel(new TextBlock());

            // Kept only in a local variable; after this method it is reachable only through the
            // toolbar. It is created from the EnableTempGroupReminders key.
            CheckBox equipmentSettingCheckBox = BindSetting(new CheckBox(), "Reminders", "EnableTempGroupReminders");
            equipmentSettingCheckBox.SourceUpdated += GlobalSetting_SourceUpdated;

            btnUndo_Equipment = new Button { Content = "Undo" };
            btnUndo_Equipment.Click += btnEquipmentUndo_Click;

            EquipmentGridView = new RadGridView();
            EquipmentGridView.Loaded += GridView_Loaded;
            EquipmentGridView.PastingCellClipboardContent += EquipmentGridView_PastingCellClipboardContent;
            EquipmentGridView.BeginningEdit += GridView_BeginningEdit;
            EquipmentGridView.RowEditEnded += GridView_RowEditEnded;
            EquipmentGridView.Deleting += EquipmentGridView_Deleting;
            EquipmentGridView.Deleted += GridView_Deleted;
            EquipmentGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            EquipmentGridView.CellEditEnded += EquipmentGridView_CellEditEnded;
            EquipmentGridView.Sorting += GridView_Sorting;

            EquipmentRowContextMenu = new RadContextMenu();
            EquipmentRowContextMenu.Opening += GridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(EquipmentGridView, EquipmentRowContextMenu);
            // The Zone column binds TempZoneID. The Items column is a dialog column whose text box
            // mouse and key previews go to Equipment-specific handlers.
            SetUpGrid(EquipmentGridView, "Equipment", "Equipment",
                DataColumn("HoldingGroupName", "Equipment", "Name"),
                DataColumn("Zone", "Zone", "TempZoneID"),
                DialogColumn("ItemsStr", "Items", "ItemsStr", EquipmentTextBox_PreviewMouseLeftButtonDown, EquipmentTextBox_PreviewKeyDown));

            EquipmentReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(EquipmentGridView).Add(EquipmentReorderBehavior);

            CreateTab("Equipment", EquipmentGridView,
                CreateButton("New", btnEquipmentNew_Click),
                CreateButton("Delete", btnDelete_Click),
                Equipment_RowLimitLabel,
                equipmentSettingCheckBox,
                CreateButton("Save", btnEquipmentSave_Click),
                btnUndo_Equipment);
        }

        /// <summary>
        /// Builds the Cooking tab: group names and an items dialog column. Its grid handles fewer
        /// events than most, with no paste handler, no CellEditEnded and no Opening handler on its
        /// row menu.
        /// </summary>
        private void BuildCookingTab()
        {
            Cooking_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_Cooking = new Button { Content = "Undo" };
            btnUndo_Cooking.Click += btnCookingUndo_Click;

            CookingGridView = new RadGridView();
            CookingGridView.Loaded += GridView_Loaded;
            CookingGridView.Deleting += CookingGridView_Deleting;
            CookingGridView.Deleted += GridView_Deleted;
            CookingGridView.RowEditEnded += GridView_RowEditEnded;
            CookingGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            CookingGridView.BeginningEdit += GridView_BeginningEdit;
            CookingGridView.Sorting += GridView_Sorting;

            CookingRowContextMenu = new RadContextMenu();
            RadContextMenu.SetContextMenu(CookingGridView, CookingRowContextMenu);
            // The only SetUpGrid call whose second and third arguments differ: Cooking versus
            // CookingGroups.
            SetUpGrid(CookingGridView, "Cooking", "CookingGroups",
                DataColumn("CookingGroupName", "Cooking Group", "Name"),
                DialogColumn("ItemsStr", "Items", "ItemsStr", CookingTextBox_PreviewMouseLeftButtonDown, CookingTextBox_PreviewKeyDown));

            CookingReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(CookingGridView).Add(CookingReorderBehavior);

            CreateTab("Cooking", CookingGridView,
                CreateButton("New", btnCookingNew_Click),
                CreateButton("Delete", btnDelete_Click),
                Cooking_RowLimitLabel,
                CreateButton("Save", btnCookingSave_Click),
                btnUndo_Cooking);
        }

        /// <summary>
        /// Builds the Cooling Groups tab. Its nine data columns hold the food, start, stage 1 and
        /// final temperatures plus stage 1 and total times.
        /// </summary>
        private void BuildCoolingGroupsTab()
        {
            CoolingGroups_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_CoolGroups = new Button { Content = "Undo" };
            btnUndo_CoolGroups.Click += btnCoolGroupsUndo_Click;

            CoolGridView = new RadGridView();
            CoolGridView.Loaded += GridView_Loaded;
            CoolGridView.PastingCellClipboardContent += CoolGridView_PastingCellClipboardContent;
            CoolGridView.Deleting += CoolGridView_Deleting;
            CoolGridView.Deleted += GridView_Deleted;
            // Row edits end in a cooling-specific handler rather than the shared
            // GridView_RowEditEnded.
            CoolGridView.RowEditEnded += CoolGridView_RowEditEnded;
            CoolGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            CoolGridView.BeginningEdit += GridView_BeginningEdit;
            CoolGridView.Sorting += GridView_Sorting;

            CoolRowContextMenu = new RadContextMenu();
            CoolRowContextMenu.Opening += GridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(CoolGridView, CoolRowContextMenu);
            // Hours and minutes are separate columns, both for the stage 1 time and for the total
            // time.
            SetUpGrid(CoolGridView, "CoolingGroups", "CoolingGroups",
                DataColumn("CoolingGroupName", "Cooling Group", "Name"),
                DataColumn("FoodTemp", "Food", "FoodTemp"),
                DataColumn("MinStartTemp", "Start Temp", "MinStartTemp"),
                DataColumn("Stage1Temp", "Stage 1 Temp", "Stage1Temp"),
                DataColumn("FinalTemp", "Final Temp", "FinalTemp"),
                DataColumn("Stage1Hours", "Stage 1 Hours", "Stage1Hours"),
                DataColumn("Stage1Mins", "Stage 1 Mins", "Stage1Mins"),
                DataColumn("TotalHours", "Total Hours", "TotalHours"),
                DataColumn("TotalMins", "Total Mins", "TotalMins"));

            CoolReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(CoolGridView).Add(CoolReorderBehavior);

            CreateTab("Cooling Groups", CoolGridView,
                CreateButton("New", btnCoolGroupsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                CoolingGroups_RowLimitLabel,
                CreateButton("Save", btnCoolGroupsSave_Click),
                btnUndo_CoolGroups);
        }

        /// <summary>
        /// Builds the TILT Sets tab: a start-temperature range, a duration in hours and minutes,
        /// and an items dialog column.
        /// </summary>
        private void BuildTiltSetsTab()
        {
            TiltSets_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_TiltSets = new Button { Content = "Undo" };
            btnUndo_TiltSets.Click += btnTiltSetsUndo_Click;

            TiltGridView = new RadGridView();
            TiltGridView.Loaded += GridView_Loaded;
            TiltGridView.PastingCellClipboardContent += TiltGridView_PastingCellClipboardContent;
            TiltGridView.Deleting += TiltGridView_Deleting;
            TiltGridView.Deleted += GridView_Deleted;
            // Like the Cooling tab, row edits end in a tab-specific handler.
            TiltGridView.RowEditEnded += TiltGridView_RowEditEnded;
            TiltGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            TiltGridView.BeginningEdit += GridView_BeginningEdit;
            TiltGridView.Sorting += GridView_Sorting;

            TiltRowContextMenu = new RadContextMenu();
            RadContextMenu.SetContextMenu(TiltGridView, TiltRowContextMenu);
            // Min and max start temperatures are separate columns bound to MinInitialTemp and
            // MaxInitialTemp.
            SetUpGrid(TiltGridView, "TiltSets", "TiltSets",
                DataColumn("TiltGroupName", "TILT Set", "Name"),
                DataColumn("MinInitialTemp", "Min Start Temp", "MinInitialTemp"),
                DataColumn("MaxInitialTemp", "Max Start Temp", "MaxInitialTemp"),
                DataColumn("Hours", "Hours", "Hours"),
                DataColumn("Mins", "Mins", "Mins"),
                DialogColumn("ItemsStr", "Items", "ItemsStr", TiltTextBox_PreviewMouseLeftButtonDown, TiltTextBox_PreviewKeyDown));

            TiltReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(TiltGridView).Add(TiltReorderBehavior);

            CreateTab("TILT Sets", TiltGridView,
                CreateButton("New", btnTiltSetsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                TiltSets_RowLimitLabel,
                CreateButton("Save", btnTiltSetsSave_Click),
                btnUndo_TiltSets);
        }

        /// <summary>
        /// Builds the Checklist Items tab, the only tab with Export and Import buttons. Its grid
        /// handles Pasted and CellEditEnded through checklist-item handlers.
        /// </summary>
        private void BuildChecklistItemsTab()
        {
            ChecklistItems_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_ChecklistItems = new Button { Content = "Undo" };
            btnUndo_ChecklistItems.Click += btnChecklistItemsUndo_Click;

            ChecklistItemsGridView = new RadGridView();
            ChecklistItemsGridView.Loaded += GridView_Loaded;
            ChecklistItemsGridView.PastingCellClipboardContent += ChecklistItemsGridView_PastingCellClipboardContent;
            ChecklistItemsGridView.RowEditEnded += GridView_RowEditEnded;
            ChecklistItemsGridView.Deleting += ChecklistItemsGridView_Deleting;
            ChecklistItemsGridView.Deleted += GridView_Deleted;
            ChecklistItemsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ChecklistItemsGridView.BeginningEdit += GridView_BeginningEdit;
            ChecklistItemsGridView.CellEditEnded += ChecklistItemsGridView_CellEditEnded;
            ChecklistItemsGridView.Pasted += ChecklistItemsGridView_Pasted;
            ChecklistItemsGridView.Sorting += GridView_Sorting;

            ChecklistItemsRowContextMenu = new RadContextMenu();
            ChecklistItemsRowContextMenu.Opening += GridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(ChecklistItemsGridView, ChecklistItemsRowContextMenu);
            // Answers is a text column checked by ValidateMultiAnswerTextBoxBehavior and bound to
            // the indexer paths [0] through [9]. Comment uses ValidateDirectiveTextBoxBehavior on
            // the single Comment path. Both columns pass GridCell_SourceUpdated.
            SetUpGrid(ChecklistItemsGridView, "ChecklistItems", "ChecklistItems",
                DataColumn("QuestionName", "Name", "Name"),
                DataColumn("Question", "Question", "Question"),
                DataColumn("AnswerType", "Answer Type", "AnswerType"),
                TextColumn<ValidateMultiAnswerTextBoxBehavior>("Answers", "Answers", GridCell_SourceUpdated, "[0]", "[1]", "[2]", "[3]", "[4]", "[5]", "[6]", "[7]", "[8]", "[9]"),
                DataColumn("NumericUnits", "Units", "NumericUnits"),
                DataColumn("NumericMin", "Min", "NumericMin"),
                DataColumn("NumericMax", "Max", "NumericMax"),
                DataColumn("TempMin", "Temp Min", "TempMin"),
                DataColumn("TempMax", "Temp Max", "TempMax"),
                DataColumn("AlertUser", "Alert User", "AlertUser"),
                DataColumn("LogAnswer", "Log Answer", "LogAnswer"),
                TextColumn<ValidateDirectiveTextBoxBehavior>("Comment", "Comment", GridCell_SourceUpdated, "Comment"));

            ChecklistItemsReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ChecklistItemsGridView).Add(ChecklistItemsReorderBehavior);

            // Export and Import come first in this toolbar, ahead of New.
            CreateTab("Checklist Items", ChecklistItemsGridView,
                CreateButton("Export", btnExportQues_Click),
                CreateButton("Import", btnImportQues_Click),
                CreateButton("New", btnChecklistItemsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                ChecklistItems_RowLimitLabel,
                CreateButton("Save", btnChecklistItemsSave_Click),
                btnUndo_ChecklistItems);
        }

        /// <summary>
        /// Builds the last tab, whose grid lists checklists with a Questions dialog column bound to
        /// ItemsStr.
        /// </summary>
        private void BuildChecklistsTab()
        {
            Checklists_RowLimitLabel = RowLimitLabel(new TextBlock());

            btnUndo_Checklists = new Button { Content = "Undo" };
            btnUndo_Checklists.Click += btnChecklistsUndo_Click;

            ChecklistsGridView = new RadGridView();
            ChecklistsGridView.Loaded += GridView_Loaded;
            ChecklistsGridView.PastingCellClipboardContent += ChecklistsGridView_PastingCellClipboardContent;
            ChecklistsGridView.Deleting += ChecklistsGridView_Deleting;
            ChecklistsGridView.Deleted += GridView_Deleted;
            ChecklistsGridView.RowEditEnded += GridView_RowEditEnded;
            ChecklistsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ChecklistsGridView.BeginningEdit += GridView_BeginningEdit;
            ChecklistsGridView.Sorting += GridView_Sorting;

            ChecklistRowContextMenu = new RadContextMenu();
            RadContextMenu.SetContextMenu(ChecklistsGridView, ChecklistRowContextMenu);
            SetUpGrid(ChecklistsGridView, "Checklists", "Checklists",
                DataColumn("ChecklistName", "Checklist", "Name"),
                DialogColumn("ItemsStr", "Questions", "ItemsStr", ChecklistTextBox_PreviewMouseLeftButtonDown, ChecklistTextBox_PreviewKeyDown));

            ChecklistReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ChecklistsGridView).Add(ChecklistReorderBehavior);

            CreateTab("Checklists", ChecklistsGridView,
                CreateButton("New", btnChecklistsNew_Click),
                CreateButton("Delete", btnDelete_Click),
                Checklists_RowLimitLabel,
                CreateButton("Save", btnChecklistsSave_Click),
                btnUndo_Checklists);
        }

        /// <summary>
        /// Creates a toolbar button with its click handler
        /// </summary>
        private static Button CreateButton(string content, RoutedEventHandler click)
        {
            // Each call returns a new button. A WPF element can have only one parent panel, so
            // buttons with the same label cannot be shared between toolbars. The right margin of 4
            // separates the button from the next item.
            Button button = new Button { Content = content, Margin = new Thickness(0, 0, 4, 0) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Adds a tab holding a toolbar above the given content
        /// </summary>
        private RadTabItem CreateTab(string header, FrameworkElement content, params UIElement[] toolbarItems)
        {
            // Children are added in the order given, so the params order becomes the left-to-right
            // toolbar order.
            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = System.Windows.Controls.Orientation.Horizontal;
            foreach (UIElement element in toolbarItems)
                toolbar.Children.Add(element);

            DockPanel panel = new DockPanel();
            // The toolbar is docked to the top and the content is added last. Because DockPanel
            // fills with its last child by default, the grid or schedule view takes the rest of
            // the tab.
            DockPanel.SetDock(toolbar, System.Windows.Controls.Dock.Top);
            panel.Children.Add(toolbar);
            panel.Children.Add(content);

            RadTabItem tab = new RadTabItem { Header = header };
            tab.Content = panel;
            // Tabs are appended, so they appear in the order CreateTab is called.
            // TempTakingTabLayout must already exist when it is.
            TempTakingTabLayout.Items.Add(tab);
            // Callers may ignore the result; only BuildCalendarTab keeps it.
            return tab;
        }
        #endregion
    }
}
