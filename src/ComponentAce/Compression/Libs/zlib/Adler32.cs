/*
 * Computes an Adler-32 checksum incrementally. The caller passes the previous checksum, or 1 to
 * start, and the method splits it into a 16-bit sum of bytes (low half) and a 16-bit sum of those
 * sums (high half). It folds len bytes from index into both sums and packs them back into one
 * value.
 */
namespace ComponentAce.Compression.Libs.zlib
{
	internal sealed class Adler32
	{
		private const int BASE = 65521;
		private const int NMAX = 5552;

		internal long  adler32(long adler, byte[] buf, int index, int len)
		{
			if (buf == null)
			{
				// A null buffer returns 1, the starting Adler-32 value, and the passed-in checksum
				// is discarded.
				return 1L;
			}

			long adler32 = (adler     ) & 0xffff;
      long adler64 = (adler >> 16) & 0xffff;

			while (len > 0)
			{
				// Bytes are consumed in chunks of at most NMAX (5552), the zlib limit for how many
				// bytes can be summed before the running sums must be reduced.
				int n = len<NMAX?len:NMAX;
				len -= n;
				while (n >= 16)
				{
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					adler32 += (buf[index++]&0xff); adler64 += adler32;
					n -= 16;
				}

				// This handles the 0 to 15 bytes the unrolled loop leaves over.
				if (n != 0)
				{
					do
					{
						adler32 += (buf[index++]&0xff); adler64 += adler32;
					}
					while (--n != 0);
				}
				// BASE, 65521, is the largest prime below 65536, and both sums are reduced modulo
				// it after each chunk.
				adler32 %= BASE;
				adler64 %= BASE;
			}
			return (adler64 << 16) | adler32;
		}
	}
}
