/*
 * Internal tags for the stream header format and for the state of the current block.
 */
using BestHTTP.Decompression.Zlib;

namespace BestHTTP.Decompression.Zlib
{
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
    internal enum BlockState { NeedMore = 0, BlockDone, FinishStarted, FinishDone }
}
