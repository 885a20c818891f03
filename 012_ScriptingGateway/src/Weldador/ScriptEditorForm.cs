/*
 * Hosts a script editor window for C# or Visual Basic scripts. The text lives in a
 * LineNumberControl, and the Compile button sends it to CompileScript, which builds an in-memory
 * assembly with CodeDom. That assembly references PluginInterface.dll from the entry assembly's
 * folder, plus any assemblies named on "AddReference" comment lines in the script. Each compiler
 * message becomes a row in the list view, and double-clicking a row moves the caret to that line.
 * Window bounds, splitter distance and maximized state are read from the current user's registry
 * on Load and written back on FormClosing, with the splitterDistance field holding the value
 * between those two events.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using Microsoft.Win32;


namespace Weldador
{
	/// <summary>
	/// Callers configure the form through write-only properties; the settings are read later when
	/// the user compiles, restores the default script or opens a file dialog.
	/// </summary>
	public class ScriptEditorForm : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private ColumnHeader columnHeader3;
		private ImageList logImageList1;
		private Button compileButton;
		private Button closeButton;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView compileErrorsListView;
        private SplitContainer splitContainer;
        private LineNumberControl lineNumberControl;
        private MenuStrip scriptFormMenuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem restoreDefaultScriptToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem importScriptFromFileToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem redoToolStripMenuItem;
        /// <summary>
        /// Fallback references that GetReferenceListFromScript returns when the script has no
        /// AddReference lines; empty until ReferenceList is set.
        /// </summary>
        private string[] referenceList = new string[0];
        /// <summary>
        /// Full path of PluginInterface.dll, built in the constructor and always passed to
        /// CompileScript as its main reference.
        /// </summary>
        private string scriptInterfaceFileName = "";
        /// <summary>
        /// Text that Restore Default Script puts back into the editor.
        /// </summary>
        private string defaultScriptSource = "";
        /// <summary>
        /// Holds only the bare file name of the last import or export, without its folder, and
        /// preselects it in the next dialog.
        /// </summary>
        private string fileName = "";
        /// <summary>
        /// Starts at 435, matching the designer's initial SplitterDistance; it is updated on
        /// ResizeEnd and on Load, and saved on close.
        /// </summary>
        private int splitterDistance = 435;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripSeparator toolStripMenuItem3;

		public ScriptEditorForm()
		{
			InitializeComponent();

            // The entry assembly is the host executable, not necessarily the assembly that
            // contains this form, so the DLL is looked up beside the running program.
            scriptInterfaceFileName = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            scriptInterfaceFileName = System.IO.Path.Combine(scriptInterfaceFileName, "PluginInterface.dll");
		}

        /// <summary>
        /// Reads and writes the editor control's Text directly; the form keeps no separate copy of
        /// the source.
        /// </summary>
        public string ScriptSource
        {
            get
            {
                return lineNumberControl.Text;
            }
            set
            {
                lineNumberControl.Text = value;
            }
        }

        public string DefaultScriptSource
        {
            get
            {
                return defaultScriptSource;
            }
            set
            {
                defaultScriptSource = value;
            }
        }

        public string[] ReferenceList
        {
            set
            {
                referenceList = value;
            }
        }

        public Language ScriptLanguage
        {
            set
            {
                scriptLanguage = value;
            }
        }

        public string DefaultFileName
        {
            set
            {
                fileName = value;
            }
        }

        private Language scriptLanguage;

		/// <summary>
		/// Compiles the editor text with the chosen language, then rebuilds the message list from
		/// scratch on every click.
		/// </summary>
		private void CompileButtonClick(object sender, System.EventArgs e)
		{ 
			// Get the location of the application process.
			String exePath = Assembly.GetExecutingAssembly().Location;

			// Compile the script code (include the current application for reference).
            CompilerResults results = this.CompileScript(lineNumberControl.Text, scriptInterfaceFileName, scriptLanguage);

			// Check the results, create a log entry if we were succesful.
			if (results.Errors.Count == 0)
			{
				// Image index 1 is the "ok.png" entry in logImageList1; the icon and Line columns
				// stay blank for summary rows.
				compileErrorsListView.Items.Clear();
				ListViewItem item = new ListViewItem("");
				item.ImageIndex = 1;
				item.SubItems.Add("");
				item.SubItems.Add("Compilation succeeded without warnings");

				compileErrorsListView.Items.Add(item);
			}
			else
			{
                int warnings = 0;
				compileErrorsListView.Items.Clear();

				foreach (CompilerError myError in results.Errors)
				{
                    if (myError.IsWarning)
                    {
                        warnings++;
                    }

					ListViewItem item = new ListViewItem("");

                    // Warnings use image 2 and errors use image 3. The Tag holds the CompilerError
                    // so that CompileErrorsListViewDoubleClick can find its line and column.
                    item.ImageIndex = (myError.IsWarning) ? 2 : 3;
					item.SubItems.Add(myError.Line.ToString());
					item.SubItems.Add(myError.ErrorText);
                    item.Tag = myError;

					compileErrorsListView.Items.Add(item);
				}

                // compilation succeeded (only with warnings)
                if (warnings == results.Errors.Count)
                {
                    ListViewItem item = new ListViewItem("");
                    item.ImageIndex = 1;
                    item.SubItems.Add("");
                    item.SubItems.Add(string.Format("Compilation succeeded with {0} warnings", warnings));

                    // Inserted at index 0 so the summary sits above the warnings. With 3 warnings
                    // and no errors, the first row reads "Compilation succeeded with 3 warnings";
                    // with any error, the counts differ and no summary appears.
                    compileErrorsListView.Items.Insert(0, item);
                }
			}

            // Resize the last column.
            compileErrorsListView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
		}

        /// <summary>
        /// Picks the CodeDom provider, compiles Source into an in-memory library without debug
        /// information, and returns the results without throwing on compile errors. WarningLevel 4
        /// makes most warnings show up in the results.
        /// </summary>
        public CompilerResults CompileScript(String Source, String Reference, Language scriptLanguage)
        {
            CodeDomProvider codeProvider = null;
            // Used to resolve bare reference names found in the script against the program folder.
            String basePath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            switch (scriptLanguage)
            {
                case Language.VisualBasic:
                    codeProvider = new Microsoft.VisualBasic.VBCodeProvider();
                    break;

                case Language.CSharp:
                // Any Language value other than VisualBasic compiles as C#.
                default:
                    codeProvider = new Microsoft.CSharp.CSharpCodeProvider();
                    break;
            }

            // Setup the compiler parameters.
            CompilerParameters compilerParameters = new CompilerParameters();
            compilerParameters.GenerateExecutable = false;
            compilerParameters.GenerateInMemory = true;
            compilerParameters.IncludeDebugInformation = false;
            compilerParameters.WarningLevel = 4;

            // Add the plugin interface reference.
            if (Reference != null && Reference.Length > 0)
            {
                compilerParameters.ReferencedAssemblies.Add(Reference);
            }

            // Go through the script and find any extra references to include.
            string[] extraRef = GetReferenceListFromScript(Source, scriptLanguage, referenceList);

            foreach (string reference in extraRef)
            {
                // For "// AddReference Helper.dll", if Helper.dll exists beside the executable,
                // its full path is added. Otherwise the name is passed unchanged, and the compiler
                // resolves it, for example "System.Xml.dll".
                if (System.IO.File.Exists(System.IO.Path.Combine(basePath, reference)))
                {
                    compilerParameters.ReferencedAssemblies.Add(System.IO.Path.Combine(basePath, reference));
                }
                else
                {
                    compilerParameters.ReferencedAssemblies.Add(reference);
                }
            }

            // Compile the script code (include the current application for reference).
            CompilerResults results = codeProvider.CompileAssemblyFromSource(compilerParameters, new string[] { Source });

            // Return compiler response.
            return results;
        }

        /// <summary>
        /// Scans the script for comment lines that contain "AddReference" and returns the text
        /// after that word, trimmed. It returns defaultReferenceList when nothing is found or
        /// anything throws, such as a null scriptSource.
        /// </summary>
        public string[] GetReferenceListFromScript(String scriptSource, Language scriptLanguage, string[] defaultReferenceList)
        {
            string[] references = defaultReferenceList;

            try
            {
                // Splitting on both '\r' and '\n' with RemoveEmptyEntries stops CRLF endings from
                // producing blank entries.
                string[] lines = scriptSource.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                ArrayList referenceList = new ArrayList();

                foreach (string line in lines)
                {
                    // The comment marker must be the first characters of the line, so an indented
                    // comment line is not matched. Visual Basic uses an apostrophe and C# uses
                    // "//".
                    bool startsWithComment = (scriptLanguage == Language.VisualBasic) ? (line.StartsWith("'")) : (line.StartsWith("//"));

                    // Check if the line starts with a comment and has the AddReference text in there.
                    if (startsWithComment && line.Contains("AddReference"))
                    {
                        // Skip over the word AddReference.
                        int startOffset = line.IndexOf("AddReference") + "AddReference".Length;

                        // Take the rest and put it in the list.
                        referenceList.Add(line.Substring(startOffset).Trim());
                    }
                }

                // If we've found references, return the list.
                if (referenceList.Count > 0)
                {
                    // ArrayList.ToArray with typeof(string) is needed so the cast to string[]
                    // succeeds.
                    references = (string[])referenceList.ToArray(typeof(string));
                }
            }
            catch
            {
                references = defaultReferenceList;
            }

            return references;
        }

		/// <summary>
		/// Walks all public, non-abstract types in objDLL and creates an instance of every type
		/// that implements the named interface, matched ignoring case. Each match overwrites the
		/// previous one, so the last match is returned, or null if none match. Types that throw
		/// while being inspected are skipped.
		/// </summary>
		private object FindInterface(System.Reflection.Assembly objDLL, string strInterface)
		{
			object objRetVal = null;
			System.Type objType = null, objInterface = null;
			foreach (System.Type objType_loopVariable in objDLL.GetTypes() )
			{
				objType = objType_loopVariable;
				try
				{
					if (objType.IsPublic && (objType.Attributes & System.Reflection.TypeAttributes.Abstract) != System.Reflection.TypeAttributes.Abstract)
					{
						objInterface = objType.GetInterface(strInterface, true);
						if (objInterface != null)
						{
							//found a match so now create it
							objRetVal = this.CreateInstance(objDLL.Location, objType.FullName);
						}
					}
				}
				catch (Exception)
				{
					// unable to get type (ignore this type)
				}
			}
			return objRetVal;
		}

		/// <summary>
		/// Loads the assembly from its path and creates the named class with its default
		/// constructor; any exception makes it return null.
		/// </summary>
		private object CreateInstance(string assemblyPath, string className)
		{
			System.Reflection.Assembly objAssembly = null;
			object retVal = null;

			try
			{
				objAssembly = System.Reflection.Assembly.LoadFrom(assemblyPath);
				retVal = objAssembly.CreateInstance(className);
			}
			catch (Exception)
			{
				return null;
			}

			return retVal;
		}

        /// <summary>
        /// Summary rows carry no Tag, so double-clicking them does nothing; message rows move the
        /// editor to the compiler's reported line and column.
        /// </summary>
        private void CompileErrorsListViewDoubleClick(object sender, EventArgs e)
        {
            if (compileErrorsListView.SelectedItems.Count > 0 && compileErrorsListView.SelectedItems[0].Tag != null)
            {
                CompilerError error = (CompilerError) compileErrorsListView.SelectedItems[0].Tag;

                // Select the given line.
                lineNumberControl.SelectLine(error.Line, error.Column);
            }
        }

        /// <summary>
        /// Keeps the Error column filling the list view's width whenever the list is resized.
        /// </summary>
        private void CompileErrorsListViewSizeChanged(object sender, EventArgs e)
        {
            // Resize the last column.
            compileErrorsListView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        /// <summary>
        /// Only the normal window state is recorded, so a maximized layout does not overwrite the
        /// splitter position saved on close.
        /// </summary>
        private void ScriptEditorForm_ResizeEnd(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
            {
                // Store the splitter position.
                splitterDistance = splitContainer.SplitterDistance;
            }
        }

        /// <summary>
        /// Restores the layout saved by ScriptEditorForm_FormClosing. Position, size and splitter
        /// values are expected as integers, and each missing value is skipped. Any exception, such
        /// as a value of the wrong type, silently abandons the rest of the restore.
        /// </summary>
        private void ScriptEditorForm_Load(object sender, EventArgs e)
        {
            try
            {
                RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Weldador\WeldadorMessageServer\ScriptEditorWindow");

                if (subkey != null)
                {
                    if (subkey.GetValue("X") != null && subkey.GetValue("Y") != null)
                    {
                        this.Location = new Point((int)subkey.GetValue("X"), (int)subkey.GetValue("Y"));
                    }

                    if (subkey.GetValue("Width") != null)
                    {
                        this.Width = (int)subkey.GetValue("Width");
                    }

                    if (subkey.GetValue("Height") != null)
                    {
                        this.Height = (int)subkey.GetValue("Height");
                    }

                    if (subkey.GetValue("SplitterDistance") != null)
                    {
                        splitterDistance = splitContainer.SplitterDistance = (int)subkey.GetValue("SplitterDistance");
                    }
                   
                    splitContainer.SplitterDistance = (int)subkey.GetValue("SplitterDistance");

                    // IsMaximized is stored as the string "1" or "0", so it is compared as a
                    // string and not cast to int.
                    if (((string)subkey.GetValue("IsMaximized"))== "1")
                    {
                        this.WindowState = FormWindowState.Maximized;
                    }

                    subkey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates it the first time. While the window is maximized
        /// or minimized, RestoreBounds supplies the normal-state bounds, so reopening does not
        /// start at full-screen size.
        /// </summary>
        private void ScriptEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Weldador\WeldadorMessageServer\ScriptEditorWindow");

                if (this.WindowState == FormWindowState.Normal)
                {
                    subkey.SetValue("X", this.Location.X);
                    subkey.SetValue("Y", this.Location.Y);

                    subkey.SetValue("Width", this.Width);
                    subkey.SetValue("Height", this.Height);
                }
                else
                {
                    subkey.SetValue("X", this.RestoreBounds.Location.X);
                    subkey.SetValue("Y", this.RestoreBounds.Location.Y);

                    subkey.SetValue("Width", this.RestoreBounds.Width);
                    subkey.SetValue("Height", this.RestoreBounds.Height);
                }

                subkey.SetValue("SplitterDistance", splitterDistance);
                // Written as a string to match the string comparison in ScriptEditorForm_Load.
                subkey.SetValue("IsMaximized", (this.WindowState == FormWindowState.Maximized) ? "1" : "0");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the whole text through the selection instead of setting Text, then collapses
        /// the selection to the start so no text is left highlighted.
        /// </summary>
        private void restoreDefaultScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.SelectAll();
            lineNumberControl.TextBox.SelectedText = defaultScriptSource;

            // Reset the selection.
            lineNumberControl.TextBox.Select(0, 0);
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.Copy();
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.Cut();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Pastes only when the clipboard holds text or data convertible to text; any other
            // clipboard content is ignored.
            if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text, true))
            {
                lineNumberControl.TextBox.SelectedText = Clipboard.GetText();
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.SelectedText = "";
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.SelectAll();
        }

        /// <summary>
        /// Edit items are re-evaluated each time the menu opens. Copy, Cut and Delete need a
        /// non-empty selection, and Paste needs text on the clipboard.
        /// </summary>
        private void editToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            undoToolStripMenuItem.Enabled = lineNumberControl.TextBox.CanUndo;
            redoToolStripMenuItem.Enabled = lineNumberControl.TextBox.CanRedo;
            copyToolStripMenuItem.Enabled = (lineNumberControl.TextBox.SelectedText != "");
            cutToolStripMenuItem.Enabled = (lineNumberControl.TextBox.SelectedText != "");
            deleteToolStripMenuItem.Enabled = (lineNumberControl.TextBox.SelectedText != "");
            pasteToolStripMenuItem.Enabled = Clipboard.GetDataObject().GetDataPresent(DataFormats.Text, true);
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Exports the whole editor text to the chosen file. The dialog is owned by this window's
        /// handle, and only the file name is kept for the next dialog.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialogCore saveDialog = new SaveFileDialogCore();
            saveDialog.Title = "Export script to file";
            saveDialog.Filter = "Text file (*.txt)|*.txt";
            saveDialog.FileName = fileName;

            if (saveDialog.ShowDialog(this.Handle) == DialogResult.OK)
            {
                fileName = Path.GetFileName(saveDialog.FileName);
                File.WriteAllText(saveDialog.FileName, this.lineNumberControl.Text);
            }
        }

        /// <summary>
        /// Replaces the entire editor content with the chosen file's text, using the same
        /// select-all-and-replace steps as Restore Default Script.
        /// </summary>
        private void importScriptFromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialogCore openDialog = new OpenFileDialogCore();
            openDialog.Title = "Import script from file";
            openDialog.Filter = "Text files (*.txt)|*.txt";
            openDialog.FileName = fileName;

            if (openDialog.ShowDialog(this.Handle) == DialogResult.OK)
            {
                fileName = Path.GetFileName(openDialog.FileName);

                lineNumberControl.TextBox.SelectAll();
                lineNumberControl.TextBox.SelectedText = File.ReadAllText(openDialog.FileName);

                // Reset the selection.
                lineNumberControl.TextBox.Select(0, 0);
            }
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.Undo();
        }

        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lineNumberControl.TextBox.Redo();
        }

        /// <summary>
        /// Disposes the designer's component container, which owns logImageList1, before the base
        /// form cleanup.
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

        /// <summary>
        /// Builds the layout. The split container holds the editor in its top panel and the message
        /// list with the Compile button in its bottom panel, and the image list's key order gives
        /// the indices used when filling the list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptEditorForm));
            this.splitContainer = new SplitContainer();
            this.lineNumberControl = new LineNumberControl();
            this.compileErrorsListView = new ListView();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.logImageList1 = new ImageList(this.components);
            this.compileButton = new Button();
            this.closeButton = new Button();
            this.scriptFormMenuStrip = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.importScriptFromFileToolStripMenuItem = new ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.closeToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.undoToolStripMenuItem = new ToolStripMenuItem();
            this.redoToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripSeparator();
            this.cutToolStripMenuItem = new ToolStripMenuItem();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.pasteToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.selectAllToolStripMenuItem = new ToolStripMenuItem();
            this.optionsToolStripMenuItem = new ToolStripMenuItem();
            this.restoreDefaultScriptToolStripMenuItem = new ToolStripMenuItem();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.scriptFormMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.splitContainer.Location = new Point(0, 28);
            this.splitContainer.Margin = new Padding(4);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer.Panel1.Controls.Add(this.lineNumberControl);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.compileErrorsListView);
            this.splitContainer.Panel2.Controls.Add(this.compileButton);
            this.splitContainer.Size = new Size(1044, 585);
            this.splitContainer.SplitterDistance = 435;
            this.splitContainer.SplitterWidth = 5;
            this.splitContainer.TabIndex = 0;
            // 
            // lineNumberControl
            // 
            this.lineNumberControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.lineNumberControl.Location = new Point(0, 0);
            this.lineNumberControl.Margin = new Padding(5);
            this.lineNumberControl.Name = "lineNumberControl";
            this.lineNumberControl.Size = new Size(1044, 435);
            this.lineNumberControl.TabIndex = 0;
            // 
            // compileErrorsListView
            // 
            this.compileErrorsListView.Activation = ItemActivation.OneClick;
            this.compileErrorsListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.compileErrorsListView.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader1,
            this.columnHeader2});
            this.compileErrorsListView.FullRowSelect = true;
            this.compileErrorsListView.GridLines = true;
            this.compileErrorsListView.Location = new Point(4, 4);
            this.compileErrorsListView.Margin = new Padding(4);
            this.compileErrorsListView.Name = "compileErrorsListView";
            this.compileErrorsListView.Size = new Size(915, 136);
            this.compileErrorsListView.SmallImageList = this.logImageList1;
            this.compileErrorsListView.TabIndex = 1;
            this.compileErrorsListView.UseCompatibleStateImageBehavior = false;
            this.compileErrorsListView.View = View.Details;
            this.compileErrorsListView.SizeChanged += new EventHandler(this.CompileErrorsListViewSizeChanged);
            this.compileErrorsListView.DoubleClick += new EventHandler(this.CompileErrorsListViewDoubleClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "!";
            this.columnHeader3.Width = 20;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Line";
            this.columnHeader1.Width = 40;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Error";
            this.columnHeader2.Width = 400;
            // 
            // logImageList1
            // 
            this.logImageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("logImageList1.ImageStream")));
            this.logImageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.logImageList1.Images.SetKeyName(0, "empty.png");
            this.logImageList1.Images.SetKeyName(1, "ok.png");
            this.logImageList1.Images.SetKeyName(2, "warning.png");
            this.logImageList1.Images.SetKeyName(3, "error.png");
            this.logImageList1.Images.SetKeyName(4, "info.png");
            // 
            // compileButton
            // 
            this.compileButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.compileButton.Location = new Point(928, 4);
            this.compileButton.Margin = new Padding(4);
            this.compileButton.Name = "compileButton";
            this.compileButton.Size = new Size(100, 28);
            this.compileButton.TabIndex = 0;
            this.compileButton.Text = "Compile";
            this.compileButton.UseVisualStyleBackColor = true;
            this.compileButton.Click += new EventHandler(this.CompileButtonClick);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.closeButton.DialogResult = DialogResult.OK;
            this.closeButton.Location = new Point(931, 625);
            this.closeButton.Margin = new Padding(4);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(100, 28);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // scriptFormMenuStrip
            // 
            this.scriptFormMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.scriptFormMenuStrip.Location = new Point(0, 0);
            this.scriptFormMenuStrip.Name = "scriptFormMenuStrip";
            this.scriptFormMenuStrip.Size = new Size(1044, 28);
            this.scriptFormMenuStrip.TabIndex = 3;
            this.scriptFormMenuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.importScriptFromFileToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(44, 24);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // importScriptFromFileToolStripMenuItem
            // 
            this.importScriptFromFileToolStripMenuItem.Name = "importScriptFromFileToolStripMenuItem";
            this.importScriptFromFileToolStripMenuItem.Size = new Size(256, 24);
            this.importScriptFromFileToolStripMenuItem.Text = "&Import Script from File";
            this.importScriptFromFileToolStripMenuItem.Click += new EventHandler(this.importScriptFromFileToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.saveAsToolStripMenuItem.Size = new Size(256, 24);
            this.saveAsToolStripMenuItem.Text = "&Export Script to File";
            this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(253, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+W";
            this.closeToolStripMenuItem.Size = new Size(256, 24);
            this.closeToolStripMenuItem.Text = "&Close Script Editor";
            this.closeToolStripMenuItem.Click += new EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem,
            this.toolStripMenuItem3,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem2,
            this.selectAllToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(47, 24);
            this.editToolStripMenuItem.Text = "&Edit";
            this.editToolStripMenuItem.DropDownOpening += new EventHandler(this.editToolStripMenuItem_DropDownOpening);
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Z";
            this.undoToolStripMenuItem.Size = new Size(192, 24);
            this.undoToolStripMenuItem.Text = "&Undo";
            this.undoToolStripMenuItem.Click += new EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Y";
            this.redoToolStripMenuItem.Size = new Size(192, 24);
            this.redoToolStripMenuItem.Text = "&Redo";
            this.redoToolStripMenuItem.Click += new EventHandler(this.redoToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new Size(189, 6);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+X";
            this.cutToolStripMenuItem.Size = new Size(192, 24);
            this.cutToolStripMenuItem.Text = "Cu&t";
            this.cutToolStripMenuItem.Click += new EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
            this.copyToolStripMenuItem.Size = new Size(192, 24);
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+V";
            this.pasteToolStripMenuItem.Size = new Size(192, 24);
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.Click += new EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.ShortcutKeyDisplayString = "Del";
            this.deleteToolStripMenuItem.Size = new Size(192, 24);
            this.deleteToolStripMenuItem.Text = "&Delete";
            this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(189, 6);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+A";
            this.selectAllToolStripMenuItem.Size = new Size(192, 24);
            this.selectAllToolStripMenuItem.Text = "Select &All";
            this.selectAllToolStripMenuItem.Click += new EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.restoreDefaultScriptToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new Size(73, 24);
            this.optionsToolStripMenuItem.Text = "&Options";
            // 
            // restoreDefaultScriptToolStripMenuItem
            // 
            this.restoreDefaultScriptToolStripMenuItem.Name = "restoreDefaultScriptToolStripMenuItem";
            this.restoreDefaultScriptToolStripMenuItem.Size = new Size(223, 24);
            this.restoreDefaultScriptToolStripMenuItem.Text = "Restore Default Script";
            this.restoreDefaultScriptToolStripMenuItem.Click += new EventHandler(this.restoreDefaultScriptToolStripMenuItem_Click);
            // 
            // ScriptEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new Size(1044, 666);
            this.Controls.Add(this.scriptFormMenuStrip);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.splitContainer);
            this.MainMenuStrip = this.scriptFormMenuStrip;
            this.Margin = new Padding(4);
            this.MinimizeBox = false;
            this.Name = "ScriptEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ScriptEditorForm";
            this.FormClosing += new FormClosingEventHandler(this.ScriptEditorForm_FormClosing);
            this.Load += new EventHandler(this.ScriptEditorForm_Load);
            this.ResizeEnd += new EventHandler(this.ScriptEditorForm_ResizeEnd);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.scriptFormMenuStrip.ResumeLayout(false);
            this.scriptFormMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Selects both the CodeDom provider in CompileScript and the comment marker that
        /// GetReferenceListFromScript looks for.
        /// </summary>
        public enum Language
        {
            CSharp,
            VisualBasic
        }
    }
}
