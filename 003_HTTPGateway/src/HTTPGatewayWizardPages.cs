/*
 * Hosts the HTTP gateway setup wizard pages: tab 0 chooses between the generic HTTP gateway and a
 * stored gateway script, tab 1 holds the generic HTTP server and query settings, and tab 2 holds
 * the controls built for the chosen script's variables. The host drives it by passing Hashtable
 * messages to PostMessageToUserInterface, and every reply goes out through
 * pluginHost.PostMessageToHost to "SetupWizard" or "MessageServer". A "Setup" message must come
 * before a script can be picked, because it creates infoDatabase and fills the script list. The
 * Test buttons post a GatewayTestCommand, and the result returns through
 * PostMessageToUserInterface to HandleGatewayTestResponse. Pressing Next on tab 1 or 2 serializes
 * the form into XML and sends it as SetConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Data.SQLite;
using System.Text;
using System.Windows.Forms;

using Weldador;
using WeldadorMessageServer;
using static HTTPGateway.PluginData;


namespace HTTPGateway
{
	public partial class HTTPGatewayWizardPages : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Set by the host through PluginHost. Every outgoing message uses it, so it must be
		/// assigned before any message is handled or any button is clicked.
		/// </summary>
		private IPluginHost pluginHost;

		/// <summary>
		/// Default settings that seed the tab 1 controls and supply the HTTP timeout sent with a
		/// server test.
		/// </summary>
		private GatewayInfo gatewayInfo = new GatewayInfo();
		/// <summary>
		/// One dialog is reused by both Test buttons. Its Number and Message become MessageTo and
		/// MessageText in the test request.
		/// </summary>
		private TestMessageForm testMessageDialog = new TestMessageForm();

		private string httpClientQuery;

		/// <summary>
		/// Null until a "Setup" message arrives. Pressing Next on tab 0 with a script selected
		/// reads the script source from it.
		/// </summary>
		private Weldador.InfoDatabase infoDatabase;
		/// <summary>
		/// Shared by both test pages. Each test response overwrites it, so either "(show log)" link
		/// shows the log of the most recent test.
		/// </summary>
		private string testResultLog = "";
		private string infoDatabaseName = "";

		/// <summary>
		/// Set once the Test button on that page has been clicked. Until then, Next is disabled
		/// whenever that page is entered.
		/// </summary>
		private bool httpTested = false;
		private bool scriptingTested = false;

		private ArrayList scriptFormControlList = new ArrayList();
		/// <summary>
		/// Loaded when leaving tab 0 with a script selected. It is then used for the tab 2 title,
		/// the script test request and the saved gateway name.
		/// </summary>
		private string scriptSource = "";

		/// <summary>
		/// Both paths are derived in the "Setup" handler from the folder that holds the info
		/// database.
		/// </summary>
		private string pluginInterfaceFileName = "";
		private string installationPath = "";


		public HTTPGatewayWizardPages()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// Reading Handle forces the native tab control to be created before the tab pages are
			// filled and SelectedIndex is changed.
			IntPtr TabPageHandle = this.tabControl.Handle;

			InitializeTabPages();

			httpClientQuery =  gatewayInfo.httpQuery;

			// Index 0 is a placeholder. The insert handler ignores it, so showing it inserts
			// nothing into the query.
			insertMessageFieldComboBox.Items.Add("<select field>");

			insertMessageFieldComboBox.Items.Add("To");
			insertMessageFieldComboBox.Items.Add("From");
			insertMessageFieldComboBox.Items.Add("Message text");
			insertMessageFieldComboBox.Items.Add("Message GUID");
			insertMessageFieldComboBox.Items.Add("Message info");
			insertMessageFieldComboBox.Items.Add("User ID");
			insertMessageFieldComboBox.Items.Add("User info");
			insertMessageFieldComboBox.SelectedIndex = 0;

			// The order of these items must match the index cases in GetMessageEncoding. Index 0
			// maps to Unicode.
			httpMessageEncodingComboBox.Items.Add("Unicode");
			httpMessageEncodingComboBox.Items.Add("GSM default alphabet");
			httpMessageEncodingComboBox.Items.Add("ASCII");
			httpMessageEncodingComboBox.Items.Add("Unicode (2-byte hex)");
			httpMessageEncodingComboBox.Items.Add("Unicode (4-byte hex)");
			httpMessageEncodingComboBox.Items.Add("ASCII (2-byte hex)");
			httpMessageEncodingComboBox.SelectedIndex = 0;
		}


		public IPluginHost PluginHost
		{
			set
			{
				this.pluginHost = value;
			}
			get
			{
				return this.pluginHost;
			}
		}


		/// <summary>
		/// Copies the default GatewayInfo into the tab 0 and tab 1 controls. The two CheckedChanged
		/// handlers are called directly because assigning Checked an unchanged value raises no
		/// event, and the dependent text boxes would otherwise keep their designer enabled state.
		/// </summary>
		private void InitializeTabPages()
		{
			GatewayInfo defaultGatewayInfo = new GatewayInfo();

			genericHTTPGatewayRadioButton.Checked = true;
			httpWebPageTextBox.Text = gatewayInfo.httpWebPage;
			httpAcceptResponseCheckBox.Checked = gatewayInfo.httpAcceptHTTPResponse;
			httpAcceptedResponseTextBox.Text = gatewayInfo.httpResponse;
			httpQueryTextBox.Text = gatewayInfo.httpQuery;

			httpGetRadioButton.Checked = !gatewayInfo.httpClientUsePostMethod;
			httpPostRadioButton.Checked = gatewayInfo.httpClientUsePostMethod;
			
			httpAuthenticationCheckBox_CheckedChanged(this, new EventArgs());
			httpAcceptResponseCheckBox_CheckedChanged(this, new EventArgs());
		}


		/// <summary>
		/// Dispatches a host command by its "Command" value. Whatever the command, it then ends by
		/// refreshing the wizard title for the tab now shown, including commands it does not
		/// recognise.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "NextButtonClicked")
			{
				if (tabControl.SelectedIndex == 0)
				{
					// Hides result labels left from earlier tests before another page is shown.
					ShowLogResult(false);

					if (genericHTTPGatewayRadioButton.Checked == true)
					{
						this.SetPluginDescription("HTTP Gateway");

						tabControl.SelectedIndex = 1;

						if(httpTested == false)
						{
							EnableNextButton(false);
						}
					}
					else
					{
						// Assumes the combo has a selected item. "Setup" disables this choice when
						// the database holds no scripts.
						this.SetPluginDescription(((InfoDatabase.HTTPGatewayScript)httpGatewayComboBox.SelectedItem).name + " HTTP Gateway");

						this.scriptSource = infoDatabase.GetHttpGatewayScript(((InfoDatabase.HTTPGatewayScript)httpGatewayComboBox.SelectedItem).name);

						// Builds an input control for each script variable inside the table layout
						// panel. The panel's Tag then holds a name-to-control dictionary, which is
						// later read to hook links, build the test request and build the
						// configuration.
						ScriptingClient.GetScriptVariableControlList(this.scriptSource, this.scriptingTableLayoutPanel, new Dictionary<string, string>(), true, false);

						this.SetScriptVariableControlLinks();

						tabControl.SelectedIndex = 2;

						if(scriptingTested == false)
						{
							EnableNextButton(false);
						}
					}

					// Tabs 1 and 2 are both the final page of this plugin, so the host is told it
					// has reached the last page.
					LastPageReached();

				}
				else if (tabControl.SelectedIndex > 0)
				{
					// Next on tab 1 or 2 finishes the plugin. The configuration is sent first,
					// then the host is asked to show its finish pages.
					this.SendConfigurationToHost();

					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowFinishPages");
					pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "PreviousButtonClicked")
			{
				if (tabControl.SelectedIndex == 0)
				{
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowStartPages");
					pluginHost.PostMessageToHost(message);
				}
				else if (tabControl.SelectedIndex > 0)
				{		
					// Going back always lands on tab 0. Next is re-enabled because tab 0 has no
					// test to pass.
					tabControl.SelectedIndex = 0;
					FirstPageReached();

					EnableNextButton(true);
				}

			}
			else if (command == "ShowWizardPages")
			{
				if (tabControl.SelectedIndex == 0)
				{
					// On tab 0 the host is told the page is both the first and the last, as it
					// sends both messages.
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "FirstPage");
					pluginHost.PostMessageToHost(message);

					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "LastPage");
					pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "GatewayTestCommand")
			{
				this.HandleGatewayTestResponse(message);
			}
			else if (command == "Setup")
			{
				// The installation folder is the directory of the info database file, and
				// PluginInterface.dll is expected alongside it.
				this.installationPath = Path.GetDirectoryName(Weldador.ThreadBase.GetHashtableValue(message, "InfoDatabaseName", ""));
				this.pluginInterfaceFileName = Path.Combine(this.installationPath, "PluginInterface.dll");

				this.infoDatabaseName = Weldador.ThreadBase.GetHashtableValue(message, "InfoDatabaseName", "");

				this.infoDatabase = new InfoDatabase(this.infoDatabaseName);

				ArrayList gatewayScriptNameList = this.infoDatabase.GetHttpGatewayScriptNameList();

				// Items are cleared first so that a repeated "Setup" does not duplicate the script
				// list.
				httpGatewayComboBox.Items.Clear();

				if(gatewayScriptNameList.Count > 0)
				{
					foreach(InfoDatabase.HTTPGatewayScript gatewayScriptName in gatewayScriptNameList)
					{
						httpGatewayComboBox.Items.Add(gatewayScriptName);
					}

					httpGatewayComboBox.SelectedIndex = 0;
				}
				else
				{
					// With no stored scripts, only the generic gateway can be chosen.
					genericHTTPGatewayRadioButton.Checked = true;

					this.httpGatewayRadioButton.Enabled = false;
					this.httpGatewayComboBox.Enabled = false;
				}
			}

			if (tabControl.SelectedIndex == 0)
			{
				SetPageTitle("Select SMS gateway", "Select your SMS service provider from the list or choose 'Generic HTTP gateway'.");
			}
			else if (tabControl.SelectedIndex == 1)
			{
				SetPageTitle("HTTP gateway", "Set the server and HTTP query properties for your SMS gateway.");
			}
			else if (tabControl.SelectedIndex == 2)
			{
				// Like Next from tab 0, this casts the combo's selected item and uses
				// scriptSource, which is loaded when tab 2 is entered.
				string scriptName = ScriptingClient.GetScriptNameFromScript(this.scriptSource, ScriptLanguage.CSharp, ((InfoDatabase.HTTPGatewayScript)httpGatewayComboBox.SelectedItem).name);

				SetPageTitle(scriptName + " HTTP gateway", "Set the properties for the " + scriptName + " HTTP gateway.");
			}
		}


		private void SetPageTitle(string title, string question)
		{
			Hashtable message;

			message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetPageTitle");
			message.Add("PageTitle", title);
			message.Add("PageQuestion", question);
			pluginHost.PostMessageToHost(message);
		}


		private void FirstPageReached()
		{
			Hashtable message;

			message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "FirstPage");
			pluginHost.PostMessageToHost(message);
		}


		private void LastPageReached()
		{
			Hashtable message;

			message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "LastPage");
			pluginHost.PostMessageToHost(message);
		}


		/// <summary>
		/// true sends EnableNextButton, and false sends DisableNextButton.
		/// </summary>
		private void EnableNextButton(bool show)
		{
			Hashtable message;

			message = new Hashtable();
			message.Add("Destination", "SetupWizard");

			if (show == true)
			{
				message.Add("Command", "EnableNextButton");
			}
			else
			{
				message.Add("Command", "DisableNextButton");
			}

			pluginHost.PostMessageToHost(message);
		}


		private void SetPluginDescription(string pluginDescription)
		{
			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetPluginDescription");
			message.Add("PluginDescription", pluginDescription);

			pluginHost.PostMessageToHost(message);
		}


		/// <summary>
		/// Routes a test result by its "GatewayTestCommand" value to either the HTTP or the
		/// scripting result area. A missing CommandResult defaults to -1, so an absent result shows
		/// as a failure, and only 0 counts as success.
		/// </summary>
		private void HandleGatewayTestResponse(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");

			if (command == "GatewayTestCommand")
			{
				long commandResult = ThreadBase.GetHashtableValue(message, "CommandResult", (long)-1);
				string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				this.testResultLog = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");

				if (ThreadBase.GetHashtableValue(message, "GatewayTestCommand", "") == "HTTPServerTest")
				{
					// A failed result gets an "Error: " prefix unless its text already starts with
					// "error" in any case. For example, result 3 with "Timeout" becomes "Error:
					// Timeout".
					if ((commandResult != 0) && ((commandResultText.ToLowerInvariant().StartsWith("error") == false)))
					{
						commandResultText = "Error: " + commandResultText;
					}

					this.httpTestResultLinkLabel.Text = commandResultText;

					if (this.testResultLog != "")
					{
						this.httpTestResultLinkLabel.Text += "\r\n\r\n(show log)";
						// The link starts after the result text and the four characters of the two
						// CRLFs. With "Error: Timeout" (14 chars), the link covers characters 18
						// to 27, which is "(show log)".
						httpTestResultLinkLabel.LinkArea =  new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}
					else
					{
						httpTestResultLinkLabel.LinkArea =  new LinkArea(0, 0);
					}

					if (commandResult == 0)
					{
						// Image 0 is the check icon for success, and image 1 is the remove icon
						// for failure.
						this.httpStatusPictureBox.Image = this.statusImageList.Images[0];
					}
					else
					{
						this.httpStatusPictureBox.Image = this.statusImageList.Images[1];
					}

					this.httpTestResultLinkLabel.Visible = true;
					this.httpStatusPictureBox.Visible = true;
				}
				else if (ThreadBase.GetHashtableValue(message, "GatewayTestCommand", "") == "ScriptTest")
				{
					// The same prefix and link-area rules as the HTTP branch, applied to the
					// scripting page controls.
					if ((commandResult != 0) && ((commandResultText.ToLowerInvariant().StartsWith("error") == false)))
					{
						commandResultText = "Error: " + commandResultText;
					}

					this.scriptingTestLinkLabel.Text = commandResultText;

					if (this.testResultLog != "")
					{
						this.scriptingTestLinkLabel.Text += "\r\n\r\n(show log)";
						scriptingTestLinkLabel.LinkArea =  new LinkArea(commandResultText.Length + 4, "(show log)".Length);
					}
					else
					{
						scriptingTestLinkLabel.LinkArea =  new LinkArea(0, 0);
					}

					if (commandResult == 0)
					{
						this.scriptingTestPictureBox.Image = this.statusImageList.Images[0];
					}
					else
					{
						this.scriptingTestPictureBox.Image = this.statusImageList.Images[1];
					}

					this.scriptingTestLinkLabel.Visible = true;
					this.scriptingTestPictureBox.Visible = true;
				}
			}
		}


		/// <summary>
		/// Starts from a new GatewayInfo so that only the fields of the chosen mode are filled and
		/// the rest keep their defaults. The result is serialized by PluginData into the XML sent
		/// with SetConfiguration.
		/// </summary>
		private void SendConfigurationToHost()
		{
			GatewayInfo setupGatewayInfo = new GatewayInfo();

			setupGatewayInfo.useGenericHTTPGateway = this.genericHTTPGatewayRadioButton.Checked;

			if (genericHTTPGatewayRadioButton.Checked == true)
			{
				setupGatewayInfo.httpWebPage = httpWebPageTextBox.Text;
				setupGatewayInfo.httpAuthentication = httpAuthenticationCheckBox.Checked;
				setupGatewayInfo.httpUsername = httpUsernameTextBox.Text;
				setupGatewayInfo.httpPassword = httpPasswordTextBox.Text;
				setupGatewayInfo.httpAcceptHTTPResponse = httpAcceptResponseCheckBox.Checked;
				setupGatewayInfo.httpResponse = httpAcceptedResponseTextBox.Text;
				setupGatewayInfo.httpQuery = httpQueryTextBox.Text;
				setupGatewayInfo.httpClientUsePostMethod = this.httpPostRadioButton.Checked;
				setupGatewayInfo.httpMessageEncoding = this.GetMessageEncoding();
				// The up-down control limits this to 0 to 100000, so the decimal-to-int cast
				// cannot overflow.
				setupGatewayInfo.httpMaxMessageLength = (int)httpMaxMessageLengthNumericUpDown.Value;
			}
			else
			{
				setupGatewayInfo.scriptLanguage = ScriptLanguage.CSharp;
				setupGatewayInfo.scriptName = ((InfoDatabase.HTTPGatewayScript)httpGatewayComboBox.SelectedItem).name;
				// Reads the current values from the variable controls stored in the panel's Tag by
				// GetScriptVariableControlList.
				setupGatewayInfo.scriptVariableList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, System.Windows.Forms.Control>)this.scriptingTableLayoutPanel.Tag);

				setupGatewayInfo.httpGatewayName = ScriptingClient.GetScriptNameFromScript(this.scriptSource, ScriptLanguage.CSharp, setupGatewayInfo.scriptName);
			}

			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetConfiguration");
			message.Add("Configuration", PluginData.SetGatewayInfoToXml(setupGatewayInfo));
			pluginHost.PostMessageToHost(message);
		}


		private void httpAcceptResponseCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.httpAcceptedResponseTextBox.Enabled = this.httpAcceptResponseCheckBox.Checked;
		}


		/// <summary>
		/// Sends the current, unsaved tab 1 values to the message server together with a test
		/// recipient and text taken from the dialog.
		/// </summary>
		private void httpServerTestButton_Click(object sender, System.EventArgs e)
		{
			ShowLogResult(false);

			if (testMessageDialog.ShowDialog() == DialogResult.OK)
			{
				Hashtable message = new Hashtable();
				message.Add("Destination", "MessageServer");
				message.Add("Command", "GatewayTestCommand");
				message.Add("CommandTitle", "Sending message to HTTP server...");
				message.Add("CommandSource", "SetupWizard");
				message.Add("PluginName", "HTTPGateway");
				message.Add("PluginType", "Gateway");

				message.Add("GatewayTestCommand", "HTTPServerTest");
				message.Add("HTTPWebPage", httpWebPageTextBox.Text);
				// Booleans are sent as the strings "1" and "0".
				message.Add("HTTPAuthentication", httpAuthenticationCheckBox.Checked == true ? "1" : "0");
				message.Add("HTTPUsername", httpUsernameTextBox.Text);
				message.Add("HTTPPassword", httpPasswordTextBox.Text);
				message.Add("HTTPUsePostMethod", httpPostRadioButton.Checked == true ? "1" : "0");
				message.Add("HTTPQueryString", httpQueryTextBox.Text);
				message.Add("HTTPAcceptResponse", httpAcceptResponseCheckBox.Checked == true ? "1" : "0");
				message.Add("HTTPAcceptedResponse", httpAcceptedResponseTextBox.Text);
				// The encoding is sent as the integer value of the MessageEncoding enum, not as
				// the combo text.
				message.Add("HTTPMessageEncoding", ((int)this.GetMessageEncoding()).ToString());
				message.Add("HTTPMaxMessageLength", this.httpMaxMessageLengthNumericUpDown.Value.ToString());
				message.Add("HTTPTimeout", this.gatewayInfo.httpTimeout.ToString());
				message.Add("MessageTo", this.testMessageDialog.Number);
				message.Add("MessageText", this.testMessageDialog.Message);

				pluginHost.PostMessageToHost(message);
			}

			// The flag is set and Next is enabled after the click whether or not the test dialog
			// was confirmed.
			httpTested = true;
			this.EnableNextButton(true);
		}


		/// <summary>
		/// Maps the combo index to an encoding. Index 0, and any index outside 1 to 5 such as -1
		/// with no selection, gives Unicode.
		/// </summary>
		private MessageEncoding GetMessageEncoding()
		{
			switch(this.httpMessageEncodingComboBox.SelectedIndex)
			{
				case 1:
					return MessageEncoding.GsmDefaultAlphabet;

				case 2:
					return MessageEncoding.Ascii;

				case 3:
					return MessageEncoding.UnicodeHex2;

				case 4:
					return MessageEncoding.UnicodeHex4;

				case 5:
					return MessageEncoding.AsciiHex2;

				default:
					return MessageEncoding.Unicode;
			}
		}


		/// <summary>
		/// Shows the stored log in a LogForm, which offers "HTTPGateway.log" as the default save
		/// file name.
		/// </summary>
		private void httpServerTestResultLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			LogForm dialog = new LogForm();
			dialog.Text = "HTTP server test";
			dialog.LogText = this.testResultLog;
			dialog.SaveDialogFileName = "HTTPGateway.log";
			dialog.ShowDialog();
		}


		/// <summary>
		/// Writes the bracketed placeholder for the chosen field at the caret of the query box,
		/// replacing any selected text. For example, choosing "From" inserts "[from]".
		/// </summary>
		private void insertMessageFieldComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (insertMessageFieldComboBox.SelectedIndex > 0)
			{
				switch (insertMessageFieldComboBox.SelectedIndex)
				{
					case 1:
						httpQueryTextBox.SelectedText = "[to]";
						break;

					case 2:
						httpQueryTextBox.SelectedText = "[from]";
						break;

					case 3:
						httpQueryTextBox.SelectedText = "[message-text]";
						break;

					case 4:
						httpQueryTextBox.SelectedText = "[message-guid]";
						break;

					case 5:
						httpQueryTextBox.SelectedText = "[message-info]";
						break;

					case 6:
						httpQueryTextBox.SelectedText = "[user-id]";
						break;

					case 7:
						httpQueryTextBox.SelectedText = "[user-info]";
						break;
				}
			}
		}


		/// <summary>
		/// Clicking the script list also selects the "Gateway:" radio button, so picking a script
		/// switches to script mode.
		/// </summary>
		private void httpGatewayComboBox_Click(object sender, System.EventArgs e)
		{
			this.httpGatewayRadioButton.Checked = true;
		}


		/// <summary>
		/// Sends the script source, the current variable values as XML and the paths set in "Setup"
		/// to the message server for a test run.
		/// </summary>
		private void scriptingTestButton_Click(object sender, System.EventArgs e)
		{
			ShowLogResult(false);

			if (testMessageDialog.ShowDialog() == DialogResult.OK)
			{
				Dictionary<string, string> scriptValueList = ScriptingClient.GetScriptVariableValueList((Dictionary<string, System.Windows.Forms.Control>)this.scriptingTableLayoutPanel.Tag);

				System.IO.StringWriter scriptValueListString = new System.IO.StringWriter();
				System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(scriptValueListString);

				writer.Formatting = System.Xml.Formatting.Indented;
				// Produces a ScriptVariableList element with one ScriptVariable per variable, each
				// holding a Name and a Value element.
				writer.WriteStartElement("ScriptVariableList");

				foreach(string variableName in scriptValueList.Keys)
				{
					writer.WriteStartElement("ScriptVariable");

					writer.WriteElementString("Name", variableName);
					writer.WriteElementString("Value", scriptValueList[variableName]);

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				// Closing flushes the XML into the StringWriter, which must happen before ToString
				// is read below.
				writer.Close();

				
				Hashtable message = new Hashtable();
				message.Add("Destination", "MessageServer");
				message.Add("Command", "GatewayTestCommand");
				message.Add("CommandTitle", "Sending message to HTTP server...");
				message.Add("CommandSource", "SetupWizard");
				message.Add("PluginName", "HTTPGateway");
				message.Add("PluginType", "Gateway");

				message.Add("GatewayTestCommand", "ScriptTest");
				message.Add("InstallationFolder", installationPath);
				message.Add("ScriptSource", this.scriptSource);
				message.Add("ScriptVariableList", scriptValueListString.ToString());
				message.Add("PluginInterfaceFileName", this.pluginInterfaceFileName);
				message.Add("MessageTo", this.testMessageDialog.Number);
				message.Add("MessageText", this.testMessageDialog.Message);

				pluginHost.PostMessageToHost(message);
			}


			scriptingTested = true;
			this.EnableNextButton(true);
		}


		private void scriptingTestLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			LogForm dialog = new LogForm();
			dialog.Text = "HTTP gateway test";
			dialog.LogText = this.testResultLog;
			dialog.SaveDialogFileName = "HTTPGateway.log";
			dialog.ShowDialog();
		}


		/// <summary>
		/// Hides the result label and icon only on pages that have already been tested.
		/// </summary>
		private void ShowLogResult(bool show)
		{
			if(scriptingTested == true)
			{
				this.scriptingTestLinkLabel.Visible = false;
				this.scriptingTestPictureBox.Visible = false;
			}

			if(httpTested == true)
			{
				this.httpTestResultLinkLabel.Visible = false;
				this.httpStatusPictureBox.Visible = false;
			}
		}


		/// <summary>
		/// Hooks ScriptVariableLinkClicked to every variable control whose exact type is LinkLabel,
		/// using the dictionary in the panel's Tag.
		/// </summary>
		private void SetScriptVariableControlLinks()
		{
			Dictionary<string, System.Windows.Forms.Control> variableControlList = (Dictionary<string, System.Windows.Forms.Control>)this.scriptingTableLayoutPanel.Tag;

			foreach(string variableName in variableControlList.Keys)
			{
				if(variableControlList[variableName].GetType() == typeof(LinkLabel))
				{
					((LinkLabel)variableControlList[variableName]).LinkClicked += new LinkLabelLinkClickedEventHandler(ScriptVariableLinkClicked);
				}
			}
		}


		/// <summary>
		/// Opens the link's LinkData through the shell. If the shell cannot start it, a warning is
		/// shown with the link as its caption.
		/// </summary>
		private void ScriptVariableLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start((string)e.Link.LinkData);
			}
			catch(System.ComponentModel.Win32Exception)
			{
				System.Windows.Forms.MessageBox.Show("Unable to open a web browser on this computer", (string)e.Link.LinkData, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// The username and password boxes are editable only while authentication is checked.
		/// </summary>
		private void httpAuthenticationCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.httpUsernameTextBox.Enabled = this.httpAuthenticationCheckBox.Checked;
			this.httpPasswordTextBox.Enabled = this.httpAuthenticationCheckBox.Checked;
		}
	}
}
