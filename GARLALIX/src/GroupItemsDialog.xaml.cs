/*
 * Dialog with two lists that moves food items between the rest of the repository and a group's
 * contents. It starts from the group's stored IDs, lets Add and Remove shift the selected entries
 * across, and on Save turns the contents back into IDs; Cancel leaves ItemsArray as it was loaded.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Picks the food items of an equipment or tilt set; ItemsArray holds the chosen item IDs in
    /// the order shown.
    /// </summary>
    public partial class GroupItemsDialog : DialogWindowBase
    {
        private readonly ObservableCollection<FoodItem> availableItems;
        private readonly ObservableCollection<FoodItem> selectedItems;

        public GroupItemsDialog(Equipment equipment) : this(equipment.Name, equipment.Items)
        {
        }

        public GroupItemsDialog(TiltSet tiltSet) : this(tiltSet.Name, tiltSet.Items)
        {
        }

        private GroupItemsDialog(string groupName, short[] itemIds)
        {
            InitializeComponent();
            // A group with no ID array starts empty, and Cancel then hands back an empty array.
            ItemsArray = itemIds ?? new short[0];
            // Keeps the stored order and drops IDs with no matching repository item, so Save
            // leaves them out.
            selectedItems = new ObservableCollection<FoodItem>(ItemsArray.Select(id => Repository.Instance.Items.FirstOrDefault(it => it.SmallID == id)).Where(it => it != null));
            // Every repository item not already in the group is offered.
            availableItems = new ObservableCollection<FoodItem>(Repository.Instance.Items.Where(it => !selectedItems.Contains(it)));
            SourceList.ItemsSource = availableItems;
            DestinationList.ItemsSource = selectedItems;
            lblSelectedItems.Text = "Contents of " + groupName;
        }

        public short[] ItemsArray { get; private set; }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            MoveSelected(SourceList, availableItems, selectedItems);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            MoveSelected(DestinationList, selectedItems, availableItems);
        }

        private static void MoveSelected(ListBox list, ObservableCollection<FoodItem> from, ObservableCollection<FoodItem> to)
        {
            // Copies the selection first, since removing items from the source list changes its
            // SelectedItems during the loop.
            foreach (FoodItem item in list.SelectedItems.Cast<FoodItem>().ToList())
            {
                from.Remove(item);
                to.Add(item);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ItemsArray = selectedItems.Select(it => it.SmallID).ToArray();
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
