/*
 * Lets a user edit one protocol connector's settings (ESPA, SNPP, TAP or UCP over a serial port, a
 * TCP/IP client or a TCP/IP server) and converts those settings to and from an XML string. Setting
 * Configuration parses the XML into a PluginData.ConnectorInfo, shows only the group boxes and
 * property-grid categories that fit its protocol and connection type, and copies each value into a
 * control or into an AdvancedProperties object shown in a property grid. Reading Configuration
 * copies the controls and grid values back into that same ConnectorInfo and serializes it again.
 * The host talks to the control through PostMessageToUserInterface, which fills the user-list
 * choices and returns test results. The test button sends a request back to the host through
 * PluginHost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Weldador;
using Weldador.SerialPort;
using WeldadorMessageServer;


namespace ProtocolConnector
{
    /// <summary>
    /// The user control is split into two tabs. The first tab holds group boxes that overlap on
    /// purpose: two protocol boxes share one position, and three connection boxes share another.
    /// SetConfiguration shows one box of each kind. The second tab is a FilteredPropertyGrid bound
    /// to an AdvancedProperties instance.
    /// </summary>
    public class ProtocolConnectorDialogPages : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Host used by TestButtonClick to post the test request. It must be assigned through
        /// PluginHost before the test button is clicked.
        /// </summary>
        private WeldadorMessageServer.IPluginHost pluginHost = null;
        /// <summary>
        /// The property grid edits this object directly. SetConfiguration copies stored values into
        /// it and GetConfiguration copies them back out, so the grid never touches
        /// connectorConfiguration.
        /// </summary>
        private AdvancedProperties advancedProperties = new AdvancedProperties();

        /// <summary>
        /// Replaced on every SetConfiguration and updated in place by GetConfiguration. Fields the
        /// dialog cannot edit, such as protocolType and connectionType, keep the values loaded from
        /// the XML. Those fields decide which controls are read back.
        /// </summary>
        private PluginData.ConnectorInfo connectorConfiguration = new PluginData.ConnectorInfo();

        /// <summary>
        /// Text shown by TestResultLinkLabelLinkClicked in the log window.
        /// </summary>
        private string commandResultLog = "";
        /// <summary>
        /// Taken from the host's "Setup" message and sent back with each test request, so the host
        /// can tell which connector the test is for.
        /// </summary>
        private string connectorId = "";

        /// <summary>
        /// Designer container that owns the image list. Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList statusImageList;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.GroupBox protocolEspaGroupBox;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox espaNumberTextBox;
        private System.Windows.Forms.TextBox espaMessageTextBox;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckBox espaInactivityCheckBox;
        private System.Windows.Forms.GroupBox connectionSerialPortGroupBox;
        private System.Windows.Forms.ComboBox serialConnectionHandlerComboBox;
        private System.Windows.Forms.Label serialConnectionHandlerLabel;
        private System.Windows.Forms.ComboBox serialFlowControlComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox serialParityComboBox;
        private System.Windows.Forms.ComboBox serialStopBitsComboBox;
        private System.Windows.Forms.ComboBox serialDataBitsComboBox;
        private System.Windows.Forms.ComboBox serialBaudrateComboBox;
        private System.Windows.Forms.ComboBox serialComPortComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox connectionIPServerGroupBox;
        private System.Windows.Forms.ComboBox ipServerConnectionHandlerComboBox;
        private System.Windows.Forms.Label ipServerConnectionHandlerLabel;
        private System.Windows.Forms.NumericUpDown ipServerPortNumericUpDown;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox protocolGenericGroupBox;
        private System.Windows.Forms.ComboBox genericUserListWebConnectorComboBox;
        private System.Windows.Forms.RadioButton genericUserListWebConnectorRadioButton;
        private System.Windows.Forms.RadioButton genericUserListAnonymousRadioButton;
        private System.Windows.Forms.GroupBox connectionIPClientGroupBox;
        private System.Windows.Forms.ComboBox ipClientConnectionHandlerComboBox;
        private System.Windows.Forms.Label ipClientConnectionHandlerLabel;
        private System.Windows.Forms.NumericUpDown ipClientPortNumericUpDown;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox ipClientHostTextBox;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.RadioButton genericUserHttpCallbackRadioButton;
        private FilteredPropertyGrid advancedPropertyGrid;


        /// <summary>
        /// Builds the controls, fills the fixed serial choices and sets default selections, then
        /// lists the COM ports. Last, it binds the advanced properties to the grid and moves the
        /// grid's selection to the first property.
        /// </summary>
        public ProtocolConnectorDialogPages()
        {
            InitializeComponent();
            advancedPropertyGrid.LineColor = SystemColors.InactiveBorder;


            // build parameter lists
            this.serialBaudrateComboBox.Items.Add("300");
            this.serialBaudrateComboBox.Items.Add("1200");
            this.serialBaudrateComboBox.Items.Add("2400");
            this.serialBaudrateComboBox.Items.Add("4800");
            this.serialBaudrateComboBox.Items.Add("9600");
            this.serialBaudrateComboBox.Items.Add("19200");
            this.serialBaudrateComboBox.Items.Add("38400");
            this.serialBaudrateComboBox.Items.Add("57600");
            this.serialBaudrateComboBox.Items.Add("115200");
            this.serialBaudrateComboBox.Items.Add("230400");
            this.serialBaudrateComboBox.Items.Add("460800");
            this.serialBaudrateComboBox.Items.Add("921600");

            this.serialDataBitsComboBox.Items.Add("7");
            this.serialDataBitsComboBox.Items.Add("8");

            // The stop-bit items are listed in index order 0, 1, 2, so the index equals the item
            // text. SetConfiguration selects these items by index, while GetConfiguration writes
            // out the text.
            this.serialStopBitsComboBox.Items.Add("0");
            this.serialStopBitsComboBox.Items.Add("1");
            this.serialStopBitsComboBox.Items.Add("2");

            // The item order must match the codes used in the connection string: index 0 is "n", 1
            // is "o" and 2 is "e". Both SetConfiguration and GetConfiguration translate by index.
            this.serialParityComboBox.Items.Add("None");
            this.serialParityComboBox.Items.Add("Odd");
            this.serialParityComboBox.Items.Add("Even");

            // Index order maps to the flow-control codes "n", "r", "x" and "rx", used as 0 to 3
            // when the serial string is parsed and built.
            this.serialFlowControlComboBox.Items.Add("None");
            this.serialFlowControlComboBox.Items.Add("RTS/CTS");
            this.serialFlowControlComboBox.Items.Add("XON/XOFF");
            this.serialFlowControlComboBox.Items.Add("Both");

            serialBaudrateComboBox.SelectedIndex = 3;  // 4800
            serialDataBitsComboBox.SelectedIndex = 1;  // 8
            serialStopBitsComboBox.SelectedIndex = 1;  // 1
            serialParityComboBox.SelectedIndex = 0;  // None
            serialFlowControlComboBox.SelectedIndex = 0;  // None


            // get availble com ports
            string[] portList = SerialPort.GetPortNames();
            // The COM port combo keeps the default editable drop-down style. If no ports are found
            // it stays empty with no selection, yet a port name can still be typed or set through
            // Text, as SetConfiguration does.
            this.serialComPortComboBox.Items.Clear();
            if (portList.Length > 0)
            {
                foreach (string comPort in portList)
                {
                    this.serialComPortComboBox.Items.Add(comPort);
                }
                this.serialComPortComboBox.SelectedIndex = 0;
            }


            // show advanced properties
            this.advancedPropertyGrid.SelectedObject = this.advancedProperties;

            // select the first item
            GridItem selectedItem = this.advancedPropertyGrid.SelectedGridItem;
            // The selected grid item's parent is its category, and that category's parent is the
            // root. Going up two levels and then taking the first child twice selects the first
            // property of the first category.
            if (selectedItem.Parent != null)
            {
                GridItem parentNode = selectedItem.Parent.Parent;
                if (parentNode != null)
                {
                    parentNode.GridItems[0].GridItems[0].Select();
                }
            }
        }


        /// <summary>
        /// Reading this property is not side-effect free: GetConfiguration writes the current
        /// control values into connectorConfiguration before serializing. If it is read before any
        /// value has been set, it works on the ConnectorInfo made by the field initializer.
        /// </summary>
        public string Configuration
        {
            get
            {
                return GetConfiguration();
            }
            set
            {
                this.SetConfiguration(value);
            }
        }


        /// <summary>
        /// Must be set before the test button is used, because TestButtonClick posts through it
        /// without checking.
        /// </summary>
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
        /// Loads an XML configuration into the dialog. The protocol type picks the grid categories,
        /// the first tab's title and the visible protocol group box. The connection type picks the
        /// visible connection group box and how its connection string is parsed. The advanced
        /// values are then copied into the grid object, and the grid's selection is reset.
        /// </summary>
        private void SetConfiguration(string configuration)
        {
            this.connectorConfiguration = PluginData.GetConnectorInfoFromXml(configuration);

            // Each load starts on the protocol tab, whatever tab was showing before.
            tabControl.SelectedIndex = 0;

            if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.ESPA)
            {
                // The strings passed here are the Category attribute values used on
                // AdvancedProperties, including the leading tab in "\tGeneral", so they must stay
                // exactly the same as those attributes. ESPA shows General plus the ESPA category.
                this.advancedPropertyGrid.SetBrowsableAttributes(new string[] { "\tGeneral", "ESPA 4.4.4 protocol" });
                tabControl.TabPages[0].Text = "ESPA protocol";

                this.protocolEspaGroupBox.Show();
                this.protocolGenericGroupBox.Hide();

                this.espaInactivityCheckBox.Checked = this.connectorConfiguration.espaTimeoutAlarm;
                this.espaNumberTextBox.Text = this.connectorConfiguration.espaTimeoutAlarmNumberList;
                this.espaMessageTextBox.Text = this.connectorConfiguration.espaTimeoutAlarmMessage;

                this.advancedProperties.ESPADeviceAddress = this.connectorConfiguration.espaDeviceAddress;
                this.advancedProperties.ESPAConnectionTimeout = this.connectorConfiguration.espaConnectionTimeout;
                this.advancedProperties.ESPAResponseMode = this.connectorConfiguration.espaStatusResponseMode;
            }
            else if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.SNPP)
            {
                // SNPP shows General and Connection but not Modem, which fits with the
                // connection-handler combos being hidden for SNPP further down.
                this.advancedPropertyGrid.SetBrowsableAttributes(new string[] { "\tGeneral", "Connection" });
                tabControl.TabPages[0].Text = "SNPP protocol";

                this.protocolGenericGroupBox.Text = "SNPP server";
                this.protocolGenericGroupBox.Show();
                this.protocolEspaGroupBox.Hide();
            }
            else if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.TAP)
            {
                // TAP and UCP show the Modem category too, because only these protocols get the
                // modem choices in the connection-handler combos.
                this.advancedPropertyGrid.SetBrowsableAttributes(new string[] { "\tGeneral", "Connection", "Modem" });
                tabControl.TabPages[0].Text = "TAP protocol";

                this.protocolGenericGroupBox.Text = "TAP server";
                this.protocolGenericGroupBox.Show();
                this.protocolEspaGroupBox.Hide();
            }
            else if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.UCP)
            {
                this.advancedPropertyGrid.SetBrowsableAttributes(new string[] { "\tGeneral", "Connection", "Modem" });
                tabControl.TabPages[0].Text = "UCP protocol";

                this.protocolGenericGroupBox.Text = "UCP server";
                this.protocolGenericGroupBox.Show();
                this.protocolEspaGroupBox.Hide();
            }


            // Goes through the ConnectionTimeout setter, which rewrites the stored string into a
            // clamped "Nm" or "Ns" form. So a stored "0m" is shown, and later saved, as "1m".
            this.advancedProperties.ConnectionTimeout = this.connectorConfiguration.connectionTimeoutString;


            // User verification applies only to the generic protocols. For ESPA these controls
            // keep whatever state they had.
            if (this.connectorConfiguration.protocolType != PluginData.ProtocolType.ESPA)
            {
                if (this.connectorConfiguration.passwordListType == PluginData.PasswordListType.Anonymous)
                {
                    this.genericUserListAnonymousRadioButton.Checked = true;
                }
                if (this.connectorConfiguration.passwordListType == PluginData.PasswordListType.HTTPCallback)
                {
                    this.genericUserHttpCallbackRadioButton.Checked = true;
                }
                if (this.connectorConfiguration.passwordListType == PluginData.PasswordListType.WebConnector)
                {
                    this.genericUserListWebConnectorRadioButton.Checked = true;
                }
                // Matches the stored web connector id against the combo's current items. If the
                // host's "Setup" message has not filled the list yet, nothing matches here, and
                // PostMessageToUserInterface runs the same match after it loads the list.
                foreach (WebConnectorInfo item in this.genericUserListWebConnectorComboBox.Items)
                {
                    if (item.connectorId == this.connectorConfiguration.passwordListWebConnectorId)
                    {
                        this.genericUserListWebConnectorComboBox.SelectedItem = item;
                        break;
                    }
                }
            }


            // Only one of the three connection boxes is shown, and only that box's fields are
            // parsed from the configuration.
            if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.SerialPort)
            {
                this.connectionSerialPortGroupBox.Show();
                this.connectionIPServerGroupBox.Hide();
                this.connectionIPClientGroupBox.Hide();

                // Expected form is port:baud,parity,databits,stopbits,flow. For example,
                // "COM3:9600,e,7,2,rx" selects COM3, 9600, Even, 7 data bits, 2 stop bits and
                // Both. An empty string gives no parts and leaves the defaults set in the
                // constructor.
                string[] parts = this.connectorConfiguration.serialPortConnectionString.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    serialComPortComboBox.Text = parts[0];
                }
                if (parts.Length > 1)
                {
                    // Empty fields are dropped by RemoveEmptyEntries, so "9600,,8" moves 8 into
                    // the parity position. Field positions depend on every earlier field being
                    // present.
                    string[] parts2 = parts[1].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts2.Length > 0)
                    {
                        serialBaudrateComboBox.Text = parts2[0];
                    }
                    // Parity is reset to None first, so a missing field or any code other than "e"
                    // or "o" (for example "n") ends up as None.
                    serialParityComboBox.SelectedIndex = 0;
                    if (parts2.Length > 1)
                    {
                        if (parts2[1] == "e")
                        {
                            serialParityComboBox.SelectedIndex = 2;
                        }
                        if (parts2[1] == "o")
                        {
                            serialParityComboBox.SelectedIndex = 1;
                        }
                    }
                    // Any exception while the data-bits text is set falls back to "8".
                    try
                    {
                        if (parts2.Length > 2)
                        {
                            serialDataBitsComboBox.Text = parts2[2];
                        }
                    }
                    catch
                    {
                        serialDataBitsComboBox.Text = "8";
                    }
                    // A stop-bit code other than "0" or "2", such as "1" or "1.5", keeps the
                    // one-stop-bit selection.
                    serialStopBitsComboBox.SelectedIndex = 1;  // 1 by default
                    if (parts2.Length > 3)
                    {
                        if (parts2[3] == "0")
                        {
                            serialStopBitsComboBox.SelectedIndex = 0;
                        }
                        if (parts2[3] == "2")
                        {

                            serialStopBitsComboBox.SelectedIndex = 2;
                        }
                    }
                    // Flow control is not reset first. A string with fewer than five fields, or
                    // with an unknown code, leaves whatever the combo showed before.
                    if (parts2.Length > 4)
                    {
                        if (parts2[4] == "n")
                        {
                            serialFlowControlComboBox.SelectedIndex = 0;
                        }
                        if (parts2[4] == "r")
                        {
                            serialFlowControlComboBox.SelectedIndex = 1;
                        }
                        if (parts2[4] == "x")
                        {
                            serialFlowControlComboBox.SelectedIndex = 2;
                        }
                        if (parts2[4] == "rx")
                        {
                            serialFlowControlComboBox.SelectedIndex = 3;
                        }
                    }
                }

                // ESPA and SNPP hide the handler choice and do not fill it. GetConfiguration then
                // reads SelectedIndex -1 when the combo has no items, which turns both modem flags
                // off.
                if ((this.connectorConfiguration.protocolType == PluginData.ProtocolType.ESPA) || (this.connectorConfiguration.protocolType == PluginData.ProtocolType.SNPP))
                {
                    this.serialConnectionHandlerComboBox.Visible = false;
                    serialConnectionHandlerLabel.Visible = false;
                }
                else
                {
                    // Cleared before filling so that repeated SetConfiguration calls do not add
                    // the three entries again. The entry order is the index that GetConfiguration
                    // maps to modemConnected (1) and modemEmulation (2).
                    this.serialConnectionHandlerComboBox.Items.Clear();
                    this.serialConnectionHandlerComboBox.Items.Add("Serial port only");
                    this.serialConnectionHandlerComboBox.Items.Add("Serial port with attached modem");
                    this.serialConnectionHandlerComboBox.Items.Add("Serial port with modem emulation");

                    // Emulation is checked first, so a configuration with both flags set shows
                    // "modem emulation" (index 2).
                    if (this.connectorConfiguration.modemEmulation == true)
                    {
                        this.serialConnectionHandlerComboBox.SelectedIndex = 2;
                    }
                    else if (this.connectorConfiguration.modemConnected == true)
                    {
                        this.serialConnectionHandlerComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        this.serialConnectionHandlerComboBox.SelectedIndex = 0;
                    }
                }
            }
            else if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.IPClient)
            {
                this.connectionIPClientGroupBox.Show();
                this.connectionSerialPortGroupBox.Hide();
                this.connectionIPServerGroupBox.Hide();

                // Same rule as for the serial port: the handler choice is hidden for ESPA and
                // SNPP. The IP client offers only plain TCP/IP (0) or modem emulation (1).
                if ((this.connectorConfiguration.protocolType == PluginData.ProtocolType.ESPA) || (this.connectorConfiguration.protocolType == PluginData.ProtocolType.SNPP))
                {
                    this.ipClientConnectionHandlerComboBox.Visible = false;
                    ipClientConnectionHandlerLabel.Visible = false;
                }
                else
                {
                    this.ipClientConnectionHandlerComboBox.Items.Clear();
                    this.ipClientConnectionHandlerComboBox.Items.Add("Plain TCP/IP connection");
                    this.ipClientConnectionHandlerComboBox.Items.Add("TCP/IP with modem emulation");

                    if (this.connectorConfiguration.modemEmulation == true)
                    {
                        this.ipClientConnectionHandlerComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        this.ipClientConnectionHandlerComboBox.SelectedIndex = 0;
                    }
                }

                // Split without removing empties, and used only when there are exactly two parts.
                // "host:2000" fills both fields, while a value with no colon or with more than one
                // colon leaves both fields unchanged.
                string[] parts = this.connectorConfiguration.ipClientConnectionString.Split(new char[] { ':' });
                if (parts.Length == 2)
                {
                    this.ipClientHostTextBox.Text = parts[0];
                    try
                    {
                        // A non-numeric port, or one outside the control's 0 to 1000000 range,
                        // throws and is ignored, leaving the previous port value.
                        this.ipClientPortNumericUpDown.Value = Convert.ToInt32(parts[1]);
                    }
                    catch
                    {
                    }
                }
            }
            else if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.IPServer)
            {
                this.connectionIPServerGroupBox.Show();
                this.connectionSerialPortGroupBox.Hide();
                this.connectionIPClientGroupBox.Hide();

                // For ESPA and SNPP the server connection string is just the port number and the
                // handler choice is hidden. For the other protocols the port is loaded and the
                // handler combo is rebuilt with the same two entries as the IP client.
                if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.ESPA)
                {
                    this.ipServerConnectionHandlerComboBox.Visible = false;
                    ipServerConnectionHandlerLabel.Visible = false;
                    this.ipServerPortNumericUpDown.Value = Convert.ToInt32(this.connectorConfiguration.ipServerConnectionString);
                }
                else if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.SNPP)
                {
                    this.ipServerConnectionHandlerComboBox.Visible = false;
                    ipServerConnectionHandlerLabel.Visible = false;

                    this.ipServerPortNumericUpDown.Value = Convert.ToInt32(this.connectorConfiguration.ipServerConnectionString);
                }
                else
                {
                    this.ipServerPortNumericUpDown.Value = Convert.ToInt32(this.connectorConfiguration.ipServerConnectionString);
                    this.ipServerConnectionHandlerComboBox.Items.Clear();
                    this.ipServerConnectionHandlerComboBox.Items.Add("Plain TCP/IP connection");
                    this.ipServerConnectionHandlerComboBox.Items.Add("TCP/IP with modem emulation");

                    if (this.connectorConfiguration.modemEmulation == true)
                    {
                        this.ipServerConnectionHandlerComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        this.ipServerConnectionHandlerComboBox.SelectedIndex = 0;
                    }
                }
            }


            // Advanced settings shared by every protocol. Each value goes through its
            // AdvancedProperties setter, so SendPriority is clamped to 0 or more on load.
            this.advancedProperties.LogCommunicationToFile = this.connectorConfiguration.logCommunicationToFile;
            this.advancedProperties.SendPriority = this.connectorConfiguration.defaultPriority;
            this.advancedProperties.NumberTemplate = this.connectorConfiguration.numberTemplate;
            this.advancedProperties.EnableHTTPCallBacks = this.connectorConfiguration.enableHttpCallBacks;
            // Each stored number is appended to the grid's existing whitelist list.
            foreach (string number in this.connectorConfiguration.numberWhitelist)
            {
                this.advancedProperties.NumberWhitelist.Add(number);
            }
            this.advancedProperties.ModemCommandReset = this.connectorConfiguration.modemCommandReset;
            this.advancedProperties.ModemCommandInit = this.connectorConfiguration.modemCommandInit;
            this.advancedProperties.ModemResponseConnect = this.connectorConfiguration.modemResponseConnect;
            this.advancedProperties.ModemDisconnectDetection = this.connectorConfiguration.modemConnectionBreakDetection;

            // select the first item
            GridItem selectedItem = this.advancedPropertyGrid.SelectedGridItem;
            // Unlike the constructor, this checks each level for null and for empty child lists,
            // and moves the selection only when the grid is sorted by category. This keeps a grid
            // with no items, or with a different sort, from throwing.
            if ((selectedItem != null) && (this.advancedPropertyGrid.PropertySort == PropertySort.CategorizedAlphabetical))
            {
                GridItem parentNode = selectedItem.Parent;
                if (parentNode != null)
                {
                    parentNode = parentNode.Parent;
                    if ((parentNode != null) && (parentNode.GridItems.Count > 0) && (parentNode.GridItems[0].GridItems.Count > 0))
                    {
                        this.advancedPropertyGrid.SelectedGridItem = parentNode.GridItems[0].GridItems[0];
                    }
                }
            }
        }


        /// <summary>
        /// Writes the visible settings back into connectorConfiguration and returns it as XML. Only
        /// the branch that matches the stored protocol type and connection type is read. For
        /// example, an IP client configuration never touches serialPortConnectionString.
        /// </summary>
        private string GetConfiguration()
        {
            // save all setup fields

            if (this.connectorConfiguration.protocolType == PluginData.ProtocolType.ESPA)
            {
                this.connectorConfiguration.espaTimeoutAlarm = this.espaInactivityCheckBox.Checked;
                this.connectorConfiguration.espaTimeoutAlarmNumberList = this.espaNumberTextBox.Text.Trim();
                this.connectorConfiguration.espaTimeoutAlarmMessage = this.espaMessageTextBox.Text.Trim();

                this.connectorConfiguration.espaDeviceAddress = this.advancedProperties.ESPADeviceAddress;
                this.connectorConfiguration.espaConnectionTimeout = this.advancedProperties.ESPAConnectionTimeout;
                this.connectorConfiguration.espaStatusResponseMode = this.advancedProperties.ESPAResponseMode;
            }
            else
            {
                // The three radio buttons share one group box, so at most one is checked. If none
                // is checked, passwordListType keeps its loaded value.
                if (this.genericUserListAnonymousRadioButton.Checked == true)
                {
                    this.connectorConfiguration.passwordListType = PluginData.PasswordListType.Anonymous;
                }
                if (this.genericUserHttpCallbackRadioButton.Checked == true)
                {
                    this.connectorConfiguration.passwordListType = PluginData.PasswordListType.HTTPCallback;
                }
                if (this.genericUserListWebConnectorRadioButton.Checked == true)
                {
                    this.connectorConfiguration.passwordListType = PluginData.PasswordListType.WebConnector;
                }
                // The web connector id is saved whenever the combo has a selection, even when
                // another verification option is chosen.
                if (this.genericUserListWebConnectorComboBox.SelectedItem != null)
                {
                    this.connectorConfiguration.passwordListWebConnectorId = ((WebConnectorInfo)this.genericUserListWebConnectorComboBox.SelectedItem).connectorId;
                }
            }



            // The getter returns the already normalized string, such as "10m" or "30s".
            this.connectorConfiguration.connectionTimeoutString = this.advancedProperties.ConnectionTimeout;


            if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.SerialPort)
            {
                // Builds the same port:baud,parity,databits,stopbits,flow form that
                // SetConfiguration parses. With the constructor defaults and port COM1 it gives
                // "COM1:4800,n,8,1,n".
                string connectionString = serialComPortComboBox.Text.Trim();
                connectionString = connectionString + ":" + serialBaudrateComboBox.Text;

                // Any index other than 1 or 2, including -1 for no selection, is written as "n".
                int type = this.serialParityComboBox.SelectedIndex;
                switch (type)
                {
                    case 1:
                    {
                        connectionString += ",o";
                        break;
                    }
                    case 2:
                    {
                        connectionString += ",e";
                        break;
                    }
                    default:
                    {
                        connectionString += ",n";
                        break;
                    }
                }

                connectionString = connectionString + "," + serialDataBitsComboBox.Text;
                // The stop-bits text is written as is ("0", "1" or "2"), which SetConfiguration
                // reads back as the same index.
                connectionString = connectionString + "," + serialStopBitsComboBox.Text;

                // Index 0, or no selection, gives "n". The codes match the ones SetConfiguration
                // reads in the fifth field.
                switch (this.serialFlowControlComboBox.SelectedIndex)
                {
                    case 1:
                    {
                        connectionString += ",r";
                        break;
                    }
                    case 2:
                    {
                        connectionString += ",x";
                        break;
                    }
                    case 3:
                    {
                        connectionString += ",rx";
                        break;
                    }
                    default:
                    {
                        connectionString += ",n";
                        break;
                    }
                }

                this.connectorConfiguration.serialPortConnectionString = connectionString;

                // Index 2 means modem emulation and index 1 means an attached modem, so at most
                // one flag is set. With no selection (-1) both are false.
                this.connectorConfiguration.modemEmulation = this.serialConnectionHandlerComboBox.SelectedIndex == 2;
                this.connectorConfiguration.modemConnected = this.serialConnectionHandlerComboBox.SelectedIndex == 1;
            }
            if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.IPClient)
            {
                this.connectorConfiguration.ipClientConnectionString = this.ipClientHostTextBox.Text.Trim() + ":" + this.ipClientPortNumericUpDown.Value.ToString();
                this.connectorConfiguration.modemEmulation = this.ipClientConnectionHandlerComboBox.SelectedIndex == 1;
                // IP connections never use an attached modem, so this flag is always cleared here,
                // whatever was loaded.
                this.connectorConfiguration.modemConnected = false;
            }
            if (this.connectorConfiguration.connectionType == PluginData.ConnectionType.IPServer)
            {
                // The server string holds only the port number, the same form SetConfiguration
                // reads with Convert.ToInt32.
                this.connectorConfiguration.ipServerConnectionString = this.ipServerPortNumericUpDown.Value.ToString();
                this.connectorConfiguration.modemEmulation = this.ipServerConnectionHandlerComboBox.SelectedIndex == 1;
                this.connectorConfiguration.modemConnected = false;
            }

            this.connectorConfiguration.logCommunicationToFile = this.advancedProperties.LogCommunicationToFile;
            this.connectorConfiguration.defaultPriority = this.advancedProperties.SendPriority;
            this.connectorConfiguration.numberTemplate = this.advancedProperties.NumberTemplate;
            this.connectorConfiguration.enableHttpCallBacks = this.advancedProperties.EnableHTTPCallBacks;

            // A new array sized to the current list, so two grid entries become a two-element
            // string array and an empty list becomes an empty array.
            this.connectorConfiguration.numberWhitelist = new string[this.advancedProperties.NumberWhitelist.Count];
            for (int a = 0; a < this.advancedProperties.NumberWhitelist.Count; a++)
            {
                this.connectorConfiguration.numberWhitelist[a] = (string)this.advancedProperties.NumberWhitelist[a];
            }
            this.connectorConfiguration.modemCommandReset = this.advancedProperties.ModemCommandReset;
            this.connectorConfiguration.modemCommandInit = this.advancedProperties.ModemCommandInit;
            this.connectorConfiguration.modemResponseConnect = this.advancedProperties.ModemResponseConnect;
            this.connectorConfiguration.modemConnectionBreakDetection = this.advancedProperties.ModemDisconnectDetection;


            // The returned XML reflects every field of connectorConfiguration, including those the
            // dialog did not change.
            return PluginData.SetConnectorInfoToXml(this.connectorConfiguration);
        }


        /// <summary>
        /// Entry point for host messages, keyed by the "Command" value. "Setup" supplies the
        /// callback availability, the connector id and the user-list files. "ConnectorTestCommand"
        /// returns the result of a test started by TestButtonClick. Other commands are ignored.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            string command = ThreadBase.GetHashtableValue(message, "Command", "");

            if (command == "Setup")
            {
                // The HTTP callback option is enabled only when the host reports callbacks as
                // enabled. A missing key counts as disabled.
                this.genericUserHttpCallbackRadioButton.Enabled = ThreadBase.GetHashtableValue(message, "HTTPCallbacksEnabled", false);
                this.connectorId = ThreadBase.GetHashtableValue(message, "ConnectorId", "");

                string usernamePasswordFileList = ThreadBase.GetHashtableValue(message, "UsernamePasswordFileList", "");
                // An empty or missing list leaves the combo as it was. A non-empty list replaces
                // the items and then restores the saved selection by connector id.
                if (usernamePasswordFileList != "")
                {
                    this.SetUsernamePasswordFileList(usernamePasswordFileList);

                    // Runs the id match again because SetConfiguration may have run before the
                    // list existed. If no item matches, the first item selected by
                    // SetUsernamePasswordFileList stays selected.
                    foreach (WebConnectorInfo item in this.genericUserListWebConnectorComboBox.Items)
                    {
                        if (item.connectorId == this.connectorConfiguration.passwordListWebConnectorId)
                        {
                            this.genericUserListWebConnectorComboBox.SelectedItem = item;
                            break;
                        }
                    }
                }
                // With no user-list files to choose from, the web-connector option cannot be
                // picked.
                if (this.genericUserListWebConnectorComboBox.Items.Count==0)
                {
                    this.genericUserListWebConnectorRadioButton.Enabled = false;
                }
            }
            else if (command == "ConnectorTestCommand")
            {
                // Only the ESPA connection test is handled. Other test commands fall through
                // without effect.
                string testCommand = ThreadBase.GetHashtableValue(message, "ConnectorTestCommand", "");
                if (testCommand == "TestESPAConnection")
                {
                    this.HandleEspaTestResult(message);
                }
            }
        }


        /// <summary>
        /// Reads the result code (-1 when missing), the result text and the log from the host's
        /// reply. Missing keys give these defaults instead of throwing.
        /// </summary>
        private void HandleEspaTestResult(Hashtable message)
        {
            long commandResult = ThreadBase.GetHashtableValue(message, "CommandResult", -1L);
            string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
            string resultLog = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
        }


        /// <summary>
        /// Shows the stored test log in a modal LogForm, with a suggested file name for saving it.
        /// </summary>
        private void TestResultLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogForm form = new LogForm();
            form.Text = "Protocol Connector test log";
            form.LogText = this.commandResultLog;
            form.SaveDialogFileName = "ProtocolConnector.log";
            form.ShowDialog();
        }


        /// <summary>
        /// Asks the host to run an ESPA connection test. The reply comes back as a
        /// "ConnectorTestCommand" message to PostMessageToUserInterface. The request carries the
        /// connector id from the last "Setup" message and the device address from the grid.
        /// "PauseConnectorThread" is sent as "1".
        /// </summary>
        private void TestButtonClick(object sender, System.EventArgs e)
        {
            Hashtable message;

            string connectionString = "";
            // The connection type is sent as its integer value converted to text, so it travels as
            // a string like the other entries.
            PluginData.ConnectionType connectionType = PluginData.ConnectionType.SerialPort;

            message = new Hashtable();
            message.Add("Destination", "MessageServer");
            message.Add("Command", "ConnectorTestCommand");
            message.Add("CommandTitle", "Testing ESPA 4.4.4 connection...");
            message.Add("CommandSource", "SetupDialog");
            message.Add("PluginName", "ProtocolConnector");
            message.Add("PluginType", "Connector");
            message.Add("ConnectorTestCommand", "TestESPAConnection");
            message.Add("Connection", ((int)connectionType).ToString());
            message.Add("ConnectionString", connectionString);
            message.Add("ESPADeviceAddress", this.advancedProperties.ESPADeviceAddress);
            message.Add("PauseConnectorThread", "1");
            message.Add("ConnectorId", this.connectorId);
            // Throws if PluginHost was never assigned.
            this.pluginHost.PostMessageToHost(message);
        }


        /// <summary>
        /// Parses the host's XML list of user/password files into WebConnectorInfo items for the
        /// web-connector combo. For each UsernamePasswordFile element, it reads the text of the
        /// Name and ConnectorId children.
        /// </summary>
        private void SetUsernamePasswordFileList(string usernamePasswordFileList)
        {
            this.genericUserListWebConnectorComboBox.Items.Clear();

            XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(usernamePasswordFileList));
            // With no resolver, the reader does not fetch external resources while parsing the
            // host-supplied XML.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                // Matches by element name only, so the element may sit at any depth of the list.
                if (reader.Name == "UsernamePasswordFile")
                {
                    WebConnectorInfo info = new WebConnectorInfo();

                    // Reads the children until the reader comes back to the element's own depth,
                    // which is its end tag. The outer Read then moves past that end tag, so it is
                    // not taken as a new entry.
                    int curDepth = reader.Depth;
                    reader.Read();
                    while(reader.Depth != curDepth)
                    {
                        if (reader.Name == "Name")
                        {
                            // ReadString returns the element's text content, leaving the reader on
                            // the closing tag.
                            info.connectorName = reader.ReadString();
                        }
                        if (reader.Name == "ConnectorId")
                        {
                            info.connectorId = reader.ReadString();
                        }
                        if (reader.Name == "Name")
                        {
                            info.fileName = reader.ReadString();
                        }
                        reader.Read();
                    }
                    // The combo shows each item's name through WebConnectorInfo.ToString.
                    this.genericUserListWebConnectorComboBox.Items.Add(info);
                }
            }
            reader.Close();

            // The first file is selected by default so that a later save has an id to store.
            if (this.genericUserListWebConnectorComboBox.Items.Count > 0)
            {
                this.genericUserListWebConnectorComboBox.SelectedIndex = 0;
            }
        }


        /// <summary>
        /// The connector combo is enabled only while "Get user list from" is checked.
        /// </summary>
        private void genericUserListRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.genericUserListWebConnectorComboBox.Enabled = this.genericUserListWebConnectorRadioButton.Checked;
        }


        /// <summary>
        /// Releases the designer container, and with it the image list, only when disposing managed
        /// resources, then lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout code. The serial, IP client and IP server boxes all sit at (10,190) with
        /// the same size, and the generic and ESPA protocol boxes share (10,7), so
        /// SetConfiguration's Show and Hide calls decide which box is visible. The IP client port
        /// defaults to 23 with a maximum of 1000000. The IP server port defaults to 444 with a
        /// maximum of 100000000. Values above a maximum can't be held by these controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProtocolConnectorDialogPages));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.connectionSerialPortGroupBox = new System.Windows.Forms.GroupBox();
            this.serialConnectionHandlerComboBox = new System.Windows.Forms.ComboBox();
            this.serialConnectionHandlerLabel = new System.Windows.Forms.Label();
            this.serialFlowControlComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.serialParityComboBox = new System.Windows.Forms.ComboBox();
            this.serialStopBitsComboBox = new System.Windows.Forms.ComboBox();
            this.serialDataBitsComboBox = new System.Windows.Forms.ComboBox();
            this.serialBaudrateComboBox = new System.Windows.Forms.ComboBox();
            this.serialComPortComboBox = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.connectionIPServerGroupBox = new System.Windows.Forms.GroupBox();
            this.ipServerConnectionHandlerComboBox = new System.Windows.Forms.ComboBox();
            this.ipServerConnectionHandlerLabel = new System.Windows.Forms.Label();
            this.ipServerPortNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label14 = new System.Windows.Forms.Label();
            this.protocolGenericGroupBox = new System.Windows.Forms.GroupBox();
            this.genericUserHttpCallbackRadioButton = new System.Windows.Forms.RadioButton();
            this.genericUserListWebConnectorComboBox = new System.Windows.Forms.ComboBox();
            this.genericUserListWebConnectorRadioButton = new System.Windows.Forms.RadioButton();
            this.genericUserListAnonymousRadioButton = new System.Windows.Forms.RadioButton();
            this.connectionIPClientGroupBox = new System.Windows.Forms.GroupBox();
            this.ipClientConnectionHandlerComboBox = new System.Windows.Forms.ComboBox();
            this.ipClientConnectionHandlerLabel = new System.Windows.Forms.Label();
            this.ipClientPortNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.ipClientHostTextBox = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.protocolEspaGroupBox = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.espaNumberTextBox = new System.Windows.Forms.TextBox();
            this.espaMessageTextBox = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.espaInactivityCheckBox = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.advancedPropertyGrid = new FilteredPropertyGrid();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.connectionSerialPortGroupBox.SuspendLayout();
            this.connectionIPServerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ipServerPortNumericUpDown)).BeginInit();
            this.protocolGenericGroupBox.SuspendLayout();
            this.connectionIPClientGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ipClientPortNumericUpDown)).BeginInit();
            this.protocolEspaGroupBox.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(681, 422);
            this.tabControl.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.connectionSerialPortGroupBox);
            this.tabPage2.Controls.Add(this.connectionIPServerGroupBox);
            this.tabPage2.Controls.Add(this.protocolGenericGroupBox);
            this.tabPage2.Controls.Add(this.connectionIPClientGroupBox);
            this.tabPage2.Controls.Add(this.protocolEspaGroupBox);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage2.Size = new System.Drawing.Size(673, 393);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Protocol";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // connectionSerialPortGroupBox
            // 
            this.connectionSerialPortGroupBox.Controls.Add(this.serialConnectionHandlerComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialConnectionHandlerLabel);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialFlowControlComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.label3);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialParityComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialStopBitsComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialDataBitsComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialBaudrateComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.serialComPortComboBox);
            this.connectionSerialPortGroupBox.Controls.Add(this.label9);
            this.connectionSerialPortGroupBox.Controls.Add(this.label5);
            this.connectionSerialPortGroupBox.Controls.Add(this.label8);
            this.connectionSerialPortGroupBox.Controls.Add(this.label7);
            this.connectionSerialPortGroupBox.Controls.Add(this.label6);
            this.connectionSerialPortGroupBox.Location = new System.Drawing.Point(10, 190);
            this.connectionSerialPortGroupBox.Name = "connectionSerialPortGroupBox";
            this.connectionSerialPortGroupBox.Size = new System.Drawing.Size(459, 146);
            this.connectionSerialPortGroupBox.TabIndex = 25;
            this.connectionSerialPortGroupBox.TabStop = false;
            this.connectionSerialPortGroupBox.Text = "Serial port connection";
            // 
            // serialConnectionHandlerComboBox
            // 
            this.serialConnectionHandlerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialConnectionHandlerComboBox.FormattingEnabled = true;
            this.serialConnectionHandlerComboBox.Location = new System.Drawing.Point(149, 111);
            this.serialConnectionHandlerComboBox.Name = "serialConnectionHandlerComboBox";
            this.serialConnectionHandlerComboBox.Size = new System.Drawing.Size(294, 24);
            this.serialConnectionHandlerComboBox.TabIndex = 27;
            // 
            // serialConnectionHandlerLabel
            // 
            this.serialConnectionHandlerLabel.AutoSize = true;
            this.serialConnectionHandlerLabel.Location = new System.Drawing.Point(8, 114);
            this.serialConnectionHandlerLabel.Name = "serialConnectionHandlerLabel";
            this.serialConnectionHandlerLabel.Size = new System.Drawing.Size(135, 17);
            this.serialConnectionHandlerLabel.TabIndex = 26;
            this.serialConnectionHandlerLabel.Text = "Connection handler:";
            // 
            // serialFlowControlComboBox
            // 
            this.serialFlowControlComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialFlowControlComboBox.FormattingEnabled = true;
            this.serialFlowControlComboBox.Location = new System.Drawing.Point(339, 77);
            this.serialFlowControlComboBox.Name = "serialFlowControlComboBox";
            this.serialFlowControlComboBox.Size = new System.Drawing.Size(104, 24);
            this.serialFlowControlComboBox.TabIndex = 25;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(336, 53);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 17);
            this.label3.TabIndex = 24;
            this.label3.Text = "&Flow control";
            // 
            // serialParityComboBox
            // 
            this.serialParityComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialParityComboBox.FormattingEnabled = true;
            this.serialParityComboBox.Location = new System.Drawing.Point(262, 77);
            this.serialParityComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.serialParityComboBox.Name = "serialParityComboBox";
            this.serialParityComboBox.Size = new System.Drawing.Size(70, 24);
            this.serialParityComboBox.TabIndex = 23;
            // 
            // serialStopBitsComboBox
            // 
            this.serialStopBitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialStopBitsComboBox.FormattingEnabled = true;
            this.serialStopBitsComboBox.Location = new System.Drawing.Point(184, 77);
            this.serialStopBitsComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.serialStopBitsComboBox.Name = "serialStopBitsComboBox";
            this.serialStopBitsComboBox.Size = new System.Drawing.Size(70, 24);
            this.serialStopBitsComboBox.TabIndex = 21;
            // 
            // serialDataBitsComboBox
            // 
            this.serialDataBitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialDataBitsComboBox.FormattingEnabled = true;
            this.serialDataBitsComboBox.Location = new System.Drawing.Point(108, 77);
            this.serialDataBitsComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.serialDataBitsComboBox.Name = "serialDataBitsComboBox";
            this.serialDataBitsComboBox.Size = new System.Drawing.Size(70, 24);
            this.serialDataBitsComboBox.TabIndex = 19;
            // 
            // serialBaudrateComboBox
            // 
            this.serialBaudrateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialBaudrateComboBox.FormattingEnabled = true;
            this.serialBaudrateComboBox.Location = new System.Drawing.Point(8, 77);
            this.serialBaudrateComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.serialBaudrateComboBox.Name = "serialBaudrateComboBox";
            this.serialBaudrateComboBox.Size = new System.Drawing.Size(92, 24);
            this.serialBaudrateComboBox.TabIndex = 17;
            // 
            // serialComPortComboBox
            // 
            this.serialComPortComboBox.FormattingEnabled = true;
            this.serialComPortComboBox.Location = new System.Drawing.Point(88, 24);
            this.serialComPortComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.serialComPortComboBox.Name = "serialComPortComboBox";
            this.serialComPortComboBox.Size = new System.Drawing.Size(160, 24);
            this.serialComPortComboBox.TabIndex = 15;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(259, 53);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 20);
            this.label9.TabIndex = 22;
            this.label9.Text = "&Parity:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 27);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 17);
            this.label5.TabIndex = 14;
            this.label5.Text = "&COM port:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(181, 53);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(69, 20);
            this.label8.TabIndex = 20;
            this.label8.Text = "&Stop bits:";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(105, 53);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(73, 20);
            this.label7.TabIndex = 18;
            this.label7.Text = "&Data bits:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 53);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(77, 20);
            this.label6.TabIndex = 16;
            this.label6.Text = "&Baudrate:";
            // 
            // connectionIPServerGroupBox
            // 
            this.connectionIPServerGroupBox.Controls.Add(this.ipServerConnectionHandlerComboBox);
            this.connectionIPServerGroupBox.Controls.Add(this.ipServerConnectionHandlerLabel);
            this.connectionIPServerGroupBox.Controls.Add(this.ipServerPortNumericUpDown);
            this.connectionIPServerGroupBox.Controls.Add(this.label14);
            this.connectionIPServerGroupBox.Location = new System.Drawing.Point(10, 190);
            this.connectionIPServerGroupBox.Name = "connectionIPServerGroupBox";
            this.connectionIPServerGroupBox.Size = new System.Drawing.Size(459, 146);
            this.connectionIPServerGroupBox.TabIndex = 27;
            this.connectionIPServerGroupBox.TabStop = false;
            this.connectionIPServerGroupBox.Text = "TCP/IP server connection";
            // 
            // ipServerConnectionHandlerComboBox
            // 
            this.ipServerConnectionHandlerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ipServerConnectionHandlerComboBox.FormattingEnabled = true;
            this.ipServerConnectionHandlerComboBox.Location = new System.Drawing.Point(149, 111);
            this.ipServerConnectionHandlerComboBox.Name = "ipServerConnectionHandlerComboBox";
            this.ipServerConnectionHandlerComboBox.Size = new System.Drawing.Size(294, 24);
            this.ipServerConnectionHandlerComboBox.TabIndex = 19;
            // 
            // ipServerConnectionHandlerLabel
            // 
            this.ipServerConnectionHandlerLabel.AutoSize = true;
            this.ipServerConnectionHandlerLabel.Location = new System.Drawing.Point(8, 114);
            this.ipServerConnectionHandlerLabel.Name = "ipServerConnectionHandlerLabel";
            this.ipServerConnectionHandlerLabel.Size = new System.Drawing.Size(135, 17);
            this.ipServerConnectionHandlerLabel.TabIndex = 18;
            this.ipServerConnectionHandlerLabel.Text = "Connection handler:";
            // 
            // ipServerPortNumericUpDown
            // 
            this.ipServerPortNumericUpDown.Location = new System.Drawing.Point(113, 25);
            this.ipServerPortNumericUpDown.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            this.ipServerPortNumericUpDown.Name = "ipServerPortNumericUpDown";
            this.ipServerPortNumericUpDown.Size = new System.Drawing.Size(101, 22);
            this.ipServerPortNumericUpDown.TabIndex = 3;
            this.ipServerPortNumericUpDown.Value = new decimal(new int[] { 444, 0, 0, 0 });
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(8, 27);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(99, 17);
            this.label14.TabIndex = 2;
            this.label14.Text = "&Server IP port:";
            // 
            // protocolGenericGroupBox
            // 
            this.protocolGenericGroupBox.Controls.Add(this.genericUserHttpCallbackRadioButton);
            this.protocolGenericGroupBox.Controls.Add(this.genericUserListWebConnectorComboBox);
            this.protocolGenericGroupBox.Controls.Add(this.genericUserListWebConnectorRadioButton);
            this.protocolGenericGroupBox.Controls.Add(this.genericUserListAnonymousRadioButton);
            this.protocolGenericGroupBox.Location = new System.Drawing.Point(10, 7);
            this.protocolGenericGroupBox.Name = "protocolGenericGroupBox";
            this.protocolGenericGroupBox.Size = new System.Drawing.Size(459, 177);
            this.protocolGenericGroupBox.TabIndex = 0;
            this.protocolGenericGroupBox.TabStop = false;
            this.protocolGenericGroupBox.Text = "TAP protocol";
            // 
            // genericUserHttpCallbackRadioButton
            // 
            this.genericUserHttpCallbackRadioButton.AutoSize = true;
            this.genericUserHttpCallbackRadioButton.Location = new System.Drawing.Point(11, 55);
            this.genericUserHttpCallbackRadioButton.Name = "genericUserHttpCallbackRadioButton";
            this.genericUserHttpCallbackRadioButton.Size = new System.Drawing.Size(282, 21);
            this.genericUserHttpCallbackRadioButton.TabIndex = 1;
            this.genericUserHttpCallbackRadioButton.TabStop = true;
            this.genericUserHttpCallbackRadioButton.Text = "Use HTTP callbacks for user verification";
            this.genericUserHttpCallbackRadioButton.UseVisualStyleBackColor = true;
            // 
            // genericUserListWebConnectorComboBox
            // 
            this.genericUserListWebConnectorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.genericUserListWebConnectorComboBox.FormattingEnabled = true;
            this.genericUserListWebConnectorComboBox.Location = new System.Drawing.Point(158, 81);
            this.genericUserListWebConnectorComboBox.Name = "genericUserListWebConnectorComboBox";
            this.genericUserListWebConnectorComboBox.Size = new System.Drawing.Size(254, 24);
            this.genericUserListWebConnectorComboBox.TabIndex = 3;
            // 
            // genericUserListWebConnectorRadioButton
            // 
            this.genericUserListWebConnectorRadioButton.AutoSize = true;
            this.genericUserListWebConnectorRadioButton.Location = new System.Drawing.Point(11, 82);
            this.genericUserListWebConnectorRadioButton.Name = "genericUserListWebConnectorRadioButton";
            this.genericUserListWebConnectorRadioButton.Size = new System.Drawing.Size(141, 21);
            this.genericUserListWebConnectorRadioButton.TabIndex = 2;
            this.genericUserListWebConnectorRadioButton.TabStop = true;
            this.genericUserListWebConnectorRadioButton.Text = "Get user list from:";
            this.genericUserListWebConnectorRadioButton.UseVisualStyleBackColor = true;
            // 
            // genericUserListAnonymousRadioButton
            // 
            this.genericUserListAnonymousRadioButton.AutoSize = true;
            this.genericUserListAnonymousRadioButton.Location = new System.Drawing.Point(11, 28);
            this.genericUserListAnonymousRadioButton.Name = "genericUserListAnonymousRadioButton";
            this.genericUserListAnonymousRadioButton.Size = new System.Drawing.Size(151, 21);
            this.genericUserListAnonymousRadioButton.TabIndex = 0;
            this.genericUserListAnonymousRadioButton.TabStop = true;
            this.genericUserListAnonymousRadioButton.Text = "No user verification";
            this.genericUserListAnonymousRadioButton.UseVisualStyleBackColor = true;
            // 
            // connectionIPClientGroupBox
            // 
            this.connectionIPClientGroupBox.Controls.Add(this.ipClientConnectionHandlerComboBox);
            this.connectionIPClientGroupBox.Controls.Add(this.ipClientConnectionHandlerLabel);
            this.connectionIPClientGroupBox.Controls.Add(this.ipClientPortNumericUpDown);
            this.connectionIPClientGroupBox.Controls.Add(this.label13);
            this.connectionIPClientGroupBox.Controls.Add(this.ipClientHostTextBox);
            this.connectionIPClientGroupBox.Controls.Add(this.label10);
            this.connectionIPClientGroupBox.Location = new System.Drawing.Point(10, 190);
            this.connectionIPClientGroupBox.Name = "connectionIPClientGroupBox";
            this.connectionIPClientGroupBox.Size = new System.Drawing.Size(459, 146);
            this.connectionIPClientGroupBox.TabIndex = 26;
            this.connectionIPClientGroupBox.TabStop = false;
            this.connectionIPClientGroupBox.Text = "TCP/IP client connection";
            // 
            // ipClientConnectionHandlerComboBox
            // 
            this.ipClientConnectionHandlerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ipClientConnectionHandlerComboBox.FormattingEnabled = true;
            this.ipClientConnectionHandlerComboBox.Location = new System.Drawing.Point(149, 111);
            this.ipClientConnectionHandlerComboBox.Name = "ipClientConnectionHandlerComboBox";
            this.ipClientConnectionHandlerComboBox.Size = new System.Drawing.Size(294, 24);
            this.ipClientConnectionHandlerComboBox.TabIndex = 17;
            // 
            // ipClientConnectionHandlerLabel
            // 
            this.ipClientConnectionHandlerLabel.AutoSize = true;
            this.ipClientConnectionHandlerLabel.Location = new System.Drawing.Point(8, 114);
            this.ipClientConnectionHandlerLabel.Name = "ipClientConnectionHandlerLabel";
            this.ipClientConnectionHandlerLabel.Size = new System.Drawing.Size(135, 17);
            this.ipClientConnectionHandlerLabel.TabIndex = 16;
            this.ipClientConnectionHandlerLabel.Text = "Connection handler:";
            // 
            // ipClientPortNumericUpDown
            // 
            this.ipClientPortNumericUpDown.Location = new System.Drawing.Point(336, 29);
            this.ipClientPortNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.ipClientPortNumericUpDown.Name = "ipClientPortNumericUpDown";
            this.ipClientPortNumericUpDown.Size = new System.Drawing.Size(98, 22);
            this.ipClientPortNumericUpDown.TabIndex = 11;
            this.ipClientPortNumericUpDown.Value = new decimal(new int[] { 23, 0, 0, 0 });
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(293, 31);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(37, 17);
            this.label13.TabIndex = 10;
            this.label13.Text = "port:";
            // 
            // ipClientHostTextBox
            // 
            this.ipClientHostTextBox.Location = new System.Drawing.Point(88, 28);
            this.ipClientHostTextBox.Name = "ipClientHostTextBox";
            this.ipClientHostTextBox.Size = new System.Drawing.Size(195, 22);
            this.ipClientHostTextBox.TabIndex = 9;
            this.ipClientHostTextBox.Text = "127.0.0.1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 31);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(74, 17);
            this.label10.TabIndex = 8;
            this.label10.Text = "&Host or IP:";
            // 
            // protocolEspaGroupBox
            // 
            this.protocolEspaGroupBox.Controls.Add(this.label12);
            this.protocolEspaGroupBox.Controls.Add(this.espaNumberTextBox);
            this.protocolEspaGroupBox.Controls.Add(this.espaMessageTextBox);
            this.protocolEspaGroupBox.Controls.Add(this.label11);
            this.protocolEspaGroupBox.Controls.Add(this.espaInactivityCheckBox);
            this.protocolEspaGroupBox.Location = new System.Drawing.Point(10, 7);
            this.protocolEspaGroupBox.Name = "protocolEspaGroupBox";
            this.protocolEspaGroupBox.Size = new System.Drawing.Size(459, 177);
            this.protocolEspaGroupBox.TabIndex = 24;
            this.protocolEspaGroupBox.TabStop = false;
            this.protocolEspaGroupBox.Text = "ESPA 4.4.4 protocol";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(31, 80);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(69, 17);
            this.label12.TabIndex = 3;
            this.label12.Text = "&Message:";
            // 
            // espaNumberTextBox
            // 
            this.espaNumberTextBox.Location = new System.Drawing.Point(117, 49);
            this.espaNumberTextBox.Name = "espaNumberTextBox";
            this.espaNumberTextBox.Size = new System.Drawing.Size(336, 22);
            this.espaNumberTextBox.TabIndex = 2;
            // 
            // espaMessageTextBox
            // 
            this.espaMessageTextBox.AcceptsReturn = true;
            this.espaMessageTextBox.Location = new System.Drawing.Point(117, 77);
            this.espaMessageTextBox.Multiline = true;
            this.espaMessageTextBox.Name = "espaMessageTextBox";
            this.espaMessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.espaMessageTextBox.Size = new System.Drawing.Size(336, 62);
            this.espaMessageTextBox.TabIndex = 4;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(31, 52);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(79, 17);
            this.label11.TabIndex = 1;
            this.label11.Text = "&Number(s):";
            // 
            // espaInactivityCheckBox
            // 
            this.espaInactivityCheckBox.AutoSize = true;
            this.espaInactivityCheckBox.Location = new System.Drawing.Point(11, 21);
            this.espaInactivityCheckBox.Name = "espaInactivityCheckBox";
            this.espaInactivityCheckBox.Size = new System.Drawing.Size(377, 21);
            this.espaInactivityCheckBox.TabIndex = 0;
            this.espaInactivityCheckBox.Text = "&Send alarm message when the ESPA connection is lost";
            this.espaInactivityCheckBox.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.advancedPropertyGrid);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage3.Size = new System.Drawing.Size(673, 393);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // advancedPropertyGrid
            // 
            this.advancedPropertyGrid.BrowsableProperties = null;
            this.advancedPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advancedPropertyGrid.HiddenAttributes = null;
            this.advancedPropertyGrid.HiddenProperties = null;
            this.advancedPropertyGrid.Location = new System.Drawing.Point(4, 4);
            this.advancedPropertyGrid.Name = "advancedPropertyGrid";
            this.advancedPropertyGrid.Size = new System.Drawing.Size(665, 385);
            this.advancedPropertyGrid.TabIndex = 0;
            this.advancedPropertyGrid.ToolbarVisible = false;
            // 
            // statusImageList
            // 
            this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
            this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
            this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
            // 
            // ProtocolConnectorDialogPages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ProtocolConnectorDialogPages";
            this.Size = new System.Drawing.Size(681, 422);
            this.tabControl.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.connectionSerialPortGroupBox.ResumeLayout(false);
            this.connectionSerialPortGroupBox.PerformLayout();
            this.connectionIPServerGroupBox.ResumeLayout(false);
            this.connectionIPServerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ipServerPortNumericUpDown)).EndInit();
            this.protocolGenericGroupBox.ResumeLayout(false);
            this.protocolGenericGroupBox.PerformLayout();
            this.connectionIPClientGroupBox.ResumeLayout(false);
            this.connectionIPClientGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ipClientPortNumericUpDown)).EndInit();
            this.protocolEspaGroupBox.ResumeLayout(false);
            this.protocolEspaGroupBox.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
        }


        /// <summary>
        /// Object shown in the advanced property grid. Its Category attributes are the names that
        /// SetConfiguration passes to SetBrowsableAttributes, and some setters clamp or normalize
        /// values as soon as the grid or SetConfiguration assigns them.
        /// </summary>
        class AdvancedProperties
        {
            private bool logCommunicationToFile = false;
            private string numberTemplate = "";
            private long defaultPriority = 0;
            private bool enableHttpCallBacks = true;
            private List<string> numberWhitelist = new List<string>();
            /// <summary>
            /// The defaults are the values the grid shows until SetConfiguration loads stored ones.
            /// </summary>
            private int espaDeviceAddress = 2;
            private int espaConnectionTimeout = 60;
            private PluginData.ESPAStatusResponseMode espaStatusResponseMode = PluginData.ESPAStatusResponseMode.AlwaysPositive;
            /// <summary>
            /// Kept in the normalized "Nm" or "Ns" text form that the ConnectionTimeout setter
            /// produces.
            /// </summary>
            private string connectionTimeout = "10m";
            private string modemCommandReset = "AT&F";
            private string modemCommandInit = "ATE0L0M1Q0V1X4S0=0";
            private string modemResponseConnect = "CONNECT";
            private PluginData.ModemConnectionBreakType modemDisconnectDetection = PluginData.ModemConnectionBreakType.Automatic;


            /// <summary>
            /// The category and display name include leading tab characters. The category text must
            /// match the "\tGeneral" filter string used in SetConfiguration.
            /// </summary>
            [Description("Log all connector communication to a text file.")]
            [Category("\tGeneral")]
            [DisplayName("\t\t\t\tLogCommunicationToFile")]
            public bool LogCommunicationToFile
            {
                get
                {
                    return this.logCommunicationToFile;
                }
                set
                {
                    this.logCommunicationToFile = value;
                }
            }

            [Category("\tGeneral")]
            [Description("Number template used to translate the number format.")]
            [DisplayName("\t\t\tNumberTemplate")]
            public string NumberTemplate
            {
                get
                {
                    return this.numberTemplate;
                }
                set
                {
                    this.numberTemplate = value;
                }
            }

            [Description("Message send priority, set to 0 to allow a custom priority for individual messages. A higher number ensures that messages are placed in front of the message send queue.")]
            [Category("\tGeneral")]
            [DisplayName("\t\tSendPriority")]
            public long SendPriority
            {
                get
                {
                    return this.defaultPriority;
                }
                // Negative values are raised to 0, so entering -5 stores 0.
                set
                {
                    this.defaultPriority = value;
                    if (this.defaultPriority < 0)
                    {
                        this.defaultPriority = 0;
                    }
                }
            }

            /// <summary>
            /// Edited with a string collection editor. SetConfiguration appends to this list, and
            /// GetConfiguration copies it into an array.
            /// </summary>
            [Category("\tGeneral")]
            [DisplayName("\tNumberWhitelist")]
            [Description("List of allowed destination (to) numbers. \r\nLeave empty to allow all destination numbers. See manual for white list/black list format.")]
            [Editor(typeof(StringCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public List<string> NumberWhitelist
            {
                get
                {
                    return this.numberWhitelist;
                }
                set
                {
                    this.numberWhitelist = value;
                }
            }


            [DisplayName("EnableHTTPCallBacks")]
            [Description("Enable or disable HTTP callbacks for this connector.")]
            [Category("\tGeneral")]
            public bool EnableHTTPCallBacks
            {
                get
                {
                    return this.enableHttpCallBacks;
                }
                set
                {
                    this.enableHttpCallBacks = value;
                }
            }


            [Category("ESPA 4.4.4 protocol")]
            [Description("The ESPA device address used by this connector, default is \"2\".")]
            public int ESPADeviceAddress
            {
                get
                {
                    return this.espaDeviceAddress;
                }
                // Clamped to the range 0 to 9. For example, 12 becomes 9 and -1 becomes 0.
                set
                {
                    this.espaDeviceAddress = value;
                    if (this.espaDeviceAddress < 0)
                    {
                        this.espaDeviceAddress = 0;
                    }
                    if (this.espaDeviceAddress > 9)
                    {
                        this.espaDeviceAddress = 9;
                    }
                }
            }


            [Description("Time (in seconds) of inactivity before the ESPA connection is regarded as disconnected." + "\r\n" + "Set to \"0\" when the ESPA control station does not send a regular poll signal.")]
            [Category("ESPA 4.4.4 protocol")]
            public int ESPAConnectionTimeout
            {
                get
                {
                    return this.espaConnectionTimeout;
                }
                set
                {
                    this.espaConnectionTimeout = value;
                }
            }


            [Description("Set the status response mode. The default is AlwaysPositive, this sends a PAGED status back to the ESPA master for every status request.")]
            [Category("ESPA 4.4.4 protocol")]
            public PluginData.ESPAStatusResponseMode ESPAResponseMode
            {
                get
                {
                    return this.espaStatusResponseMode;
                }
                set
                {
                    this.espaStatusResponseMode = value;
                }
            }


            /// <summary>
            /// Accepts minutes (bare number or "m" suffix) or seconds ("s" suffix) and always
            /// stores a suffixed form. An empty string is kept empty.
            /// </summary>
            [Category("Connection")]
            [Description("The connection inactivity timeout, in minutes or seconds, until the connection is closed. The minimal timeout is 1s, the maximum timeout is 1440m, 24 hours. Leave empty for no timeout.")]
            public string ConnectionTimeout
            {
                get
                {
                    return this.connectionTimeout;
                }
                set
                {
                    // Trimmed first so that " 5m " and "5m" give the same result.
                    value = value.Trim();
                    try
                    {
                        if (value != "")
                        {
                            if (value.EndsWith("m"))
                            {
                                value = value.Substring(0, value.Length - 1).Trim();
                            }
                            // Int16 parsing sends seconds values such as "30s" to the catch branch
                            // with a FormatException. A number above 32767 also lands there, and
                            // since it has no "s" suffix it becomes "10m".
                            int timeout = Convert.ToInt16(value);
                            if (timeout < 1)
                            {
                                timeout = 1;
                            }
                            if (timeout > 1440)
                            {
                                timeout = 1440;
                            }
                            // For example, "5" becomes "5m", "0" becomes "1m" and "2000m" becomes
                            // "1440m".
                            value = timeout.ToString()  + "m";
                        }
                    }
                    catch
                    {
                        // Only the seconds form is tried here. Anything else that failed to parse
                        // becomes the "10m" default.
                        if (value.EndsWith("s"))
                        {
                            value = value.Substring(0, value.Length - 1).Trim();
                            try
                            {
                                int timeout = Convert.ToInt32(value);
                                if (timeout < 1)
                                {
                                    timeout = 1;
                                }
                                if (timeout > 86400)
                                {
                                    timeout = 86400;
                                }
                                // Seconds are clamped to 1 to 86400. For example, "30s" stays
                                // "30s" and "100000s" becomes "86400s".
                                value = timeout.ToString()  + "s";
                            }
                            catch
                            {
                                value = "10m";
                            }
                        }
                        else
                        {
                            value = "10m";
                        }
                    }
                    // Stores the normalized value, or the untouched empty string when no timeout
                    // is set.
                    this.connectionTimeout = value;
                }
            }

            [Description("AT command to reset the modem.")]
            [Category("Modem")]
            public string ModemCommandReset
            {
                get
                {
                    return this.modemCommandReset;
                }
                set
                {
                    this.modemCommandReset = value;
                }
            }


            [Category("Modem")]
            [Description("AT command to initialize the modem.")]
            public string ModemCommandInit
            {
                get
                {
                    return this.modemCommandInit;
                }
                set
                {
                    this.modemCommandInit = value;
                }
            }


            [Description("Modem emulator 'CONNECT' response after the connection is made.")]
            [Category("Modem")]
            public string ModemResponseConnect
            {
                get
                {
                    return this.modemResponseConnect;
                }
                set
                {
                    this.modemResponseConnect = value;
                }
            }


            [Description("Select the way the the Protocol Connector can detect that the modem connection was lost. 'Automatic' means that all detection methods are used.")]
            [Category("Modem")]
            public PluginData.ModemConnectionBreakType ModemDisconnectDetection
            {
                get
                {
                    return this.modemDisconnectDetection;
                }
                set
                {
                    this.modemDisconnectDetection = value;
                }
            }
        }


        /// <summary>
        /// One user/password file entry read from the host's list. connectorId is the key saved in
        /// passwordListWebConnectorId.
        /// </summary>
        class WebConnectorInfo
        {
            /// <summary>
            /// The combo box shows this text for each entry, so the name appears in the list.
            /// </summary>
            public override string ToString()
            {
                return this.connectorName;
            }

            public string connectorName = "";
            public string connectorId = "";
            public string fileName = "";
        }
    }
}
