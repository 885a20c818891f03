/*
 * Runs one paging-gateway test command on its own polling thread and reports the outcome to the
 * host as hashtables. Run calls StateMachine every 250 ms until Stopping. In the Idle state the
 * command hashtable is turned into an outgoing message and a PagingServiceInfo, and at most one
 * connection line, SMTP protocol or WCTP protocol object is built. In the Busy state that object
 * is polled until it yields a result; AddTraceLog gathers its trace into commandResultLog and
 * SendCommandResult posts the reply before the thread stops. Failures in either state post a
 * failure reply and stop.
 */
using System;
using System.Collections;
using System.Threading;
using static PagingGateway.PluginData;
using Weldador;

namespace PagingGateway
{
	/// <summary>
	/// Paging service test thread.
	/// </summary>
	public class PagingGatewayTest : ThreadBase
	{
		/// <summary>
		/// Idle means nothing has been built yet; Busy means a line or protocol object exists and
		/// is polled on each pass.
		/// </summary>
		enum State
		{
			Idle,
			Busy,
		}

		/// <summary>
		/// Moves from Idle to Busy at most once and is never set back; each path that finishes the
		/// test calls Stop instead.
		/// </summary>
		private State state = State.Idle;
		/// <summary>
		/// Values are read through GetHashtableValue with a default for each key. The constructor
		/// replaces this empty table with the caller's one.
		/// </summary>
		private Hashtable testCommand = new Hashtable();
		/// <summary>
		/// Set for the TAP, UCP, SNPP and ModemCommand protocols. It is nulled after its result is
		/// reported, and Run closes it if it is still set when the loop ends.
		/// </summary>
		private ILineInterface connectionLine = null;
		/// <summary>
		/// Set only for the SMTP protocol; it is cleared once its result has been reported.
		/// </summary>
		private SmtpProtocol smtpProtocol = null;
		/// <summary>
		/// Set only for the WCTP protocol; it is cleared once its result has been reported.
		/// </summary>
		private WctpProtocol wctpProtocol = null;
		/// <summary>
		/// Grows across AddTraceLog calls, with entries joined by CRLF, and is sent as
		/// CommandResultLog by SendCommandResult.
		/// </summary>
		private string commandResultLog = "";
		/// <summary>
		/// Holds the last status posted to the host, so a StatusUpdate packet goes out only when
		/// the line's status text changes.
		/// </summary>
		private string lastStatusText = "";

		/// <summary>
		/// Constructor.
		/// </summary>
		public PagingGatewayTest(Hashtable testCommand):base("", "")
		{
			this.testCommand = testCommand;
		}

