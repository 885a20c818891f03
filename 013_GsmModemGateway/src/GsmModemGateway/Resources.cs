/*
 * Looks up strings by key in the executing assembly's GsmModemGateway.Resources table, and returns
 * the key itself when the lookup throws or finds nothing.
 */
using System.Reflection;
using System.Resources;

namespace GsmModemGateway
{
	public static class Resources
	{
		private static ResourceManager resourceManager = new ResourceManager("GsmModemGateway.Resources", Assembly.GetExecutingAssembly());

		public static string GetString(string key)
		{
			string text = key;

			try
			{
				text = resourceManager.GetString(key);
			}
			catch
			{
			}

			if (text == null)
			{
				text = key;
			}

			return text;
		}
	}
}
