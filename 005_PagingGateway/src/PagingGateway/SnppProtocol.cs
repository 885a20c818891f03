/*
 * Drives an SNPP paging session as a polled state machine. Each StateMachine call reads one reply
 * line from the connection and checks its numeric code against the current state. It then sends
 * the next command: LOGI, PAGE, DATA or MESS, SEND, RESE or QUIT. Connection and MessageOut must
 * be set before the first call, and the caller keeps calling while Busy is returned. After a
 * delivered page it may return GetNextBatchCall, so the caller can set MessageOut to the next
 * message or leave it null, letting several pages share one session. Per-message outcomes and
 * timeout events are queued for the caller to drain through GetMessageOutResultList and
 * GetEventList.
 */
using System;
using System.Text;
using System.Collections;
using Weldador;
using static PagingGateway.PluginData;

namespace PagingGateway
{
	public class SnppProtocol : IProtocolInterface
	{
		/// <summary>
		/// Each state names the reply being awaited. Idle is 0, the default value, so a new
		/// instance starts by waiting for the server greeting.
		/// </summary>
		enum State : int {
			Idle	= 0,
			WaitForLoginResponse,
			WaitForPageResponse,
			WaitForDataResponse,
			WaitForMessageResponse,
			WaitForSendResponse,
			WaitForQuitResponse,
			GetNextBatchCall,
			WaitForResetResponse
		}
		
		private State state;
		/// <summary>
		/// Each reply must arrive within 3 seconds of the last command sent. In Idle nothing has
		/// been sent yet, so the clock runs from construction.
		/// </summary>
		private TimeSpan timeoutPacket = new TimeSpan(0,0,3);
		private DateTime lastSendTime = DateTime.Now;
		/// <summary>
		/// Holds the last command for use in error and timeout texts. For LOGI it holds only the
		/// user id, so the password never appears in those texts.
		/// </summary>
		private string lastSnppCommand = "";
		private string connectionResponse = "";
		private PluginThread.MessageOutInfo messageOut;
		private ICommunicationInterface connection;
		/// <summary>
		/// Counts pages sent in this session. It is set to 1 in Idle, raised before each RESE and
		/// compared with maximumBatch after each delivered page.
		/// </summary>
		private int batchcount;
		private PagingServiceInfo pagingServiceInfo;
		/// <summary>
		/// Created on first use and set back to null when drained, so null means no results are
		/// pending.
		/// </summary>
		private ArrayList messageOutResultList;
		/// <summary>
		/// Follows the same lifecycle as messageOutResultList, but for events.
		/// </summary>
		private ArrayList eventList;
		
		public SnppProtocol(PagingServiceInfo pagingServiceInfo) 
		{
			this.pagingServiceInfo = pagingServiceInfo;
		}

		public ICommunicationInterface Connection 
		{
			set {connection = value;}
		}
		
		public PluginThread.MessageOutInfo MessageOut 
		{
			set {messageOut = value;}
		}
		
		/// <summary>
		/// Reads at most one reply line per call, then runs only the branch for the current state.
		/// An empty or non-numeric line gives code -1, which matches no expected code and is below
		/// 400, so only the timeout check can fire. Returns Busy while the session continues,
		/// GetNextBatchCall when another message may be supplied, and Done after QUIT, an error
		/// reply or a timeout.
		/// </summary>
		public Protocol.Response StateMachine() 
		{
			string errorText = "";
			Protocol.Response result = Protocol.Response.Busy;
			
			// Runs before the state check, so a line is consumed in every state, including
			// GetNextBatchCall, where its content is not examined.
			connectionResponse = connection.ReceiveCommLine();
						
			//********************************************
			//* Idle state: Wait for login to the server 
			//********************************************
			if (state == State.Idle) 
			{
				batchcount = 1;
				
				// A 220 greeting starts the session. With no user id configured, login is skipped
				// and PAGE is sent at once. A password is only appended when a user id exists.
				if (GetResponseCode(connectionResponse) == 220) 
				{
					if (pagingServiceInfo.userId != "")
					{
						lastSnppCommand = "LOGI " + pagingServiceInfo.userId;
						string loginCommand = lastSnppCommand;
						
						if (pagingServiceInfo.password != "")
						{
							loginCommand += " " + pagingServiceInfo.password;
						}
						
						connection.SendComm(loginCommand + "\r\n");
						lastSendTime = DateTime.Now;
						
						this.state = State.WaitForLoginResponse;
					}
					else
					{
						lastSnppCommand = "PAGE " + messageOut.to;
	
						connection.SendComm(lastSnppCommand + "\r\n");
						lastSendTime = DateTime.Now;
						
						this.state = State.WaitForPageResponse; 
					}
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					// No greeting arrived in time. The message is marked failed and an event is
					// logged, with the same text used as both event string and trace.
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, Resources.GetString("SNPP.StatusError.ConnectTimeoutError"));
					AddEventLog(Resources.GetString("SNPP.StatusError.ConnectTimeoutError"), Resources.GetString("SNPP.StatusError.ConnectTimeoutError"));
					
					result = Protocol.Response.Done;
				}
			} 
			
