/*
 * Collects a serial port and one paging service for the setup wizard and talks to the wizard host
 * through Hashtable messages addressed to SetupWizard. The host's commands arrive in
 * PostMessageToUserInterface: ShowWizardPages sets up the page, and NextButtonClicked posts the
 * finished configuration as XML. The service button opens a ServiceModemDialog, and test results
 * are passed on to that dialog while it is open. Next stays disabled until a service has been
 * chosen.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Weldador;
using WeldadorMessageServer;

namespace PagingGateway
{
	/// <summary>
	/// UserControl which asks for the serial port and the first paging service in a wizard page;
	/// the service is edited in the same dialog the setup dialog uses.
	/// </summary>
	public class PagingGatewayWizardPages : System.Windows.Forms.UserControl
	{
		private IPluginHost pluginHost;
		private PluginData.PagingServiceInfo serviceInfo = null;
		private ServiceModemDialog serviceModemDialog = null;

		private System.Windows.Forms.Label comPortLabel;
		private System.Windows.Forms.ComboBox comPortComboBox;
		private System.Windows.Forms.Button serviceButton;
		private System.Windows.Forms.Label serviceLabel;

		public PagingGatewayWizardPages()
		{
			InitializeComponent();
			// Lists the port names the serial port class reports; the combo box still accepts
			// typed text, which is read trimmed.
			comPortComboBox.Items.AddRange(Weldador.SerialPort.SerialPort.GetPortNames());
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
				PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
				gatewayInfo.comPort = comPortComboBox.Text.Trim();
				// The configuration carries exactly this one service, and Next is only enabled
				// once serviceInfo is set.
				gatewayInfo.serviceList.Add(serviceInfo);

				Hashtable hashtable = new Hashtable();
				hashtable.Add("Destination", "SetupWizard");
				hashtable.Add("Command", "SetConfiguration");
				hashtable.Add("Configuration", PluginData.SetGatewayInfoToXml(gatewayInfo));
				pluginHost.PostMessageToHost(hashtable);
				PostCommand("ShowFinishPages");
			}
			else if (command == "PreviousButtonClicked")
			{
				PostCommand("ShowStartPages");
			}
			else if (command == "ShowWizardPages")
			{
				// Both FirstPage and LastPage are posted, since this single page is both the first
				// and the last of the wizard.
				PostCommand("FirstPage");
				PostCommand("LastPage");
				PostCommand(serviceInfo != null ? "EnableNextButton" : "DisableNextButton");

				Hashtable hashtable = new Hashtable();
				hashtable.Add("Destination", "SetupWizard");
				hashtable.Add("Command", "SetPageTitle");
				hashtable.Add("PageTitle", "Paging service");
				hashtable.Add("PageQuestion", "Which paging service would you like to send pages to?");
				pluginHost.PostMessageToHost(hashtable);
			}
			else if (command == "GatewayTestCommand" && serviceModemDialog != null)
			{
				serviceModemDialog.HandleTestResult(message);
			}
		}

		private void PostCommand(string command)
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("Destination", "SetupWizard");
			hashtable.Add("Command", command);
			pluginHost.PostMessageToHost(hashtable);
		}

		private void ServiceButtonClick(object sender, EventArgs e)
		{
			serviceModemDialog = new ServiceModemDialog();
			serviceModemDialog.PluginHost = pluginHost;
			// Marks the test page as coming from the wizard, so its result returns here and is
			// forwarded to the dialog.
			serviceModemDialog.commandSource = "SetupWizard";
			if (serviceInfo != null)
			{
				serviceModemDialog.serviceInfo = serviceInfo;
			}
			serviceModemDialog.COMPort = comPortComboBox.Text.Trim();
			// The wizard has no modem fields, so the test uses the reset and initialization
			// strings of a new GatewayInfo.
			PluginData.GatewayInfo defaults = new PluginData.GatewayInfo();
			serviceModemDialog.ModemReset = defaults.modemReset;
			serviceModemDialog.ModemInitialization = defaults.modemInitialization;
			if (serviceModemDialog.ShowDialog() == DialogResult.OK)
			{
				serviceInfo = serviceModemDialog.serviceInfo;
				// The only service is the one every message type falls back to.
				serviceInfo.defaultService = true;
				serviceLabel.Text = serviceInfo.name;
				PostCommand("EnableNextButton");
			}
			serviceModemDialog = null;
		}

		private void InitializeComponent()
		{
			this.comPortLabel = new System.Windows.Forms.Label();
			this.comPortComboBox = new System.Windows.Forms.ComboBox();
			this.serviceButton = new System.Windows.Forms.Button();
			this.serviceLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comPortLabel
			// 
			this.comPortLabel.Location = new System.Drawing.Point(8, 12);
			this.comPortLabel.Size = new System.Drawing.Size(220, 20);
			this.comPortLabel.Text = "Serial port (modem and serial lines):";
			// 
			// comPortComboBox
			// 
			this.comPortComboBox.Location = new System.Drawing.Point(232, 8);
			this.comPortComboBox.Size = new System.Drawing.Size(160, 21);
			// 
			// serviceButton
			// 
			this.serviceButton.Location = new System.Drawing.Point(8, 44);
			this.serviceButton.Size = new System.Drawing.Size(160, 26);
			this.serviceButton.Text = "Paging service...";
			this.serviceButton.Click += new System.EventHandler(this.ServiceButtonClick);
			// 
			// serviceLabel
			// 
			this.serviceLabel.Location = new System.Drawing.Point(176, 50);
			this.serviceLabel.Size = new System.Drawing.Size(300, 20);
			this.serviceLabel.Text = "(none)";
			// 
			// PagingGatewayWizardPages
			// 
			this.Controls.Add(this.comPortLabel);
			this.Controls.Add(this.comPortComboBox);
			this.Controls.Add(this.serviceButton);
			this.Controls.Add(this.serviceLabel);
			this.Name = "PagingGatewayWizardPages";
			this.Size = new System.Drawing.Size(490, 90);
			this.ResumeLayout(false);
		}
	}
}
