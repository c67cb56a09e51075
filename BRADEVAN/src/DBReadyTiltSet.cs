/*
 * Builds a serializable storage form of a TiltSet. It copies the timing and reminder settings,
 * serializes the item IDs through the shared TTDatabase, and stores the initial temperature bounds
 * in Celsius when the admin settings use Fahrenheit.
 */
using System;

namespace BRADEVAN
{
    // DB READY TILT SETS
    [Serializable]
    public class DBReadyTiltSet : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public float MinInitialTemp { get; set; }
        public float MaxInitialTemp { get; set; }
        public byte Hours { get; set; }
        public byte Mins { get; set; }
        public bool EnableTempReminders { get; set; }
        public Int16 TempReminderMins { get; set; }
        public byte[] Items { get; set; }
        public DBReadyTiltSet(TiltSet tilt)
        {
            this.SmallID = tilt.SmallID;
            this.Name = tilt.Name;
            // The unit is read at conversion time, so the same TiltSet is stored differently if
            // TempUnits changes; for example, a MinInitialTemp of 212 under 'F' is stored as (212
            // − 32) / 1.8 = 100.
            this.MinInitialTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (tilt.MinInitialTemp - 32) / 1.8f : tilt.MinInitialTemp;
            this.MaxInitialTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (tilt.MaxInitialTemp - 32) / 1.8f : tilt.MaxInitialTemp;
            this.Hours = tilt.Hours;
            this.Mins = tilt.Mins;
            this.EnableTempReminders = tilt.EnableTempReminders;
            this.TempReminderMins = tilt.TempReminderMins;
            this.Items = Repository.Instance.TTDatabase.SerializeIDArray(tilt.Items);
        }
        public DBReadyTiltSet() { }
    }
}