			//************************************************
			//* WaitForLoginResponse: Wait for login response
			//************************************************
			else if (state == State.WaitForLoginResponse) 
			{
				if (GetResponseCode(connectionResponse) == 250) 
				{
					//***** Login successfull send page

					lastSnppCommand = "PAGE " + messageOut.to;

					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;
					
					this.state = State.WaitForPageResponse;
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					// Any code of 400 or above is an error. The server's own text is preferred.
					// When the reply carries only a code, the fallback text is built from the code
					// and the command, e.g. 550 after LOGI with the user id.
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}
					
					//***** Unsuccessfull login, add error code to transaction
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);

					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** Timeout waiting for login response
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 
						
			//************************************************
			//* WaitForPageResponse: Wait for page response
			//************************************************
			else if (state == State.WaitForPageResponse) 
			{
				if (GetResponseCode(connectionResponse) == 250) 
				{
					//***** send DATA
					
					lastSnppCommand = "DATA";

					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;

					this.state = State.WaitForDataResponse;
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}
					
					//***** get error code, add error code to transaction
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);

					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 
			
			//************************************************
			//* WaitForDataResponse: Wait for data response
			//************************************************
			else if (state == State.WaitForDataResponse) 
			{
				// 354 invites a multi-line DATA block, so line breaks are kept in the text. The
				// 500 test below must stay ahead of the >= 400 test, because a 500 here falls back
				// to MESS instead of failing the message.
				if (GetResponseCode(connectionResponse) == 354) 
				{
					//***** send data

					lastSnppCommand = GetMessageString(messageOut.message, pagingServiceInfo.messageLength, pagingServiceInfo.characterset, true);

					// Lines starting with a dot get an extra dot, so a line with only a dot
					// cannot end the block early.
					string dataBlock = lastSnppCommand.Replace("\n.", "\n..").Replace("\r.", "\r..");
					// The Replace calls only catch dots that follow a line break, so a dot at the
					// very start is doubled here. For example, '.5\n.x' becomes '..5\n..x'. The
					// block then ends with a line holding a single dot.
					if (dataBlock.StartsWith(".")) dataBlock = "." + dataBlock;
					connection.SendComm(dataBlock + "\r\n.\r\n");
					lastSendTime = DateTime.Now;

					this.state = State.WaitForMessageResponse;
				} 
				else if (GetResponseCode(connectionResponse) == 500) 
				{
					//***** send message

					lastSnppCommand = "MESS " + GetMessageString(messageOut.message, pagingServiceInfo.messageLength, pagingServiceInfo.characterset, false);

					// MESS carries the text on one command line, so line breaks were turned into
					// spaces by GetMessageString.
					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;

					this.state = State.WaitForMessageResponse;
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}

					//***** get error code, add error code to transaction
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);
					
					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 
						
			//************************************************
			//* WaitForMessageResponse: Wait for message response
			//************************************************
			else if (state == State.WaitForMessageResponse) 
			{
				// 250 accepts the text, so SEND asks the server to deliver the page.
				if (GetResponseCode(connectionResponse) == 250) 
				{
					//***** send SEND

					lastSnppCommand = "SEND";

					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;

					this.state = State.WaitForSendResponse;
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}
					
					//***** get error code, add error code to transaction
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);

					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 
						
