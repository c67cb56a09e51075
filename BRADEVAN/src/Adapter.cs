using System;

namespace BRADEVAN
{
    /// <summary>A Bluetooth adapter seen on this PC (row of Adapters).</summary>
    public class Adapter
    {
        public string Address { get; set; }
        public DateTime DateDetected { get; set; }
        public string DeviceId { get; set; }

        public Adapter(string address, DateTime dateDetected, string deviceId)
        {
            Address = address;
            DateDetected = dateDetected;
            DeviceId = deviceId;
        }
    }
}
