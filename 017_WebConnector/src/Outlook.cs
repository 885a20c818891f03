/*
 * Answers a SOAP text-messaging service. HandleSoapRequest scans the request for an operation
 * element and for the xmsUser, xmsData and xmsBatch payloads, then calls the builder that matches
 * the operation. GetServiceInfo, GetUserInfo and GetDeliverXmsResponse each write an inner XML
 * document to a string. GetSoapEnvelope then places that string as escaped text in the operation's
 * Result element inside a soap:Envelope. The caller reads the finished SOAP text from
 * ResponseRecord.httpResponse.
 */
using System;
using System.Web;
using System.Collections;
using System.Xml;
using System.IO;

namespace WebConnector
{
	/// <summary>
	/// Summary description for Outlook.
	/// </summary>
	public class Outlook
	{
		/// <summary>
		/// Carries the operation name and parsed credentials during the scan; the builders return a
		/// fresh record in which, of the fields set here, only httpResponse is filled.
		/// </summary>
		public class ResponseRecord
		{
			public string httpResponse;
			public string action; // getserviceinfo, getuserinfo, deliverxms, sendxms, deliverxmsbatch
			public string actionXml;
			public UserInfo userInfo = new UserInfo();
			public ArrayList messageOutList;
		}

		public class UserInfo
		{
			public string userId = "";
			public string password = "";
		}

		public class MessageOut
		{
			public string from = "";
			public string to = "";
			public string message = "";
		}

		public Outlook()
		{
		}

		public ResponseRecord HandleSoapRequest(string soapRequest)
		{
			ResponseRecord response = new ResponseRecord();
			XmlTextReader xmlReader;
			string userInfoXml = "";
			string xmsDataXml = "";
			string xmsBatchXml = "";

			// Analyze soap request format
			xmlReader = new XmlTextReader(new StringReader(soapRequest));
			// Turning off the resolver stops the reader from fetching external DTDs or entities
			// named in the request.
			xmlReader.XmlResolver = null;
			// Every node is visited and element names are compared case-insensitively, so if
			// several operation elements appear, the last one read decides the action.
			while(xmlReader.Read()) 
			{
				// get the name of operation
				if(xmlReader.Name.ToLowerInvariant() == "getserviceinfo") response.action = "getserviceinfo";
				if(xmlReader.Name.ToLowerInvariant() == "getuserinfo") response.action = "getuserinfo";
				// The delivery actions are stored in mixed case, and the dispatch checks below
				// compare against these exact spellings.
				if(xmlReader.Name.ToLowerInvariant() == "deliverxms") response.action = "deliverXms";
				if(xmlReader.Name.ToLowerInvariant() == "deliverxmsbatch") response.action = "deliverXmsBatch";
				if(xmlReader.Name.ToLowerInvariant() == "sendxms") response.action = "sendXms";

				// get userinfo or data
				if(xmlReader.Name.ToLowerInvariant() == "xmsuser") userInfoXml = xmlReader.ReadString();
				if(xmlReader.Name.ToLowerInvariant() == "xmsdata") xmsDataXml = xmlReader.ReadString();
				if(xmlReader.Name.ToLowerInvariant() == "xmsbatch") xmsBatchXml = xmlReader.ReadString();

			}

			// handle service
			if(response.action == "getserviceinfo")
			{
				// The record returned here has a null action, so none of the later checks match
				// and at most one builder runs per request.
				response = GetServiceInfo();
			}
			
			if(response.action == "getuserinfo")
			{
				// analyze user info
				if(userInfoXml != "")
				{
					// The inner user XML is parsed for userId and password, again matching names
					// case-insensitively.
					xmlReader = new XmlTextReader(new StringReader(userInfoXml));
					xmlReader.XmlResolver = null;
					while(xmlReader.Read()) 
					{
						if(xmlReader.Name.ToLowerInvariant() == "userid") response.userInfo.userId = xmlReader.ReadString();
						if(xmlReader.Name.ToLowerInvariant() == "password") response.userInfo.password = xmlReader.ReadString();
					}
				}
				// If no xmsUser payload was found, userId is still "" and the reply reports an
				// invalid user.
				response = GetUserInfo(response.userInfo);
			}
			
			if(response.action == "deliverXms") response = DeliverXms(response.action, xmsDataXml);		
			if(response.action == "sendXms") response = DeliverXms(response.action, xmsDataXml);		
			if(response.action == "deliverXmsBatch") response = DeliverXms(response.action, xmsBatchXml);		

			return response;
		}

