namespace HTTPGateway
{
	partial class HTTPGatewayWizardPages
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton genericHTTPGatewayRadioButton;
		private System.Windows.Forms.RadioButton httpGatewayRadioButton;
		public System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ComboBox httpGatewayComboBox;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button httpServerTestButton;
		private System.Windows.Forms.LinkLabel httpTestResultLinkLabel;
		private System.Windows.Forms.PictureBox httpStatusPictureBox;
		private System.Windows.Forms.GroupBox messageInForwardToWebsiteGroupBox;
		private System.Windows.Forms.TextBox httpWebPageTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button scriptingTestButton;
		private System.Windows.Forms.LinkLabel scriptingTestLinkLabel;
		private System.Windows.Forms.PictureBox scriptingTestPictureBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.RadioButton httpPostRadioButton;
		private System.Windows.Forms.RadioButton httpGetRadioButton;
		private System.Windows.Forms.ComboBox insertMessageFieldComboBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox httpQueryTextBox;
		private System.Windows.Forms.ImageList statusImageList;
		private System.Windows.Forms.TableLayoutPanel scriptingTableLayoutPanel;
		private System.Windows.Forms.Panel scriptingPanel;
		private System.Windows.Forms.NumericUpDown httpMaxMessageLengthNumericUpDown;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox httpMessageEncodingComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox httpAcceptResponseCheckBox;
		private System.Windows.Forms.TextBox httpAcceptedResponseTextBox;
		private System.Windows.Forms.TextBox httpPasswordTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox httpUsernameTextBox;
		private System.Windows.Forms.CheckBox httpAuthenticationCheckBox;


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HTTPGatewayWizardPages));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.httpGatewayComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.httpGatewayRadioButton = new System.Windows.Forms.RadioButton();
			this.genericHTTPGatewayRadioButton = new System.Windows.Forms.RadioButton();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.httpMaxMessageLengthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.httpMessageEncodingComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.httpPostRadioButton = new System.Windows.Forms.RadioButton();
			this.httpGetRadioButton = new System.Windows.Forms.RadioButton();
			this.insertMessageFieldComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.httpQueryTextBox = new System.Windows.Forms.TextBox();
			this.messageInForwardToWebsiteGroupBox = new System.Windows.Forms.GroupBox();
			this.httpAcceptResponseCheckBox = new System.Windows.Forms.CheckBox();
			this.httpAcceptedResponseTextBox = new System.Windows.Forms.TextBox();
			this.httpPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.httpUsernameTextBox = new System.Windows.Forms.TextBox();
			this.httpAuthenticationCheckBox = new System.Windows.Forms.CheckBox();
			this.httpWebPageTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.httpServerTestButton = new System.Windows.Forms.Button();
			this.httpTestResultLinkLabel = new System.Windows.Forms.LinkLabel();
			this.httpStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.scriptingPanel = new System.Windows.Forms.Panel();
			this.scriptingTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.scriptingTestButton = new System.Windows.Forms.Button();
			this.scriptingTestLinkLabel = new System.Windows.Forms.LinkLabel();
			this.scriptingTestPictureBox = new System.Windows.Forms.PictureBox();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			this.tabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpMaxMessageLengthNumericUpDown)).BeginInit();
			this.messageInForwardToWebsiteGroupBox.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpStatusPictureBox)).BeginInit();
			this.tabPage3.SuspendLayout();
			this.scriptingPanel.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.scriptingTestPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Controls.Add(this.tabPage2);
			this.tabControl.Controls.Add(this.tabPage3);
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Margin = new System.Windows.Forms.Padding(4);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(723, 384);
			this.tabControl.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.httpGatewayComboBox);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.httpGatewayRadioButton);
			this.tabPage1.Controls.Add(this.genericHTTPGatewayRadioButton);
			this.tabPage1.Location = new System.Drawing.Point(4, 25);
			this.tabPage1.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(4);
			this.tabPage1.Size = new System.Drawing.Size(715, 355);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "SelectGateway";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// httpGatewayComboBox
			// 
			this.httpGatewayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.httpGatewayComboBox.FormattingEnabled = true;
			this.httpGatewayComboBox.Location = new System.Drawing.Point(307, 160);
			this.httpGatewayComboBox.Name = "httpGatewayComboBox";
			this.httpGatewayComboBox.Size = new System.Drawing.Size(291, 24);
			this.httpGatewayComboBox.TabIndex = 3;
			this.httpGatewayComboBox.Click += new System.EventHandler(this.httpGatewayComboBox_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(161, 87);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 28);
			this.label1.TabIndex = 2;
			this.label1.Text = "Select HTTP gateway:";
			// 
			// httpGatewayRadioButton
			// 
			this.httpGatewayRadioButton.Location = new System.Drawing.Point(188, 156);
			this.httpGatewayRadioButton.Margin = new System.Windows.Forms.Padding(4);
			this.httpGatewayRadioButton.Name = "httpGatewayRadioButton";
			this.httpGatewayRadioButton.Size = new System.Drawing.Size(112, 30);
			this.httpGatewayRadioButton.TabIndex = 1;
			this.httpGatewayRadioButton.TabStop = true;
			this.httpGatewayRadioButton.Text = "Gateway:";
			this.httpGatewayRadioButton.UseVisualStyleBackColor = true;
			// 
			// genericHTTPGatewayRadioButton
			// 
			this.genericHTTPGatewayRadioButton.Location = new System.Drawing.Point(188, 119);
			this.genericHTTPGatewayRadioButton.Margin = new System.Windows.Forms.Padding(4);
			this.genericHTTPGatewayRadioButton.Name = "genericHTTPGatewayRadioButton";
			this.genericHTTPGatewayRadioButton.Size = new System.Drawing.Size(357, 30);
			this.genericHTTPGatewayRadioButton.TabIndex = 0;
			this.genericHTTPGatewayRadioButton.TabStop = true;
			this.genericHTTPGatewayRadioButton.Text = "Generic HTTP gateway";
			this.genericHTTPGatewayRadioButton.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox2);
			this.tabPage2.Controls.Add(this.messageInForwardToWebsiteGroupBox);
			this.tabPage2.Controls.Add(this.groupBox3);
			this.tabPage2.Location = new System.Drawing.Point(4, 25);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(715, 355);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "HTTP";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.httpMaxMessageLengthNumericUpDown);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.httpMessageEncodingComboBox);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.httpPostRadioButton);
			this.groupBox2.Controls.Add(this.httpGetRadioButton);
			this.groupBox2.Controls.Add(this.insertMessageFieldComboBox);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.httpQueryTextBox);
			this.groupBox2.Location = new System.Drawing.Point(7, 127);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(504, 212);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "HTTP query";
			// 
			// httpMaxMessageLengthNumericUpDown
			// 
			this.httpMaxMessageLengthNumericUpDown.Location = new System.Drawing.Point(430, 174);
			this.httpMaxMessageLengthNumericUpDown.Maximum = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.httpMaxMessageLengthNumericUpDown.Name = "httpMaxMessageLengthNumericUpDown";
			this.httpMaxMessageLengthNumericUpDown.Size = new System.Drawing.Size(65, 22);
			this.httpMaxMessageLengthNumericUpDown.TabIndex = 9;
			this.httpMaxMessageLengthNumericUpDown.Value = new decimal(new int[] {
			160,
			0,
			0,
			0});
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(342, 176);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(84, 17);
			this.label6.TabIndex = 8;
			this.label6.Text = "Max. length:";
			// 
			// httpMessageEncodingComboBox
			// 
			this.httpMessageEncodingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.httpMessageEncodingComboBox.FormattingEnabled = true;
			this.httpMessageEncodingComboBox.Location = new System.Drawing.Point(141, 173);
			this.httpMessageEncodingComboBox.Name = "httpMessageEncodingComboBox";
			this.httpMessageEncodingComboBox.Size = new System.Drawing.Size(195, 24);
			this.httpMessageEncodingComboBox.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(7, 176);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(131, 17);
			this.label5.TabIndex = 6;
			this.label5.Text = "Message encoding:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(7, 145);
			this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 17);
			this.label4.TabIndex = 3;
			this.label4.Text = "HTTP method:";
			// 
			// httpPostRadioButton
			// 
			this.httpPostRadioButton.Location = new System.Drawing.Point(204, 138);
			this.httpPostRadioButton.Margin = new System.Windows.Forms.Padding(4);
			this.httpPostRadioButton.Name = "httpPostRadioButton";
			this.httpPostRadioButton.Size = new System.Drawing.Size(85, 30);
			this.httpPostRadioButton.TabIndex = 5;
			this.httpPostRadioButton.TabStop = true;
			this.httpPostRadioButton.Text = "POST";
			this.httpPostRadioButton.UseVisualStyleBackColor = true;
			// 
			// httpGetRadioButton
			// 
			this.httpGetRadioButton.Location = new System.Drawing.Point(126, 138);
			this.httpGetRadioButton.Margin = new System.Windows.Forms.Padding(4);
			this.httpGetRadioButton.Name = "httpGetRadioButton";
			this.httpGetRadioButton.Size = new System.Drawing.Size(71, 30);
			this.httpGetRadioButton.TabIndex = 4;
			this.httpGetRadioButton.TabStop = true;
			this.httpGetRadioButton.Text = "GET";
			this.httpGetRadioButton.UseVisualStyleBackColor = true;
			// 
			// insertMessageFieldComboBox
			// 
			this.insertMessageFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.insertMessageFieldComboBox.FormattingEnabled = true;
			this.insertMessageFieldComboBox.Location = new System.Drawing.Point(324, 106);
			this.insertMessageFieldComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.insertMessageFieldComboBox.Name = "insertMessageFieldComboBox";
			this.insertMessageFieldComboBox.Size = new System.Drawing.Size(171, 24);
			this.insertMessageFieldComboBox.TabIndex = 2;
			this.insertMessageFieldComboBox.SelectedIndexChanged += new System.EventHandler(this.insertMessageFieldComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(138, 109);
			this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(171, 17);
			this.label3.TabIndex = 1;
			this.label3.Text = "&Insert SMS message field:";
			// 
			// httpQueryTextBox
			// 
			this.httpQueryTextBox.Location = new System.Drawing.Point(11, 22);
			this.httpQueryTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpQueryTextBox.Multiline = true;
			this.httpQueryTextBox.Name = "httpQueryTextBox";
			this.httpQueryTextBox.Size = new System.Drawing.Size(485, 76);
			this.httpQueryTextBox.TabIndex = 0;
			// 
			// messageInForwardToWebsiteGroupBox
			// 
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAcceptResponseCheckBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAcceptedResponseTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpPasswordTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.label7);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpUsernameTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAuthenticationCheckBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpWebPageTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.label2);
			this.messageInForwardToWebsiteGroupBox.Location = new System.Drawing.Point(7, 7);
			this.messageInForwardToWebsiteGroupBox.Margin = new System.Windows.Forms.Padding(4);
			this.messageInForwardToWebsiteGroupBox.Name = "messageInForwardToWebsiteGroupBox";
			this.messageInForwardToWebsiteGroupBox.Padding = new System.Windows.Forms.Padding(4);
			this.messageInForwardToWebsiteGroupBox.Size = new System.Drawing.Size(504, 115);
			this.messageInForwardToWebsiteGroupBox.TabIndex = 0;
			this.messageInForwardToWebsiteGroupBox.TabStop = false;
			this.messageInForwardToWebsiteGroupBox.Text = "HTTP server";
			// 
			// httpAcceptResponseCheckBox
			// 
			this.httpAcceptResponseCheckBox.AutoSize = true;
			this.httpAcceptResponseCheckBox.Location = new System.Drawing.Point(11, 87);
			this.httpAcceptResponseCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpAcceptResponseCheckBox.Name = "httpAcceptResponseCheckBox";
			this.httpAcceptResponseCheckBox.Size = new System.Drawing.Size(275, 21);
			this.httpAcceptResponseCheckBox.TabIndex = 6;
			this.httpAcceptResponseCheckBox.Text = "Accept when HTTP response contains:";
			this.httpAcceptResponseCheckBox.UseVisualStyleBackColor = true;
			this.httpAcceptResponseCheckBox.CheckedChanged += new System.EventHandler(this.httpAcceptResponseCheckBox_CheckedChanged);
			// 
			// httpAcceptedResponseTextBox
			// 
			this.httpAcceptedResponseTextBox.Location = new System.Drawing.Point(309, 85);
			this.httpAcceptedResponseTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpAcceptedResponseTextBox.Name = "httpAcceptedResponseTextBox";
			this.httpAcceptedResponseTextBox.Size = new System.Drawing.Size(187, 22);
			this.httpAcceptedResponseTextBox.TabIndex = 7;
			// 
			// httpPasswordTextBox
			// 
			this.httpPasswordTextBox.Location = new System.Drawing.Point(356, 56);
			this.httpPasswordTextBox.Name = "httpPasswordTextBox";
			this.httpPasswordTextBox.Size = new System.Drawing.Size(140, 22);
			this.httpPasswordTextBox.TabIndex = 5;
			this.httpPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(279, 59);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(73, 17);
			this.label7.TabIndex = 4;
			this.label7.Text = "&Password:";
			// 
			// httpUsernameTextBox
			// 
			this.httpUsernameTextBox.Location = new System.Drawing.Point(140, 56);
			this.httpUsernameTextBox.Name = "httpUsernameTextBox";
			this.httpUsernameTextBox.Size = new System.Drawing.Size(132, 22);
			this.httpUsernameTextBox.TabIndex = 3;
			// 
			// httpAuthenticationCheckBox
			// 
			this.httpAuthenticationCheckBox.AutoSize = true;
			this.httpAuthenticationCheckBox.Location = new System.Drawing.Point(11, 58);
			this.httpAuthenticationCheckBox.Name = "httpAuthenticationCheckBox";
			this.httpAuthenticationCheckBox.Size = new System.Drawing.Size(124, 21);
			this.httpAuthenticationCheckBox.TabIndex = 2;
			this.httpAuthenticationCheckBox.Text = "Authentication:";
			this.httpAuthenticationCheckBox.UseVisualStyleBackColor = true;
			this.httpAuthenticationCheckBox.CheckedChanged += new System.EventHandler(this.httpAuthenticationCheckBox_CheckedChanged);
			// 
			// httpWebPageTextBox
			// 
			this.httpWebPageTextBox.Location = new System.Drawing.Point(89, 27);
			this.httpWebPageTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpWebPageTextBox.Name = "httpWebPageTextBox";
			this.httpWebPageTextBox.Size = new System.Drawing.Size(407, 22);
			this.httpWebPageTextBox.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 30);
			this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(77, 17);
			this.label2.TabIndex = 0;
			this.label2.Text = "Web page:";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.httpServerTestButton);
			this.groupBox3.Controls.Add(this.httpTestResultLinkLabel);
			this.groupBox3.Controls.Add(this.httpStatusPictureBox);
			this.groupBox3.Location = new System.Drawing.Point(519, 7);
			this.groupBox3.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox3.Size = new System.Drawing.Size(189, 332);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			// 
			// httpServerTestButton
			// 
			this.httpServerTestButton.Location = new System.Drawing.Point(8, 16);
			this.httpServerTestButton.Margin = new System.Windows.Forms.Padding(4);
			this.httpServerTestButton.Name = "httpServerTestButton";
			this.httpServerTestButton.Size = new System.Drawing.Size(100, 28);
			this.httpServerTestButton.TabIndex = 0;
			this.httpServerTestButton.Text = "Test";
			this.httpServerTestButton.UseVisualStyleBackColor = true;
			this.httpServerTestButton.Click += new System.EventHandler(this.httpServerTestButton_Click);
			// 
			// httpTestResultLinkLabel
			// 
			this.httpTestResultLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.httpTestResultLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.httpTestResultLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.httpTestResultLinkLabel.Name = "httpTestResultLinkLabel";
			this.httpTestResultLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.httpTestResultLinkLabel.TabIndex = 1;
			this.httpTestResultLinkLabel.Text = "Click on the Test button to test the HTTP server before going to the next step.";
			this.httpTestResultLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.httpServerTestResultLinkLabel_LinkClicked);
			// 
			// httpStatusPictureBox
			// 
			this.httpStatusPictureBox.Location = new System.Drawing.Point(149, 12);
			this.httpStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpStatusPictureBox.Name = "httpStatusPictureBox";
			this.httpStatusPictureBox.Size = new System.Drawing.Size(32, 30);
			this.httpStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.httpStatusPictureBox.TabIndex = 22;
			this.httpStatusPictureBox.TabStop = false;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.scriptingPanel);
			this.tabPage3.Controls.Add(this.groupBox1);
			this.tabPage3.Location = new System.Drawing.Point(4, 25);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(715, 355);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Scripting";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// scriptingPanel
			// 
			this.scriptingPanel.Controls.Add(this.scriptingTableLayoutPanel);
			this.scriptingPanel.Location = new System.Drawing.Point(6, 19);
			this.scriptingPanel.Name = "scriptingPanel";
			this.scriptingPanel.Size = new System.Drawing.Size(506, 320);
			this.scriptingPanel.TabIndex = 8;
			// 
			// scriptingTableLayoutPanel
			// 
			this.scriptingTableLayoutPanel.AutoSize = true;
			this.scriptingTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.scriptingTableLayoutPanel.ColumnCount = 2;
			this.scriptingTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
			this.scriptingTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.scriptingTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.scriptingTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.scriptingTableLayoutPanel.Name = "scriptingTableLayoutPanel";
			this.scriptingTableLayoutPanel.RowCount = 2;
			this.scriptingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.scriptingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.scriptingTableLayoutPanel.Size = new System.Drawing.Size(506, 30);
			this.scriptingTableLayoutPanel.TabIndex = 7;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.scriptingTestButton);
			this.groupBox1.Controls.Add(this.scriptingTestLinkLabel);
			this.groupBox1.Controls.Add(this.scriptingTestPictureBox);
			this.groupBox1.Location = new System.Drawing.Point(519, 7);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(189, 332);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			// 
			// scriptingTestButton
			// 
			this.scriptingTestButton.Location = new System.Drawing.Point(8, 16);
			this.scriptingTestButton.Margin = new System.Windows.Forms.Padding(4);
			this.scriptingTestButton.Name = "scriptingTestButton";
			this.scriptingTestButton.Size = new System.Drawing.Size(100, 28);
			this.scriptingTestButton.TabIndex = 0;
			this.scriptingTestButton.Text = "Test";
			this.scriptingTestButton.UseVisualStyleBackColor = true;
			this.scriptingTestButton.Click += new System.EventHandler(this.scriptingTestButton_Click);
			// 
			// scriptingTestLinkLabel
			// 
			this.scriptingTestLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.scriptingTestLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.scriptingTestLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.scriptingTestLinkLabel.Name = "scriptingTestLinkLabel";
			this.scriptingTestLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.scriptingTestLinkLabel.TabIndex = 1;
			this.scriptingTestLinkLabel.Text = "Click on the Test button to test the HTTP gateway before going to the next step.";
			this.scriptingTestLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.scriptingTestLinkLabel_LinkClicked);
			// 
			// scriptingTestPictureBox
			// 
			this.scriptingTestPictureBox.Location = new System.Drawing.Point(149, 12);
			this.scriptingTestPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.scriptingTestPictureBox.Name = "scriptingTestPictureBox";
			this.scriptingTestPictureBox.Size = new System.Drawing.Size(32, 30);
			this.scriptingTestPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.scriptingTestPictureBox.TabIndex = 22;
			this.scriptingTestPictureBox.TabStop = false;
			// 
			// statusImageList
			// 
			this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
			this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
			this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
			// 
			// HTTPGatewayWizardPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "HTTPGatewayWizardPages";
			this.Size = new System.Drawing.Size(723, 384);
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpMaxMessageLengthNumericUpDown)).EndInit();
			this.messageInForwardToWebsiteGroupBox.ResumeLayout(false);
			this.messageInForwardToWebsiteGroupBox.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.httpStatusPictureBox)).EndInit();
			this.tabPage3.ResumeLayout(false);
			this.scriptingPanel.ResumeLayout(false);
			this.scriptingPanel.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.scriptingTestPictureBox)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
