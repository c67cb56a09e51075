    /*
     * Extension methods that check row validity on a Telerik RadGridView, lay its contents out as
     * a paged report for printing, preview or an XPS file, and move column order, visibility,
     * filters and sorts between the grid and saved settings or templates. Each report path takes
     * the visible columns in display order and gets their widths from
     * CalculateColumnWidthsManually. It scales widths and font down together when they overflow
     * the page, then hands everything to a paginator. Previews and XPS output share one temp
     * folder and file, which EnsureValidTempDirectory empties before each write. Printing may swap
     * the system default printer through WMI and restores it in a finally block.
     */
    #region System Using Statements
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Xps.Packaging;
    #endregion
    #region Local Using Statements
    using BRADEVAN;
    #endregion
    #region Third Party Using Statements
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using Telerik.Windows.Data;
    using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
    #endregion

namespace GARLALIX
{
    /// <summary>
    /// Apart from the two path fields, the class keeps no state. Every method takes the grid or a
    /// container control as its first argument, and the column name strings used throughout must
    /// match the grid's column UniqueName values.
    /// </summary>
    public static class GridViewExtensions
    {
        #region **** Data Validation Methods ****
        /// <summary>
        /// Scans only the GridViewRow containers found in the grid's visual tree, so a row that has
        /// no container at that moment isn't checked. Returns true at the first invalid row, and
        /// false for a grid with no rows.
        /// </summary>
        public static bool HasErrors(this RadGridView grid)
        {
            foreach (var row in grid.ChildrenOfType<GridViewRow>())
            {
                if (!row.IsValid)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Uses the same visual tree scan as HasErrors, but instead of stopping it removes the data
        /// item behind each invalid row from grid.Items. The result is true when at least one item
        /// was removed.
        /// </summary>
        public static bool PurgeErrors(this RadGridView grid)
        {
            var bResult = false;

            foreach (var row in grid.ChildrenOfType<GridViewRow>())
            {
                if (!row.IsValid)
                {
                    grid.Items.Remove(row.Item);
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion
        #region **** Template Based Routines ****
        /// <summary>
        /// Folder for preview XPS output, copied from App when the class is first used.
        /// EnsureValidTempDirectory creates it if it is missing and deletes every file in it before
        /// each new document is written.
        /// </summary>
        public static string TempDirPath = App.TempDirPath;
        /// <summary>
        /// The single XPS file that every preview, refresh and create method writes, so each call
        /// replaces the previous output.
        /// </summary>
        public static string PrintPreviewFilePath = App.PrintPreviewFilePath;

        /// <summary>
        /// Prints the visible columns through a PrintDialog and returns true only when a document
        /// was sent to the printer; a cancelled dialog or a caught exception returns false.
        /// Orientation and paper size come from pageMode, but the usable area comes from the
        /// printer's printable area rather than the fixed page sizes the preview methods use.
        /// </summary>
        public static bool Print(this RadGridView source, PageMode pageMode, string title, string subtitle, bool showDialog = true, string templateName = null)
        {
            var bReturn = false;
            try
            {
                // Records whether the default printer was swapped, so the finally block knows it
                // must put the saved name back.
                var bPrinterChangedViaWMI = false;
                string strDefaultPrinterName = LocalPrintServer.GetDefaultPrintQueue().FullName;
                // The lowercase check matches the substring in any letter case. When it matches,
                // the first WMI printer whose name lacks the substring becomes the system default.
                // This must happen before the PrintDialog is built, because the dialog reads its
                // queue and ticket from the default queue. If no other printer exists, nothing
                // changes but the flag is still set.
                if (strDefaultPrinterName.ToLower().Contains("dymo"))
                {
                    bPrinterChangedViaWMI = true;
                    var objPrinterSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                    //Search the result for all of the printers that we want to change to default
                    foreach (ManagementObject objPrinter in objPrinterSearch.Get())
                    {
                        string strObjectName = objPrinter["name"].ToString();
                        if (!strObjectName.ToLower().Contains("dymo"))
                        {
                            // SetDefaultPrinter is a Win32_Printer WMI method. The break stops at
                            // the first printer that doesn't match, so WMI's enumeration order
                            // decides which printer is picked.
                            objPrinter.InvokeMethod("SetDefaultPrinter", new object[] { strObjectName });
                            break;
                        }
                    }
                }

                // This inner try lets the finally block restore the default printer even when the
                // dialog or printing throws; the outer catch then handles the exception. An
                // exception during the swap above skips the inner try and goes straight to that
                // catch.
                try
                {
                //Create our PrintDialog and set our PrintTicket
                var pdialog = new PrintDialog
                {
                    PrintQueue = LocalPrintServer.GetDefaultPrintQueue()
                    ,
                    PrintTicket = LocalPrintServer.GetDefaultPrintQueue().DefaultPrintTicket
                };
                // Any PageMode outside these four cases leaves the default ticket's orientation
                // and media size as they are.
                switch (pageMode)
                {
                    case PageMode.LetterPortrait:
                        pdialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
                        pdialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLetter);
                        break;
                    case PageMode.LetterLandscape:
                        pdialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
                        pdialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLetter);
                        break;
                    case PageMode.LegalLandscape:
                        pdialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
                        pdialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLegal);
                        break;
                    case PageMode.LegalPortrait:
                        pdialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
                        pdialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLegal);
                        break;
                }

                //Use the dialog, set the Default Printer as the printer to use, and show it
                if ((showDialog ? pdialog.ShowDialog() : true) == true)   //Note: ShowDialog can return null, so we use a strict comparison on the return
                {
                    // WPF units are 1/96 inch. The margin is therefore 0.6 inch (57.6 units) on
                    // each side, and headerMargin reserves 0.38 inch (36.48 units) for the page
                    // header.
                    const double margin = 96 * .6;
                    const double headerMargin = 96 * .38;

                    // The printable area comes from the dialog's queue and ticket, so it reflects
                    // the paper and orientation set above or chosen in the dialog.
                    double pageWidth = pdialog.PrintableAreaWidth;
                    double pageHeight = pdialog.PrintableAreaHeight;

                    // These floors keep the content area from going negative on a printer that
                    // reports a tiny printable area. Width is held at 115.2 or more, and height at
                    // 151.68 or more (two margins plus the header margin).
                    if (pageWidth < margin * 2)
                    {
                        pageWidth = margin * 2;
                    }
                    if (pageHeight < margin * 2 + headerMargin)
                    {
                        pageHeight = margin * 2 + headerMargin;
                    }

                    double itemFontSize;

                    var pageColWidths = new List<double>(20);

                    // Visible columns in on-screen order. The paginator receives this list
                    // alongside the widths, and CalculateColumnWidthsManually builds its widths
                    // from the same query in the same order.
                    IEnumerable<GridViewColumn> target = from c in source.Columns.OfType<GridViewColumn>()
                                                         where c.IsVisible
                                                         orderby c.DisplayIndex
                                                         select c;
                    var targetListOnly = target.ToList();
                    var doubleHeightRows = false;
                    var multipleAnswers = false;

                    // Replaces pageColWidths with a new list of measured widths. Sets
                    // doubleHeightRows when a Question column is visible or Answer text is wide.
                    // Sets multipleAnswers when the Answer text measures wider than 165.
                    CalculateColumnWidthsManually(source, ref pageColWidths, ref doubleHeightRows, ref multipleAnswers, templateName);

                    double columnTotalWidth = pageColWidths.Sum();
                    double resizeRatio = 1;
                    // Widths only ever shrink: when the natural widths exceed the space between
                    // the margins, every width and the font scale by one ratio. Example with a
                    // 1056-wide printable area: available width is 1056 - 115.2 = 940.8. For
                    // columns summing 1200, the ratio is 0.784, times 1.02 gives 0.79968, and a 13
                    // grid font becomes floor(10.396) = 10.
                    if (columnTotalWidth > (pageWidth - (margin * 2)))
                    {
                        resizeRatio = (pageWidth - (margin * 2)) / columnTotalWidth;

                        //allow for rounding errors
                        resizeRatio *= 1.02;
                    }

                    itemFontSize = Math.Floor(source.FontSize * resizeRatio);
                    // Math.Floor reaches zero when the ratio is very small, so the font is held at
                    // 1 or more.
                    if (itemFontSize <= 0)
                    {
                        itemFontSize = 1;
                    }

                    // The ratio is 0 only when the printable width is exactly two margins, leaving
                    // no content width. Setting 0.01 keeps the scaled widths positive.
                    if (resizeRatio <= 0)
                    {
                        resizeRatio = 0.01;
                    }

                    // Scales each width in place by the same ratio; with a ratio of 1 the widths
                    // stay as measured.
                    for (int i = 0; i < pageColWidths.Count; i++)
                    {
                        pageColWidths[i] = pageColWidths[i] * resizeRatio;
                    }

                    // The paginator does the page layout from the columns, scaled widths, font
                    // size, margins, titles, page size and the two row flags.
                    var paginator = new TempsReportPaginator(source, targetListOnly, pageColWidths, new Typeface("Calibri"), itemFontSize, margin, headerMargin, title,
                        subtitle, new Size(pageWidth, pageHeight), doubleHeightRows, multipleAnswers, templateName);

                    // The string is the job description that appears for this job in the print
                    // queue.
                    pdialog.PrintDocument(paginator, "Temp-Taker Report");

                    bReturn = true; //We actually printed
                }


                }
                finally
                {
                // The original default is restored once the print attempt ends, whether or not
                // an exception was thrown.
                if (bPrinterChangedViaWMI)
                {
                    // Finds the saved default among the WMI printers by exact name and makes it
                    // the default again. If no name matches, the swapped-in printer stays the
                    // default.
                    bPrinterChangedViaWMI = false;
                    var objPrinterSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                    //Search the result for all of the printers that we want to change to default
                    foreach (ManagementObject objPrinter in objPrinterSearch.Get())
                    {
                        if (objPrinter["name"].ToString() == strDefaultPrinterName)
                        {
                            objPrinter.InvokeMethod("SetDefaultPrinter", new object[] { strDefaultPrinterName });
                            break;
                        }
                    }
                }
                }
            }
            catch (Exception exc)
            {
                // Only a PrintQueueException whose message starts this way gets a message box;
                // every other exception is logged at Warn. Either way the method returns whatever
                // bReturn held when the exception was thrown.
                if (exc is PrintQueueException && exc.Message.StartsWith("PrintTicket provider failed to convert PrintTicket to DEVMODE"))
                {
                    App.Logger.Log(NLog.LogLevel.Trace, exc.ToString());
                    MyMessageBox.Show("The printer you selected uses a legacy driver that is incompatible with the .NET Framework version used by this application. Select another printer or try updating the current printer's driver from the manufacturer's website or using one provided by Windows.", "Unable to Print", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    App.Logger.Log(NLog.LogLevel.Warn, exc.ToString());
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Builds the same report as Print, but on a fixed page size from GetWidth and GetHeight.
        /// It renders the report into the XPS file at PrintPreviewFilePath and shows it in a new
        /// PrintPreviewWnd. If the App reports a PreviewWnd already open, that window is activated
        /// instead and nothing is rebuilt.
        /// </summary>
        public static void PrintPreview(this RadGridView source, PageMode previewMode, string title, string subtitle, string templateName = null)
        {

            if (App.IsWindowOpen<PreviewWnd>(""))
            {
                App.Current.Windows.OfType<PreviewWnd>().FirstOrDefault().Activate();
                return;
            }
            // The window is created before the temp folder check, so when that check fails the
            // window is never shown.
            var dlg = new PrintPreviewWnd(source, previewMode, title, subtitle, TempDirPath, PrintPreviewFilePath, templateName); //Open preview window

            //Get document and printer properties ready
            var printDoc = dlg.prnDocumentViewer;
            // Example: LetterLandscape gives 1056 x 816, so with two 57.6 margins the columns have
            // 940.8 units to fit in.
            double width = GetWidth(previewMode);
            double height = GetHeight(previewMode);
            const double margin = 96 * .6;
            const double headerMargin = 96 * .38;

            double itemFontSize;

            var pageColWidths = new List<double>(20);
            IEnumerable<GridViewColumn> target = from c in source.Columns.OfType<GridViewColumn>()
                                                 where c.IsVisible
                                                 orderby c.DisplayIndex
                                                 select c;
            var targetListOnly = target.ToList();
            var doubleHeightRows = false;
            var multipleAnswers = false;

            #region Here we add a block to resize grid columns to fit the page.
            CalculateColumnWidthsManually(source, ref pageColWidths, ref doubleHeightRows, ref multipleAnswers, templateName);

            double columnTotalWidth = pageColWidths.Sum();
            double resizeRatio = 1;
            // Same shrink-only rule as Print, but measured against the full page width instead of
            // a printer's printable area.
            if (columnTotalWidth > (width - (margin * 2)))
            {
                resizeRatio = (width - (margin * 2)) / columnTotalWidth;

                //allow for rounding errors
                resizeRatio *= 1.02;
            }

            itemFontSize = Math.Floor(source.FontSize * resizeRatio);
            #endregion

            for (int i = 0; i < pageColWidths.Count; i++)
            {
                pageColWidths[i] = pageColWidths[i] * resizeRatio;
            }

            var paginator = new TempsReportPaginator(source, targetListOnly, pageColWidths, new Typeface("Calibri"), itemFontSize, margin, headerMargin, title,
                subtitle, new Size(width, height), doubleHeightRows, multipleAnswers, templateName);

            // The paginator is built first. The folder, including the previous preview file, is
            // then emptied so that a new XpsDocument can be created at the same path. If the old
            // file can't be deleted, the user is told and nothing is written.
            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            // The document sequence is taken from the package while it is still open, before the
            // Close call below.
            printDoc.Document = doc.GetFixedDocumentSequence();
            doc.Close();
            doc = null; //Eventually tell the GarbageCollector to release the resources of the XpsDocument object.
            dlg.Show();
        }

        /// <summary>
        /// Rebuilds the preview into a DocumentViewer the caller already holds, using the same
        /// layout steps as PrintPreview. It neither checks for nor opens a window.
        /// </summary>
        public static void RefreshPrintPreview(this RadGridView source, PageMode previewMode, DocumentViewer docViewer, string title, string subtitle, string templateName = null)
        {
            //Get document and printer properties ready
            double width = GetWidth(previewMode);
            double height = GetHeight(previewMode);
            const double margin = 96 * .6;
            const double headerMargin = 96 * .38;

            double itemFontSize;

            var pageColWidths = new List<double>(20);
            IEnumerable<GridViewColumn> target = from c in source.Columns.OfType<GridViewColumn>()
                                                 where c.IsVisible
                                                 orderby c.DisplayIndex
                                                 select c;
            var targetListOnly = target.ToList();
            var doubleHeightRows = false;
            var multipleAnswers = false;

            #region Here we add the block to resize grid columns to fit the page.
            CalculateColumnWidthsManually(source, ref pageColWidths, ref doubleHeightRows, ref multipleAnswers, templateName);

            double columnTotalWidth = pageColWidths.Sum();
            double resizeRatio = 1;
            if (columnTotalWidth > (width - (margin * 2)))
            {
                resizeRatio = (width - (margin * 2)) / columnTotalWidth;

                //allow for rounding errors
                resizeRatio *= 1.02;
            }


            itemFontSize = Math.Floor(source.FontSize * resizeRatio);
            #endregion

            for (int i = 0; i < pageColWidths.Count; i++)
            {
                pageColWidths[i] = pageColWidths[i] * resizeRatio;
            }

            var paginator = new TempsReportPaginator(source, targetListOnly, pageColWidths, new Typeface("Calibri"), itemFontSize, margin, headerMargin, title,
                subtitle, new Size(width, height), doubleHeightRows, multipleAnswers, templateName);

            // If the folder can't be emptied, the method returns early and the viewer keeps the
            // document it already had.
            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            // The viewer's previous document is replaced by the newly written sequence.
            docViewer.Document = doc.GetFixedDocumentSequence();
            doc.Close();
            doc = null; //Eventually tell the GarbageCollector to release the resources of the XpsDocument object.
        }

        /// <summary>
        /// Runs the same layout and writing steps as PrintPreview, but the XPS file at
        /// PrintPreviewFilePath is the only output; no viewer or window is involved.
        /// </summary>
        public static void CreateXPS(this RadGridView source, PageMode previewMode, string title, string subtitle, string templateName = null)
        {
            //Get document and printer properties ready
            double width = GetWidth(previewMode);
            double height = GetHeight(previewMode);
            const double margin = 96 * .6;
            const double headerMargin = 96 * .38;

            double itemFontSize;

            var pageColWidths = new List<double>(20);
            IEnumerable<GridViewColumn> target = from c in source.Columns.OfType<GridViewColumn>()
                                                 where c.IsVisible
                                                 orderby c.DisplayIndex
                                                 select c;
            var targetListOnly = target.ToList();
            var doubleHeightRows = false;
            var multipleAnswers = false;

            #region Here we add the block to resize grid columns to fit the page.
            CalculateColumnWidthsManually(source, ref pageColWidths, ref doubleHeightRows, ref multipleAnswers, templateName);

            double columnTotalWidth = pageColWidths.Sum();
            double resizeRatio = 1;
            if (columnTotalWidth > (width - (margin * 2)))
            {
                resizeRatio = (width - (margin * 2)) / columnTotalWidth;

                //allow for rounding errors
                resizeRatio *= 1.02;
            }

            itemFontSize = Math.Floor(source.FontSize * resizeRatio);
            #endregion

            for (int i = 0; i < pageColWidths.Count; i++)
            {
                pageColWidths[i] = pageColWidths[i] * resizeRatio;
            }

            var paginator = new TempsReportPaginator(source, targetListOnly, pageColWidths, new Typeface("Calibri"), itemFontSize, margin, headerMargin, title,
                subtitle, new Size(width, height), doubleHeightRows, multipleAnswers, templateName);

            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            // The package is closed straight after writing, so the file holds the finished
            // document when the method returns.
            doc.Close();
        }

        /// <summary>
        /// Clears the temp folder and returns false only when an IOException occurs while the
        /// preview file still exists. An IOException on some other file in the folder is ignored
        /// and the result stays true. A missing folder is created. Exceptions other than
        /// IOException reach the caller.
        /// </summary>
        static bool EnsureValidTempDirectory(DirectoryInfo dirInfo)
        {
            bool bRetVal = true;
            if (dirInfo.Exists)
            {
                try
                {
                    // File.Delete doesn't throw for a missing file in an existing folder, so a
                    // first run reaches the loop normally. Deleting the preview file first means a
                    // failure on it is caught before any other file is touched.
                    File.Delete(PrintPreviewFilePath);
                    foreach (var fiFileToDelete in dirInfo.GetFiles())
                    {
                        fiFileToDelete.Delete();
                    }
                }
                catch (IOException exc)
                {
                    // Checking afterwards separates two cases: a preview file that couldn't be
                    // removed blocks the new document, while a stuck unrelated file doesn't.
                    if (File.Exists(PrintPreviewFilePath))
                    {
                        App.Logger.Log(NLog.LogLevel.Trace, exc.ToString());
                        MyMessageBox.Show("Unable to complete your request. Please close any other open programs/windows and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        bRetVal = false;
                    }
                }
            }
            else
            {
                dirInfo.Create();
            }

            return bRetVal;
        }

        /// <summary>
        /// Page width in WPF units (96 per inch) for each mode; any other PageMode returns 0.
        /// Example: LegalLandscape is 14 x 96 = 1344.
        /// </summary>
        static double GetWidth(PageMode mode)
        {
            double val = 0.0;
            switch (mode)   //Get the size of the printed page
            {
                case PageMode.LegalLandscape:
                    val = 14.0 * 96;    //Legal paper is 14 x 8.5
                    break;
                case PageMode.LetterLandscape:
                    val = 11.0 * 96;    //Letter paper is 11 x 8.5
                    break;
                case PageMode.LetterPortrait:
                    val = 8.5 * 96;     //Portrait layout width is a constant 8.5
                    break;
                case PageMode.LegalPortrait:
                    val = 8.5 * 96;     //Portrait layout width is a constant 8.5
                    break;
            }
            return val;
        }

        /// <summary>
        /// Page height matching GetWidth: both landscape modes give 8.5 x 96 = 816, and any other
        /// PageMode returns 0.
        /// </summary>
        static double GetHeight(PageMode mode)
        {
            double val = 0.0;
            switch (mode)
            {
                case PageMode.LegalLandscape:
                    val = 8.5 * 96;     //Landscape layout height is a constant 8.5
                    break;
                case PageMode.LetterLandscape:
                    val = 8.5 * 96;     //Landscape layout height is a constant 8.5
                    break;
                case PageMode.LetterPortrait:
                    val = 11.0 * 96;    //Letter paper is 11 x 8.5
                    break;
                case PageMode.LegalPortrait:
                    val = 14.0 * 96;    //Legal paper is 14 x 8.5
                    break;
            }
            return val;
        }
        #endregion
        #region **** Indexed Event report methods ****
        /// <summary>
        /// Always prints the franchise log on Letter landscape with 0.5 inch margins. It uses the
        /// same DYMO default-printer swap as Print, but has no exception handling, so a failure
        /// propagates after the original default is restored.
        /// </summary>
        public static bool SubwayPrint(this RadGridView source, string franchiseNumber, IEnumerable<TTEvent> eventData, DateTime refDate, bool showDialog = true)
        {
            var bReturn = false;

            // The printer swap runs before the try below. If WMI throws here, the exception
            // reaches the caller and no restore is attempted.
            var bPrinterChangedViaWMI = false;
            string strDefaultPrinterName = LocalPrintServer.GetDefaultPrintQueue().FullName;
            if (strDefaultPrinterName.ToLower().Contains("dymo"))
            {
                bPrinterChangedViaWMI = true;
                var objPrinterSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                //Search the result for all of the printers that we want to change to default
                foreach (ManagementObject objPrinter in objPrinterSearch.Get())
                {
                    string strObjectName = objPrinter["name"].ToString();
                    if (!strObjectName.ToLower().Contains("dymo"))
                    {
                        objPrinter.InvokeMethod("SetDefaultPrinter", new object[] { strObjectName });
                        break;
                    }
                }
            }

            try
            {
            //Create our PrintDialog and set our PrintTicket
            var pdialog = new PrintDialog
            {
                PrintQueue = LocalPrintServer.GetDefaultPrintQueue()
                ,
                PrintTicket = LocalPrintServer.GetDefaultPrintQueue().DefaultPrintTicket
            };
            // Unlike Print, the page is fixed here: the ticket is always set to Letter landscape
            // before the dialog is shown.
            pdialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            pdialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLetter);

            //Use the dialog, set the Default Printer as the printer to use, and show it
            if ((showDialog ? pdialog.ShowDialog() : true) == true)   //Note: ShowDialog can return null, so we use a strict comparison on the return
            {
                // Two 48-unit margins are reserved and there is no header margin, so the height
                // floor is 96 instead of Print's 151.68.
                const double margin = 96 * .5;    // 1 pixel per 1/96th inch. --> 0.5" margins
                double pageWidth = pdialog.PrintableAreaWidth;
                double pageHeight = pdialog.PrintableAreaHeight;

                if (pageWidth < margin * 2)
                {
                    pageWidth = margin * 2;
                }
                if (pageHeight < margin * 2)
                {
                    pageHeight = margin * 2;
                }

                // The settings come from the repository's admin settings here, whereas the preview
                // methods take a ViewSettings argument.
                var paginator = new SubwayReportPaginator(new Typeface("Calibri"), margin, franchiseNumber, new Size(pageWidth, pageHeight), 
                                                 Repository.Instance.AdminSettings, eventData, refDate);

                pdialog.PrintDocument(paginator, "Franchise Temperature Log");

                bReturn = true; //We actually printed

            }
            }
            finally
            {
            if (bPrinterChangedViaWMI)
            {
                bPrinterChangedViaWMI = false;
                var objPrinterSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                //Search the result for all of the printers that we want to change to default
                foreach (ManagementObject objPrinter in objPrinterSearch.Get())
                {
                    if (objPrinter["name"].ToString() == strDefaultPrinterName)
                    {
                        objPrinter.InvokeMethod("SetDefaultPrinter", new object[] { strDefaultPrinterName });
                        break;
                    }
                }
            }
            }

            return bReturn;
        }

        /// <summary>
        /// Shows the same report as SubwayPrint in a new SubwayPreviewWnd, on a fixed Letter
        /// landscape page rather than a printer's printable area. subtitle is passed only to the
        /// window. As with PrintPreview, an already open PreviewWnd is activated instead.
        /// </summary>
        public static void SubwayPreview(this RadGridView source, string subtitle, string franchiseNumber, ViewSettings settings, 
                                         IEnumerable<TTEvent> eventData, DateTime refDate)
        {

            if (App.IsWindowOpen<PreviewWnd>(""))
            {
                App.Current.Windows.OfType<PreviewWnd>().FirstOrDefault().Activate();
                return;
            }
            var dlg = new SubwayPreviewWnd(source, subtitle, franchiseNumber, TempDirPath, PrintPreviewFilePath, eventData, refDate); //Open preview window

            //Get document and printer properties ready
            var printDoc = dlg.prnDocumentViewer;
            // Fixed Letter landscape in WPF units: 11 x 96 = 1056 wide and 8.5 x 96 = 816 high,
            // with 0.5-inch (48) margins.
            const double width = 11 * 96;
            const double height = 8.5 * 96;
            const double margin = 96 * .5; // 0.5in margins

            var paginator = new SubwayReportPaginator(new Typeface("Calibri"), margin, franchiseNumber, new Size(width, height), 
                                                settings, eventData, refDate);

            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            printDoc.Document = doc.GetFixedDocumentSequence();
            doc.Close();
            doc = null; //Eventually tell the GarbageCollector to release the resources of the XpsDocument object.
            dlg.Show();
        }

        /// <summary>
        /// Re-renders into an existing viewer, using the same fixed page, margins and settings as
        /// SubwayPreview.
        /// </summary>
        public static void SubwayRefreshPreview(this RadGridView source, DocumentViewer docViewer, 
                                                string franchiseNumber, ViewSettings settings, 
                                                IEnumerable<TTEvent> eventData, DateTime refDate)
        {
            //Get document and printer properties ready
            const double width = 11 * 96;
            const double height = 8.5 * 96;
            const double margin = 96 * .5; // 0.5in margins

            var paginator = new SubwayReportPaginator(new Typeface("Calibri"), margin, franchiseNumber, new Size(width, height),
                                                      settings, eventData, refDate);

            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            docViewer.Document = doc.GetFixedDocumentSequence();
            doc.Close();
            doc = null; //Eventually tell the GarbageCollector to release the resources of the XpsDocument object.
        }

        /// <summary>
        /// Writes the same fixed-page report to PrintPreviewFilePath, with no viewer or window.
        /// </summary>
        public static void SubwayCreateXPS(this RadGridView source, string subtitle, string franchiseNumber, ViewSettings settings, IEnumerable<TTEvent> eventData, DateTime refDate)
        {
            //Get document and printer properties ready
            const double width = 11 * 96;
            const double height = 8.5 * 96;
            const double margin = 96 * .5; // 0.5in margins

            var paginator = new SubwayReportPaginator(new Typeface("Calibri"), margin, franchiseNumber, new Size(width, height),
                                                      settings, eventData, refDate);

            if (!EnsureValidTempDirectory(new DirectoryInfo(TempDirPath)))
                return;

            var doc = new XpsDocument(PrintPreviewFilePath, FileAccess.ReadWrite);
            XpsDocument.CreateXpsDocumentWriter(doc).Write(paginator);
            doc.Close();
        }
        #endregion
        #region **** Methods for Managing Grid View Settings ****
        /// <summary>
        /// Suspending notifications lets all the per-column filter clears apply as one change
        /// instead of one refresh per column. Each header is also reset to the
        /// GridViewHeaderCellStyle1 resource; FindResource throws if that key can't be found.
        /// </summary>
        public static void ClearFilters(this RadGridView source)
        {
            source.FilterDescriptors.SuspendNotifications();
            foreach (var column in source.Columns)
            {
                column.ClearFilters();
                column.HeaderCellStyle = (Style)Application.Current.FindResource("GridViewHeaderCellStyle1");
            }
            source.FilterDescriptors.ResumeNotifications();
        }

        /// <summary>
        /// Captures every column filter as plain FilterSetting data: the column's unique name, its
        /// checked distinct values and each active field filter. An inactive Filter1 or Filter2
        /// stays null, which LoadColumnFilters treats as leaving that filter alone. The logical
        /// operator is always copied. Descriptors that aren't column filters are skipped.
        /// </summary>
        public static IEnumerable<FilterSetting> SaveColumnFilters(this RadGridView source)
        {
            IList<FilterSetting> savedSettings = new List<FilterSetting>();
            foreach (IColumnFilterDescriptor cfd in from filter in source.FilterDescriptors
                                                    let fd = filter as IColumnFilterDescriptor
                                                    where fd != null
                                                    select fd)
            {
                // ColumnUniqueName is the key LoadColumnFilters uses to find the column again.
                var fs = new FilterSetting {ColumnUniqueName = cfd.Column.UniqueName};
                fs.SelectedDistinctValues.AddRange(cfd.DistinctFilter.DistinctValues);
                if (cfd.FieldFilter.Filter1.IsActive)
                {
                    fs.Filter1 = new FilterDescriptorProxy
                    {
                        Operator = cfd.FieldFilter.Filter1.Operator,
                        Value = cfd.FieldFilter.Filter1.Value,
                        IsCaseSensitive = cfd.FieldFilter.Filter1.IsCaseSensitive
                    };
                }

                fs.FieldFilterLogicalOperator = cfd.FieldFilter.LogicalOperator;

                if (cfd.FieldFilter.Filter2.IsActive)
                {
                    fs.Filter2 = new FilterDescriptorProxy
                    {
                        Operator = cfd.FieldFilter.Filter2.Operator,
                        Value = cfd.FieldFilter.Filter2.Value,
                        IsCaseSensitive = cfd.FieldFilter.Filter2.IsCaseSensitive
                    };
                }

                savedSettings.Add(fs);
            }

            return savedSettings;
        }

        /// <summary>
        /// Reapplies settings produced by SaveColumnFilters; null input does nothing. Distinct
        /// values are added to whatever the column already has rather than replacing them. To
        /// restore the saved state exactly, clear the filters first.
        /// </summary>
        public static void LoadColumnFilters(this RadGridView source, IEnumerable<FilterSetting> savedSettings)
        {
            if (savedSettings == null)
            {
                return;
            }
            source.FilterDescriptors.SuspendNotifications();
            foreach (FilterSetting fs in savedSettings)
            {
                // Each saved name must match a column in this grid, because its filter descriptor
                // is read straight from the indexer's result.
                IColumnFilterDescriptor cfd = source.Columns[fs.ColumnUniqueName].ColumnFilterDescriptor;
                foreach (var value in fs.SelectedDistinctValues)
                {
                    cfd.DistinctFilter.AddDistinctValue(value);
                }
                if (fs.Filter1 != null)
                {
                    cfd.FieldFilter.Filter1.Operator = fs.Filter1.Operator;
                    cfd.FieldFilter.Filter1.Value = fs.Filter1.Value;
                    cfd.FieldFilter.Filter1.IsCaseSensitive = fs.Filter1.IsCaseSensitive;
                }
                // The logical operator is always restored, even when neither field filter was
                // saved.
                cfd.FieldFilter.LogicalOperator = fs.FieldFilterLogicalOperator;
                if (fs.Filter2 != null)
                {
                    cfd.FieldFilter.Filter2.Operator = fs.Filter2.Operator;
                    cfd.FieldFilter.Filter2.Value = fs.Filter2.Value;
                    cfd.FieldFilter.Filter2.IsCaseSensitive = fs.Filter2.IsCaseSensitive;
                }
            }
            source.FilterDescriptors.ResumeNotifications();
        }

        /// <summary>
        /// Removes any local value or binding on every column's DisplayIndex so the columns fall
        /// back to their default order. It then places FullGroupNum first.
        /// </summary>
        public static void ClearColumnIndices(this RadGridView source)
        {
            for (int i = 0; i < source.Columns.Count; i++)
            {
                source.Columns[i].ClearValue(GridViewColumn.DisplayIndexProperty);
            }
            source.Columns["FullGroupNum"].DisplayIndex = 0;
        }

        /// <summary>
        /// Binds each report column's DisplayIndex to the matching CurrentTemplate index property,
        /// resolved against the column's data context. With editableBinding the bindings are
        /// TwoWay, so dragging a column writes its new index back to the template; otherwise the
        /// template only drives the grid. The SafeZone column pairs with ZoneIndex here and in the
        /// methods below.
        /// </summary>
        public static void ResetDisplayIndexBindings(this RadGridView source, bool editableBinding = false)
        {
            Binding bind = new Binding("CurrentTemplate.EventNumIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["EventNum"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.GroupNumIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["GroupNum"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.SeqNumIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["SeqNum"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.UnitSerialIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["UnitSerial"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.UnitNameIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["UnitName"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.UserIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["User"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.ProgramGroupIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["ProgramGroup"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.ProgramIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Program"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.EquipmentIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Equipment"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.QuestionIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Question"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.ItemIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Item"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.DateIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Date"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.TimeIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Time"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.AnswerIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Answer"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.OutcomeIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Outcome"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.TempIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Temp"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.TempDiffIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["TempDiff"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.ZoneLimitsIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["ZoneLimits"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.ZoneIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["SafeZone"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.CommentsIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["Comments"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);

            bind = new Binding("CurrentTemplate.VerifiedByIndex") { Mode = editableBinding ? BindingMode.TwoWay : BindingMode.OneWay };
            source.Columns["VerifiedBy"].SetBinding(GridViewColumn.DisplayIndexProperty, bind);
        }

        /// <summary>
        /// Sets each column's position from the template, with SafeZone taking ZoneIndex.
        /// FullGroupNum isn't touched.
        /// </summary>
        public static void SetColumnIndicesFromTemplate(this RadGridView source, ReportTemplate template)
        {
            source.Columns["EventNum"].DisplayIndex = template.EventNumIndex;
            source.Columns["GroupNum"].DisplayIndex = template.GroupNumIndex;
            source.Columns["SeqNum"].DisplayIndex = template.SeqNumIndex;
            source.Columns["UnitSerial"].DisplayIndex = template.UnitSerialIndex;
            source.Columns["UnitName"].DisplayIndex = template.UnitNameIndex;
            source.Columns["User"].DisplayIndex = template.UserIndex;
            source.Columns["ProgramGroup"].DisplayIndex = template.ProgramGroupIndex;
            source.Columns["Program"].DisplayIndex = template.ProgramIndex;
            source.Columns["Equipment"].DisplayIndex = template.EquipmentIndex;
            source.Columns["Question"].DisplayIndex = template.QuestionIndex;
            source.Columns["Item"].DisplayIndex = template.ItemIndex;
            source.Columns["Date"].DisplayIndex = template.DateIndex;
            source.Columns["Time"].DisplayIndex = template.TimeIndex;
            source.Columns["Answer"].DisplayIndex = template.AnswerIndex;
            source.Columns["Outcome"].DisplayIndex = template.OutcomeIndex;
            source.Columns["Temp"].DisplayIndex = template.TempIndex;
            source.Columns["TempDiff"].DisplayIndex = template.TempDiffIndex;
            source.Columns["ZoneLimits"].DisplayIndex = template.ZoneLimitsIndex;
            source.Columns["SafeZone"].DisplayIndex = template.ZoneIndex;
            source.Columns["Comments"].DisplayIndex = template.CommentsIndex;
            source.Columns["VerifiedBy"].DisplayIndex = template.VerifiedByIndex;
        }

        /// <summary>
        /// Stores each column's position as a byte. The casts are unchecked by default, so 256
        /// would wrap to 0 and -1 would become 255.
        /// </summary>
        public static void SaveColumnIndicesToTemplate(this RadGridView source, ReportTemplate template)
        {
            template.EventNumIndex = (byte)source.Columns["EventNum"].DisplayIndex;
            template.GroupNumIndex = (byte)source.Columns["GroupNum"].DisplayIndex;
            template.SeqNumIndex = (byte)source.Columns["SeqNum"].DisplayIndex;
            template.UnitSerialIndex = (byte)source.Columns["UnitSerial"].DisplayIndex;
            template.UnitNameIndex = (byte)source.Columns["UnitName"].DisplayIndex;
            template.UserIndex = (byte)source.Columns["User"].DisplayIndex;
            template.ProgramGroupIndex = (byte)source.Columns["ProgramGroup"].DisplayIndex;
            template.ProgramIndex = (byte)source.Columns["Program"].DisplayIndex;
            template.EquipmentIndex = (byte)source.Columns["Equipment"].DisplayIndex;
            template.QuestionIndex = (byte)source.Columns["Question"].DisplayIndex;
            template.ItemIndex = (byte)source.Columns["Item"].DisplayIndex;
            template.DateIndex = (byte)source.Columns["Date"].DisplayIndex;
            template.TimeIndex = (byte)source.Columns["Time"].DisplayIndex;
            template.AnswerIndex = (byte)source.Columns["Answer"].DisplayIndex;
            template.OutcomeIndex = (byte)source.Columns["Outcome"].DisplayIndex;
            template.TempIndex = (byte)source.Columns["Temp"].DisplayIndex;
            template.TempDiffIndex = (byte)source.Columns["TempDiff"].DisplayIndex;
            template.ZoneLimitsIndex = (byte)source.Columns["ZoneLimits"].DisplayIndex;
            template.ZoneIndex = (byte)source.Columns["SafeZone"].DisplayIndex;
            template.CommentsIndex = (byte)source.Columns["Comments"].DisplayIndex;
            template.VerifiedByIndex = (byte)source.Columns["VerifiedBy"].DisplayIndex;
        }

        /// <summary>
        /// Applies saved column order, visibility, grouping and the Answer and Question widths to
        /// the grid. EventNum and SeqNum are optional and are used only when the grid has them;
        /// every other named column must exist.
        /// </summary>
        public static void SetPropertiesFromSettings(this RadGridView source, ViewSettings settings)
        {
            // Keyed by target display index, so the later loop runs from the lowest index up.
            // Adding a second column with an index already used throws ArgumentException, which
            // switches to the fallback order.
            var rearrange = new SortedDictionary<int, string>();
            try
            {
                if (source.Columns["EventNum"] != null)
                {
                    rearrange.Add(settings.EventNumIndex, "EventNum");
                }
                rearrange.Add(settings.GroupNumIndex, "GroupNum");
                if (source.Columns["SeqNum"] != null)
                {
                    rearrange.Add(settings.SeqNumIndex, "SeqNum");
                }
                rearrange.Add(settings.UnitSerialIndex, "UnitSerial");
                rearrange.Add(settings.UnitNameIndex, "UnitName");
                rearrange.Add(settings.UserIndex, "User");
                rearrange.Add(settings.ProgramGroupIndex, "ProgramGroup");
                rearrange.Add(settings.ProgramIndex, "Program");
                rearrange.Add(settings.EquipmentIndex, "Equipment");
                rearrange.Add(settings.QuestionIndex, "Question");
                rearrange.Add(settings.ItemIndex, "Item");
                rearrange.Add(settings.DateIndex, "Date");
                rearrange.Add(settings.TimeIndex, "Time");
                rearrange.Add(settings.AnswerIndex, "Answer");
                rearrange.Add(settings.OutcomeIndex, "Outcome");
                rearrange.Add(settings.TempIndex, "Temp");
                rearrange.Add(settings.TempDiffIndex, "TempDiff");
                rearrange.Add(settings.ZoneLimitsIndex, "ZoneLimits");
                rearrange.Add(settings.ZoneIndex, "SafeZone");
                rearrange.Add(settings.CommentsIndex, "Comments");
                rearrange.Add(settings.VerifiedByIndex, "VerifiedBy");
            }
            catch (ArgumentException exc)
            {
                // The fallback order starts at 1, leaving index 0 for an unlisted column such as
                // FullGroupNum, which ClearColumnIndices puts at 0. Only EventNum is tested, so a
                // grid with EventNum is expected to have SeqNum too. Example: if DateIndex and
                // TimeIndex were both 12, adding Time throws and the grid gets this fixed order.
                rearrange.Clear();
                if (source.Columns["EventNum"] == null)
                {
                    rearrange.Add(1, "GroupNum");
                    rearrange.Add(2, "UnitSerial");
                    rearrange.Add(3, "UnitName");
                    rearrange.Add(4, "User");
                    rearrange.Add(5, "ProgramGroup");
                    rearrange.Add(6, "Program");
                    rearrange.Add(7, "Equipment");
                    rearrange.Add(8, "Question");
                    rearrange.Add(9, "Item");
                    rearrange.Add(10, "Date");
                    rearrange.Add(11, "Time");
                    rearrange.Add(12, "Answer");
                    rearrange.Add(13, "Outcome");
                    rearrange.Add(14, "Temp");
                    rearrange.Add(15, "TempDiff");
                    rearrange.Add(16, "ZoneLimits");
                    rearrange.Add(17, "SafeZone");
                    rearrange.Add(18, "Comments");
                    rearrange.Add(19, "VerifiedBy");
                }
                else
                {
                    rearrange.Add(1, "EventNum");
                    rearrange.Add(2, "GroupNum");
                    rearrange.Add(3, "SeqNum");
                    rearrange.Add(4, "UnitSerial");
                    rearrange.Add(5, "UnitName");
                    rearrange.Add(6, "User");
                    rearrange.Add(7, "ProgramGroup");
                    rearrange.Add(8, "Program");
                    rearrange.Add(9, "Equipment");
                    rearrange.Add(10, "Question");
                    rearrange.Add(11, "Item");
                    rearrange.Add(12, "Date");
                    rearrange.Add(13, "Time");
                    rearrange.Add(14, "Answer");
                    rearrange.Add(15, "Outcome");
                    rearrange.Add(16, "Temp");
                    rearrange.Add(17, "TempDiff");
                    rearrange.Add(18, "ZoneLimits");
                    rearrange.Add(19, "SafeZone");
                    rearrange.Add(20, "Comments");
                    rearrange.Add(21, "VerifiedBy");
                }

                
                App.Logger.Log(NLog.LogLevel.Trace, "Exception occurred while building dictionary of display indices.  " + exc.ToString());
            }

            // All assignments share one try, so the first failure, such as a missing column name,
            // stops the remaining ones and is only logged at Trace.
            try
            {
                foreach (var rearrangeEntry in rearrange)
                {
                    // Example: with EventNum at 1 and GroupNum at 2, EventNum is placed before
                    // GroupNum is moved.
                    source.Columns[rearrangeEntry.Value].DisplayIndex = rearrangeEntry.Key;
                }
            }
            catch (Exception exc2)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Exception occurred while setting column display indices.  " + exc2.ToString());
            }
            // Visibility is applied after the ordering; SafeZone follows ZoneVisible.
            if (source.Columns["EventNum"] != null)
            {
                source.Columns["EventNum"].IsVisible = settings.EventNumVisible;
            }
            source.Columns["GroupNum"].IsVisible = settings.GroupNumVisible;
            if (source.Columns["SeqNum"] != null)
            {
                source.Columns["SeqNum"].IsVisible = settings.SeqNumVisible;
            }
            source.Columns["UnitSerial"].IsVisible = settings.UnitSerialVisible;
            source.Columns["UnitName"].IsVisible = settings.UnitNameVisible;
            source.Columns["User"].IsVisible = settings.UserVisible;
            source.Columns["ProgramGroup"].IsVisible = settings.ProgramGroupVisible;
            source.Columns["Program"].IsVisible = settings.ProgramVisible;
            source.Columns["Equipment"].IsVisible = settings.EquipmentVisible;
            source.Columns["Question"].IsVisible = settings.QuestionVisible;
            source.Columns["Item"].IsVisible = settings.ItemVisible;
            source.Columns["Date"].IsVisible = settings.DateVisible;
            source.Columns["Time"].IsVisible = settings.TimeVisible;
            source.Columns["Answer"].IsVisible = settings.AnswerVisible;
            source.Columns["Outcome"].IsVisible = settings.OutcomeVisible;
            source.Columns["Temp"].IsVisible = settings.TempVisible;
            source.Columns["TempDiff"].IsVisible = settings.TempDiffVisible;
            source.Columns["ZoneLimits"].IsVisible = settings.ZoneLimitsVisible;
            source.Columns["SafeZone"].IsVisible = settings.ZoneVisible;
            source.Columns["Comments"].IsVisible = settings.CommentsVisible;
            source.Columns["VerifiedBy"].IsVisible = settings.VerifiedByVisible;

            // Grouped mode uses horizontal lines and 15-high rows, removes all sorting and
            // grouping, then groups on FullGroupNum alone, descending when ReverseChronoOrder is
            // set. Ungrouped mode only removes groups and leaves any existing sorts in place.
            if (settings.GroupEvents)
            {
                source.GridLinesVisibility = GridLinesVisibility.Horizontal;
                source.RowHeight = 15;

                source.SortDescriptors.Clear();
                source.GroupDescriptors.Clear();

                GroupDescriptorCollection gdc = source.GroupDescriptors;
                var cgdCU = new ColumnGroupDescriptor
                {
                    Column = source.Columns["FullGroupNum"]
                };
                cgdCU.SortDirection = settings.ReverseChronoOrder ? ListSortDirection.Descending : ListSortDirection.Ascending;
                gdc.Add(cgdCU);
            }
            else
            {
                source.GridLinesVisibility = GridLinesVisibility.Vertical;
                source.GroupDescriptors.Clear();
            }

            // These two widths come from the settings rather than from measuring, the same way
            // CalculateColumnWidthsManually takes them for the report.
            source.Columns["Answer"].Width = settings.AnswerWidth;
            source.Columns["Question"].Width = settings.QuestionWidth;
        }

        /// <summary>
        /// Replaces the template's sort list with the grid's current column sorts, in the grid's
        /// priority order. Sort descriptors that aren't ColumnSortDescriptor are not saved.
        /// </summary>
        public static void SaveSortDescriptorsToTemplate(this RadGridView source, ReportTemplate template)
        {
            IList<SortSetting> savedSettings = new List<SortSetting>();
            foreach (ISortDescriptor sd in source.SortDescriptors)
            {
                if (sd is ColumnSortDescriptor)
                {
                    var setting = new SortSetting
                    {
                        ColumnUniqueName = (sd as ColumnSortDescriptor).Column.UniqueName,
                        Ascending = sd.SortDirection == ListSortDirection.Ascending
                    };

                    savedSettings.Add(setting);
                }
            }

            template.SortSettings = savedSettings;
        }

        /// <summary>
        /// Adds sorts to the grid without clearing any it already has. With no saved sorts, and
        /// only when the template doesn't group events, it adds Date and then Time, so Time breaks
        /// ties within a date. Saved sorts are added in stored order and need column names that
        /// exist in this grid.
        /// </summary>
        public static bool LoadSortDescriptors(this RadGridView source, ReportTemplate template)
        {
            var bEmptyDescriptors = false;

            if (template.SortSettings == null ||
                template.SortSettings.Count() == 0)
            {
                if (!template.GroupEvents)
                {
                    // The direction here comes from the admin settings, not from the template.
                    source.SortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = source.Columns["Date"]
                        ,
                        SortDirection = Repository.Instance.AdminSettings.ReverseChronoOrder ? ListSortDirection.Descending : ListSortDirection.Ascending
                    });

                    source.SortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = source.Columns["Time"]
                        ,
                        SortDirection = Repository.Instance.AdminSettings.ReverseChronoOrder ? ListSortDirection.Descending : ListSortDirection.Ascending
                    });
                }
                return false;
            }

            foreach (SortSetting setting in template.SortSettings)
            {
                // Each saved setting becomes a new column sort in stored order, so the first
                // setting is the primary sort.
                source.SortDescriptors.Add(new ColumnSortDescriptor
                {
                    Column = source.Columns[setting.ColumnUniqueName],
                    SortDirection = setting.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending
                });
            }
            if (bEmptyDescriptors)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region **** System Code - Do Not Modify ****
        /// <summary>
        /// Searches the first GridViewVirtualizingPanel under the control for the row showing
        /// dataItem, descending into each group row it meets. Returns the first match, or null.
        /// Only the panel's current child containers are searched, so an item without a realized
        /// row isn't found.
        /// </summary>
        internal static RadRowItem GetContainerFromItemRecursive(this BaseItemsControl itemsControl, object dataItem)
        {
            RadRowItem row = null;

            GridViewVirtualizingPanel panel = itemsControl.ChildrenOfType<GridViewVirtualizingPanel>().FirstOrDefault();
            if(itemsControl != null && panel != null)
            {
                foreach(var child in panel.Children)
                {
                    var groupRow = child as GridViewGroupRow;
                    var gridRow = child as GridViewRow;

                    if (groupRow != null)
                    {
                        // A group row is searched as its own items control. A null result lets the
                        // loop move on to the next child.
                        row = GetContainerFromItemRecursive(groupRow, dataItem);
                    }

                    if (gridRow != null && gridRow.Item == dataItem)
                    {
                        row = child as RadRowItem;
                    }

                    if (row != null)
                    {
                        return row;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Returns null for a null item or control. When grouping, the recursive panel search is
        /// used instead of the generator. Otherwise the generator's container is returned, or null
        /// when it isn't a RadRowItem.
        /// </summary>
        internal static RadRowItem GetContainerFromDataItem(this GridViewDataControl dataControl, object item)
        {
            if (item == null || dataControl == null)
            {
                return null;
            }

            if (dataControl.IsGrouping)
            {
                return GetContainerFromItemRecursive(dataControl, item);
            }

            RadRowItem container = dataControl.ItemContainerGenerator.ContainerFromItem(item) as RadRowItem;

            return container;
        }

        /// <summary>
        /// Builds report widths for the visible columns in display order. Each column starts from a
        /// fixed floor, which rises to the widest bold size-13 string measured across all rows.
        /// Question and Answer instead use configured widths chosen by the grid's Name. Then 6.5 is
        /// added to the last width; with no visible columns that index is -1 and throws. Every item
        /// in source.Items must be a TTEvent.
        /// </summary>
        private static void CalculateColumnWidthsManually(RadGridView source, ref List<double> columnWidths, ref bool useDoubleRowHeight, ref bool usingMultipleAnswers, string templateName)
        {
            IEnumerable<GridViewColumn> target = from c in source.Columns.OfType<GridViewColumn>()
                                                 where c.IsVisible
                                                 orderby c.DisplayIndex
                                                 select c;
            var targetListOnly = target.ToList();

            // Padding added to every base or measured width; for example, Date's floor is 25.38 +
            // 12 = 37.38.
            const double measureOffset = 12;

            // Every visible column's UniqueName needs an entry here, or the lookups below throw
            // KeyNotFoundException. The User floor is the measured width of the global login
            // screen title rather than a constant.
            var colMaxWidths = new Dictionary<string, double>
            {
                {"EventNum",        49.35 + measureOffset},
                {"GroupNum",        39.35 + measureOffset},
                {"SeqNum",          29.08 + measureOffset},
                {"UnitSerial",      46.4  + measureOffset},
                {"UnitName",        58.2  + measureOffset},
                {"User",            MeasureString(Repository.Instance.GlobalSettings.LogInScreenTitle) + measureOffset},
                {"ProgramGroup",    82.5  + measureOffset},
                {"Program",         45.87 + measureOffset},
                {"Equipment",       95.43 + measureOffset},
                {"Question",        65.0  + measureOffset},
                {"Item",            79.58 + measureOffset},
                {"Date",            25.38 + measureOffset},
                {"Time",            26.75 + measureOffset},
                {"Answer",          65.0  + measureOffset},
                {"Outcome",         49.59 + measureOffset},
                {"Temp",            51.78 + measureOffset},
                {"TempDiff",        87.84 + measureOffset},
                {"ZoneLimits",      55.7  + measureOffset},
                {"SafeZone",        61.6  + measureOffset},
                {"Comments",        58.12 + measureOffset},
                {"VerifiedBy",      65.0  + measureOffset}
            };

            //Find max width column sizes
            foreach (TTEvent item in source.Items)
            {
                // Example: if the longest Item text measures 120, the Item width becomes 132,
                // above its 91.58 floor.
                foreach (GridViewColumn col in targetListOnly)
                {
                    double stringWidth = MeasureString(GetColumnValue(source, col.UniqueName, item)) + measureOffset;
                    if (stringWidth > colMaxWidths[col.UniqueName])
                    {
                        colMaxWidths[col.UniqueName] = stringWidth;
                    }
                }
            }


            //Build calculated column widths list from the max widths dictionary
            columnWidths = new List<double>(20);
            foreach (GridViewColumn col in targetListOnly)
            {

                // A visible Question column always sets the double-row flag. Its width comes from
                // the user settings for ReportGridView, from the admin settings for AdminGridView,
                // and otherwise from the first template named templateName. If no template
                // matches, no width is added for this column.
                if (col.UniqueName == "Question")
                {
                    useDoubleRowHeight = true;
                    if (source.Name == "ReportGridView")
                    {
                        // QuestionWidth is nullable, and .Value throws when it holds no value; the
                        // Answer widths below work the same way.
                        columnWidths.Add(Repository.Instance.UserSettings.QuestionWidth.Value);
                    }
                    else if (source.Name == "AdminGridView")
                    {
                        columnWidths.Add(Repository.Instance.AdminSettings.QuestionWidth.Value);
                    }
                    else
                    {
                        var template = Repository.Instance.ReportTemplates.FirstOrDefault(tmp => tmp.Name == templateName);
                        if (template != null)
                            columnWidths.Add(template.QuestionWidth.Value);
                    }
                }
                else
                {
                    if (col.UniqueName == "Answer")
                    {
                        // The measured Answer width still sets the flags, even though the
                        // configured width is the one used: anything over 165 sets both double
                        // rows and multiple answers.
                        if (colMaxWidths[col.UniqueName] > 165)
                        {
                            useDoubleRowHeight = true;
                            usingMultipleAnswers = true;
                        }
                        if (source.Name == "ReportGridView")
                        {
                            columnWidths.Add(Repository.Instance.UserSettings.AnswerWidth.Value);
                        }
                        else if (source.Name == "AdminGridView")
                        {
                            columnWidths.Add(Repository.Instance.AdminSettings.AnswerWidth.Value);
                        }
                        else
                        {
                            var template = Repository.Instance.ReportTemplates.FirstOrDefault(tmp => tmp.Name == templateName);
                            if (template != null)
                                columnWidths.Add(template.AnswerWidth.Value);
                        }
                    }
                    else
                    {
                        columnWidths.Add(colMaxWidths[col.UniqueName]);
                    }
                }
            }

            //Add even more to some widths to allow for bold effect.
            columnWidths[columnWidths.Count-1] = columnWidths[columnWidths.Count-1] + 6.5;
        }

        /// <summary>
        /// Produces the text measured for one event in one column. Unknown column names give an
        /// empty string.
        /// </summary>
        private static string GetColumnValue(RadGridView source, string columnName, TTEvent evt)
        {
            string strValue = "";
            switch (columnName)
            {
                case "EventNum":
                    // A custom format with quoted literal dots splits the digits, counted from the
                    // right, into groups of 6, 7, 4 and 2. For example, 1234567890123456789
                    // becomes 123456.7890123.4567.89.
                    strValue = evt.EventNum.ToString("######'.'#######'.'####'.'##");
                    break;
                case "GroupNum":
                    var gnc = new EventToGroupNumConverter();
                    // The converter is called directly with the event number and a short target
                    // type, and its ToString result is what gets measured; SeqNum works the same
                    // way.
                    strValue = gnc.Convert(evt.EventNum, typeof(short), null, null).ToString();
                    break;
                case "SeqNum":
                    var snc = new EventToSeqNumConverter();
                    strValue = snc.Convert(evt.EventNum, typeof(short), null, null).ToString();
                    break;
                case "UnitSerial":
                    strValue = evt.UnitSerial;
                    break;
                case "UnitName":
                    strValue = evt.UnitName;
                    break;
                case "User":
                    // User, ProgramGroup and SafeZone show '-' for a blank value, so an empty
                    // field still measures as a dash.
                    strValue = string.IsNullOrWhiteSpace(evt.User) ? "-" : evt.User;
                    break;
                case "ProgramGroup":
                    strValue = string.IsNullOrWhiteSpace(evt.ProgramGroup) ? "-" : evt.ProgramGroup;
                    break;
                case "Program":
                    strValue = evt.Program;
                    break;
                case "Equipment":
                    strValue = evt.Equipment;
                    break;
                case "Item":
                    strValue = evt.Item;
                    break;
                case "Question":
                    strValue = evt.Question;
                    break;
                case "Date":
                    // The Date and Time text depends on the grid: AdminGridView uses the admin
                    // converters and any other grid the standard ones. Date passes only the date
                    // part; Time passes the full timestamp.
                    if (source.Name == "AdminGridView")
                    {
                        var adc = new AdminDateConverter();
                        strValue = adc.Convert(evt.EventDateTime.Date, typeof (string), null, null).ToString();
                    }
                    else
                    {
                        var dc = new DateConverter();
                        strValue = dc.Convert(evt.EventDateTime.Date, typeof(string), null, null).ToString();
                    }
                    break;
                case "Time":
                    if (source.Name == "AdminGridView")
                    {
                        var atc = new AdminTimeConverter();
                        strValue = atc.Convert(evt.EventDateTime, typeof(string), null, null).ToString();
                    }
                    else
                    {
                        var tc = new TimeConverter();
                        strValue = tc.Convert(evt.EventDateTime, typeof(string), null, null).ToString();
                    }
                    break;
                case "Answer":
                    strValue = evt.Answer;
                    break;
                case "Outcome":
                    strValue = evt.Outcome;
                    break;
                case "Temp":
                    // Temp, TempDiff and ZoneLimits always take units and resolution from the
                    // admin settings, whichever grid is being measured.
                    strValue = BuildTempValue(evt, Repository.Instance.AdminSettings);
                    break;
                case "TempDiff":
                    strValue = BuildTempDiffValue(evt, Repository.Instance.AdminSettings);
                    break;
                case "ZoneLimits":
                    strValue = BuildZoneLimitsValue(evt, Repository.Instance.AdminSettings);
                    break;
                case "SafeZone":
                    strValue = string.IsNullOrWhiteSpace(evt.SafeZone) ? "-" : evt.SafeZone;
                    break;
                case "Comments":
                    strValue = evt.Comments;
                    break;
                case "VerifiedBy":
                    strValue = evt.VerifiedBy;
                    break;
                default:
                    strValue = "";
                    break;
            }

            return strValue;
        }

        /// <summary>
        /// Formats the zone limits with TempRes decimal places. Both limits present gives 'min -
        /// max', only a minimum gives '≥ min', only a maximum gives '≤ max', and neither gives '-'.
        /// A limit counts as present when it has a value above App.NULL_TEMP_VALUE.
        /// </summary>
        private static string BuildZoneLimitsValue(TTEvent item, ViewSettings settings)
        {
            string strReturn = "-";
            short? zMin = item.ZoneMin; short? zMax = item.ZoneMax;
            char tempMode = settings.TempUnits;

            if (zMin.HasValue && zMax.HasValue && zMin > App.NULL_TEMP_VALUE && zMax > App.NULL_TEMP_VALUE)
            {
                // Each stored short is divided by 100 and raised by 100, then converted by ×1.8 +
                // 32 when TempUnits is 'F'. Example with TempRes 1: ZoneMin -9800 and ZoneMax
                // -9500 give 2.0 and 5.0, shown as '2.0 - 5.0', or '35.6 - 41.0' in Fahrenheit.
                var effMin = Convert.ToDouble(zMin) / 100 + 100;
                var effMax = Convert.ToDouble(zMax) / 100 + 100;
                // The format string is built on each call, so TempRes 2 gives '{0:F2} - {1:F2}'.
                var fmt = "{0:F" + settings.TempRes.ToString() + "} - {1:F" + settings.TempRes.ToString() + "}";

                if (tempMode == 'F')
                {
                    effMin = ((effMin * 1.8) + 32);
                    effMax = ((effMax * 1.8) + 32);
                }

                strReturn = string.Format(fmt, effMin, effMax);
            }
            else
            {
                if (zMin.HasValue && zMin > App.NULL_TEMP_VALUE)
                {
                    var effMin = Convert.ToDouble(zMin) / 100 + 100;
                    var fmt = "≥ {0:F" + settings.TempRes.ToString() + "}";

                    if (tempMode == 'F')
                    {
                        effMin = ((effMin * 1.8) + 32);
                    }

                    strReturn = string.Format(fmt, effMin);
                }
                else
                {
                    if (zMax.HasValue && zMax > App.NULL_TEMP_VALUE)
                    {
                        var effMax = Convert.ToDouble(zMax) / 100 + 100;
                        var fmt = "≤ {0:F" + settings.TempRes.ToString() + "}";

                        if (tempMode == 'F')
                        {
                            effMax = ((effMax * 1.8) + 32);
                        }

                        strReturn = string.Format(fmt, effMax);
                    }
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Returns the reading as text with 0, 1 or 2 decimals. A missing temperature, one not
        /// above App.NULL_TEMP_VALUE, or a TempRes outside 0 to 2 leaves '-'. Example: Temp -9650
        /// gives 3.5, or 38.3 with TempUnits 'F' and TempRes 1.
        /// </summary>
        private static string BuildTempValue(TTEvent item, ViewSettings settings)
        {
            string strReturn = "-";
            short? temp = item.Temp;
            if (temp.HasValue && temp > App.NULL_TEMP_VALUE)
            {
                var effTemp = Convert.ToDouble(temp) / 100 + 100;
                char tempMode = settings.TempUnits;
                byte tempRes = settings.TempRes;


                if (tempMode == 'F')
                {
                    effTemp = ((effTemp * 1.8) + 32);
                }

                switch (tempRes)
                {
                    case 0:
                        strReturn = effTemp.ToString("F0");
                        break;
                    case 1:
                        strReturn = effTemp.ToString("F1");
                        break;
                    case 2:
                        strReturn = effTemp.ToString("F2");
                        break;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Builds text such as '1.0° Above Max' from the event's temperature and one or both zone
        /// limits. The outcome ID decides which limit is used, the order of subtraction and the
        /// label. An unlisted outcome ID, or a needed value that is null, leaves '-'.
        /// </summary>
        private static string BuildTempDiffValue(TTEvent item, ViewSettings settings)
        {
            string strReturn = "-";
            var tempDiff = 0.0;

            byte tempRes = settings.TempRes; char tempUnits = settings.TempUnits;
            byte outcomeId = item.OutcomeID;
            switch (outcomeId)
            {
                case 70:
                case 150:
                case 206:
                {
                    short? temp = item.Temp; short? zMin = item.ZoneMin; short? zMax = item.ZoneMax;

                    if ((temp.HasValue && zMin.HasValue && zMax.HasValue))
                    {
                        // For these outcomes, whichever limit's raw stored value is closer to 24
                        // picks the branch. With ZoneMin -9800 and ZoneMax -9500 the distances are
                        // 9824 and 9524, so the maximum branch runs.
                        if (Math.Abs(zMin.Value - 24) < Math.Abs(zMax.Value - 24))
                        {
                            var effTemp = Convert.ToDouble(temp) / 100 + 100;
                            var effZMin = Convert.ToDouble(zMin) / 100 + 100;
                            if (tempUnits == 'F')
                            {
                                effTemp = ((effTemp * 1.8) + 32);
                                effZMin = ((effZMin * 1.8) + 32);
                            }

                            tempDiff = effTemp - effZMin;
                            strReturn = "° Above Min";
                        }
                        else
                        {
                            var effTemp = Convert.ToDouble(temp) / 100 + 100;
                            var effZMax = Convert.ToDouble(zMax) / 100 + 100;
                            if (tempUnits == 'F')
                            {
                                effTemp = ((effTemp * 1.8) + 32);
                                effZMax = ((effZMax * 1.8) + 32);
                            }

                            tempDiff = effZMax - effTemp;
                            strReturn = "° Below Max";
                        }
                    }
                    break;
                }
                case 10:
                case 180:
                case 160:
                case 90:
                case 201:
                case 211:
                case 213:
                {
                    // These outcomes use only the maximum: the reading minus the maximum, labelled
                    // '° Above Max'.
                    short? temp = item.Temp; short? zMax = item.ZoneMax;

                    if ((temp.HasValue && zMax.HasValue))
                    {
                        var effTemp = Convert.ToDouble(temp) / 100 + 100;
                        var effZMax = Convert.ToDouble(zMax) / 100 + 100;
                        if (tempUnits == 'F')
                        {
                            effTemp = ((effTemp * 1.8) + 32);
                            effZMax = ((effZMax * 1.8) + 32);
                        }

                        // Example: Temp -9500 (5.0) and ZoneMax -9600 (4.0) in Celsius give 1.0,
                        // returned as '1.0° Above Max' when TempRes is 1.
                        tempDiff = effTemp - effZMax;
                        strReturn = "° Above Max";
                    }
                    break;
                }
                case 20:
                case 100:
                case 170:
                case 190:
                case 200:
                {
                    // These outcomes use only the minimum: the minimum minus the reading, labelled
                    // '° Below Min'. Example: Temp -9700 (3.0) and ZoneMin -9600 (4.0) give 1.0.
                    short? temp = item.Temp; short? zMin = item.ZoneMin;

                    if ((temp.HasValue && zMin.HasValue))
                    {
                        var effTemp = Convert.ToDouble(temp) / 100 + 100;
                        var effZMin = Convert.ToDouble(zMin) / 100 + 100;
                        if (tempUnits == 'F')
                        {
                            effTemp = ((effTemp * 1.8) + 32);
                            effZMin = ((effZMin * 1.8) + 32);
                        }

                        tempDiff = effZMin - effTemp;
                        strReturn = "° Below Min";
                    }
                    break;
                }
                case 210:
                {
                    short? temp = item.Temp; short? zMin = item.ZoneMin;

                    if ((temp.HasValue && zMin.HasValue))
                    {
                        var effTemp = Convert.ToDouble(temp) / 100 + 100;
                        var effZMin = Convert.ToDouble(zMin) / 100 + 100;
                        if (tempUnits == 'F')
                        {
                            effTemp = ((effTemp * 1.8) + 32);
                            effZMin = ((effZMin * 1.8) + 32);
                        }

                        // Here the difference is the minimum minus the reading, labelled '° Above
                        // Min'.
                        tempDiff = effZMin - effTemp;
                        strReturn = "° Above Min";
                    }
                    break;
                }

                case 212:
                case 214:
                {
                    short? temp = item.Temp; short? zMax = item.ZoneMax;

                    if ((temp.HasValue && zMax.HasValue))
                    {
                        var effTemp = Convert.ToDouble(temp) / 100 + 100;
                        var effZMax = Convert.ToDouble(zMax) / 100 + 100;
                        if (tempUnits == 'F')
                        {
                            effTemp = ((effTemp * 1.8) + 32);
                            effZMax = ((effZMax * 1.8) + 32);
                        }

                        // Here the difference is the reading minus the maximum, labelled '° Below
                        // Max'.
                        tempDiff = effTemp - effZMax;
                        strReturn = "° Below Max";
                    }
                    break;
                }
            }

            // A label is set only when a branch had the values it needed, and the number is then
            // put in front with TempRes decimals. A TempRes outside 0 to 2 falls through, and the
            // label is returned without a number.
            if (strReturn != "-")
            {
                switch (tempRes)
                {
                    case 0:
                        return tempDiff.ToString("F0") + strReturn;
                    case 1:
                        return tempDiff.ToString("F1") + strReturn;
                    case 2:
                        return tempDiff.ToString("F2") + strReturn;
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Width, in WPF units, of the text in the bold report typeface at size 13. Null is
        /// measured as empty, giving 0.
        /// </summary>
        private static double MeasureString(string value)
        {

            if (value == null)
            {
                value = string.Empty;
            }
            var formattedText = new FormattedText(
                                    value,
                                    CultureInfo.CurrentUICulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                                    13,
                                    Brushes.Black);
            return formattedText.Width;
        }

        /// <summary>
        /// The same measurement as MeasureString but at size 11, so the same text measures
        /// narrower.
        /// </summary>
        private static double MeasureSpecialColumnString(string value)
        {

            if (value == null)
            {
                value = string.Empty;
            }
            var formattedText = new FormattedText(
                                    value,
                                    CultureInfo.CurrentUICulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                                    11,
                                    Brushes.Black);
            return formattedText.Width;
        }
        #endregion
    }
}
