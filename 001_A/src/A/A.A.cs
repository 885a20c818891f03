namespace A
{
	/// <summary>
	/// Hashes a value to a short text.
	/// </summary>
	internal static class A
	{
		/// <summary>
		/// The first length hexadecimal digits of the value's MD5 hash.
		/// </summary>
		internal static string B(string value, int length)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value));
				return System.BitConverter.ToString(hash).Replace("-", "").Substring(0, length);
			}
		}
	}
}
