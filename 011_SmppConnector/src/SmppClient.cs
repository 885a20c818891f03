/*
 * Serves one inbound SMPP client connection. Raw bytes read by the host are split into PDUs. A
 * bind is authenticated and may override per-session settings. Each submit_sm or data_sm becomes a
 * MessageOutInfo, with throttling, multipart reassembly, an optional HTTP callback and whitelist
 * checks, and the host collects these through getMessageOutList. Stored delivery receipts and
 * incoming messages are fetched from the two database threads and pushed to a receiver or
 * transceiver client as deliver_sm or data_sm PDUs, within an asynchronous window and with timed
 * resends. HandleClientCommunication and TimerTick both run under the static clientLock, so work
 * for every connection in the process is serialized. The host watches ShouldCloseConnection and
 * calls CloseConnection, which hands unacknowledged records back to the database threads.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Net.Security;
using Weldador;
using static SmppConnector.PluginData;
using System.Security.Authentication;

namespace SmppConnector
{
    internal class SmppClient
    {
        /// <summary>
        /// Passed as the module identity to the HTTP callback calls for message_out posting and for
        /// user validation.
        /// </summary>
        private string moduleName = "";

        /// <summary>
        /// Static, so every SmppClient in the process draws message ids from the same two counters.
        /// The lock also guards the public properties that read and set them.
        /// </summary>
        private static readonly object lastIdLock = new object();
        private static long lastHexadecimalMessageId = 0;
        private static long lastDecimalMessageId = 0;

        /// <summary>
        /// Static like the message id counters: every connection draws from one shared 8-bit
        /// sequence and one shared 16-bit sequence, both guarded by this lock.
        /// </summary>
        private static readonly object lastConcatenationIdLock = new object();
        private static int last8bitsConcatenationId = 0;
        private static int last16bitsConcatenationId = 0;

        ArrayList pendingReceiptList = new ArrayList();

        /// <summary>
        /// Connection counts per user id, supplied from outside through UserIdList. A bind reads
        /// this table to enforce maxUserIdConnections; the class never changes the counts itself.
        /// </summary>
        private static readonly object userIdListLock = new object();
        private static Dictionary<string, int> userIdList = new Dictionary<string, int>();

        /// <summary>
        /// Static, so HandleClientCommunication, TimerTick and CloseConnection of every instance
        /// share this one lock, and packet handling for all connections runs one at a time. C#
        /// locks are reentrant for the same thread, which lets CloseConnection take it again when
        /// called from HandleSubmitSm inside it.
        /// </summary>
        private static object clientLock = new object();
        /// <summary>
        /// Also static; guards messageOutList while PostMessageOut adds to it and getMessageOutList
        /// swaps it out.
        /// </summary>
        private static object messageOutLock = new object();

        /// <summary>
        /// Set to null by CloseConnection, which is why most methods test it before use.
        /// </summary>
        public SmppClient.ClientInfo connection;
        private PluginData.ConnectorInfo connectorInfo;
        private MessageOutDatabaseThread messageOutDatabaseThread;
        private MessageInDatabaseThread messageInDatabaseThread;

        /// <summary>
        /// Codec for building and decoding PDUs. Its protocol version, text encodings and
        /// concatenation id width can change when a bind arrives.
        /// </summary>
        private Weldador.SMPP smpp;
        /// <summary>
        /// Receipt TLVs are built only when this is true and the bound client did not negotiate
        /// SMPP 3.4. It starts from the connector setting and a bind option can change it.
        /// </summary>
        private bool includeTLVParameters = true;

        private Weldador.HTTPCallbacks httpCallback;
        private UserAuthentication userAuthentication;

        /// <summary>
        /// Minute-resolution stamp of the last counted submission. ThrottleMessage compares the
        /// formatted strings, so only a change of minute matters, not how many minutes passed.
        /// </summary>
        private string throttleTimestamp = DateTime.Now.ToString("yyyyMMddHHmm");
        private int throttleCounter = 0;
        /// <summary>
        /// Count from the last minute that had traffic. This is not necessarily the calendar minute
        /// just before the current one.
        /// </summary>
        private int throttleCountPreviousMinute = 0;

        /// <summary>
        /// PDUs of the incoming message currently being sent. A long message may span several
        /// TimerTick calls when the window fills. null means no message is in progress.
        /// </summary>
        private ArrayList pendingMessageInPduList;
        /// <summary>
        /// Next PDU to send from pendingMessageInPduList. It is only meaningful while that list is
        /// non-null.
        /// </summary>
        private int pendingMessageInPduIndex = -1;
        /// <summary>
        /// Pairs the database record with the PDU being sent. It is kept as a field so a partly
        /// sent message resumes on the next tick with the same record id.
        /// </summary>
        private MessageInInfo messageInInfo = new MessageInInfo();
        private ArrayList pendingMessageOutReceiptPduList;
        private int pendingMessageOutReceiptPduIndex = -1;

        /// <summary>
        /// Buffered parts of one concatenated submission. At any time it holds parts of a single
        /// destination-plus-reference only; a part with another reference flushes the list first.
        /// </summary>
        private ArrayList messagePartList = new ArrayList();

        /// <summary>
        /// Incoming-message PDUs that were sent but not yet acknowledged, keyed by sequence number.
        /// Each entry holds a copy of the PDU bytes for resends. Their number is capped by
        /// clientAsyncWindowSize unless that is 0.
        /// </summary>
        private Dictionary<long, MessageInDatabaseThread.MessageInRecord> pendingMessageInPacketList = new Dictionary<long, MessageInDatabaseThread.MessageInRecord>();
        /// <summary>
        /// Receipt PDUs that were sent but not yet acknowledged, keyed by sequence number. The
        /// value is the queued record itself, now carrying the PDU bytes and the send time.
        /// </summary>
        private Dictionary<long, MessageOutDatabaseThread.MessageOutReceiptRecord> pendingReceiptPacketList = new Dictionary<long, MessageOutDatabaseThread.MessageOutReceiptRecord>();

        /// <summary>
        /// Receipt records fetched from the database and waiting for a window slot.
        /// HandlePendingSmppPackets stops refilling it at twice the connector's batch size.
        /// </summary>
        private ArrayList queuedReceiptSmppPacketList = new ArrayList();
        private ArrayList removedReceiptSmppPacketList = new ArrayList();
        /// <summary>
        /// Incoming-message records fetched from the database and waiting to be encoded and sent,
        /// refilled under the same limit as the receipt queue.
        /// </summary>
        private ArrayList queuedMessageInSmppPacketList = new ArrayList();

        /// <summary>
        /// Default wait for a response to a sent PDU before it is resent: 30 seconds. A bind option
        /// can set anything from 10 to 120 seconds.
        /// </summary>
        TimeSpan packetTimeout = new TimeSpan(0, 0, 30);
        private List<ReceiptInfo> receiptInfoList = new List<ReceiptInfo>();

        /// <summary>
        /// Updated by ResetKeepAlive. CheckKeepAlive closes the connection when this is older than
        /// connectionTimeout.
        /// </summary>
        DateTime lastReceivedPacket = DateTime.Now;
        TimeSpan connectionTimeout = new TimeSpan(0, 0, 60);

        DateTime lastPendingPacketTimeoutCheck = DateTime.Now;
        /// <summary>
        /// The timed-out packet scan in TimerTick runs at most once every 5 seconds, however often
        /// ticks arrive.
        /// </summary>
        TimeSpan pendingPacketTimeoutCheckTimeSpan = new TimeSpan(0, 0, 5);

        PluginData.MessageIdFormatType messageIdFormat;
        private int maxMessagesPerMinute;
        private int maxUserIdConnections;
        private Weldador.SMPP.DataCoding characterEncoding;
        private bool use16BitConcatenationId;
        private PluginData.MessageOutHandlingType messageOutHandling;
        private PluginData.MessageInHandlingType messageInHandling;
        /// <summary>
        /// Maximum number of unacknowledged PDUs per kind (receipts, incoming messages). 0 means no
        /// limit in the send loops.
        /// </summary>
        private int clientAsyncWindowSize;

        /// <summary>
        /// Accepted outgoing messages waiting for the host. getMessageOutList hands over the whole
        /// list and replaces it.
        /// </summary>
        private List<Weldador.PluginThread.MessageOutInfo> messageOutList = new List<Weldador.PluginThread.MessageOutInfo>();

        private bool traceLogEnabled;
        private readonly object eventLogLock = new object();
        private ArrayList eventLogList = new ArrayList();
        private readonly object traceLogLock = new object();
        private ArrayList traceLogList = new ArrayList();

        /// <summary>
        /// Counts the submissions on this connection; the first posted message gets session count
        /// 1.
        /// </summary>
        private int messageOutSessionCount = 0;
        /// <summary>
        /// Id of an outstanding asynchronous fetch from messageOutDatabaseThread. While it is
        /// non-null the result is polled and no new request is issued.
        /// </summary>
        private string requestMessageOutReceiptListId;
        /// <summary>
        /// Same two-step request handling as requestMessageOutReceiptListId, for incoming messages
        /// from messageInDatabaseThread.
        /// </summary>
        private string requestMessageInListId;

        /// <summary>
        /// Read by the host through ShouldCloseConnection. It is set by a rejected bind, an unbind
        /// or a keep-alive timeout, and cleared by an accepted bind or by CloseConnection.
        /// </summary>
        private bool shouldCloseConnection;

        /// <summary>
        /// Copies the connector defaults into per-session fields, so a bind's options can later
        /// override them for this connection alone without touching connectorInfo.
        /// </summary>
        public SmppClient
        (
            SmppClient.ClientInfo connection,
            PluginData.ConnectorInfo connectorInfo,
            MessageOutDatabaseThread messageOutDatabaseThread,
            MessageInDatabaseThread messageInDatabaseThread,
            Weldador.HTTPCallbacks httpCallback,
            string moduleName,
            bool traceLogEnabled
        )
        {
            // Stays empty for plain TCP, so the trace line below carries no protocol suffix.
            string encryptionProtocol = "";

            this.connection = connection;
            this.connectorInfo = connectorInfo;
            this.messageOutDatabaseThread = messageOutDatabaseThread;
            this.messageInDatabaseThread = messageInDatabaseThread;
            this.moduleName = moduleName;
            this.traceLogEnabled = traceLogEnabled;

            messageIdFormat = connectorInfo.messageIdFormat;
            maxMessagesPerMinute = connectorInfo.maxMessagesPerMinute;
            maxUserIdConnections = connectorInfo.maxUserIdConnections;
            characterEncoding = connectorInfo.characterEncoding;
            use16BitConcatenationId = connectorInfo.use16BitConcatenationId;
            messageOutHandling = connectorInfo.messageOutHandling;
            messageInHandling = connectorInfo.messageInHandling;
            connectionTimeout = new TimeSpan(0, 0, connectorInfo.connectionTimeout);
            clientAsyncWindowSize = connectorInfo.smppClientAsyncWindowSize;
            includeTLVParameters = connectorInfo.includeTLVParameters;

            this.httpCallback = httpCallback;
            // Only the two web connector password list types need a UserAuthentication. In the
            // admin case no user file is passed, only the admin hash. For HTTPCallback, validation
            // goes through httpCallback, and the field stays null.
            if (connectorInfo.passwordListType == PasswordListType.WebConnector)
            {
                this.userAuthentication = new UserAuthentication(UserAuthentication.GetUserPasswordFilename(ThreadBase.GlobalOptions.usernamePasswordFileList, connectorInfo.passwordListWebConnectorId), ThreadBase.GlobalOptions.adminPasswordHash);
            }
            else if (connectorInfo.passwordListType == PasswordListType.WebConnectorAdmin)
            {
                this.userAuthentication = new UserAuthentication(null, ThreadBase.GlobalOptions.adminPasswordHash);
            }

            // The trace line is written only when tracing is on. For TLS connections it adds the
            // protocol negotiated on the SslStream.
            if (traceLogEnabled && connection != null)
            {
                SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.NewLine, "");
                if (connection.sslStream != null)
                { encryptionProtocol = " (Encryption protocol: " + connection.sslStream.SslProtocol.ToString() + ")"; }
                SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Connection accepted from " + connection.ipNumber + ":" + connection.remotePort + encryptionProtocol);
            }

            // SMPP 3.4 is assumed until a bind copies the client's interface version into
            // SmppProtocolVersion. The last argument follows the concatenation id width: 65535
            // with 16-bit ids, 255 otherwise, the same bounds at which GetNextConcatenationId
            // wraps.
            smpp = new Weldador.SMPP
            (
                Weldador.SMPP.SMPPVersion.SMPP34,
                characterEncoding,
                null,
                0,
                characterEncoding,
                null,
                Weldador.SMPP.DataCoding.Binary,
                5,
                0,
                "",
                connectorInfo.use16BitConcatenationId,
                0,
                connectorInfo.use16BitConcatenationId ? 65535 : 255
            );
        }

        #region message id functions
        /// <summary>
        /// Reads or overwrites the shared hexadecimal counter under lastIdLock. A value set here is
        /// the one that GetNextMessageId increments next.
        /// </summary>
        public static long LastHexadecimalMessageId
        {
            get
            {
                long temp;
                lock (lastIdLock)
                { temp = lastHexadecimalMessageId; }
                return (temp);
            }
            set
            {
                lock (lastIdLock)
                { lastHexadecimalMessageId = value; }
            }
        }

        /// <summary>
        /// Same as LastHexadecimalMessageId, for the decimal counter.
        /// </summary>
        public static long LastDecimalMessageId
        {
            get
            {
                long temp;
                lock (lastIdLock)
                { temp = lastDecimalMessageId; }
                return (temp);
            }
            set
            {
                lock (lastIdLock)
                { lastDecimalMessageId = value; }
            }
        }

        /// <summary>
        /// Returns a fresh message id in the requested format. GUIDs need no counter. Decimal and
        /// hexadecimal ids come from separate static counters that are incremented before use, so
        /// the first id is 1. The whole step runs under lastIdLock, so two connections never get
        /// the same counter value.
        /// </summary>
        private static string GetNextMessageId(PluginData.MessageIdFormatType messageIdFormat)
        {
            string ret;
            lock (lastIdLock)
            { 
                if (messageIdFormat == PluginData.MessageIdFormatType.GUID)
                { ret = Guid.NewGuid().ToString(); }
                else if (messageIdFormat == PluginData.MessageIdFormatType.Decimal)
                {
                    lastDecimalMessageId++;
                    // Decimal ids run from 1 to 2576980377 and then restart: the id after
                    // 2576980377 is "1".
                    if (lastDecimalMessageId > 2576980377)
                    { lastDecimalMessageId = 1; }
                    ret = lastDecimalMessageId.ToString();
                }
                else
                {
                    lastHexadecimalMessageId++;
                    // Hexadecimal ids restart at 1 after 4294967295, the largest 32-bit unsigned
                    // value, so they never exceed eight hex digits. A counter value of 255 is
                    // returned as "FF".
                    if (lastHexadecimalMessageId > 4294967295)
                    { lastHexadecimalMessageId = 1; }
                    ret = lastHexadecimalMessageId.ToString("X");
                }
            }
            return (ret);
        }
        #endregion

        #region concatenation id functions
        /// <summary>
        /// Reads or sets the shared 8-bit concatenation counter under the same lock that
        /// GetNextConcatenationId uses.
        /// </summary>
        public static int Last8bitsConcatenationId
        {
            get
            {
                int temp;
                lock (lastConcatenationIdLock)
                { temp = last8bitsConcatenationId; }
                return (temp);
            }
            set
            {
                lock (lastConcatenationIdLock)
                { last8bitsConcatenationId = value; }
            }
        }

        /// <summary>
        /// Reads or sets the shared 16-bit concatenation counter under lastConcatenationIdLock.
        /// </summary>
        public static int Last16bitsConcatenationId
        {
            get
            {
                int temp;
                lock (lastConcatenationIdLock)
                { temp = last16bitsConcatenationId; }
                return (temp);
            }
            set
            {
                lock (lastConcatenationIdLock)
                { last16bitsConcatenationId = value; }
            }
        }

        /// <summary>
        /// Returns the next concatenation reference for a multipart deliver. The 16-bit and 8-bit
        /// sequences are independent and shared by all instances.
        /// </summary>
        private static int GetNextConcatenationId(bool use16bitsConcatenationId)
        {
            int ret;
            lock (lastConcatenationIdLock)
            {
                if (use16bitsConcatenationId)
                {
                    last16bitsConcatenationId++;
                    // Wraps to 0 rather than 1. Unlike message ids, 0 is a valid reference after
                    // the first wrap: with the 8-bit counter at 255, the next reference is 0, then
                    // 1.
                    if (last16bitsConcatenationId > 65535)
                    { last16bitsConcatenationId = 0; }
                    ret = last16bitsConcatenationId;
                }
                else
                {
                    last8bitsConcatenationId++;
                    if (last8bitsConcatenationId > 255)
                    { last8bitsConcatenationId = 0; }
                    ret = last8bitsConcatenationId;
                }
            }
            return (ret);
        }
        #endregion

        #region user id functions
        /// <summary>
        /// Replaces the whole table under the lock, so GetUserIdConnectionCount never sees a
        /// half-copied table. The entries are copied, so later changes to the caller's dictionary
        /// have no effect here.
        /// </summary>
        public static Dictionary<string, int> UserIdList
        {
            set
            {
                lock (userIdListLock)
                {
                    userIdList.Clear();
                    foreach (string userId in value.Keys)
                    { userIdList.Add(userId, value[userId]); }
                }
            }
        }

        /// <summary>
        /// Returns the stored count for the user id, or 0 for a user the table does not list.
        /// </summary>
        private static int GetUserIdConnectionCount(string userId)
        {
            int ret = 0;
            lock (userIdListLock)
            {
                if (userIdList.ContainsKey(userId))
                { ret = userIdList[userId]; }
            }
            return (ret);
        }
        #endregion

        #region handle packets
        /// <summary>
        /// Appends the newly read bytes to receiveBuffer and cuts out as many complete PDUs as it
        /// holds. A trailing partial PDU stays buffered for the next call. The bind result of the
        /// last PDU handled in this call is returned, so a later PDU in the same batch overwrites
        /// an earlier true. Exceptions are only traced.
        /// </summary>
        private bool HandleReceivedData()
        {
            bool isBind = false;

            try
            {
                if (this.connection != null)
                {
                    // Grows receiveBuffer by bytesRead and copies the new chunk to its end. Only
                    // the first bytesRead bytes of connection.buffer are valid.
                    connection.receiveBufferLength = connection.receiveBuffer.Length;
                    Array.Resize(ref connection.receiveBuffer, connection.receiveBufferLength + connection.bytesRead);
                    Array.ConstrainedCopy(connection.buffer, 0, connection.receiveBuffer, connection.receiveBufferLength, connection.bytesRead);
                    connection.receiveBufferLength = connection.receiveBuffer.Length;

                    bool searchForNextPacket = true;
                    // At least four bytes are needed before command_length can be read.
                    while (searchForNextPacket && connection.receiveBuffer.Length >= 4)
                    {
                        searchForNextPacket = false;
                        // command_length is big-endian in the first four bytes and counts the
                        // whole PDU, its own four bytes included. Bytes 00 00 00 10 give 16.
                        int packetLength =
                            (connection.receiveBuffer[0] * 256 * 256 * 256) +
                            (connection.receiveBuffer[1] * 256 * 256) +
                            (connection.receiveBuffer[2] * 256) +
                            connection.receiveBuffer[3];

                        // A length larger than what is buffered means the PDU is still incomplete.
                        // The loop ends and the bytes wait for the next read.
                        if (packetLength <= connection.receiveBuffer.Length)
                        {
                            // A length under 8 is treated as broken framing. Since no later
                            // boundary can be trusted, the whole buffer is traced and dropped, not
                            // just this PDU.
                            if (packetLength >= 8)
                            {
                                byte[] packet = new byte[packetLength];
                                Array.ConstrainedCopy(connection.receiveBuffer, 0, packet, 0, packetLength);
                                isBind = HandleSmppPacket(packet);
                                searchForNextPacket = true;
                                // Keeps only the bytes after the handled PDU. With 40 bytes
                                // buffered and a 16-byte PDU, 24 bytes remain and the loop looks
                                // for the next PDU.
                                byte[] receiveBuffer = new byte[connection.receiveBuffer.Length - packetLength];
                                Array.ConstrainedCopy(connection.receiveBuffer, packetLength, receiveBuffer, 0, receiveBuffer.Length);
                                Array.Resize(ref connection.receiveBuffer, receiveBuffer.Length);
                                receiveBuffer.CopyTo(connection.receiveBuffer, 0);
                            }
                            else
                            {
                                if (traceLogEnabled)
                                { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.Receive, Weldador.SMPP.EncodeByteArrayToHexString(connection.receiveBuffer)); }
                                connection.receiveBuffer = new byte[0];
                                connection.receiveBufferLength = 0;
                                if (traceLogEnabled)
                                { SaveEventTraceLogLine(DateTime.Now, ("SMPP packet syntax error")); }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (traceLogEnabled)
                { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
            }

            return (isBind);
        }

        /// <summary>
        /// Decodes one PDU and dispatches it by command id. Requests need a valid bind except for
        /// bind itself. Responses to our own deliveries release pending entries, and every PDU that
        /// proves the client alive resets the keep-alive timer. Returns true only for an accepted
        /// bind.
        /// </summary>
        private bool HandleSmppPacket(byte[] smppPacket)
        {
            bool isBind = false;

            if (this.connection != null)
            {
                try
                {
                    // The decoded record drives everything below. The trace lines are written
                    // before the null test, so tracing depends on the record's packet text being
                    // available.
                    Weldador.SMPP.SmppDeliverRecord smppResponseRecord = smpp.GetSmppResponseRecord(smppPacket);
                    if (traceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.Receive, smppResponseRecord.packet);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, smpp.GetPacketDescription(smppResponseRecord.packet));
                    }

                    if (smppResponseRecord != null)
                    {
                        if (smppResponseRecord.commandId == Weldador.SMPP.BindTransceiver
                            || smppResponseRecord.commandId == Weldador.SMPP.BindTransmitter
                            || smppResponseRecord.commandId == Weldador.SMPP.BindReceiver
                        )
                        {
                            // Adopts the client's interface version. GetSmsDeliverPduList and the
                            // receipt TLV code later choose deliver_sm or data_sm, and whether to
                            // add TLVs, based on this version.
                            smpp.SmppProtocolVersion = smppResponseRecord.interfaceVersion;
                            isBind = HandleBindRequest(smppResponseRecord);
                            ResetKeepAlive();
                        }
                        else if (smppResponseRecord.commandId == Weldador.SMPP.Unbind)
                        {
                            // Before a successful bind, unbind, enquire_link, submit_sm and
                            // data_sm are answered with status 4 and otherwise ignored. In these
                            // cases the keep-alive timer is not reset.
                            if (connection.smppConnectionType == SmppClient.SmppConnectionType.None)
                            {
                                smppPacket = smpp.GetUnbindResponsePacket(smppResponseRecord.sequenceNumber, 4);
                                SendPacket(smppPacket);
                            }
                            else
                            {
                                HandleUnbindRequest(smppResponseRecord);
                            }
                        }
                        else if (smppResponseRecord.commandId == Weldador.SMPP.EnquireLink)
                        {
                            if (connection.smppConnectionType == SmppClient.SmppConnectionType.None)
                            {
                                smppPacket = smpp.GetEnquireLinkResponsePacket(smppResponseRecord.sequenceNumber, 4);
                                SendPacket(smppPacket);
                            }
                            else
                            {
                                // A bound enquire_link is answered with the default status and
                                // counts as activity for the keep-alive check.
                                smppPacket = smpp.GetEnquireLinkResponsePacket(smppResponseRecord.sequenceNumber);
                                SendPacket(smppPacket);
                                ResetKeepAlive();
                            }
                        }
                        else if (smppResponseRecord.commandId == Weldador.SMPP.SubmitSm
                            || smppResponseRecord.commandId == Weldador.SMPP.DataSm
                        )
                        {
                            if (connection.smppConnectionType == SmppClient.SmppConnectionType.None)
                            {
                                // The unbound response type matches the request: data_sm_resp for
                                // data_sm, submit_sm_resp otherwise. Both carry an empty message
                                // id.
                                if (smppResponseRecord.commandId == Weldador.SMPP.DataSm)
                                { smppPacket = smpp.GetDataSmResponsePacket(smppResponseRecord.sequenceNumber, 4, "", ""); }
                                else
                                { smppPacket = smpp.GetSubmitSmResponsePacket(smppResponseRecord.sequenceNumber, 4, ""); }
                                SendPacket(smppPacket);
                            }
                            else
                            {
                                HandleSubmitSm(smppResponseRecord);

                                ResetKeepAlive();
                            }
                        }
                        else if (smppResponseRecord.commandId == Weldador.SMPP.DeliverSmResp
                            || smppResponseRecord.commandId == Weldador.SMPP.DataSmResp
                        )
                        {
                            if (connection.smppConnectionType != SmppClient.SmppConnectionType.None)
                            {
                                RemoveHandledSMPPPacket(smppResponseRecord.sequenceNumber, smppResponseRecord.commandStatus);
                                ResetKeepAlive();
                            }
                        }
                        else if (smppResponseRecord.isResponse == false)
                        {
                            smppPacket = smpp.GetGenericNackResponsePacket(smppResponseRecord.sequenceNumber);
                            SendPacket(smppPacket);
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                }
            }

            return (isBind);
        }
        #endregion

        #region bind requests
        /// <summary>
        /// Validates the credentials and applies any per-user options the validator returned. It
        /// then enforces the per-user connection limit and answers with the bind response that
        /// matches the request type. The connection type is set to the bound mode or reset to None.
        /// Returns whether the client ended up validated.
        /// </summary>
        private bool HandleBindRequest(Weldador.SMPP.SmppDeliverRecord smppResponseRecord)
        {
            byte[] smppPacket;
            string errorCode = null;
            string errorText = null;
            long errorCodeNumber = -1;
            Hashtable smppOptions = new Hashtable();

            if (this.connection != null)
            {
                // Pre-seeding the keys tells the HTTP callback validator which options it may fill
                // in. A key left null keeps the connector default.
                smppOptions.Add("smpp_maxmessagesperminute", null);
                smppOptions.Add("smpp_messageidformat", null);
                smppOptions.Add("smpp_characterencoding", null);
                smppOptions.Add("smpp_packettimeout", null);
                smppOptions.Add("smpp_connectiontimeout", null);
                smppOptions.Add("smpp_maxuseridconnections", null);
                smppOptions.Add("smpp_use16bitconcatenationid", null);
                smppOptions.Add("smpp_messageouthandling", null);
                smppOptions.Add("smpp_messageinhandling", null);
                smppOptions.Add("smpp_clientasyncwindowsize", null);
                smppOptions.Add("smpp_includetlvparameters", null);

                // The user id is stored before validation because ValidateUser reads it from the
                // connection and may rewrite it by reference.
                connection.userId = smppResponseRecord.systemId;
                connection.userValidated = ValidateUser(connection, smppResponseRecord.password, connection.ipNumber, ref errorCode, ref errorText, smppOptions);

                if (connection.userValidated)
                {
                    // Each option is parsed in its own try block, so a malformed value leaves only
                    // that setting at its previous value. A negative rate is clamped to 0, and 0
                    // disables throttling in HandleSubmitSm.
                    if (smppOptions.ContainsKey("smpp_maxmessagesperminute") && smppOptions["smpp_maxmessagesperminute"] != null)
                    {
                        try
                        {
                            maxMessagesPerMinute = Convert.ToInt32((string)smppOptions["smpp_maxmessagesperminute"]);
                            if (maxMessagesPerMinute < 0)
                            { maxMessagesPerMinute = 0; }
                        }
                        catch
                        { }
                    }

                    // The comparison ignores case. A name matching none of the three formats
                    // leaves the connector's format in place.
                    if (smppOptions.ContainsKey("smpp_messageidformat") && smppOptions["smpp_messageidformat"] != null)
                    {
                        try
                        {
                            if (((string)smppOptions["smpp_messageidformat"]).ToLowerInvariant() == "hexadecimal")
                            { messageIdFormat = PluginData.MessageIdFormatType.Hexadecimal; }
                            if (((string)smppOptions["smpp_messageidformat"]).ToLowerInvariant() == "decimal")
                            { messageIdFormat = PluginData.MessageIdFormatType.Decimal; }
                            if (((string)smppOptions["smpp_messageidformat"]).ToLowerInvariant() == "guid")
                            { messageIdFormat = PluginData.MessageIdFormatType.GUID; }
                        }
                        catch
                        { }
                    }

                    // The codec's send and receive encodings both get the same value. An
                    // unrecognised name re-applies the encoding already in effect.
                    if (smppOptions.ContainsKey("smpp_characterencoding") && smppOptions["smpp_characterencoding"] != null)
                    {
                        try
                        {
                            if (((string)smppOptions["smpp_characterencoding"]).ToLowerInvariant() == "gsmdefaultalphabet")
                            { characterEncoding = Weldador.SMPP.DataCoding.GSMDefaultAlphabet; }
                            if (((string)smppOptions["smpp_characterencoding"]).ToLowerInvariant() == "iso_8859_1")
                            { characterEncoding = Weldador.SMPP.DataCoding.Iso88591; }
                            if (((string)smppOptions["smpp_characterencoding"]).ToLowerInvariant() == "iso_8859_15")
                            { characterEncoding = Weldador.SMPP.DataCoding.Iso885915; }
                            if (((string)smppOptions["smpp_characterencoding"]).ToLowerInvariant() == "gsmdefaultalphabet7bitspacked")
                            { characterEncoding = Weldador.SMPP.DataCoding.GSMDefaultAlphabet7BitsPacked; }
                            if (((string)smppOptions["smpp_characterencoding"]).ToLowerInvariant() == "gsmdefaultalphabet7bitspackedifudh")
                            { characterEncoding = Weldador.SMPP.DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH; }
                            smpp.DefaultTextEncodingSend = characterEncoding;
                            smpp.DefaultTextEncodingReceive = characterEncoding;
                        }
                        catch
                        { }
                    }

                    // Clamped to 10 through 120 seconds: "5" becomes 10 and "300" becomes 120.
                    if (smppOptions.ContainsKey("smpp_packettimeout") && smppOptions["smpp_packettimeout"] != null)
                    {
                        try
                        {
                            int packetTimeoutSeconds = Convert.ToInt32((string)smppOptions["smpp_packettimeout"]);
                            if (packetTimeoutSeconds < 10)
                            { packetTimeoutSeconds = 10; }
                            if (packetTimeoutSeconds > 120)
                            { packetTimeoutSeconds = 120; }
                            packetTimeout = new TimeSpan(0, 0, packetTimeoutSeconds);
                        }
                        catch
                        { }
                    }

                    // Clamped to 10 through 3600 seconds: "5000" becomes 3600. It replaces the
                    // connector value that CheckKeepAlive uses.
                    if (smppOptions.ContainsKey("smpp_connectiontimeout") && smppOptions["smpp_connectiontimeout"] != null)
                    {
                        try
                        {
                            int connectionTimeoutSeconds = Convert.ToInt32((string)smppOptions["smpp_connectiontimeout"]);
                            if (connectionTimeoutSeconds < 10)
                            { connectionTimeoutSeconds = 10; }
                            if (connectionTimeoutSeconds > 3600)
                            { connectionTimeoutSeconds = 3600; }
                            connectionTimeout = new TimeSpan(0, 0, connectionTimeoutSeconds);
                        }
                        catch
                        { }
                    }

                    // A negative value is clamped to 0, and 0 disables the per-user connection
                    // limit checked below.
                    if (smppOptions.ContainsKey("smpp_maxuseridconnections") && smppOptions["smpp_maxuseridconnections"] != null)
                    {
                        try
                        {
                            maxUserIdConnections = Convert.ToInt32((string)smppOptions["smpp_maxuseridconnections"]);
                            if (maxUserIdConnections < 0)
                            { maxUserIdConnections = 0; }
                        }
                        catch
                        { }
                    }

                    // Only the value 1 enables 16-bit ids. Both the codec and the field that
                    // GetSmsDeliverPduList passes to GetNextConcatenationId are updated.
                    if (smppOptions.ContainsKey("smpp_use16bitconcatenationid") && smppOptions["smpp_use16bitconcatenationid"] != null)
                    {
                        try
                        {
                            use16BitConcatenationId = (Convert.ToInt32((string)smppOptions["smpp_use16bitconcatenationid"]) == 1);
                            smpp.Use16BitConcatenationId = use16BitConcatenationId;
                        }
                        catch
                        { }
                    }

                    // The names "default", "smpp_packets" and "binary" select how submitted
                    // messages are forwarded in HandleSubmitSm. Other names change nothing.
                    if (smppOptions.ContainsKey("smpp_messageouthandling") && smppOptions["smpp_messageouthandling"] != null)
                    {
                        try
                        {
                            if (((string)smppOptions["smpp_messageouthandling"]).ToLowerInvariant() == "default")
                            { messageOutHandling = PluginData.MessageOutHandlingType.Default; }
                            if (((string)smppOptions["smpp_messageouthandling"]).ToLowerInvariant() == "smpp_packets")
                            { messageOutHandling = PluginData.MessageOutHandlingType.SMPP_PDU; }
                            if (((string)smppOptions["smpp_messageouthandling"]).ToLowerInvariant() == "binary")
                            { messageOutHandling = PluginData.MessageOutHandlingType.Binary; }
                        }
                        catch
                        { }
                    }

                    // Selects deliver_sm, deliver_sm with payload TLV, or data_sm for incoming
                    // messages. GetSmsDeliverPduList applies the choice only to clients bound with
                    // a version other than 3.4.
                    if (smppOptions.ContainsKey("smpp_messageinhandling") && smppOptions["smpp_messageinhandling"] != null)
                    {
                        try
                        {
                            if (((string)smppOptions["smpp_messageinhandling"]).ToLowerInvariant() == "deliver_sm")
                            { messageInHandling = PluginData.MessageInHandlingType.Deliver_SM; }
                            if (((string)smppOptions["smpp_messageinhandling"]).ToLowerInvariant() == "deliver_sm_usepayloadtlv")
                            { messageInHandling = PluginData.MessageInHandlingType.Deliver_SM_UsePayloadTlv; }
                            if (((string)smppOptions["smpp_messageinhandling"]).ToLowerInvariant() == "data_sm")
                            { messageInHandling = PluginData.MessageInHandlingType.Data_SM; }
                        }
                        catch
                        { }
                    }

                    // 0 is kept and means no window limit. A negative value becomes 1.
                    if (smppOptions.ContainsKey("smpp_clientasyncwindowsize") && smppOptions["smpp_clientasyncwindowsize"] != null)
                    {
                        try
                        {
                            clientAsyncWindowSize = Convert.ToInt32((string)smppOptions["smpp_clientasyncwindowsize"]);
                            if (clientAsyncWindowSize < 0)
                            { clientAsyncWindowSize = 1; }
                        }
                        catch
                        { }
                    }

                    // Any non-zero number enables receipt TLVs and 0 disables them.
                    if (smppOptions.ContainsKey("smpp_includetlvparameters") && smppOptions["smpp_includetlvparameters"] != null)
                    {
                        try
                        { includeTLVParameters = (Convert.ToInt32((string)smppOptions["smpp_includetlvparameters"]) != 0); }
                        catch
                        { }
                    }
                }

                // Runs whether or not validation succeeded, and replaces any error code with 13.
                // With a limit of 2 and a stored count of 2 for the user, the bind is rejected.
                if (maxUserIdConnections != 0 && GetUserIdConnectionCount(connection.userId) >= maxUserIdConnections)
                {
                    connection.userValidated = false;
                    errorCode = "13";
                }

                // The response type mirrors the bind type. Acceptance sets the matching connection
                // type. Rejection resets it to None, so later requests get the status-4 replies in
                // HandleSmppPacket.
                if (smppResponseRecord.commandId == SMPP.BindTransceiver)
                {
                    if (connection.userValidated)
                    {
                        smppPacket = smpp.GetBindTransceiverResponsePacket(smppResponseRecord.sequenceNumber, Weldador.SMPP.Ok, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.Transceiver;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Transceiver bind request accepted"); }
                    }
                    else
                    {
                        // A non-numeric error code from the validator falls back to 13.
                        try
                        { errorCodeNumber = Convert.ToInt64(errorCode); }
                        catch
                        { errorCodeNumber = 13; }

                        smppPacket = smpp.GetBindTransceiverResponsePacket(smppResponseRecord.sequenceNumber, errorCodeNumber, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.None;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Transceiver bind request rejected"); }
                    }
                    this.SendPacket(smppPacket);
                }
                else if (smppResponseRecord.commandId == SMPP.BindTransmitter)
                {
                    if (connection.userValidated)
                    {
                        smppPacket = smpp.GetBindTransmitterResponsePacket(smppResponseRecord.sequenceNumber, Weldador.SMPP.Ok, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.Transmitter;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Transmitter bind request accepted"); }
                    }
                    else
                    {
                        try
                        { errorCodeNumber = Convert.ToInt64(errorCode); }
                        catch
                        { errorCodeNumber = 13; }

                        smppPacket = smpp.GetBindTransmitterResponsePacket(smppResponseRecord.sequenceNumber, errorCodeNumber, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.None;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Transmitter bind request rejected"); }
                    }
                    this.SendPacket(smppPacket);
                }
                else if (smppResponseRecord.commandId == SMPP.BindReceiver)
                {
                    if (connection.userValidated)
                    {
                        smppPacket = smpp.GetBindReceiverResponsePacket(smppResponseRecord.sequenceNumber, Weldador.SMPP.Ok, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.Receiver;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Receiver bind request accepted"); }
                    }
                    else
                    {
                        try
                        { errorCodeNumber = Convert.ToInt64(errorCode); }
                        catch
                        { errorCodeNumber = 13; }

                        smppPacket = smpp.GetBindReceiverResponsePacket(smppResponseRecord.sequenceNumber, errorCodeNumber, connectorInfo.systemId);
                        connection.smppConnectionType = SmppConnectionType.None;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "Receiver bind request rejected"); }
                    }
                    this.SendPacket(smppPacket);
                }

                // A rejected bind asks the host to close the connection once the response is out.
                // An accepted bind clears any close request already pending.
                shouldCloseConnection = (!connection.userValidated) ? true : false;

                return (connection.userValidated);
            }

            return (false);
        }

        /// <summary>
        /// Acknowledges the unbind before flagging the close. The socket itself is closed later,
        /// when the host sees ShouldCloseConnection and calls CloseConnection.
        /// </summary>
        private void HandleUnbindRequest(Weldador.SMPP.SmppDeliverRecord smppResponseRecord)
        {
            byte[] smppPacket = smpp.GetUnbindResponsePacket(smppResponseRecord.sequenceNumber);
            SendPacket(smppPacket);
            shouldCloseConnection = true;
        } 
        #endregion

        #region submit/deliver sm
        /// <summary>
        /// Turns one submit_sm or data_sm into a MessageOutInfo. It applies multipart reassembly,
        /// the message_out HTTP callback and the whitelist, queues an accepted message for the
        /// host, and answers with the assigned message id and a status. The response is sent before
        /// any failure receipts are queued for earlier parts.
        /// </summary>
        private void HandleSubmitSm(Weldador.SMPP.SmppDeliverRecord smppResponseRecord)
        {
            byte[] smppPacket;
            Weldador.PluginThread.MessageOutInfo messageOut;
            bool messageOutPosted = false;
            Weldador.SMPP.SmppDeliverRecord postMessageOut = smppResponseRecord;
            string messageId;
            string receiptMessageId;
            // Sent when posting fails and the message's own error code cannot be parsed as a
            // number.
            long smppErrorCode = 69;
            string[] seperatedMessageOutIdList;
            MessageOutDatabaseThread.MessageOutReceiptRecord messageOutReceiptRecord;
            byte registeredDelivery;
            bool createDeliveryReceipt = true;
            int pos;
            string receiptMessageOutId = "";
            List<MessageOutDatabaseThread.MessageOutReceiptRecord> failedReceiptRecordList;

            // The throttle is checked before anything else, so a throttled submission gets no
            // message id and is not posted. It still counts toward throttleCounter.
            if (maxMessagesPerMinute > 0 && ThrottleMessage())
            {
                if (smppResponseRecord.commandId == Weldador.SMPP.DataSm)
                { smppPacket = smpp.GetDataSmResponsePacket(smppResponseRecord.sequenceNumber, Weldador.SMPP.RejThrottled, "", ""); }
                else
                { smppPacket = smpp.GetSubmitSmResponsePacket(smppResponseRecord.sequenceNumber, Weldador.SMPP.RejThrottled, ""); }
                SendPacket(smppPacket);
                return;
            }

            if (this.connection != null)
            {
                // Each part of a multipart submission gets its own id, which goes back in that
                // part's response.
                messageId = GetNextMessageId(messageIdFormat);
                receiptMessageId = messageId;

                // Receipts carry the id in decimal. A hexadecimal id "1A" gives the receipt id
                // "26"; for other formats the two ids are the same.
                if (messageIdFormat == PluginData.MessageIdFormatType.Hexadecimal)
                {
                    try
                    {
                        long messageIdDecimal = Convert.ToInt64(messageId, 16);
                        receiptMessageId = messageIdDecimal.ToString();
                    }
                    catch { }
                }
                // Stored on the record so that a buffered part keeps its receipt id for
                // SendIncompleteMessageParts and for the failure-receipt loop below.
                smppResponseRecord.receiptMessageId = receiptMessageId;

                messageOut = new Weldador.PluginThread.MessageOutInfo();
                // The destination is rewritten through the connector's number template.
                messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(connectorInfo.numberTemplate, smppResponseRecord.destinationAddress);
                // With overrideDefaultFrom, the client's source address is used unless it is
                // blank. Otherwise the connector's default sender is always used.
                if (connectorInfo.overrideDefaultFrom)
                {
                    messageOut.from = smppResponseRecord.sourceAddress;
                    if (messageOut.from.Trim() == "")
                    { messageOut.from = connectorInfo.defaultFrom; }
                }
                else
                { messageOut.from = connectorInfo.defaultFrom; }
                // userInfo has the form "registeredDelivery:receiptId", for example "1:26". This
                // is how later receipt handling learns whether and under which id to report.
                messageOut.userInfo = smppResponseRecord.registeredDelivery.ToString() + ":" + receiptMessageId;
                messageOut.priority = connectorInfo.defaultPriority;
                messageOut.userId = connection.userId;
                messageOut.sessionCount = ++messageOutSessionCount;
                messageOut.validityPeriod = smppResponseRecord.validityPeriod;
                messageOut.tlvList = smppResponseRecord.tlvList.ToString();

                // The PDU and binary modes forward the data without reassembly. postMessageOut
                // stays equal to the record, so each part is posted as it arrives.
                if (messageOutHandling == PluginData.MessageOutHandlingType.SMPP_PDU)
                {
                    messageOut.messageType = "smpp.pdu";
                    messageOut.message = smppResponseRecord.packet;
                }
                else if (messageOutHandling == PluginData.MessageOutHandlingType.Binary)
                {
                    messageOut.messageType = "sms.binary";
                    messageOut.message = smppResponseRecord.binaryMessage;
                }
                else
                {
                    messageOut.message = smppResponseRecord.message;
                    messageOut.messageType = smppResponseRecord.messageType;

                    // postMessageOut is the same object as smppResponseRecord here, so this writes
                    // the "rd:id" text onto the record. CombineMultipartMessage later joins these
                    // texts into a list such as "1:26,1:27".
                    postMessageOut.messageId = messageOut.userInfo;

                    // A single-part message first flushes any parts left over from an unfinished
                    // multipart message, then is posted on its own.
                    if (smppResponseRecord.concatTotalMessageParts == 1)
                    {
                        SendIncompleteMessageParts();
                        messageOut.userInfo = smppResponseRecord.registeredDelivery.ToString() + ":" + receiptMessageId;
                    }
                    else if (smppResponseRecord.concatTotalMessageParts > 1)
                    {
                        // Returns null until the last part arrives. Then the combined text and the
                        // joined "rd:id" list replace this part's own values.
                        postMessageOut = GetMultipartMessage(smppResponseRecord);
                        if (postMessageOut != null)
                        {
                            messageOut.userInfo = postMessageOut.messageId;
                            messageOut.message = postMessageOut.message;
                        }
                    }
                    else if (messagePartList.Count > 0)
                    {
                        SendIncompleteMessageParts();
                    }
                }

                // null means the part was only buffered. It is answered with status 0 and nothing
                // is posted yet.
                if (postMessageOut != null)
                {
                    // Accepted without a callback unless callbacks are switched on for the
                    // connector, globally, and for message_out posting. All three must be on for
                    // the callback to run.
                    messageOutPosted = !connectorInfo.enableHttpCallBacks || !ThreadBase.GlobalOptions.httpCallbacksEnabled || !ThreadBase.GlobalOptions.httpCallBacksPostMessageOut;

                    if (!messageOutPosted)
                    {
                        // The callback decides acceptance. httpCallBacksMessageOutResponse is
                        // passed through to it, and the event text below uses the same option to
                        // report whether a failing callback accepted or blocked the message.
                        messageOutPosted = httpCallback.SendMessageOutCallback(moduleName, messageOut, connection.ipNumber, ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse, true);

                        if (traceLogEnabled && messageOut.httpCallbackInfo != "")
                        {
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.NewLine, "");
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    action: " + (messageOutPosted ? "message accepted" : "message blocked"));
                        }

                        if (messageOut.httpCallbackException != null)
                        {
                            string errorMessage = "HTTP callback 'message_out' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
                            PostEventLog(DateTime.Now, ThreadBase.EventError, errorMessage, messageOut.httpCallbackException.ToString());
                            if (traceLogEnabled)
                            { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, ("    exception: " + errorMessage + " " + messageOut.httpCallbackException.Message)); }
                        }
                    }

                    // The whitelist applies only when the connector has one. A refused destination
                    // gets error code 11 and a warning event.
                    if (messageOutPosted && connectorInfo.numberWhitelist.Length > 0)
                    {
                        messageOutPosted = BlackWhiteList.CheckWhiteList(messageOut.to, connectorInfo.numberWhitelist);
                        if (!messageOutPosted)
                        {
                            messageOut.errorCode = "11";
                            PostEventLog(DateTime.Now, ThreadBase.EventWarning, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                            if (traceLogEnabled)
                            { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to)); }
                        }
                    }

                    if (messageOutPosted)
                    {
                        smppErrorCode = 0;
                        PostMessageOut(messageOut);
                    }
                    else
                    {
                        // If the message's error code is not numeric, the initial 69 is kept.
                        try
                        { smppErrorCode = Convert.ToInt32(messageOut.errorCode); }
                        catch { }
                    }
                }
                else
                { smppErrorCode = 0; }

                // The data_sm response also carries the error text. Both response types return the
                // id assigned above, even when the message was refused.
                if (smppResponseRecord.commandId == Weldador.SMPP.DataSm)
                { smppPacket = smpp.GetDataSmResponsePacket(smppResponseRecord.sequenceNumber, smppErrorCode, messageOut.errorText, messageId); }
                else
                { smppPacket = smpp.GetSubmitSmResponsePacket(smppResponseRecord.sequenceNumber, smppErrorCode, messageId); }

                SendPacket(smppPacket);

                // Earlier parts of a refused multipart message were answered with status 0 while
                // buffered, so the client holds ids for a message that was then not posted. A
                // receipt with status code 301 and the error is queued for each of those parts
                // that asked for one. The part answered now is skipped because its response
                // already carried the error.
                if (postMessageOut != null && postMessageOut.concatTotalMessageParts > 1 && !messageOutPosted)
                {
                    seperatedMessageOutIdList = postMessageOut.messageId.Split(',');
                    failedReceiptRecordList = new List<MessageOutDatabaseThread.MessageOutReceiptRecord>();
                    foreach (string messageOutIdSet in seperatedMessageOutIdList)
                    {
                        pos = messageOutIdSet.IndexOf(':');
                        if (pos > 0)
                        {
                            try
                            {
                                // In SMPP the low two bits of registered_delivery request a
                                // delivery receipt. If both are 0, no receipt is queued for that
                                // part.
                                registeredDelivery = Convert.ToByte(messageOutIdSet.Substring(0, pos));
                                createDeliveryReceipt = (registeredDelivery & 3) != 0;
                            }
                            catch { }
                            receiptMessageOutId = messageOutIdSet.Substring(pos + 1);
                        }
                        if (createDeliveryReceipt && receiptMessageOutId != smppResponseRecord.receiptMessageId)
                        {
                            messageOutReceiptRecord = new MessageOutDatabaseThread.MessageOutReceiptRecord();
                            messageOutReceiptRecord.userId = connection.userId;
                            messageOutReceiptRecord.messageId = receiptMessageOutId;
                            messageOutReceiptRecord.from = smppResponseRecord.sourceAddress;
                            messageOutReceiptRecord.to = smppResponseRecord.destinationAddress;
                            messageOutReceiptRecord.message = "";
                            messageOutReceiptRecord.statusCode = "301";
                            messageOutReceiptRecord.errorCode = smppErrorCode.ToString();
                            // Falls back to a fixed rejection text when the callback supplied
                            // none.
                            messageOutReceiptRecord.errorText = (messageOut.errorText != "") ? messageOut.errorText : "ESME_RSUBMITFAIL: the message is rejected.";
                            failedReceiptRecordList.Add(messageOutReceiptRecord);
                        }
                    }
                    messageOutDatabaseThread.AddMessageOutReceiptList(failedReceiptRecordList);
                }
                // The callback can ask to drop the client. The close happens after the response
                // has been sent.
                if (messageOut.closeConnection)
                { CloseConnection(); }
            }
        }
        #endregion

        #region throttle messages
        /// <summary>
        /// Allows, on average, maxMessagesPerMinute per minute over a sliding pair of minutes. A
        /// minute may use what the previous active minute left unused. Example with a limit of 100:
        /// after 120 messages in one minute, the next minute passes 80 and throttles from the 81st.
        /// The first message of a new minute is never throttled.
        /// </summary>
        private bool ThrottleMessage()
        {
            bool ret = false;
            string currentTimestamp = DateTime.Now.ToString("yyyyMMddHHmm");
            if (currentTimestamp != throttleTimestamp)
            {
                throttleTimestamp = currentTimestamp;
                throttleCountPreviousMinute = throttleCounter;
                throttleCounter = 1;
            }
            else
            {
                throttleCounter++;
                // The counter includes throttled messages too, so a client that keeps sending
                // stays throttled for the rest of the minute.
                if ((throttleCounter + throttleCountPreviousMinute) > (2 * maxMessagesPerMinute))
                { ret = true; }
            }
            return (ret);
        }
        #endregion

        #region send/receive packets
        /// <summary>
        /// Writes a complete PDU and traces it. A connected plain socket is preferred, otherwise
        /// the SslStream is used. Failures are only traced. Nothing is retried here; unacknowledged
        /// deliveries are resent by the timeout scans.
        /// </summary>
        private void SendPacket(byte[] data)
        {
            string packet;

            if (connection != null && connection.socket != null && connection.socket.Connected)
            {
                try
                {
                    connection.socket.Send(data, data.Length, SocketFlags.None);
                    if (traceLogEnabled)
                    {
                        packet = Weldador.SMPP.EncodeByteArrayToHexString(data);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.Send, packet);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, smpp.GetPacketDescription(packet));
                    }
                }
                catch (Exception ex)
                {
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, ex.Message); }
                }
            }
            else if (connection != null && connection.sslStream != null)
            {
                try
                {
                    connection.sslStream.Write(data);
                    if (traceLogEnabled)
                    {
                        packet = Weldador.SMPP.EncodeByteArrayToHexString(data);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.Send, packet);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, smpp.GetPacketDescription(packet));
                    }
                }
                catch (Exception ex)
                {
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, ex.Message); }
                }
            }
        }
        #endregion

        #region validate user
        /// <summary>
        /// Checks the password with the method selected by the connector's password list type and
        /// returns the result. On failure, errorCode and errorText explain the rejection to the
        /// bind response. The user id is passed by reference, so a validator may normalise it. Any
        /// type not handled here always fails.
        /// </summary>
        private bool ValidateUser(ClientInfo smppConnection, string password, string ipNumber, ref string errorCode, ref string errorText, Hashtable smppOptions)
        {
            bool ret = false;
            string transactionResult = "";
            string callbackQuery = "";
            string callbackResult = "";
            // Starts at 14, so every failure path without a more specific code reports that value.
            errorCode = "14";

            if (connectorInfo.passwordListType == PasswordListType.WebConnectorAdmin)
            {
                // In admin mode only the literal user id "admin" can bind, and its password is
                // checked against the admin hash.
                if (smppConnection.userId == "admin" && this.userAuthentication.ValidateUser(ref smppConnection.userId, password))
                {
                    errorCode = null;
                    errorText = null;
                    ret = true;
                }
            }
            else if (connectorInfo.passwordListType == PasswordListType.HTTPCallback)
            {
                // The callback may rename the user, set the error code and text, and fill
                // smppOptions. Its query and result are traced when it produced a transaction
                // result.
                if (this.httpCallback.ValidateUser(moduleName, ref smppConnection.userId, password, ipNumber, ref transactionResult, ref callbackQuery, ref callbackResult, ref errorCode, ref errorText, smppOptions))
                {
                    errorCode = null;
                    errorText = null;
                    ret = true;
                }
                if (traceLogEnabled && transactionResult != "")
                {
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, transactionResult);
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    query: " + callbackQuery);
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    result:" + callbackResult);
                }
            }
            else if (connectorInfo.passwordListType == PasswordListType.WebConnector)
            {
                if (userAuthentication.ValidateUser(ref smppConnection.userId, password))
                {
                    errorCode = null;
                    errorText = null;
                    ret = true;
                }
            }

            // Also stored on the connection here. HandleBindRequest assigns the same result again.
            smppConnection.userValidated = ret;

            return (ret);
        }
        #endregion

        #region combine multipart messages
        /// <summary>
        /// Adds a part to messagePartList and returns the combined message once the count of
        /// buffered parts reaches the declared total. Otherwise it returns null. A part with a new
        /// destination-plus-reference first flushes the old parts as separate messages.
        /// </summary>
        private Weldador.SMPP.SmppDeliverRecord GetMultipartMessage(Weldador.SMPP.SmppDeliverRecord messageOutPart)
        {
            Weldador.SMPP.SmppDeliverRecord multipartMessage = null;
            Weldador.SMPP.SmppDeliverRecord messagePart;
            // The key concatenates the destination and the concatenation reference. Destination
            // "100" with reference 5 gives "1005".
            string newReference = messageOutPart.destinationAddress + messageOutPart.concatMessageReference;

            if (messagePartList.Count > 0)
            {
                messagePart = (Weldador.SMPP.SmppDeliverRecord)messagePartList[0];
                string reference = messagePart.destinationAddress + messagePart.concatMessageReference;
                if (newReference != reference)
                { SendIncompleteMessageParts(); }
            }
            messagePartList.Add(messageOutPart);

            // Completion is judged by count alone; CombineMultipartMessage then checks the part
            // numbers. If it finds a gap it returns null and leaves the parts in the list, and
            // they are flushed at once. Nothing stays buffered once the final count is reached.
            if (messageOutPart.concatTotalMessageParts == messagePartList.Count)
            {
                multipartMessage = CombineMultipartMessage();
                if (messagePartList.Count > 0)
                { SendIncompleteMessageParts(); }
            }

            return (multipartMessage);
        }

        /// <summary>
        /// Posts every buffered part as an independent message. Each one goes through the same
        /// callback and whitelist checks as a normal submission, and the list is then emptied. A
        /// close requested by any callback is carried out only after all parts are handled and the
        /// list is cleared.
        /// </summary>
        private void SendIncompleteMessageParts()
        {
            Weldador.PluginThread.MessageOutInfo messageOut;
            bool messageValid;
            bool closeConnection = false;

            foreach (Weldador.SMPP.SmppDeliverRecord messageOutPart in messagePartList)
            {
                messageOut = new Weldador.PluginThread.MessageOutInfo();
                messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(connectorInfo.numberTemplate, messageOutPart.destinationAddress);
                messageOut.from = messageOutPart.sourceAddress;
                // Each part keeps its own registered_delivery and receipt id, matching the id
                // already returned in that part's response.
                messageOut.userInfo = messageOutPart.registeredDelivery + ":" + messageOutPart.receiptMessageId;
                messageOut.priority = connectorInfo.defaultPriority;
                messageOut.userId = connection.userId;
                messageOut.message = messageOutPart.message;
                messageOut.messageType = messageOutPart.messageType;
                messageOut.validityPeriod = messageOutPart.validityPeriod;

                // The same three switches as in HandleSubmitSm decide whether the callback runs.
                messageValid = !connectorInfo.enableHttpCallBacks || !ThreadBase.GlobalOptions.httpCallbacksEnabled || !ThreadBase.GlobalOptions.httpCallBacksPostMessageOut;
                if (!messageValid)
                {
                    messageValid = httpCallback.SendMessageOutCallback(moduleName, messageOut, connection.ipNumber, ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse, true);

                    if (traceLogEnabled && messageOut.httpCallbackInfo != "")
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.NewLine, "");
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    action:    " + (messageValid ? "message accepted" : "message blocked"));
                    }

                    if (messageOut.httpCallbackException != null)
                    {
                        string errorMessage = "HTTP callback 'message_out' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
                        PostEventLog(DateTime.Now, ThreadBase.EventError, errorMessage, messageOut.httpCallbackException.ToString());
                        if (traceLogEnabled)
                        { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, ("    exception: " + errorMessage + " " + messageOut.httpCallbackException.Message)); }
                    }
                }

                if (messageValid && connectorInfo.numberWhitelist.Length > 0)
                {
                    messageValid = BlackWhiteList.CheckWhiteList(messageOut.to, connectorInfo.numberWhitelist);
                    if (!messageValid)
                    {
                        messageOut.errorCode = "11";
                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                        if (traceLogEnabled)
                        { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to)); }
                    }
                }

                // Parts that fail the callback or the whitelist are dropped without a receipt.
                // Their submit responses were already sent with status 0.
                if (messageValid)
                { PostMessageOut(messageOut); }
                if (messageOut.closeConnection)
                { closeConnection = true; }
            }

            // The event line is written only when the list was not empty; SaveTraceLogLine itself
            // also checks traceLogEnabled.
            if (messagePartList.Count > 0)
            { SaveEventTraceLogLine(DateTime.Now, string.Format("Incomplete multipart message received from SMPP client, {0} message part(s) handled as separate message(s).", messagePartList.Count)); }
            messagePartList.Clear();

            if (closeConnection)
            { CloseConnection(); }
        }

        /// <summary>
        /// Rebuilds the text by part number from 1 to the number of buffered parts, whatever order
        /// they arrived in: parts 2, 1, 3 join as text1+text2+text3. If any number in that range is
        /// missing it returns null and keeps the list. If two parts share a number, both texts are
        /// appended.
        /// </summary>
        private Weldador.SMPP.SmppDeliverRecord CombineMultipartMessage()
        {
            Weldador.SMPP.SmppDeliverRecord ret = null;
            bool partfound = false;
            bool isComplete = false;
            string message = "";
            string messageId = "";

            if (messagePartList.Count > 0)
            {
                isComplete = true;
                for (int partsProcessed = 1; partsProcessed < (messagePartList.Count + 1); partsProcessed++)
                {
                    partfound = false;
                    foreach (Weldador.SMPP.SmppDeliverRecord messagePart in messagePartList)
                    {
                        if (messagePart.concatMessagePart == partsProcessed)
                        {
                            partfound = true;
                            message += messagePart.message;
                            // The "rd:id" entries are joined in part-number order with commas, for
                            // example "1:26,1:27,1:28".
                            if (messageId != "")
                            { messageId += ","; }
                            messageId += messagePart.messageId;
                        }
                    }
                    if (!partfound)
                    { isComplete = false; }
                }

                if (isComplete)
                {
                    // The first element in arrival order carries the result. Its message and id
                    // list are overwritten, and its other fields are kept.
                    ret = (Weldador.SMPP.SmppDeliverRecord)messagePartList[0];
                    ret.message = message;
                    ret.messageId = messageId;
                    messagePartList.Clear();
                }
            }
            return (ret);
        }
        #endregion

        #region handle pending packets
        /// <summary>
        /// Runs from TimerTick for bound receivers and transceivers only. It polls or issues the
        /// asynchronous database fetches for receipts and incoming messages, then sends queued
        /// items while the window allows. Each stage has its own try block, so a failure in one
        /// does not stop the others. Finally it sets connection.isBusy.
        /// </summary>
        private void HandlePendingSmppPackets()
        {
            List<MessageInDatabaseThread.MessageInRecord> messageInRecordList;

            if (connection != null && connection.userValidated)
            {
                if (connection.smppConnectionType == SmppConnectionType.Transceiver || connection.smppConnectionType == SmppConnectionType.Receiver)
                {
                    try
                    {
                        // Two-step fetch: one tick issues a request under a new GUID, and later
                        // ticks poll for it. A null result means the answer is not ready yet, so
                        // the id is kept and polling goes on.
                        if (requestMessageOutReceiptListId != null)
                        {
                            List<MessageOutDatabaseThread.MessageOutReceiptRecord> pendingMessageOutReceiptRecordList = messageOutDatabaseThread.GetMessageOutReceiptList(requestMessageOutReceiptListId);

                            if (pendingMessageOutReceiptRecordList != null)
                            {
                                foreach (MessageOutDatabaseThread.MessageOutReceiptRecord pendingMessageOutReceiptRecord in pendingMessageOutReceiptRecordList)
                                { queuedReceiptSmppPacketList.Add(pendingMessageOutReceiptRecord); }
                                requestMessageOutReceiptListId = null;
                            }
                        }
                        else if (!ShouldCloseConnection && queuedReceiptSmppPacketList.Count < (2 * connectorInfo.maximumBatchSize))
                        {
                            requestMessageOutReceiptListId = Guid.NewGuid().ToString();
                            messageOutDatabaseThread.RequestMessageOutReceiptList(connection.userId, connectorInfo.maximumBatchSize, requestMessageOutReceiptListId);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    }

                    try
                    {
                        if (requestMessageInListId != null)
                        {
                            messageInRecordList = messageInDatabaseThread.GetMessageInList(requestMessageInListId);

                            if (messageInRecordList != null)
                            {
                                foreach (MessageInDatabaseThread.MessageInRecord messageInRecord in messageInRecordList)
                                { queuedMessageInSmppPacketList.Add(messageInRecord); }
                                requestMessageInListId = null;
                            }
                        }
                        else if (!ShouldCloseConnection && queuedMessageInSmppPacketList.Count < (2 * connectorInfo.maximumBatchSize))
                        {
                            requestMessageInListId = Guid.NewGuid().ToString();
                            messageInDatabaseThread.RequestMessageInList(connection.userId, connectorInfo.maximumBatchSize, requestMessageInListId);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    }

                    try
                    {
                        if (queuedReceiptSmppPacketList.Count > 0)
                        {
                            // With a window of 10 and 10 unacknowledged receipts nothing is sent
                            // until a response or a give-up frees a slot. A window of 0 never
                            // blocks.
                            if (pendingReceiptPacketList.Count < clientAsyncWindowSize || clientAsyncWindowSize == 0)
                            { SendNextReceiptPacketList(); }
                        }
                    }
                    catch (Exception exception)
                    {
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    }

                    try
                    {
                        // Also runs when the queue is empty but a multipart incoming message is
                        // still partly unsent.
                        if (queuedMessageInSmppPacketList.Count > 0 || pendingMessageInPduList != null)
                        {
                            if (pendingMessageInPacketList.Count < clientAsyncWindowSize || clientAsyncWindowSize == 0)
                            { SendNextMessageInPacketList(); }
                        }
                    }
                    catch (Exception exception)
                    {
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    }
                }
            }

            // isBusy is true while anything is queued or awaiting acknowledgement, so the host can
            // see whether this connection still has delivery work.
            connection.isBusy = (queuedReceiptSmppPacketList.Count > 0
                || queuedMessageInSmppPacketList.Count > 0
                || pendingReceiptPacketList.Count > 0
                || pendingMessageInPacketList.Count > 0);
        }

        /// <summary>
        /// Encodes one incoming message or receipt as a list of deliver PDUs. Raw "smpp.pdu" text
        /// is re-encoded, "sms.binary" is split into comma fields, and other types are re-detected
        /// as text or Unicode and split into concatenated parts when needed.
        /// </summary>
        private ArrayList GetSmsDeliverPduList(string from, string to, string message, string messageType, bool isReceipt, Weldador.SMPP.TLVList tlvList)
        {
            ArrayList ret = new ArrayList();
            byte tempMwi = 0;
            int concatenationId = 0;

            // Any negotiated version other than 3.4 unlocks data_sm delivery and payload TLVs. A
            // 3.4 client always gets plain deliver_sm without these.
            bool isSmpp50 = (smpp.SmppProtocolVersion != Weldador.SMPP.SMPPVersion.SMPP34);
            bool forwardAsDataSm = isSmpp50 && (messageInHandling == MessageInHandlingType.Data_SM);
            bool addTlv = isSmpp50 && (messageInHandling != MessageInHandlingType.Deliver_SM);

            if (messageType == "smpp.pdu")
            {
                ret = smpp.EncodeSmppPacketDeliverSmPdu(message);

            }
            else if (messageType == "sms.binary")
            {
                // Comma fields are mapped by count. The last field always goes in the first
                // argument and the one before it in the second. With four fields, field 0 is the
                // third argument and field 1 the fourth. With five, fields 0, 2 and 1 fill the
                // third to fifth arguments. Any other count encodes an empty message.
                string[] messageText = message.Split(',');
                if (messageText.Length == 1)
                { ret = smpp.EncodeDataDeliverSmPdu(messageText[0].Trim(), "", null, null, null, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
                else if (messageText.Length == 2)
                { ret = smpp.EncodeDataDeliverSmPdu(messageText[1].Trim(), messageText[0].Trim(), null, null, null, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
                else if (messageText.Length == 3)
                { ret = smpp.EncodeDataDeliverSmPdu(messageText[2].Trim(), messageText[1].Trim(), messageText[0].Trim(), null, null, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
                else if (messageText.Length == 4)
                { ret = smpp.EncodeDataDeliverSmPdu(messageText[3].Trim(), messageText[2].Trim(), messageText[0].Trim(), messageText[1].Trim(), null, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
                else if (messageText.Length == 5)
                { ret = smpp.EncodeDataDeliverSmPdu(messageText[4].Trim(), messageText[3].Trim(), messageText[0].Trim(), messageText[2].Trim(), messageText[1].Trim(), to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
                else
                { ret = smpp.EncodeDataDeliverSmPdu("", "", null, null, null, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, true, false, addTlv, forwardAsDataSm, tlvList); }
             }
            else
            {
                // The passed type is replaced by one detected from the text itself, so receipts,
                // which pass an empty type, end up here.
                messageType = Weldador.SMPP.GetMessageType(message);

                // Only multipart text draws a concatenation id, so single-part deliveries do not
                // use up the shared sequence.
                if (Weldador.SMPP.IsMultipartMessage(message))
                { concatenationId = GetNextConcatenationId(use16BitConcatenationId); }

                // Unicode text uses its own encoder. The isReceipt flag only reaches the
                // plain-text encoder.
                if (messageType == "sms.unicode")
                { ret = smpp.EncodeUnicodeDeliverSmList(ref message, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, ref concatenationId, int.MaxValue, false, false, addTlv, forwardAsDataSm, tlvList); }
                else
                { ret = smpp.EncodeTextDeliverSmList(ref message, to, from, Weldador.SMPP.AddressType.International, ref tempMwi, ref concatenationId, int.MaxValue, isReceipt, false, false, addTlv, forwardAsDataSm, tlvList); }
            }

            return ret;
        }

        /// <summary>
        /// Routes a client response to the table that holds its sequence number. The receipt table
        /// is checked first, and an unknown sequence number is ignored.
        /// </summary>
        private void RemoveHandledSMPPPacket(long sequenceNumber, long responseStatus)
        {
            if (pendingReceiptPacketList.ContainsKey(sequenceNumber))
            { RemoveHandledReceiptPacket(sequenceNumber, responseStatus); }
            else if (pendingMessageInPacketList.ContainsKey(sequenceNumber))
            { RemoveHandledMessageInPacket(sequenceNumber, responseStatus); }
        }

        /// <summary>
        /// Sends PDUs of incoming messages until the queue is empty or the window is full. When the
        /// window fills in the middle of a multipart message, the remaining parts wait in
        /// pendingMessageInPduList for the next call.
        /// </summary>
        private void SendNextMessageInPacketList()
        { 
            while ((queuedMessageInSmppPacketList.Count > 0 || pendingMessageInPduList != null)
                && (pendingMessageInPacketList.Count < clientAsyncWindowSize || clientAsyncWindowSize == 0))
            {
                try
                {
                    // Starts a new message only when none is in progress or the current list is
                    // used up. It dequeues the record and encodes all its parts at once.
                    if (pendingMessageInPduList == null || pendingMessageInPduIndex >= pendingMessageInPduList.Count)
                    {
                        messageInInfo = new MessageInInfo();
                        messageInInfo.messageInRecord = (MessageInDatabaseThread.MessageInRecord)queuedMessageInSmppPacketList[0];
                        queuedMessageInSmppPacketList.RemoveAt(0);
                        // Incoming messages are encoded as non-receipts and without extra TLVs.
                        pendingMessageInPduList = GetSmsDeliverPduList(messageInInfo.messageInRecord.from, messageInInfo.messageInRecord.to, messageInInfo.messageInRecord.message, messageInInfo.messageInRecord.messageType, false, null);
                        pendingMessageInPduIndex = 0;
                    }

                    if (pendingMessageInPduList != null && pendingMessageInPduIndex < pendingMessageInPduList.Count)
                    {
                        messageInInfo.pdu = (Weldador.SMPP.Pdu)pendingMessageInPduList[pendingMessageInPduIndex];
                        SendPacket(messageInInfo.pdu.packet);
                        // A sequence number that is already tracked is not added again, but the
                        // PDU is still sent.
                        if (!pendingMessageInPacketList.ContainsKey(messageInInfo.pdu.sequenceNumber))
                        {
                            // Each part has its own entry with the message's record id, so a
                            // resend repeats that part.
                            pendingMessageInPacketList.Add(messageInInfo.pdu.sequenceNumber, new MessageInDatabaseThread.MessageInRecord());
                            pendingMessageInPacketList[messageInInfo.pdu.sequenceNumber].recordId = messageInInfo.messageInRecord.recordId;
                            pendingMessageInPacketList[messageInInfo.pdu.sequenceNumber].lastSubmitTime = DateTime.Now;
                            pendingMessageInPacketList[messageInInfo.pdu.sequenceNumber].pduPacket = new byte[messageInInfo.pdu.packet.Length];
                            messageInInfo.pdu.packet.CopyTo(pendingMessageInPacketList[messageInInfo.pdu.sequenceNumber].pduPacket, 0);
                        }
                        // Advanced once for each PDU sent, alongside the sequence numbers the
                        // codec puts into the PDUs.
                        connection.lastSquenceNumber = Weldador.SMPP.GetNextSequenceNumber(connection.lastSquenceNumber);
                        pendingMessageInPduIndex++;
                        // Clearing the list after its last part makes the next iteration take a
                        // new record from the queue.
                        if (pendingMessageInPduIndex >= pendingMessageInPduList.Count)
                        { pendingMessageInPduList = null; }
                    }
                    else
                    { pendingMessageInPduList = null; }
                }
                catch (Exception exception)
                {
                    // On failure the database record is removed, so that message is dropped rather
                    // than retried, and any unsent parts are discarded.
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    messageInDatabaseThread.RemoveMessageIn(messageInInfo.messageInRecord.recordId);
                    pendingMessageInPduList = null;
                }
            }
        }

        /// <summary>
        /// Example: record 7 sent as PDUs 10, 11 and 12. Acks for 10 and 11 keep the record because
        /// 12 is still pending, and the ack for 12 deletes it. If 11 fails instead, 12 is marked -1
        /// and record 7 stays in the database.
        /// </summary>
        private void RemoveHandledMessageInPacket(long sequenceNumber, long responseStatus)
        {
            if (pendingMessageInPacketList.ContainsKey(sequenceNumber))
            {
                // The record goes once the last part of its message is acknowledged. A failed
                // part keeps it for a later resend: its unsent parts are dropped, and its pending
                // parts no longer count for it.
                MessageInDatabaseThread.MessageInRecord handledPart = pendingMessageInPacketList[sequenceNumber];
                long recordId = handledPart.recordId;
                // A message still being sent counts as having parts left, so acknowledging its
                // early parts never deletes the record.
                bool partsLeft = pendingMessageInPduList != null && messageInInfo.messageInRecord.recordId == recordId;
                if (partsLeft && responseStatus != Weldador.SMPP.Ok)
                { pendingMessageInPduList = null; }
                foreach (MessageInDatabaseThread.MessageInRecord part in pendingMessageInPacketList.Values)
                {
                    if (part != handledPart && part.recordId == recordId)
                    {
                        partsLeft = true;
                        if (responseStatus != Weldador.SMPP.Ok)
                        { part.recordId = -1; }
                    }
                }
                // -1 marks a part detached after a sibling failed. Its acknowledgement deletes
                // nothing.
                if (responseStatus == Weldador.SMPP.Ok && !partsLeft && recordId != -1)
                { messageInDatabaseThread.RemoveMessageIn(pendingMessageInPacketList[sequenceNumber].recordId); }
                pendingMessageInPacketList.Remove(sequenceNumber);
            }
        }

        /// <summary>
        /// Resends incoming-message PDUs whose response is overdue and gives up after three
        /// resends. The keys are copied first because giving up removes entries from the dictionary
        /// during the loop.
        /// </summary>
        private void RemoveTimedOutMessageInPackets()
        {
            foreach (long sequenceNumber in new List<long>(pendingMessageInPacketList.Keys))
            {
                MessageInDatabaseThread.MessageInRecord messageInRecord = pendingMessageInPacketList[sequenceNumber];
                if (IsTimeout(ref messageInRecord.lastSubmitTime, packetTimeout))
                {
                    // forwardAttempt counts resends. Values 0, 1 and 2 resend, so a PDU goes out
                    // at most four times. With a 30-second timeout and the 5-second scan, it is
                    // given up after about 140 seconds.
                    if (messageInRecord.forwardAttempt++ < 3)
                    {
                        SendPacket(messageInRecord.pduPacket);
                        messageInRecord.lastSubmitTime = DateTime.Now;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "No response after sending message in packet, resubmit."); }
                    }
                    else
                    {
                        // Reuses the acknowledgement path with status 255. The pending entry is
                        // dropped, and the record is deleted only if that status equals
                        // Weldador.SMPP.Ok.
                        RemoveHandledMessageInPacket(sequenceNumber, 255);
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, ("No response after sending message in packet: " + Weldador.SMPP.EncodeByteArrayToHexString(messageInRecord.pduPacket) + ", send failed.")); }
                    }
                }
            }
        }

        /// <summary>
        /// Turns queued receipt records into receipt text and deliver PDUs and sends them while the
        /// window allows. Each sent receipt is recorded under its sequence number with a copy of
        /// the bytes for resends. A record that fails to encode is deleted from the database and
        /// dropped from the queue.
        /// </summary>
        private void SendNextReceiptPacketList()
        {
            ReceiptInfo receiptInfo;
            Weldador.SMPP.DLRStat receiptState = Weldador.SMPP.DLRStat.DELIVRD;

            while (queuedReceiptSmppPacketList.Count > 0 && (pendingReceiptPacketList.Count < clientAsyncWindowSize || clientAsyncWindowSize == 0))
            {
                receiptInfo = new ReceiptInfo();
                receiptInfo.messageOutReceiptRecord = (MessageOutDatabaseThread.MessageOutReceiptRecord)queuedReceiptSmppPacketList[0];

                try
                {
                    // Status code 200 can be reported as ACCEPTD or UNKNOWN depending on the
                    // connector's setting. DELIVRD is the initial state.
                    if (receiptInfo.messageOutReceiptRecord.statusCode == "200")
                    {
                        if (connectorInfo.status200DlrHandling == Status200DlrHandlingType.Accepted)
                        { receiptState = Weldador.SMPP.DLRStat.ACCEPTD; }
                        if (connectorInfo.status200DlrHandling == Status200DlrHandlingType.Unknown)
                        { receiptState = Weldador.SMPP.DLRStat.UNKNOWN; }
                    }

                    // Shifts the receive time by the connector's offset in hours. An out-of-range
                    // result throws and leaves the time unchanged.
                    try
                    { receiptInfo.messageOutReceiptRecord.receiveTime = receiptInfo.messageOutReceiptRecord.receiveTime.AddHours(connectorInfo.receiptTimestampOffset); }
                    catch { }
                    string receiptMessage = Weldador.SMPP.GetReceiptString(
                        receiptInfo.messageOutReceiptRecord.messageId,
                        receiptInfo.messageOutReceiptRecord.sendTime,
                        receiptInfo.messageOutReceiptRecord.receiveTime,
                        receiptInfo.messageOutReceiptRecord.statusCode,
                        receiptInfo.messageOutReceiptRecord.errorCode,
                        receiptInfo.messageOutReceiptRecord.errorText,
                        receiptInfo.messageOutReceiptRecord.message,
                        receiptState,
                        connectorInfo.receiptDateFormat
                    );
                    Weldador.SMPP.TLVList receiptTlv = null;
                    // Receipt TLVs are built only when enabled and the client is not bound with
                    // SMPP 3.4.
                    if (includeTLVParameters && smpp.SmppProtocolVersion != Weldador.SMPP.SMPPVersion.SMPP34)
                    {
                        receiptTlv = Weldador.SMPP.GetReceiptTlvString(
                            receiptInfo.messageOutReceiptRecord.messageId,
                            receiptInfo.messageOutReceiptRecord.sendTime,
                            receiptInfo.messageOutReceiptRecord.receiveTime,
                            receiptInfo.messageOutReceiptRecord.statusCode,
                            receiptInfo.messageOutReceiptRecord.errorCode,
                            receiptInfo.messageOutReceiptRecord.errorText,
                            receiptState
                        );
                    }
                    // From and to are swapped in the call, so the receipt's source is the original
                    // message's destination.
                    pendingMessageOutReceiptPduList = GetSmsDeliverPduList(
                        receiptInfo.messageOutReceiptRecord.to,
                        receiptInfo.messageOutReceiptRecord.from,
                        receiptMessage,
                        "",
                        true,
                        receiptTlv
                    );

                    // Only the PDU at index 0 is sent and tracked. The queue entry is removed only
                    // after that send, so a failure before this point leaves it for the catch
                    // block.
                    if (pendingMessageOutReceiptPduList != null && pendingMessageOutReceiptPduList.Count > 0)
                    {
                        pendingMessageOutReceiptPduIndex = 0;
                        receiptInfo.pdu = (Weldador.SMPP.Pdu)pendingMessageOutReceiptPduList[pendingMessageOutReceiptPduIndex];
                        SendPacket(receiptInfo.pdu.packet);
                        pendingReceiptPacketList.Add(receiptInfo.pdu.sequenceNumber, ((MessageOutDatabaseThread.MessageOutReceiptRecord)queuedReceiptSmppPacketList[0]));
                        pendingReceiptPacketList[receiptInfo.pdu.sequenceNumber].lastSubmitTime = DateTime.Now;
                        pendingReceiptPacketList[receiptInfo.pdu.sequenceNumber].pduPacket = new byte[receiptInfo.pdu.packet.Length];
                        receiptInfo.pdu.packet.CopyTo(pendingReceiptPacketList[receiptInfo.pdu.sequenceNumber].pduPacket, 0);
                        queuedReceiptSmppPacketList.RemoveAt(0);
                        connection.lastSquenceNumber = Weldador.SMPP.GetNextSequenceNumber(connection.lastSquenceNumber);
                    }
                    else
                    { pendingMessageOutReceiptPduList = null; }
                }
                catch (Exception exception)
                {
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                    messageOutDatabaseThread.RemoveMessageOutReceipt(receiptInfo.messageOutReceiptRecord.recordId);
                    queuedReceiptSmppPacketList.RemoveAt(0);
                    pendingMessageOutReceiptPduList = null;
                }
            }
        }

        /// <summary>
        /// An OK response deletes the receipt from the database. Any other status only drops the
        /// pending entry and leaves the stored receipt untouched.
        /// </summary>
        private void RemoveHandledReceiptPacket(long sequenceNumber, long responseStatus)
        {
            if (pendingReceiptPacketList.ContainsKey(sequenceNumber))
            {
                if (responseStatus == Weldador.SMPP.Ok)
                { messageOutDatabaseThread.RemoveMessageOutReceipt(pendingReceiptPacketList[sequenceNumber].recordId); }
                pendingReceiptPacketList.Remove(sequenceNumber);
            }
        }

        /// <summary>
        /// Same resend and give-up rule as RemoveTimedOutMessageInPackets, applied to receipt PDUs:
        /// at most four sends, then the entry is released through RemoveHandledReceiptPacket with
        /// status 255.
        /// </summary>
        private void RemoveTimedOutReceiptPackets()
        { 
            foreach (long sequenceNumber in new List<long>(pendingReceiptPacketList.Keys))
            {
                MessageOutDatabaseThread.MessageOutReceiptRecord messageOutReceiptRecord = pendingReceiptPacketList[sequenceNumber];
                if (IsTimeout(ref messageOutReceiptRecord.lastSubmitTime, packetTimeout))
                {
                    if (messageOutReceiptRecord.forwardAttempt++ < 3)
                    {
                        SendPacket(messageOutReceiptRecord.pduPacket);
                        messageOutReceiptRecord.lastSubmitTime = DateTime.Now;
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, "No response after sending receipt packet, resubmit."); }
                    }
                    else
                    {
                        RemoveHandledReceiptPacket(sequenceNumber, 255);
                        if (traceLogEnabled)
                        { SaveEventTraceLogLine(DateTime.Now, ("No response after sending receipt packet: " + Weldador.SMPP.EncodeByteArrayToHexString(messageOutReceiptRecord.pduPacket) + ", send failed.")); }
                    }
                }
            }
        }

        /// <summary>
        /// Flags the connection for closing when no packet that calls ResetKeepAlive arrived within
        /// connectionTimeout. Unbound requests do not reset the timer, so a client that never binds
        /// is closed once the timeout passes.
        /// </summary>
        private void CheckKeepAlive()
        {
            bool hasTimedOut = IsTimeout(ref lastReceivedPacket, connectionTimeout);
            
            if (hasTimedOut)
            {
                if (traceLogEnabled && traceLogEnabled)
                { SaveEventTraceLogLine(DateTime.Now, string.Format("Keep alive timeout, no packets received for more than {0} seconds", connectionTimeout.TotalSeconds)); }
                shouldCloseConnection = hasTimedOut;
            }
        }

        /// <summary>
        /// Called for an accepted or rejected bind, and for bound enquire_link, submits and
        /// delivery responses.
        /// </summary>
        private void ResetKeepAlive()
        { lastReceivedPacket = DateTime.Now; }

        /// <summary>
        /// True when strictly more than the timeout has passed since startTime. If startTime lies
        /// in the future, for example after the clock was set back, it is moved to now. Otherwise
        /// the timeout could not fire until the clock caught up.
        /// </summary>
        private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            bool isTimeout = false;
            DateTime currentTime = DateTime.Now;
            if (currentTime.Subtract(startTime) > timoutValue)
            { isTimeout = true; }
            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
            { startTime = DateTime.Now; }
            return (isTimeout);
        }

        /// <summary>
        /// Pairs the incoming-message record being sent with its current PDU, so a failure can name
        /// the record and the next part can be resumed.
        /// </summary>
        private class MessageInInfo
        {
            public MessageInDatabaseThread.MessageInRecord messageInRecord;
            public Weldador.SMPP.Pdu pdu;
            public long sequenceNumber = -1;
        }

        /// <summary>
        /// Pairs the receipt record being sent with its PDU within one pass of
        /// SendNextReceiptPacketList.
        /// </summary>
        private class ReceiptInfo
        {
            public MessageOutDatabaseThread.MessageOutReceiptRecord messageOutReceiptRecord;
            public Weldador.SMPP.Pdu pdu;
            public long sequenceNumber = -1;
        }
        #endregion

        #region public functions
        /// <summary>
        /// None until a bind is accepted, and again after a rejected bind or CloseConnection. Only
        /// Receiver and Transceiver get receipts and incoming messages pushed to them.
        /// </summary>
        public enum SmppConnectionType
        {
            None = 0,
            Transmitter = 1,
            Receiver = 2,
            Transceiver = 3
        } 

        /// <summary>
        /// Locked accessor for the host. Internal code that already holds clientLock writes the
        /// field directly.
        /// </summary>
        public bool ShouldCloseConnection
        {
            get
            {
                bool ret;
                lock (clientLock)
                {
                    ret = shouldCloseConnection;
                }
                return (ret);
            }
            set
            {
                lock (clientLock)
                {
                    shouldCloseConnection = value;
                }
            }
        }

        /// <summary>
        /// The caller must first place the newly read bytes in connection.buffer and their count in
        /// bytesRead. Returns true when the last PDU handled was an accepted bind.
        /// </summary>
        public bool HandleClientCommunication()
        {
            bool isBind = false;
            lock (clientLock)
            {
                isBind = HandleReceivedData();
            }
            return (isBind);
        }

        /// <summary>
        /// Periodic driver. It fetches and sends pending work, scans for timed-out deliveries at
        /// most every 5 seconds, then checks the keep-alive. All of this runs under the shared
        /// clientLock and any exception is only traced.
        /// </summary>
        public void TimerTick()
        {
            lock (clientLock)
            {
                try
                {
                    HandlePendingSmppPackets();
                    if (IsTimeout(ref lastPendingPacketTimeoutCheck, pendingPacketTimeoutCheckTimeSpan))
                    {
                        RemoveTimedOutReceiptPackets();
                        RemoveTimedOutMessageInPackets();
                        lastPendingPacketTimeoutCheck = DateTime.Now;
                    }
                    CheckKeepAlive();
                }
                catch (Exception exception)
                {
                    if (traceLogEnabled)
                    { SaveEventTraceLogLine(DateTime.Now, exception.Message); }
                }
            }
        } 

        /// <summary>
        /// Tears down the socket, TLS stream and TcpClient, then returns every queued or
        /// unacknowledged receipt and incoming-message record to its database thread and cancels
        /// outstanding fetches. It also clears the close flag, so the host does not close the same
        /// client twice.
        /// </summary>
        public void CloseConnection()
        {
            List<long> messageOutReceiptRecordIdList;
            string userId = "";

            if (connection != null)
            {
                try
                {
                    // The user id is taken before the connection is released, because the reset
                    // calls below need it.
                    userId = connection.userId;
                    if (traceLogEnabled)
                    { SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, string.Format("Connection from {0} closed", (connection.ipNumber + ":" + connection.remotePort))); }
                    connection.smppConnectionType = SmppConnectionType.None;
                }
                catch
                { }

                // Each teardown step has its own try block, so a failure in one does not stop the
                // rest.
                lock (clientLock)
                {
                    if (connection.socket != null)
                    {
                        try
                        { connection.socket.Shutdown(SocketShutdown.Both); }
                        catch { }

                        try
                        { connection.socket.Close(); }
                        catch { }

                        try
                        { connection.socket = null; }
                        catch { }
                    }

                    if (connection.sslStream != null)
                    {
                        try
                        {
                            connection.sslStream.Close();
                            connection.sslStream.Dispose();
                            connection.sslStream = null;
                        }
                        catch { }
                    }

                    if (connection.tcpClient != null)
                    {
                        try
                        {
                            connection.tcpClient.Close();
                            connection.tcpClient = null;
                        }
                        catch { }
                    }
                }
            }
            // From here on every method that tests connection for null treats this client as gone.
            connection = null;
            ShouldCloseConnection = false;

            messageOutReceiptRecordIdList = new List<long>();
            // Both the queued receipts and the sent-but-unacknowledged ones are returned, so the
            // database can offer them again on a later connection of the same user.
            if ((queuedReceiptSmppPacketList != null && queuedReceiptSmppPacketList.Count > 0)
                || (pendingReceiptPacketList != null && pendingReceiptPacketList.Count > 0))
            {
                foreach (MessageOutDatabaseThread.MessageOutReceiptRecord queuedReceipt in queuedReceiptSmppPacketList)
                { messageOutReceiptRecordIdList.Add(queuedReceipt.recordId); }
                foreach (MessageOutDatabaseThread.MessageOutReceiptRecord pendingReceipt in pendingReceiptPacketList.Values)
                { messageOutReceiptRecordIdList.Add(pendingReceipt.recordId); }
            }
            if (messageOutReceiptRecordIdList.Count > 0)
            {
                messageOutDatabaseThread.ResetOrphanedMessageOutReceiptList(userId, messageOutReceiptRecordIdList);
                queuedReceiptSmppPacketList.Clear();
            }

            // A fetch still in flight is reset through its request id, so records already reserved
            // for it are released.
            if (requestMessageOutReceiptListId != null)
            {
                messageOutDatabaseThread.ResetPendingMessageOutReceiptList(requestMessageOutReceiptListId);
                requestMessageOutReceiptListId = null;
            }

            // The list is reused to collect incoming-message record ids, which are returned the
            // same way.
            messageOutReceiptRecordIdList = new List<long>();
            if ((queuedMessageInSmppPacketList != null && queuedMessageInSmppPacketList.Count > 0)
                || (pendingMessageInPacketList != null && pendingMessageInPacketList.Count > 0))
            {
                foreach (MessageInDatabaseThread.MessageInRecord queuedMessageInRecord in queuedMessageInSmppPacketList)
                { messageOutReceiptRecordIdList.Add(queuedMessageInRecord.recordId); }
                foreach (MessageInDatabaseThread.MessageInRecord pendingMessageInRecord in pendingMessageInPacketList.Values)
                { messageOutReceiptRecordIdList.Add(pendingMessageInRecord.recordId); }
            }
            if (messageOutReceiptRecordIdList.Count > 0)
            {
                messageInDatabaseThread.ResetOrphanedMessageInList(userId, messageOutReceiptRecordIdList);
                queuedMessageInSmppPacketList.Clear();
            }

            if (requestMessageInListId != null)
            {
                messageInDatabaseThread.ResetPendingMessageInList(requestMessageInListId);
                requestMessageInListId = null;
            }
        }

        /// <summary>
        /// Called from the packet path while clientLock is held, and guarded by messageOutLock
        /// against the host draining the list.
        /// </summary>
        private void PostMessageOut(Weldador.PluginThread.MessageOutInfo messageOut)
        {
            lock (messageOutLock)
            { messageOutList.Add(messageOut); }
        }

        /// <summary>
        /// Hands over the whole list and starts a new one, so the caller owns the returned list.
        /// Returns null when nothing is waiting.
        /// </summary>
        public List<Weldador.PluginThread.MessageOutInfo> getMessageOutList()
        {
            List<Weldador.PluginThread.MessageOutInfo> ret = null;
            lock (messageOutLock)
            {
                if (messageOutList.Count > 0)
                {
                    ret = messageOutList;
                    messageOutList = new List<Weldador.PluginThread.MessageOutInfo>();
                }
            }
            return (ret);
        }
        #endregion

        #region trace log
        /// <summary>
        /// Queues an event record for the host. The event log is filled whether or not tracing is
        /// enabled.
        /// </summary>
        private void PostEventLog(DateTime time, string eventLogType, string eventLog, string eventTrace)
        {
            EventLogRecord eventLogRecord = new EventLogRecord();

            lock (eventLogLock)
            {
                eventLogRecord.time = time;
                eventLogRecord.eventLogType = eventLogType;
                eventLogRecord.eventLog = eventLog;
                eventLogRecord.eventTrace = eventTrace;
                eventLogList.Add(eventLogRecord);
            }
        }

        /// <summary>
        /// Returns the queued events and empties the queue, or null when none are waiting.
        /// </summary>
        public ArrayList GetEventLogList()
        {
            ArrayList ret = null;
            if (eventLogList.Count > 0)
            {
                lock (eventLogLock)
                {
                    ret = new ArrayList();
                    ret.AddRange(eventLogList);
                    eventLogList.Clear();
                }
            }
            return (ret);
        }

        /// <summary>
        /// Event trace lines are prefixed with the user and remote endpoint instead of being tagged
        /// with them.
        /// </summary>
        private void SaveEventTraceLogLine(DateTime time, string traceLog)
        { SaveTraceLogLine(time, ThreadBase.TraceLogType.General, traceLog, true); }

        private void SaveTraceLogLine(DateTime time, ThreadBase.TraceLogType traceLogType, string traceLog)
        { SaveTraceLogLine(time, traceLogType, traceLog, false); }

        /// <summary>
        /// Queues a trace line only when tracing is on. Normal lines carry the client's IP as
        /// module and its port as tag. Event lines get the text prefix "userId@ipNumber:remotePort
        /// ", without the "@" when no user id is known yet. Without a connection the text is stored
        /// as is.
        /// </summary>
        private void SaveTraceLogLine(DateTime time, ThreadBase.TraceLogType traceLogType, string traceLog, bool isEvent)
        {
            TraceLogRecord traceLogRecord = new TraceLogRecord();

            if (traceLogEnabled)
            {
                lock (traceLogLock)
                {
                    traceLogRecord.time = time;
                    if (!isEvent && connection != null)
                    {
                        traceLogRecord.module = connection.ipNumber;
                        traceLogRecord.tag = connection.remotePort;
                    }
                    else if (connection != null)
                    {
                        string userAt = connection.userId;
                        if (userAt != "")
                        { userAt += "@"; }
                        traceLog = userAt + connection.ipNumber + ":" + connection.remotePort + " " + traceLog;
                    }
                    traceLogRecord.traceLogType = traceLogType;
                    traceLogRecord.traceLog = traceLog;
                    traceLogList.Add(traceLogRecord);
                }
            }
        }

        /// <summary>
        /// Returns the queued trace lines and empties the queue, or null when none are waiting.
        /// </summary>
        public ArrayList GetTraceLogList()
        {
            ArrayList ret = null;
            if (traceLogList.Count > 0)
            {
                lock (traceLogLock)
                {
                    ret = new ArrayList();
                    ret.AddRange(traceLogList);
                    traceLogList.Clear();
                }
            }
            return (ret);
        }

        /// <summary>
        /// One queued event. Without an explicit type it counts as an error event.
        /// </summary>
        public class EventLogRecord
        {
            public DateTime time = DateTime.Now;
            public string eventLog = "";
            public string eventTrace = "";
            public string eventLogType = ThreadBase.EventError;
        }

        /// <summary>
        /// One queued trace line. Module and tag stay empty for event lines and for lines written
        /// without a connection.
        /// </summary>
        public class TraceLogRecord
        {
            public ThreadBase.TraceLogType traceLogType;
            public DateTime time = DateTime.Now;
            public string tag = "";
            public string module = "";
            public string traceLog = "";
        }

        /// <summary>
        /// Per-connection state shared with the host. The host owns the socket or TLS stream and
        /// the read buffer, and this class parses, binds and sends through it.
        /// </summary>
        public class ClientInfo
        {
            public Socket socket;
            public TcpClient tcpClient;
            public SslStream sslStream;
            /// <summary>
            /// Bytes from the latest read; only the first bytesRead of them are valid.
            /// </summary>
            public byte[] buffer = new byte[0];
            public int bytesRead = -1;
            /// <summary>
            /// Bytes received but not yet parsed into complete PDUs. It may end in a partial PDU
            /// between reads.
            /// </summary>
            public byte[] receiveBuffer = new byte[0];
            public int receiveBufferLength;
            public ArrayList smppPacketList = new ArrayList();
            public SmppClient.SmppConnectionType smppConnectionType;
            public string userId = "";
            public bool userValidated;
            public string ipNumber = "";
            public string remotePort = "";
            /// <summary>
            /// Advanced once per deliver PDU sent by SendNextMessageInPacketList and
            /// SendNextReceiptPacketList.
            /// </summary>
            public long lastSquenceNumber;
            /// <summary>
            /// Starts true and is recomputed on every HandlePendingSmppPackets call.
            /// </summary>
            public bool isBusy = true;
        }
        #endregion
    }
}
