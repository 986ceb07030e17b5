/*
 * Tests the user, upload and developer module-information loaders against INI files in a fresh
 * temporary folder for each test instance. Each test builds its file through doWrite, which starts
 * from one valid user file and applies "Key=Value" overrides. It then constructs
 * INILB4ModuleInfo4User, INILB4ModuleInfo4Upload or INILB4ModuleInfo4Developer on that file.
 * Finally it checks the parsed properties, a Save or SaveAs round trip, or the exact UserException
 * message. The constructor creates run.sh because the default ModuleRelativePath names it, and the
 * "missing.sh" case shows that a file that is not there is refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using lorrevia.com.Bridge.Common;
using lorrevia.com.LB4.Common;
using lorrevia.com.LB4.Json;
using lorrevia.com.UCS.Common;
using Version = lorrevia.com.UCS.Common.Version;
using Xunit;

namespace lorrevia.com.LB4.Common.Tests
{
    /// <summary>
    /// Module-information INI files: User, Upload and Developer loads, saves and their errors.
    /// </summary>
    public class ModuleInfoTests
    {
        /// <summary>
        /// One day ahead of now in UTC, in yyyyMMddHHmmss with the invariant culture, so StartTime
        /// passes the past-time check that 20000101000000 fails; being static readonly, it is
        /// computed once and shared by every test.
        /// </summary>
        private static readonly string s_Future = DateTime.UtcNow.AddDays(1).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own folder.
        /// </summary>
        private readonly string m_Folder;

        public ModuleInfoTests()
        {
            m_Folder = Directory.CreateTempSubdirectory().FullName;
            // Gives the base file's ModuleRelativePath an existing target; only the file's
            // presence matters to these tests.
            File.WriteAllText(Path.Combine(m_Folder, "run.sh"), "echo");
        }

        /// <summary>Writes a module-information file: a valid user file, changed by "Key=Value" lines ("Key" alone drops it).</summary>
        private FileInfo doWrite(params string[] inChanges)
        {
            // A list of pairs rather than a dictionary, because ModuleDescription is repeated on
            // purpose: the loader joins the two lines with Environment.NewLine, as the first test
            // asserts.
            List<KeyValuePair<string, string>> l_Lines = new List<KeyValuePair<string, string>>
            {
                new("ModuleFolderPath", m_Folder), new("ModuleRelativePath", "run.sh"), new("OwnerCD", "Owner1"),
                new("ModuleCD", "Module_1"), new("Arguments", "-a 1"), new("EnvironmentVariables", "[{\"Name\":\"A\",\"Value\":\"1\"}]"),
                new("AcceptReturnCDs", "0,Warning"), new("CompleteExpression", "done"), new("AbortExpression", "fail"),
                new("CheckStandardErrorOutput", "False"), new("StartTime", s_Future),
                new("ModuleDescription", "line1"), new("ModuleDescription", "line2"), new("VersionDescription", "v1"),
            };
            foreach (string l_Change in inChanges)
            {
                // Splitting into at most two parts keeps any '=' inside a value; a bare "Key"
                // gives a one-element array.
                string[] l_Pair = l_Change.Split('=', 2);
                // Removes every line with that key, so one "ModuleDescription=x" would replace
                // both base lines; the new line then goes at the end of the file.
                l_Lines.RemoveAll(l_Line => l_Line.Key == l_Pair[0]);
                // With no value the key is only dropped, e.g. "ModuleFolderPath" yields the "Empty
                // ModuleFolderPath" error.
                if (l_Pair.Length == 2) { l_Lines.Add(new(l_Pair[0], l_Pair[1])); }
            }
            // Always the same name, so a second doWrite in one test overwrites the file; the
            // developer test therefore loads each file before writing the next.
            FileInfo l_FileInfo = new FileInfo(Path.Combine(m_Folder, "module.ini"));
            File.WriteAllLines(l_FileInfo.FullName, l_Lines.Select(l_Line => l_Line.Key + "=" + l_Line.Value));
            return l_FileInfo;
        }

        [Fact]
        public void User_LoadChangeSaveAndLoadAgain()
        {
            // No overrides, so this is the valid base file.
            FileInfo l_FileInfo = doWrite();
            INILB4ModuleInfo4User l_Info = new INILB4ModuleInfo4User(l_FileInfo);
            Assert.Equal(m_Folder, l_Info.ModuleFolderPath);
            Assert.Equal("Owner1", l_Info.OwnerCD);
            Assert.Equal("-a 1", l_Info.Arguments);
            Assert.Equal("0,Warning", l_Info.AcceptReturnCDs);
            Assert.False(l_Info.CheckStandardErrorOutput);
            // SaveDateTime gives back the StartTime text unchanged.
            Assert.Equal(s_Future, l_Info.StartTime.SaveDateTime);
            Assert.Equal("line1" + Environment.NewLine + "line2", l_Info.ModuleDescription);

            l_Info.Arguments = "-b 2";
            l_Info.CompleteExpression = "finished";
            l_Info.CheckStandardErrorOutput = true;
            l_Info.VersionDescription = "v2" + Environment.NewLine + "second line";
            // Save writes to the file the info was loaded from; the reload below checks both
            // changed values and untouched ones such as AbortExpression.
            l_Info.Save();

            INILB4ModuleInfo4User l_Loaded = new INILB4ModuleInfo4User(l_FileInfo);
            Assert.Equal("-b 2", l_Loaded.Arguments);
            Assert.Equal("finished", l_Loaded.CompleteExpression);
            Assert.True(l_Loaded.CheckStandardErrorOutput);
            // A multi-line VersionDescription set in code must survive the save and come back
            // joined by Environment.NewLine.
            Assert.Equal("v2" + Environment.NewLine + "second line", l_Loaded.VersionDescription);
            Assert.Equal(l_Info.ModuleDescription, l_Loaded.ModuleDescription);
            Assert.Equal(s_Future, l_Loaded.StartTime.SaveDateTime);
            Assert.Equal("fail", l_Loaded.AbortExpression);
        }

        [Fact]
        public void User_NewModuleSavedAsThenLoaded()
        {
            // The parameterless constructor starts a new module, marked by NewFile, with nothing
            // read from disk.
            INILB4ModuleInfo4User l_Info = new INILB4ModuleInfo4User();
            Assert.True(l_Info.NewFile);
            l_Info.ModuleFolderPath = m_Folder;
            l_Info.ModuleRelativePath = "run.sh";
            l_Info.OwnerCD = "Owner2";
            l_Info.ModuleDescription = "first" + Environment.NewLine + "second";
            string l_Path = Path.Combine(m_Folder, "new.ini");
            // SaveAs picks the target path; the reloaded FilePath must equal it.
            l_Info.SaveAs(l_Path);

            INILB4ModuleInfo4User l_Loaded = new INILB4ModuleInfo4User(new FileInfo(l_Path));
            Assert.Equal(l_Path, l_Loaded.FilePath);
            Assert.Equal("Owner2", l_Loaded.OwnerCD);
            // Keys never set come back with the defaults the saver writes: AcceptReturnCDs "0",
            // CheckStandardErrorOutput true and no StartTime.
            Assert.Equal("0", l_Loaded.AcceptReturnCDs);
            Assert.True(l_Loaded.CheckStandardErrorOutput);
            Assert.Null(l_Loaded.StartTime);
            Assert.Equal("first" + Environment.NewLine + "second", l_Loaded.ModuleDescription);
        }

        /// <summary>
        /// Each case breaks one rule in an otherwise valid file; messages take the form "Invalid
        /// &lt;Key&gt; [&lt;Reason&gt;]" or "Empty &lt;Key&gt;". "Owner 1" fails on its space, and
        /// "yes" is not an accepted boolean text, while the base file's "False" is.
        /// </summary>
        [Theory]
        [InlineData("ModuleFolderPath", "Empty ModuleFolderPath")]
        [InlineData("StartTime=20000101000000", "Invalid StartTime [in Past]")]
        [InlineData("CheckStandardErrorOutput=yes", "Invalid CheckStandardErrorOutput [InvalidValue]")]
        [InlineData("ModuleRelativePath=missing.sh", "Invalid ModuleRelativePath [Not Found]")]
        [InlineData("OwnerCD=Owner 1", "Invalid OwnerCD [InvalidCharacter]")]
        public void User_InvalidValueIsRefused(string inChange, string inMessage)
        {
            FileInfo l_FileInfo = doWrite(inChange);
            // Assert.Throws matches the exact type, so a UserException subclass such as
            // JsonCheckException would fail here; the loaders must report errors as UserException
            // itself.
            Assert.Equal(inMessage, Assert.Throws<UserException>(() => new INILB4ModuleInfo4User(l_FileInfo)).Message);
        }

        [Fact]
        public void Upload_UCSVersionResolvedAndWrittenBack()
        {
            // The system owner with an edition date and the "@UCSVersion" placeholder selects the
            // UCS-versioned public type.
            FileInfo l_FileInfo = doWrite("OwnerCD=" + BRGEnvironments.BridgeSystemCD, "ModuleEditionDate=20260801", "ModuleEditionNumber=@UCSVersion");
            INILB4ModuleInfo4Upload l_Info = new INILB4ModuleInfo4Upload(l_FileInfo);
            // The placeholder is replaced by Version.VersionFixString, parsed to an int.
            Assert.Equal(int.Parse(Version.VersionFixString), l_Info.ModuleEditionNumber);
            Assert.Equal(ModuleInfoTypeCode.Public_UCS, l_Info.ModuleInfoType);
            // The base text "0,Warning" parses to { 0, 1 }.
            Assert.Equal(new int[] { 0, 1 }, l_Info.AcceptReturnCDs);
            // The JSON array in EnvironmentVariables is parsed by JsonVariable.GetJsonVariables
            // into one Name/Value pair.
            JsonVariable l_Variable = Assert.Single(l_Info.EnvironmentVariables);
            Assert.Equal("A", l_Variable.Name);
            Assert.Equal("1", l_Variable.Value);

            string l_Path = Path.Combine(m_Folder, "upload.ini");
            // SaveAs must write the resolved number, not the placeholder, and keep each
            // ModuleDescription line as its own key, as the assertions below read.
            l_Info.SaveAs(l_Path);
            string[] l_Lines = File.ReadAllLines(l_Path);
            Assert.Contains("ModuleInfoType=Public_UCS", l_Lines);
            Assert.Contains("ModuleEditionNumber=" + Version.VersionFixString, l_Lines);
            Assert.Contains("ModuleDescription=line2", l_Lines);
        }

        /// <summary>
        /// The base file has neither ModuleEditionDate nor ModuleEditionNumber, so setting the date
        /// alone fails the combination check. "Fine" is not a known return code. A JSON item
        /// without "Name" hits the "Empty Name" reason from GetJsonVariables, wrapped under its
        /// key.
        /// </summary>
        [Theory]
        [InlineData("ModuleEditionDate=20260801", "Invalid ModuleEditionDate ModuleEditionNumber [Combination Error]")]
        [InlineData("ModuleEditionNumber=0", "Invalid ModuleEditionNumber [ValueError]")]
        [InlineData("AcceptReturnCDs=0,Fine", "Invalid AcceptReturnCDs [FormatError]")]
        [InlineData("EnvironmentVariables=[{\"Value\":\"1\"}]", "Invalid EnvironmentVariables [Empty Name]")]
        [InlineData("StandardOutputEncoding=7", "Invalid StandardOutputEncoding [ValueError]")]
        public void Upload_InvalidValueIsRefused(string inChange, string inMessage)
        {
            FileInfo l_FileInfo = doWrite(inChange);
            Assert.Equal(inMessage, Assert.Throws<UserException>(() => new INILB4ModuleInfo4Upload(l_FileInfo)).Message);
        }

        [Fact]
        public void Developer_DefaultsFollowTheOwner()
        {
            // Only OwnerCD differs between l_System and l_Other; RunNodeType and OpenRange are not
            // written, so their values are the owner-dependent defaults.
            INILB4ModuleInfo4Developer l_System = new INILB4ModuleInfo4Developer(doWrite("OwnerCD=" + BRGEnvironments.BridgeSystemCD, "ModuleName=Module One", "Category1=Tools", "DataDownload=True"));
            Assert.Equal("Module One", l_System.ModuleName);
            Assert.Equal("Tools", l_System.Category1);
            Assert.Equal(JsonRunNodeTypeCode.INTERNAL, l_System.RunNodeType);
            Assert.Equal(JsonOpenRangeCode.SYSTEM, l_System.OpenRange);
            Assert.True(l_System.DataDownload);
            // DataUpload defaults to false when the file does not set it.
            Assert.False(l_System.DataUpload);

            INILB4ModuleInfo4Developer l_Other = new INILB4ModuleInfo4Developer(doWrite("Category2=Sub", "DataUpload=True"));
            Assert.Equal("Sub", l_Other.Category2);
            Assert.Equal(JsonRunNodeTypeCode.EXTERNAL, l_Other.RunNodeType);
            Assert.Equal(JsonOpenRangeCode.PRIVATE, l_Other.OpenRange);
            Assert.True(l_Other.DataUpload);

            // An OwnerAttributeCD is accepted together with OpenRange UNIFIED.
            INILB4ModuleInfo4Developer l_Unified = new INILB4ModuleInfo4Developer(doWrite("OwnerCD=" + BRGEnvironments.BridgeSystemCD, "OpenRange=UNIFIED", "OwnerAttributeCD=Group_1"));
            Assert.Equal("Group_1", l_Unified.OwnerAttributeCD);
        }

        /// <summary>
        /// INTERNAL and SYSTEM are refused for an owner like Owner1. OwnerAttributeCD without
        /// UNIFIED, and UNIFIED without OwnerAttributeCD, are both reported against
        /// OwnerAttributeCD. "Everyone" is not an enum name, so OpenRange fails to parse.
        /// </summary>
        [Theory]
        [InlineData("Owner1", "RunNodeType=INTERNAL", "Invalid RunNodeType [Unmatch OwnerCD]")]
        [InlineData("Owner1", "OpenRange=SYSTEM", "Invalid OpenRange [Unmatch OwnerCD]")]
        [InlineData("BridgeCommon", "OwnerAttributeCD=Group_1", "Invalid OwnerAttributeCD [Unmatch OpenRange]")]
        [InlineData("BridgeCommon", "OpenRange=UNIFIED", "Invalid OwnerAttributeCD [Unmatch OpenRange]")]
        [InlineData("BridgeCommon", "OpenRange=Everyone", "Invalid OpenRange [ValueError]")]
        public void Developer_InvalidValueIsRefused(string inOwnerCD, string inChange, string inMessage)
        {
            // The owner override is applied first, then the case's own change.
            FileInfo l_FileInfo = doWrite("OwnerCD=" + inOwnerCD, inChange);
            Assert.Equal(inMessage, Assert.Throws<UserException>(() => new INILB4ModuleInfo4Developer(l_FileInfo)).Message);
        }
    }
}
