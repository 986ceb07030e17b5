/*
 * Reads upload-specific module settings from the INI file on top of the inherited module
 * information, and can write a resolved copy back. Load parses and validates each key and calls
 * ThrowError on bad values. It then runs base.Load, converts the inherited environment variables
 * and accepted return codes, and finally picks ModuleInfoType. The default for ModuleInfoType
 * depends on OwnerCD from the base class and on whether the edition number was resolved from the
 * @UCSVersion placeholder. SaveAs writes the resolved ModuleInfoType and edition number back only
 * when that placeholder was used.
 */
using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Json;
using lorrevia.com.UCS.Common;
using System.IO;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// モジュール インフォメーション ファイル
    /// </summary>
    public class INILB4ModuleInfo4Upload : INILB4ModuleInfo4User
    {
        //--- ModuleInfoType

        private const string c_ModuleInfoType = "ModuleInfoType";   // BridgeCommon or Other or Sample or Offical or UserDefine : オプション行（指定無しは Other）
        /// <summary>
        /// Assigned last in Load; doGetDefaultModuleInfoType supplies the value used when the key
        /// is absent.
        /// </summary>
        private ModuleInfoTypeCode m_ModuleInfoType;

        //--- ModuleEditionDate

        private const string c_ModuleEditionDate = "ModuleEditionDate";   // yyyyMMdd : オプション行（指定無しならNULLにしておく）
        /// <summary>
        /// Null when the key is absent or empty; otherwise an 8-character string that
        /// UTCDateTime.TryParse accepts.
        /// </summary>
        private string m_ModuleEditionDate;

        //--- ModuleEditionNumber

        private const string c_ModuleEditionNumber = "ModuleEditionNumber";   // IntegerX : オプション行（指定無しならNULLにしておく）
        private bool m_UpdatedModuleEditionNumber;
        /// <summary>
        /// Null when the key is absent or empty; otherwise a positive integer.
        /// </summary>
        private int? m_ModuleEditionNumber;

        //--- StandardOutputEncoding

        private const string c_StandardOutputEncoding = "StandardOutputEncoding";   // %d : オプション行（指定無しならDefaultを使用）
        private JsonConsoleEncodingCode m_StandardOutputEncoding;

        //--- StandardErrorOutputEncoding

        private const string c_StandardErrorOutputEncoding = "StandardErrorOutputEncoding";   // Code_JsonConsoleEncoding : オプション行（指定無しならDefaultを使用）
        private JsonConsoleEncodingCode m_StandardErrorOutputEncoding;

        //--- SkipDataDecode

        private const string c_SkipDataDecode = "SkipDataDecode";   // Boolean : オプション行
        private bool m_SkipDataDecode;

        //--- SkipDataEncode

        private const string c_SkipDataEncode = "SkipDataEncode";   // Boolean : オプション行
        private bool m_SkipDataEncode;

        //--- ModuleURL

        private const string c_ModuleURL = "ModuleURL";   // URL : オプション行（指定無しならnull）
        private string m_ModuleURL;

        //--- EnvironmentVariables

        private JsonVariable[] m_EnvironmentVariables;

        //--- AcceptReturnCDs
        
        private int[] m_AcceptReturnCDs;

        /// <summary>[文法:オプション] モジュールの種類 ModuleInfoTypeの省略値は、OwnerCDがBridgeCommonならPublic、OwnerCDがUCSならUCS。それ以外はOther</summary>
        public ModuleInfoTypeCode ModuleInfoType { get { return m_ModuleInfoType; } }

        /// <summary>[文法:オプション] 更新日 yyyyMMdd</summary>
        public string ModuleEditionDate { get { return m_ModuleEditionDate; } }

        /// <summary>[文法:オプション] 更新番号 IntegerX</summary>
        public string ModuleEditionNumberString { get; private set; }

        /// <summary>[文法:オプション] 更新番号 IntegerX</summary>
        public int? ModuleEditionNumber { get { return m_ModuleEditionNumber; } }

        /// <summary>[文法:オプション] 標準出力エンコード  Code_ConsoleEncoding or %d or null:100</summary>
        public JsonConsoleEncodingCode StandardOutputEncoding { get { return m_StandardOutputEncoding; } }

        /// <summary>[文法:オプション] 標準エラー出力エンコード  Code_ConsoleEncoding or %d or null:100</summary>
        public JsonConsoleEncodingCode StandardErrorOutputEncoding { get { return m_StandardErrorOutputEncoding; } }

        /// <summary>[文法:オプション] デコード処理スキップ Boolean</summary>
        public bool SkipDataDecode { get { return m_SkipDataDecode; } }

        /// <summary>[文法:オプション] エンコード処理スキップ Boolean</summary>
        public bool SkipDataEncode { get { return m_SkipDataEncode; } }

        /// <summary>[文法:オプション] Working->Searching->Movingの間に表示されるURL</summary>
        public string ModuleURL { get { return m_ModuleURL; } }

        //-------------------------------------------------------------------------

        /// <summary>
        /// コンストラクター
        /// 出力先は入れない
        /// </summary>
        /// <param name="inModuleInfoFileInfo"></param>
        public INILB4ModuleInfo4Upload(FileInfo inModuleInfoFileInfo) : base(inModuleInfoFileInfo)
        {
        }
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inModuleInfoFileInfo"></param>
        /// <param name="inInputFolderPath"></param>
        public INILB4ModuleInfo4Upload(FileInfo inModuleInfoFileInfo, string inInputFolderPath) : base(inModuleInfoFileInfo, inInputFolderPath)
        {
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// 目次情報を読み込む際に使用する
        /// </summary>
        protected override void Load()
        {
            // ModuleEditionDate

            this.m_ModuleEditionDate = INIFile[c_ModuleEditionDate].GetStringSingleValue(string.Empty);
            // Empty and missing are both normalised to null, so the combination check below only
            // has to test for null.
            if (string.IsNullOrEmpty(this.m_ModuleEditionDate) == true)
            {
                this.m_ModuleEditionDate = null;
            }
            else
            {
                // The length check rejects any string that is not exactly 8 characters before
                // TryParse is consulted.
                if (this.m_ModuleEditionDate.Length != 8)
                {
                    this.ThrowError(c_ModuleEditionDate);
                }
                UTCDateTime editionDate;
                if (UTCDateTime.TryParse(this.m_ModuleEditionDate, out editionDate) == false)
                {
                    this.ThrowError(c_ModuleEditionDate);
                }
            }

            // ModuleEditionNumber

            this.ModuleEditionNumberString = INIFile[c_ModuleEditionNumber].GetStringSingleValue(string.Empty);
            // When the key is absent or empty, m_ModuleEditionNumber keeps its current value,
            // which is null for a fresh instance.
            if (string.IsNullOrEmpty(this.ModuleEditionNumberString) == false)
            {
                // The @UCSVersion placeholder, matched without regard to case, is replaced by
                // Version.VersionFixString. The replaced text then goes through the same parse and
                // range checks below, and ModuleEditionNumberString keeps it for SaveAs.
                if (string.Compare(this.ModuleEditionNumberString, "@UCSVersion", true) == 0)
                {
                    this.ModuleEditionNumberString = Version.VersionFixString;
                    this.m_ModuleEditionNumber = int.Parse(this.ModuleEditionNumberString);

                    this.m_UpdatedModuleEditionNumber = true;
                }

                int moduleEditionNumber;
                if (int.TryParse(this.ModuleEditionNumberString, out moduleEditionNumber) == false)
                {
                    this.ThrowError(c_ModuleEditionNumber);
                }

                // Zero and negative numbers are rejected; "0" parses but fails here.
                if (moduleEditionNumber < 1)
                {
                    this.ThrowError(c_ModuleEditionNumber);
                }
                this.m_ModuleEditionNumber = moduleEditionNumber;
            }

            // A date requires a number, but a number may appear without a date.
            if (this.m_ModuleEditionDate != null && this.m_ModuleEditionNumber.HasValue == false)
            {
                this.ThrowError("ModuleEditionDate ModuleEditionNumber", "Combination Error");
            }

            // The default is passed as its integer text, which matches the numeric parse in
            // doGetJsonConsoleEncoding.
            this.m_StandardOutputEncoding = this.doGetJsonConsoleEncoding(c_StandardOutputEncoding, JsonConsoleEncodingCode.Default);
            this.m_StandardErrorOutputEncoding = this.doGetJsonConsoleEncoding(c_StandardErrorOutputEncoding, JsonConsoleEncodingCode.Default);

            // SkipDataDecode

            this.m_SkipDataDecode = this.GetBool(c_SkipDataDecode, false);

            // SkipDataEncode

            this.m_SkipDataEncode = this.GetBool(c_SkipDataEncode, false);

            // ModuleURL

            this.m_ModuleURL = INIFile[c_ModuleURL].GetStringSingleValue(string.Empty);

            //------

            base.Load();

            //------ 親クラスでは出力先電文の扱いが異なる為、ここで取得する

            this.doGetEnvironmentVariables();
            // Like the environment variables just above, the accepted return codes are read from
            // values that base.Load filled, so both calls must stay after it.
            this.doGetAcceptReturnCDs();

            //------ 親クラスの情報で初期化するため、最後に読み込む

            this.m_ModuleInfoType = EnumMethod.Parse<ModuleInfoTypeCode>(INIFile[c_ModuleInfoType].GetStringSingleValue(this.doGetDefaultModuleInfoType().ToString()));
        }

        /// <summary>
        /// ModuleInfoTypeの省略値
        /// </summary>
        /// <returns></returns>
        private ModuleInfoTypeCode doGetDefaultModuleInfoType()
        {
            // OwnerCD is set by base.Load, which is why Load calls this method last. The
            // comparison ignores case. BridgeCommon gives Public, or Public_UCS when @UCSVersion
            // was resolved; UCS gives UCS; anything else, including null, gives Other.
            if (string.Compare(this.OwnerCD, "BridgeCommon", true) == 0)
            {
                if (this.m_UpdatedModuleEditionNumber == true)
                {
                    return ModuleInfoTypeCode.Public_UCS;
                }
                else
                {
                    return ModuleInfoTypeCode.Public;
                }
            }
            else if (string.Compare(this.OwnerCD, "UCS", true) == 0)
            {
                return ModuleInfoTypeCode.UCS;
            }
            return ModuleInfoTypeCode.Other;
        }

        /// <summary>
        /// ConsoleEncodingを取得
        /// </summary>
        /// <param name="inKeyword"></param>
        /// <param name="inDefault"></param>
        /// <returns></returns>
        private JsonConsoleEncodingCode doGetJsonConsoleEncoding(string inKeyword, JsonConsoleEncodingCode inDefault)
        {
            JsonConsoleEncodingCode value;
            // A missing key yields the default's integer text. A present key must parse as a
            // number of the enum, or ThrowError is called with the key name.
            if (EnumMethod.TryParse_Number<JsonConsoleEncodingCode>(INIFile[inKeyword].GetStringSingleValue(((int)inDefault).ToString()), out value) == false)
            {
                this.ThrowError(inKeyword);
            }
            return value;
        }

        private void doGetEnvironmentVariables()
        {
            try
            {
                // Converts the raw inherited value. A JsonCheckException is reported through
                // ThrowError under the inherited key name, with its Reason.
                this.m_EnvironmentVariables = JsonVariable.GetJsonVariables(base.EnvironmentVariables);
            }
            catch (JsonCheckException je)
            {
                // 想定しない値
                this.ThrowError(c_EnvironmentVariables, je.Reason.ToString());
            }
        }

        /// <summary>[文法:オプション] 出力先電文への設定文字列</summary>
        public JsonVariable[] EnvironmentVariables { get { return this.m_EnvironmentVariables; } }

        private void doGetAcceptReturnCDs()
        {
            string returnMessage = null;
            // Check fills m_AcceptReturnCDs through ref. Any result other than Success is reported
            // by its enum name.
            Code_LB4ReturnCDs.CheckResultCode result = Code_LB4ReturnCDs.Check(base.AcceptReturnCDs, ref returnMessage, ref this.m_AcceptReturnCDs);
            if (result != Code_LB4ReturnCDs.CheckResultCode.Success)
            { 
                this.ThrowError(c_AcceptReturnCDs, result.ToString());
            }
        }

        /// <summary>[文法:オプション] 入力元電文が指定コードかどうか確認 null:任意の値がOK コードは半角カンマで区切って複数記述でき、 数値だけの他に、以下の文字列も記述できる Success Warning Error Cancel SystemError UserError</summary>
        public int[] AcceptReturnCDs { get { return this.m_AcceptReturnCDs; } }

        /// <summary>
        /// .INIファイルを保存する
        /// </summary>
        /// <param name="inFilePath"></param>
        public override void SaveAs(string inFilePath)
        {
            // File.Copyではタイムスタンプが引継がれるが、内容を変えたのでINIFile.SaveAsを使用して作成する
            if (this.m_UpdatedModuleEditionNumber == true)
            {
                // Only when the placeholder was resolved are ModuleInfoType and the concrete
                // edition number written into the in-memory INI, so the saved copy holds a number
                // instead of @UCSVersion.
                this.INIFile[c_ModuleInfoType].SetStringSingleValue(this.ModuleInfoType.ToString());
                this.INIFile[c_ModuleEditionNumber].SetStringSingleValue(this.ModuleEditionNumberString);
            }
            // Saves the whole INI content with LB4Environments.SystemCD rather than copying the
            // source file.
            this.INIFile.SaveAs(LB4Environments.SystemCD, inFilePath);
        }
    }
}
