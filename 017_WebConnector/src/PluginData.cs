using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace WebConnector
{
/// <summary>
/// Summary description for PluginData.
/// </summary>
	public class PluginData
	{
		/// <summary>
		/// Stored as its integer value by SetConnectorInfoToXml and turned back with Enum.ToObject,
		/// so the member order (Second = 0 through Week = 4) is part of the saved format.
		/// </summary>
		public enum TimePeriod
		{
			Second,
			Minute,
			Hour,
			Day,
			Week
		}

		/// <summary>
		/// Saved as an integer under LogMaintenanceType, so None = 0, Remove = 1 and Limit = 2 must
		/// keep their order; the RemoveLogItems flag can only produce None or Remove.
		/// </summary>
		public enum LogMaintenanceOptions
		{
			None,
			Remove,
			Limit
		}

		/// <summary>
		/// Read from a gateway's SendUsage attribute as an integer; when that attribute is missing
		/// or not a number the parser falls back to Primary rather than None.
		/// </summary>
		public enum GatewaySendUsage
		{
			None,
			Primary,
			Backup
		}

		/// <summary>
		/// Result of GetConfigurationFromXml; when no Connector element matches the module id, the
		/// connector keeps its defaults, including an empty gateway list.
		/// </summary>
		public class Configuration
		{
			public Connector connector = new Connector();
		}

		/// <summary>
		/// Flags default to false and the gateway list to an empty array, so a connector absent
		/// from the XML is disabled and has nothing to iterate.
		/// </summary>
		public class Connector
		{
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			public string connectorId = "";
			public string name = "";
			public string type = "";
			/// <summary>
			/// Filled by GetConnectorConfigurationFromXml with only those gateways whose Send or
			/// Receive attribute is "1"; GetConfigurationFromXml then narrows their flags further.
			/// </summary>
			public Gateway [] gatewayList = new Gateway[0];
			public ConnectorInfo connectorInfo = new ConnectorInfo();
		}

		/// <summary>
		/// Each field holds the value used when its element is missing from the ConnectorInfo XML;
		/// GetConnectorInfoFromXml overwrites only what it finds.
		/// </summary>
		public class ConnectorInfo
		{
			public bool logCommunicationToFile = false;
			public long maximumBatchSize = 500;
			public long defaultApiPriority = 0;
			public long defaultWebAppPriority = 0;
			public string numberTemplate = "";
			public bool enableHttpCallBacks = true;
			public string[] numberWhitelist = new string[0];
			public bool httpServerEnabled = true;
			public int httpServerPort = 9710;
			public bool httpServerApiEnabled = true;
			public bool httpServerApiHttpCallbackUserVerification = false;
			public string httpServerApiOkResponse = "";
			public string httpServerApiErrorResponse = "";
			public bool httpServerGuestEnabled = false;
			public bool httpServerWebAppEnabled = true;
			public bool httpServerUseInternalWebApp = true;
			public bool httpServerUseExternalWebApp = false;
			public string httpServerSslCertificate = "";
			public string httpServerCertificatePassword = "";
			public int httpServerBacklog = 100;
			public string httpServerIpNumber = "";
			public bool saveMessageInToAdminAccount = true;
			public bool saveMessageInToAdminAccountAlways = true;
			public bool sendMessageInToHttpServer = false;
			public bool httpClientUsePostMethod = false;
			public string httpClientUrl = "http://hostname/page.html";
			public string httpClientQueryTemplate = "from=[from]&to=[to]&message=[message-text]";
			public bool httpClientRequireAcceptedResponse = false;
			public string httpClientAcceptedResponse = "";
			public bool httpClientReplyResponse = false;
			public int httpClientMaximumRetries = 3;
			public LogMaintenanceOptions logMaintenanceType = LogMaintenanceOptions.Limit;
			/// <summary>
			/// 184 days, saved and read back as ticks: 184 × 864,000,000,000 = 158,976,000,000,000.
			/// </summary>
			public TimeSpan removeLogItemsTimespan = new TimeSpan(184, 0, 0, 0);
			public bool saveRemovedLogItems = true;
			public int maxInboxRecordsPerUser = 1000;
			public int maxSendLogRecordsPerUser = 1000;
			public bool sendServerCommandEnabled = true;
			public bool removeDuplicateNumbers = true;
			public bool enableUserInboxRules = true;
			public bool messageInReplyToUserEnabled = false;
			public int messageInReplyToUserExpiresNumber = 1;
			public TimePeriod messageInReplyToUserExpiresTimePeriod = TimePeriod.Hour;
			/// <summary>
			/// Derived, not saved: GetConnectorInfoFromXml computes it from the count and period
			/// after parsing, and SetConnectorInfoToXml does not write it. MinValue remains only on
			/// an instance that did not come from that method.
			/// </summary>
			public TimeSpan messageInReplyToUserExpiresTimeSpan = TimeSpan.MinValue;
			public bool usersAllowConcurrentLogins = false;
			public bool usersAdminSendEnabled = true;
			public bool usersAdminBlockUnknownNumbers = false;
			public bool usersAdminBlockUnknownReceivedNumbers = false;
			public bool usersAdminManageUserList = true;
			public bool usersAdminManageCommonContacts = true;
			public bool usersAdminManagePrivateContacts = true;
			public bool usersAdminShowServerStatus = true;
			public bool usersSuperSendEnabled = true;
			public bool usersSuperBlockUnknownNumbers = false;
			public bool usersSuperBlockUnknownReceivedNumbers = false;
			public bool usersSuperManageUserList = false;
			public bool usersSuperManageCommonContacts = true;
			public bool usersSuperManagePrivateContacts = true;
			public bool usersSuperShowServerStatus = true;
			public bool usersUserSendEnabled = true;
			public bool usersUserBlockUnknownNumbers = false;
			public bool usersUserBlockUnknownReceivedNumbers = false;
			public bool usersUserManageUserList = false;
			public bool usersUserManageCommonContacts = false;
			public bool usersUserManagePrivateContacts = true;
			public bool usersUserShowServerStatus = false;
		}

		/// <summary>
		/// Built from two places: the connector's GatewayList entries and the standalone Gateway
		/// elements. The two are merged by gatewayId.
		/// </summary>
		public class Gateway
		{
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			/// <summary>
			/// Set only from the connector's GatewayList; gateways read from standalone Gateway
			/// elements leave it None.
			/// </summary>
			public GatewaySendUsage sendUsage = GatewaySendUsage.None;
			public string gatewayId = "";
			public string name = "";
		}

		/// <summary>
		/// Mirrored by GetStatisticsFromXml and SetStatisticsToXml, with both times saved as tick
		/// counts.
		/// </summary>
		public class ConnectorStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
			public string websiteUrl = "";
			public bool webserverActive = false;
			/// <summary>
			/// Set to the current local time at construction, so a statistics document without
			/// LastDailyMaintenance yields the moment of parsing rather than MinValue.
			/// </summary>
			public DateTime lastDailyMaintenance = DateTime.Now;
		}

		/// <summary>
		/// Holds only the status text of one connector, picked by id in GetServerStatisticsFromXml.
		/// </summary>
		public class ServerStatistics
		{
			public DateTime statisticsTime = DateTime.MinValue;
			public string connectorStatus = "";
		}

		/// <summary>
		/// Both fields stay empty when the XML is missing, unreadable or lacks the elements.
		/// </summary>
		public class UserList
		{
			public string administratorName = "";
			public string administratorPassword = "";
		}

		/// <summary>
		/// All members are static, so instances carry no state.
		/// </summary>
		public PluginData()
		{
		}

		/// <summary>
		/// Returns an XML string containing plugin body
		/// </summary>
		public static string GetManifest()
		{
			// The manifest is built in memory; the Close at the end flushes the writer into the
			// StringWriter before its text is taken. No XML declaration is written, so the result
			// starts at the PluginManifest element.
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			w.Formatting = Formatting.Indented;

			w.WriteStartElement("PluginManifest"); // <PluginManifest ...>
			w.WriteElementString("PluginType", "Connector"); 
			
			w.WriteElementString("PluginName", "WebConnector");
			w.WriteElementString("PluginCategory", "Internet");
			w.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
			w.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));

			// Defaults are written as strings, with flags as "1", the same form the readers
			// compare against.
			w.WriteStartElement("DefaultConfiguration"); // <DefaultConfiguration ...>
			w.WriteElementString("Enabled", "1");
			w.WriteElementString("SendEnabled", "1");
			w.WriteElementString("ReceiveEnabled", "1");
			w.WriteElementString("MaxBatchSize", "1");
			w.WriteEndElement(); // </DefaultConfiguration>

			w.WriteEndElement(); // </PluginManifest>
			w.Close();

			return sw.ToString();
		}

		
		/// <summary>
		/// Returns a Configuration object from an XML string
		/// </summary>
		public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
		{
			Configuration configuration = new Configuration();
			Gateway gateway;
			Connector connector;
			string connectorId;
			// Collects the standalone Gateway elements. They only adjust the gateways listed
			// inside the matched connector and are not returned themselves.
			ArrayList gatewayList = new ArrayList();

			XmlTextReader r = new XmlTextReader(new StringReader(xmlString));
			// With no resolver, the reader does not fetch external entities or DTDs referenced by
			// the string.
			r.XmlResolver = null;

			// ReadOuterXml leaves the reader on the node after the element it consumed, which can
			// already be the next Gateway or Connector start tag. The first half of the condition
			// handles that node without calling Read, which would skip it. Example: with two
			// Gateway elements back to back, the second is handled because the reader already
			// stands on it.
			while((r.NodeType == XmlNodeType.Element && (r.Name == "Gateway" || r.Name == "Connector")) || r.Read())
			{
				// Check for supported <Gateway ...> configuration
				if (r.Name == "Gateway")
				{
					// The gateway is parsed from its own copy of the outer XML, so the inner depth
					// walk cannot run past its end; taking the copy also moves r beyond the
					// element.
					XmlTextReader r1 = new XmlTextReader(new StringReader(r.ReadOuterXml()));
					r1.XmlResolver = null;
					// The fragment holds one element, so the body runs once, after the first Read
					// places r1 on the Gateway start tag; the next Read reaches the end of the
					// fragment and returns false.
					while(r1.Read())
					{
						// GetAttribute returns null for a missing attribute, so gatewayId and name
						// can become null instead of the "" defaults.
						gateway = new Gateway();
						gateway.gatewayId = r1.GetAttribute("Id");
						gateway.name = r1.GetAttribute("Name");

						// Depth walk: the start tag's depth is saved, and nodes are read until the
						// reader is back at that depth, on the matching end tag. Only Enabled,
						// SendEnabled and ReceiveEnabled are used, and each is true only for the
						// exact text "1".
						int startingDepth = r1.Depth;
						r1.Read();
						while(r1.Depth != startingDepth)
						{
							if (r1.Name == "Enabled")
							{
								// ReadString returns the element's text and leaves the reader on
								// its end tag, which the Read at the foot of the loop then steps
								// over.
								gateway.enabled = (r1.ReadString() == "1");
							}
							
							if (r1.Name == "SendEnabled")
							{
								gateway.sendEnabled = (r1.ReadString() == "1");
							}

							if (r1.Name == "ReceiveEnabled")
							{
								gateway.receiveEnabled = (r1.ReadString() == "1");
							}

							r1.Read();
						}

						// Every Gateway element is added whatever its flags, and entries sharing
						// an Id are all kept.
						gatewayList.Add(gateway);
					}
				}

				// Check for supported <Connector ...> configuration
				if (r.Name == "Connector")
				{
					// The Id is read before ReadOuterXml because that call moves the reader off
					// this element.
					connectorId = r.GetAttribute("Id");
					string s = r.ReadOuterXml();
					
					// Check if the connector is the module itself
					if (connectorId == moduleId)
					{
						// Create a new connector configuration
						connector = GetConnectorConfigurationFromXml(s);

						// Save the connector configuration
						configuration.connector = connector;
					}

				}
			}

			r.Close();

			// Match Connector gateways with configuration file gateways
			foreach(Gateway gw1 in configuration.connector.gatewayList)
			{
				// For each gateway of the connector, every standalone Gateway with the same Id is
				// applied in turn. Without a match, the connector's entry keeps its own name and
				// flags.
				foreach(Gateway gw2 in gatewayList)
				{
					// A gateway without an Id attribute has a null id, which equals only another
					// null id.
					if (gw1.gatewayId == gw2.gatewayId)
					{
						// The standalone element's name replaces the one from the connector list.
						// gw1's flags come from the Send and Receive attributes in the
						// GatewayList. Example: Send="1" there, with the Gateway element's Enabled
						// "1" and SendEnabled "0", gives sendEnabled false.
						gw1.name = gw2.name;
						
						// Gateway outbound send is only enabled if the Connector Send, the Gateway and Gateway Send are enabled
						gw1.sendEnabled = (gw1.sendEnabled && gw2.enabled && gw2.sendEnabled);
						
						// Gateway inbound send is only enabled if the Connector Receive, the Gateway and Gateway Receive are enabled
						gw1.receiveEnabled = (gw1.receiveEnabled && gw2.enabled && gw2.receiveEnabled);
					}
				}
			}

			return configuration;
		}

		/// <summary>
		/// Parses one Connector element: its Name, Type and Id attributes, the three flags, the
		/// GatewayList, and the ConnectorInfo block, which goes to GetConnectorInfoFromXml.
		/// Anything not found keeps the Connector defaults.
		/// </summary>
		public static Connector GetConnectorConfigurationFromXml(string configuration)
		{
			Connector connector = new Connector();
			XmlTextReader t;
			Gateway gateway;
			ArrayList gatewayList = new ArrayList();

			t = new XmlTextReader(new StringReader(configuration));
			t.XmlResolver = null;

			while (t.Read())
			{
				// Each Connector start tag met here fills the same object, so a later one
				// overwrites the values of an earlier one.
				if (t.Name == "Connector")
				{
					// Missing attributes give null rather than the "" defaults.
					connector.name = t.GetAttribute("Name");
					connector.type = t.GetAttribute("Type");
					connector.connectorId = t.GetAttribute("Id");

					int startingDepth = t.Depth;
					t.Read();
					while(t.Depth != startingDepth)
					{
						if (t.Name == "Enabled")
						{
							connector.enabled = (t.ReadString() == "1");
						}
						
						if (t.Name == "SendEnabled")
						{
							connector.sendEnabled = (t.ReadString() == "1");
						}

						if (t.Name == "ReceiveEnabled")
						{
							connector.receiveEnabled = (t.ReadString() == "1");
						}

						// GatewayList gets its own saved depth for the walk. The collected
						// gateways accumulate across GatewayList elements, and the array is
						// rebuilt from the whole collection when each one ends.
						if (t.Name == "GatewayList")
						{
							int startingDepth2 = t.Depth;
							t.Read();
							while(t.Depth != startingDepth2)
							{
								if (t.Name == "Gateway")
								{
									// Only the Id, Name, Send, Receive and SendUsage attributes
									// are used; enabled stays false here, and the merge in
									// GetConfigurationFromXml reads the standalone element's
									// enabled flag instead.
									gateway = new Gateway();
									gateway.gatewayId = t.GetAttribute("Id");
									gateway.name = t.GetAttribute("Name");
													
									// A missing Send or Receive attribute gives null, which is not
									// "1", so that direction is false.
									gateway.sendEnabled = (t.GetAttribute("Send") == "1");
									gateway.receiveEnabled = (t.GetAttribute("Receive") == "1");

									try
									{
										// A missing or non-numeric value lands in the catch and
										// gives Primary.
										// Enum.ToObject does not check the range, so out-of-range
										// numbers pass through unchanged.
										gateway.sendUsage = (GatewaySendUsage)Enum.ToObject(typeof(GatewaySendUsage), Int64.Parse(t.GetAttribute("SendUsage")));
									}
									catch
									{
										gateway.sendUsage = GatewaySendUsage.Primary;
									}

									// A gateway with neither direction enabled is dropped.
									// Example: Send="0" Receive="1" is kept for receiving only;
									// Send="0" Receive="0" never reaches the list.
									if (gateway.sendEnabled || gateway.receiveEnabled)
									{
										gatewayList.Add(gateway);
									}
								}

								t.Read();
							}

							// ToArray with the element type gives a typed Gateway array, which is
							// cast to keep the field's type.
							connector.gatewayList = ((Gateway[])(gatewayList.ToArray(typeof(Gateway))));
						}

						if (t.Name == "ConnectorInfo")
						{
							// ReadOuterXml hands the whole ConnectorInfo block to its own parser
							// and moves t past it.
							connector.connectorInfo = GetConnectorInfoFromXml(t.ReadOuterXml());
						}

						t.Read();
					}
				}
			}

			return connector;
		}

		/// <summary>
		/// Reads a ConnectorInfo block element by element into an object that starts from the field
		/// defaults, then derives the reply expiry TimeSpan. Flags are true only for the exact text
		/// "1", strings are taken as written, and unknown elements are ignored.
		/// </summary>
		public static ConnectorInfo GetConnectorInfoFromXml(string configuration)
		{
			ConnectorInfo connectorInfo = new ConnectorInfo();
			XmlTextReader t = new XmlTextReader(new StringReader(configuration));
			t.XmlResolver = null;

			while (t.Read())
			{
				if (t.Name == "ConnectorInfo")
				{
					int startingDepth = t.Depth;
					t.Read();
					// Same depth walk as the other readers; it stops at the ConnectorInfo end tag.
					while(t.Depth != startingDepth)
					{
						if (t.Name == "LogCommunicationToFile")
						{
							connectorInfo.logCommunicationToFile = (t.ReadString() == "1");
						}
                        
						if (t.Name == "MaximumBatchSize")
						{
							// Numeric elements use ReadElementContentAs methods, which raise an
							// exception for content that is not a number of the target type.
							// Nothing here catches it, so it leaves this method.
							connectorInfo.maximumBatchSize = t.ReadElementContentAsLong();
						}

						if (t.Name == "DefaultApiPriority")
						{
							connectorInfo.defaultApiPriority = t.ReadElementContentAsInt();
						}
                        
						if (t.Name == "DefaultWebAppPriority")
						{
							connectorInfo.defaultWebAppPriority = t.ReadElementContentAsInt();
						}
                        
						if (t.Name == "NumberTemplate")
						{
							connectorInfo.numberTemplate = t.ReadString();
						}
                        
						if (t.Name == "EnableHTTPCallBacks")
						{
							connectorInfo.enableHttpCallBacks = (t.ReadString() == "1");
						}
                        
						if (t.Name == "NumberWhiteList")
						{
							string whiteList = t.ReadString();
							// Split on '\n' only, with entries kept untrimmed; blank lines vanish
							// through RemoveEmptyEntries. Example: "123\n\n456" gives "123" and
							// "456". SetConnectorInfoToXml joins with the same separator.
							connectorInfo.numberWhitelist = whiteList.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
						}
						
						if (t.Name == "RemoveLogItems")
						{
							// RemoveLogItems and LogMaintenanceType both set this field, so
							// whichever appears later in the XML wins. SetConnectorInfoToXml
							// writes only LogMaintenanceType.
							connectorInfo.logMaintenanceType = (t.ReadString() == "1") ? LogMaintenanceOptions.Remove : LogMaintenanceOptions.None;
						}

						if (t.Name == "LogMaintenanceType")
						{
							// Convert.ToInt64 throws on empty or non-numeric text, and
							// Enum.ToObject keeps numbers outside 0 to 2 unchanged.
							connectorInfo.logMaintenanceType = (LogMaintenanceOptions)Enum.ToObject(typeof(LogMaintenanceOptions), Convert.ToInt64(t.ReadString()));
						}
						
						if (t.Name == "RemoveLogItemsTimespan")
						{
							try
							{
								// The text is a tick count; if it cannot be converted, the empty
								// catch leaves the 184-day default in place. Example:
								// "864000000000" gives one day.
								connectorInfo.removeLogItemsTimespan = new TimeSpan(Convert.ToInt64(t.ReadString()));
							}
							catch
							{
							}							
						}
						
						if (t.Name == "SaveRemovedLogItems")
						{
							connectorInfo.saveRemovedLogItems = (t.ReadString() == "1") ? true : false;
						}
						
						if (t.Name == "MaxInboxRecordsPerUser")
						{
							connectorInfo.maxInboxRecordsPerUser = t.ReadElementContentAsInt();
						}
						
						if (t.Name == "MaxSendLogRecordsPerUser")
						{
							connectorInfo.maxSendLogRecordsPerUser = t.ReadElementContentAsInt();
						}

						if (t.Name == "SendServerCommandEnabled")
						{
							connectorInfo.sendServerCommandEnabled = (t.ReadString() == "1") ? true : false;
						}

						if (t.Name == "RemoveDuplicateNumbers")
						{
							connectorInfo.removeDuplicateNumbers = (t.ReadString() == "1");
						}
						
						if (t.Name == "HTTPServerAPIOkResponse")
						{
							connectorInfo.httpServerApiOkResponse = t.ReadString();
						}
						
						if (t.Name == "HTTPServerAPIErrorResponse")
						{
							connectorInfo.httpServerApiErrorResponse = t.ReadString();
						}

						if (t.Name == "HTTPServerEnabled")
						{
							connectorInfo.httpServerEnabled = (t.ReadString() == "1");
						}
						
						if (t.Name == "HTTPServerPort")
						{
							connectorInfo.httpServerPort = t.ReadElementContentAsInt();
						}
						
						if (t.Name == "HTTPServerAPIEnabled")
						{
							connectorInfo.httpServerApiEnabled = (t.ReadString() == "1");
						}

						if (t.Name == "HTTPServerAPICallbackUserVerification")
						{
							connectorInfo.httpServerApiHttpCallbackUserVerification = (t.ReadString() == "1");
						}
						
						if (t.Name == "HTTPServerGuestEnabled")
						{
							connectorInfo.httpServerGuestEnabled = (t.ReadString() == "1");
						}

						if (t.Name == "HTTPServerWebAppEnabled")
						{
							connectorInfo.httpServerWebAppEnabled = (t.ReadString() == "1");
						}

						if (t.Name == "HTTPServerUseInternalWebApp")
						{
							connectorInfo.httpServerUseInternalWebApp = (t.ReadString() == "1");
						}

						if (t.Name == "HTTPServerUseExternalWebApp")
						{
							connectorInfo.httpServerUseExternalWebApp = (t.ReadString() == "1");
						}

						if (t.Name == "HTTPServerSslCertificate")
						{
							connectorInfo.httpServerSslCertificate = t.ReadString();
						}
						
						if (t.Name == "HTTPServerCertificatePassword")
						{
							connectorInfo.httpServerCertificatePassword = t.ReadString();
						}

						if (t.Name == "HTTPServerBacklog")
						{
							connectorInfo.httpServerBacklog = t.ReadElementContentAsInt();
						}
						
						if (t.Name == "HTTPServerIpNumber")
						{
							connectorInfo.httpServerIpNumber = t.ReadString();
						}

						if (t.Name == "HttpClientUsePostMethod")
						{
							connectorInfo.httpClientUsePostMethod = (t.ReadString() == "1");
						}
						
						if (t.Name == "HttpClientUrl")
						{
							connectorInfo.httpClientUrl = t.ReadString();
						}
						
						if (t.Name == "HttpClientQueryTemplate")
						{
							connectorInfo.httpClientQueryTemplate = t.ReadString();
						}
						
						if (t.Name == "HttpClientRequireAcceptedResponse")
						{
							connectorInfo.httpClientRequireAcceptedResponse = (t.ReadString() == "1");
						}
						
						if (t.Name == "HttpClientAcceptedResponse")
						{
							connectorInfo.httpClientAcceptedResponse = t.ReadString();
						}
						
						if (t.Name == "HttpClientReplyResponse")
						{
							connectorInfo.httpClientReplyResponse = (t.ReadString() == "1");
						}
						
						if (t.Name == "HttpClientMaximumRetries")
						{
							connectorInfo.httpClientMaximumRetries = t.ReadElementContentAsInt();
						}

						if (t.Name == "SaveMessageInToAdminAccount")
						{
							connectorInfo.saveMessageInToAdminAccount = (t.ReadString() == "1");
						}
							   
						if (t.Name == "SaveMessageInToAdminAccountAlways")
						{
							connectorInfo.saveMessageInToAdminAccountAlways = (t.ReadString() == "1");
						}
                        
						if (t.Name == "EnableUserInboxRules")
						{
							connectorInfo.enableUserInboxRules = (t.ReadString() == "1");
						}
                                            
						if (t.Name == "SendMessageInToHttpServer")
						{
							connectorInfo.sendMessageInToHttpServer = (t.ReadString() == "1");
						}

						if (t.Name == "MessageInReplyToUserEnabled")
						{
							connectorInfo.messageInReplyToUserEnabled = (t.ReadString() == "1");
						}

						if (t.Name == "MessageInReplyToUserExpiresNumber")
						{
							connectorInfo.messageInReplyToUserExpiresNumber = t.ReadElementContentAsInt();
						}

						if (t.Name == "MessageInReplyToUserExpiresTimePeriod")
						{
							// Enum.ToObject does not check the range, so a number other than 0 to
							// 4 is stored and later falls to the default branch of the switch.
							connectorInfo.messageInReplyToUserExpiresTimePeriod = (TimePeriod)Enum.ToObject(typeof(TimePeriod), t.ReadElementContentAsInt());
						}

						if (t.Name == "UsersAllowMultipleLogins")
						{
							// The element name UsersAllowMultipleLogins maps to
							// usersAllowConcurrentLogins, and SetConnectorInfoToXml writes under
							// the same name.
							connectorInfo.usersAllowConcurrentLogins = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminSendEnabled")
						{
							connectorInfo.usersAdminSendEnabled = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminBlockUnknownNumbers")
						{
							connectorInfo.usersAdminBlockUnknownNumbers = (t.ReadString() == "1");
						}

						if (t.Name == "UsersAdminBlockUnknownReceivedNumbers")
						{
							connectorInfo.usersAdminBlockUnknownReceivedNumbers = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminManageUserList")
						{
							connectorInfo.usersAdminManageUserList = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminManageCommonContacts")
						{
							connectorInfo.usersAdminManageCommonContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminManagePrivateContacts")
						{
							connectorInfo.usersAdminManagePrivateContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersAdminShowServerStatus")
						{
							connectorInfo.usersAdminShowServerStatus = (t.ReadString() == "1");
						}

						if (t.Name == "UsersSuperSendEnabled")
						{
							connectorInfo.usersSuperSendEnabled = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersSuperBlockUnknownNumbers")
						{
							connectorInfo.usersSuperBlockUnknownNumbers = (t.ReadString() == "1");
						}

						if (t.Name == "UsersSuperBlockUnknownReceivedNumbers")
						{
							connectorInfo.usersSuperBlockUnknownReceivedNumbers = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersSuperManageUserList")
						{
							connectorInfo.usersSuperManageUserList = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersSuperManageCommonContacts")
						{
							connectorInfo.usersSuperManageCommonContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersSuperManagePrivateContacts")
						{
							connectorInfo.usersSuperManagePrivateContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersSuperShowServerStatus")
						{
							connectorInfo.usersSuperShowServerStatus = (t.ReadString() == "1");
						}

						if (t.Name == "UsersUserSendEnabled")
						{
							connectorInfo.usersUserSendEnabled = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersUserBlockUnknownNumbers")
						{
							connectorInfo.usersUserBlockUnknownNumbers = (t.ReadString() == "1");
						}

						if (t.Name == "UsersUserBlockUnknownReceivedNumbers")
						{
							connectorInfo.usersUserBlockUnknownReceivedNumbers = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersUserManageUserList")
						{
							connectorInfo.usersUserManageUserList = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersUserManageCommonContacts")
						{
							connectorInfo.usersUserManageCommonContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersUserManagePrivateContacts")
						{
							connectorInfo.usersUserManagePrivateContacts = (t.ReadString() == "1");
						}
						
						if (t.Name == "UsersUserShowServerStatus")
						{
							connectorInfo.usersUserShowServerStatus = (t.ReadString() == "1");
						}
						
						t.Read();
					}
				}
			
				t.Read();
			}

			// Calculate expires time
			switch(connectorInfo.messageInReplyToUserExpiresTimePeriod)
			{
				// Runs after parsing whether or not the two elements were present, so the defaults
				// of 1 and Hour give one hour. Example: 3 with Second gives three seconds, and 3
				// with Minute gives three minutes.
				case TimePeriod.Second:
					connectorInfo.messageInReplyToUserExpiresTimeSpan = new TimeSpan(0, 0, connectorInfo.messageInReplyToUserExpiresNumber);
					break;
				case TimePeriod.Minute:
					connectorInfo.messageInReplyToUserExpiresTimeSpan = new TimeSpan(0, connectorInfo.messageInReplyToUserExpiresNumber, 0);
					break;
				case TimePeriod.Day:
					connectorInfo.messageInReplyToUserExpiresTimeSpan = new TimeSpan(connectorInfo.messageInReplyToUserExpiresNumber, 0, 0, 0);
					break;
				case TimePeriod.Week:
					// Weeks use the days constructor with the count times 7; for example, 2 weeks
					// gives 14 days.
					connectorInfo.messageInReplyToUserExpiresTimeSpan = new TimeSpan(connectorInfo.messageInReplyToUserExpiresNumber * 7, 0, 0, 0);
					break;
				// Hour and any out-of-range period both land here and use the hours constructor.
				// Example: 5 with period 9 gives five hours.
				default:
					connectorInfo.messageInReplyToUserExpiresTimeSpan = new TimeSpan(connectorInfo.messageInReplyToUserExpiresNumber, 0, 0);
					break;
			}

			return connectorInfo;
		}

		/// <summary>
		/// Writes each saved ConnectorInfo field as a child of ConnectorInfo under the names
		/// GetConnectorInfoFromXml reads: flags as "1"/"0", enums as integers, the log timespan as
		/// ticks. The derived expiry TimeSpan is left out, because reading recomputes it. No XML
		/// declaration is emitted.
		/// </summary>
		public static string SetConnectorInfoToXml(ConnectorInfo configuration)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			w.Formatting = Formatting.Indented;

			w.WriteStartElement("ConnectorInfo"); // <ConnectorInfo ...>

			w.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			w.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			w.WriteElementString("DefaultApiPriority", configuration.defaultApiPriority.ToString());
			w.WriteElementString("DefaultWebAppPriority", configuration.defaultWebAppPriority.ToString());
			w.WriteElementString("NumberTemplate", configuration.numberTemplate);
			w.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
			// Each whitelist entry is trimmed, and a separator is added only once text exists.
			// Example: " 123 " and "456" give "123\n456". An entry that trims to empty adds
			// nothing of its own, and any blank line it leaves is dropped again by the split on
			// reading.
			string numberWhitelist = "";

			foreach(string whiteNumber in configuration.numberWhitelist)
			{
				if (numberWhitelist != "")
				{
					numberWhitelist += "\n";
				}
				
				numberWhitelist += whiteNumber.Trim();
			}

			w.WriteElementString("NumberWhiteList", numberWhitelist);
			// Cast to int so the enum is saved as its number, which the reader passes back through
			// Enum.ToObject.
			w.WriteElementString("LogMaintenanceType", ((int)(configuration.logMaintenanceType)).ToString());
			// Ticks keep full precision and match the Convert.ToInt64 read.
			w.WriteElementString("RemoveLogItemsTimespan", configuration.removeLogItemsTimespan.Ticks.ToString());
			w.WriteElementString("SaveRemovedLogItems", configuration.saveRemovedLogItems ? "1" : "0");
			w.WriteElementString("MaxInboxRecordsPerUser", configuration.maxInboxRecordsPerUser.ToString());
			w.WriteElementString("MaxSendLogRecordsPerUser", configuration.maxSendLogRecordsPerUser.ToString());
			w.WriteElementString("SendServerCommandEnabled", configuration.sendServerCommandEnabled ? "1" : "0");
			w.WriteElementString("RemoveDuplicateNumbers", configuration.removeDuplicateNumbers ? "1" : "0");
			w.WriteElementString("HTTPServerAPIOkResponse", configuration.httpServerApiOkResponse);
			w.WriteElementString("HTTPServerAPIErrorResponse", configuration.httpServerApiErrorResponse);
			w.WriteElementString("HTTPServerEnabled", configuration.httpServerEnabled ? "1" : "0");
			w.WriteElementString("HTTPServerPort", configuration.httpServerPort.ToString());
			w.WriteElementString("HTTPServerAPIEnabled", configuration.httpServerApiEnabled ? "1" : "0");
			w.WriteElementString("HTTPServerAPICallbackUserVerification", configuration.httpServerApiHttpCallbackUserVerification ? "1" : "0");
			w.WriteElementString("HTTPServerGuestEnabled", configuration.httpServerGuestEnabled ? "1" : "0");
			w.WriteElementString("HTTPServerWebAppEnabled", configuration.httpServerWebAppEnabled ? "1" : "0");
			w.WriteElementString("HTTPServerUseInternalWebApp", configuration.httpServerUseInternalWebApp ? "1" : "0");
			w.WriteElementString("HTTPServerUseExternalWebApp", configuration.httpServerUseExternalWebApp ? "1" : "0");
			w.WriteElementString("HTTPServerSslCertificate", configuration.httpServerSslCertificate);
			w.WriteElementString("HTTPServerCertificatePassword", configuration.httpServerCertificatePassword);
			w.WriteElementString("HTTPServerBacklog", configuration.httpServerBacklog.ToString());
			w.WriteElementString("HTTPServerIpNumber", configuration.httpServerIpNumber);
			w.WriteElementString("HttpClientUsePostMethod", configuration.httpClientUsePostMethod ? "1" : "0");
			w.WriteElementString("HttpClientUrl", configuration.httpClientUrl);
			w.WriteElementString("HttpClientQueryTemplate", configuration.httpClientQueryTemplate);
			w.WriteElementString("HttpClientRequireAcceptedResponse", configuration.httpClientRequireAcceptedResponse ? "1" : "0");
			w.WriteElementString("HttpClientAcceptedResponse", configuration.httpClientAcceptedResponse);
			w.WriteElementString("HttpClientReplyResponse", configuration.httpClientReplyResponse ? "1" : "0");
			w.WriteElementString("HttpClientMaximumRetries", configuration.httpClientMaximumRetries.ToString());
			w.WriteElementString("SaveMessageInToAdminAccount", configuration.saveMessageInToAdminAccount ? "1" : "0");
			w.WriteElementString("SaveMessageInToAdminAccountAlways", configuration.saveMessageInToAdminAccountAlways ? "1" : "0");
			w.WriteElementString("EnableUserInboxRules", configuration.enableUserInboxRules ? "1" : "0");
			w.WriteElementString("SendMessageInToHttpServer", configuration.sendMessageInToHttpServer ? "1" : "0");
			w.WriteElementString("MessageInReplyToUserEnabled", configuration.messageInReplyToUserEnabled ? "1" : "0");
			w.WriteElementString("MessageInReplyToUserExpiresNumber", configuration.messageInReplyToUserExpiresNumber.ToString());
			w.WriteElementString("MessageInReplyToUserExpiresTimePeriod", ((int)(configuration.messageInReplyToUserExpiresTimePeriod)).ToString());
			w.WriteElementString("UsersAllowMultipleLogins", configuration.usersAllowConcurrentLogins ? "1" : "0");
			w.WriteElementString("UsersAdminSendEnabled", configuration.usersAdminSendEnabled ? "1" : "0");
			w.WriteElementString("UsersAdminBlockUnknownNumbers", configuration.usersAdminBlockUnknownNumbers ? "1" : "0");
			w.WriteElementString("UsersAdminBlockUnknownReceivedNumbers", configuration.usersAdminBlockUnknownReceivedNumbers ? "1" : "0");
			w.WriteElementString("UsersAdminManageUserList", configuration.usersAdminManageUserList ? "1" : "0");
			w.WriteElementString("UsersAdminManageCommonContacts", configuration.usersAdminManageCommonContacts ? "1" : "0");
			w.WriteElementString("UsersAdminManagePrivateContacts", configuration.usersAdminManagePrivateContacts ? "1" : "0");
			w.WriteElementString("UsersAdminShowServerStatus", configuration.usersAdminShowServerStatus ? "1" : "0");
			w.WriteElementString("UsersSuperSendEnabled", configuration.usersSuperSendEnabled ? "1" : "0");
			w.WriteElementString("UsersSuperBlockUnknownNumbers", configuration.usersSuperBlockUnknownNumbers ? "1" : "0");
			w.WriteElementString("UsersSuperBlockUnknownReceivedNumbers", configuration.usersSuperBlockUnknownReceivedNumbers ? "1" : "0");
			w.WriteElementString("UsersSuperManageUserList", configuration.usersSuperManageUserList ? "1" : "0");
			w.WriteElementString("UsersSuperManageCommonContacts", configuration.usersSuperManageCommonContacts ? "1" : "0");
			w.WriteElementString("UsersSuperManagePrivateContacts", configuration.usersSuperManagePrivateContacts ? "1" : "0");
			w.WriteElementString("UsersSuperShowServerStatus", configuration.usersSuperShowServerStatus ? "1" : "0");
			w.WriteElementString("UsersUserSendEnabled", configuration.usersUserSendEnabled ? "1" : "0");
			w.WriteElementString("UsersUserBlockUnknownNumbers", configuration.usersUserBlockUnknownNumbers ? "1" : "0");
			w.WriteElementString("UsersUserBlockUnknownReceivedNumbers", configuration.usersUserBlockUnknownReceivedNumbers ? "1" : "0");
			w.WriteElementString("UsersUserManageUserList", configuration.usersUserManageUserList ? "1" : "0");
			w.WriteElementString("UsersUserManageCommonContacts", configuration.usersUserManageCommonContacts ? "1" : "0");
			w.WriteElementString("UsersUserManagePrivateContacts", configuration.usersUserManagePrivateContacts ? "1" : "0");
			w.WriteElementString("UsersUserShowServerStatus", configuration.usersUserShowServerStatus ? "1" : "0");
			w.WriteEndElement(); // </ConnectorInfo>

			// Close flushes the writer so the StringWriter holds the complete element.
			w.Close();

			return sw.ToString();
		}

		/// <summary>
		/// Scans the whole document for the listed names at any depth, so their nesting does not
		/// matter. Missing elements keep the constructor values, including the construction time
		/// for LastDailyMaintenance.
		/// </summary>
		public static ConnectorStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			ConnectorStatistics statistics = new ConnectorStatistics();
			XmlTextReader r = new XmlTextReader(new StringReader(statisticsXmlString));
			r.XmlResolver = null;
			while(r.Read())
			{
				if (r.Name == "StatisticsTime")
				{
					// The text is a tick count passed to DateTime's constructor, so the result's
					// Kind is Unspecified.
					statistics.statisticsTime = new DateTime(r.ReadElementContentAsLong());
				}

				if (r.Name == "SentMessages")
				{
					// Counters are read as int into long fields; text that is not a number in int
					// range raises an exception that leaves the method.
					statistics.sentMessages = r.ReadElementContentAsInt();
				}

				if (r.Name == "FailedMessages")
				{
					statistics.failedMessages = r.ReadElementContentAsInt();
				}

				if (r.Name == "ReceivedMessages")
				{
					statistics.receivedMessages = r.ReadElementContentAsInt();
				}

				if (r.Name == "WebsiteURL")
				{
					statistics.websiteUrl = r.ReadString();
				}

				if (r.Name == "WebserverActive")
				{
					statistics.webserverActive = (r.ReadString() == "1");
				}

				if (r.Name == "LastDailyMaintenance")
				{
					statistics.lastDailyMaintenance = new DateTime(r.ReadElementContentAsLong());
				}
			}

			return statistics;
		}

		/// <summary>
		/// Writes the counterpart of GetStatisticsFromXml under the WebConnectorStatistics root,
		/// with both times as tick counts and the flag as "1"/"0".
		/// </summary>
		public static string SetStatisticsToXml(ConnectorStatistics statistics)
		{
			StringWriter stringWriter;
			XmlTextWriter xmlWriter;

			string statisticsXmlString = "";

			stringWriter = new StringWriter();
			xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			// The XML declaration is written as a processing instruction with fixed version and
			// encoding text, before the root element.
			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteStartElement("WebConnectorStatistics"); // <WebConnectorStatistics ...>

			xmlWriter.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteElementString("WebsiteURL", statistics.websiteUrl);
			xmlWriter.WriteElementString("WebserverActive", statistics.webserverActive ? "1" : "0");
			xmlWriter.WriteElementString("LastDailyMaintenance", statistics.lastDailyMaintenance.Ticks.ToString());
			
			xmlWriter.WriteEndElement(); // </WebConnectorStatistics>
			xmlWriter.Close();
			statisticsXmlString = stringWriter.ToString();

			return statisticsXmlString;
		}

		/// <summary>
		/// Returns the snapshot time and the Status text of the connector whose Id equals
		/// connectorId inside ConnectorStatusList; with no such connector the status stays empty.
		/// </summary>
		public static ServerStatistics GetServerStatisticsFromXml(string connectorId, string xmlString)
		{
			ServerStatistics serverStatistics = new ServerStatistics();
			XmlTextReader t = new XmlTextReader(new StringReader(xmlString));
			t.XmlResolver = null;
			while (t.Read())
			{
				if (t.Name == "StatisticsTime")
				{
					serverStatistics.statisticsTime = new DateTime(t.ReadElementContentAsLong());
				}

				if (t.Name == "ConnectorStatusList")
				{
					int startingDepth = t.Depth;
					t.Read();
					while(t.Depth != startingDepth)
					{
						// An empty Connector element has no children and no end tag, so descending
						// into it would leave the depth walk waiting for an end tag that never
						// comes; such elements are stepped over.
						if (t.Name == "Connector" && !t.IsEmptyElement)
						{
							// The Id is captured on the start tag, because its attributes cannot
							// be read once the reader moves to the children.
							string connectorXmlTemp = t.GetAttribute("Id");
							int startingDepth2 = t.Depth;
							t.Read();
							while(t.Depth != startingDepth2)
							{
								// Status elements of other connectors are read past without being
								// stored. If the matching connector has several Status elements,
								// the last one wins.
								if ((t.Name == "Status") && (connectorXmlTemp == connectorId))
								{
									serverStatistics.connectorStatus = t.ReadString();
								}

								t.Read();
							}

						}

						t.Read();
					}
				}
			}

			t.Close();
			return serverStatistics;
		}

		/// <summary>
		/// Reads AdministratorName and AdministratorPassword from anywhere in the document; a later
		/// occurrence of either element overwrites an earlier one.
		/// </summary>
		public static UserList GetUserListFromXml(string xmlString)
		{
			UserList userList = new UserList();

			XmlTextReader t;

			// Any failure, including a null string or malformed XML, is swallowed, and the method
			// returns whatever fields were filled before it, empty strings otherwise.
			try
			{
				t = new XmlTextReader(new StringReader(xmlString));
				t.XmlResolver = null;

				while (t.Read())
				{
					if (t.Name == "AdministratorName")
					{
						userList.administratorName = t.ReadString();
					}
					if (t.Name == "AdministratorPassword")
					{
						userList.administratorPassword = t.ReadString();
					}
				}

				t.Close();
			}
			catch
			{
			}

			return userList;
		}
	}
}
