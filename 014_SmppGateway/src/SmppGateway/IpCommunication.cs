/*
 * Runs one TCP client connection for SMPP traffic, optionally wrapped in TLS. OpenPort connects to
 * a host:port string and starts an asynchronous read loop; its callback queues each received chunk
 * under a lock. GetSmppPacket drains that queue into a receive buffer and cuts out at most one
 * length-prefixed packet per call, while SendPacket writes synchronously to the TLS stream if
 * there is one, else to the plain stream. Connection events and sent and received packets go into
 * a queue of CommunicationLine records that the caller pulls one at a time. Exceptions go into a
 * separate event list that the caller takes whole.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Collections;
using System.Collections.Generic;
using SmppGateway;

namespace SmppGateway
{
    public class IpCommunication
    {
        private TcpClient tcpClient;
        private NetworkStream tcpClientStream;
        private SslStream sslClientStream;
        /// <summary>
        /// Set after a failed open, so repeated failing opens add the exception message to the
        /// communication log only once; a successful open clears it, while the event log still gets
        /// every exception.
        /// </summary>
        private bool portOpenErrorPending;

        /// <summary>
        /// Bytes already moved out of the async queue but not yet framed into a packet; only
        /// GetSmppPacket and DiscardReceiveBuffer touch it.
        /// </summary>
        private byte[] receiveBufferArray = new byte[0];
        /// <summary>
        /// Starts at construction time and is updated only after a write in SendPacket succeeds.
        /// </summary>
        private DateTime lastSendTime = DateTime.Now;

        /// <summary>
        /// First-in first-out queue of CommunicationLine records, filled by the open, close, send,
        /// receive and trace methods and emptied from the front by GetCommunicationLine.
        /// </summary>
        private ArrayList communicationLog = new ArrayList();

        /// <summary>
        /// Both timeouts are in seconds and are multiplied by 1000 when assigned to the streams'
        /// millisecond timeout properties.
        /// </summary>
        private int ipReadTimeout = 30;
        private int ipWriteTimeout = 10;

        public IpCommunication()
        {
            tcpClient = null;
        }

        /// <summary>
        /// Closes the connection if the object is collected without ClosePort having been called.
        /// </summary>
        ~IpCommunication()
        {
            ClosePort();
        }

        /// <summary>
        /// TcpClient.Connected reflects the socket state as of its last operation, so this can stay
        /// true after the peer has gone; HasDisconnected is what the read loop sets when that
        /// happens.
        /// </summary>
        public bool IsPortOpen
        {
            get
            {
                bool open = false;
                if (tcpClient != null)
                {
                    open = tcpClient.Connected;
                }
                return open;
            }
        }

        /// <summary>
        /// Despite the name, this is the time of the last successful SendPacket write.
        /// </summary>
        public DateTime LastModemCommandTime
        {
            get
            {
                return lastSendTime;
            }
        }

        /// <summary>
        /// Expects "host:port", for example "host:2775" gives host and port 2775; a missing port or
        /// non-numeric port throws inside the try, is logged, and the method returns false. Returns
        /// true only after the connection and, with TLS, the handshake both succeed.
        /// </summary>
        public bool OpenPort(string connectionString, bool useTls)
        {
            string[] connectionParameter;
            CommunicationLine communicationLine;

            bool success = false;
            // Tears down any previous connection first; nulling its stream fields makes that
            // connection's pending read callbacks fail IsCurrentStream, so they stop re-arming.
            ClosePort();

            try
            {
                tcpClient = new TcpClient();
                connectionParameter = connectionString.Trim().Split(':');
                tcpClient.Connect(connectionParameter[0], Convert.ToInt32(connectionParameter[1]));
                if (tcpClient.Connected)
                {
                    tcpClientStream = tcpClient.GetStream();
                    tcpClientStream.ReadTimeout = ipReadTimeout * 1000;
                    tcpClientStream.WriteTimeout = ipWriteTimeout * 1000;
                    StateObject stateObject = new StateObject();
                    if (useTls)
                    {
                        // With leaveInnerStreamOpen set to false, closing the SslStream also
                        // closes the network stream beneath it; certificate checks go through
                        // ValidateServerCertificate.
                        sslClientStream = new SslStream(tcpClientStream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                        sslClientStream.ReadTimeout = ipReadTimeout * 1000;
                        sslClientStream.WriteTimeout = ipWriteTimeout * 1000;
                        // Uses the host part as the target name for the certificate check, takes
                        // the allowed protocols from ServicePointManager.SecurityProtocol and
                        // enables revocation checking; a failed handshake throws into the catch
                        // below. The first read is started only after the handshake.
                        sslClientStream.AuthenticateAsClient(connectionParameter[0], null, (SslProtocols)System.Net.ServicePointManager.SecurityProtocol, true);
                        stateObject.sslStream = sslClientStream;
                        sslClientStream.BeginRead(stateObject.buffer, 0, stateObject.buffer.Length, new AsyncCallback(AsyncReadCallback), stateObject);
                    }
                    else
                    {
                        // Only one of the two stream fields in stateObject is set, which tells
                        // AsyncReadCallback which EndRead to call.
                        stateObject.networkStream = tcpClientStream;
                        tcpClientStream.BeginRead(stateObject.buffer, 0, stateObject.buffer.Length, new AsyncCallback(AsyncReadCallback), stateObject);
                    }

                    success = true;
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "TCP client connection to: " + connectionString + " open";
                    // sslStream is set only in the TLS branch, so the protocol name is appended
                    // only for encrypted connections.
                    if (stateObject.sslStream != null)
                    {
                        communicationLine.communicationLog += " (Encryption protocol: " + sslClientStream.SslProtocol.ToString() + ")";
                    }
                    communicationLog.Add(communicationLine);
                    portOpenErrorPending = false;
                }
                else
                {
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "TCP client connection failed, not connected";
                    communicationLog.Add(communicationLine);
                    ClosePort();
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
                if (!portOpenErrorPending)
                {
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = exception.Message;
                    communicationLog.Add(communicationLine);
                    portOpenErrorPending = true;
                }
                // Closes whatever part of the connection was built before the failure, so the
                // fields are left null.
                ClosePort();
            }

            return success;
        }

        /// <summary>
        /// Closes the TLS stream, then the network stream, then the client, each in its own try so
        /// one failure does not stop the rest; a log line is added only for a close that succeeded.
        /// Once the fields are null, a second call does nothing.
        /// </summary>
        public void ClosePort()
        {
            CommunicationLine communicationLine;

            if (sslClientStream != null)
            {
                try
                {
                    sslClientStream.Close();
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "SSL client stream closed.";
                    communicationLog.Add(communicationLine);
                }
                catch {}
            }

            try
            {
                // TcpClient.GetStream throws when the client is not connected; the empty catch
                // then skips closing the network stream and goes on to close the client.
                if ((tcpClient != null) && (tcpClient.GetStream() != null))
                {
                    tcpClient.GetStream().Close();
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "TCP client stream closed.";
                    communicationLog.Add(communicationLine);
                }
            }
            catch {}

            if (tcpClient != null)
            {
                try
                {
                    tcpClient.Close();
                    communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Information;
                    communicationLine.communicationLog = "TCP client closed.";
                    communicationLog.Add(communicationLine);
                }
                catch { }
                // Clearing the fields is what IsCurrentStream relies on to ignore reads still
                // pending on the closed streams.
                tcpClient = null;
                sslClientStream = null;
                tcpClientStream = null;
            }
        }

        /// <summary>
        /// Empties both the framed buffer and the queued chunks, so bytes of a packet still
        /// arriving after this call are read as the start of a new packet.
        /// </summary>
        public void DiscardReceiveBuffer()
        {
            receiveBufferArray = new byte[0];
            lock (asyncReadLock)
            {
                _asyncBufferList.Clear();
            }
        }

        /// <summary>
        /// Does nothing when not connected and returns no result; on a write failure the exception
        /// is logged and HasDisconnected is set, which is the only sign of the failure the caller
        /// gets.
        /// </summary>
        public void SendPacket(byte[] data)
        {
            if ((tcpClient != null) && (tcpClient.Connected))
            {
                try
                {
                   if (sslClientStream != null)
                    {
                        sslClientStream.Write(data, 0, data.Length);
                    }
                    else
                    {
                        tcpClientStream.Write(data, 0, data.Length);
                    }
                    lastSendTime = DateTime.Now;

                    CommunicationLine communicationLine = new CommunicationLine();
                    communicationLine.communicationType = CommunicationType.Send;
                    // Logs the packet as hex without separators, so bytes 00 00 00 10 become
                    // "00000010".
                    communicationLine.communicationLog = BitConverter.ToString(data).Replace("-", "");
                    communicationLog.Add(communicationLine);
                }
                catch(Exception exception)
                {
                    AddEventLog(exception.Message, exception.ToString());
                    HasDisconnected = true;
                }
            }
        }

        /// <summary>
        /// Returns "No" for a plain connection, otherwise the negotiated protocol name from the
        /// SslStream.
        /// </summary>
        public string GetEncryption()
        {
            string encryption = "No";
            if (sslClientStream != null)
            {
                encryption = sslClientStream.SslProtocol.ToString();
            }
            return encryption;
        }

        /// <summary>
        /// Returns at most one packet per call and an empty array when no complete packet is
        /// buffered; extra bytes stay buffered, so the caller can call again for any further packet
        /// already received.
        /// </summary>
        public byte[] GetSmppPacket()
        {
            byte[] packetArray = new byte[0];
            int currentBufferSize = receiveBufferArray.Length;

            if (tcpClient != null)
            {
                try
                {
                    byte[] completeBuffer;

                    // Adding all received buffers from the async receive handler

                    for (completeBuffer = AsyncBufferList; completeBuffer != null; completeBuffer = AsyncBufferList)
                    {
                        // Appends one queued chunk per pass; the AsyncBufferList getter returns
                        // null once the queue is empty, which ends the loop. For example 10
                        // buffered bytes plus a 6-byte chunk give a 16-byte buffer.
                        Array.Resize(ref receiveBufferArray, currentBufferSize + completeBuffer.Length);
                        Array.ConstrainedCopy(completeBuffer, 0, receiveBufferArray, currentBufferSize, completeBuffer.Length);
                        currentBufferSize = receiveBufferArray.Length;
                    }

                    if (receiveBufferArray.Length >= 4)
                    {
                        // Reads the first four bytes as a big-endian unsigned length that counts
                        // the whole packet, header included. For example 00 00 00 10 gives 16, so
                        // a 16-byte packet is taken out once at least 16 bytes are buffered. A
                        // first byte of 128 or more overflows int to a negative value; such a
                        // length, like one below four, cannot frame a packet, so the buffered
                        // bytes are dropped.
                        int sequenceSize = (((((receiveBufferArray[0] * 256) + receiveBufferArray[1]) * 256) + receiveBufferArray[2]) * 256) + receiveBufferArray[3];
                        if (sequenceSize < 4)
                        {
                            receiveBufferArray = new byte[0];
                        }
                        else if (sequenceSize <= receiveBufferArray.Length)
                        {
                            // Copies the packet out and shifts the rest to the front; with 20
                            // bytes buffered and a length of 16, the packet takes 16 bytes and the
                            // remaining 4 are kept as the start of the next packet.
                            packetArray = new byte[sequenceSize];
                            Array.ConstrainedCopy(receiveBufferArray, 0, packetArray, 0, sequenceSize);
                            completeBuffer = new byte[receiveBufferArray.Length - sequenceSize];
                            Array.ConstrainedCopy(receiveBufferArray, sequenceSize, completeBuffer, 0, completeBuffer.Length);
                            Array.Resize(ref receiveBufferArray, completeBuffer.Length);
                            completeBuffer.CopyTo(receiveBufferArray, 0);
                        }
                    }
                    // Only an extracted packet is logged; an incomplete buffer leaves no trace
                    // line.
                    if (packetArray.Length > 0)
                    {
                        CommunicationLine communicationLine = new CommunicationLine();
                        communicationLine.communicationType = CommunicationType.Receive;
                        communicationLine.communicationLog = BitConverter.ToString(packetArray).Replace("-", "");
                        communicationLog.Add(communicationLine);
                    }
                }
                catch (Exception exception)
                {
                    // On failure the exception goes to the event log and an empty array is
                    // returned.
                    AddEventLog(exception.Message, exception.ToString());
                }
            }
            return packetArray;
        }

        /// <summary>
        /// Lets callers put their own lines into the same queue, in order with the connection's own
        /// records.
        /// </summary>
        public void AddTraceLog(CommunicationType logType, string logString)
        {
            CommunicationLine communicationLine = new CommunicationLine();
            communicationLine.communicationType = logType;
            communicationLine.communicationLog = logString;
            communicationLog.Add(communicationLine);
        }

        /// <summary>
        /// Hands out the oldest record and removes it, or null when the queue is empty, so a caller
        /// can loop until null.
        /// </summary>
        public CommunicationLine GetCommunicationLine()
        {
            CommunicationLine communicationDataLine = null;
            try
            {
                if (communicationLog.Count > 0)
                {
                    communicationDataLine = (CommunicationLine)communicationLog[0];
                    communicationLog.RemoveAt(0);
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
            }
            return communicationDataLine;
        }

        /// <summary>
        /// Accepts a certificate only when there are no policy errors at all; a rejection makes
        /// AuthenticateAsClient throw, which OpenPort logs before returning false.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    AddEventLog(string.Format("Server certificate error, policy error(s): {0}", sslPolicyErrors.ToString()), "");
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // Handling tcpClient Asynchronous Receive

        public class StateObject
        {
            public NetworkStream networkStream;
            public SslStream sslStream;
            /// <summary>
            /// Each read takes at most 1000 bytes, so a longer packet arrives in several chunks
            /// that GetSmppPacket joins.
            /// </summary>
            public const int BufferSize = 1000;
            public byte[] buffer = new byte[BufferSize];
        }

        /// <summary>
        /// Chunks queued by the read callback on a pool thread and taken by the caller's thread;
        /// every access goes through asyncReadLock.
        /// </summary>
        private List<byte[]> _asyncBufferList = new List<byte[]>();
        private readonly object asyncReadLock = new object();

        /// <summary>
        /// Not a plain property: the getter dequeues the oldest chunk or returns null, and the
        /// setter enqueues a chunk.
        /// </summary>
        private byte[] AsyncBufferList
        {
            get
            {
                byte[] bufferBytes = null;
                lock (asyncReadLock)
                {
                    if (_asyncBufferList.Count > 0)
                    {
                        bufferBytes = (byte[])_asyncBufferList[0];
                        _asyncBufferList.RemoveAt(0);
                    }
                }
                return (bufferBytes);
            }
            set
            {
                lock (asyncReadLock)
                {
                    _asyncBufferList.Add(value);
                }
            }
        }

        /// <summary>
        /// Within this class it is only ever set to true: by a failed send, a zero-byte read or a
        /// read exception. It shares asyncReadLock with the chunk queue.
        /// </summary>
        public bool HasDisconnected
        {
            get
            {
                bool disconnected;
                lock (asyncReadLock)
                {
                    disconnected = _hasDisconnected;
                }
                return (disconnected);
            }
            set
            {
                lock (asyncReadLock)
                {
                    _hasDisconnected = value;
                }
            }
        }

        private bool _hasDisconnected = false;
        /// <summary>
        /// Completes the pending read, queues the received bytes, and starts the next read on the
        /// same stream, which keeps the loop going until a disconnect or a close.
        /// </summary>
        private void AsyncReadCallback(IAsyncResult ar)
        {
            int bytesRead = 0;
            StateObject state = (StateObject)ar.AsyncState;
            try
            {
                if (state.sslStream != null)
                {
                    bytesRead = state.sslStream.EndRead(ar);
                }
                else if (state.networkStream != null)
                {
                    bytesRead = state.networkStream.EndRead(ar);
                }
                // A read of zero bytes means the remote side closed the connection.
                if (bytesRead > 0)
                {
                    // Reads that finish after ClosePort or a new OpenPort belong to an old stream,
                    // so their data is dropped instead of being mixed into the new connection's
                    // buffer.
                    if (IsCurrentStream(state))
                    {
                        // Copies exactly the bytes read into a new array, because state.buffer is
                        // reused by the next read.
                        byte[] buffer = new byte[bytesRead];
                        Array.Copy(state.buffer, buffer, bytesRead);
                        AsyncBufferList = buffer;
                    }
                }
                else if (IsCurrentStream(state))
                {
                    HasDisconnected = true;
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
                if (IsCurrentStream(state))
                {
                    HasDisconnected = true;
                }
            }
            try
            {
                // The read is re-armed only while the connection is up and this state still
                // belongs to the current stream; otherwise the loop ends here.
                if (!HasDisconnected && IsCurrentStream(state))
                {
                    if (state.sslStream != null)
                    {
                        // Re-arms the read on the stream held in state, which is still the
                        // current connection's stream.
                        state.sslStream.BeginRead(state.buffer, 0, state.buffer.Length, new AsyncCallback(AsyncReadCallback), state);
                    }
                    else if (state.networkStream != null)
                    {
                        state.networkStream.BeginRead(state.buffer, 0, state.buffer.Length, new AsyncCallback(AsyncReadCallback), state);
                    }
                }
            }
            catch (Exception exception)
            {
                AddEventLog(exception.Message, exception.ToString());
            }
        }


        /// <summary>
        /// Compares references with the current stream fields, so it returns false once ClosePort
        /// has set them to null or OpenPort has replaced them.
        /// </summary>
        private bool IsCurrentStream(StateObject state)
        {
            if (state.sslStream != null)
            {
                return state.sslStream == sslClientStream;
            }
            return (state.networkStream != null) && (state.networkStream == tcpClientStream);
        }

        /// <summary>
        /// Event logger	
        /// </summary>
        private ArrayList eventLogList = new ArrayList();

        /// <summary>
        /// The time is taken when the record is created, which is when AddEventLog runs.
        /// </summary>
        public class EventLogRecord
        {
            public DateTime eventTime = DateTime.Now;
            public string eventText = "";
            public string eventTrace = "";
        }

        private void AddEventLog(string eventText, string eventTrace)
        {
            EventLogRecord eventLogRecord = new EventLogRecord();
            eventLogRecord.eventText = eventText;
            eventLogRecord.eventTrace = eventTrace;
            eventLogList.Add(eventLogRecord);
        }

        /// <summary>
        /// Hands over the whole list and starts a new one, so each record is returned once and a
        /// call with nothing logged returns an empty list.
        /// </summary>
        public ArrayList GetEventLogList()
        {
            ArrayList temp = eventLogList;
            eventLogList = new ArrayList();
            return temp;
        }
    }
}
