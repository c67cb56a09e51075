/*
 * Turns a calendar appointment into a program scheduled for one whole day. Name and Date are views
 * over the appointment's Subject and Start/End, and every other backing property raises a change
 * notice through Set. The OnPropertyChanged override also raises Name when Subject changes and
 * Date when Start changes, so bindings on either name stay in step.
 */
using System;
using System.Runtime.CompilerServices;
using Telerik.Windows.Controls.ScheduleView;

namespace BRADEVAN
{
    public class CalendarProgram : Appointment, IProgram
    {
        private short smallId;
        private bool load;
        private bool checkOffItems;
        private bool autoReset;
        private MemberType programMemberType;
        private short[] programElements = new short[0];
        private short[] reminderAlarms = new short[0];
        private short groupId;

        public CalendarProgram(short smallId, string name, bool load, bool checkOffItems, bool autoReset, byte programMemberType, short[] progElementIds, short[] alarmTimes, DateTime date)
        {
            SmallID = smallId;
            Name = name;
            Load = load;
            CheckOffItems = checkOffItems;
            AutoReset = autoReset;
            // The byte is cast without a range check, so a value outside MemberType is kept as is.
            ProgramMemberType = (MemberType)programMemberType;
            ProgramElements = progElementIds;
            ReminderAlarms = alarmTimes;
            Date = date;
        }

        /// <summary>
        /// Takes a fresh ID from the repository's calendar program ID monitor; the full constructor
        /// takes its ID from the caller instead.
        /// </summary>
        public CalendarProgram()
        {
            SmallID = Repository.Instance.CalProgIDMonitor.GetNextID();
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        public string Name
        {
            get { return Subject; }
            set { Subject = value; }
        }

        public DateTime Date
        {
            get { return Start.Date; }
            set
            {
                // The time of day is dropped and the span is exactly one day: 5 March 14:30 gives
                // Start 5 March 00:00 and End 6 March 00:00.
                Start = value.Date;
                End = Start.AddDays(1);
            }
        }

        public bool Load { get => load; set => Set(ref load, value); }

        public bool CheckOffItems { get => checkOffItems; set => Set(ref checkOffItems, value); }

        public bool AutoReset { get => autoReset; set => Set(ref autoReset, value); }

        public MemberType ProgramMemberType { get => programMemberType; set => Set(ref programMemberType, value); }

        public short[] ProgramElements { get => programElements; set => Set(ref programElements, value); }

        public short[] ReminderAlarms { get => reminderAlarms; set => Set(ref reminderAlarms, value); }

        public short GroupID { get => groupId; set => Set(ref groupId, value); }

        /// <summary>
        /// Assigns and notifies on every set, even when the value is unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Subject")
            {
                base.OnPropertyChanged("Name");
            }
            else if (propertyName == "Start")
            {
                base.OnPropertyChanged("Date");
            }
        }
    }
}
