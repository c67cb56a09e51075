/*
 * Turns label specifications and printer settings into printer command strings and sends them,
 * covering quality samples, alignment samples and compact and full size prep labels. Each print
 * routine fetches per-paper-type state from GetPrinterVars, which keeps the previously printed
 * label, rotation, across-gap and segment settings between calls. When a new label matches the
 * stored one, only a reprint command with the quantity is sent. A new label is laid out twice: the
 * first pass measures the content length in dots, and the second places the content at an offset
 * that centres it on the paper. Printer setup commands are then inserted ahead of the picture and
 * the whole string goes to SendPrtCmd.
 */
using System;
using System.Linq;
using System.Text;
using BRADEVAN;

namespace GARLALIX
{
    internal partial class LabelPrinterMgr
    {
        /// <summary>
        /// Backing field for Printer; it stays null until the getter first runs or a caller assigns
        /// an object.
        /// </summary>
        private static EzioDll.GodexPrinter printer = null;             //the printer object

        /// <summary>
        /// Lazily created printer object shared by all static members; assigning null makes the
        /// next read build a fresh instance.
        /// </summary>
        public static EzioDll.GodexPrinter Printer
        {
            get
            {
                if (printer == null)
                    printer = new EzioDll.GodexPrinter();
                return printer;
            }
            set => printer = value;
        }

        /// <summary>print a quality sample for the printer</summary>
        /// <param name="prtr">printer object to be updated</param>
        /// <param name="printQty">print quantity</param>
        internal static void PrintQualitySample(BRADEVAN.Printer prtr, int printQty)
        {
            // A null printer prints nothing and leaves the shared per-paper state untouched.
            if (prtr == null) return;

            // Clears the IsPrevLabelGngPort flag in the paper type's shared state before printing,
            // as each print routine here does.
            var pv = GetPrinterVars(prtr.PaperType);
            pv.IsPrevLabelGngPort = false;
            // Darkness and speed go straight to the device over a connection opened and closed
            // here, ahead of the sample label sent through PrintPrepLarge.
            ConnectPrinter(prtr.Name);
            Printer.Command.Send(String.Format("^H{0}", prtr.Darkness));        //darkness
            Printer.Command.Send(String.Format("^S{0}", prtr.Speed));           //speed
            DisconnectPrinter();
            //
            var label = new PrepLargeLabel();
            label.Title = "Print Quality Test";
            // When no user is logged in, the first user is named. With no users no name is printed.
            if (Repository.Instance.LoggedInUser == null)
                label.PreppedBy = Repository.Instance.Users.FirstOrDefault()?.Name.ToAscii("?");
            else
                label.PreppedBy = Repository.Instance.LoggedInUser.Name.ToAscii("?");
            label.PreppedOn = System.DateTime.Now;
            //
            label.LifeMonths = 0;
            label.LifeDays = 0;
            label.LifeHours = 1;
            label.UseByFocus = UseByFocus.Both;

            label.TargetPaper = prtr.PaperType;
            label.TargetPrinter = prtr;
            label.Footnote = "Adjust Darkness and Speed\r\nsettings according to your needs.";
            label.FootnoteAlign = TextAlign.Center;
            label.HighlightUseBy = true;
            label.InclLocAddress = false;
            //
            label.PrepByTag = "PRINTED BY";
            label.PrepByLgFont = false;
            label.UseByTag = "SAMPLE HIGHLIGHT";
            label.SKU = string.Empty;
            // The Price field carries the current settings; for example, Darkness 12 and Speed 3
            // print as "Darkness = 12   Speed = 3".
            label.Price = $"Darkness = {prtr.Darkness}   Speed = {prtr.Speed}";
            // Goes through the same previous-label comparison as any other full size prep label.
            PrintPrepLarge(label, printQty);
        }

