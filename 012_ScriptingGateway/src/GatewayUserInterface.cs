/*
 * Connects the scripting gateway plugin to the host's user interface by handing out setup dialog
 * pages, setup wizard pages and status panels keyed by plugin id, then routing messages to them by
 * their Destination key. The page properties build new controls on each read, so Configuration and
 * later messages reach only the latest instances.
 */
using Weldador;
using WeldadorMessageServer;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ScriptingGateway
{
	public class GatewayUserInterface : IPluginUserInterface
	{
		/// <summary>
		/// Pairs a status panel with the plugin id it was created for; that id is the key for
		/// replacement, routing and removal.
		/// </summary>
		private class GatewayPanel
		{
			public ScriptingGatewayStatusPanel statusPanel;
			public string gatewayId = "";
		}

		private IPluginHost pluginHost;

		private string manifest = "";

		public GatewayUserInterface ()
		{
			manifest = PluginData.GetManifest ();
		}

		ArrayList gatewayPanelList = new ArrayList ();
		private ScriptingGatewayDialogPages setupDialogPages = new ScriptingGatewayDialogPages ();
		private ScriptingGatewayWizardPages setupWizardPages = new ScriptingGatewayWizardPages ();

		public IPluginHost PluginHost {
			get {
				// Reads the host back from the current wizard pages rather than from the
				// pluginHost field.
				return setupWizardPages.PluginHost;
			}

			set {
				pluginHost = value;
				setupWizardPages.PluginHost = value;
			}
		}

		public string Manifest {
			get {
				return manifest;
			}
		}

		public string Configuration {
			get {
				return setupDialogPages.Configuration;
			}

			set {
				setupDialogPages.Configuration = value;
			}
		}

		public UserControl SetupDialogPages {
			get {
				// Each read replaces the previous dialog pages with a new instance wired to the
				// stored host.
				setupDialogPages = new  ScriptingGatewayDialogPages ();
				setupDialogPages.PluginHost = pluginHost;
				return setupDialogPages;
			}
		}

		public UserControl SetupWizardPages {
			get {
				setupWizardPages = new ScriptingGatewayWizardPages ();
				setupWizardPages.PluginHost = pluginHost;
				return setupWizardPages;
			}
		}

		public UserControl RemoveWizardPages {
			get {
				return null;
			}
		}

		public UserControl AddStatusPanel (string pluginId)
		{
			// Remove panel if it already exists
			ArrayList removePanels = new ArrayList ();
			// Matches are collected first and removed afterwards, because changing an ArrayList
			// while enumerating it makes the enumerator throw.
			foreach (GatewayPanel panelElement in gatewayPanelList) {
				if (panelElement.gatewayId == pluginId) {
					removePanels.Add (panelElement);
				}
			}

			foreach (GatewayPanel removePanel in removePanels) {
				gatewayPanelList.Remove (removePanel);
			}

			// Add new panel
			GatewayPanel panel = new GatewayPanel ();
			panel.gatewayId = pluginId;
			panel.statusPanel = new ScriptingGatewayStatusPanel (pluginId);

			// Add new panel to the list
			gatewayPanelList.Add (panel);

			// Return panel
			return panel.statusPanel;
		}

		/// <summary>
		/// A message whose Destination is missing or unrecognised matches none of the three checks
		/// and is dropped.
		/// </summary>
		public void PostMessageToUserInterface (Hashtable message)
		{
			// Destination
			string destination = ThreadBase.GetHashtableValue (message, "Destination", "");

			// Setup wizard
			if (destination == "SetupWizard") {
				setupWizardPages.PostMessageToUserInterface (message);
				return;
			}

			// Setup dialog
			if (destination == "SetupDialog") {
				setupDialogPages.PostMessageToUserInterface (message);
				return;
			}

			// Status panel
			if (destination == "StatusPanel") {
				string gatewayId = ThreadBase.GetHashtableValue (message, "ModuleId", "");
				// Every panel whose id equals ModuleId receives the message; a missing ModuleId
				// becomes "" and reaches only panels registered with an empty id.
				for (int i = 0; i < gatewayPanelList.Count; i++) {
					GatewayPanel panelElement = (GatewayPanel)gatewayPanelList [i];
					if (panelElement.gatewayId == gatewayId) {
						ScriptingGatewayStatusPanel statusPanel = panelElement.statusPanel;
						statusPanel.PostMessageToUserInterface (message);
					}
				}
				return;
			}
		}

		public void RemoveStatusPanel (string pluginId)
		{
			// Remove panel if it already exists
			ArrayList removePanels = new ArrayList ();
			foreach (GatewayPanel panelElement in gatewayPanelList) {
				if (panelElement.gatewayId == pluginId) {
					removePanels.Add (panelElement);
				}
			}

			foreach (GatewayPanel removePanel in removePanels) {
				gatewayPanelList.Remove (removePanel);
			}
		}
	}
}
