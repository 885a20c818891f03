/*
 * Adapts the paging gateway's setup and status controls to the host's plugin user-interface
 * contract. It holds one dialog-pages control and one wizard-pages control at a time, and rebuilds
 * each whenever the host asks for it. Status panels are kept in a list keyed by plugin id. The
 * "Destination" entry of each posted message selects the wizard, the dialog or, together with
 * "ModuleId", the matching status panel. The host reference set through PluginHost is stored so
 * that every control built later receives it.
 */
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace PagingGateway
{
    public class GatewayUserInterface : WeldadorMessageServer.IPluginUserInterface
    {
        /// <summary>
        /// Pairs a status panel with the plugin id it was created for, so that messages and
        /// removals can find it by id.
        /// </summary>
        private class GatewayPanel
        {
            public PagingGatewayStatusPanel statusPanel;
            public string gatewayId = "";
        }


        private PagingGatewayDialogPages setupDialogPages;
        private PagingGatewayWizardPages setupWizardPages;

        private WeldadorMessageServer.IPluginHost pluginHost;

        private string manifest = "";

        /// <summary>
        /// Holds GatewayPanel entries, and AddStatusPanel keeps at most one entry per id.
        /// </summary>
        private ArrayList gatewayPanelList = new ArrayList();

        public GatewayUserInterface()
        {
            // These first instances let Configuration and PluginHost work before the host has
            // asked for any control.
            this.setupDialogPages = new PagingGatewayDialogPages();
            this.setupWizardPages = new PagingGatewayWizardPages();

            this.manifest = PluginData.GetManifest();
        }

        public WeldadorMessageServer.IPluginHost PluginHost
        {
            get
            {
                // Reads the host back from the current wizard pages, which hold the same value as
                // the stored field because SetupWizardPages copies that field into each new
                // instance.
                return this.setupWizardPages.PluginHost;
            }
            set
            {
                this.pluginHost = value;
                this.setupWizardPages.PluginHost = value;
            }
        }

        public string Manifest
        {
            get
            {
                return this.manifest;
            }
        }

        public string Configuration
        {
            get
            {
                // Reads and writes the current dialog-pages instance, so a value set before
                // SetupDialogPages is read belongs to the instance that getter replaces.
                return this.setupDialogPages.Configuration;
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
                // Every read builds a new control, which also becomes the target for "SetupDialog"
                // messages; PluginHost must be set first or the control gets a null host.
                this.setupDialogPages = new PagingGatewayDialogPages();
                this.setupDialogPages.PluginHost = this.pluginHost;
                return this.setupDialogPages;
            }
        }

        public UserControl SetupWizardPages
        {
            get
            {
                // Same as SetupDialogPages: each read replaces the control that receives
                // "SetupWizard" messages.
                this.setupWizardPages = new PagingGatewayWizardPages();
                this.setupWizardPages.PluginHost = this.pluginHost;
                return this.setupWizardPages;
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
            // Remove possible old status panel
            ArrayList gatewayPanelsToRemove = new ArrayList();
            // Matches are gathered first and removed in a second loop, because removing from an
            // ArrayList inside its foreach throws InvalidOperationException.
            foreach (GatewayPanel gatewayPanelToRemove in this.gatewayPanelList)
            {
                if (gatewayPanelToRemove.gatewayId == pluginId)
                {
                    gatewayPanelsToRemove.Add(gatewayPanelToRemove);
                }
            }

            foreach (GatewayPanel gatewayPanelToRemove in gatewayPanelsToRemove)
            {
                this.gatewayPanelList.Remove(gatewayPanelToRemove);
            }

            GatewayPanel gatewayPanel = new GatewayPanel();

            // Add new status panel
            gatewayPanel.gatewayId = pluginId;
            gatewayPanel.statusPanel = new PagingGatewayStatusPanel(pluginId);
            gatewayPanel.statusPanel.PluginHost = this.pluginHost;

            this.gatewayPanelList.Add(gatewayPanel);

            return gatewayPanel.statusPanel;
        }

        public void PostMessageToUserInterface(Hashtable message)
        {
            // A message without Destination yields "", which matches no branch, so the message is
            // dropped.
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
                // A missing ModuleId yields "" and reaches only panels created with an empty id.
                string moduleId = ThreadBase.GetHashtableValue(message, "ModuleId", "");
                for (int i = 0; i < this.gatewayPanelList.Count; i++)
                {
                    GatewayPanel gatewayPanel = (GatewayPanel)this.gatewayPanelList[i];
                    if (gatewayPanel.gatewayId == moduleId)
                    {
                        PagingGatewayStatusPanel pagingGatewayStatusPanel = gatewayPanel.statusPanel;
                        pagingGatewayStatusPanel.PostMessageToUserInterface(message);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same two-pass removal as AddStatusPanel, and an unknown id changes nothing.
        /// </summary>
        public void RemoveStatusPanel(string pluginId)
        {
            ArrayList gatewayPanelsToRemove = new ArrayList();
            foreach (GatewayPanel gatewayPanelToRemove in this.gatewayPanelList)
            {
                if (gatewayPanelToRemove.gatewayId == pluginId)
                {
                    gatewayPanelsToRemove.Add(gatewayPanelToRemove);
                }
            }

            foreach (GatewayPanel gatewayPanelToRemove in gatewayPanelsToRemove)
            {
                this.gatewayPanelList.Remove(gatewayPanelToRemove);
            }
        }
    }
}
