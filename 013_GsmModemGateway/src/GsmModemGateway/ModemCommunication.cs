/*
 * Runs a modem link over either a local serial port or a TCP/IP connection to a telnet-style
 * serial server, choosing the transport from the first colon-separated field of a connection
 * string. OpenPort sets isIPComPort, and the public send, receive, peek, discard and close methods
 * pass each call to the serial or IP variant according to that flag, so OpenPort must run before
 * them. Both transports append incoming text to the shared receiveBufferString, and the receive
 * methods cut one line at a time from its front. They use special line ends for the SMS ">"
 * prompt, for logon prompts and for +CUSD answers that may span several lines. Opens, closes,
 * sends and non-blank received lines are queued as CommunicationLine entries, and most exception
 * messages go to an event list; callers drain both with GetCommunicationLine and GetEventList.
 */
using System;
using Weldador.SerialPort;
using System.Net.Sockets;
using System.Collections;

/// <summary>
/// ModemCommunication is low level communication to hardware modem.
/// Modem may be connected by serial or IP port.
/// </summary>
namespace GsmModemGateway
{
    /// <summary>
    /// One instance holds one connection at a time, with one receive buffer and one log shared by
    /// both transports.
    /// </summary>
    public class ModemCommunication
    {
        #region ModemCommunication constructor, destructor

        public ModemCommunication()
        {
            serialPort = null;
        }

        /// <summary>
        /// The finalizer goes through ClosePort, so it closes whichever transport the flag selects
        /// and also queues close entries into the communication log.
        /// </summary>
        ~ModemCommunication()
        {
            ClosePort();
        }

        #endregion

        #region Properties and data

        /// <summary>
        /// The IP receive path checks these strings when logonMode is true. It compares them
        /// against a lowercased copy of the buffer, so an entry with uppercase letters never
        /// matches. The serial path ignores them.
        /// </summary>
        public ArrayList LogonTriggerList
        {
            get { return logonTriggerList; }
            set { logonTriggerList = value; }
        }

            private Weldador.SerialPort.SerialPort serialPort;
            private TcpClient              tcpClient;
            private NetworkStream          tcpClientStream;
            /// <summary>
            /// Only OpenPort sets this flag. Calling SerialOpenPort or IpOpenPort directly leaves
            /// it as it was, and the dispatching methods keep following it.
            /// </summary>
            private bool                   isIPComPort;

            /// <summary>
            /// Holds text that has been received but not yet returned as a line. It is cleared when
            /// a port opens and by DiscardReceiveBuffer, consumed from the front by the
            /// ReceiveCommLine variants, and returned whole by the peek methods.
            /// </summary>
            private string                 receiveBufferString = "";
            /// <summary>
            /// Set just before each write is attempted, so it changes even when the write then
            /// throws. Callers can also reset it through LastModemCommandTime.
            /// </summary>
            private DateTime               lastSendTime = DateTime.Now;
            /// <summary>
            /// The serial path stores the sent text with CR removed and LF shown as a backslash and
            /// n, so "AT\r\n" is kept as AT followed by those two characters. The IP path stores
            /// the text unchanged.
            /// </summary>
            private string                 lastModemCommand = "";

            /// <summary>
            /// A first-in, first-out queue of CommunicationLine entries. GetCommunicationLine
            /// removes them one at a time, oldest first, and nothing else trims the queue.
            /// </summary>
            private ArrayList              communicationLog = new ArrayList();
            /// <summary>
            /// Exception messages waiting to be collected by GetEventList.
            /// </summary>
            private ArrayList              eventList = new ArrayList();
            private int                    writeTimeout = 10 * 1000; // ms

            private ArrayList              logonTriggerList = new ArrayList();

            /// <summary>
            /// These are in seconds and are multiplied by 1000 when a port opens, so 30 becomes a
            /// 30000 ms read timeout. Values set after opening do not reach the open port.
            /// </summary>
            private int                    serialReadTimeout = 30; // s
            private int                    serialWriteTimeout = 10; // s
            private int                    ipReadTimeout = 30; // s
            private int                    ipWriteTimeout = 10; // s
        
            /// <summary>
            /// Reports on the transport chosen by the last OpenPort and is false when no port
            /// object exists. For IP it reads TcpClient.Connected, which reflects the last socket
            /// operation rather than a fresh check of the link.
            /// </summary>
            public bool IsPortOpen
            {
                get
                {
                    bool isOpen = false;
                    if(isIPComPort)
                    {
                        if(tcpClient != null) isOpen = tcpClient.Connected;
                    }
                    else
                    {
                        if(serialPort != null) isOpen = serialPort.IsOpen;
                    }
                    return isOpen;
                }
            }

