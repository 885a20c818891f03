/*
 * Runs one connection test, described by a request Hashtable, on a background thread and sends the
 * outcome back to the host as a reply Hashtable. Run calls StateMachine every 250 ms until
 * Stopping is set. StateMachine picks the test from the "ConnectorTestCommand" value: opening a
 * serial port, binding a TCP server port, connecting a TCP client, or waiting for an ESPA poll,
 * which spans many ticks through EspaStateMachine. Each reply copies the request's routing fields,
 * uses CommandResult "0" for success or "1" for failure, and is followed by Stop. The serial and
 * IP client fields are shared by both state machines and by Run, which closes any still held when
 * the loop ends.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

namespace ProtocolConnector
{
    public class ProtocolConnectorTest : Weldador.ThreadBase
    {
        /// <summary>
        /// Idle is the default value of the state field, so a new test object starts the ESPA test
        /// by trying to open its port; Busy means the port is open and incoming data is being
        /// scanned.
        /// </summary>
        private enum State { Idle = 0, Busy = 1, Done = 2 };
        
        /// <summary>
        /// Only EspaStateMachine reads or changes this, and it keeps its value between ticks so the
        /// port is opened once and then polled.
        /// </summary>
        private State state;
        /// <summary>
        /// Set on the Idle tick from the request's "Connection" entry and used to choose between
        /// the serial and IP client transports.
        /// </summary>
        private PluginData.ConnectionType connection;
        
        /// <summary>
        /// Created by the serial or ESPA test; if still non-null when Run's loop ends, it is closed
        /// there.
        /// </summary>
        private SerialCommunication serialCommunication;
        /// <summary>
        /// Created by the IP client or ESPA test; also closed by Run's cleanup if it is still
        /// non-null.
        /// </summary>
        private IpClientCommunication ipCommunication;

        /// <summary>
        /// Holds the request; it is read again on every tick and never modified.
        /// </summary>
        private Hashtable testCommand = new Hashtable();
        private string connectionString = "";

        /// <summary>
        /// Because this is a field initializer, the 20 second deadline counts from when the object
        /// is constructed, not from when Run starts. For example, built at time t and started at
        /// t+5 s, the ESPA test has about 15 s left.
        /// </summary>
        private DateTime testTimoutTime = DateTime.Now.AddSeconds(20.0);

        /// <summary>
        /// ASCII text from every ESPA read is appended here and never cleared, so a poll sequence
        /// split across two reads is still found.
        /// </summary>
        private string readBufferString = "";
        /// <summary>
        /// Default used only until the first ESPA tick, which overwrites it from the request.
        /// </summary>
        private string espaDeviceAddress = "2";
        
        /// <summary>
        /// The base constructor gets two empty strings; the request is the only input this class
        /// keeps.
        /// </summary>
        public ProtocolConnectorTest(Hashtable testCommand) : base("", "")
        {
            this.testCommand = testCommand;

            return;
        }

        /// <summary>
        /// Thread body: Start, then one StateMachine tick every 250 ms until Stopping, then close
        /// the ports and call SetStopped.
        /// </summary>
        public void Run()
        {
            this.Start();

            while (!Stopping)
            {
                try
                {
                    // Each branch in StateMachine posts a reply and calls Stop once it finishes,
                    // which is what lets this loop exit.
                    this.StateMachine();
                }
                catch (Exception ex)
                {
                    // StateMachine catches most exceptions itself, so this only logs anything that
                    // escapes. The loop keeps running afterwards.
                    this.PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                // With this sleep the ESPA test gets roughly 80 reads before its 20 second
                // deadline.
                Thread.Sleep(250);
            }

            try
            {
                // Only the ports still held are closed; the ESPA success path has already closed
                // and nulled its own.
                if (serialCommunication != null)
                {
                    serialCommunication.ClosePort();
                    serialCommunication = null;
                }
                if (ipCommunication != null)
                {
                    ipCommunication.ClosePort();
                    ipCommunication = null;
                }
            }
            catch (Exception ex)
            {
                this.PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // SetStopped is called only after the ports are released, so nothing observing it sees
            // the thread as stopped while a port is still open.
            SetStopped();

            return;
        }

        // This method is called periodically to advance the thread state - must never block!! 
        private void StateMachine()
        {
            Hashtable responseCommand = new Hashtable();
            bool commandHandled = false;
            TcpListener serverPort = null;
            int portNumber = -1;
            string[] parts;
            ArrayList logList;
            string logString = "";

            try
            {
                // A request whose Command is anything else skips every test and gets the "Unknown
                // command" reply below.
                if (GetHashtableValue(testCommand, "Command", "") == "ConnectorTestCommand")
                {
                    if (GetHashtableValue(testCommand, "ConnectorTestCommand", "") == "TestESPAConnection")
                    {
                        // The address is read again on every tick, with "2" as the fallback when
                        // the request has none.
                        this.espaDeviceAddress = GetHashtableValue(testCommand, "ESPADeviceAddress", "2");

                        // One step of the ESPA test. On success it posts its own reply and calls
                        // Stop, and it can also fail at once if the port does not open.
                        EspaStateMachine();

                        // The deadline check runs on each tick after the ESPA step. Once it has
                        // passed, a failure naming the device address is posted.
                        if (DateTime.Now > this.testTimoutTime)
                        {
                            responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                            responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                            responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                            responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                            responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                            responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                            responseCommand.Add("CommandResult", "1");
                            responseCommand.Add("CommandResultText", "Error: No ESPA 4.4.4 poll signal detected for device address \"" + this.espaDeviceAddress + "\".");
                            responseCommand.Add("CommandResultLog", "");

                            PostMessageToHost(responseCommand);

                            Stop();
                        }

                        // Set on every ESPA tick, even while still waiting, so the unknown-command
                        // reply is not sent during the test.
                        commandHandled = true;
                    }
                    else if (GetHashtableValue(testCommand, "ConnectorTestCommand", "") == "TestSerialPort")
                    {
                        responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                        responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                        responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                        responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

                        try
                        {
                            connectionString = GetHashtableValue(testCommand, "ConnectionString", "");
                            // parts[0] is the text before the first colon and names the port in
                            // the success text; for "A:B" it is "A".
                            parts = connectionString.Split(':');

                            serialCommunication = new SerialCommunication();
                            // The outcome is judged by IsPortOpen below, not by the value this
                            // call returns.
                            serialCommunication.OpenPort(connectionString);

                            if (serialCommunication.IsPortOpen)
                            {
                                responseCommand.Add("CommandResult", "0");
                                if (parts.Length > 0)
                                {
                                    responseCommand.Add("CommandResultText", String.Format("Serial port {0} available.", parts[0]));
                                }
                            }
                            else
                            {
                                responseCommand.Add("CommandResult", "1");
                                responseCommand.Add("CommandResultText", "The serial port could not be opened, the port may already be in use");

                                // When the open fails, the transport's trace lines are joined with
                                // CRLF into CommandResultLog. If the trace list is null, no log
                                // entry is added.
                                logList = serialCommunication.GetTraceLogList();
                                if (logList != null)
                                {
                                    foreach (CommunicationLine line in logList)
                                    {
                                        logString += line.communicationLog + "\r\n";
                                    }

                                    responseCommand.Add("CommandResultLog", logString);
                                }
                            }
                        }
                        catch (SocketException ex)
                        {
                            responseCommand.Add("CommandResult", "1");
                            responseCommand.Add("CommandResultText", "Serial port error: " + ex.Message);
                            responseCommand.Add("CommandResultLog", ex.Message);
                        }
                        finally
                        {
                            // The port is closed whether or not it opened. Errors from closing are
                            // ignored so the reply is still posted.
                            if (serialCommunication != null)
                            {
                                try
                                {
                                    serialCommunication.ClosePort();
                                }
                                catch
                                {
                                }
                            }
                        }

                        PostMessageToHost(responseCommand);

                        Stop();

                        commandHandled = true;
                    }
                    else if (GetHashtableValue(testCommand, "ConnectorTestCommand", "") == "TestIPServerPort")
                    {
                        responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                        responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                        responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                        responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                        // Here ConnectionString is read as a number (long, default -1) and cast to
                        // int, unlike the string used by the other tests. A value outside 0–65535,
                        // such as -1, makes the IPEndPoint constructor throw
                        // ArgumentOutOfRangeException, which reaches the outer catch.
                        portNumber = (int)(GetHashtableValue(testCommand, "ConnectionString", (long)-1));

                        try
                        {
                            // IPAddress.Any binds the port on all local interfaces. Start fails
                            // with SocketException if another listener already holds the port.
                            serverPort = new TcpListener(new IPEndPoint(IPAddress.Any, portNumber));
                            serverPort.Start();

                            responseCommand.Add("CommandResult", "0");
                            responseCommand.Add("CommandResultText", String.Format("TCP/IP server port {0} available.", portNumber));                            
                        }
                        catch (SocketException ex)
                        {
                            responseCommand.Add("CommandResult", "1");
                            responseCommand.Add("CommandResultText", String.Format("The TCP/IP server did not start. Port {0} might already be in use by another service.", portNumber));
                            responseCommand.Add("CommandResultLog", ex.Message);
                        }
                        finally
                        {
                            if (serverPort != null)
                            {
                                try
                                {
                                    // The listener is stopped straight away, because the test only
                                    // checks that the port can be bound.
                                    serverPort.Stop();
                                }
                                catch
                                {
                                }
                            }
                        }

                        PostMessageToHost(responseCommand);
                        Stop();
                        commandHandled = true;
                    }
                    else if (GetHashtableValue(testCommand, "ConnectorTestCommand", "") == "TestIPClientConnection")
                    {
                        responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                        responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                        responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));

                        responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                        responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));

                        connectionString = GetHashtableValue(testCommand, "ConnectionString", "");
                        // Split happens before the try so parts[0], the host part, is available in
                        // the catch text too.
                        parts = connectionString.Split(':');
                        
                        try
                        {
                            ipCommunication = new IpClientCommunication();
                            ipCommunication.OpenPort(connectionString);

                            if (ipCommunication.IsPortOpen)
                            {
                                responseCommand.Add("CommandResult", "0");
                                if (parts.Length > 0)
                                {
                                    responseCommand.Add("CommandResultText", String.Format("Connection made to IP address {0}.", parts[0]));
                                }
                            }
                            else
                            {
                                responseCommand.Add("CommandResult", "1");
                                // On failure the text names the host from parts[0], and the
                                // transport's trace lines go into CommandResultLog.
                                responseCommand.Add("CommandResultText", String.Format("The connection to IP address {0} failed.", parts[0]));

                                logList = ipCommunication.GetTraceLogList();
                                if (logList != null)
                                {
                                    foreach (CommunicationLine line in logList)
                                    {
                                        logString += line.communicationLog + "\r\n";
                                    }

                                    responseCommand.Add("CommandResultLog", logString);
                                }
                            }
                        }
                        catch (SocketException ex)
                        {
                            responseCommand.Add("CommandResult", "1");
                            responseCommand.Add("CommandResultText", String.Format("The connection to IP address {0} failed.", parts[0]));
                            responseCommand.Add("CommandResultLog", ex.Message);
                        }
                        finally
                        {
                            if (ipCommunication != null)
                            {
                                try
                                {
                                    // Closed in all cases so the test does not hold a connection.
                                    // A failure while closing is ignored.
                                    ipCommunication.ClosePort();
                                }
                                catch
                                {
                                }
                            }
                        }

                        PostMessageToHost(responseCommand);

                        Stop();

                        commandHandled = true;
                    }
                }

                //
                // Unknown command
                //
                if (!commandHandled)
                {
                    responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                    responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                    responseCommand.Add("CommandResult", "1");
                    responseCommand.Add("CommandResultText", "Unknown command");
                    responseCommand.Add("CommandResultLog", "");

                    PostMessageToHost(responseCommand);

                    Stop();
                }
            }
            catch (Exception ex)
            {
                // A new Hashtable is used because the failed branch may already have added some
                // keys, and adding them again would throw.
                responseCommand = new Hashtable();
                responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                responseCommand.Add("CommandResult", "1");
                responseCommand.Add("CommandResultText", String.Format("Error: {0}.", ex.Message));
                responseCommand.Add("CommandResultLog", "");

                PostMessageToHost(responseCommand);

                Stop();
            }
        }

        /// <summary>
        /// Runs one ESPA step per tick. Idle tries to open the transport chosen by "Connection";
        /// Busy reads the transport and looks for the device's poll sequence. If the state is still
        /// Idle after the open attempt, the test fails at once.
        /// </summary>
        private void EspaStateMachine()
        {
            Hashtable responseCommand = new Hashtable();
            // This text is the only failure message this method sends, including when the port
            // simply could not be opened.
            string commandResultText = "Unknown command";
            // Starts empty so the length check below is false when no transport produced data.
            byte[] readBuffer = new byte[0];

            //
            // IDLE:   The state machine changes state to the BUSY state when the port has been opened.
            //         If the port cannot be opened an error is reported and the test stops.
            // BUSY:   The state machine stays in the BUSY state until the ESPA poll signal is received.
            //         When the poll signal is received the port is closed, success is reported and the test stops.
            //

            //
            // Change state from Idle to Busy, open port
            //
            if (this.state == State.Idle)
            {
                connectionString = GetHashtableValue(testCommand, "ConnectionString", "");
                // The request holds the connection type as an integer, default 0, and
                // Enum.ToObject turns it into the enum value.
                connection = (PluginData.ConnectionType)Enum.ToObject(typeof(PluginData.ConnectionType), GetHashtableValue(testCommand, "Connection", 0));
                if (connection == PluginData.ConnectionType.SerialPort)
                {
                    serialCommunication = new SerialCommunication();
                    // The state changes only when OpenPort reports success. On failure the object
                    // stays in the field and is closed later by Run.
                    if (serialCommunication.OpenPort(connectionString))
                    {
                        this.state = State.Busy;
                    }

                }
                else if (connection == PluginData.ConnectionType.IPClient)
                {
                    ipCommunication = new IpClientCommunication();
                    if (ipCommunication.OpenPort(connectionString))
                    {
                        this.state = State.Busy;
                    }
                }
            }

            //
            // Read incoming data and check for the poll signal
            //
            if (this.state == State.Busy)
            {
                // Only the transport opened on the Idle tick is non-null, so just one of these two
                // reads runs.
                if (serialCommunication != null)
                {
                    readBuffer = serialCommunication.ReceiveCommLine();
                }
                if (ipCommunication != null)
                {
                    readBuffer = ipCommunication.ReceiveCommLine();
                }

                if (readBuffer.Length > 0)
                {
                    // Bytes are decoded as ASCII and added to the text kept across ticks.
                    readBufferString += Encoding.ASCII.GetString(readBuffer);
                }

                // The poll is the device address followed by ASCII ENQ (0x05). With address "2"
                // the text must contain "2" then ENQ, so ENQ alone or another address's poll does
                // not match.
                if (readBufferString.Contains(this.espaDeviceAddress + "\u0005"))                            // Check for the complete poll signal
                {
                    // Each port is closed and its field set to null here, so Run's cleanup does
                    // not close it again.
                    if (serialCommunication != null)
                    {
                        serialCommunication.ClosePort();
                        serialCommunication = null;
                    }
                    if (ipCommunication != null)
                    {
                        ipCommunication.ClosePort();
                        ipCommunication = null;
                    }

                    responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                    responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                    // Success reply; Stop follows so Run's loop can end.
                    responseCommand.Add("CommandResult", "0");
                    responseCommand.Add("CommandResultText", "ESPA connection test OK");
                    responseCommand.Add("CommandResultLog", "");

                    PostMessageToHost(responseCommand);

                    Stop();
                }

            }


            // Still Idle here means the open failed or the connection type was neither serial nor
            // IP client. The test ends with a failure reply on its first tick instead of waiting
            // for the deadline.
            if (this.state == State.Idle)
            {
                responseCommand.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                responseCommand.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                responseCommand.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                responseCommand.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "ConnectorTestCommand", ""));
                responseCommand.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                responseCommand.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                responseCommand.Add("CommandResult", "1");
                responseCommand.Add("CommandResultText", commandResultText);
                responseCommand.Add("CommandResultLog", "");

                PostMessageToHost(responseCommand);
                Stop();
            }
        }        
    }
}
