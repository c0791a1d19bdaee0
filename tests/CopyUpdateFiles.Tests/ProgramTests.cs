/*
 * Runs the built program as a separate process from the patch folder. The tests then check its
 * exit code, the lines it prints and the files it leaves in the install folder. A marker file's
 * name decides which subject the program reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CopyUpdateFiles.Tests
{
    public class ProgramTests : PatchFolderTest
    {
        /// <summary>
        /// Copies the built program into the patch folder and runs it there on the install folder.
        /// </summary>
        private int RunProgram(string subjectFile, out string output)
        {
            // CodeBase is a URI, so LocalPath turns it into a file system path.
            string buildFolder = Path.GetDirectoryName(new Uri(typeof(UpdateFile).Assembly.CodeBase).LocalPath);
            foreach (string name in new string[] { "CopyUpdateFiles.exe", "DotNetZip.dll" })
            {
                // The program and its zip library run from the patch folder, which is also their
                // working directory.
                File.Copy(Path.Combine(buildFolder, name), Path.Combine(PatchFolder, name));
            }
            if (subjectFile != null)
            {
                // The marker file is empty; only its name matters.
                WriteFile(Path.Combine(PatchFolder, subjectFile), "");
            }

            bool isMono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(isMono ? "mono" : Path.Combine(PatchFolder, "CopyUpdateFiles.exe"));
            // Under Mono the executable name goes first as mono's argument, and the install folder
            // is quoted in case the temp path has spaces.
            psi.Arguments = string.Format("{0}\"{1}\"", isMono ? "CopyUpdateFiles.exe " : "", InstallFolder);
            psi.WorkingDirectory = PatchFolder;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (Process process = Process.Start(psi))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the child process.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void StartCopiesArchiveFilesAndCabinetPairs()
        {
            WritePackages(new string[] { "1203:Add1203.zip:Pre1203.zip" }, new string[] { "1203:true:false" });
            WriteZip("Add1203.zip", "Add1203/Docs/a.txt");
            WriteFile(Path.Combine(PatchFolder, "1203.xml"), VersionXml("2.0"));
            WriteFile(Path.Combine(PatchFolder, "1203.cab"), "cab");

            string output;
            // StdbMath.sbj selects subject 1, printed as "1 StdbNeoMath".
            Assert.Equal(0, RunProgram("StdbMath.sbj", out output));

            Assert.Contains("1 StdbNeoMath", output);
            Assert.Contains(InstallFolder + ": 0", output);
            // The entry Add1203/Docs/a.txt lands at Docs/a.txt, without the archive-named top
            // folder.
            Assert.True(File.Exists(Path.Combine(InstallFolder, "Docs", "a.txt")));
            Assert.True(File.Exists(Path.Combine(InstallFolder, "Installer", "1203.xml")));
            Assert.True(File.Exists(Path.Combine(InstallFolder, "Installer", "1203.cab")));
        }

        [Theory]
        [InlineData("StdbScience.sbj", "2 StdbNeoScience")]
        [InlineData(null, "Subject: -1 \n")]
        public void StartWritesTheSubjectBesideTheExecutable(string subjectFile, string subjectLine)
        {
            string output;
            RunProgram(subjectFile, out output);

            // Removing carriage returns lets the "\n" case match Windows line endings.
            Assert.Contains(subjectLine, output.Replace("\r", ""));
        }
    }
}
