/*
 * A Windows Forms user control that shows one scripting gateway's status, message counters,
 * configuration and per-connector routing. Data arrives through PostMessageToUserInterface, which
 * takes a StatusUpdate message and passes each non-empty XML string to its own update method. Each
 * update method compares the string with the last one it applied, and only parses and relabels
 * when it differs. The Load handler fills logImageList, and the order in which it adds images sets
 * the indexes that UpdateConfiguration gives connector items. The gateway name and log folder
 * saved from updates are used when the log link is clicked.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;
using Weldador;
using System.Collections;

namespace ScriptingGateway
{
	#region Status panel
	/// <summary>
	/// Status panel of the scripting gateway.
	/// </summary>
	public class ScriptingGatewayStatusPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Filled with tab icons only when the constructor gets gatewayId "-1"; it then becomes the
		/// tab control's image list.
		/// </summary>
		System.Windows.Forms.ImageList iconImageList = new System.Windows.Forms.ImageList();
		/// <summary>
		/// Serves as both the small and the state image list of connectorListView, so one index
		/// scheme covers both.
		/// </summary>
		System.Windows.Forms.ImageList logImageList = new System.Windows.Forms.ImageList();
		/// <summary>
		/// Last XML string each update method applied. These start empty, and only non-empty
		/// strings reach the update methods, so the first update always applies.
		/// </summary>
		string oldGatewayStatisticsXmlString = "";
		string oldServerStatisticsXmlString = "";
		string oldConfigurationXmlString = "";
		/// <summary>
		/// Replaced on every StatusUpdate. It becomes empty when the message has no such key.
		/// </summary>
		string gatewayCommunicationLogFolderName = "";
		private System.Windows.Forms.Label scriptLanguageLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.LinkLabel logCommunicationLinkLabel;
		private System.Windows.Forms.Label logCommunicationLabel;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label sentMessagesLabel;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label receivedMessagesLabel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label failedMessagesLabel;
		private Weldador.ListViewNF connectorListView;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label sendEnabledLabel;
		private System.Windows.Forms.Label receiveEnabledLabel;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TabPage statusTabPage;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label gatewayIdLabel;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Kept until a configuration arrives, and used to build the suggested log file name.
		/// </summary>
		string gatewayName = "Scripting Gateway";
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor
		/// </summary>
		public ScriptingGatewayStatusPanel(string gatewayId)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			if (gatewayId == "-1")
			{
				iconImageList.Images.Add("scriptinggateway.png", Resources.GetImage("scriptinggateway.png"));
				iconImageList.Images.Add("scriptinggateway-disabled.png", Resources.GetImage("scriptinggateway-disabled.png"));
				tabControl.ImageList = iconImageList;
			}
			
			// Set once, at construction, and not recomputed on resize. With the designer width of
			// 336 this gives Convert.ToInt32(302.4) = 302.
			connectorListView.Columns[0].Width = Convert.ToInt32(connectorListView.Width * 0.9);
		}
		#endregion

		#region resizing (auto layout) of tabpages
		private void ScriptingGatewayStatusPanelResize(object sender, EventArgs e)
		{
			// Forces the tab control to repaint after the panel changes size.
			tabControl.Invalidate();
		}

		#endregion

		#region methods for updating the statistics, status and configuration user interface components
		private void UpdateGatewayStatistics(string gatewayStatisticsXmlString)
		{
			if (oldGatewayStatisticsXmlString != gatewayStatisticsXmlString)
			{
				PluginData.GatewayStatistics gatewayStatistics = PluginData.GetStatisticsFromXml(gatewayStatisticsXmlString);
	
				sentMessagesLabel.Text = gatewayStatistics.sentMessages.ToString();
				receivedMessagesLabel.Text = gatewayStatistics.receivedMessages.ToString();
				failedMessagesLabel.Text = gatewayStatistics.failedMessages.ToString();

				// Saved only after all labels are set, so if parsing throws, the same string is
				// parsed again on the next update.
				oldGatewayStatisticsXmlString = gatewayStatisticsXmlString;
			}
		}
		
		private void UpdateServerStatistics(string gatewayId, string serverStatisticsXmlString)
		{
			if (oldServerStatisticsXmlString != serverStatisticsXmlString)
			{
				PluginData.ServerStatistics serverStatistics = PluginData.GetServerStatisticsFromXml(gatewayId, serverStatisticsXmlString);
				
				statusLabel.Text = serverStatistics.gatewayStatus;

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		}

		private void UpdateConfiguration(string gatewayId, string configurationXmlString)
		{
			if (oldConfigurationXmlString != configurationXmlString)
			{
				PluginData.Configuration configuration = PluginData.GetConfigurationFromXml(gatewayId, configurationXmlString);

				// The gateway-wide enabled flag gates each direction. For example, enabled false
				// with sendEnabled true still shows Disabled.
				sendEnabledLabel.Text = (configuration.gateway.enabled && configuration.gateway.sendEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");
				receiveEnabledLabel.Text = (configuration.gateway.enabled && configuration.gateway.receiveEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled");

				gatewayIdLabel.Text = configuration.gateway.gatewayId;
				gatewayName = configuration.gateway.name;

				// If the language is neither value, the label keeps its previous text.
				if (configuration.gateway.gatewayInfo.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
				{
					scriptLanguageLabel.Text = "Visual Basic .NET";
				}
				if (configuration.gateway.gatewayInfo.scriptLanguage == PluginData.ScriptLanguage.CSharp)
				{
					scriptLanguageLabel.Text = "C#";
				}
				if (configuration.gateway.gatewayInfo.logCommunicationToFile == true)
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.On");
					logCommunicationLinkLabel.Text = "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					// For a resource text of "Show", the label reads "(Show)" and LinkArea(1, 4)
					// makes only "Show" clickable, not the parentheses.
					logCommunicationLinkLabel.LinkArea = new LinkArea(1, Resources.GetString("StatusPanel.ShowFolder").Length); // Start at 1 to avoid markers of () and length of Show command in English -language
				}
				else
				{
					logCommunicationLabel.Text = Resources.GetString("StatusPanel.Off");
					logCommunicationLinkLabel.Text = "";
					// An empty link area leaves nothing to click while logging is off.
					logCommunicationLinkLabel.LinkArea = new LinkArea(0, 0);
				}
				// The list is rebuilt from scratch each time the configuration changes.
				connectorListView.Items.Clear();
				foreach (PluginData.Connector connector in configuration.connectorList)
				{
					ListViewItem item = new ListViewItem(connector.Name);

					// A connector direction counts as on only when the gateway is enabled, the
					// gateway allows that direction and the connector allows it too.
					bool sendEnabled = configuration.gateway.enabled && configuration.gateway.sendEnabled && connector.sendEnabled;
					bool receiveEnabled = configuration.gateway.enabled && configuration.gateway.receiveEnabled && connector.receiveEnabled;
					
					item.ToolTipText = "";
					// Index 0 is empty.png, following the order of the Load handler.
					item.ImageIndex = 0; // Default iamge

					// Index 9 is disabled.png. It stays in place when neither direction is on.
					item.StateImageIndex = 9; // no sendUsage & disabled -image
					// The primary (10) and backup (11) icons appear only when sending is on.
					if (sendEnabled == true)
					{
						if (connector.sendUsage == PluginData.GatewaySendUsage.Primary)
						{
							// Change icon to sendiconprimary
							item.ImageIndex = 10;
							item.ToolTipText = "Primary gateway";
						}
						if (connector.sendUsage == PluginData.GatewaySendUsage.Backup)
						{
							// Change icon to sendiconbackup
							item.ImageIndex = 11;
							item.ToolTipText = "Backup gateway";
						}
					}

					if (sendEnabled == true && receiveEnabled == true)
					{
						// The capital letter depends on whether a prefix is already there. For
						// example, a primary connector with both directions on gets "Primary
						// gateway, send and receive", and one without a send role gets "Send and
						// receive".
						item.ToolTipText += (item.ToolTipText == "") ? "S" : ", s";
						item.ToolTipText += "end and receive";
						item.StateImageIndex = 6; // send and receive -image
					}
					else if (sendEnabled == true)
					{
						item.StateImageIndex = 7; // send -image
						item.ToolTipText += (item.ToolTipText == "") ? "S" : ", s";
						item.ToolTipText += "end only";
					}
					else if (receiveEnabled == true)
					{
						item.StateImageIndex = 8; // receive -image
						item.ToolTipText += (item.ToolTipText == "") ? "R" : ", r";
						item.ToolTipText += "eceive only";
					}
					// This replaces any earlier text. Here sendEnabled is false, so no primary or
					// backup text was set anyway.
					if (receiveEnabled == false && sendEnabled == false)
					{
						item.ToolTipText = "Disabled";
					}
					
					connectorListView.Items.Add(item);
				}
				// Sorts by item text, in the ascending order set in the designer.
				connectorListView.Sort();

				oldConfigurationXmlString = configurationXmlString;
			}
		}

		#endregion
		
		/// <summary>
		/// Acts only on messages whose Command is "StatusUpdate". ModuleId is passed to the server
		/// and configuration parsers as the gateway id.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string moduleId;
			string command;
			moduleId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
			command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "StatusUpdate") 
			{
				string statistics = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");

				if (statistics != "")
				{
					UpdateGatewayStatistics(statistics);
				}

				statistics = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (statistics != "")
				{
					UpdateServerStatistics(moduleId, statistics);
				}

				statistics = ThreadBase.GetHashtableValue(message, "Configuration", "");
				if (statistics != "")
				{
					UpdateConfiguration(moduleId, statistics);
				}
				
				// This runs even when none of the three XML strings were present.
				gatewayCommunicationLogFolderName = ThreadBase.GetHashtableValue(message, "GatewayCommunicationLogFolderName", "");
			}
		}

		/// <summary>
		/// Opens the dialog in the saved log folder, with the file name suggested as the gateway
		/// name plus ".log" and the filter set to log files. The dialog is parented to this
		/// control's handle.
		/// </summary>
		private void LogCommunicationLinkLabelLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenDirectoryDialogCore openDirectoryDialogCore = new OpenDirectoryDialogCore();
			
			openDirectoryDialogCore.Filter = "Log files (*.log)|*.log";
			openDirectoryDialogCore.InitialDirectory = gatewayCommunicationLogFolderName;
			openDirectoryDialogCore.FileName = gatewayName + ".log";
			openDirectoryDialogCore.Title = this.Text;
			openDirectoryDialogCore.ShowDirectory(this.Handle);
		}

		/// <summary>
		/// The order of these Add calls sets the indexes that UpdateConfiguration uses: 0 empty, 6
		/// sendreceive, 7 send, 8 receive, 9 disabled, 10 primary, 11 backup. Inserting or
		/// reordering images shifts those indexes.
		/// </summary>
		private void ScriptingGatewayStatusPanel_Load(object sender, System.EventArgs e)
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
			
			// The same list is assigned to both properties, so an ImageIndex and a StateImageIndex
			// with the same number show the same picture.
			connectorListView.SmallImageList = logImageList;
			connectorListView.StateImageList = logImageList;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Both image lists are created in field initializers rather than added to
				// components, so they are disposed here explicitly.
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
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.statusLabel = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.connectorListView = new Weldador.ListViewNF();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.gatewayIdLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.scriptLanguageLabel = new System.Windows.Forms.Label();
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
			this.tabControl.SuspendLayout();
			this.statusTabPage.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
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
			this.groupBox5.Controls.Add(this.scriptLanguageLabel);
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
			this.gatewayIdLabel.Location = new System.Drawing.Point(109, 20);
			this.gatewayIdLabel.Name = "gatewayIdLabel";
			this.gatewayIdLabel.Size = new System.Drawing.Size(223, 20);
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
			// scriptLanguageLabel
			// 
			this.scriptLanguageLabel.Location = new System.Drawing.Point(109, 80);
			this.scriptLanguageLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.scriptLanguageLabel.Name = "scriptLanguageLabel";
			this.scriptLanguageLabel.Size = new System.Drawing.Size(223, 20);
			this.scriptLanguageLabel.TabIndex = 10;
			this.scriptLanguageLabel.Text = "-";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 80);
			this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(87, 20);
			this.label2.TabIndex = 9;
			this.label2.Text = "Language:";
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
			this.sendEnabledLabel.Size = new System.Drawing.Size(223, 20);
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
			// ScriptingGatewayStatusPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ScriptingGatewayStatusPanel";
			this.Size = new System.Drawing.Size(824, 569);
			this.Load += new System.EventHandler(this.ScriptingGatewayStatusPanel_Load);
			this.Resize += new System.EventHandler(this.ScriptingGatewayStatusPanelResize);
			this.tabControl.ResumeLayout(false);
			this.statusTabPage.ResumeLayout(false);
			this.groupBox9.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
