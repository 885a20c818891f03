/*
 * Fetches strings and images from embedded resources through one shared ResourceManager, which
 * SetResourceBase can replace; failed lookups fall back to the key or to null.
 */
using System.Text;
using System.Resources;
using System.Reflection;
using System.Drawing;


namespace ExcelConnector
{
    public static class Resources
    {
        private static ResourceManager resourceManager =
            new ResourceManager("ExcelConnector.Resources", Assembly.GetExecutingAssembly());
#region Static methods

        public static void SetResourceBase(string resourceBase)
        {
            resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
        }
        public static string GetString(string key)
        {
            string value = key;
            try
            {
                value = resourceManager.GetString(key);
            }
            catch
            {
            }
            // ResourceManager.GetString returns null for an absent key, so GetString("Title") with
            // no such entry yields "Title".
            if (value == null)
            {
                value = key;
            }

            return value;
        }
        public static Image GetImage(string key)
        {
            Image image = null;
            try
            {
                // A resource that isn't an Image makes the cast throw, which is caught and gives
                // null.
                image = (Image)resourceManager.GetObject(key);
            }
            catch
            {
            }
            return image;
        }
#endregion
    }
}
