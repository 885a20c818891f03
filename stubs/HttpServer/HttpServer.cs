// Stand-in for the HttpServer library (not served by any registry): only the members that
// 010_EmailConnector and 017_WebConnector call. A TcpListener accepts connections; each one
// carries one request, read in full (headers and Content-Length body) before RequestReceived
// is raised with the connection as sender. The handler writes the raw response with Send and
// closes the connection. With a certificate the connection is wrapped in an SslStream.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace HttpServer
{
	public interface IHttpRequest
	{
		Stream Body { get; }
		bool BodyIsComplete { get; }
		string Method { get; }
		Uri Uri { get; }
		IPEndPoint RemoteEndPoint { get; }
		NameValueCollection Headers { get; }
		string[] AcceptTypes { get; }
		string[] UriParts { get; }
	}

	public interface IHttpClientContext
	{
		void Send(byte[] buffer);
		void Respond(string body);
		void Close();
	}

	public class RequestEventArgs : EventArgs
	{
		public RequestEventArgs(IHttpRequest request)
		{
			Request = request;
		}

		public IHttpRequest Request { get; private set; }
	}

	internal class HttpRequest : IHttpRequest
	{
		public Stream Body { get; set; }
		public bool BodyIsComplete { get; set; }
		public string Method { get; set; }
		public Uri Uri { get; set; }
		public IPEndPoint RemoteEndPoint { get; set; }
		public NameValueCollection Headers { get; set; }
		public string[] AcceptTypes { get; set; }
		public string[] UriParts { get; set; }
	}

	internal class HttpClientContext : IHttpClientContext
	{
		private readonly TcpClient client;
		private readonly Stream stream;

		public HttpClientContext(TcpClient client, Stream stream)
		{
			this.client = client;
			this.stream = stream;
		}

		public void Send(byte[] buffer)
		{
			stream.Write(buffer, 0, buffer.Length);
			stream.Flush();
		}

		public void Respond(string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html;charset=UTF-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
			Send(bytes);
		}

		public void Close()
		{
			stream.Close();
			client.Close();
		}
	}

	public class HttpListener
	{
		private readonly TcpListener listener;
		private readonly X509Certificate certificate;
		private readonly SslProtocols protocols;
		private readonly bool requireClientCertificate;
		private readonly RemoteCertificateValidationCallback validationCallback;
		private volatile bool stopped;

		public event EventHandler<RequestEventArgs> RequestReceived;

		private HttpListener(IPAddress address, int port, X509Certificate certificate, RemoteCertificateValidationCallback callback, SslProtocols protocols, bool requireClientCerts)
		{
			listener = new TcpListener(address, port);
			this.certificate = certificate;
			this.validationCallback = callback;
			this.protocols = protocols;
			this.requireClientCertificate = requireClientCerts;
		}

		public static HttpListener Create(IPAddress address, int port)
		{
			return new HttpListener(address, port, null, null, SslProtocols.None, false);
		}

		public static HttpListener Create(IPAddress address, int port, X509Certificate certificate, RemoteCertificateValidationCallback callback, SslProtocols protocols, bool requireClientCerts)
		{
			return new HttpListener(address, port, certificate, callback, protocols, requireClientCerts);
		}

		public void Start(int backlog)
		{
			listener.Start(backlog);
			Thread thread = new Thread(AcceptLoop);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
		}

		private void AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { HandleClient(client); });
			}
		}

		private void HandleClient(TcpClient client)
		{
			try
			{
				client.ReceiveTimeout = 30000;
				Stream stream = client.GetStream();
				string scheme = "http";
				if (certificate != null)
				{
					SslStream sslStream = new SslStream(stream, false, validationCallback);
					sslStream.AuthenticateAsServer(certificate, requireClientCertificate, protocols, false);
					stream = sslStream;
					scheme = "https";
				}
				HttpRequest request = ReadRequest(stream, scheme, (IPEndPoint)client.Client.RemoteEndPoint, (IPEndPoint)client.Client.LocalEndPoint);
				if (request == null)
				{
					client.Close();
					return;
				}
				EventHandler<RequestEventArgs> handler = RequestReceived;
				if (handler != null)
				{
					handler(new HttpClientContext(client, stream), new RequestEventArgs(request));
				}
				else
				{
					client.Close();
				}
			}
			catch (Exception)
			{
				client.Close();
			}
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) != -1 && c != '\n')
			{
				if (c != '\r')
				{
					line.Append((char)c);
				}
			}
			return (c == -1 && line.Length == 0) ? null : line.ToString();
		}

		private static HttpRequest ReadRequest(Stream stream, string scheme, IPEndPoint remote, IPEndPoint local)
		{
			string requestLine = ReadLine(stream);
			if (string.IsNullOrEmpty(requestLine))
			{
				return null;
			}
			string[] parts = requestLine.Split(' ');
			if (parts.Length < 2)
			{
				return null;
			}
			NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
			string line;
			while (!string.IsNullOrEmpty(line = ReadLine(stream)))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
				}
			}

			long length = 0;
			long.TryParse(headers["Content-Length"], out length);
			byte[] body = new byte[Math.Max(0L, length)];
			int read = 0, count;
			while (read < body.Length && (count = stream.Read(body, read, body.Length - read)) > 0)
			{
				read += count;
			}

			string host = headers["Host"];
			if (string.IsNullOrEmpty(host))
			{
				host = local.ToString();
			}
			Uri uri;
			if (!Uri.TryCreate(scheme + "://" + host + parts[1], UriKind.Absolute, out uri))
			{
				uri = new Uri(scheme + "://" + local + "/");
			}

			HttpRequest request = new HttpRequest();
			request.Method = parts[0];
			request.Uri = uri;
			request.Headers = headers;
			request.RemoteEndPoint = remote;
			request.Body = new MemoryStream(body, 0, read);
			request.BodyIsComplete = (read == body.Length);
			request.AcceptTypes = (headers["Accept"] ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			request.UriParts = uri.AbsolutePath.Split('/');
			return request;
		}
	}
}
