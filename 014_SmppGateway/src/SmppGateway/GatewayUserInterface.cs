/*
 * Serves as the SMPP gateway plugin's user-interface side. It hands the host setup dialog and
 * wizard pages, keeps a status panel for each gateway id, and routes incoming message tables by
 * their "Destination" entry. The host given through PluginHost is passed to each page or panel
 * created afterward, so it should be set before pages or panels are requested.
 */
using System.Collections;
using System.Windows.Forms;
using Weldador;
using WeldadorMessageServer;

namespace SmppGateway
{
	public class GatewayUserInterface : IPluginUserInterface
	{
		/// <summary>
		/// Pairs a status panel with the gateway id it was created for, and that id is the key used
		/// for routing and removal.
		/// </summary>
		private class GatewayPanel
		{
			public SmppGatewayStatusPanel statusPanel = null;
			public string gatewayId = "";
		}

		private IPluginHost pluginHost = null;
		private string manifest = "";
		private ArrayList gatewayPanelList = new ArrayList();
		private SmppGatewayDialogPages setupDialogPages = new SmppGatewayDialogPages();
		private SmppGatewayWizardPages setupWizardPages = new SmppGatewayWizardPages();
	
		public GatewayUserInterface()
		{
			// Get plugin information. This is stored in "Resources/info.xml"
			manifest = PluginData.GetManifest();
		}

		public IPluginHost PluginHost
		{
			// Reads the host back from the current wizard pages, which get it on set and again
			// each time SetupWizardPages builds a new instance.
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

		public string Configuration
		{
			get { return setupDialogPages.Configuration; }
			set { setupDialogPages.Configuration = value; }
		}

		public UserControl SetupDialogPages
		{
			get
			{
				// A new instance is built on every read and replaces the field, so Configuration
				// and SetupDialog messages reach whichever instance was returned last.
				setupDialogPages = new SmppGatewayDialogPages();
				setupDialogPages.PluginHost = pluginHost;
				return setupDialogPages;
			}
		}

		public UserControl SetupWizardPages
		{
			get
			{
				setupWizardPages = new SmppGatewayWizardPages();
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
			GatewayPanel gatewayPanel;
			ArrayList panelRemoveList = new ArrayList();

			// Matches are collected first and removed in a second pass, because removing from an
			// ArrayList inside its own foreach throws. This leaves at most one panel per id.
			foreach (GatewayPanel panel in gatewayPanelList)
			{
				if (panel.gatewayId == pluginId)
				{
					panelRemoveList.Add(panel);
				}
			}

			foreach (GatewayPanel panel in panelRemoveList)
			{
				gatewayPanelList.Remove(panel);
			}

			gatewayPanel = new GatewayPanel();
			gatewayPanel.gatewayId = pluginId;
			gatewayPanel.statusPanel = new SmppGatewayStatusPanel(pluginId);
			gatewayPanel.statusPanel.PluginHost = pluginHost;
			gatewayPanelList.Add(gatewayPanel);

			return gatewayPanel.statusPanel;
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
				int i;
				GatewayPanel panel;
				SmppGatewayStatusPanel statusPanel;
				string pluginId = ThreadBase.GetHashtableValue(message, "ModuleId", "");

				// Each panel whose id matches the "ModuleId" entry receives the message. With no
				// match the message is dropped, as are messages with any other Destination.
				for (i = 0; i < gatewayPanelList.Count; i++)
				{
					panel = (GatewayPanel)gatewayPanelList[i];
					if (panel.gatewayId == pluginId)
					{
						statusPanel = panel.statusPanel;
						statusPanel.PostMessageToUserInterface(message);
					}
				}
			}
		}

		public void RemoveStatusPanel(string pluginId)
		{
			ArrayList panelRemoveList = new ArrayList();

			foreach (GatewayPanel panel in gatewayPanelList)
			{
				if (panel.gatewayId == pluginId)
				{
					panelRemoveList.Add(panel);
				}
			}

			foreach (GatewayPanel panel in panelRemoveList)
			{
				gatewayPanelList.Remove(panel);
			}
		}
	}
}
