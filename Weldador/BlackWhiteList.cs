using System;

namespace Weldador
{
	/// <summary>
	/// Number lists. A whitelist entry matches a number that starts with it; a trailing '*' is
	/// allowed and a leading '+' is ignored on both sides.
	/// </summary>
	public class BlackWhiteList
	{
		public static bool CheckWhiteList(string number, string[] whiteList)
		{
			string plainNumber = (number ?? "").Trim().TrimStart('+');
			foreach (string entry in whiteList)
			{
				string prefix = (entry ?? "").Trim().TrimEnd('*').TrimStart('+');
				if (prefix.Length > 0 && plainNumber.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
	}
}
