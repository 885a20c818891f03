/*
 * Builds this plugin's manifest and defines its configuration and statistics data classes and
 * enums, together with the XML conversion between them. GetConfigurationFromXml scans a whole
 * configuration document and passes the Connector element whose Id matches to
 * GetConnectorConfigurationFromXml. That method hands ConnectorInfo on to GetConnectorInfoFromXml,
 * and the caller then merges in the document-wide Gateway settings. Flags travel as the text "1"
 * or "0" and enums as their integer values, so SetConnectorInfoToXml output reads back through
 * GetConnectorInfoFromXml. Statistics have their own writer and reader, with times stored as
 * DateTime ticks.
 */
using System;
using System.IO;
using System.Collections;

using WeldadorMessageServer;
using Weldador;

namespace ProtocolConnector
{
	public class PluginData
	{
		/// <summary>
		/// Returns the manifest as an indented XML string; its DefaultConfiguration flags use the
		/// same "1" convention that the readers test for.
		/// </summary>
		public static String GetManifest()
		{
			StringWriter sw = new StringWriter();
			System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(sw);
			xw.Formatting = System.Xml.Formatting.Indented;

			xw.WriteStartElement("PluginManifest");
			xw.WriteElementString("PluginType", "Connector");
			xw.WriteElementString("PluginName", "ProtocolConnector");
			xw.WriteElementString("PluginCategory", "Not Functional");
			xw.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			xw.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));

			xw.WriteStartElement("DefaultConfiguration");
			xw.WriteElementString("Enabled", "1");
			xw.WriteElementString("SendEnabled", "1");
			xw.WriteElementString("ReceiveEnabled", "1");
			xw.WriteElementString("MaxBatchSize", "1");
			xw.WriteEndElement();

			xw.WriteEndElement();
			xw.Close();

