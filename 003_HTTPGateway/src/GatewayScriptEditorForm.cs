/*
 * Shows a script editor dialog that compiles the text in its line-numbering editor with CodeDOM
 * and lists what the compiler reports. The host sets ScriptSource, ScriptLanguage and
 * ReferenceList before showing it. The Compile button calls CompileScript, which chooses a C# or
 * Visual Basic provider, references PluginInterface.dll beside the entry assembly plus either
 * references declared in the script or the default list, and compiles in memory. Each diagnostic
 * row carries its CompilerError in Tag, so double-clicking a row moves the editor to that line and
 * column.
 */
using System;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using System.IO;
using Weldador;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

namespace HTTPGateway
{
	public partial class GatewayScriptEditorForm : Form
	{
        private PluginData.ScriptLanguage scriptLanguage;
		/// <summary>
		/// Default references, used only when the script declares none through AddReference
		/// comments.
		/// </summary>
		private String[] referenceList = new String[]{};
        private String scriptInterfaceFileName = "";
		
		public GatewayScriptEditorForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// Resolved from the entry assembly's folder so the interface DLL is found beside the
			// running program.
			scriptInterfaceFileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			scriptInterfaceFileName = Path.Combine(scriptInterfaceFileName, "PluginInterface.dll");
		}
		
