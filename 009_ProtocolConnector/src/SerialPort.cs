using System.Net.Sockets;
using System.IO.Ports;

using Weldador;
using static ProtocolConnector.PluginData;


#region Interface

namespace ProtocolConnector
{
	/// <summary>
	/// Interface specifying the methods any communication interface in the sms connector need
	/// to implement. 
	/// </summary>
	public interface ICommunicationInterface
	{
		void SendComm(string connectionId, string communicationString);
		void SendComm(string communicationString);
		byte[] ReceiveCommLine(string connectionId);
		byte[] ReceiveCommLine();
		/// <summary>
		/// Must be called for each new connection with the accept decision.
		/// </summary>
		void AcceptConnection(string connectionId, bool accept);
		void CloseConnection(string connectionId);
		string GetRemoteAddress(string connectionId);
		bool IsConnected { get; }
		System.Collections.ArrayList GetConnectionList();
		void AddEventLog(string eventString, string eventTrace);
		System.Collections.ArrayList GetEventList();
		void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog);
		System.Collections.ArrayList GetTraceLogList();

		ConnectorStatusInfo GetConnectorStatus();
	}

	public enum CommunicationType { None, Information, Send, Receive };

	/// <summary>
	/// Interface for a connection that performs the communication and controls the protocol.
	/// </summary>
	public interface ILineInterface
	{
		string StatusText { get;}

		void Close();
		Protocol.Response StateMachine();
		System.Collections.ArrayList GetMessageOutList();
		ConnectorStatusInfo GetConnectorStatus();
		System.Collections.ArrayList GetEventList();
		void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog);
		System.Collections.ArrayList GetTraceLogList();
		int AdvisedSleepTime { get; }

		/// <summary>
		/// Reloads special global options not applied directly.
		/// </summary>
		void ReloadGlobalOptions();
	}

	/// <summary>
	/// Interface for a protocol to implement.
	/// </summary>
	public interface IProtocolInterface
	{
		/// <summary>
		/// Write-only; the line sets it before the first StateMachine call, and the protocol relies
		/// on it for all I/O.
		/// </summary>
		ICommunicationInterface Connection {set;}

		Protocol.Response StateMachine();
		System.Collections.ArrayList GetMessageOutList();
		ConnectorStatusInfo GetConnectorStatus();
		void AddEventLog(string eventString, string eventTrace);
		System.Collections.ArrayList GetEventList();
		System.Collections.ArrayList GetTraceLogList();
		/// <summary>
		/// -1 means no advice; a positive value is a suggested wait between calls.
		/// </summary>
		int AdvisedSleepTime { get; }

		/// <summary>
		/// Reloads special global options not applied directly.
		/// </summary>
		void ReloadGlobalOptions();
	}
}

#endregion
