/*
 * Lays out the rows of a Telerik grid as fixed-size printed pages for a WPF document paginator.
 * The constructor stores the columns, their widths and the layout measures, then runs
 * PaginateData, which works out how many rows fit on a page and how many pages there are; setting
 * PageSize runs it again. GetPage draws each page into a DrawingVisual: a report heading, column
 * headers, then rows, each row colored by GetBrush from its event outcome. Ungrouped rows are
 * found from the page number, but grouped rows continue from a position kept in fields, so grouped
 * pages have to be requested in order from page 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using BRADEVAN;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace GARLALIX
{
    class TempsReportPaginator : DocumentPaginator
    {
        private GridViewDataControl grid;
        private List<GridViewColumn> columns;
        private List<double> columnWidths;

        /// <summary>
        /// Resume point for grouped data: the group index and the item index inside that group
        /// where the next page starts. Both begin at 0, and only GetPage changes them, so each
        /// grouped page follows on from the page drawn before it.
        /// </summary>
        private int groupCounter, groupItemCounter;
        private Typeface typeface;
        private double fontSize;
        private double margin;
        private double headerGap;
        private string title, subtitle;
        private bool useDoubleRowHeight;
        private bool usingMultipleAnswers;
        private string templateName;

        /// <summary>
        /// Set by PaginateData: rowsPerPage is the number of data rows on a page, and pageCount is
        /// at least 1.
        /// </summary>
        private int rowsPerPage;
        private int pageCount;

        private Size pageSize;

        /// <summary>
        /// colWidths is indexed in step with cols, so it needs at least as many entries; the
        /// RadGridView is kept as its GridViewDataControl base.
        /// </summary>
        public TempsReportPaginator(RadGridView grid, List<GridViewColumn> cols, List<double> colWidths, Typeface typeface, double fontSize, double margin, double headerGap, string title, string subtitle, Size pageSize, bool useDoubleRowHeight, bool usingMultipleAnswers, string templateName = null)
          : base()
        {
            this.grid = grid;

            this.columns = cols;
            this.columnWidths = colWidths;
            this.typeface = typeface;
            this.fontSize = fontSize;
            this.margin = margin;
            this.headerGap = headerGap;
            this.pageSize = pageSize;
            this.title = title;
            this.subtitle = subtitle;
            this.useDoubleRowHeight = useDoubleRowHeight;
            this.usingMultipleAnswers = usingMultipleAnswers;
            this.templateName = templateName;
            // Runs last, after every measure it reads has been assigned.
            PaginateData();
        }

        public override int PageCount
        {
            get { return pageCount; }
        }

        public override Size PageSize
        {
            get { return pageSize; }
            set
            {
                pageSize = value;
                // A new size changes how many rows fit, so rows per page and the page count are
                // computed again.
                PaginateData();
            }
        }

        public override bool IsPageCountValid
        {
            // The count is computed eagerly in PaginateData, so it is always reported as final.
            get { return true; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Everything on the page is drawn into this visual, which becomes the DocumentPage
            // content; pt is the moving draw position, starting at the top-left margin.
            DrawingVisual dv = new DrawingVisual();
            Point pt = new Point(margin, margin);
            using (DrawingContext dc = dv.RenderOpen())
            {
                FormattedText formatedText;

               

                //Print Title
                Typeface myTypeface = new Typeface("Calibri");
                // The heading depends on the grid's Name: the template grid adds templateName in
                // brackets, the admin grid adds [Supervisor], and any other grid gets the plain
                // heading.
                if (grid.Name == "TemplateGridView")
                    formatedText = GetFormattedText("Temp-Taker Report [" + templateName + "]", myTypeface);
                else
                    formatedText = GetFormattedText(grid.Name == "AdminGridView" ? "Temp-Taker Report [Supervisor]" : "Temp-Taker Report", myTypeface);
                formatedText.SetFontSize(12);
                dc.DrawText(formatedText, pt);
                Typeface smallTypeface = new Typeface(myTypeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                if (!String.IsNullOrEmpty(title))
                {
                    formatedText = GetFormattedText(title, smallTypeface);
                    formatedText.SetFontSize(14.5);
                    // The title is centred across the full page width on the heading line; pt.Y
                    // does not change.
                    pt.X = (pageSize.Width - formatedText.Width) / 2;
                    dc.DrawText(formatedText, pt);
                }

                //Print page header
                formatedText = GetFormattedText("Page " + (pageNumber + 1).ToString() + " of " + PageCount.ToString(), myTypeface);
                formatedText.SetFontSize(12);
                // Right-aligned so the page label ends at the right margin, still on the heading
                // line.
                pt.X = pageSize.Width - margin - formatedText.Width;
                dc.DrawText(formatedText, pt);

                pt.X = margin;
                // Moves down one line less 2 units, so the printed-date line sits close under the
                // heading.
                pt.Y += formatedText.Height - 2;
                formatedText = GetFormattedText("Printed: " + DateTime.Today.ToShortDateString(), myTypeface);
                formatedText.SetFontSize(12);
                dc.DrawText(formatedText, pt);

                if (!String.IsNullOrEmpty(subtitle))
                {
                    // Moves down by 16 less the date line's height; with a 15-unit date line the
                    // subtitle starts 1 unit below the date's top and is centred beside it.
                    pt.Y += 16 - formatedText.Height;

                    formatedText = GetFormattedText(subtitle, new Typeface(smallTypeface.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal));
                    formatedText.SetFontSize(13.5);
                    pt.X = (pageSize.Width - formatedText.Width) / 2;
                    dc.DrawText(formatedText, pt);
                }

                // With no rows, the page shows only the heading block and a notice. PaginateData
                // makes pageCount 1 in that case, so this is the only page.
                if (grid.Items.Count == 0)
                {
                    formatedText = GetFormattedText("No Data Found...", myTypeface);
                    pt.X = margin;
                    pt.Y += 32;
                    dc.DrawText(formatedText, pt);
                    return new DocumentPage(dv, pageSize, new Rect(pageSize), new Rect(pageSize));
                }
                //Output column names
                pt.X = margin;
                // Y is set absolutely rather than advanced, so headerGap has to cover the heading
                // block drawn above it.
                pt.Y = margin + headerGap;

                for (int i = 0; i < columns.Count; i++)
                {
                    Typeface boldTypeface = new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                    formatedText = GetFormattedText(columns[i].Header.ToString(), boldTypeface);
                    
                    formatedText.SetFontSize(fontSize);
                    dc.DrawText(formatedText, pt);
                    // Header cells step right by each column's width, the same stepping the row
                    // cells use below, so headers line up over their data.
                    pt.X += columnWidths[i];
                }
                pt.X = margin;
                // The height of the last header drawn serves as the header row height.
                pt.Y += formatedText.Height;

                //Draw line below header columns
                dc.DrawLine(new Pen(Brushes.Black, 1),
                  new Point(pt.X, pt.Y), new Point(pageSize.Width - margin, pt.Y));

                //Output row data
                int i2 = 0;

                var regularTypeface = new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                formatedText = GetFormattedText("Hello", regularTypeface);
                formatedText.SetFontSize(fontSize);
                // Row height is measured from sample text at fontSize. Double-height rows use 0.88
                // × 2 of a line, the same factor PaginateData divides by, so a 20-unit line gives
                // 35.2 per row.
                double rowHeight = useDoubleRowHeight ? formatedText.Height * .88 * 2 : formatedText.Height;
                // Groups is non-null when the grid is grouped; rows are then drawn group by group
                // instead of by absolute row index.
                if (grid.Items.Groups != null)
                {
                    // Starts from the saved group and item rather than from pageNumber, so what a
                    // page shows depends on which page was drawn before it.
                    for (int groupId = groupCounter; groupId < grid.Items.Groups.Count; groupId++)
                    {
                        var group = grid.Items.Groups[groupId];
                        var qGroup = group as QueryableCollectionViewGroup;
                        // Groups that are not a QueryableCollectionViewGroup are passed over and
                        // draw nothing.
                        if (qGroup != null)
                        {
                            for (int eventId = groupItemCounter; eventId < qGroup.Items.Count; eventId++)
                            {
                                // Page full: save where the next page resumes, then set groupId so
                                // that the loop's increment makes it Int32.MaxValue, which ends
                                // the outer loop after this group's bottom line. i2 counts only
                                // the rows on this page.
                                if (i2 >= rowsPerPage)
                                {
                                    groupCounter = groupId;
                                    groupItemCounter = eventId;
                                    groupId = Int32.MaxValue - 1;
                                    break;
                                }
                                // Items are taken as TTEvent, and GetBrush reads OutcomeID from
                                // what it receives, so an item of another type reaches it as null.
                                var textColor = GetBrush(qGroup.Items[eventId] as TTEvent, grid.Name == "AdminGridView");
                                // Every second row on the page gets a light grey band starting 2
                                // units below the row top; its height is clamped at 0 for very
                                // small rows.
                                if (i2 % 2 == 1)
                                {
                                    dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(240, 240, 240)), null, new Rect(pt.X, pt.Y + 2, pageSize.Width - margin * 2, rowHeight - 2 < 0 ? 0 : rowHeight - 2));
                                }
                                for (int j = 0; j < columns.Count; j++)
                                {
                                    var col = columns[j];
                                    // Question, and Answer when several answers are in use, wrap
                                    // into at most two lines at 88% size within the column width
                                    // less 6, shifted down 2 units. The shift is undone after
                                    // drawing, so the next cell stays on the row's line.
                                    if (col.UniqueName == "Question" || (col.UniqueName == "Answer" && usingMultipleAnswers))
                                    {
                                        string colVal = (col as GridViewDataColumn).GetValueForItem(qGroup.Items[eventId]) == null ?
                                          null : (col as GridViewDataColumn).GetValueForItem(qGroup.Items[eventId]).ToString();
                                        formatedText = GetFormattedText(colVal, regularTypeface);
                                        formatedText.SetFontSize(fontSize * .88);
                                        formatedText.MaxTextWidth = columnWidths[j] - 6;
                                        formatedText.MaxLineCount = 2;
                                        formatedText.LineHeight = fontSize * .9;
                                        pt.Y += 2;
                                        formatedText.SetForegroundBrush(textColor);
                                    }
                                    else if (col is GridViewDataColumn)
                                    {
                                        string colVal = (col as GridViewDataColumn).GetValueForItem(qGroup.Items[eventId]) == null ?
                                          null : (col as GridViewDataColumn).GetValueForItem(qGroup.Items[eventId]).ToString();
                                        formatedText = GetFormattedText(colVal, regularTypeface);
                                        formatedText.SetFontSize(fontSize);
                                        formatedText.SetForegroundBrush(textColor);
                                    }
                                    else
                                    {
                                        // Any column that is not a GridViewDataColumn is read as a
                                        // GridViewExpressionColumn.
                                        string colVal = (col as GridViewExpressionColumn).GetValueForItem(qGroup.Items[eventId]) == null ?
                                          null : (col as GridViewExpressionColumn).GetValueForItem(qGroup.Items[eventId]).ToString();
                                        formatedText = GetFormattedText(colVal, regularTypeface);
                                        formatedText.SetFontSize(fontSize);
                                        formatedText.SetForegroundBrush(textColor);
                                    }

                                    dc.DrawText(formatedText, pt);
                                    pt.X += columnWidths[j];
                                    if (col.UniqueName == "Question" || (col.UniqueName == "Answer" && usingMultipleAnswers))
                                    {
                                        pt.Y -= 2;
                                    }
                                }
                                pt.X = margin;

                                
                                // Rows advance by the fixed rowHeight, whatever height the wrapped
                                // text actually takes.
                                pt.Y += rowHeight;
                                i2++;
                            }
                           
                            // The group was printed to its end, so the next group starts at its
                            // first item.
                            if (groupId != Int32.MaxValue - 1)
                            {
                                //We run out of groups in the middle of the page.
                                groupItemCounter = 0;
                            }
                            
                            //draw bottom border for each group
                            dc.DrawLine(new Pen(Brushes.Black, 1),
                              new Point(margin, pt.Y), new Point(pageSize.Width - margin, pt.Y));
                            
                        }
                    }
                }
                else
                {
                    // Without grouping, a page shows the slice of rows at its own index: with 40
                    // rows per page, zero-based page 2 shows rows 80 to 119, stopping early on the
                    // last page.
                    for (int row = pageNumber * rowsPerPage; row < pageNumber * rowsPerPage + rowsPerPage; row++)
                    {
                        if (row >= grid.Items.Count) //If the last page is only a partial page
                            break;
                        var textColor = GetBrush(grid.Items[row] as TTEvent, grid.Name == "AdminGridView");
                        // Banding here uses the absolute row index, not the per-page counter used
                        // in the grouped branch.
                        if (row % 2 == 1)
                        {
                            dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(240, 240, 240)), null, new Rect(pt.X, pt.Y + 2, pageSize.Width - margin * 2, rowHeight - 2 < 0 ? 0 : rowHeight - 2));
                        }
                        for (int j = 0; j < columns.Count; j++)
                        {
                            var col = columns[j];
                            if (col.UniqueName == "Question" || (col.UniqueName == "Answer" && usingMultipleAnswers))
                            {
                                string colVal = (col as GridViewDataColumn).GetValueForItem(grid.Items[row]) == null ?
                                  null : (col as GridViewDataColumn).GetValueForItem(grid.Items[row]).ToString();
                                formatedText = GetFormattedText(colVal, regularTypeface);
                                formatedText.SetFontSize(fontSize * .88);
                                formatedText.MaxTextWidth = columnWidths[j] - 6;
                                formatedText.MaxLineCount = 2;
                                formatedText.LineHeight = fontSize * .9;
                                pt.Y += 2;
                                formatedText.SetForegroundBrush(textColor);
                            }
                            else if (col is GridViewDataColumn)
                            {
                                string colVal = (col as GridViewDataColumn).GetValueForItem(grid.Items[row]) == null ?
                                  null : (col as GridViewDataColumn).GetValueForItem(grid.Items[row]).ToString();
                                formatedText = GetFormattedText(colVal, regularTypeface);
                                formatedText.SetFontSize(fontSize);
                                formatedText.SetForegroundBrush(textColor);
                            }
                            else
                            {
                                string colVal = (col as GridViewExpressionColumn).GetValueForItem(grid.Items[row]) == null ?
                                  null : (col as GridViewExpressionColumn).GetValueForItem(grid.Items[row]).ToString();
                                formatedText = GetFormattedText(colVal, regularTypeface);
                                formatedText.SetFontSize(fontSize);
                                formatedText.SetForegroundBrush(textColor);
                            }
                           
                            dc.DrawText(formatedText, pt);
                            pt.X += columnWidths[j];
                            if (col.UniqueName == "Question" || (col.UniqueName == "Answer" && usingMultipleAnswers))
                            {
                                pt.Y -= 2;
                            }
                        }
                        pt.X = margin;
                        pt.Y += rowHeight;
                    }
                }
            }
            // The page, bleed and content boxes all equal the full page size.
            return new DocumentPage(dv, pageSize, new Rect(pageSize), new Rect(pageSize));
        }

        /// <summary>
        /// Row capacity is the page height less both margins and headerGap, divided by a sample
        /// line's height and rounded down, less one row for the column header line. For example,
        /// height 1056, margin 48, headerGap 60 and a 20-unit line give 900 / 20 = 45, so 44 rows;
        /// 100 items then need ceil(100 / 44) = 3 pages.
        /// </summary>
        void PaginateData()
        {
            FormattedText formattedText = GetFormattedText("ABCDEFGHIJKL1234567890!@#$%^&*()_+{}|");
            if(useDoubleRowHeight)
                rowsPerPage = (int)((pageSize.Height - (margin * 2) - headerGap) / (formattedText.Height * .88 * 2));
            else
                rowsPerPage = (int)((pageSize.Height - (margin * 2) - headerGap) / (formattedText.Height));
            rowsPerPage--;
            pageCount = (int)Math.Ceiling((double)grid.Items.Count / (double)rowsPerPage);
            // An empty grid still gets one page, so the no-data notice can print.
            if (pageCount == 0) pageCount = 1;
        }

        FormattedText GetFormattedText(string text)
        {
            return GetFormattedText(text, typeface);
        }

        /// <summary>
        /// Null text becomes empty. Text is laid out left-to-right in the current culture, at the
        /// fontSize field, in black; callers change the size and color afterwards.
        /// </summary>
        FormattedText GetFormattedText(string text, Typeface typeface)
        {
            if (text == null)
                text = "";
            return new FormattedText(text,
              System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
              typeface, fontSize, Brushes.Black);
        }

        /// <summary>
        /// Picks the row's text color from its OutcomeID, using admin settings when isAdmin and
        /// user settings otherwise. Listed outcomes are tested before the inclusive enum ranges, so
        /// an ID in both gets the listed color; anything unmatched is black.
        /// </summary>
        Brush GetBrush(TTEvent record,bool isAdmin)
        {

            Brush brushColor;

            
            ViewSettings settings;
            if (isAdmin) settings = Repository.Instance.AdminSettings;
            else settings = Repository.Instance.UserSettings;

            
            if (record.OutcomeID == (int)Common.TTEvent.InRangeChecklist ||
                record.OutcomeID == (int)Common.TTEvent.RegularYes ||
                record.OutcomeID == (int)Common.TTEvent.U_InRange ||
                record.OutcomeID == (int)Common.TTEvent.OtherOpportunity ||
                record.OutcomeID == (int)Common.TTEvent.OtherInRange)
            {
                // Each color setting is a string parsed by ColorConverter, such as a color name or
                // a # hex value, and a new brush is made on every call.
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.InRangeColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.RemeasureUndo ||
                record.OutcomeID == (int)Common.TTEvent.RegularNA ||
                record.OutcomeID == (int)Common.TTEvent.U_Opportunity ||
                record.OutcomeID == (int)Common.TTEvent.OtherUndoOpp)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.RemeasureUndoColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.CorrOptYesWasSignedOff ||
                record.OutcomeID == (int)Common.TTEvent.CorrOptYesWasntSignedOff ||
                record.OutcomeID == (int)Common.TTEvent.CorrOptNo ||
                record.OutcomeID == (int)Common.TTEvent.EnforcedChecklistCorrection ||
                record.OutcomeID == (int)Common.TTEvent.CorrOptCompleted ||
                record.OutcomeID == (int)Common.TTEvent.CorrOptToBeCompleted)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.CustomCorrOptionsColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.FailedStep ||
                record.OutcomeID == (int)Common.TTEvent.CompletedSuccessfully ||
                record.OutcomeID == (int)Common.TTEvent.CompletedUnsuccessfully ||
                record.OutcomeID == (int)Common.TTEvent.StartSession ||
                record.OutcomeID == (int)Common.TTEvent.EndSession)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.CorrSessionEventsColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.ManualClockAdjustUsed ||
                record.OutcomeID == (int)Common.TTEvent.UserRequestedForcedDevice ||
                record.OutcomeID == (int)Common.TTEvent.ResolvedUnknownCheck ||
                record.OutcomeID == (int)Common.TTEvent.TimedOutUnknown ||
                record.OutcomeID == (int)Common.TTEvent.GlobalStandardization ||
                record.OutcomeID == (int)Common.TTEvent.DownloadStart ||
                record.OutcomeID == (int)Common.TTEvent.AmbientTooHigh)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.AdminAlertsColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.ProgramComplete)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.ProgramCompleteColor));
            }
            else if (record.OutcomeID == (int)Common.TTEvent.DataAppendedChecklist ||
                record.OutcomeID == (int)Common.TTEvent.ResultOfDataEntryOnPrior ||
                record.OutcomeID == (int)Common.TTEvent.ChecklistMissed)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.ChecklistEventsColor));
            }
            else if (record.OutcomeID >= (int)Common.TTEvent.BeginTilt &&
                record.OutcomeID <= (int)Common.TTEvent.TiltStopMissed)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.TiltEventsColor));
            }
            else if (record.OutcomeID >= (int)Common.TTEvent.CookApprovedFirstReading /*Cook session events begin*/ &&
               record.OutcomeID <= (int)Common.TTEvent.CookSessionUnapprovedAfterIncompleteStep)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.CookingEventsColor));
            }
            else if (record.OutcomeID >= (int)Common.TTEvent.BeginCooling &&
               record.OutcomeID <= (int)Common.TTEvent.CorrOptPassed)
            {
                brushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(settings.CoolingEventsColor));
            }
            else
            {
                brushColor = Brushes.Black;
            }

            return brushColor;

            
        }
    }
}
