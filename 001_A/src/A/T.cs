using System.IO;

namespace A
{
	/// <summary>
	/// The information file beside the program: lines of key=value.
	/// </summary>
	public class T
	{
		private string file;

		public T(string file)
		{
			this.file = file;
		}

		/// <summary>
		/// The value of the key, or "" when the file or the key is missing.
		/// </summary>
		public string B(string key)
		{
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					int index = line.IndexOf('=');
					if (index > 0 && line.Substring(0, index).Trim() == key)
					{
						return line.Substring(index + 1).Trim();
					}
				}
			}
			return "";
		}
	}
}
