/*
 * List view that paints background and content in one buffered pass, without a border.
 */
namespace A
{
	public class DoubleBufferedListView : System.Windows.Forms.ListView
	{
		public DoubleBufferedListView()
		{
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			this.BorderStyle = System.Windows.Forms.BorderStyle.None;
		}
	}
}
