/*
 * A two-tab panel for one gateway. The status tab shows the state, gateway properties,
 * file-logging state, statistics and a connector list with tooltips; the send tab posts test
 * messages. The host passes hashtables to PostMessageToUserInterface, which routes each non-empty
 * "StatusUpdate" part to its Update method. Each Update method parses only when the string differs
 * from the one it cached. UpdateConfiguration also keeps the parsed configuration, and the send
 * tab rebuilds its connector choices from it each time that tab is selected. InitializeComponent
 * must run before the constructor touches connectorListView.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Weldador;

namespace ClickatellGateway
{
	/// <summary>
	/// Status and test-send panel for one Clickatell gateway, fed by status messages posted from
	/// the host (after the paging gateway's status panel).
	/// </summary>
	public class ClickatellGatewayStatusPanel : UserControl
	{
		WeldadorMessageServer.IPluginHost pluginHost;

		private TabControl tabControl;
		private TabPage statusTabPage;
		private TabPage sendMessageTabPage;
		private Label statusLabel;
		private Label gatewayIdLabel;
		private Label sendEnabledLabel;
		private Label receiveEnabledLabel;
		private Label sentMessagesLabel;
		private Label failedMessagesLabel;
		private Label creditsLabel;
		private Label logCommunicationLabel;
		private LinkLabel logCommunicationLinkLabel;
		private ListViewNF connectorListView;
		private ComboBox connectorComboBox;
		private TextBox messageTypeTextBox;
		private TextBox numberTextBox;
		private TextBox fromTextBox;
		private TextBox messageTextBox;
		private Button sendButton;

		string oldGatewayStatisticsXmlString = "";
		string oldServerStatisticsXmlString = "";
		string oldConfigurationXmlString = "";
		/// <summary>
		/// Set from every "StatusUpdate". It becomes the starting folder of the log dialog.
		/// </summary>
		string gatewayCommunicationLogFolderName = "";

		/// <summary>
		/// Replaced by every new configuration. The send tab's connector combo box is filled from
		/// its connector list.
		/// </summary>
		PluginData.Configuration configuration = new PluginData.Configuration();
		/// <summary>
		/// Used to build the default log file name. It is replaced by the configured name.
		/// </summary>
		string gatewayName = "Clickatell Gateway";
		string gatewayId = "";

		public ClickatellGatewayStatusPanel(string gatewayId)
		{
			InitializeComponent();

			this.gatewayId = gatewayId;
			// The first column takes 90 percent of the list view's current width. For a width of
			// 336 that is 302, because Convert.ToInt32 rounds 302.4.
			connectorListView.Columns[0].Width = Convert.ToInt32(connectorListView.Width * 0.90);
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		private void UpdateGatewayStatistics(string gatewayStatisticsXmlString)
		{
			if (oldGatewayStatisticsXmlString != gatewayStatisticsXmlString)
			{
				PluginData.GatewayStatistics statistics = PluginData.GetStatisticsFromXml(gatewayStatisticsXmlString);

				sentMessagesLabel.Text = statistics.sentMessages.ToString();
				failedMessagesLabel.Text = statistics.failedMessages.ToString();
				// An empty credits value is shown as "-".
				creditsLabel.Text = statistics.credits == "" ? "-" : statistics.credits;

				oldGatewayStatisticsXmlString = gatewayStatisticsXmlString;
			}
		}

		private void UpdateServerStatistics(string gatewayId, string serverStatisticsXmlString)
		{
			if (oldServerStatisticsXmlString != serverStatisticsXmlString)
			{
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml(gatewayId, serverStatisticsXmlString);

				statusLabel.Text = serverStatistics.gatewayStatus;
				// The whole send tab is disabled while the gateway is not active.
				sendMessageTabPage.Enabled = serverStatistics.active;

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		}

		void UpdateConfiguration(string gatewayId, string configurationXmlString)
		{
			if (oldConfigurationXmlString != configurationXmlString)
			{
				// Kept after the labels are set because TabControlSelectedIndexChanged reads its
				// connector list later.
				this.configuration = PluginData.GetConfigurationFromXml(gatewayId, configurationXmlString);

				sendEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.sendEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				receiveEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.receiveEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");

				this.gatewayIdLabel.Text = configuration.gateway.gatewayId;
				this.gatewayName = configuration.gateway.name;

				// When file logging is on, the link label text is the folder caption in
				// parentheses. The LinkArea starts at 1 and spans the caption's length, so the
				// parentheses are not clickable. When logging is off, the empty text and
				// zero-length area leave nothing to click.
				if (configuration.gateway.gatewayInfo.logCommunicationToFile)
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.On");
					logCommunicationLinkLabel.Text = "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					logCommunicationLinkLabel.LinkArea = new LinkArea(1, Resources.GetString("StatusPanel.ShowFolder").Length);
				}
				else
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.Off");
					logCommunicationLinkLabel.Text = "";
					logCommunicationLinkLabel.LinkArea = new LinkArea(0, 0);
				}

				// The list is rebuilt from scratch on each configuration change.
				connectorListView.Items.Clear();

				foreach (PluginData.Connector connector in configuration.connectorList)
				{
					ListViewItem item = new ListViewItem(connector.Name);

					// A connector sends or receives only if the gateway, that direction on the
					// gateway, and the same direction on the connector are all enabled.
					bool send = configuration.gateway.enabled && configuration.gateway.sendEnabled && connector.sendEnabled;
					bool receive = configuration.gateway.enabled && configuration.gateway.receiveEnabled && connector.receiveEnabled;

					item.ToolTipText = "";
					// A usage label (Primary or Backup) is added only for connectors that can
					// send.
					if (send && connector.sendUsage == PluginData.GatewaySendUsage.Primary)
						item.ToolTipText = "Primary gateway";
					if (send && connector.sendUsage == PluginData.GatewaySendUsage.Backup)
						item.ToolTipText = "Backup gateway";

					// Reads, for example, "Primary gateway, send only", or "Receive only" without a usage.
					string direction = send && receive ? "send and receive" : (send ? "send only" : "receive only");
					if (!send && !receive)
						item.ToolTipText = "Disabled";
					else if (item.ToolTipText == "")
						item.ToolTipText = char.ToUpper(direction[0]) + direction.Substring(1);
					else
						item.ToolTipText += ", " + direction;

					connectorListView.Items.Add(item);
				}
				// Sorts in the ascending order set on the list view in InitializeComponent.
				connectorListView.Sort();

				oldConfigurationXmlString = configurationXmlString;
			}
		}

		/// <summary>
		/// Only "StatusUpdate" is handled. An absent or empty part leaves that section as it was.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// The gateway is picked out of the XML by this message's ModuleId, not by the
			// gatewayId passed to the constructor.
			string moduleId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "StatusUpdate")
			{
				string parameter;

				parameter = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");
				if (parameter != "")
					UpdateGatewayStatistics(parameter);

				parameter = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (parameter != "")
					UpdateServerStatistics(moduleId, parameter);

				parameter = ThreadBase.GetHashtableValue(message, "Configuration", "");
				if (parameter != "")
					UpdateConfiguration(moduleId, parameter);

				// Overwritten on every "StatusUpdate". If the key is missing, it becomes the
				// default "".
				gatewayCommunicationLogFolderName = ThreadBase.GetHashtableValue(message, "GatewayCommunicationLogFolderName", "");
			}
		}

		private void SendButtonClick(object sender, EventArgs e)
		{
			Hashtable message = new Hashtable();

			message.Add("Command", "SendMessage");
			message.Add("CommandTitle", "Adding message to send queue.");
			message.Add("Destination", "MessageServer");
			message.Add("To", this.numberTextBox.Text);
			message.Add("From", this.fromTextBox.Text);
			message.Add("Message", this.messageTextBox.Text);
			message.Add("MessageType", this.messageTypeTextBox.Text);
			message.Add("GatewayId", this.gatewayId);
			// Index 0 is the "No connector" entry.
			if (connectorComboBox.SelectedIndex > 0)
			{
				// Entries after index 0 are the Connector objects that
				// TabControlSelectedIndexChanged added, so the cast yields a connector.
				message.Add("ConnectorId", (this.connectorComboBox.SelectedItem as PluginData.Connector).connectorId);
			}

			this.pluginHost.PostMessageToHost(message);
		}

		private void TabControlSelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 1 is the send tab; the connector list is rebuilt on each visit.
			if (tabControl.SelectedIndex == 1)
			{
				// The previous selection is kept only if it is still in range; otherwise the
				// selection falls back to "No connector". For example, an old index of 3 with two
				// connectors (three items) resets to 0.
				int oldSelection = this.connectorComboBox.SelectedIndex;
				connectorComboBox.Items.Clear();
				connectorComboBox.Items.Add("No connector");
				foreach (PluginData.Connector connector in configuration.connectorList)
				{
					connectorComboBox.Items.Add(connector);
				}
				connectorComboBox.SelectedIndex = oldSelection >= 0 && oldSelection < connectorComboBox.Items.Count ? oldSelection : 0;
				// Focus goes to the number box while it is empty, and to the message box
				// otherwise.
				if (numberTextBox.Text == "")
					numberTextBox.Focus();
				else
					messageTextBox.Focus();
			}
		}

		void LogCommunicationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens at the folder from the last status update, suggesting the gateway name plus
			// ".log" as the file name. This control's window handle is passed as the owner.
			OpenDirectoryDialogCore dialog = new OpenDirectoryDialogCore();

			dialog.Filter = "Log files (*.log)|*.log";
			dialog.InitialDirectory = gatewayCommunicationLogFolderName;
			dialog.FileName = gatewayName + ".log";
			dialog.Title = this.Text;

			dialog.ShowDirectory(this.Handle);
		}

		/// <summary>Adds a caption label and a value label to a group box, one row per call.</summary>
		private static Label AddRow(GroupBox groupBox, int row, string caption)
		{
			// Rows are 20 pixels apart, starting at 20, so row 2 sits at y 60. The value label
			// starts as "-" until an update fills it.
			groupBox.Controls.Add(new Label { Location = new Point(8, 20 + row * 20), Size = new Size(150, 20), Text = caption });
			Label value = new Label { Location = new Point(160, 20 + row * 20), Size = new Size(176, 20), Text = "-" };
			groupBox.Controls.Add(value);
			return value;
		}

		private static TextBox AddField(GroupBox groupBox, int top, string caption, int height)
		{
			groupBox.Controls.Add(new Label { Location = new Point(8, top + 3), Size = new Size(95, 20), Text = caption });
			// The box is multiline only for heights over 30, so the 133-pixel message box wraps
			// while the 22-pixel To and From boxes stay single-line.
			TextBox textBox = new TextBox { Location = new Point(109, top), Size = new Size(432, height), Multiline = height > 30 };
			groupBox.Controls.Add(textBox);
			return textBox;
		}

		private void InitializeComponent()
		{
			this.tabControl = new TabControl { Dock = DockStyle.Fill };
			this.statusTabPage = new TabPage("Status") { UseVisualStyleBackColor = true };
			this.sendMessageTabPage = new TabPage("Send Message") { UseVisualStyleBackColor = true };
			this.tabControl.Controls.Add(this.statusTabPage);
			this.tabControl.Controls.Add(this.sendMessageTabPage);
			this.tabControl.SelectedIndexChanged += new EventHandler(this.TabControlSelectedIndexChanged);

			GroupBox statusGroupBox = new GroupBox { Text = "Status", Location = new Point(8, 7), Size = new Size(344, 49) };
			this.statusLabel = new Label { Location = new Point(8, 20), Size = new Size(300, 20), Text = "Not active" };
			statusGroupBox.Controls.Add(this.statusLabel);

			GroupBox propertiesGroupBox = new GroupBox { Text = "Gateway properties", Location = new Point(8, 64), Size = new Size(344, 87) };
			this.gatewayIdLabel = AddRow(propertiesGroupBox, 0, "Gateway ID:");
			this.sendEnabledLabel = AddRow(propertiesGroupBox, 1, "Send:");
			this.receiveEnabledLabel = AddRow(propertiesGroupBox, 2, "Receive:");

			GroupBox logGroupBox = new GroupBox { Text = "Communication log", Location = new Point(360, 7), Size = new Size(344, 49) };
			this.logCommunicationLabel = new Label { Location = new Point(8, 20), Size = new Size(133, 20), Text = "-" };
			this.logCommunicationLinkLabel = new LinkLabel { Location = new Point(168, 20), Size = new Size(167, 20), Text = "-", LinkArea = new LinkArea(0, 0), TextAlign = ContentAlignment.TopRight };
			this.logCommunicationLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LogCommunicationLinkLabelLinkClicked);
			logGroupBox.Controls.Add(this.logCommunicationLabel);
			logGroupBox.Controls.Add(this.logCommunicationLinkLabel);

			GroupBox statisticsGroupBox = new GroupBox { Text = "Statistics", Location = new Point(360, 64), Size = new Size(344, 87) };
			this.sentMessagesLabel = AddRow(statisticsGroupBox, 0, "Messages sent");
			this.failedMessagesLabel = AddRow(statisticsGroupBox, 1, "Message send errors:");
			this.creditsLabel = AddRow(statisticsGroupBox, 2, "Credits:");

			GroupBox connectorGroupBox = new GroupBox { Text = "Routing from connector(s)", Location = new Point(8, 159), Size = new Size(344, 353), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
			this.connectorListView = new ListViewNF { BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None, ShowItemToolTips = true, Size = new Size(336, 330), View = View.Details, Sorting = SortOrder.Ascending };
			this.connectorListView.Columns.Add(new ColumnHeader { Width = 240 });
			connectorGroupBox.Controls.Add(this.connectorListView);

			this.statusTabPage.Controls.AddRange(new Control[] { statusGroupBox, propertiesGroupBox, logGroupBox, statisticsGroupBox, connectorGroupBox });

			GroupBox sendGroupBox = new GroupBox { Text = "Send test message", Location = new Point(8, 7), Size = new Size(560, 302) };
			sendGroupBox.Controls.Add(new Label { Location = new Point(7, 27), Size = new Size(95, 20), Text = "&Connector:" });
			this.connectorComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(109, 23), Size = new Size(160, 24) };
			sendGroupBox.Controls.Add(this.connectorComboBox);
			sendGroupBox.Controls.Add(new Label { Location = new Point(279, 27), Size = new Size(100, 20), Text = "Message &type:" });
			this.messageTypeTextBox = new TextBox { Location = new Point(381, 23), Size = new Size(160, 22) };
			sendGroupBox.Controls.Add(this.messageTypeTextBox);
			this.numberTextBox = AddField(sendGroupBox, 57, "To:", 22);
			this.fromTextBox = AddField(sendGroupBox, 89, "&From:", 22);
			this.messageTextBox = AddField(sendGroupBox, 121, "&Message:", 133);
			this.sendButton = new Button { Location = new Point(443, 262), Size = new Size(100, 28), Text = "&Send", UseVisualStyleBackColor = true };
			this.sendButton.Click += new EventHandler(this.SendButtonClick);
			sendGroupBox.Controls.Add(this.sendButton);
			this.sendMessageTabPage.Controls.Add(sendGroupBox);

			this.Controls.Add(this.tabControl);
			this.Name = "ClickatellGatewayStatusPanel";
			this.Size = new Size(824, 569);
		}
	}
}
