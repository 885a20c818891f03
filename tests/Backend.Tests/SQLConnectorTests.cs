/*
 * Runs the SQL connector plug-in against two database servers over ODBC. The static field's
 * initializer runs a script that starts the servers. Each job test creates tables under its own
 * prefix, seeds outgoing rows, and starts SQLConnectorPluginThread with an XML configuration that
 * maps the tables' columns. It then checks both the packets the connector posts and the rows it
 * writes back. MessageOutResult, MessageOutResultUpdate and MessageIn packets posted to the
 * harness must turn into log and incoming rows, polled with WaitUntil. The last test checks that
 * an unusable connection string yields a database error status and an EventLog packet.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The SQL connector through SQLConnectorPluginThread, on MariaDB and PostgreSQL over ODBC.
    /// tests/start-databases.sh starts both servers once.
    /// </summary>
    public class SQLConnectorTests
    {
        /// <summary>
        /// ODBC connection strings for the local servers; the driver names must match ODBC drivers
        /// installed on the machine.
        /// </summary>
        private const string MariaDb = "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Database=backend;Uid=backend;Pwd=backend;";
        private const string PostgreSql = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=backend;Uid=backend;Pwd=backend;";
        private static readonly object started = StartDatabases();

        /// <summary>
        /// Runs start-databases.sh, found two levels above the output folder, and waits up to 120 s
        /// for it. The path is quoted so bash receives a folder name with spaces as one argument.
        /// </summary>
        private static object StartDatabases()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "start-databases.sh");
            using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
                process.WaitForExit(120000);
            return new object();
        }

        /// <summary>
        /// Opens a new connection for each statement. The values bind by position to the '?'
        /// markers, because ODBC parameters are positional and the "?" names play no part.
        /// </summary>
        private static void Execute(string connectionString, string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                using (OdbcCommand command = new OdbcCommand(sql, connection))
                {
                    foreach (object value in values)
                        command.Parameters.AddWithValue("?", value);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Works like Execute but returns the first column of the first row. It returns null when
        /// the query finds no row and DBNull.Value when the column is SQL NULL.
        /// </summary>
        private static object Scalar(string connectionString, string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                using (OdbcCommand command = new OdbcCommand(sql, connection))
                {
                    foreach (object value in values)
                        command.Parameters.AddWithValue("?", value);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Polls the condition every 200 ms for about 20 s, then throws a TimeoutException whose
        /// message names what was awaited.
        /// </summary>
        private static void WaitUntil(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(what);
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The SMSOut, SMSIn and Log settings map the columns of the three prefixed tables. flavor
        /// and removeAfterSend are the only settings that differ between the two databases.
        /// </summary>
        private static string Configuration(string connectionString, string flavor, string prefix, bool removeAfterSend)
        {
            // On sent rows, SMSOut.Change and ChangeTo set IsRead to 1 when RemoveAfterSend is 0.
            // The whitelist holds three numbers, one per line, leaving +15550006 out.
            string[] settings = {
                "DatabaseType", "2", "ConnectionString", connectionString, "QueryInterval", "1", "DatabaseUpdateInterval", "1",
                "SQLFlavor", flavor, "MaximumBatchSize", "50", "LockMessageOutTable", "1", "HandleSchedulingInDatabase", "1",
                "SMSOut.Enabled", "1", "SMSOut.TableName", prefix + "_out", "SMSOut.Index", "Id", "SMSOut.To", "ToAddress",
                "SMSOut.Text", "Body", "SMSOut.From", "FromAddress", "SMSOut.MessageType", "MessageType", "SMSOut.Priority", "Priority",
                "SMSOut.Scheduled", "Scheduled", "SMSOut.RemoveAfterSend", removeAfterSend ? "1" : "0", "SMSOut.Change", "IsRead", "SMSOut.ChangeTo", "1",
                "SMSIn.Enabled", "1", "SMSIn.TableName", prefix + "_in", "SMSIn.From", "FromAddress", "SMSIn.To", "ToAddress",
                "SMSIn.Text", "Body", "SMSIn.ReceiveTime", "ReceiveTime",
                "Log.Enabled", "1", "Log.TableName", prefix + "_log", "Log.Index", "Id", "Log.SendTime", "SendTime", "Log.StatusCode", "StatusCode",
                "Log.To", "ToAddress", "Log.Text", "Body", "Log.MessageId", "MessageId", "Log.StatusText", "StatusText", "Log.ReceiveTime", "ReceiveTime",
                "NumberWhiteList", "+15550001\n+15550002\n+15550003" };
            System.Text.StringBuilder info = new System.Text.StringBuilder();
            // Settings come in pairs: an even index is the element name and the next one its
            // value, escaped so that characters such as '&' or '<' in a connection string stay
            // valid XML.
            for (int i = 0; i < settings.Length; i += 2)
                info.Append("<" + settings[i] + ">" + System.Security.SecurityElement.Escape(settings[i + 1]) + "</" + settings[i] + ">");
            // The connector is given an empty GatewayList.
            return "<Connector Name=\"sql\" Type=\"SQLConnector\" Id=\"sql\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>" +
                "<GatewayList/><ConnectorInfo>" + info + "</ConnectorInfo></Connector>";
        }

        /// <summary>
        /// Drops any leftover tables first, then creates the three. autoIncrement and timestamp
        /// carry the column types that differ between the databases, e.g. SERIAL PRIMARY KEY and
        /// TIMESTAMP.
        /// </summary>
        private static void CreateTables(string connectionString, string prefix, string autoIncrement, string timestamp)
        {
            foreach (string table in new[] { "_out", "_in", "_log" })
                Execute(connectionString, "DROP TABLE IF EXISTS " + prefix + table);
            Execute(connectionString, "CREATE TABLE " + prefix + "_out (Id " + autoIncrement + ", ToAddress VARCHAR(200), FromAddress VARCHAR(80), Body VARCHAR(500), MessageType VARCHAR(40), Priority INT, Scheduled " + timestamp + " NULL, IsRead VARCHAR(10) NULL)");
            Execute(connectionString, "CREATE TABLE " + prefix + "_in (Id " + autoIncrement + ", FromAddress VARCHAR(80), ToAddress VARCHAR(80), Body VARCHAR(500), ReceiveTime " + timestamp + " NULL)");
            Execute(connectionString, "CREATE TABLE " + prefix + "_log (Id " + autoIncrement + ", SendTime " + timestamp + " NULL, StatusCode INT, ToAddress VARCHAR(80), Body VARCHAR(500), MessageId VARCHAR(80), StatusText VARCHAR(80), ReceiveTime " + timestamp + " NULL)");
        }

        /// <summary>Runs every job of the connector against one database.</summary>
        private static void RunJobs(string connectionString, string flavor, string prefix, bool removeAfterSend, string autoIncrement, string timestamp)
        {
            // Tables of their own, so that test runs side by side on one machine don't meet.
            prefix += "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            CreateTables(connectionString, prefix, autoIncrement, timestamp);
            // Three outgoing rows go in. The first is due now with two receivers split by ';', the
            // second is scheduled a day ahead, and the third goes to a number not on the
            // whitelist.
            Execute(connectionString, "INSERT INTO " + prefix + "_out (ToAddress, FromAddress, Body, MessageType, Priority) VALUES (?, ?, ?, ?, ?)",
                "+15550001;+15550002", "+15559999", "Hello", "sms.text", 1);
            Execute(connectionString, "INSERT INTO " + prefix + "_out (ToAddress, FromAddress, Body, MessageType, Priority, Scheduled) VALUES (?, ?, ?, ?, ?, ?)",
                "+15550003", "+15559999", "Later", "sms.text", 1, DateTime.Now.AddDays(1));
            Execute(connectionString, "INSERT INTO " + prefix + "_out (ToAddress, FromAddress, Body, MessageType, Priority) VALUES (?, ?, ?, ?, ?)",
                "+15550006", "+15559999", "Not on the whitelist", "sms.text", 1);

            using (PluginHarness host = new PluginHarness(new SQLConnector.SQLConnectorPluginThread(), prefix))
            {
                host.Start(Configuration(connectionString, flavor, prefix, removeAfterSend), "ConnectorName");

                // One MessageOut per receiver of the due row; the scheduled row waits, and the
                // number missing from the whitelist gets none.
                Hashtable first = host.WaitFor(p => (string)p["PacketName"] == "MessageOut" && (string)p["To"] == "+15550001");
                Hashtable second = host.WaitFor(p => (string)p["PacketName"] == "MessageOut" && (string)p["To"] == "+15550002");
                Assert.Equal("Hello", first["Message"]);
                Assert.Equal("sms.text", second["MessageType"]);
                // The pause gives the connector more than one query interval of 1 s in which it
                // could wrongly pick up the other two rows, before their absence is asserted.
                System.Threading.Thread.Sleep(1500);
                Assert.DoesNotContain(host.Seen, p => (string)p["PacketName"] == "MessageOut" && (string)p["To"] == "+15550003");
                Assert.DoesNotContain(host.Seen, p => (string)p["PacketName"] == "MessageOut" && (string)p["To"] == "+15550006");
                // Three rows went in. A count of one means both the sent row and the row to the
                // unlisted number were deleted, leaving only the scheduled one.
                if (removeAfterSend)
                    Assert.Equal(1L, Convert.ToInt64(Scalar(connectionString, "SELECT COUNT(*) FROM " + prefix + "_out")));
                else
                    Assert.Equal("1", Scalar(connectionString, "SELECT IsRead FROM " + prefix + "_out WHERE Body = ?", "Hello"));
                // The scheduled row is untouched: its IsRead is still SQL NULL, which
                // ExecuteScalar returns as DBNull.Value.
                Assert.Equal(DBNull.Value, Scalar(connectionString, "SELECT IsRead FROM " + prefix + "_out WHERE Body = ?", "Later"));

                // A send result is logged, and its update changes the logged status.
                host.Post(PluginHarness.Packet("PacketName", "MessageOutResult", "To", "+15550001", "Message", "Hello", "MessageId", "id-1",
                    "StatusCode", "200", "StatusText", "Sent", "MessageGuid", (string)first["MessageGuid"]));
                // Scalar returns null until the log row exists, so this waits for the insert
                // before its status is read.
                WaitUntil(() => Scalar(connectionString, "SELECT StatusCode FROM " + prefix + "_log WHERE MessageId = ?", "id-1") != null, "log row");
                Assert.Equal(200L, Convert.ToInt64(Scalar(connectionString, "SELECT StatusCode FROM " + prefix + "_log WHERE MessageId = ?", "id-1")));
                // The update names only the MessageId, and that alone matches it to the logged
                // row.
                host.Post(PluginHarness.Packet("PacketName", "MessageOutResultUpdate", "MessageId", "id-1", "StatusCode", "201", "StatusText", "Delivered"));
                WaitUntil(() => Convert.ToInt64(Scalar(connectionString, "SELECT StatusCode FROM " + prefix + "_log WHERE MessageId = ?", "id-1")) == 201, "updated log row");

                // A received message is inserted into the incoming table.
                host.Post(PluginHarness.Packet("PacketName", "MessageIn", "From", "+15550004", "To", "+15559999", "Message", "Reply"));
                WaitUntil(() => Scalar(connectionString, "SELECT Body FROM " + prefix + "_in WHERE FromAddress = ?", "+15550004") != null, "incoming row");
                Assert.Equal("Reply", Scalar(connectionString, "SELECT Body FROM " + prefix + "_in WHERE FromAddress = ?", "+15550004"));
            }
            foreach (string table in new[] { "_out", "_in", "_log" })
                Execute(connectionString, "DROP TABLE " + prefix + table);
        }

        [Fact]
        public void MariaDbMarksSentRowsLogsResultsAndStoresIncomingMessages()
        {
            // Flavor 3 without RemoveAfterSend, so sent rows stay and are marked with IsRead = 1.
            RunJobs(MariaDb, "3", "mariadb_jobs", false, "INT AUTO_INCREMENT PRIMARY KEY", "DATETIME");
        }

        [Fact]
        public void PostgreSqlDeletesSentRowsLogsResultsAndStoresIncomingMessages()
        {
            // Flavor 0 with RemoveAfterSend, so sent rows are deleted from the outgoing table.
            RunJobs(PostgreSql, "0", "postgres_jobs", true, "SERIAL PRIMARY KEY", "TIMESTAMP");
        }

        [Fact]
        public void ABadConnectionStringGivesAnErrorStatusAndEventLog()
        {
            using (PluginHarness host = new PluginHarness(new SQLConnector.SQLConnectorPluginThread(), "sql-bad"))
            {
                // No ODBC driver by this name exists, so opening the connection fails, and the
                // connector must post Status.DatabaseError followed by an EventLog packet.
                host.Start(Configuration("Driver={No Such Driver};Server=127.0.0.1", "3", "bad", false), "ConnectorName");
                host.WaitFor(p => (string)p["PacketName"] == "Status" && (string)p["Status"] == "Status.DatabaseError");
                host.WaitFor("EventLog");
            }
        }
    }
}
