/*
 * Window code-behind for editing food items in a Telerik RadDataForm, whose source is either a
 * search made by the view model or the repository's whole item list. Construction applies scaling,
 * picks the items source and attaches a command provider; after the native window is created, the
 * minimize box is removed from its style bits. Edits reach the view model through SourceUpdated
 * handlers that raise FormIsDirty, and closing prompts to save when the commit button is enabled.
 * Swipe and inertia events on the form's scroll viewer are handled here and shift the fields
 * presenter vertically within clamped bounds.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using Telerik.Windows;
using Telerik.Windows.Controls;

using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for ItemDataFormWnd.xaml
    /// </summary>
    public partial class ItemDataFormWnd : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the window style value.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;  //maximize button
        /// <summary>
        /// Bit removed from the style by DisableMinimizeButton; no other bit is touched.
        /// </summary>
        private const int WS_MINIMIZEBOX = 0x00020000;  //minimize button

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Zero until ItemDataFormWnd_SourceInitialized fills it from WindowInteropHelper.
        /// </summary>
        private IntPtr _windowHandle;
        /// <summary>
        /// Cast from the XAML DataContext in the constructor and used by all handlers that follow.
        /// </summary>
        private ItemDataFormViewModel viewModel;

        /// <summary>
        /// FindResource throws when the ProductTemplate key cannot be resolved.
        /// </summary>
        public DataTemplate CommonProductTemplate => (DataTemplate)this.FindResource("ProductTemplate");

        public ItemDataFormWnd(string searchFilter = null, bool isFromCatForm = false)
        {
            // Has to come before any use of parentGrid, radItemData or DataContext, all of which
            // it creates.
            InitializeComponent();
            // No native handle exists during construction, so the style change is deferred to this
            // event.
            this.SourceInitialized += ItemDataFormWnd_SourceInitialized;

            // An AppScale of 2 doubles the laid-out size of parentGrid; 1 or below keeps the
            // natural size.
            if (Repository.Instance.GlobalSettings.AppScale > 1)
            {
                ScaleTransform tf = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, .5, .5);
                this.parentGrid.LayoutTransform = tf;
            }

            viewModel = (ItemDataFormViewModel)this.DataContext;
            // With a non-blank filter the form shows only matching items and the view model knows
            // it came from a search; otherwise it binds the repository's full Items list.
            if (string.IsNullOrWhiteSpace(searchFilter) == false)
            {
                viewModel.SearchFilter = searchFilter;
                viewModel.IsFromSearchResult = true;
                this.radItemData.ItemsSource = viewModel.GetItemsBySearch();
            }
            else
            {
                this.radItemData.ItemsSource = Repository.Instance.Items;
            }

            if (isFromCatForm)
            {
                viewModel.IsFromCategoryForm = true;
            }

            this.radItemData.CommandProvider = new ItemDataFormCommandProvider(this.radItemData);
        }

        #region Disable The Minimize Button
        /// <summary>
        /// SourceInitialized is the first moment the window has an HWND, so the handle is captured
        /// here.
        /// </summary>
        private void ItemDataFormWnd_SourceInitialized(object sender, EventArgs e)
        {
            _windowHandle = new WindowInteropHelper(this).Handle;

            DisableMinimizeButton();
        }

        /// <summary>
        /// Without a handle the call is only traced and the window style stays as it was.
        /// </summary>
        protected void DisableMinimizeButton()
        {
            if (_windowHandle == IntPtr.Zero)
            {
                App.Logger.Trace(App.CurrentVersionNum + "  –  Failed to disable minimize button...The window has not het been completely initialized.");
                return;
            }

            var currentStyle = GetWindowLong(_windowHandle, GWL_STYLE);
            // AND with the inverted bit clears only the minimize bit, leaving the maximize box and
            // all other styles as they were.
            SetWindowLong(_windowHandle, GWL_STYLE, (currentStyle & ~WS_MINIMIZEBOX));
        }
        #endregion

        #region FORM - EVENT HANDLERS
        /// <summary>
        /// XAML event handler
        /// </summary>
        private void RadItemData_Loaded(object sender, RoutedEventArgs e)
        {
            // The part is located by name inside the applied template, hence the Loaded hook;
            // registering on it makes the scroll viewer the sender that MoveForm receives.
            var childScrollViewer = this.radItemData.FindVisualChildrenOfType<ScrollViewer>().FirstOrDefault(x => x.Name == "PART_ItemsScrollViewer");
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeStartedEventHandler(childScrollViewer, this.OnFormSwipeStarted, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeEventHandler(childScrollViewer, this.OnFormSwipe, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeFinishedEventHandler(childScrollViewer, this.OnFormSwipeFinished, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaStartedEventHandler(childScrollViewer, this.OnFormSwipeInertiaStarted, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaEventHandler(childScrollViewer, this.OnFormSwipeInertia, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaFinishedEventHandler(childScrollViewer, this.OnFormSwipeInertiaFinished, false);
        }

        /// <summary>
        /// The commit button being enabled stands for pending edits: Yes calls SaveProductsToDB, No
        /// discards them, and the window closes in both cases.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var footerPanel = this.radItemData.FindVisualChildrenOfType<Border>().FirstOrDefault(x => x.Name == "FooterPanel_Background");
            if (footerPanel != null)
            {
                RadButton submitBtn = footerPanel.FindVisualChildrenOfType<RadButton>().FirstOrDefault(x => x.Name == "PART_CommitButton");
                if (submitBtn.IsEnabled)
                {
                    if (MyMessageBox.Show("Save your changes?", "Unsaved Changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        viewModel.SaveProductsToDB();
                    }
                }
            }

            // Runs on every close, after any save, whether or not the footer panel was found.
            Repository.Instance.Items = null;
        }

        /// <summary>
        /// For a new item with no Name the name box takes focus; named items focus the drop-down in
        /// ctrlHidden_Loaded instead.
        /// </summary>
        private void txtItemName_Loaded(object sender, RoutedEventArgs e)
        {
            if ((this.radItemData.CurrentItem as FoodItem).Name == null)
            {
                TextBox txtBox = sender as TextBox;
                txtBox.Focus();
            }
        }

        private void txtItemName_GotFocus(object sender, RoutedEventArgs e) {
            TextBox txtBox = sender as TextBox;
            txtBox.SelectAll();

            // Records the name at the moment of focus, before the user edits it.
            viewModel.ItemNameBackup = txtBox.Text;
        }

        private void ctrlHidden_Loaded(object sender, RoutedEventArgs e) { 
            if ((this.radItemData.CurrentItem as FoodItem).Name != null)
            {
                RadDropDownButton sizeBtn = sender as RadDropDownButton;
                sizeBtn.Focus();
            }
        }

        private void WatermarkTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RadWatermarkTextBox textBox = sender as RadWatermarkTextBox;
            textBox.SelectAll();
        }

        private void imgStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.AssignImage(this.radItemData.CurrentItem as FoodItem);

            e.Handled = true;
        }

        /// <summary>
        /// A watermark box marks the form dirty only while it has focus; any other control only
        /// once it is loaded. An unfocused watermark box changes nothing.
        /// </summary>
        private void Binding_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            //DEV NOTE:  IsLoaded prevends the form from setting itself as 'dirty' when it loads up, etc.
            //           That's happening on another thread, so if we don't check this I think we can bump into threading issues.
            if (sender is RadWatermarkTextBox) {
                if ((sender as Control).IsFocused)
                {
                    //NOTE:  this is a workaround.  Not all watermark boxes were setting themslefs as dirty.
                    this.viewModel.FormIsDirty = true;
                    return;
                }
            }
            else if ((sender as Control).IsLoaded) {
                this.viewModel.FormIsDirty = true;
            }
        }

        /// <summary>
        /// Besides raising FormIsDirty, a name edit is handed to the view model's ConfirmNameChange
        /// together with its text box.
        /// </summary>
        private void txtItemName_SourceUpdated(object sender, RoutedEventArgs routedEventArgs)
        {
            if ((sender as Control).IsLoaded)
            {
                this.viewModel.FormIsDirty = true;
                viewModel.ConfirmNameChange(sender as TextBox);
            }
        }

        private void radItemData_CurrentItemChanged(object sender, EventArgs e)
        {
            // The as cast on CurrentItem yields null when the current item is not a FoodItem.
            this.viewModel.CurrentItem = (sender as Telerik.Windows.Controls.RadDataForm).CurrentItem as FoodItem;
        }

        #region SWIPE EVENT HANDLERS
        /// <summary>
        /// All six swipe handlers set Handled; just the swipe and inertia ones call MoveForm.
        /// </summary>
        private void OnFormSwipeStarted(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipe(object sender, Telerik.Windows.Input.Touch.SwipeEventArgs args)
        {
            args.Handled = true;

            MoveForm(args.VerticalChange, sender as FrameworkElement);
        }

        private void OnFormSwipeFinished(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipeInertiaStarted(object sender, RadRoutedEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipeInertia(object sender, Telerik.Windows.Input.Touch.SwipeInertiaEventArgs args)
        {
            args.Handled = true;

            MoveForm(args.VerticalChange, sender as FrameworkElement);
        }

        private void OnFormSwipeInertiaFinished(object sender, RadRoutedEventArgs args)
        {
            args.Handled = true;
        }

        /// <summary>
        /// Offsets the fields presenter through its top margin, kept between 0 and the scroll
        /// viewer's height minus the presenter's height. Example: viewer 400, presenter 1000, lower
        /// bound -600; a top of -550 plus a change of -80 gives -630, raised to -600, while -550
        /// plus 30 gives -520, kept.
        /// </summary>
        private void MoveForm(double verticalOffset, FrameworkElement scrollViewer)
        {
            // A null scrollViewer, from an as cast on a sender of another type, skips the move.
            if (scrollViewer != null)
            {
                FrameworkElement itemContainer = scrollViewer.FindVisualChildrenOfType<FrameworkElement>().FirstOrDefault(x => x.Name == "PART_FieldsContentPresenter");
                var margin = itemContainer.Margin;

                double y = margin.Top + verticalOffset;
                y = Math.Min(y, 0);
                y = Math.Max(y, scrollViewer.ActualHeight - itemContainer.ActualHeight);

                itemContainer.Margin = new Thickness(margin.Left, y, margin.Right, margin.Bottom);
            }
        }
        #endregion
        #endregion
    }
}
