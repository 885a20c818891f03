/*
 * Defines the gateway plugin's configuration and statistics types and the static methods that turn
 * them into XML strings and back. GetConfigurationFromXml walks a full configuration document. It
 * hands the Gateway element whose Id matches to GetGatewayConfigurationFromXml, which passes its
 * GatewayInfo or SmsProGateway child to GetGatewayInfoFromXml, and it collects connectors whose
 * GatewayList names that Id. SetGatewayInfoToXml writes the element names GetGatewayInfoFromXml
 * reads, and SetStatisticsToXml pairs with GetStatisticsFromXml. The readers note the depth of a
 * container's start tag, read until the depth returns to it at the end tag, and match children by
 * name; absent elements leave field defaults in place.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;

namespace SmsProGateway
{
	public class PluginData
	{
		public class Configuration
		{
			public Gateway gateway = new Gateway();
			/// <summary>
			/// Starts empty and stays empty when no connector lists this gateway.
			/// </summary>
			public Connector[] connectorList = new Connector[0];
		}

		public class Gateway
		{
			public string gatewayId = "";
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			public string name = "";
			public string type = "";
			public GatewayInfo gatewayInfo = new GatewayInfo();
		}

		[Obfuscation(Exclude = true)]
		public enum MessageTypeOptions { Automatic, StandardText, Unicode, Data }
		/// <summary>
		/// Stored in XML as its integer value, so All=0, SIMGroup=1, SIMCard=2.
		/// </summary>
		public enum RoutingOption { All, SIMGroup, SIMCard }

		public class GatewayInfo
		{
			public bool logCommunicationToFile = false;
			/// <summary>
			/// These initial values are what a reader returns for any element missing from the XML.
			/// </summary>
			public long maximumBatchSize = 20;
			public string numberTemplate = "";
			/// <summary>
			/// Kept in XML as one number per line, joined with "\n".
			/// </summary>
			public string[] numberWhiteList = new string[0];
			public bool enableHttpCallBacks = true;
			public string quietHours = "";
			public string host = "127.0.0.1";
			public long port = 63333;
			public string userName = "";
			public string password = "";
			public string routingSIMGroup = "";
			public string routingSIMCard = "";
			public RoutingOption routingOption;
			public int asyncModeWindowSize = 1;
			public int maxMessagesPerMinute = 600;
			public string additionalMessageParameters = "";
			public MessageTypeOptions messageType;
			public bool deliveryConfirmation = true;
			public int maxMessageParts = 10;
			public string validityPeriod = "4";
			public Weldador.SmsPdu.AddressType defaultAddressType = Weldador.SmsPdu.AddressType.International;
			public int maxShortCodeLength = 5;
		}

		public class Connector
		{
			public string Name = "";
			public string connectorId = "";
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			public GatewaySendUsage sendUsage;
			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// The numeric values are what the SendUsage attribute of a connector's Gateway entry
		/// holds.
		/// </summary>
		public enum GatewaySendUsage { None = 0, Primary = 1, Backup = 2 };

		public class GatewayStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			public string serverName = "";
			public long lastSequenceNumber = 0;
			/// <summary>
			/// Byte fields: Convert.ToByte in GetStatisticsFromXml throws for text above 255.
			/// </summary>
			public Byte lastMessageReference = 0;
			public Byte lastConcatReference = 0;
		}

		public class ServerStatistics
		{
			public bool active = false;
			public DateTime statisticsTime = DateTime.MinValue;
			public string gatewayStatus = "";
		}

		public static string GsmDefaultCharSet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		public static string GsmEscapeCharSet = "          \u000c         ^                   {}     \\            [~] |                                    €                          ";

		/// <summary>
		/// Builds an indented manifest describing the plugin with a default configuration block;
		/// the two description texts come from Resources.
		/// </summary>
		public static string GetManifest()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter textWriter = new XmlTextWriter(sw);
			textWriter.Formatting = System.Xml.Formatting.Indented;

			// Start plugin element.
			textWriter.WriteStartElement("PluginManifest");
			textWriter.WriteElementString("PluginType", "Gateway");
			textWriter.WriteElementString("PluginName", "SmsProGateway");
			textWriter.WriteElementString("PluginCategory", "Internet");
			textWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			textWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));

			// Start configuration element.
			textWriter.WriteStartElement("DefaultConfiguration");
			textWriter.WriteElementString("Enabled", "1");
			textWriter.WriteElementString("SendEnabled", "1");
			textWriter.WriteElementString("ReceiveEnabled", "1");
			textWriter.WriteElementString("MaxBatchSize", "20");
			textWriter.WriteEndElement();
			//End configuration element.

			textWriter.WriteEndElement();
			// End plugin element.

			textWriter.Close();

			// Close has flushed all pending output into the StringWriter before its text is taken
			// here.
			return sw.ToString();
		}

		/// <summary>
		/// Returns the Gateway element whose Id equals moduleId plus the connectors that reference
		/// it. If no Gateway matches, the default Gateway object is returned.
		/// </summary>
		public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			string modemName;
			string modemId;
			string connectorId;
			bool pluginEnabled = false;
			bool pluginSendEnabled = false;
			bool pluginReceiveEnabled = false;
			Connector connectorConfiguration;
			Gateway gatewayConfiguration;
			ArrayList connectorList = new ArrayList();
			Configuration retVal = new Configuration();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString));

			// ReadOuterXml leaves the reader on the node after the element, which may itself be
			// another Gateway start tag; the first clause handles that node without calling Read,
			// which would skip it.
			while ((xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Gateway") || xmlReader.Read())
			{
				// Non-matching Gateway elements are read with ReadOuterXml too, so their contents
				// are skipped as a whole.
				if (xmlReader.Name == "Gateway")
				{
					modemId = xmlReader.GetAttribute("Id");
					string configurationString = xmlReader.ReadOuterXml();
					if (modemId == moduleId)
					{
						gatewayConfiguration = GetGatewayConfigurationFromXml(configurationString);
						retVal.gateway = gatewayConfiguration;
					}
				}
				if (xmlReader.Name == "Connector")
				{
					modemName = xmlReader.GetAttribute("Name");
					connectorId = xmlReader.GetAttribute("Id");
					// Children are scanned until the reader comes back to this depth, which is the
					// Connector end tag.
					int connectorDepth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != connectorDepth)
					{
						if (xmlReader.Name == "Enabled")
						{
							// These three flags are declared outside the loop, and they must come
							// before GatewayList within a Connector because they are applied while
							// each Gateway entry is read.
							pluginEnabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "SendEnabled")
						{
							pluginSendEnabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "ReceiveEnabled")
						{
							pluginReceiveEnabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "GatewayList")
						{
							int gatewayListDepth = xmlReader.Depth;
							xmlReader.Read();
							while (xmlReader.Depth != gatewayListDepth)
							{
								if (xmlReader.Name == "Gateway")
								{
									modemId = xmlReader.GetAttribute("Id");
									if (modemId == moduleId)
									{
										connectorConfiguration = new Connector();
										connectorConfiguration.Name = modemName;
										connectorConfiguration.connectorId = connectorId;
										connectorConfiguration.sendEnabled = xmlReader.GetAttribute("Send") == "1";
										connectorConfiguration.receiveEnabled = xmlReader.GetAttribute("Receive") == "1";
										try
										{
											// A missing or non-numeric SendUsage makes Int64.Parse
											// throw and falls back to Primary; a number outside
											// the enum is kept as is by Enum.ToObject.
											connectorConfiguration.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlReader.GetAttribute("SendUsage")));
										}
										catch
										{
											connectorConfiguration.sendUsage = GatewaySendUsage.Primary;
										}

										// An entry with both Send and Receive not "1" is dropped.
										// Example: Send="1", Receive="0" with plugin Enabled=1 and
										// SendEnabled=0 is kept, but with both flags false.
										if (connectorConfiguration.sendEnabled || connectorConfiguration.receiveEnabled)
										{
											connectorConfiguration.sendEnabled = ((connectorConfiguration.sendEnabled && pluginEnabled && pluginSendEnabled) ? true : false);
											connectorConfiguration.receiveEnabled = ((connectorConfiguration.receiveEnabled && pluginEnabled && pluginReceiveEnabled) ? true : false);
											connectorList.Add(connectorConfiguration);
										}
									}
								}
								xmlReader.Read();
							}
							// connectorList gathers across all connectors and the array is rebuilt
							// after each GatewayList, so the final array holds every match found.
							retVal.connectorList = (Connector[])connectorList.ToArray(typeof(Connector));
						}
						xmlReader.Read();
					}
				}
			}
			xmlReader.Close();

			return retVal;
		}

		/// <summary>
		/// Fills name, type and id from the Gateway attributes and the three flags from children; a
		/// GatewayInfo or SmsProGateway child is passed as a string to GetGatewayInfoFromXml.
		/// </summary>
		public static Gateway GetGatewayConfigurationFromXml(string configuration)
		{
			Gateway retVal = new Gateway();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));

			while (xmlReader.Read())
			{
				if (xmlReader.Name == "Gateway")
				{
					retVal.name = xmlReader.GetAttribute("Name");
					retVal.type = xmlReader.GetAttribute("Type");
					retVal.gatewayId = xmlReader.GetAttribute("Id");

					int gatewayDepth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != gatewayDepth)
					{
						if (xmlReader.Name == "Enabled")
						{
							retVal.enabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "SendEnabled")
						{
							retVal.sendEnabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "ReceiveEnabled")
						{
							retVal.receiveEnabled = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "GatewayInfo" || xmlReader.Name == "SmsProGateway")
						{
							retVal.gatewayInfo = GetGatewayInfoFromXml(xmlReader.ReadOuterXml());
						}
						xmlReader.Read();
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Reads the settings element by name. Booleans are true only for the exact text "1";
		/// RoutingOption and DefaultAddressType are integers, and non-numeric text there throws
		/// from Convert.ToInt64 to the caller. Elements not listed here are ignored.
		/// </summary>
		public static GatewayInfo GetGatewayInfoFromXml(string configuration)
		{
			GatewayInfo gateWayInfoVar = new GatewayInfo();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));

			while (xmlReader.Read())
			{
				if (xmlReader.Name == "GatewayInfo" || xmlReader.Name == "SmsProGateway")
				{
					int gatewayInfoDepth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != gatewayInfoDepth)
					{
						if (xmlReader.Name == "LogCommunicationToFile")
						{
							gateWayInfoVar.logCommunicationToFile = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "MaximumBatchSize")
						{
							gateWayInfoVar.maximumBatchSize = xmlReader.ReadElementContentAsLong();
						}
						if (xmlReader.Name == "NumberTemplate")
						{
							gateWayInfoVar.numberTemplate = xmlReader.ReadString();
						}
						if (xmlReader.Name == "NumberWhiteList")
						{
							string inputString = xmlReader.ReadString();
							// Empty lines are dropped, e.g. "123\n\n456" becomes ["123", "456"].
							gateWayInfoVar.numberWhiteList = inputString.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						if (xmlReader.Name == "QuietHours")
						{
							gateWayInfoVar.quietHours = xmlReader.ReadString();
						}
						if (xmlReader.Name == "EnableHTTPCallBacks")
						{
							gateWayInfoVar.enableHttpCallBacks = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "Host")
						{
							gateWayInfoVar.host = xmlReader.ReadString();
						}
						if (xmlReader.Name == "Port")
						{
							gateWayInfoVar.port = xmlReader.ReadElementContentAsLong();
						}
						if (xmlReader.Name == "UserName")
						{
							gateWayInfoVar.userName = xmlReader.ReadString();
						}
						if (xmlReader.Name == "Password")
						{
							gateWayInfoVar.password = xmlReader.ReadString();
						}

						if (xmlReader.Name == "RoutingSIMGroup")
						{
							gateWayInfoVar.routingSIMGroup = xmlReader.ReadString();
						}
						if (xmlReader.Name == "RoutingSIMCard")
						{
							gateWayInfoVar.routingSIMCard = xmlReader.ReadString();
						}
						if (xmlReader.Name == "RoutingOption")
						{
							gateWayInfoVar.routingOption = (RoutingOption)Enum.ToObject(typeof(RoutingOption), System.Convert.ToInt64(xmlReader.ReadString()));
						}
						if (xmlReader.Name == "AsyncModeWindowSize")
						{
							gateWayInfoVar.asyncModeWindowSize = xmlReader.ReadElementContentAsInt();
						}
						if (xmlReader.Name == "MaxMessagesPerMinute")
						{
							gateWayInfoVar.maxMessagesPerMinute = xmlReader.ReadElementContentAsInt();
						}
						if (xmlReader.Name == "AdditionalMessageParameters")
						{
							gateWayInfoVar.additionalMessageParameters = xmlReader.ReadString();
						}
						if (xmlReader.Name == "MaxMessageParts")
						{
							// The ReadElementContentAsInt did not work in conjuction with the obfuscated plugin file, so using safe cast instead.
							try
							{
								// Non-numeric text is swallowed by the catch and maxMessageParts
								// keeps its prior value, 10 by default.
								gateWayInfoVar.maxMessageParts = System.Convert.ToInt32(xmlReader.ReadString());
							}
							catch
							{

							}
						}
						if (xmlReader.Name == "MessageType")
						{
							// Matched case-sensitively; any other text leaves messageType
							// unchanged, Automatic by default.
							string messageType = xmlReader.ReadString();
							if (messageType == "Automatic")
							{
								gateWayInfoVar.messageType = MessageTypeOptions.Automatic;
							}
							if (messageType == "StandardText")
							{
								gateWayInfoVar.messageType = MessageTypeOptions.StandardText;
							}
							if (messageType == "Unicode")
							{
								gateWayInfoVar.messageType = MessageTypeOptions.Unicode;
							}
							if (messageType == "Data")
							{
								gateWayInfoVar.messageType = MessageTypeOptions.Data;
							}
						}
						if (xmlReader.Name == "DeliveryConfirmation")
						{
							gateWayInfoVar.deliveryConfirmation = xmlReader.ReadString() == "1";
						}
						if (xmlReader.Name == "DefaultAddressType")
						{
							gateWayInfoVar.defaultAddressType = (Weldador.SmsPdu.AddressType)Enum.ToObject(typeof(Weldador.SmsPdu.AddressType), System.Convert.ToInt64(xmlReader.ReadString()));
						}
						if (xmlReader.Name == "MaxShortCodeLength")
						{
							gateWayInfoVar.maxShortCodeLength = xmlReader.ReadElementContentAsInt();
						}
						if (xmlReader.Name == "ValidityPeriod")
						{
							gateWayInfoVar.validityPeriod = xmlReader.ReadString();
						}

						xmlReader.Read();
					}
				}
				xmlReader.Read();
			}

			return gateWayInfoVar;
		}

		/// <summary>
		/// Booleans are written as "1"/"0" and enums as integers, except MessageType, which is
		/// written by name; any value not listed in the switch is written as "StandardText".
		/// </summary>
		public static string SetGatewayInfoToXml(GatewayInfo configuration)
		{
			// Create StringWriter that is used as the .NET XmlTextWriter is not UTF-8.
			StringWriter stringWriter = new StringWriter();
			// Create XMlTextWriter to output XML independent of encoding.
			XmlTextWriter textWriter = new XmlTextWriter(stringWriter);
			textWriter.Formatting = System.Xml.Formatting.Indented;

			// Start plugin element.
			textWriter.WriteStartElement("GatewayInfo");
			textWriter.WriteElementString("LogCommunicationToFile", (configuration.logCommunicationToFile ? "1" : "0"));
			textWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			textWriter.WriteElementString("NumberTemplate", configuration.numberTemplate);

			// Each number is trimmed and joined with "\n", e.g. [" 123", "456 "] becomes
			// "123\n456", the form GetGatewayInfoFromXml splits again.
			string whitelist = "";
			foreach (string number in configuration.numberWhiteList)
			{
				if (whitelist != "")
				{
					whitelist += "\n";
				}
				whitelist += number.Trim();
			}
			textWriter.WriteElementString("NumberWhiteList", whitelist);
			textWriter.WriteElementString("QuietHours", configuration.quietHours);

			textWriter.WriteElementString("EnableHTTPCallBacks", (configuration.enableHttpCallBacks ? "1" : "0"));
			textWriter.WriteElementString("Host", configuration.host);
			textWriter.WriteElementString("Port", (configuration.port.ToString()));
			textWriter.WriteElementString("UserName", configuration.userName);
			textWriter.WriteElementString("Password", configuration.password);

			textWriter.WriteElementString("RoutingSIMGroup", configuration.routingSIMGroup);
			textWriter.WriteElementString("RoutingSIMCard", configuration.routingSIMCard);
			textWriter.WriteElementString("RoutingOption", ((int)configuration.routingOption).ToString());
			textWriter.WriteElementString("AsyncModeWindowSize", configuration.asyncModeWindowSize.ToString());
			textWriter.WriteElementString("MaxMessagesPerMinute", configuration.maxMessagesPerMinute.ToString());
			textWriter.WriteElementString("AdditionalMessageParameters", configuration.additionalMessageParameters);
			textWriter.WriteElementString("MaxMessageParts", configuration.maxMessageParts.ToString());
			textWriter.WriteElementString("DeliveryConfirmation", (configuration.deliveryConfirmation ? "1" : "0"));
			switch (configuration.messageType)
			{
				case MessageTypeOptions.Automatic:
					textWriter.WriteElementString("MessageType", "Automatic");
					break;
				case MessageTypeOptions.Unicode:
					textWriter.WriteElementString("MessageType", "Unicode");
					break;
				case MessageTypeOptions.Data:
					textWriter.WriteElementString("MessageType", "Data");
					break;
				default:
					textWriter.WriteElementString("MessageType", "StandardText");
					break;
			}
			textWriter.WriteElementString("DefaultAddressType", ((int)configuration.defaultAddressType).ToString());
			textWriter.WriteElementString("MaxShortCodeLength", configuration.maxShortCodeLength.ToString());
			textWriter.WriteElementString("ValidityPeriod", configuration.validityPeriod);
			textWriter.WriteEndElement();
			//End configuration element.

			textWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Matches elements by name at any depth, so only the element names matter, not their
		/// nesting. StatisticsTime is read as ticks, and the three counters are parsed as 32-bit
		/// ints before being stored in long fields.
		/// </summary>
		public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			GatewayStatistics retVal = new GatewayStatistics();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(statisticsXmlString));
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "StatisticsTime")
				{
					retVal.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				}
				if (xmlReader.Name == "SentMessages")
				{
					retVal.sentMessages = xmlReader.ReadElementContentAsInt();
				}
				if (xmlReader.Name == "FailedMessages")
				{
					retVal.failedMessages = xmlReader.ReadElementContentAsInt();
				}
				if (xmlReader.Name == "ReceivedMessages")
				{
					retVal.receivedMessages = xmlReader.ReadElementContentAsInt();
				}
				if (xmlReader.Name == "ServerName")
				{
					retVal.serverName = xmlReader.ReadString();
				}
				if (xmlReader.Name == "LastSequenceNumber")
				{
					retVal.lastSequenceNumber = xmlReader.ReadElementContentAsLong();
				}
				if (xmlReader.Name == "LastMessageReference")
				{
					retVal.lastMessageReference = System.Convert.ToByte(xmlReader.ReadString());
				}
				if (xmlReader.Name == "LastConcatReference")
				{
					retVal.lastConcatReference = System.Convert.ToByte(xmlReader.ReadString());
				}
			}

			return retVal;
		}

		/// <summary>
		/// Writes an XML declaration naming UTF-8 as a processing instruction, then one element per
		/// GatewayStatistics field.
		/// </summary>
		public static string SetStatisticsToXml(GatewayStatistics statistics)
		{
			string retVal = "";
			StringWriter stringWriter = new StringWriter();
			// Create XMlTextWriter to output XML independent of encoding.
			XmlTextWriter textWriter = new XmlTextWriter(stringWriter);
			textWriter.Formatting = System.Xml.Formatting.Indented;

			// Start statistics element.
			textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			textWriter.WriteStartElement("SmsProGatewayStatistics");
			// Ticks are written, and GetStatisticsFromXml rebuilds the time with new
			// DateTime(ticks), which does not carry the DateTimeKind.
			textWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			textWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			textWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			textWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			textWriter.WriteElementString("ServerName", statistics.serverName);
			textWriter.WriteElementString("LastSequenceNumber", statistics.lastSequenceNumber.ToString());
			textWriter.WriteElementString("LastMessageReference", statistics.lastMessageReference.ToString());
			textWriter.WriteElementString("LastConcatReference", statistics.lastConcatReference.ToString());
			textWriter.WriteEndElement();

			textWriter.Close();

			retVal = stringWriter.ToString();

			return retVal;
		}

		/// <summary>
		/// Changes the passed object itself and returns that same instance; the sequence number,
		/// references, server name and time are kept.
		/// </summary>
		public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			return statistics;
		}

		/// <summary>
		/// Reads StatisticsTime and, inside GatewayStatusList, takes Active and Status only from
		/// the Gateway whose Id equals gatewayId. If none matches, active stays false and
		/// gatewayStatus empty.
		/// </summary>
		public static ServerStatistics GetServerStatisticsFromXml(String gatewayId, string xmlString)
		{
			ServerStatistics retVal = new ServerStatistics();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString));
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "StatisticsTime")
				{
					retVal.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				}
				if (xmlReader.Name == "GatewayStatusList")
				{
					int groupDepth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != groupDepth)
					{
						if (xmlReader.Name == "Gateway")
						{
							string currentGatewayId = xmlReader.GetAttribute("Id");
							if (currentGatewayId == gatewayId)
							{
								// Active is true only for the exact attribute text "1".
								retVal.active = xmlReader.GetAttribute("Active") == "1" ? true : false;
							}

							// Children of every Gateway are walked, matching or not, so the outer
							// loop resumes at the next sibling.
							int itemDepth = xmlReader.Depth;
							xmlReader.Read();

							while (xmlReader.Depth != itemDepth)
							{
								if (xmlReader.Name == "Status" && currentGatewayId == gatewayId)
								{
									retVal.gatewayStatus = xmlReader.ReadString();
								}
								xmlReader.Read();
							}
						}
						xmlReader.Read();
					}
				}
			}
			xmlReader.Close();

			return retVal;
		}
	}
}
