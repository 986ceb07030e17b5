/*
 * Splits a file into fixed-size pieces and moves them with a pool of worker threads, leaving the
 * per-piece work to subclasses. Ready must run first: it stores the transfer parameters and
 * derives PieceSize, PieceCount and WorkerThreadCount. Transport then fills WorkerQueue with one
 * WorkerInstance per piece and starts WorkerThread objects that drain the queue at the same time
 * through S3Before, S3Transport and S3After. It joins the threads and rethrows the first recorded
 * exception. The threads share the queue, ExceptionList, StopRequest and the progress callback,
 * and any recorded exception sets StopRequest so the remaining threads stop at their next check.
 */
using lorrevia.com.AWS.Common;
using lorrevia.com.Bridge.Common;
using System.Collections.Generic;
using System.IO;

namespace lorrevia.com.LB4.Common
{
    public abstract class DataTransportBase : DisposeBase
    {
        /// <summary>
        /// Receives the byte count of each finished piece; worker threads invoke it through
        /// AddCurrentTransportSize.
        /// </summary>
        public delegate void IncrementCallBack(long inIncrementLength);

        private IncrementCallBack m_IncrementCallBack;
        /// <summary>ワーカ スレッド一覧</summary>
        private List<WorkerThread> m_WorkerThreadList;

        /// <summary>処理の中断指示</summary>
        public CancelControllerSimple CancelController { get; private set; }
        /// <summary>一時停止の要求</summary>
        public bool StopRequest { get; set; }

        /// <summary>実行するスレッド名</summary>
        internal abstract string GetThreadName();
        /// <summary>S3 処理を開始する前の状態に戻す処理</summary>
        internal abstract byte[] S3Before(WorkerInstance inWorkerInstance);
        /// <summary>S3 処理</summary>
        internal abstract byte[] S3Transport(S3Client inS3Client, string inDataName, byte[] inPiece);
        /// <summary>S3 処理を行った後の状態にする処理</summary>
        internal abstract void S3After(WorkerInstance inWorkerInstance, byte[] inBinary);

        /// <summary>転送の中止削除もしくは中断の要求</summary>
        public bool CancelOrStopRequest
        {
            get
            {
                // The queue-building loop and every worker poll this between steps, so setting
                // either flag stops work only at the next check, not in the middle of a call.
                if(this.CancelController.CancelRequest == true)
                {
                    return true;
                }
                if(this.StopRequest == true)
                {
                    return true;
                }
                return false;
            }
        }
        public INILB4API INILB4API { get; private set;  }

