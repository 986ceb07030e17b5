/*
 * Converts text to enum members and accepts only values the enum defines. TryParse takes exact,
 * case-sensitive names, Parse throws ArgumentException wherever TryParse would fail, and
 * TryParse_Number takes a decimal number equal to a member's value.
 */
using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 列挙型の変換 (定義された値のみ成功)
    /// </summary>
    public static class EnumMethod
    {
        /// <summary>名前から変換 (大文字小文字は区別する)</summary>
        public static bool TryParse<T>(string inName, out T outValue) where T : struct, Enum
        {
            outValue = default(T);
            // IsDefined with a string matches member names only, so "1" or "A, B" fail here
            // although Enum.Parse alone would accept them.
            if (inName == null || !Enum.IsDefined(typeof(T), inName)) { return false; }

            outValue = Enum.Parse<T>(inName);
            return true;
        }

        /// <summary>名前から変換 (定義外は ArgumentException)</summary>
        public static T Parse<T>(string inName) where T : struct, Enum
        {
            T l_Value;
            if (!TryParse<T>(inName, out l_Value)) { throw new ArgumentException("Undefined " + typeof(T).Name + " : " + inName); }
            return l_Value;
        }

        /// <summary>数値文字列から変換</summary>
        public static bool TryParse_Number<T>(string inNumber, out T outValue) where T : struct, Enum
        {
            outValue = default(T);
            long l_Number;
            if (!long.TryParse(inNumber, out l_Number)) { return false; }

            T l_Value = (T)Enum.ToObject(typeof(T), l_Number);
            // A number that converts but names no member fails: with members 0 to 5, "2" succeeds
            // and "7" fails.
            if (!Enum.IsDefined(typeof(T), l_Value)) { return false; }

            outValue = l_Value;
            return true;
        }
    }
}
