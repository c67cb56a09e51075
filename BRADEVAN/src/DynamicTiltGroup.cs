/*
 * Holds a program's tilt group in plain properties: a start temperature range, a duration,
 * optional reminder minutes and item IDs. The full constructor converts Celsius to Fahrenheit
 * under 'F' units, and DBReadyDynamicTiltGroup converts them back when storing.
 */
namespace BRADEVAN
{
    public class DynamicTiltGroup
    {
        public short ProgramID { get; set; }
        public float MinInitialTemp { get; set; }
        public float MaxInitialTemp { get; set; }
        public byte Hours { get; set; }
        public byte Mins { get; set; }
        public bool EnableTempReminders { get; set; }
        public short TempReminderMins { get; set; }
        public short[] Items { get; set; } = new short[0];

        public DynamicTiltGroup(short programId, float minInitialTemp, float maxInitialTemp, byte hours, byte mins, bool enableTempReminders, short tempReminderMins, short[] itemIds)
        {
            // With 'F' units, a stored range of 0 to 5 reads as 32 to 41.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            ProgramID = programId;
            // Stored in Celsius; shown in the user's units.
            MinInitialTemp = fahrenheit ? minInitialTemp * 1.8f + 32f : minInitialTemp;
            MaxInitialTemp = fahrenheit ? maxInitialTemp * 1.8f + 32f : maxInitialTemp;
            Hours = hours;
            Mins = mins;
            EnableTempReminders = enableTempReminders;
            TempReminderMins = tempReminderMins;
            Items = itemIds;
        }

        public DynamicTiltGroup() { }
    }
}
