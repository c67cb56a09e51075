// Stands in for the Godex EZio SDK (EzioDll): no printer is attached; what is sent to the open port is appended to the spool file named by EZIO_SPOOL.
using System;
using System.IO;

namespace EzioDll
{
    public static class EZioApi
    {
        internal static string OpenPort { get; set; }

        internal static string SpoolPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("EZIO_SPOOL");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "ezio_spool.txt") : path;
            }
        }

        public static int sendcommand(string command)
        {
            if (OpenPort == null)
                return 0;
            File.AppendAllText(SpoolPath, command + "\r\n");
            return 1;
        }
    }
}
