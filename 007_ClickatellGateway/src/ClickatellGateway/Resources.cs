/*
 * Looks up strings in the embedded "ClickatellGateway.Resources" set, and returns the key itself
 * when the lookup throws or yields null.
 */
using System.Reflection;
using System.Resources;

namespace ClickatellGateway {
	public static class Resources {
		private static ResourceManager resourceManager = new ResourceManager("ClickatellGateway.Resources", Assembly.GetExecutingAssembly());
		public static string GetString(string key) {
			string value = key;
			try {
				value = resourceManager.GetString(key);
			} catch {
			}
			if (value == null) {
				value = key;
			}
			return value;
		}
	}
}
