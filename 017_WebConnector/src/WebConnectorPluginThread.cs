/*
 * Keeps one WebConnector worker per connector id, each running its Run method on its own thread,
 * and forwards the host's calls to the worker with the matching id. Every method searches
 * connectorThreadList linearly by id. An unknown id makes a call do nothing, or return null or an
 * empty status. A single WebConnectorTest runs on a separate thread from StartTest until
 * UnloadTest stops it.
 */
using System.Collections;
using WeldadorMessageServer;
using Weldador;
using System.Threading;

namespace WebConnector
{
	/// <summary>
	/// Hosts the Web Connector workers for the message server: one thread per connector id, plus at
	/// most one test run at a time.
	/// </summary>
	public class WebConnectorPluginThread : IPluginThread
	{
		/// <summary>
		/// The current test run. It is null when no test was started or after UnloadTest, and
		/// PeekTestMessageList checks for that.
		/// </summary>
		WebConnectorTest WebConnectorTest;

		Thread WebConnectorTestThread;

		private string manifest = "";

		/// <summary>
		/// Holds ConnectorThread entries, at most one per id, since Start skips ids already
		/// present.
		/// </summary>
		private ArrayList connectorThreadList = new ArrayList();

		/// <summary>
		/// Pairs a worker with its thread and id. The connector is stored as object and cast back
		/// to WebConnector wherever it is used.
		/// </summary>
		private class ConnectorThread
		{
			public Thread connectorThread;
			public object connector;
			public string connectorId = "";
		}

		public WebConnectorPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		#region IPluginThread Members

		public string Manifest
		{
			get { return manifest; }
		}

		public void Start(string connectorId, Hashtable configuration)
		{
			int i;
			ConnectorThread connectorThread;
			WebConnector connector;
			bool found = false;
			for (i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					found = true;
					break;
				}
			}

			// A second Start for an id already in the list does nothing and ignores its
			// configuration, even when that worker was stopped by Stop.
			if (!found)
			{
				connector = new WebConnector(connectorId, configuration);
				connectorThread = new ConnectorThread();
				connectorThread.connector = connector;
				connectorThread.connectorId = connectorId;
				connectorThread.connectorThread = new Thread(new ThreadStart(connector.Run));
				connectorThread.connectorThread.Start();
				connectorThreadList.Add(connectorThread);
			}
		}

		public void Stop(string connectorId)
		{
			ConnectorThread connectorThread;
			for (int i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					((WebConnector)connectorThread.connector).Stop();
					break;
				}
			}
		}

		public void Unload(string connectorId)
		{
			ConnectorThread connectorThread;
			for (int i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					((WebConnector)connectorThread.connector).Stop();
					connectorThread = null;
					// Removing by index inside the loop does not skip entries because the loop
					// ends right after.
					connectorThreadList.RemoveAt(i);
					break;
				}
			}
		}

		public Hashtable GetStatus(string connectorId)
		{
			Hashtable status = new Hashtable();
			ConnectorThread connectorThread;
			for (int i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					status = ((WebConnector)connectorThread.connector).GetStatus();
					break;
				}
			}

			// For an unknown id, status stays the empty table created above. This branch applies
			// only when a worker's own GetStatus returns null.
			if (status == null)
			{
				status = new Hashtable();
				status.Add("Status", "Stopped");
			}
			return status;
		}

		public void PostMessageList(string connectorId, ArrayList messageList)
		{
			ConnectorThread connectorThread;
			for (int i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					((WebConnector)connectorThread.connector).PostMessageListToThread(messageList);
					break;
				}
			}
		}

		public ArrayList PeekMessageList(string connectorId, int maxMessages)
		{
			ArrayList messageList = null;
			ConnectorThread connectorThread;
			for (int i = 0; i < connectorThreadList.Count; i++)
			{
				connectorThread = (ConnectorThread)connectorThreadList[i];
				if (connectorThread.connectorId == connectorId)
				{
					messageList = ((WebConnector)connectorThread.connector).PeekMessageListFromThread(maxMessages);
					break;
				}
			}
			// Null when no worker has this id.
			return messageList;
		}

		public void StartTest(Hashtable testCommand)
		{
			// The new test replaces the references to any earlier test run.
			WebConnectorTest = new WebConnectorTest(testCommand);
			WebConnectorTestThread = new Thread(new ThreadStart(WebConnectorTest.Run));
			WebConnectorTestThread.Start();
		}

		public ArrayList PeekTestMessageList(int maxMessages)
		{
			ArrayList messageList = null;
			if (WebConnectorTest != null)
			{
				messageList = WebConnectorTest.PeekMessageListFromThread(maxMessages);
			}
			return messageList;
		}

		public void UnloadTest()
		{
			if (WebConnectorTest != null)
			{
				// Asks the test to stop. The thread reference is then dropped without waiting for
				// the thread to end.
				WebConnectorTest.Stop();
			}
			WebConnectorTest = null;
			WebConnectorTestThread = null;
		}

		#endregion
	}
}
