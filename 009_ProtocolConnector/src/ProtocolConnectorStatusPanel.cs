/*
 * A WinForms user control that shows one protocol connector's status, properties, message
 * statistics and gateway routing. The host pushes Hashtable messages into
 * PostMessageToUserInterface, and a "StatusUpdate" message carries separate XML strings for
 * connector statistics, server status and configuration. Each non-empty string goes to its own
 * Update method. That method parses it only when it differs from the string it last rendered, and
 * then caches it in the matching old*XmlString field. Gateway rows use image indexes that follow
 * the order in which the Load handler adds images to logImageList.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Weldador;

namespace ProtocolConnector {
		public partial class ProtocolConnectorStatusPanel : UserControl {
		/// <summary>
		/// Each old*XmlString field holds the last text applied. It starts as "", and callers pass
		/// only non-empty strings, so the first real update always renders.
		/// </summary>
		string oldConnectorStatisticsXmlString		= "";
		string oldServerStatisticsXmlString       = "";
		string oldConfigurationXmlString			= "";
		/// <summary>
		/// Refreshed on every StatusUpdate, and reset to "" when the message lacks the key. It
		/// becomes the initial directory of the log dialog.
		/// </summary>
		string connectorCommunicationLogFolderName	= "";
		string dateTimeFormat						= "";
		string dateFormat							= "";
		string timeFormat							= "";
    /// <summary>
    /// Used for the log file name until a configuration supplies the connector's own name.
    /// </summary>
    string connectorName   = "Protocol Connector";
    
    /// <summary>
    /// Filled only when the panel is built for connectorId "-1". It is disposed in Dispose.
    /// </summary>
    private ImageList iconImageList = new ImageList();
    /// <summary>
    /// Serves as both the small and the state image list of gatewayListView.
    /// </summary>
    private ImageList logImageList = new ImageList();

		public ProtocolConnectorStatusPanel(string connectorId) {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// Load images to display:
      if (connectorId == "-1") {
        // Only for connectorId "-1" does the tab control get icons. Otherwise it keeps no
        // ImageList.
        iconImageList.Images.Add("protocol.png", Resources.GetImage("protocol.png"));
			  iconImageList.Images.Add("protocol-disabled.png", Resources.GetImage("protocol-disabled.png"));
        tabControl.ImageList = iconImageList;
	   }
			
			// Computed once at construction, because Resize only repaints the tabs. For example, a
			// list 336 wide gives Convert.ToInt32(302.4) = 302.
			gatewayListView.Columns[0].Width		= Convert.ToInt32(gatewayListView.Width * 0.90);

		}
		
    void ProtocolConnectorStatusPanelResize(object sender, EventArgs e) {
      // A resize only invalidates the tab control. Column widths are not recalculated.
      tabControl.Invalidate();
    }


		void UpdateConnectorStatistics(string connectorStatisticsXmlString) {
			if (oldConnectorStatisticsXmlString != connectorStatisticsXmlString) {
				PluginData.ConnectorStatistics connectorStatistics = PluginData.GetStatisticsFromXml(connectorStatisticsXmlString);

        // An empty connect time shows "-", the same placeholder the designer uses.
        if (connectorStatistics.connectTime == "")
          connectedSinceLabel.Text = "-";
        else
          connectedSinceLabel.Text	= connectorStatistics.connectTime;
				sentMessagesLabel.Text		= connectorStatistics.sentMessages.ToString();
				receivedMessagesLabel.Text	= connectorStatistics.receivedMessages.ToString();
				failedMessagesLabel.Text	= connectorStatistics.failedMessages.ToString();
			
				// The cache is stored only after the labels are set. If parsing throws, the same
				// string is tried again next time.
				oldConnectorStatisticsXmlString = connectorStatisticsXmlString;
			}
		}

    /// <summary>
    /// Only statusLabel comes from the server statistics. The connector id is passed through to the
    /// parser.
    /// </summary>
    void UpdateServerStatistics(string connectorId, string serverStatisticsXmlString) {
			if (oldServerStatisticsXmlString != serverStatisticsXmlString) {
        PluginData.ServerStatistics	serverStatistics	= PluginData.GetServerStatisticsFromXml(connectorId, serverStatisticsXmlString);
				
				statusLabel.Text			= serverStatistics.connectorStatus;

				oldServerStatisticsXmlString = serverStatisticsXmlString;
			}
		
    }
		void UpdateConfiguration(string connectorId, string configurationXmlString) {
			if (oldConfigurationXmlString != configurationXmlString) {
				PluginData.Configuration		configuration	= PluginData.GetConfigurationFromXml(connectorId, configurationXmlString);

				// This overrides the DateTimeFormat value that the same StatusUpdate message set
				// just before the configuration was applied.
				dateTimeFormat												= configuration.connector.connectorInfo.dateFormat;
				
				// The connector-level enabled flag gates both directions. For example,
				// enabled=false with sendEnabled=true shows "Disabled".
				sendEnabledLabel.Text	= ((configuration.connector.enabled && configuration.connector.sendEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled"));
				receiveEnabledLabel.Text	= ((configuration.connector.enabled && configuration.connector.receiveEnabled) ? Resources.GetString("Enabled") : Resources.GetString("Disabled"));
        connectorIdLabel.Text = configuration.connector.connectorId;

				// The protocolType enum name serves as the resource key for the displayed text.
				protocolLabel.Text			= Resources.GetString(configuration.connector.connectorInfo.protocolType.ToString());
        connectorName   = configuration.connector.name;

				// Connection, consisting of:
				// - for an IPClient connection:		<IP address>:<IP port number>
				// - for an IPServer connection:		IP Server on port <IP port number where remote clients can connect>
				// - for a serial interface connection: <Com port name> at <bit rate> bps
				if (configuration.connector.connectorInfo.connectionType == PluginData.ConnectionType.IPClient) {
					// Any connection type other than IPClient and IPServer falls to the serial
					// string in the else branch.
					connectionLabel.Text		= configuration.connector.connectorInfo.ipClientConnectionString;
				} else if (configuration.connector.connectorInfo.connectionType == PluginData.ConnectionType.IPServer) {
					connectionLabel.Text		= "TCP/IP Server on port " + configuration.connector.connectorInfo.ipServerConnectionString;
				} else {
					connectionLabel.Text		= configuration.connector.connectorInfo.serialPortConnectionString;
				}
				
        if (configuration.connector.connectorInfo.logCommunicationToFile) {
					logCommunicationLabel.Text			= Resources.GetString("StatusPanel.On");
					logCommunicationLinkLabel.Text		= "(" + Resources.GetString("StatusPanel.ShowFolder") + ")";
					// The link area starts at 1 to skip the opening parenthesis. With an
					// 11-character resource such as "Show folder", characters 1 to 11 are
					// clickable and ")" is not.
					logCommunicationLinkLabel.LinkArea	= new LinkArea(1, Resources.GetString("StatusPanel.ShowFolder").Length);
				} else {
					logCommunicationLabel.Text			= Resources.GetString("StatusPanel.Off");
					logCommunicationLinkLabel.Text		= "";
					// An empty link area leaves nothing clickable while logging is off.
					logCommunicationLinkLabel.LinkArea	= new LinkArea(0, 0);
				}
			    
        // The gateway list is rebuilt from scratch for each changed configuration.
        gatewayListView.Items.Clear();

        ListViewItem gatewayAccountItem;

        foreach (PluginData.Gateway gateway in configuration.connector.gatewayList) {
          gatewayAccountItem = new ListViewItem(gateway.name);

          // A gateway direction is active only when the connector is enabled, the connector's
          // direction is enabled and the gateway's own direction is enabled.
          bool gatewaySendEnabled = (configuration.connector.enabled && gateway.sendEnabled && configuration.connector.sendEnabled);
          bool gatewayReceiveEnabled = (configuration.connector.enabled && gateway.receiveEnabled && configuration.connector.receiveEnabled);

          gatewayAccountItem.ToolTipText = "";
          // Defaults are index 0 (empty.png) and state index 9 (disabled.png), following the add
          // order in the Load handler.
          gatewayAccountItem.ImageIndex = 0;
          gatewayAccountItem.StateImageIndex = 9;

          if (gatewaySendEnabled) {
            if (gateway.sendUsage == PluginData.GatewaySendUsage.Primary) {
              // Indexes 10 and 11 are primary.png and backup.png. A receive-only gateway keeps
              // image 0 because this block needs send enabled.
              gatewayAccountItem.ImageIndex = 10;
              gatewayAccountItem.ToolTipText = "Primary gateway";
            }
            if (gateway.sendUsage == PluginData.GatewaySendUsage.Backup) {
              gatewayAccountItem.ImageIndex = 11;
              gatewayAccountItem.ToolTipText = "Backup gateway";
            }
          }

          if ((gatewaySendEnabled) && (gatewayReceiveEnabled)) {
            // The tooltip is built by concatenation. A primary gateway with both directions reads
            // "Primary gateway, send and receive", and a send-only gateway with no usage reads
            // "Send only".
            gatewayAccountItem.ToolTipText += (gatewayAccountItem.ToolTipText == "" ? "S" : ", s");
            gatewayAccountItem.ToolTipText += "end and receive";
            gatewayAccountItem.StateImageIndex = 6;
          } else if (gatewaySendEnabled) {
            gatewayAccountItem.StateImageIndex = 7;
            gatewayAccountItem.ToolTipText += (gatewayAccountItem.ToolTipText == "" ? "S" : ", s");
            gatewayAccountItem.ToolTipText += "end only";
          } else if (gatewayReceiveEnabled) {
            gatewayAccountItem.StateImageIndex = 8;
            gatewayAccountItem.ToolTipText += (gatewayAccountItem.ToolTipText == "" ? "R" : ", r");
            gatewayAccountItem.ToolTipText += "eceive only";
          }

          if ((!gatewayReceiveEnabled) && (!gatewaySendEnabled)) {
            // With neither direction active, the tooltip is replaced outright and state index 9
            // stays.
            gatewayAccountItem.ToolTipText = "Disabled";
          }

          gatewayListView.Items.Add(gatewayAccountItem);
        }

        // Sorts by item text (the gateway name), using the ascending order the designer sets.
        gatewayListView.Sort();

        oldConfigurationXmlString = configurationXmlString;
			}
		}


		#region PostMessageToUserInterface
    /// <summary>
    /// Switches through the messages which can arrive from the Core.
    /// </summary>
    public void PostMessageToUserInterface(Hashtable message) {
      // Any missing key yields "", which the checks below treat as "no data".
      string moduleId       = ThreadBase.GetHashtableValue(message, "ModuleId", "");
			string commandString	= ThreadBase.GetHashtableValue(message, "Command", "");
			
			// Commands other than "StatusUpdate" are ignored.
			if (commandString == "StatusUpdate") {
				dateTimeFormat								= ThreadBase.GetHashtableValue(message, "DateTimeFormat", "");
				dateFormat									= ThreadBase.GetHashtableValue(message, "DateFormat", "");
				timeFormat									= ThreadBase.GetHashtableValue(message, "TimeFormat", "");

				string connectorStatisticsCleaned		= ThreadBase.GetHashtableValue(message, "ConnectorStatistics", "");
				if (connectorStatisticsCleaned != "") {
					UpdateConnectorStatistics(connectorStatisticsCleaned);
				}

        string serverStatisticsCleaned = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (serverStatisticsCleaned != "") {
					UpdateServerStatistics(moduleId, serverStatisticsCleaned);
				}

        string configurationCleaned = ThreadBase.GetHashtableValue(message, "Configuration", "");
				if (configurationCleaned != "") {
					UpdateConfiguration(moduleId, configurationCleaned);
				}

				// Read after the updates and overwritten every time, so a message without the key
				// clears the folder.
				connectorCommunicationLogFolderName			= ThreadBase.GetHashtableValue(message, "ConnectorCommunicationLogFolderName", "");
			}
		}
		#endregion

		/// <summary>
		/// Sets up OpenDirectoryDialogCore with the last reported log folder, a *.log filter and
		/// "&lt;connectorName&gt;.log" as the file name. It then shows the dialog with this
		/// control's handle as owner.
		/// </summary>
		void LogCommunicationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
		  OpenDirectoryDialogCore dlg = new OpenDirectoryDialogCore();

		  dlg.Filter = "Log files (*.log)|*.log";
		  dlg.InitialDirectory = connectorCommunicationLogFolderName;
		  dlg.FileName = connectorName + ".log";

		  dlg.Title = this.Text;
		  dlg.ShowDirectory(this.Handle);
		}
    /// <summary>
    /// The add order fixes the indexes UpdateConfiguration relies on: 0 empty, 6 sendreceive, 7
    /// send, 8 receive, 9 disabled, 10 primary, 11 backup. Reordering these lines changes the icons
    /// shown.
    /// </summary>
    private void ProtocolConnectorStatusPanel_Load(object sender, EventArgs e) {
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

      gatewayListView.SmallImageList = logImageList;
      gatewayListView.StateImageList = logImageList;
    }

    /// <summary>
    /// Both image lists are created in code rather than in the components container, so they are
    /// disposed here explicitly.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
        iconImageList.Dispose();
        logImageList.Dispose();
      }
      base.Dispose(disposing);
    }

  }
}
