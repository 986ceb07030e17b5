namespace lorrevia.com.UCS.Common
{
    /// <summary>
    /// モジュール情報の種類
    /// </summary>
    public enum ModuleInfoTypeCode
    {
        /// <summary>公開 (UCS 版数)</summary>
        Public_UCS,
        /// <summary>公開</summary>
        Public,
        /// <summary>UCS</summary>
        UCS,
        /// <summary>その他</summary>
        Other,
    }

    /// <summary>
    /// UCS 版数
    /// </summary>
    public static class Version
    {
        /// <summary>"@UCSVersion" を置換える版数 (数字のみ)</summary>
        public const string VersionFixString = "1";
    }
}
