/*
 * Provides a one-page setup wizard in which the user picks C# or Visual Basic for the script, and
 * talks to the host only by posting Hashtable messages with Destination SetupWizard. The host
 * drives it through PostMessageToUserInterface: Next serializes the choice into a connector
 * configuration and asks for the finish pages, Previous asks for the start pages, and
 * ShowWizardPages marks this page as both first and last. After every incoming message the page
 * title is posted again while the first tab is selected. PluginHost must be set before any message
 * arrives, since every reply goes through it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScriptingConnector
{
	/// <summary>
	/// Summary description for ScriptingConnectorWizardPages.
	/// </summary>

	public class ScriptingConnectorWizardPages : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton csharpRadioButton;
		private System.Windows.Forms.RadioButton visualBasicRadioButton;
		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage tabPage1;

		public ScriptingConnectorWizardPages()
		{
			InitializeComponent();
			// Reading Handle forces the tab control's window handle to be created now, before the
			// radio buttons are initialized.
			IntPtr ptr = tabControl.Handle;

			InitializeTabPages();
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return this.pluginHost; }
			set { this.pluginHost = value; }
		}

		private void InitializeTabPages()
		{
			PluginData.ConnectorInfo configuration = new PluginData.ConnectorInfo();

			// C# is the default; checking it leaves the Visual Basic button unchecked because both
			// sit in the same container.
			this.csharpRadioButton.Checked = true;
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			string command = Weldador.ThreadBase.GetHashtableValue(message, "Command", "");
			if (command == "NextButtonClicked")
			{
				// Only the first tab is handled; the configuration is posted before
				// ShowFinishPages, so it reaches the host ahead of the page change.
				if (this.tabControl.SelectedIndex == 0)
				{
					SendConfigurationToHost();
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowFinishPages");
					this.pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "PreviousButtonClicked")
			{
				if (this.tabControl.SelectedIndex == 0)
				{
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowStartPages");
					this.pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "ShowWizardPages")
			{
				// Sending both FirstPage and LastPage tells the host this single page is the whole
				// wizard.
				if (this.tabControl.SelectedIndex == 0)
				{
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "FirstPage");
					this.pluginHost.PostMessageToHost(message);

					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "LastPage");
					this.pluginHost.PostMessageToHost(message);
				}
			}

			// Runs for every command, including unrecognized ones, so the title is refreshed
			// whenever the host sends anything while tab 0 is shown.
			if (this.tabControl.SelectedIndex == 0)
			{
				SetPageTitle("Script language", "Select the language of the script you want to use.");
			}
		}

		private void SetPageTitle(string title, string question)
		{
			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetPageTitle");
			message.Add("PageTitle", title);
			message.Add("PageQuestion", question);
			this.pluginHost.PostMessageToHost(message);
		}

		private void SendConfigurationToHost()
		{
			PluginData.ConnectorInfo configuration = new PluginData.ConnectorInfo();

			// Any state other than Visual Basic checked, including neither button checked, yields
			// C#.
			if (this.visualBasicRadioButton.Checked == true)
			{
				configuration.scriptLanguage = PluginData.ScriptLanguage.VisualBasic;
			}
			else
			{
				configuration.scriptLanguage = PluginData.ScriptLanguage.CSharp;
			}
			// Apart from the language, the configuration is fixed: script name Main and a single
			// reference, System.dll, serialized to XML by PluginData before posting.
			configuration.scriptName = "Main";

			configuration.referenceList = new string[1];
			configuration.referenceList[0] = "System.dll";

			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetConfiguration");
			message.Add("Configuration", PluginData.SetConnectorInfoToXml(configuration));
			this.pluginHost.PostMessageToHost(message);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.csharpRadioButton = new System.Windows.Forms.RadioButton();
			this.visualBasicRadioButton = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(542, 312);
			this.tabControl.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.visualBasicRadioButton);
			this.tabPage1.Controls.Add(this.csharpRadioButton);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(534, 286);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Page 1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// csharpRadioButton
			// 
			this.csharpRadioButton.Location = new System.Drawing.Point(141, 97);
			this.csharpRadioButton.Name = "csharpRadioButton";
			this.csharpRadioButton.Size = new System.Drawing.Size(268, 24);
			this.csharpRadioButton.TabIndex = 0;
			this.csharpRadioButton.TabStop = true;
			this.csharpRadioButton.Text = "C#";
			this.csharpRadioButton.UseVisualStyleBackColor = true;
			// 
			// visualBasicRadioButton
			// 
			this.visualBasicRadioButton.Location = new System.Drawing.Point(141, 127);
			this.visualBasicRadioButton.Name = "visualBasicRadioButton";
			this.visualBasicRadioButton.Size = new System.Drawing.Size(268, 24);
			this.visualBasicRadioButton.TabIndex = 1;
			this.visualBasicRadioButton.TabStop = true;
			this.visualBasicRadioButton.Text = "Visual Basic .NET";
			this.visualBasicRadioButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(121, 71);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Script language:";
			// 
			// ScriptingConnectorWizardPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Name = "ScriptingConnectorWizardPages";
			this.Size = new System.Drawing.Size(542, 312);
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
