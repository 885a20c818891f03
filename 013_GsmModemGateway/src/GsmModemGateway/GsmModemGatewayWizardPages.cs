/*
 * Drives a one-page setup wizard for a GSM modem through Hashtable messages to the host. Search
 * and test buttons post GatewayTestCommand messages to the message server, and the replies fill
 * the modem list and the result link and set modemTested. After each wizard command other than
 * Previous and Next, the page re-sends the Next button state and its title, so Next is enabled
 * only after a search or test reply whose result is 0. On Next the connection string, PIN and,
 * when it applies, basic text mode go to the host as GatewayInfo XML.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Weldador;

namespace GsmModemGateway
{
	/// <summary>
	/// Single-page setup wizard: search the serial ports for a GSM modem, or test one at a connection
	/// string (a serial port, or "TCP/IP:x:host:port"), then hand the settings to the host.
	/// </summary>
	public class GsmModemGatewayWizardPages : UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost = null;
		/// <summary>
		/// Set only by a GatewayTestCommand reply and read whenever the Next button state is
		/// re-sent; a later reply that failed disables Next again.
		/// </summary>
		private bool modemTested = false;
		private string testResultLog = "";

		private ComboBox modemComboBox;
		private TextBox connectionStringTextBox;
		private TextBox pinCodeTextBox;
		private LinkLabel testResultLinkLabel;

		public GsmModemGatewayWizardPages()
		{
			InitializeComponent();
			// Starts from the connection string of a new GatewayInfo, the same source as the
			// fields SendConfigurationToHost leaves unset.
			connectionStringTextBox.Text = new PluginData.GatewayInfo().connectionString;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>The last SearchGsmModem result; its modems fill the list.</summary>
		public Hashtable InitialGsmModemSetup
		{
			set { ShowModemInfoList(ThreadBase.GetHashtableValue(value, "ModemInfoList", "")); }
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "NextButtonClicked")
			{
				SendConfigurationToHost();
				PostToWizard("ShowFinishPages");
			}
			else if (command == "PreviousButtonClicked")
			{
				PostToWizard("ShowStartPages");
			}
			else if (command == "ShowWizardPages")
			{
				PostToWizard("FirstPage");
				PostToWizard("LastPage");
			}
			else if (command == "GatewayTestCommand")
			{
				string resultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				testResultLog = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
				testResultLinkLabel.Text = resultText + (testResultLog != "" ? "  (show log)" : "");
				testResultLinkLabel.LinkArea = new LinkArea(testResultLog != "" ? resultText.Length + 2 : 0, testResultLog != "" ? "(show log)".Length : 0);
				ShowModemInfoList(ThreadBase.GetHashtableValue(message, "ModemInfoList", ""));
				// CommandResult is compared as text, so only the string "0" counts as passed; a
				// missing value reads as empty and fails.
				modemTested = ThreadBase.GetHashtableValue(message, "CommandResult", "") == "0";
			}

			// Next and Previous hand the host a page change instead, so the button state and title
			// are sent only for the other commands.
			if (command != "PreviousButtonClicked" && command != "NextButtonClicked" && pluginHost != null)
			{
				PostToWizard(modemTested ? "EnableNextButton" : "DisableNextButton");
				Hashtable serverMessage = new Hashtable();
				serverMessage.Add("Destination", "SetupWizard");
				serverMessage.Add("Command", "SetPageTitle");
				serverMessage.Add("PageTitle", "GSM Modem Gateway");
				serverMessage.Add("PageQuestion", "Search for the GSM modem, or enter its connection string and test it.");
				pluginHost.PostMessageToHost(serverMessage);
			}
		}

		private void ShowModemInfoList(string modemInfoXml)
		{
			// An empty string means the reply carried no modem list, so the combo box keeps its
			// current items.
			if (modemInfoXml == "")
			{
				return;
			}
			modemComboBox.Items.Clear();
			foreach (PluginData.ModemInfo modemInfo in PluginData.GetModemInfoList(modemInfoXml))
			{
				modemComboBox.Items.Add(new ModemItem(modemInfo));
			}
			if (modemComboBox.Items.Count > 0)
			{
				modemComboBox.SelectedIndex = 0;
			}
		}

		private void PostToWizard(string command)
		{
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", command);
			pluginHost.PostMessageToHost(serverMessage);
		}

		private void SendConfigurationToHost()
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
			gatewayInfo.connectionString = connectionStringTextBox.Text.Trim();
			gatewayInfo.pincode = pinCodeTextBox.Text.Trim();
			ModemItem modem = modemComboBox.SelectedItem as ModemItem;
			// Basic text mode is set only when the chosen modem still matches the typed connection
			// string; once the user edits the string, the modem's text-mode flag no longer
			// applies.
			if (modem != null && modem.modemInfo.port == gatewayInfo.connectionString && modem.modemInfo.textModeOnly)
			{
				gatewayInfo.compatibilityMode = PluginData.CompatibilityModeOptions.BasicTextMode;
			}

			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "SetupWizard");
			serverMessage.Add("Command", "SetConfiguration");
			serverMessage.Add("Configuration", PluginData.SetGatewayInfoToXml(gatewayInfo));
			pluginHost.PostMessageToHost(serverMessage);
		}

		private void PostTestCommand(string gatewayTestCommand, string title)
		{
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "MessageServer");
			serverMessage.Add("Command", "GatewayTestCommand");
			serverMessage.Add("CommandTitle", title);
			serverMessage.Add("CommandSource", "SetupWizard");
			serverMessage.Add("PluginName", "GSM0705Gateway");
			serverMessage.Add("PluginType", "Gateway");
			serverMessage.Add("GatewayTestCommand", gatewayTestCommand);
			serverMessage.Add("ConnectionString", connectionStringTextBox.Text.Trim());
			serverMessage.Add("PINCode", pinCodeTextBox.Text.Trim());
			testResultLinkLabel.Text = title;
			testResultLinkLabel.LinkArea = new LinkArea(0, 0);
			pluginHost.PostMessageToHost(serverMessage);
		}

		/// <summary>
		/// With two columns the table places the label and the control side by side, so each call
		/// fills one row in order.
		/// </summary>
		private Control AddRow(TableLayoutPanel table, string label, Control control)
		{
			table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			control.Dock = DockStyle.Fill;
			table.Controls.Add(control);
			return control;
		}

		/// <summary>
		/// Picking a modem that was found copies its port into the connection string box, which the
		/// tests and the saved configuration read.
		/// </summary>
		private void InitializeComponent()
		{
			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 2;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			modemComboBox = (ComboBox)AddRow(table, "GSM modem", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
			modemComboBox.SelectedIndexChanged += delegate
			{
				ModemItem modem = modemComboBox.SelectedItem as ModemItem;
				if (modem != null && modem.modemInfo.gsmModemFound)
				{
					connectionStringTextBox.Text = modem.modemInfo.port;
				}
			};
			connectionStringTextBox = (TextBox)AddRow(table, "Connection string", new TextBox());
			pinCodeTextBox = (TextBox)AddRow(table, "PIN code", new TextBox());

			FlowLayoutPanel buttonPanel = new FlowLayoutPanel { AutoSize = true };
			Button searchButton = new Button { Text = "Search GSM modem", AutoSize = true };
			searchButton.Click += delegate { PostTestCommand("SearchGsmModem", "Searching for GSM modems..."); };
			Button testButton = new Button { Text = "Test GSM modem", AutoSize = true };
			testButton.Click += delegate { PostTestCommand("TestGsmModem", "Testing GSM modem..."); };
			buttonPanel.Controls.Add(searchButton);
			buttonPanel.Controls.Add(testButton);
			AddRow(table, "", buttonPanel);

			testResultLinkLabel = (LinkLabel)AddRow(table, "", new LinkLabel { AutoSize = true, Text = "Not tested", LinkArea = new LinkArea(0, 0) });
			testResultLinkLabel.LinkClicked += delegate
			{
				LogForm logForm = new LogForm();
				logForm.Text = "GSM modem test result";
				logForm.LogText = testResultLog;
				logForm.SaveDialogFileName = "GsmModemGateway.log";
				logForm.ShowDialog();
			};

			Controls.Add(table);
			Name = "GsmModemGatewayWizardPages";
			Size = new System.Drawing.Size(480, 300);
		}

		private class ModemItem
		{
			public readonly PluginData.ModemInfo modemInfo;

			public ModemItem(PluginData.ModemInfo modemInfo)
			{
				this.modemInfo = modemInfo;
			}

			public override string ToString()
			{
				return modemInfo.title;
			}
		}
	}
}
