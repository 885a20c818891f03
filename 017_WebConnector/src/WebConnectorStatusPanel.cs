/*
 * Shows one connector's status and counters from the StatusUpdate messages the host posts.
 * Connector and server statistics arrive as XML strings. Each is parsed only when it is present
 * and differs from the last string applied, which is kept in the old...XmlString fields. The value
 * labels show "-" until the first update fills them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace WebConnector
{
	/// <summary>
	/// Status panel of a Web Connector: its status, the web site address and whether the HTTP
	/// server runs, and the message counts, from the host's StatusUpdate messages.
	/// </summary>
	public class WebConnectorStatusPanel : System.Windows.Forms.UserControl
	{
		private string connectorId = "";

		/// <summary>
		/// Empty until the first update, so the first non-empty XML always differs and is applied.
		/// </summary>
		private string oldConnectorStatisticsXmlString = "";
		private string oldServerStatisticsXmlString = "";

		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label websiteUrlLabel;
		private System.Windows.Forms.Label webserverActiveLabel;
		private System.Windows.Forms.Label sentMessagesLabel;
		private System.Windows.Forms.Label receivedMessagesLabel;
		private System.Windows.Forms.Label failedMessagesLabel;

		public WebConnectorStatusPanel(string connectorId)
		{
			InitializeComponent();
			this.connectorId = connectorId;
		}

		/// <summary>
		/// Processes a status update message from the server. Each part that is absent or
		/// unchanged leaves its labels as they are.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "StatusUpdate")
			{
				string connectorStatisticsXmlString = ThreadBase.GetHashtableValue(message, "ConnectorStatistics", "");
				// Comparing the raw XML skips parsing and relabelling when nothing changed. An
				// empty string means that part of the message is absent.
				if (connectorStatisticsXmlString != "" && connectorStatisticsXmlString != oldConnectorStatisticsXmlString)
				{
					PluginData.ConnectorStatistics statistics = PluginData.GetStatisticsFromXml(connectorStatisticsXmlString);

					websiteUrlLabel.Text = statistics.websiteUrl;
					webserverActiveLabel.Text = statistics.webserverActive ? "Running" : "Stopped";
					sentMessagesLabel.Text = statistics.sentMessages.ToString();
					receivedMessagesLabel.Text = statistics.receivedMessages.ToString();
					failedMessagesLabel.Text = statistics.failedMessages.ToString();
					oldConnectorStatisticsXmlString = connectorStatisticsXmlString;
				}

				string serverStatisticsXmlString = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (serverStatisticsXmlString != "" && serverStatisticsXmlString != oldServerStatisticsXmlString)
				{
					// The panel's own connector id is passed with the XML to pick the status
					// shown.
					statusLabel.Text = PluginData.GetServerStatisticsFromXml(connectorId, serverStatisticsXmlString).connectorStatus;
					oldServerStatisticsXmlString = serverStatisticsXmlString;
				}
			}
		}

		/// <summary>
		/// Rows are 24 pixels apart: row i sits at y = 16 + 24 i, so the sixth row, failed messages
		/// (i = 5), is at 136.
		/// </summary>
		private void InitializeComponent()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.websiteUrlLabel = new System.Windows.Forms.Label();
			this.webserverActiveLabel = new System.Windows.Forms.Label();
			this.sentMessagesLabel = new System.Windows.Forms.Label();
			this.receivedMessagesLabel = new System.Windows.Forms.Label();
			this.failedMessagesLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// One caption and one value label per row.
			//
			string[] captions = { "Status:", "Web site:", "HTTP server:", "Sent messages:", "Received messages:", "Failed messages:" };
			Label[] values = { this.statusLabel, this.websiteUrlLabel, this.webserverActiveLabel, this.sentMessagesLabel, this.receivedMessagesLabel, this.failedMessagesLabel };
			for (int i = 0; i < captions.Length; i++)
			{
				Label caption = new Label();
				caption.Location = new System.Drawing.Point(16, 16 + i * 24);
				caption.Size = new System.Drawing.Size(130, 20);
				caption.Text = captions[i];
				this.Controls.Add(caption);
				values[i].Location = new System.Drawing.Point(150, 16 + i * 24);
				values[i].Size = new System.Drawing.Size(230, 20);
				values[i].Text = "-";
				this.Controls.Add(values[i]);
			}
			//
			// WebConnectorStatusPanel
			//
			this.Name = "WebConnectorStatusPanel";
			this.Size = new System.Drawing.Size(400, 170);
			this.ResumeLayout(false);
		}
	}
}
