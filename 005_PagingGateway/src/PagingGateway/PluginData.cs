using System;
using System.Collections;
using System.IO;
using System.Xml;
using Weldador;

namespace PagingGateway
{
    public class PluginData
    {
        public enum PagingProtocol
        {
            UCPOverModem = 0,
            PageNet = UCPOverModem,
            TAPOverModem = 1,
            UCPOverInternet = 2,
            SMTPOverInternet = 3,
            SNPPOverInternet = 4,
            WCTPOverInternet = 5,
            ModemCommand = 6,
            TAPOverSerial = 7,
            TAPOverInternet = 8,
            UCPOverSerial = 9,
        }
        public enum PagingCharset
        {
            PagingNumeric = 0,
            Numeric = PagingNumeric,
            StandardGSM = PagingNumeric,
            PagingAlphanumeric = 1,
            SmsDefault = 2,
            TAPWithControlCodes = 3,
            Unicode = 4,
            Ermes = 5,
        }
        public enum TimePeriod
        {
            Second = 0,
            Minute = 1,
            Hour = 2,
            Day = 3
        }
        [Flags]
        public enum SSLProtocolFlags
        {
            TLS12 = 1,
            TLS11 = 2,
            TLS10 = 4,
            SSL3 = 8,
            SSL2 = 16,
        };
        public enum GatewaySendUsage
        {
            None = 0,
            Primary = 1,
            Backup = 2
        }
        public class Configuration
        {
            public Gateway gateway = new Gateway();
            public Connector[] connectorList = new Connector[0];
        }
        public class Gateway
        {
            public bool enabled;
            public bool sendEnabled;
            public bool receiveEnabled;
            public string gatewayId = "";
            public string name = "";
            public string type = "";
            public GatewayInfo gatewayInfo = new GatewayInfo();
        }
        public class PagingServiceInfo
        {
            public string name = "New service";
            public string messageType = "paging.new";
            public PagingProtocol protocol = PagingProtocol.TAPOverModem;
            public string accessNumber = "";
            public int accessNumberPort = 25;
            public string userId = "";
            public string password = "";
            public string securityCode = "";
            public PagingCharset characterset = PagingCharset.PagingAlphanumeric;
            public int messageLength = 160;
            public int maximumBatch = 10;
            public string modemInitialization = "AT+MS=V22,0";
            public string baudrate = "115200,n,8,1";
            public bool defaultService;
            public string numberTemplate = "";
            public string wctpDtd = Resources.GetString("WCTP.DTD");
            public bool smtpClientSsl = false;
            public bool smtpClientStartTls = false;
            public string smtpFromAddressTemplate = Resources.GetString("SMTP.FromAddressTemplate");
            public string smtpFromNameTemplate = Resources.GetString("SMTP.FromNameTemplate");
            public string smtpSubjectTemplate = Resources.GetString("SMTP.SubjectTemplate");
            public string smtpMessageTemplate = Resources.GetString("SMTP.MessageTemplate");
            public string dateFormat = "d";
            public string timeFormat = "T";
            public SSLProtocolFlags sslProtocols = SSLProtocolFlags.TLS12 | SSLProtocolFlags.TLS11 | SSLProtocolFlags.TLS10 | SSLProtocolFlags.SSL3 | SSLProtocolFlags.SSL2;
        }
        public class GatewayInfo
        {
            public string comPort = "";
            public string modemReset = "AT&F";
            public string modemInitialization = "ATE0L0M1Q0V1X4S0=0";
            public ArrayList serviceList = new ArrayList();
            public bool logCommunicationToFile = false;
            public bool allowFrom = false;
            public string quietHours = "";
            public bool enableHttpCallBacks = true;
        }
        public class Connector
        {
            public override string ToString()
            {
                return this.Name;
            }

