namespace HTTPGateway
{
	partial class HTTPGatewayDialogPages
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HTTPGatewayDialogPages));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.httpTabPage = new System.Windows.Forms.TabPage();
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
			this.httpPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.httpUsernameTextBox = new System.Windows.Forms.TextBox();
			this.httpAuthenticationCheckBox = new System.Windows.Forms.CheckBox();
			this.httpAcceptResponseCheckBox = new System.Windows.Forms.CheckBox();
			this.httpAcceptedResponseTextBox = new System.Windows.Forms.TextBox();
			this.httpWebPageTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.httpTestButton = new System.Windows.Forms.Button();
			this.httpTestResultLinkLabel = new System.Windows.Forms.LinkLabel();
			this.httpStatusPictureBox = new System.Windows.Forms.PictureBox();
			this.scriptTabPage = new System.Windows.Forms.TabPage();
			this.scriptingPanel = new System.Windows.Forms.Panel();
			this.scriptingTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.scriptingTestButton = new System.Windows.Forms.Button();
			this.scriptingTestLinkLabel = new System.Windows.Forms.LinkLabel();
			this.scriptingTestPictureBox = new System.Windows.Forms.PictureBox();
			this.editScriptLinkLabel = new System.Windows.Forms.LinkLabel();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.advancedPropertyGrid = new Weldador.FilteredPropertyGrid();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			this.tabControl.SuspendLayout();
			this.httpTabPage.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpMaxMessageLengthNumericUpDown)).BeginInit();
			this.messageInForwardToWebsiteGroupBox.SuspendLayout();
			this.groupBox12.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpStatusPictureBox)).BeginInit();
			this.scriptTabPage.SuspendLayout();
			this.scriptingPanel.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.scriptingTestPictureBox)).BeginInit();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.httpTabPage);
			this.tabControl.Controls.Add(this.scriptTabPage);
			this.tabControl.Controls.Add(this.tabPage3);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Margin = new System.Windows.Forms.Padding(4);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(660, 422);
			this.tabControl.TabIndex = 0;
			this.tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
			// 
			// httpTabPage
			// 
			this.httpTabPage.Controls.Add(this.groupBox2);
			this.httpTabPage.Controls.Add(this.messageInForwardToWebsiteGroupBox);
			this.httpTabPage.Controls.Add(this.groupBox12);
			this.httpTabPage.Location = new System.Drawing.Point(4, 25);
			this.httpTabPage.Name = "httpTabPage";
			this.httpTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.httpTabPage.Size = new System.Drawing.Size(652, 393);
			this.httpTabPage.TabIndex = 3;
			this.httpTabPage.Text = "SMS server";
			this.httpTabPage.UseVisualStyleBackColor = true;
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
			this.groupBox2.Location = new System.Drawing.Point(7, 129);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(447, 208);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "HTTP query";
			// 
			// httpMaxMessageLengthNumericUpDown
			// 
			this.httpMaxMessageLengthNumericUpDown.Location = new System.Drawing.Point(373, 176);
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
			this.label6.Location = new System.Drawing.Point(311, 177);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(56, 17);
			this.label6.TabIndex = 8;
			this.label6.Text = "Length:";
			// 
			// httpMessageEncodingComboBox
			// 
			this.httpMessageEncodingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.httpMessageEncodingComboBox.FormattingEnabled = true;
			this.httpMessageEncodingComboBox.Location = new System.Drawing.Point(141, 174);
			this.httpMessageEncodingComboBox.Name = "httpMessageEncodingComboBox";
			this.httpMessageEncodingComboBox.Size = new System.Drawing.Size(164, 24);
			this.httpMessageEncodingComboBox.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(7, 177);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(131, 17);
			this.label5.TabIndex = 6;
			this.label5.Text = "Message encoding:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(7, 149);
			this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 17);
			this.label4.TabIndex = 3;
			this.label4.Text = "HTTP method:";
			// 
			// httpPostRadioButton
			// 
			this.httpPostRadioButton.Location = new System.Drawing.Point(204, 142);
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
			this.httpGetRadioButton.Location = new System.Drawing.Point(126, 142);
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
			this.insertMessageFieldComboBox.Location = new System.Drawing.Point(267, 110);
			this.insertMessageFieldComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.insertMessageFieldComboBox.Name = "insertMessageFieldComboBox";
			this.insertMessageFieldComboBox.Size = new System.Drawing.Size(171, 24);
			this.insertMessageFieldComboBox.TabIndex = 2;
			this.insertMessageFieldComboBox.SelectedIndexChanged += new System.EventHandler(this.insertMessageFieldComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(81, 113);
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
			this.httpQueryTextBox.Size = new System.Drawing.Size(428, 80);
			this.httpQueryTextBox.TabIndex = 0;
			// 
			// messageInForwardToWebsiteGroupBox
			// 
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpPasswordTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.label7);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpUsernameTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAuthenticationCheckBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAcceptResponseCheckBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpAcceptedResponseTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.httpWebPageTextBox);
			this.messageInForwardToWebsiteGroupBox.Controls.Add(this.label2);
			this.messageInForwardToWebsiteGroupBox.Location = new System.Drawing.Point(7, 5);
			this.messageInForwardToWebsiteGroupBox.Margin = new System.Windows.Forms.Padding(4);
			this.messageInForwardToWebsiteGroupBox.Name = "messageInForwardToWebsiteGroupBox";
			this.messageInForwardToWebsiteGroupBox.Padding = new System.Windows.Forms.Padding(4);
			this.messageInForwardToWebsiteGroupBox.Size = new System.Drawing.Size(447, 117);
			this.messageInForwardToWebsiteGroupBox.TabIndex = 0;
			this.messageInForwardToWebsiteGroupBox.TabStop = false;
			this.messageInForwardToWebsiteGroupBox.Text = "HTTP server";
			// 
			// httpPasswordTextBox
			// 
			this.httpPasswordTextBox.Location = new System.Drawing.Point(328, 57);
			this.httpPasswordTextBox.Name = "httpPasswordTextBox";
			this.httpPasswordTextBox.Size = new System.Drawing.Size(110, 22);
			this.httpPasswordTextBox.TabIndex = 5;
			this.httpPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(249, 60);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(73, 17);
			this.label7.TabIndex = 4;
			this.label7.Text = "&Password:";
			// 
			// httpUsernameTextBox
			// 
			this.httpUsernameTextBox.Location = new System.Drawing.Point(133, 57);
			this.httpUsernameTextBox.Name = "httpUsernameTextBox";
			this.httpUsernameTextBox.Size = new System.Drawing.Size(110, 22);
			this.httpUsernameTextBox.TabIndex = 3;
			// 
			// httpAuthenticationCheckBox
			// 
			this.httpAuthenticationCheckBox.AutoSize = true;
			this.httpAuthenticationCheckBox.Location = new System.Drawing.Point(11, 59);
			this.httpAuthenticationCheckBox.Name = "httpAuthenticationCheckBox";
			this.httpAuthenticationCheckBox.Size = new System.Drawing.Size(124, 21);
			this.httpAuthenticationCheckBox.TabIndex = 2;
			this.httpAuthenticationCheckBox.Text = "Authentication:";
			this.httpAuthenticationCheckBox.UseVisualStyleBackColor = true;
			this.httpAuthenticationCheckBox.CheckedChanged += new System.EventHandler(this.httpAuthenticationCheckBox_CheckedChanged);
			// 
			// httpAcceptResponseCheckBox
			// 
			this.httpAcceptResponseCheckBox.AutoSize = true;
			this.httpAcceptResponseCheckBox.Location = new System.Drawing.Point(11, 88);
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
			this.httpAcceptedResponseTextBox.Location = new System.Drawing.Point(297, 86);
			this.httpAcceptedResponseTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpAcceptedResponseTextBox.Name = "httpAcceptedResponseTextBox";
			this.httpAcceptedResponseTextBox.Size = new System.Drawing.Size(141, 22);
			this.httpAcceptedResponseTextBox.TabIndex = 7;
			// 
			// httpWebPageTextBox
			// 
			this.httpWebPageTextBox.Location = new System.Drawing.Point(88, 28);
			this.httpWebPageTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpWebPageTextBox.Name = "httpWebPageTextBox";
			this.httpWebPageTextBox.Size = new System.Drawing.Size(350, 22);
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
			// groupBox12
			// 
			this.groupBox12.Controls.Add(this.httpTestButton);
			this.groupBox12.Controls.Add(this.httpTestResultLinkLabel);
			this.groupBox12.Controls.Add(this.httpStatusPictureBox);
			this.groupBox12.Location = new System.Drawing.Point(461, 5);
			this.groupBox12.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox12.Name = "groupBox12";
			this.groupBox12.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox12.Size = new System.Drawing.Size(189, 332);
			this.groupBox12.TabIndex = 2;
			this.groupBox12.TabStop = false;
			// 
			// httpTestButton
			// 
			this.httpTestButton.Location = new System.Drawing.Point(8, 16);
			this.httpTestButton.Margin = new System.Windows.Forms.Padding(4);
			this.httpTestButton.Name = "httpTestButton";
			this.httpTestButton.Size = new System.Drawing.Size(100, 28);
			this.httpTestButton.TabIndex = 0;
			this.httpTestButton.Text = "Test";
			this.httpTestButton.UseVisualStyleBackColor = true;
			this.httpTestButton.Click += new System.EventHandler(this.httpTestButton_Click);
			// 
			// httpTestResultLinkLabel
			// 
			this.httpTestResultLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.httpTestResultLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.httpTestResultLinkLabel.Name = "httpTestResultLinkLabel";
			this.httpTestResultLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.httpTestResultLinkLabel.TabIndex = 1;
			this.httpTestResultLinkLabel.TabStop = true;
			this.httpTestResultLinkLabel.Text = "View log";
			this.httpTestResultLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.httpTestResultLinkLabel_LinkClicked);
			// 
			// httpStatusPictureBox
			// 
			this.httpStatusPictureBox.Location = new System.Drawing.Point(149, 16);
			this.httpStatusPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.httpStatusPictureBox.Name = "httpStatusPictureBox";
			this.httpStatusPictureBox.Size = new System.Drawing.Size(32, 30);
			this.httpStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.httpStatusPictureBox.TabIndex = 22;
			this.httpStatusPictureBox.TabStop = false;
			// 
			// scriptTabPage
			// 
			this.scriptTabPage.Controls.Add(this.scriptingPanel);
			this.scriptTabPage.Controls.Add(this.groupBox1);
			this.scriptTabPage.Controls.Add(this.editScriptLinkLabel);
			this.scriptTabPage.Location = new System.Drawing.Point(4, 25);
			this.scriptTabPage.Margin = new System.Windows.Forms.Padding(4);
			this.scriptTabPage.Name = "scriptTabPage";
			this.scriptTabPage.Padding = new System.Windows.Forms.Padding(4);
			this.scriptTabPage.Size = new System.Drawing.Size(652, 393);
			this.scriptTabPage.TabIndex = 1;
			this.scriptTabPage.Text = "Scripting";
			this.scriptTabPage.UseVisualStyleBackColor = true;
			// 
			// scriptingPanel
			// 
			this.scriptingPanel.AutoScroll = true;
			this.scriptingPanel.Controls.Add(this.scriptingTableLayoutPanel);
			this.scriptingPanel.Location = new System.Drawing.Point(7, 21);
			this.scriptingPanel.Name = "scriptingPanel";
			this.scriptingPanel.Size = new System.Drawing.Size(447, 316);
			this.scriptingPanel.TabIndex = 6;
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
			this.scriptingTableLayoutPanel.RowCount = 1;
			this.scriptingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.scriptingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.scriptingTableLayoutPanel.Size = new System.Drawing.Size(447, 30);
			this.scriptingTableLayoutPanel.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.scriptingTestButton);
			this.groupBox1.Controls.Add(this.scriptingTestLinkLabel);
			this.groupBox1.Controls.Add(this.scriptingTestPictureBox);
			this.groupBox1.Location = new System.Drawing.Point(461, 5);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(189, 332);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			// 
			// scriptingTestButton
			// 
			this.scriptingTestButton.Location = new System.Drawing.Point(8, 16);
			this.scriptingTestButton.Margin = new System.Windows.Forms.Padding(4);
			this.scriptingTestButton.Name = "scriptingTestButton";
			this.scriptingTestButton.Size = new System.Drawing.Size(100, 28);
			this.scriptingTestButton.TabIndex = 1;
			this.scriptingTestButton.Text = "Test";
			this.scriptingTestButton.UseVisualStyleBackColor = true;
			this.scriptingTestButton.Click += new System.EventHandler(this.scriptingTestButton_Click);
			// 
			// scriptingTestLinkLabel
			// 
			this.scriptingTestLinkLabel.Location = new System.Drawing.Point(8, 49);
			this.scriptingTestLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.scriptingTestLinkLabel.Name = "scriptingTestLinkLabel";
			this.scriptingTestLinkLabel.Size = new System.Drawing.Size(173, 278);
			this.scriptingTestLinkLabel.TabIndex = 0;
			this.scriptingTestLinkLabel.TabStop = true;
			this.scriptingTestLinkLabel.Text = "View log";
			this.scriptingTestLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.scriptingTestLinkLabel_LinkClicked);
			// 
			// scriptingTestPictureBox
			// 
			this.scriptingTestPictureBox.Location = new System.Drawing.Point(149, 16);
			this.scriptingTestPictureBox.Margin = new System.Windows.Forms.Padding(4);
			this.scriptingTestPictureBox.Name = "scriptingTestPictureBox";
			this.scriptingTestPictureBox.Size = new System.Drawing.Size(32, 30);
			this.scriptingTestPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.scriptingTestPictureBox.TabIndex = 22;
			this.scriptingTestPictureBox.TabStop = false;
			// 
			// editScriptLinkLabel
			// 
			this.editScriptLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.editScriptLinkLabel.Location = new System.Drawing.Point(4, 361);
			this.editScriptLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.editScriptLinkLabel.Name = "editScriptLinkLabel";
			this.editScriptLinkLabel.Size = new System.Drawing.Size(302, 28);
			this.editScriptLinkLabel.TabIndex = 0;
			this.editScriptLinkLabel.TabStop = true;
			this.editScriptLinkLabel.Text = "Edit script";
			this.editScriptLinkLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.editScriptLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.EditScriptLinkLabelLinkClicked);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.advancedPropertyGrid);
			this.tabPage3.Location = new System.Drawing.Point(4, 25);
			this.tabPage3.Margin = new System.Windows.Forms.Padding(4);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(4);
			this.tabPage3.Size = new System.Drawing.Size(652, 393);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Advanced";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// advancedPropertyGrid
			// 
			this.advancedPropertyGrid.BrowsableProperties = null;
			this.advancedPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.advancedPropertyGrid.HiddenAttributes = null;
			this.advancedPropertyGrid.HiddenProperties = null;
			this.advancedPropertyGrid.Location = new System.Drawing.Point(4, 4);
			this.advancedPropertyGrid.Margin = new System.Windows.Forms.Padding(4);
			this.advancedPropertyGrid.Name = "advancedPropertyGrid";
			this.advancedPropertyGrid.Size = new System.Drawing.Size(644, 385);
			this.advancedPropertyGrid.TabIndex = 1;
			this.advancedPropertyGrid.ToolbarVisible = false;
			// 
			// statusImageList
			// 
			this.statusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImageList.ImageStream")));
			this.statusImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.statusImageList.Images.SetKeyName(0, "Check-24x24.png");
			this.statusImageList.Images.SetKeyName(1, "Remove-32x32.png");
			// 
			// HTTPGatewayDialogPages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "HTTPGatewayDialogPages";
			this.Size = new System.Drawing.Size(660, 422);
			this.tabControl.ResumeLayout(false);
			this.httpTabPage.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.httpMaxMessageLengthNumericUpDown)).EndInit();
			this.messageInForwardToWebsiteGroupBox.ResumeLayout(false);
			this.messageInForwardToWebsiteGroupBox.PerformLayout();
			this.groupBox12.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.httpStatusPictureBox)).EndInit();
			this.scriptTabPage.ResumeLayout(false);
			this.scriptingPanel.ResumeLayout(false);
			this.scriptingPanel.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.scriptingTestPictureBox)).EndInit();
			this.tabPage3.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.LinkLabel editScriptLinkLabel;
		private System.Windows.Forms.ImageList statusImageList;
		private Weldador.FilteredPropertyGrid advancedPropertyGrid;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TabPage scriptTabPage;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage httpTabPage;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.Button httpTestButton;
		private System.Windows.Forms.LinkLabel httpTestResultLinkLabel;
		private System.Windows.Forms.PictureBox httpStatusPictureBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.RadioButton httpPostRadioButton;
		private System.Windows.Forms.RadioButton httpGetRadioButton;
		private System.Windows.Forms.ComboBox insertMessageFieldComboBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox httpQueryTextBox;
		private System.Windows.Forms.GroupBox messageInForwardToWebsiteGroupBox;
		private System.Windows.Forms.CheckBox httpAcceptResponseCheckBox;
		private System.Windows.Forms.TextBox httpAcceptedResponseTextBox;
		private System.Windows.Forms.TextBox httpWebPageTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button scriptingTestButton;
		private System.Windows.Forms.LinkLabel scriptingTestLinkLabel;
		private System.Windows.Forms.PictureBox scriptingTestPictureBox;
		private System.Windows.Forms.Panel scriptingPanel;
		private System.Windows.Forms.TableLayoutPanel scriptingTableLayoutPanel;
		private System.Windows.Forms.NumericUpDown httpMaxMessageLengthNumericUpDown;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox httpMessageEncodingComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox httpPasswordTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox httpUsernameTextBox;
		private System.Windows.Forms.CheckBox httpAuthenticationCheckBox;
	}
}
