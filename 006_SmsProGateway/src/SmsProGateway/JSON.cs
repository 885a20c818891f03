using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmsProGateway
{
	/// <summary>
	/// The device's JSON packets: objects are read as Hashtable, arrays as ArrayList, and values as
	/// their plain .NET values (the device sends its values as strings).
	/// </summary>
	public static class JSON
	{
		public static string JsonEncode(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		/// <summary>
		/// Returns null when the text is not JSON.
		/// </summary>
		public static object JsonDecode(string json)
		{
			try
			{
				// Dates stay strings: the callers parse "datetime" themselves.
				JsonTextReader reader = new JsonTextReader(new StringReader(json));
				reader.DateParseHandling = DateParseHandling.None;
				return ToObject(JToken.ReadFrom(reader));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JToken token)
		{
			if (token is JObject)
			{
				Hashtable table = new Hashtable();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					table[property.Name] = ToObject(property.Value);
				}
				return table;
			}
			if (token is JArray)
			{
				ArrayList list = new ArrayList();
				foreach (JToken item in (JArray)token)
				{
					list.Add(ToObject(item));
				}
				return list;
			}
			return ((JValue)token).Value;
		}
	}
}
