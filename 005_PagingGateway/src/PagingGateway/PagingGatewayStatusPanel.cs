/*
 * Shows the live state of one paging gateway in a two-tab WinForms control and lets a user send a
 * test message through it. The host pushes Hashtable messages into PostMessageToUserInterface, and
 * a "StatusUpdate" message can carry three XML strings: gateway statistics, server statistics and
 * configuration. Each string goes to its own Update method, which parses and redraws only when the
 * text differs from the last one applied. The parsed configuration is kept and reused to fill the
 * connector combo box when the Send Message tab opens. The Send button posts a "SendMessage"
 * Hashtable back through PluginHost.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Weldador;

namespace PagingGateway
{
	public class PagingGatewayStatusPanel : UserControl
	{
		/// <summary>
		/// Set through PluginHost; SendButtonClick calls it directly, so it must be assigned before
		/// the Send button is used.
		/// </summary>
		WeldadorMessageServer.IPluginHost pluginHost;

		private IContainer components;
		private Label modemLabel;
		private Label portLabel;
		private TextBox messageTypeTextBox;
		private GroupBox groupBox9;
		private LinkLabel logCommunicationLinkLabel;
		private Label logCommunicationLabel;
		private Label label16;
		private TextBox numberTextBox;
		private Label label26;
		private TextBox messageTextBox;
		private Label label27;
		private Button sendButton;
		private Label label28;
		private ComboBox connectorComboBox;
		private Label label2;
		private TextBox fromTextBox;
		private GroupBox groupBox8;
		private Label label3;
		private Label label1;
		private Label sentMessagesLabel;
		private Label failedMessagesLabel;
		private Label statusLabel;
		private GroupBox groupBox2;
		private Label label11;
		private Label label12;
		private Label sendEnabledLabel;
		private Label receiveEnabledLabel;
		private GroupBox groupBox5;
		private ColumnHeader columnHeader1;
		private ListViewNF connectorListView;
		private GroupBox groupBox4;
		private GroupBox groupBox1;
		private TabPage sendMessageTabPage;
		private TabPage statusTabPage;
		private TabControl tabControl;
		private Label gatewayIdLabel;
		private Label label4;

		/// <summary>
		/// Last XML text applied by each Update method. They start empty, and
		/// PostMessageToUserInterface never forwards an empty value, so the first real update
		/// always gets through.
		/// </summary>
		string oldGatewayStatisticsXmlString = "";
		string oldServerStatisticsXmlString = "";
		string oldConfigurationXmlString = "";
		/// <summary>
		/// Overwritten on every StatusUpdate, and becomes empty when the key is absent; used as the
		/// initial folder of the log dialog.
		/// </summary>
		string gatewayCommunicationLogFolderName = "";

		/// <summary>
		/// Replaced as a whole by UpdateConfiguration; TabControlSelectedIndexChanged reads its
		/// connectorList to fill the combo box.
		/// </summary>
		PluginData.Configuration configuration = new PluginData.Configuration();
		/// <summary>
		/// Used for the suggested log file name until a configuration supplies the gateway's name.
		/// </summary>
		string gatewayName = "Paging Gateway";
		string gatewayId = "";

    /// <summary>
    /// Filled in the constructor, and only for the "-1" id.
    /// </summary>
    private ImageList iconImageList = new ImageList();
    /// <summary>
    /// Loaded in the Load handler. The add order fixes the indices used elsewhere: 0 empty, 6 send
    /// and receive, 7 send, 8 receive, 9 disabled, 10 primary, 11 backup.
    /// </summary>
    private ImageList logImageList = new ImageList();
			
		public PagingGatewayStatusPanel(string gatewayId)
		{
			InitializeComponent();

      // Only the "-1" id gets the two pager icons on the tab control; any other id leaves the tabs
      // without an image list until UpdateServerStatistics assigns one.
      if (gatewayId == "-1")
      {
        iconImageList.Images.Add("pager.png", Resources.GetImage("pager.png"));
        iconImageList.Images.Add("pager-disabled.png", Resources.GetImage("pager-disabled.png"));
        tabControl.ImageList = iconImageList;
      }

			this.gatewayId = gatewayId;

			// Sizes the single column once, at construction, to 90% of the list width. For
			// example, 336 px gives 302.4, which rounds to 302. Resizing does not recompute it.
			connectorListView.Columns[0].Width = Convert.ToInt32( connectorListView.Width * 0.90);

		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}


		void PagingGatewayStatusPanelResize(object sender, EventArgs e)
		{
			// Forces the tab control to repaint after the panel changes size.
			tabControl.Invalidate();
		}

		private void UpdateGatewayStatistics(string gatewayStatisticsXmlString)
		{
			if (oldGatewayStatisticsXmlString != gatewayStatisticsXmlString)
			{							
				PluginData.GatewayStatistics statistics = PluginData.GetStatisticsFromXml(gatewayStatisticsXmlString);

				sentMessagesLabel.Text = statistics.sentMessages.ToString();							
				failedMessagesLabel.Text = statistics.failedMessages.ToString();
				
				oldGatewayStatisticsXmlString = gatewayStatisticsXmlString;				
			}
		}

		private void UpdateServerStatistics(string gatewayId, string serverStatisticsXmlString)
		{
			if (oldServerStatisticsXmlString != serverStatisticsXmlString)
			{
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml( gatewayId, serverStatisticsXmlString);
				
				statusLabel.Text = serverStatistics.gatewayStatus;

        // Acts only when the server's active flag differs from the tab's current enabled state.
        if (sendMessageTabPage.Enabled != serverStatistics.active)
        {
          if (tabControl.ImageList != logImageList)// first switch to log images which are always present
          {
            tabControl.ImageList = logImageList;
          }
          sendMessageTabPage.Enabled = serverStatistics.active;
          // Index 9 is the disabled image in logImageList, which is why the list switch above has
          // to come first; -1 clears the image.
          sendMessageTabPage.ImageIndex = serverStatistics.active ? -1 : 9;
        }

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		}

		void UpdateConfiguration(string gatewayId, string configurationXmlString)
		{
			if (oldConfigurationXmlString != configurationXmlString)
			{

				this.configuration = PluginData.GetConfigurationFromXml(gatewayId, configurationXmlString);

				// Reads Enabled only when both the gateway and its send flag are on; the next line
				// applies the same rule to receive.
				sendEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.sendEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				receiveEnabledLabel.Text = configuration.gateway.enabled && configuration.gateway.receiveEnabled ? Resources.GetString("Enabled") : Resources.GetString("Disabled");

				this.gatewayIdLabel.Text = configuration.gateway.gatewayId;
				this.gatewayName = configuration.gateway.name;
				
				if (configuration.gateway.gatewayInfo.logCommunicationToFile)
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.On");
					logCommunicationLinkLabel.Text = "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					// The link starts at 1 to skip the opening parenthesis and spans the localized
					// text. A text of 11 characters links characters 1 to 11 and leaves ")" plain.
					logCommunicationLinkLabel.LinkArea = new LinkArea(1,Resources.GetString("StatusPanel.ShowFolder").Length);
				}
				else
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.Off");
					logCommunicationLinkLabel.Text = "";
					logCommunicationLinkLabel.LinkArea = new LinkArea(0,0);
				}

				// The list is rebuilt from scratch for each new configuration.
				connectorListView.Items.Clear();

				foreach (PluginData.Connector connector in configuration.connectorList)
				{
					ListViewItem item = new ListViewItem(connector.Name);
					
					// A connector counts as sending or receiving only if the gateway is enabled,
					// the gateway direction is on and the connector's own flag is on.
					bool send = configuration.gateway.enabled && configuration.gateway.sendEnabled && connector.sendEnabled;
					bool receive  = configuration.gateway.enabled && configuration.gateway.receiveEnabled && connector.receiveEnabled;

          // Defaults are blank image 0 and state image 9 (disabled); the blocks below override
          // them.
          item.ToolTipText = "";
          item.ImageIndex = 0;
          item.StateImageIndex = 9;

          if (send)
          {
            if (connector.sendUsage == PluginData.GatewaySendUsage.Primary)
            {
              item.ImageIndex = 10;
              item.ToolTipText = "Primary gateway";
            }
            if (connector.sendUsage == PluginData.GatewaySendUsage.Backup)
            {
              item.ImageIndex = 11;
              item.ToolTipText = "Backup gateway";
            }
          }

          if (send && receive)
          {
            // The tooltip is built in pieces. A primary sender that also receives reads "Primary
            // gateway, send and receive"; a plain sender reads "Send only".
            item.ToolTipText += item.ToolTipText == "" ? "S" : ", s";
            item.ToolTipText += "end and receive";
            item.StateImageIndex = 6;
          }
          else if (send)
          {
            item.StateImageIndex = 7;
            item.ToolTipText += item.ToolTipText == "" ? "S" : ", s";
            item.ToolTipText += "end only";
          }
          else if (receive)
          {
            item.StateImageIndex = 8;
            item.ToolTipText += item.ToolTipText == "" ? "R" : ", r";
            item.ToolTipText += "eceive only";
          }

          // With neither direction active, any usage text is dropped and state image 9 stays.
          if (!receive && !send)
          {
            item.ToolTipText = "Disabled";
          }

					connectorListView.Items.Add(item);
				}
				// Sorts by item text, using the ascending order set in InitializeComponent.
				connectorListView.Sort();

				// The port row is filled only if any service uses one of the three modem protocols
				// and a COM port is configured; otherwise both labels are blanked.
				bool isModemConnector = false;
				
				foreach (PluginData.PagingServiceInfo serviceInfo in configuration.gateway.gatewayInfo.serviceList)
				{
					if (serviceInfo.protocol == PluginData.PagingProtocol.TAPOverModem ||
						serviceInfo.protocol == PluginData.PagingProtocol.PageNet ||
						serviceInfo.protocol == PluginData.PagingProtocol.ModemCommand)
						isModemConnector = true;
				}

				if ( isModemConnector == false || configuration.gateway.gatewayInfo.comPort == "" )
				{
					modemLabel.Text = "";
					portLabel.Text = "";
				}
				else
				{
					modemLabel.Text = "Modem port:";
					portLabel.Text = configuration.gateway.gatewayInfo.comPort;
				}

				// The cache is updated only after the panel reflects this configuration.
				oldConfigurationXmlString = configurationXmlString;
			}
		}

		
		/// <summary>
		/// Any command other than "StatusUpdate" is ignored. The message's ModuleId, not this
		/// panel's gatewayId field, is passed to the parsers. Each section is applied only when its
		/// key holds a non-empty value.
		/// </summary>
		public void PostMessageToUserInterface(System.Collections.Hashtable message)
		{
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
			// Index 0 is the "No connector" placeholder, so ConnectorId is left out of the message
			// and only real Connector items add one.
			if (connectorComboBox.SelectedIndex > 0)
			{
				message.Add("ConnectorId", (this.connectorComboBox.SelectedItem as PluginData.Connector).connectorId);
			}

			this.pluginHost.PostMessageToHost(message);

		}

		private void TabControlSelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 1 is the Send Message tab. The combo box is rebuilt on each visit so it
			// matches the latest configuration.
			if (tabControl.SelectedIndex == 1)
			{
				int oldSelection = this.connectorComboBox.SelectedIndex;
				connectorComboBox.Items.Clear();
				connectorComboBox.Items.Add("No connector");
				foreach(PluginData.Connector connector in configuration.connectorList)
				{
					connectorComboBox.Items.Add(connector);
				}
				// The selection is restored by position, not by connector. A previous index of 3
				// with only two connectors (count 3) falls back to 0.
				if (oldSelection >= 0 && oldSelection < connectorComboBox.Items.Count)
				{
					connectorComboBox.SelectedIndex = oldSelection;
				}
				else
				{
					connectorComboBox.SelectedIndex = 0;
				}
				// Focus goes to the To box while it is empty, otherwise to the message body.
				if (numberTextBox.Text == "")
					numberTextBox.Focus();
				else
					messageTextBox.Focus();
			}
		}

		void LogCommunicationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens a folder browser at the last reported log folder, suggesting "<gateway
			// name>.log" and owned by this control's window handle.
			OpenDirectoryDialogCore dialog = new OpenDirectoryDialogCore();
			
			dialog.Filter = "Log files (*.log)|*.log";
			dialog.InitialDirectory = gatewayCommunicationLogFolderName;
			dialog.FileName = gatewayName + ".log";

			dialog.Title = this.Text;

			dialog.ShowDirectory(this.Handle);
		}

    private void PagingGatewayStatusPanel_Load(object sender, EventArgs e)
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

      // The same list serves as both small and state images, so the indices set in
      // UpdateConfiguration address one list.
      connectorListView.SmallImageList = logImageList;
      connectorListView.StateImageList = logImageList;
    }

    /// <summary>
    /// Both image lists were created outside the components container, so they are disposed here by
    /// hand.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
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

		/// <summary>
		/// Designer layout. It also wires the tab change, Send click, link click, Load and Resize
		/// handlers; Load is what fills logImageList.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new TabControl();
			this.statusTabPage = new TabPage();
			this.groupBox9 = new GroupBox();
			this.logCommunicationLabel = new Label();
			this.logCommunicationLinkLabel = new LinkLabel();
			this.groupBox4 = new GroupBox();
			this.connectorListView = new ListViewNF();
			this.columnHeader1 = new ColumnHeader();
			this.groupBox5 = new GroupBox();
			this.gatewayIdLabel = new Label();
			this.label4 = new Label();
			this.portLabel = new Label();
			this.modemLabel = new Label();
			this.receiveEnabledLabel = new Label();
			this.sendEnabledLabel = new Label();
			this.label12 = new Label();
			this.label11 = new Label();
			this.groupBox2 = new GroupBox();
			this.statusLabel = new Label();
			this.groupBox1 = new GroupBox();
			this.failedMessagesLabel = new Label();
			this.label3 = new Label();
			this.sentMessagesLabel = new Label();
			this.label1 = new Label();
			this.sendMessageTabPage = new TabPage();
			this.groupBox8 = new GroupBox();
			this.messageTypeTextBox = new TextBox();
			this.fromTextBox = new TextBox();
			this.label2 = new Label();
			this.connectorComboBox = new ComboBox();
			this.label28 = new Label();
			this.sendButton = new Button();
			this.label27 = new Label();
			this.messageTextBox = new TextBox();
			this.label26 = new Label();
			this.numberTextBox = new TextBox();
			this.label16 = new Label();
			this.tabControl.SuspendLayout();
			this.statusTabPage.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.sendMessageTabPage.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.statusTabPage);
			this.tabControl.Controls.Add(this.sendMessageTabPage);
			this.tabControl.Dock = DockStyle.Fill;
			this.tabControl.Location = new Point(0, 0);
			this.tabControl.Margin = new Padding(4);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new Size(824, 569);
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new EventHandler(this.TabControlSelectedIndexChanged);
			// 
			// statusTabPage
			// 
			this.statusTabPage.Controls.Add(this.groupBox9);
			this.statusTabPage.Controls.Add(this.groupBox4);
			this.statusTabPage.Controls.Add(this.groupBox5);
			this.statusTabPage.Controls.Add(this.groupBox2);
			this.statusTabPage.Controls.Add(this.groupBox1);
			this.statusTabPage.Location = new Point(4, 25);
			this.statusTabPage.Margin = new Padding(4);
			this.statusTabPage.Name = "statusTabPage";
			this.statusTabPage.Padding = new Padding(4);
			this.statusTabPage.Size = new Size(816, 540);
			this.statusTabPage.TabIndex = 0;
			this.statusTabPage.Text = "Status";
			this.statusTabPage.UseVisualStyleBackColor = true;
			// 
			// groupBox9
			// 
			this.groupBox9.Controls.Add(this.logCommunicationLabel);
			this.groupBox9.Controls.Add(this.logCommunicationLinkLabel);
			this.groupBox9.Location = new Point(360, 7);
			this.groupBox9.Margin = new Padding(4);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Padding = new Padding(4);
			this.groupBox9.Size = new Size(344, 49);
			this.groupBox9.TabIndex = 3;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "Communication log";
			// 
			// logCommunicationLabel
			// 
			this.logCommunicationLabel.Location = new Point(8, 20);
			this.logCommunicationLabel.Margin = new Padding(4, 0, 4, 0);
			this.logCommunicationLabel.Name = "logCommunicationLabel";
			this.logCommunicationLabel.Size = new Size(133, 20);
			this.logCommunicationLabel.TabIndex = 0;
			this.logCommunicationLabel.Text = "-";
			// 
			// logCommunicationLinkLabel
			// 
			this.logCommunicationLinkLabel.LinkArea = new LinkArea(0, 0);
			this.logCommunicationLinkLabel.Location = new Point(168, 20);
			this.logCommunicationLinkLabel.Margin = new Padding(4, 0, 4, 0);
			this.logCommunicationLinkLabel.Name = "logCommunicationLinkLabel";
			this.logCommunicationLinkLabel.Size = new Size(167, 20);
			this.logCommunicationLinkLabel.TabIndex = 1;
			this.logCommunicationLinkLabel.Text = "-";
			this.logCommunicationLinkLabel.TextAlign = ContentAlignment.TopRight;
			this.logCommunicationLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LogCommunicationLinkLabelLinkClicked);
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.groupBox4.Controls.Add(this.connectorListView);
			this.groupBox4.Location = new Point(8, 179);
			this.groupBox4.Margin = new Padding(4);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Padding = new Padding(4);
			this.groupBox4.Size = new Size(344, 353);
			this.groupBox4.TabIndex = 2;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Routing from connector(s)";
			// 
			// connectorListView
			// 
			this.connectorListView.BorderStyle = BorderStyle.None;
			this.connectorListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
			this.connectorListView.Dock = DockStyle.Fill;
			this.connectorListView.FullRowSelect = true;
			this.connectorListView.HeaderStyle = ColumnHeaderStyle.None;
			this.connectorListView.Location = new Point(4, 19);
			this.connectorListView.Margin = new Padding(4);
			this.connectorListView.Name = "connectorListView";
			this.connectorListView.ShowItemToolTips = true;
			this.connectorListView.Size = new Size(336, 330);
			this.connectorListView.TabIndex = 0;
			this.connectorListView.UseCompatibleStateImageBehavior = false;
			this.connectorListView.View = View.Details;
			this.connectorListView.Sorting = SortOrder.Ascending;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 240;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.gatewayIdLabel);
			this.groupBox5.Controls.Add(this.label4);
			this.groupBox5.Controls.Add(this.portLabel);
			this.groupBox5.Controls.Add(this.modemLabel);
			this.groupBox5.Controls.Add(this.receiveEnabledLabel);
			this.groupBox5.Controls.Add(this.sendEnabledLabel);
			this.groupBox5.Controls.Add(this.label12);
			this.groupBox5.Controls.Add(this.label11);
			this.groupBox5.Location = new Point(8, 64);
			this.groupBox5.Margin = new Padding(4);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Padding = new Padding(4);
			this.groupBox5.Size = new Size(344, 107);
			this.groupBox5.TabIndex = 1;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Gateway properties";
			// 
			// gatewayIdLabel
			// 
			this.gatewayIdLabel.Location = new Point(109, 20);
			this.gatewayIdLabel.Name = "gatewayIdLabel";
			this.gatewayIdLabel.Size = new Size(223, 20);
			this.gatewayIdLabel.TabIndex = 7;
			this.gatewayIdLabel.Text = "-";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(8, 20);
			this.label4.Name = "label4";
			this.label4.Size = new Size(84, 17);
			this.label4.TabIndex = 6;
			this.label4.Text = "Gateway ID:";
			// 
			// portLabel
			// 
			this.portLabel.Location = new Point(109, 80);
			this.portLabel.Margin = new Padding(4, 0, 4, 0);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new Size(223, 20);
			this.portLabel.TabIndex = 5;
			this.portLabel.Text = "-";
			// 
			// modemLabel
			// 
			this.modemLabel.Location = new Point(8, 80);
			this.modemLabel.Margin = new Padding(4, 0, 4, 0);
			this.modemLabel.Name = "modemLabel";
			this.modemLabel.Size = new Size(97, 20);
			this.modemLabel.TabIndex = 4;
			this.modemLabel.Text = "-";
			// 
			// receiveEnabledLabel
			// 
			this.receiveEnabledLabel.Location = new Point(109, 60);
			this.receiveEnabledLabel.Margin = new Padding(4, 0, 4, 0);
			this.receiveEnabledLabel.Name = "receiveEnabledLabel";
			this.receiveEnabledLabel.Size = new Size(223, 20);
			this.receiveEnabledLabel.TabIndex = 3;
			this.receiveEnabledLabel.Text = "-";
			// 
			// sendEnabledLabel
			// 
			this.sendEnabledLabel.Location = new Point(109, 40);
			this.sendEnabledLabel.Margin = new Padding(4, 0, 4, 0);
			this.sendEnabledLabel.Name = "sendEnabledLabel";
			this.sendEnabledLabel.Size = new Size(223, 20);
			this.sendEnabledLabel.TabIndex = 1;
			this.sendEnabledLabel.Text = "-";
			// 
			// label12
			// 
			this.label12.Location = new Point(8, 40);
			this.label12.Margin = new Padding(4, 0, 4, 0);
			this.label12.Name = "label12";
			this.label12.Size = new Size(97, 20);
			this.label12.TabIndex = 0;
			this.label12.Text = "Send:";
			// 
			// label11
			// 
			this.label11.Location = new Point(8, 60);
			this.label11.Margin = new Padding(4, 0, 4, 0);
			this.label11.Name = "label11";
			this.label11.Size = new Size(97, 20);
			this.label11.TabIndex = 2;
			this.label11.Text = "Receive:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.statusLabel);
			this.groupBox2.Location = new Point(8, 7);
			this.groupBox2.Margin = new Padding(4);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new Padding(4);
			this.groupBox2.Size = new Size(344, 49);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Status";
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new Point(8, 20);
			this.statusLabel.Margin = new Padding(4, 0, 4, 0);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new Size(300, 20);
			this.statusLabel.TabIndex = 0;
			this.statusLabel.Text = "Not active";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.failedMessagesLabel);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.sentMessagesLabel);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new Point(360, 64);
			this.groupBox1.Margin = new Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new Padding(4);
			this.groupBox1.Size = new Size(344, 64);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Statistics";
			// 
			// failedMessagesLabel
			// 
			this.failedMessagesLabel.Location = new Point(169, 40);
			this.failedMessagesLabel.Margin = new Padding(4, 0, 4, 0);
			this.failedMessagesLabel.Name = "failedMessagesLabel";
			this.failedMessagesLabel.Size = new Size(167, 18);
			this.failedMessagesLabel.TabIndex = 5;
			this.failedMessagesLabel.Text = "-";
			// 
			// label3
			// 
			this.label3.Location = new Point(8, 40);
			this.label3.Margin = new Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new Size(161, 18);
			this.label3.TabIndex = 4;
			this.label3.Text = "Message send errors:";
			// 
			// sentMessagesLabel
			// 
			this.sentMessagesLabel.Location = new Point(169, 20);
			this.sentMessagesLabel.Margin = new Padding(4, 0, 4, 0);
			this.sentMessagesLabel.Name = "sentMessagesLabel";
			this.sentMessagesLabel.Size = new Size(167, 18);
			this.sentMessagesLabel.TabIndex = 1;
			this.sentMessagesLabel.Text = "-";
			// 
			// label1
			// 
			this.label1.Location = new Point(8, 20);
			this.label1.Margin = new Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new Size(189, 17);
			this.label1.TabIndex = 0;
			this.label1.Text = "Messages sent";
			// 
			// sendMessageTabPage
			// 
			this.sendMessageTabPage.Controls.Add(this.groupBox8);
			this.sendMessageTabPage.Location = new Point(4, 25);
			this.sendMessageTabPage.Margin = new Padding(4);
			this.sendMessageTabPage.Name = "sendMessageTabPage";
			this.sendMessageTabPage.Padding = new Padding(4);
			this.sendMessageTabPage.Size = new Size(816, 540);
			this.sendMessageTabPage.TabIndex = 1;
			this.sendMessageTabPage.Text = "Send Message";
			this.sendMessageTabPage.UseVisualStyleBackColor = true;
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.messageTypeTextBox);
			this.groupBox8.Controls.Add(this.fromTextBox);
			this.groupBox8.Controls.Add(this.label2);
			this.groupBox8.Controls.Add(this.connectorComboBox);
			this.groupBox8.Controls.Add(this.label28);
			this.groupBox8.Controls.Add(this.sendButton);
			this.groupBox8.Controls.Add(this.label27);
			this.groupBox8.Controls.Add(this.messageTextBox);
			this.groupBox8.Controls.Add(this.label26);
			this.groupBox8.Controls.Add(this.numberTextBox);
			this.groupBox8.Controls.Add(this.label16);
			this.groupBox8.Location = new Point(8, 7);
			this.groupBox8.Margin = new Padding(4);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Padding = new Padding(4);
			this.groupBox8.Size = new Size(560, 302);
			this.groupBox8.TabIndex = 0;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "Send test message";
			// 
			// messageTypeTextBox
			// 
			this.messageTypeTextBox.Location = new Point(381, 23);
			this.messageTypeTextBox.Margin = new Padding(4);
			this.messageTypeTextBox.Name = "messageTypeTextBox";
			this.messageTypeTextBox.Size = new Size(160, 22);
			this.messageTypeTextBox.TabIndex = 3;
			// 
			// fromTextBox
			// 
			this.fromTextBox.Location = new Point(109, 89);
			this.fromTextBox.Margin = new Padding(4);
			this.fromTextBox.Name = "fromTextBox";
			this.fromTextBox.Size = new Size(160, 22);
			this.fromTextBox.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.Location = new Point(8, 92);
			this.label2.Margin = new Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new Size(93, 20);
			this.label2.TabIndex = 6;
			this.label2.Text = "&From:";
			// 
			// connectorComboBox
			// 
			this.connectorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.connectorComboBox.FormattingEnabled = true;
			this.connectorComboBox.Location = new Point(109, 23);
			this.connectorComboBox.Margin = new Padding(4);
			this.connectorComboBox.Name = "connectorComboBox";
			this.connectorComboBox.Size = new Size(160, 24);
			this.connectorComboBox.TabIndex = 1;
			// 
			// label28
			// 
			this.label28.Location = new Point(7, 27);
			this.label28.Margin = new Padding(4, 0, 4, 0);
			this.label28.Name = "label28";
			this.label28.Size = new Size(95, 28);
			this.label28.TabIndex = 0;
			this.label28.Text = "&Connector:";
			// 
			// sendButton
			// 
			this.sendButton.Location = new Point(443, 262);
			this.sendButton.Margin = new Padding(4);
			this.sendButton.Name = "sendButton";
			this.sendButton.Size = new Size(100, 28);
			this.sendButton.TabIndex = 10;
			this.sendButton.Text = "&Send";
			this.sendButton.UseVisualStyleBackColor = true;
			this.sendButton.Click += new EventHandler(this.SendButtonClick);
			// 
			// label27
			// 
			this.label27.Location = new Point(279, 27);
			this.label27.Margin = new Padding(4, 0, 4, 0);
			this.label27.Name = "label27";
			this.label27.Size = new Size(109, 20);
			this.label27.TabIndex = 2;
			this.label27.Text = "Message &type:";
			// 
			// messageTextBox
			// 
			this.messageTextBox.Location = new Point(109, 121);
			this.messageTextBox.Margin = new Padding(4);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.Size = new Size(432, 133);
			this.messageTextBox.TabIndex = 9;
			// 
			// label26
			// 
			this.label26.Location = new Point(7, 121);
			this.label26.Margin = new Padding(4, 0, 4, 0);
			this.label26.Name = "label26";
			this.label26.Size = new Size(95, 20);
			this.label26.TabIndex = 8;
			this.label26.Text = "&Message:";
			// 
			// numberTextBox
			// 
			this.numberTextBox.Location = new Point(109, 57);
			this.numberTextBox.Margin = new Padding(4);
			this.numberTextBox.Name = "numberTextBox";
			this.numberTextBox.Size = new Size(160, 22);
			this.numberTextBox.TabIndex = 5;
			// 
			// label16
			// 
			this.label16.Location = new Point(7, 60);
			this.label16.Margin = new Padding(4, 0, 4, 0);
			this.label16.Name = "label16";
			this.label16.Size = new Size(60, 20);
			this.label16.TabIndex = 4;
			this.label16.Text = "To:";
			// 
			// PagingGatewayStatusPanel
			// 
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Margin = new Padding(4);
			this.Name = "PagingGatewayStatusPanel";
			this.Size = new Size(824, 569);
			this.Load += new EventHandler(this.PagingGatewayStatusPanel_Load);
			this.Resize += new EventHandler(this.PagingGatewayStatusPanelResize);
			this.tabControl.ResumeLayout(false);
			this.statusTabPage.ResumeLayout(false);
			this.groupBox9.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.sendMessageTabPage.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
