/*
 * Fills two labels from a StatusUpdate message, each only when the message carries its XML, so an
 * update with one part leaves the other label as it was.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace SQLConnector
{
	/// <summary>
	/// Shows a connector's status and its sent, failed and received counts from the host's status
	/// updates.
	/// </summary>
	public class SQLConnectorStatusPanel : UserControl
	{
		private readonly string connectorId;
		private Label statusLabel = new Label();
		private Label statisticsLabel = new Label();

		public SQLConnectorStatusPanel(string connectorId)
		{
			this.connectorId = connectorId;
			statusLabel.SetBounds(12, 12, 500, 20);
			statisticsLabel.SetBounds(12, 40, 500, 60);
			Controls.Add(statusLabel);
			Controls.Add(statisticsLabel);
			Size = new System.Drawing.Size(542, 312);
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") != "StatusUpdate")
			{
				return;
			}
			string serverStatisticsXml = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
			if (serverStatisticsXml != "")
			{
				// The connector id is passed along with the server statistics XML, and only
				// connectorStatus is shown.
				statusLabel.Text = PluginData.GetServerStatisticsFromXml(connectorId, serverStatisticsXml).connectorStatus;
			}
			string statisticsXml = ThreadBase.GetHashtableValue(message, "ConnectorStatistics", "");
			if (statisticsXml != "")
			{
				PluginData.ConnectorStatistics statistics = PluginData.GetStatisticsFromXml(statisticsXml);
				// For counts 5, 1 and 3, the label reads Sent: 5, Failed: 1 and Received: 3 on
				// three lines.
				statisticsLabel.Text = "Sent: " + statistics.sentMessages + Environment.NewLine +
					"Failed: " + statistics.failedMessages + Environment.NewLine +
					"Received: " + statistics.receivedMessages;
			}
		}
	}
}
