using System;
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 開放処理基底クラス
    /// Release work registered with AddRelease runs once, on the first Dispose, the last registered first.
    /// </summary>
    public class DisposeBase : IDisposable
    {
        /// <summary>開放処理</summary>
        public delegate void ReleaseMethod();

        /// <summary>開放処理一覧</summary>
        private List<ReleaseMethod> m_ReleaseList = new List<ReleaseMethod>();

        /// <summary>開放済み</summary>
        private bool m_Disposed = false;

        /// <summary>
        /// 開放処理の登録
        /// </summary>
        /// <param name="inReleaseMethod">開放処理</param>
        protected void AddRelease(ReleaseMethod inReleaseMethod)
        {
            m_ReleaseList.Add(inReleaseMethod);
        }

        /// <summary>
        /// 開放
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed) { return; }
            m_Disposed = true;

            for (int i = m_ReleaseList.Count - 1; i >= 0; i--)
            {
                m_ReleaseList[i]();
            }
        }
    }
}
