/*
 * Registers stored units as Bluetooth LE devices and streams the food item list to a connected
 * device over a GATT write characteristic. CheckPairingStatus looks up each paired unit by its
 * stored device ID, adds the usable ones to the shared device list on the window's dispatcher, and
 * then starts the keep-alive stopwatch. WriteFoodItemsToDevice sends a template type and an item
 * count, then one size byte and one framed body per item, and waits for a one-byte ACK before
 * moving to the next item. Failures return false and leave a message in errorDetail. SendBareBytes
 * and SendSubPacket write a raw byte array to a given characteristic, or to the connected device's
 * own characteristic when none is given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Buffer = System.Buffer;
using BRADEVAN;
using BRADEVAN.BluetoothLE;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region V7Code
        /// <summary>
        /// Returns true whenever the loop completes, so callers cannot tell from the result how
        /// many units were added.
        /// </summary>
        public async Task<bool> CheckPairingStatus()
        {
            foreach (var unit in Repository.Instance.PairedUnits)
            {

                string[] requestedProperties =
                    {
                        "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected",
                        "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.IsPresent",
                        "System.Devices.Aep.SignalStrength", "System.Devices.Aep.Bluetooth.IssueInquiry"
                    };
                var device = await DeviceInformation.CreateFromIdAsync(unit.BluetoothDeviceId, requestedProperties);
                // A unit is listed if Windows reports it as paired or, when the LowEncryption
                // setting is on, regardless of its pairing state.
                if (device.Pairing.IsPaired || Repository.Instance.GlobalSettings.LowEncryption)
                {
                    var dev = new BleDeviceInfoDisplay(device, "TT" + unit.SerialNum, unit.BluetoothName, true);
                    // The add is posted to the window's dispatcher and not awaited, so entries may
                    // appear after this method has returned.
                    parentWindow.Dispatcher.InvokeAsync(() => Repository.Instance.BluetoothLEDevices.Add(dev));
                }
            }
            keepAliveStopwatch.Start();
            return true;
        }
        #endregion V7Code

        #region V7WriteFoodPacket
        /// <summary>
        /// Any failure returns false with errorDetail set. translatedItemIds is rebuilt on each
        /// call, so after a failure it holds only the items already sent.
        /// </summary>
        public async Task<bool> WriteFoodItemsToDevice(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            parentWindow.Dispatcher.Invoke(()=> {mainPage.LoggerProgress.ProgressString = ("Setting up read buffer..."); mainPage.LoggerProgress.ProgressPercent = 0;});
            

            short[] globalZoneSmallIDs = null;
            byte numGlobalZones = 0;
            List<FoodItem> items;
            // The all-items program sends every item. Otherwise only items whose type for the
            // current DeviceFormat passes the license check are sent.
            if (Repository.Instance.GlobalSettings.LoadAllItemsProgram)
            {
                items = Repository.Instance.Items.ToList();
                if (!Repository.Instance.GlobalSettings.AllItemsAssignedZonesOnly)
                {
               
                    // One shared zone list is built here and attached to every item, unless items
                    // are limited to their own assigned zones.
                    globalZoneSmallIDs = Repository.Instance.Zones.Select(zn => zn.SmallID).ToArray();
                    numGlobalZones = (byte)globalZoneSmallIDs.Length;
                }
            }
            else
            {
                items = Repository.Instance.Items.Where(i => i.ItemTypeMap[Repository.Instance.GlobalSettings.DeviceFormat].LicenseCheck(Repository.Instance.Licenses)).ToList();
            }
            translatedItemIds = new Dictionary<short, short>( items.Count );
            var itemsCount = (ushort)items.Count;
            // The count is checked before anything is written, so an oversized list never reaches
            // the device.
            if(itemsCount > 2000)
            {
                errorDetail = "The maximum number of items (2000) has been exceeded.";
                return false;
            }

            // The same one-byte array is reused later to carry each item's size byte.
            byte[] command = {EE_ITEM_T};
            byte[] data = new byte[2];
            int totalSizeUsed = 0;

            //Send template type
            if (!await WritePacket(command, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_ITEM_T [" + errorDetail + "]";
                return false;
            }
            //Send item Count
            data = BitConverter.GetBytes(itemsCount);
            if (!await WritePacket(data, writeCharacteristic))
            {
                errorDetail = "Error sending ItemCnt [" + errorDetail + "]";
                return false;
            }
            // Each item follows the same order: keep the radio alive, send the size byte, send the
            // body, update progress, then wait for an ACK.
            for (ushort i = 0; i < itemsCount; i++)
            {
                await KeepRadioAlive();
                //packet order: PacketLength, SmallID, Type, Name length, Name, Num of Zones, Zone list, Packet Length

                byte itemNameLen = (byte)EnsureValidLength(items[i].Name);
                byte globalZoneCount;
                short[] globalZoneIds;
                if (Repository.Instance.GlobalSettings.LoadAllItemsProgram && !Repository.Instance.GlobalSettings.AllItemsAssignedZonesOnly)
                {
                    globalZoneCount = numGlobalZones;
                    globalZoneIds = globalZoneSmallIDs;
                }
                else
                {
                    globalZoneCount = (byte)EnsureValidLength(items[i].AssignedZones);
                    globalZoneIds = items[i].AssignedZones;
                }

                // Packet size counts the framing bytes plus the name and two bytes per zone. For
                // example, a 10-character name with 3 zones gives 8 + 10 + 6 = 24. A sum above
                // 255 cannot fit in the size byte, so such an item stops the load.
                int fullPacketSize = 8 + itemNameLen + globalZoneCount * 2;
                if (fullPacketSize > byte.MaxValue)
                {
                    errorDetail = "Item '" + items[i].Name + "' is too large to load. Reduce the length of its name or the number of Zones assigned to it.";
                    return false;
                }
                // The check above guarantees that this cast does not truncate.
                byte packetSize = (byte)fullPacketSize;
                totalSizeUsed += packetSize;

                // The running total is compared with the device's item storage. For example, with
                // 100 items and overflow at i = 40, i becomes 39 and 61.0 is reported.
                if (totalSizeUsed > EE_ITEM_T_TOTAL_SIZE)
                {
                    var percentWritten = (double) ( itemsCount - --i ) / itemsCount * 100;
                    errorDetail = percentWritten.ToString("F1") + "% of items could not be loaded because the space occupied by Items exceeds the storage capacity of the device. Reduce the total size by any of the following methods: 1) Deleting some items  2) Shortening some item names  3) Reducing the number of Zones assigned to each item.";
                    return false;
                }

                // The size byte is sent by itself before the body.
                command[0] = packetSize;

                if (!await WritePacket(command, writeCharacteristic))
                {
                    errorDetail = "Error sending ItemSize [" + errorDetail + "]";
                    return false;
                }
                // The body is one byte shorter than packetSize because the size byte was already
                // sent. For the 24-byte example it is 23 bytes: ID 2, type 2, name length 1, name
                // 10, zone count 1, zones 6, trailing size 1.
                data = new byte[packetSize - 1];
                // The device receives the item's 1-based position rather than its SmallID. The
                // mapping from SmallID to position is recorded so later steps can translate IDs.
                var itemID = BitConverter.GetBytes( (short) (i + 1) );
                translatedItemIds[items[i].SmallID] = (short) (i + 1);
                data[0] = itemID[0];
                data[1] = itemID[1];

                // BitConverter writes values in the machine's byte order, and the zone IDs below
                // are copied the same way.
                itemID = BitConverter.GetBytes((short)items[i].InputType);
                data[2] = itemID[0];
                data[3] = itemID[1];

                data[4] = itemNameLen;
                if (itemNameLen > 0)
                {
                    // Replacing the degree sign with character 127 keeps it to one ASCII byte, so
                    // the encoded name stays within itemNameLen.
                    Buffer.BlockCopy( Encoding.ASCII.GetBytes( items[ i ].Name.Replace( '°', (char) 127 ) ), 0, data, 5, itemNameLen ); //Convert degree sign to single len character
                }

                var packetCounter = 5 + itemNameLen;
                data[packetCounter] = globalZoneCount;
                packetCounter++;
                if (globalZoneCount > 0)
                {
                    // BlockCopy counts in bytes, so each short zone ID takes two bytes.
                    Buffer.BlockCopy( globalZoneIds, 0, data, packetCounter, globalZoneCount * 2 );
                }

                packetCounter += globalZoneCount * 2;

                // The last byte repeats the packet size, matching the packet order listed above.
                data[packetCounter] = packetSize;

                if (!await WritePacket(data, writeCharacteristic))
                {
                    errorDetail = "Error sending item packet " + items[i].Name + ". [" + errorDetail + "]";

                    return false;
                }
                // Progress is based on items sent. For example, after item index 4 of 10 it shows
                // 50%.
                parentWindow.Dispatcher.Invoke(() => mainPage.LoggerProgress.ProgressPercent = ((double)(i+1)/(double)itemsCount * 100.0));

                //Block until a read occurs to sync writing.
                if (!ReceiveBytes(1, out var received, readBuffer, READ_TIMEOUT_LONG) ||
                    received[0] != ACK)
                {
                    // Reached on a timeout or on any reply byte other than ACK. The message
                    // includes the byte received and the zero-based item index.
                    errorDetail = "Problem loading item '" + items[i].Name + "'.  ";
                    errorDetail += "No ACK: " + received[0] + ". Counter: " + i;
                    return false;
                }
            }
            parentWindow.Dispatcher.Invoke(()=> {mainPage.LoggerProgress.ProgressString = "Done!";});

            return true;
        }
        #endregion V7WriteFoodPacket

        #region UtilityAndMisc
        /// <summary>
        /// A null characteristic falls back to currentConnectedDevice.WriteCharacteristic. A
        /// non-success status and any exception both become false, with errorDetail describing the
        /// cause.
        /// </summary>
        private async Task<bool> SendBareBytes(byte[] data, GattCharacteristic writeCharacteristic = null)
        {
            IBuffer buffer = CryptographicBuffer.CreateFromByteArray(data);
            try
            {
                GattCommunicationStatus status;
                if (writeCharacteristic != null)
                {
                    status = await writeCharacteristic.WriteValueAsync(buffer);
                }
                else
                {
                    status = await currentConnectedDevice.WriteCharacteristic.WriteValueAsync(buffer);
                }
                // A status other than Success is reported in errorDetail so the caller can include
                // it in its own message.
                if (status != GattCommunicationStatus.Success)
                {
                    errorDetail = "SendBareBytes result: " + status + ". ";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorDetail = "SendBareBytes " + ex.GetType() + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uses the same write and error handling as SendBareBytes. Only the prefix placed in
        /// errorDetail differs.
        /// </summary>
        private async Task<bool> SendSubPacket(byte[] subPacket, GattCharacteristic writeCharacteristic)
        {
            IBuffer buffer = CryptographicBuffer.CreateFromByteArray(subPacket);
            try
            {
                GattCommunicationStatus status;
                if (writeCharacteristic != null)
                {
                    status = await writeCharacteristic.WriteValueAsync(buffer);
                }
                else
                {
                    status = await currentConnectedDevice.WriteCharacteristic.WriteValueAsync(buffer);
                }
                if (status != GattCommunicationStatus.Success)
                {
                    errorDetail = "SendSubPacket result: " + status + ". ";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorDetail = "SendSubPacket " + ex.GetType() + ": " + ex.Message;
                return false;
            }
        }
        #endregion
    }
}
