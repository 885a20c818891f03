/*
 * Reads strings and images from a resource set embedded in the executing assembly, through one
 * shared static ResourceManager that SetResourceBase replaces for all later lookups.
 */
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace SQLConnector
{
	public static class Resources
	{
		public static void SetResourceBase(string resourceBase)
		{
			Resources.resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
		}

		public static string GetString(string key)
		{
			string returnValue = key;
			try
			{
				returnValue = Resources.resourceManager.GetString(key);
			}
			catch
			{
			}
			// A missing or failing lookup falls back to the key itself, so callers never receive
			// null.
			if(returnValue==null)
			{
				returnValue = key;
			}
			return returnValue;
		}

		public static Image GetImage(string key)
		{
			Image returnValue = null;
			// Any exception, including a non-image object failing the cast, yields null.
			try
			{
				returnValue = (Image)Resources.resourceManager.GetObject(key);
			}
			catch
			{
			}
			return returnValue;
		}

		#region Variable Declarations
		/// <summary>
		/// Used until SetResourceBase is called.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("SQLConnector.Resources", Assembly.GetExecutingAssembly());
		#endregion
	}
}
