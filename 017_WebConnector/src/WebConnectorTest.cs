/*
 * Runs one connector test command taken from a Hashtable and posts the outcome back to the host as
 * another Hashtable. Run reads the ConnectorTestCommand key and, for the HTTP client test, starts
 * the request on a delegate thread. It then polls StateMachine every 250 ms until the thread is
 * stopping. StateMachine handles a listening-port check, an HTTP client check, a refresh of HTML
 * files from embedded resources, and any other command as unknown, and each branch copies the
 * routing keys into the result. The HTTP path shares its outcome through instance fields: the
 * worker writes them, and StateMachine reads them once the busy flag clears.
 */
using System;
using System.Collections;
using System.Text;
using Weldador;
using static WebConnector.Database;

namespace WebConnector
{
    public class WebConnectorTest : ThreadBase
    {
        /// <summary>
        /// Input command whose keys select the test and supply its parameters; it is read again on
        /// every pass rather than copied into fields.
        /// </summary>
        private Hashtable testCommand;
        /// <summary>
        /// Signature that matches SendMessageInToHttpServer, so the request can run through
        /// BeginInvoke with a completion callback.
        /// </summary>
        private delegate Boolean SendMessageInToHttpServerDelegate();
        /// <summary>
        /// True from the moment the async request is queued until GetResultsOnCallback finishes;
        /// while it is true, the HTTP client branch of StateMachine posts nothing.
        /// </summary>
        private Boolean sendMessageInToHttpActive = false;
        /// <summary>
        /// Set by SendMessageInToHttpServer: true only after a response body was read, and false
        /// when any step threw; it starts false.
        /// </summary>
        private Boolean httpSuccess;
        /// <summary>
        /// This and acceptedResponse are loaded from the command inside SendMessageInToHttpServer,
        /// so they hold command values only after the worker has run.
        /// </summary>
        private Boolean requireAcceptedResponse;
        /// <summary>
        /// Accumulated text of the method, URL, body, response and any error messages; it is posted
        /// as CommandResultLog and searched for the accepted response.
        /// </summary>
        private String logResponseString = "";
        private String acceptedResponse = "";

        public WebConnectorTest(Hashtable testCommand)
            : base("", "")
        {
            this.testCommand = testCommand;
        }

