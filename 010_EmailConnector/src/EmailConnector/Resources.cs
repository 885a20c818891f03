/*
 * Looks up localized strings and images through one shared resource manager, which SetResourceBase
 * replaces with one built for another base name.
 */
using System.Reflection;
using System.Resources;

namespace EmailConnector
{
	public static class Resources
	{
		private static ResourceManager resourceManager = new ResourceManager("EmailConnector.Resources", Assembly.GetExecutingAssembly());

		public static void SetResourceBase(string resourceBase)
		{
			Resources.resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
		}

		public static string GetString(string key)
		{
			// A missing key or a failed lookup falls back to returning the key itself.
			string @string = key;
			try
			{
				@string = Resources.resourceManager.GetString(key);
			}
			catch
			{
			}
			if (@string == null)
			{
				@string = key;
			}
			return @string;
		}

		public static System.Drawing.Image GetImage(string key)
		{
			// Stays null when the key is missing, the lookup fails or the object is not an Image.
			System.Drawing.Image image = null;
			try
			{
				image = (System.Drawing.Image)Resources.resourceManager.GetObject(key);
			}
			catch
			{
			}
			return image;
		}
	}
}
