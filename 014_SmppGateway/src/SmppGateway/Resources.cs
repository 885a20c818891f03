/*
 * Looks up localized strings and images through one resource manager, which SetResourceBase can
 * replace for later lookups.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;

namespace SmppGateway
{
	public static class Resources
	{
		private static ResourceManager resourceManager = new ResourceManager("SmppGateway.Resources", Assembly.GetExecutingAssembly());

		public static void SetResourceBase(string resourceBase)
		{
			resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
		}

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

			// A missing key or a failed lookup yields the key itself, so a caller gets displayable
			// text rather than null.
			if (text == null)
			{
				text = key;
			}

			return text;
		}

		public static Image GetImage(string key)
		{
			Image image = null;

			try
			{
				image = (Image)resourceManager.GetObject(key);
			}
			catch
			{
			}

			return image;
		}
	}
}
