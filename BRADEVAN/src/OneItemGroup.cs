/*
 * Links one food item to a program and a temperature zone by short IDs. Its Name is not stored but
 * looked up from the repository's item list on each read.
 */
using System;
using System.Linq;

namespace BRADEVAN
{
    [Serializable]
    public class OneItemGroup
    {
        public short SmallID { get; set; }
        public short ProgramID { get; set; }
        public short ItemID { get; set; }
        public short TempZoneID { get; set; }

        // The group holds one food item and is named after it.
        public string Name
        {
            // Matches ItemID to an item's SmallID; the first match wins, and the result is null
            // when no item matches.
            get { return Repository.Instance.Items.FirstOrDefault(itm => itm.SmallID == ItemID)?.Name; }
        }

        public OneItemGroup(short smallId, short programId, short itemId, short tempZoneId)
        {
            SmallID = smallId;
            ProgramID = programId;
            ItemID = itemId;
            TempZoneID = tempZoneId;
        }
    }
}
