using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// The printer tab: finds the attached label printers, keeps the configured ones and runs their
    /// set-up jobs.
    /// </summary>
    public partial class AdminPage : Page
    {
        /// <summary>
        /// Ids of the supported label printers found attached at the last refresh.
        /// </summary>
        public static ObservableCollection<string> SupportedPrinters { get; } = new ObservableCollection<string>();

        public AdminPage()
        {
            InitializeComponent();
            cboPaperType.ItemsSource = Enum.GetValues(typeof(PaperType)).Cast<PaperType>().Distinct();
            lstPrinters.ItemsSource = Repository.Instance.Printers;
        }

        /// <summary>
        /// Lists the attached Godex printers and names each configured printer after the attached
        /// one that reports its MAC address; a printer not found is left without a name.
        /// </summary>
        public static void RefreshPrinterStatus()
        {
            var found = new Dictionary<string, string>();
            using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Printer WHERE Name LIKE '%GODEX%' AND WorkOffline = FALSE"))
            {
                foreach (ManagementBaseObject prt in searcher.Get())
                {
                    string id = (string)prt["Name"];
                    found[id] = LabelPrinterMgr.GetMacAddr(id).Result;
                }
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                SupportedPrinters.Clear();
                foreach (string id in found.Keys)
                    SupportedPrinters.Add(id);
                foreach (Printer prtr in Repository.Instance.Printers)
                    prtr.Name = found.Keys.FirstOrDefault(id => string.Equals(found[id], prtr.MacAddr, StringComparison.OrdinalIgnoreCase));
            });
        }

        /// <summary>
        /// Adds the first attached printer. Nothing is added when no printer is attached.
        /// </summary>
        public static void CreateDefaultPrinter()
        {
            RefreshPrinterStatus();
            string id = SupportedPrinters.FirstOrDefault();
            if (id != null)
                AddPrinter(id);
        }

        /// <summary>
        /// Adds the attached printer as a continuous-paper printer with the default darkness and
        /// speed, saves it and configures it.
        /// </summary>
        private static void AddPrinter(string id)
        {
            var prtr = new Printer(LabelPrinterMgr.GetMacAddr(id).Result, (byte)PaperType.Continuous, 0, 0, 8, 3) { Name = id };
            Application.Current.Dispatcher.Invoke(() => Repository.Instance.Printers.Add(prtr));
            SavePrinters();
            LabelPrinterMgr.ConfigurePrinter(prtr);
        }

        public static string GetPrintersStr()
        {
            return "Printers: " + string.Join("; ", Repository.Instance.Printers.Select(p =>
                $"{p.MacAddr} {p.PaperType} H{p.HorizontalAlign} V{p.VerticalAlign} D{p.Darkness} S{p.Speed} {p.Name ?? "not found"}"));
        }

        public static string GetAutoImportSettings()
        {
            GlobalSettings gs = Repository.Instance.GlobalSettings;
            return $"Auto import: local {gs.AutoImportLocal} ({gs.AutoImportLocalPath}), cloud {gs.AutoImportCloud} ({gs.AutoImportCloudPath})";
        }

        private static void SavePrinters()
        {
            Repository.Instance.TTDatabase.SavePrinters(Repository.Instance.Printers.Select(p => new DBReadyPrinter(p)).ToList());
        }

        private Printer SelectedPrinter
        {
            get
            {
                if (lstPrinters.SelectedItem == null)
                    MyMessageBox.Show("Please select a printer first.", "Printers", MessageBoxButton.OK);
                return lstPrinters.SelectedItem as Printer;
            }
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Each attached printer that no configured printer matches is added.
                RefreshPrinterStatus();
                foreach (string id in SupportedPrinters.Where(id => !Repository.Instance.Printers.Any(p => p.Name == id)).ToList())
                    AddPrinter(id);
            });
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            Printer prtr = SelectedPrinter;
            if (prtr != null)
                LabelPrinterMgr.ConfigurePrinter(prtr, false, false);
        }

        private void btnQuality_Click(object sender, RoutedEventArgs e)
        {
            Printer prtr = SelectedPrinter;
            if (prtr != null)
                LabelPrinterMgr.PrintQualitySample(prtr, 1);
        }

        private void btnAlign_Click(object sender, RoutedEventArgs e)
        {
            Printer prtr = SelectedPrinter;
            if (prtr != null)
                new PrinterAlignWnd(prtr).ShowDialog(Window.GetWindow(this));
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SavePrinters();
            foreach (Printer prtr in Repository.Instance.Printers.Where(p => p.Name != null))
                LabelPrinterMgr.ConfigureQuality(prtr);
            lstPrinters.Items.Refresh();
            App.Logger.Log(NLog.LogLevel.Trace, $"{App.CurrentVersionNum}  –  {GetPrintersStr()}");
        }
    }
}
