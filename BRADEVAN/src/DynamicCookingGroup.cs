/*
 * Pairs a program id with an array of cooking item ids and keeps a comma-separated string of the
 * matching food item names. Assigning Items resolves each id in two steps, first through
 * Repository.Instance.CookingItems and then through Repository.Instance.Items by ItemID. Ids that
 * fail either step are dropped. A cooking item whose food item is missing is also removed from the
 * repository. Replicate copies the program id and a clone of the array through the same setter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRADEVAN
{
    public class DynamicCookingGroup : INotifyPropertyChanged, IReplicableItem
    {
        private string itemsStr;
        public short ProgramID { get; set; }
        public short[] Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged("Items");
                // A null array is stored as given, and ItemsStr keeps its previous value.
                if (items != null)
                {
                    bool isDirty = false;
                    List<string> itemNames = new List<string>(255);
                    for (int i = 0; i < items.Length; i++)
                    {
                        short id = items[i];
                        var cItem = Repository.Instance.CookingItems.FirstOrDefault(it => it.SmallID == id);
                        if (cItem != null)
                        {
                            // The name shown comes from the food item that the cooking item points
                            // to through ItemID, not from the cooking item itself.
                            var itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == cItem.ItemID);
                            if (itm != null)
                                itemNames.Add(itm.Name);
                            else
                            {
                                // This setter also changes shared repository state: the cooking
                                // item is deleted from Repository.Instance.CookingItems, not just
                                // left out of this object.
                                Repository.Instance.CookingItems.Remove(cItem);
                                items[i] = -1;  //cannot coalesce null Food Item
                                isDirty = true;
                            }
                        }
                        else
                        {
                            // Unmatched ids are overwritten in the array that was assigned, so the
                            // caller's array is changed as well.
                            items[i] = -1;
                            isDirty = true;
                        }
                    }
                    // Only ids that passed both lookups contribute a name, in array order.
                    ItemsStr = string.Join(", ", itemNames.ToArray());
                    // The field is replaced directly, so no second Items event is raised for the
                    // filtered array.
                    if (isDirty)    //refilter the array for complete update
                        items = items.Where(eid => eid > 0).ToArray();
                }
            }
        }
        private short[] items = new short[0];


        public string ItemsStr
        {
            get
            {
                return itemsStr;
            }

            set
            {
                itemsStr = value;
                OnPropertyChanged("ItemsStr");
            }
        }

        public DynamicCookingGroup(short programId, short[] itemIds)
        {
            ProgramID = programId;
            Items = itemIds;
        }

        public DynamicCookingGroup() { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Replicate()
        {
            DynamicCookingGroup gItem = new DynamicCookingGroup();
            gItem.ProgramID = this.ProgramID;
            // The clone protects this instance's array from the -1 writes. Because the copy goes
            // through the Items setter, replicating can still remove cooking items from the
            // repository.
            gItem.Items = this.Items == null ? null : (short[])this.Items.Clone();
            return gItem;
        }
    }
}
