// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.IO.Ports;
using ALTALIX.Diver.Interfaces;

namespace ALTALIX.Diver.IO
{
    /// <summary>
    /// A link to a gateway over a serial port.
    /// </summary>
    public class SerialPortConnection : IConnection
    {
        private readonly SerialPort serialPort;

        public SerialPortConnection(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        public string PortName
        {
            get { return serialPort.PortName; }
        }

        public bool IsOpen
        {
            get { return serialPort.IsOpen; }
        }

        public void Open()
        {
            serialPort.Open();
        }

        public void Close()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }
    }
}
