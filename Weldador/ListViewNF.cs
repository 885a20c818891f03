using System.Windows.Forms;

namespace Weldador
{
	/// <summary>A list view that does not flicker: it paints double-buffered.</summary>
	public class ListViewNF : ListView
	{
		public ListViewNF()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.EnableNotifyMessage, true);
		}

		protected override void OnNotifyMessage(Message m)
		{
			// Erase-background messages are dropped; the double buffer paints the whole area.
			if (m.Msg != 0x14)
				base.OnNotifyMessage(m);
		}
	}
}
