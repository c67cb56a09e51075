/*
 * Backs the item (label) edit form: each command wraps a handler that receives the form's
 * CommandParameter, usually the FoodItem being edited. Images are picked, copied or cropped into
 * the application image folder and stored on the item as a file name relative to that folder.
 * Saves convert the shared Repository.Instance collections into DBReady types, pass them to
 * TTDatabase and then set the in-memory collection to null. Deleting or renaming an item first
 * looks for its id in the equipment, tilt, cooking, cooling and one-item groups. Printing makes
 * sure a printer is known through AdminPage before it calls PrintModeViewModel.Print.
 */
using ImageMagick;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using BRADEVAN;
using System.Threading.Tasks;
using System.Windows.Media.Animation;

namespace GARLALIX
{
    /// <summary>
    /// State that decides when warnings appear is kept per form: FormIsDirty, plus a flag that is
    /// reset whenever a different CurrentItem is assigned. Property changes are raised through
    /// OnPropertyChanged from the base class.
    /// </summary>
    class ItemDataFormViewModel : ViewModelBase
    {
        /// <summary>
        /// Used in two ways: as the 300x300 crop target in CropImage, and as half of the 600-pixel
        /// limit on width plus height in IsImageAcceptableSize.
        /// </summary>
        private const int MAX_IMG_WIDTH = 300, MAX_IMG_HEIGHT = 300;
        /// <summary>
        /// Set once the rename prompt has been answered for the current item, so ConfirmNameChange
        /// stays silent until CurrentItem changes to another item.
        /// </summary>
        private bool itemNameChangeWarningGiven;
        private bool formIsDirty;
        private bool isFromSearchResult;
        private bool isFromCategoryForm;
        private bool isBusy;
        private string busyText;
        public ICommand BrowseImgCommand { get; set; }
        public ICommand RemoveImgCommand { get; set; }
        public ICommand RemoveFromCatsCommand { get; set; }
        public ICommand PrintCommand { get; set; }
        public ICommand ReplicateCommand { get; set; }
        public ICommand SetDefaultCommand { get; set; }
        public ICommand TargetPaperCommand { get; set; }
        /// <summary>
        /// Raising the dirty flag also updates CurrentItem: a real edit clears IsNewBlankItem,
        /// while a dirty flag caused by a label type change only consumes LabelTypeChanged and
        /// leaves IsNewBlankItem as it was.
        /// </summary>
        public bool FormIsDirty
        {
            get => formIsDirty;
            set
            {
                formIsDirty = value; OnPropertyChanged(nameof(FormIsDirty));
                if (CurrentItem != null)
                {
                    // Trace: LabelTypeChanged true and value true takes the else branch, so
                    // LabelTypeChanged becomes false. The next FormIsDirty = true then clears
                    // IsNewBlankItem. Setting false takes the else branch as well.
                    if (formIsDirty && !CurrentItem.LabelTypeChanged)
                    {
                        CurrentItem.IsNewBlankItem = false;
                    }
                    else
                    {
                        CurrentItem.LabelTypeChanged = false;
                    }
                }
            }
        }
        public bool IsFromSearchResult { get => isFromSearchResult; set { isFromSearchResult = value; OnPropertyChanged(nameof(IsFromSearchResult)); } }
        public bool IsFromCategoryForm { get => isFromCategoryForm; set { isFromCategoryForm = value; OnPropertyChanged(nameof(IsFromCategoryForm)); } }
        /// <summary>
        /// Every assignment, true or false, also resets BusyText to the printer message, so
        /// HasBusyText is true after the first use. PrintLabel is the only caller in this class.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                BusyText = "Configuring Printer\n\nPlease wait...";
            }
        }
        /// <summary>
        /// Raises HasBusyText together with BusyText because HasBusyText is computed from it and
        /// has no setter of its own.
        /// </summary>
        public string BusyText
        {
            get => busyText;
            set
            {
                busyText = value;
                OnPropertyChanged(nameof(BusyText));
                OnPropertyChanged(nameof(HasBusyText));
            }
        }
        public bool HasBusyText => !string.IsNullOrWhiteSpace(BusyText);
        /// <summary>
        /// Raises no change notification. GetItemsBySearch reads it when called and needs it to be
        /// non-null.
        /// </summary>
        public string SearchFilter { get; set; }
        private FoodItem currentItem;
        /// <summary>
        /// Assigning the same instance does nothing. A different instance re-enables the rename
        /// warning. No property change is raised from here.
        /// </summary>
        public FoodItem CurrentItem
        {
            get => currentItem;
            set
            {
                if (currentItem != value)
                {
                    currentItem = value;
                    itemNameChangeWarningGiven = false;
                }
            }
        }
        /// <summary>
        /// ConfirmNameChange compares the text box against this value and writes it back into the
        /// box when the user declines a rename.
        /// </summary>
        public string ItemNameBackup { get; set; }

        /// <summary>
        /// Each DelegateCommand forwards the bound CommandParameter as the object argument. The
        /// handlers test or cast that argument themselves.
        /// </summary>
        public ItemDataFormViewModel()
        {
            BrowseImgCommand = new DelegateCommand(AssignImage);
            RemoveImgCommand = new DelegateCommand(RemoveImage);
            RemoveFromCatsCommand = new DelegateCommand(RemoveFromCategories);
            PrintCommand = new DelegateCommand(PrintLabel);
            ReplicateCommand = new DelegateCommand(ReplicateLabel);
            SetDefaultCommand = new DelegateCommand(SetAsDefault);
            TargetPaperCommand = new DelegateCommand(AssignTargetPaper);
        }
        /// <summary>
        /// Does nothing unless the parameter is a FoodItem. A cancelled dialog or a rejected image
        /// leaves ImageUrl and the dirty flag untouched.
        /// </summary>
        public void AssignImage(object param)
        {
            if (!(param is FoodItem item))
            {
                return;
            }
            var imageUrl = ChooseImage();
            if (imageUrl != null)
            {
                item.ImageUrl = imageUrl;
                FormIsDirty = true;
            }
        }
        /// <summary>
        /// Lets the user pick an image and returns its file name in the image folder, or null when
        /// no image was taken.
        /// </summary>
        internal static string ChooseImage()
        {
            // The folder is ensured before ImageDirPath is read, because that path becomes the
            // dialog's start folder, the copy target and the prefix stripped from the result.
            App.EnsureValidImageDir();
            var imgFilePath = App.ImageDirPath;
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = imgFilePath,
                // Set filter for file extension
                Filter = "Image files (*.bmp, *.gif, *.ico, *.jpeg, *.jpg, *.png, *.tif, *.tiff)|*.bmp;*.gif;*.ico;*.jpeg;*.jpg;*.png;*.tif;*.tiff|All files (*.*)|*.*",
                FilterIndex = 1,
            };

            // Display OpenFileDialog by calling ShowDialog method
            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool. Cancel or closing the dialog gives false or
            // null, and both fall through to return null.
            if (result == true)
            {
                var inFileInfo = new FileInfo(dlg.FileName);
                var inputFilePath = inFileInfo.FullName;
                // The out values come from the same decoder read that sizes the image. They are
                // passed to CropImage so it does not read the size again.
                if (IsImageAcceptableSize(inputFilePath, out var origWidth, out var origHeight))
                {
                    string destinationPath = inputFilePath;
                    // This is an exact string comparison of folder paths. A file already inside
                    // the image folder is not copied, and its own full path is used as
                    // destinationPath.
                    if (inFileInfo.DirectoryName != imgFilePath)
                    {
                        //copy image file to image folder
                        string originalFileNameOnly = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                        string extension = System.IO.Path.GetExtension(dlg.FileName);
                        string destDirectory = imgFilePath;
                        destinationPath = System.IO.Path.Combine(destDirectory, originalFileNameOnly + extension);
                        int counter = 1;
                        // Example: if photo.png exists, the loop tries photo(1).png and then
                        // photo(2).png, stopping at the first name that is not in the folder.
                        while (File.Exists(destinationPath))
                        {
                            string tempFileName = string.Format("{0}({1})", originalFileNameOnly, counter++);
                            destinationPath = System.IO.Path.Combine(destDirectory, tempFileName + extension);
                        }
                        // The length is checked on the final, de-duplicated full path, before
                        // anything is copied, so a name that is too long leaves no file behind.
                        if (destinationPath.Length > 255)
                        {
                            MyMessageBox.Show("The filename for the image you selected is too long. Try shortening its name and try again.", "Invalid File");
                            return null;
                        }
                        // The false argument means an existing destination is not overwritten. The
                        // loop above has already chosen a name that was free when it checked.
                        inFileInfo.CopyTo(destinationPath, false);
                    }
                    // Strips the folder prefix plus one character for the separator. The item
                    // stores only the file name, for example photo(1).png.
                    return destinationPath.Remove(0, imgFilePath.Length + 1);
                }
                else
                {
                    // Answering No skips the crop and reaches the final return null, so the item
                    // keeps its previous image.
                    if (MyMessageBox.Show("The image selected exceeds the acceptable size and should be resized to 300x300 pixels.\n\nWould you like this app to attempt to resize/crop the image?", "Invalid File", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Any exception from reading, resizing or writing the image is logged
                            // at Trace level and reported, and the method then returns null.
                            return CropImage(inputFilePath, imgFilePath, origWidth, origHeight);
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Log(LogLevel.Trace, $"{App.CurrentVersionNum}  –  Error resizing {inputFilePath}: {ex}");
                            MyMessageBox.Show("An error occurred attempting to resize the image. Try resizing the image in an image editor app, or contact VELTADOR Tech Support for assitance.", "Operation Failed");
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Crops the image to 300x300 around its center, scaling it first when both sides are
        /// larger, and writes it to the image folder as JPEG; returns the new file name.
        /// </summary>
        internal static string CropImage(string inputFilePath, string imgFilePath, int origWidth, int origHeight)
        {
            var image = new MagickImage(inputFilePath);
            // Only an image larger than 300 on both sides is scaled. If only one side is over 300,
            // the image goes to the crop at its original size.
            if (origWidth > MAX_IMG_WIDTH && origHeight > MAX_IMG_HEIGHT)
            {
                int newWidth, newHeight;
                // The decimal ratio keeps the fraction. For example, 800x600 gives 1.3333, not the
                // 1 that integer division would give.
                var imgRatio = (decimal)origWidth / origHeight;
                // Landscape trace: 800x600 becomes height 300 and width round(300 x 1.3333) = 400.
                // A square such as 500x500 is not landscape and takes the portrait branch, giving
                // 300x300.
                if (origWidth > origHeight) //landscape
                {
                    newHeight = MAX_IMG_HEIGHT;
                    newWidth = (int)Math.Round(newHeight * imgRatio);
                }
                else //portrait
                {
                    // Portrait trace: 600x900 has a ratio of 0.6667, so the width becomes 300 and
                    // the height round(300 / 0.6667) = 450.
                    newWidth = MAX_IMG_WIDTH;
                    newHeight = (int)Math.Round(newWidth / imgRatio);
                }
                // The uint casts are safe here: both sides are at least 300 after the branches
                // above.
                var size = new MagickGeometry((uint)newWidth, (uint)newHeight);
                image.Resize(size);
            }
            //Get center of image & the middle of the label
            MagickGeometry cropBounds = new MagickGeometry(MAX_IMG_WIDTH, MAX_IMG_HEIGHT);
            // Center gravity keeps the middle region. For the 400x300 example, 50 pixels are
            // removed from the left and from the right.
            image.Crop(cropBounds, Gravity.Center);
            // ResetPage clears the canvas offset that the crop leaves behind, so the
            // written file starts at 0,0.
            image.ResetPage();

            // The output is JPEG whatever the input format, and it is named after the source with
            // _Crop added. The name alone is returned, which matches the relative form used by
            // ChooseImage.
            var filename = System.IO.Path.GetFileNameWithoutExtension(inputFilePath) + "_Crop.jpg";
            image.Write(System.IO.Path.Combine(imgFilePath, filename));
            return filename;
        }
        /// <summary>
        /// Reads only the pixel size through a WPF BitmapFrame. The using block closes the file
        /// stream on both return paths.
        /// </summary>
        private static bool IsImageAcceptableSize(string fileName, out int imgWidth, out int imgHeight)
        {
            using (var file = System.IO.File.OpenRead(fileName))
            {
                var decoder = System.Windows.Media.Imaging.BitmapFrame.Create(file, BitmapCreateOptions.DelayCreation,
                    BitmapCacheOption.None);
                imgWidth = decoder.PixelWidth;
                imgHeight = decoder.PixelHeight;
                // The test is on the sum, not on each side: 300x300 (600) passes, 301x300 (601)
                // fails, and 500x100 (600) also passes.
                if (imgWidth + imgHeight > (MAX_IMG_WIDTH * 2))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Clears the image reference on the item. The image file stays in the image folder.
        /// </summary>
        public void RemoveImage(object param)
        {
            if (!(param is FoodItem item))
            {
                return;
            }
            item.ImageUrl = null;
            FormIsDirty = true;
        }
        /// <summary>
        /// When an item is opened from search results and its SmallID is 0, CurrentItem is a new
        /// item added to the search results only, not to the repository. Its edits are first copied
        /// into the first SmallID 0 entry, or the item itself is added when there is none, so the
        /// save below includes them.
        /// </summary>
        public void SaveProductsToDB()
        {
            if (IsFromSearchResult && CurrentItem.SmallID == 0)
            {
                var first = Repository.Instance.Items.FirstOrDefault(x => x.SmallID == 0);
                first?.CopyChanges(CurrentItem);
                if (first == null)
                    Repository.Instance.Items.Add(CurrentItem);
            }
            // Every item in Repository.Instance.Items is converted and saved, not just
            // CurrentItem.
            List<DBReadyFoodItem> itemsToSave = new List<DBReadyFoodItem>();
            for (int i = 0; i < Repository.Instance.Items.Count; i++)
            {
                FoodItem product = Repository.Instance.Items[i];
                itemsToSave.Add(new DBReadyFoodItem(product));
            }
            Repository.Instance.TTDatabase.SaveItems(itemsToSave);
            // Clears the in-memory item list once the save call returns. Each category then drops
            // its product lists and rebuilds its Items id array from SelectedList.
            Repository.Instance.Items = null;
            for (int i = 0; i < Repository.Instance.Categories.Count; i++)
            {
                Repository.Instance.Categories[i].AvailableProducts = null;
                Repository.Instance.Categories[i].RefreshSelectedProducts();
                Repository.Instance.Categories[i].Items = Repository.Instance.Categories[i].SelectedList.ToArray();
            }
        }
        /// <summary>
        /// Saves every category in the repository, then sets the in-memory Categories to null, as
        /// SaveProductsToDB does for Items.
        /// </summary>
        public void SaveCategoriesToDB()
        {
            List<DBReadyCategory> catsToSave = new List<DBReadyCategory>();
            for (int i = 0; i < Repository.Instance.Categories.Count; i++)
            {
                Category category = Repository.Instance.Categories[i];
                catsToSave.Add(new DBReadyCategory(category));
            }
            Repository.Instance.TTDatabase.SaveCategories(catsToSave);
            Repository.Instance.Categories = null;
        }
        /// <summary>
        /// Returns whether the caller should go ahead with deleting the item. Before any prompt,
        /// the id is removed from every in-memory group. A decline sets the changed collections to
        /// null, and an accept saves them.
        /// </summary>
        public bool ConfirmDeletion(short idToDelete)
        {
            // With the configuration flag set, the first 20 items are protected while the
            // GlobalSettings flag is on. When that flag is off, the configuration flag is cleared
            // and saved instead, and the deletion goes on.
            if (Repository.Instance.Configuration.IsSubway && Repository.Instance.Items.Count <= 20)
            {
                if (Repository.Instance.GlobalSettings.TempTakerEnabled)
                {
                    MyMessageBox.Show("The first " + 20 + " items are used to populate the Contoso Food Temperature Recording Log and cannot be deleted.", "Invalid Operation", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else
                {
                    Repository.Instance.Configuration.IsSubway = false; //auto turn off this functionality
                    // The returned value is discarded and not awaited, so the checks below run
                    // without waiting for that save.
                    _ = Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
                }
            }
            // One flag per collection type records what was changed, so that only those
            // collections are later reset or saved.
            bool didFind = false, didFindTilt = false, didFindDynaTilt = false, didFindCooking = false, didFindDynaCook = false, didFindCooling = false, didFindDynaCooling = false, didFindOneItem = false;
            foreach (Equipment equipment in Repository.Instance.Equipment)
            {
                if (equipment.Items == null)
                {
                    continue;
                }
                // The group gets a new array without the id; the old array is not changed in
                // place. The same pattern is used for the tilt, dynamic tilt and cooling groups
                // below.
                if (Array.Exists(equipment.Items, id => id == idToDelete))
                {
                    didFind = true;
                    equipment.Items = equipment.Items.Where(id => id != idToDelete).ToArray();
                }
            }
            foreach (TiltSet tiltG in Repository.Instance.TiltSets)
            {
                if (tiltG.Items == null)
                {
                    continue;
                }
                if (Array.Exists(tiltG.Items, id => id == idToDelete))
                {
                    didFindTilt = true;
                    tiltG.Items = tiltG.Items.Where(id => id != idToDelete).ToArray();
                }
            }
            foreach (DynamicTiltGroup dGrp in Repository.Instance.DynamicTiltGroups)
            {
                if (dGrp.Items == null)
                {
                    continue;
                }
                if (Array.Exists(dGrp.Items, id => id == idToDelete))
                {
                    didFindDynaTilt = true;
                    dGrp.Items = dGrp.Items.Where(id => id != idToDelete).ToArray();
                }
            }
            // Cooking groups hold cooking-item ids, not item ids. Example: if item 7 has cooking
            // items 12 and 15, a cooking group holding [3, 12, 15] becomes [3].
            var cookingItemIdsToDelete = Repository.Instance.CookingItems.Where(itm => itm.ItemID == idToDelete).Select(itm => itm.SmallID).ToArray();
            if (cookingItemIdsToDelete.Length > 0)
            {
                // When the user cancels, CookingItems is nulled with the groups below, so it reloads.
                Repository.Instance.CookingItems.RemoveAll(itm => Array.Exists(cookingItemIdsToDelete, id => id == itm.SmallID));
                foreach (CookingGroup cookingGroup in Repository.Instance.CookingGroups)
                {
                    if (cookingGroup.Items == null)
                    {
                        continue;
                    }
                    // A group counts as changed if it contains any of the cooking-item ids found
                    // for this item.
                    if (Array.Exists(cookingGroup.Items, id => Array.Exists(cookingItemIdsToDelete, itemId => itemId == id)))
                    {
                        didFindCooking = true;
                        cookingGroup.Items = cookingGroup.Items.Where(id => !Array.Exists(cookingItemIdsToDelete, itemId => itemId == id)).ToArray();
                    }
                }
                foreach (DynamicCookingGroup dGrp in Repository.Instance.DynamicCookingGroups)
                {
                    if (dGrp.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(dGrp.Items, id => Array.Exists(cookingItemIdsToDelete, itemId => itemId == id)))
                    {
                        didFindDynaCook = true;
                        dGrp.Items = dGrp.Items.Where(id => !Array.Exists(cookingItemIdsToDelete, itemId => itemId == id)).ToArray();
                    }
                }
            }
            foreach (CoolingGroup coolingGroup in Repository.Instance.CoolingGroups)
            {
                if (coolingGroup.Items == null)
                {
                    continue;
                }
                if (Array.Exists(coolingGroup.Items, id => id == idToDelete))
                {
                    didFindCooling = true;
                    coolingGroup.Items = coolingGroup.Items.Where(id => id != idToDelete).ToArray();
                }
            }
            foreach (DynamicCoolingGroup dGrp in Repository.Instance.DynamicCoolingGroups)
            {
                if (dGrp.Items == null)
                {
                    continue;
                }
                if (Array.Exists(dGrp.Items, id => id == idToDelete))
                {
                    didFindDynaCooling = true;
                    dGrp.Items = dGrp.Items.Where(id => id != idToDelete).ToArray();
                }
            }
            // One-item groups are removed whole, not edited, because each one points at a single
            // ItemID.
            if (Repository.Instance.OneItemGroups.Any(grp => grp.ItemID == idToDelete))
            {
                didFindOneItem = true;
                Repository.Instance.OneItemGroups.RemoveAll(grp => grp.ItemID == idToDelete);
            }

            // When no group referenced the item, the else branch below runs instead, with its own
            // simpler prompt.
            if (didFind || didFindTilt || didFindOneItem || didFindDynaTilt || didFindCooking || didFindDynaCook || didFindCooling || didFindDynaCooling)
            {
                string msg = "NOTE: This item is currently being referenced in the Temp-Taker® app. If you are using Temp-Taker®, you may wish to not delete this item and instead click the button in the parent window to remove it from all Prep-Pal categories.\n\n Are you sure you wish to delete this item?";
                // The warning is shown only when the GlobalSettings flag is on. With the flag off,
                // the condition is false without a prompt, so the edited groups are saved.
                if (Repository.Instance.GlobalSettings.TempTakerEnabled && (MyMessageBox.Show(msg, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No))
                {
                    //discard changes (user chose not to delete item)
                    if (didFindTilt)
                    {
                        // Each collection that was changed is set to null so that its edits are
                        // dropped. Unchanged collections keep their current contents.
                        Repository.Instance.TiltSets = null;
                    }
                    if (didFind)
                    {
                        Repository.Instance.Equipment = null;
                    }
                    if (didFindCooking)
                    {
                        Repository.Instance.CookingGroups = null;
                    }
                    if (didFindDynaTilt)
                    {
                        Repository.Instance.DynamicTiltGroups = null;
                    }
                    if (didFindDynaCook)
                    {
                        Repository.Instance.DynamicCookingGroups = null;
                    }
                    if (didFindCooling)
                    {
                        Repository.Instance.CoolingGroups = null;
                    }
                    if (didFindDynaCooling)
                    {
                        Repository.Instance.DynamicCoolingGroups = null;
                    }
                    if (didFindOneItem)
                    {
                        Repository.Instance.OneItemGroups = null;
                    }
                    // CookingItems had matching entries removed even when no group held them, so
                    // it is reset whenever any matches were found.
                    if (cookingItemIdsToDelete.Length > 0)
                    {
                        Repository.Instance.CookingItems = null;
                    }
                    return false;
                }
                else //user chose to delete item
                {
                    // Each collection that was changed is saved in full, converted entry by entry
                    // into its DBReady type.
                    if (didFindTilt)
                    {
                        List<DBReadyTiltSet> tiltsToSave = new List<DBReadyTiltSet>();
                        for (int i = 0; i < Repository.Instance.TiltSets.Count; i++)
                        {
                            TiltSet tilt = Repository.Instance.TiltSets[i];
                            tiltsToSave.Add(new DBReadyTiltSet(tilt));
                        }
                        Repository.Instance.TTDatabase.SaveTiltSets(tiltsToSave);
                    }
                    if (didFind)
                    {
                        List<DBReadyEquipment> equipToSave = new List<DBReadyEquipment>();
                        for (int i = 0; i < Repository.Instance.Equipment.Count; i++)
                        {
                            Equipment equip = Repository.Instance.Equipment[i];
                            equipToSave.Add(new DBReadyEquipment(equip));
                        }
                        Repository.Instance.TTDatabase.SaveEquipment(equipToSave);
                    }
                    if (didFindCooking)
                    {
                        List<DBReadyCookingGroup> cookingGroupsToSave = new List<DBReadyCookingGroup>();
                        for (int i = 0; i < Repository.Instance.CookingGroups.Count; i++)
                        {
                            CookingGroup group = Repository.Instance.CookingGroups[i];
                            cookingGroupsToSave.Add(new DBReadyCookingGroup(group));
                        }
                        Repository.Instance.TTDatabase.SaveCookingGroups(cookingGroupsToSave);
                    }
                    if (didFindDynaTilt)
                    {
                        List<DBReadyDynamicTiltGroup> grpsToSave = new List<DBReadyDynamicTiltGroup>();
                        for (int i = 0; i < Repository.Instance.DynamicTiltGroups.Count; i++)
                        {
                            DynamicTiltGroup group = Repository.Instance.DynamicTiltGroups[i];
                            grpsToSave.Add(new DBReadyDynamicTiltGroup(group));
                        }
                        // The returned value is discarded here too, so the dynamic group saves are
                        // not awaited before the method goes on.
                        _ = Repository.Instance.TTDatabase.SaveDynamicTiltGroups(grpsToSave, true);
                    }
                    if (didFindDynaCook)
                    {
                        List<DBReadyDynamicCookingGroup> dynaCookingGroupsToSave = new List<DBReadyDynamicCookingGroup>();
                        for (int i = 0; i < Repository.Instance.DynamicCookingGroups.Count; i++)
                        {
                            DynamicCookingGroup group = Repository.Instance.DynamicCookingGroups[i];
                            dynaCookingGroupsToSave.Add(new DBReadyDynamicCookingGroup(group));
                        }
                        _ = Repository.Instance.TTDatabase.SaveDynamicCookingGroups(dynaCookingGroupsToSave, true);
                    }
                    if (didFindCooling)
                    {
                        List<DBReadyCoolingGroup> coolingGroupsToSave = new List<DBReadyCoolingGroup>();
                        for (int i = 0; i < Repository.Instance.CoolingGroups.Count; i++)
                        {
                            CoolingGroup group = Repository.Instance.CoolingGroups[i];
                            coolingGroupsToSave.Add(new DBReadyCoolingGroup(group));
                        }
                        Repository.Instance.TTDatabase.SaveCoolingGroups(coolingGroupsToSave);
                    }
                    if (didFindDynaCooling)
                    {
                        List<DBReadyDynamicCoolingGroup> dynaCoolingGroupsToSave = new List<DBReadyDynamicCoolingGroup>();
                        for (int i = 0; i < Repository.Instance.DynamicCoolingGroups.Count; i++)
                        {
                            DynamicCoolingGroup group = Repository.Instance.DynamicCoolingGroups[i];
                            dynaCoolingGroupsToSave.Add(new DBReadyDynamicCoolingGroup(group));
                        }
                        _ = Repository.Instance.TTDatabase.SaveDynamicCoolingGroups(dynaCoolingGroupsToSave, true);
                    }
                    if (didFindOneItem)
                    {
                        Repository.Instance.TTDatabase.SaveOneItemGroups(Repository.Instance.OneItemGroups.ToList(), true);
                    }
                    // Programs and calendar programs are saved again only when one-item or dynamic
                    // groups changed, after UpdateProgramItemElements has run.
                    if (didFindOneItem || didFindDynaTilt || didFindDynaCook || didFindDynaCooling)
                    {
                        Repository.Instance.UpdateProgramItemElements();
                        //convert collection DBReadyProgram
                        var progsToSave = new List<DBReadyProgram>(Repository.Instance.Programs.Count);
                        foreach (Program program in Repository.Instance.Programs)
                        {
                            progsToSave.Add(new DBReadyProgram(program));
                        }
                        //save programs to DB
                        Repository.Instance.TTDatabase.SavePrograms(progsToSave, true);

                        //convert collection to DBReadyCalendarProgram
                        var calProgsToSave = new List<DBReadyCalendarProgram>(Repository.Instance.CalendarPrograms.Count);
                        foreach (var calProgram in Repository.Instance.CalendarPrograms)
                        {
                            calProgsToSave.Add(new DBReadyCalendarProgram(calProgram));
                        }
                        //save calendar programs to DB
                        Repository.Instance.TTDatabase.SaveCalendarPrograms(calProgsToSave, true);
                    }
                }
            }
            else
            {
                // The plain delete prompt appears only when the item has no Temp-Taker references.
                // When Temp-Taker is off or the build is VELTADOR, the method returns true without
                // asking.
                if (!MainWindow.IsVELTADOR && Repository.Instance.GlobalSettings.TempTakerEnabled)
                {
                    // Cancel returns false before anything else happens; OK falls through to
                    // logging and returns true.
                    if (MyMessageBox.Show("Delete this label?", "Confirm Deletion", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            //write to log file
            var itemName = Repository.Instance.Items.FirstOrDefault(itm => itm.SmallID == idToDelete).Name;
            // The name is looked up in Items by SmallID, so the item must still be in that list
            // when this line runs.
            App.Logger.Log(LogLevel.Trace, "The following item was deleted from the Prep-Pal® app by " + Repository.Instance.LoggedInUser.Name + ": " + itemName);
            return true;
        }
        /// <summary>
        /// A null parameter does nothing. Any other argument is used as the FoodItem whose SmallID
        /// is searched for in each category's Items array.
        /// </summary>
        public void RemoveFromCategories(object param)
        {
            if (param == null)
            {
                return;
            }
            var currItem = param as FoodItem;

            List<Category> foundInCategories = new List<Category>();
            foreach (var category in Repository.Instance.Categories)
            {
                // Matching categories are only collected here. Nothing changes until the user
                // confirms with OK.
                if (Array.Exists(category.Items, id => id == currItem.SmallID))
                {
                    foundInCategories.Add(category);
                }
            }
            string msg;
            if (foundInCategories.Count > 0)
            {
                var sb = new System.Text.StringBuilder(200);
                sb.AppendLine(currItem.Name + " will be removed from the following categories:");
                foreach (Category cat in foundInCategories)
                {
                    sb.AppendLine("   - " + cat.Name);
                }
                msg = sb.ToString();
            }
            else
            {
                msg = currItem.Name + " is not currently listed in any category.";
            }

            // OK saves all categories even when none contained the item, and the save leaves
            // Categories null.
            if (MyMessageBox.Show(msg, "Remove from all categories", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                foreach (Category cat in foundInCategories)
                {
                    cat.RemoveItem(currItem.SmallID);
                }
                SaveCategoriesToDB();
            }
        }
        /// <summary>
        /// Three cases are checked before printing: no printers configured at all, no printer for
        /// the item's paper type, or a printer whose Name is still unknown.
        /// </summary>
        public async void PrintLabel(object param)
        {
            if (param != null)
            {
                FoodItem currItem = param as FoodItem;
                // The default printer is created on a worker thread while IsBusy shows the wait
                // text. Then the count is checked again.
                if (Repository.Instance.Printers.Count == 0)
                {
                    IsBusy = true;
                    await Task.Run(() => AdminPage.CreateDefaultPrinter()); //refresh printers list
                    IsBusy = false;
                    if (Repository.Instance.Printers.Count == 0)
                    {
                        MyMessageBox.Show("Please visit the System -> Printer Tab to configure your printer(s) before printing.", "Missing Printer Configuration");
                        return;
                    }
                    else
                    {
                        // Once a printer has been created, the code goes straight to printing
                        // without the TargetPrinter checks in the branches below.
                        currItem.TargetPaper = currItem.TargetPaper; //force reevaluation of IsPrinterMissing flag
                    }
                }
                else if (currItem.TargetPrinter == null)
                {
                    // The paper name is shown with underscores replaced and trimmed, and the same
                    // text is logged.
                    MyMessageBox.Show("No printer with the required paper type (" + currItem.TargetPaper.ReplaceUnderscores().Trim() + ") was found. Visit the System -> Printer Tab to configure your printer.", "Incompatible Paper Type");
                    App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + " – No printer with the required paper type (" + currItem.TargetPaper.ReplaceUnderscores().Trim() + ") was found.");
                    return;
                }
                else if (currItem.TargetPrinter.Name == null)
                {
                    // A null Name on the target printer leads to a status refresh on a worker
                    // thread. Printing continues only if the refresh fills in the name.
                    IsBusy = true;
                    await Task.Run(() => AdminPage.RefreshPrinterStatus());
                    IsBusy = false;
                    if (currItem.TargetPrinter.Name == null)
                    {
                        // The missing-printer message appears only when AdminPage lists supported
                        // printers. The MAC address is logged in both cases.
                        if (AdminPage.SupportedPrinters.Count > 0)
                        {
                            MyMessageBox.Show("Target printer not found. Ensure your printer is connected to a USB port, is turned on, and the LED light is green.", "Missing Printer");
                        }
                        App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + " – No printer with MAC address " + currItem.TargetPrinter.MacAddr + " was found.");
                        return;
                    }
                }
                // Prints one copy and passes the logged-in user's name, or null when no user is
                // logged in.
                PrintModeViewModel.Print(currItem, 1, Repository.Instance.LoggedInUser?.Name);
            }
        }
        /// <summary>
        /// Inserts a replica right after the current position of the RadDataForm and moves the form
        /// to it. CurrentItem must be set; param is expected to be the form.
        /// </summary>
        public void ReplicateLabel(object param)
        {
            if (CurrentItem != null)
            {
                var rddf = param as RadDataForm;
                if (!IsFromSearchResult)
                {
                    ((System.Collections.IList)rddf.ItemsSource).Insert(rddf.CurrentIndex + 1, CurrentItem.Replicate());
                    rddf.CurrentIndex++;
                }
                else
                {
                    // From search results, the repository list also gets its own Replicate() copy,
                    // placed after CurrentItem. This is a separate object from the one added to
                    // the form. If CurrentItem is not in Items, IndexOf returns -1 and the copy
                    // goes in at index 0.
                    Repository.Instance.Items.Insert(Repository.Instance.Items.IndexOf(CurrentItem) + 1, CurrentItem.Replicate() as FoodItem);
                    ((System.Collections.IList)rddf.ItemsSource).Insert(rddf.CurrentIndex + 1, CurrentItem.Replicate());
                    rddf.CurrentIndex++;
                }
                CurrentItem.HiddenProp = !CurrentItem.HiddenProp; //notify property changed so blank labels with hidden=true get marked for deletion
                FormIsDirty = true;
            }
        }
        /// <summary>
        /// Runs when the name box loses focus. It warns once per item before a rename that would
        /// affect logged or referenced data, and it can put ItemNameBackup back into the box.
        /// </summary>
        public void ConfirmNameChange(TextBox txtBox)
        {
            // No prompt when the GlobalSettings flag is off, the warning was already answered, the
            // form is clean, or the text equals the backup. The last test also stops the
            // lost-focus call caused by reverting the text.
            if (txtBox == null || !Repository.Instance.GlobalSettings.TempTakerEnabled || itemNameChangeWarningGiven || !FormIsDirty || ItemNameBackup == txtBox.Text)
            {
                return;
            }
            // Under the same 20-item rule as ConfirmDeletion, every rename is warned about,
            // whether or not the item is referenced by any group.
            if (Repository.Instance.Configuration.IsSubway && Repository.Instance.Items.Count <= 20)
            {
                if (MyMessageBox.Show("NOTE: Modifying the name of this item will affect the Contoso Food Temperature Recording Log. You may instead want to change the Label Header, as this is what prints on each label.\n\nDo you still want to change the item name?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                {
                    itemNameChangeWarningGiven = true; //disable the warning alert on the onlostfocus event when reverting
                    txtBox.Text = ItemNameBackup;
                    txtBox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    itemNameChangeWarningGiven = false; //restore 
                }
                else
                {
                    itemNameChangeWarningGiven = true; //disable the warning alert on subsequent changes (only give warning once per item)
                }
                return; //don't give further warning if 20 or fewer items, regardless of name change
            }
            // The collections are searched in the same order as in ConfirmDeletion, and each later
            // search is skipped once a reference has been found.
            var item = CurrentItem;
            bool usedInTTApp = false;
            if (Repository.Instance.OneItemGroups.Any(grp => grp.ItemID == item.SmallID))
            {
                usedInTTApp = true;
            }
            if (!usedInTTApp)
            {
                foreach (var equipment in Repository.Instance.Equipment)
                {
                    if (equipment.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(equipment.Items, id => id == item.SmallID))
                    {
                        usedInTTApp = true; break;
                    }
                }
            }
            if (!usedInTTApp)
            {
                foreach (var tiltG in Repository.Instance.TiltSets)
                {
                    if (tiltG.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(tiltG.Items, id => id == item.SmallID))
                    {
                        usedInTTApp = true; break;
                    }
                }
            }
            if (!usedInTTApp)
            {
                foreach (var dGrp in Repository.Instance.DynamicTiltGroups)
                {
                    if (dGrp.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(dGrp.Items, id => id == item.SmallID))
                    {
                        usedInTTApp = true; break;
                    }
                }
            }
            if (!usedInTTApp)
            {
                // As in ConfirmDeletion, the item id is first mapped to its cooking-item ids,
                // because cooking groups store those ids.
                var cookingItemIds = Repository.Instance.CookingItems.Where(itm => itm.ItemID == item.SmallID).Select(itm => itm.SmallID).ToArray();
                if (cookingItemIds.Length > 0)
                {
                    foreach (var cookingGroup in Repository.Instance.CookingGroups)
                    {
                        if (cookingGroup.Items == null)
                        {
                            continue;
                        }
                        if (Array.Exists(cookingGroup.Items, id => Array.Exists(cookingItemIds, itemId => itemId == id)))
                        {
                            usedInTTApp = true; break;
                        }
                    }
                    if (!usedInTTApp)
                    {
                        foreach (var dGrp in Repository.Instance.DynamicCookingGroups)
                        {
                            if (dGrp.Items == null)
                            {
                                continue;
                            }
                            if (Array.Exists(dGrp.Items, id => Array.Exists(cookingItemIds, itemId => itemId == id)))
                            {
                                usedInTTApp = true; break;
                            }
                        }
                    }
                }
            }
            if (!usedInTTApp)
            {
                foreach (var coolingGroup in Repository.Instance.CoolingGroups)
                {
                    if (coolingGroup.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(coolingGroup.Items, id => id == item.SmallID))
                    {
                        usedInTTApp = true; break;
                    }
                }
            }
            if (!usedInTTApp)
            {
                foreach (var dGrp in Repository.Instance.DynamicCoolingGroups)
                {
                    if (dGrp.Items == null)
                    {
                        continue;
                    }
                    if (Array.Exists(dGrp.Items, id => id == item.SmallID))
                    {
                        usedInTTApp = true; break;
                    }
                }
            }

            // Without a reference, the rename is accepted silently and the warning flag stays
            // false.
            if (usedInTTApp)
            {
                if (MyMessageBox.Show("NOTE: This item is currently being referenced in the Temp-Taker® app. Modifying this name will change the name that is downloaded to the Temp-Taker® devices. You may instead want to change the Label Header, as this is what prints on each label.\n\nDo you still want to change the item name?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    itemNameChangeWarningGiven = true; //disable the warning alert on the onlostfocus event when reverting
                    txtBox.Text = ItemNameBackup;
                    txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    itemNameChangeWarningGiven = false; //restore 
                }
                else
                {
                    itemNameChangeWarningGiven = true; //disable the warning alert on subsequent changes (only give warning once per item)
                }
            }
        }
        /// <summary>
        /// The prompt reads the label type from the parameter, with underscores shown as spaces.
        /// SetAsDefault then runs on the currentItem field.
        /// </summary>
        public void SetAsDefault(object param)
        {
            var item = param as FoodItem;
            if (MyMessageBox.Show($"Click OK to save the current item's settings as default for the {item.LabelType.ToString().Replace('_',' ')} label.\n\nTIP: Set as default only the elements that are common to most labels (e.g. text formatting).  Leave blank the elements that usually change from label to label.", "Set as Default", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                currentItem.SetAsDefault();
            }
        }
        /// <summary>
        /// Case-insensitive substring match on Name or LabelHeader. An empty filter matches every
        /// item. Each call returns a new collection.
        /// </summary>
        public ObservableCollection<FoodItem> GetItemsBySearch()
        {
            var lowerText = SearchFilter.ToLower();
            return new ObservableCollection<FoodItem>(Repository.Instance.Items.Where(x => x.Name.ToLower().Contains(lowerText) || x.LabelHeader.ToLower().Contains(lowerText)));
        }

        /// <summary>
        /// Opens the paper window as a modal dialog over the main window and waits for it to close
        /// before clearing Items.
        /// </summary>
        public void AssignTargetPaper(object param)
        {
            TargetPaperWnd dlg = new TargetPaperWnd();
            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog is sized 10 pixels smaller than the main window in each direction and
            // centered on it.
            dlg.Height = Application.Current.MainWindow.ActualHeight - 10;
            dlg.Width = Application.Current.MainWindow.ActualWidth - 10;
            dlg.ShowDialog();
            Repository.Instance.Items = null; //refreshes home page to reflect new paper type
        }
    }
}
