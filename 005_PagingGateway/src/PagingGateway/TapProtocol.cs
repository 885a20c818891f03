using System;
using System.Collections;
using System.Text;
using Weldador;
using static PagingGateway.PluginData;

namespace PagingGateway
{
	/// <summary>
	/// TAP (IXO) client: logs on with ESC PG1 and the password, sends each page as one block of
	/// pager ID and message with its checksum, and ends the call with EOT.
	/// </summary>
	public class TapProtocol : IProtocolInterface
	{
		enum State : int {
			Idle = 0,
			WaitForIdPrompt,
			WaitForGoAhead,
			WaitForBlockResponse,
			GetNextBatchCall,
			WaitForDisconnect
		}

		const char STX = (char)0x02;
		const char ETX = (char)0x03;
		const char EOT = (char)0x04;
		const char ACK = (char)0x06;
		const char NAK = (char)0x15;
		const char SUB = (char)0x1A;
		const char ESC = (char)0x1B;
		const char RS = (char)0x1E;

		private State state;
		private TimeSpan timeoutResponse = new TimeSpan(0,0,10);
		private TimeSpan timeoutIdPrompt = new TimeSpan(0,0,2);
		private DateTime lastSendTime = DateTime.Now;
		private DateTime connectTime = DateTime.Now;
		private string lastTapCommand = "";
		private string responseText = "";
		private string block = "";
		private int blockRetries;
		private PluginThread.MessageOutInfo messageOut;
		private ICommunicationInterface connection;
		private int batchcount;
		private PagingServiceInfo pagingServiceInfo;
		private ArrayList messageOutResultList;
		private ArrayList eventList;

		public TapProtocol(PagingServiceInfo pagingServiceInfo)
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

		public Protocol.Response StateMachine()
		{
			Protocol.Response result = Protocol.Response.Busy;
			// The ID prompt comes without a CR, so it ends a line of its own.
			string line = connection.ReceiveCommLine(state == State.WaitForIdPrompt ? "ID=" : "");

			// Message sequences ("213 Message accepted", "514 Checksum error" ...) come before the
			// control character they explain.
			if (line.Length > 0 && char.IsDigit(line[0]))
			{
				responseText = line;
			}

			if (state == State.Idle)
			{
				batchcount = 1;
				connectTime = DateTime.Now;
				SendCommand("\r");
				state = State.WaitForIdPrompt;
			}
			else if (state == State.WaitForIdPrompt)
			{
				if (line.EndsWith("ID="))
				{
					SendCommand(ESC + "PG1" + pagingServiceInfo.password + "\r");
					state = State.WaitForGoAhead;
				}
				else if (IsTimeout(ref connectTime, timeoutResponse))
				{
					result = Error(String.Format(Resources.GetString("TAP.StatusError.Timeout"), "ID="));
				}
				else if (IsTimeout(ref lastSendTime, timeoutIdPrompt))
				{
					// A CR every two seconds until the service asks for the ID.
					SendCommand("\r");
				}
			}
			else if (state == State.WaitForGoAhead)
			{
				if (line == ESC + "[p")
				{
					SendBlock();
				}
				else if (line.Contains(ESC + EOT.ToString()) || line.Contains(NAK.ToString()))
				{
					result = Error(String.Format(Resources.GetString("TAP.Error"), responseText != "" ? responseText : lastTapCommand));
				}
				else if (IsTimeout(ref lastSendTime, timeoutResponse))
				{
					result = Error(String.Format(Resources.GetString("TAP.StatusError.Timeout"), lastTapCommand));
				}
			}
			else if (state == State.WaitForBlockResponse)
			{
				if (line.Contains(ACK.ToString()))
				{
					AddMessageOutResult(PluginThread.STATUSCODE_SENDSUCCESS, Resources.GetString("StatusText.Success"));
					result = NextCall();
				}
				else if (line.Contains(NAK.ToString()) && ++blockRetries < 3)
				{
					// A block with a transmission error is sent again, at most three times.
					SendCommand(block);
				}
				else if (line.Contains(NAK.ToString()) || line.Contains(RS.ToString()))
				{
					AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("TAP.Error"), responseText), responseText);
					result = NextCall();
				}
				else if (line.Contains(ESC + EOT.ToString()))
				{
					result = Error(String.Format(Resources.GetString("TAP.Error"), responseText));
				}
				else if (IsTimeout(ref lastSendTime, timeoutResponse))
				{
					result = Error(String.Format(Resources.GetString("TAP.StatusError.Timeout"), lastTapCommand));
				}
			}
			else if (state == State.GetNextBatchCall)
			{
				if (messageOut == null)
				{
					SendCommand(EOT + "\r");
					state = State.WaitForDisconnect;
				}
				else
				{
					batchcount++;
					SendBlock();
				}
			}
			else if (state == State.WaitForDisconnect)
			{
				if (line.Contains(ESC + EOT.ToString()) || IsTimeout(ref lastSendTime, timeoutResponse))
				{
					result = Protocol.Response.Done;
				}
			}

