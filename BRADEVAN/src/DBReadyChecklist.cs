/*
 * Turns a Checklist into a serializable storage record holding its ID, name and item IDs, the item
 * IDs reduced to a byte array by the shared TTDatabase.
 */
using System;

namespace BRADEVAN
{
    // DB READY CHECKLIST
    [Serializable]
    public class DBReadyChecklist : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public byte[] Items { get; set; }

        public DBReadyChecklist(Checklist chklst)
        {
            this.SmallID = chklst.SmallID;
            this.Name = chklst.Name;
            this.Items = Repository.Instance.TTDatabase.SerializeIDArray(chklst.Items);
        }
        public DBReadyChecklist() { }
    }
}
