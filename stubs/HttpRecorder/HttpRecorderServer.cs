// Stand-in for an HTTP SMS provider's send page, for 003_HTTPGateway's generic HTTP sends (no
// provider can be reached here). On 127.0.0.1 it records each request it is sent (method, path,
// query, content type and body) and answers each with one reply text, which the gateway's
// configured success text matches or not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace HttpRecorder
{
	public class HttpRecorderServer : IDisposable
	{
		public class Request
		{
			public string Method, Path, Query, ContentType, Body;
		}

		readonly HttpListener listener = new HttpListener();
		readonly List<Request> requests = new List<Request>();
		/// <summary>The text every request is answered with.</summary>
		public string Reply;
		public Action<Request> Log = delegate { };

		public HttpRecorderServer(int port, string reply)
		{
			Reply = reply;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		/// <summary>The requests received so far, oldest first.</summary>
		public List<Request> Requests
		{
			get { lock (requests) return new List<Request>(requests); }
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
				Request request = new Request();
				request.Method = context.Request.HttpMethod;
				request.Path = context.Request.Url.AbsolutePath;
				request.Query = context.Request.Url.Query.TrimStart('?');
				request.ContentType = context.Request.ContentType ?? "";
				request.Body = new StreamReader(context.Request.InputStream, Encoding.ASCII).ReadToEnd();
				lock (requests)
					requests.Add(request);
				Log(request);
				byte[] bytes = Encoding.UTF8.GetBytes(Reply);
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>HttpRecorder.exe port reply</summary>
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: mono HttpRecorder.exe <port> <reply text>");
				return 1;
			}
			HttpRecorderServer server = new HttpRecorderServer(int.Parse(args[0]), args[1]);
			server.Log = request => Console.WriteLine(request.Method + " " + request.Path + (request.Query == "" ? "" : "?" + request.Query)
				+ (request.Body == "" ? "" : " [" + request.ContentType + "] " + request.Body) + " -> " + server.Reply);
			server.Start();
			Console.WriteLine("HTTP recorder on http://127.0.0.1:" + args[0] + "/ answering \"" + args[1] + "\"");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
