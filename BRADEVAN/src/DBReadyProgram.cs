/*
 * Converts a Program into a serializable storage record. It copies the flags, group and sort
 * order, casts the member type enum to a single byte, and turns the element and reminder ID
 * collections into byte arrays through the shared TTDatabase. Unlike the calendar record, it
 * carries GroupID and SortOrder instead of a Date.
 */
using System;

namespace BRADEVAN
{
    // DB READY PROGRAM
    [Serializable]
    public class DBReadyProgram : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public bool Load { get; set; }
        public bool CheckOffItems { get; set; }
        public bool AutoReset { get; set; }
        public byte ProgramMemberType { get; set; }
        public byte[] ProgramElements { get; set; }
        public byte[] ReminderAlarms { get; set; }
        public Int16 GroupID { get; set; }
        public Int16 SortOrder { get; set; }
        /// <summary>
        /// Needs Repository.Instance to be initialized, since both ID arrays are serialized through
        /// it.
        /// </summary>
        public DBReadyProgram(Program prog)
        {
            this.SmallID = prog.SmallID;
            this.Name = prog.Name;
            this.Load = prog.Load;
            this.CheckOffItems = prog.CheckOffItems;
            this.AutoReset = prog.AutoReset;
            this.ProgramMemberType = (byte)prog.ProgramMemberType;
            this.ProgramElements = Repository.Instance.TTDatabase.SerializeIDArray(prog.ProgramElements);
            this.ReminderAlarms = Repository.Instance.TTDatabase.SerializeIDArray(prog.ReminderAlarms);
            this.GroupID = prog.GroupID;
            this.SortOrder = prog.SortOrder;
        }
        public DBReadyProgram() { }
    }
}
