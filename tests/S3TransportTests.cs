/*
 * Runs DataUpload, DataDownload and MessageTransport against an S3 endpoint, with the bucket name
 * taken from S3_BUCKET_NAME and c_AccessKey used as both key arguments. Every test draws fresh
 * GUIDs for its IDs and base keys, so its objects do not share names with earlier runs. Pieces are
 * one megabyte of plain data each. Each piece is stored as "/<ID2>_<ID1>_<first Ready argument>_"
 * plus a six-digit number. The upload test reads pieces back under these names, and the stall test
 * writes them directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using lorrevia.com.AWS.Common;
using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Common;
using Xunit;

namespace lorrevia.com.LB4.Common.Tests
{
    /// <summary>
    /// Upload, download, message and retry jobs against the S3 host that stubs/s3rver.sh starts.
    /// </summary>
    public class S3TransportTests
    {
        private const string c_AccessKey = "S3RVER";
        private const string c_SystemName = "us-east-1";
        private const int c_MB = 1024 * 1024;
        /// <summary>
        /// Null when the variable is not set.
        /// </summary>
        private static readonly string s_BucketName = Environment.GetEnvironmentVariable("S3_BUCKET_NAME");

        private static FileInfo doWriteRandomFile(int inLength)
        {
            byte[] l_Binary = new byte[inLength];
            // Seeding with the length makes the content repeatable for a given size.
            new Random(inLength).NextBytes(l_Binary);
            FileInfo l_FileInfo = new FileInfo(Path.GetTempFileName());
            File.WriteAllBytes(l_FileInfo.FullName, l_Binary);
            return l_FileInfo;
        }

        /// <summary>
        /// The caller chooses the access key, while the second key stays c_AccessKey; the
        /// refused-key test relies on that split.
        /// </summary>
        private static DataUpload doUpload(string inAccessKey, FileInfo inFileInfo, string inOwnerCD, string inID1, string inID2, int inMaximumBandwidth, string inBaseKey)
        {
            DataUpload l_DataUpload = new DataUpload(new CancelControllerSimple(), inAccessKey, c_AccessKey, c_SystemName, s_BucketName);
            // The announced length is the file length, which sets how many pieces are expected.
            l_DataUpload.Ready("Owner", inOwnerCD, inID1, inID2, inMaximumBandwidth, 1, inBaseKey, inFileInfo.Length, inFileInfo);
            return l_DataUpload;
        }

        [Fact]
        public void Upload_StoresEachPieceEncodedUnderItsNumberedName()
        {
            // 2.5 MB splits into 1 MB, 1 MB and 0.5 MB, so pieces 000000 to 000002 exist and
            // 000003 must not.
            FileInfo l_FileInfo = doWriteRandomFile(5 * c_MB / 2);
            byte[] l_Original = File.ReadAllBytes(l_FileInfo.FullName);
            string l_ID1 = GUID.GetGUID();
            string l_BaseKey = GUID.GetGUID();
            long l_Sent = 0;

            using (DataUpload l_DataUpload = doUpload(c_AccessKey, l_FileInfo, "Upload", l_ID1, "Up", 16, l_BaseKey))
            {
                // The callback receives plain byte counts, so their sum must equal the file
                // length, not the encoded size.
                l_DataUpload.SetCallBack(inLength => l_Sent += inLength);
                // A bandwidth of 16 gives two worker threads.
                Assert.Equal(2, l_DataUpload.WorkerThreadCount);
                l_DataUpload.Transport();
            }

            Assert.Equal(l_Original.Length, l_Sent);
            using (S3Client l_S3Client = new S3Client(c_AccessKey, c_AccessKey, c_SystemName, false, 60000))
            {
                for (int i = 0; i < 3; i++)
                {
                    S3ResultInfo l_S3ResultInfo = l_S3Client.Get(s_BucketName, "/Up_" + l_ID1 + "_Owner_00000" + i);
                    Assert.Equal(HttpStatusCode.OK, l_S3ResultInfo.HttpStatus);
                    byte[] l_Slice = l_Original.Skip(i * c_MB).Take(c_MB).ToArray();
                    // Comparing with a fresh Encode of the same slice requires Encode to be
                    // deterministic for a given key and input.
                    Assert.Equal(Piece.Encode(l_BaseKey, l_Slice), l_S3ResultInfo.Content);
                }
                Assert.Equal(HttpStatusCode.NotFound, l_S3Client.Get(s_BucketName, "/Up_" + l_ID1 + "_Owner_000003").HttpStatus);
            }
        }

        [Fact]
        public void Download_WritesPiecesFetchedByThreadsInOrder()
        {
            // 4.5 MB gives five pieces, more than the three threads, so pieces must be reordered
            // by the writer.
            FileInfo l_FileInfo = doWriteRandomFile(9 * c_MB / 2);
            string l_ID1 = GUID.GetGUID();
            string l_BaseKey = GUID.GetGUID();
            using (DataUpload l_DataUpload = doUpload(c_AccessKey, l_FileInfo, "Download", l_ID1, "Down", 40, l_BaseKey))
            {
                l_DataUpload.Transport();
            }

            FileInfo l_Output = new FileInfo(Path.GetTempFileName());
            using (DataDownload l_DataDownload = new DataDownload(new CancelControllerSimple(), c_AccessKey, c_AccessKey, c_SystemName, s_BucketName))
            {
                l_DataDownload.Ready("Owner", "Download", l_ID1, "Down", 24, 1, l_BaseKey, l_FileInfo.Length, l_Output);
                // A bandwidth of 24 gives three worker threads.
                Assert.Equal(3, l_DataDownload.WorkerThreadCount);
                l_DataDownload.Transport();
            }

            // A byte-for-byte match proves the pieces were written in number order, whichever
            // thread fetched them.
            Assert.Equal(File.ReadAllBytes(l_FileInfo.FullName), File.ReadAllBytes(l_Output.FullName));
        }

        [Fact]
        public async Task Download_WhenNextPieceFailsWithEverySlotTaken_ThrowsInsteadOfHanging()
        {
            // Piece 0 is missing: its worker fails after the retries, while the two other threads
            // park pieces 1 to 3 in the three slots and wait with piece 4.
            string l_ID1 = GUID.GetGUID();
            string l_BaseKey = GUID.GetGUID();
            using (S3Client l_S3Client = new S3Client(c_AccessKey, c_AccessKey, c_SystemName, false, 60000))
            {
                // Only pieces 1 to 4 are put, each a single encoded byte; the announced 5 MB
                // length makes the download expect five.
                for (int i = 1; i < 5; i++) { l_S3Client.Put(s_BucketName, "/Stall_" + l_ID1 + "_Owner_00000" + i, Piece.Encode(l_BaseKey, new byte[] { (byte)i })); }
            }

            using (DataDownload l_DataDownload = new DataDownload(new CancelControllerSimple(), c_AccessKey, c_AccessKey, c_SystemName, s_BucketName))
            {
                l_DataDownload.Ready("Owner", "Stall", l_ID1, "Stall", 24, 1, l_BaseKey, 5 * c_MB, new FileInfo(Path.GetTempFileName()));
                Task l_Transport = Task.Run(l_DataDownload.Transport);
                // If Transport hangs, the 30-second delay wins and this assertion fails instead of
                // the test blocking forever.
                Assert.Same(l_Transport, await Task.WhenAny(l_Transport, Task.Delay(30000)));
                // Having finished in time, Transport must have ended with LB4S3ControlException.
                await Assert.ThrowsAsync<LB4S3ControlException>(() => l_Transport);
            }
        }

        [Fact]
        public void Message_WriteThenReadGivesTextBack()
        {
            // 70 chars over pieces of 32: the emoji's surrogate pair straddles the first piece boundary.
            string l_Message = new string('a', 31) + "\U0001F600" + "日本語のテキスト" + new string('z', 29);
            // The token length asserted below matches the last constructor argument, 64.
            using (MessageTransport l_MessageTransport = new MessageTransport(c_AccessKey, c_AccessKey, c_SystemName, s_BucketName, 4000, 64))
            {
                string l_Token = l_MessageTransport.Write("Owner", "Message", GUID.GetGUID(), l_Message);
                Assert.Equal(64, l_Token.Length);
                // Reading needs the transport's TaskInstanceID and the token returned by Write.
                Assert.Equal(l_Message, l_MessageTransport.Read("Owner", "Message", l_MessageTransport.TaskInstanceID, l_Token));
            }
        }

        [Fact]
        public void Upload_WithRefusedKey_RetriesThenThrows()
        {
            // A GUID in the owner code gives this test's warnings a marker that no other transfer
            // shares.
            string l_OwnerCD = "Retry" + GUID.GetGUID();
            // Trace.Listeners is process-wide, so the listener keeps only warnings that carry
            // "[ownerCD]".
            WarningListener l_Listener = new WarningListener("[" + l_OwnerCD + "]");
            Trace.Listeners.Add(l_Listener);
            try
            {
                FileInfo l_FileInfo = doWriteRandomFile(1000);
                // "WRONGKEY" as the access key makes the S3 host refuse every request with 403.
                using (DataUpload l_DataUpload = doUpload("WRONGKEY", l_FileInfo, l_OwnerCD, GUID.GetGUID(), "Retry", 8, GUID.GetGUID()))
                {
                    LB4S3ControlException l_Exception = Assert.Throws<LB4S3ControlException>(() => l_DataUpload.Transport());
                    Assert.Contains("403", l_Exception.Message);
                }
            }
            finally
            {
                // Removing in finally keeps a failed assertion from leaving the listener attached
                // for later tests.
                Trace.Listeners.Remove(l_Listener);
            }

            // With a retry count N from LB4API.ini, N+1 warnings are expected: N marked "(Retry)"
            // and a final "(Retry Over)", e.g. 3 gives 4 warnings.
            int l_RetryCount = INILB4API.INIInstance.S3RetryCount;
            Assert.Equal(l_RetryCount + 1, l_Listener.Messages.Count);
            Assert.Equal(l_RetryCount, l_Listener.Messages.Count(m => m.Contains("(Retry)")));
            Assert.Contains("(Retry Over)", l_Listener.Messages.Last());
        }

        /// <summary>Collects the trace warnings that contain a marker.</summary>
        private class WarningListener : TraceListener
        {
            private string m_Marker;
            public List<string> Messages { get; } = new List<string>();
            public WarningListener(string inMarker) { m_Marker = inMarker; }
            /// <summary>
            /// Plain Write and WriteLine output is ignored; only events are collected.
            /// </summary>
            public override void Write(string inMessage) { }
            public override void WriteLine(string inMessage) { }
            /// <summary>
            /// Trace.TraceWarning reaches listeners through this overload with the format and its
            /// arguments.
            /// </summary>
            public override void TraceEvent(TraceEventCache inEventCache, string inSource, TraceEventType inEventType, int inID, string inFormat, params object[] inArgs)
            {
                string l_Message = String.Format(inFormat, inArgs);
                // Worker threads may trace at the same time, so adding to the list is locked.
                if (inEventType == TraceEventType.Warning && l_Message.Contains(m_Marker)) { lock (this.Messages) { this.Messages.Add(l_Message); } }
            }
        }
    }
}
