using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    /// <summary>
    /// Preview of the franchise (Subway) log; printing sends the log itself to the printer in
    /// its landscape layout.
    /// </summary>
    public partial class SubwayPreviewWnd : PreviewWnd
    {
        private readonly RadGridView grid;
        private readonly string franchiseNumber;
        private readonly IEnumerable<TTEvent> eventData;
        private readonly DateTime refDate;

        public SubwayPreviewWnd(RadGridView grid, string subtitle, string franchiseNumber, string tempDirPath, string printPreviewFilePath, IEnumerable<TTEvent> eventData, DateTime refDate)
        {
            InitializeComponent();
            this.grid = grid;
            this.franchiseNumber = franchiseNumber;
            this.eventData = eventData;
            this.refDate = refDate;
            Title = "Franchise Log Preview – " + subtitle;
            Owner = Application.Current.MainWindow;
        }

        // Hooked as PreviewExecuted, ahead of the document viewer's own Print, which it replaces.
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            grid.SubwayPrint(franchiseNumber, eventData, refDate);
        }
    }
}
