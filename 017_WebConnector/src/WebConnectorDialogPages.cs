/*
 * Shows every public field of a ConnectorInfo in a property grid and edits that object in place,
 * so the Configuration getter serialises whatever the grid changed. ConnectorInfoProperties wraps
 * the current ConnectorInfo, and each FieldPropertyDescriptor reads and writes one field by
 * reflection. The query template field opens HttpQueryTemplateDialog through
 * HttpQueryTemplateEditor. Setting Configuration replaces the ConnectorInfo and its wrapper
 * together. The test button posts a port test to the host, and PostMessageToUserInterface later
 * shows the result with an optional log link.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Weldador;

namespace WebConnector
{
	/// <summary>
	/// Settings page for one Web Connector: every ConnectorInfo setting in a property grid (the
	/// HTTP client's query template through HttpQueryTemplateDialog), and a button that tests
	/// whether the HTTP server port is free. The Configuration property round-trips the
	/// ConnectorInfo XML.
	/// </summary>
	public class WebConnectorDialogPages : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Set by the host through PluginHost. TestButtonClick calls it, so it has to be set before
		/// the button is used.
		/// </summary>
		private WeldadorMessageServer.IPluginHost pluginHost;
		/// <summary>
		/// The object the grid edits directly. It starts with ConnectorInfo's defaults and is
		/// replaced, not changed, by SetConfiguration.
		/// </summary>
		private PluginData.ConnectorInfo connectorConfiguration = new PluginData.ConnectorInfo();
		/// <summary>
		/// Log text of the last test result. When it is empty, no "(show log)" link is shown.
		/// </summary>
		private string testLogString = "";

		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button testButton;
		private System.Windows.Forms.LinkLabel statusLinkLabel;

		/// <summary>
		/// Object shown in the property grid: one property per ConnectorInfo field, under the
		/// field's name.
		/// </summary>
		class ConnectorInfoProperties : CustomTypeDescriptor
		{
			public readonly PluginData.ConnectorInfo connectorInfo;

			public ConnectorInfoProperties(PluginData.ConnectorInfo connectorInfo)
			{
				this.connectorInfo = connectorInfo;
			}

			/// <summary>
			/// Builds one descriptor per public field of ConnectorInfo each time the grid asks, so
			/// the fields appear under their field names.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties()
			{
				ArrayList properties = new ArrayList();
				foreach (FieldInfo field in typeof(PluginData.ConnectorInfo).GetFields())
				{
					properties.Add(new FieldPropertyDescriptor(field));
				}
				return new PropertyDescriptorCollection((PropertyDescriptor[])properties.ToArray(typeof(PropertyDescriptor)));
			}

			/// <summary>
			/// Attribute filters from the grid are ignored, and the same field list is returned.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return GetProperties();
			}

			/// <summary>
			/// Returning the wrapper makes the grid pass it as the component to GetValue and
			/// SetValue, which cast it back to reach connectorInfo.
			/// </summary>
			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				return this;
			}
		}

		class FieldPropertyDescriptor : PropertyDescriptor
		{
			private readonly FieldInfo fieldInfo;

			/// <summary>
			/// Only the field named httpClientQueryTemplate gets the modal editor. All other fields
			/// use the grid's default editor for their type.
			/// </summary>
			public FieldPropertyDescriptor(FieldInfo field)
				: base(field.Name, field.Name == "httpClientQueryTemplate"
					? new Attribute[] { new EditorAttribute(typeof(HttpQueryTemplateEditor), typeof(UITypeEditor)) }
					: new Attribute[0])
			{
				this.fieldInfo = field;
			}

			public override Type ComponentType { get { return typeof(ConnectorInfoProperties); } }
			public override bool IsReadOnly { get { return false; } }
			public override Type PropertyType { get { return fieldInfo.FieldType; } }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }

			public override object GetValue(object component)
			{
				return fieldInfo.GetValue(((ConnectorInfoProperties)component).connectorInfo);
			}

			public override void SetValue(object component, object value)
			{
				fieldInfo.SetValue(((ConnectorInfoProperties)component).connectorInfo, value);
				// Raising the change lets the grid refresh and fire PropertyValueChanged, which
				// hides the earlier test result.
				OnValueChanged(component, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Edits the HTTP client's query template in HttpQueryTemplateDialog; Don't save keeps the
		/// old text.
		/// </summary>
		class HttpQueryTemplateEditor : UITypeEditor
		{
			public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
			{
				return UITypeEditorEditStyle.Modal;
			}

			public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
			{
				using (HttpQueryTemplateDialog dialog = new HttpQueryTemplateDialog())
				{
					dialog.HttpQueryTemplate = (string)value;
					// Any result other than OK, such as closing the dialog, returns the value it
					// was given, so the field keeps its text.
					return dialog.ShowDialog() == DialogResult.OK ? dialog.HttpQueryTemplate : value;
				}
			}
		}

		public WebConnectorDialogPages()
		{
			InitializeComponent();
			// The default settings until the host hands the configuration.
			propertyGrid.SelectedObject = new ConnectorInfoProperties(connectorConfiguration);
			statusLinkLabel.Visible = false;
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		public string Configuration
		{
			get { return PluginData.SetConnectorInfoToXml(connectorConfiguration); }
			set { SetConfiguration(value); }
		}

		private void SetConfiguration(string configuration)
		{
			// The grid's wrapper still refers to the old object, so it is rebuilt below. Without
			// that, edits would go to an object that Configuration no longer reads.
			connectorConfiguration = PluginData.GetConnectorInfoFromXml(configuration);
			propertyGrid.SelectedObject = new ConnectorInfoProperties(connectorConfiguration);
			// The result of an earlier test is hidden until a new one arrives.
			statusLinkLabel.Visible = false;
			testLogString = "";
		}

		/// <summary>
		/// Shows the result of the port test that TestButtonClick asked for.
		/// </summary>
		public void PostMessageToUserInterface(Hashtable message)
		{
			// Messages with any other command leave the label as it is.
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "ConnectorTestCommand")
			{
				string commandResultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");

				testLogString = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
				statusLinkLabel.Text = commandResultText;
				// The link area is emptied first, so a result without a log shows as plain text.
				statusLinkLabel.LinkArea = new LinkArea(0, 0);
				if (testLogString != "")
				{
					statusLinkLabel.Text += " (show log)";
					// The link covers only the appended words. For "Port 80 is free" (15
					// characters) it starts at 16, past the space, and spans 10 characters.
					statusLinkLabel.LinkArea = new LinkArea(commandResultText.Length + 1, "(show log)".Length);
				}
				// A missing CommandResult defaults to -1, so only an explicit 0 shows green.
				statusLinkLabel.ForeColor = ThreadBase.GetHashtableValue(message, "CommandResult", -1L) == 0 ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkRed;
				statusLinkLabel.Visible = true;
			}
		}

		private void TestButtonClick(object sender, EventArgs e)
		{
			// Uses the port in the live configuration, so a port edited in the grid is tested even
			// before Configuration is read back.
			pluginHost.PostMessageToHost(WebConnectorWizardPages.MakeTestCommand(connectorConfiguration.httpServerPort, "SetupDialog"));
		}

		private void StatusLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LogForm logForm = new LogForm();
			logForm.Text = "HTTP server port test result";
			logForm.LogText = testLogString;
			logForm.SaveDialogFileName = "WebConnector.log";
			logForm.ShowDialog();
		}

		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.testButton = new System.Windows.Forms.Button();
			this.statusLinkLabel = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			//
			// propertyGrid
			//
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point(8, 8);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(424, 312);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.PropertyValueChanged += delegate { statusLinkLabel.Visible = false; };
			//
			// testButton
			//
			this.testButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.testButton.Location = new System.Drawing.Point(8, 328);
			this.testButton.Name = "testButton";
			this.testButton.Size = new System.Drawing.Size(120, 24);
			this.testButton.TabIndex = 1;
			this.testButton.Text = "Test port";
			this.testButton.Click += new System.EventHandler(this.TestButtonClick);
			//
			// statusLinkLabel
			//
			this.statusLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.statusLinkLabel.Location = new System.Drawing.Point(136, 328);
			this.statusLinkLabel.Name = "statusLinkLabel";
			this.statusLinkLabel.Size = new System.Drawing.Size(296, 40);
			this.statusLinkLabel.TabIndex = 2;
			this.statusLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StatusLinkLabelLinkClicked);
			//
			// WebConnectorDialogPages
			//
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.testButton);
			this.Controls.Add(this.statusLinkLabel);
			this.Name = "WebConnectorDialogPages";
			this.Size = new System.Drawing.Size(440, 376);
			this.ResumeLayout(false);
		}
	}
}
