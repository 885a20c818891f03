/*
 * Covers the scripting gateway's script lifecycle: the default script accepting a MessageOut, a
 * stored script that rejects it, a script that fails to compile, a second script language, and the
 * setup dialog's test command. StoreScript writes source into the gateway's SQLite database under
 * the name Default, which the configuration's ScriptName selects. Result waits match both
 * PacketName and RecordId r1, so only the answer to the posted message counts. Later waits check
 * Statistics counters, error log entries or the Status packet.
 */
using System;
using System.Collections;
using System.IO;
using ScriptingGateway;
using Weldador;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs ScriptingGatewayPluginThread with C# scripts compiled by Mono's mcs.</summary>
    [Collection("Console")]
    public class ScriptingGatewayTests
    {
        /// <summary>
        /// ScriptLanguage 0 selects C#; one test swaps it to 1 by string replacement on this
        /// constant.
        /// </summary>
        private const string Configuration = "<Gateway Id=\"test\" Name=\"Script\" Type=\"ScriptingGateway\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
            + "<GatewayInfo><ScriptLanguage>0</ScriptLanguage><ScriptName>Default</ScriptName><AssemblyReference>System.dll</AssemblyReference></GatewayInfo></Gateway>";

        public ScriptingGatewayTests()
        {
            PluginHarness.SetEntryAssembly();
        }

        /// <summary>Stores the gateway's script where the gateway reads it, before it starts.</summary>
        private static void StoreScript(PluginHarness harness, string script)
        {
            // The database sits in a folder named Gateway. plus the harness Id inside the harness
            // folder. CreateDirectory does nothing if that folder already exists.
            string folder = Path.Combine(harness.Folder, "Gateway." + harness.Id);
            Directory.CreateDirectory(folder);
            new Database(Path.Combine(folder, "ScriptingGateway.sqlite"), true).SetScript("Default", script);
        }

        private static Hashtable MessageOut(string recordId)
        {
            // The caller picks the RecordId so that the wait can pick out this message's result;
            // From is left empty.
            return PluginHarness.Packet("PacketName", "MessageOut", "RecordId", recordId, "To", "+15550001", "From", "", "Message", "Hello", "MessageType", "sms.text");
        }

        [Fact]
        public void DefaultScriptAnswersMessageOut()
        {
            using (PluginHarness harness = new PluginHarness(new ScriptingGatewayPluginThread()))
            {
                harness.Start(Configuration);
                harness.Post(MessageOut("r1"));
                Hashtable result = harness.WaitFor(p => (string)p["PacketName"] == "MessageOutResult" && (string)p["RecordId"] == "r1", 30000);
                Assert.Equal("200", result["StatusCode"]);
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<SentMessages>1</SentMessages>"));
            }
        }

        [Fact]
        public void ScriptThatRejectsGivesSendError()
        {
            using (PluginHarness harness = new PluginHarness(new ScriptingGatewayPluginThread()))
            {
                // The script keeps the host from OnLoad and answers every packet with a
                // MessageOutResult carrying status 300, error 42 and the packet's own RecordId.
                // The gateway's answer for r1 is therefore this rejection.
                StoreScript(harness, @"using System.Collections; using WeldadorMessageServer;
public class Reject : IScript {
  IScriptHost host;
  public void OnLoad(IScriptHost scriptHost) { host = scriptHost; }
  public void OnMessagePacket(Hashtable packet) {
    Hashtable result = new Hashtable();
    result[""PacketName""] = ""MessageOutResult""; result[""RecordId""] = packet[""RecordId""];
    result[""StatusCode""] = ""300""; result[""ErrorCode""] = ""42""; result[""ErrorText""] = ""Rejected"";
    host.PostMessagePacket(result);
  }
  public void OnUnload() { }
}");
                harness.Start(Configuration);
                harness.Post(MessageOut("r1"));
                Hashtable result = harness.WaitFor(p => (string)p["PacketName"] == "MessageOutResult" && (string)p["RecordId"] == "r1", 30000);
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("Rejected", result["ErrorText"]);
                // A rejection reported by the script is counted under FailedMessages rather than
                // SentMessages.
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<FailedMessages>1</FailedMessages>"));
            }
        }

        [Fact]
        public void ScriptThatDoesNotCompileGivesErrorStatus()
        {
            using (PluginHarness harness = new PluginHarness(new ScriptingGatewayPluginThread()))
            {
                // The class names the interface but implements none of its members, so compilation
                // fails.
                StoreScript(harness, "public class Broken : WeldadorMessageServer.IScript { }");
                harness.Start(Configuration);
                Hashtable log = harness.WaitFor(p => (string)p["PacketName"] == "EventLog" && (string)p["EventType"] == "3", 30000);
                // The logged EventTrace holds the compiler output, which includes a line reference
                // and names the interface.
                Assert.Contains("Line 1: ", (string)log["EventTrace"]);
                Assert.Contains("IScript", (string)log["EventTrace"]);
                // After the compile failure the gateway reports the script error status and is not
                // active.
                harness.WaitFor(p => (string)p["PacketName"] == "Status" && (string)p["Status"] == "Gateway.Error.ScriptErrors" && (string)p["Active"] == "False");
            }
        }

        [Fact]
        public void VisualBasicScriptGivesErrorStatusHere()
        {
            using (PluginHarness harness = new PluginHarness(new ScriptingGatewayPluginThread()))
            {
                // Switching ScriptLanguage to 1 produces the same error log entry and status as a
                // script that does not compile.
                harness.Start(Configuration.Replace("<ScriptLanguage>0", "<ScriptLanguage>1"));
                harness.WaitFor(p => (string)p["PacketName"] == "EventLog" && (string)p["EventType"] == "3", 30000);
                harness.WaitFor(p => (string)p["PacketName"] == "Status" && (string)p["Status"] == "Gateway.Error.ScriptErrors");
            }
        }

        [Fact]
        public void TestRunAnswers()
        {
            ScriptingGatewayPluginThread thread = new ScriptingGatewayPluginThread();
            using (PluginHarness harness = new PluginHarness(thread))
            {
                harness.Start(Configuration);
                thread.StartTest(PluginHarness.Packet("Command", "GatewayTest", "CommandSource", "SetupDialog", "PluginName", "ScriptingGateway", "PluginType", "Gateway"));
                Hashtable answer = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                Assert.Equal("0", answer["CommandResult"]);
                // The answer is addressed back to the SetupDialog named as CommandSource.
                Assert.Equal("SetupDialog", answer["Destination"]);
                thread.UnloadTest();
            }
        }
    }
}
