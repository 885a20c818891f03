/*
 * Connection string plus default modem reset and initialization command strings, all plain public
 * fields.
 */
using Weldador.SerialPort;
using System.Windows.Forms;

namespace ProtocolConnector
{
	public class ConnectionProperties
	{
		public string connectionString = "";
		public string modemReset="AT&F";
		public string modemInitialization="ATE0L0M1Q0V1X4S0=0";
		
		public ConnectionProperties()
		{
		}
	}
}
