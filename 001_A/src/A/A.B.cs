namespace A
{
	/// <summary>
	/// Route filters that name a file in brackets: the file lists the values the route takes.
	/// </summary>
	internal static class B
	{
		/// <summary>
		/// True when the value is one of the lines of every filter's file.
		/// </summary>
		internal static bool A(string value, string[] filters)
		{
			foreach (string filter in filters)
			{
				string file = filter.Trim().Trim('[', ']');
				if (System.Array.FindIndex(System.IO.File.ReadAllLines(file), line => string.Equals(line.Trim(), value, System.StringComparison.OrdinalIgnoreCase)) < 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
