/*
 * Answers HTTP requests for the connector and forwards queued incoming messages to a configured
 * external HTTP server. OnRequest hands each request to GetHttpResponse, which matches the
 * trimmed, lowercased path against the "http/..." API endpoints and the "xml/..." web app
 * endpoints, and otherwise serves a file from the embedded resources or from the html folder. The
 * matching Respond overload then writes the status line, headers and body straight to the client,
 * and the connection is closed afterwards. In the other direction, SendMessageInToHttpServerAsync
 * runs SendMessageInToHttpServer on a delegate thread, guarded by sendMessageInToHttpActive, which
 * GetResultsOnCallback clears. That loop fills the query template for each queued record, sends it
 * by GET or POST, can turn the reply into an outgoing message, and removes the record once the
 * reply is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;

using HttpServer;
using System.Web;

using Weldador;

namespace WebConnector
{
    public partial class WebConnector : ConnectorPluginThread
    {
        /// <summary>
        /// OnRequest is a callback from HTTP Server when a complete HTTP request is received from the client/browser
        /// </summary>
        private void OnRequest(object source, HttpServer.RequestEventArgs args)
        {
            IHttpClientContext httpContext;
            IHttpRequest httpRequest;

            // The event source is the client connection and args carries the parsed request. Both
            // casts run before the try, so an error here is not logged by this method.
            httpContext = (HttpServer.IHttpClientContext)source;
            httpRequest = (HttpServer.IHttpRequest)args.Request;

            // Any exception from building or sending the response goes to the event log instead of
            // back to the HTTP server, and the finally block still closes the connection.
            try
            {
                // get the Http response message
                ServerRequestHandler.Response httpResponse = GetHttpResponse(httpRequest);
                // GetHttpResponse sets bodyBytes only on the file branch, for a found file or the
                // not-found page, so non-null bytes mean a binary file response. In that case body
                // holds only the trimmed path. If both the file and the not-found page come back
                // null, the else branch sends that path string as text.
                if (httpResponse.bodyBytes != null)
                {
                    // send the Http response message
                    Respond(httpContext, httpResponse.httpVersion, httpResponse.statusCode, httpResponse.reason, httpResponse.bodyBytes, httpResponse.contentType, httpResponse.headerList);

                    // now that the response has been sent, we can add the dummy html for the log entry  etc. 
                    httpResponse.body = GetFileResponseHeader(httpContext, httpResponse.httpVersion, httpResponse.statusCode, httpResponse.reason, httpResponse.bodyBytes, httpResponse.contentType, httpResponse.body);
                }
                else
                {
                    // send the Http response message
                    Respond(httpContext, httpResponse.httpVersion, httpResponse.statusCode, httpResponse.reason, httpResponse.body, httpResponse.contentType, httpResponse.headerList);
                }


                // if traceLogging is on, write some stuff in the trace file
                if (TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "HTTP Server", httpRequest.RemoteEndPoint.Address.ToString() + " " + httpResponse.body);
                }
            }
            catch (Exception exc)
            {
                // Errors from GetHttpResponse are already caught there, so this mostly catches
                // failures in Respond, such as an invalid HTTP version or a failing Send.
                PostEventLog(DateTime.Now, EventError, exc.Message, exc.ToString());
            }
            finally
            {
                // The nested try keeps a failure while closing from escaping the finally block and
                // masking the earlier handling.
                try
                {
                    // Every request closes its connection after one response, so the
                    // Content-Length header only tells the client how much to read, not where a
                    // next response would start.
                    httpContext.Close();
                }
                catch (Exception exc2)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventError, exc2.Message, exc2.ToString());
                }
            }
        }

        /// <summary>
        /// Respond to an incoming HTTP request (convert the 'body' from string to an array of bytes to allow unicode messages)
        /// </summary>
        private void Respond(IHttpClientContext context, string httpVersion, HttpStatusCode statusCode, string reason, string body, string contentType, List<string> headerList)
        {
            // Content-Length must count bytes, not characters. With UTF-8, a body of "é" is 1
            // character but 2 bytes, so the length is taken from the encoded bytes.
            ulong length;
            String headerRows = "";

            // Callers that leave contentType null or empty get plain "text/html" with no charset
            // parameter.
            if (String.IsNullOrEmpty(contentType))
            {
                contentType = "text/html";
            }

            // Only versions starting with "HTTP/1" pass. "HTTP/2" or an empty version throws
            // ArgumentException, which OnRequest logs, and nothing is written to the client.
            if (String.IsNullOrEmpty(httpVersion) || !httpVersion.StartsWith("HTTP/1"))
                throw new ArgumentException("Invalid HTTP version");

            // An empty reason is replaced by the enum name, so HttpStatusCode.NotFound yields
            // "NotFound" and the line reads "HTTP/1.1 404 NotFound".
            if (String.IsNullOrEmpty(reason))
                reason = statusCode.ToString();

            // Each headerList entry must be a complete "Name: value" line without a line ending,
            // because CRLF is appended here. An empty list adds nothing.
            foreach (string header in headerList)
            {
                headerRows = headerRows + header + "\r\n";
            }

            // convert the 'body' from string to an array of bytes to allow unicode messages
            length = (ulong)UTF8Encoding.UTF8.GetBytes(body).Length;

            // An empty body gives just the status line, the extra headers and the blank line, with
            // no Content-Type or Content-Length. Otherwise {5} is the content type, {3} the byte
            // length, {6} the extra rows followed by the CRLF that ends the header block, and {4}
            // the body. For example, with no extra headers and body "hello": "HTTP/1.1 200
            // OK\r\nContent-Type: text/html\r\nContent-Length: 5\r\n\r\nhello".
            string tmp = String.IsNullOrEmpty(body)
                             ? httpVersion + " " + (int)statusCode + " " + reason + "\r\n" + headerRows + "\r\n"
                             : String.Format("{0} {1} {2}\r\n" + "Content-Type: {5}\r\n" + "Content-Length: {3}\r\n" + "{6}\r\n" + "{4}", httpVersion, (int)statusCode, reason == null ? statusCode.ToString() : reason, length, body, contentType, headerRows);
            {
                // The whole message, headers and body, is encoded as UTF-8 here, so the body bytes
                // sent match the length computed above.
                byte[] buffer = Encoding.UTF8.GetBytes(tmp);
                // The complete response goes out in a single Send call on the client context.
                context.Send(buffer);
            }
        }

        /// <summary>
        /// Respond to an incoming HTTP request (convert the 'body' from string to an array of bytes to allow unicode messages)
        /// </summary>
        private void Respond(IHttpClientContext context, string httpVersion, HttpStatusCode statusCode, string reason, byte[] body, string contentType, List<string> headerList)
        {
            // This overload sends bytes as they are, for files and images that must not go through
            // a string conversion.
            ulong length;
            String rows = "";
            // The ArrayList collects the header bytes and then the body bytes into one sequence,
            // so a single Send can deliver both.
            ArrayList buffer = new ArrayList();

            if (String.IsNullOrEmpty(contentType))
            {
                contentType = "text/html";
            }

            if (String.IsNullOrEmpty(httpVersion) || !httpVersion.StartsWith("HTTP/1"))
                throw new ArgumentException("Invalid HTTP version");

            if (String.IsNullOrEmpty(reason))
                reason = statusCode.ToString();

            foreach (string row in headerList)
            {
                rows = rows + row + "\r\n";
            }

            // Content-Length is the raw byte count of the file, for example 1234 for a 1234-byte
            // image.
            length = (ulong)body.Length;

            // Only the header is formatted here, ending with the extra rows and the blank CRLF
            // line. The binary body is appended after it as bytes rather than through
            // String.Format.
            string tmp = body == null
                             ? httpVersion + " " + (int)statusCode + " " + reason + "\r\n" + rows + "\r\n"
                             : String.Format("{0} {1} {2}\r\n" + "Content-Type: {4}\r\n" + "Content-Length: {3}\r\n" + "{5}\r\n", httpVersion, (int)statusCode, reason == null ? statusCode.ToString() : reason, length, contentType, rows);
            {
                // Header text is encoded as UTF-8 and goes first, and the file bytes follow
                // unchanged.
                buffer.AddRange(UTF8Encoding.UTF8.GetBytes(tmp));
                buffer.AddRange(body);
                // ToArray(typeof(byte)) turns the boxed elements back into a byte[] for Send.
                context.Send((byte[])buffer.ToArray(typeof(byte)));
            }
        }



        /// <summary>
        /// Builds the response header text of a file response, for the trace log
        /// </summary>
        private string GetFileResponseHeader(IHttpClientContext context, string httpVersion, HttpStatusCode statusCode, string reason, byte[] body, string contentType, string fileName)
        {
            ArrayList buffer = new ArrayList();

            // The same defaults and checks as in Respond are repeated so the logged header matches
            // the one that was sent. Unlike Respond, the extra header rows are not included.
            if (String.IsNullOrEmpty(contentType))
            {
                contentType = "text/html";
            }

            if (String.IsNullOrEmpty(httpVersion) || !httpVersion.StartsWith("HTTP/1"))
                throw new ArgumentException("Invalid HTTP version");

            if (String.IsNullOrEmpty(reason))
                reason = statusCode.ToString();

            // The length is that of the file bytes that were sent; the text built here is never
            // sent to the client.
            ulong length = (ulong)body.Length;

            // For a 1234-byte "img/logo.png" this yields "HTTP/1.1 200 OK\r\nContent-Type:
            // image/png\r\nContent-Length: 1234\r\n\r\n", and the marker is appended below.
            string tmp = body == null
                             ? httpVersion + " " + (int)statusCode + " " + reason + "\r\n" + "\r\n"
                             : String.Format("{0} {1} {2}\r\n" + "Content-Type: {4}\r\n" + "Content-Length: {3}\r\n" + "\r\n", httpVersion, (int)statusCode, reason == null ? statusCode.ToString() : reason, length, contentType);

            // add dummy html to tmp, to give the user some info in the connector tracelog
            tmp = tmp + "<file:" + fileName + ">";

            return tmp;
        }



        /// <summary>
        /// GetHttpResponse creates a ResponseMessage and returns it
        /// </summary>
        private ServerRequestHandler.Response GetHttpResponse(IHttpRequest httpListenerRequest)
        {
            // Fields left unset by a branch keep the values that Response starts with. The
            // disabled and license-error branches, for example, set only body and not statusCode.
            ServerRequestHandler.Response response = new ServerRequestHandler.Response();
            Encoding encoding = UTF8Encoding.UTF8;
            // Both switches are read once per request. The API block and the XML block are each
            // skipped entirely when their switch is off.
            bool httpServerApiEnabled = connectorConfiguration.connectorInfo.httpServerApiEnabled;
            bool httpServerWebAppEnabled = connectorConfiguration.connectorInfo.httpServerWebAppEnabled;


            // capture the request for the tracelog
            if (TraceLogEnabled)
            {
                // The method and the original URI, including the query string, are logged before
                // any routing, so even rejected requests appear in the trace.
                SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpListenerRequest.Method.ToString());
                SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpListenerRequest.Uri.OriginalString.ToString());
            }

            // An exception in any handler is logged below, and the response filled in so far is
            // still returned to OnRequest.
            try
            {
                // check for traditional HTTP API send-message
                if (httpServerApiEnabled)
                {
                    // Paths are compared after lowercasing and trimming slashes and spaces at both
                    // ends, so "/HTTP/Send-Message/" matches. LocalPath excludes the query string,
                    // and the API endpoints accept any method.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/send-message")
                    {
                        // When sending is disabled, the matching path still returns here with the
                        // error text, so the request never reaches the file lookup.
                        if (SendEnabled)
                        {
                            response.statusCode = System.Net.HttpStatusCode.OK;
                            response.body = HttpSendMessage(httpListenerRequest);
                        }
                        else
                            response.body = "ERROR:303 Sending messages is disabled";

                        // The first matching endpoint returns at once. Each path is a distinct
                        // literal, so no request can match two blocks.
                        return response;
                    }
                }

                // check for traditional HTTP API remove-queued-message
                if (httpServerApiEnabled)
                {
                    // The remove-queued-message path is served by HttpUpdateSentMessage and always
                    // gets status OK. Its body is sent with whatever content type Response starts
                    // with.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/remove-queued-message")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = HttpUpdateSentMessage(httpListenerRequest);
                        return response;
                    }
                }


                // check for traditional HTTP API request-status-update
                if (httpServerApiEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/request-status-update")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = HttpGetMessageStatusUpdate(httpListenerRequest);
                        // The content type switches to XML only when the handler's text starts
                        // with "<". Plain error strings keep the starting content type, and
                        // Respond uses "text/html" if that is empty.
                        if (response.body.StartsWith("<"))
                            response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for traditional HTTP API request-received-messages
                if (httpServerApiEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/request-received-messages")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = HttpGetReceivedMessages(httpListenerRequest);
                        if (response.body.StartsWith("<"))
                            response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }


                // check for traditional HTTP API request-server-status
                if (httpServerApiEnabled)
                {
                    // This http/ status endpoint and the xml/request-server-status endpoint
                    // further down are separate paths, served by different methods and controlled
                    // by separate switches.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/request-server-status")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = HttpRequestServerStatus(httpListenerRequest);
                        if (response.body.StartsWith("<"))
                            response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }


                // check for  HTTP API send-server-command
                if (httpServerApiEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "http/send-server-command")
                    {
                        // The light-edition check comes first, so the sendServerCommandEnabled
                        // setting matters only for other license types.
                        if (licenseType == PluginThread.LicenseType.Light)
                        {
                            response.body = "ERROR:307 The 'send-server-command' operation is not available in the light edition";
                        }
                        else
                        {
                            if (connectorConfiguration.connectorInfo.sendServerCommandEnabled)
                            {
                                response.statusCode = System.Net.HttpStatusCode.OK;
                                response.body = SendServerCommand(httpListenerRequest);
                            }
                            else
                                response.body = "ERROR:307 The 'send-server-command' operation is disabled";
                        }
                        // The "ERROR:307" texts don't start with "<", so they are sent without the
                        // XML content type.
                        if (response.body.StartsWith("<"))
                            response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }


                // checks for XML service requests

                // check for XML Login request
                if (httpServerWebAppEnabled)
                {
                    // XML endpoints need a POST with a complete body. A GET to "/xml/login"
                    // matches none of them and falls through to the file lookup, which looks for a
                    // file named "xml/login".
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/login" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlLogin(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML request-user-info request
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/get-user-info" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlGetUserInfo(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Send-Messages
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/send-messages" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        // When sending is disabled, an XML error body from XmlGetErrorResponse is
                        // returned, but neither statusCode nor the XML content type is set in this
                        // branch.
                        if (SendEnabled)
                        {
                            response.statusCode = System.Net.HttpStatusCode.OK;
                            response.body = XmlSendMessages(httpListenerRequest);
                            response.contentType = "text/xml;charset=UTF-8";
                        }
                        else
                            response.body = XmlGetErrorResponse("306", "Operation not allowed");

                        return response;
                    }
                }

                // check for XML Request-Received-Messages
                if (httpServerWebAppEnabled)
                {
                    // The received-message and sent-message endpoints come in request/update
                    // pairs, each mapped to its own Xml handler with the same POST and
                    // complete-body rule.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-received-messages" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestReceivedMessages(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Update-Received-Messages
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/update-received-messages" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlUpdateReceivedMessages(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Request-Sent-Messages
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-sent-messages" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestSentMessages(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Update-Sent-Messages
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/update-sent-messages" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlUpdateSentMessages(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Edit-User
                if (httpServerWebAppEnabled)
                {
                    // The user and contact endpoints follow the same pattern: status OK, the
                    // handler's XML as body, and an XML content type set without looking at the
                    // body.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/edit-user" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlEditUser(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Request-User-List
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-user-list" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestUserList(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }


                // check for XML Edit-Contact
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/edit-contact" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlEditContact(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Request-Contact-Send-List
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-contact-send-list" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestContactSendList(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Request-Contact-Page
                if (httpServerWebAppEnabled)
                {
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-contact-page" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestContactPage(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }

                // check for XML Request-Server-Status
                if (httpServerWebAppEnabled)
                {
                    // This is the last XML endpoint. Any request that reaches past it, including
                    // every request when both switches are off, is treated as a file request.
                    if (httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }) == "xml/request-server-status" && httpListenerRequest.BodyIsComplete && httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                    {
                        response.statusCode = System.Net.HttpStatusCode.OK;
                        response.body = XmlRequestServerStatus(httpListenerRequest);
                        response.contentType = "text/xml;charset=UTF-8";
                        return response;
                    }
                }


                // then check for a html file
                response.bodyBytes = HttpGetFile(httpListenerRequest);
                // HttpGetFile returns null for a missing file, a disabled web app, a path outside
                // the html folder, or any read error, so all of these produce the 404 page.
                if (response.bodyBytes == null)
                {
                    // The not-found page comes from the embedded resources, but its content type
                    // is still taken from the requested path. A missing "x.png" is served as
                    // notfound.html labelled "image/png".
                    response.bodyBytes = Resources.GetFile("notfound.html");
                    response.contentType = HttpGetContentType(httpListenerRequest);
                    response.statusCode = System.Net.HttpStatusCode.NotFound;
                    // An explicit reason stops Respond from falling back to the enum name
                    // "NotFound".
                    response.reason = "Not Found";

                    // add dummy html to response, to give the user some info in the connector tracelog
                    response.body = httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' });
                }
                else
                {
                    // Found files get status OK and a content type chosen by extension. The body
                    // string set below is only for the trace log, because bodyBytes is what gets
                    // sent.
                    response.statusCode = System.Net.HttpStatusCode.OK;
                    response.contentType = HttpGetContentType(httpListenerRequest);

                    // add dummy html to response, to give the user some info in the connector tracelog
                    response.body = httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' });
                }
            }
            catch (Exception exception)
            {
                // The partly filled response is still returned. An exception in an API handler can
                // leave body unset, and that value then goes to Respond.
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message,  exception.ToString());
            }

            return response;
        }




        /// <summary>
        /// Returns the data in the query string of an HTTP POST
        /// </summary>
        private string GetHttpPostQueryString(IHttpRequest httpListenerRequest)
        {
            // An empty string is returned if reading the body fails, and the error is logged
            // instead of thrown.
            string postString = "";

            try
            {
                // The request body is decoded as UTF-8 and read to its end, giving the raw form or
                // post data as one string.
                StreamReader stream = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
                postString = stream.ReadToEnd();

                // capture add to historyItem string
                if (TraceLogEnabled)
                {
                    // The raw posted data goes to the trace log exactly as received, before any
                    // parsing by the caller.
                    SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + postString);
                }
            }
            catch (Exception exc)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exc.Message, exc.ToString());
            }

            return postString;
        }




        /// <summary>
        /// Returns the requested file
        /// </summary>
        private byte[] HttpGetFile(IHttpRequest httpListenerRequest)
        {
            // A null result means "no file" to GetHttpResponse, which then serves the not-found
            // page.
            byte[] bytes = null;
            String fileName;

            try
            {
                // With the web app switched off no file is ever served, so every non-endpoint path
                // gets 404.
                if (connectorConfiguration.connectorInfo.httpServerWebAppEnabled)
                {
                    // if internal web app then 
                    if (connectorConfiguration.connectorInfo.httpServerUseInternalWebApp)
                    {
                        // For the internal web app, the root path "/" trims to "", which maps to
                        // "index.html".
                        fileName = httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' });
                        if (fileName == "")
                            fileName = "index.html";
                        // Embedded resources are looked up by the lowercased path with its forward
                        // slashes kept, for example "css/site.css".
                        bytes = Resources.GetFile(fileName.ToLowerInvariant());
                    }
                    else
                    {
                        // For an external folder, forward slashes become backslashes to form a
                        // Windows relative path, so "/css/Site.css" becomes "css\site.css".
                        fileName = httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' }).Replace("/", "\\");
                        // A rooted name would make Path.Combine drop htmlPath entirely. For
                        // example "/c:/data/x.txt" becomes "c:\data\x.txt", which is rooted, so it
                        // is refused.
                        if (Path.IsPathRooted(fileName))
                            return null;
                        fileName = Path.Combine(htmlPath, fileName);
                        // Segments such as ".." could still resolve above htmlPath after
                        // combining. IsInsideFolder compares the fully resolved paths and rejects
                        // anything outside.
                        if (!IsInsideFolder(htmlPath, fileName))
                            return null;
                        // A folder path serves the index.html inside it. If that file doesn't
                        // exist, File.Exists below fails and null is returned.
                        if (Directory.Exists(fileName))
                            fileName = Path.Combine(fileName, "index.html");
                        if (File.Exists(fileName))
                        {
                            // The whole file is read into memory and later sent in one buffer by
                            // the byte[] Respond overload.
                            bytes = File.ReadAllBytes(fileName);
                        }
                    }
                }
            }
            catch
            {
            }
            // Every exception above is swallowed, so any I/O or path error leaves bytes null and
            // is answered as not found.
            return bytes;
        }

        /// <summary>
        /// Returns true if the path resolves to the base folder or a location below it
        /// </summary>
        private bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base folder means the current directory. Trailing separators are trimmed so
            // "C:\web\" and "C:\web" compare as equal.
            string root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Requiring the separator after the root stops "C:\web2\a.html" from counting as
            // inside "C:\web". The comparison ignores case, as Windows paths do.
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }



        /// <summary>
        /// Determines content type of requested file
        /// </summary>
        private String HttpGetContentType(IHttpRequest httpListenerRequest)
        {
            // The type is chosen by the extension of the request path only; unknown extensions,
            // including ".html", keep this UTF-8 HTML default.
            String contentType = "text/html;charset=UTF-8";
            string fileName;

            try
            {
                fileName = httpListenerRequest.Uri.LocalPath.ToLowerInvariant().Trim(new char[] { '/', ' ' });

                // Each check tests the whole trimmed, lowercased path, so "IMG/A.PNG" gives
                // "image/png". The suffixes can't overlap, so at most one check matches.
                if (fileName.ToLowerInvariant().EndsWith(".js"))
                    contentType = "text/javascript;charset=UTF-8";

                if (fileName.ToLowerInvariant().EndsWith(".css"))
                    contentType = "text/css;charset=UTF-8";

                if (fileName.ToLowerInvariant().EndsWith(".gif"))
                    contentType = "image/gif";

                if (fileName.ToLowerInvariant().EndsWith(".jpg"))
                    contentType = "image/jpeg";

                if (fileName.ToLowerInvariant().EndsWith(".jpeg"))
                    contentType = "image/jpeg";

                if (fileName.ToLowerInvariant().EndsWith(".png"))
                    contentType = "image/png";

                // The catch below swallows any error in reading the path and keeps the HTML
                // default.
                if (fileName.ToLowerInvariant().EndsWith(".ico"))
                    contentType = "image/vnd.microsoft.icon";
            }
            catch
            {
            }

            return contentType;
        }


        /// <summary>
        /// Forwards the queued received messages to the configured HTTP server
        /// </summary>
        public bool SendMessageInToHttpServer()
        {
            // The method drains the forward queue synchronously and is meant to run on the worker
            // thread started by SendMessageInToHttpServerAsync.
            Database.MessageInRecord messageIn;
            HttpWebRequest httpRequest;
            HttpWebResponse httpResponse;
            byte[] bytes;
            StreamReader stream;


            // get the next message to forward
            messageIn = database.GetMessageInForwardRecord();

            // The loop ends when the database returns no more records or when Stopping is set. The
            // next record is fetched only after the current one has been handled.
            while (messageIn != null)
            {
                // Each record has its own try, so a failure for one record is logged and the loop
                // goes on to fetch the next.
                try
                {
                    string body;

                    // send the message via GET or POST
                    // format the queryString from the queryStringTemplate
                    string queryString = GetStringFromQueryTemplate(connectorConfiguration.connectorInfo.httpClientQueryTemplate, messageIn);

                    // The query string is built from httpClientQueryTemplate with URL-encoded
                    // values. POST sends it as a form body, and GET appends it to the URL after
                    // "?".
                    if (connectorConfiguration.connectorInfo.httpClientUsePostMethod)
                    {
                        // Create request
                        httpRequest = (HttpWebRequest)WebRequest.Create(connectorConfiguration.connectorInfo.httpClientUrl);
                        // The form content type tells the receiver to parse the body as
                        // "name=value&..." pairs, matching the encoded template.
                        httpRequest.ContentType = "application/x-www-form-urlencoded";
                        httpRequest.Method = "POST";

                        // Create POST request
                        bytes = UTF8Encoding.UTF8.GetBytes(queryString);
                        // ContentLength is the UTF-8 byte count and must be set before the request
                        // stream is opened.
                        httpRequest.ContentLength = bytes.Length;

                        // The request stream is disposed before GetResponse is called, which
                        // completes the upload of the body.
                        using (Stream outputStream = httpRequest.GetRequestStream())
                        {
                            outputStream.Write(bytes, 0, bytes.Length);
                        }

                        if (TraceLogEnabled)
                        {
                            // The URL and the posted body are logged on separate lines, because a
                            // POST URL carries no query string.
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "HTTP Client", "POST " + httpRequest.RequestUri.AbsoluteUri);
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "HTTP Client", queryString);
                        }
                    }
                    else
                    {
                        // Create request
                        httpRequest = (HttpWebRequest)HttpWebRequest.Create(connectorConfiguration.connectorInfo.httpClientUrl + "?" + queryString);

                        // For GET, the logged absolute URI already contains the encoded query
                        // built from the template.
                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "HTTP Client", "GET " + httpRequest.RequestUri.AbsoluteUri);
                        }
                    }


                    // Get response
                    using (httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        // Get the response stream
                        stream = new StreamReader(httpResponse.GetResponseStream());

                        // read the body
                        body = stream.ReadToEnd();
                    }

                    // Reaching this point means GetResponse returned. An error status makes it
                    // throw WebException instead, and the catch below leaves the record in the
                    // queue.
                    if (TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Client", body);
                    }

                    // When enabled, a non-empty reply from the external server becomes a new
                    // outgoing message back to the original sender.
                    if (connectorConfiguration.connectorInfo.httpClientReplyResponse)
                    {
                        if (body.Trim() != "")
                        {
                            bool forward;

                            // create a new MessageOutInfo
                            PluginThread.MessageOutInfo messageOut = new PluginThread.MessageOutInfo();

                            // fill it
                            messageOut.to = messageIn.from;
                            // From and to are swapped, so the reply goes from the number that
                            // received the message to the number that sent it.
                            messageOut.from = messageIn.to;
                            // The trimmed body becomes the text, so leading and trailing
                            // whitespace or line breaks from the server are dropped.
                            messageOut.message = body.Trim();

                            // Forwarding starts as allowed. The optional callback and then the
                            // whitelist can each turn it off.
                            forward = true;

                            // if we should use the httpCallback then 
                            if (connectorConfiguration.connectorInfo.enableHttpCallBacks && GlobalOptions.httpCallbacksEnabled && GlobalOptions.httpCallBacksPostMessageOut)
                            {
                                // callback the messageOut-info to Weldador 
                                forward = httpCallback.SendMessageOutCallback(this.moduleName, messageOut, "", GlobalOptions.httpCallBacksMessageOutResponse, true);

                                // capture for trace log
                                if (TraceLogEnabled && messageOut.httpCallbackInfo != "")
                                {
                                    // Callback details are traced only when the callback filled
                                    // httpCallbackInfo, with a blank line before them to set the
                                    // block apart.
                                    SaveTraceLogLine(DateTime.Now, TraceLogType.NewLine, "");
                                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, messageOut.httpCallbackInfo);
                                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                                    // The action line reports the final callback decision,
                                    // "message accepted" or "message blocked".
                                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    action:    " + (forward ? "message accepted" : "message blocked"));
                                }

                                // if excetion then
                                if (messageOut.httpCallbackException != null)
                                {
                                    // The event text reports the outcome according to the
                                    // httpCallBacksMessageOutResponse option, which is also passed
                                    // to SendMessageOutCallback.
                                    string message = "HTTP callback '" + "message_out" + "' failed, " + (GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");

                                    // post eventlog
                                    PostEventLog(DateTime.Now, ThreadBase.EventError, message, messageOut.httpCallbackException.ToString());

                                    // and update trace log
                                    if (TraceLogEnabled)
                                    {
                                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    exception: " + message + " " + messageOut.httpCallbackException.Message);
                                    }
                                }
                            }

                            // if forward == true, check whitelist etc.
                            if (forward)
                            {
                                // An empty numberWhitelist disables the check, so every
                                // destination is allowed.
                                if (connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)
                                {
                                    // A destination rejected by the whitelist is reported once as
                                    // a warning event and once in the trace log, using the
                                    // InvalidDestinationNumber resource text.
                                    forward = BlackWhiteList.CheckWhiteList(messageOut.to, connectorConfiguration.connectorInfo.numberWhitelist);
                                    if (!forward)
                                    {
                                        PostEventLog(DateTime.Now, EventWarning, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                                    }
                                }
                            }

                            // if forward == true
                            if (forward)
                            {
                                // forward the message
                                PostMessageOut(messageOut);
                            }
                        }
                    }

                    // remove the messageRecord if the reply should begin with the acceptedResponse-string
                    bool removeMessageInForwardRecord = false;

                    // The record is removed when no accepted-response text is configured or
                    // requiring it is turned off. Otherwise the body must contain that text,
                    // ignoring case. With "OK" configured, "ok: stored" removes the record and
                    // "error" keeps it.
                    if (connectorConfiguration.connectorInfo.httpClientAcceptedResponse == "" || !connectorConfiguration.connectorInfo.httpClientRequireAcceptedResponse)
                        removeMessageInForwardRecord = true;
                    else
                        if (body.ToLowerInvariant().Contains(connectorConfiguration.connectorInfo.httpClientAcceptedResponse.ToLowerInvariant()))
                            removeMessageInForwardRecord = true;

                    // Removal happens whether or not a reply message was posted; the two decisions
                    // are independent.
                    if (removeMessageInForwardRecord)
                    {
                        // remove the messageInRecord
                        database.RemoveMessageInForwardRecord(messageIn.recordId);
                    }
                    else
                    {
                        // The event details repeat the URL and the query as they were sent, joined
                        // with "?" only for GET.
                        if (connectorConfiguration.connectorInfo.httpClientUsePostMethod)
                        {
                            // post to eventlog
                            PostEventLog(DateTime.Now, EventError, "HTTP Client: No or invalid response after HTTP request.", connectorConfiguration.connectorInfo.httpClientUrl + "\r\n\r\n" + queryString);
                        }
                        else
                        {
                            // post to eventlog
                            PostEventLog(DateTime.Now, EventError, "HTTP Client: No or invalid response after HTTP request.", connectorConfiguration.connectorInfo.httpClientUrl + "?" + queryString);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // After an exception the record is not removed. The loop still asks the
                    // database for the next record unless Stopping is set.
                    PostEventLog(DateTime.Now, EventError, exc.Message, exc.ToString());
                }

                // if we should still process the queue, get the next record
                if (Stopping == false)
                    messageIn = database.GetMessageInForwardRecord();
                else
                    messageIn = null;
            }

            // Returns true whenever the loop ends. Per-record failures are reported only through
            // the event log.
            return true;

        }



        /// <summary>
        /// Completes an asynchronous forward run
        /// </summary>
        public void GetResultsOnCallback(IAsyncResult asyncResult)
        {
            try
            {
                // The framework's AsyncResult gives back the delegate that was started, and its
                // EndInvoke must be called to finish the asynchronous call.
                SendMessageInToHttpServerDelegate d = ((SendMessageInToHttpServerDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)asyncResult).AsyncDelegate);
                // EndInvoke rethrows any exception that escaped SendMessageInToHttpServer, such as
                // a database error outside the per-record try, so it gets logged here.
                d.EndInvoke(asyncResult);

            }
            catch (Exception exc)
            {
                PostEventLog(DateTime.Now, EventError, exc.Message, exc.ToString());
            }

            // The flag is cleared after success and after failure alike, so the next
            // SendMessageInToHttpServerAsync call can start a new run.
            sendMessageInToHttpActive = false;
        }



        /// <summary>
        /// Starts forwarding the queued received messages, unless a forward run is already active
        /// </summary>
        public void SendMessageInToHttpServerAsync()
        {
            // While a run is active the call does nothing. Records queued meanwhile are picked up
            // by that run's next database fetch or by a later call.
            if (sendMessageInToHttpActive == false)
            {
                try
                {
                    // The flag is set before BeginInvoke, so a call arriving while the worker
                    // starts sees a run as already active.
                    sendMessageInToHttpActive = true;
                    SendMessageInToHttpServerDelegate worker = new SendMessageInToHttpServerDelegate(SendMessageInToHttpServer);
                    AsyncCallback completedCallback = new AsyncCallback(GetResultsOnCallback);
                    // BeginInvoke runs SendMessageInToHttpServer on a thread-pool thread and calls
                    // GetResultsOnCallback when it completes. No state object is passed.
                    worker.BeginInvoke(completedCallback, null);
                }
                catch (Exception exc)
                {
                    PostEventLog(DateTime.Now, EventError, exc.Message, exc.ToString());
                }
            }
        }






        /// <summary>
        /// GetStringFromQueryTemplate replaces [] with {} and encodes all variables, so that they are ready for the query-string
        /// </summary>
        private string GetStringFromQueryTemplate(string template, Database.MessageInRecord messageIn)
        {
            string queryTemplate = "";

            // Literal braces in the template are doubled first so that String.Format keeps them.
            // "f=[from]&j={x}" becomes "f={0}&j={{x}}", and with a sender of 12345 the result is
            // "f=12345&j={x}".
            queryTemplate = template.Replace("{", "{{");
            queryTemplate = queryTemplate.Replace("}", "}}");
            // Tokens are matched case-sensitively and must appear exactly as written. Any other
            // bracketed text is left as literal text.
            queryTemplate = queryTemplate.Replace("[from]", "{0}");
            queryTemplate = queryTemplate.Replace("[to]", "{1}");
            queryTemplate = queryTemplate.Replace("[message-text]", "{2}");
            queryTemplate = queryTemplate.Replace("[message-type]", "{3}");
            queryTemplate = queryTemplate.Replace("[sms-smsc]", "{4}");
            queryTemplate = queryTemplate.Replace("[sms-pdu]", "{5}");
            // Dates and times are formatted with the global date and time formats, so the receiver
            // must parse whatever those options produce.
            queryTemplate = queryTemplate.Replace("[send-date]", "{6}");
            queryTemplate = queryTemplate.Replace("[send-time]", "{7}");
            queryTemplate = queryTemplate.Replace("[receive-date]", "{8}");
            queryTemplate = queryTemplate.Replace("[receive-time]", "{9}");
            queryTemplate = queryTemplate.Replace("[gateway]", "{10}");
            queryTemplate = queryTemplate.Replace("[message-id]", "{11}");
            queryTemplate = queryTemplate.Replace("[message-part]", "{12}");
            queryTemplate = queryTemplate.Replace("[received-message-parts]", "{13}");
            queryTemplate = queryTemplate.Replace("[total-message-parts]", "{14}");


            // Each value is URL-encoded before it is inserted, for example spaces become "+",
            // while the template's own text stays as written. A template without tokens comes out
            // unchanged apart from the brace unescaping.
            queryTemplate = String.Format(queryTemplate,
                HttpUtility.UrlEncode(messageIn.from),          //  0 = [from]
                HttpUtility.UrlEncode(messageIn.to),        //  1 = [to]
                HttpUtility.UrlEncode(messageIn.message),           //  2 = [message-text]
                HttpUtility.UrlEncode(messageIn.messageType),           //  3 = [message-type]
                HttpUtility.UrlEncode(messageIn.smsc),              //  4 = [sms-smsc]
                HttpUtility.UrlEncode(messageIn.pdu),               //  5 = [sms-pdu]
                HttpUtility.UrlEncode(messageIn.sendTime.ToString(GlobalOptions.dateFormat)),             //  6 = [send-date]
                HttpUtility.UrlEncode(messageIn.sendTime.ToString(GlobalOptions.timeFormat)),             //  7 = [send-time]
                HttpUtility.UrlEncode(messageIn.receiveTime.ToString(GlobalOptions.dateFormat)),          //  8 = [receive-date]
                HttpUtility.UrlEncode(messageIn.receiveTime.ToString(GlobalOptions.timeFormat)),          //  9 = [receive-time]
                HttpUtility.UrlEncode(messageIn.gatewayName),       // 10 = [gateway]
                HttpUtility.UrlEncode(messageIn.messageId),         // 11 = [message-id]
                HttpUtility.UrlEncode(messageIn.messagePart.ToString()),        // 12 = [message-part]
                HttpUtility.UrlEncode(messageIn.receivedMessageParts.ToString()),       // 13 = [received-message-parts]
                HttpUtility.UrlEncode(messageIn.totalMessageParts.ToString())       // 14 = [total-message-parts]
                );

            // The result is the finished query string, without a leading "?", used as the POST
            // body or appended to the GET URL.
            return queryTemplate;
        }
    }
}
