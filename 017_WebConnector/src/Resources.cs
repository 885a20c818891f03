/*
 * Looks up strings, files and images through a shared ResourceManager over this assembly.
 * SetResourceBase replaces that manager, which changes every later lookup.
 */
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Reflection;
using System.Resources;

namespace WebConnector
{
  public static class Resources
  {

    private static ResourceManager resourceManager = new ResourceManager("WebConnector.Resources", Assembly.GetExecutingAssembly());

    public static void SetResourceBase(string resourceBase)
    {
      resourceManager = new ResourceManager(resourceBase, Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// A missing key or a failed lookup returns the key itself, so the result is never null.
    /// </summary>
    public static string GetString(string key)
    {
      string res = key;
      try
      {
        res = resourceManager.GetString(key);
      }
      catch
      {
      }

      // fallback to key
      if (res == null) res = key;

      return res;
    }

    /// <summary>
    /// File entries are stored with a "File." prefix, so "logo.png" is looked up as
    /// "File.logo.png"; a missing entry returns null.
    /// </summary>
    public static byte[] GetFile(string key)
    {
      byte[] res = null;
        res = (byte[]) resourceManager.GetObject("File." + key);
      return res;
    }

    public static System.Drawing.Image GetImage(string key)
    {
      System.Drawing.Image res = null;
      try
      {
        res = (System.Drawing.Image) resourceManager.GetObject(key);
      }
      catch
      {
      }
      return res;
    }


    
  }
}
