/*
 * Serves the protocol as a TCP server on the given port. GetConnectionList, polled by the caller,
 * accepts waiting clients into a table keyed by new guid strings and drops clients that have
 * disconnected. The returned ids are then used to send, receive, accept or close. Errors from
 * opening, accepting, sending and reading are caught and queued as events, and activity is queued
 * as trace lines.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace ProtocolConnector
{
    /// <summary>
    /// A TCP server for the protocol: listens on a port and keeps one entry, keyed by a guid, for
    /// each connected client. Events and trace lines are queued here until the host collects them.
    /// </summary>
    public class IpServerCommunication : ICommunicationInterface
    {
        ConnectorStatusInfo connectorStatus = new ConnectorStatusInfo();
        TcpListener tcpListener;
        /// <summary>
        /// Maps each connection id to its TcpClient; an id leaves this table only through
        /// CloseConnection.
        /// </summary>
        Hashtable clientList = new Hashtable();
        /// <summary>
        /// Both queues stay null until the first entry is added and are reset to null when
        /// collected, so an empty queue reads as null.
        /// </summary>
        ArrayList eventList;
        ArrayList traceLogList;

        /// <summary>
        /// Determines if the server is listening.
        /// </summary>
        public bool IsPortOpen
        {
            get { return tcpListener != null; }
        }

        /// <summary>
        /// Starts listening.
        /// </summary>
        /// <param name="connectionString">The port number to listen on.</param>
        /// <returns>True if the server listens, false otherwise.</returns>
        public bool OpenPort(string connectionString)
        {
            // Closing first drops any earlier listener and every client, so reopening starts with
            // an empty table.
            ClosePort();
            try
            {
                // The trimmed string must parse as a port number. Text such as "abc" or an
                // out-of-range port throws, which the catch turns into an event and a false
                // result.
                tcpListener = new TcpListener(IPAddress.Any, System.Convert.ToInt32(connectionString.Trim()));
                tcpListener.Start();
                AddTraceLog(CommunicationType.Information, "IP server listening on port " + connectionString.Trim() + ".");
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
                // Needed because the listener is assigned before Start, which can fail, for
                // example when the port is in use. Without this, IsPortOpen would report true.
                tcpListener = null;
            }
            return IsPortOpen;
        }

        /// <summary>
        /// Closes every connection and stops listening.
        /// </summary>
        public void ClosePort()
        {
            // Keys are copied first because CloseConnection removes entries, and changing a
            // Hashtable while enumerating it throws.
            foreach (string connectionId in new ArrayList(clientList.Keys))
            {
                CloseConnection(connectionId);
            }
            if (tcpListener != null)
            {
                tcpListener.Stop();
                tcpListener = null;
                AddTraceLog(CommunicationType.Information, "IP server closed.");
            }
        }

        #region ICommunicationInterface members

        public ConnectorStatusInfo GetConnectorStatus()
        {
            connectorStatus.active = IsPortOpen;
            return connectorStatus;
        }

        /// <summary>
        /// Takes the waiting clients, drops the closed ones and returns the ids of the open ones.
        /// </summary>
        public ArrayList GetConnectionList()
        {
            if (tcpListener != null)
            {
                try
                {
                    // Pending does not block, so the loop accepts every client already waiting and
                    // then moves on. Clients accepted before an exception stay in the table.
                    while (tcpListener.Pending())
                    {
                        TcpClient tcpClient = tcpListener.AcceptTcpClient();
                        string connectionId = Guid.NewGuid().ToString();
                        clientList[connectionId] = tcpClient;
                        AddTraceLog(CommunicationType.Information, GetRemoteAddress(connectionId), "IP connection opened.");
                    }
                }
                catch (Exception exception)
                {
                    AddEventLog(exception.Message, exception.ToString());
                }
            }
            foreach (string connectionId in new ArrayList(clientList.Keys))
            {
                Socket socket = ((TcpClient)clientList[connectionId]).Client;
                // A socket that reads as ready with nothing to read was closed by the client.
                if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                {
                    CloseConnection(connectionId);
                }
            }
            return new ArrayList(clientList.Keys);
        }

        public void SendComm(string communicationString)
        {
            foreach (string connectionId in new ArrayList(clientList.Keys))
            {
                SendComm(connectionId, communicationString);
            }
        }

        public void SendComm(string connectionId, string communicationString)
        {
            TcpClient tcpClient = (TcpClient)clientList[connectionId];
            if (tcpClient != null)
            {
                try
                {
                    // ASCII encoding turns any character outside 0–127 into '?', so only ASCII
                    // text arrives intact.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(communicationString);
                    tcpClient.GetStream().Write(data, 0, data.Length);
                    AddTraceLog(CommunicationType.Send, GetRemoteAddress(connectionId), communicationString);
                }
                catch (Exception exception)
                {
                    // A failed write closes only this connection. In the broadcast overload the
                    // other clients still get the data, because the keys were copied before the
                    // loop.
                    AddEventLog(exception.Message, exception.ToString());
                    CloseConnection(connectionId);
                }
            }
        }

        public byte[] ReceiveCommLine()
        {
            // This overload reads no connection and always returns an empty array; per-client data
            // comes from the overload taking an id.
            return new byte[0];
        }

        /// <summary>
        /// Returns the bytes that have arrived from a connection, without waiting.
        /// </summary>
        public byte[] ReceiveCommLine(string connectionId)
        {
            byte[] retBuffer = new byte[0];
            TcpClient tcpClient = (TcpClient)clientList[connectionId];
            if (tcpClient != null)
            {
                try
                {
                    // There is no wait and no line framing. The result is whatever bytes are
                    // buffered, which may be part of a line or several lines, or empty for an
                    // unknown id.
                    if (tcpClient.Available > 0)
                    {
                        byte[] readBuffer = new byte[tcpClient.Available];
                        int bufferReadBytes = tcpClient.GetStream().Read(readBuffer, 0, readBuffer.Length);
                        // Read may return fewer bytes than requested, so the result is cut to the
                        // count actually read. For example, 12 available and 12 read give a
                        // 12-byte array.
                        retBuffer = new byte[bufferReadBytes];
                        Array.Copy(readBuffer, retBuffer, bufferReadBytes);
                    }
                }
                catch (Exception exception)
                {
                    // Unlike a failed send, a failed read logs the event but leaves the connection
                    // open.
                    AddEventLog(exception.Message, exception.ToString());
                }
            }
            return retBuffer;
        }

        /// <summary>
        /// A refused connection is closed at once.
        /// </summary>
        public void AcceptConnection(string connectionId, bool accept)
        {
            // Accepting needs no action, since GetConnectionList has already put the client in the
            // table.
            if (!accept)
            {
                CloseConnection(connectionId);
            }
        }

        public void CloseConnection(string connectionId)
        {
            TcpClient tcpClient = (TcpClient)clientList[connectionId];
            // An unknown or already closed id does nothing.
            if (tcpClient != null)
            {
                // Taken before Remove because GetRemoteAddress looks the id up in the table and
                // would give "" once it is gone.
                string remoteAddress = GetRemoteAddress(connectionId);
                clientList.Remove(connectionId);
                try
                {
                    tcpClient.Close();
                }
                catch { }
                AddTraceLog(CommunicationType.Information, remoteAddress, "IP connection closed.");
            }
        }

        public string GetRemoteAddress(string connectionId)
        {
            try
            {
                // Any failure, such as an unknown id or a disposed socket, yields "" instead of an
                // exception.
                return ((IPEndPoint)((TcpClient)clientList[connectionId]).Client.RemoteEndPoint).Address.ToString();
            }
            catch
            {
                return "";
            }
        }

        public bool IsConnected
        {
            get { return clientList.Count > 0; }
        }

        public ArrayList GetEventList()
        {
            ArrayList retList = eventList;
            eventList = null;
            return retList;
        }

        public void AddEventLog(string eventString, string eventTrace)
        {
            ProtocolEvent protocolEvent = new ProtocolEvent();
            protocolEvent.eventString = eventString;
            protocolEvent.eventTrace = eventTrace;

            if (eventList == null)
                eventList = new ArrayList();
            eventList.Add(protocolEvent);
        }

        public ArrayList GetTraceLogList()
        {
            ArrayList retList = traceLogList;
            traceLogList = null;
            return retList;
        }

        public void AddTraceLog(CommunicationType communicationType, string communicationLog)
        {
            AddTraceLog(communicationType, "", communicationLog);
        }

        public void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
        {
            CommunicationLine newCommunicationLine = new CommunicationLine();
            newCommunicationLine.communicationType = communicationType;
            newCommunicationLine.ipNumber = ipNumber;
            newCommunicationLine.communicationLog = communicationLog;

            if (traceLogList == null)
                traceLogList = new ArrayList();
            traceLogList.Add(newCommunicationLine);
        }
        #endregion
    }
}
