namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Bridge 環境情報
    /// </summary>
    public static class BRGEnvironments
    {
        /// <summary>システムのオーナーCD</summary>
        public const string BridgeSystemCD = "BridgeCommon";
    }
}
