/*
 * Shows one gateway's status, device address, send and receive switches and message counters, and
 * lets the user post a test message. The constructor lays the controls out top-down with AddRow,
 * which moves a shared y offset down for each row. The host pushes hashtables into
 * PostMessageToUserInterface, which parses each XML part only when it differs from the last string
 * it applied, kept in the old...XmlString fields. The Send button builds a "SendMessage" hashtable
 * and passes it to the plugin host, if one has been set through PluginHost.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Weldador;

namespace SmsProGateway
{
	/// <summary>
	/// Status and test-send panel for one gateway, fed by the StatusUpdate messages the host posts.
	/// </summary>
	public class SmsProGatewayStatusPanel : UserControl
	{
		WeldadorMessageServer.IPluginHost pluginHost;

		/// <summary>
		/// Passed to the server statistics and configuration parsers to pick this gateway's entry
		/// out of the XML.
		/// </summary>
		string gatewayId = "";
		/// <summary>
		/// Last XML applied for each section; if the next update carries the same string, the
		/// section is not parsed again.
		/// </summary>
		string oldGatewayStatisticsXmlString = "";
		string oldServerStatisticsXmlString = "";
		string oldConfigurationXmlString = "";

		Label statusLabel = new Label();
		Label sentMessagesLabel = new Label();
		Label failedMessagesLabel = new Label();
		Label receivedMessagesLabel = new Label();
		Label sendEnabledLabel = new Label();
		Label receiveEnabledLabel = new Label();
		Label deviceLabel = new Label();
		TextBox numberTextBox = new TextBox();
		TextBox messageTextBox = new TextBox();
		Button sendButton = new Button();

		public SmsProGatewayStatusPanel(string gatewayId)
		{
			this.gatewayId = gatewayId;

			// y is the top of the next row. It starts at 10, the seven status rows bring it to
			// 192, the gap to 202, and the two input rows to 254. The button therefore sits at 254
			// and the panel is 294 high.
			int y = 10;
			AddRow("Status:", statusLabel, ref y);
			AddRow("Device:", deviceLabel, ref y);
			AddRow("Send:", sendEnabledLabel, ref y);
			AddRow("Receive:", receiveEnabledLabel, ref y);
			AddRow("Sent messages:", sentMessagesLabel, ref y);
			AddRow("Failed messages:", failedMessagesLabel, ref y);
			AddRow("Received messages:", receivedMessagesLabel, ref y);
			y += 10;
			AddRow("Number:", numberTextBox, ref y);
			AddRow("Message:", messageTextBox, ref y);
			sendButton.Text = "Send";
			sendButton.Location = new Point(140, y);
			sendButton.Click += new EventHandler(SendButtonClick);
			Controls.Add(sendButton);
			Size = new Size(420, y + 40);
		}

		/// <summary>
		/// Titles go at x 10 and values at x 140. The title is set 3 pixels lower so its text lines
		/// up with the value control. Each row is 26 pixels tall.
		/// </summary>
		void AddRow(string title, Control value, ref int y)
		{
			Label titleLabel = new Label();
			titleLabel.Text = title;
			titleLabel.Location = new Point(10, y + 3);
			titleLabel.Size = new Size(125, 20);
			value.Location = new Point(140, y);
			value.Size = new Size(260, 20);
			Controls.Add(titleLabel);
			Controls.Add(value);
			y += 26;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// Only "StatusUpdate" is handled; an absent or unchanged part leaves its section as it was.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") != "StatusUpdate")
				return;

			string parameter = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");
			// An empty value leaves the labels as they are. The cache is updated only after all
			// three labels are set.
			if (parameter != "" && parameter != oldGatewayStatisticsXmlString)
			{
				PluginData.GatewayStatistics statistics = PluginData.GetStatisticsFromXml(parameter);
				sentMessagesLabel.Text = statistics.sentMessages.ToString();
				failedMessagesLabel.Text = statistics.failedMessages.ToString();
				receivedMessagesLabel.Text = statistics.receivedMessages.ToString();
				oldGatewayStatisticsXmlString = parameter;
			}

			parameter = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
			if (parameter != "" && parameter != oldServerStatisticsXmlString)
			{
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml(gatewayId, parameter);
				statusLabel.Text = serverStatistics.gatewayStatus;
				// The Send button follows the server's active flag, so test sends are possible
				// only while the gateway is active.
				sendButton.Enabled = serverStatistics.active;
				oldServerStatisticsXmlString = parameter;
			}

			parameter = ThreadBase.GetHashtableValue(message, "Configuration", "");
			if (parameter != "" && parameter != oldConfigurationXmlString)
			{
				PluginData.Gateway gateway = PluginData.GetConfigurationFromXml(gatewayId, parameter).gateway;
				// A direction reads as enabled only when both the gateway and that direction are
				// enabled.
				sendEnabledLabel.Text = gateway.enabled && gateway.sendEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				receiveEnabledLabel.Text = gateway.enabled && gateway.receiveEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				deviceLabel.Text = gateway.gatewayInfo.host + ":" + gateway.gatewayInfo.port;
				oldConfigurationXmlString = parameter;
			}
		}

		void SendButtonClick(object sender, EventArgs e)
		{
			Hashtable message = new Hashtable();
			message.Add("Command", "SendMessage");
			message.Add("CommandTitle", "Adding message to send queue.");
			message.Add("Destination", "MessageServer");
			message.Add("To", numberTextBox.Text);
			message.Add("Message", messageTextBox.Text);
			message.Add("MessageType", "sms.automatic");
			message.Add("GatewayId", gatewayId);
			// Without a host the click has no effect, and the text boxes keep their contents.
			if (pluginHost != null)
				pluginHost.PostMessageToHost(message);
		}
	}
}
