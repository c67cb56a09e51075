/*
 * Builds the printer command text for a linear nutrition panel in small fonts, appending text and
 * border commands to a caller-owned StringBuilder. One static method walks the label fields in a
 * fixed order: heading, servings, serving size, amount per serving, calories, then fats,
 * cholesterol, sodium, carbohydrates, and protein with vitamins and minerals. It keeps a running
 * pen position (xPos, yAdj) and wraps to xLeft on a new line when a fragment would start at or
 * past xLimit, or when BldStrWhatFits hands back text that did not fit. Each line start runs a
 * cascade that may add spare dots from four budgets, and totalAdjCnt counts those starts.
 * Landscape either fails, on a first pass that runs too low, or returns a new yIncSmAdj through
 * ref to spread spare rows; portrait ends with a border sized to the text and its height in
 * dimOut.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace GARLALIX
{
    partial class LabelPrinterMgr
    {
        #region BuildLabel_SmallFonts

        /// <summary>
        /// Returns false if a continuation call to BldStrWhatFits yields -1, or if a landscape pass
        /// with yIncSmAdj 0 ends past ySVar or with addToVarY set; otherwise it returns true.
        /// Commands appended before a false return stay in the builder. xLfBorder and
        /// lfSideBoxWidth give the box's left edge and width in dots. yTopPrintableMarg is the
        /// border's top, and the heading is drawn one dot below it. yAdj1 to yAdj4 are spare-dot
        /// budgets passed by value, so what is spent here never reaches the caller; only
        /// totalAdjCnt reports how many line starts there were.
        /// </summary>
        static bool BldNutriLinSm(StringBuilder builder, ComboLabel label, int xLfBorder, int lfSideBoxWidth,
            ref int yIncSmAdj, out int dimOut, out int totalAdjCnt,
            int yTopPrintableMarg = 7, int yAdj1 = 0, int yAdj2 = 0, int yAdj3 = 0, int yAdj4 = 0)
        {
            // In landscape dimOut keeps the box width; the portrait branch at the end overwrites
            // it with the border's bottom plus 4.
            dimOut = lfSideBoxWidth;
            // The box covers xLfBorder through xRight inclusive, hence the -1. Text keeps 12 dots
            // (2 + 10) clear on each side. With xLfBorder 0 and width 400: xRight 399, xLeft 12,
            // xLimit 387, txtWidth 376.
            int xRight = xLfBorder + lfSideBoxWidth - 1;

            int xLeft = xLfBorder + 2 + 10;
            int xLimit = xRight - 2 - 10;
            int xOut;
            // Inclusive width of the text column. The header fit tests below compare whole
            // remaining runs of text against it to choose the line step.
            int txtWidth = xLimit - xLeft + 1;
            string rest;
            // The D fonts carry most field names ("Serv. size:", "Calories", "Total Fat",
            // "Cholest." and the like) and are drawn at y - 1, one dot above C text on the same
            // line. The 22 sizes serve the header and the 20 sizes the nutrient body.
            PrintFont fontLatinC22 = CONST.FONT_ATC22;
            PrintFont fontLatinD22 = CONST.FONT_ATD22;
            PrintFont fontLatinC20 = CONST.FONT_ATC20;
            PrintFont fontLatinD20 = CONST.FONT_ATD20;
            // yInc is the body line step after the first body wrap. yIncSmAdj is 0 on a first
            // pass, and in landscape the end of the method rewrites it to widen the step. ySVar is
            // the lowest yAdj a landscape first pass may end on: 384 - yInc, so 362 when yInc is
            // 22.
            int yInc = 22 + yIncSmAdj;
            int ySVar = 382 - yInc + 2;
            // This large font is used only for the calorie value, which is drawn 8 dots above its
            // line (yAdj - 7 - 1).
            PrintFont fontTotalFat = CONST.FONT_ATD2529;
            // A blank or whitespace-only calorie field prints as 0. The trailing comma belongs to
            // the value, so both its measured width and its printed text include it.
            string calValue = "0,";
            if (!String.IsNullOrWhiteSpace(label.Calories))
            {
                calValue = label.Calories.Trim() + ",";
            }

            // Widths of header pieces still to come, computed once so that each header wrap can
            // test whether everything up to and including the calorie value fits on the new line.
            // sumServings holds the width of "Calories", and sumSubTotalFatAmt holds the width of
            // the calorie value in the large font.
            int sumAmtPerSServ = SumOfDots(fontLatinC22, "Amount per serving:");
            int sumServings = SumOfDots(fontLatinD22, "Calories");
            int sumSubTotalFatAmt = SumOfDots(fontTotalFat, calValue);

            // Taller step used when a new header line will also carry the calorie value in
            // fontTotalFat; other header wraps step 24.
            int yDelta = 27;

            int yAdj = yTopPrintableMarg + 1;

            // totalAdjCnt is bumped at every line start, whether or not any budget dot was left to
            // spend. The heading counts as the first.
            totalAdjCnt = 0;
            totalAdjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--;
                yAdj++;
                if (yAdj2 > 0)
                {
                    yAdj2--;
                    yAdj++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--;
                        yAdj++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--;
                            yAdj++;
                        }
                    }
                }
            }
            // Heading text command at the top-left of the text column; the values after the
            // coordinates are fixed parameters of that command.
            builder.AppendLine(String.Format("ATD,{0},{1},27,31,0,0,0,0,Nutrition Facts", xLeft, yAdj));

            // The servings text shares the heading's row, so this line start only adds budget dots
            // before the 9-dot drop that follows.
            totalAdjCnt++;
            if (yAdj1 > 0)
            {
                yAdj1--;
                yAdj++;
                if (yAdj2 > 0)
                {
                    yAdj2--;
                    yAdj++;
                    if (yAdj3 > 0)
                    {
                        yAdj3--;
                        yAdj++;
                        if (yAdj4 > 0)
                        {
                            yAdj4--;
                            yAdj++;
                        }
                    }
                }
            }
            // Drops 9 dots so the smaller "Servings:" text sits lower on the heading's row. It
            // starts a fixed 227 dots in from xLeft, not after the heading's measured width.
            yAdj = yAdj + 9;
            int xPos = BldStrWhatFits(builder, fontLatinC22, xLeft + 227, xLimit, yAdj, "Servings:", out rest);
            // BldStrWhatFits places as much of the text as fits before xLimit, returns the x after
            // it, and leaves the unplaced part in rest. Each pass of this loop breaks to a new
            // line at xLeft until rest is empty; a -1 aborts the whole label with false.
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                // Header continuation lines in this part always step 24. Only wraps from the
                // serving size value onward weigh the 27-dot step.
                yAdj += 24;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = BldStrWhatFits(builder, fontLatinC22, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // A blank servings count prints as "0,". The comma separates it from "Serv. size:".
            string estValue = "0,";
            if (!String.IsNullOrWhiteSpace(label.Servings))
            {
                estValue = label.Servings.Trim() + ",";
            }
            // One space width, taken from the font of the fragment just drawn, separates fields.
            // If the gap alone reaches xLimit, the next field moves to a new line before anything
            // is placed. Every field below follows this pattern.
            xPos = xPos + fontLatinC22.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj += 24;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = xLeft;
            }
            // The servings value is C22 at yAdj, on the same baseline as "Servings:".
            xPos = BldStrWhatFits(builder, fontLatinC22, xPos, xLimit, yAdj, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                yAdj += 24;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = BldStrWhatFits(builder, fontLatinC22, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            estValue = "Serv. size:";
            xPos = xPos + fontLatinC22.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj += 24;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = xLeft;
            }
            // The D22 label and its continuations sit at yAdj - 1.
            xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                yAdj += 24;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // Serving size as typed, or 0 when blank, always followed by a comma.
            if (!string.IsNullOrWhiteSpace(label.ServingSize))
            {
                estValue = label.ServingSize.Trim() + ",";
            }
            else
            {
                estValue = "0,";
            }
            xPos = xPos + fontLatinD22.spaceDots;
            if (xPos >= xLimit)
            {
                // Picks the step. If this value plus "Amount per serving:", "Calories" and the
                // calorie value, with their spaces, fit in txtWidth, the new line will also hold
                // the large calorie text, so it steps yDelta (27); otherwise it steps 24. For
                // example, if txtWidth is 376 and the pieces sum to 350, the step is 27.
                if ((SumOfDots(fontLatinD22, estValue) + fontLatinD22.spaceDots + sumAmtPerSServ + fontLatinC22.spaceDots + sumServings
                    + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj += yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
            }
            xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                // Same test, with the unplaced remainder of the serving size in place of the whole
                // value.
                if ((SumOfDots(fontLatinD22, rest) + fontLatinD22.spaceDots + sumAmtPerSServ + fontLatinC22.spaceDots + sumServings
                    + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj += yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
                xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            estValue = "Amount per serving:";
            xPos = xPos + fontLatinD22.spaceDots;
            if (xPos >= xLimit)
            {
                // Only the pieces from "Amount per serving:" onward are weighed, since the serving
                // size is already placed.
                if ((sumAmtPerSServ + fontLatinC22.spaceDots + sumServings + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj += yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
            }

            xPos = BldStrWhatFits(builder, fontLatinC22, xPos, xLimit, yAdj, estValue, out rest); //Amount per serving:
            // Stays false unless the break case tested below occurs. It is read only in the
            // landscape fit check at the end.
            bool addToVarY = false;
            while (!string.IsNullOrEmpty(rest))
            {
                // Set when "Amount per serving:" broke exactly before "serving:", although "servi"
                // plus a space would still have fit after the placed part and "serving: " with the
                // rest of the header fits one line. On a landscape pass with yIncSmAdj 0, this
                // flag makes the method return false.
                if (rest == "serving:" && (xPos + fontLatinC22.spaceDots + SumOfDots(fontLatinC22, "servi")) <= xLimit &&
                    (SumOfDots(fontLatinC22, "serving: ") + sumServings + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    addToVarY = true;
                }
                // Each wrap inside this text weighs the unplaced rest plus "Calories" and the
                // calorie value to choose between 27 and 24.
                if ((SumOfDots(fontLatinC22, rest) + fontLatinC22.spaceDots + sumServings + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj = yAdj + yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
                xPos = BldStrWhatFits(builder, fontLatinC22, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }
            estValue = "Calories";
            xPos = xPos + fontLatinC22.spaceDots;
            if (xPos >= xLimit)
            {
                // Only the calorie value still follows "Calories", so only it is added to the
                // width under test.
                if ((SumOfDots(fontLatinD22, estValue) + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj += yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
            }
            xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, estValue, out rest); //Calories
            while (!string.IsNullOrEmpty(rest))
            {
                if ((SumOfDots(fontLatinD22, rest) + fontLatinD22.spaceDots + sumSubTotalFatAmt) <= txtWidth)
                {
                    yAdj = yAdj + yDelta;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yAdj += 24;
                    totalAdjCnt++;
                    if (yAdj1 > 0)
                    {
                        yAdj1--;
                        yAdj++;
                        if (yAdj2 > 0)
                        {
                            yAdj2--;
                            yAdj++;
                            if (yAdj3 > 0)
                            {
                                yAdj3--;
                                yAdj++;
                                if (yAdj4 > 0)
                                {
                                    yAdj4--;
                                    yAdj++;
                                }
                            }
                        }
                    }
                }
                xPos = xLeft;
                xPos = BldStrWhatFits(builder, fontLatinD22, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // A line broken before or inside the calorie value always steps yDelta, since that
            // line carries the tall font.
            estValue = calValue;
            xPos = xPos + fontLatinD22.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj += yDelta;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = xLeft;
            }
            // The tall calorie font is raised 8 dots (yAdj - 7 - 1) so it sits on the same line as
            // the 22-size header text.
            xPos = BldStrWhatFits(builder, fontTotalFat, xPos, xLimit, yAdj - 7 - 1, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                yAdj += yDelta;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = xLeft;
                xPos = BldStrWhatFits(builder, fontTotalFat, xPos, xLimit, yAdj - 7 - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // Body section. isFirstTime makes the first body wrap step 24 and later ones step
            // yInc. addPx (2) lowers body text that still shares the calorie line and drops to 0
            // after a wrap. secCnt counts body wraps, and a landscape pass divides its spare rows
            // by it.
            estValue = "Total Fat";
            xPos = xPos + fontTotalFat.spaceDots;
            bool isFirstTime = true;
            int addPx = 2;
            int secCnt = 0;
            if (xPos >= xLimit)
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                // isFirstTime was set true just above, so this branch always steps 24.
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            // Total Fat is D20 at yAdj - 1 + addPx: one dot above C20 text, plus 2 while it is
            // still on the calorie line.
            xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1 + addPx, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // Each blank amount or percent prints as 0. For example, TotalFat 5, TotalFatDV 6,
            // SatFat 1 and a blank SatFatDV give "5g (6% DV), Sat. Fat 1g (0% DV),".
            string fat2 = "0";
            string fat3 = "0";
            string fat4 = "0";
            string fat5 = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalFat))
            {
                fat2 = label.TotalFat.Trim();
            }
            if (!String.IsNullOrWhiteSpace(label.TotalFatDV))
            {
                fat3 = label.TotalFatDV.Trim();
            }
            if (!String.IsNullOrWhiteSpace(label.SatFat))
            {
                fat4 = label.SatFat.Trim();
            }
            if (!String.IsNullOrWhiteSpace(label.SatFatDV))
            {
                fat5 = label.SatFatDV.Trim();
            }
            estValue = fat2 + "g" + " (" + fat3 + "% DV), " + "Sat. Fat" + " " + fat4 + "g" + " (" + fat5 + "% DV),";
            xPos = xPos + fontLatinD20.spaceDots;
            if (xPos >= xLimit)
            {            
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            // The whole fat string is passed at once. BldStrWhatFits breaks it where it stops
            // fitting, and the loop carries on from xLeft with 24 or yInc steps.
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj + addPx, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }


            // "Trans" is written by its own command rather than through BldStrWhatFits, so it is
            // never split. The wrap test adds its width transW to the start x, and the command
            // uses its own fixed parameters.
            estValue = "Trans";
            int transW = SumOfDots(fontLatinC20, estValue);
            xPos = xPos + fontLatinC20.spaceDots - 1; //-1, L-R hole
            if (xPos + transW >= xLimit)
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            
            builder.AppendLine(String.Format("ATC,{0},{1},20,20,0,0T,0,0,{2}", xPos, yAdj + addPx, estValue));
            // Manual advance, since no fitting call returned an end x for "Trans".
            xPos = xPos + transW;

            string fat6 = "0";
            if (!String.IsNullOrWhiteSpace(label.TransFat))
            {
                fat6 = label.TransFat.Trim();
            }
            // Continues "Trans" as "Fat Ng,", using 0 when blank. The space between the two comes
            // from the spaceDots added next.
            estValue = "Fat " + fat6 + "g,";
            xPos = xPos + fontLatinC20.spaceDots;
            if (xPos >= xLimit)
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj + addPx, estValue, out rest); //Trans Fat
            while (!string.IsNullOrEmpty(rest))
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // Once any body wrap has happened, isFirstTime is false, so every later wrap steps
            // yInc.
            estValue = "Cholest.";

            xPos = xPos + fontLatinC20.spaceDots;
            if (xPos >= xLimit)
            {
                addPx = 0; //Use 24 padding instead of yInc for label lf/right merge error
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            // "Cholest." is the last fragment placed with addPx. From its value onward, text sits
            // at yAdj (C20) or yAdj - 1 (D20) with no extra offset.
            xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1 + addPx, estValue, out rest); //Cholesterol
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }
            string chol2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Cholesterol))
            {
                chol2 = label.Cholesterol.Trim();
            }
            string chol3 = "0";
            if (!String.IsNullOrWhiteSpace(label.CholesDV))
            {
                chol3 = label.CholesDV.Trim();
            }
            // For example, Cholesterol 20 with a blank CholesDV gives "20mg (0% DV),".
            estValue = chol2 + "mg" + " (" + chol3 + "% DV),";
            xPos = xPos + fontLatinD20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            estValue = "Sodium";
            xPos = xPos + fontLatinC20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }
            string sod2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Sodium))
            {
                sod2 = label.Sodium.Trim();
            }
            string sod3 = "0";
            if (!String.IsNullOrWhiteSpace(label.SodiumDV))
            {
                sod3 = label.SodiumDV.Trim();
            }
            // Same pattern as cholesterol: Sodium 140 and SodiumDV 6 give "140mg (6% DV),".
            estValue = sod2 + "mg" + " (" + sod3 + "% DV),";
            xPos = xPos + fontLatinD20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            estValue = "Total Carb.";
            xPos = xPos + fontLatinC20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, estValue, out rest); //Total Carb.
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }
            string carb2 = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalCarb))
            {
                carb2 = label.TotalCarb.Trim();
            }
            string carb3 = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalCarbDV))
            {
                carb3 = label.TotalCarbDV.Trim();
            }
            string carb4 = "0";
            if (!String.IsNullOrWhiteSpace(label.Fiber))
            {
                carb4 = label.Fiber.Trim();
            }
            string carb5 = "0";
            if (!String.IsNullOrWhiteSpace(label.FiberDV))
            {
                carb5 = label.FiberDV.Trim();
            }
            string sug2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Sugars))
            {
                sug2 = label.Sugars.Trim();
            }
            string sug3 = "0";
            if (!String.IsNullOrWhiteSpace(label.AddSugars))
            {
                sug3 = label.AddSugars.Trim();
            }
            string sug4 = "0";
            if (!String.IsNullOrWhiteSpace(label.AddSugarsDV))
            {
                sug4 = label.AddSugarsDV.Trim();
            }
            // For example, TotalCarb 30, TotalCarbDV 11, Fiber 2, FiberDV 7, Sugars 12, AddSugars
            // 10 and AddSugarsDV 20 give "30g (11% DV), Fiber 2g (7% DV), Total Sugars 12g (Incl.
            // 10g Added Sugars, 20% DV),". Every blank field prints as 0.
            estValue = carb2 + "g" + " (" + carb3 + "% DV), " + "Fiber" + " " + carb4 + "g" + " (" + carb5 + "% DV), " + "Total Sugars"
            + " " + sug2 + "g" + " (Incl. " + sug3 + "g" + " Added Sugars" + ", " + sug4 + "% DV),";
            xPos = xPos + fontLatinD20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            estValue = "Protein";
            xPos = xPos + fontLatinC20.spaceDots;
            if (xPos >= xLimit)
            {
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj = isFirstTime ? yAdj + 24 : yAdj + yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                isFirstTime = false;
                xPos = BldStrWhatFits(builder, fontLatinD20, xPos, xLimit, yAdj - 1, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // Amounts default to "0", but the four vitamin and mineral percent fields default to
            // empty. An empty percent field drops its whole "(..% DV)" part below.
            string pro2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Protein))
            {
                pro2 = label.Protein.Trim();
            }
            string vitaD = "0";
            if (!String.IsNullOrWhiteSpace(label.VitD))
            {
                vitaD = label.VitD.Trim();
            }
            string vitaD_DV = "";
            if (!String.IsNullOrWhiteSpace(label.VitDDV))
            {
                vitaD_DV = label.VitDDV.Trim();
            }
            string cal2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Calcium))
            {
                cal2 = label.Calcium.Trim();
            }
            string cal_DV = "";
            if (!String.IsNullOrWhiteSpace(label.CalciumDV))
            {
                cal_DV = label.CalciumDV.Trim();
            }
            string ir2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Iron))
            {
                ir2 = label.Iron.Trim();
            }
            string ir_DV = "";
            if (!String.IsNullOrWhiteSpace(label.IronDV))
            {
                ir_DV = label.IronDV.Trim();
            }
            string po2 = "0";
            if (!String.IsNullOrWhiteSpace(label.Potassium))
            {
                po2 = label.Potassium.Trim();
            }
            string po_DV = "";
            if (!String.IsNullOrWhiteSpace(label.PotassiumDV))
            {
                po_DV = label.PotassiumDV.Trim();
            }
            // For example, Protein 3 and VitD 2 with no VitDDV give "3g, Vit. D 2mcg, ". With
            // VitDDV 10, the same fields give "3g, Vit. D 2mcg (10% DV), ". The string ends with a
            // period after potassium instead of a comma.
            if (vitaD_DV.Length > 0)
            {
                estValue = pro2 + "g" + ", Vit. D " + vitaD + "mcg" + " (" + vitaD_DV + "% DV), ";
            }
            else
            {
                estValue = pro2 + "g" + ", Vit. D " + vitaD + "mcg" + ", ";
            }
            if (cal_DV.Length > 0)
            {
                estValue += "Calcium " + cal2 + "mg" + " (" + cal_DV + "% DV), ";
            }
            else
            {
                estValue += "Calcium " + cal2 + "mg" + ", ";
            }
            if (ir_DV.Length > 0)
            {
                estValue += "Iron " + ir2 + "mg" + " (" + ir_DV + "% DV), ";
            }
            else
            {
                estValue += "Iron " + ir2 + "mg" + ", ";
            }
            if (po_DV.Length > 0)
            {
                estValue += "Potas. " + po2 + "mg" + " (" + po_DV + "% DV).";
            }
            else
            {
                estValue += "Potas. " + po2 + "mg" + ".";
            }
            xPos = xPos + fontLatinD20.spaceDots;
            // The last segment always wraps by yInc and never clears isFirstTime. So if no earlier
            // body wrap happened, this wrap still steps yInc rather than 24.
            if (xPos >= xLimit)
            {
                yAdj += yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = xLeft;
                secCnt++;
            }
            xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, estValue, out rest);
            while (!string.IsNullOrEmpty(rest))
            {
                xPos = xLeft;
                secCnt++;
                yAdj += yInc;
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                xPos = BldStrWhatFits(builder, fontLatinC20, xPos, xLimit, yAdj, rest, out rest);
                if (xPos == -1)
                {
                    return false;
                }
            }

            // A landscape panel must end within a fixed height. On a first pass (yIncSmAdj 0),
            // ending past ySVar or hitting the addToVarY break reports failure. Otherwise, the
            // spare rows are shared out across the body wraps.
            if (label.IsLandscape)
            {
                //Check for fit
                if (yIncSmAdj == 0 && (yAdj > ySVar || addToVarY))
                {
                    return false;
                }
                else
                {
                    // lastRow is the number of whole yInc steps left between the last line and
                    // ySVar. The new yIncSmAdj spreads them over secCnt wraps using integer
                    // division. With yInc 22, ySVar 362, yAdj 300 and secCnt 4: lastRow is 2 and
                    // yIncSmAdj is 11, so a call passing 11 gets yInc 33 and ySVar 351. If yAdj
                    // ends past ySVar on a pass with nonzero yIncSmAdj, both values go negative.
                    int lastRow = (ySVar - yAdj) / yInc;
                    // A label with no body wraps counts as one, which keeps the division from
                    // dividing by zero.
                    secCnt = secCnt == 0 ? 1 : secCnt;
                    //Border around label
                    yIncSmAdj = lastRow * yInc / secCnt;
                    // The landscape border runs from the top margin to a fixed bottom at 394,
                    // wherever the text ended; the trailing 3,3 are passed unchanged.
                    builder.AppendLine(String.Format("R{0},{1},{2},{3},3,3", xLfBorder, yTopPrintableMarg, xRight, 394));
                }
            }
            else
            {
                // Portrait counts one more line start and spends its budget dots before sizing the
                // border, so the space under the last line takes them too.
                totalAdjCnt++;
                if (yAdj1 > 0)
                {
                    yAdj1--;
                    yAdj++;
                    if (yAdj2 > 0)
                    {
                        yAdj2--;
                        yAdj++;
                        if (yAdj3 > 0)
                        {
                            yAdj3--;
                            yAdj++;
                            if (yAdj4 > 0)
                            {
                                yAdj4--;
                                yAdj++;
                            }
                        }
                    }
                }
                //Border around label for portrait - start
                dimOut = yAdj + 33; //L-R hole -34
                // The border ends 33 dots below the last line's y. For yAdj 250 it ends at 283,
                // and dimOut then reports 287.
                builder.AppendLine(String.Format("R{0},{1},{2},{3},3,3", xLfBorder, yTopPrintableMarg, xRight, dimOut));

                dimOut = dimOut + 4;
                //Border around label for portrait - end
            }

            return true;
        }

        #endregion five

    }

}
