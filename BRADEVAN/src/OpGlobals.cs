/*
 * Defines two kinds of data. The first is checkable list entries for zones and quarter-hour times,
 * which tell an owner whenever their check state is set. The second is flat [Serializable]
 * "DBReady" copies of groups, checklists, items and report templates, built from their live
 * objects for the database. Each DBReady constructor copies scalar fields straight across, turns
 * item ID collections and settings into byte arrays through Repository.Instance.TTDatabase, and
 * converts Fahrenheit temperatures to Celsius when the admin unit setting is 'F'. Each DBReady
 * type also has an empty constructor for code that fills its properties afterwards.
 */
using System;
using Telerik.Windows.Controls.GridView;
using Address = System.UInt16;
using System.ComponentModel.DataAnnotations;
using System.Resources;
using System.Windows;

namespace BRADEVAN
{
	/// <summary>
	/// A zone entry in a checkable list; toggling IsChecked reports to Owner so it can react to the
	/// new selection.
	/// </summary>
	public class AvailableZone
	{
		/// <summary>
		/// Set by whoever builds the list; while it stays null, IsChecked changes are stored but
		/// nobody is told.
		/// </summary>
		public INotifyCheckedStateChanged Owner;
		private bool isChecked = false;

		public short SmallID
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			// The owner is notified on every assignment, even one that does not change the value,
			// so a refresh can be forced by reassigning the same value.
			set
			{
				isChecked = value;
                if (Owner != null)
                {
					Owner.OnCheckedStateChanged();
                }
			}
		}

