/*
 * Hosts a single dialog page as the wizard's only page and answers the host's button messages by
 * posting commands back, each addressed to SetupWizard.
 */
using System.Collections;
using System.Windows.Forms;
using WeldadorMessageServer;
using Weldador;

namespace SQLConnector
{
	/// <summary>
	/// The setup wizard: one page with the connector settings; Next hands them to the host.
	/// </summary>
	public class SQLConnectorWizardPages : UserControl
	{
		private IPluginHost pluginHost;
		private SQLConnectorDialogPages settingsPage = new SQLConnectorDialogPages();

		public SQLConnectorWizardPages()
		{
			settingsPage.Dock = DockStyle.Fill;
			Controls.Add(settingsPage);
			Size = new System.Drawing.Size(542, 312);
		}

		public IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = ThreadBase.GetHashtableValue(message, "Command", "");
			if (command == "NextButtonClicked")
			{
				// The configuration is read from the page at the moment Next is clicked, so it
				// holds every edit made so far.
				SendToHost("SetConfiguration", "Configuration", settingsPage.Configuration);
				SendToHost("ShowFinishPages");
			}
			else if (command == "PreviousButtonClicked")
			{
				SendToHost("ShowStartPages");
			}
			else if (command == "ShowWizardPages")
			{
				SendToHost("FirstPage");
				SendToHost("LastPage");
			}
			// Sent after every message, known command or not, so the title is posted again each
			// time.
			SendToHost("SetPageTitle", "PageTitle", "Database", "PageQuestion", "Enter the connection string and the tables and columns to use.");
		}

		private void SendToHost(string command, params string[] pairs)
		{
			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", command);
			// Entries are read as key, value pairs, and a trailing odd entry is dropped, so the
			// title call adds PageTitle and PageQuestion.
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				message.Add(pairs[i], pairs[i + 1]);
			}
			if (pluginHost != null)
			{
				pluginHost.PostMessageToHost(message);
			}
		}
	}
}