            /// <summary>
            /// Callers may overwrite this, for example to restart an idle timer without sending
            /// anything.
            /// </summary>
            public DateTime LastModemCommandTime
            {
                get { return lastSendTime; }
                set { lastSendTime = value; }
            }

            public string LastModemCommand
            {
                get { return lastModemCommand; }
            }

            public int WriteTimeout
            {
                get { return writeTimeout; }
                set { writeTimeout = value; }
            }
        #endregion

        #region Generic communication functions

            /// <summary>
            /// A connection string whose first field is exactly "TCP/IP" (case-sensitive) selects
            /// IP, as in "TCP/IP:host:2000". Anything else is treated as a serial port name, as in
            /// "COM3:9600,n,8,1,n".
            /// </summary>
            public bool OpenPort(string connectionString)
            {
                isIPComPort = GetSerialPortComPort(connectionString) == "TCP/IP";
                if(isIPComPort)
                {
                    return IpOpenPort(connectionString);
                }
                else
                {
                    return SerialOpenPort(connectionString);
                }
            }

            /// <summary>
            /// Before any OpenPort the flag is false, so the serial close runs, and it does nothing
            /// while serialPort is null.
            /// </summary>
            public void ClosePort()
            {
                if(isIPComPort)
                {
                    IpClosePort();
                }
                else
                {
                    SerialClosePort();
                }
            }

            /// <summary>
            /// On serial it also discards the driver's input buffer. On IP only the text buffer is
            /// cleared, so bytes already waiting in the socket are read on the next receive or
            /// peek.
            /// </summary>
            public void DiscardReceiveBuffer()
            {
                if(!isIPComPort)
                {
                    serialPort.DiscardInBuffer(); // COM
                }
                receiveBufferString = "";
            }

            /// <summary>
            /// Sends the string as given, so the caller must add any CR terminator the modem
            /// expects.
            /// </summary>
            public void SendComm(string communicationString)
            {
                if(isIPComPort)
                {
                    IPSendComm(communicationString);
                }
                else
                {
                    SerialSendComm(communicationString);
                }
            }

            /// <summary>
            /// Plain mode, with no SMS-prompt or logon-trigger handling.
            /// </summary>
            public string ReceiveCommLine()
            {
                return ReceiveCommLine(false, false);
            }

            /// <summary>
            /// Reads only data that is already waiting. When no line end is found, it returns an
            /// empty string and keeps the partial text for a later call. logonMode is passed to the
            /// IP path only.
            /// </summary>
            public string ReceiveCommLine(bool sendSmsMode, bool logonMode)
            {
                if(isIPComPort)
                {
                    return IPReceiveCommLine(sendSmsMode, logonMode);
                }
                else
                {
                    return SerialReceiveCommLine(sendSmsMode);
                }
            }

            /// <summary>
            /// Pulls waiting data into the buffer and returns the whole buffer without removing
            /// anything. Callers can use it to see a prompt that has not yet been ended by a line
            /// break.
            /// </summary>
            public string PeekReceiveCommLine()
            {
                if(isIPComPort)
                {
                    return PeekIPReceiveCommLine();
                }
                else
                {
                    return PeekSerialReceiveCommLine();
                }
            }

            /// <summary>
            /// Returns the oldest queued entry and removes it, or returns null when the queue is
            /// empty.
            /// </summary>
            public CommunicationLine GetCommunicationLine()
            {
                CommunicationLine communicationLine = null;
                try
                {
                    if(communicationLog.Count > 0)
                    {
                        communicationLine = (CommunicationLine)communicationLog[0];
                        communicationLog.RemoveAt(0);
                    }
                }
                catch(Exception ex)
                {
                    eventList.Add(ex.Message);
                }
                return communicationLine;
            }

            /// <summary>
            /// Copies the messages into a new list and clears the internal one, so each message is
            /// handed out once.
            /// </summary>
            public ArrayList GetEventList()
            {
                ArrayList eventList = new ArrayList();
                foreach(string eventString in this.eventList)
                {
                    eventList.Add(eventString);
                }
                this.eventList.Clear();
                return eventList;
            }

        #endregion

        #region Serial communication functions

