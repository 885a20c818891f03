/*
 * Answers one connector test command on a worker thread: Run loops on the ThreadBase until
 * Stopping, and each pass of StateMachine copies the request's identifying fields into a reply,
 * marks it as success or failure, posts it to the host and then calls Stop.
 */
using System;
using System.Collections;
using System.Threading;
using Weldador;

namespace ScriptingConnector
{
   /// <summary>
	/// This class implements a module that will run a test command defined in the connector.
	/// </summary>
	public class ScriptingConnectorTest : ThreadBase
	{

    /// <summary>
    /// Request fields read by StateMachine; the constructor replaces this empty table with the
    /// caller's.
    /// </summary>
    private Hashtable testCommand = new Hashtable();

    public ScriptingConnectorTest(Hashtable testCommand) :
      base("", "")
    {
      this.testCommand = testCommand;
    }

    public void Run()
    {
      Start();
      while (!Stopping)
      {
        try
        {
          StateMachine();
        }
        catch (Exception e)
        {
          // An exception skips the Stop call in StateMachine, so unless the thread is stopped
          // elsewhere, the next pass after the 250 ms sleep builds and posts the reply again.
          PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
        }
        Thread.Sleep(250);
      }
      SetStopped();
    }

    private void StateMachine()
    {
      // Check if the command is a ConnectorTestCommand
      Hashtable result = new Hashtable();

      // Only a Command equal to ConnectorTestCommand gives CommandResult 0; any other value,
      // including the empty default, gives 1 with Unknown command.
      if (GetHashtableValue(this.testCommand, "Command", "") == "ConnectorTestCommand")
      {
        result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
        result.Add("CommandSource", GetHashtableValue(this.testCommand, "CommandSource", ""));
        result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
        result.Add("PluginName", GetHashtableValue(this.testCommand, "PluginName", ""));
        result.Add("PluginType", GetHashtableValue(this.testCommand, "PluginType", ""));
        result.Add("CommandResult", "0");
        result.Add("CommandResultText", "Test command succeeded.");
        result.Add("CommandResultLog", "This is the log of the \r\ntest command.");
        this.PostMessageToHost(result);
      }
      else
      {
        result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
        result.Add("CommandSource", GetHashtableValue(this.testCommand, "CommandSource", ""));
        result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
        result.Add("PluginName", GetHashtableValue(this.testCommand, "PluginName", ""));
        result.Add("PluginType", GetHashtableValue(this.testCommand, "PluginType", ""));
        result.Add("CommandResult", "1");
        result.Add("CommandResultText", "Unknown command");
        result.Add("CommandResultLog", "This is the log of the \r\ntest command.");
        this.PostMessageToHost(result);
      }

      Stop();
    }
  }
}
