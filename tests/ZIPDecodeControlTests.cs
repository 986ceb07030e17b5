/*
 * Builds a small ZIP with System.IO.Compression in a temporary folder for each test and checks
 * ZIPDecodeControl. It checks the reported extracted size and the files and folders that UnZIP
 * creates and reports through its two callbacks. It also checks that entries whose names climb out
 * of the output folder are refused.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using lorrevia.com.LB4.Common;
using Xunit;

namespace lorrevia.com.LB4.Common.Tests
{
    /// <summary>
    /// ZIP decoding: folders and files, sizes, and entries that leave the output folder.
    /// </summary>
    public class ZIPDecodeControlTests
    {
        private readonly string m_Folder = Directory.CreateTempSubdirectory().FullName;

        private string doWriteZIP(params string[] inEntryNames)
        {
            string l_Path = Path.Combine(m_Folder, "test.zip");
            using (ZipArchive l_ZipArchive = ZipFile.Open(l_Path, ZipArchiveMode.Create))
            {
                foreach (string l_Name in inEntryNames)
                {
                    ZipArchiveEntry l_Entry = l_ZipArchive.CreateEntry(l_Name);
                    // Names ending in "/" are folder entries and get no content stream.
                    if (l_Name.EndsWith("/")) { continue; }
                    using (StreamWriter l_Writer = new StreamWriter(l_Entry.Open())) { l_Writer.Write("content of " + l_Name); }
                }
            }
            return l_Path;
        }

        [Fact]
        public void UnZIP_WritesFoldersAndFilesAndReportsThem()
        {
            string l_ZIP = doWriteZIP("empty/", "top.txt", "sub/inner/deep.txt");
            string l_Output = Path.Combine(m_Folder, "out");
            List<string> l_Files = new List<string>();
            List<string> l_Folders = new List<string>();

            using (ZIPDecodeControl l_Control = new ZIPDecodeControl(new CancelControllerSimple(), l_ZIP, l_Files.Add, l_Folders.Add))
            {
                // The size is the sum of the file contents only, and can be read before UnZIP.
                Assert.Equal(("content of top.txt" + "content of sub/inner/deep.txt").Length, l_Control.GetExtractedFileSize());
                l_Control.UnZIP(l_Output);
            }

            // Only the explicit "empty/" entry is reported as a folder; "sub/inner" is created for
            // deep.txt but is not reported.
            Assert.Equal(new[] { Path.Combine(l_Output, "empty") }, l_Folders);
            // File paths are reported as Path.Combine of the output folder and the entry name with
            // its forward slashes.
            Assert.Equal(new[] { Path.Combine(l_Output, "top.txt"), Path.Combine(l_Output, "sub/inner/deep.txt") }, l_Files);
            Assert.True(Directory.Exists(Path.Combine(l_Output, "empty")));
            Assert.Equal("content of sub/inner/deep.txt", File.ReadAllText(Path.Combine(l_Output, "sub", "inner", "deep.txt")));
        }

        [Theory]
        [InlineData("../x")]
        [InlineData("../out2/x")]
        public void UnZIP_RefusesEntryOutsideOutputFolder(string inEntryName)
        {
            string l_ZIP = doWriteZIP(inEntryName);
            using (ZIPDecodeControl l_Control = new ZIPDecodeControl(new CancelControllerSimple(), l_ZIP))
            {
                Assert.Throws<TransportException>(() => l_Control.UnZIP(Path.Combine(m_Folder, "out")));
            }
            // After a refusal nothing may exist outside the output folder, neither the file nor
            // the sibling folder.
            Assert.False(File.Exists(Path.Combine(m_Folder, "x")));
            Assert.False(Directory.Exists(Path.Combine(m_Folder, "out2")));
        }
    }
}
