/*
 * Ties IpConnection to a TCP listener. One IpServerCommunication is created per connection and
 * shared: the base hands it to the protocol, which reads and writes clients through it. The port
 * overrides here start, stop and check listening on that same object.
 */
namespace ProtocolConnector
{
	/// <summary>
	/// TCP server connection: the protocol serves every client that connects to the port.
	/// </summary>
	public class IpServerConnection : IpConnection
	{
		private IpServerCommunication ipCommunication;

		public IpServerConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
			: this(connectionProperties, protocol, new IpServerCommunication())
		{
		}

		private IpServerConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol, IpServerCommunication ipCommunication)
			: base(connectionProperties, protocol, ipCommunication)
		{
			this.ipCommunication = ipCommunication;
		}

		protected override bool IsPortOpen { get { return ipCommunication.IsPortOpen; } }
		protected override bool OpenPort(string connectionString) { return ipCommunication.OpenPort(connectionString); }
		protected override void ClosePort() { ipCommunication.ClosePort(); }
	}
}
