/*
 * Dialog that edits the cooking items of one cooking group. The constructor builds one row for
 * each of the group's item IDs and lists the remaining food items as available. Add and Remove
 * move food items between the two lists. Save checks every row's temperature range, writes the
 * rows back into Repository.Instance.CookingItems and leaves the row IDs, in row order, in
 * ElementsArray.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Edits the cooking items of a cooking group: which food items it holds and the target
    /// temperature range of each. On save ElementsArray holds the cooking item IDs.
    /// </summary>
    public partial class CookingItemsDialog : SubElementsDialog
    {
        /// <summary>
        /// SmallID stays 0 for a row added in this dialog until Save creates its cooking item.
        /// </summary>
        public class CookingItemRow
        {
            public short SmallID { get; set; }
            public FoodItem Item { get; set; }
            public float MinTargetTemp { get; set; }
            public float MaxTargetTemp { get; set; }
        }

        private readonly ObservableCollection<FoodItem> availableItems;
        private readonly ObservableCollection<CookingItemRow> rows = new ObservableCollection<CookingItemRow>();

        public CookingItemsDialog(CookingGroup group)
        {
            InitializeComponent();
            // A group without items starts empty.
            ElementsArray = group.Items ?? new short[0];
            foreach (short id in ElementsArray)
            {
                CookingItem cookingItem = Repository.Instance.CookingItems.FirstOrDefault(ci => ci.SmallID == id);
                FoodItem item = cookingItem == null ? null : Repository.Instance.Items.FirstOrDefault(it => it.SmallID == cookingItem.ItemID);
                // IDs whose cooking item or food item is not found get no row, so on save their
                // cooking items are removed and their IDs leave ElementsArray. For example, items
                // [4, 7] with food item 7 missing save as [4].
                if (item != null)
                    rows.Add(new CookingItemRow { SmallID = id, Item = item, MinTargetTemp = cookingItem.MinTargetTemp, MaxTargetTemp = cookingItem.MaxTargetTemp });
            }
            // Food items already shown in a row are left out of the available list, compared by
            // object reference.
            availableItems = new ObservableCollection<FoodItem>(Repository.Instance.Items.Where(it => !rows.Any(r => r.Item == it)));
            SourceList.ItemsSource = availableItems;
            CookingItemsGrid.ItemsSource = rows;
            lblSelectedItems.Text = "Contents of " + group.Name;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            foreach (FoodItem item in SourceList.SelectedItems.Cast<FoodItem>().ToList())
            {
                availableItems.Remove(item);
                rows.Add(new CookingItemRow { Item = item });
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (CookingItemsGrid.SelectedItem is CookingItemRow row)
            {
                rows.Remove(row);
                availableItems.Add(row.Item);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Committing first makes a cell still in edit count in the range check and the save.
            CookingItemsGrid.CommitEdit();
            if (rows.Any(r => r.MinTargetTemp > r.MaxTargetTemp))
            {
                MyMessageBox.Show("The minimum target temperature cannot be above the maximum.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            var cookingItems = Repository.Instance.CookingItems;
            // Only cooking items of this group whose row was removed are deleted; cooking items of
            // other groups are left as they are.
            cookingItems.RemoveAll(ci => ElementsArray.Contains(ci.SmallID) && !rows.Any(r => r.SmallID == ci.SmallID));
            foreach (CookingItemRow row in rows)
            {
                // The SmallID > 0 test keeps new rows, whose ID is 0, from matching any existing
                // cooking item.
                CookingItem cookingItem = cookingItems.FirstOrDefault(ci => row.SmallID > 0 && ci.SmallID == row.SmallID);
                if (cookingItem == null)
                {
                    cookingItem = new CookingItem { ItemID = row.Item.SmallID };
                    cookingItems.Add(cookingItem);
                    // The row takes the new cooking item's SmallID so that ElementsArray includes
                    // it.
                    row.SmallID = cookingItem.SmallID;
                }
                cookingItem.MinTargetTemp = row.MinTargetTemp;
                cookingItem.MaxTargetTemp = row.MaxTargetTemp;
            }
            ElementsArray = rows.Select(r => r.SmallID).ToArray();
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
