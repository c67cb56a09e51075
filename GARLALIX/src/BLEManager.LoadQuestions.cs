/*
 * Uploads checklist items, temperature zones, two fixed text blocks and the user list to a device
 * over a Bluetooth LE GATT characteristic, one record per packet with a one-byte ACK awaited after
 * each. Every loader first writes a type or command byte and usually a count, then loops over its
 * records, sends each body, and updates the status window through the parent window's dispatcher.
 * LoadQuestions resets questionZones, and LoadQuestionZones sends whatever that list holds, so the
 * zone upload has to follow the question upload. Failures return false with the reason in
 * errorDetail. An unresolved conditional-question id throws instead.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using BRADEVAN;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Buffer = System.Buffer;

namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Sends every item of LoadedQuestions in order: for each item a two-byte size, then a body
        /// of size-2 bytes that ends with the size again, then waits for an ACK. Items that carry a
        /// comment may have their Question text shortened in place, and the change stays on the
        /// loaded items.
        /// </summary>
        public async Task<bool> LoadQuestions(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // Invoke runs the lambda synchronously on the UI thread, which owns the status window,
            // so the status is shown before any packet goes out.
            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Questions";
                statusWindow.Percent = 0;
            });
            List<ChecklistItem> items = LoadedQuestions;
            short itemsCount = (short)items.Count;
            // Emptied on every run; the 100 is only an initial capacity. LoadQuestionZones later
            // sends exactly what this list holds.
            questionZones = new List<Zone>(100);
            
            byte[] dataBuffer = new byte[] { EE_QUES_T };
            byte[] responseBuf;
            // Scratch array for two-byte values; every BitConverter.GetBytes call below replaces
            // it with a fresh two-byte array.
            byte[] uint16Convert = new byte[2];

            //Send template type
            if (!(await WritePacket(dataBuffer, writeCharacteristic)))
            {
                errorDetail = "Error sending template type EE_QUES_T [" + errorDetail + "]";
                return false;
            }

            //Send template questions count
            uint16Convert = BitConverter.GetBytes(itemsCount);
            // The count follows the type byte as two bytes in BitConverter's byte order, the order
            // used for every multi-byte field here.
            if (!(await WritePacket(uint16Convert, writeCharacteristic)))
            {
                errorDetail = "Error sending checklist items count. [" + errorDetail + "]";
                return false;
            }

            for (short i = 0; i < itemsCount; i++)
            {
                await KeepRadioAlive();

                //Get the name length
                byte nameStrLen = (byte)EnsureValidLength(items[i].Name);

                //Get the answer index
                int answerIndex = items[i].AnswerIndex;

                // A name prefix of "|!|", "|!!|", "|!!!|" or "|!!!!|" adds 100, 110, 120 or 130 to
                // the answer index and is stripped from both the text and nameStrLen. The prefixes
                // cannot shadow one another because the third character differs. Example:
                // "|!!|Fryer" with AnswerIndex 2 gives answerIndex 112 and name "Fryer".
                string questionName = items[i].Name;
                if (questionName.StartsWith("|!|"))
                {
                    answerIndex += 100;
                    questionName = questionName.Substring(3);
                    nameStrLen -= 3;
                }
                else if (questionName.StartsWith("|!!|"))
                {
                    answerIndex += 110;
                    questionName = questionName.Substring(4);
                    nameStrLen -= 4;
                }
                else if (questionName.StartsWith("|!!!|"))
                {
                    answerIndex += 120;
                    questionName = questionName.Substring(5);
                    nameStrLen -= 5;
                }
                else if (questionName.StartsWith("|!!!!|"))
                {
                    answerIndex += 130;
                    questionName = questionName.Substring(6);
                    nameStrLen -= 6;
                }

                //Get the comment length
                byte commentLen = (!string.IsNullOrWhiteSpace(items[i].Comment) ? (byte)(EnsureValidDirectiveLength(items[i].Comment)) : (byte)0);
                int pxLen;
                // With a comment, an over-long question keeps pxLen-1 characters plus a space,
                // ending exactly pxLen long. Example: pxLen 20 and a 30-character question leave
                // the first 19 characters and a trailing space.
                if (commentLen > 0)
                {
                    //Truncate the question text to the allowed pixel length if we have a comment since the device's LCD is small
                    pxLen = EnsureValidPixelLength(items[i].Question);
                    if (items[i].Question.Length > pxLen)
                    {
                        items[i].Question = string.Format("{0} ", items[i].Question.Substring(0, pxLen - 1));
                    }
                }
                // With a comment, the length covers the question plus the five characters "MORE"
                // and 0x16 that are appended when the text is copied.
                byte questionLen = (byte)(commentLen > 0 ? EnsureValidDirectiveLength(items[i].Question + "MORE\x16") : EnsureValidDirectiveLength(items[i].Question)); //Get question length (including "MORE" string length and length of 0x16 length byte)
                // A zero length rejects the whole upload at this item, before its size packet is
                // sent.
                if (questionLen <= 00)
                {
                    errorDetail = "A checklist item (" + items[i].Name + ") was found with no question text.";
                    return false;
                }
                // Only MultipleSelect is range-checked to 1..10. The packet has room for exactly
                // ten answers, matching the ten-slot aLengths and aPtrs arrays.
                byte numAnswers = (byte)items[i].AnswerPool.Length;
                if (items[i].AnswerType == QuestionType.MultipleSelect) //MultipleSelect
                {
                    if (numAnswers < 01 || numAnswers > 10)
                    {
                        errorDetail = "Encountered an invalid number of answers (" + numAnswers + ") for question '" + items[i].Name + "'.";
                        return false;
                    }
                }
                //Get the answer length(s)
                byte[] aLengths = new byte[10];
                for (int a = 0; a < numAnswers; a++)
                {
                    if (items[i].AnswerType == QuestionType.InformationLink) //InformationLink
                    {
                        // The extra byte holds the 0x17 marker that is written in front of each
                        // InformationLink answer string below.
                        aLengths[a] = (byte)(items[i].AnswerPool[a].Length + 1); //+1 is an attempt to ensure this doesn't turn the answer into an instruction text
                    }
                    else
                    {
                        aLengths[a] = (byte)(items[i].AnswerPool[a].Length);
                    }
                }
                // Units text is sent only for the two numeric types and is capped at 10 bytes.
                byte unitsStrLen = (items[i].AnswerType == QuestionType.LargeNumeric || items[i].AnswerType == QuestionType.SmallNumeric) ? (byte)(EnsureValidLength(items[i].NumericUnits) > 10 ? 10 : EnsureValidLength(items[i].NumericUnits)) : (byte)0;

                //Add up the sizes to get the total
                short size = (short)(31 + nameStrLen + questionLen + commentLen + aLengths[0] + aLengths[1] + aLengths[2] + aLengths[3] + aLengths[4] + aLengths[5] + aLengths[6] + aLengths[7] + aLengths[8] + aLengths[9] + numAnswers);
                size += (short)(6 + unitsStrLen + 20);
                uint16Convert = BitConverter.GetBytes(size);
                //send checklist item packet size
                if (!(await WritePacket(uint16Convert, writeCharacteristic)))
                {
                    errorDetail = "Error sending checklist item size. [" + errorDetail + "]";
                    return false;
                }
                // From here j is the index of the last byte written, which is why each write uses
                // ++j.
                dataBuffer = new byte[size - 2];
                int j = 0;
                uint16Convert = BitConverter.GetBytes((short)(i + 1));
                dataBuffer[j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];
                // Type byte, raised by 100 when AlertUser is set.
                dataBuffer[++j] = Convert.ToByte(items[i].AlertUser ? (byte)(items[i].AnswerType + 100) : (byte)items[i].AnswerType);
                // Convert.ToByte throws OverflowException if the prefix offset pushes the answer
                // index past 255.
                dataBuffer[++j] = Convert.ToByte(answerIndex);
                // For Temperature questions the zone id replaces the numeric-minimum field.
                if (items[i].AnswerType == QuestionType.Temperature)
                {
                    uint16Convert = BitConverter.GetBytes(GetQuestionZoneId(items[i])); //zone
                }
                else
                {
                    uint16Convert = BitConverter.GetBytes(items[i].NumericMin); //numeric min/answers pass
                }
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];
                uint16Convert = BitConverter.GetBytes(items[i].NumericMax); //numeric max
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];
                // The answer count is raised by 100 to flag LogAnswer.
                dataBuffer[++j] = Convert.ToByte(items[i].LogAnswer ? numAnswers + 100 : numAnswers);
                short[] aPtrs = new short[10];
                // Pointers are counted from the start of the two-byte size field, so they equal
                // the body index plus 2. With the example above, aPtrs[0] is 55+5+10 = 70, while
                // that length byte sits at body index 68.
                aPtrs[0] = (short)(27 + nameStrLen + questionLen + 2); //offset to the first answer string length byte
                aPtrs[0] += (short)(4 + 1 + unitsStrLen + 1 + commentLen + 20);

                //offset to the second answer string length byte
                aPtrs[1] = (aLengths[01] > 00 ? (short)(aPtrs[0] + aLengths[00] + 1) : (short)00);

                //offset to the third answer string length byte
                aPtrs[2] = (aLengths[02] > 00 ? (short)(aPtrs[1] + aLengths[01] + 1) : (short)00);

                //offset to the fourth answer string length byte
                aPtrs[3] = (aLengths[03] > 00 ? (short)(aPtrs[2] + aLengths[02] + 1) : (short)00);

                //offset to the fifth answer string length byte
                aPtrs[4] = (aLengths[04] > 00 ? (short)(aPtrs[3] + aLengths[03] + 1) : (short)00);

                //offset to the sixth answer string length byte
                aPtrs[5] = (aLengths[05] > 00 ? (short)(aPtrs[4] + aLengths[04] + 1) : (short)00);

                //offset to the seventh answer string length byte
                aPtrs[6] = (aLengths[06] > 00 ? (short)(aPtrs[5] + aLengths[05] + 1) : (short)00);

                //offset to the eigth answer string length byte
                aPtrs[7] = (aLengths[07] > 00 ? (short)(aPtrs[6] + aLengths[06] + 1) : (short)00);

                //offset to the ninth answer string length byte
                aPtrs[8] = (aLengths[08] > 00 ? (short)(aPtrs[7] + aLengths[07] + 1) : (short)00);

                //offset to the tenth answer string length byte
                aPtrs[9] = (aLengths[09] > 00 ? (short)(aPtrs[8] + aLengths[08] + 1) : (short)00);

                //pointer to first answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[0]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to second answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[1]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to third answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[2]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to fourth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[3]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to fifth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[4]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to sixth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[5]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to seventh answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[6]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to eigth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[7]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to ninth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[8]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //pointer to tenth answer string
                uint16Convert = BitConverter.GetBytes(aPtrs[9]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //conditional questions
                int cqIdx = 0;
                // Each conditional question id is mapped through translatedQuestionIds to the id
                // the device uses. At most ten fit in the twenty-byte area that follows.
                while (cqIdx < items[i].ConditionalQuestions.Length)
                {
                    if (translatedQuestionIds.ContainsKey(items[i].ConditionalQuestions[cqIdx]))
                    {
                        uint16Convert = BitConverter.GetBytes(translatedQuestionIds[items[i].ConditionalQuestions[cqIdx]]);
                        dataBuffer[++j] = uint16Convert[0];
                        dataBuffer[++j] = uint16Convert[1];
                    }
                    else
                    {
                        // The lookup only adds the other question's name to the trace log entry.
                        ChecklistItem conditionalItem = Repository.Instance.ChecklistItems.FirstOrDefault(ci => ci.SmallID == items[i].ConditionalQuestions[cqIdx]);
                        string conditionalName = conditionalItem != null ? conditionalItem.Name : null;
                        App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + " – No key found in translatedQuestionIds for id " + items[i].ConditionalQuestions[cqIdx] + " (" + conditionalName + ") for conditionalQuestion of Question '" + items[i].Name + "' (id=" + items[i].SmallID + ").");
                        // This is an exception, not a false return, so callers must catch it;
                        // nothing more is sent for the item.
                        throw new KeyNotFoundException();
                    }
                    cqIdx++;
                }
                // Unused conditional slots are filled with zero ids so the area is always twenty
                // bytes.
                while (cqIdx < 10)
                {
                    uint16Convert = BitConverter.GetBytes((short)0);
                    dataBuffer[++j] = uint16Convert[0];
                    dataBuffer[++j] = uint16Convert[1];
                    cqIdx++;
                }

                // The name length goes right after the conditional ids. The ++j below then moves j
                // onto the first free byte, and from here on j is the next index to write rather
                // than the last one written.
                dataBuffer[++j] = nameStrLen;
                ++j;

                //write item name
                if (nameStrLen > 00)
                {
                    // '°' is swapped for byte 127 before ASCII encoding, and Encoding.ASCII turns
                    // any other non-ASCII character into '?'. Only nameStrLen bytes are copied, so
                    // the encoded text must be at least that long.
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(questionName.Replace('°', (char)127)), 0, dataBuffer, j, nameStrLen);
                }
                j += nameStrLen;

                //write question
                dataBuffer[j] = questionLen;
                // Both length bytes come before the question text, and the comment follows the
                // question.
                dataBuffer[++j] = commentLen;
                string msgAppend = null;
                // Unlike commentLen, this tests only for null. For a whitespace-only comment the
                // suffix is still appended, but the copy below stops at questionLen, which
                // excludes it.
                if (items[i].Comment != null)
                {
                    msgAppend = "MORE\x16";
                }
                ++j;
                if (questionLen > 00)
                {
                    // TranslateSpecialChars is applied before encoding; exactly questionLen bytes
                    // land in the buffer.
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(TranslateSpecialChars(items[i].Question) + msgAppend), 0, dataBuffer, j, questionLen);
                }
                j += questionLen;

                //write comment
                if (commentLen > 00)
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(TranslateSpecialChars(items[i].Comment)), 0, dataBuffer, j, commentLen);
                }
                j += commentLen;

                //write units
                dataBuffer[j] = unitsStrLen;
                ++j;
                if (unitsStrLen > 00)
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes((items[i].NumericUnits).Replace('°', (char)127)), 0, dataBuffer, j, unitsStrLen);
                }
                j += unitsStrLen;

                // Each answer is a length byte followed by its text, in pool order, at the offsets
                // the pointers above computed.
                for (int z = 0; z < numAnswers; z++) //write answer strings
                {
                    dataBuffer[j] = aLengths[z];
                    ++j;
                    if (items[i].AnswerType == QuestionType.InformationLink)
                    {
                        // The 0x17 marker takes the byte added to this answer's length earlier.
                        Buffer.BlockCopy(Encoding.ASCII.GetBytes("\x17" + items[i].AnswerPool[z].Replace('°', (char)127)), 0, dataBuffer, j, aLengths[z]);
                    }
                    else
                    {
                        Buffer.BlockCopy(Encoding.ASCII.GetBytes(items[i].AnswerPool[z].Replace('°', (char)127)), 0, dataBuffer, j, aLengths[z]); //write answer string
                    }
                    j += aLengths[z];
                }
                // The record ends with the same size value that was sent before it, in the body's
                // last two bytes.
                uint16Convert = BitConverter.GetBytes(size);
                dataBuffer[j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                //send checklist item packet
                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending checklist item " + items[i].Name + ". [" + errorDetail + "]";
                    return false;
                }

                // Invoke is synchronous, so the captured loop variable still holds this item's
                // index. Integer division with 3 items shows 33, 66, 100.
                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = ((i + 1) * 100) / itemsCount);
                // Waits up to READ_TIMEOUT_LONG for one byte and needs it to be ACK before the
                // next item is sent.
                if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
                {
                    errorDetail = "Problem loading checklist item '" + items[i].Name + "'.  ";
                    errorDetail += "No ACK: " + responseBuf[0] + ". Counter: " + i;
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);
            return true;
        }

        /// <summary>
        /// Sends each collected zone as a fixed-layout record: one size byte, then size-1 body
        /// bytes that end with the size again. With an empty questionZones it returns true at once
        /// and sends nothing, not even the type byte.
        /// </summary>
        public async Task<bool> LoadQuestionZones(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            byte[] dataBuffer;
            byte[] responseBuf;
            byte[] uint16Convert = new byte[2];
            // The zone count is sent as an unsigned two-byte value, unlike the signed item count.
            ushort zonesCount = (ushort)questionZones.Count;
            if (zonesCount == 0)
            {
                return true;
            }

            // Send template type
            dataBuffer = new byte[] { EE_QUESZONE_T };
            if (!(await WritePacket(dataBuffer, writeCharacteristic)))
            {
                errorDetail = "Error sending template type EE_QUESZONE_T [" + errorDetail + "]";
                return false;
            }

            // Send question zone count
            uint16Convert = BitConverter.GetBytes(zonesCount);
            if (!(await WritePacket(uint16Convert, writeCharacteristic)))
            {
                errorDetail = "Error sending question zone count. [" + errorDetail + "]";
                return false;
            }

            parentWindow.Dispatcher.Invoke(() => 
            {
                statusWindow.Status = "Downloading Checklist Zones";
                statusWindow.Percent = 0;
            });

            for (ushort i = 0; i < zonesCount; i++)
            {
                await KeepRadioAlive();

                bool allowUndo = questionZones[i].AllowUndoOpt;
                // 32 bytes, or 36 when undo is allowed, because each of the two option lists then
                // carries one more two-byte id.
                short size = (short)(allowUndo ? 36 : 32);
                dataBuffer = new byte[] { (byte)size };
                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending question zone size. [" + errorDetail + "]";
                    return false;
                }

                // Body layout: id, two zero bytes, compressed min and max temperature, two option
                // lists, twelve zero bytes and a size byte. That is 31 bytes, or 35 with undo.
                dataBuffer = new byte[size - 1];
                uint16Convert = BitConverter.GetBytes(questionZones[i].SmallID);
                dataBuffer[0] = uint16Convert[0];
                dataBuffer[1] = uint16Convert[1];
                dataBuffer[2] = 0;
                dataBuffer[3] = 0;

                // CompressTemp packs each temperature limit into the two-byte field.
                uint16Convert = BitConverter.GetBytes(CompressTemp(questionZones[i].Level0TempMin));
                dataBuffer[4] = uint16Convert[0];
                dataBuffer[5] = uint16Convert[1];
                uint16Convert = BitConverter.GetBytes(CompressTemp(questionZones[i].Level0TempMax));
                dataBuffer[6] = uint16Convert[0];
                dataBuffer[7] = uint16Convert[1];

                // Option list: a count of 2 or 3, then translatedCorrOptIds[1], [2] only with
                // undo, then [0]. The same list is written twice.
                dataBuffer[8] = allowUndo ? (byte)3 : (byte)2;
                uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[1]);
                dataBuffer[9] = uint16Convert[0];
                dataBuffer[10] = uint16Convert[1];

                // j marks the last byte written, so the next write goes to index 11.
                int j = 10;
                if (allowUndo)
                {
                    uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[2]);
                    dataBuffer[++j] = uint16Convert[0];
                    dataBuffer[++j] = uint16Convert[1];
                }

                uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[0]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                dataBuffer[++j] = allowUndo ? (byte)3 : (byte)2;
                uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[1]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                if (allowUndo)
                {
                    uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[2]);
                    dataBuffer[++j] = uint16Convert[0];
                    dataBuffer[++j] = uint16Convert[1];
                }

                uint16Convert = BitConverter.GetBytes(translatedCorrOptIds[0]);
                dataBuffer[++j] = uint16Convert[0];
                dataBuffer[++j] = uint16Convert[1];

                // Twelve zero bytes fill the record out to its fixed length.
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;
                dataBuffer[++j] = 0;

                // The last body byte repeats the size sent first.
                dataBuffer[++j] = (byte)size;
                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending question zone packet. [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = ((i + 1) * 100) / zonesCount);

                // Wait for ACK
                if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
                {
                    errorDetail = "Problem loading internal question zone " + questionZones[i].SmallID + "'.  ";
                    errorDetail += "No ACK: " + responseBuf[0] + ". Counter: " + i;
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);
            return true;
        }

        /// <summary>
        /// Sends the single-line string table as 32-byte zero-padded packets, one per string, with
        /// no count or size packets. stringsCount is fixed at 1, so only eeSlsArr[0] is sent.
        /// </summary>
        public async Task<bool> LoadSingleLineStrs(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            byte[] dataBuffer;
            byte[] responseBuf;
            short stringsCount = 1;

            // Send template type
            dataBuffer = new byte[] { EE_SINGLE_LINE_STRS };
            if (!(await WritePacket(dataBuffer, writeCharacteristic)))
            {
                errorDetail = "Error sending template type EE_SINGLE_LINE_STRS [" + errorDetail + "]";
                return false;
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Configuration";
                statusWindow.Percent = 0;
            });

            // One 32-byte buffer is reused for every string, so the padding loop also clears text
            // left by a longer earlier string.
            dataBuffer = new byte[32];
            for (short i = 0; i < stringsCount; i++)
            {
                // Copies Length bytes, one per character under ASCII. A string longer than 32
                // characters would not fit the buffer.
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(eeSlsArr[i].Replace('°', (char)127)), 0, dataBuffer, 0, eeSlsArr[i].Length);
                for (byte j = (byte)eeSlsArr[i].Length; j < 32; j++)
                {
                    dataBuffer[j] = 0;
                }

                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending single line string. Counter: " + i + " [" + errorDetail + "]";
                    return false;
                }

                // With one string this goes straight from 0 to 100.
                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = ((i + 1) * 100) / stringsCount);

                // Wait for ACK
                if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
                {
                    errorDetail = "Problem loading single-line string '" + eeSlsArr[i] + "'.  ";
                    errorDetail += "No ACK: " + responseBuf[0] + ". Counter: " + i;
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);
            return true;
        }

        /// <summary>
        /// Same exchange as LoadSingleLineStrs, but each string goes in a 128-byte zero-padded
        /// packet. Only eeMlsArr[0] is sent because stringsCount is 1.
        /// </summary>
        public async Task<bool> LoadMultiLineStrs(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            byte[] dataBuffer;
            byte[] responseBuf;
            short stringsCount = 1;

            // Send template type
            dataBuffer = new byte[] { EE_MULTI_LINE_STRS };
            if (!(await WritePacket(dataBuffer, writeCharacteristic)))
            {
                errorDetail = "Error sending template type EE_MULTI_LINE_STRS [" + errorDetail + "]";
                return false;
            }

            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Constants";
                statusWindow.Percent = 0;
            });

            dataBuffer = new byte[128];
            for (short i = 0; i < stringsCount; i++)
            {
                // The string must be at most 128 characters. The loop below zeroes every byte
                // after it.
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(eeMlsArr[i].Replace('°', (char)127)), 0, dataBuffer, 0, eeMlsArr[i].Length);
                for (byte j = (byte)eeMlsArr[i].Length; j < 128; j++)
                {
                    dataBuffer[j] = 0;
                }

                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending multi line string. Counter: " + i + " [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = ((i + 1) * 100) / stringsCount);

                // Wait for ACK
                if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
                {
                    errorDetail = "Problem loading multi-line string '" + eeMlsArr[i] + "'.  ";
                    errorDetail += "No ACK: " + responseBuf[0] + ". Counter: " + i;
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);
            return true;
        }

        /// <summary>
        /// Unlike the template loaders, this one opens with CMD_LOAD_USERS and needs an ACK for it,
        /// and closes with CMD_END_USERS and a second ACK. The parameters default to null but are
        /// passed straight to WritePacket and ReceiveBytes.
        /// </summary>
        public async Task<bool> LoadUsers(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
        {
            parentWindow.Dispatcher.Invoke(() =>
            {
                statusWindow.Status = "Downloading Users";
                statusWindow.Percent = 0;
            });
            // Takes a snapshot of the repository's users, so the count and the indexing below
            // agree for the whole loop.
            List<User> users = Repository.Instance.Users.ToList();
            ushort userCount = (ushort)users.Count;
            byte[] dataBuffer, responseBuf;
            byte[] uint16Convert = new byte[2];

            // The limit is checked before anything is sent, so an oversize list leaves the device
            // untouched.
            if (userCount > 250)
            {
                errorDetail = "The maximum number of users (" + 250 + ") has been exceeded.";
                return false;
            }

            byte[] cmdCodeSequence = new byte[] { CMD_LOAD_USERS };
            if (!(await WritePacket(cmdCodeSequence, writeCharacteristic)))
            {
                errorDetail = "Error sending CMD_LOAD_USERS [" + errorDetail + "]";
                return false;
            }
            if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
            {
                errorDetail = "Did not receive ACK after sending CMD_LOAD_USERS. [" + errorDetail + "]";
                return false;
            }

            // Send users count
            uint16Convert = BitConverter.GetBytes(userCount);
            if (!(await WritePacket(uint16Convert, writeCharacteristic)))
            {
                errorDetail = "Error sending user count. [" + errorDetail + "]";
                return false;
            }

            for (ushort i = 0; i < userCount; i++)
            {
                await KeepRadioAlive();

                byte nameStrLen = (byte)EnsureValidLength(users[i].Name);
                // The size byte counts itself plus the body. Example: a 3-byte name gives size 18
                // and a 17-byte body, with the name at indexes 13 to 15 and the size at 16.
                byte size = (byte)(15 + nameStrLen);
                dataBuffer = new byte[] { size };
                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending user packet size. [" + errorDetail + "]";
                    return false;
                }

                dataBuffer = new byte[size - 1];
                uint16Convert = BitConverter.GetBytes(users[i].SmallID);
                dataBuffer[0] = uint16Convert[0];
                dataBuffer[1] = uint16Convert[1];
                // Access level is truncated to one byte.
                dataBuffer[2] = (byte)users[i].AccessLevelID;

                // The decoded PIN goes out as two bytes.
                uint16Convert = BitConverter.GetBytes(users[i].GetDecodedPin());
                dataBuffer[3] = uint16Convert[0];
                dataBuffer[4] = uint16Convert[1];

                dataBuffer[5] = 0; //number of failures

                DateTime resetDate = users[i].LastPinReset;
                // The year is sent as an offset from 2000. Convert.ToByte throws if LastPinReset
                // falls outside years 2000 to 2255.
                byte resetIndicator = Convert.ToByte(resetDate.Year - 2000); //offset from 2000
                dataBuffer[6] = resetIndicator;
                dataBuffer[7] = Convert.ToByte(resetDate.Month);
                dataBuffer[8] = Convert.ToByte(resetDate.Day);
                dataBuffer[9] = Convert.ToByte(resetDate.Hour);
                dataBuffer[10] = Convert.ToByte(resetDate.Minute);
                dataBuffer[11] = Convert.ToByte(resetDate.Second); //PIN checking

                dataBuffer[12] = nameStrLen;
                if (nameStrLen > 0)
                {
                    // Only nameStrLen bytes of the encoded name are copied, starting right after
                    // its length byte at index 12.
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(users[i].Name.Replace('°', (char)127)), 0, dataBuffer, 13, nameStrLen);
                }
                // size-2 is the last index of the size-1 byte body.
                dataBuffer[size - 2] = size; //End of packet length indicator

                if (!(await WritePacket(dataBuffer, writeCharacteristic)))
                {
                    errorDetail = "Error sending user packet. [" + errorDetail + "]";
                    return false;
                }

                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = ((i + 1) * 100) / userCount);

                // Wait for ACK
                if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
                {
                    errorDetail = "Problem loading user '" + users[i].Name + "'.  ";
                    errorDetail += "No ACK: " + responseBuf[0] + ". Counter: " + i;
                    return false;
                }
            }

            // Unique command for end of users
            cmdCodeSequence[0] = CMD_END_USERS;
            if (!(await WritePacket(cmdCodeSequence, writeCharacteristic)))
            {
                errorDetail = "Error sending CMD_END_USERS [" + errorDetail + "]";
                return false;
            }
            // The end marker must also be ACKed before the upload counts as complete.
            if (!ReceiveBytes(1, out responseBuf, readBuffer, READ_TIMEOUT_LONG) || responseBuf[0] != ACK)
            {
                errorDetail = "Did not receive CMD_END_USERS ACK.";
                return false;
            }

            // Only reached when every step succeeded, so the result is always true here.
            bool success = true;
            parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100);

            return success;
        }
    }
}
