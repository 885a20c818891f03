/*
 * A two-tab user control edits the paging gateway settings: a modem port plus a list of paging
 * services on one tab, and general and modem options in a property grid on the other. The host
 * sets PluginHost and Configuration. Setting Configuration parses XML into a GatewayInfo and
 * copies it into the combo box, serviceList and an AdvancedProperties object; reading it copies
 * them back and serializes. Add and Edit open a ServiceModemDialog, kept in a field only while
 * shown so that PostMessageToUserInterface can pass test results to it. Every list change redraws
 * the rows through RefreshServiceList, which also marks a default service and recomputes button
 * states.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Weldador;
using WeldadorMessageServer;

namespace PagingGateway
{
	/// <summary>
	/// Gateway configuration dialog.
	/// </summary>
	public class PagingGatewayDialogPages : System.Windows.Forms.UserControl
	{	
		/// <summary>
		/// Passed on to each ServiceModemDialog and used to post messages, so it must be set before
		/// the buttons are used.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// Text shown by the test-result log link.
		/// </summary>
		string					commandResultLog    = "";
		/// <summary>
		/// Non-null only while an add or edit dialog is shown modally.
		/// </summary>
		ServiceModemDialog		serviceModemDialog	= null;
		/// <summary>
		/// Holds PagingServiceInfo objects in the same order as the list view rows, because
		/// RefreshServiceList rebuilds the rows from it; the handlers rely on this to use row
		/// indices as list indices.
		/// </summary>
		ArrayList				serviceList			= new ArrayList();
		private Button			defaultButton;
		private Label			label3;
		private ComboBox		comPortComboBox;
		private ListView		pagingServiceListView;
		private Button			removeServiceButton;
		private Button			editServiceButton;
		private Button			addServiceButton;
		private Label			label2;
		private ColumnHeader	columnHeader2;
		private ColumnHeader	columnHeader1;
		private Label			label1;
		private TabPage			advancedTabPage;
		private TabPage			servicesTabPage;
		private ImageList		statusImageList;
		/// <summary>
		/// The object bound to the property grid; its attributes decide how each option is shown.
		/// </summary>
		PagingGatewayDialogPages.AdvancedProperties advancedProperties = new PagingGatewayDialogPages.AdvancedProperties();
		/// <summary>
		/// GetConfiguration writes into this same object, so any GatewayInfo fields this control
		/// does not edit keep the values read by SetConfiguration.
		/// </summary>
		private PluginData.GatewayInfo	gatewayConfiguration = new PluginData.GatewayInfo();
		private Weldador.FilteredPropertyGrid advancedPropertyGrid;
		private TabControl tabControl;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor
		/// </summary>
		public PagingGatewayDialogPages()
		{
			InitializeComponent();

			advancedPropertyGrid.LineColor		= SystemColors.InactiveBorder;
			advancedPropertyGrid.SelectedObject = advancedProperties;

			// The grid starts with a property selected; going up two parents reaches the root,
			// then the first property of the first category is selected.
			GridItem  selected					= advancedPropertyGrid.SelectedGridItem;
			GridItem  selectedParent			= selected.Parent.Parent;
			selectedParent.GridItems[0].GridItems[0].Select();

			// No row is selected yet, so the row-dependent buttons start disabled.
			editServiceButton.Enabled = false;
			removeServiceButton.Enabled = false;
			defaultButton.Enabled = false;

			//find the com ports of the computer
			string[] portList = Weldador.SerialPort.SerialPort.GetPortNames();
			comPortComboBox.Items.Clear();
			// With no ports found the combo box stays empty, but the user can still type a port
			// name.
			if(portList.Length > 0)
			{
				foreach(string s in portList)
				{
					comPortComboBox.Items.Add(s);	//add the port names
				}
				comPortComboBox.SelectedIndex = 0;	//select the first port in the list
			}
		}

		/// <summary>
		/// Dialog configuration property.
		/// </summary>
		public string Configuration
		{
			set
			{
				SetConfiguration(value);
			}
			get
			{
				return GetConfiguration();
			}
		}

		/// <summary>
		/// Dialog host property.
		/// </summary>
		public IPluginHost PluginHost
		{
			set
			{
				pluginHost = value;
			}
			get
			{
				return pluginHost;
			}
		}

		/// <summary>
		/// Initialize dialog pages according to the configuration string.
		/// </summary>
		/// <param name="configuration"></param>
		void SetConfiguration(string configuration)
		{
			// serviceList becomes the very ArrayList held by gatewayConfiguration, and it is shown
			// in the loaded order without sorting.
			gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);
			tabControl.SelectedIndex = 0;
			// A port name missing from the detected list is still shown as typed text.
			comPortComboBox.Text				= gatewayConfiguration.comPort;
			serviceList							= gatewayConfiguration.serviceList;

			advancedProperties.LogCommunicationToFile = gatewayConfiguration.logCommunicationToFile;
			advancedProperties.QuietHours       =  gatewayConfiguration.quietHours;
			advancedProperties.EnableHTTPCallbacks = gatewayConfiguration.enableHttpCallBacks;
			advancedProperties.ModemReset		= gatewayConfiguration.modemReset;
			advancedProperties.ModemInitialization = gatewayConfiguration.modemInitialization;
			advancedProperties.SendFromAddress  = gatewayConfiguration.allowFrom;

			// Rebuilds the rows, which may mark the first service as default if none was.
			RefreshServiceList();
		}

		/// <summary>
		/// Create configuration string based on the settings in dialog pages.
		/// </summary>
		/// <returns></returns>
		string GetConfiguration()
		{
			// Trimmed so that stray spaces are not saved as part of the port name.
			gatewayConfiguration.comPort				= comPortComboBox.Text.Trim();
			gatewayConfiguration.serviceList			= serviceList;

			gatewayConfiguration.logCommunicationToFile	= advancedProperties.LogCommunicationToFile;
			gatewayConfiguration.quietHours		        = advancedProperties.QuietHours;
			gatewayConfiguration.enableHttpCallBacks	= advancedProperties.EnableHTTPCallbacks;
			gatewayConfiguration.modemReset				= advancedProperties.ModemReset;
			gatewayConfiguration.modemInitialization	= advancedProperties.ModemInitialization;
			gatewayConfiguration.allowFrom				= advancedProperties.SendFromAddress;

			return PluginData.SetGatewayInfoToXml(gatewayConfiguration);
		}

		/// <summary>
		/// Handle messages sent to user interface by the connector core.
		/// Handled testResult messages by updating serviceModemDialog.
		/// </summary>
		/// <param name="message"></param>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// Only GatewayTestCommand results are forwarded, and only while a service dialog is
			// open; otherwise the message is dropped.
			string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");
			if(command == "GatewayTestCommand" && serviceModemDialog != null)
			{
				serviceModemDialog.HandleTestResult(message);
			}

			//Hide properties that are not shown for this gateway.
            advancedPropertyGrid.HiddenProperties = new string[] { "EnableHTTPCallbacks" };
		}

		/// <summary>
		/// Builds a GatewayTest request addressed to the service, tagged with this plugin's name
		/// and type, and posts it through the host.
		/// </summary>
		void GsmModemTestButtonClick(object sender, EventArgs e)
		{
			Hashtable message	= new Hashtable();
			message.Add("Destination",	"Service");
			message.Add("Command",		"GatewayTest");
			message.Add("CommandSource","SetupDialog");
			message.Add("PluginName",   "PagingGateway");
			message.Add("PluginType",   "Gateway");
			pluginHost.PostMessageToHost(message);
		}

		/// <summary>
		/// Shows commandResultLog in a modal LogForm that offers a default file name for saving.
		/// </summary>
		void TestResultLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LogForm logForm			= new LogForm();
			logForm.Text			= "Paging Gateway test result";
			logForm.LogText			= commandResultLog;
			logForm.SaveDialogFileName= "PagingGateway.log";
			logForm.ShowDialog();
		}

		#region ServiceList

		class ServiceListComparer : System.Collections.IComparer 
		{
			int System.Collections.IComparer.Compare(Object x, Object y)  
			{
				// Orders services by name, ignoring case, so "alpha" sorts before "Beta".
				return((new CaseInsensitiveComparer()).Compare(((PluginData.PagingServiceInfo)x).name, ((PluginData.PagingServiceInfo)y).name));
			}
		}

		/// <summary>
		/// Add services from ArrayList to a ListView.
		/// </summary>
		void RefreshServiceList()
		{
			ListViewItem				ListViewItem;
			bool						defaultServiceFound = false;

			pagingServiceListView.Items.Clear();
			// Each row shows the name and the message type; default services are drawn bold, which
			// DefaultButton's enabling later reads back.
			foreach(PluginData.PagingServiceInfo serviceInfo in serviceList)
			{
				ListViewItem    = new ListViewItem(serviceInfo.name);
				ListViewItem.SubItems.Add(serviceInfo.messageType);
				if(serviceInfo.defaultService)
				{
					ListViewItem.Font = new Font(ListViewItem.Font, FontStyle.Bold);
					defaultServiceFound = true;
				}
				pagingServiceListView.Items.Add(ListViewItem);
			}
			// When no entry is default, the first one becomes default in the data, not only on
			// screen; for example, three loaded services with no default leave the first saved as
			// default by the next GetConfiguration.
			if(!defaultServiceFound && serviceList.Count > 0 && pagingServiceListView.Items.Count > 0)
			{
				((PluginData.PagingServiceInfo)serviceList[0]).defaultService = true;
				pagingServiceListView.Items[0].Font = new Font(pagingServiceListView.Items[0].Font, FontStyle.Bold);
			}
			// Items.Clear dropped the selection, so button states are recomputed here.
			PagingServiceListViewSelectedIndexChanged(this, new EventArgs());
		}

		void PagingServiceListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			editServiceButton.Enabled		= pagingServiceListView.SelectedIndices.Count == 1;
			// Default is disabled for a row already bold; the count test runs first, so
			// SelectedItems[0] is read only when exactly one row is selected.
			defaultButton.Enabled			= pagingServiceListView.SelectedIndices.Count == 1 && (!pagingServiceListView.SelectedItems[0].Font.Bold);
			removeServiceButton.Enabled		= pagingServiceListView.SelectedIndices.Count == 1;
		}

		/// <summary>
		/// Open new instance of the serviceModemDialog to create new service settings.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AddServiceButtonClick(object sender, EventArgs e)
		{
			// A fresh dialog gets the current port and trimmed modem strings so it can talk to the
			// modem with unsaved settings.
			serviceModemDialog					= new ServiceModemDialog();
			serviceModemDialog.PluginHost		= pluginHost;
			serviceModemDialog.COMPort			= comPortComboBox.Text.Trim();
			serviceModemDialog.ModemReset		= advancedProperties.ModemReset.Trim();
			serviceModemDialog.ModemInitialization= advancedProperties.ModemInitialization.Trim();
			if(serviceModemDialog.ShowDialog() == DialogResult.OK)
			{
				IComparer myComparer			= new ServiceListComparer();
				// The index returned by Add is overwritten once sorting moves the new entry;
				// IndexOf finds its final position.
				int index						= serviceList.Add(serviceModemDialog.serviceInfo);
				serviceList.Sort(myComparer);
				index							= serviceList.IndexOf(serviceModemDialog.serviceInfo);
				RefreshServiceList();
				// The selection is added after the refresh because the refresh clears the rows;
				// this raises SelectedIndexChanged and re-enables the buttons.
				pagingServiceListView.SelectedIndices.Add(index);	//select added item
				pagingServiceListView.Focus();
			}
			// Cleared so that later test results are no longer sent to a closed dialog.
			serviceModemDialog					= null;
		}

		/// <summary>
		/// Selected service is displayed in an instance of the serviceModemDialog for edit.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void EditServiceButtonClick(object sender, EventArgs e)
		{
			if(pagingServiceListView.SelectedIndices.Count == 1)
			{
				int index						= pagingServiceListView.SelectedIndices[0];
				serviceModemDialog = new ServiceModemDialog();
				serviceModemDialog.PluginHost		= pluginHost;
				// The existing object is handed to the dialog, which receives the service being
				// edited.
				serviceModemDialog.serviceInfo		= (PluginData.PagingServiceInfo)serviceList[index];
				serviceModemDialog.COMPort			= comPortComboBox.Text.Trim();
				serviceModemDialog.ModemReset		= advancedProperties.ModemReset.Trim();
				serviceModemDialog.ModemInitialization= advancedProperties.ModemInitialization.Trim();
				if(serviceModemDialog.ShowDialog() == DialogResult.OK)	//returned by OK, if service information (or serial port parameters) changed
				{
					IComparer myComparer			= new ServiceListComparer();
					// The result replaces the entry at its old row index before the list is
					// resorted by name.
					serviceList[index]				= serviceModemDialog.serviceInfo;
					serviceList.Sort(myComparer);
					index							= serviceList.IndexOf(serviceModemDialog.serviceInfo);
					RefreshServiceList();
					pagingServiceListView.SelectedIndices.Add(index);				//select modified item
					pagingServiceListView.Focus();
				}
				serviceModemDialog = null;
			}
		}

		/// <summary>
		/// Remove selected service from the list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void RemoveServiceButtonClick(object sender, EventArgs e)
		{
			// Removes only after the user answers Yes to a localized prompt naming the selected
			// service.
			if(pagingServiceListView.SelectedIndices.Count == 1 && MessageBox.Show(string.Format(Resources.GetString("DialogPage.RemoveService"), pagingServiceListView.SelectedItems[0].Text), Resources.GetString("DialogPage.RemoveService.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// If the removed service was the default, RefreshServiceList promotes the first
				// remaining one.
				serviceList.RemoveAt(pagingServiceListView.SelectedIndices[0]);
				RefreshServiceList();
			}
		}

		void PagingServiceListViewDoubleClick(object sender, EventArgs e)
		{
			// Does nothing unless exactly one row is selected, as EditServiceButtonClick checks.
			EditServiceButtonClick(this, new EventArgs()); 
		}

		/// <summary>
		/// Select default service.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DefaultButtonClick(object sender, EventArgs e)
		{
			if(pagingServiceListView.SelectedIndices.Count == 1)
			{
				// Every flag is cleared before the selected one is set, so exactly one service
				// ends up default.
				foreach(PluginData.PagingServiceInfo serviceInfo in serviceList)
				{
					serviceInfo.defaultService		= false;
				}
				((PluginData.PagingServiceInfo)serviceList[pagingServiceListView.SelectedIndices[0]]).defaultService = true;
				RefreshServiceList();
			}
		}
		#endregion

		/// <summary>
		/// Dispose all resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			// components holds the image list; the child controls are released by base.Dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region AdvancedProperties class

		/// <summary>
		/// Property-grid model for the Advanced tab; SetConfiguration and GetConfiguration copy its
		/// values to and from GatewayInfo.
		/// </summary>
		class AdvancedProperties
		{
			bool    logCommunicationToFile	= false;
			string quietHours               = "";
			/// <summary>
			/// Defaults to true; PostMessageToUserInterface hides this property from the grid.
			/// </summary>
			bool    enableHttpCallbacks		= true;
			bool    sendFromAddress			= false;
			string modemReset				= "";
			string modemInitialization		= "";

			/// <summary>
			/// The grid sorts names alphabetically and a tab sorts before letters, so more leading
			/// tabs put a property higher: LogCommunicationToFile, SendFromAddress, QuietHours,
			/// then EnableHTTPCallbacks.
			/// </summary>
			[DisplayName("\t\t\tLogCommunicationToFile")]
			[Category("General")]
			[Description("Log all gateway communication to a text file.")]
			public bool LogCommunicationToFile
			{
				get {return logCommunicationToFile;}
				set {logCommunicationToFile = value;}
			}

			[DisplayName("\t\tSendFromAddress")]
			[Category("General")]
			[Description("Send From field with the message if the protocol supports it.")]
			public bool SendFromAddress
			{
				get {return sendFromAddress;}
				set {sendFromAddress = value;}
			}
			[DisplayName("\tQuietHours")]
			[Category("General")]
			[Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59.")]
			public string QuietHours
			{
				get { return quietHours; }
				// Both grid edits and values loaded by SetConfiguration pass through
				// NormalizeQuietHourList.
				set { quietHours = PluginThread.NormalizeQuietHourList( value ); }
			}

			[DisplayName("EnableHTTPCallbacks")]
			[Category("General")]
			[Description("Enable or disable HTTP callbacks for this connector.")]
			public bool EnableHTTPCallbacks
			{
				get {return enableHttpCallbacks;}
				set {enableHttpCallbacks = value;}
			}

			/// <summary>
			/// Without a DisplayName the grid shows the property name; the value is trimmed before
			/// it is handed to ServiceModemDialog.
			/// </summary>
			[Category("Modem")]
			[Description("AT command to reset the modem.")]
			public string ModemReset
			{
				get {return modemReset;}
				set {modemReset = value;}
			}

			[Category("Modem")]
			[Description("AT command to initialize the modem.")]
			public string ModemInitialization
			{
				get {return modemInitialization;}
				set {modemInitialization = value;}
			}
		}
		#endregion AdvancedProperties class

		#region Component Designer generated code
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PagingGatewayDialogPages));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.servicesTabPage = new System.Windows.Forms.TabPage();
			this.defaultButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.pagingServiceListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.removeServiceButton = new System.Windows.Forms.Button();
			this.editServiceButton = new System.Windows.Forms.Button();
			this.addServiceButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.comPortComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.advancedPropertyGrid = new Weldador.FilteredPropertyGrid();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			this.tabControl.SuspendLayout();
			this.servicesTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.servicesTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(495, 343);
			this.tabControl.TabIndex = 1;
			// 
			// servicesTabPage
			// 
			this.servicesTabPage.Controls.Add(this.defaultButton);
			this.servicesTabPage.Controls.Add(this.label3);
			this.servicesTabPage.Controls.Add(this.pagingServiceListView);
			this.servicesTabPage.Controls.Add(this.removeServiceButton);
			this.servicesTabPage.Controls.Add(this.editServiceButton);
			this.servicesTabPage.Controls.Add(this.addServiceButton);
			this.servicesTabPage.Controls.Add(this.label2);
			this.servicesTabPage.Controls.Add(this.comPortComboBox);
			this.servicesTabPage.Controls.Add(this.label1);
			this.servicesTabPage.Location = new System.Drawing.Point(4, 22);
			this.servicesTabPage.Name = "servicesTabPage";
			this.servicesTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.servicesTabPage.Size = new System.Drawing.Size(487, 317);
			this.servicesTabPage.TabIndex = 1;
			this.servicesTabPage.Text = "Service list";
			this.servicesTabPage.UseVisualStyleBackColor = true;
			// 
			// defaultButton
			// 
			this.defaultButton.Location = new System.Drawing.Point(406, 261);
			this.defaultButton.Name = "defaultButton";
			this.defaultButton.Size = new System.Drawing.Size(75, 23);
			this.defaultButton.TabIndex = 8;
			this.defaultButton.Text = "&Default";
			this.defaultButton.UseVisualStyleBackColor = true;
			this.defaultButton.Click += new System.EventHandler(this.DefaultButtonClick);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(208, 9);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(242, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "(leave empty if no modem connections are used)";
			// 
			// pagingServiceListView
			// 
			this.pagingServiceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.pagingServiceListView.FullRowSelect = true;
			this.pagingServiceListView.HideSelection = false;
			this.pagingServiceListView.Location = new System.Drawing.Point(76, 33);
			this.pagingServiceListView.Name = "pagingServiceListView";
			this.pagingServiceListView.Size = new System.Drawing.Size(324, 251);
			this.pagingServiceListView.TabIndex = 0;
			this.pagingServiceListView.UseCompatibleStateImageBehavior = false;
			this.pagingServiceListView.View = System.Windows.Forms.View.Details;
			this.pagingServiceListView.SelectedIndexChanged += new System.EventHandler(this.PagingServiceListViewSelectedIndexChanged);
			this.pagingServiceListView.DoubleClick += new System.EventHandler(this.PagingServiceListViewDoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 157;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Message Type";
			this.columnHeader2.Width = 141;
			// 
			// removeServiceButton
			// 
			this.removeServiceButton.Location = new System.Drawing.Point(406, 91);
			this.removeServiceButton.Name = "removeServiceButton";
			this.removeServiceButton.Size = new System.Drawing.Size(75, 23);
			this.removeServiceButton.TabIndex = 7;
			this.removeServiceButton.Text = "&Remove";
			this.removeServiceButton.UseVisualStyleBackColor = true;
			this.removeServiceButton.Click += new System.EventHandler(this.RemoveServiceButtonClick);
			// 
			// editServiceButton
			// 
			this.editServiceButton.Location = new System.Drawing.Point(406, 62);
			this.editServiceButton.Name = "editServiceButton";
			this.editServiceButton.Size = new System.Drawing.Size(75, 23);
			this.editServiceButton.TabIndex = 6;
			this.editServiceButton.Text = "&Edit";
			this.editServiceButton.UseVisualStyleBackColor = true;
			this.editServiceButton.Click += new System.EventHandler(this.EditServiceButtonClick);
			// 
			// addServiceButton
			// 
			this.addServiceButton.Location = new System.Drawing.Point(406, 33);
			this.addServiceButton.Name = "addServiceButton";
			this.addServiceButton.Size = new System.Drawing.Size(75, 23);
			this.addServiceButton.TabIndex = 5;
			this.addServiceButton.Text = "&Add";
			this.addServiceButton.UseVisualStyleBackColor = true;
			this.addServiceButton.Click += new System.EventHandler(this.AddServiceButtonClick);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 38);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "&Services:";
			// 
			// comPortComboBox
			// 
			this.comPortComboBox.FormattingEnabled = true;
			this.comPortComboBox.Location = new System.Drawing.Point(76, 6);
			this.comPortComboBox.Name = "comPortComboBox";
			this.comPortComboBox.Size = new System.Drawing.Size(126, 21);
			this.comPortComboBox.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(68, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Modem port:";
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.advancedPropertyGrid);
			this.advancedTabPage.Location = new System.Drawing.Point(4, 22);
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.advancedTabPage.Size = new System.Drawing.Size(487, 317);
			this.advancedTabPage.TabIndex = 2;
			this.advancedTabPage.Text = "Advanced";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// advancedPropertyGrid
			// 
			this.advancedPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.advancedPropertyGrid.Location = new System.Drawing.Point(3, 3);
			this.advancedPropertyGrid.Name = "advancedPropertyGrid";
			this.advancedPropertyGrid.Size = new System.Drawing.Size(481, 311);
			this.advancedPropertyGrid.TabIndex = 0;
			this.advancedPropertyGrid.ToolbarVisible = false;
			// 
			// statusImageList
			// 
			this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
			this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
			this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
			// 
			// PagingGatewayDialogPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Name = "PagingGatewayDialogPages";
			this.Size = new System.Drawing.Size(495, 343);
			this.tabControl.ResumeLayout(false);
			this.servicesTabPage.ResumeLayout(false);
			this.advancedTabPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
		#endregion Component Designer generated code
	}
}
