/*
 * Flattens a CalendarProgram into a serializable storage record: scalar fields are copied, the
 * member type enum becomes one byte, and the element and reminder ID collections become byte
 * arrays through the shared TTDatabase. The empty constructor lets code that sets properties one
 * at a time, such as a deserializer, build an instance.
 */
using System;

namespace BRADEVAN
{
    // DB READY CALENDAR PROGRAM
    [Serializable]
    public class DBReadyCalendarProgram : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public bool Load { get; set; }
        public bool CheckOffItems { get; set; }
        public bool AutoReset { get; set; }
        public byte ProgramMemberType { get; set; }
        public byte[] ProgramElements { get; set; }
        public byte[] ReminderAlarms { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Reads Repository.Instance.TTDatabase, so the repository must be set up before any
        /// conversion runs.
        /// </summary>
        public DBReadyCalendarProgram(CalendarProgram prog)
        {
            this.SmallID = prog.SmallID;
            this.Name = prog.Name;
            this.Load = prog.Load;
            this.CheckOffItems = prog.CheckOffItems;
            this.AutoReset = prog.AutoReset;
            this.ProgramMemberType = (byte)prog.ProgramMemberType;
            this.ProgramElements = Repository.Instance.TTDatabase.SerializeIDArray(prog.ProgramElements);
            this.ReminderAlarms = Repository.Instance.TTDatabase.SerializeIDArray(prog.ReminderAlarms);
            this.Date = prog.Date;
        }
        public DBReadyCalendarProgram() { }
    }
}
