/*
 * Hosts the category editor: a Telerik data form bound to the shared
 * Repository.Instance.Categories list, with a view model that saves changes, assigns images and
 * tracks a dirty flag. Once the native handle exists, the window clears its minimize-box style
 * bit. Swipe and inertia events on the form's scroll viewer slide the field panel by changing its
 * top margin, within limits set by the viewport height. On closing, an enabled commit button
 * triggers a save prompt, and the shared category list is then set to null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using BRADEVAN;
using BRIREREX;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for CatDataFormWnd.xaml
    /// </summary>
    public partial class CatDataFormWnd : Window
    {
        /// <summary>
        /// Serves as the DataContext and receives saves, image assignment, the dirty flag and the
        /// reset of the selected product.
        /// </summary>
        private CatDataFormViewModel viewModel;
        /// <summary>
        /// GWL_STYLE selects the window style word in GetWindowLong and SetWindowLong;
        /// WS_MINIMIZEBOX is the single bit cleared from that word.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        /// <summary>
        /// Stays IntPtr.Zero until SourceInitialized fires, so DisableMinimizeButton does nothing
        /// useful before then.
        /// </summary>
        private IntPtr _windowHandle;

        /// <summary>
        /// Win32 calls that read and write the style bits of the native window behind this WPF
        /// window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// FindResource searches this window and then the application resources, and throws if no
        /// "CategoryTemplate" key exists; the as cast gives null if the resource is not a
        /// DataTemplate.
        /// </summary>
        public DataTemplate CommonCategoryTemplate
        {
            get
            {
                return this.FindResource("CategoryTemplate") as DataTemplate;
            }
        }

        public CatDataFormWnd()
        {
            // InitializeComponent must run first, because parentGrid and radItemData only exist
            // after the XAML has loaded.
            this.InitializeComponent();
            this.SourceInitialized += ItemDataFormWnd_SourceInitialized;

            // A scale of 1.0 or less leaves the layout untouched. At 1.25 every element is laid
            // out at 125 percent, and because LayoutTransform rather than RenderTransform is used,
            // the window's measured size grows with it.
            if (Repository.Instance.GlobalSettings.AppScale > 1.0f)
            {
                var scale = new ScaleTransform(
                Repository.Instance.GlobalSettings.AppScale,
                Repository.Instance.GlobalSettings.AppScale,
                .5, .5);
                this.parentGrid.LayoutTransform = scale;
            }

            // Window.GetWindow(this) returns this same window, which the view model keeps as its
            // owner.
            viewModel = new CatDataFormViewModel(Window.GetWindow(this));
            this.DataContext = viewModel;

            // The form edits the repository's shared list in place; Window_Closing sets that list
            // to null when the window closes.
            this.radItemData.ItemsSource = Repository.Instance.Categories;
            this.radItemData.CommandProvider = new CatDataFormCommandProvider(radItemData);
        }

        /// <summary>
        /// SourceInitialized is the earliest event at which WindowInteropHelper can return a
        /// non-zero handle.
        /// </summary>
        void ItemDataFormWnd_SourceInitialized(object sender, EventArgs e)
        {
            _windowHandle = new WindowInteropHelper(this).Handle;
            // Disable minimize
            DisableMinimizeButton();
        }

        protected void DisableMinimizeButton()
        {
            // Only a trace is logged when there is no handle. Otherwise the current style is read,
            // only the minimize bit is masked out, and the result is written back, so all other
            // style bits stay as they were.
            if (_windowHandle == IntPtr.Zero)
            {
                App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + "  –  Failed to disable minimize button...The window has not het been completely initialized.");
            }
            else SetWindowLong(_windowHandle, GWL_STYLE, (GetWindowLong(_windowHandle, GWL_STYLE) & ~WS_MINIMIZEBOX));
        }

        private void radItemData_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the form's scroll viewer by its template part name. Each of the six handlers
            // passes false, so swipes already marked handled elsewhere are not delivered here.
            ScrollViewer scrollViewer = radItemData.FindVisualChildrenOfType<ScrollViewer>().FirstOrDefault(x => x.Name == "PART_ItemsScrollViewer");
            // Touch support
            TouchManager.AddSwipeStartedEventHandler(scrollViewer, this.OnFormSwipeStarted, false);
            TouchManager.AddSwipeEventHandler(scrollViewer, this.OnFormSwipe, false);
            TouchManager.AddSwipeFinishedEventHandler(scrollViewer, this.OnFormSwipeFinished, false);
            TouchManager.AddSwipeInertiaStartedEventHandler(scrollViewer, this.OnFormSwipeInertiaStarted, false);
            TouchManager.AddSwipeInertiaEventHandler(scrollViewer, this.OnFormSwipeInertia, false);
            TouchManager.AddSwipeInertiaFinishedEventHandler(scrollViewer, this.OnFormSwipeInertiaFinished, false);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An enabled commit button in the form footer means there are uncommitted edits.
            // Answering No discards them. Closing is never cancelled.
            Border footerPanel = radItemData.FindVisualChildrenOfType<Border>().FirstOrDefault(x => x.Name == "FooterPanel_Background");
            if (footerPanel != null)
            {
                var btnSave = footerPanel.FindVisualChildrenOfType<RadButton>().FirstOrDefault(x => x.Name == "PART_CommitButton");
                if (btnSave.IsEnabled)
                {
                    if (MyMessageBox.Show("Save your changes?", "Unsaved Changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        viewModel.SaveCategoriesToDB();
                }
            }

            // Runs on every close, whether or not the user saved.
            Repository.Instance.Categories = null;
        }

        private void txtCatName_Loaded(object sender, RoutedEventArgs e)
        {
            // A new category has a null Name, so the name box takes focus; an existing category
            // sends focus to the hidden control instead (see ctrlHidden_Loaded).
            if (((Category)this.radItemData.CurrentItem).Name == null)
            {
                (sender as FrameworkElement).Focus();
            }
        }

        private void ctrlHidden_Loaded(object sender, RoutedEventArgs e)
        {
            if (((Category)this.radItemData.CurrentItem).Name != null)
            {
                (sender as FrameworkElement).Focus();
            }
        }

        private void imgStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.AssignImage(this.radItemData.CurrentItem as Category);
            // Marking the event handled stops the click from bubbling to parent elements.
            e.Handled = true;
        }

        private void txtCatName_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void Binding_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            viewModel.FormIsDirty = true;
        }

        private void radItemData_CurrentItemChanged(object sender, EventArgs e)
        {
            // Moving to another category clears the product selection that belonged to the
            // previous one.
            viewModel.SelectedProduct = null;
        }

        private void OnFormSwipeStarted(object sender, TouchEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipe(object sender, SwipeEventArgs args)
        {
            // Marks the swipe handled so no other handler acts on it, then applies its vertical
            // change directly to the field panel.
            args.Handled = true;
            this.MoveForm(args.VerticalChange, sender as FrameworkElement);
        }

        private void OnFormSwipeFinished(object sender, TouchEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipeInertiaStarted(object sender, RadRoutedEventArgs args)
        {
            args.Handled = true;
        }

        private void OnFormSwipeInertia(object sender, SwipeInertiaEventArgs args)
        {
            args.Handled = true;
            this.MoveForm(args.VerticalChange, sender as FrameworkElement);
        }

        private void OnFormSwipeInertiaFinished(object sender, RadRoutedEventArgs args)
        {
            args.Handled = true;
        }

        /// <summary>
        /// The new top margin is clamped between 0 and the viewport height minus the content
        /// height. With a viewport of 400, content of 1000 and a margin of -100, an offset of -50
        /// gives -150. An offset of -700 gives -800, which is raised to the floor of -600.
        /// </summary>
        private void MoveForm(double verticalOffset, FrameworkElement scrollViewer)
        {
            if (scrollViewer != null)
            {
                FrameworkElement fieldsContentPresenter = scrollViewer.FindVisualChildrenOfType<FrameworkElement>()
                    .FirstOrDefault(x => x.Name == "PART_FieldsContentPresenter");
                Thickness currentMargin = fieldsContentPresenter.Margin;
                double distanceToScroll = currentMargin.Top + verticalOffset;
                distanceToScroll = Math.Min(distanceToScroll, 0);
                distanceToScroll = Math.Max(distanceToScroll, scrollViewer.ActualHeight - fieldsContentPresenter.ActualHeight);
                fieldsContentPresenter.Margin = new Thickness(currentMargin.Left, distanceToScroll, currentMargin.Right, currentMargin.Bottom);
            }
        }
    }
}
