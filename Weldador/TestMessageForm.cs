/*
 * Builds a fixed-size dialog with two labelled text boxes, with Enter and Escape bound to OK and
 * Cancel.
 */
using System.Windows.Forms;

namespace Weldador
{
	/// <summary>
	/// Asks for the number and the text of a test message. OK closes it with DialogResult.OK;
	/// the caller then reads Number and Message.
	/// </summary>
	public class TestMessageForm : System.Windows.Forms.Form
	{
		private Label numberLabel;
		private TextBox numberTextBox;
		private Label messageLabel;
		private TextBox messageTextBox;
		private Button okButton;
		private Button cancelButton;

		public TestMessageForm()
		{
			InitializeComponent();
		}

		public string Number
		{
			get { return numberTextBox.Text; }
		}

		public string Message
		{
			// The message box is multi-line but does not accept Return, so Enter closes the dialog
			// with OK and Ctrl+Enter starts a new line.
			get { return messageTextBox.Text; }
		}

		private void InitializeComponent()
		{
			this.numberLabel = new Label();
			this.numberTextBox = new TextBox();
			this.messageLabel = new Label();
			this.messageTextBox = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// numberLabel
			// 
			this.numberLabel.Location = new System.Drawing.Point(12, 15);
			this.numberLabel.Size = new System.Drawing.Size(90, 20);
			this.numberLabel.Text = "&Number:";
			// 
			// numberTextBox
			// 
			this.numberTextBox.Location = new System.Drawing.Point(108, 12);
			this.numberTextBox.Size = new System.Drawing.Size(200, 22);
			this.numberTextBox.TabIndex = 1;
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 47);
			this.messageLabel.Size = new System.Drawing.Size(90, 20);
			this.messageLabel.Text = "&Message:";
			// 
			// messageTextBox
			// 
			this.messageTextBox.Location = new System.Drawing.Point(108, 44);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.Size = new System.Drawing.Size(300, 100);
			this.messageTextBox.TabIndex = 3;
			// 
			// okButton
			// 
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(227, 156);
			this.okButton.Size = new System.Drawing.Size(85, 28);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(323, 156);
			this.cancelButton.Size = new System.Drawing.Size(85, 28);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// TestMessageForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(420, 196);
			this.Controls.AddRange(new Control[] { this.numberLabel, this.numberTextBox, this.messageLabel, this.messageTextBox, this.okButton, this.cancelButton });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Send test message";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
