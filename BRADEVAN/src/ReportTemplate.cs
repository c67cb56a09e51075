/*
 * Holds one saved report layout: where each event column sits and whether it shows, plus filter
 * and sort settings and access flags, and the date range and event rows currently loaded for
 * display. Constructors fill the layout from explicit values, from the current user's settings in
 * Repository, from a given ViewSettings, or from another template. All but the replicating copy
 * end with EnsureValidDisplayIndices. LoadData turns a scope into a date range and queries the
 * repository's event database, then RefreshView wraps the rows in a collection view whose filter
 * depends on whether the user is privileged.
 */
using FluentDateTime;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Telerik.Windows.Controls;

namespace BRADEVAN
{
    /// <summary>
    /// Binary serialization skips the PropertyChanged subscribers and the grid view, since both are
    /// marked NonSerialized; the other fields, including the loaded event rows, are part of the
    /// serialized state.
    /// </summary>
    [Serializable]
    public class ReportTemplate : ReportTemplateBase, INotifyPropertyChanged, IReplicableItem, ITrackSmallID
    {
        #region Properties

        /// <summary>
        /// The copy constructor does not copy this, so a template made by Replicate or by cloning
        /// starts with SmallID 0.
        /// </summary>
        public short SmallID { get; set; }

        string name;
        /// <summary>
        /// The Required and UniqueTemplate attributes take effect only when something runs
        /// DataAnnotations validation on the object; the setter itself accepts any string,
        /// including null or blank.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Template name cannot be blank.")]
        [UniqueTemplate(ErrorMessage = "Template name already exists.")]
        public string Name
        {
            get { return name; }
            set
            {
                // Assigning the value already held raises no PropertyChanged, so bound views are
                // not refreshed for no-op writes.
                if (value == name) return;
                name = value;
                OnPropertyChanged("Name");
            }
        }


        /// <summary>
        /// The default 2 is the same value HideSupervisorData forces whenever it is switched on.
        /// </summary>
        byte baseTypeId = 2;
        public byte BaseTypeID
        {
            get { return baseTypeId; }
            set
            {
                if (value == baseTypeId) return;
                baseTypeId = value;
                OnPropertyChanged("BaseTypeID");


            }
        }

        public Boolean AutoSave { get; set; }

        public Boolean AutoEmail { get; set; }

        bool groupEvents = false;
        public bool GroupEvents
        {
            get { return groupEvents; }
            set
            {
                if (value == groupEvents) return;
                groupEvents = value;
                OnPropertyChanged("GroupEvents");
            }
        }

        /// <summary>
        /// UpdateDistinctFilters walks this sequence; if it is null, that foreach throws a
        /// NullReferenceException.
        /// </summary>
        public IEnumerable<FilterSetting> FilterSettings { get; set; }

        /// <summary>
        /// Each column has an Index and Visible pair; these are plain auto-properties that raise no
        /// PropertyChanged, and the 21 indices must stay distinct and nonzero or
        /// EnsureValidDisplayIndices replaces the whole layout.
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
        /// Unlike the other columns this has no index, is not set by any constructor here, and so
        /// starts false.
        /// </summary>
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

        /// <summary>
        /// Backed by a field but, like the auto-properties around it, raises no change
        /// notification.
        /// </summary>
        bool tempDiffVisible;
        public bool TempDiffVisible
        {
            get { return tempDiffVisible; }
            set { tempDiffVisible = value; }
        }

        public byte CommentsIndex { get; set; }

        public bool CommentsVisible { get; set; }

        public byte VerifiedByIndex { get; set; }

        public bool VerifiedByVisible { get; set; }


        public byte QuestionIndex { get; set; }

        public bool QuestionVisible { get; set; }


        public byte AnswerIndex { get; set; }

        public bool AnswerVisible { get; set; }

        /// <summary>
        /// The constructors fill both widths from doubles, relying on an implicit conversion from
        /// double to GridViewLength.
        /// </summary>
        public GridViewLength QuestionWidth { get; set; }

        public GridViewLength AnswerWidth { get; set; }

