/*
 * Runs one PagingGateway per gateway id on its own thread and forwards each host call to the
 * instance registered under that id. Start adds an entry to gatewayThreadList, and Stop only
 * signals the gateway. Unload signals the gateway and also drops the entry, so a stopped gateway
 * can be started again only after Unload. Messages go in through PostMessageList and come out
 * through PeekMessageList, which returns null for an unknown id. A single test runner is held
 * separately: StartTest starts it, PeekTestMessageList reads it and UnloadTest releases it.
 */
using System.Collections;
using System.Threading;
using Weldador;

namespace PagingGateway
{
	public class PagingGatewayPluginThread : WeldadorMessageServer.IPluginThread
    {
        /// <summary>
        /// The gateway is stored as object and cast back to PagingGateway at every use.
        /// </summary>
        private class GatewayThread
        {
            public Thread gatewayThread;
            public object gateway;
            public string gatewayId = "";
        }

        private PagingGatewayTest pagingGatewayTest;
		private Thread pagingGatewayTestThread;

		private string manifest = "";
        private ArrayList gatewayThreadList = new ArrayList();

		public PagingGatewayPluginThread()
		{
			manifest = PluginData.GetManifest();
		}

		public string Manifest
		{
			get { return manifest; }
		}

		public void Start(string gatewayId, Hashtable configuration)
		{
            // A second Start with a registered id, even one whose gateway was stopped, does
            // nothing and ignores the new configuration.
            bool alreadyStarted = false;
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];
                if (gatewayThread.gatewayId == gatewayId)
                {
                    alreadyStarted = true;
                }
            }

            if (!alreadyStarted)
            {
                PagingGateway pagingGateway = new PagingGateway(gatewayId, configuration);
                GatewayThread gatewayThread = new GatewayThread();
                gatewayThread.gateway = pagingGateway;
                gatewayThread.gatewayId = gatewayId;
                gatewayThread.gatewayThread = new Thread(pagingGateway.Run);
                gatewayThread.gatewayThread.Start();
                gatewayThreadList.Add(gatewayThread);
            }
		}

		/// <summary>
		/// The entry and its Thread stay in the list, so Start with this id still counts the
		/// gateway as started.
		/// </summary>
		public void Stop(string gatewayId)
		{
			for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];

                if (gatewayThread.gatewayId == gatewayId)
                {
                    ((PagingGateway)gatewayThread.gateway).Stop();
                }
            }
		}

        public void Unload(string gatewayId)
        {
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];

                if (gatewayThread.gatewayId == gatewayId)
                {
                    ((PagingGateway)gatewayThread.gateway).Stop();
                    gatewayThread = null;
                    // After RemoveAt, i-- makes the loop recheck the element that shifted into
                    // index i; for example, unloading A from [A, B, A] leaves [B, A] with i back
                    // at 0, so the second A is still found.
                    gatewayThreadList.RemoveAt(i);
                    i--;
                }
            }
        }

        public Hashtable GetStatus(string gatewayId)
        {
            // Starts as an empty table rather than null, so an unknown id returns an empty table,
            // and the "Stopped" default applies only when the gateway's own GetStatus returns
            // null.
            Hashtable results = new Hashtable();
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];
                if (gatewayThread.gatewayId == gatewayId)
                {
                    results = ((PagingGateway)gatewayThread.gateway).GetStatus();
                }
            }

            // Default result
            if (results == null)
            {
                results = new Hashtable();
                results.Add("Status", "Stopped");
            }

            return results;
        }

        public void PostMessageList(string gatewayId, ArrayList messageList)
        {
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];

                if (gatewayThread.gatewayId == gatewayId)
                {
                    ((PagingGateway)gatewayThread.gateway).PostMessageListToThread(messageList);
                }
            }
        }

        public ArrayList PeekMessageList(string gatewayId, int maxMessages)
        {
            ArrayList messageList = null;

            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread gatewayThread = (GatewayThread)gatewayThreadList[i];

                if (gatewayThread.gatewayId == gatewayId)
                {
                    // If several entries share the id, the last one wins; with none, null is
                    // returned.
                    messageList = ((PagingGateway)gatewayThread.gateway).PeekMessageListFromThread(maxMessages);
                }
            }
            
            return messageList;
        }

		public void StartTest(Hashtable testCommand)
        {
            // Only one test runner is referenced at a time, and each call replaces both fields.
            this.pagingGatewayTest = new PagingGatewayTest(testCommand);
			this.pagingGatewayTestThread = new Thread(this.pagingGatewayTest.Run);
			this.pagingGatewayTestThread.Start();
		}

		public ArrayList PeekTestMessageList(int maxMessages)
        {
			ArrayList messageList = null;

            // Returns null before StartTest and after UnloadTest.
            if (this.pagingGatewayTest != null)
            {
                messageList = this.pagingGatewayTest.PeekMessageListFromThread(maxMessages);
            }
            
			return messageList;
		}

		public void UnloadTest()
        {
            if (this.pagingGatewayTest != null)
            {
                this.pagingGatewayTest.Stop();
            }
            
			// Clearing the fields makes later PeekTestMessageList calls return null until the next
			// StartTest.
			this.pagingGatewayTest = null;
			this.pagingGatewayTestThread = null;
		}
	}
}
