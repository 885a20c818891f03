/*
 * Runs a one-shot check of an SMPP server account: it reads connection and login settings from a
 * command hashtable, opens a connection, sends a bind, and reports whether the server accepted it.
 * Run calls StateMachine every 250 ms, and the state field moves from Idle, where the bind is
 * sent, to WaitForTransmitBindResponse, where replies and a five-second timeout are handled. When
 * transceiver mode is set to the fallback value, a rejected or silent bind_transceiver is retried
 * once as bind_transmitter on a new connection. Every outcome goes through SendResponseRecord,
 * which posts a result hashtable to the host and calls Stop. CheckTracelog drains the connection's
 * trace lines into logString, which is sent back with failure results.
 */
#region Using Directives

using System;
using System.Collections;
using Weldador;


#endregion

namespace SmppGateway
{
    /// <summary>
    /// Class SmppGatewayTest. Tests the connection and login to an SMPP server.
    /// </summary>
    public class SmppGatewayTest : ThreadBase
    {
        #region Private variables
        /// <summary>
        /// Hashtable containing the test command
        /// </summary>
        private Hashtable testCommand;

        /// <summary>
        /// Use the Transport Layer Security (TLS) encryption protocol.
        /// </summary>
        private bool useTls = false;

        /// <summary>
        /// Starts at Idle, the enum's first member and so the field's default value; set to
        /// WaitForTransmitBindResponse once a bind packet has been sent.
        /// </summary>
        private State state;

        /// <summary>
        /// Created in the Idle step; CheckTracelog does nothing while this is still null, so
        /// calling it before a command is handled is harmless.
        /// </summary>
        private IpCommunication transmitConnection;

        /// <summary>
        /// True when the command's TransceiverMode is "1"; cleared when the fallback switches to
        /// bind_transmitter, which lets the BindTransmitterResp branch match the next reply.
        /// </summary>
        private bool transceiverMode;

        /// <summary>
        /// True only when TransceiverMode is "2": bind_transceiver is tried first, and a rejection
        /// or five seconds of silence leads to one retry with bind_transmitter. Cleared on that
        /// retry, so the fallback happens at most once.
        /// </summary>
        private bool testTransceiverMode = false;

        private SMPP smpp;

        /// <summary>
        /// Accumulated text of the test run: bind steps, error texts and trace lines, each ending
        /// in CRLF. Sent as CommandResultLog with failures; the success paths send an empty log.
        /// </summary>
        private string logString = "";

        private string connectionString = "";

        private string smppVersion = "";

        private string systemType = "";

        private string userName = "";

        private string password = "";

        private string addressRange = "";

        /// <summary>
        /// Time the last bind packet was sent; compared against a five-second limit while waiting
        /// for the bind reply and reset when the fallback bind is sent.
        /// </summary>
        private DateTime sendTransmitTime = DateTime.Now;
        #endregion

        #region SmppGatewayTest(Hashtable testCommand)
        /// <summary>
        /// The command hashtable is only stored here; it is read in the Idle step and again
        /// whenever a response record is built.
        /// </summary>
        public SmppGatewayTest(Hashtable testCommand) : base("", "")
        {
            this.testCommand = testCommand;
        }
        #endregion

        #region void Run()
        /// <summary>
        /// Thread body: after Start it calls StateMachine about every 250 ms until Stopping turns
        /// true, then marks the thread stopped. With the five-second bind timeout that is roughly
        /// 20 passes that look for a reply.
        /// </summary>
        public void Run()
        {
            Start();
            while (Stopping == false)
            {
                try
                {
                    StateMachine();
                }
                catch (Exception e)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventError, e.Message, e.ToString());
                }

