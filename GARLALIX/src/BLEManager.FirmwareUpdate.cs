/*
 * Turns an event's stored temperature fields into display text, runs a firmware update over a
 * Bluetooth LE GATT characteristic, exports events to a CSV file and starts an external SFTP
 * transfer. The temperature helpers share one conversion: the stored short is divided by 100 and
 * 100 is added, then the value is optionally converted to Fahrenheit, and the WebApi3p1 schema
 * forces Celsius with two decimals. For the update, UF sends the command and waits for an ACK,
 * then calls EraseFlash and then ProgramFlash, which feeds rows to WriteRow. Each of UF,
 * EraseFlash and WriteRow writes through WritePacket and reads replies from the shared readBuffer
 * queue through ReceiveBytes, and a failure stops the chain with its reason left in errorDetail.
 * AutoGenerateCsv and ExecuteSftpBatch both use the AutoGenCsv folder under App.CommonDataPath,
 * and MainWindow.IsSftpBatchInUse keeps the SFTP launch from starting twice.
 */
#region Includes

using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows.Controls;
using NLog;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using System.Diagnostics;
using BRADEVAN;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.System.Power;
using System.Threading;

#endregion

namespace GARLALIX
{
    public partial class BLEManager
    {
        /// <summary>
        /// Picks one of three formats by which limits are usable, meaning non-null and above
        /// App.NULL_TEMP_VALUE; if neither is usable it returns "-". Example in Celsius at
        /// resolution 2: ZoneMin -500 and ZoneMax 300 become -5+100=95 and 3+100=103, giving "95.00
        /// - 103.00".
        /// </summary>
        public static string BuildZoneLimitsValue(TTEvent item, ViewSettings settings, Schema schemaType)
        {
            string formatString;
            string returnValue = "-";
            short? ZoneMin = item.ZoneMin;
            short? ZoneMax = item.ZoneMax;
            // The WebApi3p1 schema ignores the user's view settings, so its exports are always
            // Celsius with two decimals.
            char unitsMode = (schemaType == Schema.WebApi3p1) ? 'C' : settings.TempUnits;
            byte resolution = (schemaType == Schema.WebApi3p1) ? (byte)2 : settings.TempRes;
            if (ZoneMin != null && ZoneMax != null && ZoneMin > App.NULL_TEMP_VALUE && ZoneMax > App.NULL_TEMP_VALUE)
            {
                double Value1 = Convert.ToDouble(ZoneMin) / 100 + 100;
                double Value2 = Convert.ToDouble(ZoneMax) / 100 + 100;
                // The format is built from the resolution; for example, resolution 1 gives "{0:F1}
                // - {1:F1}".
                formatString = "{0:F" + resolution.ToString() + "} - {1:F" + resolution.ToString() + "}";
                if (unitsMode == 'F')
                {
                    // Conversion runs after the offset is added, so 95 °C becomes 95*1.8+32 = 203
                    // °F.
                    Value1 = Value1 * 1.8 + 32;
                    Value2 = Value2 * 1.8 + 32;
                }
                returnValue = String.Format(formatString, Value1, Value2);
            }
            else if (ZoneMin != null && ZoneMin > App.NULL_TEMP_VALUE)
            {
                double Value1 = Convert.ToDouble(ZoneMin) / 100 + 100;
                // WebApi3p1 output uses the ASCII ">=" where the on-screen text uses the ≥ symbol;
                // the ZoneMax branch does the same with "<=" and ≤.
                if (schemaType == Schema.WebApi3p1)
                    formatString = ">= {0:F" + resolution.ToString() + "}";
                else
                    formatString = "≥ {0:F" + resolution.ToString() + "}";
                if (unitsMode == 'F')
                {
                    Value1 = Value1 * 1.8 + 32;
                }
                returnValue = String.Format(formatString, Value1);
            }
            else if (ZoneMax != null && ZoneMax > App.NULL_TEMP_VALUE)
            {
                double Value1 = Convert.ToDouble(ZoneMax) / 100 + 100;
                if (schemaType == Schema.WebApi3p1)
                    formatString = "<= {0:F" + resolution.ToString() + "}";
                else
                    formatString = "≤ {0:F" + resolution.ToString() + "}";
                if (unitsMode == 'F')
                {
                    Value1 = Value1 * 1.8 + 32;
                }
                returnValue = String.Format(formatString, Value1);
            }
            return returnValue;
        }

