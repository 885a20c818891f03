/*
 * A WinForms user control that shows the live state of an SMPP connector on a single Status tab.
 * Status messages arrive as a Hashtable through PostMessageToUserInterface, which takes up to
 * three XML payloads and passes each non-empty one to its own update method. Each update method
 * compares its payload with the last one it applied, and parses and refreshes its labels only when
 * the payload differs. The configuration update also rebuilds the gateway list, picking icons by
 * index from the image list filled in the Load handler, so those indexes depend on the order
 * images are added there. The log link opens a folder dialog on the log folder named in the latest
 * status message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weldador;

namespace SmppConnector
{
	/// <summary>
	/// Status panel of an SMPP connector.
	/// </summary>
	public class SmppConnectorStatusPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label smppServerLabel;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Label logCommunicationLabel;
		private System.Windows.Forms.LinkLabel logCommunicationLinkLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label sentMessagesLabel;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label receivedMessagesLabel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label failedMessagesLabel;
		private ListViewNF gatewayListView;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label sendEnabledLabel;
		private System.Windows.Forms.Label receiveEnabledLabel;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox1;

		/// <summary>
		/// These three fields hold the last payload each update method applied. Starting empty
		/// means the first non-empty payload always counts as a change.
		/// </summary>
		private string oldConnectorStatisticsXmlString = "";
		private string oldServerStatisticsXmlString = "";
		private string oldConfigurationXmlString = "";
		/// <summary>
		/// Overwritten on every StatusUpdate message, whether or not the message carries the other
		/// payloads.
		/// </summary>
		private string connectorCommunicationLogFolderName = "";
		/// <summary>
		/// Used for the suggested log file name until a configuration supplies the connector's
		/// name.
		/// </summary>
		private string connectorName = "SMPP Connector";

		/// <summary>
		/// Both image lists are created here rather than added to components, so Dispose releases
		/// them explicitly.
		/// </summary>
		private System.Windows.Forms.ImageList iconImageList = new System.Windows.Forms.ImageList();
		private System.Windows.Forms.ImageList logImageList = new System.Windows.Forms.ImageList();

		// The different tab pages
		private System.Windows.Forms.TabPage statusTabPage;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label activeUsersLabel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label clientsConnectedLabel;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label connectorIdLabel;
		private Label smppEncryptionLabel;
		private Label label7;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SmppConnectorStatusPanel(string connectorId)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// User panel icon image list

			iconImageList.Images.Add("smpp.png", Resources.GetImage("smpp.png"));
			iconImageList.Images.Add("smpp-disabled.png", Resources.GetImage("smpp-disabled.png"));

			tabControl.ImageList = this.iconImageList;

			// Sizes the single column to 90% of the list view's width at construction, replacing
			// the designer's 220. For example, a width of 336 gives 302.4, which Convert.ToInt32
			// rounds to 302.
			this.gatewayListView.Columns[0].Width = Convert.ToInt32(this.gatewayListView.Width * 0.9);
		}

		private void SmppConnectorStatusPanelResize(object sender, System.EventArgs e)
		{
			// Forces the tab control to redraw after the panel is resized.
			tabControl.Invalidate();
		}

		private void UpdateConnectorStatistics(string connectorStatisticsXmlString)
		{
			if (this.oldConnectorStatisticsXmlString != connectorStatisticsXmlString)
			{
				// Parsing happens only on a changed payload, so repeated identical status messages
				// cost a string compare.
				PluginData.ConnectorStatistics connectorStatistics = PluginData.GetStatisticsFromXml(connectorStatisticsXmlString);

				sentMessagesLabel.Text = Convert.ToString(connectorStatistics.sentMessages);
				receivedMessagesLabel.Text = Convert.ToString(connectorStatistics.receivedMessages);
				failedMessagesLabel.Text = Convert.ToString(connectorStatistics.failedMessages);
				clientsConnectedLabel.Text = Convert.ToString(connectorStatistics.clientsConnected);
				activeUsersLabel.Text = Convert.ToString(connectorStatistics.activeUsers);
				smppServerLabel.Text = connectorStatistics.smppServer;
				smppEncryptionLabel.Text = connectorStatistics.encryption;

				// The cache is updated only after every label is set. If parsing throws, the same
				// payload is still treated as new on the next message.
				this.oldConnectorStatisticsXmlString = connectorStatisticsXmlString;
			}
		}

		/// <summary>
		/// Update the server status information on the connector's status tab
		/// page.
		/// </summary>
		private void UpdateServerStatistics(string connectorId, string serverStatisticsXmlString)
		{
			if (this.oldServerStatisticsXmlString != serverStatisticsXmlString)
			{
				// The connector id from the message is passed through to the parser along with the
				// XML.
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml(connectorId, serverStatisticsXmlString);

				statusLabel.Text = serverStatistics.connectorStatus;

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		}

		/// <summary>
		/// Update the information on what this connectors configuration is
		/// on the connector's status tab page.
		/// </summary>
		private void UpdateConfiguration(string connectorId, string configurationXmlString)
		{
			// Don't do anything unless the configuration has actually changed
			// since last updated.
			if (this.oldConfigurationXmlString != configurationXmlString)
			{
				PluginData.Configuration configuration = PluginData.GetConfigurationFromXml(connectorId, configurationXmlString);

				// Update the labels
				sendEnabledLabel.Text = (configuration.connector.enabled && configuration.connector.sendEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				// A direction shows as enabled only when both the connector and that direction are
				// enabled. A disabled connector therefore reads "Disabled" for both.
				receiveEnabledLabel.Text = (configuration.connector.enabled && configuration.connector.receiveEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				this.connectorIdLabel.Text = configuration.connector.connectorId;
				// Stored for the link click handler, which builds the log file name from it.
				this.connectorName = configuration.connector.name;
				if (configuration.connector.connectorInfo.logCommunicationToFile)
				{
					this.logCommunicationLabel.Text = Resources.GetString("StatusPanel.On");
					this.logCommunicationLinkLabel.Text = "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					// The link starts at index 1 to skip the opening parenthesis and spans exactly
					// the localized text, so neither parenthesis is clickable. For example, "Show
					// folder" gives "(Show folder)" with characters 1 to 11 linked.
					this.logCommunicationLinkLabel.LinkArea = new LinkArea(1, Resources.GetString("StatusPanel.ShowFolder").Length);
				}
				else
				{
					this.logCommunicationLabel.Text = Resources.GetString("StatusPanel.Off");
					this.logCommunicationLinkLabel.Text = "";
					// An empty link area leaves nothing clickable while logging is off.
					this.logCommunicationLinkLabel.LinkArea = new LinkArea(0, 0);
				}

				// Clear the gateway list and fill it with current gateways.
				gatewayListView.Items.Clear();
				ListViewItem listViewItem;
				bool sendEnabled;
				bool receiveEnabled;
				foreach (PluginData.Gateway gateway in configuration.connector.gatewayList)
				{
					listViewItem = new ListViewItem(gateway.name);

					// A gateway counts as sending only when the connector, the connector's send
					// direction and the gateway's own send flag are all enabled. Receiving follows
					// the same rule.
					sendEnabled = configuration.connector.enabled && gateway.sendEnabled && configuration.connector.sendEnabled;
					receiveEnabled = configuration.connector.enabled && gateway.receiveEnabled && configuration.connector.receiveEnabled;

					listViewItem.ToolTipText = "";

					// Set the image indexes in the listviewitem.
					listViewItem.ImageIndex = 0;
					// The indexes refer to logImageList as filled in the Load handler: 0 is empty,
					// 6 send-and-receive, 7 send, 8 receive, 9 disabled, 10 primary and 11 backup.
					// Every item starts with an empty small icon and a disabled state icon.
					listViewItem.StateImageIndex = 9;

					if (sendEnabled)
					{
						// Send usage is checked only while sending is enabled. Otherwise the small
						// icon stays empty and the tooltip has no role prefix.
						if (gateway.sendUsage == PluginData.GatewaySendUsage.Primary)
						{
							listViewItem.ImageIndex = 10;
							listViewItem.ToolTipText = "Primary gateway";
						}
						if (gateway.sendUsage == PluginData.GatewaySendUsage.Backup)
						{
							listViewItem.ImageIndex = 11;
							listViewItem.ToolTipText = "Backup gateway";
						}
					}
					// This condition is simply both directions enabled. A primary gateway with
					// both enabled gets the tooltip "Primary gateway, send and receive", with the
					// lowercase form used after a prefix.
					if (sendEnabled && receiveEnabled != false)
					{ 
						listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "S" : ", s") + "end and receive";
						listViewItem.StateImageIndex = 6;
					}
					else if (sendEnabled)
					{
						listViewItem.StateImageIndex = 7;
						listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "S" : ", s") + "end only";
					}
					else if (receiveEnabled)
					{
						listViewItem.StateImageIndex = 8;	
						listViewItem.ToolTipText += (listViewItem.ToolTipText == "" ? "R" : ", r") + "eceive only";
					}
					// With neither direction enabled, the state icon stays at 9 and any text built
					// above is replaced by "Disabled".
					if (receiveEnabled == false && sendEnabled == false)
					{
						listViewItem.ToolTipText = "Disabled";
					}

					// Add the new item
					gatewayListView.Items.Add(listViewItem);

				}
				// Sort the gateway list.
				gatewayListView.Sort();

				// The payload is remembered only after the list has been rebuilt and sorted.
				oldConfigurationXmlString = configurationXmlString;
			}
		}

		/// <summary>
		/// Processes a status update message from the connector.
		/// </summary>
		/// <param name="message">
		/// </param>
		public void PostMessageToUserInterface(System.Collections.Hashtable message)
		{
			string connectorId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			// Any other command is ignored.
			if (command == "StatusUpdate")
			{
				// An empty payload skips its update, so a single message can refresh any subset of
				// the three areas.
				string connectorStatisticsXmlString = ThreadBase.GetHashtableValue(message, "ConnectorStatistics", "");
				if (connectorStatisticsXmlString != "")
				{
					UpdateConnectorStatistics(connectorStatisticsXmlString);
				}
				string serverStatisticsXmlString = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (serverStatisticsXmlString != "")
				{
					this.UpdateServerStatistics(connectorId, serverStatisticsXmlString);
				}
				string configurationXmlString = ThreadBase.GetHashtableValue(message, "Configuration", "");
				if (configurationXmlString != "")
				{
					this.UpdateConfiguration(connectorId, configurationXmlString);
				}
				// Replaced on each status update, so the dialog always opens the most recently
				// reported folder.
				connectorCommunicationLogFolderName = Weldador.ThreadBase.GetHashtableValue(message, "ConnectorCommunicationLogFolderName", "");
			}
		}

		private void logCommunicationLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Before any configuration arrives, the suggested file is "SMPP Connector.log". The
			// dialog is owned by this control's window handle.
			OpenDirectoryDialogCore dialog = new OpenDirectoryDialogCore();
			dialog.Filter = "Log files (*.log)|*.log";
			dialog.InitialDirectory = this.connectorCommunicationLogFolderName;
			dialog.FileName = this.connectorName + ".log";
			dialog.Title = this.Text;
			dialog.ShowDirectory(base.Handle);
		}

		private void SmppConnectorStatusPanel_Load(object sender, System.EventArgs e)
		{
			// Initialize image list for communication log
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

			// One list serves as both the small icon list and the state icon list, so ImageIndex
			// and StateImageIndex share the same numbering.
			this.gatewayListView.SmallImageList = logImageList;
			this.gatewayListView.StateImageList = logImageList;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed resources are released only on an explicit dispose. The base class is still
			// called in both cases.
			if (disposing)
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tabControl = new System.Windows.Forms.TabControl();
            this.statusTabPage = new System.Windows.Forms.TabPage();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.logCommunicationLabel = new System.Windows.Forms.Label();
            this.logCommunicationLinkLabel = new System.Windows.Forms.LinkLabel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.gatewayListView = new Weldador.ListViewNF();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.connectorIdLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.smppServerLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.receiveEnabledLabel = new System.Windows.Forms.Label();
            this.sendEnabledLabel = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.activeUsersLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.clientsConnectedLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.failedMessagesLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.receivedMessagesLabel = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.sentMessagesLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.smppEncryptionLabel = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.statusTabPage.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.statusTabPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(824, 569);
            this.tabControl.TabIndex = 0;
            // 
            // statusTabPage
            // 
            this.statusTabPage.Controls.Add(this.groupBox9);
            this.statusTabPage.Controls.Add(this.groupBox4);
            this.statusTabPage.Controls.Add(this.groupBox5);
            this.statusTabPage.Controls.Add(this.groupBox2);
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
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.logCommunicationLabel);
            this.groupBox9.Controls.Add(this.logCommunicationLinkLabel);
            this.groupBox9.Location = new System.Drawing.Point(360, 7);
            this.groupBox9.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox9.Size = new System.Drawing.Size(344, 49);
            this.groupBox9.TabIndex = 27;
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
            this.logCommunicationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.logCommunicationLinkLabel_LinkClicked);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox4.Controls.Add(this.gatewayListView);
            this.groupBox4.Location = new System.Drawing.Point(8, 202);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox4.Size = new System.Drawing.Size(344, 330);
            this.groupBox4.TabIndex = 18;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Routing to gateway(s)";
            // 
            // gatewayListView
            // 
            this.gatewayListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gatewayListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.gatewayListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gatewayListView.FullRowSelect = true;
            this.gatewayListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.gatewayListView.Location = new System.Drawing.Point(4, 19);
            this.gatewayListView.Margin = new System.Windows.Forms.Padding(4);
            this.gatewayListView.Name = "gatewayListView";
            this.gatewayListView.ShowItemToolTips = true;
            this.gatewayListView.Size = new System.Drawing.Size(336, 307);
            this.gatewayListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.gatewayListView.TabIndex = 12;
            this.gatewayListView.UseCompatibleStateImageBehavior = false;
            this.gatewayListView.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Width = 220;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.smppEncryptionLabel);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Controls.Add(this.connectorIdLabel);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.smppServerLabel);
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.receiveEnabledLabel);
            this.groupBox5.Controls.Add(this.sendEnabledLabel);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Location = new System.Drawing.Point(8, 64);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox5.Size = new System.Drawing.Size(344, 130);
            this.groupBox5.TabIndex = 17;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Connector properties";
            // 
            // connectorIdLabel
            // 
            this.connectorIdLabel.Location = new System.Drawing.Point(109, 20);
            this.connectorIdLabel.Name = "connectorIdLabel";
            this.connectorIdLabel.Size = new System.Drawing.Size(223, 20);
            this.connectorIdLabel.TabIndex = 31;
            this.connectorIdLabel.Text = "-";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 20);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(94, 17);
            this.label5.TabIndex = 30;
            this.label5.Text = "Connector ID:";
            // 
            // smppServerLabel
            // 
            this.smppServerLabel.Location = new System.Drawing.Point(109, 80);
            this.smppServerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.smppServerLabel.Name = "smppServerLabel";
            this.smppServerLabel.Size = new System.Drawing.Size(223, 20);
            this.smppServerLabel.TabIndex = 28;
            this.smppServerLabel.Text = "-";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 80);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 20);
            this.label2.TabIndex = 29;
            this.label2.Text = "SMPP server:";
            // 
            // receiveEnabledLabel
            // 
            this.receiveEnabledLabel.Location = new System.Drawing.Point(109, 60);
            this.receiveEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.receiveEnabledLabel.Name = "receiveEnabledLabel";
            this.receiveEnabledLabel.Size = new System.Drawing.Size(223, 20);
            this.receiveEnabledLabel.TabIndex = 8;
            this.receiveEnabledLabel.Text = "-";
            // 
            // sendEnabledLabel
            // 
            this.sendEnabledLabel.Location = new System.Drawing.Point(109, 40);
            this.sendEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sendEnabledLabel.Name = "sendEnabledLabel";
            this.sendEnabledLabel.Size = new System.Drawing.Size(222, 20);
            this.sendEnabledLabel.TabIndex = 4;
            this.sendEnabledLabel.Text = "-";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(8, 40);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(81, 20);
            this.label12.TabIndex = 2;
            this.label12.Text = "Send:";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(8, 60);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(81, 20);
            this.label11.TabIndex = 0;
            this.label11.Text = "Receive:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.statusLabel);
            this.groupBox2.Location = new System.Drawing.Point(8, 7);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(344, 49);
            this.groupBox2.TabIndex = 15;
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
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.activeUsersLabel);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.clientsConnectedLabel);
            this.groupBox1.Controls.Add(this.label4);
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
            this.groupBox1.Size = new System.Drawing.Size(344, 131);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Statistics";
            // 
            // activeUsersLabel
            // 
            this.activeUsersLabel.Location = new System.Drawing.Point(169, 100);
            this.activeUsersLabel.Name = "activeUsersLabel";
            this.activeUsersLabel.Size = new System.Drawing.Size(166, 18);
            this.activeUsersLabel.TabIndex = 17;
            this.activeUsersLabel.Text = "-";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 100);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(161, 18);
            this.label6.TabIndex = 16;
            this.label6.Text = "Logged in users:";
            // 
            // clientsConnectedLabel
            // 
            this.clientsConnectedLabel.Location = new System.Drawing.Point(169, 80);
            this.clientsConnectedLabel.Name = "clientsConnectedLabel";
            this.clientsConnectedLabel.Size = new System.Drawing.Size(166, 18);
            this.clientsConnectedLabel.TabIndex = 15;
            this.clientsConnectedLabel.Text = "-";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(161, 18);
            this.label4.TabIndex = 14;
            this.label4.Text = "Client connections:";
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
            this.label3.Text = "Messages failed:";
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
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(8, 100);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(96, 20);
            this.label7.TabIndex = 32;
            this.label7.Text = "Encryption:";
            // 
            // smppEncryptionLabel
            // 
            this.smppEncryptionLabel.Location = new System.Drawing.Point(109, 100);
            this.smppEncryptionLabel.Name = "smppEncryptionLabel";
            this.smppEncryptionLabel.Size = new System.Drawing.Size(223, 20);
            this.smppEncryptionLabel.TabIndex = 33;
            this.smppEncryptionLabel.Text = "-";
            // 
            // SmppConnectorStatusPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SmppConnectorStatusPanel";
            this.Size = new System.Drawing.Size(824, 569);
            this.Load += new System.EventHandler(this.SmppConnectorStatusPanel_Load);
            this.Resize += new System.EventHandler(this.SmppConnectorStatusPanelResize);
            this.tabControl.ResumeLayout(false);
            this.statusTabPage.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

	}
}
