/*
 * Moves module settings to and from a flat byte buffer, one field a call, advancing the index x
 * past what it moved: a bool or a byte takes one byte, an int four (low byte first), a string one
 * length byte and then its UTF-8 bytes. Read and write share every call, so a module lists its
 * fields once and both directions keep the same order.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace Utils
{
    public enum DatIODirDef
    {
        Read,
        Write
    }

    public static class File
    {
        public static void BufIO(ref byte[] buf, ref int x, DatIODirDef dir, ref bool val)
        {
            val = BufIO(ref buf, ref x, dir, (byte)(val ? 1 : 0)) != 0;
        }

        public static void BufIO(ref byte[] buf, ref int x, DatIODirDef dir, ref int val)
        {
            val = BufIO(ref buf, ref x, dir, val);
        }

        public static void BufIO(ref byte[] buf, ref int x, DatIODirDef dir, ref string val)
        {
            if (dir == DatIODirDef.Write)
            {
                byte[] s = Encoding.UTF8.GetBytes(val ?? "");
                int len = Math.Min(s.Length, 255);
                buf[x++] = (byte)len;
                Array.Copy(s, 0, buf, x, len);
                x += len;
            }
            else
            {
                int len = buf[x++];
                val = Encoding.UTF8.GetString(buf, x, len);
                x += len;
            }
        }

        public static byte BufIO(ref byte[] buf, ref int x, DatIODirDef dir, byte val)
        {
            if (dir == DatIODirDef.Write)
            {
                buf[x] = val;
            }
            return buf[x++];
        }

        public static int BufIO(ref byte[] buf, ref int x, DatIODirDef dir, int val)
        {
            if (dir == DatIODirDef.Write)
            {
                BinaryPrimitives.WriteInt32LittleEndian(buf.AsSpan(x), val);
            }
            val = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(x));
            x += 4;
            return val;
        }
    }

    public static class RTC
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
