/*
 * Holds a named group of cooking item IDs for binding in a Telerik grid and keeps that list in
 * step with the shared Repository. Assigning Items looks up each ID in
 * Repository.Instance.CookingItems and then the food item that cooking item points to. It collects
 * the food names into ItemsStr and drops IDs that lead nowhere. Replicate clones the referenced
 * cooking items into the repository before assigning their IDs, so the same lookup then runs on
 * the copies.
 */
namespace BRADEVAN
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;

    public class CookingGroup : INotifyPropertyChanged, ITrackSmallID, IReplicableItem, IProgramElement
    {
        #region Constructors

        /// <summary>
        /// Items is set through its property, so construction already runs the repository lookup
        /// and may drop IDs from the group.
        /// </summary>
        public CookingGroup(short smallId, string name, short[] cookingItemIds)
        {
            this.SmallID = smallId;
            this.Name = name;
            this.Items = cookingItemIds;
        }

        /// <summary>Used by Telerik during table creation</summary>
        public CookingGroup()
        {
        }
        #endregion

        #region Properties
        public short SmallID { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Cooking Group name cannot be blank.")]
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;
                this.OnPropertyChanged("Name");
            }
        }

        private string name;
        private short[] items = new short[]{};

        public short[] Items
        {
            get { return items; }
            // The incoming array is kept by reference, and invalid entries are overwritten with -1
            // in that same array before a filtered copy replaces it, so the caller's array can end
            // up holding -1 values.
            set
            {
                items = value;
                this.OnPropertyChanged("Items");

                // Preset ItemsStr when grid is loaded.
                if (items != null)
                {
                    // Remove CookingItems that point to non-existent FoodItems.
                    bool itemsChanged = false;
                    var itemNames = new List<string>(255);
                    // Example: items {3, 7, 9} where 7 has no CookingItem becomes {3, -1, 9} here,
                    // ItemsStr lists the food names found for 3 and 9, and the filter below leaves
                    // {3, 9}.
                    for (int i = 0; i < items.Length; i++)
                    {
                        short id = items[i];
                        var cookingItem = Repository.Instance.CookingItems.FirstOrDefault(it => it.SmallID == id);
                        if (cookingItem != null)
                        {
                            var foodItem = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == cookingItem.ItemID);
                            if (foodItem != null)
                            {
                                itemNames.Add(foodItem.Name);
                            }
                            else
                            {
                                // A cooking item whose food item no longer exists is removed from
                                // the shared repository as well, not only from this group.
                                Repository.Instance.CookingItems.Remove(cookingItem);
                                items[i] = -1;
                                itemsChanged = true;
                            }
                        }
                        else
                        {
                            items[i] = -1;
                            itemsChanged = true;
                        }
                    }
                    
                    // ItemsStr is rebuilt on every non-null assignment and is an empty string when
                    // no ID resolves to a food item.
                    this.ItemsStr = string.Join(", ", itemNames.ToArray());

                    // The filter keeps only IDs above zero, so an ID of 0 is dropped too, but only
                    // when some other entry was marked invalid in this pass.
                    if (itemsChanged)
                    {
                        // Eliminate all negative IDs from items array.
                        items = items.Where(eid => eid > 0).ToArray();
                    }
                }
            }
        }

        private string itemsStr;
        public string ItemsStr 
        {
            get { return itemsStr; }
            set
            {
                itemsStr = value;
                this.OnPropertyChanged("ItemsStr");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region INotifyPropertyChanged helpers

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Create duplicate of this item without defining a unique ID.
        /// </summary>
        /// <returns>An object that is a replica of the one it was called from.</returns>
        public object Replicate()
        {
            var copy = new CookingGroup();
            // The copy keeps the default SmallID of 0 and gets a suffixed name; its cooking items
            // are new CookingItem objects carrying the same ItemID and target temperatures, not
            // shared references.
            copy.Name = Name + "(2)";

            // Make a copy of Cooking Items referenced by array of small IDs.
            var cookingItems = new List<CookingItem>(50);
            for (int i = 0; i < Items.Length; i++)
            {
                // IDs with no matching cooking item are skipped, so the copy can hold fewer
                // entries than the original.
                var item = Repository.Instance.CookingItems.FirstOrDefault(itm => itm.SmallID == Items[i]);
                if (item != null)
                {
                    var cookingItem = new CookingItem();
                    cookingItem.ItemID = item.ItemID;
                    cookingItem.MinTargetTemp = item.MinTargetTemp;
                    cookingItem.MaxTargetTemp = item.MaxTargetTemp;
                    cookingItems.Add(cookingItem);
                }
            }

            // Asign the new items to the repository.
            Repository.Instance.CookingItems.AddRange(cookingItems);

            // Make the copied small IDs the new Items array.
            copy.Items = cookingItems.Select(cItem => cItem.SmallID).ToArray();

            // Assigning copy.Items above ran the validating setter, which looks up each new
            // SmallID in the repository, which is why the new cooking items were added to the
            // repository first.
            return copy;
        }
    }
}
