/*
 * These tests drive LabelPrinterMgr's print methods and read each job back as text from a
 * temporary spool file named by EZIO_SPOOL, then assert on command fragments. The constructor
 * points the spool at a fresh file and empties PrinterVarsDict, so no state from earlier prints
 * carries over. TakeSpool reads the file and deletes it, so each assertion sees exactly one job.
 * The tests cover first prints, reprints that send only a quantity, orientation, barcode choice,
 * alignment output, culture-independent decimals, and two private text-fitting helpers called
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BRADEVAN;
using GARLALIX;
using Xunit;

namespace TT.Tests
{
    // Label jobs as PrintModeViewModel.Print hands them to LabelPrinterMgr, read back from the EzioDll spool.
    public class LabelTests : IDisposable
    {
        /// <summary>
        /// The fixed prep time keeps the expected date strings stable. For example, LifeDays 2
        /// moves the USE BY value two days past the prep date.
        /// </summary>
        static readonly DateTime PrepTime = new DateTime(2025, 3, 10, 9, 15, 0);
        /// <summary>
        /// The file name is unique per instance, and xUnit creates one instance per test.
        /// </summary>
        readonly string spool = Path.Combine(Path.GetTempPath(), "ezio-" + Guid.NewGuid().ToString("N") + ".txt");

        public LabelTests()
        {
            // The variable is process-wide, so every print in this test writes to this file.
            Environment.SetEnvironmentVariable("EZIO_SPOOL", spool);
            // ToList copies the keys first, because removing entries while enumerating the
            // dictionary itself would throw.
            foreach (PaperType paper in LabelPrinterMgr.PrinterVarsDict.Keys.ToList())
                LabelPrinterMgr.RemovePrinterVars(paper);
        }

        public void Dispose()
        {
            // File.Delete does not throw when TakeSpool has already removed the file.
            File.Delete(spool);
        }

        string TakeSpool()
        {
            // Normalizes CRLF to LF so that assertions such as EndsWith("E\n\n") hold. If nothing
            // was printed, the result is empty.
            string text = File.Exists(spool) ? File.ReadAllText(spool).Replace("\r\n", "\n") : string.Empty;
            // Deleting the file after reading means the next call returns only the following job,
            // which the reprint assertions depend on.
            File.Delete(spool);
            return text;
        }

        static BRADEVAN.Printer NewPrinter(PaperType paper)
        {
            // The values 4, -5, 9 and 3 come back in the alignment job as ^R4, ~Q-5, ^H9 and ^S3,
            // and as Horizontal = 4 and Vertical = -5.
            return new BRADEVAN.Printer("00:1B:82:10:20:30", (byte)paper, 4, -5, 9, 3) { Name = "USB001" };
        }

        static PrepLabel NewPrep(PaperType paper)
        {
            return new PrepLabel
            {
                Title = "Chicken Salad", PreppedBy = "ANN", PreppedOn = PrepTime, LifeDays = 2, UseByFocus = UseByFocus.Days,
                Footnote = "Keep refrigerated", FootnoteAlign = TextAlign.Center, TargetPaper = paper, TargetPrinter = NewPrinter(paper)
            };
        }

        static ComboLabel NewCombo(PaperType paper, bool landscape)
        {
            return new ComboLabel
            {
                Title = "Turkey Wrap", PreppedBy = "BO", PreppedOn = PrepTime, LifeDays = 3, UseByFocus = UseByFocus.Days, Price = "$6.49", SKU = "4411",
                IsLandscape = landscape, NutriFormat = NutriFactsFormat.SingleImage, Servings = "1", ServingSize = "1 wrap (240g)", Calories = "430",
                TotalFat = "12", TotalFatDV = "15", SatFat = "3", SatFatDV = "15", TransFat = "0", Cholesterol = "55", CholesDV = "18", Sodium = "980",
                SodiumDV = "43", TotalCarb = "52", TotalCarbDV = "19", Fiber = "4", FiberDV = "14", Sugars = "5", AddSugars = "1", AddSugarsDV = "2",
                Protein = "28", VitD = "0", VitDDV = "0", Calcium = "120", CalciumDV = "10", Iron = "3", IronDV = "15", Potassium = "450", PotassiumDV = "10",
                Ingredients = "Turkey, flour tortilla, lettuce, tomato, mayonnaise", Warning = "Contains wheat and egg", Footnote = "Thank you",
                TargetPaper = paper, TargetPrinter = NewPrinter(paper)
            };
        }

        [Fact]
        public void PrepCompactPrintsItsFieldsAndReprintSendsOnlyQuantity()
        {
            PrepLabel label = NewPrep(PaperType.Continuous);
            LabelPrinterMgr.PrintPrepCompact(label, 2);
            string job = TakeSpool();
            Assert.Contains("ATB,", job);
            Assert.Contains(",Chicken Salad", job);
            Assert.Contains(",PREP: MON 03/10 9:15 AM", job);
            Assert.Contains(",USE BY: 03/12/25", job);
            Assert.Contains(",BY: ANN", job);
            Assert.Contains(",Keep refrigerated", job);
            // The requested quantity of 2 appears as ^P2. The job ends with E followed by a blank
            // line.
            Assert.Contains("^P2", job);
            Assert.EndsWith("E\n\n", job);

            // Printing the same label again with quantity 3 should emit only "~P3\n" and no
            // layout.
            LabelPrinterMgr.PrintPrepCompact(label, 3);
            Assert.Equal("~P3\n", TakeSpool());
        }

        [Fact]
        public void PrepLargePrintsItsFieldsAndReprintSendsOnlyQuantity()
        {
            var label = new PrepLargeLabel
            {
                Title = "Tuna Melt", PreppedBy = "CY", PreppedOn = PrepTime, LifeHours = 4, UseByFocus = UseByFocus.Hours, HighlightUseBy = true,
                PrepByTag = "MADE BY", UseByTag = "DISCARD", SKU = "77", Price = "$3.99", Footnote = "Serve hot",
                TargetPaper = PaperType.DirectThermal, TargetPrinter = NewPrinter(PaperType.DirectThermal)
            };
            LabelPrinterMgr.PrintPrepLarge(label, 1);
            string job = TakeSpool();
            foreach (string field in new[] { ",Tuna Melt", ",$3.99", ",SKU 77", ",DISCARD: MON 1:15 PM", ",MADE BY: CY", ",Serve hot", "^W50", "^P1" })
                Assert.Contains(field, job);
            // HighlightUseBy should produce an R8 line with 391 as its third field and 3,3 at the
            // end; the remaining numbers are not fixed.
            Assert.Matches(@"\nR8,\d+,391,\d+,3,3", job);

            // A clone also counts as a reprint, so the match is made on label content and not on
            // object identity.
            LabelPrinterMgr.PrintPrepLarge(label.Clone(), 4);
            Assert.Equal("~P4\n", TakeSpool());

            // Fourteen CRLF-joined lines overflow the direct thermal label. The job then carries
            // "Print Area Exceeded" and ^P1, even though 5 was requested.
            label.Footnote = string.Join("\r\n", Enumerable.Repeat("Too much for one direct thermal label", 14));
            LabelPrinterMgr.PrintPrepLarge(label, 5);
            job = TakeSpool();
            Assert.Contains("Print Area Exceeded", job);
            Assert.Contains("^P1", job);
        }

        [Fact]
        public void GrabAndGoPrintsHeadNutritionTableAndTailInBothOrientations()
        {
            LabelPrinterMgr.PrintGrabnGo(NewCombo(PaperType.Continuous, false), 1);
            string portrait = TakeSpool();
            // The landscape case pairs IsLandscape with the landscape paper type.
            LabelPrinterMgr.PrintGrabnGo(NewCombo(PaperType.GngLandscape2Wide5InCut, true), 1);
            string landscape = TakeSpool();

            foreach (string job in new[] { portrait, landscape })
            {
                foreach (string field in new[] { ",Turkey Wrap", ",$6.49", ",SKU 4411", ",BY: BO", ",USE BY: 03/13/25", "Nutrition", "430", "Turkey,", "Contains wheat and egg", ",Thank you" })
                    Assert.Contains(field, job);
                Assert.EndsWith("E\n\n", job);
            }
            // Only the landscape job sets rotation, and that job also sends a ^W length.
            Assert.DoesNotContain("^XSET,ROTATION,1", portrait);
            Assert.Contains("^XSET,ROTATION,1", landscape);
            Assert.Contains("^W", landscape);

            // A new ComboLabel with the same content still counts as a reprint, so only ~P2 is
            // sent.
            LabelPrinterMgr.PrintGrabnGo(NewCombo(PaperType.GngLandscape2Wide5InCut, true), 2);
            Assert.Equal("~P2\n", TakeSpool());
        }

        [Fact]
        public void GrabAndGoSkuOfTwelveDigitsIsAUpcABarcodeAndAnyOtherIsText()
        {
            ComboLabel label = NewCombo(PaperType.Continuous, false);
            // A 12-digit SKU should become a BE barcode line with fixed parameters, and the ",SKU
            // " text field should be left out.
            label.SKU = "036000291452";
            LabelPrinterMgr.PrintGrabnGo(label, 1);
            string job = TakeSpool();
            Assert.Matches(@"\nBE,\d+,\d+,2,4,60,0,1,036000291452\n", job);
            Assert.DoesNotContain(",SKU ", job);

            label = NewCombo(PaperType.Continuous, false);
            label.Title = "Ham Wrap";
            // A SKU with letters and a dash should stay as text with no BE line.
            label.SKU = "A-12";
            LabelPrinterMgr.PrintGrabnGo(label, 1);
            job = TakeSpool();
            Assert.Contains(",SKU A-12", job);
            Assert.DoesNotContain("\nBE,", job);
        }

        [Fact]
        public void AlignmentSampleShowsTheOffsetsItSends()
        {
            LabelPrinterMgr.PrintAlignmentSample(NewPrinter(PaperType.Perforated));
            string jobs = TakeSpool();
            foreach (string field in new[] { "^R4", "~Q-5", "^H9", "^S3", ",Horizontal = 4", ",Vertical = -5", "INCREASE moves UP", "TIP: Peel label" })
                Assert.Contains(field, jobs);
            // Three ^L markers mean the spool holds three label jobs.
            Assert.Equal(3, jobs.Split("^L").Length - 1);
        }

        [Fact]
        public void LabelLengthsAreSentWithAPointUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats decimals with a comma, so the point-based expectations prove the
            // lengths are formatted independently of the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                LabelPrinterMgr.PrintAlignmentSample(NewPrinter(PaperType.Perforated));
                Assert.Contains("^Q28.5,2.3,2+", TakeSpool());
                LabelPrinterMgr.PrintGrabnGo(NewCombo(PaperType.GngLandscape2Wide5InCut, true), 1);
                Assert.Matches(@"\n\^W\d+\.\d\n", TakeSpool());
            }
            finally
            {
                // Restored in finally so that a failed assertion cannot leave other tests running
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TextThatDoesNotFitIsWrappedOrCut()
        {
            Type mgr = typeof(LabelPrinterMgr);
            PrintFont font = new PrintFont("AB");
            var sb = new StringBuilder();
            // Invoke writes by-ref and out values back into this array, so multi[11] afterwards
            // holds the line count compared below. The value 10 acts as the starting y, since the
            // returned next y must exceed 10 plus one line height.
            object[] multi = { sb, TextAlign.Left, font, 0, 99, 10, "one two three four five", 0, 0, 0, 0, 0 };
            int yNext = (int)mgr.GetMethod("BldStrMultiLine", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, multi);
            // Each emitted command line starts with the font name and x 0, as checked below.
            string[] lines = sb.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.True(lines.Length > 1);
            Assert.All(lines, l => Assert.StartsWith("AB,0,", l));
            Assert.Equal(lines.Length, (int)multi[11]);
            Assert.True(yNext > 10 + font.lineHeight);

            MethodInfo whatFits = mgr.GetMethod("BldStrWhatFits", BindingFlags.NonPublic | BindingFlags.Static);
            sb.Clear();
            // fits[6] receives the text that did not fit. The final assertion rebuilds the input
            // from the last comma field written plus a space plus that remainder.
            object[] fits = { sb, font, 0, 99, 5, "one two three four five", null };
            int x = (int)whatFits.Invoke(null, fits);
            Assert.InRange(x, 1, 100);
            Assert.False(string.IsNullOrEmpty((string)fits[6]));
            Assert.Equal("one two three four five", sb.ToString().Trim().Split(',').Last() + " " + fits[6]);

            sb.Clear();
            // A width of 20 is too narrow for "WWWWWW". The helper should return -1, hand back the
            // whole text as the remainder, and write nothing.
            object[] tooWide = { sb, font, 0, 20, 5, "WWWWWW", null };
            Assert.Equal(-1, (int)whatFits.Invoke(null, tooWide));
            Assert.Equal("WWWWWW", tooWide[6]);
            Assert.Equal(string.Empty, sb.ToString());
        }
    }
}
