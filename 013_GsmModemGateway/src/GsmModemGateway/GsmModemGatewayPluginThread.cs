/*
 * Runs gateways as worker threads and routes the host's calls to them by gateway id. Start creates
 * a GsmModemGateway for a new id, runs its Run method on a thread and records both in
 * gatewayThreadList; the other per-id methods scan that list and forward to every entry with a
 * matching id. Stop only asks a gateway to stop and keeps its entry, while Unload also removes it.
 * Tests run separately on one GsmModemGatewayTest held in the dummy fields.
 */
using System.Collections;
using System.Threading;
using Weldador;
using WeldadorMessageServer;

namespace GsmModemGateway
{
	public class GsmModemGatewayPluginThread : IPluginThread
	{
		private class GatewayThread
		{
			public Thread gatewayThread = null;
			public object gateway = null;
			public string gatewayId = "";
		}

		private string manifest = "";
		private ArrayList gatewayThreadList = new ArrayList();

		public GsmModemGatewayPluginThread()
		{
			// Get plugin information. This is stored in "Resources/info.xml"
			manifest = PluginData.GetManifest();
		}

		public string Manifest
		{
			get { return manifest; }
		}


		public void Start(string gatewayId, Hashtable configuration)
		{
			int i;
			GatewayThread th;
			GsmModemGateway gateway;
			// Start does nothing for an id already in the list, even one that was stopped and not
			// unloaded; that id must be unloaded before it can be started again.
			bool instanceFound = false;

			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				th = (GatewayThread)gatewayThreadList[i];
				{
					if (th.gatewayId == gatewayId)
					{
						instanceFound = true;
					}
				}
			}

			if (!instanceFound)
			{
				gateway = new GsmModemGateway(gatewayId, configuration);

				th = new GatewayThread();
				th.gateway = gateway;
				th.gatewayId = gatewayId;
				th.gatewayThread = new Thread(new ThreadStart(gateway.Run));
				th.gatewayThread.Start();

				gatewayThreadList.Add(th);
			}
		}

		public void Stop(string gatewayId)
		{
			int i;

			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread th = (GatewayThread)gatewayThreadList[i];
				if (th.gatewayId == gatewayId)
				{
					GsmModemGateway gateway = (GsmModemGateway)th.gateway;
					// Stop thread
					gateway.Stop();
				}
			}
		}

		public void Unload(string gatewayId)
		{
			int i;
			
			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread th = (GatewayThread)gatewayThreadList[i];
				{
					if (th.gatewayId == gatewayId)
					{
						GsmModemGateway gateway = (GsmModemGateway)th.gateway;
						// Stop thread
						gateway.Stop();

						// Set instance variables to null
						th = null;

						// Remove from list
						gatewayThreadList.RemoveAt(i);
						// RemoveAt shifts the later entries down by one, so the index steps back
						// to examine the entry that moved into slot i.
						i--;
					}
				}
			}
		}

		public Hashtable GetStatus(string gatewayId)
		{
			// With no matching id this empty table is returned as it is; the Stopped entry below
			// is added only when a gateway's GetStatus returns null.
			Hashtable status = new Hashtable();
			int i;

			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread th = (GatewayThread)gatewayThreadList[i];
				{
					if (th.gatewayId == gatewayId)
					{
						GsmModemGateway gateway = (GsmModemGateway)th.gateway;
						// Get status from thread
						status = gateway.GetStatus();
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

		public void PostMessageList(string gatewayId, ArrayList messageList)
		{
			int i;

			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread th = (GatewayThread)gatewayThreadList[i];
				{
					if (th.gatewayId == gatewayId)
					{
						GsmModemGateway gateway = (GsmModemGateway)th.gateway;
						// Post message to the thread
						gateway.PostMessageListToThread(messageList);
					}
				}
			}
		}

		public ArrayList PeekMessageList(string gatewayId, int maxMessages)
		{
			int i;
			// Stays null when no gateway has the id.
			ArrayList messageList = null;

			for (i = 0; i < gatewayThreadList.Count; i++)
			{
				GatewayThread th = (GatewayThread)gatewayThreadList[i];
				{
					if (th.gatewayId == gatewayId)
					{
						GsmModemGateway gateway = (GsmModemGateway)th.gateway;
						// Get list of messages from thread
						messageList = gateway.PeekMessageListFromThread(maxMessages);
					}
				}
			}

			return messageList;
		}

		private GsmModemGatewayTest dummyGatewayTest = null;
		private Thread dummyGatewayTestThread = null;

		public void StartTest(Hashtable testCommand)
		{
			// Each call starts a new test thread and keeps references only to the newest test;
			// PeekTestMessageList and UnloadTest act on that one.
			dummyGatewayTest = new GsmModemGatewayTest(testCommand);
			dummyGatewayTestThread = new Thread(new ThreadStart(dummyGatewayTest.Run));
			dummyGatewayTestThread.Start();
		}

		public ArrayList PeekTestMessageList(int maxMessages)
		{
			ArrayList messageList = null;

			if (dummyGatewayTest != null)
			{
				messageList = dummyGatewayTest.PeekMessageListFromThread(maxMessages);
			}

			return messageList;
		}

		public void UnloadTest()
		{
			if (dummyGatewayTest != null)
			{
				dummyGatewayTest.Stop();
			}
			
			// The references are dropped without waiting for the thread to end, so
			// PeekTestMessageList returns null from here on.
			dummyGatewayTest = null;
			dummyGatewayTestThread = null;
		}
	}
}
