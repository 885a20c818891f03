/*
 * Runs each configured gateway on its own thread and gives the host one entry point to start,
 * stop, unload, query and exchange message lists with it by gateway id. Start creates an
 * HTTPGateway and a thread running its Run method, then records both in a shared list. Every other
 * per-gateway call looks up the id in that list and forwards to the gateway object. A separate
 * test gateway, created by StartTest, is held outside the list and reached only through the test
 * methods.
 */
using System.Collections;
using System.Threading;
using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
    public class HTTPGatewayPluginThread: IPluginThread
    {
        /// <summary>
        /// List entry tying a gateway id to its gateway object and the thread running it; the
        /// gateway is stored as object and cast back to HTTPGateway on each use.
        /// </summary>
        class GatewayThread
        {
            public Thread gatewayThread;
            public object gateway;
            public string gatewayId = "";
        }
        private HTTPGatewayTest dummyGatewayTest;
        private Thread dummyGatewayTestThread;

        private string manifest = "";
        private ArrayList gatewayThreadList = new ArrayList();

        public HTTPGatewayPluginThread()
        {
            manifest = PluginData.GetManifest();
        }
        public string Manifest
        {
            get { return manifest; }
        }
        /// <summary>
        /// A gateway id already in the list is left as it is, so a second Start for that id neither
        /// restarts it nor applies the new configuration.
        /// </summary>
        public void Start(string gatewayId, Hashtable configuration)
        {
            GatewayThread foundGatewayThread = null;
            bool foundThread = false;
            for (int i = 0; i < this.gatewayThreadList.Count; i++)
            {
                foundGatewayThread = (GatewayThread)this.gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    foundThread = true;
                }
            }
            if (!foundThread)
            {
                HTTPGateway gatewayThread = new HTTPGateway(gatewayId, configuration);
                foundGatewayThread = new GatewayThread();
                foundGatewayThread.gateway = gatewayThread;
                foundGatewayThread.gatewayId = gatewayId;
                foundGatewayThread.gatewayThread = new Thread(gatewayThread.Run);
                foundGatewayThread.gatewayThread.Start();
                this.gatewayThreadList.Add(foundGatewayThread);
            }
        }
        /// <summary>
        /// Stops the gateway but keeps its entry, so a later Start with the same id finds the entry
        /// and starts no new thread; Unload is what removes it.
        /// </summary>
        public void Stop(string gatewayId)
        {
            GatewayThread foundGatewayThread;
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                foundGatewayThread = (GatewayThread)gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    HTTPGateway activeGateway = (HTTPGateway)foundGatewayThread.gateway;
                    activeGateway.Stop();
                }
            }
        }
        public void Unload(string gatewayId)
        {
            GatewayThread foundGatewayThread;
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                foundGatewayThread = (GatewayThread)gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    HTTPGateway activeGateway = (HTTPGateway)foundGatewayThread.gateway;
                    activeGateway.Stop();
                    foundGatewayThread = null;
                    // Stepping i back after RemoveAt keeps the loop from skipping the entry that
                    // moved into slot i.
                    gatewayThreadList.RemoveAt(i);
                    i--;
                }
            }
        }
        public Hashtable GetStatus(string gatewayId)
        {
            Hashtable status = new Hashtable();
            // With no matching id, the result stays the empty table made above rather than the
            // Stopped table.
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread foundGatewayThread = (GatewayThread)gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    status = ((HTTPGateway)foundGatewayThread.gateway).GetStatus();
                }
            }
            // This branch only runs if GetStatus on the gateway returned null.
            if (status == null)
            {
                status = new Hashtable();
                status.Add("Status", "Stopped");
            }
            return status;
        }
        public void PostMessageList(string gatewayId, ArrayList messageList)
        {
            for (int i = 0; i < gatewayThreadList.Count; i++)
            {
                GatewayThread foundGatewayThread = (GatewayThread)gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    ((HTTPGateway)foundGatewayThread.gateway).PostMessageListToThread(messageList);
                }
            }
        }
        /// <summary>
        /// Returns null when no gateway has this id; otherwise the last matching entry's result is
        /// returned.
        /// </summary>
        public ArrayList PeekMessageList(string gatewayId, int maxMessages)
        {
            int i;
            GatewayThread foundGatewayThread;
            ArrayList messageList = null;
            for (i = 0; i < gatewayThreadList.Count; i++)
            {
                foundGatewayThread = (GatewayThread)gatewayThreadList[i];
                if (foundGatewayThread.gatewayId == gatewayId)
                {
                    messageList = ((HTTPGateway)foundGatewayThread.gateway).PeekMessageListFromThread(maxMessages);
                }
            }
            return messageList;
        }
        /// <summary>
        /// Each call builds a new test and thread and overwrites both fields, so the test methods
        /// reach only the newest one.
        /// </summary>
        public void StartTest(Hashtable testCommand)
        {
            dummyGatewayTest = new HTTPGatewayTest(testCommand);
            dummyGatewayTestThread = new Thread(dummyGatewayTest.Run);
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
        /// <summary>
        /// After this, PeekTestMessageList returns null until StartTest is called again.
        /// </summary>
        public void UnloadTest()
        {
            if (dummyGatewayTest != null)
            {
                dummyGatewayTest.Stop();
            }
            dummyGatewayTest = null;
            dummyGatewayTestThread = null;
        }
    }
}
