using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace A
{
	/// <summary>
	/// The message store the message server keeps: one message a line, each line a packet of the
	/// message's fields (D.B). Read a page at a time, newest first; exported to text files.
	/// </summary>
	public class BB
	{
		/// <summary>
		/// Paging: E the current page, F the last page, G the page size.
		/// </summary>
		public class W
		{
			public long E = 1, F = 1, G = 50;

			public W A()
			{
				return (W)MemberwiseClone();
			}
		}

		protected string path;
		protected TD host;

		public BB(string path, TD host, bool readOnly)
		{
			this.path = path;
			this.host = host;
		}

		/// <summary>
		/// Reads one page of the messages of a gateway (group) or connector (groupAlias), both when
		/// empty. The negative pages are requests: -3 next, -4 previous, -5 the current page again,
		/// -6 the first page. A store that cannot be read gives one TD.SD.
		/// </summary>
		public ArrayList A(long page, string group, string groupAlias, string level, ref W info)
		{
			try
			{
				ArrayList messages = new ArrayList();
				foreach (JB.EB message in Read(typeof(JB.EB)))
				{
					if ((group == "" || message.J == group) && (groupAlias == "" || message.M == groupAlias))
					{
						messages.Add(message);
					}
				}
				return Page(messages, page, info);
			}
			catch (Exception ex)
			{
				return new ArrayList { new TD.SD(ex.Message) };
			}
		}

		protected static ArrayList Page(ArrayList records, long page, W info)
		{
			info.F = Math.Max(1, (records.Count + info.G - 1) / info.G);
			if (page == -3)
			{
				page = info.E + 1;
			}
			else if (page == -4)
			{
				page = info.E - 1;
			}
			else if (page == -5)
			{
				page = info.E;
			}
			else if (page < 1)
			{
				page = 1;
			}
			info.E = Math.Min(Math.Max(page, 1), info.F);
			records.Reverse();
			long start = (info.E - 1) * info.G;
			return records.GetRange((int)start, (int)Math.Min(info.G, records.Count - start));
		}

		/// <summary>
		/// Each line of the store gives one record of the type, its fields set by name.
		/// </summary>
		protected ArrayList Read(Type type)
		{
			ArrayList records = new ArrayList();
			if (!File.Exists(path))
			{
				return records;
			}
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				object record = Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in global::A.D.cia(line))
				{
					FieldInfo field = type.GetField((string)entry.Key);
					if (field != null && field.FieldType != typeof(ArrayList))
					{
						object value = field.FieldType == typeof(DateTime) ? new DateTime(Convert.ToInt64(entry.Value)) : Convert.ChangeType(entry.Value, field.FieldType);
						field.SetValue(record, value);
					}
				}
				records.Add(record);
			}
			return records;
		}

		/// <summary>
		/// Writes the records as comma-separated lines, one column a field, under a header line.
		/// </summary>
		protected void Export(string file, Type type, string[] fields)
		{
			StringBuilder text = new StringBuilder(string.Join(",", fields)).AppendLine();
			foreach (object record in Read(type))
			{
				string[] values = new string[fields.Length];
				for (int i = 0; i < fields.Length; i++)
				{
					values[i] = "\"" + Convert.ToString(type.GetField(fields[i]).GetValue(record)).Replace("\"", "\"\"") + "\"";
				}
				text.AppendLine(string.Join(",", values));
			}
			File.WriteAllText(file, text.ToString(), new UTF8Encoding(true));
		}

		/// <summary>
		/// Exports the messages.
		/// </summary>
		public void A(string file)
		{
			Export(file, typeof(JB.EB), new string[] { "et", "ep", "er", "el", "B", "C", "N", "K", "P" });
		}

		/// <summary>
		/// Exports the message log: when each message was taken and what became of it.
		/// </summary>
		public void B(string file)
		{
			Export(file, typeof(JB.EB), new string[] { "ep", "eq", "er", "P", "Q", "R" });
		}

		/// <summary>
		/// Exports the statistics: the number of messages in each state.
		/// </summary>
		public void D(string file)
		{
			Hashtable counts = new Hashtable();
			foreach (JB.EB message in Read(typeof(JB.EB)))
			{
				counts[message.er] = Convert.ToInt32(counts[message.er]) + 1;
			}
			StringBuilder text = new StringBuilder();
			foreach (DictionaryEntry entry in counts)
			{
				text.AppendLine(entry.Key + "," + entry.Value);
			}
			File.WriteAllText(file, text.ToString(), new UTF8Encoding(true));
		}
	}
}