            /// <summary>
            /// Builds the port from the connection string fields and returns true only when it
            /// reports open after Open. On failure the port object is dropped, so later sends and
            /// receives see no port.
            /// </summary>
            public bool SerialOpenPort(string connectionString)
            {
                CommunicationLine communicationLine;
                bool portOpen = false;

                ClosePort(); // Close port before opening

                // Open port
                serialPort = new Weldador.SerialPort.SerialPort();
                serialPort.PortName = GetSerialPortComPort(connectionString);
                serialPort.BaudRate = GetSerialPortBaudrate(connectionString);
                serialPort.Parity = GetSerialPortParity(connectionString);
                serialPort.DataBits = GetSerialPortDatabits(connectionString);
                serialPort.StopBits = GetSerialPortStopbits(connectionString);
                serialPort.Handshake = GetSerialPortFlowControl(connectionString);
                // Converts the seconds settings into the milliseconds the port properties take.
                serialPort.ReadTimeout = serialReadTimeout * 1000; // ms
                serialPort.WriteTimeout = serialWriteTimeout * 1000; // ms

                try
                {
                    // Clears stale text so lines from an earlier session are not returned on this
                    // one.
                    receiveBufferString = "";
                    serialPort.Open();
                    if(serialPort.IsOpen)
                    {
                        portOpen = true;

                        // Add communication log
                        communicationLine = new CommunicationLine();
                        communicationLine.communicationType = CommunicationType.Information;
                        communicationLine.communicationLog = "Serial port " + connectionString + " open.";
                        communicationLog.Add(communicationLine);
                    }
                }
                catch(Exception ex)
                {
                    // The half-built port is closed, disposed and set to null so other methods
                    // treat it as absent. Errors during this cleanup are ignored.
                    eventList.Add(ex.Message);
                    try
                    {
                        if(serialPort != null)
                        {
                            serialPort.Close();
                            serialPort.Dispose();
                            serialPort = null;
                        }
                    }
                    catch
                    {
                    }

                    // Add communication log
                    communicationLine = new CommunicationLine();
                    // Exception texts are logged with the Information type, since
                    // CommunicationType has no error member.
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = ex.Message;
                    communicationLog.Add(communicationLine);
                }
                return portOpen;
            }

            /// <summary>
            /// Before closing, waiting bytes are pulled into receiveBufferString and the whole
            /// leftover buffer is logged as one Receive entry, so unread modem output still appears
            /// in the log. Both driver buffers are then discarded and the port is closed and
            /// disposed. receiveBufferString itself is kept until the next open.
            /// </summary>
            public void SerialClosePort()
            {
                CommunicationLine communicationLine;
                if(serialPort != null)
                {
                    try
                    {
                        {
                            if(serialPort.IsOpen)
                            {
                                // Read data from serial port
                                try
                                {
                                    if(serialPort.BytesToRead > 0)
                                    {
                                        receiveBufferString += serialPort.ReadString();
                                    }
                                }
                                catch
                                {
                                }

                                // Log serial port receive data if any
                                if(receiveBufferString.Length > 0)
                                {
                                    // Add communication log
                                    communicationLine = new CommunicationLine();
                                    communicationLine.communicationType = CommunicationType.Receive;
                                    communicationLine.communicationLog = receiveBufferString;
                                    communicationLog.Add(communicationLine);
                                }
                                serialPort.DiscardInBuffer();
                                serialPort.DiscardOutBuffer();
                                serialPort.Close();
                            }
                        }
                        serialPort.Dispose();
                    }
                    catch
                    {
                    }
                    // The reference is dropped and "Serial port closed." is logged even if closing
                    // or disposing threw.
                    serialPort = null;

                    // Add communication log
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "Serial port closed.";
                    communicationLog.Add(communicationLine);
                }
            }

            /// <summary>
            /// Does nothing, with no log entry and no event, when there is no port or it is closed.
            /// A write failure is logged and closes the port, so later sends are silent until the
            /// port is reopened.
            /// </summary>
            public void SerialSendComm(string communicationString)
            {
                // Send data to serial port
                if(serialPort != null)
                {
                    if(serialPort.IsOpen)
                    {
                        CommunicationLine communicationLine;
                        try
                        {
                            lastSendTime = DateTime.Now;
                            serialPort.Write(communicationString);
                            // Reached only after Write returns, so a failed write leaves the
                            // previous command recorded.
                            lastModemCommand = communicationString.Replace("\r", "").Replace("\n", "\\n");

                            // Add communication log
                            communicationLine = new CommunicationLine();
                            communicationLine.communicationType = CommunicationType.Send;
                            communicationLine.communicationLog = communicationString;
                            communicationLog.Add(communicationLine);
                        }
                        catch(Exception ex)
                        {
                            eventList.Add(ex.Message);

                            // Add communication log
                            communicationLine = new CommunicationLine();
                            communicationLine.communicationType = CommunicationType.Information;
                            communicationLine.communicationLog = ex.Message;
                            communicationLog.Add(communicationLine);
                            SerialClosePort();
                        }
                    }
                }
            }

