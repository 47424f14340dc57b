// Stand-in for the maker's device library and the gateway, which can't be had here.
// It is no real gateway: it keeps the gateway's settings in memory, where the messages read and
// write them.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.Interfaces;

namespace ALTALIX.Diver.Devices
{
    /// <summary>
    /// A gateway on a connection, which it opens when created.
    /// </summary>
    public class DiverGate : IDisposable
    {
        private readonly IConnection connection;
        private UARTFrame dataModeResponse;

        /// <summary>
        /// The gateway's settings by name, starting from these defaults.
        /// </summary>
        internal readonly Dictionary<string, object> Settings = new Dictionary<string, object>
        {
            { "SerialNumber", "1001" },
            { "SoftwareVersion", "1.0" },
            { "HardwareVersion", "1.0" },
            { "BatteryLevel", (byte)100 },
            { "RadioFirmware", "1.0" },
            { "FtpHost", "ftp.example.com" },
            { "FtpPort", (ushort)21 },
            { "FtpPath", "project" },
            { "GprsHost", "daemon.example.com" },
            { "GprsPort", (ushort)5000 },
            { "NetworkId", (ushort)0x1234 },
            { "Channel", (byte)11 },
            { "WakeupSessionDuration", (byte)29 },
            { "CommSessionDuration", (byte)15 },
            { "CommSlotDuration", (byte)15 },
            { "ApnAddress", "" },
            { "ApnDns1", IPAddress.Any },
            { "ApnDns2", IPAddress.Any },
            { "WakeupStartTime", DateTime.Today },
            { "WakeupInterval", TimeSpan.FromDays(1) },
            { "DataCollectionMode", DataCollectionMode.Normal }
        };

        public DiverGate(IConnection connection)
        {
            this.connection = connection;
            connection.Open();
            Identified = connection.IsOpen;
        }

        public bool Identified { get; private set; }

        public string SerialNumber
        {
            get { return (string)Settings["SerialNumber"]; }
        }

        /// <summary>
        /// Whether the gateway is still attached: its port is still present.
        /// </summary>
        public bool IsConnected
        {
            get { return SerialPort.GetPortNames().Contains(connection.PortName); }
        }

        internal bool IsOpen
        {
            get { return connection.IsOpen; }
        }

        public DiverGateMode Mode { get; private set; }

        public void SetMode(DiverGateMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// In data mode the AT command G asks for the radio firmware version, which the next read
        /// returns in a Hayes response after the result code 0.
        /// </summary>
        public void Write(byte[] data)
        {
            UARTFrame frame = UARTFrame.Deserialize(data);
            if (Mode == DiverGateMode.DataMode && frame.FrameType == UartFrameType.ATCommand
                && Encoding.ASCII.GetString(frame.Payload) == "G")
            {
                byte[] version = Encoding.ASCII.GetBytes((string)Settings["RadioFirmware"]);
                dataModeResponse = new UARTFrame(UartFrameType.HayesResponse, frame.Address,
                    new byte[] { 0 }.Concat(version).ToArray());
            }
        }

        /// <summary>
        /// Returns the response to the last frame written, or null when there is none.
        /// </summary>
        public UARTFrame ReadDataModeResponse(bool returnAddress)
        {
            UARTFrame response = dataModeResponse;
            dataModeResponse = null;
            return response;
        }

        public void Disconnect(bool disableCommandMode)
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Close();
        }
    }
}
