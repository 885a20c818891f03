/*
 * Sends paging messages as UCP packets framed by STX and ETX over a text connection, one message
 * or a batch of several. The caller sets Connection and MessageOut, then calls StateMachine
 * repeatedly. Each call first reads whatever reply has arrived, then sends, waits, resends or
 * finishes, depending on the current state. GetMessagePacket builds each packet through
 * GetMessageString and GetChecksum, while IsResponsePacket and AddMessageOutResult check and
 * interpret the reply. Results and logged events collect in lists that GetMessageOutResultList and
 * GetEventList hand over and then clear.
 */
using System;
using System.Collections;
using System.Text;

namespace PagingGateway
{
  /// <summary>
  /// Implements UCP protocol for Sending paging messages.
  /// </summary>
  public class UcpProtocol : IProtocolInterface
  {
    /// <summary>
    /// Line state enumeration.
    /// </summary>
    private enum State
    {
      Idle,
      WaitForPacketResponse,
      /// <summary>
      /// Entered after an acknowledged packet while the batch limit is not yet reached; the caller
      /// must supply the next MessageOut before the following StateMachine call.
      /// </summary>
      GetNextBatchCall
    }

    #region ME

    /// <summary>
    /// Idle is only the starting value: no branch of StateMachine goes back to it, so after Done
    /// the state stays where it ended.
    /// </summary>
    private State state = State.Idle;
    private Weldador.PluginThread.MessageOutInfo messageOut = null;
    private ICommunicationInterface connection = null;
    /// <summary>
    /// Number of times the current packet has been sent, starting at 1 for the first send; compared
    /// with maxPacketRetries before each resend.
    /// </summary>
    private int packetCount = 0;
    /// <summary>
    /// Messages sent so far in this batch, starting at 1; compared with the service's maximumBatch
    /// to decide whether to ask for another message.
    /// </summary>
    private int batchcount = 0;
    /// <summary>
    /// Total sends per packet, the first one included: with 4, an unanswered packet goes out at
    /// sends 1 to 4 and fails after the fourth 5-second timeout, about 20 seconds after the first
    /// send.
    /// </summary>
    private int maxPacketRetries = 4;
    private TimeSpan timeoutPacket = new TimeSpan(0, 0, 5);
    /// <summary>
    /// Time of the latest send of the current packet; IsTimeout may reset it when the clock moves
    /// backwards.
    /// </summary>
    private DateTime lastSendTime = DateTime.Now;

    private PluginData.PagingServiceInfo pagingServiceInfo = null;

    private ArrayList messageOutResultList = null;

    /// <summary>
    /// Reply text read at the start of every StateMachine call, up to the ETX terminator.
    /// </summary>
    private string connectionResponse = "";
    /// <summary>
    /// Kept so a timed-out packet can be sent again unchanged, with the same transaction number.
    /// </summary>
    private string lastSentPacket = "";
    /// <summary>
    /// Two-digit transaction reference written into each new packet; counts 0 to 99 and then wraps.
    /// </summary>
    private int transactionNumber = 0;

    private ArrayList eventList = null;

    #endregion

    #region Constructor/Destructor

    /// <summary>
    /// The service info supplies the password, message length, character set and batch limit for
    /// every packet this instance builds.
    /// </summary>
    public UcpProtocol(PluginData.PagingServiceInfo pagingServiceInfo)
    {
      this.pagingServiceInfo = pagingServiceInfo;
    }

    #endregion

    #region Implementations of IProtocolInterface

    public ICommunicationInterface Connection
    {
      set
      {
        connection = value;
      }
    }

    public Weldador.PluginThread.MessageOutInfo MessageOut
    {
      set
      {
        messageOut = value; 
      }
    }

