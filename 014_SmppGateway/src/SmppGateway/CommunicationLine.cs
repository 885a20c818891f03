using SmppGateway;

namespace SmppGateway
{
	/// <summary>
	/// Communication line for passing data between communication class and user interface
	/// </summary>
	public class CommunicationLine
	{
		/// <summary>
		/// Tells the user interface whether the text is sent data, received data or information.
		/// </summary>
		public CommunicationType communicationType;
		public string communicationLog = "";
	}
}
