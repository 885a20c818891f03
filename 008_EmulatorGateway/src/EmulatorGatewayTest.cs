using System;
using System.Collections;
using Weldador;

namespace EmulatorGateway
{
    /// <summary>
    /// The test run that StartTest starts. The emulator has no device or account to test, so every
    /// command gets the unknown-command reply that the other gateways' tests give, once.
    /// </summary>
    public class EmulatorGatewayTest : ThreadBase
    {
        Hashtable testCommand;

        public EmulatorGatewayTest(Hashtable testCommand) : base("", "")
        {
            this.testCommand = testCommand;
        }

        public void Run()
        {
            Start();

            Hashtable commandResult = new Hashtable();
            commandResult.Add("Command", GetHashtableValue(testCommand, "Command", ""));
            commandResult.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
            // The reply goes back to whoever sent the command.
            commandResult.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
            commandResult.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
            commandResult.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
            commandResult.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
            commandResult.Add("CommandResult", "1");
            commandResult.Add("CommandResultText", "Unknown command");
            commandResult.Add("CommandResultLog", "");
            PostMessageToHost(commandResult);

            Stop();
            SetStopped();
        }
    }
}
