/*
 * A fixed-layout dialog shows read-only log text in a monospaced box and can write it, unchanged,
 * to a file the user picks. Callers set LogText and the suggested file name before showing it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Weldador
{
	/// <summary>Shows a test or command log, which the user may save to a file.</summary>
	public class LogForm : Form
	{
		private TextBox logTextBox = new TextBox();
		private Button saveButton = new Button();
		private Button closeButton = new Button();

		/// <summary>The file name the save dialog suggests.</summary>
		public string SaveDialogFileName = "";

		public LogForm()
		{
			ClientSize = new Size(600, 400);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			logTextBox.Multiline = true;
			logTextBox.ReadOnly = true;
			logTextBox.ScrollBars = ScrollBars.Both;
			logTextBox.WordWrap = false;
			logTextBox.Font = new Font(FontFamily.GenericMonospace, 9);
			logTextBox.SetBounds(8, 8, 584, 348);
			logTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			saveButton.Text = "Save...";
			saveButton.SetBounds(436, 366, 75, 25);
			saveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			saveButton.Click += SaveButtonClick;
			closeButton.Text = "Close";
			// With this DialogResult a click closes a modally shown form. As both accept and
			// cancel button, it also answers Enter and Escape.
			closeButton.DialogResult = DialogResult.OK;
			closeButton.SetBounds(517, 366, 75, 25);
			closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { logTextBox, saveButton, closeButton });
			AcceptButton = closeButton;
			CancelButton = closeButton;
		}

		public string LogText
		{
			get { return logTextBox.Text; }
			// Clearing the selection leaves the caret at the start rather than showing the new
			// text selected.
			set { logTextBox.Text = value; logTextBox.Select(0, 0); }
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Log files (*.log)|*.log|All files (*.*)|*.*";
				dialog.FileName = SaveDialogFileName;
				// Nothing is written if the dialog is cancelled; a chosen file that exists is
				// overwritten.
				if (dialog.ShowDialog(this) == DialogResult.OK)
					File.WriteAllText(dialog.FileName, logTextBox.Text);
			}
		}
	}
}
