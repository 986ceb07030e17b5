/*
 * Holds a cancel flag that derived classes set through the protected setter and any caller can
 * read. A read may first block the calling thread for a set number of milliseconds.
 */
using System.Threading;

using lorrevia.com.Bridge.Common;
using lorrevia.com.AWS.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// Simple操作キャンセルコントローラー
    /// </summary>
    public class CancelControllerSimple : DisposeBase
    {
        /// <summary>
        /// 操作キャンセル抑止
        /// </summary>
        protected int CancelRequestCheckWaitMilliseconds = 0;

        /// <summary>
        /// 操作キャンセル要求
        /// </summary>
        private bool m_CancelRequest;
        public bool CancelRequest
        {
            get
            {
                // A read sleeps only when the wait is positive. With the default of 0 it returns
                // at once, so a polling loop pays this delay on every check.
                if (CancelRequestCheckWaitMilliseconds > 0) { Thread.Sleep(CancelRequestCheckWaitMilliseconds); }

                return m_CancelRequest;
            }
            protected set { m_CancelRequest = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CancelControllerSimple()
            : base()
        {
            this.CancelRequest = false;
            this.CancelRequestCheckWaitMilliseconds = 0;
        }
    }
}
