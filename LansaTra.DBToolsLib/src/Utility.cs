using System;
using System.Text;

namespace LansaTra.DBToolsLib
{
    public static class Utility
    {
        /// <summary>
        /// Dictionary names and headers are single-byte text in code page 1252.
        /// </summary>
        private static readonly Encoding _encoding = Encoding.GetEncoding(1252);

        public static string BytesToString(byte[] bytes)
        {
            return _encoding.GetString(bytes);
        }

        public static string BytesToString(byte[] bytes, int offset, int length)
        {
            return _encoding.GetString(bytes, offset, length);
        }

        public static byte[] StringToBytes(string s)
        {
            return _encoding.GetBytes(s);
        }

        /// <summary>
        /// A BCD field of n bytes holds a sign nibble, the high nibble of the first byte (non-zero
        /// for a negative value), followed by 2n-1 digits, the last numDecimals of them decimals.
        /// </summary>
        public static decimal bcdToDecimal(byte[] buf, int offset, int length, int numDecimals)
        {
            decimal value = 0;
            for (int i = 1; i < length * 2; i++)
            {
                byte b = buf[offset + i / 2];
                value = value * 10 + ((i % 2 == 0) ? (b >> 4) : (b & 0x0F));
            }
            for (int i = 0; i < numDecimals; i++)
            {
                value /= 10;
            }
            return (buf[offset] & 0xF0) != 0 ? -value : value;
        }

        public static int bcdToInt32(byte[] buf, int offset, int length)
        {
            return (int)bcdToDecimal(buf, offset, length, 0);
        }

        public static string BytesToHexString(byte[] bytes, int offset, int length)
        {
            return BitConverter.ToString(bytes, offset, length).Replace("-", "");
        }

        public static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
