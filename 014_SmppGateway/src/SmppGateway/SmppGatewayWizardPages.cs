/*
 * Provides the single account page of the setup wizard for a new SMPP gateway, and drives the
 * wizard by answering its commands with messages addressed to "SetupWizard". On Next it builds a
 * GatewayInfo from the text boxes on top of the defaults, then posts its XML before asking for the
 * finish pages. The test button sends the same settings through MakeTestCommand, which the
 * settings dialog also uses, and the GatewayTestCommand reply colours the status label.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace SmppGateway
{
	/// <summary>
	/// Setup wizard page: asks for the SMPP server and the account of a new gateway, and tests the
	/// bind with them.
	/// </summary>
	public class SmppGatewayWizardPages : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;

		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage accountTabPage;
		private System.Windows.Forms.TextBox hostTextBox;
		private System.Windows.Forms.TextBox portTextBox;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.CheckBox transceiverCheckBox;
		private System.Windows.Forms.CheckBox tlsCheckBox;
		private System.Windows.Forms.Button testButton;
		private System.Windows.Forms.Label statusLabel;

		public SmppGatewayWizardPages()
		{
			InitializeComponent();
			// Reading Handle creates the tab control's window before the host selects a page.
			IntPtr handle = tabControl.Handle;

			// The boxes start from the GatewayInfo defaults, the same values GetConfiguration
			// falls back on.
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
			hostTextBox.Text = gatewayInfo.host;
			portTextBox.Text = gatewayInfo.port.ToString();
			transceiverCheckBox.Checked = gatewayInfo.transceiverMode;
			tlsCheckBox.Checked = gatewayInfo.useTls;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		/// <summary>
		/// Handles the setup wizard's commands. The title is sent again after every message.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "NextButtonClicked")
			{
				// The configuration reaches the host before it moves on to the finish pages.
				PostToWizard("SetConfiguration", "Configuration", PluginData.SetGatewayInfoToXml(GetConfiguration()));
				PostToWizard("ShowFinishPages");
			}
			else if (command == "PreviousButtonClicked")
			{
				PostToWizard("ShowStartPages");
			}
			else if (command == "ShowWizardPages")
			{
				// The single page is both the first and the last.
				PostToWizard("FirstPage");
				PostToWizard("LastPage");
			}
			else if (command == "GatewayTestCommand")
			{
				statusLabel.Text = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				// 0 means success and gives green; any other value, including the -1 fallback,
				// gives red.
				statusLabel.ForeColor = ThreadBase.GetHashtableValue(message, "CommandResult", -1L) == 0 ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkRed;
			}

			PostToWizard("SetPageTitle", "PageTitle", "SMPP account", "PageQuestion", "Enter the SMPP server and the account given by your SMS provider.");
		}

		/// <summary>
		/// The test command that SmppGatewayTest runs: connect to the server and bind with the
		/// account, as the gateway does.
		/// </summary>
		public static Hashtable MakeTestCommand(PluginData.GatewayInfo gatewayInfo, string commandSource)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "MessageServer");
			hashtable.Add("Command", "GatewayTestCommand");
			hashtable.Add("CommandTitle", "Testing SMPP account...");
			hashtable.Add("CommandSource", commandSource);
			hashtable.Add("PluginName", "SmppGateway");
			hashtable.Add("PluginType", "Gateway");
			hashtable.Add("GatewayTestCommand", "TestSmppAccount");
			// Host and port are joined with a colon: host h and port 2775 give "h:2775".
			hashtable.Add("ConnectionString", gatewayInfo.host + ":" + gatewayInfo.port);
			hashtable.Add("UseTLS", gatewayInfo.useTls ? "1" : "0");
			// Every protocol value other than SMPP33 is sent as "34".
			hashtable.Add("SMPPVersion", gatewayInfo.smsProtocol == PluginData.SmsProtocol.SMPP33 ? "33" : "34");
			hashtable.Add("TransceiverMode", gatewayInfo.transceiverMode ? "1" : "0");
			hashtable.Add("SystemType", gatewayInfo.systemType);
			hashtable.Add("UserName", gatewayInfo.userName);
			hashtable.Add("Password", gatewayInfo.password);
			hashtable.Add("AddressRange", gatewayInfo.addressRange);

			return hashtable;
		}

		private PluginData.GatewayInfo GetConfiguration()
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
			long port;

			gatewayInfo.host = hostTextBox.Text;
			// Text that is empty or not a number keeps the default port; any long is accepted,
			// including a negative one.
			if (long.TryParse(portTextBox.Text, out port))
			{
				gatewayInfo.port = port;
			}
			gatewayInfo.userName = userNameTextBox.Text;
			gatewayInfo.password = passwordTextBox.Text;
			gatewayInfo.transceiverMode = transceiverCheckBox.Checked;
			// Fields without a box on this page, such as systemType and addressRange, keep their
			// GatewayInfo defaults.
			gatewayInfo.useTls = tlsCheckBox.Checked;

			return gatewayInfo;
		}

		private void PostToWizard(string command, params string[] pairs)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", command);
			// Arguments are read as a key followed by its value. With an odd count the last key is
			// dropped, and a key that is already present, such as "Command", makes Add throw.
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				hashtable.Add(pairs[i], pairs[i + 1]);
			}

			pluginHost.PostMessageToHost(hashtable);
		}

		private void TestButtonClick(object sender, EventArgs e)
		{
			// Cleared so the previous result is not shown while the new test runs.
			statusLabel.Text = "";
			pluginHost.PostMessageToHost(MakeTestCommand(GetConfiguration(), "SetupWizard"));
		}

		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.accountTabPage = new System.Windows.Forms.TabPage();
			this.hostTextBox = new System.Windows.Forms.TextBox();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.transceiverCheckBox = new System.Windows.Forms.CheckBox();
			this.tlsCheckBox = new System.Windows.Forms.CheckBox();
			this.testButton = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.accountTabPage.SuspendLayout();
			this.SuspendLayout();
			//
			// tabControl
			//
			this.tabControl.Controls.Add(this.accountTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.TabIndex = 0;
			//
			// accountTabPage
			//
			string[] labels = { "SMPP server:", "Port:", "User name (system id):", "Password:" };
			TextBox[] textBoxes = { this.hostTextBox, this.portTextBox, this.userNameTextBox, this.passwordTextBox };
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Location = new System.Drawing.Point(16, 20 + i * 32);
				label.Size = new System.Drawing.Size(140, 20);
				label.Text = labels[i];
				this.accountTabPage.Controls.Add(label);
				textBoxes[i].Location = new System.Drawing.Point(160, 16 + i * 32);
				textBoxes[i].Size = new System.Drawing.Size(220, 20);
				textBoxes[i].TabIndex = i;
				this.accountTabPage.Controls.Add(textBoxes[i]);
			}
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.transceiverCheckBox.Location = new System.Drawing.Point(160, 144);
			this.transceiverCheckBox.Size = new System.Drawing.Size(220, 20);
			this.transceiverCheckBox.TabIndex = 4;
			this.transceiverCheckBox.Text = "Transceiver mode";
			this.tlsCheckBox.Location = new System.Drawing.Point(160, 168);
			this.tlsCheckBox.Size = new System.Drawing.Size(220, 20);
			this.tlsCheckBox.TabIndex = 5;
			this.tlsCheckBox.Text = "Use TLS";
			this.testButton.Location = new System.Drawing.Point(160, 200);
			this.testButton.Size = new System.Drawing.Size(120, 24);
			this.testButton.TabIndex = 6;
			this.testButton.Text = "Test account";
			this.testButton.Click += new System.EventHandler(this.TestButtonClick);
			this.statusLabel.Location = new System.Drawing.Point(16, 236);
			this.statusLabel.Size = new System.Drawing.Size(364, 40);
			this.accountTabPage.Controls.Add(this.transceiverCheckBox);
			this.accountTabPage.Controls.Add(this.tlsCheckBox);
			this.accountTabPage.Controls.Add(this.testButton);
			this.accountTabPage.Controls.Add(this.statusLabel);
			this.accountTabPage.Name = "accountTabPage";
			this.accountTabPage.Text = "SMPP account";
			//
			// SmppGatewayWizardPages
			//
			this.Controls.Add(this.tabControl);
			this.Name = "SmppGatewayWizardPages";
			this.Size = new System.Drawing.Size(400, 300);
			this.accountTabPage.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
