/*
 * Builds and parses SMPP protocol data units as byte arrays. The Get...Packet builders collect
 * big-endian fields and NUL-terminated strings in an ArrayList, and ComposeSmppPacket prepends the
 * total command_length. The Encode... methods sit above the builders: they normalise and filter
 * message text, split it into parts, add a concatenation user data header, map or 7-bit pack the
 * characters, and take each part's sequence number from the instance's lastSequenceNumber counter,
 * which is incremented without locking. GetSmppResponseRecord goes the other way: it walks a
 * received packet by offset into an SmppDeliverRecord, decodes TLVs and text using the receive
 * configuration, and recognises delivery receipts. Static helpers convert between bytes, hex text
 * and ASCII.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Weldador
{
	/// <summary>
	/// An instance holds the protocol version byte, the send and receive text settings, the
	/// character mappings, the allowed concatenation reference range, the default validity period
	/// and the sequence counter that all outgoing request builders share. The nested types are the
	/// records that the builders read and the decoder fills.
	/// </summary>
	public class SMPP
	{
		/// <summary>
		/// These values serve two roles. Values below 100 can be cast straight to a data_coding
		/// byte, as the decoder and the binary encoders do. The values 100 to 102 only select how
		/// text is converted, for example whether it is 7-bit packed, and the byte actually sent
		/// for text comes from defaultTextCodingSendDcs.
		/// </summary>
		public enum DataCoding
		{
			GSMDefaultAlphabet = 0,
			Binary2 = 2,
			Iso88591 = 3,
			Binary = 4,
			Unicode2 = 8,
			Iso885915 = 100,
			GSMDefaultAlphabet7BitsPacked = 101,
			GSMDefaultAlphabet7BitsPackedIfUDH = 102
		}

		/// <summary>
		/// The decoder sets this from the "stat:" word of a receipt text or from the message_state
		/// TLV. When neither one matches a known word, it stays Unknown.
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
		/// The numeric value becomes the NPI byte when ParseTonNpiAddress reads an address such as
		/// "%1%1%...".
		/// </summary>
		public enum AddressPlan
		{
			Unknown = 0,
			Telephone = 1,
			Data = 3,
			Telex = 4,
			LandMobile = 6,
			Private = 9,
			Ermes = 10,
			Internet = 14,
			WapClientId = 18
		}

		/// <summary>
		/// The numeric value becomes the TON byte. The Encode... methods also use it as the
		/// fallback type when an address gives neither a '+' nor a "%ton%npi%" prefix.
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
		/// GetReceiptString writes these names into receipt text through ToString(), so renaming a
		/// member changes the "stat:" word that receivers see.
		/// </summary>
		public enum DLRStat
		{
			DELIVRD = 1,
			ACCEPTD,
			UNKNOWN
		}

		/// <summary>
		/// The constructor and SmppProtocolVersion convert these to the interface_version bytes
		/// 0x33, 0x34 and 0x50.
		/// </summary>
		public enum SMPPVersion
		{
			SMPP33,
			SMPP34,
			SMPP50
		}

		/// <summary>
		/// One encoded PDU returned by the Encode... methods. The caller keeps sequenceNumber so it
		/// can match the response to this request.
		/// </summary>
		public class Pdu
		{
			/// <summary>
			/// The value -1 means no sequence number has been assigned yet.
			/// </summary>
			public long sequenceNumber = -1;
			public byte[] packet = new byte[0];
			/// <summary>
			/// Only the raw-packet methods fill this, with the hex text of the packet after its
			/// sequence number has been replaced.
			/// </summary>
			public string pduListString = "";
		}

		/// <summary>
		/// The result of the address parsers. The default TON 1 and NPI 1 hold whenever a parser
		/// leaves them unset.
		/// </summary>
		public class SmppAddress
		{
			public byte ton = 1;
			public byte npi = 1;
			public string address = "";
		}

		/// <summary>
		/// SMPP command_id values are stored as long so that response ids with the high bit
		/// 0x80000000 set stay positive. GetSmppResponseRecord relies on this when it tests
		/// commandId &gt;= 0x80000000 to flag a response.
		/// </summary>
		public class CommandId
		{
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
			/// Returns the protocol's lowercase command name for log text and XML. Any id not
			/// listed, including one that DecodeSmppField returned as -1 for a short packet, gives
			/// "unknown".
			/// </summary>
			public static string GetCommandIdString(long commandId)
			{
				string ii = "";
				switch(commandId)
				{
				case GenericNack:
					ii = "generic_nack";
					break;
				case BindReceiver:
					ii = "bind_receiver";
					break;
				case BindReceiverResp:
					ii = "bind_receiver_resp";
					break;
				case BindTransmitter:
					ii = "bind_transmitter";
					break;
				case BindTransmitterResp:
					ii = "bind_transmitter_resp";
					break;
				case QuerySm:
					ii = "query_sm";
					break;
				case QuerySmResp:
					ii = "query_sm_resp";
					break;
				case SubmitSm:
					ii = "submit_sm";
					break;
				case SubmitSmResp:
					ii = "submit_sm_resp";
					break;
				case DeliverSm:
					ii = "deliver_sm";
					break;
				case DeliverSmResp:
					ii = "deliver_sm_resp";
					break;
				case Unbind:
					ii = "unbind";
					break;
				case UnbindResp:
					ii = "unbind_resp";
					break;
				case ReplaceSm:
					ii = "replace_sm";
					break;
				case ReplaceSmResp:
					ii = "replace_sm_resp";
					break;
				case CancelSm:
					ii = "cancel_sm";
					break;
				case CancelSmResp:
					ii = "cancel_sm_resp";
					break;
				case BindTransceiver:
					ii = "bind_transceiver";
					break;
				case BindTransceiverResp:
					ii = "bind_transceiver_resp";
					break;
				case Outbind:
					ii = "outbind";
					break;
				case EnquireLink:
					ii = "enquire_link";
					break;
				case EnquireLinkResp:
					ii = "enquire_link_resp";
					break;
				case SubmitMulti:
					ii = "submit_multi";
					break;
				case SubmitMultiResp:
					ii = "submit_multi_resp";
					break;
				case AlertNotification:
					ii = "alert_notification";
					break;
				case DataSm:
					ii = "data_sm";
					break;
				case DataSmResp:
					ii = "data_sm_resp";
					break;
				default:
					ii = "unknown";
					break;
				}
				
				return ii;
			}
		}

		/// <summary>
		/// SMPP command_status codes. They are sent in responses and turned into text by
		/// GetCommandStatusString.
		/// </summary>
		public class CommandStatus
		{
			public const long ESME_ROK = 0x00000000;
			public const long ESME_RINVMSGLEN = 0x00000001;
			public const long ESME_RINVCMDLEN = 0x00000002;
			public const long ESME_RINVCMDID = 0x00000003;
			public const long ESME_RINVBNDSTS = 0x00000004;
			public const long ESME_RALYBND = 0x00000005;
			public const long ESME_RINVPRTFLG = 0x00000006;
			public const long ESME_RINVREGDLVFLG = 0x00000007;
			public const long ESME_RSYSERR = 0x00000008;
			public const long ESME_RINVSRCADR = 0x0000000A;
			public const long ESME_RINVDSTADR = 0x0000000B;
			public const long ESME_RINVMSGID = 0x0000000C;
			public const long ESME_RBINDFAIL = 0x0000000D;
			public const long ESME_RINVPASWD = 0x0000000E;
			public const long ESME_RINVSYSID = 0x0000000F;
			public const long ESME_RCANCELFAIL = 0x00000011;
			public const long ESME_RREPLACEFAIL = 0x00000013;
			public const long ESME_RMSGQFUL = 0x00000014;
			public const long ESME_RINVSERTYP = 0x00000015;
			public const long ESME_RINVNUMDESTS = 0x00000033;
			public const long ESME_RINVDLNAME = 0x00000034;
			public const long ESME_RINVDESTFLAG = 0x00000040;
			public const long ESME_RINVSUBREP = 0x00000042;
			public const long ESME_RINVESMCLASS = 0x00000043;
			public const long ESME_RCNTSUBDL = 0x00000044;
			public const long ESME_RSUBMITFAIL = 0x00000045;
			public const long ESME_RINVSRCTON = 0x00000048;
			public const long ESME_RINVSRCNPI = 0x00000049;
			public const long ESME_RINVDSTTON = 0x00000050;
			public const long ESME_RINVDSTNPI = 0x00000051;
			public const long ESME_RINVSYSTYP = 0x00000053;
			public const long ESME_RINVREPFLAG = 0x00000054;
			public const long ESME_RINVNUMMSGS = 0x00000055;
			public const long ESME_RTHROTTLED = 0x00000058;
			public const long ESME_RINVSCHED = 0x00000061;
			public const long ESME_RINVEXPIRY = 0x00000062;
			public const long ESME_RINVDFTMSGID = 0x00000063;
			public const long ESME_RX_T_APPN = 0x00000064;
			public const long ESME_RX_P_APPN = 0x00000065;
			public const long ESME_RX_R_APPN = 0x00000066;
			public const long ESME_RQUERYFAIL = 0x00000067;
			public const long ESME_RINVOPTPARSTREAM = 0x000000C0;
			public const long ESME_ROPTPARNOTALLWD = 0x000000C1;
			public const long ESME_RINVPARLEN = 0x000000C2;
			public const long ESME_RMISSINGOPTPARAM = 0x000000C3;
			public const long ESME_RINVOPTPARAMVAL = 0x000000C4;
			public const long ESME_RDELIVERYFAILURE = 0x000000FE;
			public const long ESME_RUNKNOWNERR = 0x000000FF;

			/// <summary>
			/// Maps a status code to its description. Codes without a case fall through the switch
			/// to the same "Unknown Error" text that ESME_RUNKNOWNERR returns.
			/// </summary>
			public static string GetCommandStatusString(long errorCode)
			{
				switch(errorCode)
				{
				case ESME_ROK:
					return "No Error";
				case ESME_RINVMSGLEN:
					return "Message Length is invalid";
				case ESME_RINVCMDLEN:
					return "Command Length is invalid";
				case ESME_RINVCMDID:
					return "Invalid Command ID";
				case ESME_RINVBNDSTS:
					return "Incorrect BIND Status for given command";
				case ESME_RALYBND:
					return "ESME Already in Bound State";
				case ESME_RINVPRTFLG:
					return "Invalid Priority Flag";
				case ESME_RINVREGDLVFLG:
					return "Invalid Registered Delivery Flag";
				case ESME_RSYSERR:
					return "System Error";
				case ESME_RINVSRCADR:
					return "Invalid Source Address";
				case ESME_RINVDSTADR:
					return "Invalid Destination Address";
				case ESME_RINVMSGID:
					return "Message ID is invalid";
				case ESME_RBINDFAIL:
					return "Bind Failed";
				case ESME_RINVPASWD:
					return "Invalid Password";
				case ESME_RINVSYSID:
					return "Invalid User Name (System ID)";
				case ESME_RCANCELFAIL:
					return "Cancel SM Failed";
				case ESME_RREPLACEFAIL:
					return "Replace SM Failed";
				case ESME_RMSGQFUL:
					return "Message Queue Full";
				case ESME_RINVSERTYP:
					return "Invalid Service Type";
				case ESME_RINVNUMDESTS:
					return "Invalid number of destinations";
				case ESME_RINVDLNAME:
					return "Invalid Distribution List name";
				case ESME_RINVDESTFLAG:
					return "Destination flag is invalid (submit_multi)";
				case ESME_RINVSUBREP:
					return "Invalid ‘submit with replace’ request (i.e.  submit_sm with replace_if_present_flag set)";
				case ESME_RINVESMCLASS:
					return "Invalid esm_class field data";
				case ESME_RCNTSUBDL:
					return "Cannot Submit to Distribution List";
				case ESME_RSUBMITFAIL:
					return "submit_sm, submit_multi or data_sm operation failed";
				case ESME_RINVSRCTON:
					return "Invalid Source address TON";
				case ESME_RINVSRCNPI:
					return "Invalid Source address NPI";
				case ESME_RINVDSTTON:
					return "Invalid Destination address TON";
				case ESME_RINVDSTNPI:
					return "Invalid Destination address NPI";
				case ESME_RINVSYSTYP:
					return "Invalid system_type field";
				case ESME_RINVREPFLAG:
					return "Invalid replace_if_present flag";
				case ESME_RINVNUMMSGS:
					return "Invalid number of messages";
				case ESME_RTHROTTLED:
					return "Throttling error (ESME has exceeded allowed message limits)";
				case ESME_RINVSCHED:
					return "Invalid Scheduled Delivery Time";
				case ESME_RINVEXPIRY:
					return "Invalid message validity period (Expiry time)";
				case ESME_RINVDFTMSGID:
					return "Predefined Message Invalid or Not Found";
				case ESME_RX_T_APPN:
					return "ESME Receiver Temporary App Error Code";
				case ESME_RX_P_APPN:
					return "ESME Receiver Permanent App Error Code";
				case ESME_RX_R_APPN:
					return "ESME Receiver Reject Message Error Code";
				case ESME_RQUERYFAIL:
					return "query_sm request failed";
				case ESME_RINVOPTPARSTREAM:
					return "Error in the optional part of the PDU Body.";
				case ESME_ROPTPARNOTALLWD:
					return "Optional Parameter not allowed";
				case ESME_RINVPARLEN:
					return "Invalid Parameter Length.";
				case ESME_RMISSINGOPTPARAM:
					return "Expected Optional Parameter missing";
				case ESME_RINVOPTPARAMVAL:
					return "Invalid Optional Parameter Value";
				case ESME_RDELIVERYFAILURE:
					return "Delivery Failure (used for data_sm_resp)";
				case ESME_RUNKNOWNERR:
					return "Unknown Error";
				}
				
				return "Unknown Error";
			}
		}

		/// <summary>
		/// One optional parameter: a tag, a length, the raw bytes, and a readable name and text
		/// value that the three-argument constructor fills for known tags.
		/// </summary>
		public class TLV
		{
			public byte[] binaryValue;

			/// <summary>
			/// Reads the raw bytes as ASCII, so bytes above 0x7F become '?'. Returns "" when no
			/// bytes are held.
			/// </summary>
			public string ToString()
			{
				string theString = "";
				
				if(binaryValue != null)
				{
					theString = Encoding.ASCII.GetString(binaryValue);
				}
				
				return theString;
			}

			/// <summary>
			/// Same as ToString(), but stops at the first NUL, the way a C-string field ends. For
			/// example, bytes "abc\0xyz" give "abc".
			/// </summary>
			public string ToCString()
			{
				string theString = "";
				
				if(binaryValue != null)
				{
					theString = Encoding.ASCII.GetString(binaryValue);
					
					if(theString.Contains("\0"))
					{
						theString = theString.Substring(0, theString.IndexOf('\0'));
					}
				}
				
				return theString;
			}

			/// <summary>
			/// Reads the bytes as a big-endian unsigned number, so {0x01, 0x02} gives 258. It
			/// returns -1 when no bytes are held and 0 for an empty array, which lets callers tell
			/// "absent" from "zero".
			/// </summary>
			public int ToInt32()
			{
				int tagValue = -1;
				
				if(binaryValue != null)
				{
					tagValue = 0;
					foreach(byte theByte in binaryValue)
					{
						tagValue *= 256;
						tagValue += theByte;
					}
				}
				
				return tagValue;
			}
			/// <summary>
			/// SMPP optional parameter tag numbers. TLV, TLVList and the decoder compare tags
			/// against these.
			/// </summary>
			public const int dest_addr_subunit = 0x0005;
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
			/// Until a constructor or parser sets tag and length, they stay -1. value is the
			/// readable rendering and stays "" for tags the constructor does not interpret.
			/// </summary>
			public int tag = -1;
			public string name = "";
			public int length = -1;
			public string value = "";
			
			/// <summary>
			/// TLVList's text and XML parsers use this constructor and set the fields themselves,
			/// so name and value stay "".
			/// </summary>
			public TLV()
			{
			}

			/// <summary>
			/// The input array is copied into binaryValue, so a later change to the caller's buffer
			/// does not alter this TLV. binaryValue must be set before the switch, because the
			/// ToCString cases below read it.
			/// </summary>
			public TLV(int tag, int length, byte[] value)
			{
				this.tag = tag;
				this.length = length;
				
				if(value != null)
				{
					this.binaryValue = new byte[value.Length];
					value.CopyTo(this.binaryValue, 0);
				}
				
				// Each case sets the protocol name. Only a few cases also build value from the
				// bytes; the rest leave it "".
				switch(tag)
				{
				// Only the first byte is read. A byte outside 0 to 4 gives "reserved", and a null
				// or empty value leaves the text "".
				case dest_addr_subunit:
					this.name = "dest_addr_subunit";
					
					if(value != null && value.Length >= 1)
					{
						switch(value[0])
						{
						case 0x00:
							this.value = "Unknown (default)";
							break;
						case 0x01:
							this.value = "MS Display";
							break;
						case 0x02:
							this.value = "Mobile Equipment";
							break;
						case 0x03:
							this.value = "Smart Card 1 (expected to be SIM if a SIM exists in the MS)";
							break;
						case 0x04:
							this.value = "External Unit 1";
							break;
						default:
							this.value = "reserved";
							break;
						}
					}
					break;
				case dest_network_type:
					this.name = "dest_network_type";
					
					if(value != null && value.Length >= 1)
					{
						switch(value[0])
						{
						case 0x00:
							this.value = "Unknown (default)";
							break;
						case 0x01:
							this.value = "MS Display";
							break;
						case 0x02:
							this.value = "Mobile Equipment";
							break;
						case 0x03:
							this.value = "Smart Card 1 (expected to be SIM if a SIM exists in the MS)";
							break;
						case 0x04:
							this.value = "External Unit 1";
							break;
						default:
							this.value = "reserved";
							break;
						}
					}
					break;
				case dest_bearer_type:
					this.name = "dest_bearer_type";
					break;
				case dest_telematics_id:
					this.name = "dest_telematics_id";
					break;
				case source_addr_subunit:
					this.name = "source_addr_subunit";
					break;
				case source_network_type:
					this.name = "source_network_type";
					break;
				case source_bearer_type:
					this.name = "source_bearer_type";
					break;
				case source_telematics_id:
					this.name = "source_telematics_id";
					break;
				case qos_time_to_live:
					this.name = "qos_time_to_live";
					break;
				case payload_type:
					this.name = "payload_type";
					break;
				// The value is the NUL-terminated text, taken from the bytes copied above.
				case additional_status_info_text:
					this.name = "additional_status_info_text";
					this.value = this.ToCString();
					break;
				case receipted_message_id:
					this.name = "receipted_message_id";
					this.value = this.ToCString();
					break;
				case ms_msg_wait_facilities:
					this.name = "ms_msg_wait_facilities";
					break;
				case privacy_indicator:
					this.name = "privacy_indicator";
					break;
				case source_subaddress:
					this.name = "source_subaddress";
					break;
				case dest_subaddress:
					this.name = "dest_subaddress";
					break;
				case user_message_reference:
					this.name = "user_message_reference";
					break;
				case user_response_code:
					this.name = "user_response_code";
					break;
				case source_port:
					this.name = "source_port";
					break;
				case destination_port:
					this.name = "destination_port";
					break;
				case sar_msg_ref_num:
					this.name = "sar_msg_ref_num";
					break;
				case language_indicator:
					this.name = "language_indicator";
					break;
				case sar_total_segments:
					this.name = "sar_total_segments";
					break;
				case sar_segment_seqnum:
					this.name = "sar_segment_seqnum";
					break;
				case SC_interface_version:
					this.name = "SC_interface_version";
					break;
				case callback_num_pres_ind:
					this.name = "callback_num_pres_ind";
					break;
				case callback_num_atag:
					this.name = "callback_num_atag";
					break;
				case number_of_messages:
					this.name = "number_of_messages";
					break;
				case callback_num:
					this.name = "callback_num";
					break;
				case dpf_result:
					this.name = "dpf_result";
					break;
				case set_dpf:
					this.name = "set_dpf";
					break;
				case ms_availability_status:
					this.name = "ms_availability_status";
					break;
				// The value is expected to be exactly 3 bytes. The first byte is not read, and
				// bytes 1 and 2 form a big-endian code: {0x03, 0x00, 0x45} gives "69". Any other
				// length gives "". GetReceiptTlvString builds values in this layout.
				case network_error_code:
					this.name = "network_error_code";
					this.value = "";
					
					if(value != null && value.Length == 3)
					{
						this.value = (value[1] * 256 + value[2]).ToString();
					}
					break;
				case message_payload:
					this.name = "message_payload";
					break;
				// The default "-1" stands for "not exactly one byte". GetSmppResponseRecord passes
				// this text to Convert.ToInt32 as errorCode.
				case delivery_failure_reason:
					this.name = "delivery_failure_reason";
					this.value = "-1";
					
					if(value != null && value.Length == 1)
					{
						this.value = value[0].ToString();
					}
					break;
				case more_messages_to_send:
					this.name = "more_messages_to_send";
					break;
				// The first byte becomes the receipt status word that GetSmppResponseRecord
				// compares against. Bytes 0 and above 8 leave the value "", which matches no state
				// there.
				case message_state:
					this.name = "message_state";
					
					if(value != null && value.Length >= 1)
					{
						switch(value[0])
						{
						case 1:
							this.value = "ENROUTE";
							break;
						case 2:
							this.value = "DELIVRD";
							break;
						case 3:
							this.value = "EXPIRED";
							break;
						case 4:
							this.value = "DELETED";
							break;
						case 5:
							this.value = "UNDELIV";
							break;
						case 6:
							this.value = "ACCEPTD";
							break;
						case 7:
							this.value = "UNKNOWN";
							break;
						case 8:
							this.value = "REJECTD";
							break;
						}
					}
					break;
				case ussd_service_op:
					this.name = "ussd_service_op";
					break;
				case display_time:
					this.name = "display_time";
					break;
				case sms_signal:
					this.name = "sms_signal";
					break;
				case ms_validity:
					this.name = "ms_validity";
					break;
				case alert_on_message_delivery:
					this.name = "alert_on_message_delivery";
					break;
				case its_reply_type:
					this.name = "its_reply_type";
					break;
				case its_session_info:
					this.name = "its_session_info";
					break;
				// Tags not listed here still keep their bytes; they are just named "unknown".
				default:
					this.name = "unknown";
					break;
				}
			}
		}

		/// <summary>
		/// An ArrayList of TLV objects. It can be built from "tag:hex" text, from XML or by the
		/// packet decoder, and written back out in each of those forms.
		/// </summary>
		public class TLVList : System.Collections.ArrayList
		{
			public enum TLVFormat
			{
				XML
			}

			public TLVList() : base()
			{
			}

			/// <summary>
			/// Parses text such as "0x0204:0001;0x020E:02": expressions separated by ';' or ',',
			/// each a hex tag and hex bytes joined by ':'. Blank text gives an empty list, but the
			/// text must not be null because Trim runs before the try. Any malformed expression
			/// throws, wrapped as "Decoding error in TLVList field".
			/// </summary>
			public TLVList(string tlvListString) : base()
			{
				if(tlvListString.Trim() != "")
				{
					try
					{
						// RemoveEmptyEntries lets a trailing or doubled separator, as in
						// "0x0204:0001;;", pass without error.
						string[] expressions = tlvListString.Trim().Split(new char[] {';', ','}, StringSplitOptions.RemoveEmptyEntries);
						TLV newTlv;
						
						foreach(string expression in expressions)
						{
							string[] tlvFields = expression.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
							if(tlvFields.Length == 2)
							{
								newTlv = new TLV();
								// Convert.ToInt32 with base 16 also accepts a leading "0x", which
								// is the prefix that ToString writes.
								newTlv.tag = Convert.ToInt32(tlvFields[0], 16);
								// A tag must fit the two bytes that GetSmppTlvField writes for it.
								if(newTlv.tag < 0 || newTlv.tag > 0xFFFF)
								{
									throw new Exception();
								}
								// An odd hex digit at the end is dropped by
								// EncodeHexStringToByteArray, and a non-hex digit throws a
								// FormatException, which the catch below wraps.
								newTlv.binaryValue = SMPP.EncodeHexStringToByteArray(tlvFields[1]);
								newTlv.length = newTlv.binaryValue.Length / 2;
								this.Add(newTlv);
							}
							else
							{
								throw new Exception();
							}
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Decoding error in TLVList field", ex);
					}
				}
			}

			/// <summary>
			/// Parses the layout that ToXmlString writes: &lt;TLV tag="0x...."&gt; elements, each
			/// with a &lt;BinaryValue&gt; hex child. Other children, such as TextValue, are
			/// skipped. Because DTD processing is prohibited, a document that has a DTD makes the
			/// reader throw, and the catch wraps that error.
			/// </summary>
			public TLVList(string xmlString, TLVFormat format) : base()
			{
				TLV newTlv;
				int tag = -1;
				string tlvString = null;
				
				if(xmlString.Trim() != "")
				{
					try
					{
						XmlTextReader xr = new XmlTextReader(new StringReader(xmlString.Trim()));
						// This setting must come before the first Read, since the reader checks it
						// when it meets the DOCTYPE.
						xr.DtdProcessing = DtdProcessing.Prohibit;
						byte[] tlvValue;
						while(xr.Read())
						{
							// The tag attribute is read while the reader sits on the TLV element.
							// For a closing </TLV> tag GetAttribute returns null, and
							// Convert.ToInt32(null, 16) gives 0.
							if(xr.Name == "TLV")
							{
								tag = Convert.ToInt32(xr.GetAttribute("tag"), 16);
								tlvString = null;
								tlvValue = new byte[0];
								
								// The reader moves through the TLV's children until it returns to
								// the TLV's own depth, which is its closing tag. ReadString
								// collects the text of BinaryValue on the way.
								int tlvDepth = xr.Depth;
								xr.Read();
								while(xr.Depth != tlvDepth)
								{
									if(xr.Name == "BinaryValue")
									{
										tlvString = xr.ReadString().Trim();
									}
									xr.Read();
								}
								
								// A TLV element with no BinaryValue child makes the whole list
								// fail rather than be added without a value.
								if(tlvString != null)
								{
									tlvValue = SMPP.EncodeHexStringToByteArray(tlvString);
									
									newTlv = new TLV();
									newTlv.tag = tag;
									newTlv.binaryValue = tlvValue;
									newTlv.length = newTlv.binaryValue.Length / 2;
									this.Add(newTlv);
								} else
								{
									throw new Exception("BinaryValue field not specified for TLV");
								}
							}
						}
					}
					catch(Exception ex)
					{
						throw new Exception("XML decoding error in TLVList field", ex);
					}
				}
			}

			/// <summary>
			/// Writes the "0xTAG:HEX" form, joined by ';', that the string constructor reads back.
			/// X2 gives at least two hex digits, so tag 0x0204 becomes "0x204". An empty list gives
			/// "".
			/// </summary>
			public override string ToString()
			{
				string theString = "";
				
				if(this.Count > 0)
				{
					foreach(TLV tlv in this)
					{
						if(theString != "")
						{
							theString += ';';
						}
						theString += "0x" + tlv.tag.ToString("X2") + ":" + SMPP.EncodeByteArrayToHexString(tlv.binaryValue);
					}
				}
				
				return theString;
			}

			/// <summary>
			/// Writes each TLV as it would appear on the wire, as hex text: a 4-digit tag, a
			/// 4-digit length, then the bytes. For example, tag 0x020E with length 1 and byte 02
			/// gives "020E000102". The stored length field is written as it is, not recomputed from
			/// the bytes.
			/// </summary>
			public string ToPacketString()
			{
				string packetString = "";
				
				if(this.Count > 0)
				{
					foreach(TLV tlv in this)
					{
						packetString += tlv.tag.ToString("X4") + tlv.length.ToString("X4") + SMPP.EncodeByteArrayToHexString(tlv.binaryValue);
					}
				}
				
				return packetString;
			}

			/// <summary>
			/// Writes an indented &lt;TLVList&gt; document with the tag, name and length as
			/// attributes, and BinaryValue and TextValue children when present. An empty list gives
			/// "" rather than an empty element.
			/// </summary>
			public string ToXmlString()
			{
				string xmlString = "";
				
				if(this.Count > 0)
				{
					StringWriter strw = new StringWriter();
					XmlTextWriter xtw = new XmlTextWriter(strw);
					xtw.Formatting = System.Xml.Formatting.Indented;
					xtw.WriteStartElement("TLVList");
					
					foreach(TLV tlv in this)
					{
						xtw.WriteStartElement("TLV");

						xtw.WriteAttributeString("tag", "0x" + tlv.tag.ToString("X4"));
						xtw.WriteAttributeString("name", tlv.name);
						xtw.WriteAttributeString("length", tlv.length.ToString());
						
						if(tlv.binaryValue != null)
						{
							xtw.WriteElementString("BinaryValue", SMPP.EncodeByteArrayToHexString(tlv.binaryValue));
						}
						// TextValue is written only for tags that the TLV constructor renders as
						// text.
						if(tlv.value != "")
						{
							xtw.WriteElementString("TextValue", tlv.value);
						}
						
						xtw.WriteEndElement();					
					}
					
					xtw.WriteEndElement();
					
					xmlString = strw.ToString();
				}
				
				return xmlString;
			}
		}

		/// <summary>
		/// The decoder's output for any received PDU, and also the input that GetDeliverSmPacket
		/// and GetDataSmPacket read when this side sends deliver_sm or data_sm. Many fields are
		/// used in only one of those roles.
		/// </summary>
		public class SmppDeliverRecord
		{
			public bool isReceipt = false;
			public MessageState messageState = MessageState.Unknown;

			public byte esmClass = 0;
			public byte protocolId = 0;
			public byte priorityFlag = 0;
			public long validityPeriod = 0;
			public byte registeredDelivery = 0;
			public byte replaceIfPresentFlag = 0;
			public byte dataCoding = 0x00;
			public byte smDefaultMsgIdsmLength = 0;
			public byte smLength = 0;
			public int concatMessageReference = 0;
			public bool usePayloadTlv = false;
			public bool statusReportRequest = false;
			public bool flash = false;
			public byte messageReference = 0;

			/// <summary>
			/// Writes a short XML summary: the command name, the decoded message, each address only
			/// if it is not empty, and every TLV in the same element layout that
			/// TLVList.ToXmlString uses.
			/// </summary>
			public string ToXmlString()
			{
				StringWriter strw = new StringWriter();
				XmlTextWriter xtw = new XmlTextWriter(strw);
				xtw.Formatting = System.Xml.Formatting.Indented;
				xtw.WriteStartElement("SMPP");

				// A record that was built for sending has commandId -1, which GetCommandIdString
				// renders as "unknown".
				xtw.WriteAttributeString("command-id", CommandId.GetCommandIdString(this.commandId));
				xtw.WriteElementString("Message", this.message);
				if(this.sourceAddress != "")
				{
					xtw.WriteElementString("SourceAddress", this.sourceAddress);
				}
				if(this.destinationAddress != "")
				{
					xtw.WriteElementString("DestinationAddress", this.destinationAddress);
				}
				if(this.tlvList != null)
				{
					foreach(TLV tlv in this.tlvList)
					{
						xtw.WriteStartElement("TLV");

						xtw.WriteAttributeString("tag", "0x" + tlv.tag.ToString("X4"));
						xtw.WriteAttributeString("name", tlv.name);
						xtw.WriteAttributeString("length", tlv.length.ToString());
						
						if(tlv.binaryValue != null)
						{
							xtw.WriteElementString("BinaryValue", SMPP.EncodeByteArrayToHexString(tlv.binaryValue));
						}
						if(tlv.value != "")
						{
							xtw.WriteElementString("TextValue", tlv.value);
						}
						
						xtw.WriteEndElement();					
					}
				}

				xtw.WriteEndElement();
				return strw.ToString();
			}

			/// <summary>
			/// Upper-case hex of the whole received packet with no separators, filled by
			/// GetSmppResponseRecord.
			/// </summary>
			public string packet = "";
			
			/// <summary>
			/// The -1 defaults below mean the decoder did not find that field in the packet.
			/// </summary>
			public bool isResponse = true;
			public long commandLength = -1;
			public long commandId = -1;
			public long commandStatus = -1;
			public long sequenceNumber = -1;
			public string systemId = "";
			public string password = "";
			public string systemType = "";
			public string messageId = "";
			/// <summary>
			/// For receipts this is replaced by the parsed "done date:". When that date cannot be
			/// parsed, it is set to DateTime.MaxValue.
			/// </summary>
			public DateTime finalDate = DateTime.Now;
			public long errorCode = -1;
			public string errorCodeString = "";
			public SMPPVersion interfaceVersion = SMPPVersion.SMPP34;
			public string serviceType = "";
			public byte sourceAddressTon = 1;
			public byte sourceAddressNpi = 1;
			public string sourceAddress = "";
			public byte destinationAddressTon = 1;
			public byte destinationAddressNpi = 1;
			public string destinationAddress = "";
			/// <summary>
			/// MinValue means no schedule_delivery_time was given or it could not be parsed, which
			/// is DecodeSmppDate's failure value.
			/// </summary>
			public DateTime scheduleDeliveryTime = DateTime.MinValue;
			public string message = "";
			/// <summary>
			/// Comma-separated hex made by the decoder: "DCS,PID,ESM,UDH,UserData". The UDH slot
			/// stays empty when there is no header.
			/// </summary>
			public string binaryMessage = "";
			/// <summary>
			/// When dataHeader is not empty, the builders set the 0x40 bit of esm_class and put
			/// these bytes in front of shortMessage.
			/// </summary>
			public byte[] dataHeader = new byte[0];
			public byte[] shortMessage = new byte[0];
			
			/// <summary>
			/// The decoder sets this to "sms.text", "sms.binary" or "sms.unicode", with ".flash"
			/// added to the text type when the flash coding was seen.
			/// </summary>
			public string messageType = "sms.text";

			/// <summary>
			/// Defaults of part 1 of 1 describe an unsplit message. The sar TLVs or a concatenation
			/// UDH overwrite them.
			/// </summary>
			public int concatTotalMessageParts = 1;
			public int concatMessagePart = 1;
			
			public string receiptMessageId = "";
			
			/// <summary>
			/// Builders send each TLV in this list. The decoder replaces the list with the TLVs it
			/// parsed.
			/// </summary>
			public TLVList tlvList = new TLVList();
		}

		/// <summary>
		/// The input to GetSubmitSmPacket and to the SmsSubmitInfo overload of GetDataSmPacket. The
		/// Encode... submit methods fill one of these for each message part.
		/// </summary>
		public class SmsSubmitInfo
		{
			public byte messageReference = 0;
			public DateTime sendTime = DateTime.Now;
			public byte destinationAddressTon = 1;
			public byte destinationAddressNpi = 1;
			public byte sourceAddressTon = 1;
			public byte sourceAddressNpi = 1;
			public string serviceType = "";
			public string destinationAddress = "";
			public string sourceAddress = "";
			public byte dataCoding = 0x00;
			public byte messagePart = 0;
			public int concatenatedMessageReference = 0;
			public bool statusReportRequest = true;
			public byte relativeValidity = 0xA9;
			public byte[] shortMessage = new byte[0];
			public byte[] dataHeader = new byte[0];
			public byte maxMessageParts = 1;
			public long sequenceNumber = -1;
			/// <summary>
			/// Hex text of a data_coding byte, such as "F5". When it is set and parses, the packet
			/// builders use it instead of dataCoding and write it back into dataCoding.
			/// </summary>
			public string manualDataCoding = null;
			public string manualDataLength = null;
			/// <summary>
			/// Sent as a C-string field of at most 16 characters. An empty string sends a single
			/// NUL, meaning no validity period.
			/// </summary>
			public string validityPeriod = "";
			public TLVList tlvList = new TLVList();
			public byte protocolId = 0;
			public bool flash = false;
			public bool usePayloadTlv = false;
		}

		/// <summary>
		/// The last sequence number handed out. GetSequenceNumber increments it before each request
		/// that this instance builds.
		/// </summary>
		private long lastSequenceNumber;
		private SMPP.DataCoding defaultTextCodingSend;
		/// <summary>
		/// The byte placed in data_coding for text messages. defaultTextCodingSend, by contrast,
		/// only decides how the characters are filtered and encoded.
		/// </summary>
		private int defaultTextCodingSendDcs;
		private SMPP.DataCoding defaultTextCodingReceive;
		private SMPP.DataCoding defaultBinaryCoding = SMPP.DataCoding.Binary;
		/// <summary>
		/// Maps a character code to the byte to send. Characters with an entry skip the built-in
		/// tables, and entries above 255 are sent as '?'.
		/// </summary>
		private Dictionary<int, int> characterSetSendMapping = new Dictionary<int, int>();
		/// <summary>
		/// Maps a received byte to a character code. It is checked before the built-in tables in
		/// every text decoding branch.
		/// </summary>
		private Dictionary<int, int> characterSetReceiveMapping = new Dictionary<int, int>();
		/// <summary>
		/// A numeric source address with at most this many digits is sent as TON 3 with NPI 0.
		/// Longer ones get the default type.
		/// </summary>
		private int maxShortCodeLength = 5;
		/// <summary>
		/// The validity string used when an Encode... method is called with validityPeriod 0.
		/// </summary>
		private string validityPeriod = "";
		/// <summary>
		/// Selects the 7-byte UDH with a 16-bit reference (information element 0x08) instead of the
		/// 6-byte UDH with an 8-bit reference (element 0x00). This also reduces the text per part
		/// by one septet or one UCS-2 character.
		/// </summary>
		private bool use16BitConcatenationId = false;
		private int minimumConcatenationId = 0;
		private int maximumConcatenationId = 0xFF;
		/// <summary>
		/// The interface_version byte written in bind requests. When it is 0x33, optional TLVs are
		/// left out of submit_sm and deliver_sm.
		/// </summary>
		private byte smppVersion = 0x34;

		/// <summary>
		/// The position of a character in this string is the byte sent for it when the ISO-8859-1
		/// setting is active. A character missing from the string is sent as '?'. Because '?' fills
		/// many positions, IndexOf('?') would not give its real byte, so the encoders handle '?'
		/// separately.
		/// </summary>
		public static readonly string iso88591CharSet = @"??????????" + "\n" + @"?" + "\r" + @"??????????????????? !""#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\]^_?abcdefghijklmnopqrstuvwxyz{|}~?€????????????????????????????????¡?£?¥?§???????????????????????¿????ÄÅÆÇ?É???????Ñ????Ö?Ø???Ü??ßà???äåæ?èé??ì????ñò???ö?øù??ü???";
		public static readonly string iso885915CharSet = @"??????????" + "\n" + @"?" + "\r" + @"??????????????????? !""#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\]^_?abcdefghijklmnopqrstuvwxyz{|}~??????????????????????????????????¡?£€¥?§???????????????????????¿????ÄÅÆÇ?É???????Ñ????Ö?Ø???Ü??ßà???äåæ?èé??ì????ñò???ö?øù??ü???";
		/// <summary>
		/// The position of each character is its 7-bit code, so IndexOf gives the septet value for
		/// the encoders. The ESC character (char)27 sits at its own position so that escape
		/// sequences pass through unchanged.
		/// </summary>
		public static readonly string gsmDefaultCharSet = @"@£$¥èéùìòÇ" + "\n" + @"Øø" + "\r" + @"ÅåΔ_ΦΓΛΩΠΨΣΘΞ" + (char)27 + @"ÆæßÉ !""#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		/// <summary>
		/// Lined up with gsmDefaultCharSet: a character found at some index here is sent as ESC
		/// followed by gsmDefaultCharSet[index], whose own index is the extension code. Spaces fill
		/// the unused positions, and callers strip them before testing whether a character belongs
		/// to the set.
		/// </summary>
		public static readonly string gsmEscapeCharSet = "          " + (char)12 + @"         ^                   {}     \            [~] |                                    €                          ";
		
		/// <summary>
		/// These public, writable copies of the two tables are the ones GetMessageType reads.
		/// Changing them does not affect the encoders, which read the readonly fields.
		/// </summary>
		public static string GsmDefaultCharSet = @"@£$¥èéùìòÇ" + "\n" + @"Øø" + "\r" + @"ÅåΔ_ΦΓΛΩΠΨΣΘΞ" + (char)27 + @"ÆæßÉ !""#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
		public static string GsmEscapeCharSet = "          " + (char)12 + @"         ^                   {}     \            [~] |                                    €                          ";
		#region Constructors
		/// <summary>
		/// A null mapping dictionary keeps the empty default. The concatenation range starts at 0
		/// to 255, or 0 to 65535 with 16-bit ids, and the arguments can only narrow it. For
		/// example, 8-bit with min 10 and max 200 gives 10 to 200. A max of 1000 leaves 255. Min 50
		/// with max 50 resets min to 0 and gives 0 to 50.
		/// </summary>
		public SMPP(SMPP.SMPPVersion protocolVersion, SMPP.DataCoding defaultTextEncodingSend, Dictionary<int, int> characterSetSendMapping, int defaultTextEncodingSendDcs, SMPP.DataCoding defaultTextEncodingReceive, Dictionary<int, int> characterSetReceiveMapping, SMPP.DataCoding defaultBinaryEncoding, int maxShortCodeLength, long lastSequenceNumber, string validityPeriod, bool use16BitConcatenationId, int minimumConcatenationId, int maximumConcatenationId)
		{
			switch(protocolVersion)
			{
			case SMPPVersion.SMPP33:
				this.smppVersion = 0x33;
				break;
			case SMPPVersion.SMPP50:
				this.smppVersion = 0x50;
				break;
			case SMPPVersion.SMPP34:
			default:
				this.smppVersion = 0x34;
				break;
			}
			// The send-side enum and the DCS byte are stored separately, so a caller can pair any
			// character handling with any data_coding value.
			this.defaultTextCodingSend = defaultTextEncodingSend;
			if(characterSetSendMapping != null)
			{
				this.characterSetSendMapping = characterSetSendMapping;
			}
			this.defaultTextCodingSendDcs = defaultTextEncodingSendDcs;
			this.defaultTextCodingReceive = defaultTextEncodingReceive;
			if(characterSetReceiveMapping != null)
			{
				this.characterSetReceiveMapping = characterSetReceiveMapping;
			}
			this.defaultBinaryCoding = defaultBinaryEncoding;
			this.maxShortCodeLength = maxShortCodeLength;
			this.lastSequenceNumber = lastSequenceNumber;
			this.validityPeriod = validityPeriod;
			this.use16BitConcatenationId = use16BitConcatenationId;
			
			// The width limit has to be set before the arguments are compared with it below.
			if(use16BitConcatenationId)
			{
				this.maximumConcatenationId = 0xFFFF;
			}
			// A minimum that is not below the maximum is dropped to 0 rather than making the range
			// empty.
			if(minimumConcatenationId >= maximumConcatenationId)
			{
				minimumConcatenationId = 0;
			}
			if(maximumConcatenationId <= minimumConcatenationId)
			{
				maximumConcatenationId = this.maximumConcatenationId;
			}
			// Taking the larger minimum and the smaller maximum is how the arguments narrow the
			// default range without ever widening it.
			if(this.minimumConcatenationId < minimumConcatenationId)
			{
				this.minimumConcatenationId = minimumConcatenationId;
			}
			if(this.maximumConcatenationId > maximumConcatenationId)
			{
				this.maximumConcatenationId = maximumConcatenationId;
			}
		}
		#endregion

		#region Accessors
		/// <summary>
		/// Any byte other than 0x33 or 0x50 is reported as SMPP34, which matches what the
		/// constructor and the setter store for unknown enum values.
		/// </summary>
		public SMPP.SMPPVersion SmppProtocolVersion
		{
			get
			{
				switch(this.smppVersion)
				{
				case 0x33:
					return SMPPVersion.SMPP33;
				case 0x50:
					return SMPPVersion.SMPP50;
				case 0x34:
				default:
					return SMPPVersion.SMPP34;
				}
			}
			set
			{
				switch(value)
				{
				case SMPPVersion.SMPP33:
					this.smppVersion = 0x33;
					break;
				case SMPPVersion.SMPP50:
					this.smppVersion = 0x50;
					break;
				case SMPPVersion.SMPP34:
				default:
					this.smppVersion = 0x34;
					break;
				}
			}
		}
		public SMPP.DataCoding DefaultTextEncodingSend
		{
			set
			{
				this.defaultTextCodingSend = value;
			}
		}

		public SMPP.DataCoding DefaultTextEncodingReceive
		{
			set
			{
				this.defaultTextCodingReceive = value;
			}
		}
		/// <summary>
		/// Setting this resets the maximum to the full 8-bit or 16-bit width, discarding any
		/// narrower maximum the constructor applied. The minimum is left unchanged.
		/// </summary>
		public bool Use16BitConcatenationId
		{
			set
			{
				this.use16BitConcatenationId = value;
				this.maximumConcatenationId = (use16BitConcatenationId) ? 65535 : 255;
			}
		}

		/// <summary>
		/// Lets the owner save the counter and restore it on a new instance, so sequence numbers
		/// continue instead of restarting.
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
		#endregion

		#region Public methods
		/// <summary>
		/// The status is always ESME_RINVCMDID and there is no body, so the packet is 16 bytes:
		/// length, id, status and sequence.
		/// </summary>
		public byte[] GetGenericNackResponsePacket(long sequenceNumber)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.GenericNack, 4));
			fieldList.Add (GetSmppField(CommandStatus.ESME_RINVCMDID, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// Echoes the request's sequence number with status 0. The result is 16 bytes.
		/// </summary>
		public byte[] GetEnquireLinkResponsePacket(long sequenceNumber)
		{
			return GetEnquireLinkResponsePacket(sequenceNumber, 0);
		}

		public byte[] GetEnquireLinkResponsePacket(long sequenceNumber, long commandStatus)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.EnquireLinkResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			return ComposeSmppPacket(fieldList);
		}

		public byte[] GetSubmitSmResponsePacket(long sequenceNumber, string messageId)
		{
			return GetSubmitSmResponsePacket(sequenceNumber, 0, messageId);
		}

		/// <summary>
		/// message_id is cut to 64 characters and ends with a NUL. For example, "abc" gives a
		/// 20-byte packet: a 16-byte header plus 61 62 63 00.
		/// </summary>
		public byte[] GetSubmitSmResponsePacket(long sequenceNumber, long commandStatus, string messageId)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.SubmitSmResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			fieldList.Add (GetSmppField(messageId, 64));
			return ComposeSmppPacket(fieldList);
		}
		
		public byte[] GetDeliverResponsePacket(long sequenceNumber)
		{
			return GetDeliverResponsePacket(sequenceNumber, 0);
		}

		public byte[] GetDeliverResponsePacket(long sequenceNumber, long commandStatus)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.DeliverSmResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			// An empty C-string, a single NUL, fills the message_id field, so the packet is 17
			// bytes.
			fieldList.Add (GetSmppField("", 0));
			return ComposeSmppPacket(fieldList);
		}
		
		public byte[] GetDataSmResponsePacket(long sequenceNumber, string messageId)
		{
			return GetDataSmResponsePacket(sequenceNumber, 0, "", messageId);
		}

		/// <summary>
		/// The additional_status_info_text TLV is added only for non-empty text. The text is cut to
		/// 250 characters before the NUL is appended, so the TLV value is at most 251 bytes.
		/// </summary>
		public byte[] GetDataSmResponsePacket(long sequenceNumber, long commandStatus, string additionalStatusInfoText, string messageId)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.DataSmResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			fieldList.Add (GetSmppField(messageId, 64));
			if(additionalStatusInfoText != "")
			{
				// The cut is made before the NUL is added, so the terminator is never lost.
				if(additionalStatusInfoText.Length > 250) additionalStatusInfoText = additionalStatusInfoText.Substring(0, 250);
				fieldList.Add (GetSmppTlvField(TLV.additional_status_info_text, EncodeAsciiToByteArray(additionalStatusInfoText + "\x00")));
			}
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// system_id is cut to 15 characters and ends with a NUL. The same holds for the receiver
		/// and transmitter responses below.
		/// </summary>
		public byte[] GetBindTransceiverResponsePacket(long sequenceNumber, long commandStatus, string systemId)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindTransceiverResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			fieldList.Add (GetSmppField(systemId, 15));
			return ComposeSmppPacket(fieldList);
		}

		public byte[] GetBindReceiverResponsePacket(long sequenceNumber, long commandStatus, string systemId)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindReceiverResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			fieldList.Add (GetSmppField(systemId, 15));
			return ComposeSmppPacket(fieldList);
		}
		
		public byte[] GetBindTransmitterResponsePacket(long sequenceNumber, long commandStatus, string systemId)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindTransmitterResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			fieldList.Add (GetSmppField(systemId, 15));
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// A new sequence number is drawn from the instance counter. The caller can read it back
		/// through LastSequenceNumber to match bind_transceiver_resp. Each string is cut to its
		/// limit and ends with a NUL.
		/// </summary>
		public byte[] GetBindTransceivePacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi, string addressRange)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindTransceiver, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(GetSequenceNumber(), 4));
			fieldList.Add (GetSmppField(systemId, 80));
			fieldList.Add (GetSmppField(password, 80));
			fieldList.Add (GetSmppField(systemType, 12));
			// The byte overload writes exactly one byte, the interface_version.
			fieldList.Add (GetSmppField(this.smppVersion));
			fieldList.Add (GetSmppField(AddrTon));
			fieldList.Add (GetSmppField(AddrNpi));
			fieldList.Add (GetSmppField(addressRange, 40));
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// Unlike the receiver and transceiver binds, address_range here is always sent as an empty
		/// C-string.
		/// </summary>
		public byte[] GetBindTransmitPacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindTransmitter, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(this.GetSequenceNumber(), 4));
			fieldList.Add (GetSmppField(systemId, 80));
			fieldList.Add (GetSmppField(password, 80));
			fieldList.Add (GetSmppField(systemType, 12));
			fieldList.Add (GetSmppField(smppVersion));
			fieldList.Add (GetSmppField(AddrTon));
			fieldList.Add (GetSmppField(AddrNpi));
			fieldList.Add (GetSmppField("", 40));
			return ComposeSmppPacket(fieldList);
		}
		
		public byte[] GetBindReceivePacket(string systemId, string password, string systemType, byte AddrTon, byte AddrNpi, string addressRange)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.BindReceiver, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(GetSequenceNumber(), 4));
			fieldList.Add (GetSmppField(systemId, 80));
			fieldList.Add (GetSmppField(password, 80));
			fieldList.Add (GetSmppField(systemType, 12));
			fieldList.Add (GetSmppField(smppVersion));
			fieldList.Add (GetSmppField(AddrTon));
			fieldList.Add (GetSmppField(AddrNpi));
			fieldList.Add (GetSmppField(addressRange, 40));
			return ComposeSmppPacket(fieldList);
		}
		
		/// <summary>
		/// Draws a new sequence number. The body is empty, so the packet is 16 bytes.
		/// </summary>
		public byte[] GetUnbindPacket()
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.Unbind, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(GetSequenceNumber(), 4));
			return ComposeSmppPacket(fieldList);
		}

		public byte[] GetUnbindResponsePacket(long sequenceNumber)
		{
			return GetUnbindResponsePacket(sequenceNumber, 0);
		}

		public byte[] GetUnbindResponsePacket(long sequenceNumber, long commandStatus)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.UnbindResp, 4));
			fieldList.Add (GetSmppField(commandStatus, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			return ComposeSmppPacket(fieldList);
		}
		
		/// <summary>
		/// The drawn sequence number is returned through the ref parameter so the caller can match
		/// enquire_link_resp.
		/// </summary>
		public byte[] GetEnquireLinkPacket(ref long sequenceNumber)
		{
			ArrayList fieldList = new ArrayList();
			sequenceNumber = GetSequenceNumber();
			fieldList.Add (GetSmppField(CommandId.EnquireLink, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(sequenceNumber, 4));
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// Fields are appended in the fixed submit_sm order. The sequence number comes from
		/// smsSubmit; it is not drawn here, since the Encode... methods have already assigned it.
		/// </summary>
		public byte[] GetSubmitSmPacket(SmsSubmitInfo smsSubmit)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.SubmitSm, 4));
			fieldList.Add (GetSmppField(0, 4));
			// The value is written as it stands, so the default -1 would go out as 0xFFFFFFFF.
			fieldList.Add (GetSmppField(smsSubmit.sequenceNumber, 4));
			fieldList.Add (GetSmppField(smsSubmit.serviceType, 5));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddressTon, 1));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddressNpi, 1));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddress, 20));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddressTon, 1));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddressNpi, 1));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddress, 20));
			
			// ESM Class
			if(smsSubmit.dataHeader.Length == 0)
			{
				// esm_class 0x00 means no UDH in the short message.
				fieldList.Add (GetSmppField(0x00, 1));
			} else
			{
				// Bit 0x40 tells the receiver that the short message starts with a user data
				// header. GetSmppResponseRecord tests the same bit.
				fieldList.Add (GetSmppField(0x40, 1));
			}
			
			// After protocol_id, the single zero bytes below serve as priority_flag 0, as an empty
			// C-string for schedule_delivery_time, and later as replace_if_present 0 and
			// sm_default_msg_id 0.
			fieldList.Add (GetSmppField(smsSubmit.protocolId, 1));

			// Priority Flag
			fieldList.Add (GetSmppField(0x00, 1));

			// Schedule Delivery Time
			fieldList.Add (GetSmppField(0x00, 1));

			// Validity Period
			fieldList.Add (GetSmppField(smsSubmit.validityPeriod, 16));
			
			// Registered Delivery
			fieldList.Add (GetSmppField((smsSubmit.statusReportRequest) ? 0x01 : 0x00, 1));

			// Replace If Present Flag
			fieldList.Add (GetSmppField(0x00, 1));

			// Data Coding
			if(smsSubmit.manualDataCoding != null && smsSubmit.manualDataCoding != "")
			{
				// A manual DCS that is not valid hex is ignored, and the dataCoding already set is
				// kept. A valid one also overwrites smsSubmit.dataCoding, so the caller's object
				// changes.
				try
				{
					smsSubmit.dataCoding = Convert.ToByte(smsSubmit.manualDataCoding, 16);
				}
				catch
				{
				}
			}
			// data_coding is written only after the manual override, so the override takes effect.
			fieldList.Add (GetSmppField(smsSubmit.dataCoding, 1));

			// SM Default Message ID
			fieldList.Add (GetSmppField(0x00, 1));

			// Short Message
			byte[] smppMessageField = GetSmppMessageField(smsSubmit.shortMessage, smsSubmit.dataHeader);
			
			// sm_length holds one byte. With the payload option, sm_length is sent as 0 and the
			// whole header plus message travels in a message_payload TLV, so one PDU can carry
			// text longer than one SMS.
			if(smsSubmit.usePayloadTlv)
			{
				// SM Length
				fieldList.Add (GetSmppField(0x00, 1));
				
				fieldList.Add(GetSmppTlvField(TLV.message_payload, smppMessageField));
			} else
			{
				// SM Length
				fieldList.Add (GetSmppField(smppMessageField.Length, 1));

				// Short Message content
				fieldList.Add (smppMessageField);
			}
			
			// SMPP 3.3 has no optional parameters, so caller TLVs are sent only for other
			// versions. A message_payload TLV added above is still sent either way.
			if(this.smppVersion != 0x33)
			{
				if(smsSubmit.tlvList != null)
				{
					foreach(TLV tlv in smsSubmit.tlvList)
					{
						// The TLV length is recomputed from binaryValue here; the stored length
						// field is not used.
						fieldList.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
					}
				}
			}
			
			return ComposeSmppPacket(fieldList);
		}

		
		/// <summary>
		/// Same layout as submit_sm, but service_type and validity_period are always empty and
		/// esm_class also marks delivery receipts.
		/// </summary>
		public byte[] GetDeliverSmPacket(SmppDeliverRecord smsDeliver)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.DeliverSm, 4));
			fieldList.Add (GetSmppField(0x00000000, 4));
			fieldList.Add (GetSmppField(smsDeliver.sequenceNumber, 4));
			// An empty C-string: service_type is a single NUL.
			fieldList.Add (GetSmppField("", 5));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddressTon, 1));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddressNpi, 1));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddress, 20));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddressTon, 1));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddressNpi, 1));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddress, 20));
			
			// ESM Class
			byte esmClass = 0x00;
			// Bit 0x04 marks an SMSC delivery receipt and bit 0x40 marks a UDH. Both can be set
			// together, giving 0x44.
			if(smsDeliver.dataHeader.Length == 0)
			{
				esmClass = (smsDeliver.isReceipt) ? (byte) 0x04 : (byte) 0x00;
			} else
			{
				esmClass = (smsDeliver.isReceipt) ? (byte) 0x44 : (byte) 0x40;
			}
			fieldList.Add (GetSmppField(esmClass, 1));
			
			// As in submit_sm, the single zero bytes that follow fill priority, schedule time,
			// validity and the other fixed fields.
			fieldList.Add (GetSmppField(smsDeliver.protocolId, 1));

			// Priority Flag
			fieldList.Add (GetSmppField(0x00, 1));

			// Schedule Delivery Time
			fieldList.Add (GetSmppField(0x00, 1));

			// Validity Period
			fieldList.Add (GetSmppField(0x00, 1));
			
			// Registered Delivery
			fieldList.Add (GetSmppField((smsDeliver.statusReportRequest) ? 0x01 : 0x00, 1));

			// Replace If Present Flag
			fieldList.Add (GetSmppField(0x00, 1));

			// Data Coding
			fieldList.Add (GetSmppField(smsDeliver.dataCoding, 1));

			// SM Default Message ID
			fieldList.Add (GetSmppField(0x00, 1));

			// Short Message
			byte[] smppMessageField = GetSmppMessageField(smsDeliver.shortMessage, smsDeliver.dataHeader);
			
			// The payload TLV choice works as in GetSubmitSmPacket: sm_length 0, with the text in
			// message_payload.
			if(smsDeliver.usePayloadTlv)
			{
				// SM Length
				fieldList.Add (GetSmppField(0x00, 1));
				
				fieldList.Add(GetSmppTlvField(TLV.message_payload, smppMessageField));
			} else
			{
				// SM Length
				fieldList.Add (GetSmppField(smppMessageField.Length, 1));

				// Short Message content
				fieldList.Add (smppMessageField);
			}
			
			if(this.smppVersion != 0x33)
			{
				if(smsDeliver.tlvList != null)
				{
					foreach(TLV tlv in smsDeliver.tlvList)
					{
						fieldList.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
					}
				}
			}
			
			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// data_sm has fewer mandatory fields: after esm_class come only registered_delivery and
		/// data_coding. The message always travels in a message_payload TLV, and caller TLVs are
		/// added whatever the protocol version.
		/// </summary>
		public byte[] GetDataSmPacket(SmsSubmitInfo smsSubmit)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.DataSm, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(smsSubmit.sequenceNumber, 4));
			// service_type is always sent empty here; smsSubmit.serviceType is not used.
			fieldList.Add (GetSmppField("", 5));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddressTon, 1));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddressNpi, 1));
			fieldList.Add (GetSmppField(smsSubmit.sourceAddress, 20));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddressTon, 1));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddressNpi, 1));
			fieldList.Add (GetSmppField(smsSubmit.destinationAddress, 20));
			
			// ESM Class
			if(smsSubmit.dataHeader.Length == 0)
			{
				fieldList.Add (GetSmppField(0x00, 1));
			} else
			{
				fieldList.Add (GetSmppField(0x40, 1));
			}
			
			// Registered Delivery
			fieldList.Add (GetSmppField((smsSubmit.statusReportRequest) ? 0x01 : 0x00, 1));

			// Data Coding
			if(smsSubmit.manualDataCoding != null && smsSubmit.manualDataCoding != "")
			{
				try
				{
					smsSubmit.dataCoding = Convert.ToByte(smsSubmit.manualDataCoding, 16);
				}
				catch
				{
				}
			}
			fieldList.Add (GetSmppField(smsSubmit.dataCoding, 1));

			// Short Message
			fieldList.Add(GetSmppTlvField(TLV.message_payload, GetSmppMessageField(smsSubmit.shortMessage, smsSubmit.dataHeader)));

			// TLVs go after message_payload, so a caller-supplied message_payload tag would appear
			// as a second TLV.
			if(smsSubmit.tlvList != null)
			{
				foreach(TLV tlv in smsSubmit.tlvList)
				{
					fieldList.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
				}
			}

			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// The deliver-side counterpart of the data_sm builder above. It sets esm_class the same
		/// way GetDeliverSmPacket does.
		/// </summary>
		public byte[] GetDataSmPacket(SmppDeliverRecord smsDeliver)
		{
			ArrayList fieldList = new ArrayList();
			fieldList.Add (GetSmppField(CommandId.DataSm, 4));
			fieldList.Add (GetSmppField(0, 4));
			fieldList.Add (GetSmppField(smsDeliver.sequenceNumber, 4));
			fieldList.Add (GetSmppField("", 5));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddressTon, 1));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddressNpi, 1));
			fieldList.Add (GetSmppField(smsDeliver.sourceAddress, 20));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddressTon, 1));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddressNpi, 1));
			fieldList.Add (GetSmppField(smsDeliver.destinationAddress, 20));
			
			// ESM Class
			byte esmClass;
			if(smsDeliver.dataHeader.Length == 0)
			{
				esmClass = (smsDeliver.isReceipt) ? (byte) 0x04 : (byte) 0x00;
			} else
			{
				esmClass = (smsDeliver.isReceipt) ? (byte) 0x44 : (byte) 0x40;
			}
			fieldList.Add (GetSmppField(esmClass, 1));
			
			// Registered Delivery
			fieldList.Add (GetSmppField((smsDeliver.statusReportRequest) ? 0x01 : 0x00, 1));

			// Data Coding
			fieldList.Add (GetSmppField(smsDeliver.dataCoding, 1));

			// Short Message
			fieldList.Add(GetSmppTlvField(TLV.message_payload, GetSmppMessageField(smsDeliver.shortMessage, smsDeliver.dataHeader)));

			if(smsDeliver.tlvList != null)
			{
				foreach(TLV tlv in smsDeliver.tlvList)
				{
					fieldList.Add(GetSmppTlvField(tlv.tag, tlv.binaryValue));
				}
			}

			return ComposeSmppPacket(fieldList);
		}

		/// <summary>
		/// totalSize starts at 4 to count the command_length field itself. For example, three
		/// 4-byte header fields give 16. The length field is inserted into the caller's list, so
		/// the list grows by one. Every element must be a byte[], or the foreach cast throws.
		/// </summary>
		private byte[] ComposeSmppPacket(ArrayList fieldList)
		{
			byte[] packet = new byte[0];
			int totalSize = 4;
			int packetOffset = 0;
			
			foreach(byte[] field in fieldList)
			{
				totalSize += field.Length;
			}
			
			packet = new byte[totalSize];
			// The length is written last, because it can only be known once every field has been
			// sized.
			fieldList.Insert(0, GetSmppField(totalSize, 4));

			foreach(byte[] field in fieldList)
			{
				field.CopyTo(packet, packetOffset);
				packetOffset += field.Length;
			}

			return packet;
		}

		/// <summary>
		/// Increments the shared counter and wraps it to 0 past 0xFFFFFFFF, so the value always
		/// fits the 4-byte sequence field. A counter at 5 returns 6.
		/// </summary>
		private long GetSequenceNumber()
		{
			this.lastSequenceNumber++;
			
			// The counter is a long, so the test can see the step past 32 bits before it would be
			// written.
			if(this.lastSequenceNumber > 0xFFFFFFFF)
			{
				this.lastSequenceNumber = 0;
			}
			return this.lastSequenceNumber;
		}

		private static byte[] GetSmppField(byte fieldValue)
		{
			return new byte[] {fieldValue};
		}
		
		/// <summary>
		/// Writes the value big-endian into exactly fieldLength bytes. When the field is shorter
		/// than the 8-byte long, only the low bytes are kept: 0x80000004 with length 4 gives 80 00
		/// 00 04, and 0x1234 with length 1 gives 0x34. Longer fields are padded with leading zeros.
		/// </summary>
		private static byte[] GetSmppField(long fieldValue, int fieldLength)
		{
			byte[] field = new byte[fieldLength];
			byte[] bytes = BitConverter.GetBytes(fieldValue);
			// BitConverter returns bytes in machine order, which is little-endian on common
			// platforms. Reversing them gives the network byte order SMPP uses.
			Array.Reverse(bytes);
			
			if(bytes.Length > fieldLength)
			{
				// Take only the needed fieldLength bytes from bytes, drop the rest
				Array.ConstrainedCopy(bytes, (bytes.Length - fieldLength), field, 0, fieldLength);
			} else
			{
				// Leading zeros come from the array's zero initialisation, because the bytes are
				// copied to its right-hand end.
				bytes.CopyTo(field, fieldLength - bytes.Length);
			}
			return field;
		}
		
		/// <summary>
		/// Writes a C-string: at most fieldLength characters, then a NUL, so the result is at most
		/// fieldLength + 1 bytes. For example, "abc" with length 5 gives 61 62 63 00. Characters
		/// outside ASCII become '?'.
		/// </summary>
		private static byte[] GetSmppField(string fieldValue, int fieldLength)
		{
			ASCIIEncoding abc = new ASCIIEncoding();
				
			if(fieldValue.Length > fieldLength)
			{
				fieldValue = fieldValue.Substring(0, fieldLength);
			}
			
			// The extra element stays zero, which supplies the terminating NUL.
			byte[] bytes = new byte[fieldValue.Length + 1];
			abc.GetBytes(fieldValue).CopyTo(bytes, 0);

			return bytes;
		}

		/// <summary>
		/// Puts the UDH in front of the message bytes. An empty header leaves the message bytes
		/// unchanged.
		/// </summary>
		private static byte[] GetSmppMessageField(byte[] message, byte[] dataHeader)
		{
			byte[] bytes = new byte[0];
			
			bytes = new byte[dataHeader.Length + message.Length];
			
			Array.Copy(dataHeader, bytes, dataHeader.Length);
			Array.ConstrainedCopy(message, 0, bytes, dataHeader.Length, message.Length);
			
			return bytes;
		}
		
		/// <summary>
		/// Encodes a TLV as a 2-byte tag, a 2-byte length and the value. For example, tag 0x0424
		/// with 3 bytes gives 04 24 00 03 followed by the bytes. The length always comes from
		/// value.Length.
		/// </summary>
		private static byte[] GetSmppTlvField(int tag, byte[] value)
		{
			byte[] tlv = new byte[value.Length + 4];
			byte[] tagField = GetSmppField(tag, 2);
			byte[] lengthField = GetSmppField(value.Length, 2);
			
			tagField.CopyTo(tlv, 0);
			lengthField.CopyTo(tlv, 2);
			value.CopyTo(tlv, 4);
			
			return tlv;
		}
		#endregion

		#region Packet Decoding
		/// <summary>
		/// Reads the 16-byte header, then parses the body according to command_id. Bind requests
		/// and responses, submit_sm_resp and data_sm_resp, and the message PDUs are parsed. Other
		/// ids that are known but not parsed return a header-only record, and unknown ids throw. A
		/// null or empty packet returns null. Any failure is rethrown with the packet's hex in the
		/// message.
		/// </summary>
		public SmppDeliverRecord GetSmppResponseRecord(byte[] packet)
		{
			SmppDeliverRecord smppResponseRecord = null;
			int fieldOffset;
			string fieldValue;
				
			byte[] shortMessage = null;
			
			byte[] userDataHeader = null;
			byte[] userData = new byte[0];

			bool finalDcsForFlash = false;
			try
			{
				// command_length at offset 0 is not read; the array length is used instead.
				if(packet != null && packet.Length > 0)
				{
					smppResponseRecord = new SmppDeliverRecord();
					// The hex is stored first, so it is kept even if a later field fails to parse.
					smppResponseRecord.packet = BitConverter.ToString(packet).Replace("-", "");
					smppResponseRecord.commandId = DecodeSmppField(packet, 4, 4);
					// Response command ids have the high bit set, so any id of 0x80000000 or above
					// counts as a response.
					smppResponseRecord.isResponse = (smppResponseRecord.commandId >= 0x80000000);
					smppResponseRecord.commandStatus = DecodeSmppField(packet, 8, 4);
					smppResponseRecord.sequenceNumber = DecodeSmppField(packet, 12, 4);
					
					// The bind body is three C-strings in a row. Each offset moves past the text
					// plus one byte for its NUL.
					if(smppResponseRecord.commandId == CommandId.BindTransceiver ||
						smppResponseRecord.commandId == CommandId.BindTransmitter ||
						smppResponseRecord.commandId == CommandId.BindReceiver)
					{
						smppResponseRecord.systemId = DecodeSmppStringField(packet, 16);
						// For example, system_id "abc" at offset 16 puts password at 16 + 3 + 1 =
						// 20.
						fieldOffset = 16 + smppResponseRecord.systemId.Length + 1;
						smppResponseRecord.password = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += smppResponseRecord.password.Length + 1;
						smppResponseRecord.systemType = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += smppResponseRecord.systemType.Length + 1;
						// If the packet ends before the interface_version byte, this index throws
						// and the outer catch reports it.
						switch(packet[fieldOffset])
						{
						case 0x33:
							smppResponseRecord.interfaceVersion = SMPPVersion.SMPP33;
							break;
						case 0x50:
							smppResponseRecord.interfaceVersion = SMPPVersion.SMPP33;
							break;
						default:
							smppResponseRecord.interfaceVersion = SMPPVersion.SMPP34;
							break;
						}
					} else if(smppResponseRecord.commandId == CommandId.BindTransceiverResp ||
						smppResponseRecord.commandId == CommandId.BindTransmitterResp ||
						smppResponseRecord.commandId == CommandId.BindReceiverResp)
					{
						// A bind response carries only the SMSC's system_id after the header.
						smppResponseRecord.systemId = DecodeSmppStringField(packet, 16);
					} else if(smppResponseRecord.commandId == CommandId.UnbindResp)
					{
					} else if(smppResponseRecord.commandId == CommandId.SubmitSmResp)
					{
						// message_id is read only on success. An error response leaves messageId
						// "".
						if(smppResponseRecord.commandStatus == CommandStatus.ESME_ROK)
						{
							smppResponseRecord.messageId = DecodeSmppStringField(packet, 16);
						}
					} else if(smppResponseRecord.commandId == CommandId.DataSmResp)
					{
						// The message_id field is skipped whether or not it was read, because the
						// TLVs that follow must be located even on an error response.
						fieldOffset = 16;
						
						if(smppResponseRecord.commandStatus == CommandStatus.ESME_ROK)
						{
							smppResponseRecord.messageId = DecodeSmppStringField(packet, fieldOffset);
						}

						// Skip over messageId field, whether it's is empty or not
						fieldOffset += DecodeSmppStringField(packet, fieldOffset).Length + 1;
						
						smppResponseRecord.tlvList = DecodeTlvList(packet, fieldOffset);
						
						if(smppResponseRecord.commandStatus != CommandStatus.ESME_ROK)
						{
							// On an error, the SMSC's text explanation, if present, becomes
							// errorCodeString.
							TLV networkErrorCodeTlv = GetTlv(smppResponseRecord.tlvList, TLV.additional_status_info_text);
							if(networkErrorCodeTlv != null)
							{
								smppResponseRecord.errorCodeString = networkErrorCodeTlv.ToCString();
							}
						}
					} else if(smppResponseRecord.commandId == CommandId.DeliverSm ||
							smppResponseRecord.commandId == CommandId.SubmitSm ||
							smppResponseRecord.commandId == CommandId.DataSm)
					{
						// serviceType
						smppResponseRecord.serviceType = DecodeSmppStringField(packet, 16);
						// deliver_sm, submit_sm and data_sm share the layout up to esm_class:
						// service_type, then the source and destination TON, NPI and address.
						fieldOffset = 16 + smppResponseRecord.serviceType.Length + 1;

						// sourceAddressTon
						smppResponseRecord.sourceAddressTon = (byte) DecodeSmppField(packet, fieldOffset++, 1);

						// sourceAddressNpi
						smppResponseRecord.sourceAddressNpi = (byte) DecodeSmppField(packet, fieldOffset++, 1);

						smppResponseRecord.sourceAddress = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += smppResponseRecord.sourceAddress.Length + 1;
						
						// A TON of 1 gets a '+' prefix, the form ParseDestinationAddress and
						// ParseSourceAddress read back as TON 1 and NPI 1.
						if(smppResponseRecord.sourceAddressTon == 1)
						{
							smppResponseRecord.sourceAddress = "+" + smppResponseRecord.sourceAddress;
						}

						// A byte that lies past the end reads as -1, which the unchecked byte cast
						// turns into 0xFF.
						smppResponseRecord.destinationAddressTon = (byte) DecodeSmppField(packet, fieldOffset++, 1);
						smppResponseRecord.destinationAddressNpi = (byte) DecodeSmppField(packet, fieldOffset++, 1);
						smppResponseRecord.destinationAddress = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += smppResponseRecord.destinationAddress.Length + 1;
						
						if(smppResponseRecord.destinationAddressTon == 1)
						{
							smppResponseRecord.destinationAddress = "+" + smppResponseRecord.destinationAddress;
						}

						// Esm Class
						smppResponseRecord.esmClass = (byte) DecodeSmppField(packet, fieldOffset++, 1);
						
						// DataSM Only!
						if(smppResponseRecord.commandId == CommandId.DataSm)
						{
							// data_sm has no protocol_id, priority, times, replace flag or
							// short_message here, so smLength stays 0 and the text must come from
							// message_payload.
							smppResponseRecord.registeredDelivery = (byte) DecodeSmppField(packet, fieldOffset++, 1);
							smppResponseRecord.dataCoding = (byte) DecodeSmppField(packet, fieldOffset++, 1);
							
							// Handle SMS flash messages
							if(smppResponseRecord.dataCoding == 0xF0)
							{
								// A DCS of 0xF0 is treated as default-alphabet text shown as
								// flash. It is reset to 0 so the text branches below handle it,
								// and finalDcsForFlash later adds ".flash" to messageType.
								smppResponseRecord.dataCoding = 0x00;
								finalDcsForFlash = true;
							}

						} else	// not DataSM
						{
							// Protocol Identifier
							smppResponseRecord.protocolId = (byte) DecodeSmppField(packet, fieldOffset++, 1);

							// Priority Flag
							smppResponseRecord.priorityFlag = (byte) DecodeSmppField(packet, fieldOffset++, 1);
		
							// Schedule Delivery Time
							fieldValue = DecodeSmppStringField(packet, fieldOffset);
							// schedule_delivery_time is a C-string. An empty or unparsable value
							// gives DateTime.MinValue.
							smppResponseRecord.scheduleDeliveryTime = DecodeSmppDate(fieldValue);
							fieldOffset += fieldValue.Length + 1;
		
							// Validity Period
							fieldValue = DecodeSmppStringField(packet, fieldOffset);
							// Only the relative "...R" form becomes a number of seconds; absolute
							// validity times give 0.
							smppResponseRecord.validityPeriod = DecodeSmppValidityString(fieldValue);
							fieldOffset += fieldValue.Length + 1;
		
							// Registered Delivery
							smppResponseRecord.registeredDelivery = (byte) DecodeSmppField(packet, fieldOffset++, 1);
		
							// Replace If Present Flag
							smppResponseRecord.replaceIfPresentFlag = (byte) DecodeSmppField(packet, fieldOffset++, 1);
		
							// Data Coding
							smppResponseRecord.dataCoding = (byte) DecodeSmppField(packet, fieldOffset++, 1);
	
							// Handle SMS flash messages
							if(smppResponseRecord.dataCoding == 0xF0)
							{
								smppResponseRecord.dataCoding = 0x00;
								finalDcsForFlash = true;
							}

							// SM Default Message ID
							smppResponseRecord.smDefaultMsgIdsmLength = (byte) DecodeSmppField(packet, fieldOffset++, 1);
		
							// Short Message
							smppResponseRecord.smLength = (byte) DecodeSmppField(packet, fieldOffset++, 1);
							
							// An sm_length larger than the bytes left is cut down to what is
							// there. The remaining count is at most the original byte value, so it
							// still fits the byte field.
							if(smppResponseRecord.smLength > 0)
							{
								if(smppResponseRecord.smLength > packet.Length - fieldOffset) smppResponseRecord.smLength = (byte) (packet.Length - fieldOffset);
								shortMessage = new byte[smppResponseRecord.smLength];
								Array.ConstrainedCopy(packet, fieldOffset, shortMessage, 0, smppResponseRecord.smLength);
							}
							// The offset moves by the length that was actually copied, so the TLV
							// scan starts right after the message.
							fieldOffset += smppResponseRecord.smLength;

						}
						
						// Whatever follows the mandatory fields is read as a sequence of TLVs.
						// Trailing bytes shorter than a TLV header are ignored.
						smppResponseRecord.tlvList = DecodeTlvList(packet, fieldOffset);

						// With sm_length 0 the text is taken from message_payload. If that TLV is
						// missing, shortMessage stays null and no text is decoded.
						if(smppResponseRecord.smLength == 0)
						{
							// Read from TLV instead
							shortMessage = GetTlvValue(smppResponseRecord.tlvList, TLV.message_payload);
						}
						
						TLV theTlv;
						
						// The sar TLVs give the concatenation reference, total and part number. A
						// UDH parsed below overwrites them, because it is read afterwards.
						theTlv = GetTlv(smppResponseRecord.tlvList, TLV.sar_msg_ref_num);
						if(theTlv != null)
						{
							smppResponseRecord.concatMessageReference = theTlv.ToInt32();
						}

						theTlv = GetTlv(smppResponseRecord.tlvList, TLV.sar_total_segments);
						if(theTlv != null)
						{
							smppResponseRecord.concatTotalMessageParts = theTlv.ToInt32();
						}

						theTlv = GetTlv(smppResponseRecord.tlvList, TLV.sar_segment_seqnum);
						if(theTlv != null)
						{
							smppResponseRecord.concatMessagePart = theTlv.ToInt32();
						}
						
						if(shortMessage != null && shortMessage.Length > 0)
						{
							// With UDHI set, the first byte is the UDH length, not counting
							// itself. For example, 05 00 03 2A 02 01 makes a 6-byte header, and
							// the text starts at byte 6.
							if((smppResponseRecord.esmClass & 0x40) == 0x40)
							{
								if(shortMessage.Length >= shortMessage[0] + 1)
								{
									userDataHeader = new byte[shortMessage[0] + 1];
									Array.Copy(shortMessage, userDataHeader, shortMessage[0] + 1);

									byte[] udhTlv;
									// Element 0x00 carries an 8-bit reference, the total and the
									// part: with the header above, reference 42 (0x2A), part 1 of
									// 2.
									udhTlv = GetUdhTlvValue(userDataHeader, 0x00);
									if(udhTlv != null && udhTlv.Length == 3)
									{
										smppResponseRecord.concatMessageReference = udhTlv[0];
										smppResponseRecord.concatTotalMessageParts = udhTlv[1];
										smppResponseRecord.concatMessagePart = udhTlv[2];
									}
									
									// Element 0x08 carries a 16-bit reference: 08 04 01 2C 03 02
									// gives reference 300 (0x012C), part 2 of 3.
									udhTlv = GetUdhTlvValue(userDataHeader, 0x08);
									if(udhTlv != null && udhTlv.Length == 4)
									{
										smppResponseRecord.concatMessageReference = udhTlv[0] * 256 + udhTlv[1];
										smppResponseRecord.concatTotalMessageParts = udhTlv[2];
										smppResponseRecord.concatMessagePart = udhTlv[3];
									}
								}

								// userData is the short message with the header removed. The full
								// shortMessage, header included, is kept for 7-bit unpacking,
								// where the header's septets are skipped.
								userData = new byte[shortMessage.Length - (shortMessage[0] + 1)];
								Array.ConstrainedCopy(shortMessage, shortMessage[0] + 1, userData, 0, userData.Length);
							} else
							{
								// Without UDHI the whole short message is user data.
								userData = new byte[shortMessage.Length];
								shortMessage.CopyTo(userData, 0);
							}
							
							// binaryMessage is built before the default receive coding replaces a
							// zero DCS, so it shows the DCS byte exactly as received.
							smppResponseRecord.binaryMessage = EncodeByteToHexString(smppResponseRecord.dataCoding) + ",";
							smppResponseRecord.binaryMessage += EncodeByteToHexString(smppResponseRecord.protocolId) + ",";
							smppResponseRecord.binaryMessage += EncodeByteToHexString(smppResponseRecord.esmClass) + ",";
							if(userDataHeader != null)
							{
								smppResponseRecord.binaryMessage += EncodeByteArrayToHexString(userDataHeader);
							}
							smppResponseRecord.binaryMessage += ",";
							smppResponseRecord.binaryMessage += EncodeByteArrayToHexString(userData);
							
							
							// A DCS of 0 means "default alphabet", and the configured receive
							// handling decides what that is. The enum value is stored as the DCS
							// from here on, so DecodeMessage and DecodeMessageType see it.
							if(smppResponseRecord.dataCoding == 0x00)
							{
								smppResponseRecord.dataCoding = (byte) this.defaultTextCodingReceive;
							}
						}

						// The mask 0x3C isolates the esm_class message-type bits. Both 0x04 and
						// 0x08 are treated as receipts, and the receipt fields are then read from
						// the text and the TLVs.
						if((smppResponseRecord.esmClass & 0x3C) == 0x04 ||
							(smppResponseRecord.esmClass & 0x3C) == 0x08)
						{
							//SMSC delivery receipt
							smppResponseRecord.isReceipt = true;
							
							if(shortMessage != null && shortMessage.Length > 0)
							{
								// A receipt with a binary DCS (2 or 4) is decoded as default text,
								// because the receipt fields are parsed from characters.
								if(smppResponseRecord.dataCoding == 0x02 ||
									smppResponseRecord.dataCoding == 0x04)
								{
									smppResponseRecord.message = DecodeMessage(userData, shortMessage, userDataHeader, smppResponseRecord.smLength, 0x00);
								} else
								{
									smppResponseRecord.message = DecodeMessage(userData, shortMessage, userDataHeader, smppResponseRecord.smLength, smppResponseRecord.dataCoding);
								}
								// The same two arrays go to DecodeMessage in every call: the
								// header-stripped user data for byte-per-character codings, and
								// the whole short message for 7-bit unpacking.
								smppResponseRecord.messageType = DecodeMessageType(userDataHeader, smppResponseRecord.dataCoding, finalDcsForFlash);
								// The search for "id:" ends at the next space. In "id: 123
								// sub:..." the character right after "id:" is a space, so it
								// returns "", and the second search for "id: " returns "123".
								smppResponseRecord.messageId = DecodeReceiptField(smppResponseRecord.message, "id:");
								if(smppResponseRecord.messageId == "")
								{
									smppResponseRecord.messageId = DecodeReceiptField(smppResponseRecord.message, "id: ");
								}
								
								// A stat word that matches none of the lines below leaves
								// messageState at Unknown.
								fieldValue = DecodeReceiptField(smppResponseRecord.message, "stat:").ToUpperInvariant();
								if(fieldValue == "ENROUTE") smppResponseRecord.messageState = SMPP.MessageState.Enroute;
								if(fieldValue == "DELIVRD") smppResponseRecord.messageState = SMPP.MessageState.Delivered;
								if(fieldValue == "ACCEPTD") smppResponseRecord.messageState = SMPP.MessageState.Accepted;
								if(fieldValue == "EXPIRED") smppResponseRecord.messageState = SMPP.MessageState.Expired;
								if(fieldValue == "DELETED") smppResponseRecord.messageState = SMPP.MessageState.Deleted;
								if(fieldValue == "UNDELIV") smppResponseRecord.messageState = SMPP.MessageState.Undeliverable;
								if(fieldValue == "UNKNOWN") smppResponseRecord.messageState = SMPP.MessageState.Unknown;
								if(fieldValue == "REJECTD") smppResponseRecord.messageState = SMPP.MessageState.Rejected;
								if(fieldValue == "NOCRED") smppResponseRecord.messageState = SMPP.MessageState.NoCredit;

								// The err: text is kept as written, such as "000". A
								// network_error_code TLV below replaces it.
								smppResponseRecord.errorCodeString = DecodeReceiptField(smppResponseRecord.message, "err:");

								// The done date is parsed by DecodeSmppDate. A failure gives
								// MinValue, which is then turned into MaxValue; GetReceiptString
								// reads MaxValue as "use the current time".
								fieldValue = DecodeReceiptField(smppResponseRecord.message, "done date:");
								smppResponseRecord.finalDate = DecodeSmppDate(fieldValue);
								
								if(smppResponseRecord.finalDate == DateTime.MinValue)
								{
									smppResponseRecord.finalDate = DateTime.MaxValue;
								}
							}
							
							// The TLV checks run after the text parsing, so a TLV value overrides
							// the id, state and error taken from the receipt text.
							if(GetTlv(smppResponseRecord.tlvList, TLV.receipted_message_id) != null)
							{
								TLV tlv = GetTlv(smppResponseRecord.tlvList, TLV.receipted_message_id);
								smppResponseRecord.messageId = tlv.value;
							}
							
							// The TLV's value was turned into a stat word by the TLV constructor,
							// so the same comparisons as for the text apply.
							if(GetTlv(smppResponseRecord.tlvList, TLV.message_state) != null)
							{
								TLV tlv = GetTlv(smppResponseRecord.tlvList, TLV.message_state);
								fieldValue = tlv.value;
								if(fieldValue == "ENROUTE") smppResponseRecord.messageState = SMPP.MessageState.Enroute;
								if(fieldValue == "DELIVRD") smppResponseRecord.messageState = SMPP.MessageState.Delivered;
								if(fieldValue == "ACCEPTD") smppResponseRecord.messageState = SMPP.MessageState.Accepted;
								if(fieldValue == "EXPIRED") smppResponseRecord.messageState = SMPP.MessageState.Expired;
								if(fieldValue == "DELETED") smppResponseRecord.messageState = SMPP.MessageState.Deleted;
								if(fieldValue == "UNDELIV") smppResponseRecord.messageState = SMPP.MessageState.Undeliverable;
								if(fieldValue == "UNKNOWN") smppResponseRecord.messageState = SMPP.MessageState.Unknown;
								if(fieldValue == "REJECTD") smppResponseRecord.messageState = SMPP.MessageState.Rejected;
								if(fieldValue == "NOCRED") smppResponseRecord.messageState = SMPP.MessageState.NoCredit;
							}
							
							// The TLV constructor set the value to a decimal number, or to "-1"
							// when the TLV was not one byte long.
							if(GetTlv(smppResponseRecord.tlvList, TLV.delivery_failure_reason) != null)
							{
								TLV tlv = GetTlv(smppResponseRecord.tlvList, TLV.delivery_failure_reason);
								
								if(tlv != null)
								{
									smppResponseRecord.errorCode = Convert.ToInt32(tlv.value);
								}
							}

							// An empty value, meaning the TLV was not 3 bytes, leaves
							// errorCodeString as the receipt text gave it.
							if(GetTlv(smppResponseRecord.tlvList, TLV.network_error_code) != null)
							{
								TLV tlv = GetTlv(smppResponseRecord.tlvList, TLV.network_error_code);
								if(tlv != null)
								{
									if(tlv.value != "")
									{
										smppResponseRecord.errorCodeString = tlv.value;
									}
								}
							}

						} else
						{
							// A text is decoded only when there is something to decode. An empty
							// message leaves message "" and messageType at its default.
							if(shortMessage != null && shortMessage.Length > 0)
							{
								smppResponseRecord.message = DecodeMessage(userData, shortMessage, userDataHeader, smppResponseRecord.smLength, smppResponseRecord.dataCoding);
								smppResponseRecord.messageType = DecodeMessageType(userDataHeader, smppResponseRecord.dataCoding, finalDcsForFlash);
							}
						}
					} else if(smppResponseRecord.commandId != CommandId.EnquireLink &&
								smppResponseRecord.commandId != CommandId.GenericNack &&
								smppResponseRecord.commandId != CommandId.QuerySm &&
								smppResponseRecord.commandId != CommandId.QuerySmResp &&
								smppResponseRecord.commandId != CommandId.DeliverSmResp &&
								smppResponseRecord.commandId != CommandId.Unbind &&
								smppResponseRecord.commandId != CommandId.ReplaceSm &&
								smppResponseRecord.commandId != CommandId.ReplaceSmResp &&
								smppResponseRecord.commandId != CommandId.CancelSm &&
								smppResponseRecord.commandId != CommandId.CancelSmResp &&
								smppResponseRecord.commandId != CommandId.Outbind &&
								smppResponseRecord.commandId != CommandId.EnquireLinkResp &&
								smppResponseRecord.commandId != CommandId.SubmitMulti &&
								smppResponseRecord.commandId != CommandId.SubmitMultiResp &&
								smppResponseRecord.commandId != CommandId.AlertNotification)
					{
						// The ids in the condition above are known commands whose body is not
						// parsed. They return a record with only header fields, while anything
						// else throws.
						throw new Exception("Unknown SMPP packet received: " + BitConverter.ToString(packet).Replace("-", ""));
					}
				}
			} catch(Exception ex)
			{
				// packet cannot be null here, because a null packet skips the whole try.
				throw new Exception("Error decoding SMPP packet " + BitConverter.ToString(packet).Replace("-", ""), ex);
			}
			
			return smppResponseRecord;
		}

		/// <summary>
		/// Turns a hex packet into a one-line summary such as "command:submit_sm status:ok
		/// sequence:7 source:+123 dest:456 short_message:Hi". Any failure, including from
		/// GetSmppResponseRecord, is swallowed, and the text built so far is returned, which may be
		/// "".
		/// </summary>
		public string GetPacketDescription(string data)
		{
			string decodedPacket = "";
			byte[] packet;
			int fieldOffset;
			long commandId;
			long sequenceNumber;
			string serviceType = "";
			byte sourceAddressTon;
			string sourceAddress = "";
			byte destinationAddressTon;
			string destinationAddress = "";
			SmppDeliverRecord smppResponseRecord = null;
			byte esmClass;
			long commandStatus = 0;
			
			try
			{
				// Invalid hex throws here, and the method then returns "".
				packet = EncodeHexStringToByteArray(data);
				
				commandId = DecodeSmppField(packet, 4, 4);
				decodedPacket += "command:" + CommandId.GetCommandIdString(commandId);
				
				commandStatus = DecodeSmppField(packet, 8, 4);

				// A non-zero status is shown as text through GetCommandStatusString instead of
				// "status:ok".
				if(commandStatus != 0)
				{
					decodedPacket += " error:" + CommandStatus.GetCommandStatusString(commandStatus);
				} else
				{
					decodedPacket += " status:ok";
				}
				
				sequenceNumber = DecodeSmppField(packet, 12, 4);
				decodedPacket += " sequence:" + sequenceNumber.ToString();

				if(commandId == CommandId.SubmitSm ||
					commandId == CommandId.DeliverSm ||
					commandId == CommandId.SubmitSmResp ||
					commandId == CommandId.DataSm)
				{
					// The full decode supplies the message text and the message id. The addresses
					// are parsed again below from the raw bytes.
					smppResponseRecord = GetSmppResponseRecord(packet);

					if(commandId == CommandId.SubmitSm ||
						commandId == CommandId.DeliverSm ||
						commandId == CommandId.DataSm)
					{
						// The body offsets follow the same walk as GetSmppResponseRecord:
						// service_type, then TON, NPI and address for source and destination.
						serviceType = DecodeSmppStringField(packet, 16);

						fieldOffset = 16 + serviceType.Length + 1;
	
						// Source address
						sourceAddressTon = (byte) DecodeSmppField(packet, fieldOffset++, 1);
						// The NPI byte is read only to move the offset forward.
						DecodeSmppField(packet, fieldOffset++, 1);
						sourceAddress = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += sourceAddress.Length + 1;
	
						if(sourceAddressTon == 1)
						{
							sourceAddress = "+" + sourceAddress;
						}
	
						// Destination address
						destinationAddressTon = (byte) DecodeSmppField(packet, fieldOffset++, 1);
						DecodeSmppField(packet, fieldOffset++, 1);
						destinationAddress = DecodeSmppStringField(packet, fieldOffset);
						fieldOffset += destinationAddress.Length + 1;
	
						if(destinationAddressTon == 1)
						{
							destinationAddress = "+" + destinationAddress;
						}

						// Esm Class
						esmClass = (byte) DecodeSmppField(packet, fieldOffset++, 1);

						decodedPacket += " source:" + sourceAddress;
						decodedPacket += " dest:" + destinationAddress;

						if(smppResponseRecord != null)
						{
							// The same esm_class test as in the decoder decides whether the text
							// is labelled as a receipt.
							if((esmClass & 0x3C) == 0x04 ||
								(esmClass & 0x3C) == 0x08)
							{
								decodedPacket += " receipt:" + smppResponseRecord.message.Replace("\r", " ").Replace("\n", " ");
							} else
							{
								decodedPacket += " short_message:" + smppResponseRecord.message.Replace("\r", " ").Replace("\n", " ");
							}
						}
					} else if(commandId == CommandId.SubmitSmResp)
					{
						// A failed submit_sm_resp has an empty messageId, so the label is followed
						// by nothing.
						decodedPacket += " message_id:" + smppResponseRecord.messageId;
					}
				}
			} catch
			{
			}
			
			return decodedPacket;
		}

		/// <summary>
		/// Reads length bytes big-endian as an unsigned value. For example, 80 00 00 04 gives
		/// 0x80000004. When the field would run past the packet, it returns -1 instead of throwing.
		/// </summary>
		private long DecodeSmppField(byte[] responsePacket, int start, int length)
		{
			long value = -1;
			
			// The bounds test makes truncated packets produce -1 values that callers can see,
			// rather than exceptions.
			if(start + length <= responsePacket.Length)
			{
				value = 0;
				for(int i = start; i < start + length; i++)
				{
					value *= 256;
					value += responsePacket[i];
				}
			}
			
			return value;
		}
		
		/// <summary>
		/// A length of -1 means: read up to the next NUL or to the end of the packet.
		/// </summary>
		private string DecodeSmppStringField(byte[] responsePacket, int start)
		{
			return DecodeSmppStringField(responsePacket, start, -1);
		}
		
		/// <summary>
		/// Returns "" when start is past the end. With a fixed length, the whole range must fit, or
		/// "" is returned. Bytes above 0x7F decode as '?'.
		/// </summary>
		private string DecodeSmppStringField(byte[] responsePacket, int start, int length)
		{
			string value = "";
			int l = 0;
			
			if(start < responsePacket.Length)
			{
				// The returned text does not include the NUL. That is why callers add 1 to its
				// length to reach the next field.
				if(length == -1)
				{
					for(int i = start; i < responsePacket.Length; i++)
					{
						if(responsePacket[i] == 0x00)
						{
							break;
						}
						l++;
					}
					value = Encoding.ASCII.GetString(responsePacket, start, l);
				} else if(length > 0 && start + length <= responsePacket.Length)
				{
					value = Encoding.ASCII.GetString(responsePacket, start, length);
				}
			}
				
			return value;
		}

		/// <summary>
		/// Accepts "yyMMdd" (6 characters), "yyyyMMdd" (8), or 10 or more characters with a 2- or
		/// 4-digit year, then month, day, hour and minute, optional seconds, and an SMPP
		/// tenths-and-offset suffix. Anything it cannot parse gives DateTime.MinValue. The string
		/// must not be null.
		/// </summary>
		public DateTime DecodeSmppDate(string dateString)
		{
			DateTime dateTime = DateTime.MinValue;
			int year, month, day, hour, minute;
			int offsetHour, second = 0, bias;
			int startPos = 0;
			
			// Two-digit years are taken as 2000 plus the value, so "240528" gives 28 May 2024.
			if(dateString.Length == 6)
			{
				try
				{
					year = 2000 + Convert.ToInt32(dateString.Substring(0, 2));
					startPos += 2;
					month = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					day = Convert.ToInt32(dateString.Substring(startPos, 2));

					dateTime = new DateTime(year, month, day);
				} catch
				{
				}
			} else if(dateString.Length == 8)
			{
				// Each fixed-length branch has its own try, so a bad date returns MinValue instead
				// of throwing.
				try
				{
					year = Convert.ToInt32(dateString.Substring(0, 4));
					startPos += 4;
					month = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					day = Convert.ToInt32(dateString.Substring(startPos, 2));

					dateTime = new DateTime(year, month, day);
				} catch
				{
				}
			} else if(dateString.Length >= 10)
			{
				try
				{
					// The first four digits decide the year width. "2405281530" reads 2405, which
					// is outside 2013 to 2099, so the year is 2024 from two digits. "202405281530"
					// reads 2024 directly.
					year = Convert.ToInt32(dateString.Substring(0, 4));
					
					if(year > 2012 && year < 2100)
					{
						startPos += 4;
					} else
					{
						year = 2000 + Convert.ToInt32(dateString.Substring(0, 2));
						startPos += 2;
					}
					month = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					day = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					hour = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					minute = Convert.ToInt32(dateString.Substring(startPos, 2));
					startPos += 2;
					
					// Seconds are read only when two more characters follow the minutes.
					if((dateString.Length) >= (startPos + 2))
					{
						// Optional Seconds field
						second = Convert.ToInt32(dateString.Substring(startPos, 2));
						startPos += 2;
					}
					
					// Without an offset suffix, the time is taken as local time.
					dateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
					
					
					// The SMPP absolute suffix is tenths of a second, two digits of offset in
					// quarter hours, and a sign. In "240528153000004+" the tenths are 0, the
					// offset is 04 (one hour) and the sign is '+'.
					if((dateString.Length) >= (startPos + 4))
					{
						// Tenths of a second
						bias = Convert.ToInt32(dateString.Substring(startPos, 1));
						dateTime = new DateTime(year, month, day, hour, minute, second, bias * 100, DateTimeKind.Utc);
						startPos++;
	
						offsetHour = Convert.ToInt32(dateString.Substring(startPos, 2));
						startPos += 2;
	
						// A '+' offset means local time is ahead of UTC, so the quarter hours are
						// subtracted to reach UTC: 15:30 with "04+" becomes 14:30 UTC. A sign
						// other than '+' or '-' leaves the time uncorrected.
						switch(dateString[startPos])
						{
						case '+':
							dateTime = dateTime.Subtract(new TimeSpan(0, offsetHour * 15, 0));
							break;
						case '-':
							dateTime = dateTime.Add(new TimeSpan(0, offsetHour * 15, 0));
							break;
						}
						
						// The UTC result is converted to the machine's local time, so all parsed
						// dates share one kind.
						dateTime = dateTime.ToLocalTime();
					}
				} catch
				{
				}
			}

			return dateTime;
		}

		/// <summary>
		/// Converts a relative validity string of 16 characters ending in 'R' to seconds, counting
		/// a year as 365 days and a month as 30 days. For example, "000001000000000R" gives 86400.
		/// Absolute times and malformed strings give 0.
		/// </summary>
		private long DecodeSmppValidityString(string validityString)
		{
			long validityPeriod = 0;
			
			try
			{
				// The 'R' test ignores case, and any other length is skipped without parsing.
				if(validityString.Length == 16 && (validityString.ToLowerInvariant()).EndsWith("r"))
				{
					int years = Convert.ToInt32(validityString.Substring(0, 2));
					int months = Convert.ToInt32(validityString.Substring(2, 2));
					int days = Convert.ToInt32(validityString.Substring(4, 2));
					int hours = Convert.ToInt32(validityString.Substring(6, 2));
					int minutes = Convert.ToInt32(validityString.Substring(8, 2));
					int seconds = Convert.ToInt32(validityString.Substring(10, 2));
					
					// Years and months are folded into days before the TimeSpan is built, because
					// TimeSpan has no calendar units.
					days = days + (years * 365) + (months * 30);
					
					TimeSpan validityTimeSpan = new TimeSpan(days, hours, minutes, seconds);
					
					validityPeriod = (long) Math.Truncate(validityTimeSpan.TotalSeconds);
				}
			} catch
			{
			}
			return validityPeriod;
		}

		/// <summary>
		/// Reads TLVs one after another from start to the end of the packet. Each needs a 4-byte
		/// header of tag and length. A TLV whose value would run past the end is not added, and the
		/// index still moves past it, which ends the loop.
		/// </summary>
		private TLVList DecodeTlvList(byte[] responsePacket, int start)
		{
			TLVList theList = new TLVList();
			int index = start;
			int tag;
			int length;
			
			// index + 3 < Length ensures all four header bytes exist before they are read.
			while(index + 3 < responsePacket.Length)
			{
				tag = (int) DecodeSmppField(responsePacket, index, 2);
				index += 2;
				
				length = (int) DecodeSmppField(responsePacket, index, 2);
				index += 2;
				
				// A declared length of 0 is accepted and gives a TLV with an empty value.
				if(index + length <= responsePacket.Length)
				{
					byte[] value = new byte[length];
					Array.ConstrainedCopy(responsePacket, index, value, 0, length);
					theList.Add(new TLV(tag, length, value));
				}
				index += length;
			}
			
			return theList;
		}

		/// <summary>
		/// Returns a copy of the bytes of the last TLV with this tag, or null when there is none.
		/// Because it is a copy, the caller cannot change the list's data through it.
		/// </summary>
		private byte[] GetTlvValue(System.Collections.ArrayList tlvList, int tag)
		{
			byte[] tlvValue = null;
			
			foreach(TLV tlv in tlvList)
			{
				if(tlv.tag == tag && tlv.binaryValue != null)
				{
					tlvValue = new byte[tlv.binaryValue.Length];
					tlv.binaryValue.CopyTo(tlvValue, 0);
				}
			}
			
			return tlvValue;
		}

		/// <summary>
		/// Returns the last TLV with this tag, ignoring TLVs that have no bytes. Returns null when
		/// there is no match.
		/// </summary>
		private TLV GetTlv(System.Collections.ArrayList tlvList, int tag)
		{
			TLV retTlv = null;
			
			foreach(TLV tlv in tlvList)
			{
				if(tlv.tag == tag && tlv.binaryValue != null)
				{
					retTlv = tlv;
				}
			}
			
			return retTlv;
		}

		/// <summary>
		/// Finds fieldName without regard to case and returns the text from just after it up to the
		/// next space, or to the end. For example, "stat:DELIVRD err:000" with "stat:" gives
		/// "DELIVRD". A missing field, or a space right after the name, gives "".
		/// </summary>
		private static string DecodeReceiptField(string receipt, string fieldName)
		{
			string returnValue = "";
			// Lower-casing keeps the indices the same for the ASCII field names, so positions
			// found in the lowered copy can be used on the original text.
			int startPos = receipt.ToLowerInvariant().IndexOf(fieldName.ToLowerInvariant());
			int endPos;
			
			if(startPos >= 0)
			{
				startPos += fieldName.Length;
				// Values that contain spaces, such as a date with a space in it, are cut at the
				// first space.
				endPos = receipt.IndexOf(" ", startPos);
				
				if(endPos >= 0)
				{
					if(endPos > startPos)
					{
						returnValue = receipt.Substring(startPos, (endPos - startPos));
					}
				} else
				{
					returnValue = receipt.Substring(startPos);
				}
			}
			
			return returnValue;
		}

		/// <summary>
		/// Codings 2 and 4 give hex text, "UDH," followed by data; 8 gives UCS-2 big-endian text.
		/// Any other coding is decoded by the configured receive setting. The byte-per-character
		/// branches read the first array, which callers pass with the header removed. The 7-bit
		/// branch unpacks the second array, which callers pass with the header still included.
		/// </summary>
		private string DecodeMessage(byte[] shortMessage, byte[] userData, byte[] userDataHeader, byte smLength, byte dataCoding)
		{
			string returnValue = "";
			
			// Binary content is returned as hex so it survives being stored as a string.
			if(dataCoding == 0x04 || dataCoding == 0x02)
			{
				if(userDataHeader != null && userDataHeader.Length > 0)
				{
					returnValue = EncodeByteArrayToHexString(userDataHeader) + ",";
				}
				if(shortMessage != null)
				{
					returnValue += EncodeByteArrayToHexString(shortMessage);
				}
			} else if(dataCoding == 0x08)
			{
				// UCS-2 uses two bytes per character, high byte first, which is what
				// BigEndianUnicode reads. An odd trailing byte cannot form a whole character.
				returnValue = Encoding.BigEndianUnicode.GetString(shortMessage);
			} else
			{
				// The receive mapping wins over the ISO-8859-1 conversion, byte by byte. Each byte
				// is converted on its own, since every byte is one character in this set.
				if(this.defaultTextCodingReceive == DataCoding.Iso88591)
				{
					for(int index = 0; index < shortMessage.Length; index++)
					{
						if(this.characterSetReceiveMapping.ContainsKey(shortMessage[index]))
						{
							returnValue += Convert.ToChar(this.characterSetReceiveMapping[shortMessage[index]]);
						} else
						{
							byte[] testChar = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, shortMessage, index, 1);
							returnValue += Encoding.UTF8.GetString(testChar, 0, testChar.Length);
						}
					}
					
					// After the conversion, NUL bytes are shown as '@' and byte 0x80 as '€'.
					returnValue = returnValue.Replace('\x00', '@');
					returnValue = returnValue.Replace('\x80', '€');
				} else if(this.defaultTextCodingReceive == DataCoding.Iso885915)
				{
					for(int index = 0; index < shortMessage.Length; index++)
					{
						if(this.characterSetReceiveMapping.ContainsKey(shortMessage[index]))
						{
							returnValue += Convert.ToChar(this.characterSetReceiveMapping[shortMessage[index]]);
						} else
						{
							byte[] testChar = Encoding.Convert(Encoding.GetEncoding("iso-8859-15"), Encoding.UTF8, shortMessage, index, 1);
							returnValue += Encoding.UTF8.GetString(testChar, 0, testChar.Length);
						}
					}
					
					returnValue = returnValue.Replace('\x00', '@');
				} else if(this.defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPacked || 
					(userDataHeader != null && this.defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
				{
					returnValue = Decode7BitsPackedData(userData, (smLength > 0) ? smLength : userData.Length, userDataHeader, characterSetReceiveMapping);
				} else
				{
					// The default branch reads one unpacked GSM code per byte. The tables come
					// from SmsCharacterSetTables, and UDH elements 0x25 and 0x24 can each replace
					// the main table and the extension table by the one-byte id they carry.
					Dictionary<byte, char> singleCharacterSet = SmsCharacterSetTables.DefaultCharacterSet;
					Dictionary<byte, char> extensionCharacterSet = SmsCharacterSetTables.DefaultExtensionSet;
					
					if(userDataHeader != null)
					{
						byte[] udhTlv;
						// An element counts only when it is exactly one byte long; otherwise the
						// default tables stay in place.
						udhTlv = GetUdhTlvValue(userDataHeader, 0x25);
						if(udhTlv != null && udhTlv.Length == 1)
						{
							singleCharacterSet = SmsCharacterSetTables.GetCharacterSet(udhTlv[0]);
						}
						
						udhTlv = GetUdhTlvValue(userDataHeader, 0x24);
						if(udhTlv != null && udhTlv.Length == 1)
						{
							extensionCharacterSet = SmsCharacterSetTables.GetExtensionSet(udhTlv[0]);
						}
					}
					
					// ESC (0x1B) is not output. It makes the next byte be looked up in the
					// extension table, and an unknown extension code gives '?'.
					bool extendedCharacter = false;
					foreach(byte ch in shortMessage)
					{
						if(this.characterSetReceiveMapping.ContainsKey(ch))
						{
							returnValue += Convert.ToChar(this.characterSetReceiveMapping[ch]);
						} else if(ch <= 0x7F)
						{
							// The receive mapping is checked before this, so a mapped byte takes
							// precedence even when it is 0x1B.
							if(ch != 0x1B)
							{
								if(extendedCharacter)
								{
									if(extensionCharacterSet.ContainsKey(ch))
									{
										returnValue += extensionCharacterSet[ch];
									} else
									{
										returnValue += "?";
									}
									extendedCharacter = false;
								} else if(singleCharacterSet.ContainsKey(ch))
								{
									returnValue += singleCharacterSet[ch];
								} else
								{
									returnValue += "?";
								}
							} else
							{
								extendedCharacter = true;
							}
						} else
						{
							// Bytes above 0x7F cannot be unpacked GSM codes, so they become '?'.
							returnValue += "?";
						}
					}
				}
			}
			
			return returnValue;
		}

		/// <summary>
		/// Returns "sms.binary" for DCS 2 and 4 and "sms.unicode" for 8. Every other coding gives
		/// "sms.text", with ".flash" added when the decoder saw the 0xF0 flash coding.
		/// </summary>
		private string DecodeMessageType(byte[] userDataHeader, byte dataCoding, bool isFlash)
		{
			string returnValue = "sms.text";
			
			if(dataCoding == 0x04 || dataCoding == 0x02)
			{
				returnValue = "sms.binary";
			} else if(dataCoding == 0x08)
			{
				returnValue = "sms.unicode";
			} else
			{
				if(this.defaultTextCodingReceive == DataCoding.Iso88591)
				{
					returnValue = "sms.text";
				} else if(this.defaultTextCodingReceive == DataCoding.Iso885915)
				{
					returnValue = "sms.text";
				} else if(this.defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPacked || 
					(userDataHeader != null && this.defaultTextCodingReceive == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
				{
					returnValue = "sms.text";
				} else
				{
					returnValue = "sms.text";
				}
				
				// The flash suffix is added only to text types; binary and Unicode never get it.
				if(isFlash) returnValue += ".flash";
			}
			
			return returnValue;
		}
		#endregion

		#region 	
		/// <summary>
		/// Uses DELIVRD as the stat word for status "200".
		/// </summary>
		public static string GetReceiptString(string messageId, DateTime sendTime, DateTime receiveTime, string statusCode, string errorCode, string errorText, string messageText, string receiptDateFormat)
		{
			return GetReceiptString(messageId, sendTime, receiveTime, statusCode, errorCode, errorText, messageText, DLRStat.DELIVRD, receiptDateFormat);
		}
		
		/// <summary>
		/// Builds the text "id:... sub:001 dlvrd:001 submit date:... done date:... stat:... err:...
		/// text: ". The stat and err pairs come from statusCode: "200" uses dlrStat, "201" gives
		/// DELIVRD, "300" gives REJECTD, and "301" gives EXPIRED or UNDELIV. Any other status code
		/// writes neither pair.
		/// </summary>
		public static string GetReceiptString(string messageId, DateTime sendTime, DateTime receiveTime, string statusCode, string errorCode, string errorText, string messageText, DLRStat dlrStat, string receiptDateFormat)
		{
			string receiptText;
			// An empty receiptDateFormat selects the default 10-digit pattern "yyMMddHHmm", which
			// DecodeSmppDate reads back.
			string datePattern = "yyMMddHHmm";
			
			if(receiptDateFormat != "")
			{
				datePattern = receiptDateFormat;
			}
			
			receiptText = "id:" + messageId;
			receiptText += " sub:001 dlvrd:001";
			receiptText += " submit date:" + sendTime.ToString(datePattern);
			// DateTime.MaxValue, which the decoder stores when a done date could not be parsed, is
			// replaced by the current time.
			if(receiveTime == DateTime.MaxValue)
			{
				receiptText += " done date:" + DateTime.Now.ToString(datePattern);
			} else
			{
				receiptText += " done date:" + receiveTime.ToString(datePattern);
			}
			// For "200" and "201" the error is always "000"; the other codes pass errorCode
			// through.
			if(statusCode == "200")
			{
				receiptText += " stat:" + dlrStat.ToString();
				receiptText += " err:000";
			} else if(statusCode == "201")
			{
				receiptText += " stat:DELIVRD";
				receiptText += " err:000";
			} else if(statusCode == "300")
			{
				receiptText += " stat:REJECTD";
				receiptText += " err:" + errorCode;
			} else if(statusCode == "301")
			{
				// An error code of "70", or an error text of "expired" in any case, gives EXPIRED
				// instead of UNDELIV. GetReceiptTlvString uses the same test.
				if(errorCode == "70" || errorText.ToLowerInvariant() == "expired")
				{
					receiptText += " stat:EXPIRED";
					receiptText += " err:" + errorCode;
				} else
				{
					receiptText += " stat:UNDELIV";
					receiptText += " err:" + errorCode;
				}
			}
			
			// The text field is left empty.
			receiptText += " text: ";
			
			return receiptText;
		}
		
		/// <summary>
		/// Builds the TLV form of a receipt: receipted_message_id, message_state,
		/// network_error_code and, when there is error text, additional_status_info_text. Status
		/// codes are mapped to state bytes the same way GetReceiptString maps them to stat words.
		/// </summary>
		public static SMPP.TLVList GetReceiptTlvString(string messageId, DateTime sendTime, DateTime receiveTime, string statusCode, string errorCode, string errorText, SMPP.DLRStat dlrStat)
		{
			TLVList tlvList = new TLVList();
			TLV receiptTlv;
			
			byte[] messageIdBytes = System.Text.Encoding.ASCII.GetBytes(messageId + "\x00");
			receiptTlv = new TLV(TLV.receipted_message_id, messageIdBytes.Length, messageIdBytes);
			tlvList.Add(receiptTlv);

			byte[] receiptStatusBytes = new byte[1];
			// These state bytes are the ones the TLV constructor renders as ACCEPTD (6), DELIVRD
			// (2), UNKNOWN (7), REJECTD (8), EXPIRED (3) and UNDELIV (5). A status code that is
			// not listed leaves 0, which renders as "".
			if(statusCode == "200")
			{
				switch (dlrStat)
				{
					case DLRStat.ACCEPTD:
						receiptStatusBytes[0] = 0x06;
						break;
					case DLRStat.DELIVRD:
						receiptStatusBytes[0] = 0x02;
						break;
					default:
						receiptStatusBytes[0] = 0x07;
						break;
				}
			} else if(statusCode == "201")
			{
				receiptStatusBytes[0] = 0x02;
			} else if(statusCode == "300")
			{
				receiptStatusBytes[0] = 0x08;
			} else if(statusCode == "301")
			{
				if(errorCode == "70" || errorText.ToLowerInvariant() == "expired")
				{
					receiptStatusBytes[0] = 0x03;
				} else
				{
					receiptStatusBytes[0] = 0x05;
				}
			}
			// The array is always one byte long, so the TLV constructor can render it.
			receiptTlv = new TLV(TLV.message_state, receiptStatusBytes.Length, receiptStatusBytes);
			tlvList.Add(receiptTlv);

			// A non-numeric error code becomes 0 instead of failing the whole receipt.
			int errorCodeInt;
			try
			{
				errorCodeInt = Convert.ToInt32(errorCode);
			} catch
			{
				errorCodeInt = 0;
			}
			// The code must fit the two bytes written below.
			if(errorCodeInt < 0 || errorCodeInt > 65535) errorCodeInt = 0;
			byte[] errorCodeBytes = new byte[3];
			// The layout is 0x03, then the code big-endian: error code "1234" gives 03 04 D2. The
			// TLV constructor reads bytes 1 and 2 back as "1234".
			errorCodeBytes[0] = 0x03;
			errorCodeBytes[1] = (byte) (errorCodeInt / 256 & 0xFF);
			errorCodeBytes[2] = (byte) (errorCodeInt & 0xFF);
			receiptTlv = new TLV(TLV.network_error_code, errorCodeBytes.Length, errorCodeBytes);
			tlvList.Add(receiptTlv);
			
			// Error text is cut to 250 characters, then ended with a NUL, as in the data_sm_resp
			// builder.
			if(errorText != "")
			{
				if(errorText.Length > 250) errorText = errorText.Substring(0, 250);
				byte[] errorTextBytes = System.Text.Encoding.ASCII.GetBytes(errorText + "\x00");
				receiptTlv = new TLV(TLV.additional_status_info_text, errorTextBytes.Length, errorTextBytes);
				tlvList.Add(receiptTlv);
			}
			
			return tlvList;
		}
		
		/// <summary>
		/// A static form of GetSequenceNumber for callers that keep their own counter. It wraps to
		/// 0 past 0xFFFFFFFF.
		/// </summary>
		public static long GetNextSequenceNumber(long lastSequenceNumber)
		{
			lastSequenceNumber++;
			
			if(lastSequenceNumber > 0xFFFFFFFF)
			{
				lastSequenceNumber = 0;
			}
			
			return lastSequenceNumber;
		}
		
		/// <summary>
		/// Replaces the sequence_number in a hex packet. Hex characters 24 to 31 are bytes 12 to 15
		/// of the header. A packet must have more than 32 hex characters, which is more than the
		/// 16-byte header; shorter ones are returned unchanged.
		/// </summary>
		public static string InsertPacketSequence(string smppPacket, long sequenceNumber)
		{
			string returnPacket = smppPacket;
		
			string newSequence = EncodeByteArrayToHexString(GetSmppField(sequenceNumber, 4));
			// The replacement keeps the string length, so command_length inside the packet stays
			// correct.
			if(smppPacket.Length > 0x20)
			{
				returnPacket = smppPacket.Remove(0x18, 8).Insert(0x18, newSequence);
			}
			
			return returnPacket;
		}
		#endregion

		#region Pdu Encoding Routines
		/// <summary>
		/// Turns text into one or more submit_sm or data_sm PDUs. The steps are: normalise line
		/// ends, filter the characters to the send character set, count the parts, advance the
		/// concatenation reference, then for each part encode the characters, add the UDH, draw a
		/// sequence number and build the packet. message, messageReference and concatReference are
		/// passed by ref, and the caller sees them updated.
		/// </summary>
		public System.Collections.ArrayList EncodeTextSubmitSmList(ref string message, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList, long validityPeriod, string serviceType)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmsSubmitInfo smsSubmit;
			int messagePartCount;
			int messagePartLength;
			string filteredMessage = "";
			string messagePart = "";
			// With the filler spaces removed, this string is used only to test whether a character
			// belongs to the extension set.
			string extendedCharacterSet = gsmEscapeCharSet.Replace(" ", "");
			byte[] singleDataHeader;
			int i;
			int j;
			SmppAddress newAddress;
			// With a 6-byte UDH, 7 septets go to the header, leaving 160 - 7 = 153 characters per
			// part. The 7-byte 16-bit header needs 8 septets, leaving 152.
			int maximumCharactersPerPart = (this.use16BitConcatenationId) ? 152 : 153;
			
			// CR LF pairs become a single LF, and the caller's string is changed too.
			message = message.Replace("\r\n", "\n");
			
			// Each character is checked in order: the send mapping, the ISO tables when selected,
			// the GSM default table, then the extension table. Anything else becomes '?'.
			for(i = 0; i < message.Length; i++)
			{
				// A mapped character passes through unchanged, and its byte is taken from the
				// mapping when the part is encoded.
				if(this.characterSetSendMapping.ContainsKey(message[i]))
				{
					filteredMessage += message[i];
				} else if(this.defaultTextCodingSend == DataCoding.Iso88591)
				{
					if(iso88591CharSet.IndexOf(message[i]) != -1)
					{
						filteredMessage += message[i];
					} else
					{
						filteredMessage += "?";
					}
				} else if(this.defaultTextCodingSend == DataCoding.Iso885915)
				{
					if(iso885915CharSet.IndexOf(message[i]) != -1)
					{
						filteredMessage += message[i];
					} else
					{
						filteredMessage += "?";
					}
				} else if(gsmDefaultCharSet.IndexOf(message[i]) != -1)
				{
					filteredMessage += message[i];
				} else if(extendedCharacterSet.IndexOf(message[i]) != -1)
				{
					// An extension character becomes two characters, ESC followed by a
					// default-table character, so it counts twice against the 160 and 153 limits.
					filteredMessage += "\u001B" + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(message[i])];
				} else
				{
					filteredMessage += "?";
				}
			}
			
			// Up to 160 characters fit in one part, which has no header.
			if(filteredMessage.Length <= 160)
			{
				messagePartCount = 1;
			} else
			{
				// Rounds up: 400 characters with 153 per part gives 2 remainder 94, so 3 parts.
				messagePartCount = filteredMessage.Length / maximumCharactersPerPart;
				if(filteredMessage.Length % maximumCharactersPerPart > 0)
				{
					messagePartCount++;
				}
				
				// The parts are capped at maxMessageParts, and text beyond the last allowed part
				// is not sent.
				if(maxMessageParts < messagePartCount)
				{
					messagePartCount = maxMessageParts;
				}
			}
			
			messagePartLength = (messagePartCount == 1) ? 160 : maximumCharactersPerPart;
			
			// The reference changes only for split messages. A single part has no UDH and so needs
			// none.
			if(messagePartCount > 1)
			{
				concatReference = GetNextMultipartConcatenationId(concatReference, this.minimumConcatenationId, this.maximumConcatenationId);
			}
			
			// The payload option puts the whole filtered text in one PDU, with no part length
			// limit.
			if(usePayloadTlv)
			{
				messagePartCount = 1;
				messagePartLength = filteredMessage.Length;
			}
				
			for(i = 0; i < messagePartCount; i++)
			{
				smsSubmit = new SmsSubmitInfo();
				
				smsSubmit.usePayloadTlv = usePayloadTlv;
				smsSubmit.statusReportRequest = statusReportRequest;

				// A validity of 0 means "use the configured default string"; any other value is
				// converted to the relative form.
				if(validityPeriod == 0)
				{
					smsSubmit.validityPeriod = this.validityPeriod;
				} else
				{
					smsSubmit.validityPeriod = EncodeSmppValidityPeriod(validityPeriod);
				}
				
				// The addresses are parsed again for every part; each part gets the same TON, NPI
				// and address.
				newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
				smsSubmit.destinationAddressTon = newAddress.ton;
				smsSubmit.destinationAddressNpi = newAddress.npi;
				smsSubmit.destinationAddress = newAddress.address;
				
				newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
				smsSubmit.sourceAddressTon = newAddress.ton;
				smsSubmit.sourceAddressNpi = newAddress.npi;
				smsSubmit.sourceAddress = newAddress.address;
				
				smsSubmit.flash = flash;
				
				// The flash DCS 0xF0 is used only with the plain default alphabet setting.
				// Otherwise the configured DCS byte is sent.
				if(smsSubmit.flash && this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet)
				{
					smsSubmit.dataCoding = 0xF0;
				} else
				{
					smsSubmit.dataCoding = (byte) this.defaultTextCodingSendDcs;
				}
				
				// The message reference counts 1 to 255 and then wraps to 0, one step per part.
				if(messageReference < 255)
				{
					messageReference++;
				} else
				{
					messageReference = 0;
				}
				smsSubmit.messageReference = messageReference;
				
				// Part i starts at i times the part length, and the last part is whatever remains.
				messagePart = filteredMessage.Substring(i * messagePartLength);
				
				if(messagePart.Length > messagePartLength)
				{
					messagePart = messagePart.Substring(0, messagePartLength);
				}
				
				// 7-bit packing is used either always (Packed) or only for split messages
				// (PackedIfUDH). Otherwise each character becomes one byte.
				if(this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPacked || 
					(messagePartCount > 1 && this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
				{
					smsSubmit.messagePart = (byte) (i + 1);
					smsSubmit.maxMessageParts = (byte) messagePartCount;
					smsSubmit.concatenatedMessageReference = concatReference;
					
					if(messagePartCount > 1)
					{
						// The part number and total are bytes, which is why maxMessageParts must
						// stay within 255.
						smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart, smsSubmit.maxMessageParts, this.use16BitConcatenationId);
						
						// The packer writes the header into the first bytes and starts the text on
						// the next septet boundary. The header bytes are then cut off, because
						// GetSubmitSmPacket puts dataHeader back in front of shortMessage.
						singleDataHeader = Encode7BitsPackedData(smsSubmit.dataHeader, messagePart, this.characterSetSendMapping);
						// With a 6-byte header and 153 characters, the packed result is 140 bytes,
						// of which 134 are kept here.
						smsSubmit.shortMessage = new byte[singleDataHeader.Length - smsSubmit.dataHeader.Length];
						Array.Copy(singleDataHeader, smsSubmit.dataHeader.Length, smsSubmit.shortMessage, 0, smsSubmit.shortMessage.Length);
					} else
					{
						smsSubmit.shortMessage = Encode7BitsPackedData(smsSubmit.dataHeader, messagePart, this.characterSetSendMapping);
					}
				} else
				{
					// One byte per character: the mapping, then the selected ISO table index, then
					// the GSM table index.
					smsSubmit.shortMessage = new byte[messagePart.Length];
					
					for(j = 0; j < messagePart.Length; j++)
					{
						// Mapped values above 255 cannot fit one byte, so they are sent as '?'.
						if(this.characterSetSendMapping.ContainsKey(messagePart[j]))
						{
							if(this.characterSetSendMapping[messagePart[j]] <= 255)
							{
								smsSubmit.shortMessage[j] = (byte) this.characterSetSendMapping[messagePart[j]];
							} else
							{
								smsSubmit.shortMessage[j] = (byte) '?';
							}
						} else if(this.defaultTextCodingSend == DataCoding.Iso88591)
						{
							// '?' appears many times in the ISO tables, so its IndexOf would not
							// be its real byte. It is sent as the ASCII byte instead.
							if(messagePart[j] == '?')
							{
								smsSubmit.shortMessage[j] = (byte) '?';
							} else if(iso88591CharSet.IndexOf(messagePart[j]) >= 0)
							{
								smsSubmit.shortMessage[j] = Convert.ToByte(iso88591CharSet.IndexOf(messagePart[j]));
							} else
							{
								smsSubmit.shortMessage[j] = (byte) '?';
							}
						} else if(this.defaultTextCodingSend == DataCoding.Iso885915)
						{
							if(messagePart[j] == '?')
							{
								smsSubmit.shortMessage[j] = (byte) '?';
							} else if(iso885915CharSet.IndexOf(messagePart[j]) >= 0)
							{
								smsSubmit.shortMessage[j] = Convert.ToByte(iso885915CharSet.IndexOf(messagePart[j]));
							} else
							{
								smsSubmit.shortMessage[j] = (byte) '?';
							}
						} else if(gsmDefaultCharSet.IndexOf(messagePart[j]) >= 0)
						{
							smsSubmit.shortMessage[j] = Convert.ToByte(gsmDefaultCharSet.IndexOf(messagePart[j]));
						} else
						{
							smsSubmit.shortMessage[j] = (byte) '?';
						}
					}
					smsSubmit.messagePart = (byte) (i + 1);
					smsSubmit.maxMessageParts = (byte) messagePartCount;
					smsSubmit.concatenatedMessageReference = concatReference;
					
					// In the unpacked path the UDH is only attached; GetSubmitSmPacket puts it in
					// front of the bytes.
					if(messagePartCount > 1)
					{
						smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart, smsSubmit.maxMessageParts, this.use16BitConcatenationId);
					}
				}
				
				smsSubmit.serviceType = serviceType;

				// Every part gets its own sequence number, so each submit_sm_resp can be matched
				// to its part.
				smsSubmit.sequenceNumber = GetSequenceNumber();

				// All parts share the same TLV list object.
				smsSubmit.tlvList = tlvList;
				
				smppPdu = new Pdu();
				smppPdu.sequenceNumber = smsSubmit.sequenceNumber;
				// The data_sm builder always uses message_payload, so usePayloadTlv matters only
				// for submit_sm.
				if(useDataSm)
				{
					smppPdu.packet = GetDataSmPacket(smsSubmit);	
				} else
				{
					smppPdu.packet = GetSubmitSmPacket(smsSubmit);	
				}
				pduList.Add(smppPdu);
			}
			
			return pduList;
		}

		/// <summary>
		/// The UCS-2 version of EncodeTextSubmitSmList. There is no character filtering: every
		/// character becomes two big-endian bytes, and the part sizes are counted in characters.
		/// </summary>
		public System.Collections.ArrayList EncodeUnicodeSmsSubmitPduList(ref string message, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList, long validityPeriod)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmsSubmitInfo smsSubmit;
			int messagePartCount;
			int messagePartLength;
			string messagePart = "";
			SmppAddress newAddress;
			int i;
			// A part holds 140 bytes, or 70 characters. A 6-byte header leaves 134 bytes, which is
			// 67 characters, and a 7-byte header leaves 133, which is 66.
			int maximumCharactersPerPart = (this.use16BitConcatenationId) ? 70 - 4: 70 - 3;
			
			message = message.Replace("\r\n", "\n");
			
			// For example, 150 characters split as 67 + 67 + 16, giving 3 parts.
			if(message.Length <= 70)
			{
				messagePartCount = 1;
			} else
			{
				messagePartCount = message.Length / maximumCharactersPerPart;
				if(message.Length % maximumCharactersPerPart > 0)
				{
					messagePartCount++;
				}
				
				if(maxMessageParts < messagePartCount)
				{
					messagePartCount = maxMessageParts;
				}
			}
			
			// A single part carries up to 70 characters, because it has no header.
			messagePartLength = (messagePartCount == 1) ? 70 : maximumCharactersPerPart;
			
			if(messagePartCount > 1)
			{
				concatReference = GetNextMultipartConcatenationId(concatReference, this.minimumConcatenationId, this.maximumConcatenationId);
			}

			if(usePayloadTlv)
			{
				messagePartCount = 1;
				messagePartLength = message.Length;
			}
			
			for(i = 0; i < messagePartCount; i++)
			{
				smsSubmit = new SmsSubmitInfo();
				
				smsSubmit.usePayloadTlv = usePayloadTlv;
				smsSubmit.statusReportRequest = statusReportRequest;

				if(validityPeriod == 0)
				{
					smsSubmit.validityPeriod = this.validityPeriod;
				} else
				{
					smsSubmit.validityPeriod = EncodeSmppValidityPeriod(validityPeriod);
				}
				
				newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
				smsSubmit.destinationAddressTon = newAddress.ton;
				smsSubmit.destinationAddressNpi = newAddress.npi;
				smsSubmit.destinationAddress = newAddress.address;
				
				newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
				smsSubmit.sourceAddressTon = newAddress.ton;
				smsSubmit.sourceAddressNpi = newAddress.npi;
				smsSubmit.sourceAddress = newAddress.address;
				
				smsSubmit.dataCoding = 0x08;
				
				if(messageReference < 255)
				{
					messageReference++;
				} else
				{
					messageReference = 0;
				}
				smsSubmit.messageReference = messageReference;
				
				messagePart = message.Substring(i * messagePartLength);
				if(messagePart.Length > messagePartLength)
				{
					messagePart = messagePart.Substring(0, messagePartLength);
				}
				
				// A character outside the Basic Multilingual Plane is two UTF-16 units. It counts
				// as two characters here and could be split across parts.
				smsSubmit.shortMessage = System.Text.Encoding.BigEndianUnicode.GetBytes(messagePart);
				smsSubmit.messagePart = (byte) (i + 1);
				smsSubmit.maxMessageParts = (byte) messagePartCount;
				smsSubmit.concatenatedMessageReference = concatReference;
				
				if(messagePartCount > 1)
				{
					smsSubmit.dataHeader = this.GetMultiPartUserDataHeader(concatReference, smsSubmit.messagePart, smsSubmit.maxMessageParts, this.use16BitConcatenationId);
				}

				smsSubmit.flash = flash;
				// Flash Unicode uses DCS 0x18 in place of 0x08.
				if(smsSubmit.flash)
				{
					smsSubmit.dataCoding = 0x18;
				}

				// As in the text version, each part draws its own sequence number.
				smsSubmit.sequenceNumber = GetSequenceNumber();

				smsSubmit.tlvList = tlvList;
				
				smppPdu = new Pdu();
				smppPdu.sequenceNumber = smsSubmit.sequenceNumber;
				if(useDataSm)
				{
					smppPdu.packet = GetDataSmPacket(smsSubmit);	
				} else
				{
					smppPdu.packet = GetSubmitSmPacket(smsSubmit);	
				}
				pduList.Add(smppPdu);
			}
			
			return pduList;
		}

		/// <summary>
		/// Builds one PDU from caller-supplied hex: data, header, DCS, user data length and
		/// protocol id. Each is checked for valid hex and length first. In smppMode with DCS "00",
		/// the data bytes are read as characters and re-encoded as unpacked GSM codes. The DCS is
		/// passed through manualDataCoding, which the packet builder applies.
		/// </summary>
		public System.Collections.ArrayList EncodeDataSmsSubmitPdu(string data, string dataHeader, string dataCoding, string userDataLength, string protocolIdentifier, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, bool statusReportRequest, bool smppMode, bool useDataSm, TLVList tlvList, long validityPeriod)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmsSubmitInfo smsSubmit;
			int i;
			string message = "";
			byte[] userDataHeaderBytes = null;
			int headerSeptet = 0;
			string extendedCharacterSet = gsmEscapeCharSet.Replace(" ", "");
			
			// Empty strings pass this check, because an empty string has even length and no bad
			// characters.
			if(!IsValidHexEncodedString(data))
			{
				throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data field.", data));
			}

			if(!IsValidHexEncodedString(dataHeader))
			{
				throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data Header.", dataHeader));
			}

			smsSubmit = new SmsSubmitInfo();
			
			smsSubmit.statusReportRequest = statusReportRequest;

			if(validityPeriod == 0)
			{
				smsSubmit.validityPeriod = this.validityPeriod;
			} else
			{
				smsSubmit.validityPeriod = EncodeSmppValidityPeriod(validityPeriod);
			}
			
			SmppAddress newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
			smsSubmit.destinationAddressTon = newAddress.ton;
			smsSubmit.destinationAddressNpi = newAddress.npi;
			smsSubmit.destinationAddress = newAddress.address;
			
			newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
			smsSubmit.sourceAddressTon = newAddress.ton;
			smsSubmit.sourceAddressNpi = newAddress.npi;
			smsSubmit.sourceAddress = newAddress.address;

			// DCS, user data length and protocol id are each optional, but when given they must be
			// exactly two hex digits.
			if(dataCoding != null && dataCoding != "")
			{
				if(dataCoding.Length != 2 || !IsValidHexEncodedString(dataCoding))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
				}
				smsSubmit.manualDataCoding = dataCoding;

				// For DCS "00" in smppMode, the data is taken as raw character bytes and
				// re-encoded as GSM default codes, one per byte, with the user data length counted
				// in septets.
				if(smppMode && data != null && dataCoding == "00")
				{
					int messageParts = data.Length / 2;
					
					for(i = 0; i < messageParts; i++)
					{
						// A byte of 128 is taken as '€'. Extension characters are written as ESC
						// plus a default-table character, like the text encoders do.
						char tempChar = Convert.ToChar(Convert.ToByte(data.Substring(i * 2, 2), 16));
						if(tempChar == Convert.ToChar(128)) tempChar = '€';
						// An extension character adds two characters to message, so it counts as
						// two septets in the length below.
						if(extendedCharacterSet.IndexOf(tempChar) != -1)
						{
							message += "\u001B" + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(tempChar)];
						} else
						{
							message += tempChar;
						}
					}

					if(dataHeader != null && dataHeader != "")
					{
						messageParts = dataHeader.Length / 2;
						userDataHeaderBytes = new byte[messageParts];
						for(i = 0; i < messageParts; i++)
						{
							userDataHeaderBytes[i] = Convert.ToByte(dataHeader.Substring(i * 2, 2), 16);
						}

						// A header's septet count rounds up: 6 bytes are 48 bits, which is 7
						// septets.
						headerSeptet = (8 * userDataHeaderBytes.Length) / 7;
						if((8 * userDataHeaderBytes.Length) % 7 > 0)
						{
							headerSeptet++;
						}
					}
						
					// EncodePduUserData returns the header followed by the text codes. Cutting
					// dataHeader.Length hex characters removes exactly the header, because both
					// are hex at two characters per byte.
					data = EncodeByteArrayToHexString(EncodePduUserData(userDataHeaderBytes, message, DataCoding.GSMDefaultAlphabet));
					if(dataHeader != null)
					{
						// When dataHeader is "" this removes nothing.
						data = data.Substring(dataHeader.Length);
					}
					// The user data length counts the text septets plus the header septets. For
					// example, 10 characters with a 6-byte header gives "11" (17).
					userDataLength = EncodeByteToHexString((byte) (message.Length + headerSeptet));
				}
			}

			// manualDataLength is recorded on the info object. GetSubmitSmPacket does not read it,
			// and sm_length is always computed from the bytes.
			if(userDataLength != null && userDataLength != "")
			{
				if(!IsValidHexEncodedString(userDataLength))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
				}
				if(userDataLength.Length != 2)
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
				}
				smsSubmit.manualDataLength = userDataLength;
			}

			// A protocol id shorter than two characters is ignored rather than rejected.
			if(protocolIdentifier != null && protocolIdentifier.Length >= 2)
			{
				if(!IsValidHexEncodedString(protocolIdentifier))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
				}
				if(protocolIdentifier.Length != 2)
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
				}
				
				smsSubmit.protocolId = Convert.ToByte(protocolIdentifier.Substring(0, 2), 16);
			}
			
			// The configured binary coding is the default. A manual DCS recorded above replaces it
			// when the packet is built.
			smsSubmit.dataCoding = (byte) this.defaultBinaryCoding;
			
			// Shares the ref message reference with the text encoders, wrapping from 255 to 0.
			if(messageReference < 255)
			{
				messageReference++;
			} else
			{
				messageReference = 0;
			}
			
			smsSubmit.messageReference = messageReference;
			
			// The header hex is turned into bytes, two characters per byte. A null dataHeader has
			// already failed the hex check.
			if(dataHeader != "")
			{
				i = dataHeader.Length / 2;
				smsSubmit.dataHeader = new byte[i];
				
				for(i = 0; i < smsSubmit.dataHeader.Length; i++)
				{
					smsSubmit.dataHeader[i] = Convert.ToByte(dataHeader.Substring(i * 2, 2), 16);
				}
			}
			
			// An empty data string leaves shortMessage as an empty array.
			if(data != "")
			{
				i = data.Length / 2;
				smsSubmit.shortMessage = new byte[i];
				
				
				for(i = 0; i < smsSubmit.shortMessage.Length; i++)
				{
					smsSubmit.shortMessage[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
				}
			}
			
			// A new sequence number is drawn even though the PDU is built only once.
			smsSubmit.sequenceNumber = GetSequenceNumber();

			smsSubmit.tlvList = tlvList;
			
			smppPdu = new Pdu();
			smppPdu.sequenceNumber = smsSubmit.sequenceNumber;
			if(useDataSm)
			{
				smppPdu.packet = GetDataSmPacket(smsSubmit);	
			} else
			{
				smppPdu.packet = GetSubmitSmPacket(smsSubmit);	
			}
			pduList.Add(smppPdu);
			
			return pduList;
		}
		
		/// <summary>
		/// Takes a complete submit PDU as hex, gives it the next sequence number from the shared
		/// counter, and returns it as a single Pdu with both the hex and the bytes filled.
		/// </summary>
		public System.Collections.ArrayList EncodeSmppPacketSmsSubmitPdu(string packet)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;

			long newSequenceNumber = GetSequenceNumber();
			// A packet of 16 bytes or fewer keeps its own sequence number, while the Pdu still
			// records the new one.
			string sequencedPacket = InsertPacketSequence(packet, newSequenceNumber);
			
			smppPdu = new Pdu();
			smppPdu.sequenceNumber = newSequenceNumber;
			smppPdu.pduListString = sequencedPacket;
			smppPdu.packet = EncodeHexStringToByteArray(sequencedPacket);	
			pduList.Add(smppPdu);
			return pduList;
		}
		
		/// <summary>
		/// The deliver_sm counterpart of EncodeTextSubmitSmList, building SmppDeliverRecord parts
		/// instead. It does not consult characterSetSendMapping, either when filtering or when
		/// encoding, and the isReceipt flag goes into esm_class.
		/// </summary>
		public System.Collections.ArrayList EncodeTextDeliverSmList(ref string message, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, ref int concatReference, int maxMessageParts, bool isReceipt, bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmppDeliverRecord smppDeliver;
			int messagePartCount;
			int messagePartLength;
			string filteredMessage = "";
			string messagePart = "";
			string extendedCharacterSet = gsmEscapeCharSet.Replace(" ", "");
			byte[] singleDataHeader;
			int i;
			int j;
			SmppAddress newAddress;
			int maximumCharactersPerPart = (this.use16BitConcatenationId) ? 152 : 153;
			
			message = message.Replace("\r\n", "\n");
			
			// The same filtering order as the submit version, with the send mapping step left out.
			for(i = 0; i < message.Length; i++)
			{
				if(this.defaultTextCodingSend == DataCoding.Iso88591)
				{
					if(iso88591CharSet.IndexOf(message[i]) != -1)
					{
						filteredMessage += message[i];
					} else
					{
						filteredMessage += "?";
					}
				} else if(this.defaultTextCodingSend == DataCoding.Iso885915)
				{
					if(iso885915CharSet.IndexOf(message[i]) != -1)
					{
						filteredMessage += message[i];
					} else
					{
						filteredMessage += "?";
					}
				} else if(gsmDefaultCharSet.IndexOf(message[i]) != -1)
				{
					filteredMessage += message[i];
				} else if(extendedCharacterSet.IndexOf(message[i]) != -1)
				{
					filteredMessage += "\u001B" + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(message[i])];
				} else
				{
					filteredMessage += "?";
				}
			}
			
			if(filteredMessage.Length <= 160)
			{
				messagePartCount = 1;
			} else
			{
				messagePartCount = filteredMessage.Length / maximumCharactersPerPart;
				if(filteredMessage.Length % maximumCharactersPerPart > 0)
				{
					messagePartCount++;
				}
				
				if(maxMessageParts < messagePartCount)
				{
					messagePartCount = maxMessageParts;
				}
			}
			
			messagePartLength = (messagePartCount == 1) ? 160 : maximumCharactersPerPart;
			
			if(messagePartCount > 1)
			{
				concatReference = GetNextMultipartConcatenationId(concatReference, this.minimumConcatenationId, this.maximumConcatenationId);
			}
			
			if(usePayloadTlv)
			{
				messagePartCount = 1;
				messagePartLength = filteredMessage.Length;
			}
				
			for(i = 0; i < messagePartCount; i++)
			{
				smppDeliver = new SmppDeliverRecord();

				smppDeliver.isReceipt = isReceipt;
				smppDeliver.usePayloadTlv = usePayloadTlv;
				smppDeliver.statusReportRequest = statusReportRequest;
				
				newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
				smppDeliver.destinationAddressTon = newAddress.ton;
				smppDeliver.destinationAddressNpi = newAddress.npi;
				smppDeliver.destinationAddress = newAddress.address;
				
				newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
				smppDeliver.sourceAddressTon = newAddress.ton;
				smppDeliver.sourceAddressNpi = newAddress.npi;
				smppDeliver.sourceAddress = newAddress.address;
				
				smppDeliver.flash = flash;
				
				if(smppDeliver.flash && this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet)
				{
					smppDeliver.dataCoding = 0xF0;
				} else
				{
					smppDeliver.dataCoding = (byte) this.defaultTextCodingSendDcs;
				}
				
				if(messageReference < 255)
				{
					messageReference++;
				} else
				{
					messageReference = 0;
				}
				smppDeliver.messageReference = messageReference;
				
				messagePart = filteredMessage.Substring(i * messagePartLength);
				
				if(messagePart.Length > messagePartLength)
				{
					messagePart = messagePart.Substring(0, messagePartLength);
				}
				
				// The same packing choice as the submit version. Packing uses the overload without
				// a mapping, so only the GSM table decides the codes.
				if(this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPacked || 
					(messagePartCount > 1 && this.defaultTextCodingSend == DataCoding.GSMDefaultAlphabet7BitsPackedIfUDH))
				{
					smppDeliver.concatMessagePart = (byte) (i + 1);
					smppDeliver.concatTotalMessageParts = (byte) messagePartCount;
					smppDeliver.concatMessageReference = concatReference;
					
					if(messagePartCount > 1)
					{
						smppDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, (byte) smppDeliver.concatMessagePart, (byte) smppDeliver.concatTotalMessageParts, this.use16BitConcatenationId);
						
						// The header is again cut off after packing, because GetDeliverSmPacket
						// puts dataHeader back in front.
						singleDataHeader = Encode7BitsPackedData(smppDeliver.dataHeader, messagePart);
						smppDeliver.shortMessage = new byte[singleDataHeader.Length - smppDeliver.dataHeader.Length];
						Array.Copy(singleDataHeader, smppDeliver.dataHeader.Length, smppDeliver.shortMessage, 0, smppDeliver.shortMessage.Length);
					} else
					{
						smppDeliver.shortMessage = Encode7BitsPackedData(smppDeliver.dataHeader, messagePart);
					}
				} else
				{
					smppDeliver.shortMessage = new byte[messagePart.Length];
					
					for(j = 0; j < messagePart.Length; j++)
					{
						if(this.defaultTextCodingSend == DataCoding.Iso88591)
						{
							if(messagePart[j] == '?')
							{
								smppDeliver.shortMessage[j] = (byte) '?';
							} else if(iso88591CharSet.IndexOf(messagePart[j]) >= 0)
							{
								smppDeliver.shortMessage[j] = Convert.ToByte(iso88591CharSet.IndexOf(messagePart[j]));
							} else
							{
								smppDeliver.shortMessage[j] = (byte) '?';
							}
						} else if(this.defaultTextCodingSend == DataCoding.Iso885915)
						{
							if(messagePart[j] == '?')
							{
								smppDeliver.shortMessage[j] = (byte) '?';
							} else if(iso885915CharSet.IndexOf(messagePart[j]) >= 0)
							{
								smppDeliver.shortMessage[j] = Convert.ToByte(iso885915CharSet.IndexOf(messagePart[j]));
							} else
							{
								smppDeliver.shortMessage[j] = (byte) '?';
							}
						} else if(gsmDefaultCharSet.IndexOf(messagePart[j]) >= 0)
						{
							smppDeliver.shortMessage[j] = Convert.ToByte(gsmDefaultCharSet.IndexOf(messagePart[j]));
						} else
						{
							smppDeliver.shortMessage[j] = (byte) '?';
						}
					}
					smppDeliver.concatMessagePart = (byte) (i + 1);
					smppDeliver.concatTotalMessageParts = (byte) messagePartCount;
					smppDeliver.concatMessageReference = concatReference;
					
					if(messagePartCount > 1)
					{
						smppDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, (byte) smppDeliver.concatMessagePart, (byte) smppDeliver.concatTotalMessageParts, this.use16BitConcatenationId);
					}
				}

				// Each deliver part gets its own sequence number, to match deliver_sm_resp.
				smppDeliver.sequenceNumber = GetSequenceNumber();

				smppDeliver.tlvList = tlvList;
				
				smppPdu = new Pdu();
				smppPdu.sequenceNumber = smppDeliver.sequenceNumber;
				if(useDataSm)
				{
					smppPdu.packet = GetDataSmPacket(smppDeliver);	
				} else
				{
					smppPdu.packet = GetDeliverSmPacket(smppDeliver);	
				}
				pduList.Add(smppPdu);
			}
			
			return pduList;
		}

		/// <summary>
		/// The UCS-2 deliver_sm counterpart of EncodeUnicodeSmsSubmitPduList, using the same 70, 67
		/// and 66 character part sizes.
		/// </summary>
		public System.Collections.ArrayList EncodeUnicodeDeliverSmList(ref string message, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, ref int concatReference, int maxMessageParts, bool statusReportRequest, bool flash, bool usePayloadTlv, bool useDataSm, TLVList tlvList)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmppDeliverRecord smppDeliver;
			int messagePartCount;
			int messagePartLength;
			string messagePart = "";
			SmppAddress newAddress;
			int i;
			int maximumCharactersPerPart = (this.use16BitConcatenationId) ? 70 - 4: 70 - 3;
			
			message = message.Replace("\r\n", "\n");
			
			if(message.Length <= 70)
			{
				messagePartCount = 1;
			} else
			{
				messagePartCount = message.Length / maximumCharactersPerPart;
				if(message.Length % maximumCharactersPerPart > 0)
				{
					messagePartCount++;
				}
				
				if(maxMessageParts < messagePartCount)
				{
					messagePartCount = maxMessageParts;
				}
			}
			
			messagePartLength = (messagePartCount == 1) ? 70 : maximumCharactersPerPart;
			
			if(messagePartCount > 1)
			{
				concatReference = GetNextMultipartConcatenationId(concatReference, this.minimumConcatenationId, this.maximumConcatenationId);
			}
			
			if(usePayloadTlv)
			{
				messagePartCount = 1;
				messagePartLength = message.Length;
			}
			
			for(i = 0; i < messagePartCount; i++)
			{
				smppDeliver = new SmppDeliverRecord();

				smppDeliver.usePayloadTlv = usePayloadTlv;
				smppDeliver.statusReportRequest = statusReportRequest;

				newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
				smppDeliver.destinationAddressTon = newAddress.ton;
				smppDeliver.destinationAddressNpi = newAddress.npi;
				smppDeliver.destinationAddress = newAddress.address;
				
				newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
				smppDeliver.sourceAddressTon = newAddress.ton;
				smppDeliver.sourceAddressNpi = newAddress.npi;
				smppDeliver.sourceAddress = newAddress.address;
				
				// The DCS is always 0x08 here.
				smppDeliver.dataCoding = 0x08;
				
				if(messageReference < 255)
				{
					messageReference++;
				} else
				{
					messageReference = 0;
				}
				smppDeliver.messageReference = messageReference;
				
				messagePart = message.Substring(i * messagePartLength);
				if(messagePart.Length > messagePartLength)
				{
					messagePart = messagePart.Substring(0, messagePartLength);
				}
				
				smppDeliver.shortMessage = System.Text.Encoding.BigEndianUnicode.GetBytes(messagePart);
				smppDeliver.concatMessagePart = (byte) (i + 1);
				smppDeliver.concatTotalMessageParts = (byte) messagePartCount;
				smppDeliver.concatMessageReference = concatReference;
				
				if(messagePartCount > 1)
				{
					smppDeliver.dataHeader = this.GetMultiPartUserDataHeader(concatReference, (byte) smppDeliver.concatMessagePart, (byte) smppDeliver.concatTotalMessageParts, this.use16BitConcatenationId);
				}
				
				smppDeliver.flash = flash;

				smppDeliver.sequenceNumber = GetSequenceNumber();

				smppDeliver.tlvList = tlvList;
				
				smppPdu = new Pdu();
				smppPdu.sequenceNumber = smppDeliver.sequenceNumber;
				if(useDataSm)
				{
					smppPdu.packet = GetDataSmPacket(smppDeliver);	
				} else
				{
					smppPdu.packet = GetDeliverSmPacket(smppDeliver);	
				}
				pduList.Add(smppPdu);
			}
			
			return pduList;
		}

		/// <summary>
		/// The deliver_sm counterpart of EncodeDataSmsSubmitPdu. Here a given DCS is written
		/// directly into the record's dataCoding, since the deliver builders have no manual
		/// override, and the usePayloadTlv choice is kept.
		/// </summary>
		public System.Collections.ArrayList EncodeDataDeliverSmPdu(string data, string dataHeader, string dataCoding, string userDataLength, string protocolIdentifier, string destinationAddress, string sourceAddress, AddressType defaultAddressType, ref byte messageReference, bool statusReportRequest, bool smppMode, bool usePayloadTlv, bool useDataSm, TLVList tlvList)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;
			SmppDeliverRecord smppDeliver;
			int i;
			string message = "";
			byte[] userDataHeaderBytes = null;
			int headerSeptet = 0;
			string extendedCharacterSet = gsmEscapeCharSet.Replace(" ", "");
			
			if(!IsValidHexEncodedString(data))
			{
				throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data field.", data));
			}

			if(!IsValidHexEncodedString(dataHeader))
			{
				throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data Header.", dataHeader));
			}

			smppDeliver = new SmppDeliverRecord();

			smppDeliver.usePayloadTlv = usePayloadTlv;
			smppDeliver.statusReportRequest = statusReportRequest;

			SmppAddress newAddress = ParseDestinationAddress(destinationAddress, defaultAddressType);
			smppDeliver.destinationAddressTon = newAddress.ton;
			smppDeliver.destinationAddressNpi = newAddress.npi;
			smppDeliver.destinationAddress = newAddress.address;
			
			newAddress = ParseSourceAddress(sourceAddress, defaultAddressType);
			smppDeliver.sourceAddressTon = newAddress.ton;
			smppDeliver.sourceAddressNpi = newAddress.npi;
			smppDeliver.sourceAddress = newAddress.address;
			
			// The DCS is checked for valid hex first and for length second, so "ZZ" fails as not
			// hex and "0" fails the hex test for odd length.
			if(dataCoding != null && dataCoding != "")
			{
				if(!IsValidHexEncodedString(dataCoding))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
				}
				if(dataCoding.Length != 2)
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Data Coding Scheme.", dataCoding));
				}

				// The same smppMode re-encoding as the submit version, with the same septet count
				// for the user data length.
				if(smppMode && data != null && dataCoding == "00")
				{
					int messageParts = data.Length / 2;
					
					for(i = 0; i < messageParts; i++)
					{
						char tempChar = Convert.ToChar(Convert.ToByte(data.Substring(i * 2, 2), 16));
						if(tempChar == Convert.ToChar(128)) tempChar = '€';
						if(extendedCharacterSet.IndexOf(tempChar) != -1)
						{
							message += "\u001B" + gsmDefaultCharSet[gsmEscapeCharSet.IndexOf(tempChar)];
						} else
						{
							message += tempChar;
						}
					}

					if(dataHeader != null && dataHeader != "")
					{
						messageParts = dataHeader.Length / 2;
						userDataHeaderBytes = new byte[messageParts];
						for(i = 0; i < messageParts; i++)
						{
							userDataHeaderBytes[i] = Convert.ToByte(dataHeader.Substring(i * 2, 2), 16);
						}

						headerSeptet = (8 * userDataHeaderBytes.Length) / 7;
						if((8 * userDataHeaderBytes.Length) % 7 > 0)
						{
							headerSeptet++;
						}
					}
						
					data = EncodeByteArrayToHexString(EncodePduUserData(userDataHeaderBytes, message, DataCoding.GSMDefaultAlphabet));
					if(dataHeader != null)
					{
						data = data.Substring(dataHeader.Length);
					}
					userDataLength = EncodeByteToHexString((byte) (message.Length + headerSeptet));
				}
			}

			// The user data length is validated here, but the deliver record has no field for it.
			if(userDataLength != null && userDataLength != "")
			{
				if(!IsValidHexEncodedString(userDataLength))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
				}
				if(userDataLength.Length != 2)
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU User Data Length.", userDataLength));
				}
			}

			if(protocolIdentifier != null && protocolIdentifier != "")
			{
				if(!IsValidHexEncodedString(protocolIdentifier))
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
				}
				if(protocolIdentifier.Length != 2)
				{
					throw new Exception(string.Format("\"{0}\" is not a valid binary SMS PDU Protocol Identifier.", protocolIdentifier));
				}
				
				smppDeliver.protocolId = Convert.ToByte(protocolIdentifier.Substring(0, 2), 16);
			}
			
			// Without a DCS the configured binary coding is used; a given DCS replaces it.
			smppDeliver.dataCoding = (byte) this.defaultBinaryCoding;
			if(dataCoding != null && dataCoding != "")
			{
				smppDeliver.dataCoding = Convert.ToByte(dataCoding, 16);
			}

			if(messageReference < 255)
			{
				messageReference++;
			} else
			{
				messageReference = 0;
			}
			
			smppDeliver.messageReference = messageReference;
			
			if(dataHeader != "")
			{
				i = dataHeader.Length / 2;
				smppDeliver.dataHeader = new byte[i];
				for(i = 0; i < smppDeliver.dataHeader.Length; i++)
				{
					smppDeliver.dataHeader[i] = Convert.ToByte(dataHeader.Substring(i * 2, 2), 16);
				}
			}
			
			if(data != "")
			{
				i = data.Length / 2;
				smppDeliver.shortMessage = new byte[i];
				for(i = 0; i < smppDeliver.shortMessage.Length; i++)
				{
					smppDeliver.shortMessage[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
				}
			}

			smppDeliver.sequenceNumber = GetSequenceNumber();

			smppDeliver.tlvList = tlvList;
			
			smppPdu = new Pdu();
			smppPdu.sequenceNumber = smppDeliver.sequenceNumber;
			if(useDataSm)
			{
				smppPdu.packet = GetDataSmPacket(smppDeliver);	
			} else
			{
				smppPdu.packet = GetDeliverSmPacket(smppDeliver);	
			}
			pduList.Add(smppPdu);
			
			return pduList;
		}
		
		/// <summary>
		/// The deliver counterpart of EncodeSmppPacketSmsSubmitPdu: it replaces the sequence number
		/// in a complete hex PDU.
		/// </summary>
		public System.Collections.ArrayList EncodeSmppPacketDeliverSmPdu(string packet)
		{
			ArrayList pduList = new ArrayList();
			Pdu smppPdu;

			long newSequenceNumber = GetSequenceNumber();
			string sequencedPacket = InsertPacketSequence(packet, newSequenceNumber);
			
			smppPdu = new Pdu();
			smppPdu.sequenceNumber = newSequenceNumber;
			smppPdu.pduListString = sequencedPacket;
			smppPdu.packet = EncodeHexStringToByteArray(sequencedPacket);	
			pduList.Add(smppPdu);
			return pduList;
		}
		
		#region Private methods
		/// <summary>
		/// "+12345" gives TON 1, NPI 1 and "12345". "%ton%npi%addr" uses the given values. Anything
		/// else is sent as it is, with the default TON and NPI 1. The address must not be null.
		/// </summary>
		private SmppAddress ParseDestinationAddress(string destinationAddress, AddressType defaultAddressType)
		{
			SmppAddress sendAddress = new SmppAddress();
			
			// The '+' is removed because TON 1 already marks the number as international.
			if(destinationAddress.StartsWith("+"))
			{
				sendAddress.ton = 0x01;
				sendAddress.npi = 0x01;
				sendAddress.address = destinationAddress.Substring(1);
			} else if(ParseTonNpiAddress(destinationAddress) != null)
			{
				// The parse is done twice, once to test and once to use; both calls give the same
				// result.
				sendAddress = ParseTonNpiAddress(destinationAddress);
			} else
			{
				sendAddress.ton = (byte) defaultAddressType;
				sendAddress.npi = 0x01;
				sendAddress.address = destinationAddress;
			}
			
			return sendAddress;
		}
		
		/// <summary>
		/// Chooses TON and NPI for a source address. Empty gives 0/0. A "%ton%npi%" prefix sets
		/// them directly. '+' followed by digits gives 1/1. Non-numeric gives alphanumeric 5/0.
		/// Digits up to maxShortCodeLength give 3/0. Longer digit strings get the default type with
		/// NPI 1. For example, "Shop" gives TON 5, "12345" with a limit of 5 gives TON 3, and
		/// "+abc" is treated as alphanumeric.
		/// </summary>
		private SmppAddress ParseSourceAddress(string sourceAddress, AddressType defaultAddressType)
		{
			SmppAddress sendAddress = new SmppAddress();
			// The pattern also matches the empty string, so "+" alone counts as international with
			// an empty address.
			Regex numericOnlyRegex = new Regex("^([0-9]*)$");
			
			if(sourceAddress.Length == 0)
			{
				sendAddress.ton = 0x00;
				sendAddress.npi = 0x00;
			} else if(ParseTonNpiAddress(sourceAddress) != null)
			{
				sendAddress = ParseTonNpiAddress(sourceAddress);
			} else if(sourceAddress.StartsWith("+") && numericOnlyRegex.IsMatch(sourceAddress.Substring(1)))
			{
				// The '+' is removed, as for destination addresses.
				sendAddress.ton = 0x01;
				sendAddress.npi = 0x01;
				sendAddress.address = sourceAddress.Substring(1);
			} else if(!numericOnlyRegex.IsMatch(sourceAddress))
			{
				// An alphanumeric sender is cut to 11 characters after characters outside the GSM
				// table become '?'.
				sendAddress.ton = 0x05;
				sendAddress.npi = 0x00;
				
				// Spaces and ESC characters are trimmed from both ends, before and after the cut,
				// so the stored name never starts or ends with them.
				sendAddress.address = FilterNonGsmDefaultAlphabetCharacters(sourceAddress.Trim().Trim(new char[]{(char) 27}));

				if(sendAddress.address.Length > 11)
				{
					sendAddress.address = sendAddress.address.Substring(0, 11).Trim().Trim(new char[]{(char) 27});
				}
			} else if(sourceAddress.Length <= maxShortCodeLength)
			{
				// Short numeric senders are sent as TON 3 with NPI 0.
				sendAddress.ton = 0x03;
				sendAddress.npi = 0x00;
				sendAddress.address = sourceAddress;
			} else
			{
				// Numeric senders longer than the short-code limit take the caller's default type.
				sendAddress.ton = (byte) defaultAddressType;
				sendAddress.npi = 0x01;
				sendAddress.address = sourceAddress;
			}
			
			return sendAddress;
		}

		/// <summary>
		/// Reads "%ton%npi%address". For example, "%5%0%Info" gives TON 5, NPI 0 and "Info". A code
		/// that is not listed maps to 0. Returns null when the text does not start with '%' or has
		/// fewer than four '%'-separated fields.
		/// </summary>
		private SmppAddress ParseTonNpiAddress(string address)
		{
			SmppAddress newAddress = null;
			AddressType addressType = AddressType.Unknown;
			AddressPlan addressPlan = AddressPlan.Unknown;
			string theAddress = address;
			
			// Split leaves an empty first field before the leading '%', which the check below
			// requires.
			if(address.StartsWith("%"))
			{
				string[] addressFields = address.Split(new char[] {'%'});
				
				// The address part may itself contain '%', because only the first two fields are
				// interpreted.
				if(addressFields.Length >= 4 && addressFields[0] == "")
				{
	
					// Address Type
					if(addressFields[1] == "0")
					{
						addressType = AddressType.Unknown;
					}
					if(addressFields[1] == "1")
					{
						addressType = AddressType.International;
					}
					if(addressFields[1] == "2")
					{
						addressType = AddressType.National;
					}
					if(addressFields[1] == "3")
					{
						addressType = AddressType.NetworkSpecific;
					}
					if(addressFields[1] == "4")
					{
						addressType = AddressType.SubscriberNumber;
					}
					if(addressFields[1] == "5")
					{
						addressType = AddressType.Alphanumeric;
					}
					if(addressFields[1] == "6")
					{
						addressType = AddressType.Abbreviated;
					}
					
					
					// Address plan
					if(addressFields[2] == "0")
					{
						addressPlan = AddressPlan.Unknown;
					}
					if(addressFields[2] == "1")
					{
						addressPlan = AddressPlan.Telephone;
					}
					if(addressFields[2] == "3")
					{
						addressPlan = AddressPlan.Data;
					}
					if(addressFields[2] == "4")
					{
						addressPlan = AddressPlan.Telex;
					}
					if(addressFields[2] == "6")
					{
						addressPlan = AddressPlan.LandMobile;
					}
					if(addressFields[2] == "9")
					{
						addressPlan = AddressPlan.Private;
					}
					if(addressFields[2] == "10")
					{
						addressPlan = AddressPlan.Ermes;
					}
					if(addressFields[2] == "14")
					{
						addressPlan = AddressPlan.Internet;
					}
					if(addressFields[2] == "18")
					{
						addressPlan = AddressPlan.WapClientId;
					}
						
					// Skips the three '%' characters and both codes: in "%5%0%Info", 1 + 1 + 3 = 5
					// gives "Info".
					theAddress = address.Substring(addressFields[1].Length + addressFields[2].Length + 3);
					
					newAddress = new SmppAddress();
					newAddress.ton = (byte) addressType;
					newAddress.npi = (byte) addressPlan;
					newAddress.address = theAddress;
				}
			}
			
			return newAddress;
		}

		/// <summary>
		/// Converts seconds to the relative form "YYMMDDhhmmss000R". 3600 gives "000000010000000R",
		/// and 90061 (1 day, 1 hour, 1 minute, 1 second) gives "000001010101000R". Longer spans use
		/// 30-day months, and each field is capped at 99. Any exception gives "".
		/// </summary>
		private string EncodeSmppValidityPeriod(long validityPeriod)
		{
			string returnValue = "";

			try
			{
				// The seconds value is cast to int before the TimeSpan is built.
				TimeSpan validityTimeSpan = new TimeSpan(0, 0, (int) validityPeriod);
				
				int years = 0;
				int months = 0;
				int days = 0;
				int hours = 0;
				int minutes = 0;
				int seconds = 0;
				
				// Up to 99 days fit in the two-digit day field directly.
				if(validityTimeSpan.TotalDays > 99)
				{
					months = (int) (validityTimeSpan.TotalDays - 99) / 30;
					validityTimeSpan = validityTimeSpan.Subtract(new TimeSpan(months * 30, 0, 0, 0));
				}
				
				if(months > 99)
				{
					years = months / 12;
				}
				// Days, hours, minutes and seconds come from the TimeSpan after the whole months
				// have been removed.
				days = validityTimeSpan.Days;
				hours = validityTimeSpan.Hours;
				minutes = validityTimeSpan.Minutes;
				seconds = validityTimeSpan.Seconds;
				
				if(years > 99) years = 99;
				if(months > 99) months = 99;
				if(days > 99) days = 99;
				if(hours > 99) hours = 99;
				if(minutes > 99) minutes = 99;
				if(seconds > 99) seconds = 99;
				
				// The tenths digit and the two-digit offset are "000", and 'R' marks the relative
				// form.
				returnValue = years.ToString("D2") + months.ToString("D2") + days.ToString("D2") + hours.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + "000R";
			} catch
			{
			}
			return returnValue;
		}

		/// <summary>
		/// Builds the concatenation UDH. The 8-bit form is 05 00 03 ref total part. The 16-bit form
		/// is 06 08 04 refHigh refLow total part. The decoder reads the same order when it fills
		/// concatMessageReference, concatTotalMessageParts and concatMessagePart.
		/// </summary>
		private byte[] GetMultiPartUserDataHeader(int concatenatedMessageReference, byte messagePart, byte maxMessageParts, bool use16BitConcatenationId)
		{
			byte[] dataHeader;
			
			// With 16-bit ids, reference 300 becomes 01 2C.
			if(use16BitConcatenationId)
			{
				dataHeader = new byte[7];
				dataHeader[0] = 0x06;
				dataHeader[1] = 0x08;
				dataHeader[2] = 0x04;
				dataHeader[3] = (byte) (concatenatedMessageReference / 256 & 0xFF);
				dataHeader[4] = (byte) (concatenatedMessageReference & 0xFF);
				dataHeader[5] = maxMessageParts;
				dataHeader[6] = messagePart;
			} else
			{
				// With 8-bit ids only the low byte of the reference is kept: 300 would become
				// 0x2C.
				dataHeader = new byte[6];
				dataHeader[0] = 0x05;
				dataHeader[1] = 0x00;
				dataHeader[2] = 0x03;
				dataHeader[3] = (byte) (concatenatedMessageReference & 0xFF);
				dataHeader[4] = maxMessageParts;
				dataHeader[5] = messagePart;
			}
			
			return dataHeader;
		}
		
		/// <summary>
		/// Increments the reference and wraps to the minimum past the maximum. A value below the
		/// minimum jumps up to it. With range 0 to 255, 254 gives 255 and 255 gives 0.
		/// </summary>
		private int GetNextMultipartConcatenationId(int lastConcatenationId, int minimumConcatenationId, int maximumConcatenationId)
		{
			int newConcatenationId = lastConcatenationId;
			
			newConcatenationId++;
			
			// This raises a saved reference that lies below a narrowed range into the range.
			if(newConcatenationId < minimumConcatenationId)
			{
				newConcatenationId = minimumConcatenationId;
			}
			
			// Wrapping goes to the minimum, not to 0, so references stay inside the configured
			// range.
			if(newConcatenationId > maximumConcatenationId)
			{
				newConcatenationId = minimumConcatenationId;
			}
			
			return newConcatenationId;
		}

		/// <summary>
		/// Returns unpacked user data: each character as its GSM table index, or UCS-2 big-endian
		/// for Unicode2, with the header in front when one is given. Any other coding gives an
		/// empty array.
		/// </summary>
		private static byte[] EncodePduUserData(byte[] userDataHeader, string message, DataCoding dataCoding)
		{
			byte[] userData = new byte[0];
			byte[] userDataText = new byte[0];

			// Characters not in the table, including escape-expanded ones whose pair characters
			// are in the table, become '?' only when missing; ESC itself is in the table.
			if(dataCoding == DataCoding.GSMDefaultAlphabet)
			{
				userDataText = new byte[message.Length];
				for(int i = 0; i < message.Length; i++)
				{
					if(gsmDefaultCharSet.IndexOf(message[i]) >= 0)
					{
						userDataText[i] = Convert.ToByte(gsmDefaultCharSet.IndexOf(message[i]));
					} else
					{
						userDataText[i] = (byte) '?';
					}
				}
				
				if(userDataHeader != null)
				{
					userData = new byte[userDataHeader.Length + userDataText.Length];
					userDataHeader.CopyTo(userData, 0);
					userDataText.CopyTo(userData, userDataHeader.Length);
				} else
				{
					userData = userDataText;
				}
			} else if(dataCoding == DataCoding.Unicode2)
			{
				// For UCS-2 the header bytes are simply placed in front, because no septet
				// alignment is needed.
				if(userDataHeader != null)
				{
					byte[] unicodeTextBytes = System.Text.Encoding.BigEndianUnicode.GetBytes(message);
					userData = new byte[userDataHeader.Length + unicodeTextBytes.Length];
					userDataHeader.CopyTo(userData, 0);
					unicodeTextBytes.CopyTo(userData, userDataHeader.Length);
				} else
				{
					userData = System.Text.Encoding.BigEndianUnicode.GetBytes(message);
				}
			}
			
			return userData;
		}
		
		/// <summary>
		/// Packs without a character mapping; this is used by the deliver encoders.
		/// </summary>
		private static byte[] Encode7BitsPackedData(byte[] userDataHeader, string message)
		{
			return Encode7BitsPackedData(userDataHeader, message, null);
		}
		
		/// <summary>
		/// Packs 7-bit codes eight to seven bytes. When there is a header, '@' characters (code 0)
		/// are first put in front to fill the septets the header covers, and after packing the
		/// header bytes overwrite the start. With a 6-byte header, the seven filler septets take 49
		/// bits, so one zero fill bit follows the 48 header bits and the text starts on a septet
		/// boundary.
		/// </summary>
		private static byte[] Encode7BitsPackedData(byte[] userDataHeader, string message, Dictionary<int, int> characterSetSendMapping)
		{
			byte[] packedUserData = new byte[0];
			byte[] unpackedUserData = new byte[0];
			
			// Header septets round up: 6 bytes give 7 and 7 bytes give 8.
			if(userDataHeader != null)
			{
				int headerSeptet = (8 * userDataHeader.Length) / 7;
				if((8 * userDataHeader.Length) % 7 > 0)
				{
					headerSeptet++;
				}
				// The filler code 0 packs to zero bits, so the header written over it is not
				// disturbed.
				message = new string('@', headerSeptet) + message;
			}
			
			if(message != null)
			{
				unpackedUserData = new byte[message.Length];
				
				// Prepare already unpacked data
				for(int i = 0; i < message.Length; i++)
				{
					if(characterSetSendMapping != null && characterSetSendMapping.ContainsKey(message[i]))
					{
						if(characterSetSendMapping[message[i]] <= 255)
						{
							unpackedUserData[i] = (byte) characterSetSendMapping[message[i]];
						} else
						{
							unpackedUserData[i] = (byte) '?';
						}
					} else if(gsmDefaultCharSet.IndexOf(message[i]) >= 0)
					{
						unpackedUserData[i] = Convert.ToByte(gsmDefaultCharSet.IndexOf(message[i]));
					} else
					{
						unpackedUserData[i] = (byte) '?';
					}
				}
				
				// n septets need (n / 8) * 7 + n % 8 bytes, since 1 to 7 leftover septets take 1
				// to 7 bytes. For example, 10 septets give 9 bytes and 160 give 140.
				packedUserData = new byte[((int) (unpackedUserData.Length/8) * 7) + (unpackedUserData.Length%8)];
				
				// Pack the data
				int packedUserDataSeptet = 0;
				// Each pass packs eight septets into seven bytes; the checks below stop at the end
				// of a short final group.
				for(int i = 0; i < unpackedUserData.Length; i = i + 8)
				{
					// Septet k of the group supplies its low bits to byte k and its high bits to
					// byte k-1. For example, the second septet's lowest bit becomes bit 7 of the
					// first byte.
					packedUserData[packedUserDataSeptet] = Convert.ToByte((unpackedUserData[i] & 127));
					if(i + 1 < unpackedUserData.Length)
					{
						// Shifting left by 7 and masking with 128 keeps only that one bit.
						packedUserData[packedUserDataSeptet] |= Convert.ToByte((unpackedUserData[i + 1] << 7) & 128);
						packedUserData[packedUserDataSeptet + 1] = Convert.ToByte((unpackedUserData[i + 1] & 126) >> 1);
					}
					if(i + 2 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 1] |= Convert.ToByte((unpackedUserData[i + 2] << 6) & 192);
						packedUserData[packedUserDataSeptet + 2] = Convert.ToByte((unpackedUserData[i + 2] & 124) >> 2);
					}
					if(i + 3 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 2] |= Convert.ToByte((unpackedUserData[i + 3] << 5) & 224);
						packedUserData[packedUserDataSeptet + 3] = Convert.ToByte((unpackedUserData[i + 3] & 120) >> 3);
					}
					if(i + 4 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 3] |= Convert.ToByte((unpackedUserData[i + 4] << 4) & 240);
						packedUserData[packedUserDataSeptet + 4] = Convert.ToByte((unpackedUserData[i + 4] & 112) >> 4);
					}
					if(i + 5 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 4] |= Convert.ToByte((unpackedUserData[i + 5] << 3) & 248);
						packedUserData[packedUserDataSeptet + 5] = Convert.ToByte((unpackedUserData[i + 5] & 96) >> 5);
					}
					if(i + 6 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 5] |= Convert.ToByte((unpackedUserData[i + 6] << 2) & 252);
						packedUserData[packedUserDataSeptet + 6] = Convert.ToByte((unpackedUserData[i + 6] & 64) >> 6);
					}
					if(i + 7 < unpackedUserData.Length)
					{
						packedUserData[packedUserDataSeptet + 6] |= Convert.ToByte((unpackedUserData[i + 7] << 1) & 254);
					}
					
					// The output index moves by seven bytes for every eight input septets.
					packedUserDataSeptet += 7;
				}
				
			}
			
			// The header overwrites the zero bits that the filler septets produced.
			if(userDataHeader != null)
			{
				userDataHeader.CopyTo(packedUserData, 0);
			}
			return packedUserData;
		}
		
		// Returns decoded message
		private static string Decode7BitsPackedData(byte[] data, int messageLength, byte[] userDataHeader, Dictionary<int, int> characterSetReceiveMapping)
		{
			// Unpacks 7-bit data, skips the septets covered by the header, and maps each code
			// through the receive mapping and the GSM tables. UDH elements 0x25 and 0x24 select
			// the main and extension tables. messageLength is given in bytes and is converted to
			// septets.
			byte[] unpackedData;
			int j = 0; 
			int i = 0;
			bool extendedCharacter = false;
			string returnData = "";
			Dictionary<byte, char> singleCharacterSet = SmsCharacterSetTables.DefaultCharacterSet;
			Dictionary<byte, char> extensionCharacterSet = SmsCharacterSetTables.DefaultExtensionSet;
			
			// Table selection works as in DecodeMessage: an element counts only when it is one
			// byte long.
			if(userDataHeader != null)
			{
				byte[] udhTlv;
				udhTlv = GetUdhTlvValue(userDataHeader, 0x25);
				if(udhTlv != null && udhTlv.Length == 1)
				{
					singleCharacterSet = SmsCharacterSetTables.GetCharacterSet(udhTlv[0]);
				}
				
				udhTlv = GetUdhTlvValue(userDataHeader, 0x24);
				if(udhTlv != null && udhTlv.Length == 1)
				{
					extensionCharacterSet = SmsCharacterSetTables.GetExtensionSet(udhTlv[0]);
				}
			}

			// Prepare string
			messageLength = (messageLength * 8)/7;
			
			// messageLength has just been converted from bytes to septets: 140 bytes give 160. It
			// now sizes the unpacked array, and decoding stops at that count even if more data
			// follows.
			unpackedData = new byte[messageLength];

			// Unpack the data
			for(j = 0; j < data.Length; j = j + 7)
			{
				// Each pass rebuilds eight septets from seven bytes, taking the high bits carried
				// in the previous byte and the low bits of the next one.
				if(i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte((data[j] & 127));
				}
				if(j + 1 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j] & 128) >> 7) | ((data[j + 1] & 63) << 1));
				}
				if(j + 2 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j + 1] & 192) >> 6) | ((data[j + 2] & 31) << 2));
				}
				if(j + 3 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j + 2] & 224) >> 5) | ((data[j + 3] & 15) << 3));
				}
				if(j + 4 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j + 3] & 240) >> 4) | ((data[j + 4] & 7) << 4));
				}
				if(j + 5 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j + 4] & 248) >> 3) | ((data[j + 5] & 3) << 5));
				}
				if(j + 6 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte(((data[j + 5] & 252) >> 2) | ((data[j + 6] & 1) << 6));
				}
				// The eighth septet is the top seven bits of the seventh byte of the group, so it
				// needs the same bound check as the seventh septet.
				if(j + 6 < data.Length && i < messageLength)
				{
					unpackedData[i++] = Convert.ToByte((data[j + 6]  & 254) >> 1);
				}
			}

			int header7BitChars = 0;
			if(userDataHeader != null && userDataHeader.Length > 0)
			{
				header7BitChars = (userDataHeader.Length * 8) / 7;
				if((userDataHeader.Length * 8) % 7 > 0) header7BitChars++;
			}
			
			// Decode data and build the result string
			for(i = header7BitChars; i < messageLength; i++)
			{
				// The header's septets come first in the unpacked data, so decoding starts after
				// them. A 6-byte header skips 7.
				if(unpackedData[i] != 0x1B)
				{
					if(extendedCharacter)
					{
						if(extensionCharacterSet.ContainsKey(unpackedData[i]))
						{
							returnData += extensionCharacterSet[unpackedData[i]];
						} else
						{
							returnData += "?";
						}
						extendedCharacter = false;
					} else if(characterSetReceiveMapping != null && characterSetReceiveMapping.ContainsKey(unpackedData[i]))
					{
						// A code after ESC is looked up only in the extension table. Other codes
						// go to the receive mapping first, then to the main table.
						returnData += Convert.ToChar(characterSetReceiveMapping[unpackedData[i]]);
					} else if(singleCharacterSet.ContainsKey(unpackedData[i]))
					{
						returnData += singleCharacterSet[unpackedData[i]];
					} else
					{
						returnData += "?";
					}
				} else
				{
					extendedCharacter = true;
				}
			}
			
			return returnData;
		}
		
		/// <summary>
		/// Returns "sms.unicode" as soon as one character is found in neither GSM table, and
		/// "sms.text" otherwise. An empty message is text.
		/// </summary>
		public static string GetMessageType(string message)
		{
			int j;
			string encoding = "sms.text";
			// With the filler spaces removed, the extension set contributes only real characters.
			// A space still counts as text through the default table.
			string combinedCharSet = GsmDefaultCharSet + GsmEscapeCharSet.Replace(" ", "");
			// The loop stops at the first character that is not in either table.
			for(j = 0; encoding == "sms.text" && j < message.Length; j++)
			{
				if(combinedCharSet.IndexOf(message[j]) == -1)
				{
					encoding = "sms.unicode";
				}
			}
			
			return encoding;
		}
		
		/// <summary>
		/// Compares the raw length with 70 for Unicode and 160 for text, the single-part limits the
		/// encoders use.
		/// </summary>
		public static bool IsMultipartMessage(string message)
		{
			bool isMultipart = false;
			string encoding = GetMessageType(message);
			if(encoding == "sms.unicode")
			{
				if(message.Length > 70)
				{
					return true;
				}
			} else
			{
				if(message.Length > 160)
				{
					return true;
				}
			}
			
			return isMultipart;
		}
		
		/// <summary>
		/// Keeps characters that are in the GSM default table and replaces every other character
		/// with '?', one for one, so the length is unchanged.
		/// </summary>
		private string FilterNonGsmDefaultAlphabetCharacters(string message)
		{
			string filteredMessage = "";
			
			for(int i = 0; i < message.Length; i++)
			{
				if(gsmDefaultCharSet.IndexOf(message[i]) != -1)
				{
					filteredMessage += message[i];
				} else
				{
					filteredMessage += "?";
				}
			}
			
			return filteredMessage;
		}

		/// <summary>
		/// Searches a UDH for an information element and returns a copy of its data, or null.
		/// Element i has its id at udh[i] and its length at udh[i+1], and index 0, the UDH length,
		/// is skipped. For example, 05 00 03 2A 02 01 with tag 0 gives {2A, 02, 01}.
		/// </summary>
		private static byte[] GetUdhTlvValue(byte[] udh, byte tag)
		{
			byte[] returnValue = null;
			
			try
			{
				// The step moves past the id, the length byte and the data. A malformed length
				// throws, and the catch turns that into null.
				for(int i = 1; i < udh.Length; i += udh[i + 1] + 2)
				{
					if(udh[i] == tag)
					{
						returnValue = new byte[udh[i + 1]];
						Array.Copy(udh, i + 2, returnValue, 0, udh[i + 1]);
						break;
					}
				}
			} catch
			{
				returnValue = null;
			}
			return returnValue;
		}
		
		#endregion
		#endregion

		#region Hex Encoding
		/// <summary>
		/// Writes upper-case hex, two digits per byte, with no separators. An empty array gives "".
		/// </summary>
		public static string EncodeByteArrayToHexString(byte[] source)
		{
			StringBuilder hexString = new StringBuilder();
			
			foreach(byte theByte in source)
			{
				hexString.Append(theByte.ToString("X2"));
			}
			
			return hexString.ToString();
		}
		
		/// <summary>
		/// Accepts an even number of hex digits in either case. An empty string is valid.
		/// </summary>
		private static bool IsValidHexEncodedString(string hexString)
		{
			if(hexString.Length % 2 != 0)
			{
				return false;
			}
			
			const string acceptChar = "0123456789ABCDEFabcdef";
			
			foreach (char hexChar in hexString)
			{
				if(acceptChar.Contains(hexChar.ToString()) == false)
				{
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Reads two hex digits per byte; an odd last digit is dropped, so "0A1" gives {0x0A}. A
		/// non-hex pair throws a FormatException.
		/// </summary>
		public static byte[] EncodeHexStringToByteArray(string hexString)
		{
			byte[] responseBytes = new byte[0];
			int messageParts;
			
			// Integer division discards the odd digit.
			messageParts = hexString.Length / 2;
			
			responseBytes = new byte[messageParts];
			
			for(int i = 0; i < messageParts; i++)
			{
				responseBytes[i] = Convert.ToByte(Convert.ToByte(hexString.Substring(i * 2, 2), 16));
			}
			
			return responseBytes;
		}

		/// <summary>
		/// Always two upper-case digits, such as 0x0A becoming "0A".
		/// </summary>
		public static String EncodeByteToHexString(byte source)
		{
			return source.ToString("X2");
		}

		/// <summary>
		/// At least two digits; larger values take more, such as 300 becoming "12C".
		/// </summary>
		public static String EncodeIntToHexString(int source)
		{
			return source.ToString("X2");
		}
		#endregion

		#region Ascii Encoding
		/// <summary>
		/// Characters outside ASCII become '?' before being written as hex.
		/// </summary>
		public static string EncodeAsciiToHexString(string source)
		{
			return EncodeByteArrayToHexString(Encoding.ASCII.GetBytes(source));
		}

		/// <summary>
		/// Characters outside ASCII become '?'. The builders use this for the NUL-terminated TLV
		/// text they add.
		/// </summary>
		public static byte[] EncodeAsciiToByteArray(string source)
		{
			return Encoding.ASCII.GetBytes(source);
		}
		#endregion
	}
}
