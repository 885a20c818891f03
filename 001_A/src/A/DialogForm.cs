using System;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// A dialog with a row of buttons at its foot, Cancel first from the right.
	/// </summary>
	public class DialogForm : Form
	{
		private FlowLayoutPanel buttons = new FlowLayoutPanel();

		public DialogForm()
		{
			StartPosition = FormStartPosition.CenterParent;
			Width = 700;
			Height = 550;
			buttons.Dock = DockStyle.Bottom;
			buttons.AutoSize = true;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			Button cancel = new Button();
			cancel.Text = Localizer.GetString("Cancel");
			cancel.DialogResult = DialogResult.Cancel;
			buttons.Controls.Add(cancel);
			CancelButton = cancel;
			Controls.Add(buttons);
		}

		/// <summary>
		/// The row of buttons is docked before the dialog's own controls fill the rest.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			buttons.SendToBack();
			base.OnLoad(e);
		}

		protected Button AddButton(Button button, string text, EventHandler click)
		{
			button.Text = Localizer.GetString(text);
			button.Click += click;
			buttons.Controls.Add(button);
			return button;
		}
	}
}
