/*
 * Tab control that answers message 4904 itself with result 1 at run time, but passes it on in the
 * designer.
 */
using System;


namespace A
{
	public class TablessTabControl : System.Windows.Forms.TabControl
	{
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == 4904)
			{
				if (!this.DesignMode)
				{
					m.Result = (IntPtr)1;
					return;
				}
			}
			base.WndProc(ref m);
		}
	}
}
