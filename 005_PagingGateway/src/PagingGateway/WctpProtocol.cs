/*
 * Submits paging messages as WCTP XML requests posted over HTTP, without blocking the caller. The
 * caller sets MessageOutService and then MessageOut; the setter builds the request and starts
 * SendWctp through a delegate's asynchronous call. The completion callback parses the reply with
 * GetWtcpResponseCode and stores a result that the caller reads through MessageOutResult. SendWctp
 * records the posted URL, the request and the reply as trace lines, and a failure becomes an error
 * result plus an event. wctpLock guards the result, event and trace stores, which the callback
 * thread writes and the caller reads and clears.
 */
using System;
using System.Text;
using System.Collections;
using System.Net;
using System.IO;
using System.Xml;

namespace PagingGateway
{
  public class WctpProtocol
  {
    #region ME

    /// <summary>
    /// Carries the request into SendWctp, which reads hostName as the target URL and wctpRequest as
    /// the body.
    /// </summary>
    public class SendWctpInfo
    {
      public bool ssl = false;
      public bool startTLS = false;
      public string hostName = "";
      public string wctpRequest = "";
      public int smartSMTPHostPort = 25;
      public string userName = "";
      public string password = "";
      public string toAddressList = "";
      public string toName = "";
      public string fromAddress = "";
      public string fromName = "";
      public string subject = "";
      public string bodyText = "";
    }

    private delegate string SendWctpDelegate(SendWctpInfo sendWctpInfo);

    /// <summary>
    /// The defaults describe a failed send, so a reply without a success or failure element is
    /// reported as an error.
    /// </summary>
    public class WctpResponseInfo
    {
      public string statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
      public string statusText = Resources.GetString("WCTP.Error");
      public string errorCode = "";
      public string errorText = "";
      public string messageId = "";
    }

    /// <summary>
    /// String writer with custom encoding.
    /// Encoding: UTF-8
    /// </summary>
    public sealed class StringWriterWithEncoding : StringWriter
    {
      private readonly Encoding encoding;
      public StringWriterWithEncoding(Encoding     encoding) { this.encoding = encoding; }
      /// <summary>
      /// XmlTextWriter writes the writer's Encoding into the XML declaration. A plain StringWriter
      /// reports UTF-16, so this override makes the declaration say UTF-8, matching the UTF-8 bytes
      /// SendWctp posts.
      /// </summary>
      public override Encoding Encoding { get { return encoding; } }
    }
    #endregion

    #region Lockobject

    /// <summary>
    /// Guards messageOutResult, eventList and traceLogList, which the callback thread writes while
    /// the caller reads them.
    /// </summary>
    private readonly object wctpLock = new object();

    #endregion

    #region ME

    private Weldador.PluginThread.MessageOutInfo messageOut = null;

    /// <summary>
    /// Set by the completion callback and read by the caller through MessageOutResult.
    /// </summary>
    private Weldador.PluginThread.MessageOutResultInfo messageOutResult = null;

    /// <summary>
    /// For gettings the reply timeout and maximum retries.
    /// </summary>
    private PluginData.PagingServiceInfo messageOutService = null;

    private ArrayList eventList = null;
    private ArrayList traceLogList = null;

    private long wctpRecordId = -1;

    private DateTime lastWctpClientSend = DateTime.Now;
    private TimeSpan wctpClientTimeout = new TimeSpan(0, 5, 0);

    #endregion

    #region Constructor/Destructor

    public WctpProtocol()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Must be set before MessageOut, whose setter reads the URL, credentials, length limit and
    /// character set from it.
    /// </summary>
    public PluginData.PagingServiceInfo MessageOutService
    {
      set
      {
        messageOutService = value;
      }
    }

