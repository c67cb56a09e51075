/*
 * Holds one zone's name, flags and three levels of minimum and maximum temperature limits, each
 * level with a below-minimum and an above-maximum list of short option ids. The full constructor
 * converts the Celsius limits it receives to Fahrenheit when the admin settings use 'F', so the
 * properties hold values in the user's units. Every property setter goes through Set, which stores
 * the value and raises PropertyChanged with the property's name, even when the value did not
 * change.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class Zone : INotifyPropertyChanged, ITrackSmallID
    {
        private short smallId;
        private string name;
        private bool fmdEnabled;
        private float level0TempMin;
        private float level0TempMax;
        /// <summary>
        /// The option arrays start empty rather than null, so a zone made with the parameterless
        /// constructor has empty lists. The full constructor replaces them with whatever arrays it
        /// is given.
        /// </summary>
        private short[] level0BelowMinOptions = new short[0];
        private short[] level0AboveMaxOptions = new short[0];
        private float level1TempMin;
        private float level1TempMax;
        private short[] level1BelowMinOptions = new short[0];
        private short[] level1AboveMaxOptions = new short[0];
        private float level2TempMin;
        private float level2TempMax;
        private short[] level2BelowMinOptions = new short[0];
        private short[] level2AboveMaxOptions = new short[0];
        private bool isAirZone;
        private bool allowUndoOpt;

        public Zone(short smallId, string name, bool fmdEnabled,
            float level0TempMin, float level0TempMax, short[] level0BelowMinOptions, short[] level0AboveMaxOptions,
            float level1TempMin, float level1TempMax, short[] level1BelowMinOptions, short[] level1AboveMaxOptions,
            float level2TempMin, float level2TempMax, short[] level2BelowMinOptions, short[] level2AboveMaxOptions, bool isAirZone)
        {
            // The unit is read once, at construction. Changing TempUnits later does not convert
            // the limits of zones already built.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            SmallID = smallId;
            Name = name;
            FMDEnabled = fmdEnabled;
            // Limits are stored in Celsius; shown in the user's units.
            Level0TempMin = fahrenheit ? level0TempMin * 1.8f + 32f : level0TempMin;
            // For example, 5 °C becomes 5 × 1.8 + 32 = 41 °F, and -18 °C becomes -0.4 °F, give or
            // take float rounding.
            Level0TempMax = fahrenheit ? level0TempMax * 1.8f + 32f : level0TempMax;
            // The arrays are assigned by reference, so changing an element of the caller's array
            // later also changes this zone's options.
            Level0BelowMinOptions = level0BelowMinOptions;
            Level0AboveMaxOptions = level0AboveMaxOptions;
            Level1TempMin = fahrenheit ? level1TempMin * 1.8f + 32f : level1TempMin;
            Level1TempMax = fahrenheit ? level1TempMax * 1.8f + 32f : level1TempMax;
            Level1BelowMinOptions = level1BelowMinOptions;
            Level1AboveMaxOptions = level1AboveMaxOptions;
            Level2TempMin = fahrenheit ? level2TempMin * 1.8f + 32f : level2TempMin;
            Level2TempMax = fahrenheit ? level2TempMax * 1.8f + 32f : level2TempMax;
            Level2BelowMinOptions = level2BelowMinOptions;
            Level2AboveMaxOptions = level2AboveMaxOptions;
            // AllowUndoOpt is not among the parameters and stays false after this constructor.
            IsAirZone = isAirZone;
        }

        public Zone()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        /// <summary>
        /// With AllowEmptyStrings false, the Required check rejects null, empty and whitespace-only
        /// names. Neither attribute runs on assignment; they only apply when a validator checks the
        /// object.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Zone name cannot be blank.")]
        [UniqueZone(ErrorMessage = "Zone name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public bool FMDEnabled { get => fmdEnabled; set => Set(ref fmdEnabled, value); }

        public float Level0TempMin { get => level0TempMin; set => Set(ref level0TempMin, value); }

        public float Level0TempMax { get => level0TempMax; set => Set(ref level0TempMax, value); }

        public short[] Level0BelowMinOptions { get => level0BelowMinOptions; set => Set(ref level0BelowMinOptions, value); }

        public short[] Level0AboveMaxOptions { get => level0AboveMaxOptions; set => Set(ref level0AboveMaxOptions, value); }

        public float Level1TempMin { get => level1TempMin; set => Set(ref level1TempMin, value); }

        public float Level1TempMax { get => level1TempMax; set => Set(ref level1TempMax, value); }

        public short[] Level1BelowMinOptions { get => level1BelowMinOptions; set => Set(ref level1BelowMinOptions, value); }

        public short[] Level1AboveMaxOptions { get => level1AboveMaxOptions; set => Set(ref level1AboveMaxOptions, value); }

        public float Level2TempMin { get => level2TempMin; set => Set(ref level2TempMin, value); }

        public float Level2TempMax { get => level2TempMax; set => Set(ref level2TempMax, value); }

        public short[] Level2BelowMinOptions { get => level2BelowMinOptions; set => Set(ref level2BelowMinOptions, value); }

        public short[] Level2AboveMaxOptions { get => level2AboveMaxOptions; set => Set(ref level2AboveMaxOptions, value); }

        public bool IsAirZone { get => isAirZone; set => Set(ref isAirZone, value); }

        public bool AllowUndoOpt { get => allowUndoOpt; set => Set(ref allowUndoOpt, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so each setter
        /// raises the event under its own name without passing it.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
