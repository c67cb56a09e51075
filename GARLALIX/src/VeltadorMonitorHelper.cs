using FluentDateTime;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    public class VeltadorMonitorHelper
    {
        private static HttpClient client = null;

        public const string VELTADOR_MONITOR_ERR_MSG_CAPTION = "Prep n Temp® VELTADOR Monitor Error";
        private const string VELTADOR_MONITOR_MSG_CAPTION = "Prep n Temp® VELTADOR Monitor";

        public static VeltadorMonitorShift ActiveShift { get; set; }
        public static VeltadorMonitorShift NextShift { get; set; }
        public static Dictionary<int, bool> ActiveWeekdayMap { get; set; }

        public static DateTime ActiveShiftEnd
        {
            get
            {
                if (ActiveShift != null)
                {
                    return GetShiftEndTime(ActiveShift);
                }

                return DateTime.MinValue;
            }
        }

        public static bool IsMonitorDay
        {
            get
            {
                return ActiveWeekdayMap[(int)DateTime.Now.DayOfWeek];
            }
        }

        static VeltadorMonitorHelper()
        {
            SetActiveShift();

            ActiveWeekdayMap = GetActiveWeekdayMap();

            client = new HttpClient();
            client.BaseAddress = new Uri("https://monitoring.temphub.example/");
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", @"Bearer <API_TOKEN>");
        }

        public static void Refresh()
        {
            SetActiveShift();
            ActiveWeekdayMap = GetActiveWeekdayMap();
        }

        public static void SetActiveShift()
        {
            ActiveShift = null;

            List<VeltadorMonitorShift> inactiveShifts = new List<VeltadorMonitorShift>(Repository.Instance.VeltadorMonitorShifts.Count);

            for (var i = 0; i < Repository.Instance.VeltadorMonitorShifts.Count; i++)
            {
                VeltadorMonitorShift s = Repository.Instance.VeltadorMonitorShifts[i];

                if (DateTime.Now >= DateTimeExtensions.SetTime(DateTime.Today, GetHourIn24Clock(s.StartHour, s.StartAM), s.StartMin)
                    && DateTime.Now < DateTimeExtensions.SetTime(DateTime.Today, GetHourIn24Clock(s.EndHour, s.EndAM), s.EndMin))
                {
                    ActiveShift = s;
                }
                else
                {
                    inactiveShifts.Add(s);
                }
            }

            NextShift = inactiveShifts.OrderBy(s => s.NextRefreshTime).FirstOrDefault();
        }

        public static DateTime GetShiftEndTime(VeltadorMonitorShift shift)
        {
            return DateTimeExtensions.SetTime(DateTime.Today, GetHourIn24Clock(shift.EndHour, shift.EndAM), shift.EndMin);
        }

        public static DateTime GetShiftCutoffTime(VeltadorMonitorShift shift)
        {
            return DateTimeExtensions.SetTime(DateTime.Today, GetHourIn24Clock(shift.CutoffHour, shift.CutoffAM), shift.CutoffMin);
        }

        public static DateTime GetShiftStartTime(VeltadorMonitorShift shift)
        {
            return DateTimeExtensions.SetTime(DateTime.Today, GetHourIn24Clock(shift.StartHour, shift.StartAM), shift.StartMin);
        }

        public static Dictionary<int, bool> GetActiveWeekdayMap()
        {
            return new Dictionary<int, bool>(7)
            {
                {  0,Repository.Instance.GlobalSettings.VeltadorMonitorSunday },
                {  1,Repository.Instance.GlobalSettings.VeltadorMonitorMonday },
                {  2,Repository.Instance.GlobalSettings.VeltadorMonitorTuesday },
                {  3,Repository.Instance.GlobalSettings.VeltadorMonitorWednesday },
                {  4,Repository.Instance.GlobalSettings.VeltadorMonitorThursday },
                {  5,Repository.Instance.GlobalSettings.VeltadorMonitorFriday },
                {  6,Repository.Instance.GlobalSettings.VeltadorMonitorSaturday }
            };
        }

        public static void RefreshStats()
        {
            VeltadorMonitorShift amShift = Repository.Instance.VeltadorMonitorShifts[0];
            VeltadorMonitorShift pmShift = Repository.Instance.VeltadorMonitorShifts[1];

            string shift = amShift == ActiveShift ? "AM" : "PM";
            string amStatus = GetShiftStatus(amShift);
            string pmStatus = GetShiftStatus(pmShift);

            string jsonData = $"{{ MachineName: \"{Repository.Instance.GlobalSettings.VeltadorMonitorStationId}\", " +
                $"Shift: \"{shift}\", " +
                $"AMshift : {{ Status: \"{amStatus}\", Temps: { amShift.TotalTemps}, Answers: {amShift.TotalAnswers} }}, " +
                $"PMshift : {{ Status: \"{pmStatus}\", Temps: { pmShift.TotalTemps}, Answers: {pmShift.TotalAnswers} }}, " +
                $"Time: \"{DateTime.Now.ToString("O")}\" }}";

            SendDataToHub(jsonData);

            if (ActiveShift.NextRefreshTime == ActiveShiftEnd)
            {
                ActiveShift.NextRefreshTime = GetShiftStartTime(ActiveShift).AddDays(1);
                SetActiveShift();
            }
            else
            {
                ActiveShift.NextRefreshTime = ActiveShift.NextRefreshTime.AddMinutes(Repository.Instance.GlobalSettings.VeltadorMonitorRefreshInterval);

                if (ActiveShift.NextRefreshTime > ActiveShiftEnd)
                {
                    ActiveShift.NextRefreshTime = ActiveShiftEnd;
                }
            }
        }

        public static string GetShiftStatus(VeltadorMonitorShift shift)
        {
            string shiftStatus = "";

            if (shift.TotalTemps >= shift.DesiredTemps && shift.TotalAnswers >= shift.DesiredAnswers)
            {
                shiftStatus = "COMPLETE";
            }
            else if (DateTime.Now >= GetShiftEndTime(shift))
            {
                shiftStatus = "FAILED";
            }
            else if (DateTime.Now >= GetShiftCutoffTime(shift) && (shift.TotalTemps < shift.MinTemps || shift.TotalAnswers < shift.MinAnswers))
            {
                shiftStatus = "LATE";
            }
            else if ((shift.MinTemps > 0 && shift.TotalTemps > 0) || (shift.MinAnswers > 0 && shift.TotalAnswers > 0))
            {
                shiftStatus = "WORKING";
            }
            else
            {
                shiftStatus = "RESET";
            }

            return shiftStatus;
        }

        public static async Task SendDataToHub(string jsonData)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/Cosmos/tempTaker"))
                {
                    request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            App.Logger.Log(LogLevel.Trace, $"VeltadorMonitor successfully sent data to hub. Reponse = {response.ToString()}.  StatusCode = {response.StatusCode.ToString()}");
                        }
                        else
                        {
                            App.Logger.Log(LogLevel.Trace, $"VeltadorMonitor received error sending data to hub. Reponse = {response.ToString()}.  StatusCode = {response.StatusCode.ToString()}");

                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogLevel.Trace, $"VeltadorMonitor exception encountered sending data to hub: {ex.ToString()}");
            }

            return;
        }

        public static int GetHourIn24Clock(int hour, bool am)
        {
            if (hour == 12)
            {
                hour = 0;
            }

            if (!am)
            {
                hour = hour + 12;
            }

            return hour;
        }

        private static void CloseAutoMessages(string title)
        {
            AutoMessageBox[] dialogs;

            if (title == VELTADOR_MONITOR_MSG_CAPTION)
            {
                dialogs = Application.Current.Windows.OfType<AutoMessageBox>().
                    Where(w => w.Title.Contains(VELTADOR_MONITOR_MSG_CAPTION)).ToArray();
            }
            else
            {
                dialogs = Application.Current.Windows.OfType<AutoMessageBox>().
                    Where(w => w.Title == title).ToArray();
            }

            for (var i = 0; i < dialogs.Length; i++)
            {
                dialogs[i].Close();
            }
        }
    }
}
