using System;
using System.Collections;
using Weldador;
using Weldador.SerialPort;
using WeldadorMessageServer;

namespace PagingGateway
{
	/// <summary>
	/// Serial-port implementation of ICommunicationInterface. Every open, close, send and received
	/// line is queued as a CommunicationLine in communicationLog until GetCommunicationLine takes
	/// it.
	/// </summary>
	public class SerialCommunication : ICommunicationInterface 
	{
		Weldador.SerialPort.SerialPort serialPort;
		/// <summary>
		/// Set after a failed open and cleared by a successful one, so repeated failing opens add
		/// only one log entry.
		/// </summary>
		bool portOpenErrorPending = false;
		/// <summary>
		/// Holds text already read from the port but not yet returned as a line; it carries over
		/// between ReceiveCommLine calls.
		/// </summary>
		string receiveBufferString = "";
		DateTime lastSendTime = DateTime.Now;
		string lastModemCommand = "";
		ArrayList communicationLog = new ArrayList();
		string logString = "";
		/// <summary>
		/// Timeouts are in seconds and become milliseconds in OpenPort, e.g. 30 gives a ReadTimeout
		/// of 30000.
		/// </summary>
		int serialReadTimeout = 30;
		int serialWriteTimeout = 10;

		/// <summary>
		/// Constructor
		/// </summary>
		public SerialCommunication()
		{
			serialPort = null;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~SerialCommunication()
		{
			ClosePort();
		}

		/// <summary>
		/// Is com port open.
		/// </summary>
		public bool IsPortOpen
		{
			get
			{
				bool portOpen = false;
				if(serialPort != null)
				{
					portOpen = serialPort.IsOpen;
				}
				return portOpen;
			}
		}

		/// <summary>
		/// ICommunicationInterface.LastModemCommandTime
		/// </summary>
		public DateTime LastModemCommandTime
		{
			get
			{
				return lastSendTime;
			}
		}

		/// <summary>
		/// ICommunicationInterface.LastModemCommand
		/// </summary>
		public string LastModemCommand
		{
			get
			{
				return lastModemCommand;
			}
		}

		/// <summary>
		/// Open the specified serial port using the given parameters.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns>true if success</returns>
		public bool OpenPort(string connectionString)
		{
			bool success = false;
			
			// Releases any port from an earlier open; if one was open this also queues "Serial
			// port closed." before the new entries.
			ClosePort();

			serialPort					= new Weldador.SerialPort.SerialPort();
			serialPort.Handshake		= Handshake.RequestToSend;
			// The connection string is split on ':' and ',' as port:baud,parity,databits,stopbits.
			// "COM3:9600,e,7,2" gives COM3, 9600, Even, 7 data bits and Two stop bits; missing
			// fields keep the defaults.
			serialPort.PortName			= GetSerialPortComPort(connectionString);
			serialPort.BaudRate			= GetSerialPortBaudrate(connectionString);
			serialPort.Parity			= GetSerialPortParity(connectionString);
			serialPort.DataBits			= GetSerialPortDatabits(connectionString);
			serialPort.StopBits			= GetSerialPortStopbits(connectionString);
			serialPort.ReadTimeout		= serialReadTimeout * 1000;
			serialPort.WriteTimeout		= serialWriteTimeout * 1000;

			try
			{
				// Cleared before opening so leftover text from an earlier port is never parsed as
				// a reply.
				receiveBufferString = "";
				serialPort.Open();
				if(serialPort.IsOpen)
				{
					success = true;
					CommunicationLine cl	= new CommunicationLine();
					cl.communicationType	= CommunicationType.Information;
					cl.communicationLog		= "Serial port " + connectionString + " open.";
					communicationLog.Add(cl);
					portOpenErrorPending = false;
				}
			}
			catch(Exception ex)
			{
				logString = ex.Message;
				// With the field null, IsPortOpen is false and SendComm and ReceiveCommLine do
				// nothing until a later open succeeds.
				serialPort = null;
				if(!portOpenErrorPending)
				{
					CommunicationLine cl	= new CommunicationLine();
					cl.communicationType	= CommunicationType.Information;
					cl.communicationLog		= ex.Message;
					communicationLog.Add(cl);	//log the error only once
					portOpenErrorPending	= true;
				}
			}
			return success;
		}

		/// <summary>
		/// Close any open serial port.
		/// </summary>
		public void ClosePort()
		{
			if(serialPort != null)
			{
				// Errors while closing are ignored so the field is always reset and the close is
				// always logged.
				try
				{
					if(serialPort.IsOpen)
					{
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();
						serialPort.Close();
					}
					serialPort.Dispose();
				}
				catch
				{
				}

				// The close entry is written only when a port object existed, so a second
				// ClosePort call logs nothing.
				serialPort = null;

				CommunicationLine cl	= new CommunicationLine();
				cl.communicationType	= CommunicationType.Information;
				cl.communicationLog		= "Serial port closed.";
				communicationLog.Add(cl);
			}
		}

		/// <summary>
		/// Discard the serial port receive buffer.
		/// </summary>
		public void DiscardReceiveBuffer()
		{
			// serialPort is null before OpenPort, after ClosePort and after a failed open.
			if(serialPort != null)
			{
				serialPort.DiscardInBuffer();
			}
			receiveBufferString = "";
		}

		/// <summary>
		/// Send text to the port and log it with readable control characters.
		/// </summary>
		/// <param name="communicationString">text to send</param>
		public void SendComm(string communicationString)
		{
			// Nothing is sent or logged unless the port is open; a write that throws is dropped
			// without a log entry.
			if(serialPort != null && serialPort.IsOpen)
			{
				try
				{
					serialPort.Write(communicationString);
					// The raw text is written first; the replacements below only build the
					// readable log form, e.g. "ATZ\r" is logged as "ATZ<cr>". LastModemCommand
					// returns this readable form.
					lastSendTime = DateTime.Now;
					communicationString = communicationString.Replace(((char)2).ToString(),  "<stx>");
					communicationString = communicationString.Replace(((char)3).ToString(),  "<etx>");
					communicationString = communicationString.Replace(((char)4).ToString(),  "<eot>");
					communicationString = communicationString.Replace(((char)6).ToString(),  "<ack>");
					communicationString = communicationString.Replace(((char)23).ToString(), "<etb>");
					communicationString = communicationString.Replace(((char)26).ToString(), "<sub>");
					communicationString = communicationString.Replace(((char)27).ToString(), "<esc>");
					communicationString = communicationString.Replace(((char)30).ToString(), "<rs>");
					communicationString = communicationString.Replace(((char)31).ToString(), "<us>");
					communicationString = communicationString.Replace("\r", "<cr>");
					communicationString = communicationString.Replace("\n", "<lf>");
					lastModemCommand = communicationString;

					CommunicationLine cl	= new CommunicationLine();
					cl.communicationType	= CommunicationType.Send;
					cl.communicationLog		= communicationString;
					communicationLog.Add(cl);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Receive a line from the port.
		/// </summary>
		/// <returns></returns>
		public string ReceiveCommLine()
		{
			return ReceiveCommLine("");	//look only for a CR
		}

		/// <summary>
		/// Receive a line from the port, ended by a CR or by the given terminator.
		/// </summary>
		/// <param name="terminator"></param>
		/// <returns></returns>
		public string ReceiveCommLine(string terminator)
		{
			string retStr = "";
			string cr = "";
			if(serialPort != null)
			{
				try
				{
					//Read from the port
					if(serialPort.BytesToRead > 0)
					{
						// Reading is skipped when no bytes are waiting, and new text is appended
						// behind any partial line already buffered.
						receiveBufferString +=serialPort.ReadString();
					}

					//Parse a line from the receive buffer
					int index = receiveBufferString.IndexOf('\r');
					// A CR always wins. The terminator is only searched when no CR is buffered,
					// and then the returned line includes the terminator itself.
					if(terminator.Length > 0 && index < 0 && receiveBufferString.Contains(terminator))
					{
						index = receiveBufferString.IndexOf(terminator) + terminator.Length;
					}
					if(index >= 0)
					{
						// Example: buffer "OK\r\nNEXT" returns "OK", drops "\r\n" and keeps "NEXT"
						// for the next call.
						retStr=receiveBufferString.Substring(0,index);
						receiveBufferString=receiveBufferString.Substring(index);
						// Line-ending characters after the line are consumed and recorded as
						// <cr>/<lf> so the log shows how the line ended.
						while(receiveBufferString.Length > 0 && (receiveBufferString[0] == '\n' || receiveBufferString[0] == '\r'))
						{
							if(receiveBufferString[0] == '\r')
								cr += "<cr>";
							if(receiveBufferString[0] == '\n')
								cr += "<lf>";
							receiveBufferString=receiveBufferString.Substring(1);
						}
					}
					// Blank lines are consumed but not logged.
					if(retStr.Trim().Length > 0)
					{
						CommunicationLine cl	= new CommunicationLine();
						cl.communicationType	= CommunicationType.Receive;
						cl.communicationLog		= retStr;
						cl.communicationLog		= cl.communicationLog.Replace(((char)2).ToString(),  "<stx>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)3).ToString(),  "<etx>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)4).ToString(),  "<eot>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)6).ToString(),  "<ack>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)21).ToString(), "<nak>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)27).ToString(), "<esc>");
						cl.communicationLog		= cl.communicationLog.Replace(((char)30).ToString(), "<rs>");
						cl.communicationLog		= cl.communicationLog.Replace("\r", "<cr>");
						cl.communicationLog		= cl.communicationLog.Replace("\n", "<lf>");
						cl.communicationLog		+= cr;
						communicationLog.Add(cl);
					}
				}
				catch
				{
				}
			}
			// Returns "" when no complete line is buffered yet, when there is no port or when
			// reading fails; a partial line stays buffered.
			return retStr.Trim();
		}

		/// <summary>
		/// Get most recent communication line
		/// </summary>
		/// <returns></returns>
		public CommunicationLine GetCommunicationLine()
		{
			// Entries are taken from the front, so this returns the oldest queued entry, or null
			// when the log is empty.
			CommunicationLine cl = null;
			try
			{
				if(communicationLog.Count > 0)
				{
					cl = (CommunicationLine)communicationLog[0];
					communicationLog.RemoveAt(0);
				}
			}
			catch
			{
			}
			return cl;
		}

		/// <summary>
		/// Parse port name from the connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		string GetSerialPortComPort(string connectionString)
		{
			string retStr = "COM1";	//default

			// Split always returns at least one element, so the port name is always the text
			// before the first ':' or ','.
			string[] strr = connectionString.Split(new char[]{':',','});
			if(strr.Length > 0)
			{
				retStr = strr[0];
			}
			
			return retStr;
		}

		/// <summary>
		/// Parse port baudrate from the connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		int GetSerialPortBaudrate(string connectionString)
		{
			int retVal = 115200;	//default

			string[] strr = connectionString.Split(new char[]{':',','});
			if(strr.Length > 1)
			{
				try
				{
					// Non-numeric or out-of-range text throws here and leaves the 115200 default.
					retVal = Convert.ToInt32(strr[1]);
				}
				catch
				{
				}
			}

			return retVal;
		}

		/// <summary>
		/// Parse port parity from the connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		Weldador.SerialPort.Parity GetSerialPortParity(string connectionString)
		{
			Weldador.SerialPort.Parity retVal = Weldador.SerialPort.Parity.None;  //default

			string[] strr = connectionString.Split(new char[]{':',','});
			if(strr.Length > 2)
			{
				// Only lowercase "o", "e", "m" and "s" are recognised; any other text keeps
				// Parity.None.
				if(strr[2] == "o")
				{
					retVal = Weldador.SerialPort.Parity.Odd;
				}
				if(strr[2] == "e")
				{
					retVal = Weldador.SerialPort.Parity.Even;
				}
				if(strr[2] == "m")
				{
					retVal = Weldador.SerialPort.Parity.Mark;
				}
				if(strr[2] == "s")
				{
					retVal = Weldador.SerialPort.Parity.Space;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Parse port databits from the connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		int GetSerialPortDatabits(string connectionString)
		{
			int retVal = 8;	//default

			string[] strr = connectionString.Split(new char[]{':',','});
			if(strr.Length > 3)
			{
				try
				{
					retVal = Convert.ToInt32(strr[3]);
				}
				catch
				{
				}
			}

			return retVal;
		}

		/// <summary>
		/// Parse port stopbits from the connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		Weldador.SerialPort.StopBits GetSerialPortStopbits(string connectionString)
		{
			StopBits retVal = Weldador.SerialPort.StopBits.One;  //default

			string[] strr = connectionString.Split(new char[]{':',','});
			if(strr.Length > 4)
			{
				// Only the exact texts "1.5" and "2" change the stop bits; anything else keeps
				// One.
				if(strr[4] == "1.5")
				{
					retVal = Weldador.SerialPort.StopBits.OnePointFive;
				}
				if(strr[4] == "2")
				{
					retVal = Weldador.SerialPort.StopBits.Two;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Temporary access to log string.
		/// </summary>
		public string LastLogString
		{
			get
			{
				// Holds the message of the last failed open; a later successful open does not
				// clear it.
				return logString;
			}
		}
	}
}
