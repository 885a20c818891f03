/*
 * Provides the plugin's host-facing pieces: a one-page setup wizard, a per-gateway thread manager
 * and a user-interface dispatcher. EmulatorGatewayWizardPages reacts to wizard commands from the
 * host. It answers with Hashtable commands addressed to "SetupWizard" through
 * IPluginHost.PostMessageToHost, and sends the entered settings as gateway XML when Next is
 * clicked. EmulatorGatewayPluginThread keeps one EmulatorGateway and its Thread per gateway id,
 * forwards stop, status and message-list calls to it, and runs a separate test object on its own
 * thread. GatewayUserInterface routes host messages by their Destination to the wizard, the
 * dialog, or the status panels registered per gateway id.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using WeldadorMessageServer;
using System.Collections.Generic;

namespace EmulatorGateway
{
    /// <summary>
    /// A setup wizard page for the emulator's send and receive settings. It talks to the host only
    /// through pluginHost, which must be assigned before any wizard command arrives.
    /// </summary>
    public class EmulatorGatewayWizardPages : System.Windows.Forms.UserControl
    {
        private WeldadorMessageServer.IPluginHost pluginHost;
        private bool page1Tested = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NumericUpDown sendDelayNumericUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox messageLoopbackCheckBox;
        private System.Windows.Forms.TextBox emulatedMessageTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown messageCountUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox timeComboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown failurePercentageUpDown;
        private System.Windows.Forms.TabPage tabPage1;

        /// <summary>
        /// Reading Handle makes WinForms create the tab control's window now, not at first display.
        /// Initial values come from a fresh GatewayInfo, and index 1 selects "minute", which
        /// matches the default case in SendConfigurationToHost.
        /// </summary>
        public EmulatorGatewayWizardPages()
        {
            InitializeComponent();

            IntPtr forceHandleCreation = tabControl.Handle;

            PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
            failurePercentageUpDown.Value = gatewayInfo.failedCallsPercentage;
            sendDelayNumericUpDown.Value = gatewayInfo.sendDelay;
            timeComboBox.Items.Add("second");
            timeComboBox.Items.Add("minute");
            timeComboBox.Items.Add("hour");
            timeComboBox.Items.Add("day");
            timeComboBox.SelectedIndex = 1;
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
        /// Marks the page as tested and asks the host to enable Next.
        /// </summary>
        private void GsmModemTestButtonClick(object sender, EventArgs e)
        {
            page1Tested = true;
            EnableNextButton(page1Tested);
        }

        /// <summary>
        /// Next sends the settings, then asks for the finish pages. Previous moves from tab 1 to
        /// tab 0, or leaves the wizard for the start pages when already on tab 0. ShowWizardPages
        /// reports whether the first or last page is showing.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");

            if (command == "NextButtonClicked")
            {
                SendConfigurationToHost();
                ShowFinishPages();
            }
            else if (command == "PreviousButtonClicked")
            {
                if (tabControl.SelectedIndex == 1)
                {
                    tabControl.SelectedIndex = 0;
                    FirstPageReached();
                }
                else if (tabControl.SelectedIndex == 0)
                {
                    ShowStartPages();
                }
            }
            else if (command == "ShowWizardPages")
            {
                if (tabControl.SelectedIndex == 0)
                    FirstPageReached();
                else if (tabControl.SelectedIndex == 1)
                    LastPageReached();
            }

            // After any command except Previous or Setup, being on tab 0 re-enables Next and sets
            // the title. This includes NextButtonClicked itself.
            if (tabControl.SelectedIndex == 0)
            {
                if ((command != "PreviousButtonClicked") && (command != "Setup"))
                {
                    EnableNextButton(true);
                    SetPageTitle("Emulation", "Enter the send and receive SMS emulation settings.");
                }
            }
        }

        /// <summary>
        /// This helper and the ones after it each build a new Hashtable with Destination
        /// "SetupWizard" and a Command. A null pluginHost makes them throw NullReferenceException.
        /// </summary>
        private void SetPageTitle(string title, string question)
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "SetPageTitle");
            queryCommand.Add("PageTitle", title);
            queryCommand.Add("PageQuestion", question);
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void FirstPageReached()
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "FirstPage");
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void LastPageReached()
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "LastPage");
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void ShowStartPages()
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "ShowStartPages");
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void ShowFinishPages()
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "ShowFinishPages");
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void EnableNextButton(bool show)
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", show ? "EnableNextButton" : "DisableNextButton");
            pluginHost.PostMessageToHost(queryCommand);
        }

        private void EnablePreviousButton(bool show)
        {
            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", show ? "EnablePreviousButton" : "DisablePreviousButton");
            pluginHost.PostMessageToHost(queryCommand);
        }

        /// <summary>
        /// Builds the configuration from the controls. Fields not read here, such as
        /// maximumBatchSize or dlrFailedCallsPercentage, keep their GatewayInfo defaults.
        /// statusUpdateRequestNeeded is false, so the gateway simulates delivery reports itself.
        /// </summary>
        private void SendConfigurationToHost()
        {
            PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
            gatewayInfo.failedCallsPercentage = (long)failurePercentageUpDown.Value;
            gatewayInfo.sendDelay = (long)sendDelayNumericUpDown.Value;
            gatewayInfo.statusUpdateRequestNeeded = false;
            gatewayInfo.messageCount = (long)messageCountUpDown.Value;
            // Index 0, 2 and 3 give second, hour and day. Any other index, including 1 or -1 for
            // no selection, gives minute.
            switch (timeComboBox.SelectedIndex)
            {
                case 0: gatewayInfo.timePeriod = PluginData.TimePeriod.Second; break;
                case 2: gatewayInfo.timePeriod = PluginData.TimePeriod.Hour; break;
                case 3: gatewayInfo.timePeriod = PluginData.TimePeriod.Day; break;
                default: gatewayInfo.timePeriod = PluginData.TimePeriod.Minute; break;
            }
            gatewayInfo.emulatedMessage = emulatedMessageTextBox.Text;
            gatewayInfo.loopbackMessages = messageLoopbackCheckBox.Checked;

            Hashtable queryCommand = new Hashtable();
            queryCommand.Add("Destination", "SetupWizard");
            queryCommand.Add("Command", "SetConfiguration");
            queryCommand.Add("Configuration", PluginData.SetGatewayInfoToXml(gatewayInfo));
            pluginHost.PostMessageToHost(queryCommand);
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal: owned components are disposed only on an explicit
            // Dispose, then the base control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.messageLoopbackCheckBox = new System.Windows.Forms.CheckBox();
            this.emulatedMessageTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.timeComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.messageCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.sendDelayNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.failurePercentageUpDown = new System.Windows.Forms.NumericUpDown();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.messageCountUpDown)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sendDelayNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.failurePercentageUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(542, 312);
            this.tabControl.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(534, 286);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Page 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.messageLoopbackCheckBox);
            this.groupBox2.Controls.Add(this.emulatedMessageTextBox);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.timeComboBox);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.messageCountUpDown);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(6, 87);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(522, 154);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Receive message emulation";
            // 
            // messageLoopbackCheckBox
            // 
            this.messageLoopbackCheckBox.Location = new System.Drawing.Point(6, 122);
            this.messageLoopbackCheckBox.Name = "messageLoopbackCheckBox";
            this.messageLoopbackCheckBox.Size = new System.Drawing.Size(510, 24);
            this.messageLoopbackCheckBox.TabIndex = 6;
            this.messageLoopbackCheckBox.Text = "Loop back successfully sent messages as received messages";
            this.messageLoopbackCheckBox.UseVisualStyleBackColor = true;
            // 
            // emulatedMessageTextBox
            // 
            this.emulatedMessageTextBox.Location = new System.Drawing.Point(61, 47);
            this.emulatedMessageTextBox.Multiline = true;
            this.emulatedMessageTextBox.Name = "emulatedMessageTextBox";
            this.emulatedMessageTextBox.Size = new System.Drawing.Size(455, 69);
            this.emulatedMessageTextBox.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(67, 23);
            this.label4.TabIndex = 4;
            this.label4.Text = "&Message:";
            // 
            // timeComboBox
            // 
            this.timeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timeComboBox.FormattingEnabled = true;
            this.timeComboBox.Location = new System.Drawing.Point(226, 18);
            this.timeComboBox.Name = "timeComboBox";
            this.timeComboBox.Size = new System.Drawing.Size(120, 21);
            this.timeComboBox.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(141, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 23);
            this.label3.TabIndex = 2;
            this.label3.Text = "messages per";
            // 
            // messageCountUpDown
            // 
            this.messageCountUpDown.Location = new System.Drawing.Point(61, 19);
            this.messageCountUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.messageCountUpDown.Name = "messageCountUpDown";
            this.messageCountUpDown.Size = new System.Drawing.Size(74, 20);
            this.messageCountUpDown.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 0;
            this.label2.Text = "Receive";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.sendDelayNumericUpDown);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.failurePercentageUpDown);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(522, 75);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Send message emulation";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(167, 47);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 23);
            this.label7.TabIndex = 5;
            this.label7.Text = "seconds";
            // 
            // sendDelayNumericUpDown
            // 
            this.sendDelayNumericUpDown.Location = new System.Drawing.Point(112, 45);
            this.sendDelayNumericUpDown.Name = "sendDelayNumericUpDown";
            this.sendDelayNumericUpDown.Size = new System.Drawing.Size(49, 20);
            this.sendDelayNumericUpDown.TabIndex = 4;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(6, 47);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 23);
            this.label6.TabIndex = 3;
            this.label6.Text = "Send delay:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(167, 19);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 23);
            this.label5.TabIndex = 2;
            this.label5.Text = "%";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Failure percentage:";
            // 
            // failurePercentageUpDown
            // 
            this.failurePercentageUpDown.Location = new System.Drawing.Point(111, 19);
            this.failurePercentageUpDown.Name = "failurePercentageUpDown";
            this.failurePercentageUpDown.Size = new System.Drawing.Size(50, 20);
            this.failurePercentageUpDown.TabIndex = 1;
            // 
            // EmulatorGatewayWizardPages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "EmulatorGatewayWizardPages";
            this.Size = new System.Drawing.Size(542, 312);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.messageCountUpDown)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sendDelayNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.failurePercentageUpDown)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Host entry point for running gateways. Each gateway id maps to one EmulatorGateway running
    /// Run on its own thread.
    /// </summary>
    public class EmulatorGatewayPluginThread : WeldadorMessageServer.IPluginThread
    {
        /// <summary>
        /// Only one test instance exists at a time; StartTest replaces the reference.
        /// </summary>
        EmulatorGatewayTest dummyGatewayTest = null;
        System.Threading.Thread dummyGatewayTestThread = null;

        private string manifest = "";
        /// <summary>
        /// Keyed by gateway id; an entry stays until Unload, even after Stop.
        /// </summary>
        Dictionary<string, GatewayThread> gatewayThreadList = new Dictionary<string, GatewayThread>();

        private class GatewayThread
        {
            public System.Threading.Thread gatewayThread = null;
            public object gateway = null;
            public string gatewayId = "";
        }

        public EmulatorGatewayPluginThread()
        {
            manifest = PluginData.GetManifest();
        }

        public string Manifest
        {
            get
            {
                return manifest;
            }
        }

        /// <summary>
        /// An id that is already present is ignored, so a gateway that was stopped but not unloaded
        /// cannot be restarted under the same id.
        /// </summary>
        public void Start(string gatewayId, System.Collections.Hashtable configuration)
        {
            if (!gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = new EmulatorGateway(gatewayId, configuration);
                GatewayThread gatewayThreadInfo = new GatewayThread();
                gatewayThreadInfo.gateway = gateway as object;
                gatewayThreadInfo.gatewayId = gatewayId;
                gatewayThreadInfo.gatewayThread = new Thread(gateway.Run);
                gatewayThreadInfo.gatewayThread.Start();
                gatewayThreadList.Add(gatewayId, gatewayThreadInfo);
            }
        }

        /// <summary>
        /// Only asks the gateway to stop; the thread ends when Run notices Stopping.
        /// </summary>
        public void Stop(string gatewayId)
        {
            if (gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = (EmulatorGateway)gatewayThreadList[gatewayId].gateway;
                gateway.Stop();
            }
        }

        /// <summary>
        /// Requests the stop and drops the entry immediately, without waiting for the thread to
        /// exit; a later Start with this id creates a new gateway.
        /// </summary>
        public void Unload(string gatewayId)
        {
            if (gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = (EmulatorGateway)gatewayThreadList[gatewayId].gateway;
                gateway.Stop();
                gatewayThreadList.Remove(gatewayId);
            }
        }

        /// <summary>
        /// An unknown id returns an empty Hashtable. "Stopped" is filled in only when a known
        /// gateway returns null from GetStatus.
        /// </summary>
        public System.Collections.Hashtable GetStatus(string gatewayId)
        {
            System.Collections.Hashtable status = new System.Collections.Hashtable();
            if (gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = (EmulatorGateway)gatewayThreadList[gatewayId].gateway;
                status = gateway.GetStatus();
            }
            if (status == null)
            {
                status = new System.Collections.Hashtable();
                status.Add("Status", "Stopped");
            }
            return status;
        }

        public void PostMessageList(string gatewayId, System.Collections.ArrayList messageList)
        {
            if (gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = (EmulatorGateway)gatewayThreadList[gatewayId].gateway;
                gateway.PostMessageListToThread(messageList);
            }
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise it returns up to maxMessages messages from the
        /// gateway's outbound list.
        /// </summary>
        public System.Collections.ArrayList PeekMessageList(string gatewayId, int maxMessages)
        {
            System.Collections.ArrayList messageList = null;

            if (gatewayThreadList.ContainsKey(gatewayId))
            {
                EmulatorGateway gateway = (EmulatorGateway)gatewayThreadList[gatewayId].gateway;
                messageList = gateway.PeekMessageListFromThread(maxMessages);
            }
            return messageList;
        }

        /// <summary>
        /// Creates a new test from the command and starts its Run on a fresh thread.
        /// </summary>
        public void StartTest(System.Collections.Hashtable testCommand)
        {
            dummyGatewayTest = new EmulatorGatewayTest(testCommand);
            dummyGatewayTestThread = new System.Threading.Thread(dummyGatewayTest.Run);
            dummyGatewayTestThread.Start();
        }

        public System.Collections.ArrayList PeekTestMessageList(int maxMessages)
        {
            System.Collections.ArrayList messageList = null;
            if (dummyGatewayTest != null)
            {
                messageList = dummyGatewayTest.PeekMessageListFromThread(maxMessages);
            }
            return messageList;
        }

        /// <summary>
        /// Stops the running test, if any, then drops both references so PeekTestMessageList
        /// returns null.
        /// </summary>
        public void UnloadTest()
        {
            if (dummyGatewayTest != null)
            {
                dummyGatewayTest.Stop();
            }
            dummyGatewayTest = null;
            dummyGatewayTestThread = null;
        }
    }

    /// <summary>
    /// Host-facing user interface. It owns the current dialog and wizard page instances plus a list
    /// of status panels keyed by gateway id.
    /// </summary>
    public class GatewayUserInterface : WeldadorMessageServer.IPluginUserInterface
    {
        private WeldadorMessageServer.IPluginHost pluginHost;
        private string manifest = "";
        private System.Collections.ArrayList gatewayPanelList = new System.Collections.ArrayList();
        /// <summary>
        /// Replaced each time SetupDialogPages is read, so Configuration always refers to the
        /// latest instance handed out.
        /// </summary>
        private EmulatorGatewayDialogPages setupDialogPages = new EmulatorGatewayDialogPages();
        private EmulatorGatewayWizardPages setupWizardPages = new EmulatorGatewayWizardPages();

        private class GatewayPanel
        {
            public string gatewayId = "";
            public EmulatorGatewayStatusPanel statusPanel = null;
        }

        public GatewayUserInterface()
        {
            manifest = PluginData.GetManifest();
        }

        /// <summary>
        /// The getter returns the wizard's host. The setter stores the host for pages and panels
        /// created later and also assigns it to the current wizard.
        /// </summary>
        public WeldadorMessageServer.IPluginHost PluginHost
        {
            get
            {
                return setupWizardPages.PluginHost;
            }
            set
            {
                pluginHost = value;
                setupWizardPages.PluginHost = value;
            }
        }

        public string Manifest
        {
            get
            {
                return manifest;
            }
        }

        /// <summary>
        /// Passes straight through to the current dialog instance. A value set before
        /// SetupDialogPages is next read stays on the replaced instance.
        /// </summary>
        public string Configuration
        {
            get
            {
                return setupDialogPages.Configuration;
            }
            set
            {
                setupDialogPages.Configuration = value;
            }
        }

        /// <summary>
        /// A new instance is created on every read and given the stored host.
        /// </summary>
        public System.Windows.Forms.UserControl SetupDialogPages
        {
            get
            {
                setupDialogPages = new EmulatorGatewayDialogPages();
                setupDialogPages.PluginHost = pluginHost;
                return setupDialogPages;
            }
        }

        /// <summary>
        /// A new instance is created on every read. Later wizard messages go to this newest
        /// instance.
        /// </summary>
        public System.Windows.Forms.UserControl SetupWizardPages
        {
            get
            {
                setupWizardPages = new EmulatorGatewayWizardPages();
                setupWizardPages.PluginHost = pluginHost;
                return setupWizardPages;
            }
        }

        public System.Windows.Forms.UserControl RemoveWizardPages
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Removes any panels already registered for this id before adding a new one, so each id
        /// has at most one entry in the list.
        /// </summary>
        public System.Windows.Forms.UserControl AddStatusPanel(string pluginId)
        {
            GatewayPanel gatewayPanel;
            System.Collections.ArrayList deleteList = new System.Collections.ArrayList();
            foreach (GatewayPanel gp in gatewayPanelList)
            {
                if (gp.gatewayId == pluginId)
                {
                    deleteList.Add(gp as object);
                }
            }
            // Removal happens in a second loop because an ArrayList cannot be modified while
            // foreach enumerates it.
            foreach (GatewayPanel gp in deleteList)
            {
                gatewayPanelList.Remove(gp as object);
            }

            gatewayPanel = new GatewayPanel();
            gatewayPanel.gatewayId = pluginId;
            gatewayPanel.statusPanel = new EmulatorGatewayStatusPanel(pluginId);
            gatewayPanel.statusPanel.PluginHost = pluginHost;
            gatewayPanelList.Add(gatewayPanel as object);
            return gatewayPanel.statusPanel;
        }

        /// <summary>
        /// Messages are dispatched on Destination; any other value is ignored. StatusPanel messages
        /// go to the panel whose gatewayId equals the message's ModuleId.
        /// </summary>
        public void PostMessageToUserInterface(Hashtable message)
        {
            string destination = Weldador.ThreadBase.GetHashtableValue(message, "Destination", "");
            if (destination == "SetupWizard")
            {
                setupWizardPages.PostMessageToUserInterface(message);
            }
            else if (destination == "SetupDialog")
            {
                setupDialogPages.PostMessageToUserInterface(message);
            }
            else if (destination == "StatusPanel")
            {
                string moduleId = Weldador.ThreadBase.GetHashtableValue(message, "ModuleId", "");
                for (int i = 0; i < gatewayPanelList.Count; ++i)
                {
                    GatewayPanel gp = (GatewayPanel)gatewayPanelList[i];
                    if (gp.gatewayId == moduleId)
                    {
                        EmulatorGatewayStatusPanel statusPanel = gp.statusPanel;
                        statusPanel.PostMessageToUserInterface(message);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every panel entry registered for this id; an unknown id changes nothing.
        /// </summary>
        public void RemoveStatusPanel(string pluginId)
        {
            System.Collections.ArrayList deleteList = new System.Collections.ArrayList();
            foreach (GatewayPanel gp in gatewayPanelList)
            {
                if (gp.gatewayId == pluginId)
                {
                    deleteList.Add(gp as object);
                }
            }
            foreach (GatewayPanel gp in deleteList)
            {
                gatewayPanelList.Remove(gp as object);
            }
        }
    }
}
