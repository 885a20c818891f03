/*
 * Builds a fixed dialog with a source-name box, three path boxes, insert-variable and
 * insert-target lists, and a log group holding a levels list plus server and name boxes.
 * Properties expose each box and the level choice. The insert-target index is the state shared by
 * the handlers: 0 is the source name, 1 is Path1, 2 is Path2 and 3 is Path3. Entering a box sets
 * that index, and its handler resets the variable entries for that target. Picking a variable then
 * merges its string into the targeted box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace A;

[DesignerGenerated]
public class XD : Form
{
	private IContainer components;

	private Label insertTargetLabel;

	private ComboBox insertTargetComboBox;

	private TextBox path1TextBox;

	private Label path1Label;

	private TextBox path2TextBox;

	private TextBox sourceNameTextBox;

	private TextBox path3TextBox;

	private Label path3Label;

	private Label path2Label;

	private Label sourceNameLabel;

	private Label insertVariableLabel;

	private ComboBox insertVariableComboBox;

	private Button okButton;

	private GroupBox logGroupBox;

	private TextBox logNameTextBox;

	private Label logNameLabel;

	private Label logServerLabel;

	private ComboBox levelsComboBox;

	private TextBox logServerTextBox;

	private Label levelsLabel;

	/// <summary>
	/// Each string property reads through HK.A and writes through IK.A on one text box, with no
	/// checks or conversion.
	/// </summary>
	public string SourceName
	{
		[SpecialName]
		get
		{
			return HK.A(sourceNameTextBox);
		}
		[SpecialName]
		set
		{
			IK.A(sourceNameTextBox, value);
		}
	}

	public string Path1
	{
		[SpecialName]
		get
		{
			return HK.A(path1TextBox);
		}
		[SpecialName]
		set
		{
			IK.A(path1TextBox, value);
		}
	}

	public string Path2
	{
		[SpecialName]
		get
		{
			return HK.A(path2TextBox);
		}
		[SpecialName]
		set
		{
			IK.A(path2TextBox, value);
		}
	}

	public string Path3
	{
		[SpecialName]
		get
		{
			return HK.A(path3TextBox);
		}
		[SpecialName]
		set
		{
			IK.A(path3TextBox, value);
		}
	}

	public CD.EventTypeOptions Levels
	{
		[SpecialName]
		get
		{
			int selectedIndex = QJB.A(levelsComboBox);
			// Index 1 yields Error, and so does any index other than 0, 2 and 3, including a
			// negative one. For example, index 3 gives Information.
			return selectedIndex switch
			{
				0 => CD.EventTypeOptions.All, 
				2 => CD.EventTypeOptions.Warning, 
				3 => CD.EventTypeOptions.Information, 
				_ => CD.EventTypeOptions.Error, 
			};
		}
		[SpecialName]
		set
		{
			// Mirrors the getter: Error and any unlisted value go to index 1, so each of the four
			// listed options round-trips unchanged.
			switch (value)
			{
			case CD.EventTypeOptions.All:
				BGB.A(levelsComboBox, 0);
				break;
			case CD.EventTypeOptions.Warning:
				BGB.A(levelsComboBox, 2);
				break;
			case CD.EventTypeOptions.Information:
				BGB.A(levelsComboBox, 3);
				break;
			default:
				BGB.A(levelsComboBox, 1);
				break;
			}
		}
	}

	public string LogServer
	{
		[SpecialName]
		get
		{
			return HK.A(logServerTextBox);
		}
		[SpecialName]
		set
		{
			IK.A(logServerTextBox, value);
		}
	}

	public string LogName
	{
		[SpecialName]
		get
		{
			return HK.A(logNameTextBox);
		}
		[SpecialName]
		set
		{
			IK.A(logNameTextBox, value);
		}
	}

	public XD()
	{
		InitializeComponent();
		// Entries are added in the index order that the handlers test for: 0 source name, 1 Path1,
		// 2 Path2, 3 Path3.
		CGB.A(DGB.A(insertTargetComboBox), IG.A(67812));
		CGB.A(DGB.A(insertTargetComboBox), IG.A(67855));
		CGB.A(DGB.A(insertTargetComboBox), IG.A(67892));
		CGB.A(DGB.A(insertTargetComboBox), IG.A(67937));
		BGB.A(insertTargetComboBox, 0);
		CGB.A(DGB.A(levelsComboBox), IG.A(67982));
		CGB.A(DGB.A(levelsComboBox), IG.A(46060));
		CGB.A(DGB.A(levelsComboBox), IG.A(65040));
		CGB.A(DGB.A(levelsComboBox), IG.A(65017));
		// Index 1 is the one Levels reports as Error.
		BGB.A(levelsComboBox, 1);
		// The target handler is called directly so the per-box ZM.A calls and the variable entries
		// match the initial target 0 right after construction.
		InsertTargetComboBox_SelectedIndexChanged(this, new EventArgs());
	}

	private void InsertTargetComboBox_SelectedIndexChanged(object _, EventArgs __)
	{
		System.Windows.Forms.TextBox textBox = sourceNameTextBox;
		// The box whose index equals the current target gets IKB.A() and the others get AN.A();
		// for example, target 2 gives IKB.A() only to path2TextBox.
		ZM.A(textBox, (QJB.A(insertTargetComboBox) != 0) ? AN.A() : IKB.A());
		ZM.A(path1TextBox, (QJB.A(insertTargetComboBox) != 1) ? AN.A() : IKB.A());
		ZM.A(path2TextBox, (QJB.A(insertTargetComboBox) != 2) ? AN.A() : IKB.A());
		ZM.A(path3TextBox, (QJB.A(insertTargetComboBox) != 3) ? AN.A() : IKB.A());
		JKB.A(DGB.A(insertVariableComboBox));
		// This entry is added first for every target, so variable index 0 means the same for all
		// targets and target-specific entries start at index 1.
		CGB.A(DGB.A(insertVariableComboBox), IG.A(66788));
		if (QJB.A(insertTargetComboBox) == 0)
		{
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66817));
			BGB.A(insertVariableComboBox, 0);
		}
		else if (QJB.A(insertTargetComboBox) == 1)
		{
			BGB.A(insertVariableComboBox, 0);
		}
		else if (QJB.A(insertTargetComboBox) == 2)
		{
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66838));
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66863));
			BGB.A(insertVariableComboBox, 0);
		}
		else if (QJB.A(insertTargetComboBox) == 3)
		{
			// Target 3 puts IG.A(66888) ahead of the two entries target 2 also adds, moving them
			// to indices 2 and 3.
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66888));
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66838));
			CGB.A(DGB.A(insertVariableComboBox), IG.A(66863));
			BGB.A(insertVariableComboBox, 0);
		}
		switch (QJB.A(insertTargetComboBox))
		{
		case 0:
			JK.A(sourceNameTextBox);
			break;
		case 1:
			JK.A(path1TextBox);
			break;
		case 2:
			JK.A(path2TextBox);
			break;
		case 3:
			JK.A(path3TextBox);
			break;
		}
	}

	private void InsertVariableComboBox_SelectedIndexChanged(object _, EventArgs __)
	{
		// Text stays empty unless a case below sets it, so variable index 0, any choice for target
		// 1, and unlisted indices all leave it empty.
		string text = "";
		if (QJB.A(insertTargetComboBox) == 0)
		{
			if (QJB.A(insertVariableComboBox) == 1)
			{
				text = IG.A(66909);
			}
		}
		else if (QJB.A(insertTargetComboBox) == 2)
		{
			switch (QJB.A(insertVariableComboBox))
			{
			case 1:
				text = IG.A(66934);
				break;
			case 2:
				text = IG.A(66947);
				break;
			}
		}
		else if (QJB.A(insertTargetComboBox) == 3)
		{
			switch (QJB.A(insertVariableComboBox))
			{
			case 1:
				text = IG.A(66960);
				break;
			case 2:
				// The one-place shift in target 3's entries is matched here: its index 2 reuses
				// target 2's index-1 string, and its index 3 reuses target 2's index-2 string.
				text = IG.A(66934);
				break;
			case 3:
				text = IG.A(66947);
				break;
			}
		}
		switch (QJB.A(insertTargetComboBox))
		{
		case 0:
			// The VO.A value is saved before IK.A replaces the content, and that saved value plus
			// IH.A(text) is then passed to UN.A. When VO.A is negative, UG.A combines content and
			// text instead, and IH.A of the new content goes to UN.A. The same pattern repeats for
			// each target.
			if (VO.A(sourceNameTextBox) >= 0)
			{
				int selectionStart2 = VO.A(sourceNameTextBox);
				IK.A(sourceNameTextBox, KKB.A(HK.A(sourceNameTextBox), VO.A(sourceNameTextBox), text));
				UN.A(sourceNameTextBox, selectionStart2 + IH.A(text), 0);
			}
			else
			{
				IK.A(sourceNameTextBox, UG.A(HK.A(sourceNameTextBox), text));
				UN.A(sourceNameTextBox, IH.A(HK.A(sourceNameTextBox)), 0);
			}
			JK.A(sourceNameTextBox);
			break;
		case 1:
			if (VO.A(path1TextBox) >= 0)
			{
				int selectionStart = VO.A(path1TextBox);
				IK.A(path1TextBox, KKB.A(HK.A(path1TextBox), VO.A(path1TextBox), text));
				UN.A(path1TextBox, selectionStart + IH.A(text), 0);
			}
			else
			{
				IK.A(path1TextBox, UG.A(HK.A(path1TextBox), text));
				UN.A(path1TextBox, IH.A(HK.A(path1TextBox)), 0);
			}
			break;
		case 2:
			if (VO.A(path2TextBox) >= 0)
			{
				int selectionStart4 = VO.A(path2TextBox);
				IK.A(path2TextBox, KKB.A(HK.A(path2TextBox), VO.A(path2TextBox), text));
				UN.A(path2TextBox, selectionStart4 + IH.A(text), 0);
			}
			else
			{
				IK.A(path2TextBox, UG.A(HK.A(path2TextBox), text));
				UN.A(path2TextBox, IH.A(HK.A(path2TextBox)), 0);
			}
			break;
		case 3:
			if (VO.A(path3TextBox) >= 0)
			{
				int selectionStart3 = VO.A(path3TextBox);
				IK.A(path3TextBox, KKB.A(HK.A(path3TextBox), VO.A(path3TextBox), text));
				UN.A(path3TextBox, selectionStart3 + IH.A(text), 0);
				JK.A(path3TextBox);
			}
			else
			{
				IK.A(path3TextBox, UG.A(HK.A(path3TextBox), text));
				UN.A(path3TextBox, IH.A(HK.A(path3TextBox)), 0);
				JK.A(path3TextBox);
			}
			break;
		}
	}

	/// <summary>
	/// Each Enter handler selects its own box's target index, so the insert target follows
	/// whichever of the four boxes is entered.
	/// </summary>
	private void SourceNameTextBox_Enter(object _, EventArgs __)
	{
		BGB.A(insertTargetComboBox, 0);
	}

	private void Path1TextBox_Enter(object _, EventArgs __)
	{
		BGB.A(insertTargetComboBox, 1);
	}

	private void Path2TextBox_Enter(object _, EventArgs __)
	{
		BGB.A(insertTargetComboBox, 2);
	}

	private void Path3TextBox_Enter(object _, EventArgs __)
	{
		BGB.A(insertTargetComboBox, 3);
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
		okButton = NL.A();
		insertVariableComboBox = FIB.A();
		insertVariableLabel = PL.A();
		sourceNameLabel = PL.A();
		sourceNameTextBox = OL.A();
		path2Label = PL.A();
		path2TextBox = OL.A();
		path3Label = PL.A();
		path3TextBox = OL.A();
		path1Label = PL.A();
		path1TextBox = OL.A();
		insertTargetComboBox = FIB.A();
		insertTargetLabel = PL.A();
		logGroupBox = HDB.A();
		logNameTextBox = OL.A();
		logNameLabel = PL.A();
		logServerLabel = PL.A();
		levelsComboBox = FIB.A();
		logServerTextBox = OL.A();
		levelsLabel = PL.A();
		ML.B(logGroupBox);
		ML.A(this);
		JL.A(okButton, global::System.Windows.Forms.DialogResult.OK);
		IL.A(okButton, new global::System.Drawing.Point(600, 434));
		IP.B(okButton, new global::System.Windows.Forms.Padding(4));
		UK.B(okButton, IG.A(21932));
		HL.A(okButton, new global::System.Drawing.Size(100, 28));
		GL.A(okButton, 13);
		IK.A(okButton, IG.A(2425));
		FL.A(okButton, true);
		GKB.A(insertVariableComboBox, global::System.Windows.Forms.ComboBoxStyle.DropDownList);
		DIB.A(insertVariableComboBox, true);
		IL.A(insertVariableComboBox, new global::System.Drawing.Point(179, 337));
		IP.B(insertVariableComboBox, new global::System.Windows.Forms.Padding(4));
		UK.B(insertVariableComboBox, IG.A(66985));
		HL.A(insertVariableComboBox, new global::System.Drawing.Size(160, 24));
		GL.A(insertVariableComboBox, 9);
		EKB.A(insertVariableComboBox, new EventHandler(InsertVariableComboBox_SelectedIndexChanged));
		IL.A(insertVariableLabel, new global::System.Drawing.Point(16, 341));
		IP.B(insertVariableLabel, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(insertVariableLabel, IG.A(60558));
		HL.A(insertVariableLabel, new global::System.Drawing.Size(155, 20));
		GL.A(insertVariableLabel, 8);
		IK.A(insertVariableLabel, IG.A(67038));
		IL.A(sourceNameLabel, new global::System.Drawing.Point(16, 11));
		IP.B(sourceNameLabel, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(sourceNameLabel, IG.A(2315));
		HL.A(sourceNameLabel, new global::System.Drawing.Size(169, 28));
		GL.A(sourceNameLabel, 0);
		IK.A(sourceNameLabel, IG.A(67083));
		IL.A(sourceNameTextBox, new global::System.Drawing.Point(137, 11));
		IP.B(sourceNameTextBox, new global::System.Windows.Forms.Padding(4));
		UK.B(sourceNameTextBox, IG.A(67112));
		HL.A(sourceNameTextBox, new global::System.Drawing.Size(563, 22));
		GL.A(sourceNameTextBox, 1);
		LIB.A(sourceNameTextBox, new EventHandler(SourceNameTextBox_Enter));
		IL.A(path2Label, new global::System.Drawing.Point(16, 75));
		IP.B(path2Label, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(path2Label, IG.A(60797));
		HL.A(path2Label, new global::System.Drawing.Size(685, 20));
		GL.A(path2Label, 4);
		IK.A(path2Label, IG.A(67165));
		IL.A(path2TextBox, new global::System.Drawing.Point(16, 98));
		IP.B(path2TextBox, new global::System.Windows.Forms.Padding(4));
		UK.B(path2TextBox, IG.A(67214));
		HL.A(path2TextBox, new global::System.Drawing.Size(684, 22));
		GL.A(path2TextBox, 5);
		LIB.A(path2TextBox, new EventHandler(Path2TextBox_Enter));
		IL.A(path3Label, new global::System.Drawing.Point(16, 127));
		IP.B(path3Label, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(path3Label, IG.A(61075));
		HL.A(path3Label, new global::System.Drawing.Size(685, 20));
		GL.A(path3Label, 6);
		IK.A(path3Label, IG.A(67259));
		IL.A(path3TextBox, new global::System.Drawing.Point(16, 150));
		IP.B(path3TextBox, new global::System.Windows.Forms.Padding(4));
		RR.A(path3TextBox, true);
		UK.B(path3TextBox, IG.A(67308));
		QR.A(path3TextBox, global::System.Windows.Forms.ScrollBars.Vertical);
		HL.A(path3TextBox, new global::System.Drawing.Size(684, 179));
		GL.A(path3TextBox, 7);
		LIB.A(path3TextBox, new EventHandler(Path3TextBox_Enter));
		IL.A(path1Label, new global::System.Drawing.Point(16, 47));
		IP.B(path1Label, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(path1Label, IG.A(61134));
		HL.A(path1Label, new global::System.Drawing.Size(169, 28));
		GL.A(path1Label, 2);
		IK.A(path1Label, IG.A(67361));
		IL.A(path1TextBox, new global::System.Drawing.Point(137, 44));
		IP.B(path1TextBox, new global::System.Windows.Forms.Padding(4));
		UK.B(path1TextBox, IG.A(67384));
		HL.A(path1TextBox, new global::System.Drawing.Size(564, 22));
		GL.A(path1TextBox, 3);
		LIB.A(path1TextBox, new EventHandler(Path1TextBox_Enter));
		GKB.A(insertTargetComboBox, global::System.Windows.Forms.ComboBoxStyle.DropDownList);
		DIB.A(insertTargetComboBox, true);
		IL.A(insertTargetComboBox, new global::System.Drawing.Point(397, 337));
		IP.B(insertTargetComboBox, new global::System.Windows.Forms.Padding(4));
		UK.B(insertTargetComboBox, IG.A(67431));
		HL.A(insertTargetComboBox, new global::System.Drawing.Size(268, 24));
		GL.A(insertTargetComboBox, 11);
		EKB.A(insertTargetComboBox, new EventHandler(InsertTargetComboBox_SelectedIndexChanged));
		IL.A(insertTargetLabel, new global::System.Drawing.Point(348, 341));
		IP.B(insertTargetLabel, new global::System.Windows.Forms.Padding(4, 0, 4, 0));
		UK.B(insertTargetLabel, IG.A(60485));
		HL.A(insertTargetLabel, new global::System.Drawing.Size(47, 20));
		GL.A(insertTargetLabel, 10);
		IK.A(insertTargetLabel, IG.A(67464));
		JDB.A(insertTargetLabel, global::System.Drawing.ContentAlignment.TopCenter);
		YK.A(ZK.B(logGroupBox), logNameTextBox);
		YK.A(ZK.B(logGroupBox), logNameLabel);
		YK.A(ZK.B(logGroupBox), logServerLabel);
		YK.A(ZK.B(logGroupBox), levelsComboBox);
		YK.A(ZK.B(logGroupBox), logServerTextBox);
		YK.A(ZK.B(logGroupBox), levelsLabel);
		IL.A(logGroupBox, new global::System.Drawing.Point(16, 368));
		UK.B(logGroupBox, IG.A(60329));
		HL.A(logGroupBox, new global::System.Drawing.Size(684, 59));
		GL.A(logGroupBox, 12);
		CDB.A(logGroupBox, false);
		IK.A(logGroupBox, IG.A(67469));
		IL.A(logNameTextBox, new global::System.Drawing.Point(525, 19));
		UK.B(logNameTextBox, IG.A(67502));
		HL.A(logNameTextBox, new global::System.Drawing.Size(153, 22));
		GL.A(logNameTextBox, 5);
		IK.A(logNameTextBox, IG.A(628));
		LL.A(logNameLabel, true);
		IL.A(logNameLabel, new global::System.Drawing.Point(452, 22));
		UK.B(logNameLabel, IG.A(60658));
		HL.A(logNameLabel, new global::System.Drawing.Size(74, 17));
		GL.A(logNameLabel, 4);
		IK.A(logNameLabel, IG.A(67557));
		LL.A(logServerLabel, true);
		IL.A(logServerLabel, new global::System.Drawing.Point(161, 24));
		UK.B(logServerLabel, IG.A(60874));
		HL.A(logServerLabel, new global::System.Drawing.Size(65, 17));
		GL.A(logServerLabel, 2);
		IK.A(logServerLabel, IG.A(67580));
		GKB.A(levelsComboBox, global::System.Windows.Forms.ComboBoxStyle.DropDownList);
		DIB.A(levelsComboBox, true);
		IL.A(levelsComboBox, new global::System.Drawing.Point(60, 21));
		UK.B(levelsComboBox, IG.A(67601));
		HL.A(levelsComboBox, new global::System.Drawing.Size(95, 24));
		GL.A(levelsComboBox, 1);
		IL.A(logServerTextBox, new global::System.Drawing.Point(232, 21));
		UK.B(logServerTextBox, IG.A(67654));
		HL.A(logServerTextBox, new global::System.Drawing.Size(214, 22));
		GL.A(logServerTextBox, 3);
		IK.A(logServerTextBox, IG.A(628));
		LL.A(levelsLabel, true);
		IL.A(levelsLabel, new global::System.Drawing.Point(8, 24));
		UK.B(levelsLabel, IG.A(60712));
		HL.A(levelsLabel, new global::System.Drawing.Size(44, 17));
		GL.A(levelsLabel, 0);
		IK.A(levelsLabel, IG.A(67707));
		DL.A(this, new global::System.Drawing.SizeF(8f, 16f));
		CL.A(this, global::System.Windows.Forms.AutoScaleMode.Font);
		AL.A(this, new global::System.Drawing.Size(717, 470));
		YK.A(ZK.A(this), logGroupBox);
		YK.A(ZK.A(this), insertTargetLabel);
		YK.A(ZK.A(this), insertTargetComboBox);
		YK.A(ZK.A(this), path3TextBox);
		YK.A(ZK.A(this), path3Label);
		YK.A(ZK.A(this), path2TextBox);
		YK.A(ZK.A(this), path2Label);
		YK.A(ZK.A(this), path1TextBox);
		YK.A(ZK.A(this), path1Label);
		YK.A(ZK.A(this), sourceNameTextBox);
		YK.A(ZK.A(this), sourceNameLabel);
		YK.A(ZK.A(this), insertVariableComboBox);
		YK.A(ZK.A(this), insertVariableLabel);
		YK.A(ZK.A(this), okButton);
		XK.A(this, global::System.Windows.Forms.FormBorderStyle.FixedDialog);
		RX.A(this, new global::System.Windows.Forms.Padding(4));
		WK.A(this, false);
		VK.A(this, false);
		UK.A(this, IG.A(67720));
		PR.A(this, false);
		SK.A(this, global::System.Windows.Forms.FormStartPosition.CenterParent);
		IK.A(this, IG.A(67757));
		PK.B(logGroupBox, false);
		OK.B(logGroupBox);
		PK.A(this, false);
		OK.A(this);
	}
}
