/*
 * Turns a stream into a byte array. It reads a flags value from the start, then may DES-decrypt
 * the rest and may deflate-decompress the result. Two static MemoryStreams are reused as scratch
 * buffers under one lock, so calls run one at a time and the inflate stage reads straight out of
 * the decrypt buffer. When neither stage produces output, the unread remainder of the input is
 * returned as is.
 */
namespace A
{
	internal class HG
	{
		/// <summary>
		/// Serializes A, because every call rewinds and overwrites the same two static buffers.
		/// </summary>
		private static readonly object syncRoot;

		private static readonly int decryptCapacity;

		private static readonly int inflateCapacity;

		private static readonly System.IO.MemoryStream decryptBuffer;

		private static readonly System.IO.MemoryStream inflateBuffer;

		static HG()
		{
			HG.decryptBuffer = null;
			HG.inflateBuffer = null;
			HG.decryptCapacity = int.MaxValue;
			HG.inflateCapacity = int.MinValue;
			HG.decryptBuffer = TUB.A(0);
			HG.inflateBuffer = TUB.A(0);
			HG.syncRoot = SUB.A();
		}

		private static string GetAssemblyShortName(System.Reflection.Assembly assembly)
		{
			string text = VUB.A(assembly);
			int index = UUB.A(text, ',');
			if (index >= 0)
			{
				text = WG.A(text, 0, index);
			}
			return text;
		}

		/// <summary>
		/// Parses the PublicKeyToken field of the assembly's display name, trying both
		/// capitalizations. Returns null when the field is absent, when its value reads "null", or
		/// when parsing throws.
		/// </summary>
		private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
		{
			try
			{
				string text = VUB.A(assembly);
				int index = IW.A(text, "PublicKeyToken=");
				if (index < 0)
				{
					index = IW.A(text, "publickeytoken=");
				}
				if (index < 0)
				{
					return null;
				}
				// 15 is the length of "PublicKeyToken=", so the index now points at the first of
				// the 16 hex digits.
				index += 15;
				if (ZG.A(text, index) == 'n' || ZG.A(text, index) == 'N')
				{
					return null;
				}
				string value = WG.A(text, index, 16);
				long token = YUB.A(value, System.Globalization.NumberStyles.HexNumber);
				byte[] array = XUB.A(token);
				WUB.A(array);
				return array;
			}
			catch
			{
			}
			return null;
		}

		internal static byte[] A(System.IO.Stream stream)
		{
			lock (HG.syncRoot)
			{
				System.IO.Stream source = stream;
				System.IO.MemoryStream output = null;
				// Bit 2 of the flags selects decryption and bit 8 selects inflation; when both are
				// set, inflation works on the decrypted bytes.
				ushort flags = (ushort)LVB.A(stream);
				if ((flags & 2) != 0)
				{
					System.Security.Cryptography.DESCryptoServiceProvider des = KVB.A();
					byte[] keyBytes = new byte[8];
					VAB.A(stream, keyBytes, 0, 8);
					JVB.A(des, keyBytes);
					byte[] ivBytes = new byte[8];
					VAB.A(stream, ivBytes, 0, 8);
					// An all-zero IV in the stream means the IV is taken from the public key token
					// of CV.A()'s assembly instead.
					bool allZero = true;
					foreach (byte b in ivBytes)
					{
						if (b != 0)
						{
							allZero = false;
							break;
						}
					}
					if (allZero)
					{
						ivBytes = HG.GetPublicKeyToken(CV.A());
					}
					IVB.A(des, ivBytes);
					if (HG.decryptBuffer == null)
					{
						if (HG.decryptCapacity == int.MaxValue)
						{
							CVB.A(HG.decryptBuffer, (int)WAB.A(stream));
						}
						else
						{
							CVB.A(HG.decryptBuffer, HG.decryptCapacity);
						}
					}
					MPB.A(HG.decryptBuffer, 0L);
					System.Security.Cryptography.ICryptoTransform cryptoTransform = HVB.A(des);
					int blockSize = FVB.A(cryptoTransform);
					byte[] outputBlock = new byte[GVB.A(cryptoTransform)];
					byte[] inputBlock = new byte[FVB.A(cryptoTransform)];
					// Full blocks go through the block transform only while at least one more byte
					// follows them, so the final transform always gets the last bytes. For
					// example, with 8-byte blocks and 24 ciphertext bytes left, the loop processes
					// two blocks and the last 8 go to the final transform.
					int position = (int)ZUB.A(stream);
					while (position + blockSize < WAB.A(stream))
					{
						VAB.A(stream, inputBlock, 0, blockSize);
						int written = EVB.A(cryptoTransform, inputBlock, 0, blockSize, outputBlock, 0);
						AVB.A(HG.decryptBuffer, outputBlock, 0, written);
						position += blockSize;
					}
					VAB.A(stream, inputBlock, 0, (int)(WAB.A(stream) - position));
					byte[] finalBlock = DVB.A(cryptoTransform, inputBlock, 0, (int)(WAB.A(stream) - position));
					AVB.A(HG.decryptBuffer, finalBlock, 0, finalBlock.Length);
					// Rewinding lets the inflate stage below read the plaintext from its start.
					source = HG.decryptBuffer;
					MPB.A(source, 0L);
					output = HG.decryptBuffer;
				}
				if ((flags & 8) != 0)
				{
					try
					{
						if (HG.inflateBuffer == null)
						{
							if (HG.inflateCapacity == int.MinValue)
							{
								CVB.A(HG.inflateBuffer, (int)WAB.A(source) * 2);
							}
							else
							{
								CVB.A(HG.inflateBuffer, HG.inflateCapacity);
							}
						}
						MPB.A(HG.inflateBuffer, 0L);
						System.IO.Compression.DeflateStream deflateStream = BVB.A(source, System.IO.Compression.CompressionMode.Decompress);
						int bufferSize = 1000;
						byte[] buffer = new byte[bufferSize];
						int read;
						// Reads 1000 bytes at a time and stops as soon as a read returns fewer
						// than 1000.
						do
						{
							read = VAB.A(deflateStream, buffer, 0, bufferSize);
							if (read > 0)
							{
								AVB.A(HG.inflateBuffer, buffer, 0, read);
							}
						}
						while (read >= bufferSize);
						output = HG.inflateBuffer;
					}
					catch (System.Exception)
					{
					}
				}
				// A failed inflation is swallowed, leaving output as the decrypt buffer or null.
				if (output != null)
				{
					return MGB.A(output);
				}
				byte[] remaining = new byte[WAB.A(stream) - ZUB.A(stream)];
				VAB.A(stream, remaining, 0, remaining.Length);
				return remaining;
			}
		}
	}
}
