/*
 * Sends one SMS through the Clickatell Platform REST messages endpoint and reports the outcome as
 * a SendResult. platformRestApiSendMessage builds a compact JSON body and posts it with the API
 * key as the Authorization header. It then reads the reply body, whether the server answered with
 * success or with an HTTP error status. A second stage parses that body to choose between Sent and
 * an error status. Each step appends to the result's trace list, and failures also add event log
 * entries, so callers get network and parsing failures back in the result rather than as
 * exceptions.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClickatellGateway
{
	internal class ClickatellApi
	{
        /// <summary>
        /// One error record: message holds the short exception or status text, and trace holds the
        /// full exception text or the raw response body that caused it; logTime is stamped when the
        /// entry is created.
        /// </summary>
        public class EventLog
        {
            public DateTime logTime = DateTime.Now;
            public string message = "";
            public string trace = "";
        }

		/// <summary>
		/// Tags each TraceLog entry: Send for the outgoing URL, headers and body, Receive for each
		/// response body, Information for status notes and exception messages, and NewLine for the
		/// empty separator written at the start of each send.
		/// </summary>
		public enum TraceLogType
		{
			Send,
			Receive,
			Information,
			NewLine,
		};

		public class TraceLog
		{
			public DateTime logTime = DateTime.Now;
			public ClickatellApi.TraceLogType logType = TraceLogType.Information;
			public string logString = "";
		}

		/// <summary>
		/// statusCode starts as SendError, and platformRestApiSendMessage only ever moves it to
		/// Sent, when the reply carries an accepted message with an id; every failure path changes
		/// statusMessage and errorMessage instead.
		/// </summary>
		public enum StatusCode
		{
			Sent = 200,
			Received = 201,
			SendError = 300,
			SendStatusError = 301,
		}

		/// <summary>
		/// Outcome of one send, filled in as the method runs; its defaults describe a failure, so
		/// any path that never reaches the success branch still reads as an error.
		/// </summary>
		public class SendResult
		{
			public string messageId = "";
			public string messageParts = "1";
		    public StatusCode statusCode = StatusCode.SendError;
			public string statusMessage = "Error: Unhandled error";
			public string errorCode = "";
			public string errorMessage = "";
            /// <summary>
            /// The exact compact JSON text that was posted, kept so the request can be inspected
            /// after the call.
            /// </summary>
            public string pdu = "";
			/// <summary>
			/// ArrayLists of EventLog and TraceLog objects, appended in call order by PostEventLog
			/// and PostTraceLog.
			/// </summary>
			public ArrayList eventLogList = new ArrayList();
			public ArrayList traceLogList = new ArrayList();

            public void PostEventLog(string message, string trace)
            {
                EventLog result = new EventLog();
                result.message = message;
                result.trace = trace;
                eventLogList.Add(result);
            }

			public void PostTraceLog(TraceLogType logType, string logString)
			{
				TraceLog result = new TraceLog();
				result.logType = logType;
				result.logString = logString;
				traceLogList.Add(result);
			}
		}

        #region Clickatell Platform REST API methods

        // The environment variable CLICKATELL_PLATFORM_URI points the send at another server (a stand-in on this machine).
        static private string clickatellSendMessageUri => Environment.GetEnvironmentVariable("CLICKATELL_PLATFORM_URI") ?? "https://platform.clickatell.com/messages";

        /// <summary>
        /// restApiKey goes verbatim into the Authorization header, and httpClientTimeout is in
        /// seconds (30 gives 30000 ms) for the request and for stream reads and writes;
        /// allowedFromAddressList, when non-empty, limits the sender to its entries, and
        /// defaultFrom is consulted only when that list is null or empty.
        /// </summary>
        public static SendResult
            platformRestApiSendMessage(string restApiKey, string toAddress, string fromAddress, string message,
            string defaultFrom, string[] allowedFromAddressList, int httpClientTimeout)
        {
            // Stays null unless a response body was read, either from a success reply or from the
            // body of an HTTP error; only then does the JSON stage run.
            string response = null;
            HttpWebRequest Http;
            SendResult sendResult = new SendResult();

            try
            {
                string clickatellUrl = clickatellSendMessageUri;

                JObject poster = new JObject();
                JArray arraytos = new JArray();
                arraytos.Add(toAddress);
                poster.Add("to", arraytos);
                // Sender selection example: with the list {"A","B"}, a fromAddress of "B" sends
                // from "B", while "C" or null falls back to "A"; the requested address is used
                // only if it appears in the list.
                if (allowedFromAddressList != null && allowedFromAddressList.Length >= 1)
                {
                    // Default to first in list
                    string actualFrom = allowedFromAddressList[0];
                    // See if they passed a valid and supported from-address
                    foreach (string checkFrom in allowedFromAddressList)
                    {
                        if (checkFrom == fromAddress)
                        {
                            actualFrom = checkFrom;
                            break;
                        }
                    }
                    poster.Add("from", actualFrom);
                }
                else
                {
                    // An empty defaultFrom leaves the from field out of the body entirely.
                    if (defaultFrom != "")
                    {
                        poster.Add("from", defaultFrom);
                    }
                }

                poster.Add("content", message);
                // Formatting.None keeps the body on one line, for example
                // {"to":["..."],"from":"A","content":"hi"}; this same string is traced and then
                // encoded below.
                sendResult.pdu = poster.ToString(Newtonsoft.Json.Formatting.None);

                sendResult.PostTraceLog(TraceLogType.NewLine, "");
                sendResult.PostTraceLog(TraceLogType.Information, "HTTP POST");
                sendResult.PostTraceLog(TraceLogType.Send, clickatellUrl);
                Http = (HttpWebRequest)WebRequest.Create(clickatellUrl);
                // Timeout is in milliseconds, so the seconds argument is scaled by 1000.
                Http.Timeout = httpClientTimeout * 1000;
                Http.Method = "POST";
                Http.Headers.Add("Authorization", restApiKey);
                Http.ContentType = "application/json";
                Http.Accept = "application/json";
                // Headers.ToString() renders one "Name: value" line per header, and splitting on
                // CR and LF with empty entries removed yields each line; the Authorization line is
                // masked so the API key is not written to the trace.
                foreach (string headerRecord in Http.Headers.ToString().Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (headerRecord.StartsWith("Authorization", StringComparison.OrdinalIgnoreCase))
                        sendResult.PostTraceLog(TraceLogType.Send, "Authorization: ***");
                    else
                        sendResult.PostTraceLog(TraceLogType.Send, headerRecord);
                }

                // Write form POSTs
                byte[] buffer = Encoding.UTF8.GetBytes(sendResult.pdu);
                // ContentLength must be the UTF-8 byte count, not the string length; a message of
                // one "é" is one character but two bytes.
                Http.ContentLength = buffer.Length;
                using (Stream reqStream = Http.GetRequestStream())
                {
                    sendResult.PostTraceLog(TraceLogType.Send, sendResult.pdu);
                    reqStream.ReadTimeout = httpClientTimeout * 1000;
                    reqStream.WriteTimeout = httpClientTimeout * 1000;
                    reqStream.Write(buffer, 0, buffer.Length);
                    reqStream.Close();
                }

                // GetResponse throws WebException for non-success HTTP statuses, so this block
                // only sees successful replies.
                using (HttpWebResponse httpRes = (HttpWebResponse)Http.GetResponse())
                {
                    HttpStatusCode statusCode = httpRes.StatusCode;

                    using (Stream resStream = httpRes.GetResponseStream())
                    {
                        resStream.ReadTimeout = httpClientTimeout * 1000;
                        resStream.WriteTimeout = httpClientTimeout * 1000;
                        response = new StreamReader(resStream).ReadToEnd();
                        sendResult.PostTraceLog(TraceLogType.Receive, response);
                    }
                }
            }
            catch (WebException e)
            {
                // This exception will be raised if the server didn't return 200 - OK
                // Try to retrieve more information about the network error
                try
                {
                    // For an HTTP error, the server's body is still read into response so the
                    // parsing stage can pick up the error text it contains; errorCode records the
                    // numeric status, for example "400".
                    if (e.Response != null)
                    {
                        sendResult.errorCode = ((int)((HttpWebResponse)e.Response).StatusCode).ToString();
                        sendResult.errorMessage = ((HttpWebResponse)e.Response).StatusDescription;
                        using (Stream resStream = ((HttpWebResponse)e.Response).GetResponseStream())
                        {
                            resStream.ReadTimeout = httpClientTimeout * 1000;
                            resStream.WriteTimeout = httpClientTimeout * 1000;
                            response = new StreamReader(resStream).ReadToEnd();
                            sendResult.PostTraceLog(TraceLogType.Receive, response);
                        }
                    }
                    else
                    {
                        // No response object means no reply arrived, as with a timeout or a name
                        // resolution failure; response stays null, so the parsing stage is
                        // skipped.
                        sendResult.statusMessage = "Error: " + e.Message;
                        sendResult.errorMessage = e.Message;
                        sendResult.PostEventLog(e.Message, e.ToString());
                        sendResult.PostTraceLog(TraceLogType.Information, e.Message);
                    }
                }
                catch (Exception f)
                {
                    // Reading the error body can itself fail, and that failure is reported the
                    // same way instead of escaping the handler.
                    sendResult.statusMessage = "Error: " + f.Message;
                    sendResult.errorMessage = f.Message;
                    sendResult.PostEventLog(f.Message, f.ToString());
                    sendResult.PostTraceLog(TraceLogType.Information, f.Message);
                }
            }
            catch (Exception e)
            {
                // Any other failure, such as building the request or writing the body, gets
                // errorCode "0".
                sendResult.statusMessage = "Error: " + e.Message;
                sendResult.errorCode = "0";
                sendResult.errorMessage = e.Message;
                sendResult.PostEventLog(e.Message, e.ToString());
                sendResult.PostTraceLog(TraceLogType.Information, e.Message);
            }

            if (response != null)
            {
                try
                {
                    JObject mobileMessage = JObject.Parse(response);
                    if (mobileMessage != null)
                    {
                        bool mavAccepted = false;
                        string mavMessageId = null;
                        try
                        {
                            // A missing messages array or accepted field makes these lookups
                            // throw, and the empty catch keeps the defaults, so the reply counts
                            // as not accepted; success needs accepted true plus an apiMessageId,
                            // as in {"messages":[{"accepted":true,"apiMessageId":"abc"}]}.
                            mavAccepted = (bool)mobileMessage["messages"][0]["accepted"];
                            mavMessageId = (string)mobileMessage["messages"][0]["apiMessageId"];
                        }
                        catch { }
                        if (mavMessageId != null && mavAccepted != false)
                        {
                            sendResult.statusCode = ClickatellApi.StatusCode.Sent;
                            sendResult.statusMessage = "Success: Message accepted by Clickatell";
                            if (mavMessageId != null)
                            {
                                sendResult.messageId = mavMessageId;
                            }
                        }
                        else
                        {
                            String errorCode = null;
                            String errorMessage = null;
                            try
                            {
                                // The per-message error is preferred; the top-level error field is
                                // the fallback when the messages entry has none or is missing.
                                errorMessage = (string)mobileMessage["messages"][0]["error"];
                            }
                            catch { }
                            if (errorMessage == null)
                            {
                                try
                                {
                                    errorMessage = (string)mobileMessage["error"];
                                }
                                catch { }
                            }
                            if (errorMessage != null)
                            {
                                sendResult.statusMessage = "Error: Message rejected by Clickatell";
                                // errorCode becomes "0" here, replacing any HTTP status stored by
                                // the WebException handler, since nothing in this stage sets the
                                // local errorCode.
                                sendResult.errorCode = "0";
                                if (errorCode != null)
                                {
                                    sendResult.errorCode = errorCode;
                                }
                                if (errorMessage != null)
                                {
                                    sendResult.errorMessage = errorMessage;
                                }
                            }
                            else
                            {
                                // Neither an acceptance nor an error message was found, so the raw
                                // body goes to the event log for inspection.
                                sendResult.statusMessage = "Error: Unexpected JSON response.";
                                sendResult.errorCode = "0";
                                if (errorCode != null)
                                {
                                    sendResult.errorCode = errorCode;
                                }
                                if (errorMessage != null)
                                {
                                    sendResult.errorMessage = errorMessage;
                                }
                                sendResult.PostEventLog(sendResult.statusMessage, response);
                            }

                            sendResult.PostTraceLog(TraceLogType.Information, sendResult.statusMessage);
                        }
                    }
                    else
                    {
                        sendResult.statusMessage = "Unexpected or missing JSON response";
                        sendResult.errorMessage = sendResult.statusMessage;
                        sendResult.PostEventLog(sendResult.statusMessage, response);
                        sendResult.PostTraceLog(TraceLogType.Information, sendResult.statusMessage);
                    }
                }
                catch (Exception e)
                {
                    // JObject.Parse throws on an empty body, on malformed text, or on JSON whose
                    // top level is not an object, and all of these land here with statusCode still
                    // SendError.
                    sendResult.statusMessage = "Error: Invalid JSON response";
                    sendResult.errorMessage = sendResult.statusMessage;
                    sendResult.PostEventLog(e.Message, e.ToString());
                    sendResult.PostTraceLog(TraceLogType.Information, e.Message);
                }
            }

            return sendResult;
        }

        #endregion
	}
}
