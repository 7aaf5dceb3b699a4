/*
 * Shared zlib constants: window-bit limits, integer status codes (zero for success, negatives for
 * errors) and working buffer sizes.
 */
namespace BestHTTP.Decompression.Zlib
{
    public static class ZlibConstants
    {
        public const int WindowBitsMax = 15;

        public const int WindowBitsDefault = 15;

        public const int Z_OK = 0;

        public const int Z_STREAM_END = 1;

        public const int Z_NEED_DICT = 2;

        public const int Z_STREAM_ERROR = -2;

        public const int Z_DATA_ERROR = -3;

        public const int Z_BUF_ERROR = -5;

        /// <summary>
        /// 0x4000 is 16384 bytes, sixteen times the 1024-byte minimum below.
        /// </summary>
        public const int WorkingBufferSizeDefault = 0x4000;

        public const int WorkingBufferSizeMin = 1024;
    }
}
