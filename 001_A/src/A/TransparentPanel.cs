/*
 * Panel created with extended style bit 32 and with background painting switched off.
 */
using System.Windows.Forms;

namespace A
{
	public class TransparentPanel : System.Windows.Forms.Panel
	{
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				System.Windows.Forms.CreateParams createParams = base.CreateParams;
				createParams.ExStyle = createParams.ExStyle | 32;
				return createParams;
			}
		}
		/// <summary>
		/// Left empty, so the base background fill never runs.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pe)
		{
		}
	}
}
