/*
 * A Windows Forms control that shows the status of one HTTP gateway and lets the user send a test
 * message through it. The host pushes Hashtable messages into PostMessageToUserInterface. A
 * "StatusUpdate" message carries up to three XML strings, and each one goes to its own update
 * method, which parses it only when it differs from the last string seen. UpdateConfiguration
 * keeps the parsed configuration, and the send tab reads its connector list every time the tab is
 * selected. The Send button packs the form fields into a Hashtable and posts it through
 * PluginHost, so PluginHost must be assigned before any send.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Net.Sockets;

using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
	public class HTTPGatewayStatusPanel : System.Windows.Forms.UserControl
	{
        private WeldadorMessageServer.IPluginHost pluginHost;

		/// <summary>
		/// Starts as a fresh Configuration so that tabControl_SelectedIndexChanged has an object to
		/// read before the first Configuration update arrives.
		/// </summary>
		private PluginData.Configuration configuration = new PluginData.Configuration();
		/// <summary>
		/// These three caches start empty, and PostMessageToUserInterface never forwards an empty
		/// string, so the first real XML string for each kind is always parsed.
		/// </summary>
		private string oldGatewayStatisticsXmlString = "";
		private string oldServerStatisticsXmlString = "";
		private string oldConfigurationXmlString = "";
		/// <summary>
		/// Overwritten on every StatusUpdate, and becomes "" when the message lacks the key.
		/// </summary>
		private string gatewayCommunicationLogFolderName = "";
        private string gatewayId;
        /// <summary>
        /// Used for the log file name in LogCommunicationLinkLabelLinkClicked until the first
        /// configuration replaces it.
        /// </summary>
        private string gatewayName = "HTTP Gateway";

        /// <summary>
        /// iconImageList is filled only in the constructor's "-1" case. logImageList is filled in
        /// the Load handler, and its insertion order fixes the image indices used throughout this
        /// class.
        /// </summary>
        private System.Windows.Forms.ImageList iconImageList = new ImageList();
        private System.Windows.Forms.ImageList logImageList = new ImageList();

        private Label gatewayNameLabel;
		private Label label2;
		private Label statusLabel;
		private GroupBox groupBox2;
		private LinkLabel logCommunicationLinkLabel;
		private Label logCommunicationLabel;
		private GroupBox groupBox9;
		private Label label1;
		private Label sentMessagesLabel;
		private Label label25;
		private Label receivedMessagesLabel;
		private Label label3;
		private Label failedMessagesLabel;
		private ListViewNF connectorListView;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label sendEnabledLabel;
		private Label receiveEnabledLabel;
		private System.Windows.Forms.GroupBox groupBox5;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TabPage statusTabPage;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label gatewayIdLabel;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TabPage sendMessageTabPage;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.TextBox fromTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox connectorComboBox;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TextBox numberTextBox;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.GroupBox httpGatewayGroupBox;
		private Label creditsLabel;
		private Label label6;
		private ComboBox messageTypeComboBox;
		private Label label27;

        public HTTPGatewayStatusPanel(string gatewayId)
		{
			InitializeComponent();

            // Only for the id "-1" does the tab control get the two gateway icons; for any other
            // id it keeps no image list until UpdateServerStatistics assigns one.
            if (gatewayId == "-1")
            {
                iconImageList.Images.Add("httpgateway.png", Resources.GetImage("httpgateway.png"));
                iconImageList.Images.Add("httpgateway-disabled.png", Resources.GetImage("httpgateway-disabled.png"));
                tabControl.ImageList = iconImageList;
            }

            this.gatewayId = gatewayId;

            // Order matters: sendButton_Click treats index 0, "Default", as an empty MessageType
            // and sends every other entry's text as it is.
            messageTypeComboBox.Items.Add("Default");
            messageTypeComboBox.Items.Add("sms.automatic");
            messageTypeComboBox.Items.Add("sms.text");
            messageTypeComboBox.Items.Add("sms.unicode");
            messageTypeComboBox.Items.Add("sms.binary");
            messageTypeComboBox.Items.Add("sms.automatic.flash");
            messageTypeComboBox.Items.Add("sms.text.flash");
            messageTypeComboBox.Items.Add("sms.unicode.flash");
            messageTypeComboBox.Items.Add("account.credits");
            messageTypeComboBox.SelectedIndex = 0;

            // Sizes the single column to 90% of the list width, for example 336 px * 0.9 = 302.4,
            // which rounds to 302.
            connectorListView.Columns[0].Width = Convert.ToInt32(connectorListView.Width * 0.9);
        }
		
        public WeldadorMessageServer.IPluginHost PluginHost
        {
            get
            {
                return pluginHost;
            }
            set
            {
                pluginHost = value;
            }
        }

		private void ScriptingGatewayStatusPanelResize(object sender, System.EventArgs e)
		{
            // Forces the tab control to repaint after the panel is resized.
            tabControl.Invalidate();
		}

		/// <summary>
		/// Parses and displays the counters only when the XML differs from the cached copy, then
		/// stores the new string so identical repeats cost nothing.
		/// </summary>
		private void UpdateGatewayStatistics(string gatewayStatisticsXmlString)
		{
			if (oldGatewayStatisticsXmlString != gatewayStatisticsXmlString)
			{
				PluginData.GatewayStatistics gatewayStatistics = PluginData.GetStatisticsFromXml(gatewayStatisticsXmlString);

				sentMessagesLabel.Text = gatewayStatistics.sentMessages.ToString();
				receivedMessagesLabel.Text = gatewayStatistics.receivedMessages.ToString();
				failedMessagesLabel.Text = gatewayStatistics.failedMessages.ToString();

                // An empty credits value hides the whole credits group box instead of showing a
                // blank figure.
                if (gatewayStatistics.credits != "")
                {
                    creditsLabel.Text = gatewayStatistics.credits;
                    httpGatewayGroupBox.Visible = true;
                }
                else
                {
                    httpGatewayGroupBox.Visible = false;
                }

				oldGatewayStatisticsXmlString = gatewayStatisticsXmlString;
			}
		}

		/// <summary>
		/// Updates the status text and enables or disables the send tab to match the server's
		/// active flag, but only when the XML has changed.
		/// </summary>
		private void UpdateServerStatistics(string gatewayId, string serverStatisticsXmlString)
		{
			if (oldServerStatisticsXmlString != serverStatisticsXmlString)
			{
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml(gatewayId, serverStatisticsXmlString);

                statusLabel.Text = serverStatistics.gatewayStatus;

                // Acts only when the active flag disagrees with the tab's current state, so the
                // image list and icon are not reset on every update.
                if (serverStatistics.active != sendMessageTabPage.Enabled)
                {
                    // Swaps in logImageList, replacing any icon list set in the constructor,
                    // because index 9 below refers to disabled.png in logImageList.
                    if (tabControl.ImageList != logImageList)
                    {
                        tabControl.ImageList = logImageList;
                    }
                    sendMessageTabPage.Enabled = serverStatistics.active;
                    // -1 removes the tab icon while active; 9 shows the disabled icon while
                    // inactive.
                    sendMessageTabPage.ImageIndex = serverStatistics.active ? -1 : 9;
                }

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		}

		/// <summary>
		/// Replaces the stored configuration and refreshes the property labels, the log link and
		/// the connector list, all only when the XML has changed.
		/// </summary>
		private void UpdateConfiguration(string gatewayId, string configurationXmlString)
		{
			if (oldConfigurationXmlString != configurationXmlString)
			{
                configuration = PluginData.GetConfigurationFromXml(gatewayId, configurationXmlString);

				// Send and receive read as enabled only when the gateway itself is also enabled.
				sendEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.sendEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
                receiveEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.receiveEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");

                gatewayIdLabel.Text = configuration.gateway.gatewayId;
                gatewayNameLabel.Text = configuration.gateway.gatewayInfo.httpGatewayName;
                httpGatewayGroupBox.Text = configuration.gateway.gatewayInfo.httpGatewayName;

                gatewayName = configuration.gateway.name;

				if (configuration.gateway.gatewayInfo.logCommunicationToFile == true)
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.On");
					logCommunicationLinkLabel.Text = "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					// The link starts at 1 to skip the opening parenthesis and spans the localized
					// word, so "(Show folder)" gives LinkArea(1, 11).
					logCommunicationLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(1, Resources.GetString("StatusPanel.ShowFolder").Length);
				}
				else
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.Off");
					logCommunicationLinkLabel.Text = "";
					// An empty LinkArea leaves nothing clickable while logging is off.
					logCommunicationLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
				}

                // The list is rebuilt from scratch, so connectors removed from the configuration
                // disappear.
                connectorListView.Items.Clear();

                ListViewItem listViewItem;
                bool send;
                bool receive;
                foreach (PluginData.Connector connector in configuration.connectorList)
                {
                    listViewItem = new ListViewItem(connector.Name);

                    // A connector's effective direction needs three flags together: gateway
                    // enabled, gateway direction enabled and connector direction enabled.
                    send = configuration.gateway.enabled && configuration.gateway.sendEnabled && connector.sendEnabled;
                    receive = configuration.gateway.enabled && configuration.gateway.receiveEnabled && connector.receiveEnabled;

                    listViewItem.ToolTipText = "";
                    // Defaults from the Load order: 0 is empty.png and 9 is disabled.png. These
                    // stay in place when the connector neither sends nor receives.
                    listViewItem.ImageIndex = 0;
                    listViewItem.StateImageIndex = 9;

                    // The Primary and Backup icons (10 and 11) appear only for connectors that
                    // actually send.
                    if (send == true)
                    {
                        if (connector.sendUsage == PluginData.GatewaySendUsage.Primary)
                        {
                            listViewItem.ImageIndex = 10;
                            listViewItem.ToolTipText = "Primary gateway";
                        }

                        if (connector.sendUsage == PluginData.GatewaySendUsage.Backup)
                        {
                            listViewItem.ImageIndex = 11;
                            listViewItem.ToolTipText = "Backup gateway";
                        }
                    }

                    // The tooltip is built in pieces, so a primary connector that sends and
                    // receives shows "Primary gateway, send and receive", and one with neither
                    // usage that only sends shows "Send only".
                    if ((send == true) && (receive == true))
                    {
                        listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "S" : ", s");
                        listViewItem.ToolTipText += "end and receive";
                        listViewItem.StateImageIndex = 6;
                    }
                    else if (send == true)
                    {
                        listViewItem.StateImageIndex = 7;
                        listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "S" : ", s");
                        listViewItem.ToolTipText += "end only";
                    }
                    else if (receive == true)
                    {
                        listViewItem.StateImageIndex = 8;
                        listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "R" : ", r");
                        listViewItem.ToolTipText += "eceive only";
                    }

                    if ((receive == false) && (send == false))
                    {
                        // Overwrites any earlier tooltip text; the state image stays 9.
                        listViewItem.ToolTipText = "Disabled";
                    }

                    connectorListView.Items.Add(listViewItem);
                }

                // Re-sorts using the ascending order set in InitializeComponent.
                connectorListView.Sort();

				oldConfigurationXmlString = configurationXmlString;
			}
		}
        
        /// <summary>
        /// Entry point for messages from the host. Commands other than "StatusUpdate" are ignored.
        /// The three XML keys are optional; a missing or empty one skips its update and keeps its
        /// cache. The message's ModuleId, not the gatewayId field, is passed to the parsers.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            string moduleId;
            string command;

            moduleId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
            command = ThreadBase.GetHashtableValue(message, "Command", "");

            if (command == "StatusUpdate")
            {
                string valueString;

                valueString = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");
                if (valueString != "")
                {
                    UpdateGatewayStatistics(valueString);
                }

                valueString = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
                if (valueString != "")
                {
                    UpdateServerStatistics(moduleId, valueString);
                }

                valueString = ThreadBase.GetHashtableValue(message, "Configuration", "");
                if (valueString != "")
                {
                    UpdateConfiguration(moduleId, valueString);
                }

                // Read without an emptiness check, so a StatusUpdate without this key clears the
                // folder.
                gatewayCommunicationLogFolderName = ThreadBase.GetHashtableValue(message, "GatewayCommunicationLogFolderName", "");
            }
        }

		/// <summary>
		/// Opens the log folder dialog with a *.log filter and the file name set to the gateway
		/// name plus ".log", passing this control's handle to ShowDirectory.
		/// </summary>
		private void LogCommunicationLinkLabelLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenDirectoryDialogCore openDirectoryDialog = new OpenDirectoryDialogCore();
			
			openDirectoryDialog.Filter = "Log files (*.log)|*.log";
			openDirectoryDialog.InitialDirectory = gatewayCommunicationLogFolderName;
			openDirectoryDialog.FileName = gatewayName + ".log";
			openDirectoryDialog.Title = this.Text;
			
			openDirectoryDialog.ShowDirectory(this.Handle);		
		}

        /// <summary>
        /// Each key is added only once, which matters because Hashtable.Add throws on a duplicate
        /// key.
        /// </summary>
        private void sendButton_Click(object sender, System.EventArgs e)
        {
            Hashtable hashtable = new Hashtable();

            hashtable.Add("Command", "SendMessage");
            hashtable.Add("CommandTitle", "Adding message to send queue.");
            hashtable.Add("Destination", "MessageServer");

            hashtable.Add("To", numberTextBox.Text);
            hashtable.Add("From", fromTextBox.Text);
            hashtable.Add("Message", messageTextBox.Text);

            // Index 0 is "Default", which is sent as an empty MessageType.
            if (messageTypeComboBox.SelectedIndex == 0)
            {
                hashtable.Add("MessageType", "");
            }
            else
            {
                hashtable.Add("MessageType", messageTypeComboBox.Text);
            }

            hashtable.Add("GatewayId", this.gatewayId);

            // Index 0 is the "No connector" placeholder, so ConnectorId is added only for real
            // entries. Every later item is a Connector object added by
            // tabControl_SelectedIndexChanged, which makes the cast valid.
            if (connectorComboBox.SelectedIndex > 0)
            {
                hashtable.Add("ConnectorId", ((PluginData.Connector)connectorComboBox.SelectedItem).connectorId);
            }

            // Throws if PluginHost was never assigned.
            pluginHost.PostMessageToHost(hashtable);
        }

        /// <summary>
        /// Index 1 is the send message tab. Each time it is selected, the connector combo is
        /// rebuilt from the current configuration.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (tabControl.SelectedIndex == 1)
            {
                int connectorIndex = connectorComboBox.SelectedIndex;
                
                connectorComboBox.Items.Clear();
                connectorComboBox.Items.Add("No connector");

                foreach (PluginData.Connector connector in configuration.connectorList)
                {
                    connectorComboBox.Items.Add(connector);
                }

                // Keeps the previous selection by position, not by identity. For example, an old
                // index of 3 with only two connectors (three items) falls back to 0.
                if ((connectorIndex >= 0) && (connectorIndex < connectorComboBox.Items.Count))
                {
                    connectorComboBox.SelectedIndex = connectorIndex;
                }
                else
                {
                    connectorComboBox.SelectedIndex = 0;
                }

                // Pre-fills "+" and places the caret after it so the user can type the number
                // straight away; if a number is already there, focus goes to the message instead.
                if (numberTextBox.Text == "")
                {
                    numberTextBox.Text = "+";
                }

                if (numberTextBox.Text == "+")
                {
                    numberTextBox.SelectionLength = 0;
                    numberTextBox.SelectionStart = numberTextBox.Text.Length;
                    numberTextBox.Focus();
                }
                else
                {
                    messageTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// The Add order defines indices 0 to 11, which UpdateConfiguration and
        /// UpdateServerStatistics rely on. Adding, removing or reordering an entry shifts those
        /// indices.
        /// </summary>
        private void HTTPGatewayStatusPanel_Load(object sender, EventArgs e)
        {
            logImageList.Images.Add("empty.png", Resources.GetImage("empty.png"));
            logImageList.Images.Add("sent.png", Resources.GetImage("sent.png"));
            logImageList.Images.Add("received.png", Resources.GetImage("received.png"));
            logImageList.Images.Add("error.png", Resources.GetImage("error.png"));
            logImageList.Images.Add("info.png", Resources.GetImage("info.png"));
            logImageList.Images.Add("warning.png", Resources.GetImage("warning.png"));
            logImageList.Images.Add("sendreceive.png", Resources.GetImage("sendreceive.png"));
            logImageList.Images.Add("send.png", Resources.GetImage("send.png"));
            logImageList.Images.Add("receive.png", Resources.GetImage("receive.png"));
            logImageList.Images.Add("disabled.png", Resources.GetImage("disabled.png"));
            logImageList.Images.Add("primary.png", Resources.GetImage("primary.png"));
            logImageList.Images.Add("backup.png", Resources.GetImage("backup.png"));

            // The same list serves as both the small and the state image list, so one index space
            // covers both ImageIndex and StateImageIndex.
            connectorListView.SmallImageList = logImageList;
            connectorListView.StateImageList = logImageList;
        }

		/// <summary>
		/// The two image lists are created by field initializers and are not held in components, so
		/// they are disposed explicitly.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
                if (components != null)
                {
                    components.Dispose();
                }

                iconImageList.Dispose();
                logImageList.Dispose();
			}

			base.Dispose(disposing);
		}

        /// <summary>
        /// Builds and lays out all child controls and wires the event handlers; it must run before
        /// the constructor touches any of these controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.statusTabPage = new System.Windows.Forms.TabPage();
            this.httpGatewayGroupBox = new System.Windows.Forms.GroupBox();
            this.creditsLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.logCommunicationLabel = new System.Windows.Forms.Label();
            this.logCommunicationLinkLabel = new System.Windows.Forms.LinkLabel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.connectorListView = new Weldador.ListViewNF();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.gatewayIdLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.gatewayNameLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.receiveEnabledLabel = new System.Windows.Forms.Label();
            this.sendEnabledLabel = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.failedMessagesLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.receivedMessagesLabel = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.sentMessagesLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.sendMessageTabPage = new System.Windows.Forms.TabPage();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.messageTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label27 = new System.Windows.Forms.Label();
            this.fromTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.connectorComboBox = new System.Windows.Forms.ComboBox();
            this.label28 = new System.Windows.Forms.Label();
            this.sendButton = new System.Windows.Forms.Button();
            this.messageTextBox = new System.Windows.Forms.TextBox();
            this.label26 = new System.Windows.Forms.Label();
            this.numberTextBox = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.statusTabPage.SuspendLayout();
            this.httpGatewayGroupBox.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.sendMessageTabPage.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.statusTabPage);
            this.tabControl.Controls.Add(this.sendMessageTabPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(824, 569);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // statusTabPage
            // 
            this.statusTabPage.Controls.Add(this.httpGatewayGroupBox);
            this.statusTabPage.Controls.Add(this.groupBox9);
            this.statusTabPage.Controls.Add(this.groupBox2);
            this.statusTabPage.Controls.Add(this.groupBox4);
            this.statusTabPage.Controls.Add(this.groupBox5);
            this.statusTabPage.Controls.Add(this.groupBox1);
            this.statusTabPage.Location = new System.Drawing.Point(4, 25);
            this.statusTabPage.Margin = new System.Windows.Forms.Padding(4);
            this.statusTabPage.Name = "statusTabPage";
            this.statusTabPage.Padding = new System.Windows.Forms.Padding(4);
            this.statusTabPage.Size = new System.Drawing.Size(816, 540);
            this.statusTabPage.TabIndex = 0;
            this.statusTabPage.Text = "Status";
            this.statusTabPage.UseVisualStyleBackColor = true;
            // 
            // httpGatewayGroupBox
            // 
            this.httpGatewayGroupBox.Controls.Add(this.creditsLabel);
            this.httpGatewayGroupBox.Controls.Add(this.label6);
            this.httpGatewayGroupBox.Location = new System.Drawing.Point(360, 162);
            this.httpGatewayGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.httpGatewayGroupBox.Name = "httpGatewayGroupBox";
            this.httpGatewayGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.httpGatewayGroupBox.Size = new System.Drawing.Size(344, 46);
            this.httpGatewayGroupBox.TabIndex = 25;
            this.httpGatewayGroupBox.TabStop = false;
            this.httpGatewayGroupBox.Text = "HTTP Gateway";
            // 
            // creditsLabel
            // 
            this.creditsLabel.Location = new System.Drawing.Point(169, 20);
            this.creditsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.creditsLabel.Name = "creditsLabel";
            this.creditsLabel.Size = new System.Drawing.Size(167, 20);
            this.creditsLabel.TabIndex = 1;
            this.creditsLabel.Text = "-";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 20);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 20);
            this.label6.TabIndex = 0;
            this.label6.Text = "Credits left:";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.logCommunicationLabel);
            this.groupBox9.Controls.Add(this.logCommunicationLinkLabel);
            this.groupBox9.Location = new System.Drawing.Point(360, 7);
            this.groupBox9.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox9.Size = new System.Drawing.Size(344, 49);
            this.groupBox9.TabIndex = 24;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Communication log";
            // 
            // logCommunicationLabel
            // 
            this.logCommunicationLabel.Location = new System.Drawing.Point(8, 20);
            this.logCommunicationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.logCommunicationLabel.Name = "logCommunicationLabel";
            this.logCommunicationLabel.Size = new System.Drawing.Size(133, 20);
            this.logCommunicationLabel.TabIndex = 17;
            this.logCommunicationLabel.Text = "-";
            // 
            // logCommunicationLinkLabel
            // 
            this.logCommunicationLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.logCommunicationLinkLabel.Location = new System.Drawing.Point(168, 20);
            this.logCommunicationLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.logCommunicationLinkLabel.Name = "logCommunicationLinkLabel";
            this.logCommunicationLinkLabel.Size = new System.Drawing.Size(167, 20);
            this.logCommunicationLinkLabel.TabIndex = 16;
            this.logCommunicationLinkLabel.Text = "-";
            this.logCommunicationLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.logCommunicationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LogCommunicationLinkLabelLinkClicked);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.statusLabel);
            this.groupBox2.Location = new System.Drawing.Point(8, 7);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(344, 49);
            this.groupBox2.TabIndex = 23;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Status";
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(8, 20);
            this.statusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(300, 20);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Not active";
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox4.Controls.Add(this.connectorListView);
            this.groupBox4.Location = new System.Drawing.Point(8, 178);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox4.Size = new System.Drawing.Size(344, 354);
            this.groupBox4.TabIndex = 18;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Routing from connector(s)";
            // 
            // connectorListView
            // 
            this.connectorListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.connectorListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.connectorListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.connectorListView.FullRowSelect = true;
            this.connectorListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.connectorListView.Location = new System.Drawing.Point(4, 19);
            this.connectorListView.Margin = new System.Windows.Forms.Padding(4);
            this.connectorListView.Name = "connectorListView";
            this.connectorListView.ShowItemToolTips = true;
            this.connectorListView.Size = new System.Drawing.Size(336, 331);
            this.connectorListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.connectorListView.TabIndex = 12;
            this.connectorListView.UseCompatibleStateImageBehavior = false;
            this.connectorListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 240;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.gatewayIdLabel);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Controls.Add(this.gatewayNameLabel);
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.receiveEnabledLabel);
            this.groupBox5.Controls.Add(this.sendEnabledLabel);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Location = new System.Drawing.Point(8, 64);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox5.Size = new System.Drawing.Size(344, 106);
            this.groupBox5.TabIndex = 17;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Gateway properties";
            // 
            // gatewayIdLabel
            // 
            this.gatewayIdLabel.Location = new System.Drawing.Point(122, 20);
            this.gatewayIdLabel.Name = "gatewayIdLabel";
            this.gatewayIdLabel.Size = new System.Drawing.Size(207, 20);
            this.gatewayIdLabel.TabIndex = 12;
            this.gatewayIdLabel.Text = "-";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 17);
            this.label4.TabIndex = 11;
            this.label4.Text = "Gateway ID:";
            // 
            // gatewayNameLabel
            // 
            this.gatewayNameLabel.Location = new System.Drawing.Point(122, 80);
            this.gatewayNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.gatewayNameLabel.Name = "gatewayNameLabel";
            this.gatewayNameLabel.Size = new System.Drawing.Size(210, 20);
            this.gatewayNameLabel.TabIndex = 10;
            this.gatewayNameLabel.Text = "-";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 80);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(115, 20);
            this.label2.TabIndex = 9;
            this.label2.Text = "HTTP Gateway:";
            // 
            // receiveEnabledLabel
            // 
            this.receiveEnabledLabel.Location = new System.Drawing.Point(122, 60);
            this.receiveEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.receiveEnabledLabel.Name = "receiveEnabledLabel";
            this.receiveEnabledLabel.Size = new System.Drawing.Size(207, 20);
            this.receiveEnabledLabel.TabIndex = 8;
            this.receiveEnabledLabel.Text = "-";
            // 
            // sendEnabledLabel
            // 
            this.sendEnabledLabel.Location = new System.Drawing.Point(122, 40);
            this.sendEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sendEnabledLabel.Name = "sendEnabledLabel";
            this.sendEnabledLabel.Size = new System.Drawing.Size(207, 20);
            this.sendEnabledLabel.TabIndex = 4;
            this.sendEnabledLabel.Text = "-";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(8, 40);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(87, 20);
            this.label12.TabIndex = 2;
            this.label12.Text = "Send:";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(8, 60);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(87, 20);
            this.label11.TabIndex = 0;
            this.label11.Text = "Receive:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.failedMessagesLabel);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.receivedMessagesLabel);
            this.groupBox1.Controls.Add(this.label25);
            this.groupBox1.Controls.Add(this.sentMessagesLabel);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(360, 64);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(344, 90);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Statistics";
            // 
            // failedMessagesLabel
            // 
            this.failedMessagesLabel.Location = new System.Drawing.Point(169, 60);
            this.failedMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.failedMessagesLabel.Name = "failedMessagesLabel";
            this.failedMessagesLabel.Size = new System.Drawing.Size(167, 18);
            this.failedMessagesLabel.TabIndex = 13;
            this.failedMessagesLabel.Text = "-";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 60);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(161, 18);
            this.label3.TabIndex = 12;
            this.label3.Text = "Message send errors:";
            // 
            // receivedMessagesLabel
            // 
            this.receivedMessagesLabel.Location = new System.Drawing.Point(169, 40);
            this.receivedMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.receivedMessagesLabel.Name = "receivedMessagesLabel";
            this.receivedMessagesLabel.Size = new System.Drawing.Size(167, 18);
            this.receivedMessagesLabel.TabIndex = 11;
            this.receivedMessagesLabel.Text = "-";
            // 
            // label25
            // 
            this.label25.Location = new System.Drawing.Point(8, 40);
            this.label25.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(161, 18);
            this.label25.TabIndex = 10;
            this.label25.Text = "Messages received:";
            // 
            // sentMessagesLabel
            // 
            this.sentMessagesLabel.Location = new System.Drawing.Point(169, 20);
            this.sentMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sentMessagesLabel.Name = "sentMessagesLabel";
            this.sentMessagesLabel.Size = new System.Drawing.Size(167, 18);
            this.sentMessagesLabel.TabIndex = 9;
            this.sentMessagesLabel.Text = "-";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 20);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(189, 17);
            this.label1.TabIndex = 8;
            this.label1.Text = "Messages sent";
            // 
            // sendMessageTabPage
            // 
            this.sendMessageTabPage.Controls.Add(this.groupBox8);
            this.sendMessageTabPage.Location = new System.Drawing.Point(4, 25);
            this.sendMessageTabPage.Name = "sendMessageTabPage";
            this.sendMessageTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.sendMessageTabPage.Size = new System.Drawing.Size(816, 540);
            this.sendMessageTabPage.TabIndex = 1;
            this.sendMessageTabPage.Text = "Send message";
            this.sendMessageTabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.messageTypeComboBox);
            this.groupBox8.Controls.Add(this.label27);
            this.groupBox8.Controls.Add(this.fromTextBox);
            this.groupBox8.Controls.Add(this.label5);
            this.groupBox8.Controls.Add(this.connectorComboBox);
            this.groupBox8.Controls.Add(this.label28);
            this.groupBox8.Controls.Add(this.sendButton);
            this.groupBox8.Controls.Add(this.messageTextBox);
            this.groupBox8.Controls.Add(this.label26);
            this.groupBox8.Controls.Add(this.numberTextBox);
            this.groupBox8.Controls.Add(this.label16);
            this.groupBox8.Location = new System.Drawing.Point(8, 7);
            this.groupBox8.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox8.Size = new System.Drawing.Size(560, 302);
            this.groupBox8.TabIndex = 1;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Send test message";
            // 
            // messageTypeComboBox
            // 
            this.messageTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.messageTypeComboBox.FormattingEnabled = true;
            this.messageTypeComboBox.Location = new System.Drawing.Point(381, 23);
            this.messageTypeComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.messageTypeComboBox.Name = "messageTypeComboBox";
            this.messageTypeComboBox.Size = new System.Drawing.Size(160, 24);
            this.messageTypeComboBox.TabIndex = 12;
            // 
            // label27
            // 
            this.label27.Location = new System.Drawing.Point(279, 27);
            this.label27.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(109, 20);
            this.label27.TabIndex = 11;
            this.label27.Text = "Message &type:";
            // 
            // fromTextBox
            // 
            this.fromTextBox.Location = new System.Drawing.Point(109, 89);
            this.fromTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.fromTextBox.Name = "fromTextBox";
            this.fromTextBox.Size = new System.Drawing.Size(160, 22);
            this.fromTextBox.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 92);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(93, 20);
            this.label5.TabIndex = 6;
            this.label5.Text = "&From:";
            // 
            // connectorComboBox
            // 
            this.connectorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.connectorComboBox.FormattingEnabled = true;
            this.connectorComboBox.Location = new System.Drawing.Point(109, 23);
            this.connectorComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.connectorComboBox.Name = "connectorComboBox";
            this.connectorComboBox.Size = new System.Drawing.Size(160, 24);
            this.connectorComboBox.TabIndex = 1;
            // 
            // label28
            // 
            this.label28.Location = new System.Drawing.Point(7, 27);
            this.label28.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(95, 28);
            this.label28.TabIndex = 0;
            this.label28.Text = "&Connector:";
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(443, 262);
            this.sendButton.Margin = new System.Windows.Forms.Padding(4);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(100, 28);
            this.sendButton.TabIndex = 10;
            this.sendButton.Text = "&Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // messageTextBox
            // 
            this.messageTextBox.Location = new System.Drawing.Point(109, 121);
            this.messageTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.messageTextBox.Multiline = true;
            this.messageTextBox.Name = "messageTextBox";
            this.messageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.messageTextBox.Size = new System.Drawing.Size(432, 133);
            this.messageTextBox.TabIndex = 9;
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(7, 121);
            this.label26.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(95, 20);
            this.label26.TabIndex = 8;
            this.label26.Text = "&Message:";
            // 
            // numberTextBox
            // 
            this.numberTextBox.Location = new System.Drawing.Point(109, 57);
            this.numberTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.numberTextBox.Name = "numberTextBox";
            this.numberTextBox.Size = new System.Drawing.Size(160, 22);
            this.numberTextBox.TabIndex = 5;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(7, 60);
            this.label16.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(60, 20);
            this.label16.TabIndex = 4;
            this.label16.Text = "To:";
            // 
            // HTTPGatewayStatusPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "HTTPGatewayStatusPanel";
            this.Size = new System.Drawing.Size(824, 569);
            this.Load += new System.EventHandler(this.HTTPGatewayStatusPanel_Load);
            this.Resize += new System.EventHandler(this.ScriptingGatewayStatusPanelResize);
            this.tabControl.ResumeLayout(false);
            this.statusTabPage.ResumeLayout(false);
            this.httpGatewayGroupBox.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.sendMessageTabPage.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
