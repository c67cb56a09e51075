/*
 * Uploads CSV data files from the AutoGenCsv folder under App.CommonDataPath to an HTTP endpoint
 * held in the global settings, with one POST per file. A shared static HttpClient is built once in
 * the static constructor from TempCloudName and TempCloudToken, and RefreshHeaders rebuilds it
 * when those settings change. SendDataToPortal parses each file into CSVRow objects, serializes
 * the list to JSON and posts it. After that it deletes the file on success, strips its extension
 * when it cannot be parsed, or leaves it in place for a later call when sending fails.
 * EndpointIsWellFormed both checks and normalizes the stored endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using BRADEVAN;

namespace GARLALIX
{
    public class VeltadorPortalHelper
    {
        private static HttpClient client;
        public const string VELTADOR_PORTAL_ERR_MSG_CAPTION = "Coolbrook® VELTADOR Portal Error";
        private const string VELTADOR_PORTAL_MSG_CAPTION = "Coolbrook® VELTADOR Portal";

        /// <summary>
        /// Runs once before the class is first used. When the endpoint check fails, it sets
        /// TempCloudRegistered to false, saves that, and returns with the client having no base
        /// address or headers; SendDataToPortal then returns early as long as TempCloudRegistered
        /// stays false.
        /// </summary>
        static VeltadorPortalHelper()
        {
            client = new HttpClient();
            // EndpointIsWellFormed may rewrite TempCloudName, so the Uri built below comes from
            // the normalized value.
            if (!EndpointIsWellFormed())
            {
                // This might happen if an invalid endpoint is saved during initial setup
                // OR if the VELTADOR Portal connection settings AND default credentials have all been changed
                Repository.Instance.GlobalSettings.TempCloudRegistered = false;
                Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
                App.Logger.Log(LogLevel.Trace, $"Encountered malformed endpoint URI [{Repository.Instance.GlobalSettings.TempCloudName}] during initialization. Disabling VELTADOR Cloud Portal...");
                return;
            }
            client.BaseAddress = new Uri(Repository.Instance.GlobalSettings.TempCloudName);
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Repository.Instance.GlobalSettings.TempCloudToken);
        }

        public static bool EndpointIsWellFormed()
        {
            if (Repository.Instance.GlobalSettings.TempCloudName != null)
            {
                if (!Repository.Instance.GlobalSettings.TempCloudName.StartsWith("http://") && !Repository.Instance.GlobalSettings.TempCloudName.StartsWith("https://"))
                {
                    Repository.Instance.GlobalSettings.TempCloudName = "https://" + Repository.Instance.GlobalSettings.TempCloudName;
                }
            }
            return Uri.IsWellFormedUriString(Repository.Instance.GlobalSettings.TempCloudName, UriKind.Absolute);
        }

        /// <summary>
        /// Disposes and replaces the shared client so later requests use the current TempCloudName
        /// and TempCloudToken, which the static constructor reads only once. new Uri throws
        /// UriFormatException when the name is not a well-formed absolute URI, so the endpoint must
        /// be valid before this is called.
        /// </summary>
        public static void RefreshHeaders()
        {
            client.Dispose();
            client = new HttpClient();
            client.BaseAddress = new Uri(Repository.Instance.GlobalSettings.TempCloudName);
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Repository.Instance.GlobalSettings.TempCloudToken);
        }

        public static async Task SendDataToPortal()
        {
            // Skips the whole upload while the endpoint is unregistered or MainWindow reports
            // unsaved portal settings, so the files stay in the folder for a later call.
            if (!Repository.Instance.GlobalSettings.TempCloudRegistered || MainWindow.PortalSettingsDirty)
            {
                return;
            }

            //
            // Move .csv data files into a separate folder
            //

            var autoGenCsvFolderPath = App.CommonDataPath + "AutoGenCsv\\";
            var dirInfo = new DirectoryInfo(autoGenCsvFolderPath);
            if (dirInfo.Exists)
            {
                var csvFiles = dirInfo.GetFiles("*.csv");
                if (csvFiles.Length > 0)
                {
                    for (var fileNo = 0; fileNo < csvFiles.Length; ++fileNo)
                    {
                        // These two flags decide what happens to the file after processing: a
                        // parse error renames it, a send error leaves it where it is, and with
                        // neither set the file is deleted.
                        var errorParsingFile = false;
                        var errorSendingData = false;

                        var csvFile = csvFiles[fileNo];
                        if (csvFile.Extension == ".csv")
                        {
                            // Step 1 - Parse CSV into a list of temptran objects
                            var tempTranRowsCollection = new List<CSVRow>();
                            var json = "";
                            try
                            {
                                // Skipping the header line means a file that holds only a header
                                // gives an empty list, which is still posted as [] and deleted if
                                // the request succeeds.
                                using (var textFieldParser = new Microsoft.VisualBasic.FileIO.TextFieldParser(csvFile.FullName))
                                {
                                    textFieldParser.SetDelimiters(",");
                                    textFieldParser.HasFieldsEnclosedInQuotes = true;

                                    // first line is Header, skip reading it
                                    textFieldParser.ReadLine();

                                    while (!textFieldParser.EndOfData)
                                    {
                                        // Columns are read by fixed index from 0 to 24. A record
                                        // with fewer fields throws IndexOutOfRangeException, which
                                        // the outer catch treats as a parse error, so the file
                                        // gets renamed.
                                        string[] columnFields = textFieldParser.ReadFields();
                                        // UtcOffset keeps only the whole-hour part of the local
                                        // offset at upload time, so +05:30 becomes "5" and -03:30
                                        // becomes "-3". DstFlag is "1" or "0" depending on whether
                                        // daylight saving is in effect now, not when the row was
                                        // recorded.
                                        var tempTranDataLine = new CSVRow
                                        {
                                            ID = columnFields[0],
                                            EventNum = columnFields[1],
                                            SeqNum = columnFields[2],
                                            UnitSerial = columnFields[3],
                                            UnitName = EncodeSpecialChars(columnFields[4]),
                                            User = EncodeSpecialChars(columnFields[5]),
                                            ProgramGrp = EncodeSpecialChars(columnFields[6]),
                                            Program = EncodeSpecialChars(columnFields[7]),
                                            ProcessGrp = EncodeSpecialChars(columnFields[8]),
                                            Question = EncodeSpecialChars(columnFields[9]),
                                            ItemQues = EncodeSpecialChars(columnFields[10]),
                                            Date = columnFields[11],
                                            Time = columnFields[12],
                                            Answer = EncodeSpecialChars(columnFields[13]),
                                            Outcome = EncodeSpecialChars(columnFields[14]),
                                            Temp = EncodeSpecialChars(columnFields[15]),
                                            TempDiff = EncodeSpecialChars(columnFields[16]),
                                            Target = EncodeSpecialChars(columnFields[17]),
                                            Zone = EncodeSpecialChars(columnFields[18]),
                                            Comments = EncodeSpecialChars(columnFields[19]),
                                            VerifiedBy = EncodeSpecialChars(columnFields[20]),
                                            OutcomeCode = columnFields[21],
                                            ColorCode = columnFields[22],
                                            TempMin = columnFields[23],
                                            TempMax = columnFields[24],
                                            UtcOffset = (System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours).ToString(),
                                            DstFlag = (System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) == true ? "1":"0")
                                        };
                                        tempTranRowsCollection.Add(tempTranDataLine);
                                    }
                                }

                                // Step 2 - Serialize to JSON
                                try
                                {
                                    // The whole file goes out as one JSON array in a single
                                    // request.
                                    json = JsonConvert.SerializeObject(tempTranRowsCollection);

                                    // No RequestUri is set, so HttpClient posts to the shared
                                    // client's BaseAddress.
                                    using (var request = new HttpRequestMessage())
                                    {
                                        request.Method = HttpMethod.Post;
                                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                                        // Step 3 - Send to Cloud and inspect response
                                        using (var response = await client.SendAsync(request))
                                        {
                                            // On a non-success status, the response, an
                                            // approximate request size and the full JSON body are
                                            // logged at Trace level. EnsureSuccessStatusCode then
                                            // throws HttpRequestException, which the general catch
                                            // below turns into errorSendingData, so the file is
                                            // kept and sent again on the next call.
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                App.Logger.Log(LogLevel.Trace, "Error sending data to VELTADOR Portal. Reponse = " + response.ToString());
                                                App.Logger.Log(LogLevel.Trace, $"Failed request message size: {GetRequestSize(request)}");
                                                App.Logger.Log(LogLevel.Trace, "Failed request JSON: " + json);
                                                response.EnsureSuccessStatusCode();
                                            }
                                        }
                                    }
                                }
                                catch (JsonException ex)
                                {
                                    // Let's try to catch malformatted CSV files
                                    App.Logger.Log(LogLevel.Trace, "Error serializing CSV file " + csvFile.Name + " to JSON: " + ex.ToString());
                                    errorParsingFile = true;
                                }
                                catch (System.Net.WebException ex)
                                {
                                    App.Logger.Log(LogLevel.Trace, "Problem sending event data in " + csvFile.Name + " to Cloud: " + ex.ToString());
                                    errorSendingData = true;
                                }
                                catch (Exception ex)
                                {
                                    App.Logger.Log(LogLevel.Trace, "Unexpected error sending temp data in " + csvFile.Name + " to Cloud: " + ex.ToString());
                                    errorSendingData = true;
                                }

                            }
                            catch (Exception ex)
                            {
                                App.Logger.Log(LogLevel.Trace, "Error parsing CSV file " + csvFile.Name + ":  " + ex.ToString());
                                // Any exception from opening or reading the file lands here,
                                // including malformed quoted fields reported by TextFieldParser
                                // and records that are too short.
                                errorParsingFile = true;
                            }
                        }

                        // ********************************************************************
                        // Either......
                        //    a -)  Rename csv file so it's no longer recognizable (get it out of the way, but we'll keep it around until users request it for service or deletion)
                        //      or b) delete it so we don't keep it around, 
                        // ********************************************************************

                        if (errorParsingFile == true)
                        {
                            // Removing the extension, for example turning data.csv into data,
                            // stops GetFiles from picking the file up again. If a file with the
                            // target name already exists, MoveTo throws IOException; the error is
                            // logged and the file keeps its .csv name, so it is parsed again on
                            // the next call.
                            try
                            {
                                // Change so that the invalid file will no longer be called CSV - rename it to something just short of CSV
                                csvFile.MoveTo(Path.Combine(dirInfo.FullName, Path.GetFileNameWithoutExtension(csvFile.Name)));
                            }
                            catch (Exception ex)
                            {
                                App.Logger.Log(LogLevel.Trace, "Error renaming invalid CSV file: " + ex.ToString());
                            }
                        }
                        else if (errorSendingData == false)
                        {
                            // A file that was parsed and sent is removed here. If Delete throws,
                            // the error is logged and the file stays in the folder, so it is
                            // uploaded again on the next call.
                            try
                            {
                                // Delete the csv file
                                csvFile.Delete();
                            }
                            catch (Exception ex)
                            {
                                App.Logger.Log(LogLevel.Trace, "Error deleting CSV file after sending to cloud: " + ex.ToString());
                            }
                        }

                    }
                }
            }
        }

        public static string EncodeSpecialChars(string txtToEncode)
        {
            return txtToEncode;
        }

        /// <summary>
        /// Estimates the request size in characters, not bytes: the length of the header text plus
        /// the body read back as a string. For example, headers rendering to 40 characters and a
        /// 1,000-character JSON body give 1040. The content read blocks on .Result.
        /// </summary>
        public static long GetRequestSize(HttpRequestMessage requestMessage)
        {
            var header = requestMessage.Headers.ToString();
            var content = requestMessage.Content.ReadAsStringAsync().Result;
            return header.Length + content.Length;
        }

        private static void CloseAutoMessages(string title)
        {
            AutoMessageBox[] mwArray;
            if(title == VELTADOR_PORTAL_MSG_CAPTION)
            {
                mwArray = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title.Contains(VELTADOR_PORTAL_MSG_CAPTION)).ToArray();
            }
            else
            {
                mwArray = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title == title).ToArray();
            }
            for (int i = 0; i < mwArray.Length; i++)
                mwArray[i].Close();
        }
    }

    /// <summary>
    /// Holds one uploaded record. The first 25 properties are filled from CSV columns 0 to 24 in
    /// declaration order, and UtcOffset and DstFlag are computed at upload time. Every value stays
    /// a string, and Json.NET serializes each one under its property name, so renaming a property
    /// changes the JSON field the endpoint receives.
    /// </summary>
    public class CSVRow
    {
        //ID,EventNum,SeqNum,UnitSerial,UnitName,User,ProgramGrp,Program,ProcessGrp,Question,ItemQues,Date,Time,Answer,Outcome,Temp,TempDiff,Target,Zone,Comments,VerifiedBy,OutcomeCode,ColorCode,TempMin,TempMax

        public string ID { get; set; }
        public string EventNum { get; set; }
        public string SeqNum { get; set; }
        public string UnitSerial { get; set; }
        public string UnitName { get; set; }
        public string User { get; set; }
        public string ProgramGrp { get; set; }
        public string Program { get; set; }
        public string ProcessGrp { get; set; }
        public string Question { get; set; }
        public string ItemQues { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Answer { get; set; }
        public string Outcome { get; set; }
        public string Temp { get; set; }
        public string TempDiff { get; set; }
        public string Target { get; set; }
        public string Zone { get; set; }
        public string Comments { get; set; }
        public string VerifiedBy { get; set; }
        public string OutcomeCode { get; set; }
        public string ColorCode { get; set; }
        public string TempMin { get; set; }
        public string TempMax { get; set; }
        public string UtcOffset { get; set; }
        public string DstFlag { get; set; }
    }
}
