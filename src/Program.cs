/*
 * Reads which subject this patch is for and prints it, then copies the patch's cabinet pairs and
 * addition archives into the local install folder and, when a second argument is given, into the
 * network install folder too. Only the local folder's result becomes the exit code.
 */
using System;

namespace CopyUpdateFiles
{
    public class Program
    {
        ///<summary>
        ///<para>更新パッチフォルダをカレントにして起動する。</para>
        ///<para>CopyUpdateFiles.exe LocalInstallFolder [NetInstallFolder]</para>
        ///</summary>
        /// <returns>ローカルのインストールフォルダの結果 0:Successful / -1:コピー失敗 / -2:exeデーターフォルダー指定エラー / -3:追加の対象なし</returns>
        static int Main(string[] args)
        {
            UpdateFile.GetUpdateSubjectIndex();
            Console.WriteLine("Subject: {0} {1}", UpdateFile.SubjectIndex, UpdateFile.SubjectString);

            UpdateFile updateFile = new UpdateFile();
            // A missing argument becomes an empty string, not null.
            updateFile.LocalInstallFolder = (args.Length > 0) ? args[0] : "";
            updateFile.NetInstallFolder = (args.Length > 1) ? args[1] : "";

            // The network folder's result is printed by CopyFiles but not returned.
            int ret = CopyFiles(updateFile, updateFile.LocalInstallFolder);

            if (string.IsNullOrEmpty(updateFile.NetInstallFolder) == false)
            {
                CopyFiles(updateFile, updateFile.NetInstallFolder);
            }

            return ret;
        }

        ///<summary>
        ///xmlとcabファイル、続いて追加ファイルをインストールフォルダへコピーして結果を書き出す
        ///</summary>
        private static int CopyFiles(UpdateFile updateFile, string InstallFolder)
        {
            bool cabinetCopied = updateFile.CopyCabinetFiles(InstallFolder);
            // Addition files are copied even when the cabinet copy failed, and that failure then
            // overrides their result: cabinet false with addition 0 gives -1, while cabinet true
            // with addition -3 stays -3.
            int ret = updateFile.CopyAdditionFilesExtractingZip(InstallFolder);
            if (cabinetCopied == false)
                ret = -1;
            Console.WriteLine("{0}: {1}", InstallFolder, ret);

            return ret;
        }
    }
}
