/*
 * Makes a serializable copy of a corrective option with plain properties and no change notices.
 * The copy constructor carries every value across except IsForCooling, which this type does not
 * hold.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class DBReadyCorrectiveOption : ITrackSmallID
    {
        public short SmallID { get; set; }
        public string Name { get; set; }
        public bool LogEvent { get; set; }
        public bool RequireSuperPin { get; set; }
        public bool ContinueSession { get; set; }
        public byte Hours { get; set; }
        public byte Mins { get; set; }
        public bool RequireUpload { get; set; }
        public string DirectiveBelowMin { get; set; }
        public string DirectiveAboveMax { get; set; }

        /// <summary>
        /// Copies the values one by one; a null option throws at the first read.
        /// </summary>
        public DBReadyCorrectiveOption(CorrectiveOption opt)
        {
            this.SmallID = opt.SmallID;
            this.Name = opt.Name;
            this.LogEvent = opt.LogEvent;
            this.RequireSuperPin = opt.RequireSuperPin;
            this.ContinueSession = opt.ContinueSession;
            this.Hours = opt.Hours;
            this.Mins = opt.Mins;
            this.RequireUpload = opt.RequireUpload;
            this.DirectiveBelowMin = opt.DirectiveBelowMin;
            this.DirectiveAboveMax = opt.DirectiveAboveMax;
        }

        public DBReadyCorrectiveOption() { }
    }
}
