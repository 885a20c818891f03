/*
 * Provides a base for worker modules that exchange data with a host through two lock-guarded
 * queues. The worker posts Hashtable packets (status, event log, statistics) for the host to drain
 * in batches, and the host posts messages that the worker drains all at once. Stop, Stopping,
 * SetStopped and Start form a handshake under one lock: the host requests a stop and the worker
 * reports that it has finished. Trace lines are appended to a per-module text file with control
 * characters written as readable tags, and a file failure becomes a warning event packet instead
 * of an exception. Plain properties carry host-set flags and status text, and two of them clear
 * themselves when read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Weldador
{
	public class ThreadBase
	{
		/// <summary>
		/// stopLock guards the two stop flags. threadMessageLock guards both queues and
		/// lockedStatusInfo, so a status update and its posting happen as one step. traceLogLock
		/// serialises file appends so lines from concurrent callers do not interleave.
		/// </summary>
		readonly object stopLock = new object();
		readonly object threadMessageLock = new object();
		readonly object traceLogLock = new object();
		readonly object statusMessageLock = new object();
		/// <summary>
		/// These event type codes travel as text in the EventType field of event log packets;
		/// PostEventLog passes on whatever string it is given without checking it against these
		/// values.
		/// </summary>
		public static string EventInformation = "1";
		public static string EventWarning = "2";
		public static string EventError = "3";
		public static string EventUniqueWarning = "4";
		/// <summary>
		/// Send, Receive and any other value select the " &gt; ", " &lt; " or " - " separator in a
		/// trace line; NewLine writes an empty line and ignores the time, tag and text.
		/// </summary>
		public enum TraceLogType
		{
			General = 0,
			Send = 1,
			Receive = 2,
			NewLine = 3
		}

		/// <summary>
		/// One instance is created by the static initialiser and returned by GlobalOptions, and its
		/// fields are public and mutable, so a change made through it is seen by every ThreadBase.
		/// </summary>
		public class GlobalOptionsRecord
		{
			public string adminName = "";
			public string adminFullName = "";
			public string adminPasswordHash = "";
			public string dateFormat = "";
			public string timeFormat = "";
			public string dateTimeFormat = "";
			public bool httpCallbacksEnabled = false;
			public string httpCallBacksWebPage = "";
			public bool httpCallBacksUseMinimalClient = true;
			public bool httpCallBacksUsePostMethod = true;
			public bool httpCallBacksPostMessageOut = false;
			public bool httpCallBacksPostMessageLog = false;
			public bool httpCallBacksPostMessageIn = false;
			public bool httpCallBacksMessageOutResponse = false;
			public int httpCallBacksTimeout = 5;
			public bool httpCallBacksMessageInResponse = false;
			public string usernamePasswordFileList = "";
			public string applicationName = "";
		}

		private static GlobalOptionsRecord globalOptions = new GlobalOptionsRecord();
		/// <summary>
		/// The fields prefixed "locked" are read and written only inside lock(stopLock) or
		/// lock(threadMessageLock).
		/// </summary>
		private bool lockedStopping = false;
		private bool lockedStopped = false;
		/// <summary>
		/// The host-bound queue holds Hashtable packets in FIFO order. The thread-bound queue holds
		/// whatever PostMessageToThread and PostMessageListToThread add.
		/// </summary>
		private ArrayList lockedMessageToHostList = new ArrayList();
		private ArrayList lockedMessageToThreadList = new ArrayList();
		/// <summary>
		/// Stays null until the first UpdateStatus call creates and seeds it.
		/// </summary>
		private Hashtable lockedStatusInfo = null;

		/// <summary>
		/// The fields from here on are not locked; they are plain values set and read through the
		/// properties below.
		/// </summary>
		private string serverStatus = "";
		private string serverStatusHash = "";
		private string gatewayStatus = "";
		private string traceLogFolderPath = null;
		private bool traceLogEnabled = false;
		private bool gatewayStatusChanged = false;
		private bool activeSendGatewaysAvailable = false;
		private long messagesInSendQueue = 0;
		private bool clearStatistics = false;
		private bool resetSendLimit = false;
		private bool pauseSending = false;
		private bool resumeSending = false;
		protected string moduleId = "";
		protected string moduleType = "";
		protected string moduleName = "";
		private Hashtable moduleCommand = null;

		/// <summary>
		/// moduleId is stamped into every packet as ModuleId, and moduleName becomes the event
		/// Source and the base of the trace file name; moduleType is not set here and stays "".
		/// </summary>
		public ThreadBase(string moduleId, string moduleName)
		{
			this.moduleId = moduleId;
			this.moduleName = moduleName;
		}

		public bool Stopping
		{
			get
			{
				lock (this.stopLock)
				{
					return this.lockedStopping;
				}
			}
		}

		public bool Stopped
		{
			get
			{
				lock (this.stopLock)
				{
					return this.lockedStopped;
				}
			}
		}

		/// <summary>
		/// Only requests a stop and does not wait. Stopped turns true only after the subclass calls
		/// SetStopped, so the host must poll Stopped to learn that the worker has finished.
		/// </summary>
		public void Stop()
		{
			lock (this.stopLock)
			{
				this.lockedStopping = true;
			}
		}

		protected void SetStopped()
		{
			lock (this.stopLock)
			{
				this.lockedStopped = true;
			}
		}

		/// <summary>
		/// Clears both flags, including a Stopped left over from a previous run. It has to run
		/// before the worker starts checking Stopping, or an earlier Stop request would end the new
		/// run at once.
		/// </summary>
		protected void Start()
		{
			lock (this.stopLock)
			{
				this.lockedStopping = false;
				this.lockedStopped = false;
			}
		}

		/// <summary>
		/// Appends one packet to the end of the host-bound queue. The queue keeps the reference to
		/// the caller's table, not a copy.
		/// </summary>
		protected void PostMessageToHost(Hashtable message)
		{
			lock (this.threadMessageLock)
			{
				this.lockedMessageToHostList.Add(message);
			}
		}

		protected void PostMessageListToHost(ArrayList messageList)
		{
			lock (this.threadMessageLock)
			{
				this.lockedMessageToHostList.AddRange(messageList);
			}
		}

		protected long MessageToHostRecordCount
		{
			get
			{
				lock (this.threadMessageLock)
				{
					return this.lockedMessageToHostList.Count;
				}
			}
		}

		/// <summary>
		/// Removes and returns, in order, up to maxMessages of the oldest packets, and returns null
		/// when the queue is empty. Example: with 7 queued and maxMessages 5, the first five are
		/// returned and two wait for the next call. With maxMessages 0 and a non-empty queue, the
		/// result is an empty list rather than null.
		/// </summary>
		public ArrayList PeekMessageListFromThread(int maxMessages)
		{
			ArrayList resultList = null;
			int count;

			lock (this.threadMessageLock)
			{
				if (this.lockedMessageToHostList.Count > 0)
				{
					count = this.lockedMessageToHostList.Count;
					if (count > maxMessages)
					{
						count = maxMessages;
					}

					// The range is copied before RemoveRange because GetRange returns a view over
					// the source list, and removing items would invalidate that view.
					resultList = new ArrayList(this.lockedMessageToHostList.GetRange(0, count));
					this.lockedMessageToHostList.RemoveRange(0, count);
				}
			}
			return resultList;
		}

		public void PostMessageToThread(string message)
		{
			lock (this.threadMessageLock)
			{
				this.lockedMessageToThreadList.Add(message);
			}
		}

		public void PostMessageListToThread(ArrayList messageList)
		{
			lock (this.threadMessageLock)
			{
				this.lockedMessageToThreadList.AddRange(messageList);
			}
		}

		/// <summary>
		/// Drains the whole thread-bound queue with no batch limit and returns null when nothing is
		/// waiting. The copy is made under the lock, so the host can keep posting while the caller
		/// works through the result.
		/// </summary>
		protected ArrayList PeekMessageListFromHost()
		{
			ArrayList resultList = null;
			lock (this.threadMessageLock)
			{
				if (this.lockedMessageToThreadList.Count > 0)
				{
					resultList = new ArrayList(this.lockedMessageToThreadList);
					this.lockedMessageToThreadList.Clear();
				}
			}
			return resultList;
		}

		/// <summary>
		/// The first call seeds PacketName, ModuleId, Active "False" and LastActiveUpdate (current
		/// time in ticks). The same table instance is queued on every call, so queued entries show
		/// the latest values; GetStatus returns a clone to use as a snapshot.
		/// </summary>
		protected void UpdateStatus(bool active, bool sendEnabled, bool receiveEnabled, string status)
		{
			bool lockedActive;

			lock (this.threadMessageLock)
			{
				if (this.lockedStatusInfo == null)
				{
					this.lockedStatusInfo = new Hashtable();
					this.lockedStatusInfo.Add("PacketName", "Status");
					this.lockedStatusInfo.Add("ModuleId", this.moduleId);
					this.lockedStatusInfo.Add("Active", false.ToString());
					this.lockedStatusInfo.Add("LastActiveUpdate", DateTime.Now.Ticks.ToString());
				}

				// Example: stored Active is "False" and active is true, so the parsed false
				// differs and LastActiveUpdate is set to now. A second call with true leaves the
				// time alone, so the field records when Active last changed. Text that does not
				// parse as a bool falls back to false.
				lockedActive = GetHashtableValue(this.lockedStatusInfo, "Active", false);
				if (lockedActive != active)
				{
					this.lockedStatusInfo["LastActiveUpdate"] = DateTime.Now.Ticks.ToString();
				}

				// The seeding step puts Active in the table, and the Contains/Add pairs still work
				// if a key is absent.
				if (this.lockedStatusInfo.Contains("Active"))
				{
					this.lockedStatusInfo["Active"] = active.ToString();
				}
				else
				{
					this.lockedStatusInfo.Add("Active", active.ToString());
				}

				if (this.lockedStatusInfo.Contains("SendEnabled"))
				{
					this.lockedStatusInfo["SendEnabled"] = sendEnabled.ToString();
				}
				else
				{
					this.lockedStatusInfo.Add("SendEnabled", sendEnabled.ToString());
				}

				if (this.lockedStatusInfo.Contains("ReceiveEnabled"))
				{
					this.lockedStatusInfo["ReceiveEnabled"] = receiveEnabled.ToString();
				}
				else
				{
					this.lockedStatusInfo.Add("ReceiveEnabled", receiveEnabled.ToString());
				}

				if (this.lockedStatusInfo.Contains("Status"))
				{
					this.lockedStatusInfo["Status"] = status;
				}
				else
				{
					this.lockedStatusInfo.Add("Status", status);
				}

				// PostMessageToHost takes threadMessageLock again. Monitor locks are re-entrant on
				// the same thread, so this nested call does not block.
				this.PostMessageToHost(this.lockedStatusInfo);
			}
		}

		/// <summary>
		/// Sets any single key, including seeded ones such as Active or Status, then queues the
		/// same shared table. It does not touch LastActiveUpdate, even when it changes Active.
		/// </summary>
		protected void UpdateStatus(string statusKey, string statusValue)
		{
			lock (this.threadMessageLock)
			{
				if (this.lockedStatusInfo == null)
				{
					this.lockedStatusInfo = new Hashtable();
					this.lockedStatusInfo.Add("PacketName", "Status");
					this.lockedStatusInfo.Add("ModuleId", this.moduleId);
					this.lockedStatusInfo.Add("Active", false.ToString());
					this.lockedStatusInfo.Add("LastActiveUpdate", DateTime.Now.Ticks.ToString());
				}

				if (this.lockedStatusInfo.Contains(statusKey))
				{
					this.lockedStatusInfo[statusKey] = statusValue;
				}
				else
				{
					this.lockedStatusInfo.Add(statusKey, statusValue);
				}

				this.PostMessageToHost(this.lockedStatusInfo);
			}
		}

		public Hashtable GetStatus()
		{
			Hashtable resultTable = null;

			lock (this.threadMessageLock)
			{
				// Clone is a shallow copy. The values are strings, so changing the returned table
				// does not alter the stored status.
				resultTable = (Hashtable)this.lockedStatusInfo.Clone();
			}
			return resultTable;
		}

		/// <summary>
		/// Returns defaultValue when the key is missing (the indexer yields null), when the value
		/// is null, or when the value is not a string (the cast throws and the exception is
		/// caught).
		/// </summary>
		public static string GetHashtableValue(Hashtable hashtable, string key, string defaultValue)
		{
			string resultString = defaultValue;
			try
			{
				resultString = ((string)hashtable[key]);
			}
			catch
			{
				resultString = defaultValue;
			}

			if (resultString == null)
			{
				resultString = defaultValue;
			}

			return resultString;
		}

		/// <summary>
		/// Stored text that is not a valid Int64, or a value that is not a string, throws inside
		/// the try and is caught, which yields defaultValue.
		/// </summary>
		public static long GetHashtableValue(Hashtable hashtable, string key, long defaultValue)
		{
			long resultLong = defaultValue;
			try
			{
				resultLong = Convert.ToInt64((string)hashtable[key]);
			}
			catch
			{
				resultLong = defaultValue;
			}

			return resultLong;
		}

		/// <summary>
		/// Reads the value as a tick count, the same encoding used by EventTime and
		/// LastActiveUpdate. The key is checked first, so an absent key gives defaultValue.
		/// Example: "0" gives DateTime.MinValue.
		/// </summary>
		public static DateTime GetHashtableValue(Hashtable hashtable, string key, DateTime defaultValue)
		{
			DateTime resultDateTime = defaultValue;
			try
			{
				if (hashtable.ContainsKey(key) == true)
				{
					resultDateTime = new DateTime(Convert.ToInt64((string)hashtable[key]));
				}
				else
				{
					resultDateTime = defaultValue;
				}
			}
			catch
			{
				resultDateTime = defaultValue;
			}

			return resultDateTime;
		}

		/// <summary>
		/// Convert.ToBoolean accepts "True" or "False" in any letter case, which matches the
		/// bool.ToString() text that UpdateStatus writes. Other text throws and gives defaultValue.
		/// </summary>
		public static bool GetHashtableValue(Hashtable hashtable, string key, bool defaultValue)
		{
			bool resultBool = defaultValue;
			try
			{
				resultBool = Convert.ToBoolean((string)hashtable[key]);
			}
			catch
			{
				resultBool = defaultValue;
			}

			return resultBool;
		}

		/// <summary>
		/// Queues an event packet without a trace.
		/// </summary>
		public void PostEventLog(DateTime eventTime, string eventType, string eventString)
		{
			PostEventLog(eventTime, eventType, eventString, "");
		}

		/// <summary>
		/// The event time is sent as ticks. Any exception is swallowed so logging cannot throw into
		/// the caller; SaveTraceLogLine and the ServerStatus setter rely on this when they call it
		/// from their own catch blocks.
		/// </summary>
		public void PostEventLog(DateTime eventTime, string eventType, string eventString, string eventTrace)
		{
			Hashtable header = new Hashtable();

			try
			{
				header.Add("PacketName", "EventLog");
				header.Add("ModuleId", this.moduleId);
				header.Add("EventTime", eventTime.Ticks.ToString());
				header.Add("EventType", eventType);
				header.Add("EventString", eventString);
				header.Add("EventTrace", eventTrace);
				header.Add("Source", moduleName);
				this.PostMessageToHost(header);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The statistics text is queued as given, with no format imposed here.
		/// </summary>
		protected void PostStatistics(string statistics)
		{
			Hashtable header = new Hashtable();

			header.Add("PacketName", "Statistics");
			header.Add("ModuleId", this.moduleId);
			header.Add("Statistics", statistics);
			this.PostMessageToHost(header);
		}

		public void SaveTraceLogLine(DateTime logTime, TraceLogType traceLogType, string logString)
		{
			this.SaveTraceLogLine(logTime, traceLogType, "", "", logString);
		}

		public void SaveTraceLogLine(DateTime logTime, TraceLogType traceLogType, string module, string logString)
		{
			this.SaveTraceLogLine(logTime, traceLogType, module, "", logString);
		}

        public void SaveTraceLogLine(DateTime logTime, TraceLogType traceLogType, string module, string tag, string logString)
        {
            FileStream fileStream;
            StreamWriter fileOut;
            string logLine;
            bool newLogFile;
            string logFilePath;
            StringBuilder line = new StringBuilder();
            char character;
            FileSecurity fs;

            lock (this.traceLogLock)
            {
                try
                {
                    // When no trace folder is set, nothing is written.
                    if (this.traceLogFolderPath != null && this.traceLogFolderPath != "")
                    {
                        // The file name is moduleName alone, or "moduleName (module)", with
                        // invalid file-name characters replaced by '-' and ".log" appended.
                        // Example: moduleName "Port:1" and module "A" give "Port-1 (A).log" on
                        // Windows, where ':' is invalid.
                        if (module == "")
                        {
                            logFilePath = this.moduleName;
                        }
                        else
                        {
                            logFilePath = this.moduleName + " (" + module + ")";
                        }
                        foreach (char c in Path.GetInvalidFileNameChars())
                        {
                            logFilePath = logFilePath.Replace(c, '-');
                        }
                        logFilePath = Path.Combine(this.TraceLogFolderPath, logFilePath + ".log");
                        // Checked before opening because FileMode.Append creates a missing file,
                        // after which a new file could no longer be told apart.
                        newLogFile = !File.Exists(logFilePath);
                        // FileShare.Read lets other processes read the file during the append,
                        // while traceLogLock keeps writers in this instance apart.
                        using (fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                        using (fileOut = new StreamWriter(fileStream))
                        {
                            if (traceLogType == TraceLogType.NewLine)
                            {
                                fileOut.WriteLine("");
                            }
                            else
                            {
                                // The quoted slashes write a literal '/' whatever the culture's
                                // date separator is.
                                logLine = logTime.ToString("yyyy'/'MM'/'dd HH:mm:ss.fff");
                                if (tag != "")
                                {
                                    logLine = logLine + " " + tag;
                                }
                                switch (traceLogType)
                                {
                                    case TraceLogType.Send:
                                        logLine += " > ";
                                        break;
                                    case TraceLogType.Receive:
                                        logLine += " < ";
                                        break;
                                    default:
                                        logLine += " - ";
                                        break;
                                }
                                // Each character is escaped so one entry stays on one file line.
                                // Example: "OK\r\n" becomes "OK<cr><lf>", and 0xE9 becomes
                                // "<0xE9>". Characters above 255 are written as they are.
                                foreach (int i in logString)
                                {
                                    character = (char)i;
                                    switch (i)
                                    {
                                        case 0x00:
                                            line.Append("<null>");
                                            break;
                                        case 0x01:
                                            line.Append("<soh>");
                                            break;
                                        case 0x02:
                                            line.Append("<stx>");
                                            break;
                                        case 0x03:
                                            line.Append("<etx>");
                                            break;
                                        case 0x04:
                                            line.Append("<eot>");
                                            break;
                                        case 0x05:
                                            line.Append("<enq>");
                                            break;
                                        case 0x06:
                                            line.Append("<ack>");
                                            break;
                                        case 0x07:
                                            line.Append("<bel>");
                                            break;
                                        case 0x08:
                                            line.Append("<bs>");
                                            break;
                                        case 0x09:
                                            line.Append("<tab>");
                                            break;
                                        case 0x0A:
                                            line.Append("<lf>");
                                            break;
                                        case 0x0B:
                                            line.Append("<vt>");
                                            break;
                                        case 0x0C:
                                            line.Append("<ff>");
                                            break;
                                        case 0x0D:
                                            line.Append("<cr>");
                                            break;
                                        case 0x0E:
                                            line.Append("<so>");
                                            break;
                                        case 0x0F:
                                            line.Append("<si>");
                                            break;
                                        case 0x10:
                                            line.Append("<dle>");
                                            break;
                                        case 0x11:
                                            line.Append("<dc1>");
                                            break;
                                        case 0x12:
                                            line.Append("<dc2>");
                                            break;
                                        case 0x13:
                                            line.Append("<dc3>");
                                            break;
                                        case 0x14:
                                            line.Append("<dc4>");
                                            break;
                                        case 0x15:
                                            line.Append("<nack>");
                                            break;
                                        case 0x16:
                                            line.Append("<syn>");
                                            break;
                                        case 0x17:
                                            line.Append("<etb>");
                                            break;
                                        case 0x18:
                                            line.Append("<can>");
                                            break;
                                        case 0x19:
                                            line.Append("<em>");
                                            break;
                                        case 0x1A:
                                            line.Append("<sub>");
                                            break;
                                        case 0x1B:
                                            line.Append("<esc>");
                                            break;
                                        case 0x1C:
                                            line.Append("<fs>");
                                            break;
                                        case 0x1D:
                                            line.Append("<gs>");
                                            break;
                                        case 0x1E:
                                            line.Append("<rs>");
                                            break;
                                        case 0x1F:
                                            line.Append("<us>");
                                            break;
                                        case 0x7F:
                                            line.Append("<del>");
                                            break;
                                        default:
                                            if (i > 127 && i <= 255)
                                            {
                                                line.Append("<0x" + Convert.ToByte(i).ToString("X2") + ">");
                                            }
                                            else
                                            {
                                                line.Append(character);
                                            }
                                            break;
                                    }
                                }
                                fileOut.WriteLine(logLine + line.ToString());
                            }
                        }
                        // Runs after the using block, when the file exists and its handle is
                        // closed. It grants the built-in Users group Modify rights, once for each
                        // newly created file.
                        if (newLogFile == true)
                        {
                            fs = File.GetAccessControl(logFilePath);
                            fs.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                FileSystemRights.Modify, AccessControlType.Allow));
                            File.SetAccessControl(logFilePath, fs);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure goes to the host as a warning event rather than into the trace, so
                    // a failing file does not recurse into this method.
                    this.PostEventLog(DateTime.Now, ThreadBase.EventWarning, e.Message, e.ToString());
                }
            }
        }

		/// <summary>
		/// An empty string is stored as null, so SaveTraceLogLine's check sees a single "off"
		/// value.
		/// </summary>
		protected string TraceLogFolderPath
		{
			set
			{
				if ((value == null) || (value == ""))
				{
					this.traceLogFolderPath = null;
				}
				else
				{
					this.traceLogFolderPath = value;
				}
			}
			get
			{
				return this.traceLogFolderPath;
			}
		}

		public bool TraceLogEnabled
		{
			set
			{
				this.traceLogEnabled = value;
			}
			get
			{
				return this.traceLogEnabled;
			}
		}

		public string ServerStatus
		{
			set
			{
				XmlTextReader statusReader;
				int depth;
				string hash = "";

				// The raw text is stored first, so ServerStatus holds the new value even when
				// parsing fails.
				serverStatus = value;

				try
				{
					statusReader = new XmlTextReader(new StringReader(value));
					// Finds a ServerStatus element, then reads forward inside it until the depth
					// returns to that element's depth, and takes the text of the first
					// ServerStatusHash. If none is found, or the XML is malformed,
					// ServerStatusHash keeps its previous value.
					while (statusReader.Read())
					{
						if (statusReader.Name == "ServerStatus")
						{
							depth = statusReader.Depth;
							statusReader.Read();
							while (statusReader.Depth != depth && !statusReader.EOF)
							{
								if (statusReader.Name == "ServerStatusHash")
								{
									hash = statusReader.ReadString();
									this.ServerStatusHash = hash;
									break;
								}
								statusReader.Read();
							}
							// If the hash text is empty, scanning continues on to any later
							// ServerStatus elements.
							if (hash != "")
							{
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					// A parse failure is reported as an information event rather than a warning.
					this.PostEventLog(DateTime.Now, ThreadBase.EventInformation, e.Message, e.ToString());
				}
			}
			get
			{
				return this.serverStatus;
			}
		}

		public string ServerStatusHash
		{
			set
			{
				this.serverStatusHash = value;
			}
			get
			{
				return this.serverStatusHash;
			}
		}

		public string GatewayStatus
		{
			set
			{
				this.gatewayStatus = value;
			}
			get
			{
				return this.gatewayStatus;
			}
		}

		/// <summary>
		/// The getter reads and clears the flag, so a change set once is reported as true to the
		/// first reader only.
		/// </summary>
		public bool GatewayStatusChanged
		{
			set
			{
				this.gatewayStatusChanged = value;
			}
			get
			{
				bool state;

				state = this.gatewayStatusChanged;
				this.gatewayStatusChanged = false;
				return state;
			}
		}

		public bool ActiveSendGatewaysAvailable
		{
			set
			{
				this.activeSendGatewaysAvailable = value;
			}
			get
			{
				return this.activeSendGatewaysAvailable;
			}
		}

		public long MessagesInSendQueue
		{
			set
			{
				this.messagesInSendQueue = value;
			}
			get
			{
				return this.messagesInSendQueue;
			}
		}

		/// <summary>
		/// The getter reads and clears, handing the command to one caller and returning null after
		/// that until it is set again.
		/// </summary>
		protected Hashtable ModuleCommand
		{
			set
			{
				this.moduleCommand = value;
			}
			get
			{
				Hashtable resultHashtable;

				resultHashtable = this.moduleCommand;
				this.moduleCommand = null;
				return resultHashtable;
			}
		}

		/// <summary>
		/// These flags are not cleared on read, so whoever acts on one must set it back to false.
		/// </summary>
		protected bool ClearStatistics
		{
			set
			{
				this.clearStatistics = value;
			}
			get
			{
				return this.clearStatistics;
			}
		}

		protected bool ResetSendLimit
		{
			set
			{
				this.resetSendLimit = value;
			}
			get
			{
				return this.resetSendLimit;
			}
		}

		protected bool PauseSending
		{
			set
			{
				this.pauseSending = value;
			}
			get
			{
				return this.pauseSending;
			}
		}

		protected bool ResumeSending
		{
			set
			{
				this.resumeSending = value;
			}
			get
			{
				return this.resumeSending;
			}
		}

		public static GlobalOptionsRecord GlobalOptions
		{
			get
			{
				return ThreadBase.globalOptions;
			}
		}

		/// <summary>
		/// Returns true when more than timoutValue has passed since startTime. Example: with a 30 s
		/// timeout and startTime 10:00:00, a now of 10:00:31 gives true, and exactly 10:00:30 gives
		/// false because the comparison is strict.
		/// </summary>
		protected bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
		{
			bool result = false;
			DateTime currentTime;

			currentTime = DateTime.Now;
			if (currentTime.Subtract(startTime) > timoutValue)
			{
				result = true;
			}

			// If the clock has moved back so that now is earlier than startTime, startTime is
			// reset through ref. Elapsed time then restarts from zero instead of waiting out the
			// backward jump.
			if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0)) // Check that system clock has not been changed.
			{
				startTime = DateTime.Now;
			}

			return result;
		}
	}
}
