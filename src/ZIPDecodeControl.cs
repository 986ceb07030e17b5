/*
 * Opens a ZIP archive for reading and extracts it into a folder, optionally reporting each written
 * file and each created folder through callbacks. The archive stays open from the constructor
 * until the object is released. UnZIP walks the entries in order and throws on any entry whose
 * resolved path falls outside the output folder. It creates folders for entries ending in '/' and
 * writes the other entries, overwriting existing files. Both loops stop without error when the
 * cancel controller requests it.
 */
using lorrevia.com.Bridge.Common;
using System.IO;
using System.IO.Compression;

namespace lorrevia.com.LB4.Common
{
    /// <summary>
    /// ZIP ファイルをデコード
    /// </summary>
    public class ZIPDecodeControl : DisposeBase
    {
        /// <summary>
        /// Called with the full extracted path after each file is written.
        /// </summary>
        public delegate void Func_WriteFile(string inWriteFilePath);
        /// <summary>
        /// Called with the folder path, without its trailing '/', after the folder exists.
        /// </summary>
        public delegate void Func_CreateFolder(string inCreateFolderPath);

        private Func_WriteFile m_Func_WriteFile;
        private Func_CreateFolder m_Func_CreateFolder;

        /// <summary>処理の中断指示</summary>
        public CancelControllerSimple CancelController { get; private set; }
        /// <summary>ZIP管理クラスインスタンス</summary>
        public ZipArchive ZipArchive { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ZIPDecodeControl(CancelControllerSimple inCancelController, string inZIPFilePath) : this(inCancelController, inZIPFilePath, null, null)
        {
        }
        public ZIPDecodeControl(CancelControllerSimple inCancelController, string inZIPFilePath, Func_WriteFile inFunc_WriteFile, Func_CreateFolder inFunc_CreateFolder)
        {
            this.AddRelease(doRelease);
            this.CancelController = inCancelController;
            // The archive handle is held open until doRelease disposes it.
            this.ZipArchive = ZipFile.OpenRead(inZIPFilePath);
            this.m_Func_WriteFile = inFunc_WriteFile;
            this.m_Func_CreateFolder = inFunc_CreateFolder;
        }

        private void doRelease()
        {
            if (this.ZipArchive != null)
            {
                this.ZipArchive.Dispose();
                this.ZipArchive = null;
            }
        }

        /// <summary>展開後のファイルサイズを取得</summary>
        public long GetExtractedFileSize()
        {
            long size = 0;
            foreach (ZipArchiveEntry z in this.ZipArchive.Entries)
            {
                // 処理の中断指示
                if (this.CancelController.CancelRequest == true)
                {
                    // On cancel, the partial sum counted so far is returned rather than an error.
                    return size;
                }

                // Length is each entry's uncompressed size, so the total is the space the
                // extracted files occupy.
                size += z.Length;
            }

            return size;
        }

        /// <summary>
        /// 展開処理
        /// </summary>
        /// <param name="inOutputFolderPath"></param>
        public void UnZIP(string inOutputFolderPath)
        {
            if (Directory.Exists(inOutputFolderPath) == false)
            {
                Directory.CreateDirectory(inOutputFolderPath);
            }

            string baseFullPath = Path.GetFullPath(inOutputFolderPath);
            // The trailing separator keeps a sibling folder from passing the prefix test: with
            // base /data/out/, the path /data/output/x does not match, but without the separator
            // /data/out would match it.
            if (baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            foreach (ZipArchiveEntry z in this.ZipArchive.Entries)
            {
                // 処理の中断指示
                if (this.CancelController.CancelRequest == true)
                {
                    // A cancel returns without error and leaves the entries already extracted in
                    // place.
                    return;
                }

                // ZIPの格納先フォルダ構成も展開
                string extractPath = Path.Combine(inOutputFolderPath, z.FullName);
                // An entry such as ../x.txt resolves outside the base folder and aborts the whole
                // extraction with TransportException.
                if (this.doIsInsideFolder(baseFullPath, extractPath) == false)
                {
                    throw new TransportException("ZIP Entry Path Error : " + z.FullName);
                }
                // Entry names ending in '/' are folder entries; every other entry is written as a
                // file.
                if (extractPath[extractPath.Length - 1] == '/')
                {
                    this.doCreateFolder(extractPath);
                }
                else
                {
                    this.doWriteFile(z, extractPath);
                }
            }
        }

        /// <summary>
        /// 展開先が出力フォルダ配下かどうか
        /// </summary>
        private bool doIsInsideFolder(string inBaseFullPath, string inExtractPath)
        {
            string fullPath = Path.GetFullPath(inExtractPath);
            // Compares the fully resolved paths, ignoring case.
            return fullPath.StartsWith(inBaseFullPath, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ファイルの作成
        /// </summary>
        /// <param name="inZipArchiveEntry"></param>
        /// <param name="inExtractPath"></param>
        private void doWriteFile(ZipArchiveEntry inZipArchiveEntry, string inExtractPath)
        {
            FileInfo fileInfo = new FileInfo(inExtractPath);
            // Parent folders are created here when the archive has no separate folder entries for
            // them.
            if(fileInfo.Directory.Exists == false)
            {
                fileInfo.Directory.Create();
            }
            // true overwrites an existing file at the same path.
            inZipArchiveEntry.ExtractToFile(inExtractPath, true);

            if(this.m_Func_WriteFile == null)
            {
                return;
            }
            this.m_Func_WriteFile(inExtractPath);
        }

        /// <summary>
        /// フォルダの作成
        /// </summary>
        /// <param name="inExtractPath"></param>
        private void doCreateFolder(string inExtractPath)
        {
            // Strips the trailing '/' before the folder is created and reported.
            string folderPath = inExtractPath.Substring(0, inExtractPath.Length - 1);
            if (Directory.Exists(folderPath) == false)
            {
                Directory.CreateDirectory(folderPath);
            }

            if (this.m_Func_CreateFolder == null)
            {
                return;
            }
            this.m_Func_CreateFolder(folderPath);
        }
    }
}
