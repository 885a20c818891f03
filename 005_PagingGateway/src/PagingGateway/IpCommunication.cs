using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;

namespace PagingGateway
{
	/// <summary>
	/// TCP client implementation of ICommunicationInterface, with the line handling of
	/// SerialCommunication. Every open, close, send and received line is queued as a
	/// CommunicationLine until GetCommunicationLine takes it.
	/// </summary>
	public class IpCommunication : ICommunicationInterface
	{
		TcpClient tcpClient;
		string receiveBufferString = "";
		ArrayList communicationLog = new ArrayList();
		string logString = "";
		/// <summary>
		/// Bytes are passed through as they are, one character each.
		/// </summary>
		static readonly Encoding encoding = Encoding.GetEncoding("iso-8859-1");

		public bool IsPortOpen
		{
			get { return tcpClient != null && tcpClient.Connected; }
		}

		/// <summary>
		/// True while received text waits to be read, also after the remote end has closed.
		/// </summary>
		public bool IsDataAvailable
		{
			get { return receiveBufferString.Length > 0 || (IsPortOpen && tcpClient.Available > 0); }
		}

		/// <summary>
		/// The message of the last failed open, or of the remote end closing.
		/// </summary>
		public string LastLogString
		{
			get { return logString; }
		}

		/// <summary>
		/// Connects to "host:port".
		/// </summary>
		public bool OpenPort(string connectionString)
		{
			ClosePort();
			try
			{
				string[] address = connectionString.Trim().Split(':');
				tcpClient = new TcpClient();
				tcpClient.Connect(address[0], Convert.ToInt32(address[1]));
				receiveBufferString = "";
				AddCommunicationLine(CommunicationType.Information, "IP connection to " + connectionString + " open.");
			}
			catch (Exception exception)
			{
				tcpClient = null;
				logString = exception.Message;
				AddCommunicationLine(CommunicationType.Information, logString);
			}
			return IsPortOpen;
		}

		public void ClosePort()
		{
			if (tcpClient != null)
			{
				try
				{
					tcpClient.Close();
				}
				catch
				{
				}
				tcpClient = null;
				AddCommunicationLine(CommunicationType.Information, "IP connection closed.");
			}
		}

		public void SendComm(string communicationString)
		{
			if (IsPortOpen)
			{
				try
				{
					byte[] data = encoding.GetBytes(communicationString);
					tcpClient.GetStream().Write(data, 0, data.Length);
					AddCommunicationLine(CommunicationType.Send, communicationString);
				}
				catch
				{
				}
			}
		}

		public string ReceiveCommLine()
		{
			return ReceiveCommLine("");
		}

		/// <summary>
		/// Receives a line ended by a CR or, when no CR is buffered, by the given terminator (which
		/// stays in the line); "" while no complete line is buffered.
		/// </summary>
		public string ReceiveCommLine(string terminator)
		{
			string retStr = "";
			try
			{
				if (IsPortOpen)
				{
					Socket socket = tcpClient.Client;
					if (tcpClient.Available > 0)
					{
						byte[] buffer = new byte[tcpClient.Available];
						int count = tcpClient.GetStream().Read(buffer, 0, buffer.Length);
						receiveBufferString += encoding.GetString(buffer, 0, count);
					}
					else if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
					{
						logString = "IP connection closed by the remote end.";
						ClosePort();
					}
				}

				int index = receiveBufferString.IndexOf('\r');
				if (terminator.Length > 0 && index < 0 && receiveBufferString.Contains(terminator))
				{
					index = receiveBufferString.IndexOf(terminator) + terminator.Length;
				}
				if (index >= 0)
				{
					retStr = receiveBufferString.Substring(0, index);
					receiveBufferString = receiveBufferString.Substring(index).TrimStart('\r', '\n');
					if (retStr.Trim().Length > 0)
					{
						AddCommunicationLine(CommunicationType.Receive, retStr);
					}
				}
			}
			catch
			{
			}
			return retStr.Trim();
		}

		public CommunicationLine GetCommunicationLine()
		{
			CommunicationLine cl = null;
			if (communicationLog.Count > 0)
			{
				cl = (CommunicationLine)communicationLog[0];
				communicationLog.RemoveAt(0);
			}
			return cl;
		}

		/// <summary>
		/// Queues a trace line with the control characters written as names.
		/// </summary>
		void AddCommunicationLine(CommunicationType communicationType, string text)
		{
			string[] names = { "<nul>", "<soh>", "<stx>", "<etx>", "<eot>", "<enq>", "<ack>", "<bel>", "<bs>", "<ht>", "<lf>", "<vt>", "<ff>", "<cr>", "<so>", "<si>",
				"<dle>", "<dc1>", "<dc2>", "<dc3>", "<dc4>", "<nak>", "<syn>", "<etb>", "<can>", "<em>", "<sub>", "<esc>", "<fs>", "<gs>", "<rs>", "<us>" };
			StringBuilder log = new StringBuilder();
			foreach (char c in text)
			{
				log.Append(c < ' ' ? names[c] : c.ToString());
			}
			CommunicationLine cl = new CommunicationLine();
			cl.communicationType = communicationType;
			cl.communicationLog = log.ToString();
			communicationLog.Add(cl);
		}
	}
}
