using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data;
using Telerik.Windows.Controls.Data.DataForm;
using System.Windows.Input;
using System.Windows.Controls;
using BRADEVAN;
using System.Windows;
using Telerik.Windows.Data;

namespace GARLALIX {
    /// <summary>
    /// Represents a command provider that provides the standard data form commands.
    /// </summary>
    internal class CatDataFormCommandProvider : DataFormCommandProvider {
      /// <summary>
      /// Null when the parameterless constructor is used or the form's DataContext is not a
      /// CatDataFormViewModel, so the overrides below need the RadDataForm constructor.
      /// </summary>
      private CatDataFormViewModel localViewModel;

      /// <summary>
      /// Initializes a new instance of the CatDataFormCommandProvider class.
      /// </summary>
      public CatDataFormCommandProvider() : base(null) { }

      /// <summary>
      /// Initializes a new instance of the CatDataFormCommandProvider class.
      /// </summary>
      /// <param name="dataForm">The data form.</param>
      public CatDataFormCommandProvider(RadDataForm dataForm) : base(dataForm) {
        this.DataForm = dataForm;
        // Read once here, so a DataContext swapped after construction is not seen by this
        // provider.
        localViewModel = dataForm.DataContext as CatDataFormViewModel;
      }

      /// <summary>
      /// Commits the edit for the current item.
      /// </summary>
      protected override void CommitEdit() {
        //capture the index location before the sort order changes
        int index = this.DataForm.CurrentIndex;

        //For assigning a new custom order number only
        localViewModel.CaptureItemOrder(this.DataForm.CurrentItem as Category);
        // Must run after CaptureItemOrder, which reads the uncommitted current item to assign its
        // new order number.
        this.DataForm.CommitEdit();
        // Cleared before saving so the save runs with the form marked clean.
        localViewModel.FormIsDirty = false;

        //Now that the item has been committed, save the categories
        localViewModel.SaveCategoriesToDB();

        //Having saved the categories, now reload the collection. This will cause the datafom to
        //be resorted according to the new customrderno assigned above. Dumb, I know. Telerik
        //provides no way to simply resort the grid by column nmae or position
        this.DataForm.ItemsSource = Repository.Instance.Categories;

        //Restore the location to where it was before the resort
        this.DataForm.CurrentIndex = index;
      }

      /// <summary>
      /// Cancels the edit for the current item.
      /// </summary>
      protected override void CancelEdit() {
        // Captured before CancelEdit and the reload, both of which can move the current position.
        int index = this.DataForm.CurrentIndex;
        this.DataForm.CancelEdit();
        localViewModel.FormIsDirty = false;
        // Setting the cached categories to null before reading them back makes the form bind to a
        // freshly loaded collection, dropping the cancelled edits.
        Repository.Instance.Categories = null;
        this.DataForm.ItemsSource = Repository.Instance.Categories;
        this.DataForm.CurrentIndex = index;
      }

      /// <summary>
      /// Deletes the current item.
      /// </summary>
      protected override void Delete() {
        // The cast assumes the current item is a Category; a null current item throws here.
        if (localViewModel.ConfirmDeletion(((Category) this.DataForm.CurrentItem).SmallID)) {
          int index = this.DataForm.CurrentIndex;
          this.DataForm.DeleteItem();
          localViewModel.FormIsDirty = false;
          localViewModel.SaveCategoriesToDB();
          this.DataForm.ItemsSource = Repository.Instance.Categories;
          // Clamps to the new last index when the deleted row was the last one, e.g. index 4 with
          // 4 remaining becomes 3. With none remaining this yields -1.
          this.DataForm.CurrentIndex = (index >= Repository.Instance.Categories.Count) ? Repository.Instance.Categories.Count - 1 : index;
        }
      }

      /// <summary>
      /// Provides the commands for specified key event when the current item is changed.
      /// </summary>
      /// <param name="args">KeyEventArgs</param>
      /// <returns>List of DelegateCommandWrapper</returns>
      public override List<DelegateCommandWrapper> ProvideCommandsForKey(KeyEventArgs args) {
        // The base commands are kept for every key except Return and Escape, which get an empty
        // list.
        var command = base.ProvideCommandsForKey(args);

        if (args.Key == Key.Return) {
          // Return is reduced to moving focus to the element that raised the key, so it neither
          // commits nor moves to another item.
          command.Clear();

          (args.OriginalSource as FrameworkElement).Focus();

          // Puts the caret at the end of the text after focusing.
          if (args.OriginalSource is TextBox) {
            (args.OriginalSource as TextBox).CaretIndex = (args.OriginalSource as TextBox).Text.Length;
          }
        }
        else if (args.Key == Key.Escape) {
          // Escape gets no commands, so it never cancels the edit.
          command.Clear();
        }

        return command;
      }
    }

    /// <summary>
    /// Represents a command provider that provides the standard data form commands.
    /// </summary>
    internal class ItemDataFormCommandProvider : DataFormCommandProvider {
      /// <summary>
      /// Null when built without a form or when the DataContext is not an ItemDataFormViewModel.
      /// </summary>
      private ItemDataFormViewModel viewModel;

