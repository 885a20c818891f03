using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using static ProtocolConnector.PluginData;
using System.Collections;

namespace ProtocolConnector
{
    /// <summary>
    /// A TCP client connection for the protocol. Events and trace lines are queued here until the
    /// host collects them.
    /// </summary>
    public class IpClientCommunication : ICommunicationInterface
    {
        System.DateTime lastSendTime = DateTime.Now;
        ArrayList communicationLog = new ArrayList();
        ConnectorStatusInfo connectorStatus = new ConnectorStatusInfo();
        /// <summary>
        /// Stream timeouts in seconds. They are multiplied by 1000 when applied in OpenPort.
        /// </summary>
        int ipReadTimeout = 30;
        int ipWriteTimeout = 10;

        /// <summary>
        /// Handles clients connecting to, sending/receiving data from and clients disconnecting.
        /// </summary>
        TcpClient tcpClient;

        /// <summary>
        /// Handles stream connection with server
        /// </summary>
        NetworkStream tcpClientStream;

        /// <summary>
        /// True if a port open error is pending.
        /// </summary>
        bool portOpenErrorPending;

        /// <summary>
        /// The available connections.
        /// </summary>
        ArrayList connectionList;

        /// <summary>
        /// The event log.
        /// </summary>
        ArrayList eventList;

        /// <summary>
        /// The modem trace log.
        /// </summary>
        ArrayList traceLogList;

        /// <summary>
        /// Initializes a new instance of the IpClientCommunication class.
        /// </summary>
        public IpClientCommunication()
        {
            tcpClient = null;
            connectionList = null;
        }

        /// <summary>
        /// The finalizer closes the socket if the owner never called ClosePort.
        /// </summary>
        ~IpClientCommunication()
        {
            ClosePort();
        }

        #region ICommunicationInterface members

        /// <summary>
        /// Gets the active status and an optional status message for this protocol instance.
        /// </summary>
        public ConnectorStatusInfo GetConnectorStatus()
        {
            if (tcpClient != null)
            {
                this.connectorStatus.active = tcpClient.Connected;
            }
            else
            {
                this.connectorStatus.active = false;

            }
            return this.connectorStatus;
        }

        /// <summary>
        /// Determines if the port is open.
        /// </summary>
        public bool IsPortOpen
        {
            get
            {
                bool isPortOpen = false;
                if (tcpClient != null)
                {
                    isPortOpen = tcpClient.Connected;
                }
                return isPortOpen;
            }
        }

        /// <summary>
        /// Gets the date and time of the last modem command sent, used for line initialization.
        /// </summary>
        public System.DateTime LastModemCommandTime { get { return this.lastSendTime; } }

