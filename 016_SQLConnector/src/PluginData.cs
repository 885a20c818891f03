/*
 * Holds a connector's settings, its gateway references and its statistics as plain classes with
 * public fields. It converts them to and from XML by hand with XmlTextReader and XmlTextWriter.
 * GetConfigurationFromXml reads a whole plugin document: it picks the Connector element whose Id
 * matches the module and passes that element's XML to GetConnectorConfigurationFromXml. That
 * method passes the settings block on to GetConnectorInfoFromXml, and the top-level Gateway
 * entries are then merged into the connector's gateway references. SetConnectorInfoToXml writes
 * the settings under the element names GetConnectorInfoFromXml reads, and the two statistics
 * methods round-trip three counters and a tick-count time.
 */
using System;
using System.IO;
using System.Collections;

using System.Xml;
using System.Xml.Serialization;

namespace SQLConnector
{
	/// <summary>
	/// Only nested types and static methods, so there is no instance state to set up or share
	/// between calls.
	/// </summary>
	public class PluginData
	{
		/// <summary>
		/// Result of GetConfigurationFromXml. It starts with a default Connector, so callers get
		/// default settings rather than null when no Connector element matches the module id.
		/// </summary>
		public class Configuration
		{
			public Connector connector = new Connector();
		}

		/// <summary>
		/// The XmlEnum strings only matter to XmlSerializer. The hand-written reader and writer
		/// here use the integer value, which is 0, 1, 2 in declaration order and so equals those
		/// strings; the same holds for the other enums below.
		/// </summary>
		public enum DatabaseType
		{
			[XmlEnum("0")]
			MicrosoftSQLServer,
			[XmlEnum("1")]						
			OleDb,
			[XmlEnum("2")]			
			ODBC
		}

		public enum DatabaseCharacterset
		{
			[XmlEnum("0")]
			Unicode,
			[XmlEnum("1")]						
			UCS2,
			[XmlEnum("2")]			
			ASCII
		}

		public enum SqlFlavor
		{
			[XmlEnum("0")]
			AnsiSQL92,
			[XmlEnum("1")]			
			Microsoft,
			[XmlEnum("2")]			
			Oracle,
			[XmlEnum("3")]			
			MySQL
		}

		public class ConnectorInfo
		{
			public bool logCommunicationToFile = false;
			/// <summary>
			/// Held as long but read back with ReadElementContentAsInt, so the stored value must
			/// fit an int.
			/// </summary>
			public long maximumBatchSize = 500;

			public string numberTemplate = "";
			public bool enableHttpCallBacks = true;
			/// <summary>
			/// Stored as a single element with entries trimmed and joined by '\n', and read back by
			/// splitting on '\n' and dropping empty entries.
			/// </summary>
			public string[] numberWhitelist = new string[0];

			/// <summary>
			/// Also read back with ReadElementContentAsInt, so the value must fit an int.
			/// </summary>
			public long defaultPriority = 0;			

			public PluginData.DatabaseType databaseType = PluginData.DatabaseType.MicrosoftSQLServer;
			public string connectionString = "";
			/// <summary>
			/// Persisted under the element name QueryInterval.
			/// </summary>
			public int databaseCheckInterval = 5;
			public int databaseUpdateInterval = 1;
			public PluginData.SqlFlavor sqlFlavor = PluginData.SqlFlavor.Microsoft;
			public bool messageInRetryOnError = false;
			public bool messageLogRetryOnError = false;
			public PluginData.DatabaseCharacterset databaseCharacterset = PluginData.DatabaseCharacterset.Unicode;
			/// <summary>
			/// Read back as long. The element name SendQueuePauseTreshold must keep this exact
			/// spelling in both the reader and the writer.
			/// </summary>
			public long sendQueuePauseTreshold = 0;

			public bool handleSchedulingInDatabase = true;

			public bool lockMessageOutTable = false;

			/// <summary>
			/// The SMSIn, SMSOut and Log groups map to elements named by group prefix, a dot and
			/// the field, e.g. smsInTableName to SMSIn.TableName. Their string values are stored
			/// and read back verbatim.
			/// </summary>
			public bool smsInEnabled = false;
			public string smsInTableName = "";
			public string smsInSendTime = "";
			public string smsInFrom = "";
			public string smsInTo = "";
			public string smsInText = "";
			public string smsInGateway = "";			
			public string smsInMessageType = "";
			public string smsInReceiveTime = "";
			public string smsInSmsC = "";
			public string smsInPdu = "";
			public string smsInUserId = "";
			public string smsInMessageParts = "";