			//*******************************************************
			//* WaitForSendResponse: Wait for deliver response code
			//*******************************************************
			else if (state == State.WaitForSendResponse) 
			{
				//***** Update transaction status and see if there are more messages to send
				if (GetResponseCode(connectionResponse) == 250) 
				{
					//***** add result success
					AddMessageOutResult(PluginThread.STATUSCODE_SENDSUCCESS, Resources.GetString("StatusText.Success"));
					
					//***** get next message 
					if (batchcount < pagingServiceInfo.maximumBatch) 
					{
						// Clearing the message lets GetNextBatchCall detect whether the caller
						// supplied another one. With maximumBatch 3, pages 1 and 2 return
						// GetNextBatchCall and page 3 goes straight to QUIT. A maximumBatch of 1
						// or less always quits after the first page.
						this.messageOut = null;
						
						state = State.GetNextBatchCall;

						result = Protocol.Response.GetNextBatchCall;
					} 
					else 
					{
						lastSnppCommand = "QUIT";

						connection.SendComm(lastSnppCommand + "\r\n");
						lastSendTime = DateTime.Now;
	
						this.state = State.WaitForQuitResponse;
					}
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}
						
					//***** get error code, add error code to transaction
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);

					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 
						
			//******************************************************
			//* WaitForQuitResponse: Wait for QUIT response command
			//******************************************************
			else if (state == State.WaitForQuitResponse) 
			{
				// 221 closes the session. A timeout here also returns Done and records nothing,
				// since the page outcome was already recorded before QUIT was sent.
				if (GetResponseCode(connectionResponse) == 221) 
				{
					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					result = Protocol.Response.Done;
				}
			} 

			//********************************************************************
			//* GetNextBatchCall: Get next message to send, send rset or quit
			//********************************************************************
			else if (state == State.GetNextBatchCall) 
			{
				// messageOut is still null here unless the caller set a new message after
				// GetNextBatchCall was returned.
				if (messageOut == null) 
				{
					//***** no more messages to send, send quit
					lastSnppCommand = "QUIT";
	
					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;
	
					this.state = State.WaitForQuitResponse;
				} 
				else
				{
					//***** There are more messages to send, send rset then next page
					batchcount++;
					
					// RESE clears the server's state for the previous page so the next PAGE starts
					// a fresh transaction. The page counter is raised before sending it.
					lastSnppCommand = "RESE";

					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;
					
					state = State.WaitForResetResponse;
				}						
			} 
			
			else if (state == State.WaitForResetResponse) 
			{
				// After 250 to RESE, the cycle restarts with PAGE for the newly supplied message
				// and then follows the same path as the first page.
				if (GetResponseCode(connectionResponse) == 250) 
				{
					//***** send page next message

					lastSnppCommand = "PAGE " + messageOut.to;

					connection.SendComm(lastSnppCommand + "\r\n");
					lastSendTime = DateTime.Now;
					
					this.state = State.WaitForPageResponse; 
				} 
				else if (GetResponseCode(connectionResponse) >= 400) 
				{
					errorText = GetResponseText(connectionResponse);
					if (errorText == "")
					{
						errorText = String.Format(Resources.GetString("SNPP.StatusError.Error"), GetResponseCode(connectionResponse).ToString(), lastSnppCommand);
					}

					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.Error"), errorText), connectionResponse);

					result = Protocol.Response.Done;
				} 
				else if (IsTimeout(ref lastSendTime, timeoutPacket)) 
				{
					//***** timeout
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					AddEventLog(String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand), String.Format(Resources.GetString("SNPP.StatusError.Timeout"), lastSnppCommand));
					
					result = Protocol.Response.Done;
				}
			} 

