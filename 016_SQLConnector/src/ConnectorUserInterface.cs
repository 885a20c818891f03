/*
 * Acts as the plugin's user-interface side for the host. It builds fresh setup dialog and wizard
 * controls on request, keeps one status panel per connector id, and routes each host message by
 * its "Destination" value to the wizard, the dialog or the matching status panels. The host given
 * to PluginHost is copied into every dialog and wizard built afterwards, so it must be set before
 * those controls are fetched if they are to post to it. Configuration and routed messages go to
 * the instance built most recently.
 */
using System.Collections;
using System.Windows.Forms;
using WeldadorMessageServer;
using Weldador;

namespace SQLConnector
{
	public class ConnectorUserInterface : IPluginUserInterface
	{
		/// <summary>
		/// Kept apart from the wizard because the dialog and wizard are rebuilt on each fetch, and
		/// each new one is handed this value.
		/// </summary>
		IPluginHost pluginHost;

		private string manifest = "";

		private ArrayList connectorPanelList = new ArrayList();
		private class ConnectorPanel
		{
			public SQLConnectorStatusPanel statusPanel;
			public string connectorId = "";
		}

		SQLConnectorDialogPages setupDialogPages = new SQLConnectorDialogPages();
		SQLConnectorWizardPages setupWizardPages = new SQLConnectorWizardPages();

		public ConnectorUserInterface()
		{
			manifest = PluginData.GetManifest();
		}

		#region IPluginUserInterface Members

		public IPluginHost PluginHost
		{
			get
			{
				return setupWizardPages.PluginHost;
			}
			set
			{
				pluginHost = value;
				setupWizardPages.PluginHost = value;
			}
		}

		public string Manifest
		{
			get
			{
				return manifest;
			}
		}

		public string Configuration
		{
			get
			{
				return setupDialogPages.Configuration;
			}
			set
			{
				setupDialogPages.Configuration = value;
			}
		}



		public UserControl SetupDialogPages
		{
			get
			{
				// A new dialog replaces the old one on every read. A Configuration written before
				// this read is not in the returned control, which starts from a default
				// ConnectorInfo, so it must be written again.
				setupDialogPages = new SQLConnectorDialogPages();
				setupDialogPages.PluginHost = pluginHost;
				return setupDialogPages;
			}
		}

		public UserControl SetupWizardPages
		{
			get
			{
				setupWizardPages = new SQLConnectorWizardPages();
				setupWizardPages.PluginHost = pluginHost;
				return setupWizardPages;
			}
		}

		public UserControl RemoveWizardPages
		{
			get
			{
				return null;
			}
		}



		public UserControl AddStatusPanel(string pluginId)
		{
			// Matches are collected first and removed afterwards, because removing from an
			// ArrayList inside its own foreach makes the enumerator throw.
			ArrayList removeList = new ArrayList();
			foreach (ConnectorPanel connectorPanel in connectorPanelList)
			{
				if (connectorPanel.connectorId == pluginId)
				{
					removeList.Add(connectorPanel);
				}
			}
			foreach (ConnectorPanel connectorPanel in removeList)
			{
				connectorPanelList.Remove(connectorPanel);
			}

			ConnectorPanel panel = new ConnectorPanel();
			panel.connectorId = pluginId;
			panel.statusPanel = new SQLConnectorStatusPanel(pluginId);
			connectorPanelList.Add(panel);
			return panel.statusPanel;
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			string destination = ThreadBase.GetHashtableValue(message, "Destination", "");
			if (destination == "SetupWizard")
			{
				setupWizardPages.PostMessageToUserInterface(message);
			}
			else if (destination == "SetupDialog")
			{
				setupDialogPages.PostMessageToUserInterface(message);
			}
			else if (destination == "StatusPanel")
			{
				string connectorId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
				ConnectorPanel connectorPanel;
				SQLConnectorStatusPanel statusPanel;
				for (int i = 0; i < connectorPanelList.Count; i++)
				{
					connectorPanel = (ConnectorPanel)connectorPanelList[i];
					if (connectorPanel.connectorId == connectorId)
					{
						statusPanel = connectorPanel.statusPanel;
						statusPanel.PostMessageToUserInterface(message);
					}
				}
			}
		}

		public void RemoveStatusPanel(string pluginId)
		{
			ArrayList removeList = new ArrayList();
			foreach (ConnectorPanel connectorPanel in connectorPanelList)
			{
				if (connectorPanel.connectorId == pluginId)
				{
					removeList.Add(connectorPanel);
				}
			}
			foreach (ConnectorPanel connectorPanel in removeList)
			{
				connectorPanelList.Remove(connectorPanel);
			}
		}



		#endregion
	}
}
