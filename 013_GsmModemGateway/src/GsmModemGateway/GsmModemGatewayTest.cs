/*
 * Runs one gateway test command on a worker thread: searching every serial port for a GSM modem,
 * testing one modem, turning off the SIM PIN lock, or storing a phone number on the SIM. The
 * constructor keeps the command table. Run then calls StateMachine every 10 ms. On its first call
 * StateMachine picks the job from the "GatewayTestCommand" entry and calls a setup method, which
 * builds the ModemPortInfo list and sets testStarted. Later calls drive the matching polling
 * method (TestGsmModem, RemovePinCode or WritePhoneNumberToSIM, each with no arguments), which
 * moves each unfinished port on by at most one ModemState step per call: it sends an AT command or
 * reads one reply line. Once the polling method returns "DONE" or "ERROR", StateMachine posts a
 * result table to the command source and stops the thread.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Collections;

using System.Data.OleDb;

using Weldador;

namespace GsmModemGateway
{
	/// <summary>
	/// Builds on ThreadBase, which supplies Start, Stop, Stopping, SetStopped, PostMessageToHost,
	/// PostEventLog, GetHashtableValue and IsTimeout. One instance serves the single command given
	/// to its constructor and stops itself once that command has produced a result.
	/// </summary>
	public class GsmModemGatewayTest : Weldador.ThreadBase
	{
		#region constructor/destructor

		/// <summary>
		/// The step a port has reached. Each polling method dispatches on it in one if-else chain,
		/// so a call handles exactly one step per port. A step usually sends the next AT command
		/// and moves to the state that waits for that command's reply. Done and Error close the
		/// port and turn the progress into "DONE" or "ERROR".
		/// </summary>
		private enum ModemState
		{
			Idle,
			ModemLogon,
			Started,
			/// <summary>
			/// Waits for the reply to AT&amp;F. When baud rates are being cycled, a silent second
			/// here moves the port on to the next entry of baudrateList.
			/// </summary>
			CheckBaudrate,
			/// <summary>
			/// Used by the PIN removal and phone number flows instead of CheckBaudrate and EchoOff.
			/// Those flows send AT&amp;FE0, which resets the modem and turns echo off in one
			/// command.
			/// </summary>
			Reset,
			EchoOff,
			CheckSMSMode,
			RequestPincode,
			SendPincode,
			PincodeHandled,
			/// <summary>
			/// A fixed pause after the modem has accepted the PIN, timed from pinWaitingStart,
			/// before the flow sends its next command.
			/// </summary>
			PinWaiting,
			RequestSmsc,
			SetOperatorType,
			RequestOperator,
			SetOperatorNameType,
			RequestOperatorName,
			RequestGsmNumber,
			RequestManufacturer,
			RequestModel,
			RequestRevision,
			SetPduMode,
			ReceiveSmsRequest,
			RemovePincode,
			/// <summary>
			/// Used only by RemovePinCode(), to read whether the SIM lock is on before trying to
			/// turn it off.
			/// </summary>
			PincodeCheck,
			/// <summary>
			/// SetPhonebookOwnNumber and WritePhoneNumber are reached only from
			/// WritePhoneNumberToSIM().
			/// </summary>
			SetPhonebookOwnNumber,
			WritePhoneNumber,
			Error,
			Done,
		}

		/// <summary>
		/// Picks the polling method for every call after the first. TestGsmModem is the first
		/// member and therefore the default value zero. The search and single-modem test jobs never
		/// assign testMode, so they fall through to StateMachine's last branch.
		/// </summary>
		private enum TestMode
		{
			TestGsmModem,
			RemovePinCode,
			WritePhoneNumberToSim,
		}

		/// <summary>
		/// Stored in gsmModemTestResult just before a probe is sent, naming what would be missing
		/// if that probe were never answered. For example, SimcardNotFound is stored as AT+CPIN?
		/// goes out. Success is stored when a port reaches Done.
		/// </summary>
		public enum GsmModemTestResult
		{
			PortNotFound,
			ModemNotFound,
			GsmModemNotFound,
			SimcardNotFound,
			PincodeRequired,
			GsmNetworkNotFound,
			Success,
		}

		/// <summary>
		/// Set by the RemovePINCode and WritePhoneNumberToSIM dispatch branches right after their
		/// setup call. It is read from the next StateMachine call onward.
		/// </summary>
		private TestMode testMode;
		
		/// <summary>
		/// Progress record for one serial port, changed in place by the polling methods.
		/// SearchGsmModem creates one per port name; the other setup methods create exactly one.
		/// </summary>
		private class ModemPortInfo
		{
			public ModemState modemState;
			/// <summary>
			/// Index into baudrateList. It starts at 0 and is advanced only in CheckBaudrate while
			/// rates are cycled. Progress text reads it even when the port string carries its own
			/// settings, and then shows entry 0.
			/// </summary>
			public int baudrateIndex;
			public int portNameIndex;
			/// <summary>
			/// Set only by SearchGsmModem. It makes the PIN status step jump straight to Done, so a
			/// search stops once the SIM state is known and skips the SMS and network queries.
			/// </summary>
			public bool searchMode;
			public bool gsmModemErrorDetected;
			public string modemPort = "";
			/// <summary>
			/// PIN sent with AT+CPIN when the SIM asks for one. Log lines show it as "****".
			/// </summary>
			public string pinCode = "";
			public ModemCommunication modemCommunication = new ModemCommunication();
			/// <summary>
			/// Reset by each step that sends something. The timeout check at the end of every
			/// polling pass measures against it.
			/// </summary>
			public DateTime lastSendTime = DateTime.Now;
			public PluginData.ModemInfo modemInfo = new PluginData.ModemInfo();
			/// <summary>
			/// Per-port transcript returned to the host as CommandResultLog. "&gt; " marks sent
			/// text, "&lt; " received lines and "- " local events, with CR and LF written as
			/// escaped text.
			/// </summary>
			public string logString = "";
			/// <summary>
			/// True when the port name has no ':'. The code then appends baudrateList entries to
			/// it, tries rate after rate, and uses the shorter 5 s send timeout.
			/// </summary>
			public bool checkAllBaudrates = true;
			/// <summary>
			/// Readable outcome set by a failing or special step. In the PIN removal and phone
			/// number modes, StateMachine uses it as CommandResultText when it is not empty.
			/// </summary>
			public string resultString = "";
			public DateTime pinWaitingStart = DateTime.Now;
			/// <summary>
			/// Raw logon string from the command; an empty string means no logon dialogue.
			/// </summary>
			public string modemLogon = "";
			/// <summary>
			/// Maps each expected trigger text to the reply to send. Keys are removed as their
			/// trigger is seen, and an empty table ends the logon.
			/// </summary>
			public Hashtable modemLogonParameters = new Hashtable();
			/// <summary>
			/// Per-port progress. It holds descriptive text while running and "DONE" or "ERROR"
			/// once finished. TestGsmModem() skips ports holding either final value and builds its
			/// return value from them.
			/// </summary>
			public string result = "";
			/// <summary>
			/// Number written by AT+CPBW, trimmed by the setup method.
			/// </summary>
			public string phoneNumber = "";
		}

		#endregion

		#region Fields

		/// <summary>
		/// False until a setup method runs. StateMachine uses it to choose between dispatching the
		/// command and polling the running job.
		/// </summary>
		private bool testStarted = false;
		/// <summary>
		/// One value shared by all ports. During a search it holds whatever the last processed port
		/// step stored.
		/// </summary>
		public GsmModemTestResult gsmModemTestResult;
		/// <summary>
		/// Progress table with "PacketName" set to "StatusUpdate". It is rebuilt each time a new
		/// status text is needed and posted to the host.
		/// </summary>
		private Hashtable statusUpdateMessage;
		/// <summary>
		/// Reported as ResultPincodeDisabled. It is reset by the PIN removal setup and set when
		/// that flow reaches Done, including when the lock was already off.
		/// </summary>
		private bool resultPincodeDisabled = false;

		#endregion

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Command table given to the constructor. The code reads Command, CommandSource,
		/// GatewayTestCommand, PluginName, PluginType, InfoDatabaseName, ConnectionString,
		/// ModemLogon, PINCode and PhoneNumber from it.
		/// </summary>
		Hashtable testCommand = new Hashtable();
		/// <summary>
		/// When empty, the operator lookup in the info database is skipped.
		/// </summary>
		string infoDatabaseName = "";

		/// <summary>
		/// Serial settings appended after ':' to a bare port name, tried in index order. The list
		/// has 13 entries. The first two are identical, so 115200 gets two one-second attempts
		/// before 9600 is tried. Each entry is passed to OpenPort exactly as written.
		/// </summary>
		string[] baudrateList = new string[]
			{
				"115200,n,8,1",
				"115200,n,8,1",
				"9600,n,8,1",
				"19200,n,8,1",
				"38400,n,8,1",
				"57600,n,8,1",
				"230400,n,8,1",
				"460800,n,8,1",
				"28800,n,8,1",
				"14400,n,8,1",
				"2400,n,8,1",
				"115200,n,8,1,n",
				"9600,n,8,1,n",
			};

		/// <summary>
		/// Length of the pause after the PIN is accepted (15 s).
		/// </summary>
		TimeSpan pinWaitingTimeout = new TimeSpan(0,0,15);
		/// <summary>
		/// Send timeout for ports whose baud rates are cycled (5 s). Because CheckBaudrate reopens
		/// the port and resets lastSendTime every second while cycling, this timeout does not fire
		/// during the cycle itself.
		/// </summary>
		TimeSpan sendTimeoutMultiBaudrate = new TimeSpan(0,0,5);
		/// <summary>
		/// Send timeout (15 s) for ports opened with fixed settings. The same span is used by the
		/// PIN removal and phone number flows and by CheckBaudrate's single-rate case.
		/// </summary>
		TimeSpan sendTimeoutSingleBaudrate = new TimeSpan(0,0,15);
		/// <summary>
		/// Time allowed for an answer to AT&amp;F at one baud rate before the next rate is tried.
		/// </summary>
		TimeSpan baudrateTimeout = new TimeSpan(0,0,1);

		/// <summary>
		/// Starts empty, so the finalizer loop does nothing when no command was ever started.
		/// </summary>
		ModemPortInfo[] modemPortInfoList = new ModemPortInfo[0];
				
		/// <summary>
		/// Read once when the instance is created, so a port that appears later is not searched.
		/// </summary>
		string[] portNameList = Weldador.SerialPort.SerialPort.GetPortNames();

		/// <summary>
		/// Number read back with AT+CNUM after writing; empty until a +CNUM line is parsed.
		/// </summary>
		string resultPhoneNumber = "";

		public GsmModemGatewayTest(Hashtable testCommand)
			: base("","")
		{
			this.testCommand = testCommand;
		}

		/// <summary>
		/// Finalizer that closes any port a step left open, for example when the thread stopped
		/// before a port reached Done or Error.
		/// </summary>
		~GsmModemGatewayTest()
		{
			// Close the output modem, if it is open
			foreach(ModemPortInfo modemPortInfo in modemPortInfoList)
			{
				if(modemPortInfo.modemCommunication.IsPortOpen)
					modemPortInfo.modemCommunication.ClosePort();
			}
		}

		#region Control methods

		/// <summary>
		/// Blocks the calling thread until Stop is requested. An exception from StateMachine is
		/// logged and the loop keeps polling, so one failing call does not end the job. The 10 ms
		/// sleep sets the polling rate and so the resolution of every timeout below.
		/// </summary>
		public void Run()
		{
			this.Start();

			// Main worker loop
			while(!this.Stopping)
			{
				// Execute state machine
				try
				{
					StateMachine();
				}
				catch(Exception exp)
				{
					this.PostEventLog(DateTime.Now, EventError, exp.Message, exp.ToString());
				}

				// Sleep for a short while
				Thread.Sleep(10);
			}

			// Reached only after the loop ends, which happens once a result has been posted and
			// Stop called.
			this.SetStopped();
		}

		/// <summary>
		/// Called repeatedly by Run. resultMessage, resultText, commandResultLog and modemInfoList
		/// are fresh locals on each call, so a result table is assembled and posted within a single
		/// call.
		/// </summary>
		private void StateMachine()
		{
			Hashtable resultMessage = new Hashtable();
			string resultText = "";
			string commandResultLog = "";

			string modemLogon = "";

			ArrayList modemInfoList = new ArrayList();

			try
			{
				// First call: choose and start the job. Each setup method sets testStarted, so a
				// command that matches no branch is still unstarted afterwards.
				if(!testStarted)
				{
					// Read before dispatch because only the test branch uses it, after the job has
					// finished.
					infoDatabaseName = GetHashtableValue(testCommand, "InfoDatabaseName", "");

					if(GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand")
					{
						if(GetHashtableValue(testCommand, "GatewayTestCommand", "") == "SearchGsmModem")
						{
							// A search needs at least one port name. With none, a failure result
							// is posted at once.
							if(portNameList.Length > 0)
							{
								SearchGsmModem();
							}
							else
							{
								resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
								resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
								// Destination is filled from CommandSource, so the reply goes back
								// to whoever sent the command.
								resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
								resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
								resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
								resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

								// "0" means success and "1" failure in every result table built
								// here.
								resultMessage.Add("CommandResult", "1");
								resultMessage.Add("CommandResultText", "No COM ports found");
								resultMessage.Add("CommandResultLog", "No COM ports found");

								//Post result to host
								this.PostMessageToHost(resultMessage);
								// Requests the end of Run's loop; nothing is polled after this.
								this.Stop();
							}
						}
						else if(GetHashtableValue(testCommand, "GatewayTestCommand", "") == "TestGsmModem")
						{
							// A bare name such as "COM4" makes the test cycle through
							// baudrateList. A string with ':' such as "COM4:9600,n,8,1" is opened
							// as given.
							string modemPort = GetHashtableValue(testCommand, "ConnectionString", "");
							modemLogon = GetHashtableValue(testCommand, "ModemLogon", "");
							string pinCode = GetHashtableValue(testCommand, "PINCode", "");

							TestGsmModem(modemPort, pinCode, modemLogon);
						}
						else if(GetHashtableValue(testCommand, "GatewayTestCommand", "") == "RemovePINCode")
						{
							string modemPort = GetHashtableValue(testCommand, "ConnectionString", "");
							modemLogon = GetHashtableValue(testCommand, "ModemLogon", "");
							string pinCode = GetHashtableValue(testCommand, "PINCode", "");

							RemovePinCode(modemPort, pinCode, modemLogon);

							testMode = TestMode.RemovePinCode;
						}
						else if(GetHashtableValue(testCommand, "GatewayTestCommand", "") == "WritePhoneNumberToSIM")
						{
							string modemPort = GetHashtableValue(testCommand, "ConnectionString", "");
							modemLogon = GetHashtableValue(testCommand, "ModemLogon", "");

							// The phone number comes from the command table; the PIN is read
							// inside the setup method.
							WritePhoneNumberToSIM(modemPort, GetHashtableValue(testCommand, "PhoneNumber", ""), modemLogon);

							testMode = TestMode.WritePhoneNumberToSim;
						}
					}

					// Reached when Command or GatewayTestCommand matched none of the branches
					// above, so testStarted is still false.
					if(!testStarted)
					{
						resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
						resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
						resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
						resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

						resultMessage.Add("CommandResult", "1");
						resultMessage.Add("CommandResultText", "Unknown command");
						resultMessage.Add("CommandResultLog", "Unknown command");

						//Post result to host
						this.PostMessageToHost(resultMessage);
						this.Stop();
					}
				}
				else if(testMode == TestMode.RemovePinCode)
				{
					// Returns progress text or "" while running. Only "DONE" or "ERROR" ends the
					// job; anything else waits for the next call.
					string progress = RemovePinCode();

					if(progress == "DONE" || progress == "ERROR")
					{
						// A specific text left by a step, such as "The PIN code was already
						// disabled", wins over the generic text.
						if(modemPortInfoList[0].resultString == "")
							modemPortInfoList[0].resultString = (progress == "DONE" ? "PIN code removed from SIM card" : "PIN code could not be removed");

						resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
						resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
						resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
						resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

						resultMessage.Add("CommandResult", (progress == "DONE" ? "0" : "1"));
						resultMessage.Add("CommandResultText", modemPortInfoList[0].resultString);
						resultMessage.Add("CommandResultLog", modemPortInfoList[0].logString);

						// "1" only when the flow reached Done.
						resultMessage.Add("ResultPincodeDisabled", (resultPincodeDisabled ? "1" : "0"));

						//Post result to host
						this.PostMessageToHost(resultMessage);
						this.Stop();
					}
				}
				else if(testMode == TestMode.WritePhoneNumberToSim)
				{
					// Same completion rule as the PIN branch: intermediate text keeps polling.
					string progress = WritePhoneNumberToSIM();

					if(progress == "DONE" || progress == "ERROR")
					{
						if(modemPortInfoList[0].resultString == "")
							modemPortInfoList[0].resultString = (progress == "DONE" ? "GSM number stored on SIM card" : "Could not write GSM number to SIM card");

						resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
						resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
						resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
						resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
						resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

						resultMessage.Add("CommandResult", (progress == "DONE" ? "0" : "1"));
						resultMessage.Add("CommandResultText", modemPortInfoList[0].resultString);
						resultMessage.Add("CommandResultLog", modemPortInfoList[0].logString);

						// Empty when no +CNUM reply was parsed after the write.
						resultMessage.Add("ResultPhoneNumber", resultPhoneNumber);

						//Post result to host
						this.PostMessageToHost(resultMessage);
						this.Stop();
					}
				}
				else
				{
					// Returns "DONE" or "ERROR" for a single port, or "" or "DONE" for a search.
					// The switch acts only on the two final values, so any other text keeps the
					// job running.
					string progress = TestGsmModem();
					switch(progress)
					{
						case "DONE":
						case "ERROR":
						{
							// Chosen by the number of port names, not by the list size. In
							// single-modem test mode the list holds one entry, so both branches
							// read the same data.
							if(portNameList.Length > 1)
							{
								foreach(ModemPortInfo modemPortInfo in modemPortInfoList)
								{
									// Separator line between the logs of consecutive ports.
									if(commandResultLog != "")
										commandResultLog += "----------------------------\r\n";
									commandResultLog += modemPortInfo.logString;

									// operatorCode comes from the numeric AT+COPS? reply. A port
									// without one, or a missing database name, skips the lookup.
									if(modemPortInfo.modemInfo.operatorCode != "" && infoDatabaseName != "")
									{
										try
										{
											// The database is opened again for each port that has
											// an operator code.
											InfoDatabase infoDatabase = new InfoDatabase(infoDatabaseName);
											InfoDatabase.GSMNetworkRecord record = infoDatabase.GetGSMNetworkRecord(modemPortInfo.modemInfo.operatorCode);
											if(record != null)
											{
												// Select operatorname from InfoDatabase if no was received from modem
												if(modemPortInfo.modemInfo.operatorName == "")
													modemPortInfo.modemInfo.operatorName = record.operatorName;

												// Country and SMSC number from the database are
												// stored in their own fields next to the smscNumber
												// the modem reported.
												modemPortInfo.modemInfo.operatorCountry = record.country;
												modemPortInfo.modemInfo.operatorSmscNumber = record.smsC;
											}
										}
										catch
										{
											// Vulnerable for corrupt database ...
											//   Just continue as though no record exists, because this is
											//   an optional (nice to have) function that does not affect the
											//   functionality of the whole modem testing procedure.
										}
									}

									if(modemPortInfo.gsmModemErrorDetected)
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.title + " (errors detected)";
	
									// Entries are added in port order and serialized together
									// below.
									modemInfoList.Add(modemPortInfo.modemInfo);
								}
							}
							else
							{
								// Single-port path: the same enrichment as the loop above, applied
								// to entry 0.
								commandResultLog += modemPortInfoList[0].logString;

								if(modemPortInfoList[0].modemInfo.operatorCode != "" && infoDatabaseName != "")
								{
									try
									{
										InfoDatabase infoDatabase = new InfoDatabase(infoDatabaseName);
										InfoDatabase.GSMNetworkRecord record = infoDatabase.GetGSMNetworkRecord(modemPortInfoList[0].modemInfo.operatorCode);
										if(record != null)
										{
											// Select operatorname from InfoDatabase if no was received from modem
											if(modemPortInfoList[0].modemInfo.operatorName == "")
												modemPortInfoList[0].modemInfo.operatorName = record.operatorName;

											modemPortInfoList[0].modemInfo.operatorCountry = record.country;
											modemPortInfoList[0].modemInfo.operatorSmscNumber = record.smsC;
										}
									}
									catch
									{
										// Vulnerable for corrupt database ...
										//   Just continue as though no record exists, because this is
										//   an optional (nice to have) function that does not affect the
										//   functionality of the whole modem testing procedure.
									}
								}

								if(modemPortInfoList[0].gsmModemErrorDetected)
									modemPortInfoList[0].modemInfo.title = modemPortInfoList[0].modemInfo.title + " (errors detected)";

								modemInfoList.Add(modemPortInfoList[0].modemInfo);
							}

							// resultText is still empty here, so the text depends only on
							// progress.
							if(resultText == "")
								resultText = (progress == "DONE" ? "GSM modem test OK" : "GSM modem test failed");

							resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
							resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
							resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
							resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
							resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
							resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

							resultMessage.Add("CommandResult", (progress == "DONE" ? "0" : "1"));
							resultMessage.Add("CommandResultText", resultText);
							resultMessage.Add("CommandResultLog", commandResultLog);
							// All collected ModemInfo objects go to the host as one XML string.
							resultMessage.Add("ModemInfoList", PluginData.GetModemInfoXmlString(modemInfoList));

							//Post result to host
							this.PostMessageToHost(resultMessage);
							this.Stop();
							break;
						}
					}
				}
			}
			catch(Exception exp)
			{
				// Any exception in this call produces a failure result. commandResultLog holds
				// whatever was gathered before the throw, followed by the exception message.
				resultMessage.Add("Command", GetHashtableValue(testCommand, "Command", ""));
				resultMessage.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
				resultMessage.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
				resultMessage.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
				resultMessage.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
				resultMessage.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

				resultMessage.Add("CommandResult", "1");
				resultMessage.Add("CommandResultText", "GSM modem test failed");
				resultMessage.Add("CommandResultLog", commandResultLog + "\r\n" + exp.Message);

				//Post result to host
				this.PostMessageToHost(resultMessage);
				this.Stop();
			}
		}

		Hashtable GetModemLogonParameters(string modemLogon)
		{
			Hashtable list = new Hashtable();
			if(modemLogon != "")
			{
				list.Clear();

				string[] parameterList = modemLogon.Split(new char[] {';'});
				foreach(string parameter in parameterList)
				{
					string[] parameterPart = parameter.Split(new char[] {'@'});
					if(parameterPart.Length == 1)
						list.Add(parameterPart[0], "");
					else if(parameterPart.Length == 2)
						list.Add(parameterPart[0], parameterPart[1]);
				}
			}

			return list;
		}
		
		/// <summary>
		/// Same split as GetModemLogonParameters but keeps only the trigger texts, in their written
		/// order and including repeats. The result is handed to
		/// ModemCommunication.LogonTriggerList.
		/// </summary>
		ArrayList GetModemLogonTriggerList(string modemLogon)
		{
			ArrayList list = new ArrayList();
			if(modemLogon != "")
			{
				list.Clear();

				string[] parameterList = modemLogon.Split(new char[] {';'});
				foreach(string parameter in parameterList)
				{
					string[] parameterPart = parameter.Split(new char[] {'@'});
					if(parameterPart.Length == 1)
						list.Add(parameterPart[0]);
					else if(parameterPart.Length == 2)
						list.Add(parameterPart[0]);
				}
			}

			return list;
		}

		/// <summary>
		/// Setup for a one-port test. Polling starts on the next StateMachine call through
		/// TestGsmModem().
		/// </summary>
		public void TestGsmModem(string modemPort, string pinCode, string modemLogon)
		{
			this.modemPortInfoList = new ModemPortInfo[1];
			this.modemPortInfoList[0] = new ModemPortInfo();

			this.modemPortInfoList[0].modemPort = modemPort;
			this.modemPortInfoList[0].pinCode = pinCode;

			this.modemPortInfoList[0].modemInfo.port = modemPort;

			// A 1000 write timeout is set on the port object before it is opened.
			this.modemPortInfoList[0].modemCommunication.WriteTimeout = 1000;
			// A ':' means the connection string already carries serial settings, so no baud
			// cycling is done.
			this.modemPortInfoList[0].checkAllBaudrates = (modemPort.Contains(":") ? false : true);
			// Started makes the first polling pass open the port.
			this.modemPortInfoList[0].modemState = ModemState.Started;

			modemPortInfoList[0].modemLogon = modemLogon;
			modemPortInfoList[0].modemLogonParameters = GetModemLogonParameters(modemLogon);
			// Logon triggers are stored both as the matching table and as the trigger list for the
			// port object.
			modemPortInfoList[0].modemCommunication.LogonTriggerList = GetModemLogonTriggerList(modemLogon);

			testStarted = true;
		}

		/// <summary>
		/// Setup for a search: one record per port name, all cycling baud rates and all in search
		/// mode, so each stops after the PIN status. A status update naming the port or port count
		/// is posted before polling begins.
		/// </summary>
		public void SearchGsmModem()
		{
			this.modemPortInfoList = new ModemPortInfo[portNameList.Length];
			for(int i = 0; i < this.modemPortInfoList.Length; i++)
			{
				this.modemPortInfoList[i] = new ModemPortInfo();
				this.modemPortInfoList[i].checkAllBaudrates = true;
				this.modemPortInfoList[i].searchMode = true;
				this.modemPortInfoList[i].modemPort = portNameList[i];
				this.modemPortInfoList[i].modemInfo.port = modemPortInfoList[i].modemPort;
				modemPortInfoList[i].modemCommunication.WriteTimeout = 1000;
				modemPortInfoList[i].modemState = ModemState.Started;
			}

			this.statusUpdateMessage = new Hashtable();
			this.statusUpdateMessage.Add("PacketName","StatusUpdate");

			// With one port the status names it; otherwise it gives the count, for example
			// "Searching GSM Modems on 3 COM ports...".
			if(portNameList.Length == 1)
				this.statusUpdateMessage.Add("Status", "Searching GSM Modem on " + modemPortInfoList[0].modemPort + "...");
			else
				this.statusUpdateMessage.Add("Status", "Searching GSM Modems on " + portNameList.Length.ToString() + " COM ports...");

			this.PostMessageToHost(this.statusUpdateMessage);

			testStarted = true;
		}

		/// <summary>
		/// Exposes gsmModemTestResult, the stage value stored by the last processed step.
		/// </summary>
		public GsmModemTestResult TestResult
		{
			get
			{
				return this.gsmModemTestResult;
			}
		}

		/// <summary>
		/// One polling pass over all ports, advancing each unfinished one by a single step. With
		/// one port it returns that port's result, which is progress text until it becomes "DONE"
		/// or "ERROR". With several it returns "" while any port is unfinished and "DONE" once all
		/// are, whatever each port's own outcome; per-port outcomes are carried in each ModemInfo
		/// title.
		/// </summary>
		public string TestGsmModem()
		{
			string result = "DONE";

			string receiveline;
			foreach(ModemPortInfo modemPortInfo in modemPortInfoList)
			{
				if(modemPortInfo.result != "DONE" && modemPortInfo.result != "ERROR")
				{
					try
					{
						// -----------------------------
						// Start of modem testing
						// -----------------------------
						if(modemPortInfo.modemState == ModemState.Started)
						{
							// Start of a port's run: the error flag is cleared and the title
							// starts as the bare port text.
							modemPortInfo.gsmModemErrorDetected = false;
							modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port;

							try
							{
								string modemPort;
								// When cycling, the current rate is appended, so the first attempt
								// at "COM3" opens "COM3:115200,n,8,1".
								if(modemPortInfo.checkAllBaudrates)
									modemPort = modemPortInfo.modemPort + ":" + baudrateList[modemPortInfo.baudrateIndex];
								else
									modemPort = modemPortInfo.modemPort;

								modemPortInfo.logString = modemPortInfo.logString + "- Open port: " + modemPort + "\r\n";
								// An exception from OpenPort is only logged; IsPortOpen below
								// decides whether the port goes on or fails.
								modemPortInfo.modemCommunication.OpenPort(modemPort);
							}
							catch(Exception exp)
							{
								modemPortInfo.logString = modemPortInfo.logString + "- " + exp.Message + "\r\n";
							}
							if(modemPortInfo.modemCommunication.IsPortOpen)
							{
								// Logon settings are read from entry 0. Only the single-port
								// setups fill them, so search entries always take the AT&F path.
								if(modemPortInfoList[0].modemLogon == "")
								{
									gsmModemTestResult = GsmModemTestResult.ModemNotFound;
									string initString = "AT&F\r";
									modemPortInfo.modemCommunication.SendComm(initString);
									modemPortInfo.logString = modemPortInfo.logString + "> " + initString.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									// Progress text that becomes the return value while this is
									// the only port.
									modemPortInfo.result = "Open " + modemPortInfo.modemPort + " with " + baudrateList[modemPortInfo.baudrateIndex] + " baud";
									modemPortInfo.modemState = ModemState.CheckBaudrate;
								}
								else
								{
									modemPortInfo.result = "Open " + modemPortInfo.modemPort + " with " + baudrateList[modemPortInfo.baudrateIndex] + " baud";
									modemPortInfo.logString = modemPortInfo.logString + "- Logon parameters: " + modemPortInfoList[0].modemLogon + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.ModemLogon;
								}
							}
							else
							{
								// Port could not be opened: the port is marked finished at once,
								// and the Error branch is not needed to set the result.
								modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.title + " - port not accessible";

								modemPortInfo.result = "ERROR";
								modemPortInfo.logString = modemPortInfo.logString + " - port not accessible\r\n";

								modemPortInfo.modemState = ModemState.Error;
							}
						}
						// -----------------------------
						// End of modem connect test
						// -----------------------------

						// -----------------------------
						// Start of modem logon
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.ModemLogon)
						{
							// Logon replies are read with a different ReceiveCommLine overload
							// from the other steps, and "^" lines are not dropped here.
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine(false, true);
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

								string receivedParameter = "";
								// Trigger texts match case-insensitively anywhere in the line.
								// Only the first matching key in Hashtable enumeration order is
								// handled per line.
								foreach(string triggerParameter in modemPortInfoList[0].modemLogonParameters.Keys)
								{
									if(receiveline.ToLowerInvariant().Contains(triggerParameter.ToLowerInvariant()))
									{
										receivedParameter = triggerParameter;
										// A trigger with an empty reply is simply consumed without
										// sending anything.
										if((string)modemPortInfoList[0].modemLogonParameters[triggerParameter] != "")
										{
											string cmd = (string)modemPortInfoList[0].modemLogonParameters[triggerParameter] + "\r\n";
											modemPortInfo.modemCommunication.DiscardReceiveBuffer();
											modemPortInfo.modemCommunication.SendComm(cmd);
											modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
										}
										// Any match restarts the send timer, so a slow logon
										// dialogue is not cut off while triggers keep arriving.
										modemPortInfo.lastSendTime = DateTime.Now;
										break;
									}
								}

								// The key is removed after the loop because the table cannot
								// change while its Keys are being enumerated.
								if(receivedParameter != "")
									modemPortInfoList[0].modemLogonParameters.Remove(receivedParameter);

								// Every trigger has been seen, so the normal modem reset follows,
								// as in the no-logon path.
								if(modemPortInfoList[0].modemLogonParameters.Count == 0)
								{
									gsmModemTestResult = GsmModemTestResult.ModemNotFound;
									string initString = "AT&F\r";
									modemPortInfo.modemCommunication.SendComm(initString);
									modemPortInfo.logString = modemPortInfo.logString + "> " + initString.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.CheckBaudrate;
								}
							}
						}
						// -----------------------------
						// End of modem logon
						// -----------------------------

						// -----------------------------
						// Start of baudrate test 
						// to determine possible modem 
						// interface state
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.CheckBaudrate)
						{
							// Lines starting with "^" are treated as no reply at all in this and
							// every later reply step.
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

							// Any line containing "OK" confirms the current serial settings.
							if(receiveline.ToUpperInvariant().Contains("OK"))
							{
								// The working settings are recorded in modemInfo.port, for example
								// "COM3:9600,n,8,1", and later steps and titles use that string.
								if(modemPortInfo.checkAllBaudrates)
									modemPortInfo.modemInfo.port = modemPortInfo.modemPort + ":" + baudrateList[modemPortInfo.baudrateIndex];
								else
									modemPortInfo.modemInfo.port = modemPortInfo.modemPort;

								string cmd = "ATE0\r";
								modemPortInfo.modemCommunication.DiscardReceiveBuffer();
								modemPortInfo.modemCommunication.SendComm(cmd);
								modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
								modemPortInfo.lastSendTime = DateTime.Now;
								modemPortInfo.modemState = ModemState.EchoOff;
							}
							else if(receiveline.ToUpperInvariant().Contains("ERROR"))
							{
								// The modem answered but rejected AT&F. The port ends at once with
								// "ERROR" and a "No GSM modem detected" title, without passing
								// through the Error state.
								gsmModemTestResult = GsmModemTestResult.GsmModemNotFound;

								modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - No GSM modem detected";
								modemPortInfo.modemCommunication.ClosePort();
								modemPortInfo.result = "ERROR";
							}
							else
							{
								// No usable reply yet: fixed settings get 15 s in total; cycling
								// gets one second per rate.
								if(!modemPortInfo.checkAllBaudrates)
								{
									if(DateTime.Now.Subtract(modemPortInfo.lastSendTime) > sendTimeoutSingleBaudrate)
									{
										modemPortInfo.modemCommunication.ClosePort();
										modemPortInfo.result = "ERROR";
									}
								}
								else
								{
									if(DateTime.Now.Subtract(modemPortInfo.lastSendTime) > baudrateTimeout)
									{
										modemPortInfo.logString = modemPortInfo.logString + "- Timeout\r\n";

										// Increments and tests in one expression. Index 0 was
										// opened in Started; after twelve silent seconds the index
										// reaches 12, the last entry. The thirteenth timeout makes
										// it 13, which is not below 13, so the port goes to Error.
										if((modemPortInfo.baudrateIndex = modemPortInfo.baudrateIndex + 1) < baudrateList.Length)
										{
											// Reopening with the next settings and resending AT&F
											// restarts the one-second window through lastSendTime.
											modemPortInfo.modemCommunication.ClosePort();
											modemPortInfo.logString = modemPortInfo.logString + "- Close port\r\n";
											string modemPort = modemPortInfo.modemPort + ":" + baudrateList[modemPortInfo.baudrateIndex];

											modemPortInfo.logString = modemPortInfo.logString + "- Open port: " + modemPort + "\r\n";
											modemPortInfo.modemCommunication.OpenPort(modemPort);

											string cmd = "AT&F\r";
											modemPortInfo.modemCommunication.SendComm(cmd);
											modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
											modemPortInfo.lastSendTime = DateTime.Now;
											modemPortInfo.result = " - ERROR\r\nOpen " + modemPortInfo.modemPort + " with " + baudrateList[modemPortInfo.baudrateIndex] + " baud";
										}
										else
										{
											modemPortInfo.modemState = ModemState.Error;
										}
									}
								}
							}
						}
						// -----------------------------
						// End of baudrate test 
						// to determine possible modem 
						// interface state
						// -----------------------------

						// -----------------------------
						// Start of echo off
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.EchoOff)
						{
							// Either OK or ERROR to ATE0 moves on; a modem that keeps echoing is
							// still tested.
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									string cmd = "AT+CGMI\r";
									modemPortInfo.modemCommunication.DiscardReceiveBuffer();
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.result = " - " + receiveline + "\r\nManufacturer";
									modemPortInfo.modemState = ModemState.RequestManufacturer;
								}
							}
						}
						// -----------------------------
						// End of echo off
						// -----------------------------

						// -----------------------------
						// Start of manufacturer request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestManufacturer)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

								// The first line that is neither OK nor an error becomes the
								// manufacturer; later lines cannot overwrite it.
								if(!receiveline.ToUpperInvariant().StartsWith("OK") && modemPortInfo.modemInfo.manufacturer == "" &&
									!receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									if(receiveline.ToUpperInvariant().StartsWith("+CGMI:"))
									{
										// For "+CGMI: \"ACME\",\"X\"" the text after the
										// six-character prefix is split into ACME and X and joined
										// again as "ACME, X".
										string[] token = SplitCommandLineArguments(receiveline.Substring(6).Trim());
										if(token.Length > 0)
											modemPortInfo.modemInfo.manufacturer =  CombineCommandLineArguments(token).Trim();
									}
									else
										modemPortInfo.modemInfo.manufacturer = receiveline;
									
									modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.title + " - " + modemPortInfo.modemInfo.manufacturer;
									modemPortInfo.result = " - " + receiveline + "\r\nModel";
								}

								// The command's final OK or ERROR line sends the model query
								// whether or not a manufacturer was captured.
								if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									string cmd = "AT+CGMM\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.RequestModel;
								}
							}
						}
						// -----------------------------
						// End of manufacturer request
						// -----------------------------

						// -----------------------------
						// Start of model request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestModel)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

								// Same capture rule as the manufacturer step, using the +CGMM
								// prefix.
								if(!receiveline.ToUpperInvariant().StartsWith("OK") && modemPortInfo.modemInfo.model == "" &&
									!receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									if(receiveline.ToUpperInvariant().StartsWith("+CGMM:"))
									{
										string[] token = SplitCommandLineArguments(receiveline.Substring(6).Trim());
										if(token.Length > 0)
											modemPortInfo.modemInfo.model =  CombineCommandLineArguments(token).Trim();
									}
									else
										modemPortInfo.modemInfo.model = receiveline;
									
									// A modem that gave no manufacturer line is named by its model
									// instead, so titles and timeout handling still see a
									// manufacturer.
									if(modemPortInfo.modemInfo.manufacturer == "")
										modemPortInfo.modemInfo.manufacturer = modemPortInfo.modemInfo.model;

									modemPortInfo.result = " - " + receiveline + "\r\nModel";
								}

								if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									// Reaching the end of the model query counts as having found a
									// GSM modem, even when the reply was ERROR.
									modemPortInfo.modemInfo.gsmModemFound = true;

									string cmd = "AT+CGMR\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.RequestRevision;
								}
							}
						}
						// -----------------------------
						// End of model request
						// -----------------------------

						// -----------------------------
						// Start of revision request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestRevision)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

								// Same capture rule again for the revision, using the +CGMR
								// prefix.
								if(!receiveline.ToUpperInvariant().StartsWith("OK") && modemPortInfo.modemInfo.revision == "" &&
									!receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									if(receiveline.ToUpperInvariant().StartsWith("+CGMR:"))
									{
										string[] token = SplitCommandLineArguments(receiveline.Substring(6).Trim());
										if(token.Length > 0)
											modemPortInfo.modemInfo.revision =  CombineCommandLineArguments(token).Trim();
									}
									else
										modemPortInfo.modemInfo.revision = receiveline;
									
									modemPortInfo.result = " - " + receiveline + "\r\nRevision";
								}

								if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									modemPortInfo.modemInfo.gsmModemFound = true;

									// The SIM status query. SimcardNotFound is stored first, so
									// the stage stays there if no answer arrives.
									string cmd = "AT+CPIN?\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									gsmModemTestResult = GsmModemTestResult.SimcardNotFound;
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.result = " - OK\r\nPincode Request";
									modemPortInfo.modemState = ModemState.RequestPincode;
								}
							}
						}
						// -----------------------------
						// End of revision request
						// -----------------------------

						// -----------------------------
						// Start of pincode request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestPincode)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

							// READY is tested before "SIM PIN", so an unlocked SIM never takes the
							// PIN path. A line matching neither keeps waiting until the timeout
							// check ends the port.
							if(receiveline.ToUpperInvariant().Contains("READY"))
							{
								// A search stops here; a single-modem test goes on to the SMS and
								// network checks.
								if(modemPortInfo.searchMode)
									modemPortInfo.modemState = ModemState.Done;
								else
									modemPortInfo.modemState = ModemState.PincodeHandled;
							}
							else if(receiveline.ToUpperInvariant().Contains("SIM PIN"))
							{
								// Recorded so the host can show that the SIM needs a PIN even when
								// the flow stops here.
								modemPortInfo.modemInfo.pincodeRequired = true;
								if(modemPortInfo.searchMode)
									modemPortInfo.modemState = ModemState.Done;
								else if(modemPortInfo.pinCode != "")
								{
									// The receive buffer is cleared before the PIN command so the
									// reply read next belongs to it. The log shows the PIN masked.
									string cmd = "AT+CPIN=\"" + modemPortInfo.pinCode + "\"\r";
									modemPortInfo.modemCommunication.DiscardReceiveBuffer();
									modemPortInfo.modemCommunication.SendComm(cmd);
									gsmModemTestResult = GsmModemTestResult.PincodeRequired;
									modemPortInfo.logString = modemPortInfo.logString + "> AT+CPIN=\"****\"\\r\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.result = " - " + receiveline + "\r\nSend pincode";
									modemPortInfo.modemState = ModemState.SendPincode;
								}
								else
								{
									// A PIN is needed but none was given, so the port fails with a
									// readable reason.
									modemPortInfo.resultString = "Failed, PIN code required";
									modemPortInfo.modemState = ModemState.Error;
								}
							}
						}
						// -----------------------------
						// End of pincode request
						// -----------------------------

						// -----------------------------
						// Start of send pincode
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.SendPincode)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

							// OK starts the fixed pause; ERROR means the PIN was refused.
							if(receiveline.ToUpperInvariant().StartsWith("OK"))
							{
								modemPortInfo.modemState = ModemState.PinWaiting;
								modemPortInfo.pinWaitingStart = DateTime.Now;
							}
							else if(receiveline.ToUpperInvariant().Contains("ERROR"))
							{
								modemPortInfo.resultString = "Failed, PIN code required";
								modemPortInfo.modemState = ModemState.Error;
							}
						}
						// -----------------------------
						// End of send pincode
						// -----------------------------

						// -----------------------------
						// Start of pincode waiting
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.PinWaiting)
						{
							// Keeps pushing lastSendTime forward so the send timeout cannot fire
							// during the pause.
							modemPortInfo.lastSendTime = DateTime.Now;
							// The pause ends once IsTimeout, given the pause start and the 15 s
							// span, reports it has elapsed.
							if(IsTimeout(ref modemPortInfo.pinWaitingStart, pinWaitingTimeout))
								modemPortInfo.modemState = ModemState.PincodeHandled;
						}
						// -----------------------------
						// End of pincode waiting
						// -----------------------------

						// -----------------------------
						// Start of pincode handling
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.PincodeHandled)
						{
							// This 100 ms sleep blocks the worker thread, and so all ports, before
							// stale input is discarded.
							System.Threading.Thread.Sleep(100);
							modemPortInfo.modemCommunication.DiscardReceiveBuffer();
							// Asks which SMS formats the modem supports; the reply decides the
							// message listing command used later.
							string cmd = "AT+CMGF=?\r";
							modemPortInfo.modemCommunication.SendComm(cmd);
							modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
							modemPortInfo.lastSendTime = DateTime.Now;
							modemPortInfo.modemState = ModemState.CheckSMSMode;
						}
						// -----------------------------
						// End of pincode handling
						// -----------------------------

						// -----------------------------
						// Start of check SMS mode
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.CheckSMSMode)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								// "+CMGF: (1)" trims to "1" and marks text mode only. "+CMGF:
								// (0,1)" trims to "0,1", so the flag stays false.
								if(receiveline.ToUpperInvariant().Contains("+CMGF:"))
								{
									if(receiveline.Split(':').Length > 0)
									{
										string textModeOnly = receiveline.Split(':')[1].Trim(' ','(',')');
										if(textModeOnly == "1")
											modemPortInfo.modemInfo.textModeOnly = true;
									}
								}
								else if(receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									// An error here ends the port with a title built from the
									// manufacturer when one is known.
									if(modemPortInfo.modemInfo.manufacturer != "")
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - " + modemPortInfo.modemInfo.manufacturer;
									else
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - No GSM modem detected";

									modemPortInfo.modemState = ModemState.Error;
								}
								else if(receiveline.ToUpperInvariant().Contains("OK"))
								{
									// Sets the format that the following AT+COPS? reply is read
									// in, so that reply fills operatorCode.
									string initString = "AT+COPS=3,2\r";
									modemPortInfo.modemCommunication.DiscardReceiveBuffer();
									modemPortInfo.modemCommunication.SendComm(initString);
									modemPortInfo.logString = modemPortInfo.logString + "> " + initString.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.SetOperatorType;
								}
							}
						}
						// -----------------------------
						// End of check SMS mode
						// -----------------------------

						// -----------------------------
						// Start of set operator type
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.SetOperatorType)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

							// Either reply moves on to the operator query; GsmNetworkNotFound is
							// stored as that query goes out.
							if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
							{
								string cmd = "AT+COPS?\r";
								modemPortInfo.modemCommunication.SendComm(cmd);
								gsmModemTestResult = GsmModemTestResult.GsmNetworkNotFound;
								modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
								modemPortInfo.lastSendTime = DateTime.Now;
								modemPortInfo.result = " - " + receiveline + "\r\nOperator Code";
								modemPortInfo.modemState = ModemState.RequestOperator;
							}
						}
						// -----------------------------
						// End of set operator type
						// -----------------------------

						// -----------------------------
						// Start of request operator
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestOperator)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								if(receiveline.ToUpperInvariant().Contains("+COPS:"))
								{
									// The line is split on both ':' and ','. "+COPS:
									// 0,2,\"12345\"" gives ["+COPS", " 0", "2", "\"12345\""], so
									// the fourth part, trimmed of spaces, tabs and quotes, becomes
									// operatorCode. A reply with fewer parts leaves it empty.
									string[] cops = receiveline.Split(':',',');
									if(cops.Length >= 4)
										modemPortInfo.modemInfo.operatorCode = cops[3].Trim(' ','\t','"');
								}
								else if(receiveline.ToUpperInvariant().Contains("OK"))
								{
									// Switches the format again before the second AT+COPS?, whose
									// fourth part is stored as the operator name.
									string initString = "AT+COPS=3,0\r";
									modemPortInfo.modemCommunication.SendComm(initString);
									modemPortInfo.logString = modemPortInfo.logString + "> " + initString.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.SetOperatorNameType;
								}
								else if(receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									modemPortInfo.resultString = "Failed, no network found";
									modemPortInfo.modemState = ModemState.Error;
								}
							}
						}
						// -----------------------------
						// End of request operator
						// -----------------------------

						// -----------------------------
						// Start of set operator name type
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.SetOperatorNameType)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

							// Same pattern as SetOperatorType, but it leads to
							// RequestOperatorName.
							if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
							{
								string cmd = "AT+COPS?\r";
								modemPortInfo.modemCommunication.SendComm(cmd);
								gsmModemTestResult = GsmModemTestResult.GsmNetworkNotFound;
								modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
								modemPortInfo.lastSendTime = DateTime.Now;
								modemPortInfo.result = " - " + receiveline + "\r\nOperator Code";
								modemPortInfo.modemState = ModemState.RequestOperatorName;
							}
						}
						// -----------------------------
						// End of set operator name type
						// -----------------------------

						// -----------------------------
						// Start of request operator name
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestOperatorName)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								if(receiveline.ToUpperInvariant().Contains("+COPS:"))
								{
									// Same split as the code step, so a name containing a comma or
									// colon is cut at that character.
									string[] cops = receiveline.Split(':',',');
									if(cops.Length >= 4)
										modemPortInfo.modemInfo.operatorName = cops[3].Trim(' ','\t','"');
								}
								else if(receiveline.ToUpperInvariant().Contains("OK"))
								{
									string cmd = "AT+CSCA?\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.RequestSmsc;
								}
								else if(receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									modemPortInfo.resultString = "Failed, no network found";
									modemPortInfo.modemState = ModemState.Error;
								}
							}
						}
						// -----------------------------
						// End of request operator name
						// -----------------------------
						
						// -----------------------------
						// Start of smsc request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestSmsc)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								if(receiveline.ToUpperInvariant().Contains("+CSCA:"))
								{
									// "+CSCA: \"+123\",145" splits into ["+CSCA", " \"+123\"",
									// "145"], and the second part gives smscNumber "+123".
									string[] csca = receiveline.Split(':',',');
									if(csca.Length >= 2)
										modemPortInfo.modemInfo.smscNumber = csca[1].Trim(' ','\t','"');
								}
								else if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									// The SMSC query's final line, OK or ERROR, leads to the
									// own-number query.
									string cmd = "AT+CNUM\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.RequestGsmNumber;
								}
							}
						}
						// -----------------------------
						// End of smsc request
						// -----------------------------
						
						// -----------------------------
						// Start of gsmnumber request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.RequestGsmNumber)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								if(receiveline.ToUpperInvariant().Contains("+CNUM:"))
								{
									// Uses the quote-aware splitter. "+CNUM: \"Own\",\"+123\",145"
									// becomes ["Own", "+123", "145"]; the second token is the
									// number.
									string[] cnum = SplitCommandLineArguments(receiveline.Substring(6).Trim());
									// Only the first +CNUM line with a non-empty number is kept.
									if(cnum.Length >= 3 && modemPortInfo.modemInfo.gsmNumber == "" && cnum[1].Trim(' ','\t','"') != "")
										modemPortInfo.modemInfo.gsmNumber = cnum[1].Trim(' ','\t','"');
								}
								else if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
								{
									// Selects PDU message format before the listing request.
									string cmd = "AT+CMGF=0\r";
									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.SetPduMode;
								}
							}
						}
						// -----------------------------
						// End of gsmnumber request
						// -----------------------------

						// -----------------------------
						// Start of pdu mode selection
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.SetPduMode)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
								// Only a line starting with OK moves on. Any other reply leaves
								// the state as is until the send timeout ends the port with
								// "ERROR".
								if(receiveline.ToUpperInvariant().StartsWith("OK"))
								{
									string cmd = "";
									// A modem limited to text mode lists with the "ALL" string
									// form; the others use the numeric form.
									if(modemPortInfo.modemInfo.textModeOnly)
										cmd = "AT+CMGL=\"ALL\"\r";
									else
										cmd = "AT+CMGL=4\r";

									modemPortInfo.modemCommunication.SendComm(cmd);
									modemPortInfo.logString = modemPortInfo.logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
									modemPortInfo.lastSendTime = DateTime.Now;
									modemPortInfo.modemState = ModemState.ReceiveSmsRequest;
								}
							}
						}
						// -----------------------------
						// End of pdu mode selection
						// -----------------------------

						// -----------------------------
						// Start of receive sms request
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.ReceiveSmsRequest)
						{
							receiveline = modemPortInfo.modemCommunication.ReceiveCommLine();
							if(receiveline.StartsWith("^"))
								receiveline = "";
							if(receiveline != "")
							{
								modemPortInfo.logString = modemPortInfo.logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

								// An ERROR to the listing clears receiveEnabled, unless the
								// manufacturer text contains either of the two substrings named
								// here.
								if(receiveline.ToUpperInvariant().StartsWith("ERROR") && 
									!modemPortInfo.modemInfo.manufacturer.ToLowerInvariant().Contains("iwow") &&
									!modemPortInfo.modemInfo.manufacturer.ToLowerInvariant().Contains("itegno"))
									modemPortInfo.modemInfo.receiveEnabled = false;
								
								// The first non-empty reply of any kind ends the test for this
								// port.
								modemPortInfo.modemState = ModemState.Done;
							}
						}
						// -----------------------------
						// End of receive sms request
						// -----------------------------

						// -----------------------------
						// Start of modem testing done
						// -----------------------------
						else if(modemPortInfo.modemState == ModemState.Done)
						{
							// Reaching Done on any port stores Success, even while other ports are
							// still running.
							gsmModemTestResult = GsmModemTestResult.Success;

							modemPortInfo.modemCommunication.ClosePort();
							modemPortInfo.logString = modemPortInfo.logString + "- Port closed\r\n";

							// The port is finished and will be skipped by later passes.
							modemPortInfo.result = "DONE";
						}
						// -----------------------------
						// End of modem mode done
						// -----------------------------

						else if(modemPortInfo.modemState == ModemState.Error)
						{
							modemPortInfo.modemCommunication.ClosePort();

							// The title keeps the manufacturer when one was read, so a partly
							// answering modem is still named.
							if(modemPortInfo.modemInfo.manufacturer != "")
								modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - " + modemPortInfo.modemInfo.manufacturer;
							else
								modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - No GSM modem detected";

							modemPortInfo.logString = modemPortInfo.logString + "- Port closed\r\n";

							modemPortInfo.result = "ERROR";
						}

						// -----------------------------
						// Check timeout
						// -----------------------------
						{
							// Runs for every unfinished port on every pass, after its step.
							// Cycling ports get 5 s and fixed ports 15 s since the last send.
							TimeSpan timeoutCheck = modemPortInfo.checkAllBaudrates ? sendTimeoutMultiBaudrate : sendTimeoutSingleBaudrate;
							if(DateTime.Now.Subtract(modemPortInfo.lastSendTime) > timeoutCheck)
							{
								modemPortInfo.logString = modemPortInfo.logString + "- Timeout\r\n";

								modemPortInfo.modemCommunication.ClosePort();

								// When the port string carries settings, only the part before ':'
								// goes into the title; for example "COM3:9600,n,8,1" with
								// manufacturer ACME gives "COM3 - ACME".
								if(modemPortInfo.modemInfo.port.Contains(":"))
								{
									if(modemPortInfo.modemInfo.manufacturer != "")
									{
										// A timed-out port still counts as a GSM modem when a
										// manufacturer was read.
										modemPortInfo.modemInfo.gsmModemFound = true;
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port.Split(':')[0] + " - " + modemPortInfo.modemInfo.manufacturer;
									}
									else
									{
										modemPortInfo.modemInfo.gsmModemFound = false;
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port.Split(':')[0] + " - No GSM modem detected";
									}
								}
								else
								{
									if(modemPortInfo.modemInfo.manufacturer != "")
									{
										modemPortInfo.modemInfo.gsmModemFound = true;
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - " + modemPortInfo.modemInfo.manufacturer;
									}
									else
									{
										modemPortInfo.modemInfo.gsmModemFound = false;
										modemPortInfo.modemInfo.title = modemPortInfo.modemInfo.port + " - No GSM modem detected";
									}
								}

								// A timeout ends the port even in the middle of a step.
								modemPortInfo.result = "ERROR";
								modemPortInfo.logString = modemPortInfo.logString + "- Port closed\r\n";
							}
						}
					}
					catch(Exception exp)
					{
						// An exception fails only this port; the loop goes on with the others.
						modemPortInfo.result = "ERROR";
						modemPortInfo.logString = modemPortInfo.logString + "- " + exp.Message + "\r\n";
					}
				}
			}

			// With several ports, "DONE" is kept unless some port's result is still neither "DONE"
			// nor "ERROR".
			if(modemPortInfoList.Length == 1)
				result = modemPortInfoList[0].result;
			else if(modemPortInfoList.Length > 1)
			{
				foreach(ModemPortInfo modemPortInfo in modemPortInfoList)
				{
					if(modemPortInfo.result != "DONE" && modemPortInfo.result != "ERROR")
						result = "";
				}
			}

			return result;
		}

		/// <summary>
		/// Splits a reply on commas outside double quotes and strips the quotes. For example,
		/// "\"a,b\",c" gives ["a,b", "c"], and an input with no comma gives one element.
		/// </summary>
		public static string[] SplitCommandLineArguments(string argumentString)
		{
			bool inQuotes = false; // indicates that we're inside a quoted string
			string[] argumentStringArray;

			// Backslash-escaped quotes are swapped for a placeholder character so they neither
			// toggle quoting nor get stripped, and they are restored after the split.
			StringBuilder stringbuilder = new StringBuilder(argumentString).Replace("\\\"", "\x0001");
			for(int i = 0; i < stringbuilder.Length; i++)
			{
				// Each unescaped quote flips the in-quotes flag, so a comma between a pair of
				// quotes is kept.
				if(stringbuilder[i] == '"') 
					inQuotes = !inQuotes;

				// Separating commas are replaced by a second marker character, and the string is
				// split on that marker.
				if(stringbuilder[i] == ',' && !inQuotes) 
					stringbuilder[i] = '\x0002';
			}

			argumentStringArray = stringbuilder.ToString().Split('\x0002');

			for(int i = 0; i < argumentStringArray.Length; i++)
			{
				argumentStringArray[i] = RemoveMatchingQuotes(argumentStringArray[i]);
				argumentStringArray[i] = argumentStringArray[i].Replace("\x0001", "\"");
			}

			return argumentStringArray;
		}

		/// <summary>
		/// Removes the outermost pair of double quotes again and again while at least two remain.
		/// "\"ab\"" becomes "ab". "\"a\"b\"" becomes "a\"b", where its one remaining quote stays. A
		/// string without quotes is returned unchanged.
		/// </summary>
		public static string RemoveMatchingQuotes(string stringToTrim)
		{
			int firstQuoteIndex = stringToTrim.IndexOf('"');
			int lastQuoteIndex = stringToTrim.LastIndexOf('"');
			while(firstQuoteIndex != lastQuoteIndex)
			{
				stringToTrim = stringToTrim.Remove(firstQuoteIndex, 1);
				// The first removal shifts later characters left by one, so the last quote is now
				// one index earlier.
				stringToTrim = stringToTrim.Remove(lastQuoteIndex - 1, 1); // -1 because we've shifted the indicies left by one
				firstQuoteIndex = stringToTrim.IndexOf('"');
				lastQuoteIndex = stringToTrim.LastIndexOf('"');
			}
			return stringToTrim;
		}

		/// <summary>
		/// Joins the trimmed parts with ", ". An empty array gives "".
		/// </summary>
		public static string CombineCommandLineArguments(string[] argumentStringArray)
		{
			StringBuilder argumentStringBuilder = new StringBuilder();
			foreach(string argumentString in argumentStringArray)
			{
				if(argumentStringBuilder.Length > 0)
					argumentStringBuilder.Append(", ");
				
				argumentStringBuilder.Append(argumentString.Trim());
			}
			return argumentStringBuilder.ToString();
		}

		#endregion

		/// <summary>
		/// Setup for PIN removal on one port, opened with the connection string as given.
		/// resultPincodeDisabled is cleared so a failed run reports "0".
		/// </summary>
		public void RemovePinCode(string modemPort, string pinCode, string modemLogon)
		{
			this.modemPortInfoList = new ModemPortInfo[1];
			this.modemPortInfoList[0] = new ModemPortInfo();
			this.modemPortInfoList[0].modemPort = modemPort;
			this.modemPortInfoList[0].pinCode = pinCode;

			this.modemPortInfoList[0].modemInfo.port = modemPort;

			this.modemPortInfoList[0].modemCommunication.WriteTimeout = 1000;
			this.resultPincodeDisabled = false;
			this.modemPortInfoList[0].modemState = ModemState.Started;

			modemPortInfoList[0].modemLogon = modemLogon;
			modemPortInfoList[0].modemLogonParameters = GetModemLogonParameters(modemLogon);
			modemPortInfoList[0].modemCommunication.LogonTriggerList = GetModemLogonTriggerList(modemLogon);

			testStarted = true;
		}

		/// <summary>
		/// One step of the PIN removal flow on entry 0. It returns progress text or "" while
		/// running and "DONE" or "ERROR" at the end. The flow resets with AT&amp;FE0, handles the
		/// PIN prompt, queries the SIM lock with AT+CLCK and turns it off with the stored PIN.
		/// </summary>
		public string RemovePinCode()
		{
			string result = "";

			try
			{
				// -----------------------------
				// Start of modem testing
				// -----------------------------
				if(modemPortInfoList[0].modemState == ModemState.Started)
				{
					modemPortInfoList[0].gsmModemErrorDetected = false;
					// No baud cycling in this flow; the connection string is opened unchanged.
					string modemPort = modemPortInfoList[0].modemPort;
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Open port: " + modemPort + "\r\n";
					try
					{
						modemPortInfoList[0].modemCommunication.OpenPort(modemPort);
					}
					catch(Exception exp)
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + exp.Message + "\r\n";
					}
					if(modemPortInfoList[0].modemCommunication.IsPortOpen)
					{
						if(modemPortInfoList[0].modemLogon == "")
						{
							gsmModemTestResult = GsmModemTestResult.ModemNotFound;
							// AT&FE0 resets and turns echo off in one command, so this flow goes
							// straight to Reset.
							string initString = "AT&FE0\r";
							modemPortInfoList[0].modemCommunication.SendComm(initString);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + initString.Replace("\r","\\r") + "\r\n";

							this.statusUpdateMessage = new Hashtable();
							this.statusUpdateMessage.Add("PacketName","StatusUpdate");
							this.statusUpdateMessage.Add("Status", "Removing PIN code, initializing modem...");

							modemPortInfoList[0].lastSendTime = DateTime.Now;
							// The progress text shows baudrateList entry 0 even though the port
							// was opened without it.
							result = "Open " + modemPortInfoList[0].modemPort + " with " + baudrateList[modemPortInfoList[0].baudrateIndex] + " baud";
							modemPortInfoList[0].modemState = ModemState.Reset;
						}
						else
						{
							result = "Open " + modemPortInfoList[0].modemPort + " with " + baudrateList[modemPortInfoList[0].baudrateIndex] + " baud";
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Logon parameters: " + modemPortInfoList[0].modemLogon + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							modemPortInfoList[0].modemState = ModemState.ModemLogon;
						}
					}
					else
					{
						modemPortInfoList[0].modemInfo.title = modemPortInfoList[0].modemInfo.title + " - port not accessible";

						// Returning "ERROR" at once ends the job on this call, before the Error
						// branch would run.
						result = "ERROR";
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + result + "\r\n";

						modemPortInfoList[0].modemState = ModemState.Error;
					}
				}
				// -----------------------------
				// End of modem connect test
				// -----------------------------

				// -----------------------------
				// Start of modem logon
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.ModemLogon)
				{
					// Logon handling identical to TestGsmModem's, except that completion sends
					// AT&FE0 and moves to Reset.
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine(false, true);
					if(receiveline != "")
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

						string receivedParameter = "";
						foreach(string triggerParameter in modemPortInfoList[0].modemLogonParameters.Keys)
						{
							if(receiveline.ToLowerInvariant().Contains(triggerParameter.ToLowerInvariant()))
							{
								receivedParameter = triggerParameter;
								if((string)modemPortInfoList[0].modemLogonParameters[triggerParameter] != "")
								{
									string cmd = (string)modemPortInfoList[0].modemLogonParameters[triggerParameter] + "\r\n";
									modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
									modemPortInfoList[0].modemCommunication.SendComm(cmd);
									modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
								}
								modemPortInfoList[0].lastSendTime = DateTime.Now;
								break;
							}
						}

						if(receivedParameter != "")
							modemPortInfoList[0].modemLogonParameters.Remove(receivedParameter);

						if(modemPortInfoList[0].modemLogonParameters.Count == 0)
						{
							gsmModemTestResult = GsmModemTestResult.ModemNotFound;
							string initString = "AT&FE0\r";
							modemPortInfoList[0].modemCommunication.SendComm(initString);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + initString.Replace("\r","\\r") + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							modemPortInfoList[0].modemState = ModemState.Reset;
						}
					}
				}
				// -----------------------------
				// End of modem logon
				// -----------------------------

				// -----------------------------
				// Start of init modem
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.Reset)
				{
					// OK or ERROR to the reset leads to the SIM status query.
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
						if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
						{
							string cmd = "AT+CPIN?\r";
							modemPortInfoList[0].modemCommunication.SendComm(cmd);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							result = " - OK\r\nPincode Request";
							modemPortInfoList[0].modemState = ModemState.RequestPincode;
						}
					}
				}
				// -----------------------------
				// End of init modem
				// -----------------------------


				// -----------------------------
				// Start of pincode request
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.RequestPincode)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					// searchMode is never set in this flow, so READY always leads to
					// PincodeHandled.
					if(receiveline.ToUpperInvariant().Contains("READY"))
					{
						if(modemPortInfoList[0].searchMode)
							modemPortInfoList[0].modemState = ModemState.Done;
						else
							modemPortInfoList[0].modemState = ModemState.PincodeHandled;
					}
					else if(receiveline.ToUpperInvariant().Contains("SIM PIN"))
					{
						modemPortInfoList[0].modemInfo.pincodeRequired = true;
						if(modemPortInfoList[0].searchMode)
							modemPortInfoList[0].modemState = ModemState.Done;
						else if(modemPortInfoList[0].pinCode != "")
						{
							// A requested PIN is entered first, so the lock query and the unlock
							// below run on an unlocked SIM.
							string cmd = "AT+CPIN=\"" + modemPortInfoList[0].pinCode + "\"\r";
							modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
							modemPortInfoList[0].modemCommunication.SendComm(cmd);
							gsmModemTestResult = GsmModemTestResult.PincodeRequired;
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> AT+CPIN=\"****\"\\r\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							result = " - " + receiveline + "\r\nSend pincode";
							modemPortInfoList[0].modemState = ModemState.SendPincode;
						}
						else
						{
							modemPortInfoList[0].resultString = "Failed, PIN code required";
							modemPortInfoList[0].modemState = ModemState.Error;
						}
					}
				}
				// -----------------------------
				// End of pincode request
				// -----------------------------

				// -----------------------------
				// Start of send pincode
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.SendPincode)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					if(receiveline.ToUpperInvariant().StartsWith("OK"))
					{
						modemPortInfoList[0].modemState = ModemState.PinWaiting;
						modemPortInfoList[0].pinWaitingStart = DateTime.Now;
					}
					else if(receiveline.ToUpperInvariant().Contains("ERROR"))
					{
						modemPortInfoList[0].resultString = "Failed, PIN code required";
						modemPortInfoList[0].modemState = ModemState.Error;
					}
				}
				// -----------------------------
				// End of send pincode
				// -----------------------------

				// -----------------------------
				// Start of pincode waiting
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.PinWaiting)
				{
					modemPortInfoList[0].lastSendTime = DateTime.Now;
					if(IsTimeout(ref modemPortInfoList[0].pinWaitingStart, pinWaitingTimeout))
						modemPortInfoList[0].modemState = ModemState.PincodeHandled;
				}
				// -----------------------------
				// End of pincode waiting
				// -----------------------------

				// -----------------------------
				// Start of pincode handling
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.PincodeHandled)
				{
					// Queries whether the SIM lock is on; the reply is read in PincodeCheck.
					string cmd = "AT+CLCK=\"SC\",2\r";
					modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
					modemPortInfoList[0].modemCommunication.SendComm(cmd);
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
					modemPortInfoList[0].lastSendTime = DateTime.Now;
					modemPortInfoList[0].modemState = ModemState.PincodeCheck;
				}
				// -----------------------------
				// End of pincode handling
				// -----------------------------
				
				// -----------------------------
				// Start of pincode check
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.PincodeCheck)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
					#region Check for reply on pincode check
					// "+CLCK: 0" splits on ':' to a second part "0" (lock off), and "+CLCK: 1" to
					// "1" (lock on). Any other value waits for a further line or the timeout.
					if(receiveline.ToUpperInvariant().Contains("+CLCK:"))
					{
						// Check pin status
						string[] token = receiveline.Split(':');
						if(token.Length > 1)
						{
							if(token[1].Trim() == "0") // Pin code is inactive == disabled == OK
							{
								modemPortInfoList[0].modemState = ModemState.Done;
								// Nothing to change; Done still reports success, and this text
								// replaces the generic one.
								modemPortInfoList[0].resultString = "The PIN code was already disabled";
							}
							else if(token[1].Trim() == "1") // Pin code is active == enabled == try to disable
							{
								// Turns the lock off with the stored PIN, masked in the log, and
								// posts a status update.
								string cmd = "AT+CLCK=\"SC\",0,\"" + modemPortInfoList[0].pinCode + "\"\r";
								modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
								modemPortInfoList[0].modemCommunication.SendComm(cmd);
								modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> AT+CLCK=\"SC\",0,\"****\"\\r\r\n";
								
								this.statusUpdateMessage = new Hashtable();
								this.statusUpdateMessage.Add("PacketName","StatusUpdate");
								this.statusUpdateMessage.Add("Status", "Removing PIN code from SIM card...");
								this.PostMessageToHost(this.statusUpdateMessage);

								modemPortInfoList[0].lastSendTime = DateTime.Now;
								modemPortInfoList[0].modemState = ModemState.RemovePincode;
							}
						}
					}
					else if(receiveline.ToUpperInvariant().Contains("ERROR"))
					{
						// An ERROR to the query is not final: the flow tries to turn the lock off
						// anyway.
						string cmd = "AT+CLCK=\"SC\",0,\"" + modemPortInfoList[0].pinCode + "\"\r";
						modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
						modemPortInfoList[0].modemCommunication.SendComm(cmd);
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> AT+CLCK=\"SC\",0,\"****\"\\r\r\n";
						
						this.statusUpdateMessage = new Hashtable();
						this.statusUpdateMessage.Add("PacketName","StatusUpdate");
						this.statusUpdateMessage.Add("Status", "Removing PIN code from SIM card...");
						this.PostMessageToHost(this.statusUpdateMessage);

						modemPortInfoList[0].lastSendTime = DateTime.Now;
						modemPortInfoList[0].modemState = ModemState.RemovePincode;
					}
					#endregion
				}
				// -----------------------------
				// End of pincode check
				// -----------------------------

				else if(modemPortInfoList[0].modemState == ModemState.RemovePincode)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					// The final reply decides the outcome: ERROR fails and OK succeeds.
					if(receiveline.ToUpperInvariant().Contains("ERROR"))
						modemPortInfoList[0].modemState = ModemState.Error;
					if(receiveline.ToUpperInvariant().Contains("OK"))
						modemPortInfoList[0].modemState = ModemState.Done;
				}
				
				// -----------------------------
				// Start of modem testing done
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.Done)
				{
					gsmModemTestResult = GsmModemTestResult.Success;

					// Set on every path into Done, including the case where the lock was already
					// off.
					resultPincodeDisabled = true;

					modemPortInfoList[0].modemCommunication.ClosePort();
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";

					result = "DONE";
				}
				// -----------------------------
				// End of modem mode done
				// -----------------------------

				else if(modemPortInfoList[0].modemState == ModemState.Error)
				{
					modemPortInfoList[0].modemCommunication.ClosePort();
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";

					result = "ERROR";
				}

				// -----------------------------
				// Check timeout
				// -----------------------------
				{
					// Uses the 15 s span at every step. It sets "ERROR" without changing the
					// state, since StateMachine stops polling on that result.
					if(DateTime.Now.Subtract(modemPortInfoList[0].lastSendTime) > sendTimeoutSingleBaudrate)
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Timeout\r\n";

						modemPortInfoList[0].modemCommunication.ClosePort();

						result = "ERROR";
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";
					}
				}
			}
			catch(Exception exp)
			{
				// Any exception ends the flow with "ERROR" and the message in the log.
				modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + exp.Message + "\r\n";
				result = "ERROR";
			}

			return result;
		}


		/// <summary>
		/// Setup for writing a phone number on one port. The PIN comes from the command's "PINCode"
		/// entry, and resultPhoneNumber is cleared.
		/// </summary>
		public void WritePhoneNumberToSIM(string modemPort, string phoneNumber, string modemLogon)
		{
			this.modemPortInfoList = new ModemPortInfo[1];
			this.modemPortInfoList[0] = new ModemPortInfo();
			this.modemPortInfoList[0].modemPort = modemPort;
			// Trimmed because the first character decides the number type in the write command.
			this.modemPortInfoList[0].phoneNumber = phoneNumber.Trim();
			this.modemPortInfoList[0].pinCode = GetHashtableValue(testCommand, "PINCode", "");

			this.modemPortInfoList[0].modemInfo.port = modemPort;

			this.modemPortInfoList[0].modemCommunication.WriteTimeout = 1000;
			this.resultPhoneNumber = "";
			this.modemPortInfoList[0].modemState = ModemState.Started;

			modemPortInfoList[0].modemLogon = modemLogon;
			modemPortInfoList[0].modemLogonParameters = GetModemLogonParameters(modemLogon);
			modemPortInfoList[0].modemCommunication.LogonTriggerList = GetModemLogonTriggerList(modemLogon);

			testStarted = true;
		}

		/// <summary>
		/// One step of the phone number flow on entry 0. It shares the reset, logon and PIN steps
		/// with RemovePinCode(), then selects the own-number phonebook, writes entry 1 and reads
		/// the number back with AT+CNUM. It returns progress text or "" while running and "DONE" or
		/// "ERROR" at the end.
		/// </summary>
		public string WritePhoneNumberToSIM()
		{
			string result = "";

			try
			{
				// -----------------------------
				// Start of modem testing
				// -----------------------------
				if(modemPortInfoList[0].modemState == ModemState.Started)
				{
					modemPortInfoList[0].gsmModemErrorDetected = false;
					string modemPort = modemPortInfoList[0].modemPort;
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Open port: " + modemPort + "\r\n";
					try
					{
						modemPortInfoList[0].modemCommunication.OpenPort(modemPort);
					}
					catch(Exception exp)
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + exp.Message + "\r\n";
					}
					if(modemPortInfoList[0].modemCommunication.IsPortOpen)
					{
						if(modemPortInfoList[0].modemLogon == "")
						{
							gsmModemTestResult = GsmModemTestResult.ModemNotFound;
							// Same combined reset as the PIN removal flow.
							string initString = "AT&FE0\r";
							modemPortInfoList[0].modemCommunication.SendComm(initString);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + initString.Replace("\r","\\r") + "\r\n";

							this.statusUpdateMessage = new Hashtable();
							this.statusUpdateMessage.Add("PacketName","StatusUpdate");
							this.statusUpdateMessage.Add("Status", "Write phone number, initializing modem...");

							modemPortInfoList[0].lastSendTime = DateTime.Now;
							result = "Open " + modemPortInfoList[0].modemPort + " with " + baudrateList[modemPortInfoList[0].baudrateIndex] + " baud";
							modemPortInfoList[0].modemState = ModemState.Reset;
						}
						else
						{
							result = "Open " + modemPortInfoList[0].modemPort + " with " + baudrateList[modemPortInfoList[0].baudrateIndex] + " baud";
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Logon parameters: " + modemPortInfoList[0].modemLogon + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							modemPortInfoList[0].modemState = ModemState.ModemLogon;
						}
					}
					else
					{
						modemPortInfoList[0].modemInfo.title = modemPortInfoList[0].modemInfo.title + " - port not accessible";

						result = "ERROR";
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + result + "\r\n";

						modemPortInfoList[0].modemState = ModemState.Error;
					}
				}
				// -----------------------------
				// End of modem connect test
				// -----------------------------

				// -----------------------------
				// Start of modem logon
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.ModemLogon)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine(false, true);
					if(receiveline != "")
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

						string receivedParameter = "";
						foreach(string triggerParameter in modemPortInfoList[0].modemLogonParameters.Keys)
						{
							if(receiveline.ToLowerInvariant().Contains(triggerParameter.ToLowerInvariant()))
							{
								receivedParameter = triggerParameter;
								if((string)modemPortInfoList[0].modemLogonParameters[triggerParameter] != "")
								{
									string cmd = (string)modemPortInfoList[0].modemLogonParameters[triggerParameter] + "\r\n";
									modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
									modemPortInfoList[0].modemCommunication.SendComm(cmd);
									modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
								}
								modemPortInfoList[0].lastSendTime = DateTime.Now;
								break;
							}
						}

						if(receivedParameter != "")
							modemPortInfoList[0].modemLogonParameters.Remove(receivedParameter);

						if(modemPortInfoList[0].modemLogonParameters.Count == 0)
						{
							gsmModemTestResult = GsmModemTestResult.ModemNotFound;
							string initString = "AT&FE0\r";
							modemPortInfoList[0].modemCommunication.SendComm(initString);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + initString.Replace("\r","\\r") + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							modemPortInfoList[0].modemState = ModemState.Reset;
						}
					}
				}
				// -----------------------------
				// End of modem logon
				// -----------------------------

				// -----------------------------
				// Start of init modem
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.Reset)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
						if(receiveline.ToUpperInvariant().Contains("OK") || receiveline.ToUpperInvariant().Contains("ERROR"))
						{
							string cmd = "AT+CPIN?\r";
							modemPortInfoList[0].modemCommunication.SendComm(cmd);
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							result = " - OK\r\nPincode Request";
							modemPortInfoList[0].modemState = ModemState.RequestPincode;
						}
					}
				}
				// -----------------------------
				// End of init modem
				// -----------------------------


				// -----------------------------
				// Start of pincode request
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.RequestPincode)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					if(receiveline.ToUpperInvariant().Contains("READY"))
					{
						if(modemPortInfoList[0].searchMode)
							modemPortInfoList[0].modemState = ModemState.Done;
						else
							modemPortInfoList[0].modemState = ModemState.PincodeHandled;
					}
					else if(receiveline.ToUpperInvariant().Contains("SIM PIN"))
					{
						modemPortInfoList[0].modemInfo.pincodeRequired = true;
						if(modemPortInfoList[0].searchMode)
							modemPortInfoList[0].modemState = ModemState.Done;
						else if(modemPortInfoList[0].pinCode != "")
						{
							string cmd = "AT+CPIN=\"" + modemPortInfoList[0].pinCode + "\"\r";
							modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
							modemPortInfoList[0].modemCommunication.SendComm(cmd);
							gsmModemTestResult = GsmModemTestResult.PincodeRequired;
							modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> AT+CPIN=\"****\"\\r\r\n";
							modemPortInfoList[0].lastSendTime = DateTime.Now;
							result = " - " + receiveline + "\r\nSend pincode";
							modemPortInfoList[0].modemState = ModemState.SendPincode;
						}
						else
						{
							modemPortInfoList[0].resultString = "Failed, PIN code required";
							modemPortInfoList[0].modemState = ModemState.Error;
						}
					}
				}
				// -----------------------------
				// End of pincode request
				// -----------------------------

				// -----------------------------
				// Start of send pincode
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.SendPincode)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					if(receiveline.ToUpperInvariant().StartsWith("OK"))
					{
						modemPortInfoList[0].modemState = ModemState.PinWaiting;
						modemPortInfoList[0].pinWaitingStart = DateTime.Now;
					}
					else if(receiveline.ToUpperInvariant().Contains("ERROR"))
					{
						modemPortInfoList[0].resultString = "Failed, PIN code required";
						modemPortInfoList[0].modemState = ModemState.Error;
					}
				}
				// -----------------------------
				// End of send pincode
				// -----------------------------

				// -----------------------------
				// Start of pincode waiting
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.PinWaiting)
				{
					modemPortInfoList[0].lastSendTime = DateTime.Now;
					if(IsTimeout(ref modemPortInfoList[0].pinWaitingStart, pinWaitingTimeout))
						modemPortInfoList[0].modemState = ModemState.PincodeHandled;
				}
				// -----------------------------
				// End of pincode waiting
				// -----------------------------

				// -----------------------------
				// Start of pincode handling
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.PincodeHandled)
				{
					// Selects the phonebook that the following AT+CPBW writes into.
					string cmd = "AT+CPBS=\"ON\"\r";
					modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
					modemPortInfoList[0].modemCommunication.SendComm(cmd);
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";

					this.statusUpdateMessage = new Hashtable();
					this.statusUpdateMessage.Add("PacketName","StatusUpdate");
					this.statusUpdateMessage.Add("Status", "Writing GSM number to SIM card...");
					// Posted once here; the same table is posted again after each later command.
					this.PostMessageToHost(this.statusUpdateMessage);

					modemPortInfoList[0].lastSendTime = DateTime.Now;
					modemPortInfoList[0].modemState = ModemState.SetPhonebookOwnNumber;
				}
				// -----------------------------
				// End of pincode handling
				// -----------------------------
				
				else if(modemPortInfoList[0].modemState == ModemState.SetPhonebookOwnNumber)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					// OK and ERROR are tested in separate ifs, so a line containing both ends in
					// Error.
					if(receiveline.ToUpperInvariant().Contains("OK"))
					{
						string cmd = "";
						// A number starting with '+' is written with type 145, any other with 129.
						// For example, "+123" gives AT+CPBW=1,"+123",145,"Voice".
						if(modemPortInfoList[0].phoneNumber.StartsWith("+"))
							cmd = "AT+CPBW=1,\"" + modemPortInfoList[0].phoneNumber + "\",145,\"Voice\"\r";
						else
							cmd = "AT+CPBW=1,\"" + modemPortInfoList[0].phoneNumber + "\",129,\"Voice\"\r";
						modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
						modemPortInfoList[0].modemCommunication.SendComm(cmd);
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
						this.PostMessageToHost(this.statusUpdateMessage);

						modemPortInfoList[0].lastSendTime = DateTime.Now;
						modemPortInfoList[0].modemState = ModemState.WritePhoneNumber;
					}
					if(receiveline.ToUpperInvariant().Contains("ERROR"))
						modemPortInfoList[0].modemState = ModemState.Error;
				}
				else if(modemPortInfoList[0].modemState == ModemState.WritePhoneNumber)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";

					if(receiveline.ToUpperInvariant().Contains("OK"))
					{
						// The number is read back so the host receives what the SIM now reports.
						string cmd = "AT+CNUM\r";
						modemPortInfoList[0].modemCommunication.DiscardReceiveBuffer();
						modemPortInfoList[0].modemCommunication.SendComm(cmd);
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "> " + cmd.Replace("\r","\\r") + "\r\n";
						this.PostMessageToHost(this.statusUpdateMessage);

						modemPortInfoList[0].lastSendTime = DateTime.Now;
						modemPortInfoList[0].modemState = ModemState.RequestGsmNumber;
					}
					if(receiveline.ToUpperInvariant().Contains("ERROR"))
						modemPortInfoList[0].modemState = ModemState.Error;
				}
				else if(modemPortInfoList[0].modemState == ModemState.RequestGsmNumber)
				{
					string receiveline = modemPortInfoList[0].modemCommunication.ReceiveCommLine();
					if(receiveline.StartsWith("^"))
						receiveline = "";
					if(receiveline != "")
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "< " + receiveline.Replace("\r","\\r").Replace("\n","\\n") + "\r\n";
						if(receiveline.ToUpperInvariant().Contains("+CNUM:"))
						{
							// Unlike the test flow, this splits on ':' and ','. "+CNUM:
							// \"Voice\",\"+123\",145" gives a third part "\"+123\"", which is
							// trimmed to "+123".
							string[] cnum = receiveline.Split(':',',');
							// Each +CNUM line overwrites the value, so the last one before OK is
							// reported.
							if(cnum.Length >= 3)
								this.resultPhoneNumber = cnum[2].Trim(' ','\t','"');
						}
						else if(receiveline.ToUpperInvariant().Contains("OK"))
						{
							// OK after the number lines ends the flow successfully, even when no
							// number was parsed.
							modemPortInfoList[0].modemState = ModemState.Done;
						}
						else if(receiveline.ToUpperInvariant().Contains("ERROR"))
							modemPortInfoList[0].modemState = ModemState.Error;
					}
				}
				// -----------------------------
				// Start of modem testing done
				// -----------------------------
				else if(modemPortInfoList[0].modemState == ModemState.Done)
				{
					gsmModemTestResult = GsmModemTestResult.Success;

					modemPortInfoList[0].modemCommunication.ClosePort();
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";

					result = "DONE";
				}
				// -----------------------------
				// End of modem mode done
				// -----------------------------

				else if(modemPortInfoList[0].modemState == ModemState.Error)
				{
					modemPortInfoList[0].modemCommunication.ClosePort();
					modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";

					result = "ERROR";
				}

				// -----------------------------
				// Check timeout
				// -----------------------------
				{
					// Same 15 s timeout rule as the PIN removal flow; the state is left unchanged
					// because polling stops on "ERROR".
					if(DateTime.Now.Subtract(modemPortInfoList[0].lastSendTime) > sendTimeoutSingleBaudrate)
					{
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Timeout\r\n";

						modemPortInfoList[0].modemCommunication.ClosePort();

						result = "ERROR";
						modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- Port closed\r\n";
					}
				}
			}
			catch(Exception exp)
			{
				modemPortInfoList[0].logString = modemPortInfoList[0].logString + "- " + exp.Message + "\r\n";
				result = "ERROR";
			}

			return result;
		}
		#endregion Methods
	}
}
