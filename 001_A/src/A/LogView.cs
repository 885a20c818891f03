/*
 * A Windows Forms control that lists log entries one page at a time. Pages come from
 * MessageDaemon.GetLogListByPage on a background thread, and the result is handed back to the UI
 * thread through Invoke into Do_LoadListPage. LoadListPage starts a load, or, while one is
 * running, records the latest requested page so Do_LoadListPage replays it instead of showing
 * stale rows. RefreshListPage reloads the first page at most every five seconds. The initialized
 * flag marks changes made by code so the combo handlers skip loading. Selecting rows fills the
 * details panel and feeds clipboard copy and CSV export.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Text;

namespace A
{
	/// <summary>
	/// View for log.
	/// </summary>
	public class LogView : UserControl
	{
		/// <summary>
		/// Source of log pages; when null, Task_LogListPageLoad fetches and shows nothing.
		/// </summary>
		private MessageDaemon mods;
		/// <summary>
		/// Supplies the date-time display format and the product name used in the export error box.
		/// </summary>
		private ServerIFC msic;
		private MessageServerConsoleIFC mscic;

		private IContainer components;
		private ColumnHeader chdDescription;
		private TextBox txtDetailsType;
		private TextBox txtDetailsDateTime;
		private TextBox txtDetailsDescription;
		private ComboBox cmbType;
		private Label lblRows;
		private ComboBox cmbRows;
		private Label lblPages;
		private PictureBox pbxPageSeparator;
		private Button btnDownPage;
		private Button btnLastPage;
		private TextBox txtLimit;
		private Label lblLimit;
		private PictureBox pbxRowsSeparator;
		private Button btnFirstPage;
		private Button btnUpPage;
		private PictureBox pbxLoading;
		private ToolStripMenuItem tsmiExportLogMessages;
		private ToolStripMenuItem tsmiCopyLogMessagesToClipboard;
		private ContextMenuStrip cmsLog;
		private Label lblDetailsDateTime;
		private Label lblDetailsType;
		private Label lblDetailsDescription;
		private ImageList ilsLog;
		private ColumnHeader chdDateTime;
		private MultipleValueListView lstLog;
		private System.Windows.Forms.Panel pnlType;
		private System.Windows.Forms.Panel pnlDetails;
		private ColumnHeader chdPlugin;

		/// <summary>
		/// Empty means unfiltered; if either filter is set, the plugin column is removed and rows
		/// carry no plugin sub-item.
		/// </summary>
		private string strFilteredPluginName = "";
		private string strFilteredHost = "";

		/// <summary>
		/// Page id passed to GetLogListByPage: a page number, or -3, -4 or -5 as set by
		/// LoadListPage callers and RefreshListPage.
		/// </summary>
		private long lpaging = -1;
		/// <summary>
		/// Paging object the worker passes by ref to the daemon; its value after the call is what
		/// Do_LoadListPage adopts.
		/// </summary>
		private MessageDaemon.Paging lrequestpaging = new MessageDaemon.Paging();
		/// <summary>
		/// Start time of the last load and also reset when a load finishes, so the five-second
		/// refresh counts from the later of the two.
		/// </summary>
		private DateTime lloadtime = DateTime.Now;
		/// <summary>
		/// Set by the first LoadListPage call; until then RefreshListPage loads page 1 instead of
		/// refreshing.
		/// </summary>
		private bool blloadpage;
		/// <summary>
		/// True from the start of a background load until Do_LoadListPage runs.
		/// </summary>
		private bool blrequestpage;
		/// <summary>
		/// Set when a page is requested during a running load; lrequestpageid then holds the latest
		/// such request, earlier ones being overwritten.
		/// </summary>
		private bool blrequestpending;
		private long lrequestpageid = 1;
		/// <summary>
		/// Paging of the page on screen; page-size edits write into it directly before a reload.
		/// </summary>
		private MessageDaemon.Paging lactualpaging = new MessageDaemon.Paging();
		/// <summary>
		/// Notification type filter sent to the daemon; empty means all types.
		/// </summary>
		private string lstrNotificationType = "";
		/// <summary>
		/// True while code sets control values, so SelectedIndexChanged handlers don't call
		/// LoadListPage.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// Initialized log view object.
		/// </summary>
		/// <param name="mods">Message daemon object</param>
		/// <param name="msic">Server interface</param>
		/// <param name="mscic">Server console interface</param>
		/// <param name="strPluginName">Name of plugin to show</param>
		/// <param name="strHost">Host to show</param>
		public LogView(MessageDaemon mods, ServerIFC msic, MessageServerConsoleIFC mscic, string strPluginName, string strHost)
		{
			this.mods = mods;
			this.msic = msic;
			this.mscic = mscic;

			this.strFilteredPluginName = strPluginName;
			this.strFilteredHost = strHost;

			InitializeComponent();

			// Guard is raised before the defaults below, so selecting index 2 ("100") stores
			// PageSize 100 and choosing "All" sets no filter, with no load started.
			this.initialized = true;

			InitializeColumns();

			this.pbxLoading.Visible = false;
			this.pbxLoading.Enabled = false;
			this.cmbRows.SelectedIndex = 2;
			this.cmbType.SelectedIndex = 0;

			this.initialized = false;
		}

		/// <summary>
		/// Default paging to show the page.
		/// </summary>
		/// <param name="lId">Page id</param>
		public void LoadListPage(long lId)
		{
			ArrayList al = new ArrayList();
			bool bl = true;

			this.blloadpage = true;

			// Ids -3 and -4 are dropped when the current page already equals the total or is 1.
			if (lId == -3)
			{
				if (this.lactualpaging.CurrentPage == this.lactualpaging.TotalPages)
				{
					bl = false;
				}
			}
			if (lId == -4)
			{
				if (this.lactualpaging.CurrentPage == 1)
				{
					bl = false;
				}
			}

			if (bl)
			{
				this.pbxLoading.Visible = true;
				this.pbxLoading.Enabled = true;

				// A page is still loading, remember the request
				// and load it when the current page is done.
				if (this.blrequestpage)
				{
					// Only the last request is kept; for example clicking pages 3 then 5 during a
					// load ends with page 5 being loaded.
					this.blrequestpending = true;
					this.lrequestpageid = lId;
					return;
				}

				this.lloadtime = DateTime.Now;
				this.blrequestpage = true;
				this.blrequestpending = false;

				this.lrequestpageid = 1;

				this.lpaging = lId;
				// The worker reads lpaging and lrequestpaging, so both are set before the thread
				// starts.
				this.lrequestpaging = this.lactualpaging.GetCopy();

				Thread thr = new Thread(new ThreadStart(Task_LogListPageLoad));
				// A background thread does not keep the process alive at exit.
				thr.IsBackground = true;
				thr.Start();
			}
		}

		/// <summary>
		/// Refresh loading log items.
		/// </summary>
		public void RefreshListPage()
		{
			if (this.blloadpage)
			{
				// Refresh only happens on page 1 and only when no load is running.
				if (!this.blrequestpage && this.lactualpaging.CurrentPage == 1)
				{
					TimeSpan tsp = DateTime.Now - this.lloadtime;
					// Example: a load finished at 12:00:00; a call at 12:00:04 does nothing, one
					// at 12:00:06 starts a reload with id -5.
					if (tsp > new TimeSpan(0, 0, 5))
					{
						this.lloadtime = DateTime.Now;
						this.blrequestpage = true;

						this.lpaging = -5;
						this.lrequestpaging = this.lactualpaging.GetCopy();

						Thread thr = new Thread(new ThreadStart(Task_LogListPageLoad));
						thr.IsBackground = true;
						thr.Start();
						return;
					}
				}
			}
			// New log page is requested.
			else
			{
				this.LoadListPage(1);
			}
		}

		/// <summary>
		/// Task to load log items.
		/// </summary>
		private void Task_LogListPageLoad()
		{
			ArrayList al = new ArrayList();

			if (this.mods != null)
			{
				// Runs off the UI thread; the ref argument lets the daemon return updated paging
				// such as total pages.
				al = this.mods.GetLogListByPage(this.lpaging,
					this.strFilteredPluginName, this.strFilteredHost, this.lstrNotificationType,
					ref this.lrequestpaging);

				// Invoke marshals to the UI thread and blocks this worker until Do_LoadListPage
				// returns.
				if (!this.IsDisposed)
				{
					this.Invoke(new LoadLogListPageDelegate(this.Do_LoadListPage), new object[] { al, this.lrequestpaging });
				}
			}
		}

		/// <summary>
		/// Fill the list of loaded log items.
		/// </summary>
		/// <param name="al">ArrayList of log items</param>
		/// <param name="pag">Paging information</param>
		public void Do_LoadListPage(ArrayList al, MessageDaemon.Paging pag)
		{
			ListViewItem obj;
			MessageDaemon.Log log;

			Hashtable ht = new Hashtable();

			// A pending request makes this result obsolete, so it is discarded and the requested
			// page loaded instead.
			if (!this.blrequestpending)
			{
				// A single ServiceExit element is not a log row; it is passed to the console
				// interface and the list is left unchanged.
				if (al != null && al.Count == 1 && al[0].GetType() == typeof(MessageServerConsoleIFC.ServiceExit))
				{
					this.mscic.ProcessServiceExit((MessageServerConsoleIFC.ServiceExit)al[0]);
				}
				else if (al != null)
				{
					lstLog.BeginUpdate();

					this.lactualpaging = pag.GetCopy();

					// Get selected items.
					foreach (ListViewItem obj0 in lstLog.SelectedItems)
					{
						// Selection is remembered by RowId so the same entries stay selected after
						// the list is rebuilt.
						ht[((MessageDaemon.Log)obj0.Tag).RowId] = obj0.Tag;
					}
					// Remove all items in the list.
					lstLog.Items.Clear();

					for (int i = 0; i < al.Count; i++)
					{
						log = (MessageDaemon.Log)al[i];

						obj = new ListViewItem(log.DateTime.ToString(this.msic.Formats.DateTimeWithSeconds));

						// Name of plugin
						if (this.strFilteredPluginName == "" && this.strFilteredHost == "")
						{
							obj.SubItems.Add(log.PluginName);
						}

						// Image 0 is the default; the three notification types below get images 4,
						// 5 and 3.
						obj.ImageIndex = 0;

						if (log.NotificationType == "Administrat")
						{
							obj.ImageIndex = 4;
						}
						
						if (log.NotificationType == "Message rep")
						{
							obj.ImageIndex = 5;
						}

						if (log.NotificationType == "Error")
						{
							obj.ImageIndex = 3;
						}

						// Line breaks are flattened so each entry fits on one row; the details
						// panel shows the full text.
						obj.SubItems.Add(log.Description.Replace("\r\n", " "));

						// Set object.
						obj.Tag = log;

						if (ht.ContainsKey(log.RowId))
						{
							obj.Selected = true;
						}

						this.lstLog.Items.Add(obj);
					}

					lstLog.EndUpdate();

					if (strFilteredPluginName == "" && this.strFilteredHost == "")
					{
						lstLog.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
					}
					
					// The last column is always the description, whether or not the plugin column
					// exists.
					lstLog.Columns[lstLog.Columns.Count - 1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

					this.Refresh();

					if (this.lstLog.Items.Count > 0)
					{
						// Selecting the first row raises SelectedIndexChanged, which fills the
						// details panel.
						if (this.lstLog.SelectedItems.Count == 0)
						{
							this.lstLog.Items[0].Selected = true;
						}
					}

					// Position information on the top of list.
					this.initialized = true;
					// These assignments fire the text-changed handlers; the initialized guard
					// stops them from starting another load.
					this.txtLimit.Text = this.lactualpaging.CurrentPage.ToString();
					this.cmbRows.Text = this.lactualpaging.PageSize.ToString();
					this.lblPages.Text = string.Format("of {0}", this.lactualpaging.TotalPages.ToString());
					this.initialized = false;

					if (al.Count == 0)
					{
						// With no rows no selection event fires, so the details are cleared here.
						LoadLogDetail(this, EventArgs.Empty);
					}

					if (this.lstLog.SelectedIndices.Count > 0)
					{
						this.lstLog.EnsureVisible(this.lstLog.SelectedIndices[0]);
					}
				}

				this.lloadtime = DateTime.Now;

				this.pbxLoading.Visible = false;
				this.pbxLoading.Enabled = false;

				// Clearing the busy flag lets the next LoadListPage or RefreshListPage start a
				// load.
				this.blrequestpage = false;
			}
			// Reload page because another page was requested
			// while this one was loading.
			else
			{
				this.pbxLoading.Visible = false;
				this.pbxLoading.Enabled = false;

				this.blrequestpage = false;
				// LoadListPage now sees no running load and starts the pending page, resetting
				// blrequestpending.
				this.LoadListPage(this.lrequestpageid);
			}
		}

		/// <summary>
		/// Size the columns and remove the plugin column when the log is filtered.
		/// </summary>
		private void InitializeColumns()
		{
			ListViewItem obj;
			// A sample row sizes the date and plugin columns to typical content before any data
			// arrives.
			DateTime dt = new DateTime(2009, 12, 31, 12, 30, 30);

			obj = new ListViewItem(dt.ToString(this.msic.Formats.DateTimeWithSeconds));
			obj.SubItems.Add("Sample plugin name");
			this.lstLog.Items.Add(obj);

			this.lstLog.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.lstLog.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.lstLog.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

			this.lstLog.Items.Clear();

			if (this.strFilteredPluginName != "" || this.strFilteredHost != "")
			{
				// When filtered, column 1 takes the description header and column 2 is removed,
				// leaving date and description.
				this.lstLog.Columns[1].Text = this.lstLog.Columns[2].Text;
				this.lstLog.Columns.RemoveAt(2);
			}
		}

		private void lstLog_MouseEnter(object sender, EventArgs e)
		{
			this.lstLog.Focus();
		}

		private void LogView_Paint(object sender, PaintEventArgs e)
		{
			// Attached to pnlType.Paint, so it fills that panel with a vertical gradient.
			Rectangle rec = new Rectangle(0, 0, pnlType.Width, pnlType.Height);
			System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(rec, SystemColors.ControlLightLight, SystemColors.Control, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(lgb, rec);
		}

		private void btnFirstPage_Click(object sender, EventArgs e)
		{
			this.LoadListPage(1);
			this.lstLog.Focus();
		}

		private void btnUpPage_Click(object sender, EventArgs e)
		{
			this.LoadListPage(this.lactualpaging.CurrentPage - 1);
		}

		private void btnDownPage_Click(object sender, EventArgs e)
		{
			this.LoadListPage(this.lactualpaging.CurrentPage + 1);
		}

		private void btnLastPage_Click(object sender, EventArgs e)
		{
			this.LoadListPage(this.lactualpaging.TotalPages);
		}

		private void txtLimit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				long l;

				try
				{
					// Values below 1 become 1; text that fails to parse, such as an overflowing
					// number, restores the current page.
					l = long.Parse(txtLimit.Text);
					if (l < 1)
					{
						l = 1;
					}
					this.LoadListPage(l);
					this.lstLog.Focus();
				}
				catch
				{
					this.txtLimit.Text = this.lactualpaging.CurrentPage.ToString();
					this.lstLog.Focus();
				}
			}
		}

		private void txtLimit_TextChanged(object sender, EventArgs e)
		{
			long l;

			try
			{
				// Any unparsable text, including an empty box, is replaced with the current page
				// number.
				l = long.Parse(txtLimit.Text);
			}
			catch
			{
				this.txtLimit.Text = this.lactualpaging.CurrentPage.ToString();
			}
		}

		private void txtLimit_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Allows digits, control characters (code 31 or below, such as Backspace) and Delete
			// (127); all else is swallowed.
			if (!((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar <= 31 || e.KeyChar == 127))
			{
				e.Handled = true;
			}
		}

		private void cmbRows_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				try
				{
					this.lactualpaging.PageSize = long.Parse(cmbRows.Text);
					// Page size is clamped to 10..1000; for example 5 becomes 10 and 5000 becomes
					// 1000.
					if (this.lactualpaging.PageSize < 10)
					{
						this.lactualpaging.PageSize = 10;
					}
					if (this.lactualpaging.PageSize > 1000)
					{
						this.lactualpaging.PageSize = 1000;
					}
					this.LoadListPage(this.lactualpaging.CurrentPage);

					this.lstLog.Focus();
				}
				catch
				{
					cmbRows.Text = this.lactualpaging.PageSize.ToString();
					this.lstLog.Focus();
				}
				e.Handled = true;
			}
			else
			{
				e.Handled = false;
			}
		}

		private void cmbRows_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// Stores the raw typed size on each edit; clamping happens only on Enter or list
				// selection.
				this.lactualpaging.PageSize = long.Parse(cmbRows.Text);
			}
			catch
			{
				cmbRows.Text = this.lactualpaging.PageSize.ToString();
			}
		}

		private void cmbRows_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (!((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar <= 31 || e.KeyChar == 127))
			{
				e.Handled = true;
			}
		}

		private void cmbRows_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				this.lactualpaging.PageSize = long.Parse(cmbRows.Text);
				if (this.lactualpaging.PageSize < 10)
				{
					this.lactualpaging.PageSize = 10;
				}
				if (this.lactualpaging.PageSize > 1000)
				{
					this.lactualpaging.PageSize = 1000;
				}
				// Skipped while code sets the value, as in the constructor and after a page load.
				if (!this.initialized)
				{
					this.LoadListPage(this.lactualpaging.CurrentPage);
				}
				this.lstLog.Focus();
			}
			catch
			{
				cmbRows.Text = this.lactualpaging.PageSize.ToString();

				this.lstLog.Focus();
			}
		}

		private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Indexes map to the same type strings that Do_LoadListPage and LoadLogDetail compare;
			// index 0 or none clears the filter.
			switch (cmbType.SelectedIndex)
			{
				// Error
				case 1:
					this.lstrNotificationType = "Error";
					break;
				// Message report.
				case 2:
					this.lstrNotificationType = "Message rep";
					break;
				// Administration.
				case 3:
					this.lstrNotificationType = "Administrat";
					break;
				default:
					this.lstrNotificationType = "";
					break;
			}
			if (!this.initialized)
			{
				this.LoadListPage(this.lactualpaging.CurrentPage);
			}
		}

		private void tsmiCopyLogMessagesToClipboard_Click(object sender, EventArgs e)
		{
			string strMessages = "";

			// Tab-separated with a header row; CR and LF become literal \r and \n so each entry
			// stays on one line.
			strMessages += "Date\tDescription\tPlugin\r\n";

			for (int i = 0; i < this.lstLog.SelectedItems.Count; i++)
			{
				MessageDaemon.Log log;

				log = (MessageDaemon.Log)this.lstLog.SelectedItems[i].Tag;

				strMessages = string.Concat(new string[] {
						strMessages,
						log.DateTime.ToString(),
						"\t",
						log.Description.Replace("\r", "\\r").Replace("\n", "\\n"),
						"\t",
						log.PluginName.Replace("\r", "\\r").Replace("\n", "\\n"),
						"\r\n"
				});
			}
			Clipboard.SetText(strMessages, TextDataFormat.UnicodeText);
		}

		private void tsmiExportLogMessages_Click(object sender, EventArgs e)
		{
			ExportForm eff = new ExportForm();

			// Export form
			eff.Caption(Language.Translate("Export log messages"));
			eff.Info(Language.Translate("Select the file to export the log messages to."));
			eff.FileName(Language.Translate("Log.csv"));

			// Any exception during export is reported with the file name instead of being thrown.
			if (eff.ShowDialog(this.FindForm()) == DialogResult.OK)
			{
				try
				{
					ExportLogMessagesToCSV(eff.FileName());
				}
				catch
				{
					System.Windows.Forms.DialogResult drs = MessageBox.Show(string.Format("Error in '{0}' file.", eff.FileName()),
						this.msic.Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void ExportLogMessagesToCSV(string strFile)
		{
			// With nothing selected no file is written at all.
			if (lstLog.SelectedItems.Count >= 1)
			{
				// UTF8Encoding(true) writes a byte order mark; the file is overwritten, not
				// appended.
				using (StreamWriter stw = new StreamWriter(strFile, false, (new UTF8Encoding(true))))
				{
					stw.Write("\"Date\",\"Description\",\"Plugin\",\"Message\"\r\n");

					for (int i = 0; i < this.lstLog.SelectedItems.Count; i++)
					{
						MessageDaemon.Log log;

						log = (MessageDaemon.Log)this.lstLog.SelectedItems[i].Tag;

						// Each field is quoted with inner quotes doubled, the usual CSV escaping.
						stw.Write(string.Concat("\"", log.DateTime.ToString().Replace("\"", "\"\""), "\","));
						stw.Write(string.Concat("\"", log.Description.Replace("\"", "\"\""), "\","));
						stw.Write(string.Concat("\"", log.PluginName.Replace("\"", "\"\""), "\","));
						stw.Write(string.Concat("\"", log.Message.Replace("\"", "\"\""), "\"\r\n"));
					}
				}
			}
		}

		private void LoadLogDetail(object sender, EventArgs e)
		{
			// The context menu is usable only while at least one row is selected.
			this.cmsLog.Enabled = (this.lstLog.SelectedItems.Count > 0);

			// Details show only for exactly one selected row; multiple or no selection clears
			// them.
			if (this.lstLog.SelectedItems.Count == 1)
			{
				MessageDaemon.Log log = (MessageDaemon.Log)this.lstLog.SelectedItems[0].Tag;

				this.txtDetailsDateTime.Text = log.DateTime.ToString(this.msic.Formats.DateTimeWithSeconds);

				switch (log.NotificationType)
				{
					case "Administrat":
						this.txtDetailsType.Text = "Administration";
						break;
					case "Message rep":
						this.txtDetailsType.Text = "Message report";
						break;
					case "Error":
						this.txtDetailsType.Text = "Error";
						break;
					default:
						this.txtDetailsType.Text = "Information";
						break;
				}

				this.txtDetailsDescription.Text = log.Description;

				// Show the scroll bar only for longer descriptions.
				if (this.txtDetailsDescription.Lines.Length <= 4)
				{
					if (this.txtDetailsDescription.ScrollBars == ScrollBars.Vertical)
					{
						this.txtDetailsDescription.ScrollBars = ScrollBars.None;
					}
				}
				else if (this.txtDetailsDescription.ScrollBars == ScrollBars.None)
				{
					this.txtDetailsDescription.ScrollBars = ScrollBars.Vertical;
				}
			}
			else
			{
				this.txtDetailsDateTime.Text = "";
				this.txtDetailsType.Text = "";
				this.txtDetailsDescription.Text = "";
			}
		}

		private void lstLog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+A selects every row and turns on multiple selection first.
			if (e.KeyCode == Keys.A)
			{
				if (e.Control)
				{
					this.lstLog.MultiSelect = true;
					foreach (ListViewItem lti in this.lstLog.Items)
					{
						lti.Selected = true;
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components owns the context menu and image list created in InitializeComponent.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires events, including SelectedIndexChanged to LoadLogDetail and
		/// pnlType.Paint to LogView_Paint.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogView));
			this.pnlDetails = new System.Windows.Forms.Panel();
			this.lblDetailsDescription = new System.Windows.Forms.Label();
			this.lblDetailsType = new System.Windows.Forms.Label();
			this.lblDetailsDateTime = new System.Windows.Forms.Label();
			this.txtDetailsDescription = new System.Windows.Forms.TextBox();
			this.txtDetailsDateTime = new System.Windows.Forms.TextBox();
			this.txtDetailsType = new System.Windows.Forms.TextBox();
			this.pnlType = new System.Windows.Forms.Panel();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.cmbRows = new System.Windows.Forms.ComboBox();
			this.lblRows = new System.Windows.Forms.Label();
			this.btnLastPage = new System.Windows.Forms.Button();
			this.btnDownPage = new System.Windows.Forms.Button();
			this.pbxPageSeparator = new System.Windows.Forms.PictureBox();
			this.lblPages = new System.Windows.Forms.Label();
			this.txtLimit = new System.Windows.Forms.TextBox();
			this.lblLimit = new System.Windows.Forms.Label();
			this.pbxRowsSeparator = new System.Windows.Forms.PictureBox();
			this.btnUpPage = new System.Windows.Forms.Button();
			this.btnFirstPage = new System.Windows.Forms.Button();
			this.pbxLoading = new System.Windows.Forms.PictureBox();
			this.cmsLog = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiCopyLogMessagesToClipboard = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiExportLogMessages = new System.Windows.Forms.ToolStripMenuItem();
			this.ilsLog = new System.Windows.Forms.ImageList(this.components);
			this.lstLog = new MultipleValueListView();
			this.chdDateTime = new System.Windows.Forms.ColumnHeader();
			this.chdPlugin = new System.Windows.Forms.ColumnHeader();
			this.chdDescription = new System.Windows.Forms.ColumnHeader();
			this.pnlDetails.SuspendLayout();
			this.pnlType.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbxPageSeparator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxRowsSeparator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxLoading)).BeginInit();
			this.cmsLog.SuspendLayout();
			this.SuspendLayout();
			//
			// pnlDetails
			//
			this.pnlDetails.BackColor = System.Drawing.SystemColors.Window;
			this.pnlDetails.Controls.Add(this.lblDetailsDescription);
			this.pnlDetails.Controls.Add(this.lblDetailsType);
			this.pnlDetails.Controls.Add(this.lblDetailsDateTime);
			this.pnlDetails.Controls.Add(this.txtDetailsDescription);
			this.pnlDetails.Controls.Add(this.txtDetailsDateTime);
			this.pnlDetails.Controls.Add(this.txtDetailsType);
			this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlDetails.Location = new System.Drawing.Point(0, 457);
			this.pnlDetails.Margin = new System.Windows.Forms.Padding(0);
			this.pnlDetails.Name = "pnlDetails";
			this.pnlDetails.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
			this.pnlDetails.Size = new System.Drawing.Size(800, 158);
			this.pnlDetails.TabIndex = 0;
			//
			// lblDetailsDescription
			//
			this.lblDetailsDescription.Location = new System.Drawing.Point(0, 45);
			this.lblDetailsDescription.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDetailsDescription.Name = "lblDetailsDescription";
			this.lblDetailsDescription.Size = new System.Drawing.Size(92, 20);
			this.lblDetailsDescription.TabIndex = 4;
			this.lblDetailsDescription.Text = "Description:";
			//
			// lblDetailsType
			//
			this.lblDetailsType.Location = new System.Drawing.Point(0, 25);
			this.lblDetailsType.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDetailsType.Name = "lblDetailsType";
			this.lblDetailsType.Size = new System.Drawing.Size(92, 20);
			this.lblDetailsType.TabIndex = 3;
			this.lblDetailsType.Text = "Type:";
			//
			// lblDetailsDateTime
			//
			this.lblDetailsDateTime.Location = new System.Drawing.Point(0, 5);
			this.lblDetailsDateTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDetailsDateTime.Name = "lblDetailsDateTime";
			this.lblDetailsDateTime.Size = new System.Drawing.Size(92, 20);
			this.lblDetailsDateTime.TabIndex = 1;
			this.lblDetailsDateTime.Text = "Date/time:";
			//
			// txtDetailsDescription
			//
			this.txtDetailsDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDetailsDescription.BackColor = System.Drawing.SystemColors.Window;
			this.txtDetailsDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDetailsDescription.Location = new System.Drawing.Point(104, 45);
			this.txtDetailsDescription.Margin = new System.Windows.Forms.Padding(4);
			this.txtDetailsDescription.Multiline = true;
			this.txtDetailsDescription.Name = "txtDetailsDescription";
			this.txtDetailsDescription.ReadOnly = true;
			this.txtDetailsDescription.Size = new System.Drawing.Size(693, 111);
			this.txtDetailsDescription.TabIndex = 5;
			//
			// txtDetailsDateTime
			//
			this.txtDetailsDateTime.BackColor = System.Drawing.SystemColors.Window;
			this.txtDetailsDateTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDetailsDateTime.Location = new System.Drawing.Point(104, 5);
			this.txtDetailsDateTime.Margin = new System.Windows.Forms.Padding(4);
			this.txtDetailsDateTime.Name = "txtDetailsDateTime";
			this.txtDetailsDateTime.ReadOnly = true;
			this.txtDetailsDateTime.Size = new System.Drawing.Size(692, 15);
			this.txtDetailsDateTime.TabIndex = 7;
			//
			// txtDetailsType
			//
			this.txtDetailsType.BackColor = System.Drawing.SystemColors.Window;
			this.txtDetailsType.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDetailsType.Location = new System.Drawing.Point(104, 25);
			this.txtDetailsType.Margin = new System.Windows.Forms.Padding(4);
			this.txtDetailsType.Name = "txtDetailsType";
			this.txtDetailsType.ReadOnly = true;
			this.txtDetailsType.Size = new System.Drawing.Size(692, 15);
			this.txtDetailsType.TabIndex = 9;
			//
			// pnlType
			//
			this.pnlType.BackColor = System.Drawing.SystemColors.Control;
			this.pnlType.Controls.Add(this.cmbType);
			this.pnlType.Controls.Add(this.cmbRows);
			this.pnlType.Controls.Add(this.lblRows);
			this.pnlType.Controls.Add(this.btnLastPage);
			this.pnlType.Controls.Add(this.btnDownPage);
			this.pnlType.Controls.Add(this.pbxPageSeparator);
			this.pnlType.Controls.Add(this.lblPages);
			this.pnlType.Controls.Add(this.txtLimit);
			this.pnlType.Controls.Add(this.lblLimit);
			this.pnlType.Controls.Add(this.pbxRowsSeparator);
			this.pnlType.Controls.Add(this.btnUpPage);
			this.pnlType.Controls.Add(this.btnFirstPage);
			this.pnlType.Controls.Add(this.pbxLoading);
			this.pnlType.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlType.Location = new System.Drawing.Point(0, 426);
			this.pnlType.Margin = new System.Windows.Forms.Padding(4);
			this.pnlType.Name = "pnlType";
			this.pnlType.Size = new System.Drawing.Size(800, 31);
			this.pnlType.TabIndex = 1;
			this.pnlType.Paint += new System.Windows.Forms.PaintEventHandler(this.LogView_Paint);
			//
			// cmbType
			//
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.FormattingEnabled = true;
			this.cmbType.Items.AddRange(new object[] {
			"All",
			"Error",
			"Message report",
			"Administration"});
			this.cmbType.Location = new System.Drawing.Point(533, 2);
			this.cmbType.Margin = new System.Windows.Forms.Padding(4);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(160, 24);
			this.cmbType.TabIndex = 13;
			this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
			//
			// cmbRows
			//
			this.cmbRows.FormattingEnabled = true;
			this.cmbRows.Items.AddRange(new object[] {
			"10",
			"50",
			"100",
			"1000"});
			this.cmbRows.Location = new System.Drawing.Point(453, 2);
			this.cmbRows.Margin = new System.Windows.Forms.Padding(4);
			this.cmbRows.Name = "cmbRows";
			this.cmbRows.Size = new System.Drawing.Size(72, 24);
			this.cmbRows.TabIndex = 12;
			this.cmbRows.SelectedIndexChanged += new System.EventHandler(this.cmbRows_SelectedIndexChanged);
			this.cmbRows.TextChanged += new System.EventHandler(this.cmbRows_TextChanged);
			this.cmbRows.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbRows_KeyDown);
			this.cmbRows.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbRows_KeyPress);
			//
			// lblRows
			//
			this.lblRows.AutoSize = true;
			this.lblRows.BackColor = System.Drawing.Color.Transparent;
			this.lblRows.Location = new System.Drawing.Point(400, 6);
			this.lblRows.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblRows.Name = "lblRows";
			this.lblRows.Size = new System.Drawing.Size(42, 17);
			this.lblRows.TabIndex = 11;
			this.lblRows.Text = "Rows:";
			//
			// btnLastPage
			//
			this.btnLastPage.BackColor = System.Drawing.Color.Transparent;
			this.btnLastPage.FlatAppearance.BorderSize = 0;
			this.btnLastPage.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.btnLastPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnLastPage.Image = ((System.Drawing.Image)(resources.GetObject("btnLastPage.Image")));
			this.btnLastPage.Location = new System.Drawing.Point(345, 2);
			this.btnLastPage.Margin = new System.Windows.Forms.Padding(0);
			this.btnLastPage.Name = "btnLastPage";
			this.btnLastPage.Size = new System.Drawing.Size(27, 25);
			this.btnLastPage.TabIndex = 10;
			this.btnLastPage.UseVisualStyleBackColor = false;
			this.btnLastPage.Click += new System.EventHandler(this.btnLastPage_Click);
			//
			// btnDownPage
			//
			this.btnDownPage.BackColor = System.Drawing.Color.Transparent;
			this.btnDownPage.FlatAppearance.BorderSize = 0;
			this.btnDownPage.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.btnDownPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnDownPage.Image = ((System.Drawing.Image)(resources.GetObject("btnDownPage.Image")));
			this.btnDownPage.Location = new System.Drawing.Point(313, 2);
			this.btnDownPage.Margin = new System.Windows.Forms.Padding(0);
			this.btnDownPage.Name = "btnDownPage";
			this.btnDownPage.Size = new System.Drawing.Size(27, 25);
			this.btnDownPage.TabIndex = 9;
			this.btnDownPage.UseVisualStyleBackColor = false;
			this.btnDownPage.Click += new System.EventHandler(this.btnDownPage_Click);
			//
			// pbxPageSeparator
			//
			this.pbxPageSeparator.BackColor = System.Drawing.Color.Transparent;
			this.pbxPageSeparator.Image = ((System.Drawing.Image)(resources.GetObject("pbxPageSeparator.Image")));
			this.pbxPageSeparator.Location = new System.Drawing.Point(300, 5);
			this.pbxPageSeparator.Margin = new System.Windows.Forms.Padding(4);
			this.pbxPageSeparator.Name = "pbxPageSeparator";
			this.pbxPageSeparator.Size = new System.Drawing.Size(5, 25);
			this.pbxPageSeparator.TabIndex = 8;
			this.pbxPageSeparator.TabStop = false;
			//
			// lblPages
			//
			this.lblPages.AutoSize = true;
			this.lblPages.BackColor = System.Drawing.Color.Transparent;
			this.lblPages.Location = new System.Drawing.Point(227, 6);
			this.lblPages.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblPages.Name = "lblPages";
			this.lblPages.Size = new System.Drawing.Size(32, 17);
			this.lblPages.TabIndex = 7;
			this.lblPages.Text = "Type:";
			//
			// txtLimit
			//
			this.txtLimit.Location = new System.Drawing.Point(145, 2);
			this.txtLimit.Margin = new System.Windows.Forms.Padding(4);
			this.txtLimit.Name = "txtLimit";
			this.txtLimit.Size = new System.Drawing.Size(72, 22);
			this.txtLimit.TabIndex = 6;
			this.txtLimit.Text = "All";
			this.txtLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtLimit.TextChanged += new System.EventHandler(this.txtLimit_TextChanged);
			this.txtLimit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLimit_KeyPress);
			this.txtLimit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtLimit_KeyDown);
			//
			// lblLimit
			//
			this.lblLimit.AutoSize = true;
			this.lblLimit.BackColor = System.Drawing.Color.Transparent;
			this.lblLimit.Location = new System.Drawing.Point(100, 6);
			this.lblLimit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblLimit.Name = "lblLimit";
			this.lblLimit.Size = new System.Drawing.Size(40, 17);
			this.lblLimit.TabIndex = 5;
			this.lblLimit.Text = "Page:";
			this.lblLimit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// pbxRowsSeparator
			//
			this.pbxRowsSeparator.BackColor = System.Drawing.Color.Transparent;
			this.pbxRowsSeparator.Image = ((System.Drawing.Image)(resources.GetObject("pbxRowsSeparator.Image")));
			this.pbxRowsSeparator.Location = new System.Drawing.Point(87, 5);
			this.pbxRowsSeparator.Margin = new System.Windows.Forms.Padding(4);
			this.pbxRowsSeparator.Name = "pbxRowsSeparator";
			this.pbxRowsSeparator.Size = new System.Drawing.Size(5, 25);
			this.pbxRowsSeparator.TabIndex = 4;
			this.pbxRowsSeparator.TabStop = false;
			//
			// btnUpPage
			//
			this.btnUpPage.BackColor = System.Drawing.Color.Transparent;
			this.btnUpPage.FlatAppearance.BorderSize = 0;
			this.btnUpPage.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.btnUpPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnUpPage.Image = ((System.Drawing.Image)(resources.GetObject("btnUpPage.Image")));
			this.btnUpPage.Location = new System.Drawing.Point(59, 2);
			this.btnUpPage.Margin = new System.Windows.Forms.Padding(0);
			this.btnUpPage.Name = "btnUpPage";
			this.btnUpPage.Size = new System.Drawing.Size(27, 25);
			this.btnUpPage.TabIndex = 3;
			this.btnUpPage.UseVisualStyleBackColor = false;
			this.btnUpPage.Click += new System.EventHandler(this.btnUpPage_Click);
			//
			// btnFirstPage
			//
			this.btnFirstPage.BackColor = System.Drawing.Color.Transparent;
			this.btnFirstPage.FlatAppearance.BorderSize = 0;
			this.btnFirstPage.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.btnFirstPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnFirstPage.Image = ((System.Drawing.Image)(resources.GetObject("btnFirstPage.Image")));
			this.btnFirstPage.Location = new System.Drawing.Point(27, 2);
			this.btnFirstPage.Margin = new System.Windows.Forms.Padding(0);
			this.btnFirstPage.Name = "btnFirstPage";
			this.btnFirstPage.Size = new System.Drawing.Size(27, 25);
			this.btnFirstPage.TabIndex = 2;
			this.btnFirstPage.UseVisualStyleBackColor = false;
			this.btnFirstPage.Click += new System.EventHandler(this.btnFirstPage_Click);
			//
			// pbxLoading
			//
			this.pbxLoading.BackColor = System.Drawing.Color.Transparent;
			this.pbxLoading.Image = ((System.Drawing.Image)(resources.GetObject("pbxLoading.Image")));
			this.pbxLoading.Location = new System.Drawing.Point(3, 5);
			this.pbxLoading.Margin = new System.Windows.Forms.Padding(4);
			this.pbxLoading.Name = "pbxLoading";
			this.pbxLoading.Size = new System.Drawing.Size(21, 20);
			this.pbxLoading.TabIndex = 1;
			this.pbxLoading.TabStop = false;
			//
			// cmsLog
			//
			this.cmsLog.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmiCopyLogMessagesToClipboard,
			this.tsmiExportLogMessages});
			this.cmsLog.Name = "cmsStatistic";
			this.cmsLog.Size = new System.Drawing.Size(165, 52);
			//
			// tsmiCopyLogMessagesToClipboard
			//
			this.tsmiCopyLogMessagesToClipboard.Name = "tsmiCopyLogMessagesToClipboard";
			this.tsmiCopyLogMessagesToClipboard.Size = new System.Drawing.Size(164, 24);
			this.tsmiCopyLogMessagesToClipboard.Text = "Copy to clipboard";
			this.tsmiCopyLogMessagesToClipboard.Click += new System.EventHandler(this.tsmiCopyLogMessagesToClipboard_Click);
			//
			// tsmiExportLogMessages
			//
			this.tsmiExportLogMessages.Name = "tsmiExportLogMessages";
			this.tsmiExportLogMessages.Size = new System.Drawing.Size(164, 24);
			this.tsmiExportLogMessages.Text = "Export...";
			this.tsmiExportLogMessages.Click += new System.EventHandler(this.tsmiExportLogMessages_Click);
			//
			// ilsLog
			//
			this.ilsLog.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilsLog.ImageStream")));
			this.ilsLog.TransparentColor = System.Drawing.Color.Transparent;
			this.ilsLog.Images.SetKeyName(0, "info.png");
			this.ilsLog.Images.SetKeyName(1, "wifi.png");
			this.ilsLog.Images.SetKeyName(2, "kaboodleloop.png");
			this.ilsLog.Images.SetKeyName(3, "warning.png");
			this.ilsLog.Images.SetKeyName(4, "user.png");
			this.ilsLog.Images.SetKeyName(5, "mobile_user.png");
			this.ilsLog.Images.SetKeyName(6, "emɑils.png");
			this.ilsLog.Images.SetKeyName(7, "key.png");
			this.ilsLog.Images.SetKeyName(8, "flash_card.png");
			this.ilsLog.Images.SetKeyName(9, "projection.png");
			this.ilsLog.Images.SetKeyName(10, "cellphone.png");
			this.ilsLog.Images.SetKeyName(11, "print.png");
			this.ilsLog.Images.SetKeyName(12, "phone.png");
			this.ilsLog.Images.SetKeyName(13, "watch.png");
			this.ilsLog.Images.SetKeyName(14, "black_driver.png");
			this.ilsLog.Images.SetKeyName(15, "disk.png");
			this.ilsLog.Images.SetKeyName(16, "pda.png");
			this.ilsLog.Images.SetKeyName(17, "folder_arrow.png");
			//
			// lstLog
			//
			this.lstLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lstLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lstLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.chdDateTime,
			this.chdPlugin,
			this.chdDescription});
			this.lstLog.ContextMenuStrip = this.cmsLog;
			this.lstLog.FullRowSelect = true;
			this.lstLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstLog.HideSelection = false;
			this.lstLog.Location = new System.Drawing.Point(0, 0);
			this.lstLog.Margin = new System.Windows.Forms.Padding(0);
			this.lstLog.Name = "lstLog";
			this.lstLog.ShowItemToolTips = true;
			this.lstLog.Size = new System.Drawing.Size(799, 425);
			this.lstLog.SmallImageList = this.ilsLog;
			this.lstLog.TabIndex = 2;
			this.lstLog.UseCompatibleStateImageBehavior = false;
			this.lstLog.View = System.Windows.Forms.View.Details;
			this.lstLog.SelectedIndexChanged += new System.EventHandler(this.LoadLogDetail);
			this.lstLog.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstLog_KeyDown);
			this.lstLog.MouseEnter += new System.EventHandler(this.lstLog_MouseEnter);
			//
			// chdDateTime
			//
			this.chdDateTime.Text = "Date/time";
			this.chdDateTime.Width = 120;
			//
			// chdPlugin
			//
			this.chdPlugin.Text = "Plugin";
			//
			// chdDescription
			//
			this.chdDescription.Text = "Description";
			this.chdDescription.Width = 400;
			//
			// LogView
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lstLog);
			this.Controls.Add(this.pnlType);
			this.Controls.Add(this.pnlDetails);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "LogView";
			this.Size = new System.Drawing.Size(800, 615);
			this.pnlDetails.ResumeLayout(false);
			this.pnlDetails.PerformLayout();
			this.pnlType.ResumeLayout(false);
			this.pnlType.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbxPageSeparator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxRowsSeparator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxLoading)).EndInit();
			this.cmsLog.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

}
