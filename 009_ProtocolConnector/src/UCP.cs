/*
 * Parses and builds UCP-style frames. A frame is text wrapped in STX and ETX, holds
 * slash-separated fields and ends with a two-hex-digit checksum. GetPacketInfo removes the
 * framing, checks the checksum and fills a PacketInfo according to the operation type; message
 * text is decoded through the two GSM character tables or from hex. SetResponsePacketInfo reads
 * the transaction number, operation type and error fields of a PacketInfo and builds an
 * acknowledgement frame from them. Both directions share GetChecksum and the static tables, and
 * parse failures are reported through errorCode and errorText rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace ProtocolConnector
{
    /// <summary>
    /// Holds only static members and keeps no per-call state; the two character tables are the only
    /// data that decoding and encoding share.
    /// </summary>
    internal class UCP
    {
        /// <summary>
        /// Records what GetPacketInfo recognised from the header; it stays Unknown unless the
        /// packet-type field is "O".
        /// </summary>
        public enum PacketType
        {
            Unknown = 0,
            Operation = 1,
            Response = 2
        }
        public enum ResponseType
        {
            Unknown = 0,
            Positive = 2,
            Negative = 3
        }
        /// <summary>
        /// The numeric values match the message-type codes "2", "3" and "4" that GetPacketInfo
        /// compares against, although the parser compares strings rather than casting.
        /// </summary>
        public enum MessageType
        {
            Unknown = 0,
            Numeric = 2,
            Alphanumeric = 3,
            Binary = 4
        }
        /// <summary>
        /// SmsDefault and Ermes make the codecs go through the GSM tables; the two paging sets
        /// treat each hex byte as a raw character code on decode.
        /// </summary>
        public enum CharacterSet
        {
            SmsDefault = 0,
            Ermes = 1,
            PagingNumeric = 2,
            PagingAlphanumeric = 3
        }

        /// <summary>
        /// A mutable result object whose defaults describe a failed parse. GetPacketInfo overwrites
        /// only the fields that its matched branch reaches, so fields for other operation types
        /// stay empty strings.
        /// </summary>
        public class PacketInfo
        {
            public PacketType packetType = PacketType.Unknown;
            public ResponseType responseType = ResponseType.Unknown;
            public MessageType messageType = MessageType.Unknown;
            /// <summary>
            /// Header and data fields hold the raw text of each slash-separated field as received;
            /// decoded values go into message, messageType and the adjusted originator address.
            /// </summary>
            public string headerTransactionNumber = "";
            public string headerLength = "";
            public string headerPacketType = "";
            public string headerOperationType = "";
            public string checksum = "";
            public string dataResponseType = "";
            public string dataRecipientAddress = "";
            public string dataOriginatorAddress = "";
            public string dataAuthenticationCode = "";
            public string dataMessageType = "";
            public string dataMessageLength = "";
            public string dataMessage = "";
            public string dataPid = "";
            public string dataNotificationRequest = "";
            public string dataNotificationAddress = "";
            public string dataNotificationType = "";
            public string dataNotificationPid = "";
            public string dataLastResortAddressRequest = "";
            public string dataLastResortAddress = "";
            public string dataLastResortAddressPid = "";
            public string dataDeferredDeliveryRequest = "";
            public string dataDeferredDeliveryTime = "";
            public string dataValidityPeriod = "";
            public string dataReplacePid = "";
            public string dataOriginatorTypeOfAddress = "";
            public string dataExtraServices = "";
            public string dataPassword = "";
            /// <summary>
            /// A printable copy of the whole frame, with STX and ETX shown as tags.
            /// </summary>
            public string readablePacket = "";
            /// <summary>
            /// Stays -1 until the first field has been parsed as a 16-bit integer.
            /// </summary>
            public int transactionNumber = -1;
            public string message = "";
            /// <summary>
            /// Starts as 2 with "Syntax error" so that every path that does not reach a success
            /// branch reports a syntax error; success sets -1 and an empty text.
            /// </summary>
            public int errorCode = 2;
            public string errorText = "Syntax error";
        }

        /// <summary>
        /// The position of a character in this string is its 7-bit code, so indexing decodes and
        /// IndexOf encodes. The escape character sits at position 0x1B, which is why decoding tests
        /// for 0x1B and why an encoded escape comes out as "1B".
        /// </summary>
        public static readonly string gsmDefaultCharSet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Aligned by position with the default table: the character at index k is what code k
        /// means after an escape. Spaces fill unused positions, and the encoder strips them before
        /// searching, so a space is never escaped.
        /// </summary>
        public static readonly string gsmEscapeCharSet = "          \x000C         ^                   {}     \\            [~] |                                    €                          ";

        /// <summary>
        /// Returns a PacketInfo for one framed frame. Any exception inside, such as a non-numeric
        /// transaction number, bad hex or too short a string, is caught and turned into error 2.
        /// Callers must read errorCode (-1 on success) rather than expect exceptions.
        /// </summary>
        public static PacketInfo GetPacketInfo(string packet, CharacterSet characterSet)
        {
            PacketInfo packetInfo = new PacketInfo();
            try
            {
                // The readable copy is taken before the framing characters are removed.
                packetInfo.readablePacket = packet.Replace("\x0002", "<stx>").Replace("\x0003", "<etx>");
                // Removes the first and last characters on the assumption that they are STX and
                // ETX; their actual values are not checked.
                packet = packet.Substring(1, packet.Length - 2);
                string[] fields = packet.Split(new char[] { '/' });
                if (fields.Length > 0)
                {
                    packetInfo.headerTransactionNumber = fields[0];
                    // Parsed before any other check, so even a frame that later fails the checksum
                    // carries a transaction number for the reply.
                    packetInfo.transactionNumber = Convert.ToInt16(packetInfo.headerTransactionNumber);
                }
                // With six or more fields the frame is checked further; with fewer it keeps the
                // default syntax error.
                if (fields.Length > 5)
                {
                    // The sum covers everything up to and including the slash before the checksum,
                    // leaving out only the two checksum characters. The received checksum is
                    // upper-cased, so lower-case hex is accepted.
                    string computedChecksum = GetChecksum(packet.Substring(0, packet.Length - 2));
                    if (computedChecksum == fields[fields.Length - 1].ToUpperInvariant())
                    {
                        packetInfo.headerLength = fields[1];
                        packetInfo.headerPacketType = fields[2].ToUpperInvariant();
                        packetInfo.headerOperationType = fields[3];
                        packetInfo.checksum = fields[fields.Length - 1];
                        // Once the checksum passes, a packet type other than "O" leaves packetType
                        // Unknown and keeps the default syntax error.
                        if (packetInfo.headerPacketType == "O")
                        {
                            packetInfo.packetType = PacketType.Operation;
                            if (packetInfo.headerOperationType == "01")
                            {
                                // Each operation type needs an exact field count, which includes
                                // the checksum field; a different count keeps the syntax error.
                                if (fields.Length == 10)
                                {
                                    packetInfo.dataRecipientAddress = fields[4];
                                    packetInfo.dataOriginatorAddress = fields[5];
                                    packetInfo.dataAuthenticationCode = fields[6];
                                    packetInfo.dataMessageType = fields[7];
                                    packetInfo.dataMessage = fields[8];
                                    // A message type other than "3" or "2" leaves message empty
                                    // and messageType Unknown, yet the packet still counts as a
                                    // success.
                                    if (packetInfo.dataMessageType == "3")
                                    {
                                        packetInfo.messageType = MessageType.Alphanumeric;
                                        packetInfo.message = DecodeAlphanumericMessageData(packetInfo.dataMessage, characterSet);
                                    }
                                    else if (packetInfo.dataMessageType == "2")
                                    {
                                        packetInfo.messageType = MessageType.Numeric;
                                        packetInfo.message = packetInfo.dataMessage;
                                    }
                                    packetInfo.errorCode = -1;
                                    packetInfo.errorText = "";
                                }
                            }
                            else if (packetInfo.headerOperationType == "30")
                            {
                                // The message in this operation is always decoded as alphanumeric;
                                // no message-type field is read.
                                if (fields.Length == 15)
                                {
                                    packetInfo.dataRecipientAddress = fields[4];
                                    packetInfo.dataOriginatorAddress = fields[5];
                                    packetInfo.dataAuthenticationCode = fields[6];
                                    packetInfo.dataNotificationRequest = fields[7];
                                    packetInfo.dataNotificationAddress = fields[8];
                                    packetInfo.dataNotificationPid = fields[9];
                                    packetInfo.dataDeferredDeliveryRequest = fields[10];
                                    packetInfo.dataDeferredDeliveryTime = fields[11];
                                    packetInfo.dataValidityPeriod = fields[12];
                                    packetInfo.dataMessage = fields[13];
                                    packetInfo.messageType = MessageType.Alphanumeric;
                                    packetInfo.message = DecodeAlphanumericMessageData(packetInfo.dataMessage, characterSet);
                                    packetInfo.errorCode = -1;
                                    packetInfo.errorText = "";
                                }
                            }
                            else if (packetInfo.headerOperationType == "51")
                            {
                                // Either 37 or 38 fields are accepted. Only the listed indexes are
                                // stored, and the fields between them are ignored.
                                if (fields.Length == 37 || fields.Length == 38)
                                {
                                    packetInfo.dataRecipientAddress = fields[4];
                                    packetInfo.dataOriginatorAddress = fields[5];
                                    packetInfo.dataAuthenticationCode = fields[6];
                                    packetInfo.dataNotificationType = fields[9];
                                    packetInfo.dataNotificationPid = fields[10];
                                    packetInfo.dataLastResortAddressRequest = fields[11];
                                    packetInfo.dataLastResortAddress = fields[12];
                                    packetInfo.dataLastResortAddressPid = fields[13];
                                    packetInfo.dataDeferredDeliveryRequest = fields[14];
                                    packetInfo.dataDeferredDeliveryTime = fields[15];
                                    packetInfo.dataValidityPeriod = fields[16];
                                    packetInfo.dataReplacePid = fields[17];
                                    packetInfo.dataMessageType = fields[22];
                                    packetInfo.dataMessageLength = fields[23];
                                    packetInfo.dataMessage = fields[24];
                                    packetInfo.dataOriginatorTypeOfAddress = fields[32];
                                    packetInfo.dataExtraServices = fields[34];

                                    if (packetInfo.dataMessageType == "3")
                                    {
                                        packetInfo.messageType = MessageType.Alphanumeric;
                                        packetInfo.message = DecodeAlphanumericMessageData(packetInfo.dataMessage, characterSet);
                                    }
                                    else if (packetInfo.dataMessageType == "2")
                                    {
                                        packetInfo.messageType = MessageType.Numeric;
                                        packetInfo.message = packetInfo.dataMessage;
                                    }
                                    else if (packetInfo.dataMessageType == "4")
                                    {
                                        // For binary messages the extra-services field decides
                                        // whether the hex payload is UCS-2 text or kept as raw
                                        // hex.
                                        if (IsUnicodeMessage(packetInfo.dataExtraServices))
                                        {
                                            packetInfo.messageType = MessageType.Alphanumeric;
                                            // Hex pairs become bytes that are read as big-endian
                                            // UTF-16; for example "00410042" gives "AB". Bad hex
                                            // throws, and the outer catch turns that into a syntax
                                            // error.
                                            packetInfo.message = Encoding.BigEndianUnicode.GetString(DecodeHexStringToByteArray(packetInfo.dataMessage));
                                        }
                                        else
                                        {
                                            packetInfo.messageType = MessageType.Binary;
                                            packetInfo.message = packetInfo.dataMessage;
                                        }
                                    }

                                    // These two type-of-address codes change the originator
                                    // address: the first makes sure it starts with '+', and the
                                    // second unpacks it from packed 7-bit hex. Any other code
                                    // leaves the address as received.
                                    if (packetInfo.dataOriginatorTypeOfAddress == "1139")
                                    {
                                        if (!packetInfo.dataOriginatorAddress.StartsWith("+"))
                                        {
                                            packetInfo.dataOriginatorAddress = "+" + packetInfo.dataOriginatorAddress;
                                        }
                                    }
                                    else if (packetInfo.dataOriginatorTypeOfAddress == "5039")
                                    {
                                        // If unpacking fails, the helper returns the raw field
                                        // unchanged, so this step never fails the parse.
                                        packetInfo.dataOriginatorAddress = Decode7bitsSOurceAddress(packetInfo.dataOriginatorAddress);
                                    }

                                    packetInfo.errorCode = -1;
                                    packetInfo.errorText = "";
                                }
                            }
                            else if (packetInfo.headerOperationType == "60")
                            {
                                if (fields.Length == 17)
                                {
                                    packetInfo.dataOriginatorAddress = fields[4];
                                    // The password is always decoded with the default GSM table,
                                    // whatever character set the caller passed.
                                    packetInfo.dataPassword = DecodeAlphanumericMessageData(fields[8], CharacterSet.SmsDefault);
                                    packetInfo.errorCode = -1;
                                    packetInfo.errorText = "";
                                }
                            }
                            else
                            {
                                // Reached only for a checksum-valid operation frame whose
                                // operation type is not one of the four handled.
                                packetInfo.errorCode = 3;
                                packetInfo.errorText = "Operation not supported by system";
                            }
                        }
                    }
                    else
                    {
                        // The frame had at least six fields, but the computed checksum did not
                        // match the last field.
                        packetInfo.errorCode = 1;
                        packetInfo.errorText = "Checksum error";
                    }
                }
            }
            catch { packetInfo.errorCode = 2; packetInfo.errorText = "Syntax error"; }
            return packetInfo;
        }

        /// <summary>
        /// Sets headerPacketType to "R" on the object passed in, then builds a positive (A) or
        /// negative (N) response. Any other responseType returns an empty string. A negative
        /// response carries errorCode as two digits and errorText, so both must be set before the
        /// call.
        /// </summary>
        public static string SetResponsePacketInfo(PacketInfo packetInfo, CharacterSet characterSet)
        {
            String ss = "";
            packetInfo.headerPacketType = "R";
            if (packetInfo.responseType == ResponseType.Positive)
            {
                // The length field starts as the placeholder 00000 so that the string can be
                // measured with the field already at its final width.
                ss = String.Format("{0:00}/00000/R/{1}/A//",
                    packetInfo.transactionNumber, packetInfo.headerOperationType);
                // Two is added for the checksum characters, which are not yet appended. For
                // transaction 5 and operation "51" the string "05/00000/R/51/A//" has 17
                // characters, so the length becomes 00019.
                int len = ss.Length + 2;
                // Positions 3 to 7 are the placeholder digits that follow the two-digit
                // transaction number and its slash; the real length replaces them padded to five
                // digits.
                ss = ss.Remove(3, 5).Insert(3, len.ToString("D5"));

                // The checksum is computed over the text without STX and ETX, matching how
                // GetPacketInfo checks it; the framing is then added around text and checksum.
                ss = '\x0002' + ss + GetChecksum(ss) + '\x0003';
            }
            else if (packetInfo.responseType == ResponseType.Negative)
            {
                ss = String.Format("{0:00}/00000/R/{1}/N/{2:00}/{3}/",
                    packetInfo.transactionNumber, packetInfo.headerOperationType,
                    packetInfo.errorCode, packetInfo.errorText);
                int len = ss.Length + 2;
                ss = ss.Remove(3, 5).Insert(3, len.ToString("D5"));

                ss = '\x0002' + ss + GetChecksum(ss) + '\x0003';
            }
            return ss;
        }

        /// <summary>
        /// Adds the character codes and keeps the last two upper-case hex digits, which amounts to
        /// the sum modulo 256. For example, a sum of 0x1A3 formats as "1A3" and becomes "A3"; a sum
        /// below 16 is padded to two digits by the "X2" format.
        /// </summary>
        private static string GetChecksum(string checksumPacket)
        {
            string ss = "";
            int checksum = 0;
            foreach (char c in checksumPacket)
            {
                checksum += c;
            }

            ss = checksum.ToString("X2");

            if (ss.Length > 2)
            {
                ss = ss.Substring(ss.Length - 2);
            }

            return ss;
        }

        /// <summary>
        /// Reads the data two hex digits at a time. For the GSM sets each byte indexes the default
        /// table; byte 0x1B produces no output and makes the next byte index the escape table
        /// instead. A code outside a table becomes '?'. For the paging sets the byte is the
        /// character code, so "41" gives 'A'.
        /// </summary>
        private static string DecodeAlphanumericMessageData(string data, CharacterSet characterSet)
        {
            string messageText = "";
            int i = 0;
            Int16 val;
            bool escaped = false;

            try
            {
                while (i < data.Length)
                {
                    // An odd final digit or a non-hex pair throws here, and the catch below
                    // rethrows it as a single generic decoding exception.
                    val = Int16.Parse(data.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    if (characterSet == CharacterSet.SmsDefault || characterSet == CharacterSet.Ermes)
                    {
                        if (escaped)
                        {
                            try
                            {
                                messageText += gsmEscapeCharSet[val];
                            }
                            catch
                            {
                                messageText += '?';
                            }
                            escaped = false;
                        }
                        else
                        {
                            // An escape as the last byte sets the flag and ends the loop, adding
                            // nothing.
                            if (val == 0x1b)
                            {
                                escaped = true;
                            }
                            else
                            {
                                try
                                {
                                    messageText += gsmDefaultCharSet[val];
                                }
                                catch
                                {
                                    messageText += '?';
                                }
                            }
                        }
                    }
                    else
                    {
                        messageText += (char)val;
                    }
                    i += 2;
                }
            }
            catch (Exception)
            {
                throw new Exception("Decoding error in UCP alphanumeric message field (AMsg)");
            }

            return messageText;
        }

        /// <summary>
        /// Turns text into the hex payload for the chosen character set and truncates it to
        /// messageLength characters. For the GSM sets each output pair is a table index; for paging
        /// numeric the result is the digits themselves, not hex; for paging alphanumeric each pair
        /// is an ASCII code. Other character-set values return an empty string.
        /// </summary>
        private static string EncodeAlphanumericMessageData(string message, int messageLength, CharacterSet characterSet)
        {
            string hex = "";
            char lastChar = '-';
            string processed = "";

            if (characterSet == CharacterSet.SmsDefault || characterSet == CharacterSet.Ermes)
            {
                // Escape-table characters without the padding spaces, used only to test
                // membership; the index for the mapping is looked up in the full table.
                string ch = gsmEscapeCharSet.Replace(" ", "");
                // CRLF is reduced to LF so that a line break costs one character.
                message = message.Replace("\r\n", "\n");

                // Fix per Ermes
                if (characterSet == CharacterSet.Ermes)
                {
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

                foreach (char c in message)
                {
                    if (gsmDefaultCharSet.IndexOf(c) != -1)
                    {
                        processed += c;
                    }
                    else if (ch.IndexOf(c) != -1)
                    {
                        // Writes ESC followed by the default-table character at the same index as
                        // c in the escape table, so the hex step below emits "1B" and then that
                        // index, which the decoder maps back through the escape table.
                        processed += '\x001b' + (gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(c)]).ToString();
                    }
                    else
                    {
                        processed += '?';
                    }
                }

                // Fix per Ermes
                if (characterSet == CharacterSet.Ermes)
                {
                    processed = processed.Replace('\x0010', '?');
                    processed = processed.Replace('\x0011', '-');
                    processed = processed.Replace('\x0012', '?');
                    processed = processed.Replace('\x0013', '?');
                    processed = processed.Replace('\x0014', '?');
                    processed = processed.Replace('\x0015', '?');
                    processed = processed.Replace('\x0016', '?');
                    processed = processed.Replace('\x0017', '?');
                    processed = processed.Replace('\x0018', '?');
                    processed = processed.Replace('\x001A', '?');
                }

                // The cap of 640 applies before messageLength, so a larger messageLength still
                // yields at most 640 characters before hex encoding.
                if (processed.Length > 640)
                {
                    processed = processed.Substring(0, 640);
                }
                if (processed.Length > messageLength)
                {
                    processed = processed.Substring(0, messageLength);
                }
                // Truncation can split an escape pair; a trailing ESC is dropped so that no escape
                // is left without its character.
                if (processed.Length > 0 && processed[processed.Length - 1] == '\x001b')
                {
                    processed = processed.Substring(0, processed.Length - 1);
                }

                foreach (char c in processed)
                {
                    if (gsmDefaultCharSet.IndexOf(c) >= 0)
                    {
                        // Each character becomes its table position as two hex digits; anything
                        // not in the table becomes "3F".
                        hex += gsmDefaultCharSet.IndexOf(c).ToString("X2");
                    }
                    else
                    {
                        hex += "3F";
                    }
                }
            }
            else if (characterSet == CharacterSet.PagingAlphanumeric || characterSet == CharacterSet.PagingNumeric)
            {
                // Every character except 0 to 9 is dropped silently, and the result is capped at
                // 160 and then at messageLength.
                if (characterSet == CharacterSet.PagingNumeric)
                {
                    foreach (char c in message)
                    {
                        switch (c)
                        {
                            case '0':
                            case '1':
                            case '2':
                            case '3':
                            case '4':
                            case '5':
                            case '6':
                            case '7':
                            case '8':
                            case '9':
                                processed += c;
                                break;
                        }
                    }

                    if (processed.Length > 160)
                    {
                        processed = processed.Substring(0, 160);
                    }
                    if (processed.Length > messageLength)
                    {
                        processed = processed.Substring(0, messageLength);
                    }

                    hex = processed;
                }
                else
                {
                    // An ASCII encoding with empty replacement fallbacks removes every non-ASCII
                    // character instead of substituting it.
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(
                        "us-ascii",
                        new System.Text.EncoderReplacementFallback(string.Empty),
                        new System.Text.DecoderReplacementFallback(string.Empty)
                    );
                    // Compatibility decomposition splits accented letters into a base letter plus
                    // combining marks, so after ASCII filtering "é" becomes "e" rather than
                    // disappearing.
                    string asciiStr = message.Normalize(NormalizationForm.FormKD);
                    asciiStr = enc.GetString(enc.GetBytes(asciiStr));

                    foreach (char c in asciiStr)
                    {
                        char ch = c;
                        if (ch == '\x0009')
                        {
                            ch = '\x0020';
                        }
                        // Printable ASCII from '!' to '~' is kept. Runs of spaces shrink to one,
                        // and tabs count as spaces first, so "a\t b" becomes "a b" and then
                        // "612062". CR and LF are kept, and other control characters are dropped.
                        if (ch > '\x0020' && ch <= '\x007E')
                        {
                            processed += ch;
                        }
                        else if (ch == '\x0020')
                        {
                            if (lastChar != '\x0020')
                            {
                                processed += ch;
                            }
                        }
                        else if (ch == '\x000A' || ch == '\x000D')
                        {
                            processed += ch;
                        }
                        // lastChar records every character, including dropped ones, so a space
                        // after a dropped control character is kept even when a space came before
                        // it.
                        lastChar = ch;
                    }

                    if (processed.Length > messageLength)
                    {
                        processed = processed.Substring(0, messageLength);
                    }

                    foreach (char c in processed)
                    {
                        hex += ((int)c).ToString("X2");
                    }
                }
            }
            return hex;
        }

        /// <summary>
        /// A plain substring search, so the code matches anywhere in the extra-services field.
        /// </summary>
        private static bool IsUnicodeMessage(string extraServices)
        {
            bool unicode = false;

            // Alfabeto Ucs2
            unicode = extraServices.Contains("020108");

            return unicode;
        }

        /// <summary>
        /// Decodes an address given as hex, where the first byte sets the character count and the
        /// remaining bytes hold 7-bit codes packed into octets. The codes are mapped through the
        /// GSM tables. Fewer than three bytes yields an empty string, and any exception returns the
        /// input unchanged.
        /// </summary>
        private static string Decode7bitsSOurceAddress(string source)
        {
            string decoded = "";

            byte[] bb;
            byte[] numbytes;
            int j = 0;
            int n = 0;
            bool sc_found = false;
            int i = 0;
            try
            {
                //converto la stringa hex nel byte array

                numbytes = new byte[source.Length / 2];
                for (j = 0; j < numbytes.Length; j++)
                {
                    numbytes[j] = Convert.ToByte(source.Substring(2 * j, 2), 16);
                }

                if (numbytes.Length > 2)
                {
                    // bb is the packed payload without the leading count byte.
                    bb = new byte[(numbytes.Length - 1)];
                    for (j = 1; j < numbytes.Length; j++)
                    {
                        bb[j - 1] = numbytes[j];
                    }


                    // The count byte n gives floor(n / 2 * 8 / 7) characters; for example n = 14
                    // gives 7 * 8 / 7 = 8.
                    int byteMessageLength = ((int)Math.Truncate(((double)numbytes[0] / 2) * 8 / 7));
                    byte[] sBytes;

                    sBytes = new byte[byteMessageLength];

                    // Each block of seven octets unpacks into up to eight 7-bit values. Value k
                    // takes the high bits left over from octet k-1 in its low positions and the
                    // low bits of octet k above them. For example, if bb[0] is 0xC1, the first
                    // value is 0x41, and bit 7 of 0xC1 becomes bit 0 of the second value.
                    for (j = 0; j < bb.Length; j += 7)
                    {
                        sBytes[n++] = Convert.ToByte(bb[j] & 0x7F);

                        if (j + 1 < bb.Length && n < byteMessageLength)
                            sBytes[n++] =
                                Convert.ToByte(((bb[j] & 0x80) >> 7) | ((bb[j + 1] & 0x3F) << 1));

                        if (j + 2 < bb.Length && n < byteMessageLength)
                            sBytes[n++] =
                                Convert.ToByte(((bb[j + 1] & 0xC0) >> 6) | ((bb[j + 2] & 0x1F) << 2));

                        if (j + 3 < bb.Length && n < byteMessageLength)
                            sBytes[n++] =
                                Convert.ToByte(((bb[j + 2] & 0xE0) >> 5) | ((bb[j + 3] & 0x0F) << 3));

                        if (j + 4 < bb.Length && n < byteMessageLength)
                        {
                            sBytes[n++] =
                                Convert.ToByte(((bb[j + 3] & 0xF0) >> 4) | ((bb[j + 4] & 0x07) << 4));
                        }

                        if (j + 5 < bb.Length && n < byteMessageLength)
                            sBytes[n++] =
                                Convert.ToByte(((bb[j + 4] & 0xF8) >> 3) | ((bb[j + 5] & 0x03) << 5));

                        if (j + 6 < bb.Length && n < byteMessageLength)
                            sBytes[n++] =
                                Convert.ToByte(((bb[j + 5] & 0xFC) >> 2) | ((bb[j + 6] & 0x01) << 6));

                        if (j + 6 < bb.Length && n < byteMessageLength)
                            sBytes[n++] = Convert.ToByte((bb[j + 6] & 0xFE) >> 1);
                    }

                    // Same escape handling as the message decoder: 0x1B adds nothing and switches
                    // the next value to the escape table. An index beyond a table throws, and the
                    // catch then returns the raw source.
                    for (i = 0; i < byteMessageLength; i++)
                    {
                        if (sBytes[i] != 0x1B)
                        {
                            if (sc_found)
                            {
                                decoded += gsmEscapeCharSet[sBytes[i]];
                                sc_found = false;
                            }
                            else
                            {
                                decoded += gsmDefaultCharSet[sBytes[i]];
                            }
                        }
                        else
                            sc_found = true;
                    }
                }
            }
            catch (Exception)
            {
                decoded = source;
            }
            return decoded;
        }

        /// <summary>
        /// Converts each pair of hex digits to a byte. An odd final digit is ignored because the
        /// length is halved with integer division, and a non-hex pair throws to the caller.
        /// </summary>
        private static byte[] DecodeHexStringToByteArray(string source)
        {
            byte[] decoded = new byte[0];

            //converto la stringa hex nel byte array
            decoded = new byte[source.Length / 2];
            for (int i = 0; i < decoded.Length; i++)
            {
                decoded[i] = Convert.ToByte(source.Substring(2 * i, 2), 16);
            }

            return decoded;
        }
    }
}
