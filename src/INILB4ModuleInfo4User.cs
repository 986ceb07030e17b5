/*
 * Reads, validates and writes a module information INI file that describes how a module is
 * launched: its folder and relative start path, owner and module codes, start time, arguments,
 * environment, accepted return codes, match strings, error-output checking and descriptions. The
 * parameterless constructor builds an in-memory instance with defaults and no INI file. The file
 * constructors bind the INI file and call the virtual Load, which reads keys in a fixed order and
 * throws UserException on the first invalid value. Save writes every value back and persists the
 * file, and SaveAs first rebinds to a new path.
 */
using System;

using System.IO;

using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Json;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// LB4モジュール情報INIファイル制御クラス(ユーザー配布用)
    /// </summary>
    /// <remarks>コンストラクタ内でLoadを実行する為、クラスSealed化を行なわない設計とする</remarks>
    public class INILB4ModuleInfo4User
    {
        /// <summary>
        /// モジュール情報ファイル情報
        /// </summary>
        private FileInfo m_ModuleInfoFileInfo;

        /// <summary>
        /// INIファイル
        /// </summary>
        private INIFile m_INIFile;
        /// <summary>
        /// Null for an instance made by the parameterless constructor, which NewFile, FilePath and
        /// FileName report. SaveAs assigns it.
        /// </summary>
        protected INIFile INIFile { get { return this.m_INIFile; } }


        /// <summary>
        /// ファイルパス
        /// </summary>
        /// <remarks>デバッグ実行時等に使用する。(利用先で削除する事は禁止する)</remarks>
        public string FilePath { get { if (this.NewFile) { return null; } else { return this.m_INIFile.INIFilePath; } } }

        /// <summary>
        /// ファイル名
        /// </summary>
        /// <remarks>デバッグ実行時等に使用する。(利用先で削除する事は禁止する)</remarks>
        public string FileName { get { if (this.NewFile) { return null; } else { return this.m_INIFile.INIFileName; } } }

        /// <summary>
        /// 新規ファイル確認
        /// </summary>
        public bool NewFile { get { if (this.m_INIFile == null) { return true; } else { return false; } } }



        /// <summary>
        /// 初期モジュールフォルダパス
        /// </summary>
        protected string DefaultModuleFolderPath { get; set; }

        /// <summary>
        /// モジュールフォルダパス
        /// </summary>
        private const string c_ModuleFolderPath = "ModuleFolderPath";
        /// <summary>
        /// Loaded before ModuleRelativePath, because the relative path is validated by combining it
        /// with this folder.
        /// </summary>
        private string m_ModuleFolderPath;
        public string ModuleFolderPath
        {
            get { return this.m_ModuleFolderPath; }
            set { this.m_ModuleFolderPath = value; }
        }

        /// <summary>
        /// モジュール起動パス
        /// </summary>
        private const string c_ModuleRelativePath = "ModuleRelativePath";
        private string m_ModuleRelativePath;
        public string ModuleRelativePath
        {
            get { return this.m_ModuleRelativePath; }
            set { this.m_ModuleRelativePath = value; }
        }

        /// <summary>
        /// オーナーID
        /// </summary>
        private string m_OwnerID;
        public string OwnerID
        {
            get
            {
                // Derived lazily from OwnerCD through Code_OwnerCD.GetID, then cached until
                // OwnerCD is assigned through its setter.
                if (this.m_OwnerID == null) { this.m_OwnerID = Code_OwnerCD.GetID(this.OwnerCD); }
                return this.m_OwnerID;
            }
        }

        /// <summary>
        /// オーナーCD
        /// </summary>
        private const string c_OwnerCD = "OwnerCD";
        private string m_OwnerCD;
        public string OwnerCD
        {
            get { return this.m_OwnerCD; }
            set
            {
                this.m_OwnerCD = value;
                this.m_OwnerID = null;      // オーナーCDが変更された為、一旦IDクリア
            }
        }

        /// <summary>
        /// モジュールCD
        /// </summary>
        private const string c_ModuleCD = "ModuleCD";
        private string m_ModuleCD;
        public string ModuleCD
        {
            get { return this.m_ModuleCD; }
            set { this.m_ModuleCD = value; }
        }

        /// <summary>
        /// 開始時刻
        /// </summary>
        private const string c_StartTime = "StartTime";
        private UTCDateTime m_StartTime;
        /// <summary>
        /// Null means no start time. Save writes an empty string for null, and Load reads an empty
        /// value back as null.
        /// </summary>
        public UTCDateTime StartTime
        {
            get { return this.m_StartTime; }
            set { this.m_StartTime = value; }
        }

        /// <summary>
        /// 起動引数
        /// </summary>
        private const string c_Arguments = "Arguments";
        private string m_Arguments;
        public string Arguments
        {
            get { return this.m_Arguments; }
            set { this.m_Arguments = value; }
        }

        /// <summary>
        /// 環境変数
        /// </summary>
        protected const string c_EnvironmentVariables = "EnvironmentVariables";
        private string m_EnvironmentVariables;
        public string EnvironmentVariables
        {
            get { return this.m_EnvironmentVariables; }
            set { this.m_EnvironmentVariables = value; }
        }

        /// <summary>
        /// 正常戻り値
        /// </summary>
        protected const string c_AcceptReturnCDs = "AcceptReturnCDs";
        /// <summary>
        /// The file-less constructor sets this to "0", while Load gives an absent key an empty
        /// string.
        /// </summary>
        private string m_AcceptReturnCDs;
        public string AcceptReturnCDs
        {
            get { return this.m_AcceptReturnCDs; }
            set { this.m_AcceptReturnCDs = value; }
        }

        /// <summary>
        /// 完了時文字列一致判定
        /// </summary>
        private const string c_CompleteExpression = "CompleteExpression";
        private string m_CompleteExpression;
        public string CompleteExpression
        {
            get { return this.m_CompleteExpression; }
            set { this.m_CompleteExpression = value; }
        }

        /// <summary>
        /// 停止時文字列一致判定
        /// </summary>
        private const string c_AbortExpression = "AbortExpression";
        private string m_AbortExpression;
        public string AbortExpression
        {
            get { return this.m_AbortExpression; }
            set { this.m_AbortExpression = value; }
        }

        /// <summary>
        /// 標準エラー出力確認
        /// </summary>
        private const string c_CheckStandardErrorOutput = "CheckStandardErrorOutput";
        /// <summary>
        /// Defaults to true both in the parameterless constructor and when Load finds no key.
        /// </summary>
        private bool m_CheckStandardErrorOutput;
        public bool CheckStandardErrorOutput
        {
            get { return this.m_CheckStandardErrorOutput; }
            set { this.m_CheckStandardErrorOutput = value; }
        }

        /// <summary>
        /// モジュール説明
        /// </summary>
        private const string c_ModuleDescription = "ModuleDescription";
        private string m_ModuleDescription;
        public string ModuleDescription
        {
            get { return this.m_ModuleDescription; }
            set { this.m_ModuleDescription = value; }
        }

        /// <summary>
        /// バージョン説明
        /// </summary>
        private const string c_VersionDescription = "VersionDescription";
        private string m_VersionDescription;
        public string VersionDescription
        {
            get { return this.m_VersionDescription; }
            set { this.m_VersionDescription = value; }
        }


        /// <summary>
        /// 新規作成用コンストラクタ
        /// </summary>
        public INILB4ModuleInfo4User()
        {
            // 初期化
            this.DefaultModuleFolderPath = String.Empty;    // モジュールフォルダパスの初期値Empty
            // No INIFile is bound here, so NewFile is true and FilePath and FileName return null
            // until SaveAs binds a file.
            this.m_ModuleInfoFileInfo = null;
            this.m_INIFile = null;
            this.m_ModuleFolderPath = String.Empty;
            this.m_ModuleRelativePath = String.Empty;
            this.m_OwnerCD = String.Empty;
            this.m_ModuleCD = String.Empty;
            this.m_StartTime = null;
            this.m_Arguments = String.Empty;
            this.m_EnvironmentVariables = String.Empty;
            this.m_AcceptReturnCDs = "0";                    // LB4は0を正常戻り値とする為、初期値0
            this.m_CompleteExpression = String.Empty;
            this.m_AbortExpression = String.Empty;
            this.m_CheckStandardErrorOutput = true;         // 初期値は標準エラー出力確認
            this.m_ModuleDescription = String.Empty;
            this.m_VersionDescription = String.Empty;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inModuleInfoFileInfo">モジュール情報ファイル情報</param>
        public INILB4ModuleInfo4User(FileInfo inModuleInfoFileInfo)
            :this(inModuleInfoFileInfo, String.Empty) { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inModuleInfoFileInfo">モジュール情報ファイル情報</param>
        /// <param name="inDefaultModuleFolderPath">モジュールファルダパス初期値</param>
        public INILB4ModuleInfo4User(FileInfo inModuleInfoFileInfo,string inDefaultModuleFolderPath)
        {
            // 初期化
            if (inDefaultModuleFolderPath == null) { this.DefaultModuleFolderPath = String.Empty; }
            else { this.DefaultModuleFolderPath = inDefaultModuleFolderPath; }

            // 読込
            this.m_ModuleInfoFileInfo = inModuleInfoFileInfo;
            // Bound before Load, which reads every value through m_INIFile.
            this.m_INIFile = new INIFile(this.m_ModuleInfoFileInfo.Directory.FullName,this.m_ModuleInfoFileInfo.Name, false, false);

            // This is a virtual call from the constructor. A derived Load override runs before the
            // derived constructor body, so it must not rely on state that body sets.
            this.Load();
        }

        /// <summary>
        /// 読込
        /// </summary>
        protected virtual void Load()
        {
            // 共通情報
            this.doGetModuleFolderPath();                       // モジュールフォルダパス
            // Order matters here: this reader combines its value with ModuleFolderPath, so the
            // folder path must already be loaded.
            this.doGetModuleRelativePath();                     // モジュール起動パス
            // An empty value gives null. Otherwise the value must be exactly 14 characters and
            // parse through UTCDateTime.TryParse, or the reason is FormatError. A time earlier
            // than now fails with reason in Past.
            this.doGetStartTime();                              // 開始時刻
            // An empty owner code is accepted. Otherwise Code_OwnerCD.Check_All validates and
            // normalises it, and a failure reports the checker's result code as the reason.
            this.doGetOwnerCD();                                // オーナーCD
            this.doGetModuleCD();                               // モジュールCD
            // Unlike the owner and module codes, arguments are always passed to their checker,
            // even when empty.
            this.doGetArguments();                              // 起動引数
            // The environment variables, return codes and two match strings are stored as read,
            // with no validation.
            this.m_EnvironmentVariables = m_INIFile[c_EnvironmentVariables].GetStringSingleValue(String.Empty);                  // 環境変数
            this.m_AcceptReturnCDs = m_INIFile[c_AcceptReturnCDs].GetStringSingleValue(String.Empty);                           // 正常戻り値
            this.m_CompleteExpression = m_INIFile[c_CompleteExpression].GetStringSingleValue(String.Empty);                     // 完了時文字列一致判定
            this.m_AbortExpression = m_INIFile[c_AbortExpression].GetStringSingleValue(String.Empty);                           // 停止時文字列一致判定
            // GetBool parses the value, so a malformed entry throws rather than falling back to
            // true.
            this.m_CheckStandardErrorOutput = this.GetBool(c_CheckStandardErrorOutput, true);   // 標準エラー出力確認

            // Both descriptions are multi-line values and pass through their own checkers, which
            // may rewrite them.
            this.doGetModuleDescription();          // モジュール説明
            this.doGetVersionDescription();         // バージョン説明
        }

        /// <summary>
        /// エラー処理
        /// </summary>
        /// <param name="inFieldName">項目名</param>
        protected void ThrowError(string inFieldName)
        {
            // Produces a message of the form "Invalid OwnerCD [ValueError]", with the key name
            // filled in.
            throw new UserException(String.Format("Invalid {0} [ValueError]", inFieldName));
        }

        /// <summary>
        /// エラー処理
        /// </summary>
        /// <param name="inFieldName">項目名</param>
        /// <param name="inReason">エラー理由</param>
        protected void ThrowError(string inFieldName, string inReason)
        {
            // The reason is either a fixed word such as Empty, Not Found, FormatError or
            // InvalidValue, or the name of a checker's result code.
            throw new UserException(String.Format("Invalid {0} [{1}]", inFieldName, inReason));
        }

        /// <summary>
        /// モジュールルートパス
        /// </summary>
        virtual protected void doGetModuleFolderPath()
        {
            // モジュールフォルダパス取込
            this.m_ModuleFolderPath = INIFile[c_ModuleFolderPath].GetStringSingleValue(DefaultModuleFolderPath);
            // The default is DefaultModuleFolderPath, which is empty unless the two-argument
            // constructor supplied one. An empty result is tolerated only while
            // INIAttribute.Exists is false. Otherwise this method throws UserException directly
            // with "Empty ModuleFolderPath" rather than going through ThrowError.
            if (String.IsNullOrEmpty(this.m_ModuleFolderPath))
            {
                // 1回目起動時以外はエラー
                if (this.m_INIFile.INIAttribute.Exists) { throw new UserException("Empty ModuleFolderPath"); }
                return;
            }

            // 形式チェック
            DirectoryInfo l_DirectoryInfo;
            // Format is checked before existence. A bad format reports the CheckPathResultCode
            // name, and a well-formed folder that does not exist reports Not Found.
            CheckPathResultCode l_CheckPathResultCode = FileControl.CheckFolderPath(this.m_ModuleFolderPath, out l_DirectoryInfo);
            if (l_CheckPathResultCode != CheckPathResultCode.OK) { this.ThrowError(c_ModuleFolderPath, l_CheckPathResultCode.ToString()); }

            // 存在確認
            if (!l_DirectoryInfo.Exists) { this.ThrowError(c_ModuleFolderPath, "Not Found"); }
        }

        /// <summary>
        /// モジュール起動パス
        /// </summary>
        private void doGetModuleRelativePath()
        {
            // モジュール起動パス取込
            this.m_ModuleRelativePath = this.m_INIFile[c_ModuleRelativePath].GetStringSingleValue(String.Empty);
            // Same first-run rule as the folder path, but reported through ThrowError with reason
            // Empty.
            if (String.IsNullOrEmpty(this.m_ModuleRelativePath))
            {
                // 1回目起動時以外はエラー
                if (this.m_INIFile.INIAttribute.Exists) { this.ThrowError(c_ModuleRelativePath, "Empty"); }
                return;
            }

            // 形式チェック
            FileInfo l_FileInfo;
            // For example, folder C:\Mod and relative path bin\run.exe are checked as
            // C:\Mod\bin\run.exe, which must exist as a file. A rooted relative path replaces the
            // folder, as Path.Combine does.
            CheckPathResultCode l_CheckPathResultCode = FileControl.CheckFilePath(Path.Combine(this.ModuleFolderPath, m_ModuleRelativePath), out l_FileInfo);
            if (l_CheckPathResultCode != CheckPathResultCode.OK) { this.ThrowError(c_ModuleRelativePath, l_CheckPathResultCode.ToString()); }

            // 存在確認
            if (!l_FileInfo.Exists) { this.ThrowError(c_ModuleRelativePath, "Not Found"); }
        }

        /// <summary>
        /// 開始時刻
        /// </summary>
        private void doGetStartTime()
        {
            // 開始時刻取込
            String l_StartTime = this.m_INIFile[c_StartTime].GetStringSingleValue(String.Empty);

            // Empty
            if (String.IsNullOrEmpty(l_StartTime)) { this.m_StartTime = null; return; }

            // フォーマットチェック
            if (l_StartTime.Length != 14) { this.ThrowError(c_StartTime, "FormatError"); }

            // 値の変換
            if (!UTCDateTime.TryParse(l_StartTime, true, out this.m_StartTime)) { this.ThrowError(c_StartTime, "FormatError"); }

            // 実行中時刻チェック
            if (this.m_StartTime.DateTime < UTCDateTime.NowDateTime.DateTime) { this.ThrowError(c_StartTime, "in Past"); }
        }

        /// <summary>
        /// オーナーCD
        /// </summary>
        private void doGetOwnerCD()
        {
            // オーナーCD取込
            this.m_OwnerCD = m_INIFile[c_OwnerCD].GetStringSingleValue(String.Empty);

            // Empty(作成時は自オーナーを指定する為制限)
            if (String.IsNullOrEmpty(this.m_OwnerCD)) { return; }

            // 値チェック
            Code_OwnerCD.CheckResultCode l_CheckResultCode = Code_OwnerCD.Check_All(this.m_OwnerCD, out this.m_OwnerCD);   // 作成時以外はシステムも指定可能
            if (l_CheckResultCode != Code_OwnerCD.CheckResultCode.OK) { this.ThrowError(c_OwnerCD, l_CheckResultCode.ToString()); }
        }

        /// <summary>
        /// モジュールCD
        /// </summary>
        private void doGetModuleCD()
        {
            // モジュールCD取込
            this.m_ModuleCD = m_INIFile[c_ModuleCD].GetStringSingleValue(String.Empty);

            // Empty
            if (String.IsNullOrEmpty(this.m_ModuleCD)) { return; }

            // 値チェック
            Code_LB4ModuleCD.CheckResultCode l_CheckResultCode = Code_LB4ModuleCD.Check(this.m_ModuleCD, out this.m_ModuleCD);
            // A non-empty module code is normalised by Code_LB4ModuleCD.Check through the out
            // argument before the result is judged.
            if (l_CheckResultCode != Code_LB4ModuleCD.CheckResultCode.OK) { this.ThrowError(c_ModuleCD, l_CheckResultCode.ToString()); }
        }

        /// <summary>
        /// 起動引数
        /// </summary>
        private void doGetArguments()
        {
            this.m_Arguments = m_INIFile[c_Arguments].GetStringSingleValue(String.Empty);

            Code_LB4Arguments.CheckResultCode l_CheckResultCode = Code_LB4Arguments.Check(this.m_Arguments, out this.m_Arguments);
            if (l_CheckResultCode != Code_LB4Arguments.CheckResultCode.OK) { this.ThrowError(c_Arguments, l_CheckResultCode.ToString()); };
        }

        /// <summary>
        /// LB4コンソールエンコード区分取込
        /// </summary>
        /// <param name="inKeyword">キーワード</param>
        /// <param name="inDefault">初期値</param>
        /// <returns>LB4コンソールエンコード区分</returns>
        private JsonConsoleEncodingCode doGetJsonConsoleEncoding(string inKeyword, JsonConsoleEncodingCode inDefault)
        {
            // 値取込
            JsonConsoleEncodingCode l_JsonConsoleEncodingCode;
            if (!EnumMethod.TryParse_Number<JsonConsoleEncodingCode>(m_INIFile[inKeyword].GetStringSingleValue(((int)inDefault).ToString()), out l_JsonConsoleEncodingCode)) { ThrowError(inKeyword); }
            return l_JsonConsoleEncodingCode;
        }

        /// <summary>
        /// Bool取込
        /// </summary>
        /// <param name="inKeyword">キーワード</param>
        /// <param name="inDefault">初期値</param>
        /// <returns>bool判定</returns>
        protected bool GetBool(string inKeyword, bool inDefault)
        {
            // readData取得
            bool l_Bool;
            // The default is turned into text with bool.ToString, giving True or False, so a
            // missing key parses back to the default. bool.TryParse accepts only true or false,
            // ignoring case, so a value such as yes or 1 throws InvalidValue.
            if (!bool.TryParse(m_INIFile[inKeyword].GetStringSingleValue(inDefault.ToString()), out l_Bool)) { ThrowError(inKeyword, "InvalidValue"); }
            return l_Bool;
        }

        /// <summary>
        /// モジュール説明
        /// </summary>
        private void doGetModuleDescription()
        {
            // 取込
            m_ModuleDescription = m_INIFile[c_ModuleDescription].GetStringMultiLineValue(String.Empty);

            // 値チェック
            Code_LB4ModuleDescription.CheckResultCode l_CheckResultCode = Code_LB4ModuleDescription.Check(m_ModuleDescription, out m_ModuleDescription);
            if (l_CheckResultCode != Code_LB4ModuleDescription.CheckResultCode.OK) { this.ThrowError(c_ModuleDescription, l_CheckResultCode.ToString()); }
        }

        /// <summary>
        /// バージョン説明
        /// </summary>
        private void doGetVersionDescription()
        {
            // 取込
            m_VersionDescription = m_INIFile[c_VersionDescription].GetStringMultiLineValue(String.Empty);

            // 値チェック
            Code_LB4VersionDescription.CheckResultCode l_CheckResultCode = Code_LB4VersionDescription.Check(m_VersionDescription, out m_VersionDescription);
            if (l_CheckResultCode != Code_LB4VersionDescription.CheckResultCode.OK) { this.ThrowError(c_VersionDescription, l_CheckResultCode.ToString()); }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public virtual void Save()
        {
            // Every property is written back whether or not it changed, and the file is persisted
            // once at the end.
            this.m_INIFile[c_ModuleFolderPath].SetStringSingleValue(this.m_ModuleFolderPath);
            this.m_INIFile[c_ModuleRelativePath].SetStringSingleValue(this.m_ModuleRelativePath);
            this.m_INIFile[c_OwnerCD].SetStringSingleValue(this.m_OwnerCD);
            this.m_INIFile[c_ModuleCD].SetStringSingleValue(this.m_ModuleCD);
            if (this.m_StartTime == null)
            {
                this.m_INIFile[c_StartTime].SetStringSingleValue(String.Empty);
            }
            else
            {
                this.m_INIFile[c_StartTime].SetStringSingleValue(this.m_StartTime.SaveDateTime);
            }
            this.m_INIFile[c_Arguments].SetStringSingleValue(this.m_Arguments);
            this.m_INIFile[c_EnvironmentVariables].SetStringSingleValue(this.m_EnvironmentVariables);
            this.m_INIFile[c_AcceptReturnCDs].SetStringSingleValue(this.m_AcceptReturnCDs);
            this.m_INIFile[c_CompleteExpression].SetStringSingleValue(this.m_CompleteExpression);
            this.m_INIFile[c_AbortExpression].SetStringSingleValue(this.m_AbortExpression);
            this.m_INIFile[c_CheckStandardErrorOutput].SetBoolSingleValue(this.m_CheckStandardErrorOutput);
            this.m_INIFile[c_ModuleDescription].SetStringMultiLineValue(this.m_ModuleDescription);
            this.m_INIFile[c_VersionDescription].SetStringMultiLineValue(this.m_VersionDescription);

            // The property setters change only fields. Values reach the INIFile through the Set
            // calls above and are persisted by this call, which is passed
            // LB4Environments.SystemCD.
            this.m_INIFile.Save(LB4Environments.SystemCD);
        }

        /// <summary>
        /// 名前を付けて保存
        /// </summary>
        /// <param name="inFilePath">ファイルパス</param>
        public virtual void SaveAs(string inFilePath)
        {
            // Builds a FileInfo from the path and hands it to the FileInfo overload.
            this.SaveAs(new FileInfo(inFilePath));
        }

        /// <summary>
        /// 名前を付けて保存
        /// </summary>
        /// <param name="inFileInfo">ファイル情報</param>
        public virtual void SaveAs(FileInfo inFileInfo)
        {
            // Rebinds the instance to the new file before writing, so later FilePath, FileName and
            // Save calls use the new location and NewFile becomes false. No Load runs, so the
            // current in-memory values are what gets written.
            this.m_ModuleInfoFileInfo = inFileInfo;
            this.m_INIFile = new INIFile(this.m_ModuleInfoFileInfo.Directory.FullName, this.m_ModuleInfoFileInfo.Name, false, false);

            this.Save();
        }

        // オーナーCD確認
        public bool IsPublicOwner { get { if (this.OwnerCD == BRGEnvironments.BridgeSystemCD) { return true; } else { return false; } } }
    }
}