            public string Name = "";
            public string connectorId = "";
            public bool sendEnabled = false;
            public bool receiveEnabled = false;
            public GatewaySendUsage sendUsage;
        }
        public class GatewayStatistics
        {
            public long sentMessages = 0;
            public long failedMessages = 0;
            public long receivedMessages = 0;
            public DateTime statisticsTime = DateTime.MinValue;
        }
        public class ServerStatistics
        {
            public bool active = false;
            public DateTime statisticsTime = DateTime.MinValue;
            public string gatewayStatus = "";
        }

        public static string GetManifest()
        {
            StringWriter sw = new StringWriter();

            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement("PluginManifest");

            writer.WriteElementString("PluginType", "Gateway");
            writer.WriteElementString("PluginName", "PagingGateway");
            writer.WriteElementString("PluginCategory", "Not Functional");
            writer.WriteElementString("PluginDescription", Resources.GetString("Manifest.Description"));
            writer.WriteElementString("PluginLongDescription", Resources.GetString("Manifest.LongDescription"));

            writer.WriteStartElement("DefaultConfiguration");
            // Enabled
            writer.WriteElementString("Enabled", "1");
            // Send
            writer.WriteElementString("SendEnabled", "1");
            // Receive
            writer.WriteElementString("ReceiveEnabled", "0");

            writer.WriteElementString("MaxBatchSize", "1");

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Close();

            return sw.ToString();
        }

