/*
 * Flush modes for zlib streams, from none up to finish.
 */
namespace BestHTTP.Decompression.Zlib
{
	public enum FlushType
	{
		None = 0,
		Partial,
		Sync,
		Full,
		Finish
	}
}
