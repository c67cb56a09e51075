/*
 * Reads checklist and security event records from a connected unit as sequences of length-prefixed
 * fields, and writes the program-group section of a configuration back to it. GetChkLstPacket and
 * GetSecurityPacket each pull bytes through ReceiveBytes, build one event, and append it to
 * tempDataToStore or secDataToStore; StoreData later writes both lists to the repository database.
 * The checklist reader shares duplicateEventNumFound and twiceDuplicate across calls, so the
 * event-number scheme chosen for one record carries into the records after it. LoadConfig drives
 * the configuration write as a fixed chain of section loaders between a start command and an end
 * command, checking ACK bytes between steps; LoadProgGroups is one of those loaders and sets
 * loadingPrograms, which LoadConfig sends as its last byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Telerik.Windows.Controls;
using BRADEVAN;
using BRIREREX;
using Telerik.Windows.Data;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region Get Data Routines

        /// <summary>
        /// Reads one checklist record: 3 date bytes, a 10-byte header, then six chained text
        /// fields, where each read takes the field plus one extra byte giving the length of the
        /// next field; the last of those extra bytes is the outcome code, which may be followed by
        /// an answer string. Returns false with errorDetail set on any timeout, invalid date or
        /// unknown outcome code; on success the event is queued in tempDataToStore unless it
        /// matches an event already stored under a colliding number.
        /// </summary>
        public bool GetChkLstPacket(uint timeout = READ_TIMEOUT_LONG)
        {
            bool retVal = false;
            byte[] chkLstPackDataBuf;

            TTEvent chkLstPackData = new TTEvent();
            // Both are assigned only by the idChecker calls, so they stay null when this record
            // takes the else branch below.
            TTEvent dataFound = null;
            TTEvent dataFound2 = null;

            long baseEventNum;
            // oldEventNum and tmpEventNum2 keep the colliding candidate numbers so the record can
            // later be compared with the stored events under those same numbers.
            long oldEventNum = 0;
            long tmpEventNum2 = 0;

            byte expYear = 0;
            byte expMonth = 0;
            byte expDay = 0;

            // These three bytes only feed the leading fields of the event number; the event
            // timestamp comes from the 10-byte header read next.
            retVal = ReceiveBytes(3, out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for checklist packet datecode bytes.";
                return retVal;
            }

            expYear = chkLstPackDataBuf[0];
            expMonth = chkLstPackDataBuf[1];
            expDay = chkLstPackDataBuf[2];

            // The header holds date and time bytes at 0–5, a 16-bit value at 6–7 and a byte at 8
            // that form the tail of the event number, and the user name length at 9.
            retVal = ReceiveBytes(10, out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for initial checklist packet bytes.";
                return retVal;
            }

            // While no collision has been seen, the number is built from the full serial and
            // checked; once duplicateEventNumFound is set, the else branch reuses an offset-serial
            // scheme without checking again.
            if (!duplicateEventNumFound)
            {
                // The event number is built as decimal fields. With expYear=24, expMonth=5,
                // expDay=17, serial 1234567, a 16-bit value of 300 at offset 6 and byte 8 = 2, the
                // result is 24·10^17 + 5·10^15 + 17·10^13 + 1234567·10^6 +
                // 300·100 + 2. The year, month and day multiplications are done
                // in long because the literals exceed int range.
                baseEventNum = Convert.ToInt64(expYear * 100000_000000_000000);
                baseEventNum += Convert.ToInt64(expMonth * 1000_000000_000000);
                // The compound assignment yields the updated value, so tmpEventNum holds just the
                // year, month and day part; with 24, 5 and 17 that is 2,405,170,000,000,000,000.
                // The retries below restart from it.
                long tmpEventNum = baseEventNum += Convert.ToInt64(expDay * 10_000000_000000);
                baseEventNum += Convert.ToInt64(currentUnit.SerialNum * 1000000L);
                baseEventNum += BitConverter.ToUInt16(chkLstPackDataBuf, 6) * 100;
                baseEventNum += (long)chkLstPackDataBuf[8];

                // On a collision the serial field is rebuilt from the serial minus 4000000, and if
                // that also collides, from the serial minus 3000000. With serial 4012345 the three
                // candidates carry 4012345, 12345 and 1012345 in the serial field.
                if (idChecker.IsDuplicate(baseEventNum, out dataFound))
                {
                    oldEventNum = baseEventNum;

                    baseEventNum = tmpEventNum;
                    baseEventNum += Convert.ToInt64((currentUnit.SerialNum - 4000000) * 1000000L);
                    baseEventNum += BitConverter.ToUInt16(chkLstPackDataBuf, 6) * 100;
                    baseEventNum += (long)chkLstPackDataBuf[8];

                    if (idChecker.IsDuplicate(baseEventNum, out dataFound2))
                    {
                        tmpEventNum2 = baseEventNum;
                        // twiceDuplicate records that the third scheme is in use so later records
                        // in the else branch pick the same offset.
                        twiceDuplicate = true;

                        baseEventNum = tmpEventNum;
                        baseEventNum += Convert.ToInt64((currentUnit.SerialNum - 3000000) * 1000000L);
                        baseEventNum += BitConverter.ToUInt16(chkLstPackDataBuf, 6) * 100;
                        baseEventNum += (long)chkLstPackDataBuf[8];
                    }

                    // Set after either collision, so the following records skip the checks and use
                    // the offset scheme directly.
                    duplicateEventNumFound = true;
                }
            }
            else
            {
                // Same layout as above, but the serial offset is chosen by twiceDuplicate and no
                // duplicate check runs; dataFound stays null, so this record is queued
                // unconditionally further down.
                baseEventNum = Convert.ToInt64(expYear * 100000_000000_000000);
                baseEventNum += Convert.ToInt64(expMonth * 1000_000000_000000);
                baseEventNum += Convert.ToInt64(expDay * 10_000000_000000);

                if (twiceDuplicate)
                {
                    baseEventNum += Convert.ToInt64((currentUnit.SerialNum - 3000000) * 1000000L);
                }
                else
                {
                    baseEventNum += Convert.ToInt64((currentUnit.SerialNum - 4000000) * 1000000L);
                }
                baseEventNum += BitConverter.ToUInt16(chkLstPackDataBuf, 6) * 100;
                baseEventNum += (long)chkLstPackDataBuf[8];
            }

            chkLstPackData.EventNum = baseEventNum;
            chkLstPackData.UnitSerial = currentUnitSerialNum;
            // A null unit name becomes "-", the same placeholder used below for the empty text
            // fields.
            chkLstPackData.UnitName = (currentUnit.UnitName != null) ? currentUnit.UnitName.Replace((char)0x7F, (char)176) : "-";
            try
            {
                // Header bytes 0–5 are year since 2000, month, day, hour, minute and second; an
                // impossible combination such as month 0 makes the constructor throw, which is
                // reported as a failed read instead of propagating.
                chkLstPackData.EventDateTime = new DateTime(chkLstPackDataBuf[0] + 2000, chkLstPackDataBuf[1],
                                chkLstPackDataBuf[2], chkLstPackDataBuf[3],
                                chkLstPackDataBuf[4], chkLstPackDataBuf[5]);
            }
            catch (Exception e)
            {
                errorDetail = "Exception creating DateTime: " + e.Message;
                return false;
            }

            // Keeps the configured oldest record date at the earliest event seen, and
            // configIsDirty marks the configuration as changed.
            if (chkLstPackData.EventDateTime < Repository.Instance.Configuration.OldestRecordDate)
            {
                Repository.Instance.Configuration.OldestRecordDate = chkLstPackData.EventDateTime;
                configIsDirty = true;
            }

            byte userNameLength = chkLstPackDataBuf[9];

            // Reads the user name plus one byte; that extra byte, at index userNameLength, is the
            // length of the next field. Each text field below repeats this pattern. A length of 0
            // reads one byte and gives an empty string, which becomes "-".
            retVal = ReceiveBytes((UInt16)(userNameLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for checklist packet username bytes.";
                return retVal;
            }

            chkLstPackData.User = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)userNameLength).Replace((char)0x7F, (char)176);
            if (string.IsNullOrEmpty(chkLstPackData.User)) { chkLstPackData.User = "-"; }

            byte questionNameLength = chkLstPackDataBuf[userNameLength];

            retVal = ReceiveBytes((UInt16)(questionNameLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for question name bytes.";
                return retVal;
            }

            chkLstPackData.Item = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)questionNameLength).Replace((char)0x7F, (char)176);
            if (string.IsNullOrEmpty(chkLstPackData.Item)) { chkLstPackData.Item = "-"; }

            var questionLength = chkLstPackDataBuf[questionNameLength];

            retVal = ReceiveBytes((UInt16)(questionLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for full question bytes.";
                return retVal;
            }

            // The question is the only field that converts the 0x0C and 0x0D bytes; the other
            // fields pass them through unchanged.
            chkLstPackData.Question = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)questionLength)
                                                        .Replace((char)0x7F, (char)176)
                                                        .Replace((char)0x0C, (char)8804)
                                                        .Replace((char)0x0D, (char)8805);
            if (string.IsNullOrEmpty(chkLstPackData.Question)) { chkLstPackData.Question = "-"; }

            byte eqNameLength = chkLstPackDataBuf[questionLength];

            retVal = ReceiveBytes((UInt16)(eqNameLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for checklist name bytes.";
                return retVal;
            }

            // Equipment and Program also pass through RemoveSymChar after decoding; the other
            // fields do not.
            chkLstPackData.Equipment = RemoveSymChar(Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)eqNameLength).Replace((char)0x7F, (char)176));
            if (string.IsNullOrEmpty(chkLstPackData.Equipment)) { chkLstPackData.Equipment = "-"; }

            byte itmNameLength = chkLstPackDataBuf[eqNameLength];

            retVal = ReceiveBytes((UInt16)(itmNameLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for program name bytes.";
                return retVal;
            }

            chkLstPackData.Program = RemoveSymChar(Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)itmNameLength).Replace((char)0x7F, (char)176));
            if (string.IsNullOrEmpty(chkLstPackData.Program)) { chkLstPackData.Program = "-"; }

            byte progGroupNameLength = chkLstPackDataBuf[itmNameLength];

            retVal = ReceiveBytes((UInt16)(progGroupNameLength + 1), out chkLstPackDataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for program group name bytes.";
                return retVal;
            }

            // Only a non-empty group name is trimmed of 0x19 characters at both ends, so a name
            // made only of 0x19 characters ends up as an empty string rather than "-".
            chkLstPackData.ProgramGroup = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)progGroupNameLength).Replace((char)0x7F, (char)176);
            if (string.IsNullOrEmpty(chkLstPackData.ProgramGroup)) { chkLstPackData.ProgramGroup = "-"; }
            else chkLstPackData.ProgramGroup = chkLstPackData.ProgramGroup.Trim((char)0x19);

            byte questionAnswerCode = 0;
            // The byte after the program group name is the outcome code rather than another
            // length, so its index equals progGroupNameLength.
            byte outcomeIndex = progGroupNameLength;
            bool isCorrectiveOptionRequired = false;
            bool isMultiResult = false;
            chkLstPackData.OutcomeCode = chkLstPackDataBuf[outcomeIndex];
            // Maps each outcome code to the OutcomeID stored with the event: 14–17 for plain
            // yes/no outcomes, 12 or 13 for custom answers followed by an answer string, and 12
            // for multi answers. Any other code aborts the read and puts the event number in
            // errorDetail.
            switch (chkLstPackDataBuf[outcomeIndex])
            {
                case ANSWER_DESIRED_NO:
                    questionAnswerCode = 14;
                    break;
                case ANSWER_DESIRED_YES:
                    questionAnswerCode = 15;
                    break;
                case ANSWER_UNDESIRED_NO:
                    questionAnswerCode = 16;
                    break;
                case ANSWER_UNDESIRED_YES:
                    questionAnswerCode = 17;
                    break;
                case ANSWER_DESIRED_CUSTOM:
                    questionAnswerCode = 12;
                    isCorrectiveOptionRequired = true;
                    break;
                case ANSWER_UNDESIRED_CUSTOM:
                    questionAnswerCode = 13;
                    isCorrectiveOptionRequired = true;
                    break;
                case ANSWER_MULTI:
                    questionAnswerCode = 12;
                    isMultiResult = true;
                    break;
                default:
                    errorDetail = "An unexpected answer code (" + chkLstPackDataBuf[outcomeIndex] + ") was received for event " + chkLstPackData.EventNum + ".";
                    return false;
            }
            chkLstPackData.OutcomeID = questionAnswerCode;

            // Custom answers arrive as one length byte followed by exactly that many bytes, with
            // no trailing length byte; the text becomes both the corrective option and the answer.
            if (isCorrectiveOptionRequired)
            {
                retVal = ReceiveBytes(1, out chkLstPackDataBuf, null, timeout);
                if (!retVal)
                {
                    errorDetail = "Timeout waiting for custom answer length.";
                    return retVal;
                }

                byte customAnswerLength = chkLstPackDataBuf[0];

                retVal = ReceiveBytes((UInt16)(customAnswerLength), out chkLstPackDataBuf, null, timeout);
                if (!retVal)
                {
                    errorDetail = "Timeout waiting for custom answer.";
                    return retVal;
                }

                chkLstPackData.CorrectiveOption = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, (int)customAnswerLength).Replace((char)0x7F, (char)176);
                chkLstPackData.Answer = chkLstPackData.CorrectiveOption;
            }
            else if (isMultiResult)
            {
                chkLstPackDataBuf = new byte[1];

                retVal = ReceiveBytes(1, out chkLstPackDataBuf, null, timeout);
                if (!retVal)
                {
                    errorDetail = "Timeout waiting for multi answer length.";
                    return retVal;
                }

                // Multi answers use the same length-then-text layout, and 0x17 characters are
                // removed from both copies of the text.
                byte multiResultLength = chkLstPackDataBuf[0];

                retVal = ReceiveBytes(multiResultLength, out chkLstPackDataBuf, null, timeout);
                if (!retVal)
                {
                    errorDetail = "Timeout waiting for multi answer.";
                    return retVal;
                }
                chkLstPackData.CorrectiveOption = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, multiResultLength)
                                                                    .Replace((char)0x7F, (char)176)
                                                                    .Replace(((char)0x17).ToString(), "");

                // CorrectiveOption is capped for display: a 40-character answer becomes its first
                // 26 characters plus "...", 29 in total, while Answer keeps the full text.
                if (chkLstPackData.CorrectiveOption.Length > 29) chkLstPackData.CorrectiveOption = chkLstPackData.CorrectiveOption.Substring(0, 26) + "...";

                chkLstPackData.Answer = Encoding.ASCII.GetString(chkLstPackDataBuf, 0, multiResultLength)
                                                            .Replace((char)0x7F, (char)176)
                                                            .Replace(((char)0x17).ToString(), "");
            }
            else
            {
                // Plain yes/no outcomes carry no text, so Answer is taken from the event's Outcome
                // property.
                chkLstPackData.CorrectiveOption = null;
                chkLstPackData.Answer = chkLstPackData.Outcome;
            }

            chkLstPackData.SafeZone = "-";

            // Records with no collision in this call are queued directly. After a collision, the
            // record is compared with the stored event under each colliding number (both when
            // twiceDuplicate is set); if either matches, it counts as already stored and is
            // dropped.
            if (!duplicateEventNumFound || dataFound == null)
            {
                tempDataToStore.Add(chkLstPackData);
            }
            else if (duplicateEventNumFound && dataFound != null)
            {
                bool isEqual = false;
                if (twiceDuplicate)
                {
                    // EventNum is switched to each colliding number before comparing, so
                    // EventsAreEqual sees the same number as the stored event.
                    chkLstPackData.EventNum = tmpEventNum2;
                    isEqual = EventsAreEqual(chkLstPackData, dataFound2);
                }

                chkLstPackData.EventNum = oldEventNum;
                isEqual |= EventsAreEqual(chkLstPackData, dataFound);

                if (!isEqual)
                {
                    // A record that differs from the stored ones is queued under the new number
                    // computed above.
                    chkLstPackData.EventNum = baseEventNum;
                    tempDataToStore.Add(chkLstPackData);
                    App.Logger.Log(NLog.LogLevel.Trace,
                        currentUnitSerialNum + " – Encountered duplicate event num: " +
                        oldEventNum.ToString());
                }
                else
                {
                    App.Logger.Log(NLog.LogLevel.Trace,
                       currentUnitSerialNum + " – Encountered duplicate data: " +
                       TTEventToString(chkLstPackData));
                    // Dropping a matching record resets duplicateEventNumFound, so the next record
                    // is checked again starting from the full-serial scheme, and TotalEvents is
                    // lowered by one for the record that is not stored.
                    duplicateEventNumFound = false;
                    currentUnit.TotalEvents -= 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one security record: a user name length byte, then the name with six date bytes
        /// and a target length byte, then the target plus one code byte that selects the
        /// description. Returns false with errorDetail on a timeout or invalid date; otherwise the
        /// event is appended to secDataToStore and traced to the log.
        /// </summary>
        public bool GetSecurityPacket(uint timeout = READ_TIMEOUT_LONG)
        {
            bool retVal = false;
            byte[] dataBuf;
            SecurityEvent secEvent = new SecurityEvent();

            // Source is "TT" plus the serial padded to seven digits, so serial 12345 gives
            // "TT0012345", followed by the unit name when one is set.
            if (!string.IsNullOrWhiteSpace(currentUnit.UnitName))
                secEvent.Source = "TT" + currentUnit.SerialNum.ToString("d7") + " - " + currentUnit.UnitName;
            else
                secEvent.Source = "TT" + currentUnit.SerialNum.ToString("d7");

            retVal = ReceiveBytes(1, out dataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for initial security packet byte.";
                return retVal;
            }

            byte userNameLength = dataBuf[0];

            // Reading userNameLength + 7 bytes at once gets the name, six date bytes at
            // userNameLength to userNameLength + 5, and the target length at userNameLength + 6.
            retVal = ReceiveBytes((UInt16)(userNameLength + 7), out dataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for logged user name bytes.";
                return retVal;
            }

            if (userNameLength > 0)
                secEvent.LoggedInUser = Encoding.ASCII.GetString(dataBuf, 0, (int)userNameLength).Replace((char)0x7F, ((char)0xB0));

            if (string.IsNullOrWhiteSpace(secEvent.LoggedInUser))
                secEvent.LoggedInUser = "-";

            try
            {
                // The date is taken as local time and stored as UTC ticks; an invalid component
                // throws and is reported as a failed read.
                secEvent.EventDateTimeTicks
                    = new DateTime(dataBuf[userNameLength] + 2000, dataBuf[userNameLength + 1],
                        dataBuf[userNameLength + 2], dataBuf[userNameLength + 3],
                        dataBuf[userNameLength + 4], dataBuf[userNameLength + 5])
                    .ToUniversalTime().Ticks;
            }
            catch (Exception e)
            {
                errorDetail = "Exception creating DateTime: " + e.Message;
                return false;
            }

            // secIdChecker compares tick values, so a collision is resolved by moving forward one
            // tick at a time until the value is no longer reported as a duplicate.
            while (secIdChecker.IsDuplicate(secEvent.EventDateTimeTicks))
                secEvent.EventDateTimeTicks++;

            byte targetLength = dataBuf[userNameLength + 6];

            retVal = ReceiveBytes((UInt16)(targetLength + 1), out dataBuf, null, timeout);
            if (!retVal)
            {
                errorDetail = "Timeout waiting for target string bytes.";
                return retVal;
            }

            if (targetLength > 0)
                secEvent.Target = Encoding.ASCII.GetString(dataBuf, 0, (int)targetLength).Replace((char)0x7F, ((char)0xB0));

            if (string.IsNullOrWhiteSpace(secEvent.Target))
                secEvent.Target = "-";

            // The byte after the target selects the description, and unknown codes leave
            // Description unset. SEC_CODE_3CONSEC_SUP_PIN_FAIL also replaces Target with fixed
            // text.
            switch (dataBuf[targetLength])
            {
                case SEC_CODE_PIN_RESET: secEvent.Description = "PIN Reset"; break;
                case SEC_CODE_3CONSEC_LOGIN_FAIL: secEvent.Description = "3 Consecutive Login Failures"; break;
                case SEC_CODE_3CONSEC_SUP_PIN_FAIL:
                    secEvent.Description = "3 Consecutive Failures";
                    secEvent.Target = "Authorization PIN Request";
                    break;
                default: break;
            }

            secDataToStore.Add(secEvent);

            // Ticks are converted back to local time only for this log line.
            App.Logger.Log(NLog.LogLevel.Trace,
                string.Format("SecurityEvent – S:{0}, U:{1}, DT:{2},", secEvent.Source, secEvent.LoggedInUser,
                    new DateTime(Convert.ToInt64(secEvent.EventDateTimeTicks)).ToLocalTime()) +
                " T:" + secEvent.Target +
                ", D:" + secEvent.Description);

            return true;
        }

        /// <summary>
        /// Writes the queued checklist events, then the queued security events, to the database.
        /// Returns false when the checklist insert fails. A duplicate-key failure also exports the
        /// queued events to a CSV file, and if that export succeeds the security events are still
        /// stored before false is returned. Security insert failures are only logged and do not
        /// change the result.
        /// </summary>
        public bool StoreData()
        {
            bool retVal = true;
            // Reset on each call so the flag reflects only this call's checklist insert.
            duplicateDataException = false;

            if (tempDataToStore.Count > 0)
            {
                try
                {
                    Repository.Instance.TTDatabase.InsertEvents(tempDataToStore);
                    // The unit's last connection date is updated only after the event insert
                    // succeeds.
                    currentUnit.LastConnDate = DateTime.Now;
                    Repository.Instance.TTDatabase.SaveUnit(currentUnit);

                    #region VeltadorMonitorHelper
                    // With shift monitoring enabled and an active shift, events timestamped before
                    // the shift end raise its counters. The Answers codes 12–17 match the
                    // OutcomeID values set by GetChkLstPacket, and an event matching neither list
                    // is not counted.
                    if (Repository.Instance.GlobalSettings.EnableVeltadorMonitor &&
                        VeltadorMonitorHelper.ActiveShift != null)
                    {
                        byte[] TempsFails = { 70, 20, 10, 150, 201, 206, 214, 219 };
                        byte[] Answers = { 12, 13, 14, 15, 16, 17 };

                        for (int i = 0; i < tempDataToStore.Count; i++)
                        {
                            TTEvent evt = tempDataToStore[i];

                            if (evt.EventDateTime < VeltadorMonitorHelper.ActiveShiftEnd)
                            {
                                if (Array.Exists(TempsFails, code => code == evt.OutcomeID))
                                    VeltadorMonitorHelper.ActiveShift.TotalTemps++;
                                else if (Array.Exists(Answers, code => code == evt.OutcomeID))
                                    VeltadorMonitorHelper.ActiveShift.TotalAnswers++;
                            }
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, currentUnitSerialNum + "  -  " + e.ToString());

                    // A failure whose message starts with "A duplicate value" is handled as a
                    // duplicate-key error; any other exception only sets retVal to false.
                    if (e.Message.StartsWith("A duplicate value"))
                    {
                        duplicateDataException = true;
                        // The grid is built through Dispatcher.Invoke because WPF controls must be
                        // created on their dispatcher thread; Invoke blocks until the export has
                        // finished.
                        parentWindow.Dispatcher.Invoke(() =>
                        {
                            RadGridView dataGrid = CreateGridView(Schema.ImportTempTakerData);
                            // An OutcomeID column is added to the schema's columns and every
                            // column is made visible, so the export includes all of them.
                            dataGrid.Columns.Add(new GridViewDataColumn
                            {
                                DataMemberBinding = new System.Windows.Data.Binding("OutcomeId")
                                {
                                    Mode = System.Windows.Data.BindingMode.OneTime
                                },
                                UniqueName = "OutcomeID",
                                Header = "OutcomeID"
                            });
                            dataGrid.ItemsSource = tempDataToStore;

                            foreach (var col in dataGrid.Columns)
                            {
                                if (col != null)
                                    col.IsVisible = true;
                            }

                            try
                            {
                                DirectoryInfo dataExportDir = new DirectoryInfo(
                                    System.IO.Path.Combine(App.CommonDataPath, "Archived_Data\\"));
                                if (!dataExportDir.Exists)
                                    dataExportDir.Create();

                                // FileMode.CreateNew throws if the file already exists; the name
                                // carries the time down to the second.
                                using (Stream stream = new FileStream(
                                    System.IO.Path.Combine(App.CommonDataPath, "Archived_Data\\") +
                                    "DuplicateDataException_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".csv",
                                    FileMode.CreateNew, FileAccess.Write, FileShare.None))
                                {
                                    dataGrid.Export(stream, new GridViewExportOptions()
                                    {
                                        Format = ExportFormat.Text,
                                        ShowColumnHeaders = true,
                                        Encoding = Encoding.UTF8
                                    });
                                }
                            }
                            catch (Exception ax)
                            {
                                App.Logger.Log(NLog.LogLevel.Trace,
                                    currentUnitSerialNum +
                                    "  -  Exception while exporting data after duplicateDataException. " + ax.ToString());
                                // A failed export clears duplicateDataException, which makes the
                                // check below return false before any security events are stored.
                                duplicateDataException = false;
                            }
                        });
                    }
                    retVal = false;
                }

                // Execution continues to the security events only when the insert succeeded, or
                // when it hit a duplicate-key failure and the export succeeded.
                if (!retVal && !duplicateDataException)
                    return false;
            }

            if (secDataToStore.Count > 0)
            {
                try
                {
                    Repository.Instance.TTDatabase.InsertSecurityEvents(secDataToStore);
                    Repository.Instance.SecurityEvents = null;  // To force refresh of securityEvents collection.

                    // The notice is shown on the UI thread and skipped while a box with the
                    // AMB_SEC_EVENTS key is open, so repeated uploads do not stack notices.
                    parentWindow.Dispatcher.Invoke(() =>
                    {
                        if (!App.IsWindowOpen<AutoMessageBox>(AMB_SEC_EVENTS))
                            AutoMessageBox.Show(
                                "NOTICE: New security event(s) uploaded. " +
                                "Go to the System → Security tab to review the log.",
                                "Temp-Taker® – Security Notice",
                                AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation,
                                AMB_SEC_EVENTS);
                    });
                }
                catch (Exception e)
                {
                    App.Logger.Log(NLog.LogLevel.Trace,
                        currentUnitSerialNum + "  -  Exception while storing security data. " + e.ToString());
                }
            }

            return retVal;
        }

        #endregion
        #region Write Config Routines

        /// <summary>
        /// Sends CMD_LOAD_CONFIG, waits for an ACK, then runs each section loader in a fixed order.
        /// The first loader that fails stops the sequence, and its errorDetail is prefixed with the
        /// section name. After all sections it sends CMD_END_CONFIG, then one byte from
        /// loadingPrograms (1 for true, 0 for false), and requires a final ACK. writeCharacteristic
        /// and readBuffer are passed unchanged to every step.
        /// </summary>
        public async Task<bool> LoadConfig(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
        {
            bool retVal = false;
            byte[] buff;

            // This one-byte buffer is reused below for the end command and the flag byte.
            byte[] cmdCodeSequence = new byte[1] { CMD_LOAD_CONFIG };

            // If the start command cannot be written, false is returned without running any
            // loader.
            retVal = await WritePacket(cmdCodeSequence, writeCharacteristic);

            if (retVal)
            {
                retVal = ReceiveBytes(1, out buff, readBuffer, READ_TIMEOUT_LONG);
                if (!retVal || buff[0] != ACK)
                {
                    errorDetail = "Did not receive ACK for CMD_LOAD_CONFIG.";
                    return false;
                }

                if (!await LoadItems(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading items." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadProgGroups(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading program groups." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadProgs(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading programs." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadEquips(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading holding groups." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadTilts(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading TILT group." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadCorrOpts(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading corrective options." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadCools(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading cooling." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadCoolCorrOpts(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading cooling corrective options." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadCooks(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading cooking." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadSafeZones(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred loading zones." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadTiltZones(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error ocurred loading TILT temp zones." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadChklsts(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred while loading checklists." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadQuestions(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred while loading questions." + "\n" + errorDetail;
                    return false;
                }
                if (!await LoadQuestionZones(writeCharacteristic, readBuffer))
                {
                    errorDetail = "Error occurred while loading question zones." + "\n" + errorDetail;
                    return false;
                }

                cmdCodeSequence[0] = CMD_END_CONFIG;
                retVal = await WritePacket(cmdCodeSequence, writeCharacteristic);
                if (!retVal)
                {
                    errorDetail = "Error sending CMD_END_CONFIG [" + errorDetail + "]";
                    return false;
                }

                // LoadProgGroups runs earlier in this sequence and sets loadingPrograms when it
                // sends at least one group.
                cmdCodeSequence[0] = Convert.ToByte(loadingPrograms);
                retVal = await WritePacket(cmdCodeSequence, writeCharacteristic);
                if (!retVal)
                {
                    errorDetail = "Error sending isTtIconVisible [" + errorDetail + "]";
                    return false;
                }

                retVal = ReceiveBytes(1, out buff, readBuffer, READ_TIMEOUT_LONG);
                if (!retVal || buff[0] != ACK)
                {
                    errorDetail = "Did not receive end configuration ACK.";
                    return false;
                }

                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Sends the program groups that apply to the current unit, plus at most one built-in
        /// group, as an EE_PROG_GRP_T template: the type byte, a 16-bit count, then for each group
        /// a size byte and a body that the unit must acknowledge. Returns true without sending
        /// anything when no group qualifies, and false with errorDetail when a group holds more
        /// than 15 programs or a write or ACK fails.
        /// </summary>
        public async Task<bool> LoadProgGroups(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // Switches the progress bar to determinate mode with Maximum 100 on the UI thread;
            // each group sent below advances it.
            parentWindow.Dispatcher.Invoke(() =>
            {
                MainWindow mw = (MainWindow)parentWindow;

                mw.processingText.Text = (string)mw.processingText.Tag;
                mw.processingProgressBar.IsIndeterminate = false;
                mw.processingProgressBar.Maximum = 100;
            });

            byte[] buff;
            // The three lists are kept in step: entry i of each describes the same group.
            List<ProgramGroup> groupsToLoad
                = new List<ProgramGroup>(LoadedProgramGroups.Count);
            List<short> groupElemsLength
                = new List<short>(groupsToLoad.Count);
            List<short> firstProgNums
                = new List<short>(groupsToLoad.Count);

            foreach (ProgramGroup grp in LoadedProgramGroups)
            {
                // A group not marked for all units is sent only if its UnitSerialNums list, split
                // on ", ", contains the unit serial as plain decimal text; "4012345, 4012346"
                // matches serial 4012346. A null list skips the group.
                if (!grp.LoadOnAllUnits && grp.UnitSerialNums is null)
                    continue;
                else if (!grp.LoadOnAllUnits && grp.UnitSerialNums != null &&
                    !Array.Exists(grp.UnitSerialNums.Split(new[] { ", " },
                        StringSplitOptions.RemoveEmptyEntries), s => (s == currentUnit.SerialNum.ToString())))
                    continue;

                // A group's programs are those whose GroupID equals its SmallID. Groups with none
                // are skipped, and the first match in LoadedPrograms order supplies the first
                // program number sent to the unit.
                List<IProgram> tempProgramSelection =
                    LoadedPrograms.Where(prog => prog.GroupID == grp.SmallID).ToList();

                if (tempProgramSelection.Count > 15)
                {
                    errorDetail =
                        "The maximum number of loadable programs (" + ((short)15).ToString() +
                        ") in the " + grp.Name + " group has been exceeded.";

                    return false;
                }
                else if (tempProgramSelection.Count > 0)
                {
                    groupsToLoad.Add(grp);
                    groupElemsLength.Add((short)tempProgramSelection.Count);
                    firstProgNums.Add(tempProgramSelection[0].SmallID);
                }
            }

            // With program groups enabled, or no general programs, only the optional all-items
            // group (ID 2, one element, first program 1) is appended. Otherwise the general
            // programs go out as group ID 1, named by the calendar setting, and the all-items
            // entry counts as one extra element of that group.
            if (Repository.Instance.GlobalSettings.EnableProgramGroups ||
                GeneralPrograms.Count == 0) {
                if (Repository.Instance.GlobalSettings.LoadAllItemsProgram)
                {
                    groupsToLoad.Add(new ProgramGroup((short)2,
                        Repository.Instance.GlobalSettings.AllItemsProgramName));
                    groupElemsLength.Add((short)1);
                    firstProgNums.Add((short)1);
                }
            }
            else if (GeneralPrograms.Count > 0)
            {
                if (GeneralPrograms.Count > 15)
                {
                    errorDetail =
                        "The maximum number of loadable programs (" + ((short)15).ToString() +
                        ") has been exceeded.";
                    return false;
                }

                string groupName = Repository.Instance.GlobalSettings.EnableCalendarPrograms ?
                    "General Programs" : "Programs";

                groupsToLoad.Add(new ProgramGroup((short)1, groupName));
                firstProgNums.Add(GeneralPrograms[0].SmallID);

                if (Repository.Instance.GlobalSettings.LoadAllItemsProgram)
                    groupElemsLength.Add((short)(GeneralPrograms.Count + 1));
                else
                    groupElemsLength.Add((short)GeneralPrograms.Count);
            }

            // Nothing is written when no group qualified, so loadingPrograms keeps its previous
            // value.
            ushort loadCnt = (ushort)groupsToLoad.Count;
            if (loadCnt == 0)
                return true;

            loadingPrograms = true;

            buff = new byte[1] { EE_PROG_GRP_T };
            if (!await WritePacket(buff, writeCharacteristic))
            {
                errorDetail = "Error sending template type EE_PROG_GRP_T [" + errorDetail + "]";
                return false;
            }

            // The count is sent as two bytes in the machine's byte order, which is little-endian
            // on Windows.
            buff = BitConverter.GetBytes(loadCnt);
            if (!await WritePacket(buff, writeCharacteristic))
            {
                errorDetail = "Error sending ProGrpsCnt [" + errorDetail + "]";
                return false;
            }

            for (short i = 0; i < loadCnt; ++i)
            {
                await KeepRadioAlive();

                // packetSize counts the size byte itself, the seven header bytes, the name and one
                // trailing byte, so it is 9 plus the name length. For a five-letter name it is 14,
                // the body is 13 bytes, and the trailing byte lands at index 12.
                byte nameStrLen = (byte)EnsureValidLength(groupsToLoad[i].Name);
                byte packetSize = (byte)(0x09 + nameStrLen);

                buff = new byte[1];
                buff[0] = packetSize;
                if (!await WritePacket(buff, writeCharacteristic))
                {
                    errorDetail = "Error sending ProgGrpSize [" + errorDetail + "]";
                    return false;
                }

                // Body layout: bytes 0–1 group ID, 2 zero, 3 element count, 4–5 first program
                // number, 6 name length, then the name, then packetSize repeated as the last byte.
                buff = new byte[packetSize - 1];
                byte[] tmpBuff = BitConverter.GetBytes(groupsToLoad[i].SmallID);
                buff[0] = tmpBuff[0];
                buff[1] = tmpBuff[1];
                buff[2] = (byte)0;
                buff[3] = (byte)groupElemsLength[i];
                tmpBuff = BitConverter.GetBytes(firstProgNums[i]);
                buff[4] = tmpBuff[0];
                buff[5] = tmpBuff[1];
                buff[6] = nameStrLen;
                // Names have char 176 turned back into 0x7F before ASCII encoding, the reverse of
                // the mapping applied when events are read.
                if (nameStrLen > 0)
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(groupsToLoad[i].Name.Replace((char)176, (char)0x7F)), 0, buff, 7, nameStrLen);

                int index = 7 + nameStrLen;
                buff[index] = packetSize;
                if (!await WritePacket(buff, writeCharacteristic))
                {
                    errorDetail = "Error sending program group " + groupsToLoad[i].Name + ". [" + errorDetail + "]";
                    return false;
                }

                // Each group adds an equal share of progressBarPhantomSegWidth, and the bar is set
                // to 50 once the last group is done.
                parentWindow.Dispatcher.Invoke(
                    ()=>((MainWindow)parentWindow).processingProgressBar.Value
                        += Constants.progressBarPhantomSegWidth / loadCnt
                );

                // Each group must be acknowledged before the next is sent; the error reports the
                // received byte and the zero-based group index.
                if (!ReceiveBytes(1, out buff, readBuffer, READ_TIMEOUT_LONG) || buff[0] != ACK)
                {
                    errorDetail = "Problem loading program group '" + groupsToLoad[i].Name + "'.  ";
                    errorDetail += "No ACK: " + buff[0].ToString() + ". Counter: " + i.ToString();
                    return false;
                }
            }

            parentWindow.Dispatcher.Invoke(
                ()=>((MainWindow)parentWindow).processingProgressBar.Value = 50
            );

            return true;
        }
        #endregion
    }
}
