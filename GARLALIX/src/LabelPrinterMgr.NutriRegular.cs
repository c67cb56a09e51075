using System;
using System.Text;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows.Controls;
using BRADEVAN;
using BRIREREX;
using Newtonsoft.Json;
using NLog;

namespace GARLALIX
{
    partial class LabelPrinterMgr
    {
        /// <summary>
        /// Parameters: builder collects the command lines; xLfBorder and lfSideBoxWidth give the
        /// panel's left edge and starting width in dots; yIncSmAdj adds dots to the small-font row
        /// pitch and is rewritten in landscape; yTopPrintableMarg is the top edge; yAdj1 to yAdj4
        /// are dot budgets spent by the row cascades. Returns true when every wrapped remainder
        /// fit, with dimOut set and totalAdjCnt holding the number of cascade slots, including
        /// footnote wraps in portrait.
        /// </summary>
        static bool BldNutriLinReg(StringBuilder builder, ComboLabel label, int xLfBorder, int lfSideBoxWidth,
            ref int yIncSmAdj, out int dimOut, out int totalAdjCnt,
            int yTopPrintableMarg = 7, int yAdj1 = 0, int yAdj2 = 0, int yAdj3 = 0, int yAdj4 = 0)
        {
            // dimOut starts as the panel width; the landscape branch widens it for the side panel
            // and the portrait branch replaces it with a y value, so its meaning on return depends
            // on label.IsLandscape.
            dimOut = lfSideBoxWidth;

            // Last dot column of the panel, so the width counts both edges: xLfBorder 15 and
            // lfSideBoxWidth 371 give 15 + 371 - 1 = 385.
            int xRightMost = xLfBorder + lfSideBoxWidth - 1;
            // Text runs 12 dots inside each edge; with the numbers above, xLfMarg is 27 and
            // xRtMarg is 385 - 12 = 373.
            int xLfMarg = xLfBorder + 2 + 10;
            int xRtMarg = xRightMost - 2 - 10;

            // Inclusive count of printable columns, 373 - 27 + 1 = 347 in the example; the fit
            // tests that choose between a 37- and a 29-dot row step compare against this, while
            // plain wrapping compares x against xRtMarg.
            int xPrintWidth = xRtMarg - xLfMarg + 1;

            // Two large (27) and two small (22) fonts. ATD placements are made one dot higher (y -
            // 1) than ATC text on the same row; the labels Serv. size:, Calories, Total Fat,
            // Cholest., Sodium, Total Carb. and Protein use the ATD fonts, while values and the
            // remaining words use ATC.
            PrintFont pfAtcLgCond = CONST.FONT_ATC27;
            PrintFont pfAtdLgCond = CONST.FONT_ATD27;
            PrintFont pfAtcSmCond = CONST.FONT_ATC22;
            PrintFont pfAtdSmCond = CONST.FONT_ATD22;

            // Pitch of small-font rows after the first small wrap: 24 dots plus the caller's
            // yIncSmAdj, so 24 on a pass with yIncSmAdj 0 and 30 with yIncSmAdj 6.
            int yLineHt = 24 + yIncSmAdj;
            // Lowest row y allowed in landscape and the base for spreading spare rows there: 382 -
            // 24 + 2 + 10 + 5 = 375 when yLineHt is 24. A larger yIncSmAdj lowers this limit while
            // raising the pitch.
            int yMaxYndCalories = 382 - yLineHt + 2 + 10 + 5;

            PrintFont pfAtrBold = CONST.FONT_ATB40B;
            // The calories figure carries a trailing comma and falls back to "0," when blank;
            // "250" becomes "250,".
            string sCalories = "0,";
            if (!String.IsNullOrWhiteSpace(label.Calories))
            {
                sCalories = label.Calories.Trim() + ",";
            }

            // Only read in the landscape branch, where the box grows by 52 + 24 = 76 dots for the
            // side panel.
            const int lineHtBeforeCalBot = 52;
            // Width in dots of the bold calories text, measured once and added into each fit test
            // that checks whether a new row can also take everything up to the calories figure.
            int sizeX = SumOfDots(pfAtrBold, sCalories);

            // Running row y; with the default top margin of 7 the heading sits at y 8 before any
            // adjustment dots.
            int yNfnTxtAdjY = yTopPrintableMarg + 1;

            // Counts each point where a row cascade runs, whether or not it adds a dot, so it
            // tracks rows rather than dots spent.
            totalAdjCnt = 0;

            //Nutrition facts
            ++totalAdjCnt;
            // Cascade: each counter still above zero gives one dot and is decremented, but a
            // counter is only looked at when the one before it gave a dot. With yAdj1 2, yAdj2 1
            // and the others 0, this cascade adds 2 dots, the next adds 1 and later ones add none.
            // A yAdj2 larger than yAdj1 keeps its excess, because yAdj2 is not reached once yAdj1
            // is 0.
            if (yAdj1 > 0)
            {
                --yAdj1;
                yNfnTxtAdjY++;

                if (yAdj2 > 0)
                {
                    --yAdj2;
                    yNfnTxtAdjY++;

                    if (yAdj3 > 0)
                    {
                        --yAdj3;
                        yNfnTxtAdjY++;

                        if (yAdj4 > 0)
                        {
                            --yAdj4;
                            yNfnTxtAdjY++;
                        }
                    }
                }
            }

            // The heading is written straight to the builder at a fixed size and is neither
            // measured nor wrapped, so it cannot make the method fail.
            builder.AppendLine(string.Format("ATD,{0},{1},35,35,0,0B,0,0,Nutrition Facts",
                                              xLfMarg, yNfnTxtAdjY));

            //Servings
            ++totalAdjCnt;
            // A cascade runs for the servings band as well, so adjustment dots can push the
            // servings text further below the heading.
            if (yAdj1 > 0)
            {
                --yAdj1;
                yNfnTxtAdjY++;

                if (yAdj2 > 0)
                {
                    --yAdj2;
                    yNfnTxtAdjY++;

                    if (yAdj3 > 0)
                    {
                        --yAdj3;
                        yNfnTxtAdjY++;

                        if (yAdj4 > 0)
                        {
                            --yAdj4;
                            yNfnTxtAdjY++;
                        }
                    }
                }
            }

            // Servings text sits 9 dots below the heading's y and starts at xLfMarg + 297 (289 +
            // 8), to the right of the heading. With y 8 that is row 17, and "Servings:" itself is
            // drawn one dot lower, at 18.
            yNfnTxtAdjY += 9;

            string sRemainderString;
            //Handles long text strings. Returns -1 if the string does not fit.
            //Returns an out parameter to indicate what part of the string did not fit.   
            int xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xLfMarg + 289 + 8, xRtMarg, yNfnTxtAdjY + 1,
                "Servings:", out sRemainderString);
            // Any part that did not fit goes on further rows 29 dots apart, each starting at
            // xLfMarg. A -1 from BldStrWhatFits there ends the build with false, and what was
            // already appended stays in the builder.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                yNfnTxtAdjY += 29;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // The servings value defaults to "0," and keeps a trailing comma, which separates it
            // from the serving size that follows on the same run of text.
            string sServings = "0,";
            if (!String.IsNullOrWhiteSpace(label.Servings))
            {
                sServings = label.Servings.Trim() + ",";
            }

