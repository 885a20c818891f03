/*
 * Wraps a System.IO.Ports.SerialPort that each instance creates and owns, forwarding most
 * properties and calls to it unchanged. Parity and Handshake cross between the two enum sets by a
 * plain cast, while StopBits is mapped case by case. ReadString and Read take only what is already
 * buffered when they are called.
 */
using System;
using System.Text;

namespace Weldador.SerialPort
{
    /// <summary>
    /// The serial port of the modem and paging lines, over System.IO.Ports. The enums beside it keep
    /// their Win32 DCB numbering; StopBits is translated, the others have the same values.
    /// </summary>
    public class SerialPort : IDisposable
    {
        private readonly System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort();

        public SerialPort()
        {
            // One byte per character both ways, so binary data and control characters pass unchanged.
            port.Encoding = Encoding.GetEncoding(28591);
        }

        public static string[] GetPortNames() { return System.IO.Ports.SerialPort.GetPortNames(); }

        public string PortName { get { return port.PortName; } set { port.PortName = value; } }
        public int BaudRate { get { return port.BaudRate; } set { port.BaudRate = value; } }
        public int DataBits { get { return port.DataBits; } set { port.DataBits = value; } }
        public Parity Parity { get { return (Parity)port.Parity; } set { port.Parity = (System.IO.Ports.Parity)value; } }
        public Handshake Handshake { get { return (Handshake)port.Handshake; } set { port.Handshake = (System.IO.Ports.Handshake)value; } }

        public StopBits StopBits
        {
            // Any port setting other than Two or OnePointFive, None included, reads back as One.
            get { return port.StopBits == System.IO.Ports.StopBits.Two ? StopBits.Two : port.StopBits == System.IO.Ports.StopBits.OnePointFive ? StopBits.OnePointFive : StopBits.One; }
            // Any value other than Two or OnePointFive, None included, sets One on the port.
            set { port.StopBits = value == StopBits.Two ? System.IO.Ports.StopBits.Two : value == StopBits.OnePointFive ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One; }
        }

        public int ReadTimeout { get { return port.ReadTimeout; } set { port.ReadTimeout = value; } }
        public int WriteTimeout { get { return port.WriteTimeout; } set { port.WriteTimeout = value; } }
        public bool IsOpen { get { return port.IsOpen; } }
        public int BytesToRead { get { return port.BytesToRead; } }
        /// <summary>
        /// The IsOpen test comes first, so a closed port reports false instead of having CDHolding
        /// read.
        /// </summary>
        public bool ModemDataCarrierDetect { get { return port.IsOpen && port.CDHolding; } }

        public void Open() { port.Open(); }
        public void Close() { port.Close(); }
        public void Dispose() { port.Dispose(); }
        public void DiscardInBuffer() { port.DiscardInBuffer(); }
        public void DiscardOutBuffer() { port.DiscardOutBuffer(); }
        public void Write(string text) { port.Write(text); }

        // What is waiting now, without blocking.
        public string ReadString() { return port.ReadExisting(); }

        public byte[] Read()
        {
            // The buffer is sized from a snapshot of BytesToRead taken before the read.
            byte[] buffer = new byte[port.BytesToRead];
            // Read can return fewer bytes than were asked for, so the array is trimmed to the
            // count actually read. With nothing waiting, the Read call is skipped and an empty
            // array comes back.
            Array.Resize(ref buffer, buffer.Length == 0 ? 0 : port.Read(buffer, 0, buffer.Length));
            return buffer;
        }
    }
}
