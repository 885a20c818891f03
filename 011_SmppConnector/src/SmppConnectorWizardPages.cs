/*
 * Builds the single SMPP server page of a setup wizard and talks to the host only through
 * Hashtable messages sent with PluginHost. Wizard commands arrive in PostMessageToUserInterface,
 * which answers with paging and title messages; Next first sends the page's ConnectorInfo as XML.
 * The test button posts a port test to the message server, and the ConnectorTestCommand reply is
 * shown in the status label. PluginHost must be set before any message or click, since every send
 * goes through it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace SmppConnector
{
	/// <summary>
	/// Setup wizard page: asks for the port that SMPP clients connect to and the system id of a new
	/// connector, and tests whether the port is free.
	/// </summary>
	public class SmppConnectorWizardPages : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;

		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage serverTabPage;
		private System.Windows.Forms.TextBox portTextBox;
		private System.Windows.Forms.TextBox systemIdTextBox;
		private System.Windows.Forms.Button testButton;
		private System.Windows.Forms.Label statusLabel;

		public SmppConnectorWizardPages()
		{
			InitializeComponent();
			// Reading Handle creates the tab control's window before the host selects a page.
			IntPtr handle = tabControl.Handle;

			// The text boxes start from the defaults of a new ConnectorInfo, the same defaults
			// GetConfiguration falls back to for the port.
			PluginData.ConnectorInfo connectorInfo = new PluginData.ConnectorInfo();
			portTextBox.Text = connectorInfo.port.ToString();
			systemIdTextBox.Text = connectorInfo.systemId;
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
				PostToWizard("SetConfiguration", "Configuration", PluginData.SetConnectorInfoToXml(GetConfiguration()));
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
			else if (command == "ConnectorTestCommand")
			{
				statusLabel.Text = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				// A missing CommandResult reads as -1, so only an explicit 0 shows the text in
				// green; any other value shows it in red.
				statusLabel.ForeColor = ThreadBase.GetHashtableValue(message, "CommandResult", -1L) == 0 ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkRed;
			}

			PostToWizard("SetPageTitle", "PageTitle", "SMPP server", "PageQuestion", "Enter the port that SMPP clients connect to.");
		}

		/// <summary>
		/// The test command that SmppConnectorTest runs: is the SMPP server port free.
		/// </summary>
		public static Hashtable MakeTestCommand(long port, string commandSource)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "MessageServer");
			hashtable.Add("Command", "ConnectorTestCommand");
			hashtable.Add("CommandTitle", "Testing SMPP server port...");
			hashtable.Add("CommandSource", commandSource);
			hashtable.Add("PluginName", "SmppConnector");
			hashtable.Add("PluginType", "Connector");
			hashtable.Add("ConnectorTestCommand", "SMPPServerPortTest");
			hashtable.Add("SMPPServerPort", port.ToString());

			return hashtable;
		}

		private PluginData.ConnectorInfo GetConfiguration()
		{
			PluginData.ConnectorInfo connectorInfo = new PluginData.ConnectorInfo();
			long port;

			// If the port text is not a whole number, the port keeps the value of a new
			// ConnectorInfo instead of failing; for example "80a" sends the default port.
			if (long.TryParse(portTextBox.Text, out port))
			{
				connectorInfo.port = port;
			}
			connectorInfo.systemId = systemIdTextBox.Text;

			return connectorInfo;
		}

		/// <summary>
		/// Adds pairs as key, value, key, value after the fixed Destination and Command keys. The
		/// loop stops when no value follows a key, so with five strings the first four make two
		/// entries and the fifth is dropped. A key that repeats Destination, Command or an earlier
		/// key makes Hashtable.Add throw.
		/// </summary>
		private void PostToWizard(string command, params string[] pairs)
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", command);
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				hashtable.Add(pairs[i], pairs[i + 1]);
			}

			pluginHost.PostMessageToHost(hashtable);
		}

		private void TestButtonClick(object sender, EventArgs e)
		{
			// The old result is cleared at once; the new text arrives later in a
			// ConnectorTestCommand message.
			statusLabel.Text = "";
			pluginHost.PostMessageToHost(MakeTestCommand(GetConfiguration().port, "SetupWizard"));
		}

		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.serverTabPage = new System.Windows.Forms.TabPage();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.systemIdTextBox = new System.Windows.Forms.TextBox();
			this.testButton = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.serverTabPage.SuspendLayout();
			this.SuspendLayout();
			//
			// tabControl
			//
			this.tabControl.Controls.Add(this.serverTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.TabIndex = 0;
			//
			// serverTabPage
			//
			string[] labels = { "SMPP server port:", "System id:" };
			TextBox[] textBoxes = { this.portTextBox, this.systemIdTextBox };
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Location = new System.Drawing.Point(16, 20 + i * 32);
				label.Size = new System.Drawing.Size(140, 20);
				label.Text = labels[i];
				this.serverTabPage.Controls.Add(label);
				textBoxes[i].Location = new System.Drawing.Point(160, 16 + i * 32);
				textBoxes[i].Size = new System.Drawing.Size(220, 20);
				textBoxes[i].TabIndex = i;
				this.serverTabPage.Controls.Add(textBoxes[i]);
			}
			this.testButton.Location = new System.Drawing.Point(160, 80);
			this.testButton.Size = new System.Drawing.Size(120, 24);
			this.testButton.TabIndex = 2;
			this.testButton.Text = "Test port";
			this.testButton.Click += new System.EventHandler(this.TestButtonClick);
			this.statusLabel.Location = new System.Drawing.Point(16, 116);
			this.statusLabel.Size = new System.Drawing.Size(364, 40);
			this.serverTabPage.Controls.Add(this.testButton);
			this.serverTabPage.Controls.Add(this.statusLabel);
			this.serverTabPage.Name = "serverTabPage";
			this.serverTabPage.Text = "SMPP server";
			//
			// SmppConnectorWizardPages
			//
			this.Controls.Add(this.tabControl);
			this.Name = "SmppConnectorWizardPages";
			this.Size = new System.Drawing.Size(400, 300);
			this.serverTabPage.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