			public bool smsOutEnabled = false;
			public string smsOutTableName = "";
			public string smsOutIndex = "";
			public string smsOutTo = "";
			public string smsOutText = "";
			public string smsOutFrom = "";
			public bool smsOutRemoveAfterSend = true;
			public string smsOutChange = "";
			public string smsOutChangeTo = "";
			public string smsOutGateway = "";
			public string smsOutMessageType = "";
			public string smsOutUserId = "";
			public string smsOutUserInfo = "";
			public string smsOutMessageGuid = "";
			public string smsOutMessageInfo = "";
			public string smsOutPriority = "";
			public string smsOutScheduled = "";
			public string smsOutValidityPeriod = "";
			public string smsOutTlvList = "";

			public bool logEnabled = false;
			public string logTableName = "";
			public string logIndex = "";
			public string logSendTime = "";
			public string logStatusCode = "";
			public string logTo = "";
			public string logText = "";
			public string logMessageId = "";
			public string logFrom = "";
			public string logGateway = "";
			public string logMessageType = "";
			public string logPdu = "";
			public string logStatusText = "";
			public string logErrorCode = "";
			public string logErrorText = "";
			public string logReceiveTime = "";
			public string logUserId = "";
			public string logUserInfo = "";
			public string logMessageGuid = "";
			public string logMessageInfo = "";
			public string logAccounting = "";
			public string logConnector = "";
			public string logMessageParts = "";
		}

		public class Connector
		{
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;

			public string connectorId = "";
			public string name = "";
			public string type = "";			
			/// <summary>
			/// Holds only gateway references with send or receive set, because
			/// GetConnectorConfigurationFromXml drops the others.
			/// </summary>
			public Gateway[] gatewayList = new Gateway[0];
			public ConnectorInfo connectorInfo = new ConnectorInfo();
		}

		public enum GatewaySendUsage
		{
			[XmlEnum("0")]
			None,
			[XmlEnum("1")]			
			Primary,
			[XmlEnum("2")]			
			Backup
		}

		/// <summary>
		/// Parsed in two shapes. A connector's reference inside GatewayList carries Send, Receive
		/// and SendUsage attributes. A top-level Gateway carries Enabled, SendEnabled and
		/// ReceiveEnabled child elements.
		/// </summary>
		public class Gateway
		{			
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;

			public string gatewayId = "";
			public string name = "";
			
			/// <summary>
			/// Has no initializer, so a new Gateway starts at None, and top-level Gateway entries
			/// never get another value. A connector reference falls back to Primary when its
			/// SendUsage attribute is missing or not a number.
			/// </summary>
			public GatewaySendUsage sendUsage;
		}

		public class ConnectorStatistics
		{
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			/// <summary>
			/// Round-tripped as DateTime.Ticks. MinValue is written as "0" and reads back as
			/// MinValue.
			/// </summary>
			public DateTime statisticsTime = DateTime.MinValue;
		}

		public class ServerStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			/// <summary>
			/// Stays empty unless a Status element is found for the requested connector id.
			/// </summary>
			public string connectorStatus = "";			
		}

