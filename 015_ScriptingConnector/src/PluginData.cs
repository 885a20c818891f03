/*
 * Converts between XML text and the plugin's settings and counters: a fixed manifest, a Connector
 * with its nested ConnectorInfo, ConnectorStatistics, and one connector's status taken from server
 * statistics. The readers scan with XmlTextReader and match elements by name. A field whose
 * element is absent keeps its initializer. A flag is true only for "1", and numbers go through
 * Convert.ToInt64, which throws on non-numeric text. SetConnectorInfoToXml writes the same element
 * names and encodings that GetConnectorInfoFromXml reads back. Every method is static and no state
 * is kept between calls.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace ScriptingConnector
{
	/// <summary>
	/// Manifest, connector configuration and statistics as XML.
	/// </summary>
	public class PluginData
	{
		/// <summary>
		/// Builds the fixed manifest: the plugin's identity, two texts from Resources, and a
		/// DefaultConfiguration whose four values are all "1". Unlike SetStatisticsToXml, it writes
		/// no XML declaration.
		/// </summary>
		public static string GetManifest()
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("PluginManifest");
			xmlWriter.WriteElementString("PluginType", "Connector");
			xmlWriter.WriteElementString("PluginName", "ScriptingConnector");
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
			xmlWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Parses a Connector element: its flags and its ConnectorInfo.
		/// </summary>
		public static Connector GetConnectorConfigurationFromXml(string configuration)
		{
			// Fields not found in the text keep their initializers: flags false, id and name "",
			// and a default ConnectorInfo.
			Connector connector = new Connector();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));
			// With no resolver, external DTDs and entities named in the text are not fetched.
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				// This matches a Connector element at any depth. If the text holds several, each
				// one overwrites the fields it carries, so the last one wins for those fields.
				if (xmlReader.Name == "Connector")
				{
					// GetAttribute returns null for a missing attribute, so name and id can end up
					// null rather than "".
					connector.name = xmlReader.GetAttribute("Name");
					connector.connectorId = xmlReader.GetAttribute("Id");

					// Children sit one level deeper, and the loop ends when the reader is back at
					// this depth, on the Connector end tag.
					int depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "Enabled")
						{
							// Only the exact text "1" gives true, so "true", "0" or blank all give
							// false. ReadString leaves the reader on the end tag, and the Read at
							// the loop's foot steps over it.
							connector.enabled = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "SendEnabled")
						{
							connector.sendEnabled = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "ReceiveEnabled")
						{
							connector.receiveEnabled = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "ConnectorInfo")
						{
							// The ConnectorInfo subtree is passed as text to
							// GetConnectorInfoFromXml, which reads it with a fresh reader.
							// ReadOuterXml also moves this reader past that subtree.
							connector.connectorInfo = GetConnectorInfoFromXml(xmlReader.ReadOuterXml());
						}
						xmlReader.Read();
					}
				}
			}

			return connector;
		}

		public static ConnectorInfo GetConnectorInfoFromXml(string configuration)
		{
			ConnectorInfo connectorInfo = new ConnectorInfo();
			ArrayList referenceList = new ArrayList();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(configuration));
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "ConnectorInfo")
				{
					int depth = xmlReader.Depth;
					xmlReader.Read();
					while (xmlReader.Depth != depth)
					{
						if (xmlReader.Name == "LogCommunicationToFile")
						{
							connectorInfo.logCommunicationToFile = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "MaximumBatchSize")
						{
							// Empty or non-numeric text makes Convert.ToInt64 throw
							// FormatException, and text beyond the long range throws
							// OverflowException. Neither is caught here.
							connectorInfo.maximumBatchSize = Convert.ToInt64(xmlReader.ReadString());
						}
						if (xmlReader.Name == "ScriptLanguage")
						{
							// The stored value is the enum ordinal, so "1" gives VisualBasic. A
							// number with no named member, such as 5, still converts, and the
							// dialog and status panel then treat it as C#.
							connectorInfo.scriptLanguage = (ScriptLanguage)Enum.ToObject(typeof(ScriptLanguage), Convert.ToInt64(xmlReader.ReadString()));
						}
						if (xmlReader.Name == "ScriptName")
						{
							connectorInfo.scriptName = xmlReader.ReadString();
						}
						if (xmlReader.Name == "AssemblyReference")
						{
							referenceList.Add(xmlReader.ReadString());
						}
						if (xmlReader.Name == "EnableHTTPCallBacks")
						{
							connectorInfo.enableHttpCallBacks = (xmlReader.ReadString() == "1");
						}
						if (xmlReader.Name == "DefaultPriority")
						{
							connectorInfo.defaultPriority = Convert.ToInt64(xmlReader.ReadString());
						}
						if (xmlReader.Name == "NumberWhiteList")
						{
							// One number a line; empty lines are dropped.
							connectorInfo.numberWhitelist = xmlReader.ReadString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						}
						xmlReader.Read();
					}
				}
			}

			// The array is replaced even when nothing was collected, so the result holds an empty
			// array, never null.
			connectorInfo.referenceList = (string[])referenceList.ToArray(typeof(string));
			return connectorInfo;
		}

		/// <summary>
		/// Booleans are written as "1" or "0", and ScriptLanguage as its ordinal, e.g. VisualBasic
		/// as "1", which is how GetConnectorInfoFromXml maps them back.
		/// </summary>
		public static string SetConnectorInfoToXml(ConnectorInfo configuration)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.WriteStartElement("ConnectorInfo");
			xmlWriter.WriteElementString("LogCommunicationToFile", configuration.logCommunicationToFile ? "1" : "0");
			xmlWriter.WriteElementString("MaximumBatchSize", configuration.maximumBatchSize.ToString());
			xmlWriter.WriteElementString("ScriptLanguage", ((int)configuration.scriptLanguage).ToString());
			xmlWriter.WriteElementString("ScriptName", configuration.scriptName);
			foreach (string reference in configuration.referenceList)
			{
				xmlWriter.WriteElementString("AssemblyReference", reference);
			}
			xmlWriter.WriteElementString("EnableHTTPCallBacks", configuration.enableHttpCallBacks ? "1" : "0");
			xmlWriter.WriteElementString("DefaultPriority", configuration.defaultPriority.ToString());
			// The join uses "\n", the separator GetConnectorInfoFromXml splits on. ["123", "456"]
			// becomes "123\n456", and any blank entries are dropped when it is read back.
			xmlWriter.WriteElementString("NumberWhiteList", string.Join("\n", configuration.numberWhitelist));
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Searches the whole text for the three counter names at any depth, without checking the
		/// root element. A missing counter stays 0, and a repeated one keeps its last value.
		/// </summary>
		public static ConnectorStatistics GetStatisticsFromXml(string statisticsXmlString)
		{
			ConnectorStatistics statistics = new ConnectorStatistics();

			XmlTextReader xmlReader = new XmlTextReader(new StringReader(statisticsXmlString));
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.Name == "SentMessages")
				{
					statistics.sentMessages = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "FailedMessages")
				{
					statistics.failedMessages = Convert.ToInt64(xmlReader.ReadString());
				}
				if (xmlReader.Name == "ReceivedMessages")
				{
					statistics.receivedMessages = Convert.ToInt64(xmlReader.ReadString());
				}
			}

			return statistics;
		}

		public static string SetStatisticsToXml(ConnectorStatistics statistics)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			xmlWriter.Formatting = Formatting.Indented;

			// The declaration is written as a processing instruction naming UTF-8, before the root
			// element as XML requires.
			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlWriter.WriteStartElement("ScriptingConnectorStatistics");
			xmlWriter.WriteElementString("SentMessages", statistics.sentMessages.ToString());
			xmlWriter.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
			xmlWriter.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// The connector's status text from the server statistics; empty when the id is not listed.
		/// </summary>
		public static string GetConnectorStatusFromXml(string connectorId, string xmlString)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(xmlString);
			// The first listed Connector that has this Id and a Status child wins. A matching
			// entry without Status is passed over and the search continues.
			foreach (XmlElement connector in document.SelectNodes("//ConnectorStatusList/Connector"))
			{
				if (connector.GetAttribute("Id") == connectorId && connector["Status"] != null)
				{
					return connector["Status"].InnerText;
				}
			}
			return "";
		}

		/// <summary>
		/// Available scripting languages; the XML stores their ordinals.
		/// </summary>
		public enum ScriptLanguage
		{
			/// <summary>
			/// Ordinal 0 is also the value of a ConnectorInfo that read no ScriptLanguage element,
			/// since that field has no initializer.
			/// </summary>
			CSharp,
			VisualBasic
		}

		public class Connector
		{
			public bool enabled = false;
			public bool sendEnabled = false;
			public bool receiveEnabled = false;
			public string connectorId = "";
			public string name = "";
			/// <summary>
			/// Parsing always assigns a non-null ConnectorInfo here, so callers can read
			/// connectorInfo even when the XML had no ConnectorInfo element.
			/// </summary>
			public ConnectorInfo connectorInfo = new ConnectorInfo();
		}

		public class ConnectorInfo
		{
			public bool logCommunicationToFile = false;
			public long maximumBatchSize = 20;
			public ScriptLanguage scriptLanguage;
			/// <summary>
			/// The dialog stores and loads the script in the connector's database under this name.
			/// </summary>
			public string scriptName = "Main";
			public string[] referenceList = new string[0];
			public bool enableHttpCallBacks = true;
			/// <summary>
			/// 0 keeps the priority the script gives each message.
			/// </summary>
			public long defaultPriority = 0;
			public string[] numberWhitelist = new string[0];
		}

		public class ConnectorStatistics
		{
			public long sentMessages = 0;
			public long failedMessages = 0;
			public long receivedMessages = 0;
		}
	}
}
