/*
 * Lets a user edit one connector's settings in a property grid and test the configured port.
 * connectorConfiguration is wrapped by AdvancedProperties, so grid edits write into it, and
 * reading Configuration serializes its current state. Setting Configuration parses the XML into a
 * new object and binds the grid to that object. The test button posts a test command with the port
 * to the host, and the host's reply comes back through PostMessageToUserInterface. That method
 * fills the status label, whose link opens the test log. Editing a property or loading a
 * configuration hides an earlier result.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Weldador;

namespace SmppConnector
{
	/// <summary>
	/// Settings page for one SMPP connector: the ConnectorInfo settings in a property grid, and a
	/// button that tests whether the SMPP port is free. The Configuration property round-trips the
	/// ConnectorInfo XML.
	/// </summary>
	public class SmppConnectorDialogPages : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// The settings object that the grid edits and the Configuration getter serializes;
		/// SetConfiguration replaces it.
		/// </summary>
		private PluginData.ConnectorInfo connectorConfiguration = new PluginData.ConnectorInfo();
		/// <summary>
		/// Log text from the last test reply; the status link shows it, and it is cleared when a
		/// configuration is loaded.
		/// </summary>
		private string testLogString = "";

		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button testButton;
		private System.Windows.Forms.LinkLabel statusLinkLabel;

		/// <summary>
		/// Object shown in the property grid. Each property reads and writes the ConnectorInfo field
		/// that is stored under the same XML element name.
		/// </summary>
		class AdvancedProperties
		{
			/// <summary>
			/// Every property setter writes into this object, the one passed to the constructor.
			/// </summary>
			PluginData.ConnectorInfo connectorInfo;

			public AdvancedProperties(PluginData.ConnectorInfo connectorInfo)
			{
				this.connectorInfo = connectorInfo;
			}

			/// <summary>
			/// Category groups the property under a heading in the grid, and Description is the
			/// help text the grid shows when the property is selected.
			/// </summary>
			[Category("SMPP server"), Description("TCP port that SMPP clients connect to.")]
			public long Port
			{
				get { return connectorInfo.port; }
				set { connectorInfo.port = value; }
			}

			[Category("SMPP server"), Description("System id sent in the bind responses.")]
			public string SystemId
			{
				get { return connectorInfo.systemId; }
				set { connectorInfo.systemId = value; }
			}

			[Category("SMPP server"), Description("Local IP address to listen on; empty listens on all.")]
			public string LocalIPAddress
			{
				get { return connectorInfo.localIPAddress; }
				set { connectorInfo.localIPAddress = value; }
			}

			[Category("SMPP server"), Description("Certificate file (PFX) for TLS clients; empty accepts plain TCP.")]
			public string SSLServerCertificate
			{
				get { return connectorInfo.sslServerCertificate; }
				set { connectorInfo.sslServerCertificate = value; }
			}

			[Category("SMPP server"), Description("Password of the certificate file.")]
			public string SSLServerCertificatePassword
			{
				get { return connectorInfo.sslServerCertificatePassword; }
				set { connectorInfo.sslServerCertificatePassword = value; }
			}

			[Category("SMPP server"), Description("Seconds without traffic before a client is disconnected.")]
			public int ConnectionTimeout
			{
				get { return connectorInfo.connectionTimeout; }
				set { connectorInfo.connectionTimeout = value; }
			}

			[Category("SMPP server"), Description("Number of deliver_sm packets sent before waiting for responses.")]
			public int SMPPClientAsyncWindowSize
			{
				get { return connectorInfo.smppClientAsyncWindowSize; }
				set { connectorInfo.smppClientAsyncWindowSize = value; }
			}

			[Category("SMPP server"), Description("Maximum number of connections per user (0 means no limit).")]
			public int MaxUserIdConnections
			{
				get { return connectorInfo.maxUserIdConnections; }
				set { connectorInfo.maxUserIdConnections = value; }
			}

			/// <summary>
			/// An enum-typed property, so the grid offers its values as a drop-down list.
			/// </summary>
			[Category("Users"), Description("Where bind passwords are checked.")]
			public PluginData.PasswordListType PasswordListType
			{
				get { return connectorInfo.passwordListType; }
				set { connectorInfo.passwordListType = value; }
			}

			[Category("Users"), Description("Web connector whose user list checks bind passwords.")]
			public string PasswordListWebConnectorId
			{
				get { return connectorInfo.passwordListWebConnectorId; }
				set { connectorInfo.passwordListWebConnectorId = value; }
			}

			[Category("Users"), Description("User that received messages without a user go to.")]
			public string DefaultUserId
			{
				get { return connectorInfo.defaultUserId; }
				set { connectorInfo.defaultUserId = value; }
			}

			/// <summary>
			/// A bool property appears in the grid as a True/False choice.
			/// </summary>
			[Category("General"), Description("Log all connector communication to a text file.")]
			public bool LogCommunicationToFile
			{
				get { return connectorInfo.logCommunicationToFile; }
				set { connectorInfo.logCommunicationToFile = value; }
			}

			[Category("General"), Description("Maximum batch size.")]
			public long MaximumBatchSize
			{
				get { return connectorInfo.maximumBatchSize; }
				set { connectorInfo.maximumBatchSize = value; }
			}

			[Category("General"), Description("Priority of the messages from SMPP clients.")]
			public long DefaultPriority
			{
				get { return connectorInfo.defaultPriority; }
				set { connectorInfo.defaultPriority = value; }
			}

			[Category("General"), Description("Number template used to translate the number format.")]
			public string NumberTemplate
			{
				get { return connectorInfo.numberTemplate; }
				set { connectorInfo.numberTemplate = value; }
			}

			[Category("General"), Description("Numbers (wildcards allowed) that messages may be sent to; empty accepts all.")]
			public string[] NumberWhiteList
			{
				get { return connectorInfo.numberWhitelist; }
				set { connectorInfo.numberWhitelist = value; }
			}

			[Category("General"), Description("Use the server's HTTP callbacks for this connector.")]
			public bool EnableHTTPCallBacks
			{
				get { return connectorInfo.enableHttpCallBacks; }
				set { connectorInfo.enableHttpCallBacks = value; }
			}

			[Category("General"), Description("Maximum number of messages accepted per minute (0 means no limit).")]
			public int MaxMessagesPerMinute
			{
				get { return connectorInfo.maxMessagesPerMinute; }
				set { connectorInfo.maxMessagesPerMinute = value; }
			}

			[Category("Messages"), Description("From address used when a message has none.")]
			public string DefaultFrom
			{
				get { return connectorInfo.defaultFrom; }
				set { connectorInfo.defaultFrom = value; }
			}

			[Category("Messages"), Description("Pass on the client's own from address; otherwise the default from address is used.")]
			public bool OverrideDefaultFrom
			{
				get { return connectorInfo.overrideDefaultFrom; }
				set { connectorInfo.overrideDefaultFrom = value; }
			}

			[Category("Messages"), Description("Combine message parts before they are sent on.")]
			public bool CombineMultipartMessages
			{
				get { return connectorInfo.combineMultipartMessages; }
				set { connectorInfo.combineMultipartMessages = value; }
			}

			[Category("Messages"), Description("Days that messages to deliver are kept for clients that are not bound.")]
			public int MessageValidity
			{
				get { return connectorInfo.messageValidity; }
				set { connectorInfo.messageValidity = value; }
			}

			[Category("Messages"), Description("Encoding of text with data coding 0.")]
			public Weldador.SMPP.DataCoding CharacterEncodingDefault
			{
				get { return connectorInfo.characterEncoding; }
				set { connectorInfo.characterEncoding = value; }
			}

			[Category("Messages"), Description("Format of the message ids given to clients.")]
			public PluginData.MessageIdFormatType MessageIdFormat
			{
				get { return connectorInfo.messageIdFormat; }
				set { connectorInfo.messageIdFormat = value; }
			}

			[Category("Messages"), Description("Use 16 bit concatenation ids in long messages.")]
			public bool Use16BitConcatenationId
			{
				get { return connectorInfo.use16BitConcatenationId; }
				set { connectorInfo.use16BitConcatenationId = value; }
			}

			[Category("Messages"), Description("How submitted messages are sent on.")]
			public PluginData.MessageOutHandlingType MessageOutHandling
			{
				get { return connectorInfo.messageOutHandling; }
				set { connectorInfo.messageOutHandling = value; }
			}

			[Category("Messages"), Description("How received messages are delivered.")]
			public PluginData.MessageInHandlingType MessageInHandling
			{
				get { return connectorInfo.messageInHandling; }
				set { connectorInfo.messageInHandling = value; }
			}

			[Category("Messages"), Description("Pass TLV parameters on with the messages.")]
			public bool IncludeTLVParameters
			{
				get { return connectorInfo.includeTLVParameters; }
				set { connectorInfo.includeTLVParameters = value; }
			}

			[Category("Receipts"), Description("Receipt sent when a message is accepted by the server.")]
			public PluginData.Status200DlrHandlingType Status200DlrHandling
			{
				get { return connectorInfo.status200DlrHandling; }
				set { connectorInfo.status200DlrHandling = value; }
			}

			[Category("Receipts"), Description("Date format of the receipt texts.")]
			public string ReceiptDateFormat
			{
				get { return connectorInfo.receiptDateFormat; }
				set { connectorInfo.receiptDateFormat = value; }
			}

			[Category("Receipts"), Description("Time stamp used in receipts.")]
			public PluginData.ReceiptTimestampType ReceiptTimestamp
			{
				get { return connectorInfo.receiptTimestamp; }
				set { connectorInfo.receiptTimestamp = value; }
			}

			/// <summary>
			/// A double, so fractional offsets such as 5.5 hours can be entered.
			/// </summary>
			[Category("Receipts"), Description("Hours added to the receipt time stamps.")]
			public double ReceiptTimestampOffset
			{
				get { return connectorInfo.receiptTimestampOffset; }
				set { connectorInfo.receiptTimestampOffset = value; }
			}
		}

		public SmppConnectorDialogPages()
		{
			InitializeComponent();
			// Until Configuration is set, the grid shows a default ConnectorInfo.
			propertyGrid.SelectedObject = new AdvancedProperties(connectorConfiguration);
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// Reading gives the XML of the current grid values, including edits that were never saved.
		/// </summary>
		public string Configuration
		{
			get { return PluginData.SetConnectorInfoToXml(connectorConfiguration); }
			set { SetConfiguration(value); }
		}

		private void SetConfiguration(string configuration)
		{
			// The grid is bound again because the old wrapper still points at the replaced object.
			connectorConfiguration = PluginData.GetConnectorInfoFromXml(configuration);
			propertyGrid.SelectedObject = new AdvancedProperties(connectorConfiguration);
			// The result of an earlier test is hidden until a new one arrives.
			statusLinkLabel.Visible = false;
			testLogString = "";
		}

		/// <summary>
		/// Shows the result of the port test that TestButtonClick asked for.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// Only replies to the port test are handled; any other message is ignored.
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "ConnectorTestCommand")
			{
				string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");

				testLogString = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
				statusLinkLabel.Text = commandResultText;
				// An empty link area keeps the plain result text from being clickable.
				statusLinkLabel.LinkArea = new LinkArea(0, 0);
				if (testLogString != "")
				{
					statusLinkLabel.Text += " (show log)";
					// The link covers only the appended words. For a result text of 17 characters,
					// the label reads the text, a space and "(show log)"; the link starts at 18,
					// just past the space, and spans 10 characters.
					statusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 1, "(show log)".Length);
				}
				// A missing CommandResult reads as -1, so only an explicit 0 shows green; anything
				// else shows red.
				statusLinkLabel.ForeColor = ThreadBase.GetHashtableValue(message, "CommandResult", -1L) == 0 ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkRed;
				statusLinkLabel.Visible = true;
			}
		}

		private void TestButtonClick(object sender, EventArgs e)
		{
			// Tests the port currently in the grid, even if it has not been saved. PluginHost must
			// be set before the button is used.
			pluginHost.PostMessageToHost(SmppConnectorWizardPages.MakeTestCommand(connectorConfiguration.port, "SetupDialog"));
		}

		private void StatusLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Shows the stored test log in a modal window; the file name is the default offered
			// when saving the log.
			LogForm logForm = new LogForm();
			logForm.Text = "SMPP server port test result";
			logForm.LogText = testLogString;
			logForm.SaveDialogFileName = "SmppConnector.log";
			logForm.ShowDialog();
		}

		/// <summary>
		/// Builds the grid, the test button and the status label. The grid stretches with the page,
		/// while the button and label stay at the bottom. Any property change hides the status
		/// label, because the shown result no longer matches the settings.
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
			this.testButton.Text = "Test port";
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
			// SmppConnectorDialogPages
			//
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.testButton);
			this.Controls.Add(this.statusLinkLabel);
			this.Name = "SmppConnectorDialogPages";
			this.Size = new System.Drawing.Size(440, 376);
			this.ResumeLayout(false);
		}
	}
}
