/*
 * Holds a cooling group's settings and makes them bindable: a food temperature class, three
 * temperatures, a stage-1 time and a total time as hour and minute bytes, and the IDs of its
 * items. Every property setter raises a change notice. The full constructor casts the food class
 * from a byte and converts the stored Celsius temperatures to Fahrenheit when the admin units are
 * 'F'.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class CoolingGroup : INotifyPropertyChanged, ITrackSmallID, IProgramElement
    {
        private short smallId;
        private string name;
        private FoodTemp foodTemp;
        private float minStartTemp;
        private float stage1Temp;
        private float finalTemp;
        private byte stage1Hours;
        private byte stage1Mins;
        private byte totalHours;
        private byte totalMins;
        private short[] items = new short[0];

        public CoolingGroup(short smallId, string name, byte foodTemp, float minStartTemp, float stage1Temp, float finalTemp, byte stage1Hours, byte stage1Mins, byte totalHours, byte totalMins, short[] itemIds)
        {
            // The units are read once per construction; with 'F', a stored 5 becomes 5 × 1.8 + 32
            // = 41, and 21 becomes 69.8.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            SmallID = smallId;
            Name = name;
            // The byte is cast without a range check, so a value outside FoodTemp is kept as is.
            FoodTemp = (FoodTemp)foodTemp;
            // Stored in Celsius; shown in the user's units.
            MinStartTemp = fahrenheit ? minStartTemp * 1.8f + 32f : minStartTemp;
            Stage1Temp = fahrenheit ? stage1Temp * 1.8f + 32f : stage1Temp;
            FinalTemp = fahrenheit ? finalTemp * 1.8f + 32f : finalTemp;
            // Hours and minutes are kept as separate bytes of 0 to 255 each, and nothing here
            // combines them.
            Stage1Hours = stage1Hours;
            Stage1Mins = stage1Mins;
            TotalHours = totalHours;
            TotalMins = totalMins;
            // Items is stored as passed, with no lookup against the repository, so a null array
            // stays null.
            Items = itemIds;
        }

        /// <summary>
        /// Leaves every value at its default, with Items an empty array.
        /// </summary>
        public CoolingGroup()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Cooling Group name cannot be blank.")]
        [UniqueCoolingGroup(ErrorMessage = "Cooling Group name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public FoodTemp FoodTemp { get => foodTemp; set => Set(ref foodTemp, value); }

        public float MinStartTemp { get => minStartTemp; set => Set(ref minStartTemp, value); }

        public float Stage1Temp { get => stage1Temp; set => Set(ref stage1Temp, value); }

        public float FinalTemp { get => finalTemp; set => Set(ref finalTemp, value); }

        public byte Stage1Hours { get => stage1Hours; set => Set(ref stage1Hours, value); }

        public byte Stage1Mins { get => stage1Mins; set => Set(ref stage1Mins, value); }

        public byte TotalHours { get => totalHours; set => Set(ref totalHours, value); }

        public byte TotalMins { get => totalMins; set => Set(ref totalMins, value); }

        public short[] Items { get => items; set => Set(ref items, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies on every set, even when the value is unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
