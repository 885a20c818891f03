/*
 * Filters which properties a PropertyGrid shows by giving the base grid a wrapper type descriptor
 * instead of the object itself. Each setter stores its value and rebuilds the wrapper, so the grid
 * re-reads the properties whenever the object or a filter changes. The wrapper asks IsShown about
 * each property of the real object and names the real object as owner, so edits land on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Weldador
{
	/// <summary>
	/// A property grid that shows only some of the selected object's properties: those of the
	/// browsable categories, or the browsable properties, less the hidden properties and those that
	/// carry a hidden attribute. Each filter is off while it is null.
	/// </summary>
	public class FilteredPropertyGrid : PropertyGrid
	{
		/// <summary>
		/// The unwrapped object; the base SelectedObject holds the wrapper instead.
		/// </summary>
		private object selectedObject;
		private string[] browsableCategories;
		private string[] browsableProperties;
		private string[] hiddenProperties;
		private AttributeCollection hiddenAttributes;

		public new object SelectedObject
		{
			get { return selectedObject; }
			set { selectedObject = value; RefreshFilter(); }
		}

		public string[] BrowsableProperties
		{
			get { return browsableProperties; }
			set { browsableProperties = value; RefreshFilter(); }
		}

		public string[] HiddenProperties
		{
			get { return hiddenProperties; }
			set { hiddenProperties = value; RefreshFilter(); }
		}

		public AttributeCollection HiddenAttributes
		{
			get { return hiddenAttributes; }
			set { hiddenAttributes = value; RefreshFilter(); }
		}

		/// <summary>Shows only the properties of these categories.</summary>
		public void SetBrowsableAttributes(string[] categories)
		{
			browsableCategories = categories;
			RefreshFilter();
		}

		private void RefreshFilter()
		{
			// A new wrapper on each call makes the base grid rebind; a null object clears the
			// grid.
			base.SelectedObject = selectedObject == null ? null : new FilteredObject(this, selectedObject);
		}

		private bool IsShown(PropertyDescriptor property)
		{
			string displayName = property.DisplayName.Trim();
			// Categories also match after trimming, so a category "Setup " passes an entry
			// "Setup"; properties match by Name or trimmed DisplayName. A property both browsable
			// and hidden is not shown, since the hidden checks come after.
			if (browsableCategories != null && Array.IndexOf(browsableCategories, property.Category) < 0
				&& Array.IndexOf(browsableCategories, property.Category.Trim()) < 0)
				return false;
			if (browsableProperties != null && Array.IndexOf(browsableProperties, property.Name) < 0
				&& Array.IndexOf(browsableProperties, displayName) < 0)
				return false;
			if (hiddenProperties != null && (Array.IndexOf(hiddenProperties, property.Name) >= 0
				|| Array.IndexOf(hiddenProperties, displayName) >= 0))
				return false;
			if (hiddenAttributes != null)
				foreach (Attribute attribute in hiddenAttributes)
					if (property.Attributes.Contains(attribute))
						return false;
			return true;
		}

		/// <summary>The selected object as the grid sees it: its own properties, filtered.</summary>
		private sealed class FilteredObject : CustomTypeDescriptor
		{
			private readonly FilteredPropertyGrid grid;
			private readonly object instance;

			public FilteredObject(FilteredPropertyGrid grid, object instance)
				: base(TypeDescriptor.GetProvider(instance).GetTypeDescriptor(instance))
			{
				this.grid = grid;
				this.instance = instance;
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return GetProperties(null);
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
				// The grid's attribute filter is applied first; IsShown then narrows that set.
				foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(instance, attributes))
					if (grid.IsShown(property))
						shown.Add(property);
				return new PropertyDescriptorCollection(shown.ToArray());
			}

			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				return instance;
			}
		}
	}
}
