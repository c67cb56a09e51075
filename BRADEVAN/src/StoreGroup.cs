using System;

namespace BRADEVAN
{
    /// <summary>A store group managed in HQ mode (row of StoreGroups, also read from the HQ service).</summary>
    [Serializable]
    public class StoreGroup
    {
        public int StoreGroupID { get; set; }
        public int AccountID { get; set; }
        public string Title { get; set; }
        public string SettingsFile { get; set; }
        public short StoreCount { get; set; }
        public DateTime LastUpdated { get; set; }

        public StoreGroup(int storeGroupId, int accountId, string title, string settingsFile, short storeCount, DateTime lastUpdated)
        {
            StoreGroupID = storeGroupId;
            AccountID = accountId;
            Title = title;
            SettingsFile = settingsFile;
            StoreCount = storeCount;
            LastUpdated = lastUpdated;
        }

        /// <summary>Used by the JSON deserializer.</summary>
        public StoreGroup()
        {
        }
    }
}
