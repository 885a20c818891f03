/*
 * Keeps a single TCP connection to a "host:port" address, sends UTF-8 text lines ending in CRLF
 * and splits incoming bytes into CRLF-delimited lines. Connecting, closing, sending and each
 * received line add a CommunicationLine to an internal queue, and the caller drains it oldest
 * first with GetCommunicationLine. Most failures are caught rather than thrown; their message is
 * kept for LastLogString. OpenPort must succeed before SendPacket or GetJsonPacket do anything,
 * and partial lines wait in jsonReceiveBuffer between calls.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Net.Sockets;

namespace SmsProGateway
{
	/// <summary>
	/// One queued log entry: its kind and the text that was sent, received or reported.
	/// </summary>
	public class CommunicationLine
	{
		public CommunicationType communicationType;
		public string communicationLog = "";
	}

	public class IpCommunication
	{
		private TcpClient tcpClient = null;
		private NetworkStream tcpClientStream = null;

		/// <summary>
		/// Set once a failed connect has been logged and cleared on success, so repeated failing
		/// reconnect attempts add one log entry until a connection succeeds.
		/// </summary>
		private bool portOpenErrorPending = false;

		// Data receiving buffer (~ 10k).
		private string jsonReceiveBuffer = "";

		/// <summary>
		/// Updated only after a successful byte write.
		/// </summary>
		private DateTime lastSendTime = DateTime.Now;

		/// <summary>
		/// Entries stay here until GetCommunicationLine removes them, oldest first.
		/// </summary>
		private List<CommunicationLine> communicationLog = new List<CommunicationLine>();

		private string logString = "";

		// Custom timeouts.
		private int ipReadTimeout = 30;
		/// <summary>
		/// Both timeouts are in seconds; OpenPort multiplies them by 1000 for the stream.
		/// </summary>
		private int ipWriteTimeout = 10;


		public IpCommunication()
		{
			tcpClient = null;
		}

		~IpCommunication()
		{
			ClosePort();
		}

		/// <summary>
		/// True only when a client exists and it reports Connected, which reflects the socket state
		/// as of its last I/O.
		/// </summary>
		public bool IsPortOpen
		{
			get
			{
				bool retVal = false;

				if (tcpClient != null)
				{
					retVal = tcpClient.Connected;
				}

				return retVal;
			}
		}

		public DateTime LastModemCommandTime
		{
			get { return lastSendTime; }
		}

		public bool OpenPort(string connectionString)
		{
			bool retVal = false;

			// Close open port just to be sure.
			ClosePort();

			// Connect to the server.
			try
			{
				tcpClient = new TcpClient();

				string[] addressParts = connectionString.Trim().Split(':');

				tcpClient.Connect(addressParts[0], System.Convert.ToInt32(addressParts[1]));

				if (tcpClient.Connected)
				{
					// Get the network stream.
					tcpClientStream = tcpClient.GetStream();

					// Assign custom read- and write timeouts to our connection.
					tcpClientStream.ReadTimeout = ipReadTimeout * 1000;
					tcpClientStream.WriteTimeout = ipWriteTimeout * 1000;

					retVal = true;

					CommunicationLine logItem = new CommunicationLine();
					logItem.communicationType = CommunicationType.Information;
					logItem.communicationLog = "IP connection to: " + connectionString + " open.";
					communicationLog.Add(logItem);
					portOpenErrorPending = false;
				}
			}
			catch (Exception ex)
			{
				// The client is dropped so IsPortOpen reports false after a failed attempt.
				logString = ex.Message;
				tcpClient = null;
				if (portOpenErrorPending == false)
				{
					CommunicationLine logItem = new CommunicationLine();
					logItem.communicationType = CommunicationType.Information;
					logItem.communicationLog = ex.Message;
					communicationLog.Add(logItem);
					portOpenErrorPending = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Logs only when a client existed, so calling it again adds no second "closed" entry.
		/// </summary>
		public void ClosePort()
		{

			if (tcpClient != null)
			{
				// close the socket
				try
				{
					if (tcpClient.Connected)
					{
						tcpClient.Close();
					}
				}
				catch
				{
				}
				tcpClient = null;

				CommunicationLine logItem = new CommunicationLine();
				logItem.communicationType = CommunicationType.Information;
				logItem.communicationLog = "IP connection closed.";
				communicationLog.Add(logItem);
			}
		}

		public void DiscardReceiveBuffer()
		{
			jsonReceiveBuffer = "";
		}

		public void SendPacket(string data)
		{
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			// The CRLF added here is the same delimiter GetJsonPacket looks for in incoming data.
			SendPacket(encoding.GetBytes(data + "\r\n"));

			CommunicationLine logItem = new CommunicationLine();
			logItem.communicationType = CommunicationType.Send;
			logItem.communicationLog = data;
			communicationLog.Add(logItem);
		}

		/// <summary>
		/// Writes only while connected; on a write failure the message goes to logString and
		/// lastSendTime keeps its old value.
		/// </summary>
		public void SendPacket(byte[] data)
		{
			if ((tcpClient != null) && (tcpClient.Connected == true))
			{
				try
				{
					tcpClientStream.Write(data, 0, data.Length);
					lastSendTime = DateTime.Now;
				}
				catch (Exception ex)
				{
					logString = ex.Message;
				}
			}
		}

		/// <summary>
		/// Returns at most one line per call, or null. Example: buffer "{a}\r\n{b}" returns "{a}"
		/// and keeps "\r\n{b}"; the next call trims the leading CRLF and returns null until another
		/// CRLF arrives after "{b}".
		/// </summary>
		public string GetJsonPacket()
		{
			string retVal = null;

			UInt16 maxBufferSize = 10000;
			byte[] receiveBuffer = new byte[maxBufferSize];

			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

			if (tcpClient != null)
			{
				try
				{
					// Read a packet.
					if (tcpClientStream.DataAvailable)
					{
						// Reads only when data is already waiting, so the call does not block,
						// taking up to 9999 bytes per call.
						int receivedBytes = tcpClientStream.Read(receiveBuffer, 0, maxBufferSize - 1);
						jsonReceiveBuffer = jsonReceiveBuffer + encoding.GetString(receiveBuffer, 0, receivedBytes);
					}

					// Get the answer.
					if (jsonReceiveBuffer.Length > 0)
					{
						// Trim empty and control characters from start of buffer.
						jsonReceiveBuffer = jsonReceiveBuffer.TrimStart('\r', '\n', ' ', '\t');

						// Find the end of the answer, a packet does not end with a 0x00 char, the end is next crlf.
						int index = jsonReceiveBuffer.IndexOf("\r\n");
						if (index >= 0)
						{
							retVal = jsonReceiveBuffer.Substring(0, index).Trim('\r', '\n', ' ', '\t');
							// The CRLF stays at the start of the buffer; TrimStart removes it on
							// the next call.
							jsonReceiveBuffer = jsonReceiveBuffer.Substring(index);

							// A blank line between delimiters yields null rather than an empty
							// string.
							if (retVal == "")
							{
								retVal = null;
							}
						}

						// Log the answer.
						if (retVal != null && retVal.Length > 0)
						{
							CommunicationLine logItem = new CommunicationLine();
							logItem.communicationType = CommunicationType.Receive;
							logItem.communicationLog = retVal;
							communicationLog.Add(logItem);
						}
					}
				}
				catch (Exception ex)
				{
					logString = ex.Message;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Returns the oldest entry and removes it, or null when the queue is empty.
		/// </summary>
		public CommunicationLine GetCommunicationLine()
		{
			CommunicationLine retVal = null;

			try
			{
				if (communicationLog.Count > 0)
				{
					retVal = (CommunicationLine)communicationLog[0];
					communicationLog.RemoveAt(0);
				}
			}
			catch (Exception ex)
			{
				logString = ex.Message;
			}

			return retVal;
		}

		/// <summary>
		/// Gets the last log string.
		/// </summary>
		public string LastLogString
		{
			get { return logString; }
		}
	}
}
