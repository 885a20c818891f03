/*
 * Acts as the plugin's user interface toward the host: it reads the manifest once at construction,
 * hands out setup dialog and wizard controls, keeps one status panel per connector id, and routes
 * host messages by their Destination value. The dialog and wizard getters build a fresh control on
 * each call and store it, so later Configuration access and routed messages reach only the most
 * recently handed-out control. The host reference is kept here and copied into each new control,
 * so PluginHost should be set before those getters are used.
 */
using System.Collections;
using System.Windows.Forms;
using Weldador;
using WeldadorMessageServer;
using Microsoft.Win32;

namespace ScriptingConnector
{
	/// <summary>
	/// Summary description for ScriptingConnector.
	/// </summary>
	public class ConnectorUserInterface : WeldadorMessageServer.IPluginUserInterface
	{
		private WeldadorMessageServer.IPluginHost pluginHost;

		private string manifest = "";

		/// <summary>
		/// Pairs a status panel with the connector id it was created for; that id is the key for
		/// both message routing and removal.
		/// </summary>
		private class ConnectorPanel
		{
			public ScriptingConnectorStatusPanel statusPanel;
			public string connectorId = "";
		}
		
		private ArrayList connectorPanelList = new ArrayList();

		private ScriptingConnectorDialogPages setupDialogPages = new ScriptingConnectorDialogPages();
		private ScriptingConnectorWizardPages setupWizardPages = new ScriptingConnectorWizardPages();

		public ConnectorUserInterface()
		{
			this.manifest = PluginData.GetManifest();
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			// Reads back through the wizard control, which holds the same reference because both
			// the setter and the SetupWizardPages getter copy it there.
			get { return this.setupWizardPages.PluginHost; }
			set 
			{ 
				this.pluginHost = value;
				this.setupWizardPages.PluginHost = value;
			}
		}
		
		public string Manifest
		{
			get { return this.manifest; }
		}

		public string Configuration
		{
			// Applies to whichever dialog control is currently held; a value set before the
			// SetupDialogPages getter runs stays on the instance that getter replaces.
			get { return this.setupDialogPages.Configuration; }
			set { this.setupDialogPages.Configuration = value; }
		}

		public System.Windows.Forms.UserControl SetupDialogPages
		{
			get 
			{ 
				setupDialogPages = new ScriptingConnectorDialogPages();
				setupDialogPages.PluginHost = this.pluginHost;
				return setupDialogPages; 
			}
		}

		public System.Windows.Forms.UserControl SetupWizardPages
		{
			get 
			{ 
				this.setupWizardPages = new ScriptingConnectorWizardPages();
				this.setupWizardPages.PluginHost = this.pluginHost;
				return setupWizardPages; 
			}
		}
		public System.Windows.Forms.UserControl RemoveWizardPages
		{
			get { return null; }
		}
		/// <summary>
		/// Replaces rather than duplicates: existing entries with this id are dropped first, so the
		/// list holds at most one panel per id as long as panels are added only here.
		/// </summary>
		public System.Windows.Forms.UserControl AddStatusPanel(string pluginId)
		{
			// Remove old panels
			ArrayList connectorPanelsToRemoveList = new ArrayList();
			foreach (ConnectorPanel connectorPanel in this.connectorPanelList)
			{
				if (connectorPanel.connectorId == pluginId)
				{
					connectorPanelsToRemoveList.Add(connectorPanel);
				}
			}
			foreach (ConnectorPanel connectorPanel in connectorPanelsToRemoveList)
			{
				this.connectorPanelList.Remove(connectorPanel);
			}

			ConnectorPanel connector = new ConnectorPanel();
			connector.connectorId = pluginId;
			connector.statusPanel = new ScriptingConnectorStatusPanel(pluginId);

			this.connectorPanelList.Add(connector);
			return connector.statusPanel;
		}

        /// <summary>
        /// A message whose Destination matches none of the three cases is ignored; status messages
        /// reach each panel whose id equals ModuleId.
        /// </summary>
        public	void PostMessageToUserInterface(Hashtable message)
		{
			string moduleDestination = ThreadBase.GetHashtableValue(message, "Destination", "");
			if (moduleDestination == "SetupWizard")
			{
				this.setupWizardPages.PostMessageToUserInterface(message);
			}
			else if (moduleDestination == "SetupDialog")
			{
				this.setupDialogPages.PostMessageToUserInterface(message);
			}
			else if (moduleDestination == "StatusPanel")
			{
				string moduleId = ThreadBase.GetHashtableValue(message, "ModuleId", "");

				for (int i = 0; i < this.connectorPanelList.Count; i++)
				{
					ConnectorPanel connectorPanel = (ConnectorPanel)(this.connectorPanelList[i]);
					if (connectorPanel.connectorId == moduleId)
					{
						ScriptingConnectorStatusPanel statusPanel = connectorPanel.statusPanel;
						statusPanel.PostMessageToUserInterface(message);
					}
				}
			}
		}
        public void RemoveStatusPanel(string pluginId)
        {
			// Matches are gathered first and removed in a second loop, because removing from an
			// ArrayList while a foreach enumerates it throws InvalidOperationException.
			ArrayList connectorPanelsToRemoveList = new ArrayList();
			foreach (ConnectorPanel connectorPanel in this.connectorPanelList)
			{
				if (connectorPanel.connectorId == pluginId)
				{
					connectorPanelsToRemoveList.Add(connectorPanel);
				}
			}
			foreach (ConnectorPanel connectorPanel in connectorPanelsToRemoveList)
			{
				this.connectorPanelList.Remove(connectorPanel);
			}
        }
	}
}
