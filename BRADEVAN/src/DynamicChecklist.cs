/*
 * Pairs a program id with an array of checklist item ids and keeps a comma-separated string of
 * their names for display. Assigning Items looks up each id in Repository.Instance.ChecklistItems,
 * builds ItemsStr from the names found and removes ids that match nothing. Replicate copies the
 * program id and a clone of the array, and that copy again passes through the Items setter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRADEVAN
{
    public class DynamicChecklist : INotifyPropertyChanged, IReplicableItem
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
                // A null array is stored as given, and ItemsStr keeps whatever value it had
                // before.
                if (items != null)
                {
                    bool isDirty = false;
                    List<string> itemNames = new List<string>(255);
                    for (int i = 0; i < items.Length; i++)
                    {
                        var id = items[i];
                        var cItem = Repository.Instance.ChecklistItems.FirstOrDefault(it => it.SmallID == id);
                        if (cItem != null)
                            itemNames.Add(cItem.Name);
                        else
                        {
                            // Unmatched ids are overwritten with -1 in the very array that was
                            // assigned, so the caller's array changes too before the filter below.
                            items[i] = -1;
                            isDirty = true;
                        }
                    }
                    // Names are joined in array order. For example, ids 3 and 7 that match "Clean"
                    // and "Stock" give "Clean, Stock".
                    ItemsStr = string.Join(", ", itemNames.ToArray());
                    // The filtered array is written to the field, not through the setter, so the
                    // Items event raised earlier is not repeated.
                    if (isDirty)    //refilter the array for complete update
                        items = items.Where(eid => eid > 0).ToArray();
                }
            }
        }
        /// <summary>
        /// Starts empty so Items is never null on a parameterless instance. ItemsStr stays null
        /// until Items is assigned.
        /// </summary>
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

        public DynamicChecklist(short programId, short[] itemIds)
        {
            ProgramID = programId;
            Items = itemIds;
        }

        public DynamicChecklist() { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Replicate()
        {
            DynamicChecklist dcItem = new DynamicChecklist();
            dcItem.ProgramID = this.ProgramID;
            // Cloning keeps this instance's array intact, because the Items setter writes -1 into
            // whatever array it receives.
            dcItem.Items = this.Items == null ? null : (short[])this.Items.Clone();
            return dcItem;
        }
    }
}
