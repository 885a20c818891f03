/*
 * Serves TAP paging sessions over a communication transport. Each StateMachine pass first syncs
 * the per-connection list with the transport's open connection IDs. It then appends newly received
 * bytes to each connection's read buffer and sends the connection through modem handling or the
 * TAP state machine. TapStateMachine runs either the automatic block exchange (ESC PG1, password,
 * checksummed blocks) or a prompt-driven manual mode; both end in HandleMessageOut, which may
 * consult an HTTP callback and the number whitelist before queuing messages. The host drains
 * queued messages with GetMessageOutList, and logs and status pass through to the transport, so
 * the Connection setter must be called before StateMachine or any logging method.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Weldador;
using static ProtocolConnector.PluginData;

namespace ProtocolConnector {
	public class TapProtocol : IProtocolInterface {
        private ConnectorInfo		connectorInfo			= null;
        private ThreadBase.GlobalOptionsRecord	globalSettings			= null;
        private ICommunicationInterface                  connection				= null;
        private Database            database                = null;
        private HTTPCallbacks       httpCallback            = null;
        private UserAuthentication  userAuthentication      = null;
        /// <summary>
        /// Pending outbound messages; null rather than empty when nothing is queued, and set back
        /// to null each time GetMessageOutList hands them over.
        /// </summary>
        private ArrayList 	        messageOutList	        = null;
        /// <summary>
        /// Per-connection TAP and modem state, keyed by the transport's connection ID and kept in
        /// step with the transport by UpdateConnectionList.
        /// </summary>
        private List<ConnectionInfo> connectionList         = new List<ConnectionInfo>();
        private string              moduleName              = "";
        private	ConnectorStatusInfo connectorStatus         = new ConnectorStatusInfo();
		/// <summary>
		/// Set whenever a message is processed; together with highActivityTimeout (in seconds) it
		/// drives AdvisedSleepTime.
		/// </summary>
		private DateTime			lastHighActivity		= DateTime.MinValue;
		private int					highActivityTimeout		= 30;

		public TapProtocol(ConnectorInfo connectorInfo, Database database, string moduleName, ThreadBase.GlobalOptionsRecord globalSettings) {
			this.connectorInfo  = connectorInfo;
			this.database       = database;
            this.moduleName     = moduleName;
            this.globalSettings = globalSettings;
			
			httpCallback = new HTTPCallbacks(
				globalSettings.httpCallBacksWebPage,
				globalSettings.httpCallBacksUsePostMethod,
				globalSettings.httpCallBacksUseMinimalClient,
				globalSettings.httpCallBacksTimeout);

            // The file-based authenticator is built only for the WebConnector password list;
            // ValidateUser uses it only in that branch, so it stays null otherwise.
            if(connectorInfo.passwordListType == PasswordListType.WebConnector) {
                userAuthentication = new UserAuthentication(
					UserAuthentication.GetUserPasswordFilename(globalSettings.usernamePasswordFileList, connectorInfo.passwordListWebConnectorId),
					globalSettings.adminPasswordHash);
            }        
		}

		public ICommunicationInterface Connection {
			set { 
				this.connection = value;
			} 
		}

        public ConnectorStatusInfo GetConnectorStatus() {
            return this.connection.GetConnectorStatus();
        }

		/// <summary>
		/// Rereads the callback settings from the shared globalSettings object, so edits to that
		/// object reach the HTTP callbacks only after this call.
		/// </summary>
		public void ReloadGlobalOptions() {
			httpCallback.ChangeSettings(
				globalSettings.httpCallBacksWebPage,
			    globalSettings.httpCallBacksUsePostMethod,
				globalSettings.httpCallBacksUseMinimalClient,
			    globalSettings.httpCallBacksTimeout);
		}

		/// <summary>
		/// Returns 10 for highActivityTimeout seconds after the last processed message and -1
		/// otherwise; e.g. a message handled at time T keeps the value at 10 until T plus 30
		/// seconds.
		/// </summary>
		public int AdvisedSleepTime {
			get { 
				int time = -1;
				if(DateTime.Now < lastHighActivity.AddSeconds(highActivityTimeout)) {
                    time = 10;
				}
                return time;
			}
		}

		/// <summary>
		/// Runs one polling pass over all connections and always returns Busy, whatever happens to
		/// the individual connections.
		/// </summary>
		public Protocol.Response StateMachine() {
			Protocol.Response returnCode = Protocol.Response.Busy;

            // Add / remove connections
            UpdateConnectionList();

            // Read from sockets
            byte[] commLine;
            foreach(ConnectionInfo currentConnection in connectionList) {
                commLine = connection.ReceiveCommLine(currentConnection.connectionId);
                if (commLine.Length > 0) {
     				 // Code page 1252 maps each byte to exactly one char, so positions in the
     				 // buffer line up with received byte positions.
     				 currentConnection.readBuffer += System.Text.Encoding.GetEncoding(1252).GetString(commLine, 0, commLine.Length);
                }
                    
                // Until a modem handler moves the connection to Connected, its bytes go to the
                // handler rather than to the TAP parser; the switch restarts the inactivity clock
                // so the connection timeout counts from when the line came up.
                if(currentConnection.state == ConnectionInfo.State.ModemCommandMode) {
                    ModemHandler.HandleModemCommandMode(currentConnection, connection);
					if(currentConnection.state == ConnectionInfo.State.Connected) {
                        currentConnection.lastLineActivity = DateTime.Now;
					}
                }
                else if(currentConnection.state == ConnectionInfo.State.ModemEmulationMode) {
                    ModemHandler.HandleModemEmulationMode(currentConnection, connection);
					if(currentConnection.state == ConnectionInfo.State.Connected) {
                        currentConnection.lastLineActivity = DateTime.Now;
					}
                }
				else if(currentConnection.state == ConnectionInfo.State.Connected) {
					// A break detected with an attached modem forces a hangup and returns to modem
					// command mode, dropping any TAP session in progress; with modem emulation it
					// only returns to emulation mode.
					if(connectorInfo.modemConnected && ModemHandler.ModemBreakDetected(currentConnection, connection)) {
                        currentConnection.tapState = ConnectionInfo.TAPState.Idle;
						currentConnection.state = ConnectionInfo.State.ModemCommandMode;
						currentConnection.modemState = ConnectionInfo.ModemState.ForceHangup;
					}
                    else if(connectorInfo.modemEmulation && ModemHandler.ModemBreakDetected(currentConnection, connection)) {
                        currentConnection.tapState = ConnectionInfo.TAPState.Idle;
						currentConnection.state = ConnectionInfo.State.ModemEmulationMode;
                    }
					else if(!TapStateMachine(currentConnection)) {
						currentConnection.tapState = ConnectionInfo.TAPState.Idle;
						if(connectorInfo.modemEmulation) {
							ModemHandler.StartModemEmulationMode(currentConnection, connection);
						}
						else if(connectorInfo.modemConnected) {
							currentConnection.state = ConnectionInfo.State.ModemCommandMode;
							currentConnection.modemState = ConnectionInfo.ModemState.ForceHangup;
						}
					}	
				}
            }

			return returnCode;
		}

		/// <summary>
		/// Result of one GetNextBlock scan; None means no complete block is in the buffer yet.
		/// </summary>
		private enum BlockType {
			None,
			TransactionComplete,
			MoreBlocks,
			Disconnect,
			ChecksumError
		};

		/// <summary>
		/// Advances one connection's TAP dialogue using whatever is in its read buffer, then
		/// applies the response and inactivity timeouts. It returns false only after an EOT
		/// disconnect or an inactivity timeout; a rejected password closes the connection but still
		/// returns true.
		/// </summary>
		public bool TapStateMachine(ConnectionInfo tapConnection) {
			bool connectionOk = true;
			if(tapConnection.readBuffer.Length > 0) {
				switch(tapConnection.tapState) {
					case ConnectionInfo.TAPState.Idle:
						// Idle accepts only a lone CR as the session start, with CR LF folded to
						// CR first; anything else is discarded, so stray bytes never leave Idle.
						tapConnection.readBuffer = tapConnection.readBuffer.Replace("\r\n", "\r"); 
						// Any bytes arriving while Idle set the response timeout to 10 seconds for
						// automatic mode; manual mode later raises it to 60.
						tapConnection.responseTimeout = new TimeSpan(0, 0, 10);
						if(tapConnection.readBuffer == "\r") {
							tapConnection.toNumberList.Clear();
							tapConnection.message = "";
							tapConnection.errorText = "";
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
							connection.SendComm(tapConnection.connectionId, "ID=");
							tapConnection.tapState = ConnectionInfo.TAPState.WaitForIdResponse;
							tapConnection.lastLineActivity = DateTime.Now;
						}
						tapConnection.readBuffer = "";
						break;

					case ConnectionInfo.TAPState.WaitForIdResponse:
						tapConnection.readBuffer = tapConnection.readBuffer.Replace("\r\n", "\r"); 
						// Automatic mode: the ESC PG1 prefix is consumed and anything after it
						// stays in the buffer, because the password can arrive in the same read.
						if(tapConnection.readBuffer.ToUpperInvariant().StartsWith("\x1BPG1")) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer.Substring(0, 4));
							tapConnection.readBuffer = tapConnection.readBuffer.Substring(4);
							tapConnection.tapState = ConnectionInfo.TAPState.WaitForPassword;
							tapConnection.lastLineActivity = DateTime.Now;
                        }
						else if(tapConnection.readBuffer.ToUpperInvariant() == "M\r") {
							tapConnection.responseTimeout = new TimeSpan(0, 0, 60);
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
							tapConnection.readBuffer = "";
							if((tapConnection.userValidated == false) && (connectorInfo.passwordListType != PasswordListType.None)) {
								connection.SendComm(tapConnection.connectionId, "\r\nEnter password: ");
								tapConnection.tapState = ConnectionInfo.TAPState.WaitForManualPassword;
							}
							else {
								connection.SendComm(tapConnection.connectionId, "\r\nEnter pager ID(s): ");
								tapConnection.tapState = ConnectionInfo.TAPState.WaitForManualNumbers;
							}
							tapConnection.lastLineActivity = DateTime.Now;
						}
						else if(tapConnection.readBuffer.EndsWith("\r")) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
							tapConnection.readBuffer = "";
							connection.SendComm(tapConnection.connectionId, "ID=");
							tapConnection.tapState = ConnectionInfo.TAPState.WaitForIdResponse;
							tapConnection.lastLineActivity = DateTime.Now;
						}
						break;

					case ConnectionInfo.TAPState.WaitForManualPassword:
						tapConnection.readBuffer = tapConnection.readBuffer.Replace("\r\n", "\r"); 
						if(tapConnection.readBuffer.EndsWith("\r")) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, "********\r");
							// Leading and trailing spaces and CRs are stripped before the password
							// is validated.
							string data = tapConnection.readBuffer.Trim(new char[] {' ', '\r'});
							tapConnection.readBuffer = "";
							bool validatedOk = tapConnection.userValidated;
							if(!validatedOk) {
								string errorCode = null;
								string errorText = null;
							    // ValidateUser also records the validated flag itself; when
							    // passwordCheckWithEveryCall is set the flag stays false, so every
							    // new session asks for the password again.
							    validatedOk = ValidateUser(tapConnection, data, tapConnection.ipNumber, ref errorCode, ref errorText);
							    if(validatedOk && !connectorInfo.passwordCheckWithEveryCall) {
							    	tapConnection.userValidated = true;
							    }
							    if(!validatedOk) {
							    	connection.CloseConnection(tapConnection.connectionId);
							    }
							}
							if(validatedOk) {
								connection.SendComm(tapConnection.connectionId, "\r\nEnter pager ID(s): ");
								tapConnection.tapState = ConnectionInfo.TAPState.WaitForManualNumbers;
							}
							else {
								connection.SendComm(tapConnection.connectionId, "\r\nPassword rejected, session restarted\r\n");
								tapConnection.tapState = ConnectionInfo.TAPState.Idle;
							}
							tapConnection.lastLineActivity = DateTime.Now;
						}
						break;

					case ConnectionInfo.TAPState.WaitForManualNumbers:
						tapConnection.readBuffer = tapConnection.readBuffer.Replace("\r\n", "\r"); 
						if(tapConnection.readBuffer.EndsWith("\r")) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
							// IDs may be separated by spaces, commas or semicolons, and empty
							// entries are dropped; e.g. 123, 456;789 adds 123, 456 and 789 to any
							// IDs already in the list.
							string[] numberArray = tapConnection.readBuffer.Trim(new char[] {'\r'}).Split(new char[] {' ', ',', ';'}, StringSplitOptions.RemoveEmptyEntries);
							foreach(string number in numberArray) {
								tapConnection.toNumberList.Add(number.Trim());
							}
							tapConnection.readBuffer = "";
							connection.SendComm(tapConnection.connectionId, "\r\nMessage: ");
							tapConnection.tapState = ConnectionInfo.TAPState.WaitForManualMessage;
							tapConnection.lastLineActivity = DateTime.Now;
						}
						break;

					case ConnectionInfo.TAPState.WaitForManualMessage:
						tapConnection.readBuffer = tapConnection.readBuffer.Replace("\r\n", "\r"); 
						if(tapConnection.readBuffer.EndsWith("\r")) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
							// Everything typed before the CR becomes the message, and it is sent
							// to every ID entered.
							tapConnection.message = tapConnection.readBuffer.Trim(new char[] {'\r'});
							tapConnection.readBuffer = "";
							bool closeConnection = false;
							// HandleMessageOut returns true when at least one recipient was
							// accepted. Any error code and text held on the connection replace the
							// default reply through GetMessageSequenceString.
							if(HandleMessageOut(tapConnection, ref closeConnection)) {
								connection.SendComm(tapConnection.connectionId, GetMessageSequenceString(tapConnection.errorCode, tapConnection.errorText, "\r\nMessage(s) accepted, session restarted\r\n"));
							}
							else {
								connection.SendComm(tapConnection.connectionId, GetMessageSequenceString(tapConnection.errorCode, tapConnection.errorText, "\r\nMessage(s) rejected, session restarted\r\n"));
							}
							if(closeConnection) {
								connection.SendComm(tapConnection.connectionId, "\r\n112 Maximum pages entered for session, connection closed\r\n");
								connection.CloseConnection(tapConnection.connectionId);
							}
							// Manual mode returns to Idle after each message, so another message
							// needs a new CR, ID= exchange and M.
							tapConnection.tapState = ConnectionInfo.TAPState.Idle;
							tapConnection.lastLineActivity = DateTime.Now;
						}
						break;

					case ConnectionInfo.TAPState.WaitForPassword:
						// The password runs to the first CR; any bytes after it are kept as the
						// start of the first block.
						int lastPos = tapConnection.readBuffer.IndexOf('\r');
						if(lastPos >= 0) {
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, "********\r");
							string data = tapConnection.readBuffer.Substring(0,lastPos);
							tapConnection.readBuffer = tapConnection.readBuffer.Substring(lastPos+1);
							bool validatedOk = tapConnection.userValidated;
							if(!validatedOk) {
								string errorCode = null;
								string errorText = null;
							    validatedOk = ValidateUser(tapConnection, data, tapConnection.ipNumber, ref errorCode, ref errorText);
							    if(validatedOk && !connectorInfo.passwordCheckWithEveryCall) {
							    	tapConnection.userValidated = true;
							    }
							    if(!validatedOk) {
							    	connection.CloseConnection(tapConnection.connectionId);
							    }
							}
							if(validatedOk) {
								// On acceptance the logon reply with ACK is sent, then ESC [p,
								// after which the sender transmits message blocks.
								connection.SendComm(tapConnection.connectionId, "110 1.8\r" + (char)0x6 + "\r");
								connection.SendComm(tapConnection.connectionId, "\x1B[p\r");
								tapConnection.tapState = ConnectionInfo.TAPState.WaitForTransaction;
								tapConnection.lastLineActivity = DateTime.Now;
							}
							else {
								// Rejection ends the session with ESC EOT, closes the connection
								// and returns the state to Idle.
								connection.SendComm(tapConnection.connectionId, "509 Invalid password\r" + (char)0x1B + (char)0x4 + "\r");
								connection.CloseConnection(tapConnection.connectionId);
								tapConnection.tapState = ConnectionInfo.TAPState.Idle;
								tapConnection.lastLineActivity = DateTime.Now;
							}
						}
						break;

					case ConnectionInfo.TAPState.WaitForTransaction:
						// Only one block is taken from the buffer per pass; any further buffered
						// blocks wait for later passes.
						switch(GetNextBlock(tapConnection)) {
							case BlockType.MoreBlocks:
								// Each correct intermediate block is acknowledged so the sender
								// transmits the next one; the blocks collect in packetList.
								connection.SendComm(tapConnection.connectionId, "\r" + (char)0x6 + "\r");
								tapConnection.lastLineActivity = DateTime.Now;
								break;

							case BlockType.TransactionComplete:
								// All collected blocks are decoded together, because a field may
								// continue across block boundaries.
								GetCallInfoFromBlockList(tapConnection);
								bool closeConnection = false;
								if(HandleMessageOut(tapConnection, ref closeConnection)) {
									connection.SendComm(tapConnection.connectionId, GetMessageSequenceString(tapConnection.errorCode, tapConnection.errorText, "213 Message(s) accepted") + "\r" + (char)0x6 + "\r");
								}
								else {
									connection.SendComm(tapConnection.connectionId, GetMessageSequenceString(tapConnection.errorCode, tapConnection.errorText, "511 Message(s) rejected") + "\r" + (char)0x1E + "\r");
								}
								if(closeConnection) {
									connection.SendComm(tapConnection.connectionId, "112 Maximum pages entered for session, connection closed\r" + (char)0x1E + "\r");
									connection.CloseConnection(tapConnection.connectionId);
								}
								// Per-transaction data is cleared, but the state stays
								// WaitForTransaction, so more transactions can follow on the same
								// logon until EOT.
								tapConnection.packetList.Clear();
								tapConnection.toNumberList.Clear();
								tapConnection.message = "";
								tapConnection.errorText = "";
								tapConnection.lastLineActivity = DateTime.Now;
								break;

							case BlockType.Disconnect:
								// Reached only when the whole buffer is EOT CR; the reply ends
								// with ESC EOT and the connection is closed.
								AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
								tapConnection.readBuffer = "";
								connection.SendComm(tapConnection.connectionId, "115 Thank you, goodbye\r" + (char)0x1B + (char)0x4 + "\r");
								tapConnection.tapState = ConnectionInfo.TAPState.Idle;
								connection.CloseConnection(tapConnection.connectionId);
								connectionOk = false;
								tapConnection.lastLineActivity = DateTime.Now;
								break;

							case BlockType.ChecksumError:
								// The bad block has already been removed from the buffer and not
								// stored, so the sender must send it again; good blocks already in
								// packetList are kept.
								connection.SendComm(tapConnection.connectionId, "514 Checksum error\r" + (char)0x15 + (char)0x4 + "\r");
								tapConnection.lastLineActivity = DateTime.Now;
								break;
						}
						break;
				}
			}
			// Response timeout (User needs to authenticate, enter numbers or answer with PGx1)
			if(IsTimeout(ref tapConnection.lastLineActivity, tapConnection.responseTimeout) && (tapConnection.tapState != ConnectionInfo.TAPState.Idle)) { 
				if(tapConnection.readBuffer.Length > 0) {
					AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
				}
				AddTraceLog(CommunicationType.Information, tapConnection.ipNumber, "TAP response timeout, session restarted.");				
				// Manual-mode states get a plain CR LF framed reply, while automatic states get
				// the coded reply ending in ESC EOT; in both cases the session restarts from Idle
				// without closing the connection.
				if((tapConnection.tapState == ConnectionInfo.TAPState.WaitForManualPassword) || (tapConnection.tapState == ConnectionInfo.TAPState.WaitForManualNumbers) || (tapConnection.tapState == ConnectionInfo.TAPState.WaitForManualMessage)) {
					connection.SendComm(tapConnection.connectionId, "\r\n501 Timeout, session restarted\r\n");
				}
				else {
					connection.SendComm(tapConnection.connectionId, "501 Timeout, session restarted\r" + (char)0x1B + (char)0x4 + "\r");
				}
				tapConnection.toNumberList.Clear();
				tapConnection.message = "";
				tapConnection.errorText = "";
				tapConnection.tapState = ConnectionInfo.TAPState.Idle;
				tapConnection.lastLineActivity = DateTime.Now;
			}
			// Connection inactivity timeout
			else if((connectorInfo.connectionTimeoutString != "") && (IsTimeout(ref tapConnection.lastLineActivity, connectorInfo.connectionTimeout))) {
				if(tapConnection.readBuffer.Length > 0) {
					AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer);
				}
				AddTraceLog(CommunicationType.Information, tapConnection.ipNumber, "Connection inactivity timeout, connection closed.");				
				connection.SendComm(tapConnection.connectionId, "501 Timeout error\r" + (char)0x1B + (char)0x4 + "\r");
				connection.CloseConnection(tapConnection.connectionId);
				tapConnection.tapState = ConnectionInfo.TAPState.Idle;
				tapConnection.lastLineActivity = DateTime.Now;
				connectionOk = false;
			}
			return connectionOk;
		}

		/// <summary>
		/// Sums the low seven bits of every char in the block, STX and end char included, and
		/// writes the low 12 bits of the sum as three chars, one per nibble, each added to '0'.
		/// E.g. STX, A, ETX gives 2+65+3 = 70 = 0x046, so the result is 046; a nibble above 9
		/// yields one of ':' to '?'.
		/// </summary>
		private string GetChecksum(string block) {
			string returnValue = "";
			int checksum = 0;
			foreach(char c in block) {
				checksum += Convert.ToInt16(c) & 0x7F;
			}
			returnValue += (char)(48 + ((checksum >> 8) & 0x0F));
			returnValue += (char)(48 + ((checksum >> 4) & 0x0F));
			returnValue += (char)(48 +  (checksum       & 0x0F));
		    return returnValue;
		}

		/// <summary>
		/// Looks in the read buffer for one block of STX, body and end char (ETX ends the
		/// transaction, ETB or US means more blocks follow), then the checksum chars up to CR.
		/// Nothing is consumed until that CR arrives, so a partial block stays buffered and None is
		/// returned. Once found, everything through the CR is removed, including any bytes before
		/// STX.
		/// </summary>
		private BlockType GetNextBlock(ConnectionInfo tapConnection) {
			BlockType returnType = BlockType.None;
			string blockBuffer = "";
			string checksumBuffer = "";
			BlockType lastBlockType = BlockType.None;
			int position = 0;
			int startPosition = -1;
			int endPosition = -1;
			int checksumPosition = -1;
			bool escFlag = false;

			// Disconnect is recognised only when the whole buffer is exactly EOT CR.
			if(tapConnection.readBuffer == "\x4\r") {
				returnType = BlockType.Disconnect;
			}
			else {
				foreach(char c in tapConnection.readBuffer) {
					if(startPosition == -1) {
						if(c == (char)0x02) {
							blockBuffer += c;
							startPosition = position;
						}
					}
					else if(endPosition == -1) {
						// A char following 0x1A is taken as data, so an escaped ETX, ETB or US
						// does not end the block.
						if(escFlag) {
							blockBuffer += c;
							escFlag  = false;
						}
						else if(c == (char)0x1A) {
							escFlag = true;
						}
						else if(c == (char)0x03) {
							blockBuffer += c;
							endPosition = position;
							lastBlockType = BlockType.TransactionComplete;
						}
						else if(c == (char)0x17 || c == (char)0x1F) {
							blockBuffer += c;
							endPosition = position;
							lastBlockType = BlockType.MoreBlocks;
						}
						else {
							blockBuffer += c;
						}
					}
					else if(checksumPosition == -1) {
						if(c == '\r') {
							checksumPosition = position;
							AddTraceLog(CommunicationType.Receive, tapConnection.ipNumber, tapConnection.readBuffer.Substring(0,checksumPosition+1));
							// The block is re-read from the raw buffer with its escape bytes, so
							// the checksum covers exactly the bytes that were sent.
							blockBuffer = tapConnection.readBuffer.Substring(startPosition, (endPosition-startPosition+1));
							checksumBuffer = tapConnection.readBuffer.Substring(endPosition+1, (checksumPosition-endPosition-1));
							tapConnection.readBuffer = tapConnection.readBuffer.Substring(checksumPosition+1);
							if(checksumBuffer == GetChecksum(blockBuffer)) {
								// STX and the end char are stripped before storing; escape bytes
								// stay in and are decoded later by GetCallInfoFromBlockList.
								tapConnection.packetList.Add(blockBuffer.Substring(1, blockBuffer.Length-2));
								returnType = lastBlockType;
							}
							else {
								returnType = BlockType.ChecksumError;
							}
							break;
						}
					}
					position++;
				}
			}
			return returnType;
		}
			
		/// <summary>
		/// Builds a reply from up to three digits taken from errorCode, a space, and the printable
		/// ASCII chars of errorText. It falls back to the default when both give nothing and caps
		/// any result, the default included, at 40 chars. E.g. code 5x12 and text Bad ID give 512
		/// Bad ID.
		/// </summary>
		private string GetMessageSequenceString(string errorCode, string errorText, string defaultMessageSequence) {
			string messageSequence = "";
			foreach(char c in errorCode) {
				if(c >= '0' && c <= '9') {
					messageSequence += c;
				}
			}
			if(messageSequence.Length > 3) {
				messageSequence = messageSequence.Substring(0,3);
			}
			messageSequence += " ";
			foreach(char c in errorText) {
				if(c >= ' ' && c <= '~') {
					messageSequence += c;
				}
			}
			messageSequence = messageSequence.Trim();
			if(messageSequence == "") {
				messageSequence = defaultMessageSequence;
			}
			if(messageSequence.Length > 40) {
				messageSequence = messageSequence.Substring(0, 40);
			}
			return messageSequence;
		}

		/// <summary>
		/// Joins all stored blocks into CR-terminated fields, turning 0x1A followed by a char from
		/// '@' upward into that char minus '@' (0x1A C becomes 0x03) and dropping 0x1F. A 0x1A
		/// followed by a lower char drops both.
		/// </summary>
		private void GetCallInfoFromBlockList(ConnectionInfo tapConnection) {
			bool nextCharIsControl = false;
			string tempString = "";
			ArrayList tempList = new ArrayList();
			
			foreach(string block in tapConnection.packetList) {
				foreach(char c in block) {
					if(nextCharIsControl) {
						if(c >= '@') {
							tempString += (char)(c - '@');
						}
						nextCharIsControl = false;
					}
					else if(c == 0x1A) {
						nextCharIsControl = true;
					}
					else if(c == '\r') {
						tempList.Add(tempString);
						tempString = "";
					}
					else if(c != 0x1F) {
						tempString += c;
					}
				}
			}
			// The first field is added as a pager ID and the second becomes the message; with
			// fewer than two fields nothing changes, and text after the last CR is dropped. E.g.
			// one block 1234 CR Hello CR yields ID 1234 and message Hello.
			if(tempList.Count >= 2) {
				tapConnection.toNumberList.Add((string)tempList[0]);
				tapConnection.message = (string)tempList[1];
			}
		}

		/// <summary>
		/// Creates one outbound message per recipient ID, passes each through the optional HTTP
		/// message_out callback and then the whitelist, and returns true if any message was queued.
		/// closeConnection is set if any returned message record asks for it.
		/// </summary>
		private bool HandleMessageOut(ConnectionInfo tapConnection, ref bool closeConnection) {
            bool messageCreated = false;
			closeConnection = false;
			foreach(string toNumberString in tapConnection.toNumberList) {
				// Messages are accepted outright unless HTTP callbacks, their message-out posting
				// and this connector's callbacks are all enabled.
				bool acceptMessage = (globalSettings.httpCallBacksPostMessageOut && globalSettings.httpCallbacksEnabled && connectorInfo.enableHttpCallBacks) == false;
				lastHighActivity = DateTime.Now;
				string toNumber = toNumberString.Trim();
				PluginThread.MessageOutInfo messageOut = new PluginThread.MessageOutInfo();
				messageOut.from = tapConnection.from;
				messageOut.to = PluginThread.GetToAddressFromTemplate(connectorInfo.numberTemplate, toNumber);;
				messageOut.message = tapConnection.message;
				// The per-connection counter is pre-incremented, so the first message on a
				// connection has session count 1, and the count carries over across transactions.
				messageOut.sessionCount = ++tapConnection.messageOutSessionCount;
                if (tapConnection.userId != null) {
                    messageOut.userId = tapConnection.userId;
                }
                if(!acceptMessage) {
					acceptMessage = this.httpCallback.SendMessageOutCallback(moduleName, messageOut, tapConnection.ipNumber, globalSettings.httpCallBacksMessageOutResponse, true);

					if(messageOut.httpCallbackInfo != "") {
						AddTraceLog(CommunicationType.Information, "", "");
						AddTraceLog(CommunicationType.Information, "", messageOut.httpCallbackInfo);
						AddTraceLog(CommunicationType.Information, "", "    query:     " + messageOut.httpCallbackQuery);
						AddTraceLog(CommunicationType.Information, "", "    result:    " + messageOut.httpCallbackResult);
						AddTraceLog(CommunicationType.Information, "", "    action:    " + (acceptMessage ? "message accepted" : "message blocked"));
					}
					if(messageOut.httpCallbackException != null) {
						string exceptionString = "HTTP callback 'message_out' failed, " + (globalSettings.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
						AddEventLog(exceptionString, messageOut.httpCallbackException.ToString());
						AddTraceLog(CommunicationType.Information, "", "    exception: " + exceptionString + " " + messageOut.httpCallbackException.Message);
					}
                }
                // The whitelist applies only when it is non-empty, and it is checked against the
                // templated address, not the raw ID.
                if(acceptMessage && connectorInfo.numberWhitelist.Length > 0) {
                    acceptMessage = BlackWhiteList.CheckWhiteList(messageOut.to, connectorInfo.numberWhitelist);
                    if(!acceptMessage) {
    					AddEventLog(string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
    					AddTraceLog(CommunicationType.Information, "", string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                    }
                }
                if(acceptMessage) {
                	AddMessageOutToList(messageOut);
                    messageCreated = true;
                }
                else {
                	AddEventLog("Message rejected", "");
                }
                if(messageOut.closeConnection) {
                	closeConnection = true;
                }
			}
            return messageCreated;
		}

        /// <summary>
        /// Adds state for transport connection IDs not yet tracked and drops state for IDs the
        /// transport no longer reports; a null ID list leaves everything unchanged.
        /// </summary>
        private void UpdateConnectionList() {
            bool connectionAlreadyExists;
            ConnectionInfo newConnection;
            ArrayList removeList = new ArrayList();

            string traceString = "";
            string eventString = "";
            string httpResult = "";
            ArrayList activeConnectionIdList = connection.GetConnectionList();
            if(activeConnectionIdList != null) {
                foreach(string connectionId in activeConnectionIdList) {
                    // Check if this is a new connection
                    connectionAlreadyExists = false;
                    foreach(ConnectionInfo currentConnection in connectionList) {
                        if(currentConnection.connectionId == connectionId) {
                            connectionAlreadyExists = true;
                            break;
                        }
                    }

                    // New connection
                    if(!connectionAlreadyExists) {
                        bool acceptConnection = true;
                        string remoteAddress = connection.GetRemoteAddress(connectionId);
                        string connectionUserId = "";
                        // With HTTP-callback passwords the callback decides admission and may
                        // supply the user ID, and the decision is passed back to the transport.
                        // Connections without a remote address skip the callback and are accepted.
                        if(globalSettings.httpCallbacksEnabled && connectorInfo.passwordListType == PasswordListType.HTTPCallback &&  remoteAddress != "") {
                            acceptConnection = httpCallback.AcceptConnection(moduleName, ref connectionUserId, remoteAddress, ref traceString, ref eventString, ref httpResult);
							if(traceString != "") {
								AddTraceLog(CommunicationType.Information, "", traceString);
								AddTraceLog(CommunicationType.Information, "", "    query:  " + eventString);
								AddTraceLog(CommunicationType.Information, "", "    result: " + httpResult);
							}

                            this.connection.AcceptConnection(connectionId, acceptConnection);
                        }
                        else {
                            this.connection.AcceptConnection(connectionId, true);
                        }

                        // A rejected ID is not tracked, so if the transport still lists it, it is
                        // offered to the callback again on the next pass.
                        if(acceptConnection) {
                            newConnection = new ConnectionInfo();
                            newConnection.connectionId = connectionId;
                            newConnection.userId = connectionUserId;
                            newConnection.ipNumber = connection.GetRemoteAddress(connectionId);
							// Modem emulation takes precedence over an attached modem; with
							// neither setting, the TAP dialogue starts at once.
							if(connectorInfo.modemEmulation) {
								newConnection.state = ConnectionInfo.State.ModemEmulationMode;
								AddTraceLog(CommunicationType.Information, newConnection.ipNumber, "Modem emulation command mode initiated.");
							}
							else if(connectorInfo.modemConnected) {
								newConnection.state = ConnectionInfo.State.ModemCommandMode;
								AddTraceLog(CommunicationType.Information, newConnection.ipNumber, "Waiting for incoming modem connections.");
							}
							else {
								newConnection.state = ConnectionInfo.State.Connected;
							}
                            newConnection.connectorInfo = connectorInfo;
                            connectionList.Add(newConnection);
                        }
                    }
                }
                // Check for expired connections
                if(connectionList.Count != activeConnectionIdList.Count) {
                    foreach(ConnectionInfo currentConnection in connectionList) {
                        connectionAlreadyExists = false;
                        foreach(string connectionId in activeConnectionIdList) {
                            if(currentConnection.connectionId == connectionId) {
                                connectionAlreadyExists = true;
                                break;
                            }
                        }

                        // Connection no longer exists, remove from list
                        if(!connectionAlreadyExists) {
                            removeList.Add(currentConnection);
                        }
                    }
                    // Remove removable connections from list
                    foreach(ConnectionInfo connectionToBeRemoved in removeList) {
                        connectionList.Remove(connectionToBeRemoved);
                    }
                }
            }
        }

		/// <summary>
		/// Checks a password against the configured list type and returns whether it passed; with
		/// HTTP callback or WebConnector the matched user ID is stored on the connection, and any
		/// other list type fails.
		/// </summary>
		private bool ValidateUser(ConnectionInfo snppConnection, string password, string ipNumber, ref string errorCode, ref string errorText) {
			bool returnValue = false;
            string userId = null;

			// None
            if(connectorInfo.passwordListType == PasswordListType.None) {
				returnValue = true;
			}
            // HTTP callback
            else if(connectorInfo.passwordListType == PasswordListType.HTTPCallback) {
				string traceString = "";
				string eventString = "";
				string httpResult = "";

                returnValue = httpCallback.ValidateUser(moduleName, ref snppConnection.userId, password, ipNumber, ref traceString, ref eventString, ref httpResult, ref errorCode, ref errorText, null);
			
        		if(traceString != "") {
					AddTraceLog(CommunicationType.Information, "", traceString);
					AddTraceLog(CommunicationType.Information, "", "    query:  " + eventString);
					AddTraceLog(CommunicationType.Information, "", "    result: " + httpResult);
				}
            }
            // WebConnector
            else if(connectorInfo.passwordListType == PasswordListType.WebConnector) {
                userId = userAuthentication.ValidateUser(password);
                if(userId != null) {
                    snppConnection.userId = userId;
                    returnValue = true;
                }
            }
            // Remembered validation is suppressed when passwordCheckWithEveryCall is set, so both
            // manual and automatic sessions ask again every time.
            snppConnection.userValidated = returnValue && !connectorInfo.passwordCheckWithEveryCall;
			return returnValue;
		}

		/// <summary>
		/// Returns true once more than timoutValue has passed since startTime. If the clock is now
		/// earlier than startTime, for example after being set back, startTime is moved to now so
		/// the timer restarts instead of stalling.
		/// </summary>
		private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue) {
			bool returnValue = false;
			DateTime ct = DateTime.Now;
			if(ct.Subtract(startTime) > timoutValue) {
				returnValue = true;
			}
			if(DateTime.Now.Subtract(startTime) < new TimeSpan(0)) {
				startTime = DateTime.Now;
			}
			return returnValue;
		}

		/// <summary>
		/// Hands the queued messages over once: returns a copy and empties the queue by setting it
		/// to null, or returns null when nothing is queued.
		/// </summary>
		public ArrayList GetMessageOutList() {
            ArrayList returnList = null;
            if(messageOutList != null) {
                returnList = new ArrayList();
                returnList.AddRange(messageOutList);
                messageOutList = null;
            }
            return returnList;
		}

		private void AddMessageOutToList(PluginThread.MessageOutInfo messageOut) {
			Database.MessageOutResultRecord result = new Database.MessageOutResultRecord();
			
            if(messageOutList == null) {
                messageOutList = new ArrayList();
            }
			messageOutList.Add(messageOut);
		}

		public ArrayList GetEventList() {
			return this.connection.GetEventList();
		}

		/// <summary>
		/// All logging goes through the transport, so Connection must be set before any event or
		/// trace is recorded.
		/// </summary>
		public void AddEventLog(string eventString, string eventTrace) {
			connection.AddEventLog(eventString, eventTrace);
		}
		
		public ArrayList GetTraceLogList() {
			return this.connection.GetTraceLogList();
		}
	
		private void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog) {
			connection.AddTraceLog(communicationType, ipNumber, communicationLog);
		}
    }
}
