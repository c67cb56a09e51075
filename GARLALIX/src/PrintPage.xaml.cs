/*
 * Code-behind for the print page that creates its own view model, sends search text changes and
 * suggestion-list closing to its commands, and keeps the quantity box and PrintQuantity in step
 * both ways. A swipe on the item list sets IsSwiping, and the next touch-up on the list is marked
 * handled and clears the flag, so the touch that ends a swipe goes no further.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Input.Touch;

namespace GARLALIX
{
    public partial class PrintModePage : Page
    {
        PrintModeViewModel viewModel;
        public PrintModePage()
        {
            InitializeComponent();

            // Bind ViewModel to Page
            this.DataContext = viewModel = new PrintModeViewModel();

            TouchManager.AddSwipeStartedEventHandler(ItemListBox, OnItemSwipeStarted, false);

            // The search box reports its text changes and closed suggestion lists to the view
            // model's commands; the quantity box and the view model keep each other's value.
            SearchBox.TextChanged += (s, e) => viewModel.TextChangedCommand.Execute(e);
            SearchBox.DropDownClosed += (s, e) => viewModel.QuerySubmittedCommand.Execute(null);
            // A null PrintQuantity shows as 1 in the box.
            nudPrnQuantity.Value = viewModel.PrintQuantity ?? 1;
            nudPrnQuantity.ValueChanged += (s, e) => viewModel.PrintQuantity = (int)e.NewValue;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "PrintQuantity")
                    nudPrnQuantity.Value = viewModel.PrintQuantity ?? 1;
            };
        }

        private void OnItemSwipeStarted(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
        {
            viewModel.IsSwiping = true;
        }

        /// <summary>
        /// Marking the touch-up handled keeps it from reaching the list's later touch handling; a
        /// touch with no swipe before it passes through.
        /// </summary>
        private void ItemListBox_PreviewTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (viewModel.IsSwiping)
            {
                viewModel.IsSwiping = false;
                e.Handled = true;
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Blank or whitespace-only text is ignored, so Enter never sets an empty filter.
            if(e.Key == Key.Return && !SearchBox.IsDropDownOpen && !string.IsNullOrWhiteSpace(SearchBox.Text))
            {
                viewModel.SearchFilter = SearchBox.Text;
            }
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Telerik.Windows.Controls.RadAutoSuggestBox).IsDropDownOpen = true;
        }
    }
}
