/*
 * Runs a chain of psftp uploads, plus a few window and device helpers. When a psftp process exits,
 * its captured output and error text go to files in the AutoGenCsv folder and the shared buffers
 * are cleared. If that run exited with code 0 and the folder still holds .csv files, another psftp
 * is started. Its settings come from config.ini, and it gets the same exited handler, so runs
 * repeat until one fails or no .csv files remain. Then MainWindow.IsSftpBatchInUse is set to
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Runtime.InteropServices.WindowsRuntime;
using BRADEVAN;
using System.Threading;
using NLog;
using System.Text;
using System.Diagnostics;
using System.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using System.Windows.Threading;

namespace GARLALIX
{
    public partial class BLEManager
    {
        #region psftp Event Handlers and related methods

        /// <summary>
        /// Appends each non-empty stdout line to psftpOutput, which is shared across runs and
        /// emptied in BatchProcessExited.
        /// </summary>
        private void BatchOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                psftpOutput.AppendLine(outLine.Data);
            }
        }

        private void BatchErrorHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                psftpError.AppendLine(outLine.Data);
            }
        }

        private void BatchProcessExited(object sender, EventArgs e)
        {
            string csvPath = App.CommonDataPath + "AutoGenCsv\\";
            string psftpPath = csvPath + "psftp.exe";
            string configPath = csvPath + "config.ini";
            Dictionary<string, string> dict = new Dictionary<string, string>(6);
            // The five-second pause comes before the buffers are written and cleared, so output
            // events still arriving from the exited process can be appended first.
            Thread.Sleep(5000);
            try
            {
                using (var errStream = File.CreateText(csvPath + "psftpError.txt"))
                {
                    errStream.Write(psftpError.ToString());
                }
                using (var outStream = File.CreateText(csvPath + "psftpOutput.txt"))
                {
                    outStream.Write(psftpOutput.ToString());
                }
            }
            catch (Exception)
            { }
            psftpOutput.Clear();
            psftpError.Clear();

            try
            {
                // ExitCode is read from the process that raised Exited, not from the one started
                // below.
                if ((sender as Process).ExitCode == 0 && Directory.EnumerateFiles(csvPath, "*.csv").Count() > 0)
                {
                    foreach (var line in File.ReadLines(configPath))
                    {
                        int idx = line.IndexOfAny(new char[] { ':', '=', ' ' });
                        // A line with no separator, or one starting with a separator (idx 0), is
                        // skipped. Keys are lowercased, so "Port" and "port" are one key, and a
                        // duplicate makes Add throw into the catch below.
                        if (idx > 0)
                        {
                            dict.Add(line.Substring(0, idx).ToLower(), ConfigValue(line, idx));
                        }
                    }
                    string port;
                    Process prcs = new Process();
                    prcs.StartInfo.FileName = psftpPath;
                    // A missing username, hostname or password key throws KeyNotFoundException,
                    // which is logged and ends the batch. With username u, hostname h and port 22
                    // this gives: -v -P "22" "u@h" -pw "…" -b "<csvPath>psftpScript.src".
                    prcs.StartInfo.Arguments = "-v " + 
                        (dict.TryGetValue("port", out port) && port != null ? "-P " + QuoteArgument(port) + " " : "") +
                        QuoteArgument(dict["username"] + "@" + dict["hostname"]) +
                        " -pw " + QuoteArgument(dict["password"]) +
                        " -b \"" + csvPath + "psftpScript.src\"";
                    prcs.StartInfo.CreateNoWindow = true;
                    prcs.StartInfo.UseShellExecute = false;
                    prcs.StartInfo.RedirectStandardInput = true;
                    prcs.StartInfo.RedirectStandardError = true;
                    prcs.StartInfo.RedirectStandardOutput = true;
                    prcs.OutputDataReceived += (BatchOutputHandler);
                    prcs.ErrorDataReceived += (BatchErrorHandler);
                    prcs.EnableRaisingEvents = true;
                    // Subscribing this same method is what makes each finished run start the next.
                    prcs.Exited += (BatchProcessExited);
                    prcs.Start();

                    // Writes one "n" line, then disposing the writer closes psftp's standard
                    // input.
                    using (var writer = prcs.StandardInput)
                    {
                        writer.WriteLine("n");
                    }

                    // The output and error handlers only receive lines once these asynchronous
                    // reads have begun.
                    prcs.BeginOutputReadLine();
                    prcs.BeginErrorReadLine();
                }
                else
                {
                    // With no CSV files left, or when the last run failed, the batch is over and the
                    // in-use flag is released.
                    MainWindow.IsSftpBatchInUse = false;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogLevel.Trace, currentUnitSerialNum + "  -  Exception in sftp BatchProcessExited handler. " + ex.ToString());
                MainWindow.IsSftpBatchInUse = false;
            }
            (sender as Process).Close();
        }

        /// <summary>
        /// The trimmed value of a config.ini line split at splitIndex. After a space split, a
        /// ':' or '=' that follows is dropped, so "Port = 22" gives "22".
        /// </summary>
        private static string ConfigValue(string line, int splitIndex)
        {
            string value = line.Substring(splitIndex + 1).Trim();
            // Only a space split strips a following separator, so "key==x" keeps "=x".
            if (line[splitIndex] == ' ' && value.Length > 0 && (value[0] == ':' || value[0] == '='))
                value = value.Substring(1).Trim();
            return value;
        }

        // Wraps a value as a single command line argument, escaping quotes and trailing backslashes
        private static string QuoteArgument(string value)
        {
            // Null becomes an empty quoted argument "".
            if (value == null)
            {
                return "\"\"";
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // Backslashes before a quote are doubled and one more is added to escape the
                    // quote, so a\"b becomes "a\\\"b".
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes before any other character stay literal.
                    sb.Append('\\', backslashes);
                }
                sb.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not escaped, so C:\dir\
            // becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        #endregion
        #region Private Methods        

        /// <summary>
        /// Disables the parent window and shows a progress window while purge, backup and log
        /// archiving run in turn on the calling thread. The percentages are set before each step.
        /// </summary>
        private void BackupDatabase()
        {
            parentWindow.IsEnabled = false;
            statusWindow = new DownloadProgressWnd();
            statusWindow.Status = "Backing Up Database";
            statusWindow.Percent = 0;
            statusWindow.Show(parentWindow);

            statusWindow.Percent = 10;
            PurgeOldData();

            statusWindow.Percent = 40;
            BackupData();

            statusWindow.Percent = 90;
            ArchiveLog();

            statusWindow.Percent = 100;
            statusWindow.Close();

            parentWindow.IsEnabled = true;
        }

        // This returns true if the device passed in matches the current unit - the one we're currently displaying
        private bool IsCurrentBleDevice(BLEConnectedDevice device)
        {
            return (device.Device.DeviceId == currentUnit.BluetoothDeviceId);
        }

        /// <summary>
        /// Closes the status window if it is showing, re-enables the parent window and closes the
        /// "NoConnectedDevices" message box if it is open.
        /// </summary>
        private void HandleMessageBoxCustomAction_OnClose()
        {
            if (statusWindow != null && statusWindow.IsVisible)
            {
                statusWindow.Close();
            }
            parentWindow.IsEnabled = true;
            if (App.IsWindowOpen<AutoMessageBox>("NoConnectedDevices"))
            {
                CloseAutoMessageByName("NoConnectedDevices");
            }
        }
        #endregion
    }
}
