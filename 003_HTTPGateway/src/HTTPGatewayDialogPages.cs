/*
 * Edits the settings of one HTTP gateway in a tabbed user control. A gateway is either a generic
 * HTTP gateway, set by web page, query template, method and encoding, or a scripted gateway, set
 * by its script and script variables; both share a property grid. The host sets Configuration as
 * XML, and SetConfiguration fills the controls and removes the tab that does not apply. A "Setup"
 * message to PostMessageToUserInterface opens the gateway's SQLite database and builds the script
 * variable controls, and reading Configuration writes the controls back into the same GatewayInfo
 * and serializes it. The Test buttons post hashtable commands through IPluginHost, and
 * "GatewayTestCommand" replies show a status icon and a log link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
	public partial class HTTPGatewayDialogPages : System.Windows.Forms.UserControl
	{
		#region class AdvancedProperties
		/// <summary>
		/// Backing object for the Advanced tab's property grid, whose setters clamp or normalize
		/// what the user types. The "HTTP Gateway" and "Generic HTTP Gateway" categories let
		/// SetConfiguration show only the group that fits the gateway mode, while "General" is
		/// shown in both modes.
		/// </summary>
		class AdvancedProperties
		{
			private bool logCommunicationToFile;
			/// <summary>
			/// Tab characters sort before letters, so a display name with more leading tabs lands
			/// earlier in an alphabetical listing. Five tabs for LogCommunicationToFile, counting
			/// down to one for QuietHours, keep the General entries in declared order, with
			/// EnableHTTPCallbacks, which has none, last.
			/// </summary>
			[System.ComponentModel.Description("Log all gateway communication to a text file.")]
			[System.ComponentModel.Category("General")]
			[System.ComponentModel.DisplayName("\t\t\t\t\tLogCommunicationToFile")]
			public bool LogCommunicationToFile
			{
				get { return logCommunicationToFile; }
				set { logCommunicationToFile = value; }
			}

			private List<string> scriptReferenceList = new List<string>();

			[System.ComponentModel.Category("General")]
			[System.ComponentModel.DisplayName("\t\t\t\tMaximumBatchSize")]
			[System.ComponentModel.Description("Maximum batch size.")]
			public long MaximumBatchSize
			{
				get { return maximumBatchSize; }
				// Out-of-range input is clamped to 1..20 rather than rejected: 0 becomes 1 and 50
				// becomes 20.
				set
				{
					maximumBatchSize = value;

					if (maximumBatchSize < 1)
						maximumBatchSize = 1;
					if (maximumBatchSize > 20)
						maximumBatchSize = 20;
				}
			}

			[System.ComponentModel.DisplayName("\t\t\tNumberTemplate")]
			[System.ComponentModel.Description("Number template used to translate the destination address format.")]
			[System.ComponentModel.Category("General")]
			public string NumberTemplate
			{
				get { return numberTemplate; }
				set { numberTemplate = value; }
			}

			[System.ComponentModel.Description("Number template used to translate the source address format.")]
			[System.ComponentModel.Category("General")]
			[System.ComponentModel.DisplayName("\t\tSourceAddressTemplate")]
			public string SourceAddressTemplate
			{
				get { return sourceAddressTemplate; }
				set { sourceAddressTemplate = value; }
			}

			[System.ComponentModel.DisplayName("\tQuietHours")]
			[System.ComponentModel.Category("General")]
			[System.ComponentModel.Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59.")]
			public string QuietHours
			{
				get { return quietHours; }
				// The value is stored as NormalizeQuietHourList returns it, so the getter and the
				// saved configuration hold the normalized list and not the raw text.
				set { quietHours = Weldador.PluginThread.NormalizeQuietHourList(value); }
			}

			[System.ComponentModel.Description("Enable or disable HTTP callbacks for this gateway.")]
			[System.ComponentModel.DisplayName("EnableHTTPCallbacks")]
			[System.ComponentModel.Category("General")]
			public bool EnableHTTPCallbacks
			{
				get { return enableHttpCallbacks; }
				set { enableHttpCallbacks = value; }
			}

			private long maximumBatchSize = 1;
			private string numberTemplate = "";
			private string sourceAddressTemplate = "";
			private string quietHours = "";
			private bool enableHttpCallbacks = true;

			private bool showAdvancedOptions = false;
			/// <summary>
			/// Set by every ShowAdvancedOptions assignment, even one that leaves the value
			/// unchanged. tabControl_Selecting reads it to decide whether to rebuild the script
			/// variable controls, and SetConfiguration clears it after its own load-time
			/// assignment.
			/// </summary>
			public bool advancedOptionsChanged = false;

			[System.ComponentModel.DisplayName("ShowAdvancedOptions")]
			[System.ComponentModel.Description("Show the advanced options for the HTTP gateway.")]
			[System.ComponentModel.Category("HTTP Gateway")]
			public bool ShowAdvancedOptions
			{
				get { return showAdvancedOptions; }
				set
				{
					showAdvancedOptions = value;
					advancedOptionsChanged = true;
				}
			}

			/// <summary>
			/// Converted only at the edges: in generic mode SetConfiguration stores the
			/// configuration's milliseconds divided by 1000 here, and GetConfiguration multiplies
			/// by 1000 on save.
			/// </summary>
			private int httpTimeout = 30000;

			[System.ComponentModel.Description("Timeout of the HTTP calls (in seconds).")]
			[System.ComponentModel.DisplayName("HTTPTimeout")]
			[System.ComponentModel.Category("Generic HTTP Gateway")]
			public int HTTPTimeout
			{
				get { return httpTimeout; }
				set
				{
					// Clamped to 1..60000. A stored timeout under 1000 ms divides to 0 and is
					// raised to 1, so it saves back as 1000.
					httpTimeout = value;

					if (httpTimeout < 1)
						httpTimeout = 1;
					if (httpTimeout > 60000)
						httpTimeout = 60000;
				}
			}
		}
		#endregion class AdvancedProperties

		AdvancedProperties advancedProperties = new AdvancedProperties();
		/// <summary>
		/// Parsed configuration that GetConfiguration writes the edited fields back into before
		/// serializing, so fields this page does not show keep their loaded values.
		/// </summary>
		PluginData.GatewayInfo gatewayConfiguration = new PluginData.GatewayInfo();

		IPluginHost pluginHost;

		/// <summary>
		/// Opened only by the "Setup" message; GetConfiguration uses it to save an edited script.
		/// </summary>
		Database database;
		string gatewayId;



		/// <summary>
		/// Set when the script editor returns different text; GetConfiguration then stores
		/// scriptSource in the database and marks the configuration as customized.
		/// </summary>
		bool scriptSourceChanged = false;
		string scriptSource = "";

		/// <summary>
		/// One dialog instance serves both Test buttons.
		/// </summary>
		TestMessageForm testMessageDialog = new TestMessageForm();
		/// <summary>
		/// Log of the most recent test reply, shown by both "show log" links whichever test
		/// produced it.
		/// </summary>
		string testResultLog = "";

		Dictionary<string, Control> scriptVariableControlList = new Dictionary<string,Control>();

		/// <summary>
		/// Both paths are filled from the "Setup" message and forwarded with script tests.
		/// </summary>
		string pluginInterfaceFileName = "";
		string installationPath = "";

		public HTTPGatewayDialogPages()
		{
			this.InitializeComponent();

			advancedPropertyGrid.LineColor = System.Drawing.SystemColors.InactiveBorder;

			httpTestResultLinkLabel.Visible = false;
			httpStatusPictureBox.Visible = false;

			scriptingTestLinkLabel.Visible = false;
			scriptingTestPictureBox.Visible = false;

			// The code walks up two levels from the grid's current selection to its root and
			// selects the first property of the first category, giving the grid a fixed starting
			// selection.
			advancedPropertyGrid.SelectedObject = advancedProperties;

			GridItem newSelectedGridItem = advancedPropertyGrid.SelectedGridItem;
			GridItem root = newSelectedGridItem.Parent.Parent;

			root.GridItems[0].GridItems[0].Select();

			// Item order must match the index switch in
			// insertMessageFieldComboBox_SelectedIndexChanged; index 0 is a prompt that inserts
			// nothing.
			insertMessageFieldComboBox.Items.Add("<select field>");
			insertMessageFieldComboBox.Items.Add("To");
			insertMessageFieldComboBox.Items.Add("From");
			insertMessageFieldComboBox.Items.Add("Message text");
			insertMessageFieldComboBox.Items.Add("Message GUID");
			insertMessageFieldComboBox.Items.Add("Message info");
			insertMessageFieldComboBox.Items.Add("User ID");
			insertMessageFieldComboBox.Items.Add("User info");

			insertMessageFieldComboBox.SelectedIndex = 0;

			// Order must match GetMessageEncoding and SetMessageEncoding, which translate by
			// index.
			httpMessageEncodingComboBox.Items.Add("Unicode");
			httpMessageEncodingComboBox.Items.Add("GSM default alphabet");
			httpMessageEncodingComboBox.Items.Add("ASCII");
			httpMessageEncodingComboBox.Items.Add("Unicode (2-byte hex)");
			httpMessageEncodingComboBox.Items.Add("Unicode (4-byte hex)");
			httpMessageEncodingComboBox.Items.Add("ASCII (2-byte hex)");
			httpMessageEncodingComboBox.SelectedIndex = 0;

			// Every cast of this Tag expects a Dictionary<string, Control>. Seeding an empty one
			// lets GetScriptVariableValueList run before any variable controls are built.
			scriptingTableLayoutPanel.Tag = new Dictionary<string, Control>();
		}

		/// <summary>
		/// The host's XML round trip: setting loads the controls, getting rebuilds the XML from
		/// them.
		/// </summary>
		public string Configuration
		{
			get
			{
				return GetConfiguration();
			}

			set
			{
				SetConfiguration(value);
			}
		}

		public IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		void SetConfiguration(string configuration)
		{
			gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);

			// Reset to the first tab before one of the pages is removed below.
			tabControl.SelectedIndex = 0;

			// In generic mode only the HTTP and Advanced tabs remain, and the grid shows General
			// plus Generic HTTP Gateway. Otherwise the HTTP tab is removed and the grid shows
			// General plus HTTP Gateway.
			if (gatewayConfiguration.useGenericHTTPGateway)
			{
				httpWebPageTextBox.Text = gatewayConfiguration.httpWebPage;

				httpAuthenticationCheckBox.Checked = gatewayConfiguration.httpAuthentication;
				httpUsernameTextBox.Text = gatewayConfiguration.httpUsername;
				httpPasswordTextBox.Text = gatewayConfiguration.httpPassword;

				httpAcceptResponseCheckBox.Checked = gatewayConfiguration.httpAcceptHTTPResponse;
				httpAcceptedResponseTextBox.Text = gatewayConfiguration.httpResponse;
				httpQueryTextBox.Text = gatewayConfiguration.httpQuery;
				// Both radio buttons are set to opposite values so exactly one of them is checked.
				httpGetRadioButton.Checked = !gatewayConfiguration.httpClientUsePostMethod;
				httpPostRadioButton.Checked = gatewayConfiguration.httpClientUsePostMethod;
				SetMessageEncoding(gatewayConfiguration.httpMessageEncoding);
				// NumericUpDown throws ArgumentOutOfRangeException if a stored length falls
				// outside its 0..100000 range.
				httpMaxMessageLengthNumericUpDown.Value = gatewayConfiguration.httpMaxMessageLength;
				// Integer division: 30000 ms shows as 30, and 1500 ms as 1.
				advancedProperties.HTTPTimeout = gatewayConfiguration.httpTimeout / 1000;
				advancedPropertyGrid.SetBrowsableAttributes(new string[] { "General", "Generic HTTP Gateway" });
				tabControl.TabPages.Remove(scriptTabPage);
			}
			else
			{
				tabControl.TabPages.Remove(httpTabPage);
				advancedPropertyGrid.SetBrowsableAttributes(new string[] { "General", "HTTP Gateway" });
			}

			advancedProperties.LogCommunicationToFile = gatewayConfiguration.logCommunicationToFile;
			// Goes through the clamping setter, so a stored 0 loads as 1.
			advancedProperties.MaximumBatchSize = gatewayConfiguration.maximumBatchSize;
			advancedProperties.NumberTemplate = gatewayConfiguration.numberTemplate;
			advancedProperties.SourceAddressTemplate = gatewayConfiguration.sourceAddressTemplate;
			advancedProperties.QuietHours = gatewayConfiguration.quietHours;
			advancedProperties.EnableHTTPCallbacks = gatewayConfiguration.enableHttpCallBacks;
			advancedProperties.ShowAdvancedOptions = gatewayConfiguration.showAdvancedOptions;

			editScriptLinkLabel.Visible = gatewayConfiguration.showAdvancedOptions;

			// Setting Checked to its current value raises no CheckedChanged, so the handlers are
			// called directly to match the Enabled state of the dependent text boxes.
			httpAcceptResponseCheckBox_CheckedChanged(this, new EventArgs());
			httpAuthenticationCheckBox_CheckedChanged(this, new EventArgs());

			// The ShowAdvancedOptions assignment above set this flag. Clearing it stops the first
			// visit to the Scripting tab from rebuilding controls that were built from this same
			// configuration.
			advancedProperties.advancedOptionsChanged = false;
		}

		string GetConfiguration()
		{
			if (gatewayConfiguration.useGenericHTTPGateway)
			{
				gatewayConfiguration.httpWebPage = httpWebPageTextBox.Text;

				gatewayConfiguration.httpAuthentication = httpAuthenticationCheckBox.Checked;
				gatewayConfiguration.httpUsername = httpUsernameTextBox.Text;
				gatewayConfiguration.httpPassword = httpPasswordTextBox.Text;

				gatewayConfiguration.httpAcceptHTTPResponse = httpAcceptResponseCheckBox.Checked;
				gatewayConfiguration.httpResponse = httpAcceptedResponseTextBox.Text;
				gatewayConfiguration.httpQuery = httpQueryTextBox.Text;
				gatewayConfiguration.httpClientUsePostMethod = httpPostRadioButton.Checked;
				gatewayConfiguration.httpMessageEncoding = GetMessageEncoding();
				gatewayConfiguration.httpMaxMessageLength = (int)httpMaxMessageLengthNumericUpDown.Value;
				// Seconds back to milliseconds: 30 becomes 30000.
				gatewayConfiguration.httpTimeout = advancedProperties.HTTPTimeout * 1000;
			}
			else
			{
				try
				{
					// A failed save is reported in a message box but does not stop the rest of the
					// configuration from being returned.
					if (scriptSourceChanged)
					{
						database.SetScript(gatewayConfiguration.scriptName, scriptSource);
						gatewayConfiguration.scriptSourceCustomized = true;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Unable to save the script: " + ex.Message, "HTTP gateway", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				// Stores the current values of the variable controls and reads the gateway name
				// again from the script text.
				gatewayConfiguration.scriptVariableList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, Control>)scriptingTableLayoutPanel.Tag);
				gatewayConfiguration.httpGatewayName = ScriptingClient.GetScriptNameFromScript(scriptSource, PluginData.ScriptLanguage.CSharp, gatewayConfiguration.scriptName);
			}

			// These shared settings are copied in both modes.
			gatewayConfiguration.logCommunicationToFile = advancedProperties.LogCommunicationToFile;
			gatewayConfiguration.maximumBatchSize = advancedProperties.MaximumBatchSize;
			gatewayConfiguration.numberTemplate = advancedProperties.NumberTemplate;
			gatewayConfiguration.sourceAddressTemplate = advancedProperties.SourceAddressTemplate;
			gatewayConfiguration.quietHours = advancedProperties.QuietHours;
			gatewayConfiguration.enableHttpCallBacks = advancedProperties.EnableHTTPCallbacks;
			gatewayConfiguration.showAdvancedOptions = advancedProperties.ShowAdvancedOptions;

			return PluginData.SetGatewayInfoToXml(gatewayConfiguration);
		}

		#region PostMessageToUserInterface
		/// <summary>
		/// Handles messages from the host. "Setup" loads the script and builds its variable
		/// controls, and "GatewayTestCommand" shows the result of a test started by either Test
		/// button; other commands are ignored.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "Setup")  //	Received at the startup of the dialog page.
			{
				string infoDatabaseName = Weldador.ThreadBase.GetHashtableValue(message, "InfoDatabaseName", "");

				// The installation folder is the directory of the info database.
				// PluginInterface.dll is looked for there and passed on with script tests.
				installationPath = Path.GetDirectoryName(infoDatabaseName);
				pluginInterfaceFileName = Path.Combine(installationPath, "PluginInterface.dll");

				string pluginDataPath = Weldador.ThreadBase.GetHashtableValue(message, "pluginDataPath", "");
				gatewayId = Weldador.ThreadBase.GetHashtableValue(message, "GatewayId", "");

				// Without both a gateway id and a data path nothing is opened, so database stays
				// null and the scripting table stays empty.
				if (gatewayId != "" && pluginDataPath != "")
				{
					// For example, a data path of C:\Data and id 7 give
					// C:\Data\Gateway.7\HTTPGateway.sqlite.
					pluginDataPath = Path.Combine(pluginDataPath, "Gateway." + gatewayId);
					pluginDataPath = Path.Combine(pluginDataPath, "HTTPGateway.sqlite");

					try
					{
						database = new Database(pluginDataPath, false);

						// scriptName and scriptVariableList come from whatever configuration
						// SetConfiguration loaded before this message. An empty script from the
						// gateway database falls back to the info database's script of that name.
						scriptSource = database.GetScript(gatewayConfiguration.scriptName, "");

						if (scriptSource == "")
						{
							Weldador.InfoDatabase infoDb = new Weldador.InfoDatabase(infoDatabaseName);
							scriptSource = infoDb.GetHttpGatewayScript(gatewayConfiguration.scriptName);
						}

						SetScriptName(scriptSource);

						ScriptingClient.GetScriptVariableControlList(scriptSource, scriptingTableLayoutPanel, gatewayConfiguration.scriptVariableList, true, gatewayConfiguration.showAdvancedOptions);

						// Must follow the rebuild so the link handlers attach to the newly built
						// controls.
						SetScriptVariableControlLinks();
					}
					catch
					{
					}
				}
			}
			else if (command == "GatewayTestCommand")
			{
				long commandResult = Weldador.ThreadBase.GetHashtableValue(message, "CommandResult", -1L);
				string commandResultText = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				testResultLog = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultLog", "");

				string testTypeInResult = Weldador.ThreadBase.GetHashtableValue(message, "GatewayTestCommand", "");

				if (testTypeInResult == "HTTPServerTest")
				{
					// Non-zero results get an "Error: " prefix unless the text already starts with
					// "error" in any case: "timeout" becomes "Error: timeout", while "ERROR 500"
					// is left as it is.
					if (commandResult != 0 && !commandResultText.ToLowerInvariant().StartsWith("error"))
						commandResultText = "Error: " + commandResultText;

					httpTestResultLinkLabel.Text = commandResultText;

					if (testResultLog != "")
					{
						httpTestResultLinkLabel.Text += "\r\n\r\n" + "(show log)";
						// The link covers only "(show log)". Its start skips the result text plus
						// the four characters of "\r\n\r\n", so for "OK" it starts at 6 and spans
						// 10 characters; with no log, LinkArea(0, 0) leaves no link.
						httpTestResultLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}
					else
					{
						httpTestResultLinkLabel.LinkArea = new LinkArea(0, 0);
					}

					if (commandResult == 0)
					{
						// Image 0 is the check image and image 1 the remove image, following the
						// key order in statusImageList.
						httpStatusPictureBox.Image = statusImageList.Images[0];
					}
					else
					{
						httpStatusPictureBox.Image = statusImageList.Images[1];
					}

					httpTestResultLinkLabel.Visible = true;
					httpStatusPictureBox.Visible = true;
				}
				else if (testTypeInResult == "ScriptTest")
				{
					// Same layout as the HTTP branch, applied to the Scripting tab's controls.
					if (commandResult != 0 && !commandResultText.ToLowerInvariant().StartsWith("error"))
						commandResultText = "Error: " + commandResultText;

					scriptingTestLinkLabel.Text = commandResultText;

					if (testResultLog != "")
					{
						scriptingTestLinkLabel.Text += "\r\n\r\n" + "(show log)";
						scriptingTestLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}
					else
					{
						scriptingTestLinkLabel.LinkArea = new LinkArea(0, 0);
					}

					if (commandResult == 0)
					{
						scriptingTestPictureBox.Image = statusImageList.Images[0];
					}
					else
					{
						scriptingTestPictureBox.Image = statusImageList.Images[1];
					}

					scriptingTestLinkLabel.Visible = true;
					scriptingTestPictureBox.Visible = true;
				}
			}
		}
		#endregion PostMessageToUserInterface

		private void EditScriptLinkLabelLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			GatewayScriptEditorForm scriptEditorForm = new GatewayScriptEditorForm();
			scriptEditorForm.ScriptSource = scriptSource;
			scriptEditorForm.ScriptLanguage = gatewayConfiguration.scriptLanguage;

			if (gatewayConfiguration.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
				scriptEditorForm.Text = "Edit Visual Basic .NET script";
			else
				scriptEditorForm.Text = "Edit C# script";

			// Values are read before the dialog because the rebuild below replaces the controls;
			// passing them back keeps what the user had entered.
			Dictionary<string, string> variableValueList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, Control>)scriptingTableLayoutPanel.Tag);

			// Cancel or unchanged text leaves the script, the controls and the flag as they were.
			if (scriptEditorForm.ShowDialog() == DialogResult.OK && scriptSource != scriptEditorForm.ScriptSource)
			{
				scriptSourceChanged = true;

				scriptSource = scriptEditorForm.ScriptSource;

				// The last argument is true, so advanced variables are always shown after an edit.
				ScriptingClient.GetScriptVariableControlList(scriptSource, scriptingTableLayoutPanel, variableValueList, true, true);

				SetScriptVariableControlLinks();

				SetScriptName(scriptSource);
			}
		}

		/// <summary>
		/// Sends the HTTP tab's current, unsaved values, with booleans as "1" or "0".
		/// PostMessageToUserInterface shows a reply whose GatewayTestCommand is "HTTPServerTest".
		/// </summary>
		private void httpTestButton_Click(object sender, EventArgs e)
		{
			// Hides the previous result so an old status is not shown while the new test runs.
			httpTestResultLinkLabel.Visible = false;
			httpStatusPictureBox.Visible = false;

			if (testMessageDialog.ShowDialog() == DialogResult.OK)
			{
				Hashtable message = new Hashtable();
				message.Add("Destination", "MessageServer");
				message.Add("Command", "GatewayTestCommand");
				message.Add("CommandTitle", "Sending message to HTTP server...");
				message.Add("CommandSource", "SetupDialog");
				message.Add("PluginName", "HTTPGateway");
				message.Add("PluginType", "Gateway");
				message.Add("GatewayTestCommand", "HTTPServerTest");
				message.Add("HTTPWebPage", httpWebPageTextBox.Text);

				message.Add("HTTPAuthentication", httpAuthenticationCheckBox.Checked ? "1" : "0");
				message.Add("HTTPUsername", httpUsernameTextBox.Text);
				message.Add("HTTPPassword", httpPasswordTextBox.Text);

				message.Add("HTTPUsePostMethod", httpPostRadioButton.Checked ? "1" : "0");
				message.Add("HTTPQueryString", httpQueryTextBox.Text);
				message.Add("HTTPAcceptResponse", httpAcceptResponseCheckBox.Checked ? "1" : "0");
				message.Add("HTTPAcceptedResponse", httpAcceptedResponseTextBox.Text);
				message.Add("HTTPMessageEncoding", ((int)GetMessageEncoding()).ToString());
				message.Add("HTTPMaxMessageLength", httpMaxMessageLengthNumericUpDown.Value.ToString());
				// Taken from the stored configuration in milliseconds and not from the grid, so a
				// timeout edited in the grid reaches the test only after GetConfiguration has run.
				message.Add("HTTPTimeout", ((int)gatewayConfiguration.httpTimeout).ToString());

				message.Add("MessageTo", testMessageDialog.Number);
				message.Add("MessageText", testMessageDialog.Message);

				pluginHost.PostMessageToHost(message);
			}
		}

		/// <summary>
		/// Inverse of SetMessageEncoding. Index 0, or any index not listed (including -1), gives
		/// Unicode.
		/// </summary>
		PluginData.MessageEncoding GetMessageEncoding()
		{
			switch (httpMessageEncodingComboBox.SelectedIndex)
			{
				case 1:
					return PluginData.MessageEncoding.GsmDefaultAlphabet;

				case 2:
					return PluginData.MessageEncoding.Ascii;

				case 3:
					return PluginData.MessageEncoding.UnicodeHex2;

				case 4:
					return PluginData.MessageEncoding.UnicodeHex4;

				case 5:
					return PluginData.MessageEncoding.AsciiHex2;

				default:
					return PluginData.MessageEncoding.Unicode;
			}
		}

		/// <summary>
		/// An encoding not listed selects index 0, Unicode.
		/// </summary>
		void SetMessageEncoding(PluginData.MessageEncoding characterEncoding)
		{
			switch (characterEncoding)
			{
				case PluginData.MessageEncoding.GsmDefaultAlphabet:
					httpMessageEncodingComboBox.SelectedIndex = 1;
					break;

				case PluginData.MessageEncoding.Ascii:
					httpMessageEncodingComboBox.SelectedIndex = 2;
					break;

				case PluginData.MessageEncoding.UnicodeHex2:
					httpMessageEncodingComboBox.SelectedIndex = 3;
					break;

				case PluginData.MessageEncoding.UnicodeHex4:
					httpMessageEncodingComboBox.SelectedIndex = 4;
					break;

				case PluginData.MessageEncoding.AsciiHex2:
					httpMessageEncodingComboBox.SelectedIndex = 5;
					break;

				default:
					httpMessageEncodingComboBox.SelectedIndex = 0;
					break;
			}
		}

		private void httpTestResultLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Weldador.LogForm resultForm = new Weldador.LogForm();

			resultForm.Text = "HTTP gateway test";
			resultForm.LogText = testResultLog;
			resultForm.SaveDialogFileName = "HTTPGateway.log";

			resultForm.ShowDialog();
		}

		private void httpAcceptResponseCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			httpAcceptedResponseTextBox.Enabled = httpAcceptResponseCheckBox.Checked;
		}

		/// <summary>
		/// Replaces the query box's selection, or inserts at the caret, with the placeholder; for
		/// example, "Message text" inserts "[message-text]". The chosen item stays selected, so
		/// picking it again raises no SelectedIndexChanged and inserts nothing.
		/// </summary>
		private void insertMessageFieldComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (insertMessageFieldComboBox.SelectedIndex > 0)
			{
				switch (insertMessageFieldComboBox.SelectedIndex)
				{
					case 1:
						httpQueryTextBox.SelectedText = "[to]"; break;
					case 2:
						httpQueryTextBox.SelectedText = "[from]"; break;
					case 3:
						httpQueryTextBox.SelectedText = "[message-text]"; break;
					case 4:
						httpQueryTextBox.SelectedText = "[message-guid]"; break;
					case 5:
						httpQueryTextBox.SelectedText = "[message-info]"; break;
					case 6:
						httpQueryTextBox.SelectedText = "[user-id]"; break;
					case 7:
						httpQueryTextBox.SelectedText = "[user-info]"; break;
				}
			}
		}

		/// <summary>
		/// The parameter hides the field of the same name. A script named X gives the link text
		/// "Edit 'X' script" and the tab caption X.
		/// </summary>
		private void SetScriptName(string scriptSource)
		{
			string scriptName = ScriptingClient.GetScriptNameFromScript(scriptSource, PluginData.ScriptLanguage.CSharp, gatewayConfiguration.scriptName);

			editScriptLinkLabel.Text = string.Format("Edit '{0}' script", scriptName);
			scriptTabPage.Text = scriptName;
		}

		/// <summary>
		/// Sends the current, possibly unsaved script text and variable values together with
		/// PauseGatewayThread "1"; replies marked "ScriptTest" are shown on the Scripting tab.
		/// </summary>
		private void scriptingTestButton_Click(object sender, EventArgs e)
		{
			scriptingTestLinkLabel.Visible = false;
			scriptingTestPictureBox.Visible = false;

			if (testMessageDialog.ShowDialog() == DialogResult.OK)
			{
				Dictionary<string, string> variableValueList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, Control>)scriptingTableLayoutPanel.Tag);

				// Builds <ScriptVariableList> with one <ScriptVariable> holding <Name> and <Value>
				// for each variable.
				StringWriter scriptVariableListStringWriter = new StringWriter();

				XmlTextWriter scriptVariableListXmlTextWriter = new XmlTextWriter(scriptVariableListStringWriter);
				scriptVariableListXmlTextWriter.Formatting = Formatting.Indented;
				scriptVariableListXmlTextWriter.WriteStartElement("ScriptVariableList");

				foreach (string name in variableValueList.Keys)
				{
					scriptVariableListXmlTextWriter.WriteStartElement("ScriptVariable");

					scriptVariableListXmlTextWriter.WriteElementString("Name", name);
					scriptVariableListXmlTextWriter.WriteElementString("Value", variableValueList[name]);

					scriptVariableListXmlTextWriter.WriteEndElement();
				}

				scriptVariableListXmlTextWriter.WriteEndElement();

				// Closing flushes the XML writer, so the StringWriter holds the complete document
				// before ToString below.
				scriptVariableListXmlTextWriter.Close();

				Hashtable message = new Hashtable();
				message.Add("Destination", "MessageServer");
				message.Add("Command", "GatewayTestCommand");
				message.Add("CommandTitle", "Sending message to HTTP server...");
				message.Add("CommandSource", "SetupDialog");
				message.Add("PluginName", "HTTPGateway");
				message.Add("PluginType", "Gateway");
				message.Add("GatewayTestCommand", "ScriptTest");
				message.Add("GatewayId", gatewayId);
				message.Add("PauseGatewayThread", "1");
				message.Add("InstallationFolder", installationPath);
				message.Add("ScriptSource", scriptSource);
				message.Add("ScriptVariableList", scriptVariableListStringWriter.ToString());
				message.Add("PluginInterfaceFileName", pluginInterfaceFileName);
				message.Add("MessageTo", testMessageDialog.Number);
				message.Add("MessageText", testMessageDialog.Message);

				pluginHost.PostMessageToHost(message);
			}
		}

		private void scriptingTestLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Weldador.LogForm resultForm = new Weldador.LogForm();

			resultForm.Text = "HTTP gateway test";
			resultForm.LogText = testResultLog;
			resultForm.SaveDialogFileName = "HTTPGateway.log";

			resultForm.ShowDialog();
		}

		/// <summary>
		/// Attaches ScriptVariableLinkClicked only to controls whose type is exactly LinkLabel; a
		/// subclass fails the GetType comparison.
		/// </summary>
		void SetScriptVariableControlLinks()
		{
			Dictionary<string, Control> variableControlList = (Dictionary<string, Control>)scriptingTableLayoutPanel.Tag;

			foreach (string variable in variableControlList.Keys)
			{
				if ( variableControlList[variable].GetType() == typeof(LinkLabel))
					((LinkLabel)variableControlList[variable]).LinkClicked += new LinkLabelLinkClickedEventHandler(ScriptVariableLinkClicked);
			}
		}

		private void ScriptVariableLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// LinkData is cast to a string and handed to Process.Start, so a URL opens in the
				// default browser.
				Process.Start((string)e.Link.LinkData);
			}
			catch(Win32Exception)
			{
				// The link text is shown as the message box caption.
				MessageBox.Show("Unable to open a web browser on this computer", (string)e.Link.LinkData, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Rebuilds only when switching to the Scripting tab after ShowAdvancedOptions was
		/// assigned. Entered values are kept, and the Edit script link is shown or hidden to match.
		/// </summary>
		private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
		{
			if (e.TabPage == scriptTabPage && advancedProperties.advancedOptionsChanged)
			{
				Dictionary<string, string> variableValueList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, Control>)scriptingTableLayoutPanel.Tag);

				ScriptingClient.GetScriptVariableControlList(scriptSource, scriptingTableLayoutPanel, variableValueList, true, advancedProperties.ShowAdvancedOptions);

				SetScriptVariableControlLinks();
				advancedProperties.advancedOptionsChanged = false;
				editScriptLinkLabel.Visible = advancedProperties.ShowAdvancedOptions;
			}
		}

		private void httpAuthenticationCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The user name and password boxes are editable only while authentication is checked.
			httpUsernameTextBox.Enabled = httpAuthenticationCheckBox.Checked;
			httpPasswordTextBox.Enabled = httpAuthenticationCheckBox.Checked;
		}
	}
}