    /// <summary>
    /// Setting a message immediately builds and posts the request; the result arrives later through
    /// MessageOutResult.
    /// </summary>
    public Weldador.PluginThread.MessageOutInfo MessageOut
    {
      set
      {
        messageOut = value;

        string toAddress = "";
        string toAuthenticationCode = "";

        SendWctpInfo sendWctpInfo = new SendWctpInfo();
        // The service's access number is used as the URL to post to.
        sendWctpInfo.hostName = messageOutService.accessNumber;

        using (StringWriterWithEncoding sw = new StringWriterWithEncoding(Encoding.UTF8))
        using (XmlTextWriter xtw = new XmlTextWriter(sw))
        {
          xtw.Formatting = Formatting.Indented;

          xtw.WriteStartDocument();
          // The DOCTYPE is written only when a DTD reference is configured.
          if (messageOutService.wctpDtd.Length > 0)
          {
            xtw.WriteDocType("wctp-Operation", null, messageOutService.wctpDtd, null);
          }

          xtw.WriteStartElement("wctp-Operation");

          xtw.WriteStartElement("wctp-SubmitClientMessage");

          xtw.WriteStartElement("wctp-SubmitClientHeader");
          xtw.WriteStartElement("wctp-ClientOriginator");
          xtw.WriteAttributeString("senderID", messageOutService.userId);
          // These optional attributes are written only when non-empty.
          if (messageOutService.password.Length > 0)
          {
            xtw.WriteAttributeString("miscInfo", messageOutService.password);
          }
          if (messageOutService.securityCode.Length > 0)
          {
            xtw.WriteAttributeString("securityCode", messageOutService.securityCode);
          }
          xtw.WriteEndElement();
          xtw.WriteStartElement("wctp-ClientMessageControl");
          xtw.WriteAttributeString("preformatted", "true");
          xtw.WriteAttributeString("allowResponse", "false");
          xtw.WriteEndElement();
          xtw.WriteStartElement("wctp-Recipient");

          toAddress = messageOut.to;
          try
          {
            // A recipient written as "address,code" is split: e.g. "12345, 678" gives recipientID
            // "12345" and authorizationCode "678". Without a comma, the whole value is the
            // recipient ID.
            if (messageOut.to.Contains(","))
            {
              string[] toValues = messageOut.to.Trim().Split(',');
              toAuthenticationCode = toValues[1].Trim();
              toAddress = toValues[0].Trim();
            }
          }
          catch 
          {
            //In case of error just ignore...
          }
          xtw.WriteAttributeString("recipientID", toAddress);

          if (toAuthenticationCode.Length > 0)
          {
            xtw.WriteAttributeString("authorizationCode", toAuthenticationCode);
          }
          xtw.WriteEndElement();
          xtw.WriteEndElement();

          xtw.WriteStartElement("wctp-Payload");
          xtw.WriteElementString(
            "wctp-Alphanumeric",
            GetWctpMessageString(
              messageOut.message, 
              messageOutService.messageLength,
              messageOutService.characterset));

          xtw.WriteEndElement();

          xtw.WriteEndElement();

          // Close ends the still-open wctp-Operation element and flushes the writer, so the string
          // read next holds the complete document.
          xtw.Close();
          sendWctpInfo.wctpRequest = sw.ToString();

          // Starts the POST on another thread and returns at once.
          SendWctpAsync(sendWctpInfo, -1);
        }
      }
    }

