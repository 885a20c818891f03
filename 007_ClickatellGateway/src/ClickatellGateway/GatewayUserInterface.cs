/*
 * Connects the host's user-interface calls to this plugin's setup dialog, setup wizard and
 * per-module status panels. The dialog and wizard pages are recreated each time the host asks for
 * them, and the stored plugin host is attached to each new instance. Messages from the host are
 * routed by their "Destination" value to the current wizard, the current dialog, or the status
 * panel registered under the message's "ModuleId". Status panels are kept in a list keyed by
 * plugin id, with at most one panel per id.
 */
using System.Collections;
using System.Windows.Forms;


namespace ClickatellGateway
{
	// Dialog and wizard interface header
	public class GatewayUserInterface : WeldadorMessageServer.IPluginUserInterface
	{
		private class GatewayPanel
		{
			public ClickatellGatewayStatusPanel statusPanel;
			public string gatewayId = "";
		}

		/// <summary>
		/// Kept here so that pages and panels created later get the same host.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost;
		private string manifest = "";
		ArrayList gatewayPanelList = new ArrayList();
		private ClickatellGatewayDialogPages setupDialogPages = new ClickatellGatewayDialogPages();
		private ClickatellGatewayWizardPages setupWizardPages = new ClickatellGatewayWizardPages();

		public GatewayUserInterface()
		{
			manifest = PluginData.GetManifest();
		}

		/// <summary>
		/// The getter reads the host back from the current wizard pages, which the setter and the
		/// SetupWizardPages getter both keep equal to pluginHost.
		/// </summary>
		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return setupWizardPages.PluginHost; }
			set 
			{
				pluginHost = value;
				setupWizardPages.PluginHost = value;
			}
		}

		public string Manifest
		{
			get { return manifest; }
		}

		//Configuration
		public string Configuration
		{
			// Forwards to the current dialog pages instance. Reading SetupDialogPages replaces
			// that instance, so a value set before that read is not carried onto the new pages.
			get { return setupDialogPages.Configuration; }
			set { setupDialogPages.Configuration = value; }
		}

		public UserControl SetupDialogPages
		{
			get { 
				// A new instance on every read means later dialog messages from
				// PostMessageToUserInterface go to the most recently returned pages.
				setupDialogPages = new ClickatellGatewayDialogPages();
				setupDialogPages.PluginHost = pluginHost;
				return setupDialogPages;
			}
		}

		public UserControl SetupWizardPages
		{
			get { 
				setupWizardPages = new ClickatellGatewayWizardPages();
				setupWizardPages.PluginHost = pluginHost;
				return setupWizardPages;
			}
		}

		public UserControl RemoveWizardPages
		{
			get { return null; }
		}

		public UserControl AddStatusPanel(string pluginId)
		{
			//Remove panel if already exist, this will happen if a module is added, a panel is shown and 
			//then the module is removed and another added, always reusing the same pluginId.
			ArrayList removeGatewayPanel = new ArrayList();
			// Matches are collected first and removed in a second pass, because removing from an
			// ArrayList while a foreach enumerates it throws InvalidOperationException.
			foreach (GatewayPanel gatewayPanel in gatewayPanelList)
			{
				if (gatewayPanel.gatewayId == pluginId)
					removeGatewayPanel.Add(gatewayPanel);
			}

			foreach (GatewayPanel gatewayPanel in removeGatewayPanel)
			{
				gatewayPanelList.Remove(gatewayPanel);
			}

			GatewayPanel gateway = new GatewayPanel();
			gateway.gatewayId = pluginId;
			gateway.statusPanel = new ClickatellGatewayStatusPanel(pluginId);
			gateway.statusPanel.PluginHost = pluginHost;
			gatewayPanelList.Add(gateway);

			return gateway.statusPanel;
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			// A message whose Destination matches none of the three names below is ignored.
			string destination = Weldador.ThreadBase.GetHashtableValue(message, "Destination", "");

			if (destination == "SetupWizard")
			{
				setupWizardPages.PostMessageToUserInterface(message);
				return;
			}

			if (destination == "SetupDialog")
			{
				setupDialogPages.PostMessageToUserInterface(message);
				return;
			}

			if (destination == "StatusPanel")
			{
				string gatewayId = Weldador.ThreadBase.GetHashtableValue(message, "ModuleId", "");

				// Every panel with this id receives the message; AddStatusPanel keeps at most one
				// such panel.
				for (int i = 0; i < gatewayPanelList.Count; i++)
				{
					GatewayPanel gateway = (GatewayPanel)gatewayPanelList[i];
					if (gateway.gatewayId == gatewayId)
					{
						ClickatellGatewayStatusPanel statusPanel = (ClickatellGatewayStatusPanel)gateway.statusPanel;
						statusPanel.PostMessageToUserInterface(message);
					}
				}
			}
		}

		/// <summary>
		/// Only the list's reference is dropped; the control itself is not disposed here.
		/// </summary>
		public void RemoveStatusPanel(string pluginId)
		{
			//Remove the panel from list
			ArrayList removeGatewayPanel = new ArrayList();
			foreach (GatewayPanel gatewayPanel in gatewayPanelList)
			{
				if (gatewayPanel.gatewayId == pluginId)
					removeGatewayPanel.Add(gatewayPanel);
			}

			//Remove and destroy panels
			foreach (GatewayPanel gatewayPanel in removeGatewayPanel)
			{
				gatewayPanelList.Remove(gatewayPanel);
			}
		}
	}
}
