/*
 * Looks up strings in a named resource set of the executing assembly, falling back to the key
 * itself.
 */
using System.Resources;

namespace A
{
	public static class Localizer
	{
		private static ResourceManager resourceManager = new ResourceManager("Translations", System.Reflection.Assembly.GetExecutingAssembly());

		public static void SetResource(string baseName)
		{
			Localizer.resourceManager = new ResourceManager(baseName, System.Reflection.Assembly.GetExecutingAssembly());
		}

		public static string GetString(string key)
		{
			// If the lookup throws or returns null, the key is returned unchanged.
			string text = key;
			try
			{
				text = Localizer.resourceManager.GetString(key);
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
