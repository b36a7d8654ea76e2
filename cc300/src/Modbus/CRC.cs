/*
 * Modbus RTU function codes and the CRC-16 (polynomial 0xA001, seed 0xFFFF) that ends every RTU
 * frame, low byte first.
 */
namespace System.IO.Modbus
{
    public enum FCDef
    {
        Fn03 = 0x03,
        Fn06 = 0x06,
        Fn23 = 0x17
    }

    public static class CRC
    {
        public static int crc16(byte[] buf, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (crc >> 1) ^ 0xA001;
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes the CRC of all but the last two bytes into those two bytes.
        /// </summary>
        public static byte[] AddCRC(byte[] buf)
        {
            int crc = crc16(buf, buf.Length - 2);
            buf[buf.Length - 2] = (byte)(crc & 0xff);
            buf[buf.Length - 1] = (byte)(crc >> 8);
            return buf;
        }

        /// <summary>
        /// True when the last two bytes hold the CRC of the rest, low byte first when IsLowFirst.
        /// </summary>
        public static bool crc16_valid(byte[] buf, bool IsLowFirst)
        {
            if (buf.Length < 3) return false;
            int crc = crc16(buf, buf.Length - 2);
            int lo = buf[buf.Length - 2], hi = buf[buf.Length - 1];
            if (!IsLowFirst)
            {
                (lo, hi) = (hi, lo);
            }
            return lo == (crc & 0xff) && hi == (crc >> 8);
        }
    }
}
