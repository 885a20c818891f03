using System.Threading;
using System.Collections;
using System.Runtime;
using Microsoft.Win32;
using Weldador;


namespace ScriptingGateway
{
	/// <summary>
	/// Summary description for ScriptingGatewayPluginThread.
	/// </summary>
	public class ScriptingGatewayPluginThread : WeldadorMessageServer.IPluginThread
	{
		string manifest = "";
		ArrayList gatewayThreadList = new ArrayList();
		
		
		/// <summary>
		/// Thread storage
		/// </summary>
		private class GatewayThread
		{
			public Thread gatewayThread;
			public object gateway;
			public string gatewayId = "";
		}

		public ScriptingGatewayPluginThread()
		{
			// Built once, so Manifest returns the same string on every call.
			manifest = PluginData.GetManifest();
		}

		/// <summary>
		/// Plugin manifest
		/// </summary>
		public string Manifest
		{
			get { return manifest; }
		}

				
		/// <summary>
		/// Start the gateway.
		/// </summary>
		public void Start(string gatewayId, Hashtable configuration)
		{
			int i;
			GatewayThread gatewayThreadItem;
			ScriptingGateway gateway;
			bool found = false; 

			// Ids in the list are unique because Start adds an entry only when none matches.
			for (i = 0; i <  gatewayThreadList.Count; i++)
			{
				gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					found = true;
				}
			}

			// A second Start for an id that is already listed does nothing, and its configuration
			// is ignored. Stop keeps the entry, so only Unload frees the id for a fresh gateway.
			if(found == false)
			{
				// Create gateway
				gateway = new ScriptingGateway(gatewayId, configuration);

				// Create thread
				gatewayThreadItem = new GatewayThread();
				gatewayThreadItem.gateway = gateway;
				gatewayThreadItem.gatewayId = gatewayId;

				// Run executes on its own thread, and Start returns as soon as the thread is
				// launched.
				gatewayThreadItem.gatewayThread = new Thread(new ThreadStart(gateway.Run));
				gatewayThreadItem.gatewayThread.Start();

				// Add thread to list.
				gatewayThreadList.Add(gatewayThreadItem);
			}
		}

		/// <summary>
		/// Stop the gateway.
		/// </summary>
		public void Stop(string gatewayId)
		{
			for (int i = 0; i <  gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					ScriptingGateway gateway = (ScriptingGateway) gatewayThreadItem.gateway;
					gateway.Stop();
				}
			}
		}

		/// <summary>
		/// Unload gateway. Halt the gateway thread.
		/// </summary>
		public void Unload(string gatewayId)
		{
			for (int i = 0; i <  gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					ScriptingGateway gateway = (ScriptingGateway) gatewayThreadItem.gateway;
					gateway.Stop();
					
					gatewayThreadItem = null; 
					// RemoveAt shifts later entries down one slot. The decrement makes the loop
					// check slot i again.
					gatewayThreadList.RemoveAt(i);

					// Make sure to go backwards in the list.
					i--;
				}
			}
		}

		/// <summary>
		/// Get status information from gateway.
		/// </summary>
		public Hashtable GetStatus(string gatewayId)
		{
			Hashtable gatewayStatus = new Hashtable();
			for (int i = 0; i <  gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					gatewayStatus =  ((ScriptingGateway) gatewayThreadItem.gateway).GetStatus();
				}
			}

			// Reached only when the gateway itself returned null, and it is then reported as
			// stopped. An unknown id leaves the empty table created above.
			if (gatewayStatus == null)
			{
				gatewayStatus = new Hashtable();
				gatewayStatus.Add("Status", "Stopped");
			}

			return gatewayStatus;
		}

		/// <summary>
		/// Post messages to connector.
		/// </summary>
		public void PostMessageList(string gatewayId, ArrayList messageList)
		{
			for (int i = 0; i <  gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					((ScriptingGateway) gatewayThreadItem.gateway).PostMessageListToThread(messageList);
				}
			}
		}

		/// <summary>
		/// Peek (read without removing from buffer) messages from connector.
		/// </summary>
		/// <param name="maxMessages"></param>
		/// <returns></returns>
		public ArrayList PeekMessageList(string gatewayId, int maxMessages)
		{
			// Stays null when no gateway has this id.
			ArrayList messageList = null;
			for (int i = 0; i <  gatewayThreadList.Count; i++)
			{
				GatewayThread gatewayThreadItem = (GatewayThread) gatewayThreadList[i];
				if (gatewayThreadItem.gatewayId == gatewayId)
				{
					messageList = ((ScriptingGateway) gatewayThreadItem.gateway).PeekMessageListFromThread(maxMessages);
				}
			}
			return messageList;
		}

		// ******************************************
		// This part is used for editing configurations and testing the plugin added in GUI-version 3.7.1145 .
		//
		// The methods should not throw exceptions or interfere with the server in any way!

		ScriptingGatewayTest dummyGatewayTest = null;
		Thread dummyGatewayTestThread = null;
		/// <summary>
		/// Start a test gateway to test what happens when the gateway recieves messages.
		/// Messages are picked up with the PeekTestMessageList method.
		/// Therfore the testCommand should contain information about which gateway (script) that should be the target and if there are some parameters that should be sent along to the script.
		/// The script may simply look in the "ReceivedMessages" for the messages: ReceivedMessages[0].ToString()
		/// </summary>
		public void StartTest(Hashtable testCommand)
		{
			// The test gateway runs on its own thread, and its output is read back through
			// PeekTestMessageList.
			dummyGatewayTest = new ScriptingGatewayTest(testCommand);
			dummyGatewayTestThread = new Thread(new ThreadStart(dummyGatewayTest.Run));	
			dummyGatewayTestThread.Start();
		}

		/// <summary>
		/// Peek (read without removing from buffer) messages from a test connector.
		/// </summary>
		/// <param name="maxMessages"></param>
		/// <returns></returns>
		public ArrayList PeekTestMessageList(int maxMessages)
		{
			// Null while no test gateway exists.
			ArrayList messageList = null;
			if (dummyGatewayTest != null)
			{
				messageList = dummyGatewayTest.PeekMessageListFromThread(maxMessages);
			}
			return messageList;
		}
		
		/// <summary>
		/// Halt gateway
		/// </summary>
		public void UnloadTest()
		{
			if (dummyGatewayTest != null)
			{
				dummyGatewayTest.Stop();
			}

			// After this, PeekTestMessageList returns null until StartTest is called again.
			dummyGatewayTest = null;
			dummyGatewayTestThread = null;
		}

		

	}
}
