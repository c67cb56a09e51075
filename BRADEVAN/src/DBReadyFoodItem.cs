/*
 * Flattens a FoodItem into a serializable record of plain fields. Names, flags and nutrition text
 * are copied as is, enum settings are narrowed to single bytes, and the optional shelf-life parts
 * default to zero. The assigned-zone IDs become a byte array through the repository's TTDatabase.
 * The mapping constructor fills the record from a live item, while the empty constructor lets a
 * deserializer build one and set each property afterward.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class DBReadyFoodItem : ITrackSmallID
    {
        public short SmallID { get; set; }
        public string Name { get; set; }
        public short CategoryID { get; set; }
        /// <summary>
        /// Holds the zone IDs already packed by SerializeIDArray, not a list of IDs.
        /// </summary>
        public byte[] AssignedZones { get; set; }
        /// <summary>
        /// Enum-backed settings such as InputType, LabelType, the alignments, UseByFocus,
        /// NutriFormat and TargetPaper are kept as single bytes, so their underlying values must
        /// lie in 0 to 255 to come back intact.
        /// </summary>
        public byte InputType { get; set; }
        public bool IsLocal { get; set; }
        public string LabelHeader { get; set; }
        public string ImageUrl { get; set; }
        public byte LabelType { get; set; }
        /// <summary>
        /// Shelf life is held as separate month, day and hour counts, each limited to 0 to 255 by
        /// its byte type.
        /// </summary>
        public byte LifeMos { get; set; }
        public byte LifeDays { get; set; }
        public byte LifeHours { get; set; }
        public bool EndOfDay { get; set; }
        public bool EndOfShift { get; set; }
        public bool AlertOnExp { get; set; }
        public bool AlertBeforeExp { get; set; }
        public byte AlertDays { get; set; }
        public byte AlertHours { get; set; }
        public byte AlertMins { get; set; }
        /// <summary>
        /// Price, SKU and every nutrition amount and daily-value field are text, so whatever
        /// formatting or unit the source string carries is stored without parsing or validation.
        /// </summary>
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
        public byte IngAlign { get; set; }
        public string Warning { get; set; }
        public bool WarningBold { get; set; }
        public byte WarningAlign { get; set; }
        public string Weight { get; set; }
        public bool WeightBold { get; set; }
        public byte WeightAlign { get; set; }
        public string Instructions { get; set; }
        public bool InstLgFont { get; set; }
        public byte InstAlign { get; set; }
        public string Footnote { get; set; }
        public byte FootnoteAlign { get; set; }
        public bool AutoCalculateDV { get; set; }
        public bool InclPreppedBy { get; set; }
        public bool HighlightUseBy { get; set; }
        public byte UseByFocus { get; set; }
        public string PrepByTag { get; set; }
        public bool PrepByLgFont { get; set; }
        public string UseByTag { get; set; }
        public bool EnjoyThru { get; set; }
        public bool IsLandscape { get; set; }
        public bool IsSplit { get; set; }
        public byte NutriFormat { get; set; }
        public bool InclLocAddress { get; set; }
        public byte TargetPaper { get; set; }

       /// <summary>
       /// Needs Repository.Instance and its TTDatabase to be reachable, because AssignedZones is
       /// converted through them; every other field is a direct copy or cast from the item.
       /// </summary>
       public DBReadyFoodItem(FoodItem item)
        {
            SmallID = item.SmallID;
            Name = item.Name;
            CategoryID = item.CategoryID;
            // The zone ID collection is packed here, so the record carries bytes rather than a
            // reference to the item's collection.
            AssignedZones = Repository.Instance.TTDatabase.SerializeIDArray(item.AssignedZones);
            // Narrowing to byte keeps only the low eight bits in an unchecked context, so an enum
            // value of 300 would be stored as 44.
            InputType = (byte)item.InputType;
            IsLocal = item.IsLocal;
            LabelHeader = item.LabelHeader;
            ImageUrl = item.ImageUrl;
            LabelType = (byte)item.LabelType;
            // The shelf-life parts are nullable on the source, so any of them left unset is
            // stored as zero.
            LifeMos = item.LifeMos.GetValueOrDefault();
            LifeDays = item.LifeDays.GetValueOrDefault();
            LifeHours = item.LifeHours.GetValueOrDefault();
            EndOfDay = item.EndOfDay;
            EndOfShift = item.EndOfShift;
            AlertOnExp = item.AlertOnExp;
            AlertBeforeExp = item.AlertBeforeExp;
            // Unlike the shelf-life parts, the alert offsets are copied without a null default.
            AlertDays = item.AlertDays;
            AlertHours = item.AlertHours;
            AlertMins = item.AlertMins;
            // Strings are copied by reference, and a null on the source stays null here.
            Price = item.Price;
            SKU = item.SKU;
            Servings = item.Servings;
            ServSize = item.ServSize;
            Calories = item.Calories;
            TotalFat = item.TotalFat;
            TotalFatDV = item.TotalFatDV;
            SatFat = item.SatFat;
            SatFatDV = item.SatFatDV;
            TransFat = item.TransFat;
            Cholesterol = item.Cholesterol;
            CholesDV = item.CholesDV;
            Sodium = item.Sodium;
            SodiumDV = item.SodiumDV;
            TotalCarb = item.TotalCarb;
            TotalCarbDV = item.TotalCarbDV;
            Fiber = item.Fiber;
            FiberDV = item.FiberDV;
            Sugars = item.Sugars;
            AddSugars = item.AddSugars;
            AddSugarsDV = item.AddSugarsDV;
            Protein = item.Protein;
            VitD = item.VitD;
            VitDDV = item.VitDDV;
            Calcium = item.Calcium;
            CalciumDV = item.CalciumDV;
            Iron = item.Iron;
            IronDV = item.IronDV;
            Potassium = item.Potassium;
            PotassiumDV = item.PotassiumDV;
            Ingredients = item.Ingredients;
            IngLgFont = item.IngLgFont;
            // Each alignment setting is narrowed to a byte the same way as InputType.
            IngAlign = (byte)item.IngAlign;
            Warning = item.Warning;
            WarningBold = item.WarningBold;
            WarningAlign = (byte)item.WarningAlign;
            Weight = item.Weight;
            WeightBold = item.WeightBold;
            WeightAlign = (byte)item.WeightAlign;
            Instructions = item.Instructions;
            InstLgFont = item.InstLgFont;
            InstAlign = (byte)item.InstAlign;
            Footnote = item.Footnote;
            FootnoteAlign = (byte)item.FootnoteAlign;
            // AutoCalculateDV is only copied; no daily values are computed during the conversion.
            AutoCalculateDV = item.AutoCalculateDV;
            InclPreppedBy = item.InclPreppedBy;
            HighlightUseBy = item.HighlightUseBy;
            UseByFocus = (byte)item.UseByFocus;
            PrepByTag = item.PrepByTag;
            PrepByLgFont = item.PrepByLgFont;
            UseByTag = item.UseByTag;
            EnjoyThru = item.EnjoyThru;
            IsLandscape = item.IsLandscape;
            IsSplit = item.IsSplit;
            NutriFormat = (byte)item.NutriFormat;
            InclLocAddress = item.InclLocAddress;
            TargetPaper = (byte)item.TargetPaper;
        }

        /// <summary>
        /// Sets nothing, which leaves strings null, numbers zero, flags false and AssignedZones
        /// null until the deserializer assigns them.
        /// </summary>
        public DBReadyFoodItem()
        {
            //constructor for deserialization
        }
    }
}
