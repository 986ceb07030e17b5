/*
 * Packs a binary block into a self-checking piece and unpacks it. The layout is a 4-byte
 * big-endian length, the 16-byte MD5 of the plain data, then the data encoded with
 * CryptoP1_PaddingControl, keyed by the base key plus the MD5 in hex. Decode reverses the layout,
 * decodes to the stored length and throws when the recomputed MD5 differs.
 */
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// I:4 / H:16 / B:n
    /// </summary>
    public class Piece
    {
        public static byte[] Encode(string inBaseKey, byte[] inBinary)
        {
            byte[] length = ConvertMethod.Int2BigEndianBytes(inBinary.Length);
            byte[] md5 = ConvertMethod.GetMD5(inBinary);
            // The key combines the per-transfer base key with the hex MD5, so Decode can rebuild
            // it from the header.
            byte[] encodedBinary = new CryptoP1_PaddingControl(inBaseKey + ConvertMethod.Byte2HexString(md5)).Encode(inBinary);

            byte[] encodedPiece = new byte[4 + 16 + encodedBinary.Length];
            System.Array.Copy(length, 0, encodedPiece, 0, 4);
            System.Array.Copy(md5, 0, encodedPiece, 4, 16);
            System.Array.Copy(encodedBinary, 0, encodedPiece, 4 + 16, encodedBinary.Length);
            return encodedPiece;
        }

        public static byte[] Decode(string inDataName,string inBaseKey, byte[] inBinary)
        {
            // The input must be at least 21 bytes: the 20-byte header plus one encoded byte.
            if (inBinary.Length < (4 + 16 + 1))
            {
                throw new TransportException("Piece Format Error : " + inDataName);
            }

            byte[] length = new byte[4];
            byte[] md5 = new byte[16];
            byte[] encodedBinary = new byte[inBinary.Length - (4 + 16)];
            System.Array.Copy(inBinary, 0, length, 0, 4);
            System.Array.Copy(inBinary, 4, md5, 0, 16);
            System.Array.Copy(inBinary, 4 + 16, encodedBinary, 0, encodedBinary.Length);

            int len =ConvertMethod.BigEndianBytes2Int(length);
            // len trims the decoded output back to the original size before the hash is compared.
            byte[] binary = new CryptoP1_PaddingControl(inBaseKey + ConvertMethod.Byte2HexString(md5)).Decode(encodedBinary, len);
            if (CheckMethod.CompareBytes(md5, ConvertMethod.GetMD5(binary)) == false)
            {
                throw new TransportException("Hash Unmatch : " + inDataName);
            }
            return binary;
        }
    }
}
