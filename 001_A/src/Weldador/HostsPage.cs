/*
 * Shows the configuration form's hosts in a grouped, sorted, single-selection list view. Each row
 * has the host's name, a Yes/No column from its Handles flag, and a status icon picked from its
 * Enabled, Connected and Valid flags. BuildList fills the view from cf.Hosts, and AddHost
 * refreshes, inserts or removes one row by host key. The control never edits hosts itself: create,
 * modify and delete requests go out through the onCreateNew, onModify and onDelete delegates, and
 * after a modify or delete the whole list is rebuilt from cf.Hosts.
 */
using System;
using System.Windows.Forms;

namespace Weldador
{
    public class HostsPage : UserControl
    {
        private Localizer lmsg;

        private ConfigureForm cf;

        private ListView lv;

        private ColumnHeader ch;

        private ColumnHeader ch1;

        private ContextMenuStrip contextMenuStrip1;

        private ToolStripMenuItem addCntxToolStripMenuItem;

        private ToolStripMenuItem deleteCntxToolStripMenuItem;

        private ToolStripSeparator toolStripSeparator1;

        private ToolStripMenuItem modifiCntxToolStripMenuItem;

        public string extraText = "";

        public string extraText2 = "";

        /// <summary>
        /// Raised by the Create menu entry; when unset, the click does nothing.
        /// </summary>
        public Action onCreateNew;

        /// <summary>
        /// Receives the selected row's Tag, which holds the host key, when a row is activated or
        /// the modify menu entry is clicked.
        /// </summary>
        public Action<string> onModify;

        /// <summary>
        /// Receives the selected row's host key from the Delete menu entry.
        /// </summary>
        public Action<string> onDelete;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The caller's image list is attached before BuildList runs, because the status icons
        /// refer to its positions 6 to 9.
        /// </summary>
        public HostsPage(ConfigureForm cf, Localizer m, ImageList imgl)
        {
            InitializeComponent();
            this.cf = cf;
            this.lmsg = m;
            lv.SmallImageList = imgl;
            BuildList();
        }

        /// <summary>
        /// Syncs one row with cf.Hosts by key. A row whose host is still listed gets its name,
        /// Handles text and icon refreshed, and a row whose host is gone is removed. A key with no
        /// row is looked up through cf.GetHost and added. For example, renaming host "a" changes
        /// its row text and re-sorts the list, while a change to Handles or status alone skips the
        /// sort.
        /// </summary>
        public void AddHost(string hostname)
        {
            // flag marks that a row with this key exists, flag2 that the host is still in
            // cf.Hosts, and flag3 that its displayed name differs.
            bool flag = false;
            bool flag2 = false;
            bool flag3 = false;
            foreach (ListViewItem item2 in lv.Items)
            {
                ListViewItem listViewItem2 = item2;
                if ((string)listViewItem2.Tag == hostname)
                {
                    flag = true;
                    foreach (ConfigureForm.HostInfo item3 in cf.Hosts)
                    {
                        ConfigureForm.HostInfo hostInfo = item3;
                        if (hostInfo.Key == hostname)
                        {
                            flag2 = true;
                            if (hostInfo.Name != listViewItem2.Text)
                            {
                                flag3 = true;
                            }
                            listViewItem2.Text = hostInfo.Name;
                            if (listViewItem2.SubItems.Count > 1)
                            {
                                listViewItem2.SubItems[1].Text = (hostInfo.Handles ? "Yes" : "No");
                            }
                            // All three flags set gives icon 6; enabled and connected but not
                            // valid gives 7; enabled and valid but not connected gives 8. Anything
                            // else, including every disabled host, gives 9.
                            if (hostInfo.Enabled && hostInfo.Connected && hostInfo.Valid)
                            {
                                listViewItem2.ImageIndex = 6;
                            }
                            else if (hostInfo.Enabled && hostInfo.Connected && !hostInfo.Valid)
                            {
                                listViewItem2.ImageIndex = 7;
                            }
                            else if (hostInfo.Enabled && !hostInfo.Connected && hostInfo.Valid)
                            {
                                listViewItem2.ImageIndex = 8;
                            }
                            else
                            {
                                listViewItem2.ImageIndex = 9;
                            }
                            if (flag3)
                            {
                                lv.Sort();
                            }
                            break;
                        }
                    }
                    // With flag2 still false, the inner loop found no host for this key, so the
                    // row is dropped. The outer loop stops right after because its collection has
                    // just changed.
                    if (flag2)
                    {
                        break;
                    }
                    lv.Items.Remove(listViewItem2);
                    break;
                }
            }
            if (!flag)
            {
                ConfigureForm.HostInfo hostInfo2 = cf.GetHost(hostname);
                ListViewItem listViewItem = new ListViewItem(hostInfo2.Name);
                try
                {
                    // Probe for the host's group. The string indexer yields null for an unknown
                    // key, so reading Header throws, and the catch then creates the group with its
                    // display name from cf.GetGroupName.
                    string key2 = lv.Groups[hostInfo2.GroupKey].Header;
                }
                catch
                {
                    lv.Groups.Add(hostInfo2.GroupKey, cf.GetGroupName(hostInfo2.GroupKey));
                }
                listViewItem.Group = lv.Groups[hostInfo2.GroupKey];
                listViewItem.Tag = hostInfo2.Key;
                listViewItem.SubItems.Add(hostInfo2.Handles ? "Yes" : "No");
                if (hostInfo2.Enabled && hostInfo2.Connected && hostInfo2.Valid)
                {
                    listViewItem.ImageIndex = 6;
                }
                else if (hostInfo2.Enabled && hostInfo2.Connected && !hostInfo2.Valid)
                {
                    listViewItem.ImageIndex = 7;
                }
                else if (hostInfo2.Enabled && !hostInfo2.Connected && hostInfo2.Valid)
                {
                    listViewItem.ImageIndex = 8;
                }
                else
                {
                    listViewItem.ImageIndex = 9;
                }
                lv.Items.Add(listViewItem);
                // Places the new row by its text in ascending order, as set in lv.Sorting.
                lv.Sort();
            }
        }

