/*
 * Receives the host's calls for SMPP connectors and forwards them to SmppConnector objects, each
 * running on its own thread. Each call searches connectorThreadList by connector id and acts on
 * the matching record. Start ignores an id that is already in the list, Stop only tells the
 * connector to stop, and Unload also removes the record. A separate pair of fields holds at most
 * one port test at a time.
 */
using System.Collections;
using System.Threading;
using Weldador;
using WeldadorMessageServer;

namespace SmppConnector
{
	/// <summary>
	/// The host's entry to the SMPP connector: one SmppConnector thread per connector id, and one
	/// test run.
	/// </summary>
	public class SmppConnectorPluginThread : IPluginThread
	{
		/// <summary>
		/// One list entry: the connector, the thread that runs its Run method, and the id the host
		/// uses for it.
		/// </summary>
		private class ConnectorThread
		{
			public Thread connectorThread = null;
			public object connector = null;
			public string connectorId = "";
		}

		private string manifest = "";
		private ArrayList connectorThreadList = new ArrayList();

		public SmppConnectorPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		public string Manifest
		{
			get { return manifest; }
		}


		public void Start(string connectorId, Hashtable configuration)
		{
			int i;
			ConnectorThread th;
			SmppConnector connector;
			bool instanceFound = false;

			// Scans the whole list; a record with this id, even one that has been stopped, blocks
			// a new start.
			for (i = 0; i < connectorThreadList.Count; i++)
			{
				th = (ConnectorThread)connectorThreadList[i];
				{
					if (th.connectorId == connectorId)
					{
						instanceFound = true;
					}
				}
			}

			if (!instanceFound)
			{
				connector = new SmppConnector(connectorId, configuration);

				th = new ConnectorThread();
				th.connector = connector;
				th.connectorId = connectorId;
				th.connectorThread = new Thread(new ThreadStart(connector.Run));
				th.connectorThread.Start();

				connectorThreadList.Add(th);
			}
		}

		public void Stop(string connectorId)
		{
			int i;

			for (i = 0; i < connectorThreadList.Count; i++)
			{
				ConnectorThread th = (ConnectorThread)connectorThreadList[i];
				if (th.connectorId == connectorId)
				{
					// The record stays in the list, so a stopped connector cannot be started again
					// under the same id until Unload removes it.
					SmppConnector connector = (SmppConnector)th.connector;
					// Stop thread
					connector.Stop();
				}
			}
		}

		public void Unload(string connectorId)
		{
			int i;
			
			for (i = 0; i < connectorThreadList.Count; i++)
			{
				ConnectorThread th = (ConnectorThread)connectorThreadList[i];
				{
					if (th.connectorId == connectorId)
					{
						SmppConnector connector = (SmppConnector)th.connector;
						// Stop thread
						connector.Stop();

						// Set instance variables to null
						th = null;

						// Remove from list
						connectorThreadList.RemoveAt(i);
						// Stepping back keeps the entry that moved into slot i from being skipped.
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty table when no connector has this id. "Stopped" is reported only when
		/// the connector returns null.
		/// </summary>
		public Hashtable GetStatus(string connectorId)
		{
			Hashtable status = new Hashtable();
			int i;

			for (i = 0; i < connectorThreadList.Count; i++)
			{
				ConnectorThread th = (ConnectorThread)connectorThreadList[i];
				{
					if (th.connectorId == connectorId)
					{
						SmppConnector connector = (SmppConnector)th.connector;
						// Get status from thread
						status = connector.GetStatus();
					}
				}
			}

			if (status == null)
			{
				status = new Hashtable();
				status.Add("Status", "Stopped");
			}

			return status;
		}

		public void PostMessageList(string connectorId, ArrayList messageList)
		{
			int i;

			for (i = 0; i < connectorThreadList.Count; i++)
			{
				ConnectorThread th = (ConnectorThread)connectorThreadList[i];
				{
					if (th.connectorId == connectorId)
					{
						SmppConnector connector = (SmppConnector)th.connector;
						// Post message to the thread
						connector.PostMessageListToThread(messageList);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no connector has this id.
		/// </summary>
		public ArrayList PeekMessageList(string connectorId, int maxMessages)
		{
			int i;
			ArrayList messageList = null;

			for (i = 0; i < connectorThreadList.Count; i++)
			{
				ConnectorThread th = (ConnectorThread)connectorThreadList[i];
				{
					if (th.connectorId == connectorId)
					{
						SmppConnector connector = (SmppConnector)th.connector;
						// Get list of messages from thread
						messageList = connector.PeekMessageListFromThread(maxMessages);
					}
				}
			}

			return messageList;
		}

		private SmppConnectorTest connectorTest = null;
		private Thread connectorTestThread = null;

		/// <summary>
		/// Overwrites both fields; stopping an earlier test is left to UnloadTest.
		/// </summary>
		public void StartTest(Hashtable testCommand)
		{
			connectorTest = new SmppConnectorTest(testCommand);
			connectorTestThread = new Thread(new ThreadStart(connectorTest.Run));
			connectorTestThread.Start();
		}

		public ArrayList PeekTestMessageList(int maxMessages)
		{
			ArrayList messageList = null;

			if (connectorTest != null)
			{
				messageList = connectorTest.PeekMessageListFromThread(maxMessages);
			}

			return messageList;
		}

		/// <summary>
		/// Asks the test to stop and drops the references without waiting for its thread to end.
		/// </summary>
		public void UnloadTest()
		{
			if (connectorTest != null)
			{
				connectorTest.Stop();
			}
			
			connectorTest = null;
			connectorTestThread = null;
		}
	}
}