		/// <summary>
		/// Thread loop.
		/// </summary>
		public void Run()
		{
			Start();

			while(!Stopping)
			{
				try
				{
					// An exception escaping a pass is logged as an event error and polling goes
					// on; the thread does not end here.
					StateMachine();
				}
				catch(Exception x)
				{
					PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
				}
				if(!Stopping)
				{
					// The 250 ms pause is skipped once stopping, so the loop ends right after
					// Stop.
					Thread.Sleep(250);
				}
			}

			try
			{
				// Closes a line that was still open when the loop ended, for example after a stop
				// while Busy.
				if(connectionLine != null)
				{
					connectionLine.Close();
				}
			}
			catch(Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
			SetStopped();
		}

		/// <summary>
		/// The state machine of the thread.
		/// </summary>
		private void StateMachine()
		{
			// Filled only on the unknown-command and exception paths; a success reply is built in
			// SendCommandResult.
			Hashtable results = new Hashtable();
			string connectionString = "";
			string modemReset = "";
			string modemInitialization = "";
			string trace = "";
			// Supplies the default modem reset and initialization strings when the command omits
			// them.
			GatewayInfo gatewayInfo = new GatewayInfo();

			try
			{
				switch(state)
				{
					case State.Idle:
						// Only a GatewayTestCommand with the subcommand TestModemConnection or
						// TestInternetConnection builds anything. Any other command leaves the
						// state Idle and gets the "Unknown command" reply below.
						if(GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand")
						{
							if(GetHashtableValue(testCommand, "GatewayTestCommand", "") == "TestModemConnection" ||
								GetHashtableValue(testCommand, "GatewayTestCommand", "") == "TestInternetConnection")
							{
								connectionString = GetHashtableValue(testCommand, "ConnectionString", "");
								modemReset = GetHashtableValue(testCommand, "ModemReset", gatewayInfo.modemReset);
								modemInitialization = GetHashtableValue(testCommand, "ModemInitialization", gatewayInfo.modemInitialization);

								PluginThread.MessageOutInfo messageOut = new PluginThread.MessageOutInfo();
								messageOut.to = GetHashtableValue(testCommand, "Number", "");
								messageOut.message = GetHashtableValue(testCommand, "MessageText", "");

								PagingServiceInfo pagingServiceInfo = new PagingServiceInfo();
								// Protocol is read as a long (default 0) and converted to the
								// enum. A value that matches no case in the switch below builds
								// nothing, so the command is then reported as unknown.
								pagingServiceInfo.protocol = (PagingProtocol)Enum.ToObject(typeof(PagingProtocol), GetHashtableValue(testCommand, "Protocol", 0L));
								pagingServiceInfo.accessNumber = GetHashtableValue(testCommand, "AccessNumber", "");
								// Numeric settings are fetched as long and cast to int; the
								// defaults are port 25, message length 160 and character set 1.
								pagingServiceInfo.accessNumberPort = (int)GetHashtableValue(testCommand, "AccessNumberPort", 25L);
								pagingServiceInfo.modemInitialization = GetHashtableValue(testCommand, "ModemExtraInitialization", pagingServiceInfo.modemInitialization);
								pagingServiceInfo.userId = GetHashtableValue(testCommand, "UserId", "");
								pagingServiceInfo.password = GetHashtableValue(testCommand, "Password", "");
								pagingServiceInfo.characterset = (PagingCharset)Enum.ToObject(typeof(PagingCharset), GetHashtableValue(testCommand, "CharacterSet", 1L));
								pagingServiceInfo.messageLength = (int)GetHashtableValue(testCommand, "MessageLength", 160L);
								pagingServiceInfo.numberTemplate = GetHashtableValue(testCommand, "NumberTemplate", "");
								// Only the exact string "1" turns SSL or StartTLS on; any other
								// value turns it off.
								pagingServiceInfo.smtpClientSsl = GetHashtableValue(testCommand, "SMTPSSL", "0") == "1";
								pagingServiceInfo.smtpClientStartTls = GetHashtableValue(testCommand, "SMTPStartTLS", "0") == "1";
								pagingServiceInfo.dateFormat = GetHashtableValue(testCommand, "DateFormat", "");
								pagingServiceInfo.timeFormat = GetHashtableValue(testCommand, "TimeFormat", "");
								// Each template overwrites the PagingServiceInfo default only when
								// its key is present, so an absent key keeps the default while a
								// present empty value clears it.
								if(testCommand.Contains("SMTPFromAddressTemplate"))
								{
									pagingServiceInfo.smtpFromAddressTemplate = GetHashtableValue(testCommand, "SMTPFromAddressTemplate", "");
								}
								if(testCommand.Contains("SMTPFromNameTemplate"))
								{
									pagingServiceInfo.smtpFromNameTemplate = GetHashtableValue(testCommand, "SMTPFromNameTemplate", "");
								}
								if(testCommand.Contains("SMTPSubjectTemplate"))
								{
									pagingServiceInfo.smtpSubjectTemplate = GetHashtableValue(testCommand, "SMTPSubjectTemplate", "");
								}
								if(testCommand.Contains("SMTPMessageTemplate"))
								{
									pagingServiceInfo.smtpMessageTemplate = GetHashtableValue(testCommand, "SMTPMessageTemplate", "");
								}
								pagingServiceInfo.securityCode = GetHashtableValue(testCommand, "WCTPSecurityCode", "");
								if(testCommand.Contains("WCTPDTD"))
								{
									pagingServiceInfo.wctpDtd = GetHashtableValue(testCommand, "WCTPDTD", "");
								}
								// The raw number read above is rewritten through the number
								// template before any line uses messageOut.
								messageOut.to = PluginThread.GetToAddressFromTemplate(pagingServiceInfo.numberTemplate, messageOut.to);

								ConnectionProperties connectionProperties;
								// TAP and UCP can run over a modem, a serial port or IP; only the
								// modem variants get the reset and initialization strings. SNPP
								// runs only over IP, and ModemCommand uses a serial connection.
								// SMTP and WCTP build their protocol object directly, with no
								// connection properties or connection string.
								switch(pagingServiceInfo.protocol)
								{
									case PagingProtocol.TAPOverModem:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionProperties.modemReset = modemReset;
										connectionProperties.modemInitialization = modemInitialization;
										connectionLine = new ModemConnection(connectionProperties, new TapProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.TAPOverSerial:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new SerialConnection(connectionProperties, new TapProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.TAPOverInternet:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new IpConnection(connectionProperties, new TapProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.UCPOverModem:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionProperties.modemReset = modemReset;
										connectionProperties.modemInitialization = modemInitialization;
										connectionLine = new ModemConnection(connectionProperties, new UcpProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.UCPOverSerial:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new SerialConnection(connectionProperties, new UcpProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.UCPOverInternet:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new IpConnection(connectionProperties, new UcpProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.SNPPOverInternet:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new IpConnection(connectionProperties, new SnppProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
									case PagingProtocol.WCTPOverInternet:
										wctpProtocol = new WctpProtocol();
										wctpProtocol.MessageOutService = pagingServiceInfo;
										wctpProtocol.MessageOut = messageOut;
										break;
									case PagingProtocol.SMTPOverInternet:
										smtpProtocol = new SmtpProtocol();
										smtpProtocol.MessageOutService = pagingServiceInfo;
										smtpProtocol.MessageOut = messageOut;
										break;
									case PagingProtocol.ModemCommand:
										connectionProperties = new ConnectionProperties();
										connectionProperties.pagingServiceInfo = pagingServiceInfo;
										connectionProperties.connectionString = connectionString;
										connectionLine = new SerialConnection(connectionProperties, new ModemCommandProtocol(pagingServiceInfo));
										connectionLine.MessageOut = messageOut;
										break;
								}

								// Goes Busy only when the switch built something.
								if(connectionLine != null || smtpProtocol != null || wctpProtocol != null)
								{
									state = State.Busy;
								}
							}
						}
						if(state == State.Idle)
						{
							results.Add("Command", GetHashtableValue(testCommand, "Command", ""));
							results.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
							results.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
							results.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
							results.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
							results.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
							// "1" marks failure here; SendCommandResult uses "0" for success.
							results.Add("CommandResult", "1");
							results.Add("CommandResultText", "Unknown command");
							results.Add("CommandResultLog", "");
							PostMessageToHost(results);
							// Stop ends the Run loop after this pass, so an unknown command gets
							// exactly one reply.
							Stop();
						}
						break;
					case State.Busy:
						if(connectionLine != null)
						{
							// The status is checked before the line is stepped, so a change made
							// by this pass's step is posted on the next pass.
							if(connectionLine.StatusText != lastStatusText)
							{
								Hashtable statusUpdate = new Hashtable();
								statusUpdate.Add("PacketName", "StatusUpdate");
								statusUpdate.Add("Status", connectionLine.StatusText);
								PostMessageToHost(statusUpdate);
								lastStatusText = connectionLine.StatusText;
							}
							// Each Busy pass advances the line by one step. When it reports Done,
							// the trace is gathered before the results are read and the line is
							// closed.
							if(connectionLine.StateMachine() == Protocol.Response.Done)
							{
								AddTraceLog();
								ArrayList result = connectionLine.GetMessageOutResultList(true);
								if(result == null || result.Count == 0)
								{
									// An empty or missing result list becomes an exception, which
									// the catch below reports as "Paging Service test failed".
									throw new Exception("The line reported no message result.");
								}
								if(result != null)
								{
									foreach(PluginThread.MessageOutResultInfo messageOutResult in result)
									{
										SendCommandResult(messageOutResult);
										Stop();
									}
								}
								// Nulling the line after closing it keeps Run's cleanup from
								// closing it a second time.
								connectionLine.Close();
								connectionLine = null;
							}
						}
						else if(smtpProtocol != null)
						{
							// SMTP and WCTP are not stepped here; each pass only checks whether
							// MessageOutResult has been set, and the reply is sent once it is
							// non-null.
							if(smtpProtocol.MessageOutResult != null)
							{
								AddTraceLog();
								SendCommandResult(smtpProtocol.MessageOutResult);
								Stop();
								smtpProtocol = null;
							}
						}
						else if(wctpProtocol != null)
						{
							if(wctpProtocol.MessageOutResult != null)
							{
								AddTraceLog();
								SendCommandResult(wctpProtocol.MessageOutResult);
								Stop();
								wctpProtocol = null;
							}
						}
						break;
				}
			}
			catch(Exception x)
			{
				// The failure reply puts the exception message in CommandResultLog, after the
				// trace prefix and a CRLF, rather than the commandResultLog gathered so far.
				results.Add("Command", GetHashtableValue(testCommand, "Command", ""));
				results.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
				results.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
				results.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
				results.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
				results.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
				results.Add("CommandResult", "1");
				results.Add("CommandResultText", "Paging Service test failed");
				results.Add("CommandResultLog", trace + "\r\n" + x.Message);
				PostMessageToHost(results);
				Stop();
			}
		}

		/// <summary>
		/// Add the trace log to the command result log.
		/// </summary>
		private void AddTraceLog()
		{
			// Takes the trace from whichever object is set, in the same order as the Busy branch.
			// It must run before that object is nulled.
			ArrayList communicationLines = null;
			string logPrefix = "";

			if(connectionLine != null)
			{
				communicationLines = (ArrayList)connectionLine.GetTraceLogList();
			}
			else if(smtpProtocol != null)
			{
				communicationLines = (ArrayList)smtpProtocol.GetTraceLogList();
			}
			else if(wctpProtocol != null)
			{
				communicationLines = (ArrayList)wctpProtocol.GetTraceLogList();
			}
			if(communicationLines != null)
			{
				foreach(CommunicationLine communicationLine in communicationLines)
				{
					switch(communicationLine.communicationType)
					{
						case CommunicationType.Send:
							logPrefix = "> ";
							break;
						case CommunicationType.Receive:
							logPrefix = "< ";
							break;
						default:
							logPrefix = "- ";
							break;
					}
					// Normalizing CRLF first stops a pair from splitting into an extra empty
					// entry: "A\r\nB" becomes "A\nB" and splits to ["A","B"], whereas splitting
					// the raw text would give ["A","","B"]. A lone CR or LF still splits.
					communicationLine.communicationLog = communicationLine.communicationLog.Replace("\r\n", "\n");
					string[] communicationLogLines = communicationLine.communicationLog.Split(new char[] {'\n', '\r'});
					foreach(string communicationLogLine in communicationLogLines)
					{
						// A separator is added only between entries, so the log never starts with
						// a CRLF.
						if(commandResultLog != "")
						{
							commandResultLog += "\r\n";
						}
						// Every split line keeps its entry's prefix; a sent entry "X\nY" adds ">
						// X" and "> Y".
						commandResultLog += logPrefix + communicationLogLine;
					}
				}
			}
		}

		/// <summary>
		/// Send the result of the paging service test back to the host
		/// application.
		/// </summary>
		private void SendCommandResult(PluginThread.MessageOutResultInfo messageOutResult)
		{
			Hashtable results = new Hashtable();
			results.Add("Command", GetHashtableValue(testCommand, "Command", ""));
			results.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
			results.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
			results.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
			results.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
			results.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
			// Only the exact status code string "200" counts as success. Any other code is a
			// failure whose text adds the service's status text after a blank line.
			if(messageOutResult.statusCode == "200")
			{
				results.Add("CommandResult", "0");
				results.Add("CommandResultText", "The message is accepted by the paging service.");
				results.Add("CommandResultLog", commandResultLog);
			}
			else
			{
				results.Add("CommandResult", "1");
				results.Add("CommandResultText", "The message could not be sent to the paging service.\r\n\r\n" + messageOutResult.statusText);
				results.Add("CommandResultLog", commandResultLog);
			}
			// Both outcomes carry the same commandResultLog; the caller calls Stop after this.
			PostMessageToHost(results);
		}
	}
}
