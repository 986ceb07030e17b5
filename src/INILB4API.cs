using System;
using System.IO;

using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// LB4API 設定情報
    /// Loaded once from LB4API.ini, which ships beside the library's assembly.
    /// </summary>
    public class INILB4API
    {
        /// <summary>設定ファイル名</summary>
        private const string c_FileName = "LB4API.ini";

        /// <summary>設定情報</summary>
        public static readonly INILB4API INIInstance = new INILB4API();

        /// <summary>S3 要求のタイムアウト (ミリ秒)</summary>
        public int S3TimeoutMilliseconds { get; private set; }
        /// <summary>S3 再試行回数 (最初の試行を含まない)</summary>
        public int S3RetryCount { get; private set; }
        /// <summary>S3 再試行の間隔 (ミリ秒)</summary>
        public int S3RetryIntervalMilliseconds { get; private set; }

        private INILB4API()
        {
            INIFile l_INIFile = new INIFile(Path.GetDirectoryName(typeof(INILB4API).Assembly.Location), c_FileName, true, true);
            this.S3TimeoutMilliseconds = int.Parse(l_INIFile["S3TimeoutMilliseconds"].GetStringSingleValue(String.Empty));
            this.S3RetryCount = int.Parse(l_INIFile["S3RetryCount"].GetStringSingleValue(String.Empty));
            this.S3RetryIntervalMilliseconds = int.Parse(l_INIFile["S3RetryIntervalMilliseconds"].GetStringSingleValue(String.Empty));
        }
    }
}