			return sw.ToString();
		}

		/// <summary>
		/// Result of GetConfigurationFromXml: it wraps the single connector selected by id, or a
		/// default Connector when no Connector element matches.
		/// </summary>
		public class Configuration
		{
			public Connector connector = new Connector();
		}

		public class Connector
		{
			/// <summary>
			/// When read from XML, each flag is true only when the element's or attribute's text is
			/// exactly "1"; any other text, or none, gives false.
			/// </summary>
			public bool enabled;
			public bool sendEnabled;
			public bool receiveEnabled;
			public string connectorId = "";
			public string name = "";
			public string type = "";
			public ConnectorInfo connectorInfo = new ConnectorInfo();
			/// <summary>
			/// Starts as an empty array rather than null, so the merge loop in
			/// GetConfigurationFromXml can enumerate it even when no GatewayList element was read.
			/// </summary>
			public Gateway[] gatewayList = new Gateway[0];
		}

		public class ConnectorInfo
		{
			public bool logCommunicationToFile = false;
			/// <summary>
			/// These initial values remain for any element missing from the ConnectorInfo XML,
			/// because the reader only overwrites the fields whose elements it finds.
			/// </summary>
			public long maximumBatchSize = 500;
			public long defaultPriority;
			public string numberTemplate = "";
			public bool enableHttpCallBacks = true;
			public string[] numberWhitelist = new string[0];
			public ProtocolType protocolType;
			public ConnectionType connectionType;
			public bool modemEmulation = false;
			public bool modemConnected = false;
			public CompatibilityMode compatibilityMode;
			public CharacterSet characterset = CharacterSet.PagingAlphanumeric;
			public ESPAStatusResponseMode espaStatusResponseMode = ESPAStatusResponseMode.AlwaysPositive;
			public PasswordListType passwordListType;
			public bool passwordCheckWithEveryCall = false;
			public string password = "";
			public int messageLength = 160;
			public string serialPortConnectionString = "COM1:115200,n,8,1,r";
			public string ipClientConnectionString = "127.0.0.1:23";
			public string ipServerConnectionString = "444";
			public int espaDeviceAddress = 2;
			public int espaConnectionTimeout = 60;
			public bool espaTimeoutAlarm = true;
			public string espaTimeoutAlarmNumberList = "";
			public string espaTimeoutAlarmMessage = "";
			public string modemCommandReset = "AT&F";
			public string modemCommandInit = "ATE0L0M1Q0V1X4S0=0";
			public string modemCommandAnswer = "ATA";
			public string modemCommandHangup = "ATH0";
			public string modemResponseConnect = "CONNECT";
			public string modemResponseRing = "RING";
			public ModemConnectionBreakType modemConnectionBreakDetection = ModemConnectionBreakType.DataCarrierDetect;
			public TimeSpan modemResponseTimeout = new TimeSpan(0, 0, 60);
			/// <summary>
			/// Both timeout fields start at ten minutes. On reading, connectionTimeout is
			/// recomputed from the string by GetTimeSpan, and only the string is written back.
			/// </summary>
			public string connectionTimeoutString = "10m";
			public TimeSpan connectionTimeout = new TimeSpan(0, 10, 0);
			public string passwordListWebConnectorId = "";
			public string dateFormat = "d";
			public string timeFormat = "T";
		}

		public class Gateway
		{
			/// <summary>
			/// This class holds both a connector's per-gateway send and receive choices and the
			/// document-wide gateway entries; GetConfigurationFromXml combines the two.
			/// </summary>
			public bool enabled;
			public bool sendEnabled;
			public bool receiveEnabled;
			public GatewaySendUsage sendUsage;
			public string gatewayId = "";
			public string name = "";
		}

		public class ConnectorStatistics
		{
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			/// <summary>
			/// Stays MinValue when no StatisticsTime element is read; otherwise the value is
			/// rebuilt from ticks.
			/// </summary>
			public DateTime statisticsTime = DateTime.MinValue;
			public string connectTime = "";
		}

		public class ServerStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public string connectorStatus = "";
		}

		public enum CharacterSet
		{
			PagingNumeric,
			PagingAlphanumeric,
			SmsDefault,
			TAPWithControlCodes,
			Unicode,
			Ermes,
		}

		public enum CompatibilityMode
		{
			Default,
		}

		public enum ConnectionType
		{
			SerialPort,
			IPServer,
			IPClient,
		}

		public enum ESPAStatusResponseMode
		{
			NoResponse,
			/// <summary>
			/// An alias shares the number of the member it names, so both spellings write the same
			/// integer to XML.
			/// </summary>
			NeverRespond = NoResponse,
			AlwaysPositive,
			PositiveWhenSent,
			PositiveWhenReceived,
		}

		public enum GatewaySendUsage
		{
			None,
			Primary,
			Backup,
		}

		public enum ModemConnectionBreakType
		{
			Automatic,
			Auto = Automatic,
			NO_CARRIER,
			DataCarrierDetect,
			None,
		}

		public enum PasswordListType
		{
			Anonymous,
			NoPasswordCheck = Anonymous,
			None = Anonymous,
			HTTPCallback,
			WebConnector,
		}

		public enum ProtocolType
		{
			ESPA444,
			ESPA = ESPA444,
			TAP,
			UCP,
			SNPP,
		}

		/// <summary>
		/// Scans the whole document in one pass. It collects every Gateway element and parses only
		/// the Connector element whose Id equals moduleId; a document without such a Connector
		/// yields a default Connector with no gateways.
		/// </summary>
		public static PluginData.Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			PluginData.Configuration configuration = new PluginData.Configuration();

			ArrayList gatewayList = new ArrayList();
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new StringReader(xmlString));
			// ReadOuterXml leaves the reader on the node after the element it consumed, and that
			// node may itself be the next Gateway or Connector. The first clause lets that node be
			// handled without calling Read, which would step past it.
			while ((reader.NodeType == System.Xml.XmlNodeType.Element && (reader.Name == "Gateway" || reader.Name == "Connector")) || reader.Read())
			{
				if (reader.Name == "Gateway")
				{
					// A separate reader over just this Gateway's markup keeps the depth loop below
					// from running past the element.
					System.Xml.XmlTextReader readerGateway = new System.Xml.XmlTextReader(new System.IO.StringReader(reader.ReadOuterXml()));
					while (readerGateway.Read())
					{
						PluginData.Gateway gateway = new PluginData.Gateway();

						gateway.gatewayId = readerGateway.GetAttribute("Id");
						gateway.name = readerGateway.GetAttribute("Name");

						// Children are read until the depth returns to the Gateway's own level,
						// that is, its end tag.
						int gatewayDepth = readerGateway.Depth;
						readerGateway.Read();
						while (readerGateway.Depth != gatewayDepth)
						{
							if (readerGateway.Name == "Enabled")
							{
								gateway.enabled = readerGateway.ReadString() == "1";
							}
							if (readerGateway.Name == "SendEnabled")
							{
								gateway.sendEnabled = readerGateway.ReadString() == "1";
							}
							if (readerGateway.Name == "ReceiveEnabled")
							{
								gateway.receiveEnabled = readerGateway.ReadString() == "1";
							}
							readerGateway.Read();
						}

						gatewayList.Add(gateway);
					}
				}

				if (reader.Name == "Connector")
				{
					// The Id is read before ReadOuterXml, because that call moves the reader off
					// this element and its attributes.
					string connectorId = reader.GetAttribute("Id");
					string connectorXmlString = reader.ReadOuterXml();

					// Connectors with other ids are still consumed by ReadOuterXml, so the scan
					// continues past them.
					if (connectorId == moduleId)
					{
						PluginData.Connector connector = GetConnectorConfigurationFromXml(connectorXmlString);
						configuration.connector = connector;
					}
				}
			}
			reader.Close();

			// Each gateway that the connector lists takes its name from the document-level entry
			// with the same id. A direction stays enabled only if that entry is enabled and allows
			// it. For example, connector Send=1 with document Enabled=1 and SendEnabled=0 gives
			// sendEnabled false. Listed gateways without a document-level entry keep their own
			// values.
			foreach (PluginData.Gateway connectorGateway in configuration.connector.gatewayList)
			{
				foreach (PluginData.Gateway gateway in gatewayList)
				{
					if (connectorGateway.gatewayId == gateway.gatewayId)
					{
						connectorGateway.name = gateway.name;
						connectorGateway.sendEnabled &= gateway.enabled && gateway.sendEnabled;
						connectorGateway.receiveEnabled &= gateway.enabled && gateway.receiveEnabled;
					}
				}
			}

			return configuration;
		}

		/// <summary>
		/// Reads one Connector fragment: its attributes, its flag children, the GatewayList and the
		/// nested ConnectorInfo. Elements not matched here are passed over by the Read at the end
		/// of each pass.
		/// </summary>
		public static PluginData.Connector GetConnectorConfigurationFromXml(string configuration)
		{
			PluginData.Connector connector = new PluginData.Connector();

			System.Xml.XmlTextReader reader;
			reader = new System.Xml.XmlTextReader(new StringReader(configuration));

			ArrayList gatewayList = new ArrayList();

			while (reader.Read())
			{
				if (reader.Name == "Connector")
				{
					connector.name = reader.GetAttribute("Name");
					connector.type = reader.GetAttribute("Type");
					connector.connectorId = reader.GetAttribute("Id");

					int connectorDepth = reader.Depth;
					reader.Read();
					// Loops until the reader is back at the Connector's depth, which is its end
					// tag.
					while (reader.Depth != connectorDepth)
					{
						if (reader.Name == "Enabled")
						{
							connector.enabled = reader.ReadString() == "1";
						}
						if (reader.Name == "SendEnabled")
						{
							connector.sendEnabled = reader.ReadString() == "1";
						}
						if (reader.Name == "ReceiveEnabled")
						{
							connector.receiveEnabled = reader.ReadString() == "1";
						}
						if (reader.Name == "GatewayList")
						{
							int gatewayListDepth = reader.Depth;
							reader.Read();
							// The same depth rule applies for GatewayList. Here Send and Receive
							// come from attributes, not from child elements.
							while (reader.Depth != gatewayListDepth)
							{
								if (reader.Name == "Gateway")
								{
									PluginData.Gateway gateway = new PluginData.Gateway();

									gateway.gatewayId = reader.GetAttribute("Id");
									gateway.name = reader.GetAttribute("Name");
									gateway.sendEnabled = reader.GetAttribute("Send") == "1";
									gateway.receiveEnabled = reader.GetAttribute("Receive") == "1";
									try
									{
										// A missing or non-numeric SendUsage attribute throws in
										// Parse or Enum and falls back to Primary. An
										// out-of-range number is kept as an undefined value.
										gateway.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(PluginData.GatewaySendUsage), Int64.Parse(reader.GetAttribute("SendUsage")));
									} catch
									{
										gateway.sendUsage = GatewaySendUsage.Primary;
									}
									

									// If gateway is not enabled we don't save it to connector config,
									// so it is assumed enabled only if a send or receive is enabled for it
									if (gateway.sendEnabled || gateway.receiveEnabled)
									{
										gatewayList.Add(gateway);
									}
								}
								reader.Read();
							}
							// Replaces the empty default array with the gateways that had send or
							// receive enabled.
							connector.gatewayList = (PluginData.Gateway[])gatewayList.ToArray(typeof(PluginData.Gateway));
						}
						if (reader.Name == "ConnectorInfo")
						{
							// ReadOuterXml hands the whole ConnectorInfo subtree to its own parser
							// and moves this reader past it.
							connector.connectorInfo = PluginData.GetConnectorInfoFromXml(reader.ReadOuterXml());
						}
						reader.Read();
					}
				}
			}

			return connector;
		}

		/// <summary>
		/// Starts from the class's initial values; each recognised child of ConnectorInfo
		/// overwrites one field, and unrecognised elements are skipped.
		/// </summary>
		public static PluginData.ConnectorInfo GetConnectorInfoFromXml(string configuration)
		{
			PluginData.ConnectorInfo configurationInfo = new PluginData.ConnectorInfo();

			System.Xml.XmlTextReader reader;
			reader = new System.Xml.XmlTextReader(new StringReader(configuration));
			while (reader.Read())
			{
				if (reader.Name == "ConnectorInfo")
				{
					int connectorHandlerDepth = reader.Depth;
					reader.Read();
					while (reader.Depth != connectorHandlerDepth)
					{
						if (reader.Name == "LogCommunicationToFile")
						{
							configurationInfo.logCommunicationToFile = (reader.ReadString() == "1");
						}
						if (reader.Name == "MaximumBatchSize")
						{
							// ReadElementContentAsInt throws on non-numeric text, and nothing here
							// catches it; the same holds for the other numeric and enum elements.
							configurationInfo.maximumBatchSize = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "DefaultPriority")
						{
							configurationInfo.defaultPriority = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "NumberTemplate")
						{
							configurationInfo.numberTemplate = reader.ReadString();
						}
						if (reader.Name == "EnableHTTPCallBacks")
						{
							configurationInfo.enableHttpCallBacks = (reader.ReadString() == "1");
						}
						if (reader.Name == "NumberWhiteList")
						{
							string numberWhiteListString = reader.ReadString();
							// One number per line, with empty lines dropped, so "123\n\n456" gives
							// two entries. Lines are not trimmed here; SetConnectorInfoToXml trims
							// them when writing.
							configurationInfo.numberWhitelist = numberWhiteListString.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						if (reader.Name == "ProtocolType")
						{
							// Enum.ToObject accepts any integer, so a number that matches no
							// member is kept as an undefined value rather than rejected.
							configurationInfo.protocolType = (ProtocolType)Enum.ToObject(typeof(ProtocolType), reader.ReadElementContentAsLong());
						}
						if (reader.Name == "ConnectionType")
						{
							configurationInfo.connectionType = (ConnectionType)Enum.ToObject(typeof(ConnectionType), reader.ReadElementContentAsLong());
						}
						if (reader.Name == "ModemEmulation")
						{
							configurationInfo.modemEmulation = (reader.ReadString() == "1");
						}
						if (reader.Name == "ModemConnected")
						{
							configurationInfo.modemConnected = (reader.ReadString() == "1");
						}
						if (reader.Name == "CompatibilityMode")
						{
							configurationInfo.compatibilityMode = (CompatibilityMode)Enum.ToObject(typeof(CompatibilityMode), reader.ReadElementContentAsLong());
						}
						if (reader.Name == "ESPAStatusResponseMode")
						{
							configurationInfo.espaStatusResponseMode = (ESPAStatusResponseMode)Enum.ToObject(typeof(ESPAStatusResponseMode), reader.ReadElementContentAsLong());
						}
						if (reader.Name == "SerialPortConnectionString")
						{
							configurationInfo.serialPortConnectionString = reader.ReadString();
						}
						if (reader.Name == "IPClientConnectionString")
						{
							configurationInfo.ipClientConnectionString = reader.ReadString();
						}
						if (reader.Name == "IPServerConnectionString")
						{
							configurationInfo.ipServerConnectionString = reader.ReadString();
						}
						if (reader.Name == "EspaDeviceAddress")
						{
							configurationInfo.espaDeviceAddress = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "EspaConnectionTimeout")
						{
							configurationInfo.espaConnectionTimeout = reader.ReadElementContentAsInt();
						}
						if (reader.Name == "EspaTimeoutAlarm")
						{
							configurationInfo.espaTimeoutAlarm = (reader.ReadString() == "1");
						}
						if (reader.Name == "EspaTimeoutAlarmNumberList")
						{
							configurationInfo.espaTimeoutAlarmNumberList = reader.ReadString();
						}
						if (reader.Name == "EspaTimeoutAlarmMessage")
						{
							configurationInfo.espaTimeoutAlarmMessage = reader.ReadString();
						}
						if (reader.Name == "PasswordListType")
						{
							configurationInfo.passwordListType = (PasswordListType)Enum.ToObject(typeof(PasswordListType), reader.ReadElementContentAsLong());
						}
						if (reader.Name == "PasswordCheckWithEveryCall")
						{
							configurationInfo.passwordCheckWithEveryCall = (reader.ReadString() == "1");
						}
						if (reader.Name == "PasswordListWebConnectorId")
						{
							configurationInfo.passwordListWebConnectorId = reader.ReadString();
						}
						if (reader.Name == "ConnectionTimeout")
						{
							// Only the text is stored inside the loop; it is converted to
							// connectionTimeout after the loop.
							configurationInfo.connectionTimeoutString = reader.ReadString();
						}
						if (reader.Name == "ModemCommandReset")
						{
							configurationInfo.modemCommandReset = reader.ReadString();
						}
						if (reader.Name == "ModemCommandInit")
						{
							configurationInfo.modemCommandInit = reader.ReadString();
						}
						if (reader.Name == "ModemCommandAnswer")
						{
							configurationInfo.modemCommandAnswer = reader.ReadString();
						}
						if (reader.Name == "ModemCommandHangup")
						{
							configurationInfo.modemCommandHangup = reader.ReadString();
						}
						if (reader.Name == "ModemResponseConnect")
						{
							configurationInfo.modemResponseConnect = reader.ReadString();
						}
						if (reader.Name == "ModemResponseRing")
						{
							configurationInfo.modemResponseRing = reader.ReadString();
						}
						if (reader.Name == "ModemConnectionBreakDetection")
						{
							configurationInfo.modemConnectionBreakDetection = (ModemConnectionBreakType)Enum.ToObject(typeof(ModemConnectionBreakType), reader.ReadElementContentAsLong());
						}
						reader.Read();
					}
				}
				reader.Read();
			}

			// If GetTimeSpan cannot parse the string, the TimeSpan already in the object is kept,
			// which is ten minutes unless changed.
			configurationInfo.connectionTimeout = PluginData.GetTimeSpan(configurationInfo.connectionTimeoutString, configurationInfo.connectionTimeout);
			return configurationInfo;
		}

		/// <summary>
		/// Writes ConnectorInfo in the shape that GetConnectorInfoFromXml reads: flags as "1" or
		/// "0" and enums as Int32 numbers. The connectionTimeout TimeSpan is not written;
		/// connectionTimeoutString carries it.
		/// </summary>
		public static string SetConnectorInfoToXml(PluginData.ConnectorInfo configuration)
		{
			// Configure the module
			StringWriter sw = new StringWriter();
			System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(sw);
			xw.Formatting = System.Xml.Formatting.Indented;

			xw.WriteStartElement("ConnectorInfo");
			xw.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			xw.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			xw.WriteElementString("DefaultPriority", configuration.defaultPriority.ToString());
			xw.WriteElementString("NumberTemplate", configuration.numberTemplate);
			xw.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
			string numberWhiteListString = "";
			// Entries are trimmed and joined with newlines, so {" 123", "456 "} becomes
			// "123\n456".
			foreach (string number in configuration.numberWhitelist)
			{
				if (numberWhiteListString != "")
				{
					numberWhiteListString += "\n";
				}
				numberWhiteListString += number.Trim();
			}
			xw.WriteElementString("NumberWhiteList", numberWhiteListString);
			xw.WriteElementString("ProtocolType", ((Int32)configuration.protocolType).ToString());
			xw.WriteElementString("ConnectionType", ((Int32)configuration.connectionType).ToString());
			xw.WriteElementString("ModemEmulation", configuration.modemEmulation ? "1" : "0");
			xw.WriteElementString("ModemConnected", configuration.modemConnected ? "1" : "0");
			xw.WriteElementString("CompatibilityMode", ((Int32)configuration.compatibilityMode).ToString());
			xw.WriteElementString("ESPAStatusResponseMode", ((Int32)configuration.espaStatusResponseMode).ToString());
			xw.WriteElementString("SerialPortConnectionString", configuration.serialPortConnectionString);
			xw.WriteElementString("IPClientConnectionString", configuration.ipClientConnectionString);
			xw.WriteElementString("IPServerConnectionString", configuration.ipServerConnectionString);
			xw.WriteElementString("EspaDeviceAddress", configuration.espaDeviceAddress.ToString());
			xw.WriteElementString("EspaConnectionTimeout", configuration.espaConnectionTimeout.ToString());
			xw.WriteElementString("EspaTimeoutAlarm", configuration.espaTimeoutAlarm ? "1" : "0");
			xw.WriteElementString("EspaTimeoutAlarmNumberList", configuration.espaTimeoutAlarmNumberList);
			xw.WriteElementString("EspaTimeoutAlarmMessage", configuration.espaTimeoutAlarmMessage);
			xw.WriteElementString("PasswordListType", ((Int32)configuration.passwordListType).ToString());
			xw.WriteElementString("PasswordCheckWithEveryCall", configuration.passwordCheckWithEveryCall ? "1" : "0");
			xw.WriteElementString("PasswordListWebConnectorId", configuration.passwordListWebConnectorId);
			xw.WriteElementString("ConnectionTimeout", configuration.connectionTimeoutString);
			xw.WriteElementString("ModemCommandReset", configuration.modemCommandReset);
			xw.WriteElementString("ModemCommandInit", configuration.modemCommandInit);
			xw.WriteElementString("ModemCommandAnswer", configuration.modemCommandAnswer);
			xw.WriteElementString("ModemCommandHangup", configuration.modemCommandHangup);
			xw.WriteElementString("ModemResponseConnect", configuration.modemResponseConnect);
			xw.WriteElementString("ModemResponseRing", configuration.modemResponseRing);
			xw.WriteElementString("ModemConnectionBreakDetection", ((Int32)configuration.modemConnectionBreakDetection).ToString());
			xw.WriteEndElement();
			xw.Close();

			return sw.ToString();
		}

		/// <summary>
		/// Turns a timeout string into a TimeSpan, returning defaultValue when neither the minute
		/// form nor the seconds form parses.
		/// </summary>
		public static TimeSpan GetTimeSpan(string timeout, TimeSpan defaultValue)
		{
			TimeSpan timeoutTimeSpan = defaultValue;

			try
			{
				// A trailing "m" is optional, so "15m" and "15" both mean 15 minutes.
				if (timeout.EndsWith("m"))
				{
					timeout = timeout.Substring(0, timeout.Length - 1).Trim();
				}
				// Convert.ToInt16 throws on text such as "30s" or on values beyond the Int16
				// range, which sends control to the catch. A value of "0m" clamps to 1 minute, and
				// "2000m" clamps to 1440 minutes, one day.
				int timeoutMinutes = Convert.ToInt16(timeout);
				if (timeoutMinutes < 1) timeoutMinutes = 1;
				if (timeoutMinutes > 1440) timeoutMinutes = 1440;
				timeoutTimeSpan = new TimeSpan(0, timeoutMinutes, 0);
			}
			catch
			{
				// This is the seconds form: "30s" gives 30 seconds and "0s" gives 1 second.
				// Anything that still does not parse leaves defaultValue.
				if (timeout.EndsWith("s"))
				{
					timeout = timeout.Substring(0, timeout.Length - 1).Trim();
					try
					{
						int timeoutSeconds = Convert.ToInt16(timeout);
						if (timeoutSeconds < 1) timeoutSeconds = 1;
						if (timeoutSeconds > 86400) timeoutSeconds = 86400;
						timeoutTimeSpan = new TimeSpan(0, 0, timeoutSeconds);
					}
					catch
					{
					}
				}
			}

			return timeoutTimeSpan;
		}

		/// <summary>
		/// Reads the elements written by SetStatisticsToXml wherever they appear. Counters that are
		/// missing stay zero and the time stays MinValue.
		/// </summary>
		public static PluginData.ConnectorStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			PluginData.ConnectorStatistics statistics = new PluginData.ConnectorStatistics();

			System.Xml.XmlTextReader xmlTextReader = new System.Xml.XmlTextReader(new System.IO.StringReader(statisticsXmlString));
			while (xmlTextReader.Read())
			{
				if (xmlTextReader.Name == "StatisticsTime")
				{
					// The value is stored as ticks, so the DateTime is rebuilt exactly as it was
					// written.
					statistics.statisticsTime = new System.DateTime(xmlTextReader.ReadElementContentAsLong());
				}
				if (xmlTextReader.Name == "ConnectTime")
				{
					statistics.connectTime = xmlTextReader.ReadString();
				}
				if (xmlTextReader.Name == "SentMessages")
				{
					statistics.sentMessages = xmlTextReader.ReadElementContentAsInt();
				}
				if (xmlTextReader.Name == "FailedMessages")
				{
					statistics.failedMessages = xmlTextReader.ReadElementContentAsInt();
				}
				if (xmlTextReader.Name == "ReceivedMessages")
				{
					statistics.receivedMessages = xmlTextReader.ReadElementContentAsInt();
				}
			}

			return statistics;
		}

		public static string SetStatisticsToXml(PluginData.ConnectorStatistics statistics)
		{
			string xmlString = "";

			// Save the module statistics
			System.IO.StringWriter xmlStringWriter = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(xmlStringWriter);
			xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

			xmlTextWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlTextWriter.WriteStartElement("ProtocolConnectorStatistics");
			// The time is written as Ticks, which GetStatisticsFromXml turns back into the same
			// DateTime.
			xmlTextWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlTextWriter.WriteElementString("ConnectTime", statistics.connectTime);
			xmlTextWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlTextWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlTextWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.Close();

			xmlString = xmlStringWriter.ToString();
			return xmlString;
		}

		/// <summary>
		/// Zeroes the three counters on the object passed in and returns that same object;
		/// statisticsTime and connectTime are left unchanged.
		/// </summary>
		public static PluginData.ConnectorStatistics ClearStatistics(PluginData.ConnectorStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			return statistics;
		}

		// Statistics

		public static PluginData.ServerStatistics GetServerStatisticsFromXml(string connectorId, string xmlString)
		{
			// Walks ConnectorStatusList and takes the Status text only from the Connector whose Id
			// equals connectorId; with no match, connectorStatus stays empty.
			PluginData.ServerStatistics serverStatistics = new PluginData.ServerStatistics();
			
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new StringReader(xmlString));
			while (reader.Read())
			{
				if (reader.Name == "StatisticsTime")
				{
					serverStatistics.statisticsTime = new DateTime(reader.ReadElementContentAsLong());
				}
				if (reader.Name == "ConnectorStatusList")
				{
					int connectorListDepth = reader.Depth;
					reader.Read();
					// The nested depth loops stop at the end tags of ConnectorStatusList and of
					// each Connector.
					while (reader.Depth != connectorListDepth)
					{
						if (reader.Name == "Connector")
						{
							string id = reader.GetAttribute("Id");
							int connectorDepth = reader.Depth;
							reader.Read();
							while (reader.Depth != connectorDepth)
							{
								if (reader.Name == "Status")
								{
									if (id == connectorId)
									{
										serverStatistics.connectorStatus = reader.ReadString();
									}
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
	}
}
