using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;

namespace GARLALIX
{
    public partial class TempTaking
    {
        #region Layout Elements
        /// <summary>
        /// This field refers back to the page itself and is set first in InitializeComponent.
        /// </summary>
        internal TempTaking TempTakingPage;
        internal Grid LayoutRoot;
        internal RadTabControl TempTakingTabLayout;

        internal CheckBox cbxActivateOverdue;
        internal Button btnAdvancedOpts;
        internal TextBlock Programs_RowLimitLabel;
        internal Button btnUndo_Programs;
        internal RadGridView ProgramsGridView;
        internal RadContextMenu ProgramsRowContextMenu;
        internal RowReorderBehavior ProgramsReorderBehavior;

        internal RadTabItem CalendarTab;
        internal RadComboBox cboLoadScope;
        internal Button btnUndo_CalendarPrograms;
        internal RadScheduleView ProgramsScheduleView;
        internal RadContextMenu ProgramsScheduleViewContextMenu;
        internal RadMenuItem MnuItmLoad;
        internal RadMenuItem MnuItmCopy;
        internal RadMenuItem MnuItmCopyDay;
        internal RadMenuItem MnuItmCopyWeek;
        internal RadMenuItem MnuItmPaste;

        internal TextBlock Items_RowLimitLabel;
        internal CheckBox chkTempMethod;
        internal Button btnUndo_Items;
        internal RadGridView ItemsGridView;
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

        private void BuildProgramsTab()
        {
            // This combo box is kept only as a local. After construction it can be reached only
            // through its handler's sender or the toolbar children.
            RadComboBox multiSelectComboBox = new RadComboBox();
            multiSelectComboBox.KeyDown += MultiSelectRadComboBox_KeyDown;

            cbxActivateOverdue = new CheckBox();
            // SourceUpdated fires only for bindings that set NotifyOnSourceUpdated, so this
            // handler runs only if the checkbox's binding enables that flag.
            cbxActivateOverdue.SourceUpdated += GlobalSetting_SourceUpdated;

            btnAdvancedOpts = new Button();
            btnAdvancedOpts.Click += btnAdvancedOpts_Click;

            Programs_RowLimitLabel = new TextBlock();

            btnUndo_Programs = new Button();
            btnUndo_Programs.Click += btnProgramsUndo_Click;

            ProgramsGridView = new RadGridView();
            ProgramsGridView.Loaded += GridView_Loaded;
            ProgramsGridView.RowEditEnded += GridView_RowEditEnded;
            // Each grid has its own Deleting handler but shares GridView_Deleted. Checks that are
            // specific to a list belong in Deleting, and common follow-up work belongs in Deleted.
            ProgramsGridView.Deleting += ProgramsGridView_Deleting;
            // This is the shared post-delete handler used by every grid.
            ProgramsGridView.Deleted += GridView_Deleted;
            ProgramsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ProgramsGridView.BeginningEdit += GridView_BeginningEdit;
            ProgramsGridView.CellEditEnded += ProgramsGridView_CellEditEnded;
            ProgramsGridView.Sorting += GridView_Sorting;

            ProgramsRowContextMenu = new RadContextMenu();
            ProgramsRowContextMenu.Opening += GridViewContextMenu_Opening;
            // Each grid gets its own context menu instance, because a RadContextMenu is attached
            // to one element here.
            RadContextMenu.SetContextMenu(ProgramsGridView, ProgramsRowContextMenu);

            ProgramsReorderBehavior = new RowReorderBehavior();
            // The reorder behavior is attached through Interaction.GetBehaviors, so it is tied to
            // this grid's lifetime. Each grid needs its own behavior instance, because a behavior
            // attaches to one element.
            Interaction.GetBehaviors(ProgramsGridView).Add(ProgramsReorderBehavior);

            CreateTab(ProgramsGridView,
                multiSelectComboBox,
                cbxActivateOverdue,
                btnAdvancedOpts,
                CreateButton(btnProgramsNew_Click),
                CreateButton(btnDelete_Click),
                Programs_RowLimitLabel,
                CreateButton(btnProgramGroups_Click),
                CreateButton(btnProgramsSave_Click),
                btnUndo_Programs);
        }

