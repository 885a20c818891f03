/*
 * Runs an SMPP server inside a connector plugin thread. It listens on a TCP port, plain or TLS,
 * and wraps each accepted session in an SmppClient kept in smppClientList under smppClientLock.
 * Asynchronous accept and receive callbacks feed incoming bytes to the client, pass the messages
 * the client produces to the host through PostMessageOut, and mark broken sessions for closing.
 * Run's polling loop does the rest: it moves host results and incoming messages into the
 * MessageOut and MessageIn SQLite writer threads, ticks the clients, removes closed ones, and
 * sleeps 0, 50 or 250 ms depending on traffic. Statistics, including message and concatenation id
 * counters shared with SmppClient, are seeded from the configuration and posted back to the host
 * as XML.
 */
using System;
using System.IO;
using System.Data;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Collections;
using System.Collections.Generic;
using Weldador;
using static Weldador.SMPP;

namespace SmppConnector
{
    /// <summary>
    /// Owns the listener, the list of live SmppClient sessions and the two database writer threads.
    /// Members not declared here, such as Stopping, PostEventLog and the host queues, come from
    /// ConnectorPluginThread or the static imports.
    /// </summary>
    public class SmppConnector : ConnectorPluginThread
    {
        private string connectorId = "";
        private string connectorName = "";
        /// <summary>
        /// Localized readiness text chosen by LoadConfiguration from SendEnabled and
        /// ReceiveEnabled; Run passes it to UpdateStatus once the server has been started.
        /// </summary>
        private string connectorStatus = "";
        /// <summary>
        /// Replaced as a whole on each LoadConfiguration; accept paths read connectorInfo from it
        /// when a client connects, so a reload reaches sessions created afterwards and later result
        /// handling.
        /// </summary>
        private PluginData.Connector connectorConfiguration = new PluginData.Connector();
        /// <summary>
        /// Counters posted to the host as XML after most changes; seeded in the constructor from
        /// the configuration's Statistics entry, including the id counters copied into SmppClient.
        /// </summary>
        private PluginData.ConnectorStatistics statistics = new PluginData.ConnectorStatistics ();

        /// <summary>
        /// Starts as the configured folder and becomes that folder plus
        /// Connector.&lt;connectorId&gt; in the constructor; the three SQLite files are created
        /// there.
        /// </summary>
        private string pluginDataPath = "";

        //  IP timeouts
        private int ipReadTimeout = 30;    //  30 sec
        /// <summary>
        /// Both timeouts are in seconds and are multiplied by 1000 when applied to accepted sockets
        /// and TcpClients.
        /// </summary>
        private int ipWriteTimeout = 10;   //  10 sec

        //  database objects
        private ConfigurationDatabase configurationDatabase;
        /// <summary>
        /// Writer threads for incoming messages and for message-out results and receipts; created
        /// in StartDatabaseThreads, handed to every new SmppClient, and stopped last in Run after
        /// the final drain.
        /// </summary>
        private MessageInDatabaseThread messageInDatabaseThread;
        private MessageOutDatabaseThread messageOutDatabaseThread;

        //  master clients shared by all smppClient instances
        private HTTPCallbacks httpCallback = null;

        /// <summary>
        /// Built only when the password list type is WebConnector, from the global user/password
        /// file list and admin hash.
        /// </summary>
        private UserAuthentication userAuthentication = null;

        private readonly object smppClientListLock = new object();
        /// <summary>
        /// Live sessions. Added by the two accept paths, removed only by
        /// SendClientConnectionTimerTick on a Long pass, and cleared by StopServer, each time under
        /// smppClientLock.
        /// </summary>
        private List<SmppClient> smppClientList = new List<SmppClient>();

        /// <summary>
        /// Serializes the thread-pool callbacks with the polling loop: ReceiveCallback holds it
        /// while a client handles its data, so receive handling, client creation, ticking and
        /// closing never run at the same time.
        /// </summary>
        private readonly object smppClientLock = new object();

        /// <summary>
        /// Only one of serverSocket and serverListener is opened by StartServer: the raw socket
        /// when no certificate is loaded, the TcpListener when one is.
        /// </summary>
        private Socket serverSocket = null;

        /// <summary>
        /// Loaded in LoadConfiguration from the certificate path and password; its presence decides
        /// TLS mode in StartServer, and every handshake reads the field again.
        /// </summary>
        private X509Certificate2 serverCertificate = null;
        private TcpListener serverListener = null;

        /// <summary>
        /// Created in LoadConfiguration with the certificate and reused for every TLS accept and
        /// handshake; both stay null in plain mode, where AcceptCallback is used instead.
        /// </summary>
        private AsyncCallback onAcceptSSLConnection = null;     //  onAcceptSSLConnection
        private AsyncCallback onAuthenticateAsSSLServer = null;

        //  Every hour
        private DateTime lastHourAction = DateTime.MinValue;
        /// <summary>
        /// lastHourAction starts at DateTime.MinValue; the hourly block in StateMachine only
        /// restamps it.
        /// </summary>
        private TimeSpan hour = new TimeSpan(1, 0, 0);          //  1 hours

        /// <summary>
        /// Time of the last pass in which a client was busy; for shortSleepTimeSpan (two seconds)
        /// after it, StateMachine returns Middle instead of Long, so polling stays at 50 ms right
        /// after traffic.
        /// </summary>
        private DateTime lastShortSleepTime = DateTime.Now;
        private TimeSpan shortSleepTimeSpan = new TimeSpan(0, 0, 2);            //  2 seconds

        /// <summary>
        /// The values are the milliseconds handed to Thread.Sleep at the end of each Run pass:
        /// Short yields (0), Middle waits 50, Long waits 250. Only Long passes service host queues,
        /// configuration changes and client closing.
        /// </summary>
        private enum SleepTime
        {
            Short = 0,
            Middle = 50,
            Long = 250
        }

        /// <summary>
        /// Transceiver's value 3 is Transmitter (1) and Receiver (2) combined as bits.
        /// </summary>
        public enum SmppConnectionType
        {
            None = 0,
            Transmitter = 1,
            Receiver = 2,
            Transceiver = 3
        }

        /// <summary>
        /// Reads names and paths from the configuration hashtable, builds the HTTP callback client
        /// shared by all sessions from global options, restores statistics and creates the data
        /// folder. LoadStatistics must run before the four SmppClient static counters are seeded,
        /// otherwise they would start from the default statistics values.
        /// </summary>
        public SmppConnector(
            string connectorId,
            Hashtable configuration)
            : base(
            connectorId,
            "",
            configuration)
        {
            // Provisional batch limit; LoadConfiguration replaces it with maximumBatchSize, and
            // HandleMessageOutResultList uses it to bound one pass.
            this.ConcurrentCalls = 500;
            this.MessageOutResultCapacity = int.MaxValue;

            this.connectorId = connectorId;
            this.connectorName = GetHashtableValue(configuration, "ConnectorName", "");
            // moduleName is the connector name; it appears in event and trace log text and is
            // passed to every HTTP callback call.
            this.moduleName = this.connectorName;
            this.Configuration = GetHashtableValue(configuration, "Configuration", "");

            string logPath = GetHashtableValue(configuration, "LogFolderPath", "");
            this.pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
            // An empty LogFolderPath keeps the trace folder the base class already has.
            if (logPath != "")
            {
                this.TraceLogFolderPath = logPath;
            }

            //  httpCallback
            httpCallback = new HTTPCallbacks(
                GlobalOptions.httpCallBacksWebPage,
                GlobalOptions.httpCallBacksUsePostMethod,
                GlobalOptions.httpCallBacksUseMinimalClient,
                GlobalOptions.httpCallBacksTimeout);

            this.LoadStatistics(configuration);

            //  database
            this.pluginDataPath = Path.Combine(this.pluginDataPath, "Connector." + connectorId);
            // CreateDirectory does nothing when the folder already exists, so a restart reuses the
            // same database files.
            Directory.CreateDirectory(this.pluginDataPath);

            // The id counters are static on SmppClient and therefore shared by all sessions;
            // seeding them here makes generated message ids and concatenation references continue
            // from the saved values instead of restarting.
            SmppClient.LastDecimalMessageId = this.statistics.lastDecimalMessageId;
            SmppClient.LastHexadecimalMessageId = this.statistics.lastHexadecimalMessageId;
            SmppClient.Last8bitsConcatenationId = this.statistics.last8bitsConcatenationId;
            SmppClient.Last16bitsConcatenationId = this.statistics.last16bitsConcatenationId;
        }


