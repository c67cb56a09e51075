/*
 * Converts a Category into a serializable storage record, copying its name, image URL and hide
 * flag and turning its item ID list into a byte array through the shared TTDatabase.
 */
using System;

namespace BRADEVAN
{
    // DB READY CATEGORIES
    [Serializable]
    public class DBReadyCategory : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public byte[] Items { get; set; }
        public bool Hide { get; set; }
        public DBReadyCategory(Category cat)
        {
            this.SmallID = cat.SmallID;
            this.Name = cat.Name;
            this.ImageUrl = cat.ImageUrl;
            this.Items = Repository.Instance.TTDatabase.SerializeIDArray(cat.Items);
            this.Hide = cat.Hide;
        }
        public DBReadyCategory() { }
    }
}
