using System.Threading;
using System.Collections;

namespace ScriptingConnector
{
	/// <summary>
	/// Keeps one ScriptingConnector, each running on its own thread, per connector id, plus at
	/// most one test run.
	/// </summary>
	public class ScriptingConnectorPluginThread : WeldadorMessageServer.IPluginThread
	{
		string manifest = "";
		ArrayList connectorThreadList = new ArrayList();

		/// <summary>
		/// Thread storage
		/// </summary>
		private class ConnectorThread
		{
			public Thread connectorThread;
			public ScriptingConnector connector;
			public string connectorId = "";
		}

		public ScriptingConnectorPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		public string Manifest
		{
			get { return manifest; }
		}

		private ConnectorThread Find(string connectorId)
		{
			foreach (ConnectorThread connectorThreadItem in connectorThreadList)
			{
				if (connectorThreadItem.connectorId == connectorId)
				{
					return connectorThreadItem;
				}
			}
			return null;
		}

		/// <summary>
		/// A second Start for an id that is already listed does nothing; only Unload frees the id.
		/// </summary>
		public void Start(string connectorId, Hashtable configuration)
		{
			if (Find(connectorId) == null)
			{
				ConnectorThread connectorThreadItem = new ConnectorThread();
				connectorThreadItem.connector = new ScriptingConnector(connectorId, configuration);
				connectorThreadItem.connectorId = connectorId;
				connectorThreadItem.connectorThread = new Thread(new ThreadStart(connectorThreadItem.connector.Run));
				connectorThreadItem.connectorThread.Start();
				connectorThreadList.Add(connectorThreadItem);
			}
		}

		/// <summary>
		/// Stop keeps the entry, so GetStatus still reaches the connector.
		/// </summary>
		public void Stop(string connectorId)
		{
			ConnectorThread connectorThreadItem = Find(connectorId);
			if (connectorThreadItem != null)
			{
				connectorThreadItem.connector.Stop();
			}
		}

		/// <summary>
		/// Requests a stop and drops the entry without waiting for the thread to end.
		/// </summary>
		public void Unload(string connectorId)
		{
			ConnectorThread connectorThreadItem = Find(connectorId);
			if (connectorThreadItem != null)
			{
				connectorThreadItem.connector.Stop();
				connectorThreadList.Remove(connectorThreadItem);
			}
		}

		/// <summary>
		/// An unknown id gives an empty table; "Stopped" only when the connector returns null.
		/// </summary>
		public Hashtable GetStatus(string connectorId)
		{
			Hashtable connectorStatus = new Hashtable();
			ConnectorThread connectorThreadItem = Find(connectorId);
			if (connectorThreadItem != null)
			{
				connectorStatus = connectorThreadItem.connector.GetStatus();
			}
			if (connectorStatus == null)
			{
				connectorStatus = new Hashtable();
				connectorStatus.Add("Status", "Stopped");
			}
			return connectorStatus;
		}

		public void PostMessageList(string connectorId, ArrayList messageList)
		{
			ConnectorThread connectorThreadItem = Find(connectorId);
			if (connectorThreadItem != null)
			{
				connectorThreadItem.connector.PostMessageListToThread(messageList);
			}
		}

		/// <summary>
		/// Null when no connector has this id or nothing is queued.
		/// </summary>
		public ArrayList PeekMessageList(string connectorId, int maxMessages)
		{
			ConnectorThread connectorThreadItem = Find(connectorId);
			if (connectorThreadItem != null)
			{
				return connectorThreadItem.connector.PeekMessageListFromThread(maxMessages);
			}
			return null;
		}

		ScriptingConnectorTest dummyConnectorTest = null;
		Thread dummyConnectorTestThread = null;

		public void StartTest(Hashtable testCommand)
		{
			dummyConnectorTest = new ScriptingConnectorTest(testCommand);
			dummyConnectorTestThread = new Thread(new ThreadStart(dummyConnectorTest.Run));
			dummyConnectorTestThread.Start();
		}

		/// <summary>
		/// Null while no test exists.
		/// </summary>
		public ArrayList PeekTestMessageList(int maxMessages)
		{
			ArrayList messageList = null;
			if (dummyConnectorTest != null)
			{
				messageList = dummyConnectorTest.PeekMessageListFromThread(maxMessages);
			}
			return messageList;
		}

		public void UnloadTest()
		{
			if (dummyConnectorTest != null)
			{
				dummyConnectorTest.Stop();
			}
			dummyConnectorTest = null;
			dummyConnectorTestThread = null;
		}
	}
}