            /// <summary>
            /// Example: the buffer "OK\r\n+CMTI: x\r\n" gives lineEnd 2, returns "OK", logs
            /// "OK\r\n" (the text together with the line breaks stripped after it), and leaves
            /// "+CMTI: x\r\n" for the next call. A blank line and the case of no complete line both
            /// return an empty string.
            /// </summary>
            public string SerialReceiveCommLine(bool sendSmsMode)
            {
                string originalReceiveBuffer = "";
                string receiveBuffer = "";

                // Read only one line from serial port receive buffer
                if(serialPort != null)
                {
                    try
                    {
                        if(serialPort.BytesToRead > 0)
                        {
                            receiveBufferString += serialPort.ReadString();
                        }

                        // Add newline for SMS send request
                        if(sendSmsMode && receiveBufferString.Contains(">"))
                        {
                            receiveBufferString += '\r';
                        }

                        // Find line end, from first occurencr
                        int lineEnd = receiveBufferString.IndexOf('\r');
                        int lineEnd2 = receiveBufferString.IndexOf('\n');
                        if(lineEnd2 >= 0 && lineEnd2 < lineEnd)
                        {
                            lineEnd = receiveBufferString.IndexOf('\n');
                        }

                        // Find second line end from CUSD answer => End of answer is after "
                        if(receiveBufferString.ToUpperInvariant().StartsWith("+CUSD:") &&
                            GetCusdLineSeparator(receiveBufferString) != -1)
                        {
                            lineEnd = GetCusdLineSeparator(receiveBufferString);
                        }

                        if(lineEnd >= 0)
                        {
                            // The untrimmed text is kept for the log, and the returned copy has
                            // CR, LF and spaces trimmed from both ends. The terminator stays in
                            // the buffer until the loop below moves it.
                            originalReceiveBuffer = receiveBufferString.Substring(0, lineEnd);
                            receiveBuffer = receiveBufferString.Substring(0, lineEnd).Trim(new char[] {'\n', '\r', ' '});
                            receiveBufferString = receiveBufferString.Substring(lineEnd);

                            // Remove end of line chars
                            while(receiveBufferString.Length > 0 &&
                                (receiveBufferString[0] == '\n' || receiveBufferString[0] == '\r'))
                            {
                                originalReceiveBuffer += receiveBufferString[0];
                                receiveBufferString = receiveBufferString.Substring(1);
                            }
                        }                        

                        // Log serial port receive data if any, exclude pure newlines
                        if(receiveBuffer.Trim().Length > 0)
                        {
                            // Add communication log
                            CommunicationLine communicationLine = new CommunicationLine();
                            communicationLine.communicationType = CommunicationType.Receive;
                            communicationLine.communicationLog = originalReceiveBuffer;
                            communicationLog.Add(communicationLine);
                        }
                    }
                    catch(Exception ex)
                    {
                        eventList.Add(ex.Message);

                        // Add communication log
                        CommunicationLine communicationLine = new CommunicationLine();
                        communicationLine.communicationType = CommunicationType.Information;
                        communicationLine.communicationLog = ex.Message;
                        communicationLog.Add(communicationLine);
                        SerialClosePort();
                    }
                }
                return receiveBuffer.Trim();
            }

            /// <summary>
            /// Same read step as the serial receive, with no line cutting. A read error closes the
            /// port.
            /// </summary>
            private string PeekSerialReceiveCommLine()
            {
                if(serialPort != null)
                {
                    try
                    {
                        if(serialPort.BytesToRead > 0)
                        {
                            receiveBufferString += serialPort.ReadString();
                        }
                    }
                    catch(Exception ex)
                    {
                        eventList.Add(ex.Message);

                        // Add communication log
                        CommunicationLine communicationLine = new CommunicationLine();
                        communicationLine.communicationType = CommunicationType.Information;
                        communicationLine.communicationLog = ex.Message;
                        communicationLog.Add(communicationLine);
                        SerialClosePort();
                    }
                }
                return receiveBufferString;
            }

            /// <summary>
            /// Returns the text before the first colon, or the whole string when it has none.
            /// OpenPort also calls it to detect "TCP/IP".
            /// </summary>
            private string GetSerialPortComPort(string connectionString)
            {
                string com = "COM1";
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 0)
                {
                    com = parameters[0];
                }
                return com;
            }

