using System;
using System.Collections.Generic;
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// INI ファイル (key=value のテキストファイル)
    /// Each line "key=value" holds one value; a multi-line value is one line per text line under the same key.
    /// Lines without '=' and lines starting with ';' are skipped on loading. Saving writes "; systemCD" as the first
    /// line and then every key line in the order loaded, keys set for the first time at the end.
    /// </summary>
    public class INIFile
    {
        /// <summary>コメント行の先頭</summary>
        private const char c_Comment = ';';

        /// <summary>キーと値の行一覧 (読込順)</summary>
        private List<KeyValuePair<string, string>> m_LineList = new List<KeyValuePair<string, string>>();

        /// <summary>読込専用 (Save 不可)</summary>
        private bool m_ReadOnly;

        /// <summary>ファイルパス</summary>
        public string INIFilePath { get; private set; }
        /// <summary>ファイル名</summary>
        public string INIFileName { get; private set; }
        /// <summary>読込時のファイル属性 (Exists: 読込時に存在したか)</summary>
        public FileInfo INIAttribute { get; private set; }

        /// <summary>
        /// コンストラクター (ファイルが無い場合は空として読込)
        /// </summary>
        /// <param name="inFolderPath">フォルダパス</param>
        /// <param name="inFileName">ファイル名</param>
        /// <param name="inMustExist">true: ファイルが無い場合は FileNotFoundException</param>
        /// <param name="inReadOnly">true: Save は InvalidOperationException</param>
        public INIFile(string inFolderPath, string inFileName, bool inMustExist, bool inReadOnly)
        {
            this.INIFileName = inFileName;
            this.INIFilePath = Path.Combine(inFolderPath, inFileName);
            m_ReadOnly = inReadOnly;

            // The attribute is read here once, so Exists keeps the state at loading.
            this.INIAttribute = new FileInfo(this.INIFilePath);
            if (!this.INIAttribute.Exists)
            {
                if (inMustExist) { throw new FileNotFoundException("INI File Not Found : " + this.INIFilePath, this.INIFilePath); }
                return;
            }

            foreach (string l_Line in File.ReadAllLines(this.INIFilePath))
            {
                int l_Index = l_Line.IndexOf('=');
                if (l_Index < 0 || l_Line[0] == c_Comment) { continue; }

                m_LineList.Add(new KeyValuePair<string, string>(l_Line.Substring(0, l_Index).Trim(), l_Line.Substring(l_Index + 1)));
            }
        }

        /// <summary>値</summary>
        public INIValue this[string inKey] { get { return new INIValue(this, inKey); } }

        /// <summary>キーの値一覧</summary>
        internal List<string> GetValues(string inKey)
        {
            List<string> l_ValueList = new List<string>();
            foreach (KeyValuePair<string, string> l_Line in m_LineList)
            {
                if (l_Line.Key == inKey) { l_ValueList.Add(l_Line.Value); }
            }
            return l_ValueList;
        }

        /// <summary>キーの値一覧を置換え (最初の行の位置に)</summary>
        internal void SetValues(string inKey, string[] inValues)
        {
            int l_Index = m_LineList.FindIndex(l_Line => l_Line.Key == inKey);
            if (l_Index < 0) { l_Index = m_LineList.Count; }
            m_LineList.RemoveAll(l_Line => l_Line.Key == inKey);

            foreach (string l_Value in inValues)
            {
                m_LineList.Insert(l_Index++, new KeyValuePair<string, string>(inKey, l_Value));
            }
        }

        /// <summary>保存</summary>
        /// <param name="inSystemCD">保存するシステムCD</param>
        public void Save(string inSystemCD)
        {
            if (m_ReadOnly) { throw new InvalidOperationException("INI File Read Only : " + this.INIFilePath); }
            this.SaveAs(inSystemCD, this.INIFilePath);
        }

        /// <summary>別のパスに保存</summary>
        /// <param name="inSystemCD">保存するシステムCD</param>
        /// <param name="inFilePath">保存先ファイルパス</param>
        public void SaveAs(string inSystemCD, string inFilePath)
        {
            List<string> l_TextList = new List<string>();
            l_TextList.Add(c_Comment + " " + inSystemCD);
            foreach (KeyValuePair<string, string> l_Line in m_LineList)
            {
                l_TextList.Add(l_Line.Key + "=" + l_Line.Value);
            }
            File.WriteAllLines(inFilePath, l_TextList);
        }
    }

    /// <summary>
    /// INI ファイルの値
    /// </summary>
    public class INIValue
    {
        /// <summary>改行</summary>
        private static readonly string[] c_NewLines = new string[] { "\r\n", "\n", "\r" };

        private INIFile m_INIFile;
        private string m_Key;

        internal INIValue(INIFile inINIFile, string inKey)
        {
            m_INIFile = inINIFile;
            m_Key = inKey;
        }

        /// <summary>1 行の値 (キーが無い場合は初期値)</summary>
        public string GetStringSingleValue(string inDefault)
        {
            List<string> l_ValueList = m_INIFile.GetValues(m_Key);
            if (l_ValueList.Count == 0) { return inDefault; }
            return l_ValueList[0];
        }

        /// <summary>bool の値 (キーが無い、または bool でない場合は初期値)</summary>
        public bool GetBoolSingleValue(bool inDefault)
        {
            bool l_Bool;
            if (!bool.TryParse(this.GetStringSingleValue(inDefault.ToString()), out l_Bool)) { return inDefault; }
            return l_Bool;
        }

        /// <summary>複数行の値 (行は Environment.NewLine で連結、キーが無い場合は初期値)</summary>
        public string GetStringMultiLineValue(string inDefault)
        {
            List<string> l_ValueList = m_INIFile.GetValues(m_Key);
            if (l_ValueList.Count == 0) { return inDefault; }
            return String.Join(Environment.NewLine, l_ValueList);
        }

        /// <summary>1 行の値を設定</summary>
        public void SetStringSingleValue(string inValue)
        {
            m_INIFile.SetValues(m_Key, new string[] { inValue });
        }

        /// <summary>bool の値を設定</summary>
        public void SetBoolSingleValue(bool inValue)
        {
            this.SetStringSingleValue(inValue.ToString());
        }

        /// <summary>複数行の値を設定</summary>
        public void SetStringMultiLineValue(string inValue)
        {
            m_INIFile.SetValues(m_Key, inValue.Split(c_NewLines, StringSplitOptions.None));
        }
    }
}
