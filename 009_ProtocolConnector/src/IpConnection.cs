/*
 * Drives a protocol over a TCP transport through repeated StateMachine calls. While the port is
 * closed, it tries to open it, waiting 5 seconds after a failed attempt or a lost connection.
 * While the port is open, it steps the protocol and reacts to lost or finished sessions. Messages,
 * status, events and trace lines are read straight from the protocol or the transport.
 */
using System;
using System.Collections;

namespace ProtocolConnector
{
	/// <summary>
	/// TCP connection controlling the protocol execution; IpServerConnection and
	/// IpClientConnection open its port.
	/// </summary>
	public abstract class IpConnection : ILineInterface
	{
		private ICommunicationInterface ipCommunication;
		private IProtocolInterface protocol = null;
		/// <summary>
		/// Starts at construction time, so the first StateMachine call tries to open the port at
		/// once.
		/// </summary>
		private DateTime nextConnectionTime = DateTime.Now;
		private string connectionString = "";

		protected IpConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol, ICommunicationInterface ipCommunication)
		{
			connectionString = connectionProperties.connectionString;
			this.protocol = protocol;
			this.ipCommunication = ipCommunication;
			protocol.Connection = ipCommunication;
		}

		protected abstract bool IsPortOpen { get; }
		protected abstract bool OpenPort(string connectionString);
		protected abstract void ClosePort();

		public int AdvisedSleepTime
		{
			get { return protocol.AdvisedSleepTime; }
		}

		public void Close()
		{
			ClosePort();
		}

		public string StatusText
		{
			get { return ""; }
		}

		public void ReloadGlobalOptions()
		{
			protocol.ReloadGlobalOptions();
		}

		/// <summary>
		/// Opens the port, retrying every 5 seconds, and runs the protocol while it is open.
		/// </summary>
		public Protocol.Response StateMachine()
		{
			Protocol.Response response = Protocol.Response.Busy;

			if (!IsPortOpen)
			{
				// OpenPort runs only once the wait has passed. For example, a failed open at
				// 10:00:00 sets the next try to 10:00:05, and calls before then return Busy
				// without touching the port.
				if (DateTime.Now >= nextConnectionTime && !OpenPort(connectionString))
				{
					nextConnectionTime = DateTime.Now.AddSeconds(5);
				}
			}
			else
			{
				switch (protocol.StateMachine())
				{
					case Protocol.Response.ConnectionLost:
						ClosePort();
						nextConnectionTime = DateTime.Now.AddSeconds(5);
						break;
					// Done closes the port without setting a wait, so a later call would open it
					// again immediately.
					case Protocol.Response.Done:
						ClosePort();
						response = Protocol.Response.Done;
						break;
				}
			}
			return response;
		}

		public ArrayList GetMessageOutList()
		{
			return protocol.GetMessageOutList();
		}

		public ConnectorStatusInfo GetConnectorStatus()
		{
			return protocol.GetConnectorStatus();
		}

		public ArrayList GetEventList()
		{
			return ipCommunication.GetEventList();
		}

		public void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
		{
			ipCommunication.AddTraceLog(communicationType, ipNumber, communicationLog);
		}

		public ArrayList GetTraceLogList()
		{
			return ipCommunication.GetTraceLogList();
		}
	}
}
