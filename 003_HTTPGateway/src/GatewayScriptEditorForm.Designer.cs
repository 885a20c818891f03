namespace HTTPGateway
{
	partial class GatewayScriptEditorForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ImageList logImageList1;
		private System.Windows.Forms.Button compileButton;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView compileErrorsListView;
		private System.Windows.Forms.SplitContainer splitContainer;
		private Weldador.LineNumberControl lineNumberControl;
		
		/// <summary>
		/// Disposes resources used by the form.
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
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GatewayScriptEditorForm));
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.lineNumberControl = new Weldador.LineNumberControl();
			this.compileErrorsListView = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.logImageList1 = new System.Windows.Forms.ImageList(this.components);
			this.compileButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer.Location = new System.Drawing.Point(0, 0);
			this.splitContainer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer.Panel1.Controls.Add(this.lineNumberControl);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.compileErrorsListView);
			this.splitContainer.Panel2.Controls.Add(this.compileButton);
			this.splitContainer.Size = new System.Drawing.Size(1044, 597);
			this.splitContainer.SplitterDistance = 444;
			this.splitContainer.SplitterWidth = 5;
			this.splitContainer.TabIndex = 0;
			// 
			// lineNumberControl
			// 
			this.lineNumberControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lineNumberControl.Location = new System.Drawing.Point(0, 0);
			this.lineNumberControl.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
			this.lineNumberControl.Name = "lineNumberControl";
			this.lineNumberControl.Size = new System.Drawing.Size(1044, 444);
			this.lineNumberControl.TabIndex = 0;
			// 
			// compileErrorsListView
			// 
			this.compileErrorsListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.compileErrorsListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.compileErrorsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader3,
			this.columnHeader1,
			this.columnHeader2});
			this.compileErrorsListView.FullRowSelect = true;
			this.compileErrorsListView.GridLines = true;
			this.compileErrorsListView.Location = new System.Drawing.Point(4, 4);
			this.compileErrorsListView.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.compileErrorsListView.Name = "compileErrorsListView";
			this.compileErrorsListView.Size = new System.Drawing.Size(915, 139);
			this.compileErrorsListView.SmallImageList = this.logImageList1;
			this.compileErrorsListView.TabIndex = 1;
			this.compileErrorsListView.UseCompatibleStateImageBehavior = false;
			this.compileErrorsListView.View = System.Windows.Forms.View.Details;
			this.compileErrorsListView.SizeChanged += new System.EventHandler(this.CompileErrorsListViewSizeChanged);
			this.compileErrorsListView.DoubleClick += new System.EventHandler(this.CompileErrorsListViewDoubleClick);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "!";
			this.columnHeader3.Width = 20;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Line";
			this.columnHeader1.Width = 40;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Error";
			this.columnHeader2.Width = 400;
			// 
			// logImageList1
			// 
			this.logImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("logImageList1.ImageStream")));
			this.logImageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.logImageList1.Images.SetKeyName(0, "empty.png");
			this.logImageList1.Images.SetKeyName(1, "ok.png");
			this.logImageList1.Images.SetKeyName(2, "warning.png");
			this.logImageList1.Images.SetKeyName(3, "error.png");
			this.logImageList1.Images.SetKeyName(4, "info.png");
			// 
			// compileButton
			// 
			this.compileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.compileButton.Location = new System.Drawing.Point(928, 4);
			this.compileButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.compileButton.Name = "compileButton";
			this.compileButton.Size = new System.Drawing.Size(100, 28);
			this.compileButton.TabIndex = 0;
			this.compileButton.Text = "Compile";
			this.compileButton.UseVisualStyleBackColor = true;
			this.compileButton.Click += new System.EventHandler(this.CompileButtonClick);
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(928, 614);
			this.closeButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(100, 28);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// GatewayScriptEditorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(1044, 657);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.splitContainer);
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.MinimizeBox = false;
			this.Name = "GatewayScriptEditorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ScriptEditorForm";
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
