using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// コード値チェック基底クラス
    /// The value is trimmed first; the Code_ classes differ only in which of the three rules below they apply.
    /// </summary>
    public abstract class Code_Base
    {
        /// <summary>チェック結果</summary>
        public enum CheckResultCode
        {
            /// <summary>正常</summary>
            OK,
            /// <summary>空</summary>
            Empty,
            /// <summary>使用できない文字</summary>
            InvalidCharacter,
        }

        /// <summary>コード: 空でなく、英数字と '_' のみ</summary>
        protected static CheckResultCode CheckCode(string inValue, out string outValue)
        {
            outValue = (inValue ?? String.Empty).Trim();
            if (outValue.Length == 0) { return CheckResultCode.Empty; }
            foreach (char l_Char in outValue)
            {
                if (!char.IsAsciiLetterOrDigit(l_Char) && l_Char != '_') { return CheckResultCode.InvalidCharacter; }
            }
            return CheckResultCode.OK;
        }

        /// <summary>1 行の文字列: 空も可、改行は不可</summary>
        protected static CheckResultCode CheckSingleLine(string inValue, out string outValue)
        {
            outValue = (inValue ?? String.Empty).Trim();
            if (outValue.IndexOfAny(new char[] { '\r', '\n' }) >= 0) { return CheckResultCode.InvalidCharacter; }
            return CheckResultCode.OK;
        }

        /// <summary>複数行の文字列: 空も可、改行も可</summary>
        protected static CheckResultCode CheckMultiLine(string inValue, out string outValue)
        {
            outValue = (inValue ?? String.Empty).Trim();
            return CheckResultCode.OK;
        }
    }
}
