/*
 * Keeps a key-value table in one file: each lookup rereads the whole file, and each change rereads
 * it and rewrites it in full. B and cia turn a table into escaped key=value pairs joined by '&'
 * and back, and BB.Read also uses cia for each line of the message store. The typed getters pass a
 * table, key and default to ThreadBase.GetHashtableValue.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Weldador;

namespace A
{
	/// <summary>
	/// The settings and command store shared with the message server: one file of keys and values,
	/// read afresh on every lookup. The static helpers read typed values from packets and turn a
	/// table into text and back.
	/// </summary>
	public class D
	{
		private string path;
		private TD host;
		private bool readOnly;

		public D(string path, TD host, bool readOnly)
		{
			this.path = path;
			this.host = host;
			this.readOnly = readOnly;
		}

		public string A(string key, string defaultValue)
		{
			return C(Read(), key, defaultValue);
		}

		public void chy(string key, string value)
		{
			Hashtable values = Read();
			values[key] = value;
			Write(values);
		}

		public void A(string key)
		{
			Hashtable values = Read();
			values.Remove(key);
			Write(values);
		}

		private Hashtable Read()
		{
			lock (this)
			{
				try
				{
					if (File.Exists(path))
					{
						return cia(File.ReadAllText(path, Encoding.UTF8));
					}
				}
				catch (Exception ex)
				{
					// A missing or unreadable file yields an empty table, and a failure is logged
					// only when a host was given.
					if (host != null)
					{
						host.A(DateTime.Now, TD.C, ex.Message, ex.ToString());
					}
				}
				return new Hashtable();
			}
		}

		private void Write(Hashtable values)
		{
			// A read-only store drops every change, so chy and A(key) leave the file as it was.
			if (readOnly)
			{
				return;
			}
			lock (this)
			{
				// The folder is created first, so the first write works even when it does not
				// exist yet.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, B(values), Encoding.UTF8);
			}
		}

		/// <summary>
		/// Each entry becomes key=value, both escaped, joined by '&amp;'.
		/// </summary>
		public static string B(Hashtable values)
		{
			StringBuilder text = new StringBuilder();
			foreach (DictionaryEntry entry in values)
			{
				if (text.Length > 0)
				{
					text.Append('&');
				}
				// Escaping turns '&' and '=' inside keys and values into %26 and %3D, so cia
				// splits them back correctly; key a with value x&y gives a=x%26y.
				text.Append(Uri.EscapeDataString(Convert.ToString(entry.Key))).Append('=').Append(Uri.EscapeDataString(Convert.ToString(entry.Value)));
			}
			return text.ToString();
		}

		public static Hashtable cia(string text)
		{
			Hashtable values = new Hashtable();
			foreach (string entry in text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = entry.IndexOf('=');
				// Pieces with no '=' or an empty key are skipped, the first '=' ends the key, and
				// a later duplicate key overwrites an earlier one.
				if (index > 0)
				{
					values[Uri.UnescapeDataString(entry.Substring(0, index))] = Uri.UnescapeDataString(entry.Substring(index + 1));
				}
			}
			return values;
		}

		public static string C(Hashtable values, string key, string defaultValue)
		{
			return ThreadBase.GetHashtableValue(values, key, defaultValue);
		}

		public static long o(Hashtable values, string key, long defaultValue)
		{
			return ThreadBase.GetHashtableValue(values, key, defaultValue);
		}

		public static DateTime E(Hashtable values, string key, DateTime defaultValue)
		{
			return ThreadBase.GetHashtableValue(values, key, defaultValue);
		}

		public static bool F(Hashtable values, string key, bool defaultValue)
		{
			return ThreadBase.GetHashtableValue(values, key, defaultValue);
		}
	}
}