        /// <summary>print an alignment sample for the printer</summary>
        /// <param name="prtr">printer object to be updated</param>
        internal static void PrintAlignmentSample(BRADEVAN.Printer prtr)
        {
            // A null printer prints nothing and leaves the shared state untouched.
            if (prtr == null) return;

            var pv = GetPrinterVars(prtr.PaperType);
            pv.IsPrevLabelGngPort = false;

            // Negative horizontal offsets are clamped to 0; for example, -4 sends ^R0 and shows
            // "Horizontal = 0", which also hides the DECREASE hint below.
            var horiz = prtr.HorizontalAlign < 0 ? 0 : prtr.HorizontalAlign;
            // Gap position for continuous paper is 29.0 minus a tenth of VerticalAlign; for
            // example, 15 gives 27.5 and -10 gives 30.0, written with one decimal as ^E27.5.
            var vert = 29.0 - prtr.VerticalAlign / 10.0;
            // Signed offset text for the ~Q command: -12 becomes "-12", 5 becomes "+5" and 0
            // becomes "+0".
            var voffset = ((prtr.VerticalAlign < 0) ? "-" : "+") + Math.Abs(prtr.VerticalAlign);

            // Any paper type that is in neither group takes the last branch.
            bool isdir = prtr.PaperType == PaperType.DirectThermal ||
                prtr.PaperType == PaperType.DirectThermalRp40 ||
                prtr.PaperType == PaperType.DirectThermalRp50;
            bool iscont = prtr.PaperType == PaperType.Continuous ||
                prtr.PaperType == PaperType.ContinuousRp40 ||
                prtr.PaperType == PaperType.ContinuousRp50;

            // Top edge, in dots, of the border frame drawn in each branch.
            var yyy = 0;
            var sb = new StringBuilder(256);

            if (iscont)
            {
                // Rotation is switched off on the device and the shared flag is cleared, so later
                // prints on this paper type see the printer as unrotated.
                if (pv.IsRotationEn)
                {
                    SendPrtCmd("^XSET,ROTATION,0", prtr.Name);
                    pv.IsRotationEn = false;
                }    //unrotate the printer

                sb.AppendLine("^XSETCUT,DOUBLECUT,0");                              //two cuts--two labels per segment
                sb.AppendLine("^Q30,0");                                            //label height 30mm, no gap
                sb.AppendLine("^W50");                                              //label width 50mm (400 dots)
                sb.AppendLine(String.Format("^H{0}", prtr.Darkness));               //darkness
                sb.AppendLine(String.Format("^S{0}", prtr.Speed));                  //speed
                sb.AppendLine(String.Format("^R{0}", horiz));                       //offset
                sb.AppendLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "^E{0:F1}", vert));                     //vertical distance from physical label top of the gap in between duplicated labels
                sb.AppendLine("^P1");                                               //one copy of each label but repeated, as a segment
                sb.AppendLine("^L");                                                //begin picture

                // The first piece carries only the discard notice and is sent on its own before
                // the alignment label is built.
                BldStrCenter(sb, CONST.FONT_ATB40B, 0, 399, 83, "Discard this piece.");

                sb.AppendLine("E");                                                 //end pic, print one label
                SendPrtCmd(sb.ToString(), prtr.Name);                               //send printer instructions
                // Emptying the builder keeps the discard piece's commands out of the next string.
                sb.Clear();

