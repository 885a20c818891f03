/*
 * Converts the GSM modem gateway's settings, statistics and modem lists between XML strings and
 * plain data classes, and builds the plugin manifest. Configuration is read in three stages:
 * GetConfigurationFromXml cuts the matching Gateway element out with ReadOuterXml and hands it to
 * GetGatewayConfigurationFromXml, which hands its settings block to GetGatewayInfoFromXml, each
 * stage parsing with a fresh XmlTextReader. Writers build indented XML through an XmlTextWriter
 * over a StringWriter, using the element names their matching readers look for. Readers match
 * elements by name and skip unknown ones, so fields whose elements are absent keep the defaults
 * set in the data classes. The PluginData methods are static and keep no state of their own, so
 * they can be called in any order.
 */
using System;
using System.Text;
using System.Xml;
using System.Security;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;

namespace GsmModemGateway
{
    /// <summary>
    /// Plugin data provider handles the plugin data, whether it's manifest request or configuration change.
    /// </summary>
    public class PluginData
    {
        /// <summary>
        /// Get plugin manifest
        /// </summary>
        /// <returns>Plugin manifest XML String</returns>
        public static string GetManifest()
        {
            // The XML text accumulates in this StringWriter; the XmlTextWriter only formats into
            // it, and Formatting.Indented puts each child element on its own indented line.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            
            // The manifest root holds fixed identity values followed by a DefaultConfiguration
            // block; no XML declaration is written here, unlike the statistics and modem-info
            // writers.
            xmlWriter.WriteStartElement("PluginManifest");
            xmlWriter.WriteElementString("PluginType", "Gateway");
            xmlWriter.WriteElementString("PluginName", "GSM0705Gateway");
            xmlWriter.WriteElementString("PluginCategory", "GSMModem");
            // Both description texts come from Resources.GetString lookups by key, so their
            // wording lives in the resources and not in this method.
            xmlWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
            xmlWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
			xmlWriter.WriteStartElement("DefaultConfiguration");
			// Default flags use the same "1"/"0" strings that the configuration readers compare
			// against, where only the exact text "1" means true.
			xmlWriter.WriteElementString("Enabled", "1");
			xmlWriter.WriteElementString("SendEnabled", "1");
			xmlWriter.WriteElementString("ReceiveEnabled", "1");
			xmlWriter.WriteElementString("MaxBatchSize", "1");
			// The first WriteEndElement closes DefaultConfiguration and the second closes the
			// PluginManifest root.
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
            // Close flushes the XmlTextWriter into the StringWriter before its text is read; a
            // StringWriter still returns its buffered text after being closed.
            xmlWriter.Close();
            return stringWriter.ToString();
        }

public static readonly string GsmDefaultCharSet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";   
public static readonly string GsmEscapeCharSet = "          \u000C         ^                   {}     \\            [~] |                                    €                          ";   


