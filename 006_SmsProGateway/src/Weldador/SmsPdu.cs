/*
 * Converts SMS messages between hex PDU strings and the SmsSubmit, SmsDeliver and SmsStatusReport
 * field holders. DecodePdu reads the octets in wire order: SMSC address, first octet, then the
 * fields chosen by the message-type bits. It hands addresses, time stamps, the coding byte and
 * user data to the private decoders. The public encoders split text or binary payloads into parts,
 * fill one SmsSubmit per part and pass each to EncodeSmsSubmitPdu, which assembles address,
 * coding, validity and packed user data into a hex string. The message reference and the
 * concatenation reference live with the caller and are advanced through ref parameters.
 */
using Weldador;

namespace Weldador
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Every method is static and the constructor does nothing, so an instance carries no state.
    /// </summary>
    public class SmsPdu
    {

        /// <summary>
        /// Decoding maps the type-of-number bits of an address type octet to these values (0x10
        /// International, 0x20 National up to 0x60 Abbreviated), and encoding maps them back. The
        /// numeric enum values themselves are never written into a PDU.
        /// </summary>
        public enum AddressType
        {
            Unknown = 0,
            International = 1,
            National = 2,
            NetworkSpecific = 3,
            SubscriberNumber = 4,
            Alphanumeric = 5,
            Abbreviated = 6
        }

        /// <summary>
        /// Used only when encoding, where each value becomes the low nibble of the address type
        /// octet: Unknown 0, Telephone 1, Data 3, Telex 4, National 8, Private 9, Ermes 0x0A.
        /// Decoding does not read the plan bits.
        /// </summary>
        public enum AddressPlan
        {
            Unknown = 0,
            Telephone = 1,
            Data = 2,
            Telex = 3,
            National = 4,
            Private = 5,
            Ermes = 6
        }

        /// <summary>
        /// Default is packed 7-bit text, Unicode2 is big-endian UTF-16 and Data is raw octets.
        /// DecodeDataCodingScheme never returns Unknown because it falls back to Default.
        /// </summary>
        public enum PduDataCoding
        {
            Unknown = 0,
            Default = 1,
            Data = 2,
            Unicode2 = 3
        }

        /// <summary>
        /// DecodePdu produces only Deliver, Submit and StatusReport, for message type bits 0, 1 and
        /// 2; the other values are not produced by the decoder here.
        /// </summary>
        public enum PduMessageType
        {
            Unknown = 0,
            Deliver = 1,
            DeliverReport = 2,
            StatusReport = 3,
            Command = 4,
            Submit = 5,
            SubmitReport = 6
        }

        static SmsCharacterSetTables characterSetTables = new SmsCharacterSetTables();

        /// <summary>
        /// The position of each character is its septet code. The encoders use IndexOf to get a
        /// code, and the text encoder indexes the other way to turn a code back into a character;
        /// for example '(' sits at 40. Index 27 holds the escape character 0x1B itself.
        /// </summary>
        public static readonly string gsmDefaultCharSet =
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Laid out so that a character's position is the code that follows an escape septet, with
        /// spaces as filler. '{' sits at 40, so the encoders write it as 0x1B followed by
        /// gsmDefaultCharSet[40], which is '(', and that packs to septets 0x1B 0x28. Callers strip
        /// the spaces before testing membership.
        /// </summary>
        public static readonly string gsmEscapeCharSet =
            "          \x0c         ^                   {}     \\            [~] |                                    €                          ";

        /// <summary>
        /// Message-type value for a submit PDU, ORed into the low two bits of the first octet.
        /// </summary>
        private const int SMS_SUBMIT = 1;

        /// <summary>
        /// Input to EncodeSmsSubmitPdu and output of the submit branch of DecodePdu. The manual*
        /// strings, when at least two characters long, override the protocol identifier, coding
        /// byte or user data length the encoder would otherwise compute. Only their first two
        /// characters are read, as hex.
        /// </summary>
        public class SmsSubmit
        {
            public byte messageReference = 0;
            public DateTime sendTime = DateTime.Now;
            public string smscAddress = "";
            public AddressType destinationAddressType = AddressType.International;
            public AddressPlan destinationAddressPlan = AddressPlan.Telephone;
            public string destinationAddress = "";
            public bool statusReportRequest = true;
            public ValidityFormat validityFormat = ValidityFormat.Relative;
            /// <summary>
            /// 0xAA is 170, which the relative scale in EncodeRelativeValidity reads as 170 − 166 =
            /// 4 days. EncodeRelativeValidity falls back to this value when it cannot parse its
            /// input.
            /// </summary>
            public byte relativeValidity = 0xAA;
            public string userDataHeaderString = "";
            public byte[] userDataHeader = null;
            public PduDataCoding dataCodingScheme = PduDataCoding.Default;
            public string shortMessage = null;
            public string shortMessageData = "";
            public byte[] data = null;
            public byte[] dataHeader = null;
            /// <summary>
            /// Above 1, text encoding adds a concatenation header built from this count,
            /// messagePart and concatenatedMessageReference.
            /// </summary>
            public byte maxMessageParts = 1;
            public byte messagePart = 0;
            public int concatenatedMessageReference = 0;
            public string messageId = "";
            public long totalMessageParts = 1;
            public string manualDataCoding = null;
            public string manualDataLength = null;
            public string manualProtocolIdentifier = null;
            public bool flash = false;
            /// <summary>
            /// Selects the 7-octet header with a two-byte reference instead of the 6-octet header
            /// with a one-byte reference. It also shrinks the per-part character budget by one in
            /// both list encoders.
            /// </summary>
            public bool use16BitConcatenationId = false;

        }

        /// <summary>
        /// Filled by DecodePdu for deliver PDUs. messageId, messagePart and totalMessageParts keep
        /// their defaults unless the user data header carries a concatenation element.
        /// </summary>
        public class SmsDeliver
        {

            public bool flash;
            public string originatorAddress = "";
            public string smscAddress = "";
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string userDataHeader = "";
            public PduDataCoding dataCodingScheme = PduDataCoding.Default;
            public string shortMessage = "";
            public string shortMessageData = "";
            public string messageId = "";
            public long messagePart = 1;
            public long totalMessageParts = 1;
        }

        /// <summary>
        /// Filled by DecodePdu for status reports. statusCode holds the status octet with bit 7
        /// cleared, and statusText is looked up from that code.
        /// </summary>
        public class SmsStatusReport
        {
            public long messageReferenceNumber = -1;
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string recipientAddress = "";
            public AddressType recipientAddressType = AddressType.International;
            public AddressPlan recipientAddressPlan = AddressPlan.Telephone;
            public long statusCode = -1;
            public string statusText = "";
            public PduDataCoding dataCodingScheme = PduDataCoding.Default;
            public string shortMessage = null;
        }

        /// <summary>
        /// Holds the raw fields cut from the octets, plus the high-level holder for the decoded
        /// type; only the holder matching pduMessageType is set. Single-bit fields keep the bit in
        /// its place, so TPUDHI is 0x40 or 0 and TPVPF is 0x00, 0x08, 0x10 or 0x18. That lets them
        /// be ORed straight back into a first octet.
        /// </summary>
        public class Pdu
        {
            public SmsStatusReport smsStatusReport = null;
            public SmsSubmit smsSubmit = null;
            public SmsDeliver smsDeliver = null;

            public PduMessageType pduMessageType = PduMessageType.Unknown;
            public bool validPdu = false;

            public byte TPMTI = 0;
            public byte TPMMS = 0;
            public byte TPSRR = 0;
            public byte TPSRI = 0;
            public byte TPRP = 0;
            public byte TPSRQ = 0;
            public byte TPRD = 0;
            public byte TPVPF = 0;
            public byte TPLP = 0;
            public byte[] TPOA = null;
            public byte[] TPDA = null;
            public byte TPPI = 0;
            public byte TPPID = 0;
            public byte[] TPSMSC = null;
            public byte TPDCS = 0;
            public byte[] TPSCTS = null;
            public byte TPUDL = 0;
            public byte[] TPUD = null;
            public byte TPUDHI = 0;
            public byte[] TPUDH = null;
            public byte[] SM = null;
            public byte[] TPVP = null;
            public byte TPMR = 0;
            public byte TPST = 0;
            public byte[] TPDT = null;
            public byte[] TPRA = null;
            public string pduString = "";
        }

        /// <summary>
        /// Only Relative makes EncodeSmsSubmitPdu write a validity field. Every other value clears
        /// the format bits and writes no field.
        /// </summary>
        public enum ValidityFormat
        {
            NotPresent = 0,
            Relative = 1,
            Enhanced = 2,
            Absolute = 3
        }

        #region Public methods

        public SmsPdu()
        {
        }

        /// <summary>
        /// Parses a hex PDU string that starts with the SMSC length octet, copying each field into
        /// pdu while pos moves forward. Any exception (a short string, a non-hex pair, a read past
        /// the end) is rethrown wrapped, so the caller either gets a Pdu or an exception carrying
        /// the input text. A first octet with type bits 3 returns a Pdu with no holder set.
        /// </summary>
        public static Pdu DecodePdu(string pduString)
        {
            Pdu pdu = new Pdu();
            byte[] pduData;

            int pos = 0;
            int i;
            int smscAddressLength;

            pdu.validPdu = true;
            try
            {
                // Convert String to Byte Array
                pdu.pduString = pduString.ToUpperInvariant();
                // Two hex characters per byte; an odd final character is ignored.
                pduData = new byte[pdu.pduString.Length / 2];

                for (i = 0; i < pduData.Length; i++)
                {

                    pduData[i] = Convert.ToByte(pdu.pduString.Substring(i * 2, 2), 16);
                }

                //Decode SMSC Address (TP-SMSC)
                smscAddressLength = pduData[0];
                // The first octet counts the SMSC octets after itself, so the copy keeps length +
                // 1 bytes and pos lands on the first octet of the TPDU. For example 07 91 … copies
                // 8 bytes and pos becomes 8. A zero length means no SMSC, and pos becomes 1.
                if (smscAddressLength != 0)
                {
                    pdu.TPSMSC = new byte[smscAddressLength + 1];
                    for (i = 0; i < smscAddressLength + 1; i++)
                    {
                        pdu.TPSMSC[i] = pduData[i];
                    }
                }
                pos = pos + smscAddressLength + 1;

                //Get PDU first Octet -> used for below field decoding
                pdu.TPMTI = (byte)(pduData[pos] & 0x3);
                // Each mask keeps its bit in place instead of shifting it down. That is why the
                // validity switch below compares against 8, 0x10 and 0x18, and why the header
                // indicator test only checks for non-zero.
                pdu.TPMMS = (byte)(pduData[pos] & 0x4);
                pdu.TPSRI = (byte)(pduData[pos] & 0x20);
                pdu.TPRP = (byte)(pduData[pos] & 0x80);
                pdu.TPSRQ = (byte)(pduData[pos] & 0x20);
                pdu.TPUDHI = (byte)(pduData[pos] & 0x40);
                pdu.TPVPF = (byte)(pduData[pos] & 0x18);

                // Type bits 0 give Deliver, 1 Submit and 2 StatusReport. With 3 the type stays
                // Unknown, none of the branches below run, and only the SMSC and first-octet
                // fields are set.
                pdu.pduMessageType = DecodePduMessageType(pdu.TPMTI);

                pos++;
                if (pdu.pduMessageType == PduMessageType.Submit)
                {
                    pdu.TPMR = pduData[pos];
                    pos++;

                    //Decode Destination phone number (TP-DA)
                    smscAddressLength = (pduData[pos] / 2) + (pduData[pos] % 2) + 2;
                    // The address length octet counts digits, not octets, so the byte count is
                    // digits/2 rounded up plus the length and type octets. For example, 11 digits
                    // give 5 + 1 + 2 = 8 bytes.
                    pdu.TPDA = new byte[smscAddressLength];
                    for (i = 0; i < smscAddressLength; i++)
                    {
                        pdu.TPDA[i] = pduData[pos + i];
                    }
                    pos = pos + smscAddressLength;

                    //Decode TP PI
                    pdu.TPPI = pduData[pos];
                    pos++;

                    //Decode TP DCS
                    pdu.TPDCS = pduData[pos];
                    pos++;
                    // The validity period is skipped, not stored. Format 0 has no field and leaves
                    // pos unchanged.
                    switch (pdu.TPVPF)
                    {
                        case 8:
                            //VP field is enhanced format 7 octets field.
                            pos = pos + 7;
                            break;
                        case 0x10:
                            //VP field is relative format 1 octet field.
                            pos++;
                            break;
                        case 0x18:
                            //VP field is absolute format 7 octets field.
                            pos = pos + 7;
                            break;
                    }
                    //Decode TP UDL
                    pdu.TPUDL = pduData[pos];
                    // Kept because Default coding with a header decodes the whole user data
                    // against this septet count, and that count includes the header septets.
                    int origLength = pdu.TPUDL;
                    pos++;

                    // TPUD takes everything after the length octet, header included. SM is cut
                    // later, starting past the header.
                    pdu.TPUD = new byte[pduData.Length - pos];
                    for (i = pos; i < pduData.Length; i++)
                    {
                        pdu.TPUD[i - pos] = pduData[i];
                    }

                    if (pdu.TPUDHI != 0) // User data contains user data header - multipart user data
                    {
                        // The header's first octet counts the octets after it, so TPUDH holds that
                        // count plus one. For example 05 00 03 … gives a 6-byte header and moves
                        // pos 6 octets.
                        smscAddressLength = pduData[pos];
                        pdu.TPUDH = new byte[smscAddressLength + 1];
                        pdu.TPUDH[0] = pduData[pos];
                        for (i = 0; i < smscAddressLength + 1; i++)
                        {
                            pdu.TPUDH[i] = pduData[i + pos];
                        }
                        pos += pdu.TPUDH.Length;
                    }

                    pdu.SM = new byte[pduData.Length - pos];
                    for (i = pos; i < pduData.Length; i++)
                    {
                        pdu.SM[i - pos] = pduData[i];
                    }

                    pdu.smsSubmit = new SmsSubmit();
                    if (pdu.TPSMSC != null)
                    {
                        pdu.smsSubmit.smscAddress = DecodePduAddress(pdu.TPSMSC);
                    }

                    if (pdu.TPDA != null)
                    {
                        pdu.smsSubmit.destinationAddress = DecodePduAddress(pdu.TPDA);
                    }

                    pdu.smsSubmit.dataCodingScheme = DecodeDataCodingScheme(pdu.TPDCS);

                    // Bit 4 of the coding octet (0x10) marks a flash message for every coding
                    // group here, so 0x10 and 0x18 both set flash.
                    pdu.smsSubmit.flash = ((pdu.TPDCS & 0x10) != 0);

                    // The header is kept as hex, then searched for tag 0 (one-byte reference, 3
                    // value bytes) and tag 8 (two-byte reference, 4 value bytes). When both are
                    // present the tag 8 values win because they are applied last. Reference bytes
                    // 0x12 0x34 give messageId "4660".
                    if (pdu.TPUDH != null)
                    {
                        for (i = 0; i < pdu.TPUDH.Length; i++)
                        {
                            pdu.smsSubmit.userDataHeaderString += pdu.TPUDH[i].ToString("X2");
                        }

                        byte[] tempvalue;
                        tempvalue = GetUdhTlvValue(pdu.TPUDH, 0);
                        if (tempvalue != null && tempvalue.Length == 3)
                        {
                            pdu.smsSubmit.messageId = tempvalue[0].ToString();
                            pdu.smsSubmit.totalMessageParts = tempvalue[1];
                            pdu.smsSubmit.messagePart = tempvalue[2];
                        }
                        tempvalue = GetUdhTlvValue(pdu.TPUDH, 8);
                        if (tempvalue != null && tempvalue.Length == 4)
                        {
                            pdu.smsSubmit.messageId = ((tempvalue[0] * 256) + tempvalue[1]).ToString();
                            pdu.smsSubmit.totalMessageParts = tempvalue[2];
                            pdu.smsSubmit.messagePart = tempvalue[3];
                        }
                    }

                    if (pdu.SM != null)
                    {
                        for (i = 0; i < pdu.SM.Length; i++)
                        {
                            pdu.smsSubmit.shortMessageData += pdu.SM[i].ToString("X2");
                        }
                    }

                    // Data coding keeps the payload as hex, prefixed by the header hex and a comma
                    // when a header exists. Default coding with a header decodes the whole user
                    // data, so DecodeUserData can skip the header septets and read the language
                    // elements. Unicode2, and Default without a header, decode only SM.
                    if (pdu.smsSubmit.dataCodingScheme == PduDataCoding.Data)
                    {
                        if (pdu.smsSubmit.userDataHeaderString == "")
                        {
                            pdu.smsSubmit.shortMessage = pdu.smsSubmit.shortMessageData;
                        }
                        else
                        {
                            pdu.smsSubmit.shortMessage = pdu.smsSubmit.userDataHeaderString + "," + pdu.smsSubmit.shortMessageData;
                        }
                    }
                    else if (pdu.smsSubmit.dataCodingScheme == PduDataCoding.Default)
                    {
                        if (pdu.TPUDH == null)
                        {
                            pdu.smsSubmit.shortMessage = DecodeUserData(pdu.SM, pdu.TPUDL, pdu.smsSubmit.dataCodingScheme, null);
                        }
                        else
                        {
                            pdu.smsSubmit.shortMessage = DecodeUserData(pdu.TPUD, origLength, pdu.smsSubmit.dataCodingScheme, pdu.TPUDH);
                        }
                    }
                    else
                    {
                        pdu.smsSubmit.shortMessage = DecodeUserData(pdu.SM, pdu.TPUDL, pdu.smsSubmit.dataCodingScheme, null);
                    }
                }

                // Same layout handling as the submit branch, except that no message reference is
                // read here. The originator address takes the place of the destination, and a
                // fixed 7-octet service centre time stamp sits before the user data length instead
                // of an optional validity period.
                if (pdu.pduMessageType == PduMessageType.Deliver)
                {
                    smscAddressLength = (pduData[pos] / 2) + (pduData[pos] % 2) + 2;
                    pdu.TPOA = new byte[smscAddressLength];
                    for (i = 0; i < smscAddressLength; i++)
                    {
                        pdu.TPOA[i] = pduData[pos + i];
                    }
                    pos = pos + smscAddressLength;

                    //Decode TP PID
                    pdu.TPPI = pduData[pos];
                    pos++;

                    //Decode TP DCS
                    pdu.TPDCS = pduData[pos];
                    pos++;

                    //Decode SCTS
                    pdu.TPSCTS = new byte[7];
                    for (i = 0; i < 7; i++)
                    {
                        pdu.TPSCTS[i] = pduData[i + pos];
                    }
                    pos = pos + 7;

                    //Decode TP UDL
                    pdu.TPUDL = pduData[pos];
                    int origLength = pdu.TPUDL;
                    pos++;

                    pdu.TPUD = new byte[pduData.Length - pos];
                    for (i = pos; i < pduData.Length; i++)
                    {
                        pdu.TPUD[i - pos] = pduData[i];
                    }
                    if (pdu.TPUDHI != 0) // User data contains user data header - multipart user data
                    {
                        smscAddressLength = pduData[pos];
                        pdu.TPUDH = new byte[smscAddressLength + 1];
                        pdu.TPUDH[0] = pduData[pos];
                        for (i = 0; i < smscAddressLength + 1; i++)
                        {
                            pdu.TPUDH[i] = pduData[i + pos];
                        }
                        pos += pdu.TPUDH.Length;
                    }

                    pdu.SM = new byte[pduData.Length - pos];
                    for (i = pos; i < pduData.Length; i++)
                    {
                        pdu.SM[i - pos] = pduData[i];
                    }

                    pdu.smsDeliver = new SmsDeliver();

                    if (pdu.TPSMSC != null)
                    {
                        pdu.smsDeliver.smscAddress = DecodePduAddress(pdu.TPSMSC);
                    }

                    pdu.smsDeliver.originatorAddress = DecodePduAddress(pdu.TPOA);

                    pdu.smsDeliver.sendTime = DecodeSendTime(pdu.TPSCTS);

                    pdu.smsDeliver.dataCodingScheme = DecodeDataCodingScheme(pdu.TPDCS);

                    pdu.smsDeliver.flash = ((pdu.TPDCS & 0x10) != 0);

                    if (pdu.TPUDH != null)
                    {
                        for (i = 0; i < pdu.TPUDH.Length; i++)
                        {
                            pdu.smsDeliver.userDataHeader += pdu.TPUDH[i].ToString("X2");
                        }

                        byte[] tempvalue;
                        tempvalue = GetUdhTlvValue(pdu.TPUDH, 0);
                        if (tempvalue != null && tempvalue.Length == 3)
                        {
                            pdu.smsDeliver.messageId = tempvalue[0].ToString();
                            pdu.smsDeliver.totalMessageParts = tempvalue[1];
                            pdu.smsDeliver.messagePart = tempvalue[2];
                        }
                        tempvalue = GetUdhTlvValue(pdu.TPUDH, 8);
                        if (tempvalue != null && tempvalue.Length == 4)
                        {
                            pdu.smsDeliver.messageId = ((tempvalue[0] * 256) + tempvalue[1]).ToString();
                            pdu.smsDeliver.totalMessageParts = tempvalue[2];
                            pdu.smsDeliver.messagePart = tempvalue[3];
                        }
                    }

                    if (pdu.SM != null)
                    {
                        for (i = 0; i < pdu.SM.Length; i++)
                        {
                            pdu.smsDeliver.shortMessageData += pdu.SM[i].ToString("X2");
                        }
                    }

                    if (pdu.smsDeliver.dataCodingScheme == PduDataCoding.Data)
                    {
                        if (pdu.smsDeliver.userDataHeader == "")
                        {
                            pdu.smsDeliver.shortMessage = pdu.smsDeliver.shortMessageData;
                        }
                        else
                        {
                            pdu.smsDeliver.shortMessage = pdu.smsDeliver.userDataHeader + "," + pdu.smsDeliver.shortMessageData;
                        }
                    }
                    else if (pdu.smsDeliver.dataCodingScheme == PduDataCoding.Default)
                    {
                        if (pdu.TPUDH == null)
                        {
                            pdu.smsDeliver.shortMessage = DecodeUserData(pdu.SM, pdu.TPUDL, pdu.smsDeliver.dataCodingScheme, null);
                        }
                        else
                        {
                            pdu.smsDeliver.shortMessage = DecodeUserData(pdu.TPUD, origLength, pdu.smsDeliver.dataCodingScheme, pdu.TPUDH);
                        }
                    }
                    else
                    {
                        pdu.smsDeliver.shortMessage = DecodeUserData(pdu.SM, pdu.TPUDL, pdu.smsDeliver.dataCodingScheme, null);
                    }
                }

                else if (pdu.pduMessageType == PduMessageType.StatusReport)
                {
                    // Reads the message reference, recipient address, service centre time stamp,
                    // discharge time stamp and status octet, in that order. Any octets after the
                    // status are ignored.
                    pdu.TPMR = pduData[pos];
                    pos++;

                    //Decode TP RA
                    smscAddressLength = (pduData[pos] / 2) + (pduData[pos] % 2) + 2;
                    pdu.TPRA = new byte[smscAddressLength];
                    for (i = 0; i < smscAddressLength; i++)
                    {
                        pdu.TPRA[i] = pduData[pos + i];
                    }
                    pos = pos + smscAddressLength;

                    //Decode SCTS
                    pdu.TPSCTS = new byte[7];
                    for (i = 0; i < 7; i++)
                    {
                        pdu.TPSCTS[i] = pduData[i + pos];
                    }
                    pos = pos + 7;

                    pdu.TPDT = new byte[7];
                    for (i = 0; i < 7; i++)
                    {
                        pdu.TPDT[i] = pduData[i + pos];
                    }
                    pos = pos + 7;

                    pdu.TPST = pduData[(pos++)];

                    pdu.smsStatusReport = new SmsStatusReport();
                    pdu.smsStatusReport.recipientAddress = DecodePduAddress(pdu.TPRA);
                    pdu.smsStatusReport.sendTime = DecodeSendTime(pdu.TPSCTS);
                    pdu.smsStatusReport.receiveTime = DecodeSendTime(pdu.TPDT);
                    pdu.smsStatusReport.messageReferenceNumber = pdu.TPMR;

                    // Bit 7 is masked off before the lookup, so status octets 0x80 and 0x00 both
                    // report code 0 and its text. Codes outside the listed cases fall to the
                    // default text.
                    int statusCode = pdu.TPST & 0x7f;

                    pdu.smsStatusReport.statusCode = statusCode;
                    switch (statusCode)
                    {
                        case 0x00:
                            pdu.smsStatusReport.statusText = "Short message received on handset";
                            break;
                        case 0x01:
                            pdu.smsStatusReport.statusText = "Unable to confirm delivery";
                            break;
                        case 0x02:
                            pdu.smsStatusReport.statusText = "Message replaced";
                            break;
                        case 0x20:
                            pdu.smsStatusReport.statusText = "Temporary message status error, congestion";
                            break;
                        case 0x21:
                            pdu.smsStatusReport.statusText = "Temporary message status error, handset busy";
                            break;
                        case 0x22:
                            pdu.smsStatusReport.statusText = "Temporary message status error, no response from handset";
                            break;
                        case 0x23:
                            pdu.smsStatusReport.statusText = "Temporary message status error, service rejected";
                            break;
                        case 0x24:
                            pdu.smsStatusReport.statusText = "Temporary message status error, quality of service not available";
                            break;
                        case 0x25:
                            pdu.smsStatusReport.statusText = "Temporary message status error, still trying to send the message.";
                            break;
                        case 0x40:
                            pdu.smsStatusReport.statusText = "Remote procedure error";
                            break;
                        case 0x41:
                            pdu.smsStatusReport.statusText = "Incompatible destination";
                            break;
                        case 0x42:
                            pdu.smsStatusReport.statusText = "Message rejected by handset";
                            break;
                        case 0x43:
                            pdu.smsStatusReport.statusText = "Message not obtainable";
                            break;
                        case 0x44:
                            pdu.smsStatusReport.statusText = "Quality of service not available";
                            break;
                        case 0x45:
                            pdu.smsStatusReport.statusText = "No interworking available";
                            break;
                        case 0x46:
                            pdu.smsStatusReport.statusText = "Message validity period expired";
                            break;
                        case 0x47:
                            pdu.smsStatusReport.statusText = "Message deleted by original handset";
                            break;
                        case 0x48:
                            pdu.smsStatusReport.statusText = "Message deleted by service center administrator";
                            break;
                        case 0x49:
                            pdu.smsStatusReport.statusText = "Message does not exist";
                            break;
                        case 0x60:
                            pdu.smsStatusReport.statusText = "Congestion error";
                            break;
                        case 0x61:
                            pdu.smsStatusReport.statusText = "The handset is busy";
                            break;
                        case 0x62:
                            pdu.smsStatusReport.statusText = "No response from handset";
                            break;
                        case 0x63:
                            pdu.smsStatusReport.statusText = "Service rejected";
                            break;
                        case 0x64:
                            pdu.smsStatusReport.statusText = "Quality of service not available";
                            break;
                        case 0x65:
                            pdu.smsStatusReport.statusText = "Handset error";
                            break;
                        default:
                            pdu.smsStatusReport.statusText = "Unknown message status error";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The partly filled Pdu is discarded. The caller gets an exception whose message
                // carries the upper-cased input and whose inner exception is the original error.
                pdu.validPdu = false;
                throw new Exception("pduData decode error: " + pdu.pduString, ex);
            }

            return pdu;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the type-of-number from bits 4–6 (mask 0x70): 0x91 gives 0x10, International, and
        /// 0xD0 gives 0x50, Alphanumeric. The value 0x70 matches no branch and stays Unknown.
        /// </summary>
        static AddressType DecodePduAddressType(byte pduAddressType)
        {

            AddressType returnvar = AddressType.Unknown;

            if ((pduAddressType & 0x70) == 0x0)
            {
                returnvar = AddressType.Unknown;
            }
            if ((pduAddressType & 0x70) == 0x10)
            {
                returnvar = AddressType.International;
            }
            if ((pduAddressType & 0x70) == 0x20)
            {
                returnvar = AddressType.National;
            }
            if ((pduAddressType & 0x70) == 0x30)
            {
                returnvar = AddressType.NetworkSpecific;
            }
            if ((pduAddressType & 0x70) == 0x40)
            {
                returnvar = AddressType.SubscriberNumber;
            }
            if ((pduAddressType & 0x70) == 0x50)
            {
                returnvar = AddressType.Alphanumeric;
            }
            if ((pduAddressType & 0x70) == 0x60)
            {
                returnvar = AddressType.Abbreviated;
            }

            return returnvar;
        }

        /// <summary>
        /// Takes the whole address, with its length octet at index 0 and type octet at index 1. An
        /// array of one byte or fewer yields an empty string, and so does an alphanumeric address
        /// with no digit octets.
        /// </summary>
        static string DecodePduAddress(byte[] address)
        {


            string returnvar = "";
            if (address.Length > 1)
            {
                AddressType pduAddressType = DecodePduAddressType(address[1]);

                if (pduAddressType == AddressType.Alphanumeric)
                {
                    if (address.Length > 2)
                    {
                        byte[] pduAddress = new byte[address.Length - 2];
                        for (int i = 2; i < address.Length; i++)
                        {
                            pduAddress[i - 2] = address[i];
                        }
                        // Here the length octet counts semi-octets, so length/2 octets hold
                        // length/2 × 8/7 septets, truncated. A length of 14 gives 7 octets and 8
                        // septets.
                        int addressLength = (int)Math.Truncate(address[0] / 2.0 * 8.0 / 7.0);
                        returnvar = DecodeUserData(pduAddress, addressLength, PduDataCoding.Default, null);
                    }
                }
                else
                {

                    // Numeric Address
                    for (int i = 2; i < address.Length; i++)
                    {
                        // Digits are stored low nibble first. Adding 0x30 and masking with 0xf
                        // leaves the plain nibble value. A high nibble of 0xF is padding after an
                        // odd digit count, so 21 43 F5 yields "12345".
                        returnvar += Convert.ToString((0x30 + address[i]) & 0xf);
                        if (((address[i] >> 4) & 0xf) != 0xf)
                        {
                            returnvar += Convert.ToString((0x30 + (address[i] >> 4)) & 0xf);
                        }
                    }

                    // Only International gets a leading '+'; other types return bare digits.
                    if (pduAddressType == AddressType.International)
                    {
                        returnvar = '+' + returnvar;
                    }
                }
            }
            return returnvar;
        }

        /// <summary>
        /// Expects only the two type bits. Only 0, 1 and 2 are recognised; anything else returns
        /// Unknown.
        /// </summary>
        static PduMessageType DecodePduMessageType(byte pduMessageType)
        {

            PduMessageType returnvar = PduMessageType.Unknown;

            if (pduMessageType == 0x00)
            {
                returnvar = PduMessageType.Deliver;
            }
            if (pduMessageType == 0x01)
            {
                returnvar = PduMessageType.Submit;
            }
            if (pduMessageType == 0x02)
            {
                returnvar = PduMessageType.StatusReport;
            }
            return returnvar;
        }

        /// <summary>
        /// Each octet holds two decimal digits with the first digit in the low nibble, so 0x21
        /// reads as 1 × 10 + 2 = 12. The year is always 2000 plus those digits. If the fields form
        /// no valid date, for example month 13, the exception is swallowed and the current local
        /// time is returned.
        /// </summary>
        static DateTime DecodeSendTime(byte[] pdu)
        {

            DateTime returnvar = DateTime.Now;
            int ss;
            int mm;
            int hh;
            int dd;
            int month;
            int yy;

            yy = ((pdu[0] & 0xf) * 10) + ((pdu[0] >> 4) & 0xf) + 2000;
            month = ((pdu[1] & 0xf) * 10) + ((pdu[1] >> 4) & 0xf);
            dd = ((pdu[2] & 0xf) * 10) + ((pdu[2] >> 4) & 0xf);
            hh = ((pdu[3] & 0xf) * 10) + ((pdu[3] >> 4) & 0xf);
            mm = ((pdu[4] & 0xf) * 10) + ((pdu[4] >> 4) & 0xf);
            ss = (pdu[5] & 0xf) * 10 + ((pdu[5] >> 4) & 0xf);
            try
            {
                returnvar = new DateTime(yy, month, dd, hh, mm, ss);
            }
            catch
            {

            }

            return returnvar;
        }

        /// <summary>
        /// 0x00 and the general group (top three bits clear) read the alphabet from bits 2–3: 0x00
        /// Default, 0x04 Data, 0x08 Unicode2, so 0x18 gives Unicode2. In the other groups, 0xC_ and
        /// 0xD_ give Default and 0xE_ gives Unicode2. In 0xF_, bit 2 chooses between Default and
        /// Data.
        /// </summary>
        static PduDataCoding DecodeDataCodingScheme(byte pduDataCoding)
        {

            PduDataCoding returnvar = PduDataCoding.Unknown;

            //General Data Coding indication
            if (pduDataCoding == 0x00)
            {
                returnvar = PduDataCoding.Default;
            }
            else if ((pduDataCoding & 0xE0) == 0x00) //General Data Coding indication
            {
                if ((pduDataCoding & 0xCC) == 0x00)
                {
                    returnvar = PduDataCoding.Default;
                }
                if ((pduDataCoding & 0xCC) == 0x04)
                {
                    returnvar = PduDataCoding.Data;
                }
                if ((pduDataCoding & 0xCC) == 0x08)
                {
                    returnvar = PduDataCoding.Unicode2;
                }
            }
            else
            {
                if ((pduDataCoding & 0xF0) == 0xC0)
                {
                    //Message Marked for Automatic Deletion Group	
                    returnvar = PduDataCoding.Default;
                }
                if ((pduDataCoding & 0xF0) == 0xD0)
                {
                    returnvar = PduDataCoding.Default;
                }

                if ((pduDataCoding & 0xF0) == 0xE0)
                {
                    returnvar = PduDataCoding.Unicode2;
                }
                if ((pduDataCoding & 0xF4) == 0xf0)
                {
                    returnvar = PduDataCoding.Default;
                }
                if ((pduDataCoding & 0xF4) == 0xf4)
                {
                    returnvar = PduDataCoding.Data;
                }
            }

            // Groups not matched above, such as 0x44 with top bits 010, are classified by bits 2–3
            // alone, so 0x44 & 0x0C = 0x04 gives Data. A value still Unknown after this, such as
            // 0x0C, becomes Default.
            if (returnvar == PduDataCoding.Unknown)
            {
                if ((pduDataCoding & 0xC) == 0x00)
                {
                    returnvar = PduDataCoding.Default;
                }
                if ((pduDataCoding & 0xC) == 0x04)
                {
                    returnvar = PduDataCoding.Data;
                }
                if ((pduDataCoding & 0xC) == 0x08)
                {
                    returnvar = PduDataCoding.Unicode2;
                }
            }

            if (returnvar == PduDataCoding.Unknown)
            {
                returnvar = PduDataCoding.Default;
            }

            return returnvar;
        }

        /// <summary>
        /// For Default coding, messageLength is the septet count and sizes the unpacking buffer.
        /// For Unicode2 and Data it is not used, and the whole data array is converted.
        /// </summary>
        static string DecodeUserData(byte[] data, int messageLength, PduDataCoding dataCodingScheme, byte[] userDataHeader)
        {
            byte[] unpackedData;
            int unpackedDataPos = 0;

            int i;
            bool isEscapedChar = false;
            string message = "";

            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
            int ignoreMessageChars = 0;
            if (dataCodingScheme == PduDataCoding.Default)
            {
                Dictionary<byte, char> characterSet = SmsCharacterSetTables.DefaultCharacterSet;
                Dictionary<byte, char> extensionCharacterSet = SmsCharacterSetTables.DefaultExtensionSet;

                if (userDataHeader != null)
                {
                    byte[] additionalLanguageSetting = GetUdhTlvValue(userDataHeader, 0x25);
                    if (additionalLanguageSetting != null && additionalLanguageSetting.Length == 1)
                    {
                        characterSet = SmsCharacterSetTables.GetCharacterSet(additionalLanguageSetting[0]);
                    }
                    additionalLanguageSetting = GetUdhTlvValue(userDataHeader, 0x24);
                    if (additionalLanguageSetting != null && additionalLanguageSetting.Length == 1)
                    {
                        extensionCharacterSet = SmsCharacterSetTables.GetExtensionSet(additionalLanguageSetting[0]);
                    }
                }

                // Every 7 octets carry 8 septets. Septet k takes the bits left over from octet k−1
                // as its low bits and the low bits of octet k shifted up. Octets E8 32 give 0xE8 &
                // 0x7F = 0x68 and 1 | (0x32 & 0x3F) << 1 = 0x65. The position checks stop at
                // messageLength, so fill bits after the last septet are not read as a character.
                unpackedData = new byte[messageLength];
                byte orHelper;
                for (i = 0; i < data.Length; i = i + 7)
                {
                    unpackedData[unpackedDataPos++] = Convert.ToByte(data[i] & 0x7f);
                    if (i + 1 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte(((data[i] & 0x80) >> 7));
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 1] & 0x3f) << 1));
                    }
                    if (i + 2 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte((data[i + 1] & 0xc0) >> 6);
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 2] & 0x1f) << 2));
                    }
                    if (i + 3 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte((data[i + 2] & 0xe0) >> 5);
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 3] & 0x0f) << 3));
                    }
                    if (i + 4 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte((data[i + 3] & 0xf0) >> 4);
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 4] & 0x07) << 4));
                    }
                    if (i + 5 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte((data[i + 4] & 0xf8) >> 3);
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 5] & 0x03) << 5));
                    }
                    if (i + 6 < data.Length && unpackedDataPos < messageLength)
                    {
                        orHelper = Convert.ToByte((data[i + 5] & 0xfc) >> 2);
                        unpackedData[unpackedDataPos++] = Convert.ToByte(orHelper | ((data[i + 6] & 0x01) << 6));
                    }
                    // The eighth septet of a group is the top seven bits of the seventh octet
                    // alone.
                    if (i + 6 < data.Length && unpackedDataPos < messageLength)
                    {
                        unpackedData[unpackedDataPos++] = Convert.ToByte((data[i + 6] & 0xfe) >> 1);
                    }

                }
                // Header octets cover header-length × 8 / 7 septets, rounded up to include the
                // fill bits. A 6-octet header spans 48 bits, so 7 septets are skipped.
                if (userDataHeader != null && userDataHeader.Length > 0)
                {
                    // Don't output the User Data Header
                    ignoreMessageChars = userDataHeader.Length * 8 / 7;
                    if ((userDataHeader.Length * 8) % 7 > 0) { ignoreMessageChars++; }
                }

                // An escape septet produces no output and makes the next septet be looked up in
                // the extension table. Codes missing from the chosen table become '?', and an
                // escape as the last septet is dropped.
                for (i = ignoreMessageChars; i < messageLength; i++)
                {
                    if (unpackedData[i] != 0x1b)
                    {
                        if (isEscapedChar)
                        {
                            if (extensionCharacterSet.ContainsKey(unpackedData[i]))
                            {
                                message += extensionCharacterSet[unpackedData[i]];
                            }
                            else
                            {
                                message += "?";
                            }
                            isEscapedChar = false;
                        }
                        else
                        {
                            if (characterSet.ContainsKey(unpackedData[i]))
                            {
                                message += characterSet[unpackedData[i]];
                            }
                            else
                            {
                                message += "?";
                            }
                        }
                    }
                    else
                    {
                        isEscapedChar = true;
                    }
                }
            }
            else if (dataCodingScheme == PduDataCoding.Unicode2)
            {
                // Header bytes never reach this branch, because the decoders pass SM rather than
                // TPUD for Unicode2.
                message = Encoding.BigEndianUnicode.GetString(data);
            }
            else
            {
                // Any other coding returns the octets as upper-case hex.
                for (i = 0; i < data.Length; i++)
                {
                    message += data[i].ToString("X2");
                }
            }

            return message;
        }

        /// <summary>
        /// Walks the header elements after the length octet at index 0. Each element is tag,
        /// length, value, so the step is length + 2; for 05 00 03 2A 02 01 and tag 0 the result is
        /// 2A 02 01. Returns a copy of the first match. Returns null when the tag is absent or a
        /// length runs past the array, because that index error is caught.
        /// </summary>
        private static byte[] GetUdhTlvValue(byte[] udh, byte tag)
        {
            byte[] tempvalue = null;

            try
            {
                //IEI length,  IEIa, IEIDLa, IEDa are the tag, tag length and tag value
                for (int i = 1; i < udh.Length; i = i + udh[i + 1] + 2)
                {
                    if (udh[i] == tag)
                    {
                        tempvalue = new byte[udh[i + 1]];
                        Array.Copy(udh, i + 2, tempvalue, 0, udh[i + 1]);
                        break;
                    }
                }
            }
            catch
            {
                tempvalue = null;
            }

            return tempvalue;
        }

        /// <summary>
        /// Decode a USSD response string
        /// </summary>
        /// <param name = "ussdString" > USSD String</param>
        /// <param name = "dataCoding" > USSD data coding scheme</param>
        /// <returns > decoded USSD String</returns>
        public static string DecodeUssdString(string ussdString, string dataCoding)
        {
            PduDataCoding smsDataCoding = SmsPdu.PduDataCoding.Default;
            byte[] ussdStringBytes;
            string decodedString = ussdString;

            try
            {
                // dataCoding is read as a decimal number. For example "72" is 0x48, which reaches
                // the bits 2–3 fallback and gives Unicode2. A value that does not parse keeps
                // Default, and then the string is returned unchanged.
                smsDataCoding = DecodeDataCodingScheme(Convert.ToByte(dataCoding.Trim()));
            }
            catch
            {
            }

            // UCS2 text arrives as hex. It is converted to bytes, read as big-endian UTF-16 and
            // cut at the first NUL character.
            if (smsDataCoding == SmsPdu.PduDataCoding.Unicode2)
            {
                ussdStringBytes = StringToByteArray(ussdString);
                decodedString = Encoding.BigEndianUnicode.GetString(ussdStringBytes);
                if (decodedString.Contains("\0"))
                {
                    decodedString = decodedString.Substring(0, decodedString.IndexOf('\0'));
                }
            }

            return decodedString;
        }

        /// <summary>
        /// Two hex digits per byte. An odd-length string throws when the last lone character is
        /// read, and a non-hex pair throws a FormatException.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Produces the length octet, the type octet and swapped-nibble digits. Only one leading
        /// '+', '#' or '*' is removed, and the type comes from pduAddressType, not from that
        /// prefix. A remainder that is empty or not all digits throws.
        /// </summary>
        static byte[] EncodePduAddress(string pduAddress,
                                             AddressType pduAddressType,
                                             AddressPlan pduAddressPlan,
                                             bool isSmsc)
        {

            int i;
            int pduStringLen;
            byte[] pdu = new byte[0];
            byte typeBits = 0x10;
            byte planBits = 1;

            Regex regEx = new Regex(@"^([0-9]*)");

            if (pduAddress.StartsWith("+") || pduAddress.StartsWith("#") || pduAddress.StartsWith("*"))
            {
                pduAddress = pduAddress.Substring(1);
            }

            // Only numeric addresses can be encoded
            if (pduAddress.Length <= 0 || !Regex.IsMatch(pduAddress, @"(^([0-9]*))$"))
            {
                throw new Exception("Invalid sms number: " + pduAddress + ".");
            }

            // Octets are length + type + digits/2 rounded up. An SMSC address counts its octets
            // after the length octet; other addresses count digits. For example "12345" as
            // International/Telephone gives 05 91 21 43 F5, or 04 as the first octet when isSmsc.
            pduStringLen = 2 + (pduAddress.Length / 2) + (pduAddress.Length % 2);
            pdu = new byte[pduStringLen];
            if (isSmsc)
            {
                pdu[0] = Convert.ToByte(pduStringLen - 1);
            }
            else
            {
                pdu[0] = Convert.ToByte(pduAddress.Length);
            }

            if (pduAddressType == AddressType.Unknown) typeBits = 0x00;
            if (pduAddressType == AddressType.International) typeBits = 0x10;
            if (pduAddressType == AddressType.National) typeBits = 0x20;
            if (pduAddressType == AddressType.NetworkSpecific) typeBits = 0x30;
            if (pduAddressType == AddressType.SubscriberNumber) typeBits = 0x40;
            if (pduAddressType == AddressType.Alphanumeric) typeBits = 0x50;
            if (pduAddressType == AddressType.Abbreviated) typeBits = 0x60;

            if (pduAddressPlan == AddressPlan.Unknown) planBits = 0x00;
            if (pduAddressPlan == AddressPlan.Telephone) planBits = 0x01;
            if (pduAddressPlan == AddressPlan.Data) planBits = 0x03;
            if (pduAddressPlan == AddressPlan.Telex) planBits = 0x04;
            if (pduAddressPlan == AddressPlan.National) planBits = 0x08;
            if (pduAddressPlan == AddressPlan.Private) planBits = 0x09;
            if (pduAddressPlan == AddressPlan.Ermes) planBits = 0x0a;
            // Bit 7 is always set, so International with Telephone gives 0x80 + 0x10 + 0x01 =
            // 0x91. Enum values that match no line keep the initial 0x10 and 1.
            pdu[1] = Convert.ToByte(0x80 + typeBits + planBits);

            i = 0;
            // Each octet takes digit i in the low nibble and digit i+1 in the high nibble. The
            // last octet of an odd-length number pads its high nibble with F.
            for (int k = 2; k < pdu.Length; k++)
            {
                if (i != pduAddress.Length - 1)
                {
                    pdu[k] = Convert.ToByte(((pduAddress[i + 1] - 48) << 4) | (pduAddress[i] - 48));
                }
                else
                {
                    pdu[k] = Convert.ToByte(0xf0 | (pduAddress[i] - 48));
                }
                i = i + 2;
            }
            return pdu;

        }


        /// <summary>
        /// The result starts at the first octet and contains no SMSC length octet. Fields follow in
        /// this order: first octet, message reference, destination, protocol identifier, coding,
        /// optional validity, user data length, user data.
        /// </summary>
        private static string EncodeSmsSubmitPdu(SmsSubmit smsSubmitInfo)
        {

            string returnString = "";
            Pdu pdu = new Pdu();
            pdu.smsSubmit = smsSubmitInfo;

            pdu.TPMTI = SMS_SUBMIT;
            pdu.TPRD = 0x00;

            byte[] pduData;
            int length, pos;

            // Validity Period
            ValidityFormat validityFormat = smsSubmitInfo.validityFormat;

            // Relative writes format bits 0x10 and one validity octet from relativeValidity. Every
            // other format clears the bits and leaves the field out, which makes the PDU one octet
            // shorter.
            if (validityFormat == ValidityFormat.Relative)
            {
                pdu.TPVPF = 0x10; // Relative format
                pdu.TPVP = new byte[] { smsSubmitInfo.relativeValidity };
            }
            else
            {
                pdu.TPVPF = 0x00;
            }


            // Status Report Control
            pdu.TPSRR = (smsSubmitInfo.statusReportRequest) ? (byte)0x20 : (byte)0x00;

            // The header indicator starts clear and is set to 0x40 below only when a header is
            // actually attached.
            pdu.TPUDHI = 0;

            pdu.TPRP = 0x00;

            pdu.TPMR = smsSubmitInfo.messageReference;

            pdu.TPDA = EncodePduAddress(smsSubmitInfo.destinationAddress, smsSubmitInfo.destinationAddressType, smsSubmitInfo.destinationAddressPlan, false);

            // Only the first two characters are read, as hex, so "4100" gives 0x41. Null or
            // shorter values leave the identifier at 0.
            if (smsSubmitInfo.manualProtocolIdentifier != null && smsSubmitInfo.manualProtocolIdentifier.Length >= 2)
            {
                pdu.TPPID = Convert.ToByte(smsSubmitInfo.manualProtocolIdentifier.Substring(0, 2), 16);
            }
            else
            {
                pdu.TPPID = 0x00;
            }

            // The coding octet uses the general group: 0x00 packed text, 0x04 octets, 0x08 UCS2.
            // Flash adds 0x10, so flash Unicode gives 0x18, which DecodeDataCodingScheme reads
            // back as Unicode2 with flash set.
            switch (smsSubmitInfo.dataCodingScheme)
            {
                case PduDataCoding.Data:
                    pdu.TPDCS = (byte)0x04;
                    break;
                case PduDataCoding.Unicode2:
                    pdu.TPDCS = (byte)0x08;
                    break;
                default:
                    pdu.TPDCS = (byte)0x00;
                    break;
            }

            if (smsSubmitInfo.flash)
            {
                pdu.TPDCS |= 0x10;
            }

            // Binary messages take the header as given in dataHeader and join it with data, with a
            // limit of 140 octets in total. Text messages get a concatenation header only when
            // more than one part is requested.
            if (smsSubmitInfo.dataCodingScheme == PduDataCoding.Data)
            {
                if (smsSubmitInfo.dataHeader != null)
                {
                    pdu.TPUDH = new byte[smsSubmitInfo.dataHeader.Length];
                    smsSubmitInfo.dataHeader.CopyTo(pdu.TPUDH, 0);
                    pdu.TPUDHI = 0x40;
                }
                pdu.TPUD = EncodePduUserData(pdu.TPUDH, pdu.smsSubmit.data);
            }
            else
            {
                /* User Data Header */
                if (smsSubmitInfo.maxMessageParts > 1)
                {
                    pdu.TPUDH = GetMultiPartUserDataHeader(smsSubmitInfo.concatenatedMessageReference, smsSubmitInfo.messagePart, smsSubmitInfo.maxMessageParts, smsSubmitInfo.use16BitConcatenationId);
                    pdu.TPUDHI = 0x40;
                }
                pdu.TPUD = EncodePduUserData(pdu.TPUDH, pdu.smsSubmit.shortMessage, pdu.smsSubmit.dataCodingScheme);
            }

            // Applied after the user data is built. A manual coding byte changes only the octet
            // written, not how the payload was encoded.
            if (smsSubmitInfo.manualDataCoding != null && smsSubmitInfo.manualDataCoding.Length >= 2)
            {
                pdu.TPDCS = Convert.ToByte(smsSubmitInfo.manualDataCoding.Substring(0, 2), 16);
            }

            // For packed text the length counts septets: characters plus the header's septets, so
            // a 6-octet header and 153 characters give 7 + 153 = 160. Convert.ToByte throws for
            // more than 255 characters. Other codings count the octets of header plus payload
            // unless a manual length is given.
            if (smsSubmitInfo.dataCodingScheme == PduDataCoding.Default)
            {
                pdu.TPUDL = Convert.ToByte(smsSubmitInfo.shortMessage.Length);

                if (pdu.TPUDH != null)
                {
                    int ignoreMessageChars = 8 * pdu.TPUDH.Length / 7;
                    if ((8 * pdu.TPUDH.Length % 7) > 0) { ignoreMessageChars++; }
                    pdu.TPUDL += (byte)ignoreMessageChars;
                }
            }
            else
            {
                if (smsSubmitInfo.manualDataLength != null && smsSubmitInfo.manualDataLength.Length >= 2)
                {
                    pdu.TPUDL = Convert.ToByte(smsSubmitInfo.manualDataLength.Substring(0, 2), 16);
                }
                else
                {
                    pdu.TPUDL = (byte)pdu.TPUD.Length;
                }
            }

            // Five single octets plus the variable fields. This must match the writes below
            // exactly, since pos walks the array to its last index.
            length = 1 + //First octet
                     1 + //TP-MR
                     1 + //TP-PID
                     1 + //TP-DCS
                     1 + //TP-UDL
                     pdu.TPDA.Length +
                     pdu.TPUD.Length;
            if (pdu.TPVP != null) length = length + pdu.TPVP.Length;

            pduData = new byte[length];

            pos = 0;
            // For example, relative validity, a status report request and a header give 0x01 |
            // 0x10 | 0x20 | 0x40 = 0x71. TPRD and TPRP are always 0 here.
            pduData[pos++] = (byte)(pdu.TPMTI | pdu.TPRD | pdu.TPVPF | pdu.TPSRR | pdu.TPUDHI | pdu.TPRP);
            pduData[pos++] = pdu.TPMR;
            for (int i = 0; i < pdu.TPDA.Length; i++)
            {
                pduData[pos++] = pdu.TPDA[i];
            }
            pduData[pos++] = pdu.TPPID;
            pduData[pos++] = pdu.TPDCS;
            if (pdu.TPVP != null)
            {
                for (int i = 0; i < pdu.TPVP.Length; i++)
                {
                    pduData[pos++] = pdu.TPVP[i];
                }
            }
            pduData[pos++] = pdu.TPUDL;
            for (int i = 0; i < pdu.TPUD.Length; i++)
            {
                pduData[pos++] = pdu.TPUD[i];
            }


            for (int i = 0; i < pduData.Length; i++)
            {
                returnString = returnString + pduData[i].ToString("X2");
            }
            return returnString;
        }

        /// <summary>
        /// Splits message into UCS2 submit PDUs. The part sizes follow from 140 user data octets: a
        /// single part holds 70 characters. A concatenated part loses 6 header octets (134 / 2 =
        /// 67), or 7 with a two-byte reference (133 / 2, truncated to 66). message is written back
        /// with CRLF turned into LF.
        /// </summary>
        public static string[] EncodeUnicodeSmsSubmitPduList(ref string message, string destinationAddress, int maxShortCodeLength, AddressType defaultAddressType, string validityPeriod, ref byte messageReference, ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, bool use16BitConcatenationId)
        {
            SmsSubmit pduInfo;
            int pduCount;
            int messageLength;
            string message2 = "";
            string[] returnValues = new string[0];
            int i;
            int messageLenInCharacters = use16BitConcatenationId ? 66 : 67;
            int multipartcounter = 0;
            int concatMax = use16BitConcatenationId ? 65535 : 255;

            message = message.Replace("\r\n", "\n");

            // < 71 Characters = Normal message = 1 PDU			
            if (message.Length <= 70)
            {
                pduCount = 1;
            }
            else
            {
                // For example, 150 characters at 67 per part: 150 / 67 = 2 remainder 16, so 3
                // parts. A positive maxMessageParts below that caps the count, and text past the
                // last part is not sent.
                pduCount = message.Length / messageLenInCharacters;

                if (message.Length % messageLenInCharacters > 0)
                {
                    pduCount++;
                }
                if (maxMessageParts > 0 && maxMessageParts < pduCount)
                {
                    pduCount = maxMessageParts;
                }
            }

            // MultiPart handling
            messageLength = (pduCount == 1) ? 70 : messageLenInCharacters;

            returnValues = new string[pduCount];

            if (pduCount > 1)
            {
                multipartcounter = 0;
                // Every part of this message shares one concatenation reference: the caller's
                // value plus one, wrapping to 0 past 255 or 65535. Single-part messages leave
                // concatReference unchanged.
                concatReference = GetNextMultipartConcatenationId(concatReference, multipartcounter, concatMax);
            }

            for (i = 0; i < pduCount; i++)
            {
                pduInfo = new SmsSubmit();

                pduInfo.relativeValidity = EncodeRelativeValidity(validityPeriod);
                pduInfo.statusReportRequest = statusReportRequest;

                pduInfo.destinationAddress = destinationAddress;
                // The prefix picks the type: '+' International, '#' National, '*' Unknown.
                // Otherwise an address no longer than maxShortCodeLength, such as "1234" with a
                // limit of 5, is sent as NetworkSpecific with plan Unknown; longer ones use
                // defaultAddressType. EncodePduAddress strips the prefix later.
                if (destinationAddress.StartsWith("+"))
                {
                    pduInfo.destinationAddressType = AddressType.International;
                }
                else if (destinationAddress.StartsWith("#"))
                {
                    pduInfo.destinationAddressType = AddressType.National;
                }
                else if (destinationAddress.StartsWith("*"))
                {
                    pduInfo.destinationAddressType = AddressType.Unknown;
                }
                else if (destinationAddress.Length <= maxShortCodeLength)
                {
                    pduInfo.destinationAddressPlan = AddressPlan.Unknown;
                    pduInfo.destinationAddressType = AddressType.NetworkSpecific;
                }
                else
                {
                    pduInfo.destinationAddressType = defaultAddressType;
                }

                pduInfo.dataCodingScheme = PduDataCoding.Unicode2;
				
                // Each PDU gets the next reference, wrapping from 255 to 0, so the first PDU uses
                // the caller's value plus one. The last value used is left in messageReference.
                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0;
                }

                pduInfo.messageReference = messageReference;
                // Part i starts at i × messageLength and is cut to messageLength characters. The
                // last part takes whatever remains.
                pduInfo.shortMessage = message.Substring(i * messageLength);
                if (pduInfo.shortMessage.Length > messageLength)
                {
                    pduInfo.shortMessage = pduInfo.shortMessage.Remove(messageLength);
                }

                message2 += pduInfo.shortMessage;
                // Parts share the total and the reference but each gets its own 1-based number.
                // GetMultiPartUserDataHeader writes these into the header when pduCount is above
                // 1.
                pduInfo.messagePart = (byte)(i + 1);
                pduInfo.maxMessageParts = (byte)pduCount;
                pduInfo.concatenatedMessageReference = concatReference;
                pduInfo.flash = flash;
                pduInfo.use16BitConcatenationId = use16BitConcatenationId;

                returnValues[i] = EncodeSmsSubmitPdu(pduInfo);

            }

            return returnValues;
        }

        /// <summary>
        /// Same flow as the Unicode variant for 7-bit text, with 160 characters for a single part.
        /// A concatenated part holds 153, because 140 octets hold 160 septets and a 6-octet header
        /// takes 7 of them; a 7-octet header takes 8, leaving 152. Escape-table characters become
        /// two characters before splitting, so all counts are in septets.
        /// </summary>
        public static string[] EncodeTextSmsSubmitPduList(ref string message, string destinationAddress, int maxShortCodeLength, AddressType defaultAddressType, string validityPeriod, ref byte messageReference, ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, bool use16BitConcatenationId)
        {
            SmsSubmit pduInfo;
            int pduCount;
            int originalMessageLength = message.Length;
            int messageLength;
            string[] returnValues = new string[0];
            string message2 = "";
            string message3 = "";
            int partStart = 0;
            string useGsmEscapeCharSet = gsmEscapeCharSet.Replace(" ", "");
            int i;

            int messageLenInCharacters = use16BitConcatenationId ? 152 : 153;
            int multipartcounter = 0;
            int concatMax = use16BitConcatenationId ? 65535 : 255;

            message = message.Replace("\r\n", "\n");

            // 7-bit conversion
            for (i = 0; i < message.Length; i++)
            {
                // Default-table characters are kept. Escape-table characters become ESC plus the
                // default-table character at the same index, so '{' becomes ESC '('. Anything else
                // becomes '?'. The default table is checked first.
                if (gsmDefaultCharSet.IndexOf(message[i]) != -1)
                {
                    message2 = message2 + message[i];
                }
                else if (useGsmEscapeCharSet.IndexOf(message[i]) != -1)
                {
                    message2 = message2 + '\x1b' + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(message[i])];
                }
                else
                {
                    message2 = message2 + '?';
                }
            }

            // < 161 Characters = Normal message = 1 PDU			
            if (message2.Length <= 160)
            {
                pduCount = 1;
            }
            else
            {
                // Parts are counted with the same GetTextPartLength steps used to cut them, so an
                // escape pair never straddles two parts. The count can therefore exceed length /
                // 153 rounded up.
                pduCount = 0;
                for (int p = 0; p < message2.Length; pduCount++)
                {
                    p += GetTextPartLength(message2, p, messageLenInCharacters);
                }

                if (maxMessageParts > 0 && maxMessageParts < pduCount)
                {
                    pduCount = maxMessageParts;
                }
            }

            // MultiPart handling
            messageLength = (pduCount == 1) ? 160 : messageLenInCharacters;

            returnValues = new string[pduCount];

            if (pduCount > 1)
            {
                concatReference = GetNextMultipartConcatenationId(concatReference, multipartcounter, concatMax);
            }

            for (i = 0; i < pduCount; i++)
            {
                pduInfo = new SmsSubmit();

                pduInfo.relativeValidity = EncodeRelativeValidity(validityPeriod);
                pduInfo.statusReportRequest = statusReportRequest;

                pduInfo.destinationAddress = destinationAddress;
                if (destinationAddress.StartsWith("+"))
                {
                    pduInfo.destinationAddressType = AddressType.International;
                }
                else if (destinationAddress.StartsWith("#"))
                {
                    pduInfo.destinationAddressType = AddressType.National;
                }
                else if (destinationAddress.StartsWith("*"))
                {
                    pduInfo.destinationAddressType = AddressType.Unknown;
                }
                else if (destinationAddress.Length <= maxShortCodeLength)
                {
                    pduInfo.destinationAddressPlan = AddressPlan.Unknown;
                    pduInfo.destinationAddressType = AddressType.NetworkSpecific;
                }
                else
                {
                    pduInfo.destinationAddressType = defaultAddressType;
                }

                pduInfo.dataCodingScheme = PduDataCoding.Default;

                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0;
                }

                pduInfo.messageReference = messageReference;
                // Cuts from partStart with the same escape-aware length used for counting, then
                // moves partStart past what was taken.
                pduInfo.shortMessage = message2.Substring(partStart, GetTextPartLength(message2, partStart, messageLength));
                partStart += pduInfo.shortMessage.Length;
                if (pduInfo.shortMessage.Length > messageLength)
                {
                    pduInfo.shortMessage = pduInfo.shortMessage.Remove(messageLength);
                }

                message3 += pduInfo.shortMessage;

                pduInfo.messagePart = (byte)(i + 1);
                pduInfo.maxMessageParts = (byte)pduCount;
                pduInfo.concatenatedMessageReference = concatReference;
                pduInfo.flash = flash;
                pduInfo.use16BitConcatenationId = use16BitConcatenationId;

                returnValues[i] = EncodeSmsSubmitPdu(pduInfo);

            }

            return returnValues;
        }

        /// <summary>
        /// Builds one binary submit PDU from hex strings. data and dataHeader must be even-length
        /// hex, and empty is allowed. dataCoding, userDataLength and protocolIdentifier, when not
        /// empty, must be exactly two hex characters and override the computed bytes. The coding is
        /// always Data, so without overrides the coding octet is 0x04 and the length is the octet
        /// count of header plus data.
        /// </summary>
        public static string EncodeDataSmsSubmitPdu(string data, string dataHeader, string dataCoding, string userDataLength, string protocolIdentifier, string destinationAddress, int maxShortCodeLength, AddressType defaultAddressType, string validityPeriod, ref byte messageReference, bool statusReportRequest, bool smppMode)
        {
            string pdu = "";
            SmsSubmit pduInfo;
            int i;

            string message = "";
            string message2 = "";

            byte[] dataHeaderArray = null;
            int ignoreMessageChars = 0;
            char temp;
            string useGsmEscapeCharSet = gsmEscapeCharSet.Replace(" ", "");

            if (!IsValidHexEncodedString(data))
            {
                throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Data field.", data));
            }

            if (!IsValidHexEncodedString(dataHeader))
            {
                throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Data Header.", dataHeader));
            }

            pduInfo = new SmsSubmit();

            pduInfo.relativeValidity = EncodeRelativeValidity(validityPeriod);
            pduInfo.statusReportRequest = statusReportRequest;

            pduInfo.destinationAddress = destinationAddress;
            if (destinationAddress.StartsWith("+"))
            {
                pduInfo.destinationAddressType = AddressType.International;
            }
            else if (destinationAddress.StartsWith("#"))
            {
                pduInfo.destinationAddressType = AddressType.National;
            }
            else if (destinationAddress.StartsWith("*"))
            {
                pduInfo.destinationAddressType = AddressType.Unknown;
            }
            else if (destinationAddress.Length <= maxShortCodeLength)
            {
                pduInfo.destinationAddressPlan = AddressPlan.Unknown;
                pduInfo.destinationAddressType = AddressType.NetworkSpecific;
            }
            else
            {
                pduInfo.destinationAddressType = defaultAddressType;
            }
            if (dataCoding != null && dataCoding != "")
            {
                if (!IsValidHexEncodedString(dataCoding))
                {
                    throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Data Coding Scheme.", dataCoding));
                }
                else
                {
                    if (dataCoding.Length != 2)
                    {
                        throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Data Coding Scheme.", dataCoding));
                    }
                    else
                    {
                        pduInfo.manualDataCoding = dataCoding;
                        // With smppMode and coding "00", each data byte is taken as a character
                        // code, with 0x80 as '€'. Escape-table characters get an ESC prefix, and
                        // the result is repacked into 7-bit septets.
                        if (smppMode && data != null && dataCoding == "00")
                        {
                            // 7-bit conversion
                            int length = data.Length / 2;

                            for (i = 0; i < length; i++)
                            {
                                temp = Convert.ToChar(Convert.ToByte(data.Substring(2 * i, 2), 16));
                                if (temp == Convert.ToChar(0x80)) temp = '€';
                                if (useGsmEscapeCharSet.IndexOf(temp) != -1)
                                {
                                    message2 = message2 + '\x1b' + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(temp)];
                                }
                                else
                                {
                                    message2 = message2 + temp;
                                }
                            }

                            if (dataHeader != null && dataHeader != "")
                            {
                                length = dataHeader.Length / 2;
                                dataHeaderArray = new byte[length];
                                for (i = 0; i < length; i++)
                                {
                                    dataHeaderArray[i] = Convert.ToByte(dataHeader.Substring(2 * i, 2), 16);
                                }
                                ignoreMessageChars = 8 * dataHeaderArray.Length / 7;
                                if ((8 * dataHeaderArray.Length % 7) > 0) { ignoreMessageChars++; }
                            }

                            // The header is passed so that EncodePduUserData reserves its septets
                            // and copies it into the front of the packed octets. Removing
                            // dataHeader.Length hex characters then drops exactly the header
                            // octets, leaving packed text that starts after the header septets.
                            // EncodeSmsSubmitPdu later puts the header back in front of it.
                            data = EncodeByteArrayToHexString(EncodePduUserData(dataHeaderArray, message2, PduDataCoding.Default));
                            if (dataHeader != null)
                            {
                                data = data.Substring(dataHeader.Length);
                            }

                            // The length counts septets, text plus header: 10 characters behind a
                            // 6-octet header give 10 + 7 = 17, written as "11".
                            userDataLength = SmsPdu.EncodeByteToHexString((byte)((message2.Length + ignoreMessageChars)));
                        }
                    }
                }
            }

            if (userDataLength != null && userDataLength != "")
            {
                if (!IsValidHexEncodedString(userDataLength))
                {
                    throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU User Data Length.", userDataLength));
                }
                else
                {
                    if (userDataLength.Length != 2)
                    {
                        throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU User Data Length.", userDataLength));
                    }
                    else
                    {
                        pduInfo.manualDataLength = userDataLength;
                    }
                }
            }

            if (protocolIdentifier != null && protocolIdentifier != "")
            {
                if (!IsValidHexEncodedString(protocolIdentifier))
                {
                    throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Protocol Identifier.", protocolIdentifier));
                }
                else
                {
                    if (protocolIdentifier.Length != 2)
                    {
                        throw new Exception(string.Format("\"{0}\" is not a valid SMS PDU Protocol Identifier.", protocolIdentifier));
                    }
                    else
                    {
                        pduInfo.manualProtocolIdentifier = protocolIdentifier;
                    }
                }
            }

            pduInfo.dataCodingScheme = PduDataCoding.Data;

            if (messageReference < 0xff)
            {
                messageReference++;
            }
            else
            {
                messageReference = 0;
            }

            pduInfo.messageReference = messageReference;

            // Header and data are parsed into bytes only when non-empty. EncodeSmsSubmitPdu then
            // joins them and throws if the sum exceeds 140 octets.
            if (dataHeader != "")
            {
                int length = dataHeader.Length / 2;
                pduInfo.dataHeader = new byte[length];

                for (i = 0; i < length; i++)
                {
                    pduInfo.dataHeader[i] = Convert.ToByte(dataHeader.Substring(2 * i, 2), 16);
                }
            }

            if (data != "")
            {
                int length = data.Length / 2;
                pduInfo.data = new byte[length];

                for (i = 0; i < length; i++)
                {
                    pduInfo.data[i] = Convert.ToByte(data.Substring(2 * i, 2), 16);
                }
            }

            pdu = EncodeSmsSubmitPdu(pduInfo);

            return pdu;
        }

        /// <summary>
        /// Returns a complete header including its length octet. The 8-bit form is 05 00 03 ref
        /// total part, and the 16-bit form is 06 08 04 refHigh refLow total part. Reference 300 is
        /// written as 01 2C in the 16-bit form but as 2C in the 8-bit form.
        /// </summary>
        static byte[] GetMultiPartUserDataHeader(int concatenatedMessageReference, byte messagePart, byte maxMessageParts, bool use16BitConcatenationId)
        {
            byte[] ret;

            if (use16BitConcatenationId)
            {
                ret = new byte[7];

                ret[0] = 0x06;
                ret[1] = 0x08;
                ret[2] = 0x04;
                ret[3] = (byte)(concatenatedMessageReference / 256 & 255);
                ret[4] = (byte)(concatenatedMessageReference & 255);
                ret[5] = maxMessageParts;
                ret[6] = messagePart;
            }
            else
            {
                ret = new byte[6];

                ret[0] = 0x05;
                ret[1] = 0x00;
                ret[2] = 0x03;
                ret[3] = (byte)(concatenatedMessageReference & 255);
                ret[4] = maxMessageParts;
                ret[5] = messagePart;
            }

            return ret;

        }

        /// <summary>
        /// With maxLength 153, start 0 and an ESC at index 152 of a longer text, the part ends at
        /// 152 and the ESC opens the next part. A part that reaches the end of the text, or that is
        /// one character long, is not shortened.
        /// </summary>
        internal static int GetTextPartLength(string text, int start, int maxLength)
        {
            // An escape septet is kept in the same part as the character it prefixes.
            int len = Math.Min(maxLength, text.Length - start);
            if (start + len < text.Length && len > 1 && text[start + len - 1] == '\x1b')
            {
                len--;
            }
            return len;
        }

        /// <summary>
        /// Steps the counter and wraps it: 255 with minimum 0 and maximum 255 becomes 256, which
        /// wraps to 0.
        /// </summary>
        static int GetNextMultipartConcatenationId(int lastConcatenationId, int minimumConcatenationId, int maximumConcatenationId)
        {
            int returnValue = lastConcatenationId;

            returnValue++;

            if (returnValue < minimumConcatenationId) returnValue = minimumConcatenationId;
            if (returnValue > maximumConcatenationId) returnValue = minimumConcatenationId;

            return returnValue;

        }

        /// <summary>
        /// For Default coding, returns the packed user data with the header in front. For Unicode2,
        /// returns the header followed by big-endian UTF-16. For any other coding, returns an empty
        /// array.
        /// </summary>
        static byte[] EncodePduUserData(byte[] userDataHeader, string message, PduDataCoding dataCoding)
        {
            byte[] returnarray = new byte[0];
            byte[] unpackedData = new byte[0];

            if (dataCoding == PduDataCoding.Default)
            {

                if (userDataHeader != null)
                {
                    // Reserve room for the User Data Header
                    int ignoreMessageChars = 8 * userDataHeader.Length / 7;
                    if ((8 * userDataHeader.Length % 7) > 0) { ignoreMessageChars++; }
                    // The header is reserved as '@' characters, code 0, one per header septet.
                    // Because those septets are all zero bits, copying the header octets over the
                    // front afterwards leaves the fill bits zero.
                    message = new String('@', ignoreMessageChars) + message;
                }

                if (message != null)
                {
                    unpackedData = new byte[message.Length];
                    for (int i = 0; i < message.Length; i++)
                    {
                        // Codes come from positions in gsmDefaultCharSet, so an ESC already in the
                        // text (index 27) encodes as 0x1B, and '?' sits at 0x3F.
                        if (gsmDefaultCharSet.IndexOf(message[i]) >= 0)
                        {
                            unpackedData[i] = Convert.ToByte(gsmDefaultCharSet.IndexOf(message[i]));
                        }
                        else
                        {
                            unpackedData[i] = 0x3f; //Unknown char
                        }
                    }

                    // Every 8 septets pack into 7 octets, and a partial group takes one octet per
                    // septet: 5 septets give 5 octets, 8 give 7, 160 give 140.
                    returnarray = new byte[((unpackedData.Length / 8) * 7) + (unpackedData.Length % 8)];
                    int returnarrayPos = 0;
                    for (int i = 0; i < unpackedData.Length; i = i + 8)
                    {
                        // Each later septet in a group puts its low bits into the top of the
                        // previous octet and its remaining bits into the next one. Septets 0x68
                        // 0x65 give E8 32, which DecodeUserData unpacks back to the same two
                        // codes.
                        returnarray[returnarrayPos] = Convert.ToByte((unpackedData[i] & 0x7f));
                        if (i + 1 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos] = Convert.ToByte(returnarray[returnarrayPos] | ((unpackedData[i + 1] << 7) & 0x80));
                            returnarray[returnarrayPos + 1] = Convert.ToByte(((unpackedData[i + 1] & 0x7e) >> 1));
                        }
                        if (i + 2 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 1] = Convert.ToByte(returnarray[returnarrayPos + 1] | ((unpackedData[i + 2] << 6) & 0xc0));
                            returnarray[returnarrayPos + 2] = Convert.ToByte(((unpackedData[i + 2] & 0x7c) >> 2));
                        }
                        if (i + 3 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 2] = Convert.ToByte(returnarray[returnarrayPos + 2] | ((unpackedData[i + 3] << 5) & 0xe0));
                            returnarray[returnarrayPos + 3] = Convert.ToByte(((unpackedData[i + 3] & 0x78) >> 3));
                        }
                        if (i + 4 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 3] = Convert.ToByte(returnarray[returnarrayPos + 3] | ((unpackedData[i + 4] << 4) & 0xf0));
                            returnarray[returnarrayPos + 4] = Convert.ToByte(((unpackedData[i + 4] & 0x70) >> 4));
                        }
                        if (i + 5 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 4] = Convert.ToByte(returnarray[returnarrayPos + 4] | ((unpackedData[i + 5] << 3) & 0xf8));
                            returnarray[returnarrayPos + 5] = Convert.ToByte(((unpackedData[i + 5] & 0x60) >> 5));
                        }
                        if (i + 6 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 5] = Convert.ToByte(returnarray[returnarrayPos + 5] | ((unpackedData[i + 6] << 2) & 0xfc));
                            returnarray[returnarrayPos + 6] = Convert.ToByte(((unpackedData[i + 6] & 0x40) >> 6));
                        }
                        if (i + 7 < unpackedData.Length)
                        {
                            returnarray[returnarrayPos + 6] = Convert.ToByte(returnarray[returnarrayPos + 6] | ((unpackedData[i + 7] << 1) & 0xfe));
                        }
                        returnarrayPos = returnarrayPos + 7;
                    }
                }
                // Overwrites the leading zero octets reserved above. The reserved septets always
                // span at least as many bits as the header octets.
                if (userDataHeader != null)
                {
                    userDataHeader.CopyTo(returnarray, 0);
                }
            }
            else if (dataCoding == PduDataCoding.Unicode2)
            {
                // No 7-bit reservation is needed here: the header octets are simply placed before
                // the UTF-16 bytes, and the octet count becomes the user data length.
                if (userDataHeader != null)
                {
                    byte[] unicodeMessage = Encoding.BigEndianUnicode.GetBytes(message);
                    returnarray = new byte[userDataHeader.Length + unicodeMessage.Length];
                    userDataHeader.CopyTo(returnarray, 0);
                    unicodeMessage.CopyTo(returnarray, userDataHeader.Length);
                }
                else
                {
                    returnarray = Encoding.BigEndianUnicode.GetBytes(message);
                }

            }
            return returnarray;
        }

        /// <summary>
        /// A null header or null data counts as empty. The 140-octet limit covers the whole user
        /// data field, header included.
        /// </summary>
        static byte[] EncodePduUserData(byte[] userDataHeader, byte[] userData)
        {
            int userDatalength = 0;
            int userDataHeaderlength = 0;
            byte[] returnarray = new byte[0];

            if (userDataHeader != null) userDataHeaderlength = userDataHeader.Length;
            if (userData != null) userDatalength = userData.Length;

            returnarray = new byte[userDataHeaderlength + userDatalength];

            if (userDataHeader != null) userDataHeader.CopyTo(returnarray, 0);

            if (userData != null) userData.CopyTo(returnarray, userDataHeaderlength);

            if (returnarray.Length > 140) throw new Exception("PDU User Data for the binary message exceeds 140 bytes");

            return returnarray;
        }

        /// <summary>
        /// Accepts an even count of hex digits in either case, and an empty string passes. A null
        /// argument throws from Length.
        /// </summary>
        static bool IsValidHexEncodedString(string hexString)
        {
            if ((hexString.Length % 2) != 0) return false;

            foreach (char c in hexString)
            {
                if ("0123456789ABCDEFabcdef".Contains(c.ToString()) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Upper-case, two digits per byte, with no separators; an empty array gives an empty
        /// string.
        /// </summary>
        public static String EncodeByteArrayToHexString(byte[] source)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte b in source)
            {
                result.Append(b.ToString("X2"));
            }
            return result.ToString();
        }

        public static String EncodeByteToHexString(byte source)
        {

            return source.ToString("X2");
        }

        /// <summary>
        /// Turns a validity text into the one-octet relative validity code. It starts from the
        /// SmsSubmit default 0xAA (4 days) and keeps that value whenever parsing fails. "0xNN" sets
        /// the octet directly, a number ending in 's' is seconds, and a plain number is days.
        /// </summary>
        public static byte EncodeRelativeValidity(string validityString)
        {

            byte TPVp;
            byte Minutes;


            SmsSubmit smsSubmitInfo = new SmsSubmit();
            TPVp = smsSubmitInfo.relativeValidity;

            if (validityString.Length == 4 && validityString.ToLowerInvariant().StartsWith("0x"))
            {
                try
                {
                    TPVp = Convert.ToByte(validityString.Substring(2), 16);
                }
                catch
                {
                }
            }
            else if (validityString.ToLowerInvariant().EndsWith("s"))
            {
                try
                {
                    TimeSpan span = new TimeSpan(0, 0, Convert.ToInt32(validityString.Substring(0, validityString.Length - 1)));

                    //Seconds to Minutes
                    if (span.TotalHours <= 12)
                    {
                        // Up to 12 hours the code counts 5-minute steps. 3600 s is 60 minutes, 12
                        // steps, and because 60 is an exact multiple of 5 it is lowered to 11, so
                        // that (11 + 1) × 5 = 60. 301 s gives 1 with no decrement.
                        TPVp = (byte)Math.Truncate(span.TotalMinutes / 5.0);
                        if ((span.TotalMinutes % 5) == 0 && TPVp >= 1)
                        {
                            TPVp--;
                        }
                    }
                    else if (span.TotalHours <= 24)
                    {
                        // From 12 to 24 hours the code uses half-hour steps from 143: 18 hours
                        // gives 2 × 6 + 143 = 155.
                        TPVp = (byte)Math.Truncate(2.0 * (span.TotalHours - 12.0) + 143.0);
                    }
                    else if (span.TotalDays <= 30)
                    {
                        // Up to 30 days the code is days + 166, so 7 days gives 173; fractional
                        // days are truncated after the addition.
                        TPVp = (byte)Math.Truncate(span.TotalDays + 166.0);
                    }
                    else if (span.TotalDays <= 441)
                    {
                        // Up to 441 days the code counts weeks from 192: 70 days gives 10 + 192 =
                        // 202. Longer periods use 0xFF.
                        TPVp = (byte)Math.Truncate((span.TotalDays / 7.0) + 192.0);
                    }
                    else if (span.TotalDays > 441)
                    {
                        TPVp = 0xFF;
                    }
                }
                catch
                {

                }

            }
            else // Default is days
            {
                try
                {
                    // Text that is not a number from 0 to 255 makes Convert.ToByte throw, which is
                    // caught and leaves 0xAA. 0 is raised to 1 and 45 is lowered to 30, giving 30
                    // + 166 = 196.
                    Minutes = Convert.ToByte(validityString, 10);
                    if (Minutes < 1)
                    {
                        Minutes = 1;
                    }
                    if (Minutes > 30)
                    {
                        Minutes = 30;
                    }

                    if (Minutes == 1)
                    {
                        // 0xA7 is 167, the same value 1 + 166 would give.
                        TPVp = 0xA7;//One day
                    }
                    else
                    {
                        TPVp = (byte)(Minutes + 166);//Days
                    }
                }
                catch
                {

                }
            }
            return TPVp;
        }

        #endregion

    }
}
