using System.Collections;
using System.Windows.Forms;
using WeldadorMessageServer;
using Weldador;

namespace GsmModemGateway
{
	/// <summary>
	/// Gateway Plugin User Interface. 
	/// 
	/// The Weldador Message Server loads the Gateway User Interface as part of its plug-in support.
	/// The Gateway User Interface includes a reference to the user controls used for the plug-in installation procedure
	/// and also the user controls for the gateway status panel.
	/// 
	/// Any messages from the gateway user interface tips must be sent through the 'Destination' property.
	/// 
	/// </summary>
	public class GatewayUserInterface : IPluginUserInterface
	{

		private IPluginHost pluginHost;
		private string manifest = "";

		private class GatewayPanel
		{
			public GsmModemGatewayStatusPanel statusPanel;
			public string gatewayId = "";
		}

		private ArrayList gatewayPanelList = new ArrayList();
		private GsmModemGatewayDialogPages setupDialogPages = new GsmModemGatewayDialogPages();
		private GsmModemGatewayWizardPages setupWizardPages = new GsmModemGatewayWizardPages();

		//Test response from the modem.
		private Hashtable gsmModemSearchResult = new Hashtable();

		/// <summary>
		/// Gateway User Interface Constructor.
		/// </summary>
		public GatewayUserInterface()
		{
			manifest = PluginData.GetManifest();
		}

		/// <summary>
		/// PluginHost property implementation.
		/// </summary>
		public IPluginHost PluginHost
		{
			// Reads the host back from the wizard pages. After SetupWizardPages builds a new
			// control, this returns the value copied onto that control from pluginHost.
			get { return this.setupWizardPages.PluginHost; }
			// The host is kept here as well, because the dialog, wizard and status controls are
			// rebuilt later and each needs the host copied onto it.
			set { this.pluginHost = value; this.setupWizardPages.PluginHost = value; }
		}

		/// <summary>
		/// Manifest property implementation.
		/// Following the initial manifest read, the property holds the current in-memory manifest.
		/// </summary>
		public string Manifest
		{
			get { return this.manifest; }
		}

		/// <summary>
		/// Configuration property implementation.
		/// 
		/// Reading the property returns the task configuration as an XML string.
		/// Writing the property with an XML string retrieved previously causes the plug-in to load the settings.
		/// 
		/// </summary>
		public string Configuration
		{
			get { return this.setupDialogPages.Configuration; }
			set { this.setupDialogPages.Configuration = value; }
		}

		/// <summary>
		/// SetupDialogPages property implementation
		/// </summary>
		public UserControl SetupDialogPages
		{
			get
			{
				// A new dialog control is built on every read. Configuration reads and writes, and
				// "SetupDialog" messages, then act on this newest instance, not on any earlier
				// one.
				this.setupDialogPages = new GsmModemGatewayDialogPages();
				this.setupDialogPages.PluginHost = pluginHost;
				return this.setupDialogPages;
			}
		}

		/// <summary>
		/// SetupWizardPages property implementation.
		/// </summary>
		public UserControl SetupWizardPages
		{
			get
			{
				// A new wizard control is built on every read, so messages posted to "SetupWizard"
				// reach only the control returned most recently.
				this.setupWizardPages = new GsmModemGatewayWizardPages();
				// Seeds the wizard with the last "SearchGsmModem" result. Before any search has
				// run, this is the empty Hashtable created at field initialisation.
				this.setupWizardPages.InitialGsmModemSetup = this.gsmModemSearchResult;
				this.setupWizardPages.PluginHost = pluginHost;

				return this.setupWizardPages;
			}
		}

		/// <summary>
		/// RemoveWizardPages property implementation.
		/// Returns null.
		/// </summary>
		public UserControl RemoveWizardPages
		{
			get { return null; }
		}

		/// <summary>
		/// AddStatusPanel method implementation.
		/// </summary>
		/// <param name="pluginId">Plugin ID</param>
		/// <returns>UserControl representing the Status panel</returns>
		public UserControl AddStatusPanel(string pluginId)
		{
			//Remove the status panel for the plugin if it already exists.

			ArrayList deletePanels = new ArrayList();

			// Re-adding an id replaces its entry, which keeps at most one panel per gateway id in
			// the list.
			foreach (GatewayPanel gp in gatewayPanelList)
			{
				if (gp.gatewayId == pluginId)
				{
					deletePanels.Add(gp);
				}
			}

			// Matches are collected first and removed in a second pass, because removing from an
			// ArrayList while a foreach runs over it throws InvalidOperationException.
			foreach (GatewayPanel gp in deletePanels)
			{
				gatewayPanelList.Remove(gp);
			}

			//Add a new status panel.
			GatewayPanel newGatewayPanel = new GatewayPanel();

			newGatewayPanel.gatewayId = pluginId;
			newGatewayPanel.statusPanel = new GsmModemGatewayStatusPanel(pluginId);

			// Uses the host stored at this point. A panel added before PluginHost is set gets a
			// null host.
			newGatewayPanel.statusPanel.PluginHost = this.pluginHost;
			gatewayPanelList.Add(newGatewayPanel);

			return newGatewayPanel.statusPanel;
		}


		/// <summary>
		/// PostMessageToUserInterface method implementation.
		/// 
		/// The Gateway Plugin can send messages to its UI components that can be picked up by the
		/// PostMessageToUserInterface, for example when updating statistics on a status panel.
		/// 
		/// </summary>
		/// <param name="message">Message in hashtable format.s</param>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// A message without a "Destination" key yields "", which matches no branch, so the
			// message is dropped.
			string destinationPanel = ThreadBase.GetHashtableValue(message, "Destination", "");

			if (destinationPanel == "SetupWizard")
			{
				this.setupWizardPages.PostMessageToUserInterface(message);

				//Check if the gateway setup wizard test was just completed.
				if (ThreadBase.GetHashtableValue(message, "GatewayTestCommand", "") == "SearchGsmModem")
				{
					//Store the result so it can be passed to the GatewayWizardControl.
					this.gsmModemSearchResult = message;
				}
			}
			else if (destinationPanel == "SetupDialog")
			{
				this.setupDialogPages.PostMessageToUserInterface(message);
			}
			else if (destinationPanel == "StatusPanel")
			{
				//Get the plugin ID field from the message.
				string message_id = ThreadBase.GetHashtableValue(message, "ModuleId", "");

				GsmModemGatewayStatusPanel gsmModemGatewayStatusPanel;

				foreach (GatewayPanel gp in gatewayPanelList)
				{
					//Find a matching plugin ID in the list.
					if (gp.gatewayId == message_id)
					{
						gsmModemGatewayStatusPanel = gp.statusPanel;
						gsmModemGatewayStatusPanel.PostMessageToUserInterface(message);
						// At most one panel exists per id, because AddStatusPanel removes
						// duplicates, so stopping at the first match loses nothing.
						break;
					}
				}
			}
		}

		/// <summary>
		/// RemoveStatusPanel method implementation.
		/// </summary>
		/// <param name="pluginId">Plugin ID</param>
		public void RemoveStatusPanel(string pluginId)
		{
			// Uses the same two-pass removal as AddStatusPanel. An unknown id removes nothing.
			ArrayList deletePanels = new ArrayList();

			foreach (GatewayPanel gp in gatewayPanelList)
			{
				if (gp.gatewayId == pluginId)
				{
					deletePanels.Add(gp);
				}
			}

			foreach (GatewayPanel gp in deletePanels)
			{
				gatewayPanelList.Remove(gp);
			}
		}
	}
}
