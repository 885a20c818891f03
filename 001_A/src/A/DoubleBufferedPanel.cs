/*
 * Panel that paints itself in one buffered pass, without a border.
 */
namespace A
{
	public class DoubleBufferedPanel : System.Windows.Forms.Panel
	{
		public DoubleBufferedPanel()
		{
			// UserPaint makes the control draw itself rather than leave it to the operating
			// system.
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			this.BorderStyle = System.Windows.Forms.BorderStyle.None;
		}
	}
}