            // Each item begins by adding one space width to x. Reaching or passing xRtMarg (the
            // test is >=) moves to a new row at xLfMarg before drawing, so this item does not
            // start at or past the margin.
            xAllowance += pfAtcLgCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY += 29;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;
            }

            // BldStrWhatFits returns the x where the drawn text ended; the next item's space and
            // margin test build on that value.
            xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            // The servings value can wrap too; its pieces step 29 dots like the other large-font
            // text above the calories row.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                yNfnTxtAdjY += 29;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Serving size
            sServings = "Serv. size:";
            // Serv. size: is drawn in the large ATD font; wraps in this part of the panel step 29
            // dots, the large-font pitch.
            xAllowance += pfAtcLgCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY += 29;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1,
                                        sServings, out sRemainderString);
            // Pieces of Serv. size: that spill onto new rows keep the ATD y - 1 offset and start
            // at the left margin.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                yNfnTxtAdjY += 29;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1,
                    sRemainderString, out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            string sServingSize;
            // The serving size defaults to "0," when blank; "1 cup" becomes "1 cup,".
            if (!String.IsNullOrWhiteSpace(label.ServingSize))
            {
                sServingSize = label.ServingSize.Trim() + ",";
            }
            else
            {
                sServingSize = "0,";
            }

            xAllowance += pfAtdLgCond.spaceDots;
            // When the serving size must start a new row, the step depends on whether that row can
            // also take everything up to the calories figure.
            if (xAllowance >= xRtMarg)
            {
                // Fit test: value width, three space widths, the fixed 242 and 122 dot allowances
                // and sizeX must total at most xPrintWidth. If they do, the row steps 37 dots,
                // otherwise 29. With xPrintWidth 347 and sizeX 60, 242 + 122 + 60 already exceeds
                // 347, so the step is 29; only wider panels reach the 37 case here.
                if (SumOfDots(pfAtdLgCond, sServingSize) +
                    pfAtdLgCond.spaceDots +
                    242 +
                    pfAtcLgCond.spaceDots +
                    122 + pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1,
                sServingSize, out sRemainderString);
            // Wrapped parts of the serving size repeat the test with the measured remainder in
            // place of the full value, so the choice between 37 and 29 is made again for each new
            // row.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                if (SumOfDots(pfAtdLgCond, sRemainderString) +
                    pfAtdLgCond.spaceDots +
                    242 +
                    pfAtcLgCond.spaceDots +
                    122 + pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }

                // Every wrapped row starts at the left margin, whichever step was chosen.
                xAllowance = xLfMarg;

                xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1,
                    sRemainderString, out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Amount per
            sServings = "Amount per serving:";
            xAllowance += pfAtdLgCond.spaceDots;
            // For Amount per serving: the serving-size width drops out of the test; the 242 and
            // 122 allowances, two spaces and sizeX remain.
            if (xAllowance >= xRtMarg)
            {
                if (242 +
                    pfAtcLgCond.spaceDots +
                    122 + pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }

                xAllowance = xLfMarg;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            // Set when the wrap leaves exactly "serving:" for the next row although, by the fixed
            // 59- and 225-dot allowances, it had room on the current one. In landscape, a pass
            // with yIncSmAdj 0 then returns false.
            bool bServingOfSpaceGoesOver = false;
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                // The three conditions: the remainder is exactly "serving:", the current x plus a
                // space and 59 dots stays within xRtMarg, and 225 dots plus a space and sizeX fit
                // in xPrintWidth. The flag only records the case, and placement continues
                // normally.
                if ((sRemainderString == "serving:") &&
                    (xAllowance + pfAtcLgCond.spaceDots + 59 <= xRtMarg) &&
                    (225 + pfAtdLgCond.spaceDots + sizeX <= xPrintWidth))
                {
                    bServingOfSpaceGoesOver = true;
                }

                // The remainder's step is chosen as for the serving size: if its width, a space,
                // 122, another space and sizeX fit in xPrintWidth, the row steps 37, otherwise 29.
                if (SumOfDots(pfAtcLgCond, sRemainderString) +
                    pfAtcLgCond.spaceDots +
                    122 + pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }

                xAllowance = xLfMarg;

                xAllowance = BldStrWhatFits(builder, pfAtcLgCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Calories
            sServings = "Calories";
            xAllowance += pfAtcLgCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                // Here the test is the Calories label width plus a space plus sizeX. If the label
                // measured 100 dots, then 100 plus a space plus a sizeX of 60 fits a 347-dot row
                // and this wrap steps 37.
                if (SumOfDots(pfAtdLgCond, sServings) +
                    pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }

                xAllowance = xLfMarg;
            }

            // The Calories label uses the large ATD font at y - 1, while the figure after it is
            // drawn in bold at y - 10.
            xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1,
                sServings, out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                // Wrapped Calories pieces use the remainder width, a space and sizeX to choose
                // between the 37 and 29 steps.
                if (SumOfDots(pfAtdLgCond, sRemainderString) +
                    pfAtdLgCond.spaceDots +
                    sizeX <= xPrintWidth)
                {
                    yNfnTxtAdjY += 37;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    yNfnTxtAdjY += 29;

                    ++totalAdjCnt;
                    if (yAdj1 > 0)
                    {
                        --yAdj1;
                        yNfnTxtAdjY++;

                        if (yAdj2 > 0)
                        {
                            --yAdj2;
                            yNfnTxtAdjY++;

                            if (yAdj3 > 0)
                            {
                                --yAdj3;
                                yNfnTxtAdjY++;

                                if (yAdj4 > 0)
                                {
                                    --yAdj4;
                                    yNfnTxtAdjY++;
                                }
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;

                xAllowance = BldStrWhatFits(builder, pfAtdLgCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // sServings is reused as the current item's text throughout; from here it holds the
            // bold calories value.
            sServings = sCalories;
            xAllowance += pfAtdLgCond.spaceDots;
            // The calories figure is the tallest text in the panel, so both this wrap and the loop
            // below step 37 dots without any fit test.
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY += 37;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;
            }

            // The bold figure is drawn 10 dots above the row y while the row y itself stays put,
            // so small text placed after it on the same row keeps the row's y.
            xAllowance = BldStrWhatFits(builder, pfAtrBold, xAllowance, xRtMarg, yNfnTxtAdjY - 10, sServings,
                out sRemainderString);
            // Wrapped parts of the calories figure each start at xLfMarg, 37 dots lower; a -1 ends
            // the build with false.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                yNfnTxtAdjY += 37;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                xAllowance = xLfMarg;

                xAllowance = BldStrWhatFits(builder, pfAtrBold, xAllowance, xRtMarg, yNfnTxtAdjY - 10,
                    sRemainderString, out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            sServings = "Total Fat";
            xAllowance += pfAtrBold.spaceDots;
            // True until the first small-font wrap. That wrap steps 29 dots down from the calories
            // row, and later small wraps step yLineHt. With yIncSmAdj 0, rows fall at y, y + 29, y
            // + 53 and y + 77 before adjustment dots.
            bool bYIncInitFinished = true;
            // Extra 5 dots added to the y of small text that shares the calories row; any wrap
            // sets it to 0. It is read only for the Total Fat label, the fat values, Trans, the
            // trans fat amount and the Cholest. label.
            int xCal = 5;
            // Counts small-font row changes from here on; the landscape branch divides the spare
            // rows among them.
            int yMoved = 0;
            if (xAllowance >= xRtMarg)
            {
                xCal = 0;
                // bYIncInitFinished is still true at this point, so this wrap steps 29 dots.
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }


                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }
            // Total Fat label in the small ATD font at y - 1 + xCal: a row y of 100 gives 104
            // while on the calories row and 99 after a wrap.
            xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1 + xCal, sServings,
                out sRemainderString);

            //Total Fat 18g (25% DV*), Sat. Fat 9g (45% DV*) line case
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                // A wrapped piece drops xCal, counts a move and switches later wraps to the
                // yLineHt pitch.
                xCal = 0;
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;

                xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Line: Total Fat 18g (25% DV*), Sat. Fat 9g (45% DV*), Trans 0mg, Chol 20mg (7% DV*)... 
            string TotFatG = "0";
            // Fat amounts and DV figures default to "0" when blank, so the composed text always
            // has all four numbers.
            string TotFatDV = "0";
            string SatFatG = "0";
            string SatFatDV = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalFat))
            {
                TotFatG = label.TotalFat.Trim();
            }

            if (!String.IsNullOrWhiteSpace(label.TotalFatDV))
            {
                TotFatDV = label.TotalFatDV.Trim();
            }

            if (!String.IsNullOrWhiteSpace(label.SatFat))
            {
                SatFatG = label.SatFat.Trim();
            }

            if (!String.IsNullOrWhiteSpace(label.SatFatDV))
            {
                SatFatDV = label.SatFatDV.Trim();
            }

            sServings = TotFatG + "g (" + TotFatDV + "% DV*), Sat. Fat " + SatFatG + "g (" + SatFatDV + "% DV),";

            // Example of the text composed above: TotalFat 18, TotalFatDV 25, SatFat 9 and
            // SatFatDV 45 give "18g (25% DV*), Sat. Fat 9g (45% DV),", which BldStrWhatFits may
            // split across rows.
            xAllowance += pfAtdSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                xCal = 0;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            // The fat text uses the small ATC font at y + xCal; its wrapped parts in the loop
            // below are drawn at the plain row y.
            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY + xCal, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xCal = 0;
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                bYIncInitFinished = false;

                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Trans ---------------------------------------
            sServings = "Trans";
            // Trans is measured up front, and the wrap test includes its width, so the word moves
            // whole to a new row instead of being split.
            int xSizForTrns = SumOfDots(pfAtcSmCond, sServings);
            // The gap before Trans is one dot narrower than a normal space.
            xAllowance += pfAtcSmCond.spaceDots - 1;
            if (xAllowance + xSizForTrns >= xRtMarg)
            {
                xCal = 0;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }
                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            // Written directly rather than through BldStrWhatFits, so this word cannot return -1
            // or leave a remainder; x then advances by the measured width.
            builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0T,0,0,{2}",
                xAllowance,
                yNfnTxtAdjY + xCal,
                sServings));

            xAllowance += xSizForTrns;
            string sTransFat = "0";
            if (!String.IsNullOrWhiteSpace(label.TransFat))
            {
                sTransFat = label.TransFat.Trim();
            }

            sServings = "Fat " + sTransFat + "g,";

            // The trans fat amount reads "Fat 0g," when blank, or "Fat 0.5g," for 0.5, and is
            // placed after a normal space.
            xAllowance += pfAtcSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                xCal = 0;

                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY + xCal, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xCal = 0;
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;

                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Cholest.----------------------------------
            sServings = "Cholest.";
            // Cholest. is the last item whose first placement adds xCal to its y; from the
            // cholesterol value on, rows use the plain y.
            xAllowance += pfAtcSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                xCal = 0;

                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1 + xCal, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Cholesterol amount and DV default to "0"; 20 and 7 give "20mg (7% DV),".
            string sChol = "0";
            if (!String.IsNullOrWhiteSpace(label.Cholesterol))
            {
                sChol = label.Cholesterol.Trim();
            }

            string sCholDV = "0";
            if (!String.IsNullOrWhiteSpace(label.CholesDV))
            {
                sCholDV = label.CholesDV.Trim();
            }

            sServings = sChol + "mg (" + sCholDV + "% DV),";
            xAllowance += pfAtdSmCond.spaceDots;
            // From here on, wrap steps keep the same form: 29 dots if no small wrap has happened
            // yet, otherwise yLineHt.
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Sodium-------------------------------
            sServings = "Sodium";
            xAllowance += pfAtcSmCond.spaceDots;
            // The Sodium label goes through the small ATD font one dot above the row y, like the
            // other nutrient labels.
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Sodium amount and DV default to "0"; 480 and 21 give "480mg (21% DV),".
            string sSodiumG = "0";
            if (!String.IsNullOrWhiteSpace(label.Sodium))
            {
                sSodiumG = label.Sodium.Trim();
            }

            string sSodiumDV = "0";
            if (!String.IsNullOrWhiteSpace(label.SodiumDV))
            {
                sSodiumDV = label.SodiumDV.Trim();
            }

            sServings = sSodiumG + "mg (" + sSodiumDV + "% DV),";

            xAllowance += pfAtdSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            //Total Cab-----------------------------------
            sServings = "Total Carb.";
            xAllowance += pfAtcSmCond.spaceDots;
            // Like the other labels, Total Carb. can wrap, and each wrap adds to yMoved and
            // totalAdjCnt.
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Carbohydrate, fiber and sugar figures all default to "0", so a label with none of
            // them set still prints every part of this line, with zeros.
            string sTotalCarb = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalCarb))
            {
                sTotalCarb = label.TotalCarb.Trim();
            }

            string sTotalCarbDV = "0";
            if (!String.IsNullOrWhiteSpace(label.TotalCarbDV))
            {
                sTotalCarbDV = label.TotalCarbDV.Trim();
            }

            string sFiber = "0";
            if (!String.IsNullOrWhiteSpace(label.Fiber))
            {
                sFiber = label.Fiber.Trim();
            }

            string sFiberDV = "0";
            if (!String.IsNullOrWhiteSpace(label.FiberDV))
            {
                sFiberDV = label.FiberDV.Trim();
            }

            string sSugars = "0";
            if (!String.IsNullOrWhiteSpace(label.Sugars))
            {
                sSugars = label.Sugars.Trim();
            }

            string sAddSugars = "0";
            if (!String.IsNullOrWhiteSpace(label.AddSugars))
            {
                sAddSugars = label.AddSugars.Trim();
            }

            string sAddSugarsDV = "0";
            if (!String.IsNullOrWhiteSpace(label.AddSugarsDV))
            {
                sAddSugarsDV = label.AddSugarsDV.Trim();
            }

            // TotalCarb 30, DV 11, Fiber 4, DV 14, Sugars 12, AddSugars 10 and DV 20 give "30g
            // (11% DV), Fiber 4g (14% DV), Total Sugars 12g (Incl. 10g Added Sugars, 20% DV),".
            // This long item can spread over several rows, each adding one to yMoved.
            sServings = sTotalCarb + "g (" + sTotalCarbDV + "% DV), Fiber " + sFiber + "g (" + sFiberDV +
                        "% DV), Total Sugars " +
                        sSugars + "g (Incl. " + sAddSugars + "g Added Sugars, " + sAddSugarsDV + "% DV),";
            xAllowance += pfAtdSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Protein --------------------------
            sServings = "Protein";
            xAllowance += pfAtcSmCond.spaceDots;
            // Protein label; its first wrap still follows the 29 or yLineHt rule used by the
            // labels before it.
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sServings,
                out sRemainderString);
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY = bYIncInitFinished ? yNfnTxtAdjY + 29 : yNfnTxtAdjY + yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                bYIncInitFinished = false;
                xAllowance = BldStrWhatFits(builder, pfAtdSmCond, xAllowance, xRtMarg, yNfnTxtAdjY - 1, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Protein, vitamin D, calcium, iron and potassium amounts default to "0", but their DV
            // fields default to empty, and an empty DV drops the "(n% DV)" part from the text.
            string sProtein = "0";
            if (!String.IsNullOrWhiteSpace(label.Protein))
            {
                sProtein = label.Protein.Trim();
            }

            string sVitD = "0";
            if (!String.IsNullOrWhiteSpace(label.VitD))
            {
                sVitD = label.VitD.Trim();
            }

            string sVitDDV = string.Empty;
            if (!String.IsNullOrWhiteSpace(label.VitDDV))
            {
                sVitDDV = label.VitDDV.Trim();
            }

            string sCalcium = "0";
            if (!String.IsNullOrWhiteSpace(label.Calcium))
            {
                sCalcium = label.Calcium.Trim();
            }

            string sCalDV = string.Empty;
            if (!String.IsNullOrWhiteSpace(label.CalciumDV))
            {
                sCalDV = label.CalciumDV.Trim();
            }

            string sIron = "0";
            if (!String.IsNullOrWhiteSpace(label.Iron))
            {
                sIron = label.Iron.Trim();
            }

            string sIronDV = string.Empty;
            if (!String.IsNullOrWhiteSpace(label.IronDV))
            {
                sIronDV = label.IronDV.Trim();
            }

            string sPotas = "0";
            if (!String.IsNullOrWhiteSpace(label.Potassium))
            {
                sPotas = label.Potassium.Trim();
            }

            string sPotasDV = string.Empty;
            if (!String.IsNullOrWhiteSpace(label.PotassiumDV))
            {
                sPotasDV = label.PotassiumDV.Trim();
            }

            // Protein 5, VitD 2 and a blank VitDDV give "5g, Vit. D 2mcg, "; with VitDDV 10 it
            // becomes "5g, Vit. D 2mcg (10% DV), ".
            if (sVitDDV.Length > 0)
            {
                sServings = sProtein + "g, Vit. D " + sVitD + "mcg (" + sVitDDV + "% DV), ";
            }
            else
            {
                sServings = sProtein + "g, Vit. D " + sVitD + "mcg, ";
            }

            if (sCalDV.Length > 0)
            {
                sServings += "Calcium " + sCalcium + "mg (" + sCalDV + "% DV), ";
            }
            else
            {
                sServings += "Calcium " + sCalcium + "mg, ";
            }

            if (sIronDV.Length > 0)
            {
                sServings += "Iron " + sIron + "mg (" + sIronDV + "% DV), ";
            }
            else
            {
                sServings += "Iron " + sIron + "mg, ";
            }

            // Potassium ends the item with a period instead of a comma, as it is the last text in
            // the panel body.
            if (sPotasDV.Length > 0)
            {
                sServings += "Potas. " + sPotas + "mg (" + sPotasDV + "% DV).";
            }
            else
            {
                sServings += "Potas. " + sPotas + "mg.";
            }

            // Protein-line wraps step yLineHt directly, not the 29-dot first step, and leave
            // bYIncInitFinished unchanged.
            xAllowance += pfAtdSmCond.spaceDots;
            if (xAllowance >= xRtMarg)
            {
                yNfnTxtAdjY += yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                xAllowance = xLfMarg;
                ++yMoved;
            }

            xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sServings,
                out sRemainderString);
            // Each wrapped piece of the protein line adds one to yMoved and one cascade slot, and
            // starts at xLfMarg.
            while (!string.IsNullOrEmpty(sRemainderString))
            {
                xAllowance = xLfMarg;
                ++yMoved;
                yNfnTxtAdjY += yLineHt;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    yNfnTxtAdjY++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        yNfnTxtAdjY++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            yNfnTxtAdjY++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                yNfnTxtAdjY++;
                            }
                        }
                    }
                }

                xAllowance = BldStrWhatFits(builder, pfAtcSmCond, xAllowance, xRtMarg, yNfnTxtAdjY, sRemainderString,
                    out sRemainderString);
                if (xAllowance == -1)
                {
                    return false;
                }
            }

            // Landscape puts the footnote in a side panel to the right of the text; portrait puts
            // it under the text.
            if (label.IsLandscape)
            {
                // On a pass with yIncSmAdj 0, text ending below yMaxYndCalories or the serving:
                // case flagged earlier makes the landscape layout fail. With a nonzero yIncSmAdj
                // both checks are skipped.
                if ((yIncSmAdj == 0) && ((yNfnTxtAdjY > yMaxYndCalories) || bServingOfSpaceGoesOver))
                {
                    return false;
                }

                //Let it all hang out! Side panel stuff
                int yMinMvTop = 0;
                int yMinMvBelow = 0;
                int yCalHtAdj = 0;
                int yHorCenterNewlines = 0;
                // Whole spare small rows between the last row and the limit: yMaxYndCalories 375
                // and a final y of 300 give (375 - 300) / 24 = 3.
                int yMinOffset = (yMaxYndCalories - yNfnTxtAdjY) / yLineHt;
                // yMoved is the divisor below; when it is zero it is raised to 1.
                if (yMoved == 0)
                {
                    //If there are no new smalled lines of text, force one.
                    ++yMoved;
                }

                // Spare dots spread over the small-font moves and written back through the ref
                // parameter: 3 * 24 / 2 = 36 with two moves. A call that passes 36 back in gets
                // yLineHt 60 and yMaxYndCalories 382 - 60 + 17 = 339.
                yIncSmAdj = yMinOffset * yLineHt / yMoved;

                // The side panel begins 10 dots past the text's right margin; with xRtMarg 373
                // that is column 383.
                int xSideLeftBorder = xRtMarg + 10;

                // Lo command with both ends at xSideLeftBorder, running from the top margin plus
                // 12 down to row 382 along the side panel's left edge.
                builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}",
                    xSideLeftBorder,
                    yTopPrintableMarg + 2 + 10,
                    xSideLeftBorder, 382));

                // The box grows by 76 dots. With lfSideBoxWidth 371, dimOut becomes 447 and
                // xSideRightBorder is 15 + 447 - 1 = 461.
                dimOut += lineHtBeforeCalBot + 24; //The width of the box
                int xSideRightBorder = xLfBorder + dimOut - 1;

                int xSideTextLeft = xSideLeftBorder + 10;
                // Footnote text runs from 10 dots inside the divider to 12 dots inside the new
                // right border, columns 393 to 449 in the example.
                int xSideTextRght = xSideRightBorder - 2 - 10;

                string sNotfy = "*The % Daily Value (DV) tells you how much a nutrient in a serving of food" +
                                " contrib-utes to a daily diet. 2,000 calories a day is used for general nutrition advice. ";
                int yLabWrapAmt;
                // This multi-line call gets local counters that start at 0, so none of the
                // caller's yAdj budget reaches the footnote, and its return value and yLabWrapAmt
                // are not used.
                BldStrMultiLine(builder, TextAlign.Left, CONST.FONT_AA, xSideTextLeft,
                    xSideTextRght, yTopPrintableMarg + 14, sNotfy,
                    ref yMinMvTop, ref yMinMvBelow, ref yCalHtAdj, ref yHorCenterNewlines, out yLabWrapAmt);
                // R command from the panel's top-left to xSideRightBorder and a fixed bottom of
                // 394, so the landscape box height does not depend on how far the text ran.
                builder.AppendLine(string.Format("R{0},{1},{2},{3},3,3", xLfBorder, yTopPrintableMarg,
                    xSideRightBorder, 394));
            }
            else
            {
                // In portrait the bottom starts 33 dots below the last row's y, and the cascade
                // can add up to four more dots.
                dimOut = yNfnTxtAdjY + 33;

                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    dimOut++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        dimOut++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            dimOut++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                dimOut++;
                            }
                        }
                    }
                }


                // Lo command at y dimOut across the fixed columns 15 to 385, which do not follow
                // xLfBorder.
                builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", 15,
                    dimOut, 385,
                    dimOut));
                // A second cascade after the Lo line moves the footnote start lower while budgets
                // last.
                ++totalAdjCnt;
                if (yAdj1 > 0)
                {
                    --yAdj1;
                    dimOut++;

                    if (yAdj2 > 0)
                    {
                        --yAdj2;
                        dimOut++;

                        if (yAdj3 > 0)
                        {
                            --yAdj3;
                            dimOut++;

                            if (yAdj4 > 0)
                            {
                                --yAdj4;
                                dimOut++;
                            }
                        }
                    }
                }

                string sNotfy = "*The % Daily Value (DV) tells you how much a nutrient in a serving of food" +
                                " contributes to a daily diet. 2,000 calories a day is used for general nutrition advice. ";
                int yLabWrapAmt;
                // The footnote starts 6 dots under the Lo line. The remaining yAdj budgets are
                // passed by ref so its own rows keep spending them, and its return value plus 13
                // becomes the box bottom.
                dimOut =
                    13 + BldStrMultiLine(builder, TextAlign.Left, CONST.FONT_AA, xLfMarg, xRtMarg, dimOut + 6, sNotfy,
                        ref yAdj1, ref yAdj2, ref yAdj3, ref yAdj4, out yLabWrapAmt);
                // Footnote wraps count as adjustment slots too, so totalAdjCnt covers the whole
                // portrait panel.
                totalAdjCnt += yLabWrapAmt;
                // Border from the top margin to xRightMost and the computed bottom, so the
                // portrait box height follows the text.
                builder.AppendLine(string.Format("R{0},{1},{2},{3},3,3", xLfBorder, yTopPrintableMarg,
                    xRightMost, dimOut));
                // dimOut is returned 4 dots below the border's bottom edge.
                dimOut += 4;
            }

            // Reached only when no wrapped remainder failed and, in landscape, the overflow check
            // passed or was skipped.
            return true;
        }
    }
}
