using System;
using System.Resources;
using System.Security.Principal;

namespace A
{
    public class MessageHelper
    {
        public MessageHelper()
        {
        }
		
		/// <summary>
		/// Static, so callers invoke it as MessageHelper.Process without creating an instance.
		/// </summary>
		public static void Process(D item, DateTime time)
        {
        }
	}
}
