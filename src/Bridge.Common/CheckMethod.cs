/*
 * True when both arrays hold the same bytes in the same order, and a null array compares as empty.
 */
using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 確認処理
    /// </summary>
    public static class CheckMethod
    {
        /// <summary>バイト列の一致確認</summary>
        public static bool CompareBytes(byte[] inBinary1, byte[] inBinary2)
        {
            return inBinary1.AsSpan().SequenceEqual(inBinary2);
        }
    }
}
