/*
 * Stores a text message in S3 as numbered, encoded pieces and reads it back, returning a short
 * reference string for the database. Write generates a message ID and a base key, splits the text
 * into chunks of PieceStringSize characters and uploads each chunk through LB4S3Control's retry
 * wrapper with doWriteS3, which encodes it with Piece.Encode. Read splits the reference back into
 * ID and key, then fetches pieces 0, 1, 2 and so on with doReadS3 until one is not found. Each
 * call overwrites the instance properties that doWriteS3 and doReadS3 read.
 */
using lorrevia.com.AWS.Common;
using lorrevia.com.Bridge.Common;
using System.Net;
using System.Text;

namespace lorrevia.com.LB4.Common
{
    public class MessageTransport : DisposeBase
    {
        public string AccessKey { get; private set; }
        public string SecretAccessKey { get; private set; }
        public string SystemName { get; private set; }
        public string BucketName { get; private set; }
        public int DBMaximumLength { get; private set; }
        public int PieceStringSize { get; private set; }

        public string OwnerID { get; private set; }
        public string OwnerCD { get; private set; }
        public string TaskInstanceID { get; private set; }

        public string MessageID { get; private set; }
        public string BaseKey { get; private set; }
        public int PieceCount { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public MessageTransport(string inAccessKey, string inSecretAccessKey, string inSystemName, string inBucketName, int inDBMaximumLength, int inPieceSize)
        {
            this.AddRelease(doRelease);
            this.AccessKey = inAccessKey;
            this.SecretAccessKey = inSecretAccessKey;
            this.SystemName = inSystemName;
            this.BucketName = inBucketName;
            this.DBMaximumLength = inDBMaximumLength;
            // inPieceSize is halved into a character count, and Write converts each chunk of that
            // many characters with String2UnicodeByte.
            this.PieceStringSize = inPieceSize / 2;
        }

        private void doRelease()
        {
        }

        public string Write(string inOwnerID, string inOwnerCD, string inTaskInstanceID, string inMessage)
        {
            this.OwnerID = inOwnerID;
            this.OwnerCD = inOwnerCD;
            this.TaskInstanceID = inTaskInstanceID;
            this.MessageID = GUID.GetGUID();
            this.BaseKey = GUID.GetGUID();
            // The returned reference is MessageID followed by BaseKey. Read takes them back as two
            // 32-character halves, so both GUID strings must be 32 characters long.
            string outDBMessage = this.MessageID + this.BaseKey;

            // Example: a 10-character message with PieceStringSize 4 gives 10 / 4 = 2, and the
            // remainder raises it to 3 pieces of 4, 4 and 2 characters. An empty message gives 0
            // pieces, and Read then returns an empty string.
            int maxP = inMessage.Length / this.PieceStringSize;
            if ((this.PieceStringSize * maxP) != inMessage.Length)
            {
                ++maxP;
            }

            int index = 0;
            using (LB4S3Control s3Control = new LB4S3Control(this.AccessKey, this.SecretAccessKey, this.SystemName))
            {
                for (int p = 0; p < maxP; ++p)
                {
                    int length = inMessage.Length - index;
                    if (length > this.PieceStringSize)
                    {
                        length = this.PieceStringSize;
                    }
                    byte[] piece = ConvertMethod.String2UnicodeByte(inMessage.Substring(index, length));
                    // p is passed with the owner, task and message IDs to CallAPI_RetryControl,
                    // which supplies the data name to doWriteS3. Read depends on the numbers
                    // running contiguously from 0.
                    s3Control.CallAPI_RetryControl(this.doWriteS3, this.OwnerID, this.OwnerCD, this.TaskInstanceID, this.MessageID, p, piece);
                    index += length;
                }
            }
            return outDBMessage;
        }
        private byte[] doWriteS3(S3Client inS3Client, string inDataName, byte[] inPiece)
        {
            // Each piece is encoded with this message's BaseKey before the PUT; any status other
            // than 200 OK throws.
            byte[] encodedPiece = Piece.Encode(this.BaseKey, inPiece);
            S3ResultInfo resultInfo = inS3Client.Put(this.BucketName, inDataName, encodedPiece);
            if (resultInfo.HttpStatus != HttpStatusCode.OK)
            {
                throw new TransportException(AWSRestException.GetExceptionMessage(resultInfo));
            }
            return null;
        }

        public string Read(string inOwnerID, string inOwnerCD, string inTaskInstanceID, string inDBMessage)
        {
            this.OwnerID = inOwnerID;
            this.OwnerCD = inOwnerCD;
            this.TaskInstanceID = inTaskInstanceID;
            // Reverses the concatenation in Write: characters 0 to 31 are the message ID and 32 to
            // 63 the base key. Shorter input throws from Substring.
            this.MessageID = inDBMessage.Substring(0, 32);
            this.BaseKey = inDBMessage.Substring(32, 32);

            StringBuilder outMessage = new StringBuilder();
            int index = 0;
            using (LB4S3Control s3Control = new LB4S3Control(this.AccessKey, this.SecretAccessKey, this.SystemName))
            {
                // Reads pieces in order until doReadS3 returns null. The first missing piece
                // number ends the loop, so no later piece is read.
                while (true)
                {
                    byte[] piece = s3Control.CallAPI_RetryControl(this.doReadS3, this.OwnerID, this.OwnerCD, this.TaskInstanceID, this.MessageID, index, null);
                    if (piece == null)
                    {
                        break;
                    }

                    outMessage.Append(ConvertMethod.UnicodeByte2String(piece));
                    ++index;
                }
            }
            return outMessage.ToString();
        }

        private byte[] doReadS3(S3Client inS3Client, string inDataName, byte[] inPiece)
        {
            S3ResultInfo resultInfo = inS3Client.Get(this.BucketName, inDataName);
            // 200 returns the decoded bytes after Piece.Decode checks the hash, 404 returns null
            // to mark the end, and any other status throws.
            if (resultInfo.HttpStatus == HttpStatusCode.OK)
            {
                return Piece.Decode(inDataName, this.BaseKey, resultInfo.Content);
            }
            else if (resultInfo.HttpStatus == HttpStatusCode.NotFound)
            {
                return null;
            }
            else
            {
                throw new TransportException(AWSRestException.GetExceptionMessage(resultInfo));
            }
        }
    }
}
