/*
 * Shows the live state of one gateway on a Status tab and lets the user queue a message through it
 * on a Send tab. The gateway id passed to the constructor selects this gateway's entries in the
 * server statistics and configuration XML, and it is attached to every message sent from here. The
 * server pushes StatusUpdate messages into PostMessageToUserInterface, which keeps the last XML of
 * each of its three parts and reparses a part only when its text changes. PluginHost must be set
 * before the Send button is used.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace SmppGateway
{
	/// <summary>
	/// Status panel of an SMPP gateway: its status, statistics and properties, and a page that
	/// asks the server to send a message through this gateway.
	/// </summary>
	public class SmppGatewayStatusPanel : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;
		private string gatewayId = "";

		/// <summary>
		/// Last XML applied for each part. They start empty and empty updates are skipped, so the
		/// first non-empty update of each part is always applied.
		/// </summary>
		private string oldGatewayStatisticsXmlString = "";
		private string oldServerStatisticsXmlString = "";
		private string oldConfigurationXmlString = "";

		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage statusTabPage;
		private System.Windows.Forms.TabPage sendTabPage;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label sentMessagesLabel;
		private System.Windows.Forms.Label receivedMessagesLabel;
		private System.Windows.Forms.Label failedMessagesLabel;
		private System.Windows.Forms.Label smppServerLabel;
		private System.Windows.Forms.Label smppEncryptionLabel;
		private System.Windows.Forms.Label gatewayIdLabel;
		private System.Windows.Forms.Label sendEnabledLabel;
		private System.Windows.Forms.Label receiveEnabledLabel;
		private System.Windows.Forms.TextBox numberTextBox;
		private System.Windows.Forms.TextBox fromTextBox;
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.TextBox messageTypeTextBox;
		private System.Windows.Forms.ComboBox connectorComboBox;
		private System.Windows.Forms.Button sendButton;

		/// <summary>
		/// The connector list holds only the "No connector" entry until a configuration update
		/// brings the real connectors.
		/// </summary>
		public SmppGatewayStatusPanel(string gatewayId)
		{
			InitializeComponent();

			this.gatewayId = gatewayId;
			this.gatewayIdLabel.Text = gatewayId;
			this.connectorComboBox.Items.Add("No connector");
			this.connectorComboBox.SelectedIndex = 0;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		/// <summary>
		/// Processes a status update message from the server. Each part that is absent or
		/// unchanged leaves its labels as they are.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "StatusUpdate")
			{
				string gatewayStatisticsXmlString = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");
				// An identical string skips parsing, so the labels are refreshed only when the
				// statistics text itself differs.
				if (gatewayStatisticsXmlString != "" && gatewayStatisticsXmlString != oldGatewayStatisticsXmlString)
				{
					PluginData.GatewayStatistics statistics = PluginData.GetStatisticsFromXml(gatewayStatisticsXmlString);

					sentMessagesLabel.Text = statistics.sentMessages.ToString();
					receivedMessagesLabel.Text = statistics.receivedMessages.ToString();
					failedMessagesLabel.Text = statistics.failedMessages.ToString();
					smppServerLabel.Text = statistics.serverName;
					smppEncryptionLabel.Text = statistics.encryption;
					oldGatewayStatisticsXmlString = gatewayStatisticsXmlString;
				}

				string serverStatisticsXmlString = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (serverStatisticsXmlString != "" && serverStatisticsXmlString != oldServerStatisticsXmlString)
				{
					statusLabel.Text = PluginData.GetServerStatisticsFromXml(gatewayId, serverStatisticsXmlString).gatewayStatus;
					oldServerStatisticsXmlString = serverStatisticsXmlString;
				}

				string configurationXmlString = ThreadBase.GetHashtableValue(message, "Configuration", "");
				if (configurationXmlString != "" && configurationXmlString != oldConfigurationXmlString)
				{
					PluginData.Configuration configuration = PluginData.GetConfigurationFromXml(gatewayId, configurationXmlString);

					// Send and receive show as enabled only if the gateway itself is enabled.
					sendEnabledLabel.Text = (configuration.gateway.enabled && configuration.gateway.sendEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
					receiveEnabledLabel.Text = (configuration.gateway.enabled && configuration.gateway.receiveEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");

					// The list is rebuilt from scratch and the selection goes back to "No
					// connector" on each configuration change, which drops any connector the user
					// had picked.
					connectorComboBox.Items.Clear();
					connectorComboBox.Items.Add("No connector");
					// These entries must be PluginData.Connector objects, because SendButtonClick
					// casts the selected item to that type; the combo box shows each one's
					// ToString text.
					connectorComboBox.Items.AddRange(configuration.connectorList);
					connectorComboBox.SelectedIndex = 0;
					oldConfigurationXmlString = configurationXmlString;
				}
			}
		}

		private void SendButtonClick(object sender, EventArgs e)
		{
			// Hashtable.Add throws on a repeated key, so each key is added only once; the text
			// boxes are sent as typed, even when empty.
			Hashtable message = new Hashtable();

			message.Add("Command", "SendMessage");
			message.Add("CommandTitle", "Adding message to send queue.");
			message.Add("Destination", "MessageServer");
			message.Add("To", numberTextBox.Text);
			message.Add("From", fromTextBox.Text);
			message.Add("Message", messageTextBox.Text);
			message.Add("MessageType", messageTypeTextBox.Text);
			message.Add("GatewayId", gatewayId);
			// Index 0 is the "No connector" entry.
			if (connectorComboBox.SelectedIndex > 0)
			{
				// The cast relies on every entry after index 0 coming from
				// configuration.connectorList.
				message.Add("ConnectorId", ((PluginData.Connector)connectorComboBox.SelectedItem).connectorId);
			}

			pluginHost.PostMessageToHost(message);
		}

		/// <summary>
		/// Adds a caption and a control on one row of a page.
		/// </summary>
		private static void AddRow(TabPage page, int row, string caption, Control control)
		{
			Label label = new Label();
			// Rows are 26 pixels apart and each caption sits 4 pixels lower than its control; row
			// 2 puts the caption at y 72 and the control at y 68.
			label.Location = new System.Drawing.Point(16, 20 + row * 26);
			label.Size = new System.Drawing.Size(130, 20);
			label.Text = caption;
			page.Controls.Add(label);
			control.Location = new System.Drawing.Point(150, 16 + row * 26);
			// Label controls get 230 pixels and other controls 250, and the right anchor lets them
			// widen with the page.
			control.Size = new System.Drawing.Size(control is Label ? 230 : 250, 20);
			control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			page.Controls.Add(control);
		}

		/// <summary>
		/// Builds both tabs with AddRow; the Send button at y 150 sits under row 4, whose control
		/// spans y 120 to 140.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.statusTabPage = new System.Windows.Forms.TabPage();
			this.sendTabPage = new System.Windows.Forms.TabPage();
			this.statusLabel = new System.Windows.Forms.Label();
			this.sentMessagesLabel = new System.Windows.Forms.Label();
			this.receivedMessagesLabel = new System.Windows.Forms.Label();
			this.failedMessagesLabel = new System.Windows.Forms.Label();
			this.smppServerLabel = new System.Windows.Forms.Label();
			this.smppEncryptionLabel = new System.Windows.Forms.Label();
			this.gatewayIdLabel = new System.Windows.Forms.Label();
			this.sendEnabledLabel = new System.Windows.Forms.Label();
			this.receiveEnabledLabel = new System.Windows.Forms.Label();
			this.numberTextBox = new System.Windows.Forms.TextBox();
			this.fromTextBox = new System.Windows.Forms.TextBox();
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.messageTypeTextBox = new System.Windows.Forms.TextBox();
			this.connectorComboBox = new System.Windows.Forms.ComboBox();
			this.sendButton = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.SuspendLayout();
			//
			// tabControl
			//
			this.tabControl.Controls.Add(this.statusTabPage);
			this.tabControl.Controls.Add(this.sendTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			//
			// statusTabPage
			//
			this.statusTabPage.Text = "Status";
			this.statusLabel.Text = "Not active";
			AddRow(this.statusTabPage, 0, "Status:", this.statusLabel);
			AddRow(this.statusTabPage, 1, "Messages sent:", this.sentMessagesLabel);
			AddRow(this.statusTabPage, 2, "Messages received:", this.receivedMessagesLabel);
			AddRow(this.statusTabPage, 3, "Messages failed:", this.failedMessagesLabel);
			AddRow(this.statusTabPage, 4, "Gateway ID:", this.gatewayIdLabel);
			AddRow(this.statusTabPage, 5, "SMPP server:", this.smppServerLabel);
			AddRow(this.statusTabPage, 6, "Encryption:", this.smppEncryptionLabel);
			AddRow(this.statusTabPage, 7, "Send:", this.sendEnabledLabel);
			AddRow(this.statusTabPage, 8, "Receive:", this.receiveEnabledLabel);
			//
			// sendTabPage
			//
			this.sendTabPage.Text = "Send message";
			this.connectorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			AddRow(this.sendTabPage, 0, "To:", this.numberTextBox);
			AddRow(this.sendTabPage, 1, "From:", this.fromTextBox);
			AddRow(this.sendTabPage, 2, "Message:", this.messageTextBox);
			AddRow(this.sendTabPage, 3, "Message type:", this.messageTypeTextBox);
			AddRow(this.sendTabPage, 4, "Connector:", this.connectorComboBox);
			this.sendButton.Location = new System.Drawing.Point(150, 150);
			this.sendButton.Size = new System.Drawing.Size(100, 24);
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.SendButtonClick);
			this.sendTabPage.Controls.Add(this.sendButton);
			//
			// SmppGatewayStatusPanel
			//
			this.Controls.Add(this.tabControl);
			this.Name = "SmppGatewayStatusPanel";
			this.Size = new System.Drawing.Size(420, 300);
			this.tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
