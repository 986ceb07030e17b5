/*
 * Describes one piece of a transfer: its owning transport, its zero-based number, and its byte
 * offset and length in the source. DataTransportBase.Transport creates one per piece, and a single
 * WorkerThread dequeues and processes it.
 */
namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// use worker thread
    /// </summary>
    public class WorkerInstance
    {
        /// <summary>送受信オブジェクト</summary>
        public DataTransportBase DataTransport { get; private set; }

        public string DataName { get; private set; }
        public int PieceNumber { get; private set; }
        public long Position { get; private set; }
        public int Length { get; private set; }
        public byte[] Binary { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public WorkerInstance(DataTransportBase inDataTransport, int inPieceNumber, long inPosition, int inLength)
        {
            this.DataTransport = inDataTransport;
            this.PieceNumber = inPieceNumber;
            this.Position = inPosition;
            this.Length = inLength;
        }
    }
}
