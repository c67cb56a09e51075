/*
 * Pulls recorded events from a Bluetooth handheld over a byte-level request/response protocol,
 * either one record at a time (UploadOneRecord) or as a single bulk transfer (UploadAllData). Both
 * entry points reset the per-upload fields they share with the packet parsers, read a one-byte
 * data type code, and hand off to a parser for that type; the temp parser, GetTempPacket, reads
 * the rest of the packet, builds a TTEvent and appends it to tempDataToStore. After the packets
 * are read, the entry point checks a trailing sequence or ACK handshake, calls StoreData,
 * acknowledges the handheld, raises any warning boxes through the parent window's dispatcher, and
 * saves the configuration if a parser marked it dirty. The parsers depend on that order, because
 * they read currentUnit, the duplicate flags and the lists that the caller has just set up.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Provides access to the Temp-Taker handheld units via Bluetooth.
    /// </summary>
    public partial class BLEManager
    {
        #region Reading and Storing

        /// <summary>
        /// Reads one record laid out as packet ID, type byte, typed packet, then a six-byte
        /// trailer, stores it and echoes the packet ID back with ACK. Any timeout, unknown type
        /// code, bad trailer or store failure returns false with errorDetail set, and no ACK is
        /// sent in those cases.
        /// </summary>
        public async Task<bool> UploadOneRecord()
        {
            bool success = false;
            // These flags and counters are fields shared with GetTempPacket, so they must be
            // cleared before each record; if left set, GetTempPacket would keep using the
            // alternate event-number scheme chosen during an earlier upload.
            configIsDirty = duplicateEventNumFound = twiceDuplicate = false;
            tempEventCount = chklstEventCount = 0;
            // Fresh lists on each call mean StoreData and the SFTP queue only see the events from
            // this one record.
            tempDataToStore = new List<TTEvent>();
            secDataToStore = new List<SecurityEvent>();

            // This single-record path passes a timeout of 500 to every read, while the bulk path
            // uses READ_TIMEOUT_LONG.
            success = ReceiveBytes(1, out byte[] readBytes, null, 500);
            if (!success)
            {
                errorDetail = "Timeout waiting for PacketID";
                return success;
            }
            // Kept so the final ACK can echo the same ID back to the handheld.
            var packetID = readBytes[0];

            // The type byte decides which parser reads the variable-length body that follows.
            success = ReceiveBytes(1, out readBytes, null, 500); // DataTypeCode
            if (!success)
            {
                errorDetail = "Timeout waiting for DataTypeCode";
                return success;
            }
            // 1 = Temp, 2 = ChkLst, 3 = Security
            else if (readBytes[0] == EE_TEMP_DATA)
            {
                // GetTempPacket reads the whole variable-length temp packet; its own errorDetail
                // is appended after this method's prefix, so the caller sees both messages.
                if (!GetTempPacket(500))
                {
                    // Error
                    errorDetail = "Error occurred while reading temp packet.\n" + errorDetail;
                    return false;
                }
                // Counted only after a successful parse. If GetTempPacket found an exact duplicate
                // it has already decremented TotalEvents, so this increment brings the count back
                // to where it was.
                currentUnit.TotalEvents++;
            }
            else if (readBytes[0] == EE_CHKLST_DATA)
            {
                // A checklist parse failure is tolerated while duplicateEventNumFound is set; in
                // that case the record still counts toward TotalEvents and goes on to the trailer
                // check.
                if (!GetChkLstPacket(500) && !duplicateEventNumFound)
                {
                    // Error
                    errorDetail = "Error occurred getting checklist packet.\n" + errorDetail;
                    return false;
                }
                currentUnit.TotalEvents++;
            }
            else if (readBytes[0] == EE_SECURITY_DATA)
            {
                // Security packets are parsed but are not added to TotalEvents.
                if (!GetSecurityPacket(500))
                {
                    // Error
                    errorDetail = "Error occurred getting security packet.\n" + errorDetail;
                    return false;
                }
            }
            else
            {
                // An unknown type code leaves the rest of the packet unread, so the input is
                // purged before returning to keep the next read aligned.
                PurgeWithWait(null, 500);
                errorDetail = "Received invalid DataTypeCode: " + readBytes[0];
                return false;
            }
            // The trailer is 85 ('U'), the four ATC_SEQUENCE bytes, then 85 again. This is the
            // same shape that MatchesSequence checks when given 85 as the request code.
            success = ReceiveBytes(6, out readBytes, null, 500);
            if (!success)
            {
                errorDetail = "Problem reading <U> Sequence.";
                // A timeout here comes after the record was parsed but before it was stored, so
                // nothing from this record is saved.
                return success;
            }
            else if (readBytes[0] != 85 || readBytes[1] != ATC_SEQUENCE[0] || readBytes[2] != ATC_SEQUENCE[1]
                || readBytes[3] != ATC_SEQUENCE[2] || readBytes[4] != ATC_SEQUENCE[3]
                || readBytes[5] != 85) // Not '<U>' x 2
            {
                // Purged for the same reason as an unknown type code: the stream position can no
                // longer be trusted.
                PurgeWithWait(null, 500);
                errorDetail = "Did not receive final <U> sequence.";
                return false;
            }
            // Alert user of duplicate event id
            // Duplicate event IDs can be found when two different events are recorded
            // at seemingly the same time on the same unit. This almost always happens
            // after a handheld is reset.
            if (duplicateEventNumFound)
            {
                // Raised after the trailer is verified. InvokeAsync queues the box on the UI
                // thread, so the upload does not wait for the user to close it.
                string msg = "WARNING\nTemp-Taker® has encountered data with duplicate "
                        + "event numbers. This may occur after a device reset or if the date/time "
                        + "is inaccurate on one or more computers used to connect with the handheld "
                        + "device. Please verify that all computers connecting to the Temp-Taker® "
                        + "have their date/time set accurately. Otherwise, some data loss may occur.";
                // A window name that includes the serial number lets IsWindowOpen suppress repeat
                // boxes for the same unit while still allowing one box per unit.
                var wndName = AMB_DUP_ID_WARNING + currentUnitSerialNum;
                parentWindow.Dispatcher.InvokeAsync(() => {
                    if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                        AutoMessageBox.Show(msg, "Temp-Taker® – Duplicate Event Numbers", AutoMessageBoxButton.OK,
                            AutoMessageBoxImage.Exclamation, wndName, 0);
                });
            }

            // Store Data & ACK
            if (StoreData() || duplicateDataException)
            {
                // The ACK message is 'U', the packet ID read at the start, then ACK. It is also
                // sent when StoreData fails but duplicateDataException is set, so the record is
                // acknowledged even though it was not stored.
                byte[] cmdCodeSequence = new byte[] { 85, packetID, ACK };
                // SendBareBytes is used here, while the bulk path sends its ACKs through
                // WritePacket.
                success = await SendBareBytes(cmdCodeSequence);
                if (!success)
                {
                    errorDetail = "Error sending final ACK sequence. [" + errorDetail + "]";
                    return success;
                }
                else if (duplicateDataException)
                {
                    // Error box for the duplicateDataException case; the text includes the error
                    // log path from App.
                    string msg = "WARNING\nA serious error has occurred. Please call VELTADOR Tech "
                            + "Support at 555-555-0100 and send the following file for analysis:\n\n"
                            + App.ErrorLogPath + App.HiddenFolderNote;
                    var wndName = AMB_DUP_ID_EXCEPTION + currentUnitSerialNum;
                    parentWindow.Dispatcher.InvokeAsync(() => {
                        if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                            AutoMessageBox.Show(msg, "Temp-Taker® – Duplicate Event IDs", AutoMessageBoxButton.OK,
                            AutoMessageBoxImage.Exclamation, wndName, 0);
                    });
                }
                else
                {
                    // In this path the demo record count rises only in demo mode; the bulk path
                    // increments it for every temp or checklist packet.
                    if (Repository.Instance.GlobalSettings.IsDemoMode)
                        demoRecordCount++;

                    // Temp events go onto MainWindow.DataForSftp only after a successful store and
                    // ACK, and only when SFTP or the cloud registration is enabled.
                    if ((Repository.Instance.GlobalSettings.SftpEnabled
                        || Repository.Instance.GlobalSettings.TempCloudRegistered)
                        && this.tempDataToStore.Count > 0)
                        MainWindow.DataForSftp.AddRange(tempDataToStore);
                }
            }
            else
                return false;

            // GetTempPacket may lower OldestRecordDate while parsing. The configuration is written
            // once here, after storing, rather than once per packet.
            if (configIsDirty)
            {
                Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
                configIsDirty = false;
            }
            // Reaching this point means the record was acknowledged, including on the
            // duplicateDataException path.
            return true;
        }

        /// <summary>
        /// Returns true when data is requestCode, the four ATC_SEQUENCE bytes, then requestCode
        /// again. The array must hold at least six bytes or the indexing throws.
        /// </summary>
        private bool MatchesSequence(byte[] data, byte requestCode)
        {
            if (data[0] == requestCode && data[1] == ATC_SEQUENCE[0] && data[2] == ATC_SEQUENCE[1]
                && data[3] == ATC_SEQUENCE[2] && data[4] == ATC_SEQUENCE[3] && data[5] == requestCode)
                return true;
            return false;
        }

        /// <summary>
        /// Bulk upload: sends CMD_GET_DATA, expects an ACK and a 32-bit total byte count, then
        /// loops over packets until a type byte other than temp, checklist or security arrives; the
        /// loop consumes that final byte. It then sends an ACK, waits for the handheld's ACK,
        /// stores everything in one StoreData call, and sends a second ACK on success or NACK on
        /// failure.
        /// </summary>
        public async Task<bool> UploadAllData(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            bool success = false;
            // One-byte buffer reused for every command this method writes; later its single byte
            // is overwritten with ACK or NACK.
            byte[] cmdCodeSequence = new byte[] { CMD_GET_DATA };
            int bytesProcessed = 0;
            // Resets the duplicate flags shared with GetTempPacket. The data lists are recreated
            // once the total size is known.
            configIsDirty = duplicateEventNumFound = twiceDuplicate = false;

            // Determine if GUI is currently locked
            bool isGuiLockedInSession = false;
            // Invoke runs synchronously on the UI thread, so isGuiLockedInSession is settled
            // before the transfer starts. statusWindow is updated with progress only if it was
            // visible at this moment.
            parentWindow.Dispatcher.Invoke(() =>
            {
                if (statusWindow != null && statusWindow.IsVisible)
                    isGuiLockedInSession = true;
            });

            success = await WritePacket(cmdCodeSequence);
            if (!success)
            {
                errorDetail = "Error sending CMD_GET_DATA. [" + errorDetail + "]";
                return success;
            }
            // Get ACK
            success = ReceiveBytes(1, out byte[] readBytes, null, READ_TIMEOUT_LONG);
            // A wrong byte counts as a failure just like a timeout; with || the index is read only
            // after a successful receive.
            if (!success || readBytes[0] != ACK)
            {
                errorDetail = "Did not receive ACK after sending CMD_GET_DATA.";
                return false;
            }
            // Get size of data to process
            success = ReceiveBytes(4, out byte[] intBytes, null, READ_TIMEOUT_LONG);
            if (!success)
            {
                errorDetail = "Timeout waiting for TotalBytesToProcess.";
                return success;
            }
            // The four bytes are converted by BitConverter in the machine's byte order. The temp
            // list capacity is set to this total divided by 32 bytes per temp packet, so 6400
            // bytes leaves room for 200 events; the capacity is only a starting size, and the list
            // still grows if more events arrive.
            var totalBytesToProcess = BitConverter.ToInt32(intBytes, 0);
            // Now usiung allocated capacities for faster loops
            tempDataToStore = new List<TTEvent>(totalBytesToProcess / 32); // Temp packets are 32 bytes each
            // Capacity 20 follows the stated count of 10 stored security events; like the temp
            // list, it can grow beyond this.
            secDataToStore = new List<SecurityEvent>(20); // The handheld only stores 10, so this allows for two pairings
            // Counts the packets read so far and drives the periodic ACK below.
            int counter = 0;

            // <J> is 3 bytes long
            // <T> is 3 bytes long + 4 bytes in binary for size of packet
            do
            {
                // Adding this for retrying connection. The problem is the
                // handheld stops responding after ~100 records with no sleep() calls.
                // Seems to be resolved as of v6.0.0.0 of the Handheld Firmware.
                // But keeping safety net just in case.
                if (counter != 0 && counter % CONN_RETRY_THRESHOLD == 0)
                {
                    // counter holds the number of completed iterations, so an ACK is sent before
                    // every packet that follows a multiple of CONN_RETRY_THRESHOLD. With a
                    // threshold of 50 it goes out before packets 51, 101 and so on, and never
                    // before the first.
                    cmdCodeSequence[0] = ACK;
                    success = await WritePacket(cmdCodeSequence);
                }

                // Incremented before the read, so error messages report the 1-based number of the
                // packet that failed.
                counter++;

                // Get PacketType, sequential even/odd - currently disregarding
                success = ReceiveBytes(1, out readBytes, null, READ_TIMEOUT_LONG);
                // The loop condition tests readBytes[0] from this read. That works because the
                // three type branches do not reassign readBytes, and the size read below uses
                // intBytes instead.
                if (!success)
                {
                    errorDetail = "Timeout waiting for DataTypeCode. Counter: " + counter + ".";
                    return success;
                }
                // Determine packet type
                if (readBytes[0] == EE_TEMP_DATA) // Temp
                {
                    // Each parser consumes its whole packet, so the next bytes are the 4-byte
                    // progress count.
                    if (!GetTempPacket(READ_TIMEOUT_LONG))
                    {
                        success = false;
                        // Error
                        errorDetail = "Error occurred while reading temp packet.\n" + errorDetail;
                        return success;
                    }
                    // Counted after parsing, so that a decrement inside GetTempPacket for an exact
                    // duplicate is balanced out.
                    currentUnit.TotalEvents++;
                    // demoRecordCount grows for every temp and checklist packet, whether or not
                    // demo mode is on.
                    demoRecordCount++;
                }
                else if (readBytes[0] == EE_CHKLST_DATA) // Checklist
                {
                    // Unlike the single-record path, a checklist failure here always aborts,
                    // whatever the state of duplicateEventNumFound.
                    if (!GetChkLstPacket(READ_TIMEOUT_LONG))
                    {
                        success = false;
                        // Error
                        errorDetail = "Error occurred getting checklist packet.\n" + errorDetail;
                        return success;
                    }
                    currentUnit.TotalEvents++;
                    demoRecordCount++;
                }
                else if (readBytes[0] == EE_SECURITY_DATA) // Security
                {
                    if (!GetSecurityPacket(READ_TIMEOUT_LONG))
                    {
                        success = false;
                        // Error
                        errorDetail = "Error occurred getting security packet.\n" + errorDetail;
                        return success;
                    }
                    // Security events are not counted as part of the unit's total count.
                }

                // Each recognised packet is followed by a 4-byte running total of bytes processed.
                // An unrecognised type byte ends the transfer and has no total after it.
                if (readBytes[0] == EE_TEMP_DATA || readBytes[0] == EE_CHKLST_DATA || readBytes[0] == EE_SECURITY_DATA)
                {
                    success = ReceiveBytes(4, out intBytes, null, READ_TIMEOUT_LONG);

                    if (!success)
                    {
                        errorDetail = "Timeout waiting for BytesProcessed. Counter: " + counter + ".";
                        return success;
                    }
                    // This is the running total reported by the handheld, not the size of this
                    // packet.
                    bytesProcessed = BitConverter.ToInt32(intBytes, 0);

                    // Update GUi if it is locked
                    if (isGuiLockedInSession)
                    {
                        // Percent is bytesProcessed × 100.0 / total, so 1600 of 6400 bytes shows
                        // 25.0. The floating-point factor stops early packets from truncating to
                        // 0.
                        parentWindow.Dispatcher.Invoke(() => statusWindow.Percent =
                            bytesProcessed * 100.0 / totalBytesToProcess);
                    }
                }
            } while (readBytes[0] == EE_TEMP_DATA || readBytes[0] == EE_CHKLST_DATA || readBytes[0] == EE_SECURITY_DATA);

            // Sets the bar to 100 after the final type byte, in case the last reported total fell
            // short.
            if (isGuiLockedInSession)
                parentWindow.Dispatcher.Invoke(() => statusWindow.Percent = 100.0);
            // Alert user of duplicate event id
            if (duplicateEventNumFound)
            {
                // Shown once after the loop rather than once per packet. duplicateEventNumFound
                // stays set across packets unless an exact duplicate clears it.
                string msg = "WARNING\nTemp-Taker® has encountered data with duplicate "
                        + "event numbers. This may occur after a device reset or if the date/time "
                        + "is inaccurate on one or more computers used to connect with the handheld "
                        + "device. Please verify that all computers connecting to the Temp-Taker® "
                        + "have their date/time set accurately. Otherwise, some data loss may occur.";
                var wndName = AMB_DUP_ID_WARNING + currentUnitSerialNum;
                parentWindow.Dispatcher.InvokeAsync(() => {
                    if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                        AutoMessageBox.Show(msg, "Temp-Taker® – Duplicate Event Numbers", AutoMessageBoxButton.OK,
                            AutoMessageBoxImage.Exclamation, wndName, 0);
                });
            }

            // Send final ACK
            cmdCodeSequence[0] = ACK;
            // First of the two final ACKs. The handheld must answer with its own ACK before
            // anything is stored.
            success = await WritePacket(cmdCodeSequence);
            if (!success)
            {
                errorDetail = "Error sending 1st final data ACK. [" + errorDetail + "]";
                return success;
            }
            // Have to do this again since the handheld is expecting the ACK's in pairs. It's a safety net so it won't hang.
            // Anytime the handheld times out the hardware gets reset.
            // Get ACK
            success = ReceiveBytes(1, out readBytes, null, READ_TIMEOUT_LONG);
            // A missing or wrong reply aborts before StoreData, so nothing from this transfer is
            // saved.
            if (!success || readBytes[0] != ACK)
            {
                errorDetail = "Did not receive ACK after sending 1st final ACK.";
                return false;
            }

            // Store & ACK
            if (StoreData() || duplicateDataException)
            {
                // The second ACK confirms storage. It is also sent on the duplicateDataException
                // path.
                cmdCodeSequence[0] = ACK;
                success = await WritePacket(cmdCodeSequence);
                if (!success)
                {
                    errorDetail = "Error sending 2nd final data ACK. [" + errorDetail + "]";
                    return success;
                }
                else if (duplicateDataException)
                {
                    string msg = "WARNING\nA serious error has occurred. Please call VELTADOR Tech "
                            + "Support at 555-555-0100 and send the following file for analysis:\n\n"
                            + App.ErrorLogPath + App.HiddenFolderNote;
                    var wndName = AMB_DUP_ID_EXCEPTION + currentUnitSerialNum;
                    parentWindow.Dispatcher.InvokeAsync(() => {
                        if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                            AutoMessageBox.Show(msg, "Temp-Taker® – Duplicate Event IDs", AutoMessageBoxButton.OK,
                            AutoMessageBoxImage.Exclamation, wndName, 0);
                    });
                }
                else
                {
                    // Because of short-circuit evaluation, AutoGenerateCsv runs only when SFTP or
                    // the cloud registration is enabled and there are temp events. The events are
                    // queued on MainWindow.DataForSftp and an error box is shown only when it
                    // returns false; when it succeeds, this path queues nothing.
                    if ((Repository.Instance.GlobalSettings.SftpEnabled
                        || Repository.Instance.GlobalSettings.TempCloudRegistered)
                        && this.tempDataToStore.Count > 0 && !AutoGenerateCsv(tempDataToStore))
                    {
                        MainWindow.DataForSftp.AddRange(tempDataToStore);
                        string msg = "An error occurred while generating a CSV. Please send the following file to VELTADOR Tech Support "
                            + "for analysis:\n\n" + App.ErrorLogPath + App.HiddenFolderNote;
                        parentWindow.Dispatcher.InvokeAsync(() =>
                        {
                            // AMB_CSV_ERROR is a single fixed window name, so only one CSV error
                            // box can be open at a time across all units.
                            if (!App.IsWindowOpen<AutoMessageBox>(AMB_CSV_ERROR))
                                AutoMessageBox.Show(msg, "Temp-Taker®", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation,
                                    AMB_CSV_ERROR, 0);
                        });
                    }
                }
            }
            else
            {
                // Send negative ACK
                cmdCodeSequence[0] = NACK;
                // The outcome of the NACK write does not affect the result; the method returns
                // false either way, with a fixed errorDetail.
                success = await WritePacket(cmdCodeSequence);
                errorDetail = "Error storing data";
                string msg = "WARNING\nA problem occurred storing data for unit " + currentUnitSerialNum
                        + ". See error log for details.";
                // The window name includes the serial number, so each unit gets at most one
                // store-error box.
                var wndName = AMB_STORE_ERROR + currentUnitSerialNum;
                parentWindow.Dispatcher.InvokeAsync(() => {
                    if (!App.IsWindowOpen<AutoMessageBox>(wndName))
                        AutoMessageBox.Show(msg, "Temp-Taker® – Duplicate Event IDs", AutoMessageBoxButton.OK,
                            AutoMessageBoxImage.Exclamation, wndName, 0);
                });
                return false;
            }

            success = true;
            // Same deferred configuration save as in the single-record path, done only after a
            // successful store.
            if (configIsDirty)
            {
                Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
                configIsDirty = false;
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Parses a temp packet after its type byte. It reads a fixed 7-byte head, then a chain of
        /// length-prefixed ASCII fields in which each read also fetches the length byte of the next
        /// field, then the zone limits, temperature, outcome and corrective-action text. It builds
        /// one TTEvent, gives it an event number that is unique against idChecker, fills empty
        /// program fields from the first event of its sequence, and appends it to tempDataToStore
        /// unless it exactly matches an event already known. A timeout or invalid date returns
        /// false with errorDetail set, and the event is dropped.
        /// </summary>
        public bool GetTempPacket(uint timeout = 10000)
        {
            bool success = false;
            TTEvent targetEvent = new TTEvent();

            // <T><size><EventNum><UnitName><User><DateTimeOn><Item><PgmGrp><Pgm><Equip><TZone><ZMin><ZMax><Temp>Ot<CrctvAct>
            // Read event info - 7 bytes, no strings
            success = ReceiveBytes(7, out byte[] readBytes, null, timeout);
            // Head bytes: 0–2 feed the upper digits of the event number, 3–4 a UInt16, 5 the
            // position within a sequence, and 6 the length of the user name.
            if (!success)
            {
                errorDetail = "Timeout waiting for initial temp packet bytes.";
                return success;
            }

            // <EventNum>
            // Add event number to UnitIDNum to create unique number
            TTEvent dupBleEvent1 = null;
            TTEvent dupBleEvent2 = null;
            long eventNum = 0;
            long upstreamIdBase = 0;
            long dupEventNum = 0;
            long firstEventInSeq = 0;
            long twiceDupEventNum = 0;

            // Once a collision has been seen during this upload, later packets skip detection and
            // use the alternate scheme chosen at that point, so numbering stays consistent within
            // the upload.
            if (!duplicateEventNumFound)
            {
                eventNum = Convert.ToInt64(readBytes[0] * 100000000000000000);
                eventNum += Convert.ToInt64(readBytes[1] * 1000000000000000);
                // upstreamIdBase keeps only the digits from the head bytes, so the alternate
                // schemes can rebuild the number with a different serial term.
                eventNum = upstreamIdBase = eventNum + Convert.ToInt64(readBytes[2] * 10000000000000);
                eventNum += Convert.ToInt64(currentUnit.SerialNum * 1000000L);
                // Worked example with bytes 0–2 equal to zero, SerialNum 1234, a UInt16 of 56 and
                // byte 5 equal to 3: 1234×1000000 + 56×100 + 3 = 1234005603. firstEventInSeq is
                // then 1234005601, the number of the same sequence when byte 5 is 1.
                eventNum += (System.BitConverter.ToUInt16(readBytes, 3) * 100);
                firstEventInSeq = eventNum + 1;
                eventNum += readBytes[5];
                // idChecker reports whether this number already exists and returns the stored
                // event in dupBleEvent1, which is used for the content comparison at the end.
                var isDuplicate = idChecker.IsDuplicate(eventNum, out dupBleEvent1);
                // Duplicate
                if (isDuplicate)
                {
                    // Change to unique number method
                    dupEventNum = eventNum;
                    // First fallback: the digits stay the same but the serial term becomes
                    // (SerialNum − 4000000) × 1000000. dupEventNum keeps the number that collided.
                    eventNum = upstreamIdBase;
                    eventNum += Convert.ToInt64((currentUnit.SerialNum - 4000000) * 1000000L);
                    eventNum += (System.BitConverter.ToUInt16(readBytes, 3) * 100);
                    eventNum += readBytes[5];
                    isDuplicate = idChecker.IsDuplicate(eventNum, out dupBleEvent2);
                    if (isDuplicate)
                    {
                        // Second collision, use the other unique number method
                        twiceDupEventNum = eventNum;
                        // The second fallback uses SerialNum − 3000000 instead. twiceDuplicate
                        // makes later packets in this upload use this scheme too.
                        twiceDuplicate = true;
                        eventNum = upstreamIdBase;
                        eventNum += Convert.ToInt64((currentUnit.SerialNum - 3000000) * 1000000L);
                        eventNum += (System.BitConverter.ToUInt16(readBytes, 3) * 100);
                        eventNum += readBytes[5];
                    }
                    // Set even when the first fallback succeeds, so the caller shows the duplicate
                    // warning and later packets take the else branch.
                    duplicateEventNumFound = true;
                }
            }
            else // duplicateEventNumFound
            {
                // Same arithmetic as above, with the serial term taken from the scheme chosen
                // earlier; no collision check is made on this path.
                eventNum = Convert.ToInt64(readBytes[0] * 100000000000000000);
                eventNum += Convert.ToInt64(readBytes[1] * 1000000000000000);
                eventNum += Convert.ToInt64(readBytes[2] * 10000000000000);
                if (twiceDuplicate)
                    eventNum += Convert.ToInt64((currentUnit.SerialNum - 3000000) * 1000000L);
                else
                    eventNum += Convert.ToInt64((currentUnit.SerialNum - 4000000) * 1000000L);
                eventNum += (System.BitConverter.ToUInt16(readBytes, 3) * 100);
                // firstEventInSeq is also computed in the alternate numbering, so the program
                // group lookup searches for the first event under the same scheme.
                firstEventInSeq = eventNum + 1;
                eventNum += readBytes[5];
            }
            targetEvent.EventNum = eventNum;

            // Set temp event's serial number
            targetEvent.UnitSerial = currentUnitSerialNum;

            // <UnitName>
            if (currentUnit.UnitName != null)
                targetEvent.UnitName = currentUnit.UnitName.Replace('\u007F', '°');
            else
                targetEvent.UnitName = "-";

            // <User>
            // Strings are null terminated
            // Could be a mix of UTF ignore ASCII ignore whatever
            // As long as it's printable, who cares
            byte userNameLength = readBytes[6];
            // One call reads the name, the six date bytes and the item length byte: userNameLength
            // + 6 + 1.
            success = ReceiveBytes(userNameLength + 7, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for user name bytes.";
                return success;
            }
            // 0x7F bytes are shown as a degree sign; every text field in this packet gets the same
            // replacement.
            targetEvent.User = Encoding.ASCII.GetString(readBytes, 0, userNameLength).Replace('\u007F', '°');
            if (string.IsNullOrEmpty(targetEvent.User))
                targetEvent.User = "-";

            // <EventDateTime>
            // No need to read from bytes, create DateTime() param from bytes
            try
            {
                // The date bytes are year minus 2000, month, day, hour, minute and second. An
                // out-of-range value, such as a month byte of 13, makes the DateTime constructor
                // throw, and that exception becomes a false return.
                targetEvent.EventDateTime = new DateTime(
                    readBytes[userNameLength] + 2000,
                    readBytes[userNameLength + 1],
                    readBytes[userNameLength + 2],
                    readBytes[userNameLength + 3],
                    readBytes[userNameLength + 4],
                    readBytes[userNameLength + 5]);
            }
            catch (Exception ex)
            {
                errorDetail = "Exception creating DateTime: " + ex.Message;
                return false;
            }
            // Tracks the earliest event time seen. configIsDirty makes the caller save the
            // configuration once, after storing.
            if (targetEvent.EventDateTime < Repository.Instance.Configuration.OldestRecordDate)
            {
                Repository.Instance.Configuration.OldestRecordDate = targetEvent.EventDateTime;
                configIsDirty = true;
            }

            // <Item>
            byte itemLength = readBytes[userNameLength + 6];
            // Reads the item text plus the program group length byte.
            success = ReceiveBytes(itemLength + 1, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for item name bytes.";
                return success;
            }
            targetEvent.Item = Encoding.ASCII.GetString(readBytes, 0, itemLength).Replace('\u007F', '°');
            if (string.IsNullOrEmpty(targetEvent.Item))
                targetEvent.Item = "-";

            // <ProgramGroup>
            byte pgLength = readBytes[itemLength];
            success = ReceiveBytes(pgLength + 1, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for program group name bytes.";
                return success;
            }
            targetEvent.ProgramGroup = Encoding.ASCII.GetString(readBytes, 0, pgLength).Replace('\u007F', '°');
            TTEvent firstEvent = null;
            // An empty program group is filled from the first event of the same sequence
            // (firstEventInSeq). That event is looked for first in this upload's list and then
            // through idChecker.
            if (string.IsNullOrEmpty(targetEvent.ProgramGroup))
            {
                // If for some reason the first temp event in the
                // sequence wasn't found we can't backfill pgm group
                firstEvent = tempDataToStore.FirstOrDefault(t => t.EventNum == firstEventInSeq)
                    ?? idChecker.FindEvent(firstEventInSeq);
                if (firstEvent != null)
                {
                    targetEvent.ProgramGroup = firstEvent.ProgramGroup;
                }
                else
                {
                    // Without that event the group becomes "-", and firstEvent stays null, so an
                    // empty Program below also falls back to "-".
                    App.Logger.Trace("{0} – Did not find first event in sequence for: {1}",
                        currentUnitSerialNum, TTEventToString(targetEvent));
                    targetEvent.ProgramGroup = "-";
                }
            }
            else
                targetEvent.ProgramGroup = targetEvent.ProgramGroup.Trim(new char[] { '\u0019' });

            // <Program>
            byte pgmLength = readBytes[pgLength];
            success = ReceiveBytes(pgmLength + 1, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for program name bytes.";
                return success;
            }
            targetEvent.Program = Encoding.ASCII.GetString(readBytes, 0, pgmLength).Replace('\u007F', '°');
            if (string.IsNullOrEmpty(targetEvent.Program))
            {
                // Program is filled only from the event found for the program group. A non-empty
                // program group with an empty program therefore gives "-".
                if (firstEvent != null)
                    targetEvent.Program = firstEvent.Program;
                else
                    targetEvent.Program = "-";
            }
            else
                targetEvent.Program = RemoveSymChar(targetEvent.Program);

            // <Equipment>
            byte equipmentLength = readBytes[pgmLength];
            success = ReceiveBytes(equipmentLength + 1, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for holding/TILT group name bytes.";
                return success;
            }
            targetEvent.Equipment = Encoding.ASCII.GetString(readBytes, 0, equipmentLength).Replace('\u007F', '°');
            // When Equipment repeats the Item text, the program name is stored in its place.
            if (string.IsNullOrEmpty(targetEvent.Equipment))
                targetEvent.Equipment = "-";
            else if (targetEvent.Equipment == targetEvent.Item)
                targetEvent.Equipment = targetEvent.Program;
            else
                targetEvent.Equipment = RemoveSymChar(targetEvent.Equipment);

            // <SafeZone><ZoneMin><ZoneMax><Temp>
            // Read rest of data except CorrectiveAction
            byte zoneNameLength = readBytes[equipmentLength];
            // Zone name plus 8 bytes: ZoneMin, ZoneMax and Temp as Int16 values, then the outcome
            // code and the corrective-action length.
            success = ReceiveBytes(zoneNameLength + 8, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for zone name bytes.";
                return success;
            }
            targetEvent.SafeZone = Encoding.ASCII.GetString(readBytes, 0, zoneNameLength).Replace('\u007F', '°');
            if (string.IsNullOrEmpty(targetEvent.SafeZone))
                targetEvent.SafeZone = "-";

            // <ZoneMin>
            targetEvent.ZoneMin = BitConverter.ToInt16(readBytes, zoneNameLength);
            // <ZoneMax>
            targetEvent.ZoneMax = BitConverter.ToInt16(readBytes, zoneNameLength + 2);
            // <Temp>
            targetEvent.Temp = BitConverter.ToInt16(readBytes, zoneNameLength + 4);
            // <OutcomeCode>
            targetEvent.OutcomeCode = readBytes[zoneNameLength + 6];
            byte outcomeID = 0;
            byte nextByte = readBytes[zoneNameLength + 6];
            // Maps the handheld's outcome byte to the stored OutcomeID. Some cases also increment
            // tempEventCount or change the unit's OpenSessionCount as the packet is parsed.
            switch (nextByte)
            {
                case OutcomeCodes.Lit_Eq_Err:
                    outcomeID = 70; // TempOOT
                    ++tempEventCount;
                    break;
                case OutcomeCodes.Small_Eq_Err:
                    outcomeID = 20; // TempTooHigh
                    ++tempEventCount;
                    break;
                case OutcomeCodes.Big_Eq_Err:
                    outcomeID = 10; // TempTooLow
                    ++tempEventCount;
                    break;
                case OutcomeCodes.Lit_Eq_Pass:
                    outcomeID = 105; // TempInRange
                    break;
                case OutcomeCodes.ReadyToTemp:
                    outcomeID = 106; // Ready to take temp
                    break;

                case OutcomeCodes.CheckIn:
                    outcomeID = 50; // CheckIn
                    // OpenSessionCount goes up on check-in and on the service-read OK case, and
                    // down on check-out, finalize and cancel.
                    ++currentUnit.OpenSessionCount;
                    break;
                case OutcomeCodes.CheckOut:
                    outcomeID = 30; // CheckOut
                    --currentUnit.OpenSessionCount;
                    break;
                case OutcomeCodes.ManualInput:
                    outcomeID = 40; // ManualInput
                    break;
                case OutcomeCodes.LogOn:
                    outcomeID = 45; // LogOn
                    break;
                case OutcomeCodes.ZonesCleared:
                    outcomeID = 75; // ZonesCleared
                    break;
                case OutcomeCodes.ZoneEnabled:
                    outcomeID = 80; // ZoneEnabled
                    break;
                case OutcomeCodes.ZoneDisabled:
                    outcomeID = 60; // ZoneDisabled
                    break;
                case OutcomeCodes.PausedForRespop:
                    outcomeID = 90; // Paused for resop
                    ++tempEventCount;
                    break;
                case OutcomeCodes.ContinuedAfterRespop:
                    outcomeID = 100; // RestoredFromResop
                    ++tempEventCount;
                    break;
                case OutcomeCodes.SvcRdTempOOT:
                    outcomeID = 180; // Svc RD
                    ++tempEventCount;
                    break;
                case OutcomeCodes.TempOOTRespop:
                    outcomeID = 190; // TempOOT+Resop
                    ++tempEventCount;
                    break;
                case OutcomeCodes.SvcRdTempTooHigh:
                    outcomeID = 160; // TooHigh Svc RD
                    ++tempEventCount;
                    break;
                case OutcomeCodes.SvcRdTooLow:
                    outcomeID = 170; // TooLow Svc RD
                    ++tempEventCount;
                    break;
                case OutcomeCodes.SvcRdOK:
                    outcomeID = 150; // ServiceRd
                    ++tempEventCount;
                    ++currentUnit.OpenSessionCount;
                    break;
                case OutcomeCodes.SvcRdFinalized:
                    outcomeID = 120; // ServiceRdFinal
                    ++tempEventCount;
                    --currentUnit.OpenSessionCount;
                    break;
                case OutcomeCodes.SvcRdCancelled:
                    outcomeID = 110; // ServiceRdCancelled
                    ++tempEventCount;
                    --currentUnit.OpenSessionCount;
                    break;
                case OutcomeCodes.CheckInOtherOpen:
                    outcomeID = 130; // WrongCheckOut
                    break;
                case OutcomeCodes.CheckOutWrongUser:
                    outcomeID = 140; // CheckOutWrongUser
                    break;

                // STL Specific Types
                case OutcomeCodes.SPPlug:
                    outcomeID = 85; // SPPlug
                    break;

                // SPP Event types
                case OutcomeCodes.SPROutOfSpecLinkUp:
                    outcomeID = 201; // SPROOT 
                    break;
                case OutcomeCodes.SPRSIUpdatedLinkUp:
                    outcomeID = 206; // SPRSI
                    break;
                case OutcomeCodes.SPROutOfSpecLinkDown:
                    outcomeID = 200; // SPROOT
                    break;
                case OutcomeCodes.SPRShortOot:
                    outcomeID = 202; // SPRShortOOT
                    break;
                case OutcomeCodes.SPRLongOot:
                    outcomeID = 203; // SPRLongOOT
                    break;

                case OutcomeCodes.LostCommOutOfSpecLinkUp:
                    outcomeID = 210; // LostComm OOT
                    break;
                case OutcomeCodes.LostCommShortOot:
                    outcomeID = 211; // LostComm ShortOOT
                    break;
                case OutcomeCodes.LostCommLongOot:
                    outcomeID = 212; // LostComm LongOOT
                    break;
                case OutcomeCodes.LostCommInSpecNowOot:
                    outcomeID = 213; // LostComm InSpecNowOOT
                    break;
                case OutcomeCodes.LostCommInSpecNowShortOot:
                    outcomeID = 214; // LostComm InSpecNowSORT
                    break;
                case OutcomeCodes.LostCommInSpecNowLongOot:
                    outcomeID = 215; // LostComm InSpecNowLORT
                    break;

                case OutcomeCodes.LostCommInSpecNowLinkUp:
                    outcomeID = 216; // LostComm InSpec
                    break;
                case OutcomeCodes.LostCommResuscitateOot:
                    outcomeID = 217; // LostComm Resus OOT
                    break;
                case OutcomeCodes.LostCommResuscitateShortOot:
                    outcomeID = 218; // LostComm Resus SORT
                    break;
                case OutcomeCodes.LostCommResuscitateLongOot:
                    outcomeID = 219; // LostComm Resus LORT
                    break;

                // SPR Specific
                case OutcomeCodes.SprShockIncidentConfirmLinkUp:
                    outcomeID = 65; // SPR Shock Inc conf
                    break;
                case OutcomeCodes.SprUnitInspection:
                    outcomeID = 125; // SPR Inspection
                    break;
                case OutcomeCodes.SregSPWakeUpEvent:
                    outcomeID = 204; // Wakeup received
                    break;
                case OutcomeCodes.SregSPWakeUpResponseSent:
                    outcomeID = 209; // Wakeup Send received
                    break;
                // Unlisted codes leave OutcomeID at 0, while OutcomeCode still holds the raw byte.
                default:
                    break;
            }
            targetEvent.OutcomeID = outcomeID;

            // <CorrectiveAction>
            var correctionByteCount = readBytes[zoneNameLength + 7];
            // Reads exactly the corrective-action text. No further length byte follows, so this is
            // the last read of the packet.
            success = ReceiveBytes(correctionByteCount, out readBytes, null, timeout);
            if (!success)
            {
                errorDetail = "Timeout waiting for correction option name bytes.";
                return success;
            }
            targetEvent.CorrectiveOption = Encoding.ASCII.GetString(readBytes, 0, correctionByteCount).Replace('\u007F', '°');

            // Add temp data item to list
            if (duplicateEventNumFound == false || dupBleEvent1 == null)
            {
                // The event is added directly when no collision was seen, or when the collision
                // happened in an earlier packet and dupBleEvent1 was therefore never fetched.
                tempDataToStore.Add(targetEvent);
            }
            // There was a duplicate event number and data has changed, add packet
            // with invalid id and continue flagging for warning message
            // Example: Temp in range sent first, then re-temped out of range
            else if (duplicateEventNumFound == true && dupBleEvent1 != null)
            {
                // A collision was found in this packet, so the event is compared with the stored
                // one under its original number, and after a second collision also with the one
                // under the first fallback number. EventNum is set temporarily so each comparison
                // is like for like.
                bool eventsEqual = false;
                if (twiceDuplicate)
                {
                    targetEvent.EventNum = twiceDupEventNum;
                    eventsEqual = EventsAreEqual(targetEvent, dupBleEvent2);
                }

                targetEvent.EventNum = dupEventNum;
                eventsEqual |= EventsAreEqual(targetEvent, dupBleEvent1);

                // If the content differs, the event is kept under its new unique number; the
                // comment above gives a re-temp that changes the outcome as an example.
                if (!eventsEqual)
                {
                    targetEvent.EventNum = eventNum;
                    tempDataToStore.Add(targetEvent);
                    App.Logger.Trace("{0} – Encountered duplicate event num: {1}",
                        currentUnitSerialNum, dupEventNum);
                }
                else
                {
                    App.Logger.Trace("{0} – Encountered duplicate data: {1}",
                        currentUnitSerialNum, TTEventToString(targetEvent));
                    // Identical content is dropped. Clearing the flag suppresses the warning and
                    // lets the next packet go through collision detection again, and the decrement
                    // cancels the caller's increment of TotalEvents.
                    duplicateEventNumFound = false;
                    currentUnit.TotalEvents--;
                }
            }

            success = true;
            return success;
        }
    }
}
