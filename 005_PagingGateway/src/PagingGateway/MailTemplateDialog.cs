/*
 * Edits four e-mail templates (from address, from name, subject and message text), which the
 * caller reads and writes through the string properties. The lower "in" combo box picks the active
 * template. Its change handler highlights that text box, focuses it, and rebuilds the insert-field
 * list, since address and name templates offer fewer fields. Choosing a field inserts its
 * bracketed token at the caret of the active box. Entering any text box selects its template in
 * the combo box, so the highlight follows the keyboard focus. Save closes with DialogResult.OK and
 * Don't save with Cancel.
 */
namespace PagingGateway
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    public class MailTemplateDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kinds of template the dialog can be opened for; the constructor stores the chosen value
        /// in templateType.
        /// </summary>
        public enum Type
        {
            ReceiveSMS,
            ReceiveSMSReply,
            SendSMSFailed,
            SendSMSSuccess,
            SendSMSReceived
        }
        private System.ComponentModel.IContainer components;
        private Type templateType;
        private System.Windows.Forms.Label label6;
        private ComboBox templateComboBox;
        private TextBox fromNameTemplateTextBox;
        private Label label3;
        private TextBox subjectTemplateTextBox;
        private TextBox fromAddressTemplateTextBox;
        private TextBox messageTextTemplateTextBox;
        private Label label5;
        private Label label4;
        private Label label1;
        private Label label2;
        private ComboBox insertMessageFieldComboBox;
        private Button dontSaveButton;
        private Button saveButton;

        public MailTemplateDialog(Type templateType)
        {
            InitializeComponent();
            this.templateType = templateType;
            // Item order is load-bearing: indexes 0 to 3 map to the address, name, subject and
            // message boxes in every handler, so reordering these lines breaks highlight, focus
            // and insertion.
            this.templateComboBox.Items.Add("From address template");
            this.templateComboBox.Items.Add("From name template");
            this.templateComboBox.Items.Add("E-mail subject template");
            this.templateComboBox.Items.Add("E-mail message template");
            this.templateComboBox.SelectedIndex = 0;
            // Running the handler here sets the highlight, the field list and the focus for the
            // initial from-address selection.
            this.TemplateComboBoxSelectedIndexChanged(this, new EventArgs());
        }

        #region Properties

        public string FromAddressTemplate
        {
            get
            {
                return this.fromAddressTemplateTextBox.Text;
            }
            set
            {
                this.fromAddressTemplateTextBox.Text = value;
            }
        }

        public string FromNameTemplate
        {
            get
            {
                return this.fromNameTemplateTextBox.Text;
            }
            set
            {
                this.fromNameTemplateTextBox.Text = value;
            }
        }

        public string SubjectTemplate
        {
            get
            {
                return this.subjectTemplateTextBox.Text;
            }
            set
            {
                this.subjectTemplateTextBox.Text = value;
            }
        }

        public string MessageTextTemplate
        {
            get
            {
                return this.messageTextTemplateTextBox.Text;
            }
            set
            {
                this.messageTextTemplateTextBox.Text = value;
            }
        }

        #endregion Properties

        private void TemplateComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Exactly one box gets the Info background, marking where inserted fields will go; the
            // other three revert to the normal window colour.
            this.fromAddressTemplateTextBox.BackColor = (this.templateComboBox.SelectedIndex == 0) ? SystemColors.Info : SystemColors.Window;
            this.fromNameTemplateTextBox.BackColor = (this.templateComboBox.SelectedIndex == 1) ? SystemColors.Info : SystemColors.Window;
            this.subjectTemplateTextBox.BackColor = (this.templateComboBox.SelectedIndex == 2) ? SystemColors.Info : SystemColors.Window;
            this.messageTextTemplateTextBox.BackColor =(this.templateComboBox.SelectedIndex == 3) ? SystemColors.Info : SystemColors.Window;
            // The list is rebuilt on every template change. Its first entry is a placeholder, so
            // index 0 always maps to no token in the insert handler.
            this.insertMessageFieldComboBox.Items.Clear();
            this.insertMessageFieldComboBox.Items.Add("<select field>");

            // Address and name templates get three fields, while subject and message get six,
            // adding message text, send date and send time. This changes what each index means to
            // the insert handler.
            if (this.templateComboBox.SelectedIndex == 0 ||
                this.templateComboBox.SelectedIndex == 1)
            {
                this.insertMessageFieldComboBox.Items.Add("To");
                this.insertMessageFieldComboBox.Items.Add("From");
                this.insertMessageFieldComboBox.Items.Add("Message type");
                // Resetting to the placeholder raises the insert handler with index 0, which
                // inserts an empty token; this leaves the text unchanged but moves the focus to
                // the selected box.
                this.insertMessageFieldComboBox.SelectedIndex = 0;
            }
            else
            {
                this.insertMessageFieldComboBox.Items.Add("To");
                this.insertMessageFieldComboBox.Items.Add("From");
                this.insertMessageFieldComboBox.Items.Add("Message text");
                this.insertMessageFieldComboBox.Items.Add("Message type");
                this.insertMessageFieldComboBox.Items.Add("Send date");
                this.insertMessageFieldComboBox.Items.Add("Send time");
                this.insertMessageFieldComboBox.SelectedIndex = 0;
            }

            // Puts the caret into the box that was just highlighted, so typing continues in the
            // template the user picked.
            switch (this.templateComboBox.SelectedIndex)
            {
                case 0:
                    this.fromAddressTemplateTextBox.Focus();
                    break;

                case 1:
                    this.fromNameTemplateTextBox.Focus();
                    break;

                case 2:
                    this.subjectTemplateTextBox.Focus();
                    break;

                case 3:
                    this.messageTextTemplateTextBox.Focus();
                    break;
            }
        }

        /// <summary>
        /// Turns the chosen list position into a bracketed token and writes it into the active box.
        /// The same index means different tokens in the two lists: index 3 yields "[message-type]"
        /// for address or name but "[message-text]" for subject or message. Index 0 (the
        /// placeholder) or an index outside the list leaves the token empty.
        /// </summary>
        private void InsertMessageFieldComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            string insertTemplateField = "";
            int caretPosition;

            if (this.templateComboBox.SelectedIndex == 0 ||
                this.templateComboBox.SelectedIndex == 1)
            {
                switch (this.insertMessageFieldComboBox.SelectedIndex)
                {
                    case 1:
                        insertTemplateField = "[to]";
                        break;

                    case 2:
                        insertTemplateField = "[from]";
                        break;

                    case 3:
                        insertTemplateField = "[message-type]";
                        break;
                }
            }
            else
            {
                switch (this.insertMessageFieldComboBox.SelectedIndex)
                {
                    case 1:
                        insertTemplateField = "[to]";
                        break;

                    case 2:
                        insertTemplateField = "[from]";
                        break;

                    case 3:
                        insertTemplateField = "[message-text]";
                        break;

                    case 4:
                        insertTemplateField = "[message-type]";
                        break;

                    case 5:
                        insertTemplateField = "[send-date]";
                        break;

                    case 6:
                        insertTemplateField = "[send-time]";
                        break;
                }
            }

            switch (this.templateComboBox.SelectedIndex)
            {
                case 0:
                    // Inserts at SelectionStart without removing any selected text; "Hi " with the
                    // caret at 3 becomes "Hi [to]", and the caret moves to 7, right after the
                    // token.
                    if (this.fromAddressTemplateTextBox.SelectionStart >= 0)
                    {
                        // Assigning Text moves the caret, so the position is captured first and
                        // restored past the inserted token.
                        caretPosition = this.fromAddressTemplateTextBox.SelectionStart;
                        this.fromAddressTemplateTextBox.Text = this.fromAddressTemplateTextBox.Text.Insert(this.fromAddressTemplateTextBox.SelectionStart, insertTemplateField);
                        this.fromAddressTemplateTextBox.Select(caretPosition + insertTemplateField.Length, 0);
                    }
                    else
                    {
                        // Fallback for a negative selection start: the token is appended and the
                        // caret placed at the end.
                        this.fromAddressTemplateTextBox.Text = this.fromAddressTemplateTextBox.Text + insertTemplateField;
                        this.fromAddressTemplateTextBox.Select(this.fromAddressTemplateTextBox.Text.Length, 0);
                    }
                    // Focusing the box raises its Enter handler, which reselects the same template
                    // index.
                    this.fromAddressTemplateTextBox.Focus();
                    break;

                case 1:
                    if (this.fromNameTemplateTextBox.SelectionStart >= 0)
                    {
                        caretPosition = this.fromNameTemplateTextBox.SelectionStart;
                        // Same insertion as the address box: the token goes in at the caret, which
                        // then moves past it.
                        this.fromNameTemplateTextBox.Text = this.fromNameTemplateTextBox.Text.Insert(this.fromNameTemplateTextBox.SelectionStart, insertTemplateField);
                        this.fromNameTemplateTextBox.Select(caretPosition + insertTemplateField.Length, 0);
                    }
                    else
                    {
                        this.fromNameTemplateTextBox.Text = this.fromNameTemplateTextBox.Text + insertTemplateField;
                        this.fromNameTemplateTextBox.Select(this.fromNameTemplateTextBox.Text.Length, 0);
                    }
                    this.fromNameTemplateTextBox.Focus();
                    break;

                case 2:
                    if (this.subjectTemplateTextBox.SelectionStart >= 0)
                    {
                        caretPosition = this.subjectTemplateTextBox.SelectionStart;
                        // Same insertion for the subject box; with an empty token, the only effect
                        // is the caret restore and focus.
                        this.subjectTemplateTextBox.Text = this.subjectTemplateTextBox.Text.Insert(this.subjectTemplateTextBox.SelectionStart, insertTemplateField);
                        this.subjectTemplateTextBox.Select(caretPosition + insertTemplateField.Length, 0);
                    }
                    else
                    {
                        this.subjectTemplateTextBox.Text = this.subjectTemplateTextBox.Text + insertTemplateField;
                        this.subjectTemplateTextBox.Select(this.subjectTemplateTextBox.Text.Length, 0);
                    }
                    this.subjectTemplateTextBox.Focus();
                    break;

                case 3:
                    if (this.messageTextTemplateTextBox.SelectionStart >= 0)
                    {
                        caretPosition = this.messageTextTemplateTextBox.SelectionStart;
                        // Multiline message box: inserting at SelectionStart also works across
                        // line breaks, because the caret index counts the newline characters.
                        this.messageTextTemplateTextBox.Text = this.messageTextTemplateTextBox.Text.Insert(this.messageTextTemplateTextBox.SelectionStart, insertTemplateField);
                        this.messageTextTemplateTextBox.Select(caretPosition + insertTemplateField.Length, 0);
                        this.messageTextTemplateTextBox.Focus();
                    }
                    else
                    {
                        this.messageTextTemplateTextBox.Text = this.messageTextTemplateTextBox.Text + insertTemplateField;
                        this.messageTextTemplateTextBox.Select(this.messageTextTemplateTextBox.Text.Length, 0);
                        this.messageTextTemplateTextBox.Focus();
                    }
                    break;
            }
        }

        private void FromAddressTemplateTextBoxEnter(object sender, EventArgs e)
        {
            // Entering a box makes it the active template; the resulting index change
            // re-highlights the box, rebuilds the field list and resets it to the placeholder.
            this.templateComboBox.SelectedIndex = 0;
        }

        private void FromNameTemplateTextBoxEnter(object sender, EventArgs e)
        {
            // Selects the from-name template when its box receives focus, keeping the highlight
            // and field list in step.
            this.templateComboBox.SelectedIndex = 1;
        }

        private void SubjectTemplateTextBoxEnter(object sender, EventArgs e)
        {
            // Selects the subject template, which switches the field list to the six-entry set.
            this.templateComboBox.SelectedIndex = 2;
        }

        private void MessageTextTemplateTextBoxEnter(object sender, EventArgs e)
        {
            // Selects the message template, so inserted fields land in the multiline box.
            this.templateComboBox.SelectedIndex = 3;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The container exists only when components have been added to it, so it is
                // checked before it is disposed.
                if (this.components != null) 
                {
                    this.components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.saveButton = new System.Windows.Forms.Button();
            this.dontSaveButton = new System.Windows.Forms.Button();
            this.insertMessageFieldComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.fromAddressTemplateTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.subjectTemplateTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.messageTextTemplateTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.fromNameTemplateTextBox = new System.Windows.Forms.TextBox();
            this.templateComboBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.saveButton.Location = new System.Drawing.Point(370, 308);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 0;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            // 
            // dontSaveButton
            // 
            this.dontSaveButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dontSaveButton.Location = new System.Drawing.Point(451, 308);
            this.dontSaveButton.Name = "dontSaveButton";
            this.dontSaveButton.Size = new System.Drawing.Size(75, 23);
            this.dontSaveButton.TabIndex = 1;
            this.dontSaveButton.Text = "Don\'t save";
            this.dontSaveButton.UseVisualStyleBackColor = true;
            // 
            // insertMessageFieldComboBox
            // 
            this.insertMessageFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.insertMessageFieldComboBox.FormattingEnabled = true;
            this.insertMessageFieldComboBox.Location = new System.Drawing.Point(134, 274);
            this.insertMessageFieldComboBox.Name = "insertMessageFieldComboBox";
            this.insertMessageFieldComboBox.Size = new System.Drawing.Size(121, 21);
            this.insertMessageFieldComboBox.TabIndex = 7;
            this.insertMessageFieldComboBox.SelectedIndexChanged += new System.EventHandler(this.InsertMessageFieldComboBoxSelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 277);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "&Insert message field:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 23);
            this.label1.TabIndex = 8;
            this.label1.Text = "From &address template:";
            // 
            // fromAddressTemplateTextBox
            // 
            this.fromAddressTemplateTextBox.Location = new System.Drawing.Point(145, 9);
            this.fromAddressTemplateTextBox.Name = "fromAddressTemplateTextBox";
            this.fromAddressTemplateTextBox.Size = new System.Drawing.Size(381, 20);
            this.fromAddressTemplateTextBox.TabIndex = 9;
            this.fromAddressTemplateTextBox.Enter += new System.EventHandler(this.FromAddressTemplateTextBoxEnter);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 61);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(514, 16);
            this.label4.TabIndex = 12;
            this.label4.Text = "E-mail &subject template:";
            // 
            // subjectTemplateTextBox
            // 
            this.subjectTemplateTextBox.Location = new System.Drawing.Point(12, 80);
            this.subjectTemplateTextBox.Name = "subjectTemplateTextBox";
            this.subjectTemplateTextBox.Size = new System.Drawing.Size(514, 20);
            this.subjectTemplateTextBox.TabIndex = 13;
            this.subjectTemplateTextBox.Enter += new System.EventHandler(this.SubjectTemplateTextBoxEnter);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 103);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(514, 16);
            this.label5.TabIndex = 14;
            this.label5.Text = "E-mail &message template:";
            // 
            // messageTextTemplateTextBox
            // 
            this.messageTextTemplateTextBox.Location = new System.Drawing.Point(12, 122);
            this.messageTextTemplateTextBox.Multiline = true;
            this.messageTextTemplateTextBox.Name = "messageTextTemplateTextBox";
            this.messageTextTemplateTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.messageTextTemplateTextBox.Size = new System.Drawing.Size(514, 146);
            this.messageTextTemplateTextBox.TabIndex = 15;
            this.messageTextTemplateTextBox.Enter += new System.EventHandler(this.MessageTextTemplateTextBoxEnter);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(127, 23);
            this.label3.TabIndex = 10;
            this.label3.Text = "From &name template:";
            // 
            // fromNameTemplateTextBox
            // 
            this.fromNameTemplateTextBox.Location = new System.Drawing.Point(145, 35);
            this.fromNameTemplateTextBox.Name = "fromNameTemplateTextBox";
            this.fromNameTemplateTextBox.Size = new System.Drawing.Size(381, 20);
            this.fromNameTemplateTextBox.TabIndex = 11;
            this.fromNameTemplateTextBox.Enter += new System.EventHandler(this.FromNameTemplateTextBoxEnter);
            // 
            // templateComboBox
            // 
            this.templateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.templateComboBox.FormattingEnabled = true;
            this.templateComboBox.Location = new System.Drawing.Point(298, 274);
            this.templateComboBox.Name = "templateComboBox";
            this.templateComboBox.Size = new System.Drawing.Size(202, 21);
            this.templateComboBox.TabIndex = 16;
            this.templateComboBox.SelectedIndexChanged += new System.EventHandler(this.TemplateComboBoxSelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(261, 277);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 16);
            this.label6.TabIndex = 17;
            this.label6.Text = "in";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MailTemplateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.dontSaveButton;
            this.ClientSize = new System.Drawing.Size(538, 343);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.templateComboBox);
            this.Controls.Add(this.messageTextTemplateTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.subjectTemplateTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.fromNameTemplateTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.fromAddressTemplateTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.insertMessageFieldComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dontSaveButton);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MailTemplateDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit E-mail Message Template";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
		#endregion
    }
}
