using System.Collections;
using System.Data.SQLite;
using System.IO;

namespace Weldador
{
    /// <summary>
    /// The information database of the installation (an SQLite file, read only): the provider
    /// scripts of the HTTP gateway (table HttpGatewayScripts: Name, Script) and the GSM networks by
    /// operator code (table GsmNetworks: OperatorCode, OperatorName, Country, Smsc). Where the file
    /// is missing it holds nothing.
    /// </summary>
    public class InfoDatabase
    {
        public class HTTPGatewayScript
        {
            public string name;

            public override string ToString() { return name; }
        }

        public class GSMNetworkRecord
        {
            public string operatorName;
            public string country;
            public string smsC;
        }

        private readonly string databaseName;

        public InfoDatabase(string databaseName)
        {
            this.databaseName = databaseName;
        }

        public ArrayList GetHttpGatewayScriptNameList()
        {
            ArrayList nameList = new ArrayList();
            Query("SELECT Name FROM HttpGatewayScripts ORDER BY Name", "", reader =>
            {
                HTTPGatewayScript script = new HTTPGatewayScript();
                script.name = reader["Name"].ToString();
                nameList.Add(script);
            });
            return nameList;
        }

        /// <summary>The script of that name, or "" when there is none.</summary>
        public string GetHttpGatewayScript(string name)
        {
            string script = "";
            Query("SELECT Script FROM HttpGatewayScripts WHERE Name=@VALUE", name, reader => script = reader["Script"].ToString());
            return script;
        }

        /// <summary>The network of that operator code (MCC and MNC), or null when there is none.</summary>
        public GSMNetworkRecord GetGSMNetworkRecord(string operatorCode)
        {
            GSMNetworkRecord record = null;
            Query("SELECT OperatorName, Country, Smsc FROM GsmNetworks WHERE OperatorCode=@VALUE", operatorCode, reader =>
            {
                record = new GSMNetworkRecord();
                record.operatorName = reader["OperatorName"].ToString();
                record.country = reader["Country"].ToString();
                record.smsC = reader["Smsc"].ToString();
            });
            return record;
        }

        private void Query(string sql, string value, System.Action<SQLiteDataReader> readRow)
        {
            if (!File.Exists(databaseName))
            {
                return;
            }
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databaseName + ";FailIfMissing=true;Read Only=true"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@VALUE", value);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            readRow(reader);
                        }
                    }
                }
            }
        }
    }
}
