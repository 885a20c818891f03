using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using static Weldador.PluginThread;
using System.Net.Sockets;
using System.Text;
using static PagingGateway.PluginData;

namespace PagingGateway
{
	/// <summary>
	/// Description: low level protocol to send SMS using GSM serial modem
	/// Filename: PagingGateway\SerialConnection.cs
	/// </summary>
	public class SerialConnection : ILineInterface
	{

		enum State
		{
			Idle,
			ExecuteProtocol	//Execute chosen protocol statemachine until protocol statemachine returns Done
		};

		State state = State.Idle;
		SerialCommunication serialCommunication = new SerialCommunication();
		PagingServiceInfo pagingServiceInfo;

		IProtocolInterface protocol;
		ArrayList messageOutResultList;
		
		MessageOutInfo messageOut;

		ArrayList eventList;
		ArrayList traceLogList;

		DateTime lastSendTime = DateTime.Now;

		TimeSpan modemTimeout = new TimeSpan(0, 0, 10);
		TimeSpan dialTimeout = new TimeSpan(0, 0, 60);
		TimeSpan escapeTimeout = new TimeSpan(0, 0, 0, 0, 1500);

		ArrayList messageOutResponseList = new ArrayList();

		string connectionString = "";
		string modemReset = "";
		string modemInitialization = "";


		string statusText = "";		//current statustext of the connection

		//Constructor
		public SerialConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
		{
			this.pagingServiceInfo = connectionProperties.pagingServiceInfo;

			this.connectionString = connectionProperties.connectionString;
			this.modemReset = connectionProperties.modemReset;
			this.modemInitialization = connectionProperties.modemInitialization;

			this.protocol = protocol;
			protocol.Connection = this.serialCommunication;

		}


		//----------------------------------------------------------------
		// Start methods from the ILineInterface interface
		//----------------------------------------------------------------


		/// <summary>
		/// Closes the serial connection of this Serial Connection
		/// </summary>
		public void Close()
		{
			serialCommunication.ClosePort();
		}

		/// <summary>
		/// Sets the MessageOut variable
		/// </summary>
		public MessageOutInfo MessageOut {
			set {
				messageOut = value;
				protocol.MessageOut = messageOut;
			}
		}

		/// <summary>
		/// string describing the current state of the serialconnection
		/// </summary>
		public string StatusText {
			get {
				return statusText;
			}
		}


		/// <summary>
		/// State machine for the serial connection.
		/// </summary>
		/// <returns>Response</returns>
		public Protocol.Response StateMachine()
		{
			Protocol.Response returnValue = Protocol.Response.Busy;

			switch (state) {
			case State.Idle:
				//Idle and waiting for call

				serialCommunication.OpenPort(connectionString);

				// OpenPort reports failure through IsPortOpen, not an exception; the port is
				// opened on every call while Idle, so a failed attempt ends the call with Done
				// instead of retrying.
				if (serialCommunication.IsPortOpen) {
					//port is open, so we can continue with execute protocol statemachine
					state = State.ExecuteProtocol;

				} else {
					// AddMessageOutResult reads messageOut, so MessageOut must be set before the
					// first StateMachine call or this line throws on a null reference.
					AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("StatusText.Error"), serialCommunication.LastLogString));
					// The port is closed even though it did not open, so whatever OpenPort left
					// behind is released before Done is returned.
					serialCommunication.ClosePort();

					returnValue = Protocol.Response.Done;

					AddEventLog(serialCommunication.LastLogString, serialCommunication.LastLogString);
				}

				break;

			case State.ExecuteProtocol:
				//Execute the protocol statemachine until it returns Done

				if (serialCommunication.IsPortOpen) {

					// Responses other than GetNextBatchCall and Done leave returnValue at Busy, so
					// the caller keeps calling while the protocol is still working.
					switch (protocol.StateMachine()) {
					case Protocol.Response.GetNextBatchCall:
						// The finished message is dropped here; the caller is expected to set
						// MessageOut again before the next call, because a later port failure
						// would read messageOut.
						messageOut = null;
						returnValue = Protocol.Response.GetNextBatchCall;
						break;

					case Protocol.Response.Done:
						// The state stays ExecuteProtocol after Done, so a later call with a
						// closed port goes to the error branch rather than reopening the port.
						serialCommunication.ClosePort();
						returnValue = Protocol.Response.Done;
						break;
					}

				} else {
					// The port was lost during the protocol run; this is the same error path as a
					// failed open, so a send error is recorded for the current message.
					AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("StatusText.Error"), serialCommunication.LastLogString));
					serialCommunication.ClosePort();

