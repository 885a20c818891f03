using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace EmulatorGateway
{
	/// <summary>
	/// Contains configuration and parameter data classes
	/// </summary>
	public class PluginData
	{
		#region class Configuration
		public class Configuration
		{
			public Gateway gateway = new Gateway();
			public Connector[] connectorList = new Connector[0];
		}
		#endregion

		#region class Gateway
		public class Gateway
		{
			public bool enabled, sendEnabled, receiveEnabled;
			public string gatewayId = "", name = "", type = "";
			public GatewayInfo gatewayInfo = new GatewayInfo();
		}
		#endregion

		#region class Gateway Configuration

		public class GatewayInfo
		{
			public bool logCommunicationToFile;
			public long maximumBatchSize = 20, failedCallsPercentage, sendDelay;
			public bool enableHttpCallBacks = true, statusUpdateRequestNeeded;
			public string quietHours = "";	//Format 00:00:00-00:00:00
				
			public TimePeriod timePeriod = TimePeriod.Minute;
			public long messageCount = 1;
			public string emulatedMessage="";

			public bool loopbackMessages;
			public long dlrFailedCallsPercentage;		//Percentage from 0 - 100

			public int deliveryDelayTime = 5;
		}
		#endregion

		#region class Connector
		public class Connector
		{
			public string Name = "";
			public string connectorId = "";
			public bool sendEnabled, receiveEnabled;
			public GatewaySendUsage sendUsage;
			override public string ToString() { return Name; }
		}
		#endregion

		#region class Statistics
		public class GatewayStatistics
		{
			public long sentMessages, failedMessages, receivedMessages;
			public DateTime statisticsTime = DateTime.MinValue;
			public GatewayStatistics()
			{
			}
		}
		#endregion

		#region class ServerStatistics
		public class ServerStatistics
		{
			public bool active;
			public DateTime statisticsTime = DateTime.MinValue;
			public string gatewayStatus = "";
		}
		#endregion

		#region GetManifest()
		public static string GetManifest()
		{
			// Initialize XML writer
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			// Gateway type, must be Gateway or Plugin
			xmlWriter.WriteStartElement("PluginManifest");
			xmlWriter.WriteElementString("PluginType", "Gateway");
			xmlWriter.WriteElementString("PluginName", "EmulatorGateway");
			xmlWriter.WriteElementString("PluginCategory", "Not Functional");
			xmlWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			xmlWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));

			xmlWriter.WriteStartElement("DefaultConfiguration");		// Default configuration
			xmlWriter.WriteElementString("Enabled", "1");
			xmlWriter.WriteElementString("SendEnabled", "1");
			xmlWriter.WriteElementString("ReceiveEnabled", "1");
			xmlWriter.WriteElementString("MaxBatchSize", "1");
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			xmlWriter.Close();
			return stringWriter.ToString();
		}
		#endregion

		#region GetConfigurationFromXml(string moduleId, String xmlString)
		public static Configuration GetConfigurationFromXml(string moduleId, String xmlString)
		{
			Configuration config = new Configuration();

			string gatewayId;
			string ConnectorName, connectorId;

			bool Enabled = false; 
			bool SendEnabled = false; 
			bool ReceiveEnabled = false;

			Connector connector;
			Gateway gateway;

			ArrayList connectorList = new ArrayList();

			// Initialise XML reader
			StringReader stringReader = new StringReader(xmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			
			// Read through XML
			while ((xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Gateway") || xmlReader.Read())
			{
				int depth;

				// Found a gateway
				if (xmlReader.Name == "Gateway")
				{
					// Get ID
					gatewayId = xmlReader.GetAttribute("Id");
					String moduleXml = xmlReader.ReadOuterXml();
					// Is this the current gateway
					if (gatewayId == moduleId)
					{
						// Get module configuration
						gateway = GetGatewayConfigurationFromXml(moduleXml);
						config.gateway = gateway;
					}
				}

				// Found a connector
				if (xmlReader.Name == "Connector")
				{
					ConnectorName = xmlReader.GetAttribute("Name");
					connectorId = xmlReader.GetAttribute("Id");

					depth = xmlReader.Depth;
					xmlReader.Read();
					
					while (xmlReader.Depth != depth)
					{
						if(xmlReader.Name == "Enabled")
						{
							Enabled = (xmlReader.ReadString() == "1");
						}

						if(xmlReader.Name == "SendEnabled")
						{
							SendEnabled = (xmlReader.ReadString() == "1");
						}
						
						if(xmlReader.Name == "ReceiveEnabled")
						{
							ReceiveEnabled = (xmlReader.ReadString() == "1");
						}

						// Got Gateways for connector
						if (xmlReader.Name == "GatewayList")
						{
							// Read through gateways
							depth = xmlReader.Depth;
							xmlReader.Read();
							while (xmlReader.Depth != depth)
							{

								// Gateway found
								if (xmlReader.Name == "Gateway")
								{
									gatewayId = xmlReader.GetAttribute("Id");

									// Is this the gateway
									if (gatewayId == moduleId)
									{
										connector = new Connector();
										connector.Name = ConnectorName;
										connector.connectorId = connectorId;
										connector.sendEnabled = xmlReader.GetAttribute("Send") == "1";
										connector.receiveEnabled = xmlReader.GetAttribute("Receive") == "1";
										try
										{
											connector.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlReader.GetAttribute("SendUsage")));
										}
										catch
										{
											connector.sendUsage = GatewaySendUsage.Primary;
										}
										if ((connector.sendEnabled == true) || (connector.receiveEnabled == true))
										{
											connector.sendEnabled = connector.sendEnabled && Enabled && SendEnabled;
											connector.receiveEnabled = connector.receiveEnabled && Enabled && ReceiveEnabled;
											connectorList.Add(connector);
										}
									}
								}
								xmlReader.Read();
							}
							config.connectorList = (Connector[])connectorList.ToArray(typeof(Connector));
						}
						xmlReader.Read();
					}
				}
			}
			// Close xml Reader
			xmlReader.Close();
			return config;
		}
		#endregion

		#region GetGatewayConfigurationFromXml(string configuration)
		public static Gateway GetGatewayConfigurationFromXml(string configuration)
		{
			Gateway config = new Gateway();
			StringReader stringReader = new StringReader(configuration);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;

			while (xmlReader.Read())
			{

				// Found a gateway config
				if (xmlReader.Name == "Gateway")
				{
					config.name = xmlReader.GetAttribute("Name");
					config.type = xmlReader.GetAttribute("Type");
					config.gatewayId = xmlReader.GetAttribute("Id");

					int depth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "Enabled") config.enabled = xmlReader.ReadString() == "1";
						if (xmlReader.Name == "SendEnabled") config.sendEnabled = xmlReader.ReadString() == "1";
						if (xmlReader.Name == "ReceiveEnabled") config.receiveEnabled = xmlReader.ReadString() == "1";
						if (xmlReader.Name == "GatewayInfo") config.gatewayInfo = GetGatewayInfoFromXml(xmlReader.ReadOuterXml());
						xmlReader.Read();
					}
				}
			}
			return config;
		}
		#endregion

		#region GetGatewayInfoFromXml(string configuration)
		public static GatewayInfo GetGatewayInfoFromXml(string configuration)
		{
			GatewayInfo info = new GatewayInfo();
			StringReader stringReader = new StringReader(configuration);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;

			while (xmlReader.Read())
			{
				// Found the gateway info config
				if (xmlReader.Name == "GatewayInfo" || xmlReader.Name == "EmulatorGateway")
				{
					// Deal with emulator gateway specific configuration
					int depth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "LogCommunicationToFile")
						{
							info.logCommunicationToFile = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "MaximumBatchSize")
						{
							info.maximumBatchSize = (long)xmlReader.ReadElementContentAsLong();
						}
						if (xmlReader.Name == "QuietHours") info.quietHours = xmlReader.ReadString();
						if (xmlReader.Name == "EnableHTTPCallBacks") info.enableHttpCallBacks = xmlReader.ReadString() == "1";
						if(xmlReader.Name == "FailedCallsPercentage") info.failedCallsPercentage = (long) xmlReader.ReadElementContentAsLong(); 
						if(xmlReader.Name == "DLRFailedCallsPercentage") info.dlrFailedCallsPercentage = (long) xmlReader.ReadElementContentAsLong(); 
						if(xmlReader.Name == "SendDelay") info.sendDelay = (long) xmlReader.ReadElementContentAsLong(); 
						if(xmlReader.Name == "StatusUpdateRequestNeeded") info.statusUpdateRequestNeeded = (xmlReader.ReadString() == "1");
						if(xmlReader.Name == "TimePeriod") info.timePeriod = (PluginData.TimePeriod)System.Enum.ToObject(typeof(PluginData.TimePeriod), xmlReader.ReadElementContentAsLong());
						if(xmlReader.Name == "MessageCount") info.messageCount = (long)xmlReader.ReadElementContentAsLong();
						if(xmlReader.Name == "EmulatedMessage") info.emulatedMessage = xmlReader.ReadString();
						if(xmlReader.Name == "LoopbackMessages") info.loopbackMessages = xmlReader.ReadString() == "1";
						if(xmlReader.Name == "DeliveryDelayTime") info.deliveryDelayTime = (int)xmlReader.ReadElementContentAsInt();
						

						xmlReader.Read();
					}
				}
				xmlReader.Read();
			}
			return info;
		}
		#endregion

		#region SetGatewayInfoToXml(GatewayInfo configuration)
		public static string SetGatewayInfoToXml(GatewayInfo configuration)
		{
			// Initialise XML writer
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("GatewayInfo");
			xmlWriter.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			xmlWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			xmlWriter.WriteElementString("QuietHours", configuration.quietHours);
			xmlWriter.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
			xmlWriter.WriteElementString("FailedCallsPercentage", configuration.failedCallsPercentage.ToString());
			xmlWriter.WriteElementString("DLRFailedCallsPercentage", configuration.dlrFailedCallsPercentage.ToString());
			xmlWriter.WriteElementString("SendDelay", configuration.sendDelay.ToString());
			xmlWriter.WriteElementString("StatusUpdateRequestNeeded", configuration.statusUpdateRequestNeeded ? "1" : "0");
			xmlWriter.WriteElementString("TimePeriod", ((Int32)(configuration.timePeriod)).ToString());
			xmlWriter.WriteElementString("MessageCount", configuration.messageCount.ToString());
			xmlWriter.WriteElementString("EmulatedMessage", configuration.emulatedMessage);
			xmlWriter.WriteElementString("LoopbackMessages", configuration.loopbackMessages ? "1" : "0" );
			xmlWriter.WriteElementString("DeliveryDelayTime", configuration.deliveryDelayTime.ToString());

			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			return stringWriter.ToString();
		}
		#endregion

		#region GetStatisticsFromXml(string statisticsXmlString)
		public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			GatewayStatistics statistics = new GatewayStatistics();

			// Initialize XML reader
			StringReader stringReader = new StringReader(statisticsXmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;

			while(xmlReader.Read())
			{
				if(xmlReader.Name == "StatisticsTime")	
					statistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				if(xmlReader.Name == "SentMessages")	
					statistics.sentMessages = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "FailedMessages")	
					statistics.failedMessages = xmlReader.ReadElementContentAsInt();
				if(xmlReader.Name == "ReceivedMessages")	
					statistics.receivedMessages = xmlReader.ReadElementContentAsInt();
			}

			return statistics;
		}
		#endregion

		#region SetStatisticsToXml(GatewayStatistics statistics)
		public static string SetStatisticsToXml(GatewayStatistics statistics)
		{
			string returnValue = "";

			// Initialise XML writer
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteComment( "This file is auto generated by Weldador SMS Server. Please do not edit." );
			xmlWriter.WriteStartElement("EmulatorGatewayStatistics");
			xmlWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteEndElement();

			xmlWriter.Close();

			returnValue = stringWriter.ToString();

			return returnValue;
		}
		#endregion

		#region ClearStatistics()
		public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
		{
			statistics.failedMessages = 0;
			statistics.sentMessages = 0;
			statistics.receivedMessages = 0;
			return statistics;
		}
		#endregion

		#region GetServerStatisticsFromXml(string gatewayId, String xmlString)
		public static ServerStatistics GetServerStatisticsFromXml(string gatewayId, String xmlString)
		{
			ServerStatistics serverStatistics = new ServerStatistics();

			// Initialise XML reader
			StringReader stringReader = new StringReader(xmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;

			// Read through XML
			while (xmlReader.Read())
			{
				if(xmlReader.Name == "StatisticsTime")
					serverStatistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());

				if (xmlReader.Name == "GatewayStatusList")
				{
					int depth = xmlReader.Depth;
					xmlReader.Read();

					while (xmlReader.Depth != depth)
					{					
						// Found a gateway
						if (xmlReader.Name == "Gateway")
						{
							// Get ID and attributes
							string serverGatewayId = xmlReader.GetAttribute("Id");
							if(serverGatewayId == gatewayId)
							{
								serverStatistics.active = xmlReader.GetAttribute("Active") == "1";
							}

							int gatewayDepth = xmlReader.Depth;
							xmlReader.Read();

							while (xmlReader.Depth != gatewayDepth)
							{
								if(xmlReader.Name == "Status" && serverGatewayId == gatewayId)
								{
									serverStatistics.gatewayStatus = xmlReader.ReadString();
								}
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
		#endregion

		#region enum GatewaySendUsage
		public enum GatewaySendUsage
		{
			None = 0,
			Primary = 1,
			Backup = 2
		}
		#endregion

		#region enum TimePeriod
		public enum TimePeriod
		{
			Second = 0,
			Minute,
			Hour,
			Day
		}
		#endregion

	}
}
