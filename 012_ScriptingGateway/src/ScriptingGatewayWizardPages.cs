/*
 * Shows a single-tab wizard page for choosing the script language and talks to the setup wizard
 * only through Hashtable messages with Destination and Command keys. All messages are posted
 * through PluginHost, so it must be set before any message arrives. PostMessageToUserInterface
 * reacts to navigation commands only while the first tab is selected. On Next it sends the chosen
 * configuration as GatewayInfo XML and asks for the finish pages, and on Back it asks for the
 * start pages. When the wizard pages are shown, it marks this tab as both the first and the last
 * page.
 */
using System;
using System.Collections;
using System.Drawing;
using Weldador;

namespace ScriptingGateway
{
	/// <summary>
	/// Wizard pages setup for the plugin host
	/// </summary>
	public class ScriptingGatewayWizardPages : System.Windows.Forms.UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.RadioButton csharpRadioButton;
		private System.Windows.Forms.RadioButton visualBasicRadioButton;
		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage tabPage1;

		public ScriptingGatewayWizardPages()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Fix creating TabPage
			IntPtr tempHandle = this.tabControl.Handle;
			// Reading tabControl.Handle just above makes the control create its window handle
			// before the page is set up.
			InitializeTabPages();
		}

		/// <summary>
		/// Set interface to plugin host.
		/// </summary>
		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>
		/// Initialize pages and set options.
		/// </summary>
		private void InitializeTabPages()
		{
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();

			// C# is preselected, which matches ScriptLanguage's value 0.
			csharpRadioButton.Checked = true;
		}

		/// <summary>
		/// Receive message from plugin host.
		/// </summary>
		/// <param name="message"></param>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// A missing Command gives "" and matches no branch, but the page title is still sent
			// below.
			string command = ThreadBase.GetHashtableValue(message, "Command", "");
			if (command == "NextButtonClicked")
			{
				// Take action if the user has clicked on the Next button.
				if (tabControl.SelectedIndex == 0)
				{
					// The configuration is posted before ShowFinishPages, so the host receives it
					// before the wizard moves on.
					SendConfigurationToHost();

					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowFinishPages");
					pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "PreviousButtonClicked")
			{
				// Take action if the user has clicked on the Back button.
				if (tabControl.SelectedIndex == 0)
				{
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "ShowStartPages");
					pluginHost.PostMessageToHost(message);
				}
			}
			else if (command == "ShowWizardPages")
			{
				// Take action if the user has selected this module in the drop-down box.
				// Only do this if the wizard starts with the first page.
				if (tabControl.SelectedIndex == 0)
				{
					// Sending both FirstPage and LastPage marks this single tab as both the start
					// and the end of the plugin's pages.
					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "FirstPage");
					pluginHost.PostMessageToHost(message);

					message = new Hashtable();
					message.Add("Destination", "SetupWizard");
					message.Add("Command", "LastPage");
					pluginHost.PostMessageToHost(message);
				}
			}

			// Runs after every command, so each message sends the title again while the first tab
			// is shown.
			if (tabControl.SelectedIndex == 0)
			{
				SetPageTitle("Script language", "Select the language of the script you want to use.");
			}
		}

		/// <summary>
		/// Menu page title, question and selected
		/// </summary>
		/// <param name="title"></param>
		/// <param name="question"></param>
		private void SetPageTitle(string title, string question)
		{
			Hashtable message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetPageTitle");
			message.Add("PageTitle", title);
			message.Add("PageQuestion", question);

			pluginHost.PostMessageToHost(message);
		}

		/// <summary>
		/// Send current configuration from plugin to plugin host.
		/// </summary>
		private void SendConfigurationToHost()
		{
			// Create and save configuration.
			PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
			// Only the language comes from the page. The script name and the single System.dll
			// reference are fixed, and other fields keep GatewayInfo's defaults, such as batch
			// size 20 and HTTP callbacks on.
			gatewayInfo.scriptLanguage = (visualBasicRadioButton.Checked) ? PluginData.ScriptLanguage.VisualBasic : PluginData.ScriptLanguage.CSharp;
			gatewayInfo.scriptName = "Main";
			gatewayInfo.referenceList = new string[] { "System.dll" };


			System.Collections.Hashtable message;
			message = new Hashtable();
			message.Add("Destination", "SetupWizard");
			message.Add("Command", "SetConfiguration");
			// The configuration is sent as the XML text produced by SetGatewayInfoToXml.
			message.Add("Configuration", PluginData.SetGatewayInfoToXml(gatewayInfo));
			pluginHost.PostMessageToHost(message);

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit Dispose, not when called from a
			// finalizer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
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
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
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
			// ScriptingGatewayWizardPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Name = "ScriptingGatewayWizardPages";
			this.Size = new System.Drawing.Size(542, 312);
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
