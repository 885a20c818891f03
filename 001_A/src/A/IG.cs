/*
 * Loads one byte table from a resource stream through HG.A, and reads length-prefixed strings out
 * of it by offset.
 */
namespace A
{
	internal class IG
	{
		internal static readonly byte[] stringData;

		static IG()
		{
			if (IG.stringData == null)
			{
				string resourceName = "RGlhZmFhbk1lc3NhZ2VTZXJ2ZXJDb25zb2xlRGlhZmFhbk1lc3NhZ2VTZXJ2ZXJDb25zb2xl";
				byte[] nameBytes = NVB.A(resourceName);
				resourceName = MVB.A(VG.A(), nameBytes, 0, nameBytes.Length);
				System.IO.Stream stream = XAB.A(CV.A(), resourceName);
				IG.stringData = HG.A(stream);
			}
		}

		internal static string A(int offset)
		{
			int length = 0;
			// The length prefix takes 1, 2 or 4 bytes, chosen by the top two bits: 0x gives a
			// 7-bit length, 10 a 14-bit and 11 a 30-bit one, with the tag bits masked off. For
			// example, 0x81 0x05 gives (1 << 8) | 5 = 261 and skips 2 bytes.
			if ((IG.stringData[offset] & 128) == 0)
			{
				length = (int)IG.stringData[offset];
				offset++;
			}
			else if ((IG.stringData[offset] & 64) == 0)
			{
				length = ((int)IG.stringData[offset] & -129) << 8;
				length |= (int)IG.stringData[offset + 1];
				offset += 2;
			}
			else
			{
				length = ((int)IG.stringData[offset] & -193) << 24;
				length |= (int)IG.stringData[offset + 1] << 16;
				length |= (int)IG.stringData[offset + 2] << 8;
				length |= (int)IG.stringData[offset + 3];
				offset += 4;
			}
			if (length < 1)
			{
				return string.Empty;
			}
			string value = MVB.A(TPB.A(), IG.stringData, offset, length);
			return OVB.A(value);
		}
	}
}
