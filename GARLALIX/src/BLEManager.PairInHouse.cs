/*
 * Pairs the PC with a handheld unit over Bluetooth LE and records the result. BLEPairInHouse opens
 * the device, finds one GATT service and its write and read characteristics, and subscribes to
 * notifications on the read characteristic. It then registers a BLEConnectedDevice in
 * MainWindow.ConnectedDevices and runs a fixed byte exchange through WritePacket and ReceiveBytes
 * on that wrapper's ReadBuffer. After that it loads the unit's properties, sets its clock and
 * saves it to the repository as paired. Failures put a reason in the shared static errorDetail and
 * return false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using BRADEVAN;
using BRADEVAN.BluetoothLE;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;
using NLog;
using FluentDateTime;
using System.Threading;

namespace GARLALIX
{
    /// <summary>
    /// Class for managing everything bluetooth; menu: Unit->Pair
    /// </summary>
    public partial class BLEManager
    {
        /// <summary>
        /// Returns true only when every step succeeds, and every failure path returns false. Some
        /// failures also log or set errorDetail. Until the connected-device wrapper exists, a
        /// failure disposes the service and device directly. After it is registered, a failure
        /// removes it from ConnectedDevices and disposes it, so no half-paired entry is left in the
        /// list.
        /// </summary>
        public async Task<bool> BLEPairInHouse(BleDeviceInfoDisplay device)
        {
            // Cleared first because helpers called below append their own detail to errorDetail.
            // The notification branch also treats a non-empty value as proof that the subscribe
            // call threw.
            errorDetail = "";
            currentConnectedDevice = null;

            // With ConfigureAwait(false), the rest of the method can run off the UI thread. That
            // is why the UI calls near the end go through parentWindow's Dispatcher.
            var dev = await BluetoothLEDevice.FromIdAsync(device.Id).AsTask().ConfigureAwait(false);
            // There is nothing to dispose on this path, because no device object was obtained.
            if (dev == null)
            {
                BLEManager.errorDetail = "Unable to open device " + device.Name + ".";
                return false;
            }
            GattDeviceServicesResult getGattServicesResult = null;

            try
            {
                // Uncached forces the service lookup to query the device rather than use results
                // stored by Windows from an earlier connection.
                getGattServicesResult = await dev.GetGattServicesForUuidAsync(new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455"), BluetoothCacheMode.Uncached);
            }
            catch (Exception exc)
            {
                BLEManager.errorDetail = exc.GetType()?.ToString() + " getting Gatt Service(s) from device" + dev.Name + ": " + exc.Message + ". Result Status: " + getGattServicesResult?.Status.ToString() + "; ProtocolError: " + getGattServicesResult?.ProtocolError.ToString();
                dev.Dispose();
                return false;
            }

            // Only the first matching service is used. An empty result is treated as failure
            // below.
            var service = getGattServicesResult.Services.FirstOrDefault();

            if (service == null)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Unable to retrieve service while pairing device " + dev.Name + ". Result Status: " + getGattServicesResult.Status.ToString() + ". " + getGattServicesResult.ProtocolError.ToString());
                dev.Dispose();
                return false;
            }

            // Get the read and write characteristics.
            var writeGattChars = await service.GetCharacteristicsForUuidAsync(new Guid("49535343-8841-43f4-a8d4-ecbe34729bb3"), BluetoothCacheMode.Uncached);
            var writeGattChar = writeGattChars.Characteristics.FirstOrDefault();
            if (writeGattChar == null)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Unable to retrieve write characteristic while pairing device " + dev.Name + ". Result Status: " + writeGattChars.Status.ToString() + ". " + writeGattChars.ProtocolError.ToString());
                service.Dispose();
                dev.Dispose();
                return false;
            }

            var readGattChars = await service.GetCharacteristicsForUuidAsync(new Guid("49535343-1e4d-4bd9-ba61-23c647249616"), BluetoothCacheMode.Uncached);
            var readGattChar = readGattChars.Characteristics.FirstOrDefault();
            if (readGattChar == null)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Unable to retrieve read characteristic while pairing device " + dev.Name + ". Result Status: " + readGattChars.Status.ToString() + ". " + readGattChars.ProtocolError.ToString());
                service.Dispose();
                dev.Dispose();
                return false;
            }

            // Starts as Unreachable so that if the descriptor write throws, the status still fails
            // the Success check.
            var writeNotify = GattCommunicationStatus.Unreachable;
            BLEConnectedDevice connectedDevice;

            try
            {
                // Without this subscription the device's replies would never reach ReadBuffer, and
                // every ReceiveBytes call below would time out.
                writeNotify = await readGattChar.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
            }
            catch (Exception exc) { errorDetail = exc.ToString(); }

            if (writeNotify == GattCommunicationStatus.Success)
            {
                // Any earlier wrapper for the same unit serial is removed and disposed first. This
                // keeps at most one entry per serial from this path.
                connectedDevice = MainWindow.ConnectedDevices.FirstOrDefault(s => s.TTSerialNum == device.TTSerialNum);
                if (connectedDevice != null)
                {
                    MainWindow.ConnectedDevices.Remove(connectedDevice);
                    connectedDevice.Dispose();
                }
                connectedDevice = new BLEConnectedDevice(dev, service, writeGattChar, readGattChar, 0);
                MainWindow.ConnectedDevices.Add(connectedDevice);
            }
            else
            {
                if (BLEManager.errorDetail != "")
                    App.Logger.Log(NLog.LogLevel.Trace, "Exception subscribing to read notifications during in-house pair with " + dev.Name + ". " + BLEManager.errorDetail);
                else
                    App.Logger.Log(NLog.LogLevel.Trace, "Unable to register for read notifications while pairing device " + dev.Name + ". Result Status: " + writeNotify.ToString() + ". ");

                service.Dispose();
                dev.Dispose();
                return false;
            }

            // Empties the read buffer before the pair command is sent, so leftover bytes are not
            // mistaken for the ACK/NACK reply.
            PurgeWithWait(connectedDevice.ReadBuffer, 500);

            byte[] data = new byte[1] { CMD_INHOUSE_PAIR };

            bool isWrite = await WritePacket(data, writeGattChar);
            if (!isWrite)
            {
                BLEManager.errorDetail = "Error sending CMD_INHOUSE_PAIR to " + dev.Name + ". [" + BLEManager.errorDetail + "] ";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            //1st byte = ACK?
            bool isReply;

            // The reply must be one byte equal to ACK or NACK. Anything else, or a timeout, aborts
            // the pairing.
            isReply = ReceiveBytes(1, out data, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
            if (!isReply || (data[0] != ACK && data[0] != NACK))
            {
                BLEManager.errorDetail = "Did not receive ACK/NACK after CMD_INHOUSE_PAIR  from " + dev.Name + ". [" + BLEManager.errorDetail + "] ";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // NACK means the unit refuses. The caller's device object is flagged through
            // Paired2Another so it can report why.
            if (data[0] == NACK)
            {
                device.Paired2Another = true;
                BLEManager.errorDetail = "Device already paired to another PC.";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // 2nd byte = major firmware ver
            isReply = ReceiveBytes(4, out data, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
            // The value returned here is isReply, which is false on this path.
            if (!isReply)
            {
                BLEManager.errorDetail = "Timeout waiting for unit FirmwareVerNum from " + dev.Name + ". [" + BLEManager.errorDetail + "] ";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return isReply;
            }

            // This temporary unit only holds the four version bytes in received order (major,
            // minor, build, revision) so GetFirmwareStatus can judge them. The bytes are copied
            // onto currentUnit later, after GetConstProperties succeeds.
            HandheldUnit unit = new BRADEVAN.HandheldUnit();
            unit.VersionMajor = data[0];
            unit.VersionMinor = data[1];
            unit.VersionBuild = data[2];
            unit.VersionRevision = data[3];

            if (unit.GetFirmwareStatus() == HandheldUnit.VersionStatus.FutureFirmware)
            {
                BLEManager.errorDetail = "FutureFirmware";
                App.Logger.Log(NLog.LogLevel.Trace, "Unable to pair with device " + device.Name + "(" + device.SerNum + ") running future firmware version " + unit.VersionMajor.ToString() + "." + unit.VersionMinor.ToString() + "." + unit.VersionBuild.ToString() + "." + unit.VersionRevision.ToString());
                //send spoof authentication data to confuse the device
                data = new byte[3] { 0x01, 0x02, 0x03 };
                // The result of this write is ignored. The method returns false whether or not it
                // is sent.
                await WritePacket(data, writeGattChar);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // send auth key
            data = new byte[3] { 0x00, 0x00, 0x00 };
            // This is the second write of the handshake. It must follow the version reply and come
            // before the pairing code.
            isWrite = await WritePacket(data, writeGattChar);
            if (!isWrite)
            {
                BLEManager.errorDetail = "Error authenticating CMD_INHOUSE_PAIR from " + dev.Name + ". [" + BLEManager.errorDetail + "] ";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // send actual pairing data
            data = new byte[] { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39 };
            isWrite = await WritePacket(data, writeGattChar);
            if (!isWrite)
            {
                BLEManager.errorDetail = "Error sending MasterPairCode to " + dev.Name + ".";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // receive pairing data (10 bytes - login code)
            data = new byte[10];
            isReply = ReceiveBytes(10, out data, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
            // The ten received bytes are decoded as UTF-8 text. They must equal the expected reply
            // string exactly, or the pairing is rejected.
            var str = Encoding.UTF8.GetString(data, 0, data.Length);
            if (!isReply || str != "9876543210")
            {
                BLEManager.errorDetail = "Did not receive SlavePairCode from " + dev.Name + ".";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // send final auth
            data = new byte[1];
            // This is the last write of the handshake. Only after it does the method move on to
            // the property queries below.
            data[0] = 0xB1;
            isWrite = await WritePacket(data, writeGattChar);
            if (!isWrite)
            {
                BLEManager.errorDetail = "Error sending CMD_INHOUSE_PAIR to " + dev.Name + ". [" + BLEManager.errorDetail + "] ";
                App.Logger.Log(NLog.LogLevel.Trace, BLEManager.errorDetail);
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // Runs first of the property steps. The code after it reads currentUnit.SerialNum to
            // label the wrapper, so the later steps must stay behind it.
            var res = await GetConstProperties(writeGattChar, connectedDevice.ReadBuffer);

            if (!res)
            {
                string msg = "An error occurred in GetConstProperties while pairing device.";
                App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + " – " + msg + " [" + BLEManager.errorDetail + "] ");
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // Reset before GetUnitProperties runs below, so that count starts from zero for this
            // pairing.
            currentUnit.GotUnitPropsCount = 0;

            currentUnit.VersionMajor = unit.VersionMajor;
            currentUnit.VersionMinor = unit.VersionMinor;
            currentUnit.VersionBuild = unit.VersionBuild;
            currentUnit.VersionRevision = unit.VersionRevision;
            // The wrapper is built with no serial of its own. Setting it here lets a later pairing
            // of the same unit find and replace this entry.
            connectedDevice.TTSerialNum = currentUnit.SerialNum;

            // init time
            res = await SetDateTime(writeGattChar, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
            if (!res)
            {
                string msg = "An error occurred in SetDateTime while pairing device.";
                App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + " – " + msg + " [" + BLEManager.errorDetail + "] ");
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }

            // Factory calibration mode adds this extra step. The same mode also suppresses the
            // success message box further down.
            if (Repository.Instance.GlobalSettings.IsFactCalMode)
            {
                res = await EnAutoFactCal(writeGattChar, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
                if (!res)
                {
                    string msg = "An error occurred in EnAutoFactCal while pairing device.";
                    App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + " – " + msg + " [" + BLEManager.errorDetail + "] ");
                    MainWindow.ConnectedDevices.Remove(connectedDevice);
                    connectedDevice.Dispose();
                    return false;
                }
            }

            res = await GetUnitProperties(writeGattChar, connectedDevice.ReadBuffer, READ_TIMEOUT_LONG);
            if (!res)
            {
                string msg = "An error occurred in GetUnitProperties while pairing device.";
                App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + " – " + msg + " [" + BLEManager.errorDetail + "] ");
                MainWindow.ConnectedDevices.Remove(connectedDevice);
                connectedDevice.Dispose();
                return false;
            }
            // Pauses the calling thread for 100 ms before the unit is saved.
            System.Threading.Thread.Sleep(100);

            currentUnit.BluetoothName = device.Name;
            currentUnit.BluetoothAddress = device.BluetoothAddressAsString;
            currentUnit.BluetoothDeviceId = device.Id;
            currentUnit.IsPaired = true;
            // Together with PairedCount and IsPaired, this records the successful pairing on the
            // stored unit.
            currentUnit.LastPairedDate = DateTime.Now;
            currentUnit.PairedCount += 1;
            currentUnit.WasPrevConnLost = false;
            currentUnit.IsDevPaired2Me = false;
            // These flags mark the config, general settings, users, strings and alarms as needing
            // to be sent. Pins are the one item explicitly left clear.
            currentUnit.ConfigDirty = true;
            currentUnit.GenSetsDirty = true;
            currentUnit.UsersDirty = true;
            currentUnit.StringsDirty = true;
            currentUnit.AlarmsDirty = true;
            currentUnit.PinsDirty = false;
            // The unit is saved before the user is told it is paired. The repository's
            // HandheldUnits property is then set to null.
            Repository.Instance.TTDatabase.SaveUnit(currentUnit);
            Repository.Instance.HandheldUnits = null;

            if (!Repository.Instance.GlobalSettings.IsFactCalMode)
            {
                string msg = "Temp-Taker® device " + currentUnitSerialNum + " is now paired.";

                // InvokeAsync is not awaited, so showing the message box does not hold up the rest
                // of this method.
                BLEManager.parentWindow.Dispatcher.InvokeAsync(() =>
                    MyMessageBox.Show(msg, "Device Paired", MessageBoxButton.OK, MyMessageBoxImage.Logo));
            }

            App.Logger.Log(NLog.LogLevel.Trace, "Successfully paired with " + device.DeviceInformation.Name + "(" + currentUnitSerialNum + ")");

            // The pairing is already saved at this point. The method returns true whatever
            // IsFirmwareOk reports.
            res = await IsFirmwareOk(writeGattChar, connectedDevice.ReadBuffer);
            // Unlike the message box above, Invoke runs synchronously, so ShowUnitPairedOrSynced
            // completes on the UI thread before the method returns.
            BLEManager.parentWindow.Dispatcher.Invoke(() => ShowUnitPairedOrSynced());

            return true;
        }
    }
}
