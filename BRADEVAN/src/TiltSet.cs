/*
 * Represents a tilt set: a named group of food items with an initial temperature range, hour and
 * minute values, and optional temperature reminders. Every property setter goes through Set, which
 * stores the value and raises PropertyChanged with the calling property's name so listeners are
 * notified. The Items setter also resolves IDs against Repository.Instance.Items, dropping unknown
 * ones and rebuilding the ItemsStr list of names.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class TiltSet : INotifyPropertyChanged, ITrackSmallID, IProgramElement
    {
        private short smallId;
        private string name;
        private float minInitialTemp;
        private float maxInitialTemp;
        private byte hours;
        private byte mins;
        private bool enableTempReminders;
        private short tempReminderMins;
        private short[] items = new short[0];
        private string itemsStr;

        public TiltSet(short smallId, string name, float minInitialTemp, float maxInitialTemp, byte hours, byte mins, bool enableTempReminders, short tempReminderMins, short[] itemIds)
        {
            // Requires Repository.Instance and its AdminSettings to exist; only an exact 'F'
            // selects Fahrenheit, and anything else keeps the values as passed.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            SmallID = smallId;
            Name = name;
            // Stored in Celsius; shown in the user's units.
            MinInitialTemp = fahrenheit ? minInitialTemp * 1.8f + 32f : minInitialTemp;
            // Conversion happens only here; later assignments to either property are stored
            // unconverted. Example: 5 becomes 5 × 1.8 + 32 = 41.
            MaxInitialTemp = fahrenheit ? maxInitialTemp * 1.8f + 32f : maxInitialTemp;
            Hours = hours;
            Mins = mins;
            EnableTempReminders = enableTempReminders;
            TempReminderMins = tempReminderMins;
            Items = itemIds;
        }

        /// <summary>
        /// Leaves Items as an empty array and ItemsStr null.
        /// </summary>
        public TiltSet()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Tilt Set name cannot be blank.")]
        [UniqueTilt(ErrorMessage = "Tilt Set name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public float MinInitialTemp { get => minInitialTemp; set => Set(ref minInitialTemp, value); }

        public float MaxInitialTemp { get => maxInitialTemp; set => Set(ref maxInitialTemp, value); }

        public byte Hours { get => hours; set => Set(ref hours, value); }

        public byte Mins { get => mins; set => Set(ref mins, value); }

        public bool EnableTempReminders { get => enableTempReminders; set => Set(ref enableTempReminders, value); }

        public short TempReminderMins { get => tempReminderMins; set => Set(ref tempReminderMins, value); }

        public short[] Items
        {
            get { return items; }
            set
            {
                items = value;
                // Only IDs of existing food items are kept; ItemsStr lists their names in order.
                if (items != null)
                {
                    // Example: IDs {3, 7, 3}, where 7 has no item, give items {3, 3} and an
                    // ItemsStr with the first name twice, so duplicates are kept. A null value is
                    // stored as null and leaves ItemsStr unchanged.
                    var found = items.Select(id => Repository.Instance.Items.FirstOrDefault(it => it.SmallID == id)).Where(it => it != null).ToList();
                    items = found.Select(it => it.SmallID).ToArray();
                    ItemsStr = string.Join(", ", found.Select(it => it.Name));
                }
                OnPropertyChanged("Items");
            }
        }

        public string ItemsStr { get => itemsStr; set => Set(ref itemsStr, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event even when the value is unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
