/*
 * Looks up strings and images in the assembly's HTTPGateway.Resources table. GetString falls back
 * to the key itself when the lookup throws or finds nothing, and GetImage returns null in those
 * cases.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;

namespace HTTPGateway {
	public static class Resources {
		private static ResourceManager resourceManager = new ResourceManager("HTTPGateway.Resources", Assembly.GetExecutingAssembly());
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
		public static Image GetImage(string key) {
			Image value = null;
			try {
				value = (Image)resourceManager.GetObject(key);
			} catch {
			}
			return value;
		}
	}
}
