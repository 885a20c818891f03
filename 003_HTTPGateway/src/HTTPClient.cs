/*
 * Sends one message to an HTTP gateway and reports whether the gateway accepted it.
 * `getQueryString` first fills a query template with URL-encoded fields, after trimming and
 * re-encoding the message text. `SendMessage` then sends that query either as a GET appended to
 * the page or as a form-encoded POST body. It stores the status, body and a readable log in fields
 * for the properties to expose, and `HandleHttpResponse` checks the body against the
 * accepted-response setting. Every step is also split into timestamped trace lines, which
 * `GetTraceLogList` hands over and clears.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace HTTPGateway
{
	internal class HTTPClient
	{
		#region Construction
		
		/// <summary>
		/// The constructor copies every setting without validating it. `httpTimeout` is in
		/// milliseconds and is reused for the request timeout and for the read and write timeouts
		/// of each stream.
		/// </summary>
		public HTTPClient (string webPage, string queryTemplate, 
			bool usePostMethod, bool acceptResponse, string acceptedResponse, 
			PluginData.MessageEncoding messageEncoding, int maxMessageLength,
			bool httpAuthentication, string httpUsername, string httpPassword,
			int httpTimeout)
		{
			this.httpWebPage = webPage;
			this.httpAuthentication = httpAuthentication;
			this.httpUsername = httpUsername;
			this.httpPassword = httpPassword;
			this.httpQueryTemplate = queryTemplate;
			this.httpUsePostMethod = usePostMethod;
			this.httpAcceptResponse = acceptResponse;
			this.httpAcceptedResponse = acceptedResponse;
			this.messageEncoding = messageEncoding;
			this.maxMessageLength = maxMessageLength;
			this.httpTimeout = httpTimeout;
		}

		#endregion

		#region Private Attributes
		private bool httpAuthentication = false;
		private string httpWebPage = "";
		private string httpUsername = "";
		private string httpPassword = "";
		private string httpQueryTemplate = "";
		private bool httpUsePostMethod = false;
		private bool httpAcceptResponse = false;
		private string httpAcceptedResponse = "";
		private PluginData.MessageEncoding messageEncoding = PluginData.MessageEncoding.GsmDefaultAlphabet;
		private int maxMessageLength = 160;
		private int httpTimeout = 30000; // 30 secs
		/// <summary>
		/// These four fields hold the outcome of `SendMessage` and back the public properties. A
		/// status of -1 means no HTTP status has been received yet.
		/// </summary>
		private string httpResponse = "";
		private int httpResponseStatusCode = -1;
		private string httpLog = "";
		private string errorMessage = "";
		/// <summary>
		/// Created on the first `AddTraceLog` and set back to null each time `GetTraceLogList`
		/// hands its contents over.
		/// </summary>
		private ArrayList traceLogList = null;
		#endregion
		#region Properties

		
		public string ErrorMessage
		{
			get { return errorMessage; }
		}
		public string HTTPLog
		{
			get { return httpLog; }
		}
		public string HTTPResponse
		{
			get { return httpResponse; }
		}
		public int HTTPResponseStatusCode
		{
			get { return httpResponseStatusCode; }
		}
		#endregion
		#region Call HTTP Gateway

		
		/// <summary>
		/// Returns true only when no `WebException` occurred and `HandleHttpResponse` accepts the
		/// body. Exceptions other than `WebException`, such as a malformed URL rejected by
		/// `WebRequest.Create`, are not caught here and reach the caller.
		/// </summary>
		public bool SendMessage (string to, string from, string messageText, 
			string messageGuid, string messageInfo, string userId, string userInfo)
		{
			bool result = false;
			bool httpCommunicationError = false;
			HttpWebRequest httpRequest;
			string httpResult = "";

			string queryString = getQueryString (to, from, messageText, 
				messageGuid, messageInfo, userId, userInfo);

			if (httpUsePostMethod)
			{
				#region HTTP POST
				
				httpLog = "HTTP POST";
				AddTraceLog (TraceLogType.Send, httpLog);

				httpLog += "\r\n" + this.httpWebPage;
				AddTraceLog (TraceLogType.Send, this.httpWebPage);
				httpLog += "\r\n" + queryString;
				AddTraceLog (TraceLogType.Send, queryString);

				/* Create the request's URI and query string */
				byte[] queryStringBytes = System.Text.Encoding.ASCII.GetBytes(queryString);
			
				/* Create the HttpRequestMessage. Prepare the HTTP message to be 
					* submitted: credentials are only used when HTTP
					* authentication is enabled.
					*/
				httpRequest = (HttpWebRequest)WebRequest.Create (this.httpWebPage);

				if (httpAuthentication)
				{
					httpRequest.Credentials = new NetworkCredential(httpUsername, httpPassword);
				}

				httpRequest.Timeout = httpTimeout;

				httpRequest.Method = "POST";
				httpRequest.ContentType = "application/x-www-form-urlencoded";
				// `ContentLength` must equal the number of bytes written to the request stream
				// below; a mismatch makes the request fail.
				httpRequest.ContentLength = queryStringBytes.Length;

				try
				{
					/* Submit the HTTP request */
					using(Stream stm = httpRequest.GetRequestStream())
					{
						stm.ReadTimeout = httpTimeout;
						stm.WriteTimeout = httpTimeout;
						stm.Write(queryStringBytes, 0, queryStringBytes.Length);
					}
			
					/* Get the response */
					using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
					{
						// The status code is recorded before the body is read, so it is kept even
						// if reading the body throws a `WebException`.
						httpResponseStatusCode = (int)httpResponse.StatusCode;
						Stream s = httpResponse.GetResponseStream();
						s.ReadTimeout = httpTimeout;
						s.WriteTimeout = httpTimeout;
						StreamReader sr = new StreamReader(s);
						httpResult = sr.ReadToEnd();
					}
				}
				catch (WebException e)
				{
					httpCommunicationError = true;
					errorMessage = e.Message;
					// When the server answered with an error status, its body is not read and the
					// result becomes the status enum name, for example "NotFound" for 404.
					// Failures with no response at all, such as a timeout, use the exception
					// message instead.
					if (e.Response != null)
					{
						// Usually, a 404, 403, or 401 error code is reported
						httpResult = ((HttpWebResponse)e.Response).StatusCode.ToString();
						httpResponseStatusCode = (int)((HttpWebResponse)e.Response).StatusCode;
						AddTraceLog (TraceLogType.Receive, httpResponseStatusCode.ToString());
						e.Response.Close();
					}
					else
					{
						httpResult = e.Message;
					}
				}
				
				// This runs on both success and failure, so the trace always ends with either the
				// body or the error text.
				AddTraceLog (TraceLogType.Receive, httpResult);
				// Example log for a POST: "HTTP POST", the page, the query, a blank line, "200",
				// then the body.
				httpLog += "\r\n\r\n" + httpResponseStatusCode + "\r\n" + httpResult;
				httpResponse = httpResult;

				#endregion
			}
			else
			{
				#region HTTP GET

				httpLog = "HTTP GET";
				AddTraceLog (TraceLogType.Send, httpLog);

				httpLog += "\r\n" + this.httpWebPage + "?" + queryString;
				AddTraceLog (TraceLogType.Send, this.httpWebPage + "?" + queryString);

				httpRequest = (HttpWebRequest)WebRequest.Create(this.httpWebPage + "?" + queryString);

				if (httpAuthentication)
				{
					httpRequest.Credentials = new NetworkCredential(httpUsername, httpPassword);
				}

				// GET sets only the request timeout, because there is no request stream to
				// configure.
				httpRequest.Timeout = httpTimeout;
				
				/* Get the response */
				try
				{
					using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
					{
						httpResponseStatusCode = (int)httpResponse.StatusCode;
						Stream s = httpResponse.GetResponseStream();
						s.ReadTimeout = httpTimeout;
						s.WriteTimeout = httpTimeout;
						StreamReader sr = new StreamReader(s);
						httpResult = sr.ReadToEnd();
					}
				}
				catch (WebException e)
				{
					httpCommunicationError = true;
					errorMessage = e.Message;
					if (e.Response != null)
					{
						// Usually, a 404, 403, or 401 error code is reported
						httpResult = ((HttpWebResponse)e.Response).StatusCode.ToString();
						httpResponseStatusCode = (int)((HttpWebResponse)e.Response).StatusCode;
						AddTraceLog (TraceLogType.Receive, httpResponseStatusCode.ToString());
						e.Response.Close();
					}
					else
					{
						httpResult = e.Message;
					}
				}
					
				AddTraceLog (TraceLogType.Receive, httpResult);
				httpLog += "\r\n\r\n" + httpResponseStatusCode + "\r\n" + httpResult;
				httpResponse = httpResult;

				#endregion
			}

			// The accepted-response check runs only after a successful exchange. On a
			// `WebException`, `errorMessage` keeps the exception text and the method returns
			// false.
			if (!httpCommunicationError)
			{
				if (HandleHttpResponse (httpResult))
				{
					result = true;
				}
				else
				{
					errorMessage = String.Format("The response from the HTTP server does not contain or match '{0}'", this.httpAcceptedResponse);
					httpLog += "\r\n\r\n"+errorMessage;
				}
			}

			return result;
		}
		
		/// <summary>
		/// `messageText` must not be null, since `Replace` is called on it directly. The other
		/// values may be null, because `UrlEncode` passes null through and `String.Format` renders
		/// it as empty.
		/// </summary>
		private string getQueryString (string to, string from, string messageText, 
			string messageGuid, string messageInfo, string userId, string userInfo)
		{
			string queryString = httpQueryTemplate;

			// Escape all the "{" and "}" that may exist in the string so we can set
			// the string's place holders below
			queryString = queryString.Replace("{","{{");
			queryString = queryString.Replace("}","}}");

			// Worked example: the template "to=[to]&x={a}" becomes "to={0}&x={{a}}" after these
			// steps, and `String.Format` then yields "to=0123&x={a}". Tokens are case-sensitive, a
			// token that appears twice is filled twice, and an unused argument is simply ignored.
			queryString = queryString.Replace("[to]","{0}");
			queryString = queryString.Replace("[from]","{1}");
			queryString = queryString.Replace("[message-text]","{2}");
			queryString = queryString.Replace("[message-guid]","{3}");
			queryString = queryString.Replace("[message-info]","{4}");
			queryString = queryString.Replace("[user-id]","{5}");
			queryString = queryString.Replace("[user-info]","{6}");


			// CRLF is collapsed to LF before the length check, so each line break counts as one
			// character toward the limit.
			messageText = messageText.Replace ("\r\n", "\n");
				
			// The limit applies to characters before encoding, not to the encoded output. For
			// example, 200 characters with a maximum of 160 keep the first 160, which
			// `UnicodeHex4` then turns into 640 hex digits.
			if (messageText.Length > this.maxMessageLength)
			{
				messageText = messageText.Remove (this.maxMessageLength);
			}

			// Any encoding value not listed here leaves the text unchanged apart from the URL
			// encoding below.
			switch (this.messageEncoding)
			{
				case PluginData.MessageEncoding.GsmDefaultAlphabet:
					messageText = ConvertToGsmDefaultAlphabet(messageText);
					break;
				case PluginData.MessageEncoding.Ascii:
					messageText = ConvertToAscii(messageText);
					break;
				case PluginData.MessageEncoding.UnicodeHex2:
					messageText = ConvertToUnicodeHex2(messageText);
					break;
				case PluginData.MessageEncoding.UnicodeHex4:
					messageText = ConvertToUnicodeHex4(messageText);
					break;
				case PluginData.MessageEncoding.AsciiHex2:
					messageText = ConvertToAsciiHex2(messageText);
					break;
			}

			// Every value is URL-encoded before substitution, so spaces become "+". Hex encodings
			// produce only hex digits, which pass through URL encoding unchanged.
			queryString = String.Format 
				(	queryString, 
					HttpUtility.UrlEncode(to),
					HttpUtility.UrlEncode(from), 
					HttpUtility.UrlEncode(messageText),
					HttpUtility.UrlEncode(messageGuid),
					HttpUtility.UrlEncode(messageInfo),
					HttpUtility.UrlEncode(userId),
					HttpUtility.UrlEncode(userInfo)
				);
			return queryString;
		}

		/// <summary>
		/// Characters found in the alphabet string pass through unchanged; all others become '?'. A
		/// surrogate pair yields a single '?', and `i` is advanced past its low half.
		/// </summary>
		private string ConvertToGsmDefaultAlphabet (string source)
		{
			string result = "";
			string GsmDefaultAlphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà\x0C^{}\\[~]|€";

			for (int i = 0; i < source.Length; i ++)
			{
				if (char.IsSurrogatePair (source, i))
				{
					result += '?';
					i++;
				}
				else
				if ((GsmDefaultAlphabet.IndexOf (source[i]) != -1) )
				{
					result += source[i];
				}
				else
				{
					result += '?';
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps code points below 128 and replaces everything else with '?'. Surrogate pairs are
		/// counted once, as in the GSM conversion.
		/// </summary>
		private string ConvertToAscii (string source)
		{
			string result = "";
			for (int i = 0; i < source.Length; i ++)
			{
				if (char.IsSurrogatePair (source, i))
				{
					result += '?';
					i++;
				}
				else
				if (source[i] < 128)
				{
					result += source[i];
				}
				else
				{
					result += '?';
				}
			}
			return result;
		}

		/// <summary>
		/// Filters the text to ASCII first, then emits two uppercase hex digits per character, for
		/// example "Hi" becomes "4869".
		/// </summary>
		private string ConvertToAsciiHex2 (string source)
		{
			string result = "";
			byte[] sourceBytes = System.Text.Encoding.ASCII.GetBytes (ConvertToAscii(source));

			foreach (byte byteSource in sourceBytes)
			{
				result += byteSource.ToString ("X2");
			}
			return result;
		}

		/// <summary>
		/// Hex of the UTF-8 bytes, so the digits per character vary, for example "é" becomes
		/// "C3A9".
		/// </summary>
		private string ConvertToUnicodeHex2 (string source)
		{
			string result = "";
			byte[] sourceBytes = System.Text.Encoding.UTF8.GetBytes (source);

			foreach (byte byteSource in sourceBytes)
			{
				result += byteSource.ToString ("X2");
			}
			return result;
		}

		/// <summary>
		/// Hex of UTF-16 big-endian bytes, giving four digits per UTF-16 unit, for example "A"
		/// becomes "0041".
		/// </summary>
		private string ConvertToUnicodeHex4 (string source)
		{
			string result = "";
			byte[] sourceBytes = System.Text.Encoding.BigEndianUnicode.GetBytes (source);

			foreach (byte byteSource in sourceBytes)
			{
				result += byteSource.ToString ("X2");
			}
			return result;
		}

		#region HTTP Response

		/// <summary>
		/// Accepts any body when checking is off or the expected text is empty. A "regex:" prefix,
		/// matched in any case, makes the trimmed remainder a case-sensitive pattern, and an
		/// invalid pattern throws `ArgumentException` to the caller. Otherwise the check is a
		/// case-insensitive substring test, for example "OK" accepts "Status: ok".
		/// </summary>
		private bool HandleHttpResponse(string httpResult)
		{
			bool result = false;

			if (!this.httpAcceptResponse || this.httpAcceptedResponse == "")
			{
				result = true;
			}
			else
			if (this.httpAcceptedResponse.ToLowerInvariant().StartsWith("regex:"))
			{
				string pattern = this.httpAcceptedResponse.Substring (6).Trim();
				Regex r = new Regex (pattern);
				result = r.Match (httpResult).Success;
			}
			else if (httpResult.ToLowerInvariant().Contains (this.httpAcceptedResponse.ToLowerInvariant()))
			{
				result = true;
			}

			return result;
		}


		#endregion

		#endregion
		#region Logging

		public class TraceLogLine
		{
			/// <summary>
			/// The timestamp is taken when the line is created, that is, when `AddTraceLog` runs.
			/// </summary>
			public DateTime logDate = DateTime.Now;
			public TraceLogType type = TraceLogType.None;
			public string logLine = "";
		}

		/// <summary>
		/// Returns a copy of the pending lines and clears them, so each line is delivered once.
		/// Returns null if nothing was logged since the last call.
		/// </summary>
		public ArrayList GetTraceLogList()
		{
			ArrayList tempTraceLogList = null;
			if (this.traceLogList != null)
			{
				if (tempTraceLogList == null)
				tempTraceLogList = new ArrayList();

				tempTraceLogList.AddRange (this.traceLogList);
				this.traceLogList = null;
			}
			return tempTraceLogList;
		}

		public enum TraceLogType
		{
			None,
			Information,
			Send,
			Receive
		}

		private void AddTraceLog(TraceLogType logType, string logLine)
		{
			// Splitting on CR and LF while dropping empty pieces gives one entry per non-empty
			// line. An empty string adds nothing.
			string[] messageLines = logLine.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

			foreach (string messageLine in messageLines)
			{
				TraceLogLine traceLogLine = new TraceLogLine();
				traceLogLine.type = logType;
				traceLogLine.logLine = messageLine;
				if (traceLogList == null)
					traceLogList = new ArrayList();
				traceLogList.Add (traceLogLine);
			}

		}


		#endregion
	}
}
