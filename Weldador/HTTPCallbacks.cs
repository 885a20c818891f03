/*
 * Turns a module's events into calls to one configured web page. Each public method lays out its
 * fields, and Call builds an "action=...&module=..." query, sends it by GET or POST, and maps the
 * trimmed reply to true, false or the caller's default. The message and log methods catch any
 * failure, store the exception on the message and return the failure answer. In every case they
 * record the info, query and reply text on the message in finally. AcceptConnection and
 * ValidateUser let exceptions reach the caller, and ChangeSettings can replace the page and
 * options after construction.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Weldador
{
	/// <summary>
	/// Posts a module's messages, logins and connections to the configured callback web page and
	/// reads its answer. The page's reply decides: a reply that starts with "OK", "1", "true" or
	/// "accept" accepts, one that starts with "ERROR", "0", "false", "reject" or "block" refuses, and
	/// any other reply gives the caller's default. When the call itself fails, the exception is kept
	/// and the caller's failure answer is returned.
	/// </summary>
	public class HTTPCallbacks
	{
		private string webPage;
		private bool usePostMethod;
		private bool useMinimalClient;
		private int timeout;

		/// <param name="timeout">seconds</param>
		public HTTPCallbacks(string webPage, bool usePostMethod, bool useMinimalClient, int timeout)
		{
			ChangeSettings(webPage, usePostMethod, useMinimalClient, timeout);
		}

		public void ChangeSettings(string webPage, bool usePostMethod, bool useMinimalClient, int timeout)
		{
			this.webPage = webPage ?? "";
			this.usePostMethod = usePostMethod;
			this.useMinimalClient = useMinimalClient;
			// Zero or negative timeouts become 5 seconds. Call multiplies by 1000, so 5 gives 5000
			// ms for both the request and the read/write timeout.
			this.timeout = timeout > 0 ? timeout : 5;
		}

		public bool SendMessageInCallback(string module, PluginThread.MessageInInfo message, bool failureResult, bool defaultResult)
		{
			string info = "", query = "", result = "";
			try
			{
				// receiveTime is sent in the sortable "s" format, which has no time zone part.
				return Call("message_in", module, Fields("from", message.from, "to", message.to, "message", message.message,
					"messagetype", message.messageType, "messageid", message.messageId, "smsc", message.smsc,
					"gateway", message.gatewayName, "receivetime", message.receiveTime.ToString("s")),
					ref info, ref query, ref result, defaultResult);
			}
			catch (Exception e)
			{
				message.httpCallbackException = e;
				return failureResult;
			}
			finally
			{
				// Runs after both a reply and an exception, so a query built before a failure is
				// still kept. Values stay empty if Call threw before setting them.
				message.httpCallbackInfo = info;
				message.httpCallbackQuery = query;
				message.httpCallbackResult = result;
			}
		}

		public bool SendMessageOutCallback(string module, PluginThread.MessageOutInfo message, string ipNumber, bool failureResult, bool defaultResult)
		{
			string info = "", query = "", result = "";
			try
			{
				return Call("message_out", module, Fields("from", message.from, "to", message.to, "message", message.message,
					"messagetype", message.messageType, "userid", message.userId, "userinfo", message.userInfo,
					"messageguid", message.messageGuid, "ip", ipNumber),
					ref info, ref query, ref result, defaultResult);
			}
			catch (Exception e)
			{
				message.httpCallbackException = e;
				return failureResult;
			}
			finally
			{
				message.httpCallbackInfo = info;
				message.httpCallbackQuery = query;
				message.httpCallbackResult = result;
			}
		}

		public bool SendMessageLogCallback(string module, string userId, PluginThread.MessageOutResultInfo result, bool failureResult, bool defaultResult)
		{
			return SendResult("message_log", module, userId, result, failureResult, defaultResult);
		}

		public bool SendMessageLogUpdateCallback(string module, PluginThread.MessageOutResultInfo result, bool failureResult, bool defaultResult)
		{
			// Works like the log callback, except that the user id comes from the result itself.
			return SendResult("message_log_update", module, result.userId, result, failureResult, defaultResult);
		}

		private bool SendResult(string action, string module, string userId, PluginThread.MessageOutResultInfo message, bool failureResult, bool defaultResult)
		{
			string info = "", query = "", result = "";
			try
			{
				return Call(action, module, Fields("userid", userId, "from", message.from, "to", message.to, "message", message.message,
					"messageid", message.messageId, "messageguid", message.messageGuid, "statuscode", message.statusCode,
					"statustext", message.statusText, "errorcode", message.errorCode, "errortext", message.errorText,
					"gateway", message.gatewayName), ref info, ref query, ref result, defaultResult);
			}
			catch (Exception e)
			{
				message.httpCallbackException = e;
				return failureResult;
			}
			finally
			{
				message.httpCallbackInfo = info;
				message.httpCallbackQuery = query;
				message.httpCallbackResult = result;
			}
		}

		/// <summary>
		/// Asks the page whether a connection from ipNumber is accepted. Throws when the call fails.
		/// </summary>
		public bool AcceptConnection(string module, ref string userId, string ipNumber, ref string info, ref string query, ref string result)
		{
			// With a default of true, a reply that matches neither word list accepts the
			// connection.
			return Call("accept_connection", module, Fields("userid", userId, "ip", ipNumber), ref info, ref query, ref result, true);
		}

		/// <summary>
		/// Asks the page whether the user and password are valid; options are posted with them. A
		/// refusal's reply text is given back as errorText. Throws when the call fails.
		/// </summary>
		public bool ValidateUser(string module, ref string userId, string password, string ipNumber, ref string info, ref string query,
			ref string result, ref string errorCode, ref string errorText, Hashtable options)
		{
			// Options are added after the fixed fields with lowercased keys, so an option named
			// "IP" replaces the ip field.
			Hashtable fields = Fields("userid", userId, "password", password, "ip", ipNumber);
			if (options != null)
				foreach (DictionaryEntry option in options)
					fields[option.Key.ToString().ToLowerInvariant()] = option.Value == null ? "" : option.Value.ToString();
			// With a default of false, an unrecognised reply counts as invalid, and its text
			// becomes errorText.
			bool valid = Call("validate_user", module, fields, ref info, ref query, ref result, false);
			if (!valid)
				errorText = result;
			return valid;
		}

		private static Hashtable Fields(params string[] pairs)
		{
			Hashtable fields = new Hashtable();
			// Null values become empty strings. With an odd count, the last key is dropped.
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				fields[pairs[i]] = pairs[i + 1] ?? "";
			return fields;
		}

		private bool Call(string action, string module, Hashtable fields, ref string info, ref string query, ref string result, bool defaultResult)
		{
			// Only values are URL-encoded; keys are appended as given. The fields appear in
			// Hashtable enumeration order, not the order they were passed to Fields.
			StringBuilder queryBuilder = new StringBuilder("action=" + action + "&module=" + HttpUtility.UrlEncode(module ?? ""));
			foreach (DictionaryEntry field in fields)
				queryBuilder.Append("&" + field.Key + "=" + HttpUtility.UrlEncode((string)field.Value));
			query = queryBuilder.ToString();
			info = "HTTP callback '" + action + "' " + webPage;

			// The page is checked after query and info are set, so callers can record them even
			// when no page is configured.
			if (!webPage.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !webPage.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException("No callback web page is configured.");

			// For GET, the query is appended with "&" when the page address already contains "?",
			// and with "?" otherwise.
			string address = usePostMethod ? webPage : webPage + (webPage.Contains("?") ? "&" : "?") + query;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
			request.Timeout = timeout * 1000;
			request.ReadWriteTimeout = timeout * 1000;
			// The minimal client turns off keep-alive connections.
			request.KeepAlive = !useMinimalClient;
			if (usePostMethod)
			{
				byte[] body = Encoding.UTF8.GetBytes(query);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = body.Length;
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				result = reader.ReadToEnd().Trim();

			// Matching is case-insensitive and by prefix, with the accept words checked first. "OK
			// 12" and "100" accept, "Error: x" and "0" refuse, and an empty reply gives
			// defaultResult.
			string answer = result.ToLowerInvariant();
			foreach (string accept in new string[] { "ok", "1", "true", "accept" })
				if (answer.StartsWith(accept))
					return true;
			foreach (string refuse in new string[] { "error", "0", "false", "reject", "block" })
				if (answer.StartsWith(refuse))
					return false;
			return defaultResult;
		}
	}
}
