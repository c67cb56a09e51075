using System;
using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;

namespace BRADEVAN
{
    class MyLogManager
    {
        private static String GetNLogConfigFilePath()
        {
            // The NLog configuration is the assembly path with its extension swapped, so BRADEVAN.dll
            // reads BRADEVAN.nlog from the same folder.
            return Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".nlog");
        }

        /// <summary>
        /// This is a separate LogFactory rather than the global LogManager, so this library's
        /// logging follows only its own config file.
        /// </summary>
        public static readonly LogFactory Instance = new LogFactory(new XmlLoggingConfiguration(GetNLogConfigFilePath()));
    }
}
