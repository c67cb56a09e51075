/*
 * Sends loaded programs, then the holding groups and TILT groups they reference, to a Bluetooth LE
 * device as length-prefixed binary records written to a GATT characteristic. After each record the
 * code waits for a single ACK byte from the shared receive queue. LoadProgs must run first: it
 * opens the progress window, sends one record per program plus an optional all-items program, and
 * fills the per-type counters and per-program ID arrays. LoadEquips and LoadTilts replay those
 * arrays in the same program and element order, so the running IDs they assign match the element
 * IDs already written into the program records. Each method stops at its first error, sets
 * errorDetail and returns false; BitConverter writes multi-byte values in the host's byte order.
 */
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
        /// <summary>
        /// Protocol: the EE_PROG_T type byte, a 2-byte record count, then for every record a
        /// one-byte size, the body, and a wait for ACK before the next record is sent. Returns true
        /// only if every record, including the special one, is acknowledged.
        /// </summary>
        public async Task<bool> LoadProgs(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // Dispatcher.Invoke blocks until the UI thread has built the window; LoadEquips and
            // LoadTilts write to this same statusWindow, so they depend on this call having run.
            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow = new DownloadProgressWnd();
                statusWindow.Owner = parentWindow;
                statusWindow.Status = "Reading *.pro file...";
                statusWindow.Percent = 0;
                statusWindow.Show();
            });
            byte[] size1Buf = null, dataBuf = null;
            byte[] intBuf = new byte[2];

            // These counters number elements across all programs of the download, not per program;
            // LoadEquips and LoadTilts later send equipmentCount and tiltCount as their record
            // counts.
            equipmentCount = tiltCount = chklstCount = cookCount = coolCount = 0;
            ushort ProgramCount = (ushort)LoadedPrograms.Count;
            ushort ProgSpecialCnt = 0;

            // The all-items program is the only special program, so ProgSpecialCnt is 0 or 1.
            if (Repository.Instance.GlobalSettings.LoadAllItemsProgram)
                ProgSpecialCnt++;

            if ((ProgSpecialCnt + ProgramCount) > 0)
                loadingPrograms = true;

            // Start Download of programs
            size1Buf = new byte[] { EE_PROG_T };
            if (!await WritePacket(size1Buf, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_PROG_T [" + errorDetail + "]";
                return false;
            }

            // The count covers normal and special programs, e.g. 5 programs plus the all-items
            // program sends 6; Convert.ToInt16 throws OverflowException above 32767.
            intBuf = BitConverter.GetBytes(Convert.ToInt16(ProgSpecialCnt + ProgramCount));
            if (!await WritePacket(intBuf, writeCharacteristic))
            {
                errorDetail = "Error sending programs count. [" + errorDetail + "]";
                return false;
            }

            // Source IDs recorded for Holding and single-member programs start here. LoadEquips
            // and LoadTilts look them up as SmallID in LoadedEquipment and LoadedTiltSets, so
            // matching entries must exist there. The counters are local, so numbering restarts at
            // these values on every call.
            Int16 oneItemGroupIdCounter = 10000;
            Int16 dynamicTiltIdCounter = 9000;
            Int16 dynamicCklstIdCounter = 8000;
            Int16 dynamicCookingIdCounter = 7000;
            Int16 dynamicCoolingIdCounter = 6000;

            // One row per program, filled inside the loop; a row stays null if the loop returns
            // before reaching that program.
            programEquipCounts = new Int16[ProgramCount][];
            programTiltCounts = new Int16[ProgramCount][];
            programChklstCounts = new Int16[ProgramCount][];
            programCookCounts = new Int16[ProgramCount][];
            programCoolCounts = new Int16[ProgramCount][];

            for (Int16 i = 0; i < ProgramCount; i++)
            {
                await KeepRadioAlive();

                // nameStrLen is both the length byte at offset 7 and the number of name bytes
                // copied, so it has to include the symbol character that the DownloadProcSymbols
                // branch adds to the name below.
                byte nameStrLen = (byte)EnsureValidLength(LoadedPrograms[i].Name);
                if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                    nameStrLen++; // for the 'SmallID-less procedure symbol

                // Single-member program types always carry exactly one element. Only Multi and
                // Holding programs send their full element list.
                byte programElementsLen = 1;
                if (LoadedPrograms[i].ProgramMemberType == MemberType.Multi || LoadedPrograms[i].ProgramMemberType == MemberType.Holding)
                    programElementsLen = (byte)EnsureValidLength(LoadedPrograms[i].ProgramElements);

                if (programElementsLen > 40)
                {
                    errorDetail = "A program (" + LoadedPrograms[i].Name + ") was found to contain an excessive number of elements (max=" + (40).ToString() + ").";
                    return false;
                }

                // Unlike the element limit above, which aborts the download, a reminder list
                // longer than 40 is cut to its first 40 entries.
                short remindersLen = (short)EnsureValidLength(LoadedPrograms[i].ReminderAlarms);
                if (remindersLen > 40)
                    remindersLen = 40;

                // The size counts the one-byte size prefix as well, so the body buffer is size - 1
                // bytes. For example, a Multi program with a 10-character name, 3 elements and 2
                // reminders gives EE_PROG_T_BASE_SIZE + 10 + 3 * EE_PROG_T_ELEM_SET_SIZE + 4.
                int expectedRecordSize = EE_PROG_T_BASE_SIZE // all data fields
                    + nameStrLen
                    + (programElementsLen * EE_PROG_T_ELEM_SET_SIZE)
                    + (2 * remindersLen);

                var size = (byte)expectedRecordSize;
                size1Buf = new byte[] { size };
                if (!await WritePacket(size1Buf, writeCharacteristic))
                {
                    errorDetail = "Error sending ProgSize [" + errorDetail + "]";
                    return false;
                }

                // Body layout: 0–1 SmallID, 2 check-off flag, 3 auto-reset, 4–6 date, 7 name
                // length, then the name, the element count, 3 bytes per element (type plus 2-byte
                // ID), the reminder count, 2 bytes per reminder, and a final copy of size.
                dataBuf = new byte[size - 1];

                // Only the first two bytes of SmallID are placed in the record.
                intBuf = BitConverter.GetBytes(LoadedPrograms[i].SmallID);
                dataBuf[0] = intBuf[0];
                dataBuf[1] = intBuf[1];

                // For Holding programs, 2 is added to the CheckOffItems byte, which is how the
                // device tells them apart from plain item lists.
                dataBuf[2] = (LoadedPrograms[i].ProgramMemberType == MemberType.Holding) ? Convert.ToByte(Convert.ToByte(LoadedPrograms[i].CheckOffItems) + 2) : Convert.ToByte(LoadedPrograms[i].CheckOffItems);
                dataBuf[3] = Convert.ToByte(LoadedPrograms[i].AutoReset);

                // The year is stored as an offset from 2000, e.g. 15 March 2024 becomes 24, 3, 15;
                // Convert.ToByte throws OverflowException for years before 2000 or after 2255.
                if (LoadedPrograms[i] is CalendarProgram x)
                {
                    dataBuf[4] = Convert.ToByte(x.Date.Year - 2000);
                    dataBuf[5] = Convert.ToByte(x.Date.Month);
                    dataBuf[6] = Convert.ToByte(x.Date.Day);
                }
                else
                {
                    dataBuf[4] = 100;   // Calendar Year Offset from 2000 (not a calendar day)
                    dataBuf[5] = 0x00;  // Calendar Month
                    dataBuf[6] = 0x00;  // Calendar Day
                }

                dataBuf[7] = nameStrLen;

                // Encoding.ASCII turns every non-ASCII character into '?', so '°' is first
                // replaced with character 127 to keep it distinct; each remaining character
                // encodes to one byte, which matches nameStrLen.
                string progName;
                if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                    progName = GetProgNameWithProcSym(LoadedPrograms[i]);
                else
                    progName = LoadedPrograms[i].Name;

                // The name string data
                if (nameStrLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(progName.Replace('°', (char)(byte)127)), 0, dataBuf, 8, (int)nameStrLen);

                // stepper now indexes the element-count byte; every later write pre-increments it,
                // so it always points at the last byte written.
                int stepper = 8 + (int)nameStrLen;

                // Program Elements
                dataBuf[stepper] = programElementsLen;

                // These lists hold the source IDs per type for this program. Their order matches
                // the running IDs written into the record, and that is what lets LoadEquips and
                // LoadTilts rebuild the same numbering.
                List<Int16> equipCounts = new List<Int16>(40);
                List<Int16> tiltCounts = new List<Int16>(40);
                List<Int16> chklstCounts = new List<Int16>(40);
                List<Int16> cookCounts = new List<Int16>(40);
                List<Int16> coolCounts = new List<Int16>(40);

                switch (LoadedPrograms[i].ProgramMemberType)
                {
                    // The element ID's range picks the type: above 4000 cooling, 3001–4000
                    // cooking, 2001–3000 checklist, 1001–2000 TILT, 1000 or below equipment. For
                    // example, 2500 is written as EE_CHKLST_T with the next checklist counter
                    // value, and 2500 itself goes into chklstCounts.
                    case MemberType.Multi:
                        // Each Item's assigned Type.
                        for (byte j = 0; j < programElementsLen; j++)
                        {
                            if (LoadedPrograms[i].ProgramElements[j] > 4000)
                            {
                                // Cooling
                                // Type.
                                dataBuf[++stepper] = EE_COOL_T;
                                // ProgramElementID
                                coolCount++;
                                // The counter is incremented before it is written, so IDs start at
                                // 1 and continue across programs: if program A holds two cooling
                                // elements (1, 2), the next cooling element in program B gets 3.
                                intBuf = BitConverter.GetBytes(coolCount);
                                dataBuf[++stepper] = intBuf[0];
                                dataBuf[++stepper] = intBuf[1];
                                coolCounts.Add(LoadedPrograms[i].ProgramElements[j]);
                            }
                            else if (LoadedPrograms[i].ProgramElements[j] > 3000)
                            {
                                // Cooking
                                // Type.
                                dataBuf[++stepper] = EE_COOK_T;
                                // ProgramElementID
                                cookCount++;
                                intBuf = BitConverter.GetBytes(cookCount);
                                dataBuf[++stepper] = intBuf[0];
                                dataBuf[++stepper] = intBuf[1];
                                cookCounts.Add(LoadedPrograms[i].ProgramElements[j]);
                            }
                            else if (LoadedPrograms[i].ProgramElements[j] > 2000)
                            {
                                // CheckList
                                // Type.
                                dataBuf[++stepper] = EE_CHKLST_T;
                                // ProgramElementID
                                chklstCount++;
                                intBuf = BitConverter.GetBytes(chklstCount);
                                dataBuf[++stepper] = intBuf[0];
                                dataBuf[++stepper] = intBuf[1];
                                chklstCounts.Add(LoadedPrograms[i].ProgramElements[j]);
                            }
                            else if (LoadedPrograms[i].ProgramElements[j] > 1000)
                            {
                                // Tilt
                                // Type.
                                dataBuf[++stepper] = EE_TILT_T;
                                // ProgramElementID
                                tiltCount++;
                                intBuf = BitConverter.GetBytes(tiltCount);
                                dataBuf[++stepper] = intBuf[0];
                                dataBuf[++stepper] = intBuf[1];
                                tiltCounts.Add(LoadedPrograms[i].ProgramElements[j]);
                            }
                            else
                            {
                                // Equip
                                // Type.
                                dataBuf[++stepper] = EE_EQUIP_T;
                                // ProgramElementID
                                equipmentCount++;
                                intBuf = BitConverter.GetBytes(equipmentCount);
                                dataBuf[++stepper] = intBuf[0];
                                dataBuf[++stepper] = intBuf[1];
                                equipCounts.Add(LoadedPrograms[i].ProgramElements[j]);
                            }
                        }
                        break;

                    case MemberType.Holding:
                        // Each programElement relates to a one-item group
                        // stored under a dynamically generated ID.

                        for (byte j = 0; j < programElementsLen; j++)
                        {
                            // Equip
                            // Type.
                            dataBuf[++stepper] = EE_EQUIP_T;
                            // ProgramElementID
                            equipmentCount++;
                            intBuf = BitConverter.GetBytes(equipmentCount);
                            dataBuf[++stepper] = intBuf[0];
                            dataBuf[++stepper] = intBuf[1];
                            // Only the number of ProgramElements matters here. Each slot records
                            // the next ID from 10000 upward; for example, Holding programs with 2
                            // and then 3 elements record 10000–10001 and 10002–10004.
                            equipCounts.Add(oneItemGroupIdCounter++);
                        }
                        break;

                    // Single-member types write exactly one element, matching the
                    // programElementsLen of 1 set earlier, and record an ID from their own
                    // counter, e.g. the first TILT program records 9000 and the second 9001.
                    case MemberType.TILT:
                        dataBuf[++stepper] = EE_TILT_T;
                        // ProgramElementID
                        tiltCount++;
                        intBuf = BitConverter.GetBytes(tiltCount);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];
                        tiltCounts.Add(dynamicTiltIdCounter++);
                        break;

                    case MemberType.Question:
                        dataBuf[++stepper] = EE_CHKLST_T;
                        // ProgramElementID
                        chklstCount++;
                        intBuf = BitConverter.GetBytes(chklstCount);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];
                        chklstCounts.Add(dynamicCklstIdCounter++);
                        break;

                    case MemberType.Cooking:
                        dataBuf[++stepper] = EE_COOK_T;
                        // ProgramElementID
                        cookCount++;
                        intBuf = BitConverter.GetBytes(cookCount);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];
                        cookCounts.Add(dynamicCookingIdCounter++);
                        break;

                    case MemberType.Cooling:
                        dataBuf[++stepper] = EE_COOL_T;
                        // ProgramElementID
                        coolCount++;
                        intBuf = BitConverter.GetBytes(coolCount);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];
                        coolCounts.Add(dynamicCoolingIdCounter++);
                        break;
                }

                // Rows are indexed by program position; LoadEquips and LoadTilts walk the same
                // indexes in the same order.
                programEquipCounts[i] = equipCounts.ToArray();
                programTiltCounts[i] = tiltCounts.ToArray();
                programChklstCounts[i] = chklstCounts.ToArray();
                programCookCounts[i] = cookCounts.ToArray();
                programCoolCounts[i] = coolCounts.ToArray();


                // Reminders
                dataBuf[++stepper] = (byte)remindersLen;
                // Each reminder value is split into value / 10 and (value % 10) * 15, e.g. 23
                // becomes 2 and 45, and 40 becomes 4 and 0. Convert.ToByte throws
                // OverflowException for a negative value or a quotient above 255.
                for (byte j = 0; j < remindersLen; j++)
                {
                    dataBuf[++stepper] = Convert.ToByte(LoadedPrograms[i].ReminderAlarms[j] / 10);
                    dataBuf[++stepper] = Convert.ToByte((LoadedPrograms[i].ReminderAlarms[j] % 10) * 15);
                }

                // The repeated size lands on the last index (size - 2) only when the bytes written
                // agree with expectedRecordSize.
                dataBuf[++stepper] = size;

                if (!await WritePacket(dataBuf, writeCharacteristic))
                {
                    errorDetail = "Error sending program " + progName + ". [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() =>
                {
                    // Integer percentage, e.g. with 3 programs it shows 33, 66 and then 100; it is
                    // updated before the ACK arrives.
                    this.statusWindow.Percent = (((ushort)i + 1) * 100) / ProgramCount;
                });

                // Reads one byte within READ_TIMEOUT_LONG. A timeout or any byte other than ACK
                // aborts the download, and no further record is sent until the ACK comes.
                if (!ReceiveBytes(1, out size1Buf, readBuffer, READ_TIMEOUT_LONG) || size1Buf[0] != ACK)
                {
                    errorDetail = "Problem loading program '" + LoadedPrograms[i].Name + "'.  ";
                    errorDetail += "No ACK: " + size1Buf[0].ToString() + ". Counter: " + i.ToString();
                    return false;
                }

            }

            // Special Programs (use dataBuff)

            parentWindow.Dispatcher.Invoke(() =>
            {
                // The bar restarts at 0 for the special-program pass.
                this.statusWindow.Percent = 0;
            });
            // With ProgSpecialCnt at most 1, the loop body runs at most once, for i == 1, and the
            // loop index becomes the special program's SmallID.
            for (Int16 i = 1; i <= ProgSpecialCnt; i++)
            {
                byte size = 0;
                string Name = "";
                if (i == 1)
                {
                    if (Repository.Instance.GlobalSettings.LoadAllItemsProgram)
                    {
                        // With procedure symbols enabled, character 0x1F is prefixed; size is
                        // taken from the full string, so the prefix is counted.
                        Name = Repository.Instance.GlobalSettings.DownloadProcSymbols ? ((char)0x1F) + Repository.Instance.GlobalSettings.AllItemsProgramName : Repository.Instance.GlobalSettings.AllItemsProgramName;
                        size = (byte)Name.Length;
                    }
                    else
                        continue;
                }

                // Same layout as a regular program with no elements and no reminders: header,
                // name, zero element count, zero reminder count, and the trailing size byte.
                byte expectedRecordSize = (byte)(EE_PROG_T_BASE_SIZE + size);

                size1Buf = new byte[] { expectedRecordSize };

                if (!await WritePacket(size1Buf, writeCharacteristic))
                {
                    errorDetail = "Error sending ProgSpecialCnt [" + errorDetail + "]";
                    return false;
                }

                dataBuf = new byte[expectedRecordSize - 1];

                // i is Int16, so GetBytes yields exactly two bytes; the all-items program gets
                // SmallID 1.
                intBuf = BitConverter.GetBytes(i);
                dataBuf[0] = intBuf[0];
                dataBuf[1] = intBuf[1];
                dataBuf[2] = Convert.ToByte(0);               // CheckOffItems
                dataBuf[3] = Convert.ToByte(0);               // AutoReset
                dataBuf[4] = 100;                             // Year offset from 2000
                dataBuf[5] = 0x00;                            // Month
                dataBuf[6] = 0x00;                            // Day

                dataBuf[7] = size;          // ProgNameStrLen

                // ProgName    
                if (size > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(Name.Replace('°', (char)(byte)127)), 0, dataBuf, 8, size);

                int j = 8 + size;

                // Types (We thus far have not gathered any element data so just write nothing.)
                dataBuf[j] = 0x00;
                dataBuf[++j] = 0x00;   // Reminder count
                dataBuf[++j] = expectedRecordSize;

                if (!await WritePacket(dataBuf, writeCharacteristic))
                {
                    errorDetail = "Error sending special program packet. [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() =>
                {
                    // With a single special program this goes straight to 100.
                    this.statusWindow.Percent = ((((ushort)i) * 100) / ProgSpecialCnt);
                });

                if (!ReceiveBytes(1, out size1Buf, readBuffer, READ_TIMEOUT_LONG) || size1Buf[0] != ACK)
                {
                    errorDetail = "Problem loading special program '" + Name + "'.  ";
                    errorDetail += "No ACK: " + size1Buf[0].ToString() + ". Counter: " + i.ToString();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the holding groups: the EE_EQUIP_T type byte, equipmentCount, then for each ID in
        /// programEquipCounts a 2-byte size, the body, and an ACK wait. It relies on
        /// equipmentCount, programEquipCounts and statusWindow left by a prior LoadProgs call.
        /// </summary>
        public async Task<bool> LoadEquips(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            ushort programCount = (ushort)LoadedPrograms.Count;
            // With no programs nothing is sent, not even the type byte.
            if (programCount <= 0)
                return true;

            parentWindow.Dispatcher.Invoke(() =>
            {
                this.statusWindow.Status = "Downloading Holding Groups";
                this.statusWindow.Percent = 0;
            });
            short statusCounter = 0;

            byte[] size1Buf = null, dataBuf = null;
            byte[] intBuf = new byte[2];

            size1Buf  = new byte[] { EE_EQUIP_T };
            if (!await WritePacket(size1Buf, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_EQUIP_T [" + errorDetail + "]";
                return false;
            }

            // The count goes out before the early return below, so the device receives a zero
            // count when no equipment was referenced.
            intBuf = BitConverter.GetBytes(equipmentCount);
            if (!await WritePacket(intBuf, writeCharacteristic))
            {
                errorDetail = "Error sending equipmentCount. [" + errorDetail + "]";
                return false;
            }

            if (equipmentCount == 0 || programEquipCounts == null)
                return true;

            // The running ID starts at 1 and follows the order LoadProgs used, so the nth record
            // carries ID n, which is the nth EE_EQUIP_T element ID already written in the program
            // records.
            int equipmentCounter = 0;
            for (Int16 i = 0; i < programCount; i++)
            {
                Int16[] equipIds = programEquipCounts[i];
                // Null rows belong to programs LoadProgs never reached, and they are skipped.
                if (equipIds != null)
                {
                    byte eqptCount = (byte)equipIds.Length;

                    for (byte j = 0; j < eqptCount; j++)
                    {
                        await KeepRadioAlive();

                        // The ID looked up is the one recorded by LoadProgs: the element ID for
                        // Multi programs, or 10000 and up for Holding programs. List.Find returns
                        // the first match, and a missing ID aborts the download.
                        var equip = LoadedEquipment.Find((eq) => eq.SmallID == equipIds[j]);
                        if (equip == null)
                        {
                            errorDetail = "Unable to find id number " + equipIds[j].ToString() + " in LoadedEquipment for Program '" + LoadedPrograms[i].Name + "'.";
                            return false;
                        }

                        // The symbol is added only below SmallID 10000, so one-item groups from
                        // Holding programs carry no prefix; the same test at the name below keeps
                        // the length and the string in step.
                        Int16 nameStrLen = (byte)EnsureValidLength(equip.Name);
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols && equip.SmallID < 10000)
                            nameStrLen++; // for the 'SmallID-less procedure symbol

                        Int16 remindersLen;
                        // Reminders are sent only when EnableTempGroupReminders is on; otherwise
                        // the count byte is 0. More than 100 reminders aborts the download rather
                        // than truncating, as programs do.
                        if (Repository.Instance.GlobalSettings.EnableTempGroupReminders)
                        {
                            remindersLen = (short)EnsureValidLength(equip.ReminderAlarms);
                            if (remindersLen > 100)
                            {
                                errorDetail = "A holding group (" + equip.Name + ") was found to contain an excessive number of alarm reminders (max=" + (100).ToString() + ").";
                                return false;
                            }
                        }
                        else
                            remindersLen = 0;

                        Int16 itemsLen = (short)EnsureValidLength(equip.Items);
                        if (itemsLen > 250) // because one byte is used to contain the total count
                        {
                            errorDetail = "A holding group (" + equip.Name + ") was found to contain an excessive number of items (max=" + (250).ToString() + ").";
                            return false;
                        }

                        // The size includes the 2-byte size prefix, so the body is size - 2 bytes.
                        // Layout: 0–1 running ID, 2–3 TempZoneID, 4 name length, name from 5,
                        // reminder count, 2 bytes per reminder, item count, 4 bytes per item,
                        // trailing 2-byte size.
                        Int16 size = (Int16)(EE_EQUIP_T_BASE_SIZE + nameStrLen + (remindersLen * 2) + (itemsLen * 4));
                        intBuf = BitConverter.GetBytes(size);
                        if (!await WritePacket(intBuf, writeCharacteristic))
                        {
                            errorDetail = "Error sending equipment size. [" + errorDetail + "]";
                            return false;
                        }

                        dataBuf = new byte[size - 2];

                        intBuf = BitConverter.GetBytes((ushort)(++equipmentCounter));
                        dataBuf[0] = intBuf[0];
                        dataBuf[1] = intBuf[1];

                        intBuf = BitConverter.GetBytes(equip.TempZoneID);
                        dataBuf[2] = intBuf[0];
                        dataBuf[3] = intBuf[1];


                        dataBuf[4] = (byte)nameStrLen;

                        string equipName;
                        equipName = equip.Name;
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols && equip.SmallID < 10000)
                            equipName = ((char)ASCII_CODE_HOLD) + equip.Name;

                        if (nameStrLen > 0)
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(equipName.Replace('°', (char)(byte)127)), 0, dataBuf, 5, (int)nameStrLen);

                        int stepper = 5 + nameStrLen;

                        dataBuf[stepper] = (byte)remindersLen;
                        for (byte k = 0; k < remindersLen; k++)
                        {
                            // Same split as program reminders, e.g. 23 gives 2 and 45.
                            dataBuf[++stepper] = Convert.ToByte(equip.ReminderAlarms[k] / 10);
                            dataBuf[++stepper] = Convert.ToByte((equip.ReminderAlarms[k] % 10) * 15);
                        }

                        dataBuf[++stepper] = (byte)itemsLen;
                        for (byte k = 0; k < itemsLen; k++)
                        {
                            // Each item is written as its 2-byte ID from translatedItemIds, looked
                            // up by the group's item entry, followed by two zero bytes.
                            intBuf = BitConverter.GetBytes(translatedItemIds[equip.Items[k]]);
                            dataBuf[++stepper] = intBuf[0];
                            dataBuf[++stepper] = intBuf[1];
                            dataBuf[++stepper] = 0;
                            dataBuf[++stepper] = 0;
                        }

                        // The trailing size copy ends exactly at the last index only when the
                        // layout matches the size computed above.
                        intBuf = BitConverter.GetBytes(size);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];

                        if (!await WritePacket(dataBuf, writeCharacteristic))
                        {
                            errorDetail = "Error sending equipment " + equip.Name + ". [" + errorDetail + "]";
                            return false;
                        }

                        parentWindow.Dispatcher.Invoke(() =>
                        {
                            // statusCounter runs across all programs, e.g. 4 groups show 25, 50,
                            // 75, 100; equipmentCount cannot be zero here because of the early
                            // return above.
                            this.statusWindow.Percent = ((++statusCounter) * 100) / equipmentCount;
                        });

                        // A missing or wrong ACK aborts the download and reports both the program
                        // index and the position inside it.
                        if (!ReceiveBytes(1, out size1Buf, readBuffer, READ_TIMEOUT_LONG) || size1Buf[0] != ACK)
                        {
                            errorDetail = "Problem loading holding group '" + equip.Name + "'.  ";
                            errorDetail += "No ACK: " + size1Buf[0].ToString() + ". ProgCounter: " + i.ToString() + ". EquipCounter: " + j.ToString();
                            return false;
                        }

                    }
                }
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                this.statusWindow.Percent = 100;
            });

            return true;
        }

        /// <summary>
        /// Sends the TILT groups using the same pattern as LoadEquips: the EE_TILT_T type byte,
        /// tiltCount, then a size, body and ACK per recorded TILT ID. It finishes by checking that
        /// the number of records sent equals tiltCount.
        /// </summary>
        public async Task<bool> LoadTilts(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            ushort programCount = (ushort)LoadedPrograms.Count;
            if (programCount <= 0)
                return true;

            byte[] size1Buf = null, dataBuf = null;
            byte[] intBuf = new byte[2];

            size1Buf = new byte[] { EE_TILT_T };
            if (!await WritePacket(size1Buf, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_TILT_T [" + errorDetail + "]";
                return false;
            }

            // The count is sent even when it is zero; there is no early return, so the loop writes
            // nothing and the final check passes.
            intBuf = BitConverter.GetBytes(tiltCount);
            if (!await WritePacket(intBuf, writeCharacteristic))
            {
                errorDetail = "Error sending tiltCount. [" + errorDetail + "]";
                return false;
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                this.statusWindow.Status = "Downloading TILT Groups";
                this.statusWindow.Percent = 0;
            });
            short statusCounter = 0;
            int tiltCounter = 0;

            for (Int16 i = 0; i < programCount; i++)
            {
                Int16[] tiltIds = programTiltCounts[i];
                if (tiltIds != null)
                {
                    byte tltCount = (byte)tiltIds.Length;

                    for (byte j = 0; j < tltCount; j++)
                    {
                        await KeepRadioAlive();

                        // The recorded ID is an element ID between 1001 and 2000 from a Multi
                        // program, or 9000 and up from a single-member TILT program.
                        var tilt = LoadedTiltSets.Find((tlt) => tlt.SmallID == tiltIds[j]);
                        if (tilt == null)
                        {
                            errorDetail = "Unable to find id number " + tiltIds[j].ToString() + " in LoadedTiltSets for Program '" + LoadedPrograms[i].Name + "'.";
                            return false;
                        }

                        // Unlike holding groups, every TILT set gets the symbol when the setting
                        // is on; this must agree with the name built below.
                        Int16 nameStrLen = (byte)EnsureValidLength(tilt.Name);
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                            nameStrLen++; // for the 'SmallID-less procedure symbol

                        Int16 itemsLen = (short)EnsureValidLength(tilt.Items);
                        if (itemsLen > 250) // because one byte is used to contain the total count
                        {
                            errorDetail = "A TILT group (" + tilt.Name + ") was found to contain an excessive number of items (max=" + (250).ToString() + ").";
                            return false;
                        }

                        // The body is size - 2 bytes. Layout: 0–1 running ID, 2–3 SmallID, 4–7
                        // duration in seconds, 8–9 reminder seconds, 10 name length, name from 11,
                        // item count, 3 bytes per item, trailing 2-byte size.
                        Int16 size = (Int16)(EE_TILT_T_BASE_SIZE + nameStrLen + (itemsLen * 3));
                        size += 2;
                        intBuf = BitConverter.GetBytes(size);
                        if (!await WritePacket(intBuf, writeCharacteristic))
                        {
                            errorDetail = "Error sending tilt size. [" + errorDetail + "]";
                            return false;
                        }

                        dataBuf = new byte[size - 2];

                        intBuf = BitConverter.GetBytes((ushort)(++tiltCounter));
                        dataBuf[0] = intBuf[0];
                        dataBuf[1] = intBuf[1];

                        intBuf = BitConverter.GetBytes(tilt.SmallID);
                        dataBuf[2] = intBuf[0];
                        dataBuf[3] = intBuf[1];

                        // Duration in seconds, e.g. 1 hour 30 minutes gives 5400, written as four
                        // bytes.
                        intBuf = BitConverter.GetBytes((tilt.Mins * 60) + (tilt.Hours * 60 * 60));
                        dataBuf[4] = intBuf[0];
                        dataBuf[5] = intBuf[1];
                        dataBuf[6] = intBuf[2];
                        dataBuf[7] = intBuf[3];

                        int stepper = 7;

                        // A reminder interval is sent only when both the global
                        // TiltEnableActiveTemps and the set's EnableTempReminders are on, e.g. 15
                        // minutes gives 900 seconds; otherwise it is 0.
                        intBuf = BitConverter.GetBytes((Repository.Instance.GlobalSettings.TiltEnableActiveTemps && tilt.EnableTempReminders) ? (short)(tilt.TempReminderMins * 60) : (short)0);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];

                        dataBuf[++stepper] = (byte)nameStrLen;

                        string tiltName;
                        tiltName = tilt.Name;
                        if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                            tiltName = ((char)ASCII_CODE_TILT) + tilt.Name;

                        // stepper moves to the first name byte (11); adding nameStrLen afterwards
                        // leaves it on the item-count byte.
                        ++stepper;
                        if (nameStrLen > 0)
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(tiltName.Replace('°', (char)(byte)127)), 0, dataBuf, stepper, (int)nameStrLen);

                        stepper += nameStrLen;

                        dataBuf[stepper] = (byte)itemsLen;
                        for (byte k = 0; k < itemsLen; k++)
                        {
                            // Each item is its 2-byte translated ID followed by one zero byte.
                            intBuf = BitConverter.GetBytes(translatedItemIds[tilt.Items[k]]);
                            dataBuf[++stepper] = intBuf[0];
                            dataBuf[++stepper] = intBuf[1];
                            dataBuf[++stepper] = 0;
                        }

                        intBuf = BitConverter.GetBytes(size);
                        dataBuf[++stepper] = intBuf[0];
                        dataBuf[++stepper] = intBuf[1];

                        if (!await WritePacket(dataBuf, writeCharacteristic))
                        {
                            errorDetail = "Error sending tilt " + tilt.Name + ". [" + errorDetail + "]";
                            return false;
                        }

                        parentWindow.Dispatcher.Invoke(() =>
                        {
                            // tiltCount is nonzero whenever this runs, because LoadProgs
                            // incremented it once for every TILT ID it recorded.
                            this.statusWindow.Percent = ((++statusCounter) * 100) / tiltCount;
                        });

                        if (!ReceiveBytes(1, out size1Buf, readBuffer, READ_TIMEOUT_LONG) || size1Buf[0] != ACK)
                        {
                            errorDetail = "Problem loading TILT group '" + tilt.Name + "'.  ";
                            errorDetail += "No ACK: " + size1Buf[0].ToString() + ". ProgCounter: " + i.ToString() + ". TiltCounter: " + j.ToString();
                            return false;
                        }

                    }
                }
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                this.statusWindow.Percent = 100;
            });

            // tiltCounter counts the records actually sent; a mismatch with the announced
            // tiltCount fails the download even though every record was acknowledged.
            if (tiltCounter != tiltCount)
            {
                errorDetail = "The number of TILT groups loaded did not coincide with the number of IDs loaded in programs.";
                return false;
            }

            return true;
        }
    }
}
