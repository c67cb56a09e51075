using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Backs the edit-mode page: the item and category lists, the item search and opening the
    /// item and category forms.
    /// </summary>
    class EditModeViewModel : ViewModelBase
    {
        private ObservableCollection<FoodItem> items;
        private ObservableCollection<FoodItem> searchResults;
        private string searchFilter;
        private int prevItemIndex = -1;
        private int prevCatIndex = -1;

        public ICommand EditItemCommand { get; set; }
        public ICommand EditCategoryCommand { get; set; }
        public ICommand ClearSearchCommand { get; set; }

        /// <summary>
        /// The search results while a search is shown, otherwise every item of the repository.
        /// </summary>
        public ObservableCollection<FoodItem> Items
        {
            get => items ?? Repository.Instance.Items;
            set { items = value; OnPropertyChanged(nameof(Items)); }
        }
        public ObservableCollection<FoodItem> SearchResults
        {
            get => searchResults;
            set { searchResults = value; OnPropertyChanged(nameof(SearchResults)); }
        }
        public ObservableCollection<Category> Categories => Repository.Instance.Categories;

        /// <summary>
        /// The entry now at the position of the item last opened, to scroll back to after a reload.
        /// </summary>
        public object PrevSelectedItemIndex => prevItemIndex >= 0 && prevItemIndex < Items.Count ? Items[prevItemIndex] : null;
        public object PrevSelectedCatIndex => prevCatIndex >= 0 && prevCatIndex < Categories.Count ? Categories[prevCatIndex] : null;

        public EditModeViewModel()
        {
            EditItemCommand = new DelegateCommand(EditItem);
            EditCategoryCommand = new DelegateCommand(EditCategory);
            ClearSearchCommand = new DelegateCommand(ClearSearch);
            Repository.Instance.PropertyChanged += Repository_PropertyChanged;
        }

        /// <summary>
        /// Items whose name or label header holds the text, ignoring case; none for a blank text.
        /// </summary>
        public ObservableCollection<FoodItem> GetItemsBySearch(string text)
        {
            searchFilter = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
            if (searchFilter == null)
            {
                return new ObservableCollection<FoodItem>();
            }
            return new ObservableCollection<FoodItem>(Repository.Instance.Items.Where(x =>
                (x.Name?.IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0 ||
                (x.LabelHeader?.IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0));
        }

        private void ClearSearch(object param)
        {
            searchFilter = null;
            SearchResults = null;
            Items = null;
        }

        /// <summary>
        /// The forms reload the repository collections when they close, so the lists are bound
        /// again to the fresh ones (and the search is run again on the reloaded items).
        /// </summary>
        private void Repository_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Repository.Items))
            {
                if (searchFilter != null)
                {
                    Items = SearchResults = GetItemsBySearch(searchFilter);
                }
                else
                {
                    OnPropertyChanged(nameof(Items));
                }
            }
            else if (e.PropertyName == nameof(Repository.Categories))
            {
                OnPropertyChanged(nameof(Categories));
            }
        }

        /// <summary>
        /// Opens the item form on the chosen item, or on the first one when none is given.
        /// </summary>
        private void EditItem(object param)
        {
            var wnd = new ItemDataFormWnd(searchFilter) { Owner = Application.Current.MainWindow };
            if (param is FoodItem item)
            {
                prevItemIndex = Items.IndexOf(item);
                wnd.radItemData.CurrentIndex = wnd.radItemData.ItemsSource.Cast<object>().ToList().IndexOf(item);
            }
            wnd.ShowDialog();
        }

        private void EditCategory(object param)
        {
            var wnd = new CatDataFormWnd { Owner = Application.Current.MainWindow };
            if (param is Category category)
            {
                prevCatIndex = Categories.IndexOf(category);
                wnd.radItemData.CurrentIndex = prevCatIndex;
            }
            wnd.ShowDialog();
        }
    }
}
