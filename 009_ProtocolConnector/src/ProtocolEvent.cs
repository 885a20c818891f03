/*
 * Event-log entry: construction time, a message and a trace, e.g. an exception's Message and
 * ToString.
 */
using System;
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	public class ProtocolEvent
	{
		public DateTime eventTime = DateTime.Now;
		public string eventString = "";
		public string eventTrace = "";

		public ProtocolEvent()
		{
		}
	}
}
