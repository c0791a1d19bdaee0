using System;
using System.IO;
using System.Text;
using Xunit;

// The code reads the current directory and one fixed temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CopyUpdateFiles.Tests
{
    /// <summary>
    /// Each test gets its own patch folder, made the current directory, and an install folder
    /// holding Data and Installer.
    /// </summary>
    public abstract class PatchFolderTest : IDisposable
    {
        protected readonly string Root;
        protected readonly string PatchFolder;
        protected readonly string InstallFolder;
        private readonly string oldCurrentFolder;

        protected PatchFolderTest()
        {
            Root = Path.Combine(Path.GetTempPath(), "CopyUpdateFilesTests", Path.GetRandomFileName());
            PatchFolder = Path.Combine(Root, "patch");
            InstallFolder = Path.Combine(Root, "install");
            Directory.CreateDirectory(PatchFolder);
            Directory.CreateDirectory(Path.Combine(InstallFolder, "Data"));
            Directory.CreateDirectory(Path.Combine(InstallFolder, "Installer"));

            oldCurrentFolder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(PatchFolder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldCurrentFolder);
            Directory.Delete(Root, true);
        }

        protected static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        protected static string VersionXml(string version)
        {
            return string.Format("<?xml version=\"1.0\"?><root CopyFileCheckVer=\"{0}\"/>", version);
        }

        /// <summary>
        /// Writes an archive into the patch folder, entry names in Shift_JIS, each entry holding
        /// its own name.
        /// </summary>
        protected void WriteZip(string zipName, params string[] entryNames)
        {
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(Encoding.GetEncoding("shift_jis")))
            {
                foreach (string entryName in entryNames)
                {
                    zip.AddEntry(entryName, entryName);
                }
                zip.Save(Path.Combine(PatchFolder, zipName));
            }
        }

        /// <summary>
        /// Writes mod_package.xml from "Id:print:presen" triples, and inst_package.xml from
        /// "Id:print:presen" flag triples.
        /// </summary>
        protected void WritePackages(string[] modPackages, string[] instPackages)
        {
            StringBuilder mod = new StringBuilder("<packages>");
            foreach (string package in modPackages)
            {
                string[] sp = package.Split(':');
                mod.AppendFormat("<package Id=\"{0}\"><print>{1}</print><presen>{2}</presen></package>", sp[0], sp[1], sp[2]);
            }
            WriteFile(Path.Combine(PatchFolder, "mod_package.xml"), mod.Append("</packages>").ToString());

            StringBuilder inst = new StringBuilder("<packages>");
            foreach (string package in instPackages)
            {
                string[] sp = package.Split(':');
                inst.AppendFormat("<package Id=\"{0}\" print=\"{1}\" presen=\"{2}\"/>", sp[0], sp[1], sp[2]);
            }
            WriteFile(Path.Combine(InstallFolder, "Data", "inst_package.xml"), inst.Append("</packages>").ToString());
        }
    }
}
