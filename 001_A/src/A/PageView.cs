using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// A list of one store's records a page at a time, loaded on a worker thread, with buttons to
	/// page through them. Pages follow BB.A: -3 next, -4 previous, -5 the current page again, -6
	/// the first page.
	/// </summary>
	public abstract class PageView : UserControl
	{
		protected CD server;
		protected TD host;
		protected string group;
		protected string groupAlias;
		protected DoubleBufferedListView list = new DoubleBufferedListView();
		private Label pageLabel = new Label();
		private bool loading;

		protected PageView(CD server, TD host, string group, string groupAlias, params string[] columns)
		{
			this.server = server;
			this.host = host;
			this.group = group;
			this.groupAlias = groupAlias;
			list.View = View.Details;
			list.FullRowSelect = true;
			list.Dock = DockStyle.Fill;
			foreach (string column in columns)
			{
				list.Columns.Add(Localizer.GetString(column), 150);
			}
			FlowLayoutPanel navigation = new FlowLayoutPanel();
			navigation.Dock = DockStyle.Bottom;
			navigation.AutoSize = true;
			AddButton(navigation, "|<", -6);
			AddButton(navigation, "<", -4);
			AddButton(navigation, ">", -3);
			pageLabel.AutoSize = true;
			navigation.Controls.Add(pageLabel);
			Controls.Add(list);
			Controls.Add(navigation);
		}

		private void AddButton(FlowLayoutPanel navigation, string text, long page)
		{
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += delegate { A(page); };
			navigation.Controls.Add(button);
		}

		/// <summary>
		/// Loads a page; a request made while a page loads is dropped.
		/// </summary>
		public void A(long page)
		{
			if (loading)
			{
				return;
			}
			loading = true;
			Thread thread = new Thread(delegate () { Load(page); });
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The timed refresh: loads the current page again.
		/// </summary>
		public void A()
		{
			A(-5L);
		}

		/// <summary>
		/// Runs on the worker thread: reads the page and hands it to Show on the UI thread.
		/// </summary>
		protected abstract void Load(long page);

		/// <summary>
		/// Shows the rows of a page, or hands a store's failure to the host.
		/// </summary>
		protected void Show(ArrayList records, BB.W info)
		{
			loading = false;
			if (records.Count == 1 && records[0] is TD.SD)
			{
				host.A((TD.SD)records[0]);
				return;
			}
			list.BeginUpdate();
			list.Items.Clear();
			foreach (object record in records)
			{
				list.Items.Add(Row(record));
			}
			list.EndUpdate();
			pageLabel.Text = info.E + " / " + info.F;
		}

		protected abstract ListViewItem Row(object record);
	}
}
