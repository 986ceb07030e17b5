/*
 * Reads fixed-length blocks from a file starting at a given offset. The stream stays open between
 * calls, so each Read continues where the last one ended.
 */
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// バイナリ読込 (指定位置から)
    /// </summary>
    public class BinaryReader : DisposeBase
    {
        /// <summary>ファイルストリーム</summary>
        private FileStream m_FileStream;

        /// <summary>読込んだバイナリ</summary>
        public byte[] Binary { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inFilePath">ファイルパス</param>
        /// <param name="inPosition">読込開始位置</param>
        /// <param name="inFileShare">共有モード</param>
        public BinaryReader(string inFilePath, long inPosition, FileShare inFileShare)
        {
            this.AddRelease(doRelease);
            m_FileStream = new FileStream(inFilePath, FileMode.Open, FileAccess.Read, inFileShare);
            // A position past the end of the file is allowed, and the first Read then returns
            // false.
            m_FileStream.Position = inPosition;
        }

        private void doRelease()
        {
            m_FileStream.Dispose();
        }

        /// <summary>
        /// 読込 (残りが指定の長さに満たない場合は false)
        /// </summary>
        /// <param name="inLength">読込む長さ</param>
        public bool Read(int inLength)
        {
            byte[] l_Binary = new byte[inLength];
            // A short tail counts as a failure: with 10 bytes left and a length of 16, the 10
            // bytes are consumed, false is returned and Binary keeps the previous block.
            if (m_FileStream.ReadAtLeast(l_Binary, inLength, false) < inLength) { return false; }

            this.Binary = l_Binary;
            return true;
        }
    }
}
