using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BRADEVAN;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region HOLDING ZONE LOADING FUNCTIONS
        public async Task<bool> LoadSafeZones(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // Update the UI - Must be on main thread
            parentWindow.Dispatcher.Invoke(delegate
            {
                statusWindow.Status = "Downloading Holding Zones";
                statusWindow.Percent = 0.0;
            });

            // GET THE HOLDING ZONES
            List<Zone> zones = Repository.Instance.Zones.Where(z => !z.IsAirZone && z.SmallID != 0).ToList();
            UInt16 zonesCount = (UInt16)zones.Count;

            // Check if the number of zones exceeds the firmware limit
            if (zonesCount > 100)
            {
                errorDetail = $"The maximum number of temperature zones ({100}) has been exceeded.";
                return false;
            }

            // Send holding zone data to device
            UInt16 currentZone;
            Int16 storeStrLen, l0BelowMinOptLen, l0AboveMaxOptLen, l1BelowMinOptLen, l1AboveMaxOptLen, l2BelowMinOptLen, l2AboveMaxOptLen;
            UInt16 nameStrLenPos;
            byte[] writeBuffer = new byte[2];
            byte[] readBytes;

            // Tell the device we are going to send HoldingZone structures
            writeBuffer = new byte[] { EE_SAFE_ZONE_T };
            // The device expects this order: template type byte, a 2-byte count, then for each
            // record a size packet followed by the record packet and an ACK.
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending template type EE_SAFE_ZONE_T [" + errorDetail + "]";
                return false;
            }

            // Tell the device how many holding zones SmallID records we are going to send
            writeBuffer = BitConverter.GetBytes(zonesCount);
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending zone count. [" + errorDetail + "]";
                return false;
            }

            // Send the zones
            for (currentZone = 0; currentZone < zonesCount; currentZone++)
            {
                // Called once per record, before any of that record's packets are written.
                await KeepRadioAlive();

                // Create a variable to track the size of the string (in bytes) since it's variable
                storeStrLen = (Int16)EnsureValidLength(zones[currentZone].Name);

                // All the corrective options are the same size
                l0BelowMinOptLen = (short)(zones[currentZone].Level0BelowMinOptions == null ? 0 : zones[currentZone].Level0BelowMinOptions.Length);
                l0AboveMaxOptLen = (short)(zones[currentZone].Level0AboveMaxOptions == null ? 0 : zones[currentZone].Level0AboveMaxOptions.Length);
                l1BelowMinOptLen = (short)(zones[currentZone].Level1BelowMinOptions == null ? 0 : zones[currentZone].Level1BelowMinOptions.Length);
                l1AboveMaxOptLen = (short)(zones[currentZone].Level1AboveMaxOptions == null ? 0 : zones[currentZone].Level1AboveMaxOptions.Length);
                l2BelowMinOptLen = (short)(zones[currentZone].Level2BelowMinOptions == null ? 0 : zones[currentZone].Level2BelowMinOptions.Length);
                l2AboveMaxOptLen = (short)(zones[currentZone].Level2AboveMaxOptions == null ? 0 : zones[currentZone].Level2AboveMaxOptions.Length);

                // Check that number of corrective options does not exceed the firmware limit
                if (l0BelowMinOptLen > 10 || l0AboveMaxOptLen > 10 ||
                    l1BelowMinOptLen > 10 || l1AboveMaxOptLen > 10 ||
                    l2BelowMinOptLen > 10 || l2AboveMaxOptLen > 10)
                {
                    errorDetail = $"A holding zone ({zones[currentZone].Name}) was found to contain an excessive number of corrective options (max={10}).";
                    return false;
                }

                // Record size covers the size byte, 2-byte SmallID, FMD flag, name-length byte,
                // the name, and for each of three levels two 2-byte temps, two count bytes and 2
                // bytes per option, then the trailing size byte. For a 5-byte name and one option
                // in each of the six lists: 24 + 5 + 12 = 41.
                Int16 totalSize = (Int16)(EE_ZONE_T_BASE_SIZE + storeStrLen + 
                    l0BelowMinOptLen * 2 + l0AboveMaxOptLen * 2 +
                    l1BelowMinOptLen * 2 + l1AboveMaxOptLen * 2 +
                    l2BelowMinOptLen * 2 + l2AboveMaxOptLen * 2);

                // Tell the device how many bytes we are about to send.
                writeBuffer = new byte[] { (byte)totalSize };
                if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                {
                    errorDetail = "Error sending zone size. [" + errorDetail + "]";
                    return false;
                }

                // Now send the zone
                writeBuffer = new byte[totalSize - 1];   // Do not include the size byte.

                // Insert the SmallId of the HoldingZone into the buffer
                byte[] data = BitConverter.GetBytes(zones[currentZone].SmallID);
                writeBuffer[0] = data[0];
                writeBuffer[1] = data[1];

                // Add the FMD Enabled flag byte
                writeBuffer[2] = Convert.ToByte(zones[currentZone].FMDEnabled);

                // Insert a byte to record the length of the name string
                writeBuffer[3] = (byte)storeStrLen;
                nameStrLenPos = 3;

                // Insert the name string into the buffer
                if (storeStrLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(zones[currentZone].Name.Replace('°', '\u007f')), 0, writeBuffer, nameStrLenPos + 1, storeStrLen);

                // itr points at the last byte written, the final name byte or the length byte when
                // the name is empty. Every write below pre-increments it, so level 0 data starts
                // right after the name.
                UInt16 itr = Convert.ToUInt16(nameStrLenPos + storeStrLen);

                // ZONE LEVEL 0 DATA
                {
                    // Insert TempMin for level0
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level0TempMin));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert TempMax for level0
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level0TempMax));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert below min options count for level 0
                    writeBuffer[++itr] = (byte)l0BelowMinOptLen;
                    for (byte opt = 0; opt < l0BelowMinOptLen; opt++)
                    {
                        // Insert SmallId for below min level0 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level0BelowMinOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }

                    // Insert above max options count for level 0
                    writeBuffer[++itr] = (byte)l0AboveMaxOptLen;
                    for (byte opt = 0; opt < l0AboveMaxOptLen; opt++)
                    {
                        // Insert SmallId for above max level0 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level0AboveMaxOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }
                }

                // ZONE LEVEL 1 DATA
                {
                    // Insert TempMin for level 1
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level1TempMin));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert TempMax for level 1
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level1TempMax));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert below min options count for level 1
                    writeBuffer[++itr] = (byte)l1BelowMinOptLen;
                    for (byte opt = 0; opt < l1BelowMinOptLen; opt++)
                    {
                        // Insert SmallId for below min level1 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level1BelowMinOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }

                    // Insert above max options count for level 1
                    writeBuffer[++itr] = (byte)l1AboveMaxOptLen;
                    for (byte opt = 0; opt < l1AboveMaxOptLen; opt++)
                    {
                        // Insert SmallId for above max level1 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level1AboveMaxOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }

                    // ZONE LEVEL 2 DATA
                    // Insert TempMin for level 2
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level2TempMin));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert TempMax for level 2
                    data = BitConverter.GetBytes(CompressTemp(zones[currentZone].Level2TempMax));
                    writeBuffer[++itr] = data[0];
                    writeBuffer[++itr] = data[1];

                    // Insert below min options count for level 2
                    writeBuffer[++itr] = (byte)l2BelowMinOptLen;
                    for (byte opt = 0; opt < l2BelowMinOptLen; opt++)
                    {
                        // Insert SmallId for below min level2 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level2BelowMinOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }

                    // Insert above max options count for level 2
                    writeBuffer[++itr] = (byte)l2AboveMaxOptLen;
                    for (byte opt = 0; opt < l2AboveMaxOptLen; opt++)
                    {
                        // Insert SmallId for above max level2 option
                        data = BitConverter.GetBytes(translatedCorrOptIds[zones[currentZone].Level2AboveMaxOptions[opt]]);
                        writeBuffer[++itr] = data[0];
                        writeBuffer[++itr] = data[1];
                    }
                }

                // Insert the size one more time at the end ("wrapping")
                writeBuffer[++itr] = (byte)totalSize;

                if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                {
                    errorDetail = "Error sending zone packet. [" + errorDetail + "]";
                    return false;
                }

                // Update the UI - Must be on main thread
                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = (double)currentZone * 100 / (double)zonesCount);

                // Look for the ACK byte after sending the data
                if (ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) == false || readBytes[0] != ACK)
                {
                    errorDetail = "Problem loading zone '" + zones[currentZone].Name + "'.  ";
                    errorDetail += "No ACK: " + readBytes[0].ToString() + ". Counter: " + currentZone.ToString();
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);

            return true;
        }
        #endregion  // HOLDING ZONE LOADING FUNCTIONS

        #region TILT ZONE LOADING FUNCTIONS
        public async Task<bool> LoadTiltZones(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {

            // GET THE TILT ZONES
            List<TiltSet> tiltSets = LoadedTiltSets;
            UInt16 zonesCount = (UInt16)tiltSets.Count;

            // Send tilt zone data to device
            byte[] writeBuffer;
            byte[] readBytes;

            // Tell the device we are going to send tilt zone structures
            writeBuffer = new byte[] { EE_TILT_ZONE_T };
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending template type EE_TILT_ZONE_T [" + errorDetail + "]";
                return false;
            }

            // Tell the device how many tilt zone SmallID records we are going to send
            writeBuffer = BitConverter.GetBytes(zonesCount);
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending tilt zone count. [" + errorDetail + "]";
                return false;
            }

            // If there are no shipment safe stacks we're done!
            if (zonesCount == 0) return true;

            // Update the UI - Must be on main thread
            parentWindow.Dispatcher.Invoke(delegate
            {
                statusWindow.Status = "Downloading Safestacks";
                statusWindow.Percent = 0.0;
            });

            // Send the zones
            for (UInt16 currentZone = 0; currentZone < zonesCount; currentZone++)
            {
                await KeepRadioAlive();

                // Tilt records are a fixed 24 bytes using the holding zone layout. Only the
                // SmallID and the initial min and max temps carry data, and the other bytes are
                // zero.
                Int16 totalSize = 24;

                // Tell the device how many bytes we are about to send.
                writeBuffer = new byte[] { (byte)totalSize };
                if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                {
                    errorDetail = "Error sending tilt zone size. [" + errorDetail + "]";
                    return false;
                }

                // Now send the zone
                writeBuffer = new byte[totalSize - 1];   // Do not include the size byte.

                // Insert the SmallId of the tilt set into the buffer
                byte[] data = BitConverter.GetBytes(tiltSets[currentZone].SmallID);
                writeBuffer[0] = data[0];
                writeBuffer[1] = data[1];
                // Dummy bytes for templateId and Enabled
                writeBuffer[2] = (byte)0;
                writeBuffer[3] = (byte)0;


                // ZONE DATA
                {
                    data = BitConverter.GetBytes(CompressTemp(tiltSets[currentZone].MinInitialTemp));
                    writeBuffer[4] = data[0];
                    writeBuffer[5] = data[1];

                    // Insert TempMax
                    data = BitConverter.GetBytes(CompressTemp(tiltSets[currentZone].MaxInitialTemp));
                    writeBuffer[6] = data[0];
                    writeBuffer[7] = data[1];
                    // Dummy bytes
                    writeBuffer[8] = (byte)0;
                    writeBuffer[9] = (byte)0;
                    writeBuffer[10] = (byte)0;
                    writeBuffer[11] = (byte)0;
                    writeBuffer[12] = (byte)0;
                    writeBuffer[13] = (byte)0;
                    writeBuffer[14] = (byte)0;
                    writeBuffer[15] = (byte)0;
                    writeBuffer[16] = (byte)0;
                    writeBuffer[17] = (byte)0;
                    writeBuffer[18] = (byte)0;
                    writeBuffer[19] = (byte)0;
                    writeBuffer[20] = (byte)0;
                    writeBuffer[21] = (byte)0;

                    // Insert the size one more time at the end ("wrapping")
                    writeBuffer[22] = (byte)totalSize;
                }

                if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                {
                    errorDetail = "Error sending tilt zone packet. [" + errorDetail + "]";
                    return false;
                }

                // Update the UI - Must be on main thread
                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = (double)currentZone * 100 / (double)zonesCount);

                // Look for the ACK byte after sending the data

                if (ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) == false || readBytes[0] != ACK)
                {
                    errorDetail = "Problem loading internal TILT zone " + tiltSets[currentZone].SmallID + "'.  ";
                    errorDetail += "No ACK: " + readBytes[0].ToString() + ". Counter: " + currentZone.ToString();
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);

            return true;
        }
        #endregion  // TILT ZONE LOADING FUNCTIONS

        #region CHKLST LOADING FUNCTIONS
        public async Task<bool> LoadChklsts(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // GET THE CHKLSTS
            UInt16 programCount = (UInt16)LoadedPrograms.Count;
            // Unlike tilt zones, nothing at all is sent when there are no programs, not even the
            // template type.
            if (programCount <= 0) return true;

            // Update the UI - Must be on main thread
            parentWindow.Dispatcher.Invoke(delegate
            {
                statusWindow.Status = "Downloading Checklists";
                statusWindow.Percent = 0.0;
            });

            Int16 statusCounter = 0;

            List<ChecklistItem> chklstItems = LoadedQuestions;

            // The checklist item Ids which fall out of the database sequence are not a problem.
            // We don't have to respect the database numbering.  Therefore, when we need to record
            // a checklist item Id we can use the translatedIds to assign an arbitrary id.
            // The translatedQuestionIds dictionary uses the corresponding checklist item ids in the database
            // as keys and the >>sequentialized<< value as the value.
            translatedQuestionIds = new Dictionary<Int16, Int16>(chklstItems.Count + 1);
            Int16 counter = 0;
            for (int i = 0; i < chklstItems.Count; i++)
            {
                translatedQuestionIds[chklstItems[i].SmallID] = ++counter;
            }
            translatedQuestionIds[0] = 0;

            byte[] writeBuffer = new byte[0];

            byte[] readBytes = new byte[2];

            // Tell the device we are going to send Kiosk Checklist structures
            writeBuffer = new byte[] { EE_CHKLST_T };
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending template type EE_CHKLST_T [" + errorDetail + "]";
                return false;
            }

            // Tell the device how many checklist SmallID records we are going to send
            writeBuffer = BitConverter.GetBytes(chklstCount);
            if (await WritePacket(writeBuffer, writeCharacteristic) != true)
            {
                errorDetail = "Error sending checklist count. [" + errorDetail + "]";
                return false;
            }

            // If there are no checklists we're done!
            if (chklstCount == 0 || programChklstCounts == null) return true;

            UInt16 chklstCounter = 0;
            for (UInt16 currentProgram = 0; currentProgram < programCount; currentProgram++)
            {
                // Each program lists its checklist SmallIDs. A null entry means that program has
                // no checklists.
                Int16[] chklstIds = programChklstCounts[currentProgram];
                if (chklstIds != null)
                {
                    Byte checklistCnt = (Byte)chklstIds.Length;
                    for (Byte currentChklst = 0; currentChklst < checklistCnt; currentChklst++)
                    {
                        await KeepRadioAlive();

                        Checklist chklst = LoadedChecklists.Find(lst => lst.SmallID == chklstIds[currentChklst]);
                        if (chklst is null)
                        {
                            errorDetail = $"Unable to find id number {chklstIds[currentChklst]} in Checklists for Program '{LoadedPrograms[currentProgram].Name}'.";
                            return false;
                        }
                        Int16[] chklstItemIds = chklst.Items;

                        // Create a variable to track the size of the string (in bytes) since it's variable
                        Int16 nameStrLen = (Byte)EnsureValidLength(chklst.Name);
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                            nameStrLen++;

                        // Create a variable to track the sizes of the payloads
                        Int16 chklstItemsLen = (Int16)EnsureValidLength(chklstItemIds);

                        // Check that number of checklist items does not exceed the firmware limit
                        if (chklstItemsLen > 250)
                        {
                            errorDetail = $"A checklist ({chklst.Name}) was found to contain an excessive number of questions (max={250}).";
                            return false;
                        }

                        // Words always use 2 bytes.
                        Int16 size = (short)(2 /* size word */ + 2 /*CHK_CHKLST_T SMALL_ID*/ + 1 /* name length */ + nameStrLen +
                            1 /* item count */ + chklstItemsLen * 3 /* id + response */ + 2 /* trailing size word */);

                        // Tell the device how many bytes we are about to send.
                        writeBuffer = BitConverter.GetBytes(size);
                        if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                        {
                            errorDetail = "Error sending checklist size. [" + errorDetail + "]";
                            return false;
                        }

                        // Now send the Kiosk Checklist
                        writeBuffer = new byte[size - 2];   // Do not include the size word.

                        // Insert the SmallId of the Checklist into the buffer
                        byte[] data = BitConverter.GetBytes(++chklstCounter);
                        writeBuffer[0] = data[0];
                        writeBuffer[1] = data[1];

                        // Insert a byte to record the length of the name string
                        writeBuffer[2] = (byte)nameStrLen;
                        string checklistName = chklst.Name;
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                            checklistName = (char)ASCII_CODE_QUES + chklst.Name;

                        // Insert the name string into the buffer
                        if (nameStrLen > 0)
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(checklistName.Replace('°', '\u007f')), 0, writeBuffer, 3, nameStrLen);

                        // labelTextPos starts on the item-count byte. The writes below
                        // pre-increment it so the first item follows straight after.
                        int labelTextPos = 3 + nameStrLen;	    // One less than the first byte of the block
                        writeBuffer[labelTextPos] = (byte)chklstItemsLen;	// Length of first block

                        for (byte chklstItem = 0; chklstItem < chklstItemsLen; chklstItem++)
                        {
                            if (translatedQuestionIds.ContainsKey(chklstItemIds[chklstItem]))
                            {
                                // Insert SmallId for Checklist Item
                                data = BitConverter.GetBytes(translatedQuestionIds[chklstItemIds[chklstItem]]);

                                writeBuffer[++labelTextPos] = data[0];
                                writeBuffer[++labelTextPos] = data[1];
                                // Each item takes 3 bytes: the 2-byte translated id and one
                                // response byte that is sent as zero.
                                writeBuffer[++labelTextPos] = 0x0;            // Placeholder for response
                            }
                            else
                            {
                                ChecklistItem chklstItem_ = Repository.Instance.ChecklistItems.FirstOrDefault(itm => itm.SmallID == chklstItemIds[chklstItem]);
                                string chklstItemName = chklstItem_?.Name;
                                App.Logger.Log(NLog.LogLevel.Trace, $"{currentUnitSerialNum} – No key found in translatedQuestionIds for id {chklstItemIds[chklstItem]} ({chklstItemName}) of checklist/program '{chklst.Name}' (id={chklst.SmallID}).");
                                // An item that is not among LoadedQuestions ends the upload with
                                // an exception rather than false. Only the trace log names the
                                // item.
                                throw new KeyNotFoundException();
                            }
                        }

                        // Insert the size 'again' to mark the end of this question group.
                        data = BitConverter.GetBytes(size);
                        writeBuffer[++labelTextPos] = data[0];
                        writeBuffer[++labelTextPos] = data[1];

                        if (await WritePacket(writeBuffer, writeCharacteristic) != true)
                        {
                            errorDetail = "Error sending checklist packet " + chklst.Name + ". [" + errorDetail + "]";
                            return false;
                        }

                        // Update the UI - Must be on main thread
                        parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = (++statusCounter) * 100 / chklstCount);

                        // Look for the ACK byte after sending the data

                        if (ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) == false || readBytes[0] != ACK)
                        {
                            errorDetail = "Problem loading checklist for '" + LoadedPrograms[currentProgram].Name + "'.  ";
                            errorDetail += "No ACK: " + readBytes[0].ToString() + ". ProgCounter: " + currentProgram.ToString() + ". ChklstCounter: " + currentChklst.ToString();
                            return false;
                        }
                    }
                }
            }
            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);

            return true;
        }
        #endregion // LOAD CHECKLST FUNCTIONS
    }
}
