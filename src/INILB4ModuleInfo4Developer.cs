/*
 * Extends the upload module-info reader with developer-only settings taken from the same INI file:
 * module name, two categories, agent and run-node types, open range, owner attribute code, access
 * key type and two transfer flags. Load runs the base loading first, then reads each key in turn.
 * String values are normalised through their Code_ checkers, and enums are parsed with defaults
 * that depend on IsPublicOwner. The first invalid or inconsistent value raises ThrowError with its
 * key name, so Load either stores every value or stops there.
 */
using System;

using System.IO;

using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Json;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// LB4モジュール情報INIファイル制御クラス(開発者取得出力用)
    /// </summary>
    public class INILB4ModuleInfo4Developer : INILB4ModuleInfo4Upload       // Developerとしては削除/アーカイブフラグの取得は不要
    {
        /// <summary>
        /// モジュール名
        /// </summary>
        private const string c_ModuleName = "ModuleName";
        /// <summary>
        /// Normalised by Code_LB4ModuleName.Check. A missing key reads as empty and is then judged
        /// by that checker, as are the two category values below.
        /// </summary>
        private string m_ModuleName;
        public string ModuleName { get { return m_ModuleName; } }

        /// <summary>
        /// 区分1
        /// </summary>
        private const string c_Category1 = "Category1";
        private string m_Category1;
        public string Category1 { get { return m_Category1; } }

        /// <summary>
        /// 区分2
        /// </summary>
        private const string c_Category2 = "Category2";
        private string m_Category2;
        public string Category2 { get { return m_Category2; } }

        /// <summary>
        /// エージェント種別
        /// </summary>
        private const string c_AgentType = "AgentType";
        /// <summary>
        /// When the key is absent, INTERNAL's name is parsed as the default, so only an explicit
        /// value that does not parse fails.
        /// </summary>
        private JsonAgentTypeCode m_AgentType;
        public JsonAgentTypeCode AgentType { get { return m_AgentType; } }

        /// <summary>
        /// 実行ノード種別
        /// </summary>
        private const string c_RunNodeType = "RunNodeType";
        private JsonRunNodeTypeCode m_RunNodeType;
        public JsonRunNodeTypeCode RunNodeType { get { return m_RunNodeType; } }

        /// <summary>
        /// 公開範囲
        /// </summary>
        private const string c_OpenRange = "OpenRange";
        private JsonOpenRangeCode m_OpenRange;
        public JsonOpenRangeCode OpenRange { get { return m_OpenRange; } }

        /// <summary>
        /// オーナー属性CD
        /// </summary>
        private const string c_OwnerAttributeCD = "OwnerAttributeCD";
        private string m_OwnerAttributeCD;
        public string OwnerAttributeCD { get { return m_OwnerAttributeCD; } }

        /// <summary>
        /// アクセスキー区分
        /// </summary>
        private const string c_AccessKeyType = "AccessKeyType";
        /// <summary>
        /// Defaults to WEBDAV when the key is absent.
        /// </summary>
        private JsonAccessKeyTypeCode m_AccessKeyType;
        public JsonAccessKeyTypeCode AccessKeyType { get { return m_AccessKeyType; } }

        /// <summary>
        /// データダウンロード
        /// </summary>
        private const string c_DataDownload = "DataDownload";
        /// <summary>
        /// Read with GetBoolSingleValue(false), so an absent key leaves this flag, and DataUpload
        /// below, off.
        /// </summary>
        private bool m_DataDownload;
        public bool DataDownload { get { return m_DataDownload; } }

        /// <summary>
        /// データアップロード
        /// </summary>
        private const string c_DataUpload = "DataUpload";
        private bool m_DataUpload;
        public bool DataUpload { get { return m_DataUpload; } }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inModuleInfoFileInfo">モジュール情報ファイル情報</param>
        public INILB4ModuleInfo4Developer(FileInfo inModuleInfoFileInfo)
            : base(inModuleInfoFileInfo)
        { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inModuleInfoFileInfo">モジュール情報ファイル情報</param>
        /// <param name="inInputFolderPath">初期フォルダパス</param>
        public INILB4ModuleInfo4Developer(FileInfo inModuleInfoFileInfo, string inInputFolderPath)
            : base(inModuleInfoFileInfo, inInputFolderPath)
        { }

        /// <summary>
        /// 読込
        /// </summary>
        protected override void Load()
        {
            // Base loading runs before any key of this class is read. The owner-dependent defaults
            // and checks below rely on IsPublicOwner, which compares OwnerCD with
            // BRGEnvironments.BridgeSystemCD.
            base.Load();

            // モジュール名
            if (Code_LB4ModuleName.Check(base.INIFile[c_ModuleName].GetStringSingleValue(String.Empty), out m_ModuleName) != Code_LB4ModuleName.CheckResultCode.OK) { base.ThrowError(c_ModuleName); }

            // 区分1
            if (Code_LB4ModuleCategory.Check(base.INIFile[c_Category1].GetStringSingleValue(String.Empty), out m_Category1) != Code_LB4ModuleCategory.CheckResultCode.OK) { base.ThrowError(c_Category1); }

            // 区分2
            if (Code_LB4ModuleCategory.Check(base.INIFile[c_Category2].GetStringSingleValue(String.Empty), out m_Category2) != Code_LB4ModuleCategory.CheckResultCode.OK) { base.ThrowError(c_Category2); }

            // エージェント種別
            if (!EnumMethod.TryParse<JsonAgentTypeCode>(INIFile[c_AgentType].GetStringSingleValue(JsonAgentTypeCode.INTERNAL.ToString()), out m_AgentType)) { base.ThrowError(c_AgentType); }

            // 実行ノード種別
            String l_DefaultValue;
            // The default follows the owner: the system owner defaults to INTERNAL and any other
            // owner to EXTERNAL, so an omitted key never trips the ownership check below.
            if (base.IsPublicOwner) { l_DefaultValue = JsonRunNodeTypeCode.INTERNAL.ToString(); }
            else { l_DefaultValue = JsonRunNodeTypeCode.EXTERNAL.ToString(); }
            if (!EnumMethod.TryParse<JsonRunNodeTypeCode>(INIFile[c_RunNodeType].GetStringSingleValue(l_DefaultValue), out m_RunNodeType)) { base.ThrowError(c_RunNodeType); }
            // INTERNAL is accepted only for the system owner. For example, a non-system owner
            // whose file says RunNodeType=INTERNAL gets ThrowError with reason Unmatch OwnerCD.
            if (m_RunNodeType == JsonRunNodeTypeCode.INTERNAL)
            {
                /* 実行ノード種別が内部ノードの場合はオーナーCDをチェックする */
                if (!base.IsPublicOwner) { base.ThrowError(c_RunNodeType, "Unmatch OwnerCD"); }   // 当システムのオーナーでない場合は指定不正判定は出来ない為この個所にチェック有り
            }

            // 公開範囲
            if (base.IsPublicOwner) { l_DefaultValue = JsonOpenRangeCode.SYSTEM.ToString(); }
            else { l_DefaultValue = JsonOpenRangeCode.PRIVATE.ToString(); }
            // Same pattern as the run-node type: SYSTEM by default for the system owner and
            // PRIVATE otherwise. The check after it rejects every range other than PRIVATE for
            // other owners.
            if (!EnumMethod.TryParse<JsonOpenRangeCode>(base.INIFile[c_OpenRange].GetStringSingleValue(l_DefaultValue), out m_OpenRange)) { base.ThrowError(c_OpenRange); }
            if (m_OpenRange != JsonOpenRangeCode.PRIVATE)
            {
                /* 公開範囲がシステム公開以上の場合はオーナーCDをチェックする */
                if (!base.IsPublicOwner) { base.ThrowError(c_OpenRange, "Unmatch OwnerCD"); }   // 当システムのオーナーでない場合は指定不正判定は出来ない為この個所にチェック有り
            }
            // オーナー属性CD            
            m_OwnerAttributeCD = base.INIFile[c_OwnerAttributeCD].GetStringSingleValue(String.Empty);
            // Together the two branches require an owner attribute code exactly when the open
            // range is UNIFIED. An empty code with UNIFIED fails, and any code with another range
            // fails, so this must come after OpenRange has been parsed.
            if (String.IsNullOrEmpty(m_OwnerAttributeCD))
            {
                if (m_OpenRange == JsonOpenRangeCode.UNIFIED) { base.ThrowError(c_OwnerAttributeCD, "Unmatch OpenRange"); }     //  OwnerAttributeCDを入力する場合は一括公開とする為
            }
            else
            {
                // The checker replaces the raw text with its normalised form through the out
                // argument before the range check runs.
                if (Code_OwnerAttributeCD.Check(m_OwnerAttributeCD, out m_OwnerAttributeCD) != Code_OwnerAttributeCD.CheckResultCode.OK) { base.ThrowError(c_OwnerAttributeCD); }   //  オーナー属性CDは一括公開時のみ入力とする為
                if (m_OpenRange != JsonOpenRangeCode.UNIFIED) { base.ThrowError(c_OwnerAttributeCD, "Unmatch OpenRange"); }   //  OwnerAttributeCDを入力する場合は一括公開とする為
            }

            // アクセスキー区分
            if (!EnumMethod.TryParse<JsonAccessKeyTypeCode>(base.INIFile[c_AccessKeyType].GetStringSingleValue(JsonAccessKeyTypeCode.WEBDAV.ToString()), out m_AccessKeyType)) { base.ThrowError(c_AccessKeyType); }

            // データダウンロード
            m_DataDownload = base.INIFile[c_DataDownload].GetBoolSingleValue(false);

            // データアップロード
            m_DataUpload = base.INIFile[c_DataUpload].GetBoolSingleValue(false);
        }

     }
}
