/*
 * Reads images and strings from embedded resources through one shared ResourceManager, which
 * SetResourceBase replaces for all later lookups; lookups swallow exceptions, so a failed image
 * lookup yields null and a failed string lookup yields the key.
 */
namespace SmppConnector
{
    using System.Drawing;
    using System.Reflection;
    using System.Resources;

    public static class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("SmppConnector.Resources", Assembly.GetExecutingAssembly());

        public static void SetResourceBase(string resourceBase)
        {
            resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
        }

        public static Image GetImage(string key)
        {
            Image image = null;
            try
            {
                // A failed lookup or a non-Image object makes the cast throw, and the catch leaves
                // null.
                image = (Image) resourceManager.GetObject(key);
            }
            catch
            {
            }
            return image;
        }

        public static string GetString(string key)
        {
            string str = key;
            try
            {
                str = resourceManager.GetString(key);
            }
            catch
            {
            }
            // A null result, as for a key absent from the resources, falls back to the key, so
            // GetString("Title") then returns "Title".
            if (str == null)
            {
                str = key;
            }
            return str;
        }
    }
}
