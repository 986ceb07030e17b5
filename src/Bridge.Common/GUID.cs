using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// GUID 生成
    /// </summary>
    public static class GUID
    {
        /// <summary>新しい GUID (32 文字の16進数文字列)</summary>
        public static string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
