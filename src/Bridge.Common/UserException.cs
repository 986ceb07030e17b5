using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 利用者向け例外
    /// </summary>
    public class UserException : Exception
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inMessage">メッセージ</param>
        public UserException(string inMessage) : base(inMessage)
        {
        }

        /// <summary>
        /// 例外のメッセージ文字列
        /// </summary>
        /// <param name="inException">例外</param>
        public static string GetExceptionMessage(Exception inException)
        {
            return inException.Message;
        }
    }
}
