/*
 * Lets the user adjust one printer's horizontal and vertical alignment, print a test sample, and
 * either save or discard the change. The constructor snapshots the alignment values. Save moves
 * that snapshot to the current values and persists every printer. Closing always writes the
 * snapshot back, so changes survive only after a save.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for PrinterAlignWnd.xaml
    /// </summary>
    public partial class PrinterAlignWnd : DialogWindowBase
    {
        public Printer Printer { get; set; }
        /// <summary>
        /// Alignment values as of opening or the last save; Window_Closing restores them.
        /// </summary>
        byte prevHorzAlignment;
        sbyte prevVertAlignment;

        public PrinterAlignWnd(Printer prtr)
        {
            InitializeComponent();

            // DPI
            if (Repository.Instance.GlobalSettings.AppScale > 1.0f)
            {
                // The grid is scaled about its centre and the window grows by the same factor, so
                // a 400-wide window becomes 600 at scale 1.5.
                ScaleTransform myScaleTransform = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                parentGrid.LayoutTransform = myScaleTransform;

                this.Height = this.Height * Repository.Instance.GlobalSettings.AppScale;
                this.Width = this.Width * Repository.Instance.GlobalSettings.AppScale;
            }

            Printer = prtr;
            this.DataContext = Printer;

            prevHorzAlignment = prtr.HorizontalAlign;
            prevVertAlignment = prtr.VerticalAlign;
            lblHeader.Content = $"Printer with {new EnumDisplayHelper<PaperType>(prtr.PaperType).DisplayName.Trim()} paper:";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // This must come before DialogResult is set, because setting it closes the window and
            // Window_Closing would otherwise revert the saved values.
            prevHorzAlignment = Printer.HorizontalAlign;
            prevVertAlignment = Printer.VerticalAlign;

            // save printers
            List<DBReadyPrinter> rpl = new List<DBReadyPrinter>();
            // Every printer in the repository is saved, not only the one being aligned.
            for (int i = 0; i < Repository.Instance.Printers.Count; i++)
            {
                rpl.Add(new DBReadyPrinter(Repository.Instance.Printers[i]));
            }
            Repository.Instance.TTDatabase.SavePrinters(rpl);
            App.Logger.Log(LogLevel.Trace, $"{App.CurrentVersionNum}  –  { AdminPage.GetPrintersStr()}");
            this.DialogResult = true;
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // Prints with the current, possibly unsaved, alignment values.
            LabelPrinterMgr.PrintAlignmentSample(Printer);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including after Save.
            Printer.HorizontalAlign = prevHorzAlignment;
            Printer.VerticalAlign = prevVertAlignment;
        }
    }
}
