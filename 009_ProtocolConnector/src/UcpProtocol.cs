/*
 * Serves UCP clients over the ICommunicationInterface set through Connection and keeps one
 * ConnectionInfo per connection id. Each StateMachine call first syncs that list with the ids the
 * channel reports. It then appends received bytes to each connection's read buffer and, depending
 * on the connection's state, passes it to the modem handler or to UcpStateMachine. UcpStateMachine
 * cuts the buffer into STX/ETX frames, parses them, and answers logons and submissions. Accepted
 * submissions are queued by HandleMessageOut and drained by GetMessageOutList. Connection must be
 * set before StateMachine, status or logging calls are made.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Weldador;
using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	/// <summary>
	/// UCP protocol handler for the connector connections.
	/// </summary>
	public class UcpProtocol : IProtocolInterface
	{
		/// <summary>
		/// Holds one entry per accepted connection id; UpdateConnectionList adds and prunes
		/// entries. Each entry carries its own read buffer, packet list, state, user id and
		/// validation flag.
		/// </summary>
		private System.Collections.Generic.List<ConnectionInfo> connectionList =
			new List<ConnectionInfo>();
		
		private ConnectorInfo			connectorInfo;
		private ThreadBase.GlobalOptionsRecord	globalSettings;
		private ICommunicationInterface	connection = null;
		private Database				database;
		private HTTPCallbacks			httpCallback;
		private UserAuthentication		userAuthentication;
		private System.Collections.ArrayList	messageOutList;
		private string					moduleName = "";
		
		private ConnectorStatusInfo			connectorStatus = new ConnectorStatusInfo();

		/// <summary>
		/// Constructor for the Ucp protocol.
		/// </summary>
		/// <param name="connectorInfo">Connector information.</param>
		/// <param name="database">Database object.</param>
		/// <param name="moduleName">Connector module name.</param>
		/// <param name="globalSettings">Global settings.</param>
		public UcpProtocol(ConnectorInfo connectorInfo, Database database, string moduleName,
			ThreadBase.GlobalOptionsRecord globalSettings)
		{
			this.connectorInfo = connectorInfo;
			this.database = database;
			this.moduleName = moduleName;
			this.globalSettings = globalSettings;
			this.httpCallback = new HTTPCallbacks(globalSettings.httpCallBacksWebPage,
				globalSettings.httpCallBacksUsePostMethod, globalSettings.httpCallBacksUseMinimalClient,
				globalSettings.httpCallBacksTimeout);

			// userAuthentication is created only for the WebConnector password list type, and only
			// the WebConnector branches of ValidateUserId and ValidateUser use it.
			if(this.connectorInfo.passwordListType == PasswordListType.WebConnector)
			{
				this.userAuthentication = new UserAuthentication(UserAuthentication.GetUserPasswordFilename(
					globalSettings.usernamePasswordFileList, this.connectorInfo.passwordListWebConnectorId),
					globalSettings.adminPasswordHash);
			}
		}

		/// <summary>
		/// Sets the connection.
		/// </summary>
		public ICommunicationInterface Connection
		{
			set
			{
				connection = value;
			}
		}

		/// <summary>
		/// Gets the connector status.
		/// </summary>
		/// <returns>Connector status.</returns>
		public ConnectorStatusInfo GetConnectorStatus()
		{
			return(this.connection.GetConnectorStatus());
		}

		/// <summary>
		/// Reloads special global options not applied directly.
		/// </summary>
		public void ReloadGlobalOptions()
		{
			// Re-reads the four callback settings from globalSettings and passes them to the
			// callback object built in the constructor.
			this.httpCallback.ChangeSettings(globalSettings.httpCallBacksWebPage, globalSettings.httpCallBacksUsePostMethod,
				globalSettings.httpCallBacksUseMinimalClient, globalSettings.httpCallBacksTimeout);
		}

		/// <summary>
		/// Set by HandleMessageOut on each submission; MinValue means no activity yet, so
		/// AdvisedSleepTime starts at -1.
		/// </summary>
		DateTime lastHighActivity = DateTime.MinValue;
		int highActivityTimeout = 30;
		public int AdvisedSleepTime
		{
			get
			{
				int sleepTime = -1;

                // Within highActivityTimeout seconds of the last submission the advice is 10,
                // otherwise -1. For example, a submission at t gives 10 when queried at t+29 s and
                // -1 at t+31 s.
                if (DateTime.Now < lastHighActivity.AddSeconds(highActivityTimeout))
				{
					sleepTime = 10;
				}

				return(sleepTime);
			}
		}

		/// <summary>
		/// State machine performing the protocol.
		/// </summary>
		/// <returns>Protocol response.</returns>
		public Protocol.Response StateMachine()
		{
			// Busy is returned on every call; this state machine never reports Done or
			// ConnectionLost to its line.
			Protocol.Response response = Protocol.Response.Busy;

			// Runs first so that new connections are served in this same pass and vanished ones
			// are dropped before any read.
			UpdateConnectionList();

			foreach(ConnectionInfo ucpConnection in connectionList)
			{
				byte [] receiveBuffer = connection.ReceiveCommLine(ucpConnection.connectionId);
				if(receiveBuffer.Length > 0)
				{
					// Bytes are decoded with code page 1252 and appended, so partial frames
					// accumulate across calls until ReadUCPPacketList finds their ETX.
					ucpConnection.readBuffer += System.Text.Encoding.GetEncoding(1252).GetString(receiveBuffer, 0, 
						receiveBuffer.Length);
				}

				if(ucpConnection.state == ConnectionInfo.State.ModemCommandMode)
				{
					ModemHandler.HandleModemCommandMode(ucpConnection, connection);
					// lastLineActivity is reset when the modem handler reaches Connected, so the
					// inactivity timeout counts from the start of the data session.
					if(ucpConnection.state == ConnectionInfo.State.Connected)
					{
						ucpConnection.lastLineActivity = DateTime.Now;
					}
				}
				else if(ucpConnection.state == ConnectionInfo.State.ModemEmulationMode)
				{
					ModemHandler.HandleModemEmulationMode(ucpConnection, connection);
					if(ucpConnection.state == ConnectionInfo.State.Connected)
					{
						ucpConnection.lastLineActivity = DateTime.Now;
					}
				}
				else if(ucpConnection.state == ConnectionInfo.State.Connected)
				{
					// The modemConnected check comes first. With both modem flags set, a break
					// leads to command mode with a forced hangup rather than back to emulation
					// mode.
					if(this.connectorInfo.modemConnected && ModemHandler.ModemBreakDetected(ucpConnection, connection))
					{
						ucpConnection.state = ConnectionInfo.State.ModemCommandMode;
						ucpConnection.modemState = ConnectionInfo.ModemState.ForceHangup;
					}
					else if(this.connectorInfo.modemEmulation && ModemHandler.ModemBreakDetected(ucpConnection, connection))
					{
						ucpConnection.state = ConnectionInfo.State.ModemEmulationMode;
					}
					else if(!UcpStateMachine(ucpConnection))
					{
						if(this.connectorInfo.modemEmulation)
						{
							ModemHandler.StartModemEmulationMode(ucpConnection, connection);
						}
						else if(this.connectorInfo.modemConnected)
						{
							ucpConnection.state = ConnectionInfo.State.ModemCommandMode;
							ucpConnection.modemState = ConnectionInfo.ModemState.ForceHangup;
						}
					}
				}
			}

			return(response);
		}

		public bool UcpStateMachine(ConnectionInfo ucpConnection)
		{
			//result
			bool result = true;
			//loop variables in foreach loops
			UCP.PacketInfo packetInfo;
			UCP.PacketInfo responsePacketInfo;
			string password;
			string errorCode = null;
			string errorText = null;

			// Frames are extracted before the timeout check, so a frame completed in this pass
			// refreshes lastLineActivity first and prevents a timeout.
			ReadUCPPacketList(ucpConnection);

			//check for connection inactivity timeout
			if(this.connectorInfo.connectionTimeoutString != ""
				&& IsTimeout(ref ucpConnection.lastLineActivity, this.connectorInfo.connectionTimeout))
			{
				// On timeout, unframed bytes still in the buffer are logged before the close.
				// lastLineActivity is reset so the timeout does not fire again on the next pass.
				// Packets already framed are still processed below.
				if(ucpConnection.readBuffer.Length > 0)
				{
					AddTraceLog(CommunicationType.Receive, ucpConnection.ipNumber, ucpConnection.readBuffer);
				}
				AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Connection inactivity timeout, connection closed.");
				connection.CloseConnection(ucpConnection.connectionId);
				result = false;
				ucpConnection.lastLineActivity = DateTime.Now;
			}

			if(ucpConnection.packetList.Count > 0)
			{
				foreach(string UCPMessage in ucpConnection.packetList)
				{
					try
					{
						// Each packet is parsed and answered on its own; an exception is logged
						// and the loop goes on with the next packet.
						packetInfo = UCP.GetPacketInfo(UCPMessage, UCP.CharacterSet.SmsDefault);
						//if error code is -1 - packet was parsed
						if(packetInfo.errorCode == -1)
						{
							//if packet is O-type packet
							if(packetInfo.headerPacketType == "O")
							{
								// Only operation (O) packets get an answer; other packet types are
								// dropped without a reply. Operation types 01, 30 and 51 are all
								// treated as message submissions.
								if(packetInfo.headerOperationType == "01"
									|| packetInfo.headerOperationType == "30"
									|| packetInfo.headerOperationType == "51")
								{
									//if user validated, password list type is none or a per-message code is given
									if(ucpConnection.userValidated || this.connectorInfo.passwordListType == PasswordListType.None
										|| !string.IsNullOrEmpty(packetInfo.dataAuthenticationCode)) 
									{
										// A packet that carries its own authentication code may
										// pass without a prior logon; HandleMessageOut then checks
										// that code through ValidateUserId.
										HandleMessageOut(ucpConnection, packetInfo);
									}
									else
									{
										// Without a logon or a code the submission is refused with
										// error 7, and the connection stays open for a later
										// logon.
										responsePacketInfo = new UCP.PacketInfo();
										responsePacketInfo.transactionNumber = packetInfo.transactionNumber;
										responsePacketInfo.headerOperationType = packetInfo.headerOperationType;
										responsePacketInfo.responseType = UCP.ResponseType.Negative;
										responsePacketInfo.errorCode = 7;
										responsePacketInfo.errorText = "Authentication failure, UCP 60 operation logon required";
										connection.SendComm(ucpConnection.connectionId,
											UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));

										AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
											+ responsePacketInfo.errorText);
									}
								}
								else if(packetInfo.headerOperationType == "60")
								{
									// The originator address becomes the connection's user id
									// before the password check, so it stays set even if the check
									// fails. On success the connection is marked validated for
									// later submissions.
									ucpConnection.userId = packetInfo.dataOriginatorAddress;
									password = packetInfo.dataPassword;
									if(ValidateUser(ucpConnection, password, ucpConnection.ipNumber, ref errorCode, ref errorText))
									{
										responsePacketInfo = new UCP.PacketInfo();
										responsePacketInfo.transactionNumber = packetInfo.transactionNumber;
										responsePacketInfo.headerOperationType = packetInfo.headerOperationType;
										responsePacketInfo.responseType = UCP.ResponseType.Positive;
										connection.SendComm(ucpConnection.connectionId,
											UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));
									}
									else
									{
										// A failed logon is answered negatively, and the
										// connection is closed right after the reply is sent.
										responsePacketInfo = new UCP.PacketInfo();
										responsePacketInfo.transactionNumber = packetInfo.transactionNumber;
										responsePacketInfo.headerOperationType = packetInfo.headerOperationType;
										responsePacketInfo.responseType = UCP.ResponseType.Negative;
										responsePacketInfo.errorCode = 7;
										responsePacketInfo.errorText = "Authentication failure";
										connection.SendComm(ucpConnection.connectionId,
											UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));
										AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
											+ responsePacketInfo.errorText);
										connection.CloseConnection(ucpConnection.connectionId);
									}

								}
								else
								{
									// Any other operation type is refused with error 3, echoing
									// the transaction number and operation type.
									responsePacketInfo = new UCP.PacketInfo();
									responsePacketInfo.transactionNumber = packetInfo.transactionNumber;
									responsePacketInfo.headerOperationType = packetInfo.headerOperationType;
									responsePacketInfo.responseType = UCP.ResponseType.Negative;
									responsePacketInfo.errorCode = 3;
									responsePacketInfo.errorText = "Operation not supported by the system";
									connection.SendComm(ucpConnection.connectionId,
										UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));

									AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
										+ responsePacketInfo.errorText);
								}
							}
						}
						else
						{
							//error code is not -1 - packet parsing failed
							if(packetInfo.transactionNumber != -1)
							{
								// When the parser recovered a transaction number, the failure is
								// answered with the parser's own error code and text. With -1
								// there is no number to echo, so the failure is only logged.
								responsePacketInfo = new UCP.PacketInfo();
								responsePacketInfo.transactionNumber = packetInfo.transactionNumber;
								responsePacketInfo.headerOperationType = packetInfo.headerOperationType;
								responsePacketInfo.responseType = UCP.ResponseType.Negative;
								responsePacketInfo.errorCode = packetInfo.errorCode;
								responsePacketInfo.errorText = packetInfo.errorText;
								connection.SendComm(ucpConnection.connectionId,
									UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));

								AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
									+ responsePacketInfo.errorText);
							}
							else
							{
								AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber,
									"UCP packet error: " + packetInfo.errorText);
							}
						}
					}
					catch(Exception exception)
					{
						AddEventLog(exception.Message, exception.ToString());
					}
				}
				// Clearing after the loop keeps packets from being handled again on the next call,
				// including those whose handling threw.
				ucpConnection.packetList.Clear();
			}

			return(result);
		}

		private void HandleMessageOut(ConnectionInfo ucpConnection, UCP.PacketInfo ucpPacketInfo)
		{
			PluginThread.MessageOutInfo messageOutInfo;
			UCP.PacketInfo responsePacketInfo;
			string recipientAddress;
			string destinationNumber;
			bool validUserId = false;
			// acceptMessage starts true unless HTTP callbacks are enabled globally, set to post
			// message_out, and enabled for this connector. Only when all three hold does the
			// callback below decide.
			bool acceptMessage = ((!globalSettings.httpCallBacksPostMessageOut) || (!globalSettings.httpCallbacksEnabled)
				|| (!connectorInfo.enableHttpCallBacks));
			string errorCode = null;
			string errorText = null;

			// Feeds AdvisedSleepTime, which advises a short sleep for 30 seconds after each
			// submission.
			lastHighActivity = DateTime.Now;

			// save message for message_out
			messageOutInfo = new PluginThread.MessageOutInfo();
			messageOutInfo.from = ucpPacketInfo.dataOriginatorAddress;
			recipientAddress = ucpPacketInfo.dataRecipientAddress;
			// The destination is rewritten through the connector's number template; the whitelist
			// check and the queue both see the rewritten number.
			messageOutInfo.to = PluginThread.GetToAddressFromTemplate(connectorInfo.numberTemplate, recipientAddress);
			messageOutInfo.message = ucpPacketInfo.message;
			// Pre-increment, so the first message on a connection gets session count 1, the second
			// 2.
			messageOutInfo.sessionCount = ++(ucpConnection.messageOutSessionCount);
			if(ucpPacketInfo.messageType == UCP.MessageType.Binary)
			{
				messageOutInfo.messageType = "sms.binary";
			}

			try
			{
				// A connection already validated skips ValidateUserId. If validation throws,
				// validUserId stays false and the message is refused as an authentication failure.
				validUserId = ucpConnection.userValidated || ValidateUserId(ucpConnection, messageOutInfo, ucpPacketInfo,
					connection.GetRemoteAddress(ucpConnection.connectionId), ref errorCode, ref errorText);
			}
			catch(Exception exception)
			{
				AddEventLog(exception.Message, exception.ToString());
			}

			if(validUserId)
			{
				if(ucpConnection.userId != null)
				{
					messageOutInfo.userId = ucpConnection.userId;
				}	
			
				//HTTP callback 'message_out' must be called before the blacklist check
				//if webconnector is enabled and if (-n) switch is enabled
				if(!acceptMessage)
				{
					// The callback result replaces acceptMessage, and trace lines are written only
					// when it returned info text. If it threw, the logged wording (accepted or
					// blocked) follows the httpCallBacksMessageOutResponse setting passed into the
					// call.
					acceptMessage = httpCallback.SendMessageOutCallback(moduleName, messageOutInfo,
						ucpConnection.ipNumber, globalSettings.httpCallBacksMessageOutResponse, true);
					if(messageOutInfo.httpCallbackInfo != "")
					{
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "");
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, messageOutInfo.httpCallbackInfo);
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    query:     " + messageOutInfo.httpCallbackQuery);
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    result:    " + messageOutInfo.httpCallbackResult);
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    action:    " + (acceptMessage ?
							"message accepted" : "message blocked"));
					}

					if(messageOutInfo.httpCallbackException != null)
					{
						string exceptionMessage = "HTTP callback 'message_out' failed, " + (globalSettings.httpCallBacksMessageOutResponse ?
							"message accepted." : "message blocked.");
						AddEventLog(exceptionMessage, messageOutInfo.httpCallbackException.ToString());
						AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    exception: " + exceptionMessage + " " + messageOutInfo.httpCallbackException.Message);
					}
				}

				// The whitelist runs only for a message still accepted and only when a whitelist
				// is configured; it checks the templated destination.
				if(acceptMessage && this.connectorInfo.numberWhitelist.Length > 0)
				{
					destinationNumber = messageOutInfo.to;
					acceptMessage = BlackWhiteList.CheckWhiteList(destinationNumber, connectorInfo.numberWhitelist);
					if(!acceptMessage)
					{
						AddEventLog(string.Format(Resources.GetString("InvalidDestinationNumber"), destinationNumber), "");
						AddTraceLog(CommunicationType.Information, "", string.Format(
							Resources.GetString("InvalidDestinationNumber"), destinationNumber));
					}
				}

				if(acceptMessage)
				{
					// An accepted message is queued for GetMessageOutList and acknowledged
					// positively; a rejected one, whether blocked by the callback or by the
					// whitelist, gets error 5.
					AddMessageOutToList(messageOutInfo);
					responsePacketInfo = new UCP.PacketInfo();
					responsePacketInfo.transactionNumber = ucpPacketInfo.transactionNumber;
					responsePacketInfo.headerOperationType = ucpPacketInfo.headerOperationType;
					responsePacketInfo.responseType = UCP.ResponseType.Positive;
					connection.SendComm(ucpConnection.connectionId,
						UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));
				}
				else
				{
					responsePacketInfo = new UCP.PacketInfo();
					responsePacketInfo.transactionNumber = ucpPacketInfo.transactionNumber;
					responsePacketInfo.headerOperationType = ucpPacketInfo.headerOperationType;
					responsePacketInfo.responseType = UCP.ResponseType.Negative;
					responsePacketInfo.errorCode = 5;
					responsePacketInfo.errorText = "Message rejected";
					connection.SendComm(ucpConnection.connectionId,
						UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));

					AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
						+ responsePacketInfo.errorText);
				}
			}
			else
			{
				responsePacketInfo = new UCP.PacketInfo();
				responsePacketInfo.transactionNumber = ucpPacketInfo.transactionNumber;
				responsePacketInfo.headerOperationType = ucpPacketInfo.headerOperationType;
				responsePacketInfo.responseType = UCP.ResponseType.Negative;
				responsePacketInfo.errorCode = 7;
				responsePacketInfo.errorText = "Authentication failure";
				connection.SendComm(ucpConnection.connectionId,
					UCP.SetResponsePacketInfo(responsePacketInfo, UCP.CharacterSet.SmsDefault));

				AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "Error: "
					+ responsePacketInfo.errorText);

			}
			// The close follows the message record's closeConnection flag and happens after the
			// response has been sent, whatever branch was taken.
			if(messageOutInfo.closeConnection)
			{
				connection.CloseConnection(ucpConnection.connectionId);
			}

		}

		private void UpdateConnectionList()
		{
			bool connectionExists;
			ConnectionInfo newConnection;
			System.Collections.ArrayList deleteList = new System.Collections.ArrayList();
			bool accept;
			string moduleConnectionId;
			string httpCallbackInfo =  "";
			string httpCallbackQuery = "";
			string httpCallbackResult = "";
			string newUserId;

			// The ids reported by the channel decide which entries exist; a null list leaves
			// connectionList as it is.
			System.Collections.ArrayList connectionIdList = connection.GetConnectionList();
			if(connectionIdList != null)
			{
				// register each new connection
				foreach(string connectionId in connectionIdList)
				{
					//if connection exists in list of connections, set flag to true
					connectionExists = false;
					foreach(ConnectionInfo ucpConnection in connectionList)
					{
						if(ucpConnection.connectionId == connectionId)
						{
							connectionExists = true;
							break;
						}
					}

					//if new connection
					if(!connectionExists)
					{
						// A new id is accepted by default. The HTTP callback decides only when
						// callbacks are enabled, the password list type is HTTPCallback and the
						// remote address is not empty, and it may also supply the user id.
						accept = true;
						moduleConnectionId = connection.GetRemoteAddress(connectionId);
						newUserId = "";
						if (globalSettings.httpCallbacksEnabled
							&& connectorInfo.passwordListType == PasswordListType.HTTPCallback
							&& moduleConnectionId != "")
						{						
							accept = httpCallback.AcceptConnection(moduleName, 
								ref newUserId,
								moduleConnectionId, 
								ref httpCallbackInfo, 
								ref httpCallbackQuery,
								ref httpCallbackResult);
							if (httpCallbackInfo != "")
							{
								AddTraceLog(CommunicationType.Information, "", httpCallbackInfo);
								AddTraceLog(CommunicationType.Information, "", "    query:  " + httpCallbackQuery);
								AddTraceLog(CommunicationType.Information, "", "    result: " + httpCallbackResult);
							}
							connection.AcceptConnection(connectionId, accept);
						}
						else
						{
							connection.AcceptConnection(connectionId, true);							
						}

						//add connection to list of client connections
						if (accept)
						{
							newConnection = new ConnectionInfo();
							newConnection.connectionId = connectionId;
							newConnection.userId = newUserId;
							newConnection.ipNumber = connection.GetRemoteAddress(connectionId);
							// Modem emulation takes precedence over a connected modem; with
							// neither flag the UCP session starts at once in Connected.
							if(this.connectorInfo.modemEmulation)
							{
								//start modem emulation command mode
								newConnection.state = ConnectionInfo.State.ModemEmulationMode;
								AddTraceLog(CommunicationType.Information, newConnection.ipNumber, "Modem emulation command mode initiated.");
							}
							else if(this.connectorInfo.modemConnected)
							{
								//wait for incoming modem connection
								newConnection.state = ConnectionInfo.State.ModemCommandMode;
								AddTraceLog(CommunicationType.Information, newConnection.ipNumber, "Waiting for incoming modem connections.");								
							}
							else
							{
								// start session
								newConnection.state = ConnectionInfo.State.Connected;
							}
							newConnection.connectorInfo = connectorInfo;
							connectionList.Add(newConnection);
						}
					}
				}

				//if client list size and connection list size don't match, there's
				//stale clients in the client list
				if(connectionList.Count != connectionIdList.Count)
				{
					foreach(ConnectionInfo ucpConnection in connectionList)
					{
						//if client doesn't exist in connection list, set flag
						connectionExists = false;
						foreach(string connectionId in connectionIdList)
						{
							if(ucpConnection.connectionId == connectionId)
							{
								connectionExists = true;
								break;
							}
						}
						//if client doesn't exist, add to delete list
						if(!connectionExists)
						{
							deleteList.Add(ucpConnection);
						}
					}

					//remove each stale connection from the client list
					foreach(ConnectionInfo ucpConnection in deleteList)
					{
						connectionList.Remove(ucpConnection);
					}
				}
			}
		}

		private void ReadUCPPacketList(ConnectionInfo ucpConnection)
		{
			int startIndex;
			int stopIndex;

			// Example: buffer "xx", STX, "AB", ETX, STX, "CD" finds ETX at index 5. The first six
			// characters are logged and the packet STX "AB" ETX is kept. The buffer becomes STX
			// "CD", which has no ETX, so the loop ends and the rest waits for more data.
			stopIndex = ucpConnection.readBuffer.IndexOf('\u0003');
			//find message delimiters and get message strings
			while(stopIndex >= 0)
			{
				string receivedData = ucpConnection.readBuffer.Substring(0, stopIndex + 1);

				AddTraceLog(CommunicationType.Receive, ucpConnection.ipNumber, receivedData);
				
				startIndex = receivedData.IndexOf('\u0002');
				// Bytes before the STX are logged but discarded; a segment with no STX at all is
				// dropped and does not refresh lastLineActivity.
				if(startIndex >= 0)
				{
					receivedData = receivedData.Substring(startIndex);
					ucpConnection.packetList.Add(receivedData);
					ucpConnection.lastLineActivity = DateTime.Now;
				}

				// remove handled data from the read buffer
				ucpConnection.readBuffer = ucpConnection.readBuffer.Substring(stopIndex + 1);

				stopIndex = ucpConnection.readBuffer.IndexOf('\u0003');
			}
		}

		private bool ValidateUserId(ConnectionInfo ucpConnection, PluginThread.MessageOutInfo messageOut, UCP.PacketInfo ucpPacketInfo,
			string ipNumber, ref string errorCode, ref string errorText)
		{
			bool result = false;
			string validatedUserId = null;
			string httpCallbackInfo = "";
			string httpCallbackQuery = "";
			string httpCallbackResult = "";

			// Checks the per-message authentication code. HTTPCallback may rewrite messageOut.to
			// through its ref argument. WebConnector looks the user up by the code alone and
			// stores the returned id. A list type not handled here leaves the result false.
			if(this.connectorInfo.passwordListType == PasswordListType.None)
			{
				result = true;
			}
			else if(this.connectorInfo.passwordListType == PasswordListType.HTTPCallback)
			{
				result = httpCallback.ValidateUser(moduleName, ref messageOut.to,
					ucpPacketInfo.dataAuthenticationCode, ipNumber, ref httpCallbackInfo,
					ref httpCallbackQuery, ref httpCallbackResult, ref errorCode, ref errorText, null);
				if(httpCallbackInfo != "")
				{
					AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, httpCallbackInfo);
					AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    query:  " + httpCallbackQuery);
					AddTraceLog(CommunicationType.Information, ucpConnection.ipNumber, "    result: " + httpCallbackResult);
				}
			}
			else if(this.connectorInfo.passwordListType == PasswordListType.WebConnector)
			{
				validatedUserId = userAuthentication.ValidateUser(ucpPacketInfo.dataAuthenticationCode);
				if(validatedUserId != null)
				{
					ucpConnection.userId = validatedUserId;
					result = true;
				}
			}

			// The result is stored on the connection, so one accepted code lets later submissions
			// skip validation in HandleMessageOut.
			ucpConnection.userValidated = result;

			return(result);
		}

		private bool ValidateUser(ConnectionInfo ucpConnection, string password, string ipNumber, ref string errorCode, ref string errorText)
		{
			bool result = false;
			string httpCallbackInfo = "";
			string httpCallbackQuery = "";
			string httpCallbackResult = "";

			// Checks the logon password using the same list types. Both the callback and the
			// WebConnector check take ucpConnection.userId by ref and may replace it.
			if(this.connectorInfo.passwordListType == PasswordListType.None)
			{
				result = true;
			}
			else if(this.connectorInfo.passwordListType == PasswordListType.HTTPCallback)
			{
				result = httpCallback.ValidateUser(moduleName, ref ucpConnection.userId, password, ipNumber,
					ref httpCallbackInfo, ref httpCallbackQuery, ref httpCallbackResult,
					ref errorCode, ref errorText, null);
				if(httpCallbackInfo != "")
				{
					AddTraceLog(CommunicationType.Information, "", httpCallbackInfo);
					AddTraceLog(CommunicationType.Information, "", "    query:  " + httpCallbackQuery);
					AddTraceLog(CommunicationType.Information, "", "    result: " + httpCallbackResult);
				}
			}
			else if(this.connectorInfo.passwordListType == PasswordListType.WebConnector)
			{
				if(userAuthentication.ValidateUser(ref ucpConnection.userId, password))
				{
					result = true;
				}
			}

			ucpConnection.userValidated = result;

			return(result);
		}

		private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
		{
			// Elapsed time must exceed the limit: with a 30 s timeout, 30 s elapsed is not yet a
			// timeout but 31 s is.
			bool timeout = false;
			DateTime currentTime = DateTime.Now;
            if (currentTime.Subtract(startTime) > timoutValue)
			{
				timeout = true;
			}

			// If date time has been changed after start time, set a new start time.
			if(DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
			{
				// For example, if the clock is set back 60 s, elapsed is -60 s, so there is no
				// timeout and the start moves to now, giving a full timeout period again.
				startTime = DateTime.Now;
			}
			
			return(timeout);
		}

		public System.Collections.ArrayList GetMessageOutList()
		{
			// Returns null when nothing is queued; otherwise it returns a copy and drops the
			// queue, so each message is handed out once.
			System.Collections.ArrayList messageOutList = null;

			if(this.messageOutList != null)	
			{
				messageOutList = new System.Collections.ArrayList();
				messageOutList.AddRange(this.messageOutList);
				this.messageOutList = null;
			}
			
			return(messageOutList);
		}

		private void AddMessageOutToList(PluginThread.MessageOutInfo messageOut)
		{
			Database.MessageOutResultRecord dummy = new Database.MessageOutResultRecord();

			// Created on demand because GetMessageOutList sets the queue back to null after each
			// drain.
			if(messageOutList == null)
			{
				messageOutList = new System.Collections.ArrayList();
			}
			messageOutList.Add(messageOut);
		}

		/// <summary>
		/// The event and trace members pass straight through to the assigned connection and throw
		/// if Connection was never set.
		/// </summary>
		public System.Collections.ArrayList GetEventList()
		{
			return connection.GetEventList();
		}

		public void AddEventLog(string eventString, string eventTrace)
		{
			connection.AddEventLog(eventString, eventTrace);
		}

		public System.Collections.ArrayList GetTraceLogList()
		{
			return connection.GetTraceLogList();
		}

		private void AddTraceLog(CommunicationType communicationType, string ipNumber, 
			string communicationLog)
		{
			connection.AddTraceLog(communicationType, ipNumber, communicationLog);
		}
	}
}
