using System;
using System.Diagnostics;

using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// ログ出力基底クラス (System.Diagnostics.Trace に出力)
    /// </summary>
    public abstract class LB4WriteMessageBase : DisposeBase
    {
        /// <summary>メソッド名</summary>
        public abstract string MethodName { get; }

        /// <summary>
        /// 警告 (例外) の出力
        /// </summary>
        /// <param name="inMethodName">処理名</param>
        /// <param name="inMessage">メッセージ</param>
        /// <param name="inException">例外</param>
        protected void WriteWarningExceptionMessage(string inMethodName, string inMessage, Exception inException)
        {
            Trace.TraceWarning("{0} {1} : {2} : {3}", this.MethodName, inMethodName, inMessage, UserException.GetExceptionMessage(inException));
        }
    }
}
