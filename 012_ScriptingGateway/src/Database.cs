/*
 * Stores script text per script name and configuration strings per option key in a SQLite file.
 * The constructor builds one of two connection strings. One lets SQLite create the file, after
 * which the constructor creates both tables and a DatabaseId entry. The other makes every later
 * open fail when the file is missing. The class keeps only that string and a flag, and each public
 * method opens its own connection, runs its commands and closes it, so calls may come in any order
 * after construction. The setters look up an existing rowid first, then update that row or insert
 * a new one.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Data;
using System.IO;
using System.Data.SQLite;

namespace Weldador
{
    /// <summary>
    /// A class that's responsible for creating the database file (SQLite).
    /// </summary>
    public class Database
    {
        #region Private members

        /// <summary>
        /// Built once by the constructor; every method opens a fresh connection from it, so no
        /// connection stays open between calls.
        /// </summary>
        string databaseconnectionString = "";
        /// <summary>
        /// True only when createIfNotExists was set and the file did not exist before
        /// CreateDatabase ran; stays false in the FailIfMissing=true mode.
        /// </summary>
        bool fileCreated;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="databaseName">Filename to SQLite database</param>
        /// <param name="createIfNotExists">Create database tables if database does not exist</param>
        public Database(string databaseName, bool createIfNotExists)
        {
            // In this branch the tables are created right away, so the file exists by the time the
            // constructor returns.
            if (createIfNotExists)
            {
                databaseconnectionString = "Data Source=" + databaseName + ";FailIfMissing=false";
                // Checked before CreateDatabase because opening with FailIfMissing=false creates
                // the file; checking afterwards would always find it present.
                fileCreated = !File.Exists(databaseName);
                this.CreateDatabase();
                if (fileCreated)
                {
                    // Mono has no Windows file ACLs; there the file keeps the rights it was created with.
                    try
                    {
                        // Adds an allow rule granting Modify to the built-in Users group, so
                        // accounts other than the creating one can write the file; only a freshly
                        // created file gets this, and existing files keep their ACLs.
                        FileSecurity fs = File.GetAccessControl(databaseName);
                        fs.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                        File.SetAccessControl(databaseName, fs);
                    }
                    catch (PlatformNotSupportedException)
                    {
                    }
                }
            }
            else
            {
                // Nothing is opened here, so a missing file shows up only as an exception from the
                // first method that opens a connection.
                databaseconnectionString = "Data Source=" + databaseName + ";FailIfMissing=true;";
            }
        }

        /// <summary>
        /// Is the database file new (empty)?
        /// </summary>
        public bool IsDatabaseCreated
        {
            get
            {
                return fileCreated;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Upserts the script text under scriptName. The lookup returns a matching rowid or null,
        /// and that decides between UPDATE and INSERT. The connection opened for the lookup is
        /// reused by the second command and closed when the outer using ends.
        /// </summary>
        public void SetScript(string scriptName, string script)
        {
            using (SQLiteConnection sqlConnection = new SQLiteConnection(databaseconnectionString))
            {
                object Id = null;
                using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                {
                    sqlConnection.Open();

                    sqlCommand.CommandText = "SELECT rowid FROM Scripts WHERE ScriptName=@SCRIPTNAME";
                    sqlCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                    Id = sqlCommand.ExecuteScalar();
                }
                // ExecuteScalar yields null when no row has this name, which leads to the insert
                // branch.
                if (Id != null)
                {
                    // Update existing script
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                    {
                        sqlCommand.CommandText = "UPDATE Scripts SET ScriptName=@SCRIPTNAME,Script=@SCRIPT WHERE rowid=@ID";
                        sqlCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                        sqlCommand.Parameters.AddWithValue("@SCRIPT", script);
                        // The rowid found by the lookup is passed back in its string form.
                        sqlCommand.Parameters.AddWithValue("@ID", Id.ToString());
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Add new script
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                    {
                        sqlCommand.CommandText = "INSERT INTO Scripts (ScriptName, Script) VALUES (@SCRIPTNAME,@SCRIPT)";
                        sqlCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                        sqlCommand.Parameters.AddWithValue("@SCRIPT", script);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns defaultScript only when no row has this name; otherwise it returns the first
        /// row's Script value as a string. A NULL Script column comes back as an empty string,
        /// because DBNull converts to "", not as the default.
        /// </summary>
        public string GetScript(string scriptName, string defaultScript)
        {
            string ret = defaultScript;

            using (SQLiteConnection sqlConnection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                {
                    sqlConnection.Open();

                    sqlCommand.CommandText = "SELECT Script FROM Scripts WHERE ScriptName=@SCRIPTNAME";
                    sqlCommand.Parameters.AddWithValue("@SCRIPTNAME", scriptName);
                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                    {
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(reader);
                            if (dt.Rows.Count > 0)
                            {
                                ret = dt.Rows[0].ItemArray[0].ToString();
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same lookup-then-update-or-insert pattern as SetScript, applied to the Configuration
        /// table keyed by OptionKey.
        /// </summary>
        public void SetConfigurationString(string Key, string Value)
        {
            using (SQLiteConnection sqlConnection = new SQLiteConnection(databaseconnectionString))
            {
                object Id=null;
                using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                {
                    sqlConnection.Open();

                    sqlCommand.CommandText = "SELECT rowid FROM Configuration WHERE OptionKey=@KEY";
                    sqlCommand.Parameters.AddWithValue("@KEY", Key);
                    Id = sqlCommand.ExecuteScalar();
                }
                if (Id != null)
                {
                    // Update existing key
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                    {
                        sqlCommand.CommandText = "UPDATE configuration SET OptionKey=@KEY,OptionValue=@VALUE WHERE rowid=@ID";
                        sqlCommand.Parameters.AddWithValue("@KEY", Key);
                        sqlCommand.Parameters.AddWithValue("@VALUE", Value);
                        sqlCommand.Parameters.AddWithValue("@ID", Id.ToString());
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Add new option
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                    {
                        sqlCommand.CommandText = "INSERT INTO Configuration (OptionKey, OptionValue) VALUES (@KEY,@VALUE)";
                        sqlCommand.Parameters.AddWithValue("@KEY", Key);
                        sqlCommand.Parameters.AddWithValue("@VALUE", Value);
                        sqlCommand.ExecuteNonQuery();
                    }

                }
            }
        }

        /// <summary>
        /// As with GetScript, Default is returned only when no row matches Key. For example,
        /// GetConfigurationString("DatabaseId", "") yields "" on a fresh file and the stored tick
        /// string afterwards.
        /// </summary>
        public string GetConfigurationString(string Key, string Default)
        {
            string ret = Default;

            using (SQLiteConnection sqlConnection = new SQLiteConnection(databaseconnectionString))
            {
                using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                {
                    sqlConnection.Open();

                    sqlCommand.CommandText = "SELECT optionvalue FROM Configuration WHERE OptionKey=@KEY";
                    sqlCommand.Parameters.AddWithValue("@KEY", Key);
                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                    {
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(reader);
                            if (dt.Rows.Count > 0)
                            {
                                ret = dt.Rows[0].ItemArray[0].ToString();
                            }
                        }
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called only from the constructor in create mode. CREATE TABLE IF NOT EXISTS makes it
        /// harmless on an existing file, and the UNIQUE constraints allow at most one row per
        /// option key and per script name.
        /// </summary>
        private void CreateDatabase()
        {
            using (SQLiteConnection sqlConnection = new SQLiteConnection(databaseconnectionString))
            {
                sqlConnection.Open();

                using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
                {
                    sqlCommand.CommandText = "CREATE TABLE IF NOT EXISTS Configuration (OptionKey TEXT UNIQUE, OptionValue TEXT)";
                    sqlCommand.ExecuteNonQuery();

                    sqlCommand.CommandText = "CREATE TABLE IF NOT EXISTS Scripts (ScriptName TEXT UNIQUE, Script TEXT)";
                    sqlCommand.ExecuteNonQuery();
                }
            }
            // The current DateTime ticks are stored only when reading DatabaseId yields the empty
            // default, so reopening an existing file keeps the id it already has.
            if (GetConfigurationString("DatabaseId", "") == "")
            {
                this.SetConfigurationString("DatabaseId", DateTime.Now.Ticks.ToString());
            }
        }
        #endregion
    }
}
