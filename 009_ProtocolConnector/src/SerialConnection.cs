/*
 * Runs a protocol over a serial port and decides when the port is opened and closed. The
 * constructor gives the protocol this class's SerialCommunication as its connection, so the
 * protocol's reads, writes and logging all use the same port object that StateMachine opens and
 * closes. The owner calls StateMachine repeatedly. In Idle it tries to open the port and retries
 * five seconds after a failure. In ExecuteProtocol it runs one protocol step per call. Message,
 * status and log queries are passed on to the protocol or to the port object.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using Weldador;
using Weldador.SerialPort;
using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	/// <summary>
	/// Serial line connection controlling the protocol execution.
	/// </summary>
	public class SerialConnection : ILineInterface
	{
		enum State { Idle, ExecuteProtocol };
		/// <summary>
		/// Defaults to Idle, the first enum member, so the first StateMachine call tries to open
		/// the port.
		/// </summary>
		private State state;
		private SerialCommunication serialCommunication = new SerialCommunication();
		private IProtocolInterface protocol = null;

		private DateTime lastSendTime = DateTime.Now;
		/// <summary>
		/// Starts at construction time so the first open attempt happens at once; later it is
		/// pushed five seconds past each failed or lost connection.
		/// </summary>
		private DateTime nextConnectionTime = DateTime.Now;
		private TimeSpan modemTimeout = new TimeSpan(0, 0, 10);
		private TimeSpan dialTimeout = new TimeSpan(0, 0, 60);
		private TimeSpan escapeTimeout = new TimeSpan(0, 0, 0, 0, 1500);
		private ArrayList messageOutList = null;
		private ArrayList messageOutResponseList = new ArrayList();
		private string connectionString = "";
		private string modemReset = "";
		private string modemInitialization = "";
		private string statusText = "";

		/// <summary>
		/// Constructor for the connection.
		/// </summary>
		/// <param name="connectionProperties">Connection properties</param>
		/// <param name="protocol">Protocol executed on the connection</param>
		public SerialConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
		{
			connectionString = connectionProperties.connectionString;
			modemReset = connectionProperties.modemReset;
			modemInitialization = connectionProperties.modemInitialization;

			this.protocol = protocol;
			// After this assignment the protocol's send, receive and log calls go through the port
			// this class manages.
			protocol.Connection = serialCommunication;
		}

		/// <summary>
		/// Gets the advised sleep time before the next call.
		/// </summary>
		public int AdvisedSleepTime
		{
			get
			{
				// -1 means no advice when there is no protocol; otherwise the protocol's own
				// advice is passed through unchanged.
				int sleepTime = -1;

				if (protocol != null)
				{
					sleepTime = protocol.AdvisedSleepTime;
				}

				return(sleepTime);
			}
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
			serialCommunication.ClosePort();
		}
		public string StatusText
		{
			get
			{ 
				return statusText;
			}
		}

		/// <summary>
		/// Reloads special global options not applied directly.
		/// </summary>
		public void ReloadGlobalOptions()
		{
            if (protocol != null)
			{
				protocol.ReloadGlobalOptions();
			}
		}

		/// <summary>
		/// State machine controlling the connection and protocol
		/// execution sequence.
		/// </summary>
		/// <returns>Protocol response.</returns>
		public Protocol.Response StateMachine()
		{
			// Busy is the default result; only a Done reported by the protocol changes what the
			// caller sees.
			Protocol.Response response = Protocol.Response.Busy;

			switch (state)
			{
				case State.Idle:

					// Before nextConnectionTime, Idle does nothing and returns Busy, so each call
					// costs nothing until the retry time is reached.
					if (DateTime.Now >= nextConnectionTime)
					{
						serialCommunication.OpenPort(connectionString);
						if (serialCommunication.IsPortOpen)
						{
							state = State.ExecuteProtocol;
						}
						else
						{
							// The port is closed even though opening failed, and a retry is
							// scheduled; a failure at time t makes the first call at or after t+5
							// s try again.
							serialCommunication.ClosePort();
							state = State.Idle;
							nextConnectionTime = DateTime.Now.AddSeconds(5);
						}
					}
					break;
				case State.ExecuteProtocol:

					if (serialCommunication.IsPortOpen)
					{
						// On ConnectionLost the port is closed but the state stays
						// ExecuteProtocol, so the next call finds the port closed, falls to the
						// else branch, and only then returns to Idle. Done also closes the port
						// and is returned to the caller. Any other protocol result leaves the port
						// open and returns Busy.
						switch(protocol.StateMachine())
						{
							case Protocol.Response.ConnectionLost:
								serialCommunication.ClosePort();
								nextConnectionTime = DateTime.Now.AddSeconds(5);
								break;
							case Protocol.Response.Done:
								serialCommunication.ClosePort();
								response = Protocol.Response.Done;
								break;
						}
					}
					else
					{
						serialCommunication.ClosePort();
						state = State.Idle;
						nextConnectionTime = DateTime.Now.AddSeconds(5);
					}
					break;
			}

			return(response);
		}

		public ArrayList GetMessageOutList()
		{
			ArrayList messageOutList = null;

			// The protocol's list, which may be null, comes first; messages held by this class are
			// appended after it.
			messageOutList = protocol.GetMessageOutList();

			if(this.messageOutList != null)
			{
				if(messageOutList == null)
				{
					messageOutList = new ArrayList();
				}
				messageOutList.AddRange(this.messageOutList);
				// Cleared after merging so each held message is handed out only once.
				this.messageOutList = null;
			}

			return(messageOutList);
		}

		public ConnectorStatusInfo GetConnectorStatus()
		{
			return protocol.GetConnectorStatus();
		}

		private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
		{
			bool timeout = false;
			DateTime currentTime = DateTime.Now;
            if (currentTime.Subtract(startTime) > timoutValue)
			{
				timeout = true;
			}

			if(DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
			{
				startTime = DateTime.Now;
			}
			
			return(timeout);
		}

		public ArrayList GetEventList()
		{
			return serialCommunication.GetEventList();
		}

		private void AddEventLog(string eventString, string eventTrace)
		{
			serialCommunication.AddEventLog(eventString, eventTrace);
		}

		public void AddTraceLog(CommunicationType communicationType, string ipNumber, 
			string communicationLog)
		{
			serialCommunication.AddTraceLog(communicationType, ipNumber, communicationLog);
		}

		public ArrayList GetTraceLogList()
		{
			return serialCommunication.GetTraceLogList();
		}
	}
}