        /// <summary>
        /// Get the options from XML
        /// </summary>
        /// <param name="moduleId">gateway id</param>
        /// <param name="xmlString">options XML String</param>
        /// <returns></returns>
        public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			// Starts with a Configuration whose gateway and empty connector array are both
			// non-null, so a document that never mentions moduleId still yields usable defaults.
			Configuration configuration = new Configuration();
            string gatewayId = "";
            string connectorName = "";
            string connectorId = "";
            // These flags hold the Enabled, SendEnabled and ReceiveEnabled values of the Connector
            // element being walked, and are combined below with each matching GatewayList entry's
            // Send and Receive attributes.
            bool gatewayEnabled = false;
            bool gatewaySendEnabled = false;
            bool gatewayReceiveEnabled = false;
            Connector connector;
            Gateway gateway;
            // Collects every connector, across all Connector elements, whose GatewayList has an
            // entry for moduleId with sending or receiving switched on.
            ArrayList connectorList = new ArrayList();
			// Setting XmlResolver to null stops the reader from fetching external entities or DTDs
			// while parsing the supplied string.
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString));
            xmlReader.XmlResolver = null;
			// ReadOuterXml leaves the reader on the node after the Gateway it consumed; when that
			// node is itself another Gateway element, the first half of this condition keeps it
			// for the next pass instead of letting Read step over it.
			while((xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Gateway") || xmlReader.Read())
			{
                // Every top-level Gateway element is consumed here, matching or not; only one
                // whose Id attribute equals moduleId is parsed, and if several match, the last one
                // parsed replaces the earlier ones.
                if (xmlReader.Name == "Gateway")
                {
                    gatewayId = xmlReader.GetAttribute("Id");
                    // ReadOuterXml returns the whole Gateway element as text and advances the
                    // reader past its end tag, so the Connector check below looks at the following
                    // node.
                    string gatewayConfiguration = xmlReader.ReadOuterXml();
                    if (gatewayId == moduleId)
                    {
                        gateway = GetGatewayConfigurationFromXml(gatewayConfiguration);
                        configuration.gateway = gateway;
                    }
                }
                // Name is tested again after the Gateway branch because ReadOuterXml may have left
                // the reader directly on a Connector element.
                if (xmlReader.Name == "Connector")
                {
                    connectorName = xmlReader.GetAttribute("Name");
                    connectorId = xmlReader.GetAttribute("Id");
                    // A Connector's start and end tags share this depth, so the inner loop walks
                    // its descendants and stops on its end tag.
                    int connectorLevel = xmlReader.Depth;
                    // Moves off the Connector start tag so the depth test begins from its first
                    // child node.
                    xmlReader.Read();
                    while (xmlReader.Depth != connectorLevel)
                    {
                        // ReadString returns the element's text and leaves the reader on its end
                        // tag, which the Read at the bottom of the loop steps past; only the exact
                        // text "1" counts as true.
                        if (xmlReader.Name == "Enabled")
                        {
                            gatewayEnabled = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "SendEnabled")
                        {
                            gatewaySendEnabled = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ReceiveEnabled")
                        {
                            gatewayReceiveEnabled = xmlReader.ReadString() == "1";
                        }
                        // GatewayList holds one Gateway entry per gateway this connector serves,
                        // and is walked with the same depth-bounded loop as the connector itself.
                        if (xmlReader.Name == "GatewayList")
                        {
                            int gatewayListLevel = xmlReader.Depth;
                            xmlReader.Read();
                            while (xmlReader.Depth != gatewayListLevel)
                            {
                                if (xmlReader.Name == "Gateway")
                                {
                                    // Entries for other gateways are passed over; each entry whose
                                    // Id equals moduleId produces a new Connector built from the
                                    // Name and Id captured from the enclosing Connector element.
                                    gatewayId = xmlReader.GetAttribute("Id");
                                    if (gatewayId == moduleId)
                                    {
                                        connector = new Connector();
                                        connector.Name = connectorName;
                                        connector.connectorId = connectorId;
                                        // A missing Send or Receive attribute gives null, which is
                                        // not "1", so the flag comes out false.
                                        connector.sendEnabled = xmlReader.GetAttribute("Send") == "1";
                                        connector.receiveEnabled = xmlReader.GetAttribute("Receive") == "1";
                                        // determine whether connector is primary (default) or backup
                                        try
                                        {
                                            // A missing or non-numeric SendUsage attribute reaches
                                            // the catch and falls back to Primary.
                                            connector.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlReader.GetAttribute("SendUsage")));
                                        }
                                        catch
                                        {
                                            connector.sendUsage = GatewaySendUsage.Primary;
                                        }
                                        // Entries with both Send and Receive off are dropped here
                                        // and never reach connectorList.
                                        if (connector.sendEnabled || connector.receiveEnabled)
                                        {
                                            // Because && binds tighter than ?:, each flag is
                                            // (entry attribute && connector Enabled) ? connector
                                            // SendEnabled or ReceiveEnabled : false. Example:
                                            // Send="1", Enabled 1, SendEnabled 0 gives false;
                                            // Receive="1", Enabled 1, ReceiveEnabled 1 gives true.
                                            connector.sendEnabled = connector.sendEnabled && gatewayEnabled ? gatewaySendEnabled : false;
                                            connector.receiveEnabled = connector.receiveEnabled && gatewayEnabled ? gatewayReceiveEnabled : false;
                                            // A connector whose Enabled is 0 is still added, with
                                            // both flags false, because the filter above tested
                                            // the raw attributes before they were combined.
                                            connectorList.Add(connector);
                                        }
                                    }
                                }
                                // Advances through the GatewayList; the walk stops when the reader
                                // reaches the list's end tag.
                                xmlReader.Read();
                            }
                            // The array is rebuilt from the running list at the end of each
                            // GatewayList, so after the last connector it holds the matches from
                            // all of them; ToArray(typeof(Connector)) produces a Connector[] so
                            // the cast succeeds.
                            configuration.connectorList = (Connector[])connectorList.ToArray(typeof(Connector));
                        }
                        // Advances to the next node inside the Connector; the loop ends once this
                        // lands on the Connector end tag.
                        xmlReader.Read();
                    }
                }
			}
			// Releases the reader; the Configuration is returned whether or not moduleId was found
			// anywhere in the document.
			xmlReader.Close();
			return configuration;
		}

        /// <summary>
        /// Get gateway configuration from configuration XML  
        /// </summary>
        /// <param name="configuration">gateway configuration xml fragment</param>
        /// <returns></returns>
        public static Gateway GetGatewayConfigurationFromXml(string configuration)
        {
            // Receives the outer XML of one Gateway element, as cut out by
            // GetConfigurationFromXml, and fills a fresh Gateway; elements not named below leave
            // the Gateway defaults in place.
            Gateway gateway = new Gateway();
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));
            xmlReader.XmlResolver = null;
            while(xmlReader.Read())
            {
                if (xmlReader.Name == "Gateway")
                {
                    // GetAttribute returns null for a missing attribute, so an absent Name, Type
                    // or Id replaces the empty-string default with null.
                    gateway.name = xmlReader.GetAttribute("Name");
                    gateway.type = xmlReader.GetAttribute("Type");
                    gateway.gatewayId = xmlReader.GetAttribute("Id");
                    // The Gateway end tag shares this depth, bounding the walk over its children.
                    int gatewayLevel = xmlReader.Depth;
                    xmlReader.Read();
                    while (xmlReader.Depth != gatewayLevel)
                    {
                        if (xmlReader.Name == "Enabled")
                        {
                            gateway.enabled = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "SendEnabled")
                        {
                            gateway.sendEnabled = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ReceiveEnabled")
                        {
                            gateway.receiveEnabled = xmlReader.ReadString() == "1";
                        }
                        // The settings block may be named either GatewayInfo or GSM0705Gateway;
                        // either is passed whole to GetGatewayInfoFromXml, which accepts the same
                        // two root names.
                        if(xmlReader.Name == "GatewayInfo" || xmlReader.Name == "GSM0705Gateway")
                        {
                            gateway.gatewayInfo = GetGatewayInfoFromXml(xmlReader.ReadOuterXml());
                        }
                        // Moves to the next child node; the loop ends on the Gateway end tag.
                        xmlReader.Read();
                    }
                }
            }
            // If the fragment holds no Gateway element, the returned object has only its class
            // defaults.
            return gateway;
        }

        /// <summary>
        /// Parses a GatewayInfo or GSM0705Gateway fragment into a GatewayInfo, overwriting only
        /// fields whose elements are present; the element names are the ones SetGatewayInfoToXml
        /// writes, so its output is readable here.
        /// </summary>
        public static GatewayInfo GetGatewayInfoFromXml(string configuration)
        {
            GatewayInfo gatewayInfo = new GatewayInfo();
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                // Both root names are accepted, so the fragment may be the GatewayInfo element
                // SetGatewayInfoToXml writes or a settings block named GSM0705Gateway.
                if (xmlReader.Name == "GatewayInfo" || xmlReader.Name == "GSM0705Gateway")
                {
                    // Child elements are walked until the reader returns to the root's depth,
                    // which is its end tag.
                    int guidReaderLevel = xmlReader.Depth;
                    xmlReader.Read();
                    string value;
                    while (xmlReader.Depth != guidReaderLevel)
                    {
                        if (xmlReader.Name == "LogCommunicationToFile")
                        {
                            gatewayInfo.logCommunicationToFile = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "MaximumBatchSize")
                        {
                            // ReadElementContentAsLong needs numeric text and throws on anything
                            // else, so a malformed value ends the whole parse with an exception
                            // instead of keeping the default of 10.
                            gatewayInfo.maximumBatchSize = xmlReader.ReadElementContentAsLong();
                        }
                        if (xmlReader.Name == "MaximumBatchSizeAuto")
                        {
                            gatewayInfo.maximumBatchSizeAuto = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "NumberTemplate")
                        {
                            // Number templates are stored verbatim; this method does not inspect
                            // their contents.
                            gatewayInfo.numberTemplate = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "NumberTemplateReceive")
                        {
                            gatewayInfo.numberTemplateReceive = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "NumberWhiteList")
                        {
                            value = xmlReader.ReadString();
                            // Entries are newline-separated and RemoveEmptyEntries drops blank
                            // lines, so "123\n\n456" gives two entries and an empty element gives
                            // an empty array.
                            gatewayInfo.numberWhiteList = value.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        if (xmlReader.Name == "QuietHours")
                        {
                            // QuietHours is kept as raw text; its format is interpreted elsewhere,
                            // not while parsing.
                            gatewayInfo.quietHours = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "EnableHTTPCallBacks")
                        {
                            gatewayInfo.enableHttpCallBacks = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ConnectionString")
                        {
                            gatewayInfo.connectionString = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "Number")
                        {
                            gatewayInfo.number = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "SMSC")
                        {
                            gatewayInfo.smsc = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "PINCode")
                        {
                            // The PIN code is read as plain element text, just as
                            // SetGatewayInfoToXml writes it.
                            gatewayInfo.pincode = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "AdditionalModemInit")
                        {
                            // The element AdditionalModemInit fills the field named
                            // additionalModemInitBeginning; the writer uses the same element name,
                            // so the pair round-trips.
                            gatewayInfo.additionalModemInitBeginning = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "AdditionalModemInitEnd")
                        {
                            gatewayInfo.additionalModemInitEnd = xmlReader.ReadString();
                        }
                        // Unlike the other numeric fields, a non-numeric MaxMessageParts is
                        // swallowed by the empty catch below, so the previous value, 10 by
                        // default, stays.
                        if (xmlReader.Name == "MaxMessageParts")
                        {
                            try
                            {
                                gatewayInfo.maxMessageParts = Convert.ToInt32(xmlReader.ReadString());
                            }
                            catch
                            {}
                        }
                        if (xmlReader.Name == "MessageType")
                        {
                            // The message type is stored by member name; text matching none of the
                            // four names, compared case-sensitively, leaves the current value,
                            // Automatic by default.
                            value = xmlReader.ReadString();
                            if (value == "Automatic") gatewayInfo.messageType = MessageTypeOptions.Automatic;
                            if (value == "StandardText") gatewayInfo.messageType = MessageTypeOptions.StandardText;
                            if (value == "Unicode") gatewayInfo.messageType = MessageTypeOptions.Unicode;
                            if (value == "Data") gatewayInfo.messageType = MessageTypeOptions.Data;
                        }
						if (xmlReader.Name == "CompatibilityMode")
						{
							// Enum values are stored as integers; Convert.ToInt64 throws
							// FormatException on empty or non-numeric text, and Enum.ToObject
							// accepts the number without checking it against the declared members.
							gatewayInfo.compatibilityMode = (CompatibilityModeOptions)Enum.ToObject(typeof(CompatibilityModeOptions), Convert.ToInt64(xmlReader.ReadString()));
						}
                        if (xmlReader.Name == "ReceiveMultipartMessages")
                        {
                            // The element ReceiveMultipartMessages fills combineMultipartMessages;
                            // the writer uses the same element name for it.
                            gatewayInfo.combineMultipartMessages = (CombineReceivedMessagesOptions)Enum.ToObject(typeof(CombineReceivedMessagesOptions), Convert.ToInt64(xmlReader.ReadString()));
                        }
						if (xmlReader.Name == "SMSOverGPRS")
						{
							// Like the other flags, only the exact text "1" turns this on; "0",
							// "true" or an empty element all give false.
							gatewayInfo.smsOverGprs = xmlReader.ReadString() == "1";
						}
                        if (xmlReader.Name == "DeliveryConfirmation")
                        {
                            gatewayInfo.deliveryConfirmation = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ResetAfterNetworkFailure")
                        {
                            gatewayInfo.resetAfterNetworkFailure = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ResetAfterNetworkRoaming")
                        {
                            gatewayInfo.resetAfterNetworkRoaming = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ResetAfterTimeout")
                        {
                            gatewayInfo.resetAfterTimeout = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ResetAfterSendError")
                        {
                            // Both send-error and receive-error settings are RebootOptions
                            // integers; for example "1" yields FullReboot and "0" yields
                            // ResetOnly.
                            gatewayInfo.resetAfterSendError = (RebootOptions)Enum.ToObject(typeof(RebootOptions), Convert.ToInt64(xmlReader.ReadString()));
                        }
                        if (xmlReader.Name == "ResetAfterReceiveError")
                        {
                            gatewayInfo.resetAfterReceiveError = (RebootOptions)Enum.ToObject(typeof(RebootOptions), Convert.ToInt64(xmlReader.ReadString()));
                        }
                        if (xmlReader.Name == "ResetDaily")
                        {
                            gatewayInfo.resetDaily = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ResetBeforeInitialization")
                        {
                            gatewayInfo.resetBeforeInitialization = xmlReader.ReadString() == "1";
                        }
						if (xmlReader.Name == "ModemResetCommand")
						{
							gatewayInfo.modemResetCommand = xmlReader.ReadString();
						}
						if (xmlReader.Name == "ModemInitializationCommand")
						{
							gatewayInfo.modemInitializationCommand = xmlReader.ReadString();
						}
						if (xmlReader.Name == "ModemReboot")
						{
							// The element ModemReboot fills modemRebootCommand, the command
							// string, while ModemRebootTime below holds the separate integer
							// setting.
							gatewayInfo.modemRebootCommand = xmlReader.ReadString();
						}
						if (xmlReader.Name == "ModemRebootTime")
						{
							// These int fields use ReadElementContentAsInt, which throws when the
							// text is not a number that fits in an Int32.
							gatewayInfo.modemRebootTime = xmlReader.ReadElementContentAsInt();
						}
						if (xmlReader.Name == "SendDelayTime")
						{
							gatewayInfo.sendDelayTime = xmlReader.ReadElementContentAsInt();
						}
						if (xmlReader.Name == "SendLimit")
						{
							// Send limit and the two error-code lists are kept as raw strings;
							// their format is left to the code that consumes them.
							gatewayInfo.sendLimit = xmlReader.ReadString();
						}
						if (xmlReader.Name == "SendLimitErrorCodeExceptionList")
						{
                            gatewayInfo.sendLimitErrorCodeExceptionList = xmlReader.ReadString();
						}
                        if (xmlReader.Name == "StopSendAttemptsErrorCodeList")
                        {
                            gatewayInfo.stopSendAttemptsErrorCodeList = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "ReportCallerIdentification")
                        {
                            gatewayInfo.reportCallerIdentification = xmlReader.ReadString() == "1";
                        }
                        if(xmlReader.Name == "ReportCallerIdentificationHangup")
                        {
                            gatewayInfo.reportCallerIdentificationHangup = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ReportCallerIdentificationHangupCommand")
                        {
                            gatewayInfo.reportCallerIdentificationHangupCommand = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "DefaultAddressType")
                        {
                            // DefaultAddressType is an AddressType integer; "1" gives
                            // International, which is also the class default.
                            gatewayInfo.defaultAddressType = (AddressType)Enum.ToObject(typeof(AddressType), Convert.ToInt64(xmlReader.ReadString()));
                        }
                        if (xmlReader.Name == "MaxShortCodeLength")
                        {
                            gatewayInfo.maxShortCodeLength = xmlReader.ReadElementContentAsInt();
                        }
                        if (xmlReader.Name == "ValidityPeriod")
                        {
                            // The validity period is kept as text, matching the string default in
                            // GatewayInfo.
                            gatewayInfo.validityPeriod = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "AllowModemCommandMessages")
                        {
                            gatewayInfo.allowModemCommandMessages = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "ModemLogon")
                        {
                            gatewayInfo.modemLogon = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "ReceivePollIntervalTime")
                        {
                            gatewayInfo.receivePollIntervalTime = xmlReader.ReadElementContentAsInt();
                        }
                        if (xmlReader.Name == "ReceivePollAfterMaximumSendBatch")
                        {
                            gatewayInfo.receivePollAfterMaximumSendBatch = xmlReader.ReadElementContentAsInt();
                        }
                        if (xmlReader.Name == "Use16BitConcatenationId")
                        {
                            gatewayInfo.use16BitConcatenationId = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "SendTimeout")
                        {
                            gatewayInfo.sendTimeout = xmlReader.ReadElementContentAsInt();
                        }
                        if (xmlReader.Name == "DisableOnFailedMessages")
                        {
                            gatewayInfo.disableOnFailedMessages = xmlReader.ReadElementContentAsInt();
                        }
                        if (xmlReader.Name == "DisableOnModemErrors")
                        {
                            gatewayInfo.disableOnModemErrors = xmlReader.ReadString();
                        }
                        // Moves to the next node; the loop ends when the reader reaches the root's
                        // end tag.
                        xmlReader.Read();
                    }
                }
                xmlReader.Read();
            }
            // If no GatewayInfo or GSM0705Gateway element was found, every field keeps its class
            // default.
            return gatewayInfo;
        }
        /// <summary>
        /// Set the gateway configuration
        /// </summary>
        /// <param name="configuration">Gateway parameters in GatewayInfo class</param>
        /// <returns>Gateway configuration in fragment xml</returns>
        public static string SetGatewayInfoToXml(GatewayInfo configuration)
        {
            // Writes every GatewayInfo field as a child of a GatewayInfo root using the names
            // GetGatewayInfoFromXml reads; the element order differs from the reader's checks,
            // which is harmless because the reader matches by name.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            string networkNumbers;
            xmlWriter.WriteStartElement("GatewayInfo");
            // Booleans are written as "1"/"0", matching the readers, which treat only "1" as true.
            xmlWriter.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
            xmlWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
            xmlWriter.WriteElementString("MaximumBatchSizeAuto", configuration.maximumBatchSizeAuto ? "1" : "0");
            xmlWriter.WriteElementString("NumberTemplate", configuration.numberTemplate);
            xmlWriter.WriteElementString("NumberTemplateReceive", configuration.numberTemplateReceive);
            // numberWhiteList must be non-null, since the foreach would throw on null; entries are
            // trimmed and joined with "\n" with no leading separator. Example: {" 123 ", "456"}
            // becomes "123\n456", which the reader splits back into two entries.
            networkNumbers = "";
            foreach (string whiteList in configuration.numberWhiteList)
            {
                if (networkNumbers != "") networkNumbers += "\n"; 
                networkNumbers += whiteList.Trim();
            }
            xmlWriter.WriteElementString("NumberWhiteList", networkNumbers);
            xmlWriter.WriteElementString("QuietHours", configuration.quietHours);
            xmlWriter.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
            xmlWriter.WriteElementString("ConnectionString", configuration.connectionString);
            xmlWriter.WriteElementString("Number", configuration.number);
            xmlWriter.WriteElementString("SMSC", configuration.smsc);
            xmlWriter.WriteElementString("PINCode", configuration.pincode);
            xmlWriter.WriteElementString("AdditionalModemInit", configuration.additionalModemInitBeginning);
            xmlWriter.WriteElementString("AdditionalModemInitEnd", configuration.additionalModemInitEnd);
            xmlWriter.WriteElementString("MaxMessageParts", configuration.maxMessageParts.ToString());
            // MessageType is written by name; StandardText and any value outside the declared
            // members fall to the default branch and are written as StandardText.
            switch (configuration.messageType)
            {
                case MessageTypeOptions.Automatic:
                    xmlWriter.WriteElementString("MessageType", "Automatic");
                    break;
                case MessageTypeOptions.Unicode:
                    xmlWriter.WriteElementString("MessageType", "Unicode");
                    break;
                case MessageTypeOptions.Data:
                    xmlWriter.WriteElementString("MessageType", "Data");
                    break;
                default:
                    xmlWriter.WriteElementString("MessageType", "StandardText");
                    break;
            }
            // Enum fields are cast to int so their numeric value is stored; changing an enum
            // member's number changes what existing XML means.
            xmlWriter.WriteElementString("CompatibilityMode", ((int)configuration.compatibilityMode).ToString());
			xmlWriter.WriteElementString("ResetAfterNetworkFailure", configuration.resetAfterNetworkFailure ? "1" : "0");
			xmlWriter.WriteElementString("ResetAfterNetworkRoaming", configuration.resetAfterNetworkRoaming ? "1" : "0");
            xmlWriter.WriteElementString("ReceiveMultipartMessages", ((int)configuration.combineMultipartMessages).ToString());
			xmlWriter.WriteElementString("ResetAfterTimeout", configuration.resetAfterTimeout ? "1" : "0");
			xmlWriter.WriteElementString("ResetAfterSendError", ((int)configuration.resetAfterSendError).ToString());
			xmlWriter.WriteElementString("ResetAfterReceiveError", ((int)configuration.resetAfterReceiveError).ToString());
			xmlWriter.WriteElementString("ResetDaily", configuration.resetDaily ? "1" : "0");
			xmlWriter.WriteElementString("ResetBeforeInitialization", configuration.resetBeforeInitialization ? "1" : "0");
			xmlWriter.WriteElementString("SMSOverGPRS", configuration.smsOverGprs ? "1" : "0");
            xmlWriter.WriteElementString("DeliveryConfirmation", configuration.deliveryConfirmation ? "1" : "0");
			xmlWriter.WriteElementString("ModemResetCommand", configuration.modemResetCommand);
			xmlWriter.WriteElementString("ModemInitializationCommand", configuration.modemInitializationCommand);
			xmlWriter.WriteElementString("ModemReboot", configuration.modemRebootCommand);
			xmlWriter.WriteElementString("ModemRebootTime", configuration.modemRebootTime.ToString());
			xmlWriter.WriteElementString("SendDelayTime", configuration.sendDelayTime.ToString());
			xmlWriter.WriteElementString("SendLimit", configuration.sendLimit);
			xmlWriter.WriteElementString("SendLimitErrorCodeExceptionList", configuration.sendLimitErrorCodeExceptionList);
            xmlWriter.WriteElementString("StopSendAttemptsErrorCodeList", configuration.stopSendAttemptsErrorCodeList);
            xmlWriter.WriteElementString("ReportCallerIdentification", configuration.reportCallerIdentification ? "1" : "0");
            xmlWriter.WriteElementString("ReportCallerIdentificationHangup", configuration.reportCallerIdentificationHangup ? "1" : "0");
            xmlWriter.WriteElementString("ReportCallerIdentificationHangupCommand", configuration.reportCallerIdentificationHangupCommand);
            xmlWriter.WriteElementString("DefaultAddressType", ((int)configuration.defaultAddressType).ToString());
            xmlWriter.WriteElementString("MaxShortCodeLength", configuration.maxShortCodeLength.ToString());
            xmlWriter.WriteElementString("ValidityPeriod", configuration.validityPeriod);
            xmlWriter.WriteElementString("AllowModemCommandMessages", configuration.allowModemCommandMessages ? "1" : "0");
            xmlWriter.WriteElementString("ModemLogon", configuration.modemLogon);
            xmlWriter.WriteElementString("ReceivePollIntervalTime", configuration.receivePollIntervalTime.ToString());
            xmlWriter.WriteElementString("ReceivePollAfterMaximumSendBatch", configuration.receivePollAfterMaximumSendBatch.ToString()); 
            xmlWriter.WriteElementString("Use16BitConcatenationId", configuration.use16BitConcatenationId ? "1" : "0");
            xmlWriter.WriteElementString("SendTimeout", configuration.sendTimeout.ToString());
            xmlWriter.WriteElementString("DisableOnFailedMessages", configuration.disableOnFailedMessages.ToString());
            xmlWriter.WriteElementString("DisableOnModemErrors", configuration.disableOnModemErrors);

            // Closes the GatewayInfo root; this fragment carries no XML declaration.
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            return stringWriter.ToString();
        }



        /// <summary>
        /// Get statistics from statistics XML string. <br>
        /// Note. For future compatibility, ignore the unknown tags.<br></br></summary>
        /// <param name="statisticsXmlString">statistics xml</param>
        /// <returns>GateawyStatistics</returns>
        public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
        {
            // Scans every node regardless of nesting and fills fields by element name, so the root
            // name is never checked and a repeated element overwrites the earlier value.
            GatewayStatistics statistics = new GatewayStatistics();
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(statisticsXmlString));
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.Name == "StatisticsTime")
                {
                    // StatisticsTime holds DateTime ticks, as SetStatisticsToXml writes them; "0"
                    // gives DateTime.MinValue, the class default.
                    statistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
                }
                if (xmlReader.Name == "SentMessages")
                {
                   statistics.sentMessages = xmlReader.ReadElementContentAsInt();
                }
                if (xmlReader.Name == "FailedMessages")
                {
                    statistics.failedMessages = xmlReader.ReadElementContentAsInt();
                }
				if (xmlReader.Name == "ReceivedMessages")
				{
					statistics.receivedMessages = xmlReader.ReadElementContentAsInt();
				}
                if (xmlReader.Name == "OperatorSelection")
                {
                    // Text fields are copied as-is; an empty element gives an empty string.
                    statistics.operatorSelection = xmlReader.ReadString();
                }
                if (xmlReader.Name == "OperatorName")
                {
                    statistics.operatorName = xmlReader.ReadString();
                }
				if (xmlReader.Name == "OperatorNetwork")
				{
					statistics.operatorNetwork = xmlReader.ReadString();
				}
				if (xmlReader.Name == "SMSC")
				{
					statistics.smsc = xmlReader.ReadString();
				}
				if (xmlReader.Name == "GSMNumber")
				{
					statistics.gsmNumber = xmlReader.ReadString();
				}
				if (xmlReader.Name == "Manufacturer")
				{
					statistics.manufacturer = xmlReader.ReadString();
				}
				if (xmlReader.Name == "Model")
				{
					statistics.model = xmlReader.ReadString();
				}
				if (xmlReader.Name == "Revision")
				{
					statistics.revision = xmlReader.ReadString();
				}
				if (xmlReader.Name == "IMEI")
				{
					statistics.imei = xmlReader.ReadString();
				}
				if (xmlReader.Name == "NetworkSignalStrength")
				{
					// The element NetworkSignalStrength fills lastSignalQuality; the writer uses
					// the same element name for it.
					statistics.lastSignalQuality = xmlReader.ReadString();
				}
				if (xmlReader.Name == "LastRSSI")
				{
					// These counters use Convert.ToInt64, which throws FormatException on an empty
					// or non-numeric element.
					statistics.lastRssi = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "SignalQualityNoSignal")
				{
					statistics.signalQualityNoSignal = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "SignalQualityLow")
				{
					statistics.signalQualityLow = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "SignalQualityAverage")
				{
					statistics.signalQualityAverage = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "SignalQualityHigh")
				{
					statistics.signalQualityHigh = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastNetworkRegistrationCode")
				{
					statistics.lastNetworkRegistrationCode = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastNetworkRegistration")
				{
					statistics.lastNetworkRegistration = xmlReader.ReadString();
				}
				if (xmlReader.Name == "LastMessageReference")
				{
					// LastMessageReference must lie in the byte range 0 to 255, since
					// Convert.ToByte throws OverflowException outside it; the writer emits a byte,
					// so its own output stays in range.
					statistics.lastMessageReference = Convert.ToByte(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastConcatReference")
				{
					statistics.lastConcatReference = Convert.ToInt32(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastSendLimitCount")
				{
					statistics.lastSendLimitCount = Convert.ToInt32(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastSendLimitTime")
				{
					statistics.lastSendLimitTime = xmlReader.ReadString();
				}
				if (xmlReader.Name == "LastSendLimit")
				{
					statistics.lastSendLimit = xmlReader.ReadString();
				}
			}
            return statistics;
        }

		/// <summary>
		/// Set statistics to XML
		/// </summary>
		/// <param name="statistics">statistics object</param>
		/// <returns></returns>
		public static string SetStatisticsToXml(GatewayStatistics statistics)
		{
			string statisticsXml = "";
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;
			// Writes an XML declaration as a processing instruction; the declared UTF-8 is only
			// text here, since a StringWriter holds .NET string data.
			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteStartElement("GSMModemGatewayStatistics");
            // statisticsTime is written as Ticks so the reader can rebuild the exact DateTime; an
            // unset MinValue is written as "0".
            xmlWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteElementString("OperatorSelection", statistics.operatorSelection);
			xmlWriter.WriteElementString("OperatorName", statistics.operatorName);
			xmlWriter.WriteElementString("OperatorNetwork", statistics.operatorNetwork);
			xmlWriter.WriteElementString("SMSC", statistics.smsc);
			xmlWriter.WriteElementString("GSMNumber", statistics.gsmNumber);
			xmlWriter.WriteElementString("Manufacturer", statistics.manufacturer);
			xmlWriter.WriteElementString("Model", statistics.model);
			xmlWriter.WriteElementString("Revision", statistics.revision);
			xmlWriter.WriteElementString("IMEI", statistics.imei);
			xmlWriter.WriteElementString("NetworkSignalStrength", statistics.lastSignalQuality);
			xmlWriter.WriteElementString("LastRSSI", statistics.lastRssi.ToString());
			xmlWriter.WriteElementString("SignalQualityNoSignal", statistics.signalQualityNoSignal.ToString());
			xmlWriter.WriteElementString("SignalQualityLow", statistics.signalQualityLow.ToString());
			xmlWriter.WriteElementString("SignalQualityAverage", statistics.signalQualityAverage.ToString());
			xmlWriter.WriteElementString("SignalQualityHigh", statistics.signalQualityHigh.ToString());
			xmlWriter.WriteElementString("LastNetworkRegistrationCode", statistics.lastNetworkRegistrationCode.ToString());
			xmlWriter.WriteElementString("LastNetworkRegistration", statistics.lastNetworkRegistration);
			xmlWriter.WriteElementString("LastMessageReference", statistics.lastMessageReference.ToString());
			xmlWriter.WriteElementString("LastConcatReference", statistics.lastConcatReference.ToString());
			xmlWriter.WriteElementString("LastSendLimitCount", statistics.lastSendLimitCount.ToString());
			xmlWriter.WriteElementString("LastSendLimitTime", statistics.lastSendLimitTime);
			xmlWriter.WriteElementString("LastSendLimit", statistics.lastSendLimit);
			// Closes the GSMModemGatewayStatistics root; the reader does not check this root name.
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
            statisticsXml = stringWriter.ToString();
			return statisticsXml;
		}

        /// <summary>
		/// Clear statistics to 0
		/// </summary>
		/// <returns>GatewayStatistics</returns>
		public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
		{
			// Zeroes only the message counters and the four signal-quality buckets; operator,
			// modem identity, last RSSI, registration, message and concatenation references and
			// send-limit fields keep their values.
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			statistics.signalQualityAverage = 0;
			statistics.signalQualityHigh = 0;
			statistics.signalQualityLow = 0;
			statistics.signalQualityNoSignal = 0;
            // The restart time is local time from DateTime.Now.
            statistics.statisticsTime = DateTime.Now;
			// GatewayStatistics is a class, so the caller's object is changed in place and the
			// same reference is returned.
			return statistics;
		}
		
        
		/// <summary>
		/// Get server statistics. <br>
		/// Note. For future compatibility, ignore the unknown tags. </br> 
		/// </summary>
		/// <param name="xmlString">xml string</param>
		/// <returns>ServerStatistics object </returns>
		public static ServerStatistics GetServerStatisticsFromXml( string gatewayId, string xmlString)
        {
            // Returns active false and an empty gatewayStatus when no Gateway entry carries
            // gatewayId.
            ServerStatistics statistics = new ServerStatistics();
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString));
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                // StatisticsTime is matched at any depth and holds ticks, as in
                // GetStatisticsFromXml.
                if (xmlReader.Name == "StatisticsTime")
                {
                    statistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
                }
                if (xmlReader.Name == "GatewayStatusList")
                {
                    // The list is walked until the reader returns to GatewayStatusList's depth,
                    // which is its end tag.
                    int connectorLevel = xmlReader.Depth;
                    xmlReader.Read();
                    while (xmlReader.Depth != connectorLevel)
                    {
                        if (xmlReader.Name == "Gateway")
                        {
                            // Every Gateway entry is walked whether or not its Id matches, which
                            // keeps the reader aligned; only a matching entry sets active, true
                            // just when the Active attribute is "1".
                            string gwyId = xmlReader.GetAttribute("Id");
                            if (gwyId == gatewayId)
                            {
                                statistics.active = xmlReader.GetAttribute("Active") == "1";
                            }
                            // Descends into the entry's children up to its end tag; Status is
                            // taken only from the entry whose Id equals gatewayId, and a later
                            // matching entry overwrites an earlier one.
                            int gwyLevel = xmlReader.Depth;
                            xmlReader.Read();
                            while (xmlReader.Depth != gwyLevel)
                            {
                                if (xmlReader.Name == "Status" && gwyId == gatewayId)
                                {
                                    statistics.gatewayStatus = xmlReader.ReadString();
                                    
                                }
                                xmlReader.Read();
                            }

                        }
                        xmlReader.Read();
                    }
                }
            }
			// Releases the reader before returning the collected values.
			xmlReader.Close();
			return statistics;
		}

        /// <summary>
        /// Get modem info XML string
        /// </summary>
        /// <param name="modemInfoList"></param>
        /// <returns></returns>
        public static string GetModemInfoXmlString(ArrayList modemInfoList)
        {
            // Writes one Modem element per list item under a ModemInfo root preceded by an XML
            // declaration; an empty list gives just the root.
            string modemInfoXmlString = "";
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            xmlWriter.WriteStartElement("ModemInfo");
            // foreach casts every item to ModemInfo, so the ArrayList must hold only ModemInfo
            // objects or an InvalidCastException is thrown.
            foreach (ModemInfo modemInfo in modemInfoList)
            {
                xmlWriter.WriteStartElement("Modem");
                xmlWriter.WriteElementString("Title", modemInfo.title);
                xmlWriter.WriteElementString("Port", modemInfo.port);
                xmlWriter.WriteElementString("OperatorCode", modemInfo.operatorCode);
                xmlWriter.WriteElementString("OperatorName", modemInfo.operatorName);
                xmlWriter.WriteElementString("OperatorCountry", modemInfo.operatorCountry);
                xmlWriter.WriteElementString("OperatorSMSCNumber", modemInfo.operatorSmscNumber);
                xmlWriter.WriteElementString("Manufacturer", modemInfo.manufacturer);
                xmlWriter.WriteElementString("Model", modemInfo.model);
                xmlWriter.WriteElementString("Revision", modemInfo.revision);
                xmlWriter.WriteElementString("NetworkName", modemInfo.networkName);
                xmlWriter.WriteElementString("SMSCNumber", modemInfo.smscNumber);
                xmlWriter.WriteElementString("GSMNumber", modemInfo.gsmNumber);
                // The four booleans are written as "1"/"0", which GetModemInfoList reads back with
                // the same rule.
                xmlWriter.WriteElementString("ReceiveEnabled", modemInfo.receiveEnabled ? "1" : "0");
                xmlWriter.WriteElementString("GSMModemFound", modemInfo.gsmModemFound ? "1" : "0");
                xmlWriter.WriteElementString("PINCodeRequired", modemInfo.pincodeRequired ? "1" : "0");
                xmlWriter.WriteElementString("TextModeOnly", modemInfo.textModeOnly ? "1" : "0");
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            // Close above has flushed the writer, so the StringWriter holds the full document
            // here.
            modemInfoXmlString = stringWriter.ToString();
            return modemInfoXmlString;
        }

        /// <summary>
        /// Get modem info list from XML string
        /// </summary>
        /// <param name="modemInfoXmlString"></param>
        /// <returns></returns>
        public static ArrayList GetModemInfoList(string modemInfoXmlString)
        {
            // Reverses GetModemInfoXmlString: each Modem element, found at any depth, becomes a
            // new ModemInfo appended in document order.
            ArrayList modemInfoList = new ArrayList();
            ModemInfo modemInfo;
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(modemInfoXmlString));
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.Name == "Modem")
                {
                    // A fresh ModemInfo per Modem element means fields missing from one modem keep
                    // class defaults, e.g. receiveEnabled stays true when ReceiveEnabled is
                    // absent.
                    modemInfo = new ModemInfo();
                    int moduleLevel = xmlReader.Depth;
                    xmlReader.Read();
                    // Walks the Modem element's children until its end tag, which shares the start
                    // tag's depth.
                    while (xmlReader.Depth != moduleLevel)
                    {
                        if (xmlReader.Name == "Title")
                        {
                            modemInfo.title = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "Port")
                        {
                            modemInfo.port = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "OperatorCode")
                        {
                            modemInfo.operatorCode = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "OperatorName")
                        {
                            modemInfo.operatorName = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "OperatorCountry")
                        {
                            modemInfo.operatorCountry = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "OperatorSMSCNumber")
                        {
                            modemInfo.operatorSmscNumber = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "Manufacturer")
                        {
                            modemInfo.manufacturer = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "Model")
                        {
                            modemInfo.model = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "Revision")
                        {
                            modemInfo.revision = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "NetworkName")
                        {
                            modemInfo.networkName = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "SMSCNumber")
                        {
                            modemInfo.smscNumber = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "GSMNumber")
                        {
                            modemInfo.gsmNumber = xmlReader.ReadString();
                        }
                        if (xmlReader.Name == "ReceiveEnabled")
                        {
                            modemInfo.receiveEnabled = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "GSMModemFound")
                        {
                            modemInfo.gsmModemFound = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "PINCodeRequired")
                        {
                            modemInfo.pincodeRequired = xmlReader.ReadString() == "1";
                        }
                        if (xmlReader.Name == "TextModeOnly")
                        {
                            modemInfo.textModeOnly = xmlReader.ReadString() == "1";
                        }
                        xmlReader.Read();
                    }
                    // The object is added once the end tag is reached, so a Modem with no
                    // recognized children still appears with all defaults.
                    modemInfoList.Add(modemInfo);
                }
            }
            return modemInfoList;
        }

        /// <summary>
        /// Address type of a phone number.
        /// </summary>
        public enum AddressType
        {
            /// <summary>
            /// These numbers are what the GatewayInfo XML stores, since DefaultAddressType is
            /// written and read as an integer.
            /// </summary>
            Unknown = 0,
            International = 1,
            National = 2,
            NetworkSpecific = 3,
            SubscriberNumber = 4,
            Alphanumeric = 5,
            Abbreviated = 6
        }

        /// <summary>
        /// Options for combining received multipart messages.
        /// </summary>
        public enum CombineReceivedMessagesOptions
        {
            /// <summary>
            /// None is an alias of No, both 0; Yes, 1, is the GatewayInfo default, and the value is
            /// stored by number under ReceiveMultipartMessages.
            /// </summary>
            No = 0,
            None = No,
            Yes = 1,
            Binary = 2
        }

        /// <summary>
        /// Enum of preferred memory settings.
        /// </summary>
        public enum PreferredMessageStorageOptions
        {
            Default = 0,
            SIMCard = 1,
            Modem = 2,
            StatusReport = 3,
            All = 4
        }
        /// <summary>
        /// Compatibility mode to be used when communicating with moden.
        /// </summary>
        public enum CompatibilityModeOptions
        {
            /// <summary>
            /// Stored as the CompatibilityMode integer; Normal, 0, is the GatewayInfo default.
            /// </summary>
            Normal = 0,
            BasicPDUMode = 1,
            BasicTextMode = 2,
            Enhanced = 3,
            AdvancedPDUMode = 4
        }

		/// <summary>
		/// Reboot command option
		/// </summary>
		public enum RebootOptions
		{
			/// <summary>
			/// RebootModem is an alias of ResetOnly, both 0, which is also the value of a
			/// RebootOptions field that is never assigned.
			/// </summary>
			ResetOnly = 0,
			RebootModem = ResetOnly,
			FullReboot = 1,
			IgnoreError = 2
		}

		/// <summary>
		/// Send usage for the Gateway
		/// </summary>
		public enum GatewaySendUsage
		{	
			/// <summary>
			/// Parsed from a GatewayList entry's SendUsage attribute; an unparsable attribute falls
			/// back to Primary, while a Connector whose sendUsage is never assigned holds None.
			/// </summary>
			None = 0,
			Primary = 1,
			Backup = 2
		}

        /// <summary>
        /// Message type options for GSM modem
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum MessageTypeOptions
        {
            /// <summary>
            /// Unlike the other enums here, this one is persisted by member name, so renaming a
            /// member needs the matching string literals in the reader and writer changed too; the
            /// numbers themselves are not stored.
            /// </summary>
            Automatic = 0,
            StandardText = 1,
            Unicode = 2,
            Data = 3
        }

        /// <summary>
        /// Configuration data <br></br>
        /// </summary>
        public class Configuration
        {
            /// <summary>
            /// Both fields start non-null, so a Configuration returned for an unknown moduleId has
            /// a default Gateway and an empty connector array.
            /// </summary>
            public Gateway gateway = new Gateway();
            public Connector[] connectorList = new Connector[]{};
        }

        /// <summary>
        /// Gateway class
        /// </summary>
        public class Gateway
        {
            /// <summary>
            /// Filled from the Gateway element's Name, Type and Id attributes and its Enabled,
            /// SendEnabled and ReceiveEnabled children; the booleans stay false when those elements
            /// are absent.
            /// </summary>
            public string gatewayId = "";
            public bool enabled;
            public bool sendEnabled;
            public bool receiveEnabled;
            public string name = "";
            public string type = "";
            /// <summary>
            /// Starts as a default GatewayInfo and is replaced when a GatewayInfo or GSM0705Gateway
            /// child is parsed.
            /// </summary>
            public GatewayInfo gatewayInfo = new GatewayInfo();
        }

        /// <summary>
        /// Gateway configuration data <br></br>
        /// </summary>
        public class GatewayInfo
		{
			/// <summary>
			/// Each initializer in this class is the value used when the matching element is
			/// absent, because GetGatewayInfoFromXml only overwrites fields whose elements it
			/// finds.
			/// </summary>
			public bool logCommunicationToFile;
			public long maximumBatchSize = 10;
            public bool maximumBatchSizeAuto;
			public string numberTemplate = "";
			public string numberTemplateReceive = "";
            public string[] numberWhiteList = new string[] { };
			public bool enableHttpCallBacks = true;
			public string quietHours = "";
			public string connectionString = "COM1:115200,n,8,1,n";
			public string number = "";
			public string smsc = "";
			public string pincode = "";
			public string additionalModemInitBeginning = "";
			public string additionalModemInitEnd = "";
			/// <summary>
			/// Also the value kept when MaxMessageParts is not numeric, since that parse error is
			/// swallowed.
			/// </summary>
			public int maxMessageParts = 10;
            public MessageTypeOptions messageType = MessageTypeOptions.Automatic; // automatic
			public CompatibilityModeOptions compatibilityMode = CompatibilityModeOptions.Normal; // Normal mode
            public CombineReceivedMessagesOptions combineMultipartMessages = CombineReceivedMessagesOptions.Yes; // Yes
            public bool smsOverGprs = false;
            public bool deliveryConfirmation = true;
            public bool resetAfterNetworkFailure = false;
            public bool resetAfterNetworkRoaming = false;
            public bool resetAfterTimeout = false;
            /// <summary>
            /// Left unassigned, so both reset-after-error fields start at 0, ResetOnly, until their
            /// elements are parsed.
            /// </summary>
            public RebootOptions resetAfterSendError;
            public RebootOptions resetAfterReceiveError;
            public bool resetDaily = false;
            public bool resetBeforeInitialization = false;
			/// <summary>
			/// Default command strings for modem reset, initialization and reboot, replaced when
			/// the matching elements are present.
			/// </summary>
			public string modemResetCommand = "AT&F";
			public string modemInitializationCommand = "ATE0";
			public string modemRebootCommand = "AT+CFUN=1,1";
			public int modemRebootTime = 30;
			public int sendDelayTime = 0;
			public string sendLimit = "";
			public string sendLimitErrorCodeExceptionList = "";
            public string stopSendAttemptsErrorCodeList = "";
            public bool reportCallerIdentification;
            public bool reportCallerIdentificationHangup;
            public string reportCallerIdentificationHangupCommand = "ATH0";
            public AddressType defaultAddressType = AddressType.International;
            public int maxShortCodeLength = 5;
            public bool allowModemCommandMessages;
            /// <summary>
            /// Kept as text rather than a number, both here and in the XML.
            /// </summary>
            public string validityPeriod = "4";
            public string modemLogon = "";
            public int receivePollIntervalTime = 5;
            public int receivePollAfterMaximumSendBatch = 10;
            public bool use16BitConcatenationId;
            public int sendTimeout = 60;
            public int disableOnFailedMessages;
            public string disableOnModemErrors = "";
        }

        /// <summary>
        /// Connector class
        /// </summary>
        public class Connector
        {
            /// <summary>
            /// Built by GetConfigurationFromXml for each connector that lists the gateway;
            /// sendEnabled and receiveEnabled already combine the entry's attributes with the
            /// connector's own Enabled flags.
            /// </summary>
            public string connectorId = "";
            public string Name = "";
            public bool sendEnabled;
            public bool receiveEnabled;
            public GatewaySendUsage sendUsage;
            public override string ToString()
            {
                // String conversion yields Name, so any code that formats a Connector as text
                // shows the connector's name.
                return Name;
            }

        }



        /// <summary>
        /// Gateway statistics data
        /// </summary>
        public class GatewayStatistics
		{
            /// <summary>
            /// MinValue has 0 ticks, so an unset time is written as "0" and read back as MinValue.
            /// </summary>
            public DateTime statisticsTime = DateTime.MinValue;
			public long sentMessages;
			public long failedMessages;
			public long receivedMessages;
			public string operatorSelection = "";
			public string operatorName = "";
			public string operatorNetwork = "";
			public string manufacturer = "";
			public string model = "";
			public string revision = "";
			public string imei = "";
			public string smsc = "";
			public string gsmNumber = "";
			public long lastRssi;
			public string lastSignalQuality = "";
			public long signalQualityNoSignal;
			public long signalQualityLow;
			public long signalQualityAverage;
			public long signalQualityHigh;
			/// <summary>
			/// Starting values kept until statistics XML supplies others; ClearStatistics does not
			/// reset the registration or send-limit fields.
			/// </summary>
			public long lastNetworkRegistrationCode = 4;
			public string lastNetworkRegistration = "Unknown";
			/// <summary>
			/// Persisted through Convert.ToByte, so it is limited to 0 to 255.
			/// </summary>
			public byte lastMessageReference;
			public int lastConcatReference;
			public int lastSendLimitCount = -1;
			public string lastSendLimitTime = "";
			public string lastSendLimit = "";
		}


		/// <summary>
		/// Server statistics data <br></br>
		/// </summary>
		public class ServerStatistics
		{
            /// <summary>
            /// Filled by GetServerStatisticsFromXml only from the entry whose Id matches the
            /// requested gateway; otherwise these defaults remain.
            /// </summary>
            public bool active;
            public DateTime statisticsTime = DateTime.MinValue;
			public string gatewayStatus = "";
		}

        /// <summary>
        /// Modem information
        /// </summary>
        public class ModemInfo
        {
            /// <summary>
            /// Filled by GetModemInfoList and written by GetModemInfoXmlString, where the four
            /// booleans travel as "1"/"0".
            /// </summary>
            public bool gsmModemFound;
            public bool pincodeRequired;
            public bool textModeOnly;
            public string title = "";
            public string port = "";
            public string operatorCode = "";
            public string operatorName = "";
            public string operatorCountry = "";
            public string operatorSmscNumber = "";
            public string manufacturer = "";
            public string model = "";
            public string revision = "";
            public string networkName = "";
            public string smscNumber = "";
            public string gsmNumber = "";
            /// <summary>
            /// Defaults to true, unlike the other booleans, so a Modem element without
            /// ReceiveEnabled reads as receive-enabled.
            /// </summary>
            public bool receiveEnabled = true;    
        }

    }
}
