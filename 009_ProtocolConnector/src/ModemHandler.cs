/*
 * Drives a serial modem line through a Hayes-style command state machine whose state lives in
 * ConnectionInfo (modemState, lastLineActivity, readBuffer and the overall state).
 * HandleModemCommandMode advances a physical modem at most one step per call: reset, optional
 * init, wait for RING, answer, and a timed "+++" escape plus hangup. Repeated calls are therefore
 * needed both to consume responses and to let the one-second waits elapse.
 * HandleModemEmulationMode instead answers AT commands itself, and ModemBreakDetected watches DCD
 * or a "NO CARRIER" line to send the connection back to command handling. Every response is taken
 * from readBuffer one line at a time by GetModemCommand, and every timed step measures from
 * lastLineActivity through IsTimeout.
 */
using System;
using System.Threading;

namespace ProtocolConnector
{
	class ModemHandler
	{
		public static void HandleModemCommandMode(ConnectionInfo connectionInfo, ICommunicationInterface connection)
		{
			// A fresh line is reset first, and nothing else is sent until the modem answers "OK".
			if (connectionInfo.modemState == ConnectionInfo.ModemState.Initial)
			{
				// sent reset
				connection.SendComm(connectionInfo.connectionId, connectionInfo.connectorInfo.modemCommandReset + "\r");
				connectionInfo.lastLineActivity = DateTime.Now;
				connectionInfo.modemState = ConnectionInfo.ModemState.WaitForResetResponse;
			}
			else if (connectionInfo.modemState == ConnectionInfo.ModemState.ForceHangup)
			{
				// No escape is sent yet: this only starts the first one-second quiet period, which
				// a Hayes-style modem needs before "+++" to treat it as an escape rather than
				// data.
				connectionInfo.lastLineActivity = DateTime.Now;
				connectionInfo.modemState = ConnectionInfo.ModemState.HangupFirstWait;
			}
			else if (connectionInfo.modemState == ConnectionInfo.ModemState.HangupFirstWait)
			{
				// IsTimeout needs strictly more than one second since lastLineActivity, so this
				// branch usually waits several calls.
				if (IsTimeout(ref connectionInfo.lastLineActivity, new TimeSpan(0, 0, 1)))
				{
					connection.SendComm(connectionInfo.connectionId, "+++");
					connectionInfo.lastLineActivity = DateTime.Now;
					connectionInfo.modemState = ConnectionInfo.ModemState.HangupSecondWait;
				}
			}
			else if (connectionInfo.modemState == ConnectionInfo.ModemState.HangupSecondWait)
			{
				if (IsTimeout(ref connectionInfo.lastLineActivity, new TimeSpan(0, 0, 1)))
				{
					// The second quiet period after "+++" has passed, so the modem should accept
					// the hangup command.
					connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Switched to modem command mode.");
					connection.SendComm(connectionInfo.connectionId, connectionInfo.connectorInfo.modemCommandHangup + "\r");
					connectionInfo.lastLineActivity = DateTime.Now;
					connectionInfo.modemState = ConnectionInfo.ModemState.WaitForHangupResponse;
				}
			}
			else
			{
				// Every waiting state reads at most one response line per call, so further
				// buffered lines are handled on later calls.
				if (connectionInfo.readBuffer.Length > 0)
				{
					string modemCommand = GetModemCommand(ref connectionInfo.readBuffer, connection);
					// An empty result means there is no complete line yet, or the buffer began
					// with a bare line break that was only consumed.
					if (modemCommand != "")
					{
						// GetModemCommand upper-cases its result, so the configured ring and
						// connect strings match only if set in upper case.
						if (connectionInfo.modemState == ConnectionInfo.ModemState.WaitForResetResponse)
						{
							// ignore all up to "OK"
							if (modemCommand == "OK")
							{
								// sent init
								if (connectionInfo.connectorInfo.modemCommandInit != "")
								{
									// An empty init command is skipped, but the state still moves
									// on to WaitForRing.
									connection.SendComm(connectionInfo.connectionId, connectionInfo.connectorInfo.modemCommandInit + "\r");
								}

								connectionInfo.lastLineActivity = DateTime.Now;
								connectionInfo.modemState = ConnectionInfo.ModemState.WaitForRing;
							}
						}
						else if (connectionInfo.modemState == ConnectionInfo.ModemState.WaitForRing)
						{
							// ignore all up to "RING"
							if (modemCommand == connectionInfo.connectorInfo.modemResponseRing)
							{
								// sent answer
								connection.SendComm(connectionInfo.connectionId, connectionInfo.connectorInfo.modemCommandAnswer + "\r");

								// The answer command is sent with no check of its result here; the
								// reply is judged in WaitForAnswerResponse.
								connectionInfo.lastLineActivity = DateTime.Now;
								connectionInfo.modemState = ConnectionInfo.ModemState.WaitForAnswerResponse;
							}
						}
						else if (connectionInfo.modemState == ConnectionInfo.ModemState.WaitForAnswerResponse)
						{
							// did answer succeed?
							if (modemCommand.StartsWith(connectionInfo.connectorInfo.modemResponseConnect))
							{
								// StartsWith lets a response with a rate suffix count, e.g.
								// "CONNECT 9600" matches a configured "CONNECT".
								connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Switched to data mode.");
								connectionInfo.lastLineActivity = DateTime.Now;
								connectionInfo.modemState = ConnectionInfo.ModemState.Idle;
								// The overall state switches to Connected, handing the line to
								// data mode.
								connectionInfo.state = ConnectionInfo.State.Connected;
							}
							else if (modemCommand == "NO CARRIER")
							{
								// The answer failed: the modem goes Idle but the overall state is
								// left unchanged.
								connectionInfo.lastLineActivity = DateTime.Now;
								connectionInfo.modemState = ConnectionInfo.ModemState.Idle;
							}
						}
						else if (connectionInfo.modemState == ConnectionInfo.ModemState.WaitForHangupResponse)
						{
							// did hangup succeed?
							if (modemCommand == "OK")
							{
								connectionInfo.lastLineActivity = DateTime.Now;
								connectionInfo.modemState = ConnectionInfo.ModemState.Idle;
							}
						}
					}
				}
			}

			// check timeout
			if (connectionInfo.modemState != ConnectionInfo.ModemState.WaitForRing)
			{
				// Waiting for a call may last any length of time, so only WaitForRing is exempt.
				// In every other state, Idle included, no activity within modemResponseTimeout
				// sends "+++" and drops to Idle.
				if (IsTimeout(ref connectionInfo.lastLineActivity, connectionInfo.connectorInfo.modemResponseTimeout))
				{
					connection.SendComm(connectionInfo.connectionId, "+++");
					// Blocks the calling thread for one second to give the guard time after the
					// escape.
					System.Threading.Thread.Sleep(1000);			
					connectionInfo.lastLineActivity = DateTime.Now;
					connectionInfo.modemState = ConnectionInfo.ModemState.Idle;
				}
			}
		}

