/*
 * Checks path text without touching the disk. Blank text gives Empty, a character the platform
 * rejects in paths gives InvalidPath, and a file path must also end in a file name. The matching
 * DirectoryInfo or FileInfo is handed out only on OK and is null otherwise.
 */
using System;
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// パス確認結果
    /// </summary>
    public enum CheckPathResultCode
    {
        /// <summary>使用可能</summary>
        OK,
        /// <summary>空</summary>
        Empty,
        /// <summary>パスに使えない文字 / ファイル名が無い</summary>
        InvalidPath,
    }

    /// <summary>
    /// ファイル操作
    /// </summary>
    public static class FileControl
    {
        /// <summary>
        /// フォルダパスの確認 (存在は確認しない)
        /// </summary>
        public static CheckPathResultCode CheckFolderPath(string inFolderPath, out DirectoryInfo outDirectoryInfo)
        {
            outDirectoryInfo = null;
            CheckPathResultCode l_CheckPathResultCode = doCheckPath(inFolderPath);
            if (l_CheckPathResultCode == CheckPathResultCode.OK) { outDirectoryInfo = new DirectoryInfo(inFolderPath); }
            return l_CheckPathResultCode;
        }

        /// <summary>
        /// ファイルパスの確認 (存在は確認しない)
        /// </summary>
        public static CheckPathResultCode CheckFilePath(string inFilePath, out FileInfo outFileInfo)
        {
            outFileInfo = null;
            CheckPathResultCode l_CheckPathResultCode = doCheckPath(inFilePath);
            // A path that ends in a separator, such as "logs/", passes the general check but has
            // an empty file name, so it fails the test below.
            if (l_CheckPathResultCode != CheckPathResultCode.OK) { return l_CheckPathResultCode; }

            // ファイル名が必要
            if (String.IsNullOrEmpty(Path.GetFileName(inFilePath))) { return CheckPathResultCode.InvalidPath; }

            outFileInfo = new FileInfo(inFilePath);
            return CheckPathResultCode.OK;
        }

        private static CheckPathResultCode doCheckPath(string inPath)
        {
            // Whitespace-only text counts as empty, but spaces around a real path are not trimmed
            // and stay part of it.
            if (String.IsNullOrWhiteSpace(inPath)) { return CheckPathResultCode.Empty; }
            if (inPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0) { return CheckPathResultCode.InvalidPath; }
            return CheckPathResultCode.OK;
        }
    }
}
