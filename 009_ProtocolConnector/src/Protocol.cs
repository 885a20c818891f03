/*
 * Holds only the Response enum: Busy, ConnectionLost and Done.
 */
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{		
	public class Protocol
	{				
		public enum Response
		{ 
			Busy,
			ConnectionLost,
			Done
		}

		public Protocol()
		{
		}
	}
}