		/// <summary>
		/// Returns the manifest as indented XML without an XML declaration, since
		/// WriteStartDocument is never called. The two description texts come from
		/// Resources.GetString under the keys shown.
		/// </summary>
		public static string GetManifest()
		{
			StringWriter configWriter = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(configWriter);
			w.Formatting = System.Xml.Formatting.Indented;
			
			w.WriteStartElement("PluginManifest");
			w.WriteElementString("PluginType", "Connector");
			w.WriteElementString("PluginName", "SQLConnector");
			w.WriteElementString("PluginCategory", "Database");
			w.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			w.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));			
			// Flags here use "1", the same on/off encoding that the readers test with == "1".
			w.WriteStartElement("DefaultConfiguration");
			w.WriteElementString("Enabled", "1");
			w.WriteElementString("SendEnabled", "1");
			w.WriteElementString("ReceiveEnabled", "1");
			w.WriteElementString("MaxBatchSize", "1");
			w.WriteEndElement();
			w.WriteEndElement();	
	
			// Close completes the output before the StringWriter's text is taken.
			w.Close();

			return configWriter.ToString();
		}

		/// <summary>
		/// moduleId selects which Connector element becomes the result. If several Connector
		/// elements share that id, the last one parsed wins.
		/// </summary>
		public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			Configuration configuration = new Configuration();
			string connectorId;

			XmlTextReader r;

			Gateway gateway;
			Connector connector;

			// Collects only top-level Gateway entries. Gateway elements inside a Connector are
			// never seen by this loop, because ReadOuterXml consumes the whole Connector element.
			ArrayList gatewayList = new ArrayList();
			
			r = new XmlTextReader(new StringReader(xmlString));
			
			// Both branches can run in one pass: after a Gateway is consumed, the reader may stand
			// on a Connector, and the second if handles it before this test runs again.
			while((r.NodeType == XmlNodeType.Element && (r.Name == "Gateway" || r.Name == "Connector")) || r.Read())
			{				
				if(r.Name == "Gateway")
				{
					// The Gateway element is copied out with ReadOuterXml and parsed by its own
					// reader. The depth walk below therefore starts at the gateway and cannot run
					// past it into later siblings.
					XmlTextReader gw = new XmlTextReader(new StringReader(r.ReadOuterXml()));

					while(gw.Read())
					{
						gateway = new Gateway();

						gateway.gatewayId = gw.GetAttribute("Id");
						gateway.name = gw.GetAttribute("Name");

						// depth is the Gateway element's own depth. The inner loop walks its
						// children until the reader returns to that depth on the closing tag.
						int depth = gw.Depth;

						gw.Read();

						while(gw.Depth != depth)
						{
							if(gw.Name == "Enabled")
							{
								// ReadString leaves the reader on the child's end tag, which the
								// gw.Read() at the loop end steps past. Only the exact text "1"
								// counts as true.
								gateway.enabled = gw.ReadString() == "1";
							}

							if(gw.Name == "SendEnabled")
							{
								gateway.sendEnabled = gw.ReadString() == "1";
							}

							if(gw.Name == "ReceiveEnabled")
							{
								gateway.receiveEnabled = gw.ReadString() == "1";
							}
								
							gw.Read();
						}

						// Added even when no flag elements are present, in which case enabled,
						// sendEnabled and receiveEnabled stay false.
						gatewayList.Add(gateway);
					}
				}

				if(r.Name == "Connector")
				{
					connectorId = r.GetAttribute("Id");

					// ReadOuterXml moves the reader to the node after this element. The loop
					// condition only reads on when that node is not a Gateway or Connector element.
					string content = r.ReadOuterXml();

					if(connectorId == moduleId)
					{
						// Only the matching element is parsed further. Other connectors' XML is
						// read past and discarded.
						connector = GetConnectorConfigurationFromXml(content);
						configuration.connector = connector;
					}								
				}
			}

			r.Close();
			
			// Each connector reference takes the name of the top-level gateway with the same id,
			// and keeps a send or receive right only if that gateway is enabled and allows it too.
			// Example: a reference with Send=1 against a top-level entry with Enabled=1 and
			// SendEnabled=0 ends with sendEnabled false. A reference with no matching entry keeps
			// its own name and flags. Entries sharing an id are applied one after another.
			foreach(Gateway connectorGateway in configuration.connector.gatewayList)
			{
				foreach(Gateway generalGateway in gatewayList)
				{
					if(connectorGateway.gatewayId == generalGateway.gatewayId)
					{
						connectorGateway.name = generalGateway.name;
						connectorGateway.sendEnabled &= generalGateway.enabled && generalGateway.sendEnabled;
						connectorGateway.receiveEnabled &= generalGateway.enabled && generalGateway.receiveEnabled;
					}
				}
			}

			return configuration;
		}

		/// <summary>
		/// Expects the XML of one Connector element. It reads the Name, Type and Id attributes,
		/// then the child elements. Missing children leave the defaults: all flags false, an empty
		/// gateway list and a default ConnectorInfo.
		/// </summary>
		public static Connector GetConnectorConfigurationFromXml(string configuration)
		{
			Connector connector = new Connector();			
			XmlTextReader r;
			Gateway gateway;
			ArrayList gatewayArrayList = new ArrayList();
			
			r = new XmlTextReader(new StringReader(configuration));
			
			while(r.Read())
			{				
				if(r.Name == "Connector")
				{
					connector.name = r.GetAttribute("Name");
					connector.type = r.GetAttribute("Type");
					connector.connectorId = r.GetAttribute("Id");

					// The walk over the connector's children ends when the reader comes back to
					// this depth on the closing Connector tag.
					int depth = r.Depth;

					r.Read();

					while(r.Depth != depth)
					{						
						if(r.Name == "Enabled")
						{
							connector.enabled = r.ReadString() == "1";
						}

						if(r.Name == "SendEnabled")
						{
							connector.sendEnabled = r.ReadString() == "1";
						}

						if(r.Name == "ReceiveEnabled")
						{
							connector.receiveEnabled = r.ReadString() == "1";
						}

						if(r.Name == "GatewayList")
						{
							// A nested depth walk that reads GatewayList's children until the
							// reader returns to the GatewayList depth.
							int gatewayListDepth = r.Depth;

							r.Read();

							while(r.Depth != gatewayListDepth)
							{
								if(r.Name == "Gateway")
								{
									gateway = new Gateway();

									gateway.gatewayId = r.GetAttribute("Id");
									gateway.name = r.GetAttribute("Name");
									// Send and Receive are attributes here, not child elements as
									// they are on top-level Gateway entries.
									gateway.sendEnabled = r.GetAttribute("Send") == "1";
									gateway.receiveEnabled = r.GetAttribute("Receive") == "1";
									
									try
									{
										// A missing attribute passes null to Int64.Parse, which
										// throws, so the catch sets Primary; non-numeric text ends
										// the same way. Enum.ToObject accepts any integer as is.
										gateway.sendUsage = (GatewaySendUsage) Enum.ToObject(typeof(GatewaySendUsage),Int64.Parse(r.GetAttribute("SendUsage")));
									} 
									catch
									{
										gateway.sendUsage = GatewaySendUsage.Primary;
									}

									// A reference with neither send nor receive set never reaches
									// gatewayList. The merge in GetConfigurationFromXml therefore
									// never sees it.
									if(gateway.sendEnabled || gateway.receiveEnabled)
									{
										gatewayArrayList.Add(gateway);
									}

								}

								r.Read();
							}

							// Assigned only when a GatewayList element exists. Otherwise the empty
							// array from the field initializer remains.
							connector.gatewayList = (Gateway[]) gatewayArrayList.ToArray(typeof(Gateway));
						}

						// The settings block may be named ConnectorInfo, as SetConnectorInfoToXml
						// writes it, or SQLConnector. Either way it is handed to
						// GetConnectorInfoFromXml as a separate string.
						if(r.Name == "ConnectorInfo" || r.Name == "SQLConnector")
						{	
							connector.connectorInfo = GetConnectorInfoFromXml(r.ReadOuterXml());										
						}						
						r.Read();						
					}					
				}
			}

			return connector;
		}
		
		/// <summary>
		/// Starts from a default ConnectorInfo and overwrites only the fields whose element
		/// appears. Children are matched by exact element name, so their order is free and unknown
		/// elements are ignored; if a name repeats, the last value wins. The input is expected to
		/// begin with the settings element, as the ReadOuterXml string from
		/// GetConnectorConfigurationFromXml does.
		/// </summary>
		public static ConnectorInfo GetConnectorInfoFromXml(string configuration)
		{
			ConnectorInfo connectorInfo = new ConnectorInfo();			
			XmlTextReader r = new XmlTextReader(new StringReader(configuration));
			
			while(r.Read())
			{				
				if(r.Name == "ConnectorInfo" || r.Name == "SQLConnector")
				{
					int depth = r.Depth;
					
					r.Read();

					while(r.Depth != depth)
					{	
						if(r.Name == "LogCommunicationToFile")
						{
							connectorInfo.logCommunicationToFile = r.ReadString() == "1";
						}

						if(r.Name == "MaximumBatchSize")
						{	
							// Integer fields have no fallback. Content that is not a valid int
							// makes ReadElementContentAsInt throw out of this method, unlike the
							// enum fields below.
							connectorInfo.maximumBatchSize = r.ReadElementContentAsInt();
						}
						
						if(r.Name == "DefaultPriority")
						{							
							connectorInfo.defaultPriority = r.ReadElementContentAsInt();
						}

						if(r.Name == "NumberTemplate")
						{
							connectorInfo.numberTemplate = r.ReadString();
						}

						if(r.Name == "EnableHTTPCallBacks")
						{
							// Defaults to true, so only an absent element keeps it on; a present
							// element with any text other than "1", empty included, sets it false.
							// HandleSchedulingInDatabase and SMSOut.RemoveAfterSend work the same
							// way.
							connectorInfo.enableHttpCallBacks = r.ReadString() == "1";
						}

						if(r.Name == "NumberWhiteList")
						{							
							string whiteList = r.ReadString();
							// Example: "123\n\n456" gives { "123", "456" }, and an empty element
							// gives an empty array.
							connectorInfo.numberWhitelist = whiteList.Split(new char[]{'\n'},StringSplitOptions.RemoveEmptyEntries);							
						}

						if(r.Name == "DatabaseType")
						{
							try
							{
								// Convert.ToInt64 throws on empty or non-numeric text, and the
								// catch restores MicrosoftSQLServer. Any other integer is kept as
								// is.
								connectorInfo.databaseType = (DatabaseType) Enum.ToObject(typeof(DatabaseType),System.Convert.ToInt64(r.ReadString()));
							} 
							catch
							{
								connectorInfo.databaseType = DatabaseType.MicrosoftSQLServer;
							}							
						}

						if(r.Name == "ConnectionString")
						{
							connectorInfo.connectionString = r.ReadString();
						}
						
						if(r.Name == "QueryInterval")
						{
							connectorInfo.databaseCheckInterval = r.ReadElementContentAsInt();
						}

						if(r.Name == "DatabaseUpdateInterval")
						{
							connectorInfo.databaseUpdateInterval = r.ReadElementContentAsInt();
						}

						if(r.Name == "SQLFlavor")
						{							
							try
							{
								// Empty or non-numeric text falls back to Microsoft, which is also
								// the field's initial value.
								connectorInfo.sqlFlavor = (SqlFlavor) Enum.ToObject(typeof(SqlFlavor), System.Convert.ToInt64(r.ReadString()));
							} 
							catch
							{
								connectorInfo.sqlFlavor = SqlFlavor.Microsoft;
							}
						}

						if(r.Name == "DatabaseCharacterset")
						{							
							try
							{
								connectorInfo.databaseCharacterset = (DatabaseCharacterset) Enum.ToObject(typeof(DatabaseCharacterset), System.Convert.ToInt64(r.ReadString()));
							} 
							catch
							{
								connectorInfo.databaseCharacterset = DatabaseCharacterset.Unicode;
							}
						}

						if(r.Name == "SendQueuePauseTreshold")
						{
							// Read as long, unlike the other numeric settings.
							connectorInfo.sendQueuePauseTreshold = r.ReadElementContentAsLong();
						}

						if(r.Name == "MessageInRetryOnError")
						{
							connectorInfo.messageInRetryOnError = r.ReadString() == "1";
						}

						if(r.Name == "MessageLogRetryOnError")
						{
							connectorInfo.messageLogRetryOnError = r.ReadString() == "1";
						}

						if(r.Name == "LockMessageOutTable")
						{
							connectorInfo.lockMessageOutTable = r.ReadString() == "1";
						}	

						if(r.Name == "HandleSchedulingInDatabase")
						{
							connectorInfo.handleSchedulingInDatabase = r.ReadString() == "1";
						}	

						if(r.Name == "SMSIn.Enabled")
						{
							connectorInfo.smsInEnabled = r.ReadString() == "1";
						}

						if(r.Name == "SMSIn.TableName")
						{
							connectorInfo.smsInTableName = r.ReadString();
						}

						if(r.Name == "SMSIn.SendTime")
						{
							connectorInfo.smsInSendTime = r.ReadString();
						}

						if(r.Name == "SMSIn.From")
						{
							connectorInfo.smsInFrom = r.ReadString();
						}

						if(r.Name == "SMSIn.To")
						{
							connectorInfo.smsInTo = r.ReadString();
						}

						if(r.Name == "SMSIn.Text")
						{							
							connectorInfo.smsInText = r.ReadString();
						}
					
						if(r.Name == "SMSIn.Gateway")
						{							
							connectorInfo.smsInGateway = r.ReadString();
						}
						
						if(r.Name == "SMSIn.MessageType")
						{							
							connectorInfo.smsInMessageType = r.ReadString();
						}
						
						if(r.Name == "SMSIn.ReceiveTime")
						{							
							connectorInfo.smsInReceiveTime = r.ReadString();
						}

						if(r.Name == "SMSIn.SMSC")
						{							
							connectorInfo.smsInSmsC = r.ReadString();
						}

						if(r.Name == "SMSIn.PDU")
						{							
							connectorInfo.smsInPdu = r.ReadString();
						}

						if(r.Name == "SMSIn.UserId")
						{							
							connectorInfo.smsInUserId = r.ReadString();
						}
						
						if(r.Name == "SMSIn.MessageParts")
						{							
							connectorInfo.smsInMessageParts = r.ReadString();
						}

						if(r.Name == "SMSOut.Enabled")
						{							
							connectorInfo.smsOutEnabled = r.ReadString() == "1";
						}	

						if(r.Name == "SMSOut.TableName")
						{							
							connectorInfo.smsOutTableName = r.ReadString();
						}	

						if(r.Name == "SMSOut.Index")
						{							
							connectorInfo.smsOutIndex = r.ReadString();
						}	

						if(r.Name == "SMSOut.To")
						{							
							connectorInfo.smsOutTo = r.ReadString();
						}
					
						if(r.Name == "SMSOut.Text")
						{							
							connectorInfo.smsOutText = r.ReadString();
						}					
	
						if(r.Name == "SMSOut.From")
						{							
							connectorInfo.smsOutFrom = r.ReadString();
						}
					
						if(r.Name == "SMSOut.RemoveAfterSend")
						{							
							connectorInfo.smsOutRemoveAfterSend = r.ReadString() == "1";
						}
					
						if(r.Name == "SMSOut.Change")
						{							
							connectorInfo.smsOutChange = r.ReadString();
						}

						if(r.Name == "SMSOut.ChangeTo")
						{							
							connectorInfo.smsOutChangeTo = r.ReadString();
						}
											
						if(r.Name == "SMSOut.Gateway")
						{							
							connectorInfo.smsOutGateway = r.ReadString();
						}
						
						if(r.Name == "SMSOut.MessageType")
						{							
							connectorInfo.smsOutMessageType = r.ReadString();
						}
						
						if(r.Name == "SMSOut.UserId")
						{							
							connectorInfo.smsOutUserId = r.ReadString();
						}

						if(r.Name == "SMSOut.UserInfo")
						{							
							connectorInfo.smsOutUserInfo = r.ReadString();
						}
						
						if(r.Name == "SMSOut.MessageGuid")
						{							
							connectorInfo.smsOutMessageGuid = r.ReadString();
						}

						if(r.Name == "SMSOut.MessageInfo")
						{							
							connectorInfo.smsOutMessageInfo = r.ReadString();
						}
						
						if(r.Name == "SMSOut.Priority")
						{							
							connectorInfo.smsOutPriority = r.ReadString();
						}

						if(r.Name == "SMSOut.Scheduled")
						{							
							connectorInfo.smsOutScheduled = r.ReadString();
						}

						if(r.Name == "SMSOut.ValidityPeriod")
						{							
							connectorInfo.smsOutValidityPeriod = r.ReadString();
						}

						if(r.Name == "SMSOut.TLVList")
						{							
							connectorInfo.smsOutTlvList = r.ReadString();
						}

						if(r.Name == "Log.Enabled")
						{							
							connectorInfo.logEnabled = r.ReadString() == "1";
						}	

						if(r.Name == "Log.TableName")
						{							
							connectorInfo.logTableName = r.ReadString();
						}	

						if(r.Name == "Log.Index")
						{							
							connectorInfo.logIndex = r.ReadString();
						}	
						
						if(r.Name == "Log.SendTime")
						{							
							connectorInfo.logSendTime = r.ReadString();
						}
					
						if(r.Name == "Log.StatusCode")
						{							
							connectorInfo.logStatusCode = r.ReadString();
						}
					
						if(r.Name == "Log.To")
						{							
							connectorInfo.logTo = r.ReadString();
						}
					
						if(r.Name == "Log.Text")
						{							
							connectorInfo.logText = r.ReadString();
						}
						
						if(r.Name == "Log.MessageId")
						{							
							connectorInfo.logMessageId = r.ReadString();
						}

						if(r.Name == "Log.From")
						{							
							connectorInfo.logFrom = r.ReadString();
						}
	
						if(r.Name == "Log.Gateway")
						{							
							connectorInfo.logGateway = r.ReadString();
						}

						if(r.Name == "Log.MessageType")
						{							
							connectorInfo.logMessageType = r.ReadString();
						}

						if(r.Name == "Log.PDU")
						{							
							connectorInfo.logPdu = r.ReadString();
						}
						
						if(r.Name == "Log.StatusText")
						{							
							connectorInfo.logStatusText = r.ReadString();
						}
						
						if(r.Name == "Log.ErrorCode")
						{							
							connectorInfo.logErrorCode = r.ReadString();
						}

						if(r.Name == "Log.ErrorText")
						{							
							connectorInfo.logErrorText = r.ReadString();
						}

						if(r.Name == "Log.ReceiveTime")
						{							
							connectorInfo.logReceiveTime = r.ReadString();
						}

						if(r.Name == "Log.UserId")
						{							
							connectorInfo.logUserId = r.ReadString();
						}
						
						if(r.Name == "Log.UserInfo")
						{							
							connectorInfo.logUserInfo = r.ReadString();
						}
						
						if(r.Name == "Log.MessageGuid")
						{							
							connectorInfo.logMessageGuid = r.ReadString();
						}
						
						if(r.Name == "Log.MessageInfo")
						{							
							connectorInfo.logMessageInfo = r.ReadString();
						}

						if(r.Name == "Log.Accounting")
						{							
							connectorInfo.logAccounting = r.ReadString();
						}	

						if(r.Name == "Log.Connector")
						{							
							connectorInfo.logConnector = r.ReadString();
						}	
						
						if(r.Name == "Log.MessageParts")
						{							
							connectorInfo.logMessageParts = r.ReadString();
						}								
						// Steps past the current child; for text settings this is the end tag that
						// ReadString stopped on.
						r.Read();
					}
				}
				// Moves past the settings element's end tag before the loop test reads on toward
				// the end of input.
				r.Read();
			}

			return connectorInfo;
		}

		/// <summary>
		/// Writes every ConnectorInfo field as a child of a ConnectorInfo root, indented and
		/// without an XML declaration. Booleans are written as "1" or "0", enums as their integer,
		/// numbers with ToString, and strings as they are. These are the encodings
		/// GetConnectorInfoFromXml reads.
		/// </summary>
		public static string SetConnectorInfoToXml(ConnectorInfo configuration)
		{	
			StringWriter configWriter = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(configWriter);
			w.Formatting = System.Xml.Formatting.Indented;

			w.WriteStartElement("ConnectorInfo");
			w.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			w.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			w.WriteElementString("DefaultPriority", configuration.defaultPriority.ToString());
			w.WriteElementString("NumberTemplate", configuration.numberTemplate);
			w.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");

			// The separator is added before every entry except the first. Example: { " 123", "456
			// " } gives "123\n456".
			string whitelist = "";
			foreach(string number in configuration.numberWhitelist)
			{
				if(whitelist != "")
				{
					whitelist += "\n";
				}
				whitelist += number.Trim();
			}

			w.WriteElementString("NumberWhiteList", whitelist);
			// Cast to int so the element holds the number; for example, ODBC is written as "2".
			w.WriteElementString("DatabaseType", ((int)configuration.databaseType).ToString());
			w.WriteElementString("ConnectionString", configuration.connectionString);
			w.WriteElementString("QueryInterval", configuration.databaseCheckInterval.ToString());
			w.WriteElementString("DatabaseUpdateInterval", configuration.databaseUpdateInterval.ToString());
			w.WriteElementString("SQLFlavor", ((int)configuration.sqlFlavor).ToString());
			w.WriteElementString("DatabaseCharacterset", ((int)configuration.databaseCharacterset).ToString());
			w.WriteElementString("SendQueuePauseTreshold", configuration.sendQueuePauseTreshold.ToString());
			w.WriteElementString("MessageInRetryOnError", configuration.messageInRetryOnError ? "1" : "0");
			w.WriteElementString("MessageLogRetryOnError", configuration.messageLogRetryOnError ? "1" : "0");
			w.WriteElementString("LockMessageOutTable", configuration.lockMessageOutTable ? "1" : "0");

			w.WriteElementString("HandleSchedulingInDatabase", configuration.handleSchedulingInDatabase ? "1" : "0");

			w.WriteElementString("SMSIn.Enabled", configuration.smsInEnabled ? "1" : "0");
			w.WriteElementString("SMSIn.TableName",configuration.smsInTableName);
			w.WriteElementString("SMSIn.SendTime", configuration.smsInSendTime);
			w.WriteElementString("SMSIn.From", configuration.smsInFrom);
			w.WriteElementString("SMSIn.To", configuration.smsInTo);
			w.WriteElementString("SMSIn.Text", configuration.smsInText);
			w.WriteElementString("SMSIn.Gateway", configuration.smsInGateway);
			w.WriteElementString("SMSIn.MessageType", configuration.smsInMessageType);
			w.WriteElementString("SMSIn.ReceiveTime", configuration.smsInReceiveTime);
			w.WriteElementString("SMSIn.SMSC", configuration.smsInSmsC);
			w.WriteElementString("SMSIn.PDU", configuration.smsInPdu);
			w.WriteElementString("SMSIn.UserId", configuration.smsInUserId);
			w.WriteElementString("SMSIn.MessageParts", configuration.smsInMessageParts);

			w.WriteElementString("SMSOut.Enabled", configuration.smsOutEnabled ? "1" : "0");
			w.WriteElementString("SMSOut.TableName",configuration.smsOutTableName);
			w.WriteElementString("SMSOut.Index", configuration.smsOutIndex);
			w.WriteElementString("SMSOut.To", configuration.smsOutTo);
			w.WriteElementString("SMSOut.Text", configuration.smsOutText);
			w.WriteElementString("SMSOut.From", configuration.smsOutFrom);
			w.WriteElementString("SMSOut.RemoveAfterSend", configuration.smsOutRemoveAfterSend ? "1" : "0");
			w.WriteElementString("SMSOut.Change", configuration.smsOutChange);
			w.WriteElementString("SMSOut.ChangeTo", configuration.smsOutChangeTo);
			w.WriteElementString("SMSOut.Gateway", configuration.smsOutGateway);
			w.WriteElementString("SMSOut.MessageType", configuration.smsOutMessageType);
			w.WriteElementString("SMSOut.UserId", configuration.smsOutUserId);
			w.WriteElementString("SMSOut.UserInfo", configuration.smsOutUserInfo);
			w.WriteElementString("SMSOut.MessageGuid", configuration.smsOutMessageGuid);
			w.WriteElementString("SMSOut.MessageInfo", configuration.smsOutMessageInfo);
			w.WriteElementString("SMSOut.Priority", configuration.smsOutPriority);
			w.WriteElementString("SMSOut.Scheduled", configuration.smsOutScheduled);
			
			w.WriteElementString("SMSOut.ValidityPeriod", configuration.smsOutValidityPeriod);
			w.WriteElementString("SMSOut.TLVList", configuration.smsOutTlvList);

			w.WriteElementString("Log.Enabled", configuration.logEnabled ? "1" : "0");
			w.WriteElementString("Log.TableName",configuration.logTableName);
			w.WriteElementString("Log.Index", configuration.logIndex);
			w.WriteElementString("Log.SendTime", configuration.logSendTime);
			w.WriteElementString("Log.StatusCode", configuration.logStatusCode);
			w.WriteElementString("Log.To", configuration.logTo);
			w.WriteElementString("Log.Text", configuration.logText);
			w.WriteElementString("Log.MessageType", configuration.logMessageType);
			w.WriteElementString("Log.MessageId", configuration.logMessageId);
			w.WriteElementString("Log.From", configuration.logFrom);
			w.WriteElementString("Log.Gateway", configuration.logGateway);			
			w.WriteElementString("Log.PDU", configuration.logPdu);
			w.WriteElementString("Log.StatusText", configuration.logStatusText);
			w.WriteElementString("Log.ErrorCode", configuration.logErrorCode);
			w.WriteElementString("Log.ErrorText", configuration.logErrorText);
			w.WriteElementString("Log.ReceiveTime", configuration.logReceiveTime);
			w.WriteElementString("Log.UserId", configuration.logUserId);
			w.WriteElementString("Log.UserInfo", configuration.logUserInfo);
			w.WriteElementString("Log.MessageGuid", configuration.logMessageGuid);
			w.WriteElementString("Log.MessageInfo", configuration.logMessageInfo);
			w.WriteElementString("Log.Accounting", configuration.logAccounting);
			w.WriteElementString("Log.Connector", configuration.logConnector);
			w.WriteElementString("Log.MessageParts", configuration.logMessageParts);
			
			w.WriteEndElement();

			w.Close();

			return configWriter.ToString();
		}			

		/// <summary>
		/// Scans every node for the four names at any depth without checking the root, so it
		/// accepts the SQLConnectorStatistics document from SetStatisticsToXml. Absent elements
		/// leave zero counters and DateTime.MinValue. The counters are long fields but are read as
		/// int.
		/// </summary>
		public static ConnectorStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			ConnectorStatistics statistics = new ConnectorStatistics();
			XmlTextReader r = new XmlTextReader(new StringReader(statisticsXmlString));

			while(r.Read())
			{				
				if(r.Name == "StatisticsTime")
				{
					// new DateTime(ticks) rebuilds the value with DateTimeKind.Unspecified; "0"
					// gives DateTime.MinValue.
					statistics.statisticsTime = new DateTime(r.ReadElementContentAsLong());
				}

				if(r.Name == "SentMessages")
				{
					statistics.sentMessages = r.ReadElementContentAsInt();
				}

				if(r.Name == "FailedMessages")
				{
					statistics.failedMessages = r.ReadElementContentAsInt();
				}

				if(r.Name == "ReceivedMessages")
				{
					statistics.receivedMessages = r.ReadElementContentAsInt();
				}
			}

			return statistics;
		}

		/// <summary>
		/// Emits an XML declaration through WriteProcessingInstruction. The root
		/// SQLConnectorStatistics then holds the time as a tick count and the three counters in
		/// decimal.
		/// </summary>
		public static string SetStatisticsToXml(ConnectorStatistics statistics)
		{	
			string result = "";

			StringWriter configWriter = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(configWriter);
			w.Formatting = System.Xml.Formatting.Indented;
			w.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
			w.WriteStartElement("SQLConnectorStatistics");
			w.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			w.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			w.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			w.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());			
			w.WriteEndElement();
			w.Close();

			result = configWriter.ToString();

			return result;
		}

		/// <summary>
		/// Takes StatisticsTime from anywhere in the document. connectorStatus comes from the
		/// Status child of the Connector under ConnectorStatusList whose Id equals connectorId. It
		/// stays empty with no match, and the last Status wins if several match.
		/// </summary>
		public static ServerStatistics GetServerStatisticsFromXml(string connectorId, string xmlString)
		{
			ServerStatistics serverStatistics = new ServerStatistics();
			XmlTextReader r = new XmlTextReader(new StringReader(xmlString));

			while(r.Read())
			{				
				if(r.Name == "StatisticsTime")
				{					
					serverStatistics.statisticsTime = new DateTime(r.ReadElementContentAsLong());					
				}

				if(r.Name == "ConnectorStatusList")
				{
					int depth = r.Depth;

					r.Read();

					while(r.Depth != depth)
					{
						// An empty Connector element has no children and no end tag, so the nested
						// walk is skipped for it.
						if(r.Name == "Connector" && !r.IsEmptyElement)
						{
							string id = r.GetAttribute("Id");

							int connectorDepth = r.Depth;

							r.Read();

							while(r.Depth != connectorDepth)
							{
								// The id test sits inside the walk so that non-matching connectors
								// are still stepped through to their end tag.
								if(r.Name == "Status" && id == connectorId)
								{
									serverStatistics.connectorStatus = r.ReadString();
								}
								r.Read();
							}
						}
						r.Read();
					}
				}
			}

			r.Close();

			return serverStatistics;
		}
	}
}
