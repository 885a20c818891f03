using System.Reflection;
using System.Resources;
using System.Text;
using System.Drawing;

namespace PagingGateway
{
	/// <summary>
	/// Provides a set of utility classes to handle application resources.
	/// </summary>
	public static class Resources 
	{
		/// <summary>
		/// Base name must match the embedded resource's full name, or every lookup falls back.
		/// </summary>
		private static ResourceManager resourceManager 
			= new ResourceManager("PagingGateway.Resources", Assembly.GetExecutingAssembly() );

		/// <summary>
		/// Set the base resource name.
		/// </summary>
		/// <param name="resourceBase">Resource name.</param>
		public static void SetResourceBase(string resourceBase) 
		{
			// Replaces the manager for all later lookups across the process; not synchronized.
			resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
		}


		
		/// <summary>
		/// Retrieve a string resource.
		/// </summary>
		/// <param name="key">The string identifier.</param>
		/// <returns>Returns the string value for a given identifier; if not found, it returns the identifier.</returns>
		public static string GetString(string key)
		{
			// Seeded with the key so a failed lookup still returns readable text.
			string textResource = key;
			
			try 
			{
				// Lookup errors such as a missing resource file are swallowed, keeping the key.
				textResource = resourceManager.GetString(key);
			}
			catch {}
			
			// A missing key yields null without throwing, so fall back here too.
			if (textResource == null)
				textResource = key;
			
			return textResource;
	    }






		/// <summary>
		/// Retrieve an image resource.
		/// </summary>
		/// <param name="key">The image identifier.</param>
		/// <returns>Returns the image for a given identifier; null if identifier not found.</returns>
		public static Image GetImage(string key)
		{
			Image textResource = null;
			
			try 
			{
				// A missing key, or an object that is not an Image, gives null.
				textResource = (Image) resourceManager.GetObject(key);
			}
			catch {}

			return textResource;
		}

	}// end class Resources
}
