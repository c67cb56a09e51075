/*
 * Streams four kinds of records to a device through a Bluetooth GATT write characteristic:
 * corrective options, cooling groups, cooling options and cooking groups. Each loader follows the
 * same exchange. It writes one template-type byte and a count word, then for every record a size
 * word and a body packet whose last two bytes repeat that size, and it waits for one ACK byte from
 * readBuffer before the next record. A failed write, a missing lookup or a missing ACK stores a
 * message in errorDetail and returns false at once, so later records are not sent. Progress goes
 * to statusWindow through the parent window's dispatcher; LoadCorrOpts rebuilds
 * translatedCorrOptIds, while the group loaders read translatedItemIds, the per-program id arrays
 * and the expected totals coolCount and cookCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Text;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BRADEVAN;

namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Sends every corrective option not marked for cooling, renumbered 1..n in list order,
        /// followed by one built-in record named CORRECTIVE ACTION, so the count word is n+1. For
        /// example, three options go out as ids 1, 2 and 3, and the built-in record goes out as id
        /// 4.
        /// </summary>
        public async Task<bool> LoadCorrOpts(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            short i;

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Corrective Options";
                statusWindow.Percent = 0;
            });

            // The order of this list fixes the device ids: the option at index i is sent as id
            // i+1.
            List<CorrectiveOption> corrOpts = Repository.Instance.CombinedCorrectiveOptions.Where(co => !co.IsForCooling).ToList();

            UInt16 corrOptsCount = (UInt16)corrOpts.Count;
            // More than 20 options fails before anything is written to the characteristic.
            if (corrOptsCount > 20)
            {
                errorDetail = "The maximum number of corrective options (" + 38 + ") has been exceeded.";
                return false;
            }

            // Rebuilt on every call, this maps each option's SmallID to the id it is sent with;
            // key 0 is later mapped to the built-in record, which is why the capacity is n+1.
            translatedCorrOptIds = new Dictionary<short, short>(corrOpts.Count + 1);

            byte[] writeBytes;
            byte[] wordBytes;
            byte[] readBytes = new byte[2];
            short size;
            int j;

            writeBytes = new byte[] { EE_CORR_OPT_T };
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_CORR_OPT_T [" + errorDetail + "]";
                return false;
            }

            // The count goes out as two bytes in the host byte order that BitConverter uses, as
            // does every word written below.
            writeBytes = BitConverter.GetBytes(Convert.ToUInt16(corrOptsCount + 1)); //(+1 to account for the hard-coded corr opt)
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending corrOptsCount. [" + errorDetail + "]";
                return false;
            }

            short lastIdUsed = 0;
            for (i = 0; i < corrOptsCount; i++)
            {
                // Called before each record, as in every loader here, so long transfers keep the
                // link busy between packets.
                await KeepRadioAlive();
                CorrectiveOption opt = corrOpts[i];
                // These lengths set both the announced size and how many encoded bytes are copied
                // into the body, so each copy takes exactly this many bytes.
                short nameStrLen = (short)EnsureValidLength(opt.Name);
                short belowMinDirLen = (short)EnsureValidDirectiveLength(opt.DirectiveBelowMin);
                short aboveMaxDirLen = (short)EnsureValidDirectiveLength(opt.DirectiveAboveMax);

                size = (short)(EE_CORR_OPT_T_BASE_SIZE + nameStrLen + belowMinDirLen + aboveMaxDirLen);
                // The extra byte is added only for corrective options and the built-in record; the
                // cooling and cooking loaders use their base sizes as they are.
                size++;
                writeBytes = BitConverter.GetBytes(size);
                if (!await WritePacket(writeBytes, writeCharacteristic))
                {
                    errorDetail = "Error sending corrective option size. [" + errorDetail + "]";
                    return false;
                }

                // The body is two bytes shorter than the announced size and holds, in order: id
                // word, three flag bytes, time word, upload flag, then each string preceded by its
                // length byte, and finally the size word again.
                writeBytes = new byte[size - 2];

                wordBytes = BitConverter.GetBytes((short)(i + 1));
                // If two options share a SmallID, the later option's id replaces the earlier
                // entry.
                translatedCorrOptIds[opt.SmallID] = (short)(i + 1);

                writeBytes[0] = wordBytes[0];
                writeBytes[1] = wordBytes[1];
                writeBytes[2] = Convert.ToByte(opt.LogEvent);

                // The super-PIN flag is sent only when the security setting requires a PIN for
                // handheld settings; otherwise 0 goes out, whatever the option holds.
                writeBytes[3] = Repository.Instance.SecuritySettings.EnableControlsToRequirePinForHandheldSettings ? Convert.ToByte(opt.RequireSuperPin) : (byte)0;
                writeBytes[4] = Convert.ToByte(opt.ContinueSession);
                // Duration in seconds: 1 hour 30 minutes gives 30*60 + 1*3600 = 5400, written at
                // offsets 5 and 6.
                UInt16 timeVal = (UInt16)(opt.Mins * 60 + opt.Hours * 60 * 60);
                wordBytes = BitConverter.GetBytes(timeVal);
                writeBytes[5] = wordBytes[0];
                writeBytes[6] = wordBytes[1];
                // j holds the last written offset, so the pre-increments put RequireUpload at 7
                // and the name length at 8.
                j = 6;
                writeBytes[++j] = Convert.ToByte(opt.RequireUpload);
                writeBytes[++j] = (byte)nameStrLen;
                // Step past the length byte; name bytes start at offset 9.
                ++j;
                // Encoding.ASCII turns non-ASCII characters into '?', so the degree sign is first
                // swapped for 0x7F to give it a distinct byte.
                if (nameStrLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(opt.Name.Replace('°', (char)0x7F)), 0, writeBytes, j, nameStrLen);
                j += nameStrLen;
                // The below-minimum length byte follows the name directly; an empty directive is
                // just a 0 length byte with no text after it.
                writeBytes[j] = (byte)belowMinDirLen;
                ++j;
                if (belowMinDirLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(TranslateSpecialChars(opt.DirectiveBelowMin)), 0, writeBytes, j, belowMinDirLen);
                j += belowMinDirLen;
                writeBytes[j] = (byte)aboveMaxDirLen;
                ++j;
                if (aboveMaxDirLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(TranslateSpecialChars(opt.DirectiveAboveMax)), 0, writeBytes, j, aboveMaxDirLen);
                j += aboveMaxDirLen;
                // Closing size word: its low byte goes at j and its high byte at j+1, the last two
                // bytes of the body.
                wordBytes = BitConverter.GetBytes(size);
                writeBytes[j] = wordBytes[0];
                writeBytes[++j] = wordBytes[1];

                if (!await WritePacket(writeBytes, writeCharacteristic))
                {
                    errorDetail = "Error sending corrective option packet #" + i + ": " + opt.Name + ". [" + errorDetail + "]";
                    return false;
                }

                // Percent uses integer division and is set before the ACK is read: with 4 options
                // the values are 0, 25, 50 and 75, and 100 is set only after the built-in record.
                parentWindow.Dispatcher.Invoke(() =>
                {
                    return statusWindow.Percent = (double)((i * 100) / corrOptsCount);
                });

                // The device must answer each record with one ACK byte within READ_TIMEOUT_LONG
                // before the next size word is written.
                if (!ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) || readBytes[0] != ACK)
                {
                    errorDetail = "Problem loading corrective option '" + opt.Name + "'.  " +
                        "No ACK: " + readBytes[0] + ". Counter: " + i;
                    return false;
                }
                // Updated only after an ACK, so after the loop it equals the number of options
                // sent, or 0 when the list is empty.
                lastIdUsed = (short)(i + 1);
            }

            // Built-in record: a fixed name, both directives empty, logging on, and every other
            // flag and the time zero.
            string optionName = "CORRECTIVE ACTION";
            int optLength = optionName.Length;
            string directive = string.Empty;
            int dirLength = directive.Length;

            // With the 17-character name and empty directives, size comes to the base size plus
            // 18.
            size = (short)(EE_CORR_OPT_T_BASE_SIZE + optLength + dirLength + dirLength);
            size++;
            writeBytes = BitConverter.GetBytes(size);
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending default corrective option size. [" + errorDetail + "]";
                return false;
            }

            writeBytes = new byte[size - 2];

            // Takes the id after the last option, and SmallID 0 is mapped to it, so references to
            // 0 resolve to this record.
            byte[] smIdBytes = BitConverter.GetBytes((short)(lastIdUsed +1));
            translatedCorrOptIds[(short)0] = (short)(lastIdUsed + 1);

            writeBytes[0] = smIdBytes[0];
            writeBytes[1] = smIdBytes[1];
            // LogEvent is 1; the PIN, continue-session, time and upload fields are zero whatever
            // the security setting says.
            writeBytes[2] = Convert.ToByte(1);

            writeBytes[3] = Convert.ToByte(0);
            writeBytes[4] = Convert.ToByte(0);
            wordBytes = BitConverter.GetBytes((UInt16)0);
            writeBytes[5] = wordBytes[0];
            writeBytes[6] = wordBytes[1];
            j = 6;
            writeBytes[++j] = Convert.ToByte(0);
            writeBytes[++j] = (byte)optLength;
            // The ++j inside the copy steps past the length byte; that branch runs here because
            // the name is a constant, non-empty string.
            if (optLength > 0)
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(optionName), 0, writeBytes, ++j, optLength);
            j += optLength;
            writeBytes[j] = (byte)dirLength;
            ++j;

            // Zero-length copies: each empty directive contributes only its 0 length byte.
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(directive), 0, writeBytes, j, dirLength);
            j += dirLength;
            writeBytes[j] = (byte)dirLength;
            ++j;

            Buffer.BlockCopy(Encoding.ASCII.GetBytes(directive), 0, writeBytes, j, dirLength);
            j += dirLength;
            wordBytes = BitConverter.GetBytes(size);
            writeBytes[j] = wordBytes[0];
            writeBytes[++j] = wordBytes[1];

            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending corrective option " + optionName + "[" + errorDetail + "]";
                return false;
            }

            if (!ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) || readBytes[0] != ACK)
            {
                errorDetail = "Problem loading " + optionName + " corrective option.  " +
                    "No ACK: " + readBytes[0] + ". Option: " + optionName;
                return false;
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                return statusWindow.Percent = 100;
            });

            return true;
        }

        /// <summary>
        /// Sends one cooling record per cooling-group id listed under each program, numbered 1, 2,
        /// ... in program order; a group listed in two programs is sent twice under two ids. The
        /// count word sent first is coolCount, and the loop total must match it at the end.
        /// </summary>
        public async Task<bool> LoadCools(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            ushort programCount = (ushort) LoadedPrograms.Count;
            // With no programs nothing is sent, not even the template byte.
            if (programCount <= 0)
                return true;

            byte[] writeBytes;
            byte[] wordBytes;
            byte[] readBytes = new byte[2];

            writeBytes = new byte[] { EE_COOL_T };
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_COOL_T [" + errorDetail + "]";
                return false;
            }

            writeBytes = BitConverter.GetBytes(coolCount);
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending coolCount. [" + errorDetail + "]";
                return false;
            }

            // A zero count still gets its template byte and count word, so the device receives an
            // empty cooling section.
            if (coolCount == 0 || programCoolCounts == null)
                return true;

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Cooling Groups";
                statusWindow.Percent = 0;
            });

            short statusCounter = 0;
            int coolCounter = 0;
            for (short i = 0; i < programCount; ++i)
            {
                // programCoolCounts is indexed in step with LoadedPrograms; a null entry means
                // that program lists no cooling groups.
                short[] coolIds = programCoolCounts[i];
                if (coolIds == null)
                    continue;

                byte coolingCount = (byte)coolIds.Length;
                for (byte j = 0; j < coolingCount; j++)
                {
                    await KeepRadioAlive();

                    // Ids are matched against SmallID; if several groups share one, the first
                    // match is used.
                    CoolingGroup group = LoadedCoolingGroups.Find(grp => grp.SmallID == coolIds[j]);

                    if (group == null)
                    {
                        errorDetail = "Unable to find id number " + coolIds[j] + " in LoadedCoolingGroups for Program '" + LoadedPrograms[i].Name + "'.";
                        return false;
                    }

                    // The name length is cut to a byte before widening; with DownloadProcSymbols
                    // it grows by one for the ASCII_CODE_COOL character put in front of the name.
                    short nameStrLen = (byte)EnsureValidLength(group.Name);
                    if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                        ++nameStrLen;
                    short itemsLen = (short)EnsureValidLength(group.Items);
                    // The 250-item limit is checked before the size word is written.
                    if (itemsLen > 250)
                    {
                        errorDetail = "A cooling group (" + group.Name + ") was found to contain an excessive number of items (max=" + 250 + ").";
                        return false;
                    }

                    // Each item takes three bytes: a two-byte translated id and a zero byte. For
                    // example, a 10-character name with 4 items and no symbol gives the base size
                    // plus 22.
                    short size = (short)(EE_COOL_T_BASE_SIZE + nameStrLen + (itemsLen * 3));
                    writeBytes = BitConverter.GetBytes(size);
                    if (!await WritePacket(writeBytes, writeCharacteristic))
                    {
                        errorDetail = "Error sending cooling size. [" + errorDetail + "]";
                        return false;
                    }
                    // Body layout: id, minimum start temp, stage-1 temp, stage-1 time, final temp,
                    // total time, food code at 12, name length at 13, name from 14, then item
                    // count, items and the closing size word.
                    writeBytes = new byte[size - 2];

                    // Ids come from the running counter, not SmallID, so they run 1..coolCount
                    // whenever the final check passes.
                    wordBytes = BitConverter.GetBytes((UInt16)(++coolCounter));
                    writeBytes[0] = wordBytes[0];
                    writeBytes[1] = wordBytes[1];

                    wordBytes = BitConverter.GetBytes(CompressTemp(group.MinStartTemp));
                    writeBytes[2] = wordBytes[0];
                    writeBytes[3] = wordBytes[1];

                    // This rewrites Stage1Temp on the loaded group object itself, not only in the
                    // packet. Hot_1Stage and Room groups are single-stage, so stage 1 takes on the
                    // final values.
                    if (group.FoodTemp == FoodTemp.Hot_1Stage || group.FoodTemp == FoodTemp.Room)
                        group.Stage1Temp = group.FinalTemp; //for single-stage cooking.
                    // Hot_1Stage sends the final temperature as its stage-1 temperature.
                    wordBytes = BitConverter.GetBytes(CompressTemp((group.FoodTemp == FoodTemp.Hot_1Stage) ? group.FinalTemp : group.Stage1Temp));
                    writeBytes[4] = wordBytes[0];
                    writeBytes[5] = wordBytes[1];

                    // Stage-1 minutes and hours are also overwritten on the group, so a
                    // single-stage group leaves this call with its stage-1 time equal to its total
                    // time.
                    if (group.FoodTemp == FoodTemp.Hot_1Stage || group.FoodTemp == FoodTemp.Room)
                    {
                        group.Stage1Mins = group.TotalMins;
                        group.Stage1Hours = group.TotalHours;
                    }
                    // Seconds again: Stage1Hours 2 and Stage1Mins 15 give 15*60 + 2*3600 = 8100.
                    UInt16 time = (UInt16)(group.Stage1Mins * 60 + group.Stage1Hours * 60 * 60);
                    // Room always sends a stage-1 time of 0.
                    wordBytes = BitConverter.GetBytes((group.FoodTemp == FoodTemp.Room) ? (UInt16)0 : time);
                    writeBytes[6] = wordBytes[0];
                    writeBytes[7] = wordBytes[1];

                    wordBytes = BitConverter.GetBytes(CompressTemp(group.FinalTemp));
                    writeBytes[8] = wordBytes[0];
                    writeBytes[9] = wordBytes[1];

                    // Total time uses the same seconds encoding at offsets 10 and 11.
                    time = (UInt16)(group.TotalMins * 60 + group.TotalHours * 60 * 60);
                    wordBytes = BitConverter.GetBytes(time);
                    writeBytes[10] = wordBytes[0];
                    writeBytes[11] = wordBytes[1];

                    byte foodTemp;
                    // Any food temperature mode other than Hot_1Stage and Room is sent as code 2,
                    // the same as Hot_2Stage.
                    switch (group.FoodTemp)
                    {
                        case FoodTemp.Hot_2Stage:
                            foodTemp = 2;
                            break;
                        case FoodTemp.Hot_1Stage:
                            foodTemp = 1;
                            break;
                        case FoodTemp.Room:
                            foodTemp = 3;
                            break;
                        default:
                            foodTemp = 2;
                            break;
                    }

                    writeBytes[12] = (byte)(foodTemp);

                    writeBytes[13] = (byte)(nameStrLen);
                    string name = group.Name;
                    // The prefix character makes the string one longer than group.Name, matching
                    // the nameStrLen increment above.
                    if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                        name = (char)ASCII_CODE_COOL + group.Name;
                    if (nameStrLen > 0)
                        Buffer.BlockCopy(Encoding.ASCII.GetBytes(name.Replace('°', (char)0x7F)), 0, writeBytes, 14, nameStrLen);

                    // k points at the item-count byte; every later write pre-increments it.
                    int k = 14 + nameStrLen;

                    writeBytes[k] = (byte)itemsLen;
                    for (byte p = 0; p < itemsLen; p++)
                    {
                        // Each item id in the group is sent through translatedItemIds, so that map
                        // needs an entry for every item listed in the group.
                        wordBytes = BitConverter.GetBytes(translatedItemIds[group.Items[p]]);
                        writeBytes[++k] = wordBytes[0];
                        writeBytes[++k] = wordBytes[1];
                        writeBytes[++k] = Convert.ToByte(0);
                    }

                    wordBytes = BitConverter.GetBytes(size);
                    writeBytes[++k] = wordBytes[0];
                    writeBytes[++k] = wordBytes[1];
                    if (!await WritePacket(writeBytes, writeCharacteristic))
                    {
                        errorDetail = "Error sending cooling packet. [" + errorDetail + "]";
                        return false;
                    }

                    // statusCounter is incremented inside the dispatched call, which finishes
                    // before Invoke returns: with coolCount 4 the values are 25, 50, 75 and 100.
                    parentWindow.Dispatcher.Invoke(() =>
                    {
                        return statusWindow.Percent = (double)((++statusCounter * 100) / coolCount);
                    });

                    if (!ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) || readBytes[0] != ACK)
                    {
                        errorDetail = "Problem loading cooling group '" + group.Name + "'.  " +
                            "No ACK: " + readBytes[0] + ". ProgCounter: " + i + ". CoolingCounter: " + j;
                        return false;
                    }
                }
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                return statusWindow.Percent = 100;
            });

            // Checked only after every record has been sent and acknowledged; a total that differs
            // from the count announced at the start fails the load.
            if (coolCounter != coolCount)
            {
                errorDetail = "The number of cooling groups loaded did not coincide with the number of IDs loaded in programs.";
                return false;

            }

            return true;
        }

        /// <summary>
        /// Sends the cooling options, which must number exactly two, with ids 3 + index, so they go
        /// out as 3 and 4. No id map is built for them.
        /// </summary>
        public async Task<bool> LoadCoolCorrOpts(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            ushort i;

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Cooling Options";
                statusWindow.Percent = 0;
            });

            List<CoolingOption> coolOpts = Repository.Instance.CoolingOptions.ToList();

            ushort coolOptsCount = (ushort)coolOpts.Count;
            // Any other count fails before the template byte is written.
            if (coolOptsCount != 2)
            {
                errorDetail = "Invalid number of cooling options";
                return false;
            }

            byte[] writeBytes;
            byte[] wordBytes;
            byte[] readBytes = new byte[2];

            writeBytes = new byte[] { EE_COOL_CORR_OPT_T };
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_COOL_CORR_OPT_T [" + errorDetail + "]";
                return false;
            }

            writeBytes = BitConverter.GetBytes(coolOptsCount);
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending cooling options count. [" + errorDetail + "]";
                return false;
            }

            for (i = 0; i < coolOptsCount; i++)
            {
                await KeepRadioAlive();
                CoolingOption opt = coolOpts[i];
                short nameStrLen = (short)EnsureValidLength(opt.Name);
                short dirLen = (short)EnsureValidDirectiveLength(opt.Directive);

                // No extra byte is added to this size, unlike for corrective options.
                short size = (short)(EE_COOL_CORR_OPT_T_BASE_SIZE + nameStrLen + dirLen);
                writeBytes = BitConverter.GetBytes(size);
                if (!await WritePacket(writeBytes, writeCharacteristic))
                {
                    errorDetail = "Error sending cooling option size. [" + errorDetail + "]";
                    return false;
                }
                // Body layout: id word, PIN flag at 2, name length at 3, name from 4, then the
                // directive length and text, then the size word.
                writeBytes = new byte[size - 2];

                wordBytes = BitConverter.GetBytes((UInt16)(3 + i));
                writeBytes[0] = wordBytes[0];
                writeBytes[1] = wordBytes[1];
                // Same PIN gating as for corrective options.
                writeBytes[2] = Repository.Instance.SecuritySettings.EnableControlsToRequirePinForHandheldSettings ? Convert.ToByte(opt.RequireSuperPin) : (byte)0;
                writeBytes[3] = (byte)nameStrLen;
                if (nameStrLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(opt.Name.Replace('°', (char)0x7F)), 0, writeBytes, 4, nameStrLen);
                int j = 4 + nameStrLen;
                writeBytes[j] = (byte)dirLen;
                ++j;
                if (dirLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(TranslateSpecialChars(opt.Directive)), 0, writeBytes, j, dirLen);
                j += dirLen;
                wordBytes = BitConverter.GetBytes(size);
                writeBytes[j] = wordBytes[0];
                writeBytes[++j] = wordBytes[1];
                if (!await WritePacket(writeBytes, writeCharacteristic))
                {
                    errorDetail = "Error sending cooling option packet. [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() =>
                {
                    // With two options the values are 0 and 50, each set before its ACK, then 100
                    // after the loop.
                    return statusWindow.Percent = (double)((i * 100) / coolOptsCount);
                });

                if (!ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) || readBytes[0] != ACK)
                {
                    errorDetail = "Problem loading cooling option '" + opt.Name + "'.  " +
                        "No ACK: " + readBytes[0] + ". Counter: " + i;
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                return statusWindow.Percent = 100;
            });

            return true;
        }

        /// <summary>
        /// Sends one cooking record per cooking-group id listed under each program, numbered by a
        /// running counter. Unlike cooling records, each item carries its own minimum and maximum
        /// target temperatures, and the name comes after the items.
        /// </summary>
        public async Task<bool> LoadCooks(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            ushort programCount = (ushort)LoadedPrograms.Count;
            if (programCount <= 0)
                return true;

            byte[] writeBytes;
            byte[] wordBytes;
            byte[] readBytes;

            readBytes = new byte[2];

            writeBytes = new byte[] { EE_COOK_T };
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_COOK_T [" + errorDetail + "]";
                return false;
            }

            writeBytes = BitConverter.GetBytes(cookCount);
            if (!await WritePacket(writeBytes, writeCharacteristic))
            {
                errorDetail = "Error sending cookCount. [" + errorDetail + "]";
                return false;
            }

            // A zero count still sends its template byte and count word before returning.
            if (cookCount == 0 || programCookCounts == null)
                return true;

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Cooking Groups";
                statusWindow.Percent = 0;
            });

            short statusCounter = 0;
            int cookCounter = 0;

            for (short i = 0; i < programCount; ++i)
            {
                // programCookCounts is indexed in step with LoadedPrograms; null entries are
                // skipped.
                short[] cookIds = programCookCounts[i];
                if (cookIds == null)
                    continue;

                for (byte j = 0; j < cookIds.Length; j++)
                {
                    await KeepRadioAlive();

                    CookingGroup group = LoadedCookingGroups.Find(grp => grp.SmallID == cookIds[j]);

                    if (group == null)
                    {
                        errorDetail = "Unable to find id number " + cookIds[j] + " in LoadedCookingGroupsfor Program '" + LoadedPrograms[i].Name + "'.";
                        return false;
                    }

                    short nameStrLen = (byte)EnsureValidLength(group.Name);
                    if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                        ++nameStrLen;
                    short itemsLen = (short)EnsureValidLength(group.Items);
                    // Limit of 100 items, checked before the size word is written.
                    if (itemsLen > 100)
                    {
                        errorDetail = "A cooking group (" + group.Name + ") was found to contain an excessive number of items (max=" + 100 + ").";
                        return false;
                    }

                    // Each item takes seven bytes: translated id word, a zero byte, then the
                    // compressed minimum and maximum target temperatures. For example, 3 items and
                    // an 8-character name without a symbol give the base size plus 29.
                    short size = (short)(EE_COOK_T_BASE_SIZE + nameStrLen + (itemsLen * 7));
                    writeBytes = BitConverter.GetBytes(size);
                    if (!await WritePacket(writeBytes, writeCharacteristic))
                    {
                        errorDetail = "Error sending cook size. [" + errorDetail + "]";
                        return false;
                    }

                    writeBytes = new byte[size - 2];

                    wordBytes = BitConverter.GetBytes((UInt16)(++cookCounter));
                    writeBytes[0] = wordBytes[0];
                    writeBytes[1] = wordBytes[1];

                    // The item count appears here and again after the items.
                    writeBytes[2] = (byte)itemsLen;

                    // k starts at the count byte, so the first pre-increment writes the first item
                    // at offset 3.
                    int k = 2;
                    for (byte p = 0; p < itemsLen; p++)
                    {
                        // Group items hold SmallIDs; the item is found by SmallID before its
                        // ItemID is translated.
                        CookingItem item = LoadedCookingItems.Find(cItm => cItm.SmallID == group.Items[p]);

                        if (item == null)
                        {
                            // The missing id is passed to PurgeCookingItemFromCookingGroups before
                            // the load fails, and the message says so.
                            PurgeCookingItemFromCookingGroups(group.Items[p]);
                            errorDetail = "Missing CookingItem #" + group.Items[p] + " for Cooking Group " + group.Name + " (ID# " + group.SmallID + "). Purging cooking item...";
                            return false;
                        }

                        // The translation key is the item's ItemID, whereas cooling groups pass
                        // their stored id straight to translatedItemIds.
                        wordBytes = BitConverter.GetBytes(translatedItemIds[(short)item.ItemID]);
                        writeBytes[++k] = wordBytes[0];
                        writeBytes[++k] = wordBytes[1];
                        writeBytes[++k] = Convert.ToByte(0);

                        wordBytes = BitConverter.GetBytes(CompressTemp(item.MinTargetTemp));
                        writeBytes[++k] = wordBytes[0];
                        writeBytes[++k] = wordBytes[1];

                        wordBytes = BitConverter.GetBytes(CompressTemp(item.MaxTargetTemp));
                        writeBytes[++k] = wordBytes[0];
                        writeBytes[++k] = wordBytes[1];
                    }

                    // After the items come the count again, the name length, and the name,
                    // prefixed with ASCII_CODE_COOK when DownloadProcSymbols is set.
                    writeBytes[++k] = (byte)(itemsLen);
                    writeBytes[++k] = (byte)(nameStrLen);
                    string name = group.Name;
                    if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                        name = (char)ASCII_CODE_COOK + group.Name;
                    if (nameStrLen > 0)
                        Buffer.BlockCopy(Encoding.ASCII.GetBytes(name.Replace('°', (char)0x7F)), 0, writeBytes, ++k, nameStrLen);
                    k += nameStrLen;

                    wordBytes = BitConverter.GetBytes(size);
                    writeBytes[k] = wordBytes[0];
                    writeBytes[++k] = wordBytes[1];
                    if (!await WritePacket(writeBytes, writeCharacteristic))
                    {
                        errorDetail = "Error sending cook packet. [" + errorDetail + "]";
                        return false;
                    }

                    // Progress uses the same pre-increment as for cooling: the first of 5 groups
                    // shows 20.
                    parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = (double)((++statusCounter * 100) / cookCount));

                    if (!ReceiveBytes(1, out readBytes, readBuffer, READ_TIMEOUT_LONG) || readBytes[0] != ACK)
                    {
                        errorDetail = "Problem loading cooking group '" + group.Name + "'.  " +
                            "No ACK: " + readBytes[0] + ". ProgCounter: " + i + ". GroupCounter: " + j;
                        return false;
                    }
                }
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                return statusWindow.Percent = 100;
            });

            // As with cooling, this is checked only after all records are acknowledged; the total
            // must equal the cookCount sent at the start.
            if (cookCounter != cookCount)
            {
                errorDetail = "The number of cooking groups loaded did not coincide with the number of IDs loaded in programs.";
                return false;
            }

            return true;
        }
    }
}
