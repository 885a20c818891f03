namespace PagingGateway
{
	/// <summary>
	/// Summary description for CommunicationLine.
	/// </summary>
	public class CommunicationLine
	{
		/// <summary>
		/// Log text starts empty and communicationType keeps its enum default.
		/// </summary>
		public CommunicationType communicationType;
		public string communicationLog = "";
    }
}
