/*
 * A non-wrapping monospaced rich text box fills the control while a 44-pixel panel at its left
 * paints the line numbers. Every edit, scroll or resize of the box invalidates the panel. The
 * paint handler then asks the box which line is at its top and where that line sits, so the
 * numbers follow the text without any state of their own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Weldador
{
	/// <summary>A script editor box with the line numbers in a margin at its left.</summary>
	public class LineNumberControl : UserControl
	{
		private readonly RichTextBox textBox = new RichTextBox();
		private readonly Panel numberPanel = new Panel();

		public LineNumberControl()
		{
			textBox.Dock = DockStyle.Fill;
			textBox.AcceptsTab = true;
			textBox.WordWrap = false;
			textBox.Font = new Font(FontFamily.GenericMonospace, 9);
			textBox.BorderStyle = BorderStyle.None;
			textBox.TextChanged += delegate { numberPanel.Invalidate(); };
			textBox.VScroll += delegate { numberPanel.Invalidate(); };
			textBox.Resize += delegate { numberPanel.Invalidate(); };
			numberPanel.Dock = DockStyle.Left;
			numberPanel.Width = 44;
			numberPanel.BackColor = SystemColors.Control;
			numberPanel.Paint += NumberPanelPaint;
			// The fill box is added before the panel, so the panel is docked first and the box
			// takes only the width that remains.
			Controls.Add(textBox);
			Controls.Add(numberPanel);
			BorderStyle = BorderStyle.Fixed3D;
		}

		public RichTextBox TextBox
		{
			get { return textBox; }
		}

		public override string Text
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		/// <summary>Puts the caret at a line and column, both counted from 1.</summary>
		public void SelectLine(int line, int column)
		{
			if (line < 1 || textBox.Lines.Length == 0)
				return;
			int start = textBox.GetFirstCharIndexFromLine(Math.Min(line, textBox.Lines.Length) - 1);
			if (start < 0)
				return;
			textBox.Focus();
			textBox.Select(start + Math.Max(column - 1, 0), 0);
			textBox.ScrollToCaret();
		}

		private void NumberPanelPaint(object sender, PaintEventArgs e)
		{
			int first = textBox.GetLineFromCharIndex(textBox.GetCharIndexFromPosition(new Point(0, 0)));
			int lineHeight = Math.Max(textBox.Font.Height, 1);
			// This is negative when the top line is scrolled partly out of view, so its number is
			// cut off in the same way.
			int y = textBox.GetPositionFromCharIndex(textBox.GetFirstCharIndexFromLine(first)).Y;
			// Every line is taken to be one font height tall, and at least one number is drawn, so
			// empty text still shows 1.
			for (int line = first; line < Math.Max(textBox.Lines.Length, 1) && y < numberPanel.Height; line++, y += lineHeight)
				TextRenderer.DrawText(e.Graphics, (line + 1).ToString(), textBox.Font,
					new Rectangle(0, y, numberPanel.Width - 4, lineHeight), SystemColors.GrayText, TextFormatFlags.Right);
		}
	}
}
