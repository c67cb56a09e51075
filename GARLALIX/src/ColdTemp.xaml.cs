using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using BRADEVAN;

namespace GARLALIX
{
	public partial class TempTaking : Page
	{
		#region Programs ScheduleView Methods . . .
		/* ********************************************************************
		Normally the ContextMenu for a RadScheduleView opens with a right-click
		while an appointment is selected. But beginning with 2012 Q3 SP1, you can 
		set the ContextMenu's IsOpen property to True and the ContextMenu stays
		open while appointments are selected, so the following code checks whether
		the clicked element is an AppointmentItem or not and which context menu 
		commands should be enabled and visible.
		******************************************************************** */
		private void ProgramsScheduleViewContextMenu_Opening(object sender, RadRoutedEventArgs e)
		{
			// Show the context menu if an appointment is selected.
			RadContextMenu contextMenu = sender as RadContextMenu;
			if (contextMenu == null) return;

			// Did the user right-click on a TimeRulerMonthViewItem?
			TimeRulerMonthViewItem rulerMonthViewItem = contextMenu.GetClickedElement<TimeRulerMonthViewItem>();
			if (rulerMonthViewItem != null)
			{
				// Yes, so get the DateTime value of the clicked item . . .
				Telerik.Windows.Controls.ScheduleView.TimerRulerItemProxy proxy = (rulerMonthViewItem.Content as Telerik.Windows.Controls.ScheduleView.TimerRulerItemProxy);
				if (proxy == null) return;
				DateTime selectedDay = proxy.DateTime;
				// The week is the fiscal week containing the clicked day, covering weekStart
				// through the sixth day after it, both included.
				DateTime weekStart = selectedDay.FirstDayOfFiscalWeek();

				// Set the Selected Slot to the Selected Day
				ProgramsScheduleView.SelectedSlot = new Telerik.Windows.Controls.ScheduleView.Slot(selectedDay, selectedDay.AddDays(1));

				// Are there any programs on the Selected Day?
				IEnumerable<CalendarProgram> progsOnSelectedDay = Repository.Instance.CalendarPrograms.Where(p => p.Date == selectedDay);

				// Are there any programs in the Selected Week?
				IEnumerable<CalendarProgram> progsInSelectedWeek = Repository.Instance.CalendarPrograms.Where(p => p.Date >= weekStart && p.Date <= weekStart.AddDays(6));
				bool thereAreProgsOnSelectedDay = (progsOnSelectedDay.Count() > 0);
				bool thereAreProgsInSelectedWeek = (progsInSelectedWeek.Count() > 0);
				
				// The menu stays hidden on a day header when the day and week are empty and
				// nothing has been copied.
				if (thereAreProgsOnSelectedDay || thereAreProgsInSelectedWeek || calProgramClipboard.Count > 0)
				{
					if (thereAreProgsOnSelectedDay) MnuItmCopyDay.Visibility = Visibility.Visible;
					else MnuItmCopyDay.Visibility = Visibility.Collapsed;

					if (thereAreProgsInSelectedWeek) MnuItmCopyWeek.Visibility = Visibility.Visible;
					else MnuItmCopyWeek.Visibility = Visibility.Collapsed;

					if (calProgramClipboard.Count > 0) MnuItmPaste.Visibility = Visibility.Visible;
					else MnuItmPaste.Visibility = Visibility.Collapsed;

					MnuItmCopy.Visibility = Visibility.Collapsed;
					MnuItmLoad.Visibility = Visibility.Collapsed;

					contextMenu.Visibility = Visibility.Visible;
				}
				else contextMenu.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Did the user right-click on an AppointmentItem?
				AppointmentItem appointmentItem = contextMenu.GetClickedElement<AppointmentItem>();
				if (appointmentItem != null)
				{
					// Yes, so get the selected item . . .
					CalendarProgram clickedItem = appointmentItem.Appointment as CalendarProgram;
					if (clickedItem == null) return;

					// The first context menu entry is taken as the Load toggle.
					RadMenuItem item = contextMenu.Items[0] as RadMenuItem;
					if (item != null && clickedItem.Load == true)
					{
						// The handler is taken off while the box is set from code, so opening the
						// menu does not run the load-limit check or mark the view dirty.
						item.Checked -= RadMenuItem_Checked;
						item.IsChecked = true; // check it
						item.Checked += RadMenuItem_Checked; // add the event handler back
					}
					else item.IsChecked = false;
					contextMenu.Visibility = Visibility.Visible;
					MnuItmCopy.Visibility = Visibility.Visible;
					MnuItmLoad.Visibility = Visibility.Visible;
					MnuItmCopyDay.Visibility = Visibility.Collapsed;
					MnuItmCopyWeek.Visibility = Visibility.Collapsed;
					MnuItmPaste.Visibility = Visibility.Collapsed;
				}
				else if ((ProgramsScheduleView.SelectedSlot != null) && calProgramClipboard.Count > 0)
				{
					contextMenu.Visibility = Visibility.Visible;
					MnuItmCopy.Visibility = Visibility.Collapsed;
					MnuItmLoad.Visibility = Visibility.Collapsed;
					MnuItmCopyDay.Visibility = Visibility.Collapsed;
					MnuItmCopyWeek.Visibility = Visibility.Collapsed;
					MnuItmPaste.Visibility = Visibility.Visible;
				}
				else contextMenu.Visibility = Visibility.Collapsed;
			}
		}

