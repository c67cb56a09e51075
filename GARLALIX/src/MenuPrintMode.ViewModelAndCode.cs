using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.AutoSuggestBox;
using Telerik.Windows.Controls.GridView;
using BRADEVAN;

namespace GARLALIX
{
  /// <summary>
  /// Backs the print page: category and search browsing, the suggestion box, swipe filtering and
  /// starting print jobs.
  /// </summary>
  internal class PrintModeViewModel : ViewModelBase
  {
    //used in Report_SearchBox.TextChange event handler to mimic a TextChanged event. 
    //This is necessary because the AutoSuggestBox doesn't detect/report backspacing in
    //the Telerik version being used.
    private string searchText = string.Empty;

    /// <summary>
    /// Reset to 1 after each print and by the PrintQuantity setter when given null.
    /// </summary>
    private System.Nullable<int> printQuantity = 1;
    //An int? is used so that each label template can have
    //its own value appliec. In addition, it defaults to
    //1 so that even if the value stays the same, there's always
    //a binding trigger and won't default to 0.

    private Stopwatch swipeStopwatch;

    //Category properties
    private ObservableCollection<Category> visibleCategories;

    /// <summary>
    /// Setting a non-null value rebuilds the product list from that category.
    /// </summary>
    private Category selectedCategory;

    /// <summary>
    /// Replaced as a whole, never edited in place, so the setter's change notice is enough for the
    /// view to refresh.
    /// </summary>
    private List<AvailableProduct> itemList;

    private string searchFilter;

    private string catOrSearchLabel;


    //Product properties


    private AvailableProduct selectedProduct;

    private bool showProducts;

    /// <summary>
    /// Goes up once per accepted print tap.
    /// </summary>
    private int clickCount;

    /// <summary>
    /// While true, PrintLabel does nothing.
    /// </summary>
    private bool isSwiping;

    //Used with the AutoSuggestBox to get the filtered categories for the dropdown list
    public ICollectionView SearchSource { get; set; }

    #region Print Commands

    /// <summary>
    /// Handles only programmatic text changes; typed changes are filtered through SearchText
    /// instead.
    /// </summary>
    public ICommand TextChangedCommand { get; set; }

    /// <summary>
    /// Submitting the query only applies a search when the text is not blank.
    /// </summary>
    public ICommand QuerySubmittedCommand { get; set; }

    public ICommand GoBackCommand { get; set; }

    public ICommand PrintCommand { get; set; }

    #endregion

    #region Search Properties

    //Mimic the TextChanged event of the Telerik AutoSuggestBox, since it's not picking
    //up textchanges after a backspace. I implemented a TextChanged eventhandler to work
    //around this, but it was extremely quirky. It may be needed if you have a Backspace on a
    //zero length entry inside the autosuggestbox.
    public string SearchText
    {
      get => searchText;
      set
      {
        searchText = value;
        OnPropertyChanged("SearchText");
      }
    }

    #endregion

    #region Category Properties

    public ObservableCollection<Category> VisibleCategories
    {
      get => visibleCategories;
      set
      {
        if (visibleCategories == value)
          return;
        visibleCategories = value;
        OnPropertyChanged("VisibleCategories");
      }
    }

    public Category SelectedCategory
    {
      get => selectedCategory;
      set
      {
        if (selectedCategory == value)
          return;
        selectedCategory = value;
        if (selectedCategory != null)
        {
          SelectedProduct = null;
          CatOrSearchLabel = selectedCategory.OneLineName;
          // Takes a copy so later changes to the category's list do not reach the bound list.
          ItemList = selectedCategory.AssignedProducts.ToList();          
          // Set last so the product view appears only after the label and list are filled.
          ShowProducts = true;
        }
        OnPropertyChanged("SelectedCategory");
      }
    }

    public List<AvailableProduct> ItemList
    {
      get => itemList;
      set
      {
        itemList = value;
        OnPropertyChanged("ItemList");
      }
    }

    public string SearchFilter
    {
      get { return searchFilter; }
      set
      {
        searchFilter = value;
        if (!string.IsNullOrWhiteSpace(searchFilter))
        {
          SelectedProduct = null;
          CatOrSearchLabel = @"Search: " + searchFilter;
          // Only items with a label type set are listed. The match ignores case and finds the text
          // anywhere in the header, e.g. "chick" matches "Grilled Chicken".
          ItemList = Repository.Instance.Items.Where(x => x.LabelType > LabelTemplateType.None && x.LabelHeader.ToLower().Contains(searchFilter.ToLower())).Select(itm => new AvailableProduct
          {
            SmallID = itm.SmallID,
            Name = itm.Name,
            FullImagePath = itm.FullImagePath,
            TileHeader = itm.LabelHeader,
            LabelTypeStr = itm.LabelType.ReplaceUnderscores()
          }).ToList();
          // A blank filter leaves the current list and view as they are.
          ShowProducts = true;
        }

        OnPropertyChanged("SearchFilter");
      }
    }

