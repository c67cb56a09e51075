/*
 * Lets the user pick products for a category in a window whose list box shows the category's
 * AvailableProducts. The window and its view model work on the same Category instance. Confirming
 * backs up the current selections and refreshes the category's selected products, while cancelling
 * or closing restores from the backup. Because Window_Closing also calls CancelSelections, closing
 * after a confirm restores the backup taken just before.
 */
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;
using Telerik.Windows.Controls;
using System.Windows.Threading;

namespace GARLALIX
{
    class SelectProdViewModel : ViewModelBase
    {
        private Category category;
        public SelectProdViewModel(Category cat)
        {
            category =  cat;
        }

        public void AddSelections(object param)
        {
            category.BackupSelections();
            category.RefreshSelectedProducts();
        }

        public void CancelSelections(object param)
        {
            category.RestoreSelections();
        }
    }
    /// <summary>
    /// Interaction logic for SelectProdWnd.xaml
    /// </summary>
    public partial class SelectProdWnd : Window
    {
        #region Fields

        private SelectProdViewModel viewModel;
        private Category category;
        #endregion //Fields

        #region Constructors

        public SelectProdWnd(Category cat)
        {
            this.InitializeComponent();
            category = cat;
            this.DataContext = viewModel = new SelectProdViewModel(category);
            ProductsListBox.ItemsSource = category.AvailableProducts;
        }

        #endregion  //Constructors

        #region Event Handlers

        /// <summary>
        /// Runs on every close, including the closes that both buttons trigger.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            viewModel.CancelSelections(this);
        }
        private void btnAddSelections_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AddSelections(null);
            this.Close();
        }

        private void btnCancelSelections_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CancelSelections(null);
            this.Close();
        }

        #endregion //Event Handlers
        
    }
}
