/*
 * Draws a fixed two-page printable temperature report with WPF drawing calls: page 1 is a weekly
 * recording grid of morning and afternoon readings per product, page 2 an action log of the
 * readings that were out of range. GetPage ignores the page number it is given and draws the page
 * that the currentPage field points at, so the first page must be requested before the second;
 * PaginateData resets the cursor to page 1. While page 1 draws, GetTempInfo picks one morning and
 * one afternoon reading per product for each weekday column, and the event number of each
 * non-empty out-of-range reading is added to outOfRangeEventNums. Page 2 looks those numbers up
 * again in eventData and traces the follow-up readings that share their event group (EventNum /
 * 100). BuildTempValue and GetInitials format the values that both pages print.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using BRADEVAN;
using System.Linq;
using System.Collections.Generic;

namespace GARLALIX
{
    /// <summary>
    /// Supplies pages to WPF printing as a DocumentPaginator. All sizes are device-independent
    /// units of 1/96 inch, and a few positions on page 1, such as the starburst and its caption,
    /// are fixed numbers rather than values derived from the page size.
    /// </summary>
    internal class SubwayReportPaginator : DocumentPaginator
    {
        /// <summary>
        /// Event numbers of out-of-range readings, collected while page 1 is drawn and read by page
        /// 2, which turns at most the first 14 into action-log rows. The 240 is only an initial
        /// capacity, and the list grows past it if needed.
        /// </summary>
        private List<long> outOfRangeEventNums = new List<long>(20 * 12);   // 240
        private Typeface typeface;
        /// <summary>
        /// Default size for every GetFormattedText call that takes no size. It is set to 9.5 in the
        /// constructor and overwritten to 12 when page 2 is drawn, so every default-size text drawn
        /// after that uses 12.
        /// </summary>
        private double fontSize;
        /// <summary>
        /// Left and right page margin. Grids run from margin to pageSize.Width - margin, so their
        /// total width is the page width minus twice this value.
        /// </summary>
        private double margin;
        private string franchiseNumber;
        /// <summary>
        /// Colours for drawn readings: dark green for an in-range value and crimson (also bold) for
        /// an out-of-range one. The dark blue brush is also used for the week-ending date, not only
        /// the franchise number.
        /// </summary>
        private Brush inRangeBrush = Brushes.DarkGreen;
        private Brush outOfRangeBrush = Brushes.Crimson;
        private Brush franchiseNumberBrush = Brushes.DarkBlue;
        /// <summary>
        /// Supplies TempUnits, a character that is printed in both titles and compared with 'F' to
        /// choose Fahrenheit, and TempRes, the number of decimals (0 to 2) that BuildTempValue
        /// prints.
        /// </summary>
        private ViewSettings settings;
        /// <summary>
        /// Page cursor that GetPage switches on: 1 draws the recording grid and then moves to 2.
        /// Case 2 does not change it, so every later call draws page 2 until PaginateData runs
        /// again.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Selector values for GetTempInfo. SANDWICH_UNIT picks the 15-product dictionary for items
        /// 0 to 14, and any other value picks the 5-product dictionary for items 15 to 19.
        /// </summary>
        private const byte SANDWICH_UNIT = 0;
        private const byte EQUIP_UNIT = 1;
        /// <summary>
        /// Raw events for the report. The sequence is filtered again for every weekday column,
        /// twice per column (once for each unit), and once more on page 2, so it is enumerated many
        /// times.
        /// </summary>
        private IEnumerable<TTEvent> eventData;
        /// <summary>
        /// Any date in the reported week. Both pages print FirstDayOfFiscalWeek() of it plus six
        /// days as the week-ending date.
        /// </summary>
        private DateTime refDate;
        private IEnumerable<FoodItem> subwayItems;
        private int pageCount;
        private Size pageSize;

        /// <summary>
        /// Stores the layout inputs, sets the default text size to 9.5 and captures the product
        /// list. No page is drawn here. PaginateData only sets the page count and the page cursor.
        /// </summary>
        public SubwayReportPaginator(Typeface typeface, double margin, string franchiseNumber, Size pageSize, ViewSettings settings, IEnumerable<TTEvent> eventData, DateTime refDate)
        {
            this.typeface = typeface;
            this.fontSize = 9.5;
            this.margin = margin;
            this.pageSize = pageSize;
            // A null franchise number becomes an empty string, so the header prints a blank value
            // instead of failing.
            this.franchiseNumber = (franchiseNumber == null) ? "" : franchiseNumber;
            this.settings = settings;
            this.eventData = eventData;
            this.refDate = refDate;
            // Take is deferred, so each ElementAt call below walks Repository.Instance.Items again
            // from the start. Both pages and both dictionary builders read indexes 0 to 19, so
            // this sequence must yield at least 20 items, or ElementAt throws
            // ArgumentOutOfRangeException.
            subwayItems = Repository.Instance.Items.Take(TempTaking.SUBWAY_REPORT_ITEM_COUNT);
            this.PaginateData();
        }

        /// <summary>
        /// Always 2 once PaginateData has run, which both the constructor and the PageSize setter
        /// do.
        /// </summary>
        public override int PageCount
        {
            get { return pageCount; }
        }

        public override Size PageSize
        {
            get { return pageSize; }
            // A new page size also resets the cursor to page 1. Positions are computed from
            // pageSize each time a page is drawn, so nothing else needs to be redone.
            set
            {
                pageSize = value;
                this.PaginateData();
            }
        }

        /// <summary>
        /// The page count is fixed at 2 and known before any page is drawn, so it is reported as
        /// final straight away.
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        /// <summary>
        /// Draws one page into a DrawingVisual and wraps it as a DocumentPage. The pageNumber
        /// argument is not read: the page is chosen by currentPage, and drawing page 1 advances it
        /// to 2. Page 2 lists only what page 1 collected in outOfRangeEventNums, so page 1 must be
        /// drawn first.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();
            FormattedText text;
            // Both pages start drawing 31.68 units from the top, which is 0.33 inch at 96 units
            // per inch.
            Point point = new Point(this.margin, 31.68);
            Typeface boldTypeface = new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

            // Case 1 draws the recording grid and case 2 the action log. Any other cursor value
            // draws nothing, which leaves a blank page of PageSize.
            switch (currentPage)
            {
                case 1:
                    // Title at size 18. The next call shrinks 4 characters from index 31 to size
                    // 16. For units 'F' the title text "Food Temperature Recording Log (°F)" has
                    // "(" at index 31, so exactly "(°F)" is drawn smaller.
                    text = GetFormattedText("Food Temperature Recording Log (°" + settings.TempUnits + ")", new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 18);
                    text.SetFontSize(16, 31, 4);
                    // Title banner spanning the printable width and 3 units taller than the title
                    // text. The colour alpha of 150 out of 255 makes the fill partly see-through.
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 192, 218)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, pageSize.Width - margin * 2, text.Height + 3));
                    // Centres the title horizontally on the whole page; (pageSize.Width -
                    // text.Width) / 2 is the centring rule used for each centred line on both
                    // pages.
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += 1;
                    dc.DrawText(text, point);

                    // Top of the header block: the title's top (31.68 + 1), plus the title height,
                    // plus the 3-unit banner padding, plus a 5-unit gap.
                    double y = point.Y + text.Height + 3 + 5;
                    // The day-name header starts 41 units below the header block, which leaves
                    // room for the franchise and week-ending lines and the three centred guidance
                    // lines beside them.
                    double gridTop = y + 41;
                    double unitWidth = 36.48;
                    double productWidth = 86.4;
                    // The width left after both margins and the unit and product columns is split
                    // into 14 reading columns, two per weekday (morning, then afternoon). Example:
                    // width 1056 and margin 48 give (1056 - 96 - 36.48 - 86.4) / 14 = 59.79 units
                    // per column.
                    double tempWidth = (pageSize.Width - margin * 2 - unitWidth - productWidth) / 14;
                    double rowHeight = 16;
                    double tempRowHeight = 21;
                    // 16 rows of 21 units, 336 in total: one row for the time header and 15
                    // product rows.
                    double gridHeight = tempRowHeight * 16;
                    // Bottom of the whole grid block: the 16-unit day-name row, the 336-unit body,
                    // the 21-unit initials row and an 8-unit gap. The first guidance sentence
                    // starts here.
                    double gridBottom = gridTop + rowHeight + gridHeight + tempRowHeight + 8;
                    double actionLogRowHeight = 25;
                    double margin1 = 5;
                    double rotatePathWidth = 12;
                    double rotatePathHeight = 10;

                    // Each label is right-aligned so it ends margin1 units before the product
                    // column's right edge, and its value starts exactly at that edge.
                    text = GetFormattedText("Franchise #:", new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSize + 1);
                    point.X = this.margin + unitWidth + productWidth - text.Width - margin1;
                    point.Y = y;
                    dc.DrawText(text, point);
                    text = GetFormattedText(franchiseNumber, new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSize + 3, franchiseNumberBrush);
                    point.X = this.margin + unitWidth + productWidth;
                    // The value is one size step larger than its label, so it is nudged up to
                    // share the label's baseline more closely.
                    point.Y -= 1;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Week Ending Date*:", new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSize + 1);
                    point.X = this.margin + unitWidth + productWidth - text.Width - margin1;
                    point.Y += text.Height + 10;
                    dc.DrawText(text, point);
                    // Week-ending date: six days after the first day of the fiscal week that
                    // contains refDate, printed in the current culture's short date format.
                    DateTime periodEndDate = refDate.FirstDayOfFiscalWeek().AddDays(6);
                    text = GetFormattedText(periodEndDate.ToShortDateString(), new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSize + 3, franchiseNumberBrush);
                    point.X = this.margin + unitWidth + productWidth;
                    point.Y -= 2;
                    dc.DrawText(text, point);

                    // The instruction block is centred on the page and starts at the same height
                    // as the franchise line to its left.
                    text = GetFormattedText("Record the temperature for each product and your initials", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y = y;
                    dc.DrawText(text, point);
                    // The full sentence is formatted only to measure its width for centring. The
                    // bold "Cold: " label and the rest of the sentence are then drawn separately
                    // at that position, with a 2-unit gap between them.
                    text = GetFormattedText("Cold: 33°– 41°F (1°– 5°C) with an ideal holding temperature of 34°– 37°F (1°– 2°C)");
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height + 1;
                    text = GetFormattedText("Cold: ", boldTypeface);
                    dc.DrawText(text, point);
                    point.X = point.X + text.Width + 2;
                    text = GetFormattedText("33°- 41°F (1°- 5°C) with an ideal holding temperature of 34°- 37°F (1°- 2°C)");
                    dc.DrawText(text, point);
                    text = GetFormattedText("Hot: 140°– 165°F (60°– 74°C) with an ideal holding temperature of 140°– 155°F (60°– 69°C)");
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    text = GetFormattedText("Hot: ", boldTypeface);
                    dc.DrawText(text, point);
                    point.X = point.X + text.Width + 2;
                    text = GetFormattedText("140°- 165°F (60°- 74°C) with an ideal holding temperature of 140°- 155°F (60°- 69°C)");
                    dc.DrawText(text, point);

                    // Seven day-name boxes, each two reading columns wide, cover the 14 reading
                    // columns above the grid.
                    point.X = this.margin + unitWidth + productWidth;
                    point.Y = gridTop;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 197, 217, 241)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth * 2, rowHeight));
                    for (int i = 0; i < 6; i++)
                    {
                        point.X += tempWidth * 2;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 197, 217, 241)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth * 2, rowHeight));
                    }
                    // Day names are centred in their two-column box at offsets of 0, 2, 4 … 12
                    // columns. Their Wednesday-to-Tuesday order matches the daysInWeek array that
                    // fills the columns below.
                    text = GetFormattedText("Wednesday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 2 - text.Width) / 2;
                    point.Y = point.Y + 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Thursday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 2) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Friday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 4) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Saturday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 6) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Sunday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 8) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Monday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 10) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Tuesday", boldTypeface);
                    point.X = this.margin + unitWidth + productWidth + (tempWidth * 12) + (tempWidth * 2 - text.Width) / 2;
                    dc.DrawText(text, point);

                    // The starburst outline is parsed from XAML text at draw time, and only the
                    // geometry in its Data property is drawn.
                    Path path = (Path)global::System.Windows.Markup.XamlReader.Parse(
@"<Path xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Data='M53.339608,0.5 L79.499827,22.022842 93.5,5.0230001 102.5,21.023 128.5,9.023 118.5,33.023 147.5,31.023 128.5,44.023 163.5,61.023 127.5,60.023 136.5,74.023 118.5,73.023 130.5,93.023 94.377876,78.951776 82.316982,88.00761 69.256088,75.936548 56.195195,82.982233 47,72 18,78 31.183461,60.456098 3.5000001,51.023 23.5,42.023 0.5,24.023 37,28
22.5,10.023 55.261758,17.596446 z'/>"
                        );
                    // The translation is pushed first and the scale second, so the shape is shrunk
                    // to 88% in its own coordinates and then moved to (799, 32). The two Pops
                    // remove both transforms before anything else is drawn.
                    dc.PushTransform(new TranslateTransform(799, 32));
                    dc.PushTransform(new ScaleTransform(.88, .88));
                    dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 180, 60)), new Pen(Brushes.Black, 1), path.Data);
                    dc.Pop();
                    dc.Pop();
                    // The caption over the starburst uses fixed coordinates, and each line steps
                    // down 8.6 units, with small horizontal nudges to roughly centre each line.
                    text = GetFormattedText("Temperature", boldTypeface);
                    point.X = 842;
                    point.Y = 54;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Danger Zone between", boldTypeface);
                    point.X -= 20;
                    point.Y += 8.6;
                    dc.DrawText(text, point);
                    text = GetFormattedText("41° and 140°F", boldTypeface);
                    point.X += 18;
                    point.Y += 8.6;
                    dc.DrawText(text, point);
                    text = GetFormattedText("(5° and 60°C)", boldTypeface);
                    point.X += 1;
                    point.Y += 8.6;
                    dc.DrawText(text, point);

                    // Header row of the grid body: a blue product cell and 14 yellow cells. The
                    // time of the readings chosen for each column is printed in these cells later.
                    point.X = this.margin + unitWidth;
                    point.Y = gridTop + rowHeight;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 197, 217, 241)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, productWidth, tempRowHeight));
                    point.X += productWidth;
                    for (int i = 0; i < 14; i++)
                    {
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, tempRowHeight));
                        point.X += tempWidth;
                    }

                    // Body columns run the full 336-unit grid height. The unit column is filled
                    // yellow and stays one merged cell, because the row lines drawn later start at
                    // its right edge.
                    point.X = this.margin;
                    point.Y = gridTop + rowHeight;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, unitWidth, gridHeight));
                    point.X += unitWidth;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, productWidth, gridHeight));
                    point.X += productWidth;
                    // First reading column; the loop below adds the other 13, so 14 in total.
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, gridHeight));     // first column
                    for (int i = 0; i < 13; i++)    // remaining day columns
                    {
                        point.X += tempWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, gridHeight));
                    }

                    // "Sandwich Unit" is drawn rotated a quarter turn counter-clockwise about a
                    // point in the unit column, 7.5 rows of 21 below gridTop, so it reads bottom
                    // to top along the merged cell. The Pop removes the rotation so later drawing
                    // is upright.
                    point.X = 0;
                    point.Y = gridTop + (tempRowHeight * 7.5);
                    text = GetFormattedText("Sandwich Unit", boldTypeface);
                    text.SetFontSize(14);
                    dc.PushTransform(new RotateTransform(-90, this.margin + unitWidth / 4, gridTop + (tempRowHeight * 7.5)));
                    dc.DrawText(text, point);
                    dc.Pop();
                    text = GetFormattedText("Product", boldTypeface);
                    point.X = this.margin + unitWidth + (productWidth - text.Width) / 2;
                    point.Y = gridTop + rowHeight + 5;
                    dc.DrawText(text, point);

                    // Product names 0 to 14 go one per 21-unit row, starting one row below the
                    // header row, 3 units in from the product column's left edge. GetTempInfo
                    // later draws each product's readings in the same row order.
                    text = GetFormattedText(subwayItems.ElementAt(0).Name);
                    point.X = this.margin + unitWidth + 3;
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(1).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(2).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(3).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(4).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(5).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(6).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(7).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(8).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(9).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(10).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(11).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(12).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(13).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(14).Name);
                    point.Y += tempRowHeight;
                    dc.DrawText(text, point);

                    // The first line is the bottom of the header row, and 15 more follow at
                    // 21-unit steps, ending at the body bottom (gridTop + 16 + 336). This closes
                    // all 15 product rows from the unit column's right edge across to the right
                    // margin.
                    point.X = this.margin + unitWidth;
                    point.Y = gridTop + rowHeight + tempRowHeight;
                    dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    for (int i = 0; i < 15; i++)
                    {
                        point.Y += tempRowHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    }

                    // Green initials row directly under the grid body. The initials of whoever
                    // took each column's readings are drawn here.
                    point.X = this.margin;
                    point.Y = gridTop + rowHeight + gridHeight;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, unitWidth + productWidth, tempRowHeight));
                    point.X += unitWidth + productWidth;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, tempRowHeight));
                    for (int i = 0; i < 13; i++)
                    {
                        point.X += tempWidth;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, tempRowHeight));
                    }
                    // When the global settings require a PIN to log in, "PINs Enabled" is printed
                    // on two lines in the initials label cell, alongside the centred INITIALS
                    // label.
                    if (Repository.Instance.GlobalSettings.RequirePinToLogin)
                    {
                        text = GetFormattedText("PINs", typeface, fontSize - 1);
                        point.X = this.margin + 4;
                        point.Y = gridTop + rowHeight + gridHeight + 1;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Enabled", typeface, fontSize - 1);
                        point.Y += text.Height - 3;
                        dc.DrawText(text, point);
                    }
                    text = GetFormattedText("INITIALS", boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = gridTop + rowHeight + gridHeight + 5;
                    dc.DrawText(text, point);

                    double footerTop;
                    // Four bold guidance lines are centred one under another from gridBottom down.
                    // Their total height decides where the equipment block starts.
                    text = GetFormattedText("Rapidly head product to 165°F (74°C) in microwave before holding in food warmer. Stir product and probe in at least 3 different areas to confirm an even temperature of 165°F (74°C).", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y = gridBottom;
                    dc.DrawText(text, point);
                    text = GetFormattedText("All products placed in Sandwich Unit, Front Line and Back Line holding units must be between 33°– 41°F (1°– 5°C). These units are designed to maintain temperature, not decrease temperature.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("During the floor retarding stage, bread must reach 50°– 55°F (10°– 12°C) prior to placing into the proofer.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("When taking temperatures within the Walk-In Cooler and Freezer, for accurate results be sure to probe product that has been in each at least 24 hours.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);

                    // The equipment block starts 10 units below the last guidance line, so every
                    // later position on page 1 moves with the height of that text.
                    footerTop = point.Y + text.Height + 10;

                    point.X = this.margin;
                    point.Y = footerTop;
                    // Equipment block: five 25-unit rows, 125 units high, with a merged yellow
                    // label cell and 14 reading columns matching the grid above.
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, unitWidth + productWidth, actionLogRowHeight * 5));
                    point.X += unitWidth + productWidth;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, actionLogRowHeight * 5));
                    for (int i = 0; i < 13; i++)
                    {
                        point.X += tempWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, actionLogRowHeight * 5));
                    }

                    // Labels for products 15 to 19 are centred in the merged label cell. The first
                    // two rows take a second caption line, which is why their tops are 2 units
                    // lower than the single-line rows at +6.
                    text = GetFormattedText(subwayItems.ElementAt(15).Name + ":", boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Floor Retarding", boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y += text.Height - 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(16).Name, boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + actionLogRowHeight + 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Holding Unit", boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y += text.Height - 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(17).Name, boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + (actionLogRowHeight * 2) + 6;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(18).Name, boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + (actionLogRowHeight * 3) + 6;
                    dc.DrawText(text, point);
                    text = GetFormattedText(subwayItems.ElementAt(19).Name, boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + (actionLogRowHeight * 4) + 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("(Fresh Forward Only)", boldTypeface, fontSize - 1);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y += text.Height - 1;
                    dc.DrawText(text, point);

                    // Four lines split the 125-unit block into its five rows. The top and bottom
                    // edges come from the rectangles.
                    point.X = this.margin;
                    point.Y = footerTop + actionLogRowHeight;
                    dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    point.Y += actionLogRowHeight;
                    dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    point.Y += actionLogRowHeight;
                    dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    point.Y += actionLogRowHeight;
                    dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));

                    // Green initials row for the equipment block, at footerTop + 125.
                    point.X = this.margin;
                    point.Y = footerTop + (actionLogRowHeight * 5);
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, unitWidth + productWidth, actionLogRowHeight));
                    point.X += unitWidth + productWidth;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, actionLogRowHeight));
                    for (int i = 0; i < 13; i++)
                    {
                        point.X += tempWidth;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, tempWidth, actionLogRowHeight));
                    }

                    if (Repository.Instance.GlobalSettings.RequirePinToLogin)
                    {
                        text = GetFormattedText("PINs", typeface, fontSize - 1);
                        point.X = this.margin + 4;
                        point.Y = footerTop + (actionLogRowHeight * 5) + 4;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Enabled", typeface, fontSize - 1);
                        point.Y += text.Height - 3;
                        dc.DrawText(text, point);
                    }
                    text = GetFormattedText("INITIALS", boldTypeface);
                    point.X = this.margin + (unitWidth + productWidth - text.Width) / 2;
                    point.Y = footerTop + (actionLogRowHeight * 5) + 6;
                    dc.DrawText(text, point);

                    // Closing notes start 10 units below the six 25-unit rows (five equipment rows
                    // plus initials), that is at footerTop + 160, and are stacked by text height.
                    text = GetFormattedText("Temperatures must be recorded at least 2 times per day of all products listed on log. All products do not need to be temped during the same time frame if time is limited.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y = footerTop + (actionLogRowHeight * 6) + 10;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Temperatures of every product in the restaurant should be taken every two hours for consistent monitoring.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Temperatures should be recorded to the 1/10th of a degree (34.7, 42.8, 138.9) to ensure accuracy.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("To help avoid cross contamination, sanitize the probe stem before and after each insertion using alcohol wipes or an approved sanitizing solution and a clean cloth.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Refer to Operations Manual Chapter 10 for further guidelines.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("* The four most recent Temperature Recording & Action Logs must be kept in the restaurant for review.", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += text.Height;
                    dc.DrawText(text, point);

                    // The final line is boxed in the width of the label columns. The box height
                    // comes from the text at its starting size, and the text is shrunk to 9 before
                    // it is measured for centring.
                    text = GetFormattedText("Revised January 2018", boldTypeface);
                    point.Y += text.Height + 1;
                    point.X = margin;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, unitWidth + productWidth, text.Height));
                    text.SetFontSize(9);
                    point.X = margin + (unitWidth + productWidth - text.Width) / 2;
                    dc.DrawText(text, point);

                    // Target time for choosing the morning reading. An hour of 12 is read as
                    // midnight, so 12 with minute 30 gives 00:30, while 7 with minute 45 gives
                    // 07:45.
                    TimeSpan amTargetTime = new TimeSpan((Repository.Instance.GlobalSettings.SubwayAmTargetHour == 12 ? 0 : Repository.Instance.GlobalSettings.SubwayAmTargetHour), Repository.Instance.GlobalSettings.SubwayAmTargetMin, 0);
                    // Target time for choosing the afternoon reading. Hours other than 12 are
                    // shifted by 12, so 3 with minute 15 gives 15:15.
                    TimeSpan pmTargetTime = new TimeSpan((Repository.Instance.GlobalSettings.SubwayPmTargetHour == 12 ? 0 : Repository.Instance.GlobalSettings.SubwayPmTargetHour + 12), Repository.Instance.GlobalSettings.SubwayPmTargetMin, 0);
                    DayOfWeek[] daysInWeek = new DayOfWeek[] { DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday };
                    for (int i = 0; i < 7; i++)     // 7 days in the week = 7 columns
                    {
                        int currDay = i + i;    // Col 1 = 2, Col 2 = 4, etc.
                        // Events are matched by weekday only, not by date, so any events in
                        // eventData on the same weekday share a column. Only outcome codes 70, 10
                        // and 20 count as readings on this page.
                        List<TTEvent> currDayData = eventData.Where(
                            evt => evt.EventDateTime.DayOfWeek == daysInWeek[i] && (evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20)
                            ).ToList();

                        TimeSpan? amStartTime, pmStartTime;
                        string amInitials, pmInitials;
                        // Picks each sandwich-unit product's morning and afternoon reading for
                        // this day. The outs return the earliest chosen time of each half and the
                        // initials of whoever took that reading, or null when no product had a
                        // reading in that half.
                        Dictionary<string, TempInfo> firstShift = GetTempInfo(SANDWICH_UNIT, currDayData, amTargetTime, pmTargetTime, out amStartTime, out pmStartTime, out amInitials, out pmInitials);
                        // The morning column is filled only if at least one product had a morning
                        // reading. Otherwise the column stays empty and its event numbers are not
                        // collected.
                        if (amStartTime != null)
                        {
                            // The TimeSpan is added to today's date only so it can be formatted as
                            // a clock time. For example 07:45 prints as "7:45 AM".
                            DateTime col1Time = DateTime.Today;
                            col1Time = col1Time.Add(amStartTime.Value);
                            text = GetFormattedText(col1Time.ToString("h:mm tt"), boldTypeface, fontSize + 1);
                            // Morning column of day i is reading column 2i, with the text centred
                            // in it. Example: Friday (i = 2) lands in column 4, at tempWidth * 4
                            // right of the product column.
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + ((tempWidth - text.Width) / 2);
                            point.Y = gridTop + rowHeight + 5;
                            dc.DrawText(text, point);
                            // One row per dictionary key, each 21 units below the last, starting
                            // from the header row's text position. This puts each value against
                            // the product name drawn in the same order from items 0 to 14.
                            string[] firstShiftKeys = firstShift.Keys.ToArray();
                            foreach (var key in firstShiftKeys)
                            {
                                TempInfo ti = firstShift[key];
                                if (ti.AmInRange)
                                {
                                    text = GetFormattedText(ti.AmTemp, this.typeface, 12, inRangeBrush);
                                }
                                else
                                {
                                    // Out-of-range values are drawn bold crimson. A product with
                                    // no reading has an empty AmTemp and AmInRange false, so it
                                    // draws nothing visible and is not collected.
                                    text = GetFormattedText(ti.AmTemp, boldTypeface, 12, outOfRangeBrush);
                                    if (!String.IsNullOrEmpty(ti.AmTemp))   // Don't count this as a bad value if the product isn't in "Logging" status.
                                        outOfRangeEventNums.Add(ti.AmEventNum);
                                }
                                point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + ((tempWidth - text.Width) / 2);
                                point.Y += tempRowHeight;
                                dc.DrawText(text, point);
                            }
                            // After 15 product rows, one more 21-unit step lands in the initials
                            // row. Initials longer than 3 characters, such as an unsplit short
                            // name from GetInitials, are shrunk to size 10 to fit the column.
                            text = GetFormattedText(amInitials, typeface, 12);
                            if (amInitials != null && amInitials.Length > 3)
                                text.SetFontSize(10);
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + ((tempWidth - text.Width) / 2);
                            point.Y += tempRowHeight;
                            dc.DrawText(text, point);
                        }
                        // The afternoon column repeats the morning logic one reading column to the
                        // right (+ tempWidth), using the PM fields of the same dictionary.
                        if (pmStartTime != null)
                        {
                            DateTime col2Time = DateTime.Today;
                            col2Time = col2Time.Add(pmStartTime.Value);
                            text = GetFormattedText(col2Time.ToString("h:mm tt"), boldTypeface, fontSize + 1);
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + tempWidth + ((tempWidth - text.Width) / 2);
                            point.Y = gridTop + rowHeight + 5;
                            dc.DrawText(text, point);
                            string[] firstShiftKeys = firstShift.Keys.ToArray();
                            foreach (var key in firstShiftKeys)
                            {
                                TempInfo ti = firstShift[key];
                                if (ti.PmInRange)
                                {
                                    text = GetFormattedText(ti.PmTemp, this.typeface, 12, inRangeBrush);
                                }
                                else
                                {
                                    text = GetFormattedText(ti.PmTemp, boldTypeface, 12, outOfRangeBrush);
                                    if (!String.IsNullOrEmpty(ti.PmTemp))   // Don't count this as a bad value if the product isn't in "Logging" status.
                                        outOfRangeEventNums.Add(ti.PmEventNum);
                                }
                                point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + tempWidth + ((tempWidth - text.Width) / 2);
                                point.Y += tempRowHeight;
                                dc.DrawText(text, point);
                            }
                            text = GetFormattedText(pmInitials, typeface, 12);
                            if (pmInitials != null && pmInitials.Length > 3)
                                text.SetFontSize(10);
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + tempWidth + ((tempWidth - text.Width) / 2);
                            point.Y += tempRowHeight;
                            dc.DrawText(text, point);
                        }

                        // Same selection for the five equipment products. The out values are
                        // overwritten with this unit's times and initials, and only their null
                        // checks are used below, since no time header is drawn for this block.
                        Dictionary<string, TempInfo> secondShift = GetTempInfo(EQUIP_UNIT, currDayData, amTargetTime, pmTargetTime, out amStartTime, out pmStartTime, out amInitials, out pmInitials);
                        if (amStartTime != null)
                        {
                            // Starts one 25-unit row above the block, so the first += puts product
                            // 15 at footerTop + 6 and the fifth product at footerTop + 106. The
                            // initials then land at footerTop + 131, inside the initials row that
                            // starts at footerTop + 125.
                            point.Y = footerTop - actionLogRowHeight + 6;
                            string[] secondShiftKeys = secondShift.Keys.ToArray();
                            foreach (var key in secondShiftKeys)
                            {
                                TempInfo ti = secondShift[key];
                                if (ti.AmInRange)
                                {
                                    text = GetFormattedText(ti.AmTemp, this.typeface, 12, inRangeBrush);
                                }
                                else
                                {
                                    text = GetFormattedText(ti.AmTemp, boldTypeface, 12, outOfRangeBrush);
                                    if (!String.IsNullOrEmpty(ti.AmTemp))   // Don't count this as a bad value if the product isn't in "Logging" status.
                                        outOfRangeEventNums.Add(ti.AmEventNum);
                                }
                                point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + ((tempWidth - text.Width) / 2);
                                point.Y += actionLogRowHeight;
                                dc.DrawText(text, point);
                            }
                            text = GetFormattedText(amInitials, typeface, 12);
                            if (amInitials != null && amInitials.Length > 3)
                                text.SetFontSize(10);
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + ((tempWidth - text.Width) / 2);
                            point.Y += actionLogRowHeight;
                            dc.DrawText(text, point);
                        }
                        if (pmStartTime != null)
                        {
                            // The afternoon readings for the equipment block go one reading column
                            // to the right of the morning ones, using the same row stepping.
                            point.Y = footerTop - actionLogRowHeight + 6;
                            string[] secondShiftKeys = secondShift.Keys.ToArray();
                            foreach (var key in secondShiftKeys)
                            {
                                TempInfo ti = secondShift[key];
                                if (ti.PmInRange)
                                {
                                    text = GetFormattedText(ti.PmTemp, this.typeface, 12, inRangeBrush);
                                }
                                else
                                {
                                    text = GetFormattedText(ti.PmTemp, boldTypeface, 12, outOfRangeBrush);
                                    if (!String.IsNullOrEmpty(ti.PmTemp))   // Don't count this as a bad value if the product isn't in "Logging" status.
                                        outOfRangeEventNums.Add(ti.PmEventNum);
                                }
                                point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + tempWidth + ((tempWidth - text.Width) / 2);
                                point.Y += actionLogRowHeight;
                                dc.DrawText(text, point);
                            }
                            text = GetFormattedText(pmInitials, typeface, 12);
                            if (pmInitials != null && pmInitials.Length > 3)
                                text.SetFontSize(10);
                            point.X = this.margin + unitWidth + productWidth + (tempWidth * currDay) + tempWidth + ((tempWidth - text.Width) / 2);
                            point.Y += actionLogRowHeight;
                            dc.DrawText(text, point);
                        }
                    }
                    // Moves the cursor, so the next GetPage call draws the action log from the
                    // event numbers collected above.
                    currentPage = 2;
                    break;
                case 2:
                    // Title at size 24 with 4 characters from index 35 shrunk to 22. In "Food
                    // Safety Temperature Action Log (°F)" index 35 is the "(", so only "(°F)" is
                    // smaller. The banner below is exactly as high as the text, without page 1's
                    // 3-unit padding.
                    text = GetFormattedText("Food Safety Temperature Action Log (°" + settings.TempUnits + ")", new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 24);
                    text.SetFontSize(22, 35, 4);
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 154, 255)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, pageSize.Width - margin * 2, text.Height));
                    point.X = (pageSize.Width - text.Width) / 2;
                    dc.DrawText(text, point);

                    // The heading below the banner is placed from the margin plus the title
                    // height, not from the banner's 31.68 starting point.
                    double topHeading = this.margin + text.Height + 8;
                    // The table starts 42 units below the heading, which leaves one row for the
                    // franchise and week-ending line, drawn 24 units down.
                    double tableTop = topHeading + 42;
                    double dateWidth = 39.36;
                    double productWidth2 = 59.519999999999996;
                    double LoggedTempWidth = 40.32;
                    double LoggedTimeWidth = 42.24;
                    double LoggedInitialsWidth = 42.24;
                    double ReTempWidth = 52.800000000000004;
                    // Three sections of four columns share the leftover width, and ActionTakenWidth
                    // takes that remainder. Example: width 1056 and margin 48 leave 433.92, so
                    // 433.92 / 3 = 144.64 and SectionWidth is 269.44.
                    double ActionTakenWidth = (pageSize.Width - margin * 2 - dateWidth - productWidth2 - (LoggedTempWidth * 3) - (LoggedTimeWidth * 3) - (LoggedInitialsWidth * 3) - ReTempWidth) / 3;
                    // ReTempWidth is the owner/manager initials column after the three sections.
                    double SectionWidth = LoggedTempWidth + LoggedTimeWidth + LoggedInitialsWidth + ActionTakenWidth;
                    // The column header is two rows: an 18-unit section title over 36-unit column
                    // labels, which together match the 54-unit height of the single-row Date,
                    // Product and Owner/Manager headers.
                    double HeaderRowHeight = 18;
                    double rotatePathHeight2 = 54;
                    double subHeaderHeight = 36;
                    double ActionLogRowHeight = 27;
                    // Table bottom: the 54-unit header plus 14 data rows of 27 units, which is
                    // tableTop + 432.
                    double footerTop2 = tableTop + rotatePathHeight2 + (ActionLogRowHeight * 14);
                    double margin2 = 5;
                    // Raises the shared default text size for the rest of this page. Every
                    // default-size GetFormattedText call after this line, including a later redraw
                    // of page 1, uses 12.
                    fontSize = 12;
                    double actionLogTempFontSize = 11.5;
                    double actionLogInitialsFontSize = 10;

                    text = GetFormattedText("Complete this form for accurate tracking of actions taken when a temperature falls within the Food Temperature Danger Zone", boldTypeface);
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y = topHeading;
                    dc.DrawText(text, point);

                    text = GetFormattedText("Franchise #:", boldTypeface);
                    point.X = this.margin + margin2;
                    point.Y += 24;
                    dc.DrawText(text, point);
                    point.X += text.Width + margin2;
                    point.Y -= 2;
                    text = GetFormattedText(franchiseNumber, boldTypeface, fontSize + 2, franchiseNumberBrush);
                    dc.DrawText(text, point);
                    text = GetFormattedText("Week Ending Date*:", boldTypeface);
                    // The week-ending label is aligned with the start of the second
                    // logged-temperature section, plus the 5-unit inset used on the left for the
                    // franchise label.
                    point.X = this.margin + dateWidth + productWidth2 + SectionWidth + margin2;
                    point.Y += 2;
                    dc.DrawText(text, point);
                    point.X += text.Width + margin2;
                    point.Y -= 2;
                    DateTime periodEndDate2 = refDate.FirstDayOfFiscalWeek().AddDays(6);
                    text = GetFormattedText(periodEndDate2.ToShortDateString(), boldTypeface, fontSize + 2, franchiseNumberBrush);
                    dc.DrawText(text, point);

                    point.X = this.margin;
                    point.Y = tableTop;
                    // Date and Product header cells span the full 54-unit header height, and their
                    // labels are centred vertically in it.
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, dateWidth, rotatePathHeight2));
                    point.X += dateWidth;
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, productWidth2, rotatePathHeight2));
                    text = GetFormattedText("Date", boldTypeface);
                    point.X = this.margin + (dateWidth - text.Width) / 2;
                    point.Y = tableTop + (rotatePathHeight2 - text.Height) / 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("Product", boldTypeface);
                    point.X = this.margin + dateWidth + (productWidth2 - text.Width) / 2;
                    dc.DrawText(text, point);

                    // Each section gets a title bar and four label cells: Temp, Time, Initials and
                    // Action Taken. Each section takes its fill from GetActionLogBrush, so the
                    // three read as separate bands. Section i starts at SectionWidth * i past the
                    // product column.
                    for (int i = 0; i < 3; i++)     // 3 sections across
                    {
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i);
                        point.Y = tableTop;
                        dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, SectionWidth, HeaderRowHeight));
                        point.Y += HeaderRowHeight;
                        dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedTempWidth, subHeaderHeight));
                        point.X += LoggedTempWidth;
                        dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedTimeWidth, subHeaderHeight));
                        point.X += LoggedTimeWidth;
                        dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedInitialsWidth, subHeaderHeight));
                        point.X += LoggedInitialsWidth;
                        dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, ActionTakenWidth, subHeaderHeight));

                        // Prefixes "First ", "Second " or "Third " from GetSessionNumText. The
                        // trailing space there keeps the words apart.
                        text = GetFormattedText(GetSessionNumText(i) + "Logged Temperature", boldTypeface);
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i) + (SectionWidth - text.Width) / 2;
                        point.Y = tableTop + (HeaderRowHeight - text.Height) / 2;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Temp", boldTypeface);
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i) + (LoggedTempWidth - text.Width) / 2;
                        point.Y = tableTop + HeaderRowHeight + (subHeaderHeight - text.Height) / 2;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Time", boldTypeface);
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i) + LoggedTempWidth + (LoggedTimeWidth - text.Width) / 2;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Initials", boldTypeface);
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i) + LoggedTempWidth + LoggedTimeWidth + (LoggedInitialsWidth - text.Width) / 2;
                        dc.DrawText(text, point);
                        text = GetFormattedText("Action Taken", boldTypeface);
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i) + LoggedTempWidth + LoggedTimeWidth + LoggedInitialsWidth + (ActionTakenWidth - text.Width) / 2;
                        dc.DrawText(text, point);
                    }
                    point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * 3);
                    point.Y = tableTop;
                    // The owner/manager column follows the three sections. Its label is given a
                    // maximum width so it wraps to fit the narrow column, and it is measured for
                    // centring after wrapping.
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, ReTempWidth, rotatePathHeight2));
                    text = GetFormattedText("Owner/Manager Initials", boldTypeface, fontSize - 1);
                    text.MaxTextWidth = ReTempWidth - margin2;
                    point.X = point.X + (ReTempWidth - text.Width) / 2;
                    point.Y = point.Y + (rotatePathHeight2 - text.Height) / 2;
                    dc.DrawText(text, point);

                    // Body column outlines are each 378 units high (14 rows of 27), drawn from the
                    // header bottom down to footerTop2.
                    point.X = this.margin;
                    point.Y = tableTop + rotatePathHeight2;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, dateWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                    point.X += dateWidth;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, productWidth2, footerTop2 - (tableTop + rotatePathHeight2)));
                    for (int i = 0; i < 3; i++)     // 3 sections across
                    {
                        point.X = this.margin + dateWidth + productWidth2 + (SectionWidth * i);
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedTempWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                        point.X += LoggedTempWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedTimeWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                        point.X += LoggedTimeWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, LoggedInitialsWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                        point.X += LoggedInitialsWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, ActionTakenWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                    }
                    point.X += ActionTakenWidth;
                    dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, ReTempWidth, footerTop2 - (tableTop + rotatePathHeight2)));
                    point.X = this.margin;
                    point.Y = tableTop + rotatePathHeight2;
                    // 13 row lines split the body into 14 rows, one for each action-log entry
                    // drawn below.
                    for (int i = 0; i < 13; i++)
                    {
                        point.Y += ActionLogRowHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(point.X, point.Y), new Point(pageSize.Width - margin, point.Y));
                    }

                    point.X = this.margin;
                    // Instruction banner 18 units below the table, 4 units taller than its text.
                    // The bullet lines that follow are indented to the product column and stacked
                    // by text height.
                    point.Y = footerTop2 + 18;
                    text = GetFormattedText("If a product temperature is taken and the recorded temperature is not within the food safety guidelines of hot or cold products, record the temperature above and follow the procedure below:", boldTypeface);
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 154, 204, 255)), new Pen(Brushes.Black, 1), new Rect(point.X, point.Y, pageSize.Width - margin * 2, text.Height + 4));
                    point.X = (pageSize.Width - text.Width) / 2;
                    point.Y += 2;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Enter the date and product in the first two boxes. Record the product temperature, along with the time and initials in the \"First Logged Temperature\" area.");
                    point.X = this.margin + dateWidth;
                    point.Y += 18;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ If a product temperature is not within the guidelines, the temperature of all surrounding products must be immediately taken (in addition to all other corrective steps).");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Corrective action must then be taken for each and every product that is not found to be within the proper guidelines.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Determine and record the possible corrective action. While corrective action is being taken, do not serve product to customers.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Cold products must be pulled from the sandwich unit while corrective action is being taken as the unit is not designed to reduce temperatures (e.g. place product back into walk-in cooler).");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Hot products must be rapidly heated to the correct temperature (e.g. place the product in the microwave and heat to desired temperature).");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Take and record the temperature of the same product 30 minutes later. If the temperature has recovered, close out the entry with an owner/manager signature.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ If the product is still outside of the acceptable temperature guidelines, then continue to take corrective action. Record the corrective action taken.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ Take and record the product temperature in another 30 minutes (60 minutes later than the initial temperature recording).");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ If the product still has not reached its proper temperature, do not serve it to customers.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);
                    text = GetFormattedText("▪ The corrective action at this time is to properly label it \"Do Not Use\" and set product aside to be discarded by owner or manager.");
                    point.Y += text.Height;
                    dc.DrawText(text, point);

                    // The closing note uses a size 2 below the current default, so 10 after the
                    // size change to 12.
                    point.Y += text.Height + 4;
                    text = GetFormattedText("* The four most recent Temperature Recording & Action Logs must be kept in the restaurant for review");
                    text.SetFontSize(fontSize - 2);
                    point.X = (PageSize.Width - text.Width) / 2;
                    dc.DrawText(text, point);

                    // Draw out-of-range values at end of log.
                    double rn = tableTop + rotatePathHeight2;  // Start row
                    // Page 2 accepts more outcome codes than page 1 so that follow-up and sign-off
                    // events are found. Sorting by EventNum puts the events of each group in
                    // number order for the searches below.
                    List<TTEvent> data = eventData.Where(evt => evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20 || evt.OutcomeID == 30 || evt.OutcomeID == 40 || evt.OutcomeID == 45 || evt.OutcomeID == 105 || evt.OutcomeID == 106).OrderBy(evt => evt.EventNum).ToList();
                    // One row for each collected event number, in the order page 1 added them,
                    // capped at the 14 rows the table has.
                    for (int i = 0; i < outOfRangeEventNums.Count && i < 14; ++i)
                    {
                        point.X = margin;
                        // The collected number is looked up again to get the full event. If no
                        // match exists, nothing is drawn and rn does not advance, so no blank row
                        // is left.
                        TTEvent orEvent = data.FirstOrDefault(evt => evt.EventNum == outOfRangeEventNums[i]);
                        if (orEvent != null)
                        {
                            // Every event in the same group, meaning the same EventNum / 100.
                            // Example: 4512 and 4530 share group 45, but 4600 does not. Order
                            // within the group follows the EventNum sort.
                            var tLast = data.Where(evt => (evt.EventNum / 100) == (orEvent.EventNum / 100)).ToList();

                            // First logged temperature
                            text = GetFormattedText(orEvent.EventDateTime.ToString("MM/dd"), typeface);
                            // Date as month/day, centred vertically in the 27-unit row, as each
                            // cell in the row is.
                            point.X = margin + (dateWidth - text.Width) / 2;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            // The product name uses a slightly smaller size and wraps within the
                            // product column, leaving a 5-unit margin.
                            text = GetFormattedText(orEvent.Item, typeface, fontSize - 1.5);
                            text.MaxTextWidth = productWidth2 - margin2;
                            point.X = margin + dateWidth + 3;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            text = GetFormattedText(BuildTempValue(orEvent.Temp));
                            point.X = margin + dateWidth + productWidth2 + (LoggedTempWidth - text.Width) / 2;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            // The single "t" prints only the first letter of the AM/PM designator,
                            // for example "2:05 P", to fit the narrow time column.
                            text = GetFormattedText(orEvent.EventDateTime.ToString("h:mm t"), typeface);
                            point.X = margin + dateWidth + productWidth2 + LoggedTempWidth + (LoggedTimeWidth - text.Width) / 2;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            string userInit = GetInitials(orEvent.User);
                            text = GetFormattedText(userInit);
                            if (userInit.Length > 3)
                                text.SetFontSize(actionLogInitialsFontSize);
                            text.MaxTextWidth = LoggedInitialsWidth - margin2;
                            point.X = margin + dateWidth + productWidth2 + LoggedTempWidth + LoggedTimeWidth + (LoggedInitialsWidth - text.Width) / 2;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            // The first section's action is the corrective option stored on the
                            // out-of-range event itself, wrapped to the action column's width.
                            text = GetFormattedText(orEvent.CorrectiveOption, typeface);
                            text.MaxTextWidth = ActionTakenWidth;
                            point.X = margin + dateWidth + productWidth2 + LoggedTempWidth + LoggedTimeWidth + LoggedInitialsWidth + (ActionTakenWidth - text.Width) / 2;
                            point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                            dc.DrawText(text, point);
                            orEvent = null;

                            // Second logged temperature
                            orEvent = tLast.FirstOrDefault(evt => evt.OutcomeID == 30 || evt.OutcomeID == 40 || evt.OutcomeID == 45);
                            if (orEvent != null)
                            {
                                int n = tLast.IndexOf(orEvent);
                                // Walks back from the entry just before n and uses the nearest
                                // earlier event with outcome 70, 10 or 20 for the second section,
                                // one SectionWidth to the right, then stops at the first match.
                                for (int j = n - 1; j > 0; j--)
                                {
                                    orEvent = tLast[j];
                                    if (orEvent.OutcomeID == 70 || orEvent.OutcomeID == 10 || orEvent.OutcomeID == 20)
                                    {
                                        // Second logged temperature
                                        text = GetFormattedText(BuildTempValue(orEvent.Temp));
                                        point.X = margin + dateWidth + productWidth2 + SectionWidth + (LoggedTempWidth - text.Width) / 2;
                                        point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                        dc.DrawText(text, point);
                                        text = GetFormattedText(orEvent.EventDateTime.ToString("h:mm t"), typeface);
                                        point.X = margin + dateWidth + productWidth2 + SectionWidth + LoggedTempWidth + (LoggedTimeWidth - text.Width) / 2;
                                        point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                        dc.DrawText(text, point);
                                        userInit = GetInitials(orEvent.User);
                                        text = GetFormattedText(userInit);
                                        if (userInit.Length > 3)
                                            text.SetFontSize(actionLogInitialsFontSize);
                                        text.MaxTextWidth = LoggedInitialsWidth - margin2;
                                        point.X = margin + dateWidth + productWidth2 + SectionWidth + LoggedTempWidth + LoggedTimeWidth + (LoggedInitialsWidth - text.Width) / 2;
                                        point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                        dc.DrawText(text, point);
                                        // A follow-up with outcome 70 is shown as "(recovered)" in
                                        // the action cell. Any other outcome shows that event's
                                        // corrective option.
                                        if (orEvent.OutcomeID == 70)
                                            text = GetFormattedText("(recovered)", typeface);
                                        else
                                            text = GetFormattedText(orEvent.CorrectiveOption, typeface);
                                        text.MaxTextWidth = ActionTakenWidth;
                                        point.X = margin + dateWidth + productWidth2 + SectionWidth + LoggedTempWidth + LoggedTimeWidth + LoggedInitialsWidth + (ActionTakenWidth - text.Width) / 2;
                                        point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                        dc.DrawText(text, point);
                                        break;
                                    }
                                }
                                // Third logged temperature
                                for (int j = n + 1; j < tLast.Count; j++)
                                {
                                    if (tLast[j].OutcomeID == 30 || tLast[j].OutcomeID == 40 || tLast[j].OutcomeID == 45)
                                    {
                                        orEvent = null;
                                        for (int k = j - 1; k > n; k--)
                                        {
                                            orEvent = tLast[k];
                                            if (orEvent.OutcomeID == 70 || orEvent.OutcomeID == 10 || orEvent.OutcomeID == 20)
                                            {
                                                text = GetFormattedText(BuildTempValue(orEvent.Temp));
                                                point.X = margin + dateWidth + productWidth2 + (SectionWidth * 2) + (LoggedTempWidth - text.Width) / 2;
                                                point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                                dc.DrawText(text, point);
                                                text = GetFormattedText(orEvent.EventDateTime.ToString("h:mm t"), typeface);
                                                point.X = margin + dateWidth + productWidth2 + (SectionWidth * 2) + LoggedTempWidth + (LoggedTimeWidth - text.Width) / 2;
                                                point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                                dc.DrawText(text, point);
                                                userInit = GetInitials(orEvent.User);
                                                text = GetFormattedText(userInit);
                                                if (userInit.Length > 3)
                                                    text.SetFontSize(actionLogInitialsFontSize);
                                                text.MaxTextWidth = LoggedInitialsWidth - margin2;
                                                point.X = margin + dateWidth + productWidth2 + (SectionWidth * 2) + LoggedTempWidth + LoggedTimeWidth + (LoggedInitialsWidth - text.Width) / 2;
                                                point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                                dc.DrawText(text, point);
                                                if (orEvent.OutcomeID == 70)
                                                    text = GetFormattedText("(recovered)", typeface);
                                                else
                                                    text = GetFormattedText(orEvent.CorrectiveOption, typeface);
                                                text.MaxTextWidth = ActionTakenWidth;
                                                point.X = margin + dateWidth + productWidth2 + (SectionWidth * 2) + LoggedTempWidth + LoggedTimeWidth + LoggedInitialsWidth + (ActionTakenWidth - text.Width) / 2;
                                                point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                                dc.DrawText(text, point);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Record ReTemp
                            orEvent = null;
                            // Sign-off cell: the last group event with outcome 105 or 106. Outcome
                            // 105 prints the user's initials in the owner/manager column, and 106
                            // prints a dash. Without either, the cell stays empty.
                            orEvent = tLast.LastOrDefault(evt => evt.OutcomeID == 105 || evt.OutcomeID == 106);
                            if (orEvent != null)
                            {
                                if (orEvent.OutcomeID == 105)
                                {
                                    userInit = GetInitials(orEvent.User);
                                    text = GetFormattedText(userInit);
                                    if (userInit.Length > 3)
                                        text.SetFontSize(actionLogInitialsFontSize);
                                    text.MaxTextWidth = ReTempWidth - margin2;
                                }
                                else
                                {
                                    text = GetFormattedText("-");
                                }
                                point.X = margin + dateWidth + productWidth2 + (SectionWidth * 3) + ((ReTempWidth - text.Width) / 2);
                                point.Y = rn + (ActionLogRowHeight - text.Height) / 2;
                                dc.DrawText(text, point);
                            }
                            // Moves to the next 27-unit row only after a row has been drawn.
                            rn += ActionLogRowHeight;
                        }
                    }
                    break;
            }

            // Closing the context commits everything drawn into drawingVisual. It has to happen
            // before the visual is wrapped in a DocumentPage.
            dc.Close();

            // The page size, bleed box and content box are all the full PageSize, so nothing is
            // trimmed and nothing extends past the page.
            DocumentPage page = new DocumentPage(drawingVisual, PageSize, new Rect(PageSize), new Rect(PageSize));
            return page;
        }

        /// <summary>
        /// Sets the fixed count of two pages and rewinds the cursor to page 1. It runs from the
        /// constructor and whenever PageSize is set.
        /// </summary>
        private void PaginateData()
        {
            this.pageCount = 2;
            this.currentPage = 1;
        }

        /// <summary>
        /// Default form: base typeface, current fontSize, black brush. A null string is drawn as
        /// empty, as in every overload.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            return this.GetFormattedText(text, this.typeface);
        }

        /// <summary>
        /// Uses the fontSize field as it stands when called, so the same call gives 9.5-size text
        /// before page 2 is drawn and 12 after.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface)
        {
            if (text == null)
                text = "";
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.fontSize, Brushes.Black);
        }

        /// <summary>
        /// Explicit size, black brush. Callers pass sizes such as fontSize + 1 or 12 for readings
        /// and headers.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface, double fontsize)
        {
            if (text == null)
                text = "";
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontsize, Brushes.Black);
        }

        /// <summary>
        /// Full form. The brush picks the colour, and the reading cells use it for green or crimson
        /// values.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface, double fontsize, Brush brush)
        {
            if (text == null)
                text = "";
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontsize, brush);
        }

        /// <summary>
        /// Fill for logged-temperature section 0, 1 or 2: pale yellow, navajo white or translucent
        /// orange. Any other index gives null, which DrawRectangle treats as no fill.
        /// </summary>
        private Brush GetActionLogBrush(int i)
        {
            switch (i)
            {
                case 0:
                    return new SolidColorBrush(Color.FromArgb(150, 255, 255, 154));
                case 1:
                    return Brushes.NavajoWhite;
                case 2:
                    return new SolidColorBrush(Color.FromArgb(150, 255, 101, 0));
            }
            return null;
        }

        /// <summary>
        /// Keys are the lowercased names of items 0 to 14, each with a fresh TempInfo, so nothing
        /// carries over between days or units. Two names that match after ToLower make the
        /// initializer throw ArgumentException.
        /// </summary>
        private Dictionary<string, TempInfo> CreateSandwichUnitDict()
        {
            return new Dictionary<string, TempInfo>
            {
                { subwayItems.ElementAt(0).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(1).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(2).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(3).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(4).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(5).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(6).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(7).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(8).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(9).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(10).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(11).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(12).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(13).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(14).Name.ToLower(), new TempInfo()}
            };
        }

        /// <summary>
        /// Same as the sandwich dictionary, but for items 15 to 19, the five products listed in
        /// page 1's lower block.
        /// </summary>
        private Dictionary<string, TempInfo> CreateEquipUnitDict()
        {
            return new Dictionary<string, TempInfo>
            {
                { subwayItems.ElementAt(15).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(16).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(17).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(18).Name.ToLower(), new TempInfo()},
                { subwayItems.ElementAt(19).Name.ToLower(), new TempInfo()}
            };
        }

        /// <summary>
        /// For each product in the chosen unit, picks at most one morning and one afternoon reading
        /// from one day's events and records the formatted value, whether it is in range, and the
        /// event number when it is not. The outs return the earliest chosen time in each half and
        /// the initials of whoever took that reading.
        /// </summary>
        private Dictionary<string, TempInfo> GetTempInfo(byte unitType, List<TTEvent> dailyTempData, TimeSpan amTargetTime, TimeSpan pmTargetTime, out TimeSpan? amStartTime, out TimeSpan? pmStartTime, out string amInitials, out string pmInitials)
        {
            Dictionary<string, TempInfo> unitProducts = (unitType == SANDWICH_UNIT) ? CreateSandwichUnitDict() : CreateEquipUnitDict();

            // Running minimum of chosen times. Starting from MaxValue, the first chosen reading
            // always replaces it, and only an earlier one after that does.
            TimeSpan earliest = TimeSpan.MaxValue;
            TimeSpan latest = TimeSpan.MaxValue;
            amStartTime = null;
            pmStartTime = null;
            amInitials = null;
            pmInitials = null;

            foreach (var item in unitProducts)     // for each product type found in this unit
            {
                long lastNum = 0;
                // The event's item name is trimmed and lowercased before comparing it with the
                // key, and matches are sorted by EventNum so the group pass below sees each
                // group's lowest number first.
                var prdTemps = dailyTempData.Where(evt => evt.Item.Trim().ToLower() == item.Key).OrderBy(evt => evt.EventNum).ToList();
                List<TTEvent> prdT2 = new List<TTEvent>(prdTemps.Count);
                
                // Keeps only the first event of each group. Example: EventNums 1200, 1201 and 1305
                // fall into groups 12, 12 and 13, so 1200 and 1305 are kept and 1201 is dropped.
                if (prdTemps.Count > 0)
                {
                    lastNum = prdTemps[0].EventNum / 100;
                    prdT2.Add(prdTemps[0]);
                    for (int i = 1; i < prdTemps.Count; ++i)
                    {
                        long currNum = prdTemps[i].EventNum / 100;
                        if (currNum > lastNum)
                        {
                            prdT2.Add(prdTemps[i]);
                            lastNum = currNum;
                        }
                    }
                }

                // Morning readings are those strictly before 12:00. The afternoon set below takes
                // 12:00 and later, so every kept reading falls into exactly one half.
                var amTemps = prdT2.Where(evt => evt.EventDateTime.TimeOfDay < new TimeSpan(12, 0, 0)).OrderBy(evt => evt.EventDateTime).ToList();
                TTEvent amTemp = null;
                TimeSpan amMin = TimeSpan.MaxValue;
                foreach (var evt in amTemps)
                {
                    TimeSpan tsCurr;
                    // Distance from the target in either direction, because TimeSpan subtraction
                    // could go negative. Example: target 09:00 gives 08:30 and 09:30 both a
                    // distance of 30 minutes.
                    if (evt.EventDateTime.TimeOfDay > amTargetTime)
                        tsCurr = evt.EventDateTime.TimeOfDay - amTargetTime;
                    else
                        tsCurr = amTargetTime - evt.EventDateTime.TimeOfDay;
                    // With <= and readings sorted by time, a tie goes to the later reading, so
                    // 09:30 wins over 08:30 in that example.
                    if (tsCurr <= amMin)
                    {
                        amTemp = evt;
                        amMin = tsCurr;
                    }
                }
                if (amTemp != null)
                {
                    item.Value.AmTemp = BuildTempValue(amTemp.Temp);
                    // The first product with a morning reading always sets the start time and
                    // initials. A later product replaces them only with an earlier time, so the
                    // column header shows the earliest chosen morning reading.
                    if (amTemp.EventDateTime.TimeOfDay < earliest)
                    {
                        amStartTime = earliest = amTemp.EventDateTime.TimeOfDay;
                        amInitials = GetInitials(amTemp.User);
                    }
                    // Outcome 70 marks the reading as in range. Any other outcome keeps its event
                    // number so GetPage can collect it for the action log, and an in-range reading
                    // leaves AmEventNum at its default.
                    if (amTemp.OutcomeID == 70)
                        item.Value.AmInRange = true;
                    else
                        item.Value.AmEventNum = amTemp.EventNum;
                }

                var pmTemps = prdT2.Where(evt => evt.EventDateTime.TimeOfDay >= new TimeSpan(12, 0, 0)).OrderBy(evt => evt.EventDateTime).ToList();
                TTEvent pmTemp = null;
                TimeSpan pmMin = TimeSpan.MaxValue;
                foreach (var evt in pmTemps)
                {
                    TimeSpan tsCurr;
                    if (evt.EventDateTime.TimeOfDay > pmTargetTime)
                        tsCurr = evt.EventDateTime.TimeOfDay - pmTargetTime;
                    else
                        tsCurr = pmTargetTime - evt.EventDateTime.TimeOfDay;
                    if (tsCurr <= pmMin)
                    {
                        pmTemp = evt;
                        pmMin = tsCurr;
                    }
                }
                if (pmTemp != null)
                {
                    item.Value.PmTemp = BuildTempValue(pmTemp.Temp);
                    // pmStartTime ends up as the earliest chosen afternoon time among products, by
                    // the same rule as the morning half, since latest also starts at MaxValue and
                    // is only replaced by smaller times.
                    if (pmTemp.EventDateTime.TimeOfDay < latest)
                    {
                        pmStartTime = latest = pmTemp.EventDateTime.TimeOfDay;
                        pmInitials = GetInitials(pmTemp.User);
                    }
                    if (pmTemp.OutcomeID == 70)
                        item.Value.PmInRange = true;
                    else
                        item.Value.PmEventNum = pmTemp.EventNum;
                }
            }

            return unitProducts;
        }

        /// <summary>
        /// Short form of a user name for the narrow initials cells. Null, empty or all-space input
        /// gives "", because splitting on spaces with RemoveEmptyEntries leaves no parts.
        /// </summary>
        private string GetInitials(string user)
        {
            if (user != null)
            {
                var nameComponents = user.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (nameComponents != null)
                {
                    // A single word of up to 7 characters is returned whole. A longer one is cut
                    // to its first 6 characters, so a nine-letter name prints as its first six
                    // letters.
                    if (nameComponents.Length == 1)
                    {
                        if (nameComponents[0].Length <= 7)
                            return nameComponents[0];
                        else
                            return nameComponents[0].Substring(0, 6);
                    }
                    else if (nameComponents.Length == 2)
                        return (nameComponents[0].Substring(0, 1) + nameComponents[1].Substring(0, 1)).ToUpper();
                    else if (nameComponents.Length >= 3)
                        return (nameComponents[0].Substring(0, 1) + nameComponents[1].Substring(0, 1) + nameComponents[2].Substring(0, 1)).ToUpper();
                }
            }

            return "";
        }

        /// <summary>
        /// Formats a stored reading in the display unit. The stored value is hundredths of a degree
        /// Celsius offset by -100 degrees: -9630 gives -96.3 + 100 = 3.7 °C, and in Fahrenheit 3.7
        /// * 1.8 + 32 = 38.66, shown as "38.7" with TempRes 1. Null, values at or below
        /// App.NULL_TEMP_VALUE, and a TempRes other than 0, 1 or 2 all give "".
        /// </summary>
        public string BuildTempValue(short? celsius)
        {
            string tempValue = "";

            if (celsius != null && celsius > App.NULL_TEMP_VALUE)
            {
                double temp = Convert.ToDouble(celsius);
                temp = (temp / 100) + 100;     // Restore negative numbers (see DataLogger::SendEvents)
                if (settings.TempUnits == 'F')
                    temp = (temp * 1.8) + 32;
                switch (settings.TempRes)
                {
                    case 0:
                        tempValue = temp.ToString("F0");
                        break;
                    case 1:
                        tempValue = temp.ToString("F1");
                        break;
                    case 2:
                        tempValue = temp.ToString("F2");
                        break;
                }
            }

            return tempValue;
        }

        private int GetSeqNum(long eventNum)
        {
            byte retVal = 0;

            if (eventNum != 0)
            {
                var numString = eventNum.ToString("d19");
                retVal = byte.Parse(numString.Substring(17, 2));
            }

            return retVal;
        }

        private int GetGrpNum(long eventNum)
        {
            byte retVal = 0;

            if (eventNum != 0)
            {
                var numString = eventNum.ToString("d19");
                retVal = byte.Parse(numString.Substring(13, 4));
            }

            return retVal;
        }

        /// <summary>
        /// Word that starts each section title, with a trailing space, for sections 0 to 2. Any
        /// other index gives "", so the title would read just "Logged Temperature".
        /// </summary>
        private string GetSessionNumText(int i)
        {
            string retVal = "";

            switch (i)
            {
                case 0:
                    retVal = "First ";
                    break;
                case 1:
                    retVal = "Second ";
                    break;
                case 2:
                    retVal = "Third ";
                    break;
            }
            return retVal;
        }
    }
}
