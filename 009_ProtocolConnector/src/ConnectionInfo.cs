/*
 * Mutable per-connection record: an overall State, separate SNPP, TAP and modem sub-states, a read
 * buffer and packet list, message fields, activity time, validation flag and error details. All
 * fields are public and nothing ties them together, so the code driving a connection must keep
 * them consistent.
 */
using System;
using System.Collections.Generic;
using Weldador.SerialPort;
using System.Windows.Forms;

using static ProtocolConnector.PluginData;

namespace ProtocolConnector
{
  public class ConnectionInfo
	{
		public string connectionId = "";
		public State state = State.Idle;
		public SNPPState snppState = SNPPState.Idle;
    public TAPState tapState = TAPState.Idle;
    public ModemState modemState = ModemState.Idle;
		public string readBuffer = "";
		public List<string> packetList = new List<string>();
		
		public List<string> toNumberList = new List<string>();
		public string from = "";
		public string message = "";
    public int messageOutSessionCount = 0;
		public DateTime lastLineActivity = DateTime.Now;
		public string ipNumber = "";
		public bool userValidated = false;
    /// <summary>
    /// Unlike the other strings here, userId starts as null.
    /// </summary>
    public string userId;
    public ConnectorInfo connectorInfo = new ConnectorInfo();
    public string errorCode ="";
    public string errorText = "";

    /// <summary>
    /// Defaults to ten seconds (hours, minutes, seconds).
    /// </summary>
    public TimeSpan responseTimeout = new TimeSpan(0, 0, 10);

    public enum State
		{
			Idle,
      ModemEmulationMode,
			ModemCommandMode,
			Connected
		}

    public enum SNPPState
    {
      Idle,
      /// <summary>
      /// Connect shares Idle's value 0, so the two compare equal and cannot both appear as switch
      /// cases.
      /// </summary>
      Connect = Idle,
      WaitForCommand,
      WaitForData
    }

    public enum TAPState
    {
      Idle,
      WaitForIdResponse,
      WaitForPassword,
      WaitForTransaction,
      WaitForManualPassword,
      WaitForManualNumbers,
      WaitForManualMessage
    }

    public enum ModemState
    {
      Idle,
      /// <summary>
      /// Initial likewise equals Idle.
      /// </summary>
      Initial = Idle,
      WaitForResetResponse,
      WaitForInitResponse,
      WaitForRing,
      WaitForAnswerResponse,
      ForceHangup,
      HangupFirstWait,
      HangupSecondWait,
      WaitForCommandModeResponse,
      WaitForHangupResponse
    }
		
		public ConnectionInfo()
		{
		}
	}
}
