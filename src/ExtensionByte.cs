using System.IO;
using System.Text;

namespace Speedball2
{
    /// <summary>
    /// Big-endian readers and writers over the disk images, as the 68000 stores its words.
    /// </summary>
    public static class ExtensionByte
    {
        public static int ReadByte(this byte[] bytes, int offset)
        {
            return bytes[offset];
        }

        public static int ReadByteSigned(this byte[] bytes, int offset)
        {
            return (sbyte)bytes[offset];
        }

        public static int ReadWord(this byte[] bytes, int offset)
        {
            return (bytes[offset] << 8) | bytes[offset + 1];
        }

        public static int ReadWordSigned(this byte[] bytes, int offset)
        {
            return (short)ReadWord(bytes, offset);
        }

        /// <summary>
        /// Unsigned 32 bits, so "FORM" reads as 0x464F524D.
        /// </summary>
        public static long ReadLong(this byte[] bytes, int offset)
        {
            return ((long)ReadWord(bytes, offset) << 16) | (long)ReadWord(bytes, offset + 2);
        }

        /// <summary>
        /// Reads the bytes up to the first zero, one character each.
        /// </summary>
        public static string ReadString(this byte[] bytes, int offset)
        {
            StringBuilder sb = new StringBuilder();
            while (bytes[offset] != 0)
                sb.Append((char)bytes[offset++]);
            return sb.ToString();
        }

        public static void WriteWord(this byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 8);
            bytes[offset + 1] = (byte)value;
        }

        public static byte[] Extract(this byte[] bytes, int offset, int length)
        {
            byte[] result = new byte[length];
            System.Array.Copy(bytes, offset, result, 0, length);
            return result;
        }

        public static byte[] Concat(this byte[] a, byte[] b)
        {
            byte[] result = new byte[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }

        public static void WriteToFile(this byte[] bytes, string path)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
