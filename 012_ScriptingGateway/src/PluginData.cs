/*
 * Converts plugin settings and statistics between XML strings and small holder classes. The
 * Get...FromXml methods move an XmlTextReader forward and match element names. To read a nested
 * block, they remember the reader's Depth on the opening element and call Read until the reader
 * returns to that depth. GetManifest and the Set...ToXml methods write indented XML into a
 * StringWriter. GetConfigurationFromXml passes the outer XML of the matching Gateway to
 * GetGatewayConfigurationFromXml, which passes its GatewayInfo block to GetGatewayInfoFromXml.
 * Flags are stored as "1"/"0", and only exactly "1" reads back as true.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace ScriptingGateway
{
	/// <summary>
	/// Summary description for PluginData.
	/// </summary>
	public class PluginData
	{
		/// <summary>
		/// Builds the manifest XML for the plugin. Its DefaultConfiguration block turns every flag
		/// on and sets MaxBatchSize to 1, and both descriptions are looked up through
		/// Resources.GetString.
		/// </summary>
		public static string GetManifest()
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("PluginManifest");
			xmlWriter.WriteElementString("PluginType", "Gateway");
			xmlWriter.WriteElementString("PluginName", "ScriptingGateway");
			xmlWriter.WriteElementString("PluginCategory", "Scripting");
			xmlWriter.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			xmlWriter.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));
			xmlWriter.WriteStartElement("DefaultConfiguration");
			xmlWriter.WriteElementString("Enabled", "1");
			xmlWriter.WriteElementString("SendEnabled", "1");
			xmlWriter.WriteElementString("ReceiveEnabled", "1");
			xmlWriter.WriteElementString("MaxBatchSize", "1");
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			// Reading stringWriter after Close still returns its text, because a closed
			// StringWriter keeps what was written.
			xmlWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Get configuration from XML-string.
		/// </summary>
		/// <param name="xmlString"></param>
		/// <returns></returns>
		public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			// Collects two things from one document. The Gateway element whose Id equals moduleId
			// becomes configuration.gateway, and every Connector whose GatewayList names moduleId
			// goes into configuration.connectorList. Whatever is not found keeps the defaults from
			// Configuration's field initializers.
			Configuration configuration = new Configuration();
			
			string id;
			string name;
			string connectorId;
			// These hold the current Connector's Enabled/SendEnabled/ReceiveEnabled values for use
			// in its GatewayList. They are not reset between connectors, so a connector without
			// one of these elements keeps the value read for the previous connector.
			bool enabled = false;
			bool sendEnabled = false;
			bool receiveEnabled = false;
			
			Connector connector;
			Gateway gateway;
			// Collects matching connectors across all Connector elements in the document.
			ArrayList gatewayList = new ArrayList();

			StringReader stringReader = new StringReader(xmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			// With XmlResolver set to null, the reader fetches no external DTD or entity that the
			// input refers to.
			xmlReader.XmlResolver = null;
			// ReadOuterXml can leave the reader already on the next sibling Gateway element. The
			// first condition lets the loop handle that element without calling Read, which would
			// otherwise step into its children and skip it.
			while ((xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Gateway") || xmlReader.Read())
			{
				// Get configuration for the specified module.
				if (xmlReader.Name == "Gateway")
				{
					id = xmlReader.GetAttribute("Id");
					// ReadOuterXml is called for every Gateway, matching or not, so the loop never
					// descends into a Gateway's children here.
					string xmlString2 = xmlReader.ReadOuterXml();
					if (id == moduleId)
					{
						gateway = GetGatewayConfigurationFromXml(xmlString2);
						configuration.gateway = gateway;
					}
				}


				// Get connector from list if the id is in the list.
				if (xmlReader.Name == "Connector")
				{
					name = xmlReader.GetAttribute("Name");
					connectorId = xmlReader.GetAttribute("Id");
					
					int depth;
					// The loop below runs until the reader is back at the Connector's own depth,
					// which is its end tag. For an empty <Connector/>, the next Read already lands
					// at that depth, so no children are read.
					depth = xmlReader.Depth; 
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "Enabled")
						{
							// ReadString returns the element's text, and anything other than
							// exactly "1" is false.
							enabled = (xmlReader.ReadString() == "1");
						}

						if (xmlReader.Name == "SendEnabled")
						{
							sendEnabled = (xmlReader.ReadString() == "1");
						}

						if (xmlReader.Name == "ReceiveEnabled")
						{
							receiveEnabled = (xmlReader.ReadString() == "1");
						}

						if (xmlReader.Name == "GatewayList")
						{
							int depth2;
							depth2 = xmlReader.Depth; 
							xmlReader.Read();
							while (xmlReader.Depth != depth2)
							{
								if (xmlReader.Name == "Gateway")
								{
									// Each Gateway entry in this connector's GatewayList whose Id
									// equals moduleId produces one Connector, taking its Send and
									// Receive attributes as "1"-flags.
									id = xmlReader.GetAttribute("Id");
									if (id == moduleId)
									{
										connector = new Connector();
										connector.Name = name;
										connector.connectorId = connectorId;
										connector.sendEnabled = (xmlReader.GetAttribute("Send") == "1");
										connector.receiveEnabled = (xmlReader.GetAttribute("Receive") == "1");
										
										try
										{
											// A missing or non-numeric SendUsage attribute throws
											// and falls back to Primary. An out-of-range number
											// such as 5 is kept as a raw enum value.
											connector.sendUsage = (GatewaySendUsage) Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(xmlReader.GetAttribute("SendUsage")));
										}
										catch
										{
											connector.sendUsage = GatewaySendUsage.Primary;
										}

										// The connector is kept only if the list entry enables at
										// least one direction. Each direction then stays on only
										// when the entry, the connector's Enabled flag and its
										// SendEnabled or ReceiveEnabled flag are all "1". Example:
										// Send="1", Enabled 1, SendEnabled 0 gives sendEnabled
										// false, but the connector is still added. Those flags
										// only take effect if their elements come before
										// GatewayList inside the Connector.
										if (connector.sendEnabled == true || connector.receiveEnabled == true)
										{
											connector.sendEnabled = (connector.sendEnabled == true && enabled == true) ? sendEnabled : false;
											connector.receiveEnabled = (connector.receiveEnabled == true && enabled == true) ? receiveEnabled : false;
											gatewayList.Add(connector);
										}
									}
								}
								xmlReader.Read();
							}
							// Reassigned after each GatewayList, so the array holds every
							// connector matched up to that point.
							configuration.connectorList = (Connector[]) gatewayList.ToArray(typeof(Connector));
						}
						xmlReader.Read();
					}
				}
			}

			xmlReader.Close();
			return configuration;
		}

		
		/// <summary>
		/// Get configuration from XML-string.
		/// </summary>
		/// <param name="configuration"></param>
		/// <returns></returns>
		public static Gateway GetGatewayConfigurationFromXml(string configuration)
		{
			// Reads the Name, Type and Id attributes of a Gateway element and its Enabled,
			// SendEnabled, ReceiveEnabled and GatewayInfo children. Anything missing keeps
			// Gateway's defaults.
			Gateway gateway = new Gateway();
			
			StringReader stringReader = new StringReader(configuration);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "Gateway")
				{
					gateway.name = xmlReader.GetAttribute("Name");
					gateway.type = xmlReader.GetAttribute("Type");
					gateway.gatewayId = xmlReader.GetAttribute("Id");

					int depth;
					depth = xmlReader.Depth; 
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "Enabled")
						{
							gateway.enabled = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "SendEnabled")
						{
							gateway.sendEnabled = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "ReceiveEnabled")
						{
							gateway.receiveEnabled = (xmlReader.ReadString() == "1");
						}

						if (xmlReader.Name == "GatewayInfo")
						{
							// The GatewayInfo subtree is parsed on its own from its outer XML, and
							// ReadOuterXml moves this reader past the whole block.
							gateway.gatewayInfo = GetGatewayInfoFromXml(xmlReader.ReadOuterXml());
						}

						xmlReader.Read();
					}
				}
			}

			return gateway;
		}

		/// <summary>
		/// Get configuration from XML-string.
		/// </summary>
		/// <param name="configuration"></param>
		/// <returns></returns>
		public static GatewayInfo GetGatewayInfoFromXml(string configuration)
		{
			// Accepts either a GatewayInfo or a ScriptingGateway element as the block to read.
			// AssemblyReference may repeat, and each occurrence is appended in document order.
			GatewayInfo gatewayInfo = new GatewayInfo();

			StringReader stringReader;
			XmlTextReader xmlReader;

			stringReader = new StringReader(configuration);
			xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			ArrayList referenceList = new ArrayList();
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "GatewayInfo" || xmlReader.Name == "ScriptingGateway")
				{
					int depth;
					depth = xmlReader.Depth; 
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "LogCommunicationToFile")
						{
							gatewayInfo.logCommunicationToFile = (xmlReader.ReadString() == "1");
						}
						

						if (xmlReader.Name == "MaximumBatchSize")
						{
							// ReadElementContentAsLong throws on non-numeric text, and that
							// exception reaches the caller.
							gatewayInfo.maximumBatchSize = xmlReader.ReadElementContentAsLong();
						}

						if (xmlReader.Name == "ScriptLanguage")
						{
							// The number maps onto ScriptLanguage by its value, 0 for CSharp and 1
							// for VisualBasic, the same integers SetGatewayInfoToXml writes. Any
							// other number is kept as a raw enum value.
							gatewayInfo.scriptLanguage = (ScriptLanguage) Enum.ToObject(typeof(ScriptLanguage), xmlReader.ReadElementContentAsLong());
						} 

						if (xmlReader.Name == "ScriptName")
						{
							gatewayInfo.scriptName = xmlReader.ReadString();
						}

						if (xmlReader.Name == "AssemblyReference")
						{
							referenceList.Add(xmlReader.ReadString());
						}

						if (xmlReader.Name == "EnableHTTPCallBacks")
						{
							gatewayInfo.enableHttpCallBacks = (xmlReader.ReadString() == "1");
						}

						if (xmlReader.Name == "QuietHours")
						{
							gatewayInfo.quietHours = xmlReader.ReadString();
						}

						xmlReader.Read();
					}
				}
				xmlReader.Read();
			}

			// Always produces an array, which is empty when no AssemblyReference was read.
			gatewayInfo.referenceList = (string[]) referenceList.ToArray(typeof(string));

			return gatewayInfo;
		}

		/// <summary>
		/// Set configuration to XMl
		/// </summary>
		/// <param name="configuration"></param>
		/// <returns></returns>
		public static string SetGatewayInfoToXml(GatewayInfo configuration)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			// Write configuration to XML
			xmlWriter.WriteStartElement("GatewayInfo");
			// Uses the element names and "1"/"0" or numeric encodings that GetGatewayInfoFromXml
			// looks for.
			xmlWriter.WriteElementString("LogCommunicationToFile", (configuration.logCommunicationToFile == true) ? "1" : "0");
			xmlWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			// Written as the enum's integer, so VisualBasic becomes "1".
			xmlWriter.WriteElementString("ScriptLanguage", ((int) configuration.scriptLanguage).ToString());

			// Write script
			xmlWriter.WriteElementString("ScriptName", configuration.scriptName.ToString());
			
			// One AssemblyReference element per entry, and an empty array writes none.
			foreach (string reference in configuration.referenceList)
			{
				xmlWriter.WriteElementString("AssemblyReference", reference);
			}
			
			xmlWriter.WriteElementString("EnableHTTPCallBacks", (configuration.enableHttpCallBacks == true) ? "1" : "0");


			xmlWriter.WriteElementString("QuietHours", configuration.quietHours);
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Get statistics
		/// </summary>
		/// <param name="statisticsXmlString"></param>
		/// <returns></returns>
		public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			// Matches statistic elements at any nesting level, so if a name appears twice the last
			// value wins.
			GatewayStatistics statistics = new GatewayStatistics();

			StringReader stringReader = new StringReader(statisticsXmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "StatisticsTime")
				{
					// StatisticsTime is a tick count, so 0 gives DateTime.MinValue.
					statistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				}
				if (xmlReader.Name == "SentMessages")
				{
					// Counts are read as int, so text beyond the int range throws even though the
					// fields are long.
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
			}

			return statistics;
		}

		/// <summary>
		/// Set statistics to XML
		/// </summary>
		/// <param name="statistics"></param>
		/// <returns></returns>
		public static string SetStatisticsToXml(GatewayStatistics statistics)
		{
			string xmlString = "";

			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteStartElement("ScriptingGatewayStatistics");
			// Storing ticks lets GetStatisticsFromXml rebuild the exact DateTime.
			xmlWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			xmlString = stringWriter.ToString();
			return xmlString;
		}

		/// <summary>
		/// Get statistics
		/// </summary>
		/// <param name="gatewayId"></param>
		/// <param name="xmlString"></param>
		/// <returns></returns>
		public static ServerStatistics GetServerStatisticsFromXml(string gatewayId, string xmlString)
		{
			// Reads StatisticsTime and, inside GatewayStatusList, the Active attribute and Status
			// text of the Gateway whose Id equals gatewayId. Other gateways are walked through but
			// ignored.
			ServerStatistics serverStatistics = new ServerStatistics();

			StringReader stringReader = new StringReader(xmlString);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "StatisticsTime")
				{
					serverStatistics.statisticsTime = new DateTime(xmlReader.ReadElementContentAsLong());
				}
				if (xmlReader.Name == "GatewayStatusList")
				{
					int depth;
					depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "Gateway")
						{
							string id = xmlReader.GetAttribute("Id");
							if (id == gatewayId)
							{
								// Active is true only when the attribute is exactly "1".
								serverStatistics.active = xmlReader.GetAttribute("Active") == "1";
							}

							int depth2;
							depth2 = xmlReader.Depth;
							xmlReader.Read();
							// Walks this Gateway's children until the reader is back at its depth.
							// Status is stored only for the matching gateway, and a later match
							// overwrites an earlier one.
							while (xmlReader.Depth != depth2)
							{

								
								if (xmlReader.Name == "Status")
								{
									if (id == gatewayId)
									{
										serverStatistics.gatewayStatus = xmlReader.ReadString();
									}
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
	

		
		/// <summary>
		/// Available scripting language
		/// </summary>
		public enum ScriptLanguage
		{
			/// <summary>
			/// These values are stored as integers, CSharp 0 and VisualBasic 1, so reordering them
			/// changes what saved XML means.
			/// </summary>
			CSharp,
			VisualBasic
		}

		public enum GatewaySendUsage
		{
			/// <summary>
			/// These integers appear directly in the SendUsage attribute, and Primary is used when
			/// parsing it fails.
			/// </summary>
			None = 0,
			Primary = 1,
			Backup = 2,
		}

		/// <summary>
		/// Gateway Configuration
		/// </summary>
		public class Configuration
		{
			/// <summary>
			/// These defaults remain when nothing matches, so callers get an empty array rather
			/// than null.
			/// </summary>
			public Gateway gateway = new Gateway();
			public Connector[] connectorList = new Connector[0];
			 
		}

	
		/// <summary>
		/// Gateway settings
		/// </summary>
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


		public class GatewayInfo
		{
			public bool logCommunicationToFile = false;
			public ScriptLanguage scriptLanguage;
			/// <summary>
			/// These initial values are what a parse returns for elements the document leaves out.
			/// </summary>
			public long maximumBatchSize = 20;
			public string scriptName = "Main";
			public string[] referenceList = new string[0];
			public string quietHours = "";
			public bool enableHttpCallBacks = true;
		}



		public class Connector
		{
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			public GatewaySendUsage sendUsage;
			public string Name = "";
			public string connectorId = "";

			//
			// This is the text that is visible in the "Connectors" list-view in the GUI!
			//
			public override string ToString()
			{
				return Name;
			}
		}


		public class GatewayStatistics
		{
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			/// <summary>
			/// MinValue means no StatisticsTime has been read.
			/// </summary>
			public DateTime statisticsTime = DateTime.MinValue;
		}



		public class ServerStatistics
		{
			public bool active = false;
			public DateTime statisticsTime = DateTime.MinValue;
			public string gatewayStatus = "";
		}




	}
	
}