        public void Run()
        {
            Start();

            try
            {
                // The client request starts here, before the first pass, so the busy flag is
                // already set when StateMachine first checks it and no empty result is posted
                // early.
                String command = GetHashtableValue(this.testCommand, "ConnectorTestCommand", "");
                if (command == "HTTPClientTest")
                {
                    SendMessageInToHttpServerAsync();
                }
            }
            catch (Exception ex)
            {
                // A failure while starting the request is only logged; the loop still runs and
                // StateMachine decides the result.
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // The port check, HTML refresh and unknown-command branches finish and call Stop in a
            // single pass, while the HTTP client branch may take many 250 ms passes until the
            // worker completes.
            while (!Stopping)
            {
                try
                {
                    StateMachine();
                }
                catch (Exception ex)
                {
                    // Errors from one pass are logged and the loop continues, so a throwing branch
                    // is tried again on the next pass.
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }
                System.Threading.Thread.Sleep(250);
            }

            SetStopped();
        }

        private void StateMachine()
        {
            // A fresh result table is built on each pass; Hashtable.Add throws on a repeated key,
            // so each branch must add every key only once.
            Hashtable result = new Hashtable();
            String command;
            String htmlFolder;
            String[] fileList;
            String copyString = "";
            Byte[] file;
            System.Net.Sockets.TcpListener tcpListener = null;

            command = GetHashtableValue(this.testCommand, "ConnectorTestCommand", "");

            if (command == "HTTPServerPortTest")
            {
                // Destination is set to the CommandSource so the reply goes back to whoever sent
                // the command.
                result.Add("Destination", GetHashtableValue(this.testCommand, "CommandSource", ""));
                result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
                result.Add("CommandSource", GetHashtableValue(this.testCommand, "CommandSource", ""));
                result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
                result.Add("PluginName", GetHashtableValue(this.testCommand, "PluginName", ""));
                result.Add("PluginType", GetHashtableValue(this.testCommand, "PluginType", ""));
                
                try
                {
                    // A missing port defaults to -1, which IPEndPoint rejects with an
                    // ArgumentOutOfRangeException; that is reported as a failed test below.
                    tcpListener = new System.Net.Sockets.TcpListener(new System.Net.IPEndPoint(System.Net.IPAddress.Any, (int)GetHashtableValue(this.testCommand, "HTTPServerPort", -1L)));
                    // Start binds the port on all interfaces. The success keys are added only
                    // after it returns, so a failure never leaves a CommandResult that a catch
                    // block would then add a second time.
                    tcpListener.Start();
                    
                    // CommandResult "0" means passed and "1" means failed, in every branch of this
                    // method.
                    result.Add("CommandResult", "0");
                    result.Add("CommandResultText", String.Format("HTTP server port {0} available.", GetHashtableValue(this.testCommand, "HTTPServerPort", "")));
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    result.Add("CommandResult", "1");
                    result.Add("CommandResultText", String.Format("The HTTP server did not start. Port {0} might already be in use by another service.", GetHashtableValue(this.testCommand, "HTTPServerPort", "")));
                    result.Add("CommandResultLog", ex.Message);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    result.Add("CommandResult", "1");
                    result.Add("CommandResultText", String.Format("HTTP server port {0} is not valid.", GetHashtableValue(this.testCommand, "HTTPServerPort", "")));
                    result.Add("CommandResultLog", ex.Message);
                }
                finally
                {
                    // The listener exists only when the endpoint was valid. Stopping it frees the
                    // port right after the check, and an error while stopping is ignored so it
                    // cannot replace the result already recorded.
                    if (tcpListener != null)
                    {
                        try
                        {
                            tcpListener.Stop();
                        }
                        catch { }
                    }
                }
                PostMessageToHost(result);
                Stop();
                return;
            }
            if (command == "HTTPClientTest")
            {
                // While the worker is still running, nothing is posted and this pass returns; the
                // flag is checked again 250 ms later.
                if (!this.sendMessageInToHttpActive)
                {
                    result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
                    result.Add("Destination", GetHashtableValue(this.testCommand, "CommandSource", ""));
                    result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
                    result.Add("PluginName",   GetHashtableValue(this.testCommand, "PluginName", ""));
                    result.Add("PluginType",   GetHashtableValue(this.testCommand, "PluginType", ""));

                    // With no required response, or an empty one, success depends only on whether
                    // a response body was read.
                    if ((this.requireAcceptedResponse == false) | (this.acceptedResponse == ""))
                    {
                        if (this.httpSuccess == true)
                        {
                            result.Add("CommandResult", "0");
                            result.Add("CommandResultText", "Response received from website");
                        }
                        else
                        {
                            result.Add("CommandResult", "1");
                            result.Add("CommandResultText", "No valid response received from website");
                        }
                    }
                    else
                    {
                        // The match ignores case and runs over the whole log, which also holds the
                        // method, URL and request body, not only the response; for example,
                        // accepted text "ok" matches a log ending in "Status: OK".
                        if ((this.httpSuccess == true) & (this.logResponseString.ToLowerInvariant().Contains(this.acceptedResponse.ToLowerInvariant())))
                        {
                            result.Add("CommandResult", "0");
                            result.Add("CommandResultText", String.Format("Response text '{0}' received from website", this.acceptedResponse));
                        }
                        else
                        {
                            result.Add("CommandResult", "1");
                            result.Add("CommandResultText", String.Format("Response text '{0}' was not received from website", this.acceptedResponse));
                        }
                    }
                    result.Add("CommandResultLog", this.logResponseString);

                    this.PostMessageToHost(result);
                    Stop();
                }
            }
            else if (command == "RefreshHTMLFiles")
            {
                htmlFolder = GetHashtableValue(this.testCommand, "HTMLFolder", "");
                // Names are split on commas with no trimming, so " b.css" keeps its leading space,
                // and an empty FileList still yields one empty name.
                fileList = GetHashtableValue(this.testCommand, "FileList", "").Split(new char[] { ',' });

                // Get file list from HTML folder
                String[] directory = null;
                try
                {
                    directory = System.IO.Directory.GetFiles(htmlFolder);
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                // Remove files
                foreach (String filename in fileList)
                {
                    try
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(htmlFolder, filename));
                        copyString = copyString + "Removed: " + filename + "\r\n";
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        copyString = copyString + "Remove failed: " + filename + "\r\n";
                    }
                }
                // Copy files
                foreach (String filename in fileList)
                {
                    try
                    {
                        // The resource is looked up by the lowercased name but written under the
                        // name as given; for example, "Index.HTML" reads resource "index.html" and
                        // writes the file Index.HTML.
                        file = Resources.GetFile(filename.ToLowerInvariant());
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(htmlFolder, filename), file);
                        copyString = copyString + "Copied: " + filename + "\r\n";
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        copyString = copyString + "Copy failed: " + filename + "\r\n";
                    }
                }

                result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
                result.Add("Destination", GetHashtableValue(this.testCommand, "CommandSource", ""));
                result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
                result.Add("PluginName", GetHashtableValue(this.testCommand, "PluginName", ""));
                result.Add("PluginType", GetHashtableValue(this.testCommand, "PluginType", ""));
                // CommandResult is "0" whatever happened to single files; per-file failures are
                // recorded only through PostEventLog.
                result.Add("CommandResult", "0");
                result.Add("CommandResultText", "Files copied to HTML folder");
                result.Add("CommandResultLog", "This is the log of the \r\ntest command.");
                
                this.PostMessageToHost(result);
                Stop();
            }
            else
            {
                result.Add("Command", GetHashtableValue(this.testCommand, "Command", ""));
                result.Add("Destination", GetHashtableValue(this.testCommand, "CommandSource", ""));
                result.Add("ConnectorTestCommand", GetHashtableValue(this.testCommand, "ConnectorTestCommand", ""));
                result.Add("PluginName", GetHashtableValue(this.testCommand, "PluginName", ""));
                result.Add("PluginType", GetHashtableValue(this.testCommand, "PluginType", ""));
                // Any command string not matched above, including a missing one that defaults to
                // empty, ends here with result "1".
                result.Add("CommandResult", "1");
                result.Add("CommandResultText", "Unknown command");
                result.Add("CommandResultLog", "This is the log of the \r\ntest command.");

                this.PostMessageToHost(result);
                Stop();
            }
        }