        /// <summary>
        /// Not copied by the copy constructor, so a replicated template starts with ID 0.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Starts true; a new template stays marked for public view unless a constructor or caller
        /// turns it off.
        /// </summary>
        bool forPublicView = true;
        public bool ForPublicView
        {
            get { return forPublicView; }
            set
            {
                if (value != forPublicView)
                {
                    forPublicView = value;
                    OnPropertyChanged("ForPublicView");
                }
            }
        }

        /// <summary>
        /// Starts true, so assigning true during construction does not enter the body below and
        /// does not touch column visibility.
        /// </summary>
        bool hideSupervisorData = true;
        public bool HideSupervisorData
        {
            get { return hideSupervisorData; }
            set
            {
                if (value != hideSupervisorData)
                {
                    hideSupervisorData = value;
                    // Only switching from false to true hides the event-number and sequence-number
                    // columns and resets BaseTypeID to 2; switching back to false restores
                    // neither.
                    if (hideSupervisorData)
                    {
                        EventNumVisible = SeqNumVisible = false;
                        BaseTypeID = 2;
                    }
                    OnPropertyChanged("HideSupervisorData");
                }
            }
        }

        bool useVerification;
        public bool UseVerification
        {
            get { return useVerification; }
            set
            {
                if (value != useVerification)
                {
                    useVerification = value;
                    OnPropertyChanged("UseVerification");
                }
            }
        }

        /// <summary>
        /// LoadData takes its scope as an argument and never writes this property, so callers must
        /// keep the two in step themselves.
        /// </summary>
        Scope viewScope;
        public Scope ViewScope
        {
            get { return viewScope; }
            set
            {
                if (value != viewScope)
                {
                    viewScope = value;
                    OnPropertyChanged("ViewScope");
                }
            }
        }

        // Sorts
        public IEnumerable<SortSetting> SortSettings { get; set; }
        #endregion

        #region Temporary Properties

        string dateRangeDesc;
        public string DateRangeDesc
        {
            get { return dateRangeDesc; }
            set
            {
                if (value != dateRangeDesc)
                {
                    dateRangeDesc = value;
                    OnPropertyChanged("DateRangeDesc");
                }
            }
        }

        /// <summary>
        /// These initializers run in every constructor, so a new template's range is the day it was
        /// created.
        /// </summary>
        DateTime dateRangeStart = DateTime.Today, dateRangeEnd = DateTime.Today;

        public DateTime DateRangeStart
        {
            get { return dateRangeStart; }
            set
            {
                if (value != dateRangeStart)
                {
                    dateRangeStart = value;
                    OnPropertyChanged("DateRangeStart");
                }
            }
        }

        public DateTime DateRangeEnd
        {
            get { return dateRangeEnd; }
            set
            {
                if (value != dateRangeEnd)
                {
                    dateRangeEnd = value;
                    OnPropertyChanged("DateRangeEnd");
                }
            }
        }

        ObservableCollection<TTEvent> ttEvents;
        /// <summary>
        /// Reading this while empty loads today's events on the spot, so after ClearData the next
        /// read, including the one inside RefreshView, queries the database again.
        /// </summary>
        public ObservableCollection<TTEvent> TTEvents
        {
            get
            {
                // if we don't already have data
                if (ttEvents == null)
                    // get the data from today.
                    ttEvents = Repository.Instance.TTDatabase.GetEvents(DateTime.Today, DateTime.Today.AddDays(1));

                return ttEvents;
            }
            set
            {
                // Compares references: assigning the same collection raises nothing, while a new
                // collection holding identical rows still raises TTEvents.
                if (value == ttEvents)
                {
                    return;
                }

                ttEvents = value;
                OnPropertyChanged("TTEvents");
            }
        }

        // Gridview DataContext
        [NonSerialized]
        ICollectionView gridViewSource;
        /// <summary>
        /// The grid binds to this view rather than to TTEvents directly, so filtering applies
        /// without changing the underlying collection.
        /// </summary>
        public ICollectionView GridViewSource
        {
            get { return gridViewSource; }
            set
            {
                if (value == gridViewSource)
                {
                    return;
                }

                gridViewSource = value;
                OnPropertyChanged("GridViewSource");
            }
        }

        public Boolean FiltersStale { get; set; }

