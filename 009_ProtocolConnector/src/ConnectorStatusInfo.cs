/*
 * Status snapshot: an active flag and a status message, defaulting to false and empty.
 */
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	public class ConnectorStatusInfo
	{
		public bool active = false;
		public string statusMessage ="";		
		
		public ConnectorStatusInfo()
		{
		}
	}
}
