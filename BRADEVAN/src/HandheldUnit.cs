/*
 * Holds one handheld unit's stored properties and the connection state kept beside them, and
 * reports its firmware version. The full constructor fills every stored property from a row, while
 * the parameterless one gives a fresh unit with placeholder dates and a paired count of one.
 * Neither constructor sets the runtime properties declared after the Best version, so they start
 * at zero or false. GetFirmwareStatus packs major, minor and build into one integer to compare
 * them with the Best fields, and GetFirmwareVersion formats the version for display.
 */
using System;

namespace BRADEVAN
{
    /// <summary>
    /// A handheld probe unit (row of HandheldUnits, keyed by SerialNum), plus the state the
    /// Bluetooth code keeps for it while connected.
    /// </summary>
    public class HandheldUnit
    {
        /// <summary>Results of GetFirmwareStatus.</summary>
        public static class VersionStatus
        {
            public const byte FutureFirmware = 10;
            public const byte CurrentFirmware = 11;
            public const byte OldFirmware = 12;
        }

        /// <summary>
        /// Copies each argument unchanged into the property of the same name. Nothing is validated
        /// or derived, and the runtime connection properties keep their defaults.
        /// </summary>
        public HandheldUnit(int serialNum, char pcbRev, byte versionMajor, byte versionMinor, byte versionBuild, byte versionRevision, string unitName,
            DateTime mfgDate, DateTime lastConnDate, long totalEvents, DateTime lastCalibrationDate, string lastCalibratedBy, byte probeType,
            string bluetoothName, string bluetoothAddress, string bluetoothDeviceId, bool isPaired, DateTime lastPairedDate, bool configDirty,
            bool genSetsDirty, bool usersDirty, bool stringsDirty, bool alarmsDirty, bool pinsDirty, short pairedCount, byte gotUnitPropsCount,
            bool isVeltadorBleName)
        {
            SerialNum = serialNum;
            PcbRev = pcbRev;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            VersionBuild = versionBuild;
            VersionRevision = versionRevision;
            UnitName = unitName;
            MfgDate = mfgDate;
            LastConnDate = lastConnDate;
            TotalEvents = totalEvents;
            LastCalibrationDate = lastCalibrationDate;
            LastCalibratedBy = lastCalibratedBy;
            ProbeType = probeType;
            BluetoothName = bluetoothName;
            BluetoothAddress = bluetoothAddress;
            BluetoothDeviceId = bluetoothDeviceId;
            IsPaired = isPaired;
            LastPairedDate = lastPairedDate;
            ConfigDirty = configDirty;
            GenSetsDirty = genSetsDirty;
            UsersDirty = usersDirty;
            StringsDirty = stringsDirty;
            AlarmsDirty = alarmsDirty;
            PinsDirty = pinsDirty;
            PairedCount = pairedCount;
            GotUnitPropsCount = gotUnitPropsCount;
            IsVeltadorBleName = isVeltadorBleName;
        }

        /// <summary>A unit not stored yet; dates start at 2000-01-01 like unset stored dates.</summary>
        public HandheldUnit()
        {
            // The chained assignment gives all four dates the same placeholder value, so none of
            // them is left at DateTime.MinValue for a unit that has not been stored.
            MfgDate = LastConnDate = LastCalibrationDate = LastPairedDate = new DateTime(2000, 1, 1);
            // Every other stored property keeps its type default; only the paired count starts at
            // one.
            PairedCount = 1;
        }

        public int SerialNum { get; set; }
        public char PcbRev { get; set; }
        public byte VersionMajor { get; set; }
        public byte VersionMinor { get; set; }
        public byte VersionBuild { get; set; }
        public byte VersionRevision { get; set; }
        public string UnitName { get; set; }
        public DateTime MfgDate { get; set; }
        public DateTime LastConnDate { get; set; }
        public long TotalEvents { get; set; }
        public DateTime LastCalibrationDate { get; set; }
        public string LastCalibratedBy { get; set; }
        public byte ProbeType { get; set; }
        public string BluetoothName { get; set; }
        public string BluetoothAddress { get; set; }
        public string BluetoothDeviceId { get; set; }
        public bool IsPaired { get; set; }
        public DateTime LastPairedDate { get; set; }
        public bool ConfigDirty { get; set; }
        public bool GenSetsDirty { get; set; }
        public bool UsersDirty { get; set; }
        public bool StringsDirty { get; set; }
        public bool AlarmsDirty { get; set; }
        public bool PinsDirty { get; set; }
        public short PairedCount { get; set; }
        public byte GotUnitPropsCount { get; set; }
        public bool IsVeltadorBleName { get; set; }

        /// <summary>The Windows device id (same as BluetoothDeviceId).</summary>
        public string BluetoothId
        {
            // Read-only alias, so setting BluetoothDeviceId changes it too.
            get { return BluetoothDeviceId; }
        }

        /// <summary>Firmware version carried by this software (the image HexStore holds, "7.0.16").</summary>
        public byte BestMajor { get; set; } = 7;
        public byte BestMinor { get; set; } = 0;
        public byte BestBuild { get; set; } = 16;

        /// <summary>
        /// Runtime state that neither constructor sets; each value starts at zero or false.
        /// </summary>
        public byte BomRev { get; set; }
        public bool IsDevPaired2Me { get; set; }
        public bool IsDLBlocked { get; set; }
        public bool IsFirmwareFuture { get; set; }
        public bool FWMessageDisplayed { get; set; }
        public bool EstConfirmedConnection { get; set; }
        public bool WasPrevConnLost { get; set; }
        public bool LostReadSubscription { get; set; }
        public int OpenSessionCount { get; set; }
        public int Rssi_Min { get; set; }
        public int Rssi_Meas_Max { get; set; }

        /// <summary>Compares the unit's firmware (major.minor.build) with the Best version: newer, equal or older.</summary>
        public byte GetFirmwareStatus()
        {
            // Each part gets its own byte of the integer, so comparing the packed values compares
            // major first, then minor, then build. VersionRevision is left out, so units that
            // differ only in revision count as current. Example: 7.0.16 packs to 0x070010 and
            // 7.1.0 packs to 0x070100, which is larger, so a unit at 7.1.0 reports future
            // firmware.
            int unit = (VersionMajor << 16) | (VersionMinor << 8) | VersionBuild;
            int best = (BestMajor << 16) | (BestMinor << 8) | BestBuild;
            return unit > best ? VersionStatus.FutureFirmware : unit == best ? VersionStatus.CurrentFirmware : VersionStatus.OldFirmware;
        }

        /// <summary>Firmware version as shown to users: major 0 marks the older local firmware lines 3.x (minor below 40) and 4.x.</summary>
        public string GetFirmwareVersion()
        {
            // Major 0 folds two lines into the minor byte: minor 12 shows as 3.12.build.revision
            // and minor 45 shows as 4.5.build.revision.
            if (VersionMajor == 0)
                return (VersionMinor < 40 ? "3." + VersionMinor : "4." + (VersionMinor - 40)) + "." + VersionBuild + "." + VersionRevision;
            return VersionMajor + "." + VersionMinor + "." + VersionBuild + "." + VersionRevision;
        }

        public string GetProbeType()
        {
            // Returns the raw probe-type number as text, without looking up a name.
            return ProbeType.ToString();
        }
    }
}
