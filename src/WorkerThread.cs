/*
 * Runs one worker of a DataTransportBase transfer on its own thread, with its own LB4S3Control.
 * The thread starts in the constructor and repeatedly takes the next WorkerInstance from the
 * shared queue. For each one it runs S3Before, the S3 call through CallAPI_RetryControl and
 * doCallS3, then S3After, and reports the piece length as progress. It leaves the loop when the
 * queue is empty or a cancel or stop is requested. It records any exception with the transport,
 * which stops the other workers.
 */
using lorrevia.com.AWS.Common;
using lorrevia.com.Bridge.Common;
using System;
using System.Threading;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// use worker thread
    /// </summary>
    public class WorkerThread : LB4WriteMessageBase
    {
        public override string MethodName
        {
            // Each worker reports the name its transport gives.
            get { return this.DataTransport.GetThreadName(); }
        }

        /// <summary>送受信オブジェクト</summary>
        public DataTransportBase DataTransport { get; private set; }
        public WorkerInstance WorkerInstance { get; private set; }

        /// <summary>S3 クライアント</summary>
        public LB4S3Control LB4S3Control { get; private set; }

        /// <summary>エラーチェック</summary>
        public System.Exception Exception { get; private set; }
        /// <summary>スレッド</summary>
        public Thread Thread { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public WorkerThread(DataTransportBase inDataTransport)
        {
            this.AddRelease(doRelease);
            this.DataTransport = inDataTransport;
            this.WorkerInstance = null;

            // クライアント準備
            this.LB4S3Control = new LB4S3Control(this.DataTransport.AccessKey, this.DataTransport.SecretAccessKey, this.DataTransport.SystemName);

            this.Exception = null;
            // Because the thread starts here, the transport's WorkerQueue and ExceptionList must
            // already exist when this object is built.
            this.Thread = new Thread(this.doTransport);
            this.Thread.Start();
        }
        private void doRelease()
        {
            if (this.LB4S3Control != null)
            {
                this.LB4S3Control.Dispose();
                this.LB4S3Control = null;
            }
        }

        /// <summary>
        /// キューによって各スレッドに処理を割り振る
        /// </summary>
        private void doTransport()
        {
            try
            {
                while (true)
                {
                    // Checked before each piece and after each step, so a stop takes effect
                    // between steps, not during an S3 call already under way.
                    if (this.DataTransport.CancelOrStopRequest == true)
                    {
                        break;
                    }

                    // キューからS3 格納情報取得
                    lock (this.DataTransport.WorkerQueue)
                    {
                        // The dequeue happens under a lock on the shared queue; an empty queue
                        // ends this worker.
                        if (this.DataTransport.WorkerQueue.Count == 0)
                        {
                            break;
                        }
                        this.WorkerInstance = this.DataTransport.WorkerQueue.Dequeue();
                    }

                    // S3 処理を開始する前の送信データの状態
                    byte[] binary = this.DataTransport.S3Before(this.WorkerInstance);

                    if (this.DataTransport.CancelOrStopRequest == true)
                    {
                        break;
                    }

                    // S3 処理
                    byte[] responseContent = this.LB4S3Control.CallAPI_RetryControl(this.doCallS3, this.DataTransport.OwnerID, this.DataTransport.OwnerCD, this.DataTransport.ID1, this.DataTransport.ID2, this.WorkerInstance.PieceNumber, binary);

                    if (this.DataTransport.CancelOrStopRequest == true)
                    {
                        break;
                    }

                    // S3 処理を行った後の送信データの状態
                    this.DataTransport.S3After(this.WorkerInstance, responseContent);
                    // Progress is reported only after all three steps finish with no stop
                    // requested, so an interrupted piece is not counted.
                    if (this.DataTransport.CancelOrStopRequest == true)
                    {
                        break;
                    }

                    // 転送サイズ記録
                    this.DataTransport.AddCurrentTransportSize(this.WorkerInstance.Length);
                }
            }
            catch (System.Exception e)
            {
                // ワーカースレッドで発生した例外を通知
                this.DataTransport.AddException(e);
                // AddException also sets StopRequest, so the other workers exit at their next
                // check. This thread ends normally after the catch.
                this.Exception = e;
            }
        }

        private byte[] doCallS3(S3Client inS3Client, string inDataName, byte[] inPiece)
        {
            // Returning null on cancel skips the call; the loop in doTransport then breaks on its
            // own check.
            if (this.DataTransport.CancelOrStopRequest == true)
            {
                return null;
            }

            // 時刻記録
            UTCDateTime startTime = UTCDateTime.NowDateTime;

            // S3 処理
            byte[] responseContent = this.DataTransport.S3Transport(inS3Client, inDataName, inPiece);

            // 時刻記録
            UTCDateTime endTime = UTCDateTime.NowDateTime;
            if (this.DataTransport.CancelOrStopRequest == true)
            {
                return null;
            }

            // 実行時間を計算
            TimeSpan actionS3Time = endTime.DateTime - startTime.DateTime;
            // Pads each S3 call to at least one second: a 300 ms call sleeps 700 ms, while a 1200
            // ms call gives -200 and no sleep. Together with WorkerThreadCount, this limits the
            // transfer rate.
            int actionMiliSecond = (int)actionS3Time.TotalMilliseconds;
            actionMiliSecond = 1000 - actionMiliSecond;
            if(actionMiliSecond > 0)
            {
                Thread.Sleep(actionMiliSecond);
            }

            if (this.DataTransport.CancelOrStopRequest == true)
            {
                return null;
            }

            return responseContent;
        }
    }
}
