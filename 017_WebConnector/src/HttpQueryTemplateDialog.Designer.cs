namespace WebConnector
{
    partial class HttpQueryTemplateDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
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
            this.label1 = new System.Windows.Forms.Label();
            this.messageTemplateTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.insertMessageFieldComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.saveButton.Location = new System.Drawing.Point(261, 202);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 0;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            // 
            // dontSaveButton
            // 
            this.dontSaveButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dontSaveButton.Location = new System.Drawing.Point(342, 202);
            this.dontSaveButton.Name = "dontSaveButton";
            this.dontSaveButton.Size = new System.Drawing.Size(75, 23);
            this.dontSaveButton.TabIndex = 1;
            this.dontSaveButton.Text = "Don\'t save";
            this.dontSaveButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(405, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "&HTTP query template:";
            // 
            // messageTemplateTextBox
            // 
            this.messageTemplateTextBox.Location = new System.Drawing.Point(12, 28);
            this.messageTemplateTextBox.Multiline = true;
            this.messageTemplateTextBox.Name = "messageTemplateTextBox";
            this.messageTemplateTextBox.Size = new System.Drawing.Size(405, 140);
            this.messageTemplateTextBox.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 177);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "&Insert message field:";
            // 
            // insertMessageFieldComboBox
            // 
            this.insertMessageFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.insertMessageFieldComboBox.FormattingEnabled = true;
            this.insertMessageFieldComboBox.Location = new System.Drawing.Point(128, 174);
            this.insertMessageFieldComboBox.Name = "insertMessageFieldComboBox";
            this.insertMessageFieldComboBox.Size = new System.Drawing.Size(121, 21);
            this.insertMessageFieldComboBox.TabIndex = 5;
            this.insertMessageFieldComboBox.SelectedIndexChanged += new System.EventHandler(this.InsertMessageFieldComboBoxSelectedIndexChanged);
            // 
            // HttpQueryTemplateDialog
            // 
            this.AcceptButton = this.saveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.dontSaveButton;
            this.ClientSize = new System.Drawing.Size(429, 237);
            this.Controls.Add(this.insertMessageFieldComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.messageTemplateTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dontSaveButton);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HttpQueryTemplateDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit HTTP Query Template";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox messageTemplateTextBox;
        private System.Windows.Forms.ComboBox insertMessageFieldComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button dontSaveButton;
        private System.Windows.Forms.Button saveButton;
    }
}
