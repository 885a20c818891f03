/*
 * Answers a single test command on a worker thread. Run starts the thread, then calls StateMachine
 * every 250 ms until Stopping is set. StateMachine copies identifying fields from the stored
 * command into a reply Hashtable and marks it "0" when Command equals "GatewayTest", otherwise "1"
 * with "Unknown command". It posts the reply to the host and calls Stop, so a pass that completes
 * normally ends the loop.
 */
using System;
using System.Collections;
using Weldador;

namespace ScriptingGateway
{
    public class ScriptingGatewayTest : Weldador.ThreadBase
    {
        Hashtable testCommand = new Hashtable();

        public ScriptingGatewayTest(Hashtable testCommand) : base("", "")
        {
            this.testCommand = testCommand;
        }

        public void Run()
        {
            // Start thread            
            Start();

            while (!Stopping)
            {
                // Check state machines
                try
                {
                    StateMachine();
                }
                catch (Exception ex)
                {
                    // An exception raised before Stop leaves the loop running, so the same command
                    // is processed again on the next pass.
                    PostEventLog(DateTime.Now, ThreadBase.EventError, ex.Message, ex.ToString());
                }

                // Make pause to low CPU load
                if (!Stopping) System.Threading.Thread.Sleep(250);
            }

            // Thread stopped
            SetStopped();
        }

        void StateMachine()
        {
            Hashtable testResult = new Hashtable();

            // A missing Command key yields the default "", which fails this comparison and takes
            // the error branch.
            if (GetHashtableValue(testCommand, "Command", "") == "GatewayTest")
            {
                testResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                testResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                // Destination is filled from CommandSource, so the reply is addressed back to the
                // sender.
                testResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                // The reply key ConnectorTestCommand is read from the command's GatewayTestCommand
                // key.
                testResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                testResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                testResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                testResult.Add("CommandResult", "0");
                testResult.Add("CommandResultText", "Scripting test OK.");
                testResult.Add("CommandResultLog", "Scripting log");

                PostMessageToHost(testResult);
            }
            else
            {
                testResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                testResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                testResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                testResult.Add("ConnectorTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                testResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                testResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                testResult.Add("CommandResult", "1");
                testResult.Add("CommandResultText", "Unknown command");
                testResult.Add("CommandResultLog", "");

                PostMessageToHost(testResult);
            }

            // Stop is called only after the reply is posted.
            Stop();
        }
    }
}