                if (Stopping == false)
                {
                    // The pause is skipped once stopping, so SetStopped follows without delay.
                    System.Threading.Thread.Sleep(250);
                }
            }
            SetStopped();
        }
        #endregion


        #region StateMachine()
        /// <summary>
        /// Performs one step for the current state and returns; replies are looked for on later
        /// calls rather than waited for here. Any exception in a step becomes a failed result
        /// carrying the log so far plus the exception message.
        /// </summary>
        void StateMachine()
        {
            byte[] encodedPacket;
            SMPP.SmppDeliverRecord smppResp;
            // Built fresh on every call; only its bindTon and bindNpi values are used, as the type
            // of number and numbering plan in the bind packets.
            PluginData.GatewayInfo gatewayInfo = new PluginData.GatewayInfo(); 

            try
            {
                CheckTracelog();

                switch (state)
                {
                    // Only a command named GatewayTestCommand is acted on; any other name ends the
                    // test with result 1 and "Unknown command".
                    case State.Idle:
                        if (ThreadBase.GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand")
                        {
                            connectionString = ThreadBase.GetHashtableValue(testCommand, "ConnectionString", "");
                            useTls = ThreadBase.GetHashtableValue(testCommand, "UseTLS", "0") == "1";
                            smppVersion = ThreadBase.GetHashtableValue(testCommand, "SMPPVersion", "");
                            // TransceiverMode "1" binds as transceiver, "2" tries transceiver with
                            // transmitter fallback, and any other value binds as transmitter. For
                            // example "2" leaves transceiverMode false but sets
                            // testTransceiverMode, so the transceiver bind is still sent because
                            // the bind choice below checks either flag.
                            transceiverMode = ThreadBase.GetHashtableValue(testCommand, "TransceiverMode", "0") == "1";
                            // Test for transceiver mode fallback.
                            // Maybe all SMPP servers do not support transceiver mode all though they say so
                            if (ThreadBase.GetHashtableValue(testCommand, "TransceiverMode", "0") == "2") 
                            {
                                testTransceiverMode = true;
                            }
                            systemType = ThreadBase.GetHashtableValue(testCommand, "SystemType", "");
                            userName = ThreadBase.GetHashtableValue(testCommand, "UserName", "");
                            password = ThreadBase.GetHashtableValue(testCommand, "Password", "");
                            addressRange = ThreadBase.GetHashtableValue(testCommand, "AddressRange", "");

                            transmitConnection = new IpCommunication();

                            // Only the exact value "33" selects SMPP 3.3; empty, "34" or anything
                            // else uses 3.4. The other constructor arguments are the same in both
                            // branches.
                            if (smppVersion == "33")
                            {

                                smpp = new SMPP(SMPP.SMPPVersion.SMPP33, SMPP.DataCoding.GSMDefaultAlphabet, null, 0, SMPP.DataCoding.GSMDefaultAlphabet, null, SMPP.DataCoding.Binary, 5, 0, "", false, 0, 255);
                            }
                            else
                            {
                                smpp = new SMPP(SMPP.SMPPVersion.SMPP34, SMPP.DataCoding.GSMDefaultAlphabet, null, 0, SMPP.DataCoding.GSMDefaultAlphabet, null, SMPP.DataCoding.Binary, 5, 0, "", false, 0, 255);
                            }

                            // A failed open is detected through IsPortOpen rather than a return
                            // value, and the log gathered so far is returned with that failure.
                            transmitConnection.OpenPort(connectionString, useTls);
                            CheckTracelog();

                            if (transmitConnection.IsPortOpen)
                            {
                                if (transceiverMode || testTransceiverMode)
                                {
                                    logString += "Send bind_transceiver command\r\n";
                                    encodedPacket = smpp.GetBindTransceivePacket(userName, password, systemType, gatewayInfo.bindTon, gatewayInfo.bindNpi, addressRange);
                                }
                                else
                                {
                                    logString += "Send bind_transmitter command\r\n";
                                    encodedPacket = smpp.GetBindTransmitPacket(userName, password, systemType, gatewayInfo.bindTon, gatewayInfo.bindNpi);
                                }
                                // Recording the send time here starts the five-second timeout; the
                                // reply is read on later passes in the next state.
                                transmitConnection.SendPacket(encodedPacket);
                                sendTransmitTime = DateTime.Now;
                                state = State.WaitForTransmitBindResponse;
                            }
                            else
                            {
                                SendResponseRecord(1, "Connection to SMPP server failed. Check host name, ip number or server port", logString, false);
                            }
                        }
                        else
                        {
                            SendResponseRecord(1, "Unknown command", "", false);
                        }
                        break;

                    case State.WaitForTransmitBindResponse:
                        // Takes at most one received packet per pass; a null record, or one that
                        // is not a response, falls through to the timeout check.
                        smppResp = smpp.GetSmppResponseRecord(transmitConnection.GetSmppPacket());
                        CheckTracelog();
                        if (smppResp != null && smppResp.isResponse)
                        {
                            if (transceiverMode || testTransceiverMode)
                            {
                                if (smppResp.commandId == 0x80000009)
                                {// bind_transceiver_resp
                                    if (smppResp.commandStatus == SMPP.CommandStatus.ESME_ROK)
                                    {
                                        // On success the session is unbound and the unbind reply
                                        // read before closing, but that reply is not inspected.
                                        // TransceiverModeTestOk is reported as true only on this
                                        // path.
                                        encodedPacket = smpp.GetUnbindPacket();
                                        transmitConnection.SendPacket(encodedPacket);
                                        smpp.GetSmppResponseRecord(transmitConnection.GetSmppPacket());
                                        transmitConnection.ClosePort();
                                        CheckTracelog();
                                        SendResponseRecord(0, "SMPP server OK", "", true);
                                    }
                                    else if (testTransceiverMode)
                                    {
                                        // Fallback after a rejected bind_transceiver: a new
                                        // connection is opened and bind_transmitter sent, with
                                        // both mode flags cleared and the timer reset, so this
                                        // same state then waits for the transmitter reply.
                                        transmitConnection.ClosePort();
                                        transmitConnection.OpenPort(connectionString, useTls);
                                        CheckTracelog();
                                        if (transmitConnection.IsPortOpen)
                                        {
                                            logString += "Send bind_transmitter command\r\n";
                                            encodedPacket = smpp.GetBindTransmitPacket(userName, password, systemType, gatewayInfo.bindTon, gatewayInfo.bindNpi);
                                            transmitConnection.SendPacket(encodedPacket);
                                            sendTransmitTime = DateTime.Now;
                                            transceiverMode = false;
                                            testTransceiverMode = false;
                                            state = State.WaitForTransmitBindResponse;
                                        }
                                        else
                                        {
                                            SendResponseRecord(1, "Connection to SMPP server failed. Check host name, ip number or server port", logString, false);
                                        }
                                    }
                                    else
                                    {
                                        // A rejected transceiver bind without fallback ends the
                                        // test, with the status text in both the result text and
                                        // the log.
                                        logString += "SMPP error: " + SMPP.CommandStatus.GetCommandStatusString(smppResp.commandStatus) + "\r\n";
                                        transmitConnection.ClosePort();
                                        CheckTracelog();
                                        SendResponseRecord(1, "SMPP error: " + SMPP.CommandStatus.GetCommandStatusString(smppResp.commandStatus), logString, false);
                                    }
                                }
                            }
                            // Reached for transmitter binds, including the fallback; a response
                            // with any other command id is ignored, and then only the timeout can
                            // end the wait.
                            if (!transceiverMode && smppResp.commandId == SMPP.CommandId.BindTransmitterResp)
                            {//BindTransmitterResp
                                if (smppResp.commandStatus == SMPP.CommandStatus.ESME_ROK)
                                {
                                    encodedPacket = smpp.GetUnbindPacket();
                                    transmitConnection.SendPacket(encodedPacket);
                                    smppResp = smpp.GetSmppResponseRecord(transmitConnection.GetSmppPacket());
                                    transmitConnection.ClosePort();
                                    CheckTracelog();
                                    // Success for a transmitter bind reports TransceiverModeTestOk
                                    // as false, even when reached through the fallback.
                                    SendResponseRecord(0, "SMPP server OK", "", false);
                                }
                                else
                                {
                                    logString += "SMPP error: " + SMPP.CommandStatus.GetCommandStatusString(smppResp.commandStatus) + "\r\n";
                                    transmitConnection.ClosePort();
                                    CheckTracelog();
                                    SendResponseRecord(1, "SMPP error: " + SMPP.CommandStatus.GetCommandStatusString(smppResp.commandStatus), logString, false);
                                }
                            }
                        }
                        // SMPP server do not respond to bind_transceiver, maybe the server support bind_transmitter. Test for transmitter mode
                        if (IsTimeout(ref sendTransmitTime, new TimeSpan(0, 0, 5)))
                        {
                            // No accepted reply within five seconds: in fallback mode the same
                            // one-time retry as for a rejected transceiver bind is made; otherwise
                            // the test fails with a timeout and the log.
                            if (testTransceiverMode)
                            {
                                transmitConnection.ClosePort();
                                transmitConnection.OpenPort(connectionString, useTls);
                                CheckTracelog();
                                if (transmitConnection.IsPortOpen)
                                {
                                    logString += "Send bind_transmitter command\r\n";
                                    encodedPacket = smpp.GetBindTransmitPacket(userName, password, systemType, gatewayInfo.bindTon, gatewayInfo.bindNpi);
                                    transmitConnection.SendPacket(encodedPacket);
                                    sendTransmitTime = DateTime.Now;
                                    transceiverMode = false;
                                    testTransceiverMode = false;
                                    state = State.WaitForTransmitBindResponse;
                                }
                                else
                                {
                                    SendResponseRecord(1, "Connection to SMPP server failed. Check host name, ip number or server port", logString, false);
                                }
                            }
                            else
                            {
                                SendResponseRecord(1, "Timeout error, could not log in to the SMPP server", logString, false);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                SendResponseRecord(1, "SMPP test failed", logString + "\r\n" + e.Message, false);
            }
        }


        /// <summary>
        /// Builds the result hashtable from the original command, posts it to the host and then
        /// calls Stop, so each call ends the test. Destination is copied from CommandSource so the
        /// reply goes back to the command's sender. CommandResult is 0 for success and 1 for every
        /// failure in this class.
        /// </summary>
        private void SendResponseRecord(int responseCode, string responseText, string responseLog, bool transceiverModeTestOk)
        {
            Hashtable responseRecord = new Hashtable();

            responseRecord.Add("Command", ThreadBase.GetHashtableValue(testCommand, "Command", ""));
            responseRecord.Add("CommandSource", ThreadBase.GetHashtableValue(testCommand, "CommandSource", ""));
            responseRecord.Add("Destination", ThreadBase.GetHashtableValue(testCommand, "CommandSource", ""));
            responseRecord.Add("ConnectorTestCommand", ThreadBase.GetHashtableValue(testCommand, "GatewayTestCommand", ""));
            responseRecord.Add("PluginName", ThreadBase.GetHashtableValue(testCommand, "PluginName", ""));
            responseRecord.Add("PluginType", ThreadBase.GetHashtableValue(testCommand, "PluginType", ""));
            responseRecord.Add("CommandResult", responseCode.ToString());
            responseRecord.Add("CommandResultText", responseText);
            responseRecord.Add("CommandResultLog", responseLog);
            responseRecord.Add("TransceiverModeTestOk", transceiverModeTestOk ? "1" : "0");

            PostMessageToHost(responseRecord);

            this.Stop();
        }
        #endregion

        #region void CheckTracelog()
        /// <summary>
        /// Write tracelog if tracelog exist
        /// </summary>
        void CheckTracelog()
        {
            if (transmitConnection != null)
            {
                CommunicationLine communicationLine = transmitConnection.GetCommunicationLine();
                // Drains every pending trace line in the order returned, prefixing > for sent, <
                // for received and - for anything else. Calling this after each network step keeps
                // logString in the same order as the traffic.
                while (communicationLine != null)
                {
                    if (communicationLine.communicationType == CommunicationType.Send)
                    {
                        logString += "> " + communicationLine.communicationLog + "\r\n";
                    }
                    else if (communicationLine.communicationType == CommunicationType.Receive)
                    {
                        logString += "< " + communicationLine.communicationLog + "\r\n";
                    }
                    else
                    {
                        logString += "- " + communicationLine.communicationLog + "\r\n";
                    }
                    communicationLine = transmitConnection.GetCommunicationLine();
                }
            }
        }
        #endregion

        #region enum State
        enum State
        {
            Idle,
            WaitForTransmitBindResponse,
        }
        #endregion
    }
}