        private void BuildCalendarTab()
        {
            cboLoadScope = new RadComboBox();
            // Like the checkboxes, this handler depends on the combo box binding raising
            // SourceUpdated.
            cboLoadScope.SourceUpdated += cboLoadScope_SourceUpdated;

            btnUndo_CalendarPrograms = new Button();
            btnUndo_CalendarPrograms.Click += btnCalendarProgramsUndo_Click;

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
            ProgramsScheduleViewContextMenu.Opening += ProgramsScheduleViewContextMenu_Opening;
            // The calendar menu is attached to the schedule view itself. Its Opening handler is
            // separate from the grid menu handlers.
            RadContextMenu.SetContextMenu(ProgramsScheduleView, ProgramsScheduleViewContextMenu);

            MnuItmLoad = new RadMenuItem();
            // IsCheckable must be set, because without it clicking the item does not toggle it and
            // the Checked and Unchecked handlers never fire.
            MnuItmLoad.IsCheckable = true;
            MnuItmLoad.Checked += RadMenuItem_Checked;
            MnuItmLoad.Unchecked += RadMenuItem_Unchecked;
            // Menu items appear in the order they are added here: load, copy, copy day, copy week,
            // paste.
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmLoad);

            MnuItmCopy = new RadMenuItem();
            MnuItmCopy.Click += MnuItmCopy_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopy);

