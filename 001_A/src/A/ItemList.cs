using System;
using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The list of the configured gateways or connectors, with a menu that asks to add, edit or
	/// delete one. Add is offered only while the licence allows another.
	/// </summary>
	public abstract class ItemList : UserControl
	{
		protected CD server;
		private DoubleBufferedListView list = new DoubleBufferedListView();
		private ToolStripMenuItem addItem = new ToolStripMenuItem(Localizer.GetString("Add"));
		private ToolStripMenuItem editItem = new ToolStripMenuItem(Localizer.GetString("Edit"));
		private ToolStripMenuItem deleteItem = new ToolStripMenuItem(Localizer.GetString("Delete"));

		protected ItemList(CD server, ImageList images)
		{
			this.server = server;
			list.View = View.Details;
			list.FullRowSelect = true;
			list.Dock = DockStyle.Fill;
			list.SmallImageList = images;
			list.Columns.Add(Localizer.GetString("Name"), 200);
			list.Columns.Add(Localizer.GetString("Type"), 150);
			list.Columns.Add(Localizer.GetString("Description"), 300);
			list.ContextMenuStrip = new ContextMenuStrip();
			list.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { addItem, editItem, deleteItem });
			list.ContextMenuStrip.Opening += delegate
			{
				addItem.Visible = Items().Count < Limit();
				editItem.Enabled = deleteItem.Enabled = list.SelectedItems.Count == 1;
			};
			addItem.Click += delegate { Add(); };
			editItem.Click += delegate { Edit((string)list.SelectedItems[0].Tag); };
			deleteItem.Click += delegate { Delete((string)list.SelectedItems[0].Tag); };
			list.DoubleClick += delegate
			{
				if (list.SelectedItems.Count == 1)
				{
					Edit((string)list.SelectedItems[0].Tag);
				}
			};
			Controls.Add(list);
			foreach (object item in Items())
			{
				A(Row(item)[0]);
			}
		}

		protected abstract ArrayList Items();

		/// <summary>
		/// The licence's limit on the number of items.
		/// </summary>
		protected abstract int Limit();

		/// <summary>
		/// Id, name, type and description of an item.
		/// </summary>
		protected abstract string[] Row(object item);

		protected abstract void Add();

		protected abstract void Edit(string id);

		protected abstract void Delete(string id);

		/// <summary>
		/// Adds, updates or removes the row of one id, as the configuration now holds it.
		/// </summary>
		public void A(string id)
		{
			ListViewItem row = null;
			foreach (ListViewItem candidate in list.Items)
			{
				if ((string)candidate.Tag == id)
				{
					row = candidate;
				}
			}
			foreach (object item in Items())
			{
				string[] values = Row(item);
				if (values[0] == id)
				{
					if (row == null)
					{
						row = list.Items.Add("");
						row.Tag = id;
					}
					row.SubItems.Clear();
					row.Text = values[1];
					row.SubItems.Add(values[2]);
					row.SubItems.Add(values[3]);
					return;
				}
			}
			if (row != null)
			{
				row.Remove();
			}
		}
	}
}
