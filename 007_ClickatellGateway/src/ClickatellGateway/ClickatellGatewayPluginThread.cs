/*
 * Runs ClickatellGateway instances for the plugin server, one worker thread per gateway id, each
 * thread executing the instance's Run method. Every per-id call finds its entries by a linear scan
 * of gatewayThreadList. Start adds an entry only for an id not yet listed. Stop signals the
 * instance but keeps its entry, while Unload signals it and removes the entry. Status, posting and
 * peeking are forwarded to the matching instance. One separate test instance, started by StartTest
 * and released by UnloadTest, lives in its own pair of fields.
 */
using System.Collections;
using System.Threading;


namespace ClickatellGateway
{
	public class ClickatellGatewayPluginThread : WeldadorMessageServer.IPluginThread
	{
		/// <summary>
		/// Ties a running gateway to its worker thread and id; gateway is typed object, so every
		/// use casts it back to ClickatellGateway.
		/// </summary>
		private class GatewayThread
		{
			public Thread gatewayThread;
			public object gateway;
			public string gatewayId = "";
		}

		ClickatellGatewayTest dummyGatewayTest;
		Thread dummyGatewayTestThread;

		private string manifest = "";
		ArrayList gatewayThreadList = new ArrayList();

		public ClickatellGatewayPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		public string Manifest
		{
			get { return manifest; }
		}

		/// <summary>
		/// If the id is already listed, the call does nothing and the new configuration is ignored.
		/// Because Stop leaves the entry in place, a Start after Stop is also a no-op until Unload
		/// has removed the entry.
		/// </summary>
		public void Start(string gatewayId, Hashtable configuration)
		{
			bool alreadyRunning = false;

			for (int i=0; i<gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if (gatewayThreadObject.gatewayId == gatewayId)
				{
					alreadyRunning = true;
				}
			}

			if (!alreadyRunning)
			{
				// The instance is built before its thread starts, so Run sees the configuration
				// from the first moment.
				ClickatellGateway gateway = new ClickatellGateway(gatewayId, configuration);

				GatewayThread gatewayThreadObject = new GatewayThread();
				gatewayThreadObject.gateway = gateway;
				gatewayThreadObject.gatewayId = gatewayId;
				gatewayThreadObject.gatewayThread = new Thread(new ThreadStart(gateway.Run));
				gatewayThreadObject.gatewayThread.Start();

				gatewayThreadList.Add(gatewayThreadObject);
			}
		}

		public void Stop(string gatewayId)
		{
			for (int i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if (gatewayThreadObject.gatewayId == gatewayId)
				{
					((ClickatellGateway)gatewayThreadObject.gateway).Stop();
				}
			}
		}

		public void Unload(string gatewayId)
		{
			for (int i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if (gatewayThreadObject.gatewayId == gatewayId)
				{
					((ClickatellGateway)gatewayThreadObject.gateway).Stop();
					gatewayThreadObject = null;
					gatewayThreadList.RemoveAt(i);
					// RemoveAt shifts later entries down, so stepping i back re-checks the entry
					// that moved into slot i; without this, two adjacent entries with the same id
					// would leave the second one behind.
					i--;
				}
			}
		}

		/// <summary>
		/// With no matching entry, the empty Hashtable created here is returned as is. The
		/// "Stopped" fallback only applies when the gateway's own GetStatus returns null.
		/// </summary>
		public Hashtable GetStatus(string gatewayId)
		{
			Hashtable status = new Hashtable();

			for (int i=0; i<gatewayThreadList.Count;i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if(gatewayThreadObject.gatewayId == gatewayId)
				{
					status = ((ClickatellGateway)gatewayThreadObject.gateway).GetStatus();
				}
			}

			if(status == null)
			{
				status = new Hashtable();
				status.Add("Status", "Stopped");
			}

			return status;
		}

		public void PostMessageList(string gatewayId, ArrayList messageList)
		{
			for (int i=0; i<gatewayThreadList.Count;i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if(gatewayThreadObject.gatewayId == gatewayId)
				{
					((ClickatellGateway)gatewayThreadObject.gateway).PostMessageListToThread(messageList);
				}
			}
		}

		/// <summary>
		/// Returns null when no gateway has this id; with duplicates, the result comes from the
		/// last match.
		/// </summary>
		public ArrayList PeekMessageList(string gatewayId, int maxMessages)
		{
			ArrayList subsetMessageList = null;

			for (int i=0; i<gatewayThreadList.Count;i++)
			{
				GatewayThread gatewayThreadObject = (GatewayThread)gatewayThreadList[i];
				if(gatewayThreadObject.gatewayId == gatewayId)
				{
					subsetMessageList = ((ClickatellGateway)gatewayThreadObject.gateway).PeekMessageListFromThread(maxMessages);
				}
			}

			return subsetMessageList;
		}

		/// <summary>
		/// Each call creates a fresh test instance and thread; the fields then refer only to the
		/// newest pair.
		/// </summary>
		public void StartTest(Hashtable testCommand)
		{
			dummyGatewayTest = new ClickatellGatewayTest(testCommand);
			dummyGatewayTestThread = new Thread(new ThreadStart(dummyGatewayTest.Run));
			dummyGatewayTestThread.Start();
		}

		public ArrayList PeekTestMessageList(int maxMessages)
		{
			ArrayList subsetMessageList = null;

			if(dummyGatewayTest != null)
			{
				subsetMessageList = dummyGatewayTest.PeekMessageListFromThread(maxMessages);
			}

			return subsetMessageList;
		}

		/// <summary>
		/// Signals the test instance and drops both references; the thread is not joined here.
		/// </summary>
		public void UnloadTest()
		{
			if(dummyGatewayTest != null)
			{
				dummyGatewayTest.Stop();
			}
			dummyGatewayTest = null;
			dummyGatewayTestThread = null;
		}
	}
}
