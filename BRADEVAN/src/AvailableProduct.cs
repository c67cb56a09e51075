/*
 * Tracks a product's checked state and reports each change: setting IsChecked stores the value
 * and, when Owner is set, passes SmallID and the new state to Owner.OnCheckedStateChanged.
 */
namespace BRADEVAN
{
    public class AvailableProduct
    {
        public INotifySortCheckedStateChanged Owner;
        private bool isChecked = false;

        public short SmallID { get; set; }
        public string Name { get; set; }
        public string FullImagePath { get; set; }
        public string TileHeader { get; set; }
        public string LabelTypeStr { get; set; }
        public string LifeStr { get; set; }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // The owner is called on every set, even when the value does not change.
                isChecked = value;
                if (Owner != null)
                {
                    Owner.OnCheckedStateChanged(SmallID, value);
                }
            }
        }
    }
}
