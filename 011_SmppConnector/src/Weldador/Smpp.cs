/*
 * Encodes and decodes SMPP protocol data units as big-endian byte arrays for an SMS connector.
 * Each builder collects fixed-width integers and NUL-terminated strings in an ArrayList, and
 * ComposeSmppPacket prefixes the total length. GetSmppResponseRecord walks an incoming PDU from
 * its 16-byte header through the mandatory fields, the TLVs and any user data header into an
 * SmppDeliverRecord, then decodes the text with the configured receive tables. Outgoing text is
 * filtered against ISO-8859-1, ISO-8859-15 or GSM tables and split into parts with a concatenation
 * header, then written one byte per character or packed as 7-bit septets. An instance carries
 * mutable state shared by all builders: the sequence counter, the concatenation id range and the
 * character settings. Callers thread messageReference and concatReference through ref parameters
 * from one call to the next. Delivery receipts are built both as text and as TLV lists and are
 * parsed back from either form.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;



namespace Weldador
{
	/// <summary>
	/// Contains methods for encoding/decoding SMPP protocol elements
	/// </summary>
	public class SMPP
	{
        // The short names that the connector's and the gateway's callers use.
        public const long BindTransceiver = CommandId.BindTransceiver, BindTransmitter = CommandId.BindTransmitter, BindReceiver = CommandId.BindReceiver,
            Unbind = CommandId.Unbind, EnquireLink = CommandId.EnquireLink, SubmitSm = CommandId.SubmitSm, DataSm = CommandId.DataSm,
            DeliverSmResp = CommandId.DeliverSmResp, DataSmResp = CommandId.DataSmResp, Ok = CommandStatus.ESME_ROK, RejThrottled = CommandStatus.ESME_RTHROTTLED;
        /// <summary>
        /// Upper-case aliases of the same command ids and statuses. They are compile-time constants
        /// equal to the CommandId and CommandStatus values, so either spelling works in comparisons
        /// and switch cases.
        /// </summary>
        public const long DELIVER_SM = CommandId.DeliverSm, SUBMIT_SM = CommandId.SubmitSm, DATA_SM = CommandId.DataSm, DATA_SM_RESP = CommandId.DataSmResp,
            SUBMIT_SM_RESP = CommandId.SubmitSmResp, ENQUIRE_LINK = CommandId.EnquireLink, ENQUIRE_LINK_RESP = CommandId.EnquireLinkResp, GENERIC_NACK = CommandId.GenericNack,
            UNBIND_RESP = CommandId.UnbindResp, BIND_RECEIVER_RESP = CommandId.BindReceiverResp, BIND_TRANSCEIVER_RESP = CommandId.BindTransceiverResp,
            BIND_TRANSMITTER_RESP = CommandId.BindTransmitterResp, RESULT_OK = CommandStatus.ESME_ROK;

        /// <summary>
        /// Interface version byte written into bind requests. The SmppProtocolVersion setter only
        /// ever stores 0x33, 0x34 or 0x50. The value 0x33 also stops the submit_sm and deliver_sm
        /// builders from appending TLVs.
        /// </summary>
        private byte smppVersion = 0x34;
        /// <summary>
        /// Last sequence number handed out. GetSequenceNumber pre-increments it, so the first
        /// request built after construction uses the constructor value plus one. Every request
        /// builder and encode method on this instance advances the same counter.
        /// </summary>
        private long lastSequenceNumber = 0;
        /// <summary>
        /// Chooses how outgoing text is filtered and turned into bytes: the ISO-8859-1 or
        /// ISO-8859-15 table, the GSM table one byte per character, or GSM 7-bit packing (always,
        /// or only for multipart text).
        /// </summary>
        private Weldador.SMPP.DataCoding defaultTextCodingSend = DataCoding.Iso88591;
        /// <summary>
        /// Raw data_coding byte written into non-flash text PDUs. It is set separately from
        /// defaultTextCodingSend, so the byte a receiver sees only matches the actual encoding if
        /// both are configured consistently.
        /// </summary>
        private int defaultTextCodingSendDcs = 0x03;
        /// <summary>
        /// Decides how received text is decoded when its data_coding is 0. GetSmppResponseRecord
        /// also writes this enum's numeric value into record.dataCoding in place of a zero byte.
        /// </summary>
        private Weldador.SMPP.DataCoding defaultTextCodingReceive = DataCoding.Iso88591;
        /// <summary>
        /// Cast to a byte and used as data_coding for binary PDUs when the caller gives no explicit
        /// coding.
        /// </summary>
        private Weldador.SMPP.DataCoding defaultBinaryCoding = DataCoding.Binary;
        /// <summary>
        /// Custom send overrides. The key is a character code from the message and the value is the
        /// byte to emit. Characters found here skip the table filter in EncodeTextSubmitSmList, and
        /// values above 0xFF are sent as '?'.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> characterSetSendMapping = new System.Collections.Generic.Dictionary<int, int>();
        /// <summary>
        /// Custom receive overrides. The key is a received byte or unpacked septet and the value is
        /// the character code to produce. It is consulted before the built-in tables on every text
        /// decoding path.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> characterSetReceiveMapping = new System.Collections.Generic.Dictionary<int, int>();
        /// <summary>
        /// When true, concatenated parts carry a 7-byte header with a 16-bit reference instead of a
        /// 6-byte header with an 8-bit reference. This costs one more character per part in both
        /// the GSM and the UCS2 encoders.
        /// </summary>
        private bool use16BitConcatenationId = false;
        /// <summary>
        /// A digit-only source address of at most this many characters is sent as a
        /// network-specific short code by ParseSourceAddress.
        /// </summary>
        private int maxShortCodeLength = 5;
        /// <summary>
        /// Preformatted validity_period string, copied verbatim into submits when the caller passes
        /// a validity of 0 seconds.
        /// </summary>
        private string validityPeriod = "";
        /// <summary>
        /// Inclusive lower bound for concatenation references. GetNextMultipartConcatenationId
        /// wraps back to this value.
        /// </summary>
        private int minimumConcatenationId = 0;
        /// <summary>
        /// Inclusive upper bound for concatenation references: 0xFF for 8-bit ids, widened to
        /// 0xFFFF for 16-bit ids before the constructor clamps it.
        /// </summary>
        private int maximumConcatenationId = 0xFF;

        /// <summary>
        /// ISO-8859-1 send table. A character's index in this string is the byte written for it,
        /// and whether it is present decides if the character survives filtering. The '?' entries
        /// mark positions without a usable character, which is why the encoders test for '?' itself
        /// before calling IndexOf.
        /// </summary>
        public static readonly string iso88591CharSet = "??????????\n?\r??????????????????? !\"#$%&'()*+,-./0123456789:;<=>?@" +
        "ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_?abcdefghijklmnopqrstuvwxyz{|}~" +
        "?€????????????????????????????????¡?£?¥?§???????????????????????¿????ÄÅÆÇ?É???????Ñ????Ö?Ø???Ü??ßà???äåæ?èé??ì????ñò???ö?øù??ü???";
        /// <summary>
        /// Same index-equals-byte layout as the table above, used when the send coding is
        /// Iso885915.
        /// </summary>
        public static readonly string iso885915CharSet = "??????????\n?\r??????????????????? !\"#$%&'()*+,-./0123456789:;<=>?@" +
        "ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_?abcdefghijklmnopqrstuvwxyz{|}~" +
        "??????????????????????????????????¡?£€¥?§???????????????????????¿????ÄÅÆÇ?É???????Ñ????Ö?Ø???Ü??ßà???äåæ?èé??ì????ñò???ö?øù??ü???";
        public static readonly string gsmDefaultCharSet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1BÆæßÉ" +
        " !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿" +
        "abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Escape table padded with spaces, so that each extension character sits at the position
        /// of its code after the 0x1B escape. Callers strip the spaces for membership tests but
        /// index into this padded copy to get the code.
        /// </summary>
        public static readonly string gsmEscapeCharSet = "          " + 
        "\x0C         ^                   {}     " + 
        "\\            [~] |                                    €                          ";

        /// <summary>
        /// Public, reassignable copies of the tables. GetMessageType reads both of them, while the
        /// encoders read only GsmEscapeCharSet, for membership tests, and take byte positions from
        /// the readonly tables above.
        /// </summary>
        public static string GsmDefaultCharSet = gsmDefaultCharSet;
        public static string GsmEscapeCharSet = gsmEscapeCharSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public SMPP(SMPPVersion protocolVersion, DataCoding defaultTextEncodingSend,
            System.Collections.Generic.Dictionary<int, int> characterSetSendMapping, int defaultTextEncodingSendDcs,
            DataCoding defaultTextEncodingReceive, System.Collections.Generic.Dictionary<int, int> characterSetReceiveMapping,
            DataCoding defaultBinaryEncoding, int maxShortCodeLength, long lastSequenceNumber, string validityPeriod,
            bool use16BitConcatenationId, int minimumConcatenationId, int maximumConcatenationId)
        {
            // The setter maps the enum to the interface version byte stored in smppVersion.
            this.SmppProtocolVersion = protocolVersion;

            this.defaultTextCodingSend = defaultTextEncodingSend;
            // A null mapping keeps the empty dictionary from the field initialiser, so later
            // ContainsKey calls never meet null.
            if (characterSetSendMapping != null)
            {
                this.characterSetSendMapping = characterSetSendMapping;
            }
            // This byte is written as data_coding for every non-flash text part, whatever
            // defaultTextEncodingSend selects.
            this.defaultTextCodingSendDcs = defaultTextEncodingSendDcs;
            this.defaultTextCodingReceive = defaultTextEncodingReceive;
            // Same null rule as the send mapping: the empty default dictionary stays in place.
            if (characterSetReceiveMapping != null)
            {
                this.characterSetReceiveMapping = characterSetReceiveMapping;
            }
            this.defaultBinaryCoding = defaultBinaryEncoding;
            this.maxShortCodeLength = maxShortCodeLength;
            // Seeds the shared counter; the first generated sequence number will be this value
            // plus one.
            this.lastSequenceNumber = lastSequenceNumber;
            // Stored verbatim and used only when a per-message validity of 0 seconds is passed to
            // an encode method.
            this.validityPeriod = validityPeriod;
            this.use16BitConcatenationId = use16BitConcatenationId;

            // Limit the concatenation id range to the allowed range
            if (use16BitConcatenationId)
            {
                // Widen the ceiling before clamping, so that 16-bit references may go up to
                // 0xFFFF.
                this.maximumConcatenationId = 0xFFFF;
            }
            // An inverted or empty range first drops the minimum to 0. Example: (50, 20) becomes
            // minimum 0; then the maximum check below keeps 20, giving the range 0–20.
            if (minimumConcatenationId >= maximumConcatenationId)
            {
                minimumConcatenationId = 0;
            }
            // A maximum that is still not above the minimum falls back to the full ceiling.
            // Example: (0, 0) with 8-bit ids gives the range 0–0xFF.
            if (maximumConcatenationId <= minimumConcatenationId)
            {
                maximumConcatenationId = this.maximumConcatenationId;
            }
            // The stored minimum starts at 0 and is only ever raised here.
            if (this.minimumConcatenationId < minimumConcatenationId)
            {
                this.minimumConcatenationId = minimumConcatenationId;
            }
            // The ceiling is only lowered, never raised. A request of 70000 with 8-bit ids
            // therefore stays at 0xFF, while (10, 100) ends as the range 10–100.
            if (this.maximumConcatenationId > maximumConcatenationId)
            {
                this.maximumConcatenationId = maximumConcatenationId;
            }
        }

        /// <summary>
        /// SMPP protocol version used for binding
        /// </summary>
        public SMPPVersion SmppProtocolVersion
        {
            // Any byte other than 0x33 or 0x50 reads back as 3.4, the same as the field's default.
            get
            {
                switch (this.smppVersion)
                {
                    case 0x33:
                        return SMPPVersion.SMPP33;
                    case 0x50:
                        return SMPPVersion.SMPP50;
                    default:
                        return SMPPVersion.SMPP34;
                }
            }
            // Enum values other than 3.3 and 5.0 fall back to byte 0x34.
            set
            {
                switch (value)
                {
                    case SMPPVersion.SMPP33:
                        this.smppVersion = 0x33;
                        break;
                    case SMPPVersion.SMPP50:
                        this.smppVersion = 0x50;
                        break;
                    default:
                        this.smppVersion = 0x34;
                        break;
                }
            }
        }

        /// <summary>
        /// Write-only; the new coding takes effect on the next encode call.
        /// </summary>
        public DataCoding DefaultTextEncodingSend
        {
            set
            {
                this.defaultTextCodingSend = value;
            }
        }

        /// <summary>
        /// Write-only; the new coding affects the next decoded packet and messageType.
        /// </summary>
        public DataCoding DefaultTextEncodingReceive
        {
            set
            {
                this.defaultTextCodingReceive = value;
            }
        }

        /// <summary>
        /// Setting this resets the maximum concatenation id to the full 8- or 16-bit range,
        /// replacing any smaller maximum the constructor applied; the minimum is left unchanged.
        /// </summary>
        public bool Use16BitConcatenationId
        {
            set
            {
                this.use16BitConcatenationId = value;
                this.maximumConcatenationId = this.use16BitConcatenationId ? 0xFFFF : 0xFF;
            }
        }

        /// <summary>
        /// Reading and writing the counter lets a caller carry the sequence across instances
        /// through the constructor's lastSequenceNumber argument.
        /// </summary>
        public long LastSequenceNumber
        {
            get
            {
                return this.lastSequenceNumber;
            }
            set
            {
                this.lastSequenceNumber = value;
            }
        }

        /// <summary>
        /// Indicates the SMPP version that is used. SMPP version 3.3, 3.4 and 5.0 are supported
        /// </summary>
        public enum SMPPVersion
        {
            /// <summary>
            /// Each member maps to an interface version byte in SmppProtocolVersion: 0x33, 0x34 and
            /// 0x50.
            /// </summary>
            SMPP33,
            SMPP34,
            SMPP50
        }

        /// <summary>
        /// Character encodings for message data
        /// </summary>
        public enum DataCoding
        {
            /// <summary>
            /// Values up to 8 equal the data_coding bytes checked when decoding (0x02 and 0x04
            /// binary, 0x08 UCS2). The higher values select the ISO-8859-15 table or GSM 7-bit
            /// packing in the encode and decode paths.
            /// </summary>
            GSMDefaultAlphabet = 0,
            Binary2 = 2,
            Iso88591 = 3,
            Binary = 4,
            Unicode2 = 8,
            Iso885915 = 100,
            /// <summary>
            /// Send and receive GSM text as packed septets in every case.
            /// </summary>
            GSMDefaultAlphabet7BitsPacked = 101,
            /// <summary>
            /// Pack as septets only when a concatenation header is present: on send when the text
            /// needs more than one part, on receive when a user data header was found.
            /// </summary>
            GSMDefaultAlphabet7BitsPackedIfUDH = 102
        }

        /// <summary>
        /// TON/NPI fields for SMPP addresses
        /// </summary>
        public class SmppAddress
        {
            /// <summary>
            /// Defaults are TON 1 and NPI 1, the same pair set for '+'-prefixed addresses.
            /// </summary>
            public byte ton = 0x01;
            public byte npi = 0x01;
            public string address = "";
        }

        /// <summary>
        /// SMS address type indicators
        /// </summary>
        public enum AddressType
        {
            /// <summary>
            /// Cast to a byte and written as a TON field. ParseTonNpiAddress maps the digit strings
            /// "0" to "6" onto these members.
            /// </summary>
            Unknown = 0x00,
            International = 0x01,
            National = 0x02,
            NetworkSpecific = 0x03,
            SubscriberNumber = 0x04,
            Alphanumeric = 0x05,
            Abbreviated = 0x06
        }

        /// <summary>
        /// SMS address plan indicators
        /// </summary>
        public enum AddressPlan
        {
            /// <summary>
            /// Cast to a byte and written as an NPI field. ParseTonNpiAddress recognises the
            /// decimal strings of these values, such as "14".
            /// </summary>
            Unknown = 0x00,
            Telephone = 0x01,
            Data = 0x03,
            Telex = 0x04,
            LandMobile = 0x06,
            Private = 0x09,
            Ermes = 0x0A,
            Internet = 0x0E,
            WapClientId = 0x12
        }

        /// <summary>
        /// Encapsulates basic SMPP 'commands'
        /// </summary>
        public class CommandId
        {
            /// <summary>
            /// A response id is its request id with the top bit set. GetSmppResponseRecord uses
            /// commandId &gt;= 0x80000000 to set isResponse, and the constants are long because
            /// 0x80000000 is outside int's range.
            /// </summary>
            public const long GenericNack = 0x80000000;
            public const long BindReceiver = 0x00000001;
            public const long BindReceiverResp = 0x80000001;
            public const long BindTransmitter = 0x00000002;
            public const long BindTransmitterResp = 0x80000002;
            public const long QuerySm = 0x00000003;
            public const long QuerySmResp = 0x80000003;
            public const long SubmitSm = 0x00000004;
            public const long SubmitSmResp = 0x80000004;
            public const long DeliverSm = 0x00000005;
            public const long DeliverSmResp = 0x80000005;
            public const long Unbind = 0x00000006;
            public const long UnbindResp = 0x80000006;
            public const long ReplaceSm = 0x00000007;
            public const long ReplaceSmResp = 0x80000007;
            public const long CancelSm = 0x00000008;
            public const long CancelSmResp = 0x80000008;
            public const long BindTransceiver = 0x00000009;
            public const long BindTransceiverResp = 0x80000009;
            public const long Outbind = 0x0000000B;
            public const long EnquireLink = 0x00000015;
            public const long EnquireLinkResp = 0x80000015;
            public const long SubmitMulti = 0x00000021;
            public const long SubmitMultiResp = 0x80000021;
            public const long AlertNotification = 0x00000102;
            public const long DataSm = 0x00000103;
            public const long DataSmResp = 0x80000103;

            /// <summary>
            /// Maps a command id to its lower-case protocol name for logs and XML. An id that
            /// matches no case gives "unknown".
            /// </summary>
            public static string GetCommandIdString(long commandId)
            {
                string commandIdString = "";

                switch (commandId)
                {
                    case(GenericNack) :
                        commandIdString = "generic_nack";
                        break;
                    case(BindReceiver) :
                        commandIdString = "bind_receiver";
                        break;
                    case(BindReceiverResp) :
                        commandIdString = "bind_receiver_resp";
                        break;
                    case(BindTransmitter) :
                        commandIdString = "bind_transmitter";
                        break;
                    case(BindTransmitterResp) :
                        commandIdString = "bind_transmitter_resp";
                        break;
                    case(QuerySm) :
                        commandIdString = "query_sm";
                        break;
                    case(QuerySmResp) :
                        commandIdString = "query_sm_resp";
                        break;
                    case(SubmitSm) :
                        commandIdString = "submit_sm";
                        break;
                    case(SubmitSmResp) :
                        commandIdString = "submit_sm_resp";
                        break;
                    case(DeliverSm) :
                        commandIdString = "deliver_sm";
                        break;
                    case(DeliverSmResp) :
                        commandIdString = "deliver_sm_resp";
                        break;
                    case(Unbind) :
                        commandIdString = "unbind";
                        break;
                    case(UnbindResp) :
                        commandIdString = "unbind_resp";
                        break;
                    case(ReplaceSm) :
                        commandIdString = "replace_sm";
                        break;
                    case(ReplaceSmResp) :
                        commandIdString = "replace_sm_resp";
                        break;
                    case(CancelSm) :
                        commandIdString = "cancel_sm";
                        break;
                    case(CancelSmResp) :
                        commandIdString = "cancel_sm_resp";
                        break;
                    case(BindTransceiver) :
                        commandIdString = "bind_transceiver";
                        break;
                    case(BindTransceiverResp) :
                        commandIdString = "bind_transceiver_resp";
                        break;
                    case(Outbind) :
                        commandIdString = "outbind";
                        break;
                    case(EnquireLink) :
                        commandIdString = "enquire_link";
                        break;
                    case(EnquireLinkResp) :
                        commandIdString = "enquire_link_resp";
                        break;
                    case(SubmitMulti) :
                        commandIdString = "submit_multi";
                        break;
                    case(SubmitMultiResp) :
                        commandIdString = "submit_multi_resp";
                        break;
                    case(AlertNotification) :
                        commandIdString = "alert_notification";
                        break;
                    case(DataSm) :
                        commandIdString = "data_sm";
                        break;
                    case(DataSmResp) :
                        commandIdString = "data_sm_resp";
                        break;
                    default:
                        commandIdString = "unknown";
                        break;
                }
                
                return commandIdString;
            }
        }

        /// <summary>
        /// Encapsulates SMPP error codes
        /// </summary>
        public class CommandStatus
        {
            /// <summary>
            /// command_status values are written into response headers at offset 8 and read back
            /// from the same offset when decoding.
            /// </summary>
            public const long ESME_ROK                = 0x00000000;
            public const long ESME_RINVMSGLEN         = 0x00000001;
            public const long ESME_RINVCMDLEN         = 0x00000002;
            public const long ESME_RINVCMDID          = 0x00000003;
            public const long ESME_RINVBNDSTS         = 0x00000004;
            public const long ESME_RALYBND            = 0x00000005;
            public const long ESME_RINVPRTFLG         = 0x00000006;
            public const long ESME_RINVREGDLVFLG      = 0x00000007;
            public const long ESME_RSYSERR            = 0x00000008;
            public const long ESME_RINVSRCADR         = 0x0000000A;
            public const long ESME_RINVDSTADR         = 0x0000000B;
            public const long ESME_RINVMSGID          = 0x0000000C;
            public const long ESME_RBINDFAIL          = 0x0000000D;
            public const long ESME_RINVPASWD          = 0x0000000E;
            public const long ESME_RINVSYSID          = 0x0000000F;
            public const long ESME_RCANCELFAIL        = 0x00000011;
            public const long ESME_RREPLACEFAIL       = 0x00000013;
            public const long ESME_RMSGQFUL           = 0x00000014;
            public const long ESME_RINVSERTYP         = 0x00000015;
            public const long ESME_RINVNUMDESTS       = 0x00000033;
            public const long ESME_RINVDLNAME         = 0x00000034;
            public const long ESME_RINVDESTFLAG       = 0x00000040;
            public const long ESME_RINVSUBREP         = 0x00000042;
            public const long ESME_RINVESMCLASS       = 0x00000043;
            public const long ESME_RCNTSUBDL          = 0x00000044;
            public const long ESME_RSUBMITFAIL        = 0x00000045;
            public const long ESME_RINVSRCTON         = 0x00000048;
            public const long ESME_RINVSRCNPI         = 0x00000049;
            public const long ESME_RINVDSTTON         = 0x00000050;
            public const long ESME_RINVDSTNPI         = 0x00000051;
            public const long ESME_RINVSYSTYP         = 0x00000053;
            public const long ESME_RINVREPFLAG        = 0x00000054;
            public const long ESME_RINVNUMMSGS        = 0x00000055;
            public const long ESME_RTHROTTLED         = 0x00000058;
            public const long ESME_RINVSCHED          = 0x00000061;
            public const long ESME_RINVEXPIRY         = 0x00000062;
            public const long ESME_RINVDFTMSGID       = 0x00000063;
            public const long ESME_RX_T_APPN          = 0x00000064;
            public const long ESME_RX_P_APPN          = 0x00000065;
            public const long ESME_RX_R_APPN          = 0x00000066;
            public const long ESME_RQUERYFAIL         = 0x00000067;
            public const long ESME_RINVOPTPARSTREAM  = 0x000000C0;
            public const long ESME_ROPTPARNOTALLWD   = 0x000000C1;
            public const long ESME_RINVPARLEN        = 0x000000C2;
            public const long ESME_RMISSINGOPTPARAM  = 0x000000C3;
            public const long ESME_RINVOPTPARAMVAL   = 0x000000C4;
            public const long ESME_RDELIVERYFAILURE  = 0x000000FE;
            public const long ESME_RUNKNOWNERR       = 0x000000FF;

            /// <summary>
            /// Returns a descriptive text description based on the SMPP error code
            /// </summary>
            /// <param name="errorCode">SMPP error code</param>
            /// <returns>Descriptive error code text</returns>
            public static string GetCommandStatusString(long errorCode)
            {
                // Codes without a case fall through to the same text as ESME_RUNKNOWNERR.
                switch (errorCode)
                {
                    case(ESME_ROK):
                        return "No Error";
                    case(ESME_RINVMSGLEN):
                        return "Message Length is invalid";
                    case(ESME_RINVCMDLEN):
                        return "Command Length is invalid";
                    case(ESME_RINVCMDID):
                        return "Invalid Command ID";
                    case(ESME_RINVBNDSTS):
                        return "Incorrect BIND Status for given command";
                    case(ESME_RALYBND):
                        return "ESME Already in Bound State";
                    case(ESME_RINVPRTFLG):
                        return "Invalid Priority Flag";
                    case(ESME_RINVREGDLVFLG):
                        return "Invalid Registered Delivery Flag";
                    case(ESME_RSYSERR):
                        return "System Error";
                    case(ESME_RINVSRCADR):
                        return "Invalid Source Address";
                    case(ESME_RINVDSTADR):
                        return "Invalid Destination Address";
                    case(ESME_RINVMSGID):
                        return "Message ID is invalid";
                    case(ESME_RBINDFAIL):
                        return "Bind Failed";
                    case(ESME_RINVPASWD):
                        return "Invalid Password";
                    case(ESME_RINVSYSID):
                        return "Invalid User Name (System ID)";
                    case(ESME_RCANCELFAIL):
                        return "Cancel SM Failed";
                    case(ESME_RREPLACEFAIL):
                        return "Replace SM Failed";
                    case(ESME_RMSGQFUL):
                        return "Message Queue Full";
                    case(ESME_RINVSERTYP):
                        return "Invalid Service Type";
                    case(ESME_RINVNUMDESTS):
                        return "Invalid number of destinations";
                    case(ESME_RINVDLNAME):
                        return "Invalid Distribution List name";
                    case(ESME_RINVDESTFLAG):
                        return "Destination flag is invalid (submit_multi)";
                    case(ESME_RINVSUBREP):
                        return "Invalid ‘submit with replace’ request (i.e.  submit_sm with replace_if_present_flag set)";
                    case(ESME_RINVESMCLASS):
                        return "Invalid esm_class field data";
                    case(ESME_RCNTSUBDL):
                        return "Cannot Submit to Distribution List";
                    case(ESME_RSUBMITFAIL):
                        return "submit_sm, submit_multi or data_sm operation failed";
                    case(ESME_RINVSRCTON):
                        return "Invalid Source address TON";
                    case(ESME_RINVSRCNPI):
                        return "Invalid Source address NPI";
                    case(ESME_RINVDSTTON):
                        return "Invalid Destination address TON";
                    case(ESME_RINVDSTNPI):
                        return "Invalid Destination address NPI";
                    case(ESME_RINVSYSTYP):
                        return "Invalid system_type field";
                    case(ESME_RINVREPFLAG):
                        return "Invalid replace_if_present flag";
                    case(ESME_RINVNUMMSGS):
                        return "Invalid number of messages";
                    case(ESME_RTHROTTLED):
                        return "Throttling error (ESME has exceeded allowed message limits)";
                    case(ESME_RINVSCHED):
                        return "Invalid Scheduled Delivery Time";
                    case(ESME_RINVEXPIRY):
                        return "Invalid message validity period (Expiry time)";
                    case(ESME_RINVDFTMSGID):
                        return "Predefined Message Invalid or Not Found";
                    case(ESME_RX_T_APPN):
                        return "ESME Receiver Temporary App Error Code";
                    case(ESME_RX_P_APPN):
                        return "ESME Receiver Permanent App Error Code";
                    case(ESME_RX_R_APPN):
                        return "ESME Receiver Reject Message Error Code";
                    case(ESME_RQUERYFAIL):
                        return "query_sm request failed";
                    case(ESME_RINVOPTPARSTREAM):
                        return "Error in the optional part of the PDU Body.";
                    case(ESME_ROPTPARNOTALLWD):
                        return "Optional Parameter not allowed";
                    case(ESME_RINVPARLEN):
                        return "Invalid Parameter Length.";
                    case(ESME_RMISSINGOPTPARAM):
                        return "Expected Optional Parameter missing";
                    case(ESME_RINVOPTPARAMVAL):
                        return "Invalid Optional Parameter Value";
                    case(ESME_RDELIVERYFAILURE):
                        return "Delivery Failure (used for data_sm_resp)";
                    case(ESME_RUNKNOWNERR):
                        return "Unknown Error";
                    default:
                        return "Unknown Error";
                }
            }
        }

        /// <summary>
        /// Encapsulates an SMPP tag-length-value parameter
        /// </summary>
        public class TLV
        {
            // SMPP TLV tag constants
            public const int dest_addr_subunit = 0x0005;
            /// <summary>
            /// Tag numbers are 16-bit. DecodeTlvList reads them as two big-endian bytes, and the
            /// TLV constructor switches on them to set name and value.
            /// </summary>
            public const int dest_network_type = 0x0006;
            public const int dest_bearer_type = 0x0007;
            public const int dest_telematics_id = 0x0008;
            public const int source_addr_subunit = 0x000D;
            public const int source_network_type = 0x000E;
            public const int source_bearer_type = 0x000F;
            public const int source_telematics_id = 0x0010;
            public const int qos_time_to_live = 0x0017;
            public const int payload_type = 0x0019;
            public const int additional_status_info_text = 0x001D;
            public const int receipted_message_id = 0x001E;
            public const int ms_msg_wait_facilities = 0x0030;
            public const int privacy_indicator = 0x0201;
            public const int source_subaddress = 0x0202;
            public const int dest_subaddress = 0x0203;
            public const int user_message_reference = 0x0204;
            public const int user_response_code = 0x0205;
            public const int source_port = 0x020A;
            public const int destination_port = 0x020B;
            public const int sar_msg_ref_num = 0x020C;
            public const int language_indicator = 0x020D;
            public const int sar_total_segments = 0x020E;
            public const int sar_segment_seqnum = 0x020F;
            public const int SC_interface_version = 0x0210;
            public const int callback_num_pres_ind = 0x0302;
            public const int callback_num_atag = 0x0303;
            public const int number_of_messages = 0x0304;
            public const int callback_num = 0x0381;
            public const int dpf_result = 0x0420;
            public const int set_dpf = 0x0421;
            public const int ms_availability_status = 0x0422;
            public const int network_error_code = 0x0423;
            public const int message_payload = 0x0424;
            public const int delivery_failure_reason = 0x0425;
            public const int more_messages_to_send = 0x0426;
            public const int message_state = 0x0427;
            public const int ussd_service_op = 0x0501;
            public const int display_time = 0x1201;
            public const int sms_signal = 0x1203;
            public const int ms_validity = 0x1204;
            public const int alert_on_message_delivery = 0x130C;
            public const int its_reply_type = 0x1380;
            public const int its_session_info = 0x1383;

            /// <summary>
            /// -1 marks a TLV made with the parameterless constructor whose tag has not been set
            /// yet.
            /// </summary>
            public int tag = -1;
            /// <summary>
            /// Set only by the tag-based constructor; the TLVList string and XML parsers leave it
            /// empty.
            /// </summary>
            public string name = "";
            /// <summary>
            /// Value length in bytes. ToPacketString writes this field, while the packet builders
            /// recompute the length from binaryValue.
            /// </summary>
            public int length = -1;
            /// <summary>
            /// Readable rendering for some tags, filled by the constructor and written as TextValue
            /// in XML. It stays empty for tags without a decoding.
            /// </summary>
            public string value = "";
            /// <summary>
            /// Raw value bytes. GetTlv and GetTlvValue skip entries where this is null.
            /// </summary>
            public byte[] binaryValue = null;

            /// <summary>
            /// Converts a TLV to a string
            /// </summary>
            /// <returns>String representation of TLV</returns>
            new public string ToString()
            {
                // Declared with 'new', so it hides object.ToString only when called through a TLV
                // reference. ASCII decoding turns bytes above 0x7F into '?'.
                string stringValue = "";
                if (binaryValue != null)
                {
                   stringValue = Encoding.ASCII.GetString(binaryValue);
                }
                return stringValue;
            }

            /// <summary>
            /// Like ToString but cut at the first NUL, for C-octet string values. Example: bytes 41
            /// 42 00 43 give "AB".
            /// </summary>
            public string ToCString()
            {
                string stringValue = "";
                if (binaryValue != null)
                {
                    stringValue = Encoding.ASCII.GetString(binaryValue);
                    if (stringValue.Contains("\0"))
                    {
                        stringValue = stringValue.Substring(0, stringValue.IndexOf('\0'));
                    }
                }
                return stringValue;
            }

            /// <summary>
            /// Converts a TLV to an int32
            /// </summary>
            /// <returns>int representation of TLV</returns>
            public int ToInt32()
            {
                // Big-endian unsigned decoding: bytes 01 02 give 258. A null value gives -1 and an
                // empty array gives 0.
                int intValue = -1;
                if (binaryValue == null)
                {
                    return intValue;
                }

                intValue = 0;
                foreach (byte bv in binaryValue)
                {
                    intValue = ((intValue * 256) + bv);
                }
                return intValue;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public TLV() { }
 
            /// <summary>
            /// Constructor. Determines TLV name
            /// </summary>
            /// <param name="tag">Tag number</param>
            /// <param name="length">Length of value</param>
            /// <param name="value">Content of TLV</param>
            public TLV(int tag, int length, byte[] value)
            {
                this.tag = tag;
                this.length = length;
                // Copies the array, so later changes to the caller's bytes do not alter the TLV.
                if(value != null)
                {
                    this.binaryValue = new byte[value.Length];
                    value.CopyTo(this.binaryValue, 0);
                }

                // Only some tags get a readable value. For the rest only name is set and value
                // stays empty.
                switch (tag)
                {
                    // NOTE No default values or other checks are made for the TLVs. Since usage varies greatly
                    // for the tags, it is impossible to know what will be correct for a particular setup.
                    // If the connector breaks due to incorrect values, it is something the user should correct.

                    // SMPP v3.4 optional tags (4.8)
                    case(dest_addr_subunit):
                        this.name = "dest_addr_subunit";
                        // The label is chosen from the first byte only; any further bytes are
                        // ignored.
                        if (value != null && value.Length >= 1)
                        {
                            switch (value[0])
                            {
                                case (0x00) :
                                    this.value = "Unknown (default)";
                                    break;
                                case (0x01) :
                                    this.value = "MS Display";
                                    break;
                                case (0x02) :
                                    this.value = "Mobile Equipment";
                                    break;
                                case (0x03) :
                                    this.value = "Smart Card 1 (expected to be SIM if a SIM exists in the MS)";
                                    break;
                                case (0x04) :
                                    this.value = "External Unit 1";
                                    break;
                                default:
                                    this.value = "reserved";
                                    break;
                            }
                        }
                        break;

                    case(dest_network_type):
                        this.name = "dest_network_type";
                        // Uses the same first-byte labels as dest_addr_subunit.
                        if (value != null && value.Length >= 1)
                        {
                            switch (value[0])
                            {
                                case (0x00):
                                    this.value = "Unknown (default)";
                                    break;
                                case (0x01):
                                    this.value = "MS Display";
                                    break;
                                case (0x02):
                                    this.value = "Mobile Equipment";
                                    break;
                                case (0x03):
                                    this.value = "Smart Card 1 (expected to be SIM if a SIM exists in the MS)";
                                    break;
                                case (0x04):
                                    this.value = "External Unit 1";
                                    break;
                                default:
                                    this.value = "reserved";
                                    break;
                            }
                        }
                        break;

                    case(dest_bearer_type):
                        this.name = "dest_bearer_type";
                        break;

                    case(dest_telematics_id):
                        this.name = "dest_telematics_id";
                        break;
                    case(source_addr_subunit):
                        this.name = "source_addr_subunit";
                        break;
                    case(source_network_type):
                        this.name = "source_network_type";
                        break;
                    case(source_bearer_type):
                        this.name = "source_bearer_type";
                        break;
                    case(source_telematics_id):
                        this.name = "source_telematics_id";
                        break;
                    case(qos_time_to_live):
                        this.name = "qos_time_to_live";
                        break;
                    case(payload_type):
                        this.name = "payload_type";
                        break;
                    case(additional_status_info_text):
                        this.name = "additional_status_info_text";
                        // C-octet string tags are rendered without their terminating NUL.
                        this.value = ToCString();
                        break;
                    case(receipted_message_id):
                        this.name = "receipted_message_id";
                        this.value = ToCString();
                        break;
                    case(ms_msg_wait_facilities):
                        this.name = "ms_msg_wait_facilities";
                        break;
                    case(privacy_indicator):
                        this.name = "privacy_indicator";
                        break;
                    case(source_subaddress):
                        this.name = "source_subaddress";
                        break;
                    case(dest_subaddress):
                        this.name = "dest_subaddress";
                        break;
                    case(user_message_reference):
                        this.name = "user_message_reference";
                        break;
                    case(user_response_code):
                        this.name = "user_response_code";
                        break;
                    case(source_port):
                        this.name = "source_port";
                        break;
                    case(destination_port):
                        this.name = "destination_port";
                        break;
                    case(sar_msg_ref_num):
                        this.name = "sar_msg_ref_num";
                        break;
                    case(language_indicator):
                        this.name = "language_indicator";
                        break;
                    case(sar_total_segments):
                        this.name = "sar_total_segments";
                        break;
                    case(sar_segment_seqnum):
                        this.name = "sar_segment_seqnum";
                        break;
                    case(SC_interface_version):
                        this.name = "SC_interface_version";
                        break;
                    case(callback_num_pres_ind):
                        this.name = "callback_num_pres_ind";
                        break;
                    case(callback_num_atag):
                        this.name = "callback_num_atag";
                        break;
                    case(number_of_messages):
                        this.name = "number_of_messages";
                        break;

                    case(callback_num):
                        this.name = "callback_num";
                        break;
                    case(dpf_result):
                        this.name = "dpf_result";
                        break;
                    case(set_dpf):
                        this.name = "set_dpf";
                        break;
                    case(ms_availability_status):
                        this.name = "ms_availability_status";
                        break;
                    case(network_error_code):
                        this.name = "network_error_code";
                        this.value = "";
                        if (value != null)
                        {
                            // The value is 3 bytes, a type byte followed by a 16-bit error, and it
                            // is rendered as decimal. Example: 03 00 45 gives "69"; any other
                            // length leaves the value empty.
                            if (value.Length == 3)
                            {
                                this.value = (((value[1] * 256) + value[2])).ToString();
                            }
                        }
                        break;
                    case(message_payload):
                        this.name = "message_payload";
                        break;
                    case(delivery_failure_reason):
                        this.name = "delivery_failure_reason";
                        // "-1" stands for an absent or malformed one-byte reason.
                        // GetSmppResponseRecord passes this string to Convert.ToInt32, so it must
                        // stay numeric.
                        this.value = "-1";
                        if (value != null)
                        {
                            if (value.Length == 1)
                            {
                                this.value = (value[0]).ToString();
                            }
                        }
                        break;
                    case(more_messages_to_send):
                        this.name = "more_messages_to_send";
                        break;
                    case(message_state):
                        this.name = "message_state";
                        // Codes 1–8 become the same status words used in text receipts, and
                        // GetSmppResponseRecord compares against these exact strings. Other codes
                        // leave the value empty.
                        if (value != null && value.Length >= 1)
                        {
                            switch (value[0])
                            {
                                case (0x01) :
                                    this.value = "ENROUTE";
                                    break;
                                case (0x02) :
                                    this.value = "DELIVRD";
                                    break;
                                case (0x03) :
                                    this.value = "EXPIRED";
                                    break;
                                case (0x04) :
                                    this.value = "DELETED";
                                    break;
                                case (0x05) :
                                    this.value = "UNDELIV";
                                    break;
                                case (0x06) :
                                    this.value = "ACCEPTD";
                                    break;
                                case (0x07) :
                                    this.value = "UNKNOWN";
                                    break;
                                case (0x08) :
                                    this.value = "REJECTD";
                                    break;
                            }
                        }
                        break;
                    case(ussd_service_op):
                        this.name = "ussd_service_op";
                        break;
                    case(display_time):
                        this.name = "display_time";
                        break;
                    case(sms_signal):
                        this.name = "sms_signal";
                        break;
                    case(ms_validity):
                        this.name = "ms_validity";
                        break;
                    case(alert_on_message_delivery):
                        this.name = "alert_on_message_delivery";
                        break;
                    case(its_reply_type):
                        this.name = "its_reply_type";
                        break;
                    case(its_session_info):
                        this.name = "its_session_info";
                        break;
                        // Unknown tag
                    default:
                        // Unknown tags keep their raw bytes, and the packet builders still write
                        // them out.
                        this.name = "unknown";
                        break;
                }
            }
        }

        /// <summary>
        /// Encapsulates a list of SMPP TLV parameters
        /// </summary>
        public class TLVList : System.Collections.ArrayList
        {
            /// <summary>
            /// Exists only to select the XML-parsing constructor overload.
            /// </summary>
            public enum TLVFormat
            {
                XML
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public TLVList() { }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="tlvListString">String representation of TLV list to convert from</param>
            public TLVList(string tlvListString)
            {
                // Parses the text form that ToString writes: entries separated by ';' or ',', each
                // as hex "tag:value". Example: "0x20A:1F90" gives tag 0x020A with value bytes 1F
                // 90.
                string[] tlvStringList;
                string[] tlvParts;
                TLV tlv;

                // A blank string yields an empty list rather than an error.
                if(tlvListString.Trim() != "")
                {
                    try
                    {
                        tlvStringList = tlvListString.Trim().Split(new char[] {';', ','}, StringSplitOptions.RemoveEmptyEntries);
                        foreach(string s in tlvStringList)
                        {
                            // Because empty parts are removed, an entry such as "0x0204:" has one
                            // part and is rejected.
                            tlvParts = s.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tlvParts.Length == 2)
                            {
                                tlv = new TLV();
                                // Convert.ToInt32 with base 16 accepts an optional 0x prefix, so
                                // the tags written by ToString parse back.
                                tlv.tag = Convert.ToInt32(tlvParts[0], 16);
                                // A tag must fit the 16-bit tag field on the wire.
                                if (tlv.tag < 0 || tlv.tag > 0xffff)
                                {
                                    throw new Exception();
                                }

                                // An odd trailing hex digit is dropped by
                                // EncodeHexStringToByteArray. A non-hex digit throws, and the
                                // handler below wraps the exception.
                                tlv.binaryValue = SMPP.EncodeHexStringToByteArray(tlvParts[1]);
                                tlv.length = tlv.binaryValue.Length;
                                this.Add(tlv);
                            }
                            else
                            {
                                // Entries with no colon or with extra colons are rejected.
                                throw new Exception();
                            }
                        }
                    }
                    catch(Exception err)
                    {
                        // Every failure surfaces as one exception type, with the original error
                        // kept as InnerException.
                        throw new Exception("Decoding error in TLVList field", err);                        
                    }
                }            
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="xmlString">String containing TLVs in XML format</param>
            /// <param name="format">Source format</param>
            public TLVList(string xmlString, TLVFormat format)
            {
                // Reads TLV elements shaped like ToXmlString's output: a hex tag attribute and a
                // BinaryValue child. The name, length and TextValue are ignored, and length is
                // recomputed from the decoded bytes.
                int tag = -1;
                string binaryValue = null;
                byte[] decodedBinaryValue = new byte[0];
                TLV tlv;

                if(xmlString.Trim() != "")
                {
                    try
                    {
                        XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlString.Trim()));
                        // Turns off resolution of external resources referenced by the document.
                        xmlReader.XmlResolver = null;
                        
                        while (xmlReader.Read())
                        {
                            // Matches TLV elements at any depth under any root, so
                            // SmppDeliverRecord.ToXmlString output is accepted as well.
                            if (xmlReader.Name == "TLV")
                            {
                                tag = Convert.ToInt32(xmlReader.GetAttribute("tag"), 16);
                                binaryValue = null;
                                decodedBinaryValue = new byte[0];

                                // Remembers the depth of the TLV start tag; the inner loop reads
                                // forward until the reader is back at that depth, which is the
                                // matching end tag.
                                int depth = xmlReader.Depth;
                                
                                // Move to next child node
                                xmlReader.Read();
                                while (xmlReader.Depth != depth)
                                {
                                    if (xmlReader.Name == "BinaryValue")
                                    {
                                        // Trimmed so that the indentation from ToXmlString does
                                        // not reach the hex parser; a later BinaryValue replaces
                                        // an earlier one.
                                        binaryValue = xmlReader.ReadString().Trim();
                                    }
                                    
                                    // Move to next child node
                                    xmlReader.Read();
                                }

                                // A TLV without a BinaryValue aborts the whole list instead of
                                // being skipped.
                                if (binaryValue != null)
                                {
                                    decodedBinaryValue = SMPP.EncodeHexStringToByteArray(binaryValue);
                                    tlv = new TLV();
                                    tlv.tag = tag;
                                    tlv.binaryValue = decodedBinaryValue;
                                    tlv.length = tlv.binaryValue.Length;
                                    this.Add(tlv);
                                }
                                else
                                {
                                    throw new Exception(
                                        "BinaryValue field not specified for TLV");
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // All XML and hex errors come out as one wrapped exception.
                        throw new System.Exception("XML decoding error in TLVList field", err);
                    }
                }

            }

            /// <summary>
            /// Converts object to a string
            /// </summary>
            /// <returns>String representation of object</returns>
            public override string ToString()
            {
                // Writes the format the string constructor parses: "0x", the hex tag with at least
                // two digits, ':', then the hex value, with entries joined by ';'. Example:
                // "0x20A:1F90;0x204:0001".
                string stringValue = "";
                if (this.Count > 0)
                {
                    foreach (TLV tlv in this)
                    {
                        if (stringValue != "")
                        {
                            stringValue += ";";
                        }

                        // Each entry needs a non-null binaryValue, because the hex encoder
                        // iterates it.
                        stringValue += "0x" + tlv.tag.ToString("X2") + ":" + EncodeByteArrayToHexString(tlv.binaryValue);
                    }
                }
                return stringValue;
            }

            /// <summary>
            /// Converts object to string suitable for including in an SMPP packet
            /// </summary>
            /// <returns>String representation of object</returns>
            public string ToPacketString()
            {
                // Hex text of the wire form: a 4-digit tag, a 4-digit length, then the value.
                // Example: tag 0x0204, length 2 and bytes 00 01 give "020400020001"; the length
                // comes from the length field, not from the bytes.
                string packetValue = "";
                if (this.Count>0)
                {
                    foreach(TLV tlv in this)
                    {
                        packetValue += tlv.tag.ToString("X4") + tlv.length.ToString("X4") + 
                            EncodeByteArrayToHexString(tlv.binaryValue);
                    }
                }
                return packetValue;
            }

            /// <summary>
            /// Converts object to an XML string
            /// </summary>
            /// <returns>String representation of object</returns>
            public string ToXmlString()
            {
                // An empty list returns an empty string rather than an empty TLVList element.
                string returnString = "";
                if (this.Count > 0)
                {
                    StringWriter stringWriter = new StringWriter();
                    XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;

                    // TLVList
                    xmlWriter.WriteStartElement("TLVList");
                    foreach (TLV tlv in this)
                    {
                        // Write TLV element
                        xmlWriter.WriteStartElement("TLV");
                        // The tag is written as 0x plus four hex digits, which the XML constructor
                        // parses back.
                        xmlWriter.WriteAttributeString("tag", "0x" + tlv.tag.ToString("X4"));
                        xmlWriter.WriteAttributeString("name", tlv.name);
                        xmlWriter.WriteAttributeString("length", tlv.length.ToString());
                        if (tlv.binaryValue != null)
                        {
                            // Only BinaryValue is read back by the XML constructor; TextValue is
                            // for people reading the XML.
                            xmlWriter.WriteElementString("BinaryValue", EncodeByteArrayToHexString(tlv.binaryValue));
                        }
                        if (tlv.value != "")
                        {
                            xmlWriter.WriteElementString("TextValue", tlv.value);
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                    // The XmlTextWriter is not flushed explicitly; the text is taken from the
                    // StringWriter after the root element is closed.
                    returnString = stringWriter.ToString();
                }
                return returnString;
            }
        }

        /// <summary>
        /// Encapsulates an SMPP 'packet' 
        /// </summary>
        public class Pdu : Object
        {
            /// <summary>
            /// Sequence number written into the PDU header, kept so the caller can match the
            /// response to this PDU.
            /// </summary>
            public long sequenceNumber = -1;
            /// <summary>
            /// Complete wire bytes, including the 4-byte length prefix.
            /// </summary>
            public byte[] packet = new byte[0];
            /// <summary>
            /// Hex text of the packet, filled only by the raw-packet encoders.
            /// </summary>
            public string pduListString = "";

            /// <summary>
            /// Constructor
            /// </summary>
            public Pdu()
            { }
        }

        /// <summary>
        /// The member name is written verbatim after "stat:" in text receipts, and it selects the
        /// message_state byte in TLV receipts.
        /// </summary>
        public enum DLRStat { DELIVRD = 0x0001, ACCEPTD = 0x0002, UNKNOWN = 0x0003 }
        /// <summary>
        /// Filled from the "stat:" word of a text receipt or from the message_state TLV's text;
        /// unrecognised words leave Unknown.
        /// </summary>
        public enum MessageState
        {
            Unknown = 0,
            Enroute = 1,
            Delivered = 2,
            Expired = 3,
            Deleted = 4,
            Undeliverable = 5,
            Accepted = 6,
            Invalid = 7,
            Rejected = 8,
            NoCredit = 9
        }

        /// <summary>
        /// SMPP Deliver_sm information
        /// </summary>
        public class SmppDeliverRecord : Object
        {
            /// <summary>
            /// Hex of the whole received PDU, set by GetSmppResponseRecord.
            /// </summary>
            public string packet = "";
            /// <summary>
            /// Derived from the top bit of command_id when decoding.
            /// </summary>
            public bool isResponse = true; // Used to indicate if this is a request or response packet
            public long commandLength = -1;
            public long commandId = -1;
            public long commandStatus = -1;
            public long sequenceNumber = -1;
            public string systemId = "";
            public string password = "";
            public string systemType = "";
            public string messageId = "";
            /// <summary>
            /// Starts as the construction time. A receipt whose done date cannot be parsed gets
            /// DateTime.MaxValue instead.
            /// </summary>
            public DateTime finalDate = DateTime.Now;
            public bool isReceipt = false;
            public MessageState messageState = MessageState.Unknown;
            /// <summary>
            /// Stays -1 unless a delivery_failure_reason TLV is decoded.
            /// </summary>
            public long errorCode = -1;
            public string errorCodeString = "";

            public SMPPVersion interfaceVersion = SMPPVersion.SMPP34;

            // Submit_sm submit_multi deliver_sm data_sm
            public string serviceType = "";
            public byte sourceAddressTon = 0x01;
            public byte sourceAddressNpi = 0x01;
            public string sourceAddress = "";
            public byte destinationAddressTon = 0x01;
            public byte destinationAddressNpi = 0x01;
            public string destinationAddress = "";
            public byte esmClass;
            public byte protocolId;
            public byte priorityFlag;
            /// <summary>
            /// DateTime.MinValue when schedule_delivery_time is empty or cannot be parsed.
            /// </summary>
            public DateTime scheduleDeliveryTime = DateTime.MinValue;
            /// <summary>
            /// Relative validity converted to seconds by DecodeSmppValidityString; 0 when the field
            /// is absent or not in relative form.
            /// </summary>
            public long validityPeriod;
            public byte registeredDelivery;
            public byte replaceIfPresentFlag;
            /// <summary>
            /// After decoding, 0xF0 has become 0, and a zero value for a non-empty message has been
            /// replaced by the receive coding's enum value.
            /// </summary>
            public byte dataCoding;
            /// <summary>
            /// Holds the byte read right after data_coding in submit_sm and deliver_sm.
            /// </summary>
            public byte smDefaultMsgIdsmLength;
            /// <summary>
            /// short_message length after clipping to the bytes actually present. A value of 0
            /// makes the decoder take the text from message_payload.
            /// </summary>
            public byte smLength;

            public string message = "";
            /// <summary>
            /// Comma-separated hex: data_coding, protocol_id, esm_class, the user data header
            /// (possibly empty), then the user data.
            /// </summary>
            public string binaryMessage = "";
            /// <summary>
            /// User data header bytes, including the leading length byte. The builders set
            /// esm_class bit 0x40 whenever this is non-empty.
            /// </summary>
            public byte[] dataHeader = new byte[0];
            public byte[] shortMessage = new byte[0];
            /// <summary>
            /// Set by DecodeMessageType to "sms.text", "sms.binary" or "sms.unicode", with ".flash"
            /// appended for flash text.
            /// </summary>
            public string messageType = "sms.text";
            /// <summary>
            /// A single message stays reference 0, part 1 of 1. The SAR TLVs or a concatenation
            /// header element replace these values.
            /// </summary>
            public int concatMessageReference = 0;
            public int concatTotalMessageParts = 1;
            public int concatMessagePart = 1;
            public string receiptMessageId = "";
            public bool usePayloadTlv = false;
            public bool statusReportRequest = false;
            public bool flash = false;

            public byte messageReference = 0x00;

            /// <summary>
            /// The decoder replaces this list; the encoders set it to the caller's list, shared by
            /// all parts.
            /// </summary>
            public TLVList tlvList = new TLVList();

            /// <summary>
            /// Converts an SmppDeliverRecord to an XML document
            /// </summary>
            /// <returns>XML string representation of the SmppDeliverRecord</returns>
            public string ToXmlString()
            {
                // Uses the same TLV element layout as TLVList.ToXmlString, so the XML TLVList
                // constructor can read the TLVs back from this document.
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                xmlWriter.Formatting = System.Xml.Formatting.Indented;

                // SMPP
                xmlWriter.WriteStartElement("SMPP");
                // The command id is written as its protocol name; unknown ids appear as "unknown".
                xmlWriter.WriteAttributeString("command-id", CommandId.GetCommandIdString(this.commandId));
                // Message is always written, even when empty, while the address elements are
                // omitted when empty.
                xmlWriter.WriteElementString("Message", this.message);
                if (this.sourceAddress != "")
                {
                    xmlWriter.WriteElementString("SourceAddress", this.sourceAddress);
                }
                if (this.destinationAddress != "")
                {
                    xmlWriter.WriteElementString("DestinationAddress", this.destinationAddress);
                }

                if (this.tlvList != null)
                {
                    foreach (TLV tlv in this.tlvList)
                    {
                        // Write TLV element
                        xmlWriter.WriteStartElement("TLV");
                        xmlWriter.WriteAttributeString("tag", "0x" + tlv.tag.ToString("X4"));
                        xmlWriter.WriteAttributeString("name", tlv.name);
                        xmlWriter.WriteAttributeString("length", tlv.length.ToString());
                        if (tlv.binaryValue != null)
                        {
                            xmlWriter.WriteElementString("BinaryValue", EncodeByteArrayToHexString(tlv.binaryValue));
                        }
                        if (tlv.value != "")
                        {
                            xmlWriter.WriteElementString("TextValue", tlv.value);
                        }

                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Input for GetSubmitSmPacket and GetDataSmPacket. The encode methods create one per
        /// message part.
        /// </summary>
        public class SmsSubmitInfo
        {
            public byte messageReference = 0x00;
            public DateTime sendTime = DateTime.Now;
            public byte dataCoding = 0x00;
            public byte messagePart = 0x00;
            public int concatenatedMessageReference = 0x00;
            /// <summary>
            /// Two hex digits. When set, the packet builders parse them into dataCoding, replacing
            /// whatever value it held.
            /// </summary>
            public string manualDataCoding = null;
            /// <summary>
            /// Stored by EncodeDataSmsSubmitPdu after validation as two hex digits.
            /// </summary>
            public string manualDataLength = null;
            public byte protocolId = 0x00;
            public byte destinationAddressTon = 0x01;
            public byte destinationAddressNpi = 0x01;
            public byte sourceAddressTon = 0x01;
            public byte sourceAddressNpi = 0x01;
            public string serviceType = "";
            public string destinationAddress = "";
            public string sourceAddress = "";
            public bool flash = false;
            public bool usePayloadTlv = false;
            /// <summary>
            /// Writes registered_delivery 1 when true and 0 when false.
            /// </summary>
            public bool statusReportRequest = true;
            public byte relativeValidity = 0xA9;
            public byte[] shortMessage = new byte[0];
            /// <summary>
            /// Header bytes placed before shortMessage by GetSmppMessageField; a non-empty header
            /// sets esm_class 0x40.
            /// </summary>
            public byte[] dataHeader = new byte[0];
            public byte maxMessageParts = 0x01;
            /// <summary>
            /// Must be set before building, because the builders write it as-is; -1 would go out as
            /// FF FF FF FF.
            /// </summary>
            public long sequenceNumber = -1;
            /// <summary>
            /// Written as a C-octet string of at most 16 characters. An empty string produces a
            /// single NUL, meaning no validity.
            /// </summary>
            public string validityPeriod = "";

            public TLVList tlvList = new TLVList();
        }

        /// <summary>
        /// Pre-increments the shared counter and wraps after 0xFFFFFFFF to 0, so the value always
        /// fits the 4-byte header field. Example: after 0xFFFFFFFF the next number is 0, then 1.
        /// </summary>
        private long GetSequenceNumber()
        {
            this.lastSequenceNumber++;
            if (this.lastSequenceNumber > 0xffffffff)
            {
                this.lastSequenceNumber = 0;
            }
            return this.lastSequenceNumber;
        }

        /// <summary>
        /// Same wrap rule as GetSequenceNumber, but on a value the caller keeps, without touching
        /// this instance.
        /// </summary>
        public static long GetNextSequenceNumber(long lastSequenceNumber)
        {
            lastSequenceNumber += 1;
            if (lastSequenceNumber > 0xffffffff)
            {
                lastSequenceNumber = 0;
            }
            return lastSequenceNumber;
        }

        public static string InsertPacketSequence(string smppPacket, long sequenceNumber)
        {
            // Works on hex text, two characters per byte, so characters 24–31 are header bytes
            // 12–15, the sequence number.
            string newPacket = smppPacket;
            // The 4-byte big-endian encoding always yields 8 hex digits. Example: sequence 7
            // becomes "00000007".
            string sequencenNumberString = EncodeByteArrayToHexString(GetSmppField(sequenceNumber, 4));
            // Packets of 16 bytes or fewer (32 hex characters or fewer) are returned unchanged.
            if (smppPacket.Length > 32)
            {
                newPacket = smppPacket.Remove(24, 8).Insert(24, sequencenNumberString);
            }
            return newPacket;
        }


        #region Methods for encoding SMPP responses/receipts

        /// <summary>
        /// Gets a SMPP generic nack response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public byte[] GetGenericNackResponsePacket(long sequenceNumber)
        {
            // Answers an unreadable request. The status is fixed to ESME_RINVCMDID, and the given
            // sequence number is echoed into the header.
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.GenericNack, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_RINVCMDID, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP enquire_link_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public byte[] GetEnquireLinkResponsePacket(long sequenceNumber)
        {
            // Shortcut for a successful status.
            return this.GetEnquireLinkResponsePacket(sequenceNumber, CommandStatus.ESME_ROK);
        }

        /// <summary>
        /// Gets a SMPP enquire_link_resp response packet with a custom status
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <returns></returns>
        public byte[] GetEnquireLinkResponsePacket(long sequenceNumber, long commandStatus)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.EnquireLinkResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP submit_sm_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public byte[] GetSubmitSmResponsePacket(long sequenceNumber, string messageId)
        {
            return this.GetSubmitSmResponsePacket(sequenceNumber, CommandStatus.ESME_ROK, messageId);
        }

        /// <summary>
        /// Gets a SMPP submit_sm_resp response packet with a custom status
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public byte[] GetSubmitSmResponsePacket(long sequenceNumber, long commandStatus, string messageId)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.SubmitSmResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            // message_id is cut to 64 characters and NUL-terminated.
            packetChunks.Add(GetSmppField(messageId, 64));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP deliver_sm_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public byte[] GetDeliverResponsePacket(long sequenceNumber)
        {
            return this.GetDeliverResponsePacket(sequenceNumber, CommandStatus.ESME_ROK);
        }

        /// <summary>
        /// Gets a SMPP deliver_sm_resp response packet with a custom status
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <returns></returns>
        public byte[] GetDeliverResponsePacket(long sequenceNumber, long commandStatus)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.DeliverSmResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            // deliver_sm_resp carries an empty message_id, which is a single NUL byte.
            packetChunks.Add(GetSmppField("", 0));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP data_sm_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public byte[] GetDataSmResponsePacket(long sequenceNumber, string messageId)
        {
            return this.GetDataSmResponsePacket(sequenceNumber, CommandStatus.ESME_ROK, "", messageId);
        }

        /// <summary>
        /// Gets a SMPP data_sm_resp response packet with a custom status
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <param name="additionalStatusInfoText">Custom description of event</param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public byte[] GetDataSmResponsePacket(long sequenceNumber, long commandStatus, string additionalStatusInfoText, string messageId)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.DataSmResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            packetChunks.Add(GetSmppField(messageId, 64));

            // The TLV is added only for non-empty text, cut to 250 characters and NUL-terminated.
            // ASCII encoding turns non-ASCII characters into '?'.
            if (additionalStatusInfoText != "")
            {
                if (additionalStatusInfoText.Length > 250)
                {
                    additionalStatusInfoText = additionalStatusInfoText.Substring(0, 250);
                }
                packetChunks.Add(GetSmppTlvField(TLV.additional_status_info_text,
                    EncodeAsciiToByteArray(additionalStatusInfoText + '\0')));
            }
            return ComposeSmppPacket(packetChunks);
        }

        #endregion

        #region Methods for encoding bind requests and responses

        /// <summary>
        /// Gets a SMPP bind_transceiver_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public byte[] GetBindTransceiverResponsePacket(long sequenceNumber, long commandStatus, string systemId)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindTransceiverResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            // system_id is cut to 15 characters plus NUL; the same limit applies to all three bind
            // responses.
            packetChunks.Add(GetSmppField(systemId, 15));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP bind_receiver_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public byte[] GetBindReceiverResponsePacket(long sequenceNumber, long commandStatus, string systemId)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindReceiverResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            packetChunks.Add(GetSmppField(systemId, 15));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP bind_transmitter_resp response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <param name="systemId"></param>
        /// <returns></returns>
        public byte[] GetBindTransmitterResponsePacket(long sequenceNumber, long commandStatus, string systemId)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindTransmitterResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));
            packetChunks.Add(GetSmppField(systemId, 15));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP bind_transceiver ("bind") request packet
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="password"></param>
        /// <param name="systemType"></param>
        /// <param name="AddrTon"></param>
        /// <param name="AddrNpi"></param>
        /// <param name="addressRange"></param>
        /// <returns></returns>
        public byte[] GetBindTransceivePacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi, string addressRange)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindTransceiver, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            // Every bind request takes a new number from the shared counter.
            packetChunks.Add(GetSmppField(GetSequenceNumber(), 4));
            // system_id and password are cut to 80 characters each and followed by NUL.
            packetChunks.Add(GetSmppField(systemId, 80));
            packetChunks.Add(GetSmppField(password, 80));
            packetChunks.Add(GetSmppField(systemType, 12));
            // interface_version comes from the configured protocol version byte.
            packetChunks.Add(GetSmppField((byte)this.smppVersion));
            packetChunks.Add(GetSmppField(AddrTon));
            packetChunks.Add(GetSmppField(AddrNpi));
            // address_range is cut to 40 characters plus NUL.
            packetChunks.Add(GetSmppField(addressRange, 40));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP bind_transmitter ("bind") packet
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="password"></param>
        /// <param name="systemType"></param>
        /// <param name="AddrTon"></param>
        /// <param name="AddrNpi"></param>
        /// <returns></returns>
        public byte[] GetBindTransmitPacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindTransmitter, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            packetChunks.Add(GetSmppField(GetSequenceNumber(), 4));
            packetChunks.Add(GetSmppField(systemId, 80));
            packetChunks.Add(GetSmppField(password, 80));
            packetChunks.Add(GetSmppField(systemType, 12));
            packetChunks.Add(GetSmppField((byte)this.smppVersion));
            packetChunks.Add(GetSmppField(AddrTon));
            packetChunks.Add(GetSmppField(AddrNpi));
            // bind_transmitter always sends an empty address_range.
            packetChunks.Add(GetSmppField("", 40));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP bind_receiver ("bind") packet
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="password"></param>
        /// <param name="systemType"></param>
        /// <param name="AddrTon"></param>
        /// <param name="AddrNpi"></param>
        /// <param name="addressRange"></param>
        /// <returns></returns>
        public byte[] GetBindReceivePacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi, string addressRange)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.BindReceiver, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            packetChunks.Add(GetSmppField(GetSequenceNumber(), 4));
            packetChunks.Add(GetSmppField(systemId, 80));
            packetChunks.Add(GetSmppField(password, 80));
            packetChunks.Add(GetSmppField(systemType, 12));
            packetChunks.Add(GetSmppField((byte)this.smppVersion));
            packetChunks.Add(GetSmppField(AddrTon));
            packetChunks.Add(GetSmppField(AddrNpi));
            packetChunks.Add(GetSmppField(addressRange, 40));

            return ComposeSmppPacket(packetChunks);
        }

        #endregion

        #region Methods for encoding miscellaneous requests

        /// <summary>
        /// Gets a SMPP unbind ("disconnect") request packet
        /// </summary>
        /// <returns></returns>
        public byte[] GetUnbindPacket()
        {
            // unbind has only a header; the sequence number comes from the shared counter.
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.Unbind, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            packetChunks.Add(GetSmppField(GetSequenceNumber(), 4));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP unbind_resp ("disconnect") response packet
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public byte[] GetUnbindResponsePacket(long sequenceNumber)
        {
            return this.GetUnbindResponsePacket(sequenceNumber, CommandStatus.ESME_ROK);
        }

        /// <summary>
        /// Gets a SMPP unbind_resp ("disconnect") response packet with a custon status
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="commandStatus"></param>
        /// <returns></returns>
        public byte[] GetUnbindResponsePacket(long sequenceNumber, long commandStatus)
        {
            ArrayList packetChunks = new ArrayList();
            packetChunks.Add(GetSmppField(CommandId.UnbindResp, 4));
            packetChunks.Add(GetSmppField(commandStatus, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Gets a SMPP enquire_link ("ping") request packet
        /// </summary>
        /// <param name="sequenceNumber">Holds the sequence number that was generated for the packet</param>
        /// <returns></returns>
        public byte[] GetEnquireLinkPacket(ref long sequenceNumber)
        {
            ArrayList packetChunks = new ArrayList();
            // The generated number is returned through the ref parameter, so the caller can match
            // the enquire_link_resp.
            sequenceNumber = GetSequenceNumber();
            packetChunks.Add(GetSmppField(CommandId.EnquireLink, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            packetChunks.Add(GetSmppField(sequenceNumber, 4));

            return ComposeSmppPacket(packetChunks);
        }

        #endregion

        #region Methods for encoding SMS Submit packets

        /// <summary>
        /// Gets a SMPP submit_sm ("text/binary SMS") request packet
        /// </summary>
        /// <param name="smsSubmit">Object containing information about the packet to build</param>
        /// <returns></returns>
        public byte[] GetSubmitSmPacket(SmsSubmitInfo smsSubmit)
        {
            // Builds the submit_sm body in field order. The sequence number is taken from
            // smsSubmit and is not generated here.
            ArrayList packetChunks = new ArrayList();

            packetChunks.Add(GetSmppField(CommandId.SubmitSm, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            // Sequence number
            packetChunks.Add(GetSmppField(smsSubmit.sequenceNumber, 4));

            // Service type
            packetChunks.Add(GetSmppField(smsSubmit.serviceType, 5));
            // TON and NPI are written as one byte each.
            packetChunks.Add(GetSmppField((long)smsSubmit.sourceAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsSubmit.sourceAddressNpi, 1));
            // Addresses are cut to 20 characters and NUL-terminated.
            packetChunks.Add(GetSmppField(smsSubmit.sourceAddress, 20));
            packetChunks.Add(GetSmppField((long)smsSubmit.destinationAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsSubmit.destinationAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsSubmit.destinationAddress, 20));

            // Esm class (Store/Forward, Datagram/Transaction, UDH present?)
            if (smsSubmit.dataHeader.Length == 0)
            {
                packetChunks.Add(GetSmppField(0x00, 1)); // No UDH
            }
            else
            {
                // Bit 0x40 of esm_class tells the receiver that the message field begins with
                // dataHeader.
                packetChunks.Add(GetSmppField(0x40, 1)); // UDH
            }

            // Protocol id (0 or networkspecific)
            packetChunks.Add(GetSmppField(smsSubmit.protocolId, 1));
            // Priority flag
            packetChunks.Add(GetSmppField(0x00, 1));
            // Scheduled delivery time
            packetChunks.Add(GetSmppField(0x00, 1));
            // Validity period
            packetChunks.Add(GetSmppField(smsSubmit.validityPeriod, 16));
            // Registered delivery
            packetChunks.Add(GetSmppField(smsSubmit.statusReportRequest ? 1 : 0, 1));
            // Replace if present flag
            packetChunks.Add(GetSmppField(0x00, 1));

            // A manual coding overwrites dataCoding on the caller's object. An unparsable value is
            // ignored and the existing byte is kept.
            if(smsSubmit.manualDataCoding != null && smsSubmit.manualDataCoding != "")
            {
                try
                {
                    smsSubmit.dataCoding = Convert.ToByte(smsSubmit.manualDataCoding, 16);
                }
                catch { }
            }
            // Data coding
            packetChunks.Add(GetSmppField(smsSubmit.dataCoding, 1));
            // Default message id
            packetChunks.Add(GetSmppField(0x00, 1));

            // Message length
            byte[] field = GetSmppMessageField(smsSubmit.shortMessage, smsSubmit.dataHeader);

            // With the payload TLV, sm_length is 0 and header plus text travel in message_payload,
            // whose 2-byte length permits more than 255 bytes. Otherwise sm_length is a single
            // byte, of which GetSmppField keeps only the low byte of field.Length.
            if (smsSubmit.usePayloadTlv)
            {
                // Message Length - always 0
                packetChunks.Add(GetSmppField(0x00, 1));
                // Message
                packetChunks.Add(GetSmppTlvField(TLV.message_payload, field));
            }
            else
            {
                // Message Length
                packetChunks.Add(GetSmppField(field.Length, 1));
                // Message
                packetChunks.Add(field);
            }

            // SMPP 3.3 has no optional parameters, so the caller's TLVs are left out for that
            // version.
            if (this.smppVersion != 0x33)
            {
                // SMPP v34 and v50 optional parameters
                if (smsSubmit.tlvList != null)
                {
                    foreach (TLV tlv in smsSubmit.tlvList)
                    {
                        // Each TLV's wire length is recomputed from binaryValue; its length field
                        // is not used.
                        packetChunks.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
                    }
                }
            }
            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// Deliver-side counterpart of GetSubmitSmPacket. service_type and validity are empty, and
        /// esm_class also carries the receipt flag.
        /// </summary>
        public byte[] GetDeliverSmPacket(SmppDeliverRecord smsDeliver)
        {
            ArrayList packetChunks = new ArrayList();
            byte[] field;
            byte esmClass = 0x00;

            packetChunks.Add(GetSmppField(CommandId.DeliverSm, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            packetChunks.Add(GetSmppField(smsDeliver.sequenceNumber, 4));

            // Service type
            packetChunks.Add(GetSmppField("", 5));
            packetChunks.Add(GetSmppField((long)smsDeliver.sourceAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsDeliver.sourceAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsDeliver.sourceAddress, 20));
            packetChunks.Add(GetSmppField((long)smsDeliver.destinationAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsDeliver.destinationAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsDeliver.destinationAddress, 20));

            // Esm class
            if (smsDeliver.dataHeader.Length == 0)
            {
                // esm_class 0x04 marks a delivery receipt.
                esmClass = smsDeliver.isReceipt ? (byte)0x04 : (byte)0x00;
            }
            else
            {
                // A receipt with a header combines both bits: 0x04 | 0x40 = 0x44.
                esmClass = smsDeliver.isReceipt ? (byte)0x44 : (byte)0x40;
            }
            packetChunks.Add(GetSmppField(esmClass, 1));

            // Protocol id (0 or networkspecific)
            packetChunks.Add(GetSmppField(smsDeliver.protocolId, 1));
            // Priority flag
            packetChunks.Add(GetSmppField(0x00, 1));
            // Scheduled delivery time
            packetChunks.Add(GetSmppField(0x00, 1));
            // Validity period
            packetChunks.Add(GetSmppField(0x00, 1));
            // Registered delivery
            packetChunks.Add(GetSmppField(smsDeliver.statusReportRequest ? 1 : 0, 1));
            // Replace if present flag
            packetChunks.Add(GetSmppField(0x00, 1));
            // Data coding
            packetChunks.Add(GetSmppField(smsDeliver.dataCoding, 1));
            // Default message id
            packetChunks.Add(GetSmppField(0x00, 1));

            // Message length
            field = GetSmppMessageField(smsDeliver.shortMessage, smsDeliver.dataHeader);

            // Same payload choice as in GetSubmitSmPacket: either sm_length 0 with
            // message_payload, or a one-byte sm_length with the bytes inline.
            if (smsDeliver.usePayloadTlv)
            {
                // Message Length - always 0
                packetChunks.Add(GetSmppField(0x00, 1));
                // Message
                packetChunks.Add(GetSmppTlvField(TLV.message_payload, field));
            }
            else
            {
                // Message Length
                packetChunks.Add(GetSmppField(field.Length, 1));
                // Message
                packetChunks.Add(field);
            }

            // As for submit_sm, TLVs are written only for protocol versions other than 3.3.
            if (this.smppVersion != 0x33)
            {
                // SMPP v34 and v50 optional parameters
                if (smsDeliver.tlvList != null)
                {
                    foreach (TLV tlv in smsDeliver.tlvList)
                    {
                        packetChunks.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
                    }
                }
            }
            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// data_sm has no protocol_id, priority, schedule, validity or sm_length fields. After
        /// data_coding the message always goes in message_payload, and TLVs are appended whatever
        /// the protocol version.
        /// </summary>
        public byte[] GetDataSmPacket(SmsSubmitInfo smsSubmit)
        {
            ArrayList packetChunks = new ArrayList();

            packetChunks.Add(GetSmppField(CommandId.DataSm, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            // Sequence number
            packetChunks.Add(GetSmppField(smsSubmit.sequenceNumber, 4));

            // Service type
            packetChunks.Add(GetSmppField("", 5));
            packetChunks.Add(GetSmppField((long)smsSubmit.sourceAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsSubmit.sourceAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsSubmit.sourceAddress, 20));
            packetChunks.Add(GetSmppField((long)smsSubmit.destinationAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsSubmit.destinationAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsSubmit.destinationAddress, 20));

            // Esm class (Store/Forward, Datagram/Transaction, UDH present?)
            if (smsSubmit.dataHeader.Length == 0)
            {
                packetChunks.Add(GetSmppField(0x00, 1)); // No UDH
            }
            else
            {
                packetChunks.Add(GetSmppField(0x40, 1)); // UDH
            }
            // Registered delivery
            packetChunks.Add(GetSmppField(smsSubmit.statusReportRequest ? 1 : 0, 1));

            // Same manual data_coding override as in GetSubmitSmPacket, changing the caller's
            // object.
            if (smsSubmit.manualDataCoding != null && smsSubmit.manualDataCoding != "")
            {
                try
                {
                    smsSubmit.dataCoding = Convert.ToByte(smsSubmit.manualDataCoding, 16);
                }
                catch { }
            }
            // Data coding
            packetChunks.Add(GetSmppField(smsSubmit.dataCoding, 1));

            // Header and text are joined into one message_payload TLV, so the UDHI bit set above
            // still applies to its start.
            packetChunks.Add(GetSmppTlvField(TLV.message_payload, 
                GetSmppMessageField(smsSubmit.shortMessage, smsSubmit.dataHeader)));

            // SMPP v34 and v50 optional parameters
            if (smsSubmit.tlvList != null)
            {
                foreach (TLV tlv in smsSubmit.tlvList)
                {
                    packetChunks.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
                }
            }

            return ComposeSmppPacket(packetChunks);
        }

        /// <summary>
        /// data_sm built from a deliver record, with the receipt bit in esm_class as in
        /// GetDeliverSmPacket.
        /// </summary>
        public byte[] GetDataSmPacket(SmppDeliverRecord smsDeliver)
        {
            ArrayList packetChunks = new ArrayList();
            byte esmClass = 0x00;
            
            packetChunks.Add(GetSmppField(CommandId.DataSm, 4));
            packetChunks.Add(GetSmppField(CommandStatus.ESME_ROK, 4));
            // Sequence number
            packetChunks.Add(GetSmppField(smsDeliver.sequenceNumber, 4));

            // Service type
            packetChunks.Add(GetSmppField("", 5));
            packetChunks.Add(GetSmppField((long)smsDeliver.sourceAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsDeliver.sourceAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsDeliver.sourceAddress, 20));
            packetChunks.Add(GetSmppField((long)smsDeliver.destinationAddressTon, 1));
            packetChunks.Add(GetSmppField((long)smsDeliver.destinationAddressNpi, 1));
            packetChunks.Add(GetSmppField(smsDeliver.destinationAddress, 20));

            // Esm class (Store/Forward, Datagram/Transaction, UDH present?)
            if (smsDeliver.dataHeader.Length == 0)
            {
                esmClass = smsDeliver.isReceipt ? (byte)0x04 : (byte)0x00;
            }
            else
            {
                esmClass = smsDeliver.isReceipt ? (byte)0x44 : (byte)0x40;
            }
            packetChunks.Add(GetSmppField(esmClass, 1));
            // registered_delivery follows the record's statusReportRequest.
            packetChunks.Add(GetSmppField(smsDeliver.statusReportRequest ? 1 : 0, 1));

            packetChunks.Add(GetSmppField(smsDeliver.dataCoding, 1));

            packetChunks.Add(GetSmppTlvField(TLV.message_payload,
                GetSmppMessageField(smsDeliver.shortMessage, smsDeliver.dataHeader)));

            // SMPP v34 and v50 optional parameters
            if (smsDeliver.tlvList != null)
            {
                foreach (TLV tlv in smsDeliver.tlvList)
                {
                    packetChunks.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
                }
            }

            return ComposeSmppPacket(packetChunks);
        }

        #endregion

        /// <summary>
        /// The total counts the 4-byte length field itself. Example: enquire_link has three 4-byte
        /// fields, so the length is 4 + 12 = 16, written as 00 00 00 10.
        /// </summary>
        private byte[] ComposeSmppPacket(ArrayList fieldList)
        {
            byte[] packet = new byte[0]; // Completed packet
            int packetLength = 4; // Start at 4 (bytes for include packet length field itself)
            int bytePos = 0; // For assembling the packet

            foreach (byte[] field in fieldList)
            {
                // Add to total packet length
                packetLength += field.Length;
            }

            packet = new byte[packetLength];

            // Insert packet length at start
            fieldList.Insert(0, GetSmppField(packetLength, 4));
            // The length chunk was inserted into the caller's list, which is therefore modified;
            // every builder creates a fresh list per call.
            foreach (byte[] field in fieldList)
            {
                // Merge packet
                field.CopyTo(packet, bytePos);
                bytePos += field.Length;
            }

            return packet;
        }

        #region Methods for encoding SMPP fields
        /// <summary>
        /// A single raw byte with no terminator.
        /// </summary>
        private static byte[] GetSmppField(byte fieldValue)
        {
            return new byte[1] { fieldValue };
        }

        /// <summary>
        /// Writes a big-endian fixed-width integer. BitConverter gives 8 bytes in machine order; on
        /// a little-endian machine the reversal makes them big-endian, and the last fieldLength
        /// bytes are kept. Examples: 5 at width 4 gives 00 00 00 05, and 0x1234 at width 1 keeps
        /// only 34.
        /// </summary>
        private static byte[] GetSmppField(long fieldValue, int fieldLength)
        {
            byte[] encodedValue = new byte[fieldLength];
            // Convert integer to byte array
            byte[] tempArray = BitConverter.GetBytes(fieldValue);
            Array.Reverse(tempArray);

            // Copy byte array into array of correct length, with padding if necessary
            if (tempArray.Length > fieldLength)
            {
                Array.ConstrainedCopy(tempArray, tempArray.Length - fieldLength, encodedValue, 0, fieldLength);
            }
            else
            {
                // Reached only for widths of 8 or more; the value is right-aligned and padded with
                // leading zero bytes.
                tempArray.CopyTo(encodedValue, fieldLength - tempArray.Length);
            }
            return encodedValue;
        }

        /// <summary>
        /// Writes a C-octet string: at most fieldLength characters followed by NUL. Example: "abc"
        /// at width 15 gives 61 62 63 00, and an empty string gives a single 00. Non-ASCII
        /// characters become '?'.
        /// </summary>
        private static byte[] GetSmppField(string fieldValue, int fieldLength)
        {
            byte[] encodedValue;
            ASCIIEncoding encoder = new ASCIIEncoding();

            // The limit counts characters, so the encoded field can be fieldLength + 1 bytes long.
            if (fieldValue.Length > fieldLength)
            {
                fieldValue = fieldValue.Substring(0, fieldLength);
            }

            // Allocate string length + null terminator
            encodedValue = new byte[fieldValue.Length + 1];

            encoder.GetBytes(fieldValue).CopyTo(encodedValue, 0);
            // Null-terminator is default, no need to set it explicitly

            return encodedValue;
        }

        /// <summary>
        /// Header first, then message: the order the UDHI bit implies.
        /// </summary>
        private static byte[] GetSmppMessageField(byte[] message, byte[] dataHeader)
        {
            byte[] field = new byte[0];

            field = new byte[message.Length + dataHeader.Length];
            Array.Copy(dataHeader, field, dataHeader.Length);
            Array.ConstrainedCopy(message, 0, field, dataHeader.Length, message.Length);

            return field;
        }

        /// <summary>
        /// TLV wire layout: 2-byte tag, 2-byte length, then the value. Example: tag 0x0424 with a
        /// 3-byte value gives 04 24 00 03 followed by the three bytes.
        /// </summary>
        private static byte[] GetSmppTlvField(int tag, byte[] value)
        {
            byte[] tlvField = new byte[value.Length + 4];
            byte[] tagField = GetSmppField(tag, 2);
            byte[] lengthField = GetSmppField(value.Length, 2);
            tagField.CopyTo(tlvField, 0);
            lengthField.CopyTo(tlvField, 2);
            value.CopyTo(tlvField, 4);

            return tlvField;
        }

        #endregion

        public SmppDeliverRecord GetSmppResponseRecord(byte[] packet)
        {
            // Returns null for a null or empty packet. Any decoding error, including an unknown
            // command, is rethrown wrapped together with the packet's hex.
            SmppDeliverRecord record = null;
            int pos;
            string tempString;
            // Decoded information
            byte[] message = null;
            byte[] userData = new byte[0];
            byte[] userDataHeader = null;
            bool isFlash = false;

            try
            {
                if (packet != null && packet.Length > 0)
                {
                    record = new SmppDeliverRecord();

                    // Hex copy of the whole PDU, without separators.
                    record.packet = BitConverter.ToString(packet).Replace("-", "");
                    // Header layout: command_length at 0, command_id at 4, command_status at 8,
                    // sequence_number at 12, body from 16. The length field is not compared with
                    // packet.Length.
                    record.commandId = this.DecodeSmppField(packet, 4, 4);
                    // Any id with the top bit set counts as a response, including generic_nack.
                    record.isResponse = (record.commandId >= 0x80000000);
                    record.commandStatus = this.DecodeSmppField(packet, 8, 4);
                    record.sequenceNumber = this.DecodeSmppField(packet, 12, 4);

                    // Bind_transceiver/transmitter/receiver request
                    if (record.commandId == CommandId.BindTransceiver || record.commandId == CommandId.BindTransmitter
                        || record.commandId == CommandId.BindReceiver)
                    {
                        // Each C-octet string moves the position on by its length plus one for the
                        // NUL.
                        record.systemId = this.DecodeSmppStringField(packet, 16);
                        pos = 16 + (record.systemId.Length + 1);
                        record.password = this.DecodeSmppStringField(packet, pos);
                        pos += (record.password.Length + 1);
                        record.systemType = this.DecodeSmppStringField(packet, pos);
                        pos += (record.systemType.Length + 1);
                        // The interface_version byte follows system_type. A packet that ends
                        // before it throws and is reported as a decoding error.
                        switch ((int)packet[pos])
                        {
                            case (int)0x33:
                                record.interfaceVersion = SMPPVersion.SMPP33;
                                break;
                            case (int)0x50:
                                record.interfaceVersion = SMPPVersion.SMPP50;
                                break;
                            default:
                                record.interfaceVersion = SMPPVersion.SMPP34;
                                break;
                        }
                    }
                        // Bind_transceiver/transmitter/receiver response
                    else if (record.commandId == CommandId.BindTransceiverResp
                             || record.commandId == CommandId.BindTransmitterResp
                             || record.commandId == CommandId.BindReceiverResp)
                    {
                        // A bind response body holds only system_id.
                        record.systemId = this.DecodeSmppStringField(packet, 16);
                    }
                        // Unbind_resp
                    else if (record.commandId == CommandId.UnbindResp)
                    {
                    }
                        // Submit_sm response
                    else if (record.commandId == CommandId.SubmitSmResp)
                    {
                        // message_id is read only for a successful response; error responses leave
                        // it empty.
                        if (record.commandStatus == CommandStatus.ESME_ROK)
                        {
                            record.messageId = this.DecodeSmppStringField(packet, 16);
                        }
                    }
                        // Data_sm response
                    else if (record.commandId == CommandId.DataSmResp)
                    {
                        pos = 16;
                        if (record.commandStatus == CommandStatus.ESME_ROK)
                        {
                            record.messageId = this.DecodeSmppStringField(packet, pos);
                        }

                        // The message_id string is skipped even for error responses, so the TLVs
                        // after it are read from the right offset.
                        pos = pos + (this.DecodeSmppStringField(packet, pos).Length + 1);
                        // Optional fields
                        record.tlvList = this.DecodeTlvList(packet, pos);

                        if (record.commandStatus != CommandStatus.ESME_ROK)
                        {
                            // For a failure, the text from additional_status_info_text becomes
                            // errorCodeString.
                            TLV tlv = GetTlv(record.tlvList, TLV.additional_status_info_text);
                            if (tlv != null)
                            {
                                record.errorCodeString = tlv.ToCString();
                            }
                        }
                    }
                        // Submit_sm, data_sm, or deliver_sm
                    else if(record.commandId == CommandId.DeliverSm || 
                        record.commandId == CommandId.SubmitSm || record.commandId == CommandId.DataSm)
                    {
                        pos = 16;

                        // The body starts with service_type, a C-octet string.
                        record.serviceType = this.DecodeSmppStringField(packet, pos);
                        pos = pos + record.serviceType.Length + 1;
                        record.sourceAddressTon = (byte)this.DecodeSmppField(packet, pos++, 1);
                        record.sourceAddressNpi = (byte)this.DecodeSmppField(packet, pos++, 1);
                        record.sourceAddress = this.DecodeSmppStringField(packet, pos);
                        pos = pos + (record.sourceAddress.Length + 1);
                        // TON 1 is shown with a leading '+', the same form ParseDestinationAddress
                        // turns back into TON 1 for replies.
                        if (record.sourceAddressTon == 0x01)
                        {
                            record.sourceAddress = "+" + record.sourceAddress;
                        }
                        record.destinationAddressTon = (byte)this.DecodeSmppField(packet, pos++, 1);
                        record.destinationAddressNpi = (byte)this.DecodeSmppField(packet, pos++, 1);
                        record.destinationAddress = this.DecodeSmppStringField(packet, pos);
                        pos = pos + (record.destinationAddress.Length + 1);
                        if (record.destinationAddressTon == 0x01)
                        {
                            record.destinationAddress = "+" + record.destinationAddress;
                        }

                        record.esmClass = (byte)this.DecodeSmppField(packet, pos++, 1);
                        
                        // data_sm has only registered_delivery and data_coding after esm_class, so
                        // smLength stays 0 and the text can only come from message_payload.
                        if(record.commandId == CommandId.DataSm)
                        {
                            record.registeredDelivery = (byte)this.DecodeSmppField(packet, pos++, 1);
                            record.dataCoding = (byte)this.DecodeSmppField(packet, pos++, 1);
                            if (record.dataCoding == 0xF0) // Flash messages are sent with Data Coding = 11110000 (F0 hex)
                            {
                                // 0xF0 is reduced to 0, so the text is decoded with the default
                                // receive coding, and the flash flag is carried into messageType
                                // instead.
                                record.dataCoding = 0x00;
                                isFlash = true;
                            }
                        }
                        else // Submit_sm / deliver_sm
                        {
                            record.protocolId = (byte)this.DecodeSmppField(packet, pos++, 1);
                            record.priorityFlag = (byte)this.DecodeSmppField(packet, pos++, 1);
                            tempString = this.DecodeSmppStringField(packet, pos);
                            // An empty or unparsable schedule gives DateTime.MinValue.
                            record.scheduleDeliveryTime = this.DecodeSmppDate(tempString);
                            pos = pos + (tempString.Length + 1);
                            tempString = this.DecodeSmppStringField(packet, pos);
                            // Only relative strings ending in 'R' give seconds; absolute times
                            // give 0.
                            record.validityPeriod = this.DecodeSmppValidityString(tempString);
                            pos = pos + (tempString.Length + 1);

                            record.registeredDelivery = (byte)this.DecodeSmppField(packet, pos++, 1);
                            record.replaceIfPresentFlag = (byte)this.DecodeSmppField(packet, pos++, 1);
                            record.dataCoding = (byte)this.DecodeSmppField(packet, pos++, 1);
                            if (record.dataCoding == 0xF0) // Flash messages are sent with Data Coding = 11110000 (F0 hex)
                            {
                               record.dataCoding = 0x00;
                               isFlash = true;
                            }
                            record.smDefaultMsgIdsmLength = (byte)this.DecodeSmppField(packet, pos++, 1);
                            record.smLength = (byte)this.DecodeSmppField(packet, pos++, 1);
                            // A declared length larger than the remaining bytes is clipped, so the
                            // copy stays inside the packet. The clipped value is also what the
                            // 7-bit decoder later uses as its length.
                            if(record.smLength > 0)
                            {
                                // Check that the encoded length is within the available data in the packet
                                if (record.smLength > (packet.Length - pos))
                                {
                                    record.smLength = (byte)(packet.Length - pos);
                                }

                                message = new byte[record.smLength];
                                Array.ConstrainedCopy(packet, pos, message, 0, record.smLength);
                            }
                            // Skips past short_message, so that TLV parsing starts right after it.
                            pos += record.smLength;
                        }

                        // Optional fields
                        record.tlvList = this.DecodeTlvList(packet, pos);


                        // An empty short_message falls back to message_payload. GetTlvValue
                        // returns a copy, or null when the TLV is absent.
                        if(record.smLength == 0)
                        {
                            message = GetTlvValue(record.tlvList, TLV.message_payload);
                        }

                        // Concatenated messages
                        TLV tlv = GetTlv(record.tlvList, TLV.sar_msg_ref_num);
                        // SAR TLVs give the concatenation details first; a concatenation element
                        // in the user data header, checked below, overrides them.
                        if (tlv != null)
                        {
                            record.concatMessageReference = tlv.ToInt32();
                        }
                        tlv = GetTlv(record.tlvList, TLV.sar_total_segments);
                        if (tlv != null)
                        {
                            record.concatTotalMessageParts = tlv.ToInt32();
                        }
                        tlv = GetTlv(record.tlvList, TLV.sar_segment_seqnum);
                        if (tlv != null)
                        {
                            record.concatMessagePart = tlv.ToInt32();
                        }
                        
                        // Header parsing and text decoding happen only when there are message
                        // bytes, from either source.
                        if(message != null && message.Length > 0)
                        {
                            // Check for (and strip) optional user_data_header
                            if ((record.esmClass & 0x40) == 0x40) // UDH indicator set
                            {
                                // Check that there is enough data for user_data_header field
                                if (message.Length >= message[0] + 1)
                                {
                                    // The first byte is the header length without itself, so the
                                    // header spans message[0] + 1 bytes. Example: 05 00 03 2A 02
                                    // 01 is a 6-byte header.
                                    userDataHeader = new byte[message[0] + 1];
                                    Array.Copy(message, userDataHeader, (message[0] + 1));

                                    // Check for concatenation info in Udh
                                    byte[] concatInfo = GetUdhTlvValue(userDataHeader, 0x00);
                                    // Element 0x00 carries an 8-bit reference, the total and the
                                    // part number. Example: 2A 02 01 means reference 42, part 1 of
                                    // 2.
                                    if (concatInfo != null && concatInfo.Length == 3)
                                    {
                                        record.concatMessageReference = concatInfo[0];
                                        record.concatTotalMessageParts = concatInfo[1];
                                        record.concatMessagePart = concatInfo[2];
                                    }
                                    concatInfo = GetUdhTlvValue(userDataHeader, 0x08);
                                    // Element 0x08 carries a 16-bit reference. Example: 12 34 03
                                    // 02 means reference 0x1234 = 4660, part 2 of 3.
                                    if (concatInfo != null && concatInfo.Length == 4)
                                    {
                                        record.concatMessageReference = concatInfo[0] * 256 + concatInfo[1];
                                        record.concatTotalMessageParts = concatInfo[2];
                                        record.concatMessagePart = concatInfo[3];
                                    }

                                    // userData is the message with the header removed.
                                    userData = new byte[message.Length - (message[0] + 1)];
                                    Array.ConstrainedCopy(message, message[0] + 1, userData, 0, userData.Length);
                                }
                                else
                                {
                                    // If the header length byte claims more bytes than exist,
                                    // nothing is stripped and the whole message is treated as user
                                    // data.
                                    userData = new byte[message.Length];
                                    message.CopyTo(userData, 0);
                                }
                            }
                            else
                            {
                                userData = new byte[message.Length];
                                message.CopyTo(userData, 0);
                            }
                            // binaryMessage keeps the data_coding byte as received, before the
                            // substitution below. Example: "00,00,40,0500032A0201," followed by
                            // the user data hex.
                            record.binaryMessage = EncodeByteToHexString(record.dataCoding) + ",";
                            record.binaryMessage = record.binaryMessage + EncodeByteToHexString(record.protocolId) + ",";
                            record.binaryMessage = record.binaryMessage + EncodeByteToHexString(record.esmClass) + ",";
                            if (userDataHeader != null)
                            {
                                record.binaryMessage += EncodeByteArrayToHexString(userDataHeader);
                            }
                            record.binaryMessage += ",";
                            record.binaryMessage += EncodeByteArrayToHexString(userData);

                            // Default char encodings only applies for text data
                            if (record.dataCoding == 0x00) {
                                // A zero data_coding becomes the receive coding's enum value, for
                                // example Iso88591 = 3. DecodeMessage's text branch then picks the
                                // table from defaultTextCodingReceive.
                                record.dataCoding = (byte)defaultTextCodingReceive;
                            }
                        }

                        // Bits 2–5 of esm_class give the message type, and 0x04 or 0x08 marks a
                        // receipt. Example: 0x44 & 0x3C = 0x04.
                        if ((record.esmClass & 0x3C) == 0x04 || (record.esmClass & 0x3C) == 0x08)
                        {
                            record.isReceipt = true;

                            // Decode message first so we can use it in case we don't have any TLVList fields
                            if (message != null && message.Length > 0)
                            {
                                // Receipts with binary coding 2 or 4 are decoded with coding 0, so
                                // they come out as text for the field searches below rather than
                                // as hex.
                                if (record.dataCoding == 0x02 || record.dataCoding == 0x04)
                                {
                                    record.message = DecodeMessage(userData, message, userDataHeader, record.smLength, 0x00);
                                }
                                else
                                {
                                    record.message = DecodeMessage(userData, message, userDataHeader, record.smLength, record.dataCoding);
                                }
                                // Receipts get a messageType as well, using the coding chosen
                                // above.
                                record.messageType = DecodeMessageType(userDataHeader, record.dataCoding, isFlash);

                                // Extract some values from the message
                                record.messageId = DecodeReceiptField(record.message, "id:");
                                // Try second variant (with space)
                                if (record.messageId == "")
                                {
                                    // Receipt fields are space-terminated "name:value" tokens
                                    // matched case-insensitively. "id:" directly followed by a
                                    // space gives an empty value, so the spaced form is tried
                                    // next.
                                    record.messageId = DecodeReceiptField(record.message, "id: ");                   
                                }

                                // The match is case-insensitive on the value too; unrecognised
                                // words leave messageState as Unknown.
                                tempString = DecodeReceiptField(record.message, "stat:").ToUpperInvariant();
                                if (tempString == "ENROUTE")
                                    record.messageState = MessageState.Enroute;
                                if (tempString == "DELIVRD")
                                    record.messageState = MessageState.Delivered;
                                if (tempString == "ACCEPTD")
                                    record.messageState = MessageState.Accepted;
                                if (tempString == "EXPIRED")
                                    record.messageState = MessageState.Expired;
                                if (tempString == "DELETED")
                                    record.messageState = MessageState.Deleted;
                                if (tempString == "UNDELIV")
                                    record.messageState = MessageState.Undeliverable;
                                if (tempString == "UNKNOWN")
                                    record.messageState = MessageState.Unknown;
                                if (tempString == "REJECTD")
                                    record.messageState = MessageState.Rejected;
                                if (tempString == "NOCRED")
                                    record.messageState = MessageState.NoCredit;

                                // The err: value is kept as text, for example "000".
                                record.errorCodeString = DecodeReceiptField(record.message, "err:");

                                // The done date is parsed with DecodeSmppDate, so the default
                                // yyMMddHHmm form from GetReceiptString is read as a ten-character
                                // date.
                                tempString = DecodeReceiptField(record.message, "done date:");
                                record.finalDate = DecodeSmppDate(tempString);
                                // An unparsable done date becomes MaxValue, which GetReceiptString
                                // treats as "now".
                                if (record.finalDate == DateTime.MinValue)
                                {
                                    record.finalDate = DateTime.MaxValue;
                                }
                            }

                            // The following TLVs may be present in deliver_sm and data_sm
                            if (GetTlv(record.tlvList, TLV.receipted_message_id) != null)
                            {
                                // TLVs are applied after the text fields, so they override the id,
                                // state and error found in the text.
                                tlv = GetTlv(record.tlvList, TLV.receipted_message_id);
                                // The value set by the TLV constructor is the id without its NUL.
                                record.messageId = tlv.value;
                            }
                            if (GetTlv(record.tlvList, TLV.message_state) != null)
                            {
                                tlv = GetTlv(record.tlvList, TLV.message_state);
                                // Compares the status words produced by the TLV constructor; codes
                                // it leaves empty change nothing.
                                tempString = tlv.value;
                                if (tempString == "ENROUTE")
                                    record.messageState = MessageState.Enroute;
                                if (tempString == "DELIVRD")
                                    record.messageState = MessageState.Delivered;
                                if (tempString == "ACCEPTD")
                                    record.messageState = MessageState.Accepted;
                                if (tempString == "EXPIRED")
                                    record.messageState = MessageState.Expired;
                                if (tempString == "DELETED")
                                    record.messageState = MessageState.Deleted;
                                if (tempString == "UNDELIV")
                                    record.messageState = MessageState.Undeliverable;
                                if (tempString == "UNKNOWN")
                                    record.messageState = MessageState.Unknown;
                                if (tempString == "REJECTD")
                                    record.messageState = MessageState.Rejected;
                                if (tempString == "NOCRED")
                                    record.messageState = MessageState.NoCredit;
                            }

                            // The following TLVs may be present in deliver_sm and data_sm
                            if (GetTlv(record.tlvList, TLV.delivery_failure_reason) != null)
                            {
                                tlv = GetTlv(record.tlvList, TLV.delivery_failure_reason);
                                if (tlv != null)
                                {
                                    // The constructor puts "-1" for a reason that is not one byte
                                    // long, so the conversion succeeds and errorCode becomes -1.
                                    record.errorCode = Convert.ToInt32(tlv.value);
                                }
                            }
                            if (GetTlv(record.tlvList, TLV.network_error_code) != null)
                            {
                                tlv = GetTlv(record.tlvList, TLV.network_error_code);
                                if (tlv != null)
                                {
                                    // Only replace receipt value if it has a value
                                    if (tlv.value != "")
                                    {
                                        // The decimal text of network_error_code replaces the err:
                                        // value only when the TLV had exactly 3 bytes.
                                        record.errorCodeString = tlv.value;
                                    }
                                }
                            }
                        }
                        else if (message != null && message.Length > 0)
                        {
                            // Not a receipt
                            record.message = DecodeMessage(userData, message, userDataHeader, record.smLength, record.dataCoding);
                            // Non-receipt text is decoded with the record's data_coding after the
                            // zero substitution above.
                            record.messageType = DecodeMessageType(userDataHeader, record.dataCoding, isFlash);
                        }
                    }
                        // Enquire_link
                    else if (record.commandId == CommandId.EnquireLink)
                    {
                    }
                    // Enquire_link response
                    else if (record.commandId == CommandId.EnquireLinkResp)
                    {
                    }
                    // Generic response packets
                    else if (record.commandId == CommandId.GenericNack)
                    {
                    }
                    // Other known commands, no further decoding
                    else if (record.commandId == CommandId.QuerySm || record.commandId == CommandId.QuerySmResp
                        || record.commandId == CommandId.DeliverSmResp || record.commandId == CommandId.Unbind
                        || record.commandId == CommandId.ReplaceSm || record.commandId == CommandId.ReplaceSmResp
                        || record.commandId == CommandId.CancelSm || record.commandId == CommandId.CancelSmResp
                        || record.commandId == CommandId.Outbind || record.commandId == CommandId.SubmitMulti
                        || record.commandId == CommandId.SubmitMultiResp || record.commandId == CommandId.AlertNotification)
                    {
                    }
                    // Throw exception if some other command is received - don't know how to decode it!
                    else
                    {
                        // This exception is caught by the handler below and wrapped again, so the
                        // packet hex appears twice.
                        throw new Exception("Unknown SMPP packet received: " + BitConverter.ToString(packet).Replace("-", ""));
                    }
                }
            }
            catch (Exception err)
            {
                // Every decoding failure becomes one exception carrying the packet hex, with the
                // cause kept as InnerException.
                throw new Exception("Error decoding SMPP packet " + BitConverter.ToString(packet).Replace("-", ""), err);
            }
            return record;
        }

        public string GetPacketDescription(string data)
        {
            // Builds a one-line summary from a hex packet, such as "command:enquire_link status:ok
            // sequence:7". Any failure is swallowed, and the text built up to that point is
            // returned.
            string packetDescription = "";
            byte[] binaryPacket;
            int packetPosition;
            long packetCommandId;
            string packetSourceAddress = "";
            byte packetSourceAddressTon = 0x00;
            byte packetSourceAddressNpi = 0x00;
            string packetDestinationAddress = "";
            byte packetDestinationAddressTon = 0x00;
            byte packetDestinationAddressNpi = 0x00;
            byte packetEsmClass = 0x00;
            long packetSequenceNumber;
            long packetCommandStatus = 0;
            SmppDeliverRecord responseRecord = null;
            string tempString = "";

            try
            {
                // The input is hex text, two characters per byte.
                binaryPacket = EncodeHexStringToByteArray(data);
                packetCommandId = this.DecodeSmppField(binaryPacket, 4, 4);
                packetDescription += "command:" + 
                    CommandId.GetCommandIdString(packetCommandId);
                packetCommandStatus = this.DecodeSmppField(binaryPacket, 8, 4);
                // A non-zero status adds its description instead of "status:ok".
                if (packetCommandStatus != CommandStatus.ESME_ROK)
                {
                    packetDescription += " error:" +
                        CommandStatus.GetCommandStatusString(packetCommandStatus);
                }
                else
                {
                    packetDescription += " status:ok";
                }
                packetSequenceNumber = this.DecodeSmppField(binaryPacket, 12, 4);
                packetDescription += " sequence:" + packetSequenceNumber.ToString();

                // Only message-carrying commands and submit_sm_resp are decoded in full; the
                // addresses are then read again here from the raw bytes.
                if (packetCommandId == CommandId.DeliverSm || packetCommandId == CommandId.SubmitSm 
                        || packetCommandId == CommandId.SubmitSmResp || packetCommandId == CommandId.DataSm)
                {
                    // The full record supplies the decoded text or message id; its exceptions end
                    // the description early.
                    responseRecord = this.GetSmppResponseRecord(binaryPacket);

                    if (packetCommandId == CommandId.DeliverSm || packetCommandId == CommandId.SubmitSm || packetCommandId == CommandId.DataSm)
                    {
                        // Skips service_type, then reads the addresses the same way as
                        // GetSmppResponseRecord, including the '+' for TON 1.
                        tempString = this.DecodeSmppStringField(binaryPacket, 16);
                        packetPosition = 16 + tempString.Length + 1;
                        packetSourceAddressTon = (byte)this.DecodeSmppField(binaryPacket, packetPosition++, 1);
                        packetSourceAddressNpi = (byte)this.DecodeSmppField(binaryPacket, packetPosition++, 1);
                        packetSourceAddress = this.DecodeSmppStringField(binaryPacket, packetPosition);
                        packetPosition += packetSourceAddress.Length + 1;
                        if (packetSourceAddressTon == 0x01)
                        {
                            packetSourceAddress = "+" + packetSourceAddress;
                        }
                        packetDestinationAddressTon = (byte)this.DecodeSmppField(binaryPacket, packetPosition++, 1);
                        packetDestinationAddressNpi = (byte)this.DecodeSmppField(binaryPacket, packetPosition++, 1);
                        packetDestinationAddress = this.DecodeSmppStringField(binaryPacket, packetPosition);
                        packetPosition += packetDestinationAddress.Length + 1;
                        if (packetDestinationAddressTon == 0x01)
                        {
                            packetDestinationAddress = "+" + packetDestinationAddress;
                        }
                        packetEsmClass = (byte)this.DecodeSmppField(binaryPacket, packetPosition++, 1);

                        packetDescription += " source:" + packetSourceAddress;
                        packetDescription += " dest:" + packetDestinationAddress;
                        if (responseRecord != null)
                        {
                            // Uses the same esm_class receipt test as the decoder to choose the
                            // label.
                            if ((packetEsmClass & 0x3C) == 0x04 || (packetEsmClass & 0x3C) == 0x08)
                            {
                                // Line breaks become spaces, so the summary stays on one line.
                                packetDescription += " receipt:" + responseRecord.message.Replace("\r", " ").Replace("\n", " ");
                            }
                            else
                            {
                                packetDescription += " short_message:" + responseRecord.message.Replace("\r", " ").Replace("\n", " ");
                            }
                        }
                    }
                    else if(packetCommandId == CommandId.SubmitSmResp)
                    {
                        // For submit_sm_resp only the id assigned by the peer is appended.
                        packetDescription += " message_id:" + responseRecord.messageId;
                    }
                }
            }
            catch
            {
            }
            return packetDescription;
        }

        #region Methods for decoding SMPP fields
        /// <summary>
        /// Big-endian unsigned read of length bytes, returning -1 when the range runs past the end.
        /// Example: 00 00 00 15 at offset 4 gives 0x15.
        /// </summary>
        private long DecodeSmppField(byte[] responsePacket, int start, int length)
        {
            long result = -1;
            if ((start + length) <= responsePacket.Length)
            {
                result = 0;
                for (int pos = start; pos < (start + length); pos++)
                {
                    result = (result * 256) + responsePacket[pos];
                }
            }

            return result;            
        }

        /// <summary>
        /// Reads a NUL-terminated string starting at start.
        /// </summary>
        private string DecodeSmppStringField(byte[] responsePacket, int start)
        {
            return this.DecodeSmppStringField(responsePacket, start, -1);
        }

        /// <summary>
        /// length -1 reads up to the first NUL or the end of the packet. A positive length reads
        /// exactly that many bytes, or nothing if they are not all present. A start at or past the
        /// end gives "".
        /// </summary>
        private string DecodeSmppStringField(byte[] responsePacket, int start, int length)
        {
            string result = "";
            int strLength = 0;

            if (start < responsePacket.Length)
            {
                // Null-terminated strings
                if (length == -1) 
                {
                    // A missing terminator is tolerated: the string then runs to the end of the
                    // packet.
                    for (int pos = start; pos < responsePacket.Length; pos++)
                    {
                        if (responsePacket[pos] == (byte)0)
                        {
                            break;
                        }
                        else
                        {
                            strLength++;
                        }
                    }

                    result = System.Text.Encoding.ASCII.GetString(responsePacket, start, strLength);
                }
                // Non-null-terminated strings
                else
                {
                    if ((length > 0) && ((start + length) <= responsePacket.Length))
                    {
                        result = System.Text.Encoding.ASCII.GetString(responsePacket, start, length);
                    }
                }                    
            }

            return result;
        }

        /// <summary>
        /// Accepts the short, long-year and SMPP absolute forms. Any other length, or any parse
        /// error, returns DateTime.MinValue.
        /// </summary>
        public DateTime DecodeSmppDate(string dateString)
        {
            DateTime date = DateTime.MinValue;
            int year, month, day, hour, minute;
            int second = 0;
            int centisecond = 0;
            int tenths, offsetQuarters;
            int pos = 0;

            // Six digits: a two-digit year plus 2000, then month and day.
            if (dateString.Length == 6) // 'short' date: yymmdd
            {
                try
                {
                    year = Convert.ToInt32(dateString.Substring(0, 2));
                    pos += 2;
                    month = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    day = Convert.ToInt32(dateString.Substring(pos, 2));
                    date = new DateTime(year + 2000, month, day);
                }
                catch
                {
                }
            }
            else if (dateString.Length == 8) // 'long year' date, yyyymmdd
            {
                try
                {
                    // Eight digits: a four-digit year, then month and day.
                    year = Convert.ToInt32(dateString.Substring(0, 4));
                    pos += 4;
                    month = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    day = Convert.ToInt32(dateString.Substring(pos, 2));
                    date = new DateTime(year, month, day);
                }
                catch
                {
                }
            }
            else if(dateString.Length >= 10) // Long date, yymmddhhmmsstd
            {
                try
                {
                    // Ten or more characters: a four-digit year is assumed only when the first
                    // four digits lie between 2013 and 2099; otherwise the first two digits are a
                    // year after 2000.
                    year = Convert.ToInt32(dateString.Substring(0, 4));
                    if (year > 2012 && year < 2100)
                    {
                        pos += 4;
                    }
                    else
                    {
                        year = Convert.ToInt32(dateString.Substring(0, 2)) + 2000;
                        pos += 2;
                    }
                    month = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    day = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    hour = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    minute = Convert.ToInt32(dateString.Substring(pos, 2));
                    pos += 2;
                    // Seconds are optional, so a ten-character string stops after the minutes.
                    if (dateString.Length >= (pos + 2))
                    {
                        second = Convert.ToInt32(dateString.Substring(pos, 2));
                        pos += 2;
                    }
                    
                    // Without zone digits the time is taken as local time.
                    date = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
                    
                    // Calculate the time zone and centiseconds if provided
                    if (dateString.Length >= (pos + 4))
                    {
                        // Absolute form: one tenths digit, two quarter-hour digits and a sign. The
                        // tenths are passed as milliseconds (3 becomes 300 ms), and the time is
                        // first treated as UTC.
                        tenths = Convert.ToInt32(dateString.Substring(pos, 1));
                        pos += 1;
                        centisecond = tenths * 100;
                        date = new DateTime(year, month, day, hour, minute, second, centisecond, DateTimeKind.Utc);

                        offsetQuarters = Convert.ToInt32(dateString.Substring(pos, 2));
                        pos += 2;

                        // '+' means ahead of UTC, so the offset is subtracted: quarters 04 with
                        // '+' subtract 60 minutes. Any other sign character leaves the UTC value
                        // unchanged.
                        switch ((int)dateString[pos])
                        {
                            case (int)'+':
                                date = date.Subtract(new TimeSpan(0, offsetQuarters * 15, 0));
                                break;

                            case (int)'-':
                                date = date.Add(new TimeSpan(0, offsetQuarters * 15, 0));
                                break;
                        }

                        // Converted to local time, so both branches return local values.
                        date = date.ToLocalTime();
                    }
                }
                catch
                {
                }
            }

            return date;            
        }

        /// <summary>
        /// Parses relative validity "YYMMDDhhmmss000R" into seconds, counting a month as 30 days
        /// and a year as 365. Example: "000001020304000R" gives 86400 + 7200 + 180 + 4 = 93784. Any
        /// other form, or a parse failure, gives 0.
        /// </summary>
        private long DecodeSmppValidityString(string validityString)
        {
            long result = 0;

            try
            {
                if (validityString.Length == 16 && validityString.ToLowerInvariant().EndsWith("r"))
                {
                    int years = Convert.ToInt32(validityString.Substring(0, 2));
                    int months = Convert.ToInt32(validityString.Substring(2, 2));
                    int days = Convert.ToInt32(validityString.Substring(4, 2));
                    int hours = Convert.ToInt32(validityString.Substring(6, 2));
                    int minutes = Convert.ToInt32(validityString.Substring(8, 2));
                    int seconds = Convert.ToInt32(validityString.Substring(10, 2));

                    // Years and months are folded into days before the TimeSpan is built.
                    days += years * 365 + months * 30;

                    result = (long)(Math.Truncate((new TimeSpan(days, hours, minutes, seconds)).TotalSeconds));
                }
            }
            catch { }

            
            return result;
        }

        /// <summary>
        /// Reads TLVs until fewer than 4 bytes remain. A TLV whose stated length runs past the end
        /// is not added, and the position jumps past the end, ending the loop.
        /// </summary>
        private TLVList DecodeTlvList(byte[] responsePacket, int start)
        {
            TLVList tlvList = new TLVList();
            int pos = start;
            int tag, length;
            byte[] value;

            while (pos + 3 < responsePacket.Length)
            {
                tag = (int)DecodeSmppField(responsePacket, pos, 2);
                pos += 2;
                length = (int)DecodeSmppField(responsePacket, pos, 2);
                pos += 2;
                // Check that there are that many bytes left
                if ((pos + length) <= responsePacket.Length)
                {
                    value = new byte[length];
                    Array.ConstrainedCopy(responsePacket, pos, value, 0, length);
                    // The constructor copies the value and derives the name and readable text.
                    tlvList.Add(new TLV(tag, length, value));
                }
                pos = pos + length;
            }
            
            return tlvList;
        }

        /// <summary>
        /// Returns a copy of the last matching TLV's value, or null. Entries with a null value are
        /// ignored.
        /// </summary>
        private byte[] GetTlvValue(ArrayList tlvList, int tag)
        {
            byte[] tlvValue = null;
            foreach (TLV tlv in tlvList)
            {
                if (tlv.tag == tag && tlv.binaryValue != null)
                {
                    tlvValue = new byte[tlv.binaryValue.Length];
                    tlv.binaryValue.CopyTo(tlvValue, 0);
                }
            }
            return tlvValue;
        }

        /// <summary>
        /// Returns the last TLV with this tag and a non-null value, or null.
        /// </summary>
        private TLV GetTlv(ArrayList tlvList, int tag)
        {
            TLV tlvValue = null;
            foreach (TLV tlv in tlvList)
            {
                if (tlv.tag == tag && tlv.binaryValue != null)
                {
                    // Don't copy this, since the data can be large
                    tlvValue = tlv;
                }
            }
            return tlvValue;
        }

        /// <summary>
        /// Finds the first case-insensitive occurrence of fieldName and returns the text up to the
        /// next space, or to the end. Example: "id:123 sub:001" with "id:" gives "123".
        /// </summary>
        private static string DecodeReceiptField(string receipt, string fieldName)
        {
            string fieldValue = "";
            // Find position of fieldName
            int pos = receipt.ToLowerInvariant().IndexOf(fieldName.ToLowerInvariant());

            if (pos >= 0)
            {
                // Increase by length of fieldName
                pos += fieldName.Length;

                // Find "terminator" (space character)
                int terminatorPos = receipt.IndexOf(" ", pos);
                if (terminatorPos >= 0)
                {
                    // A space directly after the name gives "", which lets callers try a spaced
                    // variant.
                    if (terminatorPos > pos)
                    {
                        fieldValue = receipt.Substring(pos, terminatorPos - pos);
                    }
                }
                else
                {
                    fieldValue = receipt.Substring(pos);
                }
            }
            return fieldValue;
        }
        #endregion

        #region Codecs for decoding payload messages

        /// <summary>
        /// GetSmppResponseRecord passes the header-stripped user data as shortMessage and the full
        /// message, header included, as userData. Only the 7-bit packed path reads userData, and it
        /// skips the header septets itself; the other paths read shortMessage.
        /// </summary>
        private string DecodeMessage(byte[] shortMessage, byte[] userData, byte[] userDataHeader, 
            byte smLength, byte dataCoding)
        {
            string message = "";

            // Binary codings produce "UDH hex,UD hex", or only the UD hex when there is no header.
            if (dataCoding == 0x04 || dataCoding == 0x02)
            {
                if (userDataHeader != null && userDataHeader.Length > 0)
                {
                    message = EncodeByteArrayToHexString(userDataHeader) + ",";
                }
                if (shortMessage != null)
                {
                    message += EncodeByteArrayToHexString(shortMessage);
                }
            }
            else if (dataCoding == 0x08)
            {
                // UCS2 as big-endian UTF-16.
                message = UnicodeEncoding.BigEndianUnicode.GetString(shortMessage);
            }
            else
            {
                // ISO-8859-1: each byte is converted on its own, using the custom mapping first
                // and otherwise the ISO-8859-1 code page.
                if (defaultTextCodingReceive == DataCoding.Iso88591)
                {
                    for (int n = 0; n < shortMessage.Length; n++)
                    {
                        if (characterSetReceiveMapping.ContainsKey(shortMessage[n]))
                        {
                            message += Convert.ToChar(characterSetReceiveMapping[shortMessage[n]]);
                        }
                        else
                        {
                            byte[] targetBytes = Encoding.Convert(
                                    Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, shortMessage, n, 1);
                            message += Encoding.UTF8.GetString(targetBytes, 0, targetBytes.Length);
                        }
                    }
                    // Afterwards every NUL becomes '@' and U+0080 becomes '€', whatever produced
                    // them, mapped characters included.
                    message = message.Replace((char)0x00, '@');
                    message = message.Replace((char)0x80, '€');
                }
                else if (defaultTextCodingReceive == DataCoding.Iso885915)
                {
                    for (int n = 0; n < shortMessage.Length; n++)
                    {
                        if (characterSetReceiveMapping.ContainsKey(shortMessage[n]))
                        {
                            message += Convert.ToChar(characterSetReceiveMapping[shortMessage[n]]);
                        }
                        else
                        {
                            byte[] targetBytes = Encoding.Convert(
                                    Encoding.GetEncoding("iso-8859-15"), Encoding.UTF8, shortMessage, n, 1);
                            message += Encoding.UTF8.GetString(targetBytes, 0, targetBytes.Length);
                        }
                    }
                    // ISO-8859-15 only turns NUL into '@'.
                    message = message.Replace((char)0x00, '@');
                }
                else if(defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPacked ||
                    (userDataHeader != null && defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
                {
                    // 7-bit packed text, always for GSMDefaultAlphabet7BitsPacked and only with a
                    // header for the IfUDH variant. smLength is the packet's byte count, header
                    // included.
                    message = Decode7BitsPackedData(userData, smLength, userDataHeader, 
                        characterSetReceiveMapping);
                }
                else // MessageData.DataCoding.GSMDefaultAlphabet
                {
                    // Unpacked GSM, one septet per byte. A one-byte value in header element 0x25
                    // replaces the character table and one in element 0x24 replaces the extension
                    // table.
                    System.Collections.Generic.Dictionary<byte, char> characterSet = 
                        SmsCharacterSetTables.DefaultCharacterSet;
                    System.Collections.Generic.Dictionary<byte, char> extensionSet = 
                        SmsCharacterSetTables.DefaultExtensionSet;
                    byte[] data;

                    // Check for alternative character/extension set in UDH
                    if (userDataHeader != null)
                    {
                        data = GetUdhTlvValue(userDataHeader, 0x25);
                        if (data != null)
                        {
                            if (data.Length == 1)
                                characterSet = SmsCharacterSetTables.GetCharacterSet(data[0]);
                        }

                        data = GetUdhTlvValue(userDataHeader, 0x24);
                        if (data != null)
                        {
                            if (data.Length == 1)
                                extensionSet = SmsCharacterSetTables.GetExtensionSet(data[0]);
                        }
                    }

                    // Tracks a pending 0x1B escape across loop iterations.
                    bool extended = false;
                    foreach (byte b in shortMessage)
                    {
                        // Check characterSetReceiveMapping
                        if (characterSetReceiveMapping.ContainsKey(b))
                        {
                            // The custom mapping is checked before escape handling, so a mapping
                            // for 0x1B replaces the escape behaviour.
                            message += Convert.ToChar(characterSetReceiveMapping[b]);
                        }
                            // Check "escape" character
                        else if (b == 0x1B)
                        {
                            // The escape byte produces nothing; the next byte is looked up in the
                            // extension table.
                            extended = true;
                        }
                            // Check for undefined ranges
                        else if (b > 0x7f)
                        {
                            // Bytes above 0x7F are not septets and become '?'; a pending escape
                            // stays pending.
                            message += '?';
                        }
                            // Check for "extension" character
                        else if (extended)
                        {
                            if (extensionSet.ContainsKey(b))
                            {
                                message += extensionSet[b];
                            }
                            else
                            {
                                message += '?';
                            }
                            extended = false;
                        }
                            // Regular character
                        else
                        {
                            if (characterSet.ContainsKey(b))
                            {
                                message += characterSet[b];
                            }
                            else
                            {
                                message += '?';
                            }
                        }
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// "sms.binary" for data_coding 2 or 4, "sms.unicode" for 8, otherwise "sms.text", with
        /// ".flash" added only in that last case when the packet carried 0xF0.
        /// </summary>
        private string DecodeMessageType(byte[] userDataHeader, byte dataCoding, bool isFlash)
        {
            string messageType = "sms.text";
            if (dataCoding == 0x04 || dataCoding == 0x02)
            {
                messageType = "sms.binary";
            }
            else if (dataCoding == 0x08)
            {
                messageType = "sms.unicode";
            }
            else
            {
                if (defaultTextCodingReceive == DataCoding.Iso88591)
                {
                    messageType = "sms.text";
                }
                else if (defaultTextCodingReceive == DataCoding.Iso885915)
                {
                    messageType = "sms.text";
                }
                else if (defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPacked ||
                    (userDataHeader != null && defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
                {
                    messageType = "sms.text";
                }
                else // MessageData.DataCoding.GSMDefaultAlphabet
                {
                    messageType = "sms.text";
                }

                if (isFlash)
                {
                    messageType += ".flash";
                }
            }
            return messageType;
        }
        #endregion

        /// <summary>
        /// Uses DELIVRD as the status word for status "200".
        /// </summary>
        public static string GetReceiptString(string messageId, DateTime sendTime, DateTime receiveTime, 
            string statusCode, string errorCode, string errorText, string messageText,
            string receiptDateFormat)
        {
            return GetReceiptString(messageId, sendTime, receiveTime, statusCode, errorCode, 
                errorText, messageText, DLRStat.DELIVRD, receiptDateFormat);
        }

        public static string GetReceiptString(string messageId, DateTime sendTime, DateTime receiveTime,
            string statusCode, string errorCode, string errorText, string messageText, DLRStat dlrStat,
            string receiptDateFormat)
        {
            string receiptString;
            // The default layout yyMMddHHmm is read back by DecodeSmppDate as a ten-character
            // date.
            string datePattern = "yyMMddHHmm";
            if (receiptDateFormat != "")
            {
                datePattern = receiptDateFormat;
            }

            receiptString = "id:" + messageId;
            receiptString += " sub:001 dlvrd:001";
            receiptString += " submit date:" + sendTime.ToString(datePattern);
            // MaxValue stands for an unknown completion time and is replaced by the current time.
            if (receiveTime == DateTime.MaxValue)
            {
                receiptString += " done date:" + DateTime.Now.ToString(datePattern);
            }
            else
            {
                receiptString += " done date:" + receiveTime.ToString(datePattern);
            }

            // "200" and "201" are successes, "300" is rejected and "301" is undeliverable or
            // expired. Any other code leaves out both stat and err.
            if (statusCode == "200")
            {
                // The enum member name is written verbatim, for example ACCEPTD.
                receiptString += " stat:" + dlrStat.ToString();
                receiptString += " err:000";
            }
            else if (statusCode == "201")
            {
                receiptString += " stat:DELIVRD";
                receiptString += " err:000";
            }
            else if (statusCode == "300")
            {
                receiptString += " stat:REJECTD";
                receiptString += " err:" + errorCode + "";
            }
            else if (statusCode == "301")
            {
                // Error "70", or the text "expired" in any case, selects EXPIRED; other 301 errors
                // give UNDELIV.
                if (errorCode == "70" || errorText.ToLowerInvariant() == "expired")
                {
                    receiptString += " stat:EXPIRED";
                    receiptString += " err:" + errorCode + "";
                }
                else
                {
                    receiptString += " stat:UNDELIV";
                    receiptString += " err:" + errorCode + "";
                }
            }

            receiptString += " text: "; // Note a space is needed after text 

            return receiptString;
        }

        public static TLVList GetReceiptTlvString(string messageId, DateTime sendTime, 
            DateTime receiveTime, string statusCode, string errorCode, string errorText, DLRStat dlrStat)
        {
            // TLV counterpart of GetReceiptString. It always holds receipted_message_id,
            // message_state and network_error_code, plus additional_status_info_text when
            // errorText is non-empty.
            TLVList tlvList = new TLVList();
            TLV tlv;
            // The id is NUL-terminated, as a C-octet string.
            byte[] data = Encoding.ASCII.GetBytes(messageId + (char)0x00);
            tlv = new TLV(TLV.receipted_message_id, data.Length, data);
            tlvList.Add(tlv);

            // data[0] stays 0 for status codes not handled here, and the TLV constructor gives no
            // text for 0.
            data = new byte[1];
            if (statusCode == "200")
            {
                switch (dlrStat)
                {
                    case DLRStat.DELIVRD:
                        // The state bytes match the codes the TLV constructor renders: 2 DELIVRD,
                        // 6 ACCEPTD, 7 UNKNOWN, 8 REJECTD, 3 EXPIRED, 5 UNDELIV.
                        data[0] = 0x02;
                        break;
                    case DLRStat.ACCEPTD:
                        data[0] = 0x06;
                        break;
                    default:
                        data[0] = 0x07;
                        break;
                }
            }
            else if (statusCode == "201")
            {
                data[0] = 0x02;
            }
            else if (statusCode == "300")
            {
                data[0] = 0x08;
            }
            else if (statusCode == "301")
            {
                if (errorCode == "70" || errorText.ToLowerInvariant() == "expired")
                {
                    data[0] = 0x03;
                }
                else
                {
                    data[0] = 0x05;
                }
            }
            tlv = new TLV(TLV.message_state, data.Length, data);
            tlvList.Add(tlv);

            int error;
            // A non-numeric error, or one below 0 or above 0xFFFF, is sent as 0, because the field
            // holds 16 bits.
            try
            {
                error = Convert.ToInt32(errorCode);
            }
            catch
            {
                error = 0;
            }
            if (error < 0)
            {
                error = 0;
            }
            if (error > 0xffff)
            {
                error = 0;
            }

            data = new byte[3];
            data[0] = 0x03; // GSM  network type
            // Big-endian split: error 70 becomes 00 46 and error 300 becomes 01 2C.
            data[1] = (byte)((error / 256) & 0xff);
            data[2] = (byte)(error & 0xff);
            tlv = new TLV(TLV.network_error_code, data.Length, data);
            tlvList.Add(tlv);

            if (errorText != "")
            {
                // The text is cut to 250 characters before the NUL is added, the same limit as in
                // GetDataSmResponsePacket.
                if (errorText.Length > 250)
                {
                    errorText = errorText.Substring(0, 250);
                }

                data = Encoding.ASCII.GetBytes(errorText + (char)0x00);
                tlv = new TLV(TLV.additional_status_info_text, data.Length, data);
                tlvList.Add(tlv);
            }

            return tlvList;
        }

        /// <summary>
        /// Encodes a message into one or more SMPP submit_sm packets
        /// </summary>
        /// <param name="message">Message to encode</param>
        /// <param name="destinationAddress">Receiver address</param>
        /// <param name="sourceAddress">Sender address</param>
        /// <param name="messageReference">Reference value incremented with each submit_sm sent, used for concatenated messages</param>
        /// <param name="concatReference">Reference value incremented with each concatenated message sent</param>
        /// <param name="maxMessageParts">Maximum number of parts a message may be spilt into when concatenated (0 for no limit)</param>
        /// <param name="statusReportRequest">Request a status report</param>
        /// <param name="flash">Use flash SMS coding</param>
        /// <param name="usePayloadTlv">False to use short_message field (default), true to use message_payload TLV field for payload</param>
        /// <param name="useDataSm">True to encode message as data_sm (default false)</param>
        /// <param name="tlvList">TLV list from SMS Submit record</param>
        /// <param name="validityPeriod">Validity period in seconds (0 for no period set)</param>
        /// <param name="serviceType">Service Type field (leave blank for default value)</param>
        /// <returns>List of packets</returns>
        public ArrayList EncodeTextSubmitSmList(ref string message, string destinationAddress, string sourceAddress,
            AddressType defaultAddressType, ref byte messageReference, ref int concatReference, int maxMessageParts,
            bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList, 
            long validityPeriod, string serviceType)
        {
            // Turns text into one or more submit_sm or data_sm PDUs. It filters the characters,
            // counts the parts, then encodes each part with its own sequence number, an
            // incremented messageReference and, for multipart text, a concatenation header.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmsSubmitInfo smsSubmit;
            int messageParts;
            int maxMessagePartLength;
            string transformedMessage = "";
            string partialMessage;
            int partStart = 0;
            // Escape table without its padding spaces, for membership tests. This local hides the
            // static field of the same name, which is reached as Weldador.SMPP.gsmEscapeCharSet
            // when positions are needed.
            string gsmEscapeCharSet = GsmEscapeCharSet.Replace(" ", "");
            SmppAddress address;

            // One part holds up to 160 characters.
            int defaultPartLength = 160;
            // A 6-byte header is 48 bits and costs 7 septets (160 − 7 = 153); the 7-byte header
            // for 16-bit ids costs 8 (152).
            int multiPartLength = (use16BitConcatenationId ? (160 - 8) : (160 - 7));
            
            // Remove \r\n to make \n
            message = message.Replace("\r\n", "\n");

            for (int n = 0; n < message.Length; n++)
            {
                // Characters covered by the custom send mapping are kept as they are; every other
                // character must be in the table for the send coding or it becomes '?'.
                if (this.characterSetSendMapping.ContainsKey(message[n]))
                {
                    transformedMessage += message[n];
                }
                else
                {
                    if (defaultTextCodingSend == DataCoding.Iso88591)
                    {
                        if (Weldador.SMPP.iso88591CharSet.IndexOf(message[n]) != -1)
                        {
                            transformedMessage += message[n];
                        }
                        else
                        {
                            transformedMessage += "?";
                        }
                    }
                    else if (defaultTextCodingSend == DataCoding.Iso885915)
                    {
                        if (Weldador.SMPP.iso885915CharSet.IndexOf(message[n]) != -1)
                        {
                            transformedMessage += message[n];
                        }
                        else
                        {
                            transformedMessage += "?";
                        }
                    }
                    else // MessageData.DataCoding.GSMDefaultAlphabet
                    {
                        // Every coding other than the two ISO ones is filtered against the GSM
                        // tables, including both 7-bit packed variants.
                        if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]) != -1)
                        {
                            transformedMessage += message[n];
                        }
                        else if (gsmEscapeCharSet.IndexOf(message[n]) != -1)
                        {
                            // An extension character at position k of the padded escape table
                            // becomes ESC plus the default-table character at k, so encoding by
                            // default-table index later yields the bytes 0x1B and k.
                            transformedMessage += "\x1B" + Weldador.SMPP.gsmDefaultCharSet[Weldador.SMPP.gsmEscapeCharSet.IndexOf(message[n])];
                        }
                        else
                        {
                            transformedMessage += "?";
                        }
                    }
                }
            }

            // The length counts filtered characters, so an escaped character counts as two.
            if (transformedMessage.Length <= defaultPartLength)
            {
                messageParts = 1;
            }
            else
            {
                // Rounds up, and an escape septet stays in the part of the character it
                // prefixes. For example, 200 characters at 153 per part gives 2 parts.
                messageParts = 0;
                // Counts parts with the same length function that slices the parts below, so the
                // count and the slicing agree.
                for (int p = 0; p < transformedMessage.Length; messageParts++)
                {
                    p += SmsPdu.GetTextPartLength(transformedMessage, p, multiPartLength);
                }

                // A positive maxMessageParts caps the count; text beyond the last allowed part is
                // not sent.
                if (maxMessageParts > 0 && maxMessageParts < messageParts)
                {
                    messageParts = maxMessageParts;
                }
            }

            if (messageParts == 1)
            {
                maxMessagePartLength = defaultPartLength;
            }
            else
            {
                maxMessagePartLength = multiPartLength;
            }

            // The reference advances once per multipart message, before the payload override
            // below, so a payload message that would have needed several parts still uses up a
            // reference.
            if (messageParts > 1)
            {
                concatReference = GetNextMultipartConcatenationId(concatReference, minimumConcatenationId, maximumConcatenationId);
            }

            // With message_payload the whole filtered text goes into a single PDU without a
            // concatenation header.
            if(usePayloadTlv)
            {
                messageParts = 1;
                maxMessagePartLength = transformedMessage.Length;
            }

            for (int n = 0; n < messageParts; n++)
            {
                // Client is only supposed to have up to 160 characters in the "short_message" field (see section 4.5.1.20) 
                smsSubmit = new SmsSubmitInfo();
                smsSubmit.usePayloadTlv = usePayloadTlv;
                smsSubmit.statusReportRequest = statusReportRequest;
                // 0 seconds means the configured validity string; any other value is converted to
                // relative form.
                if (validityPeriod == 0)
                {
                    smsSubmit.validityPeriod = this.validityPeriod;
                }
                else
                {
                    smsSubmit.validityPeriod = this.EncodeSmppValidityPeriod(validityPeriod);
                }
                    
                // Parse destination address for ton/npi
                address = ParseDestinationAddress(destinationAddress, defaultAddressType);
                // Both addresses are parsed again for each part, so all parts carry identical
                // address fields.
                smsSubmit.destinationAddressTon = address.ton;
                smsSubmit.destinationAddressNpi = address.npi;
                smsSubmit.destinationAddress = address.address;
              
                // Parse source address for ton/npi
                address = ParseSourceAddress(sourceAddress, defaultAddressType);
                smsSubmit.sourceAddressTon = address.ton;
                smsSubmit.sourceAddressNpi = address.npi;
                smsSubmit.sourceAddress = address.address;
                smsSubmit.flash = flash;
                // 0xF0 is used for flash only with the unpacked GSM send coding. In every other
                // case the configured data_coding byte is used and the flash flag does not change
                // it.
                if (smsSubmit.flash && defaultTextCodingSend == DataCoding.GSMDefaultAlphabet)
                {
                    // Flash SMS with default charset defined as 7-bit
                    smsSubmit.dataCoding = 0xf0;
                }
                else
                {
                    smsSubmit.dataCoding = (byte)this.defaultTextCodingSendDcs; // Defined by constructor
                }

                // messageReference goes back to the caller through ref, advances once per part and
                // wraps from 0xFF to 0.
                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0x00;
                }
                smsSubmit.messageReference = messageReference;

                // Slices the next part at partStart with the part-length function; partStart then
                // moves on by the slice's length.
                partialMessage = transformedMessage.Substring(partStart, SmsPdu.GetTextPartLength(transformedMessage, partStart, maxMessagePartLength));
                partStart += partialMessage.Length;
                // Bounds the part by the maximum length for this message.
                if (partialMessage.Length > maxMessagePartLength)
                {
                    partialMessage = partialMessage.Substring(0, maxMessagePartLength);
                }

                // Default char encodings
                if (defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPacked ||
                    (messageParts > 1 && defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
                {
                    // 7-bit path: for several parts the header is packed together with the text so
                    // the text starts on a septet boundary. The header bytes are then cut off
                    // again and kept in dataHeader, for GetSmppMessageField to put back in front.
                    smsSubmit.messagePart = (byte)(n + 1);
                    smsSubmit.maxMessageParts = (byte)messageParts;
                    smsSubmit.concatenatedMessageReference = concatReference;
                    if (messageParts > 1)
                    {
                        smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart,
                            smsSubmit.maxMessageParts, use16BitConcatenationId);
                        byte[] encodedMessage = Encode7BitsPackedData(smsSubmit.dataHeader, 
                            partialMessage, this.characterSetSendMapping);
                        // Leaves only the packed text that follows the header bytes.
                        smsSubmit.shortMessage = new byte[encodedMessage.Length - smsSubmit.dataHeader.Length];
                        Array.Copy(encodedMessage, smsSubmit.dataHeader.Length, smsSubmit.shortMessage, 0, smsSubmit.shortMessage.Length);
                    }
                    else
                    {
                        // A single packed part has an empty header, so no alignment padding is
                        // added.
                        smsSubmit.shortMessage = Encode7BitsPackedData(smsSubmit.dataHeader, 
                            partialMessage, this.characterSetSendMapping);
                    }
                }
                // Default char encodings 
                else
                {
                    // Unpacked path: exactly one byte per character.
                    smsSubmit.shortMessage = new byte[partialMessage.Length];
                    for (int z = 0; z < partialMessage.Length; z++)
                    {
                        // Check for defined mapping
                        if (characterSetSendMapping.ContainsKey(partialMessage[z]))
                        {
                            // Mapped values above 0xFF do not fit a byte and become '?'.
                            if (characterSetSendMapping[partialMessage[z]] <= 0xFF)
                            {
                                smsSubmit.shortMessage[z] = (byte)characterSetSendMapping[partialMessage[z]];
                            }
                            else
                            {
                                smsSubmit.shortMessage[z] = 0x3F; // '?'
                            }
                        }
                        // Check default sets
                        else if (defaultTextCodingSend == DataCoding.Iso88591)
                        {
                            // '?' is tested first because the table has '?' placeholders before
                            // position 0x3F, so IndexOf would return the wrong byte.
                            if (partialMessage[z] == '?')
                            {
                                smsSubmit.shortMessage[z] = 0x3F; // '?'
                            }
                            else if (Weldador.SMPP.iso88591CharSet.IndexOf(partialMessage[z]) >= 0)
                            {
                                // The character's position in the table is the byte value written.
                                smsSubmit.shortMessage[z] = Convert.ToByte(Weldador.SMPP.iso88591CharSet.IndexOf(partialMessage[z]));
                            }
                            else
                            {
                                smsSubmit.shortMessage[z] = 0x3F; // '?'
                            }
                        }
                        else if (defaultTextCodingSend == DataCoding.Iso885915)
                        {
                            if (partialMessage[z] == '?')
                            {
                                smsSubmit.shortMessage[z] = 0x3F; // '?'
                            }
                            else if (Weldador.SMPP.iso885915CharSet.IndexOf(partialMessage[z]) >= 0)
                            {
                                smsSubmit.shortMessage[z] = Convert.ToByte(Weldador.SMPP.iso885915CharSet.IndexOf(partialMessage[z]));
                            }
                            else
                            {
                                smsSubmit.shortMessage[z] = 0x3F; // '?'
                            }
                        }
                        else if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(partialMessage[z]) >= 0)
                        {
                            smsSubmit.shortMessage[z] = Convert.ToByte(Weldador.SMPP.gsmDefaultCharSet.IndexOf(partialMessage[z]));
                        }
                        else
                        {
                            smsSubmit.shortMessage[z] = 0x3F; // '?'
                        }
                    }

                    smsSubmit.messagePart = (byte)(n + 1);
                    smsSubmit.maxMessageParts = (byte)messageParts;
                    smsSubmit.concatenatedMessageReference = concatReference;
                    // Here the header is only attached; the text bytes are not shifted to a septet
                    // boundary.
                    if (messageParts > 1)
                    {
                        smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart,
                            smsSubmit.maxMessageParts, use16BitConcatenationId);
                    }
                }

                smsSubmit.serviceType = serviceType;
                // Each part takes its own sequence number, so the responses can be matched part by
                // part.
                smsSubmit.sequenceNumber = GetSequenceNumber();
                // All parts share the same TLV list object.
                smsSubmit.tlvList = tlvList;
                
                packet = new Pdu();
                packet.sequenceNumber = smsSubmit.sequenceNumber;
                // data_sm ignores usePayloadTlv and always puts the message in message_payload.
                if (useDataSm)
                {
                    packet.packet = GetDataSmPacket(smsSubmit);
                }
                else
                {
                    packet.packet = GetSubmitSmPacket(smsSubmit);
                }
                packetList.Add(packet);
            }
            return packetList;
        }


        /// <summary>
        /// Encodes a Unicode message into one or more message concatenated SMPP submit_sm packets
        /// </summary>
        /// <param name="message">Message to encode</param>
        /// <param name="destinationAddress">Receiver address</param>
        /// <param name="sourceAddress">Sender addrss</param>
        /// <param name="messageReference">Reference value incremented with each submit_sm sent, used for concatenated messages</param>
        /// <param name="concatReference">Reference value incremented with each concatenated message sent</param>
        /// <param name="maxMessageParts">Maximum number of parts a message may be spilt into when concatenated (0 for no limit)</param>
        /// <param name="statusReportRequest">Request a status report</param>
        /// <param name="flash">Use flash SMS coding</param>
        /// <param name="usePayloadTlv">False to use short_message field (default), true to use message_payload TLV field for payload</param>
        /// <param name="useDataSm">True to encode message as data_sm (default false)</param>
        /// <param name="tlvList">TLV list from SMS Submit record</param>
        /// <param name="validityPeriod">Validity period in seconds (0 for no period set)</param>
        /// <returns>List of packets</returns>
        
        public ArrayList EncodeUnicodeSmsSubmitPduList(ref string message, string destinationAddress, 
            string sourceAddress, AddressType defaultAddressType, ref byte messageReference, 
            ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, 
            bool usePayloadTlv, bool useDataSm, TLVList tlvList, long validityPeriod)
        {
            // UCS2 counterpart of EncodeTextSubmitSmList. The text is not filtered, and parts are
            // cut by character count without the part-length function.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmsSubmitInfo smsSubmit;
            int messageParts;
            int maxMessagePartLength;
            string partialMessage;
            SmppAddress address;

            // 70 UCS2 characters fill 140 bytes.
            int defaultPartLength = 70;
            // A 6-byte header costs 3 characters (67 per part) and a 7-byte header costs 4 (66 per
            // part).
            int multiPartLength = (use16BitConcatenationId ? (70 - 4) : (70 - 3));

            // Remove \r\n to make \n
            message = message.Replace("\r\n", "\n");

            if (message.Length <= defaultPartLength)
            {
                messageParts = 1;
            }
            else
            {
                // Ceiling division on characters. Example: 150 characters at 67 per part gives 2
                // remainder 16, so 3 parts.
                messageParts = message.Length / multiPartLength;
                if (message.Length % multiPartLength > 0)
                {
                    messageParts++;
                }

                // A positive maxMessageParts caps the count and drops the remaining text.
                if (maxMessageParts > 0 && maxMessageParts < messageParts)
                {
                    messageParts = maxMessageParts;
                }
            }

            if (messageParts == 1)
            {
                maxMessagePartLength = defaultPartLength;
            }
            else
            {
                maxMessagePartLength = multiPartLength;
            }

            // The reference advances before the payload override, as in the text encoder.
            if (messageParts > 1)
            {
                concatReference = GetNextMultipartConcatenationId(concatReference, minimumConcatenationId, maximumConcatenationId);
            }

            // The whole message then goes into one message_payload part without a header.
            if (usePayloadTlv)
            {
                messageParts = 1;
                maxMessagePartLength = message.Length;
            }

            for (int n = 0; n < messageParts; n++)
            {
                // Client is only supposed to have up to 160 characters in the "short_message" field (see section 4.5.1.20) 
                smsSubmit = new SmsSubmitInfo();
                smsSubmit.usePayloadTlv = usePayloadTlv;
                smsSubmit.statusReportRequest = statusReportRequest;
                if (validityPeriod == 0)
                {
                    smsSubmit.validityPeriod = this.validityPeriod;
                }
                else
                {
                    smsSubmit.validityPeriod = this.EncodeSmppValidityPeriod(validityPeriod);
                }

                // Parse destination address for ton/npi
                address = ParseDestinationAddress(destinationAddress, defaultAddressType);
                smsSubmit.destinationAddressTon = address.ton;
                smsSubmit.destinationAddressNpi = address.npi;
                smsSubmit.destinationAddress = address.address;

                // Parse source address for ton/npi
                address = ParseSourceAddress(sourceAddress, defaultAddressType);
                smsSubmit.sourceAddressTon = address.ton;
                smsSubmit.sourceAddressNpi = address.npi;
                smsSubmit.sourceAddress = address.address;

                // Auto-set Data-coding field to Unicode-UCS2
                smsSubmit.dataCoding = 0x08;

                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0x00;
                }
                smsSubmit.messageReference = messageReference;

                // Part n starts at n times the part length; with the payload TLV the only part is
                // the whole message.
                partialMessage = message.Substring(n * maxMessagePartLength);
                if (partialMessage.Length > maxMessagePartLength)
                {
                    partialMessage = partialMessage.Substring(0, maxMessagePartLength);
                }

                // Big-endian UTF-16, two bytes per char.
                smsSubmit.shortMessage = UnicodeEncoding.BigEndianUnicode.GetBytes(partialMessage);

                smsSubmit.messagePart = (byte)(n + 1);
                smsSubmit.maxMessageParts = (byte)messageParts;
                smsSubmit.concatenatedMessageReference = concatReference;
                // Multipart parts get the concatenation header in dataHeader, and the builders set
                // esm_class 0x40.
                if (messageParts > 1)
                {
                    smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart,
                        smsSubmit.maxMessageParts, use16BitConcatenationId);
                }

                // Set dataCoding field to flash mode if required
                smsSubmit.flash = flash;
                // Flash only changes data_coding from 0x08 to 0x18.
                if (smsSubmit.flash)
                {
                    smsSubmit.dataCoding = 0x18; // Unicode-UCS2, flash bit is set
                }
                // A new sequence number for each part.
                smsSubmit.sequenceNumber = GetSequenceNumber();
                smsSubmit.tlvList = tlvList;

                packet = new Pdu();
                packet.sequenceNumber = smsSubmit.sequenceNumber;
                if (useDataSm)
                {
                    packet.packet = GetDataSmPacket(smsSubmit);
                }
                else
                {
                    packet.packet = GetSubmitSmPacket(smsSubmit);
                }
                packetList.Add(packet);
            }
            return packetList;
        }

        public ArrayList EncodeDataSmsSubmitPdu(string data, string dataHeader, string dataCoding, 
            string userDataLength, string protocolIdentifier, string destinationAddress, 
            string sourceAddress, AddressType defaultAddressType, ref byte messageReference, 
            bool statusReportRequest, bool smppMode, bool useDataSm, TLVList tlvList, long validityPeriod)
        {
            // Sends caller-supplied hex user data as one binary submit_sm or data_sm. Each hex
            // field is validated first, and any invalid field throws.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmsSubmitInfo smsSubmit;
            int messageParts;
            string data1;
            byte[] data2 = null;
            int dataHeaderLength2 = 0;
            SmppAddress smppAddress;
            string gsmEscapeCharSet = GsmEscapeCharSet.Replace(" ", "");

            // data and dataHeader must be non-null, even-length hex; empty strings pass.
            if (!IsValidHexEncodedString(data))
            {
                throw new Exception(
                    String.Format("\"{0}\" is not a valid binary SMS PDU Data field.", data));
            }

            if (!IsValidHexEncodedString(dataHeader))
            {
                throw new Exception(
                    String.Format("\"{0}\" is not a valid binary SMS PDU Data Header.", dataHeader));
            }

            smsSubmit = new SmsSubmitInfo();
            smsSubmit.statusReportRequest = statusReportRequest;
            if (validityPeriod == 0)
            {
                smsSubmit.validityPeriod = this.validityPeriod;
            }
            else
            {
                smsSubmit.validityPeriod = this.EncodeSmppValidityPeriod(validityPeriod);
            }

            // Parse destination address for ton/npi
            smppAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
            smsSubmit.destinationAddressTon = smppAddress.ton;
            smsSubmit.destinationAddressNpi = smppAddress.npi;
            smsSubmit.destinationAddress = smppAddress.address;

            //Parse source address for ton/npi
            smppAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
            smsSubmit.sourceAddressTon = smppAddress.ton;
            smsSubmit.sourceAddressNpi = smppAddress.npi;
            smsSubmit.sourceAddress = smppAddress.address;

            // An explicit coding must be exactly two hex digits. It is stored as manualDataCoding,
            // which the packet builder applies over the binary default set below.
            if (dataCoding != null && dataCoding != "")
            {
                if (!IsValidHexEncodedString(dataCoding))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
                }
                if (dataCoding.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
                }

                smsSubmit.manualDataCoding = dataCoding;

                // Use shell-encoded data in SMPP modes with GSM default alphabet
                if (smppMode && data != null && dataCoding == "00")
                {
                    // For coding 00 in SMPP mode, each hex byte is read as a character and
                    // escapable characters are expanded. The text is then re-encoded by GSM table
                    // position, and the header's hex is stripped from the front again.
                    messageParts = data.Length / 2;
                    data1 = "";
                    for (int n = 0; n < messageParts; n++)
                    {
                        // Byte 0x80 is read as '€' so that it matches its escape-table entry.
                        char character = Convert.ToChar(Convert.ToByte(data.Substring(n * 2, 2), 16));
                        if (character == (char)0x80)
                        {
                            character = '€';
                        }

                        if (gsmEscapeCharSet.IndexOf(character) != -1)
                        {
                            data1 += "\x1B" + Weldador.SMPP.gsmDefaultCharSet[Weldador.SMPP.gsmEscapeCharSet.IndexOf(character)];
                        }
                        else
                        {
                            data1 += character;
                        }
                    }

                    if (dataHeader != null && dataHeader != "")
                    {
                        messageParts = dataHeader.Length / 2;
                        data2 = new byte[messageParts];
                        for (int n = 0; n < messageParts; n++)
                        {
                            data2[n] = Convert.ToByte(dataHeader.Substring(n * 2, 2), 16);
                        }

                        // Header length in septets, rounded up: 6 bytes are 48 bits, which is 7
                        // septets.
                        dataHeaderLength2 = (8 * data2.Length) / 7;
                        if ((8 * data2.Length) % 7 > 0)
                        {
                            dataHeaderLength2++;
                        }
                    }

                    // EncodePduUserData writes one byte per GSM table position here; the output is
                    // not packed.
                    data = EncodeByteArrayToHexString(
                        EncodePduUserData(data2, data1, DataCoding.GSMDefaultAlphabet));
                    if (dataHeader != null)
                    {
                        // Two hex digits per header byte, so dataHeader.Length characters cover
                        // exactly the header.
                        data = data.Substring(dataHeader.Length);
                    }

                    // The user data length counts septets: text characters with escapes included,
                    // plus header septets. Example: 10 characters and a 6-byte header give 17 =
                    // 0x11.
                    userDataLength = EncodeByteToHexString(
                        (byte)(data1.Length + dataHeaderLength2));
                }
            }

            // A length supplied by the caller, or the one computed above, must be two hex digits.
            if (userDataLength != null && userDataLength != "")
            {
                if (!IsValidHexEncodedString(userDataLength))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
                }
                if (userDataLength.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
                }

                smsSubmit.manualDataLength = userDataLength;
            }

            // Set Protocol Identifier if specified
            if (protocolIdentifier != null && protocolIdentifier.Length >= 2)
            {
                // An identifier shorter than two characters is ignored; a longer one is rejected
                // below.
                if (!IsValidHexEncodedString(protocolIdentifier))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
                }
                if (protocolIdentifier.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
                }

                smsSubmit.protocolId = Convert.ToByte(protocolIdentifier.Substring(0, 2), 16);
            }


            // Binary default coding. manualDataCoding, if set above, replaces it when the packet
            // is built.
            smsSubmit.dataCoding = (byte)this.defaultBinaryCoding;


            // Same wrap rule as the text encoders: 0xFF is followed by 0.
            if (messageReference < 0xff)
            {
                messageReference++;
            }
            else
            {
                messageReference = 0x00;
            }
            smsSubmit.messageReference = messageReference;

            // Data header: length field plus data
            if (dataHeader != "")
            {
                // The header hex is converted byte for byte, including its own length byte, and
                // written as given.
                messageParts = dataHeader.Length / 2;
                smsSubmit.dataHeader = new byte[messageParts];
                for (int n = 0; n < messageParts; n++)
                {
                    smsSubmit.dataHeader[n] = Convert.ToByte(dataHeader.Substring(n * 2, 2), 16);
                }
            }

            // An empty data string leaves shortMessage as the empty array from the initialiser.
            if (data != "")
            {
                // Message: length field plus data
                messageParts = data.Length / 2;

                smsSubmit.shortMessage = new byte[messageParts];
                for (int n = 0; n < messageParts; n++)
                {
                    smsSubmit.shortMessage[n] = Convert.ToByte(data.Substring(n * 2, 2), 16);
                }
            }
                
            // One PDU, one sequence number.
            smsSubmit.sequenceNumber = GetSequenceNumber();
            smsSubmit.tlvList = tlvList;

            packet = new Pdu();
            packet.sequenceNumber = smsSubmit.sequenceNumber;
            if (useDataSm)
            {
                packet.packet = GetDataSmPacket(smsSubmit);
            }
            else
            {
                packet.packet = GetSubmitSmPacket(smsSubmit);
            }
            packetList.Add(packet);

            return packetList;
        }

        public ArrayList EncodeSmppPacketSmsSubmitPdu(string packet)
        {
            // Sends a hex PDU built by the caller. Only its sequence number is replaced with a
            // fresh one; the length and all other fields are used as given.
            ArrayList packetList = new ArrayList();
            Pdu smppPacket;
            string pduListString;
            long sequenceNumber;

            sequenceNumber = GetSequenceNumber();
            // Packets of 16 bytes or fewer keep their original sequence number, while the Pdu
            // still records the new one.
            pduListString = InsertPacketSequence(packet, sequenceNumber);
            
            smppPacket = new Pdu();
            smppPacket.sequenceNumber = sequenceNumber;
            smppPacket.pduListString = pduListString;
            // The hex is turned into the wire bytes after the sequence number is inserted.
            smppPacket.packet = EncodeHexStringToByteArray(pduListString);
            packetList.Add(smppPacket);

            return packetList;
        }

        public ArrayList EncodeTextDeliverSmList(ref string message, string destinationAddress, 
            string sourceAddress, AddressType defaultAddressType, ref byte messageReference, 
            ref int concatReference, int maxMessageParts, bool isReceipt, bool statusReportRequest,
            bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList)
        {
            // Deliver-side counterpart of EncodeTextSubmitSmList. It does not consult the custom
            // send mapping when filtering or encoding, and it builds deliver_sm or data_sm from an
            // SmppDeliverRecord.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmppDeliverRecord smsDeliver;
            int messageParts;
            int maxMessagePartLength;
            string transformedMessage = "";
            string partialMessage;
            int partStart = 0;
            // Escape table without padding for membership tests; positions still come from the
            // padded static table.
            string gsmEscapeCharSet = GsmEscapeCharSet.Replace(" ", "");
            SmppAddress address;

            int defaultPartLength = 160;
            int multiPartLength = (use16BitConcatenationId ? (160 - 8) : (160 - 7));

            // Remove \r\n to make \n
            message = message.Replace("\r\n", "\n");

            // Filtering here uses only the built-in tables; a character missing from them becomes
            // '?' even if the custom send mapping has an entry for it.
            for (int n = 0; n < message.Length; n++)
            {
                if (defaultTextCodingSend == DataCoding.Iso88591)
                {
                    if (Weldador.SMPP.iso88591CharSet.IndexOf(message[n]) != -1)
                    {
                        transformedMessage += message[n];
                    }
                    else
                    {
                        transformedMessage += "?";
                    }
                }
                else if (defaultTextCodingSend == DataCoding.Iso885915)
                {
                    if (Weldador.SMPP.iso885915CharSet.IndexOf(message[n]) != -1)
                    {
                        transformedMessage += message[n];
                    }
                    else
                    {
                        transformedMessage += "?";
                    }
                }
                else // MessageData.DataCoding.GSMDefaultAlphabet
                {
                    if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]) != -1)
                    {
                        transformedMessage += message[n];
                    }
                    else if (gsmEscapeCharSet.IndexOf(message[n]) != -1)
                    {
                        transformedMessage += "\x1B" + Weldador.SMPP.gsmDefaultCharSet[Weldador.SMPP.gsmEscapeCharSet.IndexOf(message[n])];
                    }
                    else
                    {
                        transformedMessage += "?";
                    }
                }
            }

            if (transformedMessage.Length <= defaultPartLength)
            {
                messageParts = 1;
            }
            else
            {
                messageParts = 0;
                // Counts parts with the same length function used for slicing below.
                for (int p = 0; p < transformedMessage.Length; messageParts++)
                {
                    p += SmsPdu.GetTextPartLength(transformedMessage, p, multiPartLength);
                }

                if (maxMessageParts > 0 && maxMessageParts < messageParts)
                {
                    messageParts = maxMessageParts;
                }
            }

            if (messageParts == 1)
            {
                maxMessagePartLength = defaultPartLength;
            }
            else
            {
                maxMessagePartLength = multiPartLength;
            }

            // The reference advances once per multipart message, as on the submit side.
            if (messageParts > 1)
            {
                concatReference = GetNextMultipartConcatenationId(concatReference, minimumConcatenationId, maximumConcatenationId);
            }

            if (usePayloadTlv)
            {
                messageParts = 1;
                maxMessagePartLength = transformedMessage.Length;
            }

            for (int n = 0; n < messageParts; n++)
            {
                // Client is only supposed to have up to 160 characters in the "short_message" field (see section 4.5.1.20) 
                smsDeliver = new SmppDeliverRecord();
                // The receipt flag decides esm_class 0x04 in the packet builders.
                smsDeliver.isReceipt = isReceipt;
                smsDeliver.usePayloadTlv = usePayloadTlv;
                smsDeliver.statusReportRequest = statusReportRequest;

                // Parse destination address for ton/npi
                address = ParseDestinationAddress(destinationAddress, defaultAddressType);
                smsDeliver.destinationAddressTon = address.ton;
                smsDeliver.destinationAddressNpi = address.npi;
                smsDeliver.destinationAddress = address.address;

                // Parse source address for ton/npi
                address = ParseSourceAddress(sourceAddress, defaultAddressType);
                smsDeliver.sourceAddressTon = address.ton;
                smsDeliver.sourceAddressNpi = address.npi;
                smsDeliver.sourceAddress = address.address;
                smsDeliver.flash = flash;
                // 0xF0 is used only for flash with the unpacked GSM send coding; otherwise the
                // configured data_coding byte is used.
                if (smsDeliver.flash && defaultTextCodingSend == DataCoding.GSMDefaultAlphabet)
                {
                    // Flash SMS with default charset defined as 7-bit
                    smsDeliver.dataCoding = 0xf0;
                }
                else
                {
                    smsDeliver.dataCoding = (byte)this.defaultTextCodingSendDcs; // Defined by constructor
                }

                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0x00;
                }
                smsDeliver.messageReference = messageReference;

                // Same slicing as the submit encoder, driven by partStart.
                partialMessage = transformedMessage.Substring(partStart, SmsPdu.GetTextPartLength(transformedMessage, partStart, maxMessagePartLength));
                partStart += partialMessage.Length;
                if (partialMessage.Length > maxMessagePartLength)
                {
                    partialMessage = partialMessage.Substring(0, maxMessagePartLength);
                }

                // Default char encodings
                if (defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPacked ||
                    (messageParts > 1 && defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
                {
                    // The record's concatenation fields take the part number, the total and the
                    // reference.
                    smsDeliver.concatMessagePart = (byte)(n + 1);
                    smsDeliver.concatTotalMessageParts = (byte)messageParts;
                    smsDeliver.concatMessageReference = concatReference;
                    if (messageParts > 1)
                    {
                        smsDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, (byte)smsDeliver.concatMessagePart,
                            (byte)smsDeliver.concatTotalMessageParts, use16BitConcatenationId);
                        // Packed without the custom send mapping; the header bytes are stripped
                        // afterwards, as on the submit side.
                        byte[] encodedMessage = Encode7BitsPackedData(smsDeliver.dataHeader, 
                            partialMessage);
                        smsDeliver.shortMessage = new byte[encodedMessage.Length - smsDeliver.dataHeader.Length];
                        Array.Copy(encodedMessage, smsDeliver.dataHeader.Length, smsDeliver.shortMessage, 0, smsDeliver.shortMessage.Length);
                    }
                    else
                    {
                        smsDeliver.shortMessage = Encode7BitsPackedData(smsDeliver.dataHeader,
                            partialMessage);
                    }
                }
                else // Default char encodings 
                {
                    // One byte per character, by table position.
                    smsDeliver.shortMessage = new byte[partialMessage.Length];
                    for (int z = 0; z < partialMessage.Length; z++)
                    {
                        // Check default sets
                        if (defaultTextCodingSend == DataCoding.Iso88591)
                        {
                            // '?' is tested first because the table holds earlier '?'
                            // placeholders.
                            if (partialMessage[z] == '?')
                            {
                                smsDeliver.shortMessage[z] = 0x3F; // '?'
                            }
                            else if (Weldador.SMPP.iso88591CharSet.IndexOf(partialMessage[z]) >= 0)
                            {
                                smsDeliver.shortMessage[z] = Convert.ToByte(Weldador.SMPP.iso88591CharSet.IndexOf(partialMessage[z]));
                            }
                            else
                            {
                                smsDeliver.shortMessage[z] = 0x3F; // '?'
                            }
                        }
                        else if (defaultTextCodingSend == DataCoding.Iso885915)
                        {
                            if (partialMessage[z] == '?')
                            {
                                smsDeliver.shortMessage[z] = 0x3F; // '?'
                            }
                            else if (Weldador.SMPP.iso885915CharSet.IndexOf(partialMessage[z]) >= 0)
                            {
                                smsDeliver.shortMessage[z] = Convert.ToByte(Weldador.SMPP.iso885915CharSet.IndexOf(partialMessage[z]));
                            }
                            else
                            {
                                smsDeliver.shortMessage[z] = 0x3F; // '?'
                            }
                        }
                        else if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(partialMessage[z]) >= 0)
                        {
                            smsDeliver.shortMessage[z] = Convert.ToByte(Weldador.SMPP.gsmDefaultCharSet.IndexOf(partialMessage[z]));
                        }
                        else
                        {
                            smsDeliver.shortMessage[z] = 0x3F; // '?'
                        }
                    }

                    smsDeliver.concatMessagePart = (byte)(n + 1);
                    smsDeliver.concatTotalMessageParts = (byte)messageParts;
                    smsDeliver.concatMessageReference = concatReference;
                    if (messageParts > 1)
                    {
                        // The header is attached without shifting the text bytes.
                        smsDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, 
                            (byte)smsDeliver.concatMessagePart,
                            (byte)smsDeliver.concatTotalMessageParts, use16BitConcatenationId);
                    }
                }

                // Each part takes its own sequence number.
                smsDeliver.sequenceNumber = GetSequenceNumber();
                smsDeliver.tlvList = tlvList;

                packet = new Pdu();
                packet.sequenceNumber = smsDeliver.sequenceNumber;
                // data_sm always puts the message in message_payload.
                if (useDataSm)
                {
                    packet.packet = GetDataSmPacket(smsDeliver);
                }
                else
                {
                    packet.packet = GetDeliverSmPacket(smsDeliver);
                }
                packetList.Add(packet);
            }
            return packetList;
        }


        /// <summary>
        /// Encodes a Unicode message into one or more message concatenated SMPP submit_sm packets
        /// </summary>
        /// <param name="message">Message to encode</param>
        /// <param name="destinationAddress">Receiver address</param>
        /// <param name="sourceAddress">Sender addrss</param>
        /// <param name="messageReference">Reference value incremented with each submit_sm sent, used for concatenated messages</param>
        /// <param name="concatReference">Reference value incremented with each concatenated message sent</param>
        /// <param name="maxMessageParts">Maximum number of parts a message may be spilt into when concatenated (0 for no limit)</param>
        /// <param name="statusReportRequest">Request a status report</param>
        /// <param name="flash">Use flash SMS coding</param>
        /// <param name="usePayloadTlv">False to use short_message field (default), true to use message_payload TLV field for payload</param>
        /// <param name="useDataSm">True to encode message as data_sm (default false)</param>
        /// <param name="tlvList">TLV list from SMS Submit record</param>
        /// <returns>List of packets</returns>

        public ArrayList EncodeUnicodeDeliverSmList(ref string message, string destinationAddress,
            string sourceAddress, AddressType defaultAddressType, ref byte messageReference, ref int concatReference, 
            int maxMessageParts, bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, 
            TLVList tlvList)
        {
            // UCS2 deliver counterpart of EncodeUnicodeSmsSubmitPduList, with the same part
            // lengths and character-count slicing.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmppDeliverRecord smsDeliver;
            int messageParts;
            int maxMessagePartLength;
            string partialMessage;
            SmppAddress address;

            int defaultPartLength = 70;
            int multiPartLength = (use16BitConcatenationId ? (70 - 4) : (70 - 3));

            // Remove \r\n to make \n
            message = message.Replace("\r\n", "\n");

            // 70 characters fit one part; longer text uses 67 or 66 characters per part, depending
            // on the header size.
            if (message.Length <= defaultPartLength)
            {
                messageParts = 1;
            }
            else
            {
                // Ceiling division, as on the submit side.
                messageParts = message.Length / multiPartLength;
                if (message.Length % multiPartLength > 0)
                {
                    messageParts++;
                }

                if (maxMessageParts > 0 && maxMessageParts < messageParts)
                {
                    messageParts = maxMessageParts;
                }
            }

            if (messageParts == 1)
            {
                maxMessagePartLength = defaultPartLength;
            }
            else
            {
                maxMessagePartLength = multiPartLength;
            }

            if (messageParts > 1)
            {
                concatReference = GetNextMultipartConcatenationId(concatReference, minimumConcatenationId, maximumConcatenationId);
            }

            // With message_payload there is one part holding the whole message.
            if (usePayloadTlv)
            {
                messageParts = 1;
                maxMessagePartLength = message.Length;
            }

            for (int n = 0; n < messageParts; n++)
            {
                // Client is only supposed to have up to 160 characters in the "short_message" field (see section 4.5.1.20) 
                smsDeliver = new SmppDeliverRecord();
                smsDeliver.usePayloadTlv = usePayloadTlv;
                smsDeliver.statusReportRequest = statusReportRequest;

                // Parse destination address for ton/npi
                address = ParseDestinationAddress(destinationAddress, defaultAddressType);
                smsDeliver.destinationAddressTon = address.ton;
                smsDeliver.destinationAddressNpi = address.npi;
                smsDeliver.destinationAddress = address.address;

                // Parse source address for ton/npi
                address = ParseSourceAddress(sourceAddress, defaultAddressType);
                smsDeliver.sourceAddressTon = address.ton;
                smsDeliver.sourceAddressNpi = address.npi;
                smsDeliver.sourceAddress = address.address;

                // Auto-set Data-coding field to Unicode-UCS2
                smsDeliver.dataCoding = 0x08;

                if (messageReference < 0xff)
                {
                    messageReference++;
                }
                else
                {
                    messageReference = 0x00;
                }
                smsDeliver.messageReference = messageReference;

                // Part n starts at n times the part length.
                partialMessage = message.Substring(n * maxMessagePartLength);
                if (partialMessage.Length > maxMessagePartLength)
                {
                    partialMessage = partialMessage.Substring(0, maxMessagePartLength);
                }

                // Big-endian UTF-16 bytes.
                smsDeliver.shortMessage = UnicodeEncoding.BigEndianUnicode.GetBytes(partialMessage);

                smsDeliver.concatMessagePart = (byte)(n + 1);
                smsDeliver.concatTotalMessageParts = (byte)messageParts;
                smsDeliver.concatMessageReference = concatReference;
                if (messageParts > 1)
                {
                    smsDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, 
                        (byte)smsDeliver.concatMessagePart,
                        (byte)smsDeliver.concatTotalMessageParts, use16BitConcatenationId);
                }

                // flash is stored on the record, and data_coding stays 0x08 here.
                smsDeliver.flash = flash;
                smsDeliver.sequenceNumber = GetSequenceNumber();
                smsDeliver.tlvList = tlvList;

                packet = new Pdu();
                packet.sequenceNumber = smsDeliver.sequenceNumber;
                if (useDataSm)
                {
                    packet.packet = GetDataSmPacket(smsDeliver);
                }
                else
                {
                    packet.packet = GetDeliverSmPacket(smsDeliver);
                }
                packetList.Add(packet);
            }
            return packetList;
        }

        public ArrayList EncodeDataDeliverSmPdu(string data, string dataHeader, string dataCoding,
            string userDataLength, string protocolIdentifier, string destinationAddress,
            string sourceAddress, AddressType defaultAddressType, ref byte messageReference, bool statusReportRequest,
            bool smppMode, bool usePayloadTlv, bool useDataSm, TLVList tlvList)
        {
            // Deliver-side counterpart of EncodeDataSmsSubmitPdu. Here an explicit data_coding is
            // written straight onto the record.
            ArrayList packetList = new ArrayList();
            Pdu packet;
            SmppDeliverRecord smsDeliver;
            int messageParts;
            string data1;
            byte[] data2 = null;
            int dataHeaderLength2 = 0;
            SmppAddress smppAddress;
            string gsmEscapeCharSet = GsmEscapeCharSet.Replace(" ", "");
            // data and dataHeader must be non-null, even-length hex; empty strings pass.
            if (!IsValidHexEncodedString(data))
            {
                throw new Exception(
                    String.Format("\"{0}\" is not a valid binary SMS PDU Data field.", data));
            }

            if (!IsValidHexEncodedString(dataHeader))
            {
                throw new Exception(
                    String.Format("\"{0}\" is not a valid binary SMS PDU Data Header.", dataHeader));
            }

            smsDeliver = new SmppDeliverRecord();
            smsDeliver.usePayloadTlv = usePayloadTlv;
            smsDeliver.statusReportRequest = statusReportRequest;

            // Parse destination address for ton/npi
            smppAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
            smsDeliver.destinationAddressTon = smppAddress.ton;
            smsDeliver.destinationAddressNpi = smppAddress.npi;
            smsDeliver.destinationAddress = smppAddress.address;

            //Parse source address for ton/npi
            smppAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
            smsDeliver.sourceAddressTon = smppAddress.ton;
            smsDeliver.sourceAddressNpi = smppAddress.npi;
            smsDeliver.sourceAddress = smppAddress.address;

            // An explicit coding must be two hex digits; its value is applied further down.
            if(dataCoding != null && dataCoding != "") 
            {
                if (!IsValidHexEncodedString(dataCoding))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
                }
                if (dataCoding.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
                }

                // Use shell-encoded data in SMPP modes with GSM default alphabet
                if (smppMode && data != null && dataCoding == "00")
                {
                    // For coding 00 in SMPP mode, each hex byte is treated as a character and
                    // re-encoded by GSM table position, as in the submit variant.
                    messageParts = data.Length / 2;
                    data1 = "";
                    for (int n = 0; n < messageParts; n++)
                    {
                        char character = Convert.ToChar(Convert.ToByte(data.Substring(n * 2, 2), 16));
                        if (character == (char)0x80)
                        {
                            character = '€';
                        }

                        if (gsmEscapeCharSet.IndexOf(character) != -1)
                        {
                            data1 += "\x1B" + Weldador.SMPP.gsmDefaultCharSet[Weldador.SMPP.gsmEscapeCharSet.IndexOf(character)];
                        }
                        else
                        {
                            data1 += character;
                        }
                    }

                    if (dataHeader != null && dataHeader != "")
                    {
                        messageParts = dataHeader.Length / 2;
                        data2 = new byte[messageParts];
                        for (int n = 0; n < messageParts; n++)
                        {
                            data2[n] = Convert.ToByte(dataHeader.Substring(n * 2, 2), 16);
                        }

                        dataHeaderLength2 = (8 * data2.Length) / 7;
                        if ((8 * data2.Length) % 7 > 0)
                        {
                            dataHeaderLength2++;
                        }
                    }

                    // The header's hex is stripped from the front again after encoding.
                    data = EncodeByteArrayToHexString(
                        EncodePduUserData(data2, data1, DataCoding.GSMDefaultAlphabet));
                    if (dataHeader != null)
                    {
                        data = data.Substring(dataHeader.Length);
                    }

                    userDataLength = EncodeByteToHexString(
                        (byte)(data1.Length + dataHeaderLength2));
                }
            }

            // Data coding only override/used when smppMode is false
            if (userDataLength != null && userDataLength != "")
            {
                // The length is only validated; it is not stored on the record.
                if (!IsValidHexEncodedString(userDataLength))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
                }
                if (userDataLength.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
                }
            }

            // Set Protocol Identifier if specified
            if (protocolIdentifier != null && protocolIdentifier != "")
            {
                // Any non-empty identifier must be exactly two hex digits.
                if (!IsValidHexEncodedString(protocolIdentifier))
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
                }
                if (protocolIdentifier.Length != 2)
                {
                    throw new Exception(
                        String.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
                }

                smsDeliver.protocolId = Convert.ToByte(protocolIdentifier.Substring(0, 2), 16);
            }

            // The binary default is used unless an explicit coding follows.
            smsDeliver.dataCoding = (byte)this.defaultBinaryCoding;
            if (dataCoding != null && dataCoding != "")
            {
                // An explicit coding replaces the default directly on the record.
                smsDeliver.dataCoding = Convert.ToByte(dataCoding, 16);
            }

            // Same wrap rule: 0xFF is followed by 0.
            if (messageReference < 0xff)
            {
                messageReference++;
            }
            else
            {
                messageReference = 0x00;
            }
            smsDeliver.messageReference = messageReference;

            // Data header: length field plus data
            if (dataHeader != "")
            {
                // The header hex is converted byte for byte, including its length byte.
                messageParts = dataHeader.Length / 2;
                smsDeliver.dataHeader = new byte[messageParts];
                for (int n = 0; n < messageParts; n++)
                {
                    smsDeliver.dataHeader[n] = Convert.ToByte(dataHeader.Substring(n * 2, 2), 16);
                }
            }

            if (data != "")
            {
                // Message: length field plus data
                messageParts = data.Length / 2;

                smsDeliver.shortMessage = new byte[messageParts];
                for (int n = 0; n < messageParts; n++)
                {
                    smsDeliver.shortMessage[n] = Convert.ToByte(data.Substring(n * 2, 2), 16);
                }
            }


            // One PDU, one sequence number.
            smsDeliver.sequenceNumber = GetSequenceNumber();
            smsDeliver.tlvList = tlvList;

            packet = new Pdu();
            packet.sequenceNumber = smsDeliver.sequenceNumber;
            if (useDataSm)
            {
                packet.packet = GetDataSmPacket(smsDeliver);
            }
            else
            {
                packet.packet = GetDeliverSmPacket(smsDeliver);
            }
            packetList.Add(packet);

            return packetList;
        }

        public ArrayList EncodeSmppPacketDeliverSmPdu(string packet)
        {
            // Raw deliver PDU: only the sequence number is replaced, as in
            // EncodeSmppPacketSmsSubmitPdu.
            ArrayList packetList = new ArrayList();
            Pdu smppPacket;
            string pduListString;
            long sequenceNumber;

            // Takes a fresh number from the shared counter.
            sequenceNumber = GetSequenceNumber();
            pduListString = InsertPacketSequence(packet, sequenceNumber);

            smppPacket = new Pdu();
            smppPacket.sequenceNumber = sequenceNumber;
            smppPacket.pduListString = pduListString;
            smppPacket.packet = EncodeHexStringToByteArray(pduListString);
            packetList.Add(smppPacket);

            return packetList;
        }
        #region Destination and Source address handling

        /// <summary>
        /// A leading '+' gives TON/NPI 1/1 with the '+' removed, a %ton%npi% prefix sets both
        /// explicitly, and anything else gets the default TON with NPI 1. Example: "+123" becomes
        /// TON 1, NPI 1, address "123".
        /// </summary>
        private SmppAddress ParseDestinationAddress(string destinationAddress, AddressType defaultAddressType)
        {
            SmppAddress address = new SmppAddress();
            // A '+' address is not checked for digits.
            if (destinationAddress.StartsWith("+"))
            {
                address.ton = 0x01;
                address.npi = 0x01;
                address.address = destinationAddress.Substring(1);
            }
            else if (ParseTonNpiAddress(destinationAddress) != null)
            { 
                // Override
                address = ParseTonNpiAddress(destinationAddress);
            }
            else
            {
                // The default TON comes from the caller's AddressType.
                address.ton = (byte)defaultAddressType;
                address.npi = 0x01;
                address.address = destinationAddress;
            }
            return address;
        }

        /// <summary>
        /// Checks in order: empty, explicit %ton%npi%, '+' with digits, anything containing a
        /// non-digit, short code, default.
        /// </summary>
        private SmppAddress ParseSourceAddress(string sourceAddress, AddressType defaultAddressType)
        {
            SmppAddress address = new SmppAddress();
            // Matches digit-only text, including the empty string.
            Regex digitsOnlyRegex = new Regex(@"^([0-9]*)$");

            // An empty sender is sent with TON 0, NPI 0 and an empty address.
            if (sourceAddress.Length == 0)
            {
                address.ton = 0x00;
                address.npi = 0x00;
            }
            else if (ParseTonNpiAddress(sourceAddress) != null)
            { // Override
                address = ParseTonNpiAddress(sourceAddress);
            }
            // International format
            else if (sourceAddress.StartsWith("+") && digitsOnlyRegex.IsMatch(sourceAddress.Substring(1)))
            {
                // '+' followed only by digits is international, without the '+'.
                address.ton = 0x01;
                address.npi = 0x01;
                address.address = sourceAddress.Substring(1);
            }
            // Alphanumeric
            else if (!digitsOnlyRegex.IsMatch(sourceAddress))
            {
                // Any non-digit character makes the sender alphanumeric: characters outside the
                // GSM default table become '?', and surrounding whitespace and ESC characters are
                // trimmed.
                address.ton = (byte)AddressType.Alphanumeric;
                address.npi = 0x00;
                // Strip surrouding escape characters to cope with trailing character cuts.
                address.address = this.FilterNonGsmDefaultAlphabetCharacters(
                    sourceAddress.Trim().Trim(new char[]{'\x1B'}));
                // Alphanumeric senders are cut to 11 characters.
                if (address.address.Length > 11)
                {
                    // ESC and whitespace are trimmed again, since the cut may leave them at the
                    // end.
                    address.address = address.address.Substring(0, 11).Trim().Trim(new char[] { '\x1B' });
                }
            }
            // Short code (Network specific format) 
            else if (sourceAddress.Length <= maxShortCodeLength)
            {
                // Digit-only senders up to maxShortCodeLength, 5 by default, become
                // network-specific with NPI 0.
                address.ton = (byte)AddressType.NetworkSpecific;
                address.npi = 0x00;
                address.address = sourceAddress;
            }
            // Default ("national specific") format
            else
            {
                // Longer digit-only senders get the default TON with NPI 1.
                address.ton = (byte)defaultAddressType;
                address.npi = 0x01;
                address.address = sourceAddress;
            }
            return address;
        }

        /// <summary>
        /// Parses a string in the form %<ton-value>%<npi-value>%<address>
        /// </summary>
        /// <param name="address">String to parse</param>
        /// <returns></returns>
        private SmppAddress ParseTonNpiAddress(string address)
        {
            // Parses "%ton%npi%address". Example: "%5%0%Name" splits into "", "5", "0", "Name",
            // giving TON 5, NPI 0 and address "Name". Input without the leading '%' or with fewer
            // than four parts returns null.
            SmppAddress result = null;

            AddressType ton = AddressType.Unknown;
            AddressPlan npi = AddressPlan.Unknown;
            string finalAddress = address;

            // Don't parse common addresses - international, non-internation and alphanumeric
            if(address.StartsWith("%"))
            {
                // Splitting on every '%' means an address containing '%' still counts as four or
                // more parts.
                string[] parts = address.Split(new char[] { '%' });
                // Expecting 4 parts (initial part will be empty)
                if (parts.Length >= 4 && parts[0] == "")
                {
                    // TON digits other than 0–6 leave TON 0.
                    if (parts[1] == "0")
                    {
                        ton = AddressType.Unknown;
                    }
                    if (parts[1] == "1")
                    {
                        ton = AddressType.International;
                    }
                    if (parts[1] == "2")
                    {
                        ton = AddressType.National;
                    }
                    if (parts[1] == "3")
                    {
                        ton = AddressType.NetworkSpecific;
                    }
                    if (parts[1] == "4")
                    {
                        ton = AddressType.SubscriberNumber;
                    }
                    if (parts[1] == "5")
                    {
                        ton = AddressType.Alphanumeric;
                    }
                    if (parts[1] == "6")
                    {
                        ton = AddressType.Abbreviated;
                    }
                    // NPI strings other than those listed leave NPI 0.
                    if (parts[2] == "0")
                    {
                        npi = AddressPlan.Unknown;
                    }
                    if (parts[2] == "1")
                    {
                        npi = AddressPlan.Telephone;
                    }
                    if (parts[2] == "3")
                    {
                        npi = AddressPlan.Data;
                    }
                    if (parts[2] == "4")
                    {
                        npi = AddressPlan.Telex;
                    }
                    if (parts[2] == "6")
                    {
                        npi = AddressPlan.LandMobile;
                    }
                    if (parts[2] == "9")
                    {
                        npi = AddressPlan.Private;
                    }
                    if (parts[2] == "10")
                    {
                        npi = AddressPlan.Ermes;
                    }
                    if (parts[2] == "14")
                    {
                        npi = AddressPlan.Internet;
                    }
                    if (parts[2] == "18")
                    {
                        npi = AddressPlan.WapClientId;
                    }
                    // Skips the three '%' signs and both numbers; any further '%' stays in the
                    // address.
                    finalAddress = address.Substring(parts[1].Length + parts[2].Length + 3);

                    // The caller calls this twice, once to test and once to use the result, and
                    // each call builds a new object.
                    result = new SmppAddress();
                    result.ton = (byte)ton;
                    result.npi = (byte)npi;
                    result.address = finalAddress;
                }
            }

            return result;
        }
        #endregion
        #region Validity period encodings
        /// <summary>
        /// Encode a validity period as an SMPP validity string (yyMMddhhmmss000R)
        /// </summary>
        /// <param name="validityPeriod">Validity period in seconds</param>
        /// <returns></returns>
        private string EncodeSmppValidityPeriod(long validityPeriod)
        {
            // Encoded SMPP validity string
            string validityString = "";

            // Value to encode (from argument)

            TimeSpan validityTimeSpan;
            // Smpp encoding components
            int years = 0;
            int months = 0;
            int days = 0;
            int hours = 0;
            int minutes = 0;
            int seconds = 0;

            // Errors are swallowed, and the result is then an empty string, which means no
            // validity.
            try
            {
                // Produces relative validity "YYMMDDhhmmss000R". Up to 99 days the whole period
                // goes into days, hours, minutes and seconds: 93784 s gives "000001020304000R".
                validityTimeSpan = new TimeSpan(0, 0, (int)validityPeriod);

                // Beyond 99 days, whole 30-day months are taken from the excess. Example: 129 days
                // gives months (129 − 99) / 30 = 1 and leaves 99 days, so "000199000000000R".
                if (validityTimeSpan.TotalDays > 99)
                {
                    // Calculate preliminary months value
                    months = (int)((validityTimeSpan.TotalDays - 99) / 30);
                    validityTimeSpan = validityTimeSpan.Subtract(new TimeSpan(months * 30, 0, 0, 0));
                }
                // Months above 99 also set years to months / 12; both are then capped at 99 below.
                if (months > 99)
                {
                    // Calculate preliminary years value
                    years = months / 12;
                }
                // The remaining span supplies the day and time components.
                days = validityTimeSpan.Days;
                hours = validityTimeSpan.Hours;
                minutes = validityTimeSpan.Minutes;
                seconds = validityTimeSpan.Seconds;

                // Cut values to maximum value (99)
                if (years > 99)
                {
                    // Every two-digit component is capped at 99 so it fits its field.
                    years = 99;
                }
                if (months > 99)
                {
                    months = 99;
                }
                if (days > 99)
                {
                    days = 99;
                }
                if (hours > 99)
                {
                    hours = 99;
                }
                if (minutes > 99)
                {
                    minutes = 99;
                }
                if (seconds > 99)
                {
                    seconds = 99;
                }
                // D2 pads each component to two digits; "000R" marks the relative form.
                validityString = 
                    years.ToString("D2") + months.ToString("D2") +
                    days.ToString("D2") + hours.ToString("D2") +
                    minutes.ToString("D2") + seconds.ToString("D2") +
                    @"000R";
            }
            catch{ }
            return validityString;
        }

        #endregion

        #region Concatenated messages
        private byte[] GetMultiPartUserDataHeader(int concatenatedMessageReference, byte messagePart, 
            byte maxMessageParts, bool use16BitConcatenationId)
        {
            // Data header fields:
            // Hex | Meaning | Following data...                       |
            //  06, User Data Header length, value always 5 
            //  00, Information Element Identifier, for concat SMS (other values are re-assembled by phone)
            //  03, Information Element Length, for concat SMS
            //  <mref>, Message reference number
            //  <num>, Maximum number of message in concatenation
            //  <seq>, Sequence number in concatenation

            byte[] udhData;

            // Concatenated messages are specified in 23.040 chapter 9.2.3.24
            if (use16BitConcatenationId)
            {
                // 16-bit reference example: 0x1234 gives bytes 12 34, so part 2 of 3 gets the
                // header 06 08 04 12 34 03 02.
                udhData = new byte[7];
                udhData[0] = 0x06; // Length of UDH
                udhData[1] = 0x08; // 8-bit Information Element Identifier (see 23.040)
                udhData[2] = 0x04; // 8-bit Information Element Length
                // High byte of the reference first.
                udhData[3] = (byte)((concatenatedMessageReference / 256) & 0xff);
                udhData[4] = (byte)((concatenatedMessageReference % 256) & 0xff);
                udhData[5] = maxMessageParts;
                udhData[6] = messagePart;
            }
            else
            {
                // 8-bit example: part 1 of 2 with reference 42 gives 05 00 03 2A 02 01.
                udhData = new byte[6];
                udhData[0] = 0x05; // Length of UDH
                udhData[1] = 0x00; // 8-bit Information Element Identifier (see 23.040)
                udhData[2] = 0x03; // 8-bit Information Element Length
                // Only the low byte of the reference is sent, so reference 300 goes out as 0x2C.
                udhData[3] = (byte)(concatenatedMessageReference & 0xff);
                udhData[4] = maxMessageParts;
                udhData[5] = messagePart;
            }
            return udhData;
        }


        private int GetNextMultipartConcatenationId(int lastConcatenationId, int minimumConcatenationId, 
            int maximumConcatenationId)
        {
            // Increments, lifts the result into [min, max] and wraps past max back to min.
            // Example: with the range 0–255, 255 becomes 0; with minimum 10, 5 becomes 10.
            int nextId = lastConcatenationId;

            nextId += 1;
            if (nextId < minimumConcatenationId)
            {
                nextId = minimumConcatenationId;
            }
            if (nextId > maximumConcatenationId)
            {
                nextId = minimumConcatenationId;
            }
            return nextId;
        }
        #endregion

        #region Binary/6-bit/7-bit data codecs
        /// <summary>
        /// Puts the header in front of either GSM text, one byte per table position without
        /// packing, or UCS2 big-endian bytes. Any other coding returns an empty array.
        /// </summary>
        private static byte[] EncodePduUserData(byte[] userDataHeader, string message, DataCoding dataCoding)
        {
            byte[] userData = new byte[0];
            byte[] data = new byte[0];

            if (dataCoding == DataCoding.GSMDefaultAlphabet)
            {
                data = new byte[message.Length];

                for (int n = 0; n < message.Length; n++)
                {
                    if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]) >= 0)
                    {
                        data[n] = 
                            Convert.ToByte(Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]));
                    }
                    else
                    {
                        // Characters missing from the GSM default table become 0x3F.
                        data[n] = 0x3f; // ?
                    }
                }

                // A null header leaves the text bytes alone.
                if (userDataHeader != null)
                {
                    userData = new byte[userDataHeader.Length + data.Length];
                    userDataHeader.CopyTo(userData, 0);
                    data.CopyTo(userData, userDataHeader.Length);
                }
                else
                {
                    userData = data;
                }
            }
            else if (dataCoding == DataCoding.Unicode2)
            {
                // UCS2 bytes with the header in front.
                if (userDataHeader != null)
                {
                    byte[] data1 = UnicodeEncoding.BigEndianUnicode.GetBytes(message);
                    userData = new byte[userDataHeader.Length + data1.Length];
                    userDataHeader.CopyTo(userData, 0);
                    data1.CopyTo(userData, userDataHeader.Length);
                }
                else
                {
                    userData = UnicodeEncoding.BigEndianUnicode.GetBytes(message);
                }
            }

            return userData;
        }

        /// <summary>
        /// Encodes a string as packed 7-bit
        /// </summary>
        /// <param name="userDataHeader">User data header (to allow for character boundaries)</param>
        /// <param name="message">String to encode</param>
        /// <returns></returns>
        private static byte[] Encode7BitsPackedData(byte[] userDataHeader, string message)
        {
            // Overload without a custom mapping, used by the deliver encoders.
            return Encode7BitsPackedData(userDataHeader, message, null);
        }

        /// <summary>
        /// Encodes a string as packed 7-bit
        /// </summary>
        /// <param name="userDataHeader">User data header (to allow for character boundaries)</param>
        /// <param name="message">String to encode</param>
        /// <param name="characterSetSendMapping">Custom send character mapping</param>
        /// <returns></returns>
        private static byte[] Encode7BitsPackedData(byte[] userDataHeader, string message, 
            System.Collections.Generic.Dictionary<int, int> characterSetSendMapping)
        {
            byte[] messageBytes = new byte[0];
            byte[] data = new byte[0];
            

            // With a header, enough '@' characters (table position 0) are put first to cover the
            // header's bits, rounded up to whole septets: 6 bytes = 48 bits, so 7 septets. After
            // packing, the header bytes overwrite the start, and the one leftover padding bit
            // stays 0.
            if (userDataHeader != null)
            {
                // Compute header length for alignment
                int alignLength = (8 * userDataHeader.Length) / 7;
                if ((8 * userDataHeader.Length) % 7 > 0)
                {
                    alignLength++;
                }
                // The padding characters go through the same lookup as the text and become septet
                // 0.
                message = (new string('@', alignLength)) + message;
            }

            // Convert the message string into a byte array
            if (message != null)
            {
                // One septet value per character before packing.
                data = new byte[message.Length];

                for (int n = 0; n < message.Length; n++)
                {
                    // Mapped values above 0xFF become '?'; smaller values are used as septets
                    // without further checks.
                    if (characterSetSendMapping != null && characterSetSendMapping.ContainsKey(message[n]))
                    {
                        if (characterSetSendMapping[message[n]] <= 0xff)
                        {
                            data[n] = (byte)(characterSetSendMapping[message[n]]);
                        }
                        else
                        {
                            // Not supported, '?' instead
                            data[n] = 0x3f;
                        }
                    }
                    else
                    {
                        if (Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]) >= 0)
                        {
                            data[n] = Convert.ToByte(Weldador.SMPP.gsmDefaultCharSet.IndexOf(message[n]));
                        }
                        else
                        {
                            data[n] = 0x3f; // ?
                        }
                    }
                }

                // Convert the byte array into a 7-bit packed byte array
                // Packed length: 7 bytes for every 8 characters, plus the remainder
                messageBytes = new byte[(data.Length / 8) * 7 + data.Length % 8];
                // Packed size is 7 bytes for every 8 septets plus one byte per leftover septet.
                // Example: 10 septets give 7 + 2 = 9 bytes, which holds their 70 bits.
                int messageBytesPos = 0;

                // Within a group of eight, septet k puts its low k bits into the top of byte k − 1
                // and its remaining 7 − k bits into the bottom of byte k. Example: septets 41 and
                // 42 pack to bytes 41 21.
                for (int n = 0; n < data.Length; n += 8)
                {
                    // Packing is done from LSB to MSB, no zero fill, left-aligned
                    messageBytes[messageBytesPos] = Convert.ToByte(data[n] & 0x7f);
                    if ((n + 1) < data.Length)
                    {
                        messageBytes[messageBytesPos] |=
                            Convert.ToByte((data[n + 1] << 7) & 0x80);
                        messageBytes[messageBytesPos + 1] =
                            Convert.ToByte((data[n + 1] & 0x7e) >> 1);
                    }
                    if ((n + 2) < data.Length)
                    {
                        messageBytes[messageBytesPos + 1] |=
                            Convert.ToByte((data[n + 2] << 6) & 0xc0);
                        messageBytes[messageBytesPos + 2] =
                            Convert.ToByte((data[n + 2] & 0x7c) >> 2);
                    }
                    if ((n + 3) < data.Length)
                    {
                        messageBytes[messageBytesPos + 2] |=
                            Convert.ToByte((data[n + 3] << 5) & 0xe0);
                        messageBytes[messageBytesPos + 3] =
                            Convert.ToByte((data[n + 3] & 0x78) >> 3);
                    }
                    if ((n + 4) < data.Length)
                    {
                        messageBytes[messageBytesPos + 3] |=
                            Convert.ToByte((data[n + 4] << 4) & 0xf0);
                        messageBytes[messageBytesPos + 4] =
                            Convert.ToByte((data[n + 4] & 0x70) >> 4);
                    }
                    if ((n + 5) < data.Length)
                    {
                        messageBytes[messageBytesPos + 4] |=
                            Convert.ToByte((data[n + 5] << 3) & 0xf8);
                        messageBytes[messageBytesPos + 5] =
                            Convert.ToByte((data[n + 5] & 0x60) >> 5);
                    }
                    if ((n + 6) < data.Length)
                    {
                        messageBytes[messageBytesPos + 5] |=
                            Convert.ToByte((data[n + 6] << 2) & 0xfc);
                        messageBytes[messageBytesPos + 6] =
                            Convert.ToByte((data[n + 6] & 0x40) >> 6);
                    }
                    if ((n + 7) < data.Length)
                    {
                        messageBytes[messageBytesPos + 6] |=
                            Convert.ToByte((data[n + 7] << 1) & 0xfe);
                    }
                    // Each group of eight septets moves the output on by seven bytes.
                    messageBytesPos += 7;
                }
            }

            // Append user data header if specified
            if (userDataHeader != null)
            {
                // The header bytes replace the packed padding at the start of the array.
                userDataHeader.CopyTo(messageBytes, 0);
            }
            return messageBytes;
        }

        /// <summary>
        /// Decodes a byte array of packed 7-bit data into a character string
        /// </summary>
        /// <param name="data">Data to decode</param>
        /// <param name="messageLength">Number of characters in string (not bytes)</param>
        /// <param name="userDataHeader">If specified content of user_data_header tags will be removed from message text</param>
        /// <param name="characterSetReceiveMapping">Custom receive character mapping</param>
        /// <returns></returns>
        private static string Decode7BitsPackedData(byte[] data, int messageLength, 
            byte[] userDataHeader,
            System.Collections.Generic.Dictionary<int, int> characterSetReceiveMapping)
        {
            // Inverse of Encode7BitsPackedData: unpacks the septets, skips those that covered the
            // header, then maps them through the character, extension and custom tables.
            byte[] octetData;
            int octetDataPos = 0;
            int dataPos = 0;

            int n;

            bool extendedCharacterMode = false;
            string message = "";

            // Default character set
            System.Collections.Generic.Dictionary<byte, char> characterSet =
                SmsCharacterSetTables.DefaultCharacterSet;
            System.Collections.Generic.Dictionary<byte, char> extensionSet =
                SmsCharacterSetTables.DefaultExtensionSet;

            // Check for alternative character/extension set in UDH
            if (userDataHeader != null)
            {
                // A one-byte value in header element 0x25 replaces the character table, and one in
                // element 0x24 replaces the extension table.
                byte[] udhData = GetUdhTlvValue(userDataHeader, 0x25);
                if (udhData != null && udhData.Length == 1)
                {
                    characterSet = SmsCharacterSetTables.GetCharacterSet(udhData[0]);
                }

                udhData = GetUdhTlvValue(userDataHeader, 0x24);
                if (udhData != null && udhData.Length == 1)
                {
                    extensionSet = SmsCharacterSetTables.GetExtensionSet(udhData[0]);
                }
            }

            // messageLength is a byte count on entry and becomes the number of septets those bytes
            // hold: 140 bytes give 160 septets, and 7 bytes give 8.
            messageLength = (messageLength * 8) / 7;
            octetData = new byte[messageLength];

            // Convert 7-bit packed data into octet-aligned array
            for (dataPos = 0; dataPos < data.Length; dataPos += 7)
            {
                // Each step rebuilds one septet from the bits spread over two neighbouring bytes.
                // Example: bytes 41 21 unpack to septets 41 and 42.
                octetData[octetDataPos++] = Convert.ToByte(data[dataPos] & 0x7F);
                if ((dataPos + 1) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos] & 0x80) >> 7) | ((data[dataPos + 1] & 0x3F) << 1)));
                }
                if ((dataPos + 2) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 1] & 0xC0) >> 6) | ((data[dataPos + 2] & 0x1F) << 2)));
                }
                if ((dataPos + 3) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 2] & 0xE0) >> 5) | ((data[dataPos + 3] & 0x0F) << 3)));
                }
                if ((dataPos + 4) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 3] & 0xF0) >> 4) | ((data[dataPos + 4] & 0x07) << 4)));
                }
                if ((dataPos + 5) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 4] & 0xF8) >> 3) | ((data[dataPos + 5] & 0x03) << 5)));
                }
                if ((dataPos + 6) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 5] & 0xFC) >> 2) | ((data[dataPos + 6] & 0x01) << 6)));
                }
                // The eighth septet of a group comes entirely from the top seven bits of the
                // group's seventh byte.
                if ((dataPos + 6) < data.Length && octetDataPos < messageLength)
                {
                    octetData[octetDataPos++] =
                        Convert.ToByte((((data[dataPos + 6] & 0xFE) >> 1)));
                }
            }

            // Don't include bytes from the header!
            if (userDataHeader != null && userDataHeader.Length > 0)
            {
                // Header septets are skipped, rounded up: 7 for a 6-byte header, 8 for a 7-byte
                // header.
                octetDataPos = (userDataHeader.Length * 8) / 7;
                if ((userDataHeader.Length * 8) % 7 > 0)
                {
                    octetDataPos++;
                }
            }
            else
            {
                octetDataPos = 0;
            }

            // Convert octet-aligned array into character set
            for (n = octetDataPos; n < messageLength; n++)
            {
                // Check for <ESC> for extension character sets
                if (octetData[n] == 0x1b)
                {
                    // ESC produces nothing; the next septet is looked up in the extension table.
                    extendedCharacterMode = true;
                }
                    // Check for "extension" character
                else if (extendedCharacterMode)
                {
                    if (extensionSet.ContainsKey(octetData[n]))
                    {
                        message += extensionSet[octetData[n]];
                    }
                    else
                    {
                        message += '?';
                    }
                    extendedCharacterMode = false;
                }
                    // Common case, is it non-mapped?
                else
                {
                    // Here the custom mapping applies only to septets that do not follow an
                    // escape, and the escape test runs first.
                    if (characterSetReceiveMapping != null &&
                        characterSetReceiveMapping.ContainsKey(octetData[n]))
                    {
                        message += Convert.ToChar(characterSetReceiveMapping[octetData[n]]);
                    }
                    else // Check default character set
                    {
                        if (characterSet.ContainsKey(octetData[n]))
                        {
                            message += characterSet[octetData[n]];
                        }
                        else
                        {
                            message += '?';
                        }
                    }
                }
            }
            return message;
        }

        public static string GetMessageType(string message)
        {
            int n;
            string messageType = "sms.text";
            // Built-in tables plus the unpadded escape table, all from the reassignable public
            // copies.
            string gsmEscapeCharSet = GsmDefaultCharSet + GsmEscapeCharSet.Replace(" ", "");

            // Stops at the first character found in neither table and reports "sms.unicode"; an
            // empty message stays "sms.text".
            for (n = 0; messageType == "sms.text" && n < message.Length; n++)
            {
                if (gsmEscapeCharSet.IndexOf(message[n]) == -1)
                {
                    messageType = "sms.unicode";
                }
            }

            return messageType;
        }

        public static bool IsMultipartMessage(string message)
        {
            bool isMultipart = false;
            // More than 70 characters counts as multipart for UCS2 and more than 160 for GSM text.
            // Escaped characters count once here, unlike in the text encoders.
            string messageType = GetMessageType(message);

            if (messageType == "sms.unicode")
            {
                if (message.Length > 70)
                {
                    return true;
                }
            }
            else
            {
                if (message.Length > 160)
                {
                    return true;
                }
            }

            return isMultipart;
        }

        private string FilterNonGsmDefaultAlphabetCharacters(string message)
        {
            // Replaces each character outside the GSM default table with '?', keeping the length
            // unchanged.
            string filteredMessage = "";

            for (int n = 0; n < message.Length; n++)
            {
                if (gsmDefaultCharSet.IndexOf(message[n]) != -1)
                {
                    filteredMessage += message[n];
                }
                else
                {
                    filteredMessage += "?";
                }
            }
            return filteredMessage;
        }

        /// <summary>
        /// Retrieves a tag/length/value single tag value from a UDH header
        /// </summary>
        /// <param name="udh">User data header</param>
        /// <param name="tag">8-bit tag to search for</param>
        /// <returns></returns>
        private static byte[] GetUdhTlvValue(byte[] udh, byte tag)
        {
            byte[] value = null;
            // Starts at index 1 to skip the header length byte; each element is id, length, then
            // data. Example: in 05 00 03 2A 02 01, tag 0x00 yields 2A 02 01.
            int pos = 1;

            try
            {
                while (pos < udh.Length)
                {
                    if (udh[pos] == tag)
                    {
                        value = new byte[udh[pos + 1]];
                        Array.Copy(udh, pos + 2, value, 0, udh[pos + 1]);
                        break;
                    }
                    // Jumps over the element's data and its two-byte id/length prefix.
                    pos += udh[pos + 1] + 2;
                }
            }
            catch
            {
                // A truncated element raises an index error, which is turned into null, the same
                // result as "not found".
                value = null;
            }
            return value;
        }

        #endregion

        #region Data conversion methods
        private static bool IsValidHexEncodedString(string hexString)
        {
            // An empty string passes; an odd length or any non-hex character fails.
            if (hexString.Length % 2 != 0)
            {
                return false;
            }
            else
            {
                foreach (char c in hexString)
                {
                    if (!"0123456789ABCDEFabcdef".Contains(c.ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static string EncodeByteArrayToHexString(byte[] source)
        {
            // Upper-case, two digits per byte, no separators: bytes 0A FF give "0AFF".
            StringBuilder dest = new StringBuilder();
            foreach (byte b in source)
            {
                dest.Append(b.ToString("X2"));
            }
            return dest.ToString();
        }

        public static byte[] EncodeHexStringToByteArray(string hexString)
        {
            byte[] byteArray = new byte[0];

            // An odd final digit is ignored: "0A1" gives one byte, 0A. Non-hex text throws
            // FormatException.
            int byteArrayLength = hexString.Length / 2;
            byteArray = new byte[byteArrayLength];

            for (int n = 0; n < byteArrayLength; n++)
            {
                byteArray[n] = Convert.ToByte(Convert.ToByte(hexString.Substring(n * 2, 2), 16));
            }

            return byteArray;
        }

        public static string EncodeByteToHexString(byte source)
        {
            // Always exactly two upper-case digits.
            return source.ToString("X2");
        }

        public static string EncodeIntToHexString(int source)
        {
            // X2 is only a minimum width, so 300 gives "12C".
            return source.ToString("X2");
        }

        public static string EncodeAsciiToHexString(string source)
        {
            // Non-ASCII characters are encoded as '?' (3F) before hex conversion.
            return EncodeByteArrayToHexString(Encoding.ASCII.GetBytes(source));
        }

        public static byte[] EncodeAsciiToByteArray(string source)
        {
            // Non-ASCII characters become '?' bytes.
            return Encoding.ASCII.GetBytes(source);
        }

        #endregion

    }
}
