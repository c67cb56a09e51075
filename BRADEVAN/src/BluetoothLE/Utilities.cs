/*
 * Bluetooth LE helpers that reduce a Guid to its 16-bit short ID and copy a WinRT IBuffer into a
 * new byte array of the same length.
 */
using System;
using Windows.Storage.Streams;

namespace BRADEVAN.BluetoothLE
{

    public static class Utilities
    {
        public static UInt16 ConvertUuidToShortId(Guid uuid)
        {
            // Get the short Uuid
            byte[] bytes = uuid.ToByteArray();
            // Guid.ToByteArray stores the first field little-endian, so for
            // 0000180d-0000-1000-8000-00805f9b34fb this gives 0x0D | (0x18 << 8) = 0x180D.
            UInt16 shortUuid = (UInt16)(bytes[0] | (bytes[1] << 8));
            return shortUuid;
        }

        public static byte[] ReadBufferToBytes(IBuffer buffer)
        {
            byte[] bytes = new byte[buffer.Length];
            using (DataReader dataReader = DataReader.FromBuffer(buffer))
            {
                dataReader.ReadBytes(bytes);
            }
            return bytes;
        }
    }

}