		/// <summary>
		/// Only switches state and logs; emulated command replies are produced later by
		/// HandleModemEmulationMode.
		/// </summary>
		public static void StartModemEmulationMode(ConnectionInfo connectionInfo, ICommunicationInterface connection)
		{
			connectionInfo.state = ConnectionInfo.State.ModemEmulationMode;
			connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Switched to modem emulation command mode.");
		}

		public static void HandleModemEmulationMode(ConnectionInfo connectionInfo, ICommunicationInterface connection)
		{
			// With no complete line, this returns "" and neither branch below matches, so nothing
			// is sent.
			string modemCommand = GetModemCommand(ref connectionInfo.readBuffer, connection);
			// is "ATD" (with or without number) sent?
			if (modemCommand.ToUpperInvariant().StartsWith("ATD"))
			{
				// send the connection string
				connection.SendComm(connectionInfo.connectionId, connectionInfo.connectorInfo.modemResponseConnect + "\r\n"); 
				connectionInfo.state = ConnectionInfo.State.Connected;
				connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Switched to data mode.");
			}
			// another AT command (leading "+" chars ignored)?, sent "OK"
			else if (modemCommand.TrimStart('+').ToUpperInvariant().StartsWith("AT"))
			{
				connection.SendComm(connectionInfo.connectionId, "OK" + "\r\n");
			}
		}

