/*
 * Edits one PagingServiceInfo in a modal form built in code, and can send a test page for it
 * through the plugin host. OnLoad copies the service into the controls, GetServiceInfo reads them
 * back into a new object, and OK stores that object in serviceInfo. The SMTP templates live in
 * fields rather than controls and change only through the mail template dialog. A test posts a
 * GatewayTestCommand message and disables the test button until HandleTestResult shows the answer.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Weldador;
using WeldadorMessageServer;

namespace PagingGateway
{
	/// <summary>
	/// Dialog editing one paging service: protocol, access number, login, character set, batch
	/// and modem settings, the SMTP templates, and a test page sent through the host.
	/// </summary>
	public class ServiceModemDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// The edited service; a new one when the caller sets none. OK writes the fields back.
		/// </summary>
		public PluginData.PagingServiceInfo serviceInfo = new PluginData.PagingServiceInfo();

		/// <summary>
		/// The page that opened the dialog (SetupDialog or SetupWizard); the test result goes back to it.
		/// </summary>
		public string commandSource = "SetupDialog";

		private IPluginHost pluginHost;
		/// <summary>
		/// comPort, modemReset and modemInitialization come only from the caller through the
		/// write-only properties and are used only in the test message; they are not part of the
		/// edited service.
		/// </summary>
		private string comPort = "";
		private string modemReset = "";
		private string modemInitialization = "";

		private TableLayoutPanel table = new TableLayoutPanel();
		private TextBox nameTextBox = new TextBox();
		private TextBox messageTypeTextBox = new TextBox();
		private CheckBox defaultServiceCheckBox = new CheckBox();
		private ComboBox protocolComboBox = new ComboBox();
		private TextBox accessNumberTextBox = new TextBox();
		private NumericUpDown accessNumberPortNumericUpDown = new NumericUpDown();
		private TextBox baudrateTextBox = new TextBox();
		private TextBox modemInitializationTextBox = new TextBox();
		private TextBox userIdTextBox = new TextBox();
		private TextBox passwordTextBox = new TextBox();
		private TextBox securityCodeTextBox = new TextBox();
		private ComboBox charactersetComboBox = new ComboBox();
		private NumericUpDown messageLengthNumericUpDown = new NumericUpDown();
		private NumericUpDown maximumBatchNumericUpDown = new NumericUpDown();
		private TextBox numberTemplateTextBox = new TextBox();
		private TextBox wctpDtdTextBox = new TextBox();
		private CheckBox smtpSslCheckBox = new CheckBox();
		private CheckBox smtpStartTlsCheckBox = new CheckBox();
		private Button mailTemplateButton = new Button();
		private TextBox testNumberTextBox = new TextBox();
		private TextBox testMessageTextBox = new TextBox();
		private Button testButton = new Button();
		private Label testResultLabel = new Label();
		private Button okButton = new Button();
		private Button cancelButton = new Button();
		/// <summary>
		/// These are held outside the controls so the mail template dialog can edit them; OnLoad
		/// fills them and GetServiceInfo copies them out.
		/// </summary>
		private string smtpFromAddressTemplate, smtpFromNameTemplate, smtpSubjectTemplate, smtpMessageTemplate;

		public ServiceModemDialog()
		{
			InitializeComponent();
		}

		public IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// The gateway's serial port, used by the modem and serial protocols.
		/// </summary>
		public string COMPort
		{
			set { comPort = value; }
		}

		public string ModemReset
		{
			set { modemReset = value; }
		}

		public string ModemInitialization
		{
			set { modemInitialization = value; }
		}

		/// <summary>
		/// Shows the result of the test page.
		/// </summary>
		public void HandleTestResult(Hashtable message)
		{
			testResultLabel.Text = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
			// Re-enables the button that TestButtonClick disabled, so another test can be sent.
			testButton.Enabled = true;
		}

		/// <summary>
		/// These are the protocols that talk over the gateway's serial port or modem; every other
		/// protocol, TAP over Internet among them, is tested as an Internet connection.
		/// </summary>
		private bool IsLineProtocol(PluginData.PagingProtocol protocol)
		{
			return protocol == PluginData.PagingProtocol.TAPOverModem || protocol == PluginData.PagingProtocol.UCPOverModem ||
				protocol == PluginData.PagingProtocol.TAPOverSerial || protocol == PluginData.PagingProtocol.UCPOverSerial ||
				protocol == PluginData.PagingProtocol.ModemCommand;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			nameTextBox.Text = serviceInfo.name;
			messageTypeTextBox.Text = serviceInfo.messageType;
			defaultServiceCheckBox.Checked = serviceInfo.defaultService;
			// The combo box items must stay in the order of the PagingProtocol values, because the
			// index and the enum value are cast into each other here and in GetServiceInfo.
			protocolComboBox.SelectedIndex = (int)serviceInfo.protocol;
			accessNumberTextBox.Text = serviceInfo.accessNumber;
			// NumericUpDown throws when a value lies outside its range, so accessNumberPort must
			// be 0 to 65535, messageLength 0 to 10000 and maximumBatch 1 to 1000.
			accessNumberPortNumericUpDown.Value = serviceInfo.accessNumberPort;
			baudrateTextBox.Text = serviceInfo.baudrate;
			modemInitializationTextBox.Text = serviceInfo.modemInitialization;
			userIdTextBox.Text = serviceInfo.userId;
			passwordTextBox.Text = serviceInfo.password;
			securityCodeTextBox.Text = serviceInfo.securityCode;
			// The same ordering rule holds for charactersetComboBox and the PagingCharset values.
			charactersetComboBox.SelectedIndex = (int)serviceInfo.characterset;
			messageLengthNumericUpDown.Value = serviceInfo.messageLength;
			maximumBatchNumericUpDown.Value = serviceInfo.maximumBatch;
			numberTemplateTextBox.Text = serviceInfo.numberTemplate;
			wctpDtdTextBox.Text = serviceInfo.wctpDtd;
			smtpSslCheckBox.Checked = serviceInfo.smtpClientSsl;
			smtpStartTlsCheckBox.Checked = serviceInfo.smtpClientStartTls;
			smtpFromAddressTemplate = serviceInfo.smtpFromAddressTemplate;
			smtpFromNameTemplate = serviceInfo.smtpFromNameTemplate;
			smtpSubjectTemplate = serviceInfo.smtpSubjectTemplate;
			smtpMessageTemplate = serviceInfo.smtpMessageTemplate;
		}

		/// <summary>
		/// The service as the dialog shows it.
		/// </summary>
		private PluginData.PagingServiceInfo GetServiceInfo()
		{
			// Builds a fresh object, so the caller's service stays unchanged until it reads
			// serviceInfo after OK, and Cancel leaves serviceInfo as it was.
			PluginData.PagingServiceInfo info = new PluginData.PagingServiceInfo();
			info.name = nameTextBox.Text.Trim();
			info.messageType = messageTypeTextBox.Text.Trim();
			info.defaultService = defaultServiceCheckBox.Checked;
			info.protocol = (PluginData.PagingProtocol)protocolComboBox.SelectedIndex;
			info.accessNumber = accessNumberTextBox.Text.Trim();
			info.accessNumberPort = (int)accessNumberPortNumericUpDown.Value;
			info.baudrate = baudrateTextBox.Text.Trim();
			info.modemInitialization = modemInitializationTextBox.Text.Trim();
			info.userId = userIdTextBox.Text.Trim();
			// The password keeps its spaces, unlike the trimmed fields.
			info.password = passwordTextBox.Text;
			info.securityCode = securityCodeTextBox.Text.Trim();
			info.characterset = (PluginData.PagingCharset)charactersetComboBox.SelectedIndex;
			info.messageLength = (int)messageLengthNumericUpDown.Value;
			info.maximumBatch = (int)maximumBatchNumericUpDown.Value;
			info.numberTemplate = numberTemplateTextBox.Text.Trim();
			info.wctpDtd = wctpDtdTextBox.Text.Trim();
			info.smtpClientSsl = smtpSslCheckBox.Checked;
			info.smtpClientStartTls = smtpStartTlsCheckBox.Checked;
			info.smtpFromAddressTemplate = smtpFromAddressTemplate;
			info.smtpFromNameTemplate = smtpFromNameTemplate;
			info.smtpSubjectTemplate = smtpSubjectTemplate;
			info.smtpMessageTemplate = smtpMessageTemplate;
			// No control shows the SSL protocols, so they are carried over from the service being
			// edited.
			info.sslProtocols = serviceInfo.sslProtocols;
			return info;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal dialog; the OK button has no DialogResult of
			// its own, so the service is read first.
			serviceInfo = GetServiceInfo();
			DialogResult = DialogResult.OK;
		}

		private void MailTemplateButtonClick(object sender, EventArgs e)
		{
			MailTemplateDialog dialog = new MailTemplateDialog(MailTemplateDialog.Type.SendSMSSuccess);
			dialog.FromAddressTemplate = smtpFromAddressTemplate;
			dialog.FromNameTemplate = smtpFromNameTemplate;
			dialog.SubjectTemplate = smtpSubjectTemplate;
			dialog.MessageTextTemplate = smtpMessageTemplate;
			// On Cancel the four templates keep their previous values.
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				smtpFromAddressTemplate = dialog.FromAddressTemplate;
				smtpFromNameTemplate = dialog.FromNameTemplate;
				smtpSubjectTemplate = dialog.SubjectTemplate;
				smtpMessageTemplate = dialog.MessageTextTemplate;
			}
		}

		/// <summary>
		/// Asks the host to send the test page through this service; the result comes back
		/// through HandleTestResult.
		/// </summary>
		private void TestButtonClick(object sender, EventArgs e)
		{
			// Reads the controls as they stand, so an unsaved edit can be tested without pressing
			// OK.
			PluginData.PagingServiceInfo info = GetServiceInfo();
			bool lineProtocol = IsLineProtocol(info.protocol);
			Hashtable message = new Hashtable();
			message.Add("Destination", "MessageServer");
			message.Add("Command", "GatewayTestCommand");
			message.Add("CommandTitle", "Testing paging service...");
			message.Add("CommandSource", commandSource);
			message.Add("PluginName", "PagingGateway");
			message.Add("PluginType", "Gateway");
			message.Add("GatewayTestCommand", lineProtocol ? "TestModemConnection" : "TestInternetConnection");
			// Example: a line protocol with port COM1 and serial settings 9600 gives COM1:9600;
			// otherwise access number host and port 444 give host:444.
			message.Add("ConnectionString", lineProtocol ? comPort + ":" + info.baudrate : info.accessNumber + ":" + info.accessNumberPort);
			message.Add("ModemReset", modemReset);
			message.Add("ModemInitialization", modemInitialization);
			message.Add("Number", testNumberTextBox.Text.Trim());
			message.Add("MessageText", testMessageTextBox.Text);
			message.Add("Protocol", ((int)info.protocol).ToString());
			message.Add("AccessNumber", info.accessNumber);
			message.Add("AccessNumberPort", info.accessNumberPort.ToString());
			message.Add("ModemExtraInitialization", info.modemInitialization);
			message.Add("UserId", info.userId);
			message.Add("Password", info.password);
			message.Add("CharacterSet", ((int)info.characterset).ToString());
			message.Add("MessageLength", info.messageLength.ToString());
			message.Add("NumberTemplate", info.numberTemplate);
			message.Add("SMTPSSL", info.smtpClientSsl ? "1" : "0");
			message.Add("SMTPStartTLS", info.smtpClientStartTls ? "1" : "0");
			message.Add("DateFormat", info.dateFormat);
			message.Add("TimeFormat", info.timeFormat);
			message.Add("SMTPFromAddressTemplate", info.smtpFromAddressTemplate);
			message.Add("SMTPFromNameTemplate", info.smtpFromNameTemplate);
			message.Add("SMTPSubjectTemplate", info.smtpSubjectTemplate);
			message.Add("SMTPMessageTemplate", info.smtpMessageTemplate);
			message.Add("WCTPSecurityCode", info.securityCode);
			message.Add("WCTPDTD", info.wctpDtd);
			testResultLabel.Text = "Testing...";
			// The button stays disabled until a GatewayTestCommand reply reaches HandleTestResult
			// through the page that opened the dialog.
			testButton.Enabled = false;
			pluginHost.PostMessageToHost(message);
		}

		private void AddRow(string text, Control control)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			control.Dock = DockStyle.Fill;
			// The table has two columns and no cell is given, so each call fills one row from left
			// to right. Rows appear in the order AddRow is called, and an empty label still takes
			// its cell so the pairs stay aligned.
			table.Controls.Add(label);
			table.Controls.Add(control);
		}

		/// <summary>
		/// Cancel closes the dialog through its own DialogResult, while OK goes through
		/// OkButtonClick. AcceptButton and CancelButton bind Enter and Escape to these buttons. In
		/// the right-to-left button panel, Cancel is added first and so sits rightmost.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			protocolComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			protocolComboBox.Items.AddRange(new object[] { "UCP over modem", "TAP over modem", "UCP over Internet", "SMTP (e-mail)",
				"SNPP over Internet", "WCTP over Internet", "Modem command", "TAP over serial port", "TAP over Internet", "UCP over serial port" });
			charactersetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			charactersetComboBox.Items.AddRange(new object[] { "Paging numeric", "Paging alphanumeric", "SMS default", "TAP with control codes", "Unicode", "Ermes" });
			accessNumberPortNumericUpDown.Maximum = 65535;
			messageLengthNumericUpDown.Maximum = 10000;
			maximumBatchNumericUpDown.Minimum = 1;
			maximumBatchNumericUpDown.Maximum = 1000;
			passwordTextBox.UseSystemPasswordChar = true;
			defaultServiceCheckBox.Text = "Default service";
			smtpSslCheckBox.Text = "SSL";
			smtpStartTlsCheckBox.Text = "STARTTLS";
			mailTemplateButton.Text = "E-mail templates...";
			mailTemplateButton.Click += new EventHandler(MailTemplateButtonClick);
			testButton.Text = "Send test page";
			testButton.Click += new EventHandler(TestButtonClick);
			testResultLabel.AutoSize = true;
			okButton.Text = "OK";
			okButton.Click += new EventHandler(OkButtonClick);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;

			table.ColumnCount = 2;
			table.Dock = DockStyle.Fill;
			table.Padding = new Padding(8);
			table.AutoScroll = true;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			AddRow("Name:", nameTextBox);
			AddRow("Message type:", messageTypeTextBox);
			AddRow("", defaultServiceCheckBox);
			AddRow("Protocol:", protocolComboBox);
			AddRow("Access number, host or URL:", accessNumberTextBox);
			AddRow("Port:", accessNumberPortNumericUpDown);
			AddRow("Serial settings:", baudrateTextBox);
			AddRow("Extra modem initialization:", modemInitializationTextBox);
			AddRow("User ID:", userIdTextBox);
			AddRow("Password:", passwordTextBox);
			AddRow("WCTP security code:", securityCodeTextBox);
			AddRow("Character set:", charactersetComboBox);
			AddRow("Message length:", messageLengthNumericUpDown);
			AddRow("Pages per call:", maximumBatchNumericUpDown);
			AddRow("Number template:", numberTemplateTextBox);
			AddRow("WCTP DTD:", wctpDtdTextBox);
			AddRow("", smtpSslCheckBox);
			AddRow("", smtpStartTlsCheckBox);
			AddRow("", mailTemplateButton);
			AddRow("Test pager ID:", testNumberTextBox);
			AddRow("Test message:", testMessageTextBox);
			AddRow("", testButton);
			AddRow("", testResultLabel);
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			AddRow("", buttons);

			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
			this.ClientSize = new System.Drawing.Size(520, 700);
			this.Controls.Add(table);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Paging service";
			this.ResumeLayout(false);
		}
	}
}
