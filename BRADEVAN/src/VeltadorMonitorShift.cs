/*
 * Holds one monitored shift's 12-hour start, end and cutoff times with its temperature and answer
 * targets, and works out when its data should next be refreshed. The full constructor builds
 * ShiftStr and a first NextRefreshTime with no interval. SetNextRefreshTime later recomputes that
 * time with the global refresh interval from the repository. Only ShiftStr and CutoffTimeStr raise
 * PropertyChanged; the other properties are plain auto-properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BRADEVAN
{
    /// <summary>
    /// A monitored shift (row of VeltadorMonitorShifts): 12-hour start, end and cutoff times with
    /// minimum and desired counts of temperatures and answers. Totals and NextRefreshTime are
    /// kept while the program runs.
    /// </summary>
    [Serializable]
    public class VeltadorMonitorShift : INotifyPropertyChanged
    {
        public VeltadorMonitorShift(int id, string name, byte startHour, byte startMin, bool startAM, byte endHour, byte endMin, bool endAM,
            short minTemps, short minAnswers, byte cutoffHour, byte cutoffMin, bool cutoffAM, short desiredTemps, short desiredAnswers)
        {
            ID = id;
            Name = name;
            StartHour = startHour;
            StartMin = startMin;
            StartAM = startAM;
            EndHour = endHour;
            EndMin = endMin;
            EndAM = endAM;
            MinTemps = minTemps;
            MinAnswers = minAnswers;
            CutoffHour = cutoffHour;
            CutoffMin = cutoffMin;
            CutoffAM = cutoffAM;
            DesiredTemps = desiredTemps;
            DesiredAnswers = desiredAnswers;
            // ShiftStr is computed once here. Later changes to the start or end properties do not
            // rebuild it by themselves, so it has to be reassigned from BuildShiftString.
            ShiftStr = BuildShiftString();
            // With an interval of 0, a shift that is under way gets now itself as its first
            // refresh time. Before or after the shift the result is the next start, as usual.
            NextRefreshTime = GetNextRefreshTime(0);
        }

        /// <summary>
        /// Leaves every field at its default, so ShiftStr is null and NextRefreshTime is
        /// DateTime.MinValue until they are set.
        /// </summary>
        public VeltadorMonitorShift()
        {
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public byte StartHour { get; set; }
        public byte StartMin { get; set; }
        public bool StartAM { get; set; }
        public byte EndHour { get; set; }
        public byte EndMin { get; set; }
        public bool EndAM { get; set; }
        public short MinTemps { get; set; }
        public short MinAnswers { get; set; }
        public byte CutoffHour { get; set; }
        public byte CutoffMin { get; set; }
        public bool CutoffAM { get; set; }
        public short DesiredTemps { get; set; }
        public short DesiredAnswers { get; set; }

        public int TotalTemps { get; set; }
        public int TotalAnswers { get; set; }
        public DateTime NextRefreshTime { get; set; }

        private string shiftStr;
        public string ShiftStr
        {
            get { return shiftStr; }
            set { shiftStr = value; OnPropertyChanged("ShiftStr"); }
        }

        /// <summary>The cutoff as the grid shows and edits it ("7:30 PM"); text that is no time keeps the cutoff.</summary>
        public string CutoffTimeStr
        {
            get { return DateTimeFiscalExtensions.TimeStr(CutoffHour, CutoffMin, CutoffAM); }
            set
            {
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                {
                    // Converts the parsed 24-hour clock back to 12-hour form: 19:30 gives 7 and
                    // PM, 00:15 gives 12 and AM, and 12:05 gives 12 and PM.
                    CutoffHour = (byte)(time.Hour % 12 == 0 ? 12 : time.Hour % 12);
                    CutoffMin = (byte)time.Minute;
                    CutoffAM = time.Hour < 12;
                }
                // Raised even when parsing fails, so a bound view reads the getter again and shows
                // the kept cutoff instead of the rejected text.
                OnPropertyChanged("CutoffTimeStr");
            }
        }

        public string BuildShiftString()
        {
            return DateTimeFiscalExtensions.TimeStr(StartHour, StartMin, StartAM) + " – " + DateTimeFiscalExtensions.TimeStr(EndHour, EndMin, EndAM);
        }

        /// <summary>Next refresh after now: within the shift one refresh interval on (at most the shift end), else the next shift start.</summary>
        public void SetNextRefreshTime()
        {
            NextRefreshTime = GetNextRefreshTime(Repository.Instance.GlobalSettings.VeltadorMonitorRefreshInterval);
        }

        /// <summary>
        /// Take a 7:00 AM–3:00 PM shift with a 15-minute interval. At 6:00 AM the result is 7:00 AM
        /// today, and at 10:00 AM it is 10:15 AM. At 2:50 PM, 3:05 PM is capped to 3:00 PM. At 3:00
        /// PM or later it is 7:00 AM tomorrow.
        /// </summary>
        private DateTime GetNextRefreshTime(double intervalMinutes)
        {
            DateTime now = DateTime.Now;
            DateTime start = DateTime.Today.AtTime(StartHour, StartMin, StartAM);
            DateTime end = DateTime.Today.AtTime(EndHour, EndMin, EndAM);
            if (now < start)
                return start;
            if (now >= end)
                return start.AddDays(1);
            DateTime next = now.AddMinutes(intervalMinutes);
            return next > end ? end : next;
        }

        /// <summary>
        /// The event's backing delegate is left out of serialization, so subscribers are not
        /// written out with the shift.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
