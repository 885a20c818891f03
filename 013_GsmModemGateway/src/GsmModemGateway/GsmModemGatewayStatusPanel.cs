/*
 * Shows one gateway's status and statistics as name and value rows in a list view, refreshed by
 * StatusUpdate messages. The server statistics XML supplies the status text for gatewayId, and the
 * gateway statistics XML supplies every other row. An update with only the status rewrites the
 * first row; an update with statistics rebuilds all rows.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace GsmModemGateway
{
	/// <summary>
	/// Status panel of one gateway: its status from the server statistics, and the modem and message
	/// counts from the gateway statistics.
	/// </summary>
	public class GsmModemGatewayStatusPanel : UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost = null;
		private readonly string gatewayId;
		private ListView statisticsListView;

		public GsmModemGatewayStatusPanel(string pluginId)
		{
			gatewayId = pluginId;
			statisticsListView = new ListView();
			statisticsListView.Dock = DockStyle.Fill;
			statisticsListView.View = View.Details;
			statisticsListView.HeaderStyle = ColumnHeaderStyle.None;
			statisticsListView.Columns.Add("Name", 160);
			statisticsListView.Columns.Add("Value", 260);
			Controls.Add(statisticsListView);
			Name = "GsmModemGatewayStatusPanel";
			Size = new System.Drawing.Size(440, 320);
			// Builds the rows once with empty values, so that Items[0] exists for status-only
			// updates before any statistics arrive.
			ShowStatistics("", new PluginData.GatewayStatistics());
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			set { pluginHost = value; }
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "StatusUpdate")
			{
				string status = null;
				string parameter = ThreadBase.GetHashtableValue(message, "ServerStatistics", "");
				if (parameter != "")
				{
					status = PluginData.GetServerStatisticsFromXml(gatewayId, parameter).gatewayStatus;
				}
				parameter = ThreadBase.GetHashtableValue(message, "GatewayStatistics", "");
				if (parameter != "" || status != null)
				{
					// When only statistics came, the status shown in the first row is kept; when
					// only the status came, a null statistics object makes ShowStatistics change
					// just that row.
					ShowStatistics(status ?? statisticsListView.Items[0].SubItems[1].Text, parameter != "" ? PluginData.GetStatisticsFromXml(parameter) : null);
				}
			}
		}

		private void ShowStatistics(string status, PluginData.GatewayStatistics statistics)
		{
			// Writes Items[0] directly, so it relies on rows already built by an earlier call.
			if (statistics == null)
			{
				statisticsListView.Items[0].SubItems[1].Text = status;
				return;
			}
			statisticsListView.BeginUpdate();
			statisticsListView.Items.Clear();
			// The status must stay at index 0, where status-only updates write it.
			string[,] rows =
			{
				{ "Status", status },
				{ "Sent messages", statistics.sentMessages.ToString() },
				{ "Failed messages", statistics.failedMessages.ToString() },
				{ "Received messages", statistics.receivedMessages.ToString() },
				{ "Operator", statistics.operatorName + " " + statistics.operatorSelection },
				{ "Network", statistics.operatorNetwork },
				{ "Registration", statistics.lastNetworkRegistration },
				{ "Signal quality", statistics.lastSignalQuality + " (" + statistics.lastRssi + ")" },
				{ "GSM number", statistics.gsmNumber },
				{ "SMSC", statistics.smsc },
				{ "Modem", statistics.manufacturer + " " + statistics.model + " " + statistics.revision },
				{ "IMEI", statistics.imei },
			};
			for (int i = 0; i < rows.GetLength(0); i++)
			{
				statisticsListView.Items.Add(new ListViewItem(new string[] { rows[i, 0], rows[i, 1] }));
			}
			statisticsListView.EndUpdate();
		}
	}
}
