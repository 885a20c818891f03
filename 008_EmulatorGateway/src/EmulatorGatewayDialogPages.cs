/*
 * Lets a user edit one gateway's emulation settings in a property grid. The grid is bound to one
 * EmulationProperties object whose properties all read and write fields of a single GatewayInfo,
 * so an edit in the grid changes that GatewayInfo at once. Setting Configuration swaps in a newly
 * parsed GatewayInfo under the same bound object and refreshes the grid. Reading Configuration
 * serializes whatever the grid holds at that moment. InitializeComponent must run before the grid
 * is bound, because it is what creates the grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace EmulatorGateway
{
    /// <summary>
    /// Settings page for one gateway: every emulation option in a property grid, including those
    /// the wizard leaves at their defaults. The Configuration property round-trips them as
    /// GatewayInfo XML.
    /// </summary>
    public class EmulatorGatewayDialogPages : System.Windows.Forms.UserControl
    {
        private WeldadorMessageServer.IPluginHost pluginHost;
        /// <summary>
        /// Created with the field so the constructor can bind it to the grid. The same instance
        /// stays bound for the life of the control; only its info is replaced.
        /// </summary>
        private EmulatorGatewayDialogPages.EmulationProperties properties = new EmulatorGatewayDialogPages.EmulationProperties();
        public System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.PropertyGrid propertyGrid;

        /// <summary>
        /// Object shown in the property grid; its values are the GatewayInfo fields.
        /// </summary>
        class EmulationProperties
        {
            /// <summary>
            /// Starts as a new GatewayInfo, so the grid shows its default values until
            /// Configuration is set.
            /// </summary>
            public PluginData.GatewayInfo info = new PluginData.GatewayInfo();

            [Category("General"), Description("Log all gateway communication to a text file.")]
            public bool LogCommunicationToFile { get { return info.logCommunicationToFile; } set { info.logCommunicationToFile = value; } }

            [Category("General"), Description("Maximum batch size.")]
            public long MaximumBatchSize { get { return info.maximumBatchSize; } set { info.maximumBatchSize = value; } }

            [Category("General"), Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59.")]
            public string QuietHours { get { return info.quietHours; } set { info.quietHours = Weldador.PluginThread.NormalizeQuietHourList(value); } }

            [Category("General"), Description("Pass incoming messages through the HTTP callbacks.")]
            public bool EnableHTTPCallBacks { get { return info.enableHttpCallBacks; } set { info.enableHttpCallBacks = value; } }

            [Category("Send"), Description("Percentage (0-100) of messages that fail to send.")]
            public long FailedCallsPercentage { get { return info.failedCallsPercentage; } set { info.failedCallsPercentage = value; } }

            [Category("Send"), Description("Seconds each message takes to send.")]
            public long SendDelay { get { return info.sendDelay; } set { info.sendDelay = value; } }

            [Category("Send"), Description("Delivery reports come only when the server requests them.")]
            public bool StatusUpdateRequestNeeded { get { return info.statusUpdateRequestNeeded; } set { info.statusUpdateRequestNeeded = value; } }

            [Category("Send"), Description("Seconds from sending to the delivery report.")]
            public int DeliveryDelayTime { get { return info.deliveryDelayTime; } set { info.deliveryDelayTime = value; } }

            [Category("Send"), Description("Percentage (0-100) of delivery reports that report an error.")]
            public long DLRFailedCallsPercentage { get { return info.dlrFailedCallsPercentage; } set { info.dlrFailedCallsPercentage = value; } }

            [Category("Send"), Description("Each sent message also comes back as a received message.")]
            public bool LoopbackMessages { get { return info.loopbackMessages; } set { info.loopbackMessages = value; } }

            [Category("Receive"), Description("Number of messages received in each time period.")]
            public long MessageCount { get { return info.messageCount; } set { info.messageCount = value; } }

            [Category("Receive"), Description("Time period of the received messages.")]
            public PluginData.TimePeriod TimePeriod { get { return info.timePeriod; } set { info.timePeriod = value; } }

            [Category("Receive"), Description("Text of the received messages.")]
            public string EmulatedMessage { get { return info.emulatedMessage; } set { info.emulatedMessage = value; } }
        }

        public EmulatorGatewayDialogPages()
        {
            InitializeComponent();
            // The grid reflects over this object's public properties. The Category and Description
            // attributes group and label them.
            propertyGrid.SelectedObject = properties;
        }

        public string Configuration
        {
            get
            {
                // Serializes the current info, so each read returns the settings as edited in the
                // grid so far.
                return PluginData.SetGatewayInfoToXml(properties.info);
            }
            set
            {
                // The grid still holds the same properties object, whose getters now read the new
                // info. Refresh makes the grid repaint them; without it, the grid would go on
                // showing the old values.
                properties.info = PluginData.GetGatewayInfoFromXml(value);
                propertyGrid.Refresh();
            }
        }

        public WeldadorMessageServer.IPluginHost PluginHost
        {
            get
            {
                return pluginHost;
            }
            set
            {
                pluginHost = value;
            }
        }

        /// <summary>
        /// This page offers no test, and nothing the host sends (Setup) changes what it shows.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
        }

        /// <summary>
        /// Builds a single Emulation tab whose grid fills it, with the grid toolbar hidden. Layout
        /// is suspended while children are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.propertyGrid);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Text = "Emulation";
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.ToolbarVisible = false;
            // 
            // EmulatorGatewayDialogPages
            // 
            this.Controls.Add(this.tabControl);
            this.Name = "EmulatorGatewayDialogPages";
            this.Size = new System.Drawing.Size(542, 312);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
