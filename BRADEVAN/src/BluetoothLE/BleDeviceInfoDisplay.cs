/*
 * Wraps one Windows DeviceInformation record for a list view and adds a serial number, a fallback
 * Bluetooth name, a signal-strength string and connection flags. The device watcher's Update and
 * the connection code's Refresh and ConfirmConnection calls keep these values current, and each
 * call raises PropertyChanged for the names it touches. Status is worked out on each read from the
 * stored flags. Pairing state comes from Windows or from a stored flag, depending on the
 * repository's global encryption settings. The nested DeviceInfoView lets connection code rename
 * the device and set its connected or confirmed state through the owner, so bound views hear about
 * each change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Windows.Devices.Enumeration;
using Windows.UI.Xaml.Media.Imaging;

namespace BRADEVAN.BluetoothLE
{
    /// <summary>
    /// Data holder class for a Bluetooth LE and BR/EDR DeviceInformation instance that will be used for
    /// name, id, pairing button content, DeviceInformation, and device properties printing to a listview.
    /// </summary>
    public class BleDeviceInfoDisplay : INotifyPropertyChanged, IEquatable<BleDeviceInfoDisplay>
    {
        #region Locals  
        private bool paired2Another;
        private bool isPaired;
        #endregion

        #region Constructors
        // Constructor param "deviceInfoIn": represents all device properties and information
        public BleDeviceInfoDisplay(DeviceInformation deviceInfoIn, string unitSerNum, string bluetoothName, bool paired = false)
        {
            DeviceInformation = deviceInfoIn;
            DeviceInfo = new DeviceInfoView(this);
            SerNum = unitSerNum;
            // The value is read as bool? and compared with true, so a missing (null) value counts
            // as not connected.
            IsConnected = (bool?)DeviceInformation.Properties["System.Devices.Aep.IsConnected"] == true;
            SignalStrength = DeviceInformation.Properties["System.Devices.Aep.SignalStrength"]?.ToString();
            IsPaired = Repository.Instance.GlobalSettings.LowEncryption ? paired : DeviceInformation.Pairing.IsPaired; // low security setting: isPaired must be flagged from current computersession when connected, via Repository instance
            BluetoothName = bluetoothName; // used to replace Name when the Name = empty string, due to requlirement of "friendlyName" in Version 2.0, DeviceInfomation.Pairing.ProtectionLevel == DevicePairingProtectionLevel.EncryptionAndAuthentication, Pairing.IsPaired will = false
        }
        #endregion

        #region Properties
        public DeviceInformation DeviceInformation { get; private set; }
        public string Id => DeviceInformation.Id;
        public string Name 
        { 
            get
            { 
                // DeviceInfo.Name already falls back to the Windows name, so BluetoothName is used
                // only when both the renamed name and the Windows name are null or empty.
                if (!String.IsNullOrEmpty(DeviceInfo.Name))
                {
                    return DeviceInfo.Name;
                }
                return BluetoothName;
            } 
        }
        public DeviceInfoView DeviceInfo { get; private set; }
        public string SerNum { get; set; }
        /// <summary>
        /// Removes every "TT" and parses what is left, so "TT1234" gives 1234, while a null SerNum
        /// or a non-numeric remainder such as "TTA1" gives 0.
        /// </summary>
        public int TTSerialNum => int.TryParse(SerNum?.Replace("TT", ""), out int serialNum) ? serialNum : 0;
        public string SignalStrength { get; set; }
        private string BluetoothName { get; set; }
        public string Status
        {
            // Checks states in a fixed order: Paired2Another first, then a confirmed link, then a
            // raw connection. A device that is connected but has no confirmed link therefore shows
            // "Connecting...".
            get
            {
                if (paired2Another)
                {
                    return "Paired to another PC";
                }

                if (IsConfirmedLink)
                {
                    return "Connected";
                }

                if (IsConnected)
                {
                    return "Connecting...";
                }

                return "Disconnected";
            }
        }
        public bool Paired2Another { get => paired2Another; set => paired2Another = value; }
        public bool IsPaired 
        {
            get
            {
                // With HighEncryption, the live Windows pairing state is read on every get and the
                // stored flag is ignored, although the setter still stores it.
                if (Repository.Instance.GlobalSettings.HighEncryption)
                {
                    return DeviceInformation.Pairing.IsPaired;
                }
                return isPaired;
            }
            set => isPaired = value;
        } // low security setting: IsPaired flag set when connected, via Repository instance - GlobalSettings.LowEncryption
        public bool IsConfirmedLink { get; set; }
        public bool IsConnected { get; set; }
        public bool IsConnectable { get; set; }
        public bool IsPresent => (bool?)DeviceInformation.Properties["System.Devices.Aep.IsPresent"] == true;
        /// <summary>
        /// Strips the colons and upper-cases the Windows address, so "aa:bb:cc:11:22:33" becomes
        /// "AABBCC112233".
        /// </summary>
        public string BluetoothAddressAsString => (DeviceInformation.Properties["System.Devices.Aep.DeviceAddress"] as string).Replace(":", "").ToUpper();
        public string LastSeenTime => DeviceInformation.Properties["System.Devices.Aep.Bluetooth.LastSeenTime"] as string;
        public IReadOnlyDictionary<string, object> Properties => DeviceInformation.Properties;
        public BitmapImage GlyphBitmapImage { get; private set; }
        #endregion

        #region Property changed implementation

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        /// <summary>
        /// Applies a watcher update to the wrapped DeviceInformation and copies signal strength and
        /// LE connectability from the update's own properties when they are present. It then raises
        /// notifications for every name a row may bind. IsConnected is only re-announced here; its
        /// value changes only through Refresh or DeviceInfo.IsConnected.
        /// </summary>
        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation.Update(deviceInfoUpdate);

            // Update of signal strength does not update the DeviceInformation object
            if (deviceInfoUpdate.Properties.ContainsKey("System.Devices.Aep.SignalStrength"))
            {
                SignalStrength = deviceInfoUpdate.Properties["System.Devices.Aep.SignalStrength"]?.ToString();
            }

            if (deviceInfoUpdate.Properties.ContainsKey("System.Devices.Aep.Bluetooth.Le.IsConnectable"))
            {
                IsConnectable = (bool?)deviceInfoUpdate.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] == true;
            }

            OnPropertyChanged(nameof(Id));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(DeviceInformation));
            OnPropertyChanged(nameof(IsPaired));
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(Properties));
            OnPropertyChanged(nameof(IsConnectable));
            OnPropertyChanged(nameof(SignalStrength));
            OnPropertyChanged(nameof(Status));
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public void Refresh(string signalStrength)
        {
            SignalStrength = signalStrength;
            OnPropertyChanged(nameof(SignalStrength));
        }

        public void Refresh(bool isConnected) => Refresh(isConnected, SignalStrength);

        /// <summary>
        /// Clearing the confirmed link means a connected device reads "Connecting..." in Status
        /// until ConfirmConnection(true) follows this refresh.
        /// </summary>
        public void Refresh(bool isConnected, string signalStrength)
        {
            IsConnected = isConnected;
            IsConfirmedLink = false; // don't indicate a confirmed link until proven so from this device run
            SignalStrength = signalStrength;
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(SignalStrength));
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Sets only the confirmed-link flag; Status then reads "Connected" unless Paired2Another
        /// is set.
        /// </summary>
        public void ConfirmConnection(bool linkConfirmed)
        {
            IsConfirmedLink = linkConfirmed;
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Two wrappers are equal when their Windows Ids match. The implementation is explicit, so
        /// it is reached through IEquatable&lt;T&gt;, for example by
        /// EqualityComparer&lt;T&gt;.Default in List&lt;T&gt;.Contains, while a.Equals(b) written
        /// against the class type binds to object.Equals.
        /// </summary>
        bool IEquatable<BleDeviceInfoDisplay>.Equals(BleDeviceInfoDisplay other)
        {
            if (other == null) return false;
            else if (this.Id == other.Id) return true;
            else return false;
        }
        #endregion

        /// <summary>The device as the connection code renames and flags it; Pairing is the same view.</summary>
        public class DeviceInfoView
        {
            private readonly BleDeviceInfoDisplay owner;
            private string name;

            internal DeviceInfoView(BleDeviceInfoDisplay owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Returns the view itself, so view.Pairing.ConnectionStatus reaches the same members
            /// as view.ConnectionStatus.
            /// </summary>
            public DeviceInfoView Pairing => this;
            public string Name
            {
                // A null override shows the Windows name, and setting Name to null restores it.
                // Each set raises the owner's "Name" change.
                get => name ?? owner.DeviceInformation.Name;
                set { name = value; owner.OnPropertyChanged(nameof(owner.Name)); }
            }
            public bool IsConnected
            {
                get => owner.IsConnected;
                // Writes straight into the owner and announces IsConnected and Status, without
                // clearing the confirmed link as Refresh does.
                set { owner.IsConnected = value; owner.OnPropertyChanged(nameof(owner.IsConnected)); owner.OnPropertyChanged(nameof(owner.Status)); }
            }
            public DeviceConnectionStatus ConnectionStatus
            {
                // Maps the owner's confirmed-link flag, not its raw IsConnected flag, onto the two
                // enum values. Setting any value other than Connected clears the link.
                get => owner.IsConfirmedLink ? DeviceConnectionStatus.Connected : DeviceConnectionStatus.Disconnected;
                set => owner.ConfirmConnection(value == DeviceConnectionStatus.Connected);
            }
        }
    }
}
