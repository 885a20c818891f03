/*
 * Static lookup of strings and images through one ResourceManager over the executing assembly,
 * turning failed lookups into fallbacks.
 */
using System.Text;
using Weldador.SerialPort;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;

namespace ProtocolConnector
{
	public static class Resources
	{
		private static ResourceManager resourceManager = new ResourceManager("ProtocolConnector.Resources", Assembly.GetExecutingAssembly());
		
		// ========================================================================
    public static void SetResourceBase(string resourceBase)
		{
			// Replaces the manager for all later lookups; a wrong base name shows up only as
			// failed lookups, which fall back as below.
			resourceManager= new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
		}
		
		// ========================================================================
		public static string GetString(string key)
		{
			string returnValue=key;
			try
			{
				returnValue =resourceManager.GetString(key);
			}
			catch{}
			// A null result or a caught exception both return the key, e.g. GetString("Title")
			// gives "Title" when no such resource exists.
			if (returnValue ==null)
			{
				returnValue =key;
			}
			return returnValue;
		}

		// ========================================================================
		public static Image GetImage(string key)
		{
			Image returnValue=null;
			try
			{
				// A missing key, a lookup error or a non-Image object all give null.
				returnValue =(Image) resourceManager.GetObject(key);
			}
			catch{}
			return returnValue;
		}
	}
}
