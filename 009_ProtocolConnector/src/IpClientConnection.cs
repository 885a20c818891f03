/*
 * Ties IpConnection to a TCP client transport. The public constructor creates one
 * IpClientCommunication and passes it to the base, which gives it to the protocol for its I/O. It
 * is also kept in this field, through which the port overrides open, close and query it.
 */
namespace ProtocolConnector
{
	/// <summary>
	/// TCP client connection: the protocol talks to the device or terminal server at host:port.
	/// </summary>
	public class IpClientConnection : IpConnection
	{
		private IpClientCommunication ipCommunication;

		public IpClientConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
			: this(connectionProperties, protocol, new IpClientCommunication())
		{
		}

		private IpClientConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol, IpClientCommunication ipCommunication)
			: base(connectionProperties, protocol, ipCommunication)
		{
			this.ipCommunication = ipCommunication;
		}

		protected override bool IsPortOpen { get { return ipCommunication.IsPortOpen; } }
		protected override bool OpenPort(string connectionString) { return ipCommunication.OpenPort(connectionString); }
		protected override void ClosePort() { ipCommunication.ClosePort(); }
	}
}