		/// <summary>
		/// Builds a fixed capability document for SMS sending, with at most 50 recipients per
		/// message, 20 messages per send, and 140 single-byte or 70 double-byte characters per
		/// message. The inner document declares utf-16 to match the UTF-16 StringWriter, while the
		/// envelope declares utf-8.
		/// </summary>
		public ResponseRecord GetServiceInfo()
		{
			ResponseRecord response = new ResponseRecord();
			StringWriter output = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(output);

			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteProcessingInstruction("xml","version='1.0' encoding='utf-16'");
			xmlWriter.WriteStartElement("serviceInfo");
			xmlWriter.WriteAttributeString("xmlns", "http://schemas.microsoft.com/office/Outlook/2006/OMS/serviceInfo"); 

			xmlWriter.WriteElementString("serviceProvider", "Weldador SMS Server");
			xmlWriter.WriteElementString("serviceUri", "https://" + "192.168.178.57:9710/oms");
			xmlWriter.WriteElementString("signUpPage", "");
			xmlWriter.WriteElementString("targetLocale", "2052");
			xmlWriter.WriteElementString("localName", "Weldador SMS Server");
			xmlWriter.WriteElementString("englishName", "Weldador SMS Server");
			xmlWriter.WriteElementString("authenticationType", "Other");

			xmlWriter.WriteStartElement("supportedService");
			xmlWriter.WriteStartElement("SMS_SENDER");
			xmlWriter.WriteAttributeString("maxRecipientsPerMessage", "50");
			xmlWriter.WriteAttributeString("maxMessagesPerSend", "20");
			xmlWriter.WriteAttributeString("maxSbcsPerMessage", "140");
			xmlWriter.WriteAttributeString("maxDbcsPerMessage", "70");
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			response.httpResponse = GetSoapEnvelope("GetServiceInfo", output.ToString());
			return response;
		}

		/// <summary>
		/// The reply depends only on userId: the exact string "admin" gets code Ok, and any other
		/// value gets invalidUser with severity failure.
		/// </summary>
		public ResponseRecord GetUserInfo(UserInfo userInfo)
		{
			ResponseRecord response = new ResponseRecord();
			StringWriter output = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(output);

			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteProcessingInstruction("xml","version='1.0' encoding='utf-16'");
			xmlWriter.WriteStartElement("userInfo");
			xmlWriter.WriteAttributeString("xmlns", "http://schemas.microsoft.com/office/Outlook/2006/OMS/userInfo"); 

			xmlWriter.WriteStartElement("error");
			if(userInfo.userId == "admin")
			{
				xmlWriter.WriteAttributeString("code", "Ok");
			} else {
				xmlWriter.WriteAttributeString("code", "invalidUser");
				xmlWriter.WriteAttributeString("severity", "failure");
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			response.httpResponse = GetSoapEnvelope("GetUserInfo", output.ToString());
			return response;
		}

		/// <summary>
		/// Only sendXms and deliverXms parse a non-empty xmsData; for deliverXmsBatch or empty data
		/// a new empty record is returned.
		/// </summary>
		public ResponseRecord DeliverXms(string methodName, string xmsData)
		{
			ResponseRecord response = new ResponseRecord();
			XmlTextReader xmlReader;

			if(xmsData != "")
			{
				if(methodName =="sendXms" || methodName == "deliverXms")
				{
					// analyze xms message
					xmlReader = new XmlTextReader(new StringReader(xmsData));
					xmlReader.XmlResolver = null;
					while(xmlReader.Read()) 
					{

					}
				}
			}

			return response;
		}

		/// <summary>
		/// Builds an xmsResponse with code Ok and severity neutral, wrapped as DeliverXmsResponse.
		/// </summary>
		public string GetDeliverXmsResponse(int error)
		{
			string response = "";
			StringWriter output = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(output);

			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteProcessingInstruction("xml","version='1.0' encoding='utf-16'");
			xmlWriter.WriteStartElement("xmsResponse");
			xmlWriter.WriteAttributeString("xmlns", "http://schemas.microsoft.com/office/Outlook/2006/OMS/deliverXms"); 

			xmlWriter.WriteStartElement("error");
			xmlWriter.WriteAttributeString("code", "Ok");
			xmlWriter.WriteAttributeString("severity", "neutral");
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			response = GetSoapEnvelope("DeliverXms", output.ToString());
			return response;
		}

		/// <summary>
		/// WriteElementString escapes the content, so the inner document travels as text, with
		/// '&lt;' written as '&amp;lt;'. For example, operation "GetUserInfo" gives soap:Body, then
		/// GetUserInfoResponse, then GetUserInfoResult.
		/// </summary>
		private string GetSoapEnvelope(string operation, string content)
		{
			string xmlString = "";
			StringWriter output = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(output);

			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteProcessingInstruction("xml","version='1.0' encoding='utf-8'");
			xmlWriter.WriteStartElement("soap:Envelope");
			xmlWriter.WriteAttributeString("xmlns:soap", "http://schemas.xmlsoap.org/soap/envelope/"); 
			xmlWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance"); 
			xmlWriter.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema"); 

			xmlWriter.WriteStartElement("soap:Body");
			xmlWriter.WriteStartElement(operation + "Response");
			xmlWriter.WriteAttributeString("xmlns", "http://schemas.microsoft.com/office/Outlook/2006/OMS"); 
			xmlWriter.WriteElementString(operation + "Result", content);

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			xmlString = output.ToString();
			return xmlString;
		}
	}
}
