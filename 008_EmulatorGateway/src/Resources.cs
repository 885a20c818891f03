/*
 * Looks up strings and images in this assembly's embedded resources through one shared
 * ResourceManager, falling back to the key for strings and to null for images.
 */
using System.Drawing;
using System.Resources;
using System.Reflection;

namespace EmulatorGateway {
	public static class Resources {
		private static ResourceManager resourceManager = new ResourceManager("EmulatorGateway.Resources", Assembly.GetExecutingAssembly());

    public static void SetResourceBase(string resourceBase)
    {
      // Replaces the shared manager for all later lookups, so a wrong base name shows up only as
      // fallbacks.
      resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
    }


    /// <summary>
    /// If the key cannot be found, the key itself is the default returned string.
    /// </summary>
    public static string GetString(string key)
    {
      string keystring;
      try
      {
        keystring = resourceManager.GetString(key);
      }
      catch { keystring = key; }

      if (keystring == null) keystring = key;

      return keystring;
    }

    public static Image GetImage(string key)
    {
      Image image = null;
      try
      {
        // A missing key casts to null, and a non-image object throws and is swallowed, so both
        // give null.
        image = (Image)resourceManager.GetObject(key);
      }
      catch { }

      return image;
    }

	}
}
