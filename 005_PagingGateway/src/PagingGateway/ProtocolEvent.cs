using System.Windows.Forms;
using LumiSoft.Net.SIP.Stack;
using LumiSoft.Net.Media;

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
