/*
 * Calls UpdateFile's copy methods directly against the temporary patch and install folders. They
 * cover when xml and cab pairs are copied, which archives the package flags select, and the return
 * codes for a missing folder, nothing to add and a failed copy. They also check how CopyDirectory
 * chooses between version, timestamp and the System/Print folder rule.
 */
using System;
using System.IO;
using Xunit;

namespace CopyUpdateFiles.Tests
{
    public class UpdateFileTests : PatchFolderTest
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test gets a fresh
        /// UpdateFile.
        /// </summary>
        private readonly UpdateFile updateFile = new UpdateFile();

        private string Installed(params string[] parts)
        {
            // Joins the parts first, then roots them under the install folder, e.g. ("Installer",
            // "a.xml") gives install/Installer/a.xml.
            return Path.Combine(InstallFolder, Path.Combine(parts));
        }

        [Fact]
        public void CopyCabinetFilesCopiesOnlyNewerPairsWithTheirCab()
        {
            // All four installed xml files start at 1.0. newer has 1.1 and a cab, alone has 2.0
            // but no cab, same has 1.0 and a cab, and inUse has 1.1 and a cab.
            foreach (string name in new string[] { "newer", "alone", "same", "inUse" })
            {
                WriteFile(Installed("Installer", name + ".xml"), VersionXml("1.0"));
            }
            WriteFile(Path.Combine(PatchFolder, "newer.xml"), VersionXml("1.1"));
            WriteFile(Path.Combine(PatchFolder, "newer.cab"), "cab");
            WriteFile(Path.Combine(PatchFolder, "alone.xml"), VersionXml("2.0"));
            WriteFile(Path.Combine(PatchFolder, "same.xml"), VersionXml("1.0"));
            WriteFile(Path.Combine(PatchFolder, "same.cab"), "cab");
            WriteFile(Path.Combine(PatchFolder, "inUse.xml"), VersionXml("1.1"));
            WriteFile(Path.Combine(PatchFolder, "inUse.cab"), "cab");
            WriteFile(Installed("Installer", "inUse.cab"), "old cab");

            // Holding the installed inUse.cab open with read-only sharing makes overwriting it
            // fail, so the method returns false.
            using (File.Open(Installed("Installer", "inUse.cab"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.False(updateFile.CopyCabinetFiles(InstallFolder));
            }

            // inUse.xml keeps 1.0 because its cab could not be replaced.
            Assert.Equal(VersionXml("1.0"), File.ReadAllText(Installed("Installer", "inUse.xml")));
            Assert.Equal(VersionXml("1.1"), File.ReadAllText(Installed("Installer", "newer.xml")));
            Assert.True(File.Exists(Installed("Installer", "newer.cab")));
            // alone.xml stays at 1.0 despite being 2.0 in the patch, because it has no cab.
            Assert.Equal(VersionXml("1.0"), File.ReadAllText(Installed("Installer", "alone.xml")));
            // An equal version copies neither file.
            Assert.False(File.Exists(Installed("Installer", "same.cab")));
        }

        [Fact]
        public void CopyAdditionFilesExtractingZipCopiesFlaggedPrintAndPresenArchives()
        {
            // Package 1 has both flags set, so Add1 and Pre1 are extracted. Package 2 has neither,
            // so Add2 is skipped.
            WritePackages(new string[] { "1:Add1.zip:Pre1.zip", "2:Add2.zip:Pre2.zip" },
                          new string[] { "1:true:true", "2:false:false" });
            // The Japanese entry names test Shift_JIS decoding of the archive.
            WriteZip("Add1.zip", "Add1/数学/図形.txt");
            WriteZip("Pre1.zip", "Pre1/presen.txt");
            WriteZip("Add2.zip", "Add2/skipped.txt");

            Assert.Equal(0, updateFile.CopyAdditionFilesExtractingZip(InstallFolder));

            Assert.Equal("Add1/数学/図形.txt", File.ReadAllText(Installed("数学", "図形.txt")));
            Assert.True(File.Exists(Installed("presen.txt")));
            Assert.False(File.Exists(Installed("skipped.txt")));
        }

        [Fact]
        public void CopyAdditionFilesExtractingZipAnswersMissingFolderNothingToAddAndFailedCopy()
        {
            // The mod list names only Id 1 and the installed list only Id 2, so nothing matches.
            WritePackages(new string[] { "1:Add1.zip:Pre1.zip" }, new string[] { "2:true:true" });
            WriteZip("Add1.zip", "Add1/sub/a.txt");
            WriteZip("Pre1.zip", "Pre1/b.txt");

            // A missing install folder gives -2 even though there is also nothing to add.
            Assert.Equal(-2, updateFile.CopyAdditionFilesExtractingZip(Path.Combine(Root, "missing")));
            Assert.Equal(-3, updateFile.CopyAdditionFilesExtractingZip(InstallFolder));

            WritePackages(new string[] { "1:Add1.zip:Pre1.zip" }, new string[] { "1:true:true" });
            WriteFile(Installed("sub", "a.txt"), "installed");
            // Backdating the installed file makes the archive copy the newer one, and the open
            // handle then makes replacing it fail, giving -1.
            File.SetLastWriteTime(Installed("sub", "a.txt"), DateTime.Now.AddDays(-1));
            using (File.Open(Installed("sub", "a.txt"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(-1, updateFile.CopyAdditionFilesExtractingZip(InstallFolder));
            }
        }

        [Fact]
        public void CopyAdditionFilesExtractsModArchivesOfPrintFlaggedIds()
        {
            // No mod packages are listed. Id 5 has print set and Id 6 has only presen set, so only
            // Mod5.zip should be extracted.
            WritePackages(new string[0], new string[] { "5:true:false", "6:false:true" });
            WriteZip("Mod5.zip", "Mod5/five.txt");
            WriteZip("Mod6.zip", "Mod6/six.txt");
            string tempFolder = Path.Combine(Root, "temp");
            Directory.CreateDirectory(tempFolder);

            // The temp folder must exist beforehand; it is created just above.
            Assert.Equal(0, updateFile.CopyAdditionFiles(InstallFolder, tempFolder));

            Assert.True(File.Exists(Installed("five.txt")));
            Assert.False(File.Exists(Installed("six.txt")));
        }

        [Fact]
        public void CopyDirectoryReplacesOlderFilesAndKeepsNewerOnes()
        {
            string srcFolder = Path.Combine(Root, "src");
            DateTime older = DateTime.Now.AddDays(-1);
            // name, source text, installed text, whether the source is the newer by timestamp
            string[][] files = new string[][]
            {
                new string[] { "versionNewer.xml", VersionXml("2.0"), VersionXml("1.9"), "false" },
                new string[] { "versionOlder.xml", VersionXml("1.0"), VersionXml("1,1"), "true" },
                new string[] { "sameVersion.xml", VersionXml("1.0"), VersionXml("1.0.0.0"), "true" },
                new string[] { "newer.txt", "source", "installed", "true" },
                new string[] { "older.txt", "source", "installed", "false" },
            };
            foreach (string[] file in files)
            {
                WriteFile(Path.Combine(srcFolder, file[0]), file[1]);
                WriteFile(Installed(file[0]), file[2]);
                // "true" backdates the installed copy, making the source newer; otherwise the
                // source is backdated.
                File.SetLastWriteTime(file[3] == "true" ? Installed(file[0]) : Path.Combine(srcFolder, file[0]), older);
            }
            // Replacing newer.txt is expected despite its read-only attribute.
            File.SetAttributes(Installed("newer.txt"), FileAttributes.ReadOnly);
            // This assembly's file version string carries text after the numbers.
            string newerDll = new Uri(GetType().Assembly.CodeBase).LocalPath;
            // The test assembly is the source and the product assembly the installed copy; the
            // source bytes are expected to win.
            File.Copy(newerDll, Path.Combine(srcFolder, "lib.dll"));
            File.Copy(new Uri(typeof(UpdateFile).Assembly.CodeBase).LocalPath, Installed("lib.dll"));

            updateFile.CopyDirectory(srcFolder, InstallFolder);

            // versionNewer is copied although its source is older by timestamp, so the xml version
            // decides. versionOlder's "1,1" reads as 1.1, so the newer-stamped 1.0 source is
            // refused.
            Assert.Equal(VersionXml("2.0"), File.ReadAllText(Installed("versionNewer.xml")));
            Assert.Equal(VersionXml("1,1"), File.ReadAllText(Installed("versionOlder.xml")));
            Assert.Equal(VersionXml("1.0"), File.ReadAllText(Installed("sameVersion.xml")));
            Assert.Equal("source", File.ReadAllText(Installed("newer.txt")));
            Assert.Equal("installed", File.ReadAllText(Installed("older.txt")));
            Assert.Equal(File.ReadAllBytes(newerDll), File.ReadAllBytes(Installed("lib.dll")));
        }

        [Fact]
        public void CopyDirectoryCreatesNoNewFolderUnderSystemPrint()
        {
            string srcFolder = Path.Combine(Root, "src");
            WriteFile(Path.Combine(srcFolder, "System", "Print", "NewSub", "x.txt"), "x");
            WriteFile(Path.Combine(srcFolder, "Docs", "a.txt"), "a");
            Directory.CreateDirectory(Installed("System", "Print"));
            // This is the only CopyDirectory test that sets LocalInstallFolder, here to the same
            // folder as the target.
            updateFile.LocalInstallFolder = InstallFolder;

            updateFile.CopyDirectory(srcFolder, InstallFolder);

            // Only the new folder under System/Print is missing; Docs, absent from the install, is
            // still created.
            Assert.False(Directory.Exists(Installed("System", "Print", "NewSub")));
            Assert.True(File.Exists(Installed("Docs", "a.txt")));
        }
    }
}
