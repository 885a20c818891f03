/*
 * Holds this plugin's configuration and statistics as plain field classes with defaults, and
 * converts them to and from XML strings. GetConfigurationFromXml pulls one gateway's settings out
 * of a larger configuration document, using GetGatewayConfigurationFromXml and then
 * GetGatewayInfoFromXml, together with the connectors that list that gateway. SetGatewayInfoToXml
 * writes the GatewayInfo block back with the element names the reader expects. The statistics pair
 * uses the same element names in both directions and stores the time as a tick count. Most readers
 * walk an element's children by recording its depth, reading one node, and looping until the
 * reader is back at that depth.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;

namespace HTTPGateway
{
    public class PluginData
    {
        /// <summary>
        /// Result of GetConfigurationFromXml: the matching gateway's settings and the connectors
        /// routed to it.
        /// </summary>
        public class Configuration
        {
            public Gateway gateway = new Gateway();
            /// <summary>
            /// Starts as an empty array, so callers can loop over it without a null check when no
            /// connector matches.
            /// </summary>
            public Connector[] connectorList = new Connector[0];
        }
        public class Gateway
        {
            public bool enabled = false;
            public bool sendEnabled = false;
            public bool receiveEnabled = false;
            public string gatewayId = "";
            public string name = "";
            public string type = "";
            public GatewayInfo gatewayInfo = new GatewayInfo();
        }
        /// <summary>
        /// The field initializers are the defaults kept for any element missing from the XML read
        /// by GetGatewayInfoFromXml.
        /// </summary>
        public class GatewayInfo
        {
            public bool logCommunicationToFile = false;
            /// <summary>
            /// Parsed as a 64-bit number; its default of 20 matches the MaxBatchSize default in the
            /// manifest.
            /// </summary>
            public long maximumBatchSize = 20;
            public string numberTemplate = "";
            public string sourceAddressTemplate = "";
            public bool enableHttpCallBacks = true;
            public string quietHours = "";
            public string httpGatewayName = "Generic HTTP Gateway";

            public bool useGenericHTTPGateway = true;
            public string httpWebPage = "http://www.hostname.com/webpage.html";
            public bool httpAuthentication = false;
            public string httpUsername = "";
            public string httpPassword = "";
            public bool httpAcceptHTTPResponse = false;
            public string httpResponse = "";
            public string httpQuery = "to=[to]&message=[message-text]";
            public bool httpClientUsePostMethod = false;
            public MessageEncoding httpMessageEncoding = MessageEncoding.Unicode;
            public int httpMaxMessageLength = 160;
            public int httpTimeout = 30000; // thirty seconds

            public ScriptLanguage scriptLanguage = ScriptLanguage.CSharp;
            public string scriptName = "";
            public bool scriptSourceCustomized = false;

            /// <summary>
            /// Keyed by the ScriptVariable Name attribute; for a repeated name the reader keeps the
            /// first value.
            /// </summary>
            public Dictionary<string, string> scriptVariableList = new Dictionary<string, string>();
            public bool showAdvancedOptions = false;
        }
        public class Connector
        {
            /// <summary>
            /// Returning Name makes a connector display as its name wherever it is turned into
            /// text.
            /// </summary>
            public override string ToString()
            {
                return this.Name;
            }
            public string Name = "";
            public string connectorId = "";
            public bool sendEnabled = false;
            public bool receiveEnabled = false;
            /// <summary>
            /// Set from the SendUsage attribute, falling back to Primary when that attribute is
            /// missing or not a whole number.
            /// </summary>
            public GatewaySendUsage sendUsage = GatewaySendUsage.None;
        }
        public class GatewayStatistics
        {
            /// <summary>
            /// Stays DateTime.MinValue until a StatisticsTime element is read; it is written and
            /// read as a tick count.
            /// </summary>
            public DateTime statisticsTime = DateTime.MinValue;
            public long sentMessages = 0;
            public long failedMessages = 0;
            public long receivedMessages = 0;
            public string credits = "";
            public long lastMessageId = 0;
        }
        public class ServerStatistics
        {
            public bool active = false;
            public DateTime statisticsTime = DateTime.MinValue;
            public string gatewayStatus = "";
        }
        /// <summary>
        /// Enum values are stored in XML by number, and Enum.ToObject in the readers accepts
        /// numbers outside these names without error.
        /// </summary>
        public enum GatewaySendUsage
        {
            None = 0,
            Primary = 1,
            Backup = 2
        }
        public enum MessageEncoding
        {
            Unicode = 0,
            GsmDefaultAlphabet = 1,
            Ascii = 2,
            UnicodeHex2 = 3,
            UnicodeHex4 = 4,
            AsciiHex2 = 5
        }
        public enum ScriptLanguage
        {
            CSharp = 0,
            VisualBasic = 1
        }
        /// <summary>
        /// Builds the manifest the host reads: plugin identity, descriptions taken from resources,
        /// and default Enabled, SendEnabled and ReceiveEnabled flags written as "1", plus a
        /// MaxBatchSize of 20.
        /// </summary>
        public static string GetManifest()
        {
            string manifest = "";
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writerXml = new XmlTextWriter(stringWriter);

            writerXml.Formatting = Formatting.Indented;
            writerXml.WriteStartElement("PluginManifest");
                writerXml.WriteElementString("PluginType", "Gateway");
                writerXml.WriteElementString("PluginName", "HTTPGateway");
                writerXml.WriteElementString("PluginCategory", "Scripting");
                writerXml.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
                writerXml.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
                writerXml.WriteStartElement("DefaultConfiguration");
                    writerXml.WriteElementString("Enabled", "1");
                    writerXml.WriteElementString("SendEnabled", "1");
                    writerXml.WriteElementString("ReceiveEnabled", "1");
                    writerXml.WriteElementString("MaxBatchSize", "20");
                writerXml.WriteEndElement();
            writerXml.WriteEndElement();
            
            writerXml.Close();
            manifest = stringWriter.ToString();
            return manifest;
        }
        /// <summary>
        /// Scans a whole configuration document for two things: the Gateway element whose Id equals
        /// moduleId, and every Connector whose GatewayList names that id. When no Gateway matches,
        /// the result keeps a default Gateway.
        /// </summary>
        public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
        {
            Configuration configuration = new Configuration();
            string gatewayId;
            string connectorName;
            string connectorId;
            bool gatewayEnabled = false;
            bool sendEnabled = false;
            bool receiveEnabled = false;
            int depth;
            Connector connector;
            Gateway gateway;
            ArrayList gatewayList = new ArrayList();
            XmlTextReader readerXml = new XmlTextReader(new StringReader(xmlString));
            // ReadOuterXml below leaves the reader on the node after the Gateway element. If that
            // node is the next Gateway, a plain Read() would skip it, so the condition first
            // checks whether the reader already stands on one.
            while ((readerXml.NodeType == XmlNodeType.Element && readerXml.Name == "Gateway") || readerXml.Read())
            {
                if (readerXml.Name == "Gateway")
                {
                    gatewayId = readerXml.GetAttribute("Id");
                    // The whole element is read before the id check, so non-matching gateways are
                    // also skipped as a unit.
                    string gatewayXml = readerXml.ReadOuterXml();

                    if (gatewayId == moduleId)
                    {
                        // Only the matching gateway is parsed further, and its settings replace
                        // the default Gateway.
                        gateway = GetGatewayConfigurationFromXml(gatewayXml);
                        configuration.gateway = gateway;
                    }
                }
                if (readerXml.Name == "Connector")
                {
                    // Name and Id are taken before reading into the children, because attributes
                    // can only be read while the reader is on the start tag.
                    connectorName = readerXml.GetAttribute("Name");
                    connectorId = readerXml.GetAttribute("Id");
                    depth = readerXml.Depth;
                    readerXml.Read();
                    // Loops until the reader is back at the Connector's depth, normally its end
                    // tag.
                    while (readerXml.Depth != depth)
                    {
                        // The three flags are set as they are met, so they affect the GatewayList
                        // entries only when they come before GatewayList in the document.
                        if (readerXml.Name == "Enabled")
                        {
                            gatewayEnabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "SendEnabled")
                        {
                            sendEnabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "ReceiveEnabled")
                        {
                            receiveEnabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "GatewayList")
                        {
                            // The same depth walk, one level down, over this connector's gateway
                            // references.
                            int i = readerXml.Depth;
                            readerXml.Read();
                            while (readerXml.Depth != i)
                            {
                                if (readerXml.Name == "Gateway")
                                {
                                    gatewayId = readerXml.GetAttribute("Id");

                                    if (gatewayId == moduleId)
                                    {
                                        connector = new Connector();
                                        connector.Name = connectorName;
                                        connector.connectorId = connectorId;
                                        // Send and Receive count as set only for the exact text 1;
                                        // a missing attribute gives null and so false.
                                        connector.sendEnabled = readerXml.GetAttribute("Send") == "1";
                                        connector.receiveEnabled = readerXml.GetAttribute("Receive") == "1";
                                        try
                                        {
                                            // Int64.Parse throws when the attribute is absent
                                            // (null) or not an integer, and the catch then picks
                                            // Primary.
                                            connector.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(readerXml.GetAttribute("SendUsage")));
                                        }
                                        catch
                                        {
                                            connector.sendUsage = GatewaySendUsage.Primary;
                                        }
                                        // The test uses the raw Send and Receive attributes, and
                                        // the ANDs come after it. Example: Send=1 and Receive=0,
                                        // with connector Enabled=1 and SendEnabled=0, still adds
                                        // the connector, but with both flags false.
                                        if (connector.sendEnabled || connector.receiveEnabled)
                                        {
                                            connector.sendEnabled = (connector.sendEnabled && gatewayEnabled == true && sendEnabled == true);
                                            connector.receiveEnabled = (connector.receiveEnabled && gatewayEnabled == true && receiveEnabled == true);
                                            gatewayList.Add(connector);
                                        }
                                    }
                                }
                                readerXml.Read();
                            }
                            // gatewayList is shared by all connectors, so each GatewayList
                            // rewrites connectorList with every match found so far, and the last
                            // one leaves the full set.
                            configuration.connectorList = (Connector[])gatewayList.ToArray(typeof(Connector));
                        }
                    readerXml.Read();           
                    }
                }
            }
            readerXml.Close();
            return configuration;
        }
        /// <summary>
        /// Reads the attributes and flags of a Gateway element. GetAttribute returns null for an
        /// absent attribute, so name, type or gatewayId can come back null rather than empty.
        /// </summary>
        public static Gateway GetGatewayConfigurationFromXml(string configuration)
        {
            Gateway gateway = new Gateway();
            XmlTextReader readerXml = new XmlTextReader(new StringReader(configuration));
            // The loop keeps reading after the first Gateway, so a string holding several Gateway
            // elements returns their values merged, with later ones overwriting earlier ones.
            while (readerXml.Read())
            {
                if (readerXml.Name == "Gateway")
                {
                    gateway.name = readerXml.GetAttribute("Name");
                    gateway.type = readerXml.GetAttribute("Type");
                    gateway.gatewayId = readerXml.GetAttribute("Id");
                    int depth = readerXml.Depth;
                    readerXml.Read();
                    while (readerXml.Depth != depth)
                    {
                        if (readerXml.Name == "Enabled")
                        {
                            gateway.enabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "SendEnabled")
                        {
                            gateway.sendEnabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "ReceiveEnabled")
                        {
                            gateway.receiveEnabled = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "GatewayInfo")
                        {
                            // Hands the whole GatewayInfo block to its own parser, which builds a
                            // fresh reader over that text.
                            gateway.gatewayInfo = GetGatewayInfoFromXml(readerXml.ReadOuterXml());
                        }
                        readerXml.Read();
                    }
                }
            }
            return gateway;
        }
        /// <summary>
        /// Accepts the block under either the GatewayInfo or the ScriptingGateway element name.
        /// Each known child overwrites its default, and unknown children are passed over. Numeric
        /// elements are read with ReadElementContentAsLong or ReadElementContentAsInt, which throw
        /// on text that is not a number and so end the whole parse.
        /// </summary>
        public static GatewayInfo GetGatewayInfoFromXml(string configuration)
        {
            GatewayInfo info = new GatewayInfo();
            XmlTextReader readerXml = new XmlTextReader(new StringReader(configuration));
            while (readerXml.Read())
            {
                if (readerXml.Name == "GatewayInfo" || readerXml.Name == "ScriptingGateway")
                {
                    int depth = readerXml.Depth;
                    readerXml.Read();
                    while (readerXml.Depth != depth)
                    {
                        if (readerXml.Name == "LogCommunicationToFile")
                        {
                            info.logCommunicationToFile = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "MaximumBatchSize")
                        {
                            info.maximumBatchSize = readerXml.ReadElementContentAsLong();
                        }
                        if (readerXml.Name == "NumberTemplate")
                        {
                            info.numberTemplate = readerXml.ReadString();
                        }
                        if (readerXml.Name == "SourceAddressTemplate")
                        {
                            info.sourceAddressTemplate = readerXml.ReadString();
                        }
                        if (readerXml.Name == "EnableHTTPCallBacks")
                        {
                            info.enableHttpCallBacks = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "QuietHours")
                        {
                            info.quietHours = readerXml.ReadString();
                        }
                        if (readerXml.Name == "UseGenericHTTPGateway")
                        {
                            info.useGenericHTTPGateway = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "HTTPWebPage")
                        {
                            info.httpWebPage = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPAuthentication")
                        {
                            info.httpAuthentication = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "HTTPUsername")
                        {
                            info.httpUsername = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPPassword")
                        {
                            info.httpPassword = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPAcceptHTTPResponse")
                        {
                            info.httpAcceptHTTPResponse = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "HTTPResponse")
                        {
                            info.httpResponse = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPQuery")
                        {
                            info.httpQuery = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPClientUsePostMethod")
                        {
                            info.httpClientUsePostMethod = readerXml.ReadString() == "1";
                        }
                        if (readerXml.Name == "HTTPMessageEncoding")
                        {
                            // The stored integer is turned back into the enum without a range
                            // check; SetGatewayInfoToXml writes it as that integer.
                            info.httpMessageEncoding = (MessageEncoding)Enum.ToObject(typeof(MessageEncoding), readerXml.ReadElementContentAsLong()); ;
                        }
                        if (readerXml.Name == "HTTPMaxMessageLength")
                        {
                            info.httpMaxMessageLength = readerXml.ReadElementContentAsInt();
                        }
                        if (readerXml.Name == "HTTPTimeout")
                        {
                            info.httpTimeout = readerXml.ReadElementContentAsInt();
                        }
                        if (readerXml.Name == "ScriptLanguage")
                        {
                            // ScriptLanguage takes the same numeric route, so 0 reads as CSharp
                            // and 1 as VisualBasic.
                            info.scriptLanguage = (ScriptLanguage)Enum.ToObject(typeof(ScriptLanguage), readerXml.ReadElementContentAsLong());
                        }
                        if (readerXml.Name == "ScriptName")
                        {
                            info.scriptName = readerXml.ReadString();
                        }
                        if (readerXml.Name == "HTTPGatewayName")
                        {
                            info.httpGatewayName = readerXml.ReadString();
                        }
                        if (readerXml.Name == "ScriptSourceCustomized")
                        {
                            info.scriptSourceCustomized = readerXml.ReadString() == "1";
                        }
                        // Entries without a Name attribute, and repeats of a name already stored,
                        // are left out.
                        if (readerXml.Name == "ScriptVariable")
                        {
                            string name = readerXml.GetAttribute("Name");
                            if (name != null)
                            {
                                if (info.scriptVariableList.ContainsKey(name) == false)
                                {
                                    string variable = readerXml.ReadString();
                                    info.scriptVariableList.Add(name, variable);
                                }
                            }
                        }
                        if (readerXml.Name == "ShowAdvancedOptions")
                        {
                            info.showAdvancedOptions = readerXml.ReadString() == "1";
                        }
                        readerXml.Read();
                    }
                }
                readerXml.Read();
            }
            return info;
        }
        /// <summary>
        /// Writes the counterpart of GetGatewayInfoFromXml under a GatewayInfo root: booleans as 1
        /// or 0, enums as their integer values, and one ScriptVariable element per dictionary
        /// entry. The fields read through ToString() must not be null, since calling ToString on
        /// null throws a NullReferenceException.
        /// </summary>
        public static string SetGatewayInfoToXml(GatewayInfo configuration)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writerXml = new XmlTextWriter(stringWriter);

            writerXml.Formatting = Formatting.Indented;
            writerXml.WriteStartElement("GatewayInfo");
                writerXml.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
                writerXml.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
                writerXml.WriteElementString("NumberTemplate", configuration.numberTemplate);
                writerXml.WriteElementString("SourceAddressTemplate", configuration.sourceAddressTemplate);
                writerXml.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
                writerXml.WriteElementString("QuietHours", configuration.quietHours);
                writerXml.WriteElementString("UseGenericHTTPGateway", configuration.useGenericHTTPGateway ? "1" : "0");
                // HTTPWebPage, HTTPUsername, HTTPPassword, HTTPResponse and HTTPQuery are written
                // as plain text, matching the ReadString calls on the reader side.
                writerXml.WriteElementString("HTTPWebPage", configuration.httpWebPage.ToString());
                writerXml.WriteElementString("HTTPAuthentication", configuration.httpAuthentication ? "1" : "0");
                writerXml.WriteElementString("HTTPUsername", configuration.httpUsername.ToString());
                writerXml.WriteElementString("HTTPPassword", configuration.httpPassword.ToString());
                writerXml.WriteElementString("HTTPAcceptHTTPResponse", configuration.httpAcceptHTTPResponse ? "1" : "0");
                writerXml.WriteElementString("HTTPResponse", configuration.httpResponse.ToString());
                writerXml.WriteElementString("HTTPQuery", configuration.httpQuery.ToString());
                writerXml.WriteElementString("HTTPClientUsePostMethod", configuration.httpClientUsePostMethod ? "1" : "0");
                // The cast writes the enum's number, for example UnicodeHex2 as 3, which the
                // reader turns back with Enum.ToObject.
                writerXml.WriteElementString("HTTPMessageEncoding", ((int)configuration.httpMessageEncoding).ToString());
                writerXml.WriteElementString("HTTPMaxMessageLength", configuration.httpMaxMessageLength.ToString());
                writerXml.WriteElementString("HTTPTimeout", configuration.httpTimeout.ToString());

                writerXml.WriteElementString("ScriptLanguage", ((int)configuration.scriptLanguage).ToString());
                writerXml.WriteElementString("ScriptName", configuration.scriptName);
                writerXml.WriteElementString("ScriptSourceCustomized", configuration.scriptSourceCustomized ? "1" : "0");
                writerXml.WriteElementString("HTTPGatewayName", configuration.httpGatewayName);

                // Each variable becomes a ScriptVariable element with a Name attribute and the
                // value as text, which is the shape the reader's ScriptVariable branch expects.
                foreach (string key in configuration.scriptVariableList.Keys)
                {
                    writerXml.WriteStartElement("ScriptVariable");
                    writerXml.WriteAttributeString("Name", key);
                    writerXml.WriteString(configuration.scriptVariableList[key]);
                    writerXml.WriteEndElement();
                }
                writerXml.WriteElementString("ShowAdvancedOptions", configuration.showAdvancedOptions ? "1" : "0");
            writerXml.WriteEndElement();
            
            writerXml.Close();
            return stringWriter.ToString();
        }
        /// <summary>
        /// Matches element names at any depth rather than under a fixed root, so a repeated name is
        /// overwritten each time and the last one read is kept. Fields whose element is missing
        /// keep their defaults.
        /// </summary>
        public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
        {
            GatewayStatistics statistics = new GatewayStatistics();

            XmlTextReader readerXml = new XmlTextReader(new StringReader(statisticsXmlString));
            while (readerXml.Read())
            {
                if (readerXml.Name == "StatisticsTime")
                {
                    // The text is a tick count, as written by SetStatisticsToXml; for example, 0
                    // gives DateTime.MinValue.
                    statistics.statisticsTime = new DateTime(readerXml.ReadElementContentAsLong());
                }
                if (readerXml.Name == "SentMessages")
                {
                    // Counters are read as 32-bit integers and stored in long fields.
                    statistics.sentMessages = readerXml.ReadElementContentAsInt();
                }
                if (readerXml.Name == "FailedMessages")
                {
                    statistics.failedMessages = readerXml.ReadElementContentAsInt();
                }
                if (readerXml.Name == "ReceivedMessages")
                {
                    statistics.receivedMessages = readerXml.ReadElementContentAsInt();
                }
                if (readerXml.Name == "Credits")
                {
                    statistics.credits = readerXml.ReadString();
                }
                if (readerXml.Name == "LastMessageId")
                {
                    statistics.lastMessageId = readerXml.ReadElementContentAsInt();
                }
            }
            return statistics;
        }
        /// <summary>
        /// Writes the counters under a ScriptingGatewayStatistics root, with the time as Ticks,
        /// which GetStatisticsFromXml reads back into a DateTime.
        /// </summary>
        public static string SetStatisticsToXml(GatewayStatistics statistics)
        {
            string xml = "";
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writerXml = new XmlTextWriter(stringWriter);

            writerXml.Formatting = Formatting.Indented;
            // Adds an XML declaration before the root; GetStatisticsFromXml passes over it because
            // its name matches none of the fields.
            writerXml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            writerXml.WriteStartElement("ScriptingGatewayStatistics");
                writerXml.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
                writerXml.WriteElementString("SentMessages", statistics.sentMessages.ToString());
                writerXml.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
                writerXml.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
                writerXml.WriteElementString("Credits", statistics.credits);
                writerXml.WriteElementString("LastMessageId", statistics.lastMessageId.ToString());
            writerXml.WriteEndElement();

            writerXml.Close();
            xml = stringWriter.ToString();
            return xml;
        }
        /// <summary>
        /// Extracts the StatisticsTime and one gateway's entry from a server status document. If
        /// there is no entry for gatewayId, active stays false and gatewayStatus stays empty.
        /// </summary>
        public static ServerStatistics GetServerStatisticsFromXml(string gatewayId, string xmlString)
        {
            ServerStatistics statistics = new ServerStatistics();
            string foundGatewayId;

            XmlTextReader readerXml = new XmlTextReader(new StringReader(xmlString));
            while (readerXml.Read())
            {
                if (readerXml.Name == "StatisticsTime")
                {
                    statistics.statisticsTime = new DateTime(readerXml.ReadElementContentAsLong());
                }
                // The list is walked with the same depth pattern, one level for the list and one
                // for each Gateway in it.
                if (readerXml.Name == "GatewayStatusList")
                {
                    int depth1 = readerXml.Depth;
                    readerXml.Read();
                    while (readerXml.Depth != depth1)
                    {
                        // Every Gateway child is walked to its end, whether it matches or not, so
                        // the reader stays aligned for the next sibling; only the matching one
                        // sets active and gatewayStatus.
                        if (readerXml.Name == "Gateway")
                        {
                            foundGatewayId = readerXml.GetAttribute("Id");
                            if (foundGatewayId == gatewayId)
                            {
                                // Active counts as true only for the exact text 1.
                                statistics.active = readerXml.GetAttribute("Active") == "1";
                            }
                            int depth2 = readerXml.Depth;
                            readerXml.Read();
                            while (readerXml.Depth != depth2)
                            {
                                if (readerXml.Name == "Status")
                                {
                                    // The id check also sits inside the Status branch, so the
                                    // Status text of other gateways is read past but not kept.
                                    if (foundGatewayId == gatewayId)
                                    {
                                        statistics.gatewayStatus = readerXml.ReadString();
                                    }
                                }
                                readerXml.Read();
                            }
                        }
                        readerXml.Read();
                    }
                }
            }
            readerXml.Close();
            return statistics;
        }
    }
}
