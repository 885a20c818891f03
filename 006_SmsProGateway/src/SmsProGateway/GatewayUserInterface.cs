/*
 * Connects the gateway's setup dialog, setup wizard and per-gateway status panels to the host's
 * plugin user-interface contract. It keeps the host reference so that each newly built page or
 * panel receives it. The SetupDialogPages and SetupWizardPages getters replace the instance they
 * hold, so Configuration and posted setup messages reach whichever page was fetched last. Status
 * panels are kept in a list keyed by plugin id. PostMessageToUserInterface routes a message table
 * by its Destination entry to the wizard, the dialog, or the panels whose id matches ModuleId.
 */
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace SmsProGateway {
public class GatewayUserInterface : WeldadorMessageServer.IPluginUserInterface {

	// Members
	
	private WeldadorMessageServer.IPluginHost pluginHost;

	/// <summary>
	/// Pairs a status panel with the plugin id it was created for, so that routed messages and
	/// removals can find it.
	/// </summary>
	private class GatewayPanel {
		public SmsProGatewayStatusPanel statusPanel;
		public string gatewayId = "";
	}
	private ArrayList gatewayPanelList = new ArrayList();
	
	private string manifest = "";

	private SmsProGatewayDialogPages setupDialogPages = new SmsProGatewayDialogPages();
	private SmsProGatewayWizardPages setupWizardPages = new SmsProGatewayWizardPages();
	
	// Constructors
	
	public GatewayUserInterface() {
		manifest = PluginData.GetManifest();
	}
	
	// Properties
	
	public WeldadorMessageServer.IPluginHost PluginHost {
		get {
			// Read back from the current wizard pages rather than the field; each page getter
			// copies the field into its new instance, so the two agree.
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
			// Each read builds a new control, so any configuration set on the previous instance is
			// dropped.
			setupDialogPages = new SmsProGatewayDialogPages();
			setupDialogPages.PluginHost = pluginHost;
			return setupDialogPages;
		}
	}
	public UserControl SetupWizardPages {
		get {
			setupWizardPages = new SmsProGatewayWizardPages();
			setupWizardPages.PluginHost = pluginHost;
			return setupWizardPages;
		}
	}
	public UserControl RemoveWizardPages {
		get {
			return null;
		}
	}
	public UserControl AddStatusPanel(string pluginId) {
		// Existing panels for this id are removed first, so at most one panel per id remains after
		// the call. Matches are collected before removal because changing an ArrayList while
		// enumerating it throws.
		ArrayList removePanelList = new ArrayList();
		foreach (GatewayPanel gatewayPanel in gatewayPanelList) {
			if (gatewayPanel.gatewayId == pluginId) {
				removePanelList.Add(gatewayPanel);
			}
		}
		foreach (GatewayPanel gatewayPanel in removePanelList) {
			gatewayPanelList.Remove(gatewayPanel);
		}

		GatewayPanel panel = new GatewayPanel();
		panel.gatewayId = pluginId;
		panel.statusPanel = new SmsProGatewayStatusPanel(pluginId);
		panel.statusPanel.PluginHost = pluginHost;
		gatewayPanelList.Add(panel);

		return panel.statusPanel;
	}
	public void PostMessageToUserInterface(Hashtable message) {
		string destination = ThreadBase.GetHashtableValue(message, "Destination", "");
		if (destination == "SetupWizard") {
			setupWizardPages.PostMessageToUserInterface(message);
		} else if (destination == "SetupDialog") {
			setupDialogPages.PostMessageToUserInterface(message);
		} else if (destination == "StatusPanel") {
			GatewayPanel gatewayPanel;
			SmsProGatewayStatusPanel statusPanel;
			string pluginId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
			// Every panel with the id receives the message, although AddStatusPanel leaves at most
			// one.
			for (int i=0; i < gatewayPanelList.Count; i++) {
				gatewayPanel = (GatewayPanel)gatewayPanelList[i];
				if (gatewayPanel.gatewayId == pluginId) {
					statusPanel = gatewayPanel.statusPanel;
					statusPanel.PostMessageToUserInterface(message);
				}
			}
		}
	}
	public void RemoveStatusPanel(string pluginId) {
		ArrayList removePanelList = new ArrayList();
		foreach (GatewayPanel gatewayPanel in gatewayPanelList) {
			if (gatewayPanel.gatewayId == pluginId) {
				removePanelList.Add(gatewayPanel);
			}
		}
		foreach (GatewayPanel gatewayPanel in removePanelList) {
			gatewayPanelList.Remove(gatewayPanel);
		}
	}
}
}