        public Boolean SortingStale { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a template from explicit stored values, setting every property through its setter
        /// and then validating the column indices.
        /// </summary>
        public ReportTemplate(Int16 smallId, string name, bool autoSave, bool autoEmail, byte typeId,
            Boolean grouped,
            IEnumerable<FilterSetting> filterSettings,

    byte eventNumIndex, bool eventNumVisible, byte groupNumIndex, bool groupNumVisible,
    byte seqNumIndex, bool seqNumVisible, byte unitSerialIndex, bool unitSerialVisible,
    byte unitNameIndex, bool unitNameVisible, byte userIndex, bool userVisible,

    byte programGroupIndex, bool programGroupVisible, byte programIndex, bool programVisible,
    byte equipmentIndex, bool equipmentVisible, byte itemIndex, bool itemVisible,
    byte dateIndex, bool dateVisible, byte timeIndex, bool timeVisible, byte outcomeIndex,
    bool outcomeVisible, byte tempIndex, bool tempVisible, byte tempDiffIndex,
    bool tempDiffVisible, byte zoneLimitsIndex, bool zoneLimitsVisible,
    byte zoneIndex, bool zoneVisible, byte commentsIndex, bool commentsVisible,
    byte verifiedByIndex, bool verifiedByVisible,
    byte questionIndex, bool questionVisible, byte answerIndex, bool answerVisible,
    double questionWidth, double answerWidth,
    int id, bool forPublicView, bool hideSupervisorData, Boolean useVerification,
            Scope viewScope,
            IEnumerable<SortSetting> sortSettings)
        {
            SmallID = smallId;
            Name = name;
            AutoSave = autoSave;
            AutoEmail = autoEmail;
            BaseTypeID = typeId;
            GroupEvents = grouped;
            FilterSettings = filterSettings;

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

            ProgramGroupIndex = programGroupIndex;
            ProgramGroupVisible = programGroupVisible;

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

            VerifiedByIndex = verifiedByIndex;
            VerifiedByVisible = verifiedByVisible;

            QuestionIndex = questionIndex;
            QuestionVisible = questionVisible;

            AnswerIndex = answerIndex;
            AnswerVisible = answerVisible;

            // The two width parameters are doubles converted to GridViewLength on assignment.
            QuestionWidth = questionWidth;
            AnswerWidth = answerWidth;

            ID = id;
            ForPublicView = forPublicView;
            // For example, passing hideSupervisorData true with eventNumVisible true leaves the
            // event-number column visible, because the field is already true and the setter's
            // hiding branch does not run.
            HideSupervisorData = hideSupervisorData;

            UseVerification = useVerification;

            ViewScope = viewScope;
            SortSettings = sortSettings;

            // Runs last so that any duplicate or zero among the indices just assigned is replaced
            // by the fixed layout.
            EnsureValidDisplayIndices();
        }

        /// <summary>
        /// Builds a template from the current user's settings held by Repository.Instance, then
        /// forces supervisor data hidden and public view on.
        /// </summary>
        public ReportTemplate()
        {
            ViewSettings vs = Repository.Instance.UserSettings;
            EventNumIndex = vs.EventNumIndex;
            EventNumVisible = vs.EventNumVisible;

            GroupNumIndex = vs.GroupNumIndex;
            GroupNumVisible = vs.GroupNumVisible;

            SeqNumIndex = vs.SeqNumIndex;
            SeqNumVisible = vs.SeqNumVisible;

            UnitSerialIndex = vs.UnitSerialIndex;
            UnitSerialVisible = vs.UnitSerialVisible;

            UnitNameIndex = vs.UnitNameIndex;
            UnitNameVisible = vs.UnitNameVisible;

            UserIndex = vs.UserIndex;
            UserVisible = vs.UserVisible;

            ProgramGroupIndex = vs.ProgramGroupIndex;
            ProgramGroupVisible = vs.ProgramGroupVisible;

            ProgramIndex = vs.ProgramIndex;
            ProgramVisible = vs.ProgramVisible;

            EquipmentIndex = vs.EquipmentIndex;
            EquipmentVisible = vs.EquipmentVisible;

            ItemIndex = vs.ItemIndex;
            ItemVisible = vs.ItemVisible;

            DateIndex = vs.DateIndex;
            DateVisible = vs.DateVisible;

            TimeIndex = vs.TimeIndex;
            TimeVisible = vs.TimeVisible;

            OutcomeIndex = vs.OutcomeIndex;
            OutcomeVisible = vs.OutcomeVisible;

            TempIndex = vs.TempIndex;
            TempVisible = vs.TempVisible;

            TempDiffIndex = vs.TempDiffIndex;
            TempDiffVisible = vs.TempDiffVisible;

            ZoneLimitsIndex = vs.ZoneLimitsIndex;
            ZoneLimitsVisible = vs.ZoneLimitsVisible;

            ZoneIndex = vs.ZoneIndex;
            ZoneVisible = vs.ZoneVisible;

            CommentsIndex = vs.CommentsIndex;
            CommentsVisible = vs.CommentsVisible;

            VerifiedByIndex = vs.VerifiedByIndex;
            VerifiedByVisible = vs.VerifiedByVisible;

            QuestionIndex = vs.QuestionIndex;
            QuestionVisible = vs.QuestionVisible;

            AnswerIndex = vs.AnswerIndex;
            AnswerVisible = vs.AnswerVisible;

            QuestionWidth = vs.QuestionWidth;
            AnswerWidth = vs.AnswerWidth;

            GroupEvents = vs.GroupEvents;

            // Both fields already start true, so these two assignments change nothing.
            HideSupervisorData = true;
            ForPublicView = true;

            // Temp fix
            EventNumIndex = 20;
            SeqNumIndex = 21;

            // The two forced values 20 and 21 can collide with other indices. For example, if the
            // user settings hold the fixed layout, CommentsIndex is 20 and VerifiedByIndex is 21,
            // the duplicates fail the check, and every index is reset, leaving EventNumIndex at 1
            // and SeqNumIndex at 3.
            EnsureValidDisplayIndices();
        }

        /// <summary>
        /// Builds a template from the given ViewSettings; isAdminSettings chooses whether
        /// supervisor data and the private view are allowed.
        /// </summary>
        public ReportTemplate(ViewSettings baseSettings, Boolean isAdminSettings = false)
        {
            EventNumIndex = baseSettings.EventNumIndex;
            EventNumVisible = baseSettings.EventNumVisible;

            GroupNumIndex = baseSettings.GroupNumIndex;
            GroupNumVisible = baseSettings.GroupNumVisible;

            SeqNumIndex = baseSettings.SeqNumIndex;
            SeqNumVisible = baseSettings.SeqNumVisible;

            UnitSerialIndex = baseSettings.UnitSerialIndex;
            UnitSerialVisible = baseSettings.UnitSerialVisible;

            UnitNameIndex = baseSettings.UnitNameIndex;
            UnitNameVisible = baseSettings.UnitNameVisible;

            UserIndex = baseSettings.UserIndex;
            UserVisible = baseSettings.UserVisible;

            ProgramGroupIndex = baseSettings.ProgramGroupIndex;
            ProgramGroupVisible = baseSettings.ProgramGroupVisible;

            ProgramIndex = baseSettings.ProgramIndex;
            ProgramVisible = baseSettings.ProgramVisible;

            EquipmentIndex = baseSettings.EquipmentIndex;
            EquipmentVisible = baseSettings.EquipmentVisible;

            ItemIndex = baseSettings.ItemIndex;
            ItemVisible = baseSettings.ItemVisible;

            DateIndex = baseSettings.DateIndex;
            DateVisible = baseSettings.DateVisible;

            TimeIndex = baseSettings.TimeIndex;
            TimeVisible = baseSettings.TimeVisible;

            OutcomeIndex = baseSettings.OutcomeIndex;
            OutcomeVisible = baseSettings.OutcomeVisible;

            TempIndex = baseSettings.TempIndex;
            TempVisible = baseSettings.TempVisible;

            TempDiffIndex = baseSettings.TempDiffIndex;
            TempDiffVisible = baseSettings.TempDiffVisible;

            ZoneLimitsIndex = baseSettings.ZoneLimitsIndex;
            ZoneLimitsVisible = baseSettings.ZoneLimitsVisible;

            ZoneIndex = baseSettings.ZoneIndex;
            ZoneVisible = baseSettings.ZoneVisible;

            CommentsIndex = baseSettings.CommentsIndex;
            CommentsVisible = baseSettings.CommentsVisible;

            VerifiedByIndex = baseSettings.VerifiedByIndex;
            VerifiedByVisible = baseSettings.VerifiedByVisible;

            QuestionIndex = baseSettings.QuestionIndex;
            QuestionVisible = baseSettings.QuestionVisible;

            AnswerIndex = baseSettings.AnswerIndex;
            AnswerVisible = baseSettings.AnswerVisible;

            QuestionWidth = baseSettings.QuestionWidth;
            AnswerWidth = baseSettings.AnswerWidth;

            GroupEvents = baseSettings.GroupEvents;

            // The admin branch sets both flags false, which does change the fields; the other
            // branch assigns true, which leaves the fields as they are but still moves the
            // event-number and sequence-number columns to 20 and 21.
            if (isAdminSettings)
            {
                HideSupervisorData = false;
                ForPublicView = false;
            }
            else
            {
                HideSupervisorData = true;
                ForPublicView = true;
                // temp solution
                EventNumIndex = 20;
                SeqNumIndex = 21;
            }



            // As in the default constructor, a collision with indices 20 or 21 makes the check
            // fail and resets the full layout.
            EnsureValidDisplayIndices();
        }

        /// <summary>
        /// Copies layout and settings from another template. Name is copied, SmallID and ID are
        /// not, and the date range and loaded events start fresh.
        /// </summary>
        public ReportTemplate(ReportTemplate clone, Boolean isReplicating = false)
        {
            Name = clone.Name;
            AutoSave = clone.AutoSave;
            AutoEmail = clone.AutoEmail;
            BaseTypeID = clone.BaseTypeID;
            GroupEvents = clone.GroupEvents;
            // The filter and sort sequences are shared by reference, so in-place edits through
            // UpdateDistinctFilters on either template show up in both.
            FilterSettings = clone.FilterSettings;

            EventNumIndex = clone.EventNumIndex;
            EventNumVisible = clone.EventNumVisible;

            GroupNumIndex = clone.GroupNumIndex;
            GroupNumVisible = clone.GroupNumVisible;

            SeqNumIndex = clone.SeqNumIndex;
            SeqNumVisible = clone.SeqNumVisible;

            UnitSerialIndex = clone.UnitSerialIndex;
            UnitSerialVisible = clone.UnitSerialVisible;

            UnitNameIndex = clone.UnitNameIndex;
            UnitNameVisible = clone.UnitNameVisible;

            UserIndex = clone.UserIndex;
            UserVisible = clone.UserVisible;

            ProgramGroupIndex = clone.ProgramGroupIndex;
            ProgramGroupVisible = clone.ProgramGroupVisible;

            ProgramIndex = clone.ProgramIndex;
            ProgramVisible = clone.ProgramVisible;

            EquipmentIndex = clone.EquipmentIndex;
            EquipmentVisible = clone.EquipmentVisible;

            ItemIndex = clone.ItemIndex;
            ItemVisible = clone.ItemVisible;

            DateIndex = clone.DateIndex;
            DateVisible = clone.DateVisible;

            TimeIndex = clone.TimeIndex;
            TimeVisible = clone.TimeVisible;

            OutcomeIndex = clone.OutcomeIndex;
            OutcomeVisible = clone.OutcomeVisible;

            TempIndex = clone.TempIndex;
            TempVisible = clone.TempVisible;

            TempDiffIndex = clone.TempDiffIndex;
            TempDiffVisible = clone.TempDiffVisible;

            ZoneLimitsIndex = clone.ZoneLimitsIndex;
            ZoneLimitsVisible = clone.ZoneLimitsVisible;

            ZoneIndex = clone.ZoneIndex;
            ZoneVisible = clone.ZoneVisible;

            CommentsIndex = clone.CommentsIndex;
            CommentsVisible = clone.CommentsVisible;

            VerifiedByIndex = clone.VerifiedByIndex;
            VerifiedByVisible = clone.VerifiedByVisible;

            QuestionIndex = clone.QuestionIndex;
            QuestionVisible = clone.QuestionVisible;

            AnswerIndex = clone.AnswerIndex;
            AnswerVisible = clone.AnswerVisible;

            QuestionWidth = clone.QuestionWidth;
            AnswerWidth = clone.AnswerWidth;

            ForPublicView = clone.ForPublicView;
            HideSupervisorData = clone.HideSupervisorData;

            UseVerification = clone.UseVerification;

            ViewScope = clone.ViewScope;
            SortSettings = clone.SortSettings;
            // When replicating, indices are copied exactly as they are, even if they contain
            // duplicates or zeros.
            if (!isReplicating)
                EnsureValidDisplayIndices();
        }


        #endregion

        #region Methods

        /// <summary>
        /// Sets the date range and description for the given scope, loads the matching events, then
        /// rebuilds the view. Each query passes the day after the range end as its upper bound.
        /// </summary>
        public void LoadData(Scope viewScope)
        {
            switch (viewScope)
            {
                case Scope.Day:
                    // Day scope collapses the range to the start day; the description reads
                    // "Today" only when that day equals DateTime.Today, including its time part.
                    DateRangeEnd = DateRangeStart;
                    DateRangeDesc = DateRangeStart == DateTime.Today ? "Today" : DateRangeStart.ToString("ddd, MMM d, yyyy");


                    TTEvents = Repository.Instance.TTDatabase.GetEvents(DateRangeStart, DateRangeEnd.AddDays(1));
                    break;
                case Scope.Week:
                    // Week scope moves the start back to the first day of its fiscal week and
                    // spans seven days, first plus six.
                    DateTime firstDay = DateRangeStart.FirstDayOfFiscalWeek();
                    DateRangeStart = firstDay;
                    DateRangeEnd = firstDay.AddDays(6);
                    DateRangeDesc = firstDay.ToString("ddd MM/dd") + " – " + DateRangeEnd.ToString("ddd MM/dd");

                    TTEvents = Repository.Instance.TTDatabase.GetEvents(firstDay, DateRangeEnd.AddDays(1));
                    break;
                case Scope.Month:
                    // Month scope: starting on the 17th of a 30-day month, the start becomes the
                    // 1st, the end becomes the 30th, and the query bound becomes the 1st of the
                    // next month.
                    DateTime firstOfMonth = DateRangeStart.FirstDayOfMonth();
                    DateRangeStart = firstOfMonth;
                    DateRangeEnd = DateRangeStart.LastDayOfMonth();
                    DateRangeDesc = firstOfMonth.ToString("MMMM, yyyy");

                    TTEvents = Repository.Instance.TTDatabase.GetEvents(firstOfMonth, DateRangeEnd.NextDay());
                    break;
                // Custom scope uses the current start and end as they are and leaves DateRangeDesc
                // unchanged.
                case Scope.Custom:

                    TTEvents = Repository.Instance.TTDatabase.GetEvents(DateRangeStart, DateRangeEnd.NextDay());
                    break;
                // Any other scope loads today only and does not update the range or description.
                default:
                    TTEvents = Repository.Instance.TTDatabase.GetEvents(DateTime.Today, DateTime.Today.AddDays(1));
                    break;
            }


            // Must follow the query so the view is built over the new collection instead of the
            // old one.
            RefreshView();

        }

        /// <summary>
        /// Drops the rows and view; since the TTEvents getter reloads on null, later reads bring
        /// back today's events rather than an empty list.
        /// </summary>
        public void ClearData()
        {
            TTEvents = null;
            GridViewSource = null;
        }

        /// <summary>
        /// Reading TTEvents here can trigger the lazy load of today's events if nothing is loaded.
        /// </summary>
        public void RefreshView()
        {
            GridViewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(TTEvents);

            // Privileged users see every row; other users get the outcome filter, and the view
            // re-evaluates it when the filter is assigned.
            if (!Repository.Instance.IsPrivilegedUser)
                GridViewSource.Filter = ReportViewBaseFilter;
            else
                GridViewSource.Filter = null;
        }

        /// <summary>
        /// View filter for non-privileged users: returns true to keep a row, false to hide it.
        /// </summary>
        public bool ReportViewBaseFilter(object item)
        {
            TTEvent ev = item as TTEvent;
            // Anything that is not a TTEvent, including null, is hidden.
            if (ev == null)
                return false;

            // Filter out excluded events
            return ev.OutcomeID != 60 &&
                ev.OutcomeID != 80 &&
                ev.OutcomeID != 90 &&
                ev.OutcomeID != 100 &&
                ev.OutcomeID != 160 &&
                ev.OutcomeID != 170 &&
                ev.OutcomeID != 180 &&
                ev.OutcomeID != 190 &&
                ev.OutcomeID != 75 &&
                ev.OutcomeID != 106 &&
                ev.OutcomeID != 105;
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Keeps UI subscribers out of serialized data, since the attribute applies to the event's
        /// backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raises only when there are subscribers, so property changes made before any binding
            // exists pass silently.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Checks the 21 column indices and, if any two are equal or any is zero, replaces all of
        /// them with the fixed order 1 to 21. Gaps and values above 21 pass unchanged, so indices 1
        /// to 20 plus 30 are accepted.
        /// </summary>
        public void EnsureValidDisplayIndices()
        {
            List<Int32> indices = new List<Int32>(21)
            {
                EventNumIndex, GroupNumIndex, SeqNumIndex,
                UnitSerialIndex, UnitNameIndex, UserIndex,
                DateIndex, TimeIndex, ItemIndex,
                ProgramGroupIndex, ProgramIndex, EquipmentIndex,
                ZoneIndex, ZoneLimitsIndex, TempIndex,
                OutcomeIndex, TempDiffIndex, CommentsIndex,
                VerifiedByIndex, QuestionIndex, AnswerIndex
            };
            // For example, if both UnitSerialIndex and UnitNameIndex are 5, Distinct leaves 20
            // values, 20 is less than 21, and the reset runs even though only one pair collides.
            if (indices.Distinct().Count() < 21 || indices.Contains(0))
            {
                // We have to fix this case.
                EventNumIndex = 1;
                GroupNumIndex = 2;
                SeqNumIndex = 3;

                UnitSerialIndex = 4;
                UnitNameIndex = 5;

                UserIndex = 6;

                ProgramGroupIndex = 7;
                ProgramIndex = 8;
                EquipmentIndex = 9;

                QuestionIndex = 10;

                ItemIndex = 11;
                DateIndex = 12;
                TimeIndex = 13;

                AnswerIndex = 14;

                OutcomeIndex = 15;
                TempIndex = 16;
                TempDiffIndex = 17;
                ZoneLimitsIndex = 18;
                ZoneIndex = 19;

                CommentsIndex = 20;
                VerifiedByIndex = 21;
            }
        }

        #region IReplicableItem Members

        /// <summary>
        /// Satisfies IReplicableItem by copying through the copy constructor with isReplicating
        /// true, so indices are not validated and SmallID and ID stay 0.
        /// </summary>
        public object Replicate()
        {
            return new ReportTemplate(this, true);
        }

        #endregion

        /// <summary>
        /// For the first filter whose ColumnUniqueName equals colName, swaps each renamed value in
        /// its selection. For example, with selection A and B and a change from A to C, the result
        /// is B and C.
        /// </summary>
        public void UpdateDistinctFilters(String colName, List<ModifiedValue> modifiedValues)
        {
            foreach(FilterSetting col in FilterSettings)
            {
                if(col.ColumnUniqueName == colName)
                {
                    // Changes are applied in list order, so a later change can act on a value
                    // added by an earlier one.
                    foreach(ModifiedValue mod in modifiedValues)
                    {
                        // If we found a value that needs to be replaced
                        if(col.SelectedDistinctValues.RemoveAll(v => v.ToString() == mod.CurrentValue) > 0)
                        {
                            // Add the new value to the selection
                            if(mod.NewValue != null)
                                col.SelectedDistinctValues.Add(mod.NewValue);
                        }
                    }
                    // Only the first matching column is updated; if no column matches, nothing
                    // changes.
                    return;
                }
            }
        }
    }
}
