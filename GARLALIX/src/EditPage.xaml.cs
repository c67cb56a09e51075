/*
 * Code-behind that reuses the markup's view model, runs searches on Enter, opens suggestions on
 * focus, and scrolls both lists to the view model's previous-selection values when their bindings
 * update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GARLALIX
{
    public partial class EditModePage : Page
    {
        EditModeViewModel viewModel;

        public EditModePage()
        {
            InitializeComponent();
            // Read after InitializeComponent so the DataContext set by the markup is already in
            // place; viewModel is not reassigned afterwards.
            viewModel = (EditModeViewModel)this.DataContext;
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter while suggestions are showing is left to the box; a search runs only when the
            // list is closed.
            if (e.Key == Key.Return && !SearchBox.IsDropDownOpen)
            {
                viewModel.Items = viewModel.SearchResults = viewModel.GetItemsBySearch(SearchBox.Text);
            }
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Telerik.Windows.Controls.RadAutoSuggestBox).IsDropDownOpen = true;
        }

        private void ItemListBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            this.ItemListBox.ScrollIntoView(viewModel.PrevSelectedItemIndex);
        }

        private void CategoryListBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            this.CategoryListBox.ScrollIntoView(viewModel.PrevSelectedCatIndex);
        }
    }
}
