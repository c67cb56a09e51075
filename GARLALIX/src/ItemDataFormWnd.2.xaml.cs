/*
 * Code-behind for a window that edits food items in a Telerik RadDataForm, showing either the view
 * model's search results or the repository's full item list. The constructor sets up scaling, the
 * items source and the command provider; once the native window exists, the minimize button is
 * removed from its style. Binding SourceUpdated handlers set the view model's FormIsDirty flag,
 * and closing offers to save when the form's commit button is enabled. Touch swipes on the form's
 * inner scroll viewer are consumed and turned into a clamped vertical shift of the fields
 * presenter's top margin.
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
using Telerik.Windows.Controls.Input;

using TTUtils;
using TT.Extensions;

using BRADEVAN;
using Control = System.Windows.Controls.Control;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for ItemDataFormWnd.xaml
    /// </summary>
    public partial class ItemDataFormWnd : Window
    {
        /// <summary>
        /// Win32 index of the window style value, read by GetWindowLong and written back by
        /// SetWindowLong.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;  //maximize button
        /// <summary>
        /// The style bit that DisableMinimizeButton clears; all other style bits are kept.
        /// </summary>
        private const int WS_MINIMIZEBOX = 0x00020000;  //minimize button

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Native handle of this window; it stays IntPtr.Zero until SourceInitialized stores it.
        /// </summary>
        private IntPtr _windowHandle;
        /// <summary>
        /// Taken from the DataContext set in XAML; every handler below reads or writes through it.
        /// </summary>
        private ItemDataFormViewModel viewModel;

        /// <summary>
        /// Looked up by key through FindResource, which throws if no ProductTemplate resource is in
        /// scope.
        /// </summary>
        public DataTemplate CommonProductTemplate => (DataTemplate)this.FindResource("ProductTemplate");

        public ItemDataFormWnd(string searchFilter = null, bool isFromCatForm = false) {
            // Must run first: it builds parentGrid and radItemData and sets the DataContext that
            // is cast below.
            InitializeComponent();
            // The handle does not exist yet in the constructor, so removing the minimize button
            // waits for this event.
            this.SourceInitialized += ItemDataFormWnd_SourceInitialized;

            // Only scales up: with AppScale 1.5 the grid is laid out at 150 percent, while 1 or
            // less leaves it unscaled.
            if (Repository.Instance.GlobalSettings.AppScale > 1) {
                ScaleTransform tf = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, .5, .5);
                this.parentGrid.LayoutTransform = tf;
            }

            viewModel = (ItemDataFormViewModel)this.DataContext;
            // A non-blank filter shows only the view model's search result and flags it as a
            // search; null or blank shows every item in Repository.Instance.Items.
            if (string.IsNullOrWhiteSpace(searchFilter) == false) {
                viewModel.SearchFilter = searchFilter;
                viewModel.IsFromSearchResult = true;
                radItemData.ItemsSource = viewModel.GetItemsBySearch();
            } else {
                radItemData.ItemsSource = Repository.Instance.Items;
            }

            if (isFromCatForm) {
                viewModel.IsFromCategoryForm = true;
            }

            radItemData.CommandProvider = new ItemDataFormCommandProvider(radItemData);
        }

        #region Disable The Minimize Button
        /// <summary>
        /// Runs once the native window is created, the first point where WindowInteropHelper
        /// returns a real handle.
        /// </summary>
        private void ItemDataFormWnd_SourceInitialized(object sender, EventArgs e) {
            _windowHandle = new WindowInteropHelper(this).Handle;

            DisableMinimizeButton();
        }

        /// <summary>
        /// Logs and leaves the style unchanged when called before the handle is known.
        /// </summary>
        protected void DisableMinimizeButton() {
            if (_windowHandle == IntPtr.Zero) {
                App.Logger.Trace(App.CurrentVersionNum + "  –  Failed to disable minimize button...The window has not het been completely initialized.");
                return;
            }

            var currentStyle = GetWindowLong(_windowHandle, GWL_STYLE);
            // Masking with the complement clears only the minimize bit, so a style with both boxes
            // keeps its maximize box.
            SetWindowLong(_windowHandle, GWL_STYLE, (currentStyle & ~WS_MINIMIZEBOX));
        }
        #endregion

        #region FORM - EVENT HANDLERS
        /// <summary>
        /// XAML event handler
        /// </summary>
        private void RadItemData_Loaded(object sender, RoutedEventArgs e) {
            // The scroll viewer is found by its template part name, so this waits for Loaded when
            // the template exists; it becomes the sender of every swipe handler, which MoveForm
            // relies on.
            var ScrollViewer = radItemData.FindVisualChildrenOfType<ScrollViewer>().FirstOrDefault(x => x.Name == "PART_ItemsScrollViewer");
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeStartedEventHandler(ScrollViewer, OnFormSwipeStarted, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeEventHandler(ScrollViewer, OnFormSwipe, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeFinishedEventHandler(ScrollViewer, OnFormSwipeFinished, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaStartedEventHandler(ScrollViewer, OnFormSwipeInertiaStarted, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaEventHandler(ScrollViewer, OnFormSwipeInertia, false);
            Telerik.Windows.Input.Touch.TouchManager.AddSwipeInertiaFinishedEventHandler(ScrollViewer, OnFormSwipeInertiaFinished, false);
        }

        /// <summary>
        /// An enabled commit button in the footer is taken as the sign of unsaved changes; Yes
        /// saves through the view model, No closes without saving, and closing is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            var footerPanel = radItemData.FindVisualChildrenOfType<Border>().FirstOrDefault(x => x.Name == "FooterPanel_Background");
            if (footerPanel != null) {
                RadButton submitBtn = footerPanel.FindVisualChildrenOfType<RadButton>().FirstOrDefault(x => x.Name == "PART_CommitButton");
                if (submitBtn.IsEnabled) {
                    if (MyMessageBox.Show("Save your changes?", "Unsaved Changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                        viewModel.SaveProductsToDB();
                    }
                }
            }

            // Clears the shared repository list on every close, whatever the answer and even when
            // no footer was found.
            Repository.Instance.Items = null;
        }

        /// <summary>
        /// An item whose Name is null gets focus on its name box; ctrlHidden_Loaded covers named
        /// items, so which control is focused depends on Name.
        /// </summary>
        private void txtItemName_Loaded(object sender, RoutedEventArgs e) {
            if ((radItemData.CurrentItem as FoodItem).Name == null) {
                TextBox txtBox = sender as TextBox;
                txtBox.Focus();
            }
        }

        private void txtItemName_GotFocus(object sender, RoutedEventArgs e) {
            TextBox txtBox = sender as TextBox;
            txtBox.SelectAll();

            // Keeps the name as it stood when focus arrived, before any typing changes it.
            viewModel.ItemNameBackup = txtBox.Text;
        }

        private void ctrlHidden_Loaded(object sender, RoutedEventArgs e) { 
            if ((radItemData.CurrentItem as FoodItem).Name != null) {
                RadDropDownButton sizeBtn = sender as RadDropDownButton;
                sizeBtn.Focus();
            }
        }

        private void WatermarkTextBox_GotFocus(object sender, RoutedEventArgs e) {
            RadWatermarkTextBox textBox = sender as RadWatermarkTextBox;
            textBox.SelectAll();
        }

        private void imgStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            viewModel.AssignImage(radItemData.CurrentItem as FoodItem);

            e.Handled = true;
        }

        /// <summary>
        /// Watermark boxes count as edits only while focused, other controls only once loaded; an
        /// unfocused watermark box leaves FormIsDirty unchanged.
        /// </summary>
        private void Binding_SourceUpdated(object sender, DataTransferEventArgs e) {
            //DEV NOTE:  IsLoaded prevends the form from setting itself as 'dirty' when it loads up, etc.
            //           That's happening on another thread, so if we don't check this I think we can bump into threading issues.
            if (sender is RadWatermarkTextBox) {
                if ((sender as Control).IsFocused) {
                    //NOTE:  this is a workaround.  Not all watermark boxes were setting themslefs as dirty.
                    viewModel.FormIsDirty = true;
                    return;
                }
            }
            else if ((sender as Control).IsLoaded) {
                viewModel.FormIsDirty = true;
            }
        }

        /// <summary>
        /// A name change both marks the form dirty and passes the text box to the view model's
        /// ConfirmNameChange.
        /// </summary>
        private void txtItemName_SourceUpdated(object sender, RoutedEventArgs routedEventArgs) {
            if ((sender as Control).IsLoaded) {
                viewModel.FormIsDirty = true;
                viewModel.ConfirmNameChange(sender as TextBox);
            }
        }

        private void radItemData_CurrentItemChanged(object sender, EventArgs e) {
            // The null-conditional and the as cast leave CurrentItem null when the sender is not a
            // RadDataForm or the item is not a FoodItem.
            viewModel.CurrentItem = (sender as RadDataForm)?.CurrentItem as FoodItem;
        }

        #region SWIPE EVENT HANDLERS
        /// <summary>
        /// Each swipe handler marks its event handled; only the swipe and inertia handlers move
        /// content.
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
        /// Moves the fields presenter by its top margin, clamped between 0 and the viewer's height
        /// minus the presenter's height. Example: viewer 500, presenter 1200 gives a lower bound of
        /// -700; a top of -100 with a change of -50 gives -150, kept, while a change of +200 gives
        /// 100, clamped to 0.
        /// </summary>
        private void MoveForm(double verticalOffset, FrameworkElement scrollViewer)
        {
            // A sender that is not a FrameworkElement arrives as null and leaves the margin
            // untouched.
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
