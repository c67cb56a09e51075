/*
 * Holds a named corrective option, with flags, a duration in hours and minutes and two directive
 * texts, and makes it bindable through a change notice from every property setter. Values are
 * stored as given, with no unit conversion. The full constructor does not set IsForCooling, so it
 * starts out false and must be set afterwards.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class CorrectiveOption : INotifyPropertyChanged, ITrackSmallID
    {
        private short smallId;
        private string name;
        private bool logEvent;
        private bool requireSuperPin;
        private bool continueSession;
        private byte hours;
        private byte mins;
        private bool requireUpload;
        private string directiveBelowMin;
        private string directiveAboveMax;
        private bool isForCooling;

        /// <summary>
        /// Each value passes through its property setter, so every assignment raises a change
        /// notice, although no handler can be attached yet.
        /// </summary>
        public CorrectiveOption(short smallId, string name, bool logEvent, bool requireSuperPin, bool continueSession, byte hours, byte mins, bool requireUpload, string directiveBelowMin, string directiveAboveMax)
        {
            SmallID = smallId;
            Name = name;
            LogEvent = logEvent;
            RequireSuperPin = requireSuperPin;
            ContinueSession = continueSession;
            Hours = hours;
            Mins = mins;
            RequireUpload = requireUpload;
            DirectiveBelowMin = directiveBelowMin;
            DirectiveAboveMax = directiveAboveMax;
        }

        /// <summary>
        /// Leaves every value at its default: name and directives null, flags false, time 0 hours 0
        /// minutes.
        /// </summary>
        public CorrectiveOption()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        /// <summary>
        /// When validation runs, Required rejects a name that is null, empty or only whitespace.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Corrective Option name cannot be blank.")]
        [UniqueCorrOption(ErrorMessage = "Corrective Option name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public bool LogEvent { get => logEvent; set => Set(ref logEvent, value); }

        public bool RequireSuperPin { get => requireSuperPin; set => Set(ref requireSuperPin, value); }

        public bool ContinueSession { get => continueSession; set => Set(ref continueSession, value); }

        /// <summary>
        /// Hours and Mins are independent bytes; nothing here normalises minutes into hours.
        /// </summary>
        public byte Hours { get => hours; set => Set(ref hours, value); }

        public byte Mins { get => mins; set => Set(ref mins, value); }

        public bool RequireUpload { get => requireUpload; set => Set(ref requireUpload, value); }

        public string DirectiveBelowMin { get => directiveBelowMin; set => Set(ref directiveBelowMin, value); }

        public string DirectiveAboveMax { get => directiveAboveMax; set => Set(ref directiveAboveMax, value); }

        public bool IsForCooling { get => isForCooling; set => Set(ref isForCooling, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies on every set, using the caller's property name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
