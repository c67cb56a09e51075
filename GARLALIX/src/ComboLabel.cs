/*
 * Holds the contents of a combined label: the shared PntLabel data plus a nutrition facts panel,
 * ingredient, warning, weight, instruction and footnote text, and their layout flags. Every
 * nutrient amount and daily-value percentage is kept as free text, so the class does no arithmetic
 * or formatting of its own. IsCopyOf extends the base comparison property by property. Clone
 * builds a separate ComboLabel from the current values. Both methods cover the same set of this
 * class's own properties, so a fresh clone matches its source on all of them.
 */
using BRADEVAN;


namespace GARLALIX
{
        /// <summary>
        /// Properties are plain auto-properties with no validation, so any string, including null,
        /// can be stored and is carried unchanged through IsCopyOf and Clone.
        /// </summary>
        class ComboLabel : PntLabel
        {
        // NutriFact Panel Fields
        public bool IsLandscape { get; set; }
        public bool IsSplit { get; set; }
        /// <summary>
        /// NutriFormat is only compared and cloned here like the other properties; nothing in this
        /// class branches on its value.
        /// </summary>
        public NutriFactsFormat NutriFormat { get; set; }
        public bool EnjoyThru { get; set; }
        public string SKU { get; set; }
        public string Price { get; set; }
        public string Servings { get; set; }
        public string ServingSize { get; set; }
        public string Calories { get; set; }
        /// <summary>
        /// Each nutrient has an amount string and, where present, a separate DV string; TransFat,
        /// Sugars and Protein have no DV partner. Because both parts are text, IsCopyOf compares
        /// them exactly, so "5g" and "5 g" count as different.
        /// </summary>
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
        /// <summary>
        /// Each text block pairs its string with display options: ingredients and instructions take
        /// a large-font flag, warning and weight take a bold flag, and each of the five blocks,
        /// footnote included, has its own TextAlign.
        /// </summary>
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
        public string Footnote { get; set; }
        public TextAlign FootnoteAlign { get; set; }
        /// <summary>
        /// PrepLabel declares InclLocAddress and HighlightUseBy under the same names, but each
        /// class declares its own, so the two classes do not share them through PntLabel.
        /// </summary>
        public bool InclLocAddress { get; set; }
        public bool HighlightUseBy { get; set; }

        /// <summary>
        /// Adds nothing to the base constructor, so every property declared here starts at its type
        /// default: null strings, false flags and default enum values.
        /// </summary>
        public ComboLabel()
            :base()
        {
        }

