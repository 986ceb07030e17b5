using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// 想定外エラー
    /// ・見れば分かるエラーメッセージのみ
    /// </summary>
    public class TransportException : UserException
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        public TransportException(string inMessage) : base(inMessage)
        {
        }
    }
}
