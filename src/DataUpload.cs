/*
 * Uploads a file piece by piece. Each worker reads its slice of the local file, encodes it with
 * Piece.Encode under BaseKey and PUTs it to BucketName under the data name the retry wrapper
 * supplies; nothing is done after the upload.
 */
using System.IO;
using lorrevia.com.Bridge.Common;
using lorrevia.com.AWS.Common;
using System.Net;

namespace lorrevia.com.LB4.Common
{
    public class DataUpload : DataTransportBase
    {
        public DataUpload(CancelControllerSimple inCancelController, string inAccessKey, string inSecretAccessKey, string inSystemName, string inBucketName) : base(inCancelController, inAccessKey, inSecretAccessKey, inSystemName, inBucketName)
        {
        }

        /// <summary>
        /// 実行するスレッド名
        /// </summary>
        internal override string GetThreadName()
        {
            return "DataUpload";
        }

        internal override byte[] S3Before(WorkerInstance inWorkerInstance)
        {
            byte[] binary;
            // Opens a reader at the piece's Position with read, write and delete sharing, so other
            // handles on the file are not blocked. If Read cannot return the requested Length, the
            // file is treated as shorter than expected.
            using (lorrevia.com.Bridge.Common.BinaryReader bl = new lorrevia.com.Bridge.Common.BinaryReader(this.FileInfo.FullName, inWorkerInstance.Position, (FileShare.Read | FileShare.Write | FileShare.Delete)))
            {
                if (bl.Read(inWorkerInstance.Length) == false)
                {
                    throw new TransportException("Read Error(EOF)" + this.FileInfo.FullName);
                }
                binary = bl.Binary;
            }

            return Piece.Encode(this.BaseKey, binary);
        }

        internal override byte[] S3Transport(S3Client inS3Client, string inDataName, byte[] inPiece)
        {
            S3ResultInfo resultInfo = inS3Client.Put(this.BucketName, inDataName, inPiece);
            // Any status other than 200 OK throws. The null return reaches S3After as the response
            // content, and the upload has none.
            if (resultInfo.HttpStatus != HttpStatusCode.OK)
            {
                throw new TransportException(AWSRestException.GetExceptionMessage(resultInfo));
            }
            return null;
        }

        internal override void S3After(WorkerInstance inWorkerInstance, byte[] inBinary)
        {
        }
    }
}
