namespace lorrevia.com.LB4.Json
{
    /// <summary>エージェント種別</summary>
    public enum JsonAgentTypeCode
    {
        /// <summary>内部エージェント</summary>
        INTERNAL,
    }

    /// <summary>実行ノード種別</summary>
    public enum JsonRunNodeTypeCode
    {
        /// <summary>内部ノード (システムのオーナーのみ)</summary>
        INTERNAL,
        /// <summary>外部ノード</summary>
        EXTERNAL,
    }

    /// <summary>公開範囲</summary>
    public enum JsonOpenRangeCode
    {
        /// <summary>非公開</summary>
        PRIVATE,
        /// <summary>システム公開</summary>
        SYSTEM,
        /// <summary>一括公開 (オーナー属性CD 指定)</summary>
        UNIFIED,
    }

    /// <summary>アクセスキー区分</summary>
    public enum JsonAccessKeyTypeCode
    {
        /// <summary>WebDAV</summary>
        WEBDAV,
    }

    /// <summary>コンソールエンコード区分 (INI には数値で記述)</summary>
    public enum JsonConsoleEncodingCode
    {
        /// <summary>既定 (指定無しは 100)</summary>
        Default = 100,
    }
}
