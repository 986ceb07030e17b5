/*
 * Runs one file through an S3 bucket and back. A DataUpload is readied with the source file and
 * run, then a DataDownload is readied with the same ID, base key and length and the target file,
 * and both lengths are printed for comparison. Each object is disposed before the next step
 * starts, so the download begins only after the upload's Transport call has returned.
 */
using System;
using System.IO;

using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Common;

namespace lorrevia.com.LB4.Example
{
    /// <summary>
    /// Uploads a file as pieces to the bucket S3_BUCKET_NAME and downloads it back into FILE.download.
    /// Usage (against s3rver): stubs/s3rver.sh dotnet run --project example -- FILE
    /// </summary>
    public static class Program
    {
        public static int Main(string[] inArgs)
        {
            // Exit code 2 marks a wrong argument count, and nothing is read or sent in that case.
            if (inArgs.Length != 1) { Console.Error.WriteLine("usage: Example FILE"); return 2; }

            string l_AccessKey = Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID") ?? "S3RVER";
            string l_SecretAccessKey = Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY") ?? "S3RVER";
            // The bucket name has no fallback, so it stays null when S3_BUCKET_NAME is unset.
            string l_BucketName = Environment.GetEnvironmentVariable("S3_BUCKET_NAME");
            FileInfo l_Source = new FileInfo(inArgs[0]);
            FileInfo l_Target = new FileInfo(inArgs[0] + ".download");
            string l_ID1 = GUID.GetGUID();
            string l_BaseKey = GUID.GetGUID();

            // 32 Mbps with 1 MB pieces: 4 worker threads
            using (DataUpload l_DataUpload = new DataUpload(new CancelControllerSimple(), l_AccessKey, l_SecretAccessKey, "us-east-1", l_BucketName))
            {
                l_DataUpload.Ready("Example", "Example", l_ID1, "Example", 32, 1, l_BaseKey, l_Source.Length, l_Source);
                l_DataUpload.Transport();
            }
            using (DataDownload l_DataDownload = new DataDownload(new CancelControllerSimple(), l_AccessKey, l_SecretAccessKey, "us-east-1", l_BucketName))
            {
                l_DataDownload.Ready("Example", "Example", l_ID1, "Example", 32, 1, l_BaseKey, l_Source.Length, l_Target);
                l_DataDownload.Transport();
            }

            // FileInfo caches a file's attributes once they are read, and this object was handed
            // to the download, so Refresh is needed for Length to show the written file.
            l_Target.Refresh();
            Console.WriteLine("uploaded:   " + l_Source.Length + " bytes " + l_Source.FullName);
            Console.WriteLine("downloaded: " + l_Target.Length + " bytes " + l_Target.FullName);
            return 0;
        }
    }
}
