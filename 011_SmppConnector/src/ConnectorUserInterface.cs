/*
 * Gives the host the plugin's setup dialog, setup wizard and per-connector status panels, and
 * routes host messages to them. Each time the host asks for the dialog or wizard, a new control is
 * built, so Configuration and routed messages reach only the most recently handed-out instance.
 * Status panels are kept in a list keyed by connector id, with at most one entry per id, and
 * messages are matched to panels by that id.
 */
using System.Collections;
using System.Windows.Forms;

namespace SmppConnector
{
	public class ConnectorUserInterface : WeldadorMessageServer.IPluginUserInterface
	{
		WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// Pairs a status panel with the connector id it was created for; that id is the lookup key
		/// for routing and removal.
		/// </summary>
		private class ConnectorPanel 
		{
			public SmppConnectorStatusPanel statusPanel;
			public string connectorId = "";
		}

		string manifest = "";
		ArrayList connectorPanelList = new ArrayList();
		SmppConnectorDialogPages setupDialogPages = new SmppConnectorDialogPages();
		SmppConnectorWizardPages setupWizardPages = new SmppConnectorWizardPages();

		public ConnectorUserInterface()
		{
			manifest = PluginData.GetManifest();
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return setupWizardPages.PluginHost; }
			// Keeping pluginHost lets dialog and wizard instances created later receive the same
			// host.
			set { pluginHost = value; setupWizardPages.PluginHost = value; }
		}

		public string Manifest
		{
			get { return manifest; }
		}

		public string Configuration
		{
			get { return setupDialogPages.Configuration; }
			set { setupDialogPages.Configuration = value; }
		}

		public System.Windows.Forms.UserControl SetupDialogPages
		{
			// Each read replaces the previous dialog instance, and a Configuration assigned to the
			// old one is not carried over, so assign it after this call.
			get { setupDialogPages = new SmppConnectorDialogPages(); setupDialogPages.PluginHost = pluginHost; return setupDialogPages; }
		}

		public System.Windows.Forms.UserControl SetupWizardPages
		{
			get { setupWizardPages = new SmppConnectorWizardPages(); setupWizardPages.PluginHost = pluginHost; return setupWizardPages; }
		}

		public System.Windows.Forms.UserControl RemoveWizardPages
		{
			get { return null; }
		}

		public System.Windows.Forms.UserControl AddStatusPanel(string pluginId)
		{
			// Removal takes two passes because an ArrayList cannot be changed while foreach
			// enumerates it.
			ArrayList removeList = new ArrayList();
			foreach(ConnectorPanel connectorPanel in connectorPanelList)
				if(connectorPanel.connectorId==pluginId) 
					removeList.Add(connectorPanel);
			foreach(ConnectorPanel connectorPanel in removeList)
				connectorPanelList.Remove(connectorPanel);

			ConnectorPanel newConnectorPanel = new ConnectorPanel();
			newConnectorPanel.connectorId = pluginId;
			newConnectorPanel.statusPanel = new SmppConnectorStatusPanel(pluginId);
			connectorPanelList.Add(newConnectorPanel);
			return newConnectorPanel.statusPanel;
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			// A missing or unrecognised Destination falls through every branch, and the message is
			// dropped.
			string destination = Weldador.ThreadBase.GetHashtableValue(message, "Destination", "");
			if(destination=="SetupWizard")
			{
				setupWizardPages.PostMessageToUserInterface(message);
				return;
			}
			if(destination=="SetupDialog")
			{
				setupDialogPages.PostMessageToUserInterface(message);
				return;
			}
			if(destination=="StatusPanel")
			{
				string connectorId = Weldador.ThreadBase.GetHashtableValue(message, "ModuleId", "");
				for(int i = 0; i < connectorPanelList.Count; i++) 
				{
					ConnectorPanel connectorPanel = (ConnectorPanel)connectorPanelList[i];
					if(connectorPanel.connectorId == connectorId)
					{
						SmppConnectorStatusPanel statusPanel = (SmppConnectorStatusPanel)connectorPanel.statusPanel;
						statusPanel.PostMessageToUserInterface(message);
					}
				}
				return;
			}
		}

		public void RemoveStatusPanel(string pluginId)
		{
			ArrayList removeList = new ArrayList();
			foreach(ConnectorPanel connectorPanel in connectorPanelList)
				if(connectorPanel.connectorId==pluginId) 
					removeList.Add(connectorPanel);
			foreach(ConnectorPanel connectorPanel in removeList)
				connectorPanelList.Remove(connectorPanel);
		}
	}
}
