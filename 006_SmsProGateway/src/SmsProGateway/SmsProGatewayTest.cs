/*
 * Runs one connection and login test against an SMS gateway on a background thread and answers
 * with a single result message. Run starts the thread and calls StateMachine every 250 ms until
 * the thread is stopping. StateMachine opens the connection and sends an authentication request,
 * waits for the reply, then asks for the SIM configuration and reports the SIM groups and cards it
 * finds. SendResponseRecord builds the reply from the original command's fields and calls Stop,
 * which ends the loop. CheckTracelog drains the connection's traffic lines into logString, and
 * that text is returned as the result log.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmsProGateway
{
	public class SmsProGatewayTest : Weldador.ThreadBase
	{
		/// <summary>
		/// Each tick of StateMachine handles exactly one of these states; the two wait states move
		/// on only on a reply or a timeout.
		/// </summary>
		enum State
		{
			Idle,
			WaitForAuthenticationResponse,
			WaitForSIMConfigRequestResponse
		}

		/// <summary>
		/// The incoming request: it supplies the connection details and is also echoed back into
		/// the reply by SendResponseRecord.
		/// </summary>
		Hashtable testCommand;

		State state = State.Idle;
	
		IpCommunication ipConnection = null;		
		/// <summary>
		/// Running trace of the connection traffic, with sent lines marked "&gt; ", received lines
		/// "&lt; " and other lines "- ". Failure results send it as their log.
		/// </summary>
		string logString = "";

		/// <summary>
		/// Time the last request was sent; both wait states measure their 5 second timeout from
		/// this value, so it is reset right after each SendPacket.
		/// </summary>
		DateTime sendTransmitTime = DateTime.Now;

		public SmsProGatewayTest(Hashtable testCommand) : base("", "")
		{
			this.testCommand = testCommand;
		}

		/// <summary>
		/// An exception from StateMachine is logged and the loop carries on. The loop ends only
		/// when Stopping turns true, which SendResponseRecord causes through Stop. The sleep is
		/// skipped once stopping so the thread ends at once.
		/// </summary>
		public void Run()
		{
			Start();
			while(!Stopping)
			{
				try
				{
					StateMachine();
				}
				catch(Exception ex)
				{
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}

				if (!Stopping)
				{
					System.Threading.Thread.Sleep(250);
				}
			}

			SetStopped();
		}

		private void StateMachine()
		{
			try
			{
				// On the first tick ipConnection is still null, so this collects nothing until the
				// port has been opened.
				CheckTracelog();

				if (state == State.Idle)
				{
					// Any other Command value answers with code 1 and stops without opening a
					// connection.
					if (GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand")
					{
						string connectionString = GetHashtableValue(testCommand, "ConnectionString", "");
						string username = GetHashtableValue(testCommand, "UserName", "");
						string password = GetHashtableValue(testCommand, "Password", "");

						// Open port
						ipConnection = new IpCommunication();
						// connectionString has the form "host:port", as the wizard page builds it.
						ipConnection.OpenPort(connectionString);

						if (ipConnection.IsPortOpen)
						{
							Hashtable authenticationRequest = new Hashtable();
							authenticationRequest.Add("method", "authentication");
							authenticationRequest.Add("client_id", username);
							authenticationRequest.Add("server_password", password);

							// The request is a JSON object with method, client_id and
							// server_password.
							ipConnection.SendPacket(JSON.JsonEncode(authenticationRequest));
							sendTransmitTime = DateTime.Now;

							state = State.WaitForAuthenticationResponse;
						}
						else
						{
							SendResponseRecord(1, "Connection to the HyperMedia SMS PRO Gateway failed. Check host name, ip number or server port", logString, "", "");
						}
					}
					else
					{
						SendResponseRecord(1, "Unknown command", "", "", "");
					}
				}
				else if (state == State.WaitForAuthenticationResponse)
				{
					// Polled once per tick; null means no complete packet yet, so the state is
					// kept until a reply arrives or the timeout fires.
					string jsonReceived = ipConnection.GetJsonPacket();

					CheckTracelog();

					if (jsonReceived != null)
					{
						object jsonResult = JSON.JsonDecode(jsonReceived);

						if (jsonResult != null)
						{
							// Only a JSON object decoded as a Hashtable is examined; any other
							// JSON value is ignored and the wait goes on.
							if (jsonResult.GetType() == typeof(System.Collections.Hashtable))
							{
								Hashtable jsonHashtable = (Hashtable)jsonResult;

								string methodReply = "";
								string reply = "";
								// Stays -1 when error_code is absent or cannot be parsed, and that
								// value is what GetSmsProErrorText then receives.
								short result = -1;

								if (jsonHashtable.ContainsKey("method_reply"))
								{
									methodReply = (string)jsonHashtable["method_reply"];

									// Read reply value
									if (jsonHashtable.ContainsKey("reply"))
										reply = (string)jsonHashtable["reply"];

									// Read hex result value
									if (jsonHashtable.ContainsKey("error_code"))
									{
										try
										{
											// error_code is read as hex text, so "1A" gives 26.
											// Text that is not hex or does not fit in an Int16
											// throws, the exception is swallowed, and result keeps
											// -1.
											result = Convert.ToInt16((string)jsonHashtable["error_code"], 16);
										}
										catch
										{
										}
									}

									// Success needs both method_reply "authentication" and reply
									// "ok". Any other reply that has a method_reply fails with
									// code 1.
									if (methodReply == "authentication" && reply == "ok")
									{
										Hashtable mapRoutingsRequest = new Hashtable();
										mapRoutingsRequest.Add("method", "get_sim_config");
									
										ipConnection.SendPacket(JSON.JsonEncode(mapRoutingsRequest));
										sendTransmitTime = DateTime.Now;

										state = State.WaitForSIMConfigRequestResponse;
									}
									else
									{
										string failedText = "Error: " + SmsProGateway.GetSmsProErrorText(result);
										logString = logString + failedText + "\r\n";

										// The port is closed before CheckTracelog, so trace lines
										// produced while closing are also in the log sent with the
										// failure.
										ipConnection.ClosePort();

										CheckTracelog();

										SendResponseRecord(1, failedText, logString, "", "");
									}
								}
							}
						}
					}

					// A reply that never comes ends the test with code 1 and the trace collected
					// so far.
					if (IsTimeout(ref sendTransmitTime, new TimeSpan(0, 0, 5)))
					{
						SendResponseRecord(1, "Timeout error, could not log in to the HyperMedia SMS PRO Gateway", logString, "", "");
					}
				}
				else if (state == State.WaitForSIMConfigRequestResponse)
				{
					try
					{
						// In this state every outcome reports code 0, because the login has
						// already succeeded. That covers a config reply, a different reply, a
						// timeout and an exception.
						string jsonReceived = ipConnection.GetJsonPacket();

						CheckTracelog();

						if (jsonReceived != null)
						{
							object jsonResult = JSON.JsonDecode(jsonReceived);

							if (jsonResult != null)
							{
								if (jsonResult.GetType() == typeof(System.Collections.Hashtable))
								{
									Hashtable jsonHashtable = (Hashtable)jsonResult;

									string methodReply = "";

									if (jsonHashtable.ContainsKey("method_reply"))
									{
										methodReply = (string)jsonHashtable["method_reply"];
									}

									if (methodReply == "get_sim_config")
									{
										SortedList<string, string> sipResourceGroups = new SortedList<string, string>();
										SortedList<string, string> sipResources = new SortedList<string, string>();

										// Get resource groups
										if (jsonHashtable.ContainsKey("sim_config"))
										{
											// List of all resource groups
											if (jsonHashtable["sim_config"] != null)
											{
												object hashtableValue = jsonHashtable["sim_config"];

												if (hashtableValue.GetType() == typeof(Hashtable))
												{
													// sim_config is expected to be an object keyed by
													// SIM card id, each value an object with an optional
													// "group" string. For example
													// {"s1":{"group":"g1"},"s2":{"group":"g1"}} gives
													// cards s1 and s2 and the single group g1.
													Hashtable simConfig = (Hashtable)hashtableValue;

													// All resource groups
													foreach(string sipResourceId in simConfig.Keys)
													{
														// Add resource to resource list
														if (!sipResourceGroups.ContainsKey(sipResourceId))
															sipResources.Add(sipResourceId, sipResourceId);

														// Parse routings
														if (simConfig.ContainsKey(sipResourceId) && simConfig[sipResourceId] != null)
														{
															hashtableValue = simConfig[sipResourceId];

															if (hashtableValue.GetType() == typeof(Hashtable))
															{
																Hashtable simResource = (Hashtable)hashtableValue;
														
																// Read SIP resource group ID
																if (simResource.ContainsKey("group") && simResource["group"] != null)
																{
																	string sipResourceGroup = (string)simResource["group"];
			
																	// The ContainsKey check collapses groups shared by
																	// several cards, and SortedList keeps both
																	// collections ordered by key.
																	if (!sipResourceGroups.ContainsKey(sipResourceGroup))
																		sipResourceGroups.Add(sipResourceGroup, sipResourceGroup);
																}
															}
														}
													}
												}
											}
										}

										// Both lists are joined with tabs in sorted key order, for
										// example "s1\ts2". The wizard page splits the card list
										// on tabs.
										string simGroupList = "";
										string simCardList = "";

										foreach(string sipResourceGroup in sipResources.Keys)
										{
											if (simCardList != "")
												simCardList = simCardList + "\t";

											simCardList = simCardList + sipResourceGroup;
										}

										foreach(string sipResourceGroup in sipResourceGroups.Keys)
										{
											if (simGroupList != "")
												simGroupList = simGroupList + "\t";

											simGroupList = simGroupList + sipResourceGroup;
										}

										ipConnection.ClosePort();

										CheckTracelog();

										SendResponseRecord(0, "HyperMedia SMS PRO Gateway OK", "", simGroupList, simCardList);
									}
									else
									{
										// It's still OK, testing the get simcard allocation did not work, but the login did
										ipConnection.ClosePort();
	
										CheckTracelog();

										SendResponseRecord(0, "HyperMedia SMS PRO Gateway OK", "", "", "");
									}
								}
							}
						}

						if (IsTimeout(ref sendTransmitTime, new TimeSpan(0, 0, 5)))
						{
							// It's still OK, testing the get simcard allocation did not work, but the login did
							ipConnection.ClosePort();

							CheckTracelog();

							SendResponseRecord(0, "HyperMedia SMS PRO Gateway OK", "", "", "");
						}
					}
					catch
					{
						// It's still OK, testing the get simcard allocation did not work, but the login did
						ipConnection.ClosePort();

						CheckTracelog();

						SendResponseRecord(0, "HyperMedia SMS PRO Gateway OK", "", "", "");
					}
				}
			}
			catch(Exception ex)
			{
				// Any exception in the Idle or authentication states ends up here and reports code
				// 1 with the log followed by the exception message.
				SendResponseRecord(1, "HyperMedia SMS PRO Gateway test failed", logString + "\r\n" + ex.Message, "", "");
			}
		}

		/// <summary>
		/// Destination is set to the command's CommandSource so the reply returns to whoever sent
		/// the request. CommandResult is "0" for success and "1" for failure. Stop is called after
		/// posting, so each path that ends the test also ends Run's loop.
		/// </summary>
		private void SendResponseRecord(int responseCode, string responseText, string responseLog, string simGroupList, string simCardList)
		{
			Hashtable messageToHost = new Hashtable();

			messageToHost.Add("Command", GetHashtableValue(testCommand, "Command", ""));
			messageToHost.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
			messageToHost.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
			messageToHost.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
			messageToHost.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
			messageToHost.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
			messageToHost.Add("CommandResult", responseCode.ToString());
			messageToHost.Add("SIMGroupList", simGroupList);
			messageToHost.Add("SIMCardList", simCardList);
			messageToHost.Add("CommandResultText", responseText);
			messageToHost.Add("CommandResultLog", responseLog);
			
			PostMessageToHost(messageToHost);

			Stop();
		}

		private void CheckTracelog()
		{
			if (ipConnection != null)
			{
				// Keeps reading until GetCommunicationLine returns null, draining every queued
				// line on each call.
				for(CommunicationLine communicationLine = ipConnection.GetCommunicationLine(); communicationLine != null; communicationLine = ipConnection.GetCommunicationLine())
				{
					switch (communicationLine.communicationType)
					{
						case CommunicationType.Send:
						{
							logString = logString + "> " + communicationLine.communicationLog + "\r\n";
							break;
						}
						case CommunicationType.Receive:
						{
							logString = logString + "< " + communicationLine.communicationLog + "\r\n";
							break;
						}
						default:
						{
							logString = logString + "- " + communicationLine.communicationLog + "\r\n";
							break;
						}
					}
				}
			}
		}
	}
}