    public string CatOrSearchLabel
    {
      get => catOrSearchLabel;
      set
      {
        catOrSearchLabel = value;
        OnPropertyChanged("CatOrSearchLabel");
      }
    }

    #endregion

    #region Product Properties 

    public AvailableProduct SelectedProduct
    {
      get => selectedProduct;
      set
      {
        if (selectedProduct == value)
          return;
        selectedProduct = value;
        OnPropertyChanged("SelectedProduct");
      }
    }

    public System.Nullable<int> PrintQuantity
    {
      get { return printQuantity; }
      set
      {
        // This check runs before the null default, so assigning null when the value is already 1
        // still raises the change notice.
        if (printQuantity == value) return;

        // Null becomes 1, so PrintLabel can read .Value without throwing.
        printQuantity = value ?? 1;

        OnPropertyChanged("PrintQuantity");
      }
    }

    public bool ShowProducts
    {
      get => showProducts;
      set
      {
        if (showProducts == value)
          return;
        showProducts = value;
        // Hiding the products also clears the category, so picking the same category again still
        // counts as a change.
        if (!showProducts)
          SelectedCategory = null; //this will deselect the category if the user clicks on the header
        OnPropertyChanged("ShowProducts");
      }
    }

    //Used to track whether a Swipe gesture interrupts a regular mouseup and register it as a printjob
    public int ClickCount
    {
      get => clickCount;
      set
      {
        clickCount = value;
        OnPropertyChanged("ClickCount");
      }
    }
    

    public bool IsSwiping
    {
      get => isSwiping;
      set
      {
        // The stopwatch starts only when a swipe ends, so the next 100 ms of taps can be ignored
        // in PrintLabel.
        if (isSwiping && !value) swipeStopwatch.Restart(); //reset it when isSwiping is set to false or if it's
        isSwiping = value;
      }
    }

    #endregion

    #region Constructor      

    public PrintModeViewModel()
    {
      // Hidden categories are left out of the tiles, but the suggestions below still include them.
      VisibleCategories = new ObservableCollection<Category>(Repository.Instance.Categories.Where(c => !c.Hide));

      //Prepare the list to feed the AutoSuggestBox collection
      var suggestions = new List<SuggestionInfo>();
      foreach (var cat in Repository.Instance.Categories)
      {
        var key = cat.Name;

        for (var i = 0; i < cat.AssignedProducts.Count; i++)
        {
          // Each suggestion is grouped under its category name, so a product in two categories
          // appears once per category.
          suggestions.Add(new SuggestionInfo { Name = cat.AssignedProducts[i].TileHeader, GroupKey = key });
        }
      }

      SearchSource = CollectionViewSource.GetDefaultView(suggestions);
      SearchSource.GroupDescriptions.Add(new PropertyGroupDescription("GroupKey"));
      // The filter reads SearchText, so the view only changes when it is refreshed.
      SearchSource.Filter = new Predicate<object>(FilterSearchBox);
      TextChangedCommand = new DelegateCommand(TextChanged);
      QuerySubmittedCommand = new DelegateCommand(QuerySubmitted);
      GoBackCommand = new DelegateCommand(GoBack);
      PrintCommand = new DelegateCommand(PrintLabel);

      swipeStopwatch = new Stopwatch();
    }

    public bool FilterSearchBox(object value)
    {
      return ((SuggestionInfo)value).Name.ToLower().Contains(SearchText.ToLower());
    }
    #endregion

    #region Event Handlers
    private void TextChanged(object obj)
    {
      // Only programmatic changes refresh the suggestions.
      if (((TextChangedEventArgs)obj).Reason == TextChangeReason.ProgrammaticChange)
      {
        SearchSource.Refresh();
      }
    }

    private void QuerySubmitted(object obj)
    {
      if (!string.IsNullOrWhiteSpace(SearchText))
      {
        SearchFilter = SearchText;
      }
    }

    public void GoBack(object param)
    {
      ShowProducts = false; //this will deselect the category if that's what the user clicks on the header
    }


