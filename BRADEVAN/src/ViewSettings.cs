/*
 * Holds the column layout and display choices for the tabular event report. For each column it
 * keeps an index and a visibility flag, plus two column widths, temperature and date/time
 * formatting, ten event-category colors, grouping, a fiscal-week start and the ordering. An
 * instance is filled from a full argument list, from a ReportTemplate plus the repository's admin
 * ordering, or left empty for a deserializer. Only the colors, GroupEvents, FiscalWeekStart and
 * ReverseChronoOrder raise PropertyChanged, and only when their value actually changes. The two
 * Telerik width fields are not serialized; instead each width setter copies the width into a plain
 * double, except while isDeserializing is true.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Controls;

namespace BRADEVAN
{
    /// <summary>Settings for tabular viewing and printing.</summary>
    [Serializable]
    public class ViewSettings : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>Starter constructor used only by "Create Database" variant of the software.</summary>
        public ViewSettings(int typeId, byte tempRes, char tempUnits, string dateFormat, string timeFormat,
        bool groupEvents, string inRangeColor, string customCorrOptionsColor, string corrSessionEventsColor,
        string adminAlertsColor, string programCompleteColor, string remeasureUndoColor, string tiltEventsColor,
        string checklistEventsColor, string cookingEventsColor, string coolingEventsColor, byte fiscalWeekStart,
        byte eventNumIndex, bool eventNumVisible, byte groupNumIndex, bool groupNumVisible,
        byte seqNumIndex, bool seqNumVisible, byte unitSerialIndex, bool unitSerialVisible, byte unitNameIndex,
        bool unitNameVisible, byte userIndex, bool userVisible, byte programGroupIndex, bool programGroupVisible,
        byte programIndex, bool programVisible, byte equipmentIndex, bool equipmentVisible, byte itemIndex,
        bool itemVisible, byte dateIndex, bool dateVisible, byte timeIndex, bool timeVisible,
        byte outcomeIndex, bool outcomeVisible, byte tempIndex, bool tempVisible, byte tempDiffIndex,
        bool tempDiffVisible, byte zoneLimitsIndex, bool zoneLimitsVisible, byte zoneIndex,
        bool zoneVisible, byte commentsIndex, bool commentsVisible, byte verifiedByIndex, bool verifiedByVisible,
        byte questionIndex, bool questionVisible, byte answerIndex, bool answerVisible,
        double questionWidth, double answerWidth, bool reverseChronoOrder)
        {
            // Arguments are copied straight across with no range or uniqueness checks, so two
            // columns can be given the same index byte.
            TypeID = typeId;
            TempRes = tempRes;
            TempUnits = tempUnits;
            DateFormat = dateFormat;
            TimeFormat = timeFormat;
            GroupEvents = groupEvents;

            // Only inRangeColor is tested. If it is null, SetDefaultColors replaces all ten colors
            // and the other nine color arguments are ignored. If it is not null, all ten arguments
            // are taken as given, including any that are null.
            if (inRangeColor != null)
            {
                InRangeColor = inRangeColor;
                CustomCorrOptionsColor = customCorrOptionsColor;
                CorrSessionEventsColor = corrSessionEventsColor;
                AdminAlertsColor = adminAlertsColor;
                ProgramCompleteColor = programCompleteColor;
                RemeasureUndoColor = remeasureUndoColor;
                TiltEventsColor = tiltEventsColor;
                ChecklistEventsColor = checklistEventsColor;
                CookingEventsColor = cookingEventsColor;
                CoolingEventsColor = coolingEventsColor;
            }
            else
            {
                SetDefaultColors();
            }

            FiscalWeekStart = fiscalWeekStart;
            EventNumIndex = eventNumIndex;
            EventNumVisible = eventNumVisible;
            GroupNumIndex = groupNumIndex;
            GroupNumVisible = groupNumVisible;
            SeqNumIndex = seqNumIndex;
            SeqNumVisible = seqNumVisible;
            UnitSerialIndex = unitSerialIndex;
            UnitSerialVisible = unitSerialVisible;
            UnitNameIndex = unitNameIndex;
            UnitNameVisible = unitNameVisible;
            UserIndex = userIndex;
            UserVisible = userVisible;
            ProgramIndex = programIndex;
            ProgramVisible = programVisible;
            EquipmentIndex = equipmentIndex;
            EquipmentVisible = equipmentVisible;
            ItemIndex = itemIndex;
            ItemVisible = itemVisible;
            DateIndex = dateIndex;
            DateVisible = dateVisible;
            TimeIndex = timeIndex;
            TimeVisible = timeVisible;
            TempIndex = tempIndex;
            TempVisible = tempVisible;
            OutcomeIndex = outcomeIndex;
            OutcomeVisible = outcomeVisible;
            TempDiffIndex = tempDiffIndex;
            TempDiffVisible = tempDiffVisible;
            ZoneLimitsIndex = zoneLimitsIndex;
            ZoneLimitsVisible = zoneLimitsVisible;
            ZoneIndex = zoneIndex;
            ZoneVisible = zoneVisible;
            CommentsIndex = commentsIndex;
            CommentsVisible = commentsVisible;
            ProgramGroupIndex = programGroupIndex;
            ProgramGroupVisible = programGroupVisible;
            VerifiedByIndex = verifiedByIndex;
            VerifiedByVisible = verifiedByVisible;
            QuestionIndex = questionIndex;
            QuestionVisible = questionVisible;
            AnswerIndex = answerIndex;
            AnswerVisible = answerVisible;
            // The double arguments convert to GridViewLength on assignment. Because
            // isDeserializing is still false, the setters also copy them into QuestionWidthValue
            // and AnswerWidthValue; for example, 120.0 becomes a length whose Value, 120, lands in
            // the mirror.
            QuestionWidth = questionWidth;
            AnswerWidth = answerWidth;
            ReverseChronoOrder = reverseChronoOrder;
        }

        /// <summary>Called (only) by deserializer, used to set up a ViewSettings to be deserialized into.</summary>
        public ViewSettings()
        {
        }

        /// <summary>
        /// Instantiates a ViewSettings using Template settings; ReverseChronoOrder is taken from the
        /// Repository instance's AdminSettings.
        /// </summary>
        public ViewSettings(ReportTemplate template)
        {
            // Copies only the column layout, the two widths and GroupEvents from the template.
            // TypeID, TempRes, TempUnits, the date and time formats, the colors and
            // FiscalWeekStart keep their field defaults of 0, '\0' and null.
            EventNumIndex = template.EventNumIndex;
            EventNumVisible = template.EventNumVisible;
            GroupNumIndex = template.GroupNumIndex;
            GroupNumVisible = template.GroupNumVisible;
            SeqNumIndex = template.SeqNumIndex;
            SeqNumVisible = template.SeqNumVisible;
            UnitSerialIndex = template.UnitSerialIndex;
            UnitSerialVisible = template.UnitSerialVisible;
            UnitNameIndex = template.UnitNameIndex;
            UnitNameVisible = template.UnitNameVisible;
            UserIndex = template.UserIndex;
            UserVisible = template.UserVisible;
            ProgramGroupIndex = template.ProgramGroupIndex;
            ProgramGroupVisible = template.ProgramGroupVisible;
            ProgramIndex = template.ProgramIndex;
            ProgramVisible = template.ProgramVisible;
            EquipmentIndex = template.EquipmentIndex;
            EquipmentVisible = template.EquipmentVisible;
            ItemIndex = template.ItemIndex;
            ItemVisible = template.ItemVisible;
            DateIndex = template.DateIndex;
            DateVisible = template.DateVisible;
            TimeIndex = template.TimeIndex;
            TimeVisible = template.TimeVisible;
            OutcomeIndex = template.OutcomeIndex;
            OutcomeVisible = template.OutcomeVisible;
            TempIndex = template.TempIndex;
            TempVisible = template.TempVisible;
            TempDiffIndex = template.TempDiffIndex;
            TempDiffVisible = template.TempDiffVisible;
            ZoneLimitsIndex = template.ZoneLimitsIndex;
            ZoneLimitsVisible = template.ZoneLimitsVisible;
            ZoneIndex = template.ZoneIndex;
            ZoneVisible = template.ZoneVisible;
            CommentsIndex = template.CommentsIndex;
            CommentsVisible = template.CommentsVisible;
            VerifiedByIndex = template.VerifiedByIndex;
            VerifiedByVisible = template.VerifiedByVisible;
            QuestionIndex = template.QuestionIndex;
            QuestionVisible = template.QuestionVisible;
            AnswerIndex = template.AnswerIndex;
            AnswerVisible = template.AnswerVisible;
            // The template's widths go through the same setters, so the double mirrors are filled
            // here as well.
            QuestionWidth = template.QuestionWidth;
            AnswerWidth = template.AnswerWidth;
            GroupEvents = template.GroupEvents;
            ReverseChronoOrder = Repository.Instance.AdminSettings.ReverseChronoOrder;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Public flag that the two width setters check. While it is true, they change only the
        /// GridViewLength field and leave the loaded QuestionWidthValue and AnswerWidthValue
        /// untouched. Nothing in this class sets it, so it stays false unless a caller sets it.
        /// </summary>
        public bool isDeserializing;
        /// <summary>
        /// The attribute covers both fields declared on the next line, so field-based serialization
        /// skips the Telerik widths and does not restore them.
        /// </summary>
        [NonSerialized]
        private GridViewLength questionWidth, answerWidth;
        public int TypeID { get; set; }
        /// <summary>
        /// Each column has an Index byte giving its position and a Visible flag. These are plain
        /// auto-properties that raise no PropertyChanged, so a bound view is not told when they
        /// change later.
        /// </summary>
        public byte EventNumIndex { get; set; }
        public bool EventNumVisible { get; set; }
        public byte GroupNumIndex { get; set; }
        public bool GroupNumVisible { get; set; }
        public byte SeqNumIndex { get; set; }
        public bool SeqNumVisible { get; set; }
        public byte UnitSerialIndex { get; set; }
        public bool UnitSerialVisible { get; set; }
        public byte UnitNameIndex { get; set; }
        public bool UnitNameVisible { get; set; }
        public byte UserIndex { get; set; }
        public bool UserVisible { get; set; }
        public byte DateIndex { get; set; }
        public bool DateVisible { get; set; }
        public byte TimeIndex { get; set; }
        public bool TimeVisible { get; set; }
        public byte ItemIndex { get; set; }
        public bool ItemVisible { get; set; }
        /// <summary>
        /// Neither constructor assigns the Category pair, so it stays 0 and false unless set
        /// directly.
        /// </summary>
        public byte CategoryIndex { get; set; }
        public bool CategoryVisible { get; set; }
        public byte ProgramGroupIndex { get; set; }
        public bool ProgramGroupVisible { get; set; }
        public byte ProgramIndex { get; set; }
        public bool ProgramVisible { get; set; }
        public byte EquipmentIndex { get; set; }
        public bool EquipmentVisible { get; set; }
        public byte ZoneIndex { get; set; }
        public bool ZoneVisible { get; set; }
        public byte ZoneLimitsIndex { get; set; }
        public bool ZoneLimitsVisible { get; set; }
        public byte TempIndex { get; set; }
        public bool TempVisible { get; set; }
        public byte OutcomeIndex { get; set; }
        public bool OutcomeVisible { get; set; }
        public byte TempDiffIndex { get; set; }
        public bool TempDiffVisible { get; set; }
        public byte CommentsIndex { get; set; }
        public bool CommentsVisible { get; set; }
        public byte VerifiedByIndex { get; set; }
        public bool VerifiedByVisible { get; set; }
        public byte QuestionIndex { get; set; }
        public bool QuestionVisible { get; set; }
        public byte AnswerIndex { get; set; }
        public bool AnswerVisible { get; set; }
        // serialized instead of the Telerik GridViewLength variants
        public double QuestionWidthValue { get; set; }
        public double AnswerWidthValue { get; set; }

        /// <summary>
        /// The getter returns only the field. QuestionWidthValue is a separate copy that is never
        /// read back here, so after a load that restores only the double, this property holds its
        /// default until assigned.
        /// </summary>
        public GridViewLength QuestionWidth
        {
            get { return questionWidth; }
            set
            {
                questionWidth = value;
                if (!isDeserializing)
                {
                    // value.Value is the numeric part of the length, so a 150-pixel width stores
                    // 150.
                    QuestionWidthValue = value.Value;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as QuestionWidth, with AnswerWidthValue as the mirror.
        /// </summary>
        public GridViewLength AnswerWidth
        {
            get { return answerWidth ; }
            set
            {
                answerWidth = value;
                if (!isDeserializing)
                {
                    AnswerWidthValue = value.Value;
                }
            }
        }

        private byte tempRes;
        /// <summary>Temperature display resolution (1 or 2 = decimal places)</summary>
        public byte TempRes
        {
            get { return tempRes; }
            set
            {
                // The guard makes re-assigning the same resolution a no-op. Unlike the color
                // setters, none of TempRes, TempUnits, DateFormat or TimeFormat raises
                // PropertyChanged, so changes to them are not announced.
                if (value == tempRes)
                    return;

                tempRes = value;
            }
        }

        private char tempUnits;
        /// <summary>Temperature display units ('F' or 'C')</summary>
        public char TempUnits
        {
            get { return tempUnits; }
            set
            {
                if (value == tempUnits)
                    return;

                tempUnits = value;
            }
        }

        private string dateFormat;
        /// <summary>Date Format for display and for report</summary>
        public string DateFormat 
        {
            get { return dateFormat; }
            set
            {
                // String equality here compares by value, so assigning an equal format held in a
                // different string instance is also skipped.
                if (value == dateFormat)
                    return;

                dateFormat = value;
            }
        }

        private string timeFormat;
        /// <summary>Time Format for display and for report</summary>
        public string TimeFormat 
        {
            get { return timeFormat; }
            set
            {
                if (value == timeFormat)
                    return;

                timeFormat = value;
            }
        }

        /// <summary>
        /// All ten color properties share one shape. Each holds a color name string and returns
        /// early when the new value equals the stored one, so no duplicate notification is raised;
        /// otherwise it stores the value and raises PropertyChanged with its own name so bound
        /// report rows can repaint.
        /// </summary>
        private string inRangeColor;
        public string InRangeColor
        {
            get { return inRangeColor; }
            set
            {
                if (value == inRangeColor)
                    return;

                inRangeColor = value;
                // The property name is passed as a string literal, so renaming the property means
                // updating this literal as well, or bindings stop receiving the change.
                OnPropertyChanged("InRangeColor");
            }
        }

        private string customCorrOptionsColor;
        public string CustomCorrOptionsColor
        {
            get { return customCorrOptionsColor; }
            set
            {
                if (value == customCorrOptionsColor)
                    return;

                customCorrOptionsColor = value;
                OnPropertyChanged("CustomCorrOptionsColor");
            }
        }

        private string corrSessionEventsColor;
        public string CorrSessionEventsColor
        {
            get { return corrSessionEventsColor; }
            set
            {
                if (value == corrSessionEventsColor)
                    return;

                corrSessionEventsColor = value;
                OnPropertyChanged("CorrSessionEventsColor");
            }
        }

        private string adminAlertsColor;
        public string AdminAlertsColor
        {
            get { return adminAlertsColor; }
            set
            {
                if (value == adminAlertsColor)
                    return;

                adminAlertsColor = value;
                OnPropertyChanged("AdminAlertsColor");
            }
        }

        private string programCompleteColor;
        public string ProgramCompleteColor
        {
            get { return programCompleteColor; }
            set
            {
                if (value == programCompleteColor)
                    return;

                programCompleteColor = value;
                OnPropertyChanged("ProgramCompleteColor");
            }
        }

        private string remeasureUndoColor;
        public string RemeasureUndoColor
        {
            get { return remeasureUndoColor; }
            set
            {
                if (value == remeasureUndoColor)
                    return;

                remeasureUndoColor = value;
                OnPropertyChanged("RemeasureUndoColor");
            }
        }

        private string tiltEventsColor;
        public string TiltEventsColor
        {
            get { return tiltEventsColor; }
            set
            {
                if (value == tiltEventsColor)
                    return;

                tiltEventsColor = value;
                OnPropertyChanged("TiltEventsColor");
            }
        }

        private string checklistEventsColor;
        public string ChecklistEventsColor
        {
            get { return checklistEventsColor; }
            set
            {
                if (value == checklistEventsColor)
                    return;

                checklistEventsColor = value;
                OnPropertyChanged("ChecklistEventsColor");
            }
        }

        private string cookingEventsColor;
        public string CookingEventsColor
        {
            get { return cookingEventsColor; }
            set
            {
                if (value == cookingEventsColor)
                    return;

                cookingEventsColor = value;
                OnPropertyChanged("CookingEventsColor");
            }
        }

        private string coolingEventsColor;
        public string CoolingEventsColor
        {
            get { return coolingEventsColor; }
            set
            {
                if (value == coolingEventsColor)
                    return;

                coolingEventsColor = value;
                OnPropertyChanged("CoolingEventsColor");
            }
        }

        private bool groupEvents;
        /// <summary>Indicates if report data has 3-row events, else 2-row sessions only</summary>
        public bool GroupEvents
        {
            get { return groupEvents; }
            set
            {
                // Unlike the formatting setters above, this guard also decides whether listeners
                // hear anything: re-assigning the current value raises no event.
                if (value == groupEvents)
                    return;

                groupEvents = value;
                OnPropertyChanged("GroupEvents");
            }
        }

        /// <summary>
        /// No range is enforced here; any byte value is stored and announced.
        /// </summary>
        private byte fiscalWeekStart;
        /// <summary>Attribute of past week datapoint selection on Reporting data dialog</summary>
        public byte FiscalWeekStart
        {
            get { return fiscalWeekStart; }
            set
            {
                if (value == fiscalWeekStart)
                    return;

                fiscalWeekStart = value;
                OnPropertyChanged("FiscalWeekStart");
            }
        }

        private bool reverseChronoOrder;
        /// <summary>attribute of data order within the database</summary>
        public bool ReverseChronoOrder
        {
            get { return reverseChronoOrder; }
            set
            {
                // In the template constructor the field starts false, so a false admin setting
                // leaves it unchanged and raises nothing.
                if (value == reverseChronoOrder)
                    return;

                reverseChronoOrder = value;
                OnPropertyChanged("ReverseChronoOrder");
            }
        }
        #endregion

        #region Property changed
        /// <summary>
        /// The attribute targets the compiler-generated delegate field behind the event.
        /// Subscribers are therefore not serialized with the settings, and the event is null after
        /// field-based deserialization until views subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, as is the case during construction, the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Assigns fixed color names through the guarded setters, so PropertyChanged fires only for
        /// colors that differ from the current ones. The full constructor calls this when its
        /// inRangeColor argument is null, and because the method is public, callers can also use it
        /// to reset a loaded settings object.
        /// </summary>
        public void SetDefaultColors()
        {
            InRangeColor = "Green";
            CustomCorrOptionsColor = "Red";
            CorrSessionEventsColor = "Black";
            AdminAlertsColor = "DarkOrange";
            ProgramCompleteColor = "RoyalBlue";
            RemeasureUndoColor = "Gray";
            TiltEventsColor = "Teal";
            ChecklistEventsColor = "Purple";
            CookingEventsColor = "Firebrick";
            CoolingEventsColor = "SteelBlue";
        }
        #endregion
    }
}
