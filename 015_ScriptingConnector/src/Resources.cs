/*
 * Looks up localized strings and images in the ScriptingConnector.Resources resource set of the
 * executing assembly. Lookups never throw to the caller: a missing or failing string falls back to
 * its key, and a missing or failing image gives null.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace ScriptingConnector
{
    public static class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("ScriptingConnector.Resources",
            System.Reflection.Assembly.GetExecutingAssembly());

        // Set resource base
        public static void SetResourceBase(string resourceBase)
        {
            // Replaces the shared manager, so every later GetString and GetImage call reads from
            // the new base name.
            resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
        }

        // Get string
        public static String GetString(string key)
        {
            String ret = key;

            try
            {
                ret = resourceManager.GetString(key);
            }
            catch
            {
            }

            if (ret == null)
            {
                ret = key;
            }

            return ret;
        }

        // Get image
        public static Image GetImage(string key)
        {
            Image ret = null;

            try
            {
                // A missing key, a lookup exception or an object that is not an Image all leave
                // ret as null, since the cast failure is caught too.
                ret = (Image)resourceManager.GetObject(key);
            }
            catch
            {
            }

            return ret;
        }
    }
}
