/*
 * Shows a modal dialog with a caption, a message and a details text that is not displayed but can
 * be saved to a file the user chooses. The static A builds and shows it, and falls back to a
 * message box if that fails.
 */
namespace A
{
	public class Q : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.PictureBox iconPictureBox;

		private System.Windows.Forms.Panel headerPanel;

		private System.Windows.Forms.Button okButton;

		private System.Windows.Forms.Button saveButton;

		private System.Windows.Forms.Label messageLabel;

		private string details = "";

		private string caption = "";

		public Q()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog with owner as its owner when one is given, otherwise without one. If
		/// building or showing it throws, a message box with the exception is shown and Abort is
		/// returned.
		/// </summary>
		public static System.Windows.Forms.DialogResult A(System.Windows.Forms.IWin32Window owner, string message, string caption, string details)
		{
			System.Windows.Forms.DialogResult result;
			try
			{
				Q exceptiondialog = new Q();
				exceptiondialog.C(caption);
				// The window title joins the IG.A(2624) text with the caption through YH.A.
				IK.A(exceptiondialog, YH.A(IG.A(2624), caption));
				exceptiondialog.A(message);
				exceptiondialog.B(details);
				if (owner != null)
				{
					return SM.A(exceptiondialog, owner);
				}
				return RL.A(exceptiondialog);
			}
			catch (System.Exception ex)
			{
				System.Windows.Forms.DialogResult dialogResult = MK.A(AI.A(ex), YH.A(IG.A(2624), caption), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				result = System.Windows.Forms.DialogResult.Abort;
			}
			return result;
		}

		public void A(string Value)
		{
			IK.A(this.messageLabel, Value);
		}

		public void B(string Value)
		{
			this.details = Value;
		}

		public string A()
		{
			return this.details;
		}

		public void C(string Value)
		{
			this.caption = Value;
		}

		public string B()
		{
			return this.caption;
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The suggested file name is derived from the caption through UG.A. The details
				// text, not the visible message, is what gets written.
				Weldador.SaveFileDialogCore sF = new Weldador.SaveFileDialogCore();
				sF.Title = IG.A(2671);
				sF.FileName = UG.A(this.B(), IG.A(2728));
				sF.Filter = IG.A(2757);
				System.Windows.Forms.DialogResult dialogResult = sF.ShowDialog(WM.A(this).Handle);
				if (dialogResult == System.Windows.Forms.DialogResult.OK)
				{
					try
					{
						using (System.IO.StreamWriter streamWriter = UM.A(sF.FileName, false, VM.A(true)))
						{
							TM.A(streamWriter, this.A());
						}
					}
					catch (System.Exception)
					{
						// A write failure is reported with the target file name, and the dialog
						// stays open.
						System.Windows.Forms.DialogResult dialogResult2 = MK.A(YH.A(IG.A(2804), sF.FileName), sF.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any other failure, including one from the save dialog itself, is reported the
				// same way as a failure in A.
				System.Windows.Forms.DialogResult dialogResult3 = MK.A(AI.A(ex), YH.A(IG.A(2624), this.B()), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				FI.A(this.components);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The save button is the only control given a click handler, attached through KL.A.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = JN.A(KN.A(typeof(Q).TypeHandle));
			this.iconPictureBox = IN.A();
			this.headerPanel = HN.A();
			this.messageLabel = PL.A();
			this.okButton = NL.A();
			this.saveButton = NL.A();
			GN.A(this.iconPictureBox);
			ML.B(this.headerPanel);
			ML.A(this);
			EN.A(this.iconPictureBox, (System.Drawing.Image)FN.A(componentResourceManager, IG.A(2857)));
			IL.A(this.iconPictureBox, new System.Drawing.Point(12, 12));
			UK.B(this.iconPictureBox, IG.A(2892));
			HL.A(this.iconPictureBox, new System.Drawing.Size(48, 48));
			DN.A(this.iconPictureBox, System.Windows.Forms.PictureBoxSizeMode.StretchImage);
			CN.A(this.iconPictureBox, 0);
			BN.A(this.iconPictureBox, false);
			ZM.A(this.headerPanel, AN.A());
			YK.A(ZK.B(this.headerPanel), this.messageLabel);
			YK.A(ZK.B(this.headerPanel), this.iconPictureBox);
			YM.A(this.headerPanel, System.Windows.Forms.DockStyle.Top);
			IL.A(this.headerPanel, new System.Drawing.Point(0, 0));
			UK.B(this.headerPanel, IG.A(2915));
			HL.A(this.headerPanel, new System.Drawing.Size(496, 70));
			GL.A(this.headerPanel, 1);
			IL.A(this.messageLabel, new System.Drawing.Point(66, 12));
			UK.B(this.messageLabel, IG.A(2928));
			HL.A(this.messageLabel, new System.Drawing.Size(407, 48));
			GL.A(this.messageLabel, 1);
			IK.A(this.messageLabel, IG.A(2953));
			JL.A(this.okButton, System.Windows.Forms.DialogResult.OK);
			IL.A(this.okButton, new System.Drawing.Point(400, 80));
			UK.B(this.okButton, IG.A(2968));
			HL.A(this.okButton, new System.Drawing.Size(75, 28));
			GL.A(this.okButton, 2);
			IK.A(this.okButton, IG.A(2991));
			FL.A(this.okButton, true);
			IL.A(this.saveButton, new System.Drawing.Point(12, 80));
			UK.B(this.saveButton, IG.A(3002));
			HL.A(this.saveButton, new System.Drawing.Size(99, 28));
			GL.A(this.saveButton, 3);
			IK.A(this.saveButton, IG.A(3039));
			FL.A(this.saveButton, true);
			KL.A(this.saveButton, new System.EventHandler(this.SaveButton_Click));
			DL.A(this, new System.Drawing.SizeF(8f, 16f));
			CL.A(this, System.Windows.Forms.AutoScaleMode.Font);
			AL.A(this, new System.Drawing.Size(496, 126));
			YK.A(ZK.A(this), this.saveButton);
			YK.A(ZK.A(this), this.okButton);
			YK.A(ZK.A(this), this.headerPanel);
			XK.A(this, System.Windows.Forms.FormBorderStyle.FixedDialog);
			WK.A(this, false);
			VK.A(this, false);
			UK.A(this, IG.A(3070));
			SK.A(this, System.Windows.Forms.FormStartPosition.CenterScreen);
			IK.A(this, IG.A(3109));
			XM.A(this.iconPictureBox);
			PK.B(this.headerPanel, false);
			PK.A(this, false);
		}
	}
}
