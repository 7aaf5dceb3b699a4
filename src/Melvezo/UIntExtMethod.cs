/*
 * Reads and replaces one byte of a uint, with offset 0 the lowest byte and 3 the highest.
 */
namespace Melvezo
{
    public static class UIntExtMethod
    {
        public static byte ByteGet(this uint target, int offsetBytes)
        {
            // ByteGet(0x12345678, 1) gives 0x56.
            return (byte)((target >> (offsetBytes * 8)) & 0xFF);
        }

        public static uint ByteSet(this uint target, byte setValue, int offsetBytes)
        {
            uint appendBits = (uint)setValue;
            appendBits <<= (offsetBytes * 8);

            uint clearBits = (uint)0xFF;
            clearBits <<= (offsetBytes * 8);
            // Clearing the old byte first lets the OR write the new one; ByteSet(0x12345678, 0xAB,
            // 2) gives 0x12AB5678.
            target &= ~clearBits;

            target |= appendBits;
            return target;
        }
    }
}
