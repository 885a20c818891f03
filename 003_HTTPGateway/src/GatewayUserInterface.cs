/*
 * Supplies the host with this plugin's setup dialog, setup wizard and per-gateway status panels,
 * and routes incoming message tables to whichever of them the message names. The host object set
 * through PluginHost is stored and passed to each page or panel as it is created, so it should be
 * set before any of them is requested. Status panels are kept in a list keyed by gateway id.
 * Adding a panel first drops any earlier panel for that id, so the list holds at most one panel
 * per id.
 */
using System.Collections;
using System.Windows.Forms;
using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
    public class GatewayUserInterface : IPluginUserInterface
    {
        /// <summary>
        /// Pairs a status panel with the gateway id used to find it when messages or removals
        /// arrive.
        /// </summary>
        class GatewayPanel
        {
            public HTTPGatewayStatusPanel statusPanel;
            public string gatewayId = "";
        }
        private IPluginHost pluginHost;
        private string manifest = "";

        private ArrayList gatewayPanelList = new ArrayList();

        /// <summary>
        /// Each read of SetupDialogPages or SetupWizardPages replaces its object with a fresh
        /// instance, so these fields refer to the most recently returned pages.
        /// </summary>
        private HTTPGatewayDialogPages setupDialogPages = new HTTPGatewayDialogPages();
        private HTTPGatewayWizardPages setupWizardPages = new HTTPGatewayWizardPages();

        public GatewayUserInterface()
        {
            manifest = PluginData.GetManifest();
        }
        public IPluginHost PluginHost
        {
            get
            {
                // Reads the host back from the wizard pages, which the setter keeps in step with
                // the field.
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
        /// <summary>
        /// Goes to the dialog page object current at the time of the call, so a value set before
        /// SetupDialogPages is read is lost when that getter swaps in a new instance.
        /// </summary>
        public string Configuration
        {
            get
            {
                return setupDialogPages.Configuration;
            }
            set
            {
                this.setupDialogPages.Configuration = value;
            }
        }
        public UserControl SetupDialogPages
        {
            get
            {
                this.setupDialogPages = new HTTPGatewayDialogPages();
                this.setupDialogPages.PluginHost = pluginHost;
                return this.setupDialogPages;
            }
        }
        public UserControl SetupWizardPages
        {
            get
            {
                this.setupWizardPages = new HTTPGatewayWizardPages();
                this.setupWizardPages.PluginHost = pluginHost;
                return setupWizardPages;
            }
        }
        public UserControl RemoveWizardPages
        {
            get
            {
                // The host gets no removal pages from this plugin.
                return null;
            }
        }
        public UserControl AddStatusPanel(string pluginId)
        {
            GatewayPanel gatewayPanel = null;

            // Matches are gathered first and removed in a second pass because removing from an
            // ArrayList inside its own foreach throws an InvalidOperationException.
            ArrayList usedGatewayPanelList = new ArrayList();
            foreach (GatewayPanel panel in this.gatewayPanelList)
            {
                if (panel.gatewayId == pluginId)
                {
                    usedGatewayPanelList.Add(panel);
                }
            }
            foreach (GatewayPanel panel in usedGatewayPanelList)
            {
                gatewayPanelList.Remove(panel);
            }

            gatewayPanel = new GatewayPanel();

            gatewayPanel.gatewayId = pluginId;
            gatewayPanel.statusPanel = new HTTPGatewayStatusPanel(pluginId);
            gatewayPanel.statusPanel.PluginHost = pluginHost;
            gatewayPanelList.Add(gatewayPanel);

            return gatewayPanel.statusPanel;
        }
        /// <summary>
        /// Routes by the Destination entry, which defaults to an empty string when missing; any
        /// value other than the three handled names is ignored. For StatusPanel, the ModuleId entry
        /// picks the panel, and a message for an id with no panel is dropped.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            string destination = ThreadBase.GetHashtableValue(message, "Destination", "");
            if (destination == "SetupWizard")
            {
                this.setupWizardPages.PostMessageToUserInterface(message);
            }
            else if (destination == "SetupDialog")
            {
                this.setupDialogPages.PostMessageToUserInterface(message);
            }
            else if (destination == "StatusPanel")
            {
                GatewayPanel gatewayPanel = null;
                string gatewayId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
                for (int i = 0; i < gatewayPanelList.Count; i++)
                {
                    gatewayPanel = (GatewayPanel)gatewayPanelList[i];
                    if (gatewayPanel.gatewayId == gatewayId)
                    {
                        HTTPGatewayStatusPanel statusPanel = gatewayPanel.statusPanel;
                        statusPanel.PostMessageToUserInterface(message);
                    }
                }
            }
        }
        /// <summary>
        /// Only drops the list entries for this id, after which StatusPanel messages for that id
        /// are no longer delivered.
        /// </summary>
        public void RemoveStatusPanel(string pluginId)
        {
            ArrayList usedGatewayPanelList = new ArrayList();
            foreach (GatewayPanel panel in this.gatewayPanelList)
            {
                if (panel.gatewayId == pluginId)
                {
                    usedGatewayPanelList.Add(panel);
                }
            }
            foreach (GatewayPanel panel in usedGatewayPanelList)
            {
                gatewayPanelList.Remove(panel);
            }
        }
    }
}
