/*
 * A WinForms settings page for an SMS PRO gateway plugin that converts an XML configuration string
 * to form controls and a property-grid object, and back again. Setting Configuration parses the
 * XML through PluginData and fills the controls. Reading it writes the controls back into the same
 * GatewayInfo instance and serializes that instance. The Test and Update buttons post a
 * GatewayTestCommand hashtable through PluginHost, so PluginHost must be assigned before either
 * button is clicked. The reply reaches PostMessageToUserInterface, which shows a status icon and
 * text, keeps the log for the link, and fills the SIM card list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace SmsProGateway
{
    public class SmsProGatewayDialogPages : UserControl
    {
        /// <summary>
        /// Stays null until the PluginHost property is assigned; both button handlers call
        /// PostMessageToHost on it without a check.
        /// </summary>
        private WeldadorMessageServer.IPluginHost pluginHost = null;

        private IContainer components = null;
        private Button updateButton;
        private TabPage tabPage1;
        private Label label1;
        private RadioButton routeAllRadioButton;
        private RadioButton routeSIMCardRadioButton;
        private ComboBox routeSIMCardComboBox;
        private TextBox userNameTextBox;
        private Label label4;
        private Label label3;
        private TextBox passwordTextBox;
        private TextBox hostTextBox;
        private NumericUpDown portNumericUpDown;
        private Label apiIdLabel;
        private Label userNameLabel;
        private LinkLabel SmppStatusLinkLabel;
        private Button SmppTestConnectionButton;
        private PictureBox SmppStatusPictureBox;
        private GroupBox groupBox11;
        private ImageList statusImageList;
        private Weldador.FilteredPropertyGrid advancedPropertyGrid;
        private TabPage tabPage3;
        private TabPage tabPage2;
        private TabControl tabControl;

        /// <summary>
        /// Log text from the most recent test reply. It is filled by PostMessageToUserInterface,
        /// shown by the status link, and cleared by SmppTextChanged.
        /// </summary>
        private string SmppLogString = "";

        [Obfuscation(Exclude = true)]
        public enum ServerCharacterSet : int
        {
            Default = 0,
            IA5 = 1,
            ISO_8859_1 = 2,
        }

        /// <summary>
        /// The object displayed in the Advanced tab's property grid. Loaded values and grid edits
        /// both go through these setters, so the clamping and normalizing rules apply to both.
        /// </summary>
        private class AdvancedProperties
        {
            /// <summary>
            /// Defaults here hold until SetConfiguration overwrites them, for example a validity
            /// period of "4" and at most 3 message parts.
            /// </summary>
            private long maximumBatchSize = 1;
            private string numberTemplate = "";
            private List<string> numberWhiteList = new List<string>();
            private bool logCommunicationToFile = false;
            private string quietHours = "";
            private bool enableHttpCallbacks = true;

            private int maxMessageParts = 3;
            private PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;
            private bool deliveryConfirmation = false;
            private string validityPeriod = "4";
            private string additionalMessageParameters = "";

            /// <summary>
            /// The grid sorts names alphabetically, and a name with more leading tab characters
            /// sorts earlier. The tab counts, five down to none, therefore keep the General
            /// properties in the order they are declared.
            /// </summary>
            [Category("General")]
            [DisplayName("\t\t\t\t\tLogCommunicationToFile")]
            [Description("Log all connector communication to a text file.")]
            public bool LogCommunicationToFile
            {
                get { return logCommunicationToFile; }
                set { logCommunicationToFile = value; }
            }

            [Category("General")]
            [DisplayName("\t\t\t\tMaximumBatchSize")]
            [Description("Maximum batch size.")]
            public long MaximumBatchSize
            {
                get { return maximumBatchSize; }
                // Values below 1 are stored as 1, so 0 or -5 both become 1; there is no upper
                // limit.
                set
                {
                    maximumBatchSize = value;
                    if (maximumBatchSize < 1)
                    {
                        maximumBatchSize = 1;
                    }
                }
            }

            [Category("General")]
            [DisplayName("\t\t\tNumberTemplate")]
            [Description("Number template used to translate the number format.")]
            public string NumberTemplate
            {
                get { return numberTemplate; }
                set { numberTemplate = value; }
            }

            [Category("General")]
            [DisplayName("\t\tNumberWhiteList")]
            [Description("List of allowed mobile numbers for received SMS messages (wildcards allowed), messages from other numbers are blocked. \r\nLeave empty to allow received SMS messages from all numbers.")]
            [Editor(typeof(Weldador.StringCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public List<string> NumberWhiteList
            {
                get { return numberWhiteList; }
                set { numberWhiteList = value; }
            }

            [Category("General")]
            [DisplayName("\tQuietHours")]
            [Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59.")]
            public string QuietHours
            {
                get { return quietHours; }
                // Each assignment is replaced by the result of NormalizeQuietHourList, so the
                // getter returns the normalized list rather than the raw input.
                set
                {
                    quietHours = Weldador.PluginThread.NormalizeQuietHourList(value);
                }
            }

            [Category("General")]
            [DisplayName("EnableHTTPCallbacks")]
            [Description("Enable or disable HTTP callbacks for this gateway.")]
            public bool EnableHTTPCallbacks
            {
                get
                {
                    return enableHttpCallbacks;
                }
                set
                {
                    enableHttpCallbacks = value;
                }
            }



            /// <summary>
            /// No DisplayName is set here or in the SMS category, so these properties sort by their
            /// plain names.
            /// </summary>
            [Category("SMS PRO Gateway")]
            [Description("List of additional API message parameters, separated by semicolons. See the manual for the exact parameter format.")]
            public string AdditionalMessageParameters
            {
                get { return additionalMessageParameters; }
                set { additionalMessageParameters = value; }
            }

            [Category("SMS")]
            [Description("Maximum number of message parts for long messages.")]
            public int MaxMessageParts
            {
                get { return maxMessageParts; }
                // Any value below 1 is stored as 1; larger values are kept as given.
                set
                {
                    maxMessageParts = value;
                    if (maxMessageParts < 1) maxMessageParts = 1;
                }
            }

            [Category("SMS")]
            [Description("Default message type for short messages")]
            public PluginData.MessageTypeOptions MessageType
            {
                get { return messageType; }
                set { messageType = value; }
            }

            [Category("SMS")]
            [Description("Request a delivery status update when the message is delivered on the mobile phone.")]
            public bool DeliveryConfirmation
            {
                get { return deliveryConfirmation; }
                set { deliveryConfirmation = value; }
            }

            [Category("SMS")]
            [Description("Validity period of the messages in number of days (1-30) or hexadecimal SMS PDU format (0x00-0xFF).\r\n(0x00 = 5 minutes, 0xFF = 441 days)")]
            public string ValidityPeriod
            {
                get { return validityPeriod; }
                // Two input forms are accepted. A four-character string starting with "0x" (in
                // either case) must have two valid hex digits and is stored exactly as typed. Any
                // other string must parse as a decimal byte and is clamped to 1..30. If neither
                // form parses, "4" is stored.
                set
                {
                    bool ok = false;
                    if (value.Length == 4 && value.ToLowerInvariant().StartsWith("0x"))
                    {
                        try
                        {
                            // The parsed byte is discarded; this call only checks that the two
                            // characters after "0x" are valid hexadecimal.
                            Convert.ToByte(value.Substring(2), 16);
                            ok = true;
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // Strings whose numbers do not fit in a byte, such as "300", or that
                            // are not numbers, such as "0x1" with only three characters, throw
                            // here and end up as "4".
                            byte val = Convert.ToByte(value, 10);
                            if (val < 1)
                            {
                                val = 1;
                            }
                            if (val > 30)
                            {
                                val = 30;
                            }
                            // Writes the clamped value back in canonical form: "0" becomes "1",
                            // "45" becomes "30", and "07" becomes "7".
                            value = val.ToString();
                            ok = true;
                        }
                        catch
                        {
                        }
                    }
                    if (ok)
                    {
                        validityPeriod = value;
                    }
                    else
                    {
                        validityPeriod = "4";
                    }
                }
            }
        }

        /// <summary>
        /// This instance is set as the grid's SelectedObject in the constructor, so grid edits
        /// change it directly.
        /// </summary>
        private AdvancedProperties advancedProperties = new AdvancedProperties();
        /// <summary>
        /// Replaced on each SetConfiguration and then updated in place by GetConfiguration, so any
        /// GatewayInfo fields this page does not edit keep the values they were loaded with.
        /// </summary>
        private PluginData.GatewayInfo gatewayConfiguration = new PluginData.GatewayInfo();

        /// <summary>
        /// InitializeComponent must run first because it creates the grid. The code then climbs two
        /// parents from the grid's selected item to reach the root and selects the first item in
        /// the first category, so the grid opens with an entry highlighted.
        /// </summary>
        public SmsProGatewayDialogPages()
        {
            InitializeComponent();

            advancedPropertyGrid.LineColor = SystemColors.InactiveBorder;
            advancedPropertyGrid.SelectedObject = advancedProperties;
            GridItem gridItem = advancedPropertyGrid.SelectedGridItem;
            GridItem rootGridItem = gridItem.Parent.Parent;
            rootGridItem.GridItems[0].GridItems[0].Select();
        }

        /// <summary>
        /// Both directions work on an XML string; the getter rebuilds it from the current state of
        /// the controls.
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

        public WeldadorMessageServer.IPluginHost PluginHost
        {
            get
            {
                return pluginHost;
            }
            set
            {
                pluginHost = value;
            }
        }

        /// <summary>
        /// Fills every control and advanced property from the parsed configuration and hides any
        /// earlier test status.
        /// </summary>
        private void SetConfiguration(string configuration)
        {
            gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);
            hostTextBox.Text = gatewayConfiguration.host;
            portNumericUpDown.Value = gatewayConfiguration.port;
            userNameTextBox.Text = gatewayConfiguration.userName;
            passwordTextBox.Text = gatewayConfiguration.password;
            if (gatewayConfiguration.routingOption == PluginData.RoutingOption.SIMCard)
            {
                routeSIMCardRadioButton.Checked = true;
            }
            else
            {
                routeAllRadioButton.Checked = true;
            }
            // The saved SIM selection is restored even when routing is set to all cards, so it is
            // still there if the user switches to SIM routing.
            routeSIMCardComboBox.Text = gatewayConfiguration.routingSIMCard;
            // Called directly because setting Checked to a value it already has does not raise
            // CheckedChanged. Without this call, the combo box's enabled state could disagree with
            // the loaded option.
            RoutingCheckedChanged(this, new EventArgs());
            advancedProperties.LogCommunicationToFile = gatewayConfiguration.logCommunicationToFile;
            advancedProperties.MaximumBatchSize = gatewayConfiguration.maximumBatchSize;
            advancedProperties.NumberTemplate = gatewayConfiguration.numberTemplate;
            // Entries are appended to the existing list, not copied over it.
            foreach (string name in gatewayConfiguration.numberWhiteList)
            {
                advancedProperties.NumberWhiteList.Add(name);
            }
            advancedProperties.QuietHours = gatewayConfiguration.quietHours;
            advancedProperties.EnableHTTPCallbacks = gatewayConfiguration.enableHttpCallBacks;
            advancedProperties.MaxMessageParts = gatewayConfiguration.maxMessageParts;
            advancedProperties.MessageType = gatewayConfiguration.messageType;
            advancedProperties.DeliveryConfirmation = gatewayConfiguration.deliveryConfirmation;
            // Goes through the validating setter, so an unreadable stored value is loaded as "4".
            advancedProperties.ValidityPeriod = gatewayConfiguration.validityPeriod;
            advancedProperties.AdditionalMessageParameters = gatewayConfiguration.additionalMessageParameters;
            // Loaded settings have not been tested, so no result is shown.
            SmppStatusLinkLabel.Visible = false;
            SmppStatusPictureBox.Visible = false;
        }

        /// <summary>
        /// Copies the controls back onto gatewayConfiguration and returns the serialized XML.
        /// </summary>
        private string GetConfiguration()
        {
            gatewayConfiguration.host = hostTextBox.Text;
            gatewayConfiguration.port = (long)portNumericUpDown.Value;
            gatewayConfiguration.userName = userNameTextBox.Text;
            gatewayConfiguration.password = passwordTextBox.Text;
            if (routeSIMCardRadioButton.Checked)
            {
                gatewayConfiguration.routingOption = PluginData.RoutingOption.SIMCard;
            }
            else
            {
                gatewayConfiguration.routingOption = PluginData.RoutingOption.All;
            }
            // Blank or whitespace-only SIM text forces the All option even when the SIM radio
            // button is checked, so SIM routing is never saved with no SIM card.
            if (routeSIMCardComboBox.Text.Trim() == "")
            {
                gatewayConfiguration.routingOption = PluginData.RoutingOption.All;
            }
            gatewayConfiguration.routingSIMCard = routeSIMCardComboBox.Text.Trim();
            gatewayConfiguration.logCommunicationToFile = advancedProperties.LogCommunicationToFile;
            gatewayConfiguration.maximumBatchSize = advancedProperties.MaximumBatchSize;
            gatewayConfiguration.numberTemplate = advancedProperties.NumberTemplate;
            // The list is copied into a new array of the same length. An empty list produces a
            // zero-length array, which the grid description says means every number is allowed.
            gatewayConfiguration.numberWhiteList = new string[advancedProperties.NumberWhiteList.Count];
            for (int n = 0; n < advancedProperties.NumberWhiteList.Count; n++)
            {
                gatewayConfiguration.numberWhiteList[n] = advancedProperties.NumberWhiteList[n];
            }
            gatewayConfiguration.quietHours = advancedProperties.QuietHours;
            gatewayConfiguration.enableHttpCallBacks = advancedProperties.EnableHTTPCallbacks;
            gatewayConfiguration.maxMessageParts = advancedProperties.MaxMessageParts;
            gatewayConfiguration.messageType = advancedProperties.MessageType;
            gatewayConfiguration.deliveryConfirmation = advancedProperties.DeliveryConfirmation;
            gatewayConfiguration.validityPeriod = advancedProperties.ValidityPeriod;
            gatewayConfiguration.additionalMessageParameters = advancedProperties.AdditionalMessageParameters;
            return PluginData.SetGatewayInfoToXml(gatewayConfiguration);
        }

        /// <summary>
        /// Handles messages from the host according to their Command value; any other command is
        /// ignored.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            // A missing Command key yields "", which matches neither branch.
            string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");

            if (command == "Setup")
            {
                // If the key is absent the default is true, so the property is only hidden when
                // the host explicitly sends false.
                if (!Weldador.ThreadBase.GetHashtableValue(message, "HTTPCallbacksEnabled", true))
                {
                    advancedPropertyGrid.HiddenProperties = new string[] { "EnableHTTPCallbacks" };
                }
            }
            else if (command == "GatewayTestCommand")
            {
                // A missing result defaults to -1, and only 0 counts as success below.
                long commandResult = Weldador.ThreadBase.GetHashtableValue(message, "CommandResult", -1L);
                string commandResultText = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultText", "");
                string commandResultLog = Weldador.ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
                SmppStatusLinkLabel.Text = commandResultText;
                // A zero-length link area means no part of the text is clickable unless a log
                // follows.
                SmppStatusLinkLabel.LinkArea = new LinkArea(0, 0);
                if (commandResultLog != "")
                {
                    SmppStatusLinkLabel.Text += "\r\n\r\n(show log)";
                    // The link starts after the result text and the four characters of "\r\n\r\n".
                    // For example, a result text of "OK" puts the link at offset 6 with length 10,
                    // which covers "(show log)".
                    SmppStatusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 4, "(show log)".Length);
                }

                if (commandResult == 0)
                {
                    // Image 0 is the check icon and image 1 is the remove icon, in the order the
                    // designer loads them from resources.
                    SmppStatusPictureBox.Image = statusImageList.Images[0];

                    //
                    // Route the list of SIM cards in the configuration window...
                    //
                    try
                    {
                        string[] simGroupList = Weldador.ThreadBase.GetHashtableValue(message, "SIMGroupList", "").Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

                        // Existing items are removed before the card list from this reply is
                        // added.
                        routeSIMCardComboBox.Items.Clear();

                        string commandResultSimCardList = Weldador.ThreadBase.GetHashtableValue(message, "SIMCardList", "");

                        //
                        // Add list of SIM cards...
                        //
                        string[] simCardList = commandResultSimCardList.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        // The combo box is only filled when the reply lists at least one
                        // tab-separated card.
                        if (simCardList.Length > 0)
                        {
                            string allSIMCards = "";
                            foreach (string simCard in simCardList)
                            {
                                // Each card is wrapped in angle brackets. A last item joins them
                                // all with semicolons, so cards A and B give "<A>", "<B>" and
                                // "<A>;<B>".
                                routeSIMCardComboBox.Items.Add("<" + simCard + ">");

                                if (allSIMCards.Length > 0)
                                {
                                    allSIMCards += ";";
                                }
                                allSIMCards += "<" + simCard + ">";
                            }

                            if (allSIMCards.Length > 0)
                            {
                                routeSIMCardComboBox.Items.Add(allSIMCards);
                            }

                            // The first card is only preselected when nothing is entered yet, so
                            // an existing selection is kept.
                            if (routeSIMCardComboBox.Text == "")
                            {
                                routeSIMCardComboBox.SelectedIndex = 0;
                            }
                        }
                    }
                    catch
                    {
                        //
                        // Error while getting SIM groups or SIM cards...
                        //
                    }
                }
                else
                {
                    // Any non-zero result, including the -1 default, shows the failure icon and
                    // leaves the SIM list unchanged.
                    SmppStatusPictureBox.Image = statusImageList.Images[1];
                }

                SmppStatusPictureBox.Visible = true;
                SmppStatusLinkLabel.Visible = true;
                // Saved so SmppStatusLinkLabelLinkClicked can show it later.
                SmppLogString = commandResultLog;
            }
        }

        /// <summary>
        /// Opens a modal log window with the log from the last test reply and offers a default file
        /// name for saving it.
        /// </summary>
        private void SmppStatusLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Weldador.LogForm logForm = new Weldador.LogForm();
            logForm.Text = "Hypermedia SMS PRO Gateway test result";
            logForm.LogText = SmppLogString;
            logForm.SaveDialogFileName = "HypermediaSmsProGateway.log";
            logForm.ShowDialog();
        }

        /// <summary>
        /// Sends the entered host, port and credentials to the message server as a TestSmppAccount
        /// request. The result comes back through PostMessageToUserInterface under the same
        /// GatewayTestCommand name.
        /// </summary>
        private void SmppTestConnectionButtonClick(object sender, EventArgs e)
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("Destination", "MessageServer");
            hashtable.Add("Command", "GatewayTestCommand");
            hashtable.Add("CommandTitle", "Testing SMS PRO Gateway...");
            hashtable.Add("CommandSource", "SetupDialog");
            hashtable.Add("PluginName", "SmsProGateway");
            hashtable.Add("PluginType", "Gateway");
            hashtable.Add("GatewayTestCommand", "TestSmppAccount");
            // The port is appended after a colon, so host "h" with port 63333 gives "h:63333".
            hashtable.Add("ConnectionString", hostTextBox.Text + ":" + portNumericUpDown.Value.ToString());
            hashtable.Add("UserName", userNameTextBox.Text);
            hashtable.Add("Password", passwordTextBox.Text);
            pluginHost.PostMessageToHost(hashtable);
        }

        /// <summary>
        /// Hooked to the advanced grid's PropertyValueChanged event; it hides a test result that
        /// may no longer match the settings.
        /// </summary>
        private void SmppTextChanged(object sender, EventArgs e)
        {
            SmppStatusLinkLabel.Visible = false;
            SmppStatusPictureBox.Visible = false;
            SmppLogString = "";
        }

        /// <summary>
        /// Enables the SIM combo box only for SIM routing; if neither radio button is checked,
        /// nothing changes.
        /// </summary>
        private void RoutingCheckedChanged(object sender, EventArgs e)
        {
            if (routeAllRadioButton.Checked)
            {
                routeSIMCardComboBox.Enabled = false;
            }
            else if (routeSIMCardRadioButton.Checked)
            {
                routeSIMCardComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Sends the same TestSmppAccount request as the Test button, with only a different title.
        /// The SIM list is refreshed when a successful reply arrives.
        /// </summary>
        private void UpdateButtonClick(object sender, EventArgs e)
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("Destination", "MessageServer");
            hashtable.Add("Command", "GatewayTestCommand");
            hashtable.Add("CommandTitle", "Get available SIM cards...");
            hashtable.Add("CommandSource", "SetupDialog");
            hashtable.Add("PluginName", "SmsProGateway");
            hashtable.Add("PluginType", "Gateway");
            hashtable.Add("GatewayTestCommand", "TestSmppAccount");
            hashtable.Add("ConnectionString", hostTextBox.Text + ":" + portNumericUpDown.Value.ToString());
            hashtable.Add("UserName", userNameTextBox.Text);
            hashtable.Add("Password", passwordTextBox.Text);
            pluginHost.PostMessageToHost(hashtable);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tabs: connection settings with the test panel, SIM card routing, and the
        /// advanced grid. The port is limited to 1 through 1000000 and defaults to 63333. Both
        /// radio buttons share RoutingCheckedChanged, and the status images are loaded from
        /// resources into indexes 0 and 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SmsProGatewayDialogPages));
            this.tabControl = new TabControl();
            this.tabPage2 = new TabPage();
            this.label4 = new Label();
            this.label3 = new Label();
            this.apiIdLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.hostTextBox = new TextBox();
            this.userNameTextBox = new TextBox();
            this.userNameLabel = new Label();
            this.portNumericUpDown = new NumericUpDown();
            this.groupBox11 = new GroupBox();
            this.SmppStatusPictureBox = new PictureBox();
            this.SmppTestConnectionButton = new Button();
            this.SmppStatusLinkLabel = new LinkLabel();
            this.tabPage1 = new TabPage();
            this.updateButton = new Button();
            this.label1 = new Label();
            this.routeSIMCardComboBox = new ComboBox();
            this.routeSIMCardRadioButton = new RadioButton();
            this.routeAllRadioButton = new RadioButton();
            this.tabPage3 = new TabPage();
            this.advancedPropertyGrid = new Weldador.FilteredPropertyGrid();
            this.statusImageList = new ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((ISupportInitialize)(this.portNumericUpDown)).BeginInit();
            this.groupBox11.SuspendLayout();
            ((ISupportInitialize)(this.SmppStatusPictureBox)).BeginInit();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControl
            //
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(495, 343);
            this.tabControl.TabIndex = 0;
            //
            // tabPage2
            //
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.apiIdLabel);
            this.tabPage2.Controls.Add(this.passwordTextBox);
            this.tabPage2.Controls.Add(this.hostTextBox);
            this.tabPage2.Controls.Add(this.userNameTextBox);
            this.tabPage2.Controls.Add(this.userNameLabel);
            this.tabPage2.Controls.Add(this.portNumericUpDown);
            this.tabPage2.Controls.Add(this.groupBox11);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(487, 317);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "SMS PRO Gateway";
            this.tabPage2.UseVisualStyleBackColor = true;
            //
            // label4
            //
            this.label4.Location = new Point(12, 68);
            this.label4.Name = "label4";
            this.label4.Size = new Size(124, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = "&Client ID:";
            //
            // label3
            //
            this.label3.Location = new Point(12, 94);
            this.label3.Name = "label3";
            this.label3.Size = new Size(66, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "&Password:";
            //
            // apiIdLabel
            //
            this.apiIdLabel.ImeMode = ImeMode.NoControl;
            this.apiIdLabel.Location = new Point(12, 14);
            this.apiIdLabel.Name = "apiIdLabel";
            this.apiIdLabel.Size = new Size(98, 16);
            this.apiIdLabel.TabIndex = 0;
            this.apiIdLabel.Text = "&Host or IP number:";
            //
            // passwordTextBox
            //
            this.passwordTextBox.Location = new Point(142, 91);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(134, 20);
            this.passwordTextBox.TabIndex = 7;
            //
            // hostTextBox
            //
            this.hostTextBox.Location = new Point(142, 10);
            this.hostTextBox.Name = "hostTextBox";
            this.hostTextBox.Size = new Size(134, 20);
            this.hostTextBox.TabIndex = 1;
            //
            // userNameTextBox
            //
            this.userNameTextBox.Location = new Point(142, 65);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new Size(134, 20);
            this.userNameTextBox.TabIndex = 5;
            //
            // userNameLabel
            //
            this.userNameLabel.ImeMode = ImeMode.NoControl;
            this.userNameLabel.Location = new Point(12, 41);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new Size(98, 16);
            this.userNameLabel.TabIndex = 2;
            this.userNameLabel.Text = "Server &port:";
            //
            // portNumericUpDown
            //
            this.portNumericUpDown.Location = new Point(142, 39);
            this.portNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.portNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.portNumericUpDown.Name = "portNumericUpDown";
            this.portNumericUpDown.Size = new Size(78, 20);
            this.portNumericUpDown.TabIndex = 3;
            this.portNumericUpDown.Value = new decimal(new int[] { 63333, 0, 0, 0 });
            //
            // groupBox11
            //
            this.groupBox11.Controls.Add(this.SmppStatusPictureBox);
            this.groupBox11.Controls.Add(this.SmppTestConnectionButton);
            this.groupBox11.Controls.Add(this.SmppStatusLinkLabel);
            this.groupBox11.Location = new Point(340, 10);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new Size(141, 270);
            this.groupBox11.TabIndex = 9;
            this.groupBox11.TabStop = false;
            //
            // SmppStatusPictureBox
            //
            this.SmppStatusPictureBox.ImeMode = ImeMode.NoControl;
            this.SmppStatusPictureBox.Location = new Point(112, 13);
            this.SmppStatusPictureBox.Name = "SmppStatusPictureBox";
            this.SmppStatusPictureBox.Size = new Size(24, 24);
            this.SmppStatusPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.SmppStatusPictureBox.TabIndex = 24;
            this.SmppStatusPictureBox.TabStop = false;
            //
            // SmppTestConnectionButton
            //
            this.SmppTestConnectionButton.ImeMode = ImeMode.NoControl;
            this.SmppTestConnectionButton.Location = new Point(6, 13);
            this.SmppTestConnectionButton.Name = "SmppTestConnectionButton";
            this.SmppTestConnectionButton.Size = new Size(75, 23);
            this.SmppTestConnectionButton.TabIndex = 0;
            this.SmppTestConnectionButton.Text = "&Test";
            this.SmppTestConnectionButton.UseVisualStyleBackColor = true;
            this.SmppTestConnectionButton.Click += new EventHandler(this.SmppTestConnectionButtonClick);
            //
            // SmppStatusLinkLabel
            //
            this.SmppStatusLinkLabel.ImeMode = ImeMode.NoControl;
            this.SmppStatusLinkLabel.Location = new Point(6, 40);
            this.SmppStatusLinkLabel.Name = "SmppStatusLinkLabel";
            this.SmppStatusLinkLabel.Size = new Size(130, 226);
            this.SmppStatusLinkLabel.TabIndex = 1;
            this.SmppStatusLinkLabel.TabStop = true;
            this.SmppStatusLinkLabel.Text = "View log";
            this.SmppStatusLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.SmppStatusLinkLabelLinkClicked);
            //
            // tabPage1
            //
            this.tabPage1.Controls.Add(this.updateButton);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.routeSIMCardComboBox);
            this.tabPage1.Controls.Add(this.routeSIMCardRadioButton);
            this.tabPage1.Controls.Add(this.routeAllRadioButton);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(487, 317);
            this.tabPage1.TabIndex = 3;
            this.tabPage1.Text = "SIM card routing";
            this.tabPage1.UseVisualStyleBackColor = true;
            //
            // updateButton
            //
            this.updateButton.Location = new Point(427, 41);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new Size(54, 26);
            this.updateButton.TabIndex = 10;
            this.updateButton.Text = "Update";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new EventHandler(this.UpdateButtonClick);
            //
            // label1
            //
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = SystemColors.ControlDarkDark;
            this.label1.Location = new Point(15, 73);
            this.label1.Name = "label1";
            this.label1.Size = new Size(466, 16);
            this.label1.TabIndex = 9;
            this.label1.Text = "Click the Update button to update the available SIM cards.";
            //
            // routeSIMCardComboBox
            //
            this.routeSIMCardComboBox.FormattingEnabled = true;
            this.routeSIMCardComboBox.Location = new Point(123, 45);
            this.routeSIMCardComboBox.Name = "routeSIMCardComboBox";
            this.routeSIMCardComboBox.Size = new Size(298, 21);
            this.routeSIMCardComboBox.TabIndex = 8;
            //
            // routeSIMCardRadioButton
            //
            this.routeSIMCardRadioButton.Location = new Point(15, 42);
            this.routeSIMCardRadioButton.Name = "routeSIMCardRadioButton";
            this.routeSIMCardRadioButton.Size = new Size(118, 24);
            this.routeSIMCardRadioButton.TabIndex = 7;
            this.routeSIMCardRadioButton.Text = "Use &SIM card(s):";
            this.routeSIMCardRadioButton.UseVisualStyleBackColor = true;
            this.routeSIMCardRadioButton.CheckedChanged += new EventHandler(this.RoutingCheckedChanged);
            //
            // routeAllRadioButton
            //
            this.routeAllRadioButton.Checked = true;
            this.routeAllRadioButton.Location = new Point(15, 15);
            this.routeAllRadioButton.Name = "routeAllRadioButton";
            this.routeAllRadioButton.Size = new Size(268, 24);
            this.routeAllRadioButton.TabIndex = 6;
            this.routeAllRadioButton.TabStop = true;
            this.routeAllRadioButton.Text = "Use &all SIM cards in the SMS PRO Gateway";
            this.routeAllRadioButton.UseVisualStyleBackColor = true;
            this.routeAllRadioButton.CheckedChanged += new EventHandler(this.RoutingCheckedChanged);
            //
            // tabPage3
            //
            this.tabPage3.Controls.Add(this.advancedPropertyGrid);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new Size(487, 317);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            //
            // advancedPropertyGrid
            //
            this.advancedPropertyGrid.Dock = DockStyle.Fill;
            this.advancedPropertyGrid.Location = new Point(3, 3);
            this.advancedPropertyGrid.Name = "advancedPropertyGrid";
            this.advancedPropertyGrid.Size = new Size(481, 311);
            this.advancedPropertyGrid.TabIndex = 1;
            this.advancedPropertyGrid.ToolbarVisible = false;
            this.advancedPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.SmppTextChanged);
            //
            // statusImageList
            //
            this.statusImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
            this.statusImageList.TransparentColor = Color.Transparent;
            this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
            this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
            //
            // SmsProGatewayDialogPages
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "SmsProGatewayDialogPages";
            this.Size = new Size(495, 343);
            this.tabControl.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((ISupportInitialize)(this.portNumericUpDown)).EndInit();
            this.groupBox11.ResumeLayout(false);
            ((ISupportInitialize)(this.SmppStatusPictureBox)).EndInit();
            this.tabPage1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
