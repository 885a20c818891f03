/*
 * A Windows Forms user control forming a single wizard page where the user enters the gateway
 * host, port, client ID and password, tests the account and chooses SIM card routing. It talks to
 * the setup wizard host only through Hashtable messages: it posts them through pluginHost and
 * receives them in PostMessageToUserInterface, which handles Next, Previous, page display and test
 * result commands. The Test button sends a "GatewayTestCommand" request with the connection
 * details. The result comes back with status text, a log and a tab-separated SIM card list that
 * fills the routing combo box. On Next, GetConfiguration reads the controls into a GatewayInfo
 * that is sent to the host as XML.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SmsProGateway
{	
	public class SmsProGatewayWizardPages : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
		#region Private data

		/// <summary>
		/// Must be set through PluginHost before any message is handled, because every posting
		/// helper calls through it.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost = null;
        private System.Windows.Forms.TextBox routeSIMCardNumberTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox routingGroupBox;
        private System.Windows.Forms.RadioButton routeAllRadioButton;
        private System.Windows.Forms.RadioButton routeSIMCardRadioButton;
        private System.Windows.Forms.ComboBox routeSIMCardComboBox;
        private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox hostTextBox;
        private System.Windows.Forms.NumericUpDown portNumericUpDown;
		private System.Windows.Forms.ImageList statusImageList;

		/// <summary>
		/// Set true when Test is clicked and never reset; it decides whether the wizard's Next
		/// button is enabled.
		/// </summary>
		private bool SmppAccountTested = false;
        private System.Windows.Forms.Label apiIdLabel;
		private System.Windows.Forms.PictureBox SmppStatusPictureBox;
        private System.Windows.Forms.LinkLabel SmppStatusLinkLabel;
		private System.Windows.Forms.Button SmppTestbutton;
        private System.Windows.Forms.GroupBox groupBox3;
        public System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
		/// <summary>
		/// Log text from the last test result, shown in a log window when the link is clicked.
		/// </summary>
		private string SmppLogString = "";

		#endregion

        /// <summary>
		/// Class constructor.
		/// </summary>
		public SmsProGatewayWizardPages()
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();

			InitializeComponent();

			// Reading Handle forces the tab control's window handle to be created here in the
			// constructor.
			IntPtr handle = tabControl.Handle;

			// Test stays disabled until the host box has text; HostTextBoxTextChanged keeps it in
			// step from then on.
			SmppTestbutton.Enabled = false;

            SetConfiguration(gatewayInfo);
		}


		/// <summary>
		/// IPluginHost interface.
		/// </summary>
		public WeldadorMessageServer.IPluginHost PluginHost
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
		/// Post Message handler.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// A message without a Command gives "", which matches no branch but can still reach
			// the final title and Next button block.
			string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "NextButtonClicked")
			{
				// The control has one tab, so index 0 is the only page. Next sends the
				// configuration first and then asks the host to move on to the finish pages.
				if (tabControl.SelectedIndex == 0)
				{
					// Back to Host
					SendConfigurationToHost();

					ShowFinishPages();
				}
			}
			else if (command == "PreviousButtonClicked")
			{
				if (tabControl.SelectedIndex == 0)
				{
					ShowStartPages();
				}
			}
			else if (command == "ShowWizardPages")
			{
				if (tabControl.SelectedIndex == 0)
				{
					// The single page is both first and last, so the host is told both.
					FirstPageReached();
					LastPageReached();

					hostTextBox.Focus();
				}
			}
			else if (command == "GatewayTestCommand")
			{
				// SIP gateway test Result
				long result = Weldador.ThreadBase.GetHashtableValue(message, "CommandResult", (long)-1);
				string testResultText = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				string testResultLog = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
		
				SmppStatusLinkLabel.Text = testResultText;
				// Cleared first so the label has no link when the result has no log.
				SmppStatusLinkLabel.LinkArea = new LinkArea(0, 0);

				if (testResultLog != "")
				{
					SmppStatusLinkLabel.Text = SmppStatusLinkLabel.Text + "\r\n\r\n" + "(show log)";
					// The link starts after the result text and the four characters of "\r\n\r\n"
					// and covers only "(show log)". With the text "OK" it starts at 6 and is 10
					// characters long.
					SmppStatusLinkLabel.LinkArea = new LinkArea(testResultText.Length + 4, "(show log)".Length);
				}

				string[] sipResourceGroups = new string[0];
				string[] sipResources = new string[0];
				
				if (result == 0)
				{
					// Success
					SmppStatusPictureBox.Image = statusImageList.Images[0];

					// Add resources to sip resource routing
					try
					{
						// Tabs separate the cards and empty entries are dropped, so "s1\ts2" gives
						// two cards and an empty list gives none.
						sipResources = Weldador.ThreadBase.GetHashtableValue(message, "SIMCardList", "").Split(new char[] {'\t'}, StringSplitOptions.RemoveEmptyEntries);

						if (sipResources.Length == 0)
							routeSIMCardRadioButton.Enabled = false;

						if (sipResources.Length > 0)
						{
							foreach(string sipResource in sipResources)
								routeSIMCardComboBox.Items.Add(sipResource);
							
							// Selects the first card so the combo box text used by
							// GetConfiguration is not empty.
							routeSIMCardComboBox.SelectedIndex = 0;
						}
					}
                    catch
                    {
                    }

					// The routing group appears only after a successful test that returned at
					// least one entry.
					if (sipResourceGroups.Length > 0 || sipResources.Length > 0)
						routingGroupBox.Visible = true;
				}
				else
				{
					// Error
					SmppStatusPictureBox.Image = statusImageList.Images[1];
				}

				SmppStatusPictureBox.Visible = true;
				SmppStatusLinkLabel.Visible = true;
				SmppLogString = testResultLog;
			}

			// Runs after every command except Previous and "Setup". It re-sends the page title and
			// the Next state, so Next is enabled after a test whatever its result.
			if (tabControl.SelectedIndex == 0 && command != "PreviousButtonClicked" && command != "Setup")
			{
				EnableNextButton(SmppAccountTested);
				SetPageTitle("Hypermedia SMS PRO Gateway", "Enter your SMS PRO Gateway account details.");
			}
		}

		private void SetPageTitle(string title, string question)
		{
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "SetPageTitle");
			serverMessage.Add("PageTitle", title);
			serverMessage.Add("PageQuestion", question);

			// Every helper below addresses its message to "SetupWizard" and needs pluginHost to be
			// set.
			pluginHost.PostMessageToHost(serverMessage);
		}

        /// <summary>
        /// This is the first wizard page, hide the previous button.
        /// </summary>
        private void FirstPageReached()
		{
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "FirstPage");

			pluginHost.PostMessageToHost(serverMessage);
		}

        /// <summary>
        /// This is the last wizard page, change finish text instead of next.
        /// </summary>
        private void LastPageReached()
        {
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "LastPage");

			pluginHost.PostMessageToHost(serverMessage);
		}

        private void ShowStartPages()
        {
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "ShowStartPages");

			pluginHost.PostMessageToHost(serverMessage);
		}

        private void ShowFinishPages()
        {
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "ShowFinishPages");

			pluginHost.PostMessageToHost(serverMessage);
		}

        private void EnableNextButton(bool show)
        {
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			// One helper covers both cases: true posts "EnableNextButton" and false posts
			// "DisableNextButton".
			serverMessage.Add("Command", (show == true ? "EnableNextButton" : "DisableNextButton"));

			pluginHost.PostMessageToHost(serverMessage);
		}

        private void SendConfigurationToHost()
        {
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "SetConfiguration");
			// The current control values are read at this moment and converted to XML by
			// PluginData.
			serverMessage.Add("Configuration", PluginData.SetGatewayInfoToXml(GetConfiguration()));

			pluginHost.PostMessageToHost(serverMessage);
		}

		/// <summary>
		/// Hides the test result controls and runs the routing handler once, so the SIM card
		/// controls match the checked radio button.
		/// </summary>
		private void SetConfiguration(PluginData.GatewayInfo configuration)
		{
			// Hide test results
            SmppStatusPictureBox.Visible = false;
			routingGroupBox.Visible = false;
		
			RoutingCheckedChanged(this, new EventArgs());
		}

		private PluginData.GatewayInfo GetConfiguration()
		{
			PluginData.GatewayInfo configuration = new PluginData.GatewayInfo();

			configuration.host = hostTextBox.Text;
			// The up-down control allows 1 to 1000000 and starts at 63333.
			configuration.port = (long)portNumericUpDown.Value;
			configuration.userName = userNameTextBox.Text;
			configuration.password = passwordTextBox.Text;

			// If neither radio button is checked, routingOption keeps the default of a new
			// GatewayInfo.
			if (routeAllRadioButton.Checked)
			{
				configuration.routingOption = PluginData.RoutingOption.All;
			}
			else if (routeSIMCardRadioButton.Checked)
			{
				configuration.routingOption = PluginData.RoutingOption.SIMCard;
				// Stored as the number, a space and the card in angle brackets, for example "123
				// <s1>".
				configuration.routingSIMCard = routeSIMCardNumberTextBox.Text.Trim() + " <" + routeSIMCardComboBox.Text.Trim() + ">";
			}

			return configuration;
		}

		private void SmppTestbuttonClick(object sender, EventArgs e)
		{
			PluginData.GatewayInfo configuration = new PluginData.GatewayInfo();
			Hashtable serverMessage = new Hashtable();

			serverMessage.Add("Destination", "MessageServer");
			serverMessage.Add("Command", "GatewayTestCommand");
			serverMessage.Add("CommandTitle", "Testing SMS PRO gateway...");
			serverMessage.Add("CommandSource", "SetupWizard");
			serverMessage.Add("PluginName", "SmsProGateway");
			serverMessage.Add("PluginType", "Gateway");
			// This value comes back in the reply's ConnectorTestCommand field.
			serverMessage.Add("GatewayTestCommand", "TestSMPPServer");
			// Host and port become one "host:port" string, which the test thread passes to
			// OpenPort.
			serverMessage.Add("ConnectionString", hostTextBox.Text + ":" + portNumericUpDown.Value.ToString());
			serverMessage.Add("UserName", userNameTextBox.Text);
			serverMessage.Add("Password", passwordTextBox.Text);
			
			pluginHost.PostMessageToHost(serverMessage);
		
			// Next is enabled as soon as the test is started, before any result arrives.
			SmppAccountTested = true;
			EnableNextButton(SmppAccountTested);
		}

		private void SmppStatusLinkLabelLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Weldador.LogForm logForm = new Weldador.LogForm();
		
			logForm.Text = "Hypermedia SMS PRO Gateway test result";
			logForm.LogText = SmppLogString;
			logForm.SaveDialogFileName = "HypermediaSmsProGateway.log";

			logForm.ShowDialog();
		}

		private void HostTextBoxTextChanged(object sender, System.EventArgs e)
		{
			// Enabled for any non-empty host text; no format check is made here.
			SmppTestbutton.Enabled = hostTextBox.Text.Length > 0;
		}

		/// <summary>
		/// Both radio buttons call this handler, so it runs for the one being unchecked and for the
		/// one being checked. Each run reads the current Checked values, so the final state is
		/// right either way.
		/// </summary>
		private void RoutingCheckedChanged(object sender, System.EventArgs e)
		{
			if (routeAllRadioButton.Checked)
			{
				routeSIMCardComboBox.Enabled = false;
				routeSIMCardNumberTextBox.Enabled = false;
			}
			else if (routeSIMCardRadioButton.Checked)
			{
				routeSIMCardComboBox.Enabled = true;
				routeSIMCardNumberTextBox.Enabled = true;
			}
		}

		#region Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Builds the controls. Image 0 of the status list is shown on success and image 1 on
        /// failure. "Use all SIM cards" starts checked, so the SIM card controls start disabled
        /// once RoutingCheckedChanged runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmsProGatewayWizardPages));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.routingGroupBox = new System.Windows.Forms.GroupBox();
            this.routeSIMCardNumberTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.routeSIMCardComboBox = new System.Windows.Forms.ComboBox();
            this.routeSIMCardRadioButton = new System.Windows.Forms.RadioButton();
            this.routeAllRadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.apiIdLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.hostTextBox = new System.Windows.Forms.TextBox();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.portNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.SmppTestbutton = new System.Windows.Forms.Button();
            this.SmppStatusLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SmppStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.routingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SmppStatusPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(542, 312);
            this.tabControl.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.routingGroupBox);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.passwordTextBox);
            this.tabPage1.Controls.Add(this.apiIdLabel);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.hostTextBox);
            this.tabPage1.Controls.Add(this.userNameTextBox);
            this.tabPage1.Controls.Add(this.portLabel);
            this.tabPage1.Controls.Add(this.portNumericUpDown);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(534, 286);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Page 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // routingGroupBox
            // 
            this.routingGroupBox.Controls.Add(this.routeSIMCardNumberTextBox);
            this.routingGroupBox.Controls.Add(this.label3);
            this.routingGroupBox.Controls.Add(this.routeSIMCardComboBox);
            this.routingGroupBox.Controls.Add(this.routeSIMCardRadioButton);
            this.routingGroupBox.Controls.Add(this.routeAllRadioButton);
            this.routingGroupBox.Location = new System.Drawing.Point(12, 166);
            this.routingGroupBox.Name = "routingGroupBox";
            this.routingGroupBox.Size = new System.Drawing.Size(280, 112);
            this.routingGroupBox.TabIndex = 8;
            this.routingGroupBox.TabStop = false;
            this.routingGroupBox.Text = "SIM card routing";
            // 
            // routeSIMCardNumberTextBox
            // 
            this.routeSIMCardNumberTextBox.Location = new System.Drawing.Point(117, 76);
            this.routeSIMCardNumberTextBox.Name = "routeSIMCardNumberTextBox";
            this.routeSIMCardNumberTextBox.Size = new System.Drawing.Size(149, 20);
            this.routeSIMCardNumberTextBox.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(24, 79);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "GSM number:";
            // 
            // routeSIMCardComboBox
            // 
            this.routeSIMCardComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.routeSIMCardComboBox.FormattingEnabled = true;
            this.routeSIMCardComboBox.Location = new System.Drawing.Point(116, 49);
            this.routeSIMCardComboBox.Name = "routeSIMCardComboBox";
            this.routeSIMCardComboBox.Size = new System.Drawing.Size(150, 21);
            this.routeSIMCardComboBox.TabIndex = 2;
            // 
            // routeSIMCardRadioButton
            // 
            this.routeSIMCardRadioButton.Location = new System.Drawing.Point(6, 46);
            this.routeSIMCardRadioButton.Name = "routeSIMCardRadioButton";
            this.routeSIMCardRadioButton.Size = new System.Drawing.Size(104, 24);
            this.routeSIMCardRadioButton.TabIndex = 1;
            this.routeSIMCardRadioButton.Text = "Only &SIM card:";
            this.routeSIMCardRadioButton.UseVisualStyleBackColor = true;
            this.routeSIMCardRadioButton.CheckedChanged += new System.EventHandler(this.RoutingCheckedChanged);
            // 
            // routeAllRadioButton
            // 
            this.routeAllRadioButton.Checked = true;
            this.routeAllRadioButton.Location = new System.Drawing.Point(6, 19);
            this.routeAllRadioButton.Name = "routeAllRadioButton";
            this.routeAllRadioButton.Size = new System.Drawing.Size(268, 24);
            this.routeAllRadioButton.TabIndex = 0;
            this.routeAllRadioButton.TabStop = true;
            this.routeAllRadioButton.Text = "Use &all SIM cards";
            this.routeAllRadioButton.UseVisualStyleBackColor = true;
            this.routeAllRadioButton.CheckedChanged += new System.EventHandler(this.RoutingCheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "&Client ID:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(144, 93);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(134, 20);
            this.passwordTextBox.TabIndex = 7;
            // 
            // apiIdLabel
            // 
            this.apiIdLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.apiIdLabel.Location = new System.Drawing.Point(12, 18);
            this.apiIdLabel.Name = "apiIdLabel";
            this.apiIdLabel.Size = new System.Drawing.Size(99, 16);
            this.apiIdLabel.TabIndex = 0;
            this.apiIdLabel.Text = "&Host or IP number:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "&Password:";
            // 
            // hostTextBox
            // 
            this.hostTextBox.Location = new System.Drawing.Point(144, 15);
            this.hostTextBox.Name = "hostTextBox";
            this.hostTextBox.Size = new System.Drawing.Size(134, 20);
            this.hostTextBox.TabIndex = 1;
            this.hostTextBox.TextChanged += new System.EventHandler(this.HostTextBoxTextChanged);
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Location = new System.Drawing.Point(144, 67);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(134, 20);
            this.userNameTextBox.TabIndex = 5;
            // 
            // portLabel
            // 
            this.portLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.portLabel.Location = new System.Drawing.Point(12, 43);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(99, 16);
            this.portLabel.TabIndex = 2;
            this.portLabel.Text = "Server &port:";
            // 
            // portNumericUpDown
            // 
            this.portNumericUpDown.Location = new System.Drawing.Point(144, 41);
            this.portNumericUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.portNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.portNumericUpDown.Name = "portNumericUpDown";
            this.portNumericUpDown.Size = new System.Drawing.Size(85, 20);
            this.portNumericUpDown.TabIndex = 3;
            this.portNumericUpDown.Value = new decimal(new int[] {
            63333,
            0,
            0,
            0});
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.SmppTestbutton);
            this.groupBox3.Controls.Add(this.SmppStatusLinkLabel);
            this.groupBox3.Controls.Add(this.SmppStatusPictureBox);
            this.groupBox3.Location = new System.Drawing.Point(379, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(142, 270);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            // 
            // SmppTestbutton
            // 
            this.SmppTestbutton.Location = new System.Drawing.Point(6, 13);
            this.SmppTestbutton.Name = "SmppTestbutton";
            this.SmppTestbutton.Size = new System.Drawing.Size(75, 23);
            this.SmppTestbutton.TabIndex = 0;
            this.SmppTestbutton.Text = "Test";
            this.SmppTestbutton.UseVisualStyleBackColor = true;
            this.SmppTestbutton.Click += new System.EventHandler(this.SmppTestbuttonClick);
            // 
            // SmppStatusLinkLabel
            // 
            this.SmppStatusLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.SmppStatusLinkLabel.Location = new System.Drawing.Point(6, 40);
            this.SmppStatusLinkLabel.Name = "SmppStatusLinkLabel";
            this.SmppStatusLinkLabel.Size = new System.Drawing.Size(130, 226);
            this.SmppStatusLinkLabel.TabIndex = 1;
            this.SmppStatusLinkLabel.Text = "Click on the Test button to test the SMPP server before going to the next step.";
            this.SmppStatusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SmppStatusLinkLabelLinkClicked);
            // 
            // SmppStatusPictureBox
            // 
            this.SmppStatusPictureBox.Location = new System.Drawing.Point(112, 10);
            this.SmppStatusPictureBox.Name = "SmppStatusPictureBox";
            this.SmppStatusPictureBox.Size = new System.Drawing.Size(24, 24);
            this.SmppStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.SmppStatusPictureBox.TabIndex = 13;
            this.SmppStatusPictureBox.TabStop = false;
            // 
            // statusImageList
            // 
            this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
            this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
            this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
            // 
            // SmsProGatewayWizardPages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "SmsProGatewayWizardPages";
            this.Size = new System.Drawing.Size(542, 312);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.routingGroupBox.ResumeLayout(false);
            this.routingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).EndInit();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SmppStatusPictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
