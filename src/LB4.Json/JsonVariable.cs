using System;
using System.Text.Json;

using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Json
{
    /// <summary>
    /// 変数 (名前と値)
    /// </summary>
    public class JsonVariable
    {
        /// <summary>名前</summary>
        public string Name { get; set; }
        /// <summary>値</summary>
        public string Value { get; set; }

        /// <summary>
        /// 変数一覧の取得
        /// The text is a JSON array of {"Name": ..., "Value": ...} items; an empty text gives no variables.
        /// </summary>
        /// <param name="inText">変数一覧の文字列</param>
        public static JsonVariable[] GetJsonVariables(string inText)
        {
            if (String.IsNullOrWhiteSpace(inText)) { return new JsonVariable[0]; }

            JsonVariable[] l_JsonVariables;
            try
            {
                l_JsonVariables = JsonSerializer.Deserialize<JsonVariable[]>(inText);
            }
            catch (JsonException)
            {
                throw new JsonCheckException("FormatError");
            }
            if (l_JsonVariables == null) { throw new JsonCheckException("FormatError"); }

            foreach (JsonVariable l_JsonVariable in l_JsonVariables)
            {
                if (l_JsonVariable == null || String.IsNullOrEmpty(l_JsonVariable.Name)) { throw new JsonCheckException("Empty Name"); }
            }
            return l_JsonVariables;
        }
    }

    /// <summary>
    /// JSON 内容チェック例外
    /// </summary>
    public class JsonCheckException : UserException
    {
        /// <summary>理由</summary>
        public string Reason { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inReason">理由</param>
        public JsonCheckException(string inReason) : base(inReason)
        {
            this.Reason = inReason;
        }
    }
}
