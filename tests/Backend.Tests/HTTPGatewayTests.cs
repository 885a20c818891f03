/*
 * Runs the HTTP gateway plugin in both of its modes. In generic mode it fills a query template and
 * judges the reply text; in script mode it compiles a provider script stored in the gateway's
 * database. Each test instance starts an HttpRecorderServer on a free port that records requests
 * and answers with a Reply that tests can change. Configuration and Generic build gateway XML that
 * points at its /send page. The static constructor runs once before any test so
 * PluginInterface.dll can be found. The tests also cover the server and script test commands, and
 * they open the setup pages, status panel and script editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HTTPGateway;
using HttpRecorder;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs HTTPGatewayPluginThread against the HTTP recorder stand-in and a provider script.</summary>
    [Collection("Console")]
    public class HTTPGatewayTests : IDisposable
    {
        static HTTPGatewayTests()
        {
            // The gateway and its script editor look for PluginInterface.dll beside the program
            // that hosts them (the entry assembly). The test runner's domain has none, so the
            // recorder stand-in in the test folder plays the program: without arguments its Main
            // only prints its usage.
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HttpRecorder.exe"));
        }

        /// <summary>A provider script: it sends by answering at once, with the text of its Greeting variable.</summary>
        private const string Script = @"// ScriptName Test provider
// ScriptVariable Greeting=Greeting=Hello
using System.Collections;
using WeldadorMessageServer;

public class TestProvider : IScript
{
    IScriptHost host;
    string greeting = """";

    public void OnLoad(IScriptHost scriptHost) { host = scriptHost; }
    public void OnUnload() { }

    public void OnMessagePacket(Hashtable packet)
    {
        Hashtable reply = new Hashtable();
        switch ((string)packet[""PacketName""])
        {
            case ""Settings"":
                greeting = (string)packet[""Greeting""];
                return;
            case ""MessageOut"":
                reply[""PacketName""] = ""MessageOutResult"";
                reply[""RecordId""] = packet[""RecordId""];
                reply[""MessageId""] = ""id-"" + packet[""To""];
                reply[""StatusCode""] = ""200"";
                reply[""StatusText""] = greeting + "" "" + packet[""Message""];
                break;
            case ""StatusRequest"":
                reply[""PacketName""] = ""MessageOutResultUpdate"";
                reply[""MessageId""] = packet[""MessageId""];
                reply[""StatusCode""] = ""201"";
                break;
        }
        host.PostMessagePacket(reply);
    }
}
";

        private readonly HttpRecorderServer recorder;
        private readonly string page;

        public HTTPGatewayTests()
        {
            int port = DmscmndTests.FreePort();
            page = "http://127.0.0.1:" + port + "/send";
            // Every request is answered with "OK: queued 42" until a test changes recorder.Reply.
            recorder = new HttpRecorderServer(port, "OK: queued 42");
            recorder.Start();
        }

        public void Dispose()
        {
            recorder.Dispose();
        }

        private static string Configuration(PluginData.GatewayInfo info)
        {
            return "<Gateway Id=\"test\" Name=\"HTTP\" Type=\"HTTPGateway\">\r\n<Enabled>1</Enabled>\r\n<SendEnabled>1</SendEnabled>\r\n"
                + PluginData.SetGatewayInfoToXml(info) + "\r\n</Gateway>";
        }

        /// <summary>
        /// The [to], [from] and [message-text] placeholders are filled in for each message. Once
        /// the HTTP response is accepted, its text decides the result against response: with
        /// "queued", the reply "OK: queued 42" gives 200 and "ERROR 17" gives 300; a "regex:"
        /// prefix turns response into a pattern.
        /// </summary>
        private PluginData.GatewayInfo Generic(bool post, PluginData.MessageEncoding encoding, string response)
        {
            PluginData.GatewayInfo info = new PluginData.GatewayInfo();
            info.httpWebPage = page;
            info.httpQuery = "to=[to]&from=[from]&text=[message-text]";
            info.httpClientUsePostMethod = post;
            info.httpMessageEncoding = encoding;
            info.httpAcceptHTTPResponse = true;
            info.httpResponse = response;
            return info;
        }

        private static PluginData.GatewayInfo Scripted()
        {
            // Switches off generic mode and names the script Test; Greeting is set to Dear here
            // and reaches the script in its Settings packet, replacing the declared Hello.
            PluginData.GatewayInfo info = new PluginData.GatewayInfo();
            info.useGenericHTTPGateway = false;
            info.scriptName = "Test";
            info.scriptVariableList["Greeting"] = "Dear";
            return info;
        }

        /// <summary>Stores the script in the gateway's own database, where the gateway looks first.</summary>
        private static void StoreScript(PluginHarness harness, string source)
        {
            // The gateway's database sits in a folder named Gateway. followed by the module id,
            // under the harness folder.
            string folder = Path.Combine(harness.Folder, "Gateway." + harness.Id);
            Directory.CreateDirectory(folder);
            new Database(Path.Combine(folder, "HTTPGateway.sqlite"), true).SetScript("Test", source);
        }

        private static Hashtable MessageOut(string recordId, string message)
        {
            return PluginHarness.Packet("PacketName", "MessageOut", "RecordId", recordId, "To", "+15550001", "From", "Shop", "Message", message);
        }

        private static Func<Hashtable, bool> Result(string recordId)
        {
            return p => (string)p["PacketName"] == "MessageOutResult" && (string)p["RecordId"] == recordId;
        }

        [Fact]
        public void GetTemplateReachesTheServerAndTheReplyDecidesTheResult()
        {
            using (PluginHarness harness = new PluginHarness(new HTTPGatewayPluginThread()))
            {
                harness.Start(Configuration(Generic(false, PluginData.MessageEncoding.Unicode, "queued")));
                harness.Post(MessageOut("r1", "Hi & bye"));
                Assert.Equal("200", harness.WaitFor(Result("r1"))["StatusCode"]);
                HttpRecorderServer.Request request = recorder.Requests[0];
                Assert.Equal("GET", request.Method);
                Assert.Equal("/send", request.Path);
                // With Unicode encoding the text is still URL-encoded: + becomes %2b, & becomes
                // %26 and spaces become +.
                Assert.Equal("to=%2b15550001&from=Shop&text=Hi+%26+bye", request.Query);

                // The new Reply applies to the next request; it lacks "queued", so the send fails
                // and carries the reply as ErrorText.
                recorder.Reply = "ERROR 17";
                harness.Post(MessageOut("r2", "Again"));
                Hashtable result = harness.WaitFor(Result("r2"));
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("ERROR 17", result["ErrorText"]);
            }
        }

        [Fact]
        public void PostTemplateEncodesAsConfiguredAndMatchesARegexReply()
        {
            using (PluginHarness harness = new PluginHarness(new HTTPGatewayPluginThread()))
            {
                // The pattern is anchored at both ends, so the whole reply must match it.
                harness.Start(Configuration(Generic(true, PluginData.MessageEncoding.UnicodeHex4, @"regex:^OK: queued \d+$")));
                harness.Post(MessageOut("r3", "Hi"));
                Assert.Equal("200", harness.WaitFor(Result("r3"))["StatusCode"]);
                HttpRecorderServer.Request request = recorder.Requests[0];
                Assert.Equal("POST", request.Method);
                Assert.Equal("application/x-www-form-urlencoded", request.ContentType);
                // UnicodeHex4 writes each character of the text as four hex digits, so "Hi"
                // becomes 00480069, while the addresses stay encoded as before.
                Assert.Equal("to=%2b15550001&from=Shop&text=00480069", request.Body);

                // The reply has no digits after "queued", so it fails the \d+ pattern and the send
                // gets status 300.
                recorder.Reply = "OK: queued soon";
                harness.Post(MessageOut("r4", "Hi"));
                Assert.Equal("300", harness.WaitFor(Result("r4"))["StatusCode"]);
            }
        }

        [Fact]
        public void ScriptSendsWithItsVariablesAndAnswersStatusRequests()
        {
            using (PluginHarness harness = new PluginHarness(new HTTPGatewayPluginThread()))
            {
                // Stored before Start so that the gateway finds the script when it loads.
                StoreScript(harness, Script);
                harness.Start(Configuration(Scripted()));
                harness.Post(MessageOut("r5", "customer"));
                Hashtable result = harness.WaitFor(Result("r5"));
                Assert.Equal("200", result["StatusCode"]);
                // The configured Greeting "Dear" followed by the message text, built by the
                // script's MessageOut case.
                Assert.Equal("Dear customer", result["StatusText"]);
                Assert.Equal("id-+15550001", result["MessageId"]);

                harness.Post(PluginHarness.Packet("PacketName", "StatusUpdateRequest", "MessageId", "id-+15550001"));
                // The 201 update with the same MessageId comes from the script's StatusRequest
                // case, which is where the gateway hands on this request.
                Hashtable update = harness.WaitFor("MessageOutResultUpdate");
                Assert.Equal("201", update["StatusCode"]);
                Assert.Equal("id-+15550001", update["MessageId"]);
            }
        }

        [Fact]
        public void ScriptThatDoesNotCompileGivesAnErrorStatusAndEventLog()
        {
            using (PluginHarness harness = new PluginHarness(new HTTPGatewayPluginThread()))
            {
                // The call to a method that does not exist makes compilation fail, and the
                // compiler error naming undefined shows up in EventTrace.
                StoreScript(harness, Script.Replace("public void OnUnload() { }", "public void OnUnload() { undefined(); }"));
                harness.Start(Configuration(Scripted()));
                Hashtable eventLog = harness.WaitFor(p => (string)p["PacketName"] == "EventLog" && (string)p["EventType"] == "3");
                Assert.Contains("undefined", (string)eventLog["EventTrace"]);
                // Besides the event, the gateway posts the Gateway.Error.ScriptErrors status.
                harness.WaitFor(p => (string)p["PacketName"] == "Status" && (string)p["Status"] == "Gateway.Error.ScriptErrors");
            }
        }

        [Fact]
        public void ServerTestAndScriptTestAnswer()
        {
            HTTPGatewayPluginThread thread = new HTTPGatewayPluginThread();
            // Test commands need no Start; the harness is only used here for WaitForTest.
            PluginHarness harness = new PluginHarness(thread);
            // The server test sends one request built from the given page and template; the reply
            // contains "queued", so the answer is 0.
            thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "GatewayTestCommand", "HTTPServerTest", "CommandSource", "SetupDialog",
                "HTTPWebPage", page, "HTTPQueryString", "to=[to]&text=[message-text]", "HTTPAcceptResponse", "1", "HTTPAcceptedResponse", "queued",
                "HTTPMessageEncoding", "0", "HTTPMaxMessageLength", "160", "HTTPTimeout", "30", "MessageTo", "15550001", "MessageText", "Test"));
            Assert.Equal("0", harness.WaitForTest(p => p.ContainsKey("CommandResult"))["CommandResult"]);
            // This template has no from, so only to and text appear in the query.
            Assert.Equal("to=15550001&text=Test", recorder.Requests[0].Query);
            thread.UnloadTest();

            // The script test is given the path of the assembly that defines IScript, needed to
            // compile the script.
            string pluginInterface = typeof(WeldadorMessageServer.IScript).Assembly.Location;
            thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "GatewayTestCommand", "ScriptTest", "CommandSource", "SetupWizard",
                "ScriptSource", Script, "PluginInterfaceFileName", pluginInterface, "MessageTo", "15550001", "MessageText", "Test",
                "ScriptVariableList", "<ScriptVariableList><ScriptVariable><Name>Greeting</Name><Value>Hi</Value></ScriptVariable></ScriptVariableList>"));
            Hashtable answer = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
            Assert.Equal("0", answer["CommandResult"]);
            // The variable Hi from the ScriptVariableList plus the message text Test: the script's
            // StatusText comes back as CommandResultText.
            Assert.Equal("Hi Test", answer["CommandResultText"]);
            thread.UnloadTest();
        }

        [Fact]
        public void SetupPagesScriptEditorAndStatusPanelOpen()
        {
            // Creates the forms without showing them; the test passes if none throws and the web
            // page survives the round trip through Configuration.
            GatewayUserInterface ui = new GatewayUserInterface();
            Assert.NotNull(ui.SetupWizardPages);
            Assert.NotNull(ui.SetupDialogPages);
            ui.Configuration = Configuration(Generic(true, PluginData.MessageEncoding.Ascii, "OK"));
            Assert.Contains("<HTTPWebPage>" + page + "</HTTPWebPage>", ui.Configuration);
            Assert.NotNull(ui.AddStatusPanel("test"));
            ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "test", "Command", "StatusUpdate",
                "GatewayStatistics", PluginData.SetStatisticsToXml(new PluginData.GatewayStatistics())));
            // Loads the script into the editor, and the form is disposed straight after.
            using (GatewayScriptEditorForm editor = new GatewayScriptEditorForm())
                editor.ScriptSource = Script;
        }
    }
}
