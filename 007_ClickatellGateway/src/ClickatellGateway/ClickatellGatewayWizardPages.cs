/*
 * Holds a three-tab setup wizard for the Clickatell gateway plugin. Tab 0 picks the API, tab 1
 * takes an API id, username and password, and tab 2 takes a REST API key. The host drives
 * navigation by passing hashtables to PostMessageToUserInterface, which switches tabs and answers
 * through pluginHost with commands addressed to "SetupWizard". The Test buttons post a
 * "GatewayTestCommand" to "MessageServer", and its result comes back later through the same entry
 * point to fill in the status icon and label. PluginHost must be set before any message is handled
 * or any button is clicked, because every outgoing helper calls through it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Weldador;

namespace ClickatellGateway
{
	/// <summary>
	/// UserControl which asks for the necessary setup data in a wizard page
	/// </summary>
	public class ClickatellGatewayWizardPages : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Set through PluginHost; every message this control sends goes out through this
		/// reference.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// Created once and shown again for each Platform test.
		/// </summary>
		private TestMessageForm testMessageDialog = new TestMessageForm();
		
		/// <summary>
		/// These flags gate the Next button on tabs 1 and 2. Within this class they are only ever
		/// set to true, by the Test button handlers.
		/// </summary>
		private bool clickatellCommunicatorAccountTested = false;
        private bool clickatellPlatformAccountTested = false;

        /// <summary>
        /// Log from the latest test result, whichever API produced it. Both status link labels show
        /// this one string.
        /// </summary>
        private string clickatellLogString = "";

		/// <summary>
		/// Designer generated component collection.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList statusImageList;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox apiIdTextBox;
		private System.Windows.Forms.Label apiIdLabel;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.PictureBox clickatellStatusPictureBox;
		private System.Windows.Forms.LinkLabel clickatellStatusLinkLabel;
		private System.Windows.Forms.Button clickatellTestbutton;
		private System.Windows.Forms.GroupBox groupBox3;
		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage communicatorCentralTabPage;
        private System.Windows.Forms.TabPage selectApiTabPage;
        private System.Windows.Forms.RadioButton communicatorCentralApiRadioButton;
        private System.Windows.Forms.RadioButton platformApiRadioButton;
        private System.Windows.Forms.TabPage platformTabPage;
        private System.Windows.Forms.TextBox platformApiKeyTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button platformTestButton;
        private System.Windows.Forms.LinkLabel platformStatusLinkLabel;
        private System.Windows.Forms.PictureBox platformStatusPictureBox;

		/// <summary>
		/// The default GatewayInfo built here only feeds SetConfiguration, which reads none of its
		/// fields.
		/// </summary>
		public ClickatellGatewayWizardPages()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();

			InitializeComponent();

			// Reading Handle forces the tab control's window handle to be created now, before any
			// tab selection is changed.
			IntPtr handle = tabControl.Handle;
			// Hides the Communicator status icon and runs the key-changed handler, so the Platform
			// Test button starts disabled while the key box is empty.
			SetConfiguration(gatewayInfo);
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		/// <summary>
		/// Single entry point for host messages, dispatched on the "Command" value. Whatever the
		/// command, even an unknown one, the trailing block then re-sends the page title and
		/// Next-button state for the tab that is current at that point.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if(command == "NextButtonClicked")
			{
				// On tab 0, the Platform radio button is checked by default, so Next goes to tab 2
				// unless Communicator / Central was chosen.
				if(tabControl.SelectedIndex == 0)
				{
					if(platformApiRadioButton.Checked == true)
						tabControl.SelectedIndex = 2;
					else
						tabControl.SelectedIndex = 1;
				}
				else if(tabControl.SelectedIndex == 1 || tabControl.SelectedIndex == 2)
				{
					// The configuration is sent before the host is told to show its finish pages.
					SendConfigurationToHost();
					ShowFinishPages();
				}
			}
			else if(command == "PreviousButtonClicked")
			{
                if (tabControl.SelectedIndex == 1 || tabControl.SelectedIndex == 2)
                {
					tabControl.SelectedIndex = 0;
				}
                else if (tabControl.SelectedIndex == 0)
				{
					// Previous on the first tab hands control back to the host's own start pages.
					ShowStartPages();
				}
			}
			else if(command == "ShowWizardPages")
			{
				if(tabControl.SelectedIndex == 0)
				{
					// Both markers are sent only while tab 0 is showing.
					FirstPageReached();
					LastPageReached();
				}
			}
			else if(command == "GatewayTestCommand")
			{
				// A missing result defaults to -1, which counts as a failure below.
				long commandResult = ThreadBase.GetHashtableValue(message, "CommandResult", (long) -1);
				string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				string commandResultLog = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");

                // The controls that get updated depend on which radio button is checked when the
                // result arrives, not on which Test button sent the request.
                if (communicatorCentralApiRadioButton.Checked == true)
                {
                    clickatellStatusLinkLabel.Text = commandResultText;
                    // Clearing the link area first means a result with no log shows plain text and
                    // no link.
                    clickatellStatusLinkLabel.LinkArea = new LinkArea(0, 0);

                    if (commandResultLog != "")
                    {
                        clickatellStatusLinkLabel.Text += "\r\n\r\n(show log)";
                        // Example: with result text "OK" (2 chars), the four "\r\n\r\n" characters
                        // put the link start at 6, and its length of 10 covers exactly "(show
                        // log)".
                        clickatellStatusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
                    }

                    if (commandResult == 0)
                    {
                        // Image 0 means success. Any non-zero result, including the -1 default,
                        // shows image 1.
                        clickatellStatusPictureBox.Image = statusImageList.Images[0];
                    }
                    else
                    {
                        clickatellStatusPictureBox.Image = statusImageList.Images[1];
                    }

                    clickatellStatusPictureBox.Visible = true;
                    clickatellStatusLinkLabel.Visible = true;
                    clickatellLogString = commandResultLog;
                }
                else
                {
                    // Mirrors the Communicator branch, using the Platform tab's controls. The log
                    // goes into the same shared string.
                    platformStatusLinkLabel.Text = commandResultText;
                    platformStatusLinkLabel.LinkArea = new LinkArea(0, 0);

                    if (commandResultLog != "")
                    {
                        platformStatusLinkLabel.Text += "\r\n\r\n(show log)";
                        platformStatusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
                    }

                    if (commandResult == 0)
                    {
                        platformStatusPictureBox.Image = statusImageList.Images[0];
                    }
                    else
                    {
                        platformStatusPictureBox.Image = statusImageList.Images[1];
                    }

                    platformStatusPictureBox.Visible = true;
                    platformStatusLinkLabel.Visible = true;
                    clickatellLogString = commandResultLog;
                }
			}

            // These checks run after any navigation above, so the title and Next state match the
            // tab just selected.
            if (tabControl.SelectedIndex == 0)
            {
                this.EnableNextButton(true);
                this.SetPageTitle("Clickatell account", "Which account would you like to access?");
            }

			if(tabControl.SelectedIndex == 1)
			{
				// Next depends only on whether Test was clicked, not on whether the test
				// succeeded.
				this.EnableNextButton(clickatellCommunicatorAccountTested);
                this.SetPageTitle("Clickatell account", "Enter your Clickatell Communicator / Central HTTP API account properties.");
			}

			if(tabControl.SelectedIndex == 2)
			{
                this.EnableNextButton(clickatellPlatformAccountTested);
                this.SetPageTitle("Clickatell account", "Enter your Clickatell Platform REST API account properties.");
			}
		}

		/// <summary>
		/// Asks the host wizard to show this title and question text for the current page.
		/// </summary>
		private void SetPageTitle(string title, string question)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "SetPageTitle");
			hashtable.Add("PageTitle", title);
			hashtable.Add("PageQuestion", question);

			pluginHost.PostMessageToHost(hashtable);
		}

		private void FirstPageReached()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "FirstPage");

			pluginHost.PostMessageToHost(hashtable);
		}

		private void LastPageReached()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "LastPage");

			pluginHost.PostMessageToHost(hashtable);
		}

		private void ShowStartPages()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "ShowStartPages");

			pluginHost.PostMessageToHost(hashtable);
		}

		private void ShowFinishPages()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "ShowFinishPages");

			pluginHost.PostMessageToHost(hashtable);
		}


		/// <summary>
		/// One flag chooses between two distinct commands rather than sending a boolean value.
		/// </summary>
		private void EnableNextButton(bool show)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", show ? "EnableNextButton" : "DisableNextButton");

			pluginHost.PostMessageToHost(hashtable);
		}

		/// <summary>
		/// Serializes the current form values to XML through PluginData and posts them to the host
		/// as "SetConfiguration".
		/// </summary>
		private void SendConfigurationToHost()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "SetConfiguration");
			hashtable.Add("Configuration", PluginData.SetGatewayInfoToXml(GetConfiguration()));

			pluginHost.PostMessageToHost(hashtable);
		}

		private void SetConfiguration(PluginData.GatewayInfo configuration)
		{
			clickatellStatusPictureBox.Visible = false;
			platformApiKeyTextBox_TextChanged(this, new EventArgs());
		}

		/// <summary>
		/// The API type defaults to CommunicatorCentral and is overwritten only for Platform. The
		/// Platform REST key goes into apiId, and username and password keep GatewayInfo's
		/// defaults.
		/// </summary>
		private PluginData.GatewayInfo GetConfiguration()
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();

			gatewayInfo.api = PluginData.ApiType.CommunicatorCentral;

            if (communicatorCentralApiRadioButton.Checked == true)
            {
                gatewayInfo.apiId = apiIdTextBox.Text;
                gatewayInfo.userName = userNameTextBox.Text;
                gatewayInfo.password = passwordTextBox.Text;
            }
            else
            {
                gatewayInfo.apiId = platformApiKeyTextBox.Text;
                gatewayInfo.api = PluginData.ApiType.Platform;
            }

			return gatewayInfo;
		}

		/// <summary>
		/// Posts a Communicator / Central account test. The tested flag is set right after posting,
		/// before any result comes back.
		/// </summary>
		private void ClickatellTestbuttonClick(object sender, System.EventArgs e)
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
            // A fresh GatewayInfo is used only to supply its default host to the authentication
            // string.
            string clickatellAuthenticationString = ClickatellGatewayTest.MakeClickatellAuthenticationString(gatewayInfo.host, apiIdTextBox.Text, userNameTextBox.Text, passwordTextBox.Text);

            Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "MessageServer");
			hashtable.Add("Command", "GatewayTestCommand");
			hashtable.Add("CommandTitle", "Testing Clickatell account...");
			hashtable.Add("CommandSource", "SetupWizard");
			hashtable.Add("PluginName", "ClickatellGateway");
			hashtable.Add("PluginType", "Gateway");
			hashtable.Add("GatewayTestCommand", "TestClickatellAccount");
            hashtable.Add("API", "CommunicatorCentral");
            hashtable.Add("ClickatellUrl", clickatellAuthenticationString);

			pluginHost.PostMessageToHost(hashtable);

			clickatellCommunicatorAccountTested = true;
			this.EnableNextButton(clickatellCommunicatorAccountTested);
		}

		private void platformTestbutton_Click(object sender, System.EventArgs e)
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();

			// The test request is posted only if the user confirms the number and message dialog
			// with OK.
			if(testMessageDialog.ShowDialog() == DialogResult.OK)
			{
				Hashtable hashtable = new Hashtable();

				hashtable.Add("Destination", "MessageServer");
				hashtable.Add("Command", "GatewayTestCommand");
				hashtable.Add("CommandTitle", "Testing Clickatell Platform account...");
				hashtable.Add("CommandSource", "SetupWizard");
				hashtable.Add("PluginName", "ClickatellGateway");
				hashtable.Add("PluginType", "Gateway");
				hashtable.Add("GatewayTestCommand", "TestClickatellAccount");
				hashtable.Add("API", "Platform");
				hashtable.Add("RestAPIKey", platformApiKeyTextBox.Text);
                hashtable.Add("ToAddress", testMessageDialog.Number);
                hashtable.Add("MessageText", testMessageDialog.Message);

				pluginHost.PostMessageToHost(hashtable);
			}

            // Reached even when the dialog was cancelled and nothing was posted, so Next is
            // enabled on tab 2 either way.
            clickatellPlatformAccountTested = true;
            this.EnableNextButton(clickatellPlatformAccountTested);
		}

		/// <summary>
		/// Opens a modal log viewer on the shared log string, with a default file name for saving
		/// it.
		/// </summary>
		private void ClickatellStatusLinkLabelLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			LogForm logForm = new LogForm();

			logForm.Text = "Clickatell account test result";
			logForm.LogText = clickatellLogString;
			logForm.SaveDialogFileName = "ClickatellGateway.log";
			logForm.ShowDialog();
		}

		/// <summary>
		/// Behaves the same as the Communicator handler: both labels show the shared log string.
		/// </summary>
		private void platformStatusLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			LogForm logForm = new LogForm();

			logForm.Text = "Clickatell account test result";
			logForm.LogText = clickatellLogString;
			logForm.SaveDialogFileName = "ClickatellGateway.log";
			logForm.ShowDialog();
		}

		private void platformApiKeyTextBox_TextChanged(object sender, EventArgs e)
		{
			// The Platform Test button is enabled only while the REST key box contains text.
			platformTestButton.Enabled = !String.IsNullOrEmpty(platformApiKeyTextBox.Text);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container only during explicit disposal, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClickatellGatewayWizardPages));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.selectApiTabPage = new System.Windows.Forms.TabPage();
            this.communicatorCentralApiRadioButton = new System.Windows.Forms.RadioButton();
            this.platformApiRadioButton = new System.Windows.Forms.RadioButton();
            this.communicatorCentralTabPage = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.clickatellTestbutton = new System.Windows.Forms.Button();
            this.clickatellStatusLinkLabel = new System.Windows.Forms.LinkLabel();
            this.clickatellStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.apiIdTextBox = new System.Windows.Forms.TextBox();
            this.apiIdLabel = new System.Windows.Forms.Label();
            this.platformTabPage = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.platformTestButton = new System.Windows.Forms.Button();
            this.platformStatusLinkLabel = new System.Windows.Forms.LinkLabel();
            this.platformStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.platformApiKeyTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.selectApiTabPage.SuspendLayout();
            this.communicatorCentralTabPage.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.clickatellStatusPictureBox)).BeginInit();
            this.platformTabPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.platformStatusPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.selectApiTabPage);
            this.tabControl.Controls.Add(this.communicatorCentralTabPage);
            this.tabControl.Controls.Add(this.platformTabPage);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(723, 384);
            this.tabControl.TabIndex = 0;
            // 
            // selectApiTabPage
            // 
            this.selectApiTabPage.Controls.Add(this.communicatorCentralApiRadioButton);
            this.selectApiTabPage.Controls.Add(this.platformApiRadioButton);
            this.selectApiTabPage.Location = new System.Drawing.Point(4, 25);
            this.selectApiTabPage.Name = "selectApiTabPage";
            this.selectApiTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.selectApiTabPage.Size = new System.Drawing.Size(715, 355);
            this.selectApiTabPage.TabIndex = 1;
            this.selectApiTabPage.Text = "Select API";
            this.selectApiTabPage.UseVisualStyleBackColor = true;
            // 
            // communicatorCentralApiRadioButton
            // 
            this.communicatorCentralApiRadioButton.AutoSize = true;
            this.communicatorCentralApiRadioButton.Location = new System.Drawing.Point(203, 156);
            this.communicatorCentralApiRadioButton.Name = "communicatorCentralApiRadioButton";
            this.communicatorCentralApiRadioButton.Size = new System.Drawing.Size(176, 21);
            this.communicatorCentralApiRadioButton.TabIndex = 1;
            this.communicatorCentralApiRadioButton.TabStop = true;
            this.communicatorCentralApiRadioButton.Text = "Communicator / Central";
            this.communicatorCentralApiRadioButton.UseVisualStyleBackColor = true;
            // 
            // platformApiRadioButton
            // 
            this.platformApiRadioButton.AutoSize = true;
            this.platformApiRadioButton.Checked = true;
            this.platformApiRadioButton.Location = new System.Drawing.Point(203, 116);
            this.platformApiRadioButton.Name = "platformApiRadioButton";
            this.platformApiRadioButton.Size = new System.Drawing.Size(81, 21);
            this.platformApiRadioButton.TabIndex = 0;
            this.platformApiRadioButton.TabStop = true;
            this.platformApiRadioButton.Text = "Platform";
            this.platformApiRadioButton.UseVisualStyleBackColor = true;
            // 
            // communicatorCentralTabPage
            // 
            this.communicatorCentralTabPage.Controls.Add(this.groupBox3);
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
            this.communicatorCentralTabPage.Size = new System.Drawing.Size(715, 355);
            this.communicatorCentralTabPage.TabIndex = 0;
            this.communicatorCentralTabPage.Text = "Communicator / Central API";
            this.communicatorCentralTabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.clickatellTestbutton);
            this.groupBox3.Controls.Add(this.clickatellStatusLinkLabel);
            this.groupBox3.Controls.Add(this.clickatellStatusPictureBox);
            this.groupBox3.Location = new System.Drawing.Point(505, 10);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox3.Size = new System.Drawing.Size(189, 332);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            // 
            // clickatellTestbutton
            // 
            this.clickatellTestbutton.Location = new System.Drawing.Point(8, 16);
            this.clickatellTestbutton.Margin = new System.Windows.Forms.Padding(4);
            this.clickatellTestbutton.Name = "clickatellTestbutton";
            this.clickatellTestbutton.Size = new System.Drawing.Size(100, 28);
            this.clickatellTestbutton.TabIndex = 0;
            this.clickatellTestbutton.Text = "Test";
            this.clickatellTestbutton.UseVisualStyleBackColor = true;
            this.clickatellTestbutton.Click += new System.EventHandler(this.ClickatellTestbuttonClick);
            // 
            // clickatellStatusLinkLabel
            // 
            this.clickatellStatusLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.clickatellStatusLinkLabel.Location = new System.Drawing.Point(8, 49);
            this.clickatellStatusLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.clickatellStatusLinkLabel.Name = "clickatellStatusLinkLabel";
            this.clickatellStatusLinkLabel.Size = new System.Drawing.Size(173, 278);
            this.clickatellStatusLinkLabel.TabIndex = 1;
            this.clickatellStatusLinkLabel.Text = "Click on the Test button to test the Clickatell account before going to the next " +
                "step.";
            this.clickatellStatusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ClickatellStatusLinkLabelLinkClicked);
            // 
            // clickatellStatusPictureBox
            // 
            this.clickatellStatusPictureBox.Location = new System.Drawing.Point(149, 12);
            this.clickatellStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.clickatellStatusPictureBox.Name = "clickatellStatusPictureBox";
            this.clickatellStatusPictureBox.Size = new System.Drawing.Size(32, 30);
            this.clickatellStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.clickatellStatusPictureBox.TabIndex = 13;
            this.clickatellStatusPictureBox.TabStop = false;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(113, 69);
            this.passwordTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(177, 22);
            this.passwordTextBox.TabIndex = 5;
            // 
            // passwordLabel
            // 
            this.passwordLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.passwordLabel.Location = new System.Drawing.Point(17, 73);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(133, 20);
            this.passwordLabel.TabIndex = 4;
            this.passwordLabel.Text = "&Password:";
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Location = new System.Drawing.Point(113, 42);
            this.userNameTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(177, 22);
            this.userNameTextBox.TabIndex = 3;
            // 
            // userNameLabel
            // 
            this.userNameLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.userNameLabel.Location = new System.Drawing.Point(17, 46);
            this.userNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(133, 20);
            this.userNameLabel.TabIndex = 2;
            this.userNameLabel.Text = "&Username:";
            // 
            // apiIdTextBox
            // 
            this.apiIdTextBox.Location = new System.Drawing.Point(113, 15);
            this.apiIdTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.apiIdTextBox.Name = "apiIdTextBox";
            this.apiIdTextBox.Size = new System.Drawing.Size(177, 22);
            this.apiIdTextBox.TabIndex = 1;
            // 
            // apiIdLabel
            // 
            this.apiIdLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.apiIdLabel.Location = new System.Drawing.Point(17, 18);
            this.apiIdLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.apiIdLabel.Name = "apiIdLabel";
            this.apiIdLabel.Size = new System.Drawing.Size(133, 20);
            this.apiIdLabel.TabIndex = 0;
            this.apiIdLabel.Text = "&API id:";
            // 
            // platformTabPage
            // 
            this.platformTabPage.Controls.Add(this.groupBox1);
            this.platformTabPage.Controls.Add(this.platformApiKeyTextBox);
            this.platformTabPage.Controls.Add(this.label1);
            this.platformTabPage.Location = new System.Drawing.Point(4, 25);
            this.platformTabPage.Name = "platformTabPage";
            this.platformTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.platformTabPage.Size = new System.Drawing.Size(715, 355);
            this.platformTabPage.TabIndex = 2;
            this.platformTabPage.Text = "Platform API";
            this.platformTabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.platformTestButton);
            this.groupBox1.Controls.Add(this.platformStatusLinkLabel);
            this.groupBox1.Controls.Add(this.platformStatusPictureBox);
            this.groupBox1.Location = new System.Drawing.Point(505, 10);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(189, 332);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // platformTestButton
            // 
            this.platformTestButton.Location = new System.Drawing.Point(8, 16);
            this.platformTestButton.Margin = new System.Windows.Forms.Padding(4);
            this.platformTestButton.Name = "platformTestButton";
            this.platformTestButton.Size = new System.Drawing.Size(100, 28);
            this.platformTestButton.TabIndex = 0;
            this.platformTestButton.Text = "Test";
            this.platformTestButton.UseVisualStyleBackColor = true;
            this.platformTestButton.Click += new System.EventHandler(this.platformTestbutton_Click);
            // 
            // platformStatusLinkLabel
            // 
            this.platformStatusLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.platformStatusLinkLabel.Location = new System.Drawing.Point(8, 49);
            this.platformStatusLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.platformStatusLinkLabel.Name = "platformStatusLinkLabel";
            this.platformStatusLinkLabel.Size = new System.Drawing.Size(173, 278);
            this.platformStatusLinkLabel.TabIndex = 1;
            this.platformStatusLinkLabel.Text = "Click on the Test button to test the Clickatell account before going to the next " +
                "step.";
            this.platformStatusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.platformStatusLinkLabel_LinkClicked);
            // 
            // platformStatusPictureBox
            // 
            this.platformStatusPictureBox.Location = new System.Drawing.Point(149, 12);
            this.platformStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.platformStatusPictureBox.Name = "platformStatusPictureBox";
            this.platformStatusPictureBox.Size = new System.Drawing.Size(32, 30);
            this.platformStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.platformStatusPictureBox.TabIndex = 13;
            this.platformStatusPictureBox.TabStop = false;
            // 
            // platformApiKeyTextBox
            // 
            this.platformApiKeyTextBox.Location = new System.Drawing.Point(123, 18);
            this.platformApiKeyTextBox.Name = "platformApiKeyTextBox";
            this.platformApiKeyTextBox.Size = new System.Drawing.Size(375, 22);
            this.platformApiKeyTextBox.TabIndex = 1;
            this.platformApiKeyTextBox.TextChanged += new System.EventHandler(this.platformApiKeyTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "REST API key:";
            // 
            // statusImageList
            // 
            this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
            this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
            this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
            // 
            // ClickatellGatewayWizardPages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ClickatellGatewayWizardPages";
            this.Size = new System.Drawing.Size(723, 384);
            this.tabControl.ResumeLayout(false);
            this.selectApiTabPage.ResumeLayout(false);
            this.selectApiTabPage.PerformLayout();
            this.communicatorCentralTabPage.ResumeLayout(false);
            this.communicatorCentralTabPage.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.clickatellStatusPictureBox)).EndInit();
            this.platformTabPage.ResumeLayout(false);
            this.platformTabPage.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.platformStatusPictureBox)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion
	}
}
