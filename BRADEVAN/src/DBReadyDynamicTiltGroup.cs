/*
 * Makes a storable form of a dynamic tilt group. When the admin units are 'F', the temperatures
 * are converted back to Celsius, and the item IDs are packed into bytes by the database's
 * SerializeIDArray.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class DBReadyDynamicTiltGroup
    {
        public short ProgramID { get; set; }
        public float MinInitialTemp { get; set; }
        public float MaxInitialTemp { get; set; }
        public byte Hours { get; set; }
        public byte Mins { get; set; }
        public bool EnableTempReminders { get; set; }
        public short TempReminderMins { get; set; }
        public byte[] Items { get; set; }

        public DBReadyDynamicTiltGroup(DynamicTiltGroup grp)
        {
            this.ProgramID = grp.ProgramID;
            // This reverses the Fahrenheit conversion done at load: 41 gives (41 − 32) / 1.8 = 5,
            // though float rounding can make a round trip differ slightly.
            this.MinInitialTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.MinInitialTemp - 32f) / 1.8f : grp.MinInitialTemp;
            this.MaxInitialTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.MaxInitialTemp - 32f) / 1.8f : grp.MaxInitialTemp;
            this.Hours = grp.Hours;
            this.Mins = grp.Mins;
            this.EnableTempReminders = grp.EnableTempReminders;
            this.TempReminderMins = grp.TempReminderMins;
            this.Items = Repository.Instance.TTDatabase.SerializeIDArray(grp.Items);
        }

        public DBReadyDynamicTiltGroup() { }
    }
}
