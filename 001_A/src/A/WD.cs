/*
 * Builds a fixed-border dialog with four labels, one text box, and two buttons carrying
 * DialogResult.Cancel and DialogResult.OK. The first of these buttons is passed to BL.A and the
 * second to EL.A. A() returns a string obtained from the text box through HK.A.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace A;

[DesignerGenerated]
public class WD : Form
{
	private IContainer components;

	private Label messageLabel;

	private Label captionLabel;

	private Label valueLabel;

	private Label inputLabel;

	private TextBox inputTextBox;

	private Button cancelButton;

	private Button okButton;

	public WD()
	{
		InitializeComponent();
	}

	[SpecialName]
	public string A()
	{
		return HK.A(inputTextBox);
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			FI.A(components);
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		messageLabel = PL.A();
		captionLabel = PL.A();
		valueLabel = PL.A();
		inputLabel = PL.A();
		inputTextBox = OL.A();
		cancelButton = NL.A();
		okButton = NL.A();
		ML.A(this);
		LL.A(messageLabel, true);
		IL.A(messageLabel, new global::System.Drawing.Point(12, 9));
		UK.B(messageLabel, IG.A(2315));
		HL.A(messageLabel, new global::System.Drawing.Size(402, 17));
		GL.A(messageLabel, 0);
		IK.A(messageLabel, IG.A(66557));
		LL.A(captionLabel, true);
		IL.A(captionLabel, new global::System.Drawing.Point(12, 46));
		UK.B(captionLabel, IG.A(60558));
		HL.A(captionLabel, new global::System.Drawing.Size(81, 17));
		GL.A(captionLabel, 1);
		IK.A(captionLabel, IG.A(66678));
		LL.A(valueLabel, true);
		IL.A(valueLabel, new global::System.Drawing.Point(99, 46));
		UK.B(valueLabel, IG.A(61134));
		HL.A(valueLabel, new global::System.Drawing.Size(46, 17));
		GL.A(valueLabel, 2);
		IK.A(valueLabel, IG.A(59596));
		LL.A(inputLabel, true);
		IL.A(inputLabel, new global::System.Drawing.Point(12, 73));
		UK.B(inputLabel, IG.A(60797));
		HL.A(inputLabel, new global::System.Drawing.Size(73, 17));
		GL.A(inputLabel, 3);
		IK.A(inputLabel, IG.A(66699));
		IL.A(inputTextBox, new global::System.Drawing.Point(102, 70));
		UK.B(inputTextBox, IG.A(61675));
		HL.A(inputTextBox, new global::System.Drawing.Size(163, 22));
		GL.A(inputTextBox, 4);
		UEB.A(inputTextBox, true);
		JL.A(cancelButton, global::System.Windows.Forms.DialogResult.Cancel);
		IL.A(cancelButton, new global::System.Drawing.Point(208, 101));
		UK.B(cancelButton, IG.A(2430));
		HL.A(cancelButton, new global::System.Drawing.Size(100, 28));
		GL.A(cancelButton, 5);
		IK.A(cancelButton, IG.A(2455));
		FL.A(cancelButton, true);
		JL.A(okButton, global::System.Windows.Forms.DialogResult.OK);
		IL.A(okButton, new global::System.Drawing.Point(314, 101));
		UK.B(okButton, IG.A(2408));
		HL.A(okButton, new global::System.Drawing.Size(100, 28));
		GL.A(okButton, 6);
		IK.A(okButton, IG.A(2425));
		FL.A(okButton, true);
		EL.A(this, okButton);
		DL.A(this, new global::System.Drawing.SizeF(8f, 16f));
		CL.A(this, global::System.Windows.Forms.AutoScaleMode.Font);
		BL.A(this, cancelButton);
		AL.A(this, new global::System.Drawing.Size(422, 138));
		YK.A(ZK.A(this), okButton);
		YK.A(ZK.A(this), cancelButton);
		YK.A(ZK.A(this), inputTextBox);
		YK.A(ZK.A(this), inputLabel);
		YK.A(ZK.A(this), valueLabel);
		YK.A(ZK.A(this), captionLabel);
		YK.A(ZK.A(this), messageLabel);
		XK.A(this, global::System.Windows.Forms.FormBorderStyle.FixedDialog);
		WK.A(this, false);
		VK.A(this, false);
		UK.A(this, IG.A(66718));
		TK.A(this, false);
		PR.A(this, false);
		SK.A(this, global::System.Windows.Forms.FormStartPosition.CenterScreen);
		IK.A(this, IG.A(66737));
		PK.A(this, false);
		OK.A(this);
	}
}
