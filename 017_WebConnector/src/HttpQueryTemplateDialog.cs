/*
 * Lets the user edit an HTTP query template in a multiline text box and insert bracketed
 * placeholder tokens picked from a drop-down list. The constructor fills the list, and the
 * selection handler maps each list index to its token and writes it into the text box. Callers set
 * and read the template through HttpQueryTemplate around showing the dialog, which closes with OK
 * or Cancel from its two buttons.
 */
using System;
using System.Windows.Forms;

namespace WebConnector
{
    public partial class HttpQueryTemplateDialog : Form
    {
        public HttpQueryTemplateDialog()
        {
            InitializeComponent();

            // Index 0 is a prompt that the handler ignores; the order of the items after it must
            // match the case numbers in the handler, or the wrong token is inserted.
            insertMessageFieldComboBox.Items.Add("<select field>");
            insertMessageFieldComboBox.Items.Add("From");
            insertMessageFieldComboBox.Items.Add("To");
            insertMessageFieldComboBox.Items.Add("Message text");
            insertMessageFieldComboBox.Items.Add("Message type");
            insertMessageFieldComboBox.Items.Add("SMSC number");
            insertMessageFieldComboBox.Items.Add("SMS PDU");
            insertMessageFieldComboBox.Items.Add("Gateway");
            insertMessageFieldComboBox.Items.Add("Send date");
            insertMessageFieldComboBox.Items.Add("Send time");
            insertMessageFieldComboBox.Items.Add("Receive date");
            insertMessageFieldComboBox.Items.Add("Receive time");
            insertMessageFieldComboBox.Items.Add("Message ID");
            insertMessageFieldComboBox.Items.Add("Message part");
            insertMessageFieldComboBox.Items.Add("Received message parts");
            insertMessageFieldComboBox.Items.Add("Total message parts");
            // Moving from no selection to index 0 raises SelectedIndexChanged, which does nothing
            // for index 0.
            insertMessageFieldComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Passes straight through to the text box, with no parsing or checking of the tokens.
        /// </summary>
        public string HttpQueryTemplate
        {
            get { return messageTemplateTextBox.Text; }
            set { messageTemplateTextBox.Text = value; }
        }

        /// <summary>
        /// Assigning SelectedText replaces any selected text, or inserts at the caret if nothing is
        /// selected; for example, choosing "To" (index 2) inserts "[to]".
        /// </summary>
        private void InsertMessageFieldComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (insertMessageFieldComboBox.SelectedIndex > 0)
            {
                switch (insertMessageFieldComboBox.SelectedIndex)
                {
                    case 1: messageTemplateTextBox.SelectedText = "[from]"; break;
                    case 2: messageTemplateTextBox.SelectedText = "[to]"; break;
                    case 3: messageTemplateTextBox.SelectedText = "[message-text]"; break;
                    case 4: messageTemplateTextBox.SelectedText = "[message-type]"; break;
                    case 5: messageTemplateTextBox.SelectedText = "[sms-smsc]"; break;
                    case 6: messageTemplateTextBox.SelectedText = "[sms-pdu]"; break;
                    case 7: messageTemplateTextBox.SelectedText = "[gateway]"; break;
                    case 8: messageTemplateTextBox.SelectedText = "[send-date]"; break;
                    case 9: messageTemplateTextBox.SelectedText = "[send-time]"; break;
                    case 10: messageTemplateTextBox.SelectedText = "[receive-date]"; break;
                    case 11: messageTemplateTextBox.SelectedText = "[receive-time]"; break;
                    case 12: messageTemplateTextBox.SelectedText = "[message-id]"; break;
                    case 13: messageTemplateTextBox.SelectedText = "[message-part]"; break;
                    case 14: messageTemplateTextBox.SelectedText = "[received-message-parts]"; break;
                    case 15: messageTemplateTextBox.SelectedText = "[total-message-parts]"; break;
                }
            }
        }
    }
}
