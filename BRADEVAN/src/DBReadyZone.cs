/*
 * Flattens a Zone into a serializable record whose three levels each carry a temperature range,
 * plus below-minimum and above-maximum option ID lists packed into bytes through the repository's
 * TTDatabase. Temperatures are normalized using the admin TempUnits setting as it stands at
 * construction time.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class DBReadyZone : ITrackSmallID
    {
        public short SmallID { get; set; }
        public string Name { get; set; }
        public bool FMDEnabled { get; set; }
        /// <summary>
        /// The level temperature bounds are Celsius when TempUnits was 'F' at construction;
        /// otherwise they hold the source values unchanged.
        /// </summary>
        public float Level0TempMin { get; set; }
        public float Level0TempMax { get; set; }
        public byte[] Level0BelowMinOptions { get; set; }
        public byte[] Level0AboveMaxOptions { get; set; }
        public float Level1TempMin { get; set; }
        public float Level1TempMax { get; set; }
        public byte[] Level1BelowMinOptions { get; set; }
        public byte[] Level1AboveMaxOptions { get; set; }
        public float Level2TempMin { get; set; }
        public float Level2TempMax { get; set; }
        public byte[] Level2BelowMinOptions { get; set; }
        public byte[] Level2AboveMaxOptions { get; set; }

        public DBReadyZone(Zone item)
        {
            SmallID = item.SmallID;
            Name = item.Name;
            FMDEnabled = item.FMDEnabled;
            Level0BelowMinOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level0BelowMinOptions);
            Level0AboveMaxOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level0AboveMaxOptions);
            Level1BelowMinOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level1BelowMinOptions);
            Level1AboveMaxOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level1AboveMaxOptions);
            Level2BelowMinOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level2BelowMinOptions);
            Level2AboveMaxOptions = Repository.Instance.TTDatabase.SerializeIDArray(item.Level2AboveMaxOptions);
            
            // The comparison is case-sensitive, so only an uppercase 'F' triggers conversion, and
            // any other unit character leaves the values as entered. The setting is read now and
            // not stored with the zone, so changing it later does not alter records already built.
            if (Repository.Instance.AdminSettings.TempUnits == 'F')
            {
                // Fahrenheit to Celsius: 41°F gives (41 - 32) / 1.8 = 5, and 32°F gives 0; the
                // results are float, so 40°F becomes about 4.44.
                Level0TempMin = (item.Level0TempMin - 32) / 1.8f;
                Level0TempMax = (item.Level0TempMax - 32) / 1.8f;

                Level1TempMin = (item.Level1TempMin - 32) / 1.8f;
                Level1TempMax = (item.Level1TempMax - 32) / 1.8f;

                Level2TempMin = (item.Level2TempMin - 32) / 1.8f;
                Level2TempMax = (item.Level2TempMax - 32) / 1.8f;
            }
            else
            {
                Level0TempMin = item.Level0TempMin;
                Level0TempMax = item.Level0TempMax;

                Level1TempMin = item.Level1TempMin;
                Level1TempMax = item.Level1TempMax;

                Level2TempMin = item.Level2TempMin;
                Level2TempMax = item.Level2TempMax;
            }
        }

        public DBReadyZone()
        {
            //constructor for deserialization
        }
    }
}
