/*
 * Runs an S3 operation, supplied as a CallS3 delegate, against a lazily created S3Client. Failures
 * are retried after a fixed pause and each one is logged as a warning. The client is built from
 * the stored access key, secret and system name with the timeout from INILB4API. It is discarded
 * after every failed attempt and disposed through doRelease when the base class releases. Retry
 * count, interval and timeout all come from the INILB4API instance fetched in the constructor.
 */
using System;

using lorrevia.com.Bridge.Common;
using lorrevia.com.AWS.Common;
using lorrevia.com.LB4.Json;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// LB4S3操作クラス
    /// </summary>
    public class LB4S3Control : LB4WriteMessageBase
    {
        /// <summary>
        /// LB4API平衡情報クラス
        /// </summary>
        private INILB4API m_INILB4API;

        /// <summary>
        /// S3操作クラス
        /// </summary>
        private S3Client m_S3Client;

        /// <summary>
        /// S3操作デリゲート定義
        /// </summary>
        /// <param name="inS3Client">S3操作クライアント</param>
        /// <param name="inDataName">データ名</param>
        /// <param name="inPiece">Pieceバイナリ</param>
        /// <returns>バイナリ</returns>
        public delegate byte[] CallS3(S3Client inS3Client, string inDataName, byte[] inPiece);

        /// <summary>
        /// アクセスキー
        /// </summary>
        private string m_AccessKey;

        /// <summary>
        /// シークレットアクセスキー
        /// </summary>
        private string m_SecretAccessKey;

        /// <summary>
        /// システム名称
        /// </summary>
        private string m_SystemName;

        /// <summary>
        /// メソッド名
        /// </summary>
        public override string MethodName { get { return "LB4S3Control"; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inAccessKey">アクセスキー</param>
        /// <param name="inSecretAccessKey">シークレットアクセスキー</param>
        /// <param name="inSystemName">システム名称</param>
        public LB4S3Control(string inAccessKey, string inSecretAccessKey, string inSystemName)
            :base()
        {
            // Registers doRelease with the base class so that its release step can dispose any
            // open client.
            base.AddRelease(doRelease);

            // API平衡情報取得
            m_INILB4API = INILB4API.INIInstance;

            // Kept so that a fresh client can be built after a failed attempt discards the old
            // one.
            m_AccessKey = inAccessKey;
            m_SecretAccessKey = inSecretAccessKey;
            m_SystemName = inSystemName;
        }

        /// <summary>
        /// S3操作クライアントクラス生成
        /// </summary>
        private void doCreateS3Client()
        {
            // S3操作クライアントクラス生成
            m_S3Client = new S3Client(m_AccessKey, m_SecretAccessKey, m_SystemName, false, m_INILB4API.S3TimeoutMilliseconds);
        }

        /// <summary>
        /// S3操作クライアントクラス破棄
        /// </summary>
        private void doDisposeS3Client()
        {
            // S3操作クライアント破棄
            if (m_S3Client != null) { m_S3Client.Dispose(); m_S3Client = null; }
        }

        /// <summary>
        /// 開放
        /// </summary>
        private void doRelease() { doDisposeS3Client(); }

        /// <summary>
        /// S3情報取込
        /// </summary>
        /// <param name="inCallS3">S3デリゲートメソッド</param>
        /// <param name="inOwnerID">オーナーID</param>
        /// <param name="inOwnerCD">オーナーCD</param>
        /// <param name="inID1">ID1</param>
        /// <param name="inID2">ID2</param>
        /// <param name="inPieceNumber">Piece番号</param>
        /// <param name="inPiece">Pieceバイナリ</param>
        /// <returns>バイナリ</returns>
        public byte[] CallAPI_RetryControl(CallS3 inCallS3,string inOwnerID, string inOwnerCD, string inID1, string inID2, int inPieceNumber, byte[] inPiece)
        {
            // Piece data names are a slash followed by ID2, ID1 and the owner ID joined by
            // underscores, then a six-digit piece number; for example, piece 7 ends in _000007.
            // The same name is used on every retry.
            String l_MethodName = "CallS3 [" + inOwnerCD + "]";

            String l_LogMessage;
            String l_DataName;

            // Pieceファイル名生成
            l_DataName = "/" + inID2 + "_" + inID1 + "_" + inOwnerID + "_" + inPieceNumber.ToString("000000");

            long l_RetryCount = 0;
            byte[] l_Binary;
            while (true)
            {
                // Attempts are counted before each try. With S3RetryCount 3, the fourth failure
                // has a count of 4, which is greater than 3, so it throws: at most S3RetryCount +
                // 1 attempts in all.
                l_RetryCount++;
                try
                {
                    // Created on first use and again after any failure.
                    if (m_S3Client == null) { doCreateS3Client(); }
                    // The delegate's result, which may be null, is returned as it is. Only an
                    // exception counts as a failure.
                    l_Binary = inCallS3(m_S3Client, l_DataName, inPiece); break;
                }
                catch (Exception ex)
                {
                    // Disposed before deciding whether to retry, so the client is gone on both
                    // paths.
                    doDisposeS3Client();
                    if (l_RetryCount > m_INILB4API.S3RetryCount)
                    {
                        l_LogMessage = "S3 Occurred Exception (Retry Over)";
                        base.WriteWarningExceptionMessage(l_MethodName, l_LogMessage, ex);
                        
                        // The thrown message is the retry-over text followed by a blank line and
                        // the original exception's message from UserException.GetExceptionMessage.
                        throw new LB4S3ControlException(l_LogMessage + Environment.NewLine + Environment.NewLine + UserException.GetExceptionMessage(ex));
                    }
                    else
                    {
                        l_LogMessage = "S3 Occurred Exception (Retry)";
                        base.WriteWarningExceptionMessage(l_MethodName, l_LogMessage, ex);

                        // Blocks the calling thread for the full interval. No cancel request is
                        // checked during the wait.
                        System.Threading.Thread.Sleep(m_INILB4API.S3RetryIntervalMilliseconds);
                    }
                }
            }
            return l_Binary;
        }
    }

    /// <summary>
    /// LB4S3操作例外クラス
    /// </summary>
    public class LB4S3ControlException : UserException
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inMessage">メッセージ</param>
        public LB4S3ControlException(String inMessage) : base(inMessage) { }

    }
}
