/*
 * Looks up localized strings and images in the executing assembly's embedded resources. A failed
 * string lookup falls back to the key itself, and a failed image lookup falls back to null. The
 * resource base name can be swapped at run time.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

namespace ScriptingGateway
{
	public static class Resources
	{
		public static void SetResourceBase(string resourceBase)
		{
			resourceManager = new ResourceManager(resourceBase, System.Reflection.Assembly.GetExecutingAssembly());
		}
	
		public static System.String GetString(System.String key)
		{
		  System.String result = key;
		  try
		  {
			result = resourceManager.GetString(key);
		  }
		  catch
		  {
		  }
		  // A missing key and a thrown lookup both end here with the key returned, so status and
		  // error texts always show something.
		  if (result == null)
		  {
			  result = key;
		  }
			return result;
		}

		public static System.Drawing.Image GetImage(System.String key)
		{
		  System.Drawing.Image result = null;
		  try
		  {
			result = (System.Drawing.Image)resourceManager.GetObject(key);
		  }
		  catch
		  {
		  }
			return result;
		}

		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("ScriptingGateway.Resources", System.Reflection.Assembly.GetExecutingAssembly());
	}
}
