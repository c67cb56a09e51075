// Stands in for the Godex EZio SDK (EzioDll): GodexPrinter and its Command channel, over the spool file of EZioApi.
using System.IO;

namespace EzioDll
{
    public class GodexPrinter
    {
        public GodexPrinter()
        {
            Command = new Command();
        }

        public Command Command { get; private set; }

        /// <summary>
        /// Always returns true here, because no printer is contacted; the SDK's Open connects to an
        /// attached printer.
        /// </summary>
        public bool Open(PortType portType)
        {
            EZioApi.OpenPort = portType.ToString();
            return true;
        }

        public bool Open(string usbId)
        {
            EZioApi.OpenPort = usbId;
            return true;
        }

        public void Close()
        {
            EZioApi.OpenPort = null;
        }

        public bool Download_FW(string filePath)
        {
            if (EZioApi.OpenPort == null)
                return false;
            using (FileStream spool = new FileStream(EZioApi.SpoolPath, FileMode.Append, FileAccess.Write))
            using (FileStream firmware = File.OpenRead(filePath))
                firmware.CopyTo(spool);
            return true;
        }
    }

    public class Command
    {
        public int Send(string command)
        {
            return EZioApi.sendcommand(command);
        }

        public string Read()
        {
            return string.Empty;
        }
    }
}
