using System.Windows.Forms;

namespace PagingGateway
{
	/// <summary>
	/// Summary description for ProtocolEvent.
	/// </summary>
	public class ProtocolEvent
	{
		/// <summary>
		/// Both fields start empty so readers never see null.
		/// </summary>
		public string eventString = "";
		public string eventTrace = "";
    }
}
