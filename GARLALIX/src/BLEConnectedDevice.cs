/*
 * Keeps one handheld's open Bluetooth LE GATT link and buffers what the unit sends. The
 * constructor subscribes to ValueChanged on the read characteristic. From then on each
 * notification's bytes are appended to ReadBuffer, where callers dequeue them as the reply stream.
 * Dispose unsubscribes first, then closes the session, the service and the device.
 */
using System;
using System.Collections.Concurrent;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BRADEVAN.BluetoothLE;

namespace GARLALIX
{
    /// <summary>
    /// An open GATT link to a handheld: the bytes the unit notifies on the read characteristic are
    /// queued in ReadBuffer, and commands go out through the write characteristic.
    /// </summary>
    public class BLEConnectedDevice : IDisposable
    {
        public BLEConnectedDevice(BluetoothLEDevice device, GattDeviceService service, GattCharacteristic writeCharacteristic, GattCharacteristic readCharacteristic, int serialNum)
        {
            Device = device;
            Service = service;
            WriteCharacteristic = writeCharacteristic;
            ReadCharacteristic = readCharacteristic;
            TTSerialNum = serialNum;
            ReadBuffer = new ConcurrentQueue<byte>();
            // Subscribing here means bytes start queuing as soon as the object exists, so replies
            // that arrive before anyone reads are kept.
            ReadCharacteristic.ValueChanged += ReadCharacteristic_ValueChanged;
        }

        public BluetoothLEDevice Device { get; private set; }
        public GattDeviceService Service { get; private set; }
        public GattCharacteristic WriteCharacteristic { get; private set; }
        public GattCharacteristic ReadCharacteristic { get; private set; }
        public int TTSerialNum { get; set; }
        /// <summary>
        /// The notification handler enqueues while a reader dequeues, and ConcurrentQueue allows
        /// both at once without extra locking.
        /// </summary>
        public ConcurrentQueue<byte> ReadBuffer { get; set; }

        private void ReadCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Bytes are queued in the order they appear in each notification, so consecutive
            // notifications form one continuous stream.
            foreach (byte b in Utilities.ReadBufferToBytes(args.CharacteristicValue))
            {
                ReadBuffer.Enqueue(b);
            }
        }

        public void Dispose()
        {
            // Unsubscribing comes first so that no late notification writes into the buffer while
            // the link is being torn down.
            ReadCharacteristic.ValueChanged -= ReadCharacteristic_ValueChanged;
            // Session is null-checked because the service may have no session to close.
            Service.Session?.Dispose();
            Service.Dispose();
            Device.Dispose();
        }
    }
}