        public static Configuration GetConfigurationFromXml(string moduleId, string xmlString)
        {
            Configuration configuration = new Configuration();
            string gatewayId;
            string connectorName;
            string connectorId;
            bool enabled = false;
            bool sendEnabled = false;
            bool receiveEnabled = false;
            Gateway temp_gateway;
            Connector temp_connector;
            ArrayList connectorList = new ArrayList();
            XmlTextReader reader = new XmlTextReader(new StringReader(xmlString));

            while ((reader.NodeType == XmlNodeType.Element && reader.Name == "Gateway") || reader.Read())
            {
                if (reader.Name == "Gateway")
                {
                    gatewayId = reader.GetAttribute("Id");
                    string gatewayXml = reader.ReadOuterXml();
                    if (gatewayId == moduleId)
                    {
                        temp_gateway = GetGatewayConfigurationFromXml(gatewayXml);
                        configuration.gateway = temp_gateway;
                    }
                }
                if (reader.Name == "Connector")
                {
                    connectorName = reader.GetAttribute("Name");
                    connectorId = reader.GetAttribute("Id");

                    int depth = reader.Depth;
                    reader.Read();
                    while (reader.Depth != depth)
                    {
                        if (reader.Name == "Enabled")
                        {
                            enabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "SendEnabled")
                        {
                            sendEnabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "ReceiveEnabled")
                        {
                            receiveEnabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "GatewayList")
                        {
                            int depth2 = reader.Depth;
                            reader.Read();
                            while (reader.Depth != depth2)
                            {
                                if (reader.Name == "Gateway")
                                {
                                    gatewayId = reader.GetAttribute("Id");
                                    if (gatewayId == moduleId)
                                    {
                                        temp_connector = new Connector();
                                        temp_connector.Name = connectorName;
                                        temp_connector.connectorId = connectorId;
                                        temp_connector.sendEnabled = (reader.GetAttribute("Send") == "1");
                                        temp_connector.receiveEnabled = (reader.GetAttribute("Receive") == "1");
                                        try
                                        {
                                            temp_connector.sendUsage = (PluginData.GatewaySendUsage)Enum.ToObject(typeof(PluginData.GatewaySendUsage), Int64.Parse(reader.GetAttribute("SendUsage")));
                                        }
                                        catch
                                        {
                                            temp_connector.sendUsage = PluginData.GatewaySendUsage.Primary;
                                        }
                                        if (temp_connector.sendEnabled || temp_connector.receiveEnabled)
                                        {
                                            if (!temp_connector.sendEnabled || !enabled)
                                            {
                                                temp_connector.sendEnabled = false;
                                            }
                                            else
                                            {
                                                temp_connector.sendEnabled = sendEnabled;
                                            }
                                            if (!temp_connector.receiveEnabled || !enabled)
                                            {
                                                temp_connector.receiveEnabled = false;
                                            }
                                            else
                                            {
                                                temp_connector.receiveEnabled = receiveEnabled;
                                            }
                                            connectorList.Add(temp_connector);
                                        }
                                    }
                                }
                                reader.Read();
                            }
                            configuration.connectorList = (Connector[])connectorList.ToArray(typeof(Connector));
                        }
                        reader.Read();
                    }
                }
            }

            reader.Close();

            return configuration;
        }
        public static Gateway GetGatewayConfigurationFromXml(string configuration)
        {
            Gateway gateway = new Gateway();
            XmlTextReader reader = new XmlTextReader(new StringReader(configuration));
            while (reader.Read())
            {
                if (reader.Name == "Gateway")
                {
                    gateway.name = reader.GetAttribute("Name");
                    gateway.type = reader.GetAttribute("Type");
                    gateway.gatewayId = reader.GetAttribute("Id");
                    int depth = reader.Depth;
                    reader.Read();
                    while (reader.Depth != depth)
                    {
                        if (reader.Name == "Enabled")
                        {
                            gateway.enabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "SendEnabled")
                        {
                            gateway.sendEnabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "ReceiveEnabled")
                        {
                            gateway.receiveEnabled = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "GatewayInfo")
                        {
                            gateway.gatewayInfo = GetGatewayInfoFromXml(reader.ReadOuterXml());
                        }
                        reader.Read();
                    }
                }
            }

            return gateway;
        }
        public static GatewayInfo GetGatewayInfoFromXml(string configuration)
        {
            GatewayInfo gatewayInfo = new GatewayInfo();
            XmlTextReader reader = new XmlTextReader(new StringReader(configuration));
            while (reader.Read())
            {
                if (reader.Name == "GatewayInfo" || reader.Name == "PagingGateway")
                {
                    int depth = reader.Depth;
                    reader.Read();
                    while (reader.Depth != depth)
                    {
                        if (reader.Name == "COMPort")
                        {
                            gatewayInfo.comPort = reader.ReadString();
                        }
                        if (reader.Name == "ModemReset")
                        {
                            gatewayInfo.modemReset = reader.ReadString();
                        }
                        if (reader.Name == "ModemInitialization")
                        {
                            gatewayInfo.modemInitialization = reader.ReadString();
                        }
                        if (reader.Name == "AllowFrom")
                        {
                            gatewayInfo.allowFrom = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "PagingService")
                        {
                            int depth2 = reader.Depth;
                            reader.Read();
                            PagingServiceInfo serviceInfo = new PagingServiceInfo();
                            while (reader.Depth != depth2)
                            {
                                if (reader.Name == "Name")
                                {
                                    serviceInfo.name = reader.ReadString();
                                }
                                if (reader.Name == "MessageType")
                                {
                                    serviceInfo.messageType = reader.ReadString();
                                }
                                if (reader.Name == "Protocol")
                                {
                                    serviceInfo.protocol = (PagingProtocol)Enum.ToObject(typeof(PagingProtocol), Convert.ToInt64(reader.ReadString()));
                                }
                                if (reader.Name == "AccessNumber")
                                {
                                    serviceInfo.accessNumber = reader.ReadString();
                                }
                                if (reader.Name == "AccessNumberPort")
                                {
                                    serviceInfo.accessNumberPort = reader.ReadElementContentAsInt();
                                }
                                if (reader.Name == "UserId")
                                {
                                    serviceInfo.userId = reader.ReadString();
                                }
                                if (reader.Name == "Password")
                                {
                                    serviceInfo.password = reader.ReadString();
                                }
                                if (reader.Name == "SecurityCode")
                                {
                                    serviceInfo.securityCode = reader.ReadString();
                                }
                                if (reader.Name == "CharacterSet")
                                {
                                    serviceInfo.characterset = (PagingCharset)Enum.ToObject(typeof(PagingCharset), Convert.ToInt64(reader.ReadString()));
                                }
                                if (reader.Name == "MessageLength")
                                {
                                    serviceInfo.messageLength = reader.ReadElementContentAsInt();
                                }
                                if (reader.Name == "MaximumBatch")
                                {
                                    serviceInfo.maximumBatch = reader.ReadElementContentAsInt();
                                }
                                if (reader.Name == "ModemInitialization")
                                {
                                    serviceInfo.modemInitialization = reader.ReadString();
                                }
                                if (reader.Name == "Baudrate")
                                {
                                    serviceInfo.baudrate = reader.ReadString();
                                }
                                if (reader.Name == "DefaultService")
                                {
                                    serviceInfo.defaultService = (reader.ReadString() == "1");
                                }
                                if (reader.Name == "NumberTemplate")
                                {
                                    serviceInfo.numberTemplate = reader.ReadString();
                                }
                                if (reader.Name == "WCTPDTD")
                                {
                                    serviceInfo.wctpDtd = reader.ReadString();
                                }
                                if (reader.Name == "SMTPClientSSL")
                                {
                                    serviceInfo.smtpClientSsl = (reader.ReadString() == "1");
                                }
                                if (reader.Name == "SMTPClientStartTLS")
                                {
                                    serviceInfo.smtpClientStartTls = (reader.ReadString() == "1");
                                }
                                if (reader.Name == "SMTPFromAddressTemplate")
                                {
                                    serviceInfo.smtpFromAddressTemplate = reader.ReadString();
                                }
                                if (reader.Name == "SMTPFromNameTemplate")
                                {
                                    serviceInfo.smtpFromNameTemplate = reader.ReadString();
                                }
                                if (reader.Name == "SMTPSubjectTemplate")
                                {
                                    serviceInfo.smtpSubjectTemplate = reader.ReadString();
                                }
                                if (reader.Name == "SMTPMessageTemplate")
                                {
                                    serviceInfo.smtpMessageTemplate = reader.ReadString();
                                }
                                reader.Read();
                            }
                            gatewayInfo.serviceList.Add(serviceInfo);
                        }
                        if (reader.Name == "LogCommunicationToFile")
                        {
                            gatewayInfo.logCommunicationToFile = (reader.ReadString() == "1");
                        }
                        if (reader.Name == "QuietHours")
                        {
                            gatewayInfo.quietHours = reader.ReadString();
                        }
                        if (reader.Name == "EnableHTTPCallBacks")
                        {
                            gatewayInfo.enableHttpCallBacks = (reader.ReadString() == "1");
                        }
                        reader.Read();
                    }
                }
                reader.Read();
            }

            return gatewayInfo;
        }
        public static string SetGatewayInfoToXml(GatewayInfo configuration)
        {
            StringWriter sw = new StringWriter();

            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement("GatewayInfo");
            writer.WriteElementString("COMPort", configuration.comPort);
            writer.WriteElementString("ModemReset", configuration.modemReset);
            writer.WriteElementString("ModemInitialization", configuration.modemInitialization);
            writer.WriteElementString("AllowFrom", (configuration.allowFrom ? "1" : "0"));
            foreach (PagingServiceInfo serviceInfo in configuration.serviceList)
            {
                writer.WriteStartElement("PagingService");
                writer.WriteElementString("Name", serviceInfo.name);
                writer.WriteElementString("MessageType", serviceInfo.messageType);
                writer.WriteElementString("Protocol", ((int)serviceInfo.protocol).ToString());
                writer.WriteElementString("AccessNumber", serviceInfo.accessNumber);
                writer.WriteElementString("AccessNumberPort", serviceInfo.accessNumberPort.ToString());
                writer.WriteElementString("UserId", serviceInfo.userId);
                writer.WriteElementString("Password", serviceInfo.password);
                writer.WriteElementString("SecurityCode", serviceInfo.securityCode);
                writer.WriteElementString("CharacterSet", ((int)serviceInfo.characterset).ToString());
                writer.WriteElementString("MessageLength", serviceInfo.messageLength.ToString());
                writer.WriteElementString("MaximumBatch", serviceInfo.maximumBatch.ToString());
                writer.WriteElementString("ModemInitialization", serviceInfo.modemInitialization);
                writer.WriteElementString("Baudrate", serviceInfo.baudrate);
                writer.WriteElementString("DefaultService", (serviceInfo.defaultService ? "1" : "0"));
                writer.WriteElementString("NumberTemplate", serviceInfo.numberTemplate);
                writer.WriteElementString("WCTPDTD", serviceInfo.wctpDtd);
                writer.WriteElementString("SMTPClientSSL", (serviceInfo.smtpClientSsl ? "1" : "0"));
                writer.WriteElementString("SMTPClientStartTLS", (serviceInfo.smtpClientStartTls ? "1" : "0"));
                writer.WriteElementString("SMTPFromAddressTemplate", serviceInfo.smtpFromAddressTemplate);
                writer.WriteElementString("SMTPFromNameTemplate", serviceInfo.smtpFromNameTemplate);
                writer.WriteElementString("SMTPSubjectTemplate", serviceInfo.smtpSubjectTemplate);
                writer.WriteElementString("SMTPMessageTemplate", serviceInfo.smtpMessageTemplate);
                writer.WriteEndElement();
            }
            writer.WriteElementString("LogCommunicationToFile", (configuration.logCommunicationToFile ? "1" : "0"));
            writer.WriteElementString("QuietHours", configuration.quietHours);
            writer.WriteElementString("EnableHTTPCallBacks", (configuration.enableHttpCallBacks ? "1" : "0"));
            writer.WriteEndElement();

            writer.Close();

            return sw.ToString();
        }
        public static GatewayStatistics GetStatisticsFromXml(string statisticsXmlString)
        {
            GatewayStatistics statistics = new GatewayStatistics();
            XmlTextReader reader = new XmlTextReader(new StringReader(statisticsXmlString));
            while (reader.Read())
            {
                if (reader.Name == "StatisticsTime")
                {
                    statistics.statisticsTime = new DateTime(reader.ReadElementContentAsLong());
                }
                if (reader.Name == "SentMessages")
                {
                    statistics.sentMessages = reader.ReadElementContentAsInt();
                }
                if (reader.Name == "FailedMessages")
                {
                    statistics.failedMessages = reader.ReadElementContentAsInt();
                }
                if (reader.Name == "ReceivedMessages")
                {
                    statistics.receivedMessages = reader.ReadElementContentAsInt();
                }
            }

            return statistics;
        }
        public static string SetStatisticsToXml(GatewayStatistics statistics)
        {
            string xmlString = "";

            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;

            writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            writer.WriteComment("This file is auto generated by Weldador SMS Server. Please do not edit.");
            writer.WriteStartElement("PagingGatewayStatistics");
            writer.WriteElementString("StatisticsTime", statistics.statisticsTime.Ticks.ToString());
            writer.WriteElementString("SentMessages", statistics.sentMessages.ToString());
            writer.WriteElementString("FailedMessages", statistics.failedMessages.ToString());
            writer.WriteElementString("ReceivedMessages", statistics.receivedMessages.ToString());
            writer.WriteEndElement();

            writer.Close();

            xmlString = sw.ToString();

            return xmlString;
        }
        public static GatewayStatistics ClearStatistics(GatewayStatistics statistics)
        {
            statistics.failedMessages = 0;
            statistics.sentMessages = 0;
            statistics.receivedMessages = 0;

            return statistics;
        }

        public static ServerStatistics GetServerStatisticsFromXml(string gatewayId, string xmlString)
        {
            ServerStatistics serverStatistics = new ServerStatistics();
            XmlTextReader reader = new XmlTextReader(new StringReader(xmlString));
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
                            string tempGatewayId = reader.GetAttribute("Id");
                            if (tempGatewayId == gatewayId)
                            {
                                serverStatistics.active = (reader.GetAttribute("Active") == "1");
                            }

                            int depth2= reader.Depth;
                            reader.Read();
                            while (reader.Depth != depth2)
                            {
                                if (reader.Name == "Status" && tempGatewayId == gatewayId)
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
    }
}
