/*
 * Groups a paging service's info with its connection string and the modem reset and initialization
 * command strings.
 */
namespace PagingGateway
{
	/// <summary>
	/// Summary description for ConnectionProperties.
	/// </summary>
	public class ConnectionProperties
	{
		public PluginData.PagingServiceInfo pagingServiceInfo;
		public string connectionString = "";

		public string modemReset = "AT&F";
		public string modemInitialization = "ATE0L0M1Q0V1X4S0=0";
    }
}
