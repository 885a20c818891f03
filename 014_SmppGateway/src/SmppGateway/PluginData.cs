/*
 * Holds the SMPP gateway plugin's settings, statistics and status as plain field classes, and
 * converts them to and from XML strings with forward-only XmlTextReader scans and XmlTextWriter
 * output. GetConfigurationFromXml walks a configuration document and hands the outer XML of the
 * Gateway element whose Id matches the module id to GetGatewayConfigurationFromXml. That method in
 * turn hands its GatewayInfo or SmppGateway child to GetGatewayInfoFromXml, while
 * GetConfigurationFromXml also builds a Connector for each connector that lists that gateway.
 * SetGatewayInfoToXml writes the element names GetGatewayInfoFromXml reads, and the statistics
 * pair does the same for GatewayStatistics. Every reader sets XmlResolver to null, so external
 * resources named in the input are not resolved, and absent elements leave field initializers in
 * place.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;


namespace SmppGateway
{
	public class PluginData
	{
		/// <summary>
		/// Result of GetConfigurationFromXml. Both fields start non-null, as a default Gateway and
		/// an empty array, so a document with no matching gateway or connector still yields usable
		/// objects.
		/// </summary>
		public class Configuration
		{
			public Gateway gateway = new Gateway();
			/// <summary>
			/// Replaced as a whole each time a GatewayList is parsed, holding every matching
			/// connector collected so far.
			/// </summary>
			public Connector[] connectorList = new Connector[0];
		}

		/// <summary>
		/// Filled from the Name, Type and Id attributes and the Enabled, SendEnabled and
		/// ReceiveEnabled children of a Gateway element; a flag counts as true only when its text
		/// is exactly "1".
		/// </summary>
		public class Gateway
		{
			public bool		enabled = false;
			public bool		sendEnabled = false;
			public bool		receiveEnabled = false;
			public string	gatewayId = "";
			public string	name = "";
			public string	type = "";
			public GatewayInfo	gatewayInfo = new GatewayInfo();
		}

		/// <summary>
		/// Persisted as its integer under the AssumeHexMessageID element. Automatic has the same
		/// value as Numeric, so either one saves as 0 and loads back as that single value.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum MessageIdFormatType
		{
			Numeric = 0,
			Automatic = Numeric,
			Hexadecimal = 1,
			Alphanumeric = 2
		}

		/// <summary>
		/// Persisted as its integer under SMPPReceiptHandling. Enum.ToObject does not check the
		/// range, so an unlisted number such as 9 loads as an undefined value rather than failing.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum SmppReceiptHandling
		{
			Default = 0,
			WriteToErrorText = 1,
			HandleAsReceivedMessage = 2,
			HandleAsReceivedMessageWithTLV = 3
		}

		/// <summary>
		/// Stored as its integer under the UsePayloadTlv element, even though the value can also
		/// select Data_SM.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum MessageOutHandlingType
		{
			Submit_SM = 0,
			Submit_SM_UsePayloadTlv = 1,
			Data_SM = 2
		}

		/// <summary>
		/// Stored as its integer under ReceiveMultipartMessages. HandleAsSmppMessage has the same
		/// value as SingleMessageParts and cannot be told apart from it once saved.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum MessageInHandlingType
		{
			SingleMessageParts = 0,
			HandleAsSmppMessage = SingleMessageParts,
			CombineMessageParts = 1,
			Binary = 2,
			SMPP_PDU = 3
		}

		/// <summary>
		/// Saved and loaded by member name rather than by number; on load, a name other than the
		/// four listed leaves the field unchanged.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum MessageTypeOptions
		{
			Automatic = 0,
			StandardText = 1,
			Unicode = 2,
			Data = 3
		}

		/// <summary>
		/// Connection and message settings for one gateway. Most fields have a matching element
		/// that GetGatewayInfoFromXml reads and SetGatewayInfoToXml writes, and a missing element
		/// leaves the initializer value. The default source and destination TON/NPI fields and
		/// defaultDataEncoding are neither read nor written by those methods, so they keep their
		/// initial values after a load here.
		/// </summary>
		public class GatewayInfo
		{
			public bool		logCommunicationToFile = false;
			/// <summary>
			/// Matches the MaxBatchSize default that GetManifest writes.
			/// </summary>
			public long		maximumBatchSize = 20;
			public string	numberTemplate = "";
			public string	sourceAddressTemplate = "";
			/// <summary>
			/// Loaded by splitting the element text on '\n' with empty entries dropped; saved
			/// trimmed and joined with '\n'.
			/// </summary>
			public string[]	numberWhiteList = new string[0];
			public bool		enableHttpCallBacks = true;
			public string	quietHours = "";

			public string	host = "127.0.0.1";
			public long		port = 2775;
			public bool		useTls = false;
			/// <summary>
			/// Saved as the name SMPP33 or SMPP34; any other value saves as SMPP34.
			/// </summary>
			public SmsProtocol	smsProtocol = SmsProtocol.SMPP34;
			public string	systemType = "SMPP";
			public string	serviceType = "";
			public bool		ignoreSubmitResponse = false;

			public string	userName = "";
			public string	password = "";
			public bool		transceiverMode = false;
			public int		asyncModeWindowSize = 1;

			/// <summary>
			/// Written and read as a plain integer. On load the int is cast to byte, so in the
			/// default unchecked context 256 becomes 0.
			/// </summary>
			public byte		bindTon = 1;
			public byte		bindNpi = (byte)0;
			public byte		defaultSourceTon = (byte)0;
			public byte		defaultSourceNpi = (byte)0;
			public byte		defaultDestinationTon = (byte)0;
			public byte		defaultDestinationNpi = (byte)0;

			public string	characterSetSendMapping = "";
			public string	characterSetReceiveMapping = "";
			public Weldador.SMPP.DataCoding	defaultDataEncoding = Weldador.SMPP.DataCoding.Binary;

			/// <summary>
			/// Has no initializer, so until a DefaultTextEncoding element is loaded this holds the
			/// zero value of the SMPP library's DataCoding enum.
			/// </summary>
			public Weldador.SMPP.DataCoding	defaultTextEncodingSend;
			public int		defaultTextEncodingSendDcs = 0;
			/// <summary>
			/// Also starts at DataCoding's zero value, and is loaded from its own
			/// DefaultTextEncodingReceive element.
			/// </summary>
			public Weldador.SMPP.DataCoding	defaultTextEncodingReceive;

			public int		keepAliveInterval = 55;
			public int		maxMessagesPerMinute = 600;
			public int		maxMessagesPerSecond = 0;

			public string	defaultFrom = "+00000000000";
			public bool		overrideDefaultFrom = false;
			/// <summary>
			/// Unlike numberWhiteList, entries are saved without trimming.
			/// </summary>
			public string[]	approvedFromList = new string[0];
			public MessageIdFormatType	messageIdFormat = MessageIdFormatType.Hexadecimal;
			public bool		useMessageIdPrefix = false;

			public bool		deliveryConfirmation = true;
			public bool		ignoreACCEPTDReceiptStatus = false;
			public double	receiptTimestampOffset = 0;
			public MessageOutHandlingType	messageOutHandling = MessageOutHandlingType.Submit_SM;
			public SmppReceiptHandling		smppReceiptHandling = SmppReceiptHandling.Default;

			public MessageTypeOptions		messageType = MessageTypeOptions.Automatic;
			public MessageInHandlingType	messageInHandling = MessageInHandlingType.CombineMessageParts;
			/// <summary>
			/// A load with empty or non-numeric text keeps the current value, because that parse
			/// failure is caught.
			/// </summary>
			public int		maxMessageParts = 10;
			public Weldador.SMPP.AddressType	defaultAddressType = Weldador.SMPP.AddressType.International;
			public int		maxShortCodeLength = 5;
			public string	validityPeriod = "";
			public string	addressRange = "";
			public bool		use16BitConcatenationId = false;
			/// <summary>
			/// Gives a default range of 0 to 255 together with concatenationIdMaximum; the two
			/// bounds are loaded and saved as separate integers.
			/// </summary>
			public int		concatenationIdMinimum = 0;
			public int		concatenationIdMaximum = 255;

			public string	sendLimit = "";
			public string	sendLimitErrorCodeExceptionList = "";
			public string	stopSendAttemptsErrorCodeList = "";
			public int		disableOnFailedMessages = 0;
		}

		/// <summary>
		/// Read from the SendUsage attribute of a connector's Gateway entry; a missing or
		/// non-numeric attribute yields Primary.
		/// </summary>
		public enum GatewaySendUsage
		{
			None = 0,
			Primary = 1,
			Backup = 2
		}

		/// <summary>
		/// One connector linked to the configured gateway. Its flags combine the Send and Receive
		/// attributes of its gateway entry with the connector's own Enabled, SendEnabled and
		/// ReceiveEnabled settings.
		/// </summary>
		public class Connector
		{
			public bool		sendEnabled = false;
			public bool		receiveEnabled = false;
			public GatewaySendUsage	sendUsage;
			public string	Name = "";
			public string	connectorId = "";

			/// <summary>
			/// Override toString function, to give instance name
			/// </summary>
			/// <returns></returns>
			public override string ToString() { return Name; }
		}

		/// <summary>
		/// Persisted by name, not by number, unlike most enums saved by this class.
		/// </summary>
		public enum SmsProtocol
		{
			SMPP33 = 0,
			SMPP34 = 1
		}

		/// <summary>
		/// Round-tripped through SetStatisticsToXml and GetStatisticsFromXml. statisticsTime
		/// travels as DateTime ticks, and lastSendLimitCount starts at -1 rather than 0.
		/// </summary>
		public class GatewayStatistics
		{
			public long		sentMessages = 0;
			public long		failedMessages = 0;
			public long		receivedMessages = 0;
			public DateTime	statisticsTime = DateTime.MinValue;
			public string	serverName = "";
			public string	encryption = "";
			public long		lastTransmitSequenceNumber = 0;
			public long		lastReceiveSequenceNumber = 0;
			public long		lastTransceiveSequenceNumber = 0;
			public byte		lastMessageReference = 0;
			public int		lastConcatReference = 0;
			public int		lastSendLimitCount = -1;
			public string	lastSendLimitTime = "";
			public string	lastSendLimit = "";
		}

		/// <summary>
		/// Status of one gateway, as read from a server status document by
		/// GetServerStatisticsFromXml. active stays false and gatewayStatus stays empty when the
		/// gateway id is not listed.
		/// </summary>
		public class ServerStatistics
		{
			public bool		active = false;
			public DateTime	statisticsTime = DateTime.MinValue;
			public string	gatewayStatus = "";
		}

		#region GetManifest
		/// <summary>
		/// Builds the manifest as indented XML: identity elements, two description texts from
		/// Resources, and a DefaultConfiguration block with all three enable flags set to "1" and a
		/// batch size of 20.
		/// </summary>
		public static string GetManifest()
		{
			System.IO.StringWriter stringWriter	=  new System.IO.StringWriter();
			XmlTextWriter managerXML = new XmlTextWriter(stringWriter);
			managerXML.Formatting = System.Xml.Formatting.Indented;

			managerXML.WriteStartElement("PluginManifest");
			managerXML.WriteElementString("PluginType", "Gateway");
			managerXML.WriteElementString("PluginName", "SmppGateway");
			managerXML.WriteElementString("PluginCategory", "Internet");
			managerXML.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			managerXML.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
			managerXML.WriteStartElement("DefaultConfiguration");
			managerXML.WriteElementString("Enabled", "1");
			managerXML.WriteElementString("SendEnabled", "1");
			managerXML.WriteElementString("ReceiveEnabled", "1");
			managerXML.WriteElementString("MaxBatchSize", "20");
			managerXML.WriteEndElement();
			managerXML.WriteEndElement();

			// Close flushes the writer, so the StringWriter text is complete only after this call.
			managerXML.Close();

			return stringWriter.ToString();
		}
		#endregion

		#region GetConfigurationFromXml
		/// <summary>
		/// Returns the gateway whose Id equals moduleId and every connector that lists that
		/// gateway. Elements for other gateways are skipped, and when nothing matches, the defaults
		/// from Configuration come back.
		/// </summary>
		public static Configuration GetConfigurationFromXml(String moduleId, String xmlString)
		{
			Configuration PluginConfigInfo = new Configuration();
			string mId, name, id;
			// These connector-level flags are set only as each connector's children are read.
			// Within a Connector, the Enabled, SendEnabled and ReceiveEnabled elements must
			// therefore come before its GatewayList to affect it.
			bool gatewayEnabled = false, sendEnabled = false, receiveEnabled = false;

			Connector cInfo;
			Gateway gInfo;

			// Collects qualifying connectors across all Connector elements in the document.
			ArrayList cList = new ArrayList();

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(xmlString));
			reader.XmlResolver = null;

			// ReadOuterXml leaves the reader on the node after the Gateway element. If that node
			// is itself a Gateway start tag, calling Read would skip it, so the loop tests the
			// current node first and reads only otherwise.
			while ((reader.NodeType == XmlNodeType.Element && reader.Name == "Gateway") || reader.Read())
			{
				if (reader.Name == "Gateway")
				{
					mId = reader.GetAttribute("Id"); // Gateway Id
					// The outer XML is taken before the Id comparison because reading it also
					// moves the reader past the whole element, which must happen for non-matching
					// gateways too.
					string outer = reader.ReadOuterXml();
					if (mId == moduleId)
					{
						gInfo = PluginData.GetGatewayConfigurationFromXml(outer);
						PluginConfigInfo.gateway = gInfo;
					}
				}
				// Tested on whatever node the reader sits on now. After a Gateway's ReadOuterXml
				// that is the following node, so a Connector right after a Gateway is handled in
				// the same pass.
				if (reader.Name == "Connector")
				{
					// GetAttribute gives null when Name or Id is missing, and that null is copied
					// into any Connector built below.
					name = reader.GetAttribute("Name");		// Connector Name
					id = reader.GetAttribute("Id");			// Connector Id

					// The child loop runs until the reader returns to the Connector's own depth at
					// its end tag. The Gateway entries inside GatewayList are therefore consumed
					// here and never reach the outer Gateway check.
					int depth = reader.Depth;
					reader.Read();
					while (reader.Depth != depth)
					{
						if (reader.Name == "Enabled")
						{
							// Only the exact text "1" counts as true; "true" or "yes" read as
							// false.
							gatewayEnabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "SendEnabled")
						{
							sendEnabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "ReceiveEnabled")
						{
							receiveEnabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "GatewayList")
						{
							int cDepth = reader.Depth;
							reader.Read();
							while (reader.Depth != cDepth)
							{
								if (reader.Name == "Gateway")
								{
									// Entries for other gateways are stepped over; only the
									// moduleId entry produces a Connector.
									mId = reader.GetAttribute("Id");
									if (mId == moduleId)
									{
										cInfo = new Connector();
										cInfo.Name = name;
										cInfo.connectorId = id;
                                        cInfo.sendEnabled = reader.GetAttribute("Send") == "1";
                                        cInfo.receiveEnabled = reader.GetAttribute("Receive") == "1";
                                        try
                                        {
                                            // A missing SendUsage attribute, or text that is not a
                                            // number, throws and falls back to Primary.
                                            cInfo.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(reader.GetAttribute("SendUsage")));
                                        }
                                        catch
                                        {
                                            cInfo.sendUsage = GatewaySendUsage.Primary;
                                        }
										// The entry is kept when either attribute is "1", and the
										// connector-level flags are applied afterwards. For
										// example, Send="1" with the connector's Enabled set to
										// "0" adds a connector whose send and receive flags both
										// end up false.
										if (cInfo.sendEnabled || cInfo.receiveEnabled)
										{
											cInfo.sendEnabled = cInfo.sendEnabled && gatewayEnabled &&  sendEnabled;
											cInfo.receiveEnabled = cInfo.receiveEnabled && gatewayEnabled && receiveEnabled;
											cList.Add(cInfo);
		
										}
									}
								}
								reader.Read();
							}
							// Rebuilt from the whole cList each time, so after the last
							// GatewayList it holds connectors from every Connector element, in
							// document order.
							PluginConfigInfo.connectorList = (Connector[])cList.ToArray(typeof(Connector));
						}
						reader.Read();							
					}
				}
			}
			reader.Close();
			return PluginConfigInfo;
		}
		#endregion

		#region GetGatewayConfigurationFromXml
		/// <summary>
		/// Parses one Gateway element: its Name, Type and Id attributes, the three enable flags,
		/// and a settings child accepted under either name, GatewayInfo or SmppGateway. Input
		/// without a Gateway element returns a Gateway with its initial values.
		/// </summary>
		public static Gateway GetGatewayConfigurationFromXml(String configuration)
		{
			Gateway gInfo = new Gateway();

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(configuration));
			reader.XmlResolver = null;

			while (reader.Read())
			{
				if (reader.Name == "Gateway")
				{
					// A missing attribute sets the field to null rather than keeping the
					// empty-string initializer.
					gInfo.name = reader.GetAttribute("Name");
					gInfo.type = reader.GetAttribute("Type");
					gInfo.gatewayId = reader.GetAttribute("Id");
					int depth = reader.Depth;
					reader.Read();
					while (reader.Depth != depth)
					{
						if (reader.Name == "Enabled")
						{
							gInfo.enabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "SendEnabled")
						{
							gInfo.sendEnabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "ReceiveEnabled")
						{
							gInfo.receiveEnabled = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "GatewayInfo" || reader.Name == "SmppGateway")
						{
							// ReadOuterXml moves the reader past the settings element, and the
							// Read below then steps over one more node; in indented input that
							// node is whitespace.
							gInfo.gatewayInfo = PluginData.GetGatewayInfoFromXml(reader.ReadOuterXml());
						}
						reader.Read();
					}
				}
			}
			return gInfo;
		}
		#endregion

		#region GetGatewayInfoFromXml
        /// <summary>
        /// Scans for a GatewayInfo or SmppGateway element and copies each known child into a fresh
        /// GatewayInfo. Unknown children are ignored and missing ones keep the initializers.
        /// Non-numeric text in a numeric element throws out of this method, except for
        /// MaxMessageParts.
        /// </summary>
        public static GatewayInfo GetGatewayInfoFromXml(String configuration)
		{
			GatewayInfo gInfo = new GatewayInfo();

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(configuration));
			reader.XmlResolver = null;

			while (reader.Read())
			{
				if (reader.Name == "GatewayInfo" || reader.Name == "SmppGateway")
				{
					string s;
					int depth = reader.Depth;
					reader.Read();
					while (reader.Depth != depth)
					{
						if (reader.Name == "LogCommunicationToFile")
						{
							gInfo.logCommunicationToFile = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "MaximumBatchSize")
						{						
							// ReadElementContentAsLong consumes the end tag and leaves the reader
							// on the next node, whereas ReadString stops at the end tag. The Read
							// at the bottom of the loop then steps over that next node, which in
							// the indented output of SetGatewayInfoToXml is whitespace.
							gInfo.maximumBatchSize = reader.ReadElementContentAsLong();
						}
						if (reader.Name == "NumberTemplate")
						{
							gInfo.numberTemplate = reader.ReadString();
						}
						if (reader.Name == "SourceAddressTemplate")
						{
							gInfo.sourceAddressTemplate = reader.ReadString();
						}
						if (reader.Name == "NumberWhiteList")
						{
							s = reader.ReadString();
							// Splits on '\n' only and drops empty entries, so blank lines vanish;
							// entries are not trimmed on load.
							gInfo.numberWhiteList = s.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						if (reader.Name == "EnableHTTPCallBacks")
						{
							gInfo.enableHttpCallBacks = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "QuietHours")
						{
							gInfo.quietHours = reader.ReadString();
						}
						if (reader.Name == "Host")
						{
							gInfo.host = reader.ReadString();
						}
						if (reader.Name == "Port")
						{
							gInfo.port = reader.ReadElementContentAsLong();
						}
						if (reader.Name == "UseTLS")
						{
							gInfo.useTls = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "Protocol")
						{
							s = reader.ReadString();
							// Only the exact names SMPP33 and SMPP34 change the field; other text
							// keeps the current value.
							if (s == "SMPP33")
							{
								gInfo.smsProtocol = SmsProtocol.SMPP33;
							}
							if (s == "SMPP34")
							{
								gInfo.smsProtocol = SmsProtocol.SMPP34;
							}
						}
						if (reader.Name == "TransceiverMode")
						{
							gInfo.transceiverMode = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "SystemType")
						{
							gInfo.systemType = reader.ReadString();
						}
						if (reader.Name == "ServiceType")
						{
							gInfo.serviceType = reader.ReadString();
						}
						if (reader.Name == "IgnoreSubmitResponse")
						{
							gInfo.ignoreSubmitResponse = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "UserName")
						{
							gInfo.userName = reader.ReadString();
						}
						if (reader.Name == "Password")
						{
							gInfo.password = reader.ReadString();
						}
						if (reader.Name == "DefaultFrom")
						{
							gInfo.defaultFrom = reader.ReadString();
						}
						if (reader.Name == "OverrideDefaultFrom")
						{
							gInfo.overrideDefaultFrom = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "ApprovedFromList")
						{
							s = reader.ReadString();
							gInfo.approvedFromList = s.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						if (reader.Name == "AssumeHexMessageID")
						{
							// The element holds the integer of messageIdFormat, for example 1 for
							// Hexadecimal. Enum.ToObject accepts any number without a range check.
							gInfo.messageIdFormat = (MessageIdFormatType)Enum.ToObject(typeof(MessageIdFormatType), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "UseMessageIdPrefix")
						{
							gInfo.useMessageIdPrefix = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "DefaultTextEncoding")
						{
							// DefaultTextEncoding maps to the send encoding field; the receive
							// encoding has its own element.
							gInfo.defaultTextEncodingSend = (Weldador.SMPP.DataCoding)Enum.ToObject(typeof(Weldador.SMPP.DataCoding), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "CharacterSetSendMapping")
						{
							gInfo.characterSetSendMapping = reader.ReadString();
						}
						if (reader.Name == "DefaultTextEncodingDCS")
						{
							gInfo.defaultTextEncodingSendDcs = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "DefaultTextEncodingReceive")
						{
							gInfo.defaultTextEncodingReceive = (Weldador.SMPP.DataCoding)Enum.ToObject(typeof(Weldador.SMPP.DataCoding), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "CharacterSetReceiveMapping")
						{
							gInfo.characterSetReceiveMapping = reader.ReadString();
						}
						if (reader.Name == "KeepAliveInterval")
						{
							gInfo.keepAliveInterval = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "MaxMessagesPerMinute")
						{
							gInfo.maxMessagesPerMinute = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "MaxMessagesPerSecond")
						{
							gInfo.maxMessagesPerSecond = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "AsyncModeWindowSize")
						{
							gInfo.asyncModeWindowSize = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "IgnoreACCEPTDReceiptStatus")
						{
							gInfo.ignoreACCEPTDReceiptStatus = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "BindTON")
						{
							// The int is narrowed to byte; in an unchecked context 300 becomes 44.
							gInfo.bindTon = (byte)reader.ReadElementContentAsInt();
						}
						if (reader.Name == "BindNPI")
						{
							gInfo.bindNpi = (byte)reader.ReadElementContentAsInt();
						}
						if (reader.Name == "MaxMessageParts")
						{
							// Empty or non-numeric text makes Convert.ToInt32 throw; the exception
							// is swallowed and the current value is kept, which is 10 unless an
							// earlier MaxMessageParts element set it.
							try
							{
								gInfo.maxMessageParts = Convert.ToInt32(reader.ReadString());
							}
							catch { }
						}
						if (reader.Name == "MessageType")
						{
							// Matched by exact name; text matching none of the four names leaves
							// messageType as it was.
							s = reader.ReadString();
							if (s == "Automatic")
							{
								gInfo.messageType = MessageTypeOptions.Automatic;
							}
							if (s == "StandardText")
							{
								gInfo.messageType = MessageTypeOptions.StandardText;
							}
							if (s == "Unicode")
							{
								gInfo.messageType = MessageTypeOptions.Unicode;
							}
							if (s == "Data")
							{
								gInfo.messageType = MessageTypeOptions.Data;
							}
						}
						if (reader.Name == "ReceiveMultipartMessages")
						{
							// The element name differs from the field: ReceiveMultipartMessages
							// carries messageInHandling as an integer, for example 1 for
							// CombineMessageParts.
							gInfo.messageInHandling = (PluginData.MessageInHandlingType)Enum.ToObject(typeof(PluginData.MessageInHandlingType), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "SMPPReceiptHandling")
						{
							gInfo.smppReceiptHandling = (SmppReceiptHandling)Enum.ToObject(typeof(SmppReceiptHandling), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "DeliveryConfirmation")
						{
							gInfo.deliveryConfirmation = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "ReceiptTimestampOffset")
						{
							gInfo.receiptTimestampOffset = reader.ReadElementContentAsDouble();
						}
						if (reader.Name == "UsePayloadTlv")
						{
							// UsePayloadTlv holds the whole MessageOutHandlingType as an integer,
							// for example 2 for Data_SM.
							gInfo.messageOutHandling = (MessageOutHandlingType)Enum.ToObject(typeof(MessageOutHandlingType), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "DefaultAddressType")
						{
							gInfo.defaultAddressType = (Weldador.SMPP.AddressType)Enum.ToObject(typeof(Weldador.SMPP.AddressType), Convert.ToInt64(reader.ReadString()));
						}
						if (reader.Name == "MaxShortCodeLength")
						{
							gInfo.maxShortCodeLength = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "ValidityPeriod")
						{
							gInfo.validityPeriod = reader.ReadString();
						}
						if (reader.Name == "AddressRange")
						{
							gInfo.addressRange = reader.ReadString();
						}
						if (reader.Name == "Use16BitConcatenationId")
						{
							gInfo.use16BitConcatenationId = reader.ReadString() == "1" ? true : false;
						}
						if (reader.Name == "ConcatenationIdMinimum")
						{
							gInfo.concatenationIdMinimum = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "ConcatenationIdMaximum")
						{
							gInfo.concatenationIdMaximum = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "StopSendAttemptsErrorCodeList")
						{
							gInfo.stopSendAttemptsErrorCodeList = reader.ReadString();
						}
						if (reader.Name == "SendLimit")
						{
							gInfo.sendLimit = reader.ReadString();
						}
						if (reader.Name == "SendLimitErrorCodeExceptionList")
						{
							gInfo.sendLimitErrorCodeExceptionList = reader.ReadString();
						}
						if (reader.Name == "DisableOnFailedMessages")
						{
							gInfo.disableOnFailedMessages = reader.ReadElementContentAsInt();
						}
						reader.Read();
					}
				}
				// The outer while also calls Read, so the name test sees only every second node.
				// Input that starts with the GatewayInfo or SmppGateway element, as produced by
				// ReadOuterXml and SetGatewayInfoToXml, is still matched on the first Read.
				reader.Read();
			}
			return gInfo;
		}
		#endregion

		#region SetGatewayInfoToXml
        /// <summary>
        /// Writes every element that GetGatewayInfoFromXml reads, under the same names, as one
        /// indented GatewayInfo element with no XML declaration. Flags become "1" or "0", and most
        /// enums become their integer value.
        /// </summary>
        public static string SetGatewayInfoToXml(PluginData.GatewayInfo configuration)
		{
			System.IO.StringWriter	stringWriter	=  new System.IO.StringWriter();
			XmlTextWriter managerXML = new XmlTextWriter(stringWriter);
			managerXML.Formatting = System.Xml.Formatting.Indented;
			string s = "";
			managerXML.WriteStartElement("GatewayInfo");
			managerXML.WriteElementString("LogCommunicationToFile", (configuration.logCommunicationToFile? "1":"0"));			
			managerXML.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			managerXML.WriteElementString("NumberTemplate", configuration.numberTemplate);
			managerXML.WriteElementString("SourceAddressTemplate", configuration.sourceAddressTemplate);
			s = "";
			// Entries are trimmed and joined with '\n'. The separator is added only once s is
			// non-empty, so an entry that trims to nothing leaves no separator while s is still
			// empty. For [" a ", "b"] the text is "a", a newline, then "b".
			foreach (string m in configuration.numberWhiteList)
			{
				if (s != "") s += "\n";
				s += m.Trim();
			}
			managerXML.WriteElementString("NumberWhiteList", s);
			managerXML.WriteElementString("EnableHTTPCallBacks", (configuration.enableHttpCallBacks ? "1":"0"));
			managerXML.WriteElementString("QuietHours", configuration.quietHours);

			managerXML.WriteElementString("Host", configuration.host);
			managerXML.WriteElementString("Port", configuration.port.ToString());
			managerXML.WriteElementString("UseTLS", (configuration.useTls? "1":"0"));
            // Any value other than SMPP33 is written as SMPP34.
            switch (configuration.smsProtocol)
			{
				case SmsProtocol.SMPP33:
					managerXML.WriteElementString("Protocol", "SMPP33");
					break;
				default:
					managerXML.WriteElementString("Protocol", "SMPP34");
					break;
			}
			managerXML.WriteElementString("UserName", configuration.userName);
			managerXML.WriteElementString("Password", configuration.password);
			managerXML.WriteElementString("TransceiverMode", (configuration.transceiverMode? "1":"0"));
			managerXML.WriteElementString("SystemType", configuration.systemType);
			managerXML.WriteElementString("ServiceType", configuration.serviceType);
			managerXML.WriteElementString("IgnoreSubmitResponse", (configuration.ignoreSubmitResponse? "1":"0"));
			managerXML.WriteElementString("DefaultFrom", configuration.defaultFrom);
			managerXML.WriteElementString("OverrideDefaultFrom", (configuration.overrideDefaultFrom? "1":"0"));
			s = "";
			// Joined by index without trimming, so an empty entry still gets its separator.
			for (int i = 0; i < configuration.approvedFromList.Length; i++)
			{
				if (i > 0) s += "\n";
				s += configuration.approvedFromList[i];
			}
			managerXML.WriteElementString("ApprovedFromList", s);
			managerXML.WriteElementString("AssumeHexMessageID", ((int)configuration.messageIdFormat).ToString());
			managerXML.WriteElementString("UseMessageIdPrefix", (configuration.useMessageIdPrefix? "1":"0"));
			managerXML.WriteElementString("DefaultTextEncoding", ((int)configuration.defaultTextEncodingSend).ToString());
			managerXML.WriteElementString("CharacterSetSendMapping", configuration.characterSetSendMapping);
			managerXML.WriteElementString("DefaultTextEncodingDCS", configuration.defaultTextEncodingSendDcs.ToString());
			managerXML.WriteElementString("DefaultTextEncodingReceive", ((int)configuration.defaultTextEncodingReceive).ToString());
			managerXML.WriteElementString("CharacterSetReceiveMapping", configuration.characterSetReceiveMapping);
			managerXML.WriteElementString("KeepAliveInterval", configuration.keepAliveInterval.ToString());
			managerXML.WriteElementString("MaxMessagesPerMinute", configuration.maxMessagesPerMinute.ToString());
			managerXML.WriteElementString("MaxMessagesPerSecond", configuration.maxMessagesPerSecond.ToString());
			managerXML.WriteElementString("IgnoreACCEPTDReceiptStatus", (configuration.ignoreACCEPTDReceiptStatus? "1":"0"));
			managerXML.WriteElementString("BindTON", configuration.bindTon.ToString());
			managerXML.WriteElementString("BindNPI", configuration.bindNpi.ToString());
			managerXML.WriteElementString("MaxMessageParts", configuration.maxMessageParts.ToString());
			managerXML.WriteElementString("ReceiveMultipartMessages", ((int)configuration.messageInHandling).ToString());
			managerXML.WriteElementString("SMPPReceiptHandling", ((int)configuration.smppReceiptHandling).ToString());
			managerXML.WriteElementString("DeliveryConfirmation", (configuration.deliveryConfirmation ? "1":"0"));
			// Written with the invariant culture, so a culture that uses a decimal comma still
			// produces text like 0.5, which ReadElementContentAsDouble accepts.
			managerXML.WriteElementString("ReceiptTimestampOffset", configuration.receiptTimestampOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
			managerXML.WriteElementString("UsePayloadTlv", ((int)configuration.messageOutHandling).ToString());

			// StandardText and any undefined value both fall into the default branch and are
			// written as StandardText.
			switch (configuration.messageType)
			{
				case PluginData.MessageTypeOptions.Automatic:
					managerXML.WriteElementString("MessageType", "Automatic");
					break;
				case PluginData.MessageTypeOptions.Unicode:
					managerXML.WriteElementString("MessageType", "Unicode");
					break;
				case PluginData.MessageTypeOptions.Data:
					managerXML.WriteElementString("MessageType", "Data");
					break;
				default:
					managerXML.WriteElementString("MessageType", "StandardText");
					break;
			}
			managerXML.WriteElementString("DefaultAddressType", ((int)configuration.defaultAddressType).ToString());
			managerXML.WriteElementString("MaxShortCodeLength", configuration.maxShortCodeLength.ToString());
			managerXML.WriteElementString("AsyncModeWindowSize", configuration.asyncModeWindowSize.ToString());
			managerXML.WriteElementString("ValidityPeriod", configuration.validityPeriod);
			managerXML.WriteElementString("AddressRange", configuration.addressRange);
			managerXML.WriteElementString("Use16BitConcatenationId", (configuration.use16BitConcatenationId ? "1":"0"));
			managerXML.WriteElementString("ConcatenationIdMinimum", configuration.concatenationIdMinimum.ToString());
			managerXML.WriteElementString("ConcatenationIdMaximum", configuration.concatenationIdMaximum.ToString());

			managerXML.WriteElementString("SendLimit", configuration.sendLimit);
			managerXML.WriteElementString("SendLimitErrorCodeExceptionList", configuration.sendLimitErrorCodeExceptionList);
			managerXML.WriteElementString("StopSendAttemptsErrorCodeList", configuration.stopSendAttemptsErrorCodeList);
			managerXML.WriteElementString("DisableOnFailedMessages", configuration.disableOnFailedMessages.ToString());

			managerXML.WriteEndElement();
			managerXML.Close();
			return stringWriter.ToString();
		}
		#endregion

		#region Statistics

		/// <summary>
		/// Copies known statistics elements found anywhere in the input, regardless of nesting; a
		/// missing element keeps the GatewayStatistics initializer.
		/// </summary>
		public static GatewayStatistics GetStatisticsFromXml(String statisticsXmlString)
		{
			GatewayStatistics statInfo = new GatewayStatistics();

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(statisticsXmlString));
			reader.XmlResolver = null;

			// Each ReadElementContentAs call leaves the reader on the node after the end tag, and
			// the while then reads once more, so that node goes unchecked. In the indented output
			// of SetStatisticsToXml that node is whitespace.
			while (reader.Read())
			{
				if (reader.Name == "StatisticsTime")
				{
					// The value is a count of DateTime ticks as written by SetStatisticsToXml, so
					// 0 gives DateTime.MinValue.
					statInfo.statisticsTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == "SentMessages")
				{
					statInfo.sentMessages = reader.ReadElementContentAsInt();
				}
				if (reader.Name == "FailedMessages")
				{
					statInfo.failedMessages = reader.ReadElementContentAsInt();
				}
				if (reader.Name == "ReceivedMessages")
				{
					statInfo.receivedMessages = reader.ReadElementContentAsInt();
				}
				if (reader.Name == "ServerName")
				{
					statInfo.serverName = reader.ReadString();
				}
				if (reader.Name == "Encryption")
				{
					statInfo.encryption = reader.ReadString();
				}
				if (reader.Name == "LastTransmitSequenceNumber")
				{
					statInfo.lastTransmitSequenceNumber = reader.ReadElementContentAsLong();
				}
				if (reader.Name == "LastReceiveSequenceNumber")
				{
					statInfo.lastReceiveSequenceNumber = reader.ReadElementContentAsLong();
				}
				if (reader.Name == "LastTransceiveSequenceNumber")
				{
					statInfo.lastTransceiveSequenceNumber = reader.ReadElementContentAsLong();
				}
				if (reader.Name == "LastMessageReference")
				{
					// Convert.ToByte throws on values above 255 or on non-numeric text.
					statInfo.lastMessageReference = Convert.ToByte(reader.ReadString());
				}
				if (reader.Name == "LastConcatReference")
				{
					statInfo.lastConcatReference = Convert.ToInt32(reader.ReadString());
				}
				if (reader.Name == "LastSendLimitCount")
				{
					statInfo.lastSendLimitCount = Convert.ToInt32(reader.ReadString());
				}
				if (reader.Name == "LastSendLimitTime")
				{
					statInfo.lastSendLimitTime = reader.ReadString();
				}
				if (reader.Name == "LastSendLimit")
				{
					statInfo.lastSendLimit = reader.ReadString();
				}
			}
			return statInfo;
		}

		/// <summary>
		/// Writes one indented SmppGatewayStatistics element preceded by a declaration; every field
		/// is written, with statisticsTime as ticks.
		/// </summary>
		public static String SetStatisticsToXml(GatewayStatistics statistics)
		{
			string s = "";
			System.IO.StringWriter	stringWriter	=  new System.IO.StringWriter();
			XmlTextWriter managerXML = new XmlTextWriter(stringWriter);
			managerXML.Formatting = System.Xml.Formatting.Indented;

			// WriteStartDocument would take the encoding from the StringWriter, which is UTF-16.
			// Writing the declaration as a processing instruction fixes its text to UTF-8.
			managerXML.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
			managerXML.WriteStartElement("SmppGatewayStatistics");

			managerXML.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			managerXML.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			managerXML.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			managerXML.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			managerXML.WriteElementString("ServerName", statistics.serverName);
			managerXML.WriteElementString("Encryption", statistics.encryption);
			managerXML.WriteElementString("LastTransmitSequenceNumber", statistics.lastTransmitSequenceNumber.ToString());
			managerXML.WriteElementString("LastReceiveSequenceNumber", statistics.lastReceiveSequenceNumber.ToString());
			managerXML.WriteElementString("LastTransceiveSequenceNumber", statistics.lastTransceiveSequenceNumber.ToString());
			managerXML.WriteElementString("LastMessageReference", statistics.lastMessageReference.ToString());
			managerXML.WriteElementString("LastConcatReference", statistics.lastConcatReference.ToString());
			managerXML.WriteElementString("LastSendLimitCount", statistics.lastSendLimitCount.ToString());
			managerXML.WriteElementString("LastSendLimitTime", statistics.lastSendLimitTime);
			managerXML.WriteElementString("LastSendLimit", statistics.lastSendLimit);
			managerXML.WriteEndElement();
			managerXML.Close();
			s = stringWriter.ToString();
			return s;
		}

		/// <summary>
		/// Zeroes only the three message counters in place and returns the same instance. The time,
		/// sequence numbers, references and send-limit fields are kept.
		/// </summary>
		public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			return statistics;
		}
		#endregion

		#region ServerStatistics
		/// <summary>
		/// Reads StatisticsTime anywhere in the input and, inside GatewayStatusList, the Active
		/// attribute and Status child of the Gateway entry whose Id equals gatewayId. With several
		/// matching entries, the last one wins.
		/// </summary>
		public static ServerStatistics GetServerStatisticsFromXml(String gatewayId, String xmlString)
		{
			ServerStatistics serverStatistics = new ServerStatistics();

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(xmlString));
			reader.XmlResolver = null;

			while (reader.Read())
			{
				if (reader.Name == "StatisticsTime")
				{
					serverStatistics.statisticsTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == "GatewayStatusList")
				{
					int depth = reader.Depth;
					reader.Read();
					while (reader.Depth != depth)
					{
						if (reader.Name == "Gateway")
						{
							string gId = reader.GetAttribute("Id");
							if (gId == gatewayId)
							{
 								// Active is true only for the exact text "1"; a missing attribute
 								// gives false.
 								serverStatistics.active = reader.GetAttribute("Active") == "1" ? true : false;
							}
							// Each Gateway entry's children are walked to its end tag, whether it
							// matched or not, so the list loop stays aligned on sibling entries.
							int gDepth = reader.Depth;
							reader.Read();
							while (reader.Depth != gDepth)
							{
								if (reader.Name == "Status" && gId == gatewayId)
								{
									serverStatistics.gatewayStatus = reader.ReadString();
								}
								reader.Read();
							}
						}
						reader.Read();
					}
				}
			}
			reader.Close();
			return serverStatistics;
		}
		#endregion

		// GSM default 7-bit alphabet, taken from ITU 3GPP TS 23.038 V6.1.0 Annex A.1
		public static string GsmDefaultCharSet = 
			"@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
			"¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		/// <summary>
		/// Both character tables are public static fields that are not readonly, so any code can
		/// reassign them for the whole process.
		/// </summary>
		public static string GsmEscapeCharSet = 
            "          \u000C         ^                   {}     \x5C            [~] |                                    \u20AC                          ";
	}
}
