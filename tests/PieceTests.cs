/*
 * Tests Piece.Encode and Piece.Decode with one base key from GUID.GetGUID, shared by every test,
 * and a UTF-8 plain text.
 */
using System.Text;

using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Common;
using Xunit;

namespace lorrevia.com.LB4.Common.Tests
{
    /// <summary>
    /// The piece format: round trip, hash check and length check.
    /// </summary>
    public class PieceTests
    {
        private static readonly string s_BaseKey = GUID.GetGUID();
        private static readonly byte[] s_Plain = Encoding.UTF8.GetBytes("a piece of text that spans more than one cipher block");

        [Fact]
        public void Decode_GivesEncodedBytesBack()
        {
            byte[] l_Piece = Piece.Encode(s_BaseKey, s_Plain);
            // The first Decode argument is only a name; the key must match the one used by Encode.
            Assert.Equal(s_Plain, Piece.Decode("piece", s_BaseKey, l_Piece));
        }

        [Fact]
        public void Decode_ChangedBodyOrWrongKeyIsHashUnmatch()
        {
            byte[] l_Piece = Piece.Encode(s_BaseKey, s_Plain);
            // A different key is reported as a hash mismatch rather than as a decryption failure.
            Assert.StartsWith("Hash Unmatch", Assert.Throws<TransportException>(() => Piece.Decode("piece", GUID.GetGUID(), l_Piece)).Message);

            // Flips the lowest bit of the last byte, so the length stays valid and only the hash
            // check can catch it.
            l_Piece[l_Piece.Length - 1] ^= 1;
            Assert.StartsWith("Hash Unmatch", Assert.Throws<TransportException>(() => Piece.Decode("piece", s_BaseKey, l_Piece)).Message);
        }

        [Fact]
        public void Decode_ShortInputIsFormatError()
        {
            // Twenty zero bytes are refused for their length before any hash check.
            Assert.StartsWith("Piece Format Error", Assert.Throws<TransportException>(() => Piece.Decode("piece", s_BaseKey, new byte[20])).Message);
        }
    }
}