			return result;
		}
		
		/// <summary>
		/// Returns a copy of the queued results and clears the queue, so each result is handed out
		/// once. Returns null when nothing was queued.
		/// </summary>
		public ArrayList GetMessageOutResultList(bool getDelayedResultList) 
		{
			ArrayList result = null;
			
			if (messageOutResultList != null) 
			{
				result = new ArrayList();
				result.AddRange(messageOutResultList);
				
				messageOutResultList = null;
			}
			
			return result;
		}


		private bool IsResponsePacket(string packet) 
		{		
			bool result = false;
			
			int index1;
			int index2;
			int packetSize = 0;
			
			index1 = packet.IndexOf((char)0x02);
			index2 = packet.IndexOf((char)0x03);
			
			if (index1 != -1 && index2 != -1) 
			{
				if ((index2-index1) > 10) 
				{
					//looks like a delivery report
					string header = packet.Substring(index1, (index2-index1)-2);
					string[] headerData = header.Split('/');
					if (headerData.Length > 6) 
					{
						try 
						{
							packetSize = Convert.ToInt32(headerData[1]);
						} 
						catch {}
						
						if (packetSize == (index2-index1)-1)
						{
							if (headerData[2].ToUpperInvariant() == "R")
							{
								result = true;
							}
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Used for successes and timeouts, where there is no server reply to parse, so errorCode
		/// and errorText stay unset.
		/// </summary>
		private void AddMessageOutResult(string statusCode, string statusText) 
		{
			AddMessageOutResult(statusCode, statusText, "");
		}

		
		/// <summary>
		/// Builds the result from the current messageOut, which must be set when this runs. When a
		/// raw reply line is passed, its leading number becomes errorCode and the rest becomes
		/// errorText; for example, '550 Invalid pager' gives 550 and 'Invalid pager'.
		/// </summary>
		private void AddMessageOutResult(string statusCode, string statusText, string errorMessage) 
		{
			PluginThread.MessageOutResultInfo messageOutResult = new PluginThread.MessageOutResultInfo();
			messageOutResult.recordId = messageOut.recordId;
			messageOutResult.message = messageOut.message;
			messageOutResult.statusCode = statusCode;
			messageOutResult.statusText = statusText;
			
			if (errorMessage != "") 
			{
				messageOutResult.errorCode = GetResponseCode(errorMessage).ToString();
				messageOutResult.errorText = GetResponseText(errorMessage);
			}
						
			messageOutResult.messageType = messageOut.messageType;
			
			if (messageOutResultList == null) 
			{
				messageOutResultList = new ArrayList();
			}
			messageOutResultList.Add(messageOutResult);
		}
		
		/// <summary>
		/// In Numeric mode only digits survive, e.g. '555-1234 x9' gives '55512349'. Otherwise the
		/// text is reduced to printable ASCII with single spaces, and line breaks are kept only
		/// when allowNewLines is true. Truncation to messageLength comes last, after filtering.
		/// </summary>
		private string GetMessageString(string message, int messageLength, PagingCharset characterSet, bool allowNewLines)
		{
			string tempMessage;
			string result = "";
			char currentChar;
			// Starts as a value other than a space so that a leading space is kept; only runs of
			// spaces are collapsed.
			char previousChar = (char)0x2D;
			System.Text.Encoding enc;
			
			if (characterSet == PagingCharset.Numeric)
			{
				// select only numbers
				tempMessage = message;
				
				foreach (char c in tempMessage)
				{
					switch (c)
					{
						case (char) 0x30 :
						case (char) 0x31 :
						case (char) 0x32 :
						case (char) 0x33 :
						case (char) 0x34 :
						case (char) 0x35 :
						case (char) 0x36 :
						case (char) 0x37 :
						case (char) 0x38 :
						case (char) 0x39 :
							result += c;
							break;
					}
				}
				
				if (result.Length > messageLength) result = result.Substring(0, messageLength);
			}
			else 
			{
				// Empty-string fallbacks make characters outside ASCII vanish during the encode
				// and decode round trip, rather than being replaced by a marker character.
				enc = System.Text.Encoding.GetEncoding("US-ASCII", new System.Text.EncoderReplacementFallback(string.Empty), new System.Text.DecoderReplacementFallback(string.Empty));
				// FormKD splits a letter such as é into e plus a combining mark. The ASCII round
				// trip below then keeps the e and drops the mark.
				tempMessage = message.Normalize(System.Text.NormalizationForm.FormKD); // convert ASCII characters altough encoding is different (they have a different unicode character)
				tempMessage = enc.GetString(enc.GetBytes(tempMessage)); // some characters are with diacritics, try getting the method without
				if (!allowNewLines)
				{
					tempMessage = tempMessage.Replace("\r\n", " ");
					tempMessage = tempMessage.Replace("\r", " ");
					tempMessage = tempMessage.Replace("\n", " ");
				}
				
				result = "";
				
				foreach (char c in tempMessage)
				{
					currentChar = c;
					
					if (allowNewLines == false)
					{
						// if new lines are not allowed change them to spaces
						if ((currentChar == '\r') || (currentChar == '\n')) currentChar = (char) 0x20;
					}
					if (currentChar == '\t') currentChar = (char) 0x20;
					
					// Printable ASCII from 0x21 to 0x7E is kept. Tabs were already turned into
					// spaces, and other control characters are dropped, so 'A\t\t B' becomes 'A
					// B'.
					if ((currentChar > (char) 0x20) && (currentChar <= (char) 0x7E))
					{
						// All alphanumeric are allowed, but multiple space characters are not allowed so require to strip them
						result += currentChar;
					}
					else if (currentChar == (char) 0x20)
					{
						// Only add a space if the previous character was not a space
						if (previousChar != (char) 0x20) result += (char) 0x20;
					}
					else if (allowNewLines == true)
					{
						// If new lines are allowed, allow carriage return and newlines
						if ((currentChar == '\r') || (currentChar == '\n')) result += currentChar;
					}
					
					previousChar = currentChar;
				}
				
				// Length is counted in characters after filtering and collapsing. A limit of 0
				// yields an empty string.
				if (result.Length > messageLength) result = result.Substring(0, messageLength);
			}
			
			return result;
		}
		
		/// <summary>
		/// Parses the digits at the start of the trimmed line, e.g. '250 Message OK' gives 250. An
		/// empty line, a line starting with any other character, or a digit run too large for an
		/// int gives -1, because Convert throws and the exception is swallowed.
		/// </summary>
		private int GetResponseCode(string responseString) 
		{
			int result = -1;
			string tempString = "";

			responseString = responseString.Trim();
			
			foreach (char c in responseString) 
			{
				if (c < '0' || c > '9') break;
				tempString += c;
			}
			
			try 
			{
				result = Convert.ToInt32(tempString);
			} 
			catch {}
			
			return result;
		}
		
		/// <summary>
		/// Drops the leading digits and trims the rest, e.g. '421 Too many pages' gives 'Too many
		/// pages'. Digits after the first other character are kept. A bare code gives an empty
		/// string, which callers replace with a fallback text.
		/// </summary>
		private string GetResponseText(string responseString) 
		{
			string result = "";
			bool isNumber = true;
			
			responseString = responseString.Trim();
			
			foreach (char c in responseString) 
			{
				if (isNumber) // response cannot start with numbers, so strip them first
				{
					if (c < '0' || c > '9') isNumber = false;
				}
				if (!isNumber) result += c;
			}
			
			return result.Trim();
		}

		/// <summary>
		/// True only when strictly more than timoutValue has passed since startTime. Because
		/// startTime is passed by ref, a clock set back moves the caller's lastSendTime to now,
		/// restarting the wait instead of leaving it unable to expire.
		/// </summary>
		private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue) 
		{
			bool result = false;
			DateTime currentTime = DateTime.Now;

			if (currentTime.Subtract(startTime) > timoutValue) 
			{
				result = true;
			}
			
			if (DateTime.Now.Subtract(startTime) < new TimeSpan(0,0,0)) 
			{
				// DateTime.Now < startTime, this is likely because is the system's date/time is changed to earlier, reset startTime to current time to prevent timeouts not working anymore.
				startTime = DateTime.Now;
			}
			
			return result;
		}

		/// <summary>
		/// Hands over events the same way results are handed over: a copy is returned and the list
		/// cleared, or null when nothing was logged.
		/// </summary>
		public ArrayList GetEventList() 
		{
			ArrayList result = null;
			
			if (eventList != null) 
			{
				result = new ArrayList();
				result.AddRange(eventList);
				eventList = null;
			}
			
			return result;
		}
		
		/// <summary>
		/// Only the timeout paths call this; error replies from the server are recorded solely as
		/// message results.
		/// </summary>
		private void AddEventLog(string eventString, string eventTrace) 
		{
			ProtocolEvent logEntry = new ProtocolEvent();
			
			logEntry.eventString = eventString;
			logEntry.eventTrace = eventTrace;
			
			if (eventList == null) 
			{
				eventList = new ArrayList();
			}
			eventList.Add(logEntry);
		}

	}
}
