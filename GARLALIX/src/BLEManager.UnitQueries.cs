/*
 * Runs the PC side of a byte-level command protocol with a connected handheld unit over Bluetooth
 * LE GATT. Each query writes a command code through WritePacket, waits for a one-byte ACK from the
 * shared read queue via ReceiveBytes, then reads fixed-length or length-prefixed fields and stores
 * them on currentUnit. GetConstProperties finds or creates currentUnit and sets
 * currentUnitSerialNum, which the other methods read, so it has to run first. IsFirmwareOk is the
 * decision point after a connection: it can resync with IsCommSynced, re-read properties, check
 * pairing through IsDevPaired2Me, and for outdated firmware upload stored data through
 * IsDLPossible before attempting the update. Most failures return false and leave a message in the
 * shared errorDetail field, which callers wrap in their own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using System.Windows;
using System.Text;
using System.Collections.Concurrent;
using BRADEVAN;
using System.Windows.Interactivity;
using System.Net.Http;
using Telerik.Windows.Controls.GridView;
using BRADEVAN.BluetoothLE;
using System.Threading;
using NLog;

namespace GARLALIX
{
	public partial class BLEManager
	{
		#region ====== Get Data from Handheld Unit ==================================================

		/// <summary>
		/// Reads the unit's fixed identity fields in a set order: a 4-byte serial, a 1-byte PCB
		/// revision, a 1-byte BOM revision and a 3-byte manufacturing date, then answers with an
		/// ACK. Each field is read separately so that a timeout names the missing field in
		/// errorDetail.
		/// </summary>
		public async Task<bool> GetConstProperties(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
		{
			byte[] cmdCodeSequence = new byte[1] { CMD_GET_CONST_PROPS };

			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = currentUnitSerialNum + " Error sending CMD_GET_CONST_PROPS. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out byte[] returnBuffer, readBuffer, READ_TIMEOUT_LONG) || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_GET_CONST_PROPS.";
				return false;
			}

			if (!ReceiveBytes(4, out returnBuffer, readBuffer, READ_TIMEOUT_LONG))
			{
				errorDetail = "Timeout waiting for UnitSerialNum.";
				return false;
			}

			// Decoded in the host's byte order. On a little-endian PC the bytes 39 30 00 00 give
			// 12345, and the label becomes TT12345.
			int serialNum = BitConverter.ToInt32(returnBuffer, 0);

			this.currentUnitSerialNum = "TT" + serialNum.ToString();

			// Matches the serial against the cached unit list. An unknown serial gets a new
			// HandheldUnit, which is not added to the list here, and isKnownUnit records which
			// case applied.
			currentUnit = Repository.Instance.HandheldUnits.FirstOrDefault(unit => unit.SerialNum == serialNum);

			if (currentUnit == null)
			{
				isKnownUnit = false;
				currentUnit = new HandheldUnit { SerialNum = serialNum };
			}
			else { isKnownUnit = true; }

			currentUnit.LastConnDate = DateTime.Now;

			if (!ReceiveBytes(1, out returnBuffer, readBuffer, READ_TIMEOUT_LONG))
			{
				errorDetail = "Timeout waiting for PcbRev.";
				return false;
			}
			// The revision byte is kept as a character, so 0x42 is stored as 'B'.
			currentUnit.PcbRev = (char) returnBuffer[0];

			if (!ReceiveBytes(1, out returnBuffer, readBuffer, READ_TIMEOUT_LONG))
			{
				errorDetail = "Timeout waiting for BomRev.";
				return false;
			}
			currentUnit.BomRev = returnBuffer[0];

			if (!ReceiveBytes(3, out returnBuffer, readBuffer, READ_TIMEOUT_LONG))
			{
				errorDetail = "Timeout waiting for UnitMfgDate.";
				return false;
			}
			try
			{
				// The bytes are the year offset from 2000, the month and the day, so 24 3 15 gives
				// 2024-03-15. An impossible combination such as month 0 makes the constructor
				// throw, and the catch stores DateTime.MinValue instead of failing the whole read.
				currentUnit.MfgDate = new DateTime(returnBuffer[0] + 2000, returnBuffer[1], returnBuffer[2]);
			}
			catch (Exception ex)
			{
				currentUnit.MfgDate = DateTime.MinValue;
				App.Logger.Log(LogLevel.Trace, $"{currentUnitSerialNum}  -  {ex.ToString()}");
			}

			// Reuses the command array to send the closing ACK. A failed write still fails the
			// method, even though every field has already been stored on currentUnit.
			cmdCodeSequence[0] = ACK;
			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = "Error sending ACK. [" + errorDetail + "]";
				return false;
			}

			return true;
		}


		/// <summary>
		/// Runs as two stages: the command and its ACK, then a 7-byte local timestamp and a second
		/// ACK.
		/// </summary>
		public async Task<bool> SetDateTime(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null, uint timeout = READ_TIMEOUT_LONG)
		{
			byte[] cmdCodeSequence = new byte[1] { CMD_SET_DATE_TIME };

			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = "Error sending CMD_SET_DATE_TIME. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out byte[] returnBuffer, readBuffer, timeout) || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_SET_DATE_TIME.";
				return false;
			}

			returnBuffer = new byte[7];

			// Sets the time 1.5 seconds ahead of now. At 14:05:58.700 the sent minute is 6 and the
			// sent second is 0.
			DateTime dtToSet = DateTime.Now.AddMilliseconds(1500);

			// The year goes out as an offset from 2000, so 2025 becomes 25. Convert.ToByte throws
			// OverflowException if the offset is outside 0 to 255.
			returnBuffer[0] = Convert.ToByte(dtToSet.Year - 2000);
			returnBuffer[1] = Convert.ToByte(dtToSet.Month);
			returnBuffer[2] = Convert.ToByte(dtToSet.Day);
			// Converts the enum's number, which runs from Sunday as 0 to Saturday as 6.
			returnBuffer[3] = Convert.ToByte(dtToSet.DayOfWeek);
			returnBuffer[4] = Convert.ToByte(dtToSet.Hour);
			returnBuffer[5] = Convert.ToByte(dtToSet.Minute);
			returnBuffer[6] = Convert.ToByte(dtToSet.Second);

			if (!await WritePacket(returnBuffer, writeCharacteristic))
			{
				errorDetail = "Error sending datetime value. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out returnBuffer, readBuffer, timeout) || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending DateTime.";
				return false;
			}

			return true;
		}


		/// <summary>
		/// Writes a new serial into the unit: the command and its ACK, then a fixed three-byte
		/// sequence ending in the command code, then the 4-byte serial, then a final ACK. No ACK is
		/// read between the three-byte sequence and the serial, so those two writes go out back to
		/// back.
		/// </summary>
		public async Task<bool> SetUnitSN(int newSerialNum, GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer, uint timeout = READ_TIMEOUT_LONG)
		{
			byte[] cmdCodeSequence = new byte[1] { CMD_SET_UNIT_SN };

			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = "Error sending CMD_SET_UNIT_SN. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out byte[] returnBuffer, readBuffer, timeout) || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_SET_UNIT_SN.";
				return false;
			}

			returnBuffer = new byte[3] { 0xAA, 0xD5, CMD_SET_UNIT_SN };

			if (!await WritePacket(returnBuffer, writeCharacteristic))
			{
				errorDetail = "Error authenticating CMD_SET_UNIT_SN. [" + errorDetail + "]";
				return false;
			}

			// Encoded in host byte order, the inverse of the decoding in GetConstProperties. On a
			// little-endian PC, 12345 is sent as 39 30 00 00.
			returnBuffer = BitConverter.GetBytes(newSerialNum);

			if (!await WritePacket(returnBuffer, writeCharacteristic))
			{
				errorDetail = "Error sending new serial num. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out returnBuffer, readBuffer, timeout) || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending serial num. Received " + returnBuffer[0].ToString();
				return false;
			}

			return true;
		}


		/// <summary>
		/// Reads the variable properties into currentUnit, which must already be set: firmware
		/// version, last calibration date, calibrated-by name and probe type, then ends with an
		/// ACK. GotUnitPropsCount goes up by one only when the whole exchange succeeds.
		/// </summary>
		public async Task<bool> GetUnitProperties(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null, uint timeout = READ_TIMEOUT_LONG)
		{
			bool status = false;

			byte[] cmdCodeSequence = new byte[] { CMD_GET_UNIT_PROPS };
			byte[] returnBuffer = new byte[1];

			await KeepRadioAlive();

			status = await WritePacket(cmdCodeSequence, writeCharacteristic);
			if (!status)
			{
				errorDetail = "Error sending CMD_GET_UNIT_PROPS. [" + errorDetail + "]";
				return status;
			}

			status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
			if (!status || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_GET_UNIT_PROPS.";
				return false;
			}

			status = ReceiveBytes(4, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for unit FirmwareVerNum.";
				return status;
			}
			// The four bytes map in order to major, minor, build and revision, so 06 00 2C 01
			// reads as version 6.0.44.1.
			currentUnit.VersionMajor = returnBuffer[0];
			currentUnit.VersionMinor = returnBuffer[1];
			currentUnit.VersionBuild = returnBuffer[2];
			currentUnit.VersionRevision = returnBuffer[3];

			status = ReceiveBytes(3, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for unit LastCalDate.";
				return status;
			}
			// When the three bytes do not form a valid date, this falls back to 2000-01-01, unlike
			// the DateTime.MinValue used for the manufacturing date.
			try
			{
				currentUnit.LastCalibrationDate = new DateTime(returnBuffer[0] + 2000, returnBuffer[1], returnBuffer[2]);
			}
			catch (Exception ex)
			{
				currentUnit.LastCalibrationDate = new DateTime(2000, 1, 1);
				App.Logger.Log(LogLevel.Trace, $"{currentUnitSerialNum}  -  {ex.ToString()}");
			}

			status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for unit LastCalNameLen.";
				return status;
			}

			// The name is length-prefixed: the byte just read is the count, so 05 followed by five
			// ASCII bytes yields a five-character name. One prefix byte limits the name to 255
			// characters.
			status = ReceiveBytes(returnBuffer[0], out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for unit LastCalNameString.";
				return status;
			}
			currentUnit.LastCalibratedBy = Encoding.ASCII.GetString(returnBuffer);

			status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for unit ProbeType.";
				return status;
			}
			currentUnit.ProbeType = returnBuffer[0];

			cmdCodeSequence[0] = ACK;
			status = await WritePacket(cmdCodeSequence, writeCharacteristic);
			if (!status)
			{
				errorDetail = "Error sending final ACK in GetUnitProperties. [" + errorDetail + "]";
				return status;
			}

			// In factory-calibration mode, the first successful read (count still 0) replaces the
			// calibration date with a fixed past date. The today check in IsFirmwareOk, which also
			// needs a count above 1, can therefore only pass after a later read reports today's
			// date.
			if (Repository.Instance.GlobalSettings.IsFactCalMode && currentUnit.GotUnitPropsCount == 0)
				currentUnit.LastCalibrationDate = new DateTime(2010, 8, 11);
			currentUnit.GotUnitPropsCount++;

			return true;
		}


		/// <summary>
		/// Enables automatic factory calibration only on firmware 6.0.11 or later; older units get
		/// errorDetail "BACKWARD" and nothing is sent. Follows the same pattern as SetUnitSN
		/// (command, ACK, three-byte sequence), then sends the temperature stability time setting
		/// before the final ACK.
		/// </summary>
		public async Task<bool> EnAutoFactCal(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer, uint timeout = READ_TIMEOUT_LONG)
		{
			// Relies on GetUnitProperties having filled the version fields. For example, 5.9.0 and
			// 6.0.10 are rejected, while 6.0.11 and 7.0.0 go on.
			if ((currentUnit.VersionMajor < 6) || (currentUnit.VersionMajor == 6 && currentUnit.VersionMinor == 0 && currentUnit.VersionBuild < 11))
			{
				errorDetail = "BACKWARD";
				return false;
			}

			byte[] cmdCodeSequence = new byte[1] { CMD_EN_AUTO_FACT_CAL };
			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = "Error sending CMD_EN_AUTO_FACT_CAL. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out byte[] dataBuffer, readBuffer, timeout) || dataBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_EN_AUTO_FACT_CAL.";
				return false;
			}

			cmdCodeSequence = new byte[3] { 0xAA, 0xD5, CMD_EN_AUTO_FACT_CAL };
			if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
			{
				errorDetail = "Error authenticating CMD_EN_AUTO_FACT_CAL. [" + errorDetail + "]";
				return false;
			}

			// BitConverter.GetBytes gives the setting's bytes in host order; how many bytes
			// depends on the setting's declared type.
			dataBuffer = BitConverter.GetBytes(Repository.Instance.GlobalSettings.TempStabilityElapsedTime);
			if (!await WritePacket(dataBuffer, writeCharacteristic))
			{
				errorDetail = "Error sending TempStabilityElapsedTime. [" + errorDetail + "]";
				return false;
			}

			if (!await WritePacket(dataBuffer, writeCharacteristic))
			{
				errorDetail = "Error sending TempStabilityElapsedTime. [" + errorDetail + "]";
				return false;
			}

			if (!ReceiveBytes(1, out dataBuffer, readBuffer, timeout) || dataBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after authenticating CMD_EN_AUTO_FACT_CAL. Received " + dataBuffer[0].ToString();
				return false;
			}

			return true;
		}


		/// <summary>
		/// Decides whether the connection may continue normally. It returns true only when the
		/// firmware is current and the unit is paired to this PC. Every other path returns false,
		/// including factory-calibration mode, firmware newer than this software knows, a blocked
		/// or refused download, and any firmware update attempt.
		/// </summary>
		public async Task<bool> IsFirmwareOk(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
		{
			errorDetail = "";
			bool status;

			// After a lost connection, the link is resynced before anything else. In
			// factory-calibration mode a paired unit is re-armed with EnAutoFactCal; in normal
			// mode the properties are re-read and saved. WasPrevConnLost is cleared only on those
			// two success paths, so later connections retry them.
			if (currentUnit.WasPrevConnLost)
			{
				status = await IsCommSynced(0xC7, writeCharacteristic, readBuffer);
				if (!status)
				{
					return false;
				}

				if (Repository.Instance.GlobalSettings.IsFactCalMode)
				{
					if (currentUnit.IsDevPaired2Me)
					{
						status = await EnAutoFactCal(writeCharacteristic, readBuffer, READ_TIMEOUT_LONG);
						if (!status)
						{
							string msg = "IsFirmwareOk returning false for " + currentUnitSerialNum + " because EnAutoFactCal call failed. [" + errorDetail + "]";
							App.Logger.Log(LogLevel.Trace, msg);
							return false;
						}
						currentUnit.WasPrevConnLost = false;
					}
					else
					{
						await Nop(writeCharacteristic, readBuffer);
					}
				}

				else
				{
					status = await GetUnitProperties(writeCharacteristic, readBuffer, READ_TIMEOUT_LONG);
					if (!status)
					{
						string msg = "IsFirmwareOk returning false for " + currentUnitSerialNum + " because failed to get unit properties. [" + errorDetail + "]";
						App.Logger.Log(LogLevel.Trace, msg);
						return false;
					}
					Repository.Instance.TTDatabase.SaveUnit(currentUnit);
					currentUnit.WasPrevConnLost = false;
				}
			}

			// Factory-calibration mode always returns false from here. A paired unit that has been
			// read more than once and reports today's calibration date is first written to the
			// calibration log, with backtick-separated fields, and then unpaired.
			if (Repository.Instance.GlobalSettings.IsFactCalMode)
			{
				status = currentUnit.IsDevPaired2Me;
				if (!status)
				{
					status = await IsDevPaired2Me(writeCharacteristic, readBuffer, READ_TIMEOUT_LONG);
				}
				if (status)
				{
					if (currentUnit.GotUnitPropsCount > 1 && currentUnit.LastCalibrationDate == DateTime.Today)
					{
						App.CalLogger.Log(LogLevel.Trace, $"{App.CurrentVersionNum}` {currentUnitSerialNum}` PCB Rev {currentUnit.PcbRev.ToString()}` Firmware: {currentUnit.GetFirmwareVersion()}` Mfg: {currentUnit.MfgDate.ToString("yyyy-MM-dd")}` Probe Type: {currentUnit.GetProbeType()}");
						await UnpairDevice(currentConnectedDevice, null, false, true);
						return false;
					}
					else { return false; }
				}
				else { return false; }
			}

			// Any status other than CurrentFirmware and FutureFirmware goes on toward an update.
			byte firmwareStatus = currentUnit.GetFirmwareStatus();

			if (firmwareStatus == HandheldUnit.VersionStatus.CurrentFirmware)
			{
				status = currentUnit.IsDevPaired2Me;
				if (!status)
				{
					status = await IsDevPaired2Me(writeCharacteristic, readBuffer, READ_TIMEOUT_LONG);
				}
				if (status)
				{
					return true;
				}
				else { return false; }
			}

			// For firmware newer than this software knows, the warning box is shown once per unit,
			// tracked by FWMessageDisplayed. It is posted to the UI thread under a window name
			// that CloseAutoMessageByName can later target.
			if (firmwareStatus == HandheldUnit.VersionStatus.FutureFirmware)
			{
				currentUnit.IsFirmwareFuture = true;
				if (!currentUnit.FWMessageDisplayed)
				{
					string msg = "The Prep n Temp® software running on this tablet/PC must be updated in order to work with the connected device (" + currentUnitSerialNum + ")." +
								" Download and install the latest update from updates.example or contact VELTADOR Tech Support for assistance.";
					string wndName = AMB_FIRMWARE_WARNING + currentUnitSerialNum;
					parentWindow.Dispatcher.InvokeAsync(() =>
					{
						AutoMessageBox.Show(msg, "Incompatible Software Version", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
					});
					currentUnit.FWMessageDisplayed = true;
				}

				return false;
			}

			// Under this test, older firmware skips the pairing query: 5.0.21 is not queried,
			// while 5.0.22, 5.1.0 and 6.0.0 are.
			if (!currentUnit.IsDevPaired2Me)
			{
				if ((currentUnit.VersionMajor > 5) || (currentUnit.VersionMinor > 0) || (currentUnit.VersionBuild >= 22))
				{
					status = await IsDevPaired2Me(writeCharacteristic, readBuffer, READ_TIMEOUT_LONG);
					if (!status)
					{
						return false;
					}
				}
			}

			// Stops without contacting the unit when it is already marked as blocked or when an
			// auto-update window is open.
			if (currentUnit.IsDLBlocked || MainWindow.AutoUpdateWndOpen)
			{
				return false;
			}

			// IsDLPossible sets isReadOnlyStation, isWriteOnlyStation and wasCommSessStarted,
			// which the branches below read to choose the block flag and the message.
			status = await IsDLPossible(writeCharacteristic, readBuffer);
			if (!status)
			{
				// Setting IsDLBlocked makes later calls for this unit stop at the blocked check
				// above instead of trying the download again.
				if (isReadOnlyStation || wasCommSessStarted)
				{
					currentUnit.IsDLBlocked = true;
				}

				if (isReadOnlyStation)
				{
					// Closes any earlier firmware warning for this unit, so the new box, which
					// uses the same name, replaces it.
					CloseAutoMessageByName(AMB_FIRMWARE_WARNING + currentUnitSerialNum);
					string msg = "An important firmware update is available for the connected device (" + currentUnitSerialNum + ")." +
								" However, this station only allows the uploading of data (see the Station Functionality section of the System → Security tab)." +
								" If the device is paired to another PC running the Temp-Taker® application, make sure the application is up-to-date" +
								" and then allow the device to connect to that PC via Bluetooth." +
								" If Station Functionality is configured properly, the device firmware will be updated." +
								" Thereafter, pair the device to this PC.";
					string wndName = AMB_FIRMWARE_WARNING + currentUnitSerialNum;
					parentWindow.Dispatcher.InvokeAsync(() =>
					{
						AutoMessageBox.Show(msg, "Unable to Update Firmware", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
						if (statusWindow != null && statusWindow.IsVisible)
						{
							statusWindow.Close();
						}
						parentWindow.IsEnabled = true;
					});
				}
				if (isWriteOnlyStation)
				{
					string msg = "An updated version of the firmware is available for the connected device (" + currentUnitSerialNum + ")." +
						" However, the update process cannot proceed until the data currently stored in the unit is uploaded to a PC." +
						" Current security settings prohibit data from uploading to this station. If the device is paired to another PC running the Temp-Taker® application, allow the device to connect to that PC via Bluetooth so the data can be uploaded." +
						"\n\nSee Station Functionality section of System → Security tab.";
					string wndName = "FirmwareWarningWriteOnly" + currentUnitSerialNum;
					parentWindow.Dispatcher.InvokeAsync(() =>
					{
						// The write-only message has its own window name and is not shown again
						// while a box with that name is open.
						if (!App.IsWindowOpen<AutoMessageBox>(wndName))
							AutoMessageBox.Show(msg, "Unable to Update Firmware", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
						if (statusWindow != null && statusWindow.IsVisible)
						{
							statusWindow.Close();
						}
						parentWindow.IsEnabled = true;
					});
				}

				return false;
			}

			// Session status is checked only after a successful upload. On failure, the shared
			// msgSummary text gets a closing line and is shown, NotifyWhenSessOk is awaited, the
			// download is blocked and the session is ended before returning false.
			status = await IsSessStatusOk(writeCharacteristic, readBuffer);
			if (!status)
			{
				CloseAutoMessageByName(AMB_FIRMWARE_WARNING + currentUnitSerialNum);
				msgSummary.AppendLine("\nThe processes referenced above must first be completed before the firmware can be updated on this device.");

				string wndName = AMB_FIRMWARE_WARNING + currentUnitSerialNum;
				parentWindow.Dispatcher.InvokeAsync(() =>
				{
					AutoMessageBox.Show(msgSummary.ToString(), "Temp-Taker® – Unable to Update Firmware", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
					if (statusWindow != null && statusWindow.IsVisible)
					{
						statusWindow.Close();
					}
					parentWindow.IsEnabled = true;
				});

				await NotifyWhenSessOk(writeCharacteristic, readBuffer);

				currentUnit.IsDLBlocked = true;
				await EndCommSessOk(writeCharacteristic, readBuffer);

				return status;
			}

			// Whatever UF reports, the unit is then flagged as having lost its connection and
			// every settings group as dirty, the record is saved and the cached unit list is
			// cleared. The next connection therefore takes the WasPrevConnLost path above.
			status = await UF(writeCharacteristic, readBuffer);
			if (status)
			{
				App.Logger.Log(LogLevel.Trace, $"Successfully updated firmware on unit {currentUnitSerialNum}");
			}
			else
			{
				App.Logger.Log(LogLevel.Trace, $"UF: {errorDetail}");
			}

			currentUnit.WasPrevConnLost = true;
			currentUnit.ConfigDirty = true;
			currentUnit.UsersDirty = true;
			currentUnit.GenSetsDirty = true;
			currentUnit.StringsDirty = true;
			currentUnit.AlarmsDirty = true;
			Repository.Instance.TTDatabase.SaveUnit(currentUnit);
			Repository.Instance.HandheldUnits = null;

			return false;
		}


		/// <summary>
		/// Asks the unit which PCs it is paired to and compares the two reported addresses with
		/// this PC's Bluetooth adapter address. A match marks the unit paired. A mismatch unpairs
		/// it locally, disposes the connection and removes its list entry, then returns false.
		/// </summary>
		public async Task<bool> IsDevPaired2Me(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer, uint timeout = READ_TIMEOUT_LONG)
		{
			bool status = false;

			byte[] cmdCodeSequence = new byte[1] { CMD_GET_PAIRED_CENT_ADDR };
			byte[] returnBuffer = new byte[1];

			byte wasRnDormant = 0;
			byte isAutoTempEn = 0;
			byte isAutoFlipEn = 0;
			byte lcdContrast = 0;
			byte lcdBrightness = 0;


			status = await IsCommSynced(0xC7, writeCharacteristic, readBuffer);
			if (!status)
			{
				return false;
			}

			status = await WritePacket(cmdCodeSequence, writeCharacteristic);
			if (!status)
			{
				errorDetail = "Error sending " + "CMD_GET_PAIRED_CENT_ADDR. [" + errorDetail + "]";
				return status;
			}

			// Under this version rule, 5.0.27 and later expect the current time right after the
			// command and before its ACK, while 5.0.26 does not. The time uses the same 7-byte
			// layout and 1.5-second lead as SetDateTime.
			if ((currentUnit.VersionMajor > 5) || (currentUnit.VersionMinor > 0) || (currentUnit.VersionBuild >= 27))
			{
				returnBuffer = new byte[7];

				DateTime dtToSet = DateTime.Now.AddMilliseconds(1500);

				returnBuffer[0] = Convert.ToByte(dtToSet.Year - 2000);
				returnBuffer[1] = Convert.ToByte(dtToSet.Month);
				returnBuffer[2] = Convert.ToByte(dtToSet.Day);
				returnBuffer[3] = Convert.ToByte(dtToSet.DayOfWeek);
				returnBuffer[4] = Convert.ToByte(dtToSet.Hour);
				returnBuffer[5] = Convert.ToByte(dtToSet.Minute);
				returnBuffer[6] = Convert.ToByte(dtToSet.Second);

				status = await WritePacket(returnBuffer, writeCharacteristic);
				if (!status)
				{
					errorDetail = "Error sending datetime value in IsDevPaired2Me. [" + errorDetail + "]";
					return false;
				}
			}

			status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
			if (!status || returnBuffer[0] != ACK)
			{
				errorDetail = "Did not receive ACK after sending CMD_GET_PAIRED_CENT_ADDR.";
				return false;
			}

			status = ReceiveBytes(12, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for PairedCentral1BtAddr.";
				return status;
			}

			// Each slot is 12 ASCII bytes; a zero first byte marks an empty slot and becomes null.
			string deviceAddr1 = returnBuffer[0] != 0 ? Encoding.ASCII.GetString(returnBuffer) : null;

			status = ReceiveBytes(12, out returnBuffer, readBuffer, timeout);
			if (!status)
			{
				errorDetail = "Timeout waiting for PairedCentral2BtAddr.";
				return status;
			}
			
			string deviceAddr2 = returnBuffer[0] != 0 ? Encoding.ASCII.GetString(returnBuffer) : null;
			
			// Only firmware after 6.0.43 sends five extra status bytes: 6.0.44 and 6.1.0 read
			// them, 6.0.43 does not. On older firmware the values stay 0 in the log line.
			if ((currentUnit.VersionMajor > 6)　||
				((currentUnit.VersionMajor == 6) &&
				 ((currentUnit.VersionMinor > 0) ||
				  (currentUnit.VersionMinor == 0 && currentUnit.VersionBuild > 43))))
			{
				status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
				if (!status)
				{
					errorDetail = "Timeout waiting for WasRnDormant.";
					return status;
				}
				wasRnDormant = returnBuffer[0];

				status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
				if (!status)
				{
					errorDetail = "Timeout waiting for IsAutoTempEn.";
					return status;
				}
				isAutoTempEn = returnBuffer[0];

				status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
				if (!status)
				{
					errorDetail = "Timeout waiting for IsAutoFlipEn.";
					return status;
				}
				isAutoFlipEn = returnBuffer[0];

				status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
				if (!status)
				{
					errorDetail = "Timeout waiting for LcdContrast.";
					return status;
				}
				lcdContrast = returnBuffer[0];

				status = ReceiveBytes(1, out returnBuffer, readBuffer, timeout);
				if (!status)
				{
					errorDetail = "Timeout waiting for LcdBrightness.";
					return status;
				}
				lcdBrightness = returnBuffer[0];
			}


			// Either slot may hold this PC, because the unit reports two paired centrals.
			if (deviceAddr1 == Repository.Instance.BluetoothAdapterAddress || deviceAddr2 == Repository.Instance.BluetoothAdapterAddress)
			{
				currentUnit.IsDevPaired2Me = true;
				App.Logger.Log(LogLevel.Trace, "App-level link with " + currentUnitSerialNum + " confirmed " +
														(deviceAddr1 != null && deviceAddr2 != null ? "(device paired to 2 PCs)" : "") + "– " +
														(wasRnDormant == 1 ? "uC and RN were sleeping, " : "") +
														"AT=" + isAutoTempEn.ToString() + ", AF=" + isAutoFlipEn.ToString() +
														", C=" + lcdContrast.ToString() + ", B=" + lcdBrightness.ToString());

				BleDeviceInfoDisplay bleDeviceDisplay = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == currentUnit.BluetoothDeviceId);
				parentWindow.Dispatcher.InvokeAsync(() => { bleDeviceDisplay?.ConfirmConnection(true); });
			}
			else
			{
				// On a mismatch, the record is saved as unpaired and the cached list cleared
				// before the connection is removed and disposed.
				currentUnit.IsPaired = false;
				Repository.Instance.TTDatabase.SaveUnit(currentUnit);
				Repository.Instance.HandheldUnits = null;

				BLEConnectedDevice connectedDeviceToRemove = currentConnectedDevice;
				if (connectedDeviceToRemove != null)
				{
					MainWindow.ConnectedDevices.Remove(connectedDeviceToRemove);
					connectedDeviceToRemove.Dispose();
					currentConnectedDevice = null;
				}

				BleDeviceInfoDisplay bleDeviceDisplay = Repository.Instance.BluetoothLEDevices.FirstOrDefault(d => d.Id == currentUnit.BluetoothDeviceId);
				// The display collection is bound to the UI, so the entry is removed through the
				// dispatcher.
				parentWindow.Dispatcher.InvokeAsync(() =>
				{
					Repository.Instance.BluetoothLEDevices.Remove(bleDeviceDisplay);
				});

				App.Logger.Log(LogLevel.Trace, "Unpairing device TT" + currentUnit.SerialNum.ToString() + " because it no longer thinks its paired to me.");
				return false;
			}
			// On read-only or write-only stations, units that pass the same version rule at build
			// 37 get AlarmsDirty set.
			if (Repository.Instance.SecuritySettings.WriteOnlyStation || Repository.Instance.SecuritySettings.ReadOnlyStation)
			{
				if ((currentUnit.VersionMajor > 5) || (currentUnit.VersionMinor > 0) || (currentUnit.VersionBuild >= 37))
				{
					currentUnit.AlarmsDirty = true;
				}
			}


			return true;
		}


		/// <summary>
		/// Starts a comm session and uploads the unit's stored data, which has to succeed before a
		/// firmware update. Returns true only when the unit holds no data or the upload succeeds.
		/// The three flags are reset on entry and tell the caller why a false result came back.
		/// </summary>
		public async Task<bool> IsDLPossible(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
		{
			errorDetail = "";

			isReadOnlyStation = isWriteOnlyStation = wasCommSessStarted = false;

			if (Repository.Instance.SecuritySettings.ReadOnlyStation)
			{
				isReadOnlyStation = true;
				return false;
			}

			bool status = await IsCommSynced(0xC8, writeCharacteristic, readBuffer);
			if (!status)
			{
				return status;
			}

			if (MainWindow.UnsavedChanges || Repository.Instance.ImportInProgress)
			{
				await Nop(writeCharacteristic, readBuffer);
				return false;
			}

			status = await StartCommSess(writeCharacteristic, readBuffer);
			if (!status)
			{
				AbortComm("Unable to StartCommSess with " + currentUnitSerialNum + ".");
				return status;
			}

			// Restores and activates the main window. Toggling Topmost on and off brings it to the
			// front without leaving it pinned above other windows.
			parentWindow.Dispatcher.Invoke(() =>
			{
				if (parentWindow.WindowState == WindowState.Minimized)
					parentWindow.WindowState = WindowState.Normal;
				parentWindow.Topmost = true;
				parentWindow.Topmost = false;
				parentWindow.Activate();
			});
			// Dispatcher.Invoke blocks until this runs, so statusWindow exists before the upload
			// reports progress and before IsFirmwareOk's later branches try to close it.
			parentWindow.Dispatcher.Invoke(new Action(() =>
			{
				parentWindow.IsEnabled = false;

				statusWindow = new DownloadProgressWnd();
				statusWindow.Device = currentUnitSerialNum;
				statusWindow.Status = "Starting Comm Session";
				statusWindow.Percent = 0;
				statusWindow.Show(parentWindow);
			}));
			wasCommSessStarted = true;

			// A negative count means failure. Zero means there is nothing to upload, so the update
			// can proceed at once.
			int totalBytes = await GetTotalBytes(writeCharacteristic, readBuffer);
			if (totalBytes < 0)
			{
				AbortComm("Unable to GetTotalBytes from " + currentUnitSerialNum + " in IsDLPossible.");
				return false;
			}
			if (totalBytes == 0)
			{
				return true;
			}

			// On a write-only station the session ends without an upload, the settings dirty flags
			// are cleared, and isWriteOnlyStation tells the caller which message to show.
			if (Repository.Instance.SecuritySettings.WriteOnlyStation)
			{
				await EndCommSessNoUpload(writeCharacteristic, readBuffer);
				currentUnit.ConfigDirty = false;
				currentUnit.GenSetsDirty = false;
				currentUnit.UsersDirty = false;
				currentUnit.StringsDirty = false;
				isWriteOnlyStation = true;
				return false;
			}

			// The previous TotalEvents is kept so a failed upload can restore it and not leave a
			// changed count.
			long prevRecCount = currentUnit.TotalEvents;
			status = await UploadAllData(writeCharacteristic, readBuffer);
			if (!status)
			{
				currentUnit.TotalEvents = prevRecCount;
				AbortComm("Unable to UploadAllData from " + currentUnitSerialNum + " in IsDLPossible.");
				return status;
			}

			// Reloads the temperatures page only when it is the current page.
			if (Repository.Instance.CurrentPage == "Temps.xaml")
				parentWindow.Dispatcher.Invoke(() => (((System.Windows.Controls.Frame)parentWindow.FindName("PageFrame")).NavigationService.Content as TempsPage)?.ReloadData(true));

			return true;
		}
		#endregion Get Data from Handheld Unit

		#region ====== Private Methods ==============================================================
		/// <summary>
		/// Handshake checking that the unit is listening for the given comm type. It sends the type
		/// byte and expects it echoed, then sends COMM_READY and expects that echoed too. Both
		/// bytes go through SendBareBytes rather than WritePacket.
		/// </summary>
		public async Task<bool> IsCommSynced(byte commType, GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
		{
			bool status = false;
			byte[] cmdCodeSequence = new byte[1] { commType };
			byte[] returnBuffer = new byte[1];

			// A null queue falls back to the current connection's buffer, which needs
			// currentConnectedDevice to be set.
			if (readBuffer == null)
			{
				readBuffer = currentConnectedDevice.ReadBuffer;
			}

			status = await SendBareBytes(cmdCodeSequence, writeCharacteristic);
			if (!status)
			{
				errorDetail = "Failed to send commType (" + commType.ToString() + ") in IsCommSynced: " + errorDetail;
				return status;
			}

			// Reads one byte at a time until the queue is empty and keeps only the last one. If
			// the bytes 06 and C7 are queued, 06 is dropped and C7 is compared. A 300 ms wait with
			// nothing arriving fails the sync.
			do {
				status = ReceiveBytes(1, out returnBuffer, readBuffer, 300);
				if (!status)
				{
					return false;
				}
			} while (!readBuffer.IsEmpty);

			if (returnBuffer[0] != commType)
			{
				return false;
			}

			cmdCodeSequence[0] = COMM_READY;
			status = await SendBareBytes(cmdCodeSequence, writeCharacteristic);
			if (!status)
			{
				App.Logger.Log(LogLevel.Trace, "Error sending " + "COMM_READY to " + currentUnitSerialNum + ". [" + errorDetail + "]");
				return status;
			}

			do
			{
				// Same drain as above, with a shorter 150 ms wait for the COMM_READY echo.
				status = ReceiveBytes(1, out returnBuffer, readBuffer, 150);
				if (!status)
				{
					return false;
				}
			} while (!readBuffer.IsEmpty);

			if (returnBuffer[0] != COMM_READY)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Sends CMD_NOP and waits for its ACK, but failures are only logged, so callers carry on
		/// regardless. The callers here use it to answer the unit after a sync when no further
		/// exchange follows.
		/// </summary>
		public async Task Nop(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
		{
			byte[] data = new byte[1] { CMD_NOP };

			if (!await WritePacket(data, writeCharacteristic))
			{
				App.Logger.Log(LogLevel.Trace, "Error sending " + "CMD_NOP" + " to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
			}

			if (!ReceiveBytes(1, out data, readBuffer, READ_TIMEOUT_LONG) || data[0] != ACK)
			{
				App.Logger.Log(LogLevel.Trace, "Did not receive ACK after sending " + "CMD_NOP" + " from device " + currentUnitSerialNum + ".");
			}
		}
		#endregion Private Methods
	}
}
