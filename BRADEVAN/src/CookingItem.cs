namespace BRADEVAN
{
    public class CookingItem : ITrackSmallID
    {
        public short SmallID { get; set; }
        public short ItemID { get; set; }
        public float MinTargetTemp { get; set; }
        public float MaxTargetTemp { get; set; }

        public CookingItem(short smallId, short itemId, float minTargetTemp, float maxTargetTemp)
        {
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            SmallID = smallId;
            ItemID = itemId;
            // Stored in Celsius; shown in the user's units.
            MinTargetTemp = fahrenheit ? minTargetTemp * 1.8f + 32f : minTargetTemp;
            MaxTargetTemp = fahrenheit ? maxTargetTemp * 1.8f + 32f : maxTargetTemp;
        }

        public CookingItem()
        {
            // Callers read the new ID right away, before the item is added to the repository.
            SmallID = Repository.Instance.CookingItemIDMonitor.GetNextID();
        }
    }
}