      /// <summary>
      /// Initializes a new instance of the ItemDataFormCommandProvider class.
      /// </summary>
      public ItemDataFormCommandProvider() : base(null) { }

      /// <summary>
      /// Initializes a new instance of the ItemDataFormCommandProvider class.
      /// </summary>
      /// <param name="dataForm">The data form.</param>
      public ItemDataFormCommandProvider(RadDataForm dataForm) : base(dataForm) {
        this.DataForm = dataForm;
        this.viewModel = dataForm.DataContext as ItemDataFormViewModel;
      }

      /// <summary>
      /// Commits the edit for the current item.
      /// </summary>
      protected override void CommitEdit() {
        ((FoodItem)this.DataForm.CurrentItem).IsNewBlankItem = false;

        // Saved before committing and reloading so the same position can be restored afterwards.
        int index = this.DataForm.CurrentIndex;
        this.DataForm.CommitEdit();
        viewModel.FormIsDirty = false;

        // Saving must come before rebinding so the reloaded source holds the committed values.
        viewModel.SaveProductsToDB();
        // Rebinds to the search results when the form was opened from a search, otherwise to the
        // full item list.
        if (viewModel.IsFromSearchResult) {
          this.DataForm.ItemsSource = viewModel.GetItemsBySearch();
        }
        else this.DataForm.ItemsSource = Repository.Instance.Items;

        // The reloaded list is not guaranteed to keep the same order, so this restores a position,
        // not necessarily the same item.
        this.DataForm.CurrentIndex = index;
      }

      /// <summary>
      /// Cancels the edit for the current item.
      /// </summary>
      protected override void CancelEdit() {
        int index = this.DataForm.CurrentIndex;
        this.DataForm.CancelEdit();
        viewModel.FormIsDirty = false;

        // Clearing the cached items makes the next read reload them, discarding the cancelled
        // edits.
        Repository.Instance.Items = null;
        if (viewModel.IsFromSearchResult) {
          this.DataForm.ItemsSource = viewModel.GetItemsBySearch();
        }
        else this.DataForm.ItemsSource = Repository.Instance.Items;

        this.DataForm.CurrentIndex = index;
      }

      /// <summary>
      /// Deletes the current item.
      /// </summary>
      protected override void Delete() {
        // Read before deleting because the current item changes once it is removed.
        var itemId = ((FoodItem)this.DataForm.CurrentItem).SmallID;
        if (viewModel.ConfirmDeletion(itemId)) {
          int index = this.DataForm.CurrentIndex;
          viewModel.FormIsDirty = false;

          //Can't delete from the Repository item (bound to the search page)
          //because it fails to match by primary key since it's a clone. So
          //do it explicitly by finding it.
          if (viewModel.IsFromSearchResult) {
            // Counted before DeleteItem, so this is the size including the item being deleted.
            int items = (this.DataForm.ItemsSource as IEnumerable<FoodItem>).Count();
            this.DataForm.DeleteItem();
            // The search list holds copies, so the matching repository entry is looked up by
            // SmallID. FirstOrDefault returns null when there is no match, so Remove then finds
            // nothing to remove.
            Repository.Instance.Items.Remove(Repository.Instance.Items.FirstOrDefault(i => i.SmallID == itemId));
            viewModel.SaveProductsToDB();

            // The count was taken before deletion, so one fewer remains, e.g. 5 items at index 4
            // gives the new last index 3.
            this.DataForm.CurrentIndex = (index >= items - 1) ? items - 2 : index;
          }
          else {
            this.DataForm.DeleteItem();
            viewModel.SaveProductsToDB();
            this.DataForm.ItemsSource = Repository.Instance.Items;
            // Clamps to the last remaining item. With none left this gives -1.
            this.DataForm.CurrentIndex = (index >= Repository.Instance.Items.Count) ? Repository.Instance.Items.Count - 1 : index;
          }
        }
      }

      /// <summary>
      /// Provides the commands for specified key event when the current item is changed.
      /// </summary>
      /// <param name="args">KeyEventArgs</param>
      /// <returns>List of DelegateCommandWrapper</returns>
      public override List<DelegateCommandWrapper> ProvideCommandsForKey(KeyEventArgs args) {
        // Every key except Return and Escape keeps the base commands.
        var command = base.ProvideCommandsForKey(args);

        if (args.Key == Key.Return) {
          command.Clear();

          // Stays 0 when the source is not a TextBox.
          int caretIndex = 0;

          //get current caret position
          if (args.OriginalSource is TextBox) {
            // Read before Focus, which can reset the caret.
            caretIndex = (args.OriginalSource as TextBox).CaretIndex;
          }

          //require sync focusing, else textbox loses caret position
          (args.OriginalSource as FrameworkElement).Focus();

          //reapply caret position
          if (args.OriginalSource is TextBox) {
            (args.OriginalSource as TextBox).CaretIndex = caretIndex;
          }
        }
        else if (args.Key == Key.Escape) {
          // Escape gets no commands, so it never cancels the edit.
          command.Clear();
        }

        // An empty list means the key triggers no data form command.
        return command;
      }
    }
}
