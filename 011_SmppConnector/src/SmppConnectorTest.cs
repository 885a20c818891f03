/*
 * Runs one connector self-test that arrives as a key/value command table, and posts the outcome to
 * the host. Run drives the ThreadBase lifecycle, calling StateMachine every 250 ms until Stopping
 * is set. Every path through StateMachine calls Stop, so one pass normally ends the loop. The only
 * test it recognises checks whether the configured SMPP server port can be bound, by starting and
 * then stopping a TcpListener on it. Replies echo the request's identifying fields so the sender
 * can match them to its command.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Collections;
using System.Data.SQLite;
using SmppConnector;
using Weldador;

namespace SmppConnector
{
    public class SmppConnectorTest : ThreadBase
    {
        /// <summary>
        /// Request table set by the constructor; it is only read here, and each reply field is
        /// copied out of it.
        /// </summary>
        Hashtable testCommand = new Hashtable();

        public SmppConnectorTest(Hashtable testCommand)
            : base("", "")
        {
            this.testCommand = testCommand;        
        }

        #region Main loop
        /// <summary>
        /// An exception escaping a pass is logged and stops the thread, so that test ends without
        /// any reply being posted. SetStopped runs only after the loop exits.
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
                    PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                    Stop();
                }

                Thread.Sleep(250);
            }

            SetStopped();
        }
        #endregion

        private void StateMachine()
        {
            Hashtable testCommandResult = new Hashtable();

            if (GetHashtableValue(testCommand, "Command", "") == "ConnectorTestCommand")
            {
                string testCommandName = GetHashtableValue(testCommand, "ConnectorTestCommand", "");

                if (testCommandName == "SMPPServerPortTest")
                {
                    // Addresses the reply back to whoever sent the command.
                    testCommandResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    testCommandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    testCommandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    testCommandResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                    testCommandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    testCommandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

                    TcpListener smppServer = null;
                    try
                    {
                        // The checked cast turns a port value outside int range into an
                        // OverflowException, and the -1 default is a negative port that IPEndPoint
                        // rejects. Neither is a SocketException, so both reach Run's handler and
                        // no reply is posted.
                        smppServer = new TcpListener(new IPEndPoint(IPAddress.Any, checked((int)GetHashtableValue(testCommand, "SMPPServerPort", (long)-1))));
                        smppServer.Start();
                        // A successful Start means the port could be bound. "0" marks success and
                        // "1" marks failure.
                        testCommandResult.Add("CommandResult", "0");
                        testCommandResult.Add("CommandResultText", string.Format("SMPP server port {0} available.", GetHashtableValue(testCommand, "SMPPServerPort", "")));
                    }
                    catch (SocketException se)
                    {
                        testCommandResult.Add("CommandResult", "1");
                        testCommandResult.Add("CommandResultText", string.Format("The SMPP server did not start. Port {0} might already be in use by another service.", GetHashtableValue(testCommand, "SMPPServerPort", "")));
                        testCommandResult.Add("CommandResultLog", se.Message);
                    }
                    finally
                    {
                        // The listener is stopped whether the test passed or failed, so it does
                        // not keep the port bound. Errors from Stop are ignored.
                        if (smppServer != null)
                            try
                            {
                                smppServer.Stop();
                            }
                            catch
                            {
                            }
                    }

                    PostMessageToHost(testCommandResult);

                    Stop();
                }
            }
            else
            {
                // An unknown Command gets a failure reply with fixed text, and unlike the port
                // test reply it sets no Destination. A known Command with any other test name
                // posts nothing and just stops.
                testCommandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                testCommandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                testCommandResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                testCommandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                testCommandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

                testCommandResult.Add("CommandResult", "1");
                testCommandResult.Add("CommandResultText", "Unknown command");
                testCommandResult.Add("CommandResultLog", "This is the log of the \r\ntest command.");
                PostMessageToHost(testCommandResult);
            }
            
            Stop();
        }
    }
}
