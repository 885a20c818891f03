/*
 * Base class for a connector plugin thread that sits between a host and the plugin's send and
 * receive logic. HandleMessageListFromHost takes packets, which are Hashtables keyed by
 * PacketName, and sorts them into typed queues for outgoing messages, send results, result
 * updates, status-update requests, incoming messages and removal requests. ChangeProperty packets
 * are applied to settings and to the shared GlobalOptions. The plugin pulls work with the Get*
 * methods and reports back through the Post* methods, which flatten objects into mostly
 * string-valued Hashtables. It advertises how much more it can take through the Accept* flags and
 * the Update*Capacity methods, all sized from ConcurrentCalls. Static helpers rewrite destination
 * numbers, classify licenses, parse quiet hours and character maps, and round-trip strings through
 * DES.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
namespace Weldador
{
    /// <summary>
    /// The queues are plain ArrayLists with no locking, so HandleMessageListFromHost and the Get*
    /// consumers must run on one thread or be serialized by the caller.
    /// </summary>
    public class PluginThread : ThreadBase
    {
        private bool sendEnabled;
        private bool receiveEnabled;
        /// <summary>
        /// Upper bound for every capacity calculation; with the default of 1, a single queued
        /// outgoing message brings MessageOutCapacity to zero.
        /// </summary>
        private long concurrentCalls = 1;
        private string configuration = "";
        /// <summary>
        /// Set by the ChangeProperty handler and cleared by the first read of ConfigurationChanged,
        /// so it works as a one-shot notification.
        /// </summary>
        private bool configurationChanged;
        private bool globalOptionsChanged;
        /// <summary>
        /// Both file paths stay empty until a ChangeProperty packet supplies them.
        /// </summary>
        private string settingsXmlFile = "";
        private string configurationXmlFile = "";
        /// <summary>
        /// Status codes are strings because MessageOutResultInfo.statusCode is a string. Within
        /// this class only STATUSCODE_SENDERROR is used, for messages withdrawn by a
        /// RemoveFromQueue packet.
        /// </summary>
        public static readonly string STATUSCODE_IDLE = "100";
        public static readonly string STATUSCODE_SENDATTEMPT = "101";
        public static readonly string STATUSCODE_SENDSUCCESS = "200";
        public static readonly string STATUSCODE_RECEIVESUCCESS = "201";
        public static readonly string STATUSCODE_SENDERROR = "300";
        public static readonly string STATUSCODE_STATUSERROR = "301";
        // MessageOut
        protected ArrayList messageOutList = new ArrayList();
        /// <summary>
        /// Plain results and result updates are kept in separate queues, so GetMessageOutResult can
        /// drain every plain result before handing out any update.
        /// </summary>
        protected ArrayList messageOutResultList = new ArrayList();
        protected ArrayList messageOutResultUpdateList = new ArrayList();
        /// <summary>
        /// Filled by StatusUpdateRequest packets and drained first-in first-out by
        /// GetStatusUpdateRequest.
        /// </summary>
        protected ArrayList statusUpdateRequestList = new ArrayList();
        // MessageIn
        protected ArrayList messageInList = new ArrayList();
        // removeFromQueue
        protected ArrayList removeFromQueueRequestList = new ArrayList();
        // Flags
        private bool acceptMessageOut;
        private bool acceptMessageOutResult;
        /// <summary>
        /// -1 means capacity is computed from ConcurrentCalls minus the queued results; any other
        /// value is reported verbatim by UpdateMessageOutResultCapacity.
        /// </summary>
        private long forcedMessageOutResultCapacity = -1;
        private bool acceptMessageIn;
        /// <summary>
        /// Same convention as forcedMessageOutResultCapacity, applied to messageInList by
        /// UpdateMessageInCapacity.
        /// </summary>
        private long forcedMessageInCapacity = -1;
        private bool acceptStatusUpdateRequest;
        private bool acceptRemoveFromQueueRequest;
        /// <summary>
        /// Script text from the HTTPCallBacksCSharpScript property. GetGlobalOptionsFromXml
        /// substitutes it for a web page value of csharp, so it must arrive before the
        /// GlobalOptions property to take effect.
        /// </summary>
        private string httpCallbackCSharpScript = "";

        /// <summary>
        /// GetLicenseType starts from Light and only moves up to Basic or Full.
        /// </summary>
        public enum LicenseType
        {
            Light,
            Basic,
            Full
        }

        /// <summary>
        /// All Accept* flags are still false here, so the three capacity updates report 0.
        /// StatusUpdateRequestCapacity is not reported until AcceptStatusUpdateRequest changes.
        /// Global options are seeded from the configuration table last.
        /// </summary>
        public PluginThread(string moduleId, string moduleName, Hashtable configuration)
            : base(moduleId, moduleName)
        {
            UpdateMessageOutCapacity();
            UpdateMessageOutResultCapacity();
            UpdateMessageInCapacity();
            GetGlobalOptionsFromHashTable(configuration);
        }

        public long ConcurrentCalls
        {
            get
            {
                return concurrentCalls;
            }
            set
            {
                concurrentCalls = value;
            }
        }

        public bool SendEnabled
        {
            get
            {
                return sendEnabled;
            }
            set
            {
                sendEnabled = value;
            }
        }

        public bool ReceiveEnabled
        {
            get
            {
                return receiveEnabled;
            }
            set
            {
                receiveEnabled = value;
            }
        }

        public string Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
            }
        }

        /// <summary>
        /// Reading returns the flag and resets it, so only the first caller after a change sees
        /// true; any later read, including a debugger watch, returns false.
        /// </summary>
        public bool ConfigurationChanged
        {
            get
            {
                bool b = configurationChanged;
                configurationChanged = false;
                return b;
            }
            set
            {
                configurationChanged = value;
            }
        }

        /// <summary>
        /// One-shot like ConfigurationChanged: raised after a GlobalOptions property is applied and
        /// cleared by the first read.
        /// </summary>
        public bool GlobalOptionsChanged
        {
            get
            {
                bool b = globalOptionsChanged;
                globalOptionsChanged = false;
                return b;
            }
            set
            {
                globalOptionsChanged = value;
            }
        }

        /// <summary>
        /// Read-only to the plugin; the value changes only through a ChangeProperty packet.
        /// </summary>
        public string SettingsXmlFile
        {
            get
            {
                return settingsXmlFile;
            }
        }

        public string ConfigurationXmlFile
        {
            get
            {
                return configurationXmlFile;
            }
        }

        /// <summary>
        /// Returns the number of packets fetched, counting unknown packets and those that threw,
        /// and returns 0 when PeekMessageListFromHost gives null. Each packet runs in its own try,
        /// so a malformed one is logged as a warning and the rest still run. Packets are handled in
        /// list order, which matters for ChangeProperty pairs such as HTTPCallBacksCSharpScript
        /// before GlobalOptions.
        /// </summary>
        protected long HandleMessageListFromHost()
        {
            long count = 0;

            ArrayList dataArrayList = PeekMessageListFromHost();
            if (dataArrayList != null)
            {
                count = dataArrayList.Count;
                for (int i = 0; i < dataArrayList.Count; i++)
                {
                    try
                    {
                        Hashtable data = (Hashtable)dataArrayList[i];
                        // Unknown packet names fall through every branch and are ignored.
                        string packetName = GetHashtableValue(data, "PacketName", "");
                        if (packetName == "MessageOut")
                        {
                            // Only the fields below are taken from the packet. gateway, priority,
                            // scheduled and the others keep their MessageOutInfo defaults, and the
                            // generated messageGuid is overwritten from the packet's MessageGuid
                            // entry.
                            MessageOutInfo messageOut = new MessageOutInfo();
                            messageOut.recordId = GetHashtableValue(data, "RecordId", "");
                            messageOut.to = GetHashtableValue(data, "To", "");
                            messageOut.from = GetHashtableValue(data, "From", "");
                            messageOut.message = GetHashtableValue(data, "Message", "");
                            messageOut.messageType = GetHashtableValue(data, "MessageType", "");
                            messageOut.userInfo = GetHashtableValue(data, "UserInfo", "");
                            messageOut.userId = GetHashtableValue(data, "UserId", "");
                            messageOut.messageGuid = GetHashtableValue(data, "MessageGuid", "");
                            messageOut.messageInfo = GetHashtableValue(data, "MessageInfo", "");
                            messageOut.accounting = GetHashtableValue(data, "Accounting", "");
                            messageOut.tlvList = GetHashtableValue(data, "TLVList", "");
                            messageOut.validityPeriod = GetHashtableValue(data, "ValidityPeriod", (long)0);
                            messageOut.connectorName = GetHashtableValue(data, "ConnectorName", "");

                            // The message becomes available to GetMessageOut; capacity is
                            // recomputed once after the whole batch.
                            messageOutList.Add(messageOut);
                        }
                        else if (packetName == "RemoveFromQueue")
                        {
                            // remove message out before it was handled
                            MessageOutInfo messageOut = new MessageOutInfo();
                            // The packet's MessageGuid is stored in userInfo and matched below
                            // against each queued message's userInfo. PostRemoveFromSendQueue uses
                            // the same convention in reverse.
                            messageOut.recordId = GetHashtableValue(data, "RecordId", "");
                            messageOut.userInfo = GetHashtableValue(data, "MessageGuid", "");
                            messageOut.userId = GetHashtableValue(data, "UserId", "");

                            bool removed = false;
                            foreach (MessageOutInfo messageOut2 in messageOutList)
                            {
                                // Only messages not yet handed out by GetMessageOut can be
                                // withdrawn here; pending ones fall through to the removal-request
                                // queue.
                                if (!messageOut2.pending && messageOut2.userInfo == messageOut.userInfo)
                                {
                                    // Found... Return error right away...
                                    MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                                    messageOutResult.recordId = messageOut.recordId;
                                    messageOutResult.statusCode = STATUSCODE_SENDERROR;
                                    messageOutResult.statusText = "Removed from queue";
                                    // The result goes straight to the host rather than through
                                    // messageOutResultList. It carries only recordId, status 300
                                    // and the text, with every other field at its
                                    // MessageOutResultInfo default.
                                    PostMessageOutResult(messageOutResult);
                                
                                    messageOutList.Remove(messageOut2);
                                    removed = true;
                                    // The break is required: removing from the ArrayList while the
                                    // foreach enumerator is live would make the next MoveNext
                                    // throw InvalidOperationException.
                                    break;
                                }
                            }
                            // When nothing matched and AcceptRemoveFromQueueRequest is false, the
                            // request is dropped without any reply to the host.
                            if (!removed)
                            {
                                if (acceptRemoveFromQueueRequest)
                                {
                                    // Not found... Maybe already sent or outgoing send queue will be read at some interval...
                                    // Pass the remove request to send plugin...
                                    removeFromQueueRequestList.Add(messageOut);
                                }
                            }
                            // Recomputed immediately because a successful removal frees a slot.
                            UpdateMessageOutCapacity();                               
                        }
                        else if (packetName == "MessageOutResult")
                        {
                            // Queued for GetMessageOutResult. MessageOutResultCapacity is not
                            // recomputed anywhere in this method, so derived code must call
                            // UpdateMessageOutResultCapacity to reflect the new queue length.
                            MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                            messageOutResult.to = GetHashtableValue(data, "To", "");
                            messageOutResult.from = GetHashtableValue(data, "From", "");
                            messageOutResult.message = GetHashtableValue(data, "Message", "");
                            messageOutResult.messageId = GetHashtableValue(data, "MessageId", "");
                            messageOutResult.messageGuid = GetHashtableValue(data, "MessageGuid", "");
                            messageOutResult.messageInfo = GetHashtableValue(data, "MessageInfo", "");
                            messageOutResult.messageType = GetHashtableValue(data, "MessageType", "");
                            messageOutResult.messageParts = GetHashtableValue(data, "MessageParts", "");
                            messageOutResult.statusCode = GetHashtableValue(data, "StatusCode", "");
                            messageOutResult.statusText = GetHashtableValue(data, "StatusText", "");
                            messageOutResult.resultTrace = GetHashtableValue(data, "ResultTrace", "");
                            messageOutResult.errorCode = GetHashtableValue(data, "ErrorCode", "");
                            messageOutResult.errorText = GetHashtableValue(data, "ErrorText", "");
                            messageOutResult.permanentError = GetHashtableValue(data, "PermanentError", false);
                            messageOutResult.gatewayName = GetHashtableValue(data, "GatewayName", "");
                            messageOutResult.pdu = GetHashtableValue(data, "PDU", "");
                            // The defaults passed for the timestamps are the current time for
                            // SendTime and DateTime.MaxValue for ReceiveTime, matching the
                            // MessageOutResultInfo initializers.
                            messageOutResult.sendTime = GetHashtableValue(data, "SendTime", DateTime.Now);
                            messageOutResult.receiveTime = GetHashtableValue(data, "ReceiveTime", DateTime.MaxValue);
                            messageOutResult.userId = GetHashtableValue(data, "UserId", "");
                            messageOutResult.userInfo = GetHashtableValue(data, "UserInfo", "");
                            messageOutResult.sendStatusRequest = GetHashtableValue(data, "SendStatusRequest", false);
                            messageOutResult.accounting = GetHashtableValue(data, "Accounting", "");
                            messageOutResult.connectorId = GetHashtableValue(data, "ConnectorId", "");
                            messageOutResult.connectorName = GetHashtableValue(data, "ConnectorName", "");
                            // Unlike the other boolean entries, IsSendAttempt defaults to true.
                            messageOutResult.isSendAttempt = GetHashtableValue(data, "IsSendAttempt", true);
                            messageOutResult.stopSendAttempts = GetHashtableValue(data, "StopSendAttempts", false);

                            // Add to messageOutResultList
                            messageOutResultList.Add(messageOutResult);
                        }
                        else if (packetName == "MessageOutResultUpdate")
                        {
                            // update is set here and set again by GetMessageOutResult. This queue
                            // is only consumed once messageOutResultList is empty.
                            MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                            messageOutResult.update = true;
                            messageOutResult.messageId = GetHashtableValue(data, "MessageId", "");
                            messageOutResult.messageGuid = GetHashtableValue(data, "MessageGuid", "");
                            messageOutResult.messageInfo = GetHashtableValue(data, "MessageInfo", "");
                            messageOutResult.statusCode = GetHashtableValue(data, "StatusCode", "");
                            messageOutResult.statusText = GetHashtableValue(data, "StatusText", "");
                            messageOutResult.errorCode = GetHashtableValue(data, "ErrorCode", "");
                            messageOutResult.errorText = GetHashtableValue(data, "ErrorText", "");
                            messageOutResult.receiveTime = GetHashtableValue(data, "ReceiveTime", DateTime.MaxValue);
                            messageOutResult.accounting = GetHashtableValue(data, "Accounting", "");
                            messageOutResult.userId = GetHashtableValue(data, "UserId", "");
                            messageOutResult.userInfo = GetHashtableValue(data, "UserInfo", "");
                            messageOutResult.receipt = GetHashtableValue(data, "Receipt", "");
                            messageOutResult.tlvList = GetHashtableValue(data, "TLVList", "");

                            // Add to messageOutResultUpdateList
                            messageOutResultUpdateList.Add(messageOutResult);
                        }
                        else if (packetName == "StatusUpdateRequest")
                        {
                            // Request status update for outgoing message...
                            StatusUpdateRequestInfo request = new StatusUpdateRequestInfo();
                            // Only the MessageId is kept from this packet.
                            request.messageId = GetHashtableValue(data, "MessageId", "");

                            // Add to request list
                            statusUpdateRequestList.Add(request);
                        }
                        else if (packetName == "MessageIn")
                        {
                            // The part counters default to -1 when the packet omits them, unlike
                            // the 1 that MessageInInfo starts with, so an absent counter can be
                            // told apart from a single-part message. combineMultipartMessages is
                            // not read and stays true.
                            MessageInInfo messageIn = new MessageInInfo();
                            messageIn.from = GetHashtableValue(data, "From", "");
                            messageIn.to = GetHashtableValue(data, "To", "");
                            messageIn.message = GetHashtableValue(data, "Message", "");
                            messageIn.messageType = GetHashtableValue(data, "MessageType", "");
                            messageIn.messageId = GetHashtableValue(data, "MessageId", "");
                            messageIn.messagePart = GetHashtableValue(data, "MessagePart", (long)-1);
                            messageIn.receivedMessageParts = GetHashtableValue(data, "ReceivedMessageParts", (long)-1);
                            messageIn.totalMessageParts = GetHashtableValue(data, "TotalMessageParts", (long)-1);
                            messageIn.smsc = GetHashtableValue(data, "SMSC", "");
                            messageIn.pdu = GetHashtableValue(data, "PDU", "");
                            messageIn.gatewayId = GetHashtableValue(data, "GatewayId", "");
                            messageIn.gatewayName = GetHashtableValue(data, "GatewayName", "");
                            messageIn.sendTime = GetHashtableValue(data, "SendTime", DateTime.Now);
                            messageIn.receiveTime = GetHashtableValue(data, "ReceiveTime", DateTime.MaxValue);
                            messageIn.accounting = GetHashtableValue(data, "Accounting", "");
                            messageIn.userId = GetHashtableValue(data, "UserId", "");
                            messageIn.connectorList = GetHashtableValue(data, "ConnectorList", "");
                            messageIn.tlvList = GetHashtableValue(data, "TLVList", "");

                            // Add to messageInList
                            messageInList.Add(messageIn);
                        }
                        else if (packetName == "ConnectorCommand")
                        {
                            // The whole packet table is handed to ModuleCommand, not just a
                            // command field.
                            ModuleCommand = data;
                        }
                        else if (packetName == "ConnectorCommandResponse")
                        {
                            // No action...
                        }
                        else if (packetName == "ChangeProperty")
                        {
                            // Each branch re-reads the Property entry; property names that match
                            // no branch are ignored.
                            if (GetHashtableValue(data, "Property", "") == "TraceLogFolderPath")
                            {
                                TraceLogFolderPath = GetHashtableValue(data, "Value", "");
                            }
                            else if (GetHashtableValue(data, "Property", "") == "Settings")
                            {
                                Configuration = GetHashtableValue(data, "Value", "");
                                // The flag is raised after the new text is stored, so it never
                                // announces a configuration that is not yet in place.
                                ConfigurationChanged = true;
                            }
                            else if (GetHashtableValue(data, "Property", "") == "SettingsXmlFile")
                            {
                                this.settingsXmlFile = GetHashtableValue(data, "Value", "");
                            }
                            else if (GetHashtableValue(data, "Property", "") == "ConfigurationXmlFile")
                            {
                                this.configurationXmlFile = GetHashtableValue(data, "Value", "");
                            }
                            else if (GetHashtableValue(data, "Property", "") == "HTTPCallBacksCSharpScript")
                            {
                                httpCallbackCSharpScript = GetHashtableValue(data, "Value", "");
                            }
                            else if (GetHashtableValue(data, "Property", "") == "GlobalOptions")
                            {
                                // Parsing uses the current httpCallbackCSharpScript, so a
                                // HTTPCallBacksCSharpScript change must come earlier for a csharp
                                // web page to resolve. The flag is raised even when parsing failed
                                // and nothing changed.
                                GetGlobalOptionsFromXml(GetHashtableValue(data, "Value", ""));
                                GlobalOptionsChanged = true;
                            }
                            else if (GetHashtableValue(data, "Property", "") == "ClearStatistics")
                            {
                                // These four are command flags passed straight through; a missing
                                // Value is taken as false.
                                ClearStatistics = GetHashtableValue(data, "Value", false);
                            }
                            else if (GetHashtableValue(data, "Property", "") == "ResetSendLimit")
                            {
                                ResetSendLimit = GetHashtableValue(data, "Value", false);
                            }
                            else if (GetHashtableValue(data, "Property", "") == "PauseSending")
                            {
                                PauseSending = GetHashtableValue(data, "Value", false);
                            }
                            else if (GetHashtableValue(data, "Property", "") == "ResumeSending")
                            {
                                ResumeSending = GetHashtableValue(data, "Value", false);
                            }
                            else if (GetHashtableValue(data, "Property", "") == "ServerStatus")
                            {
                                ServerStatus = GetHashtableValue(data, "Value", "");
                            }
                            else if (GetHashtableValue(data, "Property", "") == "GatewayStatus")
                            {
                                // The status string is a ';' list of ':'-separated entries, and an
                                // entry counts as ready when its second and third fields are both
                                // 1. For A:1:0;B:1:1 the first entry fails and the second passes,
                                // so ActiveSendGatewaysAvailable becomes true. Entries with fewer
                                // than three fields are skipped, and nothing is recomputed or
                                // flagged when the string is unchanged.
                                if (GatewayStatus != GetHashtableValue(data, "Value", ""))
                                {
                                    GatewayStatus = GetHashtableValue(data, "Value", "");
                                    bool foundReadyToSend = false;
                                    string[] gatewayStatusList = GatewayStatus.Split(';');
                                    foreach (string gatewayStatus in gatewayStatusList)
                                    {
                                        string[] statusFields = gatewayStatus.Split(':');
                                        if (statusFields.Length >= 3)
                                        {
                                            string statusReadyToSend = statusFields[2];
                                            if (statusFields[1] == "1" && statusReadyToSend == "1")
                                            {
                                                foundReadyToSend = true;
                                                break;
                                            }
                                        }
                                    }
                                    ActiveSendGatewaysAvailable = foundReadyToSend;
                                    GatewayStatusChanged = true;
                                }
                            }
                            else if (GetHashtableValue(data, "Property", "") == "MessagesInSendQueue")
                            {
                                MessagesInSendQueue = GetHashtableValue(data, "Value", (long)0);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception text is logged and the loop moves on to the next packet.
                        PostEventLog(DateTime.Now, EventWarning, e.Message, e.ToString());
                    }
                }

                // One recomputation after the batch covers every MessageOut addition; the result
                // and incoming capacities are left as they were.
                UpdateMessageOutCapacity();
            }

            return count;
        }

        /// <summary>
        /// Overwrites only the GlobalOptions fields whose elements appear; absent ones keep their
        /// previous values. Element names must match exactly, including the different casing of
        /// HTTPCallbacksEnabled and the HTTPCallBacks* names. A null xmlString throws from Trim
        /// before the try. Any parse error is swallowed after the fields read so far have been
        /// applied, and the csharp substitution is then skipped.
        /// </summary>
        public void GetGlobalOptionsFromXml(string xmlString)
        {
            if (xmlString.Trim() != "")
            {
                // Extract Global options
                try
                {
                    XmlTextReader reader = new XmlTextReader(new StringReader(xmlString));
                    // Stops the reader from resolving external resources such as DTDs referenced
                    // by the input.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.Name == "AdministratorName")
                        {
                            GlobalOptions.adminName = reader.ReadString();
                        }
                        if (reader.Name == "AdministratorFullName")
                        {
                            GlobalOptions.adminFullName = reader.ReadString();
                        }
                        if (reader.Name == "AdminPasswordHash")
                        {
                            GlobalOptions.adminPasswordHash = reader.ReadString();
                        }
                        if (reader.Name == "DateFormat")
                        {
                            GlobalOptions.dateFormat = reader.ReadString();
                        }
                        if (reader.Name == "TimeFormat")
                        {
                            GlobalOptions.timeFormat = reader.ReadString();
                        }
                        if (reader.Name == "DateTimeFormat")
                        {
                            GlobalOptions.dateTimeFormat = reader.ReadString();
                        }
                        if (reader.Name == "UsernamePasswordFileList")
                        {
                            GlobalOptions.usernamePasswordFileList = reader.ReadString();
                        }
                        if (reader.Name == "HTTPCallbacksEnabled")
                        {
                            // Flags are true only for the exact text 1, so 0, true or an empty
                            // element all give false.
                            GlobalOptions.httpCallbacksEnabled = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksWebPage")
                        {
                            GlobalOptions.httpCallBacksWebPage = reader.ReadString();
                        }
                        if (reader.Name == "HTTPCallBacksUsePostMethod")
                        {
                            GlobalOptions.httpCallBacksUsePostMethod = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksUseMinimalClient")
                        {
                            GlobalOptions.httpCallBacksUseMinimalClient = reader.ReadString() == "1";
                        }                        
                        if (reader.Name == "HTTPCallBacksPostMessageOut")
                        {
                            GlobalOptions.httpCallBacksPostMessageOut = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksPostMessageLog")
                        {
                            GlobalOptions.httpCallBacksPostMessageLog = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksPostMessageIn")
                        {
                            GlobalOptions.httpCallBacksPostMessageIn = reader.ReadString() == "1";
                        }

                        if (reader.Name == "HTTPCallBacksMessageOutResponse")
                        {
                            GlobalOptions.httpCallBacksMessageOutResponse = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksMessageInResponse")
                        {
                            GlobalOptions.httpCallBacksMessageInResponse = reader.ReadString() == "1";
                        }
                        if (reader.Name == "HTTPCallBacksTimeout")
                        {
                            // A non-integer timeout throws here and ends the whole parse at this
                            // element.
                            GlobalOptions.httpCallBacksTimeout = reader.ReadElementContentAsInt();
                        }
                    }
                    reader.Close();
                    // The literal web page value csharp is a marker that is replaced by the stored
                    // script text; if no script was received, the web page becomes empty.
                    if (GlobalOptions.httpCallBacksWebPage == "csharp")
                    {
                        GlobalOptions.httpCallBacksWebPage = httpCallbackCSharpScript;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unlike the XML path, this assigns every field, so an absent key resets its option to the
        /// default passed here: callbacks enabled, minimal client and POST on, the four post and
        /// response flags off, and a timeout of 5. Some keys differ from the XML element names,
        /// such as AdminName, AdminFullName and HTTPCallbacksWebPage.
        /// </summary>
        public void GetGlobalOptionsFromHashTable(Hashtable configuration)
        {
            GlobalOptions.dateTimeFormat = GetHashtableValue(configuration, "DateTimeFormat", "");
            GlobalOptions.dateFormat = GetHashtableValue(configuration, "DateFormat", "");
            GlobalOptions.timeFormat = GetHashtableValue(configuration, "TimeFormat", "");
            GlobalOptions.adminPasswordHash = GetHashtableValue(configuration, "AdminPasswordHash", "");
            GlobalOptions.adminName = GetHashtableValue(configuration, "AdminName", "");
            GlobalOptions.adminFullName = GetHashtableValue(configuration, "AdminFullName", "");
            GlobalOptions.usernamePasswordFileList = GetHashtableValue(configuration, "UsernamePasswordFileList", "");
            GlobalOptions.httpCallbacksEnabled = GetHashtableValue(configuration, "HTTPCallbacksEnabled", true);
            GlobalOptions.httpCallBacksUseMinimalClient = GetHashtableValue(configuration, "HTTPCallBacksUseMinimalClient", true);
            GlobalOptions.httpCallBacksWebPage = GetHashtableValue(configuration, "HTTPCallbacksWebPage", "");
            GlobalOptions.httpCallBacksUsePostMethod = GetHashtableValue(configuration, "HTTPCallBacksUsePostMethod", true);
            GlobalOptions.httpCallBacksPostMessageOut = GetHashtableValue(configuration, "HTTPCallBacksPostMessageOut", false);
            GlobalOptions.httpCallBacksPostMessageLog = GetHashtableValue(configuration, "HTTPCallBacksPostMessageLog", false);
            GlobalOptions.httpCallBacksPostMessageIn = GetHashtableValue(configuration, "HTTPCallBacksPostMessageIn", false);
            GlobalOptions.httpCallBacksMessageOutResponse = GetHashtableValue(configuration, "HTTPCallBacksMessageOutResponse", false);
            GlobalOptions.httpCallBacksMessageInResponse = GetHashtableValue(configuration, "HTTPCallBacksMessageInResponse", false);
            // The timeout is read as a long and narrowed to int.
            GlobalOptions.httpCallBacksTimeout = (int)GetHashtableValue(configuration, "HTTPCallBacksTimeout", (long)5);
            if (GlobalOptions.httpCallBacksWebPage == "csharp")
            {
                // Here the script text comes from the same table, not from
                // httpCallbackCSharpScript.
                GlobalOptions.httpCallBacksWebPage = GetHashtableValue(configuration, "HTTPCallBacksCSharpScript", "");
            }
        }

        /// <summary>
        /// Every value is converted to text, and Scheduled is sent as DateTime ticks, so the
        /// default DateTime.MinValue goes out as 0. RecordId and ConnectorName are not included.
        /// Each key appears once, since Hashtable.Add throws on a duplicate.
        /// </summary>
        protected void PostMessageOut(MessageOutInfo messageOut)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageOut");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("To", messageOut.to);
            data.Add("From", messageOut.from);
            data.Add("Message", messageOut.message);
            data.Add("MessageType", messageOut.messageType);
            data.Add("Gateway", messageOut.gateway);
            data.Add("UserId", messageOut.userId);
            data.Add("UserInfo", messageOut.userInfo);
            data.Add("MessageGuid", messageOut.messageGuid);
            data.Add("MessageInfo", messageOut.messageInfo);
            data.Add("Priority", messageOut.priority.ToString());
            data.Add("Accounting", messageOut.accounting);
            data.Add("Scheduled", messageOut.scheduled.Ticks.ToString());
            data.Add("TLVList", messageOut.tlvList);
            data.Add("ValidityPeriod", messageOut.validityPeriod.ToString());

            PostMessageToHost(data);
        }

        /// <summary>
        /// The MessageGuid key carries messageOut.userInfo, matching how the RemoveFromQueue branch
        /// stores the GUID, so an object returned by RemoveFromQueueRequest can be passed here
        /// unchanged.
        /// </summary>
        protected void PostRemoveFromSendQueue(MessageOutInfo messageOut)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "RemoveFromSendQueue");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("MessageGuid", messageOut.userInfo);
            data.Add("UserId", messageOut.userId);

            PostMessageToHost(data);
        }

        /// <summary>
        /// Virtual, so an override also changes the result posted by the RemoveFromQueue branch.
        /// Booleans are sent through bool.ToString as True or False, and both times as ticks, so an
        /// unset receiveTime goes out as the tick count of DateTime.MaxValue.
        /// </summary>
        protected virtual void PostMessageOutResult(MessageOutResultInfo messageOutResult)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageOutResult");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("RecordId", messageOutResult.recordId);
            data.Add("PDU", messageOutResult.pdu);
            data.Add("MessageId", messageOutResult.messageId);
            data.Add("MessageGuid", messageOutResult.messageGuid);
            data.Add("MessageInfo", messageOutResult.messageInfo);
            data.Add("MessageType", messageOutResult.messageType);
            data.Add("MessageParts", messageOutResult.messageParts);
            data.Add("StatusCode", messageOutResult.statusCode.ToString());
            data.Add("StatusText", messageOutResult.statusText);
            data.Add("ErrorCode", messageOutResult.errorCode);
            data.Add("ErrorText", messageOutResult.errorText);
            data.Add("PermanentError", messageOutResult.permanentError.ToString());
            data.Add("SendTime", messageOutResult.sendTime.Ticks.ToString());
            data.Add("ReceiveTime", messageOutResult.receiveTime.Ticks.ToString());
            data.Add("SendStatusRequest", messageOutResult.sendStatusRequest.ToString());
            data.Add("Accounting", messageOutResult.accounting);
            data.Add("ConnectorId", messageOutResult.connectorId);
            data.Add("ConnectorName", messageOutResult.connectorName);
            data.Add("IsSendAttempt", messageOutResult.isSendAttempt.ToString());
            data.Add("StopSendAttempts", messageOutResult.stopSendAttempts.ToString());

            PostMessageToHost(data);
        }

        /// <summary>
        /// MaximumSendAttempts is added as an int rather than text, unlike every other numeric
        /// value posted by this class. recordId may be null, because MessageOutInfo gives it no
        /// initial value.
        /// </summary>
        protected virtual void PostDispatchMessageOut(MessageOutInfo messageOut)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "DispatchMessageOut");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("RecordId", messageOut.recordId);
            data.Add("To", messageOut.to);
            data.Add("From", messageOut.from);
            data.Add("Message", messageOut.message);
            data.Add("MessageType", messageOut.messageType);
            data.Add("Gateway", messageOut.gateway);
            data.Add("BackupGateway", messageOut.backupGateway);
            data.Add("MaximumSendAttempts", messageOut.maximumSendAttempts);
            PostMessageToHost(data);
        }

        /// <summary>
        /// StatusCode is sent as stored. UserId and UserInfo, which the update branch reads, are
        /// not sent back.
        /// </summary>
        protected void PostMessageOutResultUpdate(MessageOutResultInfo messageOutResultUpdate)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageOutResultUpdate");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("MessageId", messageOutResultUpdate.messageId);
            data.Add("MessageGuid", messageOutResultUpdate.messageGuid);
            data.Add("MessageInfo", messageOutResultUpdate.messageInfo);
            data.Add("StatusCode", messageOutResultUpdate.statusCode);
            data.Add("StatusText", messageOutResultUpdate.statusText);
            data.Add("ErrorCode", messageOutResultUpdate.errorCode);
            data.Add("ErrorText", messageOutResultUpdate.errorText);
            data.Add("ReceiveTime", messageOutResultUpdate.receiveTime.Ticks.ToString());
            data.Add("SendStatusRequest", messageOutResultUpdate.sendStatusRequest.ToString());
            data.Add("Accounting", messageOutResultUpdate.accounting);
            data.Add("Receipt", messageOutResultUpdate.receipt);
            data.Add("TLVList", messageOutResultUpdate.tlvList);

            PostMessageToHost(data);
        }

        /// <summary>
        /// Carries only the module identity; no message identifier is included.
        /// </summary>
        protected void PostMessageOutResultHandled()
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageOutResultHandled");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);

            PostMessageToHost(data);
        }

        /// <summary>
        /// CombineMultipartMessages is encoded as 1 or 0, whereas the boolean entries of
        /// PostMessageOutResult use True or False. The three part counters go out as decimal text,
        /// -1 included.
        /// </summary>
        protected void PostMessageIn(MessageInInfo messageIn)
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageIn");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);
            data.Add("SendTime", messageIn.sendTime.Ticks.ToString());
            data.Add("ReceiveTime", messageIn.receiveTime.Ticks.ToString());
            data.Add("To", messageIn.to);
            data.Add("From", messageIn.from);
            data.Add("Message", messageIn.message);
            data.Add("MessageType", messageIn.messageType);
            data.Add("MessageId", messageIn.messageId);
            data.Add("MessagePart", messageIn.messagePart.ToString());
            data.Add("TotalMessageParts", messageIn.totalMessageParts.ToString());
            data.Add("ReceivedMessageParts", messageIn.receivedMessageParts.ToString());
            data.Add("CombineMultipartMessages", messageIn.combineMultipartMessages ? "1" : "0");            
            data.Add("SMSC", messageIn.smsc);
            data.Add("PDU", messageIn.pdu);
            data.Add("Accounting", messageIn.accounting);
            data.Add("UserId", messageIn.userId);
            data.Add("ConnectorList", messageIn.connectorList);
            data.Add("TLVList", messageIn.tlvList);

            PostMessageToHost(data);
        }

        /// <summary>
        /// Like PostMessageOutResultHandled, this carries only the module identity.
        /// </summary>
        protected void PostMessageInHandled()
        {
            Hashtable data = new Hashtable();
            data.Add("PacketName", "MessageInHandled");
            data.Add("ModuleId", moduleId);
            data.Add("ModuleName", moduleName);

            PostMessageToHost(data);
        }

        //
        // MessageOut
        //

        public MessageOutInfo GetMessageOut()
        {
            // A null type selects the first non-pending message of any type.
            return GetMessageOut(null);
        }

        /// <summary>
        /// Returns the first queued message that is not pending and matches messageType, marks it
        /// pending and stamps sendStartTime; returns null when none qualifies. The message stays in
        /// messageOutList, so it still counts against capacity and PendingMessageOutCount. Each
        /// call walks past every pending entry before finding work.
        /// </summary>
        public MessageOutInfo GetMessageOut(string messageType)
        {
            MessageOutInfo messageOut = null;

            foreach (MessageOutInfo messageOut2 in messageOutList)
            {
                if (!messageOut2.pending) // Not sent yet...
                {
                    if (messageType == null || messageType == messageOut2.messageType)
                    {
                        messageOut2.pending = true;
                        messageOut2.sendStartTime = DateTime.Now;
                        messageOut = messageOut2;
                        break;
                    }
                }
            }

            return messageOut;
        }

        /// <summary>
        /// Counts every queued message, whether or not GetMessageOut has already handed it out.
        /// </summary>
        public long PendingMessageOutCount
        {
            get
            {
                return messageOutList.Count;
            }
        }

        /// <summary>
        /// Dequeues from the front, draining all plain results before any update, and sets update
        /// to match the queue the item came from. Returns null when both queues are empty.
        /// </summary>
        public MessageOutResultInfo GetMessageOutResult()
        {
            MessageOutResultInfo messageOutResult = null;
            if (messageOutResultList.Count > 0)
            {
                messageOutResult = (MessageOutResultInfo)messageOutResultList[0];
                messageOutResult.update = false;
                messageOutResultList.RemoveAt(0);
            }
            else if (messageOutResultUpdateList.Count > 0)
            {
                messageOutResult = (MessageOutResultInfo)messageOutResultUpdateList[0];
                messageOutResult.update = true;
                messageOutResultUpdateList.RemoveAt(0);
            }
            return messageOutResult;
        }

        /// <summary>
        /// Dequeues first-in first-out and returns null when the queue is empty.
        /// </summary>
        public StatusUpdateRequestInfo GetStatusUpdateRequest()
        {
            StatusUpdateRequestInfo request = null;
            if (statusUpdateRequestList.Count > 0)
            {
                request = (StatusUpdateRequestInfo)statusUpdateRequestList[0];
                statusUpdateRequestList.RemoveAt(0);
            }
            return request;
        }

        //
        // MessageIn
        //

        public MessageInInfo GetMessageIn()
        {
            // Dequeues first-in first-out; taking an item does not recompute MessageInCapacity.
            MessageInInfo messageIn = null;

            if (messageInList.Count > 0)
            {
                messageIn = (MessageInInfo)messageInList[0];
                messageInList.RemoveAt(0);
            }

            return messageIn;
        }

        //
        // Message capacity
        //

        protected bool AcceptMessageOut
        {
            // The setter recomputes capacity only when the value actually changes, so assigning
            // the current value reports nothing.
            get
            {
                return acceptMessageOut;
            }
            set
            {
                if (acceptMessageOut != value)
                {
                    acceptMessageOut = value;
                    UpdateMessageOutCapacity();
                }
            }
        }
        /// <summary>
        /// Free slots are ConcurrentCalls minus the queued messages, clamped at 0. With 10 or more
        /// calls, fewer than 40% free (integer division) reports 0: for 10 calls and 7 queued, 3 is
        /// below 4 and gives 0, while 6 queued gives 4 and is reported. Below 10 calls no threshold
        /// applies, so 5 calls with 4 queued reports 1.
        /// </summary>
        protected void UpdateMessageOutCapacity()
        {
            long capacity = 0;
            if (AcceptMessageOut)
            {
                capacity = ConcurrentCalls - messageOutList.Count;
                if (capacity < 0)
                {
                    capacity = 0;
                }

                if (ConcurrentCalls >= 10 && capacity < ConcurrentCalls * 4 / 10)
                {
                    capacity = 0; // Load balanced acceptance of MessageOut..., more likely to accept when capacity is available...
                }

                UpdateStatus("MessageOutCapacity", capacity.ToString());
            }
            else
            {
                UpdateStatus("MessageOutCapacity", "0");
            }
        }
        /// <summary>
        /// Raw ConcurrentCalls minus queue length, without clamping or the 40% threshold, so it can
        /// be negative and can differ from the value UpdateMessageOutCapacity reports.
        /// </summary>
        protected long MessageOutCapacity
        {
            get
            {
                return ConcurrentCalls - messageOutList.Count;
            }
        }

        /// <summary>
        /// As with AcceptMessageOut, capacity is reported again only when the value changes.
        /// </summary>
        protected bool AcceptMessageOutResult
        {
            get
            {
                return acceptMessageOutResult;
            }
            set
            {
                if (acceptMessageOutResult != value)
                {
                    acceptMessageOutResult = value;
                    UpdateMessageOutResultCapacity();
                }
            }
        }
        /// <summary>
        /// With forcedMessageOutResultCapacity at -1, the value is ConcurrentCalls minus both
        /// result queues, clamped at 0. For example, one call with a result and an update queued
        /// gives -1, which is reported as 0. Any other forced value, including 0, is reported as
        /// is.
        /// </summary>
        protected void UpdateMessageOutResultCapacity()
        {
            long capacity = 0;
            if (AcceptMessageOutResult)
            {
                if (forcedMessageOutResultCapacity == -1)
                {
                    capacity = ConcurrentCalls - (messageOutResultList.Count + messageOutResultUpdateList.Count);
                    if (capacity < 0)
                    {
                        capacity = 0;
                    }
                }
                else
                {
                    capacity = forcedMessageOutResultCapacity;
                }

                UpdateStatus("MessageOutResultCapacity", capacity.ToString());
            }
            else
            {
                UpdateStatus("MessageOutResultCapacity", "0");
            }
        }
        /// <summary>
        /// Gets and sets the forced value, not the computed one. Setting it reports nothing until
        /// UpdateMessageOutResultCapacity runs, and setting -1 returns to computed mode.
        /// </summary>
        protected long MessageOutResultCapacity
        {
            get
            {
                return forcedMessageOutResultCapacity;
            }
            set
            {
                forcedMessageOutResultCapacity = value;
            }
        }

        /// <summary>
        /// The forced incoming capacity, with the same -1 convention; UpdateMessageInCapacity must
        /// run for a new value to be reported.
        /// </summary>
        protected long MessageInCapacity
        {
            get
            {
                return forcedMessageInCapacity;
            }
            set
            {
                forcedMessageInCapacity = value;
            }
        }

        protected bool AcceptMessageIn
        {
            get
            {
                return acceptMessageIn;
            }
            set
            {
                if (acceptMessageIn != value)
                {
                    acceptMessageIn = value;
                    UpdateMessageInCapacity();
                }
            }
        }
        /// <summary>
        /// Mirrors UpdateMessageOutResultCapacity, but counts messageInList and uses
        /// forcedMessageInCapacity.
        /// </summary>
        protected void UpdateMessageInCapacity()
        {
            long capacity = 0;
            if (AcceptMessageIn)
            {
                if (forcedMessageInCapacity == -1)
                {
                    capacity = ConcurrentCalls - messageInList.Count;
                    if (capacity < 0)
                    {
                        capacity = 0;
                    }
                }
                else
                {
                    capacity = forcedMessageInCapacity;
                }

                UpdateStatus("MessageInCapacity", capacity.ToString());
            }
            else
            {
                UpdateStatus("MessageInCapacity", "0");
            }
        }

        protected bool AcceptStatusUpdateRequest
        {
            get
            {
                return acceptStatusUpdateRequest;
            }
            set
            {
                if (acceptStatusUpdateRequest != value)
                {
                    acceptStatusUpdateRequest = value;
                    UpdateAcceptStatusUpdateRequest();
                }
            }
        }
        /// <summary>
        /// Capacity comes from the outgoing message queue, not from statusUpdateRequestList. It is
        /// clamped like UpdateMessageOutCapacity but has no 40% threshold. Only the
        /// AcceptStatusUpdateRequest setter calls it here.
        /// </summary>
        protected void UpdateAcceptStatusUpdateRequest()
        {
            long capacity = 0;
            if (AcceptStatusUpdateRequest)
            {
                capacity = ConcurrentCalls - messageOutList.Count;
                if (capacity < 0)
                {
                    capacity = 0;
                }

                UpdateStatus("StatusUpdateRequestCapacity", capacity.ToString());
            }
            else
            {
                UpdateStatus("StatusUpdateRequestCapacity", "0");
            }
        }

        /// <summary>
        /// Plain setter with no status update; it only decides whether unmatched RemoveFromQueue
        /// packets are queued for RemoveFromQueueRequest.
        /// </summary>
        protected bool AcceptRemoveFromQueueRequest
        {
            get
            {
                return acceptRemoveFromQueueRequest;
            }
            set
            {
                acceptRemoveFromQueueRequest = value;
            }
        }
        /// <summary>
        /// Dequeues the oldest removal request or returns null. Only recordId, userId and userInfo
        /// (holding the packet's MessageGuid) come from the packet. messageGuid is a fresh GUID
        /// from the MessageOutInfo initializer, so match on userInfo.
        /// </summary>
        public MessageOutInfo RemoveFromQueueRequest()
        {
            MessageOutInfo messageOut = null;
            if (removeFromQueueRequestList.Count > 0)
            {
                messageOut = (MessageOutInfo)removeFromQueueRequestList[0];
                removeFromQueueRequestList.RemoveAt(0);
            }
            return messageOut;
        }

        /// <summary>
        /// Rewrites a destination address with either a regex rule or a ';'-separated list of
        /// templates. It returns toAddress unchanged when either argument is null, the list is
        /// blank, nothing matches or a step throws.
        /// </summary>
        public static string GetToAddressFromTemplate(string numberTemplateList, string toAddress)
        {
            string number = toAddress;
            if (numberTemplateList != null && toAddress != null)
            {
                if (numberTemplateList.Trim().Length > 0)
                {
                    // Check for regex format 'regex: <pattern> replace: <replacement> template: <template>'
                    string regexPart = "";
                    string regexReplacePart = "";
                    string regexTemplatePart = null;
                    // The prefix test ignores case; keyword positions are found in the lower-cased
                    // copy and then used to slice the original string.
                    if (numberTemplateList.ToLowerInvariant().StartsWith("regex:"))
                    {
                        try
                        {
                            // The offsets 6, 8 and 9 used below are the lengths of regex:,
                            // replace: and template:, so each slice starts just past its keyword.
                            int regexOffset = 6;
                            int replacePart = numberTemplateList.ToLowerInvariant().IndexOf("replace:");
                            int templatePart = numberTemplateList.ToLowerInvariant().IndexOf("template:");

                            regexPart = numberTemplateList.Substring(6).Trim();
                            if (replacePart >= 0 && 
                                replacePart >= regexOffset)
                            {
                                regexPart = numberTemplateList.Substring(6, replacePart - 6).Trim();
                                // With both keywords, the replacement is the text between them and
                                // the template is everything after template:. A template keyword
                                // placed before replace: is not recognised, and the replacement
                                // then runs to the end of the string.
                                if (templatePart >= 0 && 
                                    templatePart >= replacePart)
                                {
                                    regexReplacePart = numberTemplateList.Substring(replacePart + 8, templatePart - (replacePart + 8)).Trim();
                                    regexTemplatePart = numberTemplateList.Substring(templatePart + 9).Trim();
                                }
                                else
                                {
                                    regexReplacePart = numberTemplateList.Substring(replacePart + 8).Trim();
                                }
                            }
                            else if (templatePart >= 0 &&
                                     templatePart > regexOffset)
                            {
                                // With only template:, regexReplacePart stays empty, so matches of
                                // the pattern are deleted before the template stage.
                                regexPart = numberTemplateList.Substring(6, templatePart - 6).Trim();
                                regexTemplatePart = numberTemplateList.Substring(templatePart + 9).Trim();
                            }

                            // Example: regex: ^00 replace: + applied to 0012345 yields +12345. An
                            // invalid pattern throws, and the catch keeps the address as given.
                            number = Regex.Replace(toAddress, regexPart, regexReplacePart);
                            if (regexTemplatePart != null)
                            {
                                // Use number as toAddress for template conversion and continue with the template part
                                toAddress = number;
                                // The regex output becomes the input to the template stage below,
                                // and the template text replaces the rule list.
                                numberTemplateList = regexTemplatePart;
                            }
                        }
                        catch (Exception)
                        {
                            number = toAddress;
                        }
                    }

                    // If not regex or regex template continue...
                    if (!numberTemplateList.ToLowerInvariant().StartsWith("regex:") ||
                        regexTemplatePart != null)
                    {
                        try
                        {
                            // Templates are tried in order and the first match wins. Bracketed
                            // text is inserted literally. The characters outside brackets form a
                            // mask that must have exactly the address's length, where # matches
                            // any character and anything else must match exactly.
                            string[] templList = numberTemplateList.Trim().Split(';');
                            foreach (string templ in templList)
                            {
                                string t = templ.Trim();
                                string template = "";
                                bool match = false;
                                bool findPart = false;
                                if (t.Length > 0)
                                {
                                    foreach (char c in t)
                                    {
                                        if (c == '[')
                                        {
                                            findPart = true;
                                        }
                                        else if (c == ']')
                                        {
                                            findPart = false;
                                        }
                                        else if (!findPart)
                                        {
                                            // template collects only the mask, so [+99]0#####
                                            // yields 0##### with length 6.
                                            template += c;
                                        }
                                    }
                                    if (template.Length == toAddress.Length)
                                    {
                                        match = true;
                                        for (int i = 0; i < template.Length; i++)
                                        {
                                            if (template[i] != '#' &&
                                                template[i] != toAddress[i])
                                            {
                                                match = false;
                                            }
                                        }
                                    }
                                    // The output is built in template order: bracketed text is
                                    // copied, a # position copies the address character at the
                                    // same index, and a fixed mask character is dropped. For
                                    // [+99]0##### and 012345 this gives +99 followed by 12345,
                                    // which is +9912345.
                                    if (match)
                                    {
                                        number = "";
                                        int index = 0;
                                        foreach (char c in t)
                                        {
                                            switch (c)
                                            {
                                                case '[':
                                                    findPart = true;
                                                    break;
                                                case ']':
                                                    findPart = false;
                                                    break;
                                                default:
                                                    if (findPart)
                                                    {
                                                        number += c;
                                                    }
                                                    break;
                                            }
                                            // The c != ']' test stops a closing bracket from
                                            // advancing index, since findPart is already false by
                                            // then; only mask characters step through template and
                                            // toAddress together.
                                            if (!findPart && c != ']')
                                            {
                                                if (template[index] == '#')
                                                {
                                                    number += toAddress[index];
                                                }
                                                index++;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Falls back to toAddress, which in the regex-plus-template form
                            // already holds the regex output.
                            number = toAddress;
                        }
                    }
                }
            }
            return number;
        }

        /// <summary>
        /// Scans for License elements and reads MaxConnectors inside each. 4 gives Basic, -1 or
        /// int.MaxValue gives Full, and any other value leaves the current result, so a later
        /// License element can override an earlier one. Null or malformed input is swallowed, and
        /// whatever was found so far is returned, Light by default.
        /// </summary>
        public static LicenseType GetLicenseType(string licenseInfo)
        {
            LicenseType licenseType = LicenseType.Light;

            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(licenseInfo));
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.Name == "License")
                    {
                        // The inner loop runs until the reader comes back to the License element's
                        // depth, which happens at its end tag.
                        int licenseDepth = reader.Depth;
                        reader.Read();
                        while (reader.Depth != licenseDepth)
                        {
                            if (reader.Name == "MaxConnectors")
                            {
                                int maxconnectors = reader.ReadElementContentAsInt();
                                if (maxconnectors == 4)
                                {
                                    licenseType = LicenseType.Basic;
                                }
                                if (maxconnectors == -1 ||
                                    maxconnectors == int.MaxValue)
                                {
                                    licenseType = LicenseType.Full;
                                }
                            }
                            reader.Read();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return licenseType;
        }

        /// <summary>
        /// Accepts entries separated by ',' or ';', each an hour H or an hour and quarter H.Q, and
        /// returns them zero-padded as HH or HH.Q, sorted. Whole hours are collected in a first
        /// pass so the second pass can drop quarters their hour already covers. Example:
        /// 8;9.2,8.3,23.4,24 gives 08, 09.2 and 23.4, because 8.3 is covered by 08 and 24 is out of
        /// range.
        /// </summary>
        public static string[] ParseQuietHourList(string quietHourListString)
        {
            List<string> quietHourList = new List<string>();
            try
            {
                string[] intervalList = (quietHourListString).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string interval in intervalList)
                {
                    try
                    {
                        // Non-numeric entries throw and are skipped one at a time; entries with
                        // more than one dot are ignored by both passes.
                        string[] parts = interval.Split('.');
                        if (parts.Length == 1)
                        {
                            int h = Convert.ToInt32(parts[0]);
                            if (h >= 0 && h <= 23 &&
                                !quietHourList.Contains(h.ToString("00")))
                            {
                                quietHourList.Add(h.ToString("00"));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                foreach (string interval in intervalList)
                {
                    try
                    {
                        string[] parts = interval.Split('.');
                        if (parts.Length == 2)
                        {
                            int h = Convert.ToInt32(parts[0]);
                            int m = Convert.ToInt32(parts[1]);
                            string s = "";
                            if (h >= 0 && h <= 23)
                            {
                                s = h.ToString("00");
                                // A quarter outside 1 to 4 leaves s as the bare hour, so 8.5 or
                                // 8.0 adds the whole hour 08 in this second pass.
                                if (m >= 1 && m <= 4)
                                {
                                    s += "." + m.ToString();
                                }
                                if (!quietHourList.Contains(h.ToString("00")) &&
                                    !quietHourList.Contains(s))
                                {
                                    quietHourList.Add(s);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // A null string makes Split throw inside the outer try, so the result is an empty
            // array. Sorting with the default string comparer puts 08 before 08.1 and 08.1 before
            // 09.
            quietHourList.Sort();

            return quietHourList.ToArray();
        }

        /// <summary>
        /// Joins the parsed list with ';', so 8;9.2,8.3 becomes 08;09.2; input with no valid entry
        /// yields an empty string.
        /// </summary>
        public static string NormalizeQuietHourList(string quietHourListString)
        {
            string s = "";
            string[] quietHourList = ParseQuietHourList(quietHourListString);
            foreach (string quietHour in quietHourList)
            {
                if (s != "")
                {
                    s += ";";
                }
                s += quietHour;
            }
            return s;
        }

        /// <summary>
        /// Uses local time, mapping minutes 0–14, 15–29, 30–44 and 45–59 to quarters 1–4, so 09:20
        /// is checked against 09 and 09.2. Entries must be in the zero-padded form
        /// ParseQuietHourList produces; a raw 9 never matches. A null or empty list means the time
        /// is never quiet.
        /// </summary>
        public static bool IsQuietHour(string[] quietHourList)
        {
            if (quietHourList == null ||
                quietHourList.Length == 0)
            {
                return false;
            }

            DateTime time = DateTime.Now;
            string quietHour = ""; // HH.M
            string h = time.Hour.ToString("00");

            if (time.Minute >= 0 && time.Minute <= 14)
            {
                quietHour = h + ".1";
            }
            if (time.Minute >= 15 && time.Minute <= 29)
            {
                quietHour = h + ".2";
            }
            if (time.Minute >= 30 && time.Minute <= 44)
            {
                quietHour = h + ".3";
            }
            if (time.Minute >= 45 && time.Minute <= 59)
            {
                quietHour = h + ".4";
            }


            foreach (string qh in quietHourList)
            {
                if (h == qh || // Hour match
                    quietHour == qh) // HH.B match (B=quarter of hour)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses from:to pairs of hexadecimal character codes separated by ';' or ','. Fields
        /// beyond the second are ignored, entries without a pair or with bad hex are skipped, and
        /// the first mapping for a code wins. Example: 41:61;42:62,41:7A gives 0x41 to 0x61 and
        /// 0x42 to 0x62. A null string throws from Split, which is outside the try.
        /// </summary>
        public static Dictionary<int, int> ParseCharacterMap(string characterMapString)
        {
            Dictionary<int, int> characterMap = new Dictionary<int, int>();
            string[] l1 = (characterMapString).Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s1 in l1)
            {
                string[] l2 = (s1).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (l2.Length > 1)
                {
                    try
                    {
                        int a = Convert.ToInt32(l2[0], 16);
                        int b = Convert.ToInt32(l2[1], 16);
                        if (!characterMap.ContainsKey(a))
                        {
                            characterMap.Add(a, b);
                        }
                    }
                    catch
                    {
                    }

                }
            }
            return characterMap;
        }

        /// <summary>
        /// Rebuilds the map as uppercase hex with at least two digits, so a:1;a:2 becomes 0A:01;
        /// pairs appear in the dictionary's enumeration order.
        /// </summary>
        public static string NormalizeCharacterMap(string characterMapString)
        {
            string s = "";
            Dictionary<int, int> characterMap = ParseCharacterMap(characterMapString);
            foreach (int a in characterMap.Keys)
            {
                int b = characterMap[a];
                if (s != "")
                {
                    s += ";";
                }
                s += a.ToString("X2") + ":" + b.ToString("X2");
            }
            return s;
        }

        /// <summary>
        /// DES-encrypts the text, written through a StreamWriter, with the same key and IV bytes
        /// DecryptString uses, so the two round-trip. Returns Base64, or an empty string if
        /// anything throws. DES needs an 8-byte key, which the UTF-8 key text supplies.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            // Encryption using DES software
            try
            {
                byte[] encrypted;
                using (DES des = System.Security.Cryptography.DES.Create())
                {
                    byte[] key = System.Text.Encoding.UTF8.GetBytes("CHANGEME");
                    byte[] iv = new byte[8];
                    des.Key = key;
                    des.IV = iv;

                    ICryptoTransform encryptor = des.CreateEncryptor(des.Key, des.IV);
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the StreamWriter closes the CryptoStream, which writes the
                            // final padded block; that is why ToArray is called only after the
                            // writer's using block has ended.
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(encrypted);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses EncryptString. Invalid Base64, a wrong length or bad padding throws and returns
        /// an empty string, which looks the same as a successful decryption of an empty plaintext.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            // Decryption
            try
            {
                byte[] encrypted = Convert.FromBase64String(cipherText);

                using (DES des = System.Security.Cryptography.DES.Create())
                {
                    byte[] key = Encoding.UTF8.GetBytes("CHANGEME");
                    byte[] iv = new byte[8];
                    des.Key = key;
                    des.IV = iv;

                    string plainText;
                    ICryptoTransform decryptor = des.CreateDecryptor(des.Key, des.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(encrypted))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // Read the decrypted bytes from the decrypting stream.
                                plainText = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                    return plainText;
                }
            }
            catch
            {
                return "";
            }
        }

        //
        // MessageOut public data
        //
        public class MessageOutInfo
        {
            /// <summary>
            /// recordId has no initializer and stays null until set. messageGuid gets a fresh GUID
            /// per instance, which HandleMessageListFromHost overwrites for MessageOut packets.
            /// </summary>
            public string recordId;
            public string from = "";
            public string to = "";
            public string message = "";
            public string messageType = "";
            public string messageParts = "1";
            public string gateway = "";
            public string backupGateway = "";
            /// <summary>
            /// Sent as MaximumSendAttempts by PostDispatchMessageOut.
            /// </summary>
            public int maximumSendAttempts = 3;
            public string userId = "";
            public string userName = "";
            public string userInfo = "";
            public string userIndex = "";
            public string messageGuid = System.Guid.NewGuid().ToString();
            public string messageInfo = "";
            public string accounting = "";
            public long validityPeriod;
            public string tlvList = "";
            public long priority;
            public DateTime recordCreateTime = DateTime.Now;
            public DateTime sendStartTime = DateTime.Now;
            /// <summary>
            /// PostMessageOut sends this MinValue default as the tick count 0.
            /// </summary>
            public DateTime scheduled = DateTime.MinValue;

            /// <summary>
            /// Set by GetMessageOut. Pending entries are skipped by later GetMessageOut calls and
            /// cannot be withdrawn directly by a RemoveFromQueue packet.
            /// </summary>
            public bool pending;
            public System.Exception httpCallbackException = null;

            public string httpCallbackInfo = "";
            public string httpCallbackQuery = "";
            public string httpCallbackResult = "";
            public int sessionCount = 0;
            public bool closeConnection = false;
            public string errorCode = "";
            public string errorText = "";            
            public string pdu = "";
            public string connectorName = "";
        }

        //
        // MessageOutResult public data
        //
        public class MessageOutResultInfo
        {
            /// <summary>
            /// recordId and statusCode start as the text -1; receiveTime starts at
            /// DateTime.MaxValue and sendTime at construction time.
            /// </summary>
            public string recordId = "-1";
            public string from = "";
            public string to = "";
            public string message = "";
            public string messageType = "";
            public string messageParts = "1";
            public string gatewayId = "";
            public string gatewayName = "";
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.MaxValue;
            public string messageId = "";
            public string statusCode = "-1";
            public string statusText = "";
            public string resultTrace = "";
            public string errorCode = "";
            public string errorText = "";
            public bool permanentError = false;
            public string pdu = "";
            public string userId = "";
            public string userInfo = "";
            public string messageGuid = System.Guid.NewGuid().ToString();
            public string messageInfo = "";
            public string accounting = "";
            public string receipt = "";
            public string tlvList = "";
            public bool sendStatusRequest = false;
            /// <summary>
            /// Shows whether GetMessageOutResult took the item from the update queue rather than
            /// the plain results.
            /// </summary>
            public bool update = false;

            public System.Exception httpCallbackException = null;
            public string httpCallbackInfo = "";
            public string httpCallbackQuery = "";
            public string httpCallbackResult = "";
            public bool stopSendAttempts = false;
            public string connectorId = "";
            public string connectorName = "";
            /// <summary>
            /// True unless a MessageOutResult packet says otherwise; posted back as IsSendAttempt.
            /// </summary>
            public bool isSendAttempt = true;
        }

        //
        // MessageIn public data
        //
        public class MessageInInfo
        {
            public System.Exception httpCallbackException = null;

            /// <summary>
            /// recordId is numeric here, unlike the string ids of the outgoing types, and
            /// receiveTime defaults to construction time rather than the DateTime.MaxValue used by
            /// MessageOutResultInfo.
            /// </summary>
            public long recordId = -1;
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string from = "";
            public string to = "";
            public string message = "";
            public string messageId = "";
            public string messageType = "";
            public long messageStatus = -1;
            public string statusString = "";
            /// <summary>
            /// These counters start at 1, but MessageIn packets that omit them fill in -1.
            /// </summary>
            public long messagePart = 1;
            public long totalMessageParts = 1;
            public long receivedMessageParts = 1;
            /// <summary>
            /// Not read from MessageIn packets; PostMessageIn sends it as 1 or 0.
            /// </summary>
            public bool combineMultipartMessages = true;
            public string gatewayId = "";
            public string gatewayName = "";
            public string connectorId = "";
            public string smsc = "";
            public string pdu = "";
            public string userId = "";
            public string connectorList = "";
            public string accounting = "";
            public string tlvList = "";

            public string httpCallbackInfo = "";
            public string httpCallbackQuery = "";
            public string httpCallbackResult = "";
        }

        //
        // StatusUpdateRequest public data...
        //
        public class StatusUpdateRequestInfo
        {
            /// <summary>
            /// Null until assigned; the StatusUpdateRequest branch fills it from the packet's
            /// MessageId entry.
            /// </summary>
            public string messageId;
        }
    }
}
