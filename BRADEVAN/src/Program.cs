/*
 * Holds one Program record for data binding: each setter raises PropertyChanged and keeps the
 * display strings AutoResetStr, ProgramElementsStr and ReminderAlarmsStr in step with the values
 * they summarise. Element IDs are looked up in the shared Repository.Instance collections, and the
 * ProgramElements setter drops any ID that no longer resolves, so assigning it both checks and
 * renders the list. That lookup depends on SmallID and ProgramMemberType, so both must be set
 * before ProgramElements, as the constructors and Replicate do. Reminder alarms are kept both as
 * short codes and as ticked entries in a lazily built AvailableTimes list, and isInitialLoad
 * decides which side drives the other.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BRADEVAN
{
  /// <summary>
  /// Besides change notification, the class checks its Name through IDataErrorInfo, copies itself
  /// through IReplicableItem and rebuilds its alarm codes when a child AvailableTime changes
  /// through INotifyCheckedStateChanged.
  /// </summary>
  public class Program : IProgram, INotifyPropertyChanged, IDataErrorInfo, IReplicableItem, INotifyCheckedStateChanged
  {
    /// <summary>
    /// True only while a constructor or Replicate loads alarm codes. In that state, ReminderAlarms
    /// ticks the matching AvailableTimes and OnCheckedStateChanged does nothing, so the ticks are
    /// not written back into ReminderAlarms.
    /// </summary>
    [NonSerialized]
    private bool isInitialLoad;
    /// <summary>
    /// Copied from the assigned ProgramGroup by the GroupID setter, and 0 when there is no group.
    /// The [NonSerialized] attribute leaves it out of serialization.
    /// </summary>
    [NonSerialized]
    private short sortOrder;
    private short smallId;
    private string name;
    private bool load;
    private bool checkOffItems;
    private Choice checkOffItemsChoice;
    private bool autoReset;
    private string autoResetStr;
    private Choice autoResetChoice;
    private MemberType programMemberType;
    /// <summary>
    /// Starts as an empty array, so Length checks work before the first assignment. The
    /// ProgramElements setter replaces it with a filtered array when any ID fails to resolve.
    /// </summary>
    private short[] programElements = new short[0];
    private string programElementsStr;
    private short[] reminderAlarms = new short[0];
    private string reminderAlarmsStr;
    /// <summary>
    /// Left null until AvailableTimes is first read, which then fills it from
    /// GenerateAvailableTimes.
    /// </summary>
    private List<AvailableTime> availableTimes;
    private short groupId;
    /// <summary>
    /// Caches the last resolved group name. The GroupName getter refreshes it on every read.
    /// </summary>
    private string groupName;

    #region Properties

    /// <summary>
    /// Raises no change notification. The GroupID setter overwrites it whenever the group changes.
    /// </summary>
    public short SortOrder
    {
      get => sortOrder;
      set => sortOrder = value;
    }

    public short SmallID
    {
      get => smallId;

      set
      {
        // Every setter below that uses this equality guard returns early on an unchanged value.
        // This stops notification loops between linked properties, such as CheckOffItemsChoice and
        // CheckOffItems.
        if (smallId == value) return;
        smallId = value;

        OnPropertyChanged("SmallID");
      }
    }

    public string Name
    {
      get => name;

      set
      {
        if (name == value) return;
        name = value;

        OnPropertyChanged("Name");
      }
    }

    public bool Load
    {
      get => load;

      set
      {
        if (load == value) return;
        load = value;

        OnPropertyChanged("Load");
      }
    }

    public bool CheckOffItems
    {
      get => checkOffItems;

      set
      {
        if (checkOffItems == value) return;
        checkOffItems = value;

        // Auto reset only shows as "Yes" or "No" while check-off is on. Turning check-off back on
        // restores the text from the stored AutoReset value.
        if (!checkOffItems)
        {
          AutoResetStr = "n/a";
        }
        else
        {
          AutoResetStr = AutoReset ? "Yes" : "No";
        }

        OnPropertyChanged("CheckOffItems");
      }
    }

    public Choice CheckOffItemsChoice
    {
      get => checkOffItemsChoice;

      set
      {
        if (checkOffItemsChoice == value) return;
        checkOffItemsChoice = value;

        // Choice is converted through its underlying value: zero gives false and any nonzero value
        // gives true. The CheckOffItems setter then updates AutoResetStr as well.
        CheckOffItems = Convert.ToBoolean(CheckOffItemsChoice);

        OnPropertyChanged("CheckOffItemsChoice");
      }
    }

    public bool AutoReset
    {
      get => autoReset;

      set
      {
        if (autoReset == value) return;
        autoReset = value;

        // "Yes" needs both flags. Setting AutoReset while CheckOffItems is false writes "No", not
        // the "n/a" that the CheckOffItems setter uses.
        if (value == true && CheckOffItems == true)
        {
          AutoResetStr = "Yes";
        }
        else
        {
          AutoResetStr = "No";
        }

        OnPropertyChanged("AutoReset");
      }
    }

    public string AutoResetStr
    {
      get => autoResetStr;

      set
      {
        if (autoResetStr == value) return;
        autoResetStr = value;

        OnPropertyChanged("AutoResetStr");
      }
    }

    public Choice AutoResetChoice
    {
      get => autoResetChoice;

      set
      {
        if (autoResetChoice == value) return;
        autoResetChoice = value;

        // As with CheckOffItemsChoice, a nonzero Choice maps to true. The AutoReset setter then
        // updates AutoResetStr.
        AutoReset = Convert.ToBoolean(AutoResetChoice);

        OnPropertyChanged("AutoResetChoice");
      }
    }

    public MemberType ProgramMemberType
    {
      get => programMemberType;

      set
      {
        if (programMemberType == value) return;
        programMemberType = value;

        OnPropertyChanged("ProgramMemberType");
      }
    }

    /// <summary>
    /// Assigning the array checks every ID against the repository for the current ProgramMemberType
    /// and builds ProgramElementsStr from the names it finds. IDs that fail are set to -1 in the
    /// assigned array itself, so the caller's array is changed too. Afterwards only positive IDs
    /// are kept in a new array. Group lookups use this.SmallID, so SmallID and ProgramMemberType
    /// must be set first.
    /// </summary>
    public short[] ProgramElements
    {
      get => programElements;

      set
      {
        programElements = value;

        if (programElements != null)
        {
          bool wasElementDeleted = false;
          // Collects the names of resolved elements only, in element order. Elements that failed
          // are left out.
          List<string> elementNames = new List<string>(255);

          switch (programMemberType)
          {
            // Multi programs mix element kinds, and the ID range picks which collection is
            // searched. For example, 2500 is searched among Checklists and 4200 among
            // CoolingGroups. Any ID below 1000, negatives included, is treated as Equipment.
            case MemberType.Multi:
              // Fill elementNames with the names of the elements in the Program.
              for (int i = 0; i < programElements.Length; ++i)
              {
                short id = programElements[i];

                if (id < 1000)
                {
                  // It's an Equipment ID.
                  Equipment equipment = Repository.Instance.Equipment.FirstOrDefault(equip => equip.SmallID == id);

                  if (equipment != null)
                  {
                    elementNames.Add(equipment.Name);
                  }
                  else
                  {
                    // Mark the invalid ID and set the flag saying itemID needs updating.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
                else if (id < 2000)
                {
                  // TiltSet IDs take 1000 - 1999.
                  TiltSet tilt = Repository.Instance.TiltSets.FirstOrDefault(tilt1 => tilt1.SmallID == id);

                  if (tilt != null)
                  {
                    elementNames.Add(tilt.Name);
                  }
                  else
                  {
                    // Mark the invalid ID and set the flag saying itemID needs updating.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
                else if (id < 3000)
                {
                  // Checklist IDs take 2000 - 2999.
                  Checklist checklist = Repository.Instance.Checklists.FirstOrDefault(chklst => chklst.SmallID == id);

                  if (checklist != null)
                  {
                    elementNames.Add(checklist.Name);
                  }
                  else
                  {
                    // Mark the invalid ID and set the flag saying itemID needs updating.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
                else if (id < 4000)
                {
                  // CookingGroup IDs take 3000 - 3999.
                  CookingGroup cookGrp = Repository.Instance.CookingGroups.FirstOrDefault(grp => grp.SmallID == id);

                  if (cookGrp != null)
                  {
                    elementNames.Add(cookGrp.Name);
                  }
                  else
                  {
                    // Mark the invalid ID and set the flag saying itemID needs updating.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
                else
                {
                  // CoolingGroup IDs take 4000+.
                  CoolingGroup coolGrp = Repository.Instance.CoolingGroups.FirstOrDefault(grp => grp.SmallID == id);

                  if (coolGrp != null)
                  {
                    elementNames.Add(coolGrp.Name);
                  }
                  else
                  {
                    // Mark the invalid ID and set the flag saying itemID needs updating.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
              }

              break;
            // A Holding element must be the ItemID of a OneItemGroup owned by this program, and
            // must also be an existing FoodItem.
            case MemberType.Holding:
              List<OneItemGroup> groupList = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == this.SmallID).ToList();

              for (int i = 0; i < programElements.Length; ++i)
              {
                short item = programElements[i];

                OneItemGroup group = groupList.FirstOrDefault(grp => grp.ItemID == item);

                if (group == null)
                {
                  // Group file has no item for the Program.
                  programElements[i] = -1;

                  wasElementDeleted = true;
                }
                else
                {
                  FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == item);

                  if (itm != null)
                  {
                    elementNames.Add(itm.Name);
                  }
                  else
                  {
                    // Item was deleted but not removed from groups file.
                    programElements[i] = -1;

                    // A group whose FoodItem is gone is removed from the repository as well, so
                    // later reads of OneItemGroups no longer list it.
                    Repository.Instance.OneItemGroups.Remove(group);

                    wasElementDeleted = true;
                  }
                }
              }

              break;
            case MemberType.TILT:
              // Find returns only the first tilt group for this program. When there is none, every
              // element is marked invalid.
              DynamicTiltGroup tiltGroupColl = Repository.Instance.DynamicTiltGroups.Find(grp => grp.ProgramID == this.SmallID);

              for (int i = 0; i < programElements.Length; ++i)
              {
                short item = programElements[i];

                if (tiltGroupColl == null || !tiltGroupColl.Items.Contains(item))
                {
                  programElements[i] = -1;

                  wasElementDeleted = true;
                }
                else
                {
                  FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == item);

                  if (itm != null)
                  {
                    elementNames.Add(itm.Name);
                  }
                  else
                  {
                    // Invalid ID - perhaps some food items were deleted, or maybe it was a brand new file with invalid data in it.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
              }

              break;
            case MemberType.Question:
              // Question elements are ChecklistItem IDs, and they must appear in this program's
              // DynamicChecklist.
              DynamicChecklist groupInstance = Repository.Instance.DynamicChecklists.Find(grp => grp.ProgramID == this.SmallID);

              for (int i = 0; i < programElements.Length; ++i)
              {
                short item = programElements[i];

                if (groupInstance == null || !groupInstance.Items.Contains(item))
                {
                  programElements[i] = -1;

                  wasElementDeleted = true;
                }
                else
                {
                  ChecklistItem itm = Repository.Instance.ChecklistItems.FirstOrDefault(it => it.SmallID == item);

                  if (itm != null)
                  {
                    elementNames.Add(itm.Name);
                  }
                  else
                  {
                    // Invalid ID - perhaps some checklist items were deleted, or maybe it was a brand new file with invalid data in it.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
              }
              break;
            case MemberType.Cooking:
              // Cooking elements are CookingItem IDs, not FoodItem IDs. The shown name comes from
              // the FoodItem that each CookingItem points to through ItemID. Unlike the other
              // group types, membership in the cooking group's Items is not checked; only the
              // group's existence is.
              DynamicCookingGroup cookGroup = Repository.Instance.DynamicCookingGroups.Find(grp => grp.ProgramID == this.SmallID);

              for (int i = 0; i < programElements.Length; ++i)
              {
                if (cookGroup == null)
                {
                  programElements[i] = -1;

                  wasElementDeleted = true;
                }
                else
                {
                  short item = programElements[i];

                  // Find the CookingItem.
                  CookingItem cookItem = Repository.Instance.CookingItems.FirstOrDefault(it => it.SmallID == item);

                  if (cookItem != null)
                  {
                    // Find the FoodItem it points to.
                    FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == cookItem.ItemID);

                    // Check if the FoodItem pointed to is valid.
                    if (itm != null)
                    {
                      elementNames.Add(itm.Name);
                    }
                    else
                    {
                      // FoodItem was deleted but was still in these newer files.
                      Repository.Instance.CookingItems.Remove(cookItem);

                      programElements[i] = -1;

                      wasElementDeleted = true;
                    }
                  }
                  else
                  {
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
              }

              break;
            case MemberType.Cooling:
              DynamicCoolingGroup coolGroup = Repository.Instance.DynamicCoolingGroups.Find(grp => grp.ProgramID == this.SmallID);

              for (int i = 0; i < programElements.Length; ++i)
              {
                short item = programElements[i];

                if (coolGroup == null || !coolGroup.Items.Contains(item))
                {
                  programElements[i] = -1;

                  wasElementDeleted = true;
                }
                else
                {
                  FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == item);

                  if (itm != null)
                  {
                    elementNames.Add(itm.Name);
                  }
                  else
                  {
                    // Invalid ID - perhaps some food items were deleted, or maybe it was a brand new file with invalid data in it.
                    programElements[i] = -1;

                    wasElementDeleted = true;
                  }
                }
              }

              break;
          }

          // Built before invalid entries are filtered out. This is safe because failed elements
          // never added a name.
          ProgramElementsStr = string.Join(", ", elementNames.ToArray());

          if (wasElementDeleted == true)
          {
            // Drops the -1 markers. Zero or other non-positive IDs in the input are removed here
            // too.
            programElements = programElements.Where(eid => eid > 0).ToArray();
          }
        }

        // Raised even when value is null. In that case no checks run and ProgramElementsStr keeps
        // its old text.
        OnPropertyChanged("ProgramElements");
        OnPropertyChanged("ProgramElementsStr");
      }
    }

    public string ProgramElementsStr
    {
      get => programElementsStr;

      set
      {
        programElementsStr = value;

        OnPropertyChanged("ProgramElementsStr");
      }
    }

    /// <summary>
    /// Stores the alarm codes and rebuilds ReminderAlarmsStr from the AvailableTimes whose Time
    /// matches a code. Codes with no matching time are dropped from the text but kept in the array.
    /// No notification is raised for ReminderAlarms itself, only for the string.
    /// </summary>
    public short[] ReminderAlarms
    {
      get => reminderAlarms;

      set
      {
        reminderAlarms = value;

        if (reminderAlarms != null)
        {
          // Reading AvailableTimes here can build the list for the first time. Entries keep list
          // order, not the order of reminderAlarms.
          List<AvailableTime> checkedTimes = AvailableTimes.Where(item =>
                                                                    Array.Exists(reminderAlarms,
                                                                                 timeCode => timeCode == item.Time))
                                                           .ToList();

          // Only during a load are the matching times ticked. At other times the ticks are already
          // the source of the codes (see OnCheckedStateChanged). Times that are not in the array
          // are never unticked here.
          if (isInitialLoad == true)
          {
            // Check only the available times that are in the file.
            foreach (AvailableTime time in checkedTimes)
            {
              time.IsChecked = true;
            }
          }

          ReminderAlarmsStr = string.Join(", ", checkedTimes.Select(time => time.TimeDisplay).ToArray());
        }
      }
    }

    public string ReminderAlarmsStr
    {
      get => reminderAlarmsStr;

      set
      {
        reminderAlarmsStr = value;

        OnPropertyChanged("ReminderAlarmsStr");
      }
    }

    public List<AvailableTime> AvailableTimes
    {
      get
      {
        if (availableTimes == null)
        {
          availableTimes = GenerateAvailableTimes();
        }

        return availableTimes;
      }

      set => availableTimes = value;
    }

    public short GroupID
    {
      get => groupId;

      set
      {
        groupId = value;

        // An ID that matches no ProgramGroup is reset to 0, together with SortOrder, so the
        // program falls back to unassigned. For example, if GroupID is set to 7 and no group 7
        // exists, GroupID reads 0 and GroupName reads "(Unassigned)".
        if (groupId > 0)
        {
          ProgramGroup grp = Repository.Instance.ProgramGroups.FirstOrDefault(g => g.SmallID == groupId);

          if (grp != null)
          {
            SortOrder = grp.SortOrder;
          }
          else
          {
            SortOrder = groupId = 0;
          }
        }
        else
        {
          SortOrder = 0;
        }

        // GroupName is also notified because its getter derives its value from groupId.
        OnPropertyChanged("GroupID");
        OnPropertyChanged("GroupName");
      }
    }

    public string GroupName
    {
      get
      {
        // If groupId is positive but the group is not found, the cached groupName is returned
        // unchanged.
        if (groupId > 0)
        {
          ProgramGroup grp = Repository.Instance.ProgramGroups.FirstOrDefault(g => g.SmallID == groupId);

          if (grp != null)
          {
            groupName = grp.Name;
          }
        }
        else
        {
          groupName = "(Unassigned)";
        }

        return groupName;
      }

      set
      {
        if (groupName == value) return;
        groupName = value;

        OnPropertyChanged("GroupName");
      }
    }

    /// <summary>
    /// LoadOnAllUnits takes precedence: a group with that flag reports All_Devices even if it also
    /// lists serial numbers. A missing group, no group (GroupID 0) or an empty UnitSerialNums gives
    /// Not_Loading.
    /// </summary>
    public GroupLoadingCode GroupLoading
    {
      get
      {
        if (GroupID > 0)
        {
          ProgramGroup grp = Repository.Instance.ProgramGroups.FirstOrDefault(g => g.SmallID == GroupID);

          if (grp?.LoadOnAllUnits ?? false)
          {
            return GroupLoadingCode.All_Devices;
          }
        }

        if (GroupID > 0)
        {
          ProgramGroup grp = Repository.Instance.ProgramGroups.FirstOrDefault(g => g.SmallID == GroupID);

          if (!string.IsNullOrEmpty(grp?.UnitSerialNums))
          {
            return GroupLoadingCode.Certain_Devices;
          }
        }

        return GroupLoadingCode.Not_Loading;
      }
    }
    #endregion

    /// <summary>
    /// Used for manual test .brd programs.
    /// </summary>
    /// <param name="smallId"></param>
    /// <param name="name"></param>
    /// <param name="load"></param>
    /// <param name="checkOffItems"></param>
    /// <param name="autoReset"></param>
    /// <param name="programMemberType"></param>
    /// <param name="progElementIds"></param>
    /// <param name="alarmTimes"></param>
    /// <param name="groupId"></param>
    public Program(short smallId, string name, bool load, bool checkOffItems, bool autoReset, byte programMemberType, short[] progElementIds, short[] alarmTimes, short groupId)
    {
      // Set first so that the ReminderAlarms assignment below ticks the matching AvailableTimes
      // and OnCheckedStateChanged does not write back while loading.
      isInitialLoad = true;

      // SmallID and ProgramMemberType are assigned before ProgramElements because the element
      // check uses both.
      SmallID = smallId;
      Name = name;
      Load = load;
      CheckOffItems = checkOffItems;
      // CheckOffItems is already set, so this only stores the Choice. The guard in the
      // CheckOffItems setter turns the repeated assignment into a no-op.
      CheckOffItemsChoice = (Choice)Convert.ToByte(checkOffItems);
      AutoReset = autoReset;
      AutoResetChoice = (Choice)Convert.ToByte(autoReset);
      ProgramMemberType = (MemberType)programMemberType;
      ProgramElements = progElementIds;

      // Overrides the text set by the setters above, and uses "–" for a program without check-off.
      if (checkOffItems == true)
      {
        AutoResetStr = autoReset ? "Yes" : "No";
      }
      else
      {
        AutoResetStr = "–";
      }

      ReminderAlarms = alarmTimes;
      GroupID = groupId;

      isInitialLoad = false;
    }

    /// <summary>
    /// Unlike the other constructor, this leaves isInitialLoad false and takes a fresh SmallID from
    /// ProgIDMonitor. Load stays false when 15 or more programs are already loaded.
    /// </summary>
    public Program()
    {
      // New Programs start out loaded unless the maximum number of Programs is already loaded.
      if (Repository.Instance.Programs.Where(p => p.Load == true).Count() < 15)
      {
        Load = true;
      }

      SmallID = Repository.Instance.ProgIDMonitor.GetNextID();
      ProgramMemberType = MemberType.Holding;
    }

    /// <summary>
    /// Rebuilds ProgramElements from the repository's group records for Holding, TILT, Cooking and
    /// Cooling programs, keeping only IDs that still resolve. For the last three types, when a
    /// program owns several groups, only the first is kept and the rest are removed from the
    /// repository. When there are none, the method returns early and leaves both elements and Load
    /// unchanged. Any other type only gets the empty-list check at the end.
    /// </summary>
    public void UpdateItemTypeProgElems()
    {
      if (ProgramMemberType == MemberType.Holding)
      {
        // Holding programs have no early return: with no groups, the elements become empty and
        // Load is switched off below.
        List<OneItemGroup> groupList = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == this.SmallID).ToList();
        List<short> itemsList = new List<short>(groupList.Count);

        for (int i = 0; i < groupList.Count; ++i)
        {
          FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == groupList[i].ItemID);

          // Only add items that still exist as deleted (un-updated) ID's may be here
          if (itm != null)
          {
            itemsList.Add(itm.SmallID);
          }
        }

        // Assigning through the setter runs the element check again and refreshes
        // ProgramElementsStr.
        ProgramElements = itemsList.ToArray();
      }
      else if (ProgramMemberType == MemberType.TILT)
      {
        List<DynamicTiltGroup> tiltGroupColl = Repository.Instance.DynamicTiltGroups.Where(grp => grp.ProgramID == this.SmallID).ToList();

        if (tiltGroupColl.Count == 0)
        {
          return;
        }
        else if (tiltGroupColl.Count > 1)
        {
          // Remove used group(s).
          for (int i = 1; i < tiltGroupColl.Count; ++i)
          {
            Repository.Instance.DynamicTiltGroups.Remove(tiltGroupColl[i]);
          }

          // Trim any extra used groups from the list.
          tiltGroupColl.RemoveRange(1, tiltGroupColl.Count - 1);
        }

        // There is now the correct number of groups in tiltGroupColl.
        List<short> itemsList = new List<short>(tiltGroupColl[0].Items.Length);

        for (int i = 0; i < tiltGroupColl[0].Items.Length; ++i)
        {
          FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == tiltGroupColl[0].Items[i]);

          if (itm != null)
          {
            itemsList.Add(itm.SmallID);
          }
        }

        ProgramElements = itemsList.ToArray();
      }
      else if (ProgramMemberType == MemberType.Cooking)
      {
        List<DynamicCookingGroup> cookingGroupColl = Repository.Instance.DynamicCookingGroups.Where(grp => grp.ProgramID == this.SmallID).ToList();

        if (cookingGroupColl.Count == 0)
        {
          return;
        }
        else if (cookingGroupColl.Count > 1)
        {
          // Remove used group(s).
          for (int i = 1; i < cookingGroupColl.Count; ++i)
          {
            Repository.Instance.DynamicCookingGroups.Remove(cookingGroupColl[i]);
          }

          // Trim any extra used groups from the list.
          cookingGroupColl.RemoveRange(1, cookingGroupColl.Count - 1);
        }

        // There is now the correct number of groups in cookingGroupColl.
        List<short> itemsList = new List<short>(cookingGroupColl[0].Items.Length);

        for (int i = 0; i < cookingGroupColl[0].Items.Length; ++i)
        {
          // Cooking elements stay CookingItem IDs here, matching what the Cooking case of the
          // ProgramElements setter expects.
          CookingItem itm = Repository.Instance.CookingItems.FirstOrDefault(it => it.SmallID == cookingGroupColl[0].Items[i]);

          if (itm != null)
          {
            itemsList.Add(itm.SmallID);
          }
        }

        ProgramElements = itemsList.ToArray();
      }
      else if (ProgramMemberType == MemberType.Cooling)
      {
        List<DynamicCoolingGroup> coolingGroupColl = Repository.Instance.DynamicCoolingGroups.Where(grp => grp.ProgramID == this.SmallID).ToList();

        if (coolingGroupColl.Count == 0)
        {
          return;
        }
        else if (coolingGroupColl.Count > 1)
        {
          // Remove used group(s).
          for (int i = 1; i < coolingGroupColl.Count; ++i)
          {
            Repository.Instance.DynamicCoolingGroups.Remove(coolingGroupColl[i]);
          }

          // Trim any extra used groups from the list.
          coolingGroupColl.RemoveRange(1, coolingGroupColl.Count - 1);
        }

        List<short> itemsList = new List<short>(coolingGroupColl[0].Items.Length);

        for (int i = 0; i < coolingGroupColl[0].Items.Length; ++i)
        {
          FoodItem itm = Repository.Instance.Items.FirstOrDefault(it => it.SmallID == coolingGroupColl[0].Items[i]);

          if (itm != null)
          {
            itemsList.Add(itm.SmallID);
          }
        }

        ProgramElements = itemsList.ToArray();
      }

      // A program left with no elements cannot stay loaded.
      if (ProgramElements.Length == 0)
      {
        Load = false;
      }
    }

    /// <summary>
    /// Works like UpdateItemTypeProgElems for Question programs. It keeps the first
    /// DynamicChecklist owned by this program, removes the rest from the repository, and reloads
    /// ProgramElements from the ChecklistItem IDs that still exist.
    /// </summary>
    public void UpdateQuestionTypeProgElems()
    {
      if (ProgramMemberType == MemberType.Question)
      {
        List<DynamicChecklist> groupList = Repository.Instance.DynamicChecklists.Where(grp => grp.ProgramID == this.SmallID).ToList();

        if (groupList.Count == 0)
        {
          return;
        }
        else if (groupList.Count > 1)
        {
          // Remove used group(s).
          for (int i = 1; i < groupList.Count; ++i)
          {
            Repository.Instance.DynamicChecklists.Remove(groupList[i]);
          }

          // Trim any extra used groups from the list.
          groupList.RemoveRange(1, groupList.Count - 1);
        }

        // There is now the correct number of groups in groupList.
        const int ID_IDX = 0; // Only one checklist should ever be in the list.
        List<short> itemsList = new List<short>(groupList[ID_IDX].Items.Length);

        for (int i = 0; i < groupList[ID_IDX].Items.Length; ++i)
        {
          ChecklistItem itm = Repository.Instance.ChecklistItems.FirstOrDefault(it => it.SmallID == groupList[ID_IDX].Items[i]);

          if (itm != null)
          {
            itemsList.Add(itm.SmallID);
          }
        }

        ProgramElements = itemsList.ToArray();
      }

      if (ProgramElements.Length == 0)
      {
        Load = false;
      }
    }

    /// <summary>
    /// Builds 96 entries, one for each pair of an outer index i from 0 to 23 and an inner index j
    /// from 0 to 3, with the code i * 10 + j. For example, i = 13 and j = 2 give 132. Each entry is
    /// given this Program as its Owner.
    /// </summary>
    private List<AvailableTime> GenerateAvailableTimes()
    {
      // Populate all the available alarm times.
      List<AvailableTime> availList = new List<AvailableTime>(25);

      for (int i = 0; i < 24; ++i)
      {
        for (int j = 0; j < 4; ++j)
        {
          int timeCode = (i * 10) + j;

          availList.Add(new AvailableTime { Time = (short)timeCode, Owner = this });
        }
      }

      return availList;
    }

    #region INotifyPropertyChanged and custom OnCheckedStateChanged.
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Execute when IsCheckedOrNot state changes in any of the child AvailableTime objects.
    /// </summary>
    public void OnCheckedStateChanged()
    {
      if (isInitialLoad == false)
      {
        // Rebuilds the codes from all ticked times in ascending order. With isInitialLoad false,
        // the setter then only refreshes ReminderAlarmsStr and does not tick anything.
        ReminderAlarms = AvailableTimes.Where(time => time.IsChecked == true).Select(time => time.Time).OrderBy(time => time).ToArray();
      }
    }
    #endregion

    #region IDataErrorInfo
    #region IDataErrorInfoImplementation
    /// <summary>
    /// Only Name is checked: null, empty or whitespace reports "Required", and every other property
    /// reports no error.
    /// </summary>
    public string this[string propertyName]
    {
      get
      {
        switch (propertyName)
        {
          case "Name":
            return string.IsNullOrWhiteSpace(Name) ? "Required" : null;
          default:
            return null;
        }
      }
    }

    public string Error => null;
    #endregion
    #endregion

    #region IReplicableItem
    /// <summary>
    /// Creates a new Program with the next SmallID and copies this program's settings. The copy is
    /// always unloaded and its name gets "(2)" appended. The repository group records for the
    /// member type are duplicated under the new ID before the elements are assigned, so the element
    /// check in the ProgramElements setter finds the copied groups. A Cooking program also gets
    /// fresh CookingItems, so the copy owns separate item records.
    /// </summary>
    public object Replicate()
    {
      Program newProg = new Program();
      newProg.Name = Name + "(2)";
      newProg.Load = false;
      newProg.CheckOffItems = CheckOffItems;
      newProg.CheckOffItemsChoice = (Choice)Convert.ToByte(CheckOffItems);
      newProg.AutoReset = AutoReset;
      newProg.AutoResetChoice = (Choice)Convert.ToByte(AutoReset);
      newProg.ProgramMemberType = ProgramMemberType;

      short[] tempIdColl = new short[0]; // Element IDs for a replicated Cooking program.

      if (ProgramMemberType == MemberType.Holding)
      {
        List<OneItemGroup> oldGrpColl = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == SmallID).ToList();
        List<OneItemGroup> newGrpColl = new List<OneItemGroup>();

        for (int i = 0, length = oldGrpColl.Count; i < length; ++i)
        {
          OneItemGroup oldGrp = oldGrpColl[i];

          // The new OneItemGroup's first argument is the position i in the list of this program's
          // groups, counted from 0.
          newGrpColl.Add(new OneItemGroup((short)i, newProg.SmallID, oldGrp.ItemID, oldGrp.TempZoneID));
        }

        Repository.Instance.OneItemGroups.AddRange(newGrpColl);
      }
      else if (ProgramMemberType == MemberType.TILT)
      {
        DynamicTiltGroup oldGroup = Repository.Instance.DynamicTiltGroups.Find(grp => grp.ProgramID == SmallID);

        if (oldGroup != null)
        {
          DynamicTiltGroup newGroup = new DynamicTiltGroup
          {
            ProgramID = newProg.SmallID,
            MinInitialTemp = oldGroup.MinInitialTemp,
            MaxInitialTemp = oldGroup.MaxInitialTemp,
            Hours = oldGroup.Hours,
            Mins = oldGroup.Mins,
            Items = oldGroup.Items
          };

          Repository.Instance.DynamicTiltGroups.Add(newGroup);
        }
      }
      else if (ProgramMemberType == MemberType.Question)
      {
        DynamicChecklist oldGroup = Repository.Instance.DynamicChecklists.Find(grp => grp.ProgramID == SmallID);

        if (oldGroup != null)
        {
          DynamicChecklist newGroup = new DynamicChecklist(newProg.SmallID, oldGroup.Items?.ToArray());

          Repository.Instance.DynamicChecklists.Add(newGroup);
        }
      }
      else if (programMemberType == MemberType.Cooking)
      {
        DynamicCookingGroup groupToReplicate = Repository.Instance.DynamicCookingGroups.Find(grp => grp.ProgramID == SmallID);

        if (groupToReplicate != null)
        {
          List<short> newItemIdColl = new List<short>(groupToReplicate.Items.Length);
          List<CookingItem> newCookItemColl = new List<CookingItem>(50);

          // The cooking group's items point to cooking items, so those must be copied as well.
          for (int i = 0; i < groupToReplicate.Items.Length; ++i)
          {
            CookingItem cookingItem = Repository.Instance.CookingItems.FirstOrDefault(itm => itm.SmallID == groupToReplicate.Items[i]);

            if (cookingItem != null)
            {
              // Copy cooking item and store its new ID.
              CookingItem newCookingItem = new CookingItem();
              // Only ItemID and the two target temperatures are carried over. The new item's own
              // SmallID, read below, is whatever the CookingItem constructor assigns.
              newCookingItem.ItemID = cookingItem.ItemID;
              newCookingItem.MinTargetTemp = cookingItem.MinTargetTemp;
              newCookingItem.MaxTargetTemp = cookingItem.MaxTargetTemp;

              newCookItemColl.Add(newCookingItem);
              newItemIdColl.Add(newCookingItem.SmallID);
            }
          }

          // The new CookingItems must be in the repository before the elements are assigned below.
          // Otherwise the Cooking check in the ProgramElements setter would not find them and
          // would drop every element.
          Repository.Instance.CookingItems.AddRange(newCookItemColl);

          // Copy dynamic cooking group now that the new IDs have been saved to a list.
          DynamicCookingGroup newGroup = new DynamicCookingGroup(newProg.SmallID, newItemIdColl.ToArray());

          Repository.Instance.DynamicCookingGroups.Add(newGroup);

          // Keep the new cooking item IDs for the new Program's elements.
          tempIdColl = newItemIdColl.ToArray();
        }
      }
      else if (ProgramMemberType == MemberType.Cooling)
      {
        DynamicCoolingGroup oldGroup = Repository.Instance.DynamicCoolingGroups.Find(grp => grp.ProgramID == SmallID);

        if (oldGroup != null)
        {
          DynamicCoolingGroup newGroup = new DynamicCoolingGroup
          {
            ProgramID = newProg.SmallID,
            FoodTemp = oldGroup.FoodTemp,
            MinStartTemp = oldGroup.MinStartTemp,
            Stage1Temp = oldGroup.Stage1Temp,
            FinalTemp = oldGroup.FinalTemp,
            Stage1Hours = oldGroup.Stage1Hours,
            Stage1Mins = oldGroup.Stage1Mins,
            TotalHours = oldGroup.TotalHours,
            TotalMins = oldGroup.TotalMins,
            Items = oldGroup.Items
          };

          Repository.Instance.DynamicCoolingGroups.Add(newGroup);
        }
      }

      // ProgramElements is assigned only after the groups are added, because the setter looks them
      // up by newProg.SmallID.
      if (ProgramMemberType == MemberType.Cooking)
      {
        // Cooking Programs get the copied cooking item IDs.
        newProg.ProgramElements = tempIdColl;
      }
      else
      {
        // All other Program types get a copy of the original element IDs.
        newProg.ProgramElements = ProgramElements?.ToArray();
      }

      // Treated as newProg's initial load, so this rebuilds ReminderAlarmsStr and ticks the
      // matching times in newProg's own AvailableTimes.
      newProg.isInitialLoad = true;
      newProg.ReminderAlarms = ReminderAlarms;
      newProg.isInitialLoad = false;
      // Assigned last. The setter copies SortOrder from the group and resets both to 0 if the
      // group no longer exists.
      newProg.GroupID = GroupID;

      return newProg;
    }
    #endregion
  }
}
