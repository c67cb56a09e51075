/*
 * Builds the printer command text for a portrait nutrition facts panel, appending one formatted
 * command line per rule or text item to a StringBuilder. BldGngNutriTablePort walks a fixed
 * top-to-bottom sequence and places each item at the running y plus a fixed offset. After each
 * item it may push y down by up to four units, drawn from four spacing budgets. Text fitting and
 * alignment are handed to FitsInPrtRange, BldStrRtAlign and BldStrLfAlign, using font metrics from
 * CONST. The return value is the y just below the panel, so a caller can keep drawing beneath it.
 */
namespace GARLALIX
{
    using System;
    using System.Text;
    using System.Windows;
    using Telerik.Windows.Controls;
    using BRADEVAN;
    internal partial class LabelPrinterMgr
    {
        /// <summary>
        /// Appends the panel for label starting at y and returns a y four units below the bottom
        /// rule, which is y + 842 when every budget is zero. The fixed sequence below has 42
        /// spacing slots, so adjCnt is 42 on every call. The four budgets are value parameters, so
        /// decrementing them here leaves the caller's variables unchanged.
        /// </summary>
        private static int BldGngNutriTablePort(StringBuilder builder, int y, ComboLabel label, out int adjCnt,
                                                 int yAdj1 = 0, int yAdj2 = 0, int yAdj3 = 0, int yAdj4 = 0)
        {
            // s2 keeps the starting y for the two vertical edge rules drawn last, because y itself
            // grows as spacing is consumed. s1 is scratch: first for a parsed serving count, later
            // for the position returned by BldStrLfAlign on the carbohydrate row.
            int s1, s2 = y;
            // Reused below as the formatted value text of each nutrient row, not only for the
            // servings line.
            string servings;
            
            // adjCnt counts every spacing slot, whether or not any budget is left to spend in it.
            adjCnt = 0;

            // Output Line
            builder.AppendLine(string.Format("Lo,4,{0},396,{1}", y, y + 2));
            // Spacing slot: yAdj1 is tried first, and each deeper budget is spent only while the
            // one above it also had something left in this same slot, so one slot adds between 0
            // and 4 to y. Example: yAdj1=3 and yAdj2=1 add 2 here, then 1, then 1, and nothing
            // after, for 4 in total. yAdj2 alone, with yAdj1=0, adds nothing at all.
            adjCnt++;
            if (yAdj1 > 0)
            {
                // y is bumped before the next budget is checked, and the deeper checks run only
                // inside the yAdj1 branch, which produces the ordering described above.
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            // top Line

            // Output Line
            // **** 45pt text ***
            builder.AppendLine(string.Format("ATD,16,{0},45,45,0,0B,0,0,Nutrition Facts", y - 2));
            // The title is placed 2 above the running y, so with no spacing spent it starts 2
            // above the top rule. A slot only shifts the items after it, never the item it
            // follows: with yAdj1 > 0 the title lands at start - 1.
            adjCnt++;
            if (yAdj1 > 0)
            {
                // Every later slot repeats this cascade. Overall, yAdj1 adds one in each of its
                // first yAdj1 slots, yAdj2 in each of the first min(yAdj1, yAdj2) slots, yAdj3 in
                // the first min(yAdj1, yAdj2, yAdj3) slots, and likewise for yAdj4, all capped at
                // 42 slots.
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            // NUTRITIONAL FACTS

            // Output Line
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 58, y + 58));
            // The rule under the title sits at fixed offset 58. The offsets grow down the panel
            // while y only carries accumulated spacing, so the panel's extra height equals the
            // total of all slot increments.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            // servings per container

            string servTxt = label.Servings.Trim();
            // Servings must not be null, because Trim runs before any blank check, unlike the
            // other label fields. A whole number selects singular or plural wording. The singular
            // text is the literal "1", so an input such as "01" also prints as "1 serving per
            // container", with no fit test.
            if (int.TryParse(servTxt, out s1))
            {
                if (s1 == 1)
                {
                    servings = "1 serving per container";
                }
                else
                {
                    servings = servTxt + " servings per container";
                    // Plural wording falls back from the long form to the shorter "/container"
                    // form, and finally to the "** TOO LONG **" marker when neither fits the 16 to
                    // 384 range passed to FitsInPrtRange in the ATC27 font.
                    if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                    {
                        servings = servTxt + " servings/container";
                        if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                        {
                            servings = "** TOO LONG **";
                        }
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(servTxt))
            {
                // Blank or whitespace-only text prints as zero servings instead of leaving the
                // line empty.
                servings = "0 servings per container";
            }
            else
            {
                // Text that is not a whole number is kept as typed, and only its last
                // space-separated word decides singular or plural. "About 1" gives "About 1
                // serving per container". "2.5" has no space, fails to parse and takes the plural.
                string[] tmp1 = servTxt.Split(' ');
                if ((int.TryParse(tmp1[tmp1.Length - 1], out s1)) && (s1 == 1))
                {
                    servings = servTxt + " serving per container";
                    // Same long, short, then marker fallback as the whole-number case, but with
                    // singular wording.
                    if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                    {
                        servings = servTxt + " serving/container";
                        if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                        {
                            servings = "** TOO LONG **";
                        }
                    }
                }
                else
                {
                    servings = servTxt + " servings per container";
                    if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                    {
                        servings = servTxt + " servings/container";
                        if (!FitsInPrtRange(CONST.FONT_ATC27, 16, 384, servings))
                        {
                            servings = "** TOO LONG **";
                        }
                    }
                }
            }
            // generate our label (no adjusting)
            builder.AppendLine(string.Format("ATC,{0},{1},27,27,0,0,0,0,{2}",
                    16, y + 62, servings));
            // The servings text is always drawn at x 16 with offset 62; only the wording chosen
            // above varies, and its position never depends on its length.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Serving Size
            if (!string.IsNullOrWhiteSpace(label.ServingSize))
            {
                // The fit test treats the label, two spaces and the trimmed value as one string in
                // the ATD2529 font. When it fits, the label is drawn at x 16 and the value is
                // right-aligned to 384 on the same row.
                servings = "Serving size  " + label.ServingSize.Trim();
                // The untrimmed ServingSize is what BldStrRtAlign receives, while the fit test
                // above measured the trimmed value.
                if (FitsInPrtRange(CONST.FONT_ATD2529, 16, 384, servings))
                {
                    // generate our label (no adjusting)
                    builder.AppendLine(string.Format("ATD,{0},{1},25,29,0,0,0,0,Serving size",
                                        16, y + 90));
                    // right align value
                    BldStrRtAlign(builder, CONST.FONT_ATD2529, 384, y + 90, label.ServingSize);
                }
                else
                {
                    // maybe reduce word
                    servings = "Serv. size  " + label.ServingSize.Trim();
                    // Second attempt with the shorter label. If this still does not fit, the label
                    // stays shortened and the marker replaces the value.
                    if (FitsInPrtRange(CONST.FONT_ATD2529, 16, 384, servings))
                    {
                        // generate our label (no adjusting)
                        builder.AppendLine(string.Format("ATD,{0},{1},25,29,0,0,0,0,Serv. size",
                                            16, y + 90));
                        // right align value
                        BldStrRtAlign(builder, CONST.FONT_ATD2529, 384, y + 90, label.ServingSize);
                    }
                    else
                    {
                        // generate our label (no adjusting) indicate too many chars
                        builder.AppendLine(string.Format("ATD,{0},{1},25,29,0,0,0,0,Serv. size",
                                            16, y + 90));
                        // right align value
                        BldStrRtAlign(builder, CONST.FONT_ATD2529, 384, y + 90, "** TOO LONG **");
                    }
                }
            }
            else
            {
                // generate our label (no adjusting)
                builder.AppendLine(string.Format("ATD,{0},{1},25,29,0,0,0,0,Serving size",
                                    16, y + 90));
                // right align value
                BldStrRtAlign(builder, CONST.FONT_ATD2529, 384, y + 90, "0");
            }
            // The fitted, shortened, marker and blank branches each emit exactly one label and one
            // right-aligned value, and all share this single slot, so the slot count stays fixed.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Amount Line

            // Output Line
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 132, y + 150));
            // The bar just drawn spans offsets 132 to 150 and is 18 units tall, unlike the thin
            // rules that use one y for both ends.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Amount per serving 17pt
            // "Calories" 42pt
            // setup Amount line
            builder.AppendLine(string.Format("ATD,{0},{1},17,17,0,0,0,0,Amount per serving", 16, y + 157));
            // Calories is drawn 17 below Amount per serving, and both take their y from the same
            // slot, so no spacing is ever added between them.
            builder.AppendLine(string.Format("ATD,{0},{1},42,42,0,0B,0,0,Calories", 16, y + 174));
            // right align value
            if (!string.IsNullOrWhiteSpace(label.Calories))
            {
                // The calorie value is aligned to the Amount per serving row, not the Calories
                // row, and is measured in the ATD60 font. Blank input prints "0".
                BldStrRtAlign(builder, CONST.FONT_ATD60, 384, y + 157, label.Calories);
            }
            else
            {
                BldStrRtAlign(builder, CONST.FONT_ATD60, 384, y + 157, "0");
            }

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // % Daily Value Line

            // Output Line
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 233, y + 241));
            // The bar just drawn, from offset 233 to 241, is 8 units tall and separates the
            // calorie block from the daily value heading.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // The heading's x is fixed at 241 instead of being computed by BldStrRtAlign, so its
            // right end depends on the text width in the printer font.
            builder.AppendLine(string.Format("ATD,241,{0},18,18,0,0,0,0,% Daily Value*", y + 245));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // DV Line
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 275, y + 275));
            // A thin rule uses the same y for start and end; this one sits at offset 275, just
            // above the first nutrient row at 277.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Total Fat Line

            // format value/dv string
            servings = "0";
            // Nutrient rows share one pattern: the trimmed amount and daily value percent default
            // to "0" when null or blank, the name is drawn at x 16, the amount follows with its
            // unit, and the percent is right-aligned to 384.
            if (!string.IsNullOrWhiteSpace(label.TotalFat))
            {
                servings = label.TotalFat.Trim();
            }
            // The percent text gets "%" appended at the call, so entering "5" prints "5%". A value
            // already ending in "%" would show two.
            string totalfatdv = "0";
            if (!string.IsNullOrWhiteSpace(label.TotalFatDV))
            {
                totalfatdv = label.TotalFatDV.Trim();
            }

            // output Total Fat
            builder.AppendLine(string.Format("ATD,{0},{1},22,22,0,0,0,0,Total Fat", 16, y + 277));
            // output 00g
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", 134, y + 277, servings));
            // output 00%
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 277, totalfatdv + "%");

            // The Total Fat amount starts at fixed x 134, after the name. Neither the name nor the
            // amount is measured on this row.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Total Fat Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 307, y + 307));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Saturated Fat Line

            // format value/dv string
            servings = "0";
            // Sub-rows such as Saturated Fat start at x 36, indented from the x 16 used by
            // top-level names, and draw name and amount in one command.
            if (!string.IsNullOrWhiteSpace(label.SatFat))
            {
                servings = label.SatFat.Trim();
            }
            // Each daily value field is checked and trimmed on its own, so a blank percent still
            // prints "0%" beside a filled amount.
            string satfatdv = "0";
            if (!string.IsNullOrWhiteSpace(label.SatFatDV))
            {
                satfatdv = label.SatFatDV.Trim();
            }

            // output saturated fat value/name
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,Saturated Fat {2}g", 36, y + 309, servings));
            // output saturated fat daily %DV
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 309, satfatdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Sat. Fat Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 339, y + 339));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Trans Fat Line

            // format value string
            servings = "0";
            // Trans Fat has no daily value field, so only the amount is read and nothing is
            // right-aligned on this row.
            if (!string.IsNullOrWhiteSpace(label.TransFat))
            {
                servings = label.TransFat.Trim();
            }
            // output trans fat value/name
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0T,0,0,Trans", 36, y + 341));
            // "Trans" is emitted as its own command with the 0T field at x 36. "Fat" and the
            // amount follow at x 99 on the same y.
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,Fat {2}g", 99, y + 341, servings));

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Trans Fat Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 371, y + 371));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Cholestrl Line

            // format value/dv string
            servings = "0";
            // Cholesterol and Sodium use the mg unit, with their amounts at fixed x 164 and 112,
            // each just past its own name.
            if (!string.IsNullOrWhiteSpace(label.Cholesterol))
            {
                servings = label.Cholesterol.Trim();
            }
            string cholestrldv = "0";
            if (!string.IsNullOrWhiteSpace(label.CholesDV))
            {
                cholestrldv = label.CholesDV.Trim();
            }

            // output cholestrl name/value
            builder.AppendLine(string.Format("ATD,{0},{1},22,22,0,0,0,0,Cholesterol", 16, y + 373));
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}mg", 164, y + 373, servings));
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 373, cholestrldv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Cholestrl Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 403, y + 403));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Sodium Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.Sodium))
            {
                servings = label.Sodium.Trim();
            }
            // Same defaulting as the other percent fields: null or whitespace becomes "0",
            // anything else is trimmed and printed as given.
            string sodiumdv = "0";
            if (!string.IsNullOrWhiteSpace(label.SodiumDV))
            {
                sodiumdv = label.SodiumDV.Trim();
            }


            // output Sodium name/value
            builder.AppendLine(string.Format("ATD,{0},{1},22,22,0,0,0,0,Sodium", 16, y + 405));
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}mg", 112, y + 405, servings));
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 405, sodiumdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Sodium Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 435, y + 435));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // carbt_total Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.TotalCarb))
            {
                servings = label.TotalCarb.Trim();
            }
            string totalcarbdv = "0";
            if (!string.IsNullOrWhiteSpace(label.TotalCarbDV))
            {
                totalcarbdv = label.TotalCarbDV.Trim();
            }

            // output Total Carb.
            if (servings.Length < 4)
            {
                // The full name is used only when the trimmed amount has fewer than 4 characters.
                // "12" keeps "Total Carbohydrate", while "12.5" or "100" switches to "Total
                // Carb.". The blank default "0" always gets the full name.
                s1 = BldStrLfAlign(builder, CONST.FONT_ATD22, 16, y + 437, "Total Carbohydrate");
            }
            else
            {
                s1 = BldStrLfAlign(builder, CONST.FONT_ATD22, 16, y + 437, "Total Carb.");
            }
            // The amount is placed at the position BldStrLfAlign returned for the name, plus
            // FONT_ATC22.spaceDots. It therefore follows whichever name was drawn, instead of
            // sitting at a fixed x like the other rows.
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", s1 + CONST.FONT_ATC22.spaceDots,
                                             y + 437, servings));
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 437, totalcarbdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Total Carb. Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 467, y + 467));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // cardbt_diet_fiber Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.Fiber))
            {
                servings = label.Fiber.Trim();
            }
            // Dietary Fiber is another x 36 sub-row that keeps its own percent column.
            string fiberdv = "0";
            if (!string.IsNullOrWhiteSpace(label.FiberDV))
            {
                fiberdv = label.FiberDV.Trim();
            }

            // output cardbt_diet_fiber name/value
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,Dietary Fiber {2}g",
                                36, y + 469, servings));
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 469, fiberdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Dietary Fiber Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 499, y + 499));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // cardbt_total_sugar Line

            // format value string
            servings = "0";
            // Total Sugars has no daily value field, so the row carries only the amount.
            if (!string.IsNullOrWhiteSpace(label.Sugars))
            {
                servings = label.Sugars.Trim();
            }

            // output cardbt_total_sugar name/value
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,Total Sugars {2}g",
                36, y + 501, servings));

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }

            // Total Sugars Line separator
            builder.AppendLine(string.Format("Lo,55,{0},385,{1}", y + 531, y + 531));
            // The rule just drawn starts at x 55 instead of 15, leaving the indent under Total
            // Sugars open. It lines up with the Added Sugars text drawn next at x 55.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // cardbt_incl_addsugar Line
            // format value/dv string
            servings = "0";
            // The Added Sugars amount is embedded mid-sentence. The text sits 1 below the rule at
            // offset 531 and uses size 20 by 23, while its percent still uses the ATD22 font at
            // offset 532.
            if (!string.IsNullOrWhiteSpace(label.AddSugars))
            {
                servings = label.AddSugars.Trim();
            }
            string addsugarsdv = "0";
            if (!string.IsNullOrWhiteSpace(label.AddSugarsDV))
            {
                addsugarsdv = label.AddSugarsDV.Trim();
            }

            // output cardbt_incl_addsugar name/value
            builder.AppendLine(string.Format("ATC,{0},{1},20,23,0,0,0,0,Includes {2}g Added Sugars",
                                55, y + 532, servings));
            // right align DV value
            BldStrRtAlign(builder, CONST.FONT_ATD22, 384, y + 532, addsugarsdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Includes Added Sugars Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 563, y + 563));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Protein Line
            servings = "0";
            // Protein has no percent column; its amount sits at fixed x 110 after the name.
            if (!string.IsNullOrWhiteSpace(label.Protein))
            {
                servings = label.Protein.Trim();
            }
            // output Protein
            builder.AppendLine(string.Format("ATD,{0},{1},22,22,0,0,0,0,Protein", 16, y + 565));
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", 110, y + 565, servings));

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Protein Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 595, y + 613));
            // The bar just drawn, from offset 595 to 613, is the thick divider between the
            // macronutrient rows and the vitamin and mineral rows.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // vit_d Line
            servings = "0";
            // Vitamin and mineral rows put name and amount in one command at x 16, sized 21 by 22,
            // and right-align the percent using the ATC22 font metrics rather than ATD22.
            if (!string.IsNullOrWhiteSpace(label.VitD))
            {
                servings = label.VitD.Trim();
            }
            // Vitamin D uses the mcg unit. Like every amount here it is printed as typed, with no
            // numeric check.
            string vitddv = "0";
            if (!string.IsNullOrWhiteSpace(label.VitDDV))
            {
                vitddv = label.VitDDV.Trim();
            }
            // output
            builder.AppendLine(string.Format("ATC,{0},{1},21,22,0,0,0,0,Vitamin D {2}mcg", 16, y + 614, servings));
            // right align value
            BldStrRtAlign(builder, CONST.FONT_ATC22, 384, y + 614, vitddv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // vit_d_calcium Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 645, y + 645));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // calcium Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.Calcium))
            {
                servings = label.Calcium.Trim();
            }
            // Calcium follows the same vitamin and mineral pattern, one offset step of 32 below
            // Vitamin D.
            string calciumdv = "0";
            if (!string.IsNullOrWhiteSpace(label.CalciumDV))
            {
                calciumdv = label.CalciumDV.Trim();
            }
            // output
            builder.AppendLine(string.Format("ATC,{0},{1},21,22,0,0,0,0,Calcium {2}mg", 16, y + 646, servings));
            // right align value
            BldStrRtAlign(builder, CONST.FONT_ATC22, 384, y + 646, calciumdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // calcium_iron Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 677, y + 677));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // iron Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.Iron))
            {
                servings = label.Iron.Trim();
            }
            // Iron's row sits at offset 678; the rules between these rows fall one unit above each
            // row's y.
            string irondv = "0";
            if (!string.IsNullOrWhiteSpace(label.IronDV))
            {
                irondv = label.IronDV.Trim();
            }
            // output
            builder.AppendLine(string.Format("ATC,{0},{1},21,22,0,0,0,0,Iron {2}mg", 16, y + 678, servings));
            // right align value
            BldStrRtAlign(builder, CONST.FONT_ATC22, 384, y + 678, irondv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // iron_potassium Line separator
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 709, y + 709));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // potassium Line

            // format value/dv string
            servings = "0";
            if (!string.IsNullOrWhiteSpace(label.Potassium))
            {
                servings = label.Potassium.Trim();
            }
            // Potassium is the last nutrient row, and its slot is the 37th of 42; the remaining
            // five slots belong to the closing bar and the footnote.
            string potassiumdv = "0";
            if (!string.IsNullOrWhiteSpace(label.PotassiumDV))
            {
                potassiumdv = label.PotassiumDV.Trim();
            }

            // output
            builder.AppendLine(string.Format("ATC,{0},{1},21,22,0,0,0,0,Potassium {2}mg", 16, y + 710, servings));
            // right align value
            BldStrRtAlign(builder, CONST.FONT_ATC22, 384, y + 710, potassiumdv + "%");

            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // DV Info Lines

            // Final Line
            builder.AppendLine(string.Format("Lo,15,{0},385,{1}", y + 741, y + 749));
            // The bar just drawn, from offset 741 to 749, closes the nutrient table before the
            // footnote.
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // Final Line asterisk
            builder.AppendLine(string.Format("ATC,{0},{1},20,20,0,0,0,0,*", 13, y + 751));
            // The asterisk and the first footnote line share offset 751: the asterisk at x 13 in
            // size 20, the text at x 24 in size 18.
            builder.AppendLine(string.Format("ATC,{0},{1},18,18,0,0,0,0,The % Daily Value (DV) tells you how much a",
                                            24, y + 751));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            // Footnote lines step 19 apart (751, 770, 789, 808) plus any spacing their slots add.
            // Each line has its own slot, so the footnote can spread too.
            builder.AppendLine(string.Format("ATC,{0},{1},18,18,0,0,0,0,nutrient in a serving of food contributes to a",
                                            24, y + 770));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            builder.AppendLine(string.Format("ATC,{0},{1},18,18,0,0,0,0,daily diet. 2,000 calories a day is used for",
                                            24, y + 789));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }
            // This is the last slot, the 42nd. After it, y holds the start plus all spacing spent,
            // which is at most 4 × 42 = 168.
            builder.AppendLine(string.Format("ATC,{0},{1},18,18,0,0,0,0,general nutrition advice.", 24, y + 808));
            adjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--; y++;
                if (yAdj2 > 0)
                {
                    yAdj2--; y++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--; y++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--; y++;
                        }
                    }
                }
            }


            // end mark line
            builder.AppendLine(string.Format("Lo,4,{0},396,{1}", y + 836, y + 838));
            // edges
            builder.AppendLine(string.Format("Lo,4,{0},6,{1}", s2, y + 838));
            // The left edge above and the right edge here both run from the original top s2 to the
            // bottom of the end rule, so they stretch with any spacing spent.
            builder.AppendLine(string.Format("Lo,394,{0},396,{1}", s2, y + 838));
            // Example: starting at y=10 with yAdj1=5 and the other budgets 0, the first five slots
            // add 1 each. y ends at 15, the end rule spans 851 to 853, and the method returns 857.
            return y + 842;
        }

    } // class LabelPrinterMgr

}
