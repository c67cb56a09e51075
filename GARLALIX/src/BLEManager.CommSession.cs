/*
 * Runs the host side of a byte-level command protocol with a connected unit over a GATT
 * characteristic. Outgoing bytes go through WritePacket, which cuts them into chunks of at most
 * 149 bytes, then SendPacket, which splits each chunk at a four-byte marker and frames every piece
 * with a length and a trailing zero before SendSubPacket. Incoming bytes are polled one at a time
 * from a per-device ConcurrentQueue by ReceiveBytes. Most exchanges send a command byte, wait for
 * ACK, read a fixed-size reply and may ACK back. ProcessRequest reads the current device's queue
 * or its dirty flags and dispatches one request. currentConnectedDevice, currentUnit,
 * currentUnitSerialNum and errorDetail are shared by every method, and a session must begin with
 * StartCommSess before GetTotalBytes or an upload and end with one of the EndCommSess calls.
 */
using System;
using System.Collections.Concurrent;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using System.Windows.Controls;
using ImageMagick;
using static GARLALIX.App;
using BRADEVAN;
using Telerik.Windows.Controls;
using System.ServiceModel;
using System.IO.Compression;

namespace GARLALIX
{
  public partial class BLEManager
  {
    /// <summary>
    /// Opens a session: sends the start command, then needs a single ACK byte within
    /// READ_TIMEOUT_LONG. On a send failure it keeps the earlier errorDetail inside the new
    /// message. Either failure returns false with errorDetail set.
    /// </summary>
    public async Task<bool> StartCommSess(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
    {
      bool status = false;
      byte[] cmdCodeSequence = { CMD_START_COMM_SESS };

      status = await WritePacket(cmdCodeSequence, writeCharacteristic);
      if (!status)
      {
        errorDetail = "Error sending CMD_START_COMM_SESS. [" + errorDetail + "]";
        return status;
      }

      // The short-circuit || means rxBuffer[0] is read only after ReceiveBytes has filled that
      // byte.
      status = ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG); 
      if (!status || rxBuffer[0] != ACK) 
      {
        errorDetail = "Did not receive ACK after sending CMD_START_COMM_SESS.";
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns the byte count the unit reports as a 4-byte little-endian int, then ACKs it. Any
    /// send or read failure returns -1, so it is not mistaken for an empty unit.
    /// </summary>
    public async Task<int> GetTotalBytes(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
    {
      byte[] cmdCodeSequence = { CMD_GET_TOTAL_BYTES } ;
      if (!await WritePacket(cmdCodeSequence, writeCharacteristic))
      { 
        App.Logger.Log(LogLevel.Trace, "Error sending CMD_GET_TOTAL_BYTES to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
        return -1;
      }
      if (!ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG) || rxBuffer[0] != ACK) 
      {
        App.Logger.Log(LogLevel.Trace, "Did not receive ACK after sending CMD_GET_TOTAL_BYTES to device " + currentUnitSerialNum + ".");
        return -1;
      }
      if (!ReceiveBytes(4, out rxBuffer, readBuffer, READ_TIMEOUT_LONG)) 
      {
        App.Logger.Log(LogLevel.Trace, "A timeout occurred while waiting for total byte count from device " + currentUnitSerialNum + ".");
        return -1;
      }
      // BitConverter reads in the host's byte order, which matches the unit's little-endian count
      // on little-endian Windows machines. For example, bytes 10 27 00 00 (hex) give 10000.
      int totalBytesToProcess = BitConverter.ToInt32(rxBuffer, 0);

      // The one-byte command array is reused to send the ACK. A failed ACK send is ignored, so the
      // count is still returned.
      cmdCodeSequence[0] = ACK;
      await WritePacket(cmdCodeSequence, writeCharacteristic);

      return totalBytesToProcess;
    }

    /// <summary>
    /// Ends the session after a normal upload. Send and ACK failures are only logged, not returned,
    /// so callers always continue. The ACK is still awaited even when the write failed.
    /// </summary>
    public async Task EndCommSessOk(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
    {
      byte[] cmdCodeSequence = { CMD_END_COMM_SESS_OK };
		  if (!await WritePacket(cmdCodeSequence, writeCharacteristic)) 
      {
        App.Logger.Log(LogLevel.Trace, "Error sending CMD_END_COMM_SESS_OK to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
			}
      if (!ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG) || rxBuffer[0] != ACK) 
      {
        App.Logger.Log(LogLevel.Trace, "Did not receive ACK after sending CMD_END_COMM_SESS_OK from device " + currentUnitSerialNum + ". [" + errorDetail + "]");
      }
    }

    /// <summary>
    /// Ends the session without an upload, for example after GetTotalBytes fails. Like
    /// EndCommSessOk, it only logs failures and still waits for the ACK after a failed write.
    /// </summary>
    public async Task EndCommSessNoUpload(GattCharacteristic writeCharacteristic, ConcurrentQueue<byte> readBuffer)
    {
      byte[] cmdCodeSequence = { CMD_END_COMM_SESS_NO_UPLOAD };
		  if (!await WritePacket(cmdCodeSequence, writeCharacteristic)) 
      {
        App.Logger.Log(LogLevel.Trace, "Error sending CMD_END_COMM_SESS_NO_UPLOAD to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
			}
      if (!ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG) || rxBuffer[0] != ACK) 
      {
        App.Logger.Log(LogLevel.Trace, "Did not receive ACK after sending CMD_END_COMM_SESS_NO_UPLOAD from device " + currentUnitSerialNum + ".");
      }
    }

    /// <summary>
    /// Returns true only when the unit reports zero in all four counters. It returns false both
    /// when any counter is positive and when communication fails. The two cases can be told apart
    /// because msgSummary has text only in the first.
    /// </summary>
    public async Task<bool> IsSessStatusOk(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
    {
      bool status = false;
      byte[] cmdCodeSequence = { CMD_GET_SESS_STATUS };

      // msgSummary is replaced on every call, so a communication failure leaves it empty rather
      // than holding an older summary.
      msgSummary = new StringBuilder(300);

      status = await WritePacket(cmdCodeSequence, writeCharacteristic);
      if (!status) 
      {
        App.Logger.Log(LogLevel.Trace, "Error sending CMD_GET_SESS_STATUS to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
        return status;
      }

      status = ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG); 
      if (!status || rxBuffer[0] != ACK)  // response is immediate
      {
        App.Logger.Log(LogLevel.Trace, "Did not receive ACK for CMD_GET_SESS_STATUS from device " + currentUnitSerialNum + ".");
        return false;
      }
      // The reply holds four 16-bit counts at offsets 0, 2, 4 and 6, read in host byte order.
      status = ReceiveBytes(8, out rxBuffer, readBuffer, READ_TIMEOUT_LONG); 
      if (!status) 
      {
        App.Logger.Log(LogLevel.Trace, "Timeout waiting for session status bytes from device " + currentUnitSerialNum + ".");
        return status;
      }

      // Parse status bytes and turn into text for message
      //
      short corrSessItemCnt = BitConverter.ToInt16(rxBuffer, 0);
      short tiltPeriodCnt = BitConverter.ToInt16(rxBuffer, 2);
      short itemsCookingCnt = BitConverter.ToInt16(rxBuffer, 4);
      short itemsCoolingCnt = BitConverter.ToInt16(rxBuffer, 6);

      // The counts are ACKed before the summary is built. The result of this write is overwritten
      // below and does not affect the return value.
      cmdCodeSequence[0] = ACK;
      status = await WritePacket(cmdCodeSequence, writeCharacteristic);

      // prepare informative message summary
      if (corrSessItemCnt > 0 || tiltPeriodCnt > 0 || itemsCookingCnt > 0 || itemsCoolingCnt > 0)
      {
        // Each positive count adds one line, with a plural when the count is above 1. For example,
        // counts 2, 0, 1, 0 give "2 items in Corrective Session." and "1 item Cooking.", and the
        // method returns false.
        msgSummary.AppendLine("The connected device (" + currentUnitSerialNum + ") currently contains");
        if (corrSessItemCnt > 0)
        {
          msgSummary.AppendLine("  " + corrSessItemCnt.ToString() + " item" + (corrSessItemCnt > 1 ? "s" : "") + " in Corrective Session.");
        }
        if (tiltPeriodCnt > 0)
        {
          msgSummary.AppendLine("  " + tiltPeriodCnt.ToString() + " item" + (tiltPeriodCnt > 1 ? "s" : "") + " with active TILT Period" + (tiltPeriodCnt > 1 ? "s." : "."));
        }
        if (itemsCookingCnt > 0)
        {
          msgSummary.AppendLine("  " + itemsCookingCnt.ToString() + " item" + (itemsCookingCnt > 1 ? "s" : "") + " Cooking.");
        }
        if (itemsCoolingCnt > 0)
        {
          msgSummary.AppendLine("  " + itemsCoolingCnt.ToString() + " item" + (itemsCoolingCnt > 1 ? "s" : "") + " Cooling.");
        }
        status = false;
      }
      else
      {
        status = true;
      }

      return status;
    }

    /// <summary>
    /// Sends the notify request and waits for its ACK. As with the end-session calls, failures are
    /// logged only and nothing is returned.
    /// </summary>
    public async Task NotifyWhenSessOk(GattCharacteristic writeCharacteristic = null, ConcurrentQueue<byte> readBuffer = null)
    {
      byte[] cmdCodeSequence = { CMD_NOTIFY_SESS_OK };
		  if (!await WritePacket(cmdCodeSequence, writeCharacteristic)) 
      {
        App.Logger.Log(LogLevel.Trace, "Error sending CMD_NOTIFY_SESS_OK to device " + currentUnitSerialNum + ". [" + errorDetail + "]");
			}
      if (!ReceiveBytes(1, out byte[] rxBuffer, readBuffer, READ_TIMEOUT_LONG) || rxBuffer[0] != ACK) 
      {
        App.Logger.Log(LogLevel.Trace, "Did not receive ACK after sending CMD_NOTIFY_SESS_OK from device " + currentUnitSerialNum + ". [" + errorDetail + "]");
      }
    }

    /// <summary>
    /// Sends a message of any length by cutting it into chunks of at most 149 bytes and passing
    /// each to SendPacket in order. For example, 400 bytes go out as 149, 149 and 102. It stops
    /// with false at the first chunk SendPacket rejects. An empty array sends one empty chunk.
    /// </summary>
    public async Task<bool> WritePacket(byte[] txPacket, GattCharacteristic writeCharacteristic = null)
    {
      byte[] nextPacket = new byte[txPacket.Length];
      int bytesRemaining = txPacket.Length;
      Array.Copy(txPacket, nextPacket, bytesRemaining);

      bool isLastSubPacket = false;
      short subPacketDataLen = 0;

      while (true)
      {
        // Exactly 149 bytes takes the else branch and is sent as the last chunk.
        if (bytesRemaining > 149)
        {
          subPacketDataLen = 149;
          isLastSubPacket = false;
        }
        else
        {
          subPacketDataLen = (short)bytesRemaining;
          isLastSubPacket = true;
        }

        // Each chunk is copied from the front of nextPacket. The remainder then becomes a new
        // array, so the front is always offset 0.
        byte[] subPacket = new byte[subPacketDataLen];
        Array.Copy(nextPacket, 0, subPacket, 0, subPacketDataLen);

        if (!await SendPacket(subPacket, writeCharacteristic)) 
        {
          return false;
        }

        if (isLastSubPacket) 
        { 
          return true; 
        }
        else
        {
          bytesRemaining -= subPacketDataLen;
          byte[] newNextPacket = new byte[bytesRemaining];
          Array.Copy(nextPacket, subPacketDataLen, newNextPacket, 0, bytesRemaining);
          nextPacket = newNextPacket;
        }
      }
    }

    /// <summary>
    /// Splits one chunk at each occurrence of the four-byte marker 3C 7C 7C 3E (hex). Each piece
    /// becomes a frame: a two-byte length, the data, then a 0x00 trailer. The cut falls after the
    /// marker's first two bytes, so one frame ends with 3C 7C and the next starts with 7C 3E, and
    /// the marker is never found whole in a single frame.
    /// </summary>
    public async Task<bool> SendPacket(byte[] txPacket, GattCharacteristic writeCharacteristic)
    {
      byte[] returnPacket;

      byte[] nextPacket = new byte[txPacket.Length];
      int bytesRemaining = txPacket.Length;
      Array.Copy(txPacket, nextPacket, bytesRemaining);

      bool isLastSubPacket = false;
      short subPacketDataLen = 0;

      while (true)
      {
        // The search starts again on each remainder. The remainder begins with 7C 3E, so the same
        // marker is not matched twice.
        int nextPackPatPos = FindPatternStart(nextPacket);

        if (nextPackPatPos < 0)
        {
          subPacketDataLen = (short)bytesRemaining;
          isLastSubPacket = true;
        }
        else
        {
          // Example: the marker at index 5 of a 12-byte chunk gives a first piece of 7 bytes
          // (frame length 10) and a 5-byte remainder sent as the last frame (frame length 8).
          subPacketDataLen = (short)(nextPackPatPos + 2);
          isLastSubPacket = false;
        }

        // The frame is the data length plus 3 bytes: 2 for the length prefix and 1 for the zero
        // trailer.
        returnPacket = new byte[subPacketDataLen + 3];
        // BitConverter writes the short in host byte order, so on little-endian machines the low
        // byte goes first. Lengths are at most 149 here, so the high byte is 0.
        byte[] tempInt = BitConverter.GetBytes(subPacketDataLen);
        returnPacket[0] = tempInt[0]; 
        returnPacket[1] = tempInt[1];
        Array.Copy(nextPacket, 0, returnPacket, 2, subPacketDataLen);
        returnPacket[subPacketDataLen + 2] = 0x00;

        if (!await SendSubPacket(returnPacket, writeCharacteristic)) 
        { 
          return false; 
        }
        if (isLastSubPacket) 
        { 
          return true; 
        }
        else
        {
          bytesRemaining -= subPacketDataLen;
          byte[] newNextPacket = new byte[bytesRemaining];
          Array.Copy(nextPacket, subPacketDataLen, newNextPacket, 0, bytesRemaining);
          nextPacket = newNextPacket;
        }
      }
    }

    /// <summary>
    /// Escapes the data by putting a 0x06 before every 0x7C or 0x06 byte, then sends the result as
    /// one unframed sub-packet. For example, 41 7C 06 becomes 41 06 7C 06 06.
    /// </summary>
    public async Task<bool> SendPacket_BITSTUFF(byte[] txPacket, GattCharacteristic writeCharacteristic)
    {
      int srcLen = txPacket.Length;
      // Every byte could be escaped, so twice the source length is the worst case the buffer must
      // hold.
      byte[] nextPacket = new byte[srcLen * 2];
      int nextIndex = 0;

      for (int i = 0; i < srcLen; i++)
      {
        if (txPacket[i] == 0x7C || txPacket[i] == 0x06)
        {
          nextPacket[nextIndex++] = 0x06;
        }

        nextPacket[nextIndex++] = txPacket[i];
      }

      byte[] returnPacket = new byte[nextIndex];
      Array.Copy(nextPacket, returnPacket, nextIndex);

      if (!await SendSubPacket(returnPacket, writeCharacteristic)) 
      {
        return false; 
      }
      return true;
    }

    /// <summary>
    /// Returns the index of the first 3C 7C 7C 3E run, or -1 when there is none.
    /// </summary>
    private int FindPatternStart(byte[] nextPacket)
    {
      // The bound Length-3 keeps index+3 inside the array. Arrays shorter than 4 bytes skip the
      // loop and return -1.
      for (int index = 0; index < nextPacket.Length - 3; index++)
      {
        if (nextPacket[index] == 0x3C && nextPacket[index + 1] == 0x7C && nextPacket[index + 2] == 0x7C && nextPacket[index + 3] == 0x3E)
        {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Fills exactly numBytes bytes from the queue and returns false as soon as one byte fails to
    /// arrive. The timeout applies to each byte separately, so 4 bytes with a 1000 ms timeout can
    /// take close to 4 s in total.
    /// </summary>
    private bool ReceiveBytes(int numBytes, out byte[] buffer, ConcurrentQueue<byte> inBuffer, uint timeout = READ_TIMEOUT_LONG)
    {
      int numBytesRead = 0;

      // A null queue means the current connected device's buffer, which is what the calls that
      // pass null rely on.
      ConcurrentQueue<byte> buffer2Read = inBuffer ?? currentConnectedDevice.ReadBuffer;
      buffer = new byte[numBytes];

      Stopwatch sw = new Stopwatch();
      while (numBytesRead < numBytes)
      {
        byte curByte;
        bool isDataAvailable = false;
        // The wait is a busy poll of TryDequeue with no sleep. With timeout 0, each byte gets
        // exactly one dequeue attempt. Bytes already dequeued before a failure stay removed from
        // the queue.
        sw.Restart();
        do
        {
          isDataAvailable = buffer2Read.TryDequeue(out curByte);
        } 
        while (!isDataAvailable && sw.ElapsedMilliseconds < timeout);
        sw.Stop();

        // On failure, buffer keeps the bytes read so far and zeros after them, so callers must
        // check the return value before reading it.
        if (isDataAvailable)
        {
          buffer[numBytesRead++] = curByte;
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Drains the queue until it stays empty for one whole timeout, 500 ms by default. If the unit
    /// keeps sending, the method keeps draining and does not return.
    /// </summary>
    private void PurgeWithWait(ConcurrentQueue<byte> inBuffer = null, uint timeout = 500)
    {
      ConcurrentQueue<byte> buffer2Read = inBuffer ?? currentConnectedDevice.ReadBuffer;

      Stopwatch sw = new Stopwatch();
      bool isDataAvailable;
      byte curByte;
      // Each byte removed restarts the quiet-period timer. The outer loop ends only when an inner
      // wait times out with nothing dequeued.
      do
      {
        isDataAvailable = false;
        sw.Restart();
        do
        {
          isDataAvailable = buffer2Read.TryDequeue(out curByte);
        }
        while (!isDataAvailable && sw.ElapsedMilliseconds < timeout);
        sw.Stop();
      }
      while (isDataAvailable);
    }

    /// <summary>
    /// Logs the failure with the pending errorDetail and then clears it. It drops any unread bytes
    /// by giving the device a new empty queue, and on the UI thread closes the progress window and
    /// re-enables the main window that DataUploadSession disabled.
    /// </summary>
    private void AbortComm(string msg, string exception = null)
    {
      App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + " – " + msg + " [" + errorDetail + "] " + exception);

      errorDetail = "";

      if (currentConnectedDevice != null)
      {
        currentConnectedDevice.ReadBuffer = new ConcurrentQueue<byte>();
      }

      Repository.Instance.Programs = null;        // Purportedly needed to force reload of programs to capture appState changes through the app every time...

      // Invoke runs synchronously, so the window is re-enabled before AbortComm returns.
      parentWindow.Dispatcher.Invoke(() =>
      {
        if (statusWindow != null && statusWindow.IsVisible)
        {
          statusWindow.Close();
        }
        parentWindow.IsEnabled = true;
      });
    }

    /// <summary>
    /// Restarts the advertisement watcher at most once per second, gated by keepAliveStopwatch. A
    /// restart failure whose message says the device is not ready leads to a fresh check of the
    /// radio. If the radio is off, a warning is shown. The stopwatch restarts whether or not the
    /// restart threw.
    /// </summary>
    private async Task KeepRadioAlive()
    {
      if (keepAliveStopwatch.ElapsedMilliseconds >= 1000 && BluetoothEnabled && MainWindow.adWatcher != null && !Repository.Instance.NoBluetoothService)
      {
        int caseSwitch = 0;
        Exception exception = null;

        try
        {
          MainWindow.adWatcher.Stop();
          MainWindow.adWatcher.Start();
        }
        catch (Exception e)
        {
          exception = e;
          caseSwitch = 1;
        }

        if (caseSwitch == 1)
        {
          // Only this message text triggers the radio check. Any other exception from Stop or
          // Start is swallowed here.
          if (exception.Message.Contains("The device is not ready for use"))      // see if the radio got turned off
          {
            BluetoothEnabled = await IsBluetoothEnabled().ConfigureAwait(false);

            if (!BluetoothEnabled)
            {
              string msg = "The Bluetooth radio appears to have been turned off. Check your Windows settings.";

              // InvokeAsync is not awaited, so the method goes on without waiting for the user.
              // The window-name check keeps a second warning from opening while one is already
              // showing.
              parentWindow.Dispatcher.InvokeAsync(() =>
              {
                if (!App.IsWindowOpen<AutoMessageBox>(AMB_CHECK_RADIO))
                {
                  AutoMessageBox.Show(msg, "Temp-Taker® – Bluetooth Failure", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AMB_CHECK_RADIO);
                  wasRadioWndLaunched = true;

                  App.Logger.Log(LogLevel.Trace, msg);
                }
              });
            }
          }
        }

        keepAliveStopwatch.Restart();
      }
    }

    /// <summary>
    /// Returns true only when every connected device's queue is empty. Any exception during the
    /// scan also counts as not empty.
    /// </summary>
    private bool AllRxBuffersEmpty()
    {
      try
      {
        for (int i = 0; i < MainWindow.ConnectedDevices.Count; i++)
        {
          if (!MainWindow.ConnectedDevices[i].ReadBuffer.IsEmpty)
          {
            return false;
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Handles one request for the current unit. It returns true both after success and when there
    /// is nothing to do or the input is ignored. It returns false only when a handler fails, with
    /// errorDetail prefixed by the handler's name. A request comes either from a station-side dirty
    /// flag, when the queue is empty, or from six-byte code groups sent by the unit.
    /// </summary>
    public async Task<bool> ProcessRequest()
    {
      // Unit is inary incompatible: do no nothing
      //
      if (currentUnit.IsFirmwareFuture) 
      { 
        return true; 
      }

      errorDetail = "";
      bool status = false;
		  byte[] buffer = new byte[1];
		  char requestCode = '\0';

      char[] validCodesNoConfirm = { 'I', 'P', 'T', 'R', 'C', 'D', 'A' };

      // With nothing received, the station starts the exchange itself. Pin sync ('I') takes
      // priority over alarm times ('A').
      if (currentConnectedDevice.ReadBuffer.IsEmpty)
      {
        if (!currentUnit.IsDevPaired2Me)    // Do not mess with units assigned to someone else
        {
          return true;
        }

        // 'A' needs no import running and dirty alarms. In addition, either no config, user or
        // generator-set changes are pending, or the station is read-only or write-only.
        if (currentUnit.PinsDirty)
        {
          requestCode = 'I';
        }
        else if (!BRADEVAN.Repository.Instance.ImportInProgress && currentUnit.AlarmsDirty &&
                      ((!currentUnit.ConfigDirty && !currentUnit.UsersDirty && !currentUnit.GenSetsDirty) ||
                      (BRADEVAN.Repository.Instance.SecuritySettings.ReadOnlyStation || BRADEVAN.Repository.Instance.SecuritySettings.WriteOnlyStation)))
        {
          requestCode = 'A';
        }
        else { return true; }
      }
      else 
      {
        // Timeout 0 means each of the six bytes gets a single dequeue attempt. If fewer are
        // queued, this returns false and the bytes that were read are dropped.
        status = ReceiveBytes(6, out buffer, null, 0);
        if (!status) 
        { 
          return true; 
        }     // buffer is empty of desired code

        requestCode = (char)buffer[0];

        // A group matching 0x55 is handled at once with no confirming group. Write-only and
        // factory calibration stations refuse it through CannotUpload; all other stations upload a
        // single record.
        if (MatchesSequence(buffer, 0x55))
        {
          if (BRADEVAN.Repository.Instance.SecuritySettings.WriteOnlyStation || BRADEVAN.Repository.Instance.GlobalSettings.IsFactCalMode)
          {
            PurgeWithWait(currentConnectedDevice.ReadBuffer);      		// Flush the rest of the code sequence. 
            requestCode = 'C';
          }
          else
          {
            long prevRecCount = currentUnit.TotalEvents;          // Just in case something goes wrong here, setting isDirty = false will result in it being missed in the next PING, unless we back out the TotalEvents
                                                                  // yes, there are other meta vars that are also lost, but Total Events going stale is the most pressing...
            status = await UploadOneRecord();
            if (!status) 
			      {
				      errorDetail = "Problem in UploadOneRecord: " + errorDetail;
                currentUnit.TotalEvents = prevRecCount;

				      return status;
			      }
            archiveStopwatch.Restart();         // reset our periodic backup stopwatch as we are obviously getting data; same with the upload timer...
            if (!uploadStopwatch.IsRunning)
            {
              uploadStopwatch.Start();
            }
            else
            {
              uploadStopwatch.Restart();
            }

            return true;
          }
        }
        else if (MatchesSequence(buffer, 0x4B))
        {
          // 0x4B and the listed codes need a second six-byte group that matches the same value. A
          // mismatch or short read purges the queue and is treated as nothing to do.
          status = ReceiveBytes(6, out buffer, null, 0);
          if (!status || !MatchesSequence(buffer, 0x4B)) 
          { 
            PurgeWithWait(currentConnectedDevice.ReadBuffer); 
            return true; 
          }

          return await AckThenUnpair(currentConnectedDevice);
        }
        else if (validCodesNoConfirm.Contains(requestCode) && MatchesSequence(buffer, (byte)requestCode))
        {
          status = ReceiveBytes(6, out buffer, null, 0);
          if (!status || !MatchesSequence(buffer, (byte)requestCode)) 
          { 
            PurgeWithWait(currentConnectedDevice.ReadBuffer); 
            return true; 
          }
        }
        else
        {
          // Any unrecognised group drains the queue so that leftover bytes are not read as the
          // start of the next request.
          PurgeWithWait(currentConnectedDevice.ReadBuffer);
          return true;
        }
      }

      // 'D' syncs with code 0xC8 and every other request with 0xC7. A failed sync returns true, so
      // it is not reported as an error.
      byte noCompCode = (requestCode == 'D') ? (byte)0xC8 : (byte)0xC7;
      status = await IsCommSynced(noCompCode);
      if (!status)
      {
        return true;
      }

      // Properties are read before the save below, so the save stores any values GetUnitProperties
      // changed.
      if (requestCode == 'P')
      {
        status = await GetUnitProperties();
        if (!status)
        {
          errorDetail = "Problem in GetUnitProperties: " + errorDetail;
          return status;
        }
      }

      Repository.Instance.TTDatabase.SaveUnit(currentUnit);         // save unit info thus far to DB – especially the TotalEvents value which may have changed under promptuploads conditionallity...

      // Only one of the following request blocks runs, because requestCode holds a single value.
      if (requestCode == 'I')
      {
        status = await GetPins();
        if (!status) 
        { 
          errorDetail = "Problem in GetPins: " + errorDetail;
          return status; 
        }
          
        currentUnit.PinsDirty = false;
        App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + " successfully returned from GetPins()");
      }

      if (requestCode == 'T')
      {
        status = await SetDateTime();
        if (!status) 
        { 
          errorDetail = "Problem in SetDateTime: " + errorDetail;
          return status; 
        }
      }

      if (requestCode == 'R')
      {
        status = await ReleaseDLHolds();
        if (!status) 
        { 
          errorDetail = "Problem in ReleaseDLHolds: " + errorDetail;
          return status; 
        }
      }

      if (requestCode == 'C')
      {
        status = await CannotUpload();
        if (!status) 
        { 
          errorDetail = "Problem in CannotUpload: " + errorDetail;
          return status; 
        }
      }
      
      // The dirty flag is cleared and saved only after LoadAutoAlarmTimes succeeds. A failure
      // leaves the flag set, so the empty-queue path picks 'A' again.
      if (requestCode == 'A')
      {
        status = await LoadAutoAlarmTimes();
        if (!status) 
        { 
          errorDetail = "Problem in LoadAutoAlarmTimes: " + errorDetail;
          return status; 
        }

        currentUnit.AlarmsDirty = false;
        BRADEVAN.Repository.Instance.TTDatabase.SaveUnit(currentUnit);
      }

      // Write-only and factory calibration stations answer an upload request with CannotUpload.
      // Other stations run the full upload session.
      if (requestCode == 'D')
      {
        if (BRADEVAN.Repository.Instance.SecuritySettings.WriteOnlyStation || BRADEVAN.Repository.Instance.GlobalSettings.IsFactCalMode)
        {
          status = await CannotUpload();
          if (!status)
          {
            errorDetail = "Problem in CannotUpload (from WriteOnly station after requestCode D): " + errorDetail;
            return status;
          }
        }
        else
        {
          status = await DataUploadSession();
          if (!status) 
          { 
            errorDetail = "Problem in DataUploadSession: " + errorDetail;
            return status; 
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Reads the unit's stored PINs and reconciles them with the station's users. For each
    /// differing PIN, the newer reset time wins: the device's PIN is adopted, or the unit is marked
    /// for a user push. Each wait here is 500 ms per byte.
    /// </summary>
    public async Task<bool> GetPins()
    {
      bool status = false;
      byte[] cmdCodeSequence = { CMD_GET_PINS };

      status = await WritePacket(cmdCodeSequence, null);
      if (!status) 
      { 
        errorDetail = "Error sending CMD_GET_PINS. [" + errorDetail + "]";
        return status; 
      }

      status = ReceiveBytes(1, out byte[] buffer, null, 500); 
      if (!status || buffer[0] != ACK) 
      {
        errorDetail = "Did not receive ACK after sending CMD_GET_PINS.";
        return false;
      }

      status = ReceiveBytes(1, out buffer, null, 500); 
      if (!status) 
      { 
        errorDetail = "Timeout waiting for unit user count in GetPins().";
        return status; 
      }

      // The count is a single byte, so at most 255 records follow. With zero users the method
      // returns true before the two trailing groups are read.
      int userCount = buffer[0];
      if (userCount == 0) { return true; }

      for (int i = 0; i < userCount; i++)
      {
        // Each 10-byte record holds the user ID (int16 at 0), the PIN (int16 at 2), and bytes 4 to
        // 9 as the year offset from 2000, month, day, hour, minute and second of the last PIN
        // reset.
        status = ReceiveBytes(10, out buffer, null, 500); 
        if (!status) 
        {
          errorDetail = "Timeout waiting for user info bytes. [UserCount: " + (i + 1).ToString() + "]";
          return status; 
        }

        short userID = BitConverter.ToInt16(buffer, 0);
        // Records for unknown IDs are still read, which keeps the stream aligned, but they are
        // otherwise skipped.
        User currentUser = Repository.Instance.Users.FirstOrDefault(usr => usr.SmallID == userID);

        if (currentUser != null)
        {
          short retPW = BitConverter.ToInt16(buffer, 2);
          if (retPW != currentUser.GetDecodedPin())
          {
            DateTime lastPinReset;
            try
            {
              // An impossible field value such as month 0 makes the constructor throw. The
              // fallback of 1 January 2000 is then used, so the device's PIN normally loses the
              // comparison below.
              lastPinReset = new DateTime(buffer[4] + 2000, buffer[5], buffer[6], buffer[7], buffer[8], buffer[9]);
            }
            catch (Exception e)
            {
              lastPinReset = new DateTime(2000, 01, 01);
              App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + "  -  " + e.ToString());
            }
            // A newer reset on the device replaces the station's PIN and marks pins dirty
            // repository-wide. Otherwise the unit's users are marked dirty and saved.
            if (lastPinReset > currentUser.LastPinReset)
            {
              currentUser.LastPinReset = lastPinReset;
              currentUser.Count = currentUser.EncodePin(retPW);

              BRADEVAN.Repository.Instance.TTDatabase.SaveUserPin(currentUser);
              BRADEVAN.Repository.Instance.SetPinsDirty();         // forces a call to SendPinListToHHUnits() from within RefreshLists();
            }
            else
            {
              currentUnit.UsersDirty = true;
              Repository.Instance.TTDatabase.SaveUnit(currentUnit);
            }
          }
          retPW = 0;
        }
      }

      // The list must end with two six-byte groups that both match 0x52. If either is missing, the
      // method returns false without setting errorDetail.
      status = ReceiveBytes(6, out buffer, null, 500); 
      if (!status || !MatchesSequence(buffer, 0x52)) 
      {
        return false; 
      }

      status = ReceiveBytes(6, out buffer, null, 500); 
      if (!status || !MatchesSequence(buffer, 0x52)) 
      {
        return false; 
      }

      status = true;

      return status;
    }

    /// <summary>
    /// Asks the unit to release its download holds. Only after the ACK does it set every dirty flag
    /// and clear IsDLBlocked, so a failed exchange leaves the unit's flags unchanged.
    /// </summary>
    public async Task<bool> ReleaseDLHolds()
    {
      bool status = false;
      byte[] cmdCodeSequence = { CMD_RELEASE_DL_HOLDS };

      status = await WritePacket(cmdCodeSequence, null);
      if (!status) 
      { 
        errorDetail = "Error sending CMD_RELEASE_DL_HOLDS. [" + errorDetail + "]";
        return status; 
      }

      status = ReceiveBytes(1, out byte[] buffer, null, 500); 
      if (!status || buffer[0] != ACK) 
      {
        errorDetail = "Did not receive ACK after sending CMD_RELEASE_DL_HOLDS. [" + errorDetail + "]";
        return false;
      }

      // If we can get this far then it seems safe to mark these for dirty...
      //
      currentUnit.ConfigDirty = true;
      currentUnit.GenSetsDirty = true;
      currentUnit.UsersDirty = true;
      currentUnit.StringsDirty = true;
      currentUnit.AlarmsDirty = true;
      currentUnit.IsDLBlocked = false;

      return true;
    }

    /// <summary>
    /// Tells the unit this station will not take its data and waits for the ACK. Outside factory
    /// calibration mode it then warns the user.
    /// </summary>
    public async Task<bool> CannotUpload()
    {
      bool status = false;
      byte[] cmdCodeSequence = { CMD_CANNOT_UPLOAD };

      status = await WritePacket(cmdCodeSequence, null);
      if (!status) 
      {
        errorDetail = "Error sending CMD_CANNOT_UPLOAD.";
        return status; 
      }

      status = ReceiveBytes(1, out byte[] buffer, null, 500); 
      if (!status || buffer[0] != ACK) 
      {
        errorDetail = "Did not receive ACK after sending CMD_CANNOT_UPLOAD.";
        return false;
      }

      if (!BRADEVAN.Repository.Instance.GlobalSettings.IsFactCalMode)
      {
        string msg =    "Data is currently stored in the connected device " + currentUnitSerialNum + ".  "
                      + "However, the current security settings prohibit uploading data to this station." + "\n"
                      + "\n"
                      + "If this is intentional, please disregard this message. Otherwise, see the Station Functionality section of the System → Security tab.";

        // The window name includes the serial number, so each unit can have one open warning and
        // repeat requests do not stack.
        string wndName = AMB_CANNOT_UPLOAD + currentUnitSerialNum;

        // InvokeAsync is not awaited, so true is returned while the message may still be open.
        parentWindow.Dispatcher.InvokeAsync(() =>
        {
          if (!App.IsWindowOpen<AutoMessageBox>(wndName))
          {
            AutoMessageBox.Show(msg, "Unable to Upload Data", AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, wndName);
          }
        });
      }

      return true;
    }

    /// <summary>
    /// Runs a full upload: start the session, bring the main window to the front, disable it and
    /// show progress, read the byte count, upload, end the session, back up, then restore the UI.
    /// Failure returns leave the progress window open and the main window disabled. AbortComm
    /// undoes both.
    /// </summary>
    public async Task<bool> DataUploadSession()
    {
      GattCharacteristic writeCharacteristic = currentConnectedDevice.WriteCharacteristic;
      ConcurrentQueue<byte> readBuffer = currentConnectedDevice.ReadBuffer;

      // During an import the unit gets a Nop instead of a session, and the call counts as success.
      if (BRADEVAN.Repository.Instance.ImportInProgress)
      {
        await Nop(writeCharacteristic, readBuffer);
        return true;
      }

      // Passing null makes the writes and reads use the current connected device.
      bool status = await StartCommSess(null, null);
      if (!status)
      {
        errorDetail = "Unable to StartCommSess with " + currentUnitSerialNum + ". " + errorDetail;
        return status;
      }

      // Setting Topmost to true and then false brings the window above others without leaving it
      // pinned on top.
      parentWindow.Dispatcher.Invoke(() =>
      {
        if (parentWindow.WindowState == WindowState.Minimized)
        {
          parentWindow.WindowState = WindowState.Normal;
        }
        parentWindow.Topmost = true;  // important
        parentWindow.Topmost = false; // important
        parentWindow.Activate();
      });

      // The main window stays disabled for the whole transfer so the user cannot start other
      // actions.
      parentWindow.Dispatcher.Invoke(() =>
      {
        parentWindow.IsEnabled = false;

        statusWindow = new DownloadProgressWnd();
        statusWindow.Device = currentUnitSerialNum;
        statusWindow.Status = "Uploading Data...";
        statusWindow.Percent = 0;

        statusWindow.Show(parentWindow);
      });

      if (MainWindow.IsDev)
      {
        status = await GetScreenshot();
        if (!status)
        {
          errorDetail = "Unable to GetScreenshot with " + currentUnitSerialNum + ". " + errorDetail;
          return status;
        }
      }

      // Zero means an empty unit and the session is ended normally. A negative value means the
      // query failed, so the session is ended without upload and the failure is reported.
      int totalBytes = await GetTotalBytes(writeCharacteristic, readBuffer);
      if (totalBytes < 0)
      {
        await EndCommSessNoUpload(writeCharacteristic, readBuffer);
        errorDetail = "Unable to GetTotalBytes from " + currentUnitSerialNum + ". " + errorDetail;
        return false;
      }

      // TotalEvents is saved first and restored if the upload fails.
      if (totalBytes > 0)
      {
        long prevRecCount = currentUnit.TotalEvents;          // Just in case something goes wrong here, setting isDirty = false will result in it being missed in the next PING, unless we back out the TotalEvents
                                                              // yes, there are other meta vars that are also lost, but Total Events going stale is the most pressing...
        status = await UploadAllData(writeCharacteristic, readBuffer);
        if (!status)
        {
          currentUnit.TotalEvents = prevRecCount;

          errorDetail = "Unable to UploadAllData from " + currentUnitSerialNum + "." + errorDetail;
          return status;
        }
      }

      // Even an empty unit (zero bytes) gets the normal end-of-session command.
      await EndCommSessOk(null, null);

      // A backup is made only when data was actually received.
      if (totalBytes > 0)
      {
        BackupData();
      }

      parentWindow.Dispatcher.Invoke(() =>
      {
        if (statusWindow != null && statusWindow.IsVisible)
        {
          statusWindow.Close();
        }
        parentWindow.IsEnabled = true;
      });

      // The open temperatures page is reloaded only when new data arrived and that page is
      // current. The cast to Frame assumes an element named PageFrame exists.
      if (totalBytes > 0 && Repository.Instance.CurrentPage == "Temps.xaml")
      {
        // Forces reload of tempslist if we are on the page.
        parentWindow.Dispatcher.Invoke(() =>
        {
          var navService = (parentWindow.FindName("PageFrame") as Frame);
          if (navService.NavigationService.Content is TempsPage)
          {
            ((TempsPage)(navService.NavigationService.Content)).ReloadData(true);
          }
        });
      }

      return true;
    }
  }
}
