// Stand-in for the maker's device library and the gateway, which can't be had here.
using System;
using System.Text;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// A data-mode frame, serialized as its type, the length and ASCII text of its address, and
    /// its payload.
    /// </summary>
    public class UARTFrame
    {
        public UARTFrame(UartFrameType frameType, string address, byte[] payload)
        {
            FrameType = frameType;
            Address = address;
            Payload = payload;
        }

        public UartFrameType FrameType { get; private set; }

        public string Address { get; private set; }

        public byte[] Payload { get; private set; }

        public byte[] Serialize()
        {
            byte[] address = Encoding.ASCII.GetBytes(Address);
            byte[] data = new byte[2 + address.Length + Payload.Length];
            data[0] = (byte)FrameType;
            data[1] = (byte)address.Length;
            address.CopyTo(data, 2);
            Payload.CopyTo(data, 2 + address.Length);
            return data;
        }

        internal static UARTFrame Deserialize(byte[] data)
        {
            int payloadStart = 2 + data[1];
            byte[] payload = new byte[data.Length - payloadStart];
            Array.Copy(data, payloadStart, payload, 0, payload.Length);
            return new UARTFrame((UartFrameType)data[0], Encoding.ASCII.GetString(data, 2, data[1]), payload);
        }
    }
}
