/*
 * Edits a Clickatell gateway configuration that the host passes in and reads back as XML, using a
 * tab control and a property grid. Setting Configuration parses the XML into gatewayConfiguration,
 * keeps only the tab that matches its api type, and fills the text boxes and the
 * AdvancedProperties object shown in the grid. Reading Configuration copies those values back and
 * serializes them again. The Test buttons post Hashtable requests through pluginHost, and results
 * come back later through PostMessageToUserInterface. That method shows a status icon and link and
 * stores the log in clickatellLogString, which the link handlers display and the change handlers
 * clear.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Weldador;

namespace ClickatellGateway
{
	public class ClickatellGatewayDialogPages : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Log text from the latest test result, shared by both status links; reset to empty
		/// whenever credentials or advanced properties change.
		/// </summary>
		string clickatellLogString = "";
		/// <summary>
		/// Created once and reused for every Platform test; its Number and Message are read after
		/// each OK.
		/// </summary>
		TestMessageForm testMessageDialog = new TestMessageForm();

		/// <summary>
		/// The getter rebuilds the XML from the current control values on every read, so it
		/// reflects edits made since the setter ran.
		/// </summary>
		public string Configuration {
			get { return GetConfiguration(); }
			set { SetConfiguration(value); }
		}
		
		/// <summary>
		/// Test requests are posted through this, so the host must set it before either Test button
		/// is pressed.
		/// </summary>
		WeldadorMessageServer.IPluginHost pluginHost;
		public WeldadorMessageServer.IPluginHost PluginHost
		{
			set { pluginHost = value; }
			get { return pluginHost; }
		}
		
		/// <summary>
		/// Holds the configuration from the last SetConfiguration; its api field picks which tab
		/// and which credential fields are used, and fields this control never edits pass through
		/// unchanged into GetConfiguration.
		/// </summary>
		PluginData.GatewayInfo gatewayConfiguration = new PluginData.GatewayInfo();
		ClickatellGatewayDialogPages.AdvancedProperties advancedProperties = new ClickatellGatewayDialogPages.AdvancedProperties();

		/// <summary>
		/// Object bound to the property grid, whose attributes set each entry's label, help text
		/// and category. Leading tab characters in DisplayName and Category sort before letters, so
		/// "\tGeneral" comes ahead of "Clickatell" and "SMS". Within General, more tabs put an
		/// entry earlier, ordering LogCommunicationToFile, MaximumBatchSize, NumberTemplate, then
		/// QuietHours.
		/// </summary>
		class AdvancedProperties
		{
			int maxMessageParts = 3;
			PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;
			string httpHost = "https//api.clickatell.com";
			string httpParameters = "";
			string defaultFrom = "";
			List<string> approvedFromList = new List<string>();
			bool logCommunicationToFile;
			long maximumBatchSize = 1;
			string numberTemplate = "";
			string quietHours = "";

			[DisplayName("\t\t\tLogCommunicationToFile"),
			Description("Log all connector communication to a text file."),
			Category("\tGeneral")]
			public bool LogCommunicationToFile {
				get { return logCommunicationToFile; }
				set { logCommunicationToFile = value; }
			}
			
			[Category("\tGeneral"),
			Description("Maximum batch size."),
			DisplayName("\t\tMaximumBatchSize")]
			public long MaximumBatchSize {
				get { return maximumBatchSize; }
				// Values below 1 are stored as 1, so setting 0 or -5 reads back as 1.
				set { maximumBatchSize = value;
					if (maximumBatchSize < 1) {
						maximumBatchSize = 1;
					}
				}
			}

			
			[DisplayName("\tNumberTemplate"),
			Description("Number template used to translate the number format."),
			Category("\tGeneral")]
			public string NumberTemplate

			{
				get { return numberTemplate; }
				set { numberTemplate = value; }
			}
			
			[DisplayName("QuietHours"),
			Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59."),
			Category("\tGeneral")]
			public string QuietHours {
				get { return quietHours; }
				// The value is stored after normalization by PluginThread, so the getter may
				// return a different string than the one assigned.
				set { quietHours = Weldador.PluginThread.NormalizeQuietHourList(value); }
			}
			
			/// <summary>
			/// The editor is named by its assembly-qualified type so the grid opens a string
			/// collection editor. The getter returns the live list, which SetConfiguration appends
			/// to directly.
			/// </summary>
			[Category("Clickatell"),
			Description("From address list approved by Clickatell"),
			Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
			public List<string> ApprovedFromList
			{
				get { return approvedFromList; }
				set { approvedFromList = value;}
			}
			
			[Category("Clickatell"),
			Description("From address that is used if no valid from address is supplied with the message to send")]
			public string DefaultFrom
			{
				get { return defaultFrom; }
				set { defaultFrom = value; }
			}

			[Description("Clickatell HTTP Host name"),
			DisplayName("HttpHost"),
			Category("Clickatell")]
			public string HttpHost {
				get { return httpHost; }
				set { httpHost = value; }
			}
			
			[Category("Clickatell"),
			DisplayName("HttpParameters"),
			Description("Additional parameters to insert in the HTTP query")]
			public string HttpParameters {
				get { return httpParameters; }
				set { httpParameters = value; }
			}

			[Description("Maximum number of message parts for long messages"),
			Category("SMS")]
			public int MaxMessageParts
			{
				// Clamped like MaximumBatchSize: 0 or a negative count becomes 1.
				set { maxMessageParts = value;
					if (maxMessageParts < 1) {
						maxMessageParts = 1;
					}
				}
				get { return maxMessageParts; }
			}
			
			[Description("Default message type for short messages"),
			Category("SMS")]
			public PluginData.MessageTypeOptions MessageType
			{
				set { messageType = value; }
				get { return messageType; }
			}
		}

		/// <summary>
		/// Binds the grid to advancedProperties and then selects its first entry. The code takes
		/// the grid's initially selected item, climbs two parents to the root, and picks the first
		/// property of the first category. With the tab-prefixed names, that is
		/// LogCommunicationToFile under "\tGeneral". This relies on the selected item sitting two
		/// levels below the root.
		/// </summary>
		public
		ClickatellGatewayDialogPages()
		{
			InitializeComponent();
			
			this.advancedPropertyGrid.LineColor = SystemColors.InactiveBorder;
			this.advancedPropertyGrid.SelectedObject = advancedProperties;

			GridItem x = advancedPropertyGrid.SelectedGridItem;
			GridItem g = x.Parent.Parent;
			g.GridItems[0].GridItems[0].Select();
		}
		
		/// <summary>
		/// The unused account tab is removed rather than hidden. For Platform, only the REST API
		/// key is loaded, and the HttpHost and HttpParameters rows are hidden in the grid. Values
		/// go through the AdvancedProperties setters, so clamping and quiet-hour normalization
		/// apply; a stored maxMessageParts of 0 loads as 1. Approved addresses are appended to
		/// whatever the list already holds.
		/// </summary>
		private void SetConfiguration(string configuration)
		{
			gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);
			
			if (gatewayConfiguration.api == PluginData.ApiType.Platform) {
				tabControl.TabPages.Remove(communicatorCentralTabPage);
				
				platformApiKeyTextBox.Text = gatewayConfiguration.apiId;

				advancedPropertyGrid.HiddenProperties = new string[] {"HttpParameters", "HttpHost"};
			} else {
				tabControl.TabPages.Remove(platformTabPage);

				apiIdTextBox.Text = gatewayConfiguration.apiId;
				userNameTextBox.Text = gatewayConfiguration.userName;
				passwordTextBox.Text = gatewayConfiguration.password;
				
				advancedProperties.HttpHost = gatewayConfiguration.host;
				advancedProperties.HttpParameters = gatewayConfiguration.httpParameters;
			}
			
			advancedProperties.DefaultFrom = gatewayConfiguration.defaultFrom;
			foreach (string approvedFrom in gatewayConfiguration.approvedFromList)
			{
				advancedProperties.ApprovedFromList.Add(approvedFrom);
			}
			advancedProperties.MaxMessageParts = gatewayConfiguration.maxMessageParts;
			advancedProperties.MessageType = gatewayConfiguration.messageType;
			advancedProperties.LogCommunicationToFile = gatewayConfiguration.logCommunicationToFile;
			advancedProperties.MaximumBatchSize = gatewayConfiguration.maximumBatchSize;
			advancedProperties.NumberTemplate = gatewayConfiguration.numberTemplate;
			advancedProperties.QuietHours = gatewayConfiguration.quietHours;
			
			// Hides the status controls so no earlier test result is shown for the configuration
			// just loaded.
			clickatellStatusLinkLabel.Visible = false;
			clickatellStatusPictureBox.Visible = false;
			platformStatusLinkLabel.Visible = false;
			platformStatusPictureBox.Visible = false;
		}
		
		/// <summary>
		/// Only the fields of the active api type are taken from the text boxes. In the Platform
		/// case, host and httpParameters keep the values parsed in SetConfiguration. The approved
		/// list is copied into a fresh array of the same length, so two entries become a string[2].
		/// </summary>
		private string GetConfiguration()
		{
			if (gatewayConfiguration.api == PluginData.ApiType.Platform) {
				gatewayConfiguration.apiId = platformApiKeyTextBox.Text;
			} else {
				gatewayConfiguration.apiId = apiIdTextBox.Text;
				gatewayConfiguration.userName = userNameTextBox.Text;
				gatewayConfiguration.password = passwordTextBox.Text;

				gatewayConfiguration.host = advancedProperties.HttpHost;
				gatewayConfiguration.httpParameters = advancedProperties.HttpParameters;
			}

			gatewayConfiguration.defaultFrom = advancedProperties.DefaultFrom;
			gatewayConfiguration.approvedFromList = new string[advancedProperties.ApprovedFromList.Count];
			gatewayConfiguration.maxMessageParts = advancedProperties.MaxMessageParts;
			gatewayConfiguration.messageType = advancedProperties.MessageType;
			for (int i = 0; i < advancedProperties.ApprovedFromList.Count; i ++) {
				gatewayConfiguration.approvedFromList[i] = advancedProperties.ApprovedFromList[i];
			}
			gatewayConfiguration.logCommunicationToFile = advancedProperties.LogCommunicationToFile;
			gatewayConfiguration.maximumBatchSize = advancedProperties.MaximumBatchSize;
			gatewayConfiguration.numberTemplate = advancedProperties.NumberTemplate;
			gatewayConfiguration.quietHours = advancedProperties.QuietHours;
			
			return PluginData.SetGatewayInfoToXml(gatewayConfiguration);
		}
		
		/// <summary>
		/// Only "GatewayTestCommand" messages are handled; anything else is ignored. A missing
		/// CommandResult defaults to -1 and shows failure image 1, while 0 shows image 0. The panel
		/// to update is chosen by gatewayConfiguration.api, not by the message. When a log is
		/// present, "(show log)" follows two CRLFs (4 characters), so the link starts at the text
		/// length plus 4. For example, the text "OK" gives a link from index 6 spanning 10
		/// characters. LinkArea(0, 0) leaves no clickable part when there is no log.
		/// </summary>
		public 
		void PostMessageToUserInterface(Hashtable message)
		{
			string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "GatewayTestCommand") {
				long commandResult = Weldador.ThreadBase.GetHashtableValue(message, "CommandResult", -1L);
				string commandResultText = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				string commandResultLog = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultLog", "");

				if (gatewayConfiguration.api == PluginData.ApiType.Platform) {
					platformStatusLinkLabel.Text = commandResultText;
					platformStatusLinkLabel.LinkArea = new LinkArea(0, 0);
					if (commandResultLog != "") {
						platformStatusLinkLabel.Text += "\r\n\r\n(show log)";
						platformStatusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}
	
					if (commandResult == 0) {
						platformStatusPictureBox.Image = statusImageList.Images[0];
					} else {
						platformStatusPictureBox.Image = statusImageList.Images[1];
					}
	
					platformStatusPictureBox.Visible = true;
					platformStatusLinkLabel.Visible = true;
					
					clickatellLogString = commandResultLog;
				} else {
					clickatellStatusLinkLabel.Text = commandResultText;
					clickatellStatusLinkLabel.LinkArea = new LinkArea(0, 0);
					if (commandResultLog != "") {
						clickatellStatusLinkLabel.Text += "\r\n\r\n(show log)";
						clickatellStatusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}

					if (commandResult == 0) {
						clickatellStatusPictureBox.Image = statusImageList.Images[0];
					} else {
						clickatellStatusPictureBox.Image = statusImageList.Images[1];
					}

					clickatellStatusPictureBox.Visible = true;
					clickatellStatusLinkLabel.Visible = true;
					
					clickatellLogString = commandResultLog;
				}
			}
		}
		
		/// <summary>
		/// Shows the stored log in a modal window; the log text is whatever the last result left,
		/// possibly empty.
		/// </summary>
		void ClickatellStatusLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Weldador.LogForm logForm = new Weldador.LogForm();
			logForm.Text = "Clickatell account test result";
			logForm.LogText = clickatellLogString;
			logForm.SaveDialogFileName = "ClickatellGateway.log";
			logForm.ShowDialog();
		}
		
		/// <summary>
		/// Builds the authentication string from the current text boxes, but takes the host from
		/// gatewayConfiguration. That host reflects the grid only as of the last SetConfiguration
		/// or GetConfiguration. The reply arrives asynchronously via PostMessageToUserInterface.
		/// </summary>
		void ClickatellTestConnectionButtonClick(object sender, EventArgs e)
		{
			Hashtable request = new Hashtable();
			request.Add("Destination", "MessageServer");
			request.Add("Command", "GatewayTestCommand");
			request.Add("CommandTitle", "Testing Clickatell account...");
			request.Add("CommandSource", "SetupDialog");
			request.Add("PluginName", "ClickatellGateway");
			request.Add("PluginType", "Gateway");
			
			request.Add("GatewayTestCommand", "TestClickatellAccount");
		
			string url = ClickatellGatewayTest.MakeClickatellAuthenticationString(gatewayConfiguration.host, apiIdTextBox.Text, userNameTextBox.Text, passwordTextBox.Text);
			request.Add("ClickatellUrl", url);
			
			pluginHost.PostMessageToHost(request);
		}
		
		/// <summary>
		/// Also wired to the grid's PropertyValueChanged event, so any credential or
		/// advanced-property edit hides the old result and drops its log.
		/// </summary>
		void ClickatellTextChanged(object sender, EventArgs e)
		{
			clickatellStatusLinkLabel.Visible = false;
			clickatellStatusPictureBox.Visible = false;
			clickatellLogString = "";
		}
		
		/// <summary>
		/// Nothing is posted if the test message dialog is cancelled. The request carries the key
		/// as typed, plus the number and text entered in the dialog.
		/// </summary>
		void PlatformTestButton_Click(object sender, EventArgs e)
		{
			PluginData.GatewayInfo gateway = new PluginData.GatewayInfo();
			
			if (testMessageDialog.ShowDialog() == DialogResult.OK) {
				Hashtable request = new Hashtable();
				request.Add("Destination", "MessageServer");
				request.Add("Command", "GatewayTestCommand");
				request.Add("CommandTitle", "Testing Clickatell Platform account...");
				request.Add("CommandSource", "SetupDialog");
				request.Add("PluginName", "ClickatellGateway");
				request.Add("PluginType", "Gateway");

				request.Add("GatewayTestCommand", "TestClickatellAccount");
				request.Add("API", "Platform");
				request.Add("RestAPIKey", platformApiKeyTextBox.Text);
				request.Add("ToAddress", testMessageDialog.Number);
				request.Add("MessageText", testMessageDialog.Message);
			
				pluginHost.PostMessageToHost(request);
			}
		}
				
		/// <summary>
		/// Same behaviour as the Clickatell link handler, reading the shared log field.
		/// </summary>
		void platformStatusLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Weldador.LogForm logForm = new Weldador.LogForm();
			logForm.Text = "Clickatell account test result";
			logForm.LogText = clickatellLogString;
			logForm.SaveDialogFileName = "ClickatellGateway.log";
			logForm.ShowDialog();
		}
				
		/// <summary>
		/// Editing the key hides the Platform result and discards its log, so a stale result is
		/// never shown for a different key.
		/// </summary>
		void platformApiKeyTextBox_TextChanged(object sender, EventArgs e)
		{
			platformStatusLinkLabel.Visible = false;
			platformStatusPictureBox.Visible = false;
			clickatellLogString = "";
		}

		/// <summary>
		/// Disposes the designer container, which owns statusImageList, before the base control
		/// cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout that creates all three tabs; SetConfiguration later removes one account
		/// tab. The text boxes and grid are wired to the change handlers here. statusImageList is
		/// loaded with the success image at index 0 and the failure image at index 1, the indexes
		/// PostMessageToUserInterface relies on.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClickatellGatewayDialogPages));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.communicatorCentralTabPage = new System.Windows.Forms.TabPage();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox11 = new System.Windows.Forms.GroupBox();
			this.clickatellStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.clickatellTestConnectionButton = new System.Windows.Forms.Button();
			this.clickatellStatusLinkLabel = new System.Windows.Forms.LinkLabel();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.apiIdTextBox = new System.Windows.Forms.TextBox();
			this.apiIdLabel = new System.Windows.Forms.Label();
			this.platformTabPage = new System.Windows.Forms.TabPage();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.platformStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.PlatformTestButton = new System.Windows.Forms.Button();
			this.platformStatusLinkLabel = new System.Windows.Forms.LinkLabel();
			this.platformApiKeyTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.advancedPropertyGrid = new Weldador.FilteredPropertyGrid();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			this.tabControl.SuspendLayout();
			this.communicatorCentralTabPage.SuspendLayout();
			this.groupBox11.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.clickatellStatusPictureBox)).BeginInit();
			this.platformTabPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.platformStatusPictureBox)).BeginInit();
			this.advancedTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.communicatorCentralTabPage);
			this.tabControl.Controls.Add(this.platformTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Margin = new System.Windows.Forms.Padding(4);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(660, 422);
			this.tabControl.TabIndex = 0;
			// 
			// communicatorCentralTabPage
			// 
			this.communicatorCentralTabPage.Controls.Add(this.label3);
			this.communicatorCentralTabPage.Controls.Add(this.label2);
			this.communicatorCentralTabPage.Controls.Add(this.groupBox11);
			this.communicatorCentralTabPage.Controls.Add(this.passwordTextBox);
			this.communicatorCentralTabPage.Controls.Add(this.passwordLabel);
			this.communicatorCentralTabPage.Controls.Add(this.userNameTextBox);
			this.communicatorCentralTabPage.Controls.Add(this.userNameLabel);
			this.communicatorCentralTabPage.Controls.Add(this.apiIdTextBox);
			this.communicatorCentralTabPage.Controls.Add(this.apiIdLabel);
			this.communicatorCentralTabPage.Location = new System.Drawing.Point(4, 25);
			this.communicatorCentralTabPage.Margin = new System.Windows.Forms.Padding(4);
			this.communicatorCentralTabPage.Name = "communicatorCentralTabPage";
			this.communicatorCentralTabPage.Padding = new System.Windows.Forms.Padding(4);
			this.communicatorCentralTabPage.Size = new System.Drawing.Size(652, 393);
			this.communicatorCentralTabPage.TabIndex = 1;
			this.communicatorCentralTabPage.Text = "Clickatell";
			this.communicatorCentralTabPage.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(165, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(155, 17);
			this.label3.TabIndex = 8;
			this.label3.Text = "Communicator / Central";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(7, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 17);
			this.label2.TabIndex = 7;
			this.label2.Text = "Clickatell account type:";
			// 
			// groupBox11
			// 
			this.groupBox11.Controls.Add(this.clickatellStatusPictureBox);
			this.groupBox11.Controls.Add(this.clickatellTestConnectionButton);
			this.groupBox11.Controls.Add(this.clickatellStatusLinkLabel);
			this.groupBox11.Location = new System.Drawing.Point(453, 12);
			this.groupBox11.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox11.Name = "groupBox11";
			this.groupBox11.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox11.Size = new System.Drawing.Size(188, 332);
			this.groupBox11.TabIndex = 6;
			this.groupBox11.TabStop = false;
			// 
			// clickatellStatusPictureBox
			// 
			this.clickatellStatusPictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.clickatellStatusPictureBox.Location = new System.Drawing.Point(149, 16);
			this.clickatellStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.clickatellStatusPictureBox.Name = "clickatellStatusPictureBox";
			this.clickatellStatusPictureBox.Size = new System.Drawing.Size(32, 30);
			this.clickatellStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.clickatellStatusPictureBox.TabIndex = 24;
			this.clickatellStatusPictureBox.TabStop = false;
			// 
			// clickatellTestConnectionButton
			// 
			this.clickatellTestConnectionButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.clickatellTestConnectionButton.Location = new System.Drawing.Point(8, 16);
			this.clickatellTestConnectionButton.Margin = new System.Windows.Forms.Padding(4);
			this.clickatellTestConnectionButton.Name = "clickatellTestConnectionButton";
			this.clickatellTestConnectionButton.Size = new System.Drawing.Size(100, 28);
			this.clickatellTestConnectionButton.TabIndex = 0;
			this.clickatellTestConnectionButton.Text = "&Test";
			this.clickatellTestConnectionButton.UseVisualStyleBackColor = true;
			this.clickatellTestConnectionButton.Click += new System.EventHandler(this.ClickatellTestConnectionButtonClick);
			// 
			// clickatellStatusLinkLabel
			// 
			this.clickatellStatusLinkLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.clickatellStatusLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.clickatellStatusLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.clickatellStatusLinkLabel.Name = "clickatellStatusLinkLabel";
			this.clickatellStatusLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.clickatellStatusLinkLabel.TabIndex = 1;
			this.clickatellStatusLinkLabel.TabStop = true;
			this.clickatellStatusLinkLabel.Text = "View log";
			this.clickatellStatusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ClickatellStatusLinkLabelLinkClicked);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(205, 105);
			this.passwordTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new System.Drawing.Size(177, 22);
			this.passwordTextBox.TabIndex = 5;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.ClickatellTextChanged);
			// 
			// passwordLabel
			// 
			this.passwordLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.passwordLabel.Location = new System.Drawing.Point(8, 108);
			this.passwordLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(133, 28);
			this.passwordLabel.TabIndex = 4;
			this.passwordLabel.Text = "&Password:";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Location = new System.Drawing.Point(205, 73);
			this.userNameTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(177, 22);
			this.userNameTextBox.TabIndex = 3;
			this.userNameTextBox.TextChanged += new System.EventHandler(this.ClickatellTextChanged);
			// 
			// userNameLabel
			// 
			this.userNameLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.userNameLabel.Location = new System.Drawing.Point(8, 76);
			this.userNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(88, 27);
			this.userNameLabel.TabIndex = 2;
			this.userNameLabel.Text = "&Username:";
			// 
			// apiIdTextBox
			// 
			this.apiIdTextBox.Location = new System.Drawing.Point(205, 41);
			this.apiIdTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.apiIdTextBox.Name = "apiIdTextBox";
			this.apiIdTextBox.Size = new System.Drawing.Size(177, 22);
			this.apiIdTextBox.TabIndex = 1;
			this.apiIdTextBox.TextChanged += new System.EventHandler(this.ClickatellTextChanged);
			// 
			// apiIdLabel
			// 
			this.apiIdLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.apiIdLabel.Location = new System.Drawing.Point(8, 44);
			this.apiIdLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.apiIdLabel.Name = "apiIdLabel";
			this.apiIdLabel.Size = new System.Drawing.Size(133, 27);
			this.apiIdLabel.TabIndex = 0;
			this.apiIdLabel.Text = "&API id:";
			// 
			// platformTabPage
			// 
			this.platformTabPage.Controls.Add(this.label4);
			this.platformTabPage.Controls.Add(this.label5);
			this.platformTabPage.Controls.Add(this.groupBox1);
			this.platformTabPage.Controls.Add(this.platformApiKeyTextBox);
			this.platformTabPage.Controls.Add(this.label1);
			this.platformTabPage.Location = new System.Drawing.Point(4, 25);
			this.platformTabPage.Name = "platformTabPage";
			this.platformTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.platformTabPage.Size = new System.Drawing.Size(652, 393);
			this.platformTabPage.TabIndex = 3;
			this.platformTabPage.Text = "Clickatell";
			this.platformTabPage.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(166, 12);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 17);
			this.label4.TabIndex = 10;
			this.label4.Text = "Platform";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(7, 12);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(152, 17);
			this.label5.TabIndex = 9;
			this.label5.Text = "Clickatell account type:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.platformStatusPictureBox);
			this.groupBox1.Controls.Add(this.PlatformTestButton);
			this.groupBox1.Controls.Add(this.platformStatusLinkLabel);
			this.groupBox1.Location = new System.Drawing.Point(453, 12);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(188, 332);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			// 
			// platformStatusPictureBox
			// 
			this.platformStatusPictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.platformStatusPictureBox.Location = new System.Drawing.Point(149, 16);
			this.platformStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.platformStatusPictureBox.Name = "platformStatusPictureBox";
			this.platformStatusPictureBox.Size = new System.Drawing.Size(32, 30);
			this.platformStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.platformStatusPictureBox.TabIndex = 24;
			this.platformStatusPictureBox.TabStop = false;
			// 
			// PlatformTestButton
			// 
			this.PlatformTestButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.PlatformTestButton.Location = new System.Drawing.Point(8, 16);
			this.PlatformTestButton.Margin = new System.Windows.Forms.Padding(4);
			this.PlatformTestButton.Name = "PlatformTestButton";
			this.PlatformTestButton.Size = new System.Drawing.Size(100, 28);
			this.PlatformTestButton.TabIndex = 0;
			this.PlatformTestButton.Text = "&Test";
			this.PlatformTestButton.UseVisualStyleBackColor = true;
			this.PlatformTestButton.Click += new System.EventHandler(this.PlatformTestButton_Click);
			// 
			// platformStatusLinkLabel
			// 
			this.platformStatusLinkLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.platformStatusLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.platformStatusLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.platformStatusLinkLabel.Name = "platformStatusLinkLabel";
			this.platformStatusLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.platformStatusLinkLabel.TabIndex = 1;
			this.platformStatusLinkLabel.TabStop = true;
			this.platformStatusLinkLabel.Text = "View log";
			this.platformStatusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.platformStatusLinkLabel_LinkClicked);
			// 
			// platformApiKeyTextBox
			// 
			this.platformApiKeyTextBox.Location = new System.Drawing.Point(169, 38);
			this.platformApiKeyTextBox.Name = "platformApiKeyTextBox";
			this.platformApiKeyTextBox.Size = new System.Drawing.Size(277, 22);
			this.platformApiKeyTextBox.TabIndex = 3;
			this.platformApiKeyTextBox.TextChanged += new System.EventHandler(this.platformApiKeyTextBox_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 41);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 17);
			this.label1.TabIndex = 2;
			this.label1.Text = "REST API key:";
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.advancedPropertyGrid);
			this.advancedTabPage.Location = new System.Drawing.Point(4, 25);
			this.advancedTabPage.Margin = new System.Windows.Forms.Padding(4);
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.Padding = new System.Windows.Forms.Padding(4);
			this.advancedTabPage.Size = new System.Drawing.Size(652, 393);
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
			this.advancedPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.ClickatellTextChanged);
			// 
			// statusImageList
			// 
			this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
			this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
			this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
			// 
			// ClickatellGatewayDialogPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ClickatellGatewayDialogPages";
			this.Size = new System.Drawing.Size(660, 422);
			this.tabControl.ResumeLayout(false);
			this.communicatorCentralTabPage.ResumeLayout(false);
			this.communicatorCentralTabPage.PerformLayout();
			this.groupBox11.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.clickatellStatusPictureBox)).EndInit();
			this.platformTabPage.ResumeLayout(false);
			this.platformTabPage.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.platformStatusPictureBox)).EndInit();
			this.advancedTabPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Container passed to statusImageList in InitializeComponent and released in Dispose.
		/// </summary>
		IContainer components;
		
		System.Windows.Forms.Label apiIdLabel;
		System.Windows.Forms.TextBox apiIdTextBox;
		System.Windows.Forms.Label userNameLabel;
		System.Windows.Forms.TextBox userNameTextBox;
		System.Windows.Forms.Label passwordLabel;
		System.Windows.Forms.TextBox passwordTextBox;
		System.Windows.Forms.LinkLabel clickatellStatusLinkLabel;
		System.Windows.Forms.Button clickatellTestConnectionButton;
		System.Windows.Forms.PictureBox clickatellStatusPictureBox;
		System.Windows.Forms.GroupBox groupBox11;
		System.Windows.Forms.ImageList statusImageList;
		Weldador.FilteredPropertyGrid advancedPropertyGrid;
		System.Windows.Forms.TabPage advancedTabPage;
		/// <summary>
		/// Both account tabs carry the title "Clickatell"; after SetConfiguration only one of them
		/// remains beside the Advanced tab.
		/// </summary>
		System.Windows.Forms.TabPage communicatorCentralTabPage;
		System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage platformTabPage;
		private System.Windows.Forms.TextBox platformApiKeyTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox platformStatusPictureBox;
		private System.Windows.Forms.Button PlatformTestButton;
		private System.Windows.Forms.LinkLabel platformStatusLinkLabel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
	}
}
