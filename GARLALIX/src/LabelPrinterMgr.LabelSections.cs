using System;
using System.Globalization;
using System.Text;
using BRADEVAN;

namespace GARLALIX
{
    internal partial class LabelPrinterMgr
    {
        /// <summary>
        /// Composes the body of a compact prep label below its title (dates, preparer, footnote,
        /// address) from y and returns the y after the last line, which is the label length.
        /// </summary>
        private static int BldPrepCompact(StringBuilder builder, PrepLabel label, int y)
        {
            y = BldLabelDates(builder, label, label.HighlightUseBy, null, false, 8, 391, y + 4);
            if (!string.IsNullOrWhiteSpace(label.PreppedBy))
            {
                BldStrCenter(builder, CONST.FONT_AB, 0, 399, y, "BY: " + label.PreppedBy);
                y += CONST.HEIGHT_AB + 1;
            }
            return BldPrepFoot(builder, label.Footnote, label.FootnoteAlign, label.InclLocAddress, y);
        }

        /// <summary>
        /// Composes a whole full-size prep label from y (title, price, SKU, dates, tagged preparer,
        /// footnote, address) and returns the y after the last line.
        /// </summary>
        private static int BldPrepLarge(StringBuilder builder, PrepLargeLabel label, int y)
        {
            int a = 0, b = 0, c = 0, d = 0;
            if (!string.IsNullOrWhiteSpace(label.Title))
                y = 4 + BldStrMultiLine(builder, TextAlign.Center, CONST.FONT_ATB40B, 0, 399, y, label.Title, ref a, ref b, ref c, ref d, out int cnt);
            y = BldPriceSku(builder, label.Price, label.SKU, 0, 399, y);
            y = BldLabelDates(builder, label, label.HighlightUseBy, label.UseByTag, false, 8, 391, y);
            if (!string.IsNullOrWhiteSpace(label.PreppedBy))
            {
                PrintFont font = label.PrepByLgFont ? CONST.FONT_ATD22 : CONST.FONT_AB;
                string tag = string.IsNullOrWhiteSpace(label.PrepByTag) ? "BY" : label.PrepByTag.Trim();
                BldStrCenter(builder, font, 0, 399, y, tag + ": " + label.PreppedBy);
                y += font.lineHeight + 2;
            }
            return BldPrepFoot(builder, label.Footnote, label.FootnoteAlign, label.InclLocAddress, y);
        }

        /// <summary>
        /// Composes the head of a portrait grab-n-go label from y and returns the y after it.
        /// </summary>
        private static int BldGngHead(StringBuilder builder, ComboLabel label, int y)
        {
            return BldGngHeadAt(builder, label, 0, 399, y, CONST.EMPTY_HEADER_PORT);
        }

        /// <summary>
        /// Composes the head of a landscape grab-n-go label in the column before the nutrition
        /// facts, centred between the printable top and bottom rows.
        /// </summary>
        private static void BldGngLandHead(StringBuilder builder, ComboLabel label)
        {
            int span = BldGngHeadAt(new StringBuilder(), label, 10, 398, 0, CONST.EMPTY_HEADER_LAND);
            int top = CONST.Y_LAND_TOP_PRINTABLE_MARG + Math.Max(0, (CONST.Y_LAND_PRINTABLE_HEIGHT - span) / 2);
            BldGngHeadAt(builder, label, 10, 398, top, CONST.EMPTY_HEADER_LAND);
        }

        private static int BldGngHeadAt(StringBuilder builder, ComboLabel label, int xL, int xR, int y, string emptyHeader)
        {
            int a = 0, b = 0, c = 0, d = 0;
            string title = string.IsNullOrWhiteSpace(label.Title) ? emptyHeader : label.Title;
            y = 4 + BldStrMultiLine(builder, TextAlign.Center, CONST.FONT_ATB40B, xL, xR, y, title, ref a, ref b, ref c, ref d, out int cnt);
            y = BldPriceSku(builder, label.Price, label.SKU, xL, xR, y, true);
            if (!string.IsNullOrWhiteSpace(label.PreppedBy))
            {
                BldStrCenter(builder, CONST.FONT_AB, xL, xR, y, "BY: " + label.PreppedBy);
                y += CONST.HEIGHT_AB + 1;
            }
            return BldLabelDates(builder, label, label.HighlightUseBy, null, label.EnjoyThru, xL, xR, y);
        }

        /// <summary>
        /// With upcA (the grab-n-go head), a SKU of all digits and 11 or 12 long is a UPC-A code:
        /// a centred barcode (95 modules of 2 dots) 60 dots high with its digits below, 87 dots in
        /// all as CalcGngHeadVertSpan measures it. Any other SKU is printed as text.
        /// </summary>
        private static int BldPriceSku(StringBuilder builder, string price, string sku, int xL, int xR, int y, bool upcA = false)
        {
            int a = 0, b = 0, c = 0, d = 0;
            if (!string.IsNullOrWhiteSpace(price))
                y = 4 + BldStrMultiLine(builder, TextAlign.Center, CONST.FONT_ATD27, xL, xR, y, price.Trim(), ref a, ref b, ref c, ref d, out int cnt);
            if (upcA && long.TryParse(sku, out _) && sku.Length >= 11 && sku.Length <= 12)
            {
                builder.AppendLine(string.Format("BE,{0},{1},2,4,60,0,1,{2}", (xL + xR - 190) / 2, y, sku));
                y += 87;
            }
            else if (!string.IsNullOrWhiteSpace(sku))
            {
                BldStrCenter(builder, CONST.FONT_AB, xL, xR, y, "SKU " + sku.Trim());
                y += CONST.HEIGHT_AB + 4;
            }
            return y;
        }

