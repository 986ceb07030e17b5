namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// LB4 環境情報
    /// </summary>
    public static class LB4Environments
    {
        /// <summary>LB4 のシステムCD (INI ファイル保存時に記録)</summary>
        public const string SystemCD = "LB4";
    }
}