    /// <summary>
    /// Advances the send by one step per call. It returns Busy until the message is finished (Done)
    /// or until the caller should supply the next batch message (GetNextBatchCall). Connection and
    /// MessageOut must be set before the first call, because the Idle branch dereferences both.
    /// </summary>
    public Protocol.Response StateMachine()
    {
      Protocol.Response returnStatus = Protocol.Response.Busy;

      // Read on every call, whatever the state, so an arriving reply is consumed even in states
      // that ignore it.
      connectionResponse = connection.ReceiveCommLine("\x03");

      if (state == State.Idle)
      {
        // A fresh start: first send of the first message of the batch.
        packetCount = 1;
        batchcount = 1;

        lastSentPacket = GetMessagePacket(
          messageOut.to, 
          messageOut.from, 
          messageOut.message, 
          pagingServiceInfo.password, 
          pagingServiceInfo.messageLength, 
          pagingServiceInfo.characterset);
        connection.SendComm(lastSentPacket);
        lastSendTime = DateTime.Now;
        state = State.WaitForPacketResponse;
      }
      else if (state == State.WaitForPacketResponse)
      {
        // Only a well-formed reply counts: framing, checksum, length and the R type must all be
        // valid. Anything else, including an empty read, falls through to the timeout check.
        if (IsResponsePacket(connectionResponse))
        {
          //Read the reply packet.
          if (AddMessageOutResult(connectionResponse))
          {
            //Message sending succeeded...
            //Check for next batch...
            if (batchcount < pagingServiceInfo.maximumBatch)
            {
              // Clearing messageOut lets the GetNextBatchCall branch tell whether the caller
              // supplied another message before the next call.
              messageOut = null;
              state = State.GetNextBatchCall;
              returnStatus = Protocol.Response.GetNextBatchCall;
            }
            else
            {
              returnStatus = Protocol.Response.Done;
            }
          }
          else
          {
            // A negative or unreadable acknowledgement ends the batch; its error result is already
            // in the result list.
            returnStatus = Protocol.Response.Done;
          }
        }
        else
        {
          // Example: a packet sent at t=0 with the 5 s timeout is left alone on a call at t=3; the
          // first call after t=5 resends it.
          if (IsTimeout(ref lastSendTime, timeoutPacket))
          {
            if (packetCount < maxPacketRetries)
            {
              packetCount++;
              connection.SendComm(lastSentPacket);
              lastSendTime = DateTime.Now;
            }
            else
            {
              // After the last allowed send times out, a timeout error result is recorded for the
              // current message.
              AddMessageOutResult(
                Weldador.PluginThread.STATUSCODE_SENDERROR,
                Resources.GetString("UCP.StatusError.Timout"));
              returnStatus = Protocol.Response.Done;
            }
          }
        }
      }
      else if (state == State.GetNextBatchCall)
      {
        if (messageOut == null)
        {
          // No message was supplied after GetNextBatchCall, so the batch ends with only the
          // earlier results.
          returnStatus = Protocol.Response.Done;
        }
        else
        {
          // Each batch message gets a new packet, a new transaction number and a fresh send count.
          batchcount++;
          packetCount = 1;
          lastSentPacket = GetMessagePacket(
            messageOut.to,
            messageOut.from,
            messageOut.message,
            pagingServiceInfo.password,
            pagingServiceInfo.messageLength,
            pagingServiceInfo.characterset);
          connection.SendComm(lastSentPacket);
          lastSendTime = DateTime.Now;
          state = State.WaitForPacketResponse;
        }
      }

      return returnStatus;
    }

