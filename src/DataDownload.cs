using System.Threading;
using System.IO;
using System.Net;

using lorrevia.com.Bridge.Common;
using lorrevia.com.AWS.Common;
using lorrevia.com.LB4.Json;

using BinaryWriter = lorrevia.com.Bridge.Common.BinaryWriter;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// データダウンロード転送機能
    /// </summary>
    public class DataDownload : DataTransportBase
    {
        /// <summary>
        /// バイナリ書込
        /// </summary>
        private BinaryWriter m_BinaryWriter;

        /// <summary>
        /// 書込Piece番号
        /// </summary>
        private int m_WritePieceNumber;

        /// <summary>
        /// 作業インスタンススタック
        /// </summary>
        private WorkerInstance[] m_WorkerInstanceStack;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inCancelController">操作キャンセルコントローラ</param>
        /// <param name="inAccessKey">アクセスキー</param>
        /// <param name="inSecretAccessKey">シークレットアクセスキー</param>
        /// <param name="inSystemName">システム名称</param>
        /// <param name="inBucketName">S3バケット名称</param>
        public DataDownload(CancelControllerSimple inCancelController, string inAccessKey, string inSecretAccessKey, string inSystemName, string inBucketName)
            : base(inCancelController, inAccessKey, inSecretAccessKey, inSystemName, inBucketName)
        { }

        internal override string GetThreadName() { return "DataDownload"; }

        /// <summary>
        /// 事前準備
        /// </summary>
        /// <param name="inOwnerID">オーナーID</param>
        /// <param name="inOwnerCD">オーナーCD</param>
        /// <param name="inID1">ID1</param>
        /// <param name="inID2">ID2</param>
        /// <param name="inMaximumBandwidth">最大帯域幅</param>
        /// <param name="inPieceSizeMB">Pieceサイズ(MB)</param>
        /// <param name="inBaseKey">ベースキー値</param>
        /// <param name="inFileSize">ファイルサイズ</param>
        /// <param name="inFileInfo">ファイル情報</param>
        public override void Ready(string inOwnerID, string inOwnerCD, string inID1, string inID2, int inMaximumBandwidth, int inPieceSizeMB, string inBaseKey, long inFileSize, FileInfo inFileInfo)
        {
            // The base sets WorkerThreadCount, so it must run before the holding array is sized
            // from it.
            base.Ready(inOwnerID, inOwnerCD, inID1, inID2, inMaximumBandwidth, inPieceSizeMB, inBaseKey, inFileSize, inFileInfo);

            // Pieceスタック数はスレッド数
            m_WorkerInstanceStack = new WorkerInstance[this.WorkerThreadCount];
        }

        /// <summary>
        /// データ転送
        /// </summary>
        public override void Transport()
        {
            // 書込Piece番号初期化
            m_WritePieceNumber = 0;

            // 書込準備
            using (m_BinaryWriter = new BinaryWriter(FileInfo.FullName, FileShare.ReadWrite, FileMode.Create))
            {
                // バイナリ受信
                base.Transport();
            }
        }

        // ================================================================================

        /// <summary>
        /// S3処理前処理
        /// </summary>
        /// <param name="inWorkerInstance">作業インスタンスクラス</param>
        /// <returns>バイナリ</returns>
        internal override byte[] S3Before(WorkerInstance inWorkerInstance) { return null; }

        /// <summary>
        /// S3処理
        /// </summary>
        /// <param name="inS3Client">S3操作クライアントクラス</param>
        /// <param name="inDataName">データ名</param>
        /// <param name="inPiece">Pieceバイナリ</param>
        /// <returns>バイナリ</returns>
        internal override byte[] S3Transport(S3Client inS3Client, string inDataName, byte[] inPiece)
        {
            // キャンセル確認
            if (this.CancelController.CancelRequest) { return null; }

            // 既存データ取得
            S3ResultInfo l_S3ResultInfo = inS3Client.Get(this.BucketName, inDataName);
            // Anything but 200 OK throws, so the retry wrapper in LB4S3Control retries the piece
            // instead of writing a missing or partial body.
            if (l_S3ResultInfo.HttpStatus != HttpStatusCode.OK) { throw new TransportException(AWSRestException.GetExceptionMessage(l_S3ResultInfo)); }

            // データ復号
            return Piece.Decode(inDataName, this.BaseKey, l_S3ResultInfo.Content);
        }

        /// <summary>
        /// Pieces arrive from worker threads in any order but must reach the file in piece-number
        /// order. A piece that is next is written at once; any other piece is parked in a free
        /// slot, and when no slot is free the thread sleeps 100 ms and retries until a stop or cancel
        /// request, for example after the worker holding the next piece has failed.
        /// </summary>
        internal override void S3After(WorkerInstance inWorkerInstance, byte[] inBinary)
        {
            // バイナリ保持
            inWorkerInstance.Binary = inBinary;

            while (true)
            {
                // One lock on the slot array covers the number check, the parking and the whole
                // write loop, so only one thread writes to the file at a time and
                // m_WritePieceNumber cannot move during a check.
                lock (m_WorkerInstanceStack)
                {
                    if (inWorkerInstance.PieceNumber == m_WritePieceNumber)      
                    {
                        doMatchBinary(inWorkerInstance);
                        break;
                    }
                    else
                    {
                        // True means the piece was parked and this thread can return. False means
                        // every slot is taken, so the thread waits outside the lock and lets the
                        // writer drain slots.
                        if (doUnmatchBinary(inWorkerInstance)) { break; }
                    }
                }

                // Sleeping outside the lock lets the thread that holds the next piece take the
                // lock and free slots. For example, with 4 slots holding pieces 1 to 4, the thread
                // with piece 5 waits until piece 0 is written and slots empty, or until a stop or
                // cancel request ends the wait.
                if (this.CancelOrStopRequest) { break; }
                Thread.Sleep(100);   // 要素の空きスロット待ち
            }
        }

        /// <summary>
        /// 番号マッチ時処理
        /// </summary>
        /// <param name="inWorkerInstance">作業インスタンスクラス</param>
        private void doMatchBinary(WorkerInstance inWorkerInstance)
        {
            // 一致するのでバイナリ書き込み開始
            m_BinaryWriter.Write(inWorkerInstance.Binary);
            // Writes from the slots must go out while the lock is still held. Each write advances
            // the expected number, so parked pieces that became next are flushed in order.
            Interlocked.Add(ref m_WritePieceNumber, 1);

            // 連番スタック有無確認しバイナリ書き込み
            while (true)
            {
                // Each call removes one parked piece matching the new expected number. The loop
                // ends at the first gap, for example with pieces 2 and 4 parked after 1 is
                // written, only 2 is flushed.
                WorkerInstance l_WorkerInstance = doGetBinary();
                if (l_WorkerInstance == null) { break; }

                m_BinaryWriter.Write(l_WorkerInstance.Binary);
                Interlocked.Add(ref m_WritePieceNumber, 1);
            }
        }

        /// <summary>
        /// 番号一致Piece確認・取出し
        /// </summary>
        /// <returns>バイナリ保持クラス</returns>
        private WorkerInstance doGetBinary()
        {
            for (int i = 0; i < m_WorkerInstanceStack.Length; i++)
            {
                // A linear scan is enough because the array length equals the worker thread count.
                // An empty slot is null.
                if ((m_WorkerInstanceStack[i] != null) && (m_WorkerInstanceStack[i].PieceNumber == m_WritePieceNumber))
                {
                    WorkerInstance l_WorkerInstance = m_WorkerInstanceStack[i];
                    // The slot is cleared before return so a waiting thread can park its piece
                    // there.
                    m_WorkerInstanceStack[i] = null;
                    return l_WorkerInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// 番号不一致時処理
        /// </summary>
        /// <param name="inWorkerInstance">作業インスタンスクラス</param>
        private bool doUnmatchBinary(WorkerInstance inWorkerInstance)
        {
            //番号不一致Piece分を保持
            for (int i = 0; i < m_WorkerInstanceStack.Length; i++)
            {
                // Takes the first null slot. The array never holds more pieces than its length.
                if (m_WorkerInstanceStack[i] == null)
                {
                    m_WorkerInstanceStack[i] = inWorkerInstance;
                    return true;
                }
            }

            return false;
        }
    }
}
