using System;
using System.Collections.Generic;

using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// 正常戻り値一覧
    /// A comma-separated list of numbers and the names below; an empty text accepts any code and gives no list.
    /// </summary>
    public class Code_LB4ReturnCDs
    {
        /// <summary>チェック結果</summary>
        public enum CheckResultCode
        {
            /// <summary>正常</summary>
            Success,
            /// <summary>数値でも名前でもない項目がある</summary>
            FormatError,
        }

        /// <summary>戻り値の名前と値 (0 が正常戻り値)</summary>
        private enum ReturnCode
        {
            Success = 0,
            Warning = 1,
            Error = 2,
            Cancel = 3,
            SystemError = 4,
            UserError = 5,
        }

        /// <summary>
        /// 確認
        /// </summary>
        /// <param name="inValue">正常戻り値の文字列</param>
        /// <param name="refMessage">エラー時: 不正な項目</param>
        /// <param name="refReturnCDs">正常戻り値一覧 (空の場合は null)</param>
        public static CheckResultCode Check(string inValue, ref string refMessage, ref int[] refReturnCDs)
        {
            refReturnCDs = null;
            if (String.IsNullOrWhiteSpace(inValue)) { return CheckResultCode.Success; }

            List<int> l_ReturnCDList = new List<int>();
            foreach (string l_Item in inValue.Split(','))
            {
                string l_Text = l_Item.Trim();
                int l_ReturnCD;
                ReturnCode l_ReturnCode;
                if (int.TryParse(l_Text, out l_ReturnCD)) { l_ReturnCDList.Add(l_ReturnCD); }
                else if (EnumMethod.TryParse<ReturnCode>(l_Text, out l_ReturnCode)) { l_ReturnCDList.Add((int)l_ReturnCode); }
                else
                {
                    refMessage = "Invalid Return Code : " + l_Text;
                    return CheckResultCode.FormatError;
                }
            }

            refReturnCDs = l_ReturnCDList.ToArray();
            return CheckResultCode.Success;
        }
    }
}
