/*
 * Stores one insufficient-activity rule together with the display strings and schedule derived
 * from it. The full constructor assigns through the property setters, which replace a null weekday
 * array or recipient list with an empty one. It then builds the time-window, email and phone
 * strings and the first NextTargetTime from the finished fields. GetNextWindowEnd finds the next
 * chosen weekday whose window end lies after a given moment, and SetNextTargetTime calls it with
 * the current time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BRADEVAN
{
    /// <summary>
    /// Insufficient Activity Notification (row of IANotifications): on the chosen weekdays, when
    /// the time window ends, fewer than MinimumActivity events in the target template raise an
    /// email and/or text message.
    /// </summary>
    [Serializable]
    public class IANotification : INotifyPropertyChanged
    {
        public IANotification(bool enabled, byte[] weekdays, byte startHour, byte startMin, bool startAM, byte endHour, byte endMin, bool endAM,
            short targetTemplateId, short minimumActivity, bool sendEmail, string emailToAddress, bool sendTxtMsg,
            ObservableCollection<SmsRecipient> smsRecipients, DateTime lastIanEvaluation)
        {
            Enabled = enabled;
            Weekdays = weekdays;
            StartHour = startHour;
            StartMin = startMin;
            StartAM = startAM;
            EndHour = endHour;
            EndMin = endMin;
            EndAM = endAM;
            TargetTemplateId = targetTemplateId;
            MinimumActivity = minimumActivity;
            SendEmail = sendEmail;
            EmailToAddress = emailToAddress;
            SendTxtMsg = sendTxtMsg;
            SmsRecipients = smsRecipients;
            LastIanEvaluation = lastIanEvaluation;
            // The strings are built only after every field is set, because they read the hours,
            // SendEmail, SmsRecipients and the other values assigned above.
            TimeWindowStr = BuildTimeWindowString();
            EmailBindStr = BuildEmailBindString();
            PhoneBindStr = BuildPhoneBindString();
            // The search starts at the later of the last evaluation and midnight today, so a
            // window already evaluated today is not scheduled again. If the last evaluation was
            // yesterday, the search begins at today's midnight, and today's window end qualifies
            // when today is a chosen day.
            NextTargetTime = GetNextWindowEnd(LastIanEvaluation > DateTime.Today ? LastIanEvaluation : DateTime.Today);
        }

        /// <summary>A new row: no weekdays, 8:00 AM to 12:00 PM, at least one event.</summary>
        public IANotification()
            : this(false, new byte[0], 8, 0, true, 12, 0, false, 0, 1, false, null, false, new ObservableCollection<SmsRecipient>(), DateTime.Now)
        {
        }

        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnPropertyChanged("Enabled"); }
        }

        private byte[] weekdays;
        /// <summary>Chosen days as DayOfWeek numbers (0 = Sunday).</summary>
        public byte[] Weekdays
        {
            get { return weekdays; }
            // Null becomes an empty array, so the Contains call in GetNextWindowEnd and the
            // WeekdaysStr query never meet null. WeekdaysStr is notified too, because it is
            // derived from this array.
            set { weekdays = value ?? new byte[0]; OnPropertyChanged("Weekdays"); OnPropertyChanged("WeekdaysStr"); }
        }

        /// <summary>
        /// Plain properties that raise no notification; changing them does not rebuild
        /// TimeWindowStr or NextTargetTime.
        /// </summary>
        public byte StartHour { get; set; }
        public byte StartMin { get; set; }
        public bool StartAM { get; set; }
        public byte EndHour { get; set; }
        public byte EndMin { get; set; }
        public bool EndAM { get; set; }

        private short targetTemplateId;
        public short TargetTemplateId
        {
            get { return targetTemplateId; }
            set { targetTemplateId = value; OnPropertyChanged("TargetTemplateId"); OnPropertyChanged("TargetTemplateStr"); }
        }

        public short MinimumActivity { get; set; }
        public bool SendEmail { get; set; }
        public string EmailToAddress { get; set; }
        public bool SendTxtMsg { get; set; }
        public DateTime LastIanEvaluation { get; set; }

        private ObservableCollection<SmsRecipient> smsRecipients;
        public ObservableCollection<SmsRecipient> SmsRecipients
        {
            get { return smsRecipients; }
            // Null is replaced by an empty collection, so the bind-string builders and SmsNumbers
            // can count and enumerate without null checks.
            set { smsRecipients = value ?? new ObservableCollection<SmsRecipient>(); }
        }

        /// <summary>SmsRecipients in their stored (serialized) form.</summary>
        public byte[] SmsNumbers
        {
            // An empty recipient list is stored as null rather than as serialized bytes.
            get { return SmsRecipients.Count == 0 ? null : Repository.Instance.TTDatabase.SerializeSmsRecipients(SmsRecipients.ToList()); }
            set
            {
                // Null and an empty array both load as an empty list, through the null replacement
                // in the SmsRecipients setter.
                SmsRecipients = value == null || value.Length == 0 ? null
                    : new ObservableCollection<SmsRecipient>(Repository.Instance.TTDatabase.DeserializeSmsRecipients(value));
            }
        }

        /// <summary>Edited and not saved yet; evaluation waits until the row is saved.</summary>
        public bool IsDirty { get; set; }

        public DateTime NextTargetTime { get; set; }

        private string timeWindowStr;
        public string TimeWindowStr
        {
            get { return timeWindowStr; }
            set { timeWindowStr = value; OnPropertyChanged("TimeWindowStr"); }
        }

        private string emailBindStr;
        public string EmailBindStr
        {
            get { return emailBindStr; }
            set { emailBindStr = value; OnPropertyChanged("EmailBindStr"); }
        }

        private string phoneBindStr;
        public string PhoneBindStr
        {
            get { return phoneBindStr; }
            set { phoneBindStr = value; OnPropertyChanged("PhoneBindStr"); }
        }

        public string WeekdaysStr
        {
            // Values above 6 are dropped, duplicates are removed and the days are sorted Sunday
            // first; for example, {3, 1, 1, 9} gives "Mon, Wed".
            get { return string.Join(", ", Weekdays.Where(d => d < 7).Distinct().OrderBy(d => d).Select(d => ((DayOfWeek)d).ToString().Substring(0, 3))); }
        }

        public string TargetTemplateStr
        {
            get
            {
                // SmallID is matched against TargetTemplateId. With no match the name is null, and
                // ToStr then shows nothing before the bracket.
                ReportTemplate template = Repository.Instance.ReportTemplates.FirstOrDefault(t => t.SmallID == TargetTemplateId);
                return template == null ? null : template.Name;
            }
        }

        public string ToStr
        {
            get { return TargetTemplateStr + " (" + WeekdaysStr + " " + TimeWindowStr + ")"; }
        }

        public string BuildTimeWindowString()
        {
            return DateTimeFiscalExtensions.TimeStr(StartHour, StartMin, StartAM) + " – " + DateTimeFiscalExtensions.TimeStr(EndHour, EndMin, EndAM);
        }

        public string BuildEmailBindString()
        {
            // Empty when email is off or no address is set, and never null.
            return SendEmail ? EmailToAddress ?? "" : "";
        }

        public string BuildPhoneBindString()
        {
            // Joins the phone numbers of all recipients, unlike BuildSmsRecipientString, which
            // skips null gateway addresses.
            return SendTxtMsg ? string.Join("; ", SmsRecipients.Select(r => r.PhoneNumber)) : "";
        }

        /// <summary>Gateway addresses of all recipients, separated by "; ".</summary>
        public string BuildSmsRecipientString()
        {
            return string.Join("; ", SmsRecipients.Select(r => r.SmsAddress).Where(a => a != null));
        }

        /// <summary>
        /// Moves NextTargetTime to the next window end after now. After an evaluation (reset
        /// false) the evaluation time is recorded first.
        /// </summary>
        public void SetNextTargetTime(bool reset)
        {
            // A reset keeps the last evaluation time and only reschedules.
            if (!reset)
                LastIanEvaluation = DateTime.Now;
            // Unlike the constructor, this search starts from the current time, so a window that
            // ended earlier today is skipped.
            NextTargetTime = GetNextWindowEnd(DateTime.Now);
        }

        private DateTime GetNextWindowEnd(DateTime after)
        {
            // The loop covers eight days, today through the same weekday next week, so a rule with
            // a single chosen day whose end has already passed today still finds next week's end.
            for (int d = 0; d <= 7; d++)
            {
                DateTime day = after.Date.AddDays(d);
                // AtTime builds that day's window end from the 12-hour fields.
                DateTime end = day.AtTime(EndHour, EndMin, EndAM);
                if (end > after && Weekdays.Contains((byte)day.DayOfWeek))
                    return end;
            }
            // Reached when none of the eight days matches a chosen weekday, as with an empty
            // Weekdays array or one holding only values above 6.
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Marking the event's backing field keeps subscribed handlers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