        /// <summary>
        /// Body of the connector thread: starts up, loops until Stopping, then shuts down in a
        /// fixed order. Each startup block logs its own errors and does not end the thread, so the
        /// loop still runs even if configuration, the databases or the listener failed.
        /// </summary>
        public void Run()
        {
            // The first pass is Long so host queues are handled at once; sleepStopwatchTick marks
            // when the current run of Short passes began.
            SleepTime sleepTime = SleepTime.Long;
            long sleepStopwatchTick = DateTime.Now.Ticks;

            this.Start();
            try
            {
                // Configuration must load before the database threads start, because both writer
                // threads take messageValidity from connectorInfo. An exception here skips the
                // remaining startup steps of this block, including the started log entry.
                this.LoadConfiguration();
                this.StartDatabaseThreads(this.pluginDataPath);

                this.UpdateStatus("Status", "Initializing");

                PostEventLog(DateTime.Now, EventInformation, "Connector \"" + moduleName + "\" started.", "");
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(
                        DateTime.Now,
                        TraceLogType.NewLine,
                        "");
                }
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(
                        DateTime.Now,
                        TraceLogType.General,
                        "Connector \"" + moduleName + "\" started.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            //
            //  start the listening service
            //
            try
            {
                // StartServer catches and logs its own errors and returns normally, so the two
                // accept flags below are switched on even if listening failed.
                this.StartServer();

                // Set here and cleared first thing at shutdown, before the final drain of results
                // and incoming messages.
                this.AcceptMessageIn = true;
                this.AcceptMessageOutResult = true;

                this.UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, this.connectorStatus);
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            while (Stopping == false)
            {
                // While in Short mode, once the Milliseconds part of the time since
                // sleepStopwatchTick exceeds 250, one Long pass is forced so host queues,
                // configuration reloads and client closing still get serviced during sustained
                // traffic.
                if (sleepTime == SleepTime.Short)
                {
                    if (TimeSpan.FromTicks(DateTime.Now.Ticks - sleepStopwatchTick).Milliseconds > 250)
                    {
                        sleepTime = SleepTime.Long;
                        sleepStopwatchTick = DateTime.Now.Ticks;
                    }
                }

                //  message list from host
                try
                {
                    // Host messages are fetched only on Long passes; Short and Middle passes only
                    // tick busy clients.
                    if (sleepTime == SleepTime.Long)
                    {
                        HandleMessageListFromHost();
                    }
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                try
                {
                    // The returned mode sets both this pass's sleep and which work the next pass
                    // does.
                    sleepTime = StateMachine(sleepTime);

                    // ClearStatistics is a request flag; it is reset only after the cleared
                    // counters have been posted, so the clear happens once per request.
                    if (this.ClearStatistics)
                    {
                        //  clear connector
                        statistics = PluginData.ClearStatistics(this.statistics);

                        PostStatistics(PluginData.SetStatisticsToXml(statistics));

                        this.ClearStatistics = false;
                    }
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                //  sleep
                Thread.Sleep((int)sleepTime);
            }

            try
            {
                // Closing every session and the listener comes first, so clients are gone before
                // the final drain; errors are ignored because the connector is stopping anyway.
                this.StopServer();
            }
            catch (Exception)
            {
            }

            //
            //  Stop the SMPP connector
            //
            try
            {
                this.AcceptMessageIn = false;
                this.AcceptMessageOutResult = false;

                this.UpdateStatus(false, false, false, "Initializing");
                Thread.Sleep(250);

                // The final drains hand remaining results and incoming messages to the writer
                // threads, which must still be running, so StopDatabaseThreads comes after them.
                this.HandleMessageOutResultList();
                this.HandleMessageInList();

                // Copying the static id counters into statistics lets the next constructor resume
                // them; client and user counts are zeroed because StopServer has closed all
                // sessions.
                statistics.lastDecimalMessageId = SmppClient.LastDecimalMessageId;
                statistics.lastHexadecimalMessageId = SmppClient.LastHexadecimalMessageId;
                statistics.last8bitsConcatenationId = SmppClient.Last8bitsConcatenationId;
                statistics.last16bitsConcatenationId = SmppClient.Last16bitsConcatenationId;
                statistics.clientsConnected = 0;
                statistics.activeUsers = 0;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                PostEventLog(DateTime.Now, EventInformation, "Connector \"" + moduleName + "\" stopped.", "");
                if (TraceLogEnabled)
                {
                    SaveTraceLogLine(
                        DateTime.Now,
                        TraceLogType.General,
                        "Connector \"" + moduleName + "\" stopped.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            //  stop database threads
            try
            {
                // Runs after the final drain so the last batches reach the writer threads before
                // they are told to stop.
                this.StopDatabaseThreads();
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // The thread is marked stopped before the final Stopped status text is reported.
            SetStopped();
            this.UpdateStatus("Status", "Stopped");
        }

        /// <summary>
        /// Parses the Configuration XML and applies it; called once at startup and again from
        /// StateMachine whenever ConfigurationChanged is set. The certificate step is in its own
        /// try, so a bad certificate does not undo the settings already applied, and the statistics
        /// post runs only when the certificate step does not throw.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                connectorConfiguration = PluginData.GetConnectorConfigurationFromXml(Configuration);

                this.SendEnabled = this.connectorConfiguration.sendEnabled;
                this.ReceiveEnabled = this.connectorConfiguration.receiveEnabled;

                // maximumBatchSize bounds how many host results one HandleMessageOutResultList
                // call takes.
                this.ConcurrentCalls = this.connectorConfiguration.connectorInfo.maximumBatchSize;

                // Both enabled gives SendReceiveReady, only one gives SendReady or ReceiveReady,
                // neither gives NotActive; the shown text is the resource string for that key.
                if (this.SendEnabled && this.ReceiveEnabled)
                {
                    this.connectorStatus = Resources.GetString("Status.SendReceiveReady");
                }
                else if (this.SendEnabled)
                {
                    this.connectorStatus = Resources.GetString("Status.SendReady");
                }
                else if (this.ReceiveEnabled)
                {
                    this.connectorStatus = Resources.GetString("Status.ReceiveReady");
                }
                else
                {
                    this.connectorStatus = Resources.GetString("Status.NotActive");
                }

                // userAuthentication is only replaced when the type is WebConnector; for other
                // types an earlier instance is kept. The HTTPCallback type is handled at accept
                // time through httpCallback instead.
                if (this.connectorConfiguration.connectorInfo.passwordListType
                    == PluginData.PasswordListType.WebConnector)
                {
                    this.userAuthentication = new UserAuthentication(
                        UserAuthentication.GetUserPasswordFilename(
                            GlobalOptions.usernamePasswordFileList,
                            this.connectorConfiguration.connectorInfo.passwordListWebConnectorId),
                        GlobalOptions.adminPasswordHash);
                }

                // Trace logging follows logCommunicationToFile; new SmppClient instances get the
                // current value when they are created.
                this.TraceLogEnabled = this.connectorConfiguration.connectorInfo.logCommunicationToFile;
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            try
            {
                // A non-blank certificate path switches the server to TLS. The X509Certificate2
                // constructor reads the file with the configured password and throws if either is
                // wrong, which the catch below logs.
                if (connectorConfiguration.connectorInfo.sslServerCertificate.Trim() != "")
                {
                    serverCertificate = new X509Certificate2(
                        connectorConfiguration.connectorInfo.sslServerCertificate,
                        connectorConfiguration.connectorInfo.sslServerCertificatePassword);

                    onAcceptSSLConnection = new AsyncCallback(OnAcceptSSLConnection);
                    onAuthenticateAsSSLServer = new AsyncCallback(OnAuthenticateAsSSLServer);
                }

                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Restores counters from the Statistics XML in the configuration. A missing or unparsable
        /// entry throws inside the try and is swallowed, leaving the default ConnectorStatistics
        /// created with the field, so the id counters then start from its defaults.
        /// </summary>
        private void LoadStatistics(
            Hashtable message)
        {
            try
            {
                statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
            }
            catch { }
        }

        /// <summary>
        /// Does the slow work on Long passes, always ticks the clients, then picks the next sleep:
        /// Short when any ticked client is busy, Middle within two seconds of the last busy pass,
        /// Long otherwise. Example: a busy client at t = 0 s sets lastShortSleepTime; idle passes
        /// until t = 2 s return Middle (50 ms), later idle passes return Long (250 ms).
        /// </summary>
        private SleepTime StateMachine(
            SleepTime sleepTime)
        {
            SleepTime shortestSleepTime = SleepTime.Long;

            try
            {
                if (sleepTime == SleepTime.Long)
                {
                    // Configuration and global option changes are checked only on Long passes. The
                    // HTTP callback client is reconfigured in place because every SmppClient holds
                    // the same instance, so all sessions see the new settings.
                    if (ConfigurationChanged)
                    {
                        this.LoadConfiguration();
                    }
                    if (GlobalOptionsChanged)
                    {
                        httpCallback.ChangeSettings(
                            GlobalOptions.httpCallBacksWebPage,
                            GlobalOptions.httpCallBacksUsePostMethod,
                            GlobalOptions.httpCallBacksUseMinimalClient,
                            GlobalOptions.httpCallBacksTimeout);
                    }

                    // Results are drained before incoming messages, each into its own writer
                    // thread.
                    this.HandleMessageOutResultList();
                    this.HandleMessageInList();

                    //
                    //  every hour
                    //
                    if (IsTimeout(ref lastHourAction, hour))
                    {
                        this.lastHourAction = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged here so the client ticking below still runs after a failure
                // in the Long-pass work.
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                }
            }

            //
            //  the client connection for send/receive events
            //
            shortestSleepTime = this.SendClientConnectionTimerTick(sleepTime);

            // No busy client: stay at Middle until shortSleepTimeSpan has passed since the last
            // busy pass, then drop to Long.
            if (shortestSleepTime == SleepTime.Long)
            {
                if (DateTime.Now.Subtract(this.lastShortSleepTime) > this.shortSleepTimeSpan)
                {
                    return SleepTime.Long;
                }
                else
                {
                    return SleepTime.Middle;
                }
            }
            else
            {
                // Any busy client restarts the two-second Middle window.
                this.lastShortSleepTime = DateTime.Now;
                return shortestSleepTime;
            }
        }

        /// <summary>
        /// Opens the listener on localIPAddress, or on every interface when it is empty, with the
        /// configured port, then records the host name, port and encryption setting in statistics.
        /// All errors are caught and logged and the server fields in statistics are cleared, so Run
        /// cannot tell from the call whether listening started.
        /// </summary>
        private void StartServer()
        {
            try
            {
                IPEndPoint localEndPoint;
                if (connectorConfiguration.connectorInfo.localIPAddress == "")
                {
                    localEndPoint = new IPEndPoint(
                        IPAddress.Any,
                        (int)connectorConfiguration.connectorInfo.port);
                }
                else
                {
                    localEndPoint = new IPEndPoint(
                        IPAddress.Parse(connectorConfiguration.connectorInfo.localIPAddress),
                        (int)connectorConfiguration.connectorInfo.port);
                }

                if (serverCertificate == null)
                {
                    // IPv4 stream socket set to non-blocking, with the asynchronous Begin and End
                    // calls doing all accepting; Listen with int.MaxValue asks for the largest
                    // backlog the system allows.
                    serverSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    serverSocket.Blocking = false;
                    serverSocket.Bind(localEndPoint);
                    serverSocket.Listen(int.MaxValue);

                    // Ten accepts are posted at once and each AcceptCallback posts a replacement,
                    // so up to ten incoming connections can be completed in parallel while the
                    // server runs.
                    for (int i = 0; i < 10; i++)
                    {
                        serverSocket.BeginAccept(new AsyncCallback(this.AcceptCallback), serverSocket);
                    }
                }
                else
                {
                    // In TLS mode a single accept is pending at a time; OnAcceptSSLConnection
                    // posts the next one before handling the client it got.
                    serverListener = new TcpListener(localEndPoint);
                    serverListener.Start();

                    serverListener.BeginAcceptTcpClient(
                        this.onAcceptSSLConnection,
                        serverListener);

                }

                // smppServer shows the machine host name and the port, even when the listener is
                // bound to a specific address.
                statistics.smppServer = string.Format("{0}:{1}", Dns.GetHostName(), connectorConfiguration.connectorInfo.port);
                if (connectorConfiguration.connectorInfo.sslServerCertificate.Trim() != "")
                {
                    // The encryption text is the process-wide ServicePointManager protocol
                    // setting, the same value OnAcceptSSLConnection casts to SslProtocols for each
                    // handshake.
                    statistics.encryption = ServicePointManager.SecurityProtocol.ToString();
                }
                else
                {
                    statistics.encryption = "No";
                }

                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                }

                statistics.smppServer = "";
                statistics.encryption = "";
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
        }

        /// <summary>
        /// Under smppClientLock, closes every session, flushes its pending logs and empties the
        /// list, then shuts down whichever listener is open. Each step has its own try so one
        /// failure does not skip the rest, and serverSocket is set to null even if Close fails,
        /// which makes later AcceptCallback completions ignore the old socket.
        /// </summary>
        private void StopServer()
        {
            lock (this.smppClientLock)
            {
                try
                {
                    // Holding the lock here keeps ReceiveCallback from running for a client while
                    // it is being closed.
                    foreach (SmppClient client in this.smppClientList)
                    {
                        client.CloseConnection();
                        HandleEventLogList(client);
                        HandleTraceLogList(client);
                    }
                    this.smppClientList.Clear();

                    statistics.smppServer = "";
                    statistics.encryption = "";
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
                catch { }

                try
                {
                    if (serverSocket != null)
                    {
                        serverSocket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch { }

                try
                {
                    if (serverSocket != null)
                    {
                        serverSocket.Close();
                    }
                }
                catch { }
                serverSocket = null;

                try
                {
                    if (serverListener != null)
                    {
                        serverListener.Stop();
                        serverListener = null;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Completes one plain TCP accept: applies buffer size and timeouts, optionally asks the
        /// HTTP callback service whether the remote address may connect, and on acceptance wraps
        /// the socket in an SmppClient and starts its first receive. After every path it posts
        /// another BeginAccept unless stopping, which keeps the pool of ten pending accepts filled.
        /// </summary>
        private void AcceptCallback(IAsyncResult result)
        {
            SmppClient.ClientInfo clientInfo = new SmppClient.ClientInfo();
            SmppClient smppClient = null;

            //  authentication
            bool acceptConnection = true;
            string ipNumber = "";
            string remotePort = "";
            string httpCallbackInfo = "";
            string httpCallbackQuery = "";
            string httpCallbackResult = "";
            string userId = "";

            try
            {
                //  Get the socket that handles the client request.
                Socket server = (Socket)result.AsyncState;
                // A completion from a socket that is no longer serverSocket, such as after
                // StopServer, is ignored apart from the re-arm attempt below.
                if (server == this.serverSocket)
                {
                    clientInfo.socket = server.EndAccept(result);

                    //  get remote ip
                    try
                    {
                        clientInfo.socket.ReceiveBufferSize = 65535;
                        clientInfo.socket.SendTimeout = this.ipWriteTimeout * 1000;
                        clientInfo.socket.ReceiveTimeout = this.ipReadTimeout * 1000;

                        // Remote address and port are used for the callback check, trace lines and
                        // the active client list.
                        ipNumber = ((IPEndPoint)clientInfo.socket.RemoteEndPoint).Address.ToString();
                        remotePort = ((IPEndPoint)clientInfo.socket.RemoteEndPoint).Port.ToString();

                        //  http calback User Authentication
                        if (GlobalOptions.httpCallbacksEnabled)
                        {
                            if (this.connectorConfiguration.connectorInfo.passwordListType
                                == PluginData.PasswordListType.HTTPCallback)
                            {
                                // With an empty address the callback is skipped and the connection
                                // stays accepted.
                                if (ipNumber != "")
                                {
                                    // AcceptConnection receives userId and the info, query and
                                    // result strings by reference; the last three are what the
                                    // trace lines below print.
                                    acceptConnection = httpCallback.AcceptConnection(
                                        moduleName,
                                        ref userId,
                                        ipNumber,
                                        ref httpCallbackInfo,
                                        ref httpCallbackQuery,
                                        ref httpCallbackResult);
                                }

                                if (TraceLogEnabled)
                                {
                                    if (httpCallbackInfo != "")
                                    {
                                        SaveTraceLogLine(
                                            DateTime.Now,
                                            TraceLogType.General,
                                            httpCallbackInfo);

                                        SaveTraceLogLine(
                                            DateTime.Now,
                                            TraceLogType.General,
                                            "    query: " + httpCallbackQuery);

                                        SaveTraceLogLine(
                                            DateTime.Now,
                                            TraceLogType.General,
                                            "    result:" + httpCallbackResult);
                                    }
                                }
                            }
                        }

                        // acceptConnection starts as true, so without HTTP callback authentication
                        // every connection passes this check.
                        if (acceptConnection)
                        {
                            //  create the client receive buffer
                            clientInfo.socket.Blocking = false;
                            // Each client gets its own 65535-byte receive buffer, matching the
                            // socket receive buffer size set above.
                            clientInfo.buffer = new byte[65535];
                            clientInfo.ipNumber = ipNumber;
                            clientInfo.remotePort = remotePort;

                            //  create the client object
                            lock (this.smppClientLock)
                            {
                                // BeginReceive starts before the client is added to the list, but
                                // ReceiveCallback also takes smppClientLock, so it cannot run
                                // until the Add and the statistics refresh here are finished.
                                smppClient = new SmppClient(
                                    clientInfo,
                                    this.connectorConfiguration.connectorInfo,
                                    this.messageOutDatabaseThread,
                                    this.messageInDatabaseThread,
                                    this.httpCallback,
                                    this.moduleName,
                                    this.TraceLogEnabled);

                                //  start asynchroneous receive
                                clientInfo.socket.BeginReceive(
                                    clientInfo.buffer,
                                    0,
                                    clientInfo.buffer.Length,
                                    0,
                                    new AsyncCallback(this.ReceiveCallback),
                                    smppClient);

                                //  add client to client list
                                this.smppClientList.Add(smppClient);

                                UpdateClientConnectionStatistics();
                            }

                            if (TraceLogEnabled)
                            {
                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    ipNumber + ":" + remotePort + " Connection request accepted");
                            }
                        }
                        else
                        {
                            // Rejected sockets are closed at once and no SmppClient is created.
                            if (clientInfo != null)
                            {
                                if (clientInfo.socket != null)
                                {
                                    clientInfo.socket.Close();
                                }
                            }

                            if (TraceLogEnabled)
                            {
                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    ipNumber + ":" + remotePort + " Connection request rejected");
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        if (this.Stopping == false)
                        {
                            PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                            if (this.TraceLogEnabled)
                            {
                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    ex.Message);
                            }
                        }
                        // CloseConnection only marks a client that is already in the list,
                        // matching on the ClientInfo reference.
                        CloseConnection(clientInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.Stopping == false)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    if (this.TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                    }
                }
                CloseConnection(clientInfo);
            }

            try
            {
                if (this.Stopping == false)
                {
                    // Re-arms with the listening socket carried in AsyncState; errors while
                    // stopping are not logged.
                    serverSocket.BeginAccept(new AsyncCallback(this.AcceptCallback), result.AsyncState);
                }
            }
            catch (Exception ex)
            {
                if (this.Stopping == false)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    if (this.TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Completes one read for a client, plain or TLS, under smppClientLock. Zero bytes means
        /// the peer closed the stream, so the client is only marked for closing; otherwise the
        /// client processes the data and any messages it produced are posted to the host. Unless
        /// the client is marked, the next read is started on the same buffer, so at most one read
        /// is outstanding per client; removal happens later in SendClientConnectionTimerTick.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            SmppClient smppClient = null;

            lock (this.smppClientLock)
            {
                try
                {
                    smppClient = (SmppClient)result.AsyncState;
                    if (smppClient != null &&
                        smppClient.connection != null)
                    {
                        // bytesRead is reset first, so a client with neither a socket nor an
                        // SslStream reads as zero bytes and is marked for closing.
                        smppClient.connection.bytesRead = 0;

                        if (smppClient != null &&
                            smppClient.connection != null &&
                            smppClient.connection.socket != null)
                        {
                            smppClient.connection.bytesRead = smppClient.connection.socket.EndReceive(result);
                        }
                        else if (smppClient != null &&
                            smppClient.connection != null &&
                            smppClient.connection.sslStream != null)
                        {
                            smppClient.connection.bytesRead = smppClient.connection.sslStream.EndRead(result);

                        }
                        if (smppClient.connection.bytesRead == 0)
                        {
                            //  no bytes read 

                            //  close the scoket
                            smppClient.ShouldCloseConnection = true;
                        }
                        else
                        {
                            //  message has been received

                            //  this codes handles the client socket communication
                            try
                            {
                                // A true return from HandleClientCommunication triggers a refresh
                                // of the connected-client statistics.
                                if (smppClient.HandleClientCommunication())
                                {
                                    UpdateClientConnectionStatistics();
                                }

                                //  update statistics with last decimal message id
                                statistics.lastDecimalMessageId = SmppClient.LastDecimalMessageId;
                                // The id counters are copied into statistics after each packet but
                                // not posted here; the next PostStatistics call carries them.
                                statistics.lastHexadecimalMessageId = SmppClient.LastHexadecimalMessageId;
                                statistics.last8bitsConcatenationId = SmppClient.Last8bitsConcatenationId;
                                statistics.last16bitsConcatenationId = SmppClient.Last16bitsConcatenationId;
                            }
                            catch (Exception ex)
                            {
                                // Errors from the client's own processing are only traced; the
                                // connection stays open and its queued messages are still
                                // forwarded below.
                                if (this.TraceLogEnabled)
                                {
                                    SaveTraceLogLine(
                                        DateTime.Now,
                                        TraceLogType.General,
                                        ex.Message);
                                }
                            }

                            //  read all message out from the client
                            List<MessageOutInfo> messageOutList = smppClient.getMessageOutList();
                            // Messages produced by the client go to the host one at a time through
                            // PostMessageOut.
                            if (messageOutList != null)
                            {
                                foreach (MessageOutInfo messageOut in messageOutList)
                                {
                                    this.PostMessageOut(messageOut);
                                }
                            }
                        }
                    }
                    else
                    {
                        //  close the scoket
                        smppClient.ShouldCloseConnection = true;
                    }
                }
                catch (SocketException ex)
                {
                    if (this.Stopping == false)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (this.TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                        }
                    }

                    //  close the scoket
                    smppClient.ShouldCloseConnection = true;
                }
                catch (Exception ex)
                {
                    if (this.Stopping == false)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (this.TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                        }
                    }

                    //  close the scoket
                    smppClient.ShouldCloseConnection = true;
                }

                try
                {
                    // A marked client gets no new read, which ends its receive chain.
                    if (smppClient.ShouldCloseConnection == false)
                    {
                        if (smppClient != null &&
                            smppClient.connection != null &&
                            smppClient.connection.socket != null)
                        {
                            //  start asynchroneous receive
                            smppClient.connection.socket.BeginReceive(
                                smppClient.connection.buffer,
                                0,
                                smppClient.connection.buffer.Length,
                                0,
                                new AsyncCallback(this.ReceiveCallback),
                                smppClient);
                        }
                        else if (smppClient != null &&
                            smppClient.connection != null &&
                            smppClient.connection.sslStream != null)
                        {
                            //  start asynchroneous receive
                            smppClient.connection.sslStream.BeginRead(
                                smppClient.connection.buffer,
                                0,
                                smppClient.connection.buffer.Length,
                                new AsyncCallback(this.ReceiveCallback),
                                smppClient);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch logs regardless of Stopping and leaves ShouldCloseConnection
                    // unchanged.
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    if (this.TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Completes one TLS-mode accept: re-arms the listener first, then sets up the TcpClient,
        /// wraps its stream in an SslStream and starts the server handshake asynchronously, passing
        /// clientInfo on to OnAuthenticateAsSSLServer. While stopping it returns at once without
        /// ending the accept, so no new handshake starts.
        /// </summary>
        private void OnAcceptSSLConnection(IAsyncResult result)
        {
            TcpListener listener = result.AsyncState as TcpListener;
            SmppClient.ClientInfo clientInfo = new SmppClient.ClientInfo();
            try
            {
                //  make the socket asynchroneous
                if (this.Stopping == false)
                {
                    //  accept new connections
                    listener.BeginAcceptTcpClient(
                        this.onAcceptSSLConnection,
                        listener);
                }
                else
                {
                    return;
                }

                // Same listener as above; EndAcceptTcpClient throws once the listener has been
                // stopped, which lands in the catch.
                TcpListener tcpListener = (TcpListener)result.AsyncState;

                //  create the client info
                clientInfo.tcpClient = tcpListener.EndAcceptTcpClient(result);

                clientInfo.ipNumber = ((IPEndPoint)clientInfo.tcpClient.Client.RemoteEndPoint).Address.ToString();
                clientInfo.remotePort = ((IPEndPoint)clientInfo.tcpClient.Client.RemoteEndPoint).Port.ToString();

                clientInfo.tcpClient.ReceiveBufferSize = 65535;
                clientInfo.tcpClient.SendTimeout = this.ipWriteTimeout * 1000;
                clientInfo.tcpClient.ReceiveTimeout = this.ipReadTimeout * 1000;

                // With leaveInnerStreamOpen false, closing or disposing the SslStream also closes
                // the TcpClient's network stream.
                bool leaveInnerStreamOpen = false;
                clientInfo.sslStream = new SslStream(
                    clientInfo.tcpClient.GetStream(),
                    leaveInnerStreamOpen);

                // Arguments: the loaded certificate, no client certificate requested, the protocol
                // set converted from ServicePointManager.SecurityProtocol by numeric cast, and no
                // revocation check.
                clientInfo.sslStream.BeginAuthenticateAsServer(
                    this.serverCertificate,
                    false,
                    (SslProtocols)ServicePointManager.SecurityProtocol,
                    false,
                    this.onAuthenticateAsSSLServer,
                    clientInfo);
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                }

                // On any setup failure the partly built stream and client are released here, since
                // no SmppClient owns them yet.
                if (clientInfo.sslStream != null)
                {
                    clientInfo.sslStream.Dispose();
                    clientInfo.sslStream = null;
                }

                if (clientInfo.tcpClient != null)
                {
                    clientInfo.tcpClient.Close();
                    clientInfo.tcpClient = null;
                }
            }
        }

        /// <summary>
        /// Finishes the TLS handshake; a failed handshake throws from EndAuthenticateAsServer and
        /// goes to the outer catch. After that it repeats AcceptCallback's optional HTTP callback
        /// check and, on acceptance, creates the SmppClient, starts the first BeginRead on the
        /// SslStream and adds the client to the list under smppClientLock.
        /// </summary>
        private void OnAuthenticateAsSSLServer(IAsyncResult result)
        {
            SmppClient.ClientInfo clientInfo = null;
            SmppClient smppClient = null;

            //  authentication
            bool acceptConnection = true;
            string httpCallbackInfo = "";
            string httpCallbackQuery = "";
            string httpCallbackResult = "";
            string userId = "";

            try
            {
                clientInfo = result.AsyncState as SmppClient.ClientInfo;
                clientInfo.sslStream.EndAuthenticateAsServer(result);
                string sslText = "";

                //  authentication
                try
                {
                    //  http calback User Authentication
                    if (GlobalOptions.httpCallbacksEnabled)
                    {
                        if (this.connectorConfiguration.connectorInfo.passwordListType
                            == PluginData.PasswordListType.HTTPCallback)
                        {
                            if (clientInfo.ipNumber != "")
                            {
                                acceptConnection = httpCallback.AcceptConnection(
                                    moduleName,
                                    ref userId,
                                    clientInfo.ipNumber,
                                    ref httpCallbackInfo,
                                    ref httpCallbackQuery,
                                    ref httpCallbackResult);
                            }

                            if (TraceLogEnabled)
                            {
                                if (httpCallbackInfo != "")
                                {
                                    SaveTraceLogLine(
                                        DateTime.Now,
                                        TraceLogType.General,
                                        httpCallbackInfo);

                                    SaveTraceLogLine(
                                        DateTime.Now,
                                        TraceLogType.General,
                                        "    query: " + httpCallbackQuery);

                                    SaveTraceLogLine(
                                        DateTime.Now,
                                        TraceLogType.General,
                                        "    result:" + httpCallbackResult);
                                }
                            }
                        }
                    }

                    if (acceptConnection)
                    {
                        //  create the client receive buffer
                        clientInfo.buffer = new byte[65535];

                        //  create the client object
                        lock (this.smppClientLock)
                        {
                            // As in AcceptCallback, the read is started inside the lock, so
                            // ReceiveCallback waits until the client is listed.
                            smppClient = new SmppClient(
                                clientInfo,
                                this.connectorConfiguration.connectorInfo,
                                this.messageOutDatabaseThread,
                                this.messageInDatabaseThread,
                                this.httpCallback,
                                this.moduleName,
                                this.TraceLogEnabled);

                            //  start asynchroneous receive
                            clientInfo.sslStream.BeginRead(
                                clientInfo.buffer,
                                0,
                                clientInfo.buffer.Length,
                                new AsyncCallback(this.ReceiveCallback),
                                smppClient);

                            //  add client to client list
                            this.smppClientList.Add(smppClient);

                            UpdateClientConnectionStatistics();
                        }

                        if (clientInfo.sslStream != null)
                        {
                            // The negotiated protocol is added to the acceptance trace line.
                            sslText = " (Encryption protocol: " + clientInfo.sslStream.SslProtocol.ToString() + ")";
                        }
                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(
                                DateTime.Now,
                                TraceLogType.General,
                                clientInfo.ipNumber + ":" + clientInfo.remotePort + " Connection request accepted" + sslText);
                        }
                    }
                    else
                    {
                        // Rejected TLS clients are closed here directly, the SslStream first and
                        // then the TcpClient.
                        if (clientInfo != null)
                        {
                            if (clientInfo.sslStream != null)
                            {
                                clientInfo.sslStream.Close();
                                clientInfo.sslStream.Dispose();
                                clientInfo.sslStream = null;
                            }

                            if (clientInfo.tcpClient != null)
                            {
                                clientInfo.tcpClient.Close();
                                clientInfo.tcpClient = null;
                            }
                        }

                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(
                                DateTime.Now,
                                TraceLogType.General,
                                clientInfo.ipNumber + ":" + clientInfo.remotePort + " Connection request rejected");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (this.Stopping == false)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (this.TraceLogEnabled)
                        {
                            SaveTraceLogLine(
                                DateTime.Now,
                                TraceLogType.General,
                                ex.Message);
                        }
                    }
                    CloseConnection(clientInfo);
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(
                        DateTime.Now,
                        TraceLogType.General,
                        ex.Message);
                }

                // After marking any listed client, the streams are disposed directly so a failed
                // handshake does not leave the TCP connection open.
                if (clientInfo != null)
                {
                    CloseConnection(clientInfo);

                    if (clientInfo.sslStream != null)
                    {
                        clientInfo.sslStream.Dispose();
                        clientInfo.sslStream = null;
                    }

                    if (clientInfo.tcpClient != null)
                    {
                        clientInfo.tcpClient.Close();
                        clientInfo.tcpClient = null;
                    }
                }
            }
        }

        /// <summary>
        /// Only sets ShouldCloseConnection under the lock; the socket itself is closed later by
        /// SendClientConnectionTimerTick on a Long pass.
        /// </summary>
        private void CloseConnection(SmppClient smppClient)
        {
            lock (this.smppClientLock)
            {
                try
                {
                    if (smppClient != null)
                    {
                        smppClient.ShouldCloseConnection = true;
                    }
                }
                catch (Exception ex)
                {
                    if (this.Stopping == false)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (this.TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the client whose connection is this exact ClientInfo object and marks it; if none
        /// matches, for example before the client was added, nothing happens.
        /// </summary>
        private void CloseConnection(SmppClient.ClientInfo connection)
        {
            SmppClient smppClient = null;

            lock (this.smppClientLock)
            {
                try
                {
                    //  find client
                    foreach (SmppClient client in this.smppClientList)
                    {
                        if (client.connection == connection)
                        {
                            smppClient = client;
                            break;
                        }
                    }

                    if (smppClient != null)
                    {
                        smppClient.ShouldCloseConnection = true;
                    }
                }
                catch (Exception ex)
                {
                    if (this.Stopping == false)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (this.TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ticks clients, flushes their logs and collects those marked for closing, returning Short
        /// if any ticked client is busy. On Long passes every client is ticked and the marked ones
        /// are closed, flushed, removed and the statistics refreshed; on other passes only busy
        /// clients are ticked and closing waits.
        /// </summary>
        private SleepTime SendClientConnectionTimerTick(
            SleepTime sleepTime)
        {
            SleepTime shortestSleepTime = SleepTime.Long;
            ArrayList smppClientShouldCloseList = new ArrayList();

            lock (this.smppClientLock)
            {
                foreach (SmppClient smppClient in this.smppClientList.ToArray())
                {
                    // On Short or Middle passes an idle client is skipped entirely, so its
                    // TimerTick, log flushing and close check wait for the next Long pass.
                    if (sleepTime == SleepTime.Long ||
                        smppClient.connection.isBusy)
                    {
                        smppClient.TimerTick();

                        HandleEventLogList(smppClient);
                        HandleTraceLogList(smppClient);

                        //  connection should be closed
                        if (smppClient.ShouldCloseConnection)
                        {
                            smppClientShouldCloseList.Add(smppClient);
                        }

                        //  set time to 2 ms if required
                        if (smppClient.connection.isBusy)
                        {
                            // One busy client is enough to make the whole loop use the 0 ms sleep.
                            shortestSleepTime = SleepTime.Short;
                        }
                    }
                }

                // Closing only happens on Long passes, so a client marked during fast polling
                // stays listed until then.
                if (sleepTime == SleepTime.Long &&
                    smppClientShouldCloseList.Count > 0)
                {
                    while (smppClientShouldCloseList.Count > 0)
                    {
                        SmppClient smppClient = (SmppClient)smppClientShouldCloseList[0];

                        if (TraceLogEnabled)
                        {
                            if (smppClient.connection != null)
                            {
                                // Trace text is userId@ip:port, or just ip:port when userId is
                                // empty; for example userId u1 gives u1@<ip>:<port>.
                                string text = smppClient.connection.userId;
                                if (text != "")
                                {
                                    text += "@";
                                }
                                text += smppClient.connection.ipNumber + ":" + smppClient.connection.remotePort;
                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    text + " Connection closed");
                            }
                        }

                        // The client is closed, its remaining logs are flushed, and only then is
                        // it dropped from the list.
                        smppClient.CloseConnection();
                        HandleEventLogList(smppClient);
                        HandleTraceLogList(smppClient);
                        this.smppClientList.Remove(smppClient);
                        smppClient = null;
                        smppClientShouldCloseList.RemoveAt(0);
                    }

                    UpdateClientConnectionStatistics();
                }
            }

            return shortestSleepTime;
        }

        /// <summary>
        /// Forwards a client's buffered event records to the host event log with their original
        /// timestamps; a null list means nothing to post.
        /// </summary>
        private void HandleEventLogList(SmppClient smppClient)
        {
            ArrayList eventLogList = smppClient.GetEventLogList();
            if (eventLogList != null)
            {
                foreach (SmppClient.EventLogRecord eventLogRecord in eventLogList)
                {
                    PostEventLog(
                        eventLogRecord.time,
                        eventLogRecord.eventLogType,
                        eventLogRecord.eventLog,
                        eventLogRecord.eventTrace);
                }
            }
        }

        /// <summary>
        /// Trace records keep their own time, type, module and tag; they are written only while
        /// TraceLogEnabled is set.
        /// </summary>
        private void HandleTraceLogList(SmppClient smppClient)
        {
            ArrayList traceLogList = smppClient.GetTraceLogList();
            if (TraceLogEnabled && traceLogList != null)
            {
                foreach (SmppClient.TraceLogRecord traceLogRecord in traceLogList)
                {
                    SaveTraceLogLine(
                        traceLogRecord.time,
                        traceLogRecord.traceLogType,
                        traceLogRecord.module,
                        traceLogRecord.tag,
                        traceLogRecord.traceLog);
                }
            }
        }

        /// <summary>
        /// Drains send results posted by the host and turns each into database work: optional HTTP
        /// message-log callbacks, sent or failed statistics, then one of three record kinds.
        /// Failures (300) yield receipts, 201 and 301 yield result updates, and other 2xx codes
        /// yield a new result record plus optional receipts. Records are gathered in lists and
        /// handed to messageOutDatabaseThread in up to three bulk calls after the loop, then the
        /// writer thread's events are flushed.
        /// </summary>
        private void HandleMessageOutResultList()
        {
            //  message out result
            MessageOutResultInfo messageOutResult = null;
            MessageOutDatabaseThread.MessageOutResultRecord resultRecord = null;
            List<MessageOutDatabaseThread.MessageOutResultRecord> resultList = new List<MessageOutDatabaseThread.MessageOutResultRecord>();
            List<MessageOutDatabaseThread.MessageOutResultRecord> resultUpdateList = new List<MessageOutDatabaseThread.MessageOutResultRecord>();

            List<MessageOutDatabaseThread.MessageOutReceiptRecord> receiptList = new List<MessageOutDatabaseThread.MessageOutReceiptRecord>();
            MessageOutDatabaseThread.MessageOutReceiptRecord receiptRecord;

            long statusCodeNumber = -1;
            int count = 0;
            byte registeredDelivery = 1;
            string[] userIdList;
            string userId;
            bool sendDeliveryReceipt = true;

            // The first result is fetched before the loop; each iteration fetches the next one
            // unless the batch limit is reached.
            messageOutResult = GetMessageOutResult();
            while (messageOutResult != null)
            {
                // Reset for each result, so a value left by an earlier one does not skip 201 and
                // 301 updates.
                sendDeliveryReceipt = true;

                //  handle http callback messageLog
                if (this.connectorConfiguration.connectorInfo.enableHttpCallBacks &&
                    GlobalOptions.httpCallbacksEnabled &&
                    GlobalOptions.httpCallBacksPostMessageLog)
                {
                    try
                    {
                        // Update results use the log-update callback; first results use the log
                        // callback with the result's userId.
                        if(messageOutResult.update)
                        {
                            httpCallback.SendMessageLogUpdateCallback(
                                moduleName,
                                messageOutResult,
                                true,
                                true);
                        }
                        else
                        {
                            httpCallback.SendMessageLogCallback(
                                moduleName,
                                messageOutResult.userId,
                                messageOutResult,
                                true,
                                true);
                        }

                        // The trace lines come from strings the callback left on messageOutResult.
                        if (TraceLogEnabled)
                        {
                            if (messageOutResult.httpCallbackInfo != "")
                            {
                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    "",
                                    messageOutResult.httpCallbackInfo);

                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    "",
                                    "    query: " + messageOutResult.httpCallbackQuery);

                                SaveTraceLogLine(
                                    DateTime.Now,
                                    TraceLogType.General,
                                    "",
                                    "    result:" + messageOutResult.httpCallbackResult);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, "", ex.Message);
                        }
                    }
                }

                try
                {
                    // statusCode is text from the host; anything not convertible to a number falls
                    // back to -1, a failed send.
                    statusCodeNumber = Convert.ToInt64(messageOutResult.statusCode);
                }
                catch
                {
                    statusCodeNumber = -1;
                }
                // A status outside 200-299 other than 300 and 301 is a failed send, as the
                // statistics below count it, so it gets the receipts of 300.
                if ((statusCodeNumber < 200 || statusCodeNumber > 299) && statusCodeNumber != 300 && statusCodeNumber != 301)
                {
                    // Examples: "200", "250", "201" and "301" stay; "404", an unparsable text and
                    // its -1 fallback all become 300, and the result's statusCode text is
                    // rewritten to "300" so the receipts carry it.
                    statusCodeNumber = 300;
                    messageOutResult.statusCode = "300";
                }

                //  statistics
                if (!messageOutResult.update)
                {
                    // Only results that are not updates are counted, so a message is counted once
                    // even if later updates arrive; a status that fails to parse counts as
                    // failed.
                    if (statusCodeNumber >= 200 &&
                        statusCodeNumber <= 299)
                    {
                        ++statistics.sentMessages;
                    }
                    else
                    {
                        ++statistics.failedMessages;
                    }
                    // Statistics are posted after every counted result, not once per call.
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }


                //  https://kannel.org/download/1.4.4/userguide-1.4.4/userguide.html#d0e7926
                /*
                0: DLR is not wanted. 
                1: DLR is wanted. DLR has delivered to phone status. 
                2: DLR is wanted. DLR has delivered to the SMSC status. 
                */

                if (statusCodeNumber == 300)
                {
                    // userInfo is a comma-separated list of entries, each optionally prefixed by a
                    // registeredDelivery number and a colon. Example: "1:abc,0:def,ghi" gives
                    // receipts for abc (1 & 3 = 1) and ghi (no prefix) but none for def (0 & 3 =
                    // 0); "16:x" gives none because 16 & 3 is 0.
                    userIdList = messageOutResult.userInfo.Split(',');
                    foreach (string item in userIdList)
                    {
                        userId = item;
                        sendDeliveryReceipt = true;

                        int i = item.IndexOf(':');
                        // i > 0 requires a non-empty prefix; an entry starting with a colon keeps
                        // the colon and is used whole as the message id.
                        if (i > 0)
                        {
                            try
                            {
                                // If the prefix is not a byte, for example "x" or "300", Convert
                                // throws, the receipt stays enabled, and the text after the colon
                                // is still used as the id.
                                registeredDelivery = Convert.ToByte(item.Substring(0, i));
                                sendDeliveryReceipt
                                    = ((registeredDelivery & 3)
                                    != 0);
                            }
                            catch { }
                            userId = item.Substring(i + 1);
                        }

                        if (sendDeliveryReceipt)
                        {
                            //  add message out result with dlr
                            receiptRecord = new MessageOutDatabaseThread.MessageOutReceiptRecord();
                            // The receipt's messageId is the id from the userInfo entry, not the
                            // result's gateway messageId.
                            receiptRecord.userId = messageOutResult.userId;
                            receiptRecord.messageId = userId;
                            receiptRecord.from = messageOutResult.from;
                            receiptRecord.to = messageOutResult.to;
                            receiptRecord.message = "";
                            receiptRecord.statusCode = messageOutResult.statusCode;
                            receiptRecord.errorCode = messageOutResult.errorCode;
                            receiptRecord.errorText = messageOutResult.errorText;
                            receiptRecord.sendTime = messageOutResult.sendTime;
                            receiptRecord.receiveTime = messageOutResult.receiveTime;

                            receiptList.Add(receiptRecord);
                        }
                    }
                }
                else if (statusCodeNumber == 201 ||
                    statusCodeNumber == 301)
                {
                    // Always true here, since it is reset at the top of each iteration.
                    if (sendDeliveryReceipt)
                    {
                        resultRecord = new MessageOutDatabaseThread.MessageOutResultRecord();
                        resultRecord.to = messageOutResult.to;
                        resultRecord.from = messageOutResult.from;
                        resultRecord.userId = messageOutResult.userId;
                        resultRecord.messageId = messageOutResult.messageId;
                        resultRecord.message = "";
                        resultRecord.statusCode = messageOutResult.statusCode;
                        resultRecord.errorCode = messageOutResult.errorCode;
                        resultRecord.errorText = messageOutResult.errorText;
                        resultRecord.sendTime = messageOutResult.sendTime;
                        // With receiptTimestamp set to SetLocal, the host's receiveTime is
                        // replaced by the local time of this pass.
                        if (this.connectorConfiguration.connectorInfo.receiptTimestamp == PluginData.ReceiptTimestampType.SetLocal)
                        {
                            resultRecord.receiveTime = DateTime.Now;
                        }
                        else
                        {
                            resultRecord.receiveTime = messageOutResult.receiveTime;
                        }
                        resultRecord.tlvList = "";

                        resultUpdateList.Add(resultRecord);
                    }
                }
                else
                {
                    //  add message out result
                    resultRecord = new MessageOutDatabaseThread.MessageOutResultRecord();
                    resultRecord.to = messageOutResult.to;
                    resultRecord.from = messageOutResult.from;
                    resultRecord.userId = messageOutResult.userId;
                    // The stored messageId is the whole userInfo text, prefixes and commas
                    // included, while the result's own messageId goes to messageIdGateway.
                    resultRecord.messageId = messageOutResult.userInfo;
                    resultRecord.messageIdGateway = messageOutResult.messageId;
                    resultRecord.message = messageOutResult.message;
                    resultRecord.registeredDelivery = 1;

                    resultList.Add(resultRecord);

                    //  add message out result with dlr
                    if (this.connectorConfiguration.connectorInfo.status200DlrHandling != PluginData.Status200DlrHandlingType.NoReceipt)
                    {
                        // Receipts for successful sends are created only when status200DlrHandling
                        // is not NoReceipt, using the same entry parsing as the 300 branch, and
                        // their dlrStat follows the option in the switch below.
                        userIdList = messageOutResult.userInfo.Split(',');
                        foreach (string item in userIdList)
                        {
                            userId = item;
                            sendDeliveryReceipt = true;

                            int i = item.IndexOf(':');
                            if(i > 0)
                            {
                                try
                                {
                                    registeredDelivery = Convert.ToByte(item.Substring(0, i));
                                    sendDeliveryReceipt
                                        = ((registeredDelivery & 3)
                                        != 0);
                                }
                                catch { }
                                userId = item.Substring(i + 1);
                            }

                            if (sendDeliveryReceipt)
                            {
                                //  add message out result with dlr
                                receiptRecord = new MessageOutDatabaseThread.MessageOutReceiptRecord();
                                receiptRecord.userId = messageOutResult.userId;
                                receiptRecord.messageId = userId;
                                receiptRecord.from = messageOutResult.from;
                                receiptRecord.to = messageOutResult.to;
                                receiptRecord.message = "";
                                receiptRecord.statusCode = messageOutResult.statusCode;
                                receiptRecord.errorCode = messageOutResult.errorCode;
                                receiptRecord.errorText = messageOutResult.errorText;
                                receiptRecord.sendTime = messageOutResult.sendTime;
                                receiptRecord.receiveTime = messageOutResult.receiveTime;

                                //  handle 200 OK dlr option
                                switch (this.connectorConfiguration.connectorInfo.status200DlrHandling)
                                {
                                    case PluginData.Status200DlrHandlingType.Accepted:
                                        receiptRecord.dlrStat = DLRStat.ACCEPTD;
                                        break;

                                    case PluginData.Status200DlrHandlingType.Delivered:
                                        receiptRecord.dlrStat = DLRStat.DELIVRD;
                                        break;

                                    // Any other handling value gives an UNKNOWN stat.
                                    default:
                                        receiptRecord.dlrStat = DLRStat.UNKNOWN;
                                        break;
                                }

                                receiptList.Add(receiptRecord);
                            }
                        }
                    }
                }

                // count is compared before it is incremented. Example: with ConcurrentCalls at 500
                // the loop stops after 501 results, and with 0 after one; anything further is
                // fetched on a later call.
                if (count++ < this.ConcurrentCalls)
                {
                    messageOutResult = GetMessageOutResult();
                }
                else
                {
                    messageOutResult = null;
                }
            }

            // Each bulk hand-off happens only when its list is non-empty, and the list is cleared
            // after it is passed on.
            if (resultList.Count > 0)
            {
                messageOutDatabaseThread.AddMessageOutResultList(resultList);
                resultList.Clear();
            }

            if (resultUpdateList.Count > 0)
            {
                messageOutDatabaseThread.AddMessageOutResultUpdateList(resultUpdateList);
                resultUpdateList.Clear();
            }

            if (receiptList.Count > 0)
            {
                messageOutDatabaseThread.AddMessageOutReceiptList(receiptList);
                receiptList.Clear();
            }

            // Flushes the MessageOut writer thread's queued events and traces with a
            // MessageOut.sqlite prefix.
            this.HandleMessageOutDatabaseThreadEvents();
        }

        /// <summary>
        /// Drains every message the host has queued for this connector, with no batch limit, and
        /// stores them through one bulk call to messageInDatabaseThread. When receiving is disabled
        /// a message is dropped but still counted as received.
        /// </summary>
        private void HandleMessageInList()
        {
            //  send messageInInfo messages to the host
            MessageInInfo messageInInfo = GetMessageIn();
            List<MessageInDatabaseThread.MessageInRecord> messageInList = new List<MessageInDatabaseThread.MessageInRecord>();
            while (messageInInfo != null)
            {
                if(this.connectorConfiguration.receiveEnabled)
                {
                    if (messageInInfo.userId == "")
                    {
                        // Messages without a user are assigned to defaultUserId.
                        messageInInfo.userId = this.connectorConfiguration.connectorInfo.defaultUserId;
                    }

                    MessageInDatabaseThread.MessageInRecord record = new MessageInDatabaseThread.MessageInRecord();
                    record.userId = messageInInfo.userId;
                    record.from = messageInInfo.from;
                    record.to = messageInInfo.to;
                    record.message = messageInInfo.message;
                    record.messageType = messageInInfo.messageType;
                    record.tlvList = messageInInfo.tlvList;

                    messageInList.Add(record);
                }

                //  statistics
                ++statistics.receivedMessages;
                // Statistics are posted once per message.
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                messageInInfo = GetMessageIn();
            }

            if (messageInList.Count > 0)
            {
                messageInDatabaseThread.AddMessageInList(messageInList);
            }

            this.HandleMessageInDatabaseThreadEvents();
        }

        /// <summary>
        /// Rebuilds connection statistics from smppClientList; every caller here holds
        /// smppClientLock. clientsConnected counts every listed client, while activeClientList and
        /// activeUsers only cover clients with an open socket or SslStream and a non-empty userId.
        /// Example: u1 on two connections and u2 on one give activeClientList
        /// "u1:ipA,u1:ipB,u2:ipC", a userIdList of {u1: 2, u2: 1} and activeUsers 2.
        /// </summary>
        private void UpdateClientConnectionStatistics()
        {
            Dictionary<string, int> userIdList = new Dictionary<string, int>();

            statistics.clientsConnected = smppClientList.Count;

            //  active client list
            statistics.activeClientList = "";
            foreach (SmppClient client in this.smppClientList)
            {
                if (client != null && client.connection != null)
                {
                    if (client.connection.socket != null || client.connection.sslStream != null)
                    {
                        if (client.connection.userId != "")
                        {
                            if (statistics.activeClientList != "")
                            {
                                statistics.activeClientList += ",";
                            }
                            statistics.activeClientList += client.connection.userId + ":" + client.connection.ipNumber;

                            if (userIdList.ContainsKey(client.connection.userId))
                            {
                                userIdList[client.connection.userId]++;
                            }
                            else
                            {
                                userIdList.Add(client.connection.userId, 1);
                            }
                        }
                    }
                }
            }

            // The per-user connection counts are published to the static SmppClient.UserIdList as
            // a new dictionary that replaces the old one.
            SmppClient.UserIdList = userIdList;
            statistics.activeUsers = userIdList.Count;
            PostStatistics(PluginData.SetStatisticsToXml(statistics));
        }

        /// <summary>
        /// Creates the configuration database and starts the two writer threads on SQLite files in
        /// the connector folder. A failure opening Configuration.sqlite is logged and skipped, but
        /// errors creating the message databases reach Run's startup catch, which logs them and
        /// leaves the later startup steps undone.
        /// </summary>
        private void StartDatabaseThreads(
            string pluginDataPath)
        {
            string databaseFilename;

            try
            {
                databaseFilename = Path.Combine(
                    pluginDataPath,
                    "Configuration.sqlite");
                this.configurationDatabase = new ConfigurationDatabase(databaseFilename);
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (this.TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "", ex.Message);
                }
            }

            databaseFilename = Path.Combine(
                pluginDataPath,
                "MessageIn.sqlite");
            // messageValidity from connectorInfo is passed to both writer threads, which is why
            // configuration has to be loaded first.
            this.messageInDatabaseThread = new MessageInDatabaseThread(
                databaseFilename,
                this.connectorConfiguration.connectorInfo.messageValidity);
            this.messageInDatabaseThread.Start();

            databaseFilename = Path.Combine(
                pluginDataPath,
                "MessageOut.sqlite");
            this.messageOutDatabaseThread = new MessageOutDatabaseThread(
                databaseFilename,
                this.connectorConfiguration.connectorInfo.messageValidity);
            this.messageOutDatabaseThread.Start();
        }

        /// <summary>
        /// Signals both writer threads, then polls every 250 ms until each reports Stopped or
        /// IsTimeout reports the 30-second limit against stopTime; both waits use the same
        /// stopTime. Remaining events are flushed afterwards whether or not the threads finished.
        /// </summary>
        private void StopDatabaseThreads()
        {
            DateTime stopTime = DateTime.Now;
            TimeSpan stopTimeout = new TimeSpan(0, 0, 30);
            // Both Stop calls come before any waiting, so the two threads shut down in parallel.
            this.messageInDatabaseThread.Stop();
            this.messageOutDatabaseThread.Stop();

            while (!IsTimeout(ref stopTime, stopTimeout)
                && !this.messageInDatabaseThread.Stopped)
            {
                System.Threading.Thread.Sleep(250);
            }

            while (!IsTimeout(ref stopTime, stopTimeout)
                && !this.messageOutDatabaseThread.Stopped)
            {
                System.Threading.Thread.Sleep(250);
            }

            this.HandleMessageInDatabaseThreadEvents();
            this.HandleMessageOutDatabaseThreadEvents();
        }

        /// <summary>
        /// Copies the MessageIn writer thread's events to the host event log and its traces to the
        /// trace file, each prefixed with the database file name; traces are written only while
        /// tracing is on.
        /// </summary>
        private void HandleMessageInDatabaseThreadEvents()
        {
            List<DatabaseThreadBase.EventRecord> eventLogList = this.messageInDatabaseThread.GetEventLogList();
            if (eventLogList != null)
            {
                foreach (DatabaseThreadBase.EventRecord eventLogRecord in eventLogList)
                {
                    PostEventLog(
                        eventLogRecord.eventTime,
                        eventLogRecord.eventType,
                        "MessageIn.sqlite: " + eventLogRecord.eventString,
                        eventLogRecord.eventTrace);
                }
            }

            List<DatabaseThreadBase.TraceLogRecord> traceLogList = this.messageInDatabaseThread.GetTraceLogList();
            if (TraceLogEnabled && traceLogList != null)
            {
                foreach (DatabaseThreadBase.TraceLogRecord traceLogRecord in traceLogList)
                {
                    SaveTraceLogLine(
                        traceLogRecord.traceLogTime,
                        TraceLogType.General,
                        "MessageIn.sqlite: " + traceLogRecord.traceLog);
                }
            }
        }

        /// <summary>
        /// Same as HandleMessageInDatabaseThreadEvents, for the MessageOut writer thread.
        /// </summary>
        private void HandleMessageOutDatabaseThreadEvents()
        {
            List<DatabaseThreadBase.EventRecord> eventLogList = this.messageOutDatabaseThread.GetEventLogList();
            if (eventLogList != null)
            {
                foreach (DatabaseThreadBase.EventRecord eventLogRecord in eventLogList)
                {
                    PostEventLog(
                        eventLogRecord.eventTime,
                        eventLogRecord.eventType,
                        "MessageOut.sqlite: " + eventLogRecord.eventString,
                        eventLogRecord.eventTrace);
                }
            }

            List<DatabaseThreadBase.TraceLogRecord> traceLogList = this.messageOutDatabaseThread.GetTraceLogList();
            if (TraceLogEnabled && traceLogList != null)
            {
                foreach (DatabaseThreadBase.TraceLogRecord traceLogRecord in traceLogList)
                {
                    SaveTraceLogLine(
                        traceLogRecord.traceLogTime,
                        TraceLogType.General,
                        "MessageOut.sqlite: " + traceLogRecord.traceLog);
                }
            }
        }
    }
}