        public string AccessKey { get; private set; }
        public string SecretAccessKey { get; private set; }
        public string SystemName { get; private set; }
        public string BucketName { get; private set; }
        /// <summary>ワーカー スレッド数</summary>
        public int WorkerThreadCount { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public DataTransportBase(CancelControllerSimple inCancelController, string inAccessKey, string inSecretAccessKey, string inSystemName, string inBucketName)
        {
            // doRelease does nothing; worker threads are disposed inside Transport after they are
            // joined.
            this.AddRelease(doRelease);
            this.CancelController = inCancelController;
            // INILB4API is taken from a shared static instance rather than passed in.
            this.INILB4API = INILB4API.INIInstance;
            this.AccessKey = inAccessKey;
            this.SecretAccessKey = inSecretAccessKey;
            this.SystemName = inSystemName;
            this.BucketName = inBucketName;
        }

        private void doRelease()
        {
        }

        /// <summary>タスク インスタンス ID</summary>
        public string OwnerID { get; private set; }
        /// <summary>タスク名</summary>
        public string OwnerCD { get; private set; }
        /// <summary>S3 フォルダNの手前</summary>
        public string ID1 { get; private set; }
        /// <summary>S3 フォルダNより先    +XXXX+YYYY</summary>
        public string ID2 { get; private set; }
        /// <summary>ハッシュ文字列（P1_Cryptoで使用）16進数文字列が32byte</summary>
        public string BaseKey { get; private set; }
        /// <summary>送信ファイルサイズ</summary>
        public long FileSize { get; private set; }

        /// <summary>処理サイズを加算するための コールバックを設定</summary>
        public void SetCallBack(IncrementCallBack inIncrementCallBack)
        {
            m_IncrementCallBack = inIncrementCallBack;
        }
        public void AddCurrentTransportSize(long inSize)
        {
            // Skipped when no callback is set. The lock on the delegate object serialises calls
            // from concurrent worker threads, so the callback sees one increment at a time.
            if (m_IncrementCallBack != null)
            {
                lock(m_IncrementCallBack)
                {
                    m_IncrementCallBack(inSize);
                }
            }
        }

        //------------------------------------------------------------------

        /// <summary>ファイル情報</summary>
        public FileInfo FileInfo { get; private set; }
        /// <summary>片方向 ピース数</summary>
        public int PieceCount { get; private set; }
        /// <summary>片方向 ピースサイズ MB</summary>
        public int PieceSizeMB { get; private set; }
        /// <summary>片方向 ピースサイズ Byte</summary>
        public int PieceSize { get; private set; }
        /// <summary>ワーカースレッドで発生した例外のリスト</summary>
        public List<System.Exception> ExceptionList { get; private set; }
        /// <summary>例外情報を記録</summary>
        public void AddException(System.Exception inException)
        {
            // Locks the list because several workers may fail at once. Setting StopRequest makes
            // the others leave their loops at the next CancelOrStopRequest check, and Transport
            // rethrows only the first entry.
            lock (this.ExceptionList)
            {
                this.ExceptionList.Add(inException);
                this.StopRequest = true;
            }
        }

        internal Queue<WorkerInstance> WorkerQueue { get; private set; }

        //------------------------------------------------------------------

        public virtual void Ready(string inOwnerID, string inOwnerCD, string inID1, string inID2, int inMaximumBandwidth, int inPieceSizeMB, string inBaseKey, long inFileSize, FileInfo inFileInfo)
        {
            this.OwnerID = inOwnerID;
            this.OwnerCD = inOwnerCD;
            this.ID1 = inID1;
            this.ID2 = inID2;
            this.BaseKey = inBaseKey;
            this.FileSize = inFileSize;
            this.FileInfo = inFileInfo;

            this.PieceSizeMB = inPieceSizeMB;
            // Example: a 12 MB file with inPieceSizeMB 5 gives PieceSize 5,242,880; 12,582,912 /
            // 5,242,880 = 2, and 2 × 5,242,880 = 10,485,760 is not the file size, so total becomes
            // 3.
            this.PieceSize = this.PieceSizeMB * 1024 * 1024;
            long total = this.FileSize / this.PieceSize;      // 分割できるピースの数

            if((this.PieceSize * total) != this.FileSize)     // 割り切れない場合
            {
                // ピースの端数の分も必要
                ++total;
            }

            // Piece counts above 999999 are refused; with a 1 MB piece size this caps the file
            // just under 1,000,000 MB.
            if (total > 999999)
            {
                throw new TransportException("Maximum PieceSize Over : " + total.ToString("#,##0"));
            }

            this.PieceCount = (int)total;

            // With inMaximumBandwidth 800 and inPieceSizeMB 5: 800 / 8 = 100, and 100 / 5 = 20
            // threads. Each worker pads every S3 call to at least one second in
            // WorkerThread.doCallS3, so thread count times piece size bounds the MB moved per
            // second.
            int megaBytesPerSecond = inMaximumBandwidth / 8;
            this.WorkerThreadCount = megaBytesPerSecond / inPieceSizeMB;
            // Integer division can give 0 (bandwidth 16 with 5 MB pieces gives 2 / 5 = 0), so at
            // least one thread is used.
            if (this.WorkerThreadCount < 1)
            {
                this.WorkerThreadCount = 1;
            }
            // More threads than pieces would only idle. For an empty file PieceCount is 0, so this
            // lowers the count back to 0 and Transport starts no thread.
            if(this.WorkerThreadCount > this.PieceCount)
            {
                this.WorkerThreadCount = this.PieceCount;
            }
        }

        /// <summary>
        /// 送信 または 受信
        /// </summary>
        public virtual void Transport()
        {
            // Clears a stop left over from an earlier run, such as one set by AddException; the
            // cancel controller is not reset here.
            this.StopRequest = false;

            // ワーカー処理用のキューを作成する
            this.WorkerQueue = new Queue<WorkerInstance>();
            long position = 0;
            for (int i = 0; i < this.PieceCount; ++i)
            {
                // A cancel while the queue is being built returns without starting threads and
                // without throwing.
                if (this.CancelOrStopRequest == true)
                {
                    return;
                }
                // ピースサイズが分かる
                long length = this.FileSize - position;
                // The last piece takes the remainder: 12 MB with 5 MB pieces gives (0, 5 MB), (5
                // MB, 5 MB) and (10 MB, 2 MB).
                if (length > this.PieceSize)
                {
                    length = this.PieceSize;
                }
                this.WorkerQueue.Enqueue(new WorkerInstance(this, i, position, (int)length));
                // 次のポジション
                position += length;
            }

            // ワーカ スレッド起動
            this.ExceptionList = new List<System.Exception>();
            // ExceptionList, created just above, and WorkerQueue must exist before the first
            // WorkerThread is built, because its constructor starts the thread at once and the
            // thread locks both.
            this.m_WorkerThreadList = new List<WorkerThread>();
            for (int i = 0; i < this.WorkerThreadCount; ++i)
            {
                // A cancel during start-up stops creating threads; the threads already running are
                // still joined below.
                if (this.CancelOrStopRequest == true)
                {
                    break;
                }
                this.m_WorkerThreadList.Add(new WorkerThread(this));
            }

            // 終了待ち
            foreach (WorkerThread workerThread in this.m_WorkerThreadList)
            {
                // Join waits for each worker to finish its loop before it is disposed, which
                // releases that worker's S3 client.
                workerThread.Thread.Join();
                workerThread.Dispose();
            }

            // 例外発生
            if (this.ExceptionList.Count > 0)
            {
                // Only the first exception is rethrown, and only after all threads have stopped;
                // later ones stay in ExceptionList.
                throw this.ExceptionList[0];
            }
        }
    }
}
