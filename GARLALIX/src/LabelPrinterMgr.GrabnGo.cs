/*
 * Turns one combo label into a printer command string and sends it. The output is a setup header,
 * the drawn text and graphics, and an "E" terminator. PrintGrabnGo chooses among four layouts by
 * paper type and orientation: landscape or portrait, each on the 2-wide 5-inch paper family or on
 * other paper. Each layout draws the content first and measures how far it runs. It then builds
 * the setup with BldPrinterSetup and inserts it at the front of the string. A PrinterVars record
 * for each paper type carries the last label, the rotation and across-gap flags, and the last
 * portrait perforation count from one call to the next. The BldStr helpers place one trimmed
 * string left-aligned, right-aligned or centred, using SumOfDots widths.
 */
using System;
using System.Globalization;
using System.Text;
using BRADEVAN;

namespace GARLALIX
{
    internal partial class LabelPrinterMgr
    {
        /// <summary>
        /// Builds and sends one print job for printQty copies. If the label matches the previous
        /// label on the same paper type, only a reprint-count command is sent. The result is always
        /// passed to SendPrtCmd, addressed by the target printer's name, which is null when there
        /// is no target printer.
        /// </summary>
        internal static void PrintGrabnGo(ComboLabel label, int printQty)
        {
            string cmdStr;
            StringBuilder builder = new StringBuilder(CONST.STR_BLDR_INI_CAP);
            // Continuous-roll paper never gets the Grab-n-Go layout, only the fixed notice label
            // built below.
            bool isContRollPaper = (label.TargetPaper == PaperType.SplitLabelContRoll || label.TargetPaper == PaperType.ContinuousRoll || label.TargetPaper == PaperType.UrlPaperPreCapturedCont);
            bool isLand5In2Wide = (label.TargetPaper == PaperType.Landscape2Wide5InCut || label.TargetPaper == PaperType.GngLandscape2Wide5InCut || label.TargetPaper == PaperType.UrlPrimaryGngLandscape2Wide5InCut);

            LabelPrinterMgr.PrinterVars vars = GetPrinterVars(label.TargetPaper);
            // The comparison must run before PrevLabel is overwritten on the next line. The clone
            // is taken before the ingredient rewriting further down, so PrevLabel keeps the label
            // as the caller passed it.
            bool isSameLabel = label.IsCopyOf(vars.PrevLabel);
            vars.PrevLabel = label.Clone();
            if (isSameLabel)
            {
                // Repeats the command already held by the printer; no layout or setup is rebuilt.
                cmdStr = string.Format("~P{0}", printQty);
            }
            else
            {
                if (isContRollPaper)
                {
                    // Prepare Printer
                    BldPrinterSetup(builder, 1, 400.0, label.TargetPrinter);

                    // Test Label
                    int test_y = 137;
                    int p = 0, q = 0, r = 0, s = 0, t;
                    BldStrCenter(builder, CONST.FONT_ATD22, 0, 399, test_y, "Grab-n-Go Labels");
                    test_y += 22;
                    BldStrCenter(builder, CONST.FONT_ATD22, 0, 399, test_y, "Require Continuous Paper");
                    test_y += 32;
                    string test_contact_lines =
                            "Contact us for assistance:\r\n" +
                            "labelsupport.example\r\n" +
                            "555.010.0199";
                    // The four ref values and t start at zero and are not read afterwards. Only
                    // the appended commands matter here.
                    BldStrMultiLine(builder, TextAlign.Center, CONST.FONT_AB, 0, 399, test_y, test_contact_lines, ref p, ref q, ref r, ref s, out t);
                    builder.AppendLine("E");
                }
                else
                {
                    // ToTitleCase runs on the lowercased text, so all-caps ingredients come out
                    // with every word capitalised. The Replace calls that follow then restore a
                    // set of acronyms and lowercase common short words.
                    if (label.NutriFormat == NutriFactsFormat.SheetBySheet)
                    {
                        // Prepare to print All Caps ingredients in 'title case'.
                        StringBuilder ingrLower = new StringBuilder(new CultureInfo("en-US", false).TextInfo.ToTitleCase(label.Ingredients.ToLower()));
                        ingrLower.Replace("Tbhq", "TBHQ");
                        ingrLower.Replace("Fd&c", "FD&C");
                        ingrLower.Replace("Bbq", "BBQ");
                        // Each pattern carries its surrounding space or bracket, so only words
                        // inside the text are lowercased. A word at the very start, or one
                        // followed by a comma, keeps its capital. Order does not matter because no
                        // pattern produces text that another matches.
                        ingrLower.Replace(" Up ", " up ");
                        ingrLower.Replace(" To ", " to ");
                        ingrLower.Replace(" Of ", " of ");
                        ingrLower.Replace(" Of:", " of:");
                        ingrLower.Replace(" Or ", " or ");
                        ingrLower.Replace(" And ", " and ");
                        ingrLower.Replace(" In ", " in ");
                        ingrLower.Replace(" If ", " if ");
                        ingrLower.Replace("(If ", "(if ");
                        ingrLower.Replace("[If ", "[if ");
                        ingrLower.Replace(" Colored]", " colored]");
                        ingrLower.Replace(" With ", " with ");
                        ingrLower.Replace("(With ", "(with ");
                        ingrLower.Replace("[With ", "[with ");
                        ingrLower.Replace(" With: ", " with: ");
                        ingrLower.Replace(" A ", " a ");
                        ingrLower.Replace("(A ", "(a ");
                        ingrLower.Replace("[A ", "[a ");
                        ingrLower.Replace(" An ", " an ");
                        ingrLower.Replace(" Added ", " added ");
                        ingrLower.Replace(" Added)", " added)");
                        ingrLower.Replace(" Added]", " added]");
                        ingrLower.Replace(" Added.", " added.");
                        ingrLower.Replace(" Less ", " less ");
                        ingrLower.Replace(" Than ", " than ");
                        ingrLower.Replace(", Contains ", ", contains ");
                        ingrLower.Replace("(Contains ", "(contains ");
                        ingrLower.Replace("[Contains ", "[contains ");
                        if (label.IsSplit)
                        {
                            // Split labels on sheet-by-sheet paper get the title inlined ahead of
                            // the ingredients, with any CRLF in the title flattened to a space.
                            // The title is added after the title-casing, so it keeps its own case.
                            string insert = ("Product: " + label.Title.Trim() + ". ").Replace("\r\n", " ");
                            ingrLower.Insert(0, insert);
                        }
                        // Overwrites the caller's label, so a second call with the same object
                        // would add the title prefix again.
                        label.Ingredients = ingrLower.ToString();
                    }
                    else if (label.IsSplit)
                    {
                        // On non-sheet split labels, the upper-case title goes in its own
                        // paragraph, separated by a blank line. If there are no ingredients it
                        // replaces them outright.
                        string insert = ("PRODUCT: " + label.Title.Trim() + ".").Replace("\r\n", " ");
                        if (!string.IsNullOrWhiteSpace(label.Ingredients))
                        {
                            label.Ingredients = (insert + "\r\n\r\n" + label.Ingredients);
                        }
                        else
                        {
                            label.Ingredients = insert;
                        }
                    }

                    // The 2-wide 5-inch family sizes the label in whole perforation segments of
                    // CONST.PERF_SEG_DOTS. The other branches use a free length in millimetres.
                    if (isLand5In2Wide)
                    {
                        if (label.IsLandscape)
                        {
                            BldGngLandHead(builder, label);

                            int wideNutriDots = 0;
                            int nutriYStart = 418;
                            if (label.IsSplit)
                            {
                                // On split labels the nutrition block starts 10 dots past the
                                // second perforation.
                                nutriYStart = CONST.PERF_SEG_DOTS * 2 + 10;
                            }
                            StringBuilder currBldr = new StringBuilder(CONST.STR_BLDR_INI_CAP);
                            if (label.NutriFormat == NutriFactsFormat.SingleImage)
                            {
                                // In landscape, y positions run along the label length. The value
                                // returned here is the length the nutrition block uses.
                                wideNutriDots = BldGngNutriTableLand(builder, nutriYStart, label);
                            }
                            else
                            {
                                int dummyEndY;
                                BldNutriLinAll(currBldr, label, nutriYStart, out wideNutriDots, out dummyEndY);
                                builder.Append(currBldr.ToString());
                            }

                            // Get a value that will ensure rounding up to the nearest perf when added.
                            int tailLinesAdj = GetGngTailWidestElemDots(label) + 1;

                            // Estimate amount of Main Line needed for Ingredients and calculate its width.
                            int tempTailMlStart = nutriYStart + wideNutriDots + 10;
                            // Index of the first perforation past the tail start, and the distance
                            // to it. For example, with 200-dot segments and a start of 530, the
                            // count is 3 and the distance is 70.
                            int tempPerfCount = (tempTailMlStart / CONST.PERF_SEG_DOTS) + 1;
                            int tempRightPerfDist = (tempPerfCount * CONST.PERF_SEG_DOTS) - tempTailMlStart;
                            // If the widest element plus 25 dots of margin fits before that
                            // perforation, step back one. The loop's first increment then lands on
                            // this same perforation, not the next one. With a widest element of
                            // 40, 41 + 25 = 66 ≤ 70, so the count goes 3 → 2 → 3.
                            if (tailLinesAdj + 25 <= tempRightPerfDist)
                            {
                                tempPerfCount--;
                            }

                            int yGngTailStart, wideGngTailDots, endGngTailY;
                            do
                            {
                                currBldr.Clear();
                                tempPerfCount++;
                                // Places the tail so that it ends 25 dots before perforation
                                // number tempPerfCount. In the example, 600 - 530 - 25 = 45, so
                                // yGngTailStart = 575. Each loop pass adds one full segment until
                                // the rebuilt tail's cross width is 390 dots or less.
                                tailLinesAdj = CONST.PERF_SEG_DOTS * tempPerfCount - tempTailMlStart - 25;
                                yGngTailStart = tempTailMlStart + tailLinesAdj;
                                wideGngTailDots = BldGngTail(currBldr, 15, label, tempTailMlStart, yGngTailStart, out endGngTailY);
                            } while (wideGngTailDots > 390);


                            // Spare cross width, 390 minus the used width, goes to GetFinalYAdjs.
                            // Its four outputs feed a second build of the tail with the same start
                            // positions. At exactly 390 the first build is kept.
                            if (wideGngTailDots < 390)
                            {
                                int yAdj1, yAdj2, yAdj3, yAdj4;
                                GetFinalYAdjs(390 - wideGngTailDots, endGngTailY,
                                                    out yAdj1, out yAdj2, out yAdj3, out yAdj4);

                                currBldr.Clear();
                                BldGngTail(currBldr, 15, label, tempTailMlStart, yGngTailStart, out endGngTailY, yAdj1, yAdj2, yAdj3, yAdj4);
                            }
                            builder.Append(currBldr.ToString());

                            int endGngY = yGngTailStart + 10 + 3;
                            int boxStopX = nutriYStart + wideNutriDots - 3;
                            // The frame runs from just before the nutrition end to 13 dots past
                            // the tail start, between cross positions 7 and 394.
                            builder.AppendLine(String.Format("R{0},{1},{2},{3},3,3", boxStopX, 7, endGngY, 394));
                            builder.AppendLine("E");

                            // The number of whole segments the frame spans sets the media length.
                            // For example, endGngY 588 with 200-dot segments gives 1 + 2 = 3
                            // segments.
                            int newFsCount = 1 + endGngY / CONST.PERF_SEG_DOTS;
                            double mlLenMM = newFsCount * CONST.PERF_SEG_MM;

                            int splitDimen = label.IsSplit ? 51 : 0;
                            // The previous job on this paper was a portrait 2-wide label of the
                            // same segment count. Rotation and across-gap are switched off if set,
                            // and two one-segment commands are sent right away, ahead of this
                            // job's own string.
                            if (vars.IsPrevLabelGngPort && newFsCount == vars.PrevPerfSegCnt)
                            {
                                if (vars.IsRotationEn)
                                {
                                    SendPrtCmd("^XSET,ROTATION,0", label.TargetPrinter?.Name);
                                    vars.IsRotationEn = false;
                                }
                                if (vars.IsAcrossgapEn)
                                {
                                    SendPrtCmd("^XSET,ACROSSGAP,0", label.TargetPrinter?.Name);
                                    vars.IsAcrossgapEn = false;
                                }
                                SendPrtCmd(string.Format(CultureInfo.InvariantCulture, "^Q{0:F1},{1:F1},2+\r\n^P1\r\n^L\r\nE\r\n", CONST.PERF_SEG_MM, CONST.PERF_BLACK_MM), label.TargetPrinter?.Name);
                                SendPrtCmd(string.Format("^B{0}\r\nE\r\n", (int)Math.Round(CONST.PERF_SEG_MM + 0.001)), label.TargetPrinter?.Name);
                            }
                            // Clears the portrait marker, so the sequence above runs at most once
                            // after each portrait label.
                            vars.IsPrevLabelGngPort = false;
                            vars.PrevPerfSegCnt = 0;

                            StringBuilder setupBuilder = new StringBuilder(CONST.STR_BLDR_INI_CAP);
                            BldPrinterSetup(setupBuilder, printQty, mlLenMM, label.TargetPrinter, label.IsLandscape, splitDimen);
                            // The setup goes at the front because the length is known only once
                            // the whole layout has been drawn.
                            builder.Insert(0, setupBuilder.ToString());
                        }
                        else  // Is a half-width, portrait orientation label.
                        {
                            int tempPfaY1;
                            // Split portrait labels build the head twice. The first pass, with
                            // offset 0, only measures where the head ends. builder holds nothing
                            // but the head here, so Clear discards only that trial.
                            if (label.IsSplit)
                            {
                                // Calculate the space that will be needed at the end of the main line.
                                tempPfaY1 = BldGngHead(builder, label, 0);
                                // Center the start of text at the distance around the next perf.
                                int perfCntNext = (1 + (tempPfaY1 / CONST.PERF_SEG_DOTS)) * CONST.PERF_SEG_DOTS;
                                // Half the gap to the next perforation, plus 6 dots. For example,
                                // with 200-dot segments and a head ending at 150, perfCntNext is
                                // 200 and the offset is 25 + 6 = 31. The content below then starts
                                // from the perforation at 200.
                                int centerStartGap = (perfCntNext - tempPfaY1) / 2;
                                builder.Clear();
                                centerStartGap = centerStartGap + 6;
                                BldGngHead(builder, label, centerStartGap);
                                tempPfaY1 = perfCntNext;
                            }
                            else
                            {
                                tempPfaY1 = BldGngHead(builder, label, 18);
                            }
                            int yPfaY1 = tempPfaY1 + 10;
                            // Falls back to the nutrition start if neither builder below changes
                            // it.
                            int yPfaY2 = yPfaY1;  // First usage of this variable.

                            StringBuilder tempPfaBuilder = new StringBuilder(CONST.STR_BLDR_INI_CAP);
                            int dotsGngNutri = 0;
                            if (label.NutriFormat == NutriFactsFormat.SingleImage)
                            {
                                yPfaY2 = BldGngNutriTablePort(tempPfaBuilder, yPfaY1, label, out dotsGngNutri);
                            }
                            else
                            {
                                int fillerY;
                                // The argument order differs from the landscape call. Here fillerY
                                // receives the y where the nutrition ends and dotsGngNutri
                                // receives the amount handed out as padding below.
                                BldNutriLinAll(tempPfaBuilder, label, 4, out fillerY, out dotsGngNutri, yPfaY1);
                                yPfaY2 = fillerY;
                            }

                            int endGngMarkY;
                            // The tail is drawn between x 16 and 384. The returned end, plus 3, is
                            // the content length used to count segments.
                            int dotsGngMtd = 3 + BldGngTail(tempPfaBuilder, yPfaY2 + 2, label,
                                                                16, 384, out endGngMarkY);

                            // Rounds up to whole segments with 10 dots of slack; for example, a
                            // content length of 395 with 200-dot segments gives 3. The count and
                            // the portrait marker are stored for the next landscape 2-wide label
                            // on this paper.
                            int tempSegTot = vars.PrevPerfSegCnt = 1 + (dotsGngMtd + 10) / CONST.PERF_SEG_DOTS;
                            int endBoxY = CONST.PERF_SEG_DOTS * tempSegTot - 10;
                            vars.IsPrevLabelGngPort = true;

                            // Space left between the content end and the frame end, endBoxY, is
                            // spread as padding, and the nutrition and tail are then drawn again
                            // with it.
                            if (dotsGngMtd < endBoxY)
                            {
                                int diffDots = endBoxY - dotsGngMtd;
                                int tempMlAddPixels = 0, nutri2Ys = 0, nutri3Ys = 0, nutri4Ys = 0;
                                int tail2Ys = 0, tail3Ys = 0, tail4Ys = 0, tail5Ys = 0;
                                // Up to four nutrition gaps are filled in turn, each taking
                                // dotsGngNutri while the remainder still covers a full share. When
                                // the remainder is short of a share but above 4 × endGngMarkY,
                                // each of the four tail gaps gets endGngMarkY and the current
                                // nutrition gap gets the rest. Otherwise GetFinalYAdjs divides the
                                // remainder among the tail gaps. For example, with a share of 20,
                                // endGngMarkY 3 and 35 spare: gap one gets 20, leaving 15. Since
                                // 15 > 12, each tail gap gets 3 and gap two gets 3.
                                if (diffDots >= dotsGngNutri || diffDots > 4 * endGngMarkY)
                                {
                                    if (diffDots >= dotsGngNutri)
                                    {
                                        tempMlAddPixels = dotsGngNutri;
                                        diffDots = diffDots - dotsGngNutri;
                                        if (diffDots >= dotsGngNutri || diffDots > 4 * endGngMarkY)
                                        {
                                            if (diffDots >= dotsGngNutri)
                                            {
                                                nutri2Ys = dotsGngNutri;
                                                diffDots = diffDots - dotsGngNutri;
                                                if (diffDots >= dotsGngNutri || diffDots > 4 * endGngMarkY)
                                                {
                                                    if (diffDots >= dotsGngNutri)
                                                    {
                                                        nutri3Ys = dotsGngNutri;
                                                        diffDots = diffDots - dotsGngNutri;
                                                        if (diffDots >= dotsGngNutri || diffDots > 4 * endGngMarkY)
                                                        {
                                                            if (diffDots >= dotsGngNutri)
                                                            {
                                                                nutri4Ys = dotsGngNutri;
                                                                diffDots = diffDots - dotsGngNutri;
                                                                // All four nutrition gaps are full, so whatever
                                                                // remains goes to the tail.
                                                                GetFinalYAdjs(diffDots, endGngMarkY,
                                                                    out tail2Ys, out tail3Ys, out tail4Ys, out tail5Ys);
                                                            }
                                                            else  // Et al
                                                            {
                                                                tail2Ys = endGngMarkY;
                                                                tail3Ys = endGngMarkY;
                                                                tail4Ys = endGngMarkY;
                                                                tail5Ys = endGngMarkY;
                                                                diffDots -= 4 * endGngMarkY;
                                                                nutri4Ys = diffDots;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            GetFinalYAdjs(diffDots, endGngMarkY,
                                                                            out tail2Ys, out tail3Ys, out tail4Ys, out tail5Ys);
                                                        }
                                                    }
                                                    else  // Et al
                                                    {
                                                        tail2Ys = endGngMarkY;
                                                        tail3Ys = endGngMarkY;
                                                        tail4Ys = endGngMarkY;
                                                        tail5Ys = endGngMarkY;
                                                        diffDots -= 4 * endGngMarkY;
                                                        nutri3Ys = diffDots;
                                                    }
                                                }
                                                else
                                                {
                                                    GetFinalYAdjs(diffDots, endGngMarkY,
                                                                    out tail2Ys, out tail3Ys, out tail4Ys, out tail5Ys);
                                                }
                                            }
                                            else  // Et al
                                            {
                                                tail2Ys = endGngMarkY;
                                                tail3Ys = endGngMarkY;
                                                tail4Ys = endGngMarkY;
                                                tail5Ys = endGngMarkY;
                                                diffDots -= 4 * endGngMarkY;
                                                nutri2Ys = diffDots;
                                            }
                                        }
                                        else
                                        {
                                            GetFinalYAdjs(diffDots, endGngMarkY,
                                                                    out tail2Ys, out tail3Ys, out tail4Ys, out tail5Ys);
                                        }
                                    }
                                    else
                                    {
                                        tail2Ys = endGngMarkY;
                                        tail3Ys = endGngMarkY;
                                        tail4Ys = endGngMarkY;
                                        tail5Ys = endGngMarkY;
                                        diffDots -= 4 * endGngMarkY;
                                        tempMlAddPixels = diffDots;
                                    }
                                }
                                else
                                {
                                    GetFinalYAdjs(diffDots, endGngMarkY,
                                                    out tail2Ys, out tail3Ys, out tail4Ys, out tail5Ys);
                                }

                                // Redraws from the same start with the padding applied. endBoxY is
                                // still the value from the first pass, so the frame keeps its
                                // segment-aligned end.
                                yPfaY2 = yPfaY1;
                                tempPfaBuilder.Clear();

                                if (label.NutriFormat == NutriFactsFormat.SingleImage)
                                {
                                    yPfaY2 = BldGngNutriTablePort(tempPfaBuilder, yPfaY1, label, out dotsGngNutri,
                                                 tempMlAddPixels, nutri2Ys, nutri3Ys, nutri4Ys);
                                }
                                else
                                {
                                    int fillerY;
                                    BldNutriLinAll(tempPfaBuilder, label, 4, out fillerY, out dotsGngNutri, yPfaY1,
                                                       tempMlAddPixels, nutri2Ys, nutri3Ys, nutri4Ys);
                                    yPfaY2 = fillerY;
                                }

                                BldGngTail(tempPfaBuilder, yPfaY2 + 2, label, 16, 384, out endGngMarkY,
                                            tail2Ys, tail3Ys, tail4Ys, tail5Ys);
                            }

                            builder.Append(tempPfaBuilder.ToString());

                            // Do a rect prior to 'End'.  Specifying border making would be eaiser but
                            //   fails miserably, since right bound changes for various content number.
                            builder.AppendLine(string.Format("R4,{0},396,{1},3,3", yPfaY2 - 6, endBoxY));
                            // The frame starts 6 dots above the nutrition's final end y and closes
                            // at endBoxY.
                            builder.AppendLine("E");

                            // Set up printer.
                            tempPfaBuilder.Clear();

                            // Whole segments only, with no landscape flag and no split cut.
                            double mlLenMM = tempSegTot * CONST.PERF_SEG_MM;
                            BldPrinterSetup(tempPfaBuilder, printQty, mlLenMM, label.TargetPrinter);
                            builder.Insert(0, tempPfaBuilder.ToString());
                        }
                    }
                    else if (label.IsLandscape)
                    {
                        BldGngLandHead(builder, label);

                        int wideNutriDots = 0;
                        // On split labels the nutrition starts 5 dots further along.
                        int nutriYStart = 408;
                        if (label.IsSplit)
                        {
                            nutriYStart += 5;
                        }
                        StringBuilder currBldr = new StringBuilder(CONST.STR_BLDR_INI_CAP);
                        if (label.NutriFormat == NutriFactsFormat.SingleImage)
                        {
                            wideNutriDots = BldGngNutriTableLand(builder, nutriYStart, label);
                        }
                        else
                        {
                            int dummyEndY;
                            BldNutriLinAll(currBldr, label, nutriYStart, out wideNutriDots, out dummyEndY);
                            builder.Append(currBldr.ToString());
                        }

                        int widestTailDots = GetGngTailWidestElemDots(label);
                        int tailLinesAdj = widestTailDots + 1;
                        int tailMlStart = nutriYStart + wideNutriDots + 10;

                        int yGngTailStart, wideGngTailDots, endGngTailY;
                        do
                        {
                            currBldr.Clear();
                            // Off the 2-wide paper, the tail start moves one dot per pass,
                            // beginning at widest element + 1, until the cross width is 390 or
                            // less.
                            yGngTailStart = tailMlStart + tailLinesAdj++;
                            wideGngTailDots = BldGngTail(currBldr, 15, label, tailMlStart, yGngTailStart, out endGngTailY);
                        } while (wideGngTailDots > 390);

                        if (wideGngTailDots < 390)
                        {
                            int yAdj1, yAdj2, yAdj3, yAdj4;
                            GetFinalYAdjs(390 - wideGngTailDots, endGngTailY,
                                                out yAdj1, out yAdj2, out yAdj3, out yAdj4);

                            currBldr.Clear();
                            BldGngTail(currBldr, 15, label, tailMlStart, yGngTailStart, out endGngTailY, yAdj1, yAdj2, yAdj3, yAdj4);
                        }
                        builder.Append(currBldr.ToString());

                        int endGngY;
                        int boxStopX = nutriYStart + wideNutriDots - 3;
                        // A widest tail element of 0 means there is no tail. The frame is skipped,
                        // and the length ends 2 dots past the nutrition edge.
                        if (widestTailDots > 0)
                        {
                            endGngY = yGngTailStart + 10 + 3;
                            builder.AppendLine(String.Format("R{0},{1},{2},{3},3,3", boxStopX, 7, endGngY, 394));
                        }
                        else
                        {
                            endGngY = boxStopX + 2;
                        }
                        builder.AppendLine("E");

                        currBldr.Clear();
                        // Dots are divided by 8 to give millimetres, plus 1.6 mm; for example,
                        // endGngY 800 gives 101.6.
                        double mlLenMM = endGngY / 8.0 + 1.6;
                        int splitDimen = label.IsSplit ? 51 : 0;
                        BldPrinterSetup(currBldr, printQty, mlLenMM, label.TargetPrinter, label.IsLandscape, splitDimen);
                        builder.Insert(0, currBldr.ToString());
                    }
                    else
                    {
                        // y just after the head, with 3 dots of spacing.
                        int yPos = 3 + BldGngHead(builder, label, 4);
                        int splitDimen;
                        if (label.IsSplit)
                        {
                            // The split cut position in millimetres is the head's end divided by 8
                            // and rounded. For example, yPos 203 gives 25.375, which rounds to 25.
                            splitDimen = (int)Math.Round(yPos / 8.0 + 0.001);
                            // Leave room for a highlighted use-by date, or a little more without one.
                            yPos += label.HighlightUseBy ? 10 : 15;
                        }
                        else
                        {
                            yPos += 6;
                            splitDimen = 0;
                        }

                        int dotsGngNutri;
                        if (label.NutriFormat == NutriFactsFormat.SingleImage)
                        {
                            yPos = BldGngNutriTablePort(builder, yPos, label, out dotsGngNutri);
                        }
                        else
                        {
                            int fillerY;
                            BldNutriLinAll(builder, label, 4, out fillerY, out dotsGngNutri, yPos);
                            yPos = fillerY;
                        }

                        int endGngMarkY;
                        int tailEndY = BldGngTail(builder, yPos + 2, label, 16, 384, out endGngMarkY);
                        // The frame is drawn only if the tail drew something past its start.
                        // Without a tail, the length ends 6 dots past the nutrition; for example,
                        // yPos 100 gives 106.
                        if (tailEndY > yPos + 2)
                        {
                            builder.AppendLine(string.Format("R4,{0},396,{1},3,3", yPos - 6, tailEndY + 3));
                            tailEndY += 10;
                        }
                        else
                        {
                            tailEndY = yPos - 6 + 2 + 10;
                        }
                        builder.AppendLine("E");

                        StringBuilder setupBuilder = new StringBuilder(256);
                        // For example, a tailEndY of 400 gives 50.7 mm.
                        double mlLenMM = tailEndY / 8.0 + 0.7;
                        BldPrinterSetup(setupBuilder, printQty, mlLenMM, label.TargetPrinter, label.IsLandscape, splitDimen);
                        builder.Insert(0, setupBuilder.ToString());
                    }
                }
                cmdStr = builder.ToString();
            }
            SendPrtCmd(cmdStr, label.TargetPrinter?.Name);
        }

        /// <summary>
        /// Appends setup commands for the given orientation and paper kind. State changes to
        /// rotation and across-gap are sent to the printer at once, and only when the flag in
        /// PrinterVars differs. They therefore reach the printer before the job string the caller
        /// sends afterwards.
        /// </summary>
        private static void BldPrinterSetup(StringBuilder builder, int printQty, double lengthMm, BRADEVAN.Printer prtr, bool isLand = false, int splitDim = 0)
        {
            // With no printer nothing is appended, so the caller sends the layout without a setup
            // header.
            if (prtr == null)
            {
                // Send nothing.
                return;
            }

            // The paper kind comes from the printer's own PaperType, and the PrinterVars lookup
            // uses that key too.
            bool PaperTypeContRoll = (prtr.PaperType == PaperType.SplitLabelContRoll || prtr.PaperType == PaperType.ContinuousRoll || prtr.PaperType == PaperType.UrlPaperPreCapturedCont);
            bool isSplitPaper = (prtr.PaperType == PaperType.EeLabelSplitPort || prtr.PaperType == PaperType.GngLabelSplitPort || prtr.PaperType == PaperType.UrlPrimaryGngLabelSplitPort);
            LabelPrinterMgr.PrinterVars vars = GetPrinterVars(prtr.PaperType);

            if (isLand)
            {
                if (isSplitPaper)
                {
                    if (!vars.IsRotationEn)
                    {
                        SendPrtCmd("^XSET,ROTATION,1", prtr.Name);
                        vars.IsRotationEn = true;
                    }
                    // In landscape the computed length goes into ^W and ^Q gets 50, the reverse of
                    // the portrait branches. InvariantCulture keeps a decimal point regardless of
                    // the machine's locale.
                    builder.AppendLine("^Q50,0");
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "^W{0:F1}", lengthMm));
                    // splitDim is passed straight through; PrintGrabnGo sends 51 for split
                    // landscape labels and 0 otherwise.
                    builder.AppendLine(string.Format("^XSETCUT,DOUBLECUT,{0}", splitDim));
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
                else if (PaperTypeContRoll)
                {
                    // Continuous roll in either orientation gets only the copy count and ^L.
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
                else
                {
                    // Other landscape paper needs both rotation and across-gap switched on.
                    if (!vars.IsRotationEn)
                    {
                        SendPrtCmd("^XSET,ROTATION,1", prtr.Name);
                        vars.IsRotationEn = true;
                    }
                    if (!vars.IsAcrossgapEn)
                    {
                        SendPrtCmd("^XSET,ACROSSGAP,1", prtr.Name);
                        vars.IsAcrossgapEn = true;
                    }
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "^W{0:F1}", lengthMm));
                    // The cast drops any fraction of CONST.PERF_BLACK_MM.
                    builder.AppendLine(string.Format("^Q50,{0},2+", (int)CONST.PERF_BLACK_MM));
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
            }
            else
            {
                if (isSplitPaper)
                {
                    if (vars.IsRotationEn)
                    {
                        SendPrtCmd("^XSET,ROTATION,0", prtr.Name);
                        vars.IsRotationEn = false;
                    }
                    // Portrait split paper switches rotation off and carries the cut position and
                    // the free length in millimetres.
                    builder.AppendLine(string.Format("^XSETCUT,DOUBLECUT,{0}", splitDim));
                    builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "^Q{0:F1},0", lengthMm));
                    builder.AppendLine("^W50");
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
                else if (PaperTypeContRoll)
                {
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
                else
                {
                    if (vars.IsRotationEn)
                    {
                        SendPrtCmd("^XSET,ROTATION,0", prtr.Name);
                        vars.IsRotationEn = false;
                    }
                    // A length more than 2 mm over one segment turns across-gap on and uses the
                    // full length. Anything shorter is sent as exactly one segment with across-gap
                    // off.
                    if (lengthMm > CONST.PERF_SEG_MM + 2)
                    {
                        if (!vars.IsAcrossgapEn)
                        {
                            SendPrtCmd("^XSET,ACROSSGAP,1", prtr.Name);
                            vars.IsAcrossgapEn = true;
                        }
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "^Q{0:F1},{1:F1},2+", lengthMm, CONST.PERF_BLACK_MM));                        
                    }
                    else
                    {
                        if (vars.IsAcrossgapEn)
                        {
                            SendPrtCmd("^XSET,ACROSSGAP,0", prtr.Name);
                            vars.IsAcrossgapEn = false;
                        }
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "^Q{0:F1},{1:F1},2+", CONST.PERF_SEG_MM, CONST.PERF_BLACK_MM));
                    }
                    builder.AppendLine("^W50");
                    builder.AppendLine(string.Format("^P{0}", printQty));
                    builder.AppendLine("^L");
                }
            }
        }

        /// <summary>
        /// Draws a string with its left edge at xLfAligned and returns its right edge. For a null,
        /// empty or all-whitespace string, nothing is drawn and xLfAligned is returned.
        /// </summary>
        private static int BldStrLfAlign(StringBuilder builder, PrintFont font, int xLfAligned, int y, string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return xLfAligned;
            }

            // Must remove any training whitespace (but not all spaces) for proper __Lf__ alignment.
            BldStrCmd(builder, font, xLfAligned, y, str.Trim());

            // The width is summed over str as passed in, not over the trimmed text that was drawn.
            int charTot = SumOfDots(font, str);
            return xLfAligned + charTot;  // right-most boundary.
        }

        /// <summary>
        /// Returns the left x used. A blank string draws nothing and returns 0, unlike the left and
        /// centre helpers, which return their left x.
        /// </summary>
        private static int BldStrRtAlign(StringBuilder builder, PrintFont font, int xRtAligned, int y, string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return 0;
            }
            str = str.Trim();

            // Must trim for proper __Rt__ alignment.
            int charTot = SumOfDots(font, str);

            // Text wider than the right edge is pinned at x 0. For example, a 120-dot string at
            // right edge 399 starts at 279.
            int xLfNeeded = (charTot > xRtAligned) ? 0 : xRtAligned - charTot;
            BldStrLfAlign(builder, font, xLfNeeded, y, str);


            return xLfNeeded;
        }

        /// <summary>
        /// The margins are inclusive, so 0 and 399 give 400 dots. A 200-dot string then starts at 0
        /// + (400 - 200) / 2 = 100. Text wider than the space starts at the left margin. A blank
        /// string returns xLfMarg.
        /// </summary>
        private static int BldStrCenter(StringBuilder builder, PrintFont font, int xLfMarg, int xRtMarg, int y, string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return xLfMarg;
            }
            str = str.Trim();

            int xDiffAvail = xRtMarg - xLfMarg + 1;
            int charTot = SumOfDots(font, str);

            int xLfAligned = (charTot > xDiffAvail) ? xLfMarg : xLfMarg + (xDiffAvail - charTot) / 2;
            BldStrLfAlign(builder, font, xLfAligned, y, str);

            return xLfAligned;
        }

        private static void BldStr(StringBuilder builder, TextAlign align, PrintFont font, int xLeft, int xRight, int y, string str)
        {
            if (align == TextAlign.Center)
            {
                BldStrCenter(builder, font, xLeft, xRight, y, str);
            }
            else if (align == TextAlign.Left)
            {
                BldStrLfAlign(builder, font, xLeft, y, str);
            }
            else
            {
                // Any alignment other than Center or Left is drawn right-aligned to xRight.
                BldStrRtAlign(builder, font, xRight, y, str);
            }
        }

    }
}