        public void BuildList()
        {
            // Clearing the groups also drops the group added at setup, so groups come back only
            // for keys the current hosts use.
            lv.Items.Clear();
            lv.Groups.Clear();
            ListViewItem listViewItem;
            foreach (ConfigureForm.HostInfo item in cf.Hosts)
            {
                ConfigureForm.HostInfo hostInfo = item;
                listViewItem = new ListViewItem(hostInfo.Name);
                try
                {
                    string key = lv.Groups[hostInfo.GroupKey].Header;
                }
                catch
                {
                    lv.Groups.Add(hostInfo.GroupKey, cf.GetGroupName(hostInfo.GroupKey));
                }
                listViewItem.Group = lv.Groups[hostInfo.GroupKey];
                listViewItem.Tag = hostInfo.Key;
                listViewItem.SubItems.Add(hostInfo.Handles ? "Yes" : "No");
                if (hostInfo.Enabled && hostInfo.Connected && hostInfo.Valid)
                {
                    listViewItem.ImageIndex = 6;
                }
                else if (hostInfo.Enabled && hostInfo.Connected && !hostInfo.Valid)
                {
                    listViewItem.ImageIndex = 7;
                }
                else if (hostInfo.Enabled && !hostInfo.Connected && hostInfo.Valid)
                {
                    listViewItem.ImageIndex = 8;
                }
                else
                {
                    listViewItem.ImageIndex = 9;
                }
                lv.Items.Add(listViewItem);
            }
            // Column 0 fits its longest name plus 10 pixels of padding; column 1 fits its header
            // text.
            lv.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            ColumnHeader columnHeader = lv.Columns[0];
            columnHeader.Width += 10;
            lv.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            lv.Sort();
        }

        private void OnItemActivate(object sender, EventArgs e)
        {
            ModifyItem();
        }

        private void ModifyAction(object sender, EventArgs e)
        {
            ModifyItem();
        }

        private void NewItem(object sender, EventArgs e)
        {
            NewItem();
        }

        private void ModifyItem()
        {
            // Acts only with exactly one row selected. The list is rebuilt even when no onModify
            // handler is set, so any changes the handler made to cf.Hosts show up.
            if (lv.SelectedItems.Count == 1)
            {
                string text = (string)lv.SelectedItems[0].Tag;
                ModifyCore(text);
                BuildList();
            }
        }

