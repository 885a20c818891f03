/*
 * Lets the user edit the connector's settings in a PropertyGrid by showing each public field of
 * PluginData.ConnectorInfo as a grid property. The grid writes straight into the one ConnectorInfo
 * the dialog holds, through a descriptor that reflects over the fields. Configuration turns that
 * object into XML, or replaces it from XML, with PluginData. Writing Configuration swaps in a new
 * object and rebinds the grid, so edits not yet read out are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using WeldadorMessageServer;
using Weldador;

namespace SQLConnector
{
	/// <summary>
	/// The setup dialog pages: every ConnectorInfo setting in one property grid.
	/// </summary>
	public class SQLConnectorDialogPages : UserControl
	{
		private IPluginHost pluginHost;
		private PluginData.ConnectorInfo connectorConfiguration = new PluginData.ConnectorInfo();
		internal PropertyGrid propertyGrid = new PropertyGrid();

		public SQLConnectorDialogPages()
		{
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.ToolbarVisible = false;
			// The grid is bound to the wrapper, not to the ConnectorInfo, because a PropertyGrid
			// lists properties and the settings are fields.
			propertyGrid.SelectedObject = new ConnectorInfoProperties(connectorConfiguration);
			Controls.Add(propertyGrid);
			Size = new System.Drawing.Size(542, 312);
		}

		public IPluginHost PluginHost
		{
			get { return pluginHost; }
			set { pluginHost = value; }
		}

		/// <summary>The ConnectorInfo XML the grid edits.</summary>
		public string Configuration
		{
			get { return PluginData.SetConnectorInfoToXml(connectorConfiguration); }
			set
			{
				connectorConfiguration = PluginData.GetConnectorInfoFromXml(value);
				// Rebinding is needed because the previous wrapper still points at the replaced
				// object and would keep editing it.
				propertyGrid.SelectedObject = new ConnectorInfoProperties(connectorConfiguration);
			}
		}

		public void PostMessageToUserInterface(Hashtable message)
		{
		}
	}

	/// <summary>
	/// Shows the public fields of a ConnectorInfo as properties, grouped by the table they
	/// configure (the prefixes smsIn, smsOut and log).
	/// </summary>
	internal class ConnectorInfoProperties : CustomTypeDescriptor
	{
		private readonly PluginData.ConnectorInfo connectorInfo;

		public ConnectorInfoProperties(PluginData.ConnectorInfo connectorInfo)
		{
			this.connectorInfo = connectorInfo;
		}

		public override PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(null);
		}

		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
			foreach (FieldInfo fieldInfo in typeof(PluginData.ConnectorInfo).GetFields())
			{
				properties.Add(new FieldPropertyDescriptor(fieldInfo));
			}
			return new PropertyDescriptorCollection(properties.ToArray());
		}

		/// <summary>
		/// The grid passes this owner to GetValue and SetValue, so the reflected fields are read
		/// and written on the ConnectorInfo itself rather than on the wrapper.
		/// </summary>
		public override object GetPropertyOwner(PropertyDescriptor pd)
		{
			return connectorInfo;
		}

		private class FieldPropertyDescriptor : PropertyDescriptor
		{
			private readonly FieldInfo fieldInfo;

			/// <summary>
			/// The shown name is the field name with its first letter upper-cased, so a field abc
			/// appears as Abc.
			/// </summary>
			public FieldPropertyDescriptor(FieldInfo fieldInfo)
				: base(char.ToUpperInvariant(fieldInfo.Name[0]) + fieldInfo.Name.Substring(1), null)
			{
				this.fieldInfo = fieldInfo;
			}

			public override string Category
			{
				get
				{
					if (fieldInfo.Name.StartsWith("smsOut")) return "Message out table";
					if (fieldInfo.Name.StartsWith("smsIn")) return "Message in table";
					// logCommunicationToFile starts with log but is kept out of the log table
					// group, so it falls through to General.
					if (fieldInfo.Name.StartsWith("log") && fieldInfo.Name != "logCommunicationToFile") return "Message log table";
					return "General";
				}
			}

			public override Type ComponentType { get { return typeof(PluginData.ConnectorInfo); } }
			public override bool IsReadOnly { get { return false; } }
			public override Type PropertyType { get { return fieldInfo.FieldType; } }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }
			public override object GetValue(object component) { return fieldInfo.GetValue(component); }
			public override void SetValue(object component, object value) { fieldInfo.SetValue(component, value); OnValueChanged(component, EventArgs.Empty); }
		}
	}
}
