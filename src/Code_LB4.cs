using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>モジュールCD (英数字と '_')</summary>
    public class Code_LB4ModuleCD : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckCode(inValue, out outValue); }
    }

    /// <summary>起動引数 (1 行、空も可)</summary>
    public class Code_LB4Arguments : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckSingleLine(inValue, out outValue); }
    }

    /// <summary>モジュール名 (1 行、空も可)</summary>
    public class Code_LB4ModuleName : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckSingleLine(inValue, out outValue); }
    }

    /// <summary>区分 (1 行、空も可)</summary>
    public class Code_LB4ModuleCategory : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckSingleLine(inValue, out outValue); }
    }

    /// <summary>モジュール説明 (複数行、空も可)</summary>
    public class Code_LB4ModuleDescription : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckMultiLine(inValue, out outValue); }
    }

    /// <summary>バージョン説明 (複数行、空も可)</summary>
    public class Code_LB4VersionDescription : Code_Base
    {
        /// <summary>確認</summary>
        public static CheckResultCode Check(string inValue, out string outValue) { return CheckMultiLine(inValue, out outValue); }
    }
}