		/// <summary>
		/// Detects signals that the physical modem is no longer connected.
		/// </summary>
		public static bool ModemBreakDetected(ConnectionInfo connectionInfo, ICommunicationInterface connection)
		{
			// Auto turns on both checks; each other setting turns on only its own check.
			bool checkDCD = (connectionInfo.connectorInfo.modemConnectionBreakDetection == PluginData.ModemConnectionBreakType.Auto) || (connectionInfo.connectorInfo.modemConnectionBreakDetection == PluginData.ModemConnectionBreakType.DataCarrierDetect);
			bool checkNC = (connectionInfo.connectorInfo.modemConnectionBreakDetection == PluginData.ModemConnectionBreakType.Auto) || (connectionInfo.connectorInfo.modemConnectionBreakDetection == PluginData.ModemConnectionBreakType.NO_CARRIER);

			bool breakDetected = false;
			if (checkDCD && (connection.IsConnected == false))
			{
				connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Data Carrier Detect signal low, connection lost.");
				breakDetected = true;
			}
			if (checkNC)
			{
				int indexNC = connectionInfo.readBuffer.IndexOf("NO CARRIER");
				// is "NO CARRIER" found on a line of its own?
				if (indexNC >= 0)
				{
					// The 10-character "NO CARRIER" must be followed by at least one more
					// character: found at index 5, the buffer needs a length over 15 so index 15
					// exists and can be tested for a line break.
					if (connectionInfo.readBuffer.Length > indexNC + 10)
					{
						if ((indexNC == 0) || (connectionInfo.readBuffer[indexNC - 1] == '\r') || (connectionInfo.readBuffer[indexNC - 1] == '\n'))
						{
							if ((connectionInfo.readBuffer[indexNC + 10] == '\r') || (connectionInfo.readBuffer[indexNC + 10] == '\n'))
							{
								// Text before the match is logged and dropped. GetModemCommand
								// then consumes the "NO CARRIER" line and the line breaks after
								// it.
								connection.AddTraceLog(CommunicationType.Receive, connectionInfo.ipNumber, connectionInfo.readBuffer.Substring(0, indexNC));
								connectionInfo.readBuffer = connectionInfo.readBuffer.Substring(indexNC);
								GetModemCommand(ref connectionInfo.readBuffer, connection);
								breakDetected = true;
							}
						}
					}
				}
			}
			if (breakDetected == true)
			{
				// A physical modem is forced through the timed hangup sequence; an emulated one
				// goes back to emulation command mode.
				if (connectionInfo.connectorInfo.modemEmulation == false)
				{
					connectionInfo.modemState = ConnectionInfo.ModemState.ForceHangup;
					connectionInfo.lastLineActivity = DateTime.Now;
					connectionInfo.state = ConnectionInfo.State.ModemCommandMode;
				}
				else
				{
					connectionInfo.modemState = ConnectionInfo.ModemState.WaitForAnswerResponse;
					connectionInfo.lastLineActivity = DateTime.Now;
					connectionInfo.state = ConnectionInfo.State.ModemEmulationMode;
					connection.AddTraceLog(CommunicationType.Information, connectionInfo.ipNumber, "Switched to modem emulation command mode.");
				}
			}
			return breakDetected;
		}

		/// <summary>
		/// Returns the first line of readBuffer, trimmed and upper-cased, and removes it together
		/// with its following line-break characters. Without any '\r' or '\n', it returns "" and
		/// leaves the buffer untouched. Example: "ok\r\nRING\r\n" gives index1 = 2 and index2 = 4,
		/// returning "OK" and leaving "RING\r\n".
		/// </summary>
		private static string GetModemCommand(ref string readBuffer, ICommunicationInterface connection)
		{
			string modemCommand = "";
			int index1 = -1;
			int index2 = -1;

			int readBufferLength = readBuffer.Length;
			for (int index = 0; index < readBufferLength; index++)
			{
				// find end of first command
				if (index1 == -1)
				{
					if ((readBuffer[index] == '\r') || (readBuffer[index] == '\n'))
					{
						index1 = index;
					}
				}
				// command found, find start of second command
				else
				{
					if ((readBuffer[index] != '\r') && (readBuffer[index] != '\n'))
					{
						index2 = index;
						break;
					}
				}
			}
			if (index1 != -1)
			{
				modemCommand = readBuffer.Substring(0, index1).Trim().ToUpperInvariant();
				if (index2 != -1)
				{
					// Only the consumed part is logged: the line plus its trailing breaks.
					connection.AddTraceLog(CommunicationType.Receive, "", readBuffer.Substring(0, index2));
					readBuffer = readBuffer.Substring(index2);
				}
				else
				{
					// Nothing follows the breaks, so the whole buffer is consumed.
					connection.AddTraceLog(CommunicationType.Receive, "", readBuffer);
					readBuffer = "";
				}
			}
			return modemCommand.Trim();
		}   

		/// <summary>
		/// Returns true only when strictly more than timoutValue has passed since startTime. If
		/// startTime lies in the future, for example after the clock was set back, it is reset to
		/// now, so the wait starts over instead of never ending.
		/// </summary>
		private static bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue) 
		{
			bool isTimeout = false;
			DateTime now = DateTime.Now;
			TimeSpan timeSpan = now.Subtract(startTime);
			if (timeSpan > timoutValue)
			{
				isTimeout = true;
			}
			if (DateTime.Now.Subtract(startTime) < new TimeSpan(0)) 
			{
				startTime = DateTime.Now;
			}
			return isTimeout;
		}
	}
}