            MnuItmCopyDay = new RadMenuItem();
            MnuItmCopyDay.Click += MnuItmCopyDay_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopyDay);

            MnuItmCopyWeek = new RadMenuItem();
            MnuItmCopyWeek.Click += MnuItmCopyWeek_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmCopyWeek);

            MnuItmPaste = new RadMenuItem();
            MnuItmPaste.Click += MnuItmPaste_Click;
            ProgramsScheduleViewContextMenu.Items.Add(MnuItmPaste);

            // This is the only tab whose RadTabItem is kept in a field. The other Build methods
            // ignore the return value of CreateTab.
            CalendarTab = CreateTab(ProgramsScheduleView,
                cboLoadScope,
                CreateButton(btnCalendarProgramsSave_Click),
                btnUndo_CalendarPrograms);
        }

        private void BuildItemsTab()
        {
            Items_RowLimitLabel = new TextBlock();

            chkTempMethod = new CheckBox();
            chkTempMethod.SourceUpdated += chxTempMethod_SourceUpdated;

            btnUndo_Items = new Button();
            btnUndo_Items.Click += btnItemsUndo_Click;

            ItemsGridView = new RadGridView();
            ItemsGridView.Loaded += GridView_Loaded;
            // Items, Equipment, Cooling, Tilt, Checklist Items and Checklists handle
            // PastingCellClipboardContent. Programs and Cooking do not.
            ItemsGridView.PastingCellClipboardContent += ItemsGridView_PastingCellClipboardContent;
            ItemsGridView.Deleting += ItemsGridView_Deleting;
            ItemsGridView.Deleted += GridView_Deleted;
            ItemsGridView.RowEditEnded += GridView_RowEditEnded;
            ItemsGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            ItemsGridView.CellEditEnded += ItemsGridView_CellEditEnded;
            ItemsGridView.BeginningEdit += GridView_BeginningEdit;
            // Pasted is hooked only on Items and Checklist Items.
            ItemsGridView.Pasted += ItemsGridView_Pasted;
            // Items is the only grid with its own Sorting handler. The others share
            // GridView_Sorting.
            ItemsGridView.Sorting += ItemsGridView_Sorting;

            ItemsRowContextMenu = new RadContextMenu();
            // Items uses its own menu Opening handler. The other grids that hook Opening share
            // GridViewContextMenu_Opening.
            ItemsRowContextMenu.Opening += ItemsGridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(ItemsGridView, ItemsRowContextMenu);

            ItemsReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ItemsGridView).Add(ItemsReorderBehavior);

            CreateTab(ItemsGridView,
                CreateButton(btnItemsNew_Click),
                CreateButton(btnDelete_Click),
                Items_RowLimitLabel,
                chkTempMethod,
                CreateButton(btnItemsSave_Click),
                btnUndo_Items);
        }

        private void BuildEquipmentTab()
        {
            Equipment_RowLimitLabel = new TextBlock();

            // This checkbox is local and shares the GlobalSetting_SourceUpdated handler with
            // cbxActivateOverdue. That handler must tell the two apart through the event's sender
            // or binding, not through a field.
            CheckBox equipmentSettingCheckBox = new CheckBox();
            equipmentSettingCheckBox.SourceUpdated += GlobalSetting_SourceUpdated;

            btnUndo_Equipment = new Button();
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

            EquipmentReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(EquipmentGridView).Add(EquipmentReorderBehavior);

            CreateTab(EquipmentGridView,
                CreateButton(btnEquipmentNew_Click),
                CreateButton(btnDelete_Click),
                Equipment_RowLimitLabel,
                equipmentSettingCheckBox,
                CreateButton(btnEquipmentSave_Click),
                btnUndo_Equipment);
        }

        private void BuildCookingTab()
        {
            Cooking_RowLimitLabel = new TextBlock();

            btnUndo_Cooking = new Button();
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
            // The Cooking menu is attached without an Opening handler, unlike the Programs,
            // Equipment, Cooling and Checklist Items menus.
            RadContextMenu.SetContextMenu(CookingGridView, CookingRowContextMenu);

            CookingReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(CookingGridView).Add(CookingReorderBehavior);

            CreateTab(CookingGridView,
                CreateButton(btnCookingNew_Click),
                CreateButton(btnDelete_Click),
                Cooking_RowLimitLabel,
                CreateButton(btnCookingSave_Click),
                btnUndo_Cooking);
        }

        private void BuildCoolingGroupsTab()
        {
            CoolingGroups_RowLimitLabel = new TextBlock();

            btnUndo_CoolGroups = new Button();
            btnUndo_CoolGroups.Click += btnCoolGroupsUndo_Click;

            CoolGridView = new RadGridView();
            CoolGridView.Loaded += GridView_Loaded;
            CoolGridView.PastingCellClipboardContent += CoolGridView_PastingCellClipboardContent;
            CoolGridView.Deleting += CoolGridView_Deleting;
            CoolGridView.Deleted += GridView_Deleted;
            // Cooling groups use their own RowEditEnded handler instead of the shared
            // GridView_RowEditEnded.
            CoolGridView.RowEditEnded += CoolGridView_RowEditEnded;
            CoolGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            CoolGridView.BeginningEdit += GridView_BeginningEdit;
            CoolGridView.Sorting += GridView_Sorting;

            CoolRowContextMenu = new RadContextMenu();
            CoolRowContextMenu.Opening += GridViewContextMenu_Opening;
            RadContextMenu.SetContextMenu(CoolGridView, CoolRowContextMenu);

            CoolReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(CoolGridView).Add(CoolReorderBehavior);

            CreateTab(CoolGridView,
                CreateButton(btnCoolGroupsNew_Click),
                CreateButton(btnDelete_Click),
                CoolingGroups_RowLimitLabel,
                CreateButton(btnCoolGroupsSave_Click),
                btnUndo_CoolGroups);
        }

        private void BuildTiltSetsTab()
        {
            TiltSets_RowLimitLabel = new TextBlock();

            btnUndo_TiltSets = new Button();
            btnUndo_TiltSets.Click += btnTiltSetsUndo_Click;

            TiltGridView = new RadGridView();
            TiltGridView.Loaded += GridView_Loaded;
            TiltGridView.PastingCellClipboardContent += TiltGridView_PastingCellClipboardContent;
            TiltGridView.Deleting += TiltGridView_Deleting;
            TiltGridView.Deleted += GridView_Deleted;
            // Tilt sets use their own RowEditEnded handler instead of the shared one.
            TiltGridView.RowEditEnded += TiltGridView_RowEditEnded;
            TiltGridView.PreviewKeyDown += GridView_PreviewKeyDown;
            TiltGridView.BeginningEdit += GridView_BeginningEdit;
            TiltGridView.Sorting += GridView_Sorting;

            TiltRowContextMenu = new RadContextMenu();
            // The Tilt menu has no Opening handler either.
            RadContextMenu.SetContextMenu(TiltGridView, TiltRowContextMenu);

            TiltReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(TiltGridView).Add(TiltReorderBehavior);

            CreateTab(TiltGridView,
                CreateButton(btnTiltSetsNew_Click),
                CreateButton(btnDelete_Click),
                TiltSets_RowLimitLabel,
                CreateButton(btnTiltSetsSave_Click),
                btnUndo_TiltSets);
        }

        private void BuildChecklistItemsTab()
        {
            ChecklistItems_RowLimitLabel = new TextBlock();

            btnUndo_ChecklistItems = new Button();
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

            ChecklistItemsReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ChecklistItemsGridView).Add(ChecklistItemsReorderBehavior);

            CreateTab(ChecklistItemsGridView,
                CreateButton(btnExportQues_Click),
                CreateButton(btnImportQues_Click),
                CreateButton(btnChecklistItemsNew_Click),
                CreateButton(btnDelete_Click),
                ChecklistItems_RowLimitLabel,
                CreateButton(btnChecklistItemsSave_Click),
                btnUndo_ChecklistItems);
        }

        private void BuildChecklistsTab()
        {
            Checklists_RowLimitLabel = new TextBlock();

            btnUndo_Checklists = new Button();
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
            // The Checklists menu has no Opening handler either.
            RadContextMenu.SetContextMenu(ChecklistsGridView, ChecklistRowContextMenu);

            ChecklistReorderBehavior = new RowReorderBehavior();
            Interaction.GetBehaviors(ChecklistsGridView).Add(ChecklistReorderBehavior);

            CreateTab(ChecklistsGridView,
                CreateButton(btnChecklistsNew_Click),
                CreateButton(btnDelete_Click),
                Checklists_RowLimitLabel,
                CreateButton(btnChecklistsSave_Click),
                btnUndo_Checklists);
        }

        /// <summary>
        /// Creates a toolbar button with its click handler
        /// </summary>
        private static Button CreateButton(RoutedEventHandler click)
        {
            // The button is created without content. Its label and style must be set elsewhere,
            // and the click handler is attached before it is returned.
            Button button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Adds a tab holding a toolbar above the given content
        /// </summary>
        private RadTabItem CreateTab(FrameworkElement content, params UIElement[] toolbarItems)
        {
            // Only the returned tab is kept. The toolbar and panel are reachable only through the
            // tab's content tree.
            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = System.Windows.Controls.Orientation.Horizontal;
            // Toolbar items keep the order of the arguments. An empty params array gives an empty
            // toolbar above the content.
            foreach (UIElement element in toolbarItems)
                toolbar.Children.Add(element);

            DockPanel panel = new DockPanel();
            // The toolbar is docked to the top before the content is added, and the content must
            // stay the last child. DockPanel's LastChildFill is true by default, so the last child
            // takes all the remaining space. If the order were swapped, the toolbar would stretch
            // to fill the tab and the grid would shrink to its own size.
            DockPanel.SetDock(toolbar, System.Windows.Controls.Dock.Top);
            panel.Children.Add(toolbar);
            // The content is added without a dock setting, so as the last child it fills the area
            // below the toolbar.
            panel.Children.Add(content);

            RadTabItem tab = new RadTabItem();
            tab.Content = panel;
            // Tabs appear in the order the Build methods are called in InitializeComponent.
            // Reordering those calls reorders the tabs, and so changes which tab each index in the
            // tab control's items refers to.
            TempTakingTabLayout.Items.Add(tab);
            return tab;
        }
        #endregion
    }
}