        /// <summary>
        /// Prints when the food was prepared and, when it has a shelf life or is marked enjoy-thru,
        /// the date it is good until, with a line for when it was made before a use-by of the
        /// manufactured focuses; a highlighted use-by is printed large inside a box.
        /// </summary>
        private static int BldLabelDates(StringBuilder builder, PntLabel label, bool highlight, string useByTag, bool enjoyThru, int xL, int xR, int y)
        {
            UseByFocus focus = ResolvePrepFocus(label);
            bool manufac = focus == UseByFocus.ManufacJustNow || focus == UseByFocus.ManufacOnOrg || focus == UseByFocus.ManufacDayTime;
            string prepOn = FormatLabelDate(label.PreppedOn, focus == UseByFocus.ManufacOnOrg ? UseByFocus.Days : UseByFocus.Both);
            BldStrCenter(builder, CONST.FONT_AB, xL, xR, y, "PREP: " + prepOn);
            y += CONST.HEIGHT_AB + 1;
            if (!enjoyThru && label.LifeMonths <= 0 && label.LifeDays <= 0 && label.LifeHours <= 0)
                return y;
            if (manufac && !enjoyThru)
            {
                BldStrCenter(builder, CONST.FONT_AB, xL, xR, y, "MADE: " + prepOn);
                y += CONST.HEIGHT_AB + 1;
            }

            DateTime useBy = label.PreppedOn.AddMonths(label.LifeMonths).AddDays(label.LifeDays).AddHours(label.LifeHours);
            string tag = enjoyThru ? "ENJOY THRU" : string.IsNullOrWhiteSpace(useByTag) ? "USE BY" : useByTag.Trim();
            string text = tag + ": " + FormatLabelDate(useBy, focus);
            if (!highlight)
            {
                BldStrCenter(builder, CONST.FONT_AB, xL, xR, y, text);
                return y + CONST.HEIGHT_AB + 1;
            }
            y += 3;
            BldStrCenter(builder, CONST.FONT_ATD27, xL, xR, y + 6, text);
            builder.AppendLine(string.Format("R{0},{1},{2},{3},3,3", xL, y, xR, y + CONST.HEIGHT_ATD27 + 12));
            return y + CONST.HEIGHT_ATD27 + 16;
        }

        private static string FormatLabelDate(DateTime date, UseByFocus focus)
        {
            string format;
            switch (focus)
            {
                case UseByFocus.Day:
                    format = "ddd MM/dd";
                    break;
                case UseByFocus.Hours:
                    format = "ddd h:mm tt";
                    break;
                case UseByFocus.Both:
                case UseByFocus.ManufacJustNow:
                case UseByFocus.ManufacDayTime:
                    format = "ddd MM/dd h:mm tt";
                    break;
                default:
                    format = "MM/dd/yy";
                    break;
            }
            return date.ToString(format, CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        private static int BldPrepFoot(StringBuilder builder, string footnote, TextAlign align, bool inclLocAddress, int y)
        {
            int a = 0, b = 0, c = 0, d = 0, cnt;
            if (!string.IsNullOrWhiteSpace(footnote))
                y = BldStrMultiLine(builder, align, CONST.FONT_AB, 8, 391, y + 2, footnote, ref a, ref b, ref c, ref d, out cnt);
            if (inclLocAddress)
            {
                Configuration config = Repository.Instance.Configuration;
                if (!string.IsNullOrWhiteSpace(config.Location) || !string.IsNullOrWhiteSpace(config.Address1) || !string.IsNullOrWhiteSpace(config.Address2))
                    y = BldLocationInfo(builder, y + 2, CONST.FONT_AA, 8, 391, ref a, ref b, ref c, ref d, out cnt);
            }
            return y;
        }

        /// <summary>
        /// Asks the printer for its firmware; success is false when it gives no answer. The answer
        /// names the model and ends with the version, as in "EZ120 V1.140".
        /// </summary>
        internal static void GetPrinterFwVer(BRADEVAN.Printer prtr, out bool success, out PrinterModel model, out string ver)
        {
            ConnectPrinter(prtr.Name);
            Printer.Command.Send("~V");
            string resp = Printer.Command.Read()?.Trim();
            DisconnectPrinter();

            success = !string.IsNullOrEmpty(resp);
            model = success && resp.IndexOf("EZ", StringComparison.OrdinalIgnoreCase) >= 0 ? PrinterModel.Ezpl : PrinterModel.NotTsc;
            int v = success ? resp.LastIndexOf('V') : -1;
            ver = v >= 0 ? resp.Substring(v + 1).Trim() : string.Empty;
        }
    }
}