        /// <summary>
        /// Opens an IP communication port.
        /// </summary>
        /// <param name="connectionString">The connection string, should be a hostname/IP address with a port number.</param>
        /// <returns>True if port opens OK, false otherwise.</returns>
        public bool OpenPort(string connectionString)
        {
            string[] address;            
            bool retValue = false;

            // Any previous connection is closed first, so only one socket is ever held.
            ClosePort();
            try
            {
                tcpClient = new TcpClient();//the client is the gateway <>server
                // Expects "host:port". A missing or non-numeric port throws and is handled in the
                // catch below.
                address = connectionString.Trim().Split(":".ToCharArray());
                tcpClient.Connect(address[0], System.Convert.ToInt32(address[1]));

                if (tcpClient.Connected)
                {
                    tcpClientStream = tcpClient.GetStream();
                    tcpClientStream.ReadTimeout = ipReadTimeout * 1000;
                    tcpClientStream.WriteTimeout = ipWriteTimeout * 1000;
                    this.connectionList = new ArrayList();
                    // A single connection entry with a fresh guid. The guid is not used when
                    // sending or receiving.
                    this.connectionList.Add(Guid.NewGuid().ToString());
                    retValue = true;
                    AddTraceLog(CommunicationType.Information, "IP connection to: " + connectionString + " open.");
                    this.portOpenErrorPending = false;
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
                tcpClient = null;
                this.connectionList = null;
                // Only the first of a series of failed attempts goes to the trace log. The flag is
                // cleared by the next successful open.
                if (!this.portOpenErrorPending)
                {
                    AddTraceLog(CommunicationType.Information, exception.Message);
                    this.portOpenErrorPending = true;
                }
            }			

            return retValue;
        }


        /// <summary>
        /// Closes the communication port.
        /// </summary>
        public void ClosePort()
        {
            if (tcpClient != null)
            {
                try
                {
                    // Close is only called on a connected client. Errors are ignored, and the
                    // client is dropped either way.
                    if (tcpClient.Connected)
                    {
                        tcpClient.Close();                        
                    }
                }
                catch { }

                tcpClient = null;
                this.connectionList = null;

                AddTraceLog(CommunicationType.Information, "IP connection closed.");
            }
        }


        /// <summary>
        /// Gets the list of available connections. The key is a guid for each connection.
        /// </summary>
        /// <returns>The list of available connections.</returns>
        public ArrayList GetConnectionList()
        {
            return this.connectionList;
        }

        /// <summary>
        /// Sends a line of data to the currently connected endpoint.
        /// </summary>
        /// <param name="communicationString">The string to send.</param>
        public void SendComm(string communicationString)
        {
            SendComm("", communicationString);
        }

        /// <summary>
        /// Sends a line of data to a specified connection.
        /// </summary>
        /// <param name="connectionId">Not used.</param>
        /// <param name="communicationString">The string to send.</param>
        public void SendComm(string connectionId, string communicationString)
        {
            // When not connected, the data is dropped silently, with no event or trace entry.
            if (tcpClient != null && tcpClient.Connected)
            {
                try
                {

                    byte[] data = System.Text.Encoding.ASCII.GetBytes(communicationString);
                   tcpClientStream.Write(data, 0, data.Length);
                    this.lastSendTime = DateTime.Now;
                    AddTraceLog(CommunicationType.Send, communicationString);
                }
                catch (Exception exception)
                {                                                          
                    AddEventLog(exception.Message, exception.ToString());
                }
            }
        }

        /// <summary>
        /// Receives a line of data from the currently connected endpoint.
        /// </summary>
        /// <returns>Received line.</returns>
        public byte[] ReceiveCommLine()
        {
            return ReceiveCommLine("");
        }

        /// <summary>
        /// Receives a line of data from the currently connected endpoint.
        /// </summary>
        /// <param name="connectionId">Not used.</param>
        /// <returns>Received line.</returns>
        public byte[] ReceiveCommLine(string connectionId)
        {
            int readBufferLength = 1000;
            byte[] readBuffer = new byte[readBufferLength];
            byte[] retBuffer = new byte[0];

            if (tcpClient != null)
            {
                try
                {
                    // DataAvailable is checked first, so the read does not block when nothing has
                    // arrived.
                    if (tcpClientStream.DataAvailable)
                    {
                        // Reads at most 999 bytes per call. The rest stays in the socket for the
                        // next call.
                        int bufferReadBytes = tcpClientStream.Read(readBuffer, 0, readBufferLength - 1);
                        if (bufferReadBytes > 0)
                        {
                            retBuffer = new byte[bufferReadBytes];
                            Array.Copy(readBuffer, retBuffer, bufferReadBytes);
                        }
                    }
                    /* 
                     * Only read when data is available. A connector timeout when no data is 
                     * received is handled on a higher level in the loop.
                     */                                                                    
                }
                catch (Exception exception)
                {
                    AddEventLog(exception.Message, exception.ToString());
                }
            }
            return retBuffer;
        }

        /// <summary>
        /// Accept/Rejects a connection from a client. Not used.
        /// </summary>
        /// <param name="connectionId">Not used, always the connected one.</param>
        /// <param name="accept">Not used.</param>
        public void AcceptConnection(string connectionId, bool accept)
        {
        }

        /// <summary>
        /// Closes the current connection.
        /// </summary>
        /// <param name="connectionId">Not used, always the connected one.</param>
        public void CloseConnection(string connectionId)
        {
            ClosePort();
        }

        /// <summary>
        /// Retreives the remote address for the specified connection.
        /// </summary>
        /// <param name="connectionId">Not used, always the connected one.</param>
        /// <returns>The remote address.</returns>
        public string GetRemoteAddress(string connectionId)
        {
            return ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address.ToString();
        }

        /// <summary>
        /// Retreives one line of communication (both send and receive) that has been cleared from added communications.
        /// </summary>
        /// <returns>The communication.</returns>
        public CommunicationLine GetCommunicationLine()
        {
            CommunicationLine retLine = null;

            try
            {
                if (communicationLog.Count > 0)
                {
                    retLine = (CommunicationLine)communicationLog[0];
                    communicationLog.RemoveAt(0);
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
            }
            return retLine;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        public bool IsConnected
        {
            // Always returns false. IsPortOpen gives the socket state.
            get { return false; }
        }

        /// <summary>
        /// Retreives the event list that has been cleared from added events.
        /// </summary>
        /// <returns>The cleared event list.</returns>
        public ArrayList GetEventList()
        {
            // Hands the events to the caller and clears the queue. Returns null when nothing is
            // pending.
            ArrayList retList = null;

            if (eventList != null)
            {
                retList = new ArrayList();
                retList.AddRange(this.eventList);
                this.eventList = null;
            }

            return retList;
        }
        
        /// <summary>
        /// Adds a event with trace information to the event queue.
        /// </summary>
        /// <param name="eventString">The event as a string.</param>
        /// <param name="eventTrace">The event trace as a string.</param>
        public void AddEventLog(string eventString, string eventTrace)
        {
            ProtocolEvent protocolEvent = new ProtocolEvent();
            protocolEvent.eventString = eventString;
            protocolEvent.eventTrace = eventTrace;

            if (eventList == null)
                eventList = new ArrayList();

            eventList.Add(protocolEvent);
        }

        /// <summary>
        /// Retreives the trace log with protocol communication.
        /// </summary>
        /// <returns>The protocol communication event log.</returns>
        public ArrayList GetTraceLogList()
        {
            // Same hand-over pattern as GetEventList. Returns null when the trace log is empty.
            ArrayList retList = null;

            if (this.traceLogList != null)
            {
                if (retList == null)
                    retList = new ArrayList();

                retList.AddRange(this.traceLogList);

                this.traceLogList = null;
            }
            return retList;
        }

        /// <summary>
        /// Adds a communication log line to the trace log.
        /// </summary>
        /// <param name="communicationType">The type of communication the line represents.</param>
        /// <param name="communicationLog">The communication line as a string</param>
        public void AddTraceLog(CommunicationType communicationType, string communicationLog)
        {
            AddTraceLog(communicationType, "", communicationLog);
        }

        /// <summary>
        /// Adds a communication log line to the trace log including receiving IP address.
        /// </summary>
        /// <param name="communicationType">The type of communication the line represents.</param>
        /// <param name="ipNumber">The remote ip address of the communication.</param>
        /// <param name="communicationLog">The communication line as a string</param>
        public void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
        {
            CommunicationLine newCommunicationLine = new CommunicationLine();
            newCommunicationLine.communicationType = communicationType;
            newCommunicationLine.ipNumber = ipNumber;
            newCommunicationLine.communicationLog = communicationLog;

            if (this.traceLogList == null)
            {
                this.traceLogList = new ArrayList();
            }
            this.traceLogList.Add(newCommunicationLine);
        }
        #endregion
    }
}
