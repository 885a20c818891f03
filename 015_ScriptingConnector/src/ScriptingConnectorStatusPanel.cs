/*
 * Shows one connector's state as a two-column table of caption and value labels built by AddRow. A
 * StatusUpdate message may carry four parts. Each part that is present is parsed through
 * PluginData and overwrites only its own labels, so values from earlier messages stay on screen.
 * The connector id given to the constructor fills the first row and also selects this connector's
 * entry in the server statistics.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace ScriptingConnector
{
	/// <summary>
	/// Status panel for one scripting connector, fed by the StatusUpdate messages posted from the
	/// host: the server's view of the connector, its configuration and its statistics.
	/// </summary>
	public class ScriptingConnectorStatusPanel : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;
		private string connectorId = "";
		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage statusTabPage;
		private System.Windows.Forms.TableLayoutPanel statusTable;
		private System.Windows.Forms.Label connectorIdLabel;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label sendEnabledLabel;
		private System.Windows.Forms.Label receiveEnabledLabel;
		private System.Windows.Forms.Label languageLabel;
		private System.Windows.Forms.Label logCommunicationLabel;
		private System.Windows.Forms.Label sentMessagesLabel;
		private System.Windows.Forms.Label failedMessagesLabel;
		private System.Windows.Forms.Label receivedMessagesLabel;

		/// <summary>
		/// The other value labels stay blank until a StatusUpdate fills them.
		/// </summary>
		public ScriptingConnectorStatusPanel(string connectorId)
		{
			InitializeComponent();
			this.connectorId = connectorId;
			connectorIdLabel.Text = connectorId;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// Only "StatusUpdate" is handled. An absent or empty part leaves that section as it was.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") != "StatusUpdate")
				return;

			string parameter = ThreadBase.GetHashtableValue(message, "ConnectorStatistics", "");
			if (parameter != "")
			{
				// Counters missing from the XML show 0.
				PluginData.ConnectorStatistics statistics = PluginData.GetStatisticsFromXml(parameter);
				sentMessagesLabel.Text = statistics.sentMessages.ToString();
				failedMessagesLabel.Text = statistics.failedMessages.ToString();
				receivedMessagesLabel.Text = statistics.receivedMessages.ToString();
			}

			parameter = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
			if (parameter != "")
				statusLabel.Text = PluginData.GetConnectorStatusFromXml(connectorId, parameter);

			parameter = ThreadBase.GetHashtableValue(message, "Configuration", "");
			if (parameter != "")
			{
				PluginData.Connector connector = PluginData.GetConnectorConfigurationFromXml(parameter);
				// Send and receive count as enabled only when the connector itself is enabled.
				sendEnabledLabel.Text = connector.enabled && connector.sendEnabled ? "Enabled" : "Disabled";
				receiveEnabledLabel.Text = connector.enabled && connector.receiveEnabled ? "Enabled" : "Disabled";
				// An ordinal other than VisualBasic is shown as C#.
				languageLabel.Text = connector.connectorInfo.scriptLanguage == PluginData.ScriptLanguage.VisualBasic ? "Visual Basic .NET" : "C#";
				logCommunicationLabel.Text = connector.connectorInfo.logCommunicationToFile ? "On" : "Off";
			}

			// The folder is appended only while the label reads exactly "On", so Configuration
			// must come first, in this message or an earlier one. Once the suffix is added, a
			// later folder name is ignored until a Configuration part resets the label.
			parameter = ThreadBase.GetHashtableValue(message, "ConnectorCommunicationLogFolderName", "");
			if (parameter != "" && logCommunicationLabel.Text == "On")
				logCommunicationLabel.Text = "On (" + parameter + ")";
		}

		/// <summary>
		/// With ColumnCount 2 the table fills row by row, so the caption goes in the left column
		/// and the returned value label to its right.
		/// </summary>
		private System.Windows.Forms.Label AddRow(string caption)
		{
			System.Windows.Forms.Label value = new System.Windows.Forms.Label();
			value.AutoSize = true;
			statusTable.Controls.Add(new System.Windows.Forms.Label { Text = caption, AutoSize = true });
			statusTable.Controls.Add(value);
			return value;
		}

		/// <summary>
		/// The value label fields are created through AddRow, so the row order follows the order of
		/// those calls.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.statusTabPage = new System.Windows.Forms.TabPage();
			this.statusTable = new System.Windows.Forms.TableLayoutPanel();
			this.tabControl.SuspendLayout();
			this.statusTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.statusTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			// 
			// statusTabPage
			// 
			this.statusTabPage.Controls.Add(this.statusTable);
			this.statusTabPage.Name = "statusTabPage";
			this.statusTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.statusTabPage.Text = "Status";
			// 
			// statusTable
			// 
			this.statusTable.ColumnCount = 2;
			this.statusTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusTable.Name = "statusTable";
			this.connectorIdLabel = AddRow("Connector id:");
			this.statusLabel = AddRow("Status:");
			this.sendEnabledLabel = AddRow("Send:");
			this.receiveEnabledLabel = AddRow("Receive:");
			this.languageLabel = AddRow("Language:");
			this.logCommunicationLabel = AddRow("Log communication:");
			this.sentMessagesLabel = AddRow("Sent messages:");
			this.failedMessagesLabel = AddRow("Failed messages:");
			this.receivedMessagesLabel = AddRow("Received messages:");
			// 
			// ScriptingConnectorStatusPanel
			// 
			this.Controls.Add(this.tabControl);
			this.Name = "ScriptingConnectorStatusPanel";
			this.Size = new System.Drawing.Size(542, 312);
			this.tabControl.ResumeLayout(false);
			this.statusTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
