/*
 * Holds the reply a request handler builds. Response starts as a plain-text 404 reply and carries
 * the status line parts, content type, extra headers, and a body as text or bytes. It also keeps
 * lists of outgoing message records, event log entries and trace log lines. The two helper methods
 * copy their arguments into a new record and append it to the matching list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using Weldador;
using static Weldador.PluginThread;
using static Weldador.ThreadBase;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Data.SQLite;


namespace WebConnector
{
    public class ServerRequestHandler
    {
        public class Response
        {
            /// <summary>
            /// These defaults make an untouched Response a plain-text 404, so a handler sets only
            /// the fields it needs.
            /// </summary>
            public string body = "404 File Not Found";
            public string httpVersion = "HTTP/1.1";
            public HttpStatusCode statusCode = HttpStatusCode.NotFound;
            public string reason = "";
            public string contentType = "text/plain";
            public List<String> headerList = new List<String>();
            public List<MessageOutInfo> messageOutRecordList = new List<MessageOutInfo>();
            public List<EventLogRecord> eventLogList = new List<EventLogRecord>();
            public List<TraceLogRecord> traceLogList = new List<TraceLogRecord>();
            /// <summary>
            /// Unlike body, this has no initializer and stays null until assigned.
            /// </summary>
            public byte[] bodyBytes;
            public void PostEventLog(DateTime eventTime, string eventType, string eventString, string eventTrace)
            {
                EventLogRecord eventLogRecord = new EventLogRecord();
                eventLogRecord.eventTime = eventTime;
                eventLogRecord.eventType = eventType;
                eventLogRecord.eventString = eventString;
                eventLogRecord.eventTrace = eventTrace;
                eventLogList.Add(eventLogRecord);
            }

            public void SaveTraceLogLine(DateTime logTime, TraceLogType traceLogType, string logString)
            {
                TraceLogRecord traceLogRecord = new TraceLogRecord();
                traceLogRecord.logTime = logTime;
                traceLogRecord.traceLogType = traceLogType;
                traceLogRecord.logString = logString;
                traceLogList.Add(traceLogRecord);
            }
        } // Response


        public class EventLogRecord
        {
            /// <summary>
            /// DateTime.Now is taken when the record is built, but PostEventLog overwrites it with
            /// the caller's time.
            /// </summary>
            public DateTime eventTime = DateTime.Now;
            public String eventType = "";
            public String eventString = "";
            public String eventTrace = "";
        }

        public class TraceLogRecord
        {
            public DateTime logTime = DateTime.Now;
            /// <summary>
            /// With no initializer this holds the enum's zero value until SaveTraceLogLine sets it.
            /// </summary>
            public TraceLogType traceLogType;
            public String logString = "";
        }
    }  // class
}  // namespace
