/*
 * Wraps an unsigned 32-bit value as a named size_t type.
 */
namespace FFmpeg.AutoGen
{
    public struct size_t
    {
        public uint value;
    }
}
