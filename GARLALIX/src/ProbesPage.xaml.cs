/*
 * Runs the probe page. While it is loaded, a device watcher keeps the repository's list of nearby
 * devices current, and the paired list is rebound whenever the repository reports new handheld
 * units. Pair and Unpair act on the row whose button was pressed, and the Bluetooth work runs on a
 * worker thread. When a pair yields a unit this station does not know, a panel opens; from it the
 * serial number is written to the unit and saved, which refreshes both lists.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;
using BRADEVAN.BluetoothLE;
using Windows.Devices.Enumeration;

namespace GARLALIX
{
    /// <summary>
    /// The probes: those found nearby (Pair), the paired units (Unpair), the serial number of a
    /// unit new to this station, and why Bluetooth cannot be used.
    /// </summary>
    public partial class ProbesPage : Page
    {
        private DeviceWatcher watcher;
        /// <summary>
        /// The unit paired last that this station did not know; null while the serial-number panel
        /// is hidden.
        /// </summary>
        private HandheldUnit newUnit;

        public ProbesPage()
        {
            InitializeComponent();
            lstFound.ItemsSource = Repository.Instance.BluetoothLEDevices;
            lstPaired.ItemsSource = Repository.Instance.PairedUnits;
        }

        /// <summary>
        /// Lists the Bluetooth LE devices in range that are not listed yet, and keeps their
        /// entries up to date while the page shows.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Repository.Instance.PropertyChanged += Repository_PropertyChanged;
            string[] properties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected",
                "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.IsPresent", "System.Devices.Aep.SignalStrength" };
            watcher = DeviceInformation.CreateWatcher("(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")", properties, DeviceInformationKind.AssociationEndpoint);
            // Watcher events arrive off the UI thread, so each change to the bound collections is
            // queued on the dispatcher. A device already listed, as after the page loads again, is
            // not added twice.
            watcher.Added += (w, info) => Dispatcher.InvokeAsync(() =>
            {
                if (!Repository.Instance.BluetoothLEDevices.Any(d => d.Id == info.Id))
                    Repository.Instance.BluetoothLEDevices.Add(new BleDeviceInfoDisplay(info, info.Name, info.Name));
            });
            watcher.Updated += (w, update) => Dispatcher.InvokeAsync(() => Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == update.Id)?.Update(update));
            watcher.Removed += (w, update) => Dispatcher.InvokeAsync(() =>
            {
                BleDeviceInfoDisplay gone = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == update.Id);
                // Entries of paired units stay listed after their device leaves range.
                if (gone != null && !Repository.Instance.PairedUnits.Any(u => u.BluetoothDeviceId == gone.Id))
                    Repository.Instance.BluetoothLEDevices.Remove(gone);
            });
            // If the watcher cannot start, the failure is only logged and the page shows what the
            // lists already hold.
            try
            {
                watcher.Start();
            }
            catch (Exception ex)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Unable to start the Bluetooth device watcher. " + ex.Message);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Repository.Instance.PropertyChanged -= Repository_PropertyChanged;
            // DeviceWatcher.Stop throws in any other state, such as after a failed start.
            if (watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                watcher.Stop();
        }

        private void Repository_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Assigning the source again makes the list read PairedUnits anew.
            if (e.PropertyName == nameof(Repository.HandheldUnits))
                Dispatcher.InvokeAsync(() => lstPaired.ItemsSource = Repository.Instance.PairedUnits);
        }

        private async void btnPair_Click(object sender, RoutedEventArgs e)
        {
            var device = (BleDeviceInfoDisplay)((FrameworkElement)sender).DataContext;
            // Pairing runs on a worker thread so the window stays responsive; on failure
            // errorDetail carries the reason.
            if (!await Task.Run(() => MainWindow.bleMgr.BLEPairInHouse(device)))
            {
                MyMessageBox.Show("Unable to pair " + device.Name + ". " + BLEManager.errorDetail, "Temp-Taker® – Bluetooth Pair", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The paired unit is looked up by device ID only when the manager reports it as
            // unknown. The label is set either way but shows only with the panel.
            newUnit = MainWindow.bleMgr.IsKnownUnit ? null : Repository.Instance.PairedUnits.FirstOrDefault(u => u.BluetoothDeviceId == device.Id);
            pnlNewUnit.Visibility = newUnit == null ? Visibility.Collapsed : Visibility.Visible;
            lblNewUnit.Text = "New unit TT" + newUnit?.SerialNum + ": serial number";
        }

        private async void btnUnpair_Click(object sender, RoutedEventArgs e)
        {
            var unit = (HandheldUnit)((FrameworkElement)sender).DataContext;
            BleDeviceInfoDisplay device = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == unit.BluetoothDeviceId);
            BLEConnectedDevice connection = MainWindow.ConnectedDevices.FirstOrDefault(d => d.TTSerialNum == unit.SerialNum);
            // Either the listed device or the live connection may be missing; the error is shown
            // only when unpairing fails and neither was found.
            if (!await Task.Run(() => MainWindow.bleMgr.Unpair(device, connection, false, false)) && connection == null && device == null)
                MyMessageBox.Show(BLEManager.errorDetail, "Temp-Taker® – Bluetooth Unpair", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Writes the serial number into the unit just paired, which was new to this station, and
        /// keeps the unit under that number.
        /// </summary>
        private async void btnSetSerialNum_Click(object sender, RoutedEventArgs e)
        {
            // The connection is found by the unit's current serial number, so it must be looked up
            // before that number changes below.
            BLEConnectedDevice connection = MainWindow.ConnectedDevices.FirstOrDefault(d => d.TTSerialNum == newUnit.SerialNum);
            // The text must parse to a positive integer, such as 1234, and the unit must be
            // connected; any failure keeps the panel open with a message.
            if (!int.TryParse(txtSerialNum.Text, out int serialNum) || serialNum <= 0 || connection == null
                || !await Task.Run(() => MainWindow.bleMgr.SetUnitSN(serialNum, connection.WriteCharacteristic, connection.ReadBuffer)))
            {
                MyMessageBox.Show("Unable to set the serial number of TT" + newUnit.SerialNum + ". " + BLEManager.errorDetail, "Temp-Taker®", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The unit is saved twice: first unpaired under its old number, then paired under the
            // new one, which the connection also takes so later lookups by serial number find it.
            newUnit.IsPaired = false;
            Repository.Instance.TTDatabase.SaveUnit(newUnit);
            newUnit.SerialNum = connection.TTSerialNum = serialNum;
            newUnit.IsPaired = true;
            Repository.Instance.TTDatabase.SaveUnit(newUnit);
            BleDeviceInfoDisplay device = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == newUnit.BluetoothDeviceId);
            // A serial number of 1234 shows as TT1234 in the found list.
            if (device != null)
                device.SerNum = "TT" + serialNum;
            // When the repository reports HandheldUnits changed, Repository_PropertyChanged
            // rebinds the paired list.
            Repository.Instance.HandheldUnits = null;
            newUnit = null;
            pnlNewUnit.Visibility = Visibility.Collapsed;
        }
    }
}
