/*
 * Hosts a two-tab settings control for a scripting gateway: a Scripting tab with a link that opens
 * a script editor, and an Advanced tab whose property grid edits an AdvancedProperties instance.
 * Setting Configuration parses the XML into gatewayConfiguration and copies its values into the
 * grid object. Reading Configuration copies the values back, derives the reference list from
 * comment lines in the script, saves the script through the Database and returns new XML. A Setup
 * message opens the gateway's SQLite file and loads the script named in the configuration held at
 * that moment, so which script is loaded depends on whether Configuration was set first.
 * scriptSource is the shared in-memory script that the editor replaces and the getter saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Weldador;
using WeldadorMessageServer;

namespace ScriptingGateway
{
    /// <summary>
    /// User control that represents plugin dialog pages (UI).
    /// </summary>
    public class ScriptingGatewayDialogPages : System.Windows.Forms.UserControl
    {
        #region Constructor and constructor related privates

        /// <summary>
        /// Constructor.
        /// Initializes the UI.
        /// </summary>
        public ScriptingGatewayDialogPages()
        {
            InitializeComponent();
            this.advancedPropertyGrid.LineColor = System.Drawing.SystemColors.InactiveBorder;
            this.advancedPropertyGrid.SelectedObject = advancedProperties;
            // Once SelectedObject is set, the code climbs two levels up from the grid's selected
            // item and selects the first child of its first child, so the initial selection lands
            // on the first entry of the grid's category layout.
            GridItem currentGridItem = this.advancedPropertyGrid.SelectedGridItem;
            GridItem parentGridItem = currentGridItem.Parent.Parent;
            parentGridItem.GridItems[0].GridItems[0].Select();
        }
        #endregion

        #region Private members
        private IPluginHost pluginHost = null;

        /// <summary>
        /// Stays null until a Setup message carries both a gateway id and a data path;
        /// GetConfiguration depends on its catch block when it is still null.
        /// </summary>
        private Database database = null;

        // The GatewayConfiguration object has all gateway configuration data, sent by
        // the messageserver to this plugin user interface.
        // The values are displayed in the user interface and the values can be modified by the user.
        // When the modified values are read from the interface (by the messageserver), they
        // are stored in the Configuration property of the GatewayConfiguration object (the XML version).
        private PluginData.GatewayInfo gatewayConfiguration = new PluginData.GatewayInfo();

        /// <summary>
        /// Bound to the Advanced grid in the constructor; SetConfiguration fills it and
        /// GetConfiguration reads it back.
        /// </summary>
        private AdvancedProperties advancedProperties = new AdvancedProperties();
        /// <summary>
        /// Property bag shown in the PropertyGrid, whose attributes supply each entry's category,
        /// description and display name. The leading tabs in the display names are part of the
        /// names the grid sorts by.
        /// </summary>
        private class AdvancedProperties
        {
            List<string> scriptReferenceList = new List<string>();
            bool logCommunicationToFile = false;
            [DisplayName("\t\t\tLogCommunicationToFile"),
            Description("Log all gateway communication to a text file."),
            CategoryAttribute("General")]
            public bool LogCommunicationToFile
            {
                get
                {
                    return this.logCommunicationToFile;
                }
                set
                {
                    this.logCommunicationToFile = value;
                }
            }
            long maximumBatchSize = 1;
            [CategoryAttribute("General"),
            Description("Maximum batch size."),
            DisplayName("\t\tMaximumBatchSize")]
            public long MaximumBatchSize
            {
                get
                {
                    return this.maximumBatchSize;
                }
                set
                {
                    this.maximumBatchSize = value;
                    // Values below 1 are raised to 1, so entering 0 or -5 in the grid stores 1;
                    // larger values pass unchanged.
                    if (this.maximumBatchSize < 1)
                    {
                        this.maximumBatchSize = 1;
                    }
                }
            }
            string quietHours = "";
            [CategoryAttribute("General"),
            DisplayName("\tQuietHours"),
            Description("A list of 24 hour numbers (separated with semicolons) when message sending is paused. E.g. '00;01;23' pauses message sending from 23:00 to 01:59.")]
            public string QuietHours
            {
                get
                {
                    return this.quietHours;
                }
                set
                {
                    // Stores whatever PluginThread.NormalizeQuietHourList returns, so the getter
                    // may not return the exact text that was typed.
                    this.quietHours = PluginThread.NormalizeQuietHourList(value);
                }
            }
            bool enableHttpCallbacks = true;
            [System.ComponentModel.DisplayName("EnableHTTPCallbacks"),
            System.ComponentModel.Description("Enable or disable HTTP callbacks for this gateway."),
            System.ComponentModel.Category("General")]
            public bool EnableHTTPCallbacks
            {
                get
                {
                    return this.enableHttpCallbacks;
                }
                set
                {
                    this.enableHttpCallbacks = value;
                }
            }
        }

        private System.Windows.Forms.LinkLabel editScriptLinkLabel;
        private System.Windows.Forms.ImageList statusImageList;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PropertyGrid advancedPropertyGrid;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabControl tabControl;

        /// <summary>
        /// The current script text: loaded in Setup, replaced when the editor closes with OK, and
        /// written to the database each time Configuration is read.
        /// </summary>
        private string scriptSource = "";
        /// <summary>
        /// Set by Setup and used only as the base of the editor's default file name; for example, a
        /// gateway named "Main" gives "Main.txt".
        /// </summary>
        private string gatewayName = "";
        #endregion

        #region Implementation of standard properties

        /// <summary>
        /// XML version of GatewayConfiguration.
        /// </summary>
        public string Configuration
        {
            get
            {
                return GetConfiguration();
            }
            set
            {
                SetConfiguration(value);
            }
        }

        public IPluginHost PluginHost
        {
            get
            {
                return this.pluginHost;
            }
            set
            {
                this.pluginHost = value;
            }
        }
        #endregion

        /// <summary>
        /// Replaces the whole gatewayConfiguration with the parsed XML, resets to the first tab and
        /// chooses the link text from the script language; any language other than VisualBasic is
        /// labelled C#.
        /// </summary>
        private void SetConfiguration(string configuration)
        {
            gatewayConfiguration = PluginData.GetGatewayInfoFromXml(configuration);

            this.tabControl.SelectedIndex = 0;

                if (gatewayConfiguration.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
                {
                    this.editScriptLinkLabel.Text = "Edit Visual Basic .NET script";
                }
                else
                {
                    this.editScriptLinkLabel.Text = "Edit C# script";
                }

            // The values pass through the grid property setters, so a batch size below 1 arrives
            // as 1 and quiet hours arrive normalized.
            this.advancedProperties.LogCommunicationToFile = gatewayConfiguration.logCommunicationToFile;
            this.advancedProperties.MaximumBatchSize = gatewayConfiguration.maximumBatchSize;
            this.advancedProperties.QuietHours = gatewayConfiguration.quietHours;
            this.advancedProperties.EnableHTTPCallbacks = gatewayConfiguration.enableHttpCallBacks;
        }

        /// <summary>
        /// Grid values are written into gatewayConfiguration before it is serialized, so the XML
        /// carries the user's edits. The reference list is recomputed from the current script and
        /// keeps the previous list when the script has no reference comments.
        /// </summary>
        private string GetConfiguration()
        {
            gatewayConfiguration.logCommunicationToFile = this.advancedProperties.LogCommunicationToFile;
            gatewayConfiguration.maximumBatchSize = this.advancedProperties.MaximumBatchSize;
            gatewayConfiguration.quietHours = this.advancedProperties.QuietHours;
            gatewayConfiguration.enableHttpCallBacks = this.advancedProperties.EnableHTTPCallbacks;

            gatewayConfiguration.referenceList = GetReferenceListFromScript(scriptSource, gatewayConfiguration.scriptLanguage, gatewayConfiguration.referenceList);

            // Any exception here is swallowed so the XML is still returned, whether it is a null
            // reference because Setup opened no database or an open failure because the file is
            // missing.
            try
            {
                database.SetScript(gatewayConfiguration.scriptName, scriptSource);
            }
            catch
            {
                // error writing to database, missing access rights?
            }

            return PluginData.SetGatewayInfoToXml(gatewayConfiguration);
        }
        /// <summary>
        /// Collects the text after "AddReference" on each comment line, meaning a line that starts
        /// with ' for VisualBasic or // otherwise, with no leading whitespace allowed. For example,
        /// "' AddReference System.Xml.dll" gives "System.Xml.dll". If no line matches, or splitting
        /// throws as it does for a null script, defaultReferenceList is returned unchanged.
        /// </summary>
        public string[] GetReferenceListFromScript(string scriptSource, PluginData.ScriptLanguage scriptLanguage, string[] defaultReferenceList )
        {
            string[] ret = defaultReferenceList;
            string[] lines;
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();

            try
            {
                // Splitting on both CR and LF and dropping empty entries handles \r\n, \n and \r
                // line endings alike.
                lines = scriptSource.Split(new char[] { '\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

                bool commentLine;
                foreach (string line in lines)
                {
                    if (scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
                    {
                        commentLine = line.StartsWith("'");
                    }
                    else
                    {
                        commentLine = line.StartsWith("//");
                    }

                    if (commentLine && line.Contains("AddReference"))
                    {
                        // 12 is the length of "AddReference", so the substring starts right after
                        // the keyword; only its first occurrence on the line counts.
                        int stringStart = line.IndexOf("AddReference") + 12;
                        arrayList.Add(line.Substring(stringStart).Trim());
                    }
                }
                if (arrayList.Count > 0)
                {
                    ret = (string[])arrayList.ToArray(typeof(string));
                }
            }
            catch
            {
                ret = defaultReferenceList;
            }
            return ret;
        }

        /// <summary>
        /// PostMessageToUserInterface is called by the messageserver. It sends a variety of commands.
        /// Commands are defined as keys in the Hashtable
        /// </summary>
        /// <param name="message">A Hashtable that contains the command and data required to execute the command.</param>
        public void PostMessageToUserInterface(System.Collections.Hashtable message)
        {
            string gatewayId;
            string pluginDataPath;
            // Only the Setup command is acted on; any other command value leaves the control
            // unchanged.
            string command = ThreadBase.GetHashtableValue(message, "Command", "");

            if (command == "Setup")
            {
                pluginDataPath = ThreadBase.GetHashtableValue(message, "pluginDataPath", "");
                gatewayId = ThreadBase.GetHashtableValue(message, "GatewayId", "");
                gatewayName = ThreadBase.GetHashtableValue(message, "GatewayName", "");
                // Both values must be non-empty; otherwise database stays null and scriptSource
                // keeps its current value.
                if (gatewayId != "" && pluginDataPath != "")
                {
                    // For example, data path D and gateway id 7 combine to
                    // D/Gateway.7/ScriptingGateway.sqlite, using the platform's path separator.
                    pluginDataPath = System.IO.Path.Combine(pluginDataPath, "Gateway." + gatewayId);
                    pluginDataPath = System.IO.Path.Combine(pluginDataPath, "ScriptingGateway.sqlite");

                    try
                    {
                        // With createIfNotExists false the constructor succeeds even for a missing
                        // file, so database is assigned. The failure comes from the open in
                        // GetScript, is caught, and leaves scriptSource as it was.
                        database = new Database(pluginDataPath, false);
                        // The empty default means a gateway with no stored script gets an empty
                        // scriptSource.
                        scriptSource = database.GetScript(gatewayConfiguration.scriptName, "");
                    }
                    catch
                    {
                        // error creating database, script will not be saved
                    }
                }
            }
        }

        /// <summary>
        /// Each click builds a new editor seeded with the current script, and the default source
        /// for the chosen language comes from resources. Only an OK result replaces scriptSource,
        /// and that change reaches the database only when Configuration is next read.
        /// </summary>
        private void editScriptLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Weldador.ScriptEditorForm scriptEditorForm = new Weldador.ScriptEditorForm();
            scriptEditorForm.ScriptSource = scriptSource;
            scriptEditorForm.DefaultFileName = gatewayName + ".txt";

            if (gatewayConfiguration.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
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
            if (scriptEditorForm.ShowDialog() == DialogResult.OK)
            {
                scriptSource = scriptEditorForm.ScriptSource;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the ImageList created in InitializeComponent; the
            // base call then disposes the child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptingGatewayDialogPages));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.editScriptLinkLabel = new System.Windows.Forms.LinkLabel();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.advancedPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(495, 343);
            this.tabControl.TabIndex = 1;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.editScriptLinkLabel);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(487, 317);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Scripting";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // editScriptLinkLabel
            // 
            this.editScriptLinkLabel.Location = new System.Drawing.Point(20, 20);
            this.editScriptLinkLabel.Name = "editScriptLinkLabel";
            this.editScriptLinkLabel.Size = new System.Drawing.Size(447, 23);
            this.editScriptLinkLabel.TabIndex = 0;
            this.editScriptLinkLabel.TabStop = true;
            this.editScriptLinkLabel.Text = "Edit script";
            this.editScriptLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.editScriptLinkLabelLinkClicked);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.advancedPropertyGrid);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(487, 317);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // advancedPropertyGrid
            // 
            this.advancedPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advancedPropertyGrid.Location = new System.Drawing.Point(3, 3);
            this.advancedPropertyGrid.Name = "advancedPropertyGrid";
            this.advancedPropertyGrid.Size = new System.Drawing.Size(481, 311);
            this.advancedPropertyGrid.TabIndex = 1;
            this.advancedPropertyGrid.ToolbarVisible = false;
            // 
            // statusImageList
            // 
            this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
            this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
            this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
            // 
            // ScriptingGatewayDialogPages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "ScriptingGatewayDialogPages";
            this.Size = new System.Drawing.Size(495, 343);
            this.tabControl.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
