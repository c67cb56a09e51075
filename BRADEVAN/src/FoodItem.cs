/*
 * Models one food item, with its zone assignments and label settings, as a bindable object. Zones
 * are kept in two forms, the AssignedZones ID array and a lazily built AvailableZones check list,
 * and the isProgrammaticReassignment flag stops each from rewriting the other in a loop. Label
 * settings move as one block through LabelDefaults: they are loaded when a new blank item's label
 * type is picked, saved by SetAsDefault, and copied by CopyChanges and Replicate. Several getters
 * read Repository.Instance for zones, printers and the database, so the repository must be ready
 * before they are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class FoodItem : INotifyCheckedStateChanged, INotifyPropertyChanged, ITrackSmallID, IReplicableItem
    {
        // Set while zones are assigned in code, so the AvailableZone check changes that follow
        // are not taken for user edits.
        public bool isProgrammaticReassignment;
        private string name;
        private short[] assignedZones = new short[0];
        /// <summary>
        /// A null cache means AssignedZonesStr rebuilds the names on its next read.
        /// </summary>
        private string assignedZonesStr;
        /// <summary>
        /// Stays null until AvailableZones is first read; AssignedZones only syncs check states
        /// once it exists.
        /// </summary>
        private List<AvailableZone> availableZones;
        private InputType inputType;
        private string labelHeader;
        private string imageUrl;
        private LabelTemplateType labelType;
        private PaperType targetPaper;
        private bool hiddenProp;

        /// <summary>
        /// Numeric arguments are cast straight to their enums with no range check, so an unknown
        /// byte becomes an undefined enum value rather than an error.
        /// </summary>
        public FoodItem(
            short smallID, string name, short categoryID, short[] assignedZones, byte inputType, bool isLocal,
            string labelHeader, string imageUrl, byte labelType, byte lifeMos, byte lifeDays, byte lifeHours, bool endOfDay,
            bool endOfShift, bool alertOnExp, bool alertBeforeExp, byte alertDays, byte alertHours, byte alertMins, string price,
            string sku, string servings, string servSize, string calories, string totalFat, string totalFatDV, string satFat,
            string satFatDV, string transFat, string cholesterol, string cholesDV, string sodium, string sodiumDV,
            string totalCarb, string totalCarbDV, string fiber, string fiberDV, string sugars, string addSugars,
            string addSugarsDV, string protein, string vitD, string vitDDV, string calcium, string calciumDV, string iron,
            string ironDV, string potassium, string potassiumDV, string ingredients, bool ingLgFont, byte ingAlign,
            string warning, bool warningBold, byte warningAlign, string weight, bool weightBold, byte weightAlign,
            string instructions, bool instLgFont, byte instAlign, string footnote, byte footnoteAlign, bool autoCalculateDV,
            bool inclPreppedBy, bool highlightUseBy, byte useByFocus, string prepByTag, bool prepByLgFont, string useByTag,
            bool enjoyThru, bool isLandscape, bool isSplit, byte nutriFormat, bool inclLocAddress, byte targetPaper)
        {
            SmallID = smallID;
            Name = name;
            CategoryID = categoryID;
            // availableZones is still null at this point, so this only stores the array and clears
            // the name cache.
            AssignedZones = assignedZones;
            InputType = (InputType)inputType;
            IsLocal = isLocal;
            LabelHeader = labelHeader;
            ImageUrl = imageUrl;
            // Written to the field, not the property, so loading a stored item neither fetches
            // label defaults nor sets LabelTypeChanged.
            this.labelType = (LabelTemplateType)labelType;
            LifeMos = lifeMos;
            LifeDays = lifeDays;
            LifeHours = lifeHours;
            EndOfDay = endOfDay;
            EndOfShift = endOfShift;
            AlertOnExp = alertOnExp;
            AlertBeforeExp = alertBeforeExp;
            AlertDays = alertDays;
            AlertHours = alertHours;
            AlertMins = alertMins;
            Price = price;
            SKU = sku;
            Servings = servings;
            ServSize = servSize;
            Calories = calories;
            TotalFat = totalFat;
            TotalFatDV = totalFatDV;
            SatFat = satFat;
            SatFatDV = satFatDV;
            TransFat = transFat;
            Cholesterol = cholesterol;
            CholesDV = cholesDV;
            Sodium = sodium;
            SodiumDV = sodiumDV;
            TotalCarb = totalCarb;
            TotalCarbDV = totalCarbDV;
            Fiber = fiber;
            FiberDV = fiberDV;
            Sugars = sugars;
            AddSugars = addSugars;
            AddSugarsDV = addSugarsDV;
            Protein = protein;
            VitD = vitD;
            VitDDV = vitDDV;
            Calcium = calcium;
            CalciumDV = calciumDV;
            Iron = iron;
            IronDV = ironDV;
            Potassium = potassium;
            PotassiumDV = potassiumDV;
            Ingredients = ingredients;
            IngLgFont = ingLgFont;
            IngAlign = (TextAlign)ingAlign;
            Warning = warning;
            WarningBold = warningBold;
            WarningAlign = (TextAlign)warningAlign;
            Weight = weight;
            WeightBold = weightBold;
            WeightAlign = (TextAlign)weightAlign;
            Instructions = instructions;
            InstLgFont = instLgFont;
            InstAlign = (TextAlign)instAlign;
            Footnote = footnote;
            FootnoteAlign = (TextAlign)footnoteAlign;
            AutoCalculateDV = autoCalculateDV;
            InclPreppedBy = inclPreppedBy;
            HighlightUseBy = highlightUseBy;
            UseByFocus = (UseByFocus)useByFocus;
            PrepByTag = prepByTag;
            PrepByLgFont = prepByLgFont;
            UseByTag = useByTag;
            EnjoyThru = enjoyThru;
            IsLandscape = isLandscape;
            IsSplit = isSplit;
            NutriFormat = (NutriFactsFormat)nutriFormat;
            InclLocAddress = inclLocAddress;
            TargetPaper = (PaperType)targetPaper;
        }

        public FoodItem()
        {
            // This makes the first LabelType pick fill the item with the saved defaults for that
            // type.
            IsNewBlankItem = true;
            // The lifetime properties are nullable, so a blank item explicitly starts them at 0
            // rather than null.
            LifeMos = 0;
            LifeDays = 0;
            LifeHours = 0;
        }

        /// <summary>
        /// Plain auto-property with no change event; a blank or replicated item keeps 0 until it is
        /// set.
        /// </summary>
        public short SmallID { get; set; }

        [UniqueItem(ErrorMessage = "Item name already exists.")]
        public string Name
        {
            get { return name; }
            set { SetField(ref name, value); }
        }

        /// <summary>
        /// Both the loop below and AssignedZonesStr call Contains on this array, so it is expected
        /// to be non-null. An item with no zones uses an empty array, as the field initializer
        /// does.
        /// </summary>
        public short[] AssignedZones
        {
            get { return assignedZones; }
            set
            {
                assignedZones = value;
                // Clearing the cache makes the next AssignedZonesStr read rebuild the names from
                // the new IDs.
                assignedZonesStr = null;
                if (availableZones != null)
                {
                    // The previous flag is saved and restored rather than cleared, so a
                    // reassignment nested inside another programmatic one leaves the outer flag
                    // set.
                    bool wasProgrammatic = isProgrammaticReassignment;
                    isProgrammaticReassignment = true;
                    foreach (AvailableZone zone in availableZones)
                    {
                        // OnCheckedStateChanged ignores these changes while the flag is set, so
                        // the list is updated one zone at a time without AssignedZones being
                        // rebuilt from a half-updated list.
                        zone.IsChecked = assignedZones.Contains(zone.SmallID);
                    }
                    isProgrammaticReassignment = wasProgrammatic;
                }
                OnPropertyChanged("AssignedZones");
                // Announced as well because its cache was just cleared.
                OnPropertyChanged("AssignedZonesStr");
            }
        }

        // Names of the assigned zones in zone-list order, e.g. "Walk-in, Line".
        public string AssignedZonesStr
        {
            get
            {
                // Names follow the repository's zone order, not the array's order, and IDs with no
                // matching zone are dropped. With zones 1 Walk-in, 2 Line and 3 Prep, and
                // AssignedZones [3, 1], the result is "Walk-in, Prep".
                if (assignedZonesStr == null)
                {
                    assignedZonesStr = string.Join(", ", Repository.Instance.Zones.Where(zone => assignedZones.Contains(zone.SmallID)).Select(zone => zone.Name));
                }
                return assignedZonesStr;
            }
            // A value set here lasts only until the next AssignedZones assignment clears it.
            set { SetField(ref assignedZonesStr, value); }
        }

        public List<AvailableZone> AvailableZones
        {
            get
            {
                // Built once, from the zones that exist at first read; zones added to the
                // repository later do not appear in this item's list.
                if (availableZones == null)
                {
                    // Owner is set last, so the initial check states do not call back.
                    availableZones = Repository.Instance.Zones.Select(zone => new AvailableZone
                    {
                        SmallID = zone.SmallID,
                        Name = zone.Name,
                        IsChecked = assignedZones.Contains(zone.SmallID),
                        Owner = this
                    }).ToList();
                }
                return availableZones;
            }
        }

        public InputType InputType
        {
            get { return inputType; }
            set { SetField(ref inputType, value); }
        }

        public string LabelHeader
        {
            get { return labelHeader; }
            set { SetField(ref labelHeader, value); }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set
            {
                // SetField raises ImageUrl; FullImagePath is computed from it, so it is raised
                // separately.
                SetField(ref imageUrl, value);
                OnPropertyChanged("FullImagePath");
            }
        }

        public string FullImagePath
        {
            // Path.Combine returns imageUrl unchanged when it is already a rooted path, and
            // returns the bare image folder when it is empty.
            get { return imageUrl != null ? Path.Combine(FilePaths.ImageDirPath, imageUrl) : null; }
        }

        // Picking a label type for a new blank item fills it with that type's saved defaults.
        public LabelTemplateType LabelType
        {
            get { return labelType; }
            set
            {
                // Returning on an unchanged value keeps LabelTypeChanged false, and it avoids
                // reloading defaults over edits when a binding writes back the current type.
                if (labelType == value)
                {
                    return;
                }
                labelType = value;
                // Once set, this stays true; nothing in this class resets it.
                LabelTypeChanged = true;
                if (IsNewBlankItem)
                {
                    // Only blank items take defaults, so changing the type of a loaded or
                    // replicated item keeps its settings. When no defaults are saved for the type,
                    // the item is left as it is.
                    LabelDefaults defaults = Repository.Instance.TTDatabase.GetLabelDefaults(value);
                    if (defaults != null)
                    {
                        ApplyLabelSettings(defaults);
                    }
                }
                OnPropertyChanged("LabelType");
            }
        }

        // Every assignment, even of the same paper, makes bindings look up the printer again.
        public PaperType TargetPaper
        {
            get { return targetPaper; }
            set
            {
                SetField(ref targetPaper, value);
                OnPropertyChanged("TargetPrinter");
            }
        }

        public Printer TargetPrinter
        {
            // Returns the first printer whose paper type matches, or null when none does. It is
            // recomputed on every read and never cached.
            get { return Repository.Instance.Printers.FirstOrDefault(printer => printer.PaperType == targetPaper); }
        }

        public ItemTypeMapping ItemTypeMap
        {
            // A new mapping is built on each read, so an indexed binding such as ItemTypeMap[2]
            // always sees the current InputType.
            get { return new ItemTypeMapping(this); }
        }

        public bool HiddenProp
        {
            get { return hiddenProp; }
            set { SetField(ref hiddenProp, value); }
        }

        /// <summary>
        /// True only when the item comes from the parameterless constructor; Replicate clears it
        /// before copying.
        /// </summary>
        public bool IsNewBlankItem { get; set; }
        /// <summary>
        /// Set by the LabelType setter when the type actually changes; CopyChanges and the full
        /// constructor bypass it.
        /// </summary>
        public bool LabelTypeChanged { get; set; }
        public short CategoryID { get; set; }
        public bool IsLocal { get; set; }
        /// <summary>
        /// Null reaches these three only through a later set or through ApplyLabelSettings, because
        /// both constructors give them values.
        /// </summary>
        public byte? LifeMos { get; set; }
        public byte? LifeDays { get; set; }
        public byte? LifeHours { get; set; }
        /// <summary>
        /// These auto-properties raise no change event themselves; ApplyLabelSettings covers them
        /// with one refresh-all event at its end.
        /// </summary>
        public bool EndOfDay { get; set; }
        public bool EndOfShift { get; set; }
        public bool AlertOnExp { get; set; }
        public bool AlertBeforeExp { get; set; }
        /// <summary>
        /// Byte fields accept 0–255, and nothing here checks them against each other.
        /// </summary>
        public byte AlertDays { get; set; }
        public byte AlertHours { get; set; }
        public byte AlertMins { get; set; }
        public string Price { get; set; }
        public string SKU { get; set; }
        public string Servings { get; set; }
        public string ServSize { get; set; }
        public string Calories { get; set; }
        public string TotalFat { get; set; }
        public string TotalFatDV { get; set; }
        public string SatFat { get; set; }
        public string SatFatDV { get; set; }
        public string TransFat { get; set; }
        public string Cholesterol { get; set; }
        public string CholesDV { get; set; }
        public string Sodium { get; set; }
        public string SodiumDV { get; set; }
        public string TotalCarb { get; set; }
        public string TotalCarbDV { get; set; }
        public string Fiber { get; set; }
        public string FiberDV { get; set; }
        public string Sugars { get; set; }
        public string AddSugars { get; set; }
        public string AddSugarsDV { get; set; }
        public string Protein { get; set; }
        public string VitD { get; set; }
        public string VitDDV { get; set; }
        public string Calcium { get; set; }
        public string CalciumDV { get; set; }
        public string Iron { get; set; }
        public string IronDV { get; set; }
        public string Potassium { get; set; }
        public string PotassiumDV { get; set; }
        public string Ingredients { get; set; }
        public bool IngLgFont { get; set; }
        /// <summary>
        /// The alignment bytes from the constructor are cast to TextAlign without checks.
        /// </summary>
        public TextAlign IngAlign { get; set; }
        public string Warning { get; set; }
        public bool WarningBold { get; set; }
        public TextAlign WarningAlign { get; set; }
        public string Weight { get; set; }
        public bool WeightBold { get; set; }
        public TextAlign WeightAlign { get; set; }
        public string Instructions { get; set; }
        public bool InstLgFont { get; set; }
        public TextAlign InstAlign { get; set; }
        public string Footnote { get; set; }
        public TextAlign FootnoteAlign { get; set; }
        public bool AutoCalculateDV { get; set; }
        public bool InclPreppedBy { get; set; }
        public bool HighlightUseBy { get; set; }
        public UseByFocus UseByFocus { get; set; }
        public string PrepByTag { get; set; }
        public bool PrepByLgFont { get; set; }
        public string UseByTag { get; set; }
        public bool EnjoyThru { get; set; }
        public bool IsLandscape { get; set; }
        public bool IsSplit { get; set; }
        public NutriFactsFormat NutriFormat { get; set; }
        public bool InclLocAddress { get; set; }

        public void OnCheckedStateChanged()
        {
            // Rebuilds the ID array from the checked zones in list order. For example, with
            // Walk-in listed before Line and both checked, the array holds Walk-in's ID first.
            // Reading AvailableZones builds the list if needed. Assigning the array then sets each
            // check again under the flag, which changes nothing and does not call back here.
            if (!isProgrammaticReassignment)
            {
                AssignedZones = AvailableZones.Where(zone => zone.IsChecked).Select(zone => zone.SmallID).ToArray();
            }
        }

        public void SetAsDefault()
        {
            // Builds a LabelDefaults from this item's current settings and hands it to the
            // database; the LabelType setter reads defaults back through GetLabelDefaults.
            Repository.Instance.TTDatabase.SaveLabelDefaults(new LabelDefaults(this));
        }

        // Takes every setting of the source except its SmallID.
        public void CopyChanges(FoodItem source)
        {
            Name = source.Name;
            CategoryID = source.CategoryID;
            // Cloned so the two items do not share one array; assigning it also updates this
            // item's zone check list if that list exists.
            AssignedZones = (short[])source.AssignedZones.Clone();
            InputType = source.InputType;
            IsLocal = source.IsLocal;
            // Written to the field so that copying neither loads defaults for the type nor sets
            // LabelTypeChanged; the refresh-all event at the end of ApplyLabelSettings announces
            // the new type.
            labelType = source.LabelType;
            ApplyLabelSettings(new LabelDefaults(source));
        }

        // The copy has no SmallID yet; "Ham" is copied as "Ham(2)".
        public object Replicate()
        {
            // IsNewBlankItem is cleared before copying so that later LabelType changes on the copy
            // do not replace the copied settings with saved defaults.
            var copy = new FoodItem { IsNewBlankItem = false };
            copy.CopyChanges(this);
            // The suffix has no space and is added every time, so replicating "Ham(2)" gives
            // "Ham(2)(2)". Nothing here checks the new name against existing items.
            copy.Name = Name + "(2)";
            return copy;
        }

        private void ApplyLabelSettings(LabelDefaults defaults)
        {
            // ImageUrl and TargetPaper go through their properties, so the events for
            // FullImagePath and TargetPrinter also fire.
            LabelHeader = defaults.LabelHeader;
            ImageUrl = defaults.ImageUrl;
            LifeMos = defaults.LifeMos;
            LifeDays = defaults.LifeDays;
            LifeHours = defaults.LifeHours;
            EndOfDay = defaults.EndOfDay;
            EndOfShift = defaults.EndOfShift;
            AlertOnExp = defaults.AlertOnExp;
            AlertBeforeExp = defaults.AlertBeforeExp;
            AlertDays = defaults.AlertDays;
            AlertHours = defaults.AlertHours;
            AlertMins = defaults.AlertMins;
            Price = defaults.Price;
            SKU = defaults.SKU;
            Servings = defaults.Servings;
            ServSize = defaults.ServSize;
            Calories = defaults.Calories;
            TotalFat = defaults.TotalFat;
            TotalFatDV = defaults.TotalFatDV;
            SatFat = defaults.SatFat;
            SatFatDV = defaults.SatFatDV;
            TransFat = defaults.TransFat;
            Cholesterol = defaults.Cholesterol;
            CholesDV = defaults.CholesDV;
            Sodium = defaults.Sodium;
            SodiumDV = defaults.SodiumDV;
            TotalCarb = defaults.TotalCarb;
            TotalCarbDV = defaults.TotalCarbDV;
            Fiber = defaults.Fiber;
            FiberDV = defaults.FiberDV;
            Sugars = defaults.Sugars;
            AddSugars = defaults.AddSugars;
            AddSugarsDV = defaults.AddSugarsDV;
            Protein = defaults.Protein;
            VitD = defaults.VitD;
            VitDDV = defaults.VitDDV;
            Calcium = defaults.Calcium;
            CalciumDV = defaults.CalciumDV;
            Iron = defaults.Iron;
            IronDV = defaults.IronDV;
            Potassium = defaults.Potassium;
            PotassiumDV = defaults.PotassiumDV;
            Ingredients = defaults.Ingredients;
            IngLgFont = defaults.IngLgFont;
            IngAlign = defaults.IngAlign;
            Warning = defaults.Warning;
            WarningBold = defaults.WarningBold;
            WarningAlign = defaults.WarningAlign;
            Weight = defaults.Weight;
            WeightBold = defaults.WeightBold;
            WeightAlign = defaults.WeightAlign;
            Instructions = defaults.Instructions;
            InstLgFont = defaults.InstLgFont;
            InstAlign = defaults.InstAlign;
            Footnote = defaults.Footnote;
            FootnoteAlign = defaults.FootnoteAlign;
            AutoCalculateDV = defaults.AutoCalculateDV;
            InclPreppedBy = defaults.InclPreppedBy;
            HighlightUseBy = defaults.HighlightUseBy;
            UseByFocus = defaults.UseByFocus;
            PrepByTag = defaults.PrepByTag;
            PrepByLgFont = defaults.PrepByLgFont;
            UseByTag = defaults.UseByTag;
            EnjoyThru = defaults.EnjoyThru;
            IsLandscape = defaults.IsLandscape;
            IsSplit = defaults.IsSplit;
            NutriFormat = defaults.NutriFormat;
            InclLocAddress = defaults.InclLocAddress;
            TargetPaper = defaults.TargetPaper;
            // An empty property name is the INotifyPropertyChanged convention for "all properties
            // changed", which also refreshes the auto-properties set above.
            OnPropertyChanged(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Every call raises the event, even for an unchanged value; the TargetPaper setter
            // relies on this.
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    // The item's type as each handheld device format sees it.
    public class ItemTypeMapping
    {
        /// <summary>
        /// Holds a reference, so the indexer reads the item's InputType at access time rather than
        /// at construction.
        /// </summary>
        private readonly FoodItem item;

        public ItemTypeMapping(FoodItem item)
        {
            this.item = item;
        }

        public ItemTypeLicense this[byte deviceFormat]
        {
            // Each access builds a new license object for the requested device format.
            get { return new ItemTypeLicense(deviceFormat, item.InputType); }
        }
    }

    public class ItemTypeLicense
    {
        public ItemTypeLicense(byte deviceFormat, InputType inputType)
        {
            // Byte plus string concatenates, and the enum prints its member name, or its number
            // when the value is undefined. For example, format 2 with undefined value 7 gives
            // "2:7".
            LicenseKey = deviceFormat + ":" + inputType;
        }

        public string LicenseKey { get; private set; }

        // Only a licence held for this item type lets the item go to the device.
        public bool LicenseCheck(IEnumerable<string> licenses)
        {
            // A null list counts as no licence. The match is an exact, case-sensitive string
            // comparison against each entry.
            return licenses != null && licenses.Contains(LicenseKey);
        }
    }
}
