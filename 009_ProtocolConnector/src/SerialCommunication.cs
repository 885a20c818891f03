/*
 * Drives a single serial port behind ICommunicationInterface. OpenPort parses a connection string
 * such as "COM3:9600,e,7,1,n" through the GetSerialPort helpers, opens the port and publishes a
 * one-entry connection list holding a new GUID; ClosePort discards buffers, disposes the port and
 * clears that list. SendComm writes text and ReceiveCommLine polls pending bytes, both ignoring
 * connectionId, while the per-connection methods do nothing. Diagnostics accumulate in separate
 * trace and event queues that callers drain with GetTraceLogList and GetEventList, each call
 * handing over and resetting its queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
	public class SerialCommunication:ICommunicationInterface
	{				
		/// <summary>
		/// Null before the first OpenPort, after ClosePort and after an open that threw; every
		/// member that uses it checks for null first.
		/// </summary>
		private Weldador.SerialPort.SerialPort serialPort=null;
		/// <summary>
		/// Queue read by GetCommunicationLine, oldest entry first.
		/// </summary>
		ArrayList communicationLog= new ArrayList();
    /// <summary>
    /// One shared instance, returned by every GetConnectorStatus call.
    /// </summary>
    ConnectorStatusInfo connectorStatus = new ConnectorStatusInfo();
		
		// ========================================================================
		public SerialCommunication()
		{
			serialPort=null;
    }

		// ========================================================================

		~SerialCommunication()
		{
			// Runs ClosePort when the object is collected, so a port never explicitly closed is
			// disposed then.
			ClosePort();
		}
		
		// ========================================================================
		public ConnectorStatusInfo GetConnectorStatus()
		{
			// Refreshes active from the port on each call; because the same object is returned,
			// results obtained earlier change too.
			if (serialPort != null )
			{
				connectorStatus.active =serialPort.IsOpen ;
			}
			else
			{
				connectorStatus.active=false;
			}
			return connectorStatus;
		}
		
		// ========================================================================
		public bool IsPortOpen
		{
			get
			{
				bool returnValue = false;
				
				if (serialPort !=null)
				{
					returnValue = serialPort.IsOpen;
				}
				return returnValue;
			}
		}
    
    // ========================================================================
    private DateTime lastSendTime = DateTime.Now;
		/// <summary>
		/// Text of the last write that completed without an exception; empty until then.
		/// </summary>
		private string lastModemCommand ="";
		
    // ========================================================================
    public DateTime LastModemCommandTime
    {
      get
      {
        // Construction time of this object until the first successful SendComm, then the time of
        // the latest one.
        return lastSendTime;
      }
    }

    // ========================================================================
    public string LastModemCommand
    {
      get
      {
        return lastModemCommand;
      }
    }
    
    // ========================================================================
    private int serialReadTimeout = 30;
    /// <summary>
    /// Both timeouts are in seconds and are multiplied by 1000 when applied, e.g. 30 becomes 30000
    /// for the read timeout.
    /// </summary>
    private int serialWriteTimeout = 10;
    /// <summary>
    /// Set once a failed open has been traced and cleared by the next successful open, so a run of
    /// failures adds one trace line but an event for each failure.
    /// </summary>
    private bool portOpenErrorPending = false;
    /// <summary>
    /// Null while closed; after a successful open it holds one fresh GUID string, new on every
    /// open.
    /// </summary>
    private ArrayList connectionList;
    /// <summary>
    /// connectionString must not be null: it is parsed before the try block, so a Split failure
    /// propagates to the caller. Returns true only when Open succeeds and the port then reports
    /// IsOpen.
    /// </summary>
    public bool OpenPort(string connectionString)
		{
			bool returnValue = false;
      
      // Closing first disposes any previous port and clears its connection list, so reopening with
      // new settings starts from a fresh port object.
      ClosePort();
      
			serialPort= new Weldador.SerialPort.SerialPort();

      serialPort.PortName = GetSerialPortComPort(connectionString);
      serialPort.BaudRate = GetSerialPortBaudrate(connectionString);
      serialPort.Parity = GetSerialPortParity(connectionString);
      serialPort.DataBits = GetSerialPortDatabits(connectionString);
      serialPort.StopBits = GetSerialPortStopbits(connectionString);
      serialPort.Handshake = GetSerialPortFlowControl(connectionString);

      serialPort.ReadTimeout = serialReadTimeout * 1000;
      serialPort.WriteTimeout = serialWriteTimeout * 1000;
      
			try
			{
				serialPort.Open();
				// If Open returns without throwing but IsOpen is false, the result stays false and
				// the port object is kept, so a later ClosePort still disposes it.
				if (serialPort.IsOpen )
				{
					returnValue =true;
					AddTraceLog(CommunicationType.Information,"Serial port "+connectionString +" open.");
          portOpenErrorPending = false;
          connectionList = new ArrayList();
          connectionList.Add(System.Guid.NewGuid().ToString());
				}
			}
			catch (Exception ex)
			{
				AddEventLog(ex.Message, ex.ToString());
				// Clearing the port here makes IsPortOpen, IsConnected and SendComm treat the
				// connector as closed.
				serialPort=null;
        connectionList = null;
        if (!portOpenErrorPending)
        {
          AddTraceLog(CommunicationType.Information, ex.Message);
          portOpenErrorPending = true;
        }
			}
			return returnValue;
		}
		
		// ========================================================================
		public void ClosePort()
		{
			if (serialPort != null)
			{
				try
				{
					// Buffers are discarded and the port closed only when it is open; Dispose runs
					// either way.
					if (serialPort.IsOpen)
					{
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();
						serialPort.Close();
					}
					serialPort.Dispose();
				}
				catch{}
				// Any exception during close is swallowed; the fields are still reset and the
				// close is traced.
				serialPort=null;
        connectionList = null;
        // Only traced when a port existed, so calling ClosePort twice logs one line.
        AddTraceLog(CommunicationType.Information,"Serial port closed.");
      }
		}
		
		// ========================================================================
		public void DiscardReceiveBuffer()
		{
			// Does nothing if the port was never opened or has been closed, since serialPort is
			// then null.
			if (serialPort != null) serialPort.DiscardInBuffer();
		}
		
		// ========================================================================
		public ArrayList GetConnectionList()
		{
			// Returns the live list, not a copy, and null while the port is closed.
			return connectionList;
		}
		
		// ========================================================================
		public void SendComm(string communicationString)
		{
			// this version is called by modem connector
			// with no connectionId, from a singe connection serial port
			SendComm("", communicationString);
		}
		
		// ========================================================================
		public void SendComm(string connectionId, string communicationString)
		{
			// Nothing is sent or traced when the port is missing or closed; connectionId is not
			// used.
			if (serialPort != null )
      { 
      	if (serialPort.IsOpen )
				{
					try
					{
						serialPort.Write(communicationString);
						// The timestamp, last command and trace entry are recorded only after
						// Write returns; a throwing write is swallowed and leaves them unchanged.
						lastSendTime = System.DateTime.Now;
						lastModemCommand = communicationString;
						AddTraceLog(CommunicationType.Send, communicationString);
					}
					catch{
          }
				}
			}
		}
		
		// ========================================================================
		public byte[] ReceiveCommLine()
		{
			// this version is called by modem connector
			// with no connectionId, from a singe connection serial port
			return ReceiveCommLine("");
		}
		
		// ========================================================================
		public byte[] ReceiveCommLine(string connectionId)
		{
			// This empty array is returned when there is no port, no pending bytes or the read
			// throws, so callers can test Length.
			byte[] returnData = new byte[0] ;
			if (serialPort != null )
			{
				try
				{
					if (serialPort.BytesToRead > 0)
						returnData = serialPort.Read();
				}
				catch
        {
        }
			}
			
			return returnData;
		}

    // ========================================================================
    public void AcceptConnection(string connectionId, bool accept)
    {

    }

    // ========================================================================
    public void CloseConnection(string connectionId)
    {

    }

    // ========================================================================
    public string GetRemoteAddress(string connectionId)
    {
      // Returns an empty string for any connectionId.
      return "";
    }
    
    // ========================================================================
    public CommunicationLine GetCommunicationLine()
		{
			CommunicationLine returnValue = null;
			try
			{
				// Removes and returns the oldest entry; null when the queue is empty.
				if (communicationLog.Count >0)
				{
					returnValue  =(CommunicationLine) communicationLog[0];
					communicationLog.RemoveAt(0);
				}
			}
			catch{}
			return returnValue;
		}
		
		
    // ========================================================================
		public bool IsConnected 
		{
			get
			{
				// Do not use serialPort.Connected as this causes strange 
				// behaviour in serial port event firing.
				// Also checking serialPort.IsOpen is not useful as the the modem
				// auto answers after a while.

				return (serialPort != null && serialPort.ModemDataCarrierDetect);
			}
		}
		
    // ========================================================================
		private string GetSerialPortComPort(string connectionString)
		{
			string returnValue = "COM1";
			// Fields are separated by both ':' and ',', so "COM3:9600,e,7,1,n" gives COM3, 9600,
			// e, 7, 1, n at indexes 0 to 5; each helper reads its own index.
			string[] portSettings = connectionString.Split(':', ',');
			if (portSettings.Length >0)
			{
				returnValue = portSettings[0];
			}
			
			return returnValue;
		}
		
    // ========================================================================
		private int GetSerialPortBaudrate(string connectionString)
		{
			int returnValue = 115200;
			string[] portSettings = connectionString.Split(':', ',');
			if (portSettings.Length > 1)
			{
				try
				{
					// A non-numeric field keeps the 115200 default; the value is not range-checked
					// here.
					returnValue = Convert.ToInt32 (portSettings[1]);
				}
				catch{}
			}
			return returnValue;
		}
		
    // ========================================================================
		private Parity  GetSerialPortParity(string connectionString)
		{
			Parity returnValue = Parity.None;
			string[] portSettings = connectionString.Split(':', ',');
			if (portSettings.Length > 2)
			{
				// Only "o", "e", "m" and "s" are recognised; any other parity letter gives None.
				if (portSettings[2]=="o") returnValue = Parity.Odd;
				if (portSettings[2]=="e") returnValue = Parity.Even;
				if (portSettings[2]=="m") returnValue = Parity.Mark;
				if (portSettings[2]=="s") returnValue = Parity.Space;
			}
			return returnValue;
		}
		
    // ========================================================================
		private int GetSerialPortDatabits(string connectionString)
		{
			int returnValue = 8;
			string[] portSettings = connectionString.Split(':', ',');
			if (portSettings.Length > 3)
			{
				try
				{
					// An unparsable field keeps 8 data bits; no range check is made here.
					returnValue = Convert.ToInt32 (portSettings[3]);
				}
				catch{}
			}
			return returnValue;
		}
		
    // ========================================================================
		private StopBits GetSerialPortStopbits(string connectionString)
		{
			StopBits returnValue = StopBits.One;
			string[] portSettings = connectionString.Split(':', ',');
			if (portSettings.Length > 4)
			{
				// Any other text, including "1", leaves StopBits.One.
				if (portSettings[4]=="1.5") returnValue = StopBits.OnePointFive;
				if (portSettings[4]=="2") returnValue = StopBits.Two;
			}
			return returnValue;
		}
		
    // ========================================================================
		private Handshake GetSerialPortFlowControl(string connectionString)
		{
			Handshake returnValue = Handshake.RequestToSend;
			// Unlike the other helpers, this splits on ':' first and then splits the remainder on
			// ',', so index 4 here is the sixth field overall, e.g. "n" in "COM3:9600,e,7,1,n". A
			// string without ':' keeps RequestToSend even if it has six comma fields.
			string[] portSettings = connectionString.Split(':');
      if (portSettings.Length > 1)
      {
        portSettings = portSettings[1].Split(',');
        if (portSettings.Length > 4)
        {
          if (portSettings[4] == "n") returnValue = Handshake.None;
          if (portSettings[4] == "rx") returnValue = Handshake.RequestToSendXOnXOff;
          if (portSettings[4] == "x") returnValue = Handshake.XOnXOff;
        }
      }

      return returnValue;
		}
		
		// ============================================================
		public ArrayList GetEventList()
		{
			ArrayList returnValue = null;
			// Hands over everything queued since the last call and resets the queue; null, not an
			// empty list, when nothing was queued.
			if (eventList != null)
			{
				returnValue = new ArrayList();
				returnValue.AddRange(eventList);
				eventList = null;
			}
			return returnValue;
		}

		// ============================================================
		public void AddEventLog(string eventString, string eventTrace)
		{
			ProtocolEvent ev = new ProtocolEvent();
			ev.eventString = eventString;
			ev.eventTrace = eventTrace;
			if (eventList == null)
				eventList = new ArrayList();
			eventList.Add(ev);
		}

		// ============================================================
		public ArrayList GetTraceLogList()
		{
			ArrayList returnValue = null;
			// Same hand-over as GetEventList: returns a copy of the queued trace lines and resets
			// the queue to null.
			if (traceLogList != null)
			{
				if (returnValue == null)
				{
					returnValue = new ArrayList();
				}
				returnValue.AddRange(traceLogList);
				traceLogList = null;
			}
			return returnValue;
		}

		// ============================================================
		public void AddTraceLog(CommunicationType communicationType, string communicationLog)
		{
			// Uses an empty ipNumber for every entry logged through this overload.
			AddTraceLog(communicationType, "", communicationLog);
		}

		// ============================================================
		public void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
		{
			CommunicationLine communicationLine = new CommunicationLine();
			communicationLine.communicationType = communicationType;
			communicationLine.ipNumber = ipNumber;
			communicationLine.communicationLog = communicationLog;
			// Created lazily because GetTraceLogList resets the queue to null after draining it.
			if (traceLogList == null)
			{
				traceLogList = new ArrayList();
			}
			traceLogList.Add(communicationLine);
		}

		// ============================================================
		private ArrayList eventList;
		private ArrayList traceLogList;
	}
}
