using System;
using System.Collections;

namespace ProtocolConnector
{
	/// <summary>
	/// TCP client connection controlling the protocol execution: the protocol talks to the device
	/// or terminal server at host:port.
	/// </summary>
	public class IpClientConnection : ILineInterface
	{
		private IpClientCommunication ipCommunication = new IpClientCommunication();
		private IProtocolInterface protocol = null;
		private DateTime nextConnectionTime = DateTime.Now;
		private string connectionString = "";

		public IpClientConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
		{
			connectionString = connectionProperties.connectionString;
			this.protocol = protocol;
			protocol.Connection = ipCommunication;
		}

		public int AdvisedSleepTime
		{
			get { return protocol.AdvisedSleepTime; }
		}

		public void Close()
		{
			ipCommunication.ClosePort();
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
		/// Connects, retrying every 5 seconds, and runs the protocol while it is open.
		/// </summary>
		public Protocol.Response StateMachine()
		{
			Protocol.Response response = Protocol.Response.Busy;

			if (!ipCommunication.IsPortOpen)
			{
				if (DateTime.Now >= nextConnectionTime && !ipCommunication.OpenPort(connectionString))
				{
					nextConnectionTime = DateTime.Now.AddSeconds(5);
				}
			}
			else
			{
				switch (protocol.StateMachine())
				{
					case Protocol.Response.ConnectionLost:
						ipCommunication.ClosePort();
						nextConnectionTime = DateTime.Now.AddSeconds(5);
						break;
					case Protocol.Response.Done:
						ipCommunication.ClosePort();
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