    public async void PrintLabel(object param)
    {
      // Ignores taps during a swipe and for 100 ms after one ends, so the end of a swipe does not
      // print. 0 ms means no swipe has been timed.
      if (IsSwiping || (swipeStopwatch.ElapsedMilliseconds > 0 && swipeStopwatch.ElapsedMilliseconds < 100)) return;

      //Reset the stopwatch so that double-clicking and mouse lifting events won't trigger a PrintLabel. That would have happened 
      //because the IsSwiping set property reset the stopwatch 
      swipeStopwatch.Reset();
      // Read by the view to tell a tap from an interrupted swipe.
      ClickCount++;

      SelectedProduct = param as AvailableProduct;
      // SelectedProduct is null when param is not an AvailableProduct, which throws here.
      var currItem = Repository.Instance.Items.FirstOrDefault(x => x.SmallID == SelectedProduct.SmallID);
      if (currItem == null) return;//should never be

      //PREP: Pick the user if setting in Options Tab is checked.
      //******************************************************************************
      var currUser = string.Empty;

      // The user name is needed only when the item prints who prepared it.
      if (currItem.InclPreppedBy)
      {
        if (Repository.Instance.LoggedInUser == null)
        {
          // With one user that user is taken without asking. With no users the name is left
          // empty.
          if (Repository.Instance.Users.Count > 1)
          {
            ((MainWindow)Application.Current.MainWindow).btnLogin2_Click(null, null); //Open the user login box
            if (Repository.Instance.LoggedInUser == null) //if no one logged in...
            {
              MyMessageBox.Show("Please log in before printing.", "Unknown User", MessageBoxButton.OK);
              return;
            }
            currUser = Repository.Instance.LoggedInUser.Name;
          }
          else if (Repository.Instance.Users.Count == 1)
            currUser = Repository.Instance.Users[0].Name;
        }
        else currUser = Repository.Instance.LoggedInUser.Name;
      }

      //PRINTER SETUP: before continuing, make sure the right printer is available
      //********************************************************************************************
      if (Repository.Instance.Printers.Count == 0)
      {
        //No printer and never added one before. so create the default printer record in
        //the collection with temp variables, which will save when the LabelPrinterMgr
        //object is created, which the Print() method does.
        MainWindow.IsBusy = true;
        // Runs off the UI thread while the busy indicator shows; the count is checked again
        // afterwards because creation can fail.
        await Task.Run(() => AdminPage.CreateDefaultPrinter());
        MainWindow.IsBusy = false;

        if (Repository.Instance.Printers.Count == 0)
        {
          MyMessageBox.Show("Please visit the System -> Printer Tab to configure your printer(s) before printing.", "Missing Printer Configuration", MessageBoxButton.OK);
          return;
        }

        //Now save the prefered paper type to visual bind to the temp printer's PaperTypeName property
        currItem.TargetPaper = currItem.TargetPaper; //do it to trigger the label printer editor control to refresh       
      }
      else
      {
        //If there's a printer, now make sure the right paper type is available
        if (currItem.TargetPrinter is null)
        {
          // A printer exists but none has this item's paper type, so printing stops.
          MyMessageBox.Show("No printer with the required paper type (" + currItem.TargetPaper.ReplaceUnderscores().Trim() + ") was found. Visit the System -> Printer Tab to configure your printer.", "Incompatible Paper Type", MessageBoxButton.OK);
          App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + " – No printer with the required paper type (" + currItem.TargetPaper.ReplaceUnderscores().Trim() + ") was found.");
          return;
        }

        //only relevant if a Printer record was found
        if (currItem.TargetPrinter.Name is null) //driver isn't loaded and target printer wasn't found
        {
          //So get the attached printers into the SupportedPrinter collection
          MainWindow.IsBusy = true;
          // Printer names are filled in only after a refresh, so one refresh is tried before
          // giving up.
          await Task.Run(() => AdminPage.RefreshPrinterStatus());
          MainWindow.IsBusy = false;

          //And check again, now that the printer's backend loaded
          if (currItem.TargetPrinter.Name is null) //driver isn't loaded and target printer wasn't found
          {
            //But additionally check that at least one printer of the required paper type was
            //driver loaded (status online), so we don't show this message when they just don't have any printers connected.
            if (AdminPage.SupportedPrinters.Count > 0)
            {
              // The message is shown only when some supported printer is attached; otherwise the
              // attempt just returns after logging.
              MyMessageBox.Show(@"Target printer not found. Ensure your printer is connected to a USB port, is turned on, and the LED light is green.", "Missing Printer", MessageBoxButton.OK);
            }
            App.Logger.Log(NLog.LogLevel.Trace, App.CurrentVersionNum + " – No printer with MAC address " + currItem.TargetPrinter.MacAddr + " was found.");
            return;
          }
        }
      }

