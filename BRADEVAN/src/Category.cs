namespace BRADEVAN
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;

    using global::Telerik.Windows.Controls;

    /// <summary>Category class (group of programming elements or information screens)</summary>
    public class Category : INotifySortCheckedStateChanged, INotifyPropertyChanged, ITrackSmallID, IReplicableItem, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Set while RefreshSelectedProducts rewrites IsChecked on every product, so that
        /// OnCheckedStateChanged ignores those writes and SelectedList is not changed by its own
        /// refresh.
        /// </summary>
        private bool isProgrammaticReassignment;
        private string catName;
        private string imageUrl;
        private string fullImagePath;

        /// <summary>
        /// The list of assigned products as backing for an observable collection.
        /// </summary>
        private ObservableCollection<AvailableProduct> assignedProducts;

        /// <summary>
        /// The list of available products as backing for an observable collection.
        /// </summary>
        private ObservableCollection<AvailableProduct> availableProducts;
        #endregion

        #region Constructors
        /// <summary>Listing category</summary>
        /// <param name="smallId">The ID the category will be remembered as.</param>
        /// <param name="name">The name of the category.</param>
        /// <param name="imageUrl">The filename of the category's image.</param>
        /// <param name="itemIds">The IDs of the items that belong to this category.</param>
        /// <param name="hide">Should the category be hidden from the user?</param>
        public Category(short smallId, string name, string imageUrl, short[] itemIds, bool hide)
        {
            // SelectedList must be filled before RefreshSelectedProducts runs, because the refresh
            // reads it to build AssignedProducts and the check states.
            this.SmallID = smallId;
            this.Name = name;
            this.ImageUrl = imageUrl;
            this.Items = itemIds;
            this.Hide = hide;

            // Make a copy for internal processing.
            SelectedList = new List<short>(itemIds);

            // Snapshot for RestoreSelections. ToArray gives a separate array, so later edits to
            // SelectedList do not reach it.
            itemsBackup = SelectedList.ToArray();

            // Load the list of assigned products (from the Items array).
            RefreshSelectedProducts();
        }

        /// <summary>Used by Telerik when the list of categories is saved.</summary>
        public Category()
        {
        }
        #endregion

        #region Properties

        /// <summary>Does the category list any items?</summary>
        public bool HasItems
        {
            get
            {
                // Reads Items.Length, so Items is expected to be non-null here.
                return this.Items.Length != 0;
            }
        }

        /// <summary>Name on one line (without CR/LF)</summary>
        public string OneLineName
        {
            get
            {
                // Only CR/LF pairs are replaced, so a lone CR or LF stays. "Dock\r\nside" gives
                // "Dock side", and a null Name gives null.
                return this.Name?.Replace("\r\n", " ");
            }
        }

        /// <summary>Is there an image file for this listing?</summary>
        public bool HasImage
        {
            get
            {
                // True whenever ImageUrl is non-null. Whether the file exists on disk is not
                // checked.
                return this.FullImagePath != null;
            }
        }

        public short SmallID { get; set; }

        /// <summary>The name of the category. (e.g. Dockside)</summary>
        public string Name
        {
            get
            {
                return this.catName;
            }

            set
            {
                if (this.catName == value)
                {
                    return;
                }

                this.catName = value;
                this.OnPropertyChanged("Name");
                // OneLineName is derived from Name, so its binding must be told as well.
                this.OnPropertyChanged("OneLineName");
            }
        }

        /// <summary>A path to an image for that category. (e.g. Dockside.png)</summary>
        public string ImageUrl
        {
            get
            {
                return this.imageUrl;
            }

            set
            {
                if (this.imageUrl == value)
                {
                    return;
                }

                this.imageUrl = value;
                // A null ImageUrl clears the full path, which turns HasImage false. FullImagePath
                // is set before the notifications below, so HasImage is already current when they
                // fire.
                this.FullImagePath = this.imageUrl != null ? Path.Combine(FilePaths.ImageDirPath, this.imageUrl) : null;
                this.OnPropertyChanged("ImageUrl");
                this.OnPropertyChanged("HasImage");
            }
        }

        /// <summary>Gets or sets the full path to image of the category used on the picture based items screen.</summary>
        public string FullImagePath
        {
            get
            {
                return this.fullImagePath;
            }

            set
            {
                if (this.fullImagePath == value)
                {
                    return;
                }

                this.fullImagePath = value;
                this.OnPropertyChanged("FullImagePath");
            }
        }

        /// <summary>
        /// Restore point for RestoreSelections. It is replaced only by the constructor, Replicate
        /// and BackupSelections.
        /// </summary>
        private short[] itemsBackup = new short[]{};

        private short[] items = new short[] { };

        private List<short> selectedList = new List<short>();

        /// <summary>An array of the items to list in this category.</summary>
        public short[] Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
                this.OnPropertyChanged("Items");

                // HasItems is a dependent of Items.
                this.OnPropertyChanged("HasItems");
            }
        }

        /// <summary>Presentation of Items that the user may have altered</summary>
        public List<short> SelectedList 
        {
            get
            {
                return selectedList;
            }

            set
            {
                selectedList = value;
            }
        }

        /// <summary>The list of assigned products that Telerik's binding will track.</summary>
        public ObservableCollection<AvailableProduct> AssignedProducts
        {
            get
            {
                return this.assignedProducts;
            }

            set
            {
                this.assignedProducts = value;
                this.OnPropertyChanged("AssignedProducts");
            }
        }

        /// <summary>The list of available products that Telerik's binding will track.</summary>
        public ObservableCollection<AvailableProduct> AvailableProducts
        {
            get
            {
                // Built lazily from the repository on first read. An empty collection is also
                // rebuilt, so with no repository items the query runs on every read. No
                // PropertyChanged is raised when it is built here.
                if (this.availableProducts == null || this.availableProducts.Count == 0)
                {
                    this.availableProducts =
                        new ObservableCollection<AvailableProduct>(
                            Repository.Instance.Items.Select(itm => new AvailableProduct
                                                                        {
                                                                            SmallID = itm.SmallID,
                                                                            Name = itm.Name,
                                                                            FullImagePath = itm.FullImagePath,
                                                                            TileHeader = itm.LabelHeader,
                                                                            LabelTypeStr = itm.LabelType.ReplaceUnderscores(),
                                                                            LifeStr = this.BuildLifeSpanString(itm),
                                                                            Owner = this
                                                                        }).ToList());
                }

                return this.availableProducts;
            }

            set
            {
                this.availableProducts = value;
                this.OnPropertyChanged("AvailableProducts");
            }
        }

        private bool hide;
        private bool hiddenProp;

        /// <summary>Used for hiding chef-only categories from user</summary>
        public bool Hide
        {
            get
            {
                return hide;
            }
            set
            {
                if (hide == value)
                {
                    return;
                }
                hide = value;
                OnPropertyChanged("Hide");
            }
        }

        /// <summary>Used to fake Telerik out so it doesn't crap on us during saves.</summary>
        public bool HiddenProp {
            get { return hiddenProp; }
            set { hiddenProp = value; OnPropertyChanged("HiddenProp"); }
        }

        #endregion

        #region Methods
        /// <summary>Build the Life Span string from the Day, Hour, and Minute components.</summary>
        public string BuildLifeSpanString(FoodItem item)
        {
            var b = new StringBuilder(20);

            // End of day takes precedence, and the month, day and hour fields are then ignored.
            if (item.EndOfDay)
            {
                b.Append("End of Day");
            }
            else
            {
                // Through the int? cast a null value compares false, so missing parts are skipped.
                // All parts zero or null gives an empty string.
                if ((int?)item.LifeMos > 0)
                {
                    b.Append(item.LifeMos + " month" + ((int?)item.LifeMos > 1 ? "s " : " "));
                }

                if ((int?)item.LifeDays > 0)
                {
                    b.Append(item.LifeDays + " day" + ((int?)item.LifeDays > 1 ? "s " : " "));
                }

                if ((int?)item.LifeHours > 0)
                {
                    // Singular hours get no trailing space, plural hours get one. 1 month, 0 days,
                    // 5 hours gives "1 month 5 hours ", and 2 days, 1 hour gives "2 days 1 hour".
                    b.Append(item.LifeHours + " hour" + ((int?)item.LifeHours > 1 ? "s " : ""));
                }
            }

            return b.ToString();
        }

        /// <summary>
        /// Commits the edited selection to Items and makes it the new restore point. Each ToArray
        /// is a separate copy, so the two arrays do not share storage.
        /// </summary>
        public void BackupSelections()
        {
            this.Items = this.SelectedList.ToArray();
            this.itemsBackup = this.SelectedList.ToArray();
        }

        /// <summary>Restores the Selected state array to what it was at the last BackupSelections, or when the object was instantiated.</summary>
        public void RestoreSelections()
        {
            // Make a copy for internal processing.
            this.SelectedList = new List<short>(this.itemsBackup);

            // Update the dependent.
            this.Items = this.SelectedList.ToArray();

            // Update AssignedProducts and the check states from the restored selection.
            this.RefreshSelectedProducts();
        }

        /// <summary>
        /// Rebuild the AssignedProducts collection.
        /// </summary>
        public void RefreshSelectedProducts()
        {
            // Reinitialize the list of products.
            this.AssignedProducts = new ObservableCollection<AvailableProduct>();

            // Walks backwards so that removing a stale ID from SelectedList does not shift the
            // entries still to be visited. Insert(0) keeps AssignedProducts in SelectedList order.
            for (int i = this.SelectedList.Count - 1; i >= 0; i--)
            {
                // Retrieve AvailableProduct from the list of available products.
                var product = this.AvailableProducts.FirstOrDefault(p => p.SmallID == this.SelectedList[i]);

                if (product != null)
                {
                    // Add product to the list of assigned products.
                    this.AssignedProducts.Insert(0, product);
                }
                else
                {
                    // Since the item from the Item list was not found in the Available list, remove it so it doesn't 
                    // present problems in the future.
                    this.SelectedList.Remove(this.SelectedList[i]);
                }
            }

            // Update the list of AvailableProducts from the list of selected items.
            this.isProgrammaticReassignment = true;
            // With the flag set, these IsChecked writes are ignored by OnCheckedStateChanged, so
            // SelectedList stays as the loop above left it.
            foreach (AvailableProduct p in this.AvailableProducts)
            {
                // If the list of identified item IDs contains the ID for this product, then check it.
                if (this.SelectedList.Contains(p.SmallID))
                {
                    p.IsChecked = true;
                }
                else
                {
                    p.IsChecked = false;
                }
            }

            this.isProgrammaticReassignment = false;
        }

        /// <summary>
        /// Empties both the committed and the edited selection, then the refresh clears
        /// AssignedProducts and unchecks every product.
        /// </summary>
        public void ClearAllItems()
        {
            Items = new short[0];
            SelectedList = new List<short>();

            // Update the list of AvailableProducts from the list of selected items.
            RefreshSelectedProducts();
        }

        /// <summary>Removes an item from the category.</summary>
        /// <param name="id">The ID of the item to remove.</param>
        public void RemoveItem(short id)
        {
            // Remove the item from the local Selected items list.
            SelectedList.Remove(id);

            // Update the dependent. 
            Items = SelectedList.ToArray();

            // Update the list of AvailableProducts from the list of selected items.
            RefreshSelectedProducts();
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>Notify WPF binding of property change.</summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "This object supplies property changed events.")]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifyPropertyChanged helpers.

        /// <summary>Invokes the property changed event</summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region INotifySortCheckedState Members

        /// <summary>Keeps the selected list in step with the checked AvailableProducts.</summary>
        /// <param name="id">The ID of the product whose checked state changed.</param>
        /// <param name="isChecked">The new checked state.</param>
        public void OnCheckedStateChanged(short id, bool isChecked)
        {
            // Only update checked-state of the Item IDs when changes are not made in the code.
            if (!this.isProgrammaticReassignment)
            {
                // Insert this if it is checked and not already in the list
                if (isChecked)
                {
                    // The Contains check keeps each ID at most once. Items is not touched here;
                    // the change reaches Items when BackupSelections or RemoveItem runs.
                    if (!SelectedList.Contains(id))
                    {
                        SelectedList.Add(id);
                    }
                }
                else
                {
                    // Update the local Selected items list.
                    SelectedList?.RemoveAll(s => s == id);
                }
            }
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Property validation
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property to validate.
        /// </param>
        /// <returns>
        /// Error message on property error; null otherwise.
        /// </returns>
        public string this[string propertyName]
        {
            get
            {
                // Only Name is validated, and a name of nothing but whitespace counts as blank.
                if (propertyName == "Name" && string.IsNullOrWhiteSpace(this.Name))
                {
                    return "Enter a category name.";
                }

                return null;
            }
        }

        /// <summary>
        /// Defines cumulative errors that the object may encounter.
        /// </summary>
        /// <returns>Always returns null.</returns>
        public string Error
        {
            get
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Create duplicate of this item without defining a unique ID.
        /// </summary>
        /// <returns>An object that is a replica of the one it was called from.</returns>
        public object Replicate()
        {
            // SmallID is left at its default so that a unique ID can be given elsewhere.
            // "Dockside" is copied as "Dockside(2)".
            var copy = new Category();
            copy.Name = Name + "(2)";
            copy.ImageUrl = ImageUrl;
            copy.Items = Items;
            copy.SelectedList = new List<short>(Items);
            copy.itemsBackup = copy.SelectedList.ToArray();
            copy.Hide = Hide;
            return copy;
        }
    }
}