        private void DeleteItem(object sender, EventArgs e)
        {
            // Same single-selection rule as ModifyItem: the selected row's key goes to onDelete,
            // then the list is rebuilt.
            if (lv.SelectedItems.Count == 1)
            {
                string hostname = (string)lv.SelectedItems[0].Tag;
                DeleteCore(hostname);
                BuildList();
            }
        }

        private void ShowingContextmenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items[0] is the Create entry, which is disabled once the host count reaches
            // cf.Settings.MaxHosts. Delete and Modify need exactly one selected row.
            contextMenuStrip1.Items[0].Enabled = cf.Hosts.Count < cf.Settings.MaxHosts;
            bool flag = lv.SelectedItems.Count == 1;
            deleteCntxToolStripMenuItem.Enabled = flag;
            modifiCntxToolStripMenuItem.Enabled = flag;
        }

        protected void NewItem()
        {
            if (onCreateNew != null)
            {
                onCreateNew();
            }
        }

        protected void ModifyCore(string hostname)
        {
            if (onModify != null)
            {
                onModify(hostname);
            }
        }

        protected void DeleteCore(string hostname)
        {
            if (onDelete != null)
            {
                onDelete(hostname);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the context menu, so disposing it releases the menu along with the
            // control.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a Details view with full-row, single selection and ascending sort. Activating a
        /// row and clicking the three menu entries route to ModifyItem, NewItem and DeleteItem, and
        /// the menu's Opening event updates which entries are enabled.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ListViewGroup listViewGroup = new ListViewGroup("myanodes", HorizontalAlignment.Left);
            lv = new ListView();
            ch1 = new ColumnHeader();
            ch = new ColumnHeader();
            contextMenuStrip1 = new ContextMenuStrip(components);
            addCntxToolStripMenuItem = new ToolStripMenuItem();
            deleteCntxToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            modifiCntxToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            ListView.ColumnHeaderCollection columns = lv.Columns;
            ColumnHeader[] values = new ColumnHeader[2] { ch1, ch };
            columns.AddRange(values);
            lv.ContextMenuStrip = contextMenuStrip1;
            lv.Dock = DockStyle.Fill;
            lv.FullRowSelect = true;
            listViewGroup.Header = "myanodes";
            listViewGroup.Name = "commonnodes";
            lv.Groups.AddRange(new ListViewGroup[1] { listViewGroup });
            lv.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lv.HideSelection = false;
            lv.Location = new System.Drawing.Point(0, 0);
            lv.MultiSelect = false;
            lv.Name = "lv";
            lv.ShowItemToolTips = true;
            lv.Size = new System.Drawing.Size(331, 372);
            lv.Sorting = SortOrder.Ascending;
            lv.TabIndex = 0;
            lv.UseCompatibleStateImageBehavior = false;
            lv.View = View.Details;
            lv.ItemActivate += new EventHandler(OnItemActivate);
            ch1.Text = "Hostname";
            ch1.Width = 112;
            ch.Text = "Handles";
            ch.Width = 215;
            contextMenuStrip1.Items.AddRange(new ToolStripItem[4] { addCntxToolStripMenuItem, deleteCntxToolStripMenuItem, toolStripSeparator1, modifiCntxToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(156, 98);
            contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(ShowingContextmenu);
            addCntxToolStripMenuItem.Name = "addCntxToolStripMenuItem";
            addCntxToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            addCntxToolStripMenuItem.Text = "Create";
            addCntxToolStripMenuItem.Click += new EventHandler(NewItem);
            deleteCntxToolStripMenuItem.Name = "deleteCntxToolStripMenuItem";
            deleteCntxToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            deleteCntxToolStripMenuItem.Text = "Delete";
            deleteCntxToolStripMenuItem.Click += new EventHandler(DeleteItem);
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(152, 6);
            modifiCntxToolStripMenuItem.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold);
            modifiCntxToolStripMenuItem.Name = "modifiCntxToolStripMenuItem";
            modifiCntxToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            modifiCntxToolStripMenuItem.Text = "Modifi";
            modifiCntxToolStripMenuItem.Click += new EventHandler(ModifyAction);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lv);
            Name = "HostPage";
            Size = new System.Drawing.Size(331, 372);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
