/*
 * Holds a flat copy of a food item's label settings: layout and paper, text blocks with their
 * alignment and emphasis, shelf-life and alert times, price, SKU and nutrition values. The
 * FoodItem constructor fills every property from the item in one pass. TypeID exposes the label
 * type as an int key. The parameterless constructor leaves every property at its default.
 */
using System;

namespace BRADEVAN
{
    /// <summary>
    /// Because the class is [Serializable], the runtime's serializers can write and read back the
    /// whole object, including every auto-property's backing field.
    /// </summary>
    [Serializable]
    public class LabelDefaults
    {
        /// <summary>
        /// Leaves the strings null, the flags false and the byte times 0.
        /// </summary>
        public LabelDefaults()
        {
        }

        /// <summary>
        /// Takes a snapshot: each property is read from item once, so later edits to the item's
        /// strings, flags and byte values do not reach this object. Passing null throws
        /// NullReferenceException at the first read.
        /// </summary>
        public LabelDefaults(FoodItem item)
        {
            LabelType = item.LabelType;
            TargetPaper = item.TargetPaper;
            LabelHeader = item.LabelHeader;
            Footnote = item.Footnote;
            FootnoteAlign = item.FootnoteAlign;
            ImageUrl = item.ImageUrl;
            IsLandscape = item.IsLandscape;
            IsSplit = item.IsSplit;
            NutriFormat = item.NutriFormat;
            InclPreppedBy = item.InclPreppedBy;
            InclLocAddress = item.InclLocAddress;
            HighlightUseBy = item.HighlightUseBy;
            // The item's shelf-life parts are nullable while these are bytes, so a missing part
            // becomes 0. For example, LifeMos null, LifeDays 3 and LifeHours null give 0, 3 and 0.
            LifeMos = item.LifeMos ?? 0;
            LifeDays = item.LifeDays ?? 0;
            LifeHours = item.LifeHours ?? 0;
            EndOfDay = item.EndOfDay;
            EndOfShift = item.EndOfShift;
            UseByFocus = item.UseByFocus;
            AlertOnExp = item.AlertOnExp;
            AlertBeforeExp = item.AlertBeforeExp;
            AlertDays = item.AlertDays;
            AlertHours = item.AlertHours;
            AlertMins = item.AlertMins;
            PrepByTag = item.PrepByTag;
            PrepByLgFont = item.PrepByLgFont;
            UseByTag = item.UseByTag;
            EnjoyThru = item.EnjoyThru;
            Price = item.Price;
            SKU = item.SKU;
            Ingredients = item.Ingredients;
            IngLgFont = item.IngLgFont;
            IngAlign = item.IngAlign;
            Warning = item.Warning;
            WarningBold = item.WarningBold;
            WarningAlign = item.WarningAlign;
            Weight = item.Weight;
            WeightBold = item.WeightBold;
            WeightAlign = item.WeightAlign;
            Instructions = item.Instructions;
            InstLgFont = item.InstLgFont;
            InstAlign = item.InstAlign;
            // Only the AutoCalculateDV flag is copied; the DV strings below are taken as they
            // stand, not recomputed here.
            AutoCalculateDV = item.AutoCalculateDV;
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
        }

        // The table is keyed by the label template type.
        public int TypeID
        {
            // Computed from LabelType on each read and has no setter, so changing LabelType
            // changes the key.
            get { return (int)LabelType; }
        }

        public LabelTemplateType LabelType { get; set; }
        public PaperType TargetPaper { get; set; }
        public string LabelHeader { get; set; }
        public string Footnote { get; set; }
        public TextAlign FootnoteAlign { get; set; }
        public string ImageUrl { get; set; }
        public bool IsLandscape { get; set; }
        public bool IsSplit { get; set; }
        public NutriFactsFormat NutriFormat { get; set; }
        public bool InclPreppedBy { get; set; }
        public bool InclLocAddress { get; set; }
        public bool HighlightUseBy { get; set; }
        /// <summary>
        /// Each shelf-life part is a byte, so each holds 0 to 255.
        /// </summary>
        public byte LifeMos { get; set; }
        public byte LifeDays { get; set; }
        public byte LifeHours { get; set; }
        public bool EndOfDay { get; set; }
        public bool EndOfShift { get; set; }
        public UseByFocus UseByFocus { get; set; }
        public bool AlertOnExp { get; set; }
        public bool AlertBeforeExp { get; set; }
        public byte AlertDays { get; set; }
        public byte AlertHours { get; set; }
        public byte AlertMins { get; set; }
        public string PrepByTag { get; set; }
        public bool PrepByLgFont { get; set; }
        public string UseByTag { get; set; }
        public bool EnjoyThru { get; set; }
        /// <summary>
        /// Price and SKU are strings, so they keep whatever formatting the item holds.
        /// </summary>
        public string Price { get; set; }
        public string SKU { get; set; }
        public string Ingredients { get; set; }
        public bool IngLgFont { get; set; }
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
        public bool AutoCalculateDV { get; set; }
        public string Servings { get; set; }
        public string ServSize { get; set; }
        /// <summary>
        /// Nutrition amounts and their DV partners are free text, so a value such as "12g" or an
        /// empty string is stored exactly as given.
        /// </summary>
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
    }
}