      //Ready to print, call the static module "lib" function. It's a static module-like function because
      //all the printers should share a same database and detected-printer collection. This way, we only have to update and maintain
      //one copy across all print pages. A single-instance object would've been needed to meet that condition, but using static
      //properties and methods in a static class makes the code simpler here. Plus, we can also call the function from anywhere in the app
      //without instantiating a printer object, although that wouldn't make sense from an OOP standpoint. 
      //We're also having to address the problem of how to update the object when the printer record updates (i.e. name or active status).
      //******************************************************************************
      //Print out the number of copies set by the user, then reset it to 1 for each print job
      Print(currItem, printQuantity.Value, currUser);
      // The quantity goes back to 1 after each print so the next job does not reuse it.
      PrintQuantity = 1;
    }

    /// <summary>
    /// Static so it can be called without this view model. It chooses the label type from
    /// item.LabelType; anything other than the two prep types prints a combo label.
    /// </summary>
    public static void Print(FoodItem item, int quantity, string userName)
    {
      // Printing is refused once today's date is past the licence expiry date, whatever the label
      // type.
      if( DateTime.Today > App.APP_EXP_DATE)
      {
        MyMessageBox.Show("Unable to print. Click the Help button to download the latest update or contact VELTADOR tech support for assistance.",
          "Unable to Print", MessageBoxButton.OK, MyMessageBoxImage.Exclamation);
        return;
      }

      // Each label type has its own print call and field set.
      if (item.LabelType == LabelTemplateType.Prep_Compact)
      {
        // The null-coalescing on text fields turns a null from ToAscii into an empty string, so
        // the label gets no null text.
        var labelToPrint = new PrepLabel()
        {
          TargetPaper = item.TargetPaper,
          TargetPrinter = item.TargetPrinter,
          Title = item.LabelHeader.ToAscii() ?? string.Empty,
          //an unprocessed value lying in the db. PrepModeViewModel.cs handles the logic to decide when to print it.
          PreppedBy = item.InclPreppedBy ? userName.ToAscii() : string.Empty,
          PreppedOn = DateTime.Now,
          LifeMonths = (int)item.LifeMos, //may throw an error is value is null, but that'll mean of form page has side-stepped validation
          LifeDays = (int)item.LifeDays,
          LifeHours = (int)item.LifeHours,
          UseByFocus = item.UseByFocus,
          Footnote = item.Footnote.ToAscii() ?? string.Empty,
          FootnoteAlign = item.FootnoteAlign,
          HighlightUseBy = item.HighlightUseBy,
          InclLocAddress = item.InclLocAddress
        };

        LabelPrinterMgr.PrintPrepCompact(labelToPrint, quantity); 
      }
      else if (item.LabelType == LabelTemplateType.Prep_Large)
      {
        var labelToPrint = new PrepLargeLabel()
        {
          TargetPaper = item.TargetPaper,
          TargetPrinter = item.TargetPrinter,
          Title = item.LabelHeader.ToAscii() ?? string.Empty,
          //an unprocessed value lying in the db. PrintPrepInterface will handle the logic to decide when to print it.
          PreppedBy = item.InclPreppedBy ? userName.ToAscii() : string.Empty,
          PreppedOn = DateTime.Now,
          LifeMonths = (int)item.LifeMos,
          LifeDays = (int)item.LifeDays,
          LifeHours = (int)item.LifeHours,
          UseByFocus = item.UseByFocus,
          Footnote = item.Footnote.ToAscii() ?? string.Empty,
          FootnoteAlign = item.FootnoteAlign,
          HighlightUseBy = item.HighlightUseBy,
          PrepByTag = item.PrepByTag.ToAscii() ?? string.Empty,
          PrepByLgFont = item.PrepByLgFont,
          UseByTag = item.UseByTag.ToAscii() ?? string.Empty,
          InclLocAddress = item.InclLocAddress,
          SKU = item.SKU.ToAscii() ?? string.Empty,
          Price = item.Price.ToAscii() ?? string.Empty
        };

        LabelPrinterMgr.PrintPrepLarge(labelToPrint, quantity);
      }
      else
      {
        var labelToPrint = new ComboLabel()
        {
          TargetPaper = item.TargetPaper,
          TargetPrinter = item.TargetPrinter,
          Title = item.LabelHeader.ToAscii() ?? string.Empty,
          IsLandscape = item.IsLandscape,
          IsSplit = item.IsSplit,
          NutriFormat = item.NutriFormat,
          //an unprocessed value lying in the db. PrepModeViewModel.cs will handle the logic to decide when to print it:
          PreppedBy = item.InclPreppedBy ? userName.ToAscii() : string.Empty,
          PreppedOn = DateTime.Now,
          LifeMonths = (int)item.LifeMos,
          LifeDays = (int)item.LifeDays,
          LifeHours = (int)item.LifeHours,
          UseByFocus = item.UseByFocus,
          EnjoyThru = item.EnjoyThru,
          HighlightUseBy = item.HighlightUseBy,
          InclLocAddress = item.InclLocAddress,
          SKU = item.SKU.ToAscii() ?? string.Empty,
          Price = item.Price.ToAscii() ?? string.Empty,
          Servings = item.Servings.ToAscii() ?? string.Empty,
          ServingSize = item.ServSize.ToAscii() ?? string.Empty,
          Calories = item.Calories.ToAscii() ?? string.Empty,
          TotalFat = item.TotalFat.ToAscii() ?? string.Empty,
          TotalFatDV = item.TotalFatDV.ToAscii() ?? string.Empty,
          SatFat = item.SatFat.ToAscii() ?? string.Empty,
          SatFatDV = item.SatFatDV.ToAscii() ?? string.Empty,
          TransFat = item.TransFat.ToAscii() ?? string.Empty,
          Cholesterol = item.Cholesterol.ToAscii() ?? string.Empty,
          CholesDV = item.CholesDV.ToAscii() ?? string.Empty,
          Sodium = item.Sodium.ToAscii() ?? string.Empty,
          SodiumDV = item.SodiumDV.ToAscii() ?? string.Empty,
          TotalCarb = item.TotalCarb.ToAscii() ?? string.Empty,
          TotalCarbDV = item.TotalCarbDV.ToAscii() ?? string.Empty,
          Fiber = item.Fiber.ToAscii() ?? string.Empty,
          FiberDV = item.FiberDV.ToAscii() ?? string.Empty,
          Sugars = item.Sugars.ToAscii() ?? string.Empty,
          AddSugars = item.AddSugars.ToAscii() ?? string.Empty,
          AddSugarsDV = item.AddSugarsDV.ToAscii() ?? string.Empty,
          Protein = item.Protein.ToAscii() ?? string.Empty,
          VitD = item.VitD.ToAscii() ?? string.Empty,
          VitDDV = item.VitDDV.ToAscii() ?? string.Empty,
          Calcium = item.Calcium.ToAscii() ?? string.Empty,
          CalciumDV = item.CalciumDV.ToAscii() ?? string.Empty,
          Iron = item.Iron.ToAscii() ?? string.Empty,
          IronDV = item.IronDV.ToAscii() ?? string.Empty,
          Potassium = item.Potassium.ToAscii() ?? string.Empty,
          PotassiumDV = item.PotassiumDV.ToAscii() ?? string.Empty,
          Ingredients = item.Ingredients.ToAscii() ?? string.Empty,
          IngLgFont = item.IngLgFont,
          IngAlign = item.IngAlign,
          Warning = item.Warning.ToAscii() ?? string.Empty,
          WarningBold = item.WarningBold,
          WarningAlign = item.WarningAlign,
          Weight = item.Weight.ToAscii() ?? string.Empty,
          WeightBold = item.WeightBold,
          WeightAlign = item.WeightAlign,
          Instructions = item.Instructions.ToAscii() ?? string.Empty,
          InstLgFont = item.InstLgFont,
          InstAlign = item.InstAlign,
          Footnote = item.Footnote.ToAscii() ?? string.Empty,
          FootnoteAlign = item.FootnoteAlign
        };         

        //Ready to print, call the static module "lib" function. It's a static module-like function because
        //all the printers share a same database and detected-printer collection. This way, we only have to update and maintain
        //one copy across all print pages. A single-instance object would've been needed to meet that condition, but using static
        //properties and methods in a static class makes the code simpler here. Plus, we can also call the function from anywhere in the app
        //without instantiating a printer object, although that wouldn't make sense from an OOP standpoint. 
        //We're also having to address the problem of how to update the object when the printer record updates (i.e. name or active status).
        //******************************************************************************
        //Print out the number of copies set by the user, then reset it to 1 for each print job
        LabelPrinterMgr.PrintGrabnGo(labelToPrint, quantity);

      }
    }

    #endregion

  }

  /// <summary>
  /// One entry in the search box dropdown. GroupKey is the category name used to group entries.
  /// </summary>
  public class SuggestionInfo
  {
    public string Name { get; set; }

    public string GroupKey { get; set; }
  }
}