        /// <summary>
        /// Same conversion as the zone limits. Example: Temp 250 gives 2.5+100 = 102.5 °C, which in
        /// Fahrenheit is 102.5*1.8+32 = 216.5, shown as "216.5" at resolution 1.
        /// </summary>
        public static string BuildTempValue(TTEvent item, ViewSettings settings, Schema schemaType)
        {
            string returnValue = "-";
            short? Temp = item.Temp;
            if (Temp != null && Temp > App.NULL_TEMP_VALUE)
            {
                double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                char unitsMode = (schemaType == Schema.WebApi3p1) ? 'C' : settings.TempUnits;
                byte resolution = (schemaType == Schema.WebApi3p1) ? (byte)2 : settings.TempRes;

                if (unitsMode == 'F')
                    Value1 = Value1 * 1.8 + 32;

                // A resolution outside 0 to 2 matches no case, so a valid temperature still
                // returns "-".
                switch (resolution)
                {
                    case 0:
                        returnValue = Value1.ToString("F0");
                        break;
                    case 1:
                        returnValue = Value1.ToString("F1");
                        break;
                    case 2:
                        returnValue = Value1.ToString("F2");
                        break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The outcome code decides which limit the temperature is measured against and which label
        /// is used. The label suffix is built first and the formatted difference is prefixed at the
        /// end. "-" means no group matched or a needed field was null.
        /// </summary>
        public static string BuildTempDiffValue(TTEvent item, ViewSettings settings, Schema schemaType)
        {
            string returnValue = "-";
            double differenceValue = 0;
            byte resolution = (schemaType == Schema.WebApi3p1) ? (byte)2 : settings.TempRes;
            char unitsMode = (schemaType == Schema.WebApi3p1) ? 'C' : settings.TempUnits;
            short? ZoneMin = item.ZoneMin;
            short? ZoneMax = item.ZoneMax;
            short? Temp = item.Temp;
            // OutcomeID is cast straight to MessageCode; a value with no matching group simply
            // leaves "-".
            MessageCode outcomeId = (MessageCode)item.OutcomeID;

            if (outcomeId == MessageCode.MinAlarm || outcomeId == MessageCode.MinReminder
                || outcomeId == MessageCode.ThermometerMinAlarm)
            {
                // For Above Min, need to check Temp relative to ZoneMin, ignoring ZoneMax
                if (Temp != null && ZoneMin != null && ZoneMax != null)
                {
                   // Need to check if real ZoneMin was configured or field was just defaulted to zero
                    // Must check actual min/max limit (entered by user) to determine this
                    if (Math.Abs(ZoneMin.Value - 24) < Math.Abs(ZoneMax.Value - 24)) // True zone min entry
                    {
                        // The difference is taken after any Fahrenheit conversion, so the +32
                        // cancels and only the 1.8 factor remains. Example: Temp 100 and ZoneMin 0
                        // give 101-100 = 1 °C, or 1.8 °F.
                        double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                        double Value2 = Convert.ToDouble(ZoneMin) / 100 + 100;
                        if (unitsMode == 'F')
                        {
                            Value1 = Value1 * 1.8 + 32;
                            Value2 = Value2 * 1.8 + 32;
                        }
                        // Without Math.Abs, a temperature below ZoneMin yields a negative number
                        // in front of "° Above Min".
                        differenceValue = Value1 - Value2;
                        returnValue = "° Above Min";
                    }
                    else // user entered ZoneMax, and zero was set for ZoneMin
                    {
                        double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                        double Value2 = Convert.ToDouble(ZoneMax) / 100 + 100;
                        if (unitsMode == 'F')
                        {
                            Value1 = Value1 * 1.8 + 32;
                            Value2 = Value2 * 1.8 + 32;
                        }
                        // The order is reversed here, so the result is positive when the
                        // temperature is under ZoneMax.
                        differenceValue = Value2 - Value1;
                        returnValue = "° Below Max";
                    }
                }
            }
            else if (outcomeId == MessageCode.MaxAlarm || outcomeId == MessageCode.MaxReminder
                || outcomeId == MessageCode.ThermometerMaxAlarm)
            {
                // For Above Max, need to check Temp relative to ZoneMax, ignoring ZoneMin
                if (Temp != null && ZoneMax != null)
                {
                    double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                    double Value2 = Convert.ToDouble(ZoneMax) / 100 + 100;
                    if (unitsMode == 'F')
                    {
                        Value1 = Value1 * 1.8 + 32;
                        Value2 = Value2 * 1.8 + 32;
                    }
                    // Positive when the temperature exceeds ZoneMax. Example: Temp 500 and ZoneMax
                    // 300 give 105-103 = 2.00 at resolution 2.
                    differenceValue = Value1 - Value2;
                    returnValue = "° Above Max";
                }
            }
            else if (outcomeId == MessageCode.MinMaxReminder || outcomeId == MessageCode.MinMaxAlarmStart
                || outcomeId == MessageCode.MinMaxAlarmEnd || outcomeId == MessageCode.ThermometerMinMaxAlarmStart
                || outcomeId == MessageCode.ThermometerMinMaxAlarmEnd)
            {
                // These start, end and reminder codes are measured against ZoneMax and labelled "°
                // Above Max"; ZoneMin is not consulted.
                if (Temp != null && ZoneMax != null)
                {
                    double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                    double Value2 = Convert.ToDouble(ZoneMax) / 100 + 100;
                    if (unitsMode == 'F')
                    {
                        Value1 = Value1 * 1.8 + 32;
                        Value2 = Value2 * 1.8 + 32;
                    }
                    differenceValue = Value1 - Value2;
                    returnValue = "° Above Max";
                }
            }
            else if (outcomeId == MessageCode.MinMinReminder || outcomeId == MessageCode.MinMinAlarmStart
                || outcomeId == MessageCode.MinMinAlarmEnd || outcomeId == MessageCode.ThermometerMinMinAlarmStart
                || outcomeId == MessageCode.ThermometerMinMinAlarmEnd)
            {
                // These codes use ZoneMin minus Temp, which is positive when the temperature is
                // below the minimum.
                if (Temp != null && ZoneMin != null)
                {
                    double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                    double Value2 = Convert.ToDouble(ZoneMin) / 100 + 100;
                    if (unitsMode == 'F')
                    {
                        Value1 = Value1 * 1.8 + 32;
                        Value2 = Value2 * 1.8 + 32;
                    }
                    differenceValue = Value2 - Value1;
                    returnValue = "° Below Min";
                }
            }
            else if (outcomeId == MessageCode.ThermometerAboveMin)
            {
                if (Temp != null && ZoneMin != null)
                {
                    double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                    double Value2 = Convert.ToDouble(ZoneMin) / 100 + 100;
                    if (unitsMode == 'F')
                    {
                        Value1 = Value1 * 1.8 + 32;
                        Value2 = Value2 * 1.8 + 32;
                    }
                    // Math.Abs removes the sign, so this label always shows a non-negative
                    // magnitude whichever side of ZoneMin the temperature lies.
                    differenceValue = Math.Abs(Value2 - Value1);
                    returnValue = "° Above Min";
                }
            }
            else if (outcomeId == MessageCode.ThermometerBelowMax || outcomeId == MessageCode.ThermometerBelowMaxAlarmStart
                || outcomeId == MessageCode.ThermometerBelowMaxAlarmEnd)
            {
                if (Temp != null && ZoneMax != null)
                {
                    double Value1 = Convert.ToDouble(Temp) / 100 + 100;
                    double Value2 = Convert.ToDouble(ZoneMax) / 100 + 100;
                    if (unitsMode == 'F')
                    {
                        Value1 = Value1 * 1.8 + 32;
                        Value2 = Value2 * 1.8 + 32;
                    }
                    // The absolute value is used here too, so the number is the same whether the
                    // reading is above or below ZoneMax.
                    differenceValue = Math.Abs(Value1 - Value2);
                    returnValue = "° Below Max";
                }
            }

            // A matched group whose resolution is outside 0 to 2 returns the label with no number
            // in front.
            if (returnValue != "-")
            {
                switch (resolution)
                {
                    case 0:
                        // Example: a difference of 1.8 at resolution 0 becomes "2° Above Min".
                        returnValue = differenceValue.ToString("F0") + returnValue;
                        break;
                    case 1:
                        returnValue = differenceValue.ToString("F1") + returnValue;
                        break;
                    case 2:
                        returnValue = differenceValue.ToString("F2") + returnValue;
                        break;
                }
            }
            return returnValue;
        }

        // This utility method compensates for the updated V7 schema that saves
        // degC temps in the database multiplied by 100 to preserve 2 digits of
        // precision.  The caller passes in the field to be processed as a string.
        public static string BuildSingleTargetLimitValue(TTEvent item, string colName)
        {
            // Unlike the other builders, this one returns an empty string rather than "-". It does
            // so for any column name other than TempMin or TempMax, and for a missing or
            // null-marker limit.
            string returnValue = "";
            short? limitVal = null;
            if (colName == "TempMin")
                limitVal = item.ZoneMin;
            else if (colName == "TempMax")
                limitVal = item.ZoneMax;          

            if (limitVal != null && limitVal > App.NULL_TEMP_VALUE)
            {
                double Value1 = Convert.ToDouble(limitVal) / 100 + 100;
                // The output is always two decimals in Celsius with no view settings applied; for
                // example, ZoneMax 550 gives 5.5+100 = "105.50".
                string formatString = "{0:F" + "2" + "}";
                returnValue = String.Format(formatString, Value1);
            }
            return returnValue;
        }

        #region Firmware Update

        /// <summary>
        /// The three stages must run in this order: command and ACK, then erase, then program. The
        /// first failure returns false, with errorDetail set by the failing stage.
        /// </summary>
        public async Task<bool> UF(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            bool status = false;
            byte[] abyte = { CMD_UPDATE_FIRMWARE };
            byte[] inBuffer = new byte[1];

            // Send Update Firmware Command
            abyte[0] = CMD_UPDATE_FIRMWARE;
            // When the write fails, errorDetail already holds WritePacket's reason, which is
            // wrapped in brackets below.
            status = await WritePacket(abyte, writeCharacteristic);
            if (!status)
            {
                errorDetail = "Error sending CMD_UPDATE_FIRMWARE. [" + errorDetail + "]";
                return status;
            }

            // Receive ACK
            status = ReceiveBytes(1, out inBuffer, readBuffer, READ_TIMEOUT_LONG);
            // The short-circuit means inBuffer[0] is only read after ReceiveBytes reports success.
            if (!status || inBuffer[0] != ACK)
            {
                errorDetail = "Did not receive ACK after sending CMD_UPDATE_FIRMWARE.";
                return false;
            }

            // Erase Flash
            status = await EraseFlash(writeCharacteristic, readBuffer);
            if (!status)
                return status;

            // Program Flash using packets
            status = await ProgramFlash(writeCharacteristic, readBuffer);
            if (!status)
                return status;

            return true;
        }

        /// <summary>
        /// Sends a fixed 9-byte erase frame, preceded by its length, and then expects a 5-byte
        /// reply whose third byte echoes the command code.
        /// </summary>
        public async Task<bool> EraseFlash(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            bool status = false;
            byte[] dataBuffer = new byte[9];
            dataBuffer[0] = 0x55; // SOP 0
            dataBuffer[1] = 0x55; // SOP 1
            dataBuffer[2] = 0x03; // ERASE USER FLASH cmd
            dataBuffer[3] = 0xAB;
            dataBuffer[4] = 0x00; // Begin ROW Low
            dataBuffer[5] = 0x00; // Begin ROW High
            dataBuffer[6] = 0x00; // End ROW Low
            dataBuffer[7] = 0x52; // "R" checksum
            dataBuffer[8] = 0x04; // EOP
            byte[] buf1;

            // The length goes first as a 2-byte UInt16 in the machine's byte order; on a
            // little-endian host, 9 is sent as 09 00.
            byte[] lengthBuf = BitConverter.GetBytes(Convert.ToUInt16(dataBuffer.Length));
            // Send Length
            status = await WritePacket(lengthBuf, writeCharacteristic);
            if (!status)
            {
                errorDetail = "Error sending EraseFlash data length. [" + errorDetail + "]";
                return status;
            }
            // Send Data
            status = await WritePacket(dataBuffer, writeCharacteristic);
            if (!status)
            {
                errorDetail = "Error writing EraseFlash data. [" + errorDetail + "]";
                return status;
            }
            // Get Response
            status = ReceiveBytes(5, out buf1, readBuffer, READ_TIMEOUT_LONG);
            // A failed read means no full 5-byte reply arrived within READ_TIMEOUT_LONG.
            if (!status)
            {
                errorDetail = "A timeout occurred while waiting for flash erase response.";
                return status; // Timeout
            }
            // Index 2 of the reply must match the command byte placed at dataBuffer[2]; any other
            // value is reported in errorDetail.
            if (buf1[2] != 0x03) {
                errorDetail = "Problem reading flash erase response. Received [" + buf1[2].ToString() + "].";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the image for the unit's BestMajor.BestMinor.BestBuild version and sends it as
        /// 1376 rows of 517 bytes. The array must therefore hold at least 1376*517 = 711,392 bytes.
        /// The status window is updated after every row and closed both on failure and on success.
        /// </summary>
        public async Task<bool> ProgramFlash(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
        {
            // A new HexStore is created on every call, so no image state carries over between
            // updates.
            hexStore = new HexStore();
            byte[] arrHex = hexStore.GetArray(currentUnit.BestMajor + "." + currentUnit.BestMinor + "." + currentUnit.BestBuild);
            byte[] data = new byte[517];

            // Dispatcher.Invoke runs the status-window changes synchronously on the UI thread,
            // because the update loop runs off that thread after awaits.
            parentWindow.Dispatcher.Invoke(new Action(() =>
            {
                // Update StatusWindow
                statusWindow.Status = "Updating Firmware";
                statusWindow.NumberComplete.Visibility = System.Windows.Visibility.Visible;
                statusWindow.WarningLabel.Visibility = statusWindow.FirmwareWarning.Visibility = System.Windows.Visibility.Visible;
                statusWindow.Percent = 0;
            }));

            // KeepRadioAlive is awaited before each row, so it runs 1376 times over a full update.
            for (int i = 0; i < 1376; i++)
            {
                // Keep radio awake
                await KeepRadioAlive();

                // get row and then send
                for (int j = 0; j < 517; j++)
                    data[j] = arrHex[i * 517 + j];
                // Row i is the slice from i*517 to i*517+516; row 2, for example, starts at byte
                // 1034. Only the final row, i == 1375, is flagged as the last row, which enables
                // the old-firmware tolerance in WriteRow.
                if (!await WriteRow(writeCharacteristic, readBuffer, data, (i == 1375)))
                {
                    // On failure the window is closed and the parent re-enabled here, while
                    // errorDetail keeps WriteRow's reason for the caller.
                    parentWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        if (statusWindow != null && statusWindow.IsVisible) { statusWindow.Close(); }

                        parentWindow.IsEnabled = true;
                    }));
                    return false;
                }
                // Progress is the share of rows done; after row index 687 it is 688/1376*100 = 50.
                parentWindow.Dispatcher.Invoke(new Func<double>(() => { return statusWindow.Percent = ((((i + 1) * 1.0) / 1376) * 100); }));
            }
            parentWindow.Dispatcher.Invoke(new Action(() =>
            {
                parentWindow.Dispatcher.Invoke(new Func<double>(() => { return statusWindow.Percent = 100; }));
                statusWindow.NumberComplete.Visibility = System.Windows.Visibility.Hidden;
                statusWindow.WarningLabel.Visibility = statusWindow.FirmwareWarning.Visibility = System.Windows.Visibility.Hidden;
            }));

            // Thread.Sleep blocks the calling thread for three seconds before the window closes.
            Thread.Sleep(3000);

            // devNeedingDL is set to the unit's serial number only when every row has been
            // written.
            devNeedingDL = currentUnit.SerialNum;
            parentWindow.Dispatcher.Invoke(new Action(() =>
            {
                if (statusWindow != null && statusWindow.IsVisible) { statusWindow.Close(); }

                parentWindow.IsEnabled = true;
            }));

            return true;
        }

        /// <summary>
        /// Frames one row and sends it, making up to four attempts. A frame is two 0x55 start
        /// bytes, the row with escapes, a checksum and a 0x04 end byte. A write failure or timeout
        /// returns at once; only a reply whose third byte is not 0x02 leads to another attempt.
        /// </summary>
        private async Task<bool> WriteRow(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer, byte[] data, bool lastRow = false)
        {
            bool status = false;
            // 1039 bytes covers the worst case: 2 start bytes, all 517 data bytes escaped (1034),
            // an escaped checksum (2) and the end byte (1).
            byte[] dataBuffer = new byte[1039];
            int counter = 0;
            for (int j = 0; j < 4; j++)
            {
                counter = 0;
                // The counter and checksum are reset on each attempt, so a retry rebuilds the
                // identical frame.
                byte packetCheckSum = 0;
                dataBuffer[counter++] = 0x55;
                dataBuffer[counter++] = 0x55;
                // Example: data bytes 12 55 34 are written as 12 05 55 34.
                for (int i = 0; i < data.Length; i++)
                {
                    // SOP, EOP or DLE, prepend with DLE
                    if (data[i] == 0x55 || data[i] == 0x04 || data[i] == 0x05)
                    {
                        dataBuffer[counter++] = 0x05;
                    }
                    dataBuffer[counter++] = data[i];
                    // The checksum adds the unescaped bytes and wraps modulo 256.
                    packetCheckSum += data[i];
                }

                // 2's Complement (most significant byte is msb of first array index)
                packetCheckSum = (byte)~(--packetCheckSum);
                // Add to dataBuffer (prepend check byte with DLE if needed)
                if (packetCheckSum == 0x55 || packetCheckSum == 0x04 || packetCheckSum == 0x05)
                {
                    dataBuffer[counter++] = 0x05;
                }
                // ~(sum-1) equals the two's-complement negative of the sum, so sum plus checksum
                // is 0 modulo 256. For example, a sum of 0x10 becomes 0x0F, then 0xF0.
                dataBuffer[counter++] = packetCheckSum;
                dataBuffer[counter++] = 0x04;

                // The length sent is the full escaped frame length, which varies between rows and
                // lies between 521 and 1039.
                byte[] lengthBuf = BitConverter.GetBytes(Convert.ToUInt16(counter));
                // Send Length
                status = await WritePacket(lengthBuf, writeCharacteristic);
                // The error is swallowed only on the last row for versions below 6.0.51. A 6.0.50
                // unit or any 5.x unit is treated as successful, while a 6.1.0 unit is not,
                // because its minor version is not 0. The same test guards the data write and the
                // reply below.
                if (!status)
                {
                    // If last row, and FW version on handheld is less than 6.0.51, should exit WriteRow without error
                    // due to defect in old handheld FW
                    if (!lastRow || ((currentUnit.VersionMajor >= 6) && (currentUnit.VersionMajor != 6 || currentUnit.VersionMinor != 0 || currentUnit.VersionBuild >= 51)))
                    {
                        errorDetail = "Error sending WriteRow data length. [" + errorDetail + "]" + (lastRow ? " Last row." : "");
                        return status;
                    }
                    else
                    {
                        App.Logger.Log(LogLevel.Trace, "Pre-6.0.51.0 firmware patch A executed on unit " + currentUnitSerialNum);
                        return true;
                    }
                }
                // Send Data
                lengthBuf = new byte[counter];
                // A buffer of exactly counter bytes is copied so that the unused tail of
                // dataBuffer is not sent.
                Array.Copy(dataBuffer, 0, lengthBuf, 0, counter);
                status = await WritePacket(lengthBuf, writeCharacteristic);
                if (!status)
                {
                    // If last row, and FW version on handheld is less than 6.0.51, should exit WriteRow without error
                    // due to defect in old handheld FW                    
                    if (!lastRow || ((currentUnit.VersionMajor >= 6) && (currentUnit.VersionMajor != 6 || currentUnit.VersionMinor != 0 || currentUnit.VersionBuild >= 51)))
                    {
                        errorDetail = "Error writing firmware update row. [" + errorDetail + "]" + (lastRow ? " Last row." : "");
                        return status;
                    }
                    else
                    {
                        App.Logger.Log(LogLevel.Trace, "Pre-6.0.51.0 firmware patch B executed on unit " + currentUnitSerialNum);
                        return true;
                    }
                        
                }
                // Get Response
                status = ReceiveBytes(5, out byte[] buf1, readBuffer, READ_TIMEOUT_LONG);
                // A timeout has the same last-row exemption as the two write failures.
                if (!status)
                {
                    // If last row, and FW version on handheld is less than 6.0.51, should exit WriteRow without error
                    // due to defect in old handheld FW                    
                    if (!lastRow || ((currentUnit.VersionMajor >= 6) && (currentUnit.VersionMajor != 6 || currentUnit.VersionMinor != 0 || currentUnit.VersionBuild >= 51)))
                    {
                        errorDetail = "A timeout occurred while waiting for write row response." + (lastRow ? " Last row." : "");
                        return status; // Timeout waiting for RF peripheral response
                    }
                    else
                    {
                        App.Logger.Log(LogLevel.Trace, "Pre-6.0.51.0 firmware patch C executed on unit " + currentUnitSerialNum);
                        return true;
                    }
                }
                // A third reply byte of 0x02 accepts the row; any other value resends it, and
                // after the fourth reply the row fails with the last received value.
                if (buf1[2] == 0x02)// bytes.received[2] == USER_FLASH_WRITE_ROW_CMD
                    break;
                else
                {
                    if (j == 3)
                    {
                        errorDetail = "Problem sending row to flash. Received [" + buf1[2].ToString() + "]." + (lastRow ? " Last row." : "");
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Exports the events to a new CSV file in the AutoGenCsv folder and returns false for an
        /// empty list or for any exception during export.
        /// </summary>
        public bool AutoGenerateCsv(List<TTEvent> source)
        {
            if (source.Count == 0)
                return false;

            bool status = true;
            // The serial number is "5" plus characters 7 to 12 of the first EventNum, so EventNum
            // needs at least 13 characters. For example, 1234567890123 gives "5890123".
            string serNum = "5" + source[0].EventNum.ToString().Substring(7, 6); 

            // The grid and all file work run synchronously on the UI thread; status is captured by
            // the closure and read after Invoke returns.
            parentWindow.Dispatcher.Invoke(new Action(() =>
            {
                RadGridView tempGridView = CreateGridView(Schema.WebApi3p1);
                tempGridView.ItemsSource = source;

                // Every column is set visible before export, whatever view setting hid it.
                foreach (Telerik.Windows.Controls.GridViewColumn item in tempGridView.Columns)
                {
                    if (item != null)
                        item.IsVisible = true;
                }

                try
                {
                    // Create AutoGenCsv directory if it doesn't exist
                    string autoGenCsvDirName = App.CommonDataPath + "AutoGenCsv\\";
                    DirectoryInfo autoGenCsvDir = new DirectoryInfo(autoGenCsvDirName);
                    if (!autoGenCsvDir.Exists)
                        autoGenCsvDir.Create();

                    // Check if optional filenamePrefix.txt file exists, and get prefix from its contents if it does
                    string prefix = string.Empty;
                    // Only the first non-blank line of filenamePrefix.txt counts. The line
                    // "<subtitle>", matched in any case, takes up to 7 characters of the report
                    // subtitle; any other line is used directly. In both cases invalid filename
                    // characters are removed and "_" is appended.
                    string prefixFilePath = autoGenCsvDir.FullName + "\\" + "filenamePrefix.txt";
                    if (File.Exists(prefixFilePath))
                    {
                        foreach (string line in System.IO.File.ReadLines(prefixFilePath))
                        {
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                if (line.ToLower() == "<subtitle>")
                                {
                                    // Example: the subtitle "Warehouse North" yields the prefix
                                    // "Warehou_".
                                    int subtitleLength = BRADEVAN.Repository.Instance.GlobalSettings.ReportSubtitle.Length > 7 ? 7 : BRADEVAN.Repository.Instance.GlobalSettings.ReportSubtitle.Length;
                                    prefix = BRADEVAN.Repository.Instance.GlobalSettings.ReportSubtitle.Substring(0, subtitleLength).ReplaceInvalidFileNameChars("")+"_";
                                }
                                else
                                    prefix = line.ReplaceInvalidFileNameChars("")+"_"; // In the file, prefix must be all on one line

                                break; // Only read first line
                            }
                        }
                    }

                    // Create csv file
                    // Final format: [SubtitleOrCustomPrefix_]SerialNumber_TimezoneOffset_DST_yymmdd_HHmmssfff(x).csv
                    // DST is '1' while daylight saving time is in effect, otherwise '0'.
                    // (x) is only appended when a file with the same name already exists.
                    var filename = prefix + serNum + "_" + System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours + "_" +
                        (System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ? '1' : '0') + "_" + DateTime.UtcNow.ToString("yyMMdd_HHmmssfff");
                    // The offset and DST flag come from local time, while the timestamp is UTC.
                    // .Hours drops minutes, so an offset of +05:30 is written as 5.
                    string filenameNoExtension = filename;
                    int i = 1;
                    // Path.Combine with a single argument returns it unchanged.
                    string filepath = Path.Combine(autoGenCsvDirName + filename + ".csv");
                    FileInfo fi = new FileInfo(filepath);
                    // i starts at 1 and is pre-incremented, so the first clash gives "(2)", the
                    // next "(3)", and so on.
                    while (fi.Exists)
                    {
                        filename = filenameNoExtension + "(" + (++i) + ")";
                        filepath = Path.Combine(autoGenCsvDirName + filename + ".csv");
                        fi = new FileInfo(filepath);
                    }

                    // Using with-block will automatically close the stream when the block goes out of scope
                    using (Stream str = new FileStream(filepath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        // FileMode.CreateNew throws if the file appears after the existence check;
                        // that exception is caught and returns false.
                        tempGridView.Export(str, new GridViewExportOptions()
                        {
                            Format = ExportFormat.Csv,
                            ShowColumnHeaders = true,
                            Encoding = System.Text.Encoding.UTF8
                        });
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + "  -  " + ex.ToString());
                    status = false;
                }
            }));

            return status;
        }

        // This method checks whether sftp upload batch script is still running and launches it if not
        // A caller of this method is expected to check whether MainWindow.IsSftpBatchInUse is true after calling this method to confirm run
        public void ExecuteSftpBatch()
        {
            // Every file the transfer needs is looked up in the same AutoGenCsv folder that
            // AutoGenerateCsv writes to.
            string autoGenCsvDirName = App.CommonDataPath + "AutoGenCsv\\";
            string psftpFullFilename = autoGenCsvDirName + "psftp.exe";
            string configIniFilename = autoGenCsvDirName + "config.ini";
            // 6 is only the initial capacity; config.ini may hold any number of lines.
            Dictionary<string, string> configDict = new Dictionary<string, string>(6);

            KeepRadioAlive();

            try
            {
                // Check whether autoGenCsv directory exists (and that sftp batch is not already being executed)
                if (!MainWindow.IsSftpBatchInUse && new DirectoryInfo(autoGenCsvDirName).Exists)
                {
                    // The flag is set before config.ini is read. Any exception below, such as a
                    // missing file, a duplicate key or a missing username, hostname or password,
                    // is caught and clears the flag.
                    MainWindow.IsSftpBatchInUse = true;

                    // Read config.ini file into dictionary, split on ':', '=' or ' '
                    foreach (var line in System.IO.File.ReadLines(configIniFilename))
                    {
                        // Each line is split at the first ':', '=' or space. The key is
                        // lower-cased and the value trimmed, so "Port = 22" gives key "port" and
                        // value "22" (a ':' or '=' after a space split is dropped); lines starting
                        // with a separator, or with none, are skipped.
                        int splitIndex = line.IndexOfAny(new char[] { ':', '=', ' ' });
                        // Dictionary.Add throws on a repeated key, such as a second "Port" line,
                        // which ends the launch through the catch.
                        if (splitIndex > 0)
                            configDict.Add(line.Substring(0, splitIndex).ToLower(), ConfigValue(line, splitIndex));
                    }

                    // Execute sftp batch script
                    Process CmdProcess = new Process();
                    CmdProcess.StartInfo.FileName = psftpFullFilename;
                    // Example: port 22, username u, hostname h and password p give -v -P "22"
                    // "u@h" -pw "p" -b "...psftpScript.src". The -P option is left out when no
                    // port entry exists.
                    CmdProcess.StartInfo.Arguments = "-v " + (configDict.ContainsKey("port") && configDict["port"] != null ? "-P " + QuoteCommandLineArgument(configDict["port"]) + " " : "") +
                        QuoteCommandLineArgument(configDict["username"] + "@" + configDict["hostname"]) + " -pw " + QuoteCommandLineArgument(configDict["password"]) + " -b \"" + autoGenCsvDirName + "psftpScript.src\"";

                    // to hide CMD, must redirect output, including error, and not attempt to automatically process input
                    CmdProcess.StartInfo.CreateNoWindow = true;
                    // Standard stream redirection needs UseShellExecute set to false.
                    CmdProcess.StartInfo.UseShellExecute = false;
                    CmdProcess.StartInfo.RedirectStandardInput = true;
                    CmdProcess.StartInfo.RedirectStandardError = true;
                    CmdProcess.StartInfo.RedirectStandardOutput = true;

                    // Attach handlers for receiving asyncronous output stream
                    CmdProcess.OutputDataReceived += new DataReceivedEventHandler(BatchOutputHandler);
                    CmdProcess.ErrorDataReceived += new DataReceivedEventHandler(BatchErrorHandler);
                    // Exited is raised only when EnableRaisingEvents is true.
                    CmdProcess.EnableRaisingEvents = true;
                    CmdProcess.Exited += new System.EventHandler(BatchProcessExited);

                    // Start the process and detach a thread for reading the streams
                    CmdProcess.Start();

                    // Answer 'n' to a possible host key prompt
                    using (StreamWriter sw = CmdProcess.StandardInput)
                    {
                        sw.WriteLine("n");
                    }

                    // The output and error handlers receive nothing until these asynchronous reads
                    // begin.
                    CmdProcess.BeginOutputReadLine();
                    CmdProcess.BeginErrorReadLine();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + "  -  Exception in ExecuteSftpBatch(). " + ex.ToString());
                MainWindow.IsSftpBatchInUse = false;
            }
        }

        // Wraps a value in quotes so that it is passed to the process as a single argument
        private static string QuoteCommandLineArgument(string value)
        {
            // Follows the usual Windows argument rules: a run of backslashes is kept as-is unless
            // a quote follows it. Before a quote the run is doubled plus one; at the end it is
            // doubled so the closing quote is not escaped. Examples: a"b becomes "a\"b", and
            // C:\dir\ becomes "C:\dir\\".
            if (value == null)
                value = string.Empty;
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Example: two backslashes followed by a quote give 2*2+1 = 5 backslashes before
                // the quote.
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
