/*
 * A user control that shows message statistics grouped by a chosen time unit and saves them to a
 * file. Pressing the clear button starts a background thread that asks the server for statistics
 * using the current grouping in `_type`. The results are marshalled back to the UI thread through
 * `Invoke` into `MessagesLoaded`, which fills the list. The loading icon and the buttons are
 * switched off while a load runs and switched back on when it ends. The copy button writes the
 * list's headers and rows to a file the user picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace MessageServer
{
  public class MessageStatisticsControl : UserControl
  {
    private MessageServer getareMessageSvr;
    private frmMessageServerMain svrMain;
    private AttributesGrid theMsgSvrSetupGrid;
    private string strMessagesFile;
    private string strMessageLogFile;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    
    private System.ComponentModel.IContainer components;
    private ComboBox cboOrderBy;
    private Button clearButton;
    private Button copyButton;
    private ColumnHeader columnHeader1;
    private ColumnHeader columnHeader2;
    private ColumnHeader columnHeader3;
    private PictureBox pbLoading;
    private ColumnHeader columnHeader4;
    private ListViewEx lvMessages;
    private Panel statePanel;
    /// <summary>
    /// Grouping sent to the server on each load; the combo box's handler keeps it in step with the
    /// selected index.
    /// </summary>
    private MessageServer.OrderBy _type = MessageServer.OrderBy.Day;
    /// <summary>
    /// The designer and `init` must run before `SelectedIndex` is set, since setting it fires
    /// `cboOrderBy_SelectedIndexChanged`. Index 1 maps to `Day`, which matches the field's starting
    /// value.
    /// </summary>
    public MessageStatisticsControl(
      MessageServer getMessageSvr, 
      frmMessageServerMain frmSvrMain, 
      AttributesGrid theSetupGrid, 
      string strMsgSvrMsgsFile, 
      string strMsgSvrMsgLogFile)
    {
      getareMessageSvr = getMessageSvr;
      svrMain = frmSvrMain;
      theMsgSvrSetupGrid = theSetupGrid;
      strMessagesFile = strMsgSvrMsgsFile;
      strMessageLogFile = strMsgSvrMsgLogFile;
      InitializeComponent();
      init();
      pbLoading.Visible = false;
      pbLoading.Enabled = false;
      cboOrderBy.SelectedIndex = 1;
    }
    /// <summary>
    /// Disables both buttons and shows the loading icon before the worker starts. `MessagesLoaded`
    /// turns the buttons back on, so a second load cannot start while one is running.
    /// </summary>
    public void LoadMessages()
    {
      pbLoading.Visible = true;
      pbLoading.Enabled = true;
      clearButton.Enabled = false;
      copyButton.Enabled = false;
      Thread workerThread = new Thread(new ThreadStart(LoadMessagesWorker));
      workerThread.IsBackground = true;
      workerThread.Start();
    }

    /// <summary>
    /// Runs on the worker thread. Any exception from `GetStatistics` leaves the result null.
    /// `MessagesLoaded` then skips the list update but still restores the buttons.
    /// </summary>
    private void LoadMessagesWorker()
    {
      ArrayList theMessages = null;
      try
      {
        theMessages = getareMessageSvr.GetStatistics(strMessagesFile, strMessageLogFile, _type);
      }
      catch (Exception)
      {
        // A failed read is passed on as a null result so the buttons are re-enabled.
      }
      try
      {
        // `Invoke` blocks the worker until `MessagesLoaded` has finished on the UI thread.
        Invoke(new MessageCompletedDelegate(MessagesLoaded), new object[] { theMessages });
      }
      catch (ObjectDisposedException)
      {
        // The control was disposed during the load; there is nothing left to update.
      }
      catch (InvalidOperationException)
      {
        // The control's handle is gone; there is nothing left to update.
      }
    }

    /// <summary>
    /// Handles three result shapes. A list holding only a setup-grid info object is copied into the
    /// setup grid, and the list view is left as it was. A null result changes only the buttons and
    /// icon. Any other list must contain only `ListViewItem`s, which replace the current rows.
    /// </summary>
    public void MessagesLoaded(ArrayList theMessages)
    {
      if ((theMessages != null && theMessages.Count == 1) && (theMessages[0].GetType() == typeof(AttributesGrid.MessageServerSetupGridInfo)))
      {
        theMsgSvrSetupGrid.CopyOther(((AttributesGrid.MessageServerSetupGridInfo)theMessages[0]));
      }
      else if (theMessages != null)
        {
          lvMessages.BeginUpdate();
          lvMessages.Items.Clear();
          // Retitles the first column to match the grouping in use when the rows arrive. An
          // `OrderBy` value with no case keeps the previous title.
          MessageServer.OrderBy orderBy = this._type;
          switch (orderBy)
          {
            case MessageServer.OrderBy.Hour:
              lvMessages.Columns[0].Text = StringTable.Get(94419);
              break;
            case MessageServer.OrderBy.Day:
              lvMessages.Columns[0].Text = StringTable.Get(94428);
              break;
            case MessageServer.OrderBy.Week:
              lvMessages.Columns[0].Text = StringTable.Get(94439);
              break;
            case MessageServer.OrderBy.Month:
              lvMessages.Columns[0].Text = StringTable.Get(94448);
              break;
            case MessageServer.OrderBy.Quarter:
               lvMessages.Columns[0].Text = StringTable.Get(94457);
               break;
            case MessageServer.OrderBy.Year:
               lvMessages.Columns[0].Text = StringTable.Get(94488);
               break;
          }
          foreach (ListViewItem item in theMessages)
          {
            ListViewItem lastItem = lvMessages.Items.Add(item);
          }
          // The last row is the one the code treats as the total and shows in bold. For example,
          // with rows for three hours plus one total row, the fourth row is bolded.
          if (lvMessages.Items.Count > 0)
          {
            ListViewItem totalItem = lvMessages.Items[lvMessages.Items.Count - 1];
            totalItem.Font = new Font(totalItem.Font, FontStyle.Bold);
          }
          lvMessages.EndUpdate();
        }
      // Reached on every path, including null and setup-info results, so the UI never stays in the
      // loading state.
      pbLoading.Visible = false;
      pbLoading.Enabled = false;
      clearButton.Enabled = true;
      copyButton.Enabled = true;
    }
    /// <summary>
    /// Sizes the columns to fit typical content, then empties the list again. It adds one sample
    /// row per abbreviated day name, with consecutive dates in the short date pattern and sample
    /// sub-item texts. It auto-sizes each column, adds 10 pixels to each width, then clears the
    /// rows. A column auto-sized to 85 pixels ends up 95 wide.
    /// </summary>
    private void init()
    {
      ListViewItem item;
      CultureInfo culture = new CultureInfo(StringTable.Get(7454));
      DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;
      DateTime time = new DateTime(2009, 12, 31);
      TimeSpan interval = new TimeSpan(1, 0, 0, 0);
      foreach (string ss in dtfi.AbbreviatedDayNames)
      {
        item = new ListViewItem(time.ToString(dtfi.ShortDatePattern, culture));
        ListViewItem.ListViewSubItem typeSub = item.SubItems.Add(StringTable.Get(94519));
        ListViewItem.ListViewSubItem ackSub = item.SubItems.Add(StringTable.Get(94546));
        ListViewItem.ListViewSubItem recvSub = item.SubItems.Add(StringTable.Get(94577));
        ListViewItem lastItem = lvMessages.Items.Add(item);
        time = time.Add(interval);
      }
      lvMessages.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
      lvMessages.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
      lvMessages.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
      lvMessages.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
      ColumnHeader column0 = lvMessages.Columns[0];
      column0.Width = column0.Width + 10;
      ColumnHeader column1 = lvMessages.Columns[1];
      column1.Width = column1.Width + 10;
      ColumnHeader column2 = lvMessages.Columns[2];
      column2.Width = column2.Width + 10;
      ColumnHeader column3 = lvMessages.Columns[3];
      column3.Width = column3.Width + 10;
      // Clearing removes only the sample rows; the column widths they produced are kept.
      lvMessages.Items.Clear();
    }

    /// <summary>
    /// Focusing the list when the mouse enters it lets the wheel scroll it without a click first.
    /// </summary>
    private void lvMessages_MouseEnter(object sender, EventArgs e)
    {
      bool focused = lvMessages.Focus();
    }

    private void statePanel_Paint(object sender, PaintEventArgs e)
    {
      Rectangle rect = new Rectangle(0, 0, statePanel.Width, statePanel.Height);
      LinearGradientBrush brush = new LinearGradientBrush(rect, Color.White, SystemColors.Control, LinearGradientMode.Vertical);
      e.Graphics.FillRectangle(brush, rect);
    }

    private void clearButton_Click(object sender, EventArgs e)
    {
      this.LoadMessages();
    }

    /// <summary>
    /// Index 1 and any unlisted index, including -1 when nothing is selected, fall to the `Day`
    /// default. The new grouping takes effect on the next load, not immediately.
    /// </summary>
    private void cboOrderBy_SelectedIndexChanged(object sender, EventArgs e)
    {
      switch (cboOrderBy.SelectedIndex)
      {
        case 0:
          _type = MessageServer.OrderBy.Hour;
          return;
        case 2:
          _type = MessageServer.OrderBy.Week;
          return;
        case 3:
          _type = MessageServer.OrderBy.Month;
          return;
        case 4:
          _type = MessageServer.OrderBy.Quarter;
          return;
        case 5:
          _type = MessageServer.OrderBy.Year;
          return;
        default:
          _type = MessageServer.OrderBy.Day;
          return;
      }
    }

    /// <summary>
    /// Any exception while saving shows a warning that ends with the chosen file name. Nothing is
    /// rethrown.
    /// </summary>
    private void copyButton_Click(object sender, EventArgs e)
    {
      FileSaveDialog dialog = new FileSaveDialog();
      dialog.Filter = Translation.Get(StringTable.Get(64667));
      dialog.Title = Translation.Get(StringTable.Get(94720));
      dialog.FileName = Translation.Get(StringTable.Get(94805));
      if (dialog.ShowDialog(this.FindForm()) == DialogResult.OK)
      {
        try
        {
          this.SaveToFile(dialog.FileName);
        }
        catch (Exception)
        {
          DialogResult result = MessageBox.Show(string.Concat(StringTable.Get(2804), dialog.FileName), svrMain.AppInfo.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
      }
    }

    /// <summary>
    /// An empty list writes nothing and creates no file. Otherwise it overwrites the file as UTF-8
    /// with a byte-order mark. The header line comes first, then one line per row, and each line
    /// ends with the 21881 string. Each header is wrapped in the 21870 string, with any occurrences
    /// of that string inside it replaced by the 21873 string. Headers after the first are preceded
    /// by the 21878 string.
    /// </summary>
    private void SaveToFile(string fileName)
    {
      if (lvMessages.Items.Count >= 1)
      {
        using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
        {
          foreach (ColumnHeader column in lvMessages.Columns)
          {
            if (column.Index != 0)
            {
              writer.Write(StringTable.Get(21878));
            }
            writer.Write(string.Concat(StringTable.Get(21870), column.Text.Replace(StringTable.Get(21870), StringTable.Get(21873)), StringTable.Get(21870)));
          }
          writer.Write(StringTable.Get(21881));
          foreach (ListViewItem row in lvMessages.Items)
          {
            writer.Write(string.Concat(StringTable.Get(21870), row.Text, StringTable.Get(21870)));
            foreach (ListViewItem.ListViewSubItem subItem in row.SubItems)
            {
              // A row's first sub-item holds the same text as the row itself, which was already
              // written just above, so it is not written again.
              if (subItem.Text != row.Text)
              {
                // Each remaining cell is opened with the 94906 string and closed with the 21870
                // string. Its inner occurrences of 21870 are replaced, the same as for the
                // headers.
                writer.Write(string.Concat(StringTable.Get(94906), subItem.Text.Replace(StringTable.Get(21870), StringTable.Get(21873)), StringTable.Get(21870)));
              }
            }
            writer.Write(StringTable.Get(21881));
          }
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The copy button starts disabled and is enabled only once a load completes. `columnHeader4`
    /// is added first, so it is `Columns[0]`. Its starting title is the same string the `Day` case
    /// sets.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageStatisticsControl));
      this.statePanel = new Panel();
      this.copyButton = new Button();
      this.clearButton = new Button();
      this.cboOrderBy = new ComboBox();
      this.pbLoading = new PictureBox();
      this.lvMessages = new ListViewEx();
      this.columnHeader4 = new ColumnHeader();
      this.columnHeader3 = new ColumnHeader();
      this.columnHeader2 = new ColumnHeader();
      this.columnHeader1 = new ColumnHeader();
      this.statePanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pbLoading)).BeginInit();
      this.SuspendLayout();
      // 
      // statePanel
      // 
      this.statePanel.BackColor = SystemColors.Control;
      this.statePanel.Controls.Add(this.copyButton);
      this.statePanel.Controls.Add(this.clearButton);
      this.statePanel.Controls.Add(this.cboOrderBy);
      this.statePanel.Controls.Add(this.pbLoading);
      this.statePanel.Dock = DockStyle.Bottom;
      this.statePanel.Location = new Point(0, 475);
      this.statePanel.Name = StringTable.Get(65259);
      this.statePanel.Size = new Size(600, 25);
      this.statePanel.TabIndex = 1;
      this.statePanel.Paint += new PaintEventHandler(this.statePanel_Paint);
      // 
      // copyButton
      // 
      this.copyButton.BackColor = Color.Transparent;
      this.copyButton.Enabled = false;
      this.copyButton.FlatAppearance.BorderSize = 0;
      this.copyButton.FlatAppearance.BorderColor = SystemColors.Control;
      this.copyButton.FlatStyle = FlatStyle.Flat;
      this.copyButton.Location = new Point(235, 2);
      this.copyButton.Name = StringTable.Get(94911);
      this.copyButton.Size = new Size(78, 23);
      this.copyButton.TabIndex = 15;
      this.copyButton.Text = StringTable.Get(94948);
      this.copyButton.UseVisualStyleBackColor = false;
      this.copyButton.Click += new EventHandler(this.copyButton_Click);
      // 
      // clearButton
      // 
      this.clearButton.BackColor = Color.Transparent;
      this.clearButton.FlatAppearance.BorderSize = 0;
      this.clearButton.FlatAppearance.BorderColor = SystemColors.Control;
      this.clearButton.FlatStyle = FlatStyle.Flat;
      this.clearButton.Location = new Point(151, 2);
      this.clearButton.Name = StringTable.Get(94977);
      this.clearButton.Size = new Size(78, 23);
      this.clearButton.TabIndex = 14;
      this.clearButton.Text = StringTable.Get(95014);
      this.clearButton.UseVisualStyleBackColor = false;
      this.clearButton.Click += new EventHandler(this.clearButton_Click);
      // 
      // cboOrderBy
      // 
      this.cboOrderBy.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cboOrderBy.FormattingEnabled = true;
      this.cboOrderBy.Items.AddRange(new object[] {
        StringTable.Get(95041),
        StringTable.Get(95070),
        StringTable.Get(95101),
        StringTable.Get(95130),
        StringTable.Get(95157),
        StringTable.Get(95192)});
      this.cboOrderBy.Location = new Point(24, 2);
      this.cboOrderBy.Name = StringTable.Get(95221);
      this.cboOrderBy.Size = new Size(121, 21);
      this.cboOrderBy.TabIndex = 13;
      this.cboOrderBy.SelectedIndexChanged += new EventHandler(cboOrderBy_SelectedIndexChanged);
      // 
      // pbLoading
      // 
      this.pbLoading.BackColor = Color.Transparent;
      this.pbLoading.Image = ((Image)(resources.GetObject(StringTable.Get(65920))));
      this.pbLoading.Location = new Point(2, 4);
      this.pbLoading.Name = StringTable.Get(65967);
      this.pbLoading.Size = new Size(16, 16);
      this.pbLoading.TabIndex = 1;
      this.pbLoading.TabStop = false;
      // 
      // lvMessages
      // 
      this.lvMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.lvMessages.Columns.AddRange(new ColumnHeader[] {
        this.columnHeader4,
        this.columnHeader3,
        this.columnHeader2,
        this.columnHeader1});
      this.lvMessages.FullRowSelect = true;
      this.lvMessages.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.lvMessages.HideSelection = false;
      this.lvMessages.Location = new Point(0, 0);
      this.lvMessages.Margin = new Padding(0);
      this.lvMessages.Name = StringTable.Get(66487);
      this.lvMessages.ShowItemToolTips = true;
      this.lvMessages.Size = new Size(600, 475);
      this.lvMessages.TabIndex = 2;
      this.lvMessages.UseCompatibleStateImageBehavior = false;
      this.lvMessages.View = View.Details;
      this.lvMessages.MouseEnter += new EventHandler(this.lvMessages_MouseEnter);
      // 
      // columnHeader4
      // 
      this.columnHeader4.Text = StringTable.Get(94428);
      this.columnHeader4.Width = 120;
      // 
      // columnHeader3
      // 
      this.columnHeader3.Text = StringTable.Get(95258);
      this.columnHeader3.Width = 70;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = StringTable.Get(95285);
      this.columnHeader2.Width = 100;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = StringTable.Get(95316);
      this.columnHeader1.Width = 400;
      // 
      // MessageStatisticsControl
      // 
      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.lvMessages);
      this.Controls.Add(this.statePanel);
      this.Margin = new Padding(0);
      this.Name = StringTable.Get(95351);
      this.Size = new Size(600, 500);
      this.statePanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pbLoading)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
