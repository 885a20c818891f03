/*
 * Shows the current strings in a modal dialog as a multi-line text box, one entry per line, and on
 * OK turns the edited lines back into a collection with each entry trimmed and blank lines
 * dropped. The dialog is shown through the property grid's editor service when the provider offers
 * one, and with a plain ShowDialog otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Weldador
{
	/// <summary>
	/// Edits a list of strings in a property grid as text, one entry a line.
	/// </summary>
	public class StringCollectionEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// A value that is not a sequence of strings, null included, opens an empty text box.
			IEnumerable<string> entries = value as IEnumerable<string>;
			using (Form form = new Form())
			using (TextBox textBox = new TextBox())
			using (Button okButton = new Button())
			using (Button cancelButton = new Button())
			{
				form.Text = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName.Trim() : "";
				form.ClientSize = new Size(360, 280);
				form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				form.StartPosition = FormStartPosition.CenterParent;
				textBox.Multiline = true;
				textBox.ScrollBars = ScrollBars.Both;
				textBox.AcceptsReturn = true;
				textBox.WordWrap = false;
				textBox.SetBounds(8, 8, 344, 228);
				textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				textBox.Lines = entries == null ? new string[0] : new List<string>(entries).ToArray();
				okButton.Text = "OK";
				okButton.DialogResult = DialogResult.OK;
				okButton.SetBounds(196, 246, 75, 25);
				okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				cancelButton.Text = "Cancel";
				cancelButton.DialogResult = DialogResult.Cancel;
				cancelButton.SetBounds(277, 246, 75, 25);
				cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				form.Controls.AddRange(new Control[] { textBox, okButton, cancelButton });
				form.AcceptButton = okButton;
				form.CancelButton = cancelButton;

				IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				// Cancel, Escape or closing the window returns the very same object, so the grid
				// sees no change.
				if (result != DialogResult.OK)
					return value;

				// Example: the lines "  a ", "" and "b" give the two entries "a" and "b".
				List<string> edited = new List<string>();
				foreach (string line in textBox.Lines)
					if (line.Trim().Length > 0)
						edited.Add(line.Trim());
				// Only a string[] value gets an array back; any other value, null included, gets a
				// List<string>.
				if (value is string[])
					return edited.ToArray();
				return edited;
			}
		}
	}
}
