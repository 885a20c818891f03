/*
 * Handles HTTP calls to a text-messaging API. HandleRequest first authenticates the caller from a
 * Basic Authorization header. It then reads the parameters from the POST body or the query string
 * and routes outbound smsmessaging paths to the outbound message handler. The literal login
 * "admin" is checked against a password hash read from the global options, and other logins are
 * checked against the database only when multi-user mode is on. Any exception raised while
 * handling is posted to the event log, and the response built up to that point is still returned.
 */
using System;
using System.Text;
using HttpServer;
using Weldador;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.Data;

namespace WebConnector
{
  class OneApiRequestHandler
  {
    Database database;
    PluginData.ConnectorInfo connectorInfo;
    bool multiUser;
    private enum RequestContentType { URLEncoded, XML, JSON };
    private string adminPasswordHash = "";


    public OneApiRequestHandler(Database database, 
      PluginData.ConnectorInfo connectorInfo, 
      bool multiUser)
    {
      this.database = database;
      // The hash is read once here, so a handler keeps the admin hash it was constructed with even
      // if the global option is reassigned later.
      adminPasswordHash = ThreadBase.GlobalOptions.adminPasswordHash;
      this.connectorInfo = connectorInfo;
      this.multiUser = multiUser;
    }


    public ServerRequestHandler.Response HandleRequest(IHttpRequest httpRequest)
    {
      ServerRequestHandler.Response response = new ServerRequestHandler.Response();

      string userName = null;
      RequestContentType requestContentType = RequestContentType.URLEncoded;
      string content = "";

      try
      {
        GetResponseContentType(httpRequest.AcceptTypes);
        requestContentType = GetRequestContentType(httpRequest.Headers["Content-Type"]);

        // A null user name means the credentials were missing or rejected; the 401 with a Basic
        // challenge asks the client to resend with credentials.
        userName = Authenticate(httpRequest.Headers["Authorization"]);
        if (userName == null)
        {
          response.statusCode = HttpStatusCode.Unauthorized;
          response.headerList.Add("WWW-Authenticate: Basic realm=\"Weldador SMS Server\"");
        }
        else
        {

          // A POST body is decoded as UTF-8 and written, prefixed with the caller's address, to
          // the trace log; other methods take the query string, whose leading '?'
          // HttpUtility.ParseQueryString skips.
          if (httpRequest.Method.ToUpperInvariant() == "POST")
          {
            StreamReader streamReader = new StreamReader(httpRequest.Body, Encoding.UTF8);
            content = streamReader.ReadToEnd();
            response.SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.Receive, 
              httpRequest.RemoteEndPoint.Address.ToString() + " " + content);
          }
          else
          {
            content = httpRequest.Uri.Query;
          }

          NameValueCollection requestParameterList = GetRequestContent(content, requestContentType);

          // check resource type and request type
          if (httpRequest.UriParts.Length == 6
            && httpRequest.UriParts[2] == "smsmessaging"
            && httpRequest.UriParts[3] == "outbound")
          {
            // Reached only for paths that split into exactly six parts with smsmessaging and
            // outbound in the third and fourth place; any other path leaves the default response
            // untouched.
            if (httpRequest.Method.ToUpperInvariant() == "POST")
            {
              response = HandleOutboundPostMessage(httpRequest, requestParameterList);
            }
            else
            {
              response.statusCode = HttpStatusCode.MethodNotAllowed;
              response.body = "405 GET Method Not Allowed";
            }
          }
          

        }

      }
      catch(Exception ex)
      {
        // Errors such as a malformed Base64 credential end up here, and the partly built response
        // is returned as is.
        response.PostEventLog(DateTime.Now, ThreadBase.EventError, ex.Message, ex.ToString());
      }

      return response;
    }


    private RequestContentType GetRequestContentType(string contentTypeHeader)
    {
      return RequestContentType.URLEncoded;
    }

    /// <summary>
    /// Walks the Accept list in order and stops at the first application/xml or application/json,
    /// compared case-insensitively; for example ["text/html", "application/json",
    /// "application/xml"] yields JSON, and a null list or one with neither yields XML.
    /// </summary>
    private string GetResponseContentType(string[] acceptContentTypeList)
    {
      string responseContentType = "application/xml";
      if (acceptContentTypeList != null)
      {
        foreach (string mimeType in acceptContentTypeList)
        {
          if (mimeType.ToLowerInvariant() == "application/xml")
          {
            break;
          }
          if (mimeType.ToLowerInvariant() == "application/json")
          {
            responseContentType = "application/json";
            break;
          }
        }
      }
      return responseContentType;
    }

    /// <summary>
    /// Expects "Basic &lt;base64&gt;": the first five characters are cut off, the rest is decoded
    /// as UTF-8 and split at the first colon, so "user:pa:ss" gives the login "user" and the
    /// password "pa:ss". Text with no colon gives null. The admin password may match either hash
    /// format, after which the admin record is looked up with an empty password.
    /// </summary>
    private string Authenticate(string authorization)
    {
      string userName = null;
      string userLogin = "";
      string userPassword = "";
      
      Database.UserInfoRecord userInfo = null;

      // extract auth credentials
      if (authorization != null && authorization.ToLowerInvariant().StartsWith("basic"))
      {
        byte[] authenticationBytes = Convert.FromBase64String(authorization.Substring(5).Trim());
        string authenticationString = Encoding.UTF8.GetString(authenticationBytes);
        int indexOfDoubleDots = authenticationString.IndexOf(':');
        if (indexOfDoubleDots >= 0)
        {
          userLogin = authenticationString.Substring(0, indexOfDoubleDots);
          userPassword = authenticationString.Substring(indexOfDoubleDots + 1);

          // admin global user?
          if (userLogin == "admin")
          {
            if (database.CheckPassword(userPassword, adminPasswordHash)
              || database.CheckMD5Password(userPassword, adminPasswordHash))
            {
              userInfo = database.GetLoginUserInfo(userLogin, "");
              if (userInfo != null)
              {
                userName = userInfo.userName;
              }
            }
          }

          // multi user?
          // login with user-specific password
          if (multiUser && userLogin != "admin")
          {
            userInfo = database.GetLoginUserInfo(userLogin, userPassword);
            if (userInfo != null)
            {
              userName = userInfo.userName;
            }
          }
        }

      }

      return userName;
    }

    /// <summary>
    /// URL-encoded content is decoded as UTF-8. A repeated key keeps every value, and reading that
    /// key returns the values joined by commas: "a=1&amp;a=2" reads as "1,2". Any other content
    /// type gives an empty collection.
    /// </summary>
    private NameValueCollection GetRequestContent(string content, RequestContentType contentType)
    {
      NameValueCollection requestContent = new NameValueCollection();

      // parse as form encoded
      if (contentType == RequestContentType.URLEncoded)
      {
        requestContent = HttpUtility.ParseQueryString(content, Encoding.UTF8);
      }
      else if (contentType == RequestContentType.XML)
      {
        requestContent = HttpUtility.ParseQueryString(content, Encoding.UTF8);
      }

      // return collected parameters
      return requestContent;
    }


    private ServerRequestHandler.Response HandleOutboundPostMessage(IHttpRequest httpRequest, NameValueCollection requestParameterList)
    {
      ServerRequestHandler.Response response = new ServerRequestHandler.Response();

      return response;
    }

  }
}