            /// <summary>
            /// The second colon field is split on commas into baud, parity, data bits, stop bits
            /// and flow control. For "COM3:9600,e,7,2,x" this gives 9600 baud, even parity, 7 data
            /// bits, two stop bits and XOn/XOff. A missing or non-numeric baud keeps 115200.
            /// </summary>
            private int GetSerialPortBaudrate(string connectionString)
            {
                int baudrate = 115200;
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 1)
                {
                    parameters = parameters[1].Split(new char[] {','});
                    if(parameters.Length > 0)
                    {
                        try
                        {
                            baudrate = Convert.ToInt32(parameters[0]);
                        }
                        catch
                        {
                        }
                    }
                }
                return baudrate;
            }

            /// <summary>
            /// Only "o", "e", "m" and "s" are recognised, and matching is case-sensitive. Any other
            /// value gives no parity.
            /// </summary>
            private Parity GetSerialPortParity(string connectionString)
            {
                Parity parity = Parity.None;
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 1)
                {
                    parameters = parameters[1].Split(new char[] {','});
                    if(parameters.Length > 1)
                    {
                        if(parameters[1] == "o")
                        {
                            parity = Parity.Odd;
                        }
                        if(parameters[1] == "e")
                        {
                            parity = Parity.Even;
                        }
                        if(parameters[1] == "m")
                        {
                            parity = Parity.Mark;
                        }
                        if(parameters[1] == "s")
                        {
                            parity = Parity.Space;
                        }
                    }
                }
                return parity;
            }

            /// <summary>
            /// Uses the third comma field. A missing or non-numeric value keeps 8.
            /// </summary>
            private int GetSerialPortDatabits(string connectionString)
            {
                int databits = 8;
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 1)
                {
                    parameters = parameters[1].Split(new char[] {','});
                    if(parameters.Length > 2)
                    {
                        try
                        {
                            databits = Convert.ToInt32(parameters[2]);
                        }
                        catch
                        {
                        }
                    }
                }
                return databits;
            }

            /// <summary>
            /// Uses the fourth comma field and matches only "1.5" or "2" exactly. Anything else,
            /// including "1", gives one stop bit.
            /// </summary>
            private StopBits GetSerialPortStopbits(string connectionString)
            {
                StopBits stopbits = StopBits.One;
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 1)
                {
                    parameters = parameters[1].Split(new char[] {','});
                    if(parameters.Length > 3)
                    {
                        if(parameters[3] == "1.5")
                        {
                            stopbits = StopBits.OnePointFive;
                        }
                        if(parameters[3] == "2")
                        {
                            stopbits = StopBits.Two;
                        }
                    }
                }
                return stopbits;
            }

            /// <summary>
            /// Uses the fifth comma field, case-sensitive. "n" gives none, "rx" gives RTS with
            /// XOn/XOff, and "x" gives XOn/XOff. A missing or unknown value keeps RTS/CTS.
            /// </summary>
            private Handshake GetSerialPortFlowControl(string connectionString)
            {
                Handshake flowControl = Handshake.RequestToSend;
                // Format = COMPORT:BAUDRATE:PARITY,DATABITS,STOPBITS,FLOW
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 1)
                {
                    parameters = parameters[1].Split(new char[] {','});
                    if(parameters.Length > 4)
                    {
                        if(parameters[4] == "n")
                        {
                            flowControl = Handshake.None;
                        }
                        if(parameters[4] == "rx")
                        {
                            flowControl = Handshake.RequestToSendXOnXOff;
                        }
                        if(parameters[4] == "x")
                        {
                            flowControl = Handshake.XOnXOff;
                        }
                    }
                }
                return flowControl;
            }

        #endregion

        #region IP communication functions

            // Telnet negotiation chars described here:
            // http://www.faqs.org/rfcs/rfc1143.html

            private enum Verbs
            {
                /// <summary>
                /// Telnet command codes. IAC (255) begins every command, and two IAC bytes in a row
                /// stand for one data byte of value 255.
                /// </summary>
                WILL = 251,
                WONT = 252,
                DO = 253,
                DONT = 254,
                IAC = 255
            }

            /// <summary>
            /// ParseTelnet tests only SGA. It agrees to that option and refuses every other option,
            /// 44 included.
            /// </summary>
            private enum Options
            {
                SGA = 3,
                COMPORTOPTION = 44
            }

            /// <summary>
            /// Connects to the host and port taken from the connection string, then sets the stream
            /// timeouts and logs the shortened connection text. On failure tcpClient is set to
            /// null, so IsPortOpen and the IP methods treat the link as absent.
            /// </summary>
            public bool IpOpenPort(string connectionString)
            {
                CommunicationLine communicationLine;
                bool portOpen = false;

                ClosePort(); // Close port before opening

                // Open port
                try
                {
                    tcpClient = new System.Net.Sockets.TcpClient();
                    receiveBufferString = "";
                    // TcpClient.Connect blocks until the connection succeeds or throws.
                    tcpClient.Connect(GetIPHost(connectionString), GetIPPort(connectionString));
                    if(tcpClient.Connected)
                    {
                        // All IP reads and writes go through this stream, including the Telnet
                        // replies sent from ParseTelnet.
                        tcpClientStream = tcpClient.GetStream();
                        tcpClientStream.ReadTimeout = ipReadTimeout * 1000; // ms
                        tcpClientStream.WriteTimeout = ipWriteTimeout * 1000; // ms
                        portOpen = true;

                        // Add communication log
                        communicationLine = new CommunicationLine();
                        communicationLine.communicationType = CommunicationType.Information;
                        communicationLine.communicationLog = "IP connection to " + GetIPConnectionString(connectionString) + " open.";
                        communicationLog.Add(communicationLine);
                    }
                }
                catch(Exception ex)
                {
                    eventList.Add(ex.Message);
                    tcpClient = null;

                    // Add communication log
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = ex.Message;
                    communicationLog.Add(communicationLine);
                }
                return portOpen;
            }

            /// <summary>
            /// Before closing, it does one read of up to 999 waiting bytes, runs them through
            /// ParseTelnet and logs the whole leftover buffer as one Receive entry. "IP connection
            /// closed." is logged whenever a client object existed, even if closing threw.
            /// </summary>
            public void IpClosePort()
            {
                CommunicationLine communicationLine;
                int maxLength = 1000; // Max size of read buffer
                byte [] receiveBuffer = new byte[maxLength];
                
                if(tcpClient != null)
                {
                    try
                    {
                        if(tcpClient.Connected)
                        {
                            // Read data from IP port
                            try
                            {
                                if(tcpClientStream.DataAvailable)
                                {
                                    int bufferLength = tcpClientStream.Read(receiveBuffer, 0, maxLength - 1);
                                    receiveBufferString += ParseTelnet(receiveBuffer, bufferLength);
                                }
                            }
                            catch
                            {
                            }

                            // Log IP port receive data if any
                            if(receiveBufferString.Length > 0)
                            {
                                // Add communication log
                                communicationLine = new CommunicationLine();
                                communicationLine.communicationType = CommunicationType.Receive;
                                communicationLine.communicationLog = receiveBufferString;
                                communicationLog.Add(communicationLine);
                            }
                            tcpClient.Close();
                        }
                    }
                    catch
                    {
                    }
                    tcpClient = null;

                    // Add communication log
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "IP connection closed.";
                    communicationLog.Add(communicationLine);
                }
            }

            /// <summary>
            /// Text is encoded as ASCII, so any character outside ASCII is sent as '?'. A write
            /// failure is only added to the event list; unlike the serial path, the connection is
            /// left open and nothing goes into the communication log.
            /// </summary>
            public void IPSendComm(string communicationString)
            {
                // Send data to IP port
                if(tcpClient != null)
                {
                    if(tcpClient.Connected)
                    {
                        try
                        {
                            CommunicationLine communicationLine;
                            byte [] sendBuffer = System.Text.Encoding.ASCII.GetBytes(communicationString);
                            lastSendTime = DateTime.Now;
                            tcpClientStream.Write(sendBuffer, 0, sendBuffer.Length);
                            lastModemCommand = communicationString;

                            // Add communication log
                            communicationLine = new CommunicationLine();
                            communicationLine.communicationType = CommunicationType.Send;
                            communicationLine.communicationLog = communicationString;
                            communicationLog.Add(communicationLine);
                        }
                        catch(Exception ex)
                        {
                            eventList.Add(ex.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// Same as the three-argument form with no terminator.
            /// </summary>
            public string IPReceiveCommLine(bool sendSmsMode, bool logonMode)
            {
                return IPReceiveCommLine("", sendSmsMode, logonMode);
            }

            /// <summary>
            /// The terminator is used only when no CR, LF or CUSD line end was found, and the line
            /// is cut just after it. With terminator ":" and buffer "Password:", lineEnd is 8 + 1 =
            /// 9 and "Password:" is returned.
            /// </summary>
            public string IPReceiveCommLine(string terminator, bool sendSmsMode, bool logonMode)
            {
                string originalReceiveBuffer = "";
                string receiveBuffer = "";
                int maxLength = 1000; // Max size of read buffer
                byte [] readBuffer = new byte[maxLength];

                // Read only one line from IP port receive buffer
                if(tcpClient != null)
                {
                    try
                    {
                        int bufferLength;
                        // Makes one read per call of at most 999 bytes (maxLength - 1). More
                        // waiting data stays in the socket for later calls. Telnet commands are
                        // removed and answered before the text is appended.
                        if(tcpClientStream.DataAvailable)
                        {
                            bufferLength = tcpClientStream.Read(readBuffer, 0, maxLength - 1);
                            receiveBufferString += ParseTelnet(readBuffer, bufferLength);
                        }

                        // Add newline for SMS send request
                        if(sendSmsMode && receiveBufferString.Contains(">"))
                        {
                            receiveBufferString += '\r';
                        }

                        // Add newline for logon request
                        if(logonMode)
                        {
                            foreach(string logonName in logonTriggerList)
                            {
                                if(receiveBufferString.ToLowerInvariant().Contains(logonName))
                                {
                                    receiveBufferString += '\r';
                                }
                            }
                        }

                        // Find line end, from first occurencr
                        int lineEnd = receiveBufferString.IndexOf('\r');
                        int lineEnd2 = receiveBufferString.IndexOf('\n');
                        if(lineEnd2 >= 0 && lineEnd2 < lineEnd)
                        {
                            lineEnd = receiveBufferString.IndexOf('\n');
                        }

                        // Find second line end from CUSD answer => End of answer is after "
                        if(receiveBufferString.ToUpperInvariant().StartsWith("+CUSD:") &&
                            GetCusdLineSeparator(receiveBufferString) != -1)
                        {
                            lineEnd = GetCusdLineSeparator(receiveBufferString);
                        }

                        // Line end after terminator
                        if(terminator.Length > 0 && lineEnd < 0 &&
                            receiveBufferString.Contains(terminator))
                        {
                            lineEnd = receiveBufferString.IndexOf(terminator) + terminator.Length;
                        }

                        if(lineEnd >= 0)
                        {
                            originalReceiveBuffer = receiveBufferString.Substring(0, lineEnd);
                            receiveBuffer = receiveBufferString.Substring(0, lineEnd).Trim(new char[] {'\n', '\r', ' '});
                            receiveBufferString = receiveBufferString.Substring(lineEnd);

                            // Remove end of line chars
                            while(receiveBufferString.Length > 0 &&
                                (receiveBufferString[0] == '\n' || receiveBufferString[0] == '\r'))
                            {
                                originalReceiveBuffer += receiveBufferString[0];
                                receiveBufferString = receiveBufferString.Substring(1);
                            }
                        }                        

                        // Log IP port receive data if any, exclude pure newlines
                        if(receiveBuffer.Trim().Length > 0)
                        {
                            // Add communication log
                            CommunicationLine communicationLine = new CommunicationLine();
                            communicationLine.communicationType = CommunicationType.Receive;
                            communicationLine.communicationLog = originalReceiveBuffer;
                            communicationLog.Add(communicationLine);
                        }
                    }
                    catch(Exception ex)
                    {
                        eventList.Add(ex.Message);
                    }
                }
                return receiveBuffer.Trim();
            }

            /// <summary>
            /// Same read step as IPReceiveCommLine, without cutting a line or applying the SMS and
            /// logon rules.
            /// </summary>
            public string PeekIPReceiveCommLine()
            {
                int maxLength = 1000; // Max size of read buffer
                byte [] readBuffer = new byte[maxLength];

                // Read available data into IP port receive buffer
                if(tcpClient != null)
                {
                    try
                    {
                        if(tcpClientStream.DataAvailable)
                        {
                            int bufferLength = tcpClientStream.Read(readBuffer, 0, maxLength - 1);
                            receiveBufferString += ParseTelnet(readBuffer, bufferLength);
                        }
                    }
                    catch(Exception ex)
                    {
                        eventList.Add(ex.Message);
                    }
                }
                return receiveBufferString;
            }

        // Parse Telnet command, reply to request for SGA and COMPORTOPTION
        // If no reply, COM port communication stalls for a while
        private string ParseTelnet(byte [] receiveBuffer, int bufferLength)
        {
            string returnString = "";
            byte command;
            byte verb;
            byte option;
            int p = 0;

            // Bytes other than IAC are copied out as characters. IAC followed by WILL, WONT, DO or
            // DONT gets an immediate three-byte reply. For SGA, DO is answered with WILL and the
            // other three verbs with DO. For any other option, DO is answered with WONT and the
            // rest with DONT. For example, 255 253 44 gets the reply 255 252 44, and 255 251 3
            // gets 255 253 3. Any other IAC verb is dropped without a reply.
            while(p < bufferLength)
            {
                command = receiveBuffer[p++];
                switch(command)
                {
                case (byte)Verbs.IAC:
                    verb = receiveBuffer[p++];
                    switch(verb)
                    {
                    case (byte)Verbs.IAC: // Telnet data, character 255
                        returnString += (char)verb;
                        break;
                    case (byte)Verbs.WILL:
                    case (byte)Verbs.WONT:
                    case (byte)Verbs.DO:
                    case (byte)Verbs.DONT:
                        option = receiveBuffer[p++];
                        // Command for TCP/IP serial COM port
                        tcpClientStream.WriteByte((byte)Verbs.IAC);
                        if(option == (byte)Options.SGA)
                        {
                            tcpClientStream.WriteByte(verb == (byte)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                        }
                        else
                        {
                            tcpClientStream.WriteByte(verb == (byte)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                        }
                        tcpClientStream.WriteByte(option);
                        break;
                    }
                    break;
                default:
                    returnString += (char)command;
                    break;
                }
            }
            return returnString;
        }

            /// <summary>
            /// Used only for log text. With four or more fields it keeps fields 0, 2 and 3, so
            /// "TCP/IP:x:host:2000" becomes "TCP/IP:host:2000". With fewer fields the string is
            /// returned unchanged.
            /// </summary>
            private string GetIPConnectionString(string connectionString)
            {
                // Format = TCP/IP:IPHOST:IPPORT
                string connection = connectionString;
                try
                {
                    string [] parameters = connectionString.Split(new char[] {':'});
                    if(parameters.Length > 3)
                    {
                        connection = parameters[0] + ":" + parameters[2] + ":" + parameters[3];
                    }
                }
                catch
                {
                }
                return connection;
            }

            /// <summary>
            /// With three fields the host is field 1. With four or more it is field 2, so
            /// "TCP/IP:host:2000" and "TCP/IP:x:host:2000" both give "host". With fewer than three
            /// fields it returns an empty string.
            /// </summary>
            private string GetIPHost(string connectionString)
            {
                string host = "";
                // Format = TCP/IP:IPHOST:IPPORT
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 2)
                {
                    host = parameters[parameters.Length > 3 ? 2 : 1];
                }
                return host;
            }

            /// <summary>
            /// Uses the same field choice as GetIPHost, taking the field after the host. A missing
            /// or non-numeric value keeps 23, the standard Telnet port.
            /// </summary>
            private int GetIPPort(string connectionString)
            {
                int port = 23;
                // Format = TCP/IP:IPHOST:IPPORT
                string [] parameters = connectionString.Split(new char[] {':'});
                if(parameters.Length > 2)
                {
                    try
                    {
                        port = Convert.ToInt32(parameters[parameters.Length > 3 ? 3 : 2]);
                    }
                    catch
                    {
                    }
                }
                return port;
            }

        #endregion

        /// <summary>
        /// Returns the index of the first CR that lies outside double quotes, or -1 if there is
        /// none. For "+CUSD: 0,\"A\rB\",15\r" the CR at 11 is inside quotes, so the result is 17.
        /// LF never counts as a separator here.
        /// </summary>
        public static int GetCusdLineSeparator(string readBuffer)
        {
            int lineSep = -1;
            bool inQuote = false;
            for(int i = 0; i < readBuffer.Length; i++)
            {
                if(!inQuote && readBuffer[i] == '\r')
                {
                    lineSep = i;
                    break;
                }
                if(readBuffer[i] == '"')
                {
                    inQuote = !inQuote;
                }
            }
            return lineSep;
        }

        /// <summary>
        /// Information marks open and close notices and exception texts, while Send and Receive
        /// mark the modem traffic itself.
        /// </summary>
        public enum CommunicationType
        {
            None,
            Information,
            Send,
            Receive
        }

        /// <summary>
        /// The timestamp is taken when the entry is created, which is when it is queued, not when a
        /// caller collects it.
        /// </summary>
        public class CommunicationLine
        {
            public CommunicationType communicationType;
            public string communicationLog = "";
            public DateTime communicationLogTime = DateTime.Now;

            public CommunicationLine()
            {
            }
        }
    }
}
