/*
 * Holds a flat set of accounting fields as name-to-text pairs and converts them to and from an
 * Accounting XML element whose child elements are the fields. Merge parses two such strings, lets
 * the update's fields override or extend the original's, and writes the combined record back out.
 */
using System.Collections;
using System.Xml;
using System.IO;


namespace Weldador
{
	public class Accounting
	{
	    #region Accounting record class
		public class AccountRecord
		{
			private Hashtable accountingFields = new Hashtable();

			public AccountRecord()
			{
				accountingFields = new Hashtable();
			}

		    /// <summary>
		    /// Reads the child elements of an Accounting element into fields; any parse error stops
		    /// reading but keeps the fields gathered so far, including a duplicate field name that
		    /// makes Hashtable.Add throw.
		    /// </summary>
		    public AccountRecord(string xmlString)
			{
				accountingFields = new Hashtable();
				try
				{
					XmlTextReader reader = new XmlTextReader(new StringReader(xmlString));
					reader.XmlResolver = null;
					while (reader.Read())
					{
						if (reader.Name == "Accounting")
						{
							int depth = reader.Depth;
							reader.Read();
							// Children sit one level deeper, so reading continues until the reader
							// is back at the Accounting element's own depth, at its end tag.
							while (reader.Depth != depth)
							{
								if (reader.Name != "")
									accountingFields.Add(reader.Name, reader.ReadString());
								reader.Read();
							}
						}
						reader.Read();
					}
				}
				catch {}
            }

            public void SetField(string key, string value)
            {
		        if (accountingFields.ContainsKey(key))
				    accountingFields[key] = value;
			    else
				    accountingFields.Add(key, value);
            }


			public override string ToString()
			{
			    // An empty record yields an empty string rather than an empty Accounting element.
			    if (accountingFields.Count > 0)
				{
					StringWriter stringWriter = new StringWriter();
					XmlTextWriter writer = new XmlTextWriter(stringWriter);
					writer.Formatting = Formatting.Indented;

					writer.WriteStartElement("Accounting");
					foreach (string key in accountingFields.Keys)
						writer.WriteElementString(key, (string)accountingFields[key]);
					writer.WriteEndElement();
					writer.Close();

					return stringWriter.ToString();
				}
				return "";
			}

			/// <summary>
			/// Example: an original with A=1 and an update with A=2 and B=3 give a record with A=2
			/// and B=3; if either side is empty, the other is returned unchanged.
			/// </summary>
			public static string Merge(string original, string update)
			{
				if (original == "" && update == "")
					return "";
				if (original != "" && update == "")
					return original;
				if (original == "" && update != "")
					return update;
				try
				{
                    AccountRecord originalRecord = new AccountRecord(original);
                    AccountRecord updateRecord = new AccountRecord(update);

					foreach (string key in updateRecord.accountingFields.Keys)
					{
						if (originalRecord.accountingFields.ContainsKey(key))
							originalRecord.accountingFields[key] = updateRecord.accountingFields[key];
						else
							originalRecord.accountingFields.Add(key, updateRecord.accountingFields[key]);
					}
					return originalRecord.ToString();
				}
				catch
				{
					return original;
				}
			}
        }
        #endregion
	}
}
