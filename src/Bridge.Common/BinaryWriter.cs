/*
 * Writes byte arrays to one file in call order through a write-only stream held open until
 * Dispose. The caller's FileMode decides whether the file is extended or started over.
 */
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// バイナリ書込 (順次追記)
    /// </summary>
    public class BinaryWriter : DisposeBase
    {
        /// <summary>ファイルストリーム</summary>
        private FileStream m_FileStream;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inFilePath">ファイルパス</param>
        /// <param name="inFileShare">共有モード</param>
        /// <param name="inFileMode">オープンモード</param>
        public BinaryWriter(string inFilePath, FileShare inFileShare, FileMode inFileMode)
        {
            this.AddRelease(doRelease);
            m_FileStream = new FileStream(inFilePath, inFileMode, FileAccess.Write, inFileShare);
        }

        private void doRelease()
        {
            m_FileStream.Dispose();
        }

        /// <summary>書込</summary>
        public void Write(byte[] inBinary)
        {
            // FileStream buffers writes, so the bytes may reach the file only when the stream is
            // flushed or disposed.
            m_FileStream.Write(inBinary, 0, inBinary.Length);
        }
    }
}
