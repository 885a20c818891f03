/*
 * Trace-log entry: communication type (default Send), construction time, an optional ipNumber and
 * the logged text.
 */
using System;
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	public class CommunicationLine
	{
		public CommunicationType communicationType = CommunicationType.Send;
		public DateTime logTime = DateTime.Now;
		public string ipNumber = "";
		public string communicationLog = "";

		public CommunicationLine()
		{
		}
	}
}
