/*
 * Internal choice of deflate routine: store, fast or slow.
 */
using BestHTTP;
using BestHTTP.Decompression.Zlib;
using BestHTTP.Extensions;

namespace BestHTTP.Decompression.Zlib
{
    enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
}
