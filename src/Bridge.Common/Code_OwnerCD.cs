namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// オーナーCD (英数字と '_'、システムのオーナーCD も含む)
    /// </summary>
    public class Code_OwnerCD : Code_Base
    {
        /// <summary>確認 (システムのオーナーCD も可)</summary>
        public static CheckResultCode Check_All(string inValue, out string outValue)
        {
            return CheckCode(inValue, out outValue);
        }

        /// <summary>オーナーID: オーナーCD の UTF-16 の MD5 (32 文字の16進数文字列)</summary>
        public static string GetID(string inOwnerCD)
        {
            return ConvertMethod.Byte2HexString(ConvertMethod.GetMD5(ConvertMethod.String2UnicodeByte(inOwnerCD)));
        }
    }

    /// <summary>
    /// オーナー属性CD (英数字と '_')
    /// </summary>
    public class Code_OwnerAttributeCD : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue)
        {
            return CheckCode(inValue, out outValue);
        }
    }
}
