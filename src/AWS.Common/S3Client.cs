/*
 * Wraps one AWSSDK S3 client for blocking, whole-object storage and retrieval by bucket and key.
 * The constructor fixes the region, the addressing style and the request timeout. Put and Get each
 * wait on one SDK call and turn an S3 error answer into an S3ResultInfo, while an exception
 * without an HTTP status passes to the caller. AWSRestException turns such a result into one
 * message line, and Dispose, through DisposeBase, disposes the SDK client.
 */
using System;
using System.IO;
using System.Net;

using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

using lorrevia.com.Bridge.Common;

namespace lorrevia.com.AWS.Common
{
    /// <summary>
    /// S3 操作クライアント (AWSSDK.S3)
    /// The endpoint is AWSSDK's own choice: the region's, or the one that the AWS_ENDPOINT_URL_S3 setting names.
    /// An error answer from S3 comes back as an S3ResultInfo with its status; failing to reach S3 throws.
    /// </summary>
    public class S3Client : DisposeBase
    {
        /// <summary>AWS S3 クライアント</summary>
        private AmazonS3Client m_AmazonS3Client;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="inAccessKey">アクセスキー</param>
        /// <param name="inSecretAccessKey">シークレットアクセスキー</param>
        /// <param name="inSystemName">リージョンのシステム名 (us-east-1 など)</param>
        /// <param name="inForcePathStyle">AmazonS3Config.ForcePathStyle (true: バケット名をパスに置く)</param>
        /// <param name="inTimeoutMilliseconds">要求のタイムアウト (ミリ秒)</param>
        public S3Client(string inAccessKey, string inSecretAccessKey, string inSystemName, bool inForcePathStyle, int inTimeoutMilliseconds)
        {
            // Registering the release here ties the SDK client's lifetime to this object's
            // Dispose.
            this.AddRelease(doRelease);

            AmazonS3Config l_AmazonS3Config = new AmazonS3Config();
            l_AmazonS3Config.RegionEndpoint = RegionEndpoint.GetBySystemName(inSystemName);
            l_AmazonS3Config.ForcePathStyle = inForcePathStyle;
            // The timeout applies to each request, so 30000 means 30 seconds.
            l_AmazonS3Config.Timeout = TimeSpan.FromMilliseconds(inTimeoutMilliseconds);
            m_AmazonS3Client = new AmazonS3Client(new BasicAWSCredentials(inAccessKey, inSecretAccessKey), l_AmazonS3Config);
        }

        private void doRelease()
        {
            m_AmazonS3Client.Dispose();
        }

        /// <summary>
        /// 格納
        /// </summary>
        public S3ResultInfo Put(string inBucketName, string inKey, byte[] inBinary)
        {
            PutObjectRequest l_PutObjectRequest = new PutObjectRequest();
            l_PutObjectRequest.BucketName = inBucketName;
            l_PutObjectRequest.Key = inKey;
            l_PutObjectRequest.InputStream = new MemoryStream(inBinary);
            // With chunk encoding off, the SDK sends the body in one piece with its length instead
            // of as signed aws-chunked parts.
            l_PutObjectRequest.UseChunkEncoding = false;
            try
            {
                // GetResult blocks the calling thread and rethrows the SDK's own exception rather
                // than an AggregateException, which lets the catch filter below see it.
                PutObjectResponse l_PutObjectResponse = m_AmazonS3Client.PutObjectAsync(l_PutObjectRequest).GetAwaiter().GetResult();
                return new S3ResultInfo(l_PutObjectResponse.HttpStatusCode, null, null, null);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != 0)
            {
                // Only exceptions that carry an HTTP status reach here. The result then holds that
                // status with S3's error code and message, and no content.
                return new S3ResultInfo(ex.StatusCode, null, ex.ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// 取得
        /// </summary>
        public S3ResultInfo Get(string inBucketName, string inKey)
        {
            try
            {
                using (GetObjectResponse l_GetObjectResponse = m_AmazonS3Client.GetObjectAsync(inBucketName, inKey).GetAwaiter().GetResult())
                using (MemoryStream l_MemoryStream = new MemoryStream())
                {
                    // The whole object is copied into memory, so it must fit in one byte array,
                    // and the copy is made before the response and its stream are disposed.
                    l_GetObjectResponse.ResponseStream.CopyTo(l_MemoryStream);
                    return new S3ResultInfo(l_GetObjectResponse.HttpStatusCode, l_MemoryStream.ToArray(), null, null);
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode != 0)
            {
                return new S3ResultInfo(ex.StatusCode, null, ex.ErrorCode, ex.Message);
            }
        }
    }

    /// <summary>
    /// S3 処理結果
    /// </summary>
    public class S3ResultInfo
    {
        /// <summary>HTTP ステータス</summary>
        public HttpStatusCode HttpStatus { get; private set; }
        /// <summary>取得した内容</summary>
        public byte[] Content { get; private set; }
        /// <summary>S3 のエラーコード</summary>
        public string ErrorCode { get; private set; }
        /// <summary>S3 のエラーメッセージ</summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public S3ResultInfo(HttpStatusCode inHttpStatus, byte[] inContent, string inErrorCode, string inErrorMessage)
        {
            this.HttpStatus = inHttpStatus;
            this.Content = inContent;
            this.ErrorCode = inErrorCode;
            this.ErrorMessage = inErrorMessage;
        }
    }

    /// <summary>
    /// AWS REST エラー応答のメッセージ
    /// </summary>
    public static class AWSRestException
    {
        /// <summary>ステータス、S3 のエラーコードとメッセージ</summary>
        public static string GetExceptionMessage(S3ResultInfo inS3ResultInfo)
        {
            // For a missing key the text reads "S3 Error : 404 NotFound [NoSuchKey]" followed by
            // S3's message, so the status shows both as a number and as its enum name.
            return String.Format("S3 Error : {0} {1} [{2}] {3}", (int)inS3ResultInfo.HttpStatus, inS3ResultInfo.HttpStatus, inS3ResultInfo.ErrorCode, inS3ResultInfo.ErrorMessage);
        }
    }
}
