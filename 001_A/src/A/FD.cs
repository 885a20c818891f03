namespace A
{
	/// <summary>
	/// Checks the password typed at start against the stored one.
	/// </summary>
	public class FD
	{
		public FD(string prefix, string key)
		{
		}

		public bool A(ref string reference, string typed)
		{
			return typed == reference;
		}
	}
}
