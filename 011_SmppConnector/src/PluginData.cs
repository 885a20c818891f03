/*
 * Builds the plugin manifest and converts the connector's settings and statistics between XML
 * strings and plain data classes. GetConfigurationFromXml picks the Connector element whose Id
 * matches the module id and hands its XML to GetConnectorConfigurationFromXml. That method passes
 * the ConnectorInfo subtree to GetConnectorInfoFromXml; afterwards each of the connector's
 * gateways is masked with the matching system-wide Gateway entry. SetConnectorInfoToXml writes the
 * element names GetConnectorInfoFromXml reads, and SetStatisticsToXml pairs with
 * GetStatisticsFromXml the same way. Every parser starts from a freshly constructed object, so
 * fields whose elements are absent keep their initializer values.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using static Weldador.SMPP;

namespace SmppConnector
{
	public class PluginData
	{
		/// <summary>
		/// Writes an indented PluginManifest element without an XML declaration; the descriptions
		/// come from Resources, and DefaultConfiguration holds its settings as text.
		/// </summary>
		public static string GetManifest()
		{
			StringWriter stringWriter;
			stringWriter = new StringWriter();
			XmlTextWriter xmlWriter;
			xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartElement("PluginManifest");
			xmlWriter.WriteElementString("PluginType", "Connector");
			xmlWriter.WriteElementString("PluginName", "SmppConnector");
			xmlWriter.WriteElementString("PluginCategory", "Not Functional");
			xmlWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			xmlWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
			xmlWriter.WriteStartElement("DefaultConfiguration");
			xmlWriter.WriteElementString("Enabled", "1");
			xmlWriter.WriteElementString("SendEnabled", "1");
			xmlWriter.WriteElementString("ReceiveEnabled", "1");
			xmlWriter.WriteElementString("MaxBatchSize", "20");
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			// Closing flushes the writer into the StringWriter, so ToString must come after it.
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		/// <summary>
		/// Result of GetConfigurationFromXml; when no Connector Id matched, connector stays a
		/// default instance whose empty gatewayList makes the masking loop do nothing.
		/// </summary>
		public class Configuration
		{
			public Connector connector = new Connector();
		}

		public class Connector
		{
			public bool enabled;
			public bool sendEnabled;
			public bool receiveEnabled;
			public string connectorId = "";
			public string name = "";
			public string type = "";
			public Gateway[] gatewayList = new Gateway[0];
			public ConnectorInfo connectorInfo = new ConnectorInfo();
		}

		/// <summary>
		/// Each initializer is the value used when its element is missing from the ConnectorInfo
		/// XML, e.g. port stays 2775 and maximumBatchSize 500.
		/// </summary>
		public class ConnectorInfo
		{
			public bool logCommunicationToFile;
			public long maximumBatchSize = 500;
			public long defaultPriority;
			public string numberTemplate = "";
			public bool enableHttpCallBacks = true;
			public string[] numberWhitelist = new string[0];
			public long port = 2775;
			public string systemId = "Weldador SMS";
			public string defaultFrom = "";
			public bool overrideDefaultFrom = true;
			public PasswordListType passwordListType;
			public string passwordListWebConnectorId = "";
			public bool combineMultipartMessages;
			public string defaultUserId = "admin";
			public int messageValidity = 4;
			public int connectionTimeout = 120;
			public DataCoding characterEncoding;
			public MessageIdFormatType messageIdFormat = MessageIdFormatType.GUID;
			public int maxMessagesPerMinute;
			public int maxUserIdConnections;
			public bool use16BitConcatenationId;
			public MessageOutHandlingType messageOutHandling;
			public MessageInHandlingType messageInHandling;
			public int smppClientAsyncWindowSize = 10;
			public Status200DlrHandlingType status200DlrHandling;
			public string receiptDateFormat = "";
			public ReceiptTimestampType receiptTimestamp;
			public double receiptTimestampOffset;
			public string sslServerCertificate = "";
			public string sslServerCertificatePassword = "";
			public bool includeTLVParameters = true;
			public string localIPAddress = "";
		}

		/// <summary>
		/// Used both for system-wide gateway entries and for a connector's own list; only the
		/// system-wide parse sets enabled, while connector entries get send, receive and sendUsage
		/// from attributes.
		/// </summary>
		public class Gateway
		{
			public bool enabled;
			public bool sendEnabled;
			public bool receiveEnabled;
			public GatewaySendUsage sendUsage;
			public string gatewayId = "";
			public string name = "";
		}

		public enum GatewaySendUsage
		{
			None = 0,
			Primary = 1,
			Backup = 2
		}

		public enum PasswordListType
		{
			AdministratorOnly = 0,
			/// <summary>
			/// WebConnectorAdmin shares the code 0 with AdministratorOnly, so the two cannot be
			/// told apart once written.
			/// </summary>
			WebConnectorAdmin = AdministratorOnly,
			HTTPCallback = 1,
			WebConnector = 2
		}

		public enum Status200DlrHandlingType
		{
			No = 0,
			/// <summary>
			/// NoReceipt shares the code 0 with No.
			/// </summary>
			NoReceipt = No,
			Delivered = 1,
			Accepted = 2,
			Unknown = 3
		}

		[Obfuscation(Exclude=true)]
		public enum ReceiptTimestampType
		{
			Default = 0,
			SetLocal = 1
		}

		[Obfuscation(Exclude=true)]
		public enum MessageIdFormatType
		{
			Hexadecimal = 0,
			Decimal = 1,
			GUID = 2
		}

		[Obfuscation(Exclude=true)]
		public enum MessageOutHandlingType
		{
			Default = 0,
			SMPP_PDU = 1,
			Binary = 2
		}

		[Obfuscation(Exclude=true)]
		public enum MessageInHandlingType
		{
			Deliver_SM = 0,
			Deliver_SM_UsePayloadTlv = 1,
			Data_SM = 2
		}

		public enum SmsProtocol
		{
			SMPP33 = 0,
			SMPP34 = 1
		}

		/// <summary>
		/// Reads the document in one pass: each Gateway element met outside a Connector is
		/// collected as a system-wide gateway, and each Connector element is consumed whole, but
		/// only one whose Id equals moduleId is parsed. If several match, the last one wins.
		/// </summary>
		public static PluginData.Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			PluginData.Configuration configuration = new PluginData.Configuration();

			string configurationConnectorId;
			Gateway gateway;
			Connector connectorConfiguration;

			ArrayList gatewayList = new ArrayList();
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString));
			// With no resolver, external DTDs or entities named in the string are not loaded.
			xmlReader.XmlResolver = null;
			// ReadOuterXml leaves the reader on the node after the consumed element; if that node
			// is already a Gateway or Connector start tag, Read is skipped so that sibling is not
			// stepped over, e.g. two Gateway elements written with no whitespace between them.
			while((xmlReader.NodeType == XmlNodeType.Element && (xmlReader.Name == "Gateway" || xmlReader.Name == "Connector")) || xmlReader.Read())
			{
				if(xmlReader.Name=="Gateway")
				{
					// The gateway is re-read from its own copy, whose child loop ends when depth
					// returns to the copy's root; a flag child counts as true only when its text
					// is exactly "1".
					XmlTextReader gatewayReader = new XmlTextReader(new StringReader(xmlReader.ReadOuterXml()));
					while(gatewayReader.Read())
					{
						gateway = new Gateway();
						gateway.gatewayId = gatewayReader.GetAttribute("Id");
						gateway.name = gatewayReader.GetAttribute("Name");
						int depth = gatewayReader.Depth;
						gatewayReader.Read();
						while (gatewayReader.Depth != depth)
						{
							if(gatewayReader.Name == "Enabled") gateway.enabled = (gatewayReader.ReadString() == "1");
							if(gatewayReader.Name == "SendEnabled") gateway.sendEnabled = (gatewayReader.ReadString() == "1");
							if(gatewayReader.Name == "ReceiveEnabled") gateway.receiveEnabled = (gatewayReader.ReadString() == "1");
							gatewayReader.Read();
						}
						gatewayList.Add(gateway);
					}
				}

				if(xmlReader.Name=="Connector")
				{
					configurationConnectorId = xmlReader.GetAttribute("Id");
					// Consuming the whole subtree also takes the connector's nested GatewayList,
					// so those Gateway elements never reach the system-wide branch above;
					// connectors with another Id are consumed and ignored.
					string connectorConfigurationXml = xmlReader.ReadOuterXml();
					if(configurationConnectorId == moduleId)
					{
						connectorConfiguration = GetConnectorConfigurationFromXml(connectorConfigurationXml);
						configuration.connector = connectorConfiguration;
					}
				}
			}
			xmlReader.Close();

			// Only gateways listed by the selected connector are adjusted, and one without a
			// system entry of the same Id keeps its own name and flags. Example: connector
			// Send="1", system Enabled 1 and SendEnabled 0 gives sendEnabled false.
			foreach(Gateway configurationGateway in configuration.connector.gatewayList)
			{
				foreach(Gateway systemGateway in gatewayList)
				{
					if(configurationGateway.gatewayId==systemGateway.gatewayId)
					{
						configurationGateway.name			= systemGateway.name;
						configurationGateway.sendEnabled   &= systemGateway.enabled && systemGateway.sendEnabled;		//mask with global sendEnabled and enabled
						configurationGateway.receiveEnabled&= systemGateway.enabled && systemGateway.receiveEnabled;		//mask with global receiveEnabled and enabled
					}
				}
			}

			return configuration;
		}

		/// <summary>
		/// Expects the outer XML of one Connector element: attributes give name, type and id, and
		/// children are walked until the reader is back at the Connector's depth, its end tag.
		/// </summary>
		public static PluginData.Connector GetConnectorConfigurationFromXml(string configuration)
		{
			PluginData.Connector connectorConfiguration = new PluginData.Connector();

			XmlTextReader xmlReader;
			ArrayList gatewayList = new ArrayList();
			xmlReader = new XmlTextReader(new StringReader(configuration));
			xmlReader.XmlResolver = null;
			while(xmlReader.Read())
			{
				if(xmlReader.Name == "Connector")
				{
					connectorConfiguration.name = xmlReader.GetAttribute("Name");
					connectorConfiguration.type = xmlReader.GetAttribute("Type");
					connectorConfiguration.connectorId = xmlReader.GetAttribute("Id");
					int depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if(xmlReader.Name == "Enabled") connectorConfiguration.enabled = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "SendEnabled") connectorConfiguration.sendEnabled = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "ReceiveEnabled") connectorConfiguration.receiveEnabled = (xmlReader.ReadString() == "1");
						// Gateway settings here are attributes, not children, and the walk ends at
						// the GatewayList end tag.
						if(xmlReader.Name == "GatewayList")
						{
							int depth2 = xmlReader.Depth;
							xmlReader.Read();
							while (xmlReader.Depth != depth2)
							{
								if(xmlReader.Name == "Gateway")
								{
									Gateway gateway = new Gateway();
									gateway.gatewayId	= xmlReader.GetAttribute("Id");
									gateway.name		= xmlReader.GetAttribute("Name");
									gateway.sendEnabled	= xmlReader.GetAttribute("Send") == "1";
									gateway.receiveEnabled = xmlReader.GetAttribute("Receive") == "1";
									try
									{
										// A missing or non-numeric SendUsage attribute makes
										// Parse throw, and the gateway then falls back to
										// Primary. Numbers outside the enum are kept as they are,
										// without a check.
										gateway.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlReader.GetAttribute("SendUsage")));
									}
									catch
									{
										gateway.sendUsage = GatewaySendUsage.Primary; //messages sent to the connector are sent to this gateway by default
									}
									// A gateway with neither Send nor Receive equal to "1" is left
									// out of the array.
									if(gateway.sendEnabled || gateway.receiveEnabled)
										gatewayList.Add(gateway);
								}
								xmlReader.Read();
							}
							connectorConfiguration.gatewayList = (Gateway[])gatewayList.ToArray(typeof(Gateway));
						}
						// The ConnectorInfo subtree is passed as its own string and parsed with a
						// separate reader.
						if(xmlReader.Name == "ConnectorInfo") connectorConfiguration.connectorInfo = GetConnectorInfoFromXml(xmlReader.ReadOuterXml());
						xmlReader.Read();
					}
				}
			}

			return connectorConfiguration;
		}

		/// <summary>
		/// Matches each child of ConnectorInfo by name and converts by type: flags compare to "1",
		/// numbers and enum codes go through ReadElementContentAs*, which throws on non-numeric
		/// text, and strings are taken as read.
		/// </summary>
		public static PluginData.ConnectorInfo GetConnectorInfoFromXml(string configuration)
		{
			PluginData.ConnectorInfo connectorInfo = new PluginData.ConnectorInfo();
			XmlTextReader xmlReader;
			xmlReader = new XmlTextReader(new StringReader(configuration));
			xmlReader.XmlResolver = null;
			while(xmlReader.Read())
			{
				if(xmlReader.Name == "ConnectorInfo")
				{
					int depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if(xmlReader.Name == "LogCommunicationToFile") connectorInfo.logCommunicationToFile = (xmlReader.ReadString() == "1");
						// ReadElementContentAs* leaves the reader past the end tag, and the Read
						// at the loop end steps over one more node; with the indented output of
						// SetConnectorInfoToXml that node is whitespace. MaximumBatchSize and
						// DefaultPriority are long fields read as int, so values beyond int range
						// throw.
						if(xmlReader.Name == "MaximumBatchSize") connectorInfo.maximumBatchSize = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "DefaultPriority") connectorInfo.defaultPriority = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "NumberTemplate") connectorInfo.numberTemplate = xmlReader.ReadString();
						if(xmlReader.Name == "EnableHTTPCallBacks") connectorInfo.enableHttpCallBacks = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "NumberWhiteList")
						{
							string numberWhitelist = xmlReader.ReadString();
							// Empty lines are dropped, e.g. "123\n\n456" gives {"123", "456"}.
							connectorInfo.numberWhitelist = numberWhitelist.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
						}
						if(xmlReader.Name == "Port") connectorInfo.port = xmlReader.ReadElementContentAsLong();
						if(xmlReader.Name == "SystemId") connectorInfo.systemId = xmlReader.ReadString();
						if(xmlReader.Name == "DefaultFrom") connectorInfo.defaultFrom = xmlReader.ReadString();
						if(xmlReader.Name == "OverrideDefaultFrom") connectorInfo.overrideDefaultFrom = (xmlReader.ReadString() == "1");
						// Enum codes are cast as read, so a number outside the defined values is
						// stored without a check.
						if(xmlReader.Name == "PasswordListType") connectorInfo.passwordListType = (PasswordListType)Enum.ToObject(typeof(PasswordListType), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "PasswordListWebConnectorId") connectorInfo.passwordListWebConnectorId = xmlReader.ReadString();
						if(xmlReader.Name == "CombineMultipartMessages") connectorInfo.combineMultipartMessages = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "DefaultUserId") connectorInfo.defaultUserId = xmlReader.ReadString();
						if(xmlReader.Name == "MessageValidity") connectorInfo.messageValidity = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "ConnectionTimeout") connectorInfo.connectionTimeout = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "CharacterEncodingDefault") connectorInfo.characterEncoding = (DataCoding)Enum.ToObject(typeof(DataCoding), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "MessageIdFormat") connectorInfo.messageIdFormat = (MessageIdFormatType)Enum.ToObject(typeof(MessageIdFormatType), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "MaxMessagesPerMinute") connectorInfo.maxMessagesPerMinute = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "MaxUserIdConnections") connectorInfo.maxUserIdConnections = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "Use16BitConcatenationId") connectorInfo.use16BitConcatenationId = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "MessageOutHandling") connectorInfo.messageOutHandling = (MessageOutHandlingType)Enum.ToObject(typeof(MessageOutHandlingType), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "MessageInHandling") connectorInfo.messageInHandling = (MessageInHandlingType)Enum.ToObject(typeof(MessageInHandlingType), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "SMPPClientAsyncWindowSize") connectorInfo.smppClientAsyncWindowSize = xmlReader.ReadElementContentAsInt();
						if(xmlReader.Name == "Status200DlrHandling") connectorInfo.status200DlrHandling = (Status200DlrHandlingType)Enum.ToObject(typeof(Status200DlrHandlingType), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "ReceiptDateFormat") connectorInfo.receiptDateFormat = xmlReader.ReadString();
						if(xmlReader.Name == "ReceiptTimestamp") connectorInfo.receiptTimestamp = (ReceiptTimestampType)Enum.ToObject(typeof(ReceiptTimestampType), xmlReader.ReadElementContentAsLong());
						// ReadElementContentAsDouble expects a '.' decimal point, matching the
						// invariant-culture text written by SetConnectorInfoToXml.
						if(xmlReader.Name == "ReceiptTimestampOffset") connectorInfo.receiptTimestampOffset = xmlReader.ReadElementContentAsDouble();
						if(xmlReader.Name == "SSLServerCertificate") connectorInfo.sslServerCertificate = xmlReader.ReadString();
						if(xmlReader.Name == "SSLServerCertificatePassword") connectorInfo.sslServerCertificatePassword = xmlReader.ReadString();
						if(xmlReader.Name == "IncludeTLVParameters") connectorInfo.includeTLVParameters = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "LocalIPAddress") connectorInfo.localIPAddress = xmlReader.ReadString();
						xmlReader.Read();
					}
				}
				xmlReader.Read();
			}
			return connectorInfo;
		}

		/// <summary>
		/// Writes every ConnectorInfo field under the names GetConnectorInfoFromXml reads, flags as
		/// "1"/"0" and enums as integer codes, so the output can be fed back to that parser.
		/// </summary>
		public static string SetConnectorInfoToXml(PluginData.ConnectorInfo configuration)
		{
			StringWriter stringWriter;
			stringWriter = new StringWriter();
			XmlTextWriter xmlWriter;
			xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartElement("ConnectorInfo");
			xmlWriter.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile?"1":"0");
			xmlWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			xmlWriter.WriteElementString("DefaultPriority", configuration.defaultPriority.ToString());
			xmlWriter.WriteElementString("NumberTemplate", configuration.numberTemplate);
			xmlWriter.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks?"1":"0");
			string numberWhitelist = "";
			// Entries are trimmed and joined with '\n', the separator the parser splits on; e.g.
			// {" 123", "456 "} becomes "123\n456".
			foreach(string number in configuration.numberWhitelist)
			{
				if(numberWhitelist != "") numberWhitelist += "\n";
				numberWhitelist += number.Trim();
			}
			xmlWriter.WriteElementString("NumberWhiteList", numberWhitelist);
			xmlWriter.WriteElementString("Port", configuration.port.ToString());
			xmlWriter.WriteElementString("SystemId", configuration.systemId);
			xmlWriter.WriteElementString("DefaultFrom", configuration.defaultFrom);
			xmlWriter.WriteElementString("OverrideDefaultFrom", configuration.overrideDefaultFrom?"1":"0");
			xmlWriter.WriteElementString("PasswordListType", ((int)(configuration.passwordListType)).ToString());
			xmlWriter.WriteElementString("PasswordListWebConnectorId", configuration.passwordListWebConnectorId);
			xmlWriter.WriteElementString("CombineMultipartMessages", configuration.combineMultipartMessages?"1":"0");
			xmlWriter.WriteElementString("DefaultUserId", configuration.defaultUserId);
			xmlWriter.WriteElementString("MessageValidity", configuration.messageValidity.ToString());
			xmlWriter.WriteElementString("ConnectionTimeout", configuration.connectionTimeout.ToString());
			xmlWriter.WriteElementString("CharacterEncodingDefault", ((int)(configuration.characterEncoding)).ToString());
			xmlWriter.WriteElementString("MessageIdFormat", ((int)(configuration.messageIdFormat)).ToString());
			xmlWriter.WriteElementString("MaxMessagesPerMinute", configuration.maxMessagesPerMinute.ToString());
			xmlWriter.WriteElementString("MaxUserIdConnections", configuration.maxUserIdConnections.ToString());
			xmlWriter.WriteElementString("Use16BitConcatenationId", configuration.use16BitConcatenationId?"1":"0");
			xmlWriter.WriteElementString("MessageOutHandling", ((int)(configuration.messageOutHandling)).ToString());
			xmlWriter.WriteElementString("MessageInHandling", ((int)(configuration.messageInHandling)).ToString());
			xmlWriter.WriteElementString("SMPPClientAsyncWindowSize", configuration.smppClientAsyncWindowSize.ToString());
			xmlWriter.WriteElementString("Status200DlrHandling", ((int)(configuration.status200DlrHandling)).ToString());
			xmlWriter.WriteElementString("ReceiptDateFormat", configuration.receiptDateFormat);
			xmlWriter.WriteElementString("ReceiptTimestamp", ((int)(configuration.receiptTimestamp)).ToString());
			// Only this value is culture-sensitive; in a comma-decimal culture ToString() would
			// give "1,5", which the reader cannot parse.
			xmlWriter.WriteElementString("ReceiptTimestampOffset", configuration.receiptTimestampOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteElementString("SSLServerCertificate", configuration.sslServerCertificate);
			xmlWriter.WriteElementString("SSLServerCertificatePassword", configuration.sslServerCertificatePassword);
			xmlWriter.WriteElementString("IncludeTLVParameters", configuration.includeTLVParameters?"1":"0");
			xmlWriter.WriteElementString("LocalIPAddress", configuration.localIPAddress);
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		/// <summary>
		/// Counters and last-issued ids reported by the connector; statisticsTime travels in the
		/// XML as a DateTime tick count.
		/// </summary>
		public class ConnectorStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public long sentMessages;
			public long failedMessages;
			public long receivedMessages;
			public string smppServer = "";
			public string encryption = "";
			public long lastHexadecimalMessageId;
			public long lastDecimalMessageId;
			public int last8bitsConcatenationId;
			public int last16bitsConcatenationId;
			public int clientsConnected;
			public int activeUsers;
			public string activeClientList = "";
		}

		/// <summary>
		/// Elements are matched by name at any depth, so the root name is not checked; long
		/// counters are read as int and throw past int range.
		/// </summary>
		public static PluginData.ConnectorStatistics GetStatisticsFromXml(string statisticsXmlString)
		{ 
			PluginData.ConnectorStatistics statistics = new PluginData.ConnectorStatistics();

			XmlTextReader xmlReader;
			xmlReader = new XmlTextReader(new StringReader(statisticsXmlString));
			xmlReader.XmlResolver = null;
			while(xmlReader.Read())
			{
				// The tick count written by SetStatisticsToXml is turned back into a DateTime;
				// e.g. 0 gives DateTime.MinValue.
				if(xmlReader.Name == "StatisticsTime") statistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				if(xmlReader.Name == "SentMessages") statistics.sentMessages = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "FailedMessages") statistics.failedMessages = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "ReceivedMessages") statistics.receivedMessages = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "SMPPServer") statistics.smppServer = xmlReader.ReadString();
				if(xmlReader.Name == "Encryption") statistics.encryption = xmlReader.ReadString();
				if(xmlReader.Name == "LastHexadecimalMessageId") statistics.lastHexadecimalMessageId = xmlReader.ReadElementContentAsLong();
				if(xmlReader.Name == "LastDecimalMessageId") statistics.lastDecimalMessageId = xmlReader.ReadElementContentAsLong();
				if(xmlReader.Name == "Last8bitsConcatenationId") statistics.last8bitsConcatenationId = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "Last16bitsConcatenationId") statistics.last16bitsConcatenationId = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "ClientsConnected") statistics.clientsConnected = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "ActiveUsers") statistics.activeUsers = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "ActiveClientList") statistics.activeClientList = xmlReader.ReadString();
			}
			return statistics;
		}

		/// <summary>
		/// Writes an XML declaration as a processing instruction, then one child per statistics
		/// field under SmppConnectorStatistics.
		/// </summary>
		public static string SetStatisticsToXml(PluginData.ConnectorStatistics statistics)
		{
			string xmlString = "";

			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteStartElement("SmppConnectorStatistics");
			xmlWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteElementString("SMPPServer", statistics.smppServer.ToString());
			xmlWriter.WriteElementString("Encryption", statistics.encryption.ToString());
			xmlWriter.WriteElementString("LastHexadecimalMessageId", statistics.lastHexadecimalMessageId.ToString());
			xmlWriter.WriteElementString("LastDecimalMessageId", statistics.lastDecimalMessageId.ToString());
			xmlWriter.WriteElementString("Last8bitsConcatenationId", statistics.last8bitsConcatenationId.ToString());
			xmlWriter.WriteElementString("Last16bitsConcatenationId", statistics.last16bitsConcatenationId.ToString());
			xmlWriter.WriteElementString("ClientsConnected", statistics.clientsConnected.ToString());
			xmlWriter.WriteElementString("ActiveUsers", statistics.activeUsers.ToString());
			xmlWriter.WriteElementString("ActiveClientList", statistics.activeClientList);
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			xmlString = stringWriter.ToString();
			return xmlString;
		}

		/// <summary>
		/// Zeroes only the sent, failed and received counters, in place on the object it returns;
		/// message-id and concatenation counters and connection counts are kept.
		/// </summary>
		public static PluginData.ConnectorStatistics ClearStatistics(PluginData.ConnectorStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			return statistics;
		}

		public class ServerStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public string connectorStatus = "";
		}

		/// <summary>
		/// Extracts one connector's Status text and the StatisticsTime tick count from a server
		/// statistics document. Connector entries are matched on their Id attribute; if several
		/// match, the last Status wins, and if none match, connectorStatus keeps its initial value.
		/// </summary>
		public static PluginData.ServerStatistics GetServerStatisticsFromXml(string connectorId, string xmlString)
		{ 
			PluginData.ServerStatistics serverStatistics = new PluginData.ServerStatistics();

			XmlTextReader xmlReader;
			xmlReader = new XmlTextReader(new StringReader(xmlString));
			xmlReader.XmlResolver = null;
			while(xmlReader.Read())
			{
				if(xmlReader.Name == "StatisticsTime") serverStatistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());

				if(xmlReader.Name == "ConnectorStatusList")
				{
					int depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						// A self-closing Connector has no children and no end tag for the depth
						// loop to stop at, so it is skipped.
						if(xmlReader.Name == "Connector" && !xmlReader.IsEmptyElement)
						{
							string connectorIdInStatistics = xmlReader.GetAttribute("Id");
							int depth2 = xmlReader.Depth;
							xmlReader.Read();
							while (xmlReader.Depth != depth2)
							{
								// Status children of other connectors are still walked but
								// ignored.
								if(xmlReader.Name == "Status" && connectorIdInStatistics==connectorId) serverStatistics.connectorStatus = xmlReader.ReadString();
								xmlReader.Read();
							}
						}
						xmlReader.Read();
					}
				}
			}
			xmlReader.Close();
			return serverStatistics;
		}
	}
}