			return result;
		}

		/// <summary>
		/// Asks for the next page of the batch, or ends the call when the batch is full.
		/// </summary>
		private Protocol.Response NextCall()
		{
			if (batchcount < pagingServiceInfo.maximumBatch)
			{
				messageOut = null;
				state = State.GetNextBatchCall;
				return Protocol.Response.GetNextBatchCall;
			}
			SendCommand(EOT + "\r");
			state = State.WaitForDisconnect;
			return Protocol.Response.Busy;
		}

		/// <summary>
		/// Fails the current page and ends the call.
		/// </summary>
		private Protocol.Response Error(string statusText)
		{
			AddMessageOutResult(PluginThread.STATUSCODE_SENDERROR, statusText, responseText);
			AddEventLog(statusText, statusText);
			return Protocol.Response.Done;
		}

		private void SendBlock()
		{
			string data = STX + GetFieldString(messageOut.to, 16, PagingCharset.PagingAlphanumeric) + "\r"
				+ GetFieldString(messageOut.message, pagingServiceInfo.messageLength, pagingServiceInfo.characterset) + "\r" + ETX;
			block = data + GetChecksum(data) + "\r";
			blockRetries = 0;
			responseText = "";
			SendCommand(block);
			state = State.WaitForBlockResponse;
		}

		private void SendCommand(string command)
		{
			lastTapCommand = command;
			connection.SendComm(command);
			lastSendTime = DateTime.Now;
		}

		/// <summary>
		/// The sum of the 7-bit values of all block characters, STX and ETX included, as three
		/// characters of four bits each, offset by '0'.
		/// </summary>
		private static string GetChecksum(string data)
		{
			int checksum = 0;
			foreach (char c in data)
			{
				checksum += c & 0x7F;
			}
			return "" + (char)('0' + ((checksum >> 8) & 0x0F)) + (char)('0' + ((checksum >> 4) & 0x0F)) + (char)('0' + (checksum & 0x0F));
		}

		/// <summary>
		/// Numeric keeps the digits; TAPWithControlCodes sends control characters as SUB and the
		/// character 0x40 above; the other sets keep printable ASCII, with line breaks as spaces.
		/// </summary>
		private static string GetFieldString(string text, int length, PagingCharset characterSet)
		{
			StringBuilder result = new StringBuilder();
			Encoding ascii = Encoding.GetEncoding("US-ASCII", new EncoderReplacementFallback(string.Empty), new DecoderReplacementFallback(string.Empty));
			text = ascii.GetString(ascii.GetBytes(text.Normalize(NormalizationForm.FormKD)));
			foreach (char c in text)
			{
				if (characterSet == PagingCharset.PagingNumeric)
				{
					if (c >= '0' && c <= '9') result.Append(c);
				}
				else if (c < ' ' || c == 0x7F)
				{
					if (characterSet == PagingCharset.TAPWithControlCodes && c < ' ')
						result.Append(SUB).Append((char)(c + '@'));
					else
						result.Append(' ');
				}
				else
				{
					result.Append(c);
				}
			}
			return result.Length > length ? result.ToString(0, length) : result.ToString();
		}

		public ArrayList GetMessageOutResultList(bool getDelayedResultList)
		{
			ArrayList result = messageOutResultList;
			messageOutResultList = null;
			return result;
		}

		private void AddMessageOutResult(string statusCode, string statusText, string errorMessage = "")
		{
			PluginThread.MessageOutResultInfo messageOutResult = new PluginThread.MessageOutResultInfo();
			messageOutResult.recordId = messageOut.recordId;
			messageOutResult.message = messageOut.message;
			messageOutResult.statusCode = statusCode;
			messageOutResult.statusText = statusText;
			if (errorMessage.Length > 3 && char.IsDigit(errorMessage[0]))
			{
				messageOutResult.errorCode = errorMessage.Substring(0, 3);
				messageOutResult.errorText = errorMessage.Substring(3).Trim();
			}
			messageOutResult.messageType = messageOut.messageType;

			if (messageOutResultList == null)
			{
				messageOutResultList = new ArrayList();
			}
			messageOutResultList.Add(messageOutResult);
		}

		private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
		{
			if (DateTime.Now.Subtract(startTime) < new TimeSpan(0,0,0))
			{
				startTime = DateTime.Now;
			}
			return DateTime.Now.Subtract(startTime) > timoutValue;
		}

		public ArrayList GetEventList()
		{
			ArrayList result = eventList;
			eventList = null;
			return result;
		}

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
