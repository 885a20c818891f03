/*
 * Lets the user edit C# or Visual Basic source in a line-numbered editor, compile it in memory,
 * and see the errors and warnings in a list below a movable splitter. The compiler always gets the
 * assembly found beside the running executable. Its other references are either the list set
 * through Externes or, when the script has them, marker lines inside the script, which replace
 * that list. Selecting a listed diagnostic moves the editor to its line and column. Window
 * position, size, splitter distance and maximized state are written to a current-user registry key
 * on closing and read back on load, with any registry error ignored.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace A
{
	public class WB : Form
	{
		/// <summary>
		/// Any value other than VisualBasic compiles as C#, so this default picks the C# provider.
		/// </summary>
		private ScriptLanguage language = ScriptLanguage.CSharp;
		private IContainer components;
		private ColumnHeader columnIcon;
		private ImageList imageList;
		private Button buttonCompile;
		private Button buttonOk;
		private ColumnHeader columnLine;
		private ColumnHeader columnMessage;
		private ListView listViewErrors;
		private SplitContainer splitContainer;
		private Weldador.LineNumberControl editor;
		private MenuStrip menuStrip;
		private ToolStripMenuItem fileMenu;
		private ToolStripMenuItem saveMenuItem;
		private ToolStripSeparator fileSeparator;
		private ToolStripMenuItem closeMenuItem;
		private ToolStripMenuItem editMenu;
		private ToolStripMenuItem copyMenuItem;
		private ToolStripMenuItem cutMenuItem;
		private ToolStripMenuItem pasteMenuItem;
		private ToolStripMenuItem helpMenu;
		private ToolStripMenuItem insertExampleMenuItem;
		private ToolStripMenuItem deleteMenuItem;
		private ToolStripSeparator editSeparator2;
		private ToolStripMenuItem selectAllMenuItem;
		private ToolStripMenuItem openMenuItem;
		private ToolStripMenuItem undoMenuItem;
		private ToolStripMenuItem redoMenuItem;
		private ToolStripSeparator editSeparator1;
		/// <summary>
		/// Default references, used only when the script declares none of its own; empty means no
		/// extra references.
		/// </summary>
		private string[] references = new string[0];
		private string interfaceAssembly = "";
		private string exampleScript = "";
		private string directory = "";
		/// <summary>
		/// Starts equal to the designer's splitter distance, so a first close with no resize and no
		/// saved value stores 435.
		/// </summary>
		private int splitterDistance = 435;

		public WB() : base()
		{
			InitializeComponent();
			// The fixed assembly reference is a file beside the executing assembly, and Compile
			// always adds it.
			interfaceAssembly = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			interfaceAssembly = Path.Combine(interfaceAssembly, IG.A(47236));
		}

		public string Script
		{
			get
			{
				return editor.Text;
			}
			set
			{
				editor.Text = value;
			}
		}

		public string ExampleScript
		{
			get
			{
				return exampleScript;
			}
			set
			{
				exampleScript = value;
			}
		}

		/// <summary>
		/// Sets the fallback reference list that GetReferences returns when the script names no
		/// references.
		/// </summary>
		public string[] Externes
		{
			set
			{
				this.references = value;
			}
		}

		public ScriptLanguage Language
		{
			set
			{
				language = value;
			}
		}

		public string SourceDir
		{
			set
			{
				directory = value;
			}
		}

		private void buttonCompile_Click(object sender, EventArgs e)
		{
			CompilerResults er;
			ListViewItem lvi;
			int no_erreurs = 0;

			// Compiles the current editor text with the fixed assembly and the chosen language,
			// then rebuilds the list from scratch.
			er = this.Compile(editor.Text, interfaceAssembly, language);

			if (er.Errors.Count == 0)
			{
				listViewErrors.Items.Clear();
				// A success row has no Tag, so selecting it does not move the editor; image 1
				// marks it.
				lvi = new ListViewItem("");
				lvi.ImageIndex = 1;

				ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add("");
				ListViewItem.ListViewSubItem lvsi2 = lvi.SubItems.Add(IG.A(45370));

				ListViewItem li = this.listViewErrors.Items.Add(lvi);
			}
			else
			{
				this.listViewErrors.Items.Clear();
				foreach (CompilerError ce in er.Errors)
				{
					if (ce.IsWarning)
					{
						// Despite its name, this counts warnings; errors are everything else in
						// the collection.
						no_erreurs++;
					}

					lvi = new ListViewItem("");
					// Image 2 marks a warning and image 3 an error, matching the image list's
					// indices.
					lvi.ImageIndex = ce.IsWarning ? 2 : 3;
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add(ce.Line.ToString());
					ListViewItem.ListViewSubItem lvsi2 = lvi.SubItems.Add(ce.ErrorText);
					// The CompilerError kept in Tag lets the selection handler jump to its line
					// and column.
					lvi.Tag = ce;
					ListViewItem li = listViewErrors.Items.Add(lvi);
				}

				// When every diagnostic is a warning the build still produced an assembly, so a
				// summary row goes on top; for example 3 warnings and 0 errors give 3 rows plus
				// one inserted at index 0.
				if (no_erreurs == er.Errors.Count)
				{
					lvi = new ListViewItem("");
					lvi.ImageIndex = 1;

					// Output a note about the number of warnings (instead of an error icon).
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add("");

					ListViewItem.ListViewSubItem lvsi2 = lvi.SubItems.Add(string.Format(IG.A(45447), no_erreurs));

					this.listViewErrors.Items.Insert(0, lvi);
				}
			}
			// Column 2 holds the message text and is resized after each rebuild.
			this.listViewErrors.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
		}

		public CompilerResults Compile(string source, string assemblyPath, ScriptLanguage scriptLanguage)
		{
			CodeDomProvider objCodeCompiler = null;
			CompilerResults results;
			CompilerParameters parameters;
			// Reference names are first looked up in the directory of the running executable.
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			if (scriptLanguage == ScriptLanguage.VisualBasic)
			{
				objCodeCompiler = new VBCodeProvider();
			}
			else
			{
				objCodeCompiler = new CSharpCodeProvider();
			}
			parameters = new CompilerParameters();

			parameters.GenerateExecutable = false;
			// The result is a DLL held in memory, so nothing is written to disk for a check
			// compile.
			parameters.GenerateInMemory = true;
			parameters.TreatWarningsAsErrors = false;

			parameters.WarningLevel = 4;

			// A null or empty assemblyPath adds no fixed reference.
			if (assemblyPath != null)
			{
				if (assemblyPath.Length != 0)
				{
					parameters.ReferencedAssemblies.Add(assemblyPath);
				}
			}

			foreach (string a in this.GetReferences(source, scriptLanguage, this.references))
			{
				// A name matching a file beside the executable becomes a full path; otherwise the
				// bare name is passed on for the compiler to resolve.
				if (File.Exists(Path.Combine(path, a)))
				{
					parameters.ReferencedAssemblies.Add(Path.Combine(path, a));
				}
				else
				{
					parameters.ReferencedAssemblies.Add(a);
				}
			}

			results = objCodeCompiler.CompileAssemblyFromSource(parameters, new string[] { source });

			return results;
		}

		/// <summary>
		/// Returns the references declared in the source, or defaultReferences when there are none
		/// or scanning fails; declared references replace the defaults instead of adding to them.
		/// </summary>
		public string[] GetReferences(string source, ScriptLanguage scriptLanguage, string[] defaultReferences)
		{
			string[] aStr = defaultReferences;
			string[] astr1;

			ArrayList al = new ArrayList();

			try
			{
				// Lines split on CR and LF with empty entries dropped, so CRLF and LF sources both
				// give one entry per line.
				astr1 = source.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (string s in astr1)
				{
					bool found;

					if (scriptLanguage == ScriptLanguage.VisualBasic)
					{
						// The prefix test runs on the untrimmed line, so a line with leading
						// whitespace is not treated as a reference line.
						found = s.StartsWith(IG.A(36933));
					}
					else
					{
						found = s.StartsWith(IG.A(45526));
					}

					if (found)
					{
						if (s.Contains(IG.A(45531)))
						{
							// The reference name starts 12 characters after the start of the
							// marker; the remainder of the line is trimmed and kept whole.
							int ptstart = (s.IndexOf(IG.A(45531)) + 12);
							al.Add(s.Substring(ptstart).Trim());
						}
					}
				}

				if (al.Count > 0)
				{
					aStr = (string[])al.ToArray(typeof(string));
				}
			}
			catch
			{
				// Any exception while scanning falls back to the caller's default list.
				aStr = defaultReferences;
			}

			return aStr;
		}

		private void listViewErrors_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only rows built from a CompilerError carry a Tag; the summary and success rows are
			// skipped.
			if (listViewErrors.SelectedItems.Count > 0)
			{
				if (listViewErrors.SelectedItems[0].Tag != null)
				{
					CompilerError sel = (CompilerError)listViewErrors.SelectedItems[0].Tag;
					editor.SelectLine(sel.Line, sel.Column);
				}
			}
		}

		private void listViewErrors_DoubleClick(object sender, EventArgs e)
		{
			this.listViewErrors.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
		}

		private void WB_ResizeEnd(object sender, EventArgs e)
		{
			// The splitter distance is recorded only while the window is in its normal state.
			if (this.WindowState == FormWindowState.Normal)
			{
				splitterDistance = splitContainer.SplitterDistance;
			}
		}

		private void WB_Load(object sender, EventArgs e)
		{
			// Get geometry preferences
			try
			{
				RegistryKey xKey = Registry.CurrentUser.OpenSubKey(IG.A(45556));

				// A missing key leaves the designer's geometry unchanged.
				if (xKey != null)
				{
					// The location is restored only when both coordinates are stored, so a
					// half-written pair is ignored.
					if (xKey.GetValue(IG.A(45669)) != null)
					{
						if (xKey.GetValue(IG.A(45672)) != null)
						{
							// The values were stored from int properties and come back as boxed
							// ints, so a direct cast reads them.
							this.Location = new Point((int)xKey.GetValue(IG.A(45669)), (int)xKey.GetValue(IG.A(45672)));
						}
					}

					if (xKey.GetValue(IG.A(45675)) != null)
					{
						this.Width = (int)xKey.GetValue(IG.A(45675));
					}
					if (xKey.GetValue(IG.A(45686)) != null)
					{
						this.Height = (int)xKey.GetValue(IG.A(45686));
					}
					if (xKey.GetValue(IG.A(45699)) != null)
					{
						splitterDistance = splitContainer.SplitterDistance = (int)xKey.GetValue(IG.A(45699));
					}

					splitContainer.SplitterDistance = (int)xKey.GetValue(IG.A(45699));

					// The maximized flag is kept as one of two strings and compared with the one
					// written for Maximized.
					if ((string)xKey.GetValue(IG.A(45732)) == IG.A(45242))
					{
						this.WindowState = FormWindowState.Maximized;
					}

					xKey.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		private void WB_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// CreateSubKey opens the key if it exists or creates it, so a first close also
				// saves.
				RegistryKey xKey = Registry.CurrentUser.CreateSubKey(IG.A(45556));

				if (this.WindowState == FormWindowState.Normal)
				{
					xKey.SetValue(IG.A(45669), this.Location.X);
					xKey.SetValue(IG.A(45672), this.Location.Y);
					xKey.SetValue(IG.A(45675), this.Width);

					xKey.SetValue(IG.A(45686), this.Height);
				}
				else
				{
					// When maximized or minimized, RestoreBounds gives the normal-window geometry,
					// so the next load does not restore a maximized size as a normal one.
					xKey.SetValue(IG.A(45669), this.RestoreBounds.Location.X);
					xKey.SetValue(IG.A(45672), this.RestoreBounds.Location.Y);
					xKey.SetValue(IG.A(45675), this.RestoreBounds.Width);
					xKey.SetValue(IG.A(45686), this.RestoreBounds.Height);
				}

				xKey.SetValue(IG.A(45699), splitterDistance);
				// The state is saved apart from the bounds, so on load the normal bounds are set
				// first and the window is then maximized.
				xKey.SetValue(IG.A(45732), this.WindowState == FormWindowState.Maximized ? IG.A(45242) : IG.A(21908));
			}
			catch (Exception)
			{
			}
		}

		private void insertExampleMenuItem_Click(object sender, EventArgs e)
		{
			// Replace the script with the example
			editor.TextBox.SelectAll();
			// The whole text is replaced through the selection, then Select(0, 0) puts the caret
			// at the start with nothing selected.
			editor.TextBox.SelectedText = exampleScript;
			editor.TextBox.Select(0, 0);
		}

		private void copyMenuItem_Click(object sender, EventArgs e)
		{
			// Copy
			editor.TextBox.Copy();
		}

		private void cutMenuItem_Click(object sender, EventArgs e)
		{
			// Cut
			editor.TextBox.Cut();
		}

		private void pasteMenuItem_Click(object sender, EventArgs e)
		{
			// Paste
			if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text, true))
			{
				editor.TextBox.SelectedText = Clipboard.GetText();
			}
		}

		private void deleteMenuItem_Click(object sender, EventArgs e)
		{
			// Delete
			editor.TextBox.SelectedText = "";
		}

		private void selectAllMenuItem_Click(object sender, EventArgs e)
		{
			// Select all.
			editor.TextBox.SelectAll();
		}

		/// <summary>
		/// Enabled states are worked out again each time the menu opens, from the current undo,
		/// redo, selection and clipboard state.
		/// </summary>
		private void editMenu_DropDownOpening(object sender, EventArgs e)
		{
			// Enable the edit commands that apply
			undoMenuItem.Enabled = editor.TextBox.CanUndo;
			redoMenuItem.Enabled = editor.TextBox.CanRedo;
			copyMenuItem.Enabled = editor.TextBox.SelectedText != "";
			cutMenuItem.Enabled = editor.TextBox.SelectedText != "";
			deleteMenuItem.Enabled = editor.TextBox.SelectedText != "";
			pasteMenuItem.Enabled = Clipboard.GetDataObject().GetDataPresent(DataFormats.Text, true);
		}

		private void closeMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void saveMenuItem_Click(object sender, EventArgs e)
		{
			// Save the script to a file
			Weldador.SaveFileDialogCore frm = new Weldador.SaveFileDialogCore();
			frm.Title = IG.A(45755);
			frm.Filter = IG.A(45798);
			frm.InitialDirectory = this.directory;

			if (frm.ShowDialog(this.Handle) == DialogResult.OK)
			{
				// The chosen folder is remembered as the start folder for the next open or save
				// dialog.
				this.directory = Path.GetDirectoryName(frm.FileName);
				File.WriteAllText(frm.FileName, this.editor.Text);
			}
		}

		private void openMenuItem_Click(object sender, EventArgs e)
		{
			// Load the script from a file
			Weldador.OpenFileDialogCore frm = new Weldador.OpenFileDialogCore();
			frm.Title = IG.A(45845);
			frm.Filter = IG.A(45892);
			frm.InitialDirectory = this.directory;

			if (frm.ShowDialog(this.Handle) == DialogResult.OK)
			{
				this.directory = Path.GetDirectoryName(frm.FileName);
				editor.TextBox.SelectAll();
				// The file's contents replace the whole editor text the same way as inserting the
				// example.
				editor.TextBox.SelectedText = File.ReadAllText(frm.FileName);
				editor.TextBox.Select(0, 0);
			}
		}

		private void undoMenuItem_Click(object sender, EventArgs e)
		{
			editor.TextBox.Undo();
		}

		private void redoMenuItem_Click(object sender, EventArgs e)
		{
			editor.TextBox.Redo();
		}

		/// <summary>
		/// Frees the designer's component container, which owns the image list, before the base
		/// form is disposed.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WB));
			this.splitContainer = new SplitContainer();
			this.editor = new Weldador.LineNumberControl();
			this.listViewErrors = new ListView();
			this.columnIcon = new ColumnHeader();
			this.columnLine = new ColumnHeader();
			this.columnMessage = new ColumnHeader();
			this.imageList = new ImageList(this.components);
			this.buttonCompile = new Button();
			this.buttonOk = new Button();
			this.menuStrip = new MenuStrip();
			this.fileMenu = new ToolStripMenuItem();
			this.openMenuItem = new ToolStripMenuItem();
			this.saveMenuItem = new ToolStripMenuItem();
			this.fileSeparator = new ToolStripSeparator();
			this.closeMenuItem = new ToolStripMenuItem();
			this.editMenu = new ToolStripMenuItem();
			this.undoMenuItem = new ToolStripMenuItem();
			this.redoMenuItem = new ToolStripMenuItem();
			this.editSeparator1 = new ToolStripSeparator();
			this.cutMenuItem = new ToolStripMenuItem();
			this.copyMenuItem = new ToolStripMenuItem();
			this.pasteMenuItem = new ToolStripMenuItem();
			this.deleteMenuItem = new ToolStripMenuItem();
			this.editSeparator2 = new ToolStripSeparator();
			this.selectAllMenuItem = new ToolStripMenuItem();
			this.helpMenu = new ToolStripMenuItem();
			this.insertExampleMenuItem = new ToolStripMenuItem();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.menuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			this.splitContainer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			this.splitContainer.Location = new Point(0, 28);
			this.splitContainer.Margin = new Padding(4);
			this.splitContainer.Name = IG.A(45941);
			this.splitContainer.Orientation = Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.BackColor = SystemColors.Window;
			this.splitContainer.Panel1.Controls.Add(this.editor);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.listViewErrors);
			this.splitContainer.Panel2.Controls.Add(this.buttonCompile);
			this.splitContainer.Size = new Size(1044, 585);
			this.splitContainer.SplitterDistance = 435;
			this.splitContainer.SplitterWidth = 5;
			this.splitContainer.TabIndex = 0;
			// 
			// editor
			// 
			this.editor.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			this.editor.Location = new Point(0, 0);
			this.editor.Margin = new Padding(5);
			this.editor.Name = IG.A(45970);
			this.editor.Size = new Size(1044, 435);
			this.editor.TabIndex = 0;
			// 
			// listViewErrors
			// 
			this.listViewErrors.Activation = ItemActivation.OneClick;
			this.listViewErrors.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			this.listViewErrors.Columns.AddRange(new ColumnHeader[] {
            this.columnIcon,
            this.columnLine,
            this.columnMessage});
			this.listViewErrors.FullRowSelect = true;
			this.listViewErrors.GridLines = true;
			this.listViewErrors.Location = new Point(4, 4);
			this.listViewErrors.Margin = new Padding(4);
			this.listViewErrors.Name = IG.A(46005);
			this.listViewErrors.Size = new Size(915, 136);
			this.listViewErrors.SmallImageList = this.imageList;
			this.listViewErrors.TabIndex = 1;
			this.listViewErrors.UseCompatibleStateImageBehavior = false;
			this.listViewErrors.View = View.Details;
			this.listViewErrors.DoubleClick += new EventHandler(this.listViewErrors_DoubleClick);
			this.listViewErrors.SelectedIndexChanged += new EventHandler(this.listViewErrors_SelectedIndexChanged);
			// 
			// columnIcon
			// 
			this.columnIcon.Text = IG.A(46048);
			this.columnIcon.Width = 20;
			// 
			// columnLine
			// 
			this.columnLine.Text = IG.A(46051);
			this.columnLine.Width = 40;
			// 
			// columnMessage
			// 
			this.columnMessage.Text = IG.A(46060);
			this.columnMessage.Width = 400;
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject(IG.A(46071))));
			this.imageList.TransparentColor = Color.Transparent;
			this.imageList.Images.SetKeyName(0, IG.A(46122));
			this.imageList.Images.SetKeyName(1, IG.A(46141));
			this.imageList.Images.SetKeyName(2, IG.A(46154));
			this.imageList.Images.SetKeyName(3, IG.A(46177));
			this.imageList.Images.SetKeyName(4, IG.A(46196));
			// 
			// buttonCompile
			// 
			this.buttonCompile.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.buttonCompile.Location = new Point(928, 4);
			this.buttonCompile.Margin = new Padding(4);
			this.buttonCompile.Name = IG.A(46213);
			this.buttonCompile.Size = new Size(100, 28);
			this.buttonCompile.TabIndex = 0;
			this.buttonCompile.Text = IG.A(46240);
			this.buttonCompile.UseVisualStyleBackColor = true;
			this.buttonCompile.Click += new EventHandler(this.buttonCompile_Click);
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(931, 625);
			this.buttonOk.Margin = new Padding(4);
			this.buttonOk.Name = IG.A(2968);
			this.buttonOk.Size = new Size(100, 28);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = IG.A(2991);
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// menuStrip
			// 
			this.menuStrip.Items.AddRange(new ToolStripItem[] {
            this.fileMenu,
            this.editMenu,
            this.helpMenu});
			this.menuStrip.Location = new Point(0, 0);
			this.menuStrip.Name = IG.A(46255);
			this.menuStrip.Size = new Size(1044, 28);
			this.menuStrip.TabIndex = 3;
			this.menuStrip.Text = IG.A(46294);
			// 
			// fileMenu
			// 
			this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.openMenuItem,
            this.saveMenuItem,
            this.fileSeparator,
            this.closeMenuItem});
			this.fileMenu.Name = IG.A(46315);
			this.fileMenu.Size = new Size(44, 24);
			this.fileMenu.Text = IG.A(46358);
			// 
			// openMenuItem
			// 
			this.openMenuItem.Name = IG.A(46369);
			this.openMenuItem.Size = new Size(256, 24);
			this.openMenuItem.Text = IG.A(46444);
			this.openMenuItem.Click += new EventHandler(this.openMenuItem_Click);
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Name = IG.A(46493);
			this.saveMenuItem.ShortcutKeyDisplayString = "";
			this.saveMenuItem.Size = new Size(256, 24);
			this.saveMenuItem.Text = IG.A(46540);
			this.saveMenuItem.Click += new EventHandler(this.saveMenuItem_Click);
			// 
			// fileSeparator
			// 
			this.fileSeparator.Name = IG.A(4950);
			this.fileSeparator.Size = new Size(253, 6);
			// 
			// closeMenuItem
			// 
			this.closeMenuItem.Name = IG.A(46585);
			this.closeMenuItem.ShortcutKeyDisplayString = IG.A(46630);
			this.closeMenuItem.Size = new Size(256, 24);
			this.closeMenuItem.Text = IG.A(46643);
			this.closeMenuItem.Click += new EventHandler(this.closeMenuItem_Click);
			// 
			// editMenu
			// 
			this.editMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.undoMenuItem,
            this.redoMenuItem,
            this.editSeparator1,
            this.cutMenuItem,
            this.copyMenuItem,
            this.pasteMenuItem,
            this.deleteMenuItem,
            this.editSeparator2,
            this.selectAllMenuItem});
			this.editMenu.Name = IG.A(46684);
			this.editMenu.Size = new Size(47, 24);
			this.editMenu.Text = IG.A(46727);
			this.editMenu.DropDownOpening += new EventHandler(this.editMenu_DropDownOpening);
			// 
			// undoMenuItem
			// 
			this.undoMenuItem.Name = IG.A(46738);
			this.undoMenuItem.ShortcutKeyDisplayString = IG.A(46781);
			this.undoMenuItem.Size = new Size(192, 24);
			this.undoMenuItem.Text = IG.A(46794);
			this.undoMenuItem.Click += new EventHandler(this.undoMenuItem_Click);
			// 
			// redoMenuItem
			// 
			this.redoMenuItem.Name = IG.A(46805);
			this.redoMenuItem.ShortcutKeyDisplayString = IG.A(46848);
			this.redoMenuItem.Size = new Size(192, 24);
			this.redoMenuItem.Text = IG.A(46861);
			this.redoMenuItem.Click += new EventHandler(this.redoMenuItem_Click);
			// 
			// editSeparator1
			// 
			this.editSeparator1.Name = IG.A(46872);
			this.editSeparator1.Size = new Size(189, 6);
			// 
			// cutMenuItem
			// 
			this.cutMenuItem.Name = IG.A(4688);
			this.cutMenuItem.ShortcutKeyDisplayString = IG.A(4729);
			this.cutMenuItem.Size = new Size(192, 24);
			this.cutMenuItem.Text = IG.A(46909);
			this.cutMenuItem.Click += new EventHandler(this.cutMenuItem_Click);
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Name = IG.A(4749);
			this.copyMenuItem.ShortcutKeyDisplayString = IG.A(4792);
			this.copyMenuItem.Size = new Size(192, 24);
			this.copyMenuItem.Text = IG.A(46918);
			this.copyMenuItem.Click += new EventHandler(this.copyMenuItem_Click);
			// 
			// pasteMenuItem
			// 
			this.pasteMenuItem.Name = IG.A(4814);
			this.pasteMenuItem.ShortcutKeyDisplayString = IG.A(4859);
			this.pasteMenuItem.Size = new Size(192, 24);
			this.pasteMenuItem.Text = IG.A(46929);
			this.pasteMenuItem.Click += new EventHandler(this.pasteMenuItem_Click);
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Name = IG.A(4883);
			this.deleteMenuItem.ShortcutKeyDisplayString = IG.A(4930);
			this.deleteMenuItem.Size = new Size(192, 24);
			this.deleteMenuItem.Text = IG.A(46942);
			this.deleteMenuItem.Click += new EventHandler(this.deleteMenuItem_Click);
			// 
			// editSeparator2
			// 
			this.editSeparator2.Name = IG.A(46957);
			this.editSeparator2.Size = new Size(189, 6);
			// 
			// selectAllMenuItem
			// 
			this.selectAllMenuItem.Name = IG.A(4987);
			this.selectAllMenuItem.ShortcutKeyDisplayString = IG.A(5040);
			this.selectAllMenuItem.Size = new Size(192, 24);
			this.selectAllMenuItem.Text = IG.A(46994);
			this.selectAllMenuItem.Click += new EventHandler(this.selectAllMenuItem_Click);
			// 
			// helpMenu
			// 
			this.helpMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.insertExampleMenuItem});
			this.helpMenu.Name = IG.A(47017);
			this.helpMenu.Size = new Size(73, 24);
			this.helpMenu.Text = IG.A(47066);
			// 
			// insertExampleMenuItem
			// 
			this.insertExampleMenuItem.Name = IG.A(47083);
			this.insertExampleMenuItem.Size = new Size(223, 24);
			this.insertExampleMenuItem.Text = IG.A(47158);
			this.insertExampleMenuItem.Click += new EventHandler(this.insertExampleMenuItem_Click);
			// 
			// WB
			// 
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.ClientSize = new Size(1044, 666);
			this.Controls.Add(this.menuStrip);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.splitContainer);
			this.MainMenuStrip = this.menuStrip;
			this.Margin = new Padding(4);
			this.MinimizeBox = false;
			this.Name = IG.A(47203);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = IG.A(47203);
			this.FormClosing += new FormClosingEventHandler(this.WB_FormClosing);
			this.Load += new EventHandler(this.WB_Load);
			this.ResizeEnd += new EventHandler(this.WB_ResizeEnd);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Chooses the compiler provider in Compile and the reference-line prefix in GetReferences.
		/// </summary>
		public enum ScriptLanguage
		{
			CSharp,
			VisualBasic
		}

	}
}
