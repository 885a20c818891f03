/*
 * Runs one SQLConnector per connector id, each on its own thread started on the connector's Run,
 * and forwards the host's calls to it by id. An unknown id makes Stop, Unload and PostMessageList
 * do nothing and makes PeekMessageList return null. Stop leaves the entry in the list, so a later
 * Start with that id does nothing. Only after Unload, which also stops the connector, does Start
 * build a new one.
 */
using System.Collections;
using WeldadorMessageServer;
using Weldador;
using System.Threading;

namespace SQLConnector
{
	/// <summary>
	/// Hosts the SQL connector workers for the message server: one thread per connector id. The
	/// connector has no test run.
	/// </summary>
	public class SQLConnectorPluginThread : IPluginThread
	{
		private string manifest = "";

		/// <summary>
		/// Entries are added only by Start and removed only by Unload, and Start's Find check keeps
		/// one entry per id.
		/// </summary>
		private ArrayList connectorThreadList = new ArrayList();

		private class ConnectorThread
		{
			public Thread connectorThread;
			public SQLConnector connector;
			public string connectorId = "";
		}

		public SQLConnectorPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		/// <summary>
		/// Linear search that returns the first entry with this id, or null.
		/// </summary>
		private ConnectorThread Find(string connectorId)
		{
			foreach (ConnectorThread connectorThread in connectorThreadList)
			{
				if (connectorThread.connectorId == connectorId)
				{
					return connectorThread;
				}
			}
			return null;
		}

		#region IPluginThread Members

		public string Manifest
		{
			get { return manifest; }
		}

		/// <summary>
		/// A second Start for a running id does nothing.
		/// </summary>
		public void Start(string connectorId, Hashtable configuration)
		{
			if (Find(connectorId) == null)
			{
				ConnectorThread connectorThread = new ConnectorThread();
				connectorThread.connector = new SQLConnector(connectorId, configuration);
				connectorThread.connectorId = connectorId;
				// Neither Stop nor Unload waits for this thread; they only call the connector's
				// Stop.
				connectorThread.connectorThread = new Thread(new ThreadStart(connectorThread.connector.Run));
				connectorThread.connectorThread.Start();
				connectorThreadList.Add(connectorThread);
			}
		}

		public void Stop(string connectorId)
		{
			ConnectorThread connectorThread = Find(connectorId);
			if (connectorThread != null)
			{
				connectorThread.connector.Stop();
			}
		}

		public void Unload(string connectorId)
		{
			ConnectorThread connectorThread = Find(connectorId);
			if (connectorThread != null)
			{
				connectorThread.connector.Stop();
				connectorThreadList.Remove(connectorThread);
			}
		}

		public Hashtable GetStatus(string connectorId)
		{
			ConnectorThread connectorThread = Find(connectorId);
			// An unknown id yields an empty table, not Stopped. The Stopped entry is added only
			// when a listed connector's GetStatus returns null.
			Hashtable status = connectorThread == null ? new Hashtable() : connectorThread.connector.GetStatus();
			if (status == null)
			{
				status = new Hashtable();
				status.Add("Status", "Stopped");
			}
			return status;
		}

		public void PostMessageList(string connectorId, ArrayList messageList)
		{
			ConnectorThread connectorThread = Find(connectorId);
			if (connectorThread != null)
			{
				connectorThread.connector.PostMessageListToThread(messageList);
			}
		}

		public ArrayList PeekMessageList(string connectorId, int maxMessages)
		{
			ConnectorThread connectorThread = Find(connectorId);
			return connectorThread == null ? null : connectorThread.connector.PeekMessageListFromThread(maxMessages);
		}

		public void StartTest(Hashtable testCommand)
		{
		}

		public ArrayList PeekTestMessageList(int maxMessages)
		{
			return null;
		}

		public void UnloadTest()
		{
		}

		#endregion
	}
}
