/*
 * Attaches the page's event handlers to elements created from its templates, choosing the handlers
 * by an integer element id. The caller passes each created element with its id. The switch casts
 * the object to the control type that id expects and subscribes one or more of the page's handler
 * methods. Many ids share a handler, so one method can serve several controls, such as the seven
 * expanders or the twenty-three fields feeding GlobalSetting_SourceUpdated. Ids with no case, such
 * as 1 or anything above 103, do nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;

namespace GARLALIX {

    public partial class TempsPage : Page, INotifyPropertyChanged {

        /// <summary>
        /// Attaches the event handlers of the elements that are created from the page's templates.
        /// </summary>
        private void ConnectTemplateEvents(int elementId, object target) {
            // Each id fixes the expected type. A target of another type makes the cast throw
            // InvalidCastException. A null target passes the cast but throws
            // NullReferenceException at the first +=. For routed events such as Click, calling
            // this again for the same element attaches the handler a second time, and it then runs
            // twice per event.
            switch (elementId) {
                // PreviewMouseLeftButtonUp tunnels, so the panel sees the left-button release
                // before any child element inside it does.
                case 2:
                    ((StackPanel)target).PreviewMouseLeftButtonUp += ArzotechWrapper_PreviewMouseLeftButtonUp;
                    break;
                // WPF can raise Loaded and Unloaded more than once for the same element as it
                // enters and leaves the visual tree, so these two handlers are hooked as a pair.
                case 3:
                    ((Grid)target).Loaded += TabItemGrid_Loaded;
                    ((Grid)target).Unloaded += TabItemGrid_Unloaded;
                    break;
                // The braces give each case its own scope; without them, the repeated declarations
                // of grid and textBox in later cases would clash in the switch's single scope and
                // fail to compile.
                case 4: {
                    // Casting once into a local lets both subscriptions use the typed combo box
                    // without repeating the cast.
                    RadComboBox combo = (RadComboBox)target;
                    combo.SelectionChanged += cboViewScope_SelectionChanged;
                    // The tunnelling PreviewMouseDown reaches this handler before the combo box's
                    // own MouseDown handling.
                    combo.PreviewMouseDown += cboViewScope_PreviewMouseDown;
                    break;
                }
                case 5:
                    ((Button)target).Click += btnPrevious_Click;
                    break;
                case 6:
                    ((Button)target).Click += btnNext_Click;
                    break;
                case 7:
                    ((RadDateTimePicker)target).SelectionChanged += fromDatePicker_SelectedDateChanged;
                    break;
                case 8:
                    ((RadDateTimePicker)target).SelectionChanged += toDatePicker_SelectedDateChanged;
                    break;
                case 9:
                    ((Button)target).Click += btnRefresh_Click;
                    break;
                case 10:
                    ((RadDateTimePicker)target).SelectionChanged += DatePicker_SelectedDateChanged;
                    break;
                case 11:
                    ((Button)target).Click += btnVerify_Click;
                    break;
                case 12:
                    ((ListBox)target).SelectionChanged += PrintList_SelectionChanged;
                    break;
                case 13:
                    ((ListBox)target).SelectionChanged += ExportList_SelectionChanged;
                    break;
                case 14: {
                    // This grid has the largest set of subscriptions here, ten events. It does not
                    // use the GridView_Loaded, BeginningEdit or RowEditEnded handlers that grids
                    // 23, 77 and 91 share.
                    RadGridView grid = (RadGridView)target;
                    grid.ColumnWidthChanged += GridView_ColumnWidthChanged;
                    grid.CellEditEnded += GridView_CellEditEnded;
                    grid.ElementExporting += GridView_ElementExporting;
                    grid.DataLoaded += GridView_DataLoaded;
                    grid.Sorting += GridView_Sorting;
                    grid.Filtering += GridView_Filtering;
                    grid.DistinctValuesLoading += GridView_DistinctValuesLoading;
                    grid.FilterOperatorsLoading += GridView_FilterOperatorsLoading;
                    grid.ColumnReordering += GridView_ColumnReordering;
                    grid.ColumnDisplayIndexChanged += GridView_ColumnDisplayIndexChanged;
                    break;
                }
                case 15: {
                    RadContextMenu menu = (RadContextMenu)target;
                    // Both Opening and Opened are hooked, so code can run before the menu appears
                    // and again once it is shown.
                    menu.Opening += TemplateGVContextMenu_Opening;
                    menu.Opened += TemplateGVContextMenu_Opened;
                    break;
                }
                case 16:
                    ((CheckBox)target).Click += TemplateGVContextMenu_Click;
                    break;
                case 17:
                    ((Grid)target).Loaded += SettingsTab_Loaded;
                    break;
                // Seven expanders spread across the settings sections share one PreviewMouseDown
                // handler, so any change to it affects every section.
                case 18:
                case 28:
                case 49:
                case 60:
                case 72:
                case 86:
                case 98:
                    ((Expander)target).PreviewMouseDown += SettingsExpander_PreviewMouseDown;
                    break;
                case 19:
                    ((Button)target).Click += btnTemplatesNew_Click;
                    break;
                case 20:
                    ((Button)target).Click += btnTemplatesDelete_Click;
                    break;
                case 21:
                    ((Button)target).Click += btnTemplatesSave_Click;
                    break;
                case 22:
                    ((Button)target).Click += btnTemplatesUndo_Click;
                    break;
                case 23: {
                    // Deleting goes to a templates-specific handler, while Deleted uses
                    // GridView_Deleted, which grid 91 also uses. PastingCellClipboardContent is
                    // subscribed only on this grid.
                    RadGridView grid = (RadGridView)target;
                    grid.BeginningEdit += GridView_BeginningEdit;
                    grid.Deleting += TemplatesGridView_Deleting;
                    grid.Deleted += GridView_Deleted;
                    grid.Loaded += GridView_Loaded;
                    grid.PreviewKeyDown += TemplatesGridView_PreviewKeyDown;
                    grid.RowEditEnded += GridView_RowEditEnded;
                    grid.Sorting += TemplatesGridView_Sorting;
                    grid.PastingCellClipboardContent += TemplatesGridView_PastingCellClipboardContent;
                    break;
                }
                case 24:
                    ((RadContextMenu)target).Opening += TemplatesGridViewContextMenu_Opening;
                    break;
                // Three check boxes share CheckBox_Click.
                case 25:
                case 26:
                case 27:
                    ((CheckBox)target).Click += CheckBox_Click;
                    break;
                case 29:
                    ((Button)target).Click += btnViewsSave_Click;
                    break;
                case 30:
                    ((Button)target).Click += btnViewsUndo_Click;
                    break;
                // The cast is to FrameworkElement, the type that declares SourceUpdated, so these
                // ids can be controls of any kind. SourceUpdated fires only for bindings that set
                // NotifyOnSourceUpdated, after the binding has written a value back to its source.
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 48:
                case 54:
                case 56:
                case 57:
                case 58:
                case 59:
                case 66:
                    ((FrameworkElement)target).SourceUpdated += GlobalSetting_SourceUpdated;
                    break;
                // Id 47 is a button that sits inside the run of SourceUpdated ids, which resumes
                // at 48.
                case 47:
                    ((Button)target).Click += btnResoreDefaults_Click;
                    break;
                case 50:
                    ((Button)target).Click += btnPrintSave_Click;
                    break;
                case 51:
                    ((Button)target).Click += btnPrintUndo_Click;
                    break;
                case 52: {
                    // Only id 52 also listens for KeyDown; ids 53 and 55 below share its
                    // TextChanged handler alone.
                    TextBox textBox = (TextBox)target;
                    textBox.TextChanged += TextBox_TextChanged;
                    textBox.KeyDown += TextBox_KeyDown;
                    break;
                }
                case 53:
                case 55:
                    ((TextBox)target).TextChanged += TextBox_TextChanged;
                    break;
                case 61:
                    ((Button)target).Click += btnAcctSettingsSave_Click;
                    break;
                case 62:
                    ((Button)target).Click += btnAcctSettingsUndo_Click;
                    break;
                case 63:
                    ((RadComboBox)target).SourceUpdated += cboProvider_SourceUpdated;
                    break;
                case 64:
                case 65: {
                    // These two text boxes feed both the shared TextChanged handler and the global
                    // setting handler.
                    TextBox textBox = (TextBox)target;
                    textBox.TextChanged += TextBox_TextChanged;
                    textBox.SourceUpdated += GlobalSetting_SourceUpdated;
                    break;
                }
                case 67: {
                    // Id 67 adds LostFocus to the pair above. Id 68 next has TextChanged and
                    // LostFocus but no SourceUpdated subscription.
                    TextBox textBox = (TextBox)target;
                    textBox.SourceUpdated += GlobalSetting_SourceUpdated;
                    textBox.TextChanged += TextBox_TextChanged;
                    textBox.LostFocus += textbox_LostFocus;
                    break;
                }
                case 68: {
                    TextBox textBox = (TextBox)target;
                    textBox.TextChanged += TextBox_TextChanged;
                    textBox.LostFocus += textbox_LostFocus;
                    break;
                }
                // The password is bound through PasswordBoxAssistant.BoundPassword, and its source
                // updates raise SourceUpdated here like the other account fields.
                case 69: {
                    PasswordBox passwordBox = (PasswordBox)target;
                    passwordBox.SourceUpdated += GlobalSetting_SourceUpdated;
                    // GotFocus is hooked only on this password box.
                    passwordBox.GotFocus += passwordbox_GotFocus;
                    break;
                }
                case 70:
                    ((CheckBox)target).SourceUpdated += cbxCredentials_SourceUpdated;
                    break;
                case 71:
                    ((Button)target).Click += btnTest_Click;
                    break;
                case 73:
                    ((Button)target).Click += btnPeriodicReportsNew_Click;
                    break;
                case 74:
                case 88:
                    ((Button)target).Click += btnDelete_Click;
                    break;
                case 75:
                    ((Button)target).Click += btnPeriodicReportsSave_Click;
                    break;
                case 76:
                    ((Button)target).Click += btnPeriodicReportsUndo_Click;
                    break;
                case 77: {
                    // Deleting uses the shared GridView_Deleting, but Deleted goes to
                    // PeriodicReports_Deleted, unlike grid 91, which uses the shared
                    // GridView_Deleted.
                    RadGridView grid = (RadGridView)target;
                    grid.Loaded += GridView_Loaded;
                    grid.BeginningEdit += GridView_BeginningEdit;
                    grid.RowEditEnded += GridView_RowEditEnded;
                    grid.Deleting += GridView_Deleting;
                    grid.Deleted += PeriodicReports_Deleted;
                    grid.PreviewKeyDown += GridView_PreviewKeyDown;
                    grid.Sorting += PeriodicReports_Sorting;
                    break;
                }
                case 78:
                case 92:
                    ((RadContextMenu)target).Opening += GridViewContextMenu_Opening;
                    break;
                case 79:
                    ((CheckBox)target).Click += EnableCheckBox_Click;
                    break;
                case 80:
                case 94:
                    ((RadComboBox)target).KeyDown += MultiSelectRadComboBox_KeyDown;
                    break;
                case 81:
                    ((CheckBox)target).Click += TemplateCheckbox_Click;
                    break;
                case 82: {
                    // Ids 82 to 85 follow one pattern. Each text box sends the tunnelling
                    // left-button-up and key-down previews to its own handlers, while GotFocus and
                    // LostFocus go to the shared GridTextBox handlers that ids 95 to 97 also use.
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += IntervalTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += IntervalTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 83: {
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += ReminderTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += ReminderTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 84: {
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += MailToTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += MailToTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 85: {
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += SaveToTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += SaveToTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 87:
                    ((Button)target).Click += btnIANNew_Click;
                    break;
                case 89:
                    ((Button)target).Click += btnIANSave_Click;
                    break;
                case 90:
                    ((Button)target).Click += btnIANUndo_Click;
                    break;
                case 91: {
                    // This grid has the same seven subscriptions as grid 77, apart from its own
                    // Sorting handler and the shared GridView_Deleted.
                    RadGridView grid = (RadGridView)target;
                    grid.Loaded += GridView_Loaded;
                    grid.BeginningEdit += GridView_BeginningEdit;
                    grid.RowEditEnded += GridView_RowEditEnded;
                    grid.Deleting += GridView_Deleting;
                    grid.Deleted += GridView_Deleted;
                    grid.PreviewKeyDown += GridView_PreviewKeyDown;
                    grid.Sorting += IAN_Sorting;
                    break;
                }
                case 93:
                    ((CheckBox)target).Click += IanEnableCheckBox_Click;
                    break;
                case 95: {
                    // Ids 95 to 97 repeat the pattern of ids 82 to 85, with their own preview
                    // handlers and the shared GridTextBox focus handlers.
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += TimeWndTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += TimeWndTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 96: {
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += EmailTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += EmailTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 97: {
                    TextBox textBox = (TextBox)target;
                    textBox.PreviewMouseLeftButtonUp += PhoneTextBox_PreviewMouseLeftButtonDown;
                    textBox.PreviewKeyDown += PhoneTextBox_PreviewKeyDown;
                    textBox.GotFocus += GridTextBox_GotFocus;
                    textBox.LostFocus += GridTextBox_LostFocus;
                    break;
                }
                case 99: {
                    // A single user click can raise both events: Click from the check box, and
                    // SourceUpdated if IsChecked is bound with NotifyOnSourceUpdated and writes
                    // back.
                    CheckBox checkBox = (CheckBox)target;
                    checkBox.SourceUpdated += cbxPortal_SourceUpdated;
                    checkBox.Click += PortalSave_Click;
                    break;
                }
                case 100:
                    ((Button)target).Click += btnPortalInfo_Click;
                    break;
                case 101:
                    ((Hyperlink)target).RequestNavigate += OnNavigate;
                    break;
                case 102:
                    ((CheckBox)target).Click += EnableSftp_Click;
                    break;
                case 103:
                    ((Button)target).Click += btnSftpInfo_Click;
                    break;
            }
        }
    }
}
