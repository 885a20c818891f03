/*
 * Edits one GatewayInfo object in place through a property grid and sends modem test commands
 * built from its current fields. Configuration converts between that object and its XML; setting
 * it replaces the object and rebinds the grid. The grid sees the object through
 * GatewayInfoProperties, which lists every public field of GatewayInfo as an editable property via
 * FieldDescriptor. Each test button posts a GatewayTestCommand to the message server, and the
 * reply arriving in PostMessageToUserInterface fills the result link, which opens the log when one
 * came back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Weldador;

namespace GsmModemGateway
{
	/// <summary>
	/// Setup dialog of the gateway: every GatewayInfo setting in a property grid, and the modem tests
	/// (test, PIN removal, writing the number to the SIM) that go to the host as GatewayTestCommand.
	/// </summary>
	public class GsmModemGatewayDialogPages : UserControl
	{
		private WeldadorMessageServer.IPluginHost pluginHost = null;
		/// <summary>
		/// The object the grid writes into; the Configuration getter and each test command read it
		/// directly, so edits take effect without a save step.
		/// </summary>
		private PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo();
		private string testResultLog = "";

		private PropertyGrid settingsPropertyGrid;
		private FlowLayoutPanel buttonPanel;
		private LinkLabel testResultLinkLabel;

		public GsmModemGatewayDialogPages()
		{
			InitializeComponent();
			settingsPropertyGrid.SelectedObject = new GatewayInfoProperties(gatewayInfo);
		}

		public WeldadorMessageServer.IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>The GatewayInfo XML of PluginData.</summary>
		public string Configuration
		{
			get { return PluginData.SetGatewayInfoToXml(gatewayInfo); }
			set
			{
				gatewayInfo = PluginData.GetGatewayInfoFromXml(value);
				// The old descriptor still holds the replaced object, so the grid needs a new one
				// or it would keep editing the old settings.
				settingsPropertyGrid.SelectedObject = new GatewayInfoProperties(gatewayInfo);
			}
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
			if (ThreadBase.GetHashtableValue(message, "Command", "") == "GatewayTestCommand")
			{
				string resultText = ThreadBase.GetHashtableValue(message, "CommandResultText", "");
				string phoneNumber = ThreadBase.GetHashtableValue(message, "ResultPhoneNumber", "");
				if (phoneNumber != "")
				{
					resultText += " (" + phoneNumber + ")";
				}
				testResultLog = ThreadBase.GetHashtableValue(message, "CommandResultLog", "");
				testResultLinkLabel.Text = resultText + (testResultLog != "" ? "  (show log)" : "");
				// The link covers only "(show log)": two spaces follow the result text, so for
				// "OK" the link starts at 4 and is 10 characters long. With no log the label has
				// no link.
				testResultLinkLabel.LinkArea = new LinkArea(testResultLog != "" ? resultText.Length + 2 : 0, testResultLog != "" ? "(show log)".Length : 0);
			}
		}

		private void PostTestCommand(string gatewayTestCommand, string title)
		{
			Hashtable serverMessage = new Hashtable();
			serverMessage.Add("Destination", "MessageServer");
			serverMessage.Add("Command", "GatewayTestCommand");
			serverMessage.Add("CommandTitle", title);
			serverMessage.Add("CommandSource", "SetupDialog");
			serverMessage.Add("PluginName", "GSM0705Gateway");
			serverMessage.Add("PluginType", "Gateway");
			serverMessage.Add("GatewayTestCommand", gatewayTestCommand);
			serverMessage.Add("ConnectionString", gatewayInfo.connectionString);
			serverMessage.Add("ModemLogon", gatewayInfo.modemLogon);
			serverMessage.Add("PINCode", gatewayInfo.pincode);
			serverMessage.Add("PhoneNumber", gatewayInfo.number);
			testResultLinkLabel.Text = title;
			// The link is removed while the command runs, so the log of a previous test can't be
			// opened next to the new title.
			testResultLinkLabel.LinkArea = new LinkArea(0, 0);
			pluginHost.PostMessageToHost(serverMessage);
		}

		private void AddButton(string text, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += click;
			buttonPanel.Controls.Add(button);
		}

		private void InitializeComponent()
		{
			settingsPropertyGrid = new PropertyGrid();
			buttonPanel = new FlowLayoutPanel();
			testResultLinkLabel = new LinkLabel();

			settingsPropertyGrid.Dock = DockStyle.Fill;
			settingsPropertyGrid.ToolbarVisible = false;

			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.AutoSize = true;
			AddButton("Test GSM modem", delegate { PostTestCommand("TestGsmModem", "Testing GSM modem..."); });
			AddButton("Remove PIN code", delegate { PostTestCommand("RemovePINCode", "Removing PIN code..."); });
			AddButton("Write number to SIM", delegate { PostTestCommand("WritePhoneNumberToSIM", "Writing phone number to SIM..."); });

			testResultLinkLabel.AutoSize = true;
			testResultLinkLabel.Text = "Not tested";
			testResultLinkLabel.LinkArea = new LinkArea(0, 0);
			testResultLinkLabel.LinkClicked += delegate
			{
				LogForm logForm = new LogForm();
				logForm.Text = "GSM modem test result";
				logForm.LogText = testResultLog;
				logForm.SaveDialogFileName = "GsmModemGateway.log";
				logForm.ShowDialog();
			};
			buttonPanel.Controls.Add(testResultLinkLabel);

			Controls.Add(settingsPropertyGrid);
			Controls.Add(buttonPanel);
			Name = "GsmModemGatewayDialogPages";
			Size = new System.Drawing.Size(480, 400);
		}

		/// <summary>
		/// Shows the public fields of GatewayInfo as properties, so that the grid edits them in place.
		/// </summary>
		private class GatewayInfoProperties : CustomTypeDescriptor
		{
			private readonly PluginData.GatewayInfo gatewayInfo;

			public GatewayInfoProperties(PluginData.GatewayInfo gatewayInfo)
			{
				this.gatewayInfo = gatewayInfo;
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return GetProperties();
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
				// Each public field becomes one row, in the order GetFields returns them; the
				// attribute filter of the other overload is ignored.
				foreach (FieldInfo field in typeof(PluginData.GatewayInfo).GetFields())
				{
					properties.Add(new FieldDescriptor(field));
				}
				return properties;
			}

			/// <summary>
			/// The grid passes this object as the component to FieldDescriptor.GetValue and
			/// SetValue, so values land in the shared GatewayInfo and not in the descriptor.
			/// </summary>
			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				return gatewayInfo;
			}
		}

		private class FieldDescriptor : PropertyDescriptor
		{
			private readonly FieldInfo fieldInfo;

			public FieldDescriptor(FieldInfo field)
				: base(char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1), null)
			{
				this.fieldInfo = field;
			}

			public override Type ComponentType { get { return typeof(PluginData.GatewayInfo); } }
			public override Type PropertyType { get { return fieldInfo.FieldType; } }
			public override bool IsReadOnly { get { return false; } }
			public override object GetValue(object component) { return fieldInfo.GetValue(component); }
			public override void SetValue(object component, object value) { fieldInfo.SetValue(component, value); OnValueChanged(component, EventArgs.Empty); }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }
		}
	}
}
