/*
 * Holds one piece of equipment as a bindable model: ID, name, temperature zone, item IDs and
 * reminder alarm IDs, with a PropertyChanged event raised on every property assignment. Setting
 * Items checks the IDs against the repository's food items and rebuilds the ItemsStr display text,
 * so Repository.Instance must be loaded before items are assigned.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    /// <summary>
    /// Name is checked by the data-annotation attributes on it. The constructor goes through each
    /// setter, so a new instance has already raised one change event per property, normally before
    /// anyone has subscribed.
    /// </summary>
    public class Equipment : INotifyPropertyChanged, ITrackSmallID, IProgramElement
    {
        private short smallId;
        private string name;
        private short tempZoneId;
        private short[] items = new short[0];
        private string itemsStr;
        private short[] reminderAlarms = new short[0];

        public Equipment(short smallId, string name, short tempZoneId, short[] itemIds, short[] reminderAlarms)
        {
            SmallID = smallId;
            Name = name;
            TempZoneID = tempZoneId;
            Items = itemIds;
            ReminderAlarms = reminderAlarms;
        }

        public Equipment()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Equipment name cannot be blank.")]
        [UniqueEquipment(ErrorMessage = "Equipment name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public short TempZoneID { get => tempZoneId; set => Set(ref tempZoneId, value); }

        public short[] Items
        {
            get { return items; }
            set
            {
                items = value;
                // Only IDs of existing food items are kept; ItemsStr lists their names in order.
                if (items != null)
                {
                    // For IDs [5, 9, 7] where only 5 and 7 exist, named Soup and Rice, items
                    // becomes [5, 7] and ItemsStr becomes "Soup, Rice". Duplicate IDs stay
                    // duplicated. A null value skips this block, leaving items null and ItemsStr
                    // unchanged.
                    var found = items.Select(id => Repository.Instance.Items.FirstOrDefault(it => it.SmallID == id)).Where(it => it != null).ToList();
                    items = found.Select(it => it.SmallID).ToArray();
                    ItemsStr = string.Join(", ", found.Select(it => it.Name));
                }
                // Raised by hand because this setter does not go through Set.
                OnPropertyChanged("Items");
            }
        }

        public string ItemsStr { get => itemsStr; set => Set(ref itemsStr, value); }

        public short[] ReminderAlarms { get => reminderAlarms; set => Set(ref reminderAlarms, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// There is no equality check, so the event fires on every call; the property name comes
        /// from the caller through CallerMemberName.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
