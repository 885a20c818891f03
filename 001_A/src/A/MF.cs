/*
 * Pages through stored messages in a list view, loading each page on a background thread and
 * showing the selected message's fields in a details panel below it. getMessages and
 * refreshMessages start loadMessages on a new thread. loadMessages queries mDbHandler.A with the
 * page, group, alias and level filter, then hands the rows to showMessages on the UI thread
 * through Invoke. Only one load runs at a time: a request made while mIsLoading is set is parked
 * in mChangePageAfterLoading and mNewPageAfterLoading, and showMessages then drops the stale rows
 * and starts the parked page. Selected rows can be copied to the clipboard, written to a delimited
 * text file, or sent as XML to a QF dialog.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace A
{

	public class MF : global::System.Windows.Forms.UserControl
	{
		private BB mDbHandler;
		private CD mSettings;
		private D mSettingsFile;
		private TD mMainForm;
		private string mGroup;
		private string mGroupAlias;
		/// <summary>
		/// Set by the first getMessages call. Until then, refreshMessages requests page 1 instead
		/// of polling.
		/// </summary>
		private bool mPageChanged;
		/// <summary>
		/// True from the moment a load thread starts until showMessages runs on the UI thread.
		/// While it is set, getMessages parks requests instead of starting a second thread.
		/// </summary>
		private bool mIsLoading;
		/// <summary>
		/// Together with mNewPageAfterLoading, this holds the page requested while a load was
		/// running. Each parked request overwrites the previous one, so only the latest survives.
		/// </summary>
		private bool mChangePageAfterLoading;
		/// <summary>
		/// Raised while code itself sets the page or page-size controls, so their change handlers
		/// store values without starting another load.
		/// </summary>
		private bool mUpdatingControls;
		/// <summary>
		/// Page argument read by loadMessages. Besides real page numbers it carries the special
		/// values -3, -4 and -5 passed in by getMessages callers and refreshMessages.
		/// </summary>
		private long mCurrentPage = -1L;
		/// <summary>
		/// Paging state passed by ref to mDbHandler.A on the worker thread. It is set from
		/// mCountMessagesInfo.A() on the UI thread just before each thread starts.
		/// </summary>
		private BB.W mCurrentMessagesInfo = new BB.W();
		/// <summary>
		/// Stamped when a load starts and again when its rows are shown; refreshMessages uses it
		/// for its five-second throttle.
		/// </summary>
		private global::System.DateTime mLastLoadTime = global::System.DateTime.Now;
		private long mNewPageAfterLoading = 1L;
		/// <summary>
		/// Paging state the UI reads: E goes to the page box, F to the last-page label and G to the
		/// page-size box. The navigation buttons compute their targets from these values.
		/// </summary>
		private BB.W mCountMessagesInfo = new BB.W();
		/// <summary>
		/// Configuration text captured when the gateway submenu was last rebuilt; it is compared on
		/// each opening of the context menu.
		/// </summary>
		private string mCustomHeadersBefore = "";
		/// <summary>
		/// Filter text from the log-level box, passed unchanged to mDbHandler.A.
		/// </summary>
		private string mLevel = "";

		private global::System.ComponentModel.IContainer components;
		private global::System.Windows.Forms.Label label3;
		private global::System.Windows.Forms.TextBox mTextBoxDest;
		private global::System.Windows.Forms.ComboBox mComboBoxLogLevel;
		private global::System.Windows.Forms.Label label4;
		private global::System.Windows.Forms.ComboBox mComboBoxPageSize;
		private global::System.Windows.Forms.Label mLabelLastPage;
		private global::System.Windows.Forms.PictureBox pictureBox2;
		private global::System.Windows.Forms.Button mButtonNext;
		private global::System.Windows.Forms.Button mButtonLast;
		private global::System.Windows.Forms.TextBox mTextBoxPage;
		private global::System.Windows.Forms.Label label6;
		private global::System.Windows.Forms.PictureBox pictureBox1;
		private global::System.Windows.Forms.Button mButtonFirst;
		private global::System.Windows.Forms.Button mButtonPrevious;
		private global::System.Windows.Forms.PictureBox mPictureBoxLoading;
		private global::System.Windows.Forms.ToolStripMenuItem mToolStripMenuItemExport;
		private global::System.Windows.Forms.ToolStripMenuItem mToolStripMenuItemCopy;
		private global::System.Windows.Forms.ContextMenuStrip mContextMenuStripMain;
		private global::System.Windows.Forms.Label label7;
		private global::System.Windows.Forms.Label label8;
		private global::System.Windows.Forms.Label label9;
		private global::System.Windows.Forms.Label label10;
		private global::System.Windows.Forms.Label label11;
		private global::System.Windows.Forms.TextBox mTextBoxMessage;
		private global::System.Windows.Forms.TextBox mTextBoxTimestamp;
		private global::System.Windows.Forms.TextBox mTextBoxClient;
		private global::System.Windows.Forms.TextBox mTextBoxStatus;
		private global::System.Windows.Forms.TextBox mTextBoxStatusInfo;
		private global::System.Windows.Forms.ImageList mListViewImageList;
		private global::System.Windows.Forms.ColumnHeader mColumnHeaderTimestamp;
		private global::System.Windows.Forms.ColumnHeader mColumnHeaderType;
		private global::System.Windows.Forms.ColumnHeader mColumnHeaderSender;
		private global::System.Windows.Forms.ColumnHeader mColumnHeaderMessage;
		private DoubleBufferedListView mListView;
		private global::System.Windows.Forms.Panel mPanelNavigation;
		private global::System.Windows.Forms.Panel mPanelDetails;
		private global::System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private global::System.Windows.Forms.ToolStripMenuItem mToolStripMenuItemImportToAdditionalDb;
		private global::System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
		private global::System.Windows.Forms.ColumnHeader mColumnHeaderGroup;
		private global::System.Windows.Forms.TextBox mTextBoxTimezone;
		private global::System.Windows.Forms.Label label2;
		private global::System.Windows.Forms.Label label5;

		/// <summary>
		/// Dependencies are stored before InitializeComponent runs, because fillHeader reads
		/// mSettings and mGroup. mUpdatingControls stays raised while index 2 of the page-size box
		/// is selected, so the resulting SelectedIndexChanged sets and clamps G but starts no load.
		/// </summary>
		public MF(BB dbHandler, CD settings, D settingsFile, TD mainForm, string group, string groupAlias)
		{
			this.mDbHandler = dbHandler;
			this.mSettings = settings;
			this.mSettingsFile = settingsFile;
			this.mMainForm = mainForm;
			this.mGroup = group;
			this.mGroupAlias = groupAlias;

			InitializeComponent();

			mUpdatingControls = true;

			fillHeader();

			mPictureBoxLoading.Visible = false;
			mPictureBoxLoading.Enabled = false;

			mComboBoxPageSize.SelectedIndex = 2;

			mUpdatingControls = false;
		}

		/// <summary>
		/// Requests a page. Page -3 is refused when mCountMessagesInfo.E already equals F, and page
		/// -4 is refused when E is 1; a refused request shows no loading picture and starts no
		/// thread.
		/// </summary>
		public void getMessages(long page)
		{
			bool canChange = true;
			mPageChanged = true;

			if (page == -3L)
			{
				if (this.mCountMessagesInfo.E == this.mCountMessagesInfo.F)
				{
					canChange = false;
				}
			}

			if (page == -4L && this.mCountMessagesInfo.E == 1L)
			{
				canChange = false;
			}

			if (canChange)
			{
				this.mPictureBoxLoading.Visible = true;
				this.mPictureBoxLoading.Enabled = true;
				// While a load is running the request is only remembered, and showMessages later
				// calls back here with mNewPageAfterLoading. Example: typing page 7 and then
				// clicking Last during a slow load ends with only page F loaded.
				if (this.mIsLoading)
				{
					this.mChangePageAfterLoading = true;
					this.mNewPageAfterLoading = page;
					return;
				}
				this.mLastLoadTime = DateTime.Now;
				this.mIsLoading = true;
				this.mChangePageAfterLoading = false;
				this.mNewPageAfterLoading = 1L;

				// These fields are written on the UI thread before the thread starts; loadMessages
				// reads them from there.
				this.mCurrentPage = page;
				this.mCurrentMessagesInfo = this.mCountMessagesInfo.A();
				Thread thread = new Thread(new ThreadStart(this.loadMessages));
				// As a background thread, an unfinished query does not keep the process alive when
				// the application exits.
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Polling entry point. Before any page was requested it loads page 1. Afterwards it
		/// reloads only when idle, when E is 1, and when more than five seconds have passed since
		/// mLastLoadTime. Example: called 3 s after showMessages stamped the time, it does nothing;
		/// at 6 s it starts a load with page -5, without showing the loading picture.
		/// </summary>
		public void refreshMessages()
		{
			if (this.mPageChanged)
			{
				if (!this.mIsLoading && this.mCountMessagesInfo.E == 1L)
				{
					DateTime now = DateTime.Now;
					if (now.Subtract(this.mLastLoadTime) > new TimeSpan(0, 0, 5))
					{
						this.mLastLoadTime = DateTime.Now;
						this.mIsLoading = true;
						this.mCurrentPage = -5L;
						this.mCurrentMessagesInfo = this.mCountMessagesInfo.A();
						Thread thread = new Thread(new ThreadStart(this.loadMessages));
						thread.IsBackground = true;
						thread.Start();
						return;
					}
				}
			}
			else
			{
				this.getMessages(1L);
			}
		}

		/// <summary>
		/// Runs on the worker thread. The IsDisposed check skips the hand-off to the UI thread if
		/// the control was disposed while the query ran.
		/// </summary>
		private void loadMessages()
		{
			if (this.mDbHandler != null)
			{
				ArrayList messages = this.mDbHandler.A(this.mCurrentPage, this.mGroup, this.mGroupAlias, this.mLevel, ref this.mCurrentMessagesInfo);
				if (!this.IsDisposed)
				{
					this.Invoke(new LF(this.showMessages), new object[] { messages, this.mCurrentMessagesInfo });
				}
			}
		}

		public void showMessages(ArrayList messages, BB.W messagesInfo)
		{
			Hashtable selectedMessages = new Hashtable();
			// If another page was requested during this load, the rows are ignored and the code at
			// the end restarts loading with the parked page.
			if (!this.mChangePageAfterLoading)
			{
				// A single TD.SD element is not a row. It is passed to the main form's A, and the
				// list keeps its current contents.
				if (messages != null && messages.Count == 1 && messages[0].GetType() == typeof(TD.SD))
				{
					this.mMainForm.A((TD.SD)messages[0]);
				}
				else if (messages != null)
				{
					this.mCountMessagesInfo = messagesInfo.A();
					this.mListView.BeginUpdate();
					// Selected rows are remembered by their et value, so the same messages are
					// reselected after the list is rebuilt.
					foreach (ListViewItem selectedItem in this.mListView.SelectedItems)
					{
						selectedMessages.Add(((JB.EB)selectedItem.Tag).et, selectedItem.Tag);
					}
					this.mListView.Items.Clear();
					foreach (JB.EB message in messages)
					{
						ListViewItem item = new ListViewItem(message.ep.ToString(this.mSettings.Settings.DateTimeFormat));
						item.ImageIndex = 0;
						string text = message.er.ToString();
						// Each recognised er value replaces the raw text with a localized label
						// and picks an icon. Any other value keeps er.ToString() and icon 0. JB.dw
						// and JB.dv share icon 3.
						if (message.er == JB.dt)
						{
							text = Localizer.GetString(IG.A(96154));
							item.ImageIndex = 1;
						}
						if (message.er == JB.dw)
						{
							text = Localizer.GetString(IG.A(96181));
							item.ImageIndex = 3;
						}
						if (message.er == JB.du)
						{
							text = Localizer.GetString(IG.A(95938));
							item.ImageIndex = 2;
						}
						if (message.er == JB.dv)
						{
							text = Localizer.GetString(IG.A(95975));
							item.ImageIndex = 3;
						}
						item.SubItems.Add(text);
						item.SubItems.Add(message.B);
						// This extra cell is added under exactly the condition in which fillHeader
						// keeps column 3, so the cells stay aligned with the columns.
						if (this.mGroup == "" && this.mSettings.License.MaxGateways != 1)
						{
							item.SubItems.Add(message.K);
						}
						item.SubItems.Add(message.C.Replace(IG.A(21881), IG.A(59904)));
						item.Tag = message;
						if (selectedMessages.ContainsKey(message.et))
						{
							item.Selected = true;
						}
						this.mListView.Items.Add(item);
					}
					this.mListView.EndUpdate();

					this.mListView.Columns[this.mListView.Columns.Count - 1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					this.Refresh();
					// If rows are present but none was reselected, the first row is selected so
					// the details panel has content.
					if (this.mListView.Items.Count > 0)
					{
						if (this.mListView.SelectedItems.Count == 0)
						{
							this.mListView.Items[0].Selected = true;
						}
					}
					// The guard lets the page-size box change text without its
					// SelectedIndexChanged triggering another reload.
					this.mUpdatingControls = true;
					this.mTextBoxPage.Text = this.mCountMessagesInfo.E.ToString();
					this.mComboBoxPageSize.Text = this.mCountMessagesInfo.G.ToString();
					this.mLabelLastPage.Text = string.Format(IG.A(64529), this.mCountMessagesInfo.F.ToString());
					this.mUpdatingControls = false;
					// An empty page leaves nothing selected, so the selection handler is called
					// directly to blank the details and disable the context menu.
					if (messages.Count == 0)
					{
						this.mListView_SelectedIndexChanged(this, EventArgs.Empty);
					}
					if (this.mListView.SelectedIndices.Count > 0)
					{
						this.mListView.EnsureVisible(this.mListView.SelectedIndices[0]);
					}
				}
				// This second timestamp restarts the five-second wait in refreshMessages from the
				// moment the rows appear.
				this.mLastLoadTime = DateTime.Now;
				this.mPictureBoxLoading.Visible = false;
				this.mPictureBoxLoading.Enabled = false;
				this.mIsLoading = false;
				return;
			}
			this.mPictureBoxLoading.Visible = false;
			this.mPictureBoxLoading.Enabled = false;
			this.mIsLoading = false;
			this.getMessages(this.mNewPageAfterLoading);
		}

		/// <summary>
		/// Sizes the columns once. It adds four sample rows, one per type label, with a fixed
		/// sample time in the configured format. It then adds one row per gateway name in column 3,
		/// or one placeholder row when there are no gateways. After AutoResize fits the content,
		/// all sample rows are removed.
		/// </summary>
		private void fillHeader()
		{
			DateTime sampleTime = new DateTime(2009, 12, 31, 12, 30, 30);
			string[] items = new string[]
			{
				Localizer.GetString(IG.A(96154)),
				Localizer.GetString(IG.A(96858)),
				Localizer.GetString(IG.A(95938)),
				Localizer.GetString(IG.A(96181))
			};
			foreach (string text in items)
			{
				ListViewItem listViewItem = new ListViewItem(sampleTime.ToString(this.mSettings.Settings.DateTimeFormat));
				listViewItem.SubItems.Add(text);
				listViewItem.SubItems.Add(IG.A(92794));
				listViewItem.SubItems.Add("");
				this.mListView.Items.Add(listViewItem);
			}
			if (this.mGroup == "")
			{
				if (this.mSettings.Gateways.Count > 0)
				{
					foreach (CD.Gateway customHeader in this.mSettings.Gateways)
					{
						ListViewItem listViewItem = new ListViewItem("");
						listViewItem.SubItems.Add("");
						listViewItem.SubItems.Add("");
						listViewItem.SubItems.Add(customHeader.Name);
						this.mListView.Items.Add(listViewItem);
					}
				}
				else
				{
					ListViewItem listViewItem = new ListViewItem("");
					listViewItem.SubItems.Add("");
					listViewItem.SubItems.Add("");
					listViewItem.SubItems.Add(IG.A(92823));
					this.mListView.Items.Add(listViewItem);
				}
			}
			this.mListView.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.mListView.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.mListView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.mListView.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.mListView.Columns[4].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
			// Column 3 is removed only after sizing, because the five Columns indices above assume
			// it is still present.
			if (this.mGroup != "" || this.mSettings.License.MaxGateways == 1)
			{
				this.mListView.Columns.RemoveAt(3);
			}
			this.mListView.Items.Clear();
		}

		private void mListView_MouseEnter(object sender, EventArgs e)
		{
			this.mListView.Focus();
		}

		/// <summary>
		/// Fills the whole panel with a vertical black-to-white gradient behind its controls.
		/// </summary>
		private void mPanelNavigation_Paint(object sender, PaintEventArgs e)
		{
			Rectangle rect = new Rectangle(0, 0, this.mPanelNavigation.Width, this.mPanelNavigation.Height);
			LinearGradientBrush brush = new LinearGradientBrush(rect, Color.Black, Color.White, LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(brush, rect);
		}

		/// <summary>
		/// The four navigation buttons request page 1, E - 1, E + 1 and F of mCountMessagesInfo.
		/// </summary>
		private void mButtonFirst_Click(object sender, EventArgs e)
		{
			this.getMessages(1L);
			this.mListView.Focus();
		}

		private void mButtonPrevious_Click(object sender, EventArgs e)
		{
			this.getMessages(this.mCountMessagesInfo.E - 1L);
		}

		private void mButtonNext_Click(object sender, EventArgs e)
		{
			this.getMessages(this.mCountMessagesInfo.E + 1L);
		}

		private void mButtonLast_Click(object sender, EventArgs e)
		{
			this.getMessages(this.mCountMessagesInfo.F);
		}

		/// <summary>
		/// On Enter, a page below 1 is raised to 1, so 0 becomes 1. If the text fails to parse or
		/// overflows Int64, Convert throws and the box is reset to E.
		/// </summary>
		private void mTextBoxPage_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				try
				{
					long page = Convert.ToInt64(this.mTextBoxPage.Text);
					if (page < 1L)
					{
						page = 1L;
					}
					this.getMessages(page);
					this.mListView.Focus();
				}
				catch
				{
					this.mTextBoxPage.Text = this.mCountMessagesInfo.E.ToString();
					this.mListView.Focus();
				}
			}
		}

		/// <summary>
		/// Any edit that leaves text Convert.ToInt64 cannot parse snaps the box back to the current
		/// E.
		/// </summary>
		private void mTextBoxPage_TextChanged(object sender, EventArgs e)
		{
			try
			{
				Convert.ToInt64(this.mTextBoxPage.Text);
			}
			catch
			{
				this.mTextBoxPage.Text = this.mCountMessagesInfo.E.ToString();
			}
		}

		/// <summary>
		/// Swallows printable non-digits; for example, '-' (45) is blocked. Control characters up
		/// to 31, such as Backspace (8), and DEL (127) still pass through.
		/// </summary>
		private void mTextBoxPage_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar < '0' || e.KeyChar > '9')
			{
				if (e.KeyChar > 31)
				{
					if (e.KeyChar != 127)
					{
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Enter applies the typed size clamped to 10..1000, so 5 becomes 10 and 5000 becomes 1000,
		/// then reloads page E. SuppressKeyPress keeps the Enter keystroke from reaching the box.
		/// </summary>
		private void mComboBoxPageSize_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				try
				{
					this.mCountMessagesInfo.G = Convert.ToInt64(this.mComboBoxPageSize.Text);
					if (this.mCountMessagesInfo.G < 10L)
					{
						this.mCountMessagesInfo.G = 10L;
					}
					if (this.mCountMessagesInfo.G > 1000L)
					{
						this.mCountMessagesInfo.G = 1000L;
					}
					this.getMessages(this.mCountMessagesInfo.E);
					this.mListView.Focus();
				}
				catch
				{
					this.mComboBoxPageSize.Text = this.mCountMessagesInfo.G.ToString();
					this.mListView.Focus();
				}
				e.SuppressKeyPress = true;
				return;
			}
			e.SuppressKeyPress = false;
		}

		/// <summary>
		/// Stores the typed size when focus leaves, without clamping or loading. An entry that does
		/// not parse is replaced by the current G.
		/// </summary>
		private void mComboBoxPageSize_Leave(object sender, EventArgs e)
		{
			try
			{
				this.mCountMessagesInfo.G = Convert.ToInt64(this.mComboBoxPageSize.Text);
			}
			catch
			{
				this.mComboBoxPageSize.Text = this.mCountMessagesInfo.G.ToString();
			}
		}

		/// <summary>
		/// Same key filter as the page box: digits and control characters only.
		/// </summary>
		private void mComboBoxPageSize_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar < '0' || e.KeyChar > '9')
			{
				if (e.KeyChar > 31)
				{
					if (e.KeyChar != 127)
					{
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Applies the same 10..1000 clamp as the Enter path. The reload is skipped while
		/// mUpdatingControls is set, as in the constructor and in showMessages.
		/// </summary>
		private void mComboBoxPageSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				this.mCountMessagesInfo.G = Convert.ToInt64(this.mComboBoxPageSize.Text);
				if (this.mCountMessagesInfo.G < 10L)
				{
					this.mCountMessagesInfo.G = 10L;
				}
				if (this.mCountMessagesInfo.G > 1000L)
				{
					this.mCountMessagesInfo.G = 1000L;
				}
				if (!this.mUpdatingControls)
				{
					this.getMessages(this.mCountMessagesInfo.E);
				}
				this.mListView.Focus();
			}
			catch
			{
				this.mComboBoxPageSize.Text = this.mCountMessagesInfo.G.ToString();
				this.mListView.Focus();
			}
		}

		/// <summary>
		/// Fires on every text change of the box, including each typed character, and reloads the
		/// current page with the new filter unless the guard is set.
		/// </summary>
		private void mComboBoxLogLevel_TextChanged(object sender, EventArgs e)
		{
			this.mLevel = this.mComboBoxLogLevel.Text;
			if (!this.mUpdatingControls)
			{
				this.getMessages(this.mCountMessagesInfo.E);
			}
		}

		/// <summary>
		/// Builds a header string followed by one line per selected row. Each line holds 26 values
		/// joined by the same separator; message.C has two replacements applied first, and the line
		/// ends with IG.A(21881).
		/// </summary>
		private void mToolStripMenuItemCopy_Click(object sender, EventArgs e)
		{
			string messages = "";
			messages = messages + IG.A(96889);
			int i = 0;
			while (i < this.mListView.SelectedItems.Count)
			{
				JB.EB message = (JB.EB)this.mListView.SelectedItems[i].Tag;
				string importanceText = IG.A(65055);
				if (message.er == JB.dt)
				{
					importanceText = IG.A(94669);
				}
				if (message.er == JB.dw)
				{
					importanceText = IG.A(94678);
				}
				if (message.er == JB.du)
				{
					importanceText = IG.A(97413);
				}
				if (message.er == JB.dv)
				{
					importanceText = IG.A(46060);
				}
				string separator = IG.A(64648);
				messages = string.Concat(new object[]
				{
					messages,
					message.ep.ToString(), separator,
					importanceText, separator,
					message.B, separator,
					message.C.Replace(IG.A(64651), IG.A(64654)).Replace(IG.A(64659), IG.A(64662)), separator,
					message.el, separator,
					message.D, separator,
					message.em, separator,
					message.E, separator,
					message.F, separator,
					message.G, separator,
					message.eq.ToString(), separator,
					message.J, separator,
					message.K, separator,
					message.L, separator,
					message.M, separator,
					message.O, separator,
					message.er.ToString(), separator,
					message.P, separator,
					message.Q, separator,
					message.R, separator,
					message.S, separator,
					message.W, separator,
					message.X, separator,
					message.Y, separator,
					message.Z, separator,
					message.ey.ToString(),
					IG.A(21881)
				});
				i++;
			}
			Clipboard.SetText(messages, TextDataFormat.UnicodeText);
		}

		/// <summary>
		/// The details are filled only when exactly one row is selected; zero or several selected
		/// rows blank every box. The context menu is enabled whenever at least one row is selected.
		/// </summary>
		private void mListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.mContextMenuStripMain.Enabled = this.mListView.SelectedItems.Count > 0;
			if (this.mListView.SelectedItems.Count == 1)
			{
				JB.EB message = (JB.EB)this.mListView.SelectedItems[0].Tag;
				this.mTextBoxTimestamp.Text = message.ep.ToString(this.mSettings.Settings.DateTimeFormat);
				// The eq time is appended only when it differs from DateTime.MaxValue.
				if (message.eq != DateTime.MaxValue)
				{
					TextBox textBox = this.mTextBoxTimestamp;
					textBox.Text = textBox.Text + IG.A(93226) + message.eq.ToString(this.mSettings.Settings.DateTimeFormat) + IG.A(8923);
				}
				this.mTextBoxTimezone.Text = "";
				// The first connector whose Id equals message.M supplies the name; with no match
				// the box stays empty.
				foreach (CD.Connector timezone in this.mSettings.Connectors)
				{
					if (timezone.Id == message.M)
					{
						this.mTextBoxTimezone.Text = timezone.Name;
						break;
					}
				}
				this.mTextBoxClient.Text = message.B;
				this.mTextBoxDest.Text = message.el;
				this.mTextBoxStatus.Text = message.er.ToString() + IG.A(61531) + message.P;
				this.mTextBoxStatusInfo.Text = "";
				if (message.Q != "")
				{
					this.mTextBoxStatusInfo.Text = message.Q + IG.A(61531) + message.R;
				}
				this.mTextBoxMessage.Text = message.C;
				// The scroll bar appears only when the text exceeds 160 characters or 4 lines. For
				// example, 120 characters on 5 lines gets a vertical bar, while 150 characters on
				// 3 lines gets none. The property is set only when it differs from the wanted
				// state.
				if (this.mTextBoxMessage.Text.Length <= 160 && this.mTextBoxMessage.Lines.Length <= 4)
				{
					if (this.mTextBoxMessage.ScrollBars == ScrollBars.Vertical)
					{
						this.mTextBoxMessage.ScrollBars = ScrollBars.None;
					}
				}
				else if (this.mTextBoxMessage.ScrollBars == ScrollBars.None)
				{
					this.mTextBoxMessage.ScrollBars = ScrollBars.Vertical;
				}
			}
			else
			{
				this.mTextBoxTimestamp.Text = "";
				this.mTextBoxTimezone.Text = "";
				this.mTextBoxClient.Text = "";
				this.mTextBoxDest.Text = "";
				this.mTextBoxStatus.Text = "";
				this.mTextBoxStatusInfo.Text = "";
				this.mTextBoxMessage.Text = "";
			}
		}

		/// <summary>
		/// Any exception from exportToFile is caught and reported in a message box naming the
		/// chosen file.
		/// </summary>
		private void mToolStripMenuItemExport_Click(object sender, EventArgs e)
		{
			Weldador.SaveFileDialogCore dialog = new Weldador.SaveFileDialogCore();
			dialog.Filter = Localizer.GetString(IG.A(64667));
			dialog.Title = Localizer.GetString(IG.A(95748));
			dialog.FileName = Localizer.GetString(IG.A(95835));
			if (dialog.ShowDialog(this.FindForm().Handle) == DialogResult.OK)
			{
				try
				{
					this.exportToFile(dialog.FileName);
				}
				catch
				{
					MessageBox.Show(string.Format(IG.A(2804), dialog.FileName), this.mSettings.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		/// <summary>
		/// Writes nothing, not even the header, when no row is selected. The file is overwritten
		/// and encoded as UTF-8 with a byte-order mark.
		/// </summary>
		private void exportToFile(string fileName)
		{
			if (this.mListView.SelectedItems.Count >= 1)
			{
				using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
				{
					writer.Write(IG.A(97432));
					for (int i = 0; i < this.mListView.SelectedItems.Count; i++)
					{
						JB.EB message = (JB.EB)this.mListView.SelectedItems[i].Tag;
						string importanceText = IG.A(65055);
						if (message.er == JB.dt)
						{
							importanceText = IG.A(94669);
						}
						if (message.er == JB.dw)
						{
							importanceText = IG.A(94678);
						}
						if (message.er == JB.du)
						{
							importanceText = IG.A(97413);
						}
						if (message.er == JB.dv)
						{
							importanceText = IG.A(46060);
						}
						string[] fields = new string[]
						{
							message.ep.ToString(),
							importanceText,
							message.B,
							message.C,
							message.el,
							message.D,
							message.em.ToString(),
							message.E,
							message.F,
							message.G,
							message.eq.ToString(),
							message.J,
							message.K,
							message.L,
							message.M,
							message.O,
							message.er.ToString(),
							message.P,
							message.Q,
							message.R,
							message.S,
							message.W,
							message.X,
							message.Y,
							message.Z,
							message.ey.ToString()
						};
						// Each of the 26 fields is wrapped in IG.A(21870), with any occurrence of
						// that string inside the field replaced by IG.A(21873). One terminator
						// follows every field except the last, which gets a different one that
						// closes the row.
						for (int j = 0; j < fields.Length; j++)
						{
							string fieldEnd = j < fields.Length - 1 ? IG.A(65005) : IG.A(65010);
							writer.Write(string.Concat(IG.A(21870), fields[j].Replace(IG.A(21870), IG.A(21873)), fieldEnd));
						}
					}
				}
			}
		}

		private void mToolStripMenuItemImportToAdditionalDb_Click(object sender, EventArgs e)
		{
			this.exportAll();
		}

		/// <summary>
		/// The custom header submenu is rebuilt only when the settings text from mSettings.GetConfigurationXml() has
		/// changed since the last time the menu opened.
		/// </summary>
		private void mContextMenuStripMain_Opening(object sender, CancelEventArgs e)
		{
			if (this.mCustomHeadersBefore != this.mSettings.GetConfigurationXml())
			{
				this.mCustomHeadersBefore = this.mSettings.GetConfigurationXml();
				this.toolStripMenuItem2.DropDownItems.Clear();
				foreach (CD.Gateway customHeader in this.mSettings.Gateways)
				{
					ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(customHeader.Name);
					toolStripMenuItem.Click += new EventHandler(this.customHeaderMenuItem_Click);
					toolStripMenuItem.Tag = customHeader;
					this.toolStripMenuItem2.DropDownItems.Add(toolStripMenuItem);
				}
			}
		}

		/// <summary>
		/// The Tag was set to the gateway when mContextMenuStripMain_Opening built the submenu.
		/// </summary>
		private void customHeaderMenuItem_Click(object sender, EventArgs e)
		{
			CD.Gateway customHeader = (CD.Gateway)((ToolStripMenuItem)sender).Tag;
			this.exportToQuery(customHeader);
		}

		/// <summary>
		/// A null gateway selects the alternate confirmation text and leaves the gateway Id element
		/// out of every message.
		/// </summary>
		private void exportAll()
		{
			this.exportToQuery((CD.Gateway)null);
		}

		/// <summary>
		/// Asks for confirmation with the selected count. It then writes each selected row as an
		/// XML element with seven fields, plus the gateway Id when one is given. The XML goes in a
		/// parameter table to a modal QF dialog.
		/// </summary>
		private void exportToQuery(CD.Gateway customHeader)
		{
			Hashtable parameters = new Hashtable();
			if (this.mListView.SelectedItems.Count >= 1)
			{
				string question;
				if (customHeader == null)
				{
					int count = this.mListView.SelectedItems.Count;
					question = string.Format(Localizer.GetString(IG.A(96612)), count.ToString());
				}
				else
				{
					int count = this.mListView.SelectedItems.Count;
					question = string.Format(Localizer.GetString(IG.A(96683)), count.ToString(), customHeader.Name);
				}
				if (MessageBox.Show(this, question, this.mSettings.License.ShortName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					StringWriter writer = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(writer);
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartElement(IG.A(98060));
					foreach (ListViewItem item in this.mListView.SelectedItems)
					{
						JB.EB message = (JB.EB)item.Tag;
						xmlWriter.WriteStartElement(IG.A(2953));
						xmlWriter.WriteElementString(IG.A(57053), message.B);
						xmlWriter.WriteElementString(IG.A(57058), message.el);
						xmlWriter.WriteElementString(IG.A(12443), message.C);
						xmlWriter.WriteElementString(IG.A(12657), message.D);
						xmlWriter.WriteElementString(IG.A(12487), message.M);
						xmlWriter.WriteElementString(IG.A(30373), message.N);
						xmlWriter.WriteElementString(IG.A(49123), message.ew.ToString());
						if (customHeader != null)
						{
							xmlWriter.WriteElementString(IG.A(12510), customHeader.Id);
						}
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
					int messageCount = this.mListView.SelectedItems.Count;
					QF queryDialog = new QF(string.Format(Localizer.GetString(IG.A(96557)), messageCount.ToString()), this.mSettingsFile);
					parameters.Add(IG.A(68400), IG.A(98083));
					parameters.Add(IG.A(98060), writer.ToString());
					queryDialog.A(parameters);
					queryDialog.ShowDialog();
					// The dialog's output is parsed by D.cia. When D.o, given -1 as its third
					// argument, yields 1 for key IG.A(79642), the text D.C returns is shown as an
					// error.
					Hashtable result = D.cia(queryDialog.A());
					if (D.o(result, IG.A(79642), -1L) == 1L)
					{
						MessageBox.Show(this, D.C(result, IG.A(79669), ""), this.mSettings.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Ctrl+A turns on MultiSelect before selecting the rows, because without it only one row
		/// could remain selected.
		/// </summary>
		private void mListView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.A)
			{
				if (e.Control)
				{
					this.mListView.MultiSelect = true;
					foreach (ListViewItem item in this.mListView.Items)
					{
						item.Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// Disposes the designer container, which owns the context menu and image list created with
		/// this.components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the designer layout: the list view fills the top, and the navigation and details
		/// panels dock at the bottom. Columns are added in the order timestamp, type, sender,
		/// group, message, and fillHeader and showMessages address them by position.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MF));
			this.mPanelDetails = new Panel();
			this.mTextBoxTimezone = new TextBox();
			this.label2 = new Label();
			this.mTextBoxDest = new TextBox();
			this.label3 = new Label();
			this.label11 = new Label();
			this.label10 = new Label();
			this.label9 = new Label();
			this.label8 = new Label();
			this.label7 = new Label();
			this.mTextBoxMessage = new TextBox();
			this.mTextBoxTimestamp = new TextBox();
			this.mTextBoxClient = new TextBox();
			this.mTextBoxStatus = new TextBox();
			this.mTextBoxStatusInfo = new TextBox();
			this.mPanelNavigation = new Panel();
			this.label5 = new Label();
			this.mComboBoxLogLevel = new ComboBox();
			this.mComboBoxPageSize = new ComboBox();
			this.label4 = new Label();
			this.mButtonLast = new Button();
			this.mButtonNext = new Button();
			this.pictureBox2 = new PictureBox();
			this.mLabelLastPage = new Label();
			this.mTextBoxPage = new TextBox();
			this.label6 = new Label();
			this.pictureBox1 = new PictureBox();
			this.mButtonPrevious = new Button();
			this.mButtonFirst = new Button();
			this.mPictureBoxLoading = new PictureBox();
			this.mContextMenuStripMain = new ContextMenuStrip(this.components);
			this.mToolStripMenuItemCopy = new ToolStripMenuItem();
			this.mToolStripMenuItemExport = new ToolStripMenuItem();
			this.toolStripMenuItem4 = new ToolStripSeparator();
			this.mToolStripMenuItemImportToAdditionalDb = new ToolStripMenuItem();
			this.toolStripMenuItem2 = new ToolStripMenuItem();
			this.mListViewImageList = new ImageList(this.components);
			this.mListView = new DoubleBufferedListView();
			this.mColumnHeaderTimestamp = new ColumnHeader();
			this.mColumnHeaderType = new ColumnHeader();
			this.mColumnHeaderSender = new ColumnHeader();
			this.mColumnHeaderGroup = new ColumnHeader();
			this.mColumnHeaderMessage = new ColumnHeader();
			this.mPanelDetails.SuspendLayout();
			this.mPanelNavigation.SuspendLayout();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			((ISupportInitialize)this.mPictureBoxLoading).BeginInit();
			this.mContextMenuStripMain.SuspendLayout();
			this.SuspendLayout();
			//
			// mPanelDetails
			//
			this.mPanelDetails.BackColor = Color.White;
			this.mPanelDetails.Controls.Add(this.mTextBoxTimezone);
			this.mPanelDetails.Controls.Add(this.label2);
			this.mPanelDetails.Controls.Add(this.mTextBoxDest);
			this.mPanelDetails.Controls.Add(this.label3);
			this.mPanelDetails.Controls.Add(this.label11);
			this.mPanelDetails.Controls.Add(this.label10);
			this.mPanelDetails.Controls.Add(this.label9);
			this.mPanelDetails.Controls.Add(this.label8);
			this.mPanelDetails.Controls.Add(this.label7);
			this.mPanelDetails.Controls.Add(this.mTextBoxMessage);
			this.mPanelDetails.Controls.Add(this.mTextBoxTimestamp);
			this.mPanelDetails.Controls.Add(this.mTextBoxClient);
			this.mPanelDetails.Controls.Add(this.mTextBoxStatus);
			this.mPanelDetails.Controls.Add(this.mTextBoxStatusInfo);
			this.mPanelDetails.Dock = DockStyle.Bottom;
			this.mPanelDetails.Location = new Point(0, 417);
			this.mPanelDetails.Margin = new Padding(0);
			this.mPanelDetails.Name = IG.A(65070);
			this.mPanelDetails.Padding = new Padding(0, 0, 0, 6);
			this.mPanelDetails.Size = new Size(800, 198);
			this.mPanelDetails.TabIndex = 2;
			//
			// mTextBoxTimezone
			//
			this.mTextBoxTimezone.BackColor = Color.White;
			this.mTextBoxTimezone.BorderStyle = BorderStyle.None;
			this.mTextBoxTimezone.Location = new Point(104, 24);
			this.mTextBoxTimezone.Margin = new Padding(4);
			this.mTextBoxTimezone.Name = IG.A(98114);
			this.mTextBoxTimezone.ReadOnly = true;
			this.mTextBoxTimezone.Size = new Size(692, 15);
			this.mTextBoxTimezone.TabIndex = 13;
			//
			// label2
			//
			this.label2.Location = new Point(0, 25);
			this.label2.Margin = new Padding(4, 0, 4, 0);
			this.label2.Name = IG.A(60658);
			this.label2.Size = new Size(92, 20);
			this.label2.TabIndex = 12;
			this.label2.Text = IG.A(98161);
			//
			// mTextBoxDest
			//
			this.mTextBoxDest.BackColor = Color.White;
			this.mTextBoxDest.BorderStyle = BorderStyle.None;
			this.mTextBoxDest.Location = new Point(104, 64);
			this.mTextBoxDest.Margin = new Padding(4);
			this.mTextBoxDest.Name = IG.A(98182);
			this.mTextBoxDest.ReadOnly = true;
			this.mTextBoxDest.Size = new Size(692, 15);
			this.mTextBoxDest.TabIndex = 6;
			//
			// label3
			//
			this.label3.Location = new Point(0, 64);
			this.label3.Margin = new Padding(4, 0, 4, 0);
			this.label3.Name = IG.A(60874);
			this.label3.Size = new Size(85, 20);
			this.label3.TabIndex = 5;
			this.label3.Text = IG.A(94140);
			//
			// label11
			//
			this.label11.Location = new Point(0, 124);
			this.label11.Margin = new Padding(4, 0, 4, 0);
			this.label11.Name = IG.A(61075);
			this.label11.Size = new Size(92, 20);
			this.label11.TabIndex = 11;
			this.label11.Text = IG.A(65089);
			//
			// label10
			//
			this.label10.Location = new Point(0, 104);
			this.label10.Margin = new Padding(4, 0, 4, 0);
			this.label10.Name = IG.A(60797);
			this.label10.Size = new Size(92, 20);
			this.label10.TabIndex = 9;
			this.label10.Text = IG.A(98215);
			//
			// label9
			//
			this.label9.Location = new Point(0, 84);
			this.label9.Margin = new Padding(4, 0, 4, 0);
			this.label9.Name = IG.A(61134);
			this.label9.Size = new Size(92, 20);
			this.label9.TabIndex = 7;
			this.label9.Text = IG.A(94118);
			//
			// label8
			//
			this.label8.Location = new Point(0, 45);
			this.label8.Margin = new Padding(4, 0, 4, 0);
			this.label8.Name = IG.A(60558);
			this.label8.Size = new Size(92, 20);
			this.label8.TabIndex = 3;
			this.label8.Text = IG.A(94133);
			//
			// label7
			//
			this.label7.Location = new Point(0, 5);
			this.label7.Margin = new Padding(4, 0, 4, 0);
			this.label7.Name = IG.A(2315);
			this.label7.Size = new Size(92, 20);
			this.label7.TabIndex = 1;
			this.label7.Text = IG.A(94151);
			//
			// mTextBoxMessage
			//
			this.mTextBoxMessage.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.mTextBoxMessage.BackColor = Color.White;
			this.mTextBoxMessage.BorderStyle = BorderStyle.None;
			this.mTextBoxMessage.Location = new Point(104, 124);
			this.mTextBoxMessage.Margin = new Padding(4);
			this.mTextBoxMessage.Multiline = true;
			this.mTextBoxMessage.Name = IG.A(98228);
			this.mTextBoxMessage.ReadOnly = true;
			this.mTextBoxMessage.Size = new Size(693, 71);
			this.mTextBoxMessage.TabIndex = 0;
			//
			// mTextBoxTimestamp
			//
			this.mTextBoxTimestamp.BackColor = Color.White;
			this.mTextBoxTimestamp.BorderStyle = BorderStyle.None;
			this.mTextBoxTimestamp.Location = new Point(104, 5);
			this.mTextBoxTimestamp.Margin = new Padding(4);
			this.mTextBoxTimestamp.Name = IG.A(98271);
			this.mTextBoxTimestamp.ReadOnly = true;
			this.mTextBoxTimestamp.Size = new Size(692, 15);
			this.mTextBoxTimestamp.TabIndex = 2;
			//
			// mTextBoxClient
			//
			this.mTextBoxClient.BackColor = Color.White;
			this.mTextBoxClient.BorderStyle = BorderStyle.None;
			this.mTextBoxClient.Location = new Point(104, 45);
			this.mTextBoxClient.Margin = new Padding(4);
			this.mTextBoxClient.Name = IG.A(98312);
			this.mTextBoxClient.ReadOnly = true;
			this.mTextBoxClient.Size = new Size(692, 15);
			this.mTextBoxClient.TabIndex = 4;
			//
			// mTextBoxStatus
			//
			this.mTextBoxStatus.BackColor = Color.White;
			this.mTextBoxStatus.BorderStyle = BorderStyle.None;
			this.mTextBoxStatus.Location = new Point(104, 84);
			this.mTextBoxStatus.Margin = new Padding(4);
			this.mTextBoxStatus.Name = IG.A(98341);
			this.mTextBoxStatus.ReadOnly = true;
			this.mTextBoxStatus.Size = new Size(692, 15);
			this.mTextBoxStatus.TabIndex = 8;
			//
			// mTextBoxStatusInfo
			//
			this.mTextBoxStatusInfo.BackColor = Color.White;
			this.mTextBoxStatusInfo.BorderStyle = BorderStyle.None;
			this.mTextBoxStatusInfo.Location = new Point(104, 104);
			this.mTextBoxStatusInfo.Margin = new Padding(4);
			this.mTextBoxStatusInfo.Name = IG.A(98378);
			this.mTextBoxStatusInfo.ReadOnly = true;
			this.mTextBoxStatusInfo.Size = new Size(692, 15);
			this.mTextBoxStatusInfo.TabIndex = 1;
			//
			// mPanelNavigation
			//
			this.mPanelNavigation.BackColor = SystemColors.Control;
			this.mPanelNavigation.Controls.Add(this.label5);
			this.mPanelNavigation.Controls.Add(this.mComboBoxLogLevel);
			this.mPanelNavigation.Controls.Add(this.mComboBoxPageSize);
			this.mPanelNavigation.Controls.Add(this.label4);
			this.mPanelNavigation.Controls.Add(this.mButtonLast);
			this.mPanelNavigation.Controls.Add(this.mButtonNext);
			this.mPanelNavigation.Controls.Add(this.pictureBox2);
			this.mPanelNavigation.Controls.Add(this.mLabelLastPage);
			this.mPanelNavigation.Controls.Add(this.mTextBoxPage);
			this.mPanelNavigation.Controls.Add(this.label6);
			this.mPanelNavigation.Controls.Add(this.pictureBox1);
			this.mPanelNavigation.Controls.Add(this.mButtonPrevious);
			this.mPanelNavigation.Controls.Add(this.mButtonFirst);
			this.mPanelNavigation.Controls.Add(this.mPictureBoxLoading);
			this.mPanelNavigation.Dock = DockStyle.Bottom;
			this.mPanelNavigation.Location = new Point(0, 386);
			this.mPanelNavigation.Margin = new Padding(4);
			this.mPanelNavigation.Name = IG.A(65259);
			this.mPanelNavigation.Size = new Size(800, 31);
			this.mPanelNavigation.TabIndex = 1;
			this.mPanelNavigation.Paint += new PaintEventHandler(this.mPanelNavigation_Paint);
			//
			// label5
			//
			this.label5.AutoSize = true;
			this.label5.Location = new Point(551, 6);
			this.label5.Name = IG.A(60408);
			this.label5.Size = new Size(43, 17);
			this.label5.TabIndex = 10;
			this.label5.Text = IG.A(94325);
			//
			// mComboBoxLogLevel
			//
			this.mComboBoxLogLevel.FormattingEnabled = true;
			this.mComboBoxLogLevel.Items.AddRange(new object[]
			{
				"",
				IG.A(5267),
				IG.A(5214),
				IG.A(5231),
				IG.A(5244)
			});
			this.mComboBoxLogLevel.Location = new Point(601, 3);
			this.mComboBoxLogLevel.Margin = new Padding(4);
			this.mComboBoxLogLevel.Name = IG.A(94340);
			this.mComboBoxLogLevel.Size = new Size(195, 24);
			this.mComboBoxLogLevel.TabIndex = 9;
			this.mComboBoxLogLevel.TextChanged += new EventHandler(this.mComboBoxLogLevel_TextChanged);
			//
			// mComboBoxPageSize
			//
			this.mComboBoxPageSize.FormattingEnabled = true;
			this.mComboBoxPageSize.Items.AddRange(new object[]
			{
				IG.A(65412),
				IG.A(65417),
				IG.A(65422),
				IG.A(65429)
			});
			this.mComboBoxPageSize.Location = new Point(453, 2);
			this.mComboBoxPageSize.Margin = new Padding(4);
			this.mComboBoxPageSize.Name = IG.A(65436);
			this.mComboBoxPageSize.Size = new Size(72, 24);
			this.mComboBoxPageSize.TabIndex = 8;
			this.mComboBoxPageSize.SelectedIndexChanged += new EventHandler(this.mComboBoxPageSize_SelectedIndexChanged);
			this.mComboBoxPageSize.Leave += new EventHandler(this.mComboBoxPageSize_Leave);
			this.mComboBoxPageSize.KeyPress += new KeyPressEventHandler(this.mComboBoxPageSize_KeyPress);
			this.mComboBoxPageSize.KeyDown += new KeyEventHandler(this.mComboBoxPageSize_KeyDown);
			//
			// label4
			//
			this.label4.AutoSize = true;
			this.label4.BackColor = Color.Transparent;
			this.label4.Location = new Point(400, 6);
			this.label4.Margin = new Padding(4, 0, 4, 0);
			this.label4.Name = IG.A(60712);
			this.label4.Size = new Size(42, 17);
			this.label4.TabIndex = 7;
			this.label4.Text = IG.A(65471);
			//
			// mButtonLast
			//
			this.mButtonLast.BackColor = Color.Transparent;
			this.mButtonLast.FlatAppearance.BorderSize = 0;
			this.mButtonLast.FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
			this.mButtonLast.FlatStyle = FlatStyle.Flat;
			this.mButtonLast.Image = (Image)resources.GetObject(IG.A(65480));
			this.mButtonLast.Location = new Point(345, 2);
			this.mButtonLast.Margin = new Padding(0);
			this.mButtonLast.Name = IG.A(65521);
			this.mButtonLast.Size = new Size(27, 25);
			this.mButtonLast.TabIndex = 6;
			this.mButtonLast.UseVisualStyleBackColor = false;
			this.mButtonLast.Click += new EventHandler(this.mButtonLast_Click);
			//
			// mButtonNext
			//
			this.mButtonNext.BackColor = Color.Transparent;
			this.mButtonNext.FlatAppearance.BorderSize = 0;
			this.mButtonNext.FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
			this.mButtonNext.FlatStyle = FlatStyle.Flat;
			this.mButtonNext.Image = (Image)resources.GetObject(IG.A(65550));
			this.mButtonNext.Location = new Point(313, 2);
			this.mButtonNext.Margin = new Padding(0);
			this.mButtonNext.Name = IG.A(65591);
			this.mButtonNext.Size = new Size(27, 25);
			this.mButtonNext.TabIndex = 5;
			this.mButtonNext.UseVisualStyleBackColor = false;
			this.mButtonNext.Click += new EventHandler(this.mButtonNext_Click);
			//
			// pictureBox2
			//
			this.pictureBox2.BackColor = Color.Transparent;
			this.pictureBox2.Image = (Image)resources.GetObject(IG.A(65620));
			this.pictureBox2.Location = new Point(300, 5);
			this.pictureBox2.Margin = new Padding(4);
			this.pictureBox2.Name = IG.A(65655);
			this.pictureBox2.Size = new Size(5, 25);
			this.pictureBox2.TabIndex = 8;
			this.pictureBox2.TabStop = false;
			//
			// mLabelLastPage
			//
			this.mLabelLastPage.AutoSize = true;
			this.mLabelLastPage.BackColor = Color.Transparent;
			this.mLabelLastPage.Location = new Point(227, 6);
			this.mLabelLastPage.Margin = new Padding(4, 0, 4, 0);
			this.mLabelLastPage.Name = IG.A(65678);
			this.mLabelLastPage.Size = new Size(32, 17);
			this.mLabelLastPage.TabIndex = 4;
			this.mLabelLastPage.Text = IG.A(65707);
			//
			// mTextBoxPage
			//
			this.mTextBoxPage.Location = new Point(145, 2);
			this.mTextBoxPage.Margin = new Padding(4);
			this.mTextBoxPage.Name = IG.A(65716);
			this.mTextBoxPage.Size = new Size(72, 22);
			this.mTextBoxPage.TabIndex = 3;
			this.mTextBoxPage.Text = IG.A(45242);
			this.mTextBoxPage.TextAlign = HorizontalAlignment.Center;
			this.mTextBoxPage.TextChanged += new EventHandler(this.mTextBoxPage_TextChanged);
			this.mTextBoxPage.KeyPress += new KeyPressEventHandler(this.mTextBoxPage_KeyPress);
			this.mTextBoxPage.KeyDown += new KeyEventHandler(this.mTextBoxPage_KeyDown);
			//
			// label6
			//
			this.label6.AutoSize = true;
			this.label6.BackColor = Color.Transparent;
			this.label6.Location = new Point(100, 6);
			this.label6.Margin = new Padding(4, 0, 4, 0);
			this.label6.Name = IG.A(60485);
			this.label6.Size = new Size(40, 17);
			this.label6.TabIndex = 2;
			this.label6.Text = IG.A(65751);
			this.label6.TextAlign = ContentAlignment.MiddleLeft;
			//
			// pictureBox1
			//
			this.pictureBox1.BackColor = Color.Transparent;
			this.pictureBox1.Image = (Image)resources.GetObject(IG.A(2857));
			this.pictureBox1.Location = new Point(87, 5);
			this.pictureBox1.Margin = new Padding(4);
			this.pictureBox1.Name = IG.A(2892);
			this.pictureBox1.Size = new Size(5, 25);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			//
			// mButtonPrevious
			//
			this.mButtonPrevious.BackColor = Color.Transparent;
			this.mButtonPrevious.FlatAppearance.BorderSize = 0;
			this.mButtonPrevious.FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
			this.mButtonPrevious.FlatStyle = FlatStyle.Flat;
			this.mButtonPrevious.Image = (Image)resources.GetObject(IG.A(65760));
			this.mButtonPrevious.Location = new Point(59, 2);
			this.mButtonPrevious.Margin = new Padding(0);
			this.mButtonPrevious.Name = IG.A(65809);
			this.mButtonPrevious.Size = new Size(27, 25);
			this.mButtonPrevious.TabIndex = 1;
			this.mButtonPrevious.UseVisualStyleBackColor = false;
			this.mButtonPrevious.Click += new EventHandler(this.mButtonPrevious_Click);
			//
			// mButtonFirst
			//
			this.mButtonFirst.BackColor = Color.Transparent;
			this.mButtonFirst.FlatAppearance.BorderSize = 0;
			this.mButtonFirst.FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
			this.mButtonFirst.FlatStyle = FlatStyle.Flat;
			this.mButtonFirst.Image = (Image)resources.GetObject(IG.A(65846));
			this.mButtonFirst.Location = new Point(27, 2);
			this.mButtonFirst.Margin = new Padding(0);
			this.mButtonFirst.Name = IG.A(65889);
			this.mButtonFirst.Size = new Size(27, 25);
			this.mButtonFirst.TabIndex = 0;
			this.mButtonFirst.UseVisualStyleBackColor = false;
			this.mButtonFirst.Click += new EventHandler(this.mButtonFirst_Click);
			//
			// mPictureBoxLoading
			//
			this.mPictureBoxLoading.BackColor = Color.Transparent;
			this.mPictureBoxLoading.Image = (Image)resources.GetObject(IG.A(65920));
			this.mPictureBoxLoading.Location = new Point(3, 5);
			this.mPictureBoxLoading.Margin = new Padding(4);
			this.mPictureBoxLoading.Name = IG.A(65967);
			this.mPictureBoxLoading.Size = new Size(21, 20);
			this.mPictureBoxLoading.TabIndex = 1;
			this.mPictureBoxLoading.TabStop = false;
			//
			// mContextMenuStripMain
			//
			this.mContextMenuStripMain.Items.AddRange(new ToolStripItem[]
			{
				this.mToolStripMenuItemCopy,
				this.mToolStripMenuItemExport,
				this.toolStripMenuItem4,
				this.mToolStripMenuItemImportToAdditionalDb,
				this.toolStripMenuItem2
			});
			this.mContextMenuStripMain.Name = IG.A(66002);
			this.mContextMenuStripMain.Size = new Size(204, 106);
			this.mContextMenuStripMain.Opening += new CancelEventHandler(this.mContextMenuStripMain_Opening);
			//
			// mToolStripMenuItemCopy
			//
			this.mToolStripMenuItemCopy.Name = IG.A(4749);
			this.mToolStripMenuItemCopy.Size = new Size(203, 24);
			this.mToolStripMenuItemCopy.Text = IG.A(46918);
			this.mToolStripMenuItemCopy.Click += new EventHandler(this.mToolStripMenuItemCopy_Click);
			//
			// mToolStripMenuItemExport
			//
			this.mToolStripMenuItemExport.Name = IG.A(66041);
			this.mToolStripMenuItemExport.Size = new Size(203, 24);
			this.mToolStripMenuItemExport.Text = IG.A(3039);
			this.mToolStripMenuItemExport.Click += new EventHandler(this.mToolStripMenuItemExport_Click);
			//
			// toolStripMenuItem4
			//
			this.toolStripMenuItem4.Name = IG.A(4950);
			this.toolStripMenuItem4.Size = new Size(200, 6);
			//
			// mToolStripMenuItemImportToAdditionalDb
			//
			this.mToolStripMenuItemImportToAdditionalDb.Name = IG.A(98413);
			this.mToolStripMenuItemImportToAdditionalDb.Size = new Size(203, 24);
			this.mToolStripMenuItemImportToAdditionalDb.Text = IG.A(98466);
			this.mToolStripMenuItemImportToAdditionalDb.Click += new EventHandler(this.mToolStripMenuItemImportToAdditionalDb_Click);
			//
			// toolStripMenuItem2
			//
			this.toolStripMenuItem2.Name = IG.A(98489);
			this.toolStripMenuItem2.Size = new Size(203, 24);
			this.toolStripMenuItem2.Text = IG.A(98554);
			//
			// mListViewImageList
			//
			this.mListViewImageList.ImageStream = (ImageListStreamer)resources.GetObject(IG.A(66100));
			this.mListViewImageList.TransparentColor = Color.Transparent;
			this.mListViewImageList.Images.SetKeyName(0, IG.A(46122));
			this.mListViewImageList.Images.SetKeyName(1, IG.A(66149));
			this.mListViewImageList.Images.SetKeyName(2, IG.A(66166));
			this.mListViewImageList.Images.SetKeyName(3, IG.A(46177));
			this.mListViewImageList.Images.SetKeyName(4, IG.A(46196));
			this.mListViewImageList.Images.SetKeyName(5, IG.A(46154));
			this.mListViewImageList.Images.SetKeyName(6, IG.A(66191));
			this.mListViewImageList.Images.SetKeyName(7, IG.A(66222));
			this.mListViewImageList.Images.SetKeyName(8, IG.A(66239));
			this.mListViewImageList.Images.SetKeyName(9, IG.A(66262));
			this.mListViewImageList.Images.SetKeyName(10, IG.A(66287));
			this.mListViewImageList.Images.SetKeyName(11, IG.A(66310));
			this.mListViewImageList.Images.SetKeyName(12, IG.A(66331));
			this.mListViewImageList.Images.SetKeyName(13, IG.A(66358));
			this.mListViewImageList.Images.SetKeyName(14, IG.A(66383));
			this.mListViewImageList.Images.SetKeyName(15, IG.A(66408));
			this.mListViewImageList.Images.SetKeyName(16, IG.A(66441));
			this.mListViewImageList.Images.SetKeyName(17, IG.A(66460));
			//
			// mListView
			//
			this.mListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mListView.BorderStyle = BorderStyle.None;
			this.mListView.Columns.AddRange(new ColumnHeader[]
			{
				this.mColumnHeaderTimestamp,
				this.mColumnHeaderType,
				this.mColumnHeaderSender,
				this.mColumnHeaderGroup,
				this.mColumnHeaderMessage
			});
			this.mListView.ContextMenuStrip = this.mContextMenuStripMain;
			this.mListView.FullRowSelect = true;
			this.mListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.mListView.HideSelection = false;
			this.mListView.Location = new Point(0, 0);
			this.mListView.Margin = new Padding(0);
			this.mListView.Name = IG.A(66487);
			this.mListView.ShowItemToolTips = true;
			this.mListView.Size = new Size(799, 385);
			this.mListView.SmallImageList = this.mListViewImageList;
			this.mListView.TabIndex = 0;
			this.mListView.UseCompatibleStateImageBehavior = false;
			this.mListView.View = View.Details;
			this.mListView.SelectedIndexChanged += new EventHandler(this.mListView_SelectedIndexChanged);
			this.mListView.KeyDown += new KeyEventHandler(this.mListView_KeyDown);
			this.mListView.MouseEnter += new EventHandler(this.mListView_MouseEnter);
			//
			// mColumnHeaderTimestamp
			//
			this.mColumnHeaderTimestamp.Text = IG.A(94369);
			this.mColumnHeaderTimestamp.Width = 120;
			//
			// mColumnHeaderType
			//
			this.mColumnHeaderType.Text = IG.A(55589);
			this.mColumnHeaderType.Width = 70;
			//
			// mColumnHeaderSender
			//
			this.mColumnHeaderSender.Text = IG.A(57053);
			this.mColumnHeaderSender.Width = 100;
			//
			// mColumnHeaderGroup
			//
			this.mColumnHeaderGroup.Text = IG.A(51667);
			//
			// mColumnHeaderMessage
			//
			this.mColumnHeaderMessage.Text = IG.A(2953);
			this.mColumnHeaderMessage.Width = 400;
			//
			// MF
			//
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.mListView);
			this.Controls.Add(this.mPanelNavigation);
			this.Controls.Add(this.mPanelDetails);
			this.Margin = new Padding(0);
			this.Name = IG.A(98591);
			this.Size = new Size(800, 615);
			this.mPanelDetails.ResumeLayout(false);
			this.mPanelDetails.PerformLayout();
			this.mPanelNavigation.ResumeLayout(false);
			this.mPanelNavigation.PerformLayout();
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			((ISupportInitialize)this.mPictureBoxLoading).EndInit();
			this.mContextMenuStripMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
