/*
 * Flattens an Equipment object into a serializable record: it copies the ID, name and temperature
 * zone, and turns the reminder-alarm and item ID collections into byte arrays through the
 * repository's TTDatabase.
 */
using System;


namespace BRADEVAN
{
    [Serializable]
    public class DBReadyEquipment : ITrackSmallID
    {
        public short SmallID { get; set; }
        public string Name { get; set; }
        public short TempZoneID { get; set; }
        public byte[] ReminderAlarms { get; set; }
        public byte[] Items { get; set; }

        public DBReadyEquipment(Equipment equip)
        {
            SmallID = equip.SmallID;
            Name = equip.Name;
            TempZoneID = equip.TempZoneID;
            ReminderAlarms = Repository.Instance.TTDatabase.SerializeIDArray(equip.ReminderAlarms);
            Items = Repository.Instance.TTDatabase.SerializeIDArray(equip.Items);
        }

        /// <summary>
        /// Leaves every property at its default so that a deserializer can fill them in afterward.
        /// </summary>
        public DBReadyEquipment()
        {
            //constructor for deserialization
        }
    }
}
