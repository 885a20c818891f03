/*
 * Runs one gateway account test on a worker loop and reports the outcome to the host as a
 * hashtable. Run calls StateMachine every 250 ms until stopping. StateMachine reads the command
 * hashtable given to the constructor and takes one of two paths: it sends a test message through
 * the ClickatellApi Platform REST call, or it requests an HTTP API auth URL through
 * TestClickatellHttpApiAccount. It then posts a result and calls Stop. The logString field is
 * shared between these methods: the HTTP test resets and fills it, the Platform branch appends
 * trace lines, and StateMachine copies it into CommandResultLog.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;

using Weldador;


namespace ClickatellGateway {
    public class ClickatellGatewayTest : ThreadBase {
        /// <summary>
        /// Request data, read by key: Command, API, RestAPIKey, ToAddress, MessageText,
        /// ClickatellUrl, CommandSource, GatewayTestCommand, PluginName and PluginType; a missing
        /// key reads as an empty string through the GetHashtableValue default.
        /// </summary>
        Hashtable testCommand;
        /// <summary>
        /// Accumulated protocol trace; the Platform branch only appends to it, while
        /// TestClickatellHttpApiAccount clears it first.
        /// </summary>
        String logString = "";

        /// <summary>
        /// Only stores the command; nothing is sent until Run is called.
        /// </summary>
        public ClickatellGatewayTest(Hashtable testCommand) : base("", "") {
            this.testCommand = testCommand;
        }

        /// <summary>
        /// Blocks the caller; an exception from a pass is posted to the event log instead of ending
        /// the loop, and the sleep is skipped once stopping so shutdown is not delayed by 250 ms.
        /// </summary>
        public void Run() {
            Start();

            while (this.Stopping == false) {
                try {
                    StateMachine();
                } catch (Exception ex) {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }
                if (!this.Stopping)
                    Thread.Sleep(250);
            }
            SetStopped();
        }

        /// <summary>
        /// Process commands
        /// </summary>
        private void StateMachine() {
            //
            // Process commands
            //
            Hashtable commandResult = new Hashtable();
            try {
                // Only the "GatewayTestCommand" command is handled; any other value gets the
                // "Unknown command" reply in the else branch.
                if (GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand") {
                    // Any API value other than "Platform", including a missing one, falls through
                    // to the HTTP API authentication test.
                    if (GetHashtableValue(testCommand, "API", "") == "Platform") {

                        //
                        // Tests the Platform REST API Account
                        //
                        String authKey = GetHashtableValue(testCommand, "RestAPIKey", "");
                        String phone = GetHashtableValue(testCommand, "ToAddress", "");
                        String text = GetHashtableValue(testCommand, "MessageText", "");

                        ClickatellApi.SendResult result = ClickatellApi.platformRestApiSendMessage(authKey, phone, "", text, "", null, 30);

                        // Only a Sent status gives CommandResult "0"; SendError and every other
                        // status report "1".
                        if (result.statusCode == ClickatellApi.StatusCode.Sent) {
                            commandResult.Add("CommandResult", "0");
                            commandResult.Add("CommandResultText", "Message accepted by Clickatell.");
                        } else if (result.statusCode == ClickatellApi.StatusCode.SendError) {
                            commandResult.Add("CommandResult", "1");
                            commandResult.Add("CommandResultText", "Error: " + result.errorMessage);
                        } else {
                            commandResult.Add("CommandResult", "1");
                            commandResult.Add("CommandResultText", "Unknown error");

                        }
                        // Each trace entry is prefixed ">" for sent, "<" for received and "-" for
                        // information; an entry of any other type adds only a blank line and its
                        // text is dropped.
                        foreach (ClickatellApi.TraceLog traceLog in result.traceLogList) {
                            if (traceLog.logType == ClickatellApi.TraceLogType.Send) {
                                logString += "> " + traceLog.logString + Environment.NewLine;
                            } else if (traceLog.logType == ClickatellApi.TraceLogType.Receive) {
                                logString += "< " + traceLog.logString + Environment.NewLine;
                            } else if (traceLog.logType == ClickatellApi.TraceLogType.Information) {
                                logString += "- " + traceLog.logString + Environment.NewLine;
                            } else {
                                logString += Environment.NewLine;
                            }
                        }

                    } else {
                        //
                        // Tests the Clickatell HTTP API Account by simply performing an /auth 
                        //

                        String authenticationCommand = GetHashtableValue(testCommand, "ClickatellUrl", "");

                        int result = TestClickatellHttpApiAccount(authenticationCommand);

                        // The HTTP test's -1, 0 or 1 is stored as text; -1 means no line began
                        // with OK: or ERR:, for example on an empty response body.
                        commandResult.Add("CommandResult", result.ToString());

                        if (result == -1) {
                            commandResult.Add("CommandResultText", "Unknown command.");

                        } else if (result == 0) {
                            // Message successfully sent
                            commandResult.Add("CommandResultText", "Clickatell HTTP API account OK.");

                        } else {
                            // Error
                            commandResult.Add("CommandResultText", "Clickatell HTTP API account test failed.");

                        }
                    }
                    // These keys are added after the branch-specific result keys, so each key
                    // appears once per reply.
                    commandResult.Add("CommandResultLog", logString);
                    commandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    commandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    // Destination takes the CommandSource value.
                    commandResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    // ConnectorTestCommand is filled from the "GatewayTestCommand" key, not from
                    // "Command".
                    commandResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                    commandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    commandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                    PostMessageToHost(commandResult);

                } else {
                    commandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    commandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    commandResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    commandResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                    commandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    commandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                    commandResult.Add("CommandResult", "1");
                    commandResult.Add("CommandResultText", "Unknown command");
                    commandResult.Add("CommandResultLog", "");
                    PostMessageToHost(commandResult);

                }
                this.Stop();

            } catch (Exception ex) {
                //
                // Report error
                //
                commandResult.Clear();
                commandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                commandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                commandResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                commandResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                commandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                commandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                commandResult.Add("CommandResult", "1");
                commandResult.Add("CommandResultText", "Clickatell test failed");
                commandResult.Add("CommandResultLog", logString + "\r\n" + ex.Message);

                // Here Stop comes before posting; if PostMessageToHost throws, the exception
                // reaches Run, which logs it.
                this.Stop();
                PostMessageToHost(commandResult);
            }
        }

        /// <summary>
        /// Test Clickatell HTTP API session by send a authentication command
        /// </summary>
        /// <param name="authenticationCommand">Authentication command</param>
        /// <returns>Command result: 0=OK, 1=Error or -1=Unknown</returns>
        public int TestClickatellHttpApiAccount(string authenticationCommand) {
            // Stays -1 when the response contains neither an OK: nor an ERR: line.
            int commandResult = -1;
            try {
                logString = "";

                // A malformed URL throws UriFormatException here, which the catch turns into
                // result 1.
                Uri address = new Uri(authenticationCommand);
                WebRequest request = WebRequest.Create(address);

                logString = authenticationCommand + "\r\n";

                // Get response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // Get Reply
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string sLine = reader.ReadLine();

                // Loop through the response stream to the end
                while (sLine != null) {
                    logString += "\r\n" + sLine + "\r\n";

                    // The prefix match is case-insensitive, and later lines override earlier ones,
                    // so the last matching line wins: "OK: x" followed by "ERR: 001" returns 1.
                    if (sLine.ToUpperInvariant().StartsWith("OK:")) {
                        commandResult = 0;

                    } else if (sLine.ToUpperInvariant().StartsWith("ERR:")) {
                        commandResult = 1;
                    }

                    // Read on...
                    sLine = reader.ReadLine();
                }
                reader.Close();
            } catch (Exception ex) {
                // Any failure, such as a bad URI, a network error or a WebException that
                // GetResponse throws for an HTTP error status, yields 1, and the message is
                // appended to the log.
                commandResult = 1;
                logString += "\r\n" + ex.Message;
            }
            return commandResult;
        }


        /// <summary>
        /// Build authentication command string for Clickatell HTTP API
        /// </summary>
        public static string MakeClickatellAuthenticationString(String host, String apiId, String userName, String password) {
            String str = "";

            // If no protocol speficed in host add HTTP(s)
            if (!host.ToLowerInvariant().StartsWith("http://") && !host.ToLowerInvariant().StartsWith("https://")) {
                str += "https://";
            }

            str += host + "/http/auth";
            // Each value is URL-encoded so spaces or ampersands in credentials cannot break the
            // query; for example, "a b&c" becomes "a+b%26c".
            str += "?api_id=" + System.Web.HttpUtility.UrlEncode(apiId);
            str += "&user=" + System.Web.HttpUtility.UrlEncode(userName);
            str += "&password=" + System.Web.HttpUtility.UrlEncode(password);

            return str;
        }

    }
}