		public String ScriptSource
		{
			get
			{
				// Folds CRLF to LF first so existing pairs are not doubled, then turns every LF
				// into CRLF; "a\r\nb\nc" becomes "a\r\nb\r\nc".
				return(lineNumberControl.Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
			}
			set
			{
				lineNumberControl.Text = value;
			}
		}
		
		public String[] ReferenceList
		{
			set
			{
				referenceList = value;
			}
		}
		
        public PluginData.ScriptLanguage ScriptLanguage
        {
            set
            {
                scriptLanguage = value;
            }
        }

		void CompileButtonClick(object sender, EventArgs e)
		{
			CompilerResults compileResult;
			ListViewItem errorItem;
			String Reference;
		    int warnings = 0;
			
			Reference = System.Reflection.Assembly.GetExecutingAssembly().Location;
			compileResult = CompileScript(lineNumberControl.Text, scriptInterfaceFileName, scriptLanguage);
			// No errors or warnings at all, so a single success row is shown.
			if (compileResult.Errors.Count == 0)
			{
				compileErrorsListView.Items.Clear();
				errorItem = new ListViewItem("");
				errorItem.ImageIndex = 1;
				errorItem.SubItems.Add("");
				errorItem.SubItems.Add("Compilation succeeded without warnings");
				compileErrorsListView.Items.Add(errorItem);
			}
			else
			{
				compileErrorsListView.Items.Clear();
				foreach (CompilerError compileError in compileResult.Errors)
				{
                    if (compileError.IsWarning) warnings++;
					errorItem = new ListViewItem("");
					// Picks from logImageList1: index 2 is the warning image and 3 the error
					// image.
					errorItem.ImageIndex = compileError.IsWarning ? 2 : 3;
					errorItem.SubItems.Add(compileError.Line.ToString());
					errorItem.SubItems.Add(compileError.ErrorText);
					// Read back by the double-click handler to jump to the error's position.
					errorItem.Tag = compileError;
					compileErrorsListView.Items.Add(errorItem);
				}
				// Every entry is a warning, so a success row goes on top; three warnings give
				// "Compilation succeeded with 3 warnings" followed by the three rows.
				if (warnings == compileResult.Errors.Count)
				{
					errorItem = new ListViewItem("");
					errorItem.ImageIndex = 1;
					errorItem.SubItems.Add("");
                    errorItem.SubItems.Add(String.Format("Compilation succeeded with {0} warnings", warnings));
                    compileErrorsListView.Items.Insert(0, errorItem);
				}
			}
			// Sizes the Error column to its header text.
			compileErrorsListView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
		}
		
		// Compiles a script and reports syntax errors.
		public CompilerResults CompileScript(String Source, String Reference, PluginData.ScriptLanguage scriptLanguage)
		{
			CodeDomProvider codeDomProvider = null;
			CompilerResults compileResult;
			CompilerParameters compilerParameters;
			
			// Retrieve application path.
			String appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
			
			switch (scriptLanguage)
			{
				case PluginData.ScriptLanguage.VisualBasic:
					codeDomProvider = new VBCodeProvider();
					break;
				case PluginData.ScriptLanguage.CSharp:
					codeDomProvider = new CSharpCodeProvider();
					break;
			}
			
			compilerParameters = new CompilerParameters();
			compilerParameters.GenerateExecutable = false;
			// Nothing is written to disk; the compiled assembly lives only in this process.
			compilerParameters.GenerateInMemory = true;
			compilerParameters.IncludeDebugInformation = false;
			// Level 4 reports the most warnings.
			compilerParameters.WarningLevel = 4;
			
			// Add default reference to interface.
			if ((Reference != null) && (Reference.Length > 0))
			{
				compilerParameters.ReferencedAssemblies.Add(Reference);
			}
			
			// Script-declared references replace the default list rather than adding to it.
			String[] referenceListFromScript = GetReferenceListFromScript(Source, scriptLanguage, referenceList);
			foreach (String reference in referenceListFromScript)
			{
				// A file of that name beside the program takes priority; otherwise the name is
				// passed unchanged and the compiler resolves it from its own search path.
				if (File.Exists(Path.Combine(appPath, reference)))
				{
					compilerParameters.ReferencedAssemblies.Add(Path.Combine(appPath, reference));
				}
				else
				{
					compilerParameters.ReferencedAssemblies.Add(reference);
				}
			}
			compileResult = codeDomProvider.CompileAssemblyFromSource(compilerParameters, new String[]{Source});
			return(compileResult);
		}
		
		// Retrieves references in a script.
        public static String[] GetReferenceListFromScript(String scriptSource, PluginData.ScriptLanguage scriptLanguage, String[] defaultReferenceList)
		{
			String[] referenceList;
			
			referenceList = defaultReferenceList;
			try
			{
				String[] sourceLines;
				int index;
				ArrayList referenceArrayList;
				Boolean comment;
				
				referenceArrayList = new ArrayList();
				// Splitting on both CR and LF with RemoveEmptyEntries skips blank lines whatever
				// line endings the source uses.
				sourceLines = scriptSource.Split(new Char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
				foreach (String line in sourceLines)
				{
                    if (scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
                    {
					    // The prefix is tested without trimming, so indented comment lines are not
					    // scanned.
					    comment = line.StartsWith("'");
                    }
                    else
                    {
                        comment = line.StartsWith("//");
                    }
					if (comment)
					{
						if (line.Contains("AddReference"))
						{
							// Skips the 12 characters of "AddReference"; "// AddReference
							// System.Xml.dll" yields "System.Xml.dll".
							index = line.IndexOf("AddReference") + 12;
							referenceArrayList.Add(line.Substring(index).Trim());
						}
					}
				}
		
				if (referenceArrayList.Count > 0)
				{
					// Only a non-empty list found in the script replaces the defaults.
					referenceList = (String[])(referenceArrayList.ToArray(typeof(String)));
				}
			}
			catch
			{
				// Any failure, such as a null source failing in Split, falls back to the default
				// list.
				referenceList = defaultReferenceList;
			}
		    return(referenceList);
		}

		private object FindInterface(Assembly objDLL, String strInterface)
		{
			object objRetVal = null;
			System.Type objDLLType = null;
			System.Type objInterface = null;

			foreach (System.Type objTemp in objDLL.GetTypes())
			{
				try
				{
					objDLLType = objTemp;
					if (objDLLType.IsPublic && (objDLLType.Attributes & TypeAttributes.Abstract) != TypeAttributes.Abstract)
					{
						objInterface = objDLLType.GetInterface(strInterface, true);
						if (objInterface != null)
						{
							objRetVal = CreateInstance(objDLL.Location, objDLLType.FullName);
						}
					}
				}
				catch (System.Exception)
				{
				}
			}

			return (objRetVal);
		}
		
		private object CreateInstance(String assemblyPath, String className)
		{
			Assembly theAssembly;
			object returnValue = null;

			try
			{
				theAssembly = Assembly.LoadFrom(assemblyPath);
				returnValue = theAssembly.CreateInstance(className);
			}
			catch (System.Exception)
			{
				return(null);
			}
			return (returnValue);
		}
		
		void CompileErrorsListViewDoubleClick(object sender, EventArgs e)
		{
			// Success rows have no Tag, so double-clicking them does nothing.
			if ((compileErrorsListView.SelectedItems.Count > 0) && (compileErrorsListView.SelectedItems[0].Tag != null))
			{
				CompilerError compileError = (CompilerError)(compileErrorsListView.SelectedItems[0].Tag);
				
				lineNumberControl.SelectLine(compileError.Line,compileError.Column);
			}
		}

		void CompileErrorsListViewSizeChanged(object sender, EventArgs e)
		{
			// Keeps the Error column sized to its header when the list is resized.
			compileErrorsListView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
		}
	}
}