					returnValue = Protocol.Response.Done;
					AddEventLog(serialCommunication.LastLogString, serialCommunication.LastLogString);
				}

				break;
			}

			CommunicationLine communicationLine;
			// The trace queue is drained on every call, whatever the outcome, so the traffic that
			// led to an error still reaches the trace log.
			while ((communicationLine = serialCommunication.GetCommunicationLine()) != null) {
				AddTraceLog(communicationLine);
			}

			return returnValue;
		}


		/// <summary>
		/// Gets and clears the result list with results of the MessageOut objects
		/// </summary>
		/// <returns> An ArrayList with MessageOutResultInfo</returns>
		public ArrayList GetMessageOutResultList(bool getDelayedResultList)
		{
			// Results from the protocol come first and this connection's own errors are appended
			// after them; null means neither had any.
			ArrayList messageOutResultList = null;

			messageOutResultList = protocol.GetMessageOutResultList(getDelayedResultList);

			if (this.messageOutResultList != null) {
				if (messageOutResultList == null) {
					messageOutResultList = new ArrayList();
				}

				messageOutResultList.AddRange(this.messageOutResultList);
				// Clearing after the copy means each result is handed out only once.
				this.messageOutResultList = null;
			}

			return messageOutResultList;
		}


		/// <summary>
		/// Add a messageout result to the result list. This result will be returned with GetMessageOutResultList
		/// </summary>
		/// <param name="statusCode">The result as a string constant</param>
		/// <param name="statusText">Additional status text</param>
		void AddMessageOutResult(string statusCode, string statusText)
		{
			// A line that lost its port between batch messages has no message to report.
			if (messageOut == null) {
				return;
			}
			MessageOutResultInfo messageOutResult = new MessageOutResultInfo();

			// A snapshot of the message fields is stored, so the result stays correct after
			// messageOut is set to null.
			messageOutResult.recordId = messageOut.recordId;
			messageOutResult.message = messageOut.message;
			messageOutResult.statusCode = statusCode;
			messageOutResult.statusText = statusText;
			messageOutResult.messageType = messageOut.messageType;

			if (this.messageOutResultList == null) {
				this.messageOutResultList = new ArrayList();
			}

			this.messageOutResultList.Add(messageOutResult);
		}

		/// <summary>
		/// Returns true if now - startTime > timeoutValue
		/// </summary>
		/// <param name="startTime">DateTime variable you need to save between calls, automatically updated when date changes</param>
		/// <param name="timoutValue">Timeout value to test against</param>
		/// <returns>true if now - startTime > timeoutvalue; otherwise false</returns>
		bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
		{
			bool returnValue = false;
			DateTime currentTime = DateTime.Now;

			// Example: with a 10 second timeout, 10.5 seconds after startTime returns true and
			// exactly 10 seconds returns false.
			if (currentTime.Subtract(startTime) > timoutValue) {
				returnValue = true;
			}
			// A clock set backwards would make the elapsed time negative and delay the timeout
			// until the old time came round again; resetting startTime starts the wait over.
			if (DateTime.Now.Subtract(startTime) < new TimeSpan(0,0,0)) {
				//when the system date is changed, then set the startTime back to the current datetime
				startTime = DateTime.Now;
			}

			return returnValue;
		}

		/// <summary>
		/// Gets the list with ProtocolEvent objects
		/// </summary>
		/// <returns>An ArrayList with the ProtocolEvent objects that were collected</returns>
		public ArrayList GetEventList()
		{
			// Protocol events come first and this connection's own events are appended; the local
			// list is cleared so each event is returned only once.
			ArrayList eventList = protocol.GetEventList();

			if (this.eventList != null) {

				if (eventList == null) {
					eventList = new ArrayList();
				}

				eventList.AddRange(this.eventList);
				this.eventList = null;
			}

			return eventList;
		}

		/// <summary>
		/// Adds an event to the eventList
		/// </summary>
		/// <param name="eventString">A string describing an event</param>
		void AddEventLog(string eventString, string eventTrace)
		{
			ProtocolEvent protocolEvent = new ProtocolEvent();

			protocolEvent.eventString = eventString;
			protocolEvent.eventTrace = eventTrace;

			if (eventList == null) {
				eventList = new ArrayList();
			}

			eventList.Add(protocolEvent);

		}

		/// <summary>
		/// Gathers the traceloginfo from serialconnection and returns in
		/// </summary>
		public ArrayList GetTraceLogList()
		{
			ArrayList traceLogList = null;

			if (this.traceLogList != null) {
				// Trace lines come only from this connection, so this check always passes once the
				// outer check does; null means nothing was traced since the last call.
				if (traceLogList == null) {
					traceLogList = new ArrayList();
				}

				traceLogList.AddRange(this.traceLogList);
				this.traceLogList = null;
			}

			return traceLogList;
		}

		/// <summary>
		/// Adds a line of trace information to the traceloglist
		/// </summary>
		void AddTraceLog(CommunicationLine communicationLine)
		{
			if (traceLogList == null) {
				traceLogList = new ArrayList();
			}

			traceLogList.Add(communicationLine);
		}


	}
}
