using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Weldador;

namespace ProtocolConnector {
	public partial class ProtocolConnectorStatusPanel : UserControl {
    private IContainer components;
    private System.Windows.Forms.Label protocolLabel;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.GroupBox groupBox9;
    private System.Windows.Forms.Label logCommunicationLabel;
    private System.Windows.Forms.LinkLabel logCommunicationLinkLabel;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label sentMessagesLabel;
    private System.Windows.Forms.Label label25;
    private System.Windows.Forms.Label receivedMessagesLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label failedMessagesLabel;
    private Weldador.ListViewNF gatewayListView;
    private System.Windows.Forms.Label statusLabel;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label sendEnabledLabel;
    private System.Windows.Forms.Label receiveEnabledLabel;
    private System.Windows.Forms.GroupBox groupBox5;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.GroupBox groupBox4;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.TabPage statusTabPage;
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.Label connectionLabel;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label connectedSinceLabel;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label connectorIdLabel;
    private System.Windows.Forms.Label label6;

		#region InitializeComponent
    private void InitializeComponent() {
      this.tabControl = new System.Windows.Forms.TabControl();
      this.statusTabPage = new System.Windows.Forms.TabPage();
      this.groupBox9 = new System.Windows.Forms.GroupBox();
      this.logCommunicationLabel = new System.Windows.Forms.Label();
      this.logCommunicationLinkLabel = new System.Windows.Forms.LinkLabel();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.gatewayListView = new Weldador.ListViewNF();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.groupBox5 = new System.Windows.Forms.GroupBox();
      this.connectorIdLabel = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.connectionLabel = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.protocolLabel = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.receiveEnabledLabel = new System.Windows.Forms.Label();
      this.sendEnabledLabel = new System.Windows.Forms.Label();
      this.label12 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.statusLabel = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.connectedSinceLabel = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.failedMessagesLabel = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.receivedMessagesLabel = new System.Windows.Forms.Label();
      this.label25 = new System.Windows.Forms.Label();
      this.sentMessagesLabel = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.tabControl.SuspendLayout();
      this.statusTabPage.SuspendLayout();
      this.groupBox9.SuspendLayout();
      this.groupBox4.SuspendLayout();
      this.groupBox5.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.statusTabPage);
      this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl.Location = new System.Drawing.Point(0, 0);
      this.tabControl.Margin = new System.Windows.Forms.Padding(4);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(824, 569);
      this.tabControl.TabIndex = 0;
      // 
      // statusTabPage
      // 
      this.statusTabPage.Controls.Add(this.groupBox9);
      this.statusTabPage.Controls.Add(this.groupBox4);
      this.statusTabPage.Controls.Add(this.groupBox5);
      this.statusTabPage.Controls.Add(this.groupBox2);
      this.statusTabPage.Controls.Add(this.groupBox1);
      this.statusTabPage.Location = new System.Drawing.Point(4, 25);
      this.statusTabPage.Margin = new System.Windows.Forms.Padding(4);
      this.statusTabPage.Name = "statusTabPage";
      this.statusTabPage.Padding = new System.Windows.Forms.Padding(4);
      this.statusTabPage.Size = new System.Drawing.Size(816, 540);
      this.statusTabPage.TabIndex = 0;
      this.statusTabPage.Text = "Status";
      this.statusTabPage.UseVisualStyleBackColor = true;
      // 
      // groupBox9
      // 
      this.groupBox9.Controls.Add(this.logCommunicationLabel);
      this.groupBox9.Controls.Add(this.logCommunicationLinkLabel);
      this.groupBox9.Location = new System.Drawing.Point(360, 7);
      this.groupBox9.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox9.Name = "groupBox9";
      this.groupBox9.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox9.Size = new System.Drawing.Size(344, 49);
      this.groupBox9.TabIndex = 3;
      this.groupBox9.TabStop = false;
      this.groupBox9.Text = "Communication log";
      // 
      // logCommunicationLabel
      // 
      this.logCommunicationLabel.Location = new System.Drawing.Point(8, 20);
      this.logCommunicationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.logCommunicationLabel.Name = "logCommunicationLabel";
      this.logCommunicationLabel.Size = new System.Drawing.Size(133, 20);
      this.logCommunicationLabel.TabIndex = 0;
      this.logCommunicationLabel.Text = "-";
      // 
      // logCommunicationLinkLabel
      // 
      this.logCommunicationLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
      this.logCommunicationLinkLabel.Location = new System.Drawing.Point(168, 20);
      this.logCommunicationLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.logCommunicationLinkLabel.Name = "logCommunicationLinkLabel";
      this.logCommunicationLinkLabel.Size = new System.Drawing.Size(167, 20);
      this.logCommunicationLinkLabel.TabIndex = 1;
      this.logCommunicationLinkLabel.Text = "-";
      this.logCommunicationLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.logCommunicationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LogCommunicationLinkLabelLinkClicked);
      // 
      // groupBox4
      // 
      this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
      this.groupBox4.Controls.Add(this.gatewayListView);
      this.groupBox4.Location = new System.Drawing.Point(8, 199);
      this.groupBox4.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox4.Size = new System.Drawing.Size(344, 333);
      this.groupBox4.TabIndex = 2;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Routing to gateway(s)";
      // 
      // gatewayListView
      // 
      this.gatewayListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.gatewayListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
      this.gatewayListView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gatewayListView.FullRowSelect = true;
      this.gatewayListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.gatewayListView.Location = new System.Drawing.Point(4, 19);
      this.gatewayListView.Margin = new System.Windows.Forms.Padding(4);
      this.gatewayListView.Name = "gatewayListView";
      this.gatewayListView.ShowItemToolTips = true;
      this.gatewayListView.Size = new System.Drawing.Size(336, 310);
      this.gatewayListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.gatewayListView.TabIndex = 0;
      this.gatewayListView.UseCompatibleStateImageBehavior = false;
      this.gatewayListView.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Width = 220;
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.connectorIdLabel);
      this.groupBox5.Controls.Add(this.label6);
      this.groupBox5.Controls.Add(this.connectionLabel);
      this.groupBox5.Controls.Add(this.label4);
      this.groupBox5.Controls.Add(this.protocolLabel);
      this.groupBox5.Controls.Add(this.label2);
      this.groupBox5.Controls.Add(this.receiveEnabledLabel);
      this.groupBox5.Controls.Add(this.sendEnabledLabel);
      this.groupBox5.Controls.Add(this.label12);
      this.groupBox5.Controls.Add(this.label11);
      this.groupBox5.Location = new System.Drawing.Point(8, 64);
      this.groupBox5.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox5.Name = "groupBox5";
      this.groupBox5.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox5.Size = new System.Drawing.Size(344, 127);
      this.groupBox5.TabIndex = 1;
      this.groupBox5.TabStop = false;
      this.groupBox5.Text = "Connector properties";
      // 
      // connectorIdLabel
      // 
      this.connectorIdLabel.Location = new System.Drawing.Point(109, 20);
      this.connectorIdLabel.Name = "connectorIdLabel";
      this.connectorIdLabel.Size = new System.Drawing.Size(223, 20);
      this.connectorIdLabel.TabIndex = 33;
      this.connectorIdLabel.Text = "-";
      // 
      // label6
      // 
      this.label6.Location = new System.Drawing.Point(8, 20);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(94, 20);
      this.label6.TabIndex = 32;
      this.label6.Text = "Connector ID:";
      // 
      // connectionLabel
      // 
      this.connectionLabel.Location = new System.Drawing.Point(109, 100);
      this.connectionLabel.Name = "connectionLabel";
      this.connectionLabel.Size = new System.Drawing.Size(223, 20);
      this.connectionLabel.TabIndex = 7;
      this.connectionLabel.Text = "-";
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(8, 100);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(89, 23);
      this.label4.TabIndex = 6;
      this.label4.Text = "Connection:";
      // 
      // protocolLabel
      // 
      this.protocolLabel.Location = new System.Drawing.Point(109, 80);
      this.protocolLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.protocolLabel.Name = "protocolLabel";
      this.protocolLabel.Size = new System.Drawing.Size(223, 20);
      this.protocolLabel.TabIndex = 5;
      this.protocolLabel.Text = "-";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(8, 80);
      this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(81, 20);
      this.label2.TabIndex = 4;
      this.label2.Text = "Protocol:";
      // 
      // receiveEnabledLabel
      // 
      this.receiveEnabledLabel.Location = new System.Drawing.Point(109, 60);
      this.receiveEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.receiveEnabledLabel.Name = "receiveEnabledLabel";
      this.receiveEnabledLabel.Size = new System.Drawing.Size(223, 20);
      this.receiveEnabledLabel.TabIndex = 3;
      this.receiveEnabledLabel.Text = "-";
      // 
      // sendEnabledLabel
      // 
      this.sendEnabledLabel.Location = new System.Drawing.Point(109, 40);
      this.sendEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.sendEnabledLabel.Name = "sendEnabledLabel";
      this.sendEnabledLabel.Size = new System.Drawing.Size(223, 20);
      this.sendEnabledLabel.TabIndex = 1;
      this.sendEnabledLabel.Text = "-";
      // 
      // label12
      // 
      this.label12.Location = new System.Drawing.Point(8, 40);
      this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label12.Name = "label12";
      this.label12.Size = new System.Drawing.Size(81, 20);
      this.label12.TabIndex = 0;
      this.label12.Text = "Send:";
      // 
      // label11
      // 
      this.label11.Location = new System.Drawing.Point(8, 60);
      this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(81, 20);
      this.label11.TabIndex = 2;
      this.label11.Text = "Receive:";
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.statusLabel);
      this.groupBox2.Location = new System.Drawing.Point(8, 7);
      this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox2.Size = new System.Drawing.Size(344, 49);
      this.groupBox2.TabIndex = 0;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Status";
      // 
      // statusLabel
      // 
      this.statusLabel.Location = new System.Drawing.Point(8, 20);
      this.statusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.statusLabel.Name = "statusLabel";
      this.statusLabel.Size = new System.Drawing.Size(300, 20);
      this.statusLabel.TabIndex = 0;
      this.statusLabel.Text = "Not active";
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.connectedSinceLabel);
      this.groupBox1.Controls.Add(this.label5);
      this.groupBox1.Controls.Add(this.failedMessagesLabel);
      this.groupBox1.Controls.Add(this.label3);
      this.groupBox1.Controls.Add(this.receivedMessagesLabel);
      this.groupBox1.Controls.Add(this.label25);
      this.groupBox1.Controls.Add(this.sentMessagesLabel);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Location = new System.Drawing.Point(360, 64);
      this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox1.Size = new System.Drawing.Size(344, 104);
      this.groupBox1.TabIndex = 4;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Statistics";
      // 
      // connectedSinceLabel
      // 
      this.connectedSinceLabel.Location = new System.Drawing.Point(169, 20);
      this.connectedSinceLabel.Name = "connectedSinceLabel";
      this.connectedSinceLabel.Size = new System.Drawing.Size(166, 18);
      this.connectedSinceLabel.TabIndex = 1;
      this.connectedSinceLabel.Text = "-";
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(8, 20);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(161, 18);
      this.label5.TabIndex = 0;
      this.label5.Text = "Connected since:";
      // 
      // failedMessagesLabel
      // 
      this.failedMessagesLabel.Location = new System.Drawing.Point(169, 80);
      this.failedMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.failedMessagesLabel.Name = "failedMessagesLabel";
      this.failedMessagesLabel.Size = new System.Drawing.Size(167, 18);
      this.failedMessagesLabel.TabIndex = 7;
      this.failedMessagesLabel.Text = "-";
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(8, 80);
      this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(161, 18);
      this.label3.TabIndex = 6;
      this.label3.Text = "Messages failed:";
      // 
      // receivedMessagesLabel
      // 
      this.receivedMessagesLabel.Location = new System.Drawing.Point(169, 60);
      this.receivedMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.receivedMessagesLabel.Name = "receivedMessagesLabel";
      this.receivedMessagesLabel.Size = new System.Drawing.Size(167, 18);
      this.receivedMessagesLabel.TabIndex = 5;
      this.receivedMessagesLabel.Text = "-";
      // 
      // label25
      // 
      this.label25.Location = new System.Drawing.Point(8, 60);
      this.label25.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label25.Name = "label25";
      this.label25.Size = new System.Drawing.Size(161, 18);
      this.label25.TabIndex = 4;
      this.label25.Text = "Messages received:";
      // 
      // sentMessagesLabel
      // 
      this.sentMessagesLabel.Location = new System.Drawing.Point(168, 40);
      this.sentMessagesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.sentMessagesLabel.Name = "sentMessagesLabel";
      this.sentMessagesLabel.Size = new System.Drawing.Size(167, 18);
      this.sentMessagesLabel.TabIndex = 3;
      this.sentMessagesLabel.Text = "-";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(8, 39);
      this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(161, 18);
      this.label1.TabIndex = 2;
      this.label1.Text = "Messages sent";
      // 
      // ProtocolConnectorStatusPanel
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tabControl);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "ProtocolConnectorStatusPanel";
      this.Size = new System.Drawing.Size(824, 569);
      this.Load += new System.EventHandler(this.ProtocolConnectorStatusPanel_Load);
      this.Resize += new System.EventHandler(this.ProtocolConnectorStatusPanelResize);
      this.tabControl.ResumeLayout(false);
      this.statusTabPage.ResumeLayout(false);
      this.groupBox9.ResumeLayout(false);
      this.groupBox4.ResumeLayout(false);
      this.groupBox5.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