                // The second piece replaces the 30 mm length with 50.9 mm; the darkness, speed and
                // offset sent with the first piece are not repeated.
                sb.AppendLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "^Q{0:F1},0", 50.9));                   //label length 50.9mm, no gap
                sb.AppendLine("^P1");                                               //one copy of each label
                sb.AppendLine("^L");                                                //begin picture

                int miny = yyy;

                // assuming 400 dot width
                int maxy = 399;

                // Four Lo commands draw 20-dot bars along the top, bottom, left and right edges of
                // the 400 by 400 dot area.
                sb.AppendLine($"Lo,{0},{miny},{399},{miny + 20}");
                sb.AppendLine($"Lo,{0},{maxy - 20},{399},{maxy}");
                sb.AppendLine($"Lo,{0},{miny},{20},{maxy}");
                sb.AppendLine($"Lo,{399 - 20},{miny},{399},{maxy}");

                BldStrCenter(sb, CONST.FONT_AD, 0, 399, 22, $"Vertical = {prtr.VerticalAlign}");
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, 53, "DECREASE moves DOWN");
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, 75, "INCREASE moves UP");

                var l = 28;
                // Horizontal text starts just above the middle at (399 - 0) / 2 - 15 = 184, with
                // the hints 31 dots lower at 215 and, when the DECREASE line is present, at 237.
                var ht = (maxy - miny) / 2 - 15;
                var x = 31;
                BldStrLfAlign(sb, CONST.FONT_AD, l, ht, $"Horizontal = {horiz}");
                var yy = ht + x;
                // The DECREASE hint appears only when horiz is above 0; the INCREASE line then
                // moves down 22 dots.
                if (horiz > 0)
                {
                    BldStrLfAlign(sb, CONST.FONT_AB, l, yy, "DECREASE moves LEFT");
                    yy += 22;
                }
                BldStrLfAlign(sb, CONST.FONT_AB, l, yy, "INCREASE moves RIGHT");
                // The tip sits 43 dots above the bottom edge, at 356.
                BldStrCenter(sb, CONST.FONT_AA, 0, 399, maxy - 43, "TIP: Peel label; view against non-white background");
            }
            else if (isdir)
            {
                // Direct thermal uses ~Q with the signed offset instead of ^E, and no label
                // length, width or cut command is sent here.
                sb.AppendLine(String.Format("^H{0}", prtr.Darkness));               //darkness
                sb.AppendLine(String.Format("^S{0}", prtr.Speed));                  //speed
                sb.AppendLine(string.Format("^R{0}", horiz));                       //offset
                sb.AppendLine("~Q" + voffset);                                      //vertical offset
                sb.AppendLine("^P1");                                               //one copy of each label but repeated, as a segment
                sb.AppendLine("^L");                                                //begin picture

                // The discard notice is placed lower, at y 180, than on continuous paper.
                BldStrCenter(sb, CONST.FONT_ATB40B, 0, 399, 180, "Discard this piece.");

                sb.AppendLine("E");                                                 //end pic, print one label
                SendPrtCmd(sb.ToString(), prtr.Name);                               //send printer instructions
                sb.Clear();

                sb.AppendLine("^P1");                                               //one copy of each label
                sb.AppendLine("^L");                                                //begin picture

                var maxY = 399;

                sb.AppendLine($"Lo,{0},{yyy},{399},{yyy + 20}");
                sb.AppendLine($"Lo,{0},{maxY - 20},{399},{maxY}");
                sb.AppendLine($"Lo,{0},{yyy},{20},{maxY}");
                sb.AppendLine($"Lo,{399 - 20},{yyy},{399},{maxY}");

                BldStrCenter(sb, CONST.FONT_AD, 0, 399, 22, $"Vertical = {prtr.VerticalAlign}");
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, 53, "DECREASE moves DOWN");
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, 75, "INCREASE moves UP");

                var l = 28;
                // ht starts at 170 and moves up 8 dots when the extra hint prints; for example,
                // horiz 3 puts the lines at 162, 193 and 215, while horiz 0 puts them at 170 and
                // 201.
                var ht = 170;

                if (horiz > 0) ht -= 8;

                var x = 31;
                BldStrLfAlign(sb, CONST.FONT_AD, l, ht, $"Horizontal = {horiz}");
                var yy = ht + x;
                if (horiz > 0)
                {
                    BldStrLfAlign(sb, CONST.FONT_AB, l, yy, "DECREASE moves LEFT");
                    yy += 22;
                }
                BldStrLfAlign(sb, CONST.FONT_AB, l, yy, "INCREASE moves RIGHT");
                BldStrCenter(sb, CONST.FONT_AA, 0, 399, maxY - 43, "TIP: Peel label; view against non-white background");
            }
            else
            {
                // Same unrotation as the continuous branch, recorded in the shared flag.
                if (pv.IsRotationEn)
                {
                    SendPrtCmd("^XSET,ROTATION,0", prtr.Name);
                    pv.IsRotationEn = false;
                }    //unrotate the printer

                sb.AppendLine("^XSETCUT,DOUBLECUT,0");
                // Across-gap mode is likewise switched off on the device and remembered in the
                // shared flag.
                if (pv.IsAcrossgapEn)
                {
                    SendPrtCmd("^XSET,ACROSSGAP,0", prtr.Name);
                    pv.IsAcrossgapEn = false;
                }
                sb.AppendLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "^Q{0:F1},{1:F1},2+", CONST.PERF_SEG_MM, CONST.PERF_BLACK_MM)); //label height = one full perf segment; black mark length
                sb.AppendLine("^W50");                                          //label width 50mm (400 dots)
                sb.AppendLine(String.Format("^H{0}", prtr.Darkness));           //darkness
                sb.AppendLine(String.Format("^S{0}", prtr.Speed));              //speed
                sb.AppendLine(String.Format("^R{0}", horiz));                   //offset
                sb.AppendLine("~Q" + voffset);                                  //vertical offset
                sb.AppendLine("^P1");                                           //one copy of each label
                sb.AppendLine("^L");                                            //begin picture
                // yh centres the three text lines in one perforated segment: half the segment
                // height less 46 dots.
                var yh = (CONST.PERF_SEG_DOTS / 2) - 37 - 9;
                // The perforated sample prints three pieces: the horizontal settings, a bordered
                // frame, then the vertical settings.
                BldStrCenter(sb, CONST.FONT_AD, 0, 399, yh, $"Horizontal = {horiz}");      //yh
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, yh + 31, "DECREASE moves LEFT");   //yh + 31
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, yh + 31 + 22, "INCREASE moves RIGHT"); //yh + 31 + 22
                sb.AppendLine("E");                                             //end pic, print one label
                SendPrtCmd(sb.ToString(), prtr.Name);                           //send printer instructions
                sb.Clear();

                sb.AppendLine("^P1");                                           //one copy of each label
                sb.AppendLine("^L");                                            //begin picture
                // The frame fills one segment, from dot 0 to PERF_SEG_DOTS - 1.
                var maxy = CONST.PERF_SEG_DOTS - 1;
                sb.AppendLine($"Lo,{0},{yyy},{399},{yyy + 20}");
                sb.AppendLine($"Lo,{0},{maxy - 20},{399},{maxy}");
                sb.AppendLine($"Lo,{0},{yyy},{20},{maxy}");
                sb.AppendLine($"Lo,{399 - 20},{yyy},{399},{maxy}");
                BldStrCenter(sb, CONST.FONT_AA, 0, 399, maxy - 43, "TIP: Peel label; view against non-white background");
                sb.AppendLine("E");                                             //end pic, print one label
                SendPrtCmd(sb.ToString(), prtr.Name);                           //send printer instructions
                sb.Clear();

                // The third piece is left open here; its E and send come from the lines after the
                // branches.
                sb.AppendLine("^P1");                                           //one copy of each label
                sb.AppendLine("^L");                                            //begin picture
                BldStrCenter(sb, CONST.FONT_AD, 0, 399, yh, $"Vertical = {prtr.VerticalAlign}"); //yh
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, yh + 31, "DECREASE moves DOWN");      //yh + 31
                BldStrCenter(sb, CONST.FONT_AB, 0, 399, yh + 31 + 22, "INCREASE moves UP");  //yh + 31 + 22
            }
            // Closes and sends the last piece for whichever branch ran.
            sb.AppendLine("E");                                             //end pic, print one label
            SendPrtCmd(sb.ToString(), prtr.Name);                           //send printer instructions
        }

        /// <summary>print a compact prep label</summary>
        /// <param name="label">specifications for label to be printed</param>
        /// <param name="printQty">print quantity</param>
        internal static void PrintPrepCompact(PrepLabel label, int printQty)
        {
            // Ends up holding either a short reprint command or the full setup plus picture.
            var mode = string.Empty;
            var sb = new StringBuilder(512);
            var isDirectLabel = label.TargetPaper == PaperType.DirectThermal ||
                label.TargetPaper == PaperType.DirectThermalRp40 ||
                label.TargetPaper == PaperType.DirectThermalRp50;
            var isPerfLabel = label.TargetPaper == PaperType.Perforated ||
                label.TargetPaper == PaperType.PerforatedRp40 ||
                label.TargetPaper == PaperType.PerforatedRp50;

            var pv = GetPrinterVars(label.TargetPaper);
            pv.IsPrevLabelGngPort = false;

            // The comparison runs before PrevLabel is replaced, so each call compares with the
            // label from the call before it.
            var samelabel = label.IsCopyOf(pv.PrevLabel);
            pv.PrevLabel = label;                               //update the previously printed label info

            // ~P with the quantity reprints the image the printer already holds; for example, a
            // quantity of 3 sends ~P3.
            if (samelabel)
                mode = string.Format("~P{0}", printQty);        //quick print existing image
            else                                                //print a new image
            {
                int length;
                int x1stCol = 0, lo_ht = 0, hi_ht = 0, lo_wd = 0, hi_wd = 0;
                double perfSegPerLabel = 0.0;

                //perform a text flow to determine length of the label
                var largeText = string.IsNullOrWhiteSpace(label.Title) == true;
                // Direct thermal labels have a fixed 400-dot print area, so the content is
                // measured from y 0 before deciding whether to centre it or print a notice
                // instead.
                if (isDirectLabel)
                {
                    var yt = 0;
                    if (largeText)
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, CONST.EMPTY_HEADER_PORT, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    else
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, label.Title, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    // BldPrepCompact returns the content length in dots; this first pass is thrown
                    // away by the Clear below.
                    length = BldPrepCompact(sb, label, yt);
                    sb.Clear();

                    // Content taller than 400 dots is replaced by a notice page, which prints once
                    // whatever quantity was asked.
                    if (length > 400)
                    {
                        yt = 112;
                        BldStrCenter(sb, CONST.FONT_ATD22, 0, 399, yt, "Print Area Exceeded");
                        yt += 32;
                        var s = "Reduce label content or use\r\ncontinuous label paper.\r\n \r\n \r\nContact us for assistance:\r\nlabelsupport.example\r\n555.010.0199";
                        BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_AB, 0, 399, yt, s, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                        printQty = 1;           //don't print the label more than once
                    }
                    else
                    {
                        // Centres the content and lifts it 3 dots; for example, length 300 gives
                        // -3 + 50 = 47, with integer division dropping half dots.
                        yt = -3 + (400 - length) / 2;
                        if (largeText)
                            yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, CONST.EMPTY_HEADER_PORT, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                        else
                            yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, label.Title, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                        BldPrepCompact(sb, label, yt);
                    }
                }
                else if (isPerfLabel)
                {
                    var yt = 0;
                    if (largeText)
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, CONST.EMPTY_HEADER_PORT, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    else
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, label.Title, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    length = BldPrepCompact(sb, label, yt);                         //perform text flow to determine length
                    // segCnt is the integer quotient plus one, so any length from 0 up to
                    // PERF_SEG_DOTS - 1 uses one segment.
                    var segCnt = 1 + length / CONST.PERF_SEG_DOTS;                  //number of perf segments needed
                    // Stored in the shared state so later calls on this paper type know how many
                    // segments the last label used.
                    pv.PrevPerfSegCnt = segCnt;                                     //update the perf segment count
                    // The label length in millimetres that is passed to the printer setup.
                    perfSegPerLabel = segCnt * CONST.PERF_SEG_MM;                   //actual length on label
                    pv.IsPrevLabelGngPort = false;
                    // Half the unused dots go above the content, shifted up 3 dots. With fewer than
                    // 6 unused dots the result is negative, e.g. length 227 in one segment gives -3.
                    var yo = -3 + (segCnt * CONST.PERF_SEG_DOTS - length) / 2;      //offset to center the content
                    sb.Clear();
                    if (largeText)
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yo, CONST.EMPTY_HEADER_PORT, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    else
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yo, label.Title, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    BldPrepCompact(sb, label, yt);                                  //actual composition with proper offset
                }
                else
                {
                    // Continuous paper has no fixed length: content starts 8 dots down, or 18 with
                    // the placeholder header, and the label is as long as the content.
                    var yt = 8;
                    if (largeText)
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt+10, CONST.EMPTY_HEADER_PORT, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    else
                        yt = BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, yt, label.Title, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                    // The body starts 7 dots below where the title ended.
                    length = BldPrepCompact(sb, label, yt + 7);
                    // Converts dots to millimetres at 8 dots per mm (400 dots across 50 mm); for
                    // example, 240 dots give 30.0.
                    perfSegPerLabel = length / 8.0;
                }
                sb.AppendLine("E");                                      //end pic, print label
                //
                var sbt = new StringBuilder(256);
                // Setup is built in its own builder because the label length is only known after
                // layout.
                BldPrinterSetup(sbt, printQty, perfSegPerLabel, label.TargetPrinter, false, 0);
                sb.Insert(0, sbt.ToString());                           //add printer setup BEFORE picture
                mode = sb.ToString();
            }
            // TargetPrinter may be null, in which case a null name is passed to SendPrtCmd.
            SendPrtCmd(mode, label.TargetPrinter?.Name);                //send printer instructions
        }

        /// <summary>print a full size prep label</summary>
        /// <param name="label">specifications for label to be printed</param>
        /// <param name="printQty">print quantity</param>
        internal static void PrintPrepLarge(PrepLargeLabel label, int printQty)
        {
            var mode = string.Empty;
            var sb = new StringBuilder(512);
            var isDirectLabel = label.TargetPaper == PaperType.DirectThermal ||
                label.TargetPaper == PaperType.DirectThermalRp40 ||
                label.TargetPaper == PaperType.DirectThermalRp50;
            var isPerfLabel = label.TargetPaper == PaperType.Perforated ||
                label.TargetPaper == PaperType.PerforatedRp40 ||
                label.TargetPaper == PaperType.PerforatedRp50;

            var pv = GetPrinterVars(label.TargetPaper);
            pv.IsPrevLabelGngPort = false;

            var samelabel = label.IsCopyOf(pv.PrevLabel);
            // A clone of the label is stored rather than the caller's object.
            pv.PrevLabel = label.Clone();                           //update the previously printed label info

            if (samelabel)
                mode = string.Format("~P{0}", printQty);            //quick print existing image
            else                                                    //print a new image
            {
                int length;
                int x1stCol = 0, lo_ht = 0, hi_ht = 0, lo_wd = 0, hi_wd = 0;
                double perfSegPerLabel = 0.0;

                // The full size layout has no separate title pass; BldPrepLarge measures and draws
                // everything from the given y.
                if (isDirectLabel)
                {
                    length = BldPrepLarge(sb, label, 0);
                    sb.Clear();

                    if (length > 400)
                    {
                        var yt = 112;
                        BldStrCenter(sb, CONST.FONT_ATD22, 0, 399, yt, "Print Area Exceeded");
                        yt += 32;
                        var s = "Reduce label content or use\r\ncontinuous label paper.\r\n \r\n \r\nContact us for assistance:\r\nlabelsupport.example\r\n555.010.0199";
                        BldStrMultiLine(sb, TextAlign.Center, CONST.FONT_AB, 0, 399, yt, s, ref lo_ht, ref hi_ht, ref lo_wd, ref hi_wd, out x1stCol);
                        printQty = 1;               //don't print it more than once
                    }
                    else
                    {
                        // Centres the content and lifts it 3 dots only when more than 3 dots
                        // remain; for example, length 380 gives 10 then 7, while 396 gives 2 and
                        // stays at 2.
                        var y = (400 - length) / 2;
                        if (y > 3) y -= 3;
                        BldPrepLarge(sb, label, y);
                    }
                }
                else if (isPerfLabel)
                {
                    length = BldPrepLarge(sb, label, 0);                            //perform text flow to determine length
                    // As with compact labels, any length below PERF_SEG_DOTS fits one segment.
                    var segCnt = 1 + length / CONST.PERF_SEG_DOTS;                  //number of perf segments needed
                    pv.PrevPerfSegCnt = segCnt;                                     //update the perf segment count
                    perfSegPerLabel = segCnt * CONST.PERF_SEG_MM;                   //actual length on label
                    pv.IsPrevLabelGngPort = false;
                    // Same centring as the compact label, but lifted 2 dots instead of 3.
                    var y = -2 + (segCnt * CONST.PERF_SEG_DOTS - length) / 2;       //offset to center the content
                    sb.Clear();
                    BldPrepLarge(sb, label, y);                                     //actual composition with proper offset
                }
                else
                {
                    // Continuous content starts 8 dots down, and the returned length becomes the
                    // label length in mm at 8 dots per mm.
                    length = BldPrepLarge(sb, label, 8);
                    perfSegPerLabel = length / 8.0;
                }
                //
                sb.AppendLine("E");                                      //end pic, print label
                //
                var sbt = new StringBuilder(256);
                // Setup is built separately because the label length is only known once layout has
                // run.
                BldPrinterSetup(sbt, printQty, perfSegPerLabel, label.TargetPrinter, false, 0);
                sb.Insert(0, sbt.ToString());                           //add printer setup BEFORE picture
                mode = sb.ToString();
            }
            SendPrtCmd(mode, label.TargetPrinter?.Name);                //send printer instructions
        }
    }
}
