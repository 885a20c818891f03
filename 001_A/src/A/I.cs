namespace A
{
	/// <summary>
	/// Open-file dialog, with the members of the save-file dialog H.
	/// </summary>
	internal class I : H
	{
		public I() : base(new System.Windows.Forms.OpenFileDialog())
		{
		}
	}
}