        /// <summary>
        /// Sends the HTTP request synchronously on the delegate's thread and reports through fields
        /// rather than the return value, which is true on every path. It reads the request settings
        /// from the command and fills the query template from a fixed test message. It then sends
        /// the result as a form POST body or appends it to the URL for a GET, and logs the response
        /// body or the error text.
        /// </summary>
        public Boolean SendMessageInToHttpServer()
        {
            try
            {
                String hostname = GetHashtableValue(this.testCommand, "HostName", "");
                Boolean usePostMethod = (GetHashtableValue(this.testCommand, "UsePostMethod", "0") == "1");
                String queryString = GetHashtableValue(this.testCommand, "QueryString", "");
                this.requireAcceptedResponse = (GetHashtableValue(this.testCommand, "RequireAcceptedResponse", "0") == "1");
                this.acceptedResponse = GetHashtableValue(this.testCommand, "AcceptedResponse", "");

                // Each key falls back to the current global value, so a missing key leaves that
                // format unchanged. These statics must be set before GetStringFromQueryTemplate
                // runs, because it formats the dates with them.
                Weldador.ThreadBase.GlobalOptions.dateFormat = GetHashtableValue(this.testCommand, "DateFormat", Weldador.ThreadBase.GlobalOptions.dateFormat);
                Weldador.ThreadBase.GlobalOptions.timeFormat = GetHashtableValue(this.testCommand, "TimeFormat", Weldador.ThreadBase.GlobalOptions.timeFormat);
                Weldador.ThreadBase.GlobalOptions.dateTimeFormat = GetHashtableValue(this.testCommand, "DateTimeFormat", Weldador.ThreadBase.GlobalOptions.dateTimeFormat);

                String queryStringFormatted = GetStringFromQueryTemplate(queryString, GetTestMessageInRecord());

                System.Net.HttpWebRequest httpRequest;
                System.Net.HttpWebResponse httpResponse;

                if (usePostMethod == true)
                {
                    this.logResponseString = "POST";
                    this.logResponseString = this.logResponseString + "\r\n" + hostname;
                    this.logResponseString = this.logResponseString + "\r\n\r\n" + queryStringFormatted;
                    
                    httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(hostname);
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    httpRequest.Method = "POST";
                    Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(queryStringFormatted);
                    // ContentLength is the UTF-8 byte count, not the character count, and it must
                    // be set before the request stream is opened.
                    httpRequest.ContentLength = bytes.Length;
                    using(System.IO.Stream stream = httpRequest.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                else
                {
                    this.logResponseString = "GET";
                    this.logResponseString = this.logResponseString + "\r\n" + hostname + "?" + queryStringFormatted;
                    // The "?" is appended even when the formatted query is empty.
                    httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(hostname + "?" + queryStringFormatted);
                }
                // HttpWebRequest.GetResponse throws WebException for error status codes as well as
                // for network failures, so both end in the catch with httpSuccess false.
                using (httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse())
                {
                    this.logResponseString = this.logResponseString + "\r\n\r\n" + new System.IO.StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                    this.httpSuccess = true;
                    
                    httpResponse.Close();
                }
            }
            catch (Exception ex)
            {
                this.httpSuccess = false;
                // The error message is appended after whatever request text was logged before the
                // failure.
                this.logResponseString = this.logResponseString + "\r\n\r\n" + ex.Message;
            }
            return true;
        }

        public void GetResultsOnCallback(IAsyncResult asyncResult)
        {
            try
            {
                // Runs on a pool thread when the worker finishes. The original delegate is
                // recovered from the AsyncResult so that EndInvoke can be called on it, and any
                // exception it raised surfaces here.
                SendMessageInToHttpServerDelegate sendMessageInToHttpServerDelegate = (SendMessageInToHttpServerDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)asyncResult).AsyncDelegate;
                sendMessageInToHttpServerDelegate.EndInvoke(asyncResult);
            }
            catch (Exception ex)
            {
                this.httpSuccess = false;
                this.logResponseString = this.logResponseString + "\r\n\r\n" + ex.Message;
            }
            // Cleared last, after the outcome fields are final, because StateMachine treats a
            // false flag as permission to read and post them.
            this.sendMessageInToHttpActive = false;
        }

        public void SendMessageInToHttpServerAsync()
        {
            // A second call while a request is in flight does nothing.
            if (!this.sendMessageInToHttpActive)
            {
                try
                {
                    // Set before BeginInvoke so that the callback, which clears it, cannot run
                    // before it has been set.
                    this.sendMessageInToHttpActive = true;
                    SendMessageInToHttpServerDelegate sendMessageInToHttpServerDelegate = new SendMessageInToHttpServerDelegate(SendMessageInToHttpServer);
                    AsyncCallback callback = new AsyncCallback(GetResultsOnCallback);
                    sendMessageInToHttpServerDelegate.BeginInvoke(callback, null);
                }
                catch (Exception ex)
                {
                    this.httpSuccess = false;
                    this.logResponseString = this.logResponseString + "\r\n\r\n" + ex.Message;
                }
            }
        }

        private String GetStringFromQueryTemplate(String template, MessageInRecord messageIn)
        {
            String result = "";
            
            // Escape braces in message templates to stop string.Format getting confused.
            result = template.Replace("{", "{{");
            result = result.Replace("}", "}}");

            // Tokens become numbered format items only after the braces were doubled, so the new
            // items stay single. For example, "t=[message-text]&x={a}" becomes "t={2}&x={{a}}" and
            // then formats to "t=Message+Text&x={a}".
            result = result.Replace("[from]", "{0}");
            result = result.Replace("[to]", "{1}");
            result = result.Replace("[message-text]", "{2}");
            result = result.Replace("[message-type]", "{3}");
            result = result.Replace("[sms-smsc]", "{4}");
            result = result.Replace("[sms-pdu]", "{5}");
            result = result.Replace("[send-date]", "{6}");
            result = result.Replace("[send-time]", "{7}");
            result = result.Replace("[receive-date]", "{8}");
            result = result.Replace("[receive-time]", "{9}");
            result = result.Replace("[gateway]", "{10}");
            result = result.Replace("[message-id]", "{11}");
            result = result.Replace("[message-part]", "{12}");
            result = result.Replace("[received-message-parts]", "{13}");
            result = result.Replace("[total-message-parts]", "{14}");

            // Every value is URL-encoded before it is inserted, so spaces become "+" and reserved
            // characters are escaped. The dates use the formats copied from the command in
            // SendMessageInToHttpServer.
            result = String.Format(result,
                System.Web.HttpUtility.UrlEncode(messageIn.from),
                System.Web.HttpUtility.UrlEncode(messageIn.to),
                System.Web.HttpUtility.UrlEncode(messageIn.message),
                System.Web.HttpUtility.UrlEncode(messageIn.messageType),
                System.Web.HttpUtility.UrlEncode(messageIn.smsc),
                System.Web.HttpUtility.UrlEncode(messageIn.pdu),
                System.Web.HttpUtility.UrlEncode(messageIn.sendTime.ToString(GlobalOptions.dateFormat)),
                System.Web.HttpUtility.UrlEncode(messageIn.sendTime.ToString(GlobalOptions.timeFormat)),
                System.Web.HttpUtility.UrlEncode(messageIn.receiveTime.ToString(GlobalOptions.dateFormat)),
                System.Web.HttpUtility.UrlEncode(messageIn.receiveTime.ToString(GlobalOptions.timeFormat)),
                System.Web.HttpUtility.UrlEncode(messageIn.gatewayName),
                System.Web.HttpUtility.UrlEncode(messageIn.messageId),
                System.Web.HttpUtility.UrlEncode(messageIn.messagePart.ToString()),
                System.Web.HttpUtility.UrlEncode(messageIn.receivedMessageParts.ToString()),
                System.Web.HttpUtility.UrlEncode(messageIn.totalMessageParts.ToString()));

            return result;
        }

        private MessageInRecord GetTestMessageInRecord()
        {
            // Fixed field values, with the send time one minute before the receive time, both
            // taken from the current clock.
            return new MessageInRecord()
            {
                from = "+60xxxxxxxxx",
                to = "+60xxxxxxxxx",
                message = "Message Text",
                messageType = "sms.text",
                smsc = "Message Text",
                pdu = "+60xxxxxxxxx",
                sendTime = DateTime.Now.Subtract(new TimeSpan(0, 1, 0)),
                receiveTime = DateTime.Now
            };
        }

    }
}
