using System.Linq;
using System.Windows;
using System.Windows.Input;
using NLog;
using Telerik.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Backs the category form: saving, deleting, the category image and the products assigned to
    /// a category with their order.
    /// </summary>
    class CatDataFormViewModel : ViewModelBase
    {
        private readonly Window parentWindow;
        private bool formIsDirty;
        private AvailableProduct selectedProduct;

        public ICommand SelectProductsCommand { get; set; }

        public bool FormIsDirty
        {
            get => formIsDirty;
            set { formIsDirty = value; OnPropertyChanged(nameof(FormIsDirty)); }
        }
        public AvailableProduct SelectedProduct
        {
            get => selectedProduct;
            set { selectedProduct = value; OnPropertyChanged(nameof(SelectedProduct)); }
        }

        public CatDataFormViewModel(Window parent)
        {
            parentWindow = parent;
            SelectProductsCommand = new DelegateCommand(SelectProducts);
        }

        public void SaveCategoriesToDB()
        {
            Repository.Instance.TTDatabase.SaveCategories(Repository.Instance.Categories.Select(cat => new DBReadyCategory(cat)).ToList());
            // Nulled so that the next read reloads the categories from the database.
            Repository.Instance.Categories = null;
        }

        /// <summary>
        /// Takes the order the assigned products were dragged into as the category's item order.
        /// </summary>
        public void CaptureItemOrder(Category category)
        {
            if (category?.AssignedProducts == null)
            {
                return;
            }
            category.SelectedList = category.AssignedProducts.Select(p => p.SmallID).ToList();
            category.BackupSelections();
        }

        public void AssignImage(Category category)
        {
            if (category == null)
            {
                return;
            }
            var imageUrl = ItemDataFormViewModel.ChooseImage();
            if (imageUrl != null)
            {
                category.ImageUrl = imageUrl;
                FormIsDirty = true;
            }
        }

        /// <summary>
        /// Opens the product picker for the category; the form turns dirty when the assigned items
        /// changed.
        /// </summary>
        public void SelectProducts(object param)
        {
            if (!(param is Category category))
            {
                return;
            }
            var before = category.Items;
            new SelectProdWnd(category) { Owner = parentWindow }.ShowDialog();
            if (!before.SequenceEqual(category.Items))
            {
                FormIsDirty = true;
            }
        }

        public bool ConfirmDeletion(short idToDelete)
        {
            var category = Repository.Instance.Categories.FirstOrDefault(cat => cat.SmallID == idToDelete);
            if (MyMessageBox.Show("Delete this category?", "Confirm Deletion", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return false;
            }
            App.Logger.Log(LogLevel.Trace, "The following category was deleted from the Prep-Pal® app by " + Repository.Instance.LoggedInUser?.Name + ": " + category?.Name);
            return true;
        }
    }
}
