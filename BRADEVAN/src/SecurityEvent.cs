/*
 * Holds one security audit record: its source, the logged-in user, the time, the target and a
 * description, with the time kept as raw ticks.
 */
using System;
using System.Windows;

namespace BRADEVAN
{
    public class SecurityEvent
    {
        public string Source { get; set; }
        public string LoggedInUser { get; set; }
        public Int64 EventDateTimeTicks { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }
        
        public SecurityEvent(string source, string loggedInUser, Int64 eventDateTimeTicks, string target, string desc, bool writeToSystemLog = false)          
        {
            this.Source = source;
            this.LoggedInUser = loggedInUser;
            this.EventDateTimeTicks = eventDateTimeTicks;
            this.Target = target;
            this.Description = desc;
            // With writeToSystemLog set, the event is also traced. The ticks become a DateTime of
            // unspecified kind, which ToLocalTime treats as UTC, and ticks outside the DateTime
            // range throw.
            if (writeToSystemLog)
                TTDatabase.logger.Trace($"SecurityEvent – S:{source}, U:{loggedInUser}, DT:{new DateTime(eventDateTimeTicks).ToLocalTime()}, T:{target}, D:{desc}");
        }
        public SecurityEvent() { }
    }
}
