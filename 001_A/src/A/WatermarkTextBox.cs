/*
 * Text box that draws placeholder text in a chosen colour whenever it is empty and unfocused.
 * Focus, text and font events, and the first control creation, call ToggleWatermark, which sets a
 * flag and invalidates. On the paint message, the native control paints first and DrawWatermark
 * then writes the placeholder over it. A copy of the font is saved when the placeholder appears
 * and written back to Font when it hides.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace A
{
	public class WatermarkTextBox : System.Windows.Forms.TextBox
	{
		private const int WM_PAINT = 15;

		/// <summary>
		/// Snapshot of Font taken when the watermark shows. It stays null until the watermark is
		/// first shown, and HideWatermark writes it back only when it is set.
		/// </summary>
		private Font font;

		private bool showWatermark;

		private Color watermarkColor;

		private string watermarkText;

		[System.ComponentModel.DefaultValue(typeof(Color), "Gray")]
		[System.ComponentModel.Category("Appearance")]
		public Color WatermarkColor
		{
			get
			{
				return this.watermarkColor;
			}
			set
			{
				this.watermarkColor = value;
				this.Invalidate();
			}
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.DefaultValue("")]
		public string WatermarkText
		{
			get
			{
				return this.watermarkText;
			}
			set
			{
				this.watermarkText = value;
				this.Invalidate();
			}
		}

		public WatermarkTextBox()
		{
			this.watermarkColor = SystemColors.GrayText;
			this.watermarkText = string.Empty;
			this.HookEvents(true);
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// No event has fired yet at creation, so the initial state is set here.
			this.ToggleWatermark(null, null);
		}

		private void DrawWatermark()
		{
			Graphics graphics = base.CreateGraphics();

			// A fresh font copy is created and disposed on each paint, separate from the saved
			// snapshot.
			if (this.showWatermark)
			{
				Font font = new Font(base.Font.FontFamily, base.Font.Size, base.Font.Style, base.Font.Unit);
				TextRenderer.DrawText(graphics, this.WatermarkText, font, this.ClientRectangle, this.WatermarkColor, this.BackColor, TextFormatFlags.VerticalCenter);
				font.Dispose();
			}
			graphics.Dispose();
		}

		private void HookEvents(bool hookEvents)
		{
			if (hookEvents)
			{
				this.GotFocus += new System.EventHandler(this.ToggleWatermark);
				this.TextChanged += new System.EventHandler(this.ToggleWatermark);
				this.FontChanged += new System.EventHandler(this.WatermarkFontChanged);
				this.LostFocus += new System.EventHandler(this.ToggleWatermark);
			}
		}

		private void ToggleWatermark(object sender, System.EventArgs e)
		{
			// Shows only when the box is empty and unfocused. Any text or focus hides it.
			if (base.TextLength <= 0)
			{
				if (!base.Focused)
				{
					this.ShowWatermark();
					return;
				}
			}
			this.HideWatermark();
		}

		private void ShowWatermark()
		{
			this.font = new Font(base.Font.FontFamily, base.Font.Size, base.Font.Style, base.Font.Unit);
			this.showWatermark = true;
			this.Invalidate();
		}

		private void HideWatermark()
		{
			this.showWatermark = false;
			if (this.font != null)
			{
				// Assigning Font raises FontChanged, but showWatermark is already false, so
				// WatermarkFontChanged takes no new snapshot.
				base.Font = new Font(this.font.FontFamily, this.font.Size, this.font.Style, this.font.Unit);
			}
			this.Invalidate();
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			int msg = m.Msg;
			if (msg == 15)
			{
				// Base paint runs first so the placeholder is drawn on top of it.
				base.WndProc(ref m);
				this.DrawWatermark();
				return;
			}
			base.WndProc(ref m);
		}

		private void WatermarkFontChanged(object sender, System.EventArgs e)
		{
			if (this.showWatermark)
			{
				// Keeps the snapshot in step with font changes made while the placeholder is
				// visible.
				this.font = new Font(base.Font.FontFamily, base.Font.Size, base.Font.Style, base.Font.Unit);
				this.Invalidate();
			}
		}

		public void SetEllipsisPath(string path)
		{
			// ModifyString lets MeasureText rewrite the string it measures into its ellipsised
			// form, so a copy is handed over and then assigned to Text. A proposed height of 0
			// leaves the width as the only limit.
			string text = string.Copy(path);
			System.Drawing.Size proposedSize = new System.Drawing.Size(base.Width, 0);
			System.Windows.Forms.TextFormatFlags flags = System.Windows.Forms.TextFormatFlags.ModifyString | System.Windows.Forms.TextFormatFlags.PathEllipsis;
			System.Drawing.Size size = TextRenderer.MeasureText(text, base.Font, proposedSize, flags);
			this.Text = text;
		}
	}

}
