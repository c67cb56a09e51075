/*
 * Draws a two-page printable report as WPF drawings: a weekly temperature tracking grid and an
 * action log of readings that fell out of range. The constructor only stores its inputs.
 * GetPage(0) draws the grid and picks one morning and one afternoon reading per item and weekday
 * through GetTempInfo. While it does so, it collects the event numbers of out-of-range readings in
 * outOfRangeEventNums. GetPage(1) reads that list and fills one log row per number, adding
 * follow-up readings and owner initials from events whose EventNum / 100 matches. Because the
 * second page depends on the first, currentPage records whether the list is current, and GetPage
 * draws page 0 first when it is not.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using BRADEVAN;
using System.Linq;


namespace GARLALIX
{
    /// <summary>
    /// A DocumentPaginator with a fixed two pages. Both pages are drawn into a DrawingVisual on
    /// demand, so nothing is cached between GetPage calls except outOfRangeEventNums, currentPage
    /// and the fontSize field.
    /// </summary>
    internal class ChickReportPaginator : DocumentPaginator
    {
        #region Private Fields

        /// <summary>
        /// The event numbers of out-of-range readings, in the order the tracking sheet met them: by
        /// weekday, then sandwich AM, sandwich PM, equipment AM, equipment PM, and top to bottom
        /// within each. The action log prints the first 14 in this order. The 240 is only an
        /// initial capacity; the list grows past it if needed.
        /// </summary>
        List<long> outOfRangeEventNums = new List<long>(240);

        private Typeface typeface;
        /// <summary>
        /// This is the default size for every GetFormattedText overload that takes no size. Each
        /// page sets it before drawing: 10 on the tracking sheet and 12 on the action log.
        /// </summary>
        private double fontSize;
        /// <summary>
        /// Used both as the page inset and as the starting point of every layout calculation, so
        /// widths derived from it shrink as it grows.
        /// </summary>
        private double margin;

        private string franchiseNumber;
        /// <summary>
        /// Supplies TempUnits, used in the action log title and in BuildTempValue, and TempRes, the
        /// number of decimals BuildTempValue prints.
        /// </summary>
        private ViewSettings settings;

        /// <summary>
        /// Enumerated again on every GetPage call: once per weekday on the tracking sheet and once
        /// on the action log. It must therefore be safe to enumerate more than once.
        /// </summary>
        private IEnumerable<BRADEVAN.TTEvent> eventData;
        /// <summary>
        /// Only the action log reads it, to compute the week ending date.
        /// </summary>
        private DateTime refDate;
        private int pageCount;
        private Size pageSize;

        /// <summary>
        /// 1 means the tracking sheet has not been drawn since the last PaginateData, so
        /// outOfRangeEventNums may be stale or empty. 2 means it has been drawn and the list is
        /// current.
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// The tracking sheet draws in-range temperatures in plain text with this brush and
        /// out-of-range ones in bold with outOfRangeBrush. The action log uses franchiseNumberBrush
        /// for both the franchise number and the week ending date.
        /// </summary>
        private Brush inRangeBrush = Brushes.DarkGreen;
        private Brush outOfRangeBrush = Brushes.Crimson;
        private Brush franchiseNumberBrush = Brushes.DarkBlue;

        /// <summary>
        /// Passed to GetTempInfo to choose which item dictionary to fill. Any value other than
        /// SANDWICH_UNIT selects the equipment items.
        /// </summary>
        private const byte SANDWICH_UNIT = 0;
        private const byte EQUIP_UNIT = 1;

        #endregion


        #region Constructors
        /// <summary>
        /// Stores the layout inputs and the events and sets the pages up. No drawing happens here.
        /// fontSize starts at 10, and the first GetPage call that draws a page sets it again
        /// anyway.
        /// </summary>
        public ChickReportPaginator(Typeface typeface, double margin, string franchiseNumber, 
            Size pageSize, ViewSettings settings, IEnumerable<BRADEVAN.TTEvent> eventData, DateTime refDate)
        {
            this.typeface = typeface;
            this.fontSize = 10;
            this.margin = margin;
            this.pageSize = pageSize;
            // A null franchise number is kept as an empty string, so the action log draws nothing
            // after its label instead of failing.
            this.franchiseNumber = franchiseNumber ?? "";
            this.settings = settings;
            this.eventData = eventData;
            this.refDate = refDate;
            // Sets pageCount to 2 and currentPage to 1, so the first request for the action log
            // draws the tracking sheet first.
            PaginateData();
        }
        #endregion


        #region DocumentPaginator members
        /// <summary>
        /// Fixed at 2 by PaginateData, whatever the event data or page size.
        /// </summary>
        public override int PageCount { get { return pageCount; } }

        public override Size PageSize
        {
            get { return pageSize; }
            // Changing the size calls PaginateData again, which resets currentPage to 1. The next
            // action-log request then redraws the tracking sheet at the new size before using
            // outOfRangeEventNums.
            set { pageSize = value; PaginateData(); }
        }

        /// <summary>
        /// Page count never depends on the data, so it is reported as always valid.
        /// </summary>
        public override bool IsPageCountValid { get { return true; } }

        /// <summary>
        /// No source document is linked to this paginator.
        /// </summary>
        public override IDocumentPaginatorSource Source { get { return null; } }

        /// <summary>
        /// GetPage draws the page that pageNumber names. The tracking sheet fills
        /// outOfRangeEventNums, which the action log reads, and moves currentPage to 2, so a
        /// request for the action log before that draws the tracking sheet first.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            // pageNumber is zero-based, so 1 is the action log. The page returned by the inner
            // call is thrown away. Only its side effects are wanted: outOfRangeEventNums filled,
            // fontSize set, and currentPage moved to 2 so the call does not repeat.
            if (pageNumber == 1 && currentPage == 1)
            {
                GetPage(0);
            }
            DrawingVisual drawingVisual = new DrawingVisual();
            // Every drawing position is written into this one point. Each block sets X and Y
            // itself or adds to the previous values, so the order of statements within a block
            // matters.
            Point ptText = new Point(margin, margin);
            FormattedText ftText;
            // A bold version of the configured family. Style and stretch are forced to normal
            // whatever the passed typeface used.
            Typeface typefaceBlackBold = new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

            // Wednesday comes first so that index i matches the i-th day heading and the column
            // pair starting at i * 2 on the tracking sheet.
            DayOfWeek[] daysInWeek = new DayOfWeek[7] { DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
                DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday };

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // Page numbers are shifted to one-based case labels. Any number other than 0 or 1
                // matches no case, so an empty visual of pageSize is returned.
                switch (pageNumber + 1)
                {
                    case 1: // Chicken Tracking System
                    {
                        // Cleared before every redraw so that a second draw of the tracking sheet
                        // does not add the same event numbers twice.
                        outOfRangeEventNums.Clear();
                        // Resets the shared default size, which the action log leaves at 12. The
                        // tracking-sheet text drawn without an explicit size assumes 10.
                        fontSize = 10;
                        ftText = GetFormattedText("Chicken Tracking System", typefaceBlackBold, 21);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += 0;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Filets/ CG Filets/ Spicy Filets/ Nuggets/ Strips/ Brkfst Filets/ Spicy Brkfst Filets", typefaceBlackBold, 24);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += 22;
                        dc.DrawText(ftText, ptText);

                        // The grid starts 45 below the margin, which leaves room for the two title
                        // lines above.
                        double sectionTop = margin + 45;
                        double freezerCol1Width = 72;
                        double freezerCol2Width = 96;
                        double freezerCol3Width = 96;
                        double freezerCol4Width = 48;
                        double freezerWidth = freezerCol1Width + freezerCol2Width + freezerCol3Width + freezerCol4Width;
                        double thawCol1Width = 96;
                        double thawCol2Width = 96;
                        double thawCabinetWidth = thawCol1Width + thawCol2Width;
                        double lastBagColumnWidth = 76.8;
                        // The six bag columns share whatever width is left after the fixed
                        // columns. For example, with a page 816 wide and a margin of 24: (816 - 48
                        // - 312 - 192 - 76.8) / 6 = 31.2.
                        double bagColumnWidth = (pageSize.Width - margin * 2 - freezerWidth - thawCabinetWidth - lastBagColumnWidth) / 6;
                        // The bag header spans the six shared columns plus the wider last one, so
                        // the freezer, thaw and bag headers together fill the width between the
                        // margins.
                        double bagCountWidth = bagColumnWidth * 6 + lastBagColumnWidth;
                        double headerCellHeight = 14;
                        double unitNameColumnWidth = 36.48;
                        double productColumnWidth = 86.4;
                        // Fourteen equal columns, an AM and a PM column for each of the seven
                        // days. With a page 816 wide and a margin of 24: (816 - 48 - 36.48 - 86.4)
                        // / 14 = 46.08.
                        double dayColumnWidth = (pageSize.Width - margin * 2 - unitNameColumnWidth - productColumnWidth) / 14; // two columns per day
                        double dayHeaderHeight = 16;
                        double rowHeight = 22;
                        // Fourteen rows: the time heading row and one row for each of the 13
                        // sandwich-unit products.
                        double unitSectionHeight = rowHeight * 14;
                        // The instructions start below the day header, the fourteen rows, the
                        // initials row and a 10-point gap.
                        double instructionsTop = sectionTop + dayHeaderHeight + unitSectionHeight + rowHeight + 10;
                        double initialsHeight = 27;
                        double tempFontSize = 13;
                        double smallFontSize = 11;
                        double equipSectionTop, legendSectionTop;

                        // unit heading labels
                        ptText.X = margin;
                        // This row of boxes and the label row below share one Y value. The three
                        // += 2 steps that follow add up, so the field boxes start 6 below
                        // sectionTop.
                        ptText.Y = sectionTop;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, freezerWidth, headerCellHeight));
                        ptText.X += freezerWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, thawCabinetWidth, headerCellHeight));
                        ptText.X += thawCabinetWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, bagCountWidth, headerCellHeight));

                        // Each label is centred inside the header box drawn for it above, using
                        // the box's left edge plus half the space left after the text width.
                        ftText = GetFormattedText("FREEZER", typefaceBlackBold);
                        ptText.X = margin + (freezerWidth - ftText.Width) / 2;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("THAW CABINET", typefaceBlackBold);
                        ptText.X = margin + freezerWidth + (thawCabinetWidth - ftText.Width) / 2;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("# of Bags To Breading Table", typefaceBlackBold);
                        ptText.X = margin + freezerWidth + thawCabinetWidth + (bagCountWidth - ftText.Width) / 2;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        // unit heading fields
                        ptText.X = margin;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, freezerCol1Width, headerCellHeight));
                        ptText.X += freezerCol1Width;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, freezerCol2Width, headerCellHeight));
                        ptText.X += freezerCol2Width;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, freezerCol3Width, headerCellHeight));
                        ptText.X += freezerCol3Width;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, freezerCol4Width, headerCellHeight));
                        ptText.X += freezerCol4Width;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, thawCol1Width, headerCellHeight));
                        ptText.X += thawCol1Width;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, thawCol2Width, headerCellHeight));
                        ptText.X += thawCol2Width;
                        // Six equal bag-count boxes, then the wider last box, as in bagCountWidth.
                        for (int i = 0; i < 6; i++)
                        {
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, bagColumnWidth, headerCellHeight));
                            ptText.X += bagColumnWidth;
                        }
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, lastBagColumnWidth, headerCellHeight));

                        // unit daily headings (two columns each)
                        ftText = GetFormattedText("Wednesday", typefaceBlackBold);
                        // Each day name is centred over its pair of columns. Its left edge is the
                        // start of the day area plus 2 * dayColumnWidth per earlier day, plus half
                        // of what the pair leaves after the text width.
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 2 - ftText.Width) / 2;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Thursday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 2) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Friday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 4) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Saturday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 6) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Sunday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 8) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Monday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 10) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Tuesday", typefaceBlackBold);
                        ptText.X = margin + unitNameColumnWidth + productColumnWidth + (dayColumnWidth * 12) + (dayColumnWidth * 2 - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        // time headings row
                        ptText.X = margin + unitNameColumnWidth;
                        ptText.Y = sectionTop + dayHeaderHeight;
                        // The time heading row leaves the name column free. The Product header
                        // cell and all 14 day cells are one row tall here.
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 197, 217, 241)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, productColumnWidth, rowHeight));
                        ptText.X += productColumnWidth;
                        // One cell per AM or PM column. GetPage later writes the chosen reading
                        // times into these cells.
                        for (int i = 0; i < 14; i++)
                        {
                            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, rowHeight));
                            ptText.X += dayColumnWidth;
                        }

                        // unit cells
                        ptText.X = margin;
                        ptText.Y = sectionTop + dayHeaderHeight;
                        // The unit name column is one filled box spanning all 14 rows. The rotated
                        // "Sandwich Unit" label is drawn inside it.
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, unitNameColumnWidth, unitSectionHeight));
                        ptText.X += unitNameColumnWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, productColumnWidth, unitSectionHeight));
                        ptText.X += productColumnWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, unitSectionHeight));
                        // The first day box is drawn before the loop, and 13 more follow for 14 in
                        // total.
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.X += dayColumnWidth;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, unitSectionHeight));
                        }

                        // unit row header
                        ptText.X = 0;
                        // 7.5 rows below sectionTop is about the vertical middle of the unit
                        // section, where the rotated label is centred.
                        ptText.Y = sectionTop + rowHeight * 7.5; // in the middle of the unit section
                        ftText = GetFormattedText("Sandwich Unit", typefaceBlackBold);
                        ftText.SetFontSize(14);
                        // The rotation of -90 degrees turns about a point a quarter of the way
                        // into the name column. The draw point given next is in the rotated
                        // coordinates, which is why X is 0.
                        dc.PushTransform(new RotateTransform(-90, margin + unitNameColumnWidth / 4, sectionTop + rowHeight * 7.5));
                        dc.DrawText(ftText, ptText);
                        // Pop removes the rotation. Without it every later drawing on the page
                        // would be rotated too.
                        dc.Pop();

                        // "Product" column
                        ftText = GetFormattedText("Product", typefaceBlackBold);
                        // "Product" goes in the time heading row, 5 below its top, the same offset
                        // used later for the reading times.
                        ptText.X = margin + unitNameColumnWidth + (productColumnWidth - ftText.Width) / 2;
                        ptText.Y = sectionTop + dayHeaderHeight + 5;
                        dc.DrawText(ftText, ptText);

                        // The product labels begin one row below the time row. Temperatures are
                        // placed one row apart in the order CreateSandwichUnitDict lists its keys,
                        // so this label order and that key order must match.
                        ftText = GetFormattedText("Meatballs");
                        ptText.X = margin + unitNameColumnWidth + 3;
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Steak");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Chicken");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Ham");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Roast Beef");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Turkey");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Cold Cut Combo");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Tuna");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Lettuce");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Tomato");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Cucumbers");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Green Peppers");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Onions");
                        ptText.Y += rowHeight;
                        dc.DrawText(ftText, ptText);

                        // Thirteen more lines after the first divide the 14 rows. They run from
                        // the product column to the right margin, leaving the name column
                        // undivided.
                        ptText.X = margin + unitNameColumnWidth;
                        ptText.Y = sectionTop + dayHeaderHeight + rowHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.Y += rowHeight;
                            dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));
                        }

                        // unit "INITIALS" row
                        ptText.X = margin;
                        // The initials row sits directly below the fourteen unit rows. Its label
                        // cell spans both the name and product columns.
                        ptText.Y = sectionTop + dayHeaderHeight + unitSectionHeight;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, unitNameColumnWidth + productColumnWidth, rowHeight));
                        ptText.X += unitNameColumnWidth + productColumnWidth;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, rowHeight));
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.X += dayColumnWidth;
                            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, rowHeight));
                        }

                        // Read from the repository singleton each time the page is drawn. When
                        // set, a small two-line "PINs Enabled" note is drawn in the initials label
                        // cell.
                        if (BRADEVAN.Repository.Instance.GlobalSettings.RequirePinToLogin)
                        {
                            ftText = GetFormattedText("PINs", typeface, fontSize - 1);
                            ptText.X = margin + 4;
                            ptText.Y = sectionTop + dayHeaderHeight + unitSectionHeight + 1;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Enabled", typeface, fontSize - 1);
                            ptText.Y += ftText.Height - 3;
                            dc.DrawText(ftText, ptText);
                        }

                        // Drawn after the PIN note, so when the setting is on both texts share the
                        // cell.
                        ftText = GetFormattedText("INITIALS", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = sectionTop + dayHeaderHeight + unitSectionHeight + 4;
                        dc.DrawText(ftText, ptText);

                        // text section 1
                        ftText = GetFormattedText("Rapidly head product to 165°F (74°C) in microwave before holding in food warmer. Stir product and probe in at least 3 different areas to confirm an even temperature of 165°F (74°C).", typefaceBlackBold);
                        // Each line is centred on its measured single-line width. No MaxTextWidth
                        // is set, so these lines do not wrap.
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y = instructionsTop;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("All products placed in Sandwich Unit, Front Line and Back Line holding units must be between 33°– 41°F (0°– 5°C). These units are designed to maintain temperature, not decrease temperature.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        // Each following line moves down by the height of its own text.
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("During the floor retarding stage, bread must reach 50°– 55°F (10°– 13°C) prior to placing into the proofer.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("When taking temperatures within the Walk-In Cooler and Freezer, for accurate results be sure to probe product that has been in each at least 24 hours.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        // The equipment section follows the last instruction line with a 10-point
                        // gap. It therefore moves with the measured text heights, not with fixed
                        // coordinates.
                        equipSectionTop = ptText.Y + ftText.Height + 10;

                        // equipment log temperatures
                        ptText.X = margin;
                        ptText.Y = equipSectionTop;
                        // One filled label box and 14 day boxes, each four equipment rows tall.
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, unitNameColumnWidth + productColumnWidth, initialsHeight * 4));
                        ptText.X += unitNameColumnWidth + productColumnWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, initialsHeight * 4));
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.X += dayColumnWidth;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, initialsHeight * 4));
                        }

                        // The label column holds two two-line labels, in the first and second
                        // rows, and two one-line labels, in the third and fourth rows, placed at 2
                        // or 6 below their row tops.
                        ftText = GetFormattedText("Bread Temperature:", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = equipSectionTop + 2;
                        dc.DrawText(ftText, ptText);
                        ftText = GetFormattedText("Floor Retarding", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);
                        ftText = GetFormattedText("Front/Back Line", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = equipSectionTop + initialsHeight + 2;
                        dc.DrawText(ftText, ptText);
                        ftText = GetFormattedText("Holding Unit", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);
                        ftText = GetFormattedText("Walk-In Cooler", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = equipSectionTop + initialsHeight * 2 + 6;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Freezer", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = equipSectionTop + initialsHeight * 3 + 6;
                        dc.DrawText(ftText, ptText);

                        // Three dividers split the four equipment rows.
                        ptText.X = margin;
                        ptText.Y = equipSectionTop + initialsHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));
                        ptText.Y += initialsHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));
                        ptText.Y += initialsHeight;
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));

                        // equipment "INITIALS" row
                        ptText.X = margin;
                        // The equipment initials row takes the fifth row position below
                        // equipSectionTop.
                        ptText.Y = equipSectionTop + initialsHeight * 4;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, unitNameColumnWidth + productColumnWidth, initialsHeight));
                        ptText.X += unitNameColumnWidth + productColumnWidth;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, initialsHeight));
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.X += dayColumnWidth;
                            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 196, 215, 155)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dayColumnWidth, initialsHeight));
                        }

                        if (BRADEVAN.Repository.Instance.GlobalSettings.RequirePinToLogin)
                        {
                            ftText = GetFormattedText("PINs", typeface, fontSize - 1);
                            ptText.X = margin + 4;
                            ptText.Y = equipSectionTop + initialsHeight * 4 + 4;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Enabled", typeface, fontSize - 1);
                            ptText.Y += ftText.Height - 3;
                            dc.DrawText(ftText, ptText);
                        }

                        ftText = GetFormattedText("INITIALS", typefaceBlackBold);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        ptText.Y = equipSectionTop + initialsHeight * 4 + 6;
                        dc.DrawText(ftText, ptText);

                        // text section 2
                        legendSectionTop = equipSectionTop + initialsHeight * 5 + 10;
                        // The second text block starts after the four equipment rows, the initials
                        // row and a 10-point gap.
                        ftText = GetFormattedText("Temperatures must be recorded at least 2 times per day of all products listed on log. All products do not need to be temped during the same time frame if time is limited.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y = legendSectionTop;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Temperatures of every product in the restaurant should be taken every two hours for consistent monitoring.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Temperatures should be recorded to the 1/10th of a degree (34.7, 42.8, 138.9) to ensure accuracy.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("To help avoid cross contamination, sanitize the probe stem before and after each insertion using alcohol wipes or an approved sanitizing solution and a clean cloth.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Refer to Operations Manual Chapter 10 for further guidelines.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("* The four most recent Temperature Recording & Action Logs must be kept in the restaurant for review.", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        // footer
                        ftText = GetFormattedText("XYZ - Revised March 2013", typefaceBlackBold);
                        // The footer box goes one point below the last legend line. It is sized to
                        // the text height measured before the text is shrunk.
                        ptText.Y += ftText.Height + 1;
                        ptText.X = margin;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, unitNameColumnWidth + productColumnWidth, ftText.Height));
                        // Shrinking after the box is drawn leaves the 9-point text inside a box
                        // measured at the default size.
                        ftText.SetFontSize(9);
                        ptText.X = margin + (unitNameColumnWidth + productColumnWidth - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        // fetch targets
                        TimeSpan amTargetTime = new TimeSpan(BRADEVAN.Repository.Instance.GlobalSettings.SubwayAmTargetHour == 12 ? 0 : BRADEVAN.Repository.Instance.GlobalSettings.SubwayAmTargetHour,
                            (int)BRADEVAN.Repository.Instance.GlobalSettings.SubwayAmTargetMin, 0);
                        // Converts the 12-hour settings to times of day. An AM hour of 12 becomes
                        // 0, so 12:15 AM is just after midnight. A PM hour of 12 stays at noon,
                        // and any other PM hour gets 12 added. For example, AM 7 and 30 give
                        // 07:30, and PM 3 and 0 give 15:00. The minutes are cast to int for the
                        // TimeSpan constructor.
                        TimeSpan pmTargetTime = new TimeSpan(BRADEVAN.Repository.Instance.GlobalSettings.SubwayPmTargetHour == 12 ? 12 : BRADEVAN.Repository.Instance.GlobalSettings.SubwayPmTargetHour + 12,
                            (int)BRADEVAN.Repository.Instance.GlobalSettings.SubwayPmTargetMin, 0);

                        for (int i = 0; i < 7; i++)
                        {
                            // Column pair index: the AM column of day i is 2i columns into the day
                            // area, and its PM column is one further.
                            int xOffset = i * 2;

                            // Matched on weekday alone, so events from two dates with the same
                            // weekday both feed one column. Only outcomes 70, 10 and 20 count as
                            // readings here.
                            List<TTEvent> daysEventData = eventData.Where(evt => evt.EventDateTime.DayOfWeek == daysInWeek[i] && 
                                (evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20)).ToList();

                            Nullable<TimeSpan> amTime, pmTime;
                            string amInitials, pmInitials;
                            // Returns one TempInfo per sandwich item. It also returns, through the
                            // out parameters, the earliest chosen AM and PM times and the initials
                            // of whoever took them. These variables are reused by the equipment
                            // call below.
                            Dictionary<string, TempInfo> infoDict = GetTempInfo(SANDWICH_UNIT, daysEventData, amTargetTime, pmTargetTime, out amTime, out pmTime, out amInitials, out pmInitials);
                            // Null when no sandwich item had a reading before noon that day. The
                            // whole AM column, including its initials, is then left blank.
                            if (amTime != null)
                            {
                                // Adding the time to today's midnight lets DateTime format it as a
                                // clock time. For example, 9:40 prints as "9:40 AM" in cultures
                                // that use that designator.
                                ftText = GetFormattedText(DateTime.Today.Add(amTime.Value).ToString("h:mm tt"), typefaceBlackBold, fontSize + 1);
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + (dayColumnWidth - ftText.Width) / 2;
                                ptText.Y = sectionTop + dayHeaderHeight + 5;
                                dc.DrawText(ftText, ptText);

                                // Walks a copy of the keys in the dictionary's enumeration order.
                                // Each value is drawn one row below the last, so the rows line up
                                // with the product labels only if this order matches them.
                                foreach (string key in infoDict.Keys.ToArray())
                                {
                                    TempInfo data = infoDict[key];
                                    // An item counts as in range only when its chosen reading had
                                    // outcome 70. Items with no reading take the out-of-range
                                    // branch, but their empty text draws nothing and adds nothing
                                    // to the list.
                                    if (data.AmInRange)
                                    {
                                        ftText = GetFormattedText(data.AmTemp, typeface, tempFontSize, inRangeBrush);
                                    }
                                    else
                                    {
                                        ftText = GetFormattedText(data.AmTemp, typefaceBlackBold, tempFontSize, outOfRangeBrush);
                                        // Only items with a printed value feed the action log. For
                                        // example, a crimson 45.2 adds its event number, while an
                                        // empty cell adds none.
                                        if (!String.IsNullOrEmpty(data.AmTemp))
                                        {
                                            outOfRangeEventNums.Add(data.AmEventNum);
                                        }
                                    }
                                    ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + (dayColumnWidth - ftText.Width) / 2;
                                    // The first step moves from the time row to the first product
                                    // row. After 13 steps the Y position is on the last product
                                    // row.
                                    ptText.Y += rowHeight;
                                    dc.DrawText(ftText, ptText);
                                }

                                // Null initials become an empty string inside GetFormattedText.
                                // Anything longer than three characters is drawn at the smaller
                                // size so it fits the narrow column.
                                ftText = GetFormattedText(amInitials, typeface, tempFontSize);
                                if (amInitials != null && amInitials.Length > 3)
                                {
                                    ftText.SetFontSize(smallFontSize);
                                }
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + (dayColumnWidth - ftText.Width) / 2;
                                // One more row below the last product lands in the INITIALS row.
                                ptText.Y += rowHeight;
                                dc.DrawText(ftText, ptText);
                            }

                            if (pmTime != null)
                            {
                                ftText = GetFormattedText(DateTime.Today.Add(pmTime.Value).ToString("h:mm tt"), typefaceBlackBold, fontSize + 1);
                                // Identical to the AM layout, shifted one day column to the right.
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + dayColumnWidth + (dayColumnWidth - ftText.Width) / 2;
                                ptText.Y = sectionTop + dayHeaderHeight + 5;
                                dc.DrawText(ftText, ptText);

                                foreach (string key in infoDict.Keys.ToArray())
                                {
                                    TempInfo data = infoDict[key];
                                    if (data.PmInRange)
                                    {
                                        ftText = GetFormattedText(data.PmTemp, typeface, tempFontSize, inRangeBrush);
                                    }
                                    else
                                    {
                                        ftText = GetFormattedText(data.PmTemp, typefaceBlackBold, tempFontSize, outOfRangeBrush);
                                        if (!String.IsNullOrEmpty(data.PmTemp))
                                        {
                                            outOfRangeEventNums.Add(data.PmEventNum);
                                        }
                                    }
                                    ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + dayColumnWidth + (dayColumnWidth - ftText.Width) / 2;
                                    ptText.Y += rowHeight;
                                    dc.DrawText(ftText, ptText);
                                }

                                ftText = GetFormattedText(pmInitials, typeface, tempFontSize);
                                if (pmInitials != null && pmInitials.Length > 3)
                                {
                                    ftText.SetFontSize(smallFontSize);
                                }
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + dayColumnWidth + (dayColumnWidth - ftText.Width) / 2;
                                ptText.Y += rowHeight;
                                dc.DrawText(ftText, ptText);
                            }

                            // The equipment items come from the same day's reading events. The out
                            // values from the sandwich call are overwritten here.
                            Dictionary<string, TempInfo> equipDict = GetTempInfo(EQUIP_UNIT, daysEventData, amTargetTime, pmTargetTime, out amTime, out pmTime, out amInitials, out pmInitials);

                            if (amTime != null)
                            {
                                // Starts one equipment row above the section, so the first +=
                                // initialsHeight lands 6 below the top of the first equipment row.
                                ptText.Y = equipSectionTop - initialsHeight + 6;
                                foreach (string key in equipDict.Keys.ToArray())
                                {
                                    TempInfo data = equipDict[key];
                                    if (data.AmInRange)
                                    {
                                        ftText = GetFormattedText(data.AmTemp, typeface, tempFontSize, inRangeBrush);
                                    }
                                    else
                                    {
                                        ftText = GetFormattedText(data.AmTemp, typefaceBlackBold, tempFontSize, outOfRangeBrush);
                                        if (!String.IsNullOrEmpty(data.AmTemp))
                                        {
                                            outOfRangeEventNums.Add(data.AmEventNum);
                                        }
                                    }
                                    ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + (dayColumnWidth - ftText.Width) / 2;
                                    // Equipment rows are initialsHeight tall rather than
                                    // rowHeight, so they step by that amount.
                                    ptText.Y += initialsHeight;
                                    dc.DrawText(ftText, ptText);
                                }

                                ftText = GetFormattedText(amInitials, typeface, tempFontSize);
                                if (amInitials != null && amInitials.Length > 3)
                                {
                                    ftText.SetFontSize(smallFontSize);
                                }
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + (dayColumnWidth - ftText.Width) / 2;
                                // After the four equipment rows, this step reaches the equipment
                                // INITIALS row.
                                ptText.Y += initialsHeight;
                                dc.DrawText(ftText, ptText);
                            }

                            if (pmTime != null)
                            {
                                // Resets Y to the same start as the AM pass. The PM values fill
                                // the neighbouring column on the same rows.
                                ptText.Y = equipSectionTop - initialsHeight + 6;
                                foreach (string key in equipDict.Keys.ToArray())
                                {
                                    TempInfo data = equipDict[key];
                                    if (data.PmInRange)
                                    {
                                        ftText = GetFormattedText(data.PmTemp, typeface, tempFontSize, inRangeBrush);
                                    }
                                    else
                                    {
                                        ftText = GetFormattedText(data.PmTemp, typefaceBlackBold, tempFontSize, outOfRangeBrush);
                                        if (!String.IsNullOrEmpty(data.PmTemp))
                                        {
                                            outOfRangeEventNums.Add(data.PmEventNum);
                                        }
                                    }
                                    ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + dayColumnWidth + (dayColumnWidth - ftText.Width) / 2;
                                    ptText.Y += initialsHeight;
                                    dc.DrawText(ftText, ptText);
                                }

                                ftText = GetFormattedText(pmInitials, typeface, tempFontSize);
                                if (pmInitials != null && pmInitials.Length > 3)
                                {
                                    ftText.SetFontSize(smallFontSize);
                                }
                                ptText.X = margin + unitNameColumnWidth + productColumnWidth + dayColumnWidth * xOffset + dayColumnWidth + (dayColumnWidth - ftText.Width) / 2;
                                ptText.Y += initialsHeight;
                                dc.DrawText(ftText, ptText);
                            }
                        }

                        // Records that the action log's data is ready. This must come after the
                        // day loop, which fills outOfRangeEventNums.
                        currentPage = 2;
                        break;
                    }


                    // Food Safety Temperature Action Log
                    case 2:
                    {
                        // Top Region
                        ftText = GetFormattedText("Food Safety Temperature Action Log (°" + settings.TempUnits + ")", typefaceBlackBold, 24);
                        // Sets size 22 on four characters starting at index 35 and leaves the rest
                        // at 24. In "Food Safety Temperature Action Log (°F)" those four are
                        // "(°F)", which assumes TempUnits is a single character.
                        ftText.SetFontSize(22, 35, 4);
                        // Drawn at the starting point (margin, margin), before X is moved to
                        // centre the text. The banner spans the full width between the margins and
                        // is as tall as the title.
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 154, 255)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, pageSize.Width - margin * 2, ftText.Height));
                        ptText.X = (pageSize.Width - ftText.Width) / 2; // center the text
                        dc.DrawText(ftText, ptText);

                        // The subtitle and franchise line sit 8 below the title. The table starts
                        // 42 below that.
                        double toggleSectionTop = margin + ftText.Height + 8;
                        double sectionTop = toggleSectionTop + 42;
                        double dateColumnWidth = 39.36;
                        double productColumnWidth = 59.52;
                        double tempColumnWidth = 40.32;
                        double timeColumnWidth = 42.24;
                        double initialsColumnWidth = 42.24;
                        double ownerColumnWidth = 52.8;
                        // The three action columns split whatever the fixed columns leave. With a
                        // page 816 wide and a margin of 24 this gives 241.92 / 3 = 80.64.
                        double actionColumnWidth = (pageSize.Width - margin * 2 - dateColumnWidth - productColumnWidth - tempColumnWidth * 3 - timeColumnWidth * 3 - initialsColumnWidth * 3 - ownerColumnWidth) / 3;
                        double sessionHeaderHeight = 18;
                        // Each of the three sessions is a group of four columns: temperature,
                        // time, initials and action. With the widths above one session is 205.44
                        // wide.
                        double sessionWidth = tempColumnWidth + timeColumnWidth + initialsColumnWidth + actionColumnWidth;
                        double headerHeight = 54;
                        double subHeaderHeight = 36;
                        double rowHeight = 27;
                        // The header band plus 14 data rows. The 14 rows match the cap on printed
                        // out-of-range entries below.
                        double tableHeight = headerHeight + rowHeight * 14;
                        double instructionsTop = sectionTop + tableHeight + 10;
                        double padding = 5;
                        // This sets the field, not a local. Every later GetFormattedText call that
                        // uses the default size draws at 12 from here on, until the tracking sheet
                        // sets it back to 10.
                        fontSize = 12;
                        double smallFontSize = 10;

                        ftText = GetFormattedText("Complete this form for accurate tracking of actions taken when a temperature falls within the Food Temperature Danger Zone", typefaceBlackBold);
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y = toggleSectionTop;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Franchise #:", typefaceBlackBold);
                        ptText.X = margin + padding;
                        ptText.Y += 24;
                        dc.DrawText(ftText, ptText);

                        ptText.X += ftText.Width + padding;
                        ptText.Y -= 2;
                        // The franchise number is drawn 2 higher and 2 points larger than its
                        // label, directly after it. Y is put back before the next label.
                        ftText = GetFormattedText(franchiseNumber, typefaceBlackBold, fontSize + 2, franchiseNumberBrush);
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Week Ending Date*:", typefaceBlackBold);
                        // The second label is lined up with the left edge of the second session
                        // group.
                        ptText.X = margin + dateColumnWidth + productColumnWidth + sessionWidth + padding;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        ptText.X += ftText.Width + padding;
                        ptText.Y -= 2;
                        // Six days after the date FirstDayOfFiscalWeek returns for refDate, which
                        // is the last day of a seven-day week starting there.
                        var weekEndingDate = refDate.FirstDayOfFiscalWeek().AddDays(6);
                        ftText = GetFormattedText(weekEndingDate.ToShortDateString(), typefaceBlackBold, fontSize + 2, franchiseNumberBrush);
                        dc.DrawText(ftText, ptText);

                        // column headers
                        ptText.X = margin;
                        ptText.Y = sectionTop;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dateColumnWidth, headerHeight));
                        ptText.X += dateColumnWidth;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, productColumnWidth, headerHeight));

                        ftText = GetFormattedText("Date", typefaceBlackBold);
                        ptText.X = margin + (dateColumnWidth - ftText.Width) / 2;
                        ptText.Y = sectionTop + (headerHeight - ftText.Height) / 2;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("Product", typefaceBlackBold);
                        ptText.X = margin + dateColumnWidth + (productColumnWidth - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        // For each session: a header cell spanning the group, four sub-header
                        // cells under it, all filled with that session's colour from
                        // GetActionLogBrush, and then their texts.
                        for (int i = 0; i < 3; i++)
                        {
                            double sessionLeft = margin + dateColumnWidth + productColumnWidth + sessionWidth * i;

                            ptText.X = sessionLeft;
                            ptText.Y = sectionTop;
                            dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, sessionWidth, sessionHeaderHeight));
                            ptText.Y += sessionHeaderHeight;
                            dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, tempColumnWidth, subHeaderHeight));

                            ptText.X += tempColumnWidth;
                            dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, timeColumnWidth, subHeaderHeight));

                            ptText.X += timeColumnWidth;
                            dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, initialsColumnWidth, subHeaderHeight));

                            ptText.X += initialsColumnWidth;
                            dc.DrawRectangle(GetActionLogBrush(i), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, actionColumnWidth, subHeaderHeight));

                            // GetSessionNumText supplies "First ", "Second " or "Third " with its
                            // trailing space, giving for example "Second Logged Temperature".
                            ftText = GetFormattedText(GetSessionNumText(i) + "Logged Temperature", typefaceBlackBold);
                            ptText.X = sessionLeft + (sessionWidth - ftText.Width) / 2;
                            ptText.Y = sectionTop + (sessionHeaderHeight - ftText.Height) / 2;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Temp", typefaceBlackBold);
                            ptText.X = sessionLeft + (tempColumnWidth - ftText.Width) / 2;
                            ptText.Y = sectionTop + sessionHeaderHeight + (subHeaderHeight - ftText.Height) / 2;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Time", typefaceBlackBold);
                            ptText.X = sessionLeft + tempColumnWidth + (timeColumnWidth - ftText.Width) / 2;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Initials", typefaceBlackBold);
                            ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + (initialsColumnWidth - ftText.Width) / 2;
                            dc.DrawText(ftText, ptText);

                            ftText = GetFormattedText("Action Taken", typefaceBlackBold);
                            ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + initialsColumnWidth + (actionColumnWidth - ftText.Width) / 2;
                            dc.DrawText(ftText, ptText);
                        }

                        // final column heading
                        ptText.X = margin + dateColumnWidth + productColumnWidth + sessionWidth * 3;
                        // The owner column follows the three sessions and takes the full header
                        // height, with no session sub-headers.
                        ptText.Y = sectionTop;
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 204, 255, 204)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, ownerColumnWidth, headerHeight));
                        ftText = GetFormattedText("Owner/Manager Initials", typefaceBlackBold, fontSize - 1);
                        // Setting MaxTextWidth wraps the header inside its column. Width and
                        // Height are then measured again, so the centring below uses the wrapped
                        // size.
                        ftText.MaxTextWidth = ownerColumnWidth - padding;
                        ptText.X += (ownerColumnWidth - ftText.Width) / 2;
                        ptText.Y += (headerHeight - ftText.Height) / 2;
                        dc.DrawText(ftText, ptText);

                        // table columns
                        ptText.X = margin;
                        ptText.Y = sectionTop + headerHeight;
                        // Each column is drawn as one box spanning all 14 data rows. The row lines
                        // are drawn across them afterwards.
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, dateColumnWidth, tableHeight - headerHeight));
                        ptText.X += dateColumnWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, productColumnWidth, tableHeight - headerHeight));
                        for (int i = 0; i < 3; i++)
                        {
                            ptText.X = margin + dateColumnWidth + productColumnWidth + sessionWidth * i;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, tempColumnWidth, tableHeight - headerHeight));
                            ptText.X += tempColumnWidth;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, timeColumnWidth, tableHeight - headerHeight));
                            ptText.X += timeColumnWidth;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, initialsColumnWidth, tableHeight - headerHeight));
                            ptText.X += initialsColumnWidth;
                            dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, actionColumnWidth, tableHeight - headerHeight));
                        }

                        ptText.X += actionColumnWidth;
                        dc.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, ownerColumnWidth, tableHeight - headerHeight));

                        // table rows
                        ptText.X = margin;
                        ptText.Y = sectionTop + headerHeight;
                        // Thirteen lines divide the table body into 14 rows of rowHeight.
                        for (int i = 0; i < 13; i++)
                        {
                            ptText.Y += rowHeight;
                            dc.DrawLine(new Pen(Brushes.Black, 1), new Point(ptText.X, ptText.Y), new Point(pageSize.Width - margin, ptText.Y));
                        }

                        // Legend Region
                        ptText.X = margin;
                        ptText.Y = instructionsTop + 8;
                        ftText = GetFormattedText("If a product temperature is taken and the recorded temperature is not within the food safety guidelines of hot or cold products, record the temperature above and follow the procedure below:", typefaceBlackBold);
                        // The legend heading sits in a filled band with 2 points of space above
                        // and below the text.
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(150, 154, 204, 255)), new Pen(Brushes.Black, 1), new Rect(ptText.X, ptText.Y, pageSize.Width - margin * 2, ftText.Height + 4));
                        ptText.X = (pageSize.Width - ftText.Width) / 2;
                        ptText.Y += 2;
                        dc.DrawText(ftText, ptText);

                        // The bullet lines are indented by the date column width and are not
                        // centred.
                        ftText = GetFormattedText("▪ Enter the date and product in the first two boxes. Record the product temperature, along with the time and initials in the \"First Logged Temperature\" area.");
                        ptText.X = margin + dateColumnWidth;
                        ptText.Y += 18;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ If a product temperature is not within the guidelines, the temperature of all surrounding products must be immediately taken (in addition to all other corrective steps).");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Corrective action must then be taken for each and every product that is not found to be within the proper guidelines.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Determine and record the possible corrective action. While corrective action is being taken, do not serve product to customers.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Cold products must be pulled from the sandwich unit while corrective action is being taken as the unit is not designed to reduce temperatures (e.g. place product back into walk-in cooler).");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Hot products must be rapidly heated to the correct temperature (e.g. place the product in the microwave and heat to desired temperature).");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Take and record the temperature of the same product 30 minutes later. If the temperature has recovered, close out the entry with an owner/manager signature.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ If the product is still outside of the acceptable temperature guidelines, then continue to take corrective action. Record the corrective action taken.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ Take and record the product temperature in another 30 minutes (60 minutes later than the initial temperature recording).");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ If the product still has not reached its proper temperature, do not serve it to customers.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ftText = GetFormattedText("▪ The corrective action at this time is to properly label it \"Do Not Use\" and set product aside to be discarded by owner or manager.");
                        ptText.Y += ftText.Height;
                        dc.DrawText(ftText, ptText);

                        ptText.Y += ftText.Height + 4;
                        ftText = GetFormattedText("* The four most recent Temperature Recording & Action Logs must be kept in the restaurant for review");
                        ftText.SetFontSize(fontSize - 2);
                        // Reads the PageSize property, which returns the same pageSize field used
                        // elsewhere.
                        ptText.X = (PageSize.Width - ftText.Width) / 2;
                        dc.DrawText(ftText, ptText);

                        // logged out of range events
                        double row = sectionTop + headerHeight;
                        // The candidates for the log: the reading outcomes 70, 10 and 20, plus 30,
                        // 40, 45, 105 and 106. They are sorted by EventNum, so events that share
                        // EventNum / 100 appear in number order within their group.
                        List<TTEvent> actionEvents = eventData.Where(evt => evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20 ||
                            evt.OutcomeID == 30 || evt.OutcomeID == 40 || evt.OutcomeID == 45 ||
                            evt.OutcomeID == 105 || evt.OutcomeID == 106).OrderBy(evt => evt.EventNum).ToList();

                        // i counts list entries, not drawn rows. An event number with no matching
                        // event uses up one of the 14 tries without leaving a blank row.
                        for (int i = 0; i < outOfRangeEventNums.Count && i < 14; i++)
                        {
                            ptText.X = margin;
                            // The entry's own event fills the first session. If the same number
                            // appears twice in the list, its row is drawn twice.
                            TTEvent evt = actionEvents.FirstOrDefault(e => e.EventNum == outOfRangeEventNums[i]);
                            if (evt != null)
                            {
                                // The group is every candidate whose EventNum / 100 is the same.
                                // For example, 501, 507 and 533 all give 5, while 601 starts
                                // another group.
                                List<TTEvent> subEvts = actionEvents.Where(e => e.EventNum / 100 == evt.EventNum / 100).ToList();

                                // day
                                ftText = GetFormattedText(evt.EventDateTime.ToString("MM/dd"), typeface);
                                ptText.X = margin + (dateColumnWidth - ftText.Width) / 2;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                // Drawn 1.5 points smaller than the default and wrapped to the
                                // column width minus padding, so longer item names take two lines.
                                ftText = GetFormattedText(evt.Item, typeface, fontSize - 1.5);
                                ftText.MaxTextWidth = productColumnWidth - padding;
                                ptText.X = margin + dateColumnWidth + 3;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                // The left edge of the first session. The second and third
                                // sessions shift it by one and two sessionWidth.
                                double sessionLeft = margin + dateColumnWidth + productColumnWidth;

                                ftText = GetFormattedText(BuildTempValue(evt.Temp));
                                ptText.X = sessionLeft + (tempColumnWidth - ftText.Width) / 2;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                // "t" prints only the first character of the AM/PM designator. For
                                // example, 2:05 PM prints as "2:05 P" in cultures that use that
                                // designator.
                                ftText = GetFormattedText(evt.EventDateTime.ToString("h:mm t"), typeface);
                                ptText.X = sessionLeft + tempColumnWidth + (timeColumnWidth - ftText.Width) / 2;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                // GetInitials returns a string on every path, so Length is read
                                // without a null check.
                                string initials = GetInitials(evt.User);
                                ftText = GetFormattedText(initials);
                                if (initials.Length > 3)
                                {
                                    ftText.SetFontSize(smallFontSize);
                                }
                                ftText.MaxTextWidth = initialsColumnWidth - padding;
                                ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + (initialsColumnWidth - ftText.Width) / 2;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                // The action text is wrapped to the action column width and
                                // centred on the wrapped width.
                                ftText = GetFormattedText(evt.CorrectiveOption, typeface);
                                ftText.MaxTextWidth = actionColumnWidth;
                                ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + initialsColumnWidth + (actionColumnWidth - ftText.Width) / 2;
                                ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                dc.DrawText(ftText, ptText);

                                evt = null;
                                // The second session is built around the first event in the group
                                // with outcome 30, 40 or 45.
                                evt = subEvts.FirstOrDefault(e => e.OutcomeID == 30 || e.OutcomeID == 40 || e.OutcomeID == 45);
                                if (evt != null)
                                {
                                    // Found by reference within subEvts. Its index splits the
                                    // group into the part before it, searched for the second
                                    // session, and the part after it, searched for the third.
                                    int idx = subEvts.IndexOf(evt);
                                    sessionLeft = margin + dateColumnWidth + productColumnWidth + sessionWidth;
                                    // Walks backward from the event just before it, down to index
                                    // 1. It draws the nearest reading with outcome 70, 10 or 20
                                    // and stops at the first one found.
                                    for (int j = idx - 1; j > 0; j--)
                                    {
                                        evt = subEvts[j];
                                        if (evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20)
                                        {
                                            ftText = GetFormattedText(BuildTempValue(evt.Temp));
                                            ptText.X = sessionLeft + (tempColumnWidth - ftText.Width) / 2;
                                            ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                            dc.DrawText(ftText, ptText);

                                            ftText = GetFormattedText(evt.EventDateTime.ToString("h:mm t"), typeface);
                                            ptText.X = sessionLeft + tempColumnWidth + (timeColumnWidth - ftText.Width) / 2;
                                            ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                            dc.DrawText(ftText, ptText);

                                            initials = GetInitials(evt.User);
                                            ftText = GetFormattedText(initials);
                                            if (initials.Length > 3)
                                            {
                                                ftText.SetFontSize(smallFontSize);
                                            }
                                            ftText.MaxTextWidth = initialsColumnWidth - padding;
                                            ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + (initialsColumnWidth - ftText.Width) / 2;
                                            ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                            dc.DrawText(ftText, ptText);

                                            // A reading with outcome 70 shows "(recovered)" in the
                                            // action cell. Any other reading shows its
                                            // CorrectiveOption.
                                            if (evt.OutcomeID == 70)
                                            {
                                                ftText = GetFormattedText("(recovered)", typeface);
                                            }
                                            else
                                            {
                                                ftText = GetFormattedText(evt.CorrectiveOption, typeface);
                                            }
                                            ftText.MaxTextWidth = actionColumnWidth;
                                            ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + initialsColumnWidth + (actionColumnWidth - ftText.Width) / 2;
                                            ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                            dc.DrawText(ftText, ptText);

                                            break;
                                        }
                                    }

                                    // Each later 30, 40 or 45 event in the group writes into the
                                    // third session of this same row.
                                    sessionLeft = margin + dateColumnWidth + productColumnWidth + sessionWidth * 2;
                                    for (int j = idx + 1; j < subEvts.Count; j++)
                                    {
                                        if (subEvts[j].OutcomeID == 30 || subEvts[j].OutcomeID == 40 || subEvts[j].OutcomeID == 45)
                                        {
                                            evt = null;
                                            // Looks back from just before that event to just after
                                            // the second-session event, and draws the nearest
                                            // reading between them.
                                            for (int k = j - 1; k > idx; k--)
                                            {
                                                evt = subEvts[k];
                                                if (evt.OutcomeID == 70 || evt.OutcomeID == 10 || evt.OutcomeID == 20)
                                                {
                                                    ftText = GetFormattedText(BuildTempValue(evt.Temp));
                                                    ptText.X = sessionLeft + (tempColumnWidth - ftText.Width) / 2;
                                                    ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                                    dc.DrawText(ftText, ptText);

                                                    ftText = GetFormattedText(evt.EventDateTime.ToString("h:mm t"), typeface);
                                                    ptText.X = sessionLeft + tempColumnWidth + (timeColumnWidth - ftText.Width) / 2;
                                                    ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                                    dc.DrawText(ftText, ptText);

                                                    initials = GetInitials(evt.User);
                                                    ftText = GetFormattedText(initials);
                                                    if (initials.Length > 3)
                                                    {
                                                        ftText.SetFontSize(smallFontSize);
                                                    }
                                                    ftText.MaxTextWidth = initialsColumnWidth - padding;
                                                    ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + (initialsColumnWidth - ftText.Width) / 2;
                                                    ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                                    dc.DrawText(ftText, ptText);

                                                    if (evt.OutcomeID == 70)
                                                    {
                                                        ftText = GetFormattedText("(recovered)", typeface);
                                                    }
                                                    else
                                                    {
                                                        ftText = GetFormattedText(evt.CorrectiveOption, typeface);
                                                    }
                                                    ftText.MaxTextWidth = actionColumnWidth;
                                                    ptText.X = sessionLeft + tempColumnWidth + timeColumnWidth + initialsColumnWidth + (actionColumnWidth - ftText.Width) / 2;
                                                    ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                                    dc.DrawText(ftText, ptText);

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                evt = null;
                                // The last 105 or 106 event in the group wins. 105 prints that
                                // user's initials in the owner column and 106 prints a dash. With
                                // neither, the owner cell stays empty.
                                evt = subEvts.LastOrDefault(e => e.OutcomeID == 105 || e.OutcomeID == 106);
                                if (evt != null)
                                {
                                    if (evt.OutcomeID == 105)
                                    {
                                        initials = GetInitials(evt.User);
                                        ftText = GetFormattedText(initials);
                                        if (initials.Length > 3)
                                        {
                                            ftText.SetFontSize(smallFontSize);
                                        }
                                        ftText.MaxTextWidth = ownerColumnWidth - padding;
                                    }
                                    else
                                    {
                                        ftText = GetFormattedText("-");
                                    }

                                    ptText.X = margin + dateColumnWidth + productColumnWidth + sessionWidth * 3 + (ownerColumnWidth - ftText.Width) / 2;
                                    ptText.Y = row + (rowHeight - ftText.Height) / 2;
                                    dc.DrawText(ftText, ptText);
                                }

                                // The row advances only when an event was drawn, so matched
                                // entries are packed together from the top of the table.
                                row += rowHeight;
                            }
                        }

                        break;
                    }
                }
            }


            // The page uses the full page rectangle for both its bleed box and its content box.
            return new DocumentPage(drawingVisual, pageSize, new Rect(pageSize), new Rect(pageSize));
        }
        #endregion


        #region Methods
        /// <summary>
        /// The page count never depends on the data. Resetting currentPage marks
        /// outOfRangeEventNums as stale, so the next action-log request redraws the tracking sheet
        /// first.
        /// </summary>
        private void PaginateData()
        {
            pageCount = 2;
            currentPage = 1;
        }

        /// <summary>
        /// Uses the typeface field and the fontSize field, so the size depends on which page last
        /// set fontSize.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            return GetFormattedText(text, typeface);
        }

        /// <summary>
        /// The parameter hides the typeface field, so callers can pass the bold typeface and still
        /// get the shared default size.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface)
        {
            // Null text, such as a missing item name or corrective option, is drawn as nothing
            // instead of failing.
            if (text == null)
            {
                text = "";
            }

            // Measured in the current culture, left to right, in black. These measurements are the
            // Width and Height values used for all centring.
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black);
        }

        /// <summary>
        /// Like the overload above but with an explicit size. The fontSize field is ignored.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface, double fontsize)
        {
            if (text == null)
            {
                text = "";
            }

            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontsize, Brushes.Black);
        }

        /// <summary>
        /// The only overload that takes a brush. The tracking sheet uses it for the coloured
        /// temperatures and the action log for its franchise and date values.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface, double fontsize, Brush brush)
        {
            if (text == null)
            {
                text = "";
            }

            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontsize, brush);
        }

        /// <summary>
        /// Gives the header fill for session 0, 1 or 2 of the action log. A new SolidColorBrush is
        /// made on each call for sessions 0 and 2.
        /// </summary>
        private Brush GetActionLogBrush(int i)
        {
            Brush result;
            switch (i)
            {
                case 0: result = new SolidColorBrush(Color.FromArgb(150, 255, 255, 154)); break;
                case 1: result = Brushes.NavajoWhite; break;
                case 2: result = new SolidColorBrush(Color.FromArgb(150, 255, 101, 0)); break;
                // Any other index returns null, which DrawRectangle treats as no fill.
                default: result = null; break;
            }
            return result;
        }

        /// <summary>
        /// Keys are lower case because GetTempInfo compares them with Item.Trim().ToLower(). Their
        /// order matches the 13 product labels drawn on the tracking sheet.
        /// </summary>
        private Dictionary<string, TempInfo> CreateSandwichUnitDict()
        {
            return new Dictionary<string, TempInfo>
            {
                { "meatballs", new TempInfo() },
                { "steak", new TempInfo() },
                { "chicken", new TempInfo() },
                { "ham", new TempInfo() },
                { "roast beef", new TempInfo() },
                { "turkey", new TempInfo() },
                { "cold cut combo", new TempInfo() },
                { "tuna", new TempInfo() },
                { "lettuce", new TempInfo() },
                { "tomato", new TempInfo() },
                { "cucumbers", new TempInfo() },
                { "green peppers", new TempInfo() },
                { "onions", new TempInfo() }
            };
        }

        /// <summary>
        /// Four equipment rows in page order. The "reach-in cooler" entry also takes items named
        /// "front/back line" and fills the row labelled Front/Back Line Holding Unit.
        /// </summary>
        private Dictionary<string, TempInfo> CreateEquipUnitDict()
        {
            return new Dictionary<string, TempInfo>
            {
                { "bread temperature", new TempInfo() },
                { "reach-in cooler", new TempInfo() },
                { "walk-in cooler", new TempInfo() },
                { "freezer", new TempInfo() }
            };
        }

        /// <summary>
        /// For each item of the chosen unit, keeps the first event of each EventNum / 100 group. It
        /// then picks the AM reading nearest amTargetTime and the PM reading nearest pmTargetTime
        /// and records their values. Across all items, it reports the earliest chosen AM and PM
        /// times and the initials of whoever took them.
        /// </summary>
        private Dictionary<string, TempInfo> GetTempInfo(byte unitType, List<TTEvent> dailyTempData, TimeSpan amTargetTime, TimeSpan pmTargetTime, out TimeSpan? amStartTime, out TimeSpan? pmStartTime, out string amInitials, out string pmInitials)
        {
            // A new dictionary on every call, so values from one day never carry over into the
            // next.
            Dictionary<string, TempInfo> infoDict = (unitType == SANDWICH_UNIT) ? CreateSandwichUnitDict() : CreateEquipUnitDict();
            // MaxValue ensures the first chosen reading always becomes the earliest so far.
            TimeSpan amStart = TimeSpan.MaxValue;
            TimeSpan pmStart = TimeSpan.MaxValue;

            // Out parameters must be assigned on every path. They stay null when no item had a
            // reading in that half of the day.
            amStartTime = null; pmStartTime = null;
            amInitials = null; pmInitials = null;

            foreach (KeyValuePair<string, TempInfo> info in infoDict)
            {
                long seq = 0;

                // day data for current item
                List<TTEvent> itemsToday;

                // Item names are trimmed and lower-cased before comparing, so " Steak " matches
                // "steak". An Item of null would throw here.
                if (info.Key != "reach-in cooler")
                {
                    itemsToday = dailyTempData.Where(evt => evt.Item.Trim().ToLower() == info.Key).OrderBy(evt => evt.EventNum).ToList();
                }
                else
                {
                    itemsToday = dailyTempData.Where(evt => evt.Item.Trim().ToLower() == info.Key || evt.Item.Trim().ToLower() == "front/back line").OrderBy(evt => evt.EventNum).ToList();
                }

                // drop sequence numbers otherwise only reading the first temp taken when there is multiple confirmations
                List<TTEvent> trimmedItemsToday = new List<TTEvent>(itemsToday.Count);

                // Events are sorted by EventNum, so groups ascend. For example, 501, 502 and 601
                // give groups 5, 5 and 6, and only 501 and 601 are kept.
                if (itemsToday.Count > 0)
                {
                    seq = itemsToday[0].EventNum / 100;
                    trimmedItemsToday.Add(itemsToday[0]);

                    for (int i = 1; i < itemsToday.Count; i++)
                    {
                        long tmp = itemsToday[i].EventNum / 100;

                        if (tmp > seq)
                        {
                            trimmedItemsToday.Add(itemsToday[i]);
                            seq = tmp;
                        }
                    }
                }

                // Strictly before noon counts as AM. A reading at exactly 12:00 goes to PM.
                List<TTEvent> amItemsToday = trimmedItemsToday.Where(evt => evt.EventDateTime.TimeOfDay < new TimeSpan(12, 0, 0)).OrderBy(evt => evt.EventDateTime).ToList();
                List<TTEvent> pmItemsToday = trimmedItemsToday.Where(evt => evt.EventDateTime.TimeOfDay >= new TimeSpan(12, 0, 0)).OrderBy(evt => evt.EventDateTime).ToList();
                TTEvent evtToday = null;
                TimeSpan diff;
                TimeSpan bestDiff;

                // am question
                bestDiff = TimeSpan.MaxValue;
                // The distance is taken in either direction from the target. For example, with a
                // target of 10:00, a reading at 9:45 gives 15 minutes and one at 10:05 gives 5, so
                // 10:05 is chosen.
                foreach (TTEvent evt in amItemsToday)
                {
                    if (evt.EventDateTime.TimeOfDay > amTargetTime)
                    {
                        diff = evt.EventDateTime.TimeOfDay - amTargetTime;
                    }
                    else
                    {
                        diff = amTargetTime - evt.EventDateTime.TimeOfDay;
                    }

                    // Because the list is sorted by time and ties pass with <=, the later of two
                    // equally close readings wins. For example, 9:50 and 10:10 against 10:00
                    // choose 10:10.
                    if (diff <= bestDiff)
                    {
                        evtToday = evt;
                        bestDiff = diff;
                    }
                }

                // With no AM reading, the item's TempInfo keeps its defaults: empty temperature,
                // not in range, no event number.
                if (evtToday != null)
                {
                    info.Value.AmTemp = BuildTempValue(evtToday.Temp);
                    // Kept across items. For example, if meatballs chose 9:55 and steak chose
                    // 9:40, the AM time becomes 9:40 and the initials come from the steak
                    // reading's user.
                    if (evtToday.EventDateTime.TimeOfDay < amStart)
                    {
                        amStartTime = amStart = evtToday.EventDateTime.TimeOfDay;
                        amInitials = GetInitials(evtToday.User);
                    }

                    // Only outcome 70 counts as in range. Any other outcome stores the event
                    // number so the tracking sheet can pass it to the action log.
                    if (evtToday.OutcomeID == 70)
                    {
                        info.Value.AmInRange = true;
                    }
                    else
                    {
                        info.Value.AmEventNum = evtToday.EventNum;
                    }
                }

                // pm question
                bestDiff = TimeSpan.MaxValue;
                // Cleared so that the AM choice is not treated as a PM reading when this item has
                // no afternoon events.
                evtToday = null;
                foreach (TTEvent evt in pmItemsToday)
                {
                    if (evt.EventDateTime.TimeOfDay > pmTargetTime)
                    {
                        diff = evt.EventDateTime.TimeOfDay - pmTargetTime;
                    }
                    else
                    {
                        diff = pmTargetTime - evt.EventDateTime.TimeOfDay;
                    }

                    // Same tie rule as AM: the later of two equally close afternoon readings is
                    // kept.
                    if (diff <= bestDiff)
                    {
                        evtToday = evt;
                        bestDiff = diff;
                    }
                }

                if (evtToday != null)
                {
                    info.Value.PmTemp = BuildTempValue(evtToday.Temp);
                    if (evtToday.EventDateTime.TimeOfDay < pmStart)
                    {
                        pmStartTime = pmStart = evtToday.EventDateTime.TimeOfDay;
                        pmInitials = GetInitials(evtToday.User);
                    }

                    if (evtToday.OutcomeID == 70)
                    {
                        info.Value.PmInRange = true;
                    }
                    else
                    {
                        info.Value.PmEventNum = evtToday.EventNum;
                    }
                }
            }

            return infoDict;
        }

        /// <summary>
        /// Shortens a user name for the narrow initials cells. Null, empty or space-only names give
        /// an empty string.
        /// </summary>
        private string GetInitials(string user)
        {
            if (!String.IsNullOrEmpty(user))
            {
                // Splits on spaces and drops empty entries, so "  ab   cd " becomes "ab" and "cd".
                // A name of spaces only gives an empty array and falls through to the final
                // return.
                string[] words = user.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (words == null)
                {
                    return "";
                }
                // A single word of up to 7 characters is kept whole. A longer one is cut to its
                // first 6 characters, so "Supervisor" becomes "Superv".
                if (words.Length == 1)
                {
                    if (words[0].Length <= 7)
                    {
                        return words[0];
                    }

                    return words[0].Substring(0, 6);
                }
                else if (words.Length == 2)
                {
                    // Two words give their two first letters in upper case, so "xx yy" becomes
                    // "XY".
                    return (words[0].Substring(0, 1) + words[1].Substring(0, 1)).ToUpper();
                }
                else if (words.Length >= 3)
                {
                    // Three or more words use only the first three, so "aa bb cc dd" becomes
                    // "ABC".
                    return (words[0].Substring(0, 1) + words[1].Substring(0, 1) + words[2].Substring(0, 1)).ToUpper();
                }
            }

            return "";
        }

        /// <summary>
        /// Turns a stored reading into display text in the configured unit and precision. It
        /// returns an empty string when there is no value, when the value is at or below
        /// App.NULL_TEMP_VALUE, or when the precision is not 0, 1 or 2.
        /// </summary>
        public string BuildTempValue(short? celsius)
        {
            string temp = "";

            // A null value fails both checks. Values at or below the marker are treated as no
            // reading and print nothing.
            if (celsius.HasValue && celsius > App.NULL_TEMP_VALUE)
            {
                // The stored value is offset by 100 degrees and scaled by 100
                double rawTemp = Convert.ToDouble(celsius) / 100 + 100;
                char temp_unit = settings.TempUnits;
                byte temp_res = settings.TempRes;

                if (temp_unit == 'F')
                {
                    // For example, a stored -7500 gives 25 °C, which becomes 77 °F. A stored
                    // -10000 gives 0 °C, which becomes 32 °F.
                    rawTemp = rawTemp * 9 / 5 + 32;
                }

                // The number of decimals is 0, 1 or 2. Formatting uses the current culture, so the
                // decimal separator follows the machine's settings.
                switch (temp_res)
                {
                    case 0: temp = rawTemp.ToString("F0"); break;
                    case 1: temp = rawTemp.ToString("F1"); break;
                    case 2: temp = rawTemp.ToString("F2"); break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Pads the number to 19 digits and reads the last two. For example, 12345 gives "45", so
        /// 45. Zero returns 0 without formatting.
        /// </summary>
        private int GetSeqNum(long eventNum)
        {
            byte seq = 0;

            if (eventNum != 0)
            {
                seq = Byte.Parse(eventNum.ToString("d19").Substring(17, 2));
            }
            return seq;
        }

        /// <summary>
        /// Reads the four digits just before the last two of the 19-digit form. For example, 12345
        /// gives "0123", so 123.
        /// </summary>
        private int GetGrpNum(long eventNum)
        {
            byte grp = 0;

            if (eventNum != 0)
            {
                grp = Byte.Parse(eventNum.ToString("d19").Substring(13, 4));
            }
            return grp;
        }

        /// <summary>
        /// Header prefix for session 0, 1 or 2, with a trailing space so it can be joined directly
        /// to the header text. Any other index gives an empty string.
        /// </summary>
        private string GetSessionNumText(int i)
        {
            string result = "";
            switch (i)
            {
                case 0: result = "First "; break;
                case 1: result = "Second "; break;
                case 2: result = "Third "; break;
            }
            return result;
        }
        #endregion
    }
}
