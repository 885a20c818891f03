/*
 * Collects a paging protocol and a connection for a connector in the setup wizard and sends them
 * to the host as ConnectorInfo XML. ConnectionTypeChanged keeps the radio buttons to valid pairs
 * and loads the default connection string whenever a choice changes. GetConfiguration reads the
 * buttons back when Next is clicked. All host traffic goes through pluginHost, so it must be set
 * before the wizard sends any command.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Weldador;
using WeldadorMessageServer;

namespace ProtocolConnector
{
	/// <summary>
	/// UserControl which asks for the protocol and the connection in a wizard page; the setup
	/// dialog shows both but only the wizard sets them.
	/// </summary>
	public class ProtocolConnectorWizardPages : System.Windows.Forms.UserControl
	{
		private IPluginHost pluginHost;

		private System.Windows.Forms.GroupBox protocolGroupBox;
		private System.Windows.Forms.RadioButton espaRadioButton;
		private System.Windows.Forms.RadioButton tapRadioButton;
		private System.Windows.Forms.RadioButton ucpRadioButton;
		private System.Windows.Forms.RadioButton snppRadioButton;
		private System.Windows.Forms.GroupBox connectionGroupBox;
		private System.Windows.Forms.RadioButton serialPortRadioButton;
		private System.Windows.Forms.RadioButton ipServerRadioButton;
		private System.Windows.Forms.RadioButton ipClientRadioButton;
		private System.Windows.Forms.Label connectionStringLabel;
		private System.Windows.Forms.TextBox connectionStringTextBox;

		public ProtocolConnectorWizardPages()
		{
			InitializeComponent();
			// Needed because InitializeComponent checks TAP and Serial port before attaching the
			// handlers, so no event fired. This call sets the enabled states and fills in the
			// serial port default.
			ConnectionTypeChanged(this, EventArgs.Empty);
		}

		public IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		/// <summary>
		/// Handles commands from the setup wizard host, keyed by "Command". The wizard has one page.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "NextButtonClicked")
			{
				// Posting in this order puts SetConfiguration ahead of ShowFinishPages.
				SendConfigurationToHost();
				PostCommand("ShowFinishPages");
			}
			else if (command == "PreviousButtonClicked")
			{
				PostCommand("ShowStartPages");
			}
			else if (command == "ShowWizardPages")
			{
				PostCommand("FirstPage");
				PostCommand("LastPage");
				PostCommand("EnableNextButton");

				Hashtable hashtable = new Hashtable();
				hashtable.Add("Destination", "SetupWizard");
				hashtable.Add("Command", "SetPageTitle");
				hashtable.Add("PageTitle", "Paging protocol");
				hashtable.Add("PageQuestion", "Which protocol and connection would you like to use?");
				pluginHost.PostMessageToHost(hashtable);
			}
		}

		private void PostCommand(string command)
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", command);
			pluginHost.PostMessageToHost(hashtable);
		}

		private void SendConfigurationToHost()
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", "SetConfiguration");
			hashtable.Add("Configuration", PluginData.SetConnectorInfoToXml(GetConfiguration()));
			pluginHost.PostMessageToHost(hashtable);
		}

		private PluginData.ConnectorInfo GetConfiguration()
		{
			PluginData.ConnectorInfo connectorInfo = new PluginData.ConnectorInfo();

			if (espaRadioButton.Checked)
				connectorInfo.protocolType = PluginData.ProtocolType.ESPA444;
			else if (tapRadioButton.Checked)
				connectorInfo.protocolType = PluginData.ProtocolType.TAP;
			else if (ucpRadioButton.Checked)
				connectorInfo.protocolType = PluginData.ProtocolType.UCP;
			else
				connectorInfo.protocolType = PluginData.ProtocolType.SNPP;

			// SNPP always serves TCP clients, whichever connection is chosen.
			if (ipServerRadioButton.Checked || connectorInfo.protocolType == PluginData.ProtocolType.SNPP)
			{
				// Only the string of the chosen connection type is filled in; the other two keep
				// the values of a new ConnectorInfo.
				connectorInfo.connectionType = PluginData.ConnectionType.IPServer;
				connectorInfo.ipServerConnectionString = connectionStringTextBox.Text.Trim();
			}
			else if (ipClientRadioButton.Checked)
			{
				connectorInfo.connectionType = PluginData.ConnectionType.IPClient;
				connectorInfo.ipClientConnectionString = connectionStringTextBox.Text.Trim();
			}
			else
			{
				connectorInfo.connectionType = PluginData.ConnectionType.SerialPort;
				connectorInfo.serialPortConnectionString = connectionStringTextBox.Text.Trim();
			}
			return connectorInfo;
		}

		/// <summary>
		/// Shows the default connection string of the chosen connection; ESPA 4.4.4 has no server
		/// and SNPP only a server.
		/// </summary>
		private void ConnectionTypeChanged(object sender, EventArgs e)
		{
			PluginData.ConnectorInfo defaults = new PluginData.ConnectorInfo();

			// Setting Checked below raises CheckedChanged again, so this handler re-enters. The
			// inner calls see a valid choice and set the text, and the outer call then sets the
			// same text.
			ipServerRadioButton.Enabled = !espaRadioButton.Checked;
			serialPortRadioButton.Enabled = !snppRadioButton.Checked;
			ipClientRadioButton.Enabled = !snppRadioButton.Checked;
			if (espaRadioButton.Checked && ipServerRadioButton.Checked)
				ipClientRadioButton.Checked = true;
			// For example, choosing SNPP while Serial port is checked disables Serial port and IP
			// client, checks IP server and loads the server default.
			if (snppRadioButton.Checked)
				ipServerRadioButton.Checked = true;

			// Any text typed into the box is replaced with the default each time a protocol or
			// connection button changes.
			if (ipServerRadioButton.Checked)
				connectionStringTextBox.Text = defaults.ipServerConnectionString;
			else if (ipClientRadioButton.Checked)
				connectionStringTextBox.Text = defaults.ipClientConnectionString;
			else
				connectionStringTextBox.Text = defaults.serialPortConnectionString;
		}

		/// <summary>
		/// Each radio button's CheckedChanged is wired to ConnectionTypeChanged, and TAP with
		/// Serial port is the starting choice.
		/// </summary>
		private void InitializeComponent()
		{
			this.protocolGroupBox = new System.Windows.Forms.GroupBox();
			this.espaRadioButton = new System.Windows.Forms.RadioButton();
			this.tapRadioButton = new System.Windows.Forms.RadioButton();
			this.ucpRadioButton = new System.Windows.Forms.RadioButton();
			this.snppRadioButton = new System.Windows.Forms.RadioButton();
			this.connectionGroupBox = new System.Windows.Forms.GroupBox();
			this.serialPortRadioButton = new System.Windows.Forms.RadioButton();
			this.ipServerRadioButton = new System.Windows.Forms.RadioButton();
			this.ipClientRadioButton = new System.Windows.Forms.RadioButton();
			this.connectionStringLabel = new System.Windows.Forms.Label();
			this.connectionStringTextBox = new System.Windows.Forms.TextBox();
			this.protocolGroupBox.SuspendLayout();
			this.connectionGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// protocolGroupBox
			// 
			this.protocolGroupBox.Controls.Add(this.espaRadioButton);
			this.protocolGroupBox.Controls.Add(this.tapRadioButton);
			this.protocolGroupBox.Controls.Add(this.ucpRadioButton);
			this.protocolGroupBox.Controls.Add(this.snppRadioButton);
			this.protocolGroupBox.Location = new System.Drawing.Point(8, 8);
			this.protocolGroupBox.Size = new System.Drawing.Size(200, 130);
			this.protocolGroupBox.Text = "Protocol";
			this.espaRadioButton.Location = new System.Drawing.Point(12, 20);
			this.espaRadioButton.Size = new System.Drawing.Size(180, 24);
			this.espaRadioButton.Text = "ESPA 4.4.4";
			this.espaRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.tapRadioButton.Location = new System.Drawing.Point(12, 46);
			this.tapRadioButton.Size = new System.Drawing.Size(180, 24);
			this.tapRadioButton.Text = "TAP";
			this.tapRadioButton.Checked = true;
			this.tapRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.ucpRadioButton.Location = new System.Drawing.Point(12, 72);
			this.ucpRadioButton.Size = new System.Drawing.Size(180, 24);
			this.ucpRadioButton.Text = "UCP";
			this.ucpRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.snppRadioButton.Location = new System.Drawing.Point(12, 98);
			this.snppRadioButton.Size = new System.Drawing.Size(180, 24);
			this.snppRadioButton.Text = "SNPP";
			this.snppRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			// 
			// connectionGroupBox
			// 
			this.connectionGroupBox.Controls.Add(this.serialPortRadioButton);
			this.connectionGroupBox.Controls.Add(this.ipServerRadioButton);
			this.connectionGroupBox.Controls.Add(this.ipClientRadioButton);
			this.connectionGroupBox.Controls.Add(this.connectionStringLabel);
			this.connectionGroupBox.Controls.Add(this.connectionStringTextBox);
			this.connectionGroupBox.Location = new System.Drawing.Point(216, 8);
			this.connectionGroupBox.Size = new System.Drawing.Size(260, 150);
			this.connectionGroupBox.Text = "Connection";
			this.serialPortRadioButton.Location = new System.Drawing.Point(12, 20);
			this.serialPortRadioButton.Size = new System.Drawing.Size(240, 24);
			this.serialPortRadioButton.Text = "Serial port";
			this.serialPortRadioButton.Checked = true;
			this.serialPortRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.ipServerRadioButton.Location = new System.Drawing.Point(12, 46);
			this.ipServerRadioButton.Size = new System.Drawing.Size(240, 24);
			this.ipServerRadioButton.Text = "IP server (port)";
			this.ipServerRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.ipClientRadioButton.Location = new System.Drawing.Point(12, 72);
			this.ipClientRadioButton.Size = new System.Drawing.Size(240, 24);
			this.ipClientRadioButton.Text = "IP client (host:port)";
			this.ipClientRadioButton.CheckedChanged += new System.EventHandler(this.ConnectionTypeChanged);
			this.connectionStringLabel.Location = new System.Drawing.Point(12, 100);
			this.connectionStringLabel.Size = new System.Drawing.Size(240, 16);
			this.connectionStringLabel.Text = "Port or address:";
			this.connectionStringTextBox.Location = new System.Drawing.Point(12, 118);
			this.connectionStringTextBox.Size = new System.Drawing.Size(236, 20);
			// 
			// ProtocolConnectorWizardPages
			// 
			this.Controls.Add(this.protocolGroupBox);
			this.Controls.Add(this.connectionGroupBox);
			this.Name = "ProtocolConnectorWizardPages";
			this.Size = new System.Drawing.Size(490, 170);
			this.protocolGroupBox.ResumeLayout(false);
			this.connectionGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
