using System;
using System.Security.Cryptography;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// P1 暗号化 (パディング付き)
    /// AES-256-CBC: the key is the SHA-256 of the whole key string and the IV its MD5. Encode pads with zeros up to
    /// the 16-byte block; Decode cuts the result back to the plain length.
    /// </summary>
    public class CryptoP1_PaddingControl
    {
        /// <summary>暗号キー</summary>
        private byte[] m_Key;
        /// <summary>初期化ベクトル</summary>
        private byte[] m_IV;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inKey">キー文字列</param>
        public CryptoP1_PaddingControl(string inKey)
        {
            byte[] l_KeyBinary = Encoding.UTF8.GetBytes(inKey);
            m_Key = SHA256.HashData(l_KeyBinary);
            m_IV = MD5.HashData(l_KeyBinary);
        }

        /// <summary>暗号化</summary>
        public byte[] Encode(byte[] inBinary)
        {
            using (Aes l_Aes = Aes.Create())
            {
                l_Aes.Key = m_Key;
                return l_Aes.EncryptCbc(inBinary, m_IV, PaddingMode.Zeros);
            }
        }

        /// <summary>復号</summary>
        /// <param name="inBinary">暗号化バイナリ</param>
        /// <param name="inLength">平文の長さ</param>
        public byte[] Decode(byte[] inBinary, int inLength)
        {
            byte[] l_Binary;
            using (Aes l_Aes = Aes.Create())
            {
                l_Aes.Key = m_Key;
                l_Binary = l_Aes.DecryptCbc(inBinary, m_IV, PaddingMode.None);
            }
            Array.Resize(ref l_Binary, inLength);
            return l_Binary;
        }
    }
}
