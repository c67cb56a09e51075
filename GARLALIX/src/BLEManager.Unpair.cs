/*
 * Unpairs a Bluetooth LE unit in two stages. When the unit has a live connection, the code syncs
 * the link, sends the unpair command and waits for a one-byte ACK; then it removes the Windows
 * pairing, depending on the encryption settings. The outcome on the unit's end is kept in
 * packetAck, which only chooses the wording of the final message. Unless Windows reports a status
 * other than Unpaired, the unit record is marked unpaired and saved, the connection is removed and
 * disposed, and the display entry is dropped on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using BRADEVAN;
using BRADEVAN.BluetoothLE;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Returns false when no DeviceInformation is found or Windows reports a status other than
        /// Unpaired, and true otherwise, including when the Windows unpair is skipped. Either
        /// argument may be null, and currentDevice's information wins over device's.
        /// </summary>
        public async Task<bool> Unpair(BleDeviceInfoDisplay device, BLEConnectedDevice currentDevice, bool inFactCalMode, bool encryptionModeChanged) 
        {
            DeviceUnpairingResult unpairingResult = null;
            // Both shared fields are reset so that errorDetail holds only text from this call,
            // which later goes into the log and message strings.
            devNeedingDL = 0;
            errorDetail = "";
            DeviceInformation devInfo = currentDevice?.Device.DeviceInformation ?? device?.DeviceInformation;
            // In factory calibration mode, the caller's display object is replaced by the
            // repository entry with the same Id, so later lookups and the final list removal use
            // the repository's own entry.
            if (inFactCalMode && devInfo != null)
                device = BRADEVAN.Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == devInfo.Id);

            // Starts true, so a call with no display device, logged below as device-initiated,
            // reports the unit as unpaired on both ends.
            bool packetAck = true;
            if (device != null)
            {
                currentConnectedDevice = MainWindow.ConnectedDevices.FirstOrDefault(d => d.Device.BluetoothDeviceId.Id == device.Id);

                if (currentConnectedDevice != null)
                {
                    var syncStopwatch = Stopwatch.StartNew();
                    // Polls IsCommSynced in 200 ms attempts until one succeeds or COMM_MS_TIMEOUT
                    // has elapsed.
                    do
                    {
                        packetAck = await IsCommSynced(200, null, null);
                    }
                    while (!packetAck && (syncStopwatch.ElapsedMilliseconds < COMM_MS_TIMEOUT));
                    syncStopwatch.Stop();

                    if (packetAck)
                    {
                        if (!await WritePacket(new byte[] { CMD_UNPAIR_DEVICE }, null))
                            App.Logger.Log(LogLevel.Trace, $"Error sending CMD_UNPAIR_DEVICE to device {currentConnectedDevice.TTSerialNum}. [{errorDetail}]");

                        // A send failure is only logged; the reply byte decides whether the unit
                        // acknowledged, and anything but ACK counts as not unpaired on the unit's
                        // end.
                        if (!ReceiveBytes(1, out var bytes, currentConnectedDevice.ReadBuffer, READ_TIMEOUT_LONG) || bytes[0] != ACK)
                        {
                            errorDetail = $"Did not receive ACK after CMD_UNPAIR_DEVICE  from {currentConnectedDevice.TTSerialNum}. [{errorDetail}] ";
                            App.Logger.Log(LogLevel.Trace, errorDetail);
                            packetAck = false;
                        }
                    }
                    else
                        App.Logger.Log(LogLevel.Trace, $"Unable to sync with device {currentConnectedDevice.TTSerialNum} in order to unpair. [{errorDetail}]");
                }
                else
                    packetAck = false;
            }
            if (devInfo == null)
            {
                errorDetail = $"Unable to un-pair: Device not found.";
                return false;
            }
            else
            {
                try
                {
                    // True exactly when HighEncryption and encryptionModeChanged differ:
                    // HighEncryption on with no change, or off with a change, removes the Windows
                    // pairing. In any other case unpairingResult stays null, and the call counts
                    // as success.
                    if (encryptionModeChanged ? !BRADEVAN.Repository.Instance.GlobalSettings.HighEncryption : BRADEVAN.Repository.Instance.GlobalSettings.HighEncryption)
                    {
                        unpairingResult = await devInfo.Pairing.UnpairAsync();
                    }
                            
                }
                catch (Exception ex)
                {
                    App.Logger.Log(LogLevel.Trace, $"Exception occurred attempting to unpair bluetooth device {device?.Name ?? $"TT{currentDevice.TTSerialNum}"}. {ex.ToString()}");
                    // An exception leaves unpairingResult null, so the finally block takes the
                    // success path and the method returns true.
                    errorDetail = "See error log for details.";
                }
                finally
                {
                    // Only an explicit status other than Unpaired counts as failure; the error box
                    // is queued on the UI thread and not awaited.
                    if ((unpairingResult != null) && (unpairingResult.Status != DeviceUnpairingResultStatus.Unpaired))
                    {
                        var msg = $"Unable to un-pair device. {unpairingResult.Status.ToString()}. {errorDetail}";
                        parentWindow.Dispatcher.InvokeAsync(
                            () => { return MyMessageBox.Show(msg, "Bluetooth Unpair Failure", MessageBoxButton.OK, MessageBoxImage.Error); }
                        );
                    }
                    else
                    {
                        var unit = BRADEVAN.Repository.Instance.PairedUnits.Where(u => u.BluetoothId == devInfo.Id).FirstOrDefault();
                        if (unit != null)
                        {
                            unit.IsPaired = false;
                            BRADEVAN.Repository.Instance.TTDatabase.SaveUnit(unit);
                            BRADEVAN.Repository.Instance.HandheldUnits = null;
                        }
                        // Prefers the caller's connection and falls back to the one found by Id;
                        // after removal and disposal, the shared currentConnectedDevice is
                        // cleared.
                        var bleConnection = currentDevice ?? currentConnectedDevice;
                        if (bleConnection != null)
                        {
                            MainWindow.ConnectedDevices.Remove(bleConnection);
                            bleConnection.Dispose();
                            currentConnectedDevice = null;
                        }
                        var title = "Temp-Taker® – Bluetooth Unpair";
                        var msg = packetAck ? $"Unit TT{unit?.SerialNum.ToString() ?? devInfo.Name} has been successfully un-paired on both ends. "
                                       : $"Unit TT{unit?.SerialNum.ToString() ?? devInfo.Name} has been un-paired from this Temp-Taker App.";

                        if (device == null)
                            App.Logger.Log(LogLevel.Trace, $"{msg} (device-initiated)");

                        // Remove from device list
                        BleDeviceInfoDisplay bleDeviceDisplay = device ?? BRADEVAN.Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.DeviceInformation.Id == devInfo.Id);
                        // The list removal and message run on the UI dispatcher. The box is
                        // skipped when factory calibration mode is set at that moment, a check
                        // that reads the global setting rather than inFactCalMode.
                        parentWindow.Dispatcher.InvokeAsync(() =>
                        {
                            if (!BRADEVAN.Repository.Instance.GlobalSettings.IsFactCalMode)
                                MyMessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);

                            BRADEVAN.Repository.Instance.BluetoothLEDevices.Remove(bleDeviceDisplay);
                        });
                    }
                }
                return unpairingResult == null || (unpairingResult.Status == DeviceUnpairingResultStatus.Unpaired);
            }
        }
    }
}
