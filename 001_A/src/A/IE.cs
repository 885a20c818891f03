using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The properties of one gateway or connector: its name, description and state, and the
	/// plug-in's own setup dialog pages, which edit its settings.
	/// </summary>
	public class IE : DialogForm
	{
		/// <summary>
		/// A edits a gateway, B a connector.
		/// </summary>
		public enum GE
		{
			A,
			B
		}

		private CD server;
		private string id;
		private GE kind;
		private TextBox nameBox = new TextBox();
		private TextBox descriptionBox = new TextBox();
		private CheckBox enabledBox = new CheckBox();
		private Panel pages = new Panel();

		public IE(CD server, string applicationFile, string propertiesFolder, string id, string license, ImageList images)
		{
			this.server = server;
			this.id = id;
			FlowLayoutPanel top = new FlowLayoutPanel();
			top.Dock = DockStyle.Top;
			top.AutoSize = true;
			enabledBox.Text = Localizer.GetString("Enabled");
			descriptionBox.Width = 300;
			top.Controls.AddRange(new Control[] { nameBox, descriptionBox, enabledBox });
			AddButton(new Button(), "OK", delegate { Save(); });
			pages.Dock = DockStyle.Fill;
			Controls.Add(pages);
			Controls.Add(top);
			// The plug-in's pages belong to the plug-in: they leave before the dialog is disposed.
			FormClosed += delegate { pages.Controls.Clear(); };
		}

		/// <summary>
		/// Chooses the kind of item and shows it with its plug-in's pages.
		/// </summary>
		public void A(GE kind)
		{
			this.kind = kind;
			UserControl control;
			if (kind == GE.A)
			{
				CD.Gateway gateway = server.GetGatewayById(id);
				Show(gateway.Name, gateway.Description, gateway.Enabled);
				server.LoadGatewayUserInterfaceSettings(id);
				control = server.GetGatewayUserInterfaceControl(id);
			}
			else
			{
				CD.Connector connector = server.GetConnectorById(id);
				Show(connector.Name, connector.Description, connector.Enabled);
				server.LoadConnectorUserInterfaceSettings(id);
				control = server.GetConnectorUserInterfaceControl(id);
			}
			if (control != null)
			{
				control.Dock = DockStyle.Fill;
				pages.Controls.Add(control);
			}
		}

		private void Show(string name, string description, bool enabled)
		{
			nameBox.Text = name;
			descriptionBox.Text = description;
			enabledBox.Checked = enabled;
		}

		/// <summary>
		/// Whether the item is enabled.
		/// </summary>
		public bool A()
		{
			return enabledBox.Checked;
		}

		private void Save()
		{
			if (kind == GE.A)
			{
				CD.Gateway gateway = server.GetGatewayById(id);
				gateway.Name = server.CreateUniqueGatewayName(id, nameBox.Text);
				gateway.Description = descriptionBox.Text;
				gateway.Enabled = enabledBox.Checked;
				gateway.Settings = server.GetGatewayUserInterfaceSettings(id);
			}
			else
			{
				CD.Connector connector = server.GetConnectorById(id);
				connector.Name = server.CreateUniqueConnectorName(id, nameBox.Text);
				connector.Description = descriptionBox.Text;
				connector.Enabled = enabledBox.Checked;
				connector.Settings = server.GetConnectorUserInterfaceSettings(id);
			}
			DialogResult = DialogResult.OK;
		}
	}
}
