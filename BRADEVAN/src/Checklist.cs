/*
 * Holds a named checklist and the IDs of its items, with change notices for binding. Setting Items
 * looks up each ID in the repository's checklist items, keeps only the ones found and builds
 * ItemsStr from their names. Items and ItemsStr therefore agree as long as Items is set through
 * its setter.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class Checklist : INotifyPropertyChanged, ITrackSmallID, IProgramElement
    {
        private short smallId;
        private string name;
        private short[] items = new short[0];
        private string itemsStr;

        public Checklist(short smallId, string name, short[] itemIds)
        {
            SmallID = smallId;
            Name = name;
            Items = itemIds;
        }

        /// <summary>
        /// Leaves Items an empty array and Name and ItemsStr null.
        /// </summary>
        public Checklist()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Checklist name cannot be blank.")]
        [UniqueChecklist(ErrorMessage = "Checklist name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public short[] Items
        {
            get { return items; }
            set
            {
                // A null array is stored as is, and ItemsStr keeps its previous value.
                items = value;
                // Only IDs of existing checklist items are kept; ItemsStr lists their names in order.
                if (items != null)
                {
                    // Each ID is looked up one by one and duplicates are kept, so IDs {3, 9, 3}
                    // with no item 9 give Items {3, 3} and an ItemsStr that names item 3 twice.
                    var found = items.Select(id => Repository.Instance.ChecklistItems.FirstOrDefault(it => it.SmallID == id)).Where(it => it != null).ToList();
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

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