        /// <summary>
        /// Returns the owner's AssignedZonesStr rather than this zone's Name, so every zone in the
        /// list shows the owner's combined text; this relies on Owner being a FoodItem.
        /// </summary>
        public override string ToString()
        {
			return (Owner as FoodItem).AssignedZonesStr;
        }
    }

	/// <summary>
	/// A quarter-hour slot in a checkable list; Time packs the hour and the quarter into one short,
	/// and TimeDisplay renders it as 12-hour text.
	/// </summary>
	public class AvailableTime
    {
		/// <summary>
		/// Lazily built cache for TimeDisplay; once filled it is never rebuilt, so a later change
		/// to Time is not reflected unless this is reset through the setter.
		/// </summary>
		private string timeDisplay;
		public INotifyCheckedStateChanged Owner;
		private bool isChecked = false;

		public short Time
		{
			get;
			set;
		}

		/// <summary>
		/// Time is read as hour * 10 + quarter, with quarter 0 to 3. For example, 133 gives hour
		/// 13, shown as 1, and (133 - 130) * 15 = 45, giving "1:45PM"; 0 gives "12:00AM"; 122 stays
		/// at hour 12 and gives "12:30PM".
		/// </summary>
		public string TimeDisplay
		{
			get
			{
				if (timeDisplay == null)
				{
					int hour = Time / 10;
					int hrReal = hour > 12 ? hour - 12 : hour;
					// Hour 0 (midnight) has no 12-hour form from the subtraction above, so it is
					// shown as 12, which gives 12 AM.
					if (hrReal == 0)
					{
						hrReal = 12;
					}
					// The minute part is padded to two digits so quarter 0 shows ":00", not ":0".
					timeDisplay = hrReal.ToString() + ":" +
						((Time - hour * 10) * 15).ToString("00") + (hour >= 12 ? "PM" : "AM");
				}
				return timeDisplay;
			}
			// Assigning a string replaces the computed text; assigning null makes the next get
			// rebuild it from Time.
			set
			{
				timeDisplay = value;
			}
		}

		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				// Like AvailableZone, the owner hears of every assignment, not only real changes.
				isChecked = value;
                if (Owner != null)
                {
					Owner.OnCheckedStateChanged();
                }
			}
		}
	}

	/// <summary>
	/// Types that carry a SmallID implement ITrackSmallID; the Dynamic variants are keyed by
	/// ProgramID instead and do not.
	/// </summary>
	[Serializable]
	public class DBReadyCookingGroup : ITrackSmallID
	{
		public short SmallID { get; set; }
		public string Name { get; set; }
		public byte[] Items { get; set; }

		#region Constructors
		public DBReadyCookingGroup(CookingGroup grp)
		{
			this.SmallID = grp.SmallID;
			this.Name = grp.Name;
			// The group's item collection is stored as one byte blob produced by
			// TTDatabase.SerializeIDArray, not as separate rows.
			this.Items = Repository.Instance.TTDatabase.SerializeIDArray(grp.Items);
		}
		public DBReadyCookingGroup() { }
		#endregion Constructors

	}

	[Serializable]
	public class DBReadyDynamicCookingGroup
	{
		public short ProgramID { get; set; }
		public byte[] Items { get; set; }
		#region Constructors
		public DBReadyDynamicCookingGroup(DynamicCookingGroup group)
		{
			this.ProgramID = group.ProgramID;
			// Same ID-array serialization as DBReadyCookingGroup, keyed by the owning program's
			// ID.
			this.Items = Repository.Instance.TTDatabase.SerializeIDArray(group.Items);
		}
		public DBReadyDynamicCookingGroup() { }
		#endregion Constructors
	}

	[Serializable]
	public class DBReadyDynamicChecklist
	{
		public short ProgramID { get; set; }
		public byte[] Items { get; set; }
		#region Constructors
		public DBReadyDynamicChecklist(DynamicChecklist cklst)
		{
			this.ProgramID = cklst.ProgramID;
			// Checklist items go through the same ID-array serializer as the cooking groups.
			this.Items = Repository.Instance.TTDatabase.SerializeIDArray(cklst.Items);
		}
		public DBReadyDynamicChecklist() { }
		#endregion Constructors
	}

	[Serializable]
	public class DBReadyCookingItem : ITrackSmallID
	{
		public short SmallID { get; set; }
		public short ItemID { get; set; }
		public float MinTargetTemp { get; set; }
		public float MaxTargetTemp { get; set; }

		#region Constructors
		public DBReadyCookingItem(CookingItem cItem)
		{
			this.SmallID = cItem.SmallID;
			this.ItemID = cItem.ItemID;
			// With units 'F' the target is converted with (F - 32) / 1.8, so 165F is stored as
			// about 73.9; with any other unit setting it is copied unchanged.
			this.MinTargetTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (cItem.MinTargetTemp - 32f) / 1.8f : cItem.MinTargetTemp;
			// The maximum target uses the same conversion as the minimum so both limits are stored
			// in the same scale.
			this.MaxTargetTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (cItem.MaxTargetTemp - 32f) / 1.8f : cItem.MaxTargetTemp;
		}
		public DBReadyCookingItem() { }
		#endregion Constructors
	}

	[Serializable]
	public class DBReadyCoolingGroup : ITrackSmallID
	{
		public short SmallID { get; set; }
		public string Name { get; set; }
		public byte FoodTemp { get; set; }
		public float MinStartTemp { get; set; }
		public float Stage1Temp { get; set; }
		public float FinalTemp { get; set; }
		public byte Stage1Hours { get; set; }
		public byte Stage1Mins { get; set; }
		public byte TotalHours { get; set; }
		public byte TotalMins { get; set; }
		public byte[] Items { get; set; }

		#region Constructors
		/// <summary>
		/// The three temperatures follow the same Fahrenheit rule as cooking items, while the stage
		/// and total durations are copied as whole hours and minutes.
		/// </summary>
		public DBReadyCoolingGroup(CoolingGroup grp)
		{
			this.SmallID = grp.SmallID;
			this.Name = grp.Name;
			// FoodTemp is narrowed to a byte, so it carries over intact only for values 0 to 255.
			this.FoodTemp = (byte)grp.FoodTemp;
			// For example, a 135F start temperature becomes (135 - 32) / 1.8 = 57.2.
			this.MinStartTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.MinStartTemp - 32f) / 1.8f : grp.MinStartTemp;
			this.Stage1Temp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.Stage1Temp - 32f) / 1.8f : grp.Stage1Temp;
			this.FinalTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.FinalTemp - 32f) / 1.8f : grp.FinalTemp;
			this.Stage1Hours = grp.Stage1Hours;
			this.Stage1Mins = grp.Stage1Mins;
			this.TotalHours = grp.TotalHours;
			this.TotalMins = grp.TotalMins;
			this.Items = Repository.Instance.TTDatabase.SerializeIDArray(grp.Items);
		}
		public DBReadyCoolingGroup() { }
		#endregion Constructors
	}
	[Serializable]
	public class DBReadyDynamicCoolingGroup
	{
		public short ProgramID { get; set; }
		public byte FoodTemp { get; set; }
		public float MinStartTemp { get; set; }
		public float Stage1Temp { get; set; }
		public float FinalTemp { get; set; }
		public byte Stage1Hours { get; set; }
		public byte Stage1Mins { get; set; }
		public byte TotalHours { get; set; }
		public byte TotalMins { get; set; }
		public byte[] Items { get; set; }

		#region Constructors
		/// <summary>
		/// Mirrors DBReadyCoolingGroup field for field, except that it is keyed by ProgramID and
		/// has no Name.
		/// </summary>
		public DBReadyDynamicCoolingGroup(DynamicCoolingGroup grp)
		{
			this.ProgramID = grp.ProgramID;
			this.FoodTemp = (byte)grp.FoodTemp;
			// The unit check is repeated for each temperature, so all three are read against the
			// same AdminSettings value at construction time.
			this.MinStartTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.MinStartTemp - 32f) / 1.8f : grp.MinStartTemp;
			this.Stage1Temp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.Stage1Temp - 32f) / 1.8f : grp.Stage1Temp;
			this.FinalTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? (grp.FinalTemp - 32f) / 1.8f : grp.FinalTemp;
			this.Stage1Hours = grp.Stage1Hours;
			this.Stage1Mins = grp.Stage1Mins;
			this.TotalHours = grp.TotalHours;
			this.TotalMins = grp.TotalMins;
			this.Items = Repository.Instance.TTDatabase.SerializeIDArray(grp.Items);
		}
		public DBReadyDynamicCoolingGroup() { }
		#endregion Constructors
	}

	/// <summary>
	/// A flat copy of a report layout; each ...Index and ...Visible pair comes straight from the
	/// template, and the filter and sort settings are stored as serialized byte arrays.
	/// </summary>
	[Serializable]
	public class DBReadyReportTemplate : ITrackSmallID
	{
		public short SmallID { get; set; }
		public string Name { get; set; }
		public bool AutoSave { get; set; }
		public bool AutoEmail { get; set; }
		public byte BaseTypeID { get; set; }
		public bool GroupEvents { get; set; }
		public byte[] FilterSettings { get; set; }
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
		/// Unlike the other columns, CategoryVisible has no matching index and is not assigned by
		/// the copying constructor, so it keeps its default of false there.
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
		public bool TempDiffVisible { get; set; }
		public byte CommentsIndex { get; set; }
		public bool CommentsVisible { get; set; }
		public byte VerifiedByIndex { get; set; }
		public bool VerifiedByVisible { get; set; }
		public bool QuestionVisible { get; set; }
		public byte QuestionIndex { get; set; }
		public bool AnswerVisible { get; set; }
		public byte AnswerIndex { get; set; }
		public double QuestionWidth { get; set; }
		public double AnswerWidth { get; set; }
		public int ID { get; set; }
		public bool ForPublicView { get; set; }
		public bool HideSupervisorData { get; set; }
		public bool UseVerification { get; set; }
		public Scope ViewScope { get; set; }
		public byte[] SortSettings { get; set; }

		#region Constructors
		public DBReadyReportTemplate(ReportTemplate template)
		{
			this.SmallID = template.SmallID;
			this.Name = template.Name;
			this.AutoSave = template.AutoSave;
			this.AutoEmail = template.AutoEmail;
			this.BaseTypeID = template.BaseTypeID;
			this.GroupEvents = template.GroupEvents;
			// Filter settings have their own serializer on TTDatabase, separate from the ID-array
			// one the groups use.
			this.FilterSettings = Repository.Instance.TTDatabase.SerializeFilterSettings(template.FilterSettings);
			this.EventNumIndex = template.EventNumIndex;
			this.EventNumVisible = template.EventNumVisible;
			this.GroupNumIndex = template.GroupNumIndex;
			this.GroupNumVisible = template.GroupNumVisible;
			this.SeqNumIndex = template.SeqNumIndex;
			this.SeqNumVisible = template.SeqNumVisible;
			this.UnitSerialIndex = template.UnitSerialIndex;
			this.UnitSerialVisible = template.UnitSerialVisible;
			this.UnitNameIndex = template.UnitNameIndex;
			this.UnitNameVisible = template.UnitNameVisible;
			this.UserIndex = template.UserIndex;
			this.UserVisible = template.UserVisible;
			this.ProgramGroupIndex = template.ProgramGroupIndex;
			this.ProgramGroupVisible = template.ProgramGroupVisible;
			this.ProgramIndex = template.ProgramIndex;
			this.ProgramVisible = template.ProgramVisible;
			this.EquipmentIndex = template.EquipmentIndex;
			this.EquipmentVisible = template.EquipmentVisible;
			this.ItemIndex = template.ItemIndex;
			this.ItemVisible = template.ItemVisible;
			this.DateIndex = template.DateIndex;
			this.DateVisible = template.DateVisible;
			this.TimeIndex = template.TimeIndex;
			this.TimeVisible = template.TimeVisible;
			this.OutcomeIndex = template.OutcomeIndex;
			this.OutcomeVisible = template.OutcomeVisible;
			this.TempIndex = template.TempIndex;
			this.TempVisible = template.TempVisible;
			this.TempDiffIndex = template.TempDiffIndex;
			this.TempDiffVisible = template.TempDiffVisible;
			this.ZoneLimitsIndex = template.ZoneLimitsIndex;
			this.ZoneLimitsVisible = template.ZoneLimitsVisible;
			this.ZoneIndex = template.ZoneIndex;
			this.ZoneVisible = template.ZoneVisible;
			this.CommentsIndex = template.CommentsIndex;
			this.CommentsVisible = template.CommentsVisible;
			this.VerifiedByIndex = template.VerifiedByIndex;
			this.VerifiedByVisible = template.VerifiedByVisible;
			this.QuestionVisible = template.QuestionVisible;
			this.QuestionIndex = template.QuestionIndex;
			this.AnswerVisible = template.AnswerVisible;
			this.AnswerIndex = template.AnswerIndex;
			// The widths are read through .Value, so the template must already have both widths
			// set when it is copied.
			this.QuestionWidth = template.QuestionWidth.Value;
			this.AnswerWidth = template.AnswerWidth.Value;
			this.ID = template.ID;
			this.ForPublicView = template.ForPublicView;
			this.HideSupervisorData = template.HideSupervisorData;
			this.UseVerification = template.UseVerification;
			this.ViewScope = template.ViewScope;
			// Sort settings are serialized last with their own TTDatabase method, like the filter
			// settings above.
			this.SortSettings = Repository.Instance.TTDatabase.SerializeSortSettings(template.SortSettings);
		}
		public DBReadyReportTemplate() { }
		#endregion Constructors
	}
}