		private void RadMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			// Load = True
			// Get the clicked CalendarProgram.
			AppointmentItem appointmentItem = ProgramsScheduleViewContextMenu.GetClickedElement<AppointmentItem>();
			if (appointmentItem == null) return;
			CalendarProgram prog = appointmentItem.Appointment as CalendarProgram;
			if (prog == null) return;

			// Check to see if there are already loaded programs for this date.
			var calProgsOnSameDate = Repository.Instance.CalendarPrograms.Where(cp => cp.Date == prog.Date && cp.Load == true);
			int calProgsOnSameDateCount = calProgsOnSameDate.Count();
			// Only programs already set to Load on this date count, so this allows at most 15
			// loaded programs per day; the new one makes the fifteenth at most.
			if (calProgsOnSameDateCount < 15)
			{
				if (ProgramsScheduleView.BeginEdit(prog))
				{
					prog.Load = true;
					ProgramsScheduleView.Commit();
				}
				// Set even if BeginEdit fails and Load is left unchanged.
				ScheduleViewIsDirty = true;
			}
			else
			{
				// Show a message telling user that the item could not be loaded
				MyMessageBox.Show("The maximum number of programs that can be assigned\n to any day is " + 15.ToString() + ". The limit for this date has been reached.", "Unable to Load", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void RadMenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			AppointmentItem appointmentItem = ProgramsScheduleViewContextMenu.GetClickedElement<AppointmentItem>();
			if (appointmentItem == null) return;

			// Set the clicked item to Load = False
			CalendarProgram clickedItem = appointmentItem.Appointment as CalendarProgram;
			if (clickedItem != null)
			{
				if (ProgramsScheduleView.BeginEdit(clickedItem))
				{
					clickedItem.Load = false;
					ProgramsScheduleView.Commit();
				}
				ScheduleViewIsDirty = true;
			}
		}

		private void MnuItmCopy_Click(object sender, RadRoutedEventArgs e)
		{
			// copyScope decides where Paste puts the programs, so it is set even when nothing gets
			// copied.
			copyScope = 0x00; // 0x00 = appointment, 0x01 = day, 0x02 = week
			var selectedItems = ProgramsScheduleView.SelectedAppointments;
			if (selectedItems != null)
			{
				// The clipboard is cleared only when a selection exists, so a null selection keeps
				// the earlier contents.
				calProgramClipboard.Clear();
				calProgramClipboard.AddRange(selectedItems.OfType<CalendarProgram>());
			}
		}
		private void MnuItmCopyDay_Click(object sender, RadRoutedEventArgs e)
		{
			copyScope = 0x01; // 0x00 = appointment, 0x01 = day, 0x02 = week
			Telerik.Windows.Controls.ScheduleView.Slot selectedSlot = ProgramsScheduleView.SelectedSlot;
			if (selectedSlot != null)
			{
				// Matches programs whose Date equals the slot start exactly, so the slot must
				// begin at midnight of the day.
				var progsToCopy = Repository.Instance.CalendarPrograms.Where(p => p.Date == selectedSlot.Start);
				calProgramClipboard.Clear();
				calProgramClipboard.AddRange(progsToCopy);
			}
		}
		private void MnuItmCopyWeek_Click(object sender, RadRoutedEventArgs e)
		{
			copyScope = 0x02; // 0x00 = appointment, 0x01 = day, 0x02 = week
			Telerik.Windows.Controls.ScheduleView.Slot selectedSlot = ProgramsScheduleView.SelectedSlot;
			if (selectedSlot != null)
			{
				DateTime weekStart = selectedSlot.Start.FirstDayOfFiscalWeek();
				// Copies the whole fiscal week holding the selected slot: seven days from
				// weekStart.
				var progsToCopy = Repository.Instance.CalendarPrograms.Where(p => p.Date >= weekStart && p.Date <= weekStart.AddDays(6));
				calProgramClipboard.Clear();
				calProgramClipboard.AddRange(progsToCopy);
			}
		}

		private void MnuItmPaste_Click(object sender, RadRoutedEventArgs e)
		{
			var idsFromOneItemGroups   = this.progsWithOneItemGroupsToDelete;
			var idsFromDynamicTilts    = this.progsWithDynamicTiltsToDelete;
			var idsFromDynamicChecklists = this.progsWithDynamicChecklistsToDelete;
			var idsFromDynamicCooking  = this.progsWithDynamicCookingGroupsToDelete;
			var idsFromDynamicCooling  = this.progsWithDynamicCoolingGroupsToDelete;

			// A pasted program takes new IDs from CalProgIDMonitor, so the monitor is first moved
			// past the IDs of programs whose groups are queued for deletion, keeping new groups
			// clear of them.
			if (calProgramClipboard.Exists(p => idsFromOneItemGroups.Exists(id => id == p.SmallID)))
			{
				// Only the first group type whose ID list matches a clipboard program advances the
				// ID monitor; later types are not checked once one matches. Max() throws on an
				// empty list, but the Exists test before it only passes when the list has at least
				// one ID.
				Repository.Instance.CalProgIDMonitor.AdvancePastID(idsFromOneItemGroups.Max());
			}
			else
			if (calProgramClipboard.Exists(p => idsFromDynamicTilts.Exists(id => id == p.SmallID)))
			{
				Repository.Instance.CalProgIDMonitor.AdvancePastID(idsFromDynamicTilts.Max());
			}
			else if (calProgramClipboard.Exists(p => idsFromDynamicChecklists.Exists(id => id == p.SmallID)))
			{
				Repository.Instance.CalProgIDMonitor.AdvancePastID(idsFromDynamicChecklists.Max());
			}
			else if(calProgramClipboard.Exists(p => idsFromDynamicCooking.Exists(id => id == p.SmallID)))
			{
				Repository.Instance.CalProgIDMonitor.AdvancePastID(idsFromDynamicCooking.Max());
			}
			else if (calProgramClipboard.Exists(p => idsFromDynamicCooling.Exists(id => id == p.SmallID)))
			{
				Repository.Instance.CalProgIDMonitor.AdvancePastID(idsFromDynamicCooling.Max());
			}

			// Pasted programs are collected so their load status can be checked against the daily
			// limit once the paste is done.
			var pastedCalProgs = new List<CalendarProgram>(105); //collect pasted ones to check voilation of limit 
			short[] dynCookingGrpPrevIngredients = new short[0];
			Telerik.Windows.Controls.ScheduleView.Slot selectedSlot = ProgramsScheduleView.SelectedSlot;
			if (selectedSlot != null)
			{
				switch (copyScope)
				{
					case 0x00: //appointment . . .
					case 0x01: //day
						for (int i = 0; i < calProgramClipboard.Count; i++)
						{
							// create new in currently selected date
							CalendarProgram prog = calProgramClipboard[i];
							var pastedProgram = ((CalendarProgram)ProgramsScheduleView.CreateNew());
							pastedProgram.Start = selectedSlot.Start;

							if (!VerifyCalendarProgramGroupLoadLimit(pastedProgram))
							{
								ProgramsScheduleView.Cancel();
								// if the pasted program does not pass the load limit - discard it, the user will be informed anyway
								// and move to the next one if any - this is the easiest way to handle the bulk paste.
								while (calProgramClipboard[i].Date == prog.Date)
								{
									if (++i >= calProgramClipboard.Count)
										break;
								}

								// The for loop's own i++ follows, so stepping back one lands on
								// the first entry of a different date instead of passing over it.
								--i; // rewind one we have advanced one too many					
							}
							else
							{
								pastedProgram.Subject = prog.Name;
								pastedProgram.CheckOffItems = prog.CheckOffItems;
								pastedProgram.AutoReset = prog.AutoReset;
								pastedProgram.ProgramMemberType = prog.ProgramMemberType;
								if (prog.ProgramMemberType == MemberType.Holding)
								{
									// Copy the OneItemGroup
									var existingOneItemGroups = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == prog.SmallID).ToList();
									var newOneItemGroups = new List<OneItemGroup>();
									for (int g = 0, groupsCount = existingOneItemGroups.Count(); g < groupsCount; g++)
									{
										var oneItemGroup = existingOneItemGroups[g];
										// Group indexes restart at 0 for the pasted program,
										// whatever the indexes of the source groups.
										newOneItemGroups.Add(new OneItemGroup((short)g, pastedProgram.SmallID, oneItemGroup.ItemID, oneItemGroup.TempZoneID));
									}
									Repository.Instance.OneItemGroups.AddRange(newOneItemGroups);
									oneItemGroupsIsDirty = true;
								}
								else if (prog.ProgramMemberType == MemberType.TILT)
								{
									// Copy the DynamicTiltGroup
									var existingDynamicTiltGroup = Repository.Instance.DynamicTiltGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicTiltGroup != null)
									{
										var newDynamicTiltGroup = new DynamicTiltGroup();
										newDynamicTiltGroup.ProgramID = pastedProgram.SmallID;
										newDynamicTiltGroup.MinInitialTemp = existingDynamicTiltGroup.MinInitialTemp;
										newDynamicTiltGroup.MaxInitialTemp = existingDynamicTiltGroup.MaxInitialTemp;
										newDynamicTiltGroup.Hours = existingDynamicTiltGroup.Hours;
										newDynamicTiltGroup.Mins = existingDynamicTiltGroup.Mins;
										newDynamicTiltGroup.Items = existingDynamicTiltGroup.Items;
										Repository.Instance.DynamicTiltGroups.Add(newDynamicTiltGroup);
										dynamicTiltsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Question)
								{
									var existingDynamicChecklist = Repository.Instance.DynamicChecklists.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicChecklist != null)
									{
										var newDynamicChecklist = new DynamicChecklist(
											pastedProgram.SmallID,
											existingDynamicChecklist.Items?.ToArray()
											);
										Repository.Instance.DynamicChecklists.Add(newDynamicChecklist);
										dynamicChecklistsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Cooking)
								{
									// Copy the DynamicCookingGroup
									var groupToReplicate = Repository.Instance.DynamicCookingGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (groupToReplicate != null)
									{
										// for the cooking group the items are references while for the others they are attributes of the program
										var prevCookingNew = new List<short>(groupToReplicate.Items.Length);

										var cookingItems = new List<CookingItem>(50);
										// copy all cooking items
										for (int j = 0; j < groupToReplicate.Items.Length; ++j)
										{
											var cookingItemToReplicate = Repository.Instance.CookingItems.FirstOrDefault(itm => itm.SmallID == groupToReplicate.Items[j]);
											if (cookingItemToReplicate != null)
											{
												// new cooking item based on the existing one
												// we cannot add them directly into the dynamic cooking group as the group constructor needs the list 
												// of cooking items ids and at this point we do not have them.
												var newCooking = new CookingItem();
												newCooking.ItemID = cookingItemToReplicate.ItemID;
												newCooking.MinTargetTemp = cookingItemToReplicate.MinTargetTemp;
												newCooking.MaxTargetTemp = cookingItemToReplicate.MaxTargetTemp;

												cookingItems.Add(newCooking);
												// SmallID is read right after construction, so the
												// CookingItem is expected to assign its ID then; the
												// group below is built from these IDs.
												prevCookingNew.Add(newCooking.SmallID);
											}
										}

										Repository.Instance.CookingItems.AddRange(cookingItems);
										// now the group
										var newDynamicCookingGroup = new DynamicCookingGroup(pastedProgram.SmallID, prevCookingNew.ToArray());

										Repository.Instance.DynamicCookingGroups.Add(newDynamicCookingGroup);
										// save the new ones in case they actually do overwrite - we will not need to save the program's items.
										dynCookingGrpPrevIngredients = prevCookingNew.ToArray();
										dynamicCookingGroupsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Cooling)
								{
									// Copy the DynamicCoolingGroup
									var existingDynamicCoolingGroup = Repository.Instance.DynamicCoolingGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicCoolingGroup != null)
									{
										var newDynamicCoolingGroup = new DynamicCoolingGroup();
										newDynamicCoolingGroup.ProgramID = pastedProgram.SmallID;
										newDynamicCoolingGroup.FoodTemp = existingDynamicCoolingGroup.FoodTemp;
										newDynamicCoolingGroup.MinStartTemp = existingDynamicCoolingGroup.MinStartTemp;
										newDynamicCoolingGroup.Stage1Temp = existingDynamicCoolingGroup.Stage1Temp;
										newDynamicCoolingGroup.FinalTemp = existingDynamicCoolingGroup.FinalTemp;
										newDynamicCoolingGroup.Stage1Hours = existingDynamicCoolingGroup.Stage1Hours;
										newDynamicCoolingGroup.Stage1Mins = existingDynamicCoolingGroup.Stage1Mins;
										newDynamicCoolingGroup.TotalHours = existingDynamicCoolingGroup.TotalHours;
										newDynamicCoolingGroup.TotalMins = existingDynamicCoolingGroup.TotalMins;
										newDynamicCoolingGroup.Items = existingDynamicCoolingGroup.Items;

										Repository.Instance.DynamicCoolingGroups.Add(newDynamicCoolingGroup);
										dynamicCoolingGroupsIsDirty = true;
									}
								}

								// Cooking programs refer to their cooking items by ID, so they
								// take the new IDs; the other types reuse the source elements as
								// they are.
								if (prog.ProgramMemberType == MemberType.Cooking)
									pastedProgram.ProgramElements = dynCookingGrpPrevIngredients;
								else
									pastedProgram.ProgramElements = prog.ProgramElements;

								pastedProgram.ReminderAlarms = prog.ReminderAlarms;
								ProgramsScheduleView.Commit();
								pastedCalProgs.Add(pastedProgram);
							}
						} // end day loop
						break;

					case 0x02: //week
						DateTime pasteWeekStart = selectedSlot.Start.FirstDayOfFiscalWeek();

						for (int i = 0; i < calProgramClipboard.Count; i++)
						{
							//is the pasted program a part of this week? we have copied the whole week but maybe only
							//some days may have programs.
							CalendarProgram prog = calProgramClipboard[i];

							// CreateNew opens an edit; each path must end with Commit or Cancel
							// before the next CreateNew.
							CalendarProgram newProgram = (CalendarProgram)ProgramsScheduleView.CreateNew();
							// Only the day of the week is matched, so a program copied from a
							// Wednesday goes to the Wednesday of the target fiscal week whatever
							// week it came from. Start is set before the limit check, which counts
							// programs on that day.
							for (int j = 0; j < 7; ++j)
								if (prog.Date.DayOfWeek == pasteWeekStart.AddDays(j).DayOfWeek)
								{
									// the new program goes to the same day of the week as the copied one
									newProgram.Start = pasteWeekStart.AddDays(j);
									break;
								}

							if (!VerifyCalendarProgramGroupLoadLimit(newProgram))
							{
								ProgramsScheduleView.Cancel();
								// if the pasted program does not  pass the load limit - discard it, the user will be informed anyway
								// and move to the next one if any - this is the easiest way to handle the bulk paste.
								while (calProgramClipboard[i].Date == prog.Date)
								{
									if (++i >= calProgramClipboard.Count)
										break;
								}
								--i; // rewind one we have advanced one too many					
							}
							else
							{
								newProgram.Subject = prog.Name;
								newProgram.CheckOffItems = prog.CheckOffItems;
								newProgram.AutoReset = prog.AutoReset;
								newProgram.ProgramMemberType = prog.ProgramMemberType;
								if (prog.ProgramMemberType == MemberType.Holding)
								{
									// Copy the OneItemGroup
									var existingOneItemGroups = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == prog.SmallID).ToList();
									var newOneItemGroups = new List<OneItemGroup>();
									int ogCount = existingOneItemGroups.Count;
									for (int index = 0; index < ogCount; ++index)
									{
										var oneItemGroup = existingOneItemGroups[index];
										newOneItemGroups.Add(new OneItemGroup((short)index, newProgram.SmallID, oneItemGroup.ItemID, oneItemGroup.TempZoneID));
									}
									if (ogCount > 0)
										Repository.Instance.OneItemGroups.AddRange(newOneItemGroups);
									oneItemGroupsIsDirty = true;
								}
								else if (prog.ProgramMemberType == MemberType.TILT)
								{
									// Copy the DynamicTiltGroup
									var existingDynamicTiltGroup = Repository.Instance.DynamicTiltGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicTiltGroup != null)
									{
										var newDynamicTiltGroup = new DynamicTiltGroup();
										newDynamicTiltGroup.ProgramID = newProgram.SmallID;
										newDynamicTiltGroup.MinInitialTemp = existingDynamicTiltGroup.MinInitialTemp;
										newDynamicTiltGroup.MaxInitialTemp = existingDynamicTiltGroup.MaxInitialTemp;
										newDynamicTiltGroup.Hours = existingDynamicTiltGroup.Hours;
										newDynamicTiltGroup.Mins = existingDynamicTiltGroup.Mins;
										newDynamicTiltGroup.Items = existingDynamicTiltGroup.Items;
										Repository.Instance.DynamicTiltGroups.Add(newDynamicTiltGroup);
										dynamicTiltsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Question)
								{
									var existingDynamicChecklist = Repository.Instance.DynamicChecklists.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicChecklist != null)
									{
										var newDynamicChecklist = new DynamicChecklist(
											newProgram.SmallID,
											existingDynamicChecklist.Items?.ToArray()
											);
										Repository.Instance.DynamicChecklists.Add(newDynamicChecklist);
										dynamicChecklistsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Cooking)
								{
									// Copy the DynamicCookingGroup
									var groupToReplicate = Repository.Instance.DynamicCookingGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (groupToReplicate != null)
									{
										// for the cooking group the items are references while for the others they are attributes of the program
										var prevCookingNew = new List<short>(groupToReplicate.Items.Length);

										var cookingItems = new List<CookingItem>(50);
										// copy all cooking items
										for (int j = 0; j < groupToReplicate.Items.Length; ++j)
										{
											var cookingItemToReplicate = Repository.Instance.CookingItems.FirstOrDefault(itm => itm.SmallID == groupToReplicate.Items[j]);
											if (cookingItemToReplicate != null)
											{
												// new cooking item based on the existing one
												// we cannot add them directly into the dynamic cooking group as the group constructor needs the list 
												// of cooking items ids and at this point we do not have them.
												var newCooking = new CookingItem();
												newCooking.ItemID = cookingItemToReplicate.ItemID;
												newCooking.MinTargetTemp = cookingItemToReplicate.MinTargetTemp;
												newCooking.MaxTargetTemp = cookingItemToReplicate.MaxTargetTemp;

												cookingItems.Add(newCooking);
												prevCookingNew.Add(newCooking.SmallID);
											}
										}

										Repository.Instance.CookingItems.AddRange(cookingItems);
										// now the group
										var newDynamicCookingGroup = new DynamicCookingGroup(newProgram.SmallID, prevCookingNew.ToArray());

										Repository.Instance.DynamicCookingGroups.Add(newDynamicCookingGroup);
										// save the new ones in case they actually do overwrite - we will not need to save the program's items.
										dynCookingGrpPrevIngredients = prevCookingNew.ToArray();
										dynamicCookingGroupsIsDirty = true;
									}
								}
								else if (prog.ProgramMemberType == MemberType.Cooling)
								{
									// Copy the DynamicCoolingGroup
									var existingDynamicCoolingGroup = Repository.Instance.DynamicCoolingGroups.Find(grp => grp.ProgramID == prog.SmallID);
									if (existingDynamicCoolingGroup != null)
									{
										var newDynamicCoolingGroup = new DynamicCoolingGroup();
										newDynamicCoolingGroup.ProgramID = newProgram.SmallID;
										newDynamicCoolingGroup.FoodTemp = existingDynamicCoolingGroup.FoodTemp;
										newDynamicCoolingGroup.MinStartTemp = existingDynamicCoolingGroup.MinStartTemp;
										newDynamicCoolingGroup.Stage1Temp = existingDynamicCoolingGroup.Stage1Temp;
										newDynamicCoolingGroup.FinalTemp = existingDynamicCoolingGroup.FinalTemp;
										newDynamicCoolingGroup.Stage1Hours = existingDynamicCoolingGroup.Stage1Hours;
										newDynamicCoolingGroup.Stage1Mins = existingDynamicCoolingGroup.Stage1Mins;
										newDynamicCoolingGroup.TotalHours = existingDynamicCoolingGroup.TotalHours;
										newDynamicCoolingGroup.TotalMins = existingDynamicCoolingGroup.TotalMins;
										newDynamicCoolingGroup.Items = existingDynamicCoolingGroup.Items;

										Repository.Instance.DynamicCoolingGroups.Add(newDynamicCoolingGroup);
										dynamicCoolingGroupsIsDirty = true;
									}
								}

								if (prog.ProgramMemberType == MemberType.Cooking)
									newProgram.ProgramElements = dynCookingGrpPrevIngredients;
								else
									newProgram.ProgramElements = prog.ProgramElements;
								newProgram.ReminderAlarms = prog.ReminderAlarms;
								ProgramsScheduleView.Commit();
								pastedCalProgs.Add(newProgram);
							}
						}
						break;
				}
				// Runs even when every entry was rejected, in which case the list is empty.
				RefreshLoadStatus(pastedCalProgs);
				ScheduleViewIsDirty = true;
			}
		}


		#endregion Programs ScheduleView Methods . . .

		#region Equipment Methods . . .
		private void btnEquipmentNew_Click(object sender, RoutedEventArgs e)
		{
			var grid = this.EquipmentGridView;

			// No new row is started while the grid has validation errors.
			if (EquipmentHasErrors(grid))
			{
				MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			var commitOk = grid.BeginInsert();
			if (!commitOk)
			{
				// the focus shift below is to make grid think that the last edit has been finished and
				// it is ready to accept new row

				grid.Focus();
				commitOk = grid.BeginInsert();
				if (!commitOk)
				{
					grid.Items.AddNew(); // add a new record
					grid.BeginEdit();
				}
			}

			// Editing starts in the first column of the new row.
			grid.CurrentColumn = grid.Columns[0];
			VerifyRowLimit(grid);
		}



		#endregion Equipment Methods . . .
	} // end class TempTaking
} // end namespace GARLALIX
