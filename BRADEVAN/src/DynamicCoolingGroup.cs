/*
 * Holds a program's copy of cooling group settings in plain properties with no change notices,
 * keyed by ProgramID instead of an ID of its own. The full constructor casts the food temperature
 * byte to FoodTemp and converts the Celsius temperatures to Fahrenheit when the admin units are
 * 'F'.
 */
namespace BRADEVAN
{
    public class DynamicCoolingGroup
    {
        public short ProgramID { get; set; }
        public FoodTemp FoodTemp { get; set; }
        public float MinStartTemp { get; set; }
        public float Stage1Temp { get; set; }
        public float FinalTemp { get; set; }
        public byte Stage1Hours { get; set; }
        public byte Stage1Mins { get; set; }
        public byte TotalHours { get; set; }
        public byte TotalMins { get; set; }
        /// <summary>
        /// Starts out empty, but the full constructor stores the passed array as is, null included.
        /// </summary>
        public short[] Items { get; set; } = new short[0];

        public DynamicCoolingGroup(short programId, byte foodTemp, float minStartTemp, float stage1Temp, float finalTemp, byte stage1Hours, byte stage1Mins, byte totalHours, byte totalMins, short[] itemIds)
        {
            // With 'F', a stored stage-1 temperature of 21 becomes 21 × 1.8 + 32 = 69.8.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            ProgramID = programId;
            FoodTemp = (FoodTemp)foodTemp;
            // Stored in Celsius; shown in the user's units.
            MinStartTemp = fahrenheit ? minStartTemp * 1.8f + 32f : minStartTemp;
            Stage1Temp = fahrenheit ? stage1Temp * 1.8f + 32f : stage1Temp;
            FinalTemp = fahrenheit ? finalTemp * 1.8f + 32f : finalTemp;
            Stage1Hours = stage1Hours;
            Stage1Mins = stage1Mins;
            TotalHours = totalHours;
            TotalMins = totalMins;
            Items = itemIds;
        }

        public DynamicCoolingGroup() { }
    }
}
