/*
 * Edits one scripting connector's settings on two tabs: a link that opens the script editor, and a
 * property grid over an AdvancedProperties object. Setting Configuration parses ConnectorInfo XML
 * and copies the fields the grid shows into AdvancedProperties. A Setup message opens the
 * connector's SQLite database and loads the script under the scriptName held at that moment, which
 * is "Main" until Configuration names another, so the order of Setup and Configuration matters
 * when the name differs. Reading Configuration copies the grid back, derives references from the
 * script's comment lines, saves the script and returns new XML, while language and script name
 * pass through unchanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Weldador;
using WeldadorMessageServer;

namespace ScriptingConnector
{
	/// <summary>
	/// Settings page for one connector: a link that opens its script in the script editor, and the
	/// other settings in a property grid. Configuration round-trips them as ConnectorInfo XML and
	/// stores the edited script in the connector's database.
	/// </summary>
	public class ScriptingConnectorDialogPages : System.Windows.Forms.UserControl
	{
		private IPluginHost pluginHost = null;
		/// <summary>
		/// This stays null until a Setup message opens it, and the Configuration getter's catch
		/// covers that case.
		/// </summary>
		private Database database = null;
		private PluginData.ConnectorInfo connectorConfiguration = new PluginData.ConnectorInfo();
		/// <summary>
		/// The grid edits this object in place, and its values reach connectorConfiguration only
		/// when Configuration is read.
		/// </summary>
		private AdvancedProperties advancedProperties = new AdvancedProperties();
		/// <summary>
		/// Set by Setup or by OK in the editor, and written to the database each time Configuration
		/// is read.
		/// </summary>
		private string scriptSource = "";
		private string connectorName = "";

		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage scriptTabPage;
		private System.Windows.Forms.TabPage advancedTabPage;
		private System.Windows.Forms.LinkLabel editScriptLinkLabel;
		private System.Windows.Forms.PropertyGrid advancedPropertyGrid;

		/// <summary>
		/// Object shown in the advanced property grid.
		/// </summary>
		private class AdvancedProperties
		{
			[Category("General"), Description("Log all connector communication to a text file.")]
			public bool LogCommunicationToFile { get; set; }

			long maximumBatchSize = 1;
			[Category("General"), Description("Maximum batch size.")]
			public long MaximumBatchSize
			{
				get { return maximumBatchSize; }
				// Values below 1 become 1, so 0 or -5 read back as 1, including values set from a
				// stored configuration.
				set { maximumBatchSize = value < 1 ? 1 : value; }
			}

			[Category("General"), Description("Enable or disable HTTP callbacks for this connector.")]
			public bool EnableHTTPCallbacks { get; set; }

			[Category("Messages"), Description("Priority of the messages the script sends; 0 keeps the priority the script gives.")]
			public long DefaultPriority { get; set; }

			/// <summary>
			/// The editor, named by its type string, gives a multi-line text box so entries can be
			/// typed one per line.
			/// </summary>
			[Category("Messages"), Description("The numbers the script may send to, one a line; empty allows all."),
			Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
			public string NumberWhiteList { get; set; }
		}

		public ScriptingConnectorDialogPages()
		{
			InitializeComponent();
			// This assignment must come after InitializeComponent, which creates the grid.
			this.advancedPropertyGrid.SelectedObject = advancedProperties;
		}

		/// <summary>
		/// ConnectorInfo XML. Reading it also stores the edited script in the connector's database.
		/// </summary>
		public string Configuration
		{
			get
			{
				connectorConfiguration.logCommunicationToFile = advancedProperties.LogCommunicationToFile;
				connectorConfiguration.maximumBatchSize = advancedProperties.MaximumBatchSize;
				connectorConfiguration.enableHttpCallBacks = advancedProperties.EnableHTTPCallbacks;
				connectorConfiguration.defaultPriority = advancedProperties.DefaultPriority;
				// The setter joined entries with Environment.NewLine, so "\r" is removed before
				// splitting on "\n". For example, "123\r\n\r\n456" gives ["123", "456"].
				connectorConfiguration.numberWhitelist = (advancedProperties.NumberWhiteList ?? "").Replace("\r", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				// The list is rebuilt from the script on every read, and a script with no
				// AddReference lines keeps the current list.
				connectorConfiguration.referenceList = GetReferenceListFromScript(scriptSource, connectorConfiguration.scriptLanguage, connectorConfiguration.referenceList);
				try
				{
					// Exceptions from SetScript itself are swallowed the same way, so the XML is
					// returned in either case.
					database.SetScript(connectorConfiguration.scriptName, scriptSource);
				}
				catch
				{
					// No database (no Setup message yet): the script is not saved.
				}
				return PluginData.SetConnectorInfoToXml(connectorConfiguration);
			}
			set
			{
				connectorConfiguration = PluginData.GetConnectorInfoFromXml(value);
				// Any language value other than VisualBasic is labelled as C#.
				editScriptLinkLabel.Text = connectorConfiguration.scriptLanguage == PluginData.ScriptLanguage.VisualBasic ? "Edit Visual Basic .NET script" : "Edit C# script";
				advancedProperties.LogCommunicationToFile = connectorConfiguration.logCommunicationToFile;
				advancedProperties.MaximumBatchSize = connectorConfiguration.maximumBatchSize;
				advancedProperties.EnableHTTPCallbacks = connectorConfiguration.enableHttpCallBacks;
				advancedProperties.DefaultPriority = connectorConfiguration.defaultPriority;
				advancedProperties.NumberWhiteList = string.Join(Environment.NewLine, connectorConfiguration.numberWhitelist);
				// Redraws the grid so it shows the values just set in code.
				advancedPropertyGrid.Refresh();
			}
		}

		public IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		/// <summary>
		/// The "// AddReference X.dll" comment lines of a script (' in Visual Basic), or the given
		/// list when there are none.
		/// </summary>
		public string[] GetReferenceListFromScript(string scriptSource, PluginData.ScriptLanguage scriptLanguage, string[] defaultReferenceList)
		{
			ArrayList referenceList = new ArrayList();
			// Splitting on both "\r" and "\n" with empty entries removed handles LF and CRLF line
			// endings alike.
			foreach (string line in scriptSource.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// The marker must start the line, so an indented "  // AddReference X.dll" is not
				// matched.
				bool commentLine = scriptLanguage == PluginData.ScriptLanguage.VisualBasic ? line.StartsWith("'") : line.StartsWith("//");
				if (commentLine && line.Contains("AddReference"))
				{
					// 12 is the length of "AddReference". In "// AddReference System.Xml.dll" the
					// word starts at index 3, so the text from index 15 on, trimmed, gives
					// "System.Xml.dll".
					referenceList.Add(line.Substring(line.IndexOf("AddReference") + 12).Trim());
				}
			}
			return referenceList.Count > 0 ? (string[])referenceList.ToArray(typeof(string)) : defaultReferenceList;
		}

		/// <summary>
		/// "Setup" names the connector, so its database (and script) can be opened.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "Setup")
			{
				string pluginDataPath = ThreadBase.GetHashtableValue(message, "pluginDataPath", "");
				string connectorId = ThreadBase.GetHashtableValue(message, "ConnectorId", "");
				connectorName = ThreadBase.GetHashtableValue(message, "ConnectorName", "");
				// connectorName is kept even when the id or path is empty, but the database is
				// opened only when both are present.
				if (connectorId != "" && pluginDataPath != "")
				{
					try
					{
						// For example, id "7" opens
						// pluginDataPath/Connector.7/ScriptingConnector.sqlite. If the open
						// succeeds and GetScript then fails, database stays set, so later
						// Configuration reads still save the script.
						database = new Database(System.IO.Path.Combine(System.IO.Path.Combine(pluginDataPath, "Connector." + connectorId), "ScriptingConnector.sqlite"), false);
						scriptSource = database.GetScript(connectorConfiguration.scriptName, "");
					}
					catch
					{
						// No database yet: the script will not be saved.
					}
				}
			}
		}

		private void EditScriptLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Weldador.ScriptEditorForm scriptEditorForm = new Weldador.ScriptEditorForm();
			scriptEditorForm.ScriptSource = scriptSource;
			scriptEditorForm.DefaultFileName = connectorName + ".txt";
			scriptEditorForm.ReferenceList = connectorConfiguration.referenceList;
			if (connectorConfiguration.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
			{
				scriptEditorForm.ScriptLanguage = ScriptEditorForm.Language.VisualBasic;
				scriptEditorForm.Text = "Edit Visual Basic .NET script";
				scriptEditorForm.DefaultScriptSource = Resources.GetString("Script.VisualBasic");
			}
			else
			{
				scriptEditorForm.ScriptLanguage = ScriptEditorForm.Language.CSharp;
				scriptEditorForm.Text = "Edit C# script";
				scriptEditorForm.DefaultScriptSource = Resources.GetString("Script.CSharp");
			}
			// Cancel leaves scriptSource unchanged, and an accepted edit reaches the database only
			// when Configuration is next read.
			if (scriptEditorForm.ShowDialog() == DialogResult.OK)
			{
				scriptSource = scriptEditorForm.ScriptSource;
			}
		}

		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.scriptTabPage = new System.Windows.Forms.TabPage();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.editScriptLinkLabel = new System.Windows.Forms.LinkLabel();
			this.advancedPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this.tabControl.SuspendLayout();
			this.scriptTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.scriptTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			// 
			// scriptTabPage
			// 
			this.scriptTabPage.Controls.Add(this.editScriptLinkLabel);
			this.scriptTabPage.Name = "scriptTabPage";
			this.scriptTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.scriptTabPage.Text = "Scripting";
			// 
			// editScriptLinkLabel
			// 
			this.editScriptLinkLabel.AutoSize = true;
			this.editScriptLinkLabel.Location = new System.Drawing.Point(24, 24);
			this.editScriptLinkLabel.Name = "editScriptLinkLabel";
			this.editScriptLinkLabel.Text = "Edit C# script";
			this.editScriptLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.EditScriptLinkLabelLinkClicked);
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.advancedPropertyGrid);
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.advancedTabPage.Text = "Advanced";
			// 
			// advancedPropertyGrid
			// 
			this.advancedPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.advancedPropertyGrid.Name = "advancedPropertyGrid";
			this.advancedPropertyGrid.ToolbarVisible = false;
			// 
			// ScriptingConnectorDialogPages
			// 
			this.Controls.Add(this.tabControl);
			this.Name = "ScriptingConnectorDialogPages";
			this.Size = new System.Drawing.Size(542, 312);
			this.tabControl.ResumeLayout(false);
			this.scriptTabPage.ResumeLayout(false);
			this.scriptTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