    /// <summary>
    /// Hands over every result gathered since the last call and clears the store, so each result is
    /// returned once; returns null, not an empty list, when there is none.
    /// </summary>
    public ArrayList GetMessageOutResultList(bool getDelayedResultList)
    {
      ArrayList resultList = null;

      if (messageOutResultList != null)
      {
        resultList = new ArrayList();
        resultList.AddRange(messageOutResultList);
        messageOutResultList = null;
      }

      return resultList;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Check if the string is considered a packet.
    /// </summary>
    /// <param name="packet"></param>
    /// <returns></returns>
    private bool IsResponsePacket(string packet)
    {
      bool returnValue = false;

      int stx, etx;
      int length = 0;

      //Check if the packet parameters are valid...
      stx = packet.IndexOf((char)0x02);
      etx = packet.IndexOf((char)0x03);

      // Only the first STX and the first ETX are used, and they must be more than 10 characters
      // apart; shorter or unframed text is not parsed.
      if ((stx != -1) && (etx != -1) && ((etx-stx)>10))
      {
        string [] values;
        string checkSum;
        // Copy with visible markers in place of the frame characters, used only in the event text.
        string packetString = packet.Substring(stx, etx - stx + 1).Replace("\x02", "<stx>").Replace("\x03", "<etx>");

        // Fields between the frame characters, split on '/'; at least 7 are needed, and the last
        // one is the two-character checksum.
        values = packet.Substring(stx + 1, etx - stx - 1).Split('/');
        if (values.Length >= 7)
        {
          // The checksum covers everything between STX and ETX except its last two characters, so
          // the '/' before the checksum is included. The received value is uppercased because
          // GetChecksum yields uppercase hex.
          checkSum = GetChecksum(packet.Substring(stx + 1, etx - stx - 3));
          if (checkSum == values[values.Length - 1].ToUpperInvariant())
          {
            try
            {
              // An unparsable length leaves 0, which then fails the length test below and is
              // logged as a length error.
              length = Convert.ToInt32(values[1]);
            }
            catch 
            {
              //In case of error just continue.
            }

            // The length field counts the characters between STX and ETX: with STX at index 0 and
            // ETX at index 20, it must read 19, e.g. "00019".
            if (length == (etx - stx - 1))
            {
              // Only a reply ('R') is accepted; a well-formed packet of another type returns false
              // without logging an event.
              if (values[2].ToUpperInvariant() == "R")
              {
                returnValue = true;
              }
            }
            else
            {
              AddEventLog("Packet length error in UCP response packet: " + packetString, "");
            }
          }
          else
          {
            AddEventLog("Checksum error in UCP response packet: " + packetString, "");
          }
        } 
      }
      return returnValue;
    }
    
    /// <summary>
    /// Create a MessageOutResult object based on the UCP response packet and add it to the message out results list.
    /// </summary>
    /// <param name="packet"></param>
    /// <returns></returns>
    private bool AddMessageOutResult(string packet)
    {
      bool returnValue = false;

      int stx, etx;
      string[] values;
      string errorText = "";
      int ucpErrorCode = 2;

      Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();

      messageOutResult.recordId = messageOut.recordId;
      messageOutResult.message = messageOut.message;
      // Starts as a send error with the packet error text, so a reply whose fields cannot be read
      // still produces an error result.
      messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
      messageOutResult.statusText = String.Format(Resources.GetString("UCP.Error"), Resources.GetString("UCP.StatusError.PacketError"));
      messageOutResult.messageType = messageOut.messageType;
      //Check if the packet parameters are valid...

      stx = packet.IndexOf((char)0x02);
      etx = packet.IndexOf((char)0x03);

      // Same frame test as IsResponsePacket; when it fails, the default error result is stored.
      if ((stx != -1) && (etx != -1) && ((etx - stx) > 10))
      {
        // Starts at STX, so the first field keeps the STX character, and stops two characters
        // before ETX to leave out the checksum; field 4 is then the acknowledgement.
        values = packet.Substring(stx, etx - stx - 2).Split('/');
        if (values.Length > 4)
        {
          // 'A' is the only case that sets success and returns true.
          if (values[4].ToUpperInvariant() == "A")
          {
            returnValue = true;
            messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
            messageOutResult.statusText = Resources.GetString("StatusText.Success");
          }
          else if (values[4].ToUpperInvariant() == "N")
          {
            messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
            messageOutResult.statusText = String.Format(Resources.GetString("UCP.Error"), Resources.GetString("UCP.StatusError.Unknown"));

            if (values.Length > 5)
            {
              messageOutResult.errorCode = values[5];

              try
              {
                // If the code is not a number, ucpErrorCode keeps its start value of 2 and the
                // syntax text is used; e.g. "x1" gives the syntax text and "24" the
                // message-too-long text.
                ucpErrorCode = Convert.ToInt32(messageOutResult.errorCode);
              }
              catch 
              {
                //In case of error, ignore.
              }

              // Maps the numeric error code to a resource text; 23 and 26 share the invalid
              // message type text, and any other code gets the unknown text.
              switch (ucpErrorCode)
              {
                case 1:
                  errorText = Resources.GetString("UCP.StatusError.Checksum");
                  break;
                case 2:
                  errorText = Resources.GetString("UCP.StatusError.Syntax");
                  break;
                case 3:
                  errorText = Resources.GetString("UCP.StatusError.OperationNotSupported");
                  break;
                case 4:
                  errorText = Resources.GetString("UCP.StatusError.OperationNotAllowed");
                  break;
                case 5:
                  errorText = Resources.GetString("UCP.StatusError.CallBarringActive");
                  break;
                case 6:
                  errorText = Resources.GetString("UCP.StatusError.InvalidAddress");
                  break;
                case 7:
                  errorText = Resources.GetString("UCP.StatusError.Authentication");
                  break;
                case 8:
                  errorText = Resources.GetString("UCP.StatusError.Legitimisation");
                  break;
                case 23:
                  errorText = Resources.GetString("UCP.StatusError.InvalidMessageType");
                  break;
                case 24:
                  errorText = Resources.GetString("UCP.StatusError.MessageTooLong");
                  break;
                case 26:
                  errorText = Resources.GetString("UCP.StatusError.InvalidMessageType");
                  break;
                default:
                  errorText = Resources.GetString("UCP.StatusError.Unknown");
                  break;
              }
              messageOutResult.statusText = String.Format(Resources.GetString("UCP.Error"), errorText);
            }
            // The free-text field, when present and not blank, is kept as the result's error text.
            if ((values.Length > 6) && (values[6].Trim() != ""))
            {
              messageOutResult.errorText = values[6].Trim();
            }
          }
        }
      }

      //Add the results to the result list.
      if (messageOutResultList == null)
      {
        messageOutResultList = new ArrayList();
      }
      // Every reply that reaches this method adds exactly one result, whether success or failure.
      messageOutResultList.Add(messageOutResult);

      return returnValue;
    }

    /// <summary>
    /// Records a result with a given status, used when no reply arrived; messageOut must still be
    /// set.
    /// </summary>
    private void AddMessageOutResult(string statusCode, string statusText)
    {
      Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();

      messageOutResult.recordId = messageOut.recordId;
      messageOutResult.message = messageOut.message;
      messageOutResult.statusCode = statusCode;
      messageOutResult.statusText = statusText;
      messageOutResult.messageType = messageOut.messageType;

      //Add the results to the result list.
      if (messageOutResultList == null)
      {
        messageOutResultList = new ArrayList();
      }
      messageOutResultList.Add(messageOutResult);
    }

    /// <summary>
    /// Create MessageOut packet.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    private string GetMessagePacket(string to, string from, string message, string authenticationCode, int messageLength, PluginData.PagingCharset characterSet)
    {
      string packet;

      //Numeric
      string packetFormatNumeric = "{0:00}/00000/O/01/{1}/{2}/{3}/2/{4}/";
      //Alphanumeric
      string packetFormatAlphanumeric = "{0:00}/00000/O/01/{1}/{2}/{3}/3/{4}/";

      string outMessage;
      string messageEnd = "";
      string codedMessage = "";
      string codedFrom = "";

      int packetLength;

      // Only the digits of the recipient and sender are kept; e.g. "+12 34-56" becomes "123456".
      foreach (char chr in to)
      {
        if ("0123456789".Contains(chr.ToString()))
        {
          messageEnd += chr;
        }
      }

      foreach (char chr in from)
      {
        if ("0123456789".Contains(chr.ToString()))
        {
          codedFrom += chr;
        }
      }

      outMessage = GetMessageString(message, messageLength, characterSet);

      //Check if the message is numeric or alphanumeric.
      if (characterSet == PluginData.PagingCharset.Numeric)
      {
        packet = packetFormatNumeric;
      }
      else
      {
        packet = packetFormatAlphanumeric;
      }

      //Calculate the length of the packet.
      packetLength = 19 + messageEnd.Length + codedFrom.Length + authenticationCode.Trim().Length + outMessage.Length;

      // The length field is still the 00000 placeholder here. {0:00} makes the transaction number
      // exactly two digits for 0 to 99, so the field always starts at index 3.
      packet = String.Format(packet, transactionNumber, messageEnd, codedFrom, authenticationCode.Trim(), outMessage);

      //Real packet length.
      packetLength = packet.Length + 2;
      packet = packet.Remove(3, 5).Insert(3, packetLength.ToString("D5"));
      // The checksum is taken after the real length is in place, over the whole text including the
      // trailing '/'.
      packet += GetChecksum(packet);

      // Incremented once per built packet, so a resend of lastSentPacket keeps its old number; 99
      // wraps to 0.
      transactionNumber++;
      if (transactionNumber > 99)
      {
        transactionNumber = 0;
      }

      return "\x02" + packet + "\x03";
    }

    /// <summary>
    /// Get character string based on Unicode character/language string...
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private string GetMessageString(string message, int messageLength, PluginData.PagingCharset characterSet)
    {
      string outMessage = "";
      char lastCharacter = '-';
      char character;
      string outputMessageString = "";
      string translatedMessageString;
      Encoding asciiEncoding;
      string escapeCharacters;

      //GSM character set, hex coded.
      if ((characterSet == PluginData.PagingCharset.SmsDefault) || (characterSet == PluginData.PagingCharset.Ermes))
      {
        // Escape membership is tested on the escape table with its padding spaces removed. The
        // position lookup below uses the padded table, whose positions line up with
        // gsmDefaultCharSet.
        escapeCharacters = gsmEscapeCharSet.Replace(" ", "");
        // Line breaks become a single LF.
        message = message.Replace("\r\n", "\n");

        if (characterSet == PluginData.PagingCharset.Ermes)
        {
          // For Ermes, '_' and the listed Greek capitals are replaced before lookup, so they never
          // reach the output as themselves.
          message = message.Replace("_", "-");
          message = message.Replace("Δ", "?");
          message = message.Replace("Φ", "?");
          message = message.Replace("Γ", "?");
          message = message.Replace("Λ", "?");
          message = message.Replace("Ω", "?");
          message = message.Replace("Π", "?");
          message = message.Replace("Ψ", "?");
          message = message.Replace("Σ", "?");
          message = message.Replace("Ξ", "?");
        }

        foreach (char chr in message)
        {
          // Characters in the default table pass through unchanged. Characters in the escape table
          // become ESC followed by the default-table character at the same position. Anything else
          // becomes '?'.
          if (gsmDefaultCharSet.IndexOf(chr) != -1)
          {
            outputMessageString += chr;
          }
          else if (escapeCharacters.IndexOf(chr) != -1)
          {
            outputMessageString += "\u001B" + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(chr)];
          }
          else
          {
            outputMessageString += "?";
          }
        }

        if (characterSet == PluginData.PagingCharset.Ermes)
        {
          outputMessageString = outputMessageString.Replace("\x10", "?");
          outputMessageString = outputMessageString.Replace("\x11", "-");
          outputMessageString = outputMessageString.Replace("\x12", "?");
          outputMessageString = outputMessageString.Replace("\x13", "?");
          outputMessageString = outputMessageString.Replace("\x14", "?");
          outputMessageString = outputMessageString.Replace("\x15", "?");
          outputMessageString = outputMessageString.Replace("\x16", "?");
          outputMessageString = outputMessageString.Replace("\x17", "?");
          outputMessageString = outputMessageString.Replace("\x18", "?");
          outputMessageString = outputMessageString.Replace("\x1A", "?");
        }

        // The limits count table characters, so an escaped character counts twice: the text is cut
        // first to 640, then to the configured messageLength.
        if (outputMessageString.Length > 640)
        {
          outputMessageString = outputMessageString.Substring(0, 640);
        }

        if (outputMessageString.Length > messageLength)
        {
          outputMessageString = outputMessageString.Substring(0, messageLength);
        }

        //Do not end with a single escape character.
        if ((outputMessageString.Length > 0) && (outputMessageString[outputMessageString.Length - 1] == '\u001B'))
        {
          outputMessageString = outputMessageString.Substring(0, outputMessageString.Length - 1);
        }

        foreach (char chr in outputMessageString)
        {
          // Each character is sent as its index in gsmDefaultCharSet, written as two uppercase hex
          // digits; e.g. the character at index 10 becomes "0A". A character not in the table
          // becomes "3F".
          if (gsmDefaultCharSet.IndexOf(chr) >= 0)
          {
            outMessage += gsmDefaultCharSet.IndexOf(chr).ToString("X2");
          }
          else
          {
            outMessage += "3F";
          }
        }
      }
      else if ((characterSet == PluginData.PagingCharset.PagingAlphanumeric) || (characterSet == PluginData.PagingCharset.Numeric))
      {
        if (characterSet == PluginData.PagingCharset.Numeric)
        {
          // Numeric: only digits are kept, capped at 160 and then at messageLength, and they are
          // sent as plain digits rather than hex.
          foreach (char chr in message)
          {
            if ("0123456789".Contains(chr.ToString()))
            {
              outputMessageString += chr;
            }
          }

          if (outputMessageString.Length > 160)
          {
            outputMessageString = outputMessageString.Substring(0, 160);
          }

          if (outputMessageString.Length > messageLength)
          {
            outputMessageString = outputMessageString.Substring(0, messageLength);
          }
          outMessage = outputMessageString;
        }
        else
        {
          // An ASCII encoding with empty fallbacks drops every non-ASCII character instead of
          // substituting '?'.
          asciiEncoding = Encoding.GetEncoding(
            "us-ascii",
            new EncoderReplacementFallback(string.Empty),
            new DecoderReplacementFallback(string.Empty));

          // Compatibility decomposition splits an accented letter into a base letter and a
          // combining mark, so after the ASCII pass 'é' becomes 'e' rather than disappearing.
          translatedMessageString = message.Normalize(NormalizationForm.FormKD);

          translatedMessageString = asciiEncoding.GetString(asciiEncoding.GetBytes(translatedMessageString));

          outputMessageString = "";

          foreach (char chr in translatedMessageString)
          {
            character = chr;
            // Tabs count as spaces. Printable ASCII is kept, runs of spaces collapse to one, CR
            // and LF are kept, and other control characters are dropped. E.g. 'a', space, tab,
            // space, 'b' gives "a b".
            if (character == 0x09)
            {
              character = ' ';
            }
            if ((character > ' ') && (character <= '~'))
            {
              outputMessageString += character;
            }
            else if (character == ' ')
            {
              if (lastCharacter != ' ')
              {
                outputMessageString += character;
              }
            }
            else if ((character == '\r') || (character == '\n'))
            {
                outputMessageString += character;
            }
            lastCharacter = character;
          }

          if (outputMessageString.Length > messageLength)
          {
            outputMessageString = outputMessageString.Substring(0, messageLength);
          }

          foreach (char chr in outputMessageString)
          {
            // Each kept character goes out as its ASCII code in two uppercase hex digits; e.g.
            // "Hi" becomes "4869".
            outMessage += ((int)chr).ToString("X2");
          }
        }
      }

      return outMessage;
    }

