// Stand-in for the HTTP SMS provider's API that 007_ClickatellGateway speaks to (the provider's
// servers can't be reached here). It serves, on 127.0.0.1, the session API under /http/ (auth,
// getbalance, sendmsg, getmsgcharge, ping: one text line each) and the REST send (POST /messages,
// JSON). It issues sessions for the credentials it is started with, keeps the messages it accepts
// with their ids, charge and delivery status, and lowers its balance by each charge.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ProviderApi
{
	public class ProviderApiServer : IDisposable
	{
		public class Message
		{
			public string Id, To, From, Text;
			public decimal Charge;
			/// <summary>Delivery status code; 4 is "received by recipient".</summary>
			public int Status;
		}

		readonly HttpListener listener = new HttpListener();
		readonly string apiId, user, password, restKey;
		readonly HashSet<string> sessions = new HashSet<string>();
		readonly object sync = new object();

		public readonly Dictionary<string, Message> Messages = new Dictionary<string, Message>();
		public decimal Balance;
		/// <summary>Called with each request line and the first line of its answer.</summary>
		public Action<string> Log = delegate { };

		public ProviderApiServer(int port, string apiId, string user, string password, string restKey, decimal balance)
		{
			this.apiId = apiId;
			this.user = user;
			this.password = password;
			this.restKey = restKey;
			Balance = balance;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				int statusCode = 200;
				string body;
				try
				{
					lock (sync)
						body = Answer(context.Request, ref statusCode);
				}
				catch (Exception ex)
				{
					statusCode = 500;
					body = "ERR: 901, " + ex.Message;
				}
				Log(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + statusCode + " " + body.Split('\n')[0]);
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.StatusCode = statusCode;
				context.Response.ContentType = body.StartsWith("{") ? "application/json" : "text/plain";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		string Answer(HttpListenerRequest request, ref int statusCode)
		{
			string path = request.Url.AbsolutePath;
			if (request.HttpMethod == "POST" && path == "/messages")
				return RestSend(request, ref statusCode);

			// The gateway encodes text and sender as Windows-1252.
			NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query, Encoding.GetEncoding(1252));
			if (path == "/http/auth")
			{
				if (query["api_id"] != apiId || query["user"] != user || query["password"] != password)
					return "ERR: 001, Authentication failed";
				string session = Guid.NewGuid().ToString("N");
				sessions.Add(session);
				return "OK: " + session;
			}
			if (!sessions.Contains(query["session_id"] ?? ""))
				return "ERR: 003, Session ID expired";

			switch (path)
			{
				case "/http/ping":
					return "OK:";
				case "/http/getbalance":
					return "Credit: " + Balance.ToString(CultureInfo.InvariantCulture);
				case "/http/sendmsg":
					string text = query["text"] ?? query["data"] ?? "";
					if (query["unicode"] == "1")
						text = DecodeUnicode(text);
					Message message = Accept(query["to"], query["from"], text, Parts(text, query["unicode"] == "1", query["data"] != null));
					return message.Id.StartsWith("ERR:") ? message.Id : "ID: " + message.Id;
				case "/http/getmsgcharge":
					Message sent;
					if (!Messages.TryGetValue(query["apimsgid"] ?? "", out sent))
						return "ERR: 116, Invalid Unique Message ID";
					return "apiMsgId: " + sent.Id + " charge: " + sent.Charge.ToString(CultureInfo.InvariantCulture) + " status: " + sent.Status.ToString("000");
			}
			statusCode = 404;
			return "ERR: 902, Unknown request";
		}

		string RestSend(HttpListenerRequest request, ref int statusCode)
		{
			if (request.Headers["Authorization"] != restKey)
			{
				statusCode = 401;
				return new JObject { ["error"] = "Authentication failed" }.ToString(Newtonsoft.Json.Formatting.None);
			}
			JObject post = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
			string content = (string)post["content"] ?? "";
			JArray results = new JArray();
			foreach (JToken to in (JArray)post["to"])
			{
				Message message = Accept((string)to, (string)post["from"], content, Parts(content, false, false));
				bool accepted = !message.Id.StartsWith("ERR:");
				results.Add(new JObject { ["apiMessageId"] = accepted ? message.Id : null, ["accepted"] = accepted, ["to"] = (string)to, ["error"] = accepted ? null : message.Id });
			}
			statusCode = 202;
			return new JObject { ["messages"] = results, ["error"] = null }.ToString(Newtonsoft.Json.Formatting.None);
		}

		/// <summary>
		/// Keeps the message and lowers the balance by one credit a part. A refused message comes
		/// back with its error line ("ERR: …") as its id.
		/// </summary>
		Message Accept(string to, string from, string text, int parts)
		{
			Message message = new Message { To = to ?? "", From = from ?? "", Text = text, Charge = parts };
			if (!ulong.TryParse(message.To.TrimStart('+'), out _))
				message.Id = "ERR: 105, Invalid Destination Address";
			else if (Balance < message.Charge)
				message.Id = "ERR: 301, No Credit Left";
			else
			{
				message.Id = Guid.NewGuid().ToString("N");
				// There is no network behind the stand-in: an accepted message counts as received.
				message.Status = 4;
				Balance -= message.Charge;
				Messages[message.Id] = message;
			}
			return message;
		}

		/// <summary>Message parts: 160 GSM characters alone or 153 a part; 70 UCS-2 or 67 a part.</summary>
		static int Parts(string text, bool unicode, bool data)
		{
			int single = unicode ? 70 : 160, part = unicode ? 67 : 153;
			return data || text.Length <= single ? 1 : (text.Length + part - 1) / part;
		}

		/// <summary>The session API sends Unicode text as hex digits of big-endian UCS-2.</summary>
		static string DecodeUnicode(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return Encoding.BigEndianUnicode.GetString(bytes);
		}

		/// <summary>ProviderApi.exe port api_id user password rest_key [balance]</summary>
		public static int Main(string[] args)
		{
			if (args.Length < 5)
			{
				Console.WriteLine("usage: mono ProviderApi.exe <port> <api_id> <user> <password> <rest_key> [<balance>]");
				return 1;
			}
			decimal balance = args.Length > 5 ? decimal.Parse(args[5], CultureInfo.InvariantCulture) : 100;
			ProviderApiServer server = new ProviderApiServer(int.Parse(args[0]), args[1], args[2], args[3], args[4], balance);
			server.Log = line => Console.WriteLine(line);
			server.Start();
			Console.WriteLine("Provider API stand-in on http://127.0.0.1:" + args[0] + "/ (balance " + balance.ToString(CultureInfo.InvariantCulture) + ")");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
