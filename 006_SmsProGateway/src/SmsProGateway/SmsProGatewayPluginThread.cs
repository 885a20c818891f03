/*
 * Runs each configured gateway instance on its own thread and relays the host's calls to that
 * instance by gateway id. Start creates an SmsProGateway from the configuration and runs its Run
 * method on a new thread, unless an entry for that id already exists. Stop asks the gateway to
 * stop but keeps its entry, so a later Start with the same id does nothing until Unload removes
 * the entry. Status requests and posted or peeked message lists are passed to the matching
 * gateway. A single separate test run is handled the same way through an SmsProGatewayTest.
 */
using System.Collections;
using System.Web;
using System.Threading;
using Weldador;

namespace SmsProGateway {
public class SmsProGatewayPluginThread : WeldadorMessageServer.IPluginThread {
	
	private string manifest = "";

	public SmsProGatewayPluginThread() {
		manifest = PluginData.GetManifest();
	}

	/// <summary>
	/// Ties a thread and its gateway to the id it was started with. The gateway is stored as object
	/// and cast back to SmsProGateway where it is used.
	/// </summary>
	private class GatewayThread {
		public Thread gatewayThread;
		public object gateway;
		public string gatewayId = "";
	}
	private ArrayList gatewayThreadList = new ArrayList();


	private SmsProGatewayTest dummyGatewayTest;
	private Thread dummyGatewayTestThread;

	public string Manifest {
		get {
			return manifest;
		}
	}

	public void Start(string gatewayId, Hashtable configuration) {
		int i;
		GatewayThread thread;
		bool found = false;
		for (i = 0; i < gatewayThreadList.Count; i++) {
			thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				found = true;
			}
		}
		if (!found) {
			SmsProGateway gateway = new SmsProGateway(gatewayId, configuration);
			thread = new GatewayThread();
			thread.gateway = gateway;
			thread.gatewayId = gatewayId;
			thread.gatewayThread = new Thread(new ThreadStart(gateway.Run));
			thread.gatewayThread.Start();
			gatewayThreadList.Add(thread);
		}
	}
	public void Stop(string gatewayId) {
		for (int i = 0; i < gatewayThreadList.Count; i++) {
			GatewayThread thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				SmsProGateway gateway = (SmsProGateway)thread.gateway;
				gateway.Stop();
			}
		}
	}
	public void Unload(string gatewayId) {
		for (int i = 0; i < gatewayThreadList.Count; i++) {
			GatewayThread thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				SmsProGateway gateway = (SmsProGateway)thread.gateway;
				gateway.Stop();
				thread = null;
				gatewayThreadList.RemoveAt(i);
				// Steps the index back so that the entry shifted into slot i by RemoveAt is not
				// skipped.
				i--;
			}
		}
	}
	public Hashtable GetStatus(string gatewayId) {
		Hashtable status = new Hashtable();
		for (int i = 0; i < gatewayThreadList.Count; i++) {
			GatewayThread thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				status = ((SmsProGateway)thread.gateway).GetStatus();
			}
		}
		// If no entry matches, status keeps the empty table created above, so this default applies
		// only when a matching gateway's GetStatus returns null.
		if (status == null) {
			status = new Hashtable();
			status.Add("Status", "Stopped");
		}
		return status;
	}
	public void PostMessageList(string gatewayId, ArrayList messageList) {
		for (int i = 0; i < gatewayThreadList.Count; i++) {
			GatewayThread thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				SmsProGateway gateway = (SmsProGateway)thread.gateway;
				gateway.PostMessageListToThread(messageList);
			}
		}
	}	
	public ArrayList PeekMessageList(string gatewayId, int maxMessages) {
		// Stays null when no gateway has this id.
		ArrayList messageList = null;
		for (int i = 0; i < gatewayThreadList.Count; i++) {
			GatewayThread thread = (GatewayThread)gatewayThreadList[i];
			if (thread.gatewayId == gatewayId) {
				SmsProGateway gateway = (SmsProGateway)thread.gateway;
				messageList = gateway.PeekMessageListFromThread(maxMessages);
			}
		}
		return messageList;
	}

	#region "Test functions"

	public void StartTest(Hashtable testCommand) {
		dummyGatewayTest = new SmsProGatewayTest(testCommand);
		dummyGatewayTestThread = new Thread(new ThreadStart(dummyGatewayTest.Run));
		dummyGatewayTestThread.Start();
	}
	public ArrayList PeekTestMessageList(int maxMessages) {
		ArrayList messageList = null;
		if (dummyGatewayTest != null) {
			messageList =  dummyGatewayTest.PeekMessageListFromThread(maxMessages);
		}
		return messageList;
	}
	public void UnloadTest() {
		if (dummyGatewayTest != null) {
			dummyGatewayTest.Stop();
		}
		// Clearing the reference makes PeekTestMessageList return null until the next StartTest.
		dummyGatewayTest = null;
		dummyGatewayTestThread = null;
	}

	#endregion "Test functions"
}
}