    /// <summary>
    /// Get the checksum for a packet...
    /// </summary>
    /// <param name="packet"></param>
    /// <returns></returns>
    private string GetChecksum(string packet)
    {
      string returnValue = "";
      // Adds the character codes and keeps the low byte as two uppercase hex digits: "AB" sums to
      // 131, giving "83"; a sum of 300 is 0x12C, giving "2C".
      int checkSum = 0;

      foreach (char chr in packet)
      {
        checkSum += chr;
      }

      returnValue = checkSum.ToString("X2");

      if (returnValue.Length > 2)
      {
        returnValue = returnValue.Substring(returnValue.Length - 2);
      }

      return returnValue;
    }

    private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
    {
      bool returnValue = false;
      DateTime nowDate = DateTime.Now;

      // Strictly greater than: exactly 5 seconds after the send is not yet a timeout.
      if (nowDate.Subtract(startTime) > timoutValue)
      {
        returnValue = true;
      }

      //To check if computer is suspended, shutdown etc...
      if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
      {
        // If the clock now reads earlier than the start time, the start moves to now through the
        // ref parameter. The wait then restarts instead of lasting until the clock catches up.
        startTime = DateTime.Now;
      }

      return returnValue;
    }


    public ArrayList GetEventList()
    {
      ArrayList returnEventList = null;

      // Same hand-over as the result list: copy, clear, and null when nothing was logged.
      if (eventList != null)
      {
        returnEventList = new ArrayList();
        returnEventList.AddRange(eventList);
        eventList = null;
      }

      return returnEventList;
    }


    private void AddEventLog(string eventString, string eventTrace)
    {
      ProtocolEvent newEventLog = new ProtocolEvent();
      newEventLog.eventString = eventString;
      newEventLog.eventTrace = eventTrace;
      // Created lazily, so GetEventList can return null when nothing was logged.
      if (eventList == null)
      {
        eventList = new ArrayList();
      }
      eventList.Add(newEventLog);
    }

    #endregion

    //Default GSM charset.
    public readonly static string gsmDefaultCharSet =   
      "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
    //GSM character set with escape character.
    public readonly static string gsmEscapeCharSet =
      "          \x0C         ^                   {}     \\            [~] |                                    €                          ";
  }
}
