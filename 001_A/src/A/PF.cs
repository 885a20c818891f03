using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The server's page: the state of the message server's service and its counters.
	/// </summary>
	public class PF : UserControl
	{
		private CD server;
		private ServiceController service;
		private DoubleBufferedListView list = new DoubleBufferedListView();

		public PF(CD server, ServiceController service, D settings, ImageList images)
		{
			this.server = server;
			this.service = service;
			list.View = View.Details;
			list.Dock = DockStyle.Fill;
			list.SmallImageList = images;
			list.Columns.Add("", 200);
			list.Columns.Add("", 300);
			Controls.Add(list);
		}

		/// <summary>
		/// The page shows while the server is the selected node.
		/// </summary>
		public void A(bool selected)
		{
			Visible = selected;
		}

		/// <summary>
		/// Reads the service's state and the counters again.
		/// </summary>
		public void B()
		{
			string state;
			try
			{
				service.Refresh();
				state = service.Status.ToString();
			}
			catch (Exception ex)
			{
				state = ex.Message;
			}
			CD.ServerStatus status = server.Status;
			list.BeginUpdate();
			list.Items.Clear();
			Add(server.License.ProductName, status.Title + " " + status.Text);
			Add(Localizer.GetString("Service"), state);
			Add(Localizer.GetString("Started"), status.StartTime.ToString(server.Settings.DateTimeFormat));
			Add(Localizer.GetString("Sent"), status.Sent.ToString());
			Add(Localizer.GetString("Failed"), status.Failed.ToString());
			Add(Localizer.GetString("Received"), status.Received.ToString());
			Add(Localizer.GetString("Queued"), status.Queued.ToString());
			Add(Localizer.GetString("Deleted"), status.Deleted.ToString());
			list.EndUpdate();
		}

		private void Add(string name, string value)
		{
			list.Items.Add(new ListViewItem(new string[] { name, value }));
		}
	}
}
