using System;
using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The setup wizard: for each item it adds, a start page to choose the plug-in and name the
	/// item, then the plug-in's own wizard pages, which send the item's configuration back through
	/// the host (A(Hashtable)).
	/// </summary>
	public class FF : DialogForm
	{
		/// <summary>
		/// A adds a gateway, B a connector, C sets up the whole configuration: a gateway, then a
		/// connector.
		/// </summary>
		public enum CF
		{
			A,
			B,
			C
		}

		private CD server;
		private CD.GeneralSettings settings;
		private string[] gatewayTypes = new string[0];
		private string[] connectorTypes = new string[0];
		private string gatewayId = "";
		private string connectorId = "";
		private CD.Gateway newGateway;
		private CD.Connector newConnector;
		private Queue steps = new Queue();
		private bool gatewayStep;
		private ArrayList plugins = new ArrayList();
		private string configuration = "";
		private Label title = new Label();
		private ComboBox pluginBox = new ComboBox();
		private TextBox nameBox = new TextBox();
		private FlowLayoutPanel startPage = new FlowLayoutPanel();
		private Panel pages = new Panel();
		private Button backButton = new Button();
		private Button nextButton = new Button();

		public FF(CD server, string applicationFile, ImageList images)
		{
			this.server = server;
			title.Dock = DockStyle.Top;
			title.Height = 40;
			pluginBox.DropDownStyle = ComboBoxStyle.DropDownList;
			pluginBox.Width = 300;
			startPage.Dock = DockStyle.Fill;
			startPage.FlowDirection = FlowDirection.TopDown;
			startPage.Controls.AddRange(new Control[] { pluginBox, nameBox });
			pages.Dock = DockStyle.Fill;
			pages.Controls.Add(startPage);
			AddButton(nextButton, "Next", delegate { Next(); });
			AddButton(backButton, "Back", delegate { Post("PreviousButtonClicked"); });
			Controls.Add(pages);
			Controls.Add(title);
			pluginBox.SelectedIndexChanged += delegate
			{
				if (pluginBox.SelectedIndex >= 0)
				{
					nameBox.Text = Plugin().Name;
				}
			};
			FormClosed += delegate { pages.Controls.Clear(); };
		}

		public void A(CF mode)
		{
			if (mode != CF.B)
			{
				steps.Enqueue(true);
			}
			if (mode != CF.A)
			{
				steps.Enqueue(false);
			}
			NextStep();
		}

		public void C(string[] types)
		{
			gatewayTypes = types;
		}

		public void D(string[] types)
		{
			connectorTypes = types;
		}

		public void A(CD.GeneralSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// The id of the gateway added.
		/// </summary>
		public string A()
		{
			return gatewayId;
		}

		/// <summary>
		/// The id of the connector added.
		/// </summary>
		public string B()
		{
			return connectorId;
		}

		/// <summary>
		/// The general settings, as the wizard leaves them, with the plug-in types added.
		/// </summary>
		public CD.GeneralSettings E()
		{
			settings.GatewayTypes = gatewayTypes;
			settings.ConnectorTypes = connectorTypes;
			return settings;
		}

		/// <summary>
		/// The plug-in types of the gateways, with the one added.
		/// </summary>
		public string[] F()
		{
			return gatewayTypes;
		}

		/// <summary>
		/// The plug-in types of the connectors, with the one added.
		/// </summary>
		public string[] G()
		{
			return connectorTypes;
		}

		/// <summary>
		/// A message from the plug-in's wizard pages.
		/// </summary>
		public void A(Hashtable message)
		{
			string command = global::A.D.C(message, "Command", "");
			if (command == "EnableNextButton" || command == "DisableNextButton")
			{
				nextButton.Enabled = command == "EnableNextButton";
			}
			else if (command == "SetPageTitle")
			{
				title.Text = global::A.D.C(message, "PageTitle", "") + "\n" + global::A.D.C(message, "PageQuestion", "");
			}
			else if (command == "SetConfiguration")
			{
				configuration = global::A.D.C(message, "Configuration", "");
			}
			else if (command == "ShowStartPages")
			{
				ShowPage(startPage);
			}
			else if (command == "ShowFinishPages")
			{
				Finish();
			}
		}

		private void NextStep()
		{
			gatewayStep = (bool)steps.Dequeue();
			plugins = gatewayStep ? server.GetGatewayPluginInfo() : server.GetConnectorPluginInfo();
			pluginBox.Items.Clear();
			foreach (object info in plugins.ToArray())
			{
				if (CanAdd(info))
				{
					pluginBox.Items.Add(Source(info).Name);
				}
				else
				{
					plugins.Remove(info);
				}
			}
			if (pluginBox.Items.Count > 0)
			{
				pluginBox.SelectedIndex = 0;
			}
			configuration = "";
			title.Text = "";
			ShowPage(startPage);
		}

		private void Next()
		{
			if (startPage.Visible)
			{
				if (pluginBox.SelectedIndex >= 0)
				{
					object info = plugins[pluginBox.SelectedIndex];
					UserControl wizard = info is CD.GatewayUserInterfaceInfo ? ((CD.GatewayUserInterfaceInfo)info).UserInterface : ((CD.ConnectorUserInterfaceInfo)info).UserInterface;
					wizard.Dock = DockStyle.Fill;
					pages.Controls.Add(wizard);
					ShowPage(wizard);
					Post("ShowWizardPages");
				}
			}
			else
			{
				Post("NextButtonClicked");
			}
		}

		private void ShowPage(Control page)
		{
			foreach (Control control in pages.Controls)
			{
				control.Visible = control == page;
			}
			backButton.Enabled = page != startPage;
			nextButton.Enabled = true;
		}

		/// <summary>
		/// Makes the item with the configuration its plug-in sent and its defaults, then goes on to
		/// the next one; the items go into the server's lists once the last one is made.
		/// </summary>
		private void Finish()
		{
			CD.PluginUserInterface plugin = Plugin();
			if (gatewayStep)
			{
				CD.GatewayUserInterfaceInfo info = (CD.GatewayUserInterfaceInfo)plugins[pluginBox.SelectedIndex];
				CD.Gateway gateway = new CD.Gateway();
				gateway.Id = server.GenerateGatewayId();
				gateway.Name = server.CreateUniqueGatewayName(gateway.Id, nameBox.Text);
				gateway.Type = plugin.Code;
				gateway.Description = plugin.Description;
				gateway.Settings = configuration;
				gateway.Enabled = info.DefaultEnabled;
				gateway.SendEnabled = info.DefaultSend;
				gateway.ReceiveEnabled = info.DefaultReceive;
				newGateway = gateway;
				gatewayId = gateway.Id;
				gatewayTypes = WithType(gatewayTypes, plugin.Code);
			}
			else
			{
				CD.ConnectorUserInterfaceInfo info = (CD.ConnectorUserInterfaceInfo)plugins[pluginBox.SelectedIndex];
				CD.Connector connector = new CD.Connector();
				connector.Id = server.GenerateConnectorId();
				connector.Name = server.CreateUniqueConnectorName(connector.Id, nameBox.Text);
				connector.Type = plugin.Code;
				connector.Description = plugin.Description;
				connector.Settings = configuration;
				connector.Enabled = info.DefaultEnabled;
				connector.SendEnabled = info.DefaultSend;
				connector.ReceiveEnabled = info.DefaultReceive;
				newConnector = connector;
				connectorId = connector.Id;
				connectorTypes = WithType(connectorTypes, plugin.Code);
			}
			for (int i = pages.Controls.Count - 1; i >= 0; i--)
			{
				if (pages.Controls[i] != startPage)
				{
					pages.Controls.RemoveAt(i);
				}
			}
			if (steps.Count > 0)
			{
				NextStep();
				return;
			}
			if (newGateway != null)
			{
				ArrayList connectorIds = new ArrayList();
				foreach (CD.Connector connector in server.Connectors)
				{
					connectorIds.Add(connector.Id);
				}
				server.AddGateway(newGateway, (string[])connectorIds.ToArray(typeof(string)));
			}
			if (newConnector != null)
			{
				foreach (CD.Gateway gateway in server.Gateways)
				{
					CD.Gateway route = new CD.Gateway();
					route.Id = gateway.Id;
					route.Name = gateway.Name;
					route.Description = gateway.Description;
					newConnector.Gateways.Add(route);
				}
				server.AddConnector(newConnector);
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Whether the plug-in allows one more gateway (connector) of its type than the server has.
		/// </summary>
		private bool CanAdd(object info)
		{
			long count = 0;
			foreach (object item in gatewayStep ? server.Gateways : server.Connectors)
			{
				if ((item is CD.Gateway ? ((CD.Gateway)item).Type : ((CD.Connector)item).Type) == Source(info).Code)
				{
					count++;
				}
			}
			return count < (info is CD.GatewayUserInterfaceInfo ? ((CD.GatewayUserInterfaceInfo)info).MaxInstances : ((CD.ConnectorUserInterfaceInfo)info).MaxInstances);
		}

		private static string[] WithType(string[] types, string type)
		{
			if (Array.IndexOf(types, type) >= 0)
			{
				return types;
			}
			ArrayList list = new ArrayList(types);
			list.Add(type);
			return (string[])list.ToArray(typeof(string));
		}

		private CD.PluginUserInterface Plugin()
		{
			return Source(plugins[pluginBox.SelectedIndex]);
		}

		private static CD.PluginUserInterface Source(object info)
		{
			return info is CD.GatewayUserInterfaceInfo ? ((CD.GatewayUserInterfaceInfo)info).Source : ((CD.ConnectorUserInterfaceInfo)info).Source;
		}

		/// <summary>
		/// Sends a wizard command to the chosen plug-in's pages.
		/// </summary>
		private void Post(string command)
		{
			Hashtable message = new Hashtable();
			message["Destination"] = "SetupWizard";
			message["Command"] = command;
			if (gatewayStep)
			{
				server.SetGatewayUserInterfaceValues(Plugin().Code, message);
			}
			else
			{
				server.SetConnectorUserInterfaceValues(Plugin().Code, message);
			}
		}
	}
}