        /// <summary>
        /// Returns true only when lbl is a ComboLabel, its PntLabel part passes the base check, and
        /// every property declared in this class is equal. A PrepLabel or a plain PntLabel gives
        /// false even where the shared values agree.
        /// </summary>
        public override bool IsCopyOf(PntLabel lbl)
        {
            // The && chain stops at the first failing test, so the null and type checks run before
            // any cast is used. String properties use ==, which compares text by value: two null
            // SKUs match, but a null SKU never matches a non-null one.
            if (lbl != null && lbl is ComboLabel &&
                base.IsCopyOf(lbl) &&
                IsLandscape == (lbl as ComboLabel).IsLandscape && 
                IsSplit == (lbl as ComboLabel).IsSplit &&
                NutriFormat == (lbl as ComboLabel).NutriFormat &&
                EnjoyThru == (lbl as ComboLabel).EnjoyThru && 
                SKU == (lbl as ComboLabel).SKU && 
                Price == (lbl as ComboLabel).Price && 
                Servings == (lbl as ComboLabel).Servings && 
                ServingSize == (lbl as ComboLabel).ServingSize &&
                Calories == (lbl as ComboLabel).Calories &&
                TotalFat == (lbl as ComboLabel).TotalFat &&
                TotalFatDV == (lbl as ComboLabel).TotalFatDV &&
                SatFat == (lbl as ComboLabel).SatFat &&
                SatFatDV == (lbl as ComboLabel).SatFatDV &&
                TransFat == (lbl as ComboLabel).TransFat &&
                Cholesterol == (lbl as ComboLabel).Cholesterol &&
                CholesDV == (lbl as ComboLabel).CholesDV &&
                Sodium == (lbl as ComboLabel).Sodium &&
                SodiumDV == (lbl as ComboLabel).SodiumDV &&
                TotalCarb == (lbl as ComboLabel).TotalCarb &&
                TotalCarbDV == (lbl as ComboLabel).TotalCarbDV &&
                Fiber == (lbl as ComboLabel).Fiber &&
                FiberDV == (lbl as ComboLabel).FiberDV &&
                Sugars == (lbl as ComboLabel).Sugars &&
                AddSugars == (lbl as ComboLabel).AddSugars &&
                AddSugarsDV == (lbl as ComboLabel).AddSugarsDV &&
                Protein == (lbl as ComboLabel).Protein &&
                VitD == (lbl as ComboLabel).VitD &&
                VitDDV == (lbl as ComboLabel).VitDDV &&
                Calcium == (lbl as ComboLabel).Calcium &&
                CalciumDV == (lbl as ComboLabel).CalciumDV &&
                Iron == (lbl as ComboLabel).Iron &&
                IronDV == (lbl as ComboLabel).IronDV &&
                Potassium == (lbl as ComboLabel).Potassium &&
                PotassiumDV == (lbl as ComboLabel).PotassiumDV &&
                Ingredients == (lbl as ComboLabel).Ingredients &&
                IngLgFont == (lbl as ComboLabel).IngLgFont &&
                IngAlign == (lbl as ComboLabel).IngAlign &&
                Warning == (lbl as ComboLabel).Warning &&
                WarningBold == (lbl as ComboLabel).WarningBold &&
                WarningAlign == (lbl as ComboLabel).WarningAlign &&
                Weight == (lbl as ComboLabel).Weight &&
                WeightBold == (lbl as ComboLabel).WeightBold &&
                WeightAlign == (lbl as ComboLabel).WeightAlign &&
                Instructions == (lbl as ComboLabel).Instructions &&
                InstLgFont == (lbl as ComboLabel).InstLgFont &&
                InstAlign == (lbl as ComboLabel).InstAlign &&
                Footnote == (lbl as ComboLabel).Footnote &&
                FootnoteAlign == (lbl as ComboLabel).FootnoteAlign &&
                InclLocAddress == (lbl as ComboLabel).InclLocAddress &&
                HighlightUseBy == (lbl as ComboLabel).HighlightUseBy
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new ComboLabel from the current values. From the base class it sets only the
        /// nine properties named in the initializer. Strings are immutable, so sharing their
        /// references leaves the copy's text unaffected by later edits to the source.
        /// </summary>
        public ComboLabel Clone()
        {
            // Any property added to this class must also be added here and in IsCopyOf. If it is
            // missing here, a clone holds its default for that property and IsCopyOf reports it as
            // different from its source.
            return new ComboLabel
            {
                Title = this.Title,
                PreppedBy = this.PreppedBy,
                PreppedOn = this.PreppedOn,
                LifeMonths = this.LifeMonths,
                LifeDays = this.LifeDays,
                LifeHours = this.LifeHours,
                UseByFocus = this.UseByFocus,
                TargetPaper = this.TargetPaper,
                TargetPrinter = this.TargetPrinter,
                IsLandscape = this.IsLandscape,
                IsSplit = this.IsSplit,
                NutriFormat = this.NutriFormat,
                EnjoyThru = this.EnjoyThru,
                SKU = this.SKU,
                Price = this.Price,
                Servings = this.Servings,
                ServingSize = this.ServingSize,
                Calories = this.Calories,
                TotalFat = this.TotalFat,
                TotalFatDV = this.TotalFatDV,
                SatFat = this.SatFat,
                SatFatDV = this.SatFatDV,
                TransFat = this.TransFat,
                Cholesterol = this.Cholesterol,
                CholesDV = this.CholesDV,
                Sodium = this.Sodium,
                SodiumDV = this.SodiumDV,
                TotalCarb = this.TotalCarb,
                TotalCarbDV = this.TotalCarbDV,
                Fiber = this.Fiber,
                FiberDV = this.FiberDV,
                Sugars = this.Sugars,
                AddSugars = this.AddSugars,
                AddSugarsDV = this.AddSugarsDV,
                Protein = this.Protein,
                VitD = this.VitD,
                VitDDV = this.VitDDV,
                Calcium = this.Calcium,
                CalciumDV = this.CalciumDV,
                Iron = this.Iron,
                IronDV = this.IronDV,
                Potassium = this.Potassium,
                PotassiumDV = this.PotassiumDV,
                Ingredients = this.Ingredients,
                IngLgFont = this.IngLgFont,
                IngAlign = this.IngAlign,
                Warning = this.Warning,
                WarningBold = this.WarningBold,
                WarningAlign = this.WarningAlign,
                Weight = this.Weight,
                WeightBold = this.WeightBold,
                WeightAlign = this.WeightAlign,
                Instructions = this.Instructions,
                InstLgFont = this.InstLgFont,
                InstAlign = this.InstAlign,
                Footnote = this.Footnote,
                FootnoteAlign = this.FootnoteAlign,
                InclLocAddress = this.InclLocAddress,
                HighlightUseBy = this.HighlightUseBy
            };
        }
    }
}
