// Part of the PluginHost stand-in (see Program.cs): the server console's place for a plug-in's
// setup wizard pages, setup dialog pages and status panel, in one window.
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using WeldadorMessageServer;

namespace PluginHost
{
    internal sealed class UserInterfaceWindow : Form, IPluginHost
    {
        private readonly IPluginUserInterface userInterface;
        private readonly IPluginThread plugin;
        private readonly Program.Instance instance;
        private readonly string id, kind;
        private readonly Timer timer = new Timer();

        public UserInterfaceWindow(IPluginUserInterface userInterface, IPluginThread plugin)
        {
            this.userInterface = userInterface;
            this.plugin = plugin;
            instance = Program.instances.Find(i => i.Plugin == plugin);
            id = instance == null ? "ui" : instance.Id;
            XmlDocument manifest = new XmlDocument();
            manifest.LoadXml(userInterface.Manifest);
            kind = manifest.SelectSingleNode("//PluginType").InnerText;
            Text = "PluginHost: " + manifest.SelectSingleNode("//PluginName").InnerText;
            Width = 900;
            Height = 700;
            userInterface.PluginHost = this;

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            TabPage wizardPage = new TabPage("Setup wizard");
            Control wizard = userInterface.SetupWizardPages;
            wizard.Dock = DockStyle.Fill;
            wizardPage.Controls.Add(wizard);
            wizardPage.Controls.Add(Buttons(
                Button("< Previous", delegate { Post("SetupWizard", "PreviousButtonClicked"); }),
                Button("Next >", delegate { Post("SetupWizard", "NextButtonClicked"); })));

            TabPage dialogPage = new TabPage("Setup dialog");
            Control dialog = userInterface.SetupDialogPages;
            dialog.Dock = DockStyle.Fill;
            if (instance != null && instance.Configuration != "")
                userInterface.Configuration = SettingsOf(instance.Configuration);
            dialogPage.Controls.Add(dialog);
            dialogPage.Controls.Add(Buttons(Button("Apply", delegate { Apply(); })));

            TabPage statusPage = new TabPage("Status panel");
            Control panel = userInterface.AddStatusPanel(id);
            panel.Dock = DockStyle.Fill;
            statusPage.Controls.Add(panel);

            tabs.TabPages.AddRange(new TabPage[] { wizardPage, dialogPage, statusPage });
            Controls.Add(tabs);

            Load += delegate
            {
                Post("SetupWizard", "ShowWizardPages");
                Hashtable setup = Message("SetupDialog", "Setup");
                setup["pluginDataPath"] = instance == null ? Path.GetTempPath() : instance.Folder;
                setup[kind + "Id"] = id;
                setup[kind + "Name"] = id;
                setup["InfoDatabaseName"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoDatabase.sqlite");
                userInterface.PostMessageToUserInterface(setup);
                // The wizard gets the same Setup, as from the server.
                setup["Destination"] = "SetupWizard";
                userInterface.PostMessageToUserInterface(setup);
            };
            timer.Interval = 100;
            timer.Tick += delegate { Program.Tick(); };
            timer.Start();
        }

        private static Button Button(string text, EventHandler click)
        {
            Button button = new Button { Text = text, Width = 100, Dock = DockStyle.Right };
            button.Click += click;
            return button;
        }

        private static Panel Buttons(params Button[] buttons)
        {
            Panel panel = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            panel.Controls.AddRange(buttons);
            return panel;
        }

        private static Hashtable Message(string destination, string command)
        {
            Hashtable message = new Hashtable();
            message["Destination"] = destination;
            message["Command"] = command;
            return message;
        }

        private void Post(string destination, string command)
        {
            userInterface.PostMessageToUserInterface(Message(destination, command));
        }

        /// <summary>Prints each message; acts on those for the server (a test, a message to send).</summary>
        public void PostMessageToHost(Hashtable message)
        {
            Program.Print("ui", message);
            if ((message["Destination"] as string) != "MessageServer")
                return;
            string command = message["Command"] as string;
            if (command == "GatewayTestCommand" || command == "ConnectorTestCommand")
                Program.StartTest(plugin, message, userInterface.PostMessageToUserInterface);
            else if (command == "SendMessage")
                Program.SendToGateway(Program.instances.Find(i => i.Id == (message["GatewayId"] as string)), message, (message["ConnectorId"] as string) ?? "");
        }

        /// <summary>
        /// The settings block of a gateway's or connector's configuration (its GatewayInfo or
        /// ConnectorInfo element), which the server hands to the setup dialog.
        /// </summary>
        private static string SettingsOf(string configuration)
        {
            XmlDocument whole = new XmlDocument { PreserveWhitespace = true };
            whole.LoadXml(configuration);
            foreach (XmlNode node in whole.DocumentElement.ChildNodes)
                if (node is XmlElement && node.Name.EndsWith("Info"))
                    return node.OuterXml;
            return configuration;
        }

        /// <summary>Puts the dialog's configuration into the instance's and hands it on as the server does.</summary>
        private void Apply()
        {
            string configuration = userInterface.Configuration;
            Console.WriteLine("ui Configuration=" + configuration.Replace("\r", "").Replace("\n", "\\n"));
            if (instance == null || instance.Configuration == "")
                return;
            XmlDocument part = new XmlDocument { PreserveWhitespace = true };
            part.LoadXml(configuration);
            XmlDocument whole = new XmlDocument { PreserveWhitespace = true };
            whole.LoadXml(instance.Configuration);
            XmlNode old = whole.SelectSingleNode("//" + part.DocumentElement.Name);
            if (old == null)
                return;
            old.ParentNode.ReplaceChild(whole.ImportNode(part.DocumentElement, true), old);
            instance.Configuration = whole.OuterXml;
            Hashtable change = new Hashtable();
            change["PacketName"] = "ChangeProperty";
            change["Property"] = "Settings";
            change["Value"] = instance.Configuration;
            plugin.PostMessageList(instance.Id, new ArrayList { change });
        }

        /// <summary>Feeds the status panel with the instance's statistics and status, as the console does.</summary>
        public void Show(Program.Instance source, Hashtable packet)
        {
            if (source != instance)
                return;
            Hashtable update = Message("StatusPanel", "StatusUpdate");
            update["ModuleId"] = id;
            update["Configuration"] = instance.Configuration;
            update[kind + "CommunicationLogFolderName"] = Path.Combine(instance.Folder, "Logs");
            string name = packet["PacketName"] as string;
            if (name == "Statistics")
                update[kind + "Statistics"] = packet["Statistics"];
            else if (name == "Status")
                update["ServerStatistics"] = string.Format("<ServerStatistics><StatisticsTime>{0}</StatisticsTime><{1}StatusList><{1} Id=\"{2}\" Active=\"{3}\"><Status>{4}</Status></{1}></{1}StatusList></ServerStatistics>",
                    DateTime.Now.Ticks, kind, id, (packet["Active"] as string) == "True" ? "1" : "0", System.Security.SecurityElement.Escape((packet["Status"] as string) ?? ""));
            else
                return;
            userInterface.PostMessageToUserInterface(update);
        }
    }
}