    public Weldador.PluginThread.MessageOutResultInfo MessageOutResult
    {
      get
      {
        Weldador.PluginThread.MessageOutResultInfo returnValue;

        lock (wctpLock)
        {
          returnValue = messageOutResult;
        }

        return returnValue;
      }
      set
      {
        lock (wctpLock)
        {
          messageOutResult = value;
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get WCTP character string based on Unicode character/language string...
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private string GetWctpMessageString(string message, int messageLength, PluginData.PagingCharset characterSet)
    {
      string outMessage = "";
      char lastCharacter = '-';
      char character;
      string translatedMessageString;

      Encoding asciiEncoding = Encoding.GetEncoding(
        "us-ascii", 
        new EncoderReplacementFallback(string.Empty), 
        new DecoderReplacementFallback(string.Empty));

      //Numeric
      if (characterSet == PluginData.PagingCharset.Numeric)
      {
        // Numeric keeps only digits; Unicode passes the text unchanged; any other character set is
        // folded to printable ASCII below.
        foreach (char chr in message)
        {
          if ("0123456789".Contains(chr.ToString()))
          {
            outMessage += chr;
          }
        }
      }
      else if (characterSet == PluginData.PagingCharset.Unicode)
      {
        outMessage = message;
      }
      else
      {
        // FormKD plus an ASCII encoding with empty fallbacks turns accented letters into their
        // base letters and drops other non-ASCII characters.
        translatedMessageString = message.Normalize(NormalizationForm.FormKD);

        translatedMessageString = asciiEncoding.GetString(asciiEncoding.GetBytes(translatedMessageString));

        outMessage = "";

        foreach (char chr in translatedMessageString)
        {
          character = chr;
          // Tabs become spaces, runs of spaces collapse to one, CR and LF stay, and other control
          // characters go. E.g. "Café", two spaces, "au", tab, "lait" gives "Cafe au lait".
          if (character == 0x09)
          {
            character = ' ';
          }
          if ((character > ' ') && (character <= '~'))
          {
            outMessage += character;
          }
          else if (character == ' ')
          {
            if (lastCharacter != ' ')
            {
              outMessage += character;
            }
          }
          else if ((character == '\r') || (character == '\n'))
          {
            outMessage += character;
          }
          lastCharacter = character;
        }
      }

      //Check for message length according to user settings.
      if (outMessage.Length > messageLength)
      {
        outMessage = outMessage.Substring(0, messageLength);
      }

      return outMessage.Trim();
    }



    /// <summary>
    /// Runs on the asynchronous call: posts the XML as UTF-8 text/xml and returns the reply body.
    /// Network failures and non-success HTTP statuses throw here, and the exception reaches
    /// GetWctpResultsOnCallback through EndInvoke.
    /// </summary>
    public string SendWctp(SendWctpInfo sendWctpInfo)
    {
      HttpWebRequest httpWebRequest;
      HttpWebResponse httpWebResponse;
      byte[] sendBytes;
      CommunicationLine communicationLine;

      string returnValue = "";

      httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(sendWctpInfo.hostName);
      httpWebRequest.ContentType = "text/xml";
      httpWebRequest.Method = "POST";
      sendBytes = Encoding.UTF8.GetBytes(sendWctpInfo.wctpRequest);
      // ContentLength is the byte count, which exceeds the character count when the text has
      // non-ASCII characters.
      httpWebRequest.ContentLength = sendBytes.Length;

      Stream requestStream = httpWebRequest.GetRequestStream();
      requestStream.Write(sendBytes, 0, sendBytes.Length);
      requestStream.Close();


      // The request is traced after it has been written; the reply line is traced only when
      // GetResponse succeeds.
      communicationLine = new CommunicationLine();
      communicationLine.communicationType = CommunicationType.None;
      communicationLine.communicationLog = "POST " + httpWebRequest.RequestUri.AbsoluteUri;
      AddTraceLog(communicationLine);
      communicationLine = new CommunicationLine();
      communicationLine.communicationType = CommunicationType.Send;
      communicationLine.communicationLog = sendWctpInfo.wctpRequest;
      AddTraceLog(communicationLine);

      using (httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
      {
        using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
        {
          returnValue = sr.ReadToEnd();
        }
      }

      communicationLine = new CommunicationLine();
      communicationLine.communicationType = CommunicationType.Receive;
      communicationLine.communicationLog = returnValue;
      AddTraceLog(communicationLine);

      return returnValue;
    }

    /// <summary>
    /// Completion callback on the worker thread. EndInvoke returns SendWctp's reply or rethrows its
    /// exception; either path stores a result and clears messageOut.
    /// </summary>
    public void GetWctpResultsOnCallback(IAsyncResult asyncResult)
    {
      string sendWctpResult;
      SendWctpDelegate sendWctpDelegate;
      Weldador.PluginThread.MessageOutResultInfo messageOutResult;

      try
      {
        //Get the results from the WCTP request.
        sendWctpDelegate = (SendWctpDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)asyncResult).AsyncDelegate;
        sendWctpResult = sendWctpDelegate.EndInvoke(asyncResult);
        WctpResponseInfo wctpResponse = GetWtcpResponseCode(sendWctpResult);
        messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
        messageOutResult.recordId = messageOut.recordId;
        messageOutResult.message = messageOut.message;
        messageOutResult.statusCode = wctpResponse.statusCode;
        messageOutResult.statusText = wctpResponse.statusText;
        messageOutResult.errorCode = wctpResponse.errorCode;
        messageOutResult.errorText = wctpResponse.errorText;
        messageOutResult.messageId = wctpResponse.messageId;
        messageOutResult.messageType = messageOut.messageType;
        // Assigned through the property, so the store happens under wctpLock.
        MessageOutResult = messageOutResult;
        messageOut = null;

      }
      catch (Exception exception)
      {

        messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
        messageOutResult.recordId = messageOut.recordId;
        messageOutResult.message = messageOut.message;
        messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
        // The exception message goes into the status text, and the full exception text goes into
        // the event trace.
        messageOutResult.statusText = String.Format(Resources.GetString("WCTP.Error"), exception.Message);
        messageOutResult.messageType = messageOut.messageType;
        MessageOutResult = messageOutResult;
        messageOut = null;
        AddEventLog(
          String.Format(Resources.GetString("WCTP.Error"), exception.Message),
          exception.ToString());
      }
    }

    public void SendWctpAsync(SendWctpInfo sendWctpInfo, long recordId)
    {
      SendWctpDelegate sendWctpDelegate = new SendWctpDelegate(this.SendWctp);
      AsyncCallback callbackResult = new AsyncCallback(this.GetWctpResultsOnCallback);
      sendWctpDelegate.BeginInvoke(sendWctpInfo, callbackResult, null);
      wctpRecordId = recordId;
    }

    /// <summary>
    /// Get the WCTP response code based on the WCTP response. 
    /// </summary>
    /// <param name="wctpResponse"></param>
    /// <returns></returns>
    private WctpResponseInfo GetWtcpResponseCode(string wctpResponse)
    {
      WctpResponseInfo wctpResponseInfo = new WctpResponseInfo();

      using (XmlTextReader xmlReader = new XmlTextReader(new StringReader(wctpResponse)))
      {
        // With a null resolver, external entities and DTD references in the reply are not fetched.
        xmlReader.XmlResolver = null;

        // Scans every node; malformed XML throws, and the callback turns that into an error
        // result. End tags match too but carry no attributes, so they keep the values set at the
        // start tag. If both elements appear, the later one decides the status.
        while (xmlReader.Read())
        {
          if (xmlReader.Name == "wctp-ClientSuccess")
          {
            wctpResponseInfo.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
            wctpResponseInfo.statusText = Resources.GetString("StatusText.Success");
            if (xmlReader.GetAttribute("trackingNumber") != null)
            {
              wctpResponseInfo.messageId = xmlReader.GetAttribute("trackingNumber");
            }
          }
          else if (xmlReader.Name == "wctp-Failure")
          {
            if (xmlReader.GetAttribute("errorCode") != null)
            {
              wctpResponseInfo.errorCode = xmlReader.GetAttribute("errorCode");
            }
            if (xmlReader.GetAttribute("errorText") != null)
            {
              wctpResponseInfo.errorText = xmlReader.GetAttribute("errorText");
            }

            wctpResponseInfo.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
            wctpResponseInfo.statusText = String.Format(Resources.GetString("WCTP.Error"), wctpResponseInfo.errorText);
          }
        }

      }
      return wctpResponseInfo;
    }

    /// <summary>
    /// Returns the events gathered so far and clears the store; null when there are none.
    /// </summary>
    public ArrayList GetEventList()
    {
      ArrayList returnValue = null;
      lock (wctpLock)
      {
        if (eventList != null)
        {
          returnValue = new ArrayList();
          returnValue.AddRange(eventList);
          eventList = null;
        }
      }
      return returnValue;
    }

    private void AddEventLog(string eventString, string eventTrace)
    {
      lock (wctpLock)
      {
        ProtocolEvent newEventLog = new ProtocolEvent();
        newEventLog.eventString = eventString;
        newEventLog.eventTrace = eventTrace;
        if (eventList == null)
        {
          eventList = new ArrayList();
        }
        eventList.Add(newEventLog);
      }
    }

    /// <summary>
    /// Same hand-over for trace lines: the posted URL, the request and the reply of each send.
    /// </summary>
    public ArrayList GetTraceLogList()
    {
      ArrayList returnValue = null;
      lock (wctpLock)
      {
        if (traceLogList != null)
        {
          if (returnValue == null)
          {
            returnValue = new ArrayList();
          }
          returnValue.AddRange(traceLogList);
          traceLogList = null;
        }
      }
      return returnValue;
    }

    private void AddTraceLog(CommunicationLine communicationLine)
    {
      lock (wctpLock)
      {
        if (traceLogList == null)
        {
          traceLogList = new ArrayList();
        }
        traceLogList.Add(communicationLine);
      }
    }
    #endregion
  }
}
