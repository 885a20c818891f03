/*
 * Keeps application settings and named scripts in one SQLite file, each in its own two-column
 * table, Configuration and Scripts. The constructor builds one connection string that every method
 * reuses. When asked to create, it opens the file so SQLite creates it, creates both tables, seeds
 * a DatabaseId entry, and on Windows gives the built-in Users group modify rights on a file it
 * just created. Each method opens and closes its own connection, so no connection is kept between
 * calls. The setters look up the rowid first and then update or insert, and the getters return the
 * caller's default when no row matches.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace HTTPGateway
{
    public class Database
    {
        /// <summary>
        /// Shared by every method; its FailIfMissing flag decides whether opening a missing file
        /// creates it or throws.
        /// </summary>
        private string databaseconnectionString;
        /// <summary>
        /// True only when creation was requested and the file did not exist before the constructor
        /// ran; exposed through IsDatabaseCreated.
        /// </summary>
        private bool fileCreated;

        // Constructor.
        public Database(string databaseName, bool createIfNotExists)
        {
            // If createIfNotExists is true, configure the connction to create if the database doesn't exist.
            // If createIfNotExists is false, configure the connection to fail if the database doesn't exist.
            if (createIfNotExists)
            {
                databaseconnectionString = "Data Source=" + databaseName + ";FailIfMissing=false";
                // Must be read before CreateDatabase, because opening the connection creates the
                // file and File.Exists would then be true.
                fileCreated = !File.Exists(databaseName);
                // Relies on the connection string having been set just above.
                CreateDatabase();
                if (fileCreated)
                {
                    // Add the built-in users group as users that are able to access and modify the database file.
                    // Mono has no Windows access control lists: there the file keeps its mode bits.
                    try
                    {
                    FileSecurity fileSecurity = File.GetAccessControl(databaseName);
                    // Grants Modify to the well-known Users group; a null domain SID is accepted
                    // for built-in accounts.
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                    File.SetAccessControl(databaseName, fileSecurity);
                    }
                    catch (PlatformNotSupportedException)
                    {
                    }
                }
            }
            else
            {
                // No tables are created on this path, so the existing file must already contain
                // Configuration and Scripts or later queries fail.
                databaseconnectionString = "Data Source=" + databaseName + ";FailIfMissing=true;";
            }
        }

        // Property that indicates if the database wasn't there and was just created.
        public bool IsDatabaseCreated
        {
            get
            {
                return (fileCreated);
            }
        }

        // Stores a script in the database.
        public void SetScript(string scriptName, string script)
        {
            // Stays null when no row has this script name, which selects the insert branch below.
            object rowId = null;
            using (SQLiteConnection connection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                {
                    connection.Open();
                    queryCommand.CommandText = "SELECT rowid FROM Scripts WHERE ScriptName=@SCRIPTNAME";
                    queryCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // query matches nothing.
                    rowId = queryCommand.ExecuteScalar();
                }
                if (rowId != null)
                {
                    using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                    {
                        // Rewrites the row found above in place, so a name keeps a single row
                        // rather than gaining a duplicate.
                        queryCommand.CommandText = "UPDATE Scripts SET ScriptName=@SCRIPTNAME,Script=@SCRIPT WHERE rowid=@ID";
                        queryCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                        queryCommand.Parameters.AddWithValue("@SCRIPT", script);
                        queryCommand.Parameters.AddWithValue("@ID", rowId.ToString());
                        queryCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                    {
                        queryCommand.CommandText = "INSERT INTO Scripts (ScriptName, Script) VALUES (@SCRIPTNAME,@SCRIPT)";
                        queryCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                        queryCommand.Parameters.AddWithValue("@SCRIPT", script);
                        queryCommand.ExecuteNonQuery();
                    }
                }
            }
        }
        
        // Gets a script in the database.
        public string GetScript(string scriptName, string defaultScript)
        {
            // Returned unchanged when no row matches the name.
            string script = defaultScript;
            using (SQLiteConnection connection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                {
                    connection.Open();
                    queryCommand.CommandText = "SELECT Script FROM Scripts WHERE ScriptName=@SCRIPTNAME";
                    queryCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                    using (SQLiteDataReader queryReader = queryCommand.ExecuteReader())
                    {
                        using (DataTable queryTable = new DataTable())
                        {
                            // The table loads every matching row, but only the first row's first
                            // column is read; with the UNIQUE column from CreateDatabase there is
                            // at most one.
                            queryTable.Load(queryReader);
                            if (queryTable.Rows.Count > 0)
                            {
                                // A stored NULL comes back as DBNull, whose ToString gives an
                                // empty string rather than the default.
                                script = queryTable.Rows[0].ItemArray[0].ToString();
                            }
                        }
                    }
                }
            }
            return (script);
        }

        // Stores a configuration string option in the database.
        public void SetConfigurationString(string Key, string Value)
		{
            // Stays null when the key is absent, so the insert branch runs.
            object rowId = null;
            using (SQLiteConnection connection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                {
                    connection.Open();
                    queryCommand.CommandText = "SELECT rowid FROM Configuration WHERE OptionKey=@KEY";
                    queryCommand.Parameters.AddWithValue("@KEY", Key);
                    rowId = queryCommand.ExecuteScalar();
                }
                if (rowId != null)
                {
                    using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                    {
                        // Refers to the table by a lowercase name; SQLite matches table names
                        // without regard to case, so this is the same Configuration table.
                        queryCommand.CommandText = "UPDATE configuration SET OptionKey=@KEY,OptionValue=@VALUE WHERE rowid=@ID";
                        queryCommand.Parameters.AddWithValue("@KEY", Key);
                        queryCommand.Parameters.AddWithValue("@VALUE", Value);
                        queryCommand.Parameters.AddWithValue("@ID", rowId.ToString());
                        queryCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                    {
                        queryCommand.CommandText = "INSERT INTO Configuration (OptionKey, OptionValue) VALUES (@KEY,@VALUE)";
                        queryCommand.Parameters.AddWithValue("@KEY", Key);
                        queryCommand.Parameters.AddWithValue("@VALUE", Value);
                        queryCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        // Gets a configuration string option from the database.
        public string GetConfigurationString(string Key, string Default)
		{
            // Returned when the key has no row; a stored NULL instead yields an empty string.
            string value = Default;
            using (SQLiteConnection connection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                {
                    connection.Open();
                    queryCommand.CommandText = "SELECT optionvalue FROM Configuration WHERE OptionKey=@KEY";
                    queryCommand.Parameters.AddWithValue("@KEY", Key);
                    using (SQLiteDataReader queryReader = queryCommand.ExecuteReader())
                    {
                        using (DataTable queryTable = new DataTable())
                        {
                            queryTable.Load(queryReader);
                            if (queryTable.Rows.Count > 0)
                            {
                                // Only the first matching row is used; OptionKey is UNIQUE when
                                // the table comes from CreateDatabase.
                                value = queryTable.Rows[0].ItemArray[0].ToString();
                            }
                        }
                    }
                }
            }
            return (value);
        }

        // Create the minimal database structure if the database doesn't exist.
        private void CreateDatabase()
        {
            // Opened with FailIfMissing=false here, so opening creates an empty file if none
            // exists.
            using (SQLiteConnection connection = new SQLiteConnection(databaseconnectionString))
            {
                connection.Open();
                using (SQLiteCommand queryCommand = new SQLiteCommand(connection))
                {
                    // IF NOT EXISTS lets this run against an existing file without error and
                    // without touching its data.
                    queryCommand.CommandText = "CREATE TABLE IF NOT EXISTS Configuration (OptionKey TEXT UNIQUE, OptionValue TEXT)";
                    queryCommand.ExecuteNonQuery();
                    queryCommand.CommandText = "CREATE TABLE IF NOT EXISTS Scripts (ScriptName TEXT UNIQUE, Script TEXT)";
                    queryCommand.ExecuteNonQuery();
                }
            }

            // Make sure the default configuration is filled in.
            if (GetConfigurationString("DatabaseId", "") == "")
            {
                // Runs only when DatabaseId is missing or empty, so an existing id is kept; the
                // value is the current local time in 100-nanosecond ticks, written as a decimal
                // string.
                SetConfigurationString("DatabaseId", DateTime.Now.Ticks.ToString());
            }
        }
    }
}
