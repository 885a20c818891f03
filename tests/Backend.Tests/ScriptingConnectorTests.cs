/*
 * Checks the scripting connector with its built-in C# script. Once the connector reports Active,
 * an incoming message must be answered with a MessageOut that swaps From and To and prefixes the
 * text, and the received count must reach one. A second test runs the setup dialog's test command
 * against a started connector and expects CommandResult 0. The constructor calls SetEntryAssembly
 * before every test. The Console collection keeps these tests from running in parallel with the
 * other tests in that collection.
 */
using System;
using System.Collections;
using ScriptingConnector;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs ScriptingConnectorPluginThread with its default C# script, compiled by Mono's mcs.</summary>
    [Collection("Console")]
    public class ScriptingConnectorTests
    {
        /// <summary>
        /// No script is stored before start, so the connector runs its default script named Main
        /// with System.dll as its only reference.
        /// </summary>
        private const string Configuration = "<Connector Id=\"test\" Name=\"Script\" Type=\"ScriptingConnector\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
            + "<ConnectorInfo><ScriptLanguage>0</ScriptLanguage><ScriptName>Main</ScriptName><AssemblyReference>System.dll</AssemblyReference></ConnectorInfo></Connector>";

        public ScriptingConnectorTests()
        {
            PluginHarness.SetEntryAssembly();
        }

        [Fact]
        public void DefaultScriptAnswersMessageInWithMessageOut()
        {
            using (PluginHarness harness = new PluginHarness(new ScriptingConnectorPluginThread()))
            {
                harness.Start(Configuration, "ConnectorName");
                // The 30-second limit covers script compilation at start; messages are posted only
                // after the connector reports itself Active.
                harness.WaitFor(p => (string)p["PacketName"] == "Status" && (string)p["Active"] == "True", 30000);
                harness.Post(PluginHarness.Packet("PacketName", "MessageIn", "From", "+15550001", "To", "+15550002", "Message", "Hello", "MessageType", "sms.text"));
                // The default script's reply swaps the addresses, so the original sender becomes
                // To and the original recipient becomes From.
                Hashtable messageOut = harness.WaitFor("MessageOut");
                Assert.Equal("+15550001", messageOut["To"]);
                Assert.Equal("+15550002", messageOut["From"]);
                Assert.Equal("Received: Hello", messageOut["Message"]);
                // The Statistics packet carries XML text, and finding ReceivedMessages 1 confirms
                // the incoming message was counted.
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<ReceivedMessages>1</ReceivedMessages>"));
            }
        }

        [Fact]
        public void TestRunAnswers()
        {
            ScriptingConnectorPluginThread thread = new ScriptingConnectorPluginThread();
            using (PluginHarness harness = new PluginHarness(thread))
            {
                harness.Start(Configuration, "ConnectorName");
                thread.StartTest(PluginHarness.Packet("Command", "ConnectorTestCommand", "ConnectorTestCommand", "Test", "CommandSource", "SetupDialog", "PluginName", "ScriptingConnector", "PluginType", "Connector"));
                // The answer to the test command comes back through the harness's test wait, not
                // the normal packet wait.
                Hashtable answer = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                Assert.Equal("0", answer["CommandResult"]);
                thread.UnloadTest();
            }
        }
    }
}
