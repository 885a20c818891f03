/*
 * Edits one SMPP gateway's settings. The GatewayInfo in gatewayConfiguration is shown in a
 * property grid through the AdvancedProperties wrapper, and the Configuration property writes it
 * to XML or replaces it from XML. The host sets Configuration to load saved settings and reads it
 * back to store the edits; setting it also rebinds the grid and hides any test result on screen.
 * The test button posts a bind test built by SmppGatewayWizardPages.MakeTestCommand through the
 * plugin host. The answer comes back later through PostMessageToUserInterface, which colours the
 * status label and can link it to a log, and any grid edit hides that result again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Weldador;

namespace SmppGateway
{
	/// <summary>
	/// Settings page for one SMPP gateway: the GatewayInfo settings in a property grid, and a button
	/// that tests the connection and bind with them. The Configuration property round-trips the
	/// GatewayInfo XML.
	/// </summary>
	public class SmppGatewayDialogPages : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// TestButtonClick posts through this host, so PluginHost must be assigned before the test
		/// button is clicked.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// Starts as a default GatewayInfo, so the grid and Configuration work before any XML is
		/// loaded; SetConfiguration replaces the whole object instead of editing it.
		/// </summary>
		private PluginData.GatewayInfo gatewayConfiguration = new PluginData.GatewayInfo();
		/// <summary>
		/// Log text of the last test result; an empty string means the status label shows no "(show
		/// log)" link.
		/// </summary>
		private string testLogString = "";

		/// <summary>
		/// Bound only to AdvancedProperties wrappers, never to the GatewayInfo directly, so its
		/// rows are the attributed properties of that class.
		/// </summary>
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button testButton;
		/// <summary>
		/// Hidden until a test result arrives; it then shows the result text in green or red, with
		/// an optional link part that opens the log.
		/// </summary>
		private System.Windows.Forms.LinkLabel statusLinkLabel;

		/// <summary>
		/// Object shown in the property grid. Each property reads and writes the GatewayInfo field
		/// that is stored under the same XML element name.
		/// </summary>
		class AdvancedProperties
		{
			/// <summary>
			/// The settings this wrapper reads and writes; each property below passes straight
			/// through to one field, with no validation or conversion.
			/// </summary>
			PluginData.GatewayInfo gatewayInfo;

			public AdvancedProperties(PluginData.GatewayInfo gatewayInfo)
			{
				this.gatewayInfo = gatewayInfo;
			}

			/// <summary>
			/// Category groups the rows in the grid and Description appears in the grid's
			/// description pane; the row label is the property name itself.
			/// </summary>
			[Category("SMPP server"), Description("Host name or IP address of the SMPP server (SMSC).")]
			public string Host
			{
				get { return gatewayInfo.host; }
				set { gatewayInfo.host = value; }
			}

			[Category("SMPP server"), Description("TCP port of the SMPP server.")]
			public long Port
			{
				// Typed as long to match the GatewayInfo field, so the grid rejects text that does
				// not parse as a long.
				get { return gatewayInfo.port; }
				set { gatewayInfo.port = value; }
			}

			[Category("SMPP server"), Description("Connect to the SMPP server through TLS.")]
			public bool UseTLS
			{
				get { return gatewayInfo.useTls; }
				set { gatewayInfo.useTls = value; }
			}

			[Category("SMPP server"), Description("SMPP protocol version.")]
			public PluginData.SmsProtocol Protocol
			{
				// MakeTestCommand sends "33" only for SMPP33 and "34" for every other value of
				// this enum.
				get { return gatewayInfo.smsProtocol; }
				set { gatewayInfo.smsProtocol = value; }
			}

			[Category("SMPP server"), Description("Bind as transceiver (one connection) instead of transmitter and receiver (SMPP 3.4 only).")]
			public bool TransceiverMode
			{
				// The test command also carries this flag, as "1" or "0".
				get { return gatewayInfo.transceiverMode; }
				set { gatewayInfo.transceiverMode = value; }
			}

			[Category("SMPP server"), Description("System id used in the bind.")]
			public string UserName
			{
				get { return gatewayInfo.userName; }
				set { gatewayInfo.userName = value; }
			}

			[Category("SMPP server"), Description("Password used in the bind.")]
			public string Password
			{
				get { return gatewayInfo.password; }
				set { gatewayInfo.password = value; }
			}

			[Category("SMPP server"), Description("System type used in the bind.")]
			public string SystemType
			{
				get { return gatewayInfo.systemType; }
				set { gatewayInfo.systemType = value; }
			}

			[Category("SMPP server"), Description("Service type of submitted messages.")]
			public string ServiceType
			{
				get { return gatewayInfo.serviceType; }
				set { gatewayInfo.serviceType = value; }
			}

			[Category("SMPP server"), Description("Address range used in the receiver bind.")]
			public string AddressRange
			{
				get { return gatewayInfo.addressRange; }
				set { gatewayInfo.addressRange = value; }
			}

			[Category("SMPP server"), Description("Type of number used in the bind.")]
			public byte BindTON
			{
				// Typed as byte, so the grid only accepts values from 0 to 255; BindNPI below
				// works the same way.
				get { return gatewayInfo.bindTon; }
				set { gatewayInfo.bindTon = value; }
			}

			[Category("SMPP server"), Description("Numbering plan indicator used in the bind.")]
			public byte BindNPI
			{
				get { return gatewayInfo.bindNpi; }
				set { gatewayInfo.bindNpi = value; }
			}

			[Category("SMPP server"), Description("Seconds between enquire_link packets.")]
			public int KeepAliveInterval
			{
				get { return gatewayInfo.keepAliveInterval; }
				set { gatewayInfo.keepAliveInterval = value; }
			}

			[Category("SMPP server"), Description("Number of requests sent before waiting for responses (1 is synchronous).")]
			public int AsyncModeWindowSize
			{
				get { return gatewayInfo.asyncModeWindowSize; }
				set { gatewayInfo.asyncModeWindowSize = value; }
			}

			[Category("SMPP server"), Description("Do not wait for submit_sm responses.")]
			public bool IgnoreSubmitResponse
			{
				get { return gatewayInfo.ignoreSubmitResponse; }
				set { gatewayInfo.ignoreSubmitResponse = value; }
			}

			[Category("General"), Description("Log all gateway communication to a text file.")]
			public bool LogCommunicationToFile
			{
				get { return gatewayInfo.logCommunicationToFile; }
				set { gatewayInfo.logCommunicationToFile = value; }
			}

			[Category("General"), Description("Maximum batch size.")]
			public long MaximumBatchSize
			{
				get { return gatewayInfo.maximumBatchSize; }
				set { gatewayInfo.maximumBatchSize = value; }
			}

			[Category("General"), Description("Number template used to translate the destination number format.")]
			public string NumberTemplate
			{
				get { return gatewayInfo.numberTemplate; }
				set { gatewayInfo.numberTemplate = value; }
			}

			[Category("General"), Description("Number template used to translate the source address format.")]
			public string SourceAddressTemplate
			{
				get { return gatewayInfo.sourceAddressTemplate; }
				set { gatewayInfo.sourceAddressTemplate = value; }
			}

			[Category("General"), Description("Numbers (wildcards allowed) that messages are received from; empty accepts all.")]
			public string[] NumberWhiteList
			{
				// The grid edits string arrays through its collection editor, and the edited array
				// is stored as given.
				get { return gatewayInfo.numberWhiteList; }
				set { gatewayInfo.numberWhiteList = value; }
			}

			[Category("General"), Description("Use the server's HTTP callbacks for this gateway.")]
			public bool EnableHTTPCallBacks
			{
				get { return gatewayInfo.enableHttpCallBacks; }
				set { gatewayInfo.enableHttpCallBacks = value; }
			}

			[Category("General"), Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused.")]
			public string QuietHours
			{
				get { return gatewayInfo.quietHours; }
				set { gatewayInfo.quietHours = value; }
			}

			[Category("Addressing"), Description("From address used when a message has none.")]
			public string DefaultFrom
			{
				get { return gatewayInfo.defaultFrom; }
				set { gatewayInfo.defaultFrom = value; }
			}

			[Category("Addressing"), Description("Send with the message's own from address; otherwise the default from address is used.")]
			public bool OverrideDefaultFrom
			{
				get { return gatewayInfo.overrideDefaultFrom; }
				set { gatewayInfo.overrideDefaultFrom = value; }
			}

			[Category("Addressing"), Description("From addresses that may be used; others are replaced by the default from address.")]
			public string[] ApprovedFromList
			{
				get { return gatewayInfo.approvedFromList; }
				set { gatewayInfo.approvedFromList = value; }
			}

			[Category("Addressing"), Description("Address type of the numbers in sent messages.")]
			public Weldador.SMPP.AddressType DefaultAddressType
			{
				get { return gatewayInfo.defaultAddressType; }
				set { gatewayInfo.defaultAddressType = value; }
			}

			[Category("Addressing"), Description("Numbers up to this length are sent as short codes.")]
			public int MaxShortCodeLength
			{
				get { return gatewayInfo.maxShortCodeLength; }
				set { gatewayInfo.maxShortCodeLength = value; }
			}

			[Category("Messages"), Description("Format of the message ids in submit responses and receipts.")]
			public PluginData.MessageIdFormatType AssumeHexMessageID
			{
				// The row is labelled AssumeHexMessageID but holds the messageIdFormat enum, so
				// the grid offers that enum's values and not a true/false choice.
				get { return gatewayInfo.messageIdFormat; }
				set { gatewayInfo.messageIdFormat = value; }
			}

			[Category("Messages"), Description("Prefix message ids with the gateway id.")]
			public bool UseMessageIdPrefix
			{
				get { return gatewayInfo.useMessageIdPrefix; }
				set { gatewayInfo.useMessageIdPrefix = value; }
			}

			[Category("Messages"), Description("Default message type for short messages.")]
			public PluginData.MessageTypeOptions MessageType
			{
				get { return gatewayInfo.messageType; }
				set { gatewayInfo.messageType = value; }
			}

			[Category("Messages"), Description("Maximum number of message parts for long messages.")]
			public int MaxMessageParts
			{
				get { return gatewayInfo.maxMessageParts; }
				set { gatewayInfo.maxMessageParts = value; }
			}

			[Category("Messages"), Description("How received message parts are handled.")]
			public PluginData.MessageInHandlingType ReceiveMultipartMessages
			{
				// Labelled ReceiveMultipartMessages, but it stores the messageInHandling enum.
				get { return gatewayInfo.messageInHandling; }
				set { gatewayInfo.messageInHandling = value; }
			}

			[Category("Messages"), Description("How messages are sent: submit_sm, submit_sm with message_payload, or data_sm.")]
			public PluginData.MessageOutHandlingType UsePayloadTlv
			{
				// Labelled UsePayloadTlv, but it stores the messageOutHandling enum, whose choices
				// are those listed in the description.
				get { return gatewayInfo.messageOutHandling; }
				set { gatewayInfo.messageOutHandling = value; }
			}

			[Category("Messages"), Description("Validity period of sent messages.")]
			public string ValidityPeriod
			{
				get { return gatewayInfo.validityPeriod; }
				set { gatewayInfo.validityPeriod = value; }
			}

			[Category("Messages"), Description("Lowest concatenation id of long messages.")]
			public int ConcatenationIdMinimum
			{
				get { return gatewayInfo.concatenationIdMinimum; }
				set { gatewayInfo.concatenationIdMinimum = value; }
			}

			[Category("Messages"), Description("Highest concatenation id of long messages.")]
			public int ConcatenationIdMaximum
			{
				get { return gatewayInfo.concatenationIdMaximum; }
				set { gatewayInfo.concatenationIdMaximum = value; }
			}

			[Category("Character sets"), Description("Encoding of sent text messages.")]
			public Weldador.SMPP.DataCoding DefaultTextEncoding
			{
				get { return gatewayInfo.defaultTextEncodingSend; }
				set { gatewayInfo.defaultTextEncodingSend = value; }
			}

			[Category("Character sets"), Description("Data coding value sent with text messages.")]
			public int DefaultTextEncodingDCS
			{
				get { return gatewayInfo.defaultTextEncodingSendDcs; }
				set { gatewayInfo.defaultTextEncodingSendDcs = value; }
			}

			[Category("Character sets"), Description("Encoding of received text messages.")]
			public Weldador.SMPP.DataCoding DefaultTextEncodingReceive
			{
				get { return gatewayInfo.defaultTextEncodingReceive; }
				set { gatewayInfo.defaultTextEncodingReceive = value; }
			}

			[Category("Character sets"), Description("Character mapping of sent messages.")]
			public string CharacterSetSendMapping
			{
				get { return gatewayInfo.characterSetSendMapping; }
				set { gatewayInfo.characterSetSendMapping = value; }
			}

			[Category("Character sets"), Description("Character mapping of received messages.")]
			public string CharacterSetReceiveMapping
			{
				get { return gatewayInfo.characterSetReceiveMapping; }
				set { gatewayInfo.characterSetReceiveMapping = value; }
			}

			[Category("Receipts"), Description("Ask for delivery receipts.")]
			public bool DeliveryConfirmation
			{
				get { return gatewayInfo.deliveryConfirmation; }
				set { gatewayInfo.deliveryConfirmation = value; }
			}

			[Category("Receipts"), Description("Ignore receipts with the status ACCEPTD.")]
			public bool IgnoreACCEPTDReceiptStatus
			{
				get { return gatewayInfo.ignoreACCEPTDReceiptStatus; }
				set { gatewayInfo.ignoreACCEPTDReceiptStatus = value; }
			}

			[Category("Receipts"), Description("How received delivery receipts are handled.")]
			public PluginData.SmppReceiptHandling SMPPReceiptHandling
			{
				get { return gatewayInfo.smppReceiptHandling; }
				set { gatewayInfo.smppReceiptHandling = value; }
			}

			[Category("Receipts"), Description("Hours added to the receipt time stamps.")]
			public double ReceiptTimestampOffset
			{
				// Typed as double, so fractional hours such as 0.5 can be entered.
				get { return gatewayInfo.receiptTimestampOffset; }
				set { gatewayInfo.receiptTimestampOffset = value; }
			}

			[Category("Limits"), Description("Maximum number of messages sent per minute.")]
			public int MaxMessagesPerMinute
			{
				get { return gatewayInfo.maxMessagesPerMinute; }
				set { gatewayInfo.maxMessagesPerMinute = value; }
			}

			[Category("Limits"), Description("Maximum number of messages sent per second (0 means no limit).")]
			public int MaxMessagesPerSecond
			{
				get { return gatewayInfo.maxMessagesPerSecond; }
				set { gatewayInfo.maxMessagesPerSecond = value; }
			}

			[Category("Limits"), Description("Limit of messages sent per period.")]
			public string SendLimit
			{
				get { return gatewayInfo.sendLimit; }
				set { gatewayInfo.sendLimit = value; }
			}

			[Category("Limits"), Description("Error codes that do not count against the send limit.")]
			public string SendLimitErrorCodeExceptionList
			{
				get { return gatewayInfo.sendLimitErrorCodeExceptionList; }
				set { gatewayInfo.sendLimitErrorCodeExceptionList = value; }
			}

			[Category("Limits"), Description("Error codes after which a message is not sent again.")]
			public string StopSendAttemptsErrorCodeList
			{
				get { return gatewayInfo.stopSendAttemptsErrorCodeList; }
				set { gatewayInfo.stopSendAttemptsErrorCodeList = value; }
			}

			[Category("Limits"), Description("Disable the gateway after this many failed messages in a row (0 never).")]
			public int DisableOnFailedMessages
			{
				get { return gatewayInfo.disableOnFailedMessages; }
				set { gatewayInfo.disableOnFailedMessages = value; }
			}
		}

		/// <summary>
		/// InitializeComponent must run first because it creates propertyGrid; binding the default
		/// gatewayConfiguration then shows default values until Configuration is set.
		/// </summary>
		public SmppGatewayDialogPages()
		{
			InitializeComponent();
			propertyGrid.SelectedObject = new AdvancedProperties(gatewayConfiguration);
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// The getter serializes gatewayConfiguration as it stands at the moment of the call; the
		/// setter goes through SetConfiguration.
		/// </summary>
		public string Configuration
		{
			get { return PluginData.SetGatewayInfoToXml(gatewayConfiguration); }
			set { SetConfiguration(value); }
		}

		/// <summary>
		/// Parses the XML into a new GatewayInfo and binds a fresh wrapper around it. Without the
		/// rebind, the grid would keep showing and editing the previous object.
		/// </summary>
		private void SetConfiguration(string configuration)
		{
			gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);
			propertyGrid.SelectedObject = new AdvancedProperties(gatewayConfiguration);
			// The result of an earlier test is hidden until a new one arrives.
			statusLinkLabel.Visible = false;
			// Cleared together with hiding the label, so no log from the earlier settings is left
			// to open.
			testLogString = "";
		}

		/// <summary>
		/// Shows the result of the bind test that TestButtonClick asked for.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// Only the test result is handled here; any other command leaves the page as it is.
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "GatewayTestCommand")
			{
				string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");

				// Kept for StatusLinkLabelLinkClicked, which opens it in a log window.
				testLogString = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
				statusLinkLabel.Text = commandResultText;
				// An empty link area makes the whole text plain, which is the case when the result
				// carries no log.
				statusLinkLabel.LinkArea = new LinkArea(0, 0);
				if (testLogString != "")
				{
					statusLinkLabel.Text += " (show log)";
					// The link covers only "(show log)". For the result text "Bind OK" (7
					// characters), the text becomes "Bind OK (show log)" and the link starts at
					// index 8 and spans 10 characters.
					statusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 1, "(show log)".Length);
				}
				// CommandResult 0 means success and gives green; any other value, including the -1
				// fallback passed here, gives red.
				statusLinkLabel.ForeColor = ThreadBase.GetHashtableValue(message, "CommandResult", -1L) == 0 ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkRed;
				statusLinkLabel.Visible = true;
			}
		}

		/// <summary>
		/// Posts the current gatewayConfiguration with the source "SetupDialog". The label is not
		/// cleared here, and the reply arrives later as a GatewayTestCommand message in
		/// PostMessageToUserInterface.
		/// </summary>
		private void TestButtonClick(object sender, EventArgs e)
		{
			pluginHost.PostMessageToHost(SmppGatewayWizardPages.MakeTestCommand(gatewayConfiguration, "SetupDialog"));
		}

		/// <summary>
		/// Opens the last test's log in a modal window; the link only exists while testLogString is
		/// not empty.
		/// </summary>
		private void StatusLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LogForm logForm = new LogForm();
			logForm.Text = "SMPP test result";
			logForm.LogText = testLogString;
			logForm.SaveDialogFileName = "SmppGateway.log";
			logForm.ShowDialog();
		}

		/// <summary>
		/// The grid stretches with the control, while the test button and status label stay
		/// anchored to the bottom edge. The grid toolbar is hidden, and every PropertyValueChanged
		/// hides the status label so that a visible result does not outlive a later edit.
		/// </summary>
		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.testButton = new System.Windows.Forms.Button();
			this.statusLinkLabel = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			//
			// propertyGrid
			//
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point(8, 8);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(424, 312);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.PropertyValueChanged += delegate { statusLinkLabel.Visible = false; };
			//
			// testButton
			//
			this.testButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.testButton.Location = new System.Drawing.Point(8, 328);
			this.testButton.Name = "testButton";
			this.testButton.Size = new System.Drawing.Size(120, 24);
			this.testButton.TabIndex = 1;
			this.testButton.Text = "Test connection";
			this.testButton.Click += new System.EventHandler(this.TestButtonClick);
			//
			// statusLinkLabel
			//
			this.statusLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.statusLinkLabel.Location = new System.Drawing.Point(136, 328);
			this.statusLinkLabel.Name = "statusLinkLabel";
			this.statusLinkLabel.Size = new System.Drawing.Size(296, 40);
			this.statusLinkLabel.TabIndex = 2;
			this.statusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StatusLinkLabelLinkClicked);
			//
			// SmppGatewayDialogPages
			//
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.testButton);
			this.Controls.Add(this.statusLinkLabel);
			this.Name = "SmppGatewayDialogPages";
			this.Size = new System.Drawing.Size(440, 376);
			this.ResumeLayout(false);
		}
	}
}
