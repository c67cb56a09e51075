/*
 * Opens a GATT session to a paired handheld unit and returns a wrapper holding the device, its
 * service and its write and read characteristics, or null with the reason left in errorDetail. The
 * steps run in a fixed order: resolve the device by its Bluetooth id, fetch the service, fetch the
 * write characteristic, fetch the read characteristic, then turn on notifications for the read
 * characteristic. A failure after the device is resolved disposes what was acquired so far before
 * returning null. If resolving the device throws, the unit is marked unpaired and saved, the
 * cached unit list is cleared, and the user is told on the UI thread to pair again. On success the
 * unit's flags are set and the matching entry in the shared device collection is shown as
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Windows;
using BRADEVAN;
using BRADEVAN.BluetoothLE;

namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Callers must treat null as failure and read errorDetail. On success the device, service
        /// and characteristics are handed to the returned object and are not disposed here.
        /// </summary>
        public static async Task<BLEConnectedDevice> ConnectToTTDeviceAsync(HandheldUnit unit)
        {
            BLEConnectedDevice connectedDevice = null;

            BluetoothLEDevice bleDevice = null;
            try
            {
                bleDevice = await BluetoothLEDevice.FromIdAsync(unit.BluetoothDeviceId).AsTask().ConfigureAwait(false);
            }
            catch (Exception ex) // bluetooth unavailable -- may need new BT adapter, unpair/re-pair TT, etc.
            {
                App.Logger.Log(NLog.LogLevel.Trace, "[Bluetooth hardware change?] UNPAIRING DEVICE after Exception attempting to connect to TT" + unit.SerialNum + ": " + ex.ToString());
                // Saving the cleared IsPaired flag makes the unit stay unpaired until the user
                // pairs it again.
                unit.IsPaired = false;
                Repository.Instance.TTDatabase.SaveUnit(unit);
                // need to force reload devices list so paired flag resets
                Repository.Instance.HandheldUnits = null;
                string msg = "A Bluetooth hardware change was detected. It's possible this was due to a Windows Bluetooth driver update. As a result, TT" + unit.SerialNum +
                   " is no longer paired in this software. You will need to un-pair the Temp-Taker® handheld device via its Settings → Bluetooth menu and then try pairing again.";
                // Finds the display entry by its connected-style name (prefix plus serial number)
                // so it can be removed from the list. If no entry matches, bleDeviceDisplay is
                // null and Remove is passed null.
                var bleDeviceDisplay = Repository.Instance.BluetoothLEDevices.FirstOrDefault(it => it.DeviceInfo.Name == BleUuids.CONNECTED_PREFIX + unit.SerialNum);
                // The message box and the bound collection are touched only through the window
                // dispatcher. The call is not awaited, so this method goes on before the message
                // box closes.
                _ = parentWindow.Dispatcher.InvokeAsync(() =>
                {
                    MyMessageBox.Show(msg, "Temp-Taker® – Bluetooth Unpair", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _ = Repository.Instance.BluetoothLEDevices.Remove(bleDeviceDisplay);
                });
            }

            // This is reached when FromIdAsync returns null and also after the catch above,
            // because bleDevice stays null when the call throws. In both cases errorDetail only
            // tells whether Bluetooth is on.
            if (bleDevice == null)
            {
                BluetoothEnabled = await IsBluetoothEnabled().ConfigureAwait(false);
                if (BluetoothEnabled == true)
                {
                    errorDetail = unit.SerialNum + ": Unknown Connection Failure";
                }
                else
                {
                    errorDetail = unit.SerialNum + ": Bluetooth Not Enabled";
                }
                return null;
            }

            // Uncached makes each GATT lookup below query the device itself rather than the system
            // cache.
            BluetoothCacheMode cacheMode = BluetoothCacheMode.Uncached;

            // get Gatt Db for temp TT device @ service ID
            GattDeviceServicesResult serviceResult = null;
            try
            {
                serviceResult = await bleDevice.GetGattServicesForUuidAsync(new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455"), cacheMode);
            }
            catch (Exception ex)
            {
                // When the call throws, serviceResult is still null, so the status and protocol
                // error parts of the message are empty.
                errorDetail = ex.GetType() + " getting Gatt Service(s) from TT" + unit.SerialNum + ": " + ex.Message + ". Result Status: " + serviceResult?.Status + "; ProtocolError: " + serviceResult?.ProtocolError;
                bleDevice.Dispose();
                return null;
            }
            
            // A result with no matching service leaves service null, which is reported below.
            GattDeviceService service = serviceResult?.Services.FirstOrDefault();

            if (service == null)
            {
                errorDetail = "Unable to retrieve service from TT" + unit.SerialNum + ". Result Status: " + serviceResult?.Status + "; ProtocolError: " + serviceResult?.ProtocolError;
                bleDevice.Dispose();
                return null;
            }

            // get write characteristic
            GattCharacteristicsResult wrCharResult = null;
            try
            {
                wrCharResult = await service.GetCharacteristicsForUuidAsync(new Guid("49535343-8841-43f4-a8d4-ecbe34729bb3"), cacheMode);
            }
            catch (Exception ex)
            {
                errorDetail = ex.GetType() + " getting write characteristics from TT" + unit.SerialNum + ": " + ex.Message + ". Result Status: " + wrCharResult?.Status + "; ProtocolError: " + wrCharResult?.ProtocolError;
                // From here on, the service's session is disposed first, then the service, then
                // the device, which is the reverse of the order they were acquired.
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }

            // Only the first characteristic with this UUID is used.
            GattCharacteristic wrCharacteristic = wrCharResult?.Characteristics.FirstOrDefault();
            if (wrCharacteristic == null)
            {
                errorDetail = "Unable to retrieve write characteristic from TT" + unit.SerialNum + ". Result Status: " + wrCharResult?.Status + ". " + wrCharResult?.ProtocolError;
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }

            // get read characteristic
            GattCharacteristicsResult rdCharResult = wrCharResult;
            try
            {
                rdCharResult = await service.GetCharacteristicsForUuidAsync(new Guid("49535343-1e4d-4bd9-ba61-23c647249616"), cacheMode);
            }
            catch (Exception ex)
            {
                errorDetail = ex.GetType() + " getting read characteristics from TT" + unit.SerialNum + ": " + ex.Message + ". Result Status: " + rdCharResult?.Status + "; ProtocolError: " + rdCharResult?.ProtocolError;
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }

            GattCharacteristic rdCharacteristic = rdCharResult?.Characteristics.FirstOrDefault();
            if (rdCharacteristic == null)
            {
                errorDetail = "Unable to retrieve read characteristic from TT" + unit.SerialNum + ". Result Status: " + rdCharResult?.Status + ". " + rdCharResult?.ProtocolError;
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }

            // Because status starts at ProtocolError, a thrown descriptor write still reports a
            // non-success status in the message.
            GattCommunicationStatus status = GattCommunicationStatus.ProtocolError;
            
            // Register handler for notifications through the characteristic
            try
            {
                // Writing Notify to the client configuration descriptor asks the device to push
                // data on the read characteristic. Without this write, no incoming data arrives.
                status = await rdCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
            }
            catch (Exception ex)
            {
                errorDetail = ex.GetType() + " subscribing to read notifications from TT" + unit.SerialNum + ": " + ex.Message + ". Status: " + status;
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }

            // Only a successful descriptor write produces a connected device. Any other status
            // falls through to the cleanup branch.
            if (status == GattCommunicationStatus.Success)
            {
                // These flags are set in memory only. Unlike the unpair path, SaveUnit is not
                // called here.
                unit.WasPrevConnLost = true;
                unit.LostReadSubscription = false;
                connectedDevice = new BLEConnectedDevice(bleDevice, service, wrCharacteristic, rdCharacteristic, unit.SerialNum)
                {
                    TTSerialNum = unit.SerialNum
                };

                // make sure the device is listed in our model collection; annoying caveat of DeviceWatcher approach
                var pairedDev = Repository.Instance.BluetoothLEDevices.FirstOrDefault(it => it.TTSerialNum.Equals(unit.SerialNum));
                // If no entry matches, the connection still succeeds and only the display update
                // is skipped.
                if (pairedDev != null)
                {
                    _ = parentWindow.Dispatcher.InvokeAsync(() =>
                     {
                         // Renaming the entry with the connected prefix is what lets the exception
                         // path above find it by name.
                         pairedDev.DeviceInfo.Name = BleUuids.CONNECTED_PREFIX + unit.SerialNum.ToString();
                         pairedDev.DeviceInfo.Pairing.IsConnected = true;
                         pairedDev.DeviceInfo.ConnectionStatus = DeviceConnectionStatus.Connected;

                     });
                }
            }
            else
            {
                errorDetail = "Unable to register for read notifications from TT" + unit.SerialNum + ". Status: " + status;
                service.Session?.Dispose();
                service.Dispose();
                bleDevice.Dispose();
                return null;
            }
            // connectedDevice is always non-null here, because the only path that reaches this
            // line builds it.
            return connectedDevice;
        }
    }
}
