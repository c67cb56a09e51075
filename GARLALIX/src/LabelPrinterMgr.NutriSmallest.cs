/*
 * Lays out a nutrition panel for a ComboLabel as printer command lines appended to a
 * StringBuilder, running every heading and value together as flowing text that wraps inside a
 * bordered box. Text is placed through BldStrWhatFits, which writes what fits on the current line,
 * returns the x it reached (or -1, which aborts the layout) and hands back the remainder for the
 * next line. Two cursors carry the position from piece to piece: xEnd for the column and yBorder
 * for the line. Every line break moves yBorder down 20 dots plus optional one-dot extras taken
 * from four caller budgets. The method ends by drawing the surrounding rectangle and reporting a
 * size through dimOut.
 */
using System;
using System.Text;
using TTConsts;
using System.Windows.Controls;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Controls.Primitives;
using BRADEVAN;

namespace GARLALIX
{
    partial class LabelPrinterMgr
    {
        /// <summary>
        /// Returns false when any wrapped piece cannot be placed, or in landscape with yIncSmAdj at
        /// zero when the text runs below y 367; commands written before that point stay in the
        /// builder. yAdj1 through yAdj4 are per-call spacing budgets. totalAdjCnt reports how many
        /// points in the layout could take an extra dot. dimOut is the box width in landscape and a
        /// y just below the box in portrait.
        /// </summary>
        private static bool BldNutriLinSmallest(StringBuilder builder, ComboLabel label, int xLfBorder, int lfSideBoxWidth, ref int yIncSmAdj, out int dimOut, out int totalAdjCnt,
                                     int yTopPrintableMarg = 7, int yAdj1 = 0, int yAdj2 = 0, int yAdj3 = 0, int yAdj4 = 0)
        {
            // Default for landscape, where the box height is fixed; the portrait branch at the end
            // replaces this with a y value.
            dimOut = lfSideBoxWidth;
            // Inclusive right edge: for example xLfBorder 10 and width 300 give 309, the last
            // column that belongs to the box.
            int xRtBorder = xLfBorder + lfSideBoxWidth - 1;
            // Text starts 12 dots inside the left border (2 plus 10); with the example above that
            // is column 22.
            int xLfText = xLfBorder + 2 + 10;
            // Mirror of the left inset, 297 in the example; every wrap check in this method
            // compares against this value.
            int xRtText = xRtBorder - 2 - 10;
            string printString;
            // Two fonts alternate through the panel: font18 for Servings:, Amount per serving: and
            // most values, font19 for the other headings and for the serving size and calorie
            // values. Every font19 call is placed at yBorder - 1, one dot above font18 text on the
            // same line.
            PrintFont font18 = CONST.FONT_ATA18;
            PrintFont font19 = CONST.FONT_ATB19;

            // Lowest y the last text line may reach in landscape before the layout is rejected; it
            // is checked only when yIncSmAdj is zero.
            const int MAX_Y_MIN = 367;
            // The title line sits 6 dots below the printable top margin; with the default margin
            // of 7 it starts at 13.
            int yBorder = yTopPrintableMarg + 6;
            // Counts every point where a spare dot could be added: the two around the title, one
            // for each line break, and one more before a portrait box is closed.
            totalAdjCnt = 0;
            ++totalAdjCnt;
            // Each adjustment point takes at most one dot from each budget, but a budget is
            // touched only while every earlier one is still positive. For example yAdj1 3 and
            // yAdj2 1 give +2 at the first point, +1 at the next two and +0 after that, so yAdj2
            // never spends more than yAdj1 allows. The budgets are value parameters, so what they
            // consume carries across all points of this one call only.
            if (yAdj1 > 0)
            {
                --yAdj1;
                ++yBorder;
                if (yAdj2 > 0)
                {
                    --yAdj2;
                    ++yBorder;
                    if (yAdj3 > 0)
                    {
                        --yAdj3;
                        ++yBorder;
                        if (yAdj4 > 0)
                        {
                            --yAdj4;
                            ++yBorder;
                        }
                    }
                }
            }
            // The title is the only text written with the ATB command at size 25, and it is not
            // wrapped.
            builder.AppendLine($"ATB,{xLfText},{yBorder},25,25,0,0,0,0,Nutrition Facts");

            // This second adjustment point comes after the title is written, so its dots widen the
            // gap below the title rather than the margin above it.
            ++totalAdjCnt;
            if (yAdj1 > 0)
            {
                --yAdj1;
                ++yBorder;
                if (yAdj2 > 0)
                {
                    --yAdj2;
                    ++yBorder;
                    if (yAdj3 > 0)
                    {
                        --yAdj3;
                        ++yBorder;
                        if (yAdj4 > 0)
                        {
                            --yAdj4;
                            ++yBorder;
                        }
                    }
                }
            }
            // The Servings line starts 27 dots below the title's y, more than the 20-dot step used
            // between wrapped text lines.
            yBorder = yBorder + 27;

            // Counts the one-dot extras given to the first three line breaks. It never exceeds 3,
            // and breaks from the Protein heading on add none.
            int zeroFourth = 0;
            int xEnd = xLfText;
            // Starts the running text at the left inset. From here on, xEnd always holds where the
            // last written piece ended, so the next piece can follow on the same line.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, "Servings:", out printString);
            // Wrap loop: as long as BldStrWhatFits hands back leftover text, move to a new line
            // and write the remainder from the left inset.
            while (!string.IsNullOrEmpty(printString))
            {
                // A wrapped line steps down 20 dots before the budgets and the zeroFourth extra
                // are added, so one break costs between 20 and 25 dots.
                yBorder = yBorder + 20;
                // Each wrapped line is a new adjustment point, so the reported count grows with
                // how much text had to wrap.
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                // Only the first three breaks in the panel get this extra dot; with empty budgets,
                // breaks one to three move 21 dots and later ones 20.
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                // A -1 from BldStrWhatFits aborts the whole layout with false, and dimOut still
                // holds the width assigned at entry.
                if (xEnd == -1)
                    return false;
            }
            // A null or blank Servings prints the zero-with-comma constant. A present value is
            // trimmed and followed by sCOMMA, so " 2 " becomes 2 plus that separator.
            string printLast = PrinterSettingConst.sZero_WComma;
            if (!string.IsNullOrWhiteSpace(label.Servings))
                printLast = label.Servings.Trim() + PrinterSettingConst.sCOMMA;
            // One space in the font of the piece just written separates consecutive pieces. A new
            // line is started only if that space alone already reaches xRtText; otherwise the
            // piece begins here and BldStrWhatFits splits it if needed. For example, in the 297
            // box above, an xEnd of 294 after the space still starts the value on this line.
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                // A break forced by the space check counts as an adjustment point, just like a
                // wrapped line.
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                // After a forced break, the next piece starts back at the left inset.
                xEnd = xLfText;
            }
            // Writes the servings value right after Servings:, on the same line unless the check
            // above moved it down.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                // Here xEnd is reset before the spacing step rather than after it. This makes no
                // difference because the spacing step only moves yBorder.
                xEnd = xLfText;
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Serving size heading in font19. The space before it is still font18's width, because
            // the space width always matches the font of the piece just written.
            printLast = "Serv. size:";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // font19 text is placed one dot higher than font18 text, and its continuation lines
            // keep the same offset.
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Same blank-to-zero rule as servings: a null or blank size prints the zero-with-comma
            // constant, and a present one is trimmed and given sCOMMA.
            if (!string.IsNullOrWhiteSpace(label.ServingSize))
                printLast = label.ServingSize.Trim() + PrinterSettingConst.sCOMMA;
            else
                printLast = PrinterSettingConst.sZero_WComma;
            // The previous piece was the font19 heading, so the separating space is measured in
            // font19.
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // The serving size value is written in font19, unlike the servings value above, which
            // used font18.
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Like Servings:, this heading is set in font18 rather than font19.
            printLast = "Amount per serving:";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // Written at yBorder rather than yBorder - 1, because it is in font18.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Calories heading. From here on, each nutrient has a font19 heading followed by its
            // value or a composed phrase, every piece separated by one space and wrapped as
            // needed.
            printLast = "Calories";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // The Calories value follows the same blank-to-zero-with-comma rule and, like the
            // serving size, is printed in font19.
            if (!string.IsNullOrWhiteSpace(label.Calories))
                printLast = label.Calories.Trim() + PrinterSettingConst.sCOMMA;
            else
                printLast = PrinterSettingConst.sZero_WComma;
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // Font19 value at yBorder - 1, so its continuation lines, if any, also sit one dot
            // high.
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Total Fat heading. The saturated fat figures are folded into the value phrase below
            // instead of getting their own heading.
            printLast = "Total Fat";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Each of the four fat fields falls back to the zero constant when null, empty or
            // whitespace, so every slot in the phrase below is filled.
            string first = PrinterSettingConst.sZero;
            string second = PrinterSettingConst.sZero;
            string third = PrinterSettingConst.sZero;
            string fourth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.TotalFat))
                first = label.TotalFat.Trim();
            if (!String.IsNullOrWhiteSpace(label.TotalFatDV))
                second = label.TotalFatDV.Trim();
            if (!String.IsNullOrWhiteSpace(label.SatFat))
                third = label.SatFat.Trim();
            if (!String.IsNullOrWhiteSpace(label.SatFatDV))
                fourth = label.SatFatDV.Trim();
            // For example TotalFat 8, TotalFatDV 10, SatFat 1 and SatFatDV 5 give "8g (10% DV),
            // Sat. Fat 1g (5% DV),", which BldStrWhatFits may split across lines.
            printLast = $"{first}g ({second}% DV), Sat. Fat {third}g ({fourth}% DV),";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // The composed fat phrase is a single piece, so its wrapping is handled entirely by
            // BldStrWhatFits and the loop below.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Trans is written with its own command rather than through BldStrWhatFits, so it is
            // never split; the width check below moves it to a new line as a whole.
            printLast = "Trans";
            // The full dot width of the word, needed because nothing else measures it before it is
            // placed.
            int transWidth = SumOfDots(font18, printLast);
            // The gap before Trans is one dot narrower than a normal space.
            xEnd += font18.spaceDots - 1;
            // Unlike the other checks, this one tests where the word would end, so Trans wraps
            // whenever it would reach xRtText. For example, xEnd 270 plus a width of 30 against
            // 297 forces a break.
            if (xEnd + transWidth >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // Emits the word at the cursor with a fixed command format and font18 size values.
            // Building the string does not move xEnd; the next line does that.
            builder.AppendLine($"ATA,{xEnd},{yBorder},18,18,0,0T,0,0,{printLast}");
            // Without this advance, the Fat text that follows would be written on top of Trans.
            xEnd += transWidth; //makes it like using BldStrWhatFits

            first = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.TransFat))
                first = label.TransFat.Trim();
            // The space added next makes this read Trans Fat, followed by the trans fat amount
            // (the zero constant when blank) and a comma.
            printLast = $"Fat {first}g,";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // The trans fat amount goes in font18 on the same line as Trans, unless the space
            // check breaks it.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Cholesterol heading in font19. The space before it is font18's, because the trans
            // fat amount was the last piece written.
            printLast = "Cholest.";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            first = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Cholesterol))
                first = label.Cholesterol.Trim();
            second = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.CholesDV))
                second = label.CholesDV.Trim();
            // Amount and daily value each default to the zero constant when blank. For example,
            // Cholesterol 15 and CholesDV 5 give "15mg (5% DV),".
            printLast = $"{first}mg ({second}% DV),";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // The cholesterol value goes back to font18 at yBorder, one dot below the heading it
            // follows.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Sodium follows the cholesterol pattern: a font19 heading at yBorder - 1, then a
            // font18 value.
            printLast = "Sodium";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            first = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Sodium))
                first = label.Sodium.Trim();
            second = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.SodiumDV))
                second = label.SodiumDV.Trim();
            // Sodium uses the same mg and % DV format as cholesterol. For example, Sodium 140 and
            // SodiumDV 6 give "140mg (6% DV),".
            printLast = $"{first}mg ({second}% DV),";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Total Carb. heading; the fiber and sugar figures are folded into the single value
            // phrase that follows.
            printLast = "Total Carb.";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Seven carbohydrate fields each default to the zero constant when blank. Of the sugar
            // figures, only the added-sugar one has a daily value printed.
            first = PrinterSettingConst.sZero;
            second = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.TotalCarb))
                first = label.TotalCarb.Trim();
            if (!String.IsNullOrWhiteSpace(label.TotalCarbDV))
                second = label.TotalCarbDV.Trim();
            string fifth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Fiber))
                fifth = label.Fiber.Trim();
            string sixth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.FiberDV))
                sixth = label.FiberDV.Trim();
            string seventh = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Sugars))
                seventh = label.Sugars.Trim();
            string eighth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.AddSugars))
                eighth = label.AddSugars.Trim();
            string ninth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.AddSugarsDV))
                ninth = label.AddSugarsDV.Trim();
            // For example TotalCarb 30, TotalCarbDV 11, Fiber 4, FiberDV 14, Sugars 12, AddSugars
            // 5 and AddSugarsDV 10 give "30g (11% DV), Fiber 4g (14% DV), Total Sugars 12g (Incl.
            // 5g Added Sugars, 10% DV),".
            printLast = $"{first}g ({second}% DV), Fiber {fifth}g ({sixth}% DV), Total Sugars {seventh}g (Incl. {eighth}g Added Sugars, {ninth}% DV),";
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;
            }
            // Like the fat phrase, this whole string is one piece, wrapped only by BldStrWhatFits.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                if (zeroFourth < 3)
                {
                    ++zeroFourth;
                    ++yBorder;
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Protein heading. From here to the end, no line break adds the zeroFourth dot; only
            // the spacing budgets apply.
            printLast = "Protein";
            xEnd += font18.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                xEnd = xLfText;
            }
            xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                // Breaks here still count toward totalAdjCnt and still draw on the budgets.
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font19, xEnd, xRtText, yBorder - 1, printString, out printString);
                if (xEnd == -1)
                {
                    return false;
                }
            }

            // Protein, vitamin D, calcium, iron and potassium amounts default to the zero constant
            // when blank, so each nutrient is always printed.
            first = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Protein))
                first = label.Protein.Trim();

            second = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.VitD))
                second = label.VitD.Trim();
            // Each DV string starts empty and is filled only when the field is non-blank and not
            // equal to the zero constant. When it stays empty, that nutrient's parenthesised DV is
            // left out.
            string eleventh = String.Empty;
            if (!String.IsNullOrWhiteSpace(label.VitDDV) && label.VitDDV != PrinterSettingConst.sZero)
                eleventh = label.VitDDV.Trim();
            string tenth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Calcium))
                tenth = label.Calcium.Trim();
            string thirteenth = String.Empty;
            if (!String.IsNullOrWhiteSpace(label.CalciumDV) && label.CalciumDV != PrinterSettingConst.sZero)
                thirteenth = label.CalciumDV.Trim();
            string twelfth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Iron))
                twelfth = label.Iron.Trim();
            string fifteenth = String.Empty;
            if (!String.IsNullOrWhiteSpace(label.IronDV) && label.IronDV != PrinterSettingConst.sZero)
                fifteenth = label.IronDV.Trim();
            string fourteenth = PrinterSettingConst.sZero;
            if (!String.IsNullOrWhiteSpace(label.Potassium))
                fourteenth = label.Potassium.Trim();
            string sixteenth = String.Empty;
            if (!String.IsNullOrWhiteSpace(label.PotassiumDV) && label.PotassiumDV != PrinterSettingConst.sZero)
                sixteenth = label.PotassiumDV.Trim();
            // Builds the closing phrase nutrient by nutrient. With Protein 3, VitD 2 and VitDDV 10
            // it starts "3g, Vit. D 2mcg (10% DV), "; with no DV it starts "3g, Vit. D 2mcg, ".
            if (eleventh.Length > 0)
                printLast = $"{first}g, Vit. D {second}mcg ({eleventh}% DV), ";
            else
                printLast = $"{first}g, Vit. D {second}mcg, ";
            if (thirteenth.Length > 0)
                printLast = printLast + $"Calcium {tenth}mg ({thirteenth}% DV), ";
            else
                printLast = printLast + $"Calcium {tenth}mg, ";
            if (fifteenth.Length > 0)
                printLast = printLast + $"Iron {twelfth}mg ({fifteenth}% DV), ";
            else
                printLast = printLast + $"Iron {twelfth}mg, ";
            // Potassium closes the panel text, so both of its forms end with a period instead of
            // the comma and space used after the other nutrients.
            if (sixteenth.Length > 0)
                printLast = printLast + $"Potas. {fourteenth}mg ({sixteenth}% DV).";
            else
                printLast = printLast + $"Potas. {fourteenth}mg.";
            // The space is measured in font19, because the Protein heading was the last piece
            // written.
            xEnd += font19.spaceDots;
            if (xEnd >= xRtText)
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                xEnd = xLfText;
            }
            // The vitamin and mineral phrase is the last text piece; after its loop, yBorder is
            // the y of the final text line.
            xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printLast, out printString);
            while (!string.IsNullOrEmpty(printString))
            {
                yBorder = yBorder + 20;
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                xEnd = xLfText;

                xEnd = BldStrWhatFits(builder, font18, xEnd, xRtText, yBorder, printString, out printString);
                if (xEnd == -1)
                    return false;
            }

            // Landscape boxes have a fixed bottom, so the only question there is whether the text
            // fits; portrait boxes grow to fit the text.
            if (label.IsLandscape)
            {
                // With yIncSmAdj at zero, a last line below 367 rejects the layout before any
                // rectangle is drawn. With a nonzero yIncSmAdj, any depth is accepted.
                if (yIncSmAdj == 0 && yBorder > MAX_Y_MIN)
                {
                    return false;
                }
                // The rectangle runs from the top margin down to a fixed y of 394 across the full
                // box width, and dimOut keeps the width set at entry.
                builder.AppendLine($"R{xLfBorder},{yTopPrintableMarg},{xRtBorder},394,3,3");
            }
            else
            {
                // One last adjustment point, in portrait only, so spare budget can also widen the
                // space under the last text line.
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    ++yBorder;
                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        ++yBorder;
                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            ++yBorder;
                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                ++yBorder;
                            }
                        }
                    }
                }
                // The box bottom is 30 dots below the last line's y; for example, a last line at
                // 300 puts the bottom edge at 330.
                dimOut = yBorder + 30;
                builder.AppendLine($"R{xLfBorder},{yTopPrintableMarg},{xRtBorder},{dimOut},3,3");
                // dimOut is reported 4 dots past the bottom edge, which is 334 in that example.
                dimOut = dimOut + 4;
            }
            // true means every piece was placed and the rectangle was appended.
            return true;
        }
    }
}
