using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace GARLALIX
{
	/// <summary>
	/// Interaction logic for ProgramGroupsDialog.xaml
	/// </summary>
	public partial class ProgramGroupsDialog : DialogWindowBase
	{
		#region Properties

		private List<short> deletedIDs = new List<short>(10);
		public TempTaking ParentPage { get; set; }
		private List<ModifiedValue> dirtyValues = new List<ModifiedValue>(7);
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgramGroupsDialog"/> class.
		/// </summary>
		/// <param name="parentPage">The parent page.</param>
		public ProgramGroupsDialog(TempTaking parentPage)
		{
			InitializeComponent();

			if (Repository.Instance.GlobalSettings.AppScale > 1)
			{
				ScaleTransform transform = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
				parentGrid.LayoutTransform = transform;
				this.Height = this.Height * Repository.Instance.GlobalSettings.AppScale;
				this.Width = this.Width * Repository.Instance.GlobalSettings.AppScale;
			}

			this.ParentPage = parentPage;

		}
		#region Events

		/// <summary>
		/// Handles the Click event of the btnSave control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{

			Telerik.Windows.Controls.RadGridView grid = this.ProgramGroupsGridView;
			bool groupNameIsValid = true;

			if (grid != null)
			{
				// Any pending insert or edit is committed first so that validation and the save
				// see the values as typed.
				if (grid.Items.IsAddingNew)
				{
					grid.Items.CommitNew();
				}
				else if (grid.Items.IsEditingItem)
				{
					grid.Items.CommitEdit();
				}
				if (grid.RowInEditMode != null)
				{
					object item = grid.RowInEditMode.Item;
					grid.RowInEditMode.CommitEdit();

					ProgramGroup grp = item as ProgramGroup;
					if (grp != null)
					{
						// A name is rejected when it is null, blank, or shared by more than one
						// group; the duplicate check counts the committed row itself, so a count
						// above 1 means another group has the same name.
						if (grp.Name == null || grp.Name.Trim() == "" || Repository.Instance.ProgramGroups.Where(group => group.Name == grp.Name).Count() > 1)
						{
							groupNameIsValid = false;
							// The invalid row is selected so the user can see which row blocks the
							// save.
							grid.GetRowForItem(item).IsSelected = true;
						}
					}
				}

				// Validate
				if (!groupNameIsValid || grid.HasErrors())
				{
					MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
			}

			//Remove invalid dirty values
			foreach (ProgramGroup group in grid.Items)
			{
				// A dirty value whose old name (CurrentValue) matches a group still in the grid is
				// dropped, so that name counts as still existing. A rename A→B yields (A,B) and a
				// deletion yields (A,null); either stays unless another group is still named A.
				for (int x = dirtyValues.Count - 1; x >= 0; x--)
				{
					if (dirtyValues[x].CurrentValue == group.Name)
					{
						dirtyValues.RemoveAt(x);
					}
				}
			}

			if (deletedIDs.Count > 0)
			{
				// Saving reassigned programs writes every program, including unsaved edits on the
				// Programs tab, so the user is asked first when that tab is dirty.
				if (ParentPage.DataGridIsDirty == true && MyMessageBox.Show("You have deleted one or more groups. This will cause any changes in the Programs tab to be saved.\n\nAre you sure you wish to proceed?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
				{
					return;
				}
				// Programs are saved with GroupID 0 before the groups are saved, so no saved
				// program points at a group ID that is about to disappear.
				this.RemoveGroupAssignmentFromPrograms();//Remove groups with Ids of deleted groups, this must be called BEFORE the groups a saved to the database
				deletedIDs.Clear();
			}

			//Save changes to the database
			Repository.Instance.TTDatabase.SaveProgramGroups(Repository.Instance.ProgramGroups.ToList());
			// Setting the cached groups to null makes the next read reload them from the database,
			// so the grid and programs see saved IDs and names.
			Repository.Instance.ProgramGroups = null;

			foreach (Program program in Repository.Instance.Programs)
			{
				// Assigning GroupName to itself re-runs the property setter against the reloaded
				// groups, so each program's group value is refreshed.
				program.GroupName = program.GroupName;
			}


			if (dirtyValues.Count > 0)
			{
				//Find report templates that have filters based off the groups
				IEnumerable<ReportTemplate> reports = Repository.Instance.ReportTemplates.Where(t => t.FilterSettings != null && t.FilterSettings.Where(s => s.ColumnUniqueName == "ProgramGroup").Count() > 0);
				if (reports.Count() > 0)
				{
					//Update report templates
					foreach (ReportTemplate report in reports)
					{
						// Each ModifiedValue maps an old group name to its new name, or to null
						// for a deleted group, so the report filters follow renames and deletions.
						report.UpdateDistinctFilters("ProgramGroup", dirtyValues);
					}
					//Advise the change
					MyMessageBox.Show("One or more reports currently filter on group name (i.e. Program Group column). Please visit the Reports section to ensure your changes have not had an unintended effect on current reports.", "Check Reports", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				dirtyValues.Clear(); //Clear dirty values
			}



			this.DialogResult = true;
		}

		/// <summary>
		/// Removes the group assignment from programs with deleted groups.
		/// </summary>
		private void RemoveGroupAssignmentFromPrograms()
		{
			// Every program is sent to SavePrograms, not just the reassigned ones; the list is
			// written only when at least one program was reassigned.
			List<DBReadyProgram> dbReadyPrograms = new List<DBReadyProgram>();

			//Quickly replaces each item to reassign groups with Ids of deleted groups to 0, e.g. No group
			short[] deletedIDarray = deletedIDs.ToArray();
			bool groupDeleted = false;
			for (int row = 0; row < Repository.Instance.Programs.Count; row++)
			{
				Program prog = Repository.Instance.Programs[row];
				if (Array.Exists(deletedIDarray, progId => progId == prog.GroupID))
				{
					groupDeleted = true;
					prog.GroupID = 0;
				}
				dbReadyPrograms.Add(new DBReadyProgram(prog));
			}
			//Save Changes
			if (groupDeleted == true)
			{
				Repository.Instance.TTDatabase.SavePrograms(dbReadyPrograms, true);
				// The programs have just been saved, so the Programs tab no longer holds unsaved
				// changes.
				ParentPage.DataGridIsDirty = false;
			}

		}

		/// <summary>
		/// Handles the Click event of the btnCancel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			dirtyValues.Clear();
			// Cancel reloads the groups from the database, discarding all grid edits, including
			// additions, renames and deletions.
			Repository.Instance.ProgramGroups = Repository.Instance.TTDatabase.GetProgramGroups();
			this.DialogResult = false;
		}
		#endregion

		#region GridView Events
		/// <summary>
		/// Handles the Loaded event of the GridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void GridView_Loaded(object sender, RoutedEventArgs e)
		{
			VerifyRowLimit();
		}

		/// <summary>
		/// Handles the RowEditEnded event of the GridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Telerik.Windows.Controls.GridViewRowEditEndedEventArgs"/> instance containing the event data.</param>
		private void GridView_RowEditEnded(object sender, Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
		{
			VerifyRowLimit();
		}




		/// <summary>
		/// Handles the Deleting event of the GridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Telerik.Windows.Controls.GridViewDeletingEventArgs"/> instance containing the event data.</param>
		private void GridView_Deleting(object sender, Telerik.Windows.Controls.GridViewDeletingEventArgs e)
		{

			foreach (ProgramGroup item in e.Items)
			{
				// The IDs are recorded here because the deleted items are gone from the grid by
				// the time Save runs.
				this.deletedIDs.Add(item.SmallID);
				// A null new value marks the name as deleted for the report filter update.
				this.dirtyValues.Add(new ModifiedValue(item.Name, null));
			}

			Telerik.Windows.Controls.RadGridView grid = sender as Telerik.Windows.Controls.RadGridView;
			if (grid != null)
			{
				// Selection moves to the next row so repeated deletes walk down the list; after
				// the last row nothing is selected.
				int index = grid.Items.IndexOf(grid.SelectedItem);
				int count = grid.Items.Count;
				if (index < count - 1)
				{
					grid.SelectedItem = grid.Items[index + 1];
				}
				else
				{
					grid.SelectedItem = null;
				}
			}
		}

		/// <summary>
		/// Handles the Deleted event of the GridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Telerik.Windows.Controls.GridViewDeletedEventArgs"/> instance containing the event data.</param>
		private void GridView_Deleted(object sender, Telerik.Windows.Controls.GridViewDeletedEventArgs e)
		{
			VerifyRowLimit();
		}

		/// <summary>
		/// Handles the PreviewKeyDown event of the GridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
		private void GridView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Tab && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
			{
				Telerik.Windows.Controls.RadGridView gridView = sender as Telerik.Windows.Controls.RadGridView;
				// Tab on the last visible column of the last row, while a row is being edited,
				// commits it and starts a new row at the first column, so a user can keep adding
				// groups from the keyboard.
				if (gridView.RowInEditMode != null && gridView.CurrentColumn == gridView.Columns.LastOrDefault(col => col.IsVisible == true) && gridView.CurrentItem != null && gridView.CurrentItem == gridView.Items[gridView.Items.Count - 1])
				{
					gridView.CommitEdit();
					gridView.BeginInsert();
					gridView.CurrentColumn = gridView.Columns[0];
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Tab && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
			{
				Telerik.Windows.Controls.RadGridView gridView = sender as Telerik.Windows.Controls.RadGridView;
				// Shift+Tab from the first column of a new row commits it rather than leaving it
				// half inserted.
				if (gridView.CurrentColumn == gridView.Columns[0] && gridView.Items.IsAddingNew)
				{
					gridView.Items.CommitNew();
				}
			}
		}
		#endregion

		#region GridView Button events



		/// <summary>
		/// Handles the Click event of the btnNew control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnNew_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn.Tag != null)
			{
				Telerik.Windows.Controls.RadGridView gridView = this.FindName(btn.Tag.ToString() + "GridView") as Telerik.Windows.Controls.RadGridView;
				if (gridView != null)
				{
					// ItemsHasErrors commits pending edits as a side effect, so the existing row
					// is validated before a new one is started.
					if (this.ItemsHasErrors(gridView) == true)
					{
						MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}

					// If the first BeginInsert fails, focus is given to the grid and BeginInsert
					// is tried again. If that also fails, an item is added and edited directly.
					if (!gridView.BeginInsert())
					{
						gridView.Focus();
						if (!gridView.BeginInsert())
						{
							gridView.Items.AddNew();
							gridView.BeginEdit();
						}
					}

					gridView.CurrentColumn = gridView.Columns[0];
					VerifyRowLimit();
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the btnDelete control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn.Tag != null)
			{
				Telerik.Windows.Controls.RadGridView gridView = this.FindName(btn.Tag.ToString() + "GridView") as Telerik.Windows.Controls.RadGridView;
				if (gridView != null)
				{
					// When a new row is being added, Delete cancels that row instead of removing a
					// saved group.
					if (gridView.Items.IsAddingNew)
					{
						gridView.Items.CancelNew();
					}
					else
					{
						if (gridView.Items.IsEditingItem)
						{
							gridView.CancelEdit();
						}

						// Delete command first; otherwise the row in edit mode, or the only row
						// when exactly one exists.
						if (((System.Windows.Input.RoutedUICommand)Telerik.Windows.Controls.RadGridViewCommands.Delete).CanExecute(null, gridView))
							((System.Windows.Input.RoutedUICommand)Telerik.Windows.Controls.RadGridViewCommands.Delete).Execute(null, gridView);
						else if(gridView.RowInEditMode != null)
						{
							gridView.Items.Remove(gridView.RowInEditMode.Item);
						}
						else if (gridView.Items.Count == 1)
						{
							gridView.Items.RemoveAt(0);
						}
						else
						{
							MyMessageBox.Show("Select the row you wish to delete.", "No Row Selected", MessageBoxButton.OK, MyMessageBoxImage.Error);
						}
					}
					VerifyRowLimit();
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns true when the grid has errors or the committed row has a blank name. Unlike
		/// Save, duplicate names are not checked here.
		/// </summary>
		private bool ItemsHasErrors(Telerik.Windows.Controls.RadGridView grid)
		{
			bool groupNameIsValid = true;
			if (grid.Items.IsAddingNew)
			{
				grid.Items.CommitNew();
			}
			else if (grid.Items.IsEditingItem)
			{
				grid.Items.CommitEdit();
			}

			if (grid.RowInEditMode != null)
			{
				object item = grid.RowInEditMode.Item;
				grid.RowInEditMode.CommitEdit();

				ProgramGroup grp = item as ProgramGroup;
				if (grp != null)
				{
					if (string.IsNullOrWhiteSpace(grp.Name))
					{
						groupNameIsValid = false;
						grid.GetRowForItem(item).IsSelected = true;
					}
				}
			}
			if (!groupNameIsValid || grid.HasErrors())
				return true;
			else
				return false;
		}

		void ReorderBehavior_BeginningDrag(object sender, BeginningDragEventArgs e)
		{
			// Rows cannot be dragged while one is being edited.
			if (e.SourceGrid.RowInEditMode != null)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// The 30-group cap counts the repository list, which includes rows added but not yet
		/// saved; at 30 or more, inserting is disabled and the limit label is shown.
		/// </summary>
		public void VerifyRowLimit()
		{
			if (Repository.Instance.ProgramGroups.Count >= 30)
			{
				this.ProgramGroupsGridView.CanUserInsertRows = false;
				ProgramGroups_RowLimitLabel.Visibility = Visibility.Visible;
			}
			else
			{
				this.ProgramGroupsGridView.CanUserInsertRows = true;
				ProgramGroups_RowLimitLabel.Visibility = Visibility.Hidden;
			}
		}

		private void LoadCheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			Telerik.Windows.Controls.GridView.GridViewRow row = checkBox.ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>();
			if (row == null) return;
			ProgramGroup p = row.Item as ProgramGroup;
			if (p == null) return;

			// Commits the edit right after a click on the Load check box, so its value is applied
			// without leaving the row.
			if (this.ProgramGroupsGridView.Items.IsEditingItem)
			{
				this.ProgramGroupsGridView.Items.CommitEdit();
			}
		}

		private void UnitsTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox == null) return;
			Telerik.Windows.Controls.GridView.GridViewRow row = textBox.ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>();
			if (row == null) return;
			ProgramGroup p = row.Item as ProgramGroup;
			if (p == null) return;

			SerialNumDialog sndlg = new SerialNumDialog(p);
			sndlg.ShowDialog(Application.Current.MainWindow);
			if (sndlg.DialogResult == true)
			{
				// The serial numbers are copied back only when the serial number dialog returns
				// true.
				p.UnitSerialNums = sndlg.Group.UnitSerialNums;
			}
		}

		private void UnitsTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Any key except Tab, Return, Shift or Escape opens the serial number dialog, because
			// the Units box is read-only and can only be edited there.
			if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
				UnitsTextBox_PreviewMouseLeftButtonDown(sender, null);
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			Control c = sender as Control;
			if (c != null)
			{
				Telerik.Windows.Controls.GridView.GridViewRow row = c.ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>();
				if (row != null)
				{
					row.IsSelected = true;
				}
				c.Background = Brushes.White;
			}
		}

		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			Control c = sender as Control;
			if (c != null)
			{
				if (c is Telerik.Windows.Controls.RadComboBox)
				{
					c.Background = Brushes.WhiteSmoke;
				}
				else if (c is TextBox)
				{
					c.Background = Brushes.Transparent;
				}
				else
				{
					Border gridViewBorder = c.ParentOfType<Border>();
					// For controls other than combo boxes and text boxes, the background is
					// restored from the nearest parent Border.
					c.Background = gridViewBorder.Background;
				}
			}
		}
		#region Modified value

		/// <summary>
		/// Occurs when editing of a row begins
		/// </summary>
		private void GridView_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
		{

		}


		/// <summary>
		/// Occurs when cell edit ends
		/// </summary>
		private void ProgramGroupsGridView_CellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs e)
		{
			if (e.EditAction != Telerik.Windows.Controls.GridView.GridViewEditAction.Commit)
				return;
			// Only committed edits of the name column are recorded, and only when the old name is
			// not null; a brand-new row has no old name, so there is nothing for report filters to
			// rename.
			if (e.Cell.Column.UniqueName == "GroupName" && e.OldData != null)
			{
				dirtyValues.Add(new ModifiedValue(e.OldData.ToString(), e.NewData == null ? null : e.NewData.ToString()));
			}
		}
		#endregion


		#endregion


	}
}
