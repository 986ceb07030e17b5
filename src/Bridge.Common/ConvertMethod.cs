using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 変換処理
    /// </summary>
    public static class ConvertMethod
    {
        /// <summary>int を 4 byte のビッグエンディアンに変換</summary>
        public static byte[] Int2BigEndianBytes(int inValue)
        {
            byte[] l_Binary = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(l_Binary, inValue);
            return l_Binary;
        }

        /// <summary>4 byte のビッグエンディアンを int に変換</summary>
        public static int BigEndianBytes2Int(byte[] inBinary)
        {
            return BinaryPrimitives.ReadInt32BigEndian(inBinary);
        }

        /// <summary>MD5 ハッシュ (16 byte)</summary>
        public static byte[] GetMD5(byte[] inBinary)
        {
            return MD5.HashData(inBinary);
        }

        /// <summary>16進数文字列 (1 byte が 2 文字)</summary>
        public static string Byte2HexString(byte[] inBinary)
        {
            return Convert.ToHexString(inBinary);
        }

        /// <summary>
        /// 文字列を UTF-16 (1 文字 2 byte) に変換
        /// Each char is copied as it is, so a surrogate pair split between two pieces still comes back whole.
        /// </summary>
        public static byte[] String2UnicodeByte(string inString)
        {
            return MemoryMarshal.AsBytes(inString.AsSpan()).ToArray();
        }

        /// <summary>UTF-16 (1 文字 2 byte) を文字列に変換</summary>
        public static string UnicodeByte2String(byte[] inBinary)
        {
            return new string(MemoryMarshal.Cast<byte, char>(inBinary));
        }
    }
}
