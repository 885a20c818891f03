/*
 * Defines the plugin's configuration and statistics model and converts it to and from XML strings,
 * using forward-only XmlTextReader and XmlTextWriter. GetConfigurationFromXml scans the server's
 * full configuration document. It passes the outer XML of the Gateway whose Id equals the module
 * id to GetGatewayConfigurationFromXml, which in turn parses its GatewayInfo or ClickatellGateway
 * child with GetGatewayInfoFromXml. It also collects the connectors that reference that gateway.
 * SetGatewayInfoToXml writes the element GetGatewayInfoFromXml reads, and statistics round-trip
 * through SetStatisticsToXml and GetStatisticsFromXml. Most readers note an element's Depth, step
 * inside, and handle children until the reader returns to that depth, which is the element's end
 * tag.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;


namespace ClickatellGateway
{
	//-----------------------
	//-- Gateway Plugin data
	//-----------------------
	public class PluginData
	{
		public static string GsmDefaultCharSet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		public static string GsmEscapeCharSet = "          \f         ^                   {}     \\            [~] |                                    €                          ";

		#region Public classes ----------------------------------------------------------------------------------------
		// Configuration with array of Connector objects
		public class Configuration
		{
			/// <summary>
			/// Starts as an empty array, so callers can iterate connectorList even when no
			/// connector references the gateway.
			/// </summary>
			public Gateway gateway = new Gateway();
			public Connector[] connectorList = new Connector[0];
		}

		// Gateway object what contain specific settings
		public class Gateway
		{
			/// <summary>
			/// Each flag is true only when its element's text is exactly "1".
			/// </summary>
			public bool enabled;
			public bool sendEnabled;
			public bool receiveEnabled;
			public string gatewayId = "";
			public string name = "";
			public string type = "";
			public GatewayInfo gatewayInfo = new GatewayInfo();
		}

		// Connector object with settings for each connector
		public class Connector
		{
			public bool sendEnabled;
			public bool receiveEnabled;
			public string Name = "";
			public string connectorId = "";
			/// <summary>
			/// Holds whatever number the SendUsage attribute parses to; a missing or non-numeric
			/// attribute becomes Primary.
			/// </summary>
			public GatewaySendUsage sendUsage;

			/// <summary>
			/// Lets controls and code that rely on ToString show the connector by its Name.
			/// </summary>
			public override string ToString()
			{
				return Name;
			}
		}

		// Gateway specific settings
		public class GatewayInfo
		{
			/// <summary>
			/// These initialisers are the values kept for any element absent from the XML, because
			/// GetGatewayInfoFromXml starts from a new instance.
			/// </summary>
			public bool logCommunicationToFile = false;
			public long maximumBatchSize = 20;
			public string host = "https://api.clickatell.com";
			public string defaultFrom = "";
			public string[] approvedFromList = new string[0];
			public string apiId = "";
			public string userName = "";
			public string password = "";
			public string httpParameters = "mo=1";
			public string numberTemplate = "";
			public MessageTypeOptions messageType;
			/// <summary>
			/// Also kept when the MaxMessageParts text is not a valid integer.
			/// </summary>
			public int maxMessageParts = 10;
			public bool enableHttpCallBacks = true;
			public string quietHours = "";
			public ApiType api = ApiType.CommunicatorCentral;
		}

		// Specific gateway statistics
		public class GatewayStatistics
		{
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			/// <summary>
			/// MinValue has zero ticks, which is also what the statistics readers produce from a
			/// stored value of 0.
			/// </summary>
			public DateTime statisticsTime = DateTime.MinValue;
			public string credits = "";
		}

		// Status sent to server
		public class ServerStatistics
		{
			/// <summary>
			/// These defaults are returned when the server's status list has no entry for the
			/// gateway.
			/// </summary>
			public bool active = false;
			public DateTime statisticsTime = DateTime.MinValue;
			public string gatewayStatus = "";
		}

		// Gateway send usage
		public enum GatewaySendUsage
		{
			/// <summary>
			/// The numbers are the stored form, since the SendUsage attribute is parsed as an
			/// integer and converted by value.
			/// </summary>
			None = 0,
			Primary = 1,
			Backup = 2
		}

		// ApiType
		public enum ApiType
		{
			/// <summary>
			/// Written to XML as its integer value and read back the same way, so the numbers must
			/// stay fixed.
			/// </summary>
			CommunicatorCentral = 0,
			Platform = 1
		}

		[System.Reflection.ObfuscationAttribute(Exclude = true)]
		public enum MessageTypeOptions
		{
			/// <summary>
			/// Stored by name rather than number. An unset field holds 0, which is Automatic.
			/// </summary>
			Automatic = 0,
			StandardText = 1,
			Unicode = 2,
			Data = 3
		}

		#endregion Public classes -------------------------------------------------------------------------------------


		// Manifest
		public static string GetManifest()
		{
			// Builds the manifest the server reads: plugin identity, localised descriptions from
			// Resources, and the default per-module flags under DefaultConfiguration.
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			xmlTextWriter.Formatting = Formatting.Indented;
			xmlTextWriter.WriteStartElement("PluginManifest");
			xmlTextWriter.WriteElementString("PluginType", "Gateway");
			xmlTextWriter.WriteElementString("PluginName", "ClickatellGateway");
			xmlTextWriter.WriteElementString("PluginCategory", "Internet");
			xmlTextWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			xmlTextWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
			xmlTextWriter.WriteStartElement("DefaultConfiguration");
			xmlTextWriter.WriteElementString("Enabled", "1");
			xmlTextWriter.WriteElementString("SendEnabled", "1");
			xmlTextWriter.WriteElementString("ReceiveEnabled", "0");
			xmlTextWriter.WriteElementString("MaxBatchSize", "1");
			xmlTextWriter.WriteEndElement(); // Closing tag for: DefaultConfiguration
			xmlTextWriter.WriteEndElement(); // Closing tag for: PluginManifest
			xmlTextWriter.Close();	// Close Xml document

			return stringWriter.ToString();
		}


		/// <summary>
		/// Returns a Configuration for one module id. If no Gateway matches, gateway keeps its
		/// empty defaults; if no connector references it, connectorList stays empty.
		/// </summary>
		public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			Configuration config = new Configuration();
			string gatewayId;
			string connectorName;
			string connectorId;
			bool gatewayEnabled = false;
			bool sendEnabled = false;
			bool receiveEnabled = false;
			Gateway gateway;
			Connector connector;

			ArrayList connectorList = new ArrayList();

			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(xmlString));
			// ReadOuterXml below leaves the reader on the node after the Gateway element, which
			// may itself be another Gateway start tag. Testing for that before calling Read keeps
			// adjacent Gateway elements from being skipped.
			while ((xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Gateway") || xmlTextReader.Read())
			{
				//Scan for Gateway with moduleId
				if (xmlTextReader.Name == "Gateway")
				{
					gatewayId = xmlTextReader.GetAttribute("Id");
				    // Consumes the whole element, including non-matching ones, so their children
				    // are never examined by the connector scan.
				    string xmlString1 = xmlTextReader.ReadOuterXml();
					if (gatewayId == moduleId)
					{
						//Found the gateway settings we need in xmlString1
					    gateway = GetGatewayConfigurationFromXml(xmlString1);
						config.gateway = gateway;
					}
				}
				//~End scan for gateway

				//Scan for connector
				if (xmlTextReader.Name == "Connector")
				{
					connectorName = xmlTextReader.GetAttribute("Name");
					connectorId = xmlTextReader.GetAttribute("Id");
					// Children lie deeper than this depth; the loop below ends on the connector's
					// end tag, which is back at this depth.
					int connectorDepth = xmlTextReader.Depth;
					xmlTextReader.Read();
					while (xmlTextReader.Depth != connectorDepth) // End of connector
					{
						if (xmlTextReader.Name == "Enabled")
						{
							// These are the connector's own Enabled, SendEnabled and
							// ReceiveEnabled elements. They are declared once per call, so a
							// connector lacking one keeps the value from an earlier connector.
							// They must come before GatewayList to take part in the combination
							// below.
							gatewayEnabled = xmlTextReader.ReadString() == "1";
						}

						if (xmlTextReader.Name == "SendEnabled")
						{
							sendEnabled = xmlTextReader.ReadString() == "1";
						}

						if (xmlTextReader.Name == "ReceiveEnabled")
						{
							receiveEnabled = xmlTextReader.ReadString() == "1";
						}

						if (xmlTextReader.Name == "GatewayList")
						{
							int gatewayListDepth = xmlTextReader.Depth;
							xmlTextReader.Read();
							while (xmlTextReader.Depth != gatewayListDepth) // End of gatewayList
							{
								// Each Gateway child of GatewayList names one gateway the
								// connector uses, with Send, Receive and SendUsage attributes for
								// that link.
								if (xmlTextReader.Name == "Gateway")
								{
									gatewayId = xmlTextReader.GetAttribute("Id");
									if (gatewayId == moduleId)
									{
										connector = new Connector();
										connector.Name = connectorName;
										connector.connectorId = connectorId;
										connector.sendEnabled = (xmlTextReader.GetAttribute("Send") == "1");
										connector.receiveEnabled = (xmlTextReader.GetAttribute("Receive") == "1");
										try
										{
											// Int64.Parse throws on a missing or non-numeric
											// attribute, so the catch falls back to Primary.
											// Enum.ToObject does not range-check, so "7" yields an
											// undefined value 7.
											connector.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlTextReader.GetAttribute("SendUsage")));
										}
										catch
										{
											connector.sendUsage = GatewaySendUsage.Primary;
										}

										// A link with neither Send nor Receive set is ignored.
										if (connector.sendEnabled || connector.receiveEnabled)
										{
											// A direction stays on only if the link allows it, the
											// connector is enabled and the connector's own flag
											// allows it. For example, Send="1" with Enabled 1 but
											// SendEnabled 0 gives false.
											connector.sendEnabled  = (!connector.sendEnabled || !gatewayEnabled  ? false : sendEnabled);
											connector.receiveEnabled = (!connector.receiveEnabled || !gatewayEnabled ? false : receiveEnabled);
											connectorList.Add(connector);
										}
									}
								}

								xmlTextReader.Read();
							}
							// The list accumulates across connectors, so this snapshot holds every
							// match found so far and the last assignment holds them all.
							config.connectorList = (Connector[])connectorList.ToArray(typeof(Connector));
						}
						// Advancing here also moves past the text and end tag of elements that
						// were read above.
						xmlTextReader.Read();
					}
				}
				//~End scan for connector
				// End of Reader
			}
			xmlTextReader.Close();

			return config;
		}

		// Read the gateway settings
		public static PluginData.Gateway GetGatewayConfigurationFromXml(string configuration)
		{
			PluginData.Gateway gateway = new PluginData.Gateway();

			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(configuration));

			// Expects the outer XML of a single Gateway element; its attributes set name, type and
			// id.
			while (xmlTextReader.Read())
			{
				//Scan for active Gateway by id
				if (xmlTextReader.Name == "Gateway")
				{
					gateway.name = xmlTextReader.GetAttribute("Name");
					gateway.type = xmlTextReader.GetAttribute("Type");
					gateway.gatewayId = xmlTextReader.GetAttribute("Id");

					int gatewayDepth = xmlTextReader.Depth;
					xmlTextReader.Read();
					while (xmlTextReader.Depth != gatewayDepth) // End of gateway
					{
						if (xmlTextReader.Name == "Enabled")
							gateway.enabled = xmlTextReader.ReadString() == "1";
						if (xmlTextReader.Name == "SendEnabled")
							gateway.sendEnabled = xmlTextReader.ReadString() == "1";
						if (xmlTextReader.Name == "ReceiveEnabled")
							gateway.receiveEnabled = xmlTextReader.ReadString() == "1";

						// Accepts either element name, so both forms of the settings block are
						// parsed by GetGatewayInfoFromXml.
						if (xmlTextReader.Name == "GatewayInfo" || xmlTextReader.Name == "ClickatellGateway")
						{
							// Found the configuration we need
							gateway.gatewayInfo = GetGatewayInfoFromXml(xmlTextReader.ReadOuterXml());
						}

						xmlTextReader.Read();
					}
				}
			}

			return gateway;
		}


		// Read the SMS Gateway plugin info settings and return GatewayInfo
		public static PluginData.GatewayInfo GetGatewayInfoFromXml(string configuration)
		{
			// Every field not present in the XML keeps the default shown in GatewayInfo.
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(configuration));

			while (xmlTextReader.Read())
			{
				if (xmlTextReader.Name == "GatewayInfo" || xmlTextReader.Name == "ClickatellGateway")
				{
					// Same depth walk as for Gateway: children are handled until the end tag at
					// this depth.
					int gatewayDepth = xmlTextReader.Depth;
					xmlTextReader.Read();
					while (xmlTextReader.Depth != gatewayDepth) // GatewayInfo
					{
						if (xmlTextReader.Name == "LogCommunicationToFile")
							gatewayInfo.logCommunicationToFile = xmlTextReader.ReadString() == "1";
						if (xmlTextReader.Name == "MaximumBatchSize")
							gatewayInfo.maximumBatchSize = xmlTextReader.ReadElementContentAsLong();
						if (xmlTextReader.Name == "QuietHours")
							gatewayInfo.quietHours = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "EnableHTTPCallBacks")
							gatewayInfo.enableHttpCallBacks = xmlTextReader.ReadString() == "1";
						if (xmlTextReader.Name == "Host")
							gatewayInfo.host = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "DefaultFrom")
							gatewayInfo.defaultFrom = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "ApprovedFromList")
						{
							string nList = xmlTextReader.ReadString();
							// Mirrors SetGatewayInfoToXml's newline join, and blank lines are
							// dropped; for example, "A\n\nB" yields two entries.
							gatewayInfo.approvedFromList = nList.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						if (xmlTextReader.Name == "ApiId")
						{
							gatewayInfo.apiId = xmlTextReader.ReadString();
						}
						if (xmlTextReader.Name == "UserName")
							gatewayInfo.userName = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "Password")
							gatewayInfo.password = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "HTTPParameters")
							gatewayInfo.httpParameters = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "NumberTemplate")
							gatewayInfo.numberTemplate = xmlTextReader.ReadString();
						if (xmlTextReader.Name == "MaxMessageParts")
						{
							try
							{
								// A non-numeric value throws inside Convert.ToInt32, and the empty
								// catch keeps the previous value, 10 by default.
								gatewayInfo.maxMessageParts = Convert.ToInt32(xmlTextReader.ReadString());
							}
							catch { }
						}
						if (xmlTextReader.Name == "MessageType")
						{
							// A name matching none of the four options leaves messageType
							// unchanged.
							string messageTypeString = xmlTextReader.ReadString();

							if (messageTypeString == "Automatic")
							{
								gatewayInfo.messageType = MessageTypeOptions.Automatic;
							}
							if (messageTypeString == "StandardText")
							{
								gatewayInfo.messageType = MessageTypeOptions.StandardText;
							}
							if (messageTypeString == "Unicode")
							{
								gatewayInfo.messageType = MessageTypeOptions.Unicode;
							}
							if (messageTypeString == "Data")
							{
								gatewayInfo.messageType = MessageTypeOptions.Data;
							}
						}
						// The number is converted without a range check, so an unknown value is
						// kept as an undefined ApiType.
						if (xmlTextReader.Name == "API")
							gatewayInfo.api = (ApiType)Enum.ToObject(typeof(ApiType), xmlTextReader.ReadElementContentAsLong());

						xmlTextReader.Read();
					}
				}
				// An extra advance on each outer pass, in addition to the Read in the while
				// condition.
				xmlTextReader.Read();
			}

			return gatewayInfo;
		}

		// Write the SMS Gateway plugin info settings and return as string
		public static string SetGatewayInfoToXml(PluginData.GatewayInfo configuration)
		{
			StringWriter stringWriter;
			XmlTextWriter xmlTextWriter;

			// Approved senders are joined into one newline-separated string so they fit in a
			// single element.
			string approvedFromList = "";

			// Create XML File----------------------------------------------
			stringWriter = new StringWriter();
			xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;

			xmlTextWriter.WriteStartElement("GatewayInfo");
			xmlTextWriter.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			xmlTextWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			xmlTextWriter.WriteElementString("QuietHours", configuration.quietHours);
			xmlTextWriter.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
			xmlTextWriter.WriteElementString("Host", configuration.host);
			xmlTextWriter.WriteElementString("DefaultFrom", configuration.defaultFrom);

			// For example, {"A","B"} becomes "A\nB"; an empty array gives an empty element.
			for (int i = 0; i < configuration.approvedFromList.Length; i++)
			{
				if (i > 0)
				{
					approvedFromList += "\n";
				}
				approvedFromList += configuration.approvedFromList[i];
			}

			xmlTextWriter.WriteElementString("ApprovedFromList", approvedFromList);
			xmlTextWriter.WriteElementString("ApiId", configuration.apiId);
			xmlTextWriter.WriteElementString("UserName", configuration.userName);
			xmlTextWriter.WriteElementString("Password", configuration.password);
			xmlTextWriter.WriteElementString("HTTPParameters", configuration.httpParameters);
			xmlTextWriter.WriteElementString("NumberTemplate", configuration.numberTemplate);
			xmlTextWriter.WriteElementString("MaxMessageParts", configuration.maxMessageParts.ToString());
			// StandardText and any value outside the enum are both written as "StandardText",
			// which the reader maps back to StandardText.
			switch (configuration.messageType)
			{
				case MessageTypeOptions.Automatic:
					xmlTextWriter.WriteElementString("MessageType", "Automatic");
					break;
				case MessageTypeOptions.Unicode:
					xmlTextWriter.WriteElementString("MessageType", "Unicode");
					break;
				case MessageTypeOptions.Data:
					xmlTextWriter.WriteElementString("MessageType", "Data");
					break;
				default:
					xmlTextWriter.WriteElementString("MessageType", "StandardText");
					break;
			}
			// Written as its integer value to match the numeric parse in GetGatewayInfoFromXml.
			xmlTextWriter.WriteElementString("API", ((int)configuration.api).ToString());
			xmlTextWriter.WriteEndElement(); // Closing tag for: GatewayInfo
			xmlTextWriter.Close();	// Close Xml document
			// ~End create xml file---------------------------

			return stringWriter.ToString();
		}


		// Read statistics and return GatewayStatistics object
		public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			// Elements are matched by name at any depth, so the root element's name does not
			// matter here.
			GatewayStatistics statistics = new GatewayStatistics();

			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(statisticsXmlString));
			while (xmlTextReader.Read())
			{
				if (xmlTextReader.Name == "StatisticsTime")
					statistics.statisticsTime = new DateTime(xmlTextReader.ReadElementContentAsLong());
				if (xmlTextReader.Name == "SentMessages")
					statistics.sentMessages = xmlTextReader.ReadElementContentAsInt();
				if (xmlTextReader.Name == "FailedMessages")
					statistics.failedMessages = xmlTextReader.ReadElementContentAsInt();
				if (xmlTextReader.Name == "ReceivedMessages")
					statistics.receivedMessages = xmlTextReader.ReadElementContentAsInt();
				if (xmlTextReader.Name == "Credits")
					statistics.credits = xmlTextReader.ReadString();
			}

			return statistics;
		}

		public static string SetStatisticsToXml(GatewayStatistics statistics)
		{
			StringWriter stringWriter;
			XmlTextWriter xmlTextWriter;
			string returnXml = "";

			stringWriter = new StringWriter();
			xmlTextWriter = new XmlTextWriter(stringWriter);

			xmlTextWriter.Formatting = Formatting.Indented;
			// Adds an XML declaration that names UTF-8, although the text is built in a
			// StringWriter.
			xmlTextWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlTextWriter.WriteStartElement("ClickatellGatewayStatistics");

			// Stored as ticks so the reader can rebuild the exact DateTime with new
			// DateTime(long).
			xmlTextWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlTextWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlTextWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlTextWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlTextWriter.WriteElementString("Credits", statistics.credits);
			xmlTextWriter.WriteEndElement(); // Closing tag for: ClickatellGatewayStatistics
			xmlTextWriter.Close();	// Close Xml document

			returnXml = stringWriter.ToString();

			return returnXml;
		}

		/// <summary>
		/// Resets only the three counters on the object passed in and returns that same object;
		/// statisticsTime and credits are left unchanged.
		/// </summary>
		public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;

			return statistics;
		}

		//-----------------------------
		//-- Plugin Server communication
		//-----------------------------

		// Parse Server statistics
		public static ServerStatistics GetServerStatisticsFromXml(string gatewayId, string xmlString)
		{
			// Reads the server's status document for one gateway. Active and Status are taken only
			// from the Gateway entry whose Id matches; if there is no such entry, the defaults are
			// returned.
			ServerStatistics statistics = new ServerStatistics();
			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(xmlString));

			while (xmlTextReader.Read())
			{
				// Matched at any depth, so a StatisticsTime element anywhere in the document sets
				// the time.
				if (xmlTextReader.Name == "StatisticsTime")
					statistics.statisticsTime = new DateTime(xmlTextReader.ReadElementContentAsLong());
				if (xmlTextReader.Name == "GatewayStatusList")
				{
					int gatewayStatusListDepth = xmlTextReader.Depth;
					xmlTextReader.Read();
					while (xmlTextReader.Depth != gatewayStatusListDepth) // End of Plugin List
					{
						if (xmlTextReader.Name == "Gateway")
						{
							string id = xmlTextReader.GetAttribute("Id");
							if (id == gatewayId)
							{
								statistics.active = (xmlTextReader.GetAttribute("Active") == "1");
							}

							// Every Gateway entry's children are walked, even for non-matching
							// ids, so that the outer loop resumes after the entry's end tag.
							int gatewayStatusDepth = xmlTextReader.Depth;
							xmlTextReader.Read();
							while (xmlTextReader.Depth != gatewayStatusDepth) // End of Plugin
							{
								// The id check stops the Status text of other gateways from
								// overwriting this gateway's status.
								if ((xmlTextReader.Name == "Status") && (id == gatewayId))
								{
									statistics.gatewayStatus = xmlTextReader.ReadString();
								}
								xmlTextReader.Read();
							}
						}
						xmlTextReader.Read();
					}
				}
				// End of Reader
			}
			xmlTextReader.Close();

			return statistics;
		}
	}
}
